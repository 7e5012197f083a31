namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// One value of an entry in the record being interviewed, with where it came from. Values are
    /// held as they are used on screen: a Single answer as int, a Multi answer as int[], an Integer
    /// as long, a Float as double, a Date or Time as DateTime, text as string and a filter as bool;
    /// null when there is no value.
    /// </summary>
    public class InputEntryValue
    {
        /// <summary>
        /// Which repeat of the entry's data the value is for; 0 for the first.
        /// </summary>
        public int IndexRepeat { get; set; }

        /// <summary>
        /// Where the value came from.
        /// </summary>
        public InputEntryStatus Ies { get; set; }

        /// <summary>
        /// The value itself, or null for none.
        /// </summary>
        public object ObjectValue { get; set; }

        /// <summary>
        /// A value with its status.
        /// </summary>
        /// <param name="indexRepeat">Which repeat of the entry's data; 0 for the first.</param>
        /// <param name="ies">Where the value came from.</param>
        /// <param name="objectValue">The value, or null for none.</param>
        public InputEntryValue(int indexRepeat, InputEntryStatus ies, object objectValue = null)
        {
            IndexRepeat = indexRepeat;
            Ies = ies;
            ObjectValue = objectValue;
        }

        /// <summary>
        /// A copy that can be changed without changing this value; a Multi answer's array is
        /// copied too.
        /// </summary>
        public InputEntryValue Clone()
        {
            object objCopy = ObjectValue;
            if (ObjectValue is int[] responses)
            {
                objCopy = responses.Clone();
            }
            return new InputEntryValue(IndexRepeat, Ies, objCopy);
        }
    }
}
