using System.Globalization;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    public class AllTextsTests
    {
        [Fact]
        public void ErrorTextIsReadFromTheEmbeddedStrings()
        {
            // The input screens show this text when an answer is out of range.
            string text = DataLogItem.GetRealError(DataLogItemTypes.ErrorResponseOutOfRange);

            Assert.Equal("Response is out of range", text);
            Assert.Equal(text, AllTexts.ResourceManager.GetString("ERR_Data_RespRange", CultureInfo.InvariantCulture));
        }
    }
}
