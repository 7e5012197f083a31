namespace VeldaTro.Britenix.Portable.Library
{
    /// <summary>
    /// Checks on the encoding of text held as bytes.
    /// </summary>
    public static class CheckEncoding
    {
        /// <summary>
        /// Whether the first lenBytes bytes are well-formed UTF-8: each lead byte followed by the
        /// right number of continuation bytes (10xxxxxx), no overlong forms, no surrogates and
        /// nothing above U+10FFFF. A sequence cut off by the end of the span does not count as
        /// UTF-8.
        /// </summary>
        /// <param name="abBytes">The bytes to check.</param>
        /// <param name="lenBytes">How many bytes from the start to check.</param>
        /// <param name="isANSIChars">Set true when every byte is below 0x80, so the bytes read the
        /// same in UTF-8 and in any ANSI code page.</param>
        /// <returns>True if the bytes are UTF-8.</returns>
        public static bool AreBytesUTF8(byte[] abBytes, int lenBytes, out bool isANSIChars)
        {
            isANSIChars = true;
            if (abBytes == null)
            {
                return true;
            }
            if (lenBytes > abBytes.Length)
            {
                lenBytes = abBytes.Length;
            }

            int i = 0;
            while (i < lenBytes)
            {
                byte b = abBytes[i];
                if (b < 0x80)
                {
                    i++;
                    continue;
                }
                isANSIChars = false;

                int following;
                int codePoint;
                if (b >= 0xC2 && b <= 0xDF)
                {
                    following = 1;
                    codePoint = b & 0x1F;
                }
                else if (b >= 0xE0 && b <= 0xEF)
                {
                    following = 2;
                    codePoint = b & 0x0F;
                }
                else if (b >= 0xF0 && b <= 0xF4)
                {
                    following = 3;
                    codePoint = b & 0x07;
                }
                else
                {
                    // A continuation byte without a lead byte, an overlong lead (C0, C1) or a
                    // lead beyond F4.
                    return false;
                }

                if (i + following >= lenBytes)
                {
                    return false;
                }
                for (int j = 1; j <= following; j++)
                {
                    byte bNext = abBytes[i + j];
                    if ((bNext & 0xC0) != 0x80)
                    {
                        return false;
                    }
                    codePoint = (codePoint << 6) | (bNext & 0x3F);
                }

                // Overlong three- and four-byte forms, surrogates and values past U+10FFFF.
                if ((following == 2 && (codePoint < 0x800 || (codePoint >= 0xD800 && codePoint <= 0xDFFF)))
                    || (following == 3 && (codePoint < 0x10000 || codePoint > 0x10FFFF)))
                {
                    return false;
                }
                i += following + 1;
            }
            return true;
        }
    }
}
