/*
 * Converts boxed DataRow cell values to string, int, long, double, bool, DateTime or byte arrays,
 * with only DBNull.Value treated as empty, and packs times and dates into integers. Most
 * converters branch on the cell's exact runtime type: an unlisted type yields null in the string
 * forms and reaches a final cast that can throw in the numeric ones. The portable string forms
 * write DateTime as YYYYMMDD or HHMMSS integers, which YYYYMMDDToDateTime and HHMMSSToDateTime
 * read back; the other string forms use short date or long time text.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System;

    /// <summary>
    /// Get contents of cells from a DataTable DataRow item. 
    /// The value is returned, null if empty.
    /// </summary>
    public class GetCell
    {
        /// <summary>
        /// Same as GetStringFromDR except for DateTime, which becomes an integer: a year after
        /// EntryConstants.MinimumYear gives Year*10000+Month*100+Day, otherwise the time, so
        /// 14:05:09 gives 140509. short and int both go through Convert.ToInt32; any type not
        /// listed, such as decimal, returns null.
        /// </summary>
        public static string GetPortableStringFromDR(object cell)
        {
            if (cell == DBNull.Value) return null;
            Type cellType = cell.GetType();
            if (cellType == typeof(string))
            {
                return ((string)cell);
            }
            else if (cellType == typeof(short) || cellType == typeof(int))
            {
                return Convert.ToInt32(cell).ToString();
            }
            else if (cellType == typeof(long))
            {
                return ((long)cell).ToString();
            }
            else if (cellType == typeof(float) || cellType == typeof(double))
            {
                return Convert.ToDouble(cell).ToString();
            }
            else if (cellType == typeof(DateTime))
            {
                DateTime dt = (DateTime)cell;
                if (dt.Year > EntryConstants.MinimumYear)
                    return DateTimeToYYYYMMDD(dt).ToString();
                else
                    return DateTimeToHHMMSS(dt).ToString();
            }
            else if (cellType == typeof(bool))
            {
                if ((bool)cell) return "1"; return "0";
            }
            return null;
        }
        /// <summary>
        /// strFormat applies only to float and double, for example F2 gives two decimals in the
        /// current culture; every other type is written as in the one-argument form.
        /// </summary>
        public static string GetPortableStringFromDR(object cell, string strFormat)
        {
            if (cell == DBNull.Value) return null;
            Type cellType = cell.GetType();
            if (cellType == typeof(string))
            {
                return ((string)cell);
            }
            else if (cellType == typeof(short) || cellType == typeof(int))
            {
                return Convert.ToInt32(cell).ToString();
            }
            else if (cellType == typeof(long))
            {
                return ((long)cell).ToString();
            }
            else if (cellType == typeof(float) || cellType == typeof(double))
            {
                return Convert.ToDouble(cell).ToString(strFormat);
            }
            else if (cellType == typeof(DateTime))
            {
                DateTime dt = (DateTime)cell;
                if (dt.Year > EntryConstants.MinimumYear)
                    return DateTimeToYYYYMMDD(dt).ToString();
                else
                    return DateTimeToHHMMSS(dt).ToString();
            }
            else if (cellType == typeof(bool))
            {
                if ((bool)cell) return "1"; return "0";
            }
            return null;
        }

        /// <summary>
        /// Get the cells contents as a string. 
        /// This means it can go anywhere as type and the answer is a string version.
        /// </summary>
        /// <param name="cell">The cell contents.
        ///  DateTime is returned as .ToLongTimeString() if the year is not after EntryConstants.MinimumYear, otherwise as .ToShortDateString() 
        /// </param>
        /// <param name="CheckNewlines">do we need to check and correct newlines for outward strings to excel files</param>
        /// <returns>cell contents</returns>
        public static string GetStringFromDR(object cell, bool CheckNewlines)
        {
            string strValue = GetStringFromDR(cell);
            // Lone line feeds become CR LF only when the text holds no carriage return at all:
            // a\nb becomes a\r\nb, while a\r\nb\nc is left unchanged.
            if (strValue != null && CheckNewlines && strValue.IndexOf('\n') >= 0 && strValue.IndexOf('\r') < 0)
            {
                strValue = strValue.Replace("\n", "\r\n");
            }

            return strValue;
        }

        /// <summary>
        /// Get the cells contents as a string. 
        /// This means it can go anywhere as type and the answer is a string version.
        /// </summary>
        /// <param name="cell">The cell contents.
        ///  DateTime is returned as .ToLongTimeString() if the year is not after EntryConstants.MinimumYear, otherwise as .ToShortDateString() 
        /// </param>
        /// <returns>cell contents</returns>
        public static string GetStringFromDR(object cell)
        {
            if (cell == DBNull.Value) return null;
            var cellType = cell.GetType();
            if (cellType == typeof(string))
            {
                return ((string)cell);
            }
            else if (cellType == typeof(short) || cellType == typeof(int))
            {
                return Convert.ToInt32(cell).ToString();
            }
            else if (cellType == typeof(long))
            {
                return ((long)cell).ToString();
            }
            else if (cellType == typeof(float) || cellType == typeof(double))
            {
                // float is widened to double first, and both use the current culture's number
                // format.
                return Convert.ToDouble(cell).ToString();
            }
            else if (cellType == typeof(DateTime))
            {
                DateTime dt = (DateTime)cell;
                if (dt.Year > EntryConstants.MinimumYear)
                    return dt.ToShortDateString();
                else
                    return dt.ToLongTimeString();
            }
            else if (cellType == typeof(bool))
            {
                if ((bool)cell) return "1"; return "0";
            }

            return null;
        }
        public static string GetStringFromDR(object cell, string strFormat)
        {
            if (cell == DBNull.Value) return null;
            Type cellType = cell.GetType();
            if (cellType == typeof(string))
            {
                return ((string)cell);
            }
            else if (cellType == typeof(short) || cellType == typeof(int))
            {
                return Convert.ToInt32(cell).ToString();
            }
            else if (cellType == typeof(long))
            {
                return ((long)cell).ToString();
            }
            else if (cellType == typeof(float) || cellType == typeof(double))
            {
                return Convert.ToDouble(cell).ToString(strFormat);
            }
            else if (cellType == typeof(DateTime))
            {
                DateTime dt = (DateTime)cell;
                if (dt.Year > EntryConstants.MinimumYear)
                    return dt.ToShortDateString();
                else
                    return dt.ToLongTimeString();
            }
            else if (cellType == typeof(bool))
            {
                if ((bool)cell) return "1"; return "0";
            }
            return null;
        }

        /// <summary>
        /// Get a cell value in a datarow as a int
        /// </summary>
        /// <param name="cell"></param>
        /// <returns>int, if cell empty 0</returns>
        public static int GetIntFromDR(object cell)
        {
            // DBNull gives 0. A long or double outside the int range, NaN, or a string that does
            // not parse as int also give 0; a double is truncated toward zero, so 3.9 gives 3 and
            // -3.9 gives -3; bool gives 1 or 0. Any other type, such as a boxed short or float,
            // reaches the final unboxing cast and throws InvalidCastException.
            if (cell == DBNull.Value) return 0;
            var cellType = cell.GetType();
            if (cell.GetType()!= typeof(int))
            {
                if (cellType == typeof(long))
                {
                    if ((long)cell >= int.MinValue && (long)cell <= int.MaxValue)
                        return (int)(long)cell;
                    else
                        return 0;
                }
                else if (cell.GetType() == typeof(string))
                {
                    var cellString = (string)cell;
                    if (int.TryParse(cellString, out var intResult)&& intResult >= int.MinValue && intResult <= int.MaxValue)
                    {
                        return intResult;
                    }
                    else
                        return 0;
                }
                else if (cell.GetType() == typeof(double))
                {
                    double dblCell = (double)cell;
                    if (dblCell >= int.MinValue && dblCell <= int.MaxValue)
                        return (int)dblCell;
                    else
                        return 0;
                }
                else if (cell.GetType() == typeof(bool))
                {
                    if ((bool)cell) return 1;
                    return 0;
                }
            }
            return (int)cell;
        }
        public static long GetLongFromDR(object cell)
        {
            // int is widened, strings are parsed with 0 for text that is not a long, and a double
            // inside the long range is truncated toward zero while one beyond it, or NaN, gives 0.
            // Other types, bool included, reach the unboxing cast and throw InvalidCastException.
            if (cell == DBNull.Value) return 0;
            var cellType = cell.GetType();
            if (cell.GetType() != typeof(long))
            {
                if (cellType == typeof(int))
                {
                    return (int)cell;
                }
                else if (cell.GetType() == typeof(string))
                {
                    var cellString = (string)cell;
                    if (long.TryParse(cellString, out var lngResult) && lngResult >= long.MinValue && lngResult <= long.MaxValue)
                        return lngResult;
                    else
                        return 0;
                }
                else if (cell.GetType() == typeof(double))
                {
                    double dblCell = (double)cell;
                    // double.MinValue / double.MaxValue just do not work
                    if (dblCell >= -9.223372036854775808e+18 && dblCell <= 9.223372036854775807e+18)
                        return (long)dblCell;
                    else
                        return 0;
                }
            }
            return (long)cell;
        }
        public static double GetDoubleFromDR(object cell)
        {
            // long, int and float are widened to double; float keeps its binary error, so 0.1f
            // reads as about 0.100000001. Any other non-double type, such as decimal or a string,
            // throws on the final cast.
            if (cell == DBNull.Value) return 0F;
            var cellType = cell.GetType();
            if (cell.GetType() != typeof(double))
            {
                if (cellType == typeof(long))
                {
                    return (long)cell;
                }
                else if (cell.GetType() == typeof(int))
                {
                    return (int)cell;
                }
                else if (cellType == typeof(float))
                {
                    return (float)cell;
                }
            }
            return (double)cell;
        }
        public static bool GetBoolFromDR(object cell)
        {
            // DBNull reads as false; a non-bool cell throws on the cast.
            if (cell == DBNull.Value) return false;
            return (bool)cell; 
        }
        public static DateTime GetDateTimeFromDR(object cell)
        {
            // DBNull reads as the current local time, so an empty cell gives a different value on
            // each call.
            if (cell == DBNull.Value) return DateTime.Now;
            return (DateTime)cell;
        }
        public static byte[] GetBase64FromDR(object cell)
        {
            if (cell == DBNull.Value) return null;
            // The stored byte array is returned as is; no Base64 decoding happens here.
            return (byte[])cell; ;
        }

        public static int DateTimeToHHMMSS(DateTime dt)
        {
            // Example: 14:05:09 gives 14*10000+5*100+9 = 140509; the date part is dropped.
            return (dt.Hour * 10000) + (dt.Minute * 100) + dt.Second;
        }
        public static int DateTimeToYYYYMMDD(DateTime dt)
        {
            // Year*10000+Month*100+Day with the time part dropped; any four-digit year still fits
            // in an int.
            return (dt.Year * 10000) + (dt.Month * 100) + dt.Day;
        }
        public static bool HHMMSSToDateTime(long valueAsLong, out DateTime dt)
        {
            dt = DateTime.MinValue;
            try
            {
                // 140509 splits into hour 14, minute (140509-140000)/100 = 5 and second 9, placed
                // on 1 January of EntryConstants.MinimumYear.
                var hour = (int)(valueAsLong / 10000);
                var min = (int)((valueAsLong - (hour * 10000)) / 100);
                var sec = (int)(valueAsLong - (hour * 10000) - (min * 100));
                // A part out of range, such as hour 99 from 996100, makes the DateTime constructor
                // throw, so false is returned with dt left at DateTime.MinValue.
                dt = new DateTime(EntryConstants.MinimumYear, 1, 1, hour, min, sec);
                return true;
            }
            catch
            {
                return false;
            }
        }
        public static bool YYYYMMDDToDateTime(long valueAsLong, out DateTime dt)
        {
            dt = DateTime.MinValue;
            try
            {
                // Splits by the same arithmetic into year, month and day; an impossible date, such
                // as month 13 or day 0, fails the constructor and returns false with dt at
                // DateTime.MinValue.
                var year = (int)(valueAsLong / 10000);
                var month = (int)((valueAsLong - (year * 10000)) / 100);
                var day = (int)(valueAsLong - (year * 10000) - (month * 100));
                dt = new DateTime(year, month, day);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
