using System;
using System.Globalization;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// A number that may be unset, used to work out arithmetic definitions. Any arithmetic with an
    /// unset operand gives an unset result, as does a division by zero; a comparison with an
    /// unset operand is false.
    /// </summary>
    public class MRdouble
    {
        /// <summary>
        /// An unset value.
        /// </summary>
        public MRdouble()
        {
            GeneralType = GeneralTypes.Unset;
        }

        /// <summary>
        /// A valid value; a value that is not a finite number is unset.
        /// </summary>
        public MRdouble(double DoubleValueNew)
        {
            if (double.IsNaN(DoubleValueNew) || double.IsInfinity(DoubleValueNew))
            {
                GeneralType = GeneralTypes.Unset;
                return;
            }
            DoubleValue = DoubleValueNew;
            GeneralType = GeneralTypes.ValidValue;
        }

        /// <summary>
        /// A value of the given type, zero.
        /// </summary>
        public MRdouble(GeneralTypes GeneralTypeNew)
        {
            GeneralType = GeneralTypeNew;
        }

        /// <summary>
        /// Whether there is a value.
        /// </summary>
        public GeneralTypes GeneralType { get; private set; }

        /// <summary>
        /// The value; zero when unset.
        /// </summary>
        public double DoubleValue { get; private set; }

        /// <summary>
        /// True when there is a value.
        /// </summary>
        public bool IsValid
        {
            get { return GeneralType == GeneralTypes.ValidValue; }
        }

        public static implicit operator MRdouble(double DoubleValueNew)
        {
            return new MRdouble(DoubleValueNew);
        }

        public static implicit operator MRdouble(MRlong mrl)
        {
            if (mrl is null || !mrl.IsValid)
            {
                return new MRdouble();
            }
            return new MRdouble((double)mrl.LongValue);
        }

        /// <summary>
        /// To the nearest whole number; unset when this is unset or beyond the range of a long.
        /// </summary>
        public static explicit operator MRlong(MRdouble mrd)
        {
            if (mrd is null || !mrd.IsValid)
            {
                return new MRlong();
            }
            double dRounded = Math.Round(mrd.DoubleValue, MidpointRounding.AwayFromZero);
            // 2^63 itself is the first double past long.MaxValue.
            if (dRounded < long.MinValue || dRounded >= 9223372036854775808.0)
            {
                return new MRlong();
            }
            return new MRlong((long)dRounded);
        }

        private static bool BothValid(MRdouble mrd1, MRdouble mrd2)
        {
            return mrd1 is not null && mrd2 is not null && mrd1.IsValid && mrd2.IsValid;
        }

        public static MRdouble operator +(MRdouble mrd1, MRdouble mrd2)
        {
            if (!BothValid(mrd1, mrd2))
            {
                return new MRdouble();
            }
            return new MRdouble(mrd1.DoubleValue + mrd2.DoubleValue);
        }

        public static MRdouble operator -(MRdouble mrd1, MRdouble mrd2)
        {
            if (!BothValid(mrd1, mrd2))
            {
                return new MRdouble();
            }
            return new MRdouble(mrd1.DoubleValue - mrd2.DoubleValue);
        }

        public static MRdouble operator *(MRdouble mrd1, MRdouble mrd2)
        {
            if (!BothValid(mrd1, mrd2))
            {
                return new MRdouble();
            }
            return new MRdouble(mrd1.DoubleValue * mrd2.DoubleValue);
        }

        public static MRdouble operator /(MRdouble mrd1, MRdouble mrd2)
        {
            if (!BothValid(mrd1, mrd2) || mrd2.DoubleValue == 0.0D)
            {
                return new MRdouble();
            }
            return new MRdouble(mrd1.DoubleValue / mrd2.DoubleValue);
        }

        public static bool operator ==(MRdouble mrd1, MRdouble mrd2)
        {
            return BothValid(mrd1, mrd2) && mrd1.DoubleValue == mrd2.DoubleValue;
        }

        public static bool operator !=(MRdouble mrd1, MRdouble mrd2)
        {
            return !(mrd1 == mrd2);
        }

        public static bool operator <(MRdouble mrd1, MRdouble mrd2)
        {
            return BothValid(mrd1, mrd2) && mrd1.DoubleValue < mrd2.DoubleValue;
        }

        public static bool operator >(MRdouble mrd1, MRdouble mrd2)
        {
            return BothValid(mrd1, mrd2) && mrd1.DoubleValue > mrd2.DoubleValue;
        }

        public static bool operator <=(MRdouble mrd1, MRdouble mrd2)
        {
            return BothValid(mrd1, mrd2) && mrd1.DoubleValue <= mrd2.DoubleValue;
        }

        public static bool operator >=(MRdouble mrd1, MRdouble mrd2)
        {
            return BothValid(mrd1, mrd2) && mrd1.DoubleValue >= mrd2.DoubleValue;
        }

        public override bool Equals(object obj)
        {
            return obj is MRdouble mrd && this == mrd;
        }

        public override int GetHashCode()
        {
            return IsValid ? DoubleValue.GetHashCode() : 0;
        }

        /// <summary>
        /// How many digits follow the decimal point when the value is written out (zero for a whole
        /// number or when unset). For example 2.25 gives 2.
        /// </summary>
        public int HowManyDecimalPlaces()
        {
            if (!IsValid)
            {
                return 0;
            }
            // InvariantInfo so the decimal separator is always '.', whatever the culture.
            string s = DoubleValue.ToString(EntryConstants.StrDoubleFormat, NumberFormatInfo.InvariantInfo);
            int locationDecimal = s.IndexOf('.');
            if (locationDecimal < 0)
            {
                return 0;
            }
            return s.Length - locationDecimal - 1;
        }

        /// <summary>
        /// The value as written in a definition, in the current culture as definitions are read;
        /// the undefined text when unset.
        /// </summary>
        public string ToSyntax()
        {
            if (!IsValid)
            {
                return AllTexts.INF_Value_Undefined;
            }
            return DoubleValue.ToString(EntryConstants.StrDoubleFormat, NumberFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// The same text as ToSyntax.
        /// </summary>
        public override string ToString()
        {
            return ToSyntax();
        }
    }
}
