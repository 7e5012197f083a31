/*
 * Bundles the edit checks, entry, serial detail, data row and log needed to check one data row,
 * and exposes each through a read-write property.
 */
using System.Data;
namespace VeldaTro.Britenix.Portable.Library
{
    public class DataRecordQuestionCheck
    {
        private DataEditChecks dec;
        private Entry entry;
        private DataLog dlLog;
        private RawSerialDetail rsd;
        private DataRow datarow;

        /// <summary>
        /// Stores every part exactly as given, with no checks.
        /// </summary>
        public DataRecordQuestionCheck(
            DataEditChecks decNew,
            Entry entryNew,
            RawSerialDetail rsdNew,
            DataRow datarowNew,
            DataLog dlLogNew)
        {
            this.dec = decNew;
            this.entry = entryNew;
            this.rsd = rsdNew;
            this.datarow = datarowNew;
            this.dlLog = dlLogNew;
        }

        /// <summary>
        /// Takes only the row and log, and builds the serial detail from the row's serial column
        /// and the column at index 2. Edit checks and entry stay null until they are set through
        /// their properties. The casts throw InvalidCastException unless those columns hold a long
        /// and an int.
        /// </summary>
        public DataRecordQuestionCheck(
            DataRow datarowNew,
            DataLog dlLogNew)
        {
            this.datarow = datarowNew;
            this.dlLog = dlLogNew;

            this.rsd = new RawSerialDetail((long)datarow[FixedColumns.Serial],
                (int)datarow[2]);
        }

        public DataEditChecks DataEditChecks
        {
            get { return dec; }
            set { dec = value; }
        }

        public Entry Entry
        {
            get { return entry; }
            set { entry = value; }
        }

        public RawSerialDetail RawSerialDetail
        {
            get { return rsd; }
            set { rsd = value; }
        }

        public DataRow DataRow
        {
            get { return datarow; }
            set { datarow = value; }
        }

        public DataLog DataLog
        {
            get { return dlLog; }
            set { dlLog = value; }
        }
    }
}
