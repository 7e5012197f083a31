namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// The fixed columns at the start of every row of a record block's data table, before the
    /// entry columns: file number (0), serial (1), duplicate sequence (2), selected flag (3) and
    /// input number (4).
    /// </summary>
    public static class FixedColumns
    {
        /// <summary>
        /// Column of the serial number.
        /// </summary>
        public const int Serial = 1;

        /// <summary>
        /// How many fixed columns come before the entry columns.
        /// </summary>
        public const int Count = 5;
    }
}
