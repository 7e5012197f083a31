namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The result of the last check of an entry that has been shown.
    /// </summary>
    public enum InputEntryShowingStatus
    {
        /// <summary>
        /// Not checked yet, or to be checked again.
        /// </summary>
        Unknown,
        /// <summary>
        /// Checked and accepted.
        /// </summary>
        OK,
        /// <summary>
        /// Checked and refused.
        /// </summary>
        Faulty,
    }
}
