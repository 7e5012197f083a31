using System;
using System.IO;
using System.Xml.Linq;
using Android.StandIn;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    /// <summary>
    /// The start of the app: HomeScreen launched on the stand-in device, with the app folder
    /// (LocalApplicationData) pointed at an empty temporary folder for each test.
    /// </summary>
    [Collection("Device")]
    public class HomeScreenStartTests : DeviceTests
    {
        [Fact]
        public void FirstStartShowsVersionNoAccountAndWelcomeOnceOnly()
        {
            // The base class points XDG_DATA_HOME at appFolder, which .NET on Unix uses for
            // LocalApplicationData; this checks that the redirect took.
            Assert.Equal(appFolder, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            string manifest = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
            // The expected version is read from the manifest's android:versionName attribute, not
            // written into the test.
            string versionName = (string)XDocument.Load(manifest).Root.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
            GlobalHome.firsttime = true;

            using (Device first = Device.Start<HomeScreen>())
            {
                string screen = first.Screen();
                Assert.Contains("\"Version " + versionName + "\"", screen);
                Assert.Contains("No FTP Account Selected. Download is unavailable.", screen);
                Assert.Contains("Welcome to Companion Input.", screen);
                // Pressing OK closes the welcome dialog.
                first.Press("OK");
                Assert.Null(first.CurrentDialog);
            }

            // Nothing is reset between the two starts, and the second shows no dialog, so the
            // welcome appears once only.
            using (Device second = Device.Start<HomeScreen>())
            {
                Assert.IsType<HomeScreen>(second.CurrentActivity);
                Assert.Null(second.CurrentDialog);
                Assert.Contains("No FTP Account Selected. Download is unavailable.", second.Screen());
            }
        }

        [Fact]
        public void ShowFilesListsTheFileNamesInTheAppFolder()
        {
            File.WriteAllText(Path.Combine(appFolder, "Brand_01.csv"), "a");
            Directory.CreateDirectory(Path.Combine(appFolder, "sub"));
            File.WriteAllText(Path.Combine(appFolder, "sub", "Study.qpsmrinp"), "b");
            GlobalHome.firsttime = false;

            using Device device = Device.Start<HomeScreen>();
            device.Tap("Show Files");

            string screen = device.Screen();
            // The file in the subfolder is listed too, two items in all, and only by name: the
            // last assert shows no folder path.
            Assert.Contains("lstFilesToUse ListView, 2 items", screen);
            Assert.Contains("\"Brand_01.csv\"", screen);
            Assert.Contains("\"Study.qpsmrinp\"", screen);
            Assert.DoesNotContain(appFolder, screen);
        }

        [Fact]
        public void ShowFilesOnAnEmptyAppFolderSaysNoFilesOnDevice()
        {
            GlobalHome.firsttime = false;

            using Device device = Device.Start<HomeScreen>();
            device.Tap("Show Files");

            string screen = device.Screen();
            // An empty folder gives one placeholder item rather than an empty list.
            Assert.Contains("lstFilesToUse ListView, 1 item", screen);
            Assert.Contains("0: \"No Files On Device\"", screen);
        }

        [Fact]
        public void StartInterviewWithoutAPackageShowsTheNoFilesFoundError()
        {
            // Only a CSV file is present and no package, so Start Interview stays on HomeScreen
            // and shows an error dialog.
            File.WriteAllText(Path.Combine(appFolder, "Brand_01.csv"), "a");
            GlobalHome.firsttime = false;

            using Device device = Device.Start<HomeScreen>();
            device.Tap("Start Interview");

            Assert.IsType<HomeScreen>(device.CurrentActivity);
            Assert.Contains("message: \"No files found. Please download a usable file.\"", device.Screen());
            device.Press("OK");
            Assert.Null(device.CurrentDialog);
        }
    }
}
