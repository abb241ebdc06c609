using System;
using System.Globalization;
using System.Linq;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Common.Extensions.System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Determines whether this string can parse as an int.
        /// </summary>
        /// <param name="x">String</param>
        /// <returns>
        /// If string is a valid integer returns true, else false.
        /// </returns>
        public static bool IsInt32(this String x)
        {
            // TryParse uses the current culture and allows surrounding whitespace and a sign. A
            // null string gives false.
            int test;
            return Int32.TryParse(x, out test);
        }

        /// <summary>
        /// Reverses the string.
        /// </summary>
        /// <param name="s">String to be reversed.</param>
        /// <returns>Reversed string.</returns>
        public static String ReverseString(this String s)
        {
            // Reverses UTF-16 code units, so a surrogate pair comes out in swapped order.
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new String(charArray);
        }

        /// <summary>
        /// Removes a substring from a string.
        /// </summary>
        public static String Remove(this String s, ref String stringToRemove)
        {
            String str = String.Copy(s);
            // String.Copy has already thrown for a null s, so only stringToRemove is checked here.
            if (stringToRemove == null)
            {
                throw new ArgumentNullException();
            }
            return str.Replace(stringToRemove,"");
        }

        /// <summary>
        /// Converts a hex string to an array of bytes.
        /// </summary>
        public static bool TryParseHex(this String hexString, out byte[] bytes)
        {
            bool badStart = false;
            int parsedByte;
            IFormatProvider culture = CultureInfo.InvariantCulture;

            if (hexString == null)
            {
                throw new ArgumentNullException();
            }                

            int count = hexString.Length;

            // An odd length is treated as having a leading zero nibble, so "ABC" gives { 0x0A,
            // 0xBC }.
            if(count % 2 == 1)
            {
                badStart = true;
                count = (count + 1) / 2;
            }
            else
            {
                count = count / 2;
            }

            bytes = new byte[count];

            for (int i = 0; i < count; i++)
            {
                if (i == 0 && badStart)
                {
                    // The first byte takes the single leading digit alone.
                    if (!Int32.TryParse("0" + hexString.Substring(0, 1), NumberStyles.HexNumber, culture, out parsedByte)) { return false; }
                }
                else
                {
                    // After the lone first digit, pairs start one character earlier. For "ABC", i
                    // = 1 reads "BC" at offset 1.
                    if (!Int32.TryParse(hexString.Substring(badStart ? i * 2 - 1 : i * 2, 2), NumberStyles.HexNumber, culture, out parsedByte)) { return false; }
                }
                bytes[i] = (byte)parsedByte;
            }
            return true;
        }

        /// <summary>
        /// Converts a hex string to an array of bytes.
        /// </summary>
        public static byte[] HexStringToBytes(this String hexString)
        {
            if (hexString == null)
            {
                throw new ArgumentNullException();
            }

            byte[] bytes;
            if (TryParseHex(hexString, out bytes))
            {
                return bytes;
            }
            else
            {
                throw new FormatException("String is invalid hex format.");
            }
        }
    }
}
