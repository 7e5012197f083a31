using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// A number with a count beside it, sorted by the number: for example a 1-based column and
    /// the width of the span that starts there.
    /// </summary>
    public class ListLongCount : IComparable<ListLongCount>
    {
        public ListLongCount(long IdentifierNew, long CountNew)
        {
            Identifier = IdentifierNew;
            Count = CountNew;
        }

        /// <summary>
        /// The number the item is known and sorted by.
        /// </summary>
        public long Identifier { get; set; }

        /// <summary>
        /// The count that goes with the identifier.
        /// </summary>
        public long Count { get; set; }

        public int CompareTo(ListLongCount other)
        {
            if (other == null)
            {
                return 1;
            }
            return Identifier.CompareTo(other.Identifier);
        }
    }
}
