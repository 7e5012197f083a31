using System;
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// A list to link 'entries' in a CompIn program with
    /// the data being stored in the database/data input files.
    /// </summary>
    public class EntryDataInfoCollection : List<EntryDataInfo>
    {
        /// <summary>
        /// Index into Pdp.Entries of the entry named LEVEL, or -1 if there is none; if several
        /// match, the last one wins.
        /// </summary>
        private readonly int indexOfLevel;
        private readonly int entriesWithData;

        public EntryDataInfoCollection(ProjectDetailsPortable Pdp)
        {
            this.entriesWithData = 0;

            this.indexOfLevel = -1;     //none

            // One item is added per entry, even for entries without data, so item i always
            // describes Pdp.Entries[i].
            for (int i = 0; i < Pdp.Entries.Count; i++)
            {
                Entry ec = Pdp.Entries[i];

                Type rTypeToUse = null;

                // Entry types not listed here leave rTypeToUse null, so they get no data column.
                switch (ec.EntryType)
                {
                    case EntryTypes.Filter: rTypeToUse = Type.GetType("System.Boolean"); break;

                    case EntryTypes.Question:
                        switch(ec.AnswerType)
                        {
                            case AnswerType.Single:
                                rTypeToUse = Type.GetType("System.Int32");
                                // The match ignores case, and only Single and Multi questions can
                                // be LEVEL.
                                if (String.Compare(ec.Name, "LEVEL", true) == 0)
                                    indexOfLevel = i;
                                break;
                            case AnswerType.Multi:
                                rTypeToUse = Type.GetType("System.String");
                                if (String.Compare(ec.Name, "LEVEL", true) == 0)
                                    indexOfLevel = i;
                                break;
                            case AnswerType.Integer: rTypeToUse = Type.GetType("System.Int64"); break;
                            case AnswerType.Date:
                            case AnswerType.Time: rTypeToUse = Type.GetType("System.DateTime"); break;
                            case AnswerType.Float: rTypeToUse = Type.GetType("System.Double"); break;
                            case AnswerType.Character:
                            case AnswerType.Verbatim: rTypeToUse = Type.GetType("System.String"); break;
                            case AnswerType.None: rTypeToUse = null; break;
                        }
                        break;

                    case EntryTypes.Variable:
                        // Variables of Date, Time, Verbatim or None answer types get no type, so
                        // they get no column.
                        switch (ec.AnswerType)
                        {
                            case AnswerType.Single: rTypeToUse = Type.GetType("System.Int32"); break;
                            case AnswerType.Multi: rTypeToUse = Type.GetType("System.String"); break;
                            case AnswerType.Integer: rTypeToUse = Type.GetType("System.Int64"); break;
                            case AnswerType.Float: rTypeToUse = Type.GetType("System.Double"); break;
                            case AnswerType.Character: rTypeToUse = Type.GetType("System.String"); break;
                        }
                        break;

                    case EntryTypes.Program: rTypeToUse = null; break;
                }

                // -1 means the entry has no column in the data.
                int indCIRToUse = -1;

                if (rTypeToUse != null)
                {
                    // Data columns are numbered from 5, so indices below 5 are never given to an
                    // entry; the first three typed entries get 5, 6 and 7.
                    indCIRToUse = FixedColumns.Count + this.entriesWithData;
                    this.entriesWithData++;
                }

                Add(new EntryDataInfo(ec, indCIRToUse, rTypeToUse));
            }
        }

        public int EntriesWithData { get { return this.entriesWithData; } }

        public int IndexOfLevel { get { return this.indexOfLevel; } }
    }

    /// <summary>
    /// For each entry, gets some info
    /// </summary>
    public class EntryDataInfo
    {
        /// <summary>
        /// entry controlled
        /// </summary>
        public Entry entry;

        /// <summary>
        /// index of column in data (table at this point) for program data
        /// </summary>
        public int columnInData;

        /// <summary>
        /// Type in table
        /// </summary>
        public Type dataType;

        /// <summary>
        /// Ctor
        /// </summary>
        public EntryDataInfo()
        {
        }

        /// <summary>
        /// Constructor, set all fields.
        /// </summary>
        /// <param name="entryIn">Entry in Pdp (the program, sort of)</param>
        /// <param name="columnInDataIn">Zero-based index of column in the data being input</param>
        /// <param name="dataTypeIn">The type of the column being input</param>
        public EntryDataInfo(Entry entryIn, int columnInDataIn, Type dataTypeIn)
        {
            this.entry = entryIn;
            this.columnInData = columnInDataIn;
            this.dataType = dataTypeIn;
        }
    }
}
