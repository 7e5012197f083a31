/*
 * Runs the app's launcher screen, which offers four workflows over the local application data
 * folder: starting an interview from a downloaded .qpsmrinp file, listing and downloading
 * questionnaires from the selected FTP account over SFTP or FTPS, uploading .csv result files to a
 * study's upload location, and listing or clearing local files. Every workflow fills the one
 * shared ListView and attaches an ItemClick handler, and the GlobalHome fields listPurpose and
 * busy decide which handler acts on a pick. Network jobs are posted to the main looper behind
 * TaskStarted, and each posted job ends with TaskFinished. The selected account is parsed from
 * GlobalHome.accountXMLString and is reloaded when the account screen returns Ok.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using Android.Content.PM;
using Android.Animation;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Listing Orientation and ScreenSize in ConfigurationChanges makes Android keep this activity
    /// through a rotation instead of recreating it, so OnCreate does not run again and the list,
    /// its handlers and ftpAccount stay as they were.
    /// </summary>
    [Activity(Label = "Companion Input", MainLauncher = true, Icon = "@drawable/icon", Name = "scot.veldatro.activity.companioninput", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class HomeScreen : Activity
    {
        /// <summary>
        /// The single list used by every workflow; each one clears its adapter and sets a new one,
        /// but ItemClick handlers pile up on it, which is why the handlers check
        /// GlobalHome.listPurpose.
        /// </summary>
        ListView lstShowFiles;
        TextView txtAccount;
        ShowFilesAdapter adapter;

        /// <summary>
        /// Parsed by ShowSelectedFTPAccount; stays null until an account XML string is available,
        /// and Download refuses to start while it is null.
        /// </summary>
        FTPAccount ftpAccount;

        /// <summary>
        /// Full path of UploadLocations.xml in the local data folder, set in OnCreate; the upload
        /// workflows read it and it is also handed to MainActivity.
        /// </summary>
        string UploadLocationPath;

        /// <summary>
        /// Set-up order matters: TaskPrepare must find the progress bar before any task can show
        /// it, and txtAccount must be found before ShowSelectedFTPAccount writes to it.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Clears any busy flag left over from an earlier screen so that the first list pick is
            // not ignored.
            GlobalHome.busy = false;
            SetContentView(Resource.Layout.homescreen);
            // Sets a process-wide .NET certificate check that accepts a server certificate only
            // when the SslPolicyErrors value is None, so any name mismatch or chain error fails
            // the FTPS connection.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = (b, c, e, f) => { return f == SslPolicyErrors.None; };
            Button btnStartInterview = FindViewById<Button>(Resource.Id.btnStartInterview);
            Button btnOpenFTPAccountPage = FindViewById<Button>(Resource.Id.btnOpenFTPAccountPage);
            Button btnDownload = FindViewById<Button>(Resource.Id.btnDownload);
            Button btnUploadNew = FindViewById<Button>(Resource.Id.btnUploadNew);
            Button btnUploadProject = FindViewById<Button>(Resource.Id.btnUploadProject);
            Button btnClearFiles = FindViewById<Button>(Resource.Id.btnClearFiles);
            Button btnShowFiles = FindViewById<Button>(Resource.Id.btnShowFiles);
            GlobalHome.currentContext = this;
            TaskPrepare();
            string version;
            // API 33 added the PackageInfoFlags overload of GetPackageInfo; older versions only
            // have the int-flags overload, so the call is chosen from the running SDK level.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 33)
                version = PackageManager.GetPackageInfo(PackageName, PackageManager.PackageInfoFlags.Of(0)).VersionName;
            else
                version = PackageManager.GetPackageInfo(PackageName, 0).VersionName;

            TextView txtVersion = FindViewById<TextView>(Resource.Id.txtVersion);
            txtVersion.Text = "Version " + version;

            lstShowFiles = FindViewById<ListView>(Resource.Id.lstFilesToUse);
            txtAccount = FindViewById<TextView>(Resource.Id.txtAccount);
            btnStartInterview.Click += (b, c) =>
            {
                StartInterview();
            };
            btnOpenFTPAccountPage.Click += (b, c) =>
            {
                OpenFTPAccounts();
            };
            btnDownload.Click += (b, c) =>
            {
                Download();
            };
            btnUploadNew.Click += (b, c) =>
            {
                UploadNew();
            };
            btnUploadProject.Click += (b, c) =>
            {
                UploadProject();
            };
            btnShowFiles.Click += (b, c) =>
            {
                ListFiles();
            };
            btnClearFiles.Click += (b, c) =>
            {
                ClearFiles();
            };

            // Built from the same folder that the interview, download and upload code read, so all
            // the workflows share one store.
            UploadLocationPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"/UploadLocations.xml";
            // Empties the cache directory each time the screen is created; see ClearCache.
            ClearCache();
            ShowSelectedFTPAccount();
            // The welcome message is shown at most once while GlobalHome.firsttime stays false,
            // and only when FTPAccounts.xml does not yet exist in the local data folder.
            if (GlobalHome.firsttime)
            {
                GlobalHome.firsttime = false;
                try
                {
                    string dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    string ftpLocation = dir + @"/FTPAccounts.xml";
                    if (!File.Exists(ftpLocation))
                    {
                        MessageBox.AndroidShow(this, "Welcome to Companion Input. Create an FTP account to downdload questionnaires from.",
                                    AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Looks up the progress bar once, stores it in GlobalHome where TaskStarted and
        /// TaskFinished reach it, and hides it until a task starts.
        /// </summary>
        private void TaskPrepare()
        {
            GlobalHome.progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar1);
            GlobalHome.progressBar.Visibility = ViewStates.Gone;
        }
        /// <summary>
        /// Shows the bar and animates its progress property from 0 to 500 with an ObjectAnimator
        /// kept in GlobalHome, so TaskFinished can pause that same animator later.
        /// </summary>
        private void TaskStarted()
        {
            if (GlobalHome.progressBar != null)
            {
                GlobalHome.progressBar.Visibility = ViewStates.Visible;
                GlobalHome.animation = ObjectAnimator.OfInt(GlobalHome.progressBar, "progress", 0, 500);
                if (GlobalHome.animation != null)
                    GlobalHome.animation.Start();
            }
        }
        /// <summary>
        /// Pauses the running animation rather than ending it, then hides the bar; both checks let
        /// this run even if TaskPrepare never found a bar.
        /// </summary>
        private void TaskFinished()
        {
            if (GlobalHome.progressBar != null)
            {
                if (GlobalHome.animation != null)
                    GlobalHome.animation.Pause();
                GlobalHome.progressBar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Returning from another activity makes this one current again, so
        /// GlobalHome.currentContext is reset before anything else runs.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            GlobalHome.currentContext = this;
            base.OnActivityResult(requestCode, resultCode, data);

            // selectFTP is the request code used in OpenFTPAccounts. Only an Ok result reloads
            // the selected account.
            if (requestCode == GlobalHome.selectFTP && resultCode == Result.Ok)
            {
                ShowSelectedFTPAccount();
            }
        }

        /// <summary>
        /// Offers the .qpsmrinp files in the top level of the local data folder; picking one opens
        /// MainActivity with that file's full path.
        /// </summary>
        private void StartInterview()
        {
            GlobalHome.currentContext = this;
            GlobalHome.listPurpose = ListPurpose.Interview;
            lstShowFiles.Adapter = null;
            List<string> filesToUse = new List<string>();
            List<string> filesInput = new List<string>();
            GlobalHome.filesToDownload = new List<string>();
            // The extension check ignores case here, for example "Study.QPSMRINP" matches, but the
            // Contains check in the loop below is case-sensitive, so such a file would be dropped
            // from the list.
            filesToUse = Directory.GetFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)).Where(f => f.EndsWith(".qpsmrinp", StringComparison.OrdinalIgnoreCase)).ToList<string>();
            if (filesToUse.Count == 0)
            {
                MessageBox.Show("No files found. Please download a usable file.", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // filesInput (names shown) and GlobalHome.filesToDownload (full paths) are filled
                // in the same order, so a list position indexes both.
                foreach (var val in filesToUse)
                {
                    if (val != null && val != "" && val.Contains(".qpsmrinp"))
                    {
                        string fileName = Path.GetFileName(val);
                        filesInput.Add(fileName);
                        GlobalHome.filesToDownload.Add(val);
                    }
                }

                // Setting listPurpose to Interview at the start of this method is what lets the
                // handler below act; any other workflow changes it and so disables that handler.
                lstShowFiles.Visibility = ViewStates.Visible;
                adapter = new ShowFilesAdapter(this, filesInput);
                lstShowFiles.Adapter = adapter;

                lstShowFiles.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                {
                    // ItemClick handlers are added every time a list is shown and are never
                    // removed. Each handler therefore checks listPurpose, so that only the one
                    // matching the current list acts on a click, and the one that acts clears it,
                    // so that the handler of an earlier Start Interview starts no second interview.
                    if (GlobalHome.listPurpose != ListPurpose.Interview)
                        return;
                    GlobalHome.listPurpose = ListPurpose.None;

                    // busy stops a second pick from starting another interview while one is being
                    // launched.
                    if (GlobalHome.busy)
                        return;

                    GlobalHome.busy = true;
                    string temp = lstShowFiles.Adapter.GetItem(e.Position).ToString();
                    // Uses the full path stored at the same position rather than the shown name,
                    // because MainActivity needs the absolute file location.
                    string fullyFTPFile = GlobalHome.filesToDownload[e.Position];
                    if (fullyFTPFile != null && fullyFTPFile != "")
                    {
                        Intent myIntent = new Intent(this, typeof(MainActivity));
                        // The extra keys "File To Use", "Upload Locations Path" and "Serial Path"
                        // must match the keys MainActivity reads; Serial Path is passed as an
                        // empty string.
                        myIntent.PutExtra("File To Use", fullyFTPFile);
                        myIntent.PutExtra("Upload Locations Path", UploadLocationPath);
                        myIntent.PutExtra("Serial Path", "");
                        StartActivity(myIntent);
                        GlobalHome.busy = false;
                    }
                };
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs once the list is set up, not after a pick; the handler then clears busy itself
            // after starting MainActivity.
            GlobalHome.busy = false;
        }

        /// <summary>
        /// Both runnables go to the main looper: TaskStarted is put at the front of the queue and
        /// GetFiles at the back, so the bar is shown before the file list is fetched, and both run
        /// on the UI thread.
        /// </summary>
        private void Download()
        {
            GlobalHome.listPurpose = ListPurpose.Download;
            GlobalHome.currentContext = this;
            if (ftpAccount != null)
            {
                Handler h = new Handler(this.MainLooper);
                h.PostAtFrontOfQueue(new Java.Lang.Runnable(TaskStarted));
                h.Post(new Java.Lang.Runnable(GetFiles));
            }
            else
            {
                MessageBox.Show("No FTP Account Connected", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Fetches the remote .qpsmrinp list for ftpAccount with SFTP or FTPS, as set by its Sftp
        /// flag, shows it in the list and attaches a handler that downloads the picked entry.
        /// </summary>
        private void GetFiles()
        {
            GlobalHome.currentContext = this;
            // Hides the old list while fetching so that a stale entry cannot be picked against the
            // new GlobalHome.filesToDownload.
            lstShowFiles.Adapter = null;
            lstShowFiles.Visibility = ViewStates.Invisible;
            GlobalHome.filesToDownload = new List<string>();
            try
            {
                // Only the SFTP call receives FtpFolder; the FTPS call gets the URL and
                // credentials only.
                if (ftpAccount.Sftp)
                    GlobalHome.filesToDownload = HandleSFTP.SftpGetSiteList(".qpsmrinp", "Available questionnaires (SFTP)", ftpAccount.FtpUrl, ftpAccount.FtpUser, ftpAccount.FtpPass, ftpAccount.FtpFolder);
                else
                    GlobalHome.filesToDownload = HandleFTPS.FtpsGetSiteList(".qpsmrinp", "Available questionnaires (FTPS)", ftpAccount.FtpUrl, ftpAccount.FtpUser, ftpAccount.FtpPass);

                if (GlobalHome.filesToDownload != null && GlobalHome.filesToDownload.Count() > 0)
                {
                    MessageBox.Show("Questionnaires available for download " + GlobalHome.filesToDownload.Count.ToString(), AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);

                    lstShowFiles.Visibility = ViewStates.Visible;
                    ArrayAdapter<string> adapter =
                        new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, (IList<string>)GlobalHome.filesToDownload);
                    lstShowFiles.Adapter = adapter;
                    // When repeated downloads have attached several of these handlers, the first
                    // one to run for a click sets busy and the rest return; DoDownloadNow clears
                    // busy when it ends.
                    lstShowFiles.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                    {
                        if (GlobalHome.listPurpose != ListPurpose.Download)
                            return;

                        if (GlobalHome.busy)
                            return;

                        GlobalHome.busy = true;
                        // The picked remote name is passed through GlobalHome.strFullFileFTP
                        // because a Java Runnable takes no arguments.
                        GlobalHome.strFullFileFTP = lstShowFiles.Adapter.GetItem(e.Position).ToString();
                        Handler h = new Handler(this.MainLooper);
                        h.PostAtFrontOfQueue(new Java.Lang.Runnable(TaskStarted));
                        h.Post(new Java.Lang.Runnable(DoDownloadNow));
                    };
                }
                else
                {
                    MessageBox.Show("No files found for download", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                GlobalHome.busy = false;
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs whether the fetch worked or threw, so the bar is always hidden after a listing
            // attempt.
            TaskFinished();
            GlobalHome.busy = false;
        }

        /// <summary>
        /// Downloads the remote file named in GlobalHome.strFullFileFTP into the local data folder
        /// under its bare file name and reports whether it replaced an existing copy.
        /// </summary>
        public void DoDownloadNow()
        {
            GlobalHome.currentContext = this;
            string fileName = GlobalHome.strFullFileFTP;
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    string temp = Path.GetFileName(fileName);
                    // Only the last path part is kept, so "/in/Survey1.qpsmrinp" is saved as
                    // "Survey1.qpsmrinp" in the local data folder, next to the files
                    // StartInterview lists.
                    string location = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"/" + temp;
                    bool replacing = false;
                    // An existing copy is deleted before the transfer, so if the download then
                    // fails the old file is gone and nothing takes its place.
                    if (File.Exists(location))
                    {
                        File.Delete(location);
                        replacing = true;
                    }
                    if (ftpAccount.Sftp)
                    {
                        if (HandleSFTP.SftpDownloadFile(fileName, location, ftpAccount.FtpUrl,  ftpAccount.FtpUser, ftpAccount.FtpPass))
                        {
                            if (replacing)
                                MessageBox.Show("(SFTP) Replaced existing: " + temp, AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                            else
                                MessageBox.Show("(SFTP) Download Completed: " + temp, AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        if (HandleFTPS.FtpsDownloadFile(location, ftpAccount.FtpUrl, ftpAccount.FtpUser, ftpAccount.FtpPass))
                        {
                            if (replacing)
                                MessageBox.Show("(FTPS) Replaced existing: " + temp, AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                            else
                                MessageBox.Show("(FTPS) Download Completed: " + temp, AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);

                        }
                    }
                }
                // Set even when fileName was empty or the transfer returned false; only a thrown
                // exception skips it.
                GlobalHome.downloaded = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Like GetFiles, ends the task and clears busy on success or failure, which re-enables
            // the download list for the next pick.
            TaskFinished();
            GlobalHome.busy = false;
        }

        /// <summary>
        /// Shows the study names from UploadLocations.xml; picking one runs ItemClickUpload.
        /// </summary>
        private void UploadNew()
        {
            GlobalHome.currentContext = this;
            GlobalHome.listPurpose = ListPurpose.Upload;
            try
            {
                lstShowFiles.Adapter = null;
                var filesToUse = new List<string>();
                var filesToShow = new List<string>();
                try
                {
                    filesToUse = Directory.EnumerateFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "*", SearchOption.AllDirectories).ToList();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                if (File.Exists(UploadLocationPath))
                {
                    List<UploadLocations> uploadLocations = UploadLocations.LoadXml(UploadLocationPath);
                    foreach (UploadLocations l in uploadLocations)
                    {
                        filesToShow.Add(l.StudyName);
                    }
                    lstShowFiles.Visibility = ViewStates.Visible;
                    lstShowFiles.Adapter = new ShowFilesAdapter(this, filesToShow);
                    // Adds another ItemClickUpload subscription on each call; the handler removes
                    // one subscription on each pick.
                    lstShowFiles.ItemClick += ItemClickUpload;
                }
                else
                {
                    MessageBox.Show("No Studies Found", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Selects the upload location whose StudyName matches the pick, gathers every non-uploaded
        /// .csv under the data folder, and posts DoUploadFiles when a connection is available.
        /// </summary>
        private void ItemClickUpload(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (GlobalHome.listPurpose != ListPurpose.Upload)
                return;
            GlobalHome.currentContext = this;
            // Unsubscribing on the first pick means a later pick does nothing until Upload New or
            // Upload Project is pressed again.
            lstShowFiles.ItemClick -= ItemClickUpload;
            try
            {
                string which = lstShowFiles.Adapter.GetItem(e.Position).ToString();
                List<string> filesToUse = new List<string>();
                try
                {
                    filesToUse = Directory.EnumerateFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "*", SearchOption.AllDirectories).ToList();
                }
                catch (Exception e2)
                {
                    MessageBox.Show(e2.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                GlobalHome.uploadToUse = null;
                var uploadLocations = UploadLocations.LoadXml(UploadLocationPath);
                // If two locations share a StudyName the last one in the file wins, because the
                // loop does not stop at the first match.
                foreach (UploadLocations l in uploadLocations)
                {
                    if (which == l.StudyName)
                        GlobalHome.uploadToUse = l;
                }

                if (GlobalHome.uploadToUse == null)
                {
                    MessageBox.Show("Could not find upload location.", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                    lstShowFiles.Visibility = ViewStates.Invisible;
                    return;
                }

                // The connection check is delegated to IsWifiAvailable.isUploadAvailable; when it
                // returns false nothing is queued and the location stays stored in
                // GlobalHome.uploadToUse.
                var conn = IsWifiAvailable.isUploadAvailable(this.ApplicationContext);
                if (conn)
                {
                    GlobalHome.filesToUpload = new List<string>();
                    foreach (string f in filesToUse)
                    {
                        // Collects every .csv except copies already renamed with the UPLOADED
                        // suffix, for example "Survey1_01.csv" but not "Survey1_01UPLOADED.csv";
                        // DoUploadFiles narrows this list to the chosen study.
                        if (!f.EndsWith("UPLOADED.csv") && f.EndsWith(".csv"))
                        {
                            GlobalHome.filesToUpload.Add(f);
                        }
                    }
                    if (GlobalHome.filesToUpload.Count == 0)
                    {
                        MessageBox.Show("No Files To Upload", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        Handler h = new Handler(this.MainLooper);
                        h.PostAtFrontOfQueue(new Java.Lang.Runnable(TaskStarted));
                        h.Post(new Java.Lang.Runnable(DoUploadFiles));
                    }
                }
                else
                {
                    MessageBox.Show("Failed to upload, no internet connection.", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on the main looper after TaskStarted and uploads each file in
        /// GlobalHome.filesToUpload to GlobalHome.uploadToUse, reporting each file's result in its
        /// own message box.
        /// </summary>
        private void DoUploadFiles()
        {
            foreach (string filename in GlobalHome.filesToUpload)
            {
                bool ok = false;
                // The suffix filter is applied again because ItemClickUploadAll does not exclude
                // already-uploaded copies.
                if (!filename.EndsWith("UPLOADED.csv") && filename.EndsWith(".csv"))
                {
                    try
                    {
                        string fileNoPath = Path.GetFileName(filename);
                        // Matches the file name against the study name minus its extension: with
                        // StudyName "Survey1.qpsmrinp" the prefix is "Survey1", so
                        // "Survey1_01.csv" is uploaded and "Other_01.csv" is skipped with no
                        // message.
                        if (fileNoPath.StartsWith(Path.GetFileNameWithoutExtension(GlobalHome.uploadToUse.StudyName)))
                        {
                            try
                            {
                                if (GlobalHome.uploadToUse.Sftp)
                                {
                                    // For SFTP the target folder is created first, then the file
                                    // is uploaded into it; the FTPS path passes no folder.
                                    HandleSFTP.SftpCreateFolder(GlobalHome.uploadToUse.Url, GlobalHome.uploadToUse.User, GlobalHome.uploadToUse.Pass, GlobalHome.uploadToUse.Folder);
                                    ok = HandleSFTP.SftpUploadFile(filename, GlobalHome.uploadToUse.Url, GlobalHome.uploadToUse.User, GlobalHome.uploadToUse.Pass, GlobalHome.uploadToUse.Folder);
                                }
                                else
                                    ok = HandleFTPS.FtpsUploadFile(filename, GlobalHome.uploadToUse.Url, GlobalHome.uploadToUse.User, GlobalHome.uploadToUse.Pass);

                                if (ok)
                                {
                                    // A successful upload renames the file by copying it to
                                    // "<name>UPLOADED.csv" and deleting the original, so the next
                                    // upload run skips it; File.Copy throws if that copy already
                                    // exists, which leaves the original in place.
                                    if (File.Exists(filename) && !filename.Contains("UPLOADED"))
                                    {
                                        File.Copy(filename, Path.GetDirectoryName(filename) + @"/" + Path.GetFileNameWithoutExtension(filename) + "UPLOADED.csv");
                                        File.Delete(filename);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Upload Failed: " + ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        if (ok)
                            MessageBox.Show("Upload Successful: " + fileNoPath, AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                        if (e.InnerException != null)
                            MessageBox.Show(e.InnerException.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            // Called once after the loop, not per file, so the bar stays up until every file has
            // been tried.
            TaskFinished();
        }

        /// <summary>
        /// Same study list as UploadNew but attaches ItemClickUploadAll; when UploadLocations.xml
        /// is missing it shows no message and leaves the list empty.
        /// </summary>
        private void UploadProject()
        {
            GlobalHome.currentContext = this;
            GlobalHome.listPurpose = ListPurpose.Upload;
            try
            {
                lstShowFiles.Adapter = null;
                if (File.Exists(UploadLocationPath))
                {
                    var uploadLocations = UploadLocations.LoadXml(UploadLocationPath);
                    List<string> as2 = new List<string>();
                    foreach (UploadLocations l in uploadLocations)
                    {
                        as2.Add(l.StudyName);
                    }
                    lstShowFiles.Visibility = ViewStates.Visible;
                    adapter = new ShowFilesAdapter(this, as2);
                    lstShowFiles.Adapter = adapter;
                    lstShowFiles.ItemClick += ItemClickUploadAll;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Finds the picked study's location and queues every .csv under the data folder whose name
        /// starts with that study's name, without the connection check that ItemClickUpload makes.
        /// </summary>
        private void ItemClickUploadAll(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (GlobalHome.listPurpose != ListPurpose.Upload)
                return;
            GlobalHome.currentContext = this;
            // One subscription is removed per pick, as in ItemClickUpload, so each Upload Project
            // press allows one upload.
            lstShowFiles.ItemClick -= ItemClickUploadAll;
            try
            {
                string which = lstShowFiles.Adapter.GetItem(e.Position).ToString();

                GlobalHome.uploadToUse = null;
                var uploadLocations = new List<UploadLocations>();
                if (File.Exists(UploadLocationPath))
                {
                    uploadLocations = UploadLocations.LoadXml(UploadLocationPath);
                    foreach (UploadLocations l in uploadLocations)
                    {
                        if (l.StudyName == which)
                            GlobalHome.uploadToUse = l;
                    }
                }

                if (GlobalHome.uploadToUse == null)
                {
                    MessageBox.Show("Could not find upload location.", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                    lstShowFiles.Visibility = ViewStates.Invisible;
                    return;
                }

                List<string> filesToUse = new List<string>();
                // Not inside the inner try, so a folder read error is caught by the outer catch
                // below, which shows the same kind of message.
                filesToUse = Directory.EnumerateFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "*", SearchOption.AllDirectories).ToList();
                try
                {

                    if (uploadLocations == null)
                    {
                        MessageBox.Show("Upload Locations file is empty", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    GlobalHome.filesToUpload = new List<string>();
                    foreach (string f in filesToUse)
                    {
                        string fileName = Path.GetFileName(f);
                        // Prefix matching uses the extension-less study name, for example
                        // "Survey1" from "Survey1.qpsmrinp", the same rule DoUploadFiles applies
                        // again.
                        if (fileName.EndsWith(".csv") && fileName.StartsWith(Path.GetFileNameWithoutExtension(GlobalHome.uploadToUse.StudyName)))
                            GlobalHome.filesToUpload.Add(f);
                    }

                    if (GlobalHome.filesToUpload.Count == 0)
                    {
                        MessageBox.Show("No files found to upload", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    Handler h = new Handler(this.MainLooper);
                    h.PostAtFrontOfQueue(new Java.Lang.Runnable(TaskStarted));
                    h.Post(new Java.Lang.Runnable(DoUploadFiles));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Opens the account screen with request code GlobalHome.selectFTP so that OnActivityResult
        /// can tell its result apart.
        /// </summary>
        private void OpenFTPAccounts()
        {
            GlobalHome.currentContext = this;
            try
            {
                Intent myIntent = new Intent(this, typeof(FTPAccountScreen));
                StartActivityForResult(myIntent, GlobalHome.selectFTP);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Rebuilds ftpAccount from GlobalHome.accountXMLString and shows its FtpNote; with no XML
        /// it only changes the label and leaves ftpAccount as it was.
        /// </summary>
        public void ShowSelectedFTPAccount()
        {
            GlobalHome.currentContext = this;
            try
            {
                if (GlobalHome.accountXMLString != null && GlobalHome.accountXMLString != "")
                {
                    ftpAccount = FTPAccount.LoadFromXMLString(GlobalHome.accountXMLString);
                    txtAccount.Text = "Selected FTP Account: " + ftpAccount.FtpNote;
                }
                else
                {
                    txtAccount.Text = "No FTP Account Selected. Download is unavailable.";
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Two-step confirmation: the first dialog asks whether input files go too, and the second
        /// confirms; only the top level of the local data folder is touched, never subfolders.
        /// </summary>
        private void ClearFiles()
        {
            GlobalHome.currentContext = this;
            try
            {
                var alert = new AlertDialog.Builder(this);
                AlertDialog alertDialog = alert.Create();
                alertDialog.SetTitle("Clear Files");
                alertDialog.SetMessage("Would you like to clear input files as well?");
                // SetButton2 labels this "Yes" and SetButton labels "No"; the platform decides
                // where each button is placed.
                alertDialog.SetButton2("Yes", (c, ev) =>
                {
                    var alert2 = new AlertDialog.Builder(this);
                    AlertDialog alertDialog2 = alert2.Create();
                    alertDialog2.SetTitle("Are You Sure?");
                    alertDialog2.SetMessage("Are you sure you want to clear the directory?");
                    alertDialog2.SetButton2("Yes", (c2, ev2) =>
                    {
                        var filesOnDevice = new List<string>();
                        filesOnDevice = Directory.GetFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)).ToList<string>();
                        foreach (var val in filesOnDevice)
                        {
                            // "Yes" deletes every top-level file except FTPAccounts.xml, including
                            // .qpsmrinp questionnaires, UploadLocations.xml and any .csv not yet
                            // uploaded.
                            if (val != null && val != "" && !val.Contains("FTPAccounts.xml"))
                                File.Delete(val);
                        }
                    });
                    alertDialog2.SetButton("No", (c2, ev2) =>
                    {
                    });
                    alertDialog2.Show();
                });
                alertDialog.SetButton("No", (c, ev) =>
                {
                    var alert2 = new AlertDialog.Builder(this);
                    AlertDialog alertDialog2 = alert2.Create();
                    alertDialog2.SetTitle("Are You Sure?");
                    alertDialog2.SetMessage("Are you sure you want to clear the directory?");
                    alertDialog2.SetButton2("Yes", (c2, ev2) =>
                    {
                        var filesOnDevice = new List<string>();
                        filesOnDevice = Directory.GetFiles(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)).ToList<string>();
                        foreach (var val in filesOnDevice)
                        {
                            // Because the path must contain "UPLOADED.csv", "No" deletes only the
                            // renamed copies of uploaded results, for example
                            // "Survey1_01UPLOADED.csv", and keeps questionnaires, settings and
                            // unsent .csv files.
                            if (val != null && val != "" && !val.Contains(".qpsmrinp") && !val.Contains("UploadLocations") && !val.Contains("FTPAccounts.xml") && val.Contains("UPLOADED.csv"))
                                File.Delete(val);
                        }
                    });
                    alertDialog2.SetButton("No", (c2, ev2) =>
                    {
                    });
                    alertDialog2.Show();
                });
                alertDialog.Show();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Deletes the files directly in the app's cache directory; subfolders and their contents
        /// are left alone, and an error stops the loop and is shown once.
        /// </summary>
        private void ClearCache()
        {
            GlobalHome.currentContext = this;
            try
            {
                var dir = CacheDir.ToString();
                var logFiles = Directory.GetFiles(dir).ToList<string>();
                if (logFiles.Count > 0)
                {
                    foreach (var file in logFiles)
                    {
                        if (File.Exists(file))
                            File.Delete(file);

                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Lists the name of every file under the local data folder, subfolders included, for
        /// viewing only.
        /// </summary>
        private void ListFiles()
        {
            GlobalHome.currentContext = this;
            // The files shown here are for looking at only, so no list's ItemClick handler acts
            // on a pick.
            GlobalHome.listPurpose = ListPurpose.None;
            try
            {
                lstShowFiles.Adapter = null;
                string dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                var filesOnDevice = new List<string>();
                filesOnDevice = Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).ToList();
                lstShowFiles.Visibility = ViewStates.Visible;
                if (filesOnDevice.Count > 0)
                {
                    List<string> filesToShow = new List<string>();
                    foreach (var f in filesOnDevice)
                    {
                        // Only bare names are shown, so files with the same name in different
                        // subfolders appear as duplicate rows.
                        filesToShow.Add(Path.GetFileName(f));
                    }
                    adapter = new ShowFilesAdapter(this, filesToShow);
                    lstShowFiles.Adapter = adapter;
                }
                else
                {
                    // On an empty folder a single placeholder row is shown instead of an empty
                    // list.
                    filesOnDevice.Add("No Files On Device");
                    adapter = new ShowFilesAdapter(this, filesOnDevice);
                    lstShowFiles.Adapter = adapter;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Also reached after an exception, so the list stays visible even when it could not be
            // filled.
            lstShowFiles.Visibility = ViewStates.Visible;
        }
    }
}
