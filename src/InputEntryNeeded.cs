namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// What drawing an entry means for the rest of the screen.
    /// </summary>
    public enum InputEntryNeeded
    {
        /// <summary>
        /// The entry was drawn and drawing may go on.
        /// </summary>
        Normal,
        /// <summary>
        /// Nothing was drawn for this entry.
        /// </summary>
        DoNotShow,
        /// <summary>
        /// The screen ends after this entry.
        /// </summary>
        StopDrawingHere,
    }
}
