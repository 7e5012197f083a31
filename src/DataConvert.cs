/*
 * Converts answer values between their in-memory forms, the text stored in data rows and the text
 * shown to users. Multi answers are stored as space-separated integer strings: PutMultiToData
 * builds them and GetMultiIntFromDataQuick reads them back. GetMultiIntFromData and
 * GetMultiFromData parse looser input split on several separator characters. ObjValueToString
 * renders any value according to its entry's type and answer type. The Used methods blank or zero
 * parts of fixed-layout records. No instance state is used; only the two static separator arrays,
 * filled once by the static constructor, are shared.
 */
namespace VeldaTro.Britenix.Portable.Library
{
    using System;
    using System.Text;

    public class DataConvert
    {
        /// <summary>
        /// Separators for tolerant parsing: space, comma, full stop, colon and semicolon all split
        /// tokens, so "1,2;3" gives three tokens.
        /// </summary>
        private readonly static char[] multiSplit;
        /// <summary>
        /// Single space only, the separator PutMultiToData writes, so stored values read back token
        /// for token.
        /// </summary>
        private readonly static char[] multiSplitQuick;

        static DataConvert()
        {
            DataConvert.multiSplit = new char[] { ' ', ',', '.', ':', ';' };
            DataConvert.multiSplitQuick = new char[] { ' ' };
        }

        public DataConvert()
        {
        }

        /// <summary>
        /// Row values arrive in stored form, so MultiAsString is true here: a Multi answer is
        /// expected as its space-separated string, not an int array.
        /// </summary>
        public static string DataValueToString(object CellValue, Entry entry)
        {
            if (CellValue == null)
            {
                return DataConvert.ObjValueToString(null, entry, true, false);
            }
            return DataConvert.ObjValueToString(CellValue, entry, true, false);
        }

        /// <summary>
        /// Input values hold Multi answers as int arrays, hence MultiAsString is false.
        /// </summary>
        public static string DataValueToString(InputEntryValue iev, Entry entry)
        {
            return DataConvert.ObjValueToString(iev.ObjectValue, entry, false, false);
        }

        /// <summary>
        /// Returns only the tokens that parse as integers. FaultyMulti becomes true when any
        /// non-blank token fails to parse, while blank tokens from adjacent separators are skipped
        /// without a flag. Example: "3, x,7" splits into "3", "", "x", "7"; the blank is skipped,
        /// "x" sets FaultyMulti, and the result is {3, 7}.
        /// </summary>
        public static int[] GetMultiIntFromData(string MultiAsString, out bool FaultyMulti)
        {
            try
            {
                FaultyMulti = false;
                // Null, empty or whitespace-only input gives an empty array with FaultyMulti left
                // false.
                if (string.IsNullOrWhiteSpace(MultiAsString))
                {
                    return new int[0];
                }
                string[] strArrays = MultiAsString.Trim().Split(DataConvert.multiSplit);
                int num = strArrays.Length;
                if (num == 0)
                {
                    return new int[0];
                }
                // Sized for the case where every token is valid; num1 counts the slots actually
                // filled.
                int[] numArray2 = new int[num];
                int num1 = 0;
                string[] strArrays1 = strArrays;
                for (int i = 0; i < strArrays1.Length; i++)
                {
                    string strSingle = strArrays1[i];
                    if (!string.IsNullOrWhiteSpace(strSingle))
                    {
                        int num2 = 0;
                        if (!int.TryParse(strSingle, out num2) || num2 > 0x7fffffff || num2 < -2147483648L)
                        {
                            FaultyMulti = true;
                        }
                        else
                        {
                            numArray2[num1++] = num2;
                        }
                    }
                }
                // When every token parsed, the buffer is returned as is; otherwise it is trimmed
                // to the filled count, or replaced by an empty array if nothing parsed.
                if (num1 == num)
                {
                    return numArray2;
                }
                if (num1 == 0)
                {
                    return new int[0];
                }
                int[] numArray4 = new int[num1];
                Array.Copy(numArray2, numArray4, num1);
                return numArray4;
            }
            catch
            {
                // Any unexpected exception yields an empty array and marks the input as faulty.
                FaultyMulti = true;
            }
            return new int[0];
        }

        /// <summary>
        /// Strict reader for the stored form written by PutMultiToData: tokens are split on single
        /// spaces only and all must pass int.Parse. Any bad token throws inside the try, and the
        /// whole result becomes an empty array. This includes the empty token from a doubled,
        /// leading or trailing space, so "2 5" gives {2, 5} but "2  5" gives {}.
        /// </summary>
        public static int[] GetMultiIntFromDataQuick(string MultiAsString)
        {
            int[] numArray;
            try
            {
                if (MultiAsString == null || MultiAsString == "")
                {
                    return new int[0];
                }
                string[] strArrays = MultiAsString.Split(DataConvert.multiSplitQuick);
                int num = strArrays.Length;
                int[] numArray2 = new int[num];
                int num1 = 0;
                string[] strArrays1 = strArrays;
                for (int i = 0; i < strArrays1.Length; i++)
                {
                    numArray2[num1++] = int.Parse(strArrays1[i]);
                }
                numArray = numArray2;
            }
            catch
            {
                return new int[0];
            }
            return numArray;
        }

        /// <summary>
        /// Parses like GetMultiIntFromData, but keeps every token as a ResponseNumberValid in input
        /// order, Valid with its number or Faulty with 0, so callers can see which parts were bad.
        /// Blank tokens are not skipped: "1,,2" yields Valid 1, Faulty 0, Valid 2. A null string
        /// throws on Split, and the catch returns a collection holding a single Faulty item.
        /// </summary>
        public static ResponseNumberValidCollection GetMultiFromData(string MultiAsString)
        {
            ResponseNumberValidCollection responseNumberValidCollection;
            ResponseNumberValidCollection responseNumberValidCollection1 = new ResponseNumberValidCollection();
            try
            {
                string[] strArrays = MultiAsString.Split(DataConvert.multiSplit);
                for (int i = 0; i < strArrays.Length; i++)
                {
                    int num = 0;
                    if (!int.TryParse(strArrays[i], out num) || num > 0x7fffffffL || num < -2147483648L)
                    {
                        ResponseNumberValid responseNumberValid = new ResponseNumberValid(ResponseValids.Faulty, 0)
                        {
                            ResponseValid = ResponseValids.Faulty
                        };
                        responseNumberValidCollection1.Add(responseNumberValid);
                    }
                    else
                    {
                        ResponseNumberValid responseNumberValid1 = new ResponseNumberValid(ResponseValids.Valid, num)
                        {
                            ResponseValid = ResponseValids.Valid
                        };
                        responseNumberValidCollection1.Add(responseNumberValid1);
                    }
                }
                responseNumberValidCollection = responseNumberValidCollection1;
            }
            catch
            {
                ResponseNumberValid responseNumberValid2 = new ResponseNumberValid(ResponseValids.Faulty, 0)
                {
                    ResponseValid = ResponseValids.Faulty
                };
                responseNumberValidCollection1.Add(responseNumberValid2);
                responseNumberValidCollection = responseNumberValidCollection1;
            }
            return responseNumberValidCollection;
        }

        /// <summary>
        /// Chooses by entry type first and then by answer type, and every branch relies on the
        /// boxed runtime type matching that choice; any cast or lookup failure turns the result
        /// into "???". MultiAsString says whether a Multi value arrives as its stored string or as
        /// an int array. MultiAsNewlines joins several response texts with line breaks instead of "
        /// + ".
        /// </summary>
        public static string ObjValueToString(object ObjectValue, Entry entry, bool MultiAsString, bool MultiAsNewlines)
        {
            string text;
            try
            {
                // A missing value becomes the false text for a filter, the undefined text for
                // value-typed entries, the empty-value text for list-based entries, and an empty
                // string otherwise.
                if (ObjectValue == null)
                {
                    if (entry.EntryType == EntryTypes.Filter)
                    {
                        text = AllTexts.INF_Logic_False;
                    }
                    else if (!entry.HasResponseAsValue)
                    {
                        text = (!entry.HasResponseFromList ? "" : AllTexts.INF_Value_Empty);
                    }
                    else
                    {
                        text = AllTexts.INF_Value_Undefined;
                    }
                }
                else if (!entry.IsQuestionOrVariable)
                {
                    // Outside questions and variables, only filters are rendered, and their value
                    // must be a boxed bool; any other entry type shows "??".
                    text = (entry.EntryType != EntryTypes.Filter ? "??" : ((bool)ObjectValue ? AllTexts.INF_Logic_True : AllTexts.INF_Logic_False));
                }
                else
                {
                    QueVarEntry queVarEntry = (QueVarEntry)entry;
                    if (entry.AnswerType == AnswerType.Single)
                    {
                        text = queVarEntry.GetResponseText((int)ObjectValue);
                    }
                    else if (entry.AnswerType == AnswerType.Multi)
                    {
                        int[] objectValue = null;
                        if (!MultiAsString)
                        {
                            objectValue = (int[])ObjectValue;
                        }
                        else
                        {
                            // Example: with MultiAsString true, the value "1 4" becomes {1, 4},
                            // and the output is the response texts for 1 and 4 joined by " + ".
                            objectValue = DataConvert.GetMultiIntFromDataQuick((string)ObjectValue);
                        }
                        StringBuilder stringBuilder = new StringBuilder();
                        if (objectValue != null)
                        {
                            int[] numArray = objectValue;
                            for (int i = 0; i < numArray.Length; i++)
                            {
                                int num = numArray[i];
                                if (stringBuilder.Length > 0)
                                {
                                    if (MultiAsNewlines)
                                    {
                                        stringBuilder.Append(Environment.NewLine);
                                    }
                                    else
                                    {
                                        stringBuilder.Append(" + ");
                                    }
                                }
                                stringBuilder.Append(queVarEntry.GetResponseText(num));
                            }
                        }
                        text = stringBuilder.ToString();
                    }
                    else if (entry.AnswerType == AnswerType.Integer)
                    {
                        // Unboxing needs a boxed long exactly; a boxed int throws here and the
                        // result becomes "???".
                        text = ((long)ObjectValue).ToString();
                    }
                    else if (entry.AnswerType == AnswerType.Float)
                    {
                        // The entry supplies the numeric format string used for display.
                        text = ((double)ObjectValue).ToString(queVarEntry.FormatForDisplay);
                    }
                    else if (entry.AnswerType == AnswerType.Character || entry.AnswerType == AnswerType.Verbatim)
                    {
                        text = (string)ObjectValue;
                    }
                    else if (entry.AnswerType != AnswerType.Date)
                    {
                        // Time uses the culture's long time pattern ("T"); any answer type not
                        // handled above gives an empty string.
                        text = (entry.AnswerType != AnswerType.Time ? "" : ((DateTime)ObjectValue).ToString("T"));
                    }
                    else
                    {
                        // Date uses the culture's long date pattern ("D").
                        text = ((DateTime)ObjectValue).ToString("D");
                    }
                }
            }
            catch
            {
                text = "???";
            }
            return text;
        }

        /// <summary>
        /// Builds the stored Multi form from the Valid numbers in collection order, separated by
        /// single spaces, with Faulty items dropped. Example: Valid 3, Faulty 0, Valid 7 gives "3
        /// 7". A null or empty collection, or a single Faulty item, gives an empty string.
        /// </summary>
        public static string PutMultiToData(ResponseNumberValidCollection rnvc)
        {
            string str;
            if (rnvc == null || rnvc.Count == 0)
            {
                str = "";
            }
            else if (rnvc.Count != 1)
            {
                StringBuilder stringBuilder = new StringBuilder();
                foreach (ResponseNumberValid responseNumberValid in rnvc)
                {
                    if (responseNumberValid.ResponseValid != ResponseValids.Valid)
                    {
                        continue;
                    }
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(" ");
                    }
                    stringBuilder.Append(responseNumberValid.Number.ToString());
                }
                str = stringBuilder.ToString();
            }
            else
            {
                if (rnvc[0].ResponseValid != ResponseValids.Valid)
                {
                    return "";
                }
                str = rnvc[0].Number.ToString();
            }
            return str;
        }

        /// <summary>
        /// Joins the numbers with single spaces, the form GetMultiIntFromDataQuick reads back; the
        /// one- and two-element cases only avoid the StringBuilder. Example: {2, 5, 9} gives "2 5
        /// 9", and null or empty gives an empty string.
        /// </summary>
        public static string PutMultiToData(int[] responseArray)
        {
            string str;
            if (responseArray == null || responseArray.Length == 0)
            {
                str = "";
            }
            else if (responseArray.Length == 1)
            {
                str = responseArray[0].ToString();
            }
            else if (responseArray.Length != 2)
            {
                StringBuilder stringBuilder = new StringBuilder();
                int[] numArray = responseArray;
                for (int i = 0; i < numArray.Length; i++)
                {
                    int num = numArray[i];
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(" ");
                    }
                    stringBuilder.Append(num.ToString());
                }
                str = stringBuilder.ToString();
            }
            else
            {
                str = string.Concat(responseArray[0].ToString(), " ", responseArray[1].ToString());
            }
            return str;
        }

        /// <summary>
        /// In the element at Index, clears every bit that is set in the value
        /// RawDataConvert.CharToBinaryColumn returns for Code, and leaves the other bits as they
        /// were. An Index at or past the end is ignored.
        /// </summary>
        public static void UsedCode(short[] binaryRecordRef, int Index, char Code)
        {
            if (Index < binaryRecordRef.Length)
            {
                ref short numPointer = ref binaryRecordRef[Index];
                numPointer = (short)(numPointer & (short)~RawDataConvert.CharToBinaryColumn(Code));
            }
        }

        /// <summary>
        /// Zeroes Width consecutive elements starting at Index and stops quietly at the array end,
        /// so a field running past the record is only partly cleared. Example: with length 10,
        /// Index 8 and Width 5, only elements 8 and 9 are cleared.
        /// </summary>
        public static void UsedField(short[] binaryRecordRef, int Index, int Width)
        {
            for (int i = 0; i < Width; i++)
            {
                if (Index + i >= binaryRecordRef.Length)
                {
                    break;
                }
                binaryRecordRef[Index + i] = 0;
            }
        }

        /// <summary>
        /// Same walk as the short[] overload, but blanks characters with spaces.
        /// </summary>
        public static void UsedField(char[] recordRef, int Index, int Width)
        {
            for (int i = 0; i < Width; i++)
            {
                if (Index + i >= recordRef.Length)
                {
                    break;
                }
                recordRef[Index + i] = ' ';
            }
        }

        /// <summary>
        /// Blanks one character; an Index at or past the end is ignored.
        /// </summary>
        public static void UsedLocation(char[] recordRef, int Index)
        {
            if (Index < recordRef.Length)
            {
                recordRef[Index] = ' ';
            }
        }
    }
}
