using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Compares texts that may be null, for sorting.
    /// </summary>
    public static class StringSortNull
    {
        /// <summary>
        /// A null text sorts before any other; two nulls are equal; other texts compare in the
        /// current culture.
        /// </summary>
        public static int DoCompare(string strA, string strB)
        {
            if (strA == null || strB == null)
            {
                return (strA == null).CompareTo(strB == null) * -1;
            }

            return string.Compare(strA, strB, StringComparison.CurrentCulture);
        }
    }
}
