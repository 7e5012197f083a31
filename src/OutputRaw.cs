/*
 * Writes rows of a DataTable out as raw data records laid out by the Pdp on a RawDataDetails,
 * built either as text in a StringBuilder or, in binary mode, as a short array. OutputRawData
 * drops rows by the selection flag in column 3, passes each remaining row to OutputRawSerial and
 * collects the stream position of each record. OutputRawSerial fills a blank record entry by entry
 * through the Filter, Question and Variable writers, then stamps identifiers from column 1. It
 * then splits the record into cards or keeps it as one line, and puts each line.
 * DataRowToManagedLine builds the same text record but returns it instead of writing it. Errors
 * are logged to rddOut.DataLogCurrent; OutputRawData sets it first, while DataRowToManagedLine
 * relies on its caller having set it.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Holds only static methods and no fields, so nothing carries over between calls; all context
    /// travels in the RawDataDetails argument.
    /// </summary>
    public class OutputRaw
    {
        /// <summary>
        /// Output the raw data formatted by the CCQE.
        /// </summary>
        /// <param name="dt">input data table of data to be output in raw format</param>
        /// <param name="ColumnsInData">Column numbers in dt passed in corresponding to the PDP</param>
        /// <param name="dsSelected">identifier for being selected or not selected in batch</param>
        /// <param name="rddOut">output file information</param>
        /// <param name="dlLog">data log</param>
        /// <param name="ArrayPositions">pass back in passed in array each start position in java/C# offset from start of file (sequential file, not random access)</param>
        /// <returns>count of records output</returns>
        public static long OutputRawData(DataTable dt, int[] ColumnsInData, DataSelected dsSelected,
            RawDataDetails rddOut, DataLog dlLog, long[] ArrayPositions)
        {
            // OutputCount is both the return value and the next index into ArrayPositions. It
            // counts only rows that pass selection, so index k holds the k-th written record, not
            // the k-th row of dt.
            long OutputCount = 0;
            // Every writer below logs through rddOut.DataLogCurrent, so it has to be set before
            // the first record is built.
            rddOut.DataLogCurrent = dlLog;
            foreach (DataRow drData in dt.Rows)
            {
                // Column 3 holds the selection flag, read as an int. ColumnSelectedOnly drops rows
                // whose flag is 0, NotColumnSelectedOnly drops rows whose flag is non-zero, and
                // any other DataSelected value keeps every row. Example: flags 1, 0, 2 under
                // ColumnSelectedOnly output the first and third rows.
                if ((dsSelected == DataSelected.ColumnSelectedOnly && GetCell.GetIntFromDR(drData[3]) == 0)
                    || (dsSelected == DataSelected.NotColumnSelectedOnly && GetCell.GetIntFromDR(drData[3]) != 0))
                { continue; }
                long PositionRecordPut;
                // The bool result is not used here. A row is counted once it reaches this call,
                // and PositionRecordPut stays -1 if none of its lines was put before a failure.
                OutputRawSerial(rddOut, drData, ColumnsInData, out PositionRecordPut);
                // Positions are stored only while the array has room. A null or short array just
                // records fewer positions and does not stop the output.
                if (ArrayPositions != null && ArrayPositions.Length > OutputCount)
                {
                    ArrayPositions[OutputCount] = PositionRecordPut;
                }
                OutputCount++;
            }
            // A slot left after the last record gets the end-of-stream position of the first raw
            // file, so the span of record k is ArrayPositions[k+1] - ArrayPositions[k]. Example:
            // three records and an array of length 4 give three start positions plus the end in
            // index 3. An array of length 3 gets no end marker. Seeking to the end leaves the
            // stream positioned there.
            if (ArrayPositions != null && ArrayPositions.Length > OutputCount)
            {
                RawFileDetails rfdOut = rddOut.FirstRawFile();
                rfdOut.StreamRawData.Seek(0, System.IO.SeekOrigin.End);
                ArrayPositions[OutputCount] = rfdOut.StreamRawData.Position;
            }
            return OutputCount;
        }
        /// <summary>
        /// Output all the raw data fields from the passed in data union to the stream indicated with notes of the steps and problems encountered
        /// </summary>
        /// <param name="rddOut">Output file information, including raw data details; and the file for output</param>
        /// <param name="datarow">The union including record number</param>
        /// <param name="ColumnsInData">Parralell array to the PDP's Entries with column numbers in the datarow</param>
        /// <param name="PositionRecordPut">To return the position in the stream where the record was put</param>
        /// <returns>bool whether completed</returns>
        private static bool OutputRawSerial(RawDataDetails rddOut, System.Data.DataRow datarow, int[] ColumnsInData,
            out long PositionRecordPut)
        {
            // -1 means no line has been put yet. Each put below copies its position here only
            // while the value is still negative, so the result is the position of the record's
            // first line.
            PositionRecordPut = -1;  //beginning of file
            // Any exception while building or putting the record is logged in the catch below and
            // ends this record. That includes one from OutputRawFilter, which has no handler of
            // its own. Lines of this record that were already put stay in the stream.
            try
            {
                long PositionLinePut;
                // Binary and text records go through the same steps: a blank record, fields by
                // entry, identifiers, then split and put. They differ only in the buffer type and
                // in how trailing blanks are found.
                if (rddOut.IsBinary)
                {
                    short[] BinaryRecord;
                    // The blank record from MakeRawRecord sets the bounds for every field write
                    // and for the card slices taken below.
                    rddOut.MakeRawRecord(out BinaryRecord);
                    //parse out raw data fields into the binary array
                    for (int Entryi = 0; Entryi < rddOut.Pdp.Entries.Count; Entryi++)
                    {
                        // ColumnsInData runs parallel to Pdp.Entries and must be at least as long.
                        // A negative column number means the entry has no data column, so its
                        // positions stay as in the blank record.
                        int ColumnNumber = ColumnsInData[Entryi];
                        if (ColumnNumber < 0) { continue; }
                        Entry ent = rddOut.Pdp.Entries[Entryi];
                        switch (ent.EntryType)
                        {
                            case EntryTypes.Filter:
                                // A filter not stored in data is skipped. A stored filter is
                                // written even when its cell is DBNull, which comes out as 0.
                                if (!((FilterEntry)ent).StoreInData)
                                { break; }
                                OutputRawFilter(rddOut, (FilterEntry)ent, datarow[ColumnNumber], BinaryRecord);
                                break;
                            case EntryTypes.Question:
                                // A null question cell leaves its field as it is in the blank
                                // binary record.
                                if (datarow[ColumnNumber] == DBNull.Value)
                                { break; }
                                OutputRawQuestion(rddOut, (QuestionEntry)ent, datarow[ColumnNumber],
                                    BinaryRecord);
                                break;
                            case EntryTypes.Variable:
                                // Variables are written only when StoreInData is set and the cell
                                // is not DBNull.
                                if (((VariableEntry)ent).StoreInData)
                                {
                                    if (datarow[ColumnNumber] != DBNull.Value)
                                    {
                                        OutputRawVariable(rddOut, (VariableEntry)ent, datarow[ColumnNumber],
                                            BinaryRecord);
                                    }
                                }
                                break;
                            default:
                                // continue has the same effect as break here, since nothing
                                // follows the switch in the loop body.
                                continue;
                        }
                    }
                    // Identifiers are written after all fields, using the record number in column
                    // 1. That cell must hold a boxed long, or the cast throws and the record is
                    // abandoned through the catch.
                    rddOut.IdentifiersToRawRecord((long)datarow[1],
                        rddOut.Pdp, BinaryRecord);
                    //serial (Line Feed delimiated)
                    if (rddOut.Pdp.CardDataFormat)
                    {
                        // In card format the record is a run of cards, each RecordLength wide,
                        // written as separate lines in the order of CardNumberCollection.
                        int LengthPerCard = rddOut.Pdp.RecordLength;
                        //for each card number
                        foreach (CardNumber cn in rddOut.Pdp.CardNumberCollection)
                        {
                            // Example: CardNumberValue 2 with DigitsForCardDivisor 80 gives
                            // CardStart 160, so with RecordLength 80 the card covers indices 160
                            // to 239 of BinaryRecord. An index past the array end throws and ends
                            // the record.
                            int CardStart = cn.CardNumberValue * rddOut.Pdp.DigitsForCardDivisor;
                            int LengthMin = 0;
                            if (rddOut.FixedLength)
                            { LengthMin = LengthPerCard; }
                            else
                            {
                                // Without fixed length the card is cut after its last non-zero
                                // element, scanning backwards from its end. Example: if the last
                                // non-zero element is at offset 41 within the card, LengthMin is
                                // 42 and zeros before it are kept. An all-zero card gives 0.
                                for (int j = LengthPerCard - 1; j >= 0; j--)
                                {
                                    if (BinaryRecord[CardStart + j] != 0)
                                    {
                                        LengthMin = j + 1;
                                        break;
                                    }
                                }
                            }
                            // A separate array is built because RawDataPutLine takes a whole array
                            // as the line. A zero length still gets an empty array, so the put
                            // below always has a line to write.
                            short[] BinaryRecordCard = new short[LengthMin];
                            if (LengthMin > 0)
                            {
                                Array.Copy(BinaryRecord, CardStart, BinaryRecordCard, 0, LengthMin);
                            }
                            // Only an optional card that trimmed to nothing is dropped; a required
                            // empty card is still put as an empty line. With FixedLength,
                            // LengthMin equals RecordLength, so optional cards are kept too unless
                            // RecordLength is 0.
                            if (cn.CardType == CardTypes.Optional && LengthMin == 0)
                            { continue; }
                            // A failed put returns false at once. Earlier cards of this record are
                            // already in the stream, and later cards are not written.
                            if (!rddOut.RawDataPutLine(BinaryRecordCard, out PositionLinePut))
                            { return false; }
                            if (PositionRecordPut < 0) { PositionRecordPut = PositionLinePut; }
                        }
                    }
                    else
                    {
                        // Without cards the whole record is one line. It is cut after its last
                        // non-zero element unless FixedLength, and an all-zero record becomes an
                        // empty line.
                        int LengthMin = 0;
                        if (rddOut.FixedLength)
                        { LengthMin = BinaryRecord.Length; }
                        else
                        {
                            for (int j = BinaryRecord.Length - 1; j >= 0; j--)
                            {
                                if (BinaryRecord[j] != 0)
                                {
                                    LengthMin = j + 1;
                                    break;
                                }
                            }
                        }
                        short[] BinaryRecordCard = new short[LengthMin];
                        if (LengthMin > 0)
                        {
                            Array.Copy(BinaryRecord, BinaryRecordCard, LengthMin);
                        }
                        if (!rddOut.RawDataPutLine(BinaryRecordCard, out PositionLinePut))
                        { return false; }
                        if (PositionRecordPut < 0) { PositionRecordPut = PositionLinePut; }
                    }
                }
                else
                {
                    StringBuilder sbRecord;
                    // In text mode the record is the StringBuilder from MakeRawRecord, and the
                    // writers place values in it at zero-based positions.
                    rddOut.MakeRawRecord(out sbRecord);
                    //parse out raw data fields into the string builder in the proper order
                    for (int Entryi = 0; Entryi < rddOut.Pdp.Entries.Count; Entryi++)
                    {
                        int ColumnNumber = ColumnsInData[Entryi];
                        if (ColumnNumber < 0) { continue; }
                        Entry ent = rddOut.Pdp.Entries[Entryi];
                        switch (ent.EntryType)
                        {
                            case EntryTypes.Filter:
                                if (!((FilterEntry)ent).StoreInData)
                                { break; }
                                OutputRawFilter(rddOut, (FilterEntry)ent, datarow[ColumnNumber], sbRecord);
                                break;
                            case EntryTypes.Question:
                                // Unlike the binary path, the entry is checked with as. An entry
                                // typed Question that is not a QuestionEntry is therefore skipped
                                // instead of throwing.
                                QuestionEntry qe = ent as QuestionEntry;
                                if (qe == null)
                                { break;  }
                                // A null cell normally leaves the field as MakeRawRecord set it.
                                // The exception is a question with FromMultiSingle above 0,
                                // answered Single, with exactly one response, which gets the value
                                // 0 in its field. Example: DataLocation 21 and DataWidth 2 put 0
                                // into the two-wide field starting at index 20.
                                if (datarow[ColumnNumber] != System.DBNull.Value)
                                {
                                    OutputRawQuestion(rddOut, qe, datarow[ColumnNumber], sbRecord);
                                }
                                else if (qe.FromMultiSingle > 0 && qe.AnswerType == AnswerType.Single
                                    && qe.HasOnePlusResponses && qe.ResponseList.Count == 1)
                                {
                                    //if old Multi to Single, missing no longer valid
                                    //write out single valid response
                                    RawDataConvert.PutValueToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                                           0);
                                }
                                break;
                            case EntryTypes.Variable:
                                // As with questions, the as check skips an entry that is not a
                                // VariableEntry.
                                VariableEntry ve = ent as VariableEntry;
                                if (ve != null)
                                {
                                    if (ve.StoreInData)
                                    {
                                        // For a null variable cell the 0 fallback needs
                                        // FromMultiSingle above 0, Single and at least one
                                        // response. Unlike the question case, the response count
                                        // is not required to be exactly one.
                                        if (datarow[ColumnNumber] != System.DBNull.Value)
                                        {
                                            OutputRawVariable(rddOut, (VariableEntry)ent, datarow[ColumnNumber], sbRecord);
                                        }
                                        else if (ve.FromMultiSingle > 0 && ve.AnswerType == AnswerType.Single
                                            && ve.HasOnePlusResponses)
                                        {
                                            //if single from multi, only one saved out
                                            RawDataConvert.PutValueToSB(sbRecord, ve.DataLocation - 1, ve.DataWidth,
                                                0);
                                        }
                                    }
                                }
                                break;
                            default:
                                continue;
                        }
                    }
                    // Identifiers from column 1 go in after the fields, as in the binary path, and
                    // the same boxed long is required.
                    rddOut.IdentifiersToRawRecord((long)datarow[1],
                        rddOut.Pdp, sbRecord);
                    //serial (Line Feed delimiated)
                    if (rddOut.Pdp.CardDataFormat)
                    {
                        int LengthPerCard = rddOut.Pdp.RecordLength;
                        //for each card number
                        foreach (CardNumber cn in rddOut.Pdp.CardNumberCollection)
                        {
                            int CardStart = cn.CardNumberValue * rddOut.Pdp.DigitsForCardDivisor;
                            // ToString(CardStart, LengthPerCard) throws if the builder ends before
                            // CardStart + LengthPerCard. The catch below then logs it, and the
                            // record's remaining cards are not written.
                            string strCard = sbRecord.ToString(CardStart, LengthPerCard);
                            if (!rddOut.FixedLength)
                            {
                                // TrimEnd removes trailing white space, the text counterpart of
                                // the zero scan in binary mode. A card of only spaces becomes
                                // empty and, if optional, is skipped.
                                strCard = strCard.TrimEnd();
                            }
                            if (cn.CardType == CardTypes.Optional && strCard.Length == 0)
                            { continue; }
                            if (!rddOut.RawDataPutLine(strCard, out PositionLinePut))
                            { return false; }
                            if (PositionRecordPut < 0) { PositionRecordPut = PositionLinePut; }
                        }
                    }
                    else
                    {
                        // Without cards the whole builder is one line, trimmed of trailing white
                        // space unless FixedLength.
                        string strCard = sbRecord.ToString();
                        if (!rddOut.FixedLength)
                        {
                            strCard = strCard.TrimEnd();
                        }
                        if (!rddOut.RawDataPutLine(strCard, out PositionLinePut))
                        { return false; }
                        if (PositionRecordPut < 0) { PositionRecordPut = PositionLinePut; }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and the record ends, but the method still returns true
                // after this, so only a failed RawDataPutLine yields false.
                rddOut.DataLogCurrent.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
            return true;
        }
        /// <summary>
        /// Output filter to raw data string builder
        /// </summary>
        /// <param name="rddOut">passed along context</param>
        /// <param name="fe">Filter entry</param>
        /// <param name="filterValue">Data value destination</param>
        /// <param name="sbRecord">string for the raw record</param>
        private static void OutputRawFilter(RawDataDetails rddOut, FilterEntry fe, object filterValue, StringBuilder sbRecord)
        {
            //set to 0 if null is maybe true, not false
            int bitOut = 0;
            // The DBNull check has to come first, because casting DBNull to bool would throw. Any
            // other non-bool value also throws here, and with no handler in this method it ends
            // the whole record in the caller. True writes 1; false or null writes 0, in a one-wide
            // field at DataLocation - 1.
            if (filterValue != System.DBNull.Value && (bool)filterValue)
            { bitOut = 1; }
            RawDataConvert.PutValueToSB(sbRecord, fe.DataLocation - 1, 1, bitOut);
        }
        /// <summary>
        /// Output Question to raw data string builder
        /// </summary>
        /// <param name="rddOut">passed along context</param>
        /// <param name="qe">Question entry</param>
        /// <param name="questionValue">Data value destination</param>
        /// <param name="sbRecord">string for the raw record</param>
        private static void OutputRawQuestion(RawDataDetails rddOut, QuestionEntry qe, object questionValue, StringBuilder sbRecord)
        {
            // Each answer type is written at DataLocation - 1, which turns the one-based location
            // into a zero-based index. A failure in one question is logged here, and the caller
            // carries on with the next entry.
            try
            {
                switch (qe.AnswerType)
                {
                    case AnswerType.Single:
                        // GetCell.GetIntFromDR converts the cell, while the binary path casts with
                        // (int), so there the cell must already hold an int. The value is written
                        // only if it matches the ResponseNumber of a response that needs a data
                        // location. A number matching no response leaves the field blank.
                        int intSingle = GetCell.GetIntFromDR(questionValue);
                        if (qe.HasOnePlusResponses)
                        {
                            foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                            {
                                if (qr.NeedsDataLocation &&
                                        qr.ResponseNumber == intSingle)
                                {
                                    // With IndividualLocations each response has its own position,
                                    // and only its code character is put there. Otherwise the
                                    // response number is written into the shared DataWidth field.
                                    // Example: DataLocation 11, DataWidth 2 and answer 3 put 3
                                    // into the field starting at index 10.
                                    if (qe.IndividualLocations)
                                    {
                                        RawDataConvert.PutCodeToSB(sbRecord, qr.DataLocationGet(qe.DataLocation) - 1,
                                            qr.DataCodeAsCharReal);
                                    }
                                    else
                                    {
                                        RawDataConvert.PutValueToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                                            intSingle);
                                    }
                                }

                            }
                        }
                        break;
                    case AnswerType.Multi:
                        // The Multi cell is a string that GetMultiFromData turns into the chosen
                        // response numbers. A non-string cell throws on the cast and is logged.
                        ResponseNumberValidCollection rnv = DataConvert.GetMultiFromData(
                            (string)questionValue);
                        //and all responses
                        if (qe.HasOnePlusResponses)
                        {
                            int dataCount = qe.DataLocation - 1;
                            // Zero fill runs before any answer is written, so slots with no chosen
                            // response read 0 instead of the blank from MakeRawRecord. Example:
                            // DataRepeats 3, DataWidth 2 and DataLocation 11 zero the fields at
                            // 10, 12 and 14. The binary question writer has no such step.
                            if (rddOut.Pdp.ZeroFillResponses)
                            {
                                if (qe.IndividualLocations)
                                {
                                    foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                                    {
                                        if (qr.NeedsDataLocation)
                                        {
                                            RawDataConvert.PutCodeToSB(sbRecord, qr.DataLocationGet(qe.DataLocation) - 1,
                                                '0');
                                        }
                                    }
                                }
                                else
                                {
                                    for (int rep = 0; rep < qe.DataRepeats; rep++)
                                    {
                                        RawDataConvert.PutValueToSB(sbRecord, dataCount, qe.DataWidth, 0);
                                        dataCount += qe.DataWidth;
                                    }
                                }
                            }

                            // dataCount is reset because the zero fill moved it past the repeats.
                            // Responses are walked in ResponseList order, not in the order the
                            // cell lists them, so written values come out in list order.
                            dataCount = qe.DataLocation - 1;
                            int putCount = 0;
                            foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                            {
                                if (qr.NeedsDataLocation)
                                {
                                    bool foundVal = false;
                                    foreach (ResponseNumberValid rnv1 in rnv)
                                    {
                                        if (qr.ResponseNumber == rnv1.Number)
                                        {
                                            if (qe.IndividualLocations)
                                            {
                                                RawDataConvert.PutCodeToSB(sbRecord, qr.DataLocationGet(qe.DataLocation) - 1,
                                                    qr.DataCodeAsCharReal);
                                            }
                                            else
                                            {
                                                // DataRepeats caps how many values fit. Once the cap
                                                // is reached, break leaves only the inner loop and
                                                // foundVal stays false, so later responses write
                                                // nothing more.
                                                if (putCount >= qe.DataRepeats)
                                                { 
                                                    break;
                                                }
                                                RawDataConvert.PutValueToSB(sbRecord, dataCount,
                                                    qe.DataWidth, rnv1.Number);
                                                putCount++;
                                                dataCount += qe.DataWidth;
                                            }
                                            foundVal = true;
                                        }
                                    }
                                    // With MultiFixedResponses each response keeps its own slot
                                    // even when not chosen, unless it is RefuseInput. Example:
                                    // responses 1, 2, 3, DataWidth 2, start index 10, chosen {1,
                                    // 3}. Fixed gives 1 at 10 and 3 at 14; otherwise 3 goes at 12.
                                    if (!foundVal && rddOut.Pdp.MultiFixedResponses
                                        && !qe.IndividualLocations && !qr.RefuseInput)
                                    {
                                        dataCount += qe.DataWidth;
                                    }
                                }
                            }
                        }
                        break;
                    case AnswerType.Integer:
                        // An Integer cell must hold a boxed long; an int fails the cast and is
                        // logged.
                        long intInt = (long)questionValue;
                        RawDataConvert.PutValueToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                            intInt);
                        break;
                    case AnswerType.Date:
                        // long.MinValue marks that no value is usable. A DateTime is converted
                        // with DateTimeToYYYYMMDD, a long is taken as already converted, and
                        // anything else leaves the field unwritten without logging.
                        long lngDate = long.MinValue;
                        if (questionValue is DateTime)
                        {
                            DateTime date = (DateTime)questionValue;
                            lngDate = DataConvertDT.DateTimeToYYYYMMDD(date);
                        }
                        else
                        {
                            if (questionValue is long)
                            {
                                long dateIn = (long)questionValue;
                                lngDate = dateIn;
                            }
                        }
                        if (lngDate != long.MinValue)
                        {
                            RawDataConvert.PutValueToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                                lngDate);
                        }
                        break;
                    case AnswerType.Time:
                        // Same scheme as Date, with DateTimeToHHMMSS doing the conversion.
                        long lngTime = long.MinValue;
                        if (questionValue is DateTime)
                        {
                            DateTime date = (DateTime)questionValue;
                            lngTime = DataConvertDT.DateTimeToHHMMSS(date);
                        }
                        else
                        {
                            if (questionValue is long)
                            {
                                long timeIn = (long)questionValue;
                                lngTime = timeIn;
                            }
                        }
                        if (lngTime != long.MinValue)
                        {
                            RawDataConvert.PutValueToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                                lngTime);
                        }
                        break;
                    case AnswerType.Float:
                        double doubleFloat = (double)questionValue;
                        // The cell must hold a boxed double. Positive DecimalPlaces selects the
                        // overload that takes the place count; zero or negative uses the plain
                        // double overload.
                        if (qe.DecimalPlaces > 0)
                        {
                            RawDataConvert.PutValueToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                                qe.DecimalPlaces, doubleFloat);
                        }
                        else
                        {
                            RawDataConvert.PutValueToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                                doubleFloat);
                        }
                        break;
                    case AnswerType.Character:
                        string stringOut = (string)questionValue;
                        // The two Replace calls keep the text from breaking the line-feed
                        // delimited record: CRLF becomes comma-space, then any remaining LF
                        // becomes a comma. The order matters, since swapping them would leave a CR
                        // before each comma. A lone CR is not changed. Example: "a\r\nb\nc"
                        // becomes "a, b,c".
                        stringOut = stringOut.Replace("\r\n", ", ");
                        stringOut = stringOut.Replace('\n', ',');
                        RawDataConvert.PutStringToSB(sbRecord, qe.DataLocation - 1, qe.DataWidth,
                            stringOut);
                        break;
                }
            }
            catch (Exception e)
            {
                rddOut.DataLogCurrent.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
        }
        /// <summary>
        /// Output Variable to raw data string builder
        /// </summary>
        /// <param name="rddOut">passed along context</param>
        /// <param name="ve">Variable entry</param>
        /// <param name="variableValue">Data value destination</param>
        /// <param name="sbRecord">string for the raw record</param>
        private static void OutputRawVariable(RawDataDetails rddOut, VariableEntry ve, object variableValue, StringBuilder sbRecord)
        {
            // Variables follow the question writer with fewer types: Single, Multi, Integer and
            // Float. Any other AnswerType writes nothing.
            try
            {
                switch (ve.AnswerType)
                {
                    case AnswerType.Single:
                        // Unlike the text question writer, Single casts with (int), so the cell
                        // must already hold a boxed int.
                        int intSingle = (int)variableValue;
                        if (ve.HasOnePlusResponses)
                        {
                            foreach (VariableResponse vr in ve.ResponseList.Cast<VariableResponse>())
                            {
                                if (vr.NeedsDataLocation &&
                                        vr.ResponseNumber == intSingle)
                                {
                                    // Variables have no individual locations; a matching response
                                    // number is written into the shared field at DataLocation - 1.
                                    RawDataConvert.PutValueToSB(sbRecord, ve.DataLocation - 1, ve.DataWidth,
                                        intSingle);
                                }

                            }
                        }
                        break;
                    case AnswerType.Multi:
                        ResponseNumberValidCollection rnv = DataConvert.GetMultiFromData(
                            (string)variableValue);
                        //and all responses
                        if (ve.HasOnePlusResponses)
                        {
                            // Multi works as in the question writer, but with no zero fill, no
                            // IndividualLocations and no RefuseInput exception. With
                            // MultiFixedResponses every response that needs a location advances
                            // the slot, chosen or not.
                            int dataCount = ve.DataLocation - 1;
                            int putCount = 0;
                            foreach (VariableResponse vr in ve.ResponseList.Cast<VariableResponse>())
                            {
                                if (vr.NeedsDataLocation)
                                {
                                    bool foundVal = false;
                                    foreach (ResponseNumberValid rnv1 in rnv)
                                    {
                                        if (vr.ResponseNumber == rnv1.Number)
                                        {
                                            // The DataRepeats cap works as for questions: break
                                            // leaves only the inner loop, and later chosen
                                            // responses are not written.
                                            if (putCount >= ve.DataRepeats)
                                            { break; }
                                            RawDataConvert.PutValueToSB(sbRecord, dataCount,
                                                ve.DataWidth, rnv1.Number);
                                            putCount++;
                                            dataCount += ve.DataWidth;
                                            foundVal = true;
                                        }
                                    }
                                    if (!foundVal && rddOut.Pdp.MultiFixedResponses)
                                    {
                                        dataCount += ve.DataWidth;
                                    }
                                }
                            }
                        }
                        break;
                    case AnswerType.Integer:
                        long intInt = (long)variableValue;
                        RawDataConvert.PutValueToSB(sbRecord, ve.DataLocation - 1, ve.DataWidth,
                            intInt);
                        break;
                    case AnswerType.Float:
                        double doubleFloat = (double)variableValue;
                        if (ve.DecimalPlaces > 0)
                        {
                            RawDataConvert.PutValueToSB(sbRecord, ve.DataLocation - 1, ve.DataWidth,
                                ve.DecimalPlaces, doubleFloat);
                        }
                        else
                        {
                            RawDataConvert.PutValueToSB(sbRecord, ve.DataLocation - 1, ve.DataWidth,
                                doubleFloat);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                rddOut.DataLogCurrent.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
        }
        /// <summary>
        /// Output the Filter into the binary row
        /// </summary>
        /// <param name="rddOut">passed along context</param>
        /// <param name="fe">Filter entry</param>
        /// <param name="filterValue">Data value destination</param>
        /// <param name="BinaryRecord">binary array for the raw record</param>
        private static void OutputRawFilter(RawDataDetails rddOut, FilterEntry fe, object filterValue, short[] BinaryRecord)
        {
            //set to 0 if null is maybe true, not false
            int bitOut = 0;
            // Same rule as the text filter: null gives 0 and true gives 1. A non-bool value throws
            // out to the caller's handler, since this method catches nothing.
            if (filterValue != (object)System.DBNull.Value && (bool)filterValue)
            { bitOut = 1; }
            RawDataConvert.PutValueToBinary(BinaryRecord, fe.DataLocation - 1, 1, bitOut);
        }
        /// <summary>
        /// Output the Question into the binary row
        /// </summary>
        /// <param name="rddOut">passed along context</param>
        /// <param name="qe">Question entry</param>
        /// <param name="questionValue">Data value destination</param>
        /// <param name="BinaryRecord">binary array for the raw record</param>
        private static void OutputRawQuestion(RawDataDetails rddOut, QuestionEntry qe, object questionValue, short[] BinaryRecord)
        {
            // Mirrors the text question writer, writing into the short array through
            // PutCodeToBinary, PutValueToBinary and PutStringToBinary instead of the StringBuilder
            // calls.
            try
            {
                switch (qe.AnswerType)
                {
                    case AnswerType.Single:
                        // The (int) cast needs a boxed int; a long or any other type throws and is
                        // logged below.
                        int intSingle = (int)questionValue;
                        if (qe.HasOnePlusResponses)
                        {
                            foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                            {
                                if (qr.NeedsDataLocation &&
                                        qr.ResponseNumber == intSingle)
                                {
                                    if (qe.IndividualLocations)
                                    {
                                        RawDataConvert.PutCodeToBinary(BinaryRecord, qr.DataLocationGet(qe.DataLocation) - 1,
                                            qr.DataCodeAsCharReal);
                                    }
                                    else
                                    {
                                        RawDataConvert.PutValueToBinary(BinaryRecord, qe.DataLocation - 1, qe.DataWidth,
                                            intSingle);
                                    }
                                }

                            }
                        }
                        break;
                    case AnswerType.Multi:
                        ResponseNumberValidCollection rnv = DataConvert.GetMultiFromData(
                            (string)questionValue);
                        //and all responses
                        if (qe.HasOnePlusResponses)
                        {
                            // There is no zero fill here, so unchosen slots keep what
                            // MakeRawRecord put in the array. Placement, the DataRepeats cap and
                            // the fixed-slot rule follow the text version.
                            int dataCount = qe.DataLocation - 1;
                            int putCount = 0;
                            foreach (QuestionResponse qr in qe.ResponseList.Cast<QuestionResponse>())
                            {
                                if (qr.NeedsDataLocation)
                                {
                                    bool foundVal = false;
                                    foreach (ResponseNumberValid rnv1 in rnv)
                                    {
                                        if (qr.ResponseNumber == rnv1.Number)
                                        {
                                            if (qe.IndividualLocations)
                                            {
                                                RawDataConvert.PutCodeToBinary(BinaryRecord,
                                                    qr.DataLocationGet(qe.DataLocation) - 1,
                                                    qr.DataCodeAsCharReal);
                                            }
                                            else
                                            {
                                                if (putCount >= qe.DataRepeats)
                                                {
                                                    break;
                                                }
                                                RawDataConvert.PutValueToBinary(BinaryRecord, dataCount,
                                                    qe.DataWidth, rnv1.Number);
                                                putCount++;
                                                dataCount += qe.DataWidth;
                                            }
                                            foundVal = true;
                                        }
                                    }
                                    if (!foundVal && rddOut.Pdp.MultiFixedResponses
                                        && !qe.IndividualLocations && !qr.RefuseInput)
                                    {
                                        dataCount += qe.DataWidth;
                                    }
                                }
                            }
                        }
                        break;
                    case AnswerType.Integer:
                        long intInt = (long)questionValue;
                        RawDataConvert.PutValueToBinary(BinaryRecord, qe.DataLocation - 1, qe.DataWidth,
                            intInt);
                        break;
                    case AnswerType.Date:
                        long lngDate = long.MinValue;
                        if (questionValue is DateTime)
                        {
                            DateTime date = (DateTime)questionValue;
                            lngDate = DataConvertDT.DateTimeToYYYYMMDD(date);
                        }
                        else
                        {
                            if (questionValue is long)
                            {
                                long dateIn = (long)questionValue;
                                lngDate = dateIn;
                            }
                        }
                        if (lngDate != long.MinValue)
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, qe.DataLocation - 1, qe.DataWidth,
                                lngDate);
                        }
                        break;
                    case AnswerType.Time:
                        long lngTime = long.MinValue;
                        if (questionValue is DateTime)
                        {
                            DateTime date = (DateTime)questionValue;
                            lngTime = DataConvertDT.DateTimeToHHMMSS(date);
                        }
                        else
                        {
                            if (questionValue is long)
                            {
                                long timeIn = (long)questionValue;
                                lngTime = timeIn;
                            }
                        }
                        if (lngTime != long.MinValue)
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, qe.DataLocation - 1, qe.DataWidth,
                                lngTime);
                        }
                        break;
                    case AnswerType.Float:
                        double doubleFloat = (double)questionValue;
                        if (qe.DecimalPlaces > 0)
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, qe.DataLocation - 1, qe.DataWidth,
                                qe.DecimalPlaces, doubleFloat);
                        }
                        else
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, qe.DataLocation - 1, qe.DataWidth,
                                doubleFloat);
                        }
                        break;
                    case AnswerType.Character:
                        string stringOut = (string)questionValue;
                        // Same line-break replacement as the text writer, so the binary line also
                        // carries no LF from the value.
                        stringOut = stringOut.Replace("\r\n", ", ");
                        stringOut = stringOut.Replace('\n', ',');
                        RawDataConvert.PutStringToBinary(BinaryRecord, qe.DataLocation - 1, qe.DataWidth,
                            stringOut);
                        break;
                }
            }
            catch (Exception e)
            {
                rddOut.DataLogCurrent.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
        }
        /// <summary>
        /// Output the Variable into the binary row
        /// </summary>
        /// <param name="rddOut">passed along context</param>
        /// <param name="ve">Variable entry</param>
        /// <param name="variableValue">Data value destination</param>
        /// <param name="BinaryRecord">binary array for the raw record</param>
        private static void OutputRawVariable(RawDataDetails rddOut, VariableEntry ve, object variableValue, short[] BinaryRecord)
        {
            // Mirrors the text variable writer into the short array, with the same four answer
            // types and the same slot rules for Multi.
            try
            {
                switch (ve.AnswerType)
                {
                    case AnswerType.Single:
                        int intSingle = (int)variableValue;
                        if (ve.HasOnePlusResponses)
                        {
                            foreach (VariableResponse vr in ve.ResponseList.Cast<VariableResponse>())
                            {
                                if (vr.NeedsDataLocation &&
                                        vr.ResponseNumber == intSingle)
                                {
                                    RawDataConvert.PutValueToBinary(BinaryRecord, ve.DataLocation - 1, ve.DataWidth,
                                        intSingle);
                                }

                            }
                        }
                        break;
                    case AnswerType.Multi:
                        ResponseNumberValidCollection rnv = DataConvert.GetMultiFromData(
                            (string)variableValue);
                        //and all responses
                        if (ve.HasOnePlusResponses)
                        {
                            int dataCount = ve.DataLocation - 1;
                            int putCount = 0;
                            foreach (VariableResponse vr in ve.ResponseList.Cast<VariableResponse>())
                            {
                                if (vr.NeedsDataLocation)
                                {
                                    bool foundVal = false;
                                    foreach (ResponseNumberValid rnv1 in rnv)
                                    {
                                        if (vr.ResponseNumber == rnv1.Number)
                                        {
                                            if (putCount >= ve.DataRepeats)
                                            { break; }
                                            RawDataConvert.PutValueToBinary(BinaryRecord, dataCount,
                                                ve.DataWidth, rnv1.Number);
                                            putCount++;
                                            dataCount += ve.DataWidth;
                                            foundVal = true;
                                        }
                                    }
                                    // Example: responses 1, 2, 3, DataWidth 2, start index 10,
                                    // chosen {2}. With MultiFixedResponses, 2 lands at 12; without
                                    // it, 2 lands at 10.
                                    if (!foundVal && rddOut.Pdp.MultiFixedResponses)
                                    {
                                        dataCount += ve.DataWidth;
                                    }
                                }
                            }
                        }
                        break;
                    case AnswerType.Integer:
                        long intInt = (long)variableValue;
                        RawDataConvert.PutValueToBinary(BinaryRecord, ve.DataLocation - 1, ve.DataWidth,
                            intInt);
                        break;
                    case AnswerType.Float:
                        double doubleFloat = (double)variableValue;
                        if (ve.DecimalPlaces > 0)
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, ve.DataLocation - 1, ve.DataWidth,
                                ve.DecimalPlaces, doubleFloat);
                        }
                        else
                        {
                            RawDataConvert.PutValueToBinary(BinaryRecord, ve.DataLocation - 1, ve.DataWidth,
                                doubleFloat);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                rddOut.DataLogCurrent.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
        }
        /// <summary>
        /// Entry exposed method to get a row of raw data for a passed in data row union line
        /// </summary>
        /// <param name="rddOut">Output file, including Raw data details</param>
        /// <param name="datarow">Data union passed in</param>
        /// <param name="ColumnsInData">Parallel array to PDP with data table column numbers</param>
        /// <param name="strLineOut">string to pass back raw data record</param>
        /// <returns>always true; errors are written to the data log</returns>
        public static bool DataRowToManagedLine(RawDataDetails rddOut, System.Data.DataRow datarow,
            int[] ColumnsInData, out string strLineOut)
        {
            // Set before the try, so an exception leaves an empty line instead of a partial
            // record.
            strLineOut = "";
            try
            {
                StringBuilder sbRecord;
                // Uses the same field loop as the text serial path, but with no card split, no
                // trimming and no put. The caller gets the whole builder contents, identifiers
                // included.
                rddOut.MakeRawRecord(out sbRecord);
                //parse out raw data fields into the string builder in the proper order
                for (int Entryi = 0; Entryi < rddOut.Pdp.Entries.Count; Entryi++)
                {
                    int ColumnNumber = ColumnsInData[Entryi];
                    if (ColumnNumber < 0) { continue; }
                    Entry ent = rddOut.Pdp.Entries[Entryi];
                    switch (ent.EntryType)
                    {
                        case EntryTypes.Filter:
                            // Entries are cast directly here instead of with as, so an entry whose
                            // type does not match its EntryType throws and is logged.
                            if (!((FilterEntry)ent).StoreInData)
                            { break; }
                            OutputRawFilter(rddOut, (FilterEntry)ent, datarow[ColumnNumber], sbRecord);
                            break;
                        case EntryTypes.Question:
                            // Unlike the serial text path, a null question or variable cell gets
                            // no 0 fallback here; its field keeps what MakeRawRecord set.
                            if (datarow[ColumnNumber] == System.DBNull.Value)
                            { break; }
                            OutputRawQuestion(rddOut, (QuestionEntry)ent, datarow[ColumnNumber],
                                sbRecord);
                            break;
                        case EntryTypes.Variable:
                            if (((VariableEntry)ent).StoreInData)
                            {
                                if (datarow[ColumnNumber] != System.DBNull.Value)
                                {
                                    OutputRawVariable(rddOut, (VariableEntry)ent, datarow[ColumnNumber],
                                        sbRecord);
                                }
                            }
                            break;
                        default:
                            continue;
                    }
                }
                // The column 1 cell must hold a boxed long, or the record is abandoned and
                // strLineOut stays empty.
                rddOut.IdentifiersToRawRecord((long)datarow[1],
                    rddOut.Pdp, sbRecord);
                strLineOut = sbRecord.ToString();
            }
            catch (Exception e)
            {
                // This method does not set DataLogCurrent itself, so the caller must have set it
                // before any error can be logged.
                rddOut.DataLogCurrent.AddItem(DataLogItemTypes.ErrorRawWrite, null, null, e);
            }
            return true;
        }
    }
}
