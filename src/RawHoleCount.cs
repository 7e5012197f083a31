/*
 * Holds a set of Int64 tallies, all starting at zero. The class has no methods, so code using it
 * reads and increments the public fields directly.
 */
using System;
using System.Runtime.CompilerServices;

//----------------------------------------------------------------------------
//----------------------------------------------------------------------------

namespace VeldaTro.Britenix.Portable.Library
{
    //----------------------------------------------------------------------------
    // A structure of all the raw hole counts
    public class RawHoleCount
    {
        /// <summary>
        /// Int64 lets each tally run past the Int32 limit of about 2.1 billion.
        /// </summary>
        public Int64 Blank = 0;
        public Int64 AnyContents = 0;

        public Int64 AnyLetter = 0;
        public Int64 AnyDigit = 0;
        public Int64 AnyOther = 0;

        public Int64 CodeV = 0;
        public Int64 CodeX = 0;

        public Int64 Code0 = 0;
        public Int64 Code1 = 0;
        public Int64 Code2 = 0;
        public Int64 Code3 = 0;
        public Int64 Code4 = 0;
        public Int64 Code5 = 0;
        public Int64 Code6 = 0;
        public Int64 Code7 = 0;
        public Int64 Code8 = 0;
        public Int64 Code9 = 0;

        public Int64 Multi = 0;

    } // end of RawHoleCount class
    //----------------------------------------------------------------------------


} // end of name space
//----------------------------------------------------------------------------
