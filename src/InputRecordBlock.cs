using System;
using System.Data;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The checks of a record while it is interviewed. The record's state is held as input values
    /// (InputRecordInfo), while the checks, filters, variables and carry-forward texts of
    /// DataRecordBlock work on a data row: before each check the values are put into a row of this
    /// block's own table (never added to it), the data row check is run, and what it changes is
    /// taken back into the record.
    /// </summary>
    public class InputRecordBlock : DataRecordBlock
    {
        /// <summary>
        /// The row the record's values are put into for checking.
        /// </summary>
        private DataRow drCheck;

        /// <summary>
        /// The options of the interview screen.
        /// </summary>
        public InputWindowOptions Iwo { get; set; }

        /// <summary>
        /// Record block for interviewing a project. The data table is laid out straight away, so
        /// ColumnsInData is ready to use.
        /// </summary>
        /// <param name="pdpIn">The project being interviewed.</param>
        /// <param name="dlLogIn">The log for problems found outside a record's checks.</param>
        /// <param name="iwoIn">The options of the interview screen.</param>
        public InputRecordBlock(ProjectDetailsPortable pdpIn, DataLog dlLogIn, InputWindowOptions iwoIn)
            : base(pdpIn)
        {
            dlLog = dlLogIn;
            Iwo = iwoIn;
            MakeDataSet();
        }

        /// <summary>
        /// Checks the whole record, as the data checks do a data row: filters and variables are
        /// worked out again and questions are checked, any problem going to the log given. Values
        /// the checks change are taken back into the record: filters and variables as Calculated,
        /// a question's added reject response as RejectAdded and a question emptied because it is
        /// filtered as Skipped.
        /// </summary>
        /// <param name="sequence">Duplicate sequence of the record's serial; 0 for the first.</param>
        /// <param name="iri">The record.</param>
        /// <param name="decIn">The checks to make.</param>
        /// <param name="dlLogCheck">The log for any problem found.</param>
        public void InputCheckSerial(int sequence, InputRecordInfo iri, DataEditChecks decIn, DataLog dlLogCheck)
        {
            if (iri == null || iri.IeiDataValues == null)
            {
                return;
            }

            DataLog dlLogBlock = dlLog;
            try
            {
                dlLog = dlLogCheck;
                DataRow dr = FillCheckRow(iri);
                object[] valuesBefore = dr.ItemArray;

                DataRecordQuestionCheck drqc = new DataRecordQuestionCheck(decIn, null,
                    new RawSerialDetail(InputRecordCheck.SerialOf(iri), sequence), dr, dlLogCheck);
                CheckSerialRaw(drqc);

                for (int iEntry = 0; iEntry < EntryCollection.Count; iEntry++)
                {
                    int dataColumn = ColumnsInData[iEntry];
                    // The fixed columns are never changed by the checks.
                    if (dataColumn < FixedColumns.Count || dataColumn >= iri.IeiDataValues.Length)
                    {
                        continue;
                    }
                    if (Equals(dr[dataColumn], valuesBefore[dataColumn]))
                    {
                        continue;
                    }

                    Entry entry = EntryCollection[iEntry];
                    object objValue = FromDataValue(dr[dataColumn], entry);
                    InputEntryInfo iei = iri.IeiDataValues[dataColumn];

                    InputEntryStatus ies = InputEntryStatus.Calculated;
                    if (entry.EntryType == EntryTypes.Question)
                    {
                        if (objValue == null)
                        {
                            ies = InputEntryStatus.Skipped;
                        }
                        else if (IsRejectResponse(entry, dr[dataColumn]))
                        {
                            ies = InputEntryStatus.RejectAdded;
                        }
                        else if (iei != null && iei.ievCurrent != null)
                        {
                            ies = iei.ievCurrent.Ies;
                        }
                    }

                    if (iei == null)
                    {
                        iri.IeiDataValues[dataColumn] = new InputEntryInfo(0, ies, objValue);
                    }
                    else
                    {
                        int indexRepeat = iei.ievCurrent != null ? iei.ievCurrent.IndexRepeat : 0;
                        iei.ReplaceQuestionValue(indexRepeat, ies, objValue);
                    }
                    iri.HasBeenUpdated = true;
                }
            }
            finally
            {
                dlLog = dlLogBlock;
            }
        }

        /// <summary>
        /// Checks a value given for the question of the check context against the record: its
        /// valid range or responses, its filters and the checks in irc.dec. Any problem goes to
        /// irc.dlLog. When the check adds the question's reject response to an empty answer, the
        /// value given becomes that response, as RejectAdded. The record itself is not changed.
        /// </summary>
        /// <param name="irc">The check context of the question.</param>
        /// <param name="iev">The value given.</param>
        /// <returns>The last problem found; None when the value is accepted.</returns>
        public DataLogItemTypes CheckQuestionInput(InputRecordCheck irc, InputEntryValue iev)
        {
            DataLogItemTypes dlitThis = DataLogItemTypes.None;
            Entry entry = irc.irct != null ? irc.irct.entry : null;
            if (entry == null || entry.EntryType != EntryTypes.Question || iev == null)
            {
                return dlitThis;
            }

            int indexBase1 = PdpForData.EntryFindEntryBase1(entry.Name);
            if (indexBase1 <= 0)
            {
                return dlitThis;
            }
            int dataColumn = ColumnsInData[indexBase1 - 1];

            DataLog dlLogBlock = dlLog;
            try
            {
                PrepareCheck(irc);
                dlLog = irc.dlLog;

                object objQuestionData = DBNull.Value;
                if (dataColumn >= 0)
                {
                    // Read back from the row, so the value has the column's type.
                    irc.DataRow[dataColumn] = ToDataValue(iev.ObjectValue);
                    objQuestionData = irc.DataRow[dataColumn];
                }
                object objGiven = objQuestionData;

                CloseOrIneligible = false;
                CheckQuestion(irc, ref objQuestionData, ref dlitThis);

                if (dlitThis == DataLogItemTypes.None && !Equals(objQuestionData, objGiven))
                {
                    iev.ObjectValue = FromDataValue(objQuestionData, entry);
                    if (iev.ObjectValue != null && IsRejectResponse(entry, objQuestionData))
                    {
                        iev.Ies = InputEntryStatus.RejectAdded;
                    }
                }
            }
            finally
            {
                dlLog = dlLogBlock;
            }
            return dlitThis;
        }

        /// <summary>
        /// Whether the entry of the check context is filtered off in the record, so it is not to
        /// be asked.
        /// </summary>
        /// <param name="irc">The check context of the entry.</param>
        /// <returns>True when filtered off.</returns>
        public bool IsFiltered(InputRecordCheck irc)
        {
            if (irc.irct == null || irc.irct.entry == null)
            {
                return false;
            }

            DataLogItemTypes dlitThis = DataLogItemTypes.None;
            DataLog dlLogBlock = dlLog;
            try
            {
                PrepareCheck(irc);
                dlLog = irc.dlLog;
                return IsFiltered(irc, ref dlitThis);
            }
            finally
            {
                dlLog = dlLogBlock;
            }
        }

        /// <summary>
        /// Checks whether a response of the question of the check context may be given in the
        /// record, for instance under the Clean check whether its filters let it through.
        /// </summary>
        /// <param name="irc">The check context of the question.</param>
        /// <param name="ResponseNumber">The number of the response.</param>
        /// <returns>Valid when the response may be given.</returns>
        public ResponseValids CheckResponse(InputRecordCheck irc, int ResponseNumber)
        {
            DataLogItemTypes dlitThis = DataLogItemTypes.None;
            DataLog dlLogBlock = dlLog;
            try
            {
                PrepareCheck(irc);
                dlLog = irc.dlLog;
                return CheckResponse(irc, ResponseNumber, ref dlitThis);
            }
            finally
            {
                dlLog = dlLogBlock;
            }
        }

        /// <summary>
        /// Fills any [name] in a text with the record's answer to that earlier entry; a name that
        /// is not an earlier entry stays as written.
        /// </summary>
        /// <param name="iri">The record.</param>
        /// <param name="indexEntryBase1">The entry the text belongs to; only entries before it are
        /// filled in.</param>
        /// <param name="strOld">The text.</param>
        /// <returns>The text with the answers in.</returns>
        public string CarryForwardText(InputRecordInfo iri, int indexEntryBase1, string strOld)
        {
            if (string.IsNullOrEmpty(strOld) || iri == null || iri.IeiDataValues == null)
            {
                return strOld;
            }
            return CarryForwardText(FillCheckRow(iri), indexEntryBase1, strOld, true);
        }

        /// <summary>
        /// Puts the record's values into the check row and the entry into the check context.
        /// </summary>
        private void PrepareCheck(InputRecordCheck irc)
        {
            irc.Entry = irc.irct != null ? irc.irct.entry : null;
            irc.DataRow = FillCheckRow(irc.iri);
        }

        /// <summary>
        /// Puts the record's values into the check row, one per data column.
        /// </summary>
        private DataRow FillCheckRow(InputRecordInfo iri)
        {
            if (drCheck == null)
            {
                drCheck = DataTable.NewRow();
            }
            drCheck.ClearErrors();
            for (int col = 0; col < DataTable.Columns.Count; col++)
            {
                object objValue = null;
                if (iri != null && iri.IeiDataValues != null && col < iri.IeiDataValues.Length)
                {
                    InputEntryInfo iei = iri.IeiDataValues[col];
                    if (iei != null && iei.ievCurrent != null)
                    {
                        objValue = iei.ievCurrent.ObjectValue;
                    }
                }
                drCheck[col] = ToDataValue(objValue);
            }
            return drCheck;
        }

        /// <summary>
        /// An input value as it is held in a data row: DBNull for none, and a Multi answer as its
        /// numbers separated by spaces.
        /// </summary>
        private static object ToDataValue(object objValue)
        {
            if (objValue == null)
            {
                return DBNull.Value;
            }
            if (objValue is int[] responses)
            {
                if (responses.Length == 0)
                {
                    return DBNull.Value;
                }
                return DataConvert.PutMultiToData(responses);
            }
            return objValue;
        }

        /// <summary>
        /// A data row value as it is held for input: null for none, and a Multi answer as an array
        /// of response numbers.
        /// </summary>
        private static object FromDataValue(object objData, Entry entry)
        {
            if (objData == null || objData == DBNull.Value)
            {
                return null;
            }
            if (entry.AnswerType == AnswerType.Multi && entry.EntryType != EntryTypes.Filter)
            {
                int[] responses = DataConvert.GetMultiIntFromDataQuick((string)objData);
                if (responses.Length == 0)
                {
                    return null;
                }
                return responses;
            }
            return objData;
        }

        /// <summary>
        /// Whether a data row value of a question is its reject response alone.
        /// </summary>
        private static bool IsRejectResponse(Entry entry, object objData)
        {
            QuestionEntry qe = entry as QuestionEntry;
            if (qe == null || !qe.HasOnePlusResponses || qe.RejectResponseBase1 <= 0 || objData == DBNull.Value)
            {
                return false;
            }
            int resp = qe.ResponseList[qe.RejectResponseBase1 - 1].ResponseNumber;
            if (qe.AnswerType == AnswerType.Single)
            {
                return objData is int single && single == resp;
            }
            if (qe.AnswerType == AnswerType.Multi)
            {
                return objData is string multi && string.Compare(multi, resp.ToString()) == 0;
            }
            return false;
        }
    }
}
