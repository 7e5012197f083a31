/*
 * Reads and writes tabular data held in a DataTable as delimited text, as gzip-compressed
 * tab-separated text, or as XML. Every method is static and works on one SpreadFileDetails object,
 * which carries the streams, reader, writer, separator, compiled split expression, header and
 * start rows, progress reporter and fault log from call to call. Loading opens a reader, settles
 * the encoding and separator by trial parsing, and may count the widest row; ReadDataCSV then
 * pulls parsed rows from ReadCSVRow into the table. Saving picks a target from the save type and
 * writes a header line and each row through AddCSVText and TextToColumn. It then closes the
 * streams or leaves them open for later record-by-record appends.
 */
using System.Collections.Specialized;
using System.Data;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Holds no instance state. Callers pass the same SpreadFileDetails through a sequence of
    /// calls, so their order matters: a reader, a separator and RegexCSVSplit must be set up before
    /// ReadCSVRow or ReadDataCSV, and a writer or gzip stream must be open before the AddRecord
    /// methods are called.
    /// </summary>
    public class HandleSpread
    {
        /// <summary>
        /// Characters that force a field to be quoted on output: comma, tab, double quote, carriage
        /// return and line feed. They are checked whatever separator is in use, so a field holding
        /// a comma is quoted even in a tab-separated file.
        /// </summary>
        private const string strProblemChars = ",\t\"\r\n";
        /// <summary>
        /// Built once as an array so that TextToColumn can call IndexOfAny on every field without
        /// rebuilding it.
        /// </summary>
        private static readonly char[] ProblemChars = strProblemChars.ToCharArray();

        /// <summary>
        /// Save 
        /// </summary>
        /// <param name="sfd">Spreadsheet details</param>
        /// <param name="cst">Save type</param>
        /// <returns>Number of records saved</returns>
        public static long SaveDataToQPSMRda(SpreadFileDetails sfd, CSVSaveType cst)
        {
            // Writes the table as UTF-8, tab-separated text through a GZipStream and returns the
            // number of data rows written. NoSave returns 0 at once and opens nothing. A failure
            // while opening the target returns 0, while a failure during writing returns the rows
            // written before it.
            if (cst == CSVSaveType.NoSave)
            {
                return 0;
            }

            // msOrfs is the stream the compressor wraps, either the clipboard MemoryStream or the
            // file stream.
            Stream msOrfs = null;
            long records = 0;
            try
            {
                sfd.CftSpread = CSVFileType.qpsmrda;
                sfd.EncodingSpread = Encoding.UTF8;
                sfd.StrSeparator = "\t";
                sfd.HeaderLine = 1;
                sfd.DataStartRow = 2;

                try
                {
                    // Clipboard reuses the MemoryStream already held in MsSpread instead of
                    // creating one, so the caller must set it before this call.
                    if (cst == CSVSaveType.Clipboard)
                    {
                        msOrfs = sfd.MsSpread;
                    }
                    else if ((cst == CSVSaveType.NewFile) || (cst == CSVSaveType.InputStart))
                    {
                        // NewFile and InputStart create or truncate the named file and keep it in
                        // FsSpread so that FinishOffQPSMRda can dispose it later.
                        sfd.FsSpread = new FileStream(sfd.StrFullFileName, FileMode.Create) { Position = 0 };
                        msOrfs = sfd.FsSpread;
                    }
                    else if (cst == CSVSaveType.OriginalFile)
                    {
                        // OriginalFile overwrites the stream that is already open. Rewinding and
                        // cutting the length to zero stop old bytes from surviving past the end of
                        // shorter new data.
                        sfd.FsSpread.Position = 0;
                        sfd.FsSpread.SetLength(0);
                        msOrfs = sfd.FsSpread;
                    }
                    // Everything written from here on goes through the compressor, so the preamble
                    // bytes written next become the first bytes of the decompressed text.
                    sfd.GzsSpread = new GZipStream(msOrfs, CompressionMode.Compress);
                    // avoid BOM charactor
                    var preamble = Encoding.UTF8.GetPreamble();
                    sfd.GzsSpread.Write(preamble, 0, preamble.Length);
                }
                catch (Exception ex)
                {
                    // A failure while opening the target returns 0 straight away, before any
                    // header or row is written.
                    sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Save_Fail, ex);
                    return 0;
                }

                // HeaderLine was just set to 1, so the column names are written as the first line.
                if (sfd.HeaderLine > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (DataColumn dc in sfd.DtInUse.Columns)
                    {
                        AddCSVText(sb, sfd.StrSeparator, dc.ColumnName, dc.Ordinal == 0);
                    }

                    // Lines end with Environment.NewLine, so the line ending depends on the
                    // platform the save runs on.
                    sb.Append(Environment.NewLine);
                    byte[] b = Encoding.UTF8.GetBytes(sb.ToString());
                    sfd.GzsSpread.Write(b, 0, b.Length);
                }
                // Each row is encoded and written by AddRecordToQPSMRda without a flush. The count
                // rises only after a row's write returns, so after an exception part-way through,
                // the returned number is the rows written so far.
                foreach (DataRow dr in sfd.DtInUse.Rows)
                {
                    AddRecordToQPSMRda(sfd, dr, false);
                    records++;
                }
                // Flushing pushes buffered data down, but only closing the GZipStream completes
                // the compressed data, and that happens in FinishOffQPSMRda.
                sfd.GzsSpread.Flush();
                msOrfs.Flush();
            }
            catch (Exception ex)
            {
                // A fault logged after the target is open still lets the method close the stream
                // for file targets and return the partial count.
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Save_Fail, ex);
            }

            // Clipboard and InputStart leave the gzip stream open. For the clipboard, closing it
            // would also close the MemoryStream it wraps. InputStart expects later
            // AddRecordToQPSMRda calls followed by FinishOffQPSMRda.
            if ((cst == CSVSaveType.NewFile) || (cst == CSVSaveType.OriginalFile))
            {
                FinishOffQPSMRda(sfd);
            }

            return records;
        }

        /// <summary>
        /// Writes one row in the same layout as SaveDataToQPSMRda, so it can append records to a
        /// stream opened with InputStart. A column with a Format extended property passes that
        /// format string to the cell conversion. DoFlush flushes both the gzip stream and FsSpread
        /// so the data written so far reaches the file.
        /// </summary>
        public static void AddRecordToQPSMRda(SpreadFileDetails sfd, DataRow dr, bool DoFlush)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataColumn dc in sfd.DtInUse.Columns)
            {
                string str;
                if (dc.ExtendedProperties.Contains("Format"))
                {
                    str = GetCell.GetPortableStringFromDR(dr[dc], (string)dc.ExtendedProperties["Format"]);
                }
                else
                {
                    str = GetCell.GetPortableStringFromDR(dr[dc]);
                }
                AddCSVText(sb, sfd.StrSeparator, str, dc.Ordinal == 0);
            }

            sb.Append(Environment.NewLine);
            byte[] b = Encoding.UTF8.GetBytes(sb.ToString());
            sfd.GzsSpread.Write(b, 0, b.Length);
            if (DoFlush)
            {
                sfd.GzsSpread.Flush();
                sfd.FsSpread.Flush();
            }
        }
        
        /// <summary>
        /// Closes the gzip stream and the file stream and clears both references. When GzsSpread is
        /// already null it does nothing, so a second call has no effect.
        /// </summary>
        public static void FinishOffQPSMRda(SpreadFileDetails sfd)
        {
            if (sfd.GzsSpread != null)
            {
                sfd.GzsSpread.Close();
                sfd.GzsSpread.Dispose();
                sfd.FsSpread.Dispose();
                sfd.GzsSpread = null;
                sfd.FsSpread = null;
            }
        }

        /// <summary>
        /// Save 
        /// </summary>
        /// <param name="sfd">Spreadsheet details</param>
        /// <param name="cst">Save type</param>
        /// <returns>Number of records saved</returns>
        public static long SaveDataToCSV(SpreadFileDetails sfd, CSVSaveType cst)
        {
            // Writes the table as separated text and returns the number of data rows written: -1
            // when opening the file raises an IOException, 0 for any other opening failure, and
            // otherwise the rows written before the end or before a logged fault. The writer is
            // cleared first so the close at the end only sees a writer opened by this call.
            sfd.SwSpread = null;
            long records = 0;

            try
            {
                if (cst == CSVSaveType.Clipboard)
                {
                    // Clipboard text goes into a fresh MemoryStream as tab-separated UTF-16
                    // little-endian without a byte order mark. The stream is left in MsSpread for
                    // the caller to read.
                    sfd.MsSpread = new MemoryStream();
                    sfd.SwSpread = new StreamWriter(sfd.MsSpread, new UnicodeEncoding(false, false));
                    sfd.StrSeparator = "\t";
                }
                else if ((cst == CSVSaveType.NewFile) || (cst == CSVSaveType.InputStart))
                {
                    try
                    {
                        // OutputUTF8BOM overrides EncodingSpread with a UTF-8 encoding that writes
                        // a byte order mark; otherwise the stored encoding is used. The false
                        // argument overwrites an existing file instead of appending to it.
                        if (sfd.OutputUTF8BOM)
                        {
                            sfd.SwSpread = new StreamWriter(sfd.StrFullFileName, false, new UTF8Encoding(true, false));
                        }
                        else
                        {
                            sfd.SwSpread = new StreamWriter(sfd.StrFullFileName, false, sfd.EncodingSpread);
                        }
                    }
                    catch (System.IO.IOException)
                    {
                        // An IOException while opening the file returns -1, which callers can tell
                        // apart from the 0 returned for other opening failures.
                        return -1;
                    }
                }
                else if (cst == CSVSaveType.OriginalFile)
                {
                    // Rewind and truncate the open stream so that no bytes of older, longer
                    // content remain after the new text.
                    sfd.FsSpread.Position = 0;
                    sfd.FsSpread.SetLength(0);
                    if (sfd.OutputUTF8BOM)
                    {
                        sfd.SwSpread = new StreamWriter(sfd.FsSpread, new UTF8Encoding(true, false));
                    }
                    else
                    {
                        sfd.SwSpread = new StreamWriter(sfd.FsSpread, sfd.EncodingSpread);
                    }
                }
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Save_Fail, ex);
                return 0;
            }

            try
            {
                StringBuilder sb = new StringBuilder();

                // The header is written only when HeaderLine is positive. A value of 0 means the
                // file has no header line.
                if (sfd.HeaderLine > 0)
                {
                    sb.Length = 0;
                    // Go thru' the columns appending each column name.
                    foreach (DataColumn dc in sfd.DtInUse.Columns)
                    {
                        AddCSVText(sb, sfd.StrSeparator, dc.ColumnName, dc.Ordinal == 0);
                    }

                    // WriteLine ends each line with the writer's NewLine value, which is the
                    // platform line ending by default.
                    sfd.SwSpread.WriteLine(sb.ToString());
                }

                foreach (DataRow dr in sfd.DtInUse.Rows)
                {
                    sb.Length = 0;
                    foreach (DataColumn dc in sfd.DtInUse.Columns)
                    {
                        string strstr = "";
                        bool ReallySave = true;
                        // A non-null cell in a column tagged with an Entry is checked before it is
                        // written. DBNull cells skip the check and go through the normal
                        // conversion.
                        if (dr[dc] != DBNull.Value && dc.ExtendedProperties.Contains("Entry"))
                        {
                            Entry ent = (Entry)dc.ExtendedProperties["Entry"];
                            if (ent.EntryType == EntryTypes.Question)
                            {
                                QuestionEntry qen = (QuestionEntry)ent;
                                // For a single-answer question, a stored code from 1 to the
                                // response count that points at a response not needing a data
                                // location is written as an empty field. Example: code 3 with five
                                // responses, where the third has NeedsDataLocation false, leaves
                                // the cell empty, while code 0 or 6 is written as usual.
                                if (qen.HasOnePlusResponses)
                                {
                                    if (ent.AnswerType == AnswerType.Single)
                                    {
                                        int response = (int)dr[dc];
                                        if ((response > 0 && response <= qen.ResponseList.Count) && (!qen.ResponseList[response - 1].NeedsDataLocation))
                                        {
                                            ReallySave = false;
                                        }
                                    }

                                    // A multi-answer cell is blanked by the same rule only when it
                                    // parses to exactly one code. Cells with two or more codes are
                                    // always written.
                                    if (ent.AnswerType == AnswerType.Multi)
                                    {
                                        int[] intstr = DataConvert.GetMultiIntFromDataQuick((string)dr[dc]);
                                        if (intstr.Length == 1 && intstr[0] > 0 && intstr[0] <= qen.ResponseList.Count && !qen.ResponseList[intstr[0] - 1].NeedsDataLocation)
                                        {
                                            ReallySave = false;
                                        }
                                    }
                                }
                            }
                        }

                        if (ReallySave)
                        {
                            if (dc.ExtendedProperties.Contains("Format"))
                            {
                                strstr = GetCell.GetStringFromDR(dr[dc], (string)dc.ExtendedProperties["Format"]);
                            }
                            else
                            {
                                strstr = GetCell.GetStringFromDR(dr[dc]);
                            }
                        }

                        // A suppressed cell still adds an empty field, so the later columns keep
                        // their positions.
                        AddCSVText(sb, sfd.StrSeparator, strstr, dc.Ordinal == 0);
                    }
                    sfd.SwSpread.WriteLine(sb.ToString());
                    records++;
                }
                sfd.SwSpread.Flush();
                // After a NewFile or InputStart save, a sibling file is deleted whose name adds
                // _index to the lower-cased extension. For example, data.CSV gives data.csv_index.
                if ((cst == CSVSaveType.NewFile) || (cst == CSVSaveType.InputStart))
                {
                    string strIndex = Path.ChangeExtension(sfd.StrFullFileName, Path.GetExtension(sfd.StrFullFileName).ToLower() + "_index");
                    if (File.Exists(strIndex))
                    {
                        File.Delete(strIndex);
                    }
                }
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Save_Fail, ex);
            }

            // Closing the writer also closes the stream beneath it, including FsSpread for
            // OriginalFile. Clipboard and InputStart keep the writer open; InputStart does so for
            // AddRecordToCSV calls that end with FinishOffCSV.
            if ((cst == CSVSaveType.NewFile) || (cst == CSVSaveType.OriginalFile))
            {
                sfd.SwSpread?.Close();
            }

            return records;
        }

        /// <summary>
        /// Appends one row to the writer left open by an InputStart save, using the same column
        /// layout and suppression rules as the bulk save. DoFlush pushes the writer's buffer to its
        /// stream after the row.
        /// </summary>
        public static void AddRecordToCSV(SpreadFileDetails sfd, DataRow dr, bool DoFlush)
        {
            string str = ConvertRecordToCSV(sfd.DtInUse, dr, sfd.StrSeparator);
            sfd.SwSpread.WriteLine(str.ToString());
            if (DoFlush)
            {
                sfd.SwSpread.Flush();
            }
        }

        /// <summary>
        /// Builds one separated line for a row, without a line ending. It applies the same rule as
        /// SaveDataToCSV: a non-null single or multi answer that resolves to exactly one response
        /// not needing a data location becomes an empty field. Every other cell is converted, using
        /// the column's Format extended property when present.
        /// </summary>
        public static string ConvertRecordToCSV(DataTable dt, DataRow dr, string strSeparator)
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataColumn dc in dt.Columns)
            {
                string strstr = "";
                bool ReallySave = true;
                if (dr[dc] != DBNull.Value && dc.ExtendedProperties.Contains("Entry"))
                {
                    Entry ent = (Entry)dc.ExtendedProperties["Entry"];
                    if (ent.EntryType == EntryTypes.Question)
                    {
                        QuestionEntry qen = (QuestionEntry)ent;
                        if (qen.HasOnePlusResponses)
                        {
                            if (ent.AnswerType == AnswerType.Single)
                            {
                                int response = (int)dr[dc];
                                if ((response > 0 && response <= qen.ResponseList.Count) && (!qen.ResponseList[response - 1].NeedsDataLocation))
                                {
                                    ReallySave = false;
                                }
                            }

                            if (ent.AnswerType == AnswerType.Multi)
                            {
                                int[] intstr = DataConvert.GetMultiIntFromDataQuick((string)dr[dc]);
                                if (intstr.Length == 1 && intstr[0] > 0 && intstr[0] <= qen.ResponseList.Count && !qen.ResponseList[intstr[0] - 1].NeedsDataLocation)
                                {
                                    ReallySave = false;
                                }
                            }
                        }
                    }
                }

                if (ReallySave)
                {
                    if (dc.ExtendedProperties.Contains("Format"))
                    {
                        strstr = GetCell.GetStringFromDR(dr[dc],
                            (string)dc.ExtendedProperties["Format"]);
                    }
                    else
                    {
                        strstr = GetCell.GetStringFromDR(dr[dc]);
                    }
                }

                AddCSVText(sb, strSeparator, strstr, dc.Ordinal == 0);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Ends a CSV save begun with InputStart or Clipboard by closing the writer, which also
        /// closes its stream. A null writer is skipped.
        /// </summary>
        public static void FinishOffCSV(SpreadFileDetails sfd)
        {
            sfd.SwSpread?.Close();
        }

        public static void AddCSVText(StringBuilder sb, string strSeparator, string strCell, bool bFirst)
        {
            // The separator goes before every field except the first, so an empty first field
            // still leaves the later fields in their columns.
            if (!bFirst)
            {
                sb.Append(strSeparator);
            }
            sb.Append(TextToColumn(strCell));
        }

        /// <summary>
        /// Quotes a field when needed. Null becomes an empty field. Text holding a comma, tab,
        /// quote, CR or LF is wrapped in quotes, with each inner quote doubled, so He said "hi"
        /// becomes "He said ""hi""". Text ending in a full stop is also quoted, so 3. is written as
        /// "3.". Any other text is returned unchanged.
        /// </summary>
        public static string TextToColumn(string sText)
        {
            if (sText == null)
            {
                return "";
            }
            if (sText.IndexOfAny(ProblemChars) >= 0)
            {
                // A lone CR or LF is kept as it is; only the CRLF pair is shortened to LF.
                return "\"" + sText.Replace("\"", "\"\"").Replace("\r\n", "\n") + "\"";
            }
            else
            {
                if (sText.EndsWith("."))
                {
                    return "\"" + sText + "\"";
                }
                else
                {
                    return sText;
                }
            }
        }

        /// <summary>
        /// Writes the whole table as XML through DataTable.WriteXml. Clipboard output goes to a new
        /// MemoryStream in UTF-16 little-endian without a byte order mark and is left open for the
        /// caller. NewFile writes the named file and OriginalFile truncates and rewrites the open
        /// stream, both in UTF-8, and those writers are closed at the end.
        /// </summary>
        public static void SaveDataToXML(SpreadFileDetails sfd, CSVSaveType cst)
        {
            XmlTextWriter xtw = null;

            try
            {
                sfd.CftSpread = CSVFileType.XML;
                // These settings are stored on sfd for later use; the XML written here does not
                // use the separator.
                sfd.EncodingSpread = Encoding.UTF8;
                sfd.StrSeparator = "\t";
                if (cst == CSVSaveType.Clipboard)
                {
                    sfd.MsSpread = new MemoryStream();
                    xtw = new XmlTextWriter(sfd.MsSpread, new UnicodeEncoding(false, false));
                }
                else if (cst == CSVSaveType.NewFile)
                {
                    xtw = new XmlTextWriter(sfd.StrFullFileName, sfd.EncodingSpread);
                }
                else if (cst == CSVSaveType.OriginalFile)
                {
                    sfd.FsSpread.Position = 0;
                    sfd.FsSpread.SetLength(0);
                    xtw = new XmlTextWriter(sfd.FsSpread, sfd.EncodingSpread);
                }

                sfd.DtInUse.WriteXml(xtw);
                if (cst == CSVSaveType.Clipboard)
                {
                    // Flushing pushes the buffered XML into the MemoryStream so the data is
                    // complete while the writer stays open.
                    xtw.Flush();
                }
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Save_Fail, ex);
            }

            // Closing the writer closes the file or FsSpread. The clipboard MemoryStream must stay
            // open so its contents can still be read.
            if (cst != CSVSaveType.Clipboard && xtw != null)
            {
                xtw.Close();
            }
        }

        /// <summary>
        /// Loads the XML in FsSpread into a new DataSet, inferring the schema, and uses its first
        /// table. Progress is reported at 0 and at 100 around the read, and the 100 report is sent
        /// even when the read fails.
        /// </summary>
        public static void LoadXMLToDataSet(SpreadFileDetails sfd)
        {
            sfd.DsSpread = new DataSet(AllTexts.CON_Author_XML);
            sfd.BwSpread?.ReportProgress(0, CSVDataProgress.LoadFile);

            try
            {
                sfd.DsSpread.ReadXml(sfd.FsSpread,
                    XmlReadMode.InferSchema);
                // If no table was inferred, this indexing throws, the fault is logged, and DtInUse
                // keeps its earlier value.
                sfd.DtInUse = sfd.DsSpread.Tables[0];
                // Rewinding leaves FsSpread ready to be read or rewritten from the start.
                sfd.FsSpread.Position = 0;
                // AcceptChanges marks the loaded rows as unchanged, so only later edits count as
                // changes.
                sfd.DtInUse.AcceptChanges();
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
            }
            sfd.BwSpread?.ReportProgress(100, CSVDataProgress.LoadFile);
        }

        /// <summary>
        /// Reads a compressed file written by SaveDataToQPSMRda. FsSpread is decompressed through a
        /// GZipStream into a StreamReader, a table named from the file name is created, and the tab
        /// separator is fixed instead of detected. Parsing then goes through ReadDataCSV, which
        /// uses the HeaderLine and DataStartRow already set on sfd.
        /// </summary>
        public static void LoadQPSMRdaToDataSet(SpreadFileDetails sfd)
        {
            sfd.DsSpread = new DataSet(AllTexts.CON_Author_XML);
            sfd.TrSpread = null;

            try
            {
                sfd.FsSpread.Position = 0;
                // The GZipStream is not kept on sfd. Only the StreamReader over it is kept, as
                // TrSpread, and CloseCSV ends the read by closing FsSpread.
                GZipStream gzs = new GZipStream(sfd.FsSpread, CompressionMode.Decompress);
                sfd.TrSpread = new StreamReader(gzs);
                sfd.DtInUse = new DataTable(GetDataName.FromFileName(sfd.StrFullFileName));
                sfd.DsSpread.Tables.Add(sfd.DtInUse);
                sfd.StrSeparator = "\t";
                // UseTheseSettings marks the separator as given, so DetermineSeparator skips its
                // detection while this flag stays set.
                sfd.UseTheseSettings = true;
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
                // Any setup failure closes FsSpread, which also drops the reader, before the
                // method returns.
                CloseCSV(sfd); return;
            }

            if (sfd.WasStopped)
            {
                CloseCSV(sfd); return;
            }

            try
            {
                Regex RegexForSplit;
                MakeRegexCSVSplit(sfd.StrSeparator, out RegexForSplit);
                sfd.RegexCSVSplit = RegexForSplit;
                ReadDataCSV(sfd);
                // CloseCSV may run twice on this path. The second call does nothing because
                // FsSpread was already set to null.
                CloseCSV(sfd);
            }

            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName,
                    AllTexts.ERR_Load_Fail, ex);
            }
            CloseCSV(sfd);
        }

        /// <summary>
        /// Parses text held in StrFromString instead of a file. Each time the text must be read
        /// again from the top, the reader is replaced by a fresh StringReader: once for separator
        /// detection, once for an optional column count, and once for the actual load.
        /// </summary>
        public static void LoadStringToDataSet(SpreadFileDetails sfd)
        {
            if (sfd.StrFromString == null)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail); return;
            }

            // Marking the source as UTF-16 makes DetermineSeparator try the tab before the
            // culture's list separator.
            sfd.EncodingSpread = Encoding.Unicode;
            sfd.DsSpread = new DataSet(AllTexts.CON_Author_XML);
            sfd.TrSpread = null;

            try
            {
                sfd.TrSpread = new StringReader(sfd.StrFromString);
                // This is only here so that we can parse an external file to see
                // how many columns the content contains.
                sfd.DtInUse = new DataTable(sfd.StrFullFileName);
                sfd.DsSpread.Tables.Add(sfd.DtInUse);
                // A comma is the default when no separator was set. DetermineSeparator may replace
                // it unless UseTheseSettings is true.
                if (sfd.StrSeparator == null || sfd.StrSeparator == "")
                {
                    sfd.StrSeparator = ",";
                }
                // and this is here so that we can figure separators etc.
                DetermineSeparator(sfd);
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
                return;
            }

            if (sfd.WasStopped)
            {
                return;
            }

            // create the columns in the data table
            try
            {
                // With no header line, every row is parsed once first to find the widest, and
                // MaxColumnsUsed then tells ReadDataCSV how many placeholder columns to create. It
                // starts at 1, so text with no rows still gets one column.
                if (sfd.HeaderLine == 0)
                {
                    sfd.TrSpread.Close();
                    sfd.TrSpread = new StringReader(sfd.StrFromString);
                    sfd.MaxColumnsUsed = 1;
                    long m = 0;
                    while (true)
                    {
                        // The row counter m is local and only fills the parameter; ReadDataCSV
                        // keeps its own count.
                        StringCollection sc = ReadCSVRow(sfd, ref m);
                        if (sc == null)
                        {
                            break;
                        }
                        if (sc.Count > sfd.MaxColumnsUsed)
                        {
                            sfd.MaxColumnsUsed = sc.Count;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
                return;
            }

            try
            {
                // Start again from the first line, because the earlier passes consumed the reader.
                sfd.TrSpread.Close();
                sfd.TrSpread = new StringReader(sfd.StrFromString);
                Regex RegexForSplit;
                MakeRegexCSVSplit(sfd.StrSeparator, out RegexForSplit);
                sfd.RegexCSVSplit = RegexForSplit;
                ReadDataCSV(sfd);
                CloseCSV(sfd);
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
            }
        }

        /// <summary>
        /// This is the function that loads CSV type files.
        /// </summary>
        /// <param name="sfd">
        /// The file details.
        /// Data is returned to the caller in this structure.
        /// </param>
        public static void LoadCSVToDataSet(SpreadFileDetails sfd)
        {
            // Loads a delimited text file from FsSpread into a new DataSet holding one table named
            // from the file name. CheckCSVEncoding settles the encoding and separator and builds
            // the split expression. When there is no header line, a first pass counts the widest
            // row. ReadDataCSV then fills the table, and CloseCSV releases the file.
            sfd.DsSpread = new DataSet(AllTexts.CON_Author_XML);
            // This is only here so that we can parse an external file to see
            // how many columns the content contains
            sfd.DtInUse = new DataTable(GetDataName.FromFileName(sfd.StrFullFileName));
            sfd.DsSpread.Tables.Add(sfd.DtInUse);

            // look at the beginning of the file to see
            // what sort of encoding is being used and
            // the separator used.
            if (CheckCSVEncoding(sfd) == false)
            {
                // CheckCSVEncoding has already closed the file when it returns false, so nothing
                // else needs releasing here.
                return;
            }

            // create the columns in the data table
            if (sfd.HeaderLine == 0)
            {
                // Counting the widest row consumes the reader, so the stream is rewound
                // afterwards.
                sfd.MaxColumnsUsed = 1;
                long m = 0;
                while (true)
                {
                    StringCollection sc = ReadCSVRow(sfd, ref m);
                    if (sc == null)
                    {
                        break;
                    }
                    if (sc.Count > sfd.MaxColumnsUsed)
                    {
                        sfd.MaxColumnsUsed = sc.Count;
                    }
                }
                sfd.FsSpread.Position = 0;
                // A fresh reader over the rewound stream lets ReadDataCSV start at the first line.
                sfd.TrSpread = new StreamReader(sfd.FsSpread, Encoding.Default, true);
            }

            ReadDataCSV(sfd);
            CloseCSV(sfd);
        }

        /// <summary>
        /// Opens a reader over FsSpread and, unless UseTheseSettings is set, records the encoding
        /// it detects, then picks the separator and compiles the split expression into
        /// RegexCSVSplit. It returns false after logging and closing the file on a failure, or
        /// after closing it when detection was cancelled. True means the reader is at the start and
        /// ready for ReadCSVRow.
        /// </summary>
        public static bool CheckCSVEncoding(SpreadFileDetails sfd)
        {
            sfd.TrSpread = null;

            try
            {
                // Reading starts from the top of FsSpread, wherever an earlier pass left it.
                sfd.FsSpread.Position = 0;
                sfd.TrSpread = new StreamReader(sfd.FsSpread, Encoding.Default, true);
                if (sfd.UseTheseSettings == false)
                {
                    // The reader settles its detected encoding only once it has read data, so one
                    // line is read before CurrentEncoding is taken. The stream is then rewound and
                    // reopened with that encoding.
                    sfd.TrSpread.ReadLine();
                    sfd.EncodingSpread =
                        ((StreamReader)sfd.TrSpread).CurrentEncoding;
                    sfd.FsSpread.Position = 0;
                    sfd.TrSpread = new StreamReader(sfd.FsSpread,
                        sfd.EncodingSpread, true);
                }
                if (sfd.StrSeparator == null || sfd.StrSeparator == "")
                {
                    sfd.StrSeparator = ",";
                }
                DetermineSeparator(sfd);
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
                CloseCSV(sfd);
                return false;
            }

            if (sfd.WasStopped)
            {
                CloseCSV(sfd);
                return false;
            }

            Regex RegexForSplit;
            MakeRegexCSVSplit(sfd.StrSeparator, out RegexForSplit);
            sfd.RegexCSVSplit = RegexForSplit;
            return true;
        }

        /// <summary>
        /// Returns the next physical line unparsed, or null at the end, and counts it in row even
        /// when the end is reached.
        /// </summary>
        public static string ReadCSVLineAsString(SpreadFileDetails sfd, ref long row)
        {
            row++;
            return sfd.TrSpread.ReadLine();
        }

        /// <summary>
        /// Splits on the first character of the separator only, into at most 8 parts, and ignores
        /// quotes; the eighth part keeps the rest of the line. Example: a,b,c,d,e,f,g,h,i gives
        /// seven single letters and then h,i. The separator must not be empty.
        /// </summary>
        public static string[] GetColumnsFromLine(SpreadFileDetails sfd, string strLine)
        {
            string[] strs = strLine.Split(new char[] { sfd.StrSeparator[0] }, 8);
            return strs;
        }

        /// <summary>
        /// Reads one parsed row and drops empty fields from its end while keeping inner ones.
        /// Example: a, empty, b, empty, empty becomes a, empty, b. A row made only of empty fields
        /// comes back with none.
        /// </summary>
        public static StringCollection ReadCSVLineStrip(SpreadFileDetails sfd, ref long row)
        {
            StringCollection sc = ReadCSVRow(sfd, ref row);
            int strtok = sc.Count;
            for (int i = strtok; i > 0; i--)
            {
                if (sc[i - 1].Length > 0)
                {
                    break;
                }
                sc.RemoveAt(i - 1);
            }
            return sc;
        }

        /// <summary>
        /// Closes the file stream and clears both it and the reader. When FsSpread is already null,
        /// as for text loaded from a string, the reader is left as it was.
        /// </summary>
        public static void CloseCSV(SpreadFileDetails sfd)
        {
            if (sfd.FsSpread != null)
            {
                sfd.FsSpread.Close();
                sfd.FsSpread = null;
                sfd.TrSpread = null;
            }
        }

        /// <summary>
        /// This function determines the separator used in the
        /// CSV format file that is being loaded.
        /// </summary>
        /// <param name="sfd">
        /// Details of the file being parsed.
        /// </param>
        private static void DetermineSeparator(SpreadFileDetails sfd)
        {
            // use the settings already given, if told to.
            if (sfd.UseTheseSettings == false)
            {
                // Start the background worker progress bar
                sfd.BwSpread?.ReportProgress(0, CSVDataProgress.Preparing);

                // Tries candidate separators in a fixed order with TryThis and keeps the first
                // that gives a consistent column count. Each attempt consumes lines, so before
                // every attempt the reader is recreated from the start: from StrFromString when
                // CftSpread is FromString, otherwise by rewinding FsSpread. Whatever happens, the
                // reader is recreated once more at the end so the caller starts at the first line.
                try
                {
                    // The candidates come from the current culture's list separator. For UTF-16
                    // little-endian input the tab is tried first and the list separator second;
                    // otherwise the reverse. A comma list separator adds semicolon third. A
                    // semicolon adds comma third. Any other adds comma third and semicolon fourth.
                    // Example: a UTF-8 file under a comma culture tries comma, tab, semicolon.
                    string strDef = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator;
                    string strCSV = null;
                    string strTab = null;
                    string strSemiColon = null;
                    string strOther = null;

                    // Get a line from the file
                    // We take the first line only
                    string strStr = sfd.TrSpread.ReadLine();

                    // Encoding.Unicode is UTF16-LE
                    if (sfd.EncodingSpread.EncodingName == Encoding.Unicode.EncodingName)
                    {
                        strCSV = "\t";
                        strTab = strDef;
                    }
                    else
                    {
                        strCSV = strDef;
                        strTab = "\t";
                    }

                    if (strDef == ",")
                    {
                        strSemiColon = ";";
                    }
                    else if (strDef == ";")
                    {
                        strSemiColon = ",";
                    }
                    else
                    {
                        strSemiColon = ",";
                        strOther = ";";
                    }

                    // Must restart
                    if (sfd.CftSpread == CSVFileType.FromString)
                    {
                        sfd.TrSpread = new StringReader(sfd.StrFromString);
                    }
                    else
                    {
                        sfd.FsSpread.Position = 0;
                        sfd.TrSpread = new StreamReader(sfd.FsSpread, sfd.EncodingSpread, true);
                    }

                    // Each candidate is stored in StrSeparator before TryThis runs, because
                    // TryThis reads the separator from sfd and the value stays set when it passes.
                    sfd.StrSeparator = strCSV;
                    if (TryThis(sfd) == false)
                    {
                        sfd.StrSeparator = strTab;

                        // Must restart
                        if (sfd.CftSpread == CSVFileType.FromString)
                        {
                            sfd.TrSpread = new StringReader(sfd.StrFromString);
                        }
                        else
                        {
                            sfd.FsSpread.Position = 0;
                            sfd.TrSpread = new StreamReader(sfd.FsSpread, sfd.EncodingSpread, true);
                        }

                        if (TryThis(sfd) == false)
                        {
                            sfd.StrSeparator = strSemiColon;

                            // Must restart
                            if (sfd.CftSpread == CSVFileType.FromString)
                            {
                                sfd.TrSpread = new StringReader(sfd.StrFromString);
                            }
                            else
                            {
                                sfd.FsSpread.Position = 0;
                                sfd.TrSpread = new StreamReader(sfd.FsSpread, sfd.EncodingSpread, true);
                            }

                            if (TryThis(sfd) == false)
                            {
                                bool bFound = true;
                                if (strOther != null)
                                {
                                    sfd.StrSeparator = strOther;

                                    // Must restart
                                    if (sfd.CftSpread == CSVFileType.FromString)
                                    {
                                        sfd.TrSpread = new StringReader(sfd.StrFromString);
                                    }
                                    else
                                    {
                                        sfd.FsSpread.Position = 0;
                                        sfd.TrSpread = new StreamReader(sfd.FsSpread, sfd.EncodingSpread, true);
                                    }

                                    if (TryThis(sfd) == false)
                                    {
                                        bFound = false;
                                    }
                                }
                                else
                                {
                                    bFound = false;
                                }

                                // When no candidate passes TryThis, the first candidate, in the
                                // same order, that appears anywhere in the first line is chosen,
                                // and the first candidate is the last resort. The split expression
                                // is rebuilt because TryThis left the one for the last candidate
                                // it tried.
                                if (bFound == false)
                                {
                                    // Short of anything else, search some more.
                                    Regex RegexCSVSplit;
                                    for (int ij = 0; ij < 4; ij++)
                                    {
                                        if (ij == 0)
                                        {
                                            sfd.StrSeparator = strCSV;
                                        }
                                        else if (ij == 1)
                                        {
                                            sfd.StrSeparator = strTab;
                                        }
                                        else if (ij == 2)
                                        {
                                            sfd.StrSeparator = strSemiColon;
                                        }
                                        else if (ij == 3)
                                        {
                                            // The fourth candidate exists only when the culture's
                                            // list separator is neither a comma nor a semicolon.
                                            if (strOther == null) break;
                                            sfd.StrSeparator = strOther;
                                        }

                                        // Must restart
                                        if (sfd.CftSpread == CSVFileType.FromString)
                                        {
                                            sfd.TrSpread = new StringReader(sfd.StrFromString);
                                        }
                                        else
                                        {
                                            sfd.FsSpread.Position = 0;
                                            sfd.TrSpread = new StreamReader(sfd.FsSpread, sfd.EncodingSpread, true);
                                        }

                                        // The fallback looks only at the first line and uses a
                                        // plain substring search that ignores quoting.
                                        strStr = sfd.TrSpread.ReadLine();
                                        if (strStr != null && strStr.Contains(sfd.StrSeparator))
                                        {
                                            bFound = true;
                                            break;
                                        }
                                    }

                                    if (bFound == false)
                                    {
                                        sfd.StrSeparator = strCSV;
                                    }

                                    MakeRegexCSVSplit(sfd.StrSeparator, out RegexCSVSplit);
                                    sfd.RegexCSVSplit = RegexCSVSplit;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A fault during detection is logged, and the separator keeps whatever value
                    // was last assigned. The reader is still reset below.
                    sfd.ElLogSpread.AddFault(sfd.StrFullFileName,
                        AllTexts.ERR_Load_Fail, ex);
                }

                // End the background worker progress bar.
                sfd.BwSpread?.ReportProgress(100, CSVDataProgress.Preparing);

                // Must restart
                if (sfd.CftSpread == CSVFileType.FromString)
                {
                    sfd.TrSpread = new StringReader(sfd.StrFromString);
                }
                else
                {
                    sfd.FsSpread.Position = 0;
                    sfd.TrSpread = new StreamReader(sfd.FsSpread, sfd.EncodingSpread, true);
                }
            }
        }

        /// <summary>
        /// Try this separator and see how many columns
        /// it predicts. This iterates for 100 rows and
        /// hopes to see a consistent number in all
        /// the following rows.
        /// </summary>
        /// <param name="sfd"></param>
        /// <returns></returns>
        private static bool TryThis(SpreadFileDetails sfd)
        {
            // Compiles the split expression for the current separator into sfd, so ReadCSVRow
            // parses with it. It then records the field count of up to 101 rows that have at least
            // one non-empty field. When reading from a file it also stops once FsSpread's position
            // passes 1,000,000, which bounds the sample on large files. An exception is logged and
            // counts as a failed candidate.
            Regex RegexCSVSplit;
            MakeRegexCSVSplit(sfd.StrSeparator, out RegexCSVSplit);
            sfd.RegexCSVSplit = RegexCSVSplit;

            // One slot per sampled row. The loop stops at 101 rows, so the index never runs past
            // the array.
            int[] iCSVValues = new int[101];

            if (sfd.BwSpread != null)
            {
                Thread.Sleep(0);
            }
            try
            {
                long m = 0;
                int row = 0;
                while (row < 101 && (sfd.CftSpread == CSVFileType.FromString || sfd.FsSpread.Position <= 1000000))
                {
                    StringCollection sc = ReadCSVRow(sfd, ref m);
                    if (sc == null)
                    {
                        break;
                    }

                    // Run a check here periodically on the background worker
                    if (sfd.BwSpread != null && sfd.BwSpread.CancellationPending == true)
                    {
                        // Cancellation sets WasStopped and logs it. The rows sampled so far are
                        // still judged below.
                        sfd.WasStopped = true;
                        sfd.ElLogSpread.AddFault(null, AllTexts.ERR_Data_Stopped);
                        break;
                    }

                    // Ignore lines that are entirely blank, mostly
                    // because they are at the bottom.					
                    if (sc.Count == 0)
                    {
                        continue;
                    }
                    // A row whose fields are all empty strings is skipped as well and does not
                    // count toward the sample.
                    bool bBlank = true;
                    foreach (string strLine in sc)
                    {
                        if (strLine.Length > 0)
                        {
                            bBlank = false;
                            break;
                        }
                    }
                    if (bBlank)
                    {
                        continue;
                    }

                    iCSVValues[row] = sc.Count;
                    row++;
                }

                if (sfd.BwSpread != null)
                {
                    Thread.Sleep(0);
                }

                // A single sampled row passes when it has two or more fields. With no rows at all,
                // the later check reads an unused zero slot and fails.
                if (row == 1)
                {   // If only a single line of values, then we must have
                    // two columns to make it worthwhile.
                    if (iCSVValues[0] > 1)
                        return true;
                    else
                        return false;
                }

                // With three or more rows the first row is left out, and with four or more the
                // last row is too, so a first or last row with a different count does not fail the
                // test. The compared rows must equal row index 1, which needs at least 2 fields.
                // Example: counts 3,5,5,5,4 give row 5, cut to 4, and indices 2 and 3 match index
                // 1. With exactly two rows only the second is judged.
                int iStart = 1;
                if (row > 2)
                {   // we have more than 2 lines.
                    iStart = 2;  // Miss out the first line.
                }
                if (row > 3)
                {   // Miss out the last line.
                    row--;
                }
                if (iCSVValues[iStart] < 2)
                {   // the number of column values is 1 OR 0.
                    return false;
                }
                else
                {
                    // compare the remaining lines
                    for (int i = iStart; i < row; i++)
                    {
                        if (iCSVValues[i] != iCSVValues[1])
                            return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName,
                    AllTexts.ERR_Load_Fail, ex);
            }
            return false;
        }

        /// <summary>
        /// This function actually does the loading. It takes
        /// the given separator and reads the CSV file with it,
        /// ignoring blank lines. It then turns the given data into
        /// values in a DataSet.
        /// </summary>
        /// <param name="sfd">
        /// This structure contains all the relevant information
        /// about reading the file, and it is to here that
        /// we will return the results.
        /// </param>
        public static void ReadDataCSV(SpreadFileDetails sfd)
        {
            // Clears the table's columns and fills the table from the reader row by row. Columns
            // come from MaxColumnsUsed when HeaderLine is 0, or from the header row when
            // lLineNumber reaches HeaderLine. If neither has set them, they come from the first
            // data row's field count. Progress runs from 0 to 100, with updates in between for
            // file sources.
            sfd.BwSpread?.ReportProgress(0, CSVDataProgress.LoadFile);

            try
            {
                int iColumnMax = 0;
                // bFirstRow records whether the column set and the value array exist yet.
                bool bFirstRow = false;
                // Columns are rebuilt on every load, so columns from an earlier load are removed
                // first.
                sfd.DtInUse.Columns.Clear();
                object[] row = null;

                try
                {
                    if (sfd.HeaderLine == 0)
                    {
                        iColumnMax = sfd.MaxColumnsUsed;

                        // For tripleS files the placeholder columns are renamed from the project
                        // definition in PdpForTripleS.
                        if (sfd.CftSpread == CSVFileType.tripleS)
                        {
                            NameColumnsFromProject(sfd);
                        }
                        else
                        {
                            // We know what the size is by searching the file separately for it.
                            for (int ij = 0; ij < sfd.MaxColumnsUsed; ij++)
                            {
                                sfd.DtInUse.Columns.Add("_" + ij.ToString() + "_",
                                    typeof(string));
                            }
                        }
                        // One value array serves every row. DataRowCollection.Add copies the
                        // values into a new row, so the array can be refilled for the next record.
                        row = new object[iColumnMax];
                        bFirstRow = true;
                    }

                    long iFilePositionForProgress = (sfd.FileSize + 99l) / 100;
                    long iCountThis = 0;
                    long lLineNumber = 0;
                    // iMakingLongColumns is 0 normally. While a short record is being combined, it
                    // holds how many of that record's columns are filled.
                    int iMakingLongColumns = 0;
                    StringCollection sc = null;

                    while (true)
                    {
                        // Read the required fields in csv file
                        sc = ReadCSVRow(sfd, ref lLineNumber);
                        if (sc == null)
                        {
                            break;
                        }

                        // Run a check here periodically on the background worker
                        if (sfd.BwSpread != null && sfd.BwSpread.CancellationPending == true)
                        {
                            sfd.WasStopped = true;
                            sfd.ElLogSpread.AddFault(null, AllTexts.ERR_Data_Stopped); break;
                        }

                        // Send back a progress update a few times a second.
                        if (sfd.CftSpread != CSVFileType.FromString)
                        {
                            // A report is sent only once the stream passes the next whole percent.
                            // Example: with a size of 1000 and a position of 237, 23 percent is
                            // reported; tpos then becomes 24, so the next report waits until the
                            // position passes 240.
                            if (sfd.BwSpread != null && sfd.FsSpread.Position > iCountThis)
                            {
                                int tpos = (int)((sfd.FsSpread.Position) * 100 / sfd.FileSize);
                                sfd.BwSpread.ReportProgress(tpos++, CSVDataProgress.LoadFile);
                                iCountThis = (int)((sfd.FileSize) * tpos / 100);
                            }
                        }

                        Thread.Sleep(0);

                        // lLineNumber counts physical lines, and a multi-line field counts as one
                        // line. The header line is always processed, and other lines before
                        // DataStartRow are skipped.
                        if (lLineNumber != sfd.HeaderLine)
                        {
                            if (lLineNumber < sfd.DataStartRow)
                                continue;
                        }

                        // Ignore records that are entirely blank, though they
                        // could be worth including as a category
                        if (sc.Count == 0)
                        {
                            continue;
                        }
                        // While a short record is being combined, a line of empty fields is not
                        // skipped, so it still feeds the held record.
                        if (iMakingLongColumns == 0)
                        {
                            bool bBlank = true;
                            foreach (string strLine in sc)
                            {
                                // Fields of only whitespace count as blank here, while TryThis
                                // counts any non-empty field as content.
                                if (!string.IsNullOrWhiteSpace(strLine))
                                {
                                    bBlank = false;
                                    break;
                                }
                            }
                            if (bBlank)
                            {
                                continue;
                            }
                        }

                        // Handle the association of column headers with the right data,
                        // regardless of where the headers are located.
                        if (lLineNumber == sfd.HeaderLine)
                        {
                            // Duplicate header names are made unique, and the value array is sized
                            // to the resulting column count. When HeaderLine is 0 this branch
                            // never runs, because lLineNumber starts at 1.
                            AddColumnsFromHeaders(sfd, sfd.DtInUse, sc);
                            iColumnMax = sfd.DtInUse.Columns.Count;
                            row = new object[iColumnMax];
                            bFirstRow = true;
                        }
                        else
                        {
                            // We didn't have a specified number of columns for this dataset,
                            // add the number now.
                            if (bFirstRow == false)
                            {
                                // With no header and no precomputed width, the first data row
                                // fixes the column count at its own field count. Fields beyond
                                // that count in later, longer rows are dropped.
                                for (int j = 0; j < sc.Count; j++)
                                {
                                    sfd.DtInUse.Columns.Add("_" + j.ToString() + "_",
                                        typeof(string));
                                }
                                iColumnMax = sc.Count;
                                if (sfd.CftSpread == CSVFileType.tripleS)
                                {
                                    NameColumnsFromProject(sfd);
                                }
                                row = new object[iColumnMax];
                                bFirstRow = true;
                            }

                            // Copy the row to the output variable
                            if (iMakingLongColumns > 0)
                            {   // we are continuing a limited row
                                // Continues a held short record. The first field of the next line
                                // is joined with a space to the last field filled so far, and its
                                // other fields fill the following columns, dropping any past the
                                // table width. Example with 4 columns: a,b is held with 2 filled;
                                // the next line c,d,e gives b c, d and e, filling all 4, so the
                                // row is added and the count reset.
                                row[iMakingLongColumns - 1] = (string)row[iMakingLongColumns - 1] + " " + sc[0];

                                for (int i = 1; i < sc.Count; i++)
                                {
                                    if (iMakingLongColumns < iColumnMax)
                                    {
                                        row[iMakingLongColumns++] = sc[i];
                                    }
                                }

                                // Still short after this line, so the record is held and the next
                                // line is read.
                                if (iMakingLongColumns < iColumnMax)
                                {
                                    continue;
                                }
                                else
                                {
                                    iMakingLongColumns = 0;
                                }
                            }
                            else
                            {
                                // Fields past the table width are dropped.
                                for (int i = 0; i < sc.Count; i++)
                                {
                                    if (i < iColumnMax)
                                    {
                                        row[i] = sc[i];
                                    }
                                }

                                // A short record either waits to be joined with the following
                                // lines when CombineShort is set, or is padded with DBNull and
                                // counted in LinesShort.
                                if (sc.Count < iColumnMax)
                                {   // This record is shorted than the others!
                                    if (sfd.CombineShort == true)
                                    {
                                        iMakingLongColumns = sc.Count;
                                        continue;
                                    }
                                    else
                                    {
                                        for (int i = sc.Count; i < iColumnMax; i++)
                                        {
                                            row[i] = System.DBNull.Value;
                                        }
                                        sfd.LinesShort++;
                                    }
                                }
                            }

                            // For tripleS, each multi-answer question's cell in this row is
                            // rewritten as space-separated codes, with the 1-based ColumnCSV used
                            // to find the cell.
                            if (sfd.CftSpread == CSVFileType.tripleS)
                            {   // Modify the multi strings into space separated.
                                foreach (Entry ent in sfd.PdpForTripleS.Entries)
                                {
                                    if (ent.EntryType == EntryTypes.Question
                                            && ent.AnswerType == AnswerType.Multi
                                            && ent.ColumnCSV > 0 && ent.ColumnCSV <= row.Length
                                            && row[ent.ColumnCSV - 1] != DBNull.Value)
                                    {
                                        QuestionEntry qen = (QuestionEntry)ent;
                                        string strData = (string)row[ent.ColumnCSV - 1];
                                        StringBuilder sbMulti = new StringBuilder();
                                        // With IndividualLocations, each position holding '1'
                                        // contributes its 1-based position, so 01011 becomes 2 4
                                        // 5. Otherwise the text is cut into pieces DataWidth
                                        // characters wide, so 010203 with width 2 becomes 01 02
                                        // 03.
                                        if (qen.IndividualLocations == true)
                                        {
                                            for (int i = 0; i < strData.Length; i++)
                                            {
                                                if (strData[i] == '1')
                                                {
                                                    sbMulti.Append((i + 1).ToString());
                                                    sbMulti.Append(' ');
                                                }
                                            }
                                        }
                                        else
                                        {
                                            int ip = 0;
                                            while (ip < strData.Length)
                                            {
                                                sbMulti.Append(strData.Substring(ip, qen.DataWidth).ToString());
                                                sbMulti.Append(' ');
                                                ip += qen.DataWidth;
                                            }
                                        }
                                        row[ent.ColumnCSV - 1] = sbMulti.ToString().Trim();
                                    }
                                }
                            }

                            // add it as a new row
                            sfd.DtInUse.Rows.Add(row);
                        }
                    }
                    Thread.Sleep(0);
                    // All loaded rows are accepted so that they start out unchanged, and this runs
                    // after a cancellation too.
                    sfd.DtInUse.AcceptChanges();
                    Thread.Sleep(0);
                }
                catch (Exception ex)
                {
                    // A fault inside the read loop is logged and returns without the final
                    // progress report. Rows already added remain in the table.
                    sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
                    return;
                }
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(sfd.StrFullFileName, AllTexts.ERR_Load_Fail, ex);
            }
            sfd.BwSpread?.ReportProgress(100, CSVDataProgress.LoadFile);
        }

        /// <summary>
        /// Turns the header fields into string columns. Names are trimmed first. Names that occur
        /// more than once, compared without regard to case, all get a suffix giving their place
        /// among the matches. Example: Age, age, Name become Age_1, age_2, Name. Any failure is
        /// logged and leaves the columns added so far.
        /// </summary>
        private static void AddColumnsFromHeaders(SpreadFileDetails sfd, DataTable dt, StringCollection sc)
        {
            try
            {
                // Remove leading and trailing spaces from the headers.
                for (int isc = 0; isc < sc.Count; isc++)
                {
                    sc[isc] = sc[isc].Trim();
                }

                // first count how many times they appear
                for (int i = 0; i < sc.Count; i++)
                {
                    string strIt = sc[i];
                    bool bThisOnly = true;
                    for (int j = 0; j < sc.Count; j++)
                    {
                        if (j != i)
                        {
                            if (string.Compare(sc[j], strIt, true) == 0)
                            {
                                bThisOnly = false; break;
                            }
                        }
                    }
                    if (bThisOnly == false)
                    {
                        // alter all the values to include an extra number to tell them apart.
                        int iv = 0;
                        for (int j = 0; j < sc.Count; j++)
                        {
                            if (string.Compare(sc[j], strIt, true) == 0)
                            {
                                iv++;
                                sc[j] = sc[j] + "_" + iv.ToString();
                            }
                        }
                    }
                }

                for (int i = 0; i < sc.Count; i++)
                {
                    dt.Columns.Add(sc[i], typeof(string));
                }
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault(dt.TableName, AllTexts.ERR_Load_Fail, ex);
            }
        }

        /// <summary>
        /// Adds MaxColumnsUsed placeholder columns named _0_, _1_ and so on, then renames them by
        /// 1-based CSV column numbers. The serial column gets EntryConstants.SerialName and each
        /// entry's column gets the entry's name. Numbers outside the table are ignored, and a later
        /// entry on the same column overwrites an earlier name.
        /// </summary>
        private static void NameColumnsFromProject(SpreadFileDetails sfd)
        {
            for (int ij = 0; ij < sfd.MaxColumnsUsed; ij++)
            {
                sfd.DtInUse.Columns.Add("_" + ij.ToString() + "_",
                    typeof(string));
            }
            int icolnum = sfd.PdpForTripleS.columnCSVSerial - 1;
            if (icolnum >= 0 && icolnum < sfd.DtInUse.Columns.Count)
            {
                sfd.DtInUse.Columns[icolnum].ColumnName = EntryConstants.SerialName;
            }

            foreach (Entry ent in sfd.PdpForTripleS.Entries)
            {
                icolnum = ent.ColumnCSV - 1;
                if (icolnum >= 0 && icolnum < sfd.DtInUse.Columns.Count)
                {
                    sfd.DtInUse.Columns[icolnum].ColumnName = ent.Name;
                }
            }
        }
        /// <summary>
        /// This function returns a single row after parsing it with
        /// the regex compiler. In this way it can handle string fields
        /// that start and end with quotes, or that contain commas in
        /// the fields. Two quote characters are replaced with a
        /// single quote in the data.
        /// </summary>
        /// <param name="sfd">
        /// The file details holding the reader and the split expression.
        /// </param>
        /// <param name="row">
        /// The row counter, incremented for each row read.
        /// </param>
        /// <returns>
        /// A string collection of values, or null at the end of the data.
        /// </returns>
        public static StringCollection ReadCSVRow(SpreadFileDetails sfd, ref long row)
        {
            // Returns null only at the end of the data. Any other outcome, a logged fault
            // included, returns the fields collected so far, possibly none. row counts each call,
            // even the one that reaches the end, and a quoted field spread over several lines is
            // read within one call.
            StringCollection strings = new StringCollection();
            string strIn;

            try
            {
                row = row + 1;
                strIn = null;
                strIn = sfd.TrSpread.ReadLine();
                if (strIn == null)
                {
                    return null;
                }

                // We break out of this do-loop only when we are processing a multi-line field
                // and have ended up at the next unquoted CRLF.
                bool bStay;
                do
                {
                    bStay = false;
                    MatchCollection mc = sfd.RegexCSVSplit.Matches(strIn);
                    // A line the expression cannot split becomes one trimmed field, or no field
                    // when it is blank.
                    if (mc.Count == 0)
                    {   // there should have been at least one match.
                        if (string.IsNullOrWhiteSpace(strIn) == false)
                        {
                            strings.Add(strIn.Trim());
                        }
                        break;
                    }

                    // Iterate the regular expression matches in the regexCSV
                    // expression
                    foreach (Match ma in mc)
                    {
                        // The 'Beg' group is the beginning of a multi-line field
                        // and the 'Tex' is a field that contains quote characters.
                        string strBeg = ma.Result("${Beg}");
                        // Beg matches only a field whose opening quote has no closing quote before
                        // the end of the line, so the field continues on the following lines.
                        if (strBeg.Length > 0)
                        {
                            strBeg = strBeg.Substring(1);

                            // keep Going. Strip the leading quote
                            // Continue taking and storing the lines
                            // until we find the closing quote.
                            string strNxt = null;
                            int iEndQ = -1;
                            while (true)
                            {
                                strNxt = null;
                                strNxt = sfd.TrSpread.ReadLine();
                                if (strNxt == null)
                                {
                                    break;
                                }
                                else
                                {
                                    // Each further line read, empty ones included, adds a line
                                    // feed to the field, whatever line ending the source had.
                                    strBeg = strBeg + "\n";
                                }
                                if (strNxt.Length > 0)
                                {
                                    // Doubled quotes are hidden as two spaces, which keeps the
                                    // string the same length. IndexOf then finds only a lone
                                    // quote, and its index is valid in the original line.
                                    string str = strNxt.Replace("\"\"", "  ");

                                    // Search for the ending double quote in this next line.
                                    iEndQ = str.IndexOf('\"');
                                    // The first lone quote is taken as the closing quote.
                                    if (iEndQ >= 0)
                                    {
                                        // found the ending double quote.
                                        break;
                                    }
                                    else
                                    {
                                        // we can add all the quotes
                                        // as internal text, and skip to the next line.
                                        strBeg = strBeg + strNxt.Replace("\"\"", "\"");
                                    }
                                }
                            }
                            // When the data ends inside the quoted field, the partial field is not
                            // added and the row returns with the fields before it.
                            if (strNxt == null)
                            {
                                // The data ended inside the quoted field.
                                break;
                            }
                            // Take the very last bit as the string
                            strBeg = strBeg + strNxt.Substring(0, iEndQ).Replace("\"\"", "\"");
                            strings.Add(strBeg);
                            strBeg = "";

                            // Text after the closing quote is parsed by another pass of the loop,
                            // and Substring at iEndQ + 2 skips the quote and the one separator
                            // character after it. Example: the lines a,"first and second",b give
                            // the fields a, then first and second joined by a line feed, then b.
                            if (iEndQ + 1 < strNxt.Length)
                            {
                                strIn = strNxt.Substring(iEndQ + 2);
                                bStay = true;
                            }
                            break;
                        }

                        // The 'Tex' group is a simple field with an opening and closing
                        // quote, but may contain double quote characters.
                        string strQuot = ma.Result("${Tex}");
                        // Tex includes the opening quote but not the closing one, so removing the
                        // first character leaves the content, whose doubled quotes are then
                        // halved.
                        if (strQuot.Length > 0)
                        {
                            strQuot = strQuot.Substring(1);
                            strings.Add(strQuot.Replace("\"\"", "\""));
                        }
                        else
                        {
                            // The 'Val' group is a field without any special characters and
                            // without quote characters.
                            string strVal = ma.Result("${Val}");
                            // A plain field is kept exactly as it is, spaces included.
                            strings.Add(strVal);
                        }
                    }
                } while (bStay);
            }
            catch (Exception ex)
            {
                sfd.ElLogSpread.AddFault("", AllTexts.ERR_Load_Fail, ex);
            }

            return strings;
        }

        /// <summary>
        /// This function creates a regular expression string for
        /// parsing the rows read from the CSV format spreadsheet.
        /// </summary>
        /// <param name="strSeparator">
        /// The separator character used in this file.
        /// </param>
        /// <param name="regexCSV">
        /// The output format. The regular expression written in
        /// an appropriate format for the .Net Compiler.
        /// </param>
        public static void MakeRegexCSVSplit(string strSeparator, out Regex regexCSV)
        {
            // First make a piece of Regex that can be re-used later.
            //
            // Beginning of a string with an quote character.
            // Value is returned in 'Beg'.
            // Needs to be on the end of a line
            string strBeg = "(?<Beg> \\u0022 ([^\\u0022]|(\\u0022){2})*) (?=$)";
            //
            // Traditional string containing quote characters                    
            string strTex = "(?<Tex> \\u0022 ([^\\u0022]|(\\u0022){2})*) \\u0022";

            // This group is anything not a separator, and with an ending on a separator.
            string strVal = "(?!\\u0022) (?<Val> [^⁅⁆]*)";

            // Part 1 is given to ensure that we aren't on a quote and start from a separator
            string strAll = "(?<=^|⁅) ( (strVal) | (strTex) | (strBeg) ) (?=⁅|$)";

            // Insert the separator found in the file.
            strAll = strAll.Replace("strBeg", strBeg);
            // The pattern is built from three alternatives: Val for an unquoted field, Tex for a
            // quoted field closed on the same line, and Beg for a quoted field left open at the
            // end of the line. Each must begin at the line start or just after a separator, and
            // end at a separator or the line end. The placeholder ⁅ marks those separator
            // positions and is swapped for the real separator last.
            strAll = strAll.Replace("strTex", strTex);
            strAll = strAll.Replace("strVal", strVal);
            // A tab is written as the escape \t because IgnorePatternWhitespace would drop a
            // literal tab from the pattern.
            strAll = strAll.Replace("⁅",
                strSeparator.Replace("\t", "\\t"));

            // ExplicitCapture keeps only the named groups, and IgnorePatternWhitespace lets the
            // spaces in the pattern serve as layout. Compiled trades build time for faster
            // matching, which is paid back because the expression runs on every line.
            regexCSV = new Regex(strAll, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture
                | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
        }

        /// <summary>
        /// Maps a file extension, compared without regard to case, to a format. .qpsmrda and .xml
        /// map to their own types, .xls maps to Excel8, and .xlsx, .xlsm and .xlsb map to Excel12.
        /// .csv, .txt, no extension, a null name and any other extension give CSV. Example:
        /// Survey.XLSM gives Excel12.
        /// </summary>
        public static CSVFileType GetSpreadFileType(string strFullFileName)
        {
            string strExt = Path.GetExtension(strFullFileName);
            if (string.Compare(strExt, ".qpsmrda", true) == 0)
            {
                return CSVFileType.qpsmrda;
            }
            if (strExt == null || string.Compare(strExt, ".csv", true) == 0 || string.Compare(strExt, ".txt", true) == 0)
            {
                return CSVFileType.CSV;
            }
            else if (string.Compare(strExt, ".xml", true) == 0)
            {
                return CSVFileType.XML;
            }
            else if (string.Compare(strExt, ".xls", true) == 0)
            {
                return CSVFileType.Excel8;
            }
            else if (string.Compare(strExt, ".xlsx", true) == 0
                || string.Compare(strExt, ".xlsm", true) == 0
                || string.Compare(strExt, ".xlsb", true) == 0)
            {
                return CSVFileType.Excel12;
            }
            return CSVFileType.CSV;
        }
    }
}
