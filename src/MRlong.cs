using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// A whole number that may be unset, as read from data that may be empty. A comparison with an
    /// unset operand is false, so an unset value is neither equal to, nor above, nor below any
    /// other; IsValid tells it apart.
    /// </summary>
    public class MRlong
    {
        /// <summary>
        /// An unset value.
        /// </summary>
        public MRlong()
        {
            GeneralType = GeneralTypes.Unset;
        }

        /// <summary>
        /// A valid value.
        /// </summary>
        public MRlong(long LongValueNew)
        {
            LongValue = LongValueNew;
            GeneralType = GeneralTypes.ValidValue;
        }

        /// <summary>
        /// A value of the given type, zero.
        /// </summary>
        public MRlong(GeneralTypes GeneralTypeNew)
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
        public long LongValue { get; private set; }

        /// <summary>
        /// True when there is a value.
        /// </summary>
        public bool IsValid
        {
            get { return GeneralType == GeneralTypes.ValidValue; }
        }

        public static implicit operator MRlong(long LongValueNew)
        {
            return new MRlong(LongValueNew);
        }

        private static bool BothValid(MRlong mrl1, MRlong mrl2)
        {
            return mrl1 is not null && mrl2 is not null && mrl1.IsValid && mrl2.IsValid;
        }

        public static bool operator ==(MRlong mrl1, MRlong mrl2)
        {
            return BothValid(mrl1, mrl2) && mrl1.LongValue == mrl2.LongValue;
        }

        public static bool operator !=(MRlong mrl1, MRlong mrl2)
        {
            return !(mrl1 == mrl2);
        }

        public static bool operator <(MRlong mrl1, MRlong mrl2)
        {
            return BothValid(mrl1, mrl2) && mrl1.LongValue < mrl2.LongValue;
        }

        public static bool operator >(MRlong mrl1, MRlong mrl2)
        {
            return BothValid(mrl1, mrl2) && mrl1.LongValue > mrl2.LongValue;
        }

        public static bool operator <=(MRlong mrl1, MRlong mrl2)
        {
            return BothValid(mrl1, mrl2) && mrl1.LongValue <= mrl2.LongValue;
        }

        public static bool operator >=(MRlong mrl1, MRlong mrl2)
        {
            return BothValid(mrl1, mrl2) && mrl1.LongValue >= mrl2.LongValue;
        }

        public override bool Equals(object obj)
        {
            return obj is MRlong mrl && this == mrl;
        }

        public override int GetHashCode()
        {
            return IsValid ? LongValue.GetHashCode() : 0;
        }

        /// <summary>
        /// The value, or the undefined text when unset.
        /// </summary>
        public override string ToString()
        {
            if (!IsValid)
            {
                return AllTexts.INF_Value_Undefined;
            }
            return LongValue.ToString();
        }
    }
}
