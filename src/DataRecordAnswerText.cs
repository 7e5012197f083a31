/*
 * Holds one text answer with its count and orders answers so that a sort puts the highest count
 * first.
 */
using System;

namespace VeldaTro.Britenix.Portable.Library
{
    public class DataRecordAnswerText : IComparable<DataRecordAnswerText>
    {
        public string StrFirst;

        public long Count;

        /// <summary>
        /// When counts tie, a case-insensitive text comparison decides, so entries with count 5 "b"
        /// and count 5 "A" sort as "A" then "b".
        /// </summary>
        public int CompareTo(DataRecordAnswerText dratOther)
        {
            // We want highest count first
            if (this.Count < dratOther.Count)
            {
                return 1;
            }
            else if (this.Count > dratOther.Count)
            {
                return -1;
            }

            // Then we want alphabetical order
            return string.Compare(this.StrFirst, dratOther.StrFirst, true);
        }
    }
}
