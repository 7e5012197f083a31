namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// One entry of a list of chosen entries, with the position (from 1) where it was last known
    /// to be, which speeds up finding it again.
    /// </summary>
    public class EntryListInfo
    {
        /// <summary>
        /// The entry.
        /// </summary>
        public Entry EntryGet { get; set; }

        /// <summary>
        /// The entry's position in the entry list, from 1, when it was put in the list.
        /// </summary>
        public int LastKnownBase1 { get; set; }

        public EntryListInfo(int lastKnownBase1New, Entry entryNew)
        {
            LastKnownBase1 = lastKnownBase1New;
            EntryGet = entryNew;
        }
    }
}
