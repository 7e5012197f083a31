/*
 * Runs whole interviews on a Device and checks what they leave: screens, toasts, the one CSV
 * record in appFolder, and for upload cases the files in the shared FTP folder. Each test builds a
 * questionnaire with PackageBuilder. StartInterview writes it as the study's .qpsmrinp, opens it
 * from the home screen and presses Start. Answers are then typed or tapped and sent with Next
 * until AssertRecordEnded sees the New Record? dialog. RecordAnswers returns the record line from
 * its first comma on, so expected strings start with a comma and list answers in question order.
 * Each instance has its own study name, and Dispose removes only that study's uploads.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Android.StandIn;
using Android.Widget;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    /// <summary>
    /// Interviews run on the stand-in device from the home screen: Start Interview, pick the
    /// package (written by PackageBuilder into the app folder), Start, answers and Next.
    /// </summary>
    [Collection("Device")]
    public class InterviewTests : DeviceTests
    {
        // A study name of this test's own, so that uploaded files on the shared server do not meet.
        private readonly string study = "Study" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Runs after the base clean-up. Only server files whose names start with this study plus
        /// an underscore are deleted, so other tests' uploads in the shared folder stay.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            string uploadFolder = Path.Combine(ServersDir, "ftp");
            if (Directory.Exists(uploadFolder))
                foreach (string strUploaded in Directory.GetFiles(uploadFolder, study + "_*"))
                    File.Delete(strUploaded);
        }

        /// <summary>
        /// Writes the package into the app folder (and, to try it by hand, into the folder
        /// COMPANION_PACKAGE_DIR names, if set), picks it under Start Interview and presses Start.
        /// </summary>
        private Device StartInterview(PackageBuilder pb)
        {
            // The package is written before the app starts, so it is listed; picking position 0
            // assumes it is the only package there.
            pb.Write(appFolder, study + ".qpsmrinp");
            string strKeep = Environment.GetEnvironmentVariable("COMPANION_PACKAGE_DIR");
            if (!string.IsNullOrEmpty(strKeep))
                pb.Write(strKeep, study + ".qpsmrinp");
            Device device = Device.Start<HomeScreen>();
            device.Tap("Start Interview");
            device.Pick("lstFilesToUse", 0);
            // The start text names the study, which confirms the right package was opened before
            // Start creates a record.
            Assert.Equal("Press Start to create a new record for study " + study, Text(device, "MainText"));
            device.Tap("Start");
            return device;
        }

        private static string Text(Device device, string name)
        {
            // The named view must be a TextView or a subclass; any other view makes the cast
            // throw.
            return ((TextView)device.FindView(name)).Text;
        }

        /// <summary>The answers of the study's one record, as the CSV file holds them after the serial.</summary>
        private string RecordAnswers()
        {
            // Single throws unless there is exactly one CSV, and the line check requires exactly a
            // header plus one record.
            string[] lines = File.ReadAllLines(Directory.GetFiles(appFolder, "*.csv").Single());
            Assert.Equal(2, lines.Length);
            // The substring keeps the leading comma: a line "S,40" gives ",40". A line with no
            // comma makes IndexOf return -1 and Substring throw.
            return lines[1].Substring(lines[1].IndexOf(','));
        }

        private static void AssertRecordEnded(Device device)
        {
            // An ended record shows both the New Record? dialog and the completion toast; the
            // toast is looked for among all toasts shown so far.
            Assert.Contains("Dialog: \"New Record?\"", device.Screen());
            Assert.Contains("Questionnaire Completed. Data has been recorded", device.AllToasts);
        }

        [Fact]
        public void EveryAnswerTypeIsAskedAndRecorded()
        {
            PackageBuilder pb = new PackageBuilder(study);
            // The picture path uses a backslash while the media is added under its bare name; the
            // screen must show the 5-byte image.
            pb.Question("LOGO", "Look at this logo", AnswerType.None, 0).strPictureFullPath = @"pictures\logo.png";
            pb.Media("logo.png", new byte[] { 1, 2, 3, 4, 5 });
            pb.Question("PET", "Which pet do you have?", AnswerType.Single, 1, "Dog", "Cat", "None");
            pb.Question("SNACK", "Which snacks do you eat?", AnswerType.Multi, 1, "Crisps", "Nuts", "Fruit");
            pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);
            pb.Question("HEIGHT", "How tall are you in metres?", AnswerType.Float, 4).DecimalPlaces = 2;
            pb.Question("NAME", "Your name?", AnswerType.Character, 10);
            pb.Question("WHY", "Why that pet?", AnswerType.Verbatim, 40);
            pb.Question("BORN", "When were you born?", AnswerType.Date, 8);
            pb.Question("WOKE", "When did you wake up?", AnswerType.Time, 6);
            pb.Upload(false, "ftp://127.0.0.21", FtpUser, FtpPass, "");

            using Device device = StartInterview(pb);
            Assert.Contains("ImageView (picture, 5 bytes)", device.Screen());
            // The picture, PET and SNACK share the first screen, so one Next sends all three.
            device.Tap("Cat");
            device.Tap("Crisps");
            device.Tap("Fruit");
            device.Tap("Next");
            device.Type("textValue", "40");
            device.Type("inputFloat", "1.75");
            // The bracketed index tells apart the two text inputs on one screen: NAME first, then
            // WHY.
            device.Type("CharacterInput[1]", "Bob");
            // A comma and quotes force CSV quoting: the field must be recorded as "Cats, ""nice"""
            // with the inner quotes doubled.
            device.Type("CharacterInput[2]", "Cats, \"nice\"");
            device.Tap("Choose Date");
            device.Type("DatePicker", "1990-03-15");
            device.Press("OK");
            device.Tap("Next");
            device.Tap("Choose Time");
            device.Type("TimePicker", "7:30");
            device.Press("OK");
            device.Tap("Next");

            AssertRecordEnded(device);
            // The None question adds no field, so the record starts with PET. Cat is response 2,
            // and Crisps and Fruit are 1 and 3 joined by a space. The date and time use the
            // current culture's formats, the time on 1 January of EntryConstants.MinimumYear.
            Assert.Equal(",2,1 3,40,1.75,Bob,\"Cats, \"\"nice\"\"\"," + new DateTime(1990, 3, 15).ToShortDateString() + ","
                + new DateTime(EntryConstants.MinimumYear, 1, 1, 7, 30, 0).ToLongTimeString(), RecordAnswers());
        }

        [Fact]
        public void ClearedCharacterAnswerIsRecordedBlank()
        {
            PackageBuilder pb = new PackageBuilder(study);
            QuestionEntry qeAge = pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);
            qeAge.ValidRangeHigh = "65";
            pb.Question("NAME", "Your name?", AnswerType.Character, 5).BlankAllowed = true;

            using Device device = StartInterview(pb);
            // 70 is above 65, so the first Next keeps the screen; the test then corrects it and
            // clears the name.
            device.Type("textValue", "70");
            device.Type("CharacterInput", "Bob");
            device.Tap("Next");
            device.Type("textValue", "40");
            // An empty string with BlankAllowed gives an empty last field: ",40,".
            device.Type("CharacterInput", "");
            device.Tap("Next");

            AssertRecordEnded(device);
            Assert.Equal(",40,", RecordAnswers());
        }

        [Fact]
        public void MidnightIsRecordedAsATime()
        {
            PackageBuilder pb = new PackageBuilder(study);
            pb.Question("WOKE", "When did you wake up?", AnswerType.Time, 6);

            using Device device = StartInterview(pb);
            device.Tap("Choose Time");
            device.Type("TimePicker", "0:00");
            device.Press("OK");
            // Midnight is shown as the short time of DateTime.MinValue and recorded as its long
            // time, unlike the 7:30 case above.
            Assert.Equal(DateTime.MinValue.ToShortTimeString(), Text(device, "TimeSelectedTime"));
            device.Tap("Next");

            AssertRecordEnded(device);
            Assert.Equal("," + DateTime.MinValue.ToLongTimeString(), RecordAnswers());
        }

        [Fact]
        public void APictureMissingFromThePackageDoesNotStopTheInterview()
        {
            PackageBuilder pb = new PackageBuilder(study);
            // A picture path is set but no Media is added, so the package lacks the file the
            // question names.
            pb.Question("LOGO", "Look at this logo", AnswerType.None, 0).strPictureFullPath = @"pictures\logo.png";
            pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);

            using Device device = StartInterview(pb);
            device.Type("textValue", "40");
            device.Tap("Next");

            AssertRecordEnded(device);
            Assert.Equal(",40", RecordAnswers());
        }

        [Fact]
        public void AHoldStopsTheFlowUntilItIsIgnored()
        {
            PackageBuilder pb = new PackageBuilder(study);
            pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);
            pb.Filter("OLD", "Check the age", "$AGE/>65").FilterEntryType = FilterEntryTypes.Hold;
            pb.Question("NAME", "Your name?", AnswerType.Character, 10);

            using Device device = StartInterview(pb);
            // With 70 entered the Hold filter fires on Next, before NAME is shown.
            device.Type("textValue", "70");
            device.Tap("Next");
            Assert.Contains("Dialog: \"Input Hold\"", device.Screen());
            Assert.DoesNotContain("NAME", device.Screen());
            // Cancel keeps the current screen, so Next raises the hold again. Go to Question
            // returns to AGE with 70 still entered, and only Ignore and Carry On lets NAME appear.
            device.Press("Cancel");
            device.Tap("Next");
            device.Press("Go to Question");
            Assert.Equal("70", Text(device, "textValue"));
            device.Tap("Next");
            device.Press("Ignore and Carry On");
            device.Type("CharacterInput", "Bob");
            device.Tap("Next");

            AssertRecordEnded(device);
            Assert.Equal(",70,Bob", RecordAnswers());
        }

        [Fact]
        public void WrongAnswersShowTheirErrorsAndKeepTheScreen()
        {
            PackageBuilder pb = new PackageBuilder(study);
            QuestionEntry qeAge = pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);
            // AGE allows 18 to 65 and NAME has width 5, so 70 and the seven-letter "Roberta" both
            // fail; SNACK is left empty while PET gets Dog.
            qeAge.ValidRangeLow = "18";
            qeAge.ValidRangeHigh = "65";
            pb.Question("NAME", "Your name?", AnswerType.Character, 5);
            pb.Question("SNACK", "Which snacks do you eat?", AnswerType.Multi, 1, "Crisps", "Nuts");
            pb.Question("PET", "Which pet do you have?", AnswerType.Single, 1, "Dog", "Cat");

            using Device device = StartInterview(pb);
            device.Type("textValue", "70");
            device.Type("CharacterInput", "Roberta");
            device.Tap("Dog");
            device.Tap("Next");

            // Only the start of the range message is fixed, so StartsWith is used. PET has an
            // answer, so its status must be empty.
            Assert.StartsWith(AllTexts.ERR_Data_ValueRange, Text(device, "dispValError"));
            Assert.Equal(AllTexts.ERR_Data_TooManyChars, Text(device, "title3"));
            Assert.Equal(AllTexts.ERR_Data_Empty, Text(device, "MultiStatusText"));
            Assert.Equal("", Text(device, "SingleCueStatus"));
            Assert.Equal("70", Text(device, "textValue"));

            device.Type("textValue", "40");
            device.Type("CharacterInput", "Rob");
            device.Tap("Nuts");
            device.Tap("Next");

            AssertRecordEnded(device);
            // Toasts must hold only the completion message, so the error screen above raised no
            // toast.
            Assert.Equal(new[] { "Questionnaire Completed. Data has been recorded" }, device.Toasts);
            // Rob, then Nuts as response 2, then Dog as response 1.
            Assert.Equal(",40,Rob,2,1", RecordAnswers());
        }

        [Fact]
        public void FilterSkipsAQuestionAndRoutingEndsTheInterview()
        {
            PackageBuilder pb = new PackageBuilder(study);
            pb.Question("OWN", "Do you own a car?", AnswerType.Single, 1, "Yes", "No");
            // AskOnlyWhen ties MAKE to the OWNER filter. Answering No skips MAKE, leaving its
            // field blank in ",2,,2,", and the filter itself adds no field.
            pb.Filter("OWNER", "Owns a car", "$OWN/1");
            PackageBuilder.AskOnlyWhen(pb.Question("MAKE", "Which make?", AnswerType.Character, 10), "OWNER");
            QuestionEntry qeGo = pb.Question("GO", "Carry on?", AnswerType.Single, 1, "Yes", "Stop here");
            ((QuestionResponse)qeGo.ResponseList[1]).RoutingAfter = new RoutingAfterBlock(RoutingTypes.Close, null);
            pb.Question("LAST", "Anything else?", AnswerType.Character, 10);

            using Device device = StartInterview(pb);
            device.Tap("No");
            device.Tap("Next");
            // The screen after OWN starts directly at GO, with MAKE nowhere on it.
            Assert.Equal("GO: Carry on?", Text(device, "SingleCueView1"));
            Assert.DoesNotContain("MAKE", device.Screen());

            device.Tap("Stop here");
            device.Tap("Next");

            AssertRecordEnded(device);
            Assert.DoesNotContain("LAST", device.Screen());
            Assert.Equal(",2,,2,", RecordAnswers());
        }

        [Fact]
        public void NextWithNothingChosenDoesNotTakeTheFirstResponsesRoutingToTheEnd()
        {
            PackageBuilder pb = new PackageBuilder(study);
            // The first response routes to close, so an empty Next must not take its routing.
            QuestionEntry qeGo = pb.Question("GO", "Can we start?", AnswerType.Single, 1, "No, not today", "Yes");
            ((QuestionResponse)qeGo.ResponseList[0]).RoutingAfter = new RoutingAfterBlock(RoutingTypes.Close, null);
            pb.Question("LAST", "Anything else?", AnswerType.Character, 10);

            using Device device = StartInterview(pb);
            // With nothing chosen, Next must show the empty error and write no record. The CSV
            // already exists at this point, holding only its header line.
            device.Tap("Next");

            Assert.Equal(AllTexts.ERR_Data_Empty, Text(device, "SingleCueStatus"));
            Assert.DoesNotContain("New Record?", device.Screen());
            Assert.Single(File.ReadAllLines(Directory.GetFiles(appFolder, "*.csv").Single()));

            device.Tap("No, not today");
            device.Tap("Next");

            AssertRecordEnded(device);
            // The routed close leaves LAST blank: ",1,".
            Assert.Equal(",1,", RecordAnswers());
        }

        [Fact]
        public void BackShowsTheEarlierScreensWithTheirAnswers()
        {
            PackageBuilder pb = new PackageBuilder(study);
            // One question per screen, so each Next and each Back moves by exactly one question.
            pb.Ifo.OneQuestionOnScreen = true;
            pb.Question("PET", "Which pet do you have?", AnswerType.Single, 1, "Dog", "Cat");
            pb.Question("SNACK", "Which snacks do you eat?", AnswerType.Multi, 1, "Crisps", "Nuts", "Fruit");
            pb.Question("NAME", "Your name?", AnswerType.Character, 10);

            using Device device = StartInterview(pb);
            device.Tap("Cat");
            device.Tap("Next");
            device.Tap("Crisps");
            device.Tap("Fruit");
            device.Tap("Next");
            Assert.Equal("NAME: Your name?", Text(device, "title1"));

            device.Tap("Back");
            // Back must restore the checked states as answered: Crisps and Fruit on, Nuts off.
            Assert.Equal(new[] { true, false, true }, new[] { "Crisps", "Nuts", "Fruit" }.Select(s => ((CheckBox)device.FindView(s)).Checked));
            device.Tap("Back");
            Assert.True(((RadioButton)device.FindView("Cat")).Checked);

            // Two Nexts pass over PET and SNACK with their restored answers unchanged; the final
            // record confirms them.
            device.Tap("Next");
            device.Tap("Next");
            device.Type("CharacterInput", "Bob");
            device.Tap("Next");

            AssertRecordEnded(device);
            Assert.Equal(",2,1 3,Bob", RecordAnswers());
        }

        [Fact]
        public void NoMoreRecordsUploadsTheFileToTheFtpServer()
        {
            PackageBuilder pb = new PackageBuilder(study);
            pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);
            pb.Upload(false, "ftp://127.0.0.21", FtpUser, FtpPass, "");

            using Device device = StartInterview(pb);
            // A recording named after the study and question is put in the app folder
            // mid-interview; it is expected to be uploaded and renamed along with the CSV.
            File.WriteAllText(Path.Combine(appFolder, study + "_AGE.3gpp"), "recording");
            device.Type("textValue", "40");
            device.Tap("Next");
            AssertRecordEnded(device);
            // Answering No to New Record? ends the run, uploads and returns to the home screen.
            device.Press("No");

            Assert.IsType<HomeScreen>(device.CurrentActivity);
            string uploaded = Directory.GetFiles(appFolder, "*.csv").Single();
            Assert.EndsWith("UPLOADED.csv", uploaded);
            // Removing UPLOADED gives the name the file has on the server.
            string name = Path.GetFileName(uploaded).Replace("UPLOADED.csv", ".csv");
            Assert.Contains("Upload Successful: " + name, device.Toasts);
            Assert.Equal(File.ReadAllText(uploaded), File.ReadAllText(Path.Combine(ServersDir, "ftp", name)));
            Assert.Equal(",40", RecordAnswers());
            Assert.Equal("recording", File.ReadAllText(Path.Combine(ServersDir, "ftp", study + "_AGE.3gpp")));
            Assert.Equal(new[] { study + "_AGEUPLOADED.3gpp" }, Directory.GetFiles(appFolder, "*.3gpp").Select(Path.GetFileName));

            // The home screen that shows again starts one interview for one pick. A CSV file is
            // named by its start time to the second, so the second one starts a second later.
            Thread.Sleep(1000);
            device.Tap("Start Interview");
            // The package is still the only entry in the list, so position 0 picks it again.
            device.Pick("lstFilesToUse", 0);
            device.Tap("Start");
            device.Type("textValue", "41");
            device.Tap("Next");
            // No AssertRecordEnded here: the New Record? dialog is answered at once.
            device.Press("No");

            Assert.IsType<HomeScreen>(device.CurrentActivity);
            string[] files = Directory.GetFiles(appFolder, "*.csv").Order().ToArray();
            Assert.All(files, f => Assert.EndsWith("UPLOADED.csv", f));
            Assert.Equal(new[] { "40", "41" }, files.Select(f => File.ReadAllLines(f)[1].Split(',')[1]));
            string[] namesAndTexts = files.Select(f => f + File.ReadAllText(f)).ToArray();

            // Leaving the home screen ends the app; the CSV names and contents must not change, so
            // nothing is uploaded or renamed again.
            device.Back();
            Assert.Null(device.CurrentActivity);
            Assert.Equal(namesAndTexts, Directory.GetFiles(appFolder, "*.csv").Order().Select(f => f + File.ReadAllText(f)));
        }

        [Fact]
        public void TamperedPackageIsRefused()
        {
            PackageBuilder pb = new PackageBuilder(study);
            pb.Question("AGE", "How old are you?", AnswerType.Integer, 2);
            pb.Question("NAME", "Your name?", AnswerType.Character, 10);
            // The callback changes EntryLength before the package is written. Opening must then be
            // refused with the tampered-input toast, stay on the home screen and create no CSV.
            pb.Write(appFolder, study + ".qpsmrinp", ifc => ifc.EntryLength++);

            using Device device = Device.Start<HomeScreen>();
            device.Tap("Start Interview");
            device.Pick("lstFilesToUse", 0);

            Assert.IsType<HomeScreen>(device.CurrentActivity);
            Assert.Contains(AllTexts.ERR_Tampered_Input, device.Toasts);
            Assert.Empty(Directory.GetFiles(appFolder, "*.csv"));
        }
    }
}
