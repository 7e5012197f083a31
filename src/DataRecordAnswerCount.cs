using System.Collections.Generic;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Used to count the number of responses.
    /// </summary>
    public class DataRecordAnswerCount
    {
        public string strEntryName;
        public long AnyValidValue;
        public int MaxValuesInMulti;
        public Dictionary<string, DataRecordAnswerText> TextValues;
        /// <summary>
        /// Each element holds a response count. The array is not created here, so its owner must
        /// allocate it.
        /// </summary>
        public long[] ResponseValues;
        public bool NotNeeded;
    }
}
