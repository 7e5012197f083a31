using VeldaTro.Britenix.Portable.Library;
using System;
using System.IO;
using System.Collections.ObjectModel;


namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Defines options used by Input Windows to read in various data files 
    /// </summary>
    public class DataFileOptions
    {
        /// <summary>
        /// The type of tests that will be completed on the input sample data file
        /// </summary>
        public DataEditChecks Dec { get; set; }

        /// <summary>
        /// Indicates that the file will be updated, so may be in use
        /// </summary>
        public bool WillUpdate { get; set; }

        /// <summary>
        /// Data file must be whole - not updating or being edited
        /// </summary>
        public bool MustBeWhole { get; set; }

        /// <summary>
        /// The data must not be being prepared, so should be as-is. This applies to all loads (a load will wait until it can load this way)
        /// </summary>
        public bool MustNotBePrepared { get; set; }

        /// <summary>
        /// If a reference file, then checks will be made before saving for reference group duplicates
        /// </summary>
        public bool CheckNotRef { get; set; }

        /// <summary>
        /// If true, adds an extra verbatim file with the data only 
        /// </summary>
        public bool ForInputData { get; set; }

        /// <summary>
        /// True indicates the data file has been cleaned. It is also marked as a temp file.
        /// So, it is for an ad hoc load only of a data file cleaned using an admin program.
        /// </summary>
        public bool IsCleaned { get; set; }

        /// <summary>
        /// If set, load the verbatim version of the file.
        /// </summary>
        public string StrReadNamedFile { get; set; }

        public DataFileOptions()
        { }

        /// <summary>
        /// MustBeWhole follows WillUpdate: a file that will be updated must also be loaded whole.
        /// </summary>
        public DataFileOptions(DataEditChecks decIn, bool WillUpdateIn, bool MustNotBePreparedIn)
        {
            Dec = decIn;
            WillUpdate = WillUpdateIn;
            MustBeWhole = WillUpdate;
            MustNotBePrepared = MustNotBePreparedIn;

        }


    };

    /// <summary>
    /// A simple list of integers used with data files
    /// </summary>
    public class DataFileDataList : Collection<int>
    {
    }

    /// <summary>
    /// Holds all data files that have been loaded
    /// </summary>
    public class DataFileDataCollection : Collection<DataFileData>
    {
        /// <summary>
        /// Marks every data file as dead and empties the collection
        /// </summary>
        public void ClearAll()
        {
            // Each entry is marked dead before the list is emptied, which releases its record
            // block.
            foreach (DataFileData dfd in this)
                dfd.MarkAsDead();

            Clear();
        }

        /// <summary>
        /// Marks every live data file as needing a reload
        /// </summary>
        public void AllNeedReloading()
        {
            try
            {
                // Only the status changes here; the data and counters of each entry are kept.
                for (int i = 0; i < Items.Count; i++)
                {
                    DataFileData dfd = Items[i];

                    // A dead entry stays dead; only live entries become Dying.
                    if (dfd.drs != DataReadStatus.Dead)
                        dfd.drs = DataReadStatus.Dying;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Checks each data file against the file on disk and marks any that have changed since loading
        /// </summary>
        public void ClearDead()
        {
            try
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    DataFileData dfd = Items[i];

                    // Entries with no name, or whose file has gone, are left untouched.
                    if (dfd.strFullName != null && File.Exists(dfd.strFullName))
                    {
                        DateTime dtWritten = File.GetLastWriteTime(dfd.strFullName);

                        // The file is only treated as changed when its write time is later than
                        // the one recorded at load.
                        if (dtWritten > dfd.dtLastWritten)
                        {
                            // A file still being viewed or updated is only marked Dying, so its
                            // data stays usable until released.
                            if (dfd.HowManyUpdating <= 0 && dfd.HowManyViewing <= 0)
                            {
                                dfd.MarkAsDead();

                                // This walks later entries with the same name; when one is found,
                                // the name of this entry is cleared, so only the later entry keeps
                                // the name.
                                for (int j = Items.Count - 1; j > i; j--)
                                {
                                    DataFileData dfdOther = Items[j];

                                    if (dfdOther.strFullName == dfd.strFullName)
                                        dfd.strFullName = null;
                                }
                            }
                            else
                                dfd.drs = DataReadStatus.Dying;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Marks unused data files as dead, and empties the list if none are in use
        /// </summary>
        public void EmptyList()
        {
            // Entries are only removed if none is in use; otherwise the in-use ones stay and the
            // rest remain in the list as dead.
            try
            {
                bool bInUse = false;

                for (int i = 0; i < Items.Count; i++)
                {
                    DataFileData dfd = Items[i];

                    if (dfd.HowManyUpdating <= 0 && dfd.HowManyViewing <= 0)
                        dfd.MarkAsDead();
                    else
                        bInUse = true;
                }

                if (!bInUse)
                    Clear();
            }
            catch (Exception)
            { }
        }
    }

    /// <summary>
    /// Details of one data file, its data and the progress of its loading
    /// </summary>
    public class DataFileData
    {
        public DateTime dtLastWritten;
        public DataRecordBlock drb;
        public DataFileType drft;
        public DataReadStatus drs;
        public CSVDataProgress csvdp;
        public RawDataProgress rdp;
        public DataReadProgress drp;
        public DataCheckProgress dcp;
        public DataEditChecks dec;
        public string strFullName;
        public int HowManyViewing;
        public int HowManyUpdating;
        public bool DataHasChangedManual;
        public bool MainWindowSelected;
        public bool CheckZZZ;
        public bool IsLoadingNow;

        /// <summary>
        /// InitAll runs first because it clears the name and checks; they are set after it.
        /// </summary>
        public DataFileData(string strFullNameNew, DataEditChecks decNew)
        {
            InitAll();
            strFullName = strFullNameNew;
            dec = decNew;
        }

        /// <summary>
        /// Resets everything, keeping only the file name, and marks the data as dead
        /// </summary>
        public void MarkAsDead()
        {
            // The name is kept across the reset so a dead entry can still be matched to its file.
            string strName = strFullName;
            InitAll();
            drs = DataReadStatus.Dead;
            strFullName = strName;
        }

        /// <summary>
        /// Starts with status New and no name; MarkAsDead overrides the status afterwards.
        /// </summary>
        private void InitAll()
        {
            drs = DataReadStatus.New;
            strFullName = null;
            ClearProgress();
            dec = default(DataEditChecks);
            HowManyViewing = 0;
            HowManyUpdating = 0;
            MainWindowSelected = false;
            CheckZZZ = false;
            IsLoadingNow = false;
            DataHasChangedManual = false;
            dtLastWritten = DateTime.MinValue;

            // The record block is cleared before it is dropped, so anything still holding it sees
            // it emptied.
            if (drb != null)
            {
                drb.ClearAll();
                drb = null;
            }
        }

        /// <summary>
        /// Resets all progress markers to no data
        /// </summary>
        public void ClearProgress()
        {
            csvdp = CSVDataProgress.NoData;
            rdp = RawDataProgress.NoData;
            drp = DataReadProgress.NoData;
            dcp = DataCheckProgress.NoData;
        }

        /// <summary>
        /// The number of records held, once the data has been checked
        /// </summary>
        public long RecordsInData
        {
            get
            {
                // Counts are only given once checking is Ready or Empty; a partial check returns 0
                // even if rows are held.
                if (dcp == DataCheckProgress.Ready || dcp == DataCheckProgress.Empty)
                {
                    if (drb != null && drb.DataTable != null)
                        return drb.DataTable.Rows.Count;
                }

                return 0L;
            }
        }

        public bool IsDataAvailable(bool allowEmpty)
        {
            if (drb == null || drb.DataTable == null)
                return false;

            // Partial data counts as available; Empty data only when the caller allows it.
            return dcp == DataCheckProgress.Ready || dcp == DataCheckProgress.Partial ||
                (dcp == DataCheckProgress.Empty && allowEmpty);
        }

        public bool IsDataPartial()
        {
            return csvdp == CSVDataProgress.Partial || rdp == RawDataProgress.Partial ||
                drp == DataReadProgress.Partial || dcp == DataCheckProgress.Partial;
        }

        public UseDataAnswer UseDataNow(bool mustBeWhole)
        {
            return UseDataAnswer.YesUse;
        }

        /// <summary>
        /// Sets the file type from the file name, if not yet known
        /// </summary>
        public void GetFileTypeFromSuffix()
        {
            // The type is only worked out once; a type already set is kept.
            if (drft == default(DataFileType))
            {
                DataReadFileSubType drfst;
                drft = GetFileTypeFromName(strFullName, out drfst);
            }
        }

        /// <summary>
        /// Finds the file type and sub type from the file's extension
        /// </summary>
        public static DataFileType GetFileTypeFromName(string strFileName, out DataReadFileSubType drfst)
        {
            DataFileType dft = DataFileType.Unknown;
            drfst = DataReadFileSubType.Unknown;

            // A name with no extension or a null name gives an empty extension and so Unknown;
            // case is ignored, so ".CSV" matches ".csv".
            string strExtension = (Path.GetExtension(strFileName) ?? "").ToLowerInvariant();

            switch (strExtension)
            {
                case ".asc":
                    dft = DataFileType.RawData;
                    drfst = DataReadFileSubType.asc;
                    break;
                case ".uni":
                    dft = DataFileType.RawData;
                    drfst = DataReadFileSubType.uni;
                    break;
                case ".cba":
                    dft = DataFileType.RawData;
                    drfst = DataReadFileSubType.cba;
                    break;
                case ".cbe":
                    dft = DataFileType.RawData;
                    drfst = DataReadFileSubType.cbe;
                    break;
                case ".csi":
                    dft = DataFileType.RawData;
                    drfst = DataReadFileSubType.csi;
                    break;
                // This extension is read as CSV data.
                case ".qpsmrda":
                    dft = DataFileType.CSV;
                    drfst = DataReadFileSubType.qpsmrda;
                    break;
                case ".csv":
                    dft = DataFileType.CSV;
                    drfst = DataReadFileSubType.csv;
                    break;
                case ".txt":
                    dft = DataFileType.CSV;
                    drfst = DataReadFileSubType.txt;
                    break;
                case ".xml":
                    dft = DataFileType.CSV;
                    drfst = DataReadFileSubType.xml;
                    break;
                case ".xls":
                    dft = DataFileType.Spreadsheet;
                    drfst = DataReadFileSubType.xls;
                    break;
                case ".xlsx":
                    dft = DataFileType.Spreadsheet;
                    drfst = DataReadFileSubType.xlsx;
                    break;
                case ".xlsm":
                    dft = DataFileType.Spreadsheet;
                    drfst = DataReadFileSubType.xlsm;
                    break;
            }

            return dft;
        }
    }


}
