using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.Data;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Locations;
using Android.Net;
using Android.Content.PM;
using Android.Security.Keystore;
using Android.Accounts;
using System.Text;
using System.Security.Cryptography;
using Android.Database;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Declaring screen size and orientation changes means Android does not recreate the activity
    /// on rotation, so the interview state held in fields survives. The height-listener interfaces
    /// are served by FragmentHeight, and the location-listener interface lets the location manager
    /// deliver positions to OnLocationChanged.
    /// </summary>
    [Activity(Label = "Companion Input", MainLauncher = false, Icon = "@drawable/icon",
             ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : Activity, ILocationListener,
        MultiResponseFragment.FragmentHeightListener,
        SingleResponseFragment.FragmentHeightListener,
        CharacterFragment.FragmentHeightListener,
        IntegerFragment.FragmentHeightListener,
        DateFragment.FragmentHeightListener,
        NoneFragment.FragmentHeightListener,
        FloatFragment.IFragmentHeightListener,
        TimeFragment.IFragmentHeightListener
    {
        /// <summary>
        /// Upper limit on entries drawn on one screen; DrawQuestions tests it before drawing each
        /// entry and stops adding entries once the screen holds this many.
        /// </summary>
        private readonly int maxOnScreen = 8;
        private ProjectSettings psMain;
        private ProjectDetailsPortable Pdp;
        private InputWindowOptions iwo;
        private StartUpInputDetails suid;
        /// <summary>
        /// Record info for the record being entered: its current and reached positions in the
        /// presentation list, its ZZZEND position and end reason, its random seed and a value per
        /// data column in IeiDataValues. DataNewRecordInput replaces it for each new record.
        /// </summary>
        private InputRecordInfo iriCurrent;
        /// <summary>
        /// Key passed to MakeDataRow when a record's row is created. Slot 1 holds the serial and
        /// has to stay a boxed long, because NewRecord and the end-of-record handler read it back
        /// with a (long) cast.
        /// </summary>
        private object[] keySerial;
        /// <summary>
        /// Data record block behind the CSV output; its ColumnsInData maps an entry index to a data
        /// column, and Next uses that one index for both drNew and iriCurrent.IeiDataValues.
        /// </summary>
        private DataRecordBlock drb;
        /// <summary>
        /// Input record block that checks values, filters entries and fills carry-forward text;
        /// DrawQuestions, ShowAnEntry and the ZZZ methods read its ColumnsInData for the
        /// entry-to-column mapping.
        /// </summary>
        private InputRecordBlock irb;
        private InputWindowInfo iwi;
        /// <summary>
        /// Data row of the current record. Next copies each validated answer into it at the entry's
        /// data column, column 4 holds the record's index into suid.IriAll, and SaveCSV turns it
        /// into the CSV line.
        /// </summary>
        private DataRow drNew;
        internal DataLog dlLogForRecord;
        private SpreadFileDetails sfd;
        /// <summary>
        /// True until Start is pressed. While true, Back does nothing, Abort simply closes the
        /// activity and Next performs the Start step; OnResume also uses it so that the package is
        /// loaded only on the first resume.
        /// </summary>
        private bool FirstLaunch = true;
        private Android.Net.Uri uri = null;
        private LinearLayout QP;
        public ObservableCollection<ListViewContent> lvcs;
        /// <summary>
        /// Named random seeds keyed by upper-cased random name, rebuilt by ChangeRecord for each
        /// record; ResponsesToShow prefers a non-zero seed from here over the record's own seed.
        /// </summary>
        private SortedList<string, int> slSeeds;
        private InputModeInUse imiuThisRecord;
        /// <summary>
        /// Index into iwi.IweAll of the entry that has focus, chosen at the end of DrawQuestions;
        /// IsCurrentAnswerOK and HasDataChanged read the entry at this index, and ShowButtons
        /// clamps it into range.
        /// </summary>
        private int indexWhichHasFocusOnScreen;
        /// <summary>
        /// Counts filled by CountKeystrokes at the end of a record and written out by the ZZZQWA,
        /// ZZZKSN and ZZZKSC entries in DoZZZAtEnd.
        /// </summary>
        private int questionsAnswered;
        private int keystrokesNumeric;
        private int keystrokesCharacter;
        private string originalThisText;
        private long serialNow;
        /// <summary>
        /// Cleared by ShowAnEntry for each entry it draws; DrawQuestions stops adding entries to
        /// the screen when it is set.
        /// </summary>
        private bool showingVideo;

        private Button btnNext, btnBack, btnAbort;
        private ScrollView mainScroll;
        /// <summary>
        /// Position in iwi.IweAll of the first entry that does not fit the placeholder height, set
        /// by FragmentHeight; zero means every entry drawn so far fits, and ClearScreen resets it
        /// before each draw.
        /// </summary>
        private int MaxRoomFor;
        //Location Manager
        LocationManager LocMan;
        /// <summary>
        /// Last position delivered to OnLocationChanged; null until the first one arrives, in which
        /// case the ZZZGNS and ZZZGES start values are left for SetGPSCoordinates to write later.
        /// </summary>
        Location CurrentLocation = null;
        /// <summary>
        /// Name of the provider chosen in OnCreate; GetBestProvider with enabledOnly true returns
        /// null when no enabled provider matches, and DoZZZStart then shows a toast instead of
        /// requesting updates.
        /// </summary>
        string locProv;



        public int FragHeight { get; set; }
        /// <summary>
        /// Height of the question placeholder in pixels, read from QuestionPlaceholder whenever it
        /// is known; FragmentHeight compares the running total of entry heights against this value
        /// less 20.
        /// </summary>
        public int AvailableHeight { get; set; }


        /// <summary>
        /// Sets up the screen, reads the package path and the upload-list path from the intent,
        /// wires the three buttons, seeds the record key and picks a location provider. The package
        /// itself is not read here; OnResume loads it from uri on the first resume.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            uri = null;
            // The question fragments hold their entry only in fields, so Android is given no
            // saved state to recreate them from; the screen is drawn afresh.
            base.OnCreate(null);

            SetContentView(Resource.Layout.Main);

            // Stores this activity as the shared context in GlobalHome, so the value there refers
            // to the running interview.
            GlobalHome.currentContext = this;

            // FileToUse is the package path and the basis of uri below; UploadLocationPath names
            // the XML list of upload targets that HandleUploadInfo reads and rewrites.
            FileToUse = Intent.GetStringExtra("File To Use");
            UploadLocationPath = Intent.GetStringExtra("Upload Locations Path");

            SetContentView(Resource.Layout.Main);

            btnNext = FindViewById<Button>(Resource.Id.btnNext);
            btnBack = FindViewById<Button>(Resource.Id.btnBack);
            btnAbort = FindViewById<Button>(Resource.Id.btnAbort);
            mainScroll = FindViewById<ScrollView>(Resource.Id.MainScroll);

            btnNext.Click += BtnNext_Click;
            btnBack.Click += BtnBack_Click;
            btnAbort.Click += BtnAbort_Click;

            // Slots 0 and 2 hold int zeros and slot 1 a long starting at 1, which the serial drawn
            // by RandomSerial replaces once the package is read; slots 3 and 4 stay null.
            keySerial = new object[5];
            keySerial[0] = 0;
            keySerial[1] = 1L;
            keySerial[2] = 0;

            LocMan = (LocationManager)GetSystemService(Context.LocationService);
            // Coarse accuracy with low power is asked for; the location only feeds the ZZZGNS
            // latitude and ZZZGES longitude entries.
            Criteria Criter = new Criteria
            {
                Accuracy = Accuracy.Coarse,
                PowerRequirement = Power.Low
            };
            locProv = LocMan.GetBestProvider(Criter, true);

            // OnResume tests this uri together with FirstLaunch to decide whether the package
            // still has to be read.
            uri = Android.Net.Uri.FromFile(new Java.IO.File(FileToUse));
        }
        /// <summary>
        /// Closes out the CSV file through FinishOffCSV while the activity is hidden; OnResume
        /// opens a new append-mode writer on the same file when the activity comes back.
        /// </summary>
        protected override void OnStop()
        {
            // suid is still null when the activity stops before a package was loaded.
            if (suid != null) HandleSpread.FinishOffCSV(suid.Drb.sfd);
            base.OnStop();
        }
        /// <summary>
        /// On the first resume the package is loaded, once. On later resumes of a loaded package the
        /// CSV stream is reopened and, after Start, the current screen is redrawn from
        /// IndexRandomNow.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            QP = FindViewById<LinearLayout>(Resource.Id.QuestionPlaceholder);
            // The height is taken only once the placeholder has been laid out; otherwise
            // AvailableHeight keeps its earlier value until InputFileChosen or the Start press
            // reads it again.
            if (QP.IsLaidOut)
            {
                AvailableHeight = QP.Height;
            }

            // First resume with a package path: load it and clear uri so a later resume cannot
            // load it twice. Later resumes of a loaded package take the second branch.
            if (uri != null && FirstLaunch == true) { InputFileChosen(uri); uri = null; }
            else if (drb != null)
            {
                // Appending keeps the records already written before OnStop closed the file; the
                // writer uses the spread file's own name and encoding.
                suid.Drb.sfd.SwSpread = new StreamWriter(suid.Drb.sfd.StrFullFileName, true, suid.Drb.sfd.EncodingSpread);
                // Before Start no screen has been drawn, so only the writer is reopened; after
                // Start the screen is rebuilt from the current position.
                if (FirstLaunch == false) DrawQuestions(InputMoveDirection.Forwards, iriCurrent.IndexRandomNow);
            }
        }
        /// <summary>
        /// Reads and verifies the package, builds the record block and CSV file, registers the
        /// upload location, draws a serial and creates the first data row. OnResume clears uri once
        /// this has run, so a later resume does not load the same file again.
        /// </summary>
        public void InputFileChosen(Android.Net.Uri uri)
        {
            Pdp = null;
            List<PackagePartInfo> ppiListFromInput = null;
            InputFileDefinition ifd = null;
            InputFileCheck ifc = null;
            InputFileOptions inputFileOptions = null;

             

            // Any exception while reading or checking the package shows a toast and ends the load
            // before the input objects are built.
            try
            {
                string strPath = uri.Path;
                // Everything up to and including the first colon is dropped, so a path such as
                // "/root:folder/study.inp" becomes "folder/study.inp"; with no colon IndexOf gives
                // -1, the start index is 0 and the whole path is kept.
                string strPathOnly = strPath.Substring(strPath.IndexOf(':') + 1);
                // ReadQPSMRinp fills the project details, package parts, definition, check data
                // and options; when it returns false the method stops quietly, suid stays null and
                // the Start prompt is not shown.
                if (!PackageHandling.ReadQPSMRinp(strPathOnly, out Pdp, out ppiListFromInput, out ifd, out ifc, out inputFileOptions))
                {
                    return;
                }
                // The input file name without extension is kept on the project details, together
                // with the options and the file type marker.
                Pdp.StrInpFileName = Path.GetFileNameWithoutExtension(strPathOnly);
                Pdp.ifo = inputFileOptions;
                Pdp.ftiu = FileTypeInUse.QPSMRinput;

                // The check data must name the same creation date, project and creating user as
                // the definition; any difference makes the activity refuse the file.
                if (ifc.DateCreated != ifd.DateCreated || ifc.ProjectName != ifd.ProjectName
                    || ifc.UserCreated != ifd.UserCreated)
                {
                    // A dialog would close with the activity, so the refusal is a toast. Finish only
                    // schedules the activity to close, so the method returns here.
                    Toast.MakeText(this, AllTexts.ERR_Tampered_Input, ToastLength.Long).Show();
                    Finish();
                    return;
                }

                // check that the check file and input definitions match this input file
                string Name1;
                string Name2;
                string Name3;
                // GetProjectNames derives three names from the definition, which must match the
                // three names stored in the check data below.
                PackagePortable.GetProjectNames(Pdp, out Name1, out Name2, out Name3);
                Pdp.ifo = inputFileOptions;
                // The number of entries recorded in the check data must equal the number of
                // entries actually read from the package.
                if (ifc.EntryLength != Pdp.Entries.Count)
                {
                    Toast.MakeText(this, AllTexts.ERR_Tampered_Input, ToastLength.Long).Show();
                    Finish();
                    return;
                }
                if (ifc.Name1 != Name1 || ifc.Name2 != Name2 || ifc.Name3 != Name3)
                {
                    Toast.MakeText(this, AllTexts.ERR_Tampered_Input, ToastLength.Long).Show();
                    Finish();
                    return;
                }

                // Runs CheckBuildDefsAll over the project details; the log given to it is not read
                // afterwards.
                EntryLog el = new EntryLog(null, null);
                CheckDefinitionsClass.CheckBuildDefsAll(el, Pdp);

                // The main text and button label switch to the Start prompt; the first Next press
                // then goes through the FirstLaunch branch of BtnNext_Click.
                TextView txtView = FindViewById<TextView>(Resource.Id.MainText);
                txtView.Text = "Press Start to create a new record for study " + Pdp.strStudyName;
                btnNext.Text = "Start";

                QP = FindViewById<LinearLayout>(Resource.Id.QuestionPlaceholder);
                AvailableHeight = QP.Height;
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, "Failed; " + e, ToastLength.Long).Show();
                uri = null;
                return;
            }

            // The second stage builds the options, record blocks, CSV file, serial and first data
            // row. An exception here shows a toast; fields assigned before it keep their values.
            try
            {
                // UsingDataInput makes DataNewRecordInput name its log after the CSV file, and
                // with SelectedOnly false an input hold in DrawQuestions is raised without
                // checking the filter against EcToTest.
                iwo = new InputWindowOptions(Pdp.ifo, true);
                iwo.UsingDataInput = true;
                iwo.SelectedOnly = false;

                // The edit-check flags depend on whether the project rejects unallocated
                // responses; they are kept on suid and passed into every check built by
                // MakeInputRecordCheck and CheckRecord.
                DataEditChecks dec = DataGeneral.DataEditChecksNormal(Pdp.RejectUnallocated);
                DataLog dlLog = new DataLog(base.Title, "AndroidInput_Loaded", 1000, Pdp.FullPath);
                irb = new InputRecordBlock(Pdp, dlLog, iwo);

                suid = new StartUpInputDetails();

                // The project directory comes from the full uri path, unlike strPathOnly above,
                // which had its colon prefix removed.
                Pdp.ProjectDirectory = Path.GetDirectoryName(uri.Path);
                suid.IriAll = new List<InputRecordInfo>();
                suid.Ps = new ProjectSettings();
                suid.PpiList = ppiListFromInput;
                suid.Pdp = Pdp;
                suid.Iwo = iwo;


                // The startup user name defaults to "Unknown" and otherwise comes from the first
                // device account: the part before '@' with every '.', ',' and '_' removed, so an
                // account whose part before the '@' is x.y_z gives xyz.
                string gmail = "Unknown";
                try
                {
                    Android.Accounts.Account[] accounts =
                        Android.Accounts.AccountManager.Get(this).GetAccounts();
                    if (accounts != null && accounts.Length > 0)
                    {
                        if (!String.IsNullOrEmpty(accounts[0].Name))
                        {
                            gmail = accounts[0].Name;
                            int indexAt = gmail.IndexOf('@');
                            if (indexAt >= 0) gmail = gmail.Substring(0, indexAt);
                            // Each pass removes the first remaining separator; IndexOfAny
                            // returning -1 ends the loop.
                            while (true)
                            {
                                int intSeparation = gmail.IndexOfAny(new char[] { '.', ',', '_' });
                                if (intSeparation == -1) break;
                                gmail = gmail.Remove(intSeparation, 1);
                            }
                        }
                        else
                        {
                            Toast.MakeText(this, "Unable to retrieve account name.", ToastLength.Long).Show();
                            gmail = "Unknown";
                        }
                    }
                    else
                    {

                        // With no accounts, the toast depends on whether the GET_ACCOUNTS
                        // permission is granted, so the user can tell a device without an account
                        // from a denied permission.
                        if (CheckSelfPermission(Android.Manifest.Permission.GetAccounts) == (Android.Content.PM.Permission.Granted))
                        {
                            Toast.MakeText(this, "Unable to retrieve accounts. Make sure you have an account associated with this device.", ToastLength.Long).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, "Accounts Permission is denied. Enable permission in App Info.", ToastLength.Long).Show();
                        }
                        gmail = "Unknown";
                    }
                }
                catch (System.Exception e)
                {
                    Toast.MakeText(this, "Accounts Permission is denied. Enable permission in App Info.", ToastLength.Long).Show();
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                    gmail = "Unknown";
                }


                

                // The startup info built from the account name is set before suid.Iwo is cloned
                // into iwo below; the ZZZ user, machine and start-time entries read it through
                // iwo.Isd.
                suid.Iwo.Isd = DataStartup.SetStartupInfo(gmail);
                suid.Dec = dec;
                // A new data record block with its own spread-file details; its log uses the
                // test-input text for both of its names.
                suid.Drb = new DataRecordBlock(Pdp);
                suid.Drb.sfd = new SpreadFileDetails(true);

                suid.Iwi = new InputWindowInfo();

                suid.Drb.dlLog = new DataLog(AllTexts.INF_Test_Input, AllTexts.INF_Test_Input, 100);
                // A fresh block has no DataTable yet, so the data set is made and
                // CreateNewDataFile sets up the CSV file described by sfd.
                if (suid.Drb.DataTable == null)
                {
                    suid.Drb.MakeDataSet();
                    sfd = suid.Drb.sfd;
                    sfd.SwSpread = suid.Drb.sfd.SwSpread;
                    InputStartNew.CreateNewDataFile(suid);
                    
                }

                // The activity keeps its own references to the pieces held in suid; iriCurrent and
                // iwi are replaced again by DataNewRecordInput below.
                iriCurrent = suid.Iwi.IriCurrent;
                psMain = suid.Ps;
                Pdp = suid.Pdp;
                drb = suid.Drb;
                iwi = suid.Iwi;
                iwi.IweAll = new System.Collections.ObjectModel.Collection<InputWindowEntry>();
                iwo = suid.Iwo.Clone();
                // The bare title is kept so ChangeRecord can rebuild it with each record's serial
                // number.
                originalThisText = base.Title.ToString();

                // Records here are entered in input mode, which ResponsesToShow uses to hide
                // responses marked SuspendInput.
                imiuThisRecord = InputModeInUse.Input;

                drNew = null;

                iwi.IriCurrent = iriCurrent;
                iwi.Pdp = suid.Pdp;


                try
                {
                    // Used serials are kept per study under local application data, for example
                    // "<app data>/Alpha Serials.xml" for a study named Alpha, one serial per line
                    // as read by ReadAllLines and written by WriteAllLines.
                    PrevSerialPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/" + Pdp.strStudyName + " Serials.xml";

                    if (System.IO.File.Exists(PrevSerialPath))
                    {
                        PreviousSerials = File.ReadAllLines(PrevSerialPath).ToList<string>();
                    }
                    else
                    {
                        // An empty file is created and its handle released at once, so the
                        // WriteAllLines call in RandomSerial can later rewrite it.
                        FileStream fs = System.IO.File.Create(PrevSerialPath);
                        fs.Dispose();
                        PreviousSerials = new List<string>();
                    }

                    // RandomSerial records the new serial in the list and file before returning
                    // it; -1 means the draw failed.
                    long SerialNow = RandomSerial();

                    if (SerialNow == -1)
                    {
                        Toast.MakeText(this, "Serial Creation Failed. Going back to home screen.", ToastLength.Long).Show();
                        // The home screen that started the interview lies below, so closing this
                        // activity goes back to it.
                        Finish();
                    }
                    else
                    {
                        keySerial[1] = SerialNow;
                    }
                }
                catch(System.Exception e)
                {
                    // An exception while reading the serial file or drawing a serial only shows a
                    // toast; keySerial[1] then keeps its earlier value.
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                }


                // Registering the upload target needs Pdp with its study name and stored upload
                // fields, so it follows the package load.
                HandleUploadInfo();

                // Creates the first record's data row and record info with indexBase1 zero; the
                // screen itself is drawn only after Start.
                DataNewRecordInput(suid, keySerial, ref drNew, 0);



            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, "Failed; " + e, ToastLength.Long).Show();
 
            }

        }

        /// <summary>
        /// Creates a data row for keySerial, adds it to the block's table, and builds or finds the
        /// matching record info, which becomes iriCurrent inside a fresh iwi. Each caller shown
        /// passes the drNew field by ref, so the new row lands in that field. A failure while
        /// creating the row shows a toast, and the record info step still follows.
        /// </summary>
        public void DataNewRecordInput(StartUpInputDetails suid, object[] keySerial, ref DataRow drNew, int indexBase1)
        {

            try
            {

                // The log's table name is "Test Input" in test mode, otherwise the CSV file's full
                // name when input goes to a data file, or the block's data name.
                string strTableName = "Test Input";
                if (!suid.Iwo.Ifo.IsTestMode)
                {
                    if (iwo.UsingDataInput)
                    {
                        strTableName = drb.sfd.StrFullFileName;
                    }
                    else
                    {
                        strTableName = drb.DataName;
                    }
                }
                DataLog dlLog = new DataLog(AllTexts.INF_Log_Update, strTableName, 100, Pdp.FullPath);          // for the interview. Starts off with any warnings from data check

                // MakeDataRow may return null; only a real row is added, and AcceptChanges marks
                // it as unchanged in the table.
                drNew = drb.MakeDataRow(keySerial, dlLog);
                bool HasContents = dlLog.HasContents;

                if (drNew != null)
                {
                    drb.DataTable.Rows.Add(drNew);
                    drb.DataTable.AcceptChanges();
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

            // get iriCurrent from the row number

            iwi = new InputWindowInfo()
            {
                Pdp = drb.PdpForData
            };

            // iwi has just been replaced by a new window info for this record. Column 4 of the row
            // links it to suid.IriAll: DBNull means a new row, so its record info is built and its
            // future list index stored first; with two records already listed the row gets 2 and
            // the info is appended at index 2. Otherwise the stored index finds the existing info.
            if (drNew[4] == System.DBNull.Value)
            {
                DataLog dlLog = new DataLog(base.Title, "DataNewRecordInput", 100, Pdp.FullPath);
                iriCurrent = drb.DataRowToInputRecordInfo(drNew, indexBase1, dlLog, true);
                bool HasContents = dlLog.HasContents;
                drNew[4] = suid.IriAll.Count;
                suid.IriAll.Add(iriCurrent);
            }
            else
            {
                iriCurrent = suid.IriAll[GetCell.GetIntFromDR(drNew[4])];
            }
            iwi.IriCurrent = iriCurrent;


            // make any checks
            CheckRecord(); // set initial data check and counts; avoids leaving a record with an error, e.g. because ZZZ items were not correctly checked on startup

        }
        /// <summary>
        /// Starts the next record after the user chose Yes at the end of the last one: clears the
        /// record state, draws a new serial and row, and calls ChangeRecord, which draws the first
        /// screen without another Start press.
        /// </summary>
        public void NewRecord()
        {

            drNew = null;
            iriCurrent = null;
            iwi.IriCurrent = null;
            IsAbort = false;
            // The serial drawn here replaces whatever the caller left in keySerial[1].
            keySerial[1] = RandomSerial() ;

            DataNewRecordInput(suid, keySerial, ref drNew, 0);
            ChangeRecord(0);
        }
        /// <summary>
        /// Builds CurrentUpload from the package's stored upload settings and makes sure the saved
        /// upload list holds an entry for this study, then writes the list back to
        /// UploadLocationPath.
        /// </summary>
        public void HandleUploadInfo()
        {

            UploadLocs = UploadLocations.LoadXml(UploadLocationPath);
            // A null result from LoadXml is replaced by an empty list so the search and Add below
            // can run.
            if (UploadLocs == null)
            {
                UploadLocs = new List<UploadLocations>();
            }
            // The URL, user and folder are stored as Base64 text and decoded by UnscrambleText;
            // the password goes through the AES decryption in UnscrambleTwo.
            CurrentUpload = new UploadLocations
            {
                Filename = Path.GetFileName(FileToUse),
                StudyName = Pdp.strStudyName,
                Sftp = Pdp.UsesUploadSFTP,
                Url = UnscrambleText(Pdp.StrUploadURL),
                User = UnscrambleText(Pdp.StrUploadUser),
                Pass = UnscrambleTwo(Pdp.StrUploadPassword),
                Folder = UnscrambleText(Pdp.StrUploadFolder)
        };
            

            // URL, user and password are all needed for an upload; the folder may be blank. The
            // warning does not stop the interview.
            if (string.IsNullOrWhiteSpace(CurrentUpload.Url) || string.IsNullOrWhiteSpace(CurrentUpload.User) || string.IsNullOrWhiteSpace(CurrentUpload.Pass))
            {
                Toast.MakeText(this, "Error, Missing upload information, data cannot be uploaded from " + FileToUse, ToastLength.Long).Show();
                Toast.MakeText(this, "Error, Missing upload information, data cannot be uploaded from " + FileToUse, ToastLength.Long).Show();
            }

            // Entries are matched by study name only; when one exists it stays as it was, and
            // CurrentUpload is still the target used by the end-of-record upload.
            bool Found = false;
            foreach(UploadLocations ul in UploadLocs)
            {
                if (ul.StudyName == CurrentUpload.StudyName)
                {
                    Found = true;
                    break;
                }
            }
            if (!Found)
            {
                CurrentUpload.OpenedBefore = "Y";
                UploadLocs.Add(CurrentUpload);
            }
            // The list is rewritten on every load, even when nothing was added.
            UploadLocations.WriteXML(UploadLocationPath, UploadLocs);


        }
        /// <summary>
        /// Decodes Base64 text into a UTF-8 string; null, empty or blank input gives an empty
        /// string. Text that is not valid Base64 makes FromBase64String throw a FormatException,
        /// which reaches the caller.
        /// </summary>
        private string UnscrambleText(string StrStored)
        {

            if( string.IsNullOrWhiteSpace(StrStored))
            {
                return "";
            }
            byte[] base64EncodedBytes = System.Convert.FromBase64String(StrStored);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Decrypts a Base64 string with AES using a 256-bit key and a 16-byte initial vector
        /// copied from EntryConstants. Blank input gives an empty string; any failure shows a toast
        /// and also returns an empty string, which HandleUploadInfo then reports as missing upload
        /// information.
        /// </summary>
        private string UnscrambleTwo(string StrStored)
        {
            if (string.IsNullOrWhiteSpace(StrStored))
            {
                return "";
            }
            try
            {
                


                var cipherBytes = System.Convert.FromBase64String(StrStored);

                // AesCryptoServiceProvider uses CBC mode with PKCS7 padding unless told otherwise,
                // so the stored text decrypts only if it was made with those settings and the same
                // key and vector.
                AesCryptoServiceProvider csp = new AesCryptoServiceProvider();
                csp.KeySize = 256;
                // Array.Copy needs CheckP2 to hold at least 32 bytes and CheckP1 at least 16; a
                // shorter source throws and ends in the catch below.
                byte[] KeyValue = new byte[32];
                byte[] VectorValue = new byte[16];
                System.Array.Copy(EntryConstants.CheckP2, KeyValue, 32);
                System.Array.Copy(EntryConstants.CheckP1, VectorValue, 16);

                using (MemoryStream memStream = new MemoryStream())
                {
                    // In write mode the decryptor turns the cipher bytes written to it into plain
                    // bytes in memStream; Close flushes the last block and strips the padding, so
                    // memStream is read only after it.
                    using (var cryptoStream = new CryptoStream(memStream, csp.CreateDecryptor(KeyValue, VectorValue), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(cipherBytes, 0, cipherBytes.Length);
                        cryptoStream.Close();
                    }
                    return System.Text.Encoding.UTF8.GetString(memStream.ToArray());
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, "Can't decode the necessary FTP information from the Input file, " + e.Message, ToastLength.Long).Show();
            }
            return "";
        }

        /// <summary>
        /// Draws a serial of WidthSerial digits inside the reserved range held in
        /// ReservedSerials[2] and [3], skipping any already in PreviousSerials, records it in the
        /// list and the file, and returns it; an exception gives -1.
        /// </summary>
        private long RandomSerial()
        {
            long RetVal = -1;
            try
            {
                // A missing or empty list is made with six zero slots so that slots 2 and 3 exist
                // for the range below.
                if (Pdp.ReservedSerials == null || Pdp.ReservedSerials.Count == 0)
                {
                    Pdp.ReservedSerials = new List<long>();
                    for (int i = 0; i < 6; i++) Pdp.ReservedSerials.Add(0);

                }

                // With no range stored, the lower bound is one above GetMaxLong for one digit
                // less, and the upper bound is GetMaxLong for the full width minus GetMaxLong for
                // one digit less, minus one; the range is kept on Pdp for later draws.
                if (Pdp.ReservedSerials[2] == 0 && Pdp.ReservedSerials[3] == 0)
                {
                    long maximumSmaller = General.GetMaxLong(Pdp.WidthSerial - 1);
                    Pdp.ReservedSerials[2] = maximumSmaller + 1;
                    long maximum = General.GetMaxLong(Pdp.WidthSerial);
                    long maxSerial = maximum - maximumSmaller - 1;
                    Pdp.ReservedSerials[3] = maxSerial;
                }

                // the finds the size of the random serial required
                int pow10 = 1;
                for (int i = 0; i < Pdp.WidthSerial; i++)
                {
                    pow10 = pow10 * 10;
                }

                // Each try builds a fresh Random and takes the first four of its eight bytes as an
                // unsigned 32-bit number, then reduces it modulo pow10; for example 123456789 with
                // width 4 (pow10 10000) gives 6789.
                do
                {
                    byte[] bytes = new byte[8];
                    Random random = new Random();
                    random.NextBytes(bytes);
                    long next = System.BitConverter.ToUInt32(bytes, 0);
                    RetVal = next % pow10;
                    // Values below the range are raised by the lower bound and values above it
                    // lowered by pow10 until they fall inside. With a range of 1000 to 8999, 250
                    // becomes 1250, and 9500 becomes -500, then 500, then 1500.
                    do
                    {
                        if (RetVal < Pdp.ReservedSerials[2]) RetVal += Pdp.ReservedSerials[2];
                        else if (RetVal > Pdp.ReservedSerials[3]) RetVal -= pow10;
                    } while (RetVal < Pdp.ReservedSerials[2] || RetVal > Pdp.ReservedSerials[3]);
                    // The candidate is compared as a string against every used serial; a match
                    // sends the outer loop round for another draw.
                    bool Found = false;
                    foreach (string s in PreviousSerials)
                    {
                        if (String.Compare(s, RetVal.ToString()) == 0)
                        {
                            Found = true;
                            break;
                        }
                    }
                    if (!Found) break;
                }
                while (true);

                // The serial is stored before returning, so the next draw, in this session or a
                // later one, treats it as used.
                PreviousSerials.Add(RetVal.ToString());
                File.WriteAllLines(PrevSerialPath, PreviousSerials);

                return RetVal;
            }
            catch(System.Exception e)
            {
                Toast.MakeText(this, "Random Serial Error: " + e.Message, ToastLength.Long).Show();
            }
            return RetVal;
        }
        enum InputHoldResult
        {
            Cancel,
            MoveToEntry,
            Ignore
        }
        /// <summary>
        /// Back is ignored until Start has been pressed; afterwards it moves to the previous
        /// screen.
        /// </summary>
        private void BtnBack_Click(object sender, System.EventArgs e)
        {
            if (FirstLaunch == false) 
            { 
                MoveBackwardsAndroid(); 
            }
        }

        /// <summary>
        /// The first press is the Start step. Later presses check each on-screen entry in screen
        /// order: a valid answer is copied into drNew and iriCurrent, the position moves past it,
        /// and the next screen is drawn only when no entry failed.
        /// </summary>
        private void BtnNext_Click (object sender, System.EventArgs e)
        {
            
            if (FirstLaunch == true)
            {
                FirstLaunch = false;
                
                // The placeholder has been laid out by now, so its height is current before the
                // first screen is sized.
                AvailableHeight = QP.Height;
                TextView txtView = FindViewById < TextView>(Resource.Id.MainText);
                txtView.Text = "Study " + Pdp.strStudyName;
                btnNext.Text = "Next";
                ChangeRecord(0);
            }
            else
            {
                // Each entry's fragment is found by the entry name it was tagged with in
                // ShowAnEntry, and its Validate result decides whether IevNew is written. A null
                // ObjectValue is never written, so an empty answer leaves the stored value as it
                // was.
                int CountWithErrors = 0;
                bool IsItOK = false;
                if (iwi.IweAll != null)
                {
                    foreach (InputWindowEntry iwe in iwi.IweAll)
                    {
                        InputWhyZZZEND iwZZZEND = InputWhyZZZEND.Unknown;
                        // The same column index addresses both the data row and
                        // iriCurrent.IeiDataValues.
                        int indexCol = drb.ColumnsInData[iwe.IndexEntry];
                        Entry entry = iwe.Entry;
                        IsItOK = false;



                        switch (entry.AnswerType)
                        {
                            case AnswerType.Integer:
                                IntegerFragment cont_InCom = (IntegerFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);
                                IsItOK = cont_InCom.Validate();
                                if (IsItOK) if (iwe.IevNew.ObjectValue != null) { drNew[indexCol] = iwe.IevNew.ObjectValue; iriCurrent.IeiDataValues[indexCol].ievCurrent = iwe.IevNew; }
                                break;
                            case AnswerType.Character:
                            case AnswerType.Verbatim:
                                CharacterFragment fragment_answer = (CharacterFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);
                                IsItOK = fragment_answer.Validate();
                                if (IsItOK) if (iwe.IevNew.ObjectValue != null) { drNew[indexCol] = iwe.IevNew.ObjectValue; iriCurrent.IeiDataValues[indexCol].ievCurrent = iwe.IevNew; }
                                break;
                            case AnswerType.Single:
                                {
                                    SingleResponseFragment cont_SIn = (SingleResponseFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);
                                    IsItOK = cont_SIn.Validate();
                                    iwZZZEND = cont_SIn.IsRoutingToEnd();
                                    if (IsItOK) if (iwe.IevNew.ObjectValue != null) { drNew[indexCol] = iwe.IevNew.ObjectValue; iriCurrent.IeiDataValues[indexCol].ievCurrent = iwe.IevNew; }
                                }
                                break;
                            case AnswerType.Multi:
                                {
                                    MultiResponseFragment cont_MIn = (MultiResponseFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);
                                    IsItOK = cont_MIn.Validate();
                                    iwZZZEND = cont_MIn.IsRoutingToEnd();
                                    if (IsItOK) if (iwe.IevNew.ObjectValue != null) { drNew[indexCol] = iwe.IevNew.ObjectValue; iriCurrent.IeiDataValues[indexCol].ievCurrent = iwe.IevNew; }
                                }
                                break;
                            case AnswerType.Date:
                                {
                                    DateFragment cont_Date = (DateFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);                                
                                    IsItOK = cont_Date.Validate();
                                    // DateTime.MinValue from a date or time fragment stands for no
                                    // entry and is not stored.
                                    if (IsItOK) if (iwe.IevNew.ObjectValue != null)
                                        {
                                            if (((DateTime)iwe.IevNew.ObjectValue) != DateTime.MinValue) 
                                            { drNew[indexCol] = iwe.IevNew.ObjectValue; iriCurrent.IeiDataValues[indexCol].ievCurrent = iwe.IevNew; }
                                        }
                                    break;
                                }
                            case AnswerType.Time:
                                {
                                    TimeFragment cont_time = (TimeFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);
                                    IsItOK = cont_time.Validate();
                                    if (IsItOK) if (iwe.IevNew.ObjectValue != null)
                                        {
                                            if (((DateTime)iwe.IevNew.ObjectValue) != DateTime.MinValue)
                                            { drNew[indexCol] = iwe.IevNew.ObjectValue; iriCurrent.IeiDataValues[indexCol].ievCurrent = iwe.IevNew; }
                                        }
                                    break;
                                }
                            case AnswerType.Float:
                                {
                                    FloatFragment cont_Float = (FloatFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);                               
                                    IsItOK = cont_Float.Validate();
                                    if (IsItOK) if (iwe.IevNew.ObjectValue != null) { drNew[indexCol] = iwe.IevNew.ObjectValue; iriCurrent.IeiDataValues[indexCol].ievCurrent = iwe.IevNew; }
                                }
                                break;
                            // An entry without an answer, such as a text or picture screen, passes
                            // without a fragment check.
                            case AnswerType.None:
                                {
                                    IsItOK = true;
                                }
                                break;


                        }
                        // A single or multi answer whose routing leads to the end closes the
                        // interview at once: the closing entry is recorded for ZZZQFE, the
                        // position moves past it, and the remaining entries on the screen are not
                        // processed.
                        if(iwZZZEND != InputWhyZZZEND.Unknown)
                        {
                            iriCurrent.IndexRandomClosedQFE = iwe.IndexRandomEntry;
                            iriCurrent.IndexRandomNow = iwe.IndexRandomEntry + 1;
                            CloseInterview(iwZZZEND);
                            return;
                        }


                        // The result is not used here; the call marks the entry Faulty or OK and,
                        // when its log is clean, copies all on-screen values into the record and
                        // rechecks it.
                        this.IsThisAnswerOK(InputWhenChecking.Leaving, iwe, false);
                       
                        
                        // A failing entry is counted and does not advance the position; any
                        // failure keeps the current screen up.
                        if (!IsItOK)
                        {
                            CountWithErrors++;
                            continue;
                        }
                        this.HasDataChanged();                       

                        // The position is set to this entry and MoveForwards steps one past it, so
                        // after the loop it sits just after the last valid entry; a screen of
                        // entries 5, 6 and 7 that all pass leaves it at 8, where the next screen
                        // starts.
                        iriCurrent.IndexRandomNow = iwe.IndexRandomEntry;
                        this.MoveForwards();
                        iriCurrent.IndexRandomReached = iriCurrent.IndexRandomNow;
 
                    }
                }
                if (CountWithErrors == 0)
                {
                    mainScroll.ScrollTo(0, 0);
                    DrawQuestions(InputMoveDirection.Forwards, iriCurrent.IndexRandomNow);
                }
                
            }
        }

        private void BtnAbort_Click(object sender, System.EventArgs e)
        {
            Abort();
        }

        /// <summary>
        /// Called when a question fragment reports its height. It totals the heights of the
        /// on-screen entries in order and finds the first one after the top entry whose total
        /// exceeds AvailableHeight less 20; that entry and every later one are removed and the
        /// position is set to it, so the next screen starts there. With 1000 available and heights
        /// 400, 400 and 300 the totals are 400, 800 and 1100, so the third entry is removed.
        /// </summary>
        public void FragmentHeight(int FragHeight, string FragTag)
        {
            try
            {
                int HeightUsed = 0;
                MaxRoomFor = 0;
                // A lone entry is not measured, and the top entry is never cut, so a screen keeps
                // at least one entry however tall it is.
                if (iwi != null && iwi.IweAll != null && iwi.IweAll.Count > 1)
                {
                    for (int i = 0; i < iwi.IweAll.Count; i++)
                    {

                        InputWindowEntry iwe = iwi.IweAll[i];
                        HeightUsed += iwe.Height;
                        if (i != 0 && HeightUsed > (AvailableHeight - 20))
                        {
                            MaxRoomFor = i;     // remove all a these and higher again
                            iriCurrent.IndexRandomNow = iwe.IndexRandomEntry; //Draw again, from existing
                            break;
                        }
                    }
                }
                if (MaxRoomFor > 0)
                {
                    // Removal runs from the end so the indexes still to be removed stay valid.
                    for (int i = iwi.IweAll.Count - 1; i >= MaxRoomFor; i--)
                    {
                        InputWindowEntry iwe = iwi.IweAll[i];

                        iwi.IweAll.RemoveAt(i);

                        FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
                        fragmentTransaction.Remove(FragmentManager.FindFragmentByTag(iwe.Entry.Name)).Commit();
                    }
                    // The remaining entries are scanned for the first single or multi question,
                    // which is asked to report its height again; the method returns after that one
                    // request.
                    for (int i = 0; i < iwi.IweAll.Count; i++)
                    {

                        InputWindowEntry iwe = iwi.IweAll[i];
                        Entry entry = iwe.Entry;
                        switch (entry.AnswerType)
                        {

                            case AnswerType.Single:
                                SingleResponseFragment cont_SIn = (SingleResponseFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);
                                cont_SIn.GetHeightNow();
                                return;
                            case AnswerType.Multi:
                                MultiResponseFragment cont_MIn = (MultiResponseFragment)FragmentManager.FindFragmentByTag(iwe.Entry.Name);
                                cont_MIn.GetHeightNow();
                                return;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, "Height Error: " + e.Message, ToastLength.Long).Show();
            }
        }
        /// <summary>
        /// Turns an event's integer into an InputWhyZZZEND reason and closes the interview with it.
        /// </summary>
        void OnInputCloseInterview(object sender, EventArgsInt eai)
        {
            CloseInterview((InputWhyZZZEND)eai.EventInt);

        }
        /// <summary>
        /// Removes every on-screen fragment and empties the entry list. An entry drawn without a
        /// fragment (a picture that was not found) has none to remove. It also resets the cut-off
        /// and re-reads the placeholder height for the next draw.
        /// </summary>
        public void ClearScreen()
        {
            MaxRoomFor = 0;
            if (iwi.IweAll != null)
            {
                foreach (InputWindowEntry iwe in iwi.IweAll)
                {
                    if (iwe.Uc == null) continue;
                    FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();
                    fragmentTransaction.Remove((Fragment)iwe.Uc).Commit();
                }
            }

            AvailableHeight = QP.Height;
            iwi.IweAll = new System.Collections.ObjectModel.Collection<InputWindowEntry>();
        }
        /// <summary>
        /// Clears the screen and adds entries from iriCurrent.IndexRandomNow onward until the
        /// screen is full or an entry has to start a new screen. An empty result ends the record;
        /// otherwise the focus entry is chosen. IndexRandomToShow only picks the focus, not where
        /// drawing starts.
        /// </summary>
        private void DrawQuestions(InputMoveDirection imd, int IndexRandomToShow)
        {

            try
            {
                ClearScreen();
                if (iwi == null || iriCurrent == null) return;

                int indexRandomShowingNow = iriCurrent.IndexRandomNow;
                while (indexRandomShowingNow < iwi.IweiListRandomDo.Count)
                {
                    // A negative position, such as the -1 that ChangeRecord sets before the first
                    // draw, starts at the top of the list.
                    if (indexRandomShowingNow < 0)
                    {
                        indexRandomShowingNow = 0;
                    }


                    InputWindowEntryInfo iwei = iwi.IweiListRandomDo[indexRandomShowingNow];
                    iwei.FirstOnScreen = false;

                    Entry entry = Pdp.Entries[iwei.IndexEntry];
                    int IndexColToShow = irb.ColumnsInData[iwei.IndexEntry];
                    InputEntryInfo ieiToShow = null;
                    InputEntryValue iev = null;
                    // Only a column above zero supplies a current value; otherwise iev stays null.
                    if (IndexColToShow > 0)
                    {
                        ieiToShow = iriCurrent.IeiDataValues[IndexColToShow];
                        iev = ieiToShow.ievCurrent;
                    }

                    // A ZZZ entry reached after others are on screen ends this screen, so its
                    // during-interview value, for example the ZZZYMD date, is set only when it
                    // comes at the top of a later screen, after the earlier answers have been
                    // taken.
                    if (entry.IsZZZ && !entry.IsObsoleteZZZType)
                    {
                        if (iwi.IweAll.Count > 0) break;
                        DoZZZDuring(entry, iwei);
                    }

                    // only go on if the first question for the screen is not filtered by carry forward or filter
                    if (iwi.IweAll.Count > 0 && iwei.ShowEntry)
                    {
                        // For an entry joining a screen that has already started, any of these
                        // InputTools checks reporting true ends the screen, so the entry is drawn
                        // at the top of the next one.
                        if (InputTools.CarryForwardCheck(iwi, indexRandomShowingNow)
                            || InputTools.FilterUsedCheck(iwi, indexRandomShowingNow)) break;

                        if (entry.EntryType == EntryTypes.Question)
                        {
                            // A picture or video entry after others also ends the screen, so such
                            // media is drawn at the top of a screen.
                            if(entry.AnswerType == AnswerType.None && iwei.NeedsImage)
                            {
                                break;
                            }
                            else if (InputTools.PreSelectCheck(iwi, indexRandomShowingNow)) break;
                        }
                        else if (entry.EntryType == EntryTypes.Variable)
                        {
                            if (InputTools.VariableRefersCheck(iwi, indexRandomShowingNow)) break;
                        }
                        else if (entry.EntryType == EntryTypes.Filter)
                        {
                            if (InputTools.FilterRefersCheck(iwi, indexRandomShowingNow)) break;
                        }
                    }

                    if (entry.EntryType == EntryTypes.Filter)
                    {

                        FilterEntry f = (FilterEntry)entry;
                        // An input hold is raised only at the top of a screen, only when not
                        // moving backwards, and only when the hold filter's stored value is true.
                        if (f.FilterEntryType == FilterEntryTypes.Hold)
                        {
                            if (iwi.IweAll.Count > 0) break;
                            if (imd != InputMoveDirection.Backwards)
                            {
                                if (iev.ObjectValue != null)
                                {
                                    bool IsFilterTrue = (bool)iev.ObjectValue;
                                    if (IsFilterTrue)
                                    {

                                        // With SelectedOnly set, the hold applies only if the
                                        // filter is one of the entries in EcToTest, compared
                                        // without regard to case.
                                        bool OptionsAllow = true;
                                        if (suid.Iwo.SelectedOnly)
                                        {
                                            OptionsAllow = false;
                                            foreach (Entry entryCheck in suid.Iwo.EcToTest)
                                            {
                                                if (String.Compare(entryCheck.Name, entry.Name, true) == 0)
                                                {
                                                    OptionsAllow = true;
                                                    break;
                                                }
                                            }
                                        }
                                        if (OptionsAllow)
                                        {
                                            LinearLayout LayoutVertical = new LinearLayout(this);
                                            LayoutVertical.Orientation = Orientation.Vertical;
                                            TextView txt = new TextView(this);

                                            // Filter text containing '[' is passed through
                                            // CarryForwardText, which receives the entry number
                                            // counted from 1.
                                            if (f.Text.Contains("["))
                                            {
                                                txt.Text = irb.CarryForwardText(iwi.IriCurrent, iwei.IndexEntry + 1, f.Text);
                                            }
                                            else
                                            {
                                                txt.Text = f.Text;    // text box for naming the element
                                            }
                                            LayoutVertical.AddView(txt);

                                            // Three buttons: Cancel only closes the dialog, Go to
                                            // Question moves back a screen, and Ignore and Carry
                                            // On records progress past the hold and draws from the
                                            // entry after it.
                                            AlertDialog.Builder dialog = new AlertDialog.Builder(this);                                            
                                            AlertDialog alert = dialog.Create();
                                            alert.SetTitle("Input Hold");
                                            alert.SetView(LayoutVertical);
                                            alert.SetButton3("Cancel",(c, ev) =>
                                            {
                                            });

                                            alert.SetButton2("Go to Question", (c, ev) =>
                                            {
                                                MoveBackwardsAndroid();
                                            });

                                            // The dialog handlers run after this method has
                                            // returned, so carrying on draws the screen after the
                                            // hold itself.
                                            alert.SetButton("Ignore and Carry On", (object c, DialogClickEventArgs ev) =>
                                            {

                                                MoveReached();
                                                iriCurrent.IndexRandomNow = indexRandomShowingNow + 1;
                                                DrawQuestions(InputMoveDirection.Forwards, iriCurrent.IndexRandomNow);
                                            });
                                            
                                        // The flow holds at this entry: nothing after it is drawn
                                        // until a button moves on, and Next raises the hold again.
                                        MoveEntryShowingNow(indexRandomShowingNow);
                                        alert.Show();
                                        return;
                                            
                                        }


                                    }
                                }
                            }
                        }

                    }

                    // A hidden or filtered entry is passed over; when moving forwards,
                    // ShouldShowEntry also turns a filtered entry's stored manual or skipped value
                    // into Skipped.
                    if (ShouldShowEntry(indexRandomShowingNow, iwei, InputMoveDirection.Forwards))
                    {


                        // If nothing on screen right now, then just get on with showing this, if it needs to be shown
                        if (iwi.IweAll.Count == 0)
                        {
                            MoveEntryShowingNow(indexRandomShowingNow);
                        }                      

                        // The limit is tested before the entry is drawn, so a screen holds at most
                        // maxOnScreen entries, or one when the options ask for a single question
                        // per screen.
                        if (iwi.IweAll.Count >= maxOnScreen
                        || (iwi.IweAll.Count > 0 && suid.Iwo.Ifo.OneQuestionOnScreen))
                        {
                            break;
                        }

                        // The entry's screen position is the number already drawn. DoNotShow
                        // advances to the next entry without the bottom-of-loop checks, and when
                        // nothing is on screen yet MoveReached records the passed entry as
                        // reached.
                        InputEntryNeeded ien = ShowAnEntry(iwi.IweAll.Count, AvailableHeight, indexRandomShowingNow, imd);
                        if (ien == InputEntryNeeded.DoNotShow)
                        {
                             {
                                indexRandomShowingNow++;    // moves to the next entry 
                                if(iwi.IweAll.Count == 0)
                                {
                                    MoveReached();
                                }
                                continue;
                            }
                        }
                        if (iwi.IweAll.Count == 1) iwei.FirstOnScreen = true;    // first entry to show on this screen - might show out of sequence if DoNotShow and when going backwards
                        if (ien == InputEntryNeeded.StopDrawingHere)
                        {
                            break;
                        }
                    }



                    indexRandomShowingNow++;    // moves to the next entry 


                    if(showingVideo)
                    {
                        break;
                    }
                }
                // Nothing left to show means the record is complete: a record without an end
                // reason is marked Finished and EndOfRecord saves it.
                if (iwi.IweAll.Count == 0)      // nothing on the screen now
                {
                    if (iriCurrent.IwZZZEND == InputWhyZZZEND.Unknown)
                    {
                        iriCurrent.IwZZZEND = InputWhyZZZEND.Finished;
                    }
                    EndOfRecord(IsAbort);                   
                    return;
                }
                else
                {
                    // The first entry after this screen is flagged as a screen start, which
                    // FindFirstToShow relies on when Back steps over it.
                    if (indexRandomShowingNow < iwi.IweiListRandomDo.Count)
                    {
                        InputWindowEntryInfo iwei = iwi.IweiListRandomDo[indexRandomShowingNow];
                        iwei.FirstOnScreen = true;                   //  to ensure that this is known to have reached this point

                    }

                    // Going back, focus goes to the last entry. Going forwards, it goes to the
                    // first entry at or after IndexRandomToShow; a screen of positions 4, 5 and 6
                    // drawn for position 5 puts focus on the second entry, and when none qualifies
                    // the last entry gets it.
                    if (imd == InputMoveDirection.Backwards) indexWhichHasFocusOnScreen = iwi.IweAll.Count - 1;
                    else
                    {
                        bool Found = false;
                        for (int i = 0; i < iwi.IweAll.Count; i++)
                        {
                            InputWindowEntry iwe = iwi.IweAll[i];
                            if (!Found && iwe.IndexRandomEntry >= IndexRandomToShow)
                            {
                                Found = true;
                                indexWhichHasFocusOnScreen = i;
                            }
                        }
                        if (!Found) indexWhichHasFocusOnScreen = iwi.IweAll.Count - 1;
                    }

                    DrawFinished();

                    return;
                }

            }
            catch (System.Exception e) 
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

        }
        private void DrawFinished()
        {
            ShowButtons();
        }

        // Prepare Q & V and filter entries to be shown first, i.e. with respect to randomization programs
        private void PrepareInputList()
        {
            // Builds iwi.IweiListRandomDo, the presentation order: every filter, question and
            // variable entry in definition order. In CAPI mode with program entries, the block
            // between the first RandomBegin and the last RandomEnd is then reordered by the random
            // groups. Visibility and display values are prepared afterwards.
            if (iwi == null) return;

            iwi.IweiListRandomDo = null;
            try
            {
                bool ProgramPresent = false;
                int from = -1;
                int to = -1;
                int PositionZZZEND = -1;
                iwi.IweiListRandomDo = new List<InputWindowEntryInfo>();
                for (int i = 0; i < Pdp.Entries.Count; i++)
                {
                    Entry entry = Pdp.Entries[i];

                    if (entry.EntryType == EntryTypes.Program)
                    {
                        ProgramPresent = true;
                        ProgramEntry pe = (ProgramEntry)entry;
                        if (pe.ProgramEntryType == ProgramEntryTypes.RandomBegin)
                        {
                            if (from < 0)
                            {
                                from = i;
                                // PositionZZZEND records where the random block's entries begin in
                                // the presentation list, that is, how many list entries come
                                // before the first RandomBegin.
                                PositionZZZEND = iwi.IweiListRandomDo.Count;
                            }
                        }
                        else if (pe.ProgramEntryType == ProgramEntryTypes.RandomEnd)
                        {
                            // The last RandomEnd met is kept, so the block reaches the final end
                            // marker.
                            to = i;
                        }
                    }
                    if (entry.EntryType == EntryTypes.Filter || entry.EntryType == EntryTypes.Question || entry.EntryType == EntryTypes.Variable)
                    {
                        InputWindowEntryInfo iwei = new InputWindowEntryInfo(i, true);
                        iwi.IweiListRandomDo.Add(iwei);
                    }

                }

                if (ProgramPresent && suid.Iwo.Ifo.Dit == DataInputType.CAPI)
                {
                    // count is the number of definition entries from the first RandomBegin to the
                    // last RandomEnd, both included; entries 10 to 19 give 10.
                    int count = to - from + 1;
                    if (count > 0)
                    {
                        // Each random program's group is ordered for this record by
                        // SortRandomGroup before its ranges are read below.
                        List<RandomProgram> rpAll = RandomGroups.GetRandomGroups(Pdp);

                        foreach (RandomProgram rp in rpAll)
                        {
                            RandomGroups.SortRandomGroup(iriCurrent, rp, from, to);
                        }
                        // indices holds offsets from the block start. For each program its ranges
                        // are walked in stored order and slot EntryNumber receives offset i; with
                        // ranges 3-4 then 0-2 the order becomes 3, 4, 0, 1, 2. EntryNumber
                        // restarts at zero for each program.
                        List<int> indices = new List<int>(count);
                        for (int i = 0; i < count; i++)
                        {
                            indices.Add(i);
                        }
                        foreach (RandomProgram rp in rpAll)
                        {

                            List<int> indicesNew = new List<int>(indices);
                            int EntryNumber = 0;
                            foreach (RandomEntryRange rer in rp.rerAll)
                            {

                                for (int i = rer.FromWhich - from; i <= rer.ToWhich - from; i++)
                                {
                                    if (EntryNumber != i)
                                    {

                                        int iToReplace = indices.IndexOf(EntryNumber);
                                        int iToUse = indices.IndexOf(i);
                                        indicesNew[iToReplace] = indices[iToUse];
                                    }

                                    EntryNumber++;
                                }
                            }
                            indices = indicesNew;
                        }
                        // The new order is written back from PositionZZZEND, skipping offsets that
                        // are not filters, questions or variables, such as the program markers, so
                        // only the block's own list slots are replaced.
                        int indexNew = PositionZZZEND;
                        foreach (int i in indices)
                        {
                            InputWindowEntryInfo iwei = new InputWindowEntryInfo(from + i, true);
                            Entry entry = Pdp.Entries[iwei.IndexEntry];
                            if (entry.EntryType == EntryTypes.Filter || entry.EntryType == EntryTypes.Question || entry.EntryType == EntryTypes.Variable)
                            {
                                iwi.IweiListRandomDo[indexNew] = iwei;
                                indexNew++;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

            PrepareInputListShow(suid.Iwo);   // makes a list of every entry in columns which could potentially be shown; might be restricted by use of selected case only
            PrepareEntryListDisplay(suid.Iwo);

        }

        internal void PrepareInputListShow(InputWindowOptions iwoUse)   // for rebuild, ignore warning = that is, do not process ZZZ items again 
        {
            if (iwi == null) return;

            try
            {

                iriCurrent.IndexFirstToShow = -1;                 // initial value; this is a flag to see if there are any entries
                string strWhichOldZZZ = "";

                // Sets ShowEntry for each list entry from the options: variables and filters by
                // their own switches, ZZZ questions by ShowZZZ, questions without an answer unless
                // input is on paper, other questions always, and SuspendInput then hides a
                // question. The first shown position becomes IndexFirstToShow.
                foreach (InputWindowEntryInfo iwei in iwi.IweiListRandomDo)
                {
                    Entry entry = Pdp.Entries[iwei.IndexEntry];
                    // Names of obsolete-type ZZZ entries are gathered until WarnedOldZZZ is set;
                    // after the loop only the flag is set.
                    if (!suid.Iwo.WarnedOldZZZ && entry.IsZZZ && entry.IsObsoleteZZZType)
                    {
                        strWhichOldZZZ = strWhichOldZZZ + " " + entry.Name;
                    }
               
                    if (entry.EntryType == EntryTypes.Variable)
                    {
                        iwei.ShowEntry = iwoUse.Ifo.ShowVariables;
                    }
                    else if (entry.EntryType == EntryTypes.Filter)
                    {
                        iwei.ShowEntry = iwoUse.Ifo.ShowFilters;
                    }
                    else if (entry.EntryType == EntryTypes.Question)
                    {

                        QuestionEntry qe = (QuestionEntry)entry;
                        if (qe.IsZZZ)
                            iwei.ShowEntry = iwoUse.Ifo.ShowZZZ;
                        else if (qe.AnswerType == AnswerType.None)
                        {
                            // A question without an answer needs an image when it has a picture
                            // path.
                            iwei.ShowEntry = suid.Iwo.Ifo.Dit != DataInputType.Paper;
                            iwei.NeedsImage = qe.strPictureFullPath != null;
                        }
                        else
                            iwei.ShowEntry = true;
                        if (qe.SuspendInput)
                            iwei.ShowEntry = false;
                    }

                    //is a particular set to be shown?
                    if (suid.Iwo.EcToTest != null && iwei.ShowEntry)
                    {
                        // When a test set is given, an entry stays shown only if its name is in
                        // EcToTest, compared without regard to case.
                        bool Found = false;
                        foreach (Entry entryCheck in suid.Iwo.EcToTest)
                        {
                            if (String.Compare(entryCheck.Name, entry.Name, true) == 0)
                            {
                                Found = true;
                                break;
                            }
                        }
                        if (!Found) iwei.ShowEntry = false;
                    }

                    if (iwei.ShowEntry && iriCurrent.IndexFirstToShow < 0)       // find first time an entry is to be shown in this record
                        iriCurrent.IndexFirstToShow = iwi.IweiListRandomDo.IndexOf(iwei);
                }
                if (!suid.Iwo.WarnedOldZZZ && strWhichOldZZZ.Length > 0)
                {
                    suid.Iwo.WarnedOldZZZ = true;
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Formats the current value of each shown entry that has a data column through
        /// DataCountPlusString; the strings are not kept.
        /// </summary>
        private void PrepareEntryListDisplay(InputWindowOptions iwoUse)
        {

            try
            {
                for (int indexRes = 0; indexRes < iwi.IweiListRandomDo.Count; indexRes++)
                {
                    InputWindowEntryInfo iwei = iwi.IweiListRandomDo[indexRes];
                    Entry entry = Pdp.Entries[iwei.IndexEntry];

                    if (iwei.ShowEntry)
                    {
                        int indexCol = irb.ColumnsInData[iwei.IndexEntry] ;                       
                        string strData = "";

                        if (indexCol >= 0)
                        {
                            InputEntryValue iev = iriCurrent.IeiDataValues[indexCol].ievCurrent;
                            strData = DataCountPlusString(iev, entry, iwei.IndexEntry);   // uses question as check for missing data, but not the entry data
                        }

                    }

                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

        }



        // Shows an entry; precondition is that we are only being asked for an entry which ShowEntry approves
        private InputEntryNeeded ShowAnEntry(int PositionOnScreen, int HeightAvailable, int indexRandomShowingNow, InputMoveDirection imd)
        {
            // Builds the InputWindowEntry for one list position, applies response filtering and
            // pre-selection, adds the matching fragment to the placeholder and appends the entry
            // to iwi.IweAll. Exceptions show a toast and return Normal.
            try
            {
                showingVideo = false;

                string strThisQuestion = "";
                string strThisInstruct = "";

                // A missing window or record, or a negative position, draws nothing.
                if (iwi == null || iriCurrent == null || indexRandomShowingNow < 0) return InputEntryNeeded.DoNotShow;

                InputWindowEntryInfo iwei = iwi.IweiListRandomDo[indexRandomShowingNow];
                Entry entry = Pdp.Entries[iwei.IndexEntry];


                // Text containing '[' goes through CarryForwardText with the entry number counted
                // from 1, then is joined to the entry name by the separator text.
                if (entry.Text != null && entry.Text.Contains("["))
                {
                    string str = irb.CarryForwardText(iriCurrent, iwei.IndexEntry + 1, entry.Text);
                    strThisQuestion = entry.Name + AllTexts.INF_Separator_NameText + str;
                }
                else
                {
                    strThisQuestion = entry.NameAndText;
                }
                if (entry.EntryType == EntryTypes.Question)
                {
                    QuestionEntry questionEntry = (QuestionEntry)entry;
                    if (questionEntry.Instruct != null)
                    {
                        if (!string.IsNullOrEmpty(questionEntry.Instruct.Text))
                        {
                            if (questionEntry.Instruct.Text.Contains("["))
                            {
                                strThisInstruct = irb.CarryForwardText(iriCurrent, iwei.IndexEntry + 1, questionEntry.Instruct.Text);
                            }
                            else
                            {
                                strThisInstruct = questionEntry.Instruct.Text;
                            }
                        }
                        if (questionEntry.Instruct.ARGB != null)
                        {
                            string col = "#" + questionEntry.Instruct.ARGB.ToString();
                        }
                    }
                }

                // Assemble all details of the question or variable into a class
                InputWindowEntry iwe = new InputWindowEntry()
                {
                    Iwo = iwo,
                    Irb = irb,
                    IndexEntry = iwei.IndexEntry,
                    IndexRandomEntry = indexRandomShowingNow,
                    Entry = entry,
                    Irc = MakeInputRecordCheck(indexRandomShowingNow),
                    Imiu = imiuThisRecord,
                    PositionOnScreen = PositionOnScreen,
                    HeightAvailable = HeightAvailable,
                    StrQuestion = strThisQuestion,
                    StrInstruct = strThisInstruct

                };

                int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                // IevOld is a snapshot of the value before this screen, taken only when the entry
                // has a data column.
                if (indexCol >= 0)
                {
                    iwe.IevOld = iriCurrent.IeiDataValues[indexCol].ievCurrent.Clone();
                }

                if (entry.IsQuestionOrVariable)
                {
                    iwe.Qve = (QueVarEntry)iwe.Entry;

                    // For list-based answers the selected responses are read first so
                    // ResponsesToShow can drop selections of hidden responses. A question with no
                    // response left to choose still appears at the top of a screen, but further
                    // down it ends the screen so it heads the next one.
                    if (iwe.Entry.HasResponseFromList)
                    {
                        InputTools.GetSelectedResponses(iwe);

                        // does not show if there is to be no choice (due to routing or filtering) unless at the start of a screen
                        int ResponsesAvailable = ResponsesToShow(iwe);
                        if (ResponsesAvailable == 0)
                        {
                            if (entry.EntryType == EntryTypes.Question && iwe.PositionOnScreen > 0)
                            {
                                return InputEntryNeeded.StopDrawingHere;
                            }
                        }
                    }
                    // Pre-selection runs only going forwards, for a question with a data column
                    // above zero, and never over a value the user set by hand.
                    if (indexCol > 0 && imd == InputMoveDirection.Forwards && iwe.Qve.EntryType == EntryTypes.Question)
                    {

                        QuestionEntry qe = (QuestionEntry)iwe.Qve;
                        InputEntryInfo iei = iriCurrent.IeiDataValues[indexCol];
                        if (qe.EntryPreSelect != null && iei.ievCurrent.Ies != InputEntryStatus.ManualValue)
                        {
                            InputWindowEntryInfo iweiSelectFrom = FindInRandomList(qe.EntryPreSelect.SelectFromEntryName);
                            if (iweiSelectFrom != null)
                            {
                                int indexSelectFrom = irb.ColumnsInData[iweiSelectFrom.IndexEntry];
                                if (indexSelectFrom >= 0)
                                {
                                    Entry entrySelectFrom = Pdp.Entries[iweiSelectFrom.IndexEntry];
                                    InputEntryInfo ieiSelectFrom = iriCurrent.IeiDataValues[indexSelectFrom];

                                    // Same answer types copy the source value as is. A multi
                                    // question fed from an integer selects that many of the
                                    // responses now shown, in display order, capped at the number
                                    // shown; a source of 3 with 5 responses shown selects the
                                    // first three, and 0 or no value clears the selection.
                                    if (iwe.Qve.AnswerType == entrySelectFrom.AnswerType)
                                    {
                                        iei.ReplaceQuestionValue(0, InputEntryStatus.Preset, ieiSelectFrom.ievCurrent.ObjectValue);
                                        iei.dlit = DataLogItemTypes.None;
                                        iriCurrent.HasBeenUpdated = true;
                                        CheckRecord();
                                    }
                                    else if (iwe.Qve.AnswerType == AnswerType.Multi && entrySelectFrom.AnswerType == AnswerType.Integer)
                                    {
                                        int num = 0;
                                        if (ieiSelectFrom.ievCurrent.ObjectValue != null)
                                        {
                                            // Integer answers are held as long, hence the unboxing
                                            // to long before narrowing to int.
                                            num = (int)(long)ieiSelectFrom.ievCurrent.ObjectValue;
                                            if (num > iwe.RcToShow.Count) num = iwe.RcToShow.Count;
                                        }
                                        if (num > 0)
                                        {
                                            int[] selected = new int[num];
                                            int index = 0;
                                            foreach (Response r in iwe.RcToShow)
                                            {
                                                selected[index++] = r.ResponseNumber;
                                                if (index >= num) break;
                                            }
                                            iei.ReplaceQuestionValue(0, InputEntryStatus.Preset, selected);
                                        }
                                        else
                                        {
                                            iei.ReplaceQuestionValue(0, InputEntryStatus.Preset);
                                        }
                                        iei.dlit = DataLogItemTypes.None;
                                        iriCurrent.HasBeenUpdated = true;
                                        CheckRecord();

                                    }
                                }
                                // An auto-select question is filled and then not drawn at all;
                                // otherwise the snapshot and selection are refreshed so the
                                // fragment opens with the preset value.
                                if (qe.EntryPreSelect.AutoSelect)
                                {
                                    return InputEntryNeeded.DoNotShow;
                                }
                                else
                                {
                                    iwe.IevOld = iei.ievCurrent.Clone();
                                    if (iwe.Entry.HasResponseFromList) InputTools.GetSelectedResponses(iwe);
                                }
                            }
                        }
                    }

                    // Each case adds its fragment tagged with the entry name, which BtnNext_Click
                    // and FragmentHeight use to find it again, and keeps it in iwe.Uc for
                    // ClearScreen.
                    FragmentTransaction fragmentTransaction = FragmentManager.BeginTransaction();

                    switch (entry.AnswerType)
                    {
                        // This is the main place where each question is displayed
                        case AnswerType.Single:
                            {
                                SingleResponseFragment fragment = SingleResponseFragment.NewInstance(iwe, Pdp);
                                fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                iwe.Uc = fragment;
                                break;
                            }
                        case AnswerType.Multi:
                            {
                                MultiResponseFragment fragment = MultiResponseFragment.NewInstance(iwe, Pdp);
                                fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                iwe.Uc = fragment;
                                break;
                            }
                        case AnswerType.Integer:
                            {
                                IntegerFragment fragment = IntegerFragment.newInstance(iwe, Pdp);
                                fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                iwe.Uc = fragment;
                                break;
                            }
                        case AnswerType.Float:
                            {
                                FloatFragment fragment = FloatFragment.NewInstance(iwe, Pdp);
                                fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                iwe.Uc = fragment;
                                break;
                            }
                        case AnswerType.Date:
                            {
                                DateFragment fragment = DateFragment.NewInstance(iwe, Pdp, FragmentManager);
                                fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                iwe.Uc = fragment;
                                break;
                            }
                        case AnswerType.Time:
                            {
                                TimeFragment fragment = TimeFragment.NewInstance(iwe, Pdp, FragmentManager);

                                fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                iwe.Uc = fragment;
                                break;
                            }
                        case AnswerType.Character:
                        case AnswerType.Verbatim:
                            {
                                CharacterFragment fragment = CharacterFragment.NewInstance(iwe, Pdp);
                                fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                iwe.Uc = fragment;
                                break;
                            }
                        case AnswerType.None:
                            {
                                // ShowPicture returns a Bitmap for an image or a file name string
                                // for video or audio. When nothing is found, the entry is added
                                // without a fragment, and ClearScreen skips it.
                                if (iwei.NeedsImage)
                                {
                                    ShowPicture(iwei, out object file);
                                    if (file == null) break;
                                    Android.Graphics.Bitmap bitmap = file as Android.Graphics.Bitmap;
                                    if (bitmap != null)
                                    {
                                        NoneFragment fragment = NoneFragment.NewInstance(iwe, Pdp, bitmap);
                                        fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                        iwe.Uc = fragment;
                                        break;
                                    }
                                    else
                                    {
                                        // A video or audio entry adds itself and returns
                                        // StopDrawingHere, so it is the last entry on its screen
                                        // and skips the common Add below.
                                        string VideoFileName = file as string;
                                        if (VideoFileName == null) break;
                                        NoneFragment fragment = NoneFragment.NewInstance(iwe, Pdp, VideoFileName, AvailableHeight);
                                        fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                        iwe.Uc = fragment;
                                        iwi.IweAll.Add(iwe);
                                        return InputEntryNeeded.StopDrawingHere;
                                    }

                                }
                                {
                                    // A question without an answer and without media is shown as a
                                    // text-only fragment.
                                    NoneFragment fragment = NoneFragment.NewInstance(iwe, Pdp);
                                    fragmentTransaction.Add(Resource.Id.QuestionPlaceholder, fragment, entry.Name).Commit();
                                    iwe.Uc = fragment;
                                }
                                break;
                            }
                    }
                    if (entry.EntryType == EntryTypes.Variable)
                    {
                        iwei.Iess = InputEntryShowingStatus.OK;
                    }
                }



                // This is the main place where each filter is displayed
                if (entry.EntryType == EntryTypes.Filter)
                {
                    FilterEntry f = (FilterEntry)entry;


                    iwei.Iess = InputEntryShowingStatus.OK;   // forces checking on next and back

                }

                iwi.IweAll.Add(iwe);

                // A question with any response routed to Ineligible or Close ends the screen after
                // itself, so later entries are drawn only once that answer is known.
                if (iwi.IweAll.Count>0)
                {
                    QuestionEntry qe = entry as QuestionEntry;
                    if (qe != null && qe.HasOnePlusResponses)
                    {
                        foreach (QuestionResponse r in qe.ResponseList)
                        {
                            if (r.RoutingAfter != null && (r.RoutingAfter.RoutingType == RoutingTypes.Ineligible || r.RoutingAfter.RoutingType == RoutingTypes.Close))
                            {
                                return InputEntryNeeded.StopDrawingHere;
                            }
                        }
                    }
                }

            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }


            return InputEntryNeeded.Normal;

        }

        /// <summary>
        /// Finds the media file for a question's picture path among the package parts by file name.
        /// Backslashes become slashes first so GetFileName works on Windows-style paths. Extensions
        /// in the video or music lists give a file name string, anything else a Bitmap; file stays
        /// null when nothing is found or an exception occurs.
        /// </summary>
        private void ShowPicture(InputWindowEntryInfo iwei, out object file)
        {
            file = null;
            QuestionEntry qenc = (QuestionEntry)Pdp.Entries[iwei.IndexEntry];

            string picFile = qenc.strPictureFullPath;
            picFile = picFile.Replace('\\', '/');

            string picName = Path.GetFileName(picFile);

            string extension = Path.GetExtension(picFile);
            // GetExtension keeps the leading dot and the extension's own letter case, and the
            // lists are searched with that value.
            if (EntryConstants.VideoFileTypes.Contains(extension) || EntryConstants.MusicFileTypes.Contains(extension))
            {
                try
                {
                    string VideoFileName = PackageHandling.GetVideoFileName(suid.PpiList, picName);

                    if (VideoFileName != null)
                    {
                        {
                            file = VideoFileName;
                        }
                    }
                }
                catch(System.Exception e)
                {
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                }
                
            }
            else
            {
                Android.Graphics.Bitmap bitmap = null;
                try
                {

                    Android.Graphics.Bitmap BitmapFile = PackageHandling.GetBitmapFileName(suid.PpiList, picName);

                    if (BitmapFile != null)
                    {
                        bitmap = BitmapFile;
                        file = bitmap;
                    }
                }
                catch(System.Exception e)
                {
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();

                }
            }
        }


        // this returns a count of the number of responses to show as appropriate based on filters and routing, and it builds a response 
        // collection - for and trim of an entry cannot be achieved later
        private int ResponsesToShow(InputWindowEntry iwe)
        {
            // Builds iwe.RcToShow and returns its size. A variable shows only its currently
            // selected responses. A question's responses are first put in display order, shuffled
            // in CAPI mode when randomization is asked for, and each is then kept only if no flag
            // or check rules it out.
            int ResponsesToBeShown = 0;
            iwe.RcToShow = new ResponseCollection();
            try
            {

                if (iwe.Qve is VariableEntry)
                {
                    VariableEntry ve = (VariableEntry)iwe.Qve;

                    for (int i = 0; i < ve.ResponseList.Count; i++)
                    {
                        Response r = ve.ResponseList[i];
                        if (ve.EntryType == EntryTypes.Variable)     // ignore the _NONE_ of / exit from a variable
                        {
                            {
                                if (iwe.SelectedResps.Contains(r.ResponseNumber))
                                {
                                    ResponsesToBeShown++;
                                    iwe.RcToShow.Add(r);
                                }
                            }
                        }
                    }
                }
                else if (iwe.Qve is QuestionEntry)
                {
                    QuestionEntry qe = (QuestionEntry)iwe.Qve;

                    // jumbled question choices
                    int FreeToJumble = 0;
                    Response[] arrayForJumbled = new Response[qe.ResponseList.Count];
                    for (int i = 0; i < qe.ResponseList.Count; i++)
                    {
                        Response r = qe.ResponseList[i];
                        arrayForJumbled[i] = r;
                        if (!r.FixedPosition) FreeToJumble++;
                    }
                    // Shuffling needs CAPI input, the randomize flag and at least one response not
                    // fixed in place.
                    if (qe.RandomizeResponses && FreeToJumble > 0 && iwo.Ifo.Dit == DataInputType.CAPI)
                    {


                        Response[] copyForJumbled = (Response[])arrayForJumbled.Clone();
                        arrayForJumbled = new Response[qe.ResponseList.Count];


                        int[] arrayToJumble = null;
                        // Seed is now used
                        int SeedToUse = 0;
                        // A non-zero named seed gives the same order to every question sharing
                        // that random name; otherwise the order comes from the record seed and the
                        // entry name.
                        if (!string.IsNullOrWhiteSpace(qe.StrRandomName) && slSeeds != null) slSeeds.TryGetValue(qe.StrRandomName.ToUpper(), out SeedToUse);
                        if (SeedToUse != 0)
                        {
                            arrayToJumble = RandomList.RandomListGet(SeedToUse, FreeToJumble);
                        }
                        else
                        {
                            arrayToJumble = RandomList.RandomListGet(iriCurrent.SeedToUse, iwe.Entry.Name, FreeToJumble);
                        }

                        // The permutation covers only the movable responses; each fixed position i
                        // pushes every permuted value at or above i up by one so it skips fixed
                        // slots. With four responses, position 1 fixed and a permutation 2, 0, 1,
                        // the values become 3, 0, 2, so the display takes the responses from
                        // places 3, 1, 0 and 2.
                        int nextThatIsMoveable = 0;
                        // make offsets for fix positions
                        for (int i = 0; i < qe.ResponseList.Count; i++)
                        {
                            Response r = copyForJumbled[i];

                            if (r.FixedPosition)
                            {
                                for (int j = 0; j < FreeToJumble; j++)
                                {
                                    if (arrayToJumble[j] >= i) arrayToJumble[j] += 1;
                                }
                            }
                        }


                        for (int i = 0; i < qe.ResponseList.Count; i++)
                        {
                            Response r = copyForJumbled[i];
                            if (r.FixedPosition)
                            { arrayForJumbled[i] = copyForJumbled[i]; }
                            else
                            {
                                arrayForJumbled[i] = copyForJumbled[arrayToJumble[nextThatIsMoveable++]];
                            }
                        }
                    }
                    // The Clean flag is added only for the CheckResponse calls in this loop, and
                    // the previous flags are restored afterwards.
                    DataEditChecks dec = iwe.Irc.dec;
                    iwe.Irc.dec |= DataEditChecks.Clean;
                    // which ones can be shown and which ones cannot?
                    for (int indexResp = 0; indexResp < arrayForJumbled.Length; indexResp++)
                    {
                        Response r = arrayForJumbled[indexResp];
                        bool CanBeShown = true;
                        // A response is hidden when it is rejected as supplemental or refuses
                        // input, when it is suspended during input, when it has blank text and
                        // unallocated responses are rejected, or when CheckResponse does not find
                        // it valid.
                        if (r.RejectSupplemental || r.RefuseInput)
                        {
                            CanBeShown = false;
                        }
                        else if (iwe.Imiu == InputModeInUse.Input && r.SuspendInput)
                        {
                            CanBeShown = false;
                        }
                        else if (Pdp.RejectUnallocated && string.IsNullOrWhiteSpace(r.Text))
                        {
                            CanBeShown = false;
                        }
                        if (CanBeShown)
                        {

                            ResponseValids rv = iwe.Irb.CheckResponse(iwe.Irc, r.ResponseNumber);
                            if (rv != ResponseValids.Valid) { CanBeShown = false; }   // e.g. if clean, and data is not clean
                        }

                        if (CanBeShown)
                        {
                            ResponsesToBeShown++;
                            iwe.RcToShow.Add(r);
                            if (!r.FixedPosition) FreeToJumble++;
                        }
                        else if (iwe.SelectedResps.Contains(r.ResponseNumber))
                        {
                            // A hidden response that was selected is dropped from the answer: a
                            // single answer is cleared to Untouched, and a multi answer loses that
                            // number, so {2, 5} with 5 hidden becomes {2} and an emptied array
                            // becomes null. The entry's showing status is reset and the record
                            // flagged as changed.
                            iwe.SelectedResps.Remove(r.ResponseNumber);

                            if (iwe.Entry.AnswerType == AnswerType.Single)
                            {
                                InputEntryInfo iei = iriCurrent.IeiDataValues[irb.ColumnsInData[iwe.IndexEntry]];
                                iei.ReplaceQuestionValue(0, InputEntryStatus.Untouched, null);
                                iwe.IevOld = new InputEntryValue(0, InputEntryStatus.Untouched, null);
                            }
                            else if (iwe.Entry.AnswerType == AnswerType.Multi)
                            {
                                int[] resposesAvailable = (int[])iwe.IevOld.ObjectValue;
                                if (resposesAvailable != null)
                                {
                                    List<int> respAvail = resposesAvailable.ToList();
                                    if (respAvail.Contains(r.ResponseNumber)) respAvail.Remove(r.ResponseNumber);
                                    resposesAvailable = respAvail.ToArray();
                                    if (resposesAvailable.Length == 0) resposesAvailable = null;
                                    iwe.IevOld = new InputEntryValue(0, InputEntryStatus.Untouched, resposesAvailable);
                                }
                                InputEntryInfo iei = iriCurrent.IeiDataValues[irb.ColumnsInData[iwe.IndexEntry]];
                                iei.ReplaceQuestionValue(0, InputEntryStatus.Untouched, resposesAvailable);
                                iwe.IevOld = new InputEntryValue(0, InputEntryStatus.Untouched, resposesAvailable);
                            }

                            InputWindowEntryInfo iwei = iwi.IweiListRandomDo[iwe.IndexRandomEntry];
                            iwei.Iess = InputEntryShowingStatus.Unknown;
                            iriCurrent.HasBeenUpdated = true;
                        }
                    }
                    iwe.Irc.dec = dec;
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

            return ResponsesToBeShown;
        }

        /// <summary>
        /// Builds the check object for the entry at a list position: a log named after the entry,
        /// the record-wide check with suid.Dec, and a per-entry part holding the entry and its
        /// current values, or a blank Untouched value when the entry has no data column. Returns
        /// null on an exception.
        /// </summary>
        private InputRecordCheck MakeInputRecordCheck(int IndexToCheck)
        {
            try
            {
                InputWindowEntryInfo iwei = iwi.IweiListRandomDo[IndexToCheck];

                DataLog dlLog = new DataLog(base.Title, Pdp.Entries[iwei.IndexEntry].Name, 1000, Pdp.FullPath);
                InputRecordCheck irc = new InputRecordCheck(0, suid.Dec, iriCurrent, dlLog);

                int indexCol = drb.ColumnsInData[iwei.IndexEntry];
                if (indexCol >= 0)
                {
                    irc.irct = new InputRecordCheck.InputRecordCheckThis(Pdp.Entries[iwei.IndexEntry], iriCurrent.IeiDataValues[indexCol]);
                }
                else
                {
                    irc.irct = new InputRecordCheck.InputRecordCheckThis(Pdp.Entries[iwei.IndexEntry], new InputEntryInfo(0, InputEntryStatus.Untouched));
                }

                return irc;
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
            return null;
        }


        /// <summary>
        /// Clamps the focus index into the screen, then walks back from the focused entry's list
        /// position to the nearest earlier entry that ShouldShowEntry accepts when moving
        /// backwards.
        /// </summary>
        private void ShowButtons()
        {

            try
            {
                if (iwi == null || iwi.IweiListRandomDo == null || iwi.IweAll == null || iwi.IweAll.Count == 0)
                {
                    return;
                }

                int indexWhichOnScreen = indexWhichHasFocusOnScreen;
                if (indexWhichOnScreen >= iwi.IweAll.Count) indexWhichOnScreen = iwi.IweAll.Count - 1;
                else if (indexWhichOnScreen < 0) indexWhichOnScreen = 0;

                int indexRandomOnScreen = iwi.IweAll[indexWhichOnScreen].IndexRandomEntry;

                for (int indexRandomSearch = indexRandomOnScreen - 1; indexRandomSearch >= 0; indexRandomSearch--)
                {
                    InputWindowEntryInfo iweiBack = iwi.IweiListRandomDo[indexRandomSearch];
                    {
                        if (ShouldShowEntry(indexRandomSearch, iweiBack, InputMoveDirection.Backwards))
                        {
                            break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

        }

        /// <summary>
        /// Pushes the progress markers one past IndexRandomNow, never backwards. After ZZZEND the
        /// end-section marker moves; before it, or with no ZZZEND, IndexRandomReached moves and the
        /// last-question marker follows. With Now 7 and Reached 5, Reached becomes 8 and position 8
        /// is marked reached; Now equal to ZZZEND changes nothing.
        /// </summary>
        private void MoveReached()
        {
            if (iriCurrent != null)
            {
                try
                {
                    if (iriCurrent.IndexRandomZZZEND >= 0 && iriCurrent.IndexRandomNow > iriCurrent.IndexRandomZZZEND)
                    {
                        if (iriCurrent.IndexRandomNow >= iriCurrent.IndexRandomEndReached)
                        {
                            iriCurrent.IndexRandomEndReached = iriCurrent.IndexRandomNow + 1;
                            SetEntryReached(iriCurrent.IndexRandomEndReached);
                        }
                    }
                    else if (iriCurrent.IndexRandomZZZEND < 0 || (iriCurrent.IndexRandomZZZEND >= 0 && iriCurrent.IndexRandomNow < iriCurrent.IndexRandomZZZEND))
                    {
                        if (iriCurrent.IndexRandomNow >= iriCurrent.IndexRandomReached)
                        {
                            iriCurrent.IndexRandomReached = iriCurrent.IndexRandomNow + 1;
                            SetEntryReached(iriCurrent.IndexRandomReached);
                        }

                        if (iriCurrent.IndexRandomNow >= iriCurrent.IndexRandomReachedLQN)
                        {
                            InputWindowEntryInfo iwei = iwi.IweiListRandomDo[iriCurrent.IndexRandomNow];
                            Entry entry = Pdp.Entries[iwei.IndexEntry];
                            // Only non-ZZZ questions that take an answer count as the last
                            // question reached, which DoZZZAtEnd writes out for ZZZLQN.
                            if (entry.EntryType == EntryTypes.Question && entry.AnswerType != AnswerType.None && !entry.IsZZZ)
                            {
                                iriCurrent.IndexRandomReachedLQN = iriCurrent.IndexRandomNow;
                            }
                            if (iriCurrent.IndexRandomNow >= iriCurrent.IndexRandomReached)
                            {
                                iriCurrent.IndexRandomReached = iriCurrent.IndexRandomNow + 1;
                                SetEntryReached(iriCurrent.IndexRandomReached);
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                }

            }
        }

        /// <summary>
        /// Marks an entry as reached in iriCurrent.ReachedEntry. The position's entry is mapped
        /// through ColumnsInData, that value is mapped through ColumnsInData again after a bounds
        /// check, and the result is marked when above zero; positions outside the list are ignored.
        /// </summary>
        private void SetEntryReached(int IndexRandomReached)
        {
            if (IndexRandomReached >= 0 && IndexRandomReached < iwi.IweiListRandomDo.Count)
            {
                InputWindowEntryInfo iwei = iwi.IweiListRandomDo[IndexRandomReached];
                int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                if (indexCol >= 0 && indexCol < irb.ColumnsInData.Length)
                {
                    int indexColumn = irb.ColumnsInData[indexCol];
                    if (indexColumn > 0)
                    {
                        iriCurrent.ReachedEntry[indexColumn] = true;
                    }
                }
            }
        }

        private void MoveForwards()             // just changes the number - does not draw anything
        {
            try
            {
                if (iwi.IweAll != null && iwi.IweAll.Count > 0)
                {

                    InputWindowEntryInfo iwei = iwi.IweiListRandomDo[iriCurrent.IndexRandomNow];
                    int idxCol = irb.ColumnsInData[iwei.IndexEntry];
                    {
                        if (idxCol >= 0)
                        {
                            InputEntryInfo iei = iriCurrent.IeiDataValues[irb.ColumnsInData[iwei.IndexEntry]];
                            // A preset value becomes a manual one once the user moves past it, so
                            // pre-selection leaves it alone and a later filter in ShouldShowEntry
                            // turns it into Skipped.
                            if (iei != null && iei.ievCurrent != null && iei.ievCurrent.Ies == InputEntryStatus.Preset)
                            {
                                iei.ievCurrent.Ies = InputEntryStatus.ManualValue;
                            }
                        }
                    }
                }
                iriCurrent.IndexRandomNow += 1;
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Finds where the screen containing a position starts: the position itself if it is
        /// flagged as a screen start, otherwise the nearest earlier screen start that would be
        /// shown going backwards, or 0. With starts at 0, 4 and 9, position 8 gives 4 when 4 is
        /// shown.
        /// </summary>
        private int FindFirstToShow(int IndexRandomToShow)
        {
            int IndexRandomNow = IndexRandomToShow;


            InputWindowEntryInfo iwei = iwi.IweiListRandomDo[IndexRandomNow];
            if (iwei.FirstOnScreen)
                return IndexRandomNow;

            while (IndexRandomNow > 0)
            {
                IndexRandomNow--;

                if (IndexRandomNow >= iwi.IweiListRandomDo.Count) IndexRandomNow = iwi.IweiListRandomDo.Count - 1; // in case something gone wrong
                // Stepping onto the ZZZEND position jumps to IndexRandomReached instead.
                if (iriCurrent.IndexRandomZZZEND >= 0 && IndexRandomNow == iriCurrent.IndexRandomZZZEND) IndexRandomNow = iriCurrent.IndexRandomReached;

                iwei = iwi.IweiListRandomDo[IndexRandomNow];
                if (iwei.FirstOnScreen)
                {
                    if (ShouldShowEntry(IndexRandomNow, iwei, InputMoveDirection.Backwards))
                    {
                        break;
                    }
                }

            }
            return IndexRandomNow;              // top possible question - if all questions to the very beginning are not to be shown


        }

        /// <summary>
        /// Decides whether a list entry is displayed. Hidden entries are not; auto-selected
        /// questions are not shown going backwards; a question that irb.IsFiltered rejects is not
        /// shown, and going forwards its manual or skipped value is reset to Skipped and the record
        /// rechecked. An exception counts as shown.
        /// </summary>
        private bool ShouldShowEntry(int indexRandomShowingNow, InputWindowEntryInfo iwei, InputMoveDirection imd)
        {
            try {
                if (!iwei.ShowEntry)
                {
                    return false;
                }
                Entry entry = Pdp.Entries[iwei.IndexEntry];

                if (entry.EntryType == EntryTypes.Question)
                {
                    QuestionEntry qe = (QuestionEntry)entry;
                    if (imd == InputMoveDirection.Backwards && qe.EntryPreSelect != null && qe.EntryPreSelect.AutoSelect)
                    {
                        return false;
                    }
                    InputRecordCheck irc = MakeInputRecordCheck(indexRandomShowingNow);
                    if (irb.IsFiltered(irc))
                    {
                        if (imd != InputMoveDirection.Backwards)
                        {
                            int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                            if (indexCol > 0)
                            {
                                InputEntryInfo iei = iriCurrent.IeiDataValues[indexCol];
                                InputEntryValue iev = iei.ievCurrent;
                                if (iev.ObjectValue != null)
                                {
                                    if (iev.Ies == InputEntryStatus.ManualValue || iev.Ies == InputEntryStatus.Skipped)
                                    {
                                        InputEntryValue ievNew = new InputEntryValue(0, InputEntryStatus.Skipped);
                                        iei.ReplaceQuestionValue(0, ievNew.Ies, ievNew.ObjectValue);
                                        iei.dlit = DataLogItemTypes.None;
                                        iriCurrent.HasBeenUpdated = true;
                                        CheckRecord();
                                    }
                                }
                            }
                        }
                        return false;
                    }
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

            return true;

        }

        /// <summary>
        /// Sets up the current record for display: title with the serial, ZZZ start values, seeds,
        /// the presentation list and the starting position, then draws the first screen. IndexBase1
        /// above zero starts at that entry, counted from 1. Returns false without drawing when no
        /// entry is to be shown.
        /// </summary>
        public bool ChangeRecord(int IndexBase1)
        {
            iriCurrent.DtStartSerial = DateTime.Now;

            string strThisTextWithNumber = "";
            try
            { 
                // The serial is read from the record's Serial column; if that fails the title
                // keeps the bare text.
                serialNow = (long)iriCurrent.IeiDataValues[FixedColumns.Serial].ievCurrent.ObjectValue;
                iwi.SerialCurrent = serialNow;
                strThisTextWithNumber = originalThisText + " [" + AllTexts.INF_Serial_Number + " " + serialNow.ToString() + "]";
            }
            catch
            { 
                strThisTextWithNumber = originalThisText; 
            }

            // Test mode appends the test-mode text after the serial in the title.
            if (iwo.Ifo.IsTestMode)
            { 
                base.Title = strThisTextWithNumber + AllTexts.INF_Input_TestMode;
            }
            else
            { 
                base.Title = strThisTextWithNumber;
            }

            CheckRecord();

            // Start-of-record ZZZ values are set in definition order before the presentation list
            // is rebuilt.
            for (int indexEntry = 0; indexEntry < Pdp.Entries.Count; indexEntry++)
            {
                Entry entry = Pdp.Entries[indexEntry];
                if (entry.IsZZZ && !entry.IsObsoleteZZZType)
                {
                    InputWindowEntryInfo iwei = new InputWindowEntryInfo(indexEntry, true);
                    DoZZZStart(entry, iwei);
                }
            }

            // Without a ZZZRAN seed the serial, cast to int, seeds randomization, so a record's
            // response order follows from its serial.
            if (iriCurrent.SeedToUse == 0)
            {
                iriCurrent.SeedToUse = (int)serialNow;
            }
            // Named seeds are rebuilt for this record; ResponsesToShow reads them as screens are
            // drawn.
            slSeeds = RandomGroups.GetNamedRandomSeeds(Pdp, iriCurrent, irb);

            PrepareInputList();
            // -1 marks that no position is set yet; the code below and DrawQuestions start from
            // it.
            MoveEntryShowingNow(-1);

            for (int i = 0; i < iwi.IweiListRandomDo.Count; i++)
            {
                InputWindowEntryInfo iwei = iwi.IweiListRandomDo[i];
                Entry entry = Pdp.Entries[iwei.IndexEntry];
                // Starting at a given entry flags every position as a screen start, so Back can
                // stop at any entry.
                if (IndexBase1 > 0)
                {
                    iwei.FirstOnScreen = true;
                    if (iwei.IndexEntry == IndexBase1 - 1)
                    {
                        MoveEntryShowingNow(i); // must set this so that the backward sweep stops here
                    }
                }
                // The position of the entry whose name starts with ZZZEND becomes the record's
                // ZZZEND position.
                if (entry.IsZZZ && !entry.IsObsoleteZZZType)
                {
                    string text = entry.Name.Substring(0, 6).ToUpper();
                    if (text == "ZZZEND")
                    {
                        iriCurrent.IndexRandomZZZEND = i;
                    }
                }
            }
            if (iriCurrent.IndexFirstToShow < 0)
                return false;
            // Searches back from ZZZEND, or the list end, for the last shown non-ZZZ question
            // holding a value other than just its reject response, and sets IndexRandomReached one
            // past it; a single question answered with its reject response 9 is passed over.
            int indexLimit = iwi.IweiListRandomDo.Count;
            if (iriCurrent.IndexRandomZZZEND >= 0) indexLimit = iriCurrent.IndexRandomZZZEND;
            for (int i = indexLimit - 1; i >= 0; i--)
            {
                InputWindowEntryInfo iwei2 = iwi.IweiListRandomDo[i];
                if (iwei2.ShowEntry)
                {
                    Entry entry2 = Pdp.Entries[iwei2.IndexEntry];
                    if (!entry2.IsZZZ && entry2.EntryType == EntryTypes.Question)
                    {
                        int indexCol = irb.ColumnsInData[iwei2.IndexEntry];
                        if (indexCol >= 0)
                        {
                            QuestionEntry qe = (QuestionEntry)entry2;
                            InputEntryValue iev = iriCurrent.IeiDataValues[indexCol].ievCurrent;
                            if (iev.ObjectValue != null)
                            {
                                if (qe.AnswerType == AnswerType.Single)
                                {
                                    int response = (int)iev.ObjectValue;
                                    if (qe.RejectResponseBase1 == response)
                                    {
                                        continue;
                                    }
                                }
                                if (qe.AnswerType == AnswerType.Multi)
                                {
                                    int[] responses = (int[])iev.ObjectValue;
                                    if (responses.Length == 1 && qe.RejectResponseBase1 == responses[0])
                                    {
                                        continue;
                                    }
                                }
                                iriCurrent.IndexRandomReached = i + 1;
                                break;
                            }
                        }
                    }
                }
            }
            // A record with no start position resumes at the reached position when there is one;
            // otherwise Reached takes the unset position too, and DrawQuestions starts from the
            // top.
            if (iriCurrent.IndexRandomNow < 0)
            {
                if (iriCurrent.IndexRandomReached > 0)
                {
                    MoveEntryShowingNow(iriCurrent.IndexRandomReached);
                }
                else
                {
                    iriCurrent.IndexRandomReached = iriCurrent.IndexRandomNow;
                }
            }
            DrawQuestions(InputMoveDirection.Forwards, iriCurrent.IndexRandomNow);
            return true;
        }


        /// <summary>
        /// Sets start-of-record ZZZ values from the first six letters of the entry name. A stored
        /// ZZZLQN or ZZZRAN value is read back into the record; for an empty entry the value comes
        /// from the serial, a new seed, the startup info or the location.
        /// </summary>
        private void DoZZZStart(Entry entryZZZ, InputWindowEntryInfo iwei)
        {
            try
            {
                // Names shorter than six letters carry no command.
                if (entryZZZ.Name.Length < 6) return;
                string strOriginal = entryZZZ.Name.ToUpper();
                string text = strOriginal.Substring(0, 6);    // this is the command which tells what to do

                int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                // Entries without a data column above zero have nothing to set.
                if (indexCol <= 0) return;

                InputEntryInfo iei = iriCurrent.IeiDataValues[indexCol];
                InputEntryValue iev = iei.ievCurrent;

                if (iev.ObjectValue != null)
                {
                    // The stored last-question name sets the reached markers to its list position,
                    // one further unless it is the last entry, and marks every position up to
                    // there as reached.
                    if (text == "ZZZLQN")
                    {
                        string StrLastQuestionName = (string)iev.ObjectValue;
                        for (int indexSearch = 0; indexSearch < iwi.IweiListRandomDo.Count; indexSearch++)
                        {
                            InputWindowEntryInfo iweiSearch = iwi.IweiListRandomDo[indexSearch];
                            Entry eSearch = Pdp.Entries[iweiSearch.IndexEntry];
                            if (String.Compare(eSearch.Name, StrLastQuestionName, true) == 0)
                            {
                                iriCurrent.IndexRandomReachedLQN = indexSearch;
                                iriCurrent.IndexRandomReached = indexSearch;
                                if (indexSearch < iwi.IweiListRandomDo.Count - 1)
                                {
                                    iriCurrent.IndexRandomReached++;
                                }
                                for (int i = 0; i <= iriCurrent.IndexRandomReached; i++)
                                    SetEntryReached(i);
                            }
                        }
                    }
                    // The stored seed is read as eight hex digits, two per byte, and the bytes are
                    // combined by BitConverter; on a little-endian device "0A000000" gives 10.
                    if (text == "ZZZRAN")
                    {
                        string strSeed = (string)iev.ObjectValue;

                        byte[] bytesSeed = new byte[4];
                        for (int i = 0; i < 4; i++)
                        {
                            bytesSeed[i] = System.Convert.ToByte(strSeed.Substring(i*2, 2), 16);
                        }                        
                        iriCurrent.SeedToUse = BitConverter.ToInt32(bytesSeed, 0);
                    }
                }
                else
                {
                    bool Found = false;
                    object objval = null;
                    if (text == "ZZZSEQ")
                    {
                        objval = serialNow;
                        Found = true;
                    }
                    else if (text == "ZZZRAN")
                    {

                        int seedNew = HandleRandom.GetNewSeed();
                        // Only an entry named exactly ZZZRAN replaces the record seed; a longer
                        // ZZZRAN name stores the current seed without changing it. X8 writes eight
                        // upper-case hex digits, so 255 is stored as "000000FF".
                        if (strOriginal == "ZZZRAN")
                        {
                            iriCurrent.SeedToUse = seedNew;
                        }
                        var strSeedNew = iriCurrent.SeedToUse.ToString("X8");

                        objval = strSeedNew;
                        Found = true;

                    }
                    else if (text == "ZZZCNS")
                    {
                        objval = iwo.Isd.StrMachineName; Found = true;
                    }
                    else if (text == "ZZZUNS")
                    {
                        objval = iwo.Isd.StrUserName; Found = true;
                    }
                    else if (text == "ZZZDTS")
                    {
                        objval = iwo.Isd.DtAtStartup; Found = true;
                    }
                    else if (text == "ZZZTMS")
                    {
                        // The start time is carried on 1 January of the minimum year, so only the
                        // time part counts.
                        DateTime timeAtStart = iwo.Isd.DtAtStartup;
                        objval = new DateTime(EntryConstants.MinimumYear, 1, 1, timeAtStart.Hour, timeAtStart.Minute, timeAtStart.Second);
                        Found = true;
                    }
                    else if (text == "ZZZGNS")
                    {
                        // Latitude is stored now only if a position is known; either way updates
                        // are requested every 1000 ms with no minimum distance, so
                        // OnLocationChanged can fill the entry later.
                        if (CurrentLocation != null)
                        {
                            objval = CurrentLocation.Latitude;
                            Found = true;
                        }
                        if (locProv != null)
                        {
                            var IsLocationAvailable = LocMan.IsProviderEnabled(locProv);
                            if (IsLocationAvailable) LocMan.RequestLocationUpdates(locProv, 1000, 0, this);
                            else Toast.MakeText(this, "Location Provider is  disabled. Can not get current location.", ToastLength.Short).Show();
                        }
                        else Toast.MakeText(this, "Location services have been disabled. Please enable them in app permissions to allow use of GPS.", ToastLength.Long).Show();

                    }
                    else if (text == "ZZZGES")
                    {
                        if (CurrentLocation != null)
                        {
                            objval = CurrentLocation.Longitude;
                            Found = true;
                        }
                        if (locProv != null)
                        {
                            var IsLocationAvailable = LocMan.IsProviderEnabled(locProv);
                            if (IsLocationAvailable) LocMan.RequestLocationUpdates(locProv, 1000, 0, this);
                            else Toast.MakeText(this, "Location Provider is  disabled. Can not get current location.", ToastLength.Short).Show();
                        }
                        else Toast.MakeText(this, "Location services have been disabled. Please enable them in app permissions to allow use of GPS.", ToastLength.Long).Show();
                    }

                    if (Found)
                    {
                        iei.ReplaceQuestionValue(0, InputEntryStatus.SetAsZZZ, objval);
                        iei.dlit = DataLogItemTypes.None;
                        iriCurrent.HasBeenUpdated = true;
                        CheckRecord();
                    }
                }

            }
            catch (Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Sets ZZZ values when the entry is reached during the interview. ZZZEND marks the record
        /// Finished unless input is on paper; the others are filled only while empty.
        /// </summary>
        private void DoZZZDuring(Entry entryZZZ, InputWindowEntryInfo iwei)
        {
            try
            {
                string text = entryZZZ.Name.Substring(0, 6).ToUpper();
                int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                if (indexCol <= 0) return;

                InputEntryInfo iei = iriCurrent.IeiDataValues[indexCol];

                object objval = null;
                if (text == "ZZZEND")
                {
                    if (iwo.Ifo.Dit != DataInputType.Paper)
                    {
                        iriCurrent.IwZZZEND = InputWhyZZZEND.Finished;
                        SetZZZEND();
                    }
                    return;
                }

                InputEntryValue iev = iei.ievCurrent;
                // An entry that already has a value keeps it, so returning to a screen does not
                // overwrite a stamp.
                if (iev.ObjectValue != null) return;
                bool Found = false;
                if (text == "ZZZCNA")
                {
                    objval = iwo.Isd.StrMachineName; Found = true;
                }
                else if (text == "ZZZUNA")
                { objval = iwo.Isd.StrUserName; Found = true; }
                else if (text == "ZZZYMD")
                { objval = DateTime.Now; Found = true; }
                else if (text == "ZZZHMS")
                {
                    DateTime s = DateTime.Now;
                    objval = new DateTime(EntryConstants.MinimumYear, 1, 1, s.Hour, s.Minute, s.Second); Found = true;
                }
                else if (text == "ZZZSEC")
                {
                    DateTime zt = DateTime.Now;
                    // Seconds since the previous ZZZSEC, rounded, so 90.4 s gives 90; the
                    // reference time is then reset for the next one.
                    objval = (long)Math.Round((zt - iriCurrent.DtLastZZZSEC).TotalSeconds); Found = true;
                    iriCurrent.DtLastZZZSEC = System.DateTime.Now;
                }
                else if (text == "ZZZVER")
                { 
                    // On API level 33 and above GetPackageInfo takes a PackageInfoFlags object;
                    // earlier levels use the integer flags overload. The version name gets "A"
                    // appended.
                    if((int)Build.VERSION.SdkInt >= 33)
                    {
                        objval = this.PackageManager.GetPackageInfo(this.PackageName, PackageManager.PackageInfoFlags.Of(0)).VersionName + "A"; Found = true;
                    } 
                    else
                    {
                         objval = this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName + "A"; Found = true;
                    }
                    
                }
                if (Found)
                {
                    iei.ReplaceQuestionValue(0, InputEntryStatus.SetAsZZZ, objval);
                    iei.dlit = DataLogItemTypes.None;
                    iriCurrent.HasBeenUpdated = true;
                    CheckRecord();
                }

            }
            catch (Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Sets the end-of-record ZZZ values from the keystroke counts, the last question and
        /// closing entry, the time spent and the study name. These overwrite any stored value.
        /// </summary>
        private void DoZZZAtEnd(Entry entryZZZ, InputWindowEntryInfo iwei)
        {
            try
            {

                string text = entryZZZ.Name.Substring(0, 6).ToUpper();
                int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                if (indexCol <= 0) return;

                InputEntryInfo iei = iriCurrent.IeiDataValues[indexCol];
                InputEntryValue iev = iei.ievCurrent;

                bool Found = false;
                object objval = null;
                if (text == "ZZZKSN")
                {
                    objval = (long)keystrokesNumeric;
                    Found = true;
                }
                else if (text == "ZZZKSC")
                {
                    objval = (long)keystrokesCharacter;
                    Found = true;
                }
                else if (text == "ZZZQWA")
                {
                    objval = (long)questionsAnswered;
                    Found = true;
                }
                else if (text == "ZZZLQN")
                {
                    // indexLQN is the position of the stored last-question name, or 0. Only when
                    // the record got further is the name at IndexRandomReached, clamped into the
                    // list, written.
                    int indexLQN = 0;
                    if (iev.ObjectValue != null)
                    {

                        string LastQuestionName = (string)iev.ObjectValue;
                        for (int indexSearch = 0; indexSearch < iwi.IweiListRandomDo.Count; indexSearch++)
                        {
                            InputWindowEntryInfo iweiSearch = iwi.IweiListRandomDo[indexSearch];
                            Entry eSearch = Pdp.Entries[iweiSearch.IndexEntry];
                            if (String.Compare(eSearch.Name, LastQuestionName, true) == 0)
                            {
                                indexLQN = indexSearch;
                            }
                        }
                    }
                    if (iriCurrent.IndexRandomReachedLQN > indexLQN)
                    {
                        int indexWQ = iriCurrent.IndexRandomReached;
                        if (indexWQ >= iwi.IweiListRandomDo.Count) indexWQ = iwi.IweiListRandomDo.Count - 1;
                        if (indexWQ < 0) indexWQ = 0;
                        InputWindowEntryInfo iweiWQ = iwi.IweiListRandomDo[indexWQ];
                        Entry eWQ = Pdp.Entries[iweiWQ.IndexEntry];
                        objval = eWQ.Name;
                        Found = true;
                    }
                }
                else if (text == "ZZZQFE")
                {
                    // Set only when routing closed the interview at an entry; CloseInterview
                    // clears it to -1 for other end reasons.
                    if (iriCurrent.IndexRandomClosedQFE >= 0)
                    {
                        InputWindowEntryInfo iwei2 = iwi.IweiListRandomDo[iriCurrent.IndexRandomClosedQFE];
                        Entry e2 = Pdp.Entries[iwei2.IndexEntry];
                        objval = e2.Name;
                        Found = true;
                    }
                }
                else if (text == "ZZZSIT")
                {
                    long offsettime = 0;          // allows time to be added for repeated interviews
                    if (iev.ObjectValue != null)
                        offsettime = (long)iev.ObjectValue;
                    DateTime dt = DateTime.Now;
                    TimeSpan ts = dt - iriCurrent.DtStartSerial;
                    
                    // Time on this record in seconds is added to any earlier stored time; 120
                    // stored plus 45.6 s gives 166.
                    objval = offsettime + (long)Math.Round(ts.TotalSeconds); Found = true;
                }
                else if (text == "ZZZSTU")
                {
                    if (Pdp.strStudyName != null) { objval = Pdp.strStudyName; Found = true; }
                }

                if (Found)
                {
                    iei.ReplaceQuestionValue(0, InputEntryStatus.SetAsZZZ, objval);
                    iei.dlit = DataLogItemTypes.None;
                    iriCurrent.HasBeenUpdated = true;
                    CheckRecord();
                }

            }
            catch (Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }


        /// <summary>
        /// Writes the end reason as an integer into the ZZZEND entry, moves the position to ZZZEND
        /// and records it as the end-section start. A Finished record also sets the last-question
        /// marker there.
        /// </summary>
        private void SetZZZEND()
        {
            int indexZZZEND = iriCurrent.IndexRandomZZZEND;
            // Nothing is done without a ZZZEND position, or when it is the first list entry.
            if (indexZZZEND <= 0) return;

            try
            {
                {
                    if (iriCurrent.IwZZZEND == InputWhyZZZEND.Finished)
                    {
                        iriCurrent.IndexRandomReachedLQN = indexZZZEND;
                    }

                    InputWindowEntryInfo iwei = iwi.IweiListRandomDo[indexZZZEND];

                    int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                    if (indexCol <= 0) return;


                    InputEntryInfo iei = iriCurrent.IeiDataValues[indexCol];

                    object objval = (int)iriCurrent.IwZZZEND;
                    iei.ReplaceQuestionValue(0, InputEntryStatus.SetAsZZZ, objval);
                    iei.dlit = DataLogItemTypes.None;
                    iriCurrent.HasBeenUpdated = true;
                    CheckRecord();
                    MoveEntryShowingNow(indexZZZEND); // bypass all entries to here; ensure brought up to date
                    iriCurrent.IndexRandomEndReached = indexZZZEND;
                }


            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

        }


        /// <summary>
        /// Estimates answered questions and keystrokes from stored values of non-ZZZ questions with
        /// a data column above zero. An empty question counts one numeric key. Single: key width;
        /// multi: picks times width, plus 2 for more than one pick, so 3 picks at width 2 give 8;
        /// integer or float: 1 plus the text length, so 1234 gives 5; date: 1 numeric and 8
        /// characters; time: 1 and 6; text: 1 numeric plus its length in characters.
        /// </summary>
        private void CountKeystrokes()
        {

            questionsAnswered = 0;
            keystrokesNumeric = 0;
            keystrokesCharacter = 0;

            try
            {
                for (int i = 0; i < iwi.IweiListRandomDo.Count; i++)
                {
                    InputWindowEntryInfo iwei = iwi.IweiListRandomDo[i];
                    Entry entry = Pdp.Entries[iwei.IndexEntry];
                    if (entry.EntryType == EntryTypes.Question && !entry.IsZZZ)
                    {
                        QuestionEntry qe = (QuestionEntry)entry;


                        int indexCol = irb.ColumnsInData[iwei.IndexEntry];
                        if (indexCol > 0)
                        {
                            InputEntryInfo iei = iriCurrent.IeiDataValues[indexCol];
                            InputEntryValue iev = iei.ievCurrent;
                            if (iev.ObjectValue == null)
                            {
                                keystrokesNumeric++;
                            }
                            else
                            {
                                questionsAnswered++;
                                if (qe.AnswerType == AnswerType.Single)
                                {
                                    keystrokesNumeric = keystrokesNumeric + qe.ResponseKeyWidth;
                                }
                                else if (qe.AnswerType == AnswerType.Multi)
                                {
                                    int[] selection = (int[])iev.ObjectValue;
                                    int nr = selection.Length;
                                    if (nr > 1) keystrokesNumeric = keystrokesNumeric + 2;
                                    keystrokesNumeric = keystrokesNumeric + (nr * (qe.ResponseKeyWidth));
                                }
                                else if (qe.AnswerType == AnswerType.Integer)
                                {
                                    long intVal = (long)iev.ObjectValue;
                                    string strInt = intVal.ToString();
                                    keystrokesNumeric = keystrokesNumeric + 1 + strInt.Length;
                                }
                                else if (qe.AnswerType == AnswerType.Date)
                                {
                                    keystrokesNumeric++;
                                    keystrokesCharacter = keystrokesCharacter + 8;
                                }
                                else if (qe.AnswerType == AnswerType.Time)
                                {
                                    keystrokesNumeric++;
                                    keystrokesCharacter = keystrokesCharacter + 6;
                                }
                                else if (qe.AnswerType == AnswerType.Float)
                                {
                                    double dblVal = ((double)iev.ObjectValue);
                                    string strInt = dblVal.ToString();

                                    keystrokesNumeric = keystrokesNumeric + 1 + strInt.Length;
                                }
                                else if (qe.AnswerType == AnswerType.Character || qe.AnswerType == AnswerType.Verbatim)
                                {
                                    keystrokesNumeric++;
                                    string strVal = (string)iev.ObjectValue;
                                    keystrokesCharacter = keystrokesCharacter + strVal.Length;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

        }


        /// <summary>
        /// Checks the focused entry with error display; an empty screen passes.
        /// </summary>
        private bool IsCurrentAnswerOK(InputWhenChecking iwc)
        {
            if (iwi.IweAll == null || iwi.IweAll.Count == 0) return true;

            InputWindowEntry iwe = iwi.IweAll[indexWhichHasFocusOnScreen];

            bool IsItOK = IsThisAnswerOK(iwc, iwe, true);

            return IsItOK;
        }

        /// <summary>
        /// Runs the question check into the entry's log. Any log content marks the entry Faulty and
        /// fails; with DoShowError the log is then replaced by an empty one for the next check. A
        /// clean result marks it OK, copies every on-screen value into the record and rechecks it.
        /// An exception fails.
        /// </summary>
        private bool IsThisAnswerOK(InputWhenChecking iwc, InputWindowEntry iwe, bool DoShowError)
        {

            try
            {
                InputWindowEntryInfo iwei = iwi.IweiListRandomDo[iwe.IndexRandomEntry];

                if (iwe.Entry.EntryType == EntryTypes.Question)
                    irb.CheckQuestionInput(iwe.Irc, iwe.IevNew);

                if (iwe.Irc.dlLog.HasContents)
                {
                    if (DoShowError)
                    {
                        iwe.Irc.dlLog = new DataLog(base.Title, Pdp.Entries[iwei.IndexEntry].Name, 1000, Pdp.FullPath);

                    }
                    iwei.Iess = InputEntryShowingStatus.Faulty;
                    return false;
                }
                else
                { 
                    iwei.Iess = InputEntryShowingStatus.OK;
                }

                UpdateRecord();
                CheckRecord();
                return true;
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
            return false;
        }
        private void UpdateRecord()             // this does not save to data at this point - just prepares it to do so
        {

            try
            {
                if (iwi.IweAll != null)
                {
                    foreach (InputWindowEntry iwe in iwi.IweAll)
                    {
                        // Values with an Unknown status were not touched on this screen and are
                        // skipped, as are entries without a data column.
                        if (iwe.IevNew.Ies != InputEntryStatus.Unknown && irb.ColumnsInData[iwe.IndexEntry] >= 0)
                        {
                            InputEntryInfo iei = iriCurrent.IeiDataValues[irb.ColumnsInData[iwe.IndexEntry]];
                            iei.ReplaceQuestionValue(0, iwe.IevNew.Ies, iwe.IevNew.ObjectValue);
                            iei.dlit = iwe.Dlit;
                            iriCurrent.HasBeenUpdated = true;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }

        }

        private void CheckRecord()             // this does not save to data at this point - just prepares it to do so
        {
            try
            {
                // A fresh log is made for each check, so dlLogForRecord holds only the latest
                // check's messages.
                dlLogForRecord = new DataLog(base.Title, "CheckRecord", 1000, Pdp.FullPath);
                irb.InputCheckSerial(0, iriCurrent, suid.Dec, dlLogForRecord);
                ShowButtons();
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Returns the display text of a value: multi answers with more than one pick get a count
        /// prefix, three picks giving "{x3} " before the text, and text containing '[' is filled by
        /// CarryForwardText.
        /// </summary>
        private string DataCountPlusString(InputEntryValue iev, Entry entry, int IndexEntry)
        {
            string s = DataConvert.DataValueToString(iev, entry);

            if (entry.AnswerType == AnswerType.Multi)
            {
                int[] selection = (int[])iev.ObjectValue;

                if (selection != null)
                {
                    if (selection.Length > 1)
                    {
                        s = "{x" + selection.Length.ToString() + "} " + s;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(s))
            {
                if (s.Contains('['))
                {
                    s = irb.CarryForwardText(iriCurrent, IndexEntry + 1, s);     // replaces a filler with a name of a name with its current value
                }
            }


            return s;
        }

        // to find out if data has changed - this avoids checking for abort events when nothing changed
        private void HasDataChanged()
        {
            // Sets ChangedData once the focused entry has a new value with a known status; it is
            // not cleared here.
            if (!suid.ChangedData && iwi.IweAll != null && iwi.IweAll[indexWhichHasFocusOnScreen].IevNew != null && iwi.IweAll[indexWhichHasFocusOnScreen].IevNew.Ies != InputEntryStatus.Unknown)
            {
                suid.ChangedData = true;
                return;
            }
        }

        //MOVING WITHIN
        private void MoveEntryShowingNow(int WhichInRandomListNow)
        {
            // Sets IndexRandomNow; the rest only looks up the previous and new entries when the
            // entry list is enabled.
            if (iriCurrent == null || iwi.IweiListRandomDo == null) return;

            int indexPrevious = iriCurrent.IndexRandomNow;
            iriCurrent.IndexRandomNow = WhichInRandomListNow;

            if (!iwo.Ifo.ShowEntryList) return;   // nothing more to do

            try
            {
                if (indexPrevious >= 0 && indexPrevious < iwi.IweiListRandomDo.Count)
                {
                    InputWindowEntryInfo iweiPrevious = iwi.IweiListRandomDo[indexPrevious];
                    if (iweiPrevious.ShowEntry)
                    {
                        Entry ePrevious = Pdp.Entries[iweiPrevious.IndexEntry];
                    }
                }
                if (iriCurrent.IndexRandomNow >= 0)
                {
                    InputWindowEntryInfo iweiNow = iwi.IweiListRandomDo[iriCurrent.IndexRandomNow];
                    if (iweiNow.ShowEntry)
                    {
                        Entry eNow = Pdp.Entries[iweiNow.IndexEntry];
                    }
                }
            }
            catch (System.Exception e)
            {
                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Returns the first list entry whose name matches, ignoring case, or null.
        /// </summary>
        private InputWindowEntryInfo FindInRandomList(string strNameToFind)
        {
            for (int indexSearch = 0; indexSearch < iwi.IweiListRandomDo.Count; indexSearch++)
            {
                InputWindowEntryInfo iweiSearch = iwi.IweiListRandomDo[indexSearch];
                Entry eSearch = Pdp.Entries[iweiSearch.IndexEntry];
                if (String.Compare(eSearch.Name, strNameToFind, true) == 0)
                {
                    return iweiSearch;

                }
            }
            return null;
        }
        /// <summary>
        /// Before Start, Abort just closes the activity. Afterwards it asks for confirmation; Yes
        /// clears the screen and closes the interview as Aborted, No does nothing.
        /// </summary>
        private void Abort()
        {
            if(FirstLaunch)
            {
                Finish();
                return;
            }
            AlertDialog.Builder dialog = new AlertDialog.Builder(this);
            AlertDialog alert = dialog.Create();
            alert.SetTitle("Abort");
            alert.SetMessage("Are you sure you want to abort?");



            alert.SetButton2("Yes", (c, ev) =>
            {
                try
                {
                // The screen is cleared first, so the current-answer check in CloseInterview finds
                // no entries, passes, and progress is recorded.
                ClearScreen();
                   

                    IsAbort = true;
                    CloseInterview(InputWhyZZZEND.Aborted);

                    
                }
                catch (System.Exception err)
                {
                    Toast.MakeText(this, "Abort Failed! " + err.Message, ToastLength.Long).Show();
                }

            });

            alert.SetButton("No", (c, ev) =>
                {
                });
            alert.Show();
        }
        /// <summary>
        /// Writes end-of-record ZZZ values, saves the row to the CSV file and asks about another
        /// record. Yes starts one with NewRecord; No closes the CSV, uploads it and matching audio
        /// files when a connection is available, and closes the activity.
        /// </summary>
        private void EndOfRecord(bool IsAbort)
        {

            EndOfRecordZZZ(false);

            Toast.MakeText(this, "Questionnaire Completed. Data has been recorded", ToastLength.Long).Show();
            SaveCSV();
            

            AlertDialog.Builder dialog = new AlertDialog.Builder(this);
            AlertDialog alert = dialog.Create();
            alert.SetTitle("New Record?");
            alert.SetMessage("Would you like to add another record?");

            alert.SetButton2("Yes", (c, ev) =>
            {
                ClearScreen();
                // The serial is stepped by one here, and NewRecord then draws a random one in its
                // place.
                long serialNow = (long)keySerial[1];
                serialNow++;
                keySerial[1] = serialNow;

                NewRecord();
            });
            

            alert.SetButton("No", (c, ev) =>
            {
            try
            {
                    uri = null;

                    ClearScreen();

                    // The CSV is closed before it is uploaded or renamed.
                    HandleSpread.FinishOffCSV(suid.Drb.sfd);

                    string FilePath = suid.Drb.sfd.StrFullFileName;

                    // Uploads are tried only when isUploadAvailable reports a usable connection;
                    // otherwise the files stay for a later upload.
                    bool available = IsWifiAvailable.isUploadAvailable(this.ApplicationContext);
                    if (available)
                    {
                        {
                            var dirPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

                            try
                            {
                                // Audio files are gathered from every folder under local
                                // application data; the search pattern matches names ending in
                                // 3gpp and the filter keeps those ending in .3gpp, in any letter
                                // case.
                                var fileList = System.IO.Directory.EnumerateFiles(dirPath, "*3gpp", System.IO.SearchOption.AllDirectories).ToList();
                                fileList = fileList.Where(f => f.EndsWith(".3gpp", StringComparison.OrdinalIgnoreCase)).ToList();

                                string UploadFilename = Path.GetFileName(FilePath);

                                bool Uploaded = false;
                                // SFTP creates the target folder first and uploads into it; FTPS
                                // uploads with the URL alone.
                                if (CurrentUpload.Sftp)
                                {
                                    HandleSFTP.SftpCreateFolder(CurrentUpload.Url, CurrentUpload.User, CurrentUpload.Pass, CurrentUpload.Folder);
                                    Uploaded = HandleSFTP.SftpUploadFile(FilePath, CurrentUpload.Url, CurrentUpload.User, CurrentUpload.Pass, CurrentUpload.Folder);
                                }
                                else
                                {
                                    Uploaded = HandleFTPS.FtpsUploadFile(FilePath, CurrentUpload.Url, CurrentUpload.User, CurrentUpload.Pass);
                                }
                                if (Uploaded)
                                {
                                    Toast.MakeText(this, "Upload Successful: " + UploadFilename, ToastLength.Long).Show();
                                    if (System.IO.File.Exists(FilePath))
                                    {
                                        try
                                        {
                                            // An uploaded file is copied to a name with UPLOADED
                                            // added before the extension and the source deleted,
                                            // so survey.csv becomes surveyUPLOADED.csv. File.Copy
                                            // throws when that name already exists, and the source
                                            // is then kept.
                                            System.IO.File.Copy(FilePath, Path.GetDirectoryName(FilePath) + "/" + Path.GetFileNameWithoutExtension(FilePath) + "UPLOADED.csv");
                                            System.IO.File.Delete(FilePath);
                                        }
                                        catch (System.Exception e)
                                        {
                                            Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                                        }
                                    }
                                }



                                foreach (string f in fileList)
                                {
                                    string fName = Path.GetFileName(f);
                                    // Only audio files whose names contain the package file name
                                    // and are not already marked UPLOADED are sent.
                                    if (fName.Contains(Path.GetFileNameWithoutExtension(CurrentUpload.Filename)) && !f.Contains("UPLOADED.3gpp"))
                                    {
                                        bool Uploaded2 = false;
                                        if (CurrentUpload.Sftp)
                                        {
                                            HandleSFTP.SftpCreateFolder(CurrentUpload.Url, CurrentUpload.User, CurrentUpload.Pass, CurrentUpload.Folder);
                                            Uploaded2 = HandleSFTP.SftpUploadFile(f, CurrentUpload.Url, CurrentUpload.User, CurrentUpload.Pass, CurrentUpload.Folder);
                                        }
                                        else
                                        {
                                            Uploaded2 = HandleFTPS.FtpsUploadFile(f, CurrentUpload.Url, CurrentUpload.User, CurrentUpload.Pass);
                                        }
                                        if (Uploaded2)
                                        {
                                            Toast.MakeText(this, "Upload Successful: " + fName, ToastLength.Short).Show();
                                        }
                                        // Like the CSV file, an audio file is marked UPLOADED only
                                        // when its own upload succeeded.
                                        if (Uploaded2)
                                        {
                                            try
                                            {
                                                System.IO.File.Copy(f, Path.GetDirectoryName(f) + "/" + Path.GetFileNameWithoutExtension(f) + "UPLOADED.3gpp");
                                                System.IO.File.Delete(f);
                                            }
                                            catch (System.Exception e)
                                            {
                                                Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                                            }
                                        }
                                    }
                                }


                            }
                            catch (System.Exception ue)
                            {
                                Toast.MakeText(this, ue.Message, ToastLength.Long).Show();
                            }
                            
                        }
                    }
                    else
                    {
                        Toast.MakeText(this, "Upload not available at the moment, use [UPLOAD] later", ToastLength.Long).Show();
                    }
                    // Closing goes back to the home screen that started the interview; one
                    // started on top would leave this activity to be resumed and end the record
                    // again.
                    Finish();
                }
                catch (System.Exception e)
                {
                    Toast.MakeText(this, e.Message, ToastLength.Long).Show();
                }

            });

            alert.Show();



        }

        /// <summary>
        /// Runs the end-of-record ZZZ entries. On a normal end the keystrokes are counted and every
        /// ZZZ entry is processed; on an abort only ZZZLQN and ZZZQFE are. The loop counter is a
        /// list position.
        /// </summary>
        private void EndOfRecordZZZ(bool AtAbort)
        {
            if (!AtAbort)
                CountKeystrokes();

            for (int indexCol = 0; indexCol < iwi.IweiListRandomDo.Count; indexCol++)
            {
                InputWindowEntryInfo iwei = iwi.IweiListRandomDo[indexCol];
                Entry entry = Pdp.Entries[iwei.IndexEntry];
                if (entry.IsZZZ && ! entry.IsObsoleteZZZType)
                {

                    bool DoZZZ = (!AtAbort);
                    if (AtAbort)
                    {
                        if (entry.Name.ToUpper().StartsWith("ZZZLQN")) DoZZZ = true;
                        else if (entry.Name.ToUpper().StartsWith("ZZZQFE")) DoZZZ = true;
                    }
                    if (DoZZZ)
                        DoZZZAtEnd(entry, iwei);
                }
            }

        }
        /// <summary>
        /// Ends the interview for a given reason. Reasons other than Ineligible, out of quota or
        /// Finished first check and record the current answer and clear the closing entry. The
        /// reason is then stored and written to ZZZEND; with a ZZZEND entry the entries after it
        /// are drawn and EndOfRecord follows once nothing is left, otherwise EndOfRecord runs at
        /// once.
        /// </summary>
        private void CloseInterview(InputWhyZZZEND iwZZZEND)
        {
            if (iwZZZEND != InputWhyZZZEND.Ineligible && iwZZZEND != InputWhyZZZEND.OutOfQuota && iwZZZEND != InputWhyZZZEND.Finished)
            {
                if (IsCurrentAnswerOK(InputWhenChecking.Leaving))     // does not make changes until it knows that things are OK
                {
                    MoveReached();
                }
                iriCurrent.IndexRandomClosedQFE = -1;
            }
            // Reached is pulled back to the current position.
            iriCurrent.IndexRandomReached = iriCurrent.IndexRandomNow;  //will put it back into the screen and maybe over Backwards
            iriCurrent.IwZZZEND = iwZZZEND;
            SetZZZEND();
            if (iriCurrent.IndexRandomZZZEND >= 0)
            {
                EndOfRecordZZZ(true);
                iriCurrent.IndexRandomNow = iriCurrent.IndexRandomZZZEND + 1;
                DrawQuestions(InputMoveDirection.Forwards, iriCurrent.IndexRandomNow);
            }
            else
            {
                EndOfRecord(false);
            }

        }
        /// <summary>
        /// Moves to the screen before the current one: start one before the first entry on screen
        /// (or before the current position, when a hold left the screen empty), then walk back to
        /// the nearest screen start that would be shown. Reached is set to that position.
        /// </summary>
        private void MoveBackwardsAndroid()
        {
            int IndexToBeForButton = iriCurrent.IndexRandomNow;
            // ToCompare is one before the top entry on screen, or before the current position when
            // the screen is empty. With the screen starting at position 6 the search begins at 5;
            // at position 0 it stays at 0.
            int ToCompare = (iwi.IweAll.Count > 0 ? iwi.IweAll[0].IndexRandomEntry : iriCurrent.IndexRandomNow) - 1;

            iriCurrent.IndexRandomNow = ToCompare + 1;
            if (iriCurrent.IndexRandomNow > 0) iriCurrent.IndexRandomNow--;
            iriCurrent.IndexRandomNow = FindFirstToShow(iriCurrent.IndexRandomNow);
            int IndexRandomToShow = iriCurrent.IndexRandomNow;
            // Reached follows the screen being returned to.
            iriCurrent.IndexRandomReached = IndexRandomToShow;


            DrawQuestions(InputMoveDirection.Backwards, IndexRandomToShow);
        }

        /// <summary>
        /// Turns the current row into a CSV line and appends it to the file and to the in-memory
        /// table; nothing is written without a row.
        /// </summary>
        private void SaveCSV()
        {

            if (drNew != null)
            {
                iriCurrent.DrSource = drNew;

                InputToData.InputRecordToInfoDataRow(suid.Pdp, suid.Drb.ColumnsInData, iriCurrent, null);   // Originally not done in the interview, so needs to be done here


                // OutputCSVRow makes the CSV form of the source row for the spread file.
                DataRow drChanged = suid.Drb.OutputCSVRow(suid.Drb.sfd, iriCurrent.DrSource);

                HandleSpread.AddRecordToCSV(suid.Drb.sfd, drChanged, true);                                                                          // this is so that SaveSpreadData can be used
                suid.Drb.sfd.DtInUse.Rows.Add(drChanged);
            }

        }

        /// <summary>
        /// Writes a location's latitude into every ZZZGNS entry and its longitude into every ZZZGES
        /// entry, rechecking the record after each one.
        /// </summary>
        private void SetGPSCoordinates(Location loc)
        {
            for (int indexCol = 0; indexCol < Pdp.Entries.Count; indexCol++)
            {
                Entry entry = Pdp.Entries[indexCol];
                // An entry whose name is shorter than six letters can't be a GPS entry, so the
                // loop goes on to the next one.
                if (entry.Name.Length < 6) continue;
                string strOriginal = entry.Name.ToUpper();
                string text = strOriginal.Substring(0, 6);    // this is the command which tells what to do

                InputEntryInfo iei;
                bool Found = false;
                object objval = null;

                if (text == "ZZZGNS")
                {
                    if (loc != null)
                    {
                        iei = iriCurrent.IeiDataValues[irb.ColumnsInData[indexCol]];
                        objval = loc.Latitude;
                        Found = true;

                        iei.ReplaceQuestionValue(0, InputEntryStatus.SetAsZZZ, objval);
                    }
                }
                else if (text == "ZZZGES")
                {
                    if (loc != null)
                    {
                        iei = iriCurrent.IeiDataValues[irb.ColumnsInData[indexCol]];
                        objval = loc.Longitude;
                        Found = true;

                        iei.ReplaceQuestionValue(0, InputEntryStatus.SetAsZZZ, objval);
                    }
                }
                if (Found)
                {
                    iriCurrent.HasBeenUpdated = true;
                    CheckRecord();
                }

                // RemoveUpdates runs on each pass through the loop, so the listener receives no
                // further positions until DoZZZStart requests them again.
                LocMan.RemoveUpdates(this);
            }
        }

        /// <summary>
        /// Keeps the latest position and writes it into the GPS entries at once.
        /// </summary>
        public void OnLocationChanged(Location location)
        {
            CurrentLocation = location;
            if (CurrentLocation != null)
            {
                SetGPSCoordinates(CurrentLocation);
            }
        }

        /// <summary>
        /// Required by the location listener; provider changes need no action here.
        /// </summary>
        public void OnProviderDisabled(string provider)
        {

        }

        public void OnProviderEnabled(string provider)
        {

        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {

        }



        #region Uploading
        /// <summary>
        /// Package path from the intent; its file name also names the upload entry and selects the
        /// audio files to upload.
        /// </summary>
        private string FileToUse;

        /// <summary>
        /// Per-study file of used serials, and its contents as strings, which RandomSerial checks
        /// and extends.
        /// </summary>
        private string PrevSerialPath;
        private List<string> PreviousSerials;




        /// <summary>
        /// Set by Abort and cleared by NewRecord; DrawQuestions passes it to EndOfRecord.
        /// </summary>
        private bool IsAbort = false;

        /// <summary>
        /// XML file listing upload targets per study, named by the intent.
        /// </summary>
        private string UploadLocationPath;

        private List<UploadLocations> UploadLocs;
        /// <summary>
        /// Upload target for this package, built by HandleUploadInfo and used when the user ends
        /// the session.
        /// </summary>
        private UploadLocations CurrentUpload;
        #endregion

    }
}
