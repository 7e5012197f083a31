namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// A run of entries, by index, from FromWhich to ToWhich: either a block that is put in random
    /// order with the other blocks of its random group, or the entries between blocks, which keep
    /// their place.
    /// </summary>
    public class RandomEntryRange
    {
        /// <summary>
        /// Index of the first entry of the run.
        /// </summary>
        public int FromWhich { get; set; }

        /// <summary>
        /// Index of the last entry of the run; -1 while a random block has not met its end yet.
        /// </summary>
        public int ToWhich { get; set; }

        /// <summary>
        /// True for a random block, false for entries that keep their place.
        /// </summary>
        public bool IsRandom { get; set; }

        /// <summary>
        /// A random block starts with no end (ToWhich -1) until its RandomEnd is found.
        /// </summary>
        public RandomEntryRange(bool isRandomNew)
        {
            IsRandom = isRandomNew;
            FromWhich = 0;
            ToWhich = isRandomNew ? -1 : 0;
        }
    }
}
