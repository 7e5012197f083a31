/*
 * Drives HomeScreen on a Device against an FTP server and an SFTP server whose folders lie under
 * ServersDir, checking the messages, lists and files each button leaves. The Device collection
 * keeps these tests from running in parallel with the other classes in it, but the server folders
 * are shared. Each instance therefore draws an eight-character suffix for the names it creates and
 * records server paths through Remember, and Dispose deletes them after the base clean-up.
 * Accounts go in through the account screen via AddAccount, while upload targets are written
 * straight into UploadLocations.xml. PressOkAll both clears message boxes and gathers their text
 * for assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.StandIn;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    /// <summary>
    /// The home screen's buttons driven on the stand-in device against the FTP server
    /// (ftp://127.0.0.21) and the SFTP server (sftp://127.0.0.22) that .ci/servers starts.
    /// </summary>
    [Collection("Device")]
    public class HomeScreenJobsTests : DeviceTests
    {
        // A name of this test's own, so that files on the shared servers do not meet.
        private readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Server files and folders this test created, filled by Remember. A path may appear twice,
        /// or appear as well as its parent folder.
        /// </summary>
        private readonly List<string> serverPaths = new List<string>();

        /// <summary>
        /// xUnit calls this after each test, pass or fail. IO and access errors are swallowed so
        /// that one undeletable path does not stop the rest of the clean-up or fail a passed test.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (string path in serverPaths)
            {
                try
                {
                    // A path inside a folder that was already deleted recursively reaches
                    // File.Delete. It then raises DirectoryNotFoundException, an IOException
                    // caught below. An example is the download file remembered after SftpDir,
                    // whose folder has gone by the time the file's turn comes.
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                    else
                        File.Delete(path);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// The FTP folder is shared, not per test, so FTP files carry the suffix in their file
        /// names instead.
        /// </summary>
        private string FtpDir => Path.Combine(ServersDir, "ftp");

        /// <summary>
        /// The relative folder name; SftpDir is the same folder as a full local path under the SFTP
        /// server's directory.
        /// </summary>
        private string SftpFolder => "jobs-" + unique;

        private string SftpDir => Path.Combine(ServersDir, "sftp", SftpFolder);

        /// <summary>
        /// Returns its argument so that a path can be remembered inside the expression that uses
        /// it.
        /// </summary>
        private string Remember(string serverPath)
        {
            serverPaths.Add(serverPath);
            return serverPath;
        }

        /// <summary>Presses OK on each message box on top; gives the screens seen.</summary>
        private static string PressOkAll(Device device)
        {
            // The screen is read again after every press. The loop ends once the text holds no
            // line that is exactly the OK-only button row, so a box with any other buttons stays
            // open for the caller.
            var seen = new StringBuilder();
            for (string screen = device.Screen(); screen.Contains("  buttons: [OK]" + Environment.NewLine); screen = device.Screen())
            {
                seen.Append(screen);
                device.Press("OK");
            }
            return seen.ToString();
        }

        /// <summary>Fills in and stores a new account on the account screen; gives the messages.</summary>
        private string AddAccount(Device device, bool sftp, string pass, string folder, string name)
        {
            // The SFTP box is tapped only for SFTP, so the FTP path relies on it starting
            // unchecked. The folder field is typed even for FTP, with an empty string.
            device.Tap("Add Account");
            if (sftp)
                device.Tap("Use SFTP (not FTPS)");
            device.Type("URL", sftp ? "sftp://127.0.0.22" : "ftp://127.0.0.21");
            device.Type("User name", sftp ? SftpUser : FtpUser);
            device.Type("Password", pass);
            device.Type("Folder (SFTP only)", folder);
            device.Type("Display name", name);
            // Storing triggers the site check; its outcome arrives as message boxes, whose text is
            // returned for the caller to assert on.
            device.Press("Store Account");
            return PressOkAll(device);
        }

        /// <summary>The SFTP folder as a path from the login directory, or from the root.</summary>
        private string SftpFolderAs(bool absolute) => absolute ? SftpDir : SftpFolder;

        /// <summary>Starts the app, stores an account and selects it.</summary>
        private Device StartWithSelectedAccount(bool sftp, bool absoluteFolder = false)
        {
            // The folder is remembered before the app runs, so Dispose removes it even if a later
            // step fails.
            if (sftp)
                Remember(SftpDir);
            Device device = Device.Start<HomeScreen>();
            device.Tap("Open FTP Accounts");
            // This clears any boxes shown on opening the accounts screen; their text is not
            // checked.
            PressOkAll(device);
            string messages = AddAccount(device, sftp, sftp ? SftpPass : FtpPass, sftp ? SftpFolderAs(absoluteFolder) : "", "Office");
            // Storing must succeed before picking position 0, which assumes the new account is the
            // first in the list.
            Assert.Contains("site details OK", messages);
            device.Pick("lstFTP", 0);
            device.Press("Select");
            return device;
        }

        private void WriteUploadLocation(string study, bool sftp, bool absoluteFolder = false)
        {
            // Writing the file directly lets upload tests skip the account screen; the one
            // location ties the study name to its package file name.
            UploadLocations.WriteXML(Path.Combine(appFolder, "UploadLocations.xml"), new List<UploadLocations>
            {
                new UploadLocations
                {
                    Filename = study + ".qpsmrinp",
                    StudyName = study,
                    Sftp = sftp,
                    Url = sftp ? "sftp://127.0.0.22" : "ftp://127.0.0.21",
                    User = sftp ? SftpUser : FtpUser,
                    Pass = sftp ? SftpPass : FtpPass,
                    Folder = sftp ? SftpFolderAs(absoluteFolder) : "",
                },
            });
        }

        /// <summary>
        /// The three cases are FTP, SFTP with a relative folder, and SFTP with the full folder
        /// path.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        [InlineData(true, true)]
        public void AnAccountIsCheckedStoredAndSelectedAndItsNameCannotBeUsedTwice(bool sftp, bool absoluteFolder = false)
        {
            using Device device = StartWithSelectedAccount(sftp, absoluteFolder);

            Assert.IsType<HomeScreen>(device.CurrentActivity);
            Assert.Contains("\"Selected FTP Account: Office\"", device.Screen());
            string stored = File.ReadAllText(Path.Combine(appFolder, "FTPAccounts.xml"));
            Assert.Contains("<FtpUser>" + (sftp ? SftpUser : FtpUser) + "</FtpUser>", stored);
            if (sftp)
                Assert.True(Directory.Exists(SftpDir));

            device.Tap("Open FTP Accounts");
            // The second add reuses "Office", so it must be refused and leave the list at one
            // item.
            string messages = AddAccount(device, sftp, sftp ? SftpPass : FtpPass, sftp ? SftpFolder : "", "Office");
            Assert.Contains("This display name is already being used", messages);
            Assert.Contains("lstFTP ListView, 1 item", device.Screen());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AWrongPasswordIsReportedAndNothingIsStored(bool sftp)
        {
            using Device device = Device.Start<HomeScreen>();
            device.Tap("Open FTP Accounts");
            PressOkAll(device);

            // The folder is empty even for SFTP; the wrong password must fail the site check
            // first.
            string messages = AddAccount(device, sftp, "wrong-password", "", "Office");

            Assert.Contains("site check failed", messages);
            // A failed check writes nothing: the accounts file must not exist at all.
            Assert.False(File.Exists(Path.Combine(appFolder, "FTPAccounts.xml")));
            Assert.Contains("lstFTP ListView, 0 items", device.Screen());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DownloadListsThePackagesOnTheSiteAndFetchesThePickedOne(bool sftp)
        {
            using Device device = StartWithSelectedAccount(sftp);
            // The suffix makes this file findable among whatever other tests have left in the
            // shared folder.
            string name = "X" + unique + ".qpsmrinp";
            byte[] bytes = Encoding.UTF8.GetBytes("package " + unique);
            File.WriteAllBytes(Remember(Path.Combine(sftp ? SftpDir : FtpDir, name)), bytes);

            device.Tap("Download");
            Assert.Contains("Questionnaires available for download", PressOkAll(device));
            // The list position is looked up in GlobalHome.filesToDownload because the server
            // listing can hold other files in any order.
            int position = GlobalHome.filesToDownload.FindIndex(f => Path.GetFileName(f) == name);
            device.Pick("lstFilesToUse", position);
            Assert.Contains("Download Completed: " + name, PressOkAll(device));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(appFolder, name)));

            // Picking the same file again must report a replacement rather than a fresh download.
            device.Pick("lstFilesToUse", position);
            Assert.Contains("Replaced existing: " + name, PressOkAll(device));

            // With the file gone from the server, the pick must report a download problem, and the
            // assertions below require the local copy from earlier to be gone as well.
            File.Delete(Path.Combine(sftp ? SftpDir : FtpDir, name));
            device.Pick("lstFilesToUse", position);
            Assert.Contains("download", PressOkAll(device));
            Assert.False(File.Exists(Path.Combine(appFolder, name)));
        }

        [Fact]
        public void AShowFilesPickAfterTheDownloadAndUploadListsLeavesTheFilesAlone()
        {
            WriteUploadLocation("Study" + unique, false);
            File.WriteAllText(Remember(Path.Combine(FtpDir, "X" + unique + ".qpsmrinp")), "package");
            using Device device = StartWithSelectedAccount(false);
            // A snapshot of every app-folder file mapped to its content, compared at the end to
            // prove nothing was written, renamed or deleted.
            var before = Directory.GetFiles(appFolder).ToDictionary(f => f, File.ReadAllText);
            device.Tap("Upload Project");
            device.Tap("Download");
            PressOkAll(device);

            device.Tap("Show Files");
            // One pick per file, at positions 0 up to the file count minus one; none may open a
            // dialog.
            for (int i = 0; i < before.Count; i++)
                device.Pick("lstFilesToUse", i);

            Assert.Null(device.CurrentDialog);
            Assert.Equal(before, Directory.GetFiles(appFolder).ToDictionary(f => f, File.ReadAllText));
        }

        /// <summary>Picks the account, presses Edit, types into the field with the hint and stores; gives the messages.</summary>
        private static string EditAccount(Device device, int position, string hint, string text)
        {
            // Edit opens the account screen for the picked row; only the field with the given hint
            // is retyped before storing.
            device.Pick("lstFTP", position);
            device.Press("Edit");
            device.Type(hint, text);
            device.Press("Store Account");
            return PressOkAll(device);
        }

        [Fact]
        public void EditReplacesThePickedAccountOnlyWhenTheSiteCheckPassesAndTheNameIsFree()
        {
            using Device device = Device.Start<HomeScreen>();
            device.Tap("Open FTP Accounts");
            PressOkAll(device);
            AddAccount(device, false, FtpPass, "", "Office");
            AddAccount(device, false, FtpPass, "", "Home");
            string accountsFile = Path.Combine(appFolder, "FTPAccounts.xml");
            string stored = File.ReadAllText(accountsFile);

            // A failed site check must leave the accounts file exactly as it was.
            Assert.Contains("site check failed", EditAccount(device, 0, "Password", "wrong-password"));
            Assert.Equal(stored, File.ReadAllText(accountsFile));
            // Renaming the second account (Home) to the first one's name must be refused.
            Assert.Contains("This display name is already being used", EditAccount(device, 1, "Display name", "Office"));
            Assert.Contains("site details OK", EditAccount(device, 0, "Folder (SFTP only)", "kept-name"));
            Assert.Contains("site details OK", EditAccount(device, 1, "Display name", "Branch"));

            stored = File.ReadAllText(accountsFile);
            // Splitting on the element gives one more part than there are occurrences, so 2 means
            // exactly two accounts; a successful edit must replace the old entry rather than add
            // one.
            Assert.Equal(2, stored.Split("<FTPAccount>").Length - 1);
            // The note followed directly by the folder on the next line, indented four spaces,
            // ties kept-name to the Office account. This depends on the serializer's element order
            // and indentation.
            Assert.Contains("<FtpNote>Office</FtpNote>" + Environment.NewLine + "    <FtpFolder>kept-name</FtpFolder>", stored);
            Assert.Contains("<FtpNote>Branch</FtpNote>", stored);
            Assert.Contains("lstFTP ListView, 2 items", device.Screen());
        }

        /// <summary>
        /// Both upload buttons are tried, with FTP, SFTP relative and SFTP full folder paths.
        /// </summary>
        [Theory]
        [InlineData(false, "Upload New")]
        [InlineData(true, "Upload Project")]
        [InlineData(true, "Upload New", true)]
        public void UploadSendsTheStudysResultsAndMarksThemUploaded(bool sftp, string button, bool absoluteFolder = false)
        {
            string study = "Study" + unique;
            WriteUploadLocation(study, sftp, absoluteFolder);
            // Other_1.csv matches no upload location, so it must be left untouched.
            File.WriteAllText(Path.Combine(appFolder, study + "_1.csv"), "results " + unique);
            File.WriteAllText(Path.Combine(appFolder, "Other_1.csv"), "other");
            // Where the upload should land; remembered so Dispose removes it.
            string onServer = Remember(Path.Combine(sftp ? SftpDir : FtpDir, study + "_1.csv"));
            if (sftp)
                Remember(SftpDir);
            using Device device = Device.Start<HomeScreen>();

            device.Tap(button);
            // The study list is expected to hold this study at position 0.
            Assert.Contains("0: \"" + study + "\"", device.Screen());
            device.Pick("lstFilesToUse", 0);

            Assert.Contains("Upload Successful: " + study + "_1.csv", PressOkAll(device));
            Assert.Equal("results " + unique, File.ReadAllText(onServer));
            // After upload the local file is renamed with UPLOADED before the extension, and the
            // original name disappears.
            Assert.True(File.Exists(Path.Combine(appFolder, study + "_1UPLOADED.csv")));
            Assert.False(File.Exists(Path.Combine(appFolder, study + "_1.csv")));
            Assert.True(File.Exists(Path.Combine(appFolder, "Other_1.csv")));
        }

        [Fact]
        public void DownloadAndUploadNewWithNothingSetUpSaySo()
        {
            using Device device = Device.Start<HomeScreen>();

            // With no account stored and no UploadLocations.xml written, both buttons must only
            // report so.
            device.Tap("Download");
            Assert.Contains("message: \"No FTP Account Connected\"", PressOkAll(device));
            device.Tap("Upload New");
            Assert.Contains("message: \"No Studies Found\"", PressOkAll(device));
        }

        /// <summary>
        /// Each case lists the answers to the two questions and the file names expected to remain,
        /// in ordinal order. Yes/Yes keeps only the accounts file, No/Yes removes only the uploaded
        /// CSV, and No/No removes nothing.
        /// </summary>
        [Theory]
        [InlineData("Yes", "Yes", new[] { "FTPAccounts.xml" })]
        [InlineData("No", "Yes", new[] { "FTPAccounts.xml", "Study_1.csv", "UploadLocations.xml", "X.qpsmrinp" })]
        [InlineData("No", "No", new[] { "FTPAccounts.xml", "Study_0UPLOADED.csv", "Study_1.csv", "UploadLocations.xml", "X.qpsmrinp" })]
        public void ClearFilesDeletesWhatTheAnswersSay(string clearInputFiles, string sure, string[] left)
        {
            // Content is irrelevant; only which files survive is checked.
            foreach (string name in new[] { "FTPAccounts.xml", "Study_0UPLOADED.csv", "Study_1.csv", "UploadLocations.xml", "X.qpsmrinp" })
                File.WriteAllText(Path.Combine(appFolder, name), "x");
            using Device device = Device.Start<HomeScreen>();

            device.Tap("Clear Files");
            device.Press(clearInputFiles);
            Assert.Contains("Are you sure you want to clear the directory?", device.Screen());
            device.Press(sure);

            Assert.Null(device.CurrentDialog);
            // Ordinal order puts F before S, U and X, which is the order the expected arrays are
            // written in.
            Assert.Equal(left, Directory.GetFiles(appFolder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void StartInterviewOpensTheInterviewForThePickedPackage()
        {
            // The content does not matter; only the listing and the path handed on are checked.
            string package = Path.Combine(appFolder, "X.qpsmrinp");
            File.WriteAllText(package, "x");
            using Device device = Device.Start<HomeScreen>();

            device.Tap("Start Interview");
            Assert.Contains("0: \"X.qpsmrinp\"", device.Screen());
            device.Pick("lstFilesToUse", 0);

            Assert.IsType<MainActivity>(device.CurrentActivity);
            // The picked package's full path is passed to MainActivity as the "File To Use" extra.
            Assert.Equal(package, device.CurrentActivity.Intent.GetStringExtra("File To Use"));
        }
    }
}
