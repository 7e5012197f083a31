using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// One entry on the interview screen: what is shown for it, its value before and after the
    /// interviewer worked on it, and the checks of the new value.
    /// </summary>
    public class InputWindowEntry
    {
        /// <summary>
        /// The options of the interview screen.
        /// </summary>
        public InputWindowOptions Iwo { get; set; }

        /// <summary>
        /// The record block that checks the answers.
        /// </summary>
        public InputRecordBlock Irb { get; set; }

        /// <summary>
        /// The check context of this entry in the record.
        /// </summary>
        public InputRecordCheck Irc { get; set; }

        /// <summary>
        /// What the record is opened for.
        /// </summary>
        public InputModeInUse Imiu { get; set; }

        /// <summary>
        /// The entry shown.
        /// </summary>
        public Entry Entry { get; set; }

        /// <summary>
        /// The entry as a question or variable; null for a filter.
        /// </summary>
        public QueVarEntry Qve { get; set; }

        /// <summary>
        /// Index of the entry in the project's entries.
        /// </summary>
        public int IndexEntry { get; set; }

        /// <summary>
        /// Position of the entry in the interview's random list.
        /// </summary>
        public int IndexRandomEntry { get; set; }

        /// <summary>
        /// Position of the entry on the screen, from 0 at the top.
        /// </summary>
        public int PositionOnScreen { get; set; }

        /// <summary>
        /// Height left on the screen when the entry was placed.
        /// </summary>
        public int HeightAvailable { get; set; }

        /// <summary>
        /// Height the entry takes on the screen, once laid out.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// The question text shown, with any carry-forward filled in.
        /// </summary>
        public string StrQuestion { get; set; }

        /// <summary>
        /// The instruction shown, with any carry-forward filled in.
        /// </summary>
        public string StrInstruct { get; set; }

        /// <summary>
        /// The value when the entry was drawn.
        /// </summary>
        public InputEntryValue IevOld { get; set; } = new InputEntryValue(0, InputEntryStatus.Unknown);

        /// <summary>
        /// The value the interviewer has given; Unknown status until there is one.
        /// </summary>
        public InputEntryValue IevNew { get; set; } = new InputEntryValue(0, InputEntryStatus.Unknown);

        /// <summary>
        /// The problem found in the new value; None when there is none.
        /// </summary>
        public DataLogItemTypes Dlit { get; set; } = DataLogItemTypes.None;

        /// <summary>
        /// Numbers of the responses now selected.
        /// </summary>
        public List<int> SelectedResps { get; set; } = new List<int>();

        /// <summary>
        /// The responses offered, in the order shown.
        /// </summary>
        public ResponseCollection RcToShow { get; set; }

        /// <summary>
        /// The view (fragment) showing the entry.
        /// </summary>
        public object Uc { get; set; }

        /// <summary>
        /// Checks the new value of a question against the record: its valid range or responses,
        /// its filters, and that it is not left empty unless blanks are allowed. Dlit is set to the
        /// problem found, or None; when the check adds the question's reject response to an empty
        /// answer, the new value becomes that response. Filters and variables are not checked here.
        /// </summary>
        /// <param name="iwc">When the check is made; the same checks apply each time.</param>
        public void CheckNewValue(InputWhenChecking iwc)
        {
            Dlit = DataLogItemTypes.None;
            if (Entry == null || Entry.EntryType != EntryTypes.Question || Irb == null || Irc == null || IevNew == null)
            {
                return;
            }

            // Each check starts with an empty log, so an earlier refusal does not stay behind.
            Irc.dlLog.RestartDataLog();
            DataEditChecks decSaved = Irc.dec;
            Irc.dec |= DataEditChecks.Empty;
            try
            {
                Dlit = Irb.CheckQuestionInput(Irc, IevNew);
            }
            finally
            {
                Irc.dec = decSaved;
            }
        }

        /// <summary>
        /// The text of the problem found in the new value; empty when there is none.
        /// </summary>
        public string GetItemTypeText()
        {
            if (Dlit == DataLogItemTypes.None)
            {
                return "";
            }
            return DataLogItem.GetRealError(Dlit);
        }
    }
}
