/*
 * Holds verbatim details sorted by VerbatimKey, that is, by serial number and then EntryBase1.
 */
using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    public class VerbatimDetailsCollection : SortedList<VerbatimKey, VerbatimDetails>
    {
        public VerbatimDetailsCollection()
        {
            ;
        }
    }
}
