/*
 * Keeps a list of FTPS and SFTP accounts in an XML file under local application data, lets the
 * user add, edit or delete them, and hands the chosen one back to the calling activity.
 * GetAccounts loads the file and binds it through FTPAccountsAdapter; Select passes the account as
 * XML in GlobalHome.accountXMLString and finishes with Result.Ok. Storing from AccountDialog posts
 * TaskStartedAccount and AddAccount to the main looper; AddAccount checks the site through
 * IsValidConnection and, if it passes, WriteXML saves and GetAccounts reloads. The static
 * GlobalAccount shares the current account, the storeFailed flag, the dialog, progress bar and
 * animation.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Xml.Serialization;

    using Android.Animation;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Widget;

    using Handler = Android.OS.Handler;

    [Activity(Label = "FTPAccountScreen")]
    public class FTPAccountScreen : Activity
    {
        /// <summary>
        /// In-memory account list. GetAccounts replaces it with a new instance on every load and
        /// WriteXML serializes it whole, so an adapter built over an earlier instance would no
        /// longer match it.
        /// </summary>
        [XmlArray("accounts"), XmlArrayItem(typeof(FTPAccount), ElementName = "FTPAccount")]
        List<FTPAccount> accounts;

        Button btnAddFTP;
        ListView lstFTP;
        FTPAccountsAdapter adapter;
        string strAccountsFile;
        // The listed account that Edit + Store Account replaces; null when adding.
        FTPAccount editedAccount;
        
        /// <summary>
        /// Order matters here: lstFTP and strAccountsFile must be set before GetAccounts, which
        /// reads the file and sets the list view, and TaskPrepareAccount must put the progress bar
        /// into GlobalAccount before any store posts TaskStartedAccount.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ftp_account);

            GlobalHome.currentContext = this;
            // Replaces the process-wide certificate check used by ServicePointManager connections:
            // a server certificate is accepted only when there are no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback = delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            // Get our button from the layout resource,
            // and attach an event to it
            btnAddFTP = FindViewById<Button>(Resource.Id.btnAddFTP);
            lstFTP = FindViewById<ListView>(Resource.Id.lstFTP);

            btnAddFTP.Click += AccountAddEvent;

            accounts = new List<FTPAccount>();
            var AppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            strAccountsFile = AppDataFolder + System.IO.Path.AltDirectorySeparatorChar + "FTPAccounts.xml";
            TaskPrepareAccount();
            // Clears shared state so the first Add dialog opens with empty fields and
            // GlobalAccount.account is not null.
            GlobalAccount.storeFailed = false;
            GlobalAccount.account = new FTPAccount();

            GetAccounts();
            lstFTP.ItemClick += ItemClickAccount;
        }
        /// <summary>
        /// Puts the progress bar into GlobalAccount so TaskStartedAccount and TaskFinishedAccount
        /// can reach it, and hides it until a store begins.
        /// </summary>
        void TaskPrepareAccount()
        {
            // Get layout items
            GlobalAccount.progressBar = FindViewById<ProgressBar>(Resource.Id.progressAddingAccount);

            // Set the initial visibility of the progress bar.
            GlobalAccount.progressBar.Visibility = Android.Views.ViewStates.Gone;
        }
        void TaskStartedAccount()
        {
            // Show the progress bar when the task starts.
            if (GlobalAccount.progressBar != null)
            {
                GlobalAccount.progressBar.Visibility = Android.Views.ViewStates.Visible;
                // Animates the bar's progress property from 0 to 500; the animator is kept in
                // GlobalAccount so TaskFinishedAccount can pause it when the site check ends.
                GlobalAccount.animation = ObjectAnimator.OfInt(GlobalAccount.progressBar, "progress", 0, 500);
                if (GlobalAccount.animation != null)
                    GlobalAccount.animation.Start();
            }
        }
        /// <summary>
        /// Undoes TaskStartedAccount at the end of IsValidConnection, whether the check passed or
        /// failed: the animation is paused and the bar hidden.
        /// </summary>
        void TaskFinishedAccount()
        {
            if (GlobalAccount.progressBar != null)
            {
                if (GlobalAccount.animation != null)
                    GlobalAccount.animation.Pause();
                GlobalAccount.progressBar.Visibility = Android.Views.ViewStates.Gone;
            }
        }
        void ItemClickAccount(object sender, AdapterView.ItemClickEventArgs e)
        {
            GlobalAccount.storeFailed = false;
            // Takes the listed instance itself, so Delete and the edit replacement in AddAccount
            // act on the entry shown at this position.
            GlobalAccount.account = accounts[e.Position];

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            Android.App.AlertDialog connectFTP = alert.Create();
            connectFTP.SetTitle("Account Options for " + FTPAccountsAdapter.GetAccountShow(GlobalAccount.account));
            connectFTP.SetCanceledOnTouchOutside(false);

            // SetButton3, SetButton2 and SetButton fill the neutral, negative and positive button
            // slots.
            connectFTP.SetButton3("Cancel", (c, ev) =>
            {
                connectFTP.Cancel();
            });
            connectFTP.SetButton2("Edit", (c, ev) =>
            {
                AccountDialog(false, true);
                connectFTP.Cancel();
            });
            connectFTP.SetButton("Select", (c, ev) =>
            {
                // The chosen account travels as XML in GlobalHome.accountXMLString; the result
                // Intent carries no extras.
                GlobalHome.accountXMLString = GlobalAccount.account.ToXMLString();
                lstFTP.Visibility = Android.Views.ViewStates.Gone;
                Intent result = new Intent("");
                SetResult(Result.Ok, result);
                Finish();
            });
            connectFTP.Show();
        }

        #region FTP account add
        void AccountAddEvent(object sender, EventArgs e)
        {
            try
            {
                AccountDialog(true, false);

            }
            catch (Exception exc)
            {
                MessageBox.AndroidShow(this, exc.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds the account form in code and shows it. When adding with storeFailed set, the
        /// fields are refilled from GlobalAccount.account, which then holds the entry rejected last
        /// time; when editing, they come from the account chosen in ItemClickAccount and a Delete
        /// button is added.
        /// </summary>
        void AccountDialog(bool adding, bool edit)
        {
            LinearLayout ll = new LinearLayout(this);
            ll.Orientation = Orientation.Vertical;

            CheckBox sftpBox = new CheckBox(this);
            sftpBox.Text = "Use SFTP (not FTPS)";
            EditText urlText = new EditText(this);
            urlText.Hint = "URL";
            EditText userText = new EditText(this);
            userText.Hint = "User name";
            EditText passText = new EditText(this);
            passText.Hint = "Password";
            EditText folderText = new EditText(this);
            folderText.Hint = "Folder (SFTP only)";
            EditText noteText = new EditText(this);
            noteText.Hint = "Display name";
            if ((adding && GlobalAccount.storeFailed) || edit)
            {
                sftpBox.Checked = GlobalAccount.account.Sftp;
                urlText.Text = GlobalAccount.account.FtpUrl;
                userText.Text = GlobalAccount.account.FtpUser;
                passText.Text = GlobalAccount.account.FtpPass;
                folderText.Text = GlobalAccount.account.FtpFolder;
                noteText.Text = GlobalAccount.account.FtpNote;
            }
            ll.AddView(sftpBox);
            ll.AddView(urlText);
            ll.AddView(userText);
            ll.AddView(passText);
            ll.AddView(folderText);
            ll.AddView(noteText);

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            GlobalAccount.urlAd = alert.Create();
            if (edit)
                GlobalAccount.urlAd.SetTitle("Edit Account");
            else
                GlobalAccount.urlAd.SetTitle("Create New Account");
            GlobalAccount.urlAd.SetView(ll);
            if (edit)
            {
                GlobalAccount.urlAd.SetButton3("Delete", (c, ev) =>
                {
                    // Delete takes effect at once, with no site check and no confirmation: the
                    // chosen account is removed, the file rewritten and the list reloaded.
                    accounts.Remove(GlobalAccount.account);
                    WriteXML();
                    GetAccounts();
                });
            }
            GlobalAccount.urlAd.SetButton2("Cancel", (c, ev) =>
            {
            });
            GlobalAccount.urlAd.SetButton("Store Account", (c, ev) =>
            {
                // A fresh object is built, so a failed site check leaves the listed instance as
                // it was. An edit replaces the listed account once the check passes.
                editedAccount = edit ? GlobalAccount.account : null;
                GlobalAccount.account = new FTPAccount();
                GlobalAccount.account.Sftp = sftpBox.Checked;
                GlobalAccount.account.FtpUrl = urlText.Text.Trim();
                GlobalAccount.account.FtpUser = userText.Text.Trim();
                GlobalAccount.account.FtpPass = passText.Text.Trim();
                GlobalAccount.account.FtpFolder = folderText.Text.Trim();
                GlobalAccount.account.FtpNote = noteText.Text.Trim();

                // Both runnables go to the main looper: TaskStartedAccount is put at the front of
                // the queue so the progress bar shows before AddAccount, posted behind it, runs
                // the site check on the same thread.
                var handler = new Handler(this.MainLooper);
                handler.PostAtFrontOfQueue(new Java.Lang.Runnable(TaskStartedAccount));
                handler.Post(new Java.Lang.Runnable(AddAccount));
            });
            GlobalAccount.urlAd.Show();
        }
        /// <summary>
        /// A failed site check sets storeFailed so the next Add dialog is refilled with the values
        /// just typed. Otherwise the account replaces editedAccount or is appended, unless
        /// List.Contains already finds it or another account has the same note; once the check
        /// passes, the file is rewritten and the list reloaded even when nothing was stored.
        /// </summary>
        void AddAccount()
        {
            if (IsValidConnection())
            {
                try
                {
                    var skipStore = false;
                    if (accounts.Contains(GlobalAccount.account))
                    {
                        skipStore = true;
                    }
                    if (accounts.Count > 0)
                    {
                        foreach (FTPAccount fa in accounts)
                        {
                            // Display names must be unique. An edit may keep its own note.
                            if (GlobalAccount.account.FtpNote == fa.FtpNote && fa != editedAccount)
                            {
                                // Example: with an account noted Work listed, adding another noted
                                // Work is not stored; editing that same account and keeping Work
                                // passes because fa is editedAccount. Two empty notes also count
                                // as equal.
                                MessageBox.AndroidShow(this, "This display name is already being used", AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                                skipStore = true;
                                GlobalAccount.storeFailed = true;
                            }
                        }
                    }
                    // editedAccount is null when adding, so Contains is false unless the list
                    // holds null, and the new account is appended.
                    if (!skipStore && accounts.Contains(editedAccount))
                        accounts[accounts.IndexOf(editedAccount)] = GlobalAccount.account;
                    else if (!skipStore)
                        accounts.Add(GlobalAccount.account);
                    WriteXML();
                    GlobalAccount.storeFailed = false;
                    GetAccounts();
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else GlobalAccount.storeFailed = true;
        }
        /// <summary>
        /// The old file is deleted first, so opening the StreamWriter in append mode starts from an
        /// empty file and the result holds exactly one serialized list. Errors go to a message box
        /// and are not rethrown.
        /// </summary>
        private void WriteXML()
        {
            try
            {
                System.IO.TextWriter writer = null;
                XmlSerializer serializer;
                if (System.IO.File.Exists(strAccountsFile))
                    System.IO.File.Delete(strAccountsFile);
                serializer = new XmlSerializer(typeof(List<FTPAccount>));
                writer = new System.IO.StreamWriter(strAccountsFile, true);
                serializer.Serialize(writer, accounts);
                writer.Close();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Checks GlobalAccount.account against its server, SFTP or FTPS by the Sftp flag; only the
        /// SFTP check gets the folder. Any exception from the check counts as invalid.
        /// </summary>
        bool IsValidConnection()
        {
            bool isValid = false;
            try
            {
                if (GlobalAccount.account.Sftp)
                    isValid = HandleSFTP.SftpCheckSiteAccess(".qpsmrinp", "checking sftp site", GlobalAccount.account.FtpUrl, GlobalAccount.account.FtpUser, GlobalAccount.account.FtpPass, GlobalAccount.account.FtpFolder);
                else
                    isValid = HandleFTPS.FtpsCheckSiteAccess(".qpsmrinp", "checking ftps site", GlobalAccount.account.FtpUrl, GlobalAccount.account.FtpUser, GlobalAccount.account.FtpPass);
            }
            catch
            {
            }
            
            // Runs on every path, so the progress bar started for this store is hidden whatever
            // the result.
            TaskFinishedAccount();
            return isValid;
        }
        /// <summary>
        /// Replaces accounts with the file's contents and binds a new FTPAccountsAdapter to that
        /// new list. With no file the list stays empty, a message asks for an account and the list
        /// view keeps its current adapter; deleting the last account still writes a file, so an
        /// empty list is bound. Returns false only when reading or deserializing throws.
        /// </summary>
        private bool GetAccounts()
        {
            accounts = new List<FTPAccount>();
            try
            {
                if (System.IO.File.Exists(strAccountsFile))
                {
                    var serializer = new XmlSerializer(typeof(List<FTPAccount>));
                    // The stream is closed at the end of this block.
                    using System.IO.FileStream fileStream = new System.IO.FileStream(strAccountsFile, System.IO.FileMode.Open,
                                                    System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    accounts = (List<FTPAccount>)serializer.Deserialize(fileStream);
                    lstFTP.Visibility = Android.Views.ViewStates.Visible;
                    adapter = new FTPAccountsAdapter(this, accounts);
                    lstFTP.Adapter = adapter;
                }
                else
                {
                    MessageBox.AndroidShow(this, "No accounts saved. Add an account to continue", AllTexts.INF_Banner_Information, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message, AllTexts.INF_Banner_Request, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        #endregion FTP account add
    }
}
