using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.Text;
using System.Security.Cryptography;
using System.Globalization;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Class to hold collected data.
    /// </summary>
    public class DataRecordBlock
    {
        /// <summary>
        /// Data held for current project.
        /// </summary>
        public ProjectDetailsPortable pdpMain { get; set; }

        /// <summary>
        /// Data held for current data project.
        /// </summary>
        public ProjectDetailsPortable PdpForData { get; set; }

        /// <summary>
        /// Background worker to use for checking and evaluations.
        /// </summary>
        public BackgroundWorker bwData;

        /// <summary>
        /// Data log to use for checking and evaluations.
        /// </summary>
        public DataLog dlLog;

        /// <summary>
        /// Data log to use for checking and evaluations.
        /// </summary>
        public DataLog dlOpenScanLog;

        /// <summary>
        /// Data table to hold data.
        /// </summary>
        public DataTable DataTable { get; set; }

        /// <summary>
        /// Data set to hold data.
        /// </summary>
        public DataSet DataSet { get; set; }

        /// <summary>
        /// Data table to hold modified data.
        /// </summary>
        public DataTable DtModified { get; set; }

        /// <summary>
        /// Entry data info collection.
        /// </summary>
        public EntryDataInfoCollection edic;

        /// <summary>
        /// The file the data came from.
        /// </summary>
        public SpreadFileDetails sfdVerbatim;

        /// <summary>
        /// Verbatim details for each key.
        /// </summary>
        public VerbatimDetailsCollection vdcVerbatim;

        /// <summary>
        /// The initialisation details.
        /// </summary>
        private readonly InputStartupDetails isd;

        /// <summary>
        /// The columns that can't be changed.
        /// </summary>
        private DataSessionType[] dstColumns;

        /// <summary>
        /// The entries in the data columns.
        /// </summary>
        private EntryCollection ecInColumn;

        /// <summary>
        /// Answer count array.
        /// </summary>
        public DataRecordAnswerCount[] dracArray { get; set; }

        /// <summary>
        /// Column for each entry.
        /// </summary>
        public int[] ColumnsInData { get; set; }

        /// <summary>
        /// Whether entry to be edit checked.
        /// </summary>
        public bool[] CheckEntryArray { get; set; }

        /// <summary>
        /// The file the data came from.
        /// </summary>
        private SpreadFileDetails sfdData;

        /// <summary>
        /// Indices of verbatim entries. 1-based.
        /// </summary>
        public System.Collections.ObjectModel.Collection<int> cintVerbatimBase1;

        /// <summary>
        /// The file the data came from.
        /// </summary>
        public SpreadFileDetails sfd
        {
            get { return sfdData; }
            set
            {
                sfdData = value;
                // Setting a non-null file also makes its full file name the DataName, which
                // MakeDataSet turns into the table name. Assigning null keeps the previous name.
                if (sfdData != null)
                {
                    dataName = sfdData.StrFullFileName;
                }
            }
        }

        /// <summary>
        /// The data edit checks requested to be performed..
        /// </summary>
        private DataEditChecks dec;

        /// <summary>
        /// How many entries have data stored.
        /// </summary>
        private int entriesWithData;

        /// <summary>
        /// How many entries have data stored.
        /// </summary>
        public int EntriesWithData
        {
            // Filled from edic.EntriesWithData at the end of MakeDataSet and reset to zero by
            // ClearDataSet. DataRowToInputRecordInfo adds it to FixedColumns.Count to size arrays
            // that are indexed by table column.
            get { return entriesWithData; }
        }

        /// <summary>
        /// Data Edit Checks to be performed?
        /// </summary>
        public DataEditChecks DataEditChecks
        {
            // Set by CheckDataPrepare and reset to None by ClearChecks. The flags decide which
            // counted faults are also logged and whether Clean erases faulty values.
            get { return dec; }
        }

        /// <summary>
        /// The file number.
        /// </summary>
        private int fileNumber;

        /// <summary>
        /// The file number.
        /// </summary>
        public int FileNumber
        {
            // Set by LoadDataPrepare and written into column 0 of every row that
            // LoadDataBackground and CSVGetData create, so it forms the first part of the table's
            // primary key.
            get { return fileNumber; }
        }

        /// <summary>
        /// The entry collection being used for data edit checking.
        /// </summary>
        public EntryCollection EntryCollection
        {
            // Always reads PdpForData.Entries. After PrepareForReload swaps PdpForData, its
            // indices only line up with ColumnsInData once MakeDataSet has been run again on the
            // new collection.
            get { return PdpForData.Entries; }
        }

        /// <summary>
        /// The data name.
        /// </summary>
        private string dataName;

        /// <summary>
        /// The data name.
        /// </summary>
        public string DataName
        {
            // Updated by the sfd and RawDataDetails setters whenever a non-null source is
            // assigned. MakeDataSet passes it through GetDataName.FromFileName to name the table.
            get { return dataName; }
            set { dataName = value; }
        }

        /// <summary>
        /// Verbatim File is being used.
        /// </summary>
        public bool UsingVerbatimFile = false;

        /// <summary>
        /// Whether the verbatim output has a verbatim entry column.
        /// </summary>
        public bool hasVerbatimEntryColumn;

        /// <summary>
        /// Whether the data is being loaded to build a CATI sample file.
        /// </summary>
        public bool BuildingSampleForCATI;

        /// <summary>
        /// The last entry found in the CSV file. 1-based.
        /// </summary>
        public int LastEntryInCSVBase1;

        /// <summary>
        /// Whether the data has been changed by the edit checks.
        /// </summary>
        private bool dataChanged;

        /// <summary>
        /// Whether the data has been changed by the edit checks.
        /// </summary>
        public bool HasBeenChanged
        {
            // Loaders and checks set the flag when they log a cell problem, erase a value or
            // rewrite one. Only ClearAll and this setter clear it.
            get { return dataChanged; }
            set { dataChanged = value; }
        }

        /// <summary>
        /// Whether the data is to be checking only the actual data to be used.
        /// </summary>
        private bool selectedOnly;

        /// <summary>
        /// Whether the zzz entry checks are required.
        /// </summary>
        private bool checkZZZ;

        /// <summary>
        /// Whether the current answer says it is Close/Ineligible.
        /// </summary>
        public bool CloseOrIneligible = false;

        /// <summary>
        /// Whether data has been stoped by user.
        /// </summary>
        private bool wasStopped;

        /// <summary>
        /// Whether data has been stoped by user.
        /// </summary>
        public bool WasStopped
        {
            // Becomes true when a load or check loop finds CancellationPending. LoadDataPrepare
            // and PrepareForReload clear it; CheckDataPrepare does not.
            get { return wasStopped; }
        }

        /// <summary>
        /// Whether the data has faults that need to be reloaded.
        /// </summary>
        private bool needsReloading = false;

        /// <summary>
        /// Whether the data has faults that need to be reloaded.
        /// </summary>
        public bool NeedsReloading
        {
            get { return needsReloading; }
            set { needsReloading = value; }
        }

        /// <summary>
        /// Data is to load zero's that are not referenced.
        /// </summary>
        private DataNotReferenced dnr;


        /// <summary>
        /// Counts cells that failed to parse during CSV or raw loading. Like responseMulti and
        /// notReferenced, it is a load-time counter: ClearChecks leaves it alone and only ClearAll
        /// resets it.
        /// </summary>
        private long faulty = 0;

        /// <summary>
        /// How many Faulty errors have occurred;
        /// </summary>
        public long Faulty
        {
            get { return faulty; }
            set { faulty = value; }
        }


        /// <summary>
        /// Incremented by LoadRawQuestion when a Single answer read from individual code locations
        /// finds more than one code set in one record.
        /// </summary>
        private long responseMulti = 0;

        /// <summary>
        /// How many ResponseMulti errors have occurred;
        /// </summary>
        public long ResponseMulti
        {
            get { return responseMulti; }
            set { responseMulti = value; }
        }

        /// <summary>
        /// Incremented by CheckSerialRaw when a Hold filter that is being checked evaluates true
        /// for a row. This counter and the ones below go up whether or not the matching
        /// DataEditChecks flag asks for a log item.
        /// </summary>
        private long hold = 0;

        /// <summary>
        /// How many Hold errors have occurred;
        /// </summary>
        public long Hold
        {
            get { return hold; }
            set { hold = value; }
        }

        /// <summary>
        /// Counted by CheckQuestion for unfiltered questions left without an answer. It is also
        /// counted for answers reduced to only the reject response when the empty-with-reject
        /// checks are on.
        /// </summary>
        private long empty = 0;

        /// <summary>
        /// How many Empty errors have occurred;
        /// </summary>
        public long Empty
        {
            get { return empty; }
            set { empty = value; }
        }

        /// <summary>
        /// Counted by CheckQuestion when a question that its filters exclude still holds data after
        /// any stored reject response has been removed.
        /// </summary>
        private long notEmpty = 0;

        /// <summary>
        /// How many Not Empty errors have occurred;
        /// </summary>
        public long NotEmpty
        {
            get { return notEmpty; }
            set { notEmpty = value; }
        }

        /// <summary>
        /// Counted by CheckResponse when a response number is not in the entry's response list, or
        /// when the entry has no list to choose from.
        /// </summary>
        private long responseOutOfRange = 0;

        /// <summary>
        /// How many Response Out Of Range errors have occurred;
        /// </summary>
        public long ResponseOutOfRange
        {
            get { return responseOutOfRange; }
            set { responseOutOfRange = value; }
        }

        /// <summary>
        /// Counted by CheckResponse when the response found is marked PrintOnly.
        /// </summary>
        private long responseInvalid = 0;

        /// <summary>
        /// How many Response Invalid errors have occurred;
        /// </summary>
        public long ResponseInvalid
        {
            get { return responseInvalid; }
            set { responseInvalid = value; }
        }

        /// <summary>
        /// Counted by CheckResponse when the response's own filter, or an entry-level Responses or
        /// NotResponses filter, excludes that response for the row.
        /// </summary>
        private long responseFiltered = 0;

        /// <summary>
        /// How many Response Filtered errors have occurred;
        /// </summary>
        public long ResponseFiltered
        {
            get { return responseFiltered; }
            set { responseFiltered = value; }
        }

        /// <summary>
        /// Counted by CheckResponse for responses flagged RefuseInput.
        /// </summary>
        private long responseRefused = 0;

        /// <summary>
        /// How many Response Refused errors have occurred;
        /// </summary>
        public long ResponseRefused
        {
            get { return responseRefused; }
            set { responseRefused = value; }
        }

        /// <summary>
        /// Counted by CheckResponse for responses whose text is null or empty.
        /// </summary>
        private long responseUnallocated = 0;

        /// <summary>
        /// How many Response Unallocated errors have occurred;
        /// </summary>
        public long ResponseUnallocated
        {
            get { return responseUnallocated; }
            set { responseUnallocated = value; }
        }

        /// <summary>
        /// Counted by CheckQuestion, which writes the field directly, each time its removal loop
        /// meets a SingleOnly response among two or more kept Multi answers.
        /// </summary>
        private long responseSingleOnly = 0;

        /// <summary>
        /// How many Response Single Only errors have occurred;
        /// </summary>
        public long ResponseSingleOnly
        {
            get { return responseSingleOnly; }
            set { responseSingleOnly = value; }
        }

        /// <summary>
        /// Counted by LoadSerialRaw for each record position still marked after every entry has
        /// claimed its locations. This happens only when DataNotReferenced asks for counting.
        /// </summary>
        private long notReferenced = 0;

        /// <summary>
        /// How many Not Referenced errors have occurred;
        /// </summary>
        public long NotReferenced
        {
            get { return notReferenced; }
            set { notReferenced = value; }
        }

        /// <summary>
        /// Counted for Date or Time values that do not convert while loading. CheckQuestion also
        /// counts numeric, date, time and float answers outside their valid range or data width.
        /// </summary>
        private long valueOutOfRange = 0;

        /// <summary>
        /// How many Value Out Of Range errors have occurred;
        /// </summary>
        public long ValueOutOfRange
        {
            get { return valueOutOfRange; }
            set { valueOutOfRange = value; }
        }

        /// <summary>
        /// The data for the raw input file.
        /// </summary>
        private object rdd;

        #region Raw Data Functions
        // Functions to check and sanitise data records
        /// <summary>
        /// Constructor. Sets ProjectDetailsPortable and prepares the data project.
        /// </summary>
        /// <param name="pdpIn">Project Details.</param>
        public DataRecordBlock(ProjectDetailsPortable pdpIn)
        {
            // pdpMain keeps the project as given. Apart from reloads, it is read only for the
            // serial entry in CSVGetData and for the selected-entry list in CheckEntryListSet.
            pdpMain = pdpIn;
            // Every column map, load and check in this class works on PdpForData, the result of
            // CloneForData, rather than on pdpMain.
            PdpForData = pdpMain.CloneForData(false);
            // Special response numbers are gathered on the data entries here, and again by
            // CheckDataPrepare before each check run.
            PdpForData.Entries.GetAllSpecialResponseNumbers();
            // edic is indexed in step with PdpForData.Entries, and MakeDataSet reads each entry's
            // data column and column type from it. It therefore has to be rebuilt whenever
            // PdpForData is replaced, as PrepareForReload does.
            edic = new EntryDataInfoCollection(PdpForData);
            // isd supplies the machine name, user name, date and time that SetSessionForRow writes
            // into empty ZZZ session columns. It is set once here, so every row filled in one
            // session gets the same values.
            isd = DataStartup.SetStartupInfo(null);
        }

        /// <summary>
        /// Whether there are duplicate serial numbers.
        /// </summary>
        public bool HasDuplicateSerials { get; set; }

        /// <summary>
        /// Clear everything.
        /// </summary>
        public void ClearAll()
        {
            // Raw source files are released before the spreadsheet source is closed. sfdData is
            // cleared directly rather than through the sfd setter, so DataName keeps its last
            // value.
            ClearRaw();
            if (sfdData != null)
            {
                sfdData.CloseAll();
                sfdData = null;
            }
            // With dlLog set to null, a new log must be assigned before the next load or check,
            // since those methods write to dlLog without testing it.
            CheckEntryArray = null;
            dlLog = null;
            HasDuplicateSerials = false;
            dataChanged = false;
            // faulty, responseMulti and notReferenced are load-time counters that ClearChecks
            // leaves alone, so ClearAll resets them itself.
            faulty = 0;
            responseMulti = 0;
            notReferenced = 0;
            // Next, the check counters and check flags go back to their defaults, and ClearDataSet
            // drops the table and every column map.
            ClearChecks();
            ClearDataSet();
            HasDuplicateSerials = false;
            dataChanged = false;
            faulty = 0;
            responseMulti = 0;
            notReferenced = 0;
            ClearChecks();
        }

        /// <summary>
        /// Clear DataTable and everything connected with the data.
        /// </summary>
        public void ClearDataSet()
        {
            // The table is disposed before its reference is dropped; the DataSet that holds it is
            // disposed next.
            if(DataTable != null)
            {
                DataTable.Dispose();
                DataTable = null;
            }
            if(DataSet != null)
            {
                DataSet.Dispose();
                DataSet = null;
            }
            // After this, every method that indexes ColumnsInData, dstColumns or ecInColumn needs
            // MakeDataSet to run again first, because those arrays are now null.
            ColumnsInData = null;
            dracArray = null;
            dstColumns = null;
            entriesWithData = 0;
            // ecInColumn is emptied before its reference is dropped.
            if (ecInColumn != null)
            {
                ecInColumn.Clear();
                ecInColumn = null;
            }
        }

        /// <summary>
        /// Clear checks.
        /// </summary>
        public void ClearChecks()
        {
            // Resets only what edit checks change: the requested checks, the selected-only switch
            // and the check counters.
            dec = DataEditChecks.None;
            selectedOnly = false;
            hold = 0;
            empty = 0;
            notEmpty = 0;
            responseOutOfRange = 0;
            responseInvalid = 0;
            responseFiltered = 0;
            responseRefused = 0;
            responseUnallocated = 0;
            responseSingleOnly = 0;
            valueOutOfRange = 0;
        }

        /// <summary>
        /// Create DataRecordBlock with everything except actual data. Used for consistency check subset.
        /// </summary>
        /// <returns></returns>
        public DataRecordBlock CloneLayoutOnly()
        {
            // The initializer runs after the constructor, so the PdpForData assigned here replaces
            // the one the constructor made from its argument. DataTable.Clone copies the columns
            // and primary key but no rows, giving an empty table with the same layout to fill with
            // a subset. ColumnsInData, dstColumns and ecInColumn are assigned from this block, so
            // checks on the new block address the same column positions.
            DataRecordBlock drbNew = new DataRecordBlock(PdpForData)
            {
                // Data
                DataTable = DataTable.Clone(),
                ecInColumn = this.ecInColumn,
                PdpForData = this.PdpForData,
                ColumnsInData = this.ColumnsInData,
                dstColumns = this.dstColumns,
            };
            return drbNew;
        }

        /// <summary>
        /// Clear everything data related to prepare for a reload.
        /// </summary>
        /// <param name="pdpIn"></param>
        public void PrepareForReload(ProjectDetailsPortable pdpIn)
        {
            // Clear current data.
            ClearDataSet();
            // The old table and maps are dropped first. The new project then becomes pdpMain, and
            // a fresh PdpForData and edic are built from it, so MakeDataSet must run again before
            // data can be loaded.
            pdpMain = pdpIn;
            PdpForData = pdpIn.CloneForData(false);
            edic = new EntryDataInfoCollection(PdpForData);
            // With bwData cleared, the next LoadDataPrepare or CheckDataPrepare has to supply the
            // worker; until then, progress reports and cancellation checks are skipped.
            wasStopped = false;
            bwData = null;
        }

        /// <summary>
        /// The data for the raw input file.
        /// </summary>
        public object RawDataDetails
        {
            get
            {
                return rdd;
            }
            set
            {
                // The value is stored before the cast below. Assigning an object that is not a
                // RawDataDetails therefore keeps it in rdd and then throws InvalidCastException;
                // LoadDataBackground and ClearRaw cast it the same way.
                rdd = value;
                if (rdd != null)
                {
                    RawDataDetails rddData = (RawDataDetails)rdd;
                    dataName = rddData.FullFileName;
                }
            }
        }

        /// <summary>
        /// Clear raw data file held as RawDataDetails.
        /// </summary>
        public void ClearRaw()
        {
            // Releases the raw source's files and then disposes it, so a later LoadDataBackground
            // needs a new RawDataDetails assigned first.
            if (rdd != null)
            {
                RawDataDetails rddData = (RawDataDetails)rdd;
                rddData.ClearAllFiles();
                rddData.Dispose();
                rdd = null;
            }
        }

        /// <summary>
        /// Prepare to get data.
        /// </summary>
        /// <param name="fileNumberIn">The number of the file being used.</param>
        /// <param name="dnrIn">Whether to load data that is not referenced.</param>
        /// <param name="bwDataIn">Background worker to use.</param>
        public void LoadDataPrepare(int fileNumberIn, DataNotReferenced dnrIn, BackgroundWorker bwDataIn)
        {
            // Must run before LoadDataBackground. The file number goes into column 0 of each row,
            // dnr controls unreferenced-position tracking, and bwData is used for progress and
            // cancellation.
            wasStopped = false;
            fileNumber = fileNumberIn;
            dnr = dnrIn;
            bwData = bwDataIn;
        }

        /// <summary>
        /// Get raw data. The table should be ready for this to happen.
        /// </summary>
        public void LoadDataBackground()
        {
            // Rebuilds the table layout, then reads every serial held by the raw source in order
            // and turns each into one row through LoadSerialRaw. dlLog and RawDataDetails must be
            // set beforehand.
            try
            {
                // Progress is reported as 0 with the Preparing tag while MakeDataSet rebuilds the
                // layout, then 100 once it is built. It then restarts at 0 with the Extracting tag
                // for the per-line percentages.
                if (bwData != null) bwData.ReportProgress(0, DataReadProgress.Preparing);

                // make the layout of the data table
                MakeDataSet();
                if (bwData != null) bwData.ReportProgress(100);

                // The raw source must be a RawDataDetails; otherwise the cast throws and the outer
                // catch logs it.
                RawDataDetails rddData = (RawDataDetails)rdd;
                long scale = 0;
                if (bwData != null) bwData.ReportProgress(0, DataReadProgress.Extracting);
                for (int iLine = 0; iLine < rddData.RawSerialDetailCollection.Count; iLine++)
                {
                    // An Abort level in the log stops reading. Rows already added are still
                    // accepted, and the duplicate flag is still copied to the log below.
                    if (dlLog.DataLogLevel == DataLogLevels.Abort)
                    {
                        break;
                    }
                    // On cancellation the loop stops, but rows already added stay in the table and
                    // are accepted after the loop.
                    if (bwData != null && bwData.CancellationPending)
                    {
                        wasStopped = true;
                        dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                        break;
                    }

                    try
                    {
                        if (iLine > scale)
                        {
                            // Only update progress every 1%.
                            int percentComplete = iLine * 100 / rddData.RawSerialDetailCollection.Count;
                            if (bwData != null) bwData.ReportProgress(percentComplete);
                            scale = (rddData.RawSerialDetailCollection.Count * (percentComplete + 1) / 100);
                            // Thread.Sleep(0) gives up the rest of the time slice so other threads
                            // can run during a long load.
                            Thread.Sleep(0);
                        }

                        // NewRow only creates a detached row, which joins the table at Rows.Add. A
                        // line that fails to read and hits continue therefore leaves nothing
                        // behind.
                        DataRow datarow = DataTable.NewRow();

                        // Binary and string sources take parallel paths. Each reads the serial,
                        // fills the four leading fixed columns and, when unreferenced data is
                        // tracked, prepares a copy of the record for LoadSerialRaw to mark.
                        if (PdpForData.BinaryDataFormat)
                        {
                            if (!rddData.RawDataGetSerial(DataNeeded.BinaryOnly, iLine, out string serial, out short[] record,
                                out RawSerialDetail rsd))
                            {
                                dlLog.AddItem(DataLogItemTypes.ErrorRawRead, null, null);
                                continue;
                            }

                            // Columns 0 to 2 form the primary key (file, serial, duplicate
                            // sequence). Column 3 starts at 1, which the selection filters in
                            // OutputCSVData and VerbatimMakeData treat as selected.
                            datarow[0] = fileNumber;
                            datarow[1] = rsd.Serial;
                            datarow[2] = rsd.Sequence;
                            datarow[3] = 1;

                            // A sequence above zero means the raw reader has already seen this
                            // serial, so the block is flagged as having duplicates.
                            if (rsd.Sequence > 0)
                            {
                                HasDuplicateSerials = true;
                            }

                            // recordRef is a copy of the record used as a map of unclaimed
                            // positions. LoadSerialRaw later counts every position still non-zero
                            // in it as not referenced, so the job name, serial and card fields are
                            // marked as used through UsedField here, before any entry is read.
                            short[] recordRef = null;
                            if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                            {
                                recordRef = new short[record.Length];
                                record.CopyTo(recordRef, 0);
                                // In card format each card repeats the job, serial and card fields
                                // at its own offset, CardNumberValue × DigitsForCardDivisor. For
                                // example, card 2 with a divisor of 80 starts at 160, so a serial
                                // at location 5 is marked from index 164.
                                if (PdpForData.CardDataFormat)
                                {
                                    foreach (CardNumber cn in PdpForData.CardNumberCollection)
                                    {
                                        int offset = cn.CardNumberValue * PdpForData.DigitsForCardDivisor;
                                        // Locations are 1-based, hence the -1. A location of zero,
                                        // an empty job name or a zero width means the field is
                                        // absent and nothing is marked.
                                        if (PdpForData.LocationJob > 0 && !string.IsNullOrEmpty(PdpForData.JobName))
                                        {
                                            DataConvert.UsedField(recordRef, offset + PdpForData.LocationJob - 1,
                                                PdpForData.JobName.Length);
                                        }
                                        if (PdpForData.LocationSerial > 0 && PdpForData.WidthSerial > 0)
                                        {
                                            DataConvert.UsedField(recordRef, offset + PdpForData.LocationSerial - 1,
                                                PdpForData.WidthSerial);
                                        }
                                        if (PdpForData.LocationCard > 0 && PdpForData.WidthCard > 0)
                                        {
                                            DataConvert.UsedField(recordRef, offset + PdpForData.LocationCard - 1,
                                                PdpForData.WidthCard);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without cards, each field sits once at its own location, and
                                    // there is no card number field to mark.
                                    if (PdpForData.LocationJob > 0 && !string.IsNullOrEmpty(PdpForData.JobName))
                                    {
                                        DataConvert.UsedField(recordRef, PdpForData.LocationJob - 1, PdpForData.JobName.Length);
                                    }
                                    if (PdpForData.LocationSerial > 0 && PdpForData.WidthSerial > 0)
                                    {
                                        DataConvert.UsedField(recordRef, PdpForData.LocationSerial - 1,
                                            PdpForData.WidthSerial);
                                    }
                                }
                            }

                            // Binary records reach LoadSerialRaw through the binary parameters
                            // with the string parameters null; LoadSerialRaw tells the two formats
                            // apart this way.
                            LoadSerialRaw(rsd, dnr, null, null, record, recordRef, dlLog, datarow);
                        }
                        else //it's string data
                        {
                            // For string sources, the string out value is what LoadSerialRaw
                            // receives as the record text, so its character copy below serves as
                            // the map of unclaimed positions.
                            if (!rddData.RawDataGetSerial(DataNeeded.StringOnly, iLine, out string serial,
                                out short[] record, out RawSerialDetail rsd))
                            {
                                dlLog.AddItem(DataLogItemTypes.ErrorRawRead, null, null);
                                continue;
                            }

                            datarow[0] = fileNumber;
                            datarow[1] = rsd.Serial;
                            datarow[2] = rsd.Sequence;
                            datarow[3] = 1;

                            if (rsd.Sequence > 0)
                            {
                                HasDuplicateSerials = true;
                            }

                            char[] recordRef = null;
                            if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                            {
                                recordRef = serial.ToCharArray();
                                if (PdpForData.CardDataFormat)
                                {
                                    foreach (CardNumber cn in PdpForData.CardNumberCollection)
                                    {
                                        int offset = cn.CardNumberValue * PdpForData.DigitsForCardDivisor;
                                        if (PdpForData.LocationJob > 0 && !string.IsNullOrEmpty(PdpForData.JobName))
                                        {
                                            DataConvert.UsedField(recordRef, offset + PdpForData.LocationJob - 1,
                                                PdpForData.JobName.Length);
                                        }
                                        if (PdpForData.LocationSerial > 0 && PdpForData.WidthSerial > 0)
                                        {
                                            DataConvert.UsedField(recordRef, offset + PdpForData.LocationSerial - 1,
                                                PdpForData.WidthSerial);
                                        }
                                        if (PdpForData.LocationCard > 0 && PdpForData.WidthCard > 0)
                                        {
                                            DataConvert.UsedField(recordRef, offset + PdpForData.LocationCard - 1,
                                                PdpForData.WidthCard);
                                        }
                                    }
                                }
                                else
                                {
                                    if (PdpForData.LocationJob > 0 && !string.IsNullOrEmpty(PdpForData.JobName))
                                    {
                                        DataConvert.UsedField(recordRef, PdpForData.LocationJob - 1, PdpForData.JobName.Length);
                                    }
                                    if (PdpForData.LocationSerial > 0 && PdpForData.WidthSerial > 0)
                                    {
                                        DataConvert.UsedField(recordRef, PdpForData.LocationSerial - 1,
                                            PdpForData.WidthSerial);
                                    }
                                }
                            }

                            // String records go through the string parameters, with the binary
                            // ones null.
                            LoadSerialRaw(rsd, dnr, serial, recordRef, null, null, dlLog, datarow);
                        }

                        // The key columns must be unique here: a repeated (file, serial, sequence)
                        // makes Rows.Add throw, and the catch below then ends the load.
                        DataTable.Rows.Add(datarow);
                    }
                    catch (Exception ex)
                    {
                        // An exception on any one line ends the whole load. The method returns
                        // without AcceptChanges and without copying HasDuplicateSerials to the
                        // log.
                        dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "LoadDataBackground", ex);
                        return;
                    }
                }

                // AcceptChanges marks every loaded row as Unchanged, the state the check pass
                // starts from.
                DataTable.AcceptChanges();
                // The log learns about duplicates only after a complete or stopped pass.
                dlLog.HasDuplicateSerials = HasDuplicateSerials;
                if (bwData != null) bwData.ReportProgress(100);
            }
            catch (Exception ex)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "LoadDataBackground", ex);
            }
        }
        #endregion // raw data import

        #region CSVImport
        // functions to load csv data for scripting backup.
        /// <summary>
        /// Test whether the incoming data file is faulty the first time through.
        /// Error is added to the log.
        /// </summary>
        /// <param name="BuildingSampleForCATIIn">False if not to be used CATI sample file.</param>
        public void CSVCheckColumns(bool BuildingSampleForCATIIn)
        {
            try
            {
                // Maps each spreadsheet column to an entry by header name. EntriesBase1 has one
                // slot per column: -1 for unmatched, 0 for the serial column, otherwise the
                // 1-based entry index. EntriesMultiResponse holds the response suffix for a column
                // split out of a Multi, and 0 for the rest. BuildingSampleForCATI and
                // LastEntryInCSVBase1, set here, later limit CheckSerialRaw to the entries found.
                BuildingSampleForCATI = BuildingSampleForCATIIn;
                LastEntryInCSVBase1 = 0;
                // for each column in incoming data, find match in entry list.
                sfdData.EntriesBase1 = new int[sfdData.DtInUse.Columns.Count];
                sfdData.EntriesMultiResponse = new int[sfdData.DtInUse.Columns.Count];

                // Every column starts unmatched, so the second pass can tell which columns still
                // need the Multi-name rule.
                for (int iCSV = 0; iCSV < sfdData.EntriesBase1.Length; iCSV++)
                {
                    sfdData.EntriesBase1[iCSV] = -1;
                }

                // MakeDataSet runs before the mapping because CSVGetData reads ColumnsInData and
                // edic, which MakeDataSet fills. The progress steps 0, 50 and 100 mark the phases.
                if (bwData != null) bwData.ReportProgress(0, DataReadProgress.CSVColumns);

                // make the layout of the data table
                MakeDataSet();
                if (bwData != null) bwData.ReportProgress(50, DataReadProgress.CSVColumns);

                string colName = null;
                string entName = null;
                // hasOldSerial records that the first pass found a serial column under either
                // serial name.
                bool hasOldSerial = false;
                // First pass: exact header matches, ignoring case, against the serial names and
                // against entries that have an answer in data.
                for (int iCSV = 0; iCSV < sfdData.EntriesBase1.Length; iCSV++)
                {
                    colName = sfdData.DtInUse.Columns[iCSV].ColumnName;
                    if (string.Compare(colName, EntryConstants.SerialName, true) == 0
                        || string.Compare(colName, EntryConstants.SerialNameOld, true) == 0)
                    {
                        sfdData.EntriesBase1[iCSV] = 0;
                        hasOldSerial = true;
                        continue;
                    }

                    // The loop does not stop at a match, so if two entries' names differ only in
                    // case, the later one wins. LastEntryInCSVBase1 ends as the highest entry
                    // index matched by any column.
                    for (int ient = 1; ient <= PdpForData.Entries.Count; ient++)
                    {
                        Entry entry = PdpForData.Entries[ient - 1];
                        if (!entry.HasAnswerInData)
                        {
                            continue;
                        }
                        entName = entry.Name;
                        if (string.Compare(entName, colName, true) == 0)
                        {
                            sfdData.EntriesBase1[iCSV] = ient;
                            if (ient > LastEntryInCSVBase1)
                            {
                                LastEntryInCSVBase1 = ient;
                            }
                            // Any matched Verbatim column switches UsingVerbatimFile on, which
                            // lets CheckQuestion report empty verbatim questions.
                            if(entry.AnswerType == AnswerType.Verbatim)
                            {
                                UsingVerbatimFile = true;
                            }
                        }
                    }
                }
                // Second pass: columns still unmatched are tried as one response of a Multi
                // question. Such a column is named as the entry name, then a separator that is not
                // a letter or digit, then a response number.
                for (int iCSV = 0; iCSV < sfdData.EntriesBase1.Length; iCSV++)
                {
                    // Cancelling here stops the mapping. Columns not yet tried stay at -1, and
                    // CSVGetData ignores them.
                    if (bwData != null && bwData.CancellationPending)
                    {
                        wasStopped = true;
                        dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                        break;
                    }

                    if (!hasOldSerial && string.Compare(colName, EntryConstants.SerialNameOld, true) == 0)
                    {
                        sfdData.EntriesBase1[iCSV] = 0;
                        continue;
                    }

                    if (sfdData.EntriesBase1[iCSV] >= 0)
                    {
                        // have existing match
                        continue;
                    }

                    // if MULTI try again.
                    colName = sfdData.DtInUse.Columns[iCSV].ColumnName;

                    // Collects the trailing digits. For Q12_3 the digits are 3, colNameLength
                    // becomes 5 - 2 = 3, and colName[3] is '_', so the stem is Q12. Q123 leaves a
                    // stem length of 0 and is rejected, as is AB7 with a stem length of 1.
                    int colNameLength = colName.Length;
                    string colNameEnd = "";

                    // find number at end of column name
                    for (int i = colNameLength - 1; i >= 0; i--)
                    {
                        if (!char.IsDigit(colName[i]))
                        {
                            break;
                        }
                        colNameEnd = colName[i] + colNameEnd;
                    }
                    if (colNameEnd.Length == 0)
                    {
                        // no number at end
                        continue;
                    }

                    int colMultiIndex = 0;
                    // A suffix too long for int leaves colMultiIndex at 0, and a suffix of 0 gives
                    // 0 too; both fail the test below.
                    int.TryParse(colNameEnd, out colMultiIndex);

                    // find if there's another underscore before that end number.
                    colNameLength -= colNameEnd.Length + 1;
                    // The stem must be at least two characters, and the character before the
                    // digits must not be a letter or digit. So Q5_2 and Q5.2 qualify, but Q52 does
                    // not.
                    if (colNameLength < 2 || colMultiIndex <= 0 || Char.IsLetterOrDigit(colName[colNameLength]))
                    {
                        continue;
                    }

                    // try sub-string and find an exact match.
                    string colNameShorter = colName.Substring(0, colNameLength);

                    // Only an exact, case-insensitive name match qualifies, and the entry must be
                    // a Multi question with at least as many responses as the suffix number.
                    for (int ient = 1; ient <= PdpForData.Entries.Count; ient++)
                    {
                        Entry entry = PdpForData.Entries[ient - 1];
                        if (string.Compare(entry.Name, colNameShorter, true) != 0)
                        {
                            continue;
                        }

                        QuestionEntry qe = entry as QuestionEntry;
                        if (qe != null
                            && qe.AnswerType == AnswerType.Multi
                            && qe.HasOnePlusResponses
                            && colMultiIndex <= qe.ResponseList.Count)

                        {
                            sfdData.EntriesBase1[iCSV] = ient;
                            sfdData.EntriesMultiResponse[iCSV] = colMultiIndex;
                            if (ient > LastEntryInCSVBase1)
                            {
                                LastEntryInCSVBase1 = ient;
                            }
                            // The first qualifying entry wins, and this pass also raises
                            // LastEntryInCSVBase1.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures go to the spreadsheet's own log with the file name, not to dlLog.
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
            }
            // The closing 100% is sent even when an exception or cancellation cut the mapping
            // short.
            if (bwData != null) bwData.ReportProgress(100, DataReadProgress.CSVColumns);
        }

        /// <summary>
        /// Get CSV data from column header names.
        /// Test whether the incoming data file is faulty the first time through.
        /// Error is added to the log.
        /// </summary>
        public void CSVCheckColumnsTripleS()
        {
            try
            {
                // Maps columns by the column numbers stored in the project instead of by header
                // names. Column numbers are 1-based and 0 means none; a number beyond the sheet's
                // column count throws and is logged as a load fault. This mapping does not set
                // BuildingSampleForCATI or UsingVerbatimFile, and LastEntryInCSVBase1 stays at 0.
                LastEntryInCSVBase1 = 0;
                // for each column in incoming data, find match in entry list.
                sfdData.EntriesBase1 = new int[sfdData.DtInUse.Columns.Count];
                sfdData.EntriesMultiResponse = new int[sfdData.DtInUse.Columns.Count];

                for (int iCSV = 0; iCSV < sfdData.EntriesBase1.Length; iCSV++)
                {
                    sfdData.EntriesBase1[iCSV] = -1;
                }

                if (bwData != null) bwData.ReportProgress(0, DataReadProgress.CSVColumns);

                // make the layout of the data table
                MakeDataSet();
                if (bwData != null) bwData.ReportProgress(50, DataReadProgress.CSVColumns);

                // Without a configured serial column no slot is 0, so CSVGetData numbers rows by
                // line instead.
                if(PdpForData.columnCSVSerial > 0)
                {
                    sfdData.EntriesBase1[PdpForData.columnCSVSerial - 1] = 0;
                }

                // Entries without an answer in data, and entries that are not questions, get no
                // column.
                for (int ient = 1; ient <= PdpForData.Entries.Count; ient++)
                {
                    Entry entry = PdpForData.Entries[ient - 1];
                    if(!entry.HasAnswerInData)
                    {
                        continue;
                    }

                    QuestionEntry qe = entry as QuestionEntry;
                    if(qe != null)
                    {
                        if(qe.ColumnCSV > 0)
                        {
                            // If two entries name the same column, the later one wins.
                            sfdData.EntriesBase1[qe.ColumnCSV - 1] = ient;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
            }
            if (bwData != null) bwData.ReportProgress(100, DataReadProgress.CSVColumns);
        }

        /// <summary>
        /// Get CSV data background
        /// </summary>
        /// <param name="IsTripleS">True if TripleS header has been used.</param>
        public void CSVGetData(bool IsTripleS)
        {
            // Copies each spreadsheet row into a new table row. It assigns the key columns,
            // resolves serials and duplicates, then converts every mapped question cell. It
            // expects a column mapping from CSVCheckColumns or CSVCheckColumnsTripleS, which also
            // built the table.
            try
            {
                long dataCount = sfdData.DtInUse.Rows.Count;
                long scale = (dataCount + 99) / 100;
                if (scale <= 0)
                {
                    scale = 1;
                }
                long nextPercentChangeRow = 0;
                if (bwData != null)
                {
                    bwData.ReportProgress(0, DataReadProgress.CSVData);
                }
                // Serials must parse as long and lie in 1..serialMax, the bound
                // General.MaxIntegerInData gives for WidthSerial. Anything else is logged against
                // the serial entry.
                long serialMax = General.MaxIntegerInData(PdpForData.WidthSerial);

                // Built from pdpMain only to name the serial in log items.
                Entry serialEntry = pdpMain.MakeSerialEntry();
                int serialFaulty = 0;
                int serialIndex = -1;
                // serialIndex is the first column mapped to 0; -1 means the sheet has no serial
                // column.
                for (int iCSV = 0; iCSV < sfdData.EntriesBase1.Length; iCSV++)
                {
                    int csvBase1 = sfdData.EntriesBase1[iCSV];
                    if (csvBase1 == 0)
                    {
                        serialIndex = iCSV;
                        break;
                    }
                }
                // serialChecker maps each serial seen to one of two values: -(row index + 1) of
                // its first row while that row is still unmarked, or the last sequence handed out.
                // Example: serial 42 first at table row 0 stores -1. At its next appearance, row 0
                // gets sequence 1 and the new row gets 2; a third appearance gets 3.
                Dictionary<long, int> serialChecker = new Dictionary<long, int>();
                for (int iLine = 0; iLine < sfdData.DtInUse.Rows.Count; iLine++)
                {
                    // An Abort level in the log, or a cancellation, stops the loop. Rows added so
                    // far are kept and accepted.
                    if (dlLog.DataLogLevel == DataLogLevels.Abort)
                    {
                        break;
                    }

                    //see if worker has cancelled
                    if (bwData != null && bwData.CancellationPending)
                    {
                        wasStopped = true;
                        dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                        break;
                    }

                    // Uses the same 1% progress throttle as the raw load, with
                    // nextPercentChangeRow as the row index after which the next report is sent.
                    if (iLine > nextPercentChangeRow)
                    {
                        // Only update progress every 1%.
                        int percentComplete = iLine * 100 / sfdData.DtInUse.Rows.Count;
                        if (bwData != null)
                        {
                            bwData.ReportProgress(percentComplete, DataReadProgress.CSVData);
                        }
                        percentComplete++;
                        nextPercentChangeRow = (sfdData.DtInUse.Rows.Count * percentComplete / 100);
                        Thread.Sleep(0);
                    }
                    DataRow datarow = sfdData.DtInUse.Rows[iLine];
                    DataRow newdatarow = DataTable.NewRow();
                    // Edits on the new row stay open until EndEdit, after all its cells are set.
                    newdatarow.BeginEdit();
                    DataRow dataposrow = null;
                    try
                    {
                        // Defaults are serial 0, sequence 0 and selected 1; the serial and
                        // sequence are replaced below.
                        newdatarow[0] = fileNumber;
                        newdatarow[1] = 0;
                        newdatarow[2] = 0;
                        newdatarow[3] = 1;

                        bool serialSet = false;
                        long sSerial = 0;
                        if (serialIndex >= 0)
                        {
                            if (datarow[serialIndex] != DBNull.Value)
                            {
                                string serialString = GetCell.GetStringFromDR(datarow[serialIndex]);
                                if (long.TryParse(serialString, out sSerial)
                                     && sSerial > 0 && sSerial <= serialMax)
                                {
                                    newdatarow[1] = sSerial;
                                    serialSet = true;
                                }
                            }
                            // A missing or bad serial leaves serial 0 and uses the running count
                            // of bad serials as the sequence. This gives keys (0,1), (0,2) and so
                            // on, so these rows never collide with each other or with valid
                            // serials, which are at least 1.
                            if (!serialSet)
                            {
                                dlLog.AddItem(DataLogItemTypes.ErrorValueOutOfRange, null, serialEntry);
                                serialFaulty++;
                                newdatarow[2] = serialFaulty;
                            }
                        }
                        else
                        {
                            // With no serial column, the 1-based line number becomes the serial.
                            newdatarow[1] = iLine+1;
                        }

                        // Only valid serials take part in duplicate tracking.
                        if (serialSet)
                        {
                            // A first sighting stores the negative of (Rows.Count + 1); Rows.Count
                            // is the index this row gets when it is appended at the end of the
                            // iteration.
                            if (serialChecker.TryGetValue(sSerial, out int iPos))
                            {
                                HasDuplicateSerials = true;
                                // The earlier row is still at its recorded index because rows are
                                // only appended. It is reopened, given sequence 1, and closed
                                // after this row's cells are done.
                                if (iPos < 0)
                                {
                                    // if first time for this serial, mark the original row too.
                                    dataposrow = DataTable.Rows[-iPos - 1];
                                    dataposrow.BeginEdit();
                                    dataposrow[2] = 1;
                                    iPos = 2;
                                }
                                else
                                {
                                    iPos++;
                                }

                                // update checker with new sequence.
                                serialChecker[sSerial] = iPos;
                                newdatarow[2] = iPos;

                                // add duplicate log item.
                                RawSerialDetail rsd = new RawSerialDetail(sSerial, iLine);
                                // Each repeat is logged as a duplicate, with its serial and line
                                // index.
                                dlLog.AddItem(DataLogItemTypes.ErrorRawRead, rsd, null, AllTexts.ERR_Serial_Duplicate);
                            }
                            else
                            {
                                // no checker for this loaded, but won't exist for second entry... so flag it as negative so that we'll change it next time.
                                serialChecker.Add(sSerial, -DataTable.Rows.Count - 1);
                            }
                        }

                        // rsdSerial carries the final serial and sequence into every log item for
                        // this row.
                        RawSerialDetail rsdSerial = new RawSerialDetail((long)newdatarow[1], (int)newdatarow[2]);

                        // Only columns mapped to entries (value above 0) are loaded; the serial
                        // column (0) and unmatched columns (-1) are skipped.
                        for (int iCSV = 0; iCSV < sfdData.EntriesBase1.Length; iCSV++)
                        {
                            int csvBase1 = sfdData.EntriesBase1[iCSV];
                            if (csvBase1 > 0)
                            {
                                // ColumnsInData and edic are both indexed by 0-based entry, hence
                                // csvBase1 - 1.
                                int dataColumn = ColumnsInData[csvBase1 - 1];
                                EntryDataInfo edi = edic[csvBase1 - 1];
                                Entry entry = edi.entry;
                                // Only Question entries take values from the sheet. Filters and
                                // variables are left for the check pass to compute.
                                if (entry.EntryType == EntryTypes.Question)
                                {
                                    QuestionEntry qe = (QuestionEntry)entry;
                                    DataLogItemTypes dlitThis = DataLogItemTypes.None;
                                    if (datarow[iCSV] != DBNull.Value)
                                    {
                                        // Cells are trimmed, and an empty result leaves the column
                                        // DBNull.
                                        string strCell = GetCell.GetStringFromDR(datarow[iCSV]).Trim();
                                        if (datarow[iCSV] != DBNull.Value && strCell.Length > 0)
                                        {
                                            // Single answers go to LoadCSVSingle, and one-response
                                            // Multi columns go to LoadCSVMulti, which builds up
                                            // the same table cell across columns. Everything else
                                            // goes to LoadCSVQuestion, where IsTripleS decides
                                            // whether a Multi cell is read as a bit string.
                                            if (qe.AnswerType == AnswerType.Single)
                                            {
                                                LoadCSVSingle(rsdSerial, strCell, qe, dataColumn, ref dlitThis, dlLog,
                                                    newdatarow);
                                            }
                                            else
                                            {
                                                if (sfdData.EntriesMultiResponse[iCSV] > 0)
                                                {
                                                    LoadCSVMulti(rsdSerial, sfdData.EntriesMultiResponse[iCSV], strCell,
                                                        qe, dataColumn, ref dlitThis, dlLog, newdatarow);
                                                }
                                                else
                                                {
                                                    LoadCSVQuestion(rsdSerial, strCell, qe, dataColumn, ref dlitThis,
                                                        dlLog, newdatarow, IsTripleS);

                                                }
                                            }

                                            // Any log item from the loaders marks the cell in
                                            // error and flags the data as changed.
                                            if (dlitThis != DataLogItemTypes.None)
                                            {
                                                dataChanged = true;
                                                newdatarow.SetColumnError(dataColumn, DataLogItem.GetRealError(dlitThis));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception while filling a row is logged, and the row is still added
                        // with what it holds.
                        dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "CSVGetData", ex);
                    }
                    // AcceptChanges here commits the reopened earlier row together with every row
                    // added so far.
                    if (dataposrow != null)
                    {
                        dataposrow.EndEdit();
                        DataTable.AcceptChanges();
                    }
                    // A row with any cell error also gets the row-level fault text.
                    if (newdatarow.HasErrors)
                    {
                        newdatarow.RowError = AllTexts.ERR_Data_RowFaulty;
                    }
                    newdatarow.EndEdit();
                    // Rows.Add is outside the row's try, so if it throws, for example on a
                    // repeated key, the outer catch ends the whole load.
                    DataTable.Rows.Add(newdatarow);
                }
                // Commits all loaded rows as Unchanged before checking starts.
                DataTable.AcceptChanges();
            }
            catch (Exception ex)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "CSVGetData", ex);
            }
            if (bwData != null) bwData.ReportProgress(100, DataReadProgress.CSVData);
        }

        /// <summary>
        /// Load question data from CSV cell.
        /// </summary>
        /// <param name="rsd">Raw serial details.</param>
        /// <param name="strCell">Cell text.</param>
        /// <param name="qe">Question entry.</param>
        /// <param name="dataColumn">Column number in data being loaded to.</param>
        /// <param name="dlitThis">Data log item.</param>
        /// <param name="dlLog">Data log.</param>
        /// <param name="datarow">Row being loaded to.</param>
        /// <param name="MultiAsBits">For Multi, read column as binary. CSV files consistent aproach.</param>
        private void LoadCSVQuestion(RawSerialDetail rsd, string strCell, QuestionEntry qe, int dataColumn,
            ref DataLogItemTypes dlitThis, DataLog dlLog, DataRow datarow, bool MultiAsBits)
        {
            try
            {
                // Converts one trimmed cell into the value stored for its answer type. Problems
                // raise the counters and set dlitThis, which the caller uses to mark the cell.
                // CSVGetData sends Single answers to LoadCSVSingle, so the Single case here is not
                // reached from it.
                strCell = strCell.Trim();
                if (!string.IsNullOrEmpty(strCell))
                {
                    int iVal = 0;
                    long lVal = 0;
                    double dVal = 0;
                    switch (qe.AnswerType)
                    {
                        case AnswerType.Single:
                            if (int.TryParse(strCell, out iVal))
                            {
                                // 0 is kept only when some response is numbered 0; otherwise the
                                // cell stays empty and nothing is logged.
                                if (iVal == 0)
                                {
                                    if (qe.ResponseList.FindIndexOfNumber(0) >= 0)
                                    {
                                        // zero found in response list.
                                        datarow[dataColumn] = iVal;
                                    }
                                }
                                else
                                {
                                    datarow[dataColumn] = iVal;
                                }
                            }
                            else
                            {
                                Faulty++;
                                dlitThis = DataLogItemTypes.ErrorFaulty;
                                dlLog.AddItem(dlitThis, rsd, qe as Entry);
                            }
                            break;

                        case AnswerType.Multi:
                            // A cell of exactly 0 means no responses.
                            if (strCell != "0")
                            {
                                // In bit mode each character is one response position: '1' for
                                // chosen, '0' or space for not chosen. For example, 0101 stores
                                // responses 2 and 4. A string with no '1' returns and leaves the
                                // cell empty; any other character drops through to the number-list
                                // parse below.
                                if (MultiAsBits)
                                {
                                    // treat as bits if binary column

                                    bool isBits = true;
                                    int iPos = 0;
                                    foreach (char ch in strCell)
                                    {
                                        switch (ch)
                                        {
                                            case '1':
                                                iPos++;
                                                break;
                                            case '0':
                                            case ' ':
                                                break;
                                            default:
                                                isBits = false;
                                                break;
                                        }
                                        if (!isBits)
                                        {
                                            break;
                                        }
                                    }

                                    if (isBits)
                                    {
                                        if (iPos == 0)
                                        {
                                            return;
                                        }
                                        int[] multiToStore = new int[iPos];
                                        iPos = 0;
                                        for (int i = 0; i < strCell.Length; i++)
                                        {
                                            if (strCell[i] == '1')
                                            {
                                                multiToStore[iPos++] = i + 1;
                                            }
                                        }
                                        datarow[dataColumn] = DataConvert.PutMultiToData(multiToStore);
                                        return;
                                    }
                                }

                                // The cell is parsed as a list of numbers. When the parser reports
                                // a fault it is logged, but whatever was parsed is still stored.
                                int[] iArrVal = DataConvert.GetMultiIntFromData(strCell, out bool bFaulty);
                                if (bFaulty)
                                {
                                    Faulty++;
                                    dlitThis = DataLogItemTypes.ErrorFaulty;
                                    dlLog.AddItem(dlitThis, rsd, qe as Entry);
                                }
                                datarow[dataColumn] = DataConvert.PutMultiToData(iArrVal);
                            }
                            break;

                        case AnswerType.Integer:
                        case AnswerType.Date:
                        case AnswerType.Time:
                            lVal = 0;
                            // Numeric cells: Integer values are stored as long, and Date and Time
                            // numbers are converted through DataConvertDT. Values of 0 or less are
                            // left empty silently, and values that do not convert are logged as
                            // out of range.
                            if (long.TryParse(strCell, out lVal))
                            {
                                if (qe.AnswerType == AnswerType.Integer)
                                {
                                    datarow[dataColumn] = lVal;
                                }
                                else if (qe.AnswerType == AnswerType.Date)
                                {
                                    if (lVal <= 0)
                                    {
                                        //log not necessary not to have a date.
                                    }
                                    else if (DataConvertDT.YYYYMMDDToDateTime(lVal, out DateTime dtVal))
                                    {
                                        datarow[dataColumn] = dtVal;
                                    }
                                    else
                                    {
                                        ValueOutOfRange++;
                                        dlitThis = DataLogItemTypes.ErrorValueOutOfRange;
                                        dlLog.AddItem(dlitThis, rsd, qe as Entry, lVal.ToString());
                                    }
                                }
                                else if (qe.AnswerType == AnswerType.Time)
                                {
                                    if (lVal <= 0)
                                    {
                                        //log not necessary not to have a time.
                                    }
                                    else if (DataConvertDT.HHMMSSToDateTime(lVal, out DateTime dtVal))
                                    {
                                        datarow[dataColumn] = dtVal;
                                    }
                                    else
                                    {
                                        ValueOutOfRange++;
                                        dlitThis = DataLogItemTypes.ErrorValueOutOfRange;
                                        dlLog.AddItem(dlitThis, rsd, qe as Entry, lVal.ToString());
                                    }
                                }
                            }
                            else
                            {
                                // Non-numeric cells: U or u means unknown and is left empty
                                // without a log. Dates and times are parsed with the current
                                // culture. Anything that does not parse, and any non-numeric
                                // Integer, counts as faulty.
                                bool isParsed = false;
                                if (strCell != "U"
                                    && strCell != "u")
                                {
                                    DateTime dtValue = DateTime.MinValue;
                                    if (qe.AnswerType == AnswerType.Date)
                                    {
                                        DateTime.TryParse(strCell, NumberFormatInfo.CurrentInfo, DateTimeStyles.None,
                                            out dtValue);
                                        // TryParse sets MinValue when it fails, so MinValue serves
                                        // as the failure test; only the date part is stored.
                                        if (dtValue != DateTime.MinValue)
                                        {
                                            datarow[dataColumn] = dtValue.Date;
                                            isParsed = true;
                                        }
                                    }
                                    else if (qe.AnswerType == AnswerType.Time)
                                    {
                                        if (DateTime.TryParse(strCell, NumberFormatInfo.CurrentInfo,
                                            DateTimeStyles.NoCurrentDateDefault, out dtValue))
                                        {
                                            // Times are stored on 1 January of
                                            // EntryConstants.MinimumYear, so only the time of day
                                            // carries meaning.
                                            datarow[dataColumn] =
                                                new DateTime(EntryConstants.MinimumYear, 1, 1, dtValue.Hour, dtValue.Minute, dtValue.Second);
                                            isParsed = true;
                                        }
                                    }
                                    if (isParsed == false)
                                    {
                                        Faulty++;
                                        dlitThis = DataLogItemTypes.ErrorFaulty;
                                        dlLog.AddItem(dlitThis, rsd, qe as Entry);
                                    }
                                }
                            }
                            break;

                        case AnswerType.Float:
                            dVal = 0;
                            // Floats use the current culture, so the decimal separator follows the
                            // machine's settings.
                            if (double.TryParse(strCell, System.Globalization.NumberStyles.Float,
                                System.Globalization.NumberFormatInfo.CurrentInfo, out dVal))
                            {
                                datarow[dataColumn] = dVal;
                            }
                            else
                            {
                                Faulty++;
                                dlitThis = DataLogItemTypes.ErrorFaulty;
                                dlLog.AddItem(dlitThis, rsd, qe as Entry);
                            }
                            break;

                        case AnswerType.Character:
                        case AnswerType.Verbatim:
                            // Text answers are stored as the trimmed cell.
                            datarow[dataColumn] = strCell;
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under this method's name, and the cell keeps whatever was
                // set before.
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "LoadCSVQuestion", ex);
            }
        }

        /// <summary>
        /// Load question data from CSV single cell.
        /// </summary>
        /// <param name="rsd">Raw serial details.</param>
        /// <param name="strCell">Cell text.</param>
        /// <param name="qe">Question entry.</param>
        /// <param name="dataColumn">Column number in data being loaded to.</param>
        /// <param name="dlitThis">Data log item.</param>
        /// <param name="dlLog">Data log.</param>
        /// <param name="datarow">Row being loaded to.</param>
        private void LoadCSVSingle(RawSerialDetail rsd, string strCell, QuestionEntry qe, int dataColumn,
            ref DataLogItemTypes dlitThis, DataLog dlLog, DataRow datarow)
        {
            try
            {
                // Turns a Single cell into a response number. A number in 1..response count is
                // taken as it is; anything else is looked up, ignoring case, in the entry's
                // response texts.
                int iVal = 0;
                int iStore = 0;
                // A non-numeric cell leaves iVal at 0 and goes to the text lookup.
                int.TryParse(strCell, out iVal);

                if (iVal > 0 && iVal <= qe.ResponseList.Count)
                {
                    iStore = iVal;
                }
                else
                {
                    // ensure we have dictionary of response texts
                    if(qe.DictResponseTexts == null)
                    {
                        // The text dictionary is built on first use and then kept on the entry for
                        // later cells.
                        qe.GetValidResponseTexts();
                    }
                    // Keys are matched in lower case, so Yes and YES find the same response.
                    if(qe.DictResponseTexts.TryGetValue(strCell.ToLower(), out int iIndex))
                    {
                        iStore = iIndex;
                    }
                    else
                    {
                        // 0 means no answer and leaves the cell empty without a log. Any other
                        // unknown value is faulty. A positive number, such as 12 with only 8
                        // responses, is still stored so it stays visible, while unknown text
                        // leaves the cell empty.
                        if (strCell != "0")
                        {
                            Faulty++;
                            dlitThis = DataLogItemTypes.ErrorFaulty;
                            dlLog.AddItem(dlitThis, rsd, qe as Entry);
                            if (iVal > 0)
                            {
                                // code not found, but a number - so stick the faulty number in
                                iStore = iVal;
                                datarow[dataColumn] = iStore;
                            }
                        }
                        return;
                    }
                }

                datarow[dataColumn] = iStore;
            }
            catch (Exception ex)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "LoadCSVMulti", ex);
            }
        }

        /// <summary>
        /// Load question data from CSV multi cell.
        /// </summary>
        /// <param name="rsd">Raw serial details.</param>
        /// <param name="resp">Response number from multi.</param>
        /// <param name="strCell">Cell text.</param>
        /// <param name="qe">Question entry.</param>
        /// <param name="dataColumn">Column number in data being loaded to.</param>
        /// <param name="dlitThis">Data log item.</param>
        /// <param name="dlLog">Data log.</param>
        /// <param name="datarow">Row being loaded to.</param>
        private void LoadCSVMulti(RawSerialDetail rsd, int resp, string strCell, QuestionEntry qe, int dataColumn,
            ref DataLogItemTypes dlitThis, DataLog dlLog, DataRow datarow)
        {
            try
            {
                // Handles one column of a Multi split across columns. 0 means not chosen and
                // changes nothing, and 1 means chosen and stores resp, the number from the column
                // name. Any other value is read like a Single cell (number in range, then response
                // text); an unknown value is logged and stored only if it is a positive number.
                if (strCell != "0")
                {
                    int iStore = resp;

                    if (strCell != "1")
                    {
                        int iVal = 0;
                        int.TryParse(strCell, out iVal);

                        if (iVal > 0 && iVal <= qe.ResponseList.Count)
                        {
                            iStore = iVal;
                        }
                        else
                        {
                            // ensure we have dictionary of response texts
                            if (qe.DictResponseTexts == null)
                            {
                                qe.GetValidResponseTexts();
                            }
                            if (qe.DictResponseTexts.TryGetValue(strCell.ToLower(), out int iIndex))
                            {
                                iStore = iIndex;
                            }
                            else
                            {
                                Faulty++;
                                dlitThis = DataLogItemTypes.ErrorFaulty;
                                dlLog.AddItem(dlitThis, rsd, qe as Entry);
                                if (iVal > 0)
                                {
                                    // code not found, but a number - so stick the faulty number in
                                    iStore = iVal;
                                }
                                else
                                {
                                    // nothing different found - don't change anything!
                                    return;
                                }
                            }
                        }
                    }

                    // The number is appended to those already in the cell from earlier columns,
                    // and the list is sorted: an existing 2 5 plus 3 becomes 2 3 5. The new number
                    // is added without checking whether it is already there.
                    int[] existingRespArr = DataConvert.GetMultiIntFromDataQuick(GetCell.GetStringFromDR(datarow[dataColumn]));
                    int[] newRespArr = new int[existingRespArr.Length + 1];
                    existingRespArr.CopyTo(newRespArr, 0);
                    newRespArr[existingRespArr.Length] = iStore;
                    Array.Sort(newRespArr);
                    datarow[dataColumn] = DataConvert.PutMultiToData(newRespArr);
                }
            }
            catch (Exception ex)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "LoadCSVMulti", ex);
            }
        }

        /// <summary>
        /// Removes columns from the CSV input file that has not been used.
        /// </summary>
        /// <param name="howManyToUse">Number of columns to keep in data.</param>
        public void UsedEntriesOnly(int howManyToUse)
        {
            // Drops every entry after the first howManyToUse and rebuilds the entry locations. A
            // count of zero or less, or one not below the entry count, leaves the entries
            // untouched. edic is not rebuilt here, and MakeDataSet indexes it only up to the new
            // entry count.
            if (howManyToUse > 0 && howManyToUse < PdpForData.Entries.Count)
            {
                PdpForData.Entries.RemoveRange(howManyToUse, PdpForData.Entries.Count - howManyToUse);
                PdpForData.EntryLocsReplaceAll();
            }
        }
        #endregion // CSV Functions

        #region DataSet and Checking

        /// <summary>
        /// Make a DataTable set up ready for filling with data from a raw or CSV file for a specific project.
        /// EntryCollection and RawDataDetails should have been set beforehand.
        /// The source can then be added.
        /// </summary>
        public void MakeDataSet()
        {
            // Rebuilds the table layout and every per-entry map from scratch, replacing any
            // previous table reference. The order of PdpForData.Entries fixes the index of every
            // array here.
            CheckEntryArray = new bool[PdpForData.Entries.Count];
            ColumnsInData = new int[PdpForData.Entries.Count];
            dstColumns = new DataSessionType[PdpForData.Entries.Count];
            entriesWithData = 0;

            // ecInColumn receives one entry per table column in column order, including
            // placeholders for the fixed columns. ecInColumn[column] therefore gives the entry
            // behind any table column, which IsTestTrue relies on.
            ecInColumn = new EntryCollection();

            DataSet = new DataSet(AllTexts.CON_Author_XML);
            DataTable = new DataTable(GetDataName.FromFileName(dataName));

            // add columns for file number, serial number and if duplicated. Allow nulls for new records.

            DataColumn fileNumberIn = new DataColumn(AllTexts.CON_DataView_FileNumber, System.Type.GetType("System.Int32"))
            {
                AllowDBNull = true
            };
            // Column 0 holds the file number. Its placeholder VariableEntry keeps ecInColumn in
            // step with the columns.
            DataTable.Columns.Add(fileNumberIn);
            VariableEntry veFile = new VariableEntry()
            {
                Text = AllTexts.CON_DataView_FileNumber
            };
            ecInColumn.Add(veFile);

            DataColumn seridalNo = new DataColumn(AllTexts.CON_Serial_Show, System.Type.GetType("System.Int64"))
            {
                AllowDBNull = true
            };
            // Column 1 holds the serial as Int64, with the project's serial entry as its entry.
            // GetDefinitionArith reads the serial from column 1.
            DataTable.Columns.Add(seridalNo);
            Entry serialEntry = PdpForData.MakeSerialEntry();
            ecInColumn.Add(serialEntry);

            DataColumn fileSequence = new DataColumn(AllTexts.CON_DataView_DuplicateNumber, System.Type.GetType("System.Int32"))
            {
                AllowDBNull = true
            };
            // Column 2 holds the duplicate sequence; in CSV loads it stays 0 for a serial seen
            // once.
            DataTable.Columns.Add(fileSequence);
            VariableEntry ve5 = new VariableEntry()
            {
                Text = AllTexts.CON_DataView_DuplicateNumber
            };
            ecInColumn.Add(ve5);

            DataColumn dataSelected = new DataColumn(AllTexts.CON_DataView_SelectedRow, System.Type.GetType("System.Int32"))
            {
                AllowDBNull = true
            };
            
            // Column 3 is the selected flag that the export methods filter on; the loaders set it
            // to 1.
            DataTable.Columns.Add(dataSelected);
            VariableEntry veSe = new VariableEntry()
            {
                Text = AllTexts.CON_DataView_SelectedRow
            };
            ecInColumn.Add(veSe);

            DataColumn dataInputNo = new DataColumn(AllTexts.CON_DataView_Input, System.Type.GetType("System.Int32"))
            {
                AllowDBNull = true
            };
            dataSelected.AllowDBNull = true;
            // Column 4 holds the input number. No loader in this class fills it, and
            // DataRowToInputRecordInfo reads it as an int.
            DataTable.Columns.Add(dataInputNo);
            VariableEntry veIn = new VariableEntry()
            {
                Text = AllTexts.CON_DataView_Input
            };
            ecInColumn.Add(veIn);

            // The fixed part must match FixedColumns.Count, which DataRowToInputRecordInfo and its
            // array sizes rely on. A mismatch is only logged, not corrected.
            if (ecInColumn.Count != FixedColumns.Count)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "MakeDataSet");
            }

            bool hasSessionFields = false;

            // Each entry either gets the next table column or none, in entry order.
            for (int iCnt = 0; iCnt < PdpForData.Entries.Count; iCnt++)
            {
                Entry entry = PdpForData.Entries[iCnt];
                EntryDataInfo edi = edic[iCnt];

                // Every entry starts checked; CheckEntryListSet narrows this before a check run.
                CheckEntryArray[iCnt] = true;

                // A negative column from edic means the entry has no data column, so it gets no
                // table column. Non-negative values must equal the position the column receives
                // here, since columns are appended in entry order and all later access goes
                // through ColumnsInData.
                ColumnsInData[iCnt] = edi.columnInData;
                if (ColumnsInData[iCnt] < 0)
                {
                    continue;
                }

                // set ZZZ types.
                if (entry.Name.Length >= 6)
                {
                    // Names beginning with ZZZSEQ, ZZZRAN, ZZZUNS, ZZZDTS, ZZZTMS or ZZZCNS, in
                    // any case, mark session columns for SetSessionForRow to fill. Names shorter
                    // than six characters, and all other names, keep the default session type,
                    // which SetSessionForRow skips.
                    string strName = entry.Name.Substring(0, 6).ToUpper();
                    if (strName == "ZZZSEQ")
                    {
                        dstColumns[iCnt] = DataSessionType.ZZZSEQ;
                        hasSessionFields = true;
                    }
                    if (strName == "ZZZRAN")
                    {
                        dstColumns[iCnt] = DataSessionType.ZZZRAN;
                        hasSessionFields = true;
                    }
                    if (strName == "ZZZUNS")
                    {
                        dstColumns[iCnt] = DataSessionType.ZZZUNS;
                        hasSessionFields = true;
                    }
                    if (strName == "ZZZDTS")
                    {
                        dstColumns[iCnt] = DataSessionType.ZZZDTS;
                        hasSessionFields = true;
                    }
                    if (strName == "ZZZTMS")
                    {
                        dstColumns[iCnt] = DataSessionType.ZZZTMS;
                        hasSessionFields = true;
                    }
                    if (strName == "ZZZCNS")
                    {
                        dstColumns[iCnt] = DataSessionType.ZZZCNS;
                        hasSessionFields = true;
                    }
                }

                // create a column to hold the data
                DataColumn newColumn = new DataColumn(entry.Name, edi.dataType)
                {
                    AllowDBNull = true
                };
                // Each column carries its entry in ExtendedProperties under Entry.
                newColumn.ExtendedProperties.Add("Entry", entry);
                // Float columns with decimal places also carry the display format under Format.
                if (entry.AnswerType == AnswerType.Float)
                {
                    QueVarEntry qve = (QueVarEntry)entry;
                    if (qve.DecimalPlaces > 0)
                    {
                        newColumn.ExtendedProperties.Add("Format", qve.FormatForDisplay);
                    }
                }
                // The column's position equals the number of columns already added, which must
                // match the entry's ColumnsInData value.
                DataTable.Columns.Add(newColumn);
                ecInColumn.Add(entry);
            }
            // Without session columns, dstColumns is dropped, which makes SetSessionZZZ return at
            // once.
            if (!hasSessionFields)
            {
                dstColumns = null;
            }

            // number of columns in data
            entriesWithData = edic.EntriesWithData;

            // Set Primary Key as FileNumbeIn + SerialNo + FileSequence
            // This means that the same data file can supply data to separate data tables.
            // The latter file in the list overwrites the former for the same file number, serial and sequence
            DataTable.PrimaryKey = new DataColumn[]
            {
                DataTable.Columns[0],
                DataTable.Columns[1],
                DataTable.Columns[2],
            };

            // Add DataTable to DataSet
            DataSet.Tables.Add(DataTable);
        }

        /// <summary>
        /// Make a data row with the defaults set up already.
        /// </summary>
        /// <param name="Key">The data key for the row.</param>
        /// <param name="dlLog">The data log.</param>
        /// <returns></returns>
        public DataRow MakeDataRow(object[] Key, DataLog dlLog)
        {
            // Builds a detached row for a new record: key columns from Key[0..2], selected set to
            // 1, and every Filter column set to false so filter tests read false rather than
            // DBNull. The caller adds the row. On an exception the log gets an item, and the row
            // comes back as far as it was filled, or null if NewRow failed.
            DataRow drNew = null;
            try
            {
                drNew = DataTable.NewRow();

                // Set Primary Key fields
                drNew[0] = Key[0];
                drNew[1] = Key[1];
                drNew[2] = Key[2];
                drNew[3] = 1;

                // any Filter entries should have values, so they can be used to select Responses.
                for (int iEntry = 0; iEntry < EntryCollection.Count; iEntry++)
                {
                    int dataColumn = ColumnsInData[iEntry];
                    // Columns at 0 or below are skipped, which covers entries with no data column.
                    if (dataColumn <= 0)
                    {
                        continue;
                    }
                    Entry entry = EntryCollection[iEntry];
                    if (entry.EntryType == EntryTypes.Filter)
                    {
                        drNew[dataColumn] = false;
                    }
                }
            }
            catch (Exception ex)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "MakeDataRow", ex);
            }

            return drNew;
        }

        /// <summary>
        /// Prepare to perform edit checks.
        /// </summary>
        /// <param name="selectedIn">Whether checks are to be performed on selected data only.</param>
        /// <param name="checkZZZIn">Whether checks are to be performed on data in entries created by ZZZ commands.</param>
        /// <param name="decIn">The checks to jbe performed.</param>
        /// <param name="bwDataIn">Background worker to use.</param>
        public void CheckDataPrepare(bool selectedIn, bool checkZZZIn, DataEditChecks decIn, BackgroundWorker bwDataIn)
        {
            // Must run before CheckDataBackground. It stores which checks to run, whether to
            // restrict them to selected entries and ZZZ entries, and the worker, and it refreshes
            // the entries' special response numbers.
            selectedOnly = selectedIn;
            dec = decIn;
            checkZZZ = checkZZZIn;
            bwData = bwDataIn;
            EntryCollection.GetAllSpecialResponseNumbers();
        }

        /// <summary>
        /// Perform data edit checks in background.
        /// </summary>
        public void CheckDataBackground()
        {
            // Runs CheckSerialRaw on every row in table order, after CheckEntryListSet has decided
            // which entries are checked.
            try
            {
                long dataCount = DataTable.Rows.Count;
                long scale = (dataCount + 99) / 100;
                if (scale <= 0)
                {
                    scale = 1;
                }
                long nextPercentChangeRow = 0;
                if (bwData != null)
                {
                    bwData.ReportProgress(0, DataCheckProgress.Checking);
                }

                CheckEntryListSet();

                for (int iRow = 0; iRow < DataTable.Rows.Count; iRow++)
                {
                    // An Abort level in the log stops the pass, and rows already checked keep
                    // their results.
                    if (dlLog.DataLogLevel == DataLogLevels.Abort)
                    {
                        break;
                    }
                    // On cancellation the current row and every later one are deleted, walking
                    // from the end so the indices stay valid. AcceptChanges below then removes
                    // them, leaving only rows that were checked.
                    if (bwData != null && bwData.CancellationPending)
                    {
                        wasStopped = true;
                        dlLog.AddItem(DataLogItemTypes.ErrorUserCancelled, null, null);
                        for (int i = DataTable.Rows.Count - 1; i >= iRow; i--)
                        {
                            DataTable.Rows[i].Delete();
                        }
                        break;
                    }

                    try
                    {
                        // Progress is reported about once per percent of rows.
                        if (iRow > nextPercentChangeRow)
                        {
                            // Only update progress every 1%.
                            int percentComplete = iRow * 100 / DataTable.Rows.Count;
                            if (bwData != null)
                            {
                                bwData.ReportProgress(percentComplete, DataCheckProgress.Checking);
                            }
                            percentComplete++;
                            nextPercentChangeRow = (DataTable.Rows.Count * percentComplete / 100);
                            Thread.Sleep(0);
                        }

                        DataRow datarow = DataTable.Rows[iRow];
                        // The serial and sequence cells must be non-null, since they are unboxed
                        // directly to long and int.
                        RawSerialDetail rsdSerial = new RawSerialDetail((long)datarow[1], (int)datarow[2]);

                        // One check object is made per row, and CheckSerialRaw sets its Entry for
                        // each entry in turn.
                        DataRecordQuestionCheck drqc = new DataRecordQuestionCheck(dec, null, rsdSerial, datarow, dlLog);
                        CheckSerialRaw(drqc);
                    }
                    catch (Exception ex)
                    {
                        dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "CheckDataBackground", ex);
                        // An exception on a row ends the pass without AcceptChanges.
                        return;
                    }
                }
                // AcceptChanges commits the check pass's edits and removes rows deleted on
                // cancellation.
                DataTable.AcceptChanges();
                if (bwData != null)
                {
                    bwData.ReportProgress(100, DataCheckProgress.Checking);
                }
            }
            catch (Exception ex)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "CheckDataBackground", ex);
            }
        }

        /// <summary>
        /// Perform data edit check for one serial number.
        /// </summary>
        /// <param name="drqc">Information for edit check.</param>
        public void CheckSerialRaw(DataRecordQuestionCheck drqc)
        {
            // Checks one row entry by entry in collection order, so filters and variables computed
            // earlier in the row are visible to later entries. Errors from an earlier load or
            // check are cleared first, so only this pass's errors remain.
            drqc.DataRow.ClearErrors();
            drqc.DataRow.BeginEdit();

            // CloseOrIneligible is per row. Once CheckResponse meets a close or ineligible
            // response, later entries in the same row are not reported as empty.
            CloseOrIneligible = false;

            for (int iEntry = 0; iEntry < EntryCollection.Count; iEntry++)
            {
                // When building a CATI sample, only entries up to the last one found in the sheet
                // are checked; with LastEntryInCSVBase1 = 10, indices 0 to 9 are checked.
                if (BuildingSampleForCATI && iEntry > LastEntryInCSVBase1 - 1)
                {
                    break;
                }

                int dataColumn = ColumnsInData[iEntry];
                // Entries without a data column have a negative value and are skipped, as are the
                // low fixed column positions.
                if (dataColumn <= 2)
                {
                    continue;
                }

                Entry entry = EntryCollection[iEntry];
                drqc.Entry = entry;
                DataLogItemTypes dlitThis = DataLogItemTypes.None;

                try
                {
                    switch (entry.EntryType)
                    {
                        // A filter's value is computed and stored on every row, even when the
                        // filter is not being checked, because later filter tests read it from the
                        // row. Only the Hold count and log depend on CheckEntryArray.
                        case EntryTypes.Filter:
                            bool rejectNeeded = true;
                            bool resultFilt =
                                IsDefinitionTrue(drqc, "", ((FilterEntry)entry).dtc, ref rejectNeeded, ref dlitThis);
                            drqc.DataRow[dataColumn] = resultFilt;
                            if (CheckEntryArray[iEntry])
                            {
                                if (resultFilt)
                                {
                                    if (((FilterEntry)entry).FilterEntryType == FilterEntryTypes.Hold)
                                    {
                                        Hold++;
                                        if ((drqc.DataEditChecks & DataEditChecks.Hold) != 0)
                                        {
                                            dlitThis = DataLogItemTypes.ErrorHold;
                                            dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry);
                                        }

                                    }
                                }
                            }
                            break;

                        // Questions are validated only when checked. The value goes through a
                        // local so that CheckQuestion can replace or erase it, and it is written
                        // back either way.
                        case EntryTypes.Question:
                            if (CheckEntryArray[iEntry])
                            {
                                object tempObject = drqc.DataRow[dataColumn];
                                CheckQuestion(drqc, ref tempObject, ref dlitThis);
                                drqc.DataRow[dataColumn] = tempObject;
                            }
                            break;

                        // A variable is cleared first and left empty when its filters exclude it,
                        // so values from an earlier pass do not survive.
                        case EntryTypes.Variable:
                            VariableEntry ve = (VariableEntry)entry;
                            drqc.DataRow[dataColumn] = DBNull.Value;
                            bool filtered = IsFiltered(drqc, ref dlitThis);
                            if (!filtered)
                            {
                                switch (ve.AnswerType)
                                {
                                    case AnswerType.Single:
                                        // Single: the first response whose definition is true
                                        // supplies the value, and none true leaves the cell empty.
                                        // rnR is shared across the responses, so a reject test in
                                        // a later response sees whether an earlier definition
                                        // already came out true.
                                        int useResponse = 0;
                                        if (ve.HasOnePlusResponses)
                                        {
                                            bool rnR = true;
                                            foreach (VariableResponse vr in ve.ResponseList.Cast<VariableResponse>())
                                            {
                                                if (IsDefinitionTrue(drqc, "", vr.dtc, ref rnR, ref dlitThis))
                                                {
                                                    useResponse = vr.ResponseNumber;
                                                    break;
                                                }
                                            }
                                        }
                                        if (useResponse > 0)
                                        {
                                            drqc.DataRow[dataColumn] = useResponse;
                                        }
                                        break;

                                    case AnswerType.Multi:
                                        // Multi: every response whose definition is true is
                                        // collected, for example 2 and 5 giving 2 5. More than
                                        // DataRepeats answers are logged as too many when the
                                        // variable is stored in data, but all of them are still
                                        // written.
                                        ResponseNumberValidCollection rnvc = new ResponseNumberValidCollection();
                                        if (ve.HasOnePlusResponses)
                                        {
                                            bool rnR = true;
                                            foreach (VariableResponse vr in ve.ResponseList.Cast<VariableResponse>())
                                            {
                                                if (IsDefinitionTrue(drqc, "", vr.dtc, ref rnR, ref dlitThis))
                                                {
                                                    ResponseNumberValid rnv =
                                                        new ResponseNumberValid(ResponseValids.Valid, vr.ResponseNumber);
                                                    rnvc.Add(rnv);
                                                }
                                            }
                                        }
                                        if (rnvc.Count > 0)
                                        {
                                            if (ve.StoreInData && rnvc.Count > ve.DataRepeats)
                                            {
                                                dlitThis = DataLogItemTypes.ErrorResponseTooMany;
                                                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, rnvc.Count.ToString());
                                            }
                                            StringBuilder stb = new StringBuilder();
                                            foreach (ResponseNumberValid rnv in rnvc)
                                            {
                                                if (stb.Length > 0)
                                                {
                                                    stb.Append(" ");
                                                }

                                                stb.Append(rnv.Number.ToString());
                                            }
                                            drqc.DataRow[dataColumn] = stb.ToString();
                                        }
                                        break;

                                    case AnswerType.Integer:
                                        // Integer: the arithmetic result is stored only if it is
                                        // valid and stays valid after conversion to MRlong. When
                                        // only the conversion fails, the value is logged as out of
                                        // range and the cell stays empty.
                                        MRdouble iTest = GetDefinitionArith(drqc, "", ve.dac, ref dlitThis);
                                        if (iTest.GeneralType == GeneralTypes.ValidValue)
                                        {
                                            MRlong mrl = (MRlong)iTest;
                                            if (mrl.GeneralType == GeneralTypes.ValidValue)
                                            {
                                                drqc.DataRow[dataColumn] = mrl.LongValue;
                                            }
                                            else
                                            {
                                                dlitThis = DataLogItemTypes.ErrorValueOutOfRange;
                                                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, iTest.ToString());
                                            }
                                        }
                                        break;

                                    case AnswerType.Float:
                                        // Float: a valid arithmetic result is stored; otherwise
                                        // the cell stays empty without a log.
                                        if (!filtered)
                                        {
                                            MRdouble fTest = GetDefinitionArith(drqc, "", ve.dac, ref dlitThis);
                                            if (fTest.GeneralType == GeneralTypes.ValidValue)
                                            {
                                                drqc.DataRow[dataColumn] = fTest.DoubleValue;
                                            }
                                        }

                                        break;
                                }
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception on one entry is logged, and the row moves on to the next entry.
                    dlLog.AddItem(DataLogItemTypes.ErrorRawException, drqc.RawSerialDetail, drqc.Entry, ex);
                }

                // Any log item for the entry marks its cell in error.
                if (dlitThis != DataLogItemTypes.None)
                {
                    drqc.DataRow.SetColumnError(dataColumn, DataLogItem.GetRealError(dlitThis));
                    continue;
                }
            }

            // The edit is closed before HasErrors is tested, so the row-level fault text follows
            // its cell errors.
            drqc.DataRow.EndEdit();

            if (drqc.DataRow.HasErrors)
            {
                drqc.DataRow.RowError = AllTexts.ERR_Data_RowFaulty;
            }
        }

        /// <summary>
        /// Check if entry to be checked.
        /// </summary>
        private void CheckEntryListSet()
        {
            // Decides for each entry whether CheckSerialRaw checks it. ZZZ entries are skipped
            // unless checkZZZ is set. With selectedOnly, Hold filters and questions are checked
            // only when pdpMain's selected entry list names them (ignoring case); other filters
            // and all variables keep their default.
            for (int i = 0; i < PdpForData.Entries.Count; i++)
            {
                CheckEntryArray[i] = true;
                Entry entry = PdpForData.Entries[i];
                if (!checkZZZ && entry.IsZZZ)
                {
                    CheckEntryArray[i] = false;
                    continue;
                }
                else
                {
                    if (selectedOnly)
                    {
                        if (entry.EntryType == EntryTypes.Filter)
                        {
                            FilterEntry fe = (FilterEntry)entry;
                            if (fe.FilterEntryType == FilterEntryTypes.Hold)
                            {
                                CheckEntryArray[i] = false;
                                foreach (EntryListInfo eli in pdpMain.EntryListInfoSelected)
                                {
                                    Entry entListIncluded = eli.EntryGet;

                                    if (string.Compare(entListIncluded.Name, entry.Name, true) == 0)
                                    {
                                        CheckEntryArray[i] = true;
                                        break;
                                    }
                                }
                            }
                        }
                        if (entry.EntryType == EntryTypes.Question)
                        {
                            CheckEntryArray[i] = false;
                            foreach (EntryListInfo eli in pdpMain.EntryListInfoSelected)
                            {
                                Entry entListIncluded = eli.EntryGet;

                                if (string.Compare(entListIncluded.Name, entry.Name, true) == 0)
                                {
                                    CheckEntryArray[i] = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check the information in the column is correct for this entry.
        /// Do not reject a Single Question, but reject a Multi (adding it if the multi supplied is empty).
        /// </summary>
        /// <param name="drqc">The data check object.</param>
        /// <param name="objQuestionData">The data in the question.</param>
        /// <param name="dlitThis">The code of the last item in the log.</param>
        public void CheckQuestion(DataRecordQuestionCheck drqc, ref object objQuestionData, ref DataLogItemTypes dlitThis)
        {
            try
            {
                // Validates one question's value in place through objQuestionData, and the last
                // problem logged ends up in dlitThis. Single values must be stored as int and
                // Multi values as a space-separated string, which the casts below rely on.
                QuestionEntry qe = (QuestionEntry)drqc.Entry;

                int resp = -1;
                bool rejectSupp = false;
                // resp is the response number of the reject response, whose 1-based list position
                // is RejectResponseBase1; it stays -1 when there is none. rejectSupp is that
                // response's RejectSupplemental flag.
                if (qe.HasOnePlusResponses && qe.RejectResponseBase1 > 0)
                {
                    resp = qe.ResponseList[qe.RejectResponseBase1 - 1].ResponseNumber;
                    rejectSupp = qe.ResponseList[qe.RejectResponseBase1 - 1].RejectSupplemental;
                }

                bool rejectAdd = false;
                bool bFiltered = IsFiltered(drqc, ref dlitThis);
                // If evaluating the entry's filters already logged a problem, such as a filter
                // entry that cannot be found, nothing else is checked.
                if (dlitThis == DataLogItemTypes.None)
                {
                    // Filtered, so the question should be empty. A stored reject response is
                    // removed first: a Single value equal to it, or a Multi string that is exactly
                    // its number. Only real answers then count as NotEmpty, and with Clean those
                    // are erased as well.
                    if (bFiltered)
                    {
                        if (objQuestionData != DBNull.Value && qe.RejectResponseBase1 > 0)
                        {
                            if (qe.AnswerType == AnswerType.Single && (int)objQuestionData == resp)
                            {
                                objQuestionData = DBNull.Value;
                                dataChanged = true;
                            }
                            if (qe.AnswerType == AnswerType.Multi && (string)objQuestionData == resp.ToString())
                            {
                                objQuestionData = DBNull.Value;
                                dataChanged = true;
                            }
                        }

                        if (objQuestionData != DBNull.Value)
                        {
                            NotEmpty++;
                            if ((drqc.DataEditChecks & DataEditChecks.NotEmpty) != 0)
                            {
                                dlitThis = DataLogItemTypes.ErrorNotEmpty;
                                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry);
                            }
                            if ((drqc.DataEditChecks & DataEditChecks.Clean) != 0)
                            {
                                objQuestionData = DBNull.Value;
                                dataChanged = true;
                            }
                        }
                    }

                    // Not filtered: when a reject response exists, a value equal to it sets
                    // rejectAdd, and an empty value is filled with it and also sets rejectAdd.
                    // Empty is then counted and logged only when blanks are not allowed, the
                    // reject response is supplemental, and both the Empty and EmptyWithReject
                    // checks are requested.
                    if (!bFiltered)
                    {
                        if (qe.RejectResponseBase1 > 0)
                        {
                            if (objQuestionData != DBNull.Value)
                            {
                                if (qe.AnswerType == AnswerType.Single)
                                {
                                    rejectAdd = (int)objQuestionData == resp;
                                }
                                if (qe.AnswerType == AnswerType.Multi)
                                {
                                    rejectAdd = string.Compare((string)objQuestionData, resp.ToString()) == 0;
                                }
                            }
                            if (objQuestionData == DBNull.Value)
                            {
                                if (qe.AnswerType == AnswerType.Single)
                                {
                                    objQuestionData = resp;
                                }
                                if (qe.AnswerType == AnswerType.Multi)
                                {
                                    objQuestionData = resp.ToString();
                                }
                                rejectAdd = true;
                            }
                            if (!qe.BlankAllowed && rejectAdd && rejectSupp
                                && (drqc.DataEditChecks & (DataEditChecks.Empty | DataEditChecks.EmptyWithReject))
                                    == (DataEditChecks.Empty | DataEditChecks.EmptyWithReject))
                            {
                                // Empty with reject.
                                Empty++;
                                dlitThis = DataLogItemTypes.ErrorEmpty;
                                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry);
                            }
                        }

                        // Non-empty question.
                        if (objQuestionData == DBNull.Value && !CloseOrIneligible && !qe.BlankAllowed)
                        {
                            // An answer still empty, with no earlier close or ineligible answer in
                            // the row and blanks not allowed, counts as Empty and is logged under
                            // the Empty check. Verbatims count only when a verbatim file is in
                            // use, and only entries with an answer in data count.
                            if (qe.AnswerType != AnswerType.Verbatim || UsingVerbatimFile)
                            {
                                if (qe.HasAnswerInData)
                                {
                                    Empty++;
                                    if ((drqc.DataEditChecks & DataEditChecks.Empty) != 0)
                                    {
                                        dlitThis = DataLogItemTypes.ErrorEmpty;
                                        dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry);
                                    }
                                }
                            }
                        }
                    }

                    // Now report on data if not empty.
                    if (objQuestionData != DBNull.Value && !rejectAdd)
                    {
                        // check legality of response.
                        switch (qe.AnswerType)
                        {
                            // The validation below runs on any value left, except one that is just
                            // the reject response found or added above. An invalid Single answer
                            // is replaced by the reject response when one exists, or else erased
                            // under Clean; dataChanged is set whenever the answer is invalid, even
                            // when neither applies.
                            case AnswerType.Single:
                                ResponseValids rvTest = CheckResponse(drqc, (int)objQuestionData, ref dlitThis);
                                if (rvTest != ResponseValids.Valid)
                                {
                                    if (qe.RejectResponseBase1 > 0)
                                    {
                                        // if there's a reject response, and we've deleted earlier then put it back in.
                                        objQuestionData = resp;
                                    }
                                    else if ((drqc.DataEditChecks & DataEditChecks.Clean) != 0)
                                    {
                                        objQuestionData = DBNull.Value;
                                    }
                                    dataChanged = true;
                                }
                                break;

                            // Multi: each number parsed from the string goes through
                            // CheckResponse, and only Valid ones are kept. Refused, unallocated
                            // and filtered responses still come back Valid unless Clean (and, for
                            // the first two, their AsInvalid option) is set, so without Clean they
                            // are logged but kept.
                            case AnswerType.Multi:
                                string objAsString = (string)objQuestionData;
                                string objAfter = objAsString;
                                int[] multiObjArray = DataConvert.GetMultiIntFromData(objAsString, out bool bFaulty);
                                if (bFaulty)
                                {
                                    dlitThis = DataLogItemTypes.ErrorFaulty;
                                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry);
                                }

                                ResponseNumberValidCollection rnvcAll = new ResponseNumberValidCollection();

                                if (multiObjArray.Length != 0)
                                {
                                    foreach (int mVal in multiObjArray)
                                    {
                                        ResponseValids rvTestM = CheckResponse(drqc, mVal, ref dlitThis);
                                        if (rvTestM == ResponseValids.Valid)
                                        {
                                            ResponseNumberValid rnvItem = new ResponseNumberValid(rvTestM, mVal);
                                            rnvcAll.Add(rnvItem);
                                        }
                                    }
                                }

                                // Without Clean, one pass counts and logs every SingleOnly
                                // response among the answers, and the loop ends. With Clean, each
                                // pass stops at the first SingleOnly response, removes it, and
                                // repeats while two or more answers remain. So with Clean, answers
                                // 1, 4 and 6, where 4 is SingleOnly, become 1 and 6.
                                int mRnvcAllCount = rnvcAll.Count;

                                // Check only one of single only valid.
                                while (mRnvcAllCount > 1) // should be 1 by the end of the exercise.
                                {
                                    bool foundOne = false;
                                    ResponseNumberValid rnvDelete = null;
                                    foreach (ResponseNumberValid rnv in rnvcAll)
                                    {
                                        int index = qe.ResponseList.FindIndexOfNumber(rnv.Number);
                                        if (index >= 0)
                                        {
                                            if (qe.ResponseList[index].SingleOnly)
                                            {
                                                responseSingleOnly++;
                                                if ((drqc.DataEditChecks & DataEditChecks.ResponseSingleOnly) != 0)
                                                {
                                                    string strRVD = "/" + rnv.Number.ToString();
                                                    dlitThis = DataLogItemTypes.ErrorResponseSingleOnly;
                                                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRVD);
                                                }

                                                // if single only found, remove other responses.
                                                if ((drqc.DataEditChecks & DataEditChecks.Clean) != 0)
                                                {
                                                    foundOne = true;
                                                    rnvDelete = rnv;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    if (!foundOne)
                                    {
                                        break;
                                    }
                                    rnvcAll.Remove(rnvDelete);
                                    mRnvcAllCount--;
                                }

                                mRnvcAllCount = rnvcAll.Count;

                                // Too many answers for DataRepeats are logged but not trimmed.
                                if (qe.DataRepeats > 0 && mRnvcAllCount > qe.DataRepeats)
                                {
                                    string strRep = " (>" + qe.DataRepeats.ToString() + ")";
                                    dlitThis = DataLogItemTypes.ErrorResponseTooMany;
                                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRep);
                                }

                                // if value is blank, and single reject response, and not allowed blank, and we're rejecting Empty with Reject set, and
                                // Blank is allowed, then set to reject Response.

                                // Only a single response that is the reject response counts as empty.
                                if ((drqc.DataEditChecks & DataEditChecks.EmptyWithReject) != 0 && mRnvcAllCount == 1
                                    && !qe.BlankAllowed)
                                {
                                    // With EmptyWithReject requested and blanks not allowed, a
                                    // single remaining answer that is the reject response counts
                                    // as Empty. An example is 3 7, where 7 is the reject response
                                    // and 3 was removed as filtered under Clean.
                                    if (qe.RejectResponseBase1 > 0)
                                    {
                                        ResponseNumberValid rnv = rnvcAll[0];
                                        int index = qe.ResponseList.FindIndexOfNumber(rnv.Number);
                                        if (index == qe.RejectResponseBase1 - 1)
                                        {
                                            Empty++;
                                            if ((drqc.DataEditChecks & DataEditChecks.Empty) != 0)
                                            {
                                                dlitThis = DataLogItemTypes.ErrorEmpty;
                                                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry);
                                            }
                                        }
                                    }
                                }

                                // tidy up and store items.
                                if (mRnvcAllCount == 0)
                                {
                                    // With no answers left, the value becomes the reject response
                                    // if there is one; otherwise it becomes empty, which is stored
                                    // as DBNull.
                                    if (qe.RejectResponseBase1 > 0)
                                    {
                                        objAfter = resp.ToString();
                                    }
                                    else
                                    {
                                        objAfter = "";
                                    }
                                }
                                else
                                {
                                    // Otherwise the kept answers are rebuilt into the stored
                                    // string form.
                                    objAfter = DataConvert.PutMultiToData(rnvcAll);
                                }
                                // The cell is replaced, and dataChanged set, only when the rebuilt
                                // string differs from the original.
                                if (string.Compare(objAsString, objAfter) != 0)
                                {
                                    if (objAfter == "")
                                    {
                                        objQuestionData = DBNull.Value;
                                    }
                                    else
                                    {
                                        objQuestionData = objAfter;
                                    }
                                    dataChanged = true;
                                }
                                break;

                            case AnswerType.Integer:
                            case AnswerType.Date:
                            case AnswerType.Time:
                                // Dates and times are compared as numbers: year*10000 + month*100
                                // + day, and hour*10000 + minute*100 + second. ValidRangeLow and
                                // ValidRangeHigh therefore hold those numeric forms; a time of
                                // 14:30:05 is 143005.
                                long incoming = 0;
                                if (qe.AnswerType == AnswerType.Date)
                                {
                                    incoming = DataConvertDT.DateTimeToYYYYMMDD((DateTime)objQuestionData);
                                }
                                else if (qe.AnswerType == AnswerType.Time)
                                {
                                    incoming = DataConvertDT.DateTimeToHHMMSS((DateTime)objQuestionData);
                                }
                                else
                                {
                                    incoming = (long)objQuestionData;
                                }

                                // check range of value
                                bool outOfRange = false;
                                // The range strings are parsed with long.Parse on every call, and
                                // either bound may be absent.
                                if (qe.ValidRangeLow != null && incoming < long.Parse(qe.ValidRangeLow))
                                {
                                    outOfRange = true;
                                }
                                if (qe.ValidRangeHigh != null && incoming > long.Parse(qe.ValidRangeHigh))
                                {
                                    outOfRange = true;
                                }
                                // A value outside the range is still accepted when it equals some
                                // response's InputKey.
                                if (outOfRange && qe.ResponseList != null)
                                {
                                    foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                                    {
                                        if (qr.InputKey != null && incoming == int.Parse(qr.InputKey))
                                        {
                                            outOfRange = false;
                                            break;
                                        }
                                    }
                                }

                                // si check for valid dates.
                                if (!outOfRange)
                                {
                                    // A date or time inside the range must also convert back to a
                                    // real date or time.
                                    if (qe.AnswerType == AnswerType.Date)
                                    {
                                        if (!DataConvertDT.YYYYMMDDToDateTime(incoming, out _))
                                        {
                                            outOfRange = true;
                                        }
                                    }
                                    else if (qe.AnswerType == AnswerType.Time)
                                    {
                                        if (!DataConvertDT.HHMMSSToDateTime(incoming, out _))
                                        {
                                            outOfRange = true;
                                        }
                                    }
                                }

                                // si check stored length.
                                if (!outOfRange && incoming.ToString().Length > qe.DataWidth)
                                {
                                    outOfRange = true;
                                }

                                // Values needing more characters than DataWidth also fail, with
                                // any minus sign counted: 12345 fails a width of 4. Failures
                                // always raise ValueOutOfRange, are logged only under that check,
                                // and are erased only with Clean.
                                if (outOfRange)
                                {
                                    ValueOutOfRange++;
                                    if ((drqc.DataEditChecks & DataEditChecks.ValueOutOfRange) != DataEditChecks.None)
                                    {
                                        dlitThis = DataLogItemTypes.ErrorValueOutOfRange;
                                        dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, incoming.ToString());
                                    }

                                    // contents are faulty - delete from the data.
                                    if ((drqc.DataEditChecks & DataEditChecks.Clean) != 0)
                                    {
                                        objQuestionData = DBNull.Value;
                                        dataChanged = true;
                                    }
                                }
                                break;

                            case AnswerType.Float:
                                // Floats follow the same rules with double bounds. The width test
                                // uses the display format and applies only when DecimalPlaces is
                                // above 0: if the format shows 1234.5 as 1234.50, its 7 characters
                                // fail a width of 6.
                                double dfTest = (double)objQuestionData;
                                bool outOfRangeF = false;
                                if (qe.ValidRangeLow != null && dfTest < double.Parse(qe.ValidRangeLow))
                                {
                                    outOfRangeF = true;
                                }
                                if (qe.ValidRangeHigh != null && dfTest > double.Parse(qe.ValidRangeHigh))
                                {
                                    outOfRangeF = true;
                                }
                                // For floats, the InputKey exception is tried only when the entry
                                // has responses.
                                if (outOfRangeF && qe.HasOnePlusResponses)
                                {
                                    foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                                    {
                                        if (qr.InputKey != null && dfTest == double.Parse(qr.InputKey))
                                        {
                                            outOfRangeF = false;
                                            break;
                                        }
                                    }
                                }

                                // si check stored length.
                                if (!outOfRangeF && qe.DecimalPlaces > 0
                                    && dfTest.ToString(qe.FormatForDisplay).Length > qe.DataWidth)
                                {
                                    outOfRangeF = true;
                                }

                                if (outOfRangeF)
                                {
                                    ValueOutOfRange++;
                                    if ((drqc.DataEditChecks & DataEditChecks.ValueOutOfRange) != DataEditChecks.None)
                                    {
                                        dlitThis = DataLogItemTypes.ErrorValueOutOfRange;
                                        dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, dfTest.ToString());
                                    }

                                    // contents are faulty - delete from the data.
                                    if ((drqc.DataEditChecks & DataEditChecks.Clean) != DataEditChecks.None)
                                    {
                                        objQuestionData = DBNull.Value;
                                        dataChanged = true;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including invalid casts from a stored type that does not match the
                // answer type, are logged against this row and entry.
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, drqc.RawSerialDetail, drqc.Entry, ex);
            }
        }
        /// <summary>
        /// Check the supplied response is in order.
        /// </summary>
        /// <param name="drqc">The data check record.</param>
        /// <param name="ResponseNumber">The number of the response to check.</param>
        /// <param name="dlitThis">The code of the last item added to the log.</param>
        /// <returns></returns>
        protected ResponseValids CheckResponse(DataRecordQuestionCheck drqc, int ResponseNumber, ref DataLogItemTypes dlitThis)
        {
            // Classifies one response number for the current question. Each problem raises its
            // counter, and it is logged only when its check is requested. Out-of-range and
            // PrintOnly responses end the test. Refused and unallocated responses continue to the
            // filter test unless Clean and their AsInvalid option are both set.
            QuestionEntry qe = (QuestionEntry)drqc.Entry;
            // strRV tags log items with the response, as / followed by the number.
            string strRV = "/" + ResponseNumber.ToString();

            // handle no responses.
            if (!qe.HasResponseFromList || qe.ResponseList == null)
            {
                // An entry that does not take its answer from a response list treats any response
                // as out of range.
                ResponseOutOfRange++;
                if ((drqc.DataEditChecks & DataEditChecks.ResponseOutOfRange) != 0)
                {
                    dlitThis = DataLogItemTypes.ErrorResponseOutOfRange;
                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRV);
                }
                return ResponseValids.OutOfRange;
            }

            // resInWhere is the response's position in the list, or -1 when its number is not
            // there.
            int resInWhere = qe.ResponseList.FindIndexOfNumber(ResponseNumber);
            if (resInWhere < 0)
            {
                ResponseOutOfRange++;
                if ((drqc.DataEditChecks & DataEditChecks.ResponseOutOfRange) != 0)
                {
                    dlitThis = DataLogItemTypes.ErrorResponseOutOfRange;
                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRV);
                }
                return ResponseValids.OutOfRange;
            }

            // allow close or ineligible to suppress any further warnings.
            if (qe.IneligibleResponseIndices != null && qe.IneligibleResponseIndices.Contains(resInWhere))
            {
                // Close and ineligible responses are matched by list position. Either one sets the
                // row flag that suppresses Empty reports for the rest of the row.
                CloseOrIneligible = true;
            }
            if (qe.CloseResponseIndices != null && qe.CloseResponseIndices.Contains(resInWhere))
            {
                CloseOrIneligible = true;
            }

            QuestionResponse qr = (QuestionResponse)(qe.ResponseList[resInWhere]);

            // PrintOnly responses are always invalid, whatever checks are requested.
            if (qr.PrintOnly)
            {
                ResponseInvalid++;
                if ((drqc.DataEditChecks & DataEditChecks.ResponseInvalid) != 0)
                {
                    dlitThis = DataLogItemTypes.ErrorResponseInvalid;
                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRV);
                }
                return ResponseValids.Invalid;
            }

            // Refused responses return Refused only when both Clean and ResponseRefusedAsInvalid
            // are set; otherwise the checks continue.
            if (qr.RefuseInput)
            {
                ResponseRefused++;
                if ((drqc.DataEditChecks & DataEditChecks.ResponseRefused) != 0)
                {
                    dlitThis = DataLogItemTypes.ErrorResponseRefused;
                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRV);
                }
                if ((drqc.DataEditChecks & DataEditChecks.Clean) != 0)
                {
                    if ((drqc.DataEditChecks & DataEditChecks.ResponseRefusedAsInvalid) != 0)
                    {
                        return ResponseValids.Refused;
                    }
                }
            }

            // An empty response text means the number is unallocated. The same Clean and AsInvalid
            // rule as for refused responses applies.
            if (qr.Text == null || qr.Text == "")
            {
                ResponseUnallocated++;
                if ((drqc.DataEditChecks & DataEditChecks.ResponseUnallocated) != 0)
                {
                    dlitThis = DataLogItemTypes.ErrorResponseUnallocated;
                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRV);
                }
                if ((drqc.DataEditChecks & DataEditChecks.Clean) != 0)
                {
                    if ((drqc.DataEditChecks & DataEditChecks.ResponseUnallocatedAsInvalid) != 0)
                    {
                        return ResponseValids.Unallocated;
                    }
                }
            }

            // The response's own filter is tested first. Only when it does not exclude the
            // response are the entry's Responses and NotResponses filters tested, unless the
            // response ignores filters.
            bool bFiltRV = false;

            if (qr.BaseFilter != null && !IsFilterTrue(drqc, AllTexts.INF_Entry_Filters, qr.BaseFilter, ref dlitThis))
            {
                bFiltRV = true;
            }
            else if (qe.HasFiltersApplied && !qr.IgnoreFilter)
            {
                // check response filters
                foreach (BaseFilter bf in qe.FiltersApplied.BaseList.Cast<BaseFilter>())
                {
                    // A Responses filter keeps this response only if the named entry's answer
                    // contains the same number, and NotResponses excludes it if it does. With Q1
                    // answered 2 4, response 4 passes a Responses filter on Q1, and response 3 is
                    // filtered.
                    if (bf.FilterType == FilterTypes.Responses || bf.FilterType == FilterTypes.NotResponses)
                    {
                        // LastBase1 caches where the base entry was last found and serves as a
                        // search hint. An entry that cannot be found is logged as a changed
                        // project and filters the response, then the next filter is tried.
                        bf.LastBase1 = EntryCollection.EntryFindEntryBase1(bf.BaseName, bf.LastBase1);
                        if (bf.LastBase1 <= 0)
                        {
                            dlitThis = DataLogItemTypes.AbortProjectChanged;
                            dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRV);
                            bFiltRV = true;
                            continue;
                        }

                        // index is the base entry's table column. Single bases must hold an int,
                        // and Multi bases a string.
                        int index = ColumnsInData[bf.LastBase1 - 1];

                        Entry filterEntry = EntryCollection[bf.LastBase1 - 1];
                        bool isTrue = false;
                        if (filterEntry.AnswerType == AnswerType.Single)
                        {
                            if (drqc.DataRow[index] != DBNull.Value)
                            {
                                isTrue = (int)drqc.DataRow[index] == ResponseNumber;
                            }
                        }
                        else if (filterEntry.AnswerType == AnswerType.Multi)
                        {
                            if (drqc.DataRow[index] != DBNull.Value)
                            {
                                int[] multiFilt = DataConvert.GetMultiIntFromDataQuick((string)drqc.DataRow[index]);
                                foreach (int f in multiFilt)
                                {
                                    if (f == ResponseNumber)
                                    {
                                        isTrue = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (bf.FilterType == FilterTypes.Responses)
                        {
                            if (!isTrue)
                            {
                                bFiltRV = true;
                            }
                        }

                        if (bf.FilterType == FilterTypes.NotResponses)
                        {
                            if (isTrue)
                            {
                                bFiltRV = true;
                            }
                        }
                    }
                }
            }

            // Filtered responses return Filtered only under Clean; otherwise they count as valid.
            if (bFiltRV)
            {
                ResponseFiltered++;
                if ((drqc.DataEditChecks & DataEditChecks.ResponseFiltered) != 0)
                {
                    dlitThis = DataLogItemTypes.ErrorResponseFiltered;
                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qe as Entry, strRV);
                }
                if ((drqc.DataEditChecks & DataEditChecks.Clean) != 0)
                {
                    return ResponseValids.Filtered;
                }
            }

            return ResponseValids.Valid;
        }

        /// <summary>
        /// Whether the next entry is filtered, whether a filter, question or variable.
        /// </summary>
        /// <param name="drqc">Data for check.</param>
        /// <param name="dlitThis">Whether an error has been found.</param>
        /// <returns>True if filtered.</returns>
        public bool IsFiltered(DataRecordQuestionCheck drqc, ref DataLogItemTypes dlitThis)
        {
            // Only questions and variables can be filtered. Filters are tested in order: the first
            // WholeEntry filter that is false, or the first NotWholeEntry filter that is true,
            // makes the entry filtered. Other filter types are ignored here.
            if (drqc.Entry.IsQuestionOrVariable)
            {
                QueVarEntry qve = (QueVarEntry)drqc.Entry;
                if (qve.HasFiltersApplied)
                {
                    foreach (BaseFilter bf in qve.FiltersApplied.BaseList.Cast<BaseFilter>())
                    {
                        if (bf.FilterType == FilterTypes.WholeEntry)
                        {
                            if (IsFilterTrue(drqc, AllTexts.INF_Entry_Filters, bf, ref dlitThis))
                            {
                                continue;
                            }
                            return true;
                        }
                        if (bf.FilterType == FilterTypes.NotWholeEntry)
                        {
                            if (IsFilterTrue(drqc, AllTexts.INF_Entry_Filters, bf, ref dlitThis))
                            {
                                return true;
                            }
                            continue;
                        }
                    }
                }


            }
            return false;
        }

        /// <summary>
        /// whether a filter is currently on.
        /// </summary>
        /// <param name="drqc">Serial data.</param>
        /// <param name="sExtra">Additional text.</param>
        /// <param name="bf">The filter to test.</param>
        /// <param name="dlitThis">Whether an error item has occurred.</param>
        /// <returns>Whether filter is on.</returns>
        public bool IsFilterTrue(DataRecordQuestionCheck drqc, string sExtra, BaseFilter bf, ref DataLogItemTypes dlitThis)
        {
            // Reads a filter entry's stored bool from the row, where DBNull counts as false. The
            // value is whatever the row holds at that moment, so a filter placed later in the
            // collection than the entry being checked is read before this pass recomputes it.
            try
            {
                bf.LastBase1 = EntryCollection.EntryFindEntryBase1(bf.BaseName, bf.LastBase1);
                // An unknown filter name is logged as a changed project and treated as false.
                if (bf.LastBase1 <= 0)
                {
                    dlitThis = DataLogItemTypes.AbortProjectChanged;
                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, sExtra);
                    return false;
                }

                int col = ColumnsInData[bf.LastBase1 - 1];

                return (drqc.DataRow[col] != DBNull.Value && (bool)drqc.DataRow[col]);
            }
            catch (Exception ex)
            {
                dlitThis = DataLogItemTypes.ErrorRawException;
                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, sExtra, ex);
            }
            return false;
        }

        /// <summary>
        /// Test the data in the collection with the data given.
        /// </summary>
        /// <param name="drqc">the main info for checks.</param>
        /// <param name="sExtra">Text to be added in the case of an error.</param>
        /// <param name="dtc">the data to test.</param>
        /// <param name="rejectNeeded">Whether a reject response is needed.</param>
        /// <param name="dlitThis">The code of the last command output to the error log.</param>
        /// <returns></returns>
        public bool IsDefinitionTrue(DataRecordQuestionCheck drqc, string sExtra, DefTestCollection dtc, ref bool rejectNeeded, ref DataLogItemTypes dlitThis)
        {
            // Evaluates a definition of tests, And/Or operators and brackets, left to right, on a
            // stack. Each value is combined with the operator under it and the value under that,
            // and an open bracket pushes Nothing so its first value starts fresh. For A AND NOT(B
            // OR C) with A true, B false and C true: A leaves true, the bracket computes true, the
            // close negates it to false, and AND gives false.
            bool boolReturn;
            bool usedParenthesisAndNotTrue = false;

            try
            {
                // An empty definition is false and leaves rejectNeeded unchanged.
                if (dtc.Count == 0)
                {
                    return false;
                }

                // A single entry test skips the stack, and a true result clears rejectNeeded.
                if (dtc.Count == 1 && (dtc[0].TestRefersToEntry || dtc[0].TestRefersToEntryCompare))
                {
                    // Only one entry number to test so just do it.
                    boolReturn = IsTestTrue(drqc, sExtra, dtc[0], ref dlitThis);
                    if (boolReturn == true)
                    {
                        rejectNeeded = false;
                    }
                    return boolReturn;
                }

                // work out results in response list
                Stack stackValues = new Stack();
                // The stack starts with a false value under a Nothing marker, so the first value
                // is pushed on top without combining.
                stackValues.Push(false);
                stackValues.Push(LogicOps.Nothing);
                foreach (DefTest dt in dtc)
                {
                    // Operators are pushed to wait for the next value, and other operator types
                    // are ignored.
                    if (dt.TestIsOperator)
                    {
                        switch (dt.TestType)
                        {
                            case DefTestTypes.ControlAnd:
                                stackValues.Push(LogicOps.And);
                                break;
                            case DefTestTypes.ControlOr:
                                stackValues.Push(LogicOps.Or);
                                break;
                            default:
                                break;
                        }
                        continue;
                    }

                    // An open bracket pushes a fresh Nothing marker, so the first value inside the
                    // bracket is not combined with what came before.
                    if (dt.TestIsOpen)
                    {
                        switch (dt.TestType)
                        {
                            case DefTestTypes.ControlOpen:
                                stackValues.Push(LogicOps.Nothing);
                                break;
                            case DefTestTypes.ControlNotOpen:
                                // Not stays below the bracket's own marker until the close, so it
                                // negates the whole bracket, not only its first test.
                                stackValues.Push(LogicOps.Not);
                                stackValues.Push(LogicOps.Nothing);
                                break;
                        }
                    }
                    else
                    {
                        bool currValue = false;

                        // This value is a special case, so use a predefined boolean for currvalue
                        if (dt.TestIsSpecial)
                        {
                            // Special tests supply a fixed value. The reject test takes the
                            // current rejectNeeded and forces it back to true at the end of this
                            // call, whatever the result.
                            switch (dt.TestType)
                            {
                                case DefTestTypes.ControlSpecialFalse:
                                    currValue = false;
                                    break;
                                case DefTestTypes.ControlSpecialReject:
                                    currValue = rejectNeeded;
                                    usedParenthesisAndNotTrue = true;
                                    break;
                                case DefTestTypes.ControlSpecialTrue:
                                    currValue = true;
                                    break;
                            }
                        }

                        // Otherwise calculate this value from the picked responses.
                        if (dt.TestRefersToEntry || dt.TestRefersToEntryCompare)
                        {
                            // Entry tests read the row through IsTestTrue.
                            currValue = IsTestTrue(drqc, sExtra, dt, ref dlitThis);
                        }

                        bool currVPlusPrev;
                        // A closing item ends a bracket, and its own value is ignored. The
                        // bracket's result is popped and negated when a Not sits below it, then
                        // combined with the operator that came before the bracket.
                        if (dt.TestIsClose)
                        {
                            // we're closing a previously opened bracket
                            currVPlusPrev = (bool)stackValues.Pop();
                            if (stackValues.Peek() is LogicOps.Not)
                            {
                                stackValues.Pop();
                                currVPlusPrev = !currVPlusPrev;
                            }
                        }
                        else
                        {
                            currVPlusPrev = currValue;
                        }
                        // The item under the value is the pending operator, or Nothing after an
                        // open bracket or at the start.
                        LogicOps prevValueOp = (LogicOps)stackValues.Pop();

                        if (prevValueOp == LogicOps.Nothing)
                        {
                            // 'this' was after an open bracket or something funny.
                            stackValues.Push(currVPlusPrev);
                        }
                        else if (prevValueOp == LogicOps.Not)
                        {
                            stackValues.Push(!currVPlusPrev);
                        }
                        else if (prevValueOp == LogicOps.And)
                        {
                            bool prevValue = (bool)stackValues.Pop();
                            stackValues.Push(currVPlusPrev && prevValue);
                        }
                        else if (prevValueOp == LogicOps.Or)
                        {
                            bool prevValue = (bool)stackValues.Pop();
                            stackValues.Push(currVPlusPrev || prevValue);
                        }
                    }
                }
                // The top of the stack is the result.
                boolReturn = (bool)stackValues.Pop();
            }
            catch (Exception ex)
            {
                dlitThis = DataLogItemTypes.ErrorRawException;
                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, sExtra, ex);
                boolReturn = false;
            }

            // set reject value only if true and reject by by parenthesis-enhanced 'TestIsSpecialReject'
            if (usedParenthesisAndNotTrue)
            {
                // After a definition that used the reject test, rejectNeeded is forced to true;
                // otherwise a true result clears it, and a false result leaves it as it was.
                // Variables share one flag across their responses, so a later reject test sees
                // false once an earlier definition without the reject test has come out true.
                rejectNeeded = true;
            }
            else if (boolReturn == true)
            {
                rejectNeeded = false;
            }

            return boolReturn;
        }

        /// <summary>
        /// Test data value whether true or not.
        /// </summary>
        /// <param name="drqc">The main info for checks.</param>
        /// <param name="sExtra">Text to be added in the case of an error.</param>
        /// <param name="dt">The test to perform.</param>
        /// <param name="dlitThis">The code of the last item output to the error log.</param>
        /// <returns>Bool for whether definition has been fulfilled.</returns>
        public bool IsTestTrue(DataRecordQuestionCheck drqc, string sExtra, DefTest dt, ref DataLogItemTypes dlitThis)
        {
            try
            {
                {
                    // Evaluates one test against the row. A match returns TestIsPositive and no
                    // match returns its opposite, so a negated test (TestIsPositive false) is true
                    // exactly when the condition fails.
                    if (dt.TestRefersToEntry || dt.TestRefersToEntryCompare)
                    {
                        int t1DataColumn = -1;
                        int t2DataColumn = -1;
                        Entry t1Entry = null;
                        Entry t2Entry = null;
                        DefTestEntry dte = (DefTestEntry)dt;
                        // DataColumnBase1 caches the resolved table column on the test, 1-based,
                        // with 0 meaning unresolved. The name lookup therefore runs once, and the
                        // column is reused for later rows.
                        t1DataColumn = dte.DataColumnBase1 - 1;
                        if (t1DataColumn < 0)
                        {
                            // Serial names map to the fixed serial column.
                            if (General.IsSerialName(dte.EntryName))
                            {
                                t1DataColumn = FixedColumns.Serial;
                            }
                            else
                            {
                                dte.LastBase1 = EntryCollection.EntryFindEntryBase1(dte.EntryName, dte.LastBase1);
                                if (dte.LastBase1 <= 0)
                                {
                                    dlitThis = DataLogItemTypes.AbortProjectChanged;
                                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, sExtra);
                                    return false;
                                }
                                t1DataColumn = ColumnsInData[dte.LastBase1 - 1];
                            }

                            dte.DataColumnBase1 = t1DataColumn + 1;
                        }

                        // ecInColumn gives the entry behind the table column, so fixed columns
                        // resolve to their placeholders.
                        t1Entry = ecInColumn[t1DataColumn];

                        // Compare tests resolve a second column the same way and cache it in
                        // CompareDataColumnBase1.
                        if (dt.TestRefersToEntryCompare)
                        {
                            DefTestValueCompare dtvc = (DefTestValueCompare)dt;
                            t2DataColumn = dtvc.CompareDataColumnBase1 - 1;
                            if (t2DataColumn < 0)
                            {
                                if (General.IsSerialName(dtvc.CompareEntryName))
                                {
                                    t2DataColumn = FixedColumns.Serial;
                                }
                                else
                                {
                                    dtvc.CompareLastBase1 =
                                        EntryCollection.EntryFindEntryBase1(dtvc.CompareEntryName, dtvc.CompareLastBase1);
                                    if (dtvc.CompareLastBase1 <= 0)
                                    {
                                        dlitThis = DataLogItemTypes.AbortProjectChanged;
                                        dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, sExtra);
                                        return false;
                                    }
                                    t2DataColumn = ColumnsInData[dtvc.CompareLastBase1 - 1];
                                }

                                dtvc.CompareDataColumnBase1 = t2DataColumn + 1;
                            }

                            t2Entry = ecInColumn[t2DataColumn];
                        }

                        if (dt.TestRefersToEntry)
                        {
                            // Filter columns: Empty is true when the filter is false or unset.
                            // OneValue with a non-zero TestValue tests for true, and with 0 it
                            // tests for false.
                            if (t1Entry.EntryType == EntryTypes.Filter)
                            {
                                switch (dt.TestType)
                                {
                                    case DefTestTypes.Empty:
                                        if (drqc.DataRow[t1DataColumn] == DBNull.Value || !(bool)drqc.DataRow[t1DataColumn])
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.OneValue:
                                        bool tValue = ((DefTestValue)dte).TestValue != 0;
                                        if (tValue)
                                        {
                                            if (drqc.DataRow[t1DataColumn] != DBNull.Value && (bool)drqc.DataRow[t1DataColumn])
                                            {
                                                return dte.TestIsPositive;
                                            }
                                        }
                                        else
                                        {
                                            if (drqc.DataRow[t1DataColumn] == DBNull.Value || !(bool)drqc.DataRow[t1DataColumn])
                                            {
                                                return dte.TestIsPositive;
                                            }
                                        }
                                        break;
                                }
                            }
                            else if (t1Entry.AnswerType == AnswerType.Single)
                            {
                                // Single: an empty cell reads as 0, so Empty means no answer.
                                // Range is inclusive at both ends.
                                int iValue = 0;
                                if (drqc.DataRow[t1DataColumn] != DBNull.Value)
                                {
                                    iValue = (int)drqc.DataRow[t1DataColumn];
                                }
                                switch (dt.TestType)
                                {
                                    case DefTestTypes.Empty:
                                        if (iValue == 0)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.OneValue:
                                        if (iValue == ((DefTestValue)dte).TestValue)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.GreaterThan:
                                        if (iValue > ((DefTestValue)dte).TestValue)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.LessThan:
                                        if (iValue < ((DefTestValue)dte).TestValue)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.Range:
                                        if (iValue >= ((DefTestValue)dte).TestValue && iValue <= ((DefTestValue)dte).TestValueHigh)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                }
                            }
                            else if (t1Entry.AnswerType == AnswerType.Multi)
                            {
                                // Multi: a value test succeeds if any one answer satisfies it.
                                // With answers 3 8, greater than 5 matches on 8, and range 4 to 6
                                // fails. SingleCoded means exactly one answer, and MultiCoded more
                                // than one.
                                int ansSize = 0;
                                int[] iArray = null;
                                if (drqc.DataRow[t1DataColumn] != DBNull.Value)
                                {
                                    iArray = DataConvert.GetMultiIntFromDataQuick((string)drqc.DataRow[t1DataColumn]);
                                    ansSize = iArray.Length;
                                }
                                switch (dt.TestType)
                                {
                                    case DefTestTypes.Empty:
                                        if (ansSize == 0)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.OneValue:
                                        if (iArray != null)
                                        {
                                            foreach (int iV in iArray)
                                            {
                                                if (iV == ((DefTestValue)dte).TestValue)
                                                {
                                                    return dte.TestIsPositive;
                                                }
                                            }
                                        }
                                        break;
                                    case DefTestTypes.GreaterThan:
                                        if (iArray != null)
                                        {
                                            foreach (int iV in iArray)
                                            {
                                                if (iV > ((DefTestValue)dte).TestValue)
                                                {
                                                    return dte.TestIsPositive;
                                                }
                                            }
                                        }
                                        break;
                                    case DefTestTypes.LessThan:
                                        if (iArray != null)
                                        {
                                            foreach (int iV in iArray)
                                            {
                                                if (iV < ((DefTestValue)dte).TestValue)
                                                {
                                                    return dte.TestIsPositive;
                                                }
                                            }
                                        }
                                        break;
                                    case DefTestTypes.Range:
                                        if (iArray != null)
                                        {
                                            foreach (int iV in iArray)
                                            {
                                                if (iV >= ((DefTestValue)dte).TestValue && iV <= ((DefTestValue)dte).TestValueHigh)
                                                {
                                                    return dte.TestIsPositive;
                                                }
                                            }
                                        }
                                        break;
                                    case DefTestTypes.SingleCoded:
                                        if (ansSize == 1)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.MultiCoded:
                                        if (ansSize > 1)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                }
                            }
                            else if (t1Entry.AnswerType == AnswerType.Integer
                                     || t1Entry.AnswerType == AnswerType.Date
                                     || t1Entry.AnswerType == AnswerType.Time)
                            {
                                // Integer, Date and Time values are compared in numeric form. An
                                // empty cell leaves the MRlong as newly constructed, and Empty and
                                // NotValid use IsValid to detect that. Dates and times use the
                                // same year*10000 + month*100 + day and hour*10000 + minute*100 +
                                // second forms as CheckQuestion.
                                MRlong iValue = new MRlong();
                                if (drqc.DataRow[t1DataColumn] != DBNull.Value)
                                {
                                    if (t1Entry.AnswerType == AnswerType.Integer)
                                    {
                                        iValue = (long)drqc.DataRow[t1DataColumn];
                                    }
                                    else if (t1Entry.AnswerType == AnswerType.Date)
                                    {
                                        DateTime dtTime = (DateTime)drqc.DataRow[t1DataColumn];
                                        iValue = dtTime.Year * 10000L + dtTime.Month * 100L + dtTime.Day;
                                    }
                                    else if (t1Entry.AnswerType == AnswerType.Time)
                                    {
                                        DateTime dtTime = (DateTime)drqc.DataRow[t1DataColumn];
                                        iValue = dtTime.Hour * 10000L + dtTime.Minute * 100L + dtTime.Second;
                                    }
                                }

                                switch (dt.TestType)
                                {
                                    case DefTestTypes.OneValue:
                                        if (iValue == ((DefTestValue)dte).TestValue)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.GreaterThan:
                                        if (iValue > ((DefTestValue)dte).TestValue)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.LessThan:
                                        if (iValue < ((DefTestValue)dte).TestValue)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.Range:
                                        if (iValue >= ((DefTestValue)dte).TestValue && iValue <= ((DefTestValue)dte).TestValueHigh)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.Empty:
                                        if (!iValue.IsValid || iValue == 0)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.NotValid:
                                        if (!iValue.IsValid)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                }
                            }
                            else if (t1Entry.AnswerType == AnswerType.Float)
                            {
                                // Float values are compared against the float test values, with
                                // the same Empty and NotValid rules.
                                MRdouble fValue = new MRdouble();
                                if (drqc.DataRow[t1DataColumn] != DBNull.Value)
                                {
                                    fValue = (double)drqc.DataRow[t1DataColumn];
                                }

                                switch (dt.TestType)
                                {
                                    case DefTestTypes.OneValue:
                                        if (fValue == ((DefTestValue)dte).TestValueFloat)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.GreaterThan:
                                        if (fValue > ((DefTestValue)dte).TestValueFloat)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.LessThan:
                                        if (fValue < ((DefTestValue)dte).TestValueFloat)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.Range:
                                        if (fValue >= ((DefTestValue)dte).TestValueFloat
                                            && fValue <= ((DefTestValue)dte).TestValueHighFloat)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.Empty:
                                        if (!fValue.IsValid || fValue == (MRdouble)0L)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.NotValid:
                                        if (!fValue.IsValid)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                }
                            }
                            else if (t1Entry.AnswerType == AnswerType.Character
                                     || t1Entry.AnswerType == AnswerType.Verbatim)
                            {
                                // Text: empty cells read as an empty string. OneValue compares
                                // using the checked entry's IgnoreCase setting, or ignores case
                                // when no entry is set on the check object.
                                string fValue = "";
                                if (drqc.DataRow[t1DataColumn] != DBNull.Value)
                                {
                                    fValue = (string)drqc.DataRow[t1DataColumn];
                                }

                                switch (dt.TestType)
                                {
                                    case DefTestTypes.Empty:
                                        if (fValue.Length == 0)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                    case DefTestTypes.OneValue:
                                        bool ignoreCase = false;
                                        if (drqc.Entry == null)
                                        {
                                            ignoreCase = true;
                                        }
                                        else if (drqc.Entry.IsQuestionOrVariable)
                                        {
                                            ignoreCase = ((QueVarEntry) drqc.Entry).IgnoreCase;
                                        }
                                        if (string.Compare(fValue, ((DefTestCharacter) dte).TestString, ignoreCase) == 0)
                                        {
                                            return dte.TestIsPositive;
                                        }
                                        break;
                                }
                            }
                        }
                        else if (dt.TestRefersToEntryCompare)
                        {
                            // Compare tests read both sides as numbers. Empty Single cells become
                            // 0, other empty cells stay unset, and a Float on either side switches
                            // the comparison to doubles.
                            bool dataIsInt = true;
                            MRlong iValue1 = new MRlong();
                            MRdouble dValue1 = new MRdouble();

                            if (t1Entry.AnswerType == AnswerType.Single)
                            {
                                int iValue = 0;
                                if (drqc.DataRow[t1DataColumn] != DBNull.Value)
                                {
                                    iValue = (int)drqc.DataRow[t1DataColumn];
                                }
                                iValue1 = new MRlong(iValue);
                            }
                            else if (drqc.DataRow[t1DataColumn] != DBNull.Value)
                            {
                                if (t1Entry.AnswerType == AnswerType.Integer)
                                {
                                    iValue1 = (long)drqc.DataRow[t1DataColumn];
                                }
                                else if (t1Entry.AnswerType == AnswerType.Date)
                                {
                                    DateTime dtTime = (DateTime)drqc.DataRow[t1DataColumn];
                                    iValue1 = dtTime.Year * 10000L + dtTime.Month * 100L + dtTime.Day;
                                }
                                else if (t1Entry.AnswerType == AnswerType.Time)
                                {
                                    DateTime dtTime = (DateTime)drqc.DataRow[t1DataColumn];
                                    iValue1 = dtTime.Hour * 10000L + dtTime.Minute * 100L + dtTime.Second;
                                }
                                else if (t1Entry.AnswerType == AnswerType.Float)
                                {
                                    dValue1 = (double)drqc.DataRow[t1DataColumn];
                                    dataIsInt = false;
                                }
                            }

                            bool dataIsInt2 = true;
                            MRlong iValue2 = new MRlong();
                            MRdouble dValue2 = new MRdouble();
                            if (t2Entry.AnswerType == AnswerType.Single)
                            {
                                int iValue = 0;
                                if (drqc.DataRow[t2DataColumn] != DBNull.Value)
                                {
                                    iValue = (int)drqc.DataRow[t2DataColumn];
                                }
                                iValue2 = new MRlong(iValue);
                            }

                            if (drqc.DataRow[t2DataColumn] != DBNull.Value)
                            {
                                if (t2Entry.AnswerType == AnswerType.Integer)
                                {
                                    iValue2 = (long)drqc.DataRow[t2DataColumn];
                                }
                                else if (t2Entry.AnswerType == AnswerType.Date)
                                {
                                    DateTime dtTime = (DateTime)drqc.DataRow[t2DataColumn];
                                    iValue2 = dtTime.Year * 10000L + dtTime.Month * 100L + dtTime.Day;
                                }
                                else if (t2Entry.AnswerType == AnswerType.Time)
                                {
                                    DateTime dtTime = (DateTime)drqc.DataRow[t2DataColumn];
                                    iValue2 = dtTime.Hour * 10000L + dtTime.Minute * 100L + dtTime.Second;
                                }
                                else if (t2Entry.AnswerType == AnswerType.Float)
                                {
                                    dValue2 = (double)drqc.DataRow[t2DataColumn];
                                    dataIsInt2 = false;
                                }
                            }

                            // When both sides are whole numbers they are compared as MRlong;
                            // otherwise any integer side is converted to MRdouble first. Compare
                            // types not listed leave isResult false.
                            if (dataIsInt && dataIsInt2)
                            {
                                bool isResult = false;
                                if (dt.TestType == DefTestTypes.CompareGreaterThan)
                                {
                                    isResult = iValue1 > iValue2;
                                }
                                else if (dt.TestType == DefTestTypes.CompareLessThan)
                                {
                                    isResult = iValue1 < iValue2;
                                }
                                else if (dt.TestType == DefTestTypes.CompareEqualTo)
                                {
                                    isResult = iValue1 == iValue2;
                                }

                                if (isResult)
                                {
                                    return dte.TestIsPositive;
                                }
                            }
                            else
                            {
                                if (dataIsInt)
                                {
                                    dValue1 = iValue1;
                                }
                                if (dataIsInt2)
                                {
                                    dValue2 = iValue2;
                                }

                                bool isResult = false;
                                if (dt.TestType == DefTestTypes.CompareGreaterThan)
                                {
                                    isResult = dValue1 > dValue2;
                                }
                                else if (dt.TestType == DefTestTypes.CompareLessThan)
                                {
                                    isResult = dValue1 < dValue2;
                                }
                                else if (dt.TestType == DefTestTypes.CompareEqualTo)
                                {
                                    isResult = dValue1 == dValue2;
                                }

                                if (isResult)
                                {
                                    return dte.TestIsPositive;
                                }
                            }
                        }
                        // No match, or a type or test not handled above, returns the opposite of
                        // TestIsPositive.
                        return !dt.TestIsPositive;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the test returns false.
                dlitThis = DataLogItemTypes.ErrorRawException;
                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, drqc.Entry, sExtra, ex);
            }

            return false;
        }

        /// <summary>
        /// Calculate the value of an arithmetic definition.
        /// </summary>
        /// <param name="drqc">The main info for checks.</param>
        /// <param name="sExtra">Text to be added in the case of an error.</param>
        /// <param name="dac">The arithmetic definition to be used.</param>
        /// <param name="dlitThis">Error number.</param>
        /// <returns></returns>
        public MRdouble GetDefinitionArith(DataRecordQuestionCheck drqc, string sExtra, DefArithCollection dac, ref DataLogItemTypes dlitThis)
        {
            // Evaluates an arithmetic definition strictly left to right with no operator
            // precedence, using a stack like IsDefinitionTrue. For example, 2 + 3 * 4 gives (2 +
            // 3) * 4 = 20, so brackets are the only way to group. UndefinedAsZero on the entry
            // being computed turns undefined operands into 0 before each step.
            QueVarEntry qve = (QueVarEntry)drqc.Entry;
            MRdouble pValue;
            try
            {
                // for each command, put the responses on a stack
                Stack stackValues = new Stack();
                // The stack starts with 0 under a Nothing marker, so the first value is pushed on
                // top without combining.
                MRdouble start = new MRdouble(0.0D);
                stackValues.Push(start);
                stackValues.Push(ArithOps.Nothing);
                foreach (DefArith def in dac)
                {
                    // Operators wait on the stack for the next value.
                    if (def.ArithIsOperator)
                    {
                        switch (def.ArithType)
                        {
                            case DefArithTypes.ControlPlus:
                                stackValues.Push(ArithOps.Plus);
                                break;
                            case DefArithTypes.ControlMinus:
                                stackValues.Push(ArithOps.Minus);
                                break;
                            case DefArithTypes.ControlTimes:
                                stackValues.Push(ArithOps.Times);
                                break;
                            case DefArithTypes.ControlDivide:
                                stackValues.Push(ArithOps.Divide);
                                break;
                        }
                        continue;
                    }

                    // An open bracket pushes Nothing, so its first value starts a new sub-result.
                    if (def.ArithType == DefArithTypes.ControlOpen)
                    {
                        stackValues.Push(ArithOps.Nothing);
                    }
                    else
                    {
                        MRdouble currValue = new MRdouble();

                        // get the value from the responses or calculate it from the functions
                        if (def.ArithType == DefArithTypes.ValueConstant)
                        {
                            // Constants are used as they are.
                            DefArithValueConstant dc = (DefArithValueConstant)def;
                            currValue = dc.ArithConstant;
                        }
                        else if (def.ArithType == DefArithTypes.ValueEntry)
                        {
                            DefArithEntry dc = (DefArithEntry)def;
                            // find the response associated with this code and save the response
                            int index = -1;
                            Entry entry = null;

                            // The serial is read from table column 1. Other names are resolved
                            // with LastBase1 as a search hint; a name that cannot be found is
                            // logged and makes the method return at once with this item's empty
                            // value.
                            if (General.IsSerialName(dc.EntryName))
                            {
                                index = 1;
                                entry = PdpForData.MakeSerialEntry();
                            }
                            else
                            {
                                dc.LastBase1 = EntryCollection.EntryFindEntryBase1(dc.EntryName, dc.LastBase1);
                                if (dc.LastBase1 <= 0)
                                {
                                    dlitThis = DataLogItemTypes.AbortProjectChanged;
                                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qve as Entry, sExtra);
                                    return currValue;
                                }

                                index = ColumnsInData[dc.LastBase1 - 1];
                                entry = EntryCollection[dc.LastBase1 - 1];
                            }
                            // An empty Single reads as 0, while empty Integer, Date, Time and
                            // Float values stay undefined. Dates and times become year*10000 +
                            // month*100 + day and hour*10000 + minute*100 + second.
                            if (entry.AnswerType == AnswerType.Single)
                            {
                                int iAns = 0;
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    iAns = (int)drqc.DataRow[index];
                                }

                                currValue = (long)iAns;
                            }
                            else if (entry.AnswerType == AnswerType.Integer)
                            {
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    currValue = (long)drqc.DataRow[index];
                                }
                            }
                            else if (entry.AnswerType == AnswerType.Date)
                            {
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    DateTime dtTime = (DateTime)drqc.DataRow[index];
                                    currValue = (dtTime.Year * 10000L + dtTime.Month * 100L + dtTime.Day);
                                }
                            }
                            else if (entry.AnswerType == AnswerType.Time)
                            {
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    DateTime dtTime = (DateTime)drqc.DataRow[index];
                                    currValue = (double)(dtTime.Hour * 10000L + dtTime.Minute * 100L + dtTime.Second);
                                }
                            }
                            else if (entry.AnswerType == AnswerType.Float)
                            {
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    currValue = (double)drqc.DataRow[index];
                                }
                            }
                        }
                        else if (def.ArithType == DefArithTypes.FunctionCount)
                        {
                            // Count gives the number of answers in a Multi, or 0 when it is empty;
                            // for other answer types the value stays undefined.
                            DefArithEntry dc = (DefArithEntry)def;
                            dc.LastBase1 = PdpForData.Entries.EntryFindEntryBase1(dc.EntryName, dc.LastBase1);
                            if (dc.LastBase1 <= 0)
                            {
                                dlitThis = DataLogItemTypes.AbortProjectChanged;
                                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qve as Entry, sExtra);
                                return currValue;
                            }

                            int index = ColumnsInData[dc.LastBase1 - 1];
                            Entry entry = EntryCollection[dc.LastBase1 - 1];
                            if (entry.AnswerType == AnswerType.Multi)
                            {
                                int responses = 0;
                                int[] intArr = null;
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    intArr = DataConvert.GetMultiIntFromDataQuick((string)drqc.DataRow[index]);
                                    responses = intArr.Length;
                                }
                                currValue = new MRdouble(responses);
                            }
                        }
                        else if (def.ArithType == DefArithTypes.FunctionScore)
                        {
                            // Score gives the Score of the chosen response, skipping NaN scores.
                            // For a Multi it is the first answer, in stored order, that has a
                            // score: answers 2 5, where 2 has no score and 5 scores 3.5, give 3.5.
                            // No answer or no scored response leaves the value undefined.
                            DefArithEntry dc = (DefArithEntry)def;
                            dc.LastBase1 = PdpForData.Entries.EntryFindEntryBase1(dc.EntryName, dc.LastBase1);
                            if (dc.LastBase1 <= 0)
                            {
                                dlitThis = DataLogItemTypes.AbortProjectChanged;
                                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qve as Entry, sExtra);
                                return currValue;
                            }

                            int index = ColumnsInData[dc.LastBase1 - 1];
                            Entry entry = EntryCollection[dc.LastBase1 - 1];
                            QueVarEntry dcQ = entry as QueVarEntry;

                            if (entry.AnswerType == AnswerType.Single)
                            {
                                int resp = 0;
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    resp = (int)drqc.DataRow[index];
                                }
                                if (resp > 0 && dcQ.HasOnePlusResponses)
                                {
                                    foreach (Response rr in dcQ.ResponseList)
                                    {
                                        if (rr.ResponseNumber == resp && !double.IsNaN(rr.Score))
                                        {
                                            currValue = new MRdouble(rr.Score);
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (entry.AnswerType == AnswerType.Multi)
                            {
                                int responses = 0;
                                int[] intArr = null;
                                if (drqc.DataRow[index] != DBNull.Value)
                                {
                                    intArr = DataConvert.GetMultiIntFromDataQuick((string)drqc.DataRow[index]);
                                    responses = intArr.Length;
                                }

                                if (intArr != null && responses > 0 && dcQ.HasOnePlusResponses)
                                {
                                    bool gotResult = false;
                                    foreach (int r in intArr)
                                    {
                                        foreach (Response rr in dcQ.ResponseList)
                                        {
                                            if (rr.ResponseNumber == r && !double.IsNaN(rr.Score))
                                            {
                                                currValue = new MRdouble(rr.Score);
                                                gotResult = true;
                                                break;
                                            }
                                        }
                                        if (gotResult) break;
                                    }
                                }                              
                            }
                        }
                        else if (def.ArithIsMinMax)
                        {
                            // Min and Max scan their entries and ignore undefined values. The
                            // first defined value is the starting point, and each later one
                            // replaces it if smaller or larger; if every value is undefined, the
                            // result stays undefined.
                            currValue = new MRdouble();
                            DefArithMinMax dc = (DefArithMinMax)def;
                            foreach (DefArithMMEntry dcEntry in dc.EntryNames)
                            {
                                dcEntry.LastBase1 = PdpForData.Entries.EntryFindEntryBase1(dcEntry.EntryName, dcEntry.LastBase1);
                                if (dcEntry.LastBase1 <= 0)
                                {
                                    dlitThis = DataLogItemTypes.AbortProjectChanged;
                                    dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qve as Entry, sExtra);
                                    return currValue;
                                }

                                int index = ColumnsInData[dcEntry.LastBase1 - 1];
                                Entry entry = EntryCollection[dcEntry.LastBase1 - 1];
                                MRdouble tempValue = new MRdouble();
                                if (entry.AnswerType == AnswerType.Single)
                                {
                                    int resp = 0;
                                    if (drqc.DataRow[index] != DBNull.Value)
                                    {
                                        resp = (int)drqc.DataRow[index];
                                    }
                                    tempValue = (long)resp;
                                }
                                else if (entry.AnswerType == AnswerType.Integer)
                                {
                                    if (drqc.DataRow[index] != DBNull.Value)
                                    {
                                        tempValue = (long)drqc.DataRow[index];
                                    }
                                }
                                else if (entry.AnswerType == AnswerType.Date)
                                {
                                    if (drqc.DataRow[index] != DBNull.Value)
                                    {
                                        DateTime dtTime = (DateTime)drqc.DataRow[index];
                                        tempValue = (dtTime.Year * 10000L + dtTime.Month * 100L + dtTime.Day);
                                    }
                                }
                                else if (entry.AnswerType == AnswerType.Time)
                                {
                                    if (drqc.DataRow[index] != DBNull.Value)
                                    {
                                        DateTime dtTime = (DateTime)drqc.DataRow[index];
                                        tempValue = (double)(dtTime.Hour * 10000L + dtTime.Minute * 100L + dtTime.Second);
                                    }
                                }
                                else if (entry.AnswerType == AnswerType.Float)
                                {
                                    if (drqc.DataRow[index] != DBNull.Value)
                                    {
                                        tempValue = (double)drqc.DataRow[index];
                                    }
                                }
                                if (tempValue.IsValid)
                                {
                                    if (currValue.IsValid)
                                    {
                                        if (def.ArithType == DefArithTypes.FunctionMin)
                                        {
                                            if (tempValue < currValue)
                                            {
                                                currValue = tempValue;
                                            }
                                        }
                                        else if (def.ArithType == DefArithTypes.FunctionMax)
                                        {
                                            if (tempValue > currValue)
                                            {
                                                currValue = tempValue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        currValue = tempValue;
                                    }
                                }
                            }
                        }
                        // put the value on the stack for loading when the closing parenthesis is found
                        MRdouble currVPlusPrev;
                        // A closing bracket supplies the bracket's sub-result instead of an item
                        // value, and that result is combined with the operator that came before
                        // the bracket.
                        if (def.ArithType == DefArithTypes.ControlClose)
                        {
                            currVPlusPrev = (MRdouble)stackValues.Pop();
                        }
                        else
                        {
                            currVPlusPrev = currValue;
                        }

                        // UndefinedAsZero replaces an undefined operand with 0, here and for the
                        // value under the operator below.
                        if (!currVPlusPrev.IsValid && qve.UndefinedAsZero)
                        {
                            currVPlusPrev = new MRdouble(0.0D);
                        }

                        // The pending operator decides how the new value combines with the one
                        // beneath it; Nothing just pushes the new value.
                        ArithOps prevValueOp = (ArithOps)stackValues.Pop();

                        if (prevValueOp == ArithOps.Nothing)
                        {
                            // 'this' was after an open bracket or something funny.

                            stackValues.Push(currVPlusPrev);
                        }
                        else if (prevValueOp == ArithOps.Plus)
                        {
                            MRdouble prevValue = (MRdouble)stackValues.Pop();
                            if (!prevValue.IsValid && qve.UndefinedAsZero)
                            {
                                prevValue = new MRdouble(0.0D);
                            }
                            stackValues.Push(prevValue + currVPlusPrev);
                        }
                        else if (prevValueOp == ArithOps.Minus)
                        {
                            MRdouble prevValue = (MRdouble)stackValues.Pop();
                            if (!prevValue.IsValid && qve.UndefinedAsZero)
                            {
                                prevValue = new MRdouble(0.0D);
                            }
                            stackValues.Push(prevValue - currVPlusPrev);
                        }
                        else if (prevValueOp == ArithOps.Times)
                        {
                            MRdouble prevValue = (MRdouble)stackValues.Pop();
                            if (!prevValue.IsValid && qve.UndefinedAsZero)
                            {
                                prevValue = new MRdouble(0.0D);
                            }
                            stackValues.Push(prevValue * currVPlusPrev);
                        }
                        else if (prevValueOp == ArithOps.Divide)
                        {
                            MRdouble prevValue = (MRdouble)stackValues.Pop();
                            if (!prevValue.IsValid && qve.UndefinedAsZero)
                            {
                                prevValue = new MRdouble(0.0D);
                            }
                            stackValues.Push(prevValue / currVPlusPrev);
                        }
                    }
                }

                // check the stack for any more additions...
                pValue = (MRdouble)stackValues.Pop();
            }
            catch (Exception ex)
            {
                // On an exception the result is an Unset MRdouble, and the log gets the item.
                dlitThis = DataLogItemTypes.ErrorRawException;
                dlLog.AddItem(dlitThis, drqc.RawSerialDetail, qve as Entry, sExtra, ex);
                pValue = new MRdouble(GeneralTypes.Unset);
            }

            return pValue;
        }
        #endregion // Checking options

        #region  Carry Forward Text

        /// <summary>
        /// Locate any entry texts with [...]s in and replace with correct answers.
        /// </summary>
        /// <param name="dr">The data row to look at.</param>
        /// <param name="indexEntryBase1">The entry to check.</param>
        /// <param name="strOld">The initial text.</param>
        /// <param name="wholeText">Whether the whole text must be there or not.</param>
        /// <returns>The string with changes in.</returns>
        public string CarryForwardText(DataRow dr, int indexEntryBase1, string strOld, bool wholeText)
        {
            // Builds text from a template whose bracketed names refer to earlier entries. Each
            // regex match is either a carry part in brackets or other text, and the bracket's
            // first word names the entry. Only entries before indexEntryBase1 are substituted,
            // which also bounds the recursion through response texts. With wholeText the other
            // text and unresolved brackets are kept; without it only the substituted values are
            // returned, joined by the separator text.
            string fullText = "";
            try
            {
                MatchCollection mc = RegexStore.regexCarryForwardAll.Matches(strOld);
                foreach (Match m in mc)
                {
                    if (m.Result("${carry}") != "")
                    {
                        // [match]
                        string carry = m.Result("${carry}");

                        // get rid of [ and ]
                        string name = carry.Substring(1, carry.Length - 2);

                        // get rid of any space after this.
                        int pos = name.IndexOf(' ');
                        // For [Q3 extra] the name is Q3, and a name with no space is used whole.
                        if (pos >= 0)
                        {
                            name = name.Substring(0, pos);
                        }

                        // Only positive indices below the current entry are substituted.
                        int indName = PdpForData.EntryFindEntryBase1(name);
                        if (indName > 0 && indName < indexEntryBase1)
                        {
                            if (!wholeText && fullText.Length > 0)
                            {
                                fullText += AllTexts.INF_Separator_Text;
                            }
                            fullText += CarryForwardValue(dr, indName, wholeText);
                        }
                        else if (wholeText)
                        {
                            fullText += carry;
                        }
                    }
                    else
                    {
                        if (wholeText)
                        {
                            fullText += m.Result("${rest}");
                        }
                    }
                }
            }
            catch
            {
                // Any exception appends the error text to what has been built so far.
                fullText += AllTexts.INF_Error_Text;
            }
            return fullText;
        }

        /// <summary>
        /// Create readable versions of code values. For text showing and for storage.
        /// </summary>
        /// <param name="dr">The data row to look at.</param>
        /// <param name="indexBase1">The entry to locate in the data row.</param>
        /// <param name="wholeText">Whether it's whole text or a carry forward result.</param>
        /// <returns></returns>
        private string CarryForwardValue(DataRow dr, int indexBase1, bool wholeText)
        {
            // Turns the stored value of one entry in the row into display text. Any exception, or
            // an answer type not handled below, ends with the error text.
            try
            {
                // see which column is wanted
                Entry entry = PdpForData.Entries[indexBase1 - 1];
                int col = ColumnsInData[indexBase1 - 1];

                // get the data
                object obj = dr[col];

                // Empty cells read as the no-responses text.
                if (obj == DBNull.Value)
                {
                    return AllTexts.INF_Responses_None;
                }

                // get data for logic types
                if (entry.EntryType == EntryTypes.Filter)
                {
                    // Filter columns show the true or false text.
                    if ((bool)obj)
                    {
                        return AllTexts.INF_Logic_True;
                    }
                    else
                    {
                        return AllTexts.INF_Logic_False;
                    }
                }

                // get the data as string for printing
                if (entry.AnswerType == AnswerType.Single)
                {
                    // Single shows the chosen response's text, and an unknown number shows the
                    // no-responses text.
                    QueVarEntry qve = (QueVarEntry)(entry);
                    int j = (int)obj;

                    // replace the raw code with the assigned text
                    Response rr = qve.ResponseList.GetResponseNumber(j);
                    if (rr == null)
                    {
                        return AllTexts.INF_Responses_None;
                    }

                    // When the chosen response routes to a question answered as Character or
                    // Verbatim, that question's stored text is shown instead of the response text.
                    if (rr.EntryType == EntryTypes.Question)
                    {
                        QuestionResponse qr = (QuestionResponse)rr;
                        if (qr.RoutingAfter != null)
                        {
                            if (qr.RoutingAfter.RoutingType == RoutingTypes.Question)
                            {
                                string strQ = qr.RoutingAfter.RoutingText;
                                int ind = PdpForData.EntryFindEntryBase1(strQ);
                                if (ind > 0)
                                {
                                    Entry e = PdpForData.Entries[ind - 1];
                                    if (e.AnswerType == AnswerType.Character
                                        || e.AnswerType == AnswerType.Verbatim)
                                    {
                                        return CarryForwardValue(dr, ind, wholeText);
                                    }
                                }
                            }
                        }
                    }

                    // Response text containing [ is expanded through CarryForwardText, limited to
                    // entries before this one.
                    if (rr.Text.Contains("["))
                    {
                        return CarryForwardText(dr, indexBase1, rr.Text, wholeText);
                    }
                    else
                    {
                        return rr.Text;
                    }
                }
                else if (entry.AnswerType == AnswerType.Multi)
                {
                    // Multi shows each answer's text in stored order, joined by the multi
                    // separator. Unknown numbers show the error text in their place, and routing
                    // and bracket expansion follow the Single rules.
                    QueVarEntry qve = (QueVarEntry)(entry);
                    string str = (string)obj;

                    // splice the result into an array to disentangle it.
                    int[] iArr = DataConvert.GetMultiIntFromDataQuick(str);
                    int iArrlen = iArr.Length;
                    if (iArrlen == 0)
                    {
                        return AllTexts.INF_Responses_None;
                    }

                    string strMulti = "";

                    // replace the raw code with the assigned text
                    foreach (int j in iArr)
                    {
                        if (strMulti.Length > 0)
                        {
                            strMulti += AllTexts.INF_Separator_Multi;
                        }

                        Response r = qve.ResponseList.GetResponseNumber(j);
                        if (r == null)
                        {
                            strMulti += AllTexts.INF_Error_Text;
                        }
                        else
                        {
                            bool foundResult = false;
                            if (r.EntryType == EntryTypes.Question)
                            {
                                QuestionResponse qr = (QuestionResponse)r;
                                if (qr.RoutingAfter != null)
                                {
                                    if (qr.RoutingAfter.RoutingType == RoutingTypes.Question)
                                    {
                                        string strQ = qr.RoutingAfter.RoutingText;
                                        int ind = PdpForData.EntryFindEntryBase1(strQ);
                                        if (ind > 0)
                                        {
                                            Entry e = PdpForData.Entries[ind - 1];
                                            if (e.AnswerType == AnswerType.Character
                                                || e.AnswerType == AnswerType.Verbatim)
                                            {
                                                strMulti += CarryForwardValue(dr, ind, wholeText);
                                                foundResult = true;
                                            }
                                        }
                                    }
                                }
                            }

                            if (!foundResult)
                            {
                                if (r.Text.Contains("["))
                                {
                                    strMulti += CarryForwardText(dr, indexBase1, r.Text, wholeText);
                                }
                                else
                                {
                                    strMulti += r.Text;
                                }
                            }
                        }
                    }
                    return strMulti;
                }
                else if (entry.AnswerType == AnswerType.Character)
                {
                    // return if not raw code
                    return (string)obj;
                }
                else if (entry.AnswerType == AnswerType.Verbatim)
                {
                    // return if not raw code
                    return (string)obj;
                }
                else if (entry.AnswerType == AnswerType.Integer)
                {
                    // return if not raw code
                    return ((long)obj).ToString();
                }
                else if (entry.AnswerType == AnswerType.Date)
                {
                    DateTime dtTime = (DateTime)obj;
                    // Dates and times use the current culture's short formats.
                    return dtTime.ToShortDateString();
                }
                else if (entry.AnswerType == AnswerType.Time)
                {
                    // return if not raw code
                    return ((DateTime)obj).ToShortTimeString();
                }
                else if (entry.AnswerType == AnswerType.Float)
                {
                    // return if not raw code
                    double dVal = (double)obj;
                    // A NaN Float shows the undefined text; other values use the entry's display
                    // format.
                    if (Double.IsNaN(dVal))
                    {
                        return AllTexts.INF_Value_Undefined;
                    }
                    else
                    {
                        QueVarEntry qe = (QueVarEntry)(entry);
                        return dVal.ToString(qe.FormatForDisplay);
                    }
                }
            }
            catch
            {
            }

            return AllTexts.INF_Error_Text;
        }
        #endregion // Carry Forward Text

        #region Verbatim Text

        /// <summary>
        /// Remove verbatims not in the main raw data file.
        /// </summary>
        public void VerbatimTidy()
        {
            // Removes rows of the loaded verbatim table whose details are not marked Used. Used is
            // not set anywhere in this class.
            foreach (VerbatimDetails vd in vdcVerbatim.Values)
            {
                if(vd.Used == false)
                {
                    // remove row because not allocated to a question.
                    sfdVerbatim.DtInUse.Rows.Remove(vd.drOriginal);
                }
            }
        }

        /// <summary>
        /// Add names from a list of verbatim entries, or if null do all of them.
        /// </summary>
        /// <param name="listNames">List of names to use.</param>
        public void VerbatimEntriesList(List<string> listNames)
        {
            // Rebuilds the list of 1-based entry indices to export. Names are matched with
            // List.Contains, so case must match exactly; a null list takes every Verbatim entry
            // instead.
            cintVerbatimBase1 = new System.Collections.ObjectModel.Collection<int>();
            try
            {
                for (int i = 0; i < PdpForData.Entries.Count; i++)
                {
                    Entry en = PdpForData.Entries[i];
                    if (listNames != null)
                    {
                        if (listNames.Contains(en.Name))
                        {
                            cintVerbatimBase1.Add(i + 1);
                        }
                    }
                    else if(en.AnswerType == AnswerType.Verbatim)
                    {
                        cintVerbatimBase1.Add(i + 1);
                    }
                }
            }
            catch (Exception e)
            {
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, e);
            }
        }

        /// <summary>
        /// Writes selected verbatim entries from data.
        /// If old verbatim info exists in the output, then combines it with new responses.
        /// If bit selected by format_ZZZVER entry then uses it, with possible ambiguity in multis.
        /// </summary>
        /// <param name="dsSelected">The data to use.</param>
        /// <param name="listNames"></param>
        /// <param name="sfdOut"></param>
        /// <returns>Number of records output.</returns>
        public long VerbatimMakeData(DataSelected dsSelected, List<string> listNames, SpreadFileDetails sfdOut)
        {
            // Writes one output row per non-blank verbatim answer in the selected data rows.
            // Without an existing verbatim file a new table is laid out. With one, its layout,
            // encoding and separator are reused, and its rows supply earlier values keyed by
            // serial and entry index.
            long iOut = 0;
            try
            {
                if (sfdVerbatim == null)
                {
                    VerbatimEntriesList(listNames);
                    MakeNewVerbatimTable(sfdOut);
                }
                else
                {
                    if (listNames != null)
                    {
                        // With an existing file and no names, the list from an earlier
                        // VerbatimEntriesList call is reused.
                        VerbatimEntriesList(listNames);
                    }
                    sfdOut.DtInUse = sfdVerbatim.DtInUse.Clone();
                    sfdOut.EncodingSpread = sfdVerbatim.EncodingSpread;
                    sfdOut.StrSeparator = sfdVerbatim.StrSeparator;
                }

                // The date and time are taken once, so every row written in this call carries the
                // same stamp.
                DateTime fileDate = DateTime.Now;
                string strDate = fileDate.ToShortDateString();
                string strTime = fileDate.ToShortTimeString();
                // Optional columns are written only when the table has them, and the VerbatimEntry
                // column is added if it is absent.
                bool bdate = sfdOut.DtInUse.Columns.Contains(AllTexts.CON_Verbatim_Date);
                bool btime = sfdOut.DtInUse.Columns.Contains(AllTexts.CON_Verbatim_Time);
                bool buser = sfdOut.DtInUse.Columns.Contains(AllTexts.CON_Verbatim_User);
                bool bwhich = sfdOut.DtInUse.Columns.Contains(AllTexts.CON_Verbatim_Which);
                if (!sfdOut.DtInUse.Columns.Contains(AllTexts.CON_Verbatim_VerbatimEntry))
                { sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_VerbatimEntry, typeof(string)); }

                foreach (DataRow drIn in DataTable.Rows)
                {
                    // Column 3 is the selection flag: ColumnSelectedOnly keeps rows where it is
                    // non-zero, and NotColumnSelectedOnly keeps rows where it is zero.
                    if (dsSelected == DataSelected.ColumnSelectedOnly)
                        if (GetCell.GetIntFromDR(drIn[3]) == 0) continue;
                    if (dsSelected == DataSelected.NotColumnSelectedOnly)
                        if (GetCell.GetIntFromDR(drIn[3]) != 0) continue;
                    // The serial must be non-null, as it is unboxed to long.
                    long serial = (long)drIn[1];

                    // For each record in the data file.
                    foreach (int i in cintVerbatimBase1)
                    {
                        // find the main Entry the data refers to.
                        int indexDataColumn = ColumnsInData[i - 1];
                        // Entries without a data column are skipped.
                        if (indexDataColumn < 0)
                        {
                            continue;
                        }

                        if (drIn[indexDataColumn] != DBNull.Value)
                        {
                            string strVer = (string)drIn[indexDataColumn];

                            if (!string.IsNullOrWhiteSpace(strVer))
                            {
                                // Create an empty line for output.
                                DataRow drOut = null;
                                bool changeText = false;
                                bool newRow = false;
                                // An existing answer for the same serial and entry index is copied
                                // from the original row, and changeText records whether the
                                // verbatim text differs from it.
                                if (vdcVerbatim != null)
                                {
                                    // if old verbatim stuff exists, use it.
                                    VerbatimKey vk = new VerbatimKey(serial, i);
                                    if (vdcVerbatim.ContainsKey(vk))
                                    {
                                        if (vdcVerbatim.TryGetValue(vk, out VerbatimDetails vd))
                                        {
                                            drOut = sfdOut.DtInUse.NewRow();
                                            drOut.ItemArray = vd.drOriginal.ItemArray;
                                            string strTextOld = (string) vd.drOriginal[AllTexts.CON_Verbatim_Verbatim];
                                            if (string.Compare(strTextOld, strVer) != 0)
                                            {
                                                changeText = true;
                                            }
                                        }
                                    }
                                }

                                // With no earlier answer, the row starts empty and counts as new.
                                if (drOut == null)
                                {
                                    // no data found - start from scratch.
                                    drOut = sfdOut.DtInUse.NewRow();
                                    newRow = true;
                                }

                                // write the serial number.
                                drOut[AllTexts.CON_Verbatim_Serial] = serial.ToString();
                                // Date, time and user are stamped only on new rows or rows whose
                                // text changed, so unchanged answers keep their earlier stamps.
                                if ((newRow || changeText)
                                    && (bdate || btime || buser))
                                {
                                    // if new row or changed text and output fields exist then write updates.
                                    if (bdate)
                                    {
                                        drOut[AllTexts.CON_Verbatim_Date] = strDate;
                                    }
                                    if (btime)
                                    {
                                        drOut[AllTexts.CON_Verbatim_Time] = strTime;
                                    }
                                    if (buser)
                                    {
                                        drOut[AllTexts.CON_Verbatim_User] = System.Environment.UserName;
                                    }

                                }
                                // The Which column holds the entry text with bracketed references
                                // resolved to earlier answers, values only. It is empty when the
                                // text has no brackets.
                                if (bwhich)
                                {
                                    string strWhichResponse = "";
                                    Entry entry = PdpForData.Entries[i - 1];
                                    if (entry.Text.Contains("["))
                                    {
                                        strWhichResponse = CarryForwardText(drIn, i, entry.Text, false);
                                    }

                                    drOut[AllTexts.CON_Verbatim_Which] = strWhichResponse;
                                }
                                drOut[AllTexts.CON_Verbatim_Verbatim] = strVer;
                                QuestionEntry qe = (QuestionEntry)(EntryCollection[i - 1]);
                                // The Entry column takes strCodeToEntryName when it is set.
                                // Without it, only new rows get the entry name, so copied rows
                                // keep their earlier value.
                                if (qe.strCodeToEntryName != null)
                                {
                                    drOut[AllTexts.CON_Verbatim_Entry] = qe.strCodeToEntryName;
                                }
                                else if (newRow)
                                {
                                    drOut[AllTexts.CON_Verbatim_Entry] = qe.Name;
                                }

                                // Always write Entry to VerbatimEntry, regardless of original or if changed.
                                drOut[AllTexts.CON_Verbatim_VerbatimEntry] = qe.Name;

                                // Save it to the output data set.
                                sfdOut.DtInUse.Rows.Add(drOut);
                            }
                        }
                    }
                    // iOut counts the data rows that passed the selection filter, not the verbatim
                    // rows written.
                    iOut++;
                }
            }
            catch (Exception e)
            {
                // Errors go to the output file's log, and the count reached so far is returned.
                sfdOut.DlLogSpread.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }

            return iOut;
        }

        /// <summary>
        /// Set up data file for verbatim updates if none is in existence.
        /// </summary>
        /// <param name="sfdOut"></param>
        public void MakeNewVerbatimTable(SpreadFileDetails sfdOut)
        {
            // Lays out a fresh verbatim table with nine string columns named from AllTexts. The
            // encoding writes UTF-8 with a byte order mark and does not throw on invalid bytes,
            // and fields are comma-separated.
            sfdOut.DtInUse = new DataTable(sfdOut.StrFullFileName);
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_Serial, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_Date, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_Time, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_User, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_Which, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_Entry, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_Value, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_Verbatim, typeof(string));
            sfdOut.DtInUse.Columns.Add(AllTexts.CON_Verbatim_VerbatimEntry, typeof(string));
            sfdOut.EncodingSpread = new UTF8Encoding(true, false);
            sfdOut.StrSeparator = ",";
        }

        #endregion

        #region ExportData
        /// <summary>
        /// Locations of data columns.
        /// </summary>
        /// <returns></returns>
        public List<int> ColumnsWithLocations()
        {
            // Lists the table columns that go to output. It starts with column 1, the serial,
            // followed in entry order by every question column and the columns of filters and
            // variables stored in data. This is the same selection OutputCSVHeader and
            // OutputCSVRow make.
            List<int> colInData = new List<int>() { 1 };

            for (int i = 0; i < PdpForData.Entries.Count; i++)
            {
                int ind = ColumnsInData[i];
                if (ind >= 0)
                {
                    Entry entry = PdpForData.Entries[i];
                    if (entry.EntryType == EntryTypes.Filter)
                    {
                        FilterEntry fe = (FilterEntry)entry;
                        if (fe.StoreInData)
                        {
                            colInData.Add(ind);
                        }
                    }
                    else if (entry.EntryType == EntryTypes.Question)
                    {
                        colInData.Add(ind);
                    }
                    else if (entry.EntryType == EntryTypes.Variable)
                    {
                        VariableEntry ve = (VariableEntry)entry;
                        if (ve.StoreInData)
                        {
                            colInData.Add(ind);
                        }
                    }
                }
            }
            return colInData;
        }

        /// <summary>
        /// Write the data to a CSV file.
        /// </summary>
        /// <param name="dsSelected">What data is to be written.</param>
        /// <param name="UseModified"></param>
        /// <param name="sfdOut">The file to write to.</param>
        public void OutputCSVData(DataSelected dsSelected, bool UseModified, SpreadFileDetails sfdOut)
        {
            // Copies the chosen rows of the loaded table, or of DtModified, into a new table on
            // sfdOut whose columns come from OutputCSVHeader. Rows are filtered on the selection
            // flag in column 3.
            try
            {
                DataTable dtIn = DataTable;
                if (UseModified)
                {
                    dtIn = DtModified;
                }

                // Create the data table.
                sfdOut.DsSpread = new DataSet(AllTexts.CON_Author_XML);
                // The new table is named from the output file name and placed in a new DataSet on
                // sfdOut.
                sfdOut.DtInUse = sfdOut.DsSpread.Tables.Add(GetDataName.FromFileName(sfdOut.StrFullFileName));

                OutputCSVHeader(sfdOut);

                foreach (DataRow drIn in dtIn.Rows)
                {
                    if (dsSelected == DataSelected.ColumnSelectedOnly)
                        if (GetCell.GetIntFromDR(drIn[3]) == 0) continue;
                    if (dsSelected == DataSelected.NotColumnSelectedOnly)
                        if (GetCell.GetIntFromDR(drIn[3]) != 0) continue;
                    OutputCSVSerial(sfdOut, drIn);
                }

                sfdOut.DtInUse.AcceptChanges();
            }
            catch (Exception e)
            {
                // Failures here are logged to dlLog, while the helpers below log to the output
                // file's log.
                dlLog.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
            return;
        }

        /// <summary>
        /// Write the header for CSV file format.
        /// </summary>
        /// <param name="sfdOut">The file to write to.</param>
        /// <returns>True if successful.</returns>
        public bool OutputCSVHeader(SpreadFileDetails sfdOut)
        {
            // Adds the serial column, then one column per output entry, typed like its source
            // column. The column order must match OutputCSVRow, which fills cells by position.
            // Returns true even after a logged failure.
            try
            {
                // column for serial number
                DataColumn objCol = new DataColumn(AllTexts.CON_Serial_Show, System.Type.GetType("System.Int64"))
                {
                    AllowDBNull = true
                };
                sfdOut.DtInUse.Columns.Add(objCol);

                // column for each entry
                for (int i = 0; i < PdpForData.Entries.Count; i++)
                {
                    int dataColumn = ColumnsInData[i];
                    if (dataColumn >= 0)
                    {
                        Entry entry = PdpForData.Entries[i];
                        DataColumn newColumn = null;
                        if (entry.EntryType == EntryTypes.Filter)
                        {
                            FilterEntry fe = (FilterEntry)entry;
                            if (fe.StoreInData)
                            {
                                newColumn = new DataColumn(entry.Name, DataTable.Columns[dataColumn].DataType)
                                {
                                    AllowDBNull = true
                                };
                                newColumn.ExtendedProperties.Add("Entry", entry);
                                sfdOut.DtInUse.Columns.Add(newColumn);
                            }
                        }
                        else if (entry.EntryType == EntryTypes.Question)
                        {
                            newColumn = new DataColumn(entry.Name, DataTable.Columns[dataColumn].DataType)
                            {
                                AllowDBNull = true
                            };
                            newColumn.ExtendedProperties.Add("Entry", entry);
                            if (entry.AnswerType == AnswerType.Float)
                            {
                                QueVarEntry qve = (QueVarEntry)entry;
                                if (qve.DecimalPlaces > 0)
                                {
                                    newColumn.ExtendedProperties.Add("Format", qve.FormatForDisplay);
                                }
                            }
                            sfdOut.DtInUse.Columns.Add(newColumn);
                        }
                        else if (entry.EntryType == EntryTypes.Variable)
                        {
                            VariableEntry ve = (VariableEntry)entry;
                            if (ve.StoreInData)
                            {
                                newColumn = new DataColumn(ve.Name, DataTable.Columns[dataColumn].DataType)
                                {
                                    AllowDBNull = true
                                };
                                newColumn.ExtendedProperties.Add("Entry", entry);
                                if (entry.AnswerType == AnswerType.Float)
                                {
                                    QueVarEntry qve = (QueVarEntry)entry;
                                    if (qve.DecimalPlaces > 0)
                                    {
                                        newColumn.ExtendedProperties.Add("Format", qve.FormatForDisplay);
                                    }
                                }
                                sfdOut.DtInUse.Columns.Add(newColumn);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                sfdOut.DlLogSpread.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
            return true;
        }

        /// <summary>
        /// Write the header for CSV file format but for string output.
        /// </summary>
        /// <returns>The header line.</returns>
        public string OutputCSVHeaderToString()
        {
            // Builds the same header as a comma-joined line of names, without quoting.
            StringBuilder stb = new StringBuilder();
            try
            {
                stb.Append(AllTexts.CON_Serial_Show);

                // column for each entry
                for (int i = 0; i < PdpForData.Entries.Count; i++)
                {
                    int dataColumn = ColumnsInData[i];
                    if (dataColumn >= 0)
                    {
                        Entry entry = PdpForData.Entries[i];
                        if (entry.EntryType == EntryTypes.Filter)
                        {
                            FilterEntry fe = (FilterEntry)entry;
                            if (fe.StoreInData)
                            {
                                stb.Append("," + entry.Name);
                            }
                        }
                        else if (entry.EntryType == EntryTypes.Question)
                        {
                            stb.Append("," + entry.Name);
                        }
                        else if (entry.EntryType == EntryTypes.Variable)
                        {
                            VariableEntry ve = (VariableEntry)entry;
                            if (ve.StoreInData)
                            {
                                stb.Append("," + entry.Name);
                            }
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            return stb.ToString();
        }

        /// <summary>
        /// Create and save a serial's data row in the the file being used.
        /// </summary>
        /// <param name="sfdOut">The file to write to.</param>
        /// <param name="datarow">The data row to be output.</param>
        /// <returns>True if successful.</returns>
        private bool OutputCSVSerial(SpreadFileDetails sfdOut, DataRow datarow)
        {
            // Creates and adds one output row. Failures are logged, and true is returned either
            // way.
            try
            {
                DataRow newrow = OutputCSVRow(sfdOut, datarow);

                // Save the row
                sfdOut.DtInUse.Rows.Add(newrow);
            }
            catch (Exception e)
            {
                sfdOut.DlLogSpread.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
            return true;
        }

        /// <summary>
        /// Create a serial's data row in the the file being used.
        /// </summary>
        /// <param name="sfdOut">The file to write to.</param>
        /// <param name="datarow">The data row to be output.</param>
        /// <returns>True if successful.</returns>
        public DataRow OutputCSVRow(SpreadFileDetails sfdOut, DataRow datarow)
        {
            // Copies the serial to column 0 and each output entry's value to the next position, in
            // the order OutputCSVHeader created them. The row is not added to the table; on an
            // exception it comes back partly filled, or null if NewRow failed.
            DataRow newrow = null;
            try
            {
                // Create a data row.
                newrow = sfdOut.DtInUse.NewRow();

                newrow[0] = datarow[1];
                int newCol = 1;

                // Write a value for each entry
                for (int i = 0; i < PdpForData.Entries.Count; i++)
                {
                    int dataColumn = ColumnsInData[i];
                    if (dataColumn >= 0)
                    {
                        Entry entry = PdpForData.Entries[i];
                        if (entry.EntryType == EntryTypes.Filter)
                        {
                            FilterEntry fe = (FilterEntry)entry;
                            if (fe.StoreInData)
                            {
                                newrow[newCol++] = datarow[dataColumn];
                            }
                        }
                        else if (entry.EntryType == EntryTypes.Question)
                        {
                            newrow[newCol++] = datarow[dataColumn];
                        }
                        else if (entry.EntryType == EntryTypes.Variable)
                        {
                            VariableEntry ve = (VariableEntry)entry;
                            if (ve.StoreInData)
                            {
                                newrow[newCol++] = datarow[dataColumn];
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                sfdOut.DlLogSpread.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
            return newrow;
        }

        /// <summary>
        /// Decode columns from a data row into a temporary InputRecordInfo.
        /// </summary>
        /// <param name="drToConvert">The data row to decode.</param>
        /// <param name="indexBase1">The index of the entry to be modified.</param>
        /// <param name="dlLogConvert">The data log to use for the decode.</param>
        /// <param name="newRecord">Whether it is a new record - so unmodified existing data.</param>
        /// <returns>The InputRecordInfo to be used.</returns>
        public InputRecordInfo DataRowToInputRecordInfo(DataRow drToConvert, int indexBase1, DataLog dlLogConvert, bool newRecord)
        {
            // Converts a table row into an InputRecordInfo whose arrays are indexed by table
            // column: the fixed columns first, then each entry at its ColumnsInData position. Each
            // value is wrapped with a status saying where it came from.
            InputRecordInfo irInOut = new InputRecordInfo();
            try
            {
                irInOut.DrSource = drToConvert;
                // The arrays have FixedColumns.Count + entriesWithData slots, so entry columns
                // have to be numbered below that total.
                irInOut.IeiDataValues = new InputEntryInfo[FixedColumns.Count + entriesWithData];
                irInOut.ReachedEntry = new bool[FixedColumns.Count + entriesWithData];
                // With a positive indexBase1 every column counts as reached; otherwise only the
                // fixed columns do.
                for (int i = 0; i < irInOut.ReachedEntry.Length; i++)
                {
                    if (indexBase1 > 0 || i < FixedColumns.Count)
                    {
                        irInOut.ReachedEntry[i] = true;
                    }
                    else
                    {
                        irInOut.ReachedEntry[i] = false;
                    }
                }

                // The five fixed columns are copied as Existing values: file number, serial,
                // sequence, selected flag and input number.
                irInOut.IeiDataValues[0] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetIntFromDR(drToConvert[0]));
                irInOut.IeiDataValues[1] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetLongFromDR(drToConvert[1]));
                irInOut.IeiDataValues[2] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetIntFromDR(drToConvert[2]));
                irInOut.IeiDataValues[3] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetIntFromDR(drToConvert[3]));
                irInOut.IeiDataValues[4] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetIntFromDR(drToConvert[4]));

                for (int i = 0; i < PdpForData.Entries.Count; i++)
                {
                    if (ColumnsInData[i] < 0)
                    {
                        continue;
                    }

                    int currCol = ColumnsInData[i];
                    Entry entry = PdpForData.Entries[i];

                    try
                    {
                        // Filters are always Calculated values.
                        if (entry.EntryType == EntryTypes.Filter)
                        {
                            bool b = GetCell.GetBoolFromDR(drToConvert[currCol]);
                            irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated, b);
                        }
                        else if (entry.EntryType == EntryTypes.Question)
                        {
                            // Empty questions are Untouched in a new record and Existing in an old
                            // one.
                            if (drToConvert[currCol] == DBNull.Value)
                            {
                                if (newRecord)
                                {
                                    irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Untouched);
                                }
                                else
                                {
                                    irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Existing);
                                }
                            }
                            else
                            {
                                QuestionEntry qe = (QuestionEntry)entry;
                                switch (entry.AnswerType)
                                {
                                    case AnswerType.Single:
                                        int value = GetCell.GetIntFromDR(drToConvert[currCol]);
                                        // A Single value equal to the reject response is marked
                                        // RejectAdded rather than Existing.
                                        if (qe.RejectResponseBase1 > 0
                                            && value == qe.ResponseList[qe.RejectResponseBase1 - 1].ResponseNumber)
                                        {
                                            irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.RejectAdded, value);
                                        }
                                        else
                                        {
                                            irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Existing, value);
                                        }
                                        break;

                                    case AnswerType.Multi:
                                        string str = GetCell.GetStringFromDR(drToConvert[currCol]);
                                        int[] values = DataConvert.GetMultiIntFromDataQuick(str);
                                        // A Multi counts as RejectAdded only when its only answer
                                        // is the reject response.
                                        if (qe.RejectResponseBase1 > 0 && values.Length == 1
                                            && values[0] == qe.ResponseList[qe.RejectResponseBase1 - 1].ResponseNumber)
                                        {
                                            irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.RejectAdded, values);
                                        }
                                        else
                                        {
                                            irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Existing, values);
                                        }
                                        break;

                                    case AnswerType.Integer:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetLongFromDR(drToConvert[currCol]));
                                        break;

                                    case AnswerType.Date:
                                    case AnswerType.Time:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetDateTimeFromDR(drToConvert[currCol]));
                                        break;

                                    case AnswerType.Float:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetDoubleFromDR(drToConvert[currCol]));
                                        break;

                                    case AnswerType.Character:
                                    case AnswerType.Verbatim:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Existing, GetCell.GetStringFromDR(drToConvert[currCol]));
                                        break;
                                }

                                // AnswerLock questions turn Existing values into AnswerLock;
                                // RejectAdded values stay as they are.
                                if (qe.AnswerLock)
                                {
                                    if (irInOut.IeiDataValues[currCol].ievCurrent.Ies == InputEntryStatus.Existing)
                                    {
                                        irInOut.IeiDataValues[currCol].ievCurrent.Ies = InputEntryStatus.AnswerLock;
                                    }
                                }
                            }
                        }
                        else if (entry.EntryType == EntryTypes.Variable)
                        {
                            // Variables are Calculated whether empty or not.
                            if (drToConvert[currCol] == DBNull.Value)
                            {
                                irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated);
                            }
                            else
                                switch (entry.AnswerType)
                                {
                                    case AnswerType.Single:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated,
                                            GetCell.GetIntFromDR(drToConvert[currCol]));
                                        break;

                                    case AnswerType.Multi:
                                        string str = GetCell.GetStringFromDR(drToConvert[currCol]);
                                        int[] values = DataConvert.GetMultiIntFromDataQuick(str);
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated,
                                            values);
                                        break;

                                    case AnswerType.Integer:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated,
                                            GetCell.GetLongFromDR(drToConvert[currCol]));
                                        break;

                                    case AnswerType.Date:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated,
                                            GetCell.GetDateTimeFromDR(drToConvert[currCol]));
                                        break;
                                    case AnswerType.Time:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated,
                                            GetCell.GetDateTimeFromDR(drToConvert[currCol]));
                                        break;

                                    case AnswerType.Float:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated,
                                            GetCell.GetDoubleFromDR(drToConvert[currCol]));
                                        break;

                                    case AnswerType.Character:
                                    case AnswerType.Verbatim:
                                        irInOut.IeiDataValues[currCol] = new InputEntryInfo(0, InputEntryStatus.Calculated,
                                            GetCell.GetStringFromDR(drToConvert[currCol]));
                                        break;
                                }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry is logged with that entry, and the remaining
                        // entries are still converted.
                        dlLogConvert.AddItem(DataLogItemTypes.ErrorRawException, null, entry, "DataRowToInputRecordInfo", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                dlLogConvert.AddItem(DataLogItemTypes.ErrorRawException, null, null, "DataRowToInputRecordInfo", ex);
            }

            return irInOut;
        }

        #endregion // Export Data

        #region Session

        /// <summary>
        /// Set session data.
        /// </summary>
        public void SetSessionZZZ()
        {
            // Fills session columns on every row. Nothing happens when there are no rows or no
            // session columns.
            if (DataTable == null || DataTable.Rows.Count == 0 || dstColumns == null)
            {
                return;
            }

            // Update any ZZZRAN etc to have the code, and empty value.
            foreach (DataRow dr in DataTable.Rows)
            {
                SetSessionForRow(dr);
            }
        }

        /// <summary>
        /// Update a data row for a single data row.
        /// </summary>
        /// <param name="Dr">The data row to be updated.</param>
        private void SetSessionForRow(DataRow Dr)
        {
            if (dstColumns == null)
            {
                return;
            }

            // Only empty cells are filled, so values already in the data are kept.
            for (int n = 0; n < PdpForData.Entries.Count; n++)
            {
                DataSessionType currSession = dstColumns[n];
                if (currSession != 0)
                {
                    int col = ColumnsInData[n];
                    if (Dr[col] == DBNull.Value)
                    {
                        switch (currSession)
                        {
                            case DataSessionType.ZZZSEQ:
                                // ZZZSEQ copies the row's serial.
                                Dr[col] = Dr[1];
                                break;

                            case DataSessionType.ZZZRAN:
                                // ZZZRAN takes four bytes from RNGCryptoServiceProvider as an int
                                // and makes it positive. Int32.MinValue, which Math.Abs cannot
                                // negate, becomes Int32.MaxValue, and results of 0 or 1 are raised
                                // by 2. The value is stored as eight upper-case hex digits, so 5
                                // becomes 00000005.
                                RNGCryptoServiceProvider rngcsp = new RNGCryptoServiceProvider();
                                byte[] byteArr = new byte[4];
                                rngcsp.GetBytes(byteArr);
                                int iRand = BitConverter.ToInt32(byteArr, 0);
                                if (iRand == Int32.MinValue)
                                {
                                    iRand = Int32.MaxValue;
                                }
                                else
                                {
                                    iRand = Math.Abs(iRand);
                                    if (iRand < 2)
                                    {
                                        iRand = iRand + 2;
                                    }
                                }
                                string strRan = iRand.ToString("X8");
                                Dr[col] = strRan;
                                break;

                            case DataSessionType.ZZZCNS:
                                // The machine name, user name, date and time all come from isd,
                                // which is set once in the constructor.
                                Dr[col] = isd.StrMachineName;
                                break;
                            case DataSessionType.ZZZUNS:
                                Dr[col] = isd.StrUserName;
                                break;
                            case DataSessionType.ZZZDTS:
                                Dr[col] = isd.DtAtStartup;
                                break;
                            case DataSessionType.ZZZTMS:
                                Dr[col] = isd.TmAtStartup;
                                break;

                            default:
                                break;
                        }
                    }
                }
            }

        }
        #endregion // Session

        #region CheckDataCount

        /// <summary>
        /// Set up arrays for CountDataResponses
        /// </summary>
        /// <param name="dct">Count respponses or texts?</param>
        /// <returns>True if suceeded.</returns>
        public bool CountDataResponses(DataCountType dct)
        {
            try
            {
                // Builds one counter per entry that has a data column. ResponseValues is sized to
                // the response list when the entry has responses, and TextValues is created when
                // its answer can be text. Entries without a column keep a null slot.
                dracArray = new DataRecordAnswerCount[PdpForData.Entries.Count];

                for (int entryBase0 = 0; entryBase0 < PdpForData.Entries.Count; entryBase0++)
                {
                    // we may be only interested in some entries.
                    int dataColumn = ColumnsInData[entryBase0];
                    if (dataColumn <= 0)
                    {
                        continue;
                    }
                    Entry eTest = PdpForData.Entries[entryBase0];
                    dracArray[entryBase0] = new DataRecordAnswerCount()
                    {
                        strEntryName = eTest.Name
                    };
                    QueVarEntry qeTest = eTest as QueVarEntry;
                    if (qeTest != null)
                    {
                        if (qeTest.HasOnePlusResponses)
                        {
                            dracArray[entryBase0].ResponseValues = new long[qeTest.ResponseList.Count];
                        }
                        if (qeTest.HasResponseAsText)
                        {
                            dracArray[entryBase0].TextValues = new Dictionary<string, DataRecordAnswerText>();
                        }
                    }
                }

                // Every non-empty cell raises AnyValidValue. Response counts index ResponseValues
                // with the response number minus 1, so numbers must run from 1 up to the response
                // count; any other number throws, and the catch rethrows it.
                foreach (DataRow dr in DataTable.Rows)
                {
                    for (int entryBase0 = 0; entryBase0 < PdpForData.Entries.Count; entryBase0++)
                    {
                        // we may be only interested in some entries.
                        int dataColumn = ColumnsInData[entryBase0];
                        if (dataColumn <= 0 || dr[dataColumn] == DBNull.Value)
                        {
                            continue;
                        }
                        dracArray[entryBase0].AnyValidValue++;
                        Entry eTest = PdpForData.Entries[entryBase0];
                        QueVarEntry qeTest = eTest as QueVarEntry;
                        if (qeTest != null)
                        {
                            if (dct == DataCountType.ResponsesOnly && qeTest.HasOnePlusResponses)
                            {
                                if (qeTest.AnswerType == AnswerType.Single)
                                {
                                    int iR = (int)dr[dataColumn];
                                    dracArray[entryBase0].ResponseValues[iR - 1]++;
                                }
                                else if (eTest.AnswerType == AnswerType.Multi)
                                {
                                    int[] multiStored = DataConvert.GetMultiIntFromDataQuick(GetCell.GetStringFromDR(dr[dataColumn]));
                                    // MaxValuesInMulti keeps the largest number of answers seen in
                                    // one row.
                                    if (multiStored.Length > dracArray[entryBase0].MaxValuesInMulti)
                                    {
                                        dracArray[entryBase0].MaxValuesInMulti = multiStored.Length;
                                    }
                                    foreach (int r in multiStored)
                                    {
                                        dracArray[entryBase0].ResponseValues[r - 1]++;
                                    }
                                }
                            }

                            // Text counts group values by their lower-case form and keep the first
                            // spelling seen. For example, Yes, yes and YES give one entry, yes,
                            // with count 3 and StrFirst Yes.
                            if (dct == DataCountType.TextsOnly && qeTest.HasResponseAsText)
                            {
                                string iBefore = (string)dr[dataColumn];
                                string iR = iBefore.ToLower();

                                if (dracArray[entryBase0].TextValues.ContainsKey(iR))
                                {
                                    dracArray[entryBase0].TextValues[iR].Count++;
                                }
                                else
                                {
                                    DataRecordAnswerText dracText = new DataRecordAnswerText()
                                    {
                                        StrFirst = iBefore,
                                        Count = 1L
                                    };

                                    dracArray[entryBase0].TextValues.Add(iR, dracText);
                                }
                            }
                        }
                    }
                }

            }
            catch
            {
                throw;
            }

            return true;
        }

        #endregion // Checks CountDataResponses

        #region Data Load

        /// <summary>
        /// Load a file of raw data to the DataTable.
        /// Open the textfile and read in the values.  
        /// Set up the raw Data Table for the serial number, the duplicate flag and the sequence number.
        /// </summary>
        /// <param name="rsd">Holder for serial details.</param>
        /// <param name="dnr">Whether to load values not referenced in the project.</param>
        /// <param name="recordAsString">The record being loaded. One of recordAsString and binaryRecord should be null.</param>
        /// <param name="recordRef">Whether the record has been referenced.</param>
        /// <param name="binaryRecord">The record being loaded. One of recordAsString and binaryRecord should be null.</param>
        /// <param name="binaryRecordRef">Whether the record has been referenced.</param>
        /// <param name="dlLog">The log if problems arise.</param>
        /// <param name="datarow">The row to save the values into.</param>
        public void LoadSerialRaw(RawSerialDetail rsd, DataNotReferenced dnr, 
            string recordAsString, char[] recordRef,
            short[] binaryRecord, short[] binaryRecordRef, 
            DataLog dlLog, DataRow datarow)
        {
            // A non-null binaryRecord selects the binary form, and the string arguments are then
            // ignored; otherwise the reverse applies.
            bool binary = (binaryRecord != null);
            datarow.BeginEdit();
            try
            {
                // Questions are read from the record into their columns. Filters and variables are
                // not read, but when unreferenced positions are tracked, their stored locations
                // are still marked so those positions are not reported.
                for (int n = 0; n < EntryCollection.Count; n++)
                {
                    int dataColumn = ColumnsInData[n];
                    if (dataColumn <= 0)
                    {
                        continue;
                    }

                    Entry entry = EntryCollection[n];
                    if (entry.EntryType == EntryTypes.Question)
                    {
                        DataLogItemTypes dlitThis = DataLogItemTypes.None;
                        LoadRawQuestion(rsd, recordAsString, recordRef, binaryRecord, binaryRecordRef,
                            binary, dnr, entry as QuestionEntry, dataColumn, ref dlitThis, dlLog, datarow);
                        // Any log item from reading marks the cell in error and flags the data as
                        // changed.
                        if (dlitThis != DataLogItemTypes.None)
                        {
                            dataChanged = true;
                            datarow.SetColumnError(dataColumn, DataLogItem.GetRealError(dlitThis));
                        }
                    }

                    // decide not referenced stuff here
                    if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                    { 
                        FilterEntry fEntry = entry as FilterEntry;
                        if (fEntry != null)
                        {
                            // A stored filter occupies one position at its 1-based DataLocation.
                            if (fEntry.StoreInData)
                            {
                                if (binary)
                                {
                                    DataConvert.UsedField(binaryRecordRef, fEntry.DataLocation - 1, 1);
                                }
                                else
                                {
                                    DataConvert.UsedField(recordRef, fEntry.DataLocation - 1, 1);
                                }
                            }
                        }
                        else
                        {
                            VariableEntry vEntry = entry as VariableEntry;
                            if (vEntry != null)
                            {
                                if (vEntry.StoreInData)
                                {
                                    // Stored Single, Integer and Float variables occupy DataWidth
                                    // positions. A Multi variable repeats its field DataRepeats
                                    // times, so location 40 with width 2 and 3 repeats covers 40,
                                    // 42 and 44.
                                    switch (entry.AnswerType)
                                    {
                                        case AnswerType.Single:
                                        case AnswerType.Integer:
                                        case AnswerType.Float:
                                            if (binary)
                                            {
                                                DataConvert.UsedField(binaryRecordRef, vEntry.DataLocation - 1, vEntry.DataWidth);
                                            }
                                            else
                                            {
                                                DataConvert.UsedField(recordRef, vEntry.DataLocation - 1, vEntry.DataWidth);
                                            }
                                            break;

                                        case AnswerType.Multi:
                                            for (int varResp = 0; varResp < vEntry.DataRepeats; varResp++)
                                            {
                                                int iCurrLocation = vEntry.DataLocation + varResp * vEntry.DataWidth;
                                                if (binary)
                                                {
                                                    DataConvert.UsedField(binaryRecordRef, iCurrLocation - 1, vEntry.DataWidth);
                                                }
                                                else
                                                {
                                                    DataConvert.UsedField(recordRef, iCurrLocation - 1, vEntry.DataWidth);
                                                }
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the entry loop, but the row is still closed and the
                // unreferenced count still runs.
                dlLog.AddItem(DataLogItemTypes.ErrorRawException, null, null, "LoadSerialRaw", ex);
            }
            datarow.EndEdit();

            if (datarow.HasErrors)
            {
                datarow.RowError = AllTexts.ERR_Data_RowFaulty;
            }

            // decide not referenced stuff here
            if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
            {
                if (binary)
                {
                    for (int col = 1; col <= binaryRecordRef.Length; col++)
                    {
                        if (binaryRecordRef[col - 1] != 0)
                        {
                            NotReferenced++;
                            if (dnr == DataNotReferenced.CountAndList)
                            {
                                dataChanged = true;
                                string strNR = col.ToString() + AllTexts.INF_Separator_Equals + RawDataConvert.BinaryColumnToCodeString(binaryRecordRef[col - 1]);
                                dlLog.AddItem(DataLogItemTypes.ErrorNotReferenced, rsd, null, strNR);
                            }
                        }
                    }
                }
                else
                {
                    for (int col = 1; col <= recordRef.Length; col++)
                    {
                        if (recordRef[col - 1] != ' ')
                        {
                            NotReferenced++;
                            if (dnr == DataNotReferenced.CountAndList)
                            {
                                dataChanged = true;
                                string strNR = (col.ToString() + AllTexts.INF_Separator_Equals + recordRef[col - 1]);
                                dlLog.AddItem(DataLogItemTypes.ErrorNotReferenced, rsd, null, strNR);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Load raw data of different types into the datatable
        /// </summary>
        /// <param name="recordAsString">The record being loaded. One of recordAsString and binaryRecord should be null.</param>
        /// <param name="binaryRecord">The record being loaded. One of recordAsString and binaryRecord should be null.</param>
        /// <param name="binary">The record is binary not string.</param>
        /// <param name="qe">The entry to be loaded.</param>
        /// <param name="dataColumn">The column the data is to be stored in.</param>
        /// <param name="datarow">The row to put the results in.</param>
        /// <param name="dlLog">The data log requested.</param>
        /// <param name="dlitThis">The log item output.</param>
        /// <param name="dnr">Whether the column is not referenced.</param>
        /// <param name="recordRef">Whether the record has been referenced.</param>
        /// <param name="binaryRecordRef">Whether the record has been referenced.</param>
        /// <param name="rsd">Serial number details.</param>
        private void LoadRawQuestion(RawSerialDetail rsd, 
            string recordAsString, char[] recordRef, 
            short[] binaryRecord, short[] binaryRecordRef, 
            bool binary, DataNotReferenced dnr, 
            QuestionEntry qe, int dataColumn,
            ref DataLogItemTypes dlitThis, DataLog dlLog, DataRow datarow)
        {
            switch (qe.AnswerType)
            {
                // read a value and validate it - continue to next column even if error.
                case AnswerType.Single:
                    // Single from individual locations: each response that needs a location is
                    // looked up at its own position and code. The first code found is stored;
                    // finding more than one counts as ResponseMulti, and the first is kept.
                    if (qe.IndividualLocations)
                    { 
                        if (qe.HasOnePlusResponses)
                        {
                            int howManyYes = 0;
                            foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                            {
                                if (qr.NeedsDataLocation)
                                {
                                    bool codeFound = false;
                                    if (binary)
                                    {
                                        codeFound = RawDataConvert.GetCodeFromBinary(binaryRecord,
                                            qr.DataLocationGet(qe.DataLocation) - 1, qr.DataCodeAsCharReal);
                                        // Only codes that were actually found are marked as used.
                                        if ((dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                                         && codeFound)
                                        {
                                            DataConvert.UsedCode(binaryRecordRef, 
                                                qr.DataLocationGet(qe.DataLocation) - 1, qr.DataCodeAsCharReal);
                                        }
                                    }
                                    else
                                    {
                                        codeFound = RawDataConvert.GetCodeFromString(recordAsString,
                                            qr.DataLocationGet(qe.DataLocation) - 1, qr.DataCodeAsCharReal);
                                        if ((dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                                            && codeFound)
                                        {
                                            DataConvert.UsedLocation(recordRef, 
                                                qr.DataLocationGet(qe.DataLocation) - 1);
                                        }
                                    }
                                    if (codeFound)
                                    {
                                        if (++howManyYes == 1)
                                        {
                                            datarow[dataColumn] = qr.ResponseNumber;
                                        }
                                    }
                                }
                            }
                            if (howManyYes > 1)
                            {
                                ResponseMulti++;
                                dlitThis = DataLogItemTypes.ErrorResponseMulti;
                                dlLog.AddItem(dlitThis, rsd, qe as Entry);
                            }
                        }
                    }
                    else
                    {
                        // Single from one field: reads DataWidth positions starting at
                        // DataLocation.
                        int iResp = 0;
                        DataValueTypes dvtTemp;
                        if (binary)
                        {
                            dvtTemp = RawDataConvert.GetValueFromBinary(binaryRecord, qe.DataLocation - 1, qe.DataWidth, out iResp);

                            // record all locations used - may be the fail or good ones.
                            if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                            {
                                DataConvert.UsedField(binaryRecordRef, qe.DataLocation - 1, qe.DataWidth);
                            }
                        }
                        else
                        {
                            dvtTemp = RawDataConvert.GetValueFromString(recordAsString, qe.DataLocation - 1, qe.DataWidth, out iResp);

                            // record all locations used - may be the fail or good ones.
                            if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                            {
                                DataConvert.UsedField(recordRef, qe.DataLocation - 1, qe.DataWidth);
                            }
                        }
                        if (dvtTemp == DataValueTypes.Good && iResp == 0
                            && qe.ResponseList.FindIndexOfNumber(0) < 0)
                        {
                            // A zero returned with the responses not defining a zero is a blank.
                            // prevents faulty flag later on.
                            dvtTemp = DataValueTypes.Blank;
                        }

                        // A good value is stored and the method returns. A blank leaves the cell
                        // empty silently, and anything else is faulty.
                        if (dvtTemp == DataValueTypes.Good)
                        {
                            datarow[dataColumn] = iResp;
                            return;
                        }
                        else if (dvtTemp != DataValueTypes.Blank)
                        {
                            // Faulty
                            Faulty++;
                            dlitThis = DataLogItemTypes.ErrorFaulty;
                            dlLog.AddItem(dlitThis, rsd, qe as Entry);
                        }
                    }
                    break;

                // read a value and validate it - continue to next column even if error.
                case AnswerType.Multi:
                    ResponseNumberValidCollection multiAnswer = new ResponseNumberValidCollection();

                    // Multi from individual locations: every response whose code is found is
                    // added, in response-list order.
                    if (qe.IndividualLocations)
                    {
                        if (qe.HasOnePlusResponses)
                        {
                            foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                            {
                                if (qr.NeedsDataLocation)
                                {
                                    bool codeFound;
                                    if (binary)
                                    {
                                        codeFound = RawDataConvert.GetCodeFromBinary(binaryRecord,
                                            qr.DataLocationGet(qe.DataLocation) - 1, qr.DataCodeAsCharReal);
                                        if ((dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                                            && codeFound)
                                        {
                                            DataConvert.UsedCode(binaryRecordRef,
                                                qr.DataLocationGet(qe.DataLocation) - 1, qr.DataCodeAsCharReal);
                                        }
                                    }
                                    else
                                    {
                                        codeFound = RawDataConvert.GetCodeFromString(recordAsString,
                                            qr.DataLocationGet(qe.DataLocation) - 1, qr.DataCodeAsCharReal);
                                        if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                                        {
                                            if (codeFound)
                                            {
                                                DataConvert.UsedLocation(recordRef, qr.DataLocationGet(qe.DataLocation) - 1);
                                            }
                                            else
                                            {
                                                // In text records, a '1' flag position that holds
                                                // '0' instead is still marked as used, so an
                                                // unchosen flag is not reported as unreferenced.
                                                if (qr.DataCodeAsCharReal == '1')
                                                {
                                                    if (RawDataConvert.GetCodeFromString(recordAsString,
                                                        qr.DataLocationGet(qe.DataLocation) - 1, '0'))
                                                    {
                                                        DataConvert.UsedLocation(recordRef, qr.DataLocationGet(qe.DataLocation) - 1);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (codeFound)
                                    {
                                        ResponseNumberValid newRV = new ResponseNumberValid(ResponseValids.Valid, qr.ResponseNumber);
                                        multiAnswer.Add(newRV);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Multi from repeated fields: DataRepeats fields of DataWidth each,
                        // starting at DataLocation, so location 20 with width 2 and 3 repeats
                        // reads 20, 22 and 24. Good values are kept in read order, and blanks are
                        // skipped. Other values are logged as faulty, and the remaining fields are
                        // still read.
                        for (int multiR = 0; multiR < qe.DataRepeats; multiR++)
                        {
                            int iCurrLocation = qe.DataLocation + multiR * qe.DataWidth;

                            int outResp;
                            DataValueTypes dvtTemp;
                            if (binary)
                            {
                                dvtTemp = RawDataConvert.GetValueFromBinary(binaryRecord,
                                    iCurrLocation - 1, qe.DataWidth, out outResp);

                                // record all locations used - may be the fail or good ones.
                                if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                                {
                                    DataConvert.UsedField(binaryRecordRef, iCurrLocation - 1, qe.DataWidth);
                                }
                            }
                            else
                            {
                                dvtTemp = RawDataConvert.GetValueFromString(recordAsString,
                                    iCurrLocation - 1, qe.DataWidth, out outResp);

                                // record all locations used - may be the fail or good ones.
                                if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                                {
                                    DataConvert.UsedField(recordRef, iCurrLocation - 1, qe.DataWidth);
                                }
                            }

                            if (dvtTemp == DataValueTypes.Good && outResp == 0
                            && qe.ResponseList.FindIndexOfNumber(0) < 0)
                            {
                                // A zero returned with the responses not defining a zero is a blank.
                                // prevents faulty flag later on.
                                dvtTemp = DataValueTypes.Blank;
                            }

                            if(dvtTemp == DataValueTypes.Good)
                            {
                                ResponseNumberValid newRV = new ResponseNumberValid(ResponseValids.Valid, outResp);
                                multiAnswer.Add(newRV);
                                continue;
                            }
                            else if(dvtTemp != DataValueTypes.Blank)
                            {
                                // Faulty
                                Faulty++;
                                dlitThis = DataLogItemTypes.ErrorFaulty;
                                dlLog.AddItem(dlitThis, rsd, qe as Entry);
                            }
                        }
                    }
                    // Answers are stored as numbers joined by single spaces, in the order found,
                    // without sorting or removing repeats.
                    if (multiAnswer.Count > 0)
                    {
                        if (multiAnswer.Count == 1)
                        {
                            datarow[dataColumn] = multiAnswer[0].Number.ToString();
                        }
                        else
                        {
                            StringBuilder stb = new StringBuilder();
                            foreach (ResponseNumberValid rnv in multiAnswer)
                            {
                                if (stb.Length > 0)
                                    stb.Append(" ");
                                stb.Append(rnv.Number.ToString());
                            }
                            datarow[dataColumn] = stb.ToString();
                        }
                    }
                    break;

                // read a value and validate it - continue to next column even if error.
                case AnswerType.Integer:
                case AnswerType.Date:
                case AnswerType.Time:
                    long outValue = 0;
                    DataValueTypes dvtValTemp;
                    if (binary)
                    {
                        dvtValTemp = RawDataConvert.GetValueFromBinary(binaryRecord, qe.DataLocation - 1, qe.DataWidth, out outValue);

                        // record all locations used - may be the fail or good ones.
                        if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                        {
                            DataConvert.UsedField(binaryRecordRef, qe.DataLocation - 1, qe.DataWidth);
                        }
                    }
                    else
                    {
                        dvtValTemp = RawDataConvert.GetValueFromString(recordAsString, qe.DataLocation - 1, qe.DataWidth, out outValue);

                        // record all locations used - may be the fail or good ones.
                        if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                        {
                            DataConvert.UsedField(recordRef, qe.DataLocation - 1, qe.DataWidth);
                        }
                    }

                    // Integer values are stored as long. Date and Time values above 0 are
                    // converted, with failures logged as out of range, while 0 leaves the cell
                    // empty without a log.
                    if (dvtValTemp == DataValueTypes.Good)
                    {
                        if(qe.AnswerType == AnswerType.Integer)
                        {
                            datarow[dataColumn] = outValue;
                            break;
                        }
                        else if (qe.AnswerType == AnswerType.Date)
                        {
                            if (outValue > 0)
                            {
                                if (DataConvertDT.YYYYMMDDToDateTime(outValue, out DateTime dtTime))
                                {
                                    datarow[dataColumn] = dtTime;
                                    break;
                                }
                                else
                                {
                                    ValueOutOfRange++;
                                    dlitThis = DataLogItemTypes.ErrorValueOutOfRange;
                                    dlLog.AddItem(dlitThis, rsd, qe as Entry, outValue.ToString());
                                }
                            }
                        }
                        else if (qe.AnswerType == AnswerType.Time)
                        {
                            if (outValue > 0)
                            {
                                if (DataConvertDT.HHMMSSToDateTime(outValue, out DateTime dtTime))
                                {
                                    datarow[dataColumn] = dtTime;
                                    break;
                                }
                                else
                                {
                                    ValueOutOfRange++;
                                    dlitThis = DataLogItemTypes.ErrorValueOutOfRange;
                                    dlLog.AddItem(dlitThis, rsd, qe as Entry, outValue.ToString());
                                }
                            }
                        }
                    }
                    else if (dvtValTemp != DataValueTypes.Blank)
                    {
                        // Faulty
                        Faulty++;
                        dlitThis = DataLogItemTypes.ErrorFaulty;
                        dlLog.AddItem(dlitThis, rsd, qe as Entry);
                    }
                    break;

                // read a value and validate it - continue to next column even if error.
                case AnswerType.Float:
                    // Float and Character follow the same rule: a good value is stored, a blank is
                    // left empty, and anything else is faulty.
                    DataValueTypes dvtTemp5;
                    double outValue5;
                    if (binary)
                    {
                        dvtTemp5 = RawDataConvert.GetValueFromBinary(binaryRecord, qe.DataLocation - 1, qe.DataWidth,
                            out outValue5);

                        // record all locations used - may be the fail or good ones.
                        if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                        {
                            DataConvert.UsedField(binaryRecordRef, qe.DataLocation - 1, qe.DataWidth);
                        }
                    }
                    else
                    {
                        dvtTemp5 = RawDataConvert.GetValueFromString(recordAsString, qe.DataLocation - 1, qe.DataWidth,
                            out outValue5);

                        // record all locations used - may be the fail or good ones.
                        if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                        {
                            DataConvert.UsedField(recordRef, qe.DataLocation - 1, qe.DataWidth);
                        }
                    }

                    if (dvtTemp5 == DataValueTypes.Good)
                    {
                        datarow[dataColumn] = outValue5;
                    }
                    else if (dvtTemp5 != DataValueTypes.Blank)
                    {
                        // Faulty
                        Faulty++;
                        dlitThis = DataLogItemTypes.ErrorFaulty;
                        dlLog.AddItem(dlitThis, rsd, qe as Entry);
                    }
                    break;

                // read a value and validate it - continue to next column even if error.
                case AnswerType.Character:
                    DataValueTypes dvtTemp2;
                    string outRes2;
                    if (binary)
                    {
                        dvtTemp2 = RawDataConvert.GetTextFromBinary(binaryRecord, qe.DataLocation - 1, qe.DataWidth,
                            out outRes2);

                        // record all locations used - may be the fail or good ones.
                        if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                        {
                            DataConvert.UsedField(binaryRecordRef, qe.DataLocation - 1, qe.DataWidth);
                        }
                    }
                    else
                    {
                        dvtTemp2 = RawDataConvert.GetTextFromString(recordAsString, qe.DataLocation - 1, qe.DataWidth,
                            out outRes2);

                        // record all locations used - may be the fail or good ones.
                        if (dnr == DataNotReferenced.CountOnly || dnr == DataNotReferenced.CountAndList)
                        {
                            DataConvert.UsedField(recordRef, qe.DataLocation - 1, qe.DataWidth);
                        }
                    }

                    if (dvtTemp2 == DataValueTypes.Good)
                    {
                        datarow[dataColumn] = outRes2;
                    }
                    else if (dvtTemp2 != DataValueTypes.Blank)
                    {
                        // Faulty
                        Faulty++;
                        dlitThis = DataLogItemTypes.ErrorFaulty;
                        dlLog.AddItem(dlitThis, rsd, qe as Entry);
                    }
                    break;

                // Verbatim and any other answer type are not read from raw records.
                default:
                    break;
            }
        }
        #endregion // Raw Data Load
    }
}
