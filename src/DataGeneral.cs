/*
 * Holds plain settings containers for sample indexing and column mapping, plus two static helpers
 * used while reading data. DataEditChecksNormal builds the default set of edit-check flags.
 * GetFileTypeFromName sorts an input file by its extension into a broad file type, and returns a
 * finer sub-type through an out parameter. The containers create their collections in their
 * constructors, so callers can fill them without allocating first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace VeldaTro.Britenix.Portable.Library
{
    public class SampleIndexDetails
    {
        public System.Data.DataSet DsIndex { get; set; }
        public string StrFileName { get; set; }
        public int NumberOfTelnums { get; set; }

        public EntryDataInfo EdiStatus { get; set; }
        public EntryDataInfo EdiTries { get; set; }
        public EntryDataInfo[] EdiTelnums { get; set; }
        public EntryDataInfo[] EdiResults { get; set; }
        public EntryDataInfo EdiRecordKey { get; set; }
        public List<EntryDataInfo> EdiSamplePoints { get; set; }

        public List<int> RowIndexFirsts { get; set; }
        public int Encrypted { get; set; }
        public bool IncludeList { get; set; }
        public bool ShowNumbers { get; set; }

        /// <summary>
        /// The Edi arrays are created with fixed lengths of three and ten, and every slot starts
        /// null, so code filling them must assign by index and check for null before use; the two
        /// lists start empty rather than null.
        /// </summary>
        public SampleIndexDetails()
        {
            EdiTelnums = new EntryDataInfo[3];
            EdiResults = new EntryDataInfo[10];
            EdiSamplePoints = new List<EntryDataInfo>();
            RowIndexFirsts = new List<int>();
        }
    }

    public class SampleDataColumns
    {
        public int ColSerial { get; set; }
        public int ColKey { get; set; }
        public List<int> ColNumberList { get; set; }

        /// <summary>
        /// Both column indices start at -1, which differs from any non-negative index, so code can
        /// tell an unset column from column 0; the number list starts empty.
        /// </summary>
        public SampleDataColumns()
        {
            this.ColSerial = -1;
            this.ColKey = -1;
            this.ColNumberList = new List<int>();
        }
    }

    public class SampleDataOutColumns
    {
        public int InCol { get; set; }
        public SampleColumnType Sct { get; set; }
        public int MaxColSize { get; set; }
        public string StrName { get; set; }
    }

    public class DataGeneral
    {
        /// <summary>
        /// Combines the flags with bitwise OR into one value, so the result enables every check
        /// listed here at once; the unallocated-response check is added only when RejectUnallocated
        /// is true.
        /// </summary>
        public static DataEditChecks DataEditChecksNormal(bool RejectUnallocated)
        {
            DataEditChecks dec = new DataEditChecks();
            dec |= DataEditChecks.Hold;
            dec |= DataEditChecks.NotEmpty;
            dec |= DataEditChecks.ValueOutOfRange;
            dec |= DataEditChecks.ResponseOutOfRange;
            dec |= DataEditChecks.ResponseInvalid;
            dec |= DataEditChecks.ResponseFiltered;
            dec |= DataEditChecks.ResponseSingleOnly;
            dec |= DataEditChecks.ResponseRefused;
            if (RejectUnallocated)
            {
                dec |= DataEditChecks.ResponseUnallocated;
            }
            return dec;
        }

        /// <summary>
        /// Compares the extension from Path.GetExtension, which keeps the leading dot, against each
        /// known extension, ignoring case; for example "Data.CSV" yields ".CSV", matches ".csv",
        /// and returns UTF8_CSV with sub-type csv. Several extensions share one broad type and
        /// differ only in the sub-type.
        /// </summary>
        public static InputDataFileType GetFileTypeFromName(string strFileName, out DataReadFileSubType drfst)
        {
            // Both results default to Unknown, so a name with no extension or an unlisted one
            // returns Unknown for the type and the sub-type.
            InputDataFileType idft = InputDataFileType.Unknown;
            drfst = DataReadFileSubType.Unknown;
            string sExtension = System.IO.Path.GetExtension(strFileName);
            if (String.Compare(sExtension, ".asc", true) == 0)
            {
                idft = InputDataFileType.MBCS_ASC;
                drfst = DataReadFileSubType.asc;
            }
            else if (String.Compare(sExtension, ".uni", true) == 0)
            {
                idft = InputDataFileType.UTF8_UNI;
                drfst = DataReadFileSubType.uni;
            }
            else if (String.Compare(sExtension, ".cba", true) == 0)
            {
                idft = InputDataFileType.Binary;
                drfst = DataReadFileSubType.cba;
            }
            else if (String.Compare(sExtension, ".cbe", true) == 0)
            {
                idft = InputDataFileType.Binary;
                drfst = DataReadFileSubType.cbe;
            }
            else if (String.Compare(sExtension, ".csi", true) == 0)
            {
                idft = InputDataFileType.Binary;
                drfst = DataReadFileSubType.csi;
            }

            else if (String.Compare(sExtension, ".qpsmrda", true) == 0)
            {
                idft = InputDataFileType.UTF8_CSV;
                drfst = DataReadFileSubType.qpsmrda;
            }
            else if (String.Compare(sExtension, ".csv", true) == 0)
            {
                idft = InputDataFileType.UTF8_CSV;
                drfst = DataReadFileSubType.csv;
            }
            else if (String.Compare(sExtension, ".txt", true) == 0)
            {
                idft = InputDataFileType.UTF8_CSV;
                drfst = DataReadFileSubType.txt;
            }
            else if (String.Compare(sExtension, ".xml", true) == 0)
            {
                idft = InputDataFileType.UTF8_CSV;
                drfst = DataReadFileSubType.xml;
            }

            else if (String.Compare(sExtension, ".xls", true) == 0)
            {
                idft = InputDataFileType.Spreadsheet;
                drfst = DataReadFileSubType.xls;
            }
            else if (String.Compare(sExtension, ".xlsx", true) == 0)
            {
                // Reached for ".xlsx" because String.Compare checks whole strings, so the ".xls"
                // branch above does not match it as a prefix.
                idft = InputDataFileType.Spreadsheet;
                drfst = DataReadFileSubType.xlsx;
            }
            else if (String.Compare(sExtension, ".xlsm", true) == 0)
            {
                idft = InputDataFileType.Spreadsheet;
                drfst = DataReadFileSubType.xlsm;
            }

            else if (String.Compare(sExtension, ".qrfx", true) == 0)
            {
                idft = InputDataFileType.Reflect;
                drfst = DataReadFileSubType.qrfx;
            }
            else if (String.Compare(sExtension, ".qrf", true) == 0)
            {
                idft = InputDataFileType.Reflect;
                drfst = DataReadFileSubType.qrf;
            }
            return idft;
        }
    }
}
