using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Used to convert .NET date/time values to data items.
    /// </summary>
    public class DataConvertDT
    {
        /// <summary>
        /// Convert a DateTime to an HHMMSS value for the data
        /// </summary>
        /// <param name="dt">The DateTime to convert</param>
        /// <returns>The value</returns>
        public static int DateTimeToHHMMSS(DateTime dt)
        {
            // Example: 14:05:09 gives 14*10000 + 5*100 + 9 = 140509.
            int intValue = dt.Hour * 10000 + dt.Minute * 100 + dt.Second;

            return intValue;
        }

        /// <summary>
        /// Convert a DateTime to a YYYYMMDD value for the data
        /// </summary>
        /// <param name="dt">The DateTime to convert</param>
        /// <returns>The value</returns>
        public static int DateTimeToYYYYMMDD(DateTime dt)
        {
            // Year*10000 + month*100 + day, so the digits read as year, then two for month, then
            // two for day.
            int intValue = dt.Year * 10000 + dt.Month * 100 + dt.Day;

            return intValue;
        }

        /// <summary>
        /// Convert a long value for HHMMSS to a .NET DateTime
        /// </summary>
        /// <param name="valueAsLong">[in] value to convert</param>
        /// <param name="dt">[out] The converted date</param>
        /// <returns>True if ok, false if failed (shouldn't)</returns>
        public static bool HHMMSSToDateTime(long valueAsLong, out DateTime dt)
        {
            dt = DateTime.MinValue;

            try
            {
                // Splits by place value, so 140509 gives HH 14, MM 5, SS 9.
                int HH = (int)(valueAsLong / 10000);
                int MM = (int)((valueAsLong - HH * 10000) / 100);
                int SS = (int)(valueAsLong - HH * 10000 - MM * 100);

                // Only the time part carries meaning; the date is fixed at 1 January of
                // EntryConstants.MinimumYear.
                dt = new DateTime(EntryConstants.MinimumYear, 1, 1, HH, MM, SS);

                // Out-of-range parts, such as 250000 or 126000, make the DateTime constructor
                // throw, and the method then returns false with dt left at MinValue.
                return true;
            }
            catch
            {
            }

            return false;
        }

        /// <summary>
        /// Convert a long value for YYYYMMDD to a .NET DateTime
        /// </summary>
        /// <param name="valueAsLong">[in] value to convert</param>
        /// <param name="dt">[out] The converted date</param>
        /// <returns>True if ok, false if failed (shouldn't)</returns>
        public static bool YYYYMMDDToDateTime(long valueAsLong, out DateTime dt)
        {
            dt = DateTime.MinValue;

            try
            {
                int YYYY = (int)(valueAsLong / 10000);
                int MM = (int)((valueAsLong - YYYY * 10000) / 100);
                int DD = (int)(valueAsLong - YYYY * 10000 - MM * 100);

                // A value whose month or day is zero or out of range, 0 included, throws here and
                // the method returns false.
                dt = new DateTime(YYYY, MM, DD);

                return true;
            }
            catch
            {
            }

            return false;
        }
    }
}
