using System;
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Entry status classifications for various logs
    /// </summary>
    public enum EntryLogFaultTypes : short
    {
        /// <summary>
        /// The numbers give the sort order of types, from Information up to Fault.
        /// </summary>
        Information = 1,
        Warning = 2,
        Fault = 3
    };


    /// <summary>
    /// Collects informations, warnings, faults and duplicates for one occasion, with counts kept
    /// apart from the shown list.
    /// </summary>
    public class EntryLog
    {
        public int WarningsCount { get; set; }
        public int ErrorsCount { get; set; }
        public int DuplicatesCount { get; set; }

        private List<EntryLogFault> elfc;       //uses one line per fault or issue
        private DateTime dtStart;               //UTC time used for start
        private string sOccasion;
        private string sDetails;
        private WarningsToShow warningSupplemental;
        private WarningsToShow warningVerbatim;

        /// <summary>
        /// True if Informations should be shown
        /// </summary>
        public bool ShowInfos { get; set; }

        /// <summary>
        /// True if Warnings should be shown
        /// </summary>
        public bool ShowWarnings { get; set; }

        /// <summary>
        /// True if Errors should be shown
        /// </summary>
        public bool ShowErrors { get; set; }


        /// <summary>
        /// True if Duplicates should be shown
        /// </summary>
        public bool ShowDuplicates { get; set; }

        /// <summary>
        /// Log the start of a new log and its details
        /// </summary>
        /// <param name="sOccasionNew"></param>
        /// <param name="sDetailsNew"></param>
        public EntryLog(string sOccasionNew, string sDetailsNew)
        {

            StartNewLog(sOccasionNew, sDetailsNew);
        }

        /// <summary>
        ///  Start a new log
        /// </summary>
        /// <param name="sOccasionNew"></param>
        /// <param name="sDetailsNew"></param>
        public void StartNewLog(string sOccasionNew, string sDetailsNew)
        {
            // The list is only created by the first added item, so HasContents tells whether
            // anything was ever added.
            elfc = null;

            // The start time is held in UTC.
            dtStart = DateTime.UtcNow;

            sOccasion = sOccasionNew;
            sDetails = sDetailsNew;

            //And default show items
            ShowInfos = true;
            // Counts are reset here, so a restarted log starts with no counts.
            WarningsCount = 0;
            ErrorsCount = 0;
            DuplicatesCount = 0;
            ShowWarnings = true;
            ShowErrors = true;
            ShowDuplicates = true;
        }

        public List<EntryLogFault> EntryLogFaults
        {
            get { return elfc; }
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

        public bool HasContents
        {
            get { return elfc != null; }
        }

        public bool HasErrors
        {
            get { return ErrorsCount > 0; }
        }

        public bool HasWarningsOrErrors
        {
            get { return (WarningsCount > 0 || ErrorsCount > 0); }
        }

        public WarningsToShow WarningSupplemental
        {
            get { return warningSupplemental; }
        }

        public WarningsToShow WarningVerbatim
        {
            get { return warningVerbatim; }
        }


        /// <summary>
        /// Adds an informational item
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sItem"></param>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        public void AddInformation(int position, string sItem, string sDetail, string sProblem)
        {
            // The list is created even when the item is hidden, so HasContents can be true with an
            // empty list.
            if (elfc == null)
                elfc = new List<EntryLogFault>();

            if (ShowInfos)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Information, position, sItem, sDetail, sProblem);
                elfc.Add(elfError);
            }
        }

        /// <summary>
        /// Adds an informational item
        /// </summary>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        public void AddInformation(string sDetail, string sProblem)
        {
            if (elfc == null)
                elfc = new List<EntryLogFault>();

            if (ShowInfos)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Information, sDetail, sProblem);
                elfc.Add(elfError);
            }
        }

        /// <summary>
        /// Adds a warning
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sItem"></param>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        public void AddWarning(int position, string sItem, string sDetail, string sProblem)
        {

            if (elfc == null)
                elfc = new List<EntryLogFault>();

            // The count goes up even when warnings are hidden, so counts can exceed shown items.
            WarningsCount = WarningsCount + 1;  //always do this

            if (ShowWarnings)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Warning, position, sItem, sDetail, sProblem);
                elfc.Add(elfError);
            }
        }


        /// <summary>
        /// Adds a warning
        /// </summary>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        public void AddWarning(string sDetail, string sProblem)
        {

            if (elfc == null)
                elfc = new List<EntryLogFault>();

            WarningsCount = WarningsCount + 1;  //always do this

            if (ShowWarnings)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Warning, sDetail, sProblem);
                elfc.Add(elfError);
            }
        }

        /// <summary>
        /// Adds a warning
        /// </summary>
        /// <param name="wts"></param>
        public void AddWarningSupplemental(WarningsToShow wts)
        {
            warningSupplemental = wts;
        }

        /// <summary>
        /// Adds a warning
        /// </summary>
        /// <param name="wts"></param>
        public void AddWarningVerbatim(WarningsToShow wts)
        {
            warningVerbatim = wts;
        }


        /// <summary>
        /// Adds a fault
        /// </summary>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        public void AddFault(string sDetail, string sProblem)
        {
            if (elfc == null)
                elfc = new List<EntryLogFault>();

            // Faults are always counted, whether shown or not.
            ErrorsCount = ErrorsCount + 1;

            if (ShowErrors)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Fault, sDetail, sProblem);
                elfc.Add(elfError);
            }
        }

        /// <summary>
        /// Adds a fault that is based on an Exception
        /// </summary>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        /// <param name="eLog"></param>
        public void AddFault(string sDetail, string sProblem, Exception eLog)
        {
            if (elfc == null)
                elfc = new List<EntryLogFault>();

            ErrorsCount = ErrorsCount + 1;

            if (ShowErrors)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Fault, sDetail, sProblem, eLog);
                elfc.Add(elfError);
            }
        }

        /// <summary>
        /// Adds a fault, indexed to position and sItem
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sItem"></param>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        public void AddFault(int position, string sItem, string sDetail, string sProblem)
        {
            if (elfc == null)
                elfc = new List<EntryLogFault>();

            ErrorsCount = ErrorsCount + 1;

            if (ShowErrors)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Fault, position, sItem, sDetail, sProblem);
                elfc.Add(elfError);
            }
        }

        /// <summary>
        /// Adds a fault based on an Exception, indexed to position and sItem
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sItem"></param>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        /// <param name="eLog"></param>
        public void AddFault(int position, string sItem, string sDetail, string sProblem, Exception eLog)
        {
            if (elfc == null)
                elfc = new List<EntryLogFault>();

            ErrorsCount = ErrorsCount + 1;

            if (ShowErrors)
            {
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Fault, position, sItem, sDetail, sProblem, eLog);
                elfc.Add(elfError);
            }
        }    

        /// <summary>
        /// Adds a duplicate, indexed to position and sItem
        /// </summary>
        /// <param name="position"></param>
        /// <param name="sItem"></param>
        /// <param name="sDetail"></param>
        /// <param name="sProblem"></param>
        public void AddDuplicate(int position, string sItem, string sDetail, string sProblem)
        {
            if (elfc == null)
                elfc = new List<EntryLogFault>();

            // Duplicates are counted apart from faults, so HasErrors ignores them.
            DuplicatesCount = DuplicatesCount + 1;

            if (ShowDuplicates)
            {
                // A duplicate is stored with the Fault type, so it shows and sorts like a fault.
                EntryLogFault elfError = new EntryLogFault(EntryLogFaultTypes.Fault, position, sItem, sDetail, sProblem);
                elfc.Add(elfError);
            }
        }    

        /// <summary>
        /// The allows sorting of the entry log faults into a set order
        /// </summary>
        public class EntryLogFaultSort : IComparer<EntryLogFault>
        {
            private readonly SortOrderPortable direction;
            private readonly string sortColumn;

            /// <summary>
            /// The constructor to Sort the entry log faults.
            /// </summary>
            /// <param name="SortColumn">The column principally used for the sort. </param>
            /// <param name="Direction">``The direction of the sort. </param>
            public EntryLogFaultSort(string SortColumn, SortOrderPortable Direction)
            {
                sortColumn = SortColumn;
                direction = Direction;
            }

            /// <summary>
            /// Strings are not simple as they may be null and wqual.
            /// Though they might be a number that is not numeric.
            /// </summary>
            public int Compare(EntryLogFault elfA, EntryLogFault elfB)
            {
                int Result = 0;

                // Sorting by image orders by type: Information, then Warning, then Fault.
                if (sortColumn == "EntryLogImage")
                    Result = ((short)elfA.EntryLogFaultType).CompareTo((short)elfB.EntryLogFaultType);
                else if (sortColumn == "Item")
                    Result = StringMixed.DoCompare(elfA.Item, elfB.Item);
                else if (sortColumn == "Problem")
                    Result = StringSortNull.DoCompare(elfA.Problem, elfB.Problem);
                else if (sortColumn == "Detail")
                    Result = StringSortNull.DoCompare(elfA.Detail, elfB.Detail);
                else if (sortColumn == "ExceptionText")
                    Result = StringSortNull.DoCompare(elfA.ExceptionText, elfB.ExceptionText);

                // Fallback
                if (Result == 0)
                    Result = elfA.Position.CompareTo(elfB.Position);

                // Descending flips the whole result, including the position fallback.
                if (direction == SortOrderPortable.Descending)
                    Result = -Result;

                return Result;
            }

        }

        //Logs any faults that might have occured during the file save and read
        public class EntryLogFault
        {
            // Local variable:
            private readonly EntryLogFaultTypes elft;           //The type used for the image display
            private readonly int position;                      //For a verbatim file the which position/line
            private readonly string sItem;                      //For a verbatim file the which item such as a variable
            private readonly string sDetail;
            private readonly string sProblem;
            private readonly Exception eLog;                    //If the status is a Fault (ie an error) then there is an exception

            /// <summary>
            /// Basic constructor where nothing much is known about the position
            /// </summary>
            /// <param name="elftNew"></param>
            /// <param name="sDetailNew"></param>
            /// <param name="sProblemNew"></param>
            public EntryLogFault(EntryLogFaultTypes elftNew, string sDetailNew, string sProblemNew)
            {
                // Without a position, position is 0 and the item is null.
                elft = elftNew;
                sDetail = sDetailNew;
                sProblem = sProblemNew;
            }

            /// <summary>
            /// Basic constructor where nothing much is known about the position
            /// Uses a genuine Exception to check
            /// </summary>
            /// <param name="elftNew"></param>
            /// <param name="sDetailNew"></param>
            /// <param name="sProblemNew"></param>
            /// <param name="eLogNew"></param>
            public EntryLogFault(EntryLogFaultTypes elftNew, string sDetailNew, string sProblemNew, Exception eLogNew)
            {
                elft = elftNew;
                sDetail = sDetailNew;
                sProblem = sProblemNew;
                eLog = eLogNew;
            }

            /// <summary>
            /// Basic constructor where the position is reported somepoint within a verbatim file
            /// </summary>
            /// <param name="elftNew"></param>
            /// <param name="positionNew"></param>
            /// <param name="sItemNew"></param>
            /// <param name="sDetailNew"></param>
            /// <param name="sProblemNew"></param>
            public EntryLogFault(EntryLogFaultTypes elftNew, int positionNew, string sItemNew, string sDetailNew, string sProblemNew)
            {
                elft = elftNew;
                position = positionNew;
                sItem = sItemNew;

                // A null item is stored as empty text so item sorting and display never meet null
                // here.
                if (sItem == null)
                    sItem = "";

                sDetail = sDetailNew;
                sProblem = sProblemNew;
            }

            /// <summary>
            /// Basic constructor where the position is reported somepoint within a verbatim file
            /// Uses a genuine Exception to check
            /// </summary>
            /// <param name="elftNew"></param>
            /// <param name="positionNew"></param>
            /// <param name="sItemNew"></param>
            /// <param name="sDetailNew"></param>
            /// <param name="sProblemNew"></param>
            public EntryLogFault(EntryLogFaultTypes elftNew, int positionNew, string sItemNew, string sDetailNew, string sProblemNew, Exception eLogNew)
            {
                elft = elftNew;
                position = positionNew;
                sItem = sItemNew;

                if (sItem == null)
                    sItem = "";

                sDetail = sDetailNew;
                sProblem = sProblemNew;
                eLog = eLogNew;
            }

            /// <summary>
            /// Gets the error status which is mainly used for display of colored symbols
            /// </summary>
            public EntryLogFaultTypes EntryLogFaultType { get { return elft; } }

            /// <summary>
            /// Gets the position, whether in Verbatim, line number, or Position (vertical)
            /// </summary>
            public int Position { get { return position; } }

            /// <summary>
            /// For a verbatim file where the item is held, ie the variable name
            /// </summary>
            public string Item { get { return sItem; } }

            /// <summary>
            /// For a strin text of the detail of the error item
            /// </summary>
            public string Detail { get { return sDetail; } }

            /// <summary>
            /// For a strin text, of the detail of the error problem
            /// </summary>
            public string Problem { get { return sProblem; } }

            /// <summary>
            /// Gets the Exception detail, if one was generated. If none, returns NULL.
            /// </summary>
            public Exception ExceptionLog { get { return eLog; } }

            /// <summary>
            /// Gets the Exception text, if one was generated. If none, returns NULL.
            /// </summary>
            public string ExceptionText
            {
                get
                {
                    if (eLog == null)
                        return null;

                    return eLog.Message;
                }
            }

            /// <summary>
            /// Getd an integer which gives a unique image used for the status of an item
            /// </summary>
            public int WhichImage
            {
                get
                {
                    // Any type other than Information or Warning gives image 2.
                    if (elft == EntryLogFaultTypes.Information)
                        return 0;
                    else if (elft == EntryLogFaultTypes.Warning)
                        return 1;
                    else
                        return 2;       //fault
                }
            }

        }


    }



}
