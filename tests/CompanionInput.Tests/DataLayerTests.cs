/*
 * Builds a five-question project in code and fills a record block with three records. It writes
 * them out as CSV, text raw data or column-binary raw data, reads them into a new block built from
 * the same project, and compares each answer by serial. A third test runs the edit checks on one
 * faulty record, then writes it as raw text to see the faulty answers left blank. Each test gets
 * its own temporary folder, made in the constructor and deleted with its files in Dispose, as
 * xUnit builds a new instance for each test and disposes it afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using VeldaTro.Britenix.Portable.Library;
using Xunit;

namespace CompanionInput.Tests
{
    /// <summary>
    /// The data layer on a questionnaire built in code: records in a record block go to a CSV file
    /// and to raw data files and come back the same, and faulty values are logged, not written.
    /// </summary>
    public class DataLayerTests : IDisposable
    {
        private readonly string strFolder;

        public DataLayerTests()
        {
            // The Guid in the name keeps apart the folders of tests that run at the same time.
            strFolder = Path.Combine(Path.GetTempPath(), "DataLayerTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
        }

        public void Dispose()
        {
            Directory.Delete(strFolder, true);
        }

        /// <summary>
        /// Serial in columns 1-4; Q1 Single with its codes in column 5; Q2 Multi with individual
        /// locations from column 6 (one column a response in text data, codes in one column in
        /// binary data); Q3 Integer 10-12 (0 to 500); Q4 Character 13-20; Q5 Float 21-25, one
        /// place.
        /// </summary>
        private static ProjectDetailsPortable MakeProject(bool binary)
        {
            ProjectDetailsPortable pdp = new ProjectDetailsPortable();
            pdp.BinaryDataFormat = binary;
            pdp.LocationSerial = 1;
            pdp.WidthSerial = 4;
            // The record ends at column 25, the last column of Q5 (21 + 5 - 1).
            pdp.RecordLength = 25;

            QuestionEntry q1 = MakeChoice(pdp, "Q1", AnswerType.Single, 5, "Yes", "No", "Not sure");
            // In text data Q2's four responses take columns 6 to 9, so Q2 ends just before Q3 at
            // column 10.
            QuestionEntry q2 = MakeChoice(pdp, "Q2", AnswerType.Multi, 6, "Tea", "Coffee", "Milk", "Water");
            QuestionEntry q3 = new QuestionEntry { Name = "Q3", Text = "Age", AnswerType = AnswerType.Integer, DataLocation = 10 };
            // Three columns (10 to 12) hold every value up to 500, such as 480 in the second
            // record.
            q3.DataWidth = 3;
            q3.ValidRangeLow = "0";
            q3.ValidRangeHigh = "500";
            QuestionEntry q4 = new QuestionEntry { Name = "Q4", Text = "Town", AnswerType = AnswerType.Character, DataLocation = 13 };
            q4.DataWidth = 8;
            QuestionEntry q5 = new QuestionEntry { Name = "Q5", Text = "Height", AnswerType = AnswerType.Float, DataLocation = 21 };
            q5.DataWidth = 5;
            q5.DecimalPlaces = 1;

            foreach (QuestionEntry qe in new[] { q1, q2, q3, q4, q5 })
            {
                // FillBlock and AssertSameRecords take ColumnsInData 0 to 4 as Q1 to Q5, so the
                // entries are added in this order.
                pdp.AddEntry(qe, false);
            }
            return pdp;
        }

        private static QuestionEntry MakeChoice(ProjectDetailsPortable pdp, string strName, AnswerType at,
            int location, params string[] texts)
        {
            QuestionEntry qe = new QuestionEntry { Name = strName, Text = strName, AnswerType = at, DataLocation = location };
            qe.DataWidth = 1;
            qe.IndividualLocations = true;
            // The response list must exist before responses are added, and the responses must be
            // in place before their numbers and then their data columns are allocated.
            qe.ResponseListMake();
            foreach (string strText in texts)
            {
                qe.ResponseList.Add(new QuestionResponse { Text = strText });
            }
            qe.AllocateResponseNumbers();
            pdp.AllocateResponseLocations(qe);
            return qe;
        }

        /// <summary>
        /// Serial, Q1, Q2, Q3, Q4, Q5 for each record. The texts are in capitals, as the card code
        /// of column binary has no small letters.
        /// </summary>
        private static readonly object[][] Records =
        {
            new object[] { 1L, 1, "1 3", 27L, "LEEDS", 1.5 },
            new object[] { 2L, 3, "2", 480L, "YORK", 12.3 },
            new object[] { 17L, 2, "1 2 3 4", 0L, "HULL", 0.7 },
        };

        private static DataRecordBlock MakeBlock(ProjectDetailsPortable pdp, DataLog dlLog)
        {
            DataRecordBlock drb = new DataRecordBlock(pdp) { dlLog = dlLog };
            drb.MakeDataSet();
            return drb;
        }

        private static void FillBlock(DataRecordBlock drb, DataLog dlLog, object[][] records)
        {
            foreach (object[] record in records)
            {
                // The array holds the serial as its second value, which AssertSameRecords reads
                // back from column 1 as a long.
                DataRow dr = drb.MakeDataRow(new object[] { 0, record[0], 0 }, dlLog);
                for (int i = 0; i < 5; i++)
                {
                    // Q2's multi answer goes in as text with its response numbers separated by
                    // spaces, such as "1 3".
                    dr[drb.ColumnsInData[i]] = record[i + 1];
                }
                drb.DataTable.Rows.Add(dr);
            }
            // AcceptChanges commits the added rows, so they count as unchanged rows of the table.
            drb.DataTable.AcceptChanges();
        }

        private static void AssertSameRecords(DataRecordBlock drb, object[][] records)
        {
            Assert.Equal(records.Length, drb.DataTable.Rows.Count);
            foreach (object[] record in records)
            {
                // Records are found by serial, so the test does not depend on the order the rows
                // come back in; Single also fails if a serial appears twice.
                DataRow dr = drb.DataTable.Rows.Cast<DataRow>().Single(r => (long)r[1] == (long)record[0]);
                for (int i = 0; i < 5; i++)
                {
                    object objGot = dr[drb.ColumnsInData[i]];
                    if (record[i + 1] is double dExpected)
                    {
                        // Doubles are compared to six decimal places, since a value written to a
                        // file with one place may not read back as the exact same double.
                        Assert.Equal(dExpected, (double)objGot, 6);
                    }
                    else
                    {
                        Assert.Equal(record[i + 1], objGot);
                    }
                }
            }
        }

        private string WriteRaw(ProjectDetailsPortable pdp, DataRecordBlock drb, DataLog dlLog, string strFileName)
        {
            string strFull = Path.Combine(strFolder, strFileName);
            RawDataDetails rddOut = new RawDataDetails(pdp);
            Assert.True(rddOut.RawDataOpenWrite(strFull, dlLog, false, out RawDataTypes rdt));
            // The type RawDataOpenWrite picks must be the one the extension names: .asc for text
            // and .cba for column binary.
            Assert.Equal(RawDataConvert.RawDataTypeFromExtension(Path.GetExtension(strFull)), rdt);
            long lWritten = OutputRaw.OutputRawData(drb.DataTable, drb.ColumnsInData, DataSelected.All, rddOut, dlLog, null);
            // DataSelected.All writes every row, so the count equals the rows in the block, three
            // here.
            Assert.Equal(drb.DataTable.Rows.Count, lWritten);
            // Disposing the writer finishes the file before anything reads it.
            rddOut.Dispose();
            return strFull;
        }

        private static DataRecordBlock ReadRaw(ProjectDetailsPortable pdp, string strFull, DataLog dlLog)
        {
            RawDataDetails rddIn = new RawDataDetails(pdp) { DataLogCurrent = dlLog };
            RawFileDetails rfd = new RawFileDetails(strFull)
            {
                StreamRawData = new FileStream(strFull, FileMode.Open, FileAccess.Read),
                FileSize = new FileInfo(strFull).Length,
            };
            // The read is prepared first, and RawDataBackground then reads the file; here both run
            // on the test's own thread.
            rddIn.RawDataOpenReadPrepare(true, rfd, false, true, null);
            rddIn.RawDataBackground();

            DataRecordBlock drbIn = new DataRecordBlock(pdp) { dlLog = dlLog, RawDataDetails = rddIn };
            // CountAndList counts the columns of the file that no entry reads; the raw test
            // expects that count to be 0.
            drbIn.LoadDataPrepare(1, DataNotReferenced.CountAndList, null);
            drbIn.LoadDataBackground();
            rddIn.Dispose();
            return drbIn;
        }

        [Fact]
        public void RecordsGoToCSVAndBack()
        {
            ProjectDetailsPortable pdp = MakeProject(false);
            DataLog dlLog = new DataLog("test", "csv", 100);
            DataRecordBlock drb = MakeBlock(pdp, dlLog);
            FillBlock(drb, dlLog, Records);

            string strFull = Path.Combine(strFolder, "records.csv");
            SpreadFileDetails sfdOut = new SpreadFileDetails(false)
            {
                CftSpread = CSVFileType.CSV,
                StrFullFileName = strFull,
                DlLogSpread = dlLog,
                ElLogSpread = new EntryLog("test", strFull),
            };
            drb.OutputCSVData(DataSelected.All, false, sfdOut);
            // OutputCSVData fills the spread details, and SaveDataToCSV writes them as a new file
            // and returns the number of records written, three here.
            Assert.Equal(Records.Length, HandleSpread.SaveDataToCSV(sfdOut, CSVSaveType.NewFile));

            SpreadFileDetails sfdIn = new SpreadFileDetails(false)
            {
                CftSpread = CSVFileType.CSV,
                StrFullFileName = strFull,
                ElLogSpread = new EntryLog("test", strFull),
                FsSpread = new FileStream(strFull, FileMode.Open, FileAccess.Read),
            };
            HandleSpread.LoadCSVToDataSet(sfdIn);
            DataRecordBlock drbIn = new DataRecordBlock(pdp) { dlLog = dlLog, sfd = sfdIn };
            // LoadCSVToDataSet must run first, as the new block reads the loaded file through
            // sfdIn.
            drbIn.CSVCheckColumns(false);
            drbIn.CSVGetData(false);

            Assert.False(dlLog.HasContents);
            AssertSameRecords(drbIn, Records);
        }

        [Theory]
        [InlineData(false, "records.asc")]
        [InlineData(true, "records.cba")]
        public void RecordsGoToRawDataAndBack(bool binary, string strFileName)
        {
            // The binary flag sets BinaryDataFormat, which changes how Q2 is laid out; the
            // InlineData pairs each format with its extension.
            ProjectDetailsPortable pdp = MakeProject(binary);
            DataLog dlLog = new DataLog("test", strFileName, 100);
            DataRecordBlock drb = MakeBlock(pdp, dlLog);
            FillBlock(drb, dlLog, Records);

            string strFull = WriteRaw(pdp, drb, dlLog, strFileName);
            DataRecordBlock drbIn = ReadRaw(pdp, strFull, dlLog);

            // Nothing faulty and no column left unread.
            Assert.False(dlLog.HasContents);
            Assert.Equal(0, drbIn.NotReferenced);
            AssertSameRecords(drbIn, Records);
        }

        [Fact]
        public void FaultyValuesAreLoggedNotWritten()
        {
            ProjectDetailsPortable pdp = MakeProject(false);
            DataLog dlLog = new DataLog("test", "check", 100);
            DataRecordBlock drb = MakeBlock(pdp, dlLog);
            // Q1 answered with response 7, which Q1 does not have; Q3 answered 650, above 500.
            FillBlock(drb, dlLog, new[] { new object[] { 5L, 7, "2", 650L, "SELBY", 2.0 } });

            // Clean is added to the normal checks; the raw line written below shows the faulty
            // answers blank after this.
            drb.CheckDataPrepare(false, false, DataGeneral.DataEditChecksNormal(false) | DataEditChecks.Clean, null);
            drb.CheckDataBackground();

            // The out-of-range answers raise the log to the Error level.
            Assert.Equal(DataLogLevels.Error, dlLog.DataLogLevel);
            DataLogItem[] items = dlLog.DataLogItems.ToArray();
            Assert.Contains(items, dli => dli.DataLogItemType == DataLogItemTypes.ErrorResponseOutOfRange
                && dli.EntryAsString == "Q1" && dli.SerialAsString == "5");
            Assert.Contains(items, dli => dli.DataLogItemType == DataLogItemTypes.ErrorValueOutOfRange
                && dli.EntryAsString == "Q3" && dli.ExtraAsString == "650");

            // The faulty answers are taken out of the record, so the raw record leaves them blank
            // while the good answers are written.
            string strFull = WriteRaw(pdp, drb, new DataLog("test", "write", 100), "checked.asc");
            string strLine = File.ReadAllLines(strFull).Single();
            // The serial 5 is written zero-padded to the four columns 1 to 4.
            Assert.Equal("0005", strLine.Substring(0, 4));
            // Substring offsets are zero-based: offset 4 is column 5 (Q1), and offset 9 with
            // length 3 is columns 10 to 12 (Q3).
            Assert.Equal(" ", strLine.Substring(4, 1));
            Assert.Equal("   ", strLine.Substring(9, 3));
            // Q4 takes columns 13 to 20; SELBY fills five of them, so the trailing three are
            // trimmed before comparing.
            Assert.Equal("SELBY", strLine.Substring(12, 8).TrimEnd());
        }
    }
}
