namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Where the value of an entry in the record being interviewed came from.
    /// </summary>
    public enum InputEntryStatus
    {
        /// <summary>
        /// Not yet known.
        /// </summary>
        Unknown,
        /// <summary>
        /// Not touched in this record.
        /// </summary>
        Untouched,
        /// <summary>
        /// Read from existing data.
        /// </summary>
        Existing,
        /// <summary>
        /// Read from existing data, where it was empty.
        /// </summary>
        ExistingEmpty,
        /// <summary>
        /// Existing answer that may not be changed.
        /// </summary>
        AnswerLock,
        /// <summary>
        /// Worked out from other entries (filters and variables).
        /// </summary>
        Calculated,
        /// <summary>
        /// Set from another entry before it was shown.
        /// </summary>
        Preset,
        /// <summary>
        /// Set automatically by a ZZZ entry.
        /// </summary>
        SetAsZZZ,
        /// <summary>
        /// The reject response was added by the checks.
        /// </summary>
        RejectAdded,
        /// <summary>
        /// Passed over because the entry is filtered.
        /// </summary>
        Skipped,
        /// <summary>
        /// Typed or chosen by the interviewer.
        /// </summary>
        ManualValue,
        /// <summary>
        /// Typed by the interviewer but not usable.
        /// </summary>
        ManualFaulty,
        /// <summary>
        /// The interviewer gave "don't know".
        /// </summary>
        ManualDontKnow,
        /// <summary>
        /// The interviewer left it empty.
        /// </summary>
        ManualEmpty,
        /// <summary>
        /// The respondent refused.
        /// </summary>
        ManualRefused,
    }
}
