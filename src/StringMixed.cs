using System;

namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Compares texts that mix words and numbers, so that numbers sort by their value: "Q2" comes
    /// before "Q10".
    /// </summary>
    public static class StringMixed
    {
        /// <summary>
        /// Compares part by part: runs of digits by their value, other runs as text ignoring case.
        /// Texts that still tie are ordered by their exact characters, so only equal texts give 0.
        /// A null text sorts before any other.
        /// </summary>
        public static int DoCompare(string strA, string strB)
        {
            if (strA == null || strB == null)
            {
                return (strA == null).CompareTo(strB == null) * -1;
            }

            int iA = 0;
            int iB = 0;
            while (iA < strA.Length && iB < strB.Length)
            {
                string partA = NextPart(strA, ref iA);
                string partB = NextPart(strB, ref iB);
                int iResult;

                if (char.IsDigit(partA[0]) && char.IsDigit(partB[0]))
                {
                    // Same value whatever the leading zeros: the longer number is the larger.
                    string digitsA = partA.TrimStart('0');
                    string digitsB = partB.TrimStart('0');
                    iResult = digitsA.Length.CompareTo(digitsB.Length);
                    if (iResult == 0)
                    {
                        iResult = string.CompareOrdinal(digitsA, digitsB);
                    }
                }
                else
                {
                    iResult = string.Compare(partA, partB, StringComparison.CurrentCultureIgnoreCase);
                }

                if (iResult != 0)
                {
                    return iResult;
                }
            }

            // One text ran out first: the shorter sorts first.
            int iLeft = (strA.Length - iA).CompareTo(strB.Length - iB);
            if (iLeft != 0)
            {
                return iLeft;
            }

            return string.CompareOrdinal(strA, strB);
        }

        // The run of digits, or of other characters, that starts at iFrom; iFrom moves past it.
        private static string NextPart(string strText, ref int iFrom)
        {
            int iStart = iFrom;
            bool isDigit = char.IsDigit(strText[iFrom]);
            while (iFrom < strText.Length && char.IsDigit(strText[iFrom]) == isDigit)
            {
                iFrom++;
            }

            return strText.Substring(iStart, iFrom - iStart);
        }
    }
}
