namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The state of one data column of the record being interviewed: its current value and the
    /// result of the last check of it.
    /// </summary>
    public class InputEntryInfo
    {
        /// <summary>
        /// The current value.
        /// </summary>
        public InputEntryValue ievCurrent;

        /// <summary>
        /// The problem found when the value was last checked; None when there is none.
        /// </summary>
        public DataLogItemTypes dlit;

        /// <summary>
        /// Column state holding one value.
        /// </summary>
        /// <param name="indexRepeat">Which repeat of the entry's data; 0 for the first.</param>
        /// <param name="ies">Where the value came from.</param>
        /// <param name="objectValue">The value, or null for none.</param>
        public InputEntryInfo(int indexRepeat, InputEntryStatus ies, object objectValue = null)
        {
            ievCurrent = new InputEntryValue(indexRepeat, ies, objectValue);
            dlit = DataLogItemTypes.None;
        }

        /// <summary>
        /// Puts a new value in place of the current one. The check result is left for the caller
        /// to set.
        /// </summary>
        /// <param name="indexRepeat">Which repeat of the entry's data; 0 for the first.</param>
        /// <param name="ies">Where the new value came from.</param>
        /// <param name="objectValue">The new value, or null for none.</param>
        public void ReplaceQuestionValue(int indexRepeat, InputEntryStatus ies, object objectValue = null)
        {
            ievCurrent = new InputEntryValue(indexRepeat, ies, objectValue);
        }
    }
}
