/*
 * Keys verbatim entries by serial number and EntryBase1, ordering by serial number first.
 */
using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Contains a serial number and interview number.
    /// </summary>
    public class VerbatimKey : IComparable
    {
        /// <summary>
        /// The Serial Number.
        /// </summary>
        public long SerialNumber;

        /// <summary>
        /// The Interview number
        /// </summary>
        public int EntryBase1;

        /// <summary>
        /// Constructor
        /// </summary>
        public VerbatimKey(long SerialNumberIn, int EntryBase1In)
        {
            this.SerialNumber = SerialNumberIn;
            this.EntryBase1 = EntryBase1In;
        }

        /// <summary>
        /// Because this is an explicit interface implementation, the comparison is reached only
        /// through IComparable. A null argument throws NullReferenceException, and any other type
        /// throws InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            VerbatimKey vkOther = (VerbatimKey)obj;

            if (this.SerialNumber > vkOther.SerialNumber)
            {
                return 1;
            }
            else if (this.SerialNumber < vkOther.SerialNumber)
            {
                return -1;
            }
            else if (this.EntryBase1 > vkOther.EntryBase1)
            {
                return 1;
            }
            else if (this.EntryBase1 < vkOther.EntryBase1)
            {
                return -1;
            }

            // Zero means the keys are equal, and a SortedList rejects such a key on Add as a
            // duplicate.
            return 0;
        }
    }
}
