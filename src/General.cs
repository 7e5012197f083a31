using System;
using System.Text.RegularExpressions;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// General helpers of the definition model: serial names, names as written to a QDF, the
    /// largest numbers a data width holds, and the types the project's XML holds.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// The classes that XmlSerializer must know besides ProjectDetailsPortable: the kinds of
        /// entry its entry list holds and the kinds of response their response lists hold.
        /// </summary>
        public static Type[] GetExtraTypes()
        {
            return new Type[]
            {
                typeof(QuestionEntry),
                typeof(VariableEntry),
                typeof(FilterEntry),
                typeof(ProgramEntry),
                typeof(QuestionResponse),
                typeof(VariableResponse)
            };
        }

        /// <summary>
        /// True when the name is the serial number's, the current or the old name, in any case.
        /// </summary>
        public static bool IsSerialName(string strName)
        {
            if (strName == null)
            {
                return false;
            }

            return string.Compare(strName, EntryConstants.SerialName, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare(strName, EntryConstants.SerialNameOld, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// The name as written in a definition of a QDF: the serial under its current name, a plain
        /// name (letters, digits and underscores, not starting with a digit) as it is, and any
        /// other name in square brackets, so that it reads back as one name.
        /// </summary>
        public static string NameForQDF(string strName)
        {
            if (string.IsNullOrEmpty(strName))
            {
                return strName;
            }

            if (IsSerialName(strName))
            {
                return EntryConstants.SerialName;
            }

            if (Regex.IsMatch(strName, @"^[\p{L}_][\p{L}\p{N}_]*$"))
            {
                return strName;
            }

            return "[" + strName + "]";
        }

        /// <summary>
        /// The largest whole number that a data field of this many digits holds: 9 for 1, 999
        /// for 3.
        /// </summary>
        public static long MaxIntegerInData(int iWidth)
        {
            return GetMaxLong(iWidth);
        }

        /// <summary>
        /// The largest number of this many digits: 0 for 0 digits, 99 for 2. From 19 digits on it
        /// is long.MaxValue.
        /// </summary>
        public static long GetMaxLong(int iDigits)
        {
            if (iDigits <= 0)
            {
                return 0;
            }

            if (iDigits >= 19)
            {
                return long.MaxValue;
            }

            long lMax = 1;
            for (int i = 0; i < iDigits; i++)
            {
                lMax = lMax * 10;
            }

            return lMax - 1;
        }
    }
}
