using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// A list of chosen entries (for example the entries selected or flagged in a view).
    /// </summary>
    public class EntryListInfoCollection : List<EntryListInfo>
    {
        /// <summary>
        /// Adds an entry with its position (from 1) in the entry list.
        /// </summary>
        public void AddKnownBase1(int lastKnownBase1, Entry entry)
        {
            Add(new EntryListInfo(lastKnownBase1, entry));
        }
    }
}
