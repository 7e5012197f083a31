using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Xml.Serialization;
namespace VeldaTro.Britenix.Portable.Library
{
    [DataContract]
    [XmlSerializerFormat]
    [XmlType("ProjectDetails")]
    public class ProjectDetailsPortable
    {
        //--------------------------

        //Detailed Project information saved in Quest.qdf "Project Details" section

        //------------------------- 
        private DateTime dtLastChanged { get; set; }
        private CardNumberCollection cnc { get; set; }       //CardNumbers

        private DataLocInfoCollection dlicLocs { get; set; } // DataLocationsInfoCollection

        private EntryCollection ec { get; set; }             //Entries

        private EntryListInfoCollection elicSelected { get; set; } //EntryListInfoSelected

        private EntryListInfoCollection elicFlagged { get; set; } // EntryListInfoFlagged

        private DataLocationTreatments dlt { get; set; } // DataLocationsTreatment

        private GlobalFlags gf { get; set; } //Switches

        private string sDataCodeOrder { get; set; }// DataCodeOrder

        private string sDataFullPath { get; set; }  //data path

        private string sDataFullPathAtStart { get; set; }//data path at start

        private string sFooter { get; set; }//Footer

        private string sJobName { get; set; } // JobName

        private string sJobTitle { get; set; } // AnalysisTitle

        private string sProjectDirectory { get; set; }// ProjectDirectory

        private string sProjectFullPath { get; set; } // full path setting for *.qdf must keep getter==FullPath

        private string sProjectName { get; set; } // ProjectName

        private string sProjectTitle { get; set; }// ProjectTitle

        private string sPRSQuestionnaires { get; set; } // PRSQuestionnaires

        private string sPRSReports { get; set; } // PRSReports

        private string sPRSTables { get; set; } // PRSTables

        private string sQuotaFullPath { get; set; } // quota path

        private string sTablesFullPath { get; set; } // base path

        private string sVersion { get; set; }// program version

        private string sRejectText { get; set; }// in general not used

        private bool hasChanged { get; set; } = false; //usually false and only turns to true when something has changed!

        private bool hasBeenLocked { get; set; } = false; //usually false and only turns to true when something has changed!

        private bool hasFailedToLock { get; set; } = false; //usually false and only turns to true when something has changed!

        private bool gridsConverted { get; set; } = false; //usually false and only turns to true when something has changed!

        private bool isClipboard { get; set; } = false; //usually false and only turns to true when something has changed!

        private WarningsToShow warningSupplemental { get; set; }// show warnings value set when project is loaded

        private WarningsToShow warningVerbatim { get; set; }// show warnings value set when project is loaded

        private int recordLength { get; set; }//RecordLength 4): Record length of Data.da_ records 

        private int locationJob { get; set; }  //LocationJob

        private int locationSerial { get; set; } //LocationSerial

        private int locationCard { get; set; } //LocationCard

        private int minimumToShow { get; set; } // MinimumToShow

        private int widthSerial { get; set; } // WidthSerial wdt-7

        private int widthCard { get; set; } // WidthCard

        private int digitsForCard { get; set; } // DigitsForCard

        private int entryNameMax { get; set; } // EntryNameMax

        //---------------------------------

        //Files details and settings

        //--------------------------------


        [XmlIgnore]
        public FormatInfo[] FiDefaults { get; set; } // Default data formats

        [XmlIgnore]
        public FormatInfo[] FiDefaultsForTables { get; set; } = null; // Default table data formats


        [XmlIgnore]
        public bool IsMakingReflect { get; set; } // true only while making reflect outputs - wdt-reflect-output-stream

        [XmlIgnore]
        public string StrGlobalFormats { get; set; } // wdt-5: StrGlobalFormat_ prefix to formats from Print or Tabs-Text

        [XmlIgnore]
        public string StrInpFileName { get; set; } // Using file name in *_Input file name

        public LayoutValuesBlock GlobalLayoutValues { get; set; }


        public InputFileOptions ifo { get; set; }
        public AnalysisFileOptions afo { get; set; }

        public FileTypeInUse ftiu { get; set; } // Global FTW for the project

        public EntryGroupCollection egc { get; set; }

        public InfoURL IurlUpload { get; set; }

        public List<long> ReservedSerials { get; set; } // Main project only for saving allocated serial numbers - wdt-1

        public SocketCATI SocketToUse { get; set; }

        public string strUserName { get; set; } // UserName Free format User name of project principal creator


        public string strStudyName { get; set; } // StudyName Free format Study Name of project principal creator

        public string strDiallerAddress { get; set; } // IP of PC - database wdt-8

        public string strDiallerPort { get; set; } // Port for socket operation

        public string strPipeName { get; set; } // Named pipe Name

        public string strPipeType { get; set; } // Named pipe .

        public string StrUploadURL { get; set; } // remote URL path


        public string StrUploadUser { get; set; } // Upload username


        public string StrUploadPassword { get; set; } // Upload password

        public string StrUploadFolder { get; set; } // Upload Remote folder

        public string StrDownloadURL { get; set; } // remote URL path


        public string StrDownloadUser { get; set; } // Download username


        public string StrDownloadPassword { get; set; } // Download password

        public string StrDownloadFolder { get; set; } // Download Remote folder

        public string StrExecuteFile { get; set; } // Program or batch file to start wdt-15

        public string[] StrDataFilesUsed { get; set; }


        public string StrProjectKey { get; set; } // Any key to be checked may be ID, email or phone number of tablet user

        public string StrPasswordKey { get; set; } // Encrypted password

        public string StrKeyIdentifier { get; set; } // Either "Email" or "Phone".
        public int columnCSVSerial { get; set; } // CSV column for serial numbers (wdt-col)





        //----------------------------------

        //   Remaining settings

        //--------------------------------- 

        //MakeMe field definitions - use in ClearAll()

        public int PDVersion { get; set; } // PDVersion - version for creating old QDFs

        public int SecondsWaitForPDS { get; set; } // SecondsWaitForPDS 10s is the previously fixed value - only used by Tablet

        public int HoursWaitForMeAPP { get; set; } = 0;  // wdt-12 used in FormAPPDebug

        // NOT USED - WILL ALWAYS BE ZERO - (wdt-9-3)

        public int ResponseAppStart { get; set; }            // Response code for App Start          ( 2) 

        public int ResponseAppEnd { get; set; }              // Response code for App End            ( 3)

        public int ResponseDeadStart { get; set; }           // Response code for Dead App Start     (99) 

        public int ResponseDeadEnd { get; set; }             // Response code for Dead App End       (98)

        public int MaxCharsIdentifiers { get; set; } // wdt-7 Maximum characters to allow when defining identifiers 1-10

        public bool NeedsDialler { get; set; } // NeedsDialler

        public bool UsesDownload { get; set; } = false; // UsesDownloadFTP Any further questionnaires to be downloaded?

        public bool UsesDownloadSFTP { get; set; } // UsesDownloadSFTP Any further questionnaires to be downloaded?

        public bool UsesUpload { get; set; } = false; // UsesUploadFTP Upload pqc etc to call center (just one client)

        public bool UsesUploadSFTP { get; set; } // UsesUploadSFTP Upload pqc etc to call center (just one client)

        public bool UsesExecute { get; set; } = false; // wdt-process Execute: (Apps only) Execute file defined in project details

        public bool NeedsCallEndInfo { get; set; } = false; //used in END "program line" to indicate termination when out of sample etc. wsa-3

        public bool NeedsPipe { get; set; } // The PC application needs to open a pipe to receive data

        public bool HasCSVData { get; set; } //wdt-Q Data recs have separator 

        public bool MarkerSep { get; set; } // Data recs are markers - wdt-Q

        public bool HasErrors { get; set; } // Project has errors

        public bool HasWarnings { get; set; } // Saved as PD 1322 - wdt-14

        public bool HasDuplicates { get; set; } // Saved as PD 1323 - wdt-14

        public bool UniText { get; set; } // Use Unicode text

        public bool OldStyleLabelsSTP { get; set; } // PD 1324 - wdt-15

        public bool PreferTextTables { get; set; } // PreferTextTables


        [XmlIgnore]
        public int GotoDest { get; set; }

        [XmlIgnore]
        public bool WarnedProjectErrors { get; set; } = false;// warned about errors in current project

        [XmlIgnore]
        public byte[] InputFileKey { get; set; } = null; // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] Key3 { get; set; } // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] Key4 { get; set; } // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] InputFileIV { get; set; }  // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] InputFileWhich { get; set; } // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] Key1 { get; set; } // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] Key2 { get; set; } // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] AnalysisFileKey { get; set; } = null; // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public byte[] AnalysisFileIV { get; set; } // key for managing stored images in zip archives (wdt-17)

        [XmlIgnore]
        public Dictionary<string, int> DictFormats { get; set; } // has to be set after project is known and has been opened correctly - wdt-Q

        [XmlIgnore]
        public FormatSetting[] TfBlockDefaults { get; set; } // holds all defaults for Tables initialised when project is loaded

        [XmlIgnore]
        public bool NoWarningExtended { get; set; } // stop general warning about one ResponseOne item being rejected that might not be comprehended

        //-----------------

        //temporary values

        //-----------------

        [XmlIgnore]
        public bool DataEntryOnly { get; set; } // MADE FALSE - No analysis - only data entry

        [XmlIgnore]
        public bool CLOnly { get; set; } // only CL and default tabs in use

        [XmlIgnore]
        public bool AnalysisOnly { get; set; } // No data entry

        [XmlIgnore]
        public bool ProjectIsReflect { get; set; }
        //---------------------

        //Events and delegates

        //---------------------

        //Selected or being placed on tree to update search box

        public delegate void EventHandlerHelpCall(object sender, EventArgsHelpCall e);
        public delegate void EventHandlerReloadRequested(object sender, System.EventArgs e);
        public event EventHandlerSelectedChanged EhSelectedChanged;

        //Request a reload on the data entry form

        public event EventHandlerReloadRequested EhReloadRequested;

        //Need help

        public event EventHandlerHelpCall EhHelpCall;

        //Completed entry

        public event EventHandlerInputCompletedEntry EhInputCompletedEntry;

        //Show text in status bar

        public event EventHandlerInputShowText EhInputShowText;

        //Show error in status bar

        public event EventHandlerInputShowError EhInputShowError;

        //Close data entry interview

        public event EventHandlerInputCloseInterview EhInputCloseInterview;

        //New value at entry

        public event EventHandlerInputNewValue EhInputNewValue;

        //entry at builder changed 

        public event EventHandlerEntryChanged EhEntryChanged;

        //-------------

        //Constructors

        //-------------

        //Constructs an empty new project details object not tied to a project
        public ProjectDetailsPortable()
        {
            ClearAll();
        }

        //Constructs an empty new project details object with the user name set
        public ProjectDetailsPortable(string strUserNameStart)
        {
            ClearAll();
            strUserName = strUserNameStart;
        }

        //-------------------

        //Cloning functions

        //-------------------

        //Makes a clone of global parts - used if one needs a copy after something else has cleared the object - made on OK click in FormProject
        public ProjectDetailsPortable CloneGlobal()
        {
            // MemberwiseClone shares every reference. The card list is copied and entries and
            // locations are replaced, but the group collection, key arrays and other collections
            // stay shared with the source.
            ProjectDetailsPortable pdClone = (ProjectDetailsPortable) this.MemberwiseClone();

            if (cnc != null)
                pdClone.cnc = cnc.Clone();

            // The clone starts with no entries or locations, so it carries only the global
            // settings.
            pdClone.ec = new EntryCollection(); //EntryCollection has no clone to clear questions and variables
            pdClone.dlicLocs = new DataLocInfoCollection();
            return pdClone;
        }

        //Makes a clone of everything needed to make a *_data.* files - hidden excluded etc.
        public ProjectDetailsPortable CloneForData(bool excludeHidden)
        {
            // The entries are cloned one by one. When ec is null, the clone keeps the original's
            // ec reference.
            ProjectDetailsPortable pdClone = (ProjectDetailsPortable) this.MemberwiseClone(); //clone everything

            if (cnc != null)
                pdClone.cnc = cnc.Clone(); //clone reference as changeable below

            //EntryCollection excluding any hidden ones
            if (ec != null)
            {
                pdClone.ec = new EntryCollection(); //EntryCollection has no clone!, so start by creating a new one
                foreach (Entry eWork in ec)
                {
                    // With excludeHidden false, every entry is copied; otherwise entries in a
                    // hidden group are left out.
                    if (!excludeHidden || !IsEntryHidden(eWork))
                    {   // store a copy of what should be seen
                        pdClone.ec.Add(eWork.Clone());
                    }
                }

                //Rebuild location info from the cloned entries
                if (dlicLocs != null)
                    pdClone.EntryLocsReplaceAll();
            }

            // Entry groups
            if (egc != null)
                pdClone.egc = egc.Clone(); //clone reference

            //Kill saved selections for other projects as needed
            pdClone.elicSelected = null;
            pdClone.elicFlagged = null;

            return pdClone;
        }

        // Clone for call centre setups
        public ProjectDetailsPortable CloneForExport()
        {
            ProjectDetailsPortable pdClone = (ProjectDetailsPortable) this.MemberwiseClone(); //clone everything

            // The export clone has no cards and no entries; callers must not use it for
            // data-location work.
            pdClone.cnc = null; //wdt-17: Not sent to call center for processing - is written by temporarilly by SaveFiles

            //EntryCollection
            pdClone.ec = null; //wdt-17: Not sent so as not to damage file on tablet

            //EntryGroupCollection
            if (egc != null)
                pdClone.egc = egc.Clone();

            //Kill saved selections for other projects as needed
            pdClone.elicSelected = null;
            pdClone.elicFlagged = null;

            return pdClone;
        }

        //--------

        //Methods

        //--------
        //Reset to default values at start or on Clear wdt-43


        public void ClearAll()
        {
            // Temporary values come first, so ClearAll also resets the input and analysis keys.
            SetTempValues();

            ftiu = FileTypeInUse.UnicodeQDF;

            PDVersion = 1;
            dtLastChanged = DateTime.UtcNow;

            cnc = null;
            dlt = DataLocationTreatments.Automatic;
            gf = GlobalFlags.QuestionNames | GlobalFlags.ClassicInput;
            elicSelected = null;

            elicFlagged = null;

            // Footer goes through its property, which turns null into null.
            sDataFullPath = Footer = sJobName = sJobTitle = sProjectDirectory = sProjectFullPath = sProjectName = sProjectTitle = null;
            sPRSQuestionnaires = sPRSReports = sPRSTables = null;

            sQuotaFullPath = sTablesFullPath = sRejectText = null;
            // All state flags are cleared before new detection starts.
            hasChanged = hasBeenLocked = hasFailedToLock = gridsConverted = isClipboard = false; //set to false before any detection
            locationJob = locationCard = minimumToShow = widthCard = 0;
            digitsForCard = 2;
            widthSerial = 9; // PWDT-5 Oct 2009
            locationSerial = 1; // wdt-f3
            recordLength = 9; // wdt-f3
            entryNameMax = 30;

            SecondsWaitForPDS = 90; // wdt-1 31-July-2012
            HoursWaitForMeAPP = 0; // wdt-12 used to define a wait period for getting data when retreiving *.apn or *.cc6
            MaxCharsIdentifiers = 1; // wdt-7 - Ranges 1-10 value 10 blank with TEvaluate 

            strStudyName = null;
            NeedsDialler = NeedsCallEndInfo = false;
            strDiallerAddress = strDiallerPort = null;
            NeedsPipe = HasCSVData = false;
            strPipeName = strPipeType = null;
            UniText = OldStyleLabelsSTP = PreferTextTables = MarkerSep = false;

            sVersion = EntryConstants.ProgramVersionFull; // wdt-4 
            sDataCodeOrder = EntryConstants.StrDataCodeOrderDefault;
            GlobalLayoutValues = new LayoutValuesBlock()
            {
                ValueQuestBefore = EntryConstants.ValueQuestBeforeDefault,
                ValueQuestCols = EntryConstants.ValueQuestColsDefault,
                ValueQuestGridWidth = EntryConstants.ValueQuestGridWidthDefault,
                ValueQuestLength = EntryConstants.ValueQuestLengthDefault,
                ValueQuestWidth = EntryConstants.ValueQuestWidthDefault,
                ValueTabsLength = EntryConstants.ValueTabsLengthDefault,
                ValueTabsWidth = EntryConstants.ValueTabsWidthDefault,
            };

            // wdt-b: 12-19 Nov 2012 Work on open and save files
            ec = new EntryCollection(); // Must be non-null for first save
            dlicLocs = new DataLocInfoCollection(); // to be allocated when Locations data is known
            ifo = new InputFileOptions(DataInputType.Paper);
            afo = new AnalysisFileOptions();
            ReservedSerials = null;
            IurlUpload = null;

            // Format defaults are built from this object, so the settings above must be set first.
            HandleFormats.MakeFormatInfoArray(this);


            // wdt-17 empty keys
            Key1 = new byte[16];
            Key2 = new byte[16];
            Key3 = new byte[16];
            Key4 = new byte[16];

            // Rebuilds the global locations from the defaults: serial at 1 with width 9. JobName
            // is null, so no job locations are added.
            EntryLocsGlobalChanged();
        }

        //Set temporary flags - only used when making queries
        public void SetTempValues()
        {
            NoWarningExtended = false;
            DataEntryOnly = false;
            AnalysisOnly = false;

            //Key material of input packages (InputGeneral.GetInputInfo, PackageHandling.ReadQPSMRinp)
            InputFileKey = new byte[] { 0x77, 0xC8, 0xED, 0xEE, 0xE5, 0x28, 0xB4, 0xC6, 0xC5, 0xF1, 0xF2, 0x3B, 0xFF, 0x25, 0x7F, 0x37,
                                        0x4B, 0x7F, 0x40, 0x68, 0xFE, 0x17, 0x08, 0xD2, 0x28, 0xE0, 0xD8, 0xB6, 0x6C, 0xCF, 0x96, 0xCC };

            InputFileIV = new byte[] { 0x69, 0xA3, 0x4A, 0x5F, 0x2A, 0xD4, 0x28, 0x75, 0xA7, 0x93, 0x2C, 0x4B, 0xF2, 0x7A, 0xFF, 0x41 };


            InputFileWhich = new byte[] { 7, 5, 19, 11, 26, 9 };

            AnalysisFileKey = new byte[32];

            AnalysisFileIV = new byte[16];
        }

        //Clear global flags - only used by MakeEntries
        public void ClearGlobalFlags()
        {
            gf = GlobalFlags.None;
        }

        //Replace values to be kept from global builder in current project builder
        public void GlobalReplace(ProjectDetailsPortable pdNewGlobal)
        {
            // The card collection is taken by reference, so both objects share it afterwards.
            cnc = pdNewGlobal.cnc;

            gf = pdNewGlobal.gf;
            dlt = pdNewGlobal.dlt;
            OldStyleLabelsSTP = pdNewGlobal.OldStyleLabelsSTP;
            PreferTextTables = pdNewGlobal.PreferTextTables;
            MarkerSep = pdNewGlobal.MarkerSep;
            MaxCharsIdentifiers = pdNewGlobal.MaxCharsIdentifiers;

            sDataCodeOrder = pdNewGlobal.sDataCodeOrder;
            sDataFullPath = pdNewGlobal.sDataFullPath;
            sFooter = pdNewGlobal.sFooter;

            sJobName = pdNewGlobal.sJobName;
            sJobTitle = pdNewGlobal.sJobTitle;
            sProjectDirectory = pdNewGlobal.sProjectDirectory;
            sProjectFullPath = pdNewGlobal.sProjectFullPath;
            sProjectName = pdNewGlobal.sProjectName;
            sProjectTitle = pdNewGlobal.sProjectTitle;
            sPRSQuestionnaires = pdNewGlobal.sPRSQuestionnaires;
            sPRSReports = pdNewGlobal.sPRSReports;
            sPRSTables = pdNewGlobal.sPRSTables;
            sQuotaFullPath = pdNewGlobal.sQuotaFullPath;
            sTablesFullPath = pdNewGlobal.sTablesFullPath;

            recordLength = pdNewGlobal.recordLength;
            locationJob = pdNewGlobal.locationJob;
            locationSerial = pdNewGlobal.locationSerial;
            locationCard = pdNewGlobal.locationCard;
            strStudyName = pdNewGlobal.strStudyName;
            minimumToShow = pdNewGlobal.minimumToShow;

            UsesDownload = pdNewGlobal.UsesDownload;
            UsesDownloadSFTP = pdNewGlobal.UsesDownloadSFTP;
            StrDownloadURL = pdNewGlobal.StrDownloadURL;
            StrDownloadUser = pdNewGlobal.StrDownloadUser;
            StrDownloadPassword = pdNewGlobal.StrDownloadPassword;
            StrDownloadFolder = pdNewGlobal.StrDownloadFolder;

            UsesUpload = pdNewGlobal.UsesUpload;
            UsesUploadSFTP = pdNewGlobal.UsesUploadSFTP;
            StrUploadURL = pdNewGlobal.StrUploadURL;
            StrUploadUser = pdNewGlobal.StrUploadUser;
            StrUploadPassword = pdNewGlobal.StrUploadPassword;
            StrUploadFolder = pdNewGlobal.StrUploadFolder;


            UsesExecute = pdNewGlobal.UsesExecute;
            StrExecuteFile = pdNewGlobal.StrExecuteFile;
            NeedsDialler = pdNewGlobal.NeedsDialler;
            SocketToUse = pdNewGlobal.SocketToUse;
            NeedsCallEndInfo = pdNewGlobal.NeedsCallEndInfo;
            strDiallerAddress = pdNewGlobal.strDiallerAddress;
            strDiallerPort = pdNewGlobal.strDiallerPort;

            SecondsWaitForPDS = pdNewGlobal.SecondsWaitForPDS;
            HoursWaitForMeAPP = pdNewGlobal.HoursWaitForMeAPP;

            ResponseAppStart = pdNewGlobal.ResponseAppStart;
            ResponseAppEnd = pdNewGlobal.ResponseAppEnd;
            ResponseDeadStart = pdNewGlobal.ResponseDeadStart;
            ResponseDeadEnd = pdNewGlobal.ResponseDeadEnd;

            NeedsPipe = pdNewGlobal.NeedsPipe;
            strPipeName = pdNewGlobal.strPipeName;
            strPipeType = pdNewGlobal.strPipeType;
            HasCSVData = pdNewGlobal.HasCSVData;

            // The layout values are copied field by field into this object's own block, so the two
            // blocks stay separate.
            GlobalLayoutValues.ValueQuestBefore = pdNewGlobal.GlobalLayoutValues.ValueQuestBefore;
            GlobalLayoutValues.ValueQuestCols = pdNewGlobal.GlobalLayoutValues.ValueQuestCols;
            GlobalLayoutValues.ValueQuestGridWidth = pdNewGlobal.GlobalLayoutValues.ValueQuestGridWidth;
            GlobalLayoutValues.ValueQuestLength = pdNewGlobal.GlobalLayoutValues.ValueQuestLength;
            GlobalLayoutValues.ValueQuestWidth = pdNewGlobal.GlobalLayoutValues.ValueQuestWidth;
            GlobalLayoutValues.ValueTabsLength = pdNewGlobal.GlobalLayoutValues.ValueTabsLength;
            GlobalLayoutValues.ValueTabsWidth = pdNewGlobal.GlobalLayoutValues.ValueTabsWidth;

            //wdt-1 Replacing need for a second one - copy as Global
            widthSerial = pdNewGlobal.widthSerial;
            widthCard = pdNewGlobal.widthCard;
            digitsForCard = pdNewGlobal.digitsForCard;

            entryNameMax = pdNewGlobal.entryNameMax;

                        
            ReservedSerials = null;
            // The reserved serials and upload info are copied, so they are not shared with the
            // source.
            if (pdNewGlobal.ReservedSerials != null)
                ReservedSerials = new List<long>(pdNewGlobal.ReservedSerials);
            

            IurlUpload = null;
            if (pdNewGlobal.IurlUpload != null)
                IurlUpload = pdNewGlobal.IurlUpload.Clone();
        }

        /// <summary>
        ///     Simple check for any entries at all - try to use weakest possible check as this is called a lot!
        /// </summary>
        /// <returns>Empty - true if no entries exist</returns>
        public bool IsProjectEmpty()
        {
            if (ec != null && ec.Count > 0)
            {
                return false;
            }

            return true;
        }

        //Checks for named project more easily
        public bool IsProjectNamed()
        {
            if (!String.IsNullOrEmpty(sProjectFullPath))
            {
                return true; // safest but lot happening
            }

            return false;
        }

        //--------------

        //Get and Set

        //--------------

        [XmlIgnore]
        public bool IsClipboard
        {
            get
            {
                return isClipboard;
            }

            set
            {
                isClipboard = value;
            }
        }

        [XmlIgnore]
        public DateTime DtLastChangedQDF
        {
            get
            {
                return dtLastChanged;
            }

            set
            {
                dtLastChanged = value;
            }
        }

        [XmlIgnore]
        public bool GridsConverted
        {
            get
            {
                return gridsConverted;
            }

            set
            {
                gridsConverted = value;
            }
        }

        [XmlIgnore]
        public string DataFullPath
        {
            get
            {
                return sDataFullPath;
            }

            set
            {
                // Null is kept as null; any other value is trimmed.
                if (value == null)
                {
                    sDataFullPath = null;
                    return;
                }

                sDataFullPath = value.Trim(); // Not null
            }
        }

        [XmlIgnore]
        public string DataFullPathAtStart
        {
            get
            {
                return sDataFullPathAtStart;
            }

            set
            {
                // Value must not be null, as Trim on null throws.
                sDataFullPathAtStart = value.Trim(); // Cannot be null
            }
        }

        [XmlIgnore]
        public string FullPath
        {
            get
            {
                return sProjectFullPath; // getter == variable
            }

            set
            {
                sProjectFullPath = value; // getter == variable
            }
        }

        [XmlIgnore]
        public string TablesFullPath
        {
            get
            {
                return sTablesFullPath;
            }

            set
            {
                sTablesFullPath = value;
            }
        }

        [XmlIgnore]
        public string QuotaFullPath
        {
            get
            {
                return sQuotaFullPath;
            }

            set
            {
                sQuotaFullPath = value;
            }
        }

        [XmlIgnore]
        public bool HasChanged
        {
            get
            {
                return hasChanged;
            }

            set
            {
                hasChanged = value;
            }
        }

        [XmlIgnore]
        public bool HasBeenLocked
        {
            get
            {
                return hasBeenLocked;
            }

            set
            {
                hasBeenLocked = value;
            }
        }

        [XmlIgnore]
        public bool HasFailedToLock
        {
            get
            {
                return hasFailedToLock;
            }

            set
            {
                hasFailedToLock = value;
            }
        }

        [XmlIgnore]
        public WarningsToShow WarningSupplemental
        {
            get
            {
                return warningSupplemental;
            }

            set
            {
                warningSupplemental = value;
            }
        }

        public WarningsToShow WarningVerbatim
        {
            get
            {
                return warningVerbatim;
            }

            set
            {
                warningVerbatim = value;
            }
        }


        [XmlIgnore]
        public DataLocInfoCollection DataLocs
        {
            get
            {
                return dlicLocs;
            }
            //No need for set - same object
        }

        [XmlIgnore]
        public EntryListInfoCollection EntryListInfoSelected
        {
            get
            {
                return elicSelected;
            }

            set
            {
                elicSelected = value;
            }
        }

        [XmlIgnore]
        public EntryListInfoCollection EntryListInfoFlagged
        {
            get
            {
                return elicFlagged;
            }

            set
            {
                elicFlagged = value;
            }
        }


        [XmlIgnore]
        public bool BinaryDataFormat
        {
            get
            {
                return (gf & GlobalFlags.BinaryDataFormat) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.BinaryDataFormat;
                }
                else
                {
                    gf = gf & ~GlobalFlags.BinaryDataFormat;
                }
            }
        }

        [XmlIgnore]
        public bool CardDataFormat
        {
            get
            {
                return (gf & GlobalFlags.CardDataFormat) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.CardDataFormat;
                }
                else
                {
                    gf = gf & ~GlobalFlags.CardDataFormat;
                }
            }
        }

        [XmlIgnore]
        public bool LocationsInInput
        {
            get
            {
                return (gf & GlobalFlags.LocationsInInput) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.LocationsInInput;
                }
                else
                {
                    gf = gf & ~GlobalFlags.LocationsInInput;
                }
            }
        }

        [XmlIgnore]
        public bool RejectUnallocated
        {
            get
            {
                return (gf & GlobalFlags.RejectUnallocated) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.RejectUnallocated;
                }
                else
                {
                    gf = gf & ~GlobalFlags.RejectUnallocated;
                }
            }
        }

        [XmlIgnore]
        public bool UseAllDigits
        {
            get
            {
                return (gf & GlobalFlags.UseAllDigits) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.UseAllDigits;
                }
                else
                {
                    gf = gf & ~GlobalFlags.UseAllDigits;
                }
            }
        }

        [XmlIgnore]
        public bool MeansAsQuestion
        {
            get
            {
                return (gf & GlobalFlags.MeansAsQuestion) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.MeansAsQuestion;
                }
                else
                {
                    gf = gf & ~GlobalFlags.MeansAsQuestion;
                }
            }
        }

        [XmlIgnore]
        public bool QuestionNames
        {
            get
            {
                return (gf & GlobalFlags.QuestionNames) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.QuestionNames;
                }
                else
                {
                    gf = gf & ~GlobalFlags.QuestionNames;
                }
            }
        }

        [XmlIgnore]
        public bool AllowEmptyTexts
        {
            get
            {
                return (gf & GlobalFlags.AllowEmptyTexts) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.AllowEmptyTexts;
                }
                else
                {
                    gf = gf & ~GlobalFlags.AllowEmptyTexts;
                }
            }
        }

        [XmlIgnore]
        public bool IgnoreCarryForward
        {
            get
            {
                return (gf & GlobalFlags.IgnoreCarryForward) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.IgnoreCarryForward;
                }
                else
                {
                    gf = gf & ~GlobalFlags.IgnoreCarryForward;
                }
            }
        }

        [XmlIgnore]
        public bool IgnoreAmbiguous
        {
            get
            {
                return (gf & GlobalFlags.IgnoreAmbiguous) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.IgnoreAmbiguous;
                }
                else
                {
                    gf = gf & ~GlobalFlags.IgnoreAmbiguous;
                }
            }
        }

        [XmlIgnore]
        public bool BlankAsZero
        {
            get
            {
                return (gf & GlobalFlags.BlankAsZero) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.BlankAsZero;
                }
                else
                {
                    gf = gf & ~GlobalFlags.BlankAsZero;
                }
            }
        }

        [XmlIgnore]
        public bool StartAsZero
        {
            get
            {
                return (gf & GlobalFlags.StartAsZero) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.StartAsZero;
                }
                else
                {
                    gf = gf & ~GlobalFlags.StartAsZero;
                }
            }
        }

        [XmlIgnore]
        public bool FarEast
        {
            get
            {
                return (gf & GlobalFlags.FarEast) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.FarEast;
                }
                else
                {
                    gf = gf & ~GlobalFlags.FarEast;
                }
            }
        }

        [XmlIgnore]
        public bool NamesUpper
        {
            get
            {
                return (gf & GlobalFlags.NamesUpper) != 0;

            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.NamesUpper;
                }
                else
                {
                    gf = gf & ~GlobalFlags.NamesUpper;
                }
            }
        }

        [XmlIgnore]
        public bool NoExportUnallocated
        {
            get
            {
                return (gf & GlobalFlags.NoExportUnallocated) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.NoExportUnallocated;
                }
                else
                {
                    gf = gf & ~GlobalFlags.NoExportUnallocated;
                }
            }
        }

        [XmlIgnore]
        public bool NoExportEmpty
        {
            get
            {
                return (gf & GlobalFlags.NoExportEmpty) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.NoExportEmpty;
                }
                else
                {
                    gf = gf & ~GlobalFlags.NoExportEmpty;
                }
            }
        }

        [XmlIgnore]
        public bool NoScanBeforeSave
        {
            get
            {
                return (gf & GlobalFlags.NoScanBeforeSave) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.NoScanBeforeSave;
                }
                else
                {
                    gf = gf & ~GlobalFlags.NoScanBeforeSave;
                }
            }
        }

        [XmlIgnore]
        public bool IndividualForNew
        {
            get
            {
                return (gf & GlobalFlags.IndividualForNew) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.IndividualForNew;
                }
                else
                {
                    gf = gf & ~GlobalFlags.IndividualForNew;
                }
            }
        }

        [XmlIgnore]
        public bool ZeroFillResponses
        {
            get
            {
                return (gf & GlobalFlags.ZeroFillResponses) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.ZeroFillResponses;
                }
                else
                {
                    gf = gf & ~GlobalFlags.ZeroFillResponses;
                }
            }
        }

        [XmlIgnore]
        public bool ClassicInput
        {
            get
            {
                return (gf & GlobalFlags.ClassicInput) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.ClassicInput;
                }
                else
                {
                    gf = gf & ~GlobalFlags.ClassicInput;
                }
            }
        }

        [XmlIgnore]
        public bool MultiFixedResponses
        {
            get
            {
                return (gf & GlobalFlags.MultiFixedResponses) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.MultiFixedResponses;
                }
                else
                {
                    gf = gf & ~GlobalFlags.MultiFixedResponses;
                }
            }
        }

        [XmlIgnore]
        public bool PasteAsMulti
        {
            get
            {
                return (gf & GlobalFlags.PasteAsMulti) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.PasteAsMulti;
                }
                else
                {
                    gf = gf & ~GlobalFlags.PasteAsMulti;
                }
            }
        }

        [XmlIgnore]
        public bool PhoneNumbersHide
        {
            get
            {
                return (gf & GlobalFlags.PhoneNumbersHide) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.PhoneNumbersHide;
                }
                else
                {
                    gf = gf & ~GlobalFlags.PhoneNumbersHide;
                }
            }
        }

        [XmlIgnore]
        public bool HideButtonNotTried
        {
            get
            {
                return (gf & GlobalFlags.HideButtonNotTried) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.HideButtonNotTried;
                }
                else
                {
                    gf = gf & ~GlobalFlags.HideButtonNotTried;
                }
            }
        }

        [XmlIgnore]
        public bool BackupEveryRecord
        {
            get
            {
                return (gf & GlobalFlags.BackupEveryRecord) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.BackupEveryRecord;
                }
                else
                {
                    gf = gf & ~GlobalFlags.BackupEveryRecord;
                }
            }
        }

        [XmlIgnore]
        public bool HideButtonAddSerial
        {
            get
            {
                return (gf & GlobalFlags.HideButtonAddSerial) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.HideButtonAddSerial;
                }
                else
                {
                    gf = gf & ~GlobalFlags.HideButtonAddSerial;
                }
            }
        }

        [XmlIgnore]
        public bool HideButtonPDS
        {
            get
            {
                return (gf & GlobalFlags.HideButtonPDS) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.HideButtonPDS;
                }
                else
                {
                    gf = gf & ~GlobalFlags.HideButtonPDS;
                }
            }
        }

        [XmlIgnore]
        public bool HideButtonSample
        {
            get
            {
                return (gf & GlobalFlags.HideButtonSample) != 0;
            }

            set
            {
                if (value)
                {
                    gf = gf | GlobalFlags.HideButtonSample;
                }
                else
                {
                    gf = gf & ~GlobalFlags.HideButtonSample;
                }
            }
        }

        public string ProjectName
        {
            get
            {
                return sProjectName;
            }

            set
            {
                // Blank becomes null and other values are trimmed, so an empty name never reaches
                // the location code.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sProjectName = value.Trim();
                }
                else
                {
                    sProjectName = null;
                }
            }
        }

        public string ProjectTitle
        {
            get
            {
                return sProjectTitle;
            }

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sProjectTitle = value.Trim();
                }
                else
                {
                    sProjectTitle = null; // No title if blank
                }
            }
        }

        public string JobName
        {
            get
            {
                return sJobName;
            }

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sJobName = value.Trim();
                }
                else
                {
                    sJobName = null; // No name if blank
                }
            }
        }

        public string RejectText
        {
            get
            {
                return sRejectText;
            }

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sRejectText = value.Trim();
                }
                else
                {
                    sRejectText = null; // No text if blank
                }
            }


        }

        public string AnalysisTitle  // was JobTitle
        {
            get { return sJobTitle; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sJobTitle = value.Trim();
                }
                else
                {
                    sJobTitle = null; // No title if blank
                }
            }
        }

        //No textual test here
        public string ProjectDirectory
        {
            get
            {
                return sProjectDirectory;
            }

            set
            {
                sProjectDirectory = value;
            }
        }

        public DataLocationTreatments DataLocationTreatment
        {
            get
            {
                return dlt;
            }

            set
            {
                dlt = value;
            }
        }

        public GlobalFlags Switches
        {
            get
            {
                return gf;
            }

            set
            {
                gf = value;
            }
        }

        public int RecordLength
        {
            get
            {
                return recordLength;
            }

            set
            {
                // Negative values are clamped to 0, and 0 means unused.
                if (value >= 0)
                {
                    recordLength = value;
                }
                else
                {
                    recordLength = 0;
                }
            }
        }

        public int LocationJob
        {
            get
            {
                return locationJob;
            }

            set
            {
                if (value >= 0)
                {
                    locationJob = value;
                }
                else
                {
                    locationJob = 0;
                }
            }
        }

        public int LocationSerial
        {
            get
            {
                return locationSerial;
            }

            set
            {
                if (value >= 0)
                {
                    locationSerial = value;
                }
                else
                {
                    locationSerial = 0;
                }
            }
        }

        public int WidthSerial // wdt-1
        {
            get
            {
                return widthSerial;
            }

            set
            {
                if (value >= 0)
                {
                    widthSerial = value;
                }
                else
                {
                    widthSerial = 0;
                }
            }
        }

        public int LocationJobEnd
        {
            get
            {
                if (locationJob > 0 && !string.IsNullOrEmpty(sJobName))
                {   // WDT_Comp
                    // The last job column is the start plus the name length minus 1, e.g. start 1
                    // with "AB" ends at 2. Without a start or a name the end is 0.
                    return locationJob + sJobName.Length - 1;
                }

                return 0;
            }
        }

        public int LocationSerialEnd
        {
            get
            {
                if (locationSerial > 0 && widthSerial > 0)
                {
                    // For start 1 and width 9, the serial ends at column 9.
                    return locationSerial + widthSerial - 1;
                }

                return 0; // No Serial length or start
            }
        }

        public int LocationCard
        {
            get
            {
                return locationCard;
            }

            set
            {
                if (value >= 0)
                {
                    locationCard = value;
                }
                else
                {
                    locationCard = 0;
                }
            }
        }

        public int WidthCard
        {
            get
            {
                return widthCard;
            }

            set
            {
                if (value >= 0)
                {
                    widthCard = value;
                }
                else
                {
                    widthCard = 0;
                }
            }
        }

        public int DigitsForCard
        {
            get
            {
                return digitsForCard;
            }

            set
            {
                // Only 2 and 3 are allowed; any other value becomes 2.
                if (value == 3)
                {
                    digitsForCard = 3;
                }
                else
                {
                    digitsForCard = 2; // default 
                }
            }
        }

        public int DigitsForCardDivisor
        {
            get
            {
                // Three digits give a divisor of 1000, two give 100. A location is card times
                // divisor plus column, so 1000 allows columns up to 999.
                if (digitsForCard == 3)
                {
                    return 1000;
                }

                return 100; // default
            }
        }

        public int LocationCardEnd
        {
            get
            {
                if (locationCard > 0 && widthCard > 0)
                {
                    return locationCard + widthCard - 1;
                }

                return 0; // No Card length or start
            }
        }

        //No textual test here
        public int MinimumToShow
        {
            get
            {
                return minimumToShow;
            }

            set
            {
                minimumToShow = value;
            }
        }

        //No test here - in case allocated later 
        public int EntryNameMax
        {
            get
            {
                return entryNameMax;
            }

            set
            {
                entryNameMax = value;
            }
        }

        /// <summary>
        ///     Check for DataCodeOrder using global definition as a last resort
        /// </summary>
        public string DataCodeOrder
        {
            get
            {
                return sDataCodeOrder;
            }

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sDataCodeOrder = value.Trim();
                }
                else
                {
                    // Blank input falls back to the default code order rather than null, so
                    // DataCodeOrder.Length is always usable.
                    sDataCodeOrder = EntryConstants.StrDataCodeOrderDefault;
                }
            }
        }

        public string ProgramVersion // wdt-4 Version number of SDC
        {
            get
            {
                return sVersion;
            }

            set
            {
                sVersion = value;
            }
        }

        /// <summary>
        ///     Footer text - trimmed, or null if blank
        /// </summary>
        public string Footer
        {
            get
            {
                return sFooter;
            }

            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    sFooter = value.Trim();
                }
                else
                {
                    sFooter = null;
                }
            }
        }

        public string PRSQuestionnaires
        {
            get
            {
                return sPRSQuestionnaires;
            }

            set
            {
                sPRSQuestionnaires = value;
            }
        }

        public string PRSReports
        {
            get
            {
                return sPRSReports;
            }

            set
            {
                sPRSReports = value;
            }
        }

        public string PRSTables
        {
            get
            {
                return sPRSTables;
            }

            set
            {
                sPRSTables = value;
            }
        }

        public CardNumberCollection CardNumberCollection
        {
            get
            {
                return cnc;
            }
            set
            {
                cnc = value;
            }
        }

        public EntryCollection Entries
        {
            get
            {
                return ec;
            }

            set
            {
                ec = value;
            }
        }

        /// <summary>
        ///     Make serial entry from project details
        /// </summary>
        /// <returns>
        ///     Serial number entry
        /// </returns>
        public VariableEntry MakeSerialEntry()
        {
            VariableEntry eSerial = new VariableEntry
            {
                Name = EntryConstants.SerialName,
                AnswerType = AnswerType.Integer,
                Text = AllTexts.INF_Serial_Number,
                DataWidth = widthSerial
            };

            return eSerial;
        }

        // thc-4

        /// <summary>
        ///     New unique name for copy
        /// </summary>
        /// <param name="OldName">
        ///     Name being copied
        /// </param>
        /// <returns>
        ///     New unique name
        /// </returns>
        public string NewNameForCopy(string OldName)
        {
            if (OldName == null)
            {
                return "";
            }

            string strBase; // string without trailing Numbers or letters
            int n;
            int m;

            //remove spaces at ends
            strBase = OldName.Trim();
            n = strBase.Length; //base character length

            //shouldn't happen
            if (n < 0)
            {
                return "";
            }

            //first see if simple Name_Copy available
            string sWork = strBase; //no padding needed

            // The trimmed name is returned unchanged when it is free, so a copy only gets a new
            // name when the name is taken.
            if (!Entries.IsNameUsed(sWork))
            {
                return sWork;
            }

            try
            {
                //See if Character Name - no trailing numbers are special - just one character
                if (char.IsDigit(strBase[n - 1]))
                {
                    //point past last character
                    m = n;

                    //find first character of number at end
                    while (char.IsDigit(strBase[m - 1]))
                    {
                        //exit if no more to check
                        if (m-- <= 0)
                        {
                            break;
                        }
                    }

                    //convert to an integer and move to next one - bump it up
                    int k = Convert.ToInt32(strBase.Substring(m, n - m)) + 1;

                    //make string for name
                    sWork = strBase.Substring(0, m) + k;
                }
                else if (char.IsLetter(strBase[n - 1]))
                {
                    char ch = strBase[n - 1]; // last character of original name - may be up case

                    // A trailing letter moves to the next letter, so "QA" gives "QB". After 'Z' or
                    // 'z' the next character is not a letter, so "A" or "a" is appended instead,
                    // e.g. "QZ" gives "QZA".
                    ++ch; // next character

                    if (char.IsLetter(ch)) // next is a letter
                    {
                        sWork = strBase.Substring(0, n - 1) + ch; //new Name A becomes B or ZA BECOMES ZB but begins to get complicated byond ZZ  

                    }
                    else if (char.IsLower(strBase[n - 1]))
                    {
                        sWork = strBase + "a"; //lower case
                    }
                    else if (char.IsUpper(strBase[n - 1]))
                    {
                        sWork = strBase + "A"; // upper case
                    }
                }
            }
            catch
            {
                //not expecting anything to go wrong!?
            }

            //exit now if ready
            if (!Entries.IsNameUsed(sWork))
            {
                return sWork;
            }

            //try starting with second version - simple but worked fine
            m = 2;
            // Tries base_2, base_3 and so on until one is free. This ends because the collection
            // is finite.
            do
            {
                string sWorkTemp = strBase + "_" + m;

                if (!Entries.IsNameUsed(sWorkTemp))
                {
                    sWork = sWorkTemp;
                    break;
                }

                m++;
            } while (true);

            return sWork;
        }

        /// <summary>
        ///     Adds a new entry to the entries already in current project - maintains data locations etc.
        /// </summary>
        /// <param name="eNew">
        ///     Entry to add
        /// </param>
        /// <returns>
        ///     Index added at base 0
        /// </returns>
        public int AddEntry(Entry eNew, bool JustAdd)
        {
            //Check for initial caps
            if (this.NamesUpper && !string.IsNullOrEmpty(eNew.Name))
                eNew.Name = eNew.Name.ToUpper();

            //Add entry
            ec.Add(eNew);

            //Add to dictionary
            ec.AddToDict(eNew, ec.Count);

            //Add to Data locations 
            EntryLocsAdd(eNew, JustAdd);

            // Returns the 0-based index, while the dictionary above was given Count, the 1-based
            // position.
            return ec.Count - 1;
        }

        /// <summary>
        ///     Inserts a new entry into the entries already in current project - maintains data locations etc.
        /// </summary>
        /// <param name="index">
        ///     Index at which to insert (Base 0)
        /// </param>
        /// <param name="eNew">
        ///     Entry to insert
        /// </param>
        public void InsertEntry(int index, Entry eNew)
        {
            if (this.NamesUpper && !string.IsNullOrEmpty(eNew.Name))
                eNew.Name = eNew.Name.ToUpper();


            ec.Insert(index, eNew);
            // Insert does not add to the name dictionary, unlike AddEntry.
            EntryLocsAdd(eNew, false); //Insert is always individual add
        }

        /// <summary>
        ///     Remove entry at index base 1
        /// </summary>
        /// <param name="indexBase1">
        ///     Between One and Count - not checked
        /// </param>
        public void RemoveEntryBase1(int indexBase1)
        {
            // Locations are removed while the entry is still in the collection, before RemoveAt.
            EntryLocsRemove(ec[indexBase1 - 1]);
            ec.RemoveAt(indexBase1 - 1);
        }

        /// <summary>
        ///     Reset data location in lists for entry - used following details change wdt-51
        /// </summary>
        /// <param name="entryChanged">
        ///     Entry changed
        /// </param>
        public void EntryLocsReset(Entry entryChanged, int lastKnownBase1)
        {   //Remove from and insert to data locations - use last known base1 location if still there

            // The entry's own locations are found by reference, not by position, so removing them
            // does not need the index to be correct.
            int iBase1 = EntryFindEntryBase1(entryChanged, lastKnownBase1);

            if (iBase1 > 0)
            {
                EntryLocsRemove(ec[iBase1 - 1]);
                EntryLocsAdd(entryChanged, false);
            }
        }


        //-------------------------
        //
        //Project access functions
        //
        //------------------------

        //Send an event after a sender change the selection in a control
        public void SelectedChangedPostEvent()
        {
            EhSelectedChanged?.Invoke(this, new EventArgs());
        }

        //Send an event to the sender to request a reload - usually because something else will have trashed it! - must set variable ANY TIME
        public void ReloadRequestedPostEvent()
        {
            EhReloadRequested?.Invoke(this, new EventArgs());
        }


        public void ProjectChangedPostEvent(bool markAsChanged, object whoChanged)
        {
            // Change events always fire, but the changed flag is only set when asked.
            if (markAsChanged)
                hasChanged = true;

            EhEntryChanged?.Invoke(whoChanged, new EventArgsEntryChanged());
        }


        //Send and event passing the details of an entry that has changed so that others may be notified that something has changed!
        public void EntryChangedPostEvent(object whoChanged, Entry entryChanged)
        {
            hasChanged = true;

            EhEntryChanged?.Invoke(whoChanged, new EventArgsEntryChanged(entryChanged));
        }



        // Send an event to help
        public void DoHelpCall(string strTopic)
        {
            EhHelpCall?.Invoke(this, new EventArgsHelpCall(strTopic));

        }

        // Send an input event to data entry form
        public void DoInputCompletedEntry(Object sender, EventArgsComplete eac)
        {
            EhInputCompletedEntry?.Invoke(sender, eac);
        }

        // Send an input event to data entry form
        public void DoInputShowText(Object sender, EventArgsString eas)
        {
            EhInputShowText?.Invoke(sender, eas);
        }

        // Send an input event to data entry form
        public void DoInputShowError(Object sender, EventArgsString eas)
        {
            EhInputShowError?.Invoke(sender, eas);
        }

        // Send an input event to data entry form
        public void DoInputCloseInterview(Object sender, EventArgsInt eai)
        {
            EhInputCloseInterview?.Invoke(sender, eai);
        }

        public void DoInputNewValue(Object sender, EventArgsInt eai)
        {
            EhInputNewValue?.Invoke(sender, eai);
        }



        /// <summary>
        ///     Find the entry or name or 0 if not known
        /// </summary>
        /// <param name="entry">
        ///     Entry or null
        /// </param>
        /// <param name="lastKnownBase1">
        ///     Base 1 of entry if known or 0 (if known and not same as base 1 calculated)
        /// </param>
        /// <returns>
        ///     0 or base1 location of name or entry
        /// </returns>
        public int EntryFindEntryOrNameBase1(Entry entry, int lastKnownBase1)
        {
            if (entry == null)
            {
                return 0;
            }

            int iBase1;

            //First try for last known
            iBase1 = EntryFindEntryBase1(entry, lastKnownBase1);

            if (iBase1 <= 0)
            {
                //try name
                iBase1 = EntryFindEntryBase1(entry.Name, lastKnownBase1);
            }

            return iBase1;
        }
        /// <summary>
        ///     Find Entry by string Looking at Dictionary
        /// </summary>
        /// <param name="nameToFind"></param>
        /// <returns></returns>
        public Entry FindEntry(string nameToFind)
        {


            if (string.IsNullOrWhiteSpace(nameToFind))
            {
                return null;
            }
            int iBase1 = EntryFindEntryBase1(nameToFind, 0);
            if (iBase1 > 0)
                return ec[iBase1 - 1];

            return null;
        }
        /// <summary>
        ///     Find Entry by name using purely the dictionary
        /// </summary>
        /// <param name="nameToFind">
        ///     Entry or null
        /// </param>
        /// <returns>
        ///     Base1 location of entry in collection or zero if not found
        /// </returns>
        public int EntryFindEntryBase1(String nameToFind)
        {
            return EntryFindEntryBase1(nameToFind, 0); // for single use
        }
        /// <summary>
        ///     Find Entry by entry
        /// </summary>
        /// <param name="entry">
        ///     Entry or null
        /// </param>
        /// <returns>
        ///     Base1 location of entry in collection or zero if not found
        /// </returns>
        public int EntryFindEntryBase1(Entry entry)
        {
            return EntryFindEntryBase1(entry, 0); //for single use
        }


        /// <summary>
        ///     Find Entry by string Looking at Dictionary first then using last known location if wrong or bumping in from previous or next entries
        /// </summary>
        /// <param name="nameToFind">
        ///     Entry or null
        /// </param>
        /// <param name="lastKnownBase1">
        ///     Base 1 last seen but now uncertain
        /// </param>
        /// <returns>
        ///     Base1 location of entry in collection or zero if not found
        /// </returns>
        public int EntryFindEntryBase1(String nameToFind, int lastKnownBase1)
        {
            if (ec != null)
            {
                return ec.EntryFindEntryBase1(nameToFind, lastKnownBase1);
            }

            return 0;
        }


        /// <summary>
        ///     Find Entry by entry using last known location first then searching the collection
        /// </summary>
        /// <param name="entry">
        ///     Entry or null
        /// </param>
        /// <param name="lastKnownBase1">
        ///     Base 1 last seen but now uncertain
        /// </param>
        /// <returns>
        ///     Base1 location of entry in collection or zero if not found
        /// </returns>
        public int EntryFindEntryBase1(Entry entry, int lastKnownBase1)
        {
            if (entry == null)
            {
                return 0;
            }

            if (lastKnownBase1 > 0)
            {
                // The last-known shortcut only checks positions below Count. A last-known value
                // equal to Count falls through to the full IndexOf search, which still finds it.
                if (lastKnownBase1 < ec.Count)
                {
                    Entry entryBase1 = ec[lastKnownBase1 - 1];

                    if (entryBase1 == entry)
                    {
                        return lastKnownBase1;
                    }
                }
            }

            // IndexOf gives -1 when the entry is missing, so the result is 0 meaning not found.
            return ec.IndexOf(entry) + 1;
        }

        /// <summary>
        ///     Simple read-through of EntryCollection - gathers info on all entries
        /// </summary>
        /// <param name="elicSelected">
        ///     All selected and base1 locations
        /// </param>
        /// <returns>
        ///     Count of items not index of last item as now base 1 not base 0
        /// </returns>
        public int GetEntryListInfoAll(out EntryListInfoCollection elicSelected)
        {
            // A failure partway through returns the count gathered so far.
            elicSelected = new EntryListInfoCollection();

            try
            {
                for (int i = 0; i < ec.Count; i++)
                {
                    elicSelected.AddKnownBase1(i + 1, ec[i]);
                }
            }
            catch
            {
                //Something is wrong if we are stopped here!
            }

            return elicSelected.Count;
        }

        public override string ToString()
        {
            if (sProjectFullPath == null)
            {
                return AllTexts.INF_Path_Unknown;
            }
            else
            {
                return sProjectFullPath;
            }
        }

        //----------------------

        //Data location methods

        //----------------------

        //Create a DataLocationInfoCollection from all current entries
        public void EntryLocsReplaceAll()
        {
            dlicLocs = new DataLocInfoCollection();

            //Add global stuff
            EntryLocsGlobalChanged();

            //add all entries
            if (ec != null)
            {
                foreach (Entry eAdd in ec)
                {
                    EntryLocsAdd(eAdd, true);
                }
            }
        }

        //Add a new entry to an existing EntryLocsCollection
        private void EntryLocsAdd(Entry entryIn, bool JustAdd)
        {
            try
            {
                // The location list is created on first use, so entries can be added before any
                // allocation.
                if (dlicLocs == null)
                {
                    dlicLocs = new DataLocInfoCollection();
                }

                int iLocation = 0;

                switch (entryIn.EntryType)
                {
                    case EntryTypes.Filter:
                        FilterEntry feWork = (FilterEntry)entryIn;
                        if (feWork.StoreInData)
                        {
                            iLocation = entryIn.DataLocation;

                            if (iLocation > 0)
                            {
                                DataLocInfo dlNew = new DataLocInfo(entryIn, entryIn.AnswerType, iLocation);

                                dlicLocs.Add(dlNew); // wdt-n
                                // JustAdd skips DataLocsChanged so that bulk callers can add many
                                // entries and refresh once at the end.
                                if (JustAdd)
                                    break;
                                dlicLocs.DataLocsChanged();
                            }
                        }
                        break;

                    case EntryTypes.Question:
                        QuestionEntry qeWork = (QuestionEntry)entryIn;
                        switch (qeWork.AnswerType)
                        {
                            case AnswerType.Integer:
                            case AnswerType.Character:
                            case AnswerType.Float:
                            case AnswerType.Date:
                            case AnswerType.Time:
                                iLocation = qeWork.DataLocation;

                                if (iLocation > 0)
                                {
                                    // One location item is added per column of DataWidth, starting
                                    // at DataLocation.
                                    for (int i = 0; i < qeWork.DataWidth; i++)
                                    {
                                        DataLocInfo dlNew = new DataLocInfo(qeWork, qeWork.AnswerType, iLocation++);

                                        dlicLocs.Add(dlNew);
                                    }

                                    if (JustAdd)
                                        break;
                                    dlicLocs.DataLocsChanged();
                                }

                                break;

                            case AnswerType.Multi:
                            case AnswerType.Single:
                                // With individual locations, each response that needs a location
                                // gets its own item holding the location and data code.
                                if (qeWork.IndividualLocations) // wdt-46 wdt-3 Feb 2009 Report before indivs or no indivs?
                                {
                                    //Uses ResponseList which may or may not be defined
                                    if (qeWork.ResponseList != null)
                                    {
                                        int iPos = 0;

                                        foreach (QuestionResponse rWork in qeWork.ResponseList)//wdt-2 
                                        {
                                            if (rWork.NeedsDataLocation)//wdt-2 
                                            {
                                                // A response without a data code gets code 1, so
                                                // every stored item has a valid code.
                                                if (rWork.DataCodeAsIntBase1(DataCodeOrder) < 1)
                                                {
                                                    rWork.SetDataCodeAsIntBase1(DataCodeOrder, 1); //default value if none set   
                                                }

                                                DataLocInfo dlNew = new DataLocInfo(qeWork, qeWork.AnswerType,
                                                                                    ++iPos,
                                                                                    rWork.DataLocationGet(qeWork.DataLocation),
                                                                                    rWork.DataCodeAsIntBase1(DataCodeOrder),
                                                                                    rWork.DataCodeAsCharUser);
                                                dlicLocs.Add(dlNew);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    iLocation = qeWork.DataLocation;
                                    if (iLocation > 0)
                                    {
                                        int i = 1;
                                        if (qeWork.AnswerType == AnswerType.Multi)
                                        {
                                            // Non-individual Multi takes DataWidth columns for
                                            // each repeat, e.g. width 2 with 3 repeats uses 6
                                            // columns. Single always takes one block.
                                            i = qeWork.DataRepeats;
                                        }

                                        for (int j = 0; j < i; j++)
                                        {
                                            for (int k = 0; k < qeWork.DataWidth; k++)
                                            {
                                                DataLocInfo dlNew = new DataLocInfo(qeWork, qeWork.AnswerType, iLocation++);
                                                dlicLocs.Add(dlNew);
                                            }
                                        }
                                    }
                                }

                                if (JustAdd)
                                    break;
                                dlicLocs.DataLocsChanged();
                                break;
                        }
                        break;

                    case EntryTypes.Variable:
                        VariableEntry veWork = (VariableEntry)entryIn;
                        if (veWork.StoreInData)
                        {
                            switch (veWork.AnswerType)
                            {
                                case AnswerType.Integer:
                                case AnswerType.Float:
                                    iLocation = veWork.DataLocation;

                                    if (iLocation > 0)
                                    {
                                        for (int i = 0; i < veWork.DataWidth; i++)
                                        {
                                            DataLocInfo dlNew = new DataLocInfo(veWork, veWork.AnswerType, iLocation++);

                                            dlicLocs.Add(dlNew);
                                        }

                                        if (JustAdd)
                                            break;
                                        dlicLocs.DataLocsChanged();
                                    }

                                    break;
                                case AnswerType.Multi:
                                case AnswerType.Single:
                                    iLocation = veWork.DataLocation;

                                    if (iLocation > 0)
                                    {
                                        int i = 1;
                                        if (veWork.AnswerType == AnswerType.Multi) // wdt-39
                                        {
                                            i = veWork.DataRepeats;
                                        }

                                        for (int j = 0; j < i; j++)
                                        {
                                            for (int k = 0; k < veWork.DataWidth; k++)
                                            {
                                                DataLocInfo dlNew = new DataLocInfo(veWork, veWork.AnswerType, iLocation++);

                                                dlicLocs.Add(dlNew);
                                            }
                                        }
                                    }

                                    if (JustAdd)
                                        break;

                                    dlicLocs.DataLocsChanged();
                                    break;
                            }
                        }
                        break;

                    case EntryTypes.GridIn:
                    case EntryTypes.Program:
                    case EntryTypes.Syntax:
                    case EntryTypes.Table:
                        break;

                    default:
                        // An unknown entry type ends up as an ArgumentException from the catch
                        // below, wrapped with the location-check text.
                        throw new ArgumentException(AllTexts.ERR_Program_Arg + " - DataLocInfoCollection");
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException(AllTexts.ERR_Location_Check + " - " + e.ToString());
            }
        }

        //Remove an entry from an existing EntryLocsCollection
        private void EntryLocsRemove(Entry entryIn)
        {
            try
            {
                if (dlicLocs != null)
                {
                    int iCount = dlicLocs.Count;
                    bool bChanged = false;

                    // Runs backwards so that RemoveAt does not shift items still to be checked.
                    for (int i = iCount - 1; i >= 0; i--)
                    {
                        if (dlicLocs[i].Entry == entryIn)
                        {
                            bChanged = true;
                            dlicLocs.RemoveAt(i);
                        }
                    }

                    if (bChanged)
                    {
                        dlicLocs.DataLocsChanged();
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                throw new ArgumentException(AllTexts.ERR_Location_Check + " - " + e.ToString());
            }
        }

        //Update the global part of the location collection after edit
        public void EntryLocsGlobalChanged()
        {
            if (dlicLocs != null)
            {
                int iCount = dlicLocs.Count;

                //Remove existing global data
                for (int i = iCount - 1; i >= 0; i--)
                {
                    // Every non-entry (global) item is removed before re-adding, so calling this
                    // again does not duplicate job, serial or card locations.
                    if (dlicLocs[i].DataLocInfoSpecial != DataLocInfoSpecials.Entry)
                    {
                        //Only retain entry data
                        dlicLocs.RemoveAt(i);
                    }
                }

                //Add current global data
                int iLocation; //local copy of location before renumbering

                if (CardDataFormat)
                {
                    //card locations for job
                    if (CardNumberCollection != null)
                    {
                        foreach (CardNumber cnForJob in CardNumberCollection)
                        {
                            // Global columns repeat on every card, offset by card number times
                            // divisor. For card 2 with divisor 100 and LocationSerial 3, the
                            // serial starts at 203.
                            int iBase = (int)cnForJob.CardNumberValue * DigitsForCardDivisor;

                            //Jobname as card locations
                            if (!string.IsNullOrEmpty(JobName) && LocationJob > 0) // wdt-1f
                            {
                                iLocation = iBase + LocationJob;

                                for (int i = 0; i < JobName.Length; i++) // WDT_Comp
                                {
                                    DataLocInfo dlNew = new DataLocInfo(DataLocInfoSpecials.JobNumber, iLocation++);
                                    dlicLocs.Add(dlNew);
                                }
                            };

                            //Serial Number as card locations
                            if (WidthSerial > 0 && LocationSerial > 0) // wdt-2
                            {
                                iLocation = iBase + LocationSerial;
                                for (int i = 0; i < WidthSerial; i++)
                                {
                                    DataLocInfo dlNew = new DataLocInfo(DataLocInfoSpecials.SerialNumber, iLocation++);
                                    dlicLocs.Add(dlNew);
                                }
                            };

                            //Card Number as card location
                            if (WidthCard > 0 && LocationCard > 0) // wdt-2
                            {
                                iLocation = iBase + LocationCard;

                                for (int i = 0; i < WidthCard; i++)
                                {
                                    DataLocInfo dlNew = new DataLocInfo(DataLocInfoSpecials.CardNumber, iLocation++);
                                    dlicLocs.Add(dlNew);
                                }
                            };
                        }
                    }
                }
                else
                {
                    //Jobname as file locations
                    if (!string.IsNullOrEmpty(JobName) && LocationJob > 0)
                    {
                        iLocation = LocationJob;
                        for (int i = 0; i < JobName.Length; i++)
                        {
                            DataLocInfo dlNew = new DataLocInfo(DataLocInfoSpecials.JobNumber, iLocation++);
                            dlicLocs.Add(dlNew);
                        }
                    };

                    //Serial Number as file locations
                    if (WidthSerial > 0 && LocationSerial > 0)
                    {
                        iLocation = LocationSerial;
                        for (int i = 0; i < WidthSerial; i++)
                        {
                            DataLocInfo dlNew = new DataLocInfo(DataLocInfoSpecials.SerialNumber, iLocation++);
                            dlicLocs.Add(dlNew);
                        }
                    };
                }

                // Called even when nothing was added, so the collection always refreshes after
                // globals change.
                dlicLocs.DataLocsChanged();
            }
        }

        //Set up ResponseKey on all entries as faster at data entry
        public void ResponseKeysSet()
        {
            try
            {
                // Errors while keying are swallowed, so later entries may be left without keys.
                for (int i = 0; i < ec.Count; i++)
                {
                    Entry entry = ec[i];

                    if (entry.EntryType == EntryTypes.Question && entry.HasResponseFromList)
                    {
                        ((QuestionEntry)entry).AllocateResponseKeys(UseAllDigits);
                    }
                }
            }
            catch
            {
            }
        }

        //----------------------

        //Entry Group methods

        //----------------------

        /// <summary>
        ///     Does actual work for GetEntryGroup adding new group if needed and setting HideGroup if it is new wdt-33
        /// </summary>
        /// <param name="strGroupName">
        ///     Name of EntryGroup
        /// </param>
        /// <param name="addIfMissing">
        ///     Needs to be added if missing - will not be if this call is a test - wdt-56
        /// </param>
        /// <returns>
        ///     EntryGroup
        /// </returns>
        public EntryGroup GetEntryGroup(string strGroupName, bool addIfMissing)
        {
            // Groups are compared by value through Contains and IndexOf; the existing instance is
            // returned so that all entries share one group object.
            EntryGroup egWork = new EntryGroup(strGroupName);

            if (this.egc == null)
            {
                if (!addIfMissing)
                {
                    return null;
                }

                this.egc = new EntryGroupCollection(); //new collection

                // A group named exactly "HIDE" is marked hidden only when it is first created.
                if (egWork.strGroupName == "HIDE")
                {
                    egWork.HideGroup = true;
                }

                egc.Add(egWork); // this must be last command

                return egWork;
            }


            if (this.egc.Contains(egWork))
            {
                return this.egc[this.egc.IndexOf(egWork)];
            }

            //Not known

            if (!addIfMissing)
            {
                return null;
            }


            if (egWork.strGroupName == "HIDE")
            {
                egWork.HideGroup = true;
            }

            egc.Add(egWork); // this must be last command

            return egWork;
        }

        /// <summary>
        ///     Make EntryGroupList
        /// </summary>
        /// supports HideGroup wdt-33
        public void MakeEntryGroupList()
        {
            try
            {
                //Clear the counts - make sure the list is really sorted array of unique categories
                if (this.egc != null && this.egc.Count > 0)
                {
                    // Sorted before counting, so the counts apply to one ordered list of groups.
                    this.egc.Sort(); // flags duplicates if any inserted by hand! - wdt-32

                    //Clear counts
                    foreach (EntryGroup egWork in this.egc)
                    {
                        egWork.NumberOfEntries = 0;
                    }
                }

                foreach (Entry entryWork in this.Entries)
                {
                    //Not all entries have EntryGroups
                    if (entryWork.HasEntryGroups && entryWork.EntryGroupCollection != null)
                    {
                        for (int j = 0; j < entryWork.EntryGroupCollection.Count; j++)
                        {
                            EntryGroup egTemp = entryWork.EntryGroupCollection[j];

                            //Now must exist and be known
                            egTemp = GetEntryGroup(egTemp.strGroupName, true);
                            // Each entry's group is replaced by the shared collection instance, so
                            // HideGroup and counts are seen through one object.
                            entryWork.EntryGroupCollection[j] = egTemp;
                            egTemp.NumberOfEntries++;
                        }
                    }
                }
            }
            catch
            {
                throw new ArgumentException(AllTexts.ERR_Program_Arg + " - MakeEntryGroupList");
            }
        }
        /// <summary>
        ///     Count hidden entries in entire set
        /// </summary>
        /// <returns></returns>
        public int CountHiddenEntries()
        {
            //Just not visibile in the tree - but was still kept!
            int iHidden = 0;
            foreach (Entry entryWork in this.Entries)
            {
                if (this.IsEntryHidden(entryWork))
                {
                    //Count is for info purposes only
                    iHidden++;
                }
            }

            return iHidden;
        }
        /// <summary>
        ///     Uses global EntryGroupCollection
        /// </summary>
        /// <param name="entry">
        /// </param>
        /// <returns></returns>
        public bool IsEntryHidden(Entry entry)
        {
            // The global collection only has to be non-null; the hide flags come from the entry's
            // own group objects, which MakeEntryGroupList makes shared.
            if (entry.EntryGroupCollection != null && this.egc != null)
            {
                foreach (EntryGroup egWork in entry.EntryGroupCollection)
                {
                    if (egWork.HideGroup)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        ///     Finds hidden EntryGroup of Entry in supplied group collection wdt-55
        /// </summary>
        /// <param name="entry">
        ///     Entry to check
        /// </param>
        /// <param name="egcToUse">
        ///     Collection to use
        /// </param>
        /// <returns>
        ///     true if found
        /// </returns>
        public bool IsEntryHidden(Entry entry, EntryGroupCollection egcToUse)
        {
            if (entry.EntryGroupCollection != null && egcToUse != null)
            {
                foreach (EntryGroup egWork in entry.EntryGroupCollection)
                {
                    foreach (EntryGroup egTg in egcToUse)
                    {
                        // Groups are matched by name, so the hide state comes from the supplied
                        // collection and not from the entry's own objects.
                        if (egWork.NameAsString == egTg.NameAsString && egTg.HideGroup)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        //------------------------

        //Other entry information

        //-----------------------

        /// <summary>
        ///     Makes a new VariableEntry from a non-numeric or multi/single question or filter including *_Count and *_Score
        /// </summary>
        /// <param name="entryFrom">
        ///     Entry or null (Only Question or Filter accepted to make Count or Score)
        /// </param>
        /// <param name="IsCount">
        ///     overrides IsScore as this is *_Count
        /// </param>
        /// <param name="IsScore">
        ///     overrides if IsCount true
        /// </param>
        /// <returns>
        ///     Variable with new "*_Count" or "*_Score" - must be used wdt-c
        /// </returns>
        public VariableEntry MakeVariableFrom(Entry entryFrom, bool IsCount, bool IsScore)
        {
            VariableEntry veNew = new VariableEntry();

            try
            {
                string sWork = entryFrom.Name;

                if (sWork == null)
                {
                    sWork = "";
                }

                sWork = sWork.Trim();
                string sNameOnly = sWork;

                if (QuestionNames)
                {
                    veNew.Text = entryFrom.NameAndText;
                }
                else
                {
                    veNew.Text = entryFrom.Text;
                }

                if (entryFrom.EntryGroupCollection != null && entryFrom.EntryGroupCollection.Count > 0) // wdt-57
                {
                    veNew.EntryGroupCollection = new EntryGroupCollection();

                    foreach (EntryGroup egWork in entryFrom.EntryGroupCollection)
                    {
                        veNew.EntryGroupCollection.Add(egWork.Clone());
                    }
                }

                // A filter becomes a Single variable with one response, which is 1 when the filter
                // is true.
                if (entryFrom.EntryType == EntryTypes.Filter)
                {
                    veNew.AnswerType = AnswerType.Single;

                    veNew.ResponseListMake(); //Create an empty ResponseList

                    VariableResponse vrNew = new VariableResponse();
                    vrNew.Text = entryFrom.Text;

                    DefTestValue dtvNew = new DefTestValue(sWork, false, DefTestTypes.EqualTo, 1);
                    dtvNew.DefToInteger();
                    vrNew.dtc = new DefTestCollection(dtvNew);

                    veNew.ResponseList.Add(vrNew); //Force it to be 1
                    veNew.AllocateResponseNumbers();
                }

                //Do the bit that depends on question type
                if (entryFrom.IsQuestionOrVariable)
                {
                    QueVarEntry qvEntry = (QueVarEntry)entryFrom;

                    if (qvEntry.FiltersApplied != null)
                    {
                        veNew.FiltersApplied = qvEntry.FiltersApplied.Clone();

                        //Remove Base=FilterTypes.NotResponses or .Responses wdt-46
                        if (veNew.FiltersApplied.BaseCount > 0)
                        {
                            for (int i = veNew.FiltersApplied.BaseCount - 1; i >= 0; i--)
                            {
                                BaseFilter bfWork = veNew.FiltersApplied.BaseList[i];

                                if (bfWork.FilterType == FilterTypes.NotResponses || bfWork.FilterType == FilterTypes.Responses)
                                {
                                    veNew.FiltersApplied.BaseList.RemoveAt(i);
                                }
                            }
                        }
                    }

                    if (qvEntry.HasResponseFromList) // Not numeric or other base type question
                    {
                        // Count takes priority: when both flags are set, a Count is built, an
                        // Integer counting responses. A Score is a Float sum.
                        if (IsCount | IsScore)
                        {
                            if (IsCount)
                            {
                                sNameOnly = sWork + AllTexts.CON_Entry_CT;
                                veNew.Text = AllTexts.CON_Entry_CT + " " + sWork;
                                veNew.AnswerType = AnswerType.Integer;
                                DefArithEntry daNew = new DefArithEntry(DefArithTypes.Count, sWork);
                                veNew.dac = new DefArithCollection(daNew);
                            }
                            else if (IsScore)
                            {
                                sNameOnly = sWork + AllTexts.CON_Entry_SCORE;
                                veNew.Text = AllTexts.CON_Entry_SCORE + " " + sWork;
                                veNew.AnswerType = AnswerType.Float;
                                DefArithEntry daNew = new DefArithEntry(DefArithTypes.SumUp, sWork);
                                veNew.dac = new DefArithCollection(daNew);
                            }
                        }
                        else
                        {
                            veNew.ResponseListMake(); //Create an empty ResponseList
                            veNew.AnswerType = qvEntry.AnswerType;

                            //wdt-ad-5: Always a Variable but if using PasteAsMulti it will paste as Multi or Single
                            if (PasteAsMulti && qvEntry.AnswerType == AnswerType.Single)
                            {
                                veNew.AnswerType = AnswerType.Multi;
                            }

                            //Create a VariableResponse for each response
                            if (qvEntry.HasOnePlusResponses)
                            {
                                foreach (Response rWork in qvEntry.ResponseList)
                                {
                                    VariableResponse vrNew = MakeVariableResponseFrom(entryFrom, rWork);

                                    veNew.ResponseList.Add(vrNew);
                                }

                                veNew.AllocateResponseNumbers();
                            }
                        }
                    }
                    else if (entryFrom.HasResponseAsValue)
                    {
                        if (qvEntry.AnswerType == AnswerType.Float)
                        {
                            veNew.AnswerType = AnswerType.Float;
                        }
                        else
                        {
                            veNew.AnswerType = AnswerType.Integer;
                        }

                        DefArithEntry daNew = new DefArithEntry(sWork);
                        veNew.dac = new DefArithCollection(daNew);
                    }
                    else //No responses
                    {
                        veNew.AnswerType = AnswerType.Multi;
                        veNew.ResponseListMake(); //Create an empty ResponseList
                    }
                }

                //Second table column name is stripped ("Variable_")  during table printing in Tables.AlterFormat
                string sPrefix = AllTexts.CON_Variable_Prefix;
                // The name is set before the leading underscore and upper-casing are applied, so
                // those changes reach only the numbered retry names.
                veNew.Name = sPrefix + sNameOnly;

                //If it starts with a digit insert underline
                if (char.IsDigit(sNameOnly[0]))
                {
                    sNameOnly = "_" + sNameOnly;
                }

                //make initial upper case to distinguish as required wdt-10
                if (NamesUpper)
                {
                    sNameOnly = sNameOnly.ToUpper();
                }


                //If just slightly processed is not used try as is else change suffix
                if (!Entries.IsNameUsed(veNew.Name) && !Entries.IsNameUsed(sPrefix + "1" + sNameOnly))
                {
                    return veNew;
                }

                int iTry = 2;

                do
                {
                    veNew.Name = sPrefix + iTry + sNameOnly;

                    if (!Entries.IsNameUsed(veNew.Name))
                    {
                        break;
                    }

                    iTry++;
                } while (true);

                return veNew;
            }
            catch
            {
            }

            return veNew;
        }

        /// <summary>
        ///     Makes a new VariableResponse from a response of an entry
        /// </summary>
        /// <param name="entryFrom">
        ///     Entry the response belongs to
        /// </param>
        /// <param name="response">
        ///     Response to copy
        /// </param>
        /// <returns>
        ///     VariableResponse testing the entry for the response number
        /// </returns>
        public VariableResponse MakeVariableResponseFrom(Entry entryFrom, Response response)
        {
            VariableResponse vrNew = new VariableResponse();

            vrNew.Text = response.Text;
            vrNew.Score = response.Score;
            vrNew.Suppress = response.Suppress;
            vrNew.ZeroSuppress = response.ZeroSuppress;
            vrNew.RankBegin = response.RankBegin;
            vrNew.RankEnd = response.RankEnd;
            vrNew.RankLevel = response.RankLevel;
            vrNew.PageThrow = response.PageThrow;
            vrNew.BaseForFollowing = response.BaseForFollowing;
            vrNew.NoFigures = response.NoFigures;
            vrNew.Sum = response.Sum; // wdt-43
            vrNew.Ignore = response.Ignore; // wdt-43

            //Make new test
            DefTestValue dtvNew;

            // A supplemental reject response tests a range of earlier responses, from 1 to
            // ResponseNumber-1; any other response tests equality with its number.
            if (response.RejectSupplemental && response.ResponseNumber > 1)
            {
                dtvNew = new DefTestValue(entryFrom.Name, true, 1, response.ResponseNumber - 1);
            }
            else
            {
                dtvNew = new DefTestValue(entryFrom.Name, false, DefTestTypes.EqualTo, response.ResponseNumber);
            }

            dtvNew.DefToInteger();
            vrNew.dtc = new DefTestCollection(dtvNew);

            return vrNew;
        }

        /// <summary>
        ///     Makes a question from a Variable - inverse function - used in general editing
        /// </summary>
        /// <param name="ve">
        ///     Source
        /// </param>
        /// <returns>
        ///     Question
        /// </returns>
        public QuestionEntry MakeQuestionFromVariable(VariableEntry ve)
        {
            QuestionEntry qeNew = new QuestionEntry();

            qeNew.Name = ve.Name;
            qeNew.AnswerType = ve.AnswerType;
            qeNew.Text = ve.Text;

            if (ve.FiltersApplied != null)
            {
                qeNew.FiltersApplied = ve.FiltersApplied.Clone();
            }

            if (ve.HasResponseFromList) // Not numeric or other base type question
            {
                qeNew.ResponseListMake(); //Create an empty ResponseList

                //Create a QuestionResponse for each response
                if (ve.HasOnePlusResponses)
                {
                    foreach (VariableResponse vrIn in ve.ResponseList)
                    {
                        QuestionResponse qrNew = MakeQuestionResponseFrom(vrIn);

                        qeNew.ResponseList.Add(qrNew);
                    }

                    qeNew.AllocateResponseNumbers();
                }
            }

            return qeNew;
        }

        public QuestionResponse MakeQuestionResponseFrom(VariableResponse vr)
        {
            QuestionResponse qrNew = new QuestionResponse();

            qrNew.Text = vr.Text;
            qrNew.Score = vr.Score;
            qrNew.Suppress = vr.Suppress;
            qrNew.ZeroSuppress = vr.ZeroSuppress;
            qrNew.RankBegin = vr.RankBegin;
            qrNew.RankEnd = vr.RankEnd;
            qrNew.RankLevel = vr.RankLevel;
            qrNew.PageThrow = vr.PageThrow;
            qrNew.BaseForFollowing = vr.BaseForFollowing;
            qrNew.NoFigures = vr.NoFigures;

            return qrNew;
        }

        //Returns the index of the last question in the entries
        public int GetIndexOfLastQuestion()
        {
            int iLast = 0;

            // Returns 0 both when there are no questions and when only entry 0 is a question.
            for (int i = 0; i < Entries.Count; i++)
            {
                if (Entries[i] is QuestionEntry)
                {
                    iLast = i;
                }
            }

            return iLast;
        }

        //(2,4) used to be (1,4) wdt-23  for Multi as a question code read as a reponse is not quite the same as a question - wdt-23
        public string TestDefinitionToText(DefTestCollection dtc)
        {
            // Only detailed definitions are rebuilt from parts; anything less returns the stored
            // syntax text.
            if ((short)dtc.DefinitionStatus >= (short)DefinitionStatus.Detailed)
            {
                StringBuilder sbWork = new StringBuilder();
                bool sameName = false;
                string entryName = "";

                foreach (DefTest dtWork in dtc)
                {
                    if (dtWork.TestRefersToEntryCompare)
                    {
                        DefTestValueCompare dtvc = (DefTestValueCompare)dtWork;
                        sbWork.Append(TestDefinitionToTextValue(dtvc));
                        entryName = "";
                    }
                    else if (dtWork.TestRefersToEntrySpecific)
                    {
                        DefTestValue dtv = dtWork as DefTestValue;

                        if (dtv != null)
                        {
                            // When a test names the same entry as the one before it, the name is
                            // left out, e.g. "Q1 is A or is B".
                            sameName = entryName.Length > 0 && dtv.EntryName == entryName; // if same as previous just say Is
                            sbWork.Append(TestDefinitionToTextValue(dtv, sameName));
                            entryName = dtv.EntryName; // set for next time round
                        }
                        else
                        {
                            DefTestCharacter dtch = dtWork as DefTestCharacter;

                            if (dtch != null)
                            {
                                sameName = entryName.Length > 0 && dtch.EntryName == entryName; // if same as previous just say Is
                                sbWork.Append(TestDefinitionToTextValue(dtch, sameName));
                                entryName = dtch.EntryName; // set for next time round
                            }
                        }
                    }
                    else
                    {
                        if (!dtWork.TestIsOperator)
                        {
                            // A non-operator item breaks the run, so the next value test repeats
                            // its entry name.
                            entryName = "";
                        }

                        sbWork.Append(dtWork.ToText()); // operation
                    }
                }

                return sbWork.ToString();
            }

            return dtc.DefinitionTestSyntax;
        }

        public string TestDefinitionToTextValue(DefTestValue dtv, bool sameName)
        {
            Entry entryWork;

            //first check serial number
            if (General.IsSerialName(dtv.EntryName))
            {
                entryWork = this.MakeSerialEntry();
            }
            else
            {
                // The cached position is refreshed on the test itself, so later lookups start from
                // the right place.
                dtv.LastBase1 = this.EntryFindEntryBase1(dtv.EntryName, dtv.LastBase1);

                if (dtv.LastBase1 <= 0)
                {
                    return AllTexts.CON_Definition_Faulty;
                }

                entryWork = ec[dtv.LastBase1 - 1];
            }

            if (entryWork.EntryType == EntryTypes.Filter)
            {
                if (dtv.NegativeTest)
                {
                    return AllTexts.CON_Filter_Not + entryWork.Text;
                }
                else
                {
                    return entryWork.Text;
                }
            }

            if (entryWork.IsQuestionOrVariable)
            {
                QueVarEntry qveWork = (QueVarEntry)entryWork;

                StringBuilder sbRes = new StringBuilder();

                if (!sameName) // wdt-23
                {
                    sbRes.Append(dtv.EntryName);
                    sbRes.Append(" ");
                }

                if (dtv.NegativeTest)
                {
                    sbRes.Append(AllTexts.CON_Filter_IsNot);
                }
                else
                {
                    sbRes.Append(AllTexts.CON_Filter_Is);
                }

                if (entryWork.HasResponseFromList && qveWork.ResponseList != null)
                {
                    // The test value is read as a response number; a missing response prints the
                    // faulty-definition text in place of the response.
                    Response rWork = qveWork.ResponseList.GetResponseNumber((int)dtv.TestValue);
                    Response rWork2;

                    switch (dtv.TestType)
                    {
                        case DefTestTypes.OneValue:
                            if (rWork != null)
                            {
                                if (string.IsNullOrEmpty(rWork.Text))
                                {
                                    sbRes.Append(rWork.ResponseNumber.ToString());
                                }
                                else
                                {
                                    sbRes.Append(rWork.TextWithoutHeaders());
                                }
                            }
                            else
                            {
                                sbRes.Append(AllTexts.CON_Definition_Faulty);
                            }

                            break;

                        case DefTestTypes.Range:
                            if (rWork != null)
                            {
                                if (string.IsNullOrEmpty(rWork.Text))
                                {
                                    sbRes.Append(rWork.ResponseNumber.ToString());
                                }
                                else
                                {
                                    sbRes.Append(rWork.TextWithoutHeaders());
                                }
                            }
                            else
                            {
                                sbRes.Append(AllTexts.CON_Definition_Faulty);
                            }

                            sbRes.Append(AllTexts.CON_Filter_Range);
                            rWork2 = qveWork.ResponseList.GetResponseNumber((int)dtv.TestValueHigh);

                            if (rWork2 != null)
                            {
                                if (string.IsNullOrEmpty(rWork2.Text))
                                {
                                    sbRes.Append(rWork2.ResponseNumber.ToString());
                                }
                                else
                                {
                                    sbRes.Append(rWork2.TextWithoutHeaders());
                                }
                            }
                            else
                            {
                                sbRes.Append(AllTexts.CON_Definition_Faulty);
                            }

                            break;

                        case DefTestTypes.GreaterThan:
                            sbRes.Append(AllTexts.CON_Filter_GreaterThan);
                            if (rWork != null)
                            {
                                if (string.IsNullOrEmpty(rWork.Text))
                                {
                                    sbRes.Append(rWork.ResponseNumber.ToString());
                                }
                                else
                                {
                                    sbRes.Append(rWork.TextWithoutHeaders());
                                }
                            }
                            else
                            {
                                sbRes.Append(AllTexts.CON_Definition_Faulty);
                            }

                            break;

                        case DefTestTypes.LessThan:
                            sbRes.Append(AllTexts.CON_Filter_LessThan);
                            if (rWork != null)
                            {
                                if (string.IsNullOrEmpty(rWork.Text))
                                {
                                    sbRes.Append(rWork.ResponseNumber.ToString());
                                }
                                else
                                {
                                    sbRes.Append(rWork.TextWithoutHeaders());
                                }
                            }
                            else
                            {
                                sbRes.Append(AllTexts.CON_Definition_Faulty);
                            }

                            break;

                        default:
                            sbRes.Append(AllTexts.CON_Definition_Faulty);
                            break;
                    }
                }
                else
                {
                    switch (dtv.TestType)
                    {
                        case DefTestTypes.OneValue:
                            if (dtv.TestIsInteger)
                            {
                                sbRes.Append(dtv.TestValue);
                            }
                            else
                            {
                                // Floats are formatted with the current culture, so the decimal
                                // separator follows the device locale.
                                sbRes.Append(dtv.TestValueFloat.ToString(EntryConstants.StrDoubleFormat, System.Globalization.NumberFormatInfo.CurrentInfo));
                            }

                            break;

                        case DefTestTypes.Range:
                            if (dtv.TestIsInteger)
                            {
                                sbRes.Append(dtv.TestValue);
                            }
                            else
                            {
                                sbRes.Append(dtv.TestValueFloat.ToString(EntryConstants.StrDoubleFormat, System.Globalization.NumberFormatInfo.CurrentInfo));
                            }

                            sbRes.Append(AllTexts.CON_Filter_Range);

                            if (dtv.TestIsInteger)
                            {
                                sbRes.Append(dtv.TestValueHigh);
                            }
                            else
                            {
                                sbRes.Append(dtv.TestValueHighFloat.ToString(EntryConstants.StrDoubleFormat, System.Globalization.NumberFormatInfo.CurrentInfo));
                            }

                            break;

                        case DefTestTypes.GreaterThan:
                            sbRes.Append(AllTexts.CON_Filter_GreaterThan);
                            if (dtv.TestIsInteger)
                            {
                                sbRes.Append(dtv.TestValue);
                            }
                            else
                            {
                                sbRes.Append(dtv.TestValueFloat.ToString(EntryConstants.StrDoubleFormat, System.Globalization.NumberFormatInfo.CurrentInfo));
                            }

                            break;

                        case DefTestTypes.LessThan:
                            sbRes.Append(AllTexts.CON_Filter_LessThan);
                            if (dtv.TestIsInteger)
                            {
                                sbRes.Append(dtv.TestValue);
                            }
                            else
                            {
                                sbRes.Append(dtv.TestValueFloat.ToString(EntryConstants.StrDoubleFormat, System.Globalization.NumberFormatInfo.CurrentInfo));
                            }

                            break;

                        default:
                            sbRes.Append(AllTexts.CON_Definition_Faulty);
                            break;
                    }
                }

                return sbRes.ToString();
            }

            return AllTexts.CON_Definition_Faulty;
        }

        public string TestDefinitionToTextValue(DefTestCharacter dtc, bool sameName)
        {
            dtc.LastBase1 = EntryFindEntryBase1(dtc.EntryName, dtc.LastBase1);

            if (dtc.LastBase1 <= 0)
            {
                return AllTexts.CON_Definition_Faulty;
            }

            Entry entryWork = ec[dtc.LastBase1 - 1];

            if (entryWork.EntryType == EntryTypes.Question)
            {
                StringBuilder sbRes = new StringBuilder();

                if (!sameName) // wdt-23
                {
                    sbRes.Append(dtc.EntryName);
                    sbRes.Append(" ");
                }

                if (dtc.NegativeTest)
                {
                    sbRes.Append(AllTexts.CON_Filter_IsNot);
                }
                else
                {
                    sbRes.Append(AllTexts.CON_Filter_Is);
                }

                switch (dtc.TestType)
                {
                    case DefTestTypes.OneValue:
                        sbRes.Append(dtc.TestString); //text script
                        break;
                    default:
                        sbRes.Append(AllTexts.CON_Definition_Faulty);
                        break;
                }

                return sbRes.ToString();
            }

            return AllTexts.CON_Definition_Faulty;
        }

        public string TestDefinitionToTextValue(DefTestValueCompare dtvc)
        {
            dtvc.LastBase1 = EntryFindEntryBase1(dtvc.EntryName, dtvc.LastBase1);

            if (dtvc.LastBase1 <= 0)
            {
                return AllTexts.CON_Definition_Faulty;
            }

            Entry entryWork = ec[dtvc.LastBase1 - 1];

            StringBuilder sbRes = new StringBuilder();

            sbRes.Append(entryWork.Name);

            switch (dtvc.TestType)
            {
                case DefTestTypes.CompareEqualTo:
                    if (dtvc.NegativeTest)
                    {
                        sbRes.Append("!=");
                    }
                    else
                    {
                        sbRes.Append("=");
                    }

                    break;

                case DefTestTypes.CompareGreaterThan:
                    if (dtvc.NegativeTest)
                    {
                        // A negated comparison is shown as its complement, so not greater than
                        // prints as "<=".
                        sbRes.Append("<=");
                    }
                    else
                    {
                        sbRes.Append(">");
                    }

                    break;

                case DefTestTypes.CompareLessThan:
                    if (dtvc.NegativeTest)
                    {
                        sbRes.Append(">=");
                    }
                    else
                    {
                        sbRes.Append("<");
                    }

                    break;

                default:
                    sbRes.Append(AllTexts.CON_Definition_Faulty);
                    break;
            }

            dtvc.CompareLastBase1 = EntryFindEntryBase1(dtvc.CompareEntryName, dtvc.CompareLastBase1);

            if (dtvc.CompareLastBase1 <= 0)
            {
                sbRes.Append(AllTexts.CON_Definition_Faulty);
            }
            else
            {
                Entry eWork = ec[dtvc.CompareLastBase1 - 1];

                sbRes.Append(eWork.Name);
            }

            return sbRes.ToString();
        }

        //Allocate global data locations and set values for location and width
        public void DataLocationsGlobalAllocate()
        {
            // Places the job name first, then the serial, then the card number, with no gaps. For
            // job name "AB" and WidthSerial 9 this gives job at 1, serial at 3 and card at 12.
            int iNextLocation = 0;
            //wdt-1 for *_data.ff - retain second while not yet changed. Later will replace LocationSerial by WidthSerial LocationSerialCard (special case for card)
            LocationJob = iNextLocation + 1;
            if (!string.IsNullOrEmpty(JobName))
            {
                iNextLocation = iNextLocation + JobName.Length; // All strings count qtm  WDT_Comp
            }

            LocationSerial = iNextLocation + 1;
            iNextLocation = iNextLocation + WidthSerial;
            LocationCard = iNextLocation + 1;
        }

        //Allocate entry data locations
        public void DataLocationsAllocate(int startLocation)
        {
            // The location list is rebuilt from scratch; entries are re-added one by one as their
            // locations are assigned.
            dlicLocs = new DataLocInfoCollection(); //reinitialse

            int iNextLocation = startLocation; // default start location set by caller?

            try
            {
                //Set up all Card parameters in defaults
                if (CardDataFormat && startLocation == 0) //starting defined outside loop else default onlyt used as initial value when set by caller
                {
                    if (CardNumberCollection == null)
                    {
                        CardNumberCollection = new CardNumberCollection();
                    }
                    else // cleared as first new data will not overwrite what is in collection - wdt-50
                    {
                        CardNumberCollection.Clear();
                    }

                    CardNumber cnTemp = new CardNumber(1, CardTypes.Fixed);
                    CardNumberCollection.Add(cnTemp);
                    iNextLocation = DigitsForCardDivisor; // allow for card number and job number and serial number wdt-i
                }

                //inner loop has priority: Beginning, normal and end - starts always after job and/or serial numbers
                for (int iPriority = 0; iPriority < 3; iPriority++) //Beginning, Normal and End
                {
                    //Allocate data locations for each entry in turn
                    foreach (Entry eAlloc in ec)
                    {
                        //change wdt-b 15 Oct 2012 was just true 
                        bool bStoredInData = false;

                        // Only entries whose placement matches the current pass and that store
                        // data get a location on this pass.
                        if (                         // is a conditional at top but sentence is to complicated!
                            (iPriority == 0 &&
                                eAlloc.DataLocationPlacement == DataLocationPlacements.Beginning)
                                ||
                                (iPriority == 1 &&
                                    eAlloc.DataLocationPlacement == DataLocationPlacements.Normal)
                                    ||
                                    (iPriority == 2 &&
                                        eAlloc.DataLocationPlacement == DataLocationPlacements.End))
                        {
                            switch (eAlloc.EntryType)
                            {
                                case EntryTypes.Filter:
                                    if (((FilterEntry)eAlloc).StoreInData)
                                    {
                                        bStoredInData = true;
                                    }

                                    break;

                                case EntryTypes.Question:
                                    switch (((QuestionEntry)eAlloc).AnswerType)
                                    {
                                        case AnswerType.Integer:
                                        case AnswerType.Float:
                                        case AnswerType.Character:
                                        case AnswerType.Date:
                                        case AnswerType.Time:
                                        case AnswerType.Single:
                                        case AnswerType.Multi:
                                            bStoredInData = true;
                                            break;
                                    }

                                    break;

                                case EntryTypes.Variable:
                                    if (((VariableEntry)eAlloc).StoreInData)
                                    {
                                        // wdt-z Jan 9 2011 was applying to Single and Multi regardless and really setting as if stored in data as now assigned
                                        bStoredInData = true;
                                    }

                                    break;
                            }
                        }

                        if (bStoredInData) // wdt-n 15 Oct 2012: Moved next switch inside this filter. Before was applied to all entry types
                        {
                            switch (eAlloc.EntryType)
                            {
                                case EntryTypes.Filter:
                                    if (((FilterEntry)eAlloc).StoreInData)
                                    {
                                        iNextLocation++;
                                        NextFreeDataLocation(1, ref iNextLocation);
                                        eAlloc.DataLocation = iNextLocation;
                                        // A filter's location list is reset through
                                        // EntryLocsReset, while questions and variables are added
                                        // afterwards with EntryLocsAdd.
                                        EntryLocsReset(eAlloc, ec.IndexOf(eAlloc) + 1); // new location and update data locations at same time - changed

                                    }
                                    break;

                                case EntryTypes.Question:
                                    QuestionEntry qeWork = (QuestionEntry)eAlloc;

                                    switch (qeWork.AnswerType)
                                    {
                                        case AnswerType.Integer:
                                        case AnswerType.Float:
                                        case AnswerType.Character:
                                        case AnswerType.Date:
                                        case AnswerType.Time:
                                            //Single datum
                                            iNextLocation++;
                                            NextFreeDataLocation(qeWork.DataWidth, ref iNextLocation); // wdt-1f
                                            qeWork.DataLocation = iNextLocation; //set in values and data location collection
                                            // The iNextLocation pointer is left on the last column
                                            // used, so the next entry's ++ lands on the first free
                                            // column after it.
                                            iNextLocation += qeWork.DataWidth - 1; // move to end to prevent overlap
                                            break;

                                        case AnswerType.Multi:
                                            iNextLocation++; // location is now base1
                                            qeWork.DataLocation = iNextLocation; //set in values and data location collection

                                            if (qeWork.IndividualLocations)
                                            {
                                                // Individual locations are laid out per response,
                                                // and the return value is the last location used.
                                                iNextLocation = AllocateResponseLocations(qeWork);
                                            }
                                            else
                                            {
                                                // added in 2010 not retrospectively!, so don't change if zero wdt-18
                                                if (MultiFixedResponses && qeWork.DataRepeats < qeWork.ResponseList.CountNotRefused)
                                                {
                                                    qeWork.DataRepeats = qeWork.ResponseList.CountNotRefused;
                                                }

                                                NextFreeDataLocation(qeWork.DataWidth * qeWork.DataRepeats, ref iNextLocation);
                                                qeWork.DataLocation = iNextLocation; //set in values and data location collection
                                                iNextLocation += qeWork.DataWidth * qeWork.DataRepeats - 1; // move to end to prevent overlap
                                            }


                                            break;

                                        case AnswerType.Single: // wdt-z 9 Jan 2011: 
                                            iNextLocation++; // location is now base1
                                            qeWork.DataLocation = iNextLocation; //set in values and data location collection

                                            if (qeWork.IndividualLocations)
                                            {
                                                iNextLocation = AllocateResponseLocations(qeWork);
                                            }
                                            else
                                            {
                                                NextFreeDataLocation(qeWork.DataWidth, ref iNextLocation);
                                                qeWork.DataLocation = iNextLocation; //set in values and data location collection
                                                iNextLocation += qeWork.DataWidth - 1; // move to end to prevent overlap
                                            }

                                            break;
                                    }

                                    //Add to data locations CURRENT
                                    EntryLocsAdd(eAlloc, true); // Add just for this one
                                    break; // wdt-43: Was in wrong place - added 7 June 2011 Q&B 1.5196-7

                                case EntryTypes.Variable:
                                    VariableEntry veWork = (VariableEntry)eAlloc;

                                    if (veWork.StoreInData)
                                    {
                                        switch (veWork.AnswerType)
                                        {
                                            case AnswerType.Integer:
                                            case AnswerType.Float:
                                                //Single datum
                                                iNextLocation++;
                                                NextFreeDataLocation(veWork.DataWidth, ref iNextLocation);
                                                veWork.DataLocation = iNextLocation; //set in values and data location collection
                                                iNextLocation += veWork.DataWidth - 1; // move to end to prevent overlap
                                                break;

                                            case AnswerType.Multi:
                                                //Single datum to iNextLocation added to at each use
                                                iNextLocation++;
                                                veWork.DataLocation = iNextLocation; //set in values and data location collection
                                                //wdt-s 2010 check size of repeats against responselist before finding space - remember response are different from Multi Questions!
                                                if (this.MultiFixedResponses && veWork.DataRepeats < veWork.ResponseList.CountNotRefused) // wdt-18
                                                {
                                                    veWork.DataRepeats = veWork.ResponseList.Count;
                                                }

                                                NextFreeDataLocation(veWork.DataWidth * veWork.DataRepeats, ref iNextLocation);
                                                veWork.DataLocation = iNextLocation; //set in values and data location collection

                                                iNextLocation += veWork.DataWidth * veWork.DataRepeats - 1; // move to end to prevent overlap
                                                break;

                                            case AnswerType.Single:
                                                //Single datum
                                                iNextLocation++;
                                                veWork.DataLocation = iNextLocation; //set in values and data location collection

                                                NextFreeDataLocation(veWork.DataWidth, ref iNextLocation);
                                                veWork.DataLocation = iNextLocation; //set in values and data location collection
                                                iNextLocation += veWork.DataWidth - 1; // move to end to prevent overlap
                                                break;
                                        }

                                        //Add to data locations CURRENT
                                        EntryLocsAdd(eAlloc, true); // Add just for this one
                                    }

                                    break;
                            }
                        }
                    }
                }

                //Keep others whre they are if not card - for card everything else is number 1 in collection
                if (!CardDataFormat)
                {
                    //Reset end location
                    if (!string.IsNullOrEmpty(JobName) && LocationJob > 0 && iNextLocation < LocationJob + JobName.Length - 1) // wdt-1f
                    {
                        iNextLocation = LocationJob + JobName.Length - 1; // reset back as below -fix for old silliness causing crashes
                    }

                    if (WidthSerial > 0 && LocationSerial > 0 && iNextLocation < LocationSerialEnd)
                    {
                        iNextLocation = LocationSerialEnd;
                    }

                    //Set Record Length
                    RecordLength = iNextLocation;
                }

                //Add global data locations CURRENT - done once for all
                EntryLocsGlobalChanged();
            }
            catch
            {
                throw new ArgumentException(AllTexts.ERR_Program_Fail + " - DataLocationsAllocate");
            }
        }

        //Move all recorded data locations up by a constant
        public void DataLocationsMove(int AddToLocation)
        {
            // Each moved item is also passed through NextFreeDataLocation, so a shifted item may
            // land further than AddToLocation if it would overlap global columns.
            int iMoveTo;

            foreach (Entry eMove in ec)
            {
                switch (eMove.EntryType)
                {
                    case EntryTypes.Filter:
                        FilterEntry feMove = (FilterEntry)eMove;

                        if (feMove.StoreInData)
                        {
                            iMoveTo = feMove.DataLocation + AddToLocation;
                            feMove.DataLocation = iMoveTo;
                        }

                        break;

                    case EntryTypes.Question:
                        QuestionEntry qeMove = (QuestionEntry)eMove;
                        switch (qeMove.AnswerType)
                        {
                            case AnswerType.Integer:
                            case AnswerType.Float:
                            case AnswerType.Character:
                            case AnswerType.Date:
                            case AnswerType.Time:
                                iMoveTo = qeMove.DataLocation + AddToLocation;
                                NextFreeDataLocation(qeMove.DataWidth, ref iMoveTo); // wdt-1f
                                qeMove.DataLocation = iMoveTo;
                                break;

                            case AnswerType.Multi:
                                iMoveTo = qeMove.DataLocation + AddToLocation;

                                if (qeMove.IndividualLocations)
                                {
                                    //location already assigned in response
                                    qeMove.DataLocation = iMoveTo;
                                }
                                else
                                {
                                    NextFreeDataLocation(qeMove.DataWidth * qeMove.DataRepeats, ref iMoveTo);
                                    qeMove.DataLocation = iMoveTo;
                                }

                                break;

                            case AnswerType.Single:
                                iMoveTo = qeMove.DataLocation + AddToLocation;

                                if (qeMove.IndividualLocations)
                                {
                                    //location already assigned in response
                                    qeMove.DataLocation = iMoveTo;
                                }
                                else
                                {
                                    NextFreeDataLocation(qeMove.DataWidth, ref iMoveTo);
                                    qeMove.DataLocation = iMoveTo;
                                }

                                break;
                        }

                        break;

                    case EntryTypes.Variable:
                        VariableEntry veMove = (VariableEntry)eMove;

                        if (veMove.StoreInData)
                        {
                            switch (veMove.AnswerType)
                            {
                                case AnswerType.Integer:
                                case AnswerType.Float:
                                case AnswerType.Character:
                                case AnswerType.Date:
                                case AnswerType.Time:
                                    iMoveTo = veMove.DataLocation + AddToLocation;
                                    NextFreeDataLocation(veMove.DataWidth, ref iMoveTo); // wdt-1f
                                    veMove.DataLocation = iMoveTo;
                                    break;

                                case AnswerType.Multi:
                                    iMoveTo = veMove.DataLocation + AddToLocation;
                                    NextFreeDataLocation(veMove.DataWidth * veMove.DataRepeats, ref iMoveTo);
                                    veMove.DataLocation = iMoveTo;
                                    break;

                                case AnswerType.Single:
                                    iMoveTo = veMove.DataLocation + AddToLocation;
                                    NextFreeDataLocation(veMove.DataWidth, ref iMoveTo);
                                    veMove.DataLocation = iMoveTo;
                                    break;
                            }
                        }

                        break;
                }
            }
        }

        //Start search in entry locations (allocation may not be complete)
        public int LocationLastUsed()
        {
            // Returns 0 when the location list is missing.
            if (dlicLocs != null)
            {
                return dlicLocs.LocationLastUsed();
            }

            return 0;
        }

        //Allocate locations for all responses in suitable entry
        public int AllocateResponseLocations(QuestionEntry qe)
        {
            // Returns the last location used by the responses; the question's own location moves
            // to its first response.
            int iNextLocation = qe.DataLocation;

            if (qe.HasResponseFromList && qe.IndividualLocations && qe.ResponseList != null)
            {
                //All questions AnswerType.Multi or AnswerType.Single
                int iDataCode = 0;
                bool bDone = false;

                //Uses data code at this point but only if needed - data code only set when needed
                foreach (QuestionResponse qrWork in qe.ResponseList)
                {
                    if (qrWork.NeedsDataLocation)
                    {
                        NextFreeDataCode(qe, ref iNextLocation, ref iDataCode);

                        if (!bDone)
                        {
                            qe.DataLocation = iNextLocation;
                            bDone = true;
                        }

                        // Each response stores its location relative to the question's location.
                        qrWork.DataLocationSet(qe.DataLocation, iNextLocation);

                        //Set data codes in order of allocation
                        qrWork.SetDataCodeAsIntBase1(DataCodeOrder, iDataCode); // wdt-15 raw zero value is used as a falg
                    }
                }

                if (CardDataFormat)
                {
                    //wdt-21: Some of responses may have been moved due to card number - wdt-22
                    if ((qe.DataLocation % DigitsForCardDivisor) > (this.RecordLength - 9))
                    {
                        // The response block crossed into a later card, so allocation restarts at
                        // column 1 of the card after the one holding the first location. With
                        // divisor 100, a start at 175 that runs past the record end restarts at
                        // 201 and reallocates every response there, keeping the block on one card.
                        int iCardLast = qe.DataLocation / DigitsForCardDivisor;
                        int iCardLoop = iNextLocation / DigitsForCardDivisor;

                        if (iCardLoop > iCardLast) // there was a card shift in last NextFreeDataCodeLocation
                        {
                            iNextLocation = (iCardLast + 1) * DigitsForCardDivisor + 1;
                            iDataCode = 0;

                            bDone = false;

                            //Uses data code at this point
                            foreach (QuestionResponse qrWork in qe.ResponseList)
                            {
                                if (qrWork.NeedsDataLocation)
                                {
                                    NextFreeDataCode(qe, ref iNextLocation, ref iDataCode);

                                    if (!bDone)
                                    {
                                        qe.DataLocation = iNextLocation;
                                        bDone = true;
                                    }

                                    qrWork.DataLocationSet(qe.DataLocation, iNextLocation);

                                    qrWork.SetDataCodeAsIntBase1(DataCodeOrder, iDataCode); // wdt-15
                                }
                            }
                        }
                    }
                }
            }

            return iNextLocation;
        }

        //Find the next free location using card defaults to detect job and serial number locations but not card locations
        public bool NextFreeDataCode(QueVarEntry qve, ref int dataLocationNext, ref int dataCodeNext)
        {
            // In non-binary data a Multi question takes one data code per location, so every
            // response after the first moves to a fresh location with code 1.
            bool bSingle = !BinaryDataFormat && qve.AnswerType == AnswerType.Multi; // 2011-06-16

            dataCodeNext = dataCodeNext + 1;
            // Data codes run from 1 to the length of DataCodeOrder; past the last code the count
            // wraps to 1 and the next location is used.
            if (dataCodeNext > DataCodeOrder.Length)
            {
                dataCodeNext = 1;
                dataLocationNext = dataLocationNext + 1;
            }
            else if (bSingle && dataCodeNext > 1)
            {
                dataCodeNext = 1;
                dataLocationNext = dataLocationNext + 1; // reset
            }

            // The location is always passed through NextFreeDataLocation so that job, serial and
            // card columns are skipped even when only the data code changed.
            return NextFreeDataLocation(1, ref dataLocationNext);
        }

        //Find the next data location - simple mindedness may leave some space between cards
        public bool NextFreeDataLocation(int howMany, ref int dataLocationNext)
        {
            // Set once a missing card has been added; a second missing card in the same search
            // returns false, so at most one new card is added per call.
            bool bOutOfSpace = false;

            if (CardDataFormat)
            {
                // In card format a location is card number times divisor plus column. Anything at
                // or below the divisor would fall on card 0, so the search starts at column 1 of
                // card 1 (101 with divisor 100).
                if (dataLocationNext <= DigitsForCardDivisor)
                {
                    dataLocationNext = DigitsForCardDivisor + 1;
                }
            }
            else
            {
                if (dataLocationNext <= 0)
                {
                    dataLocationNext = 1;
                }
            }

            int iUsed; //locations used so far
            int iLocation;

            iLocation = dataLocationNext;
            iUsed = 0;

            //Just set up for ALL card because number 1 is where locations will be stored if not ALL
            if (CardDataFormat)
            {
                // A record length under 10 cannot hold the columns in card format, so 80 is used
                // as the card width.
                if (this.RecordLength < 10)
                {
                    this.RecordLength = 80;
                }

                if (this.CardNumberCollection == null)
                {
                    this.CardNumberCollection = new CardNumberCollection();

                    // Card 1 is only created here under automatic treatment; under other
                    // treatments the collection stays empty until the loop adds cards as Optional.
                    if (this.DataLocationTreatment == DataLocationTreatments.Automatic)
                    {
                        CardNumber cnTemp = new CardNumber(1, CardTypes.Fixed);
                        this.CardNumberCollection.Add(cnTemp);
                    }
                }

                //Find the next card and check if it is in collection
                int iCard = iLocation / DigitsForCardDivisor;

                if (iCard <= 0)
                {
                    iLocation = DigitsForCardDivisor + 1;
                }

                //not necesaary > this.RecordLength to be quite legal, but allow for extra count or == this.RecordLength OK but not > this.RecordLength
                int iRecordColumn = iLocation % DigitsForCardDivisor;
                // Column 0 of a card is never a data column, so the location moves on to column 1.
                if (iRecordColumn <= 0) // zero location is not legal
                {
                    iLocation++; // one up - zero column not legal
                }
                else if (iRecordColumn > this.RecordLength)
                {
                    // A column past the record length moves to column 1 of the next card, e.g. 185
                    // with record length 80 becomes 201.
                    iLocation = (iCard + 1) * DigitsForCardDivisor + 1; // one up into next card
                }
            }

            // Looks for howMany consecutive free columns. Any clash with a global column resets
            // the run, so a multi-column item never straddles job, serial or card columns.
            do //repeat over columns for questions needing many responses
            {
                if (CardDataFormat)
                {
                    short iCardLoop = (short)(iLocation / DigitsForCardDivisor);

                    //find if card already in collection wdt-40
                    bool bCardDefined = false;
                    foreach (CardNumber cnInList in this.CardNumberCollection)
                    {
                        if (cnInList.CardNumberValue == iCardLoop)
                        {
                            bCardDefined = true;
                            break;
                        }
                    }

                    //Not on the list - add it once, stop if needed again
                    if (!bCardDefined)
                    {
                        if (bOutOfSpace)
                        {
                            return false;
                        }

                        //records are not in order so might have missed it - exit anyway to prevent waste
                        CardNumber cnNew = new CardNumber(iCardLoop, CardTypes.Optional);
                        this.CardNumberCollection.Add(cnNew);

                        bOutOfSpace = true;
                    }

                    int iColumnLoop = iLocation % DigitsForCardDivisor;
                    int iColMax = this.RecordLength;

                    // Moving onto column 0 of a new card breaks the run, so counting starts again
                    // there.
                    if (iColumnLoop <= 0)
                    {
                        iLocation++;
                        iUsed = 0; //start from beginning on new card
                    }
                    else if (iColumnLoop > iColMax) // bad column request
                    {
                        iLocation = (iCardLoop + 1) * DigitsForCardDivisor + 1; // first of next card
                        iUsed = 0;
                    }
                    else if (
                            (!string.IsNullOrEmpty(JobName) && LocationJob > 0 &&
                                iColumnLoop >= LocationJob && iColumnLoop < LocationJob + JobName.Length)
                                || (WidthSerial > 0 && LocationSerial > 0 &&
                                  iColumnLoop >= LocationSerial && iColumnLoop <= LocationSerialEnd)
                                || (WidthCard > 0 && LocationCard > 0 &&
                                  iColumnLoop >= LocationCard && iColumnLoop < LocationCard + WidthCard))
                    {
                        iLocation++;
                        iUsed = 0; //start from beginning on new card
                    }
                    else
                    {
                        //No Globals in segment yet
                        iUsed++;

                        // dataLocationNext is updated at the start of each new run, so on return
                        // it holds the first column of the run that was long enough.
                        if (iUsed == 1) // wdt-11 set first location
                        {
                            dataLocationNext = iLocation;
                        }

                        if (iUsed >= howMany)
                        {
                            break;
                        }

                        iLocation++;
                    }
                }
                else //Not Card
                {
                    // Outside card format only the job and serial ranges are reserved, and they
                    // are counted from position 1 of the record.
                    if (
                        (
                            !string.IsNullOrEmpty(JobName) && LocationJob > 0 &&
                            iLocation >= LocationJob && iLocation < LocationJob + JobName.Length)
                            || (WidthSerial > 0 && LocationSerial > 0
                               && iLocation >= LocationSerial && iLocation <= LocationSerialEnd))
                    {
                        iLocation++;
                        iUsed = 0; //start from beginning
                    }
                    else
                    {
                        //No globals in segment yet
                        iUsed++;

                        if (iUsed == 1) // wdt-11 set first location
                        {
                            dataLocationNext = iLocation;
                        }

                        if (iUsed >= howMany)
                        {
                            break;
                        }

                        iLocation++;
                    }
                }
            } while (true);

            return true;
        }

        /// <summary>
        ///     Undo last change to an entry
        /// </summary>
        /// <param name="entry">
        ///     Entry
        /// </param>
        /// <returns>
        ///     EntryParts that have been undone
        /// </returns>
        public EntryParts Undo(Entry entry)
        {
            try
            {
                //Check for zero stack
                if (entry.stackForUndo == null || entry.stackForUndo.Count <= 0)
                {
                    return EntryParts.Unknown;
                }

                //POP TOP OF STACK
                UpdateDetails udInFirst = (UpdateDetails) entry.stackForUndo.Pop();

                // For one-response changes, ResponseThatChanged is set before the redo snapshot,
                // so DetailsForUndo captures that response.
                if (Entry.EntryPartIsResponseOne(udInFirst.EntryPart))
                {
                    ResponseOne roIn = (ResponseOne) udInFirst.AsObject; // in prepared for undo

                    QueVarEntry qveThis = (QueVarEntry) entry;
                    qveThis.ResponseThatChanged = roIn.ResponseReal; // just change and set as if it was a normal edit
                }

                //change to preserve undo and make an Redo for it
                if (entry.stackForRedo == null)
                {
                    entry.stackForRedo = new Stack<Object>();
                }

                // The current state is saved before it is overwritten, so undo and redo swap
                // states between the two stacks.
                UpdateDetails udRedo = entry.DetailsForUndo(udInFirst.EntryPart);

                //Push Undo details for later redo
                entry.stackForRedo.Push(udRedo);

                //Do the undo and return the EntryPart changed
                ImplementUndo(entry, udInFirst);
                return udInFirst.EntryPart;
            }
            catch
            {
                return EntryParts.Unknown;
            }
        }

        /// <summary>
        ///     Redo last undone change
        /// </summary>
        /// <param name="entry">
        ///     Entry
        /// </param>
        /// <returns>
        ///     EntryParts that have been redone
        /// </returns>
        public EntryParts Redo(Entry entry)
        {
            try
            {
                //Check for zero array
                if (entry.stackForRedo == null || entry.stackForRedo.Count <= 0)
                {
                    return EntryParts.Unknown;
                }

                //POP TOP OF STACK
                UpdateDetails udInFirst = (UpdateDetails) entry.stackForRedo.Pop();

                if (Entry.EntryPartIsResponseOne(udInFirst.EntryPart))
                {
                    ResponseOne roIn = (ResponseOne) udInFirst.AsObject; // in prepared for undo

                    QueVarEntry qveThis = (QueVarEntry) entry;
                    qveThis.ResponseThatChanged = roIn.ResponseReal; // just change and set as if it was a normal edit
                }

                //change to preserve redo and make an undo for it - wdt-43
                if (entry.stackForUndo == null)
                {
                    entry.stackForUndo = new Stack<Object>();
                }

                UpdateDetails udUndo = entry.DetailsForUndo(udInFirst.EntryPart);

                //Push Undo details for later undo
                entry.stackForUndo.Push(udUndo);

                //Do the redo and return the EntryPart changed
                ImplementUndo(entry, udInFirst);
                return udInFirst.EntryPart;
            }
            catch
            {
                return EntryParts.Unknown;
            }
        }

        //Implement undo/redo
        public void ImplementUndo(Entry entry, UpdateDetails udIn)
        {
            QueVarEntry qve = null;
            QuestionEntry qe = null;
            VariableEntry ve = null;

            if (entry.IsQuestionOrVariable)
            {
                qve = (QueVarEntry) entry;

                if (qve.EntryType == EntryTypes.Question)
                {
                    qe = (QuestionEntry) qve;
                }

                if (qve.EntryType == EntryTypes.Variable)
                {
                    ve = (VariableEntry) qve;
                }
            }


            switch (udIn.EntryPart)
            {
                case EntryParts.AdditionalText:
                    // qe and ve are null unless the entry is a question or a variable. A part that
                    // does not match the entry type throws, and Undo or Redo returns Unknown.
                    qe.AdditionalTextList = (AdditionalTextCollection) udIn.AsObject;
                    break;

                case EntryParts.ArithmeticAndText:
                    SyntaxAndText sat = (SyntaxAndText) udIn.AsObject;
                    ve.DefinitionArithSyntax = sat.Syntax;
                    ve.Text = sat.Text;
                    break;

                case EntryParts.ArithmeticDefinition:
                    ve.DefinitionArithSyntax = udIn.AsString;
                    break;



                case EntryParts.DataLocation:
                    entry.DataLocation = udIn.AsInt;

                    if (entry.EntryType == EntryTypes.Variable)
                    {
                        // Restoring a location also sets StoreInData for variables, so a location
                        // of 0 means it is not stored.
                        ve.StoreInData = entry.DataLocation > 0; //to make sure the setting is OK wdt-q
                    }

                    break;

                case EntryParts.DataLocationPlacement:
                    entry.DataLocationPlacement = (DataLocationPlacements) udIn.AsObject;
                    break;

                case EntryParts.DecimalPlaces:
                    qve.DecimalPlaces = (int) udIn.AsObject;
                    break;

                case EntryParts.EntryValidRange:
                    qe.EntryValidRange = (EntryValidRangeBlock) udIn.AsObject;
                    break;

                case EntryParts.Execute:
                    qe.strProcessRecord = udIn.AsString;
                    break;

                case EntryParts.FilterEntryType:
                    ((FilterEntry) entry).FilterEntryType = (FilterEntryTypes) udIn.AsObject;
                    break;

                case EntryParts.FilterDefinition:
                    ((FilterEntry) entry).DefinitionTestSyntax = udIn.AsString;
                    break;


                case EntryParts.FiltersAppliedBlock:
                    qve.FiltersApplied = (FiltersAppliedBlock) udIn.AsObject;
                    break;

                case EntryParts.FiltersAppliedText:
                    if (udIn.AsString != null)
                    {
                        if (qve.FiltersApplied == null)
                        {
                            qve.FiltersApplied = new FiltersAppliedBlock();
                        }

                        qve.FiltersApplied.BaseText = udIn.AsString;
                    }
                    else
                    {
                        if (qve.FiltersApplied != null)
                        {
                            qve.FiltersApplied.BaseText = null;

                            if (qve.FiltersApplied.BaseCount == 0)
                            {
                                // Once no text and no base filters remain, the block goes back to
                                // null.
                                qve.FiltersApplied = null; // Actually null not empty
                            }
                        }
                    }

                    break;

                case EntryParts.InputFlags:
                    qve.FlagsInputQV = (InputFlags) udIn.AsObject;
                    break;

                case EntryParts.Instruct:
                    qe.Instruct = (TextColourBlock) udIn.AsObject;
                    break;

                case EntryParts.Name:
                    entry.Name = udIn.AsString;
                    break;

                case EntryParts.Picture:
                    qe.strPictureFullPath = udIn.AsString;
                    break;

                case EntryParts.CodeTo:
                    qe.strCodeToEntryName = (String) udIn.AsObject;
                    break;

                case EntryParts.PreSelect:
                    qe.EntryPreSelect = (EntryPreSelectBlock) udIn.AsObject;
                    break;


                case EntryParts.ResponseOneDefinition:
                case EntryParts.ResponseOneFilter:
                case EntryParts.ResponseOneLocation:
                case EntryParts.ResponseOneRouting:
                case EntryParts.ResponseOneSettings:
                case EntryParts.ResponseOneScore:
                case EntryParts.ResponseOneSyntaxAndText:
                case EntryParts.ResponseOneText:
                    ResponseOne roIn = (ResponseOne) udIn.AsObject;

                    if (roIn != null && qve.ResponseList != null)
                    {
                        foreach (Response rWork in qve.ResponseList)
                        {
                            if (rWork == roIn.ResponseReal)
                            {
                                //Copy details to real Response
                                roIn.ResponseClone.CopyResponseTo(rWork);

                                if (roIn.ResponseClone.EntryType == EntryTypes.Question)
                                {
                                    ((QuestionResponse)roIn.ResponseClone).CopyQuestionResponseTo((QuestionResponse)rWork);
                                }
                                else if (roIn.ResponseClone.EntryType == EntryTypes.Variable)
                                {
                                    ((VariableResponse)roIn.ResponseClone).CopyVariableResponseTo((VariableResponse)rWork);
                                }

                                //make sure event handling is activated
                                qve.ResponseThatChanged = rWork;

                                //Can only find one
                                break;
                            }
                        }
                    }

                    break;

                case EntryParts.ResponseList:
                    qve.ResponseList = (ResponseCollection) udIn.AsObject;
                    // A restored list needs renumbering, keys and, under automatic treatment,
                    // locations, as otherwise keys and locations go stale.
                    qve.AllocateResponseNumbers();

                    if (qve.EntryType == EntryTypes.Question)
                    {
                        qe.AllocateResponseKeys(UseAllDigits);

                        //Have to force responses into positions to get all keys right - wdt-15
                        if (DataLocationTreatment == DataLocationTreatments.Automatic)
                        {
                            AllocateResponseLocations(qe);
                        }
                    }

                    break;

                case EntryParts.AnswerType:
                    entry.AnswerType = (AnswerType) udIn.AsObject;
                    break;

                case EntryParts.Routing:
                    qe.RoutingAfter = (RoutingAfterBlock) udIn.AsObject;
                    break;

                case EntryParts.Sizes:
                    qve.EntrySizes = (EntrySizesBlock) udIn.AsObject;
                    break;

                case EntryParts.SyntaxAndText:
                    SyntaxAndText sat2 = (SyntaxAndText) udIn.AsObject;
                    ((FilterEntry) entry).DefinitionTestSyntax = sat2.Syntax;
                    entry.Text = sat2.Text;
                    break;

                case EntryParts.Text:
                    entry.Text = udIn.AsString;
                    break;

                case EntryParts.Settings: // No special action for group at this time
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        ///     Check whether two or more EntryListInfo are numerically consecutive
        /// </summary>
        /// <param name="elic">
        ///     elic
        /// </param>
        /// <returns>
        ///     false if any entry is non consecutive
        /// </returns>
        public bool AreInfoConsectiveEntries(EntryListInfoCollection elic)
        {
            try
            {
                int iPrevBase1 = 0;
                foreach (EntryListInfo eliWork in elic)
                {
                    int iThisBase1 = EntryFindEntryOrNameBase1(eliWork.EntryGet, eliWork.LastKnownBase1);

                    // Any gap or missing entry (position 0) after the first gives false; an empty
                    // or single-item list gives true.
                    if (iPrevBase1 > 0 && iThisBase1 != iPrevBase1 + 1) // were not consecutive so end test
                    {
                        return false;
                    }

                    iPrevBase1 = iThisBase1;
                }

                return true;
            }
            catch
            {
            }

            return false;
        }
    }
}
