namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// What is needed to check one entry of the record being interviewed: the record state, the
    /// checks to make and the log they write to, and the entry itself. It is the data row check
    /// of DataRecordBlock, whose row InputRecordBlock fills from the record state before each check.
    /// </summary>
    public class InputRecordCheck : DataRecordQuestionCheck
    {
        /// <summary>
        /// The entry being checked and its value in the record.
        /// </summary>
        public class InputRecordCheckThis
        {
            /// <summary>
            /// The entry being checked.
            /// </summary>
            public Entry entry;

            /// <summary>
            /// The entry's value in the record.
            /// </summary>
            public InputEntryInfo iei;

            /// <summary>
            /// Entry to check with its value.
            /// </summary>
            public InputRecordCheckThis(Entry entryIn, InputEntryInfo ieiIn)
            {
                entry = entryIn;
                iei = ieiIn;
            }
        }

        /// <summary>
        /// The record being interviewed.
        /// </summary>
        public InputRecordInfo iri;

        /// <summary>
        /// The entry being checked.
        /// </summary>
        public InputRecordCheckThis irct;

        /// <summary>
        /// Check context for a record.
        /// </summary>
        /// <param name="sequence">Duplicate sequence of the record's serial; 0 for the first.</param>
        /// <param name="decIn">The checks to make.</param>
        /// <param name="iriIn">The record being interviewed.</param>
        /// <param name="dlLogIn">The log for any problem found.</param>
        public InputRecordCheck(int sequence, DataEditChecks decIn, InputRecordInfo iriIn, DataLog dlLogIn)
            : base(decIn, null, new RawSerialDetail(SerialOf(iriIn), sequence), null, dlLogIn)
        {
            iri = iriIn;
        }

        /// <summary>
        /// The checks to make.
        /// </summary>
        public DataEditChecks dec
        {
            get { return DataEditChecks; }
            set { DataEditChecks = value; }
        }

        /// <summary>
        /// The log for any problem found.
        /// </summary>
        public DataLog dlLog
        {
            get { return DataLog; }
            set { DataLog = value; }
        }

        /// <summary>
        /// The serial held in the record's serial column; 0 when there is none.
        /// </summary>
        internal static long SerialOf(InputRecordInfo iri)
        {
            if (iri != null && iri.IeiDataValues != null && iri.IeiDataValues.Length > FixedColumns.Serial)
            {
                InputEntryInfo iei = iri.IeiDataValues[FixedColumns.Serial];
                if (iei != null && iei.ievCurrent != null && iei.ievCurrent.ObjectValue is long serial)
                {
                    return serial;
                }
            }
            return 0;
        }
    }
}
