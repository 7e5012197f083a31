namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// One item of the interview's list of filters, questions and variables, in the order they
    /// are asked.
    /// </summary>
    public class InputWindowEntryInfo
    {
        /// <summary>
        /// Index of the entry in the project's entries.
        /// </summary>
        public int IndexEntry { get; set; }

        /// <summary>
        /// Whether the entry may be shown at all.
        /// </summary>
        public bool ShowEntry { get; set; }

        /// <summary>
        /// Whether the entry opens a screen, so that moving back stops at it.
        /// </summary>
        public bool FirstOnScreen { get; set; }

        /// <summary>
        /// Whether the entry shows a picture or video.
        /// </summary>
        public bool NeedsImage { get; set; }

        /// <summary>
        /// The result of the last check of the entry on screen.
        /// </summary>
        public InputEntryShowingStatus Iess { get; set; } = InputEntryShowingStatus.Unknown;

        /// <summary>
        /// List item for an entry.
        /// </summary>
        /// <param name="indexEntry">Index of the entry in the project's entries.</param>
        /// <param name="showEntry">Whether the entry may be shown.</param>
        public InputWindowEntryInfo(int indexEntry, bool showEntry)
        {
            IndexEntry = indexEntry;
            ShowEntry = showEntry;
        }
    }
}
