/*
 * Copies one input record's current values into its data row and marks the row with per-column and
 * row-level errors. ColumnsInData maps each project entry index to a column of the row, and a
 * negative value means the entry has no column. The same column number also indexes the record's
 * IeiDataValues. Old errors are cleared and values are written between BeginEdit and EndEdit.
 * Multi answers are stored as space-separated strings through DataConvert.PutMultiToData, and
 * failures go to the supplied DataLog instead of being thrown.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System;

    public class InputToData
    {
        public InputToData()
        {
        }

        public static void InputRecordToInfoDataRow(ProjectDetailsPortable Pdp, int[] ColumnsInData, InputRecordInfo iri, DataLog dlLogConvert)
        {
            int num;
            try
            {
                // Earlier errors are cleared first so that they do not stay on the row after the
                // values have been corrected.
                iri.DrSource.ClearErrors();
                iri.DrSource.BeginEdit();
                InputEntryValue iev = null;
                // ColumnsInData must be at least as long as Pdp.Entries. A shorter array throws
                // here, the outer catch logs it, and the remaining steps, including EndEdit, are
                // skipped.
                for (int i = 0; i < Pdp.Entries.Count; i++)
                {
                    int item = ColumnsInData[i];
                    // Entries with no column in this row are skipped entirely, including the error
                    // check below.
                    if (ColumnsInData[i] >= 0)
                    {
                        Entry entry = Pdp.Entries[i];
                        try
                        {
                            switch (entry.EntryType)
                            {
                                case EntryTypes.Filter:
                                    {
                                        // Filter values are written as they are, without the
                                        // null-to-DBNull step used for questions and variables.
                                        iri.DrSource[ColumnsInData[i]] = iri.IeiDataValues[ColumnsInData[i]].ievCurrent.ObjectValue;
                                        break;
                                    }
                                case EntryTypes.Question:
                                    {
                                        num = ColumnsInData[i];
                                        iev = iri.IeiDataValues[num].ievCurrent;
                                        if (iev.ObjectValue != null)
                                        {
                                            // Single answers and the plain value types are stored
                                            // as they are. Multi answers are held as int arrays
                                            // during input and are turned into text here, so {1,
                                            // 3} becomes "1 3". Any other answer type leaves the
                                            // column unchanged.
                                            switch (entry.AnswerType)
                                            {
                                                case AnswerType.Single:
                                                    {
                                                        iri.DrSource[num] = iev.ObjectValue;
                                                        break;
                                                    }
                                                case AnswerType.Multi:
                                                    {
                                                        iri.DrSource[num] = DataConvert.PutMultiToData((int[])iev.ObjectValue);
                                                        break;
                                                    }
                                                case AnswerType.Integer:
                                                case AnswerType.Float:
                                                case AnswerType.Character:
                                                case AnswerType.Date:
                                                case AnswerType.Time:
                                                case AnswerType.Verbatim:
                                                    {
                                                        iri.DrSource[num] = iev.ObjectValue;
                                                        break;
                                                    }
                                            }
                                        }
                                        else
                                        {
                                            // A missing answer is stored as DBNull.Value, the
                                            // System.Data marker for a null column value.
                                            iri.DrSource[num] = DBNull.Value;
                                        }
                                        break;
                                    }
                                case EntryTypes.Variable:
                                    {
                                        // Variables follow exactly the same rules as questions.
                                        num = ColumnsInData[i];
                                        iev = iri.IeiDataValues[num].ievCurrent;
                                        if (iev.ObjectValue != null)
                                        {
                                            switch (entry.AnswerType)
                                            {
                                                case AnswerType.Single:
                                                    {
                                                        iri.DrSource[num] = iev.ObjectValue;
                                                        break;
                                                    }
                                                case AnswerType.Multi:
                                                    {
                                                        iri.DrSource[num] = DataConvert.PutMultiToData((int[])iev.ObjectValue);
                                                        break;
                                                    }
                                                case AnswerType.Integer:
                                                case AnswerType.Float:
                                                case AnswerType.Character:
                                                case AnswerType.Date:
                                                case AnswerType.Time:
                                                case AnswerType.Verbatim:
                                                    {
                                                        iri.DrSource[num] = iev.ObjectValue;
                                                        break;
                                                    }
                                            }
                                        }
                                        else
                                        {
                                            iri.DrSource[num] = DBNull.Value;
                                        }
                                        break;
                                    }
                            }
                            // Runs for every mapped entry, whatever its type, and item equals the
                            // column number used on the next lines. A logged item type other than
                            // None becomes the column's error text through
                            // DataLogItem.GetRealError.
                            if (iri.IeiDataValues[item].dlit != DataLogItemTypes.None)
                            {
                                num = ColumnsInData[i];
                                iri.DrSource.SetColumnError(num, DataLogItem.GetRealError(iri.IeiDataValues[num].dlit));
                            }
                        }
                        catch (Exception exception)
                        {
                            // Per-entry failures, such as a value whose runtime type does not
                            // match a cast, are logged with that entry, and the loop goes on to
                            // the next entry.
                            dlLogConvert.AddItem(DataLogItemTypes.ErrorRawException, (RawSerialDetail)null, entry, "InputRecordToInfoDataRow", exception);
                        }
                    }
                }
                iri.DrSource.EndEdit();
                // Any column error also puts the faulty-row text on the row as a whole.
                if (iri.DrSource.HasErrors)
                {
                    iri.DrSource.RowError = AllTexts.ERR_Data_RowFaulty;
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-entry try, such as in ClearErrors, BeginEdit or
                // EndEdit, are logged with no entry.
                dlLogConvert.AddItem(DataLogItemTypes.ErrorRawException, (RawSerialDetail)null, (Entry)null, "InputRecordToInfoDataRow", ex);
            }
        }
    }
}
