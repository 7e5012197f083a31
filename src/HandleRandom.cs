using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace VeldaTro.Britenix.Portable.Library
{
    public class HandleRandom
    {
        public static string Base64ToHex(string strBase64)
        {
            byte[] baInBytes = Base64ToBytes(strBase64);
            string strAnswer = GetHexString(baInBytes);

            return strAnswer;
        }

        /// <summary>
        /// Convert from 24 byte base 64 to 16 byte basic.
        /// </summary>
        /// <param name="strBase64">24 bytes</param>
        /// <returns>16 bytes</returns>
        public static byte[] Base64ToBytes(string strBase64)
        {
            // Only the first 16 decoded bytes are kept. Input that decodes to fewer than 16 bytes
            // throws IndexOutOfRangeException.
            byte[] baInBytes = Convert.FromBase64String(strBase64);
            byte[] baAnswer = new byte[16];

            for (int i = 0; i < 16; i++)
            {
                baAnswer[i] = baInBytes[i];
            }

            return baAnswer;
        }

        /// <summary>
        /// Convert from 32 hex characters to base 64.
        /// </summary>
        /// <param name="strHex">32 characters to convert.</param>
        /// <returns>24 base64 characters</returns>
        public static string HexToBase64(string strHex)
        {
            byte[] baBytes = GetBytesFromHexString(strHex);
            string strAnswer = BytesToBase64(baBytes);

            return strAnswer;
        }

        /// <summary>
        /// Convert to the internal format.  This involves padding to 24 bytes.
        /// </summary>
        /// <param name="asBytes">16 bytes</param>
        /// <returns>24 bytes</returns>
        public static string BytesToBase64(byte[] asBytes)
        {
            // Documentation from Microsoft said an input string should
            // be a multiple of 4 bytes (Int32).  We use 16 bytes and 2 padding.

            byte[] baIn = new byte[18];
            // The input must be exactly 16 bytes. Longer input throws on CopyTo, and shorter input
            // leaves trailing zeros. 18 bytes always encode to 24 base64 characters with no '='
            // padding.
            asBytes.CopyTo(baIn, 0);
            baIn[16] = 0;
            baIn[17] = 0;

            string strAnswer = Convert.ToBase64String(baIn);
            return strAnswer;
        }

        /// <summary>
        /// Returns a random hex string
        /// </summary>
        public static string GetRandomHex(int SizeInBytes)
        {
            byte[] baRandom = GetRandomBytes(SizeInBytes);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < SizeInBytes; i++)
            {
                // Two upper-case hex digits per byte, so 16 bytes give 32 characters.
                sb.Append(baRandom[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns a random BASE64 string
        /// </summary>
        public static string GetRandomBase64(int SizeInBytes)
        {
            byte[] baRandom = GetRandomBytes(SizeInBytes);
            string Base64String = Convert.ToBase64String(baRandom);

            return Base64String;
        }

        /// <summary>
        /// Returns a byte array containing a random value.
        /// </summary>
        public static byte[] GetRandomBytes(int SizeInBytes)
        {
            byte[] baRandom = new byte[SizeInBytes];

            RNGCryptoServiceProvider RNG = new RNGCryptoServiceProvider();
            // GetNonZeroBytes never yields a zero byte, so each byte takes one of 255 values
            // rather than 256.
            RNG.GetNonZeroBytes(baRandom);

            return baRandom;
        }

        /// <summary>
        /// Converts a hex string to a binary byte array.
        /// </summary>
        public static byte[] GetBytesFromHexString(string sHex)
        {
            if (sHex == null)
            {
                return null;
            }

            // An odd-length string gets a trailing "0", so "ABC" parses as the bytes AB and C0.
            string sImprovedHex = sHex + "0";

            // Rounds up, so 3 hex characters give 2 bytes. A null input returns null rather than
            // throwing.
            int iLength = (sHex.Length + 1) / 2;
            byte[] baAnswer = new byte[iLength];

            int j = 0;
            for (int i = 0; i < iLength; i++)
            {
                // NumberStyles.HexNumber permits unusual numbers so we pad manually
                baAnswer[i]
                    = byte.Parse(sImprovedHex.Substring(j, 2), System.Globalization.NumberStyles.HexNumber);

                j = j + 2;
            }

            return baAnswer;
        }

        /// <summary>
        /// Converts a byte array to a hex string.
        /// </summary>
        public static string GetHexString(byte[] asBytes)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < asBytes.Length; i++)
            {
                sb.Append(asBytes[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets a 32 bit value from 8 hex characters.
        /// </summary>
        public static int GetValueFrom8Hex(string strHex)
        {
            // Needs at least 8 characters. Bytes are taken in string order and read with the
            // machine's byte order, which is little-endian on usual hardware, so "01000000" gives
            // 1.
            byte[] bytes = new Byte[4];

            for (int i = 0; i < 4; i++)
            {
                bytes[i] = Convert.ToByte(
                    strHex.Substring(i * 2, 2),
                    16);
            }

            return BitConverter.ToInt32(bytes, 0);
        }

        /// <summary>
        /// Gets a new seed for .Net random generator.
        /// </summary>
        public static int GetNewSeed()
        {
            int iAnswer = 0;

            // All 20 draws run, and only the last one is returned. The loop does not stop early on
            // a good value.
            for (int i = 0; i < 20; i++)
            {
                byte[] baTemp = GetRandomBytes(4);
                iAnswer = BitConverter.ToInt32(baTemp, 0);

                // We can't have the largest negative number as this cannot be resolved to a positive value
                if (iAnswer == Int32.MinValue)
                {
                    // Math.Abs(Int32.MinValue) would overflow and throw, so that draw becomes 0.
                    iAnswer = 0;
                }
                else
                {
                    iAnswer = Math.Abs(iAnswer);

                    // Try again
                    if (iAnswer < 2)
                    {
                        iAnswer = 0;
                    }
                }
            }

            return iAnswer;
        }
    }
}
