/*
 * Records the outcome of a data run. A DataLog keeps the occasion, details and start time, creates
 * its DataLogItemCollection only on the first AddItem, and raises its overall DataLogLevel as
 * items arrive. The collection caps how many items it stores but counts every item offered, so
 * TotalAdded can exceed TotalToShow. Each DataLogItem cannot change after construction, and its
 * display properties turn nulls into empty text, with GetRealError mapping the item type to a
 * message text.
 */
using System;
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    // DataLog contains the overall data logging information
    public class DataLog
    {
        /// <summary>
        /// Null until the first AddItem after StartLog or RestartDataLog; HasContents, TotalAdded
        /// and TotalToShow all treat null as an empty log.
        /// </summary>
        private DataLogItemCollection dlic;
        private DateTime dtStart;
        private long maxToShow;
        private string sOccasion;
        private string sDetails;

        /// <summary>
        /// Highest severity seen so far; StartLog and RestartDataLog reset it to None, and only
        /// SetLevel raises it.
        /// </summary>
        private DataLogLevels dll;

        // this is transient data so do not need to save it in xml or ProjectDetails
        private bool hasDuplicateSerials;

        public bool FirstIsRowNum { get; set; }

        public string StrProjectFull { get; set; }

        public DataLog(string sOccasionNew, string sDetailsNew, long MaxToShowNew)
        {
            StartLog(sOccasionNew, sDetailsNew, MaxToShowNew);
        }

        public DataLog(string sOccasionNew, string sDetailsNew, long MaxToShowNew, string strProjectFull)
        {
            StartLog(sOccasionNew, sDetailsNew, MaxToShowNew);
            StrProjectFull = strProjectFull;
        }

        /// <summary>
        /// Drops any existing items by setting the collection to null rather than clearing it, and
        /// stamps the start time in UTC; the new MaxToShow only reaches a collection that AddItem
        /// creates afterwards.
        /// </summary>
        public void StartLog(string sOccasionNew, string sDetailsNew, long MaxToShowNew)
        {
            // MaxToShowNew = number of items for show
            dlic = null;
            maxToShow = MaxToShowNew;
            dtStart = DateTime.UtcNow;
            sOccasion = sOccasionNew;
            sDetails = sDetailsNew;
            dll = DataLogLevels.None;
        }

        /// <summary>
        /// Unlike StartLog, keeps the occasion, details and MaxToShow, and resets only the items,
        /// the start time and the level; HasDuplicateSerials, FirstIsRowNum and StrProjectFull are
        /// left as they are.
        /// </summary>
        public void RestartDataLog()
        {
            dlic = null;
            dtStart = DateTime.UtcNow;
            dll = DataLogLevels.None;
        }

        // this is transient data so do not need to save it in xml or ProjectDetails
        public bool HasDuplicateSerials
        {
            get { return hasDuplicateSerials; }
            set { hasDuplicateSerials = value; }
        }

        public long MaxToShow
        {
            get { return maxToShow; }
            // Changing this after the first item has been added does not change the cap, because
            // the existing collection copied the value when it was created.
            set { maxToShow = value; }
        }

        public bool HasContents
        {
            get { return (dlic != null); }
        }

        public DataLogItemCollection DataLogItems
        {
            get { return dlic; }
        }

        public string Occasion
        {
            get { return sOccasion; }
        }

        public string Details
        {
            get { return sDetails; }
        }

        public DateTime DateTime
        {
            get { return dtStart; }
        }

        public DataLogLevels DataLogLevel
        {
            get { return dll; }
        }

        public long TotalAdded
        {
            get { if (dlic != null) { return dlic.TotalAdded; } return 0; }
        }

        public long TotalToShow
        {
            get { if (dlic != null) { return dlic.Count; } return 0; }
        }

        /// <summary>
        /// Every AddItem overload follows the same order: raise the level first, create the
        /// collection on demand with the current MaxToShow, then offer the item. So the level
        /// reflects the item even when the cap keeps it out of the list.
        /// </summary>
        public void AddItem(DataLogItemTypes dlit, string sExtra)
        {
            // Text item
            SetLevel(dlit);
            if (dlic == null)
            {
                dlic = new DataLogItemCollection(maxToShow);
            }
            // A text-only item carries no serial detail or entry, so its SerialAsString,
            // SequenceAsString and EntryAsString come out empty.
            DataLogItem dli = new DataLogItem(dlit, null, null, sExtra, null);
            dlic.AddIfRoom(dli);
        }

        public void AddItem(DataLogItemTypes dlit, RawSerialDetail rsdNew, Entry entryNew)
        {
            // Raw item
            SetLevel(dlit);
            if (dlic == null)
            {
                dlic = new DataLogItemCollection(maxToShow);
            }
            DataLogItem dli = new DataLogItem(dlit, rsdNew, entryNew, null, null);
            dlic.AddIfRoom(dli);
        }

        public void AddItem(DataLogItemTypes dlit, RawSerialDetail rsdNew, Entry entryNew, string sExtra)
        {
            // Raw item
            SetLevel(dlit);
            if (dlic == null)
            {
                dlic = new DataLogItemCollection(maxToShow);
            }
            DataLogItem dli = new DataLogItem(dlit, rsdNew, entryNew, sExtra, null);
            dlic.AddIfRoom(dli);
        }

        public void AddItem(DataLogItemTypes dlit, RawSerialDetail rsdNew, Entry entryNew, Exception eNew)
        {
            // Raw item
            SetLevel(dlit);
            if (dlic == null)
            {
                dlic = new DataLogItemCollection(maxToShow);
            }
            DataLogItem dli = new DataLogItem(dlit, rsdNew, entryNew, null, eNew);
            dlic.AddIfRoom(dli);
        }

        public void AddItem(DataLogItemTypes dlit, RawSerialDetail rsdNew, Entry entryNew, string sExtra, Exception eNew)
        {
            // Raw item
            SetLevel(dlit);
            if (dlic == null)
            {
                dlic = new DataLogItemCollection(maxToShow);
            }
            DataLogItem dli = new DataLogItem(dlit, rsdNew, entryNew, sExtra, eNew);
            dlic.AddIfRoom(dli);
        }

        /// <summary>
        /// Classifies by the prefix of the enum member's name. For example ErrorRawRead gives Error
        /// and AbortProjectChanged gives Abort, while a name with no Abort, Error or Warning
        /// prefix, such as Debug or InformationRowUnused, gives Information. Renaming a member can
        /// therefore change its level.
        /// </summary>
        public DataLogLevels GetLevel(DataLogItemTypes dlit)
        {
            if (dlit.ToString().StartsWith("Abort"))
            {
                return DataLogLevels.Abort;
            }
            if (dlit.ToString().StartsWith("Error"))
            {
                return DataLogLevels.Error;
            }
            if (dlit.ToString().StartsWith("Warning"))
            {
                return DataLogLevels.Warning;
            }
            return DataLogLevels.Information;
        }

        private void SetLevel(DataLogItemTypes dlit)
        {
            DataLogLevels dllWork = GetLevel(dlit);
            // Relies on the numeric order of the DataLogLevels values, so the stored level only
            // goes up; a Warning after an Error leaves Error in place.
            if (dllWork > dll)
            {
                dll = dllWork;
            }
        }

    }

    // Log DataLogItemCollection contains the actual log items (only those to be shown)

    public class DataLogItemCollection : List<DataLogItem>
    {
        /// <summary>
        /// Zero means no cap.
        /// </summary>
        public long MaxToShow;
        public long TotalAdded;

        public DataLogItemCollection(long MaxToShowNew)
        {
            MaxToShow = MaxToShowNew;
        }

        /// <summary>
        /// TotalAdded counts every call, whether the item is stored or not; with MaxToShow 2, three
        /// calls store two items, leave TotalAdded at 3 and return false on the third.
        /// </summary>
        public bool AddIfRoom(DataLogItem dliNew)
        {
            TotalAdded++;
            if (MaxToShow == 0 || this.Count < MaxToShow)
            {
                Add(dliNew);
                return true;
            }
            return false;
        }
    }

    // Log DataLogItem has the individual items
    public class DataLogItem
    {
        private readonly DataLogItemTypes dlit;
        private readonly RawSerialDetail rsd;
        private readonly Entry entry;
        private readonly string sExtra;
        private readonly Exception eError;

        /// <summary>
        /// Any of the references may be null; the AsString properties below return empty text for a
        /// null instead of dereferencing it.
        /// </summary>
        public DataLogItem(DataLogItemTypes dlitNew, RawSerialDetail rsdNew, Entry entryNew, string sExtraNew, Exception eNew)
        {
            dlit = dlitNew;
            rsd = rsdNew;
            entry = entryNew;
            sExtra = sExtraNew;
            eError = eNew;
        }

        public DataLogItemTypes DataLogItemType
        {
            get { return dlit; }
        }

        public RawSerialDetail RawSerialDetail
        {
            get { return rsd; }
        }
        public Entry EntryAtFault
        {
            get { return entry; }
        }
        public string Extra
        {
            get { return sExtra; }
        }

        public Exception Exception
        {
            get { return eError; }
        }

        public string SerialAsString
        {
            get { if (rsd != null) { return rsd.Serial.ToString(); } return ""; }
        }

        /// <summary>
        /// A sequence of zero shows as empty text, the same as a missing serial detail; zero is the
        /// value the single-argument RawSerialDetail constructor and SerialChanged set.
        /// </summary>
        public string SequenceAsString
        {
            get { if (rsd != null && rsd.Sequence != 0) { return rsd.Sequence.ToString(); } return ""; }
        }

        public string EntryAsString
        {
            get { if (entry != null && entry.Name != null) { return entry.Name; } return ""; }
        }

        public string ExtraAsString
        {
            get { if (sExtra != null) { return sExtra; } return ""; }
        }

        public string ErrorAsString
        {
            get { return GetRealError(dlit); }
        }

        public string ExceptionAsString
        {
            get { if (eError != null) { return eError.ToString(); } return ""; }
        }

        /// <summary>
        /// Maps each item type that has a case to its message text; any type without a case falls
        /// to the unknown-data text, so a new item type needs a case here to get its own message.
        /// </summary>
        public static string GetRealError(DataLogItemTypes dlit)
        {
            switch (dlit)
            {
                case DataLogItemTypes.WarningFileIsUnicode:
                    return AllTexts.WAR_Data_FileIsUnicode;
                case DataLogItemTypes.WarningRecordLocked:
                    return AllTexts.WAR_Data_RawLocked;
                case DataLogItemTypes.InformationRowUnused:
                    return AllTexts.WAR_Row_Unused;
                case DataLogItemTypes.InformationRowUsedTwicePlus:
                    return AllTexts.WAR_Row_UsedTwice;
                case DataLogItemTypes.AbortProjectChanged:
                    return AllTexts.ERR_Data_Abort;
                case DataLogItemTypes.ErrorUserCancelled:
                    return AllTexts.ERR_Data_Stopped;
                case DataLogItemTypes.ErrorRawException:
                    return AllTexts.ERR_Data_RawException;
                case DataLogItemTypes.ErrorRawRead:
                    return AllTexts.ERR_Data_RawRead;
                case DataLogItemTypes.ErrorRawWrite:
                    return AllTexts.ERR_Data_RawWrite;
                case DataLogItemTypes.ErrorEntryNotFound:
                    return AllTexts.ERR_Data_EntryNotFound;
                case DataLogItemTypes.ErrorEntryNotValid:
                    return AllTexts.ERR_Data_EntryNotValid;
                case DataLogItemTypes.ErrorNotReferenced:
                    return AllTexts.ERR_Data_NotReferenced;
                case DataLogItemTypes.ErrorFaulty:
                    return AllTexts.ERR_Data_Faulty;
                case DataLogItemTypes.ErrorHold:
                    return AllTexts.ERR_Data_Hold;
                case DataLogItemTypes.ErrorEmpty:
                    return AllTexts.ERR_Data_Empty;
                case DataLogItemTypes.ErrorNotEmpty:
                    return AllTexts.ERR_Data_NotEmpty;
                case DataLogItemTypes.ErrorTooManyDigits:
                    return AllTexts.ERR_Data_TooManyDigits;
                case DataLogItemTypes.ErrorTooManyCharacters:
                    return AllTexts.ERR_Data_TooManyChars;
                case DataLogItemTypes.ErrorResponseOutOfRange:
                    return AllTexts.ERR_Data_RespRange;
                case DataLogItemTypes.ErrorResponseInvalid:
                    return AllTexts.ERR_Data_RespInvalid;
                case DataLogItemTypes.ErrorResponseFiltered:
                    return AllTexts.ERR_Data_RespFiltered;
                case DataLogItemTypes.ErrorResponseRefused:
                    return AllTexts.ERR_Data_RespRefused;
                case DataLogItemTypes.ErrorResponseUnallocated:
                    return AllTexts.ERR_Data_RespUnallocated;
                case DataLogItemTypes.ErrorResponseMulti:
                    return AllTexts.ERR_Data_RespMulti;
                case DataLogItemTypes.ErrorResponseSingleOnly:
                    return AllTexts.ERR_Data_RespSingle;
                case DataLogItemTypes.ErrorResponseTooMany:
                    return AllTexts.ERR_Data_RespTooMany;
                case DataLogItemTypes.ErrorValueOutOfRange:
                    return AllTexts.ERR_Data_ValueRange;
                case DataLogItemTypes.ErrorDuplicateSerial:
                    return AllTexts.ERR_Duplicate_Serial;
                case DataLogItemTypes.ErrorDuplicateMatch:
                    return AllTexts.ERR_Duplicate_Match;
                // Returns a fixed literal rather than an AllTexts entry, so this text is the same
                // in every language setting.
                case DataLogItemTypes.Debug:
                    return "Debug, please report to supplier";
                default:
                    return AllTexts.ERR_Data_Unknown;
            }
        }

    }

}
