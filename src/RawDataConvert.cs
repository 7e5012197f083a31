using System;
using System.Globalization;
using System.Text;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Puts values, codes and text into a raw record and gets them back, and turns records from
    /// one raw form into another.
    ///
    /// A record is held either as a string (one character a column) or as column binary: one
    /// short a column, holding the 12 punch rows of a card column as a 12-bit mask. Row 12 is bit
    /// 11 (0x800), row 11 bit 10 (0x400), row 0 bit 9 (0x200), and rows 1 to 9 bits 8 to 0 (0x100
    /// down to 0x001). A code is one punch, named by its character: '&amp;' for row 12, '-' for row
    /// 11 and '0' to '9' for the others. A value is written as digits across columns, one digit a
    /// column, right-justified and filled with leading zeros, with '-' in front when negative.
    /// Characters stand for columns by the usual card code: a digit is its one punch, A to I are
    /// 12 with 1 to 9, J to R are 11 with 1 to 9, S to Z are 0 with 2 to 9, and the signs use 8
    /// with a second punch (see HollerithChars).
    ///
    /// The byte forms of column binary:
    /// CBA - two printable bytes a column: the top six rows (12, 11, 0, 1, 2, 3) as 32 plus their
    /// six bits, then the bottom six rows (4 to 9) the same way; an empty column is two spaces.
    /// CBE - the top halves of all the columns, one byte each, then a byte 127, then the bottom
    /// halves; each six-bit half is one character of CBEChars, where '*' is an empty half.
    /// CSI - two bytes a column, the mask as a little-endian 16-bit number, with no line ends.
    /// </summary>
    public static class RawDataConvert
    {
        /// <summary>
        /// The code characters in row order: rows 12, 11, 0, 1 to 9, the first being bit 11.
        /// </summary>
        private const string CodeChars = "&-0123456789";

        /// <summary>
        /// The character shown for a column whose punches are not a character of the card code.
        /// </summary>
        private const char NotACharacter = '~';

        /// <summary>
        /// The 64 characters of a CBE half column, by the value of its six bits.
        /// </summary>
        private const string CBEChars = "*0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz ";

        /// <summary>
        /// The byte that parts the top halves from the bottom halves of a CBE line.
        /// </summary>
        private const byte CBESeparator = 127;

        /// <summary>
        /// The card code characters beyond the digits, letters and space, with the rows punched
        /// for each.
        /// </summary>
        private static readonly (char ch, string rows)[] HollerithChars =
        {
            ('&', "&"), ('-', "-"), ('/', "01"),
            ('\u00A2', "&28"), ('.', "&38"), ('<', "&48"), ('(', "&58"), ('+', "&68"), ('|', "&78"),
            ('!', "-28"), ('$', "-38"), ('*', "-48"), (')', "-58"), (';', "-68"), ('\u00AC', "-78"),
            (',', "038"), ('%', "048"), ('_', "058"), ('>', "068"), ('?', "078"),
            (':', "28"), ('#', "38"), ('@', "48"), ('\'', "58"), ('=', "68"), ('"', "78"),
        };

        #region Columns and characters

        /// <summary>
        /// The punch mask of one code character, or 0 if it is not a code.
        /// </summary>
        private static short CodeToMask(char Code)
        {
            int i = CodeChars.IndexOf(Code);
            if (i < 0)
            {
                return 0;
            }
            return (short)(1 << (11 - i));
        }

        /// <summary>
        /// The mask of a set of rows named by their code characters.
        /// </summary>
        private static short RowsToMask(string Rows)
        {
            short sMask = 0;
            foreach (char ch in Rows)
            {
                sMask |= CodeToMask(ch);
            }
            return sMask;
        }

        /// <summary>
        /// The column binary of one character by the card code. Lower case letters punch as upper
        /// case; a character the code does not hold, and a space, give an empty column.
        /// </summary>
        public static short CharToBinaryColumn(char ch)
        {
            if (ch >= '0' && ch <= '9')
            {
                return CodeToMask(ch);
            }
            ch = char.ToUpperInvariant(ch);
            if (ch >= 'A' && ch <= 'I')
            {
                return (short)(CodeToMask('&') | CodeToMask((char)('1' + ch - 'A')));
            }
            if (ch >= 'J' && ch <= 'R')
            {
                return (short)(CodeToMask('-') | CodeToMask((char)('1' + ch - 'J')));
            }
            if (ch >= 'S' && ch <= 'Z')
            {
                return (short)(CodeToMask('0') | CodeToMask((char)('2' + ch - 'S')));
            }
            foreach ((char chTable, string rows) in HollerithChars)
            {
                if (chTable == ch)
                {
                    return RowsToMask(rows);
                }
            }
            return 0;
        }

        /// <summary>
        /// The character of one column by the card code: a space for an empty column, and
        /// NotACharacter when the punches are no character.
        /// </summary>
        private static char BinaryColumnToChar(short Column, out bool IsCharacter)
        {
            IsCharacter = true;
            Column = (short)(Column & 0xFFF);
            if (Column == 0)
            {
                return ' ';
            }
            for (char ch = '0'; ch <= '9'; ch++)
            {
                if (CharToBinaryColumn(ch) == Column)
                {
                    return ch;
                }
            }
            for (char ch = 'A'; ch <= 'Z'; ch++)
            {
                if (CharToBinaryColumn(ch) == Column)
                {
                    return ch;
                }
            }
            foreach ((char chTable, string rows) in HollerithChars)
            {
                if (RowsToMask(rows) == Column)
                {
                    return chTable;
                }
            }
            IsCharacter = false;
            return NotACharacter;
        }

        /// <summary>
        /// The codes punched in a column, in row order (12, 11, 0, 1 to 9); for example rows 1 and
        /// 9 give "19".
        /// </summary>
        public static string BinaryColumnToCodeString(short Column)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < CodeChars.Length; i++)
            {
                if ((Column & (1 << (11 - i))) != 0)
                {
                    sb.Append(CodeChars[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// A column binary record as text, one character a column by the card code. A column whose
        /// punches are no character shows as '~'.
        /// </summary>
        public static string BinaryToString(short[] BinaryRecord)
        {
            if (BinaryRecord == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(BinaryRecord.Length);
            foreach (short Column in BinaryRecord)
            {
                sb.Append(BinaryColumnToChar(Column, out _));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A text record as column binary, one column a character by the card code.
        /// </summary>
        public static short[] StringToBinary(string RecordAsString)
        {
            if (RecordAsString == null)
            {
                return null;
            }
            short[] BinaryRecord = new short[RecordAsString.Length];
            for (int i = 0; i < RecordAsString.Length; i++)
            {
                BinaryRecord[i] = CharToBinaryColumn(RecordAsString[i]);
            }
            return BinaryRecord;
        }

        #endregion

        #region Byte forms

        /// <summary>
        /// CBA bytes to column binary: two bytes a column, the top six rows then the bottom six,
        /// each as 32 plus the six bits. An odd last byte gives a column with its top rows only.
        /// </summary>
        public static short[] CBAtoBinary(byte[] abBytes)
        {
            short[] BinaryRecord = new short[(abBytes.Length + 1) / 2];
            for (int i = 0; i < BinaryRecord.Length; i++)
            {
                int iTop = (abBytes[2 * i] - 32) & 0x3F;
                int iBottom = 0;
                if (2 * i + 1 < abBytes.Length)
                {
                    iBottom = (abBytes[2 * i + 1] - 32) & 0x3F;
                }
                BinaryRecord[i] = (short)((iTop << 6) | iBottom);
            }
            return BinaryRecord;
        }

        /// <summary>
        /// Column binary to CBA bytes: two printable bytes a column (see CBAtoBinary).
        /// </summary>
        public static byte[] BinarytoCBA(short[] BinaryRecord)
        {
            byte[] abBytes = new byte[BinaryRecord.Length * 2];
            for (int i = 0; i < BinaryRecord.Length; i++)
            {
                abBytes[2 * i] = (byte)(32 + ((BinaryRecord[i] >> 6) & 0x3F));
                abBytes[2 * i + 1] = (byte)(32 + (BinaryRecord[i] & 0x3F));
            }
            return abBytes;
        }

        /// <summary>
        /// CBE bytes to column binary: the top halves of the columns, a byte 127, then the bottom
        /// halves, each half one character of CBEChars. The columns are the bytes before the 127;
        /// bottom halves missing at the end are empty.
        /// </summary>
        public static short[] CBEtoBinary(byte[] abBytes)
        {
            int iSeparator = Array.IndexOf(abBytes, CBESeparator);
            int Columns;
            int StartBottom;
            if (iSeparator >= 0)
            {
                Columns = iSeparator;
                StartBottom = iSeparator + 1;
            }
            else
            {
                // Without the separator the line is taken as two equal halves.
                Columns = abBytes.Length / 2;
                StartBottom = Columns;
            }
            short[] BinaryRecord = new short[Columns];
            for (int i = 0; i < Columns; i++)
            {
                int iTop = CBEByteToBits(abBytes[i]);
                int iBottom = 0;
                if (StartBottom + i < abBytes.Length)
                {
                    iBottom = CBEByteToBits(abBytes[StartBottom + i]);
                }
                BinaryRecord[i] = (short)((iTop << 6) | iBottom);
            }
            return BinaryRecord;
        }

        /// <summary>
        /// The six bits of one CBE byte; a byte not in CBEChars is an empty half.
        /// </summary>
        private static int CBEByteToBits(byte b)
        {
            int i = CBEChars.IndexOf((char)b);
            if (i < 0)
            {
                return 0;
            }
            return i;
        }

        /// <summary>
        /// Column binary to CBE bytes (see CBEtoBinary): 2 bytes a column and one more.
        /// </summary>
        public static byte[] BinarytoCBE(short[] BinaryRecord)
        {
            int Columns = BinaryRecord.Length;
            byte[] abBytes = new byte[Columns * 2 + 1];
            for (int i = 0; i < Columns; i++)
            {
                abBytes[i] = (byte)CBEChars[(BinaryRecord[i] >> 6) & 0x3F];
                abBytes[Columns + 1 + i] = (byte)CBEChars[BinaryRecord[i] & 0x3F];
            }
            abBytes[Columns] = CBESeparator;
            return abBytes;
        }

        /// <summary>
        /// CSI bytes to column binary: two bytes a column, low byte first. An odd last byte is
        /// ignored.
        /// </summary>
        public static short[] CSItoBinary(byte[] abBytes)
        {
            short[] BinaryRecord = new short[abBytes.Length / 2];
            for (int i = 0; i < BinaryRecord.Length; i++)
            {
                BinaryRecord[i] = (short)((abBytes[2 * i] | (abBytes[2 * i + 1] << 8)) & 0xFFF);
            }
            return BinaryRecord;
        }

        /// <summary>
        /// Column binary to CSI bytes: two bytes a column, low byte first.
        /// </summary>
        public static byte[] BinarytoCSI(short[] BinaryRecord)
        {
            byte[] abBytes = new byte[BinaryRecord.Length * 2];
            for (int i = 0; i < BinaryRecord.Length; i++)
            {
                abBytes[2 * i] = (byte)(BinaryRecord[i] & 0xFF);
                abBytes[2 * i + 1] = (byte)((BinaryRecord[i] >> 8) & 0x0F);
            }
            return abBytes;
        }

        /// <summary>
        /// The raw data type of a file extension (with or without its dot, any case); Unknown for
        /// any other.
        /// </summary>
        public static RawDataTypes RawDataTypeFromExtension(string Extension)
        {
            if (string.IsNullOrEmpty(Extension))
            {
                return RawDataTypes.Unknown;
            }
            switch (Extension.TrimStart('.').ToUpperInvariant())
            {
                case "ASC":
                    return RawDataTypes.ASC;
                case "UNI":
                    return RawDataTypes.UNI;
                case "CBA":
                    return RawDataTypes.CBA;
                case "CBE":
                    return RawDataTypes.CBE;
                case "CSI":
                    return RawDataTypes.CSI;
                default:
                    return RawDataTypes.Unknown;
            }
        }

        #endregion

        #region Values as text

        /// <summary>
        /// The smallest and largest whole numbers that fit in Width columns: for example width 2
        /// gives -9 and 99, a minus sign taking one column. Width 19 or more gives the range of a
        /// long.
        /// </summary>
        public static void MaxValueForWidth(int Width, out long MinValue, out long MaxValue)
        {
            if (Width <= 0)
            {
                MinValue = 0;
                MaxValue = 0;
                return;
            }
            if (Width >= 19)
            {
                MinValue = (Width >= 20) ? long.MinValue : -999999999999999999L;
                MaxValue = long.MaxValue;
                return;
            }
            long lPower = 1;
            for (int i = 0; i < Width; i++)
            {
                lPower *= 10;
            }
            MaxValue = lPower - 1;
            MinValue = -(lPower / 10 - 1);
        }

        /// <summary>
        /// Right-justifies digits in Width columns with leading zeros, the minus sign in front. A
        /// value that does not fit is not cut: it throws, so the caller logs it instead of writing
        /// it.
        /// </summary>
        private static string FitToWidth(string Digits, bool IsNegative, int Width)
        {
            int Room = IsNegative ? Width - 1 : Width;
            if (Digits.Length > Room || Room < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(Width),
                    (IsNegative ? "-" : "") + Digits + " does not fit in " + Width.ToString() + " columns");
            }
            return (IsNegative ? "-" : "") + Digits.PadLeft(Room, '0');
        }

        /// <summary>
        /// A whole number as Width characters, right-justified with leading zeros; for example 7 in
        /// width 3 gives "007" and -7 gives "-07". Throws if it does not fit.
        /// </summary>
        public static void PutValueToString(long Value, int Width, out string ValueAsString)
        {
            string Digits = (Value < 0) ? Value.ToString(CultureInfo.InvariantCulture).Substring(1)
                : Value.ToString(CultureInfo.InvariantCulture);
            ValueAsString = FitToWidth(Digits, Value < 0, Width);
        }

        /// <summary>
        /// A number rounded to a whole number, as Width characters (see the long overload).
        /// </summary>
        public static void PutValueToString(double Value, int Width, out string ValueAsString)
        {
            PutValueToString(Value, Width, 0, out ValueAsString);
        }

        /// <summary>
        /// A number rounded to DecimalPlaces, as Width characters with the decimal separator of the
        /// current culture taking one of them; for example 2.5 in width 6 with 2 places gives
        /// "002.50". Throws if it does not fit.
        /// </summary>
        public static void PutValueToString(double Value, int Width, int DecimalPlaces, out string ValueAsString)
        {
            if (double.IsNaN(Value) || double.IsInfinity(Value))
            {
                throw new ArgumentOutOfRangeException(nameof(Value));
            }
            if (DecimalPlaces < 0)
            {
                DecimalPlaces = 0;
            }
            double Rounded = Math.Round(Value, DecimalPlaces, MidpointRounding.AwayFromZero);
            string Digits = Math.Abs(Rounded).ToString("F" + DecimalPlaces.ToString(), NumberFormatInfo.CurrentInfo);
            ValueAsString = FitToWidth(Digits, Rounded < 0, Width);
        }

        /// <summary>
        /// The characters of a field, cut short where the record ends.
        /// </summary>
        private static string FieldFromString(string RecordAsString, int Index, int Width)
        {
            if (RecordAsString == null || Index < 0 || Index >= RecordAsString.Length || Width <= 0)
            {
                return "";
            }
            if (Index + Width > RecordAsString.Length)
            {
                Width = RecordAsString.Length - Index;
            }
            return RecordAsString.Substring(Index, Width);
        }

        /// <summary>
        /// The characters of a field of column binary, cut short where the record ends; false if a
        /// column is no character.
        /// </summary>
        private static bool FieldFromBinary(short[] BinaryRecord, int Index, int Width, out string Field)
        {
            StringBuilder sb = new StringBuilder(Width);
            bool AllCharacters = true;
            if (BinaryRecord != null && Index >= 0)
            {
                for (int i = Index; i < Index + Width && i < BinaryRecord.Length; i++)
                {
                    sb.Append(BinaryColumnToChar(BinaryRecord[i], out bool IsCharacter));
                    if (!IsCharacter)
                    {
                        AllCharacters = false;
                    }
                }
            }
            Field = sb.ToString();
            return AllCharacters;
        }

        /// <summary>
        /// A whole number from field text: spaces around it are allowed, an all-space field is
        /// blank, anything else than an optional sign and digits is faulty.
        /// </summary>
        private static DataValueTypes ValueFromField(string Field, out long Value)
        {
            Value = 0;
            string strTrimmed = Field.Trim(' ');
            if (strTrimmed.Length == 0)
            {
                return DataValueTypes.Blank;
            }
            if (long.TryParse(strTrimmed, NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out Value))
            {
                return DataValueTypes.Good;
            }
            Value = 0;
            return DataValueTypes.Faulty;
        }

        /// <summary>
        /// A number from field text, with the decimal separator of the current culture (see the
        /// whole number form).
        /// </summary>
        private static DataValueTypes ValueFromField(string Field, out double Value)
        {
            Value = 0;
            string strTrimmed = Field.Trim(' ');
            if (strTrimmed.Length == 0)
            {
                return DataValueTypes.Blank;
            }
            if (double.TryParse(strTrimmed, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                NumberFormatInfo.CurrentInfo, out Value))
            {
                return DataValueTypes.Good;
            }
            Value = 0;
            return DataValueTypes.Faulty;
        }

        /// <summary>
        /// A whole number that must also fit in an int.
        /// </summary>
        private static DataValueTypes IntFromLong(DataValueTypes dvt, long lValue, out int Value)
        {
            Value = 0;
            if (dvt != DataValueTypes.Good)
            {
                return dvt;
            }
            if (lValue < int.MinValue || lValue > int.MaxValue)
            {
                return DataValueTypes.Faulty;
            }
            Value = (int)lValue;
            return DataValueTypes.Good;
        }

        #endregion

        #region Record held as a string

        /// <summary>
        /// Gets the whole number in the Width characters from Index (0-based): Good, Blank when all
        /// spaces or past the end of the record, or Faulty.
        /// </summary>
        public static DataValueTypes GetValueFromString(string RecordAsString, int Index, int Width, out long Value)
        {
            return ValueFromField(FieldFromString(RecordAsString, Index, Width), out Value);
        }

        /// <summary>
        /// Gets a whole number that must fit in an int (see the long overload).
        /// </summary>
        public static DataValueTypes GetValueFromString(string RecordAsString, int Index, int Width, out int Value)
        {
            DataValueTypes dvt = GetValueFromString(RecordAsString, Index, Width, out long lValue);
            return IntFromLong(dvt, lValue, out Value);
        }

        /// <summary>
        /// Gets a number, with or without decimal places (see the long overload).
        /// </summary>
        public static DataValueTypes GetValueFromString(string RecordAsString, int Index, int Width, out double Value)
        {
            return ValueFromField(FieldFromString(RecordAsString, Index, Width), out Value);
        }

        /// <summary>
        /// Gets the text in the Width characters from Index, without trailing spaces: Blank when
        /// there is none.
        /// </summary>
        public static DataValueTypes GetTextFromString(string RecordAsString, int Index, int Width, out string Text)
        {
            Text = FieldFromString(RecordAsString, Index, Width).TrimEnd(' ');
            if (Text.Length == 0)
            {
                return DataValueTypes.Blank;
            }
            return DataValueTypes.Good;
        }

        /// <summary>
        /// Whether the character at Index is the code.
        /// </summary>
        public static bool GetCodeFromString(string RecordAsString, int Index, char Code)
        {
            if (RecordAsString == null || Index < 0 || Index >= RecordAsString.Length)
            {
                return false;
            }
            return RecordAsString[Index] == Code;
        }

        /// <summary>
        /// Whether the Length characters from Start (as far as the record goes) are all spaces.
        /// </summary>
        public static bool IsBlankSB(StringBuilder sbRecord, int Start, int Length)
        {
            for (int i = Start; i < Start + Length && i < sbRecord.Length; i++)
            {
                if (sbRecord[i] != ' ')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a whole number into the Width characters from Index (0-based), right-justified
        /// with leading zeros. Throws, writing nothing, when it does not fit.
        /// </summary>
        public static void PutValueToSB(StringBuilder sbRecord, int Index, int Width, long Value)
        {
            PutValueToString(Value, Width, out string ValueAsString);
            PutField(sbRecord, Index, ValueAsString);
        }

        /// <summary>
        /// Writes a number rounded to a whole number (see the long overload).
        /// </summary>
        public static void PutValueToSB(StringBuilder sbRecord, int Index, int Width, double Value)
        {
            PutValueToString(Value, Width, out string ValueAsString);
            PutField(sbRecord, Index, ValueAsString);
        }

        /// <summary>
        /// Writes a number with DecimalPlaces places, the decimal separator taking one of the Width
        /// characters.
        /// </summary>
        public static void PutValueToSB(StringBuilder sbRecord, int Index, int Width, int DecimalPlaces, double Value)
        {
            PutValueToString(Value, Width, DecimalPlaces, out string ValueAsString);
            PutField(sbRecord, Index, ValueAsString);
        }

        /// <summary>
        /// Writes a code character at Index. Throws, writing nothing, when it is not one of the
        /// codes '&amp;', '-', '0' to '9'.
        /// </summary>
        public static void PutCodeToSB(StringBuilder sbRecord, int Index, char Code)
        {
            CheckCode(Code);
            PutField(sbRecord, Index, Code.ToString());
        }

        /// <summary>
        /// Writes text left-justified into the Width characters from Index, filling the rest with
        /// spaces. Throws, writing nothing, when it is longer than Width.
        /// </summary>
        public static void PutStringToSB(StringBuilder sbRecord, int Index, int Width, string Text)
        {
            if (Text == null)
            {
                Text = "";
            }
            if (Text.Length > Width)
            {
                throw new ArgumentOutOfRangeException(nameof(Text), Text + " is longer than " + Width.ToString() + " columns");
            }
            PutField(sbRecord, Index, Text.PadRight(Width));
        }

        /// <summary>
        /// Overwrites the characters from Index with the field.
        /// </summary>
        private static void PutField(StringBuilder sbRecord, int Index, string Field)
        {
            if (Index < 0 || Index + Field.Length > sbRecord.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(Index));
            }
            for (int i = 0; i < Field.Length; i++)
            {
                sbRecord[Index + i] = Field[i];
            }
        }

        /// <summary>
        /// Throws unless the character is a code.
        /// </summary>
        private static void CheckCode(char Code)
        {
            if (CodeToMask(Code) == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(Code), "'" + Code + "' is not a code");
            }
        }

        #endregion

        #region Record held as column binary

        /// <summary>
        /// Gets the whole number in the Width columns from Index (0-based), each column a digit or
        /// the minus sign: Good, Blank when the columns are empty or past the end of the record, or
        /// Faulty.
        /// </summary>
        public static DataValueTypes GetValueFromBinary(short[] BinaryRecord, int Index, int Width, out long Value)
        {
            Value = 0;
            if (!FieldFromBinary(BinaryRecord, Index, Width, out string Field))
            {
                return DataValueTypes.Faulty;
            }
            return ValueFromField(Field, out Value);
        }

        /// <summary>
        /// Gets a whole number that must fit in an int (see the long overload).
        /// </summary>
        public static DataValueTypes GetValueFromBinary(short[] BinaryRecord, int Index, int Width, out int Value)
        {
            DataValueTypes dvt = GetValueFromBinary(BinaryRecord, Index, Width, out long lValue);
            return IntFromLong(dvt, lValue, out Value);
        }

        /// <summary>
        /// Gets a number, with or without decimal places (see the long overload).
        /// </summary>
        public static DataValueTypes GetValueFromBinary(short[] BinaryRecord, int Index, int Width, out double Value)
        {
            Value = 0;
            if (!FieldFromBinary(BinaryRecord, Index, Width, out string Field))
            {
                return DataValueTypes.Faulty;
            }
            return ValueFromField(Field, out Value);
        }

        /// <summary>
        /// Gets the text in the Width columns from Index, without trailing spaces: Blank when there
        /// is none, Faulty when a column is no character.
        /// </summary>
        public static DataValueTypes GetTextFromBinary(short[] BinaryRecord, int Index, int Width, out string Text)
        {
            bool AllCharacters = FieldFromBinary(BinaryRecord, Index, Width, out string Field);
            Text = Field.TrimEnd(' ');
            if (!AllCharacters)
            {
                return DataValueTypes.Faulty;
            }
            if (Text.Length == 0)
            {
                return DataValueTypes.Blank;
            }
            return DataValueTypes.Good;
        }

        /// <summary>
        /// Whether the column at Index holds every punch of the code.
        /// </summary>
        public static bool GetCodeFromBinary(short[] BinaryRecord, int Index, char Code)
        {
            if (BinaryRecord == null || Index < 0 || Index >= BinaryRecord.Length)
            {
                return false;
            }
            short sMask = CharToBinaryColumn(Code);
            return sMask != 0 && (BinaryRecord[Index] & sMask) == sMask;
        }

        /// <summary>
        /// Whether the Length columns from Start (as far as the record goes) are all empty.
        /// </summary>
        public static bool IsBlankBinary(short[] BinaryRecord, int Start, int Length)
        {
            for (int i = Start; i < Start + Length && i < BinaryRecord.Length; i++)
            {
                if (BinaryRecord[i] != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A whole number as Width columns, one digit a column with leading zeros (see
        /// PutValueToString). Throws if it does not fit.
        /// </summary>
        public static void PutValueToBinary(long Value, int Width, out short[] ValueAsBinary)
        {
            PutValueToString(Value, Width, out string ValueAsString);
            ValueAsBinary = StringToBinary(ValueAsString);
        }

        /// <summary>
        /// Writes a whole number into the Width columns from Index (0-based), replacing what was
        /// there. Throws, writing nothing, when it does not fit.
        /// </summary>
        public static void PutValueToBinary(short[] BinaryRecord, int Index, int Width, long Value)
        {
            PutValueToString(Value, Width, out string ValueAsString);
            PutField(BinaryRecord, Index, ValueAsString);
        }

        /// <summary>
        /// Writes a number rounded to a whole number (see the long overload).
        /// </summary>
        public static void PutValueToBinary(short[] BinaryRecord, int Index, int Width, double Value)
        {
            PutValueToString(Value, Width, out string ValueAsString);
            PutField(BinaryRecord, Index, ValueAsString);
        }

        /// <summary>
        /// Writes a number with DecimalPlaces places, the decimal separator taking one of the Width
        /// columns.
        /// </summary>
        public static void PutValueToBinary(short[] BinaryRecord, int Index, int Width, int DecimalPlaces, double Value)
        {
            PutValueToString(Value, Width, DecimalPlaces, out string ValueAsString);
            PutField(BinaryRecord, Index, ValueAsString);
        }

        /// <summary>
        /// Adds the punch of a code to the column at Index, keeping the punches already there.
        /// Throws, writing nothing, when it is not one of the codes '&amp;', '-', '0' to '9'.
        /// </summary>
        public static void PutCodeToBinary(short[] BinaryRecord, int Index, char Code)
        {
            CheckCode(Code);
            BinaryRecord[Index] = (short)(BinaryRecord[Index] | CodeToMask(Code));
        }

        /// <summary>
        /// Writes text left-justified into the Width columns from Index, one character a column,
        /// the rest empty. Throws, writing nothing, when it is longer than Width.
        /// </summary>
        public static void PutStringToBinary(short[] BinaryRecord, int Index, int Width, string Text)
        {
            if (Text == null)
            {
                Text = "";
            }
            if (Text.Length > Width)
            {
                throw new ArgumentOutOfRangeException(nameof(Text), Text + " is longer than " + Width.ToString() + " columns");
            }
            PutField(BinaryRecord, Index, Text.PadRight(Width));
        }

        /// <summary>
        /// Overwrites the columns from Index with the characters of the field.
        /// </summary>
        private static void PutField(short[] BinaryRecord, int Index, string Field)
        {
            if (Index < 0 || Index + Field.Length > BinaryRecord.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(Index));
            }
            for (int i = 0; i < Field.Length; i++)
            {
                BinaryRecord[Index + i] = CharToBinaryColumn(Field[i]);
            }
        }

        #endregion
    }
}
