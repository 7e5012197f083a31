namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Why an interview ended; stored as its integer value in the ZZZEND entry.
    /// </summary>
    public enum InputWhyZZZEND
    {
        /// <summary>
        /// Not ended, or no reason known.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Every question was reached, or a response closed the interview.
        /// </summary>
        Finished = 1,
        /// <summary>
        /// A response made the respondent ineligible.
        /// </summary>
        Ineligible = 2,
        /// <summary>
        /// The quota for the respondent was already full.
        /// </summary>
        OutOfQuota = 3,
        /// <summary>
        /// The interviewer aborted the interview.
        /// </summary>
        Aborted = 4,
    }
}
