using System;
using System.IO;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    public class ScratchInterview
    {
        [Fact]
        public void WriteSimple()
        {
            PackageBuilder pb = new PackageBuilder("Brand");
            QuestionEntry age = pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);
            age.ValidRangeLow = "18"; age.ValidRangeHigh = "65";
            pb.Question("PET", "Which pet do you have?", AnswerType.Single, 1, "Dog", "Cat", "None");
            pb.Question("NAME", "Your name?", AnswerType.Character, 10);
            pb.Upload(false, "ftp://127.0.0.21", "surveyftp", "ftp-secret", "");
            Directory.CreateDirectory("/tmp/interview/home");
            pb.Write("/tmp/interview/home", "Brand.qpsmrinp");
        }
    }
}
