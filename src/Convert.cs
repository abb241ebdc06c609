/*
 * Static helpers convert between 32-bit integers, byte arrays and strings, including hex text; no
 * method keeps state or calls another, so they can be used in any order. The integer and byte
 * conversions pin a boxed int and copy four raw bytes through Marshal, so byte order is the
 * machine's own. Several methods report bad input as plain Exception objects.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    internal class Convert
    {
        private const string m_cnstModuleName = "mdlConvert";

        /// <summary>
        /// Writes the int's four bytes into the start of the array, e.g. 0x12345678 gives 78 56 34
        /// 12 on a little-endian machine; the array needs at least four elements, and the final
        /// read restores the same value.
        /// </summary>
        public static void LongToByteArray(ref int lngLong, ref byte[] bytByteArray)
        {
            // Alloc boxes a copy of the value, so the pinned memory is that box, not the caller's
            // variable.
            GCHandle handle = GCHandle.Alloc(lngLong, GCHandleType.Pinned);
            IntPtr ptr = handle.AddrOfPinnedObject();
            Marshal.Copy(ptr, bytByteArray, 0, 4);
            lngLong = Marshal.ReadInt32(ptr);
            handle.Free();
        }

        public static void ByteArrayToLong(ref byte[] bytByteArray, ref int lngLong)
        {
            try
            {
                // Only four-byte arrays are taken, so nothing is pinned for an array of another
                // size.
                if (bytByteArray.Length != 4)
                {
                    throw (new Exception("Cannot convert byte array to long, as array is wrong size."));
                }
                // The bytes land in the pinned box, not in lngLong, so the value must be read back
                // from the pointer.
                GCHandle handle = GCHandle.Alloc(lngLong, GCHandleType.Pinned);
                IntPtr ptr = handle.AddrOfPinnedObject();
                Marshal.Copy(bytByteArray, 0, ptr, 4);
                lngLong = Marshal.ReadInt32(ptr);
                handle.Free();
            }
            catch (Exception)
            {
                // Every failure, including the wrong-size case and a null array, reaches the
                // caller as this one message with no inner exception.
                throw (new Exception("Cannot convert byte array to long."));
            }
        }

        public static string CByteArrayToString(ref byte[] bytByteArray)
        {
            int index = 0;
            string str = "";
            // An empty array throws an Exception with no message; otherwise each byte becomes the
            // char with the same code, and zero bytes are kept rather than ending the string.
            if (bytByteArray.Length == 0)
            {
                throw (new Exception());
            }
            for (index = 0; index < bytByteArray.Length; index++)
            {
                str = str + System.Convert.ToChar(bytByteArray[index]).ToString();
            }
            return str;
        }

        /// <summary>
        /// Shifts the value left one hex digit at a time and adds each digit; upper-casing lets
        /// lower-case digits through. For "1aF": 1, then 26, then 26*16+15 = 431. An empty string
        /// gives 0.
        /// </summary>
        public static int CHexStringToLong(string strString)
        {
            int value = 0;
            int length = 0;
            int index = 0;
            string digit = null;
            int digitValue = 0;
            // A null string fails here, outside the try, so it is not wrapped in "Could not
            // convert.".
            length = strString.Length;
            strString = strString.ToUpper();
            try
            {
                for (index = 0; index < length; index++)
                {
                    value *= 0x10;
                    digit = strString.Substring(index, 1);
                    switch (digit)
                    {
                        case "A":
                        case "B":
                        case "C":
                        case "D":
                        case "E":
                        case "F":
                            digitValue = (10 + System.Convert.ToInt32(digit[0])) - System.Convert.ToInt32("A"[0]);
                            break;

                        case "0":
                        case "1":
                        case "2":
                        case "3":
                        case "4":
                        case "5":
                        case "6":
                        case "7":
                        case "8":
                        case "9":
                            digitValue = System.Convert.ToInt32(digit[0]) - System.Convert.ToInt32("0"[0]);
                            break;

                        default:
                            // Any other character, such as a sign, a space or the X of an "0x"
                            // prefix, stops the parse, and the catch keeps it as the inner
                            // exception.
                            throw (new Exception("Invalid character."));
                    }
                    value += digitValue;
                }
            }
            catch (Exception exception)
            {
                throw (new Exception("Could not convert.", exception));
            }
            return value;
        }

        /// <summary>
        /// Each character must be a decimal digit and becomes two hex characters, so "93" gives
        /// "0903"; anything else makes int.Parse throw a FormatException.
        /// </summary>
        public static string ConvertStringValToHexString(string strStringValue)
        {
            int index = 0;
            string str = "";
            string hexDigits = null;
            for (index = 0; index < strStringValue.Length; index++)
            {
                hexDigits = int.Parse(strStringValue.Substring(index, 1)).ToString("X");
                if (hexDigits.Length < 2)
                {
                    hexDigits = "0" + hexDigits;
                }
                str += hexDigits;
            }
            return str;
        }

        /// <summary>
        /// "ABCDEF" overwritten with "xy" gives "xyCDEF", while an overwrite string as long or
        /// longer is returned whole; neither ref argument changes.
        /// </summary>
        public static string OverwriteString(ref string strOriginalString, ref string strOverwriteString)
        {
            string str = strOverwriteString;
            if (strOriginalString.Length > strOverwriteString.Length)
            {
                str = str + strOriginalString.Substring(strOverwriteString.Length, strOriginalString.Length - strOverwriteString.Length);
            }
            return str;
        }

        /// <summary>
        /// The result is an object that callers must cast to byte[]: {1,2} and {3} give {1,2,3}. If
        /// either array is empty, a copy of the other comes back.
        /// </summary>
        public static object AddByteArrays(ref byte[] bytFirstArray, ref byte[] bytSecondArray)
        {
            byte[] buffer = null;
            if ((bytFirstArray.Length != 0) && (bytSecondArray.Length != 0))
            {
                buffer = new byte[bytFirstArray.Length + bytSecondArray.Length];
            }
            else
            {
                if ((bytFirstArray.Length == 0) && (bytSecondArray.Length != 0))
                {
                    return bytSecondArray.Clone();
                }
                return bytFirstArray.Clone();
            }
            for (int index = 0; index < buffer.Length; index++)
            {
                if (index < bytFirstArray.Length)
                {
                    buffer[index] = bytFirstArray[index];
                }
                else
                {
                    buffer[index] = bytSecondArray[index - bytFirstArray.Length];
                }
            }
            return buffer.Clone();
        }

        public static int CByteStringToLong(string strByteString)
        {
            int value = 0;
            byte[] buffer = Encoding.Default.GetBytes(strByteString);
            // The pinned value starts at zero, so strings shorter than four characters leave the
            // high bytes zero. At most the first four bytes fit in it.
            GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
            IntPtr ptr = handle.AddrOfPinnedObject();
            // The count comes from the character count; on a little-endian machine "AB" gives
            // 0x4241, or 16961.
            Marshal.Copy(buffer, 0, ptr, Math.Min(strByteString.Length, 4));
            int result = Marshal.ReadInt32(ptr);
            handle.Free();
            return result;
        }

        /// <summary>
        /// Each UTF-16 code unit becomes at least two lower-case hex digits, so "A1" gives "4131".
        /// </summary>
        public string ConvertToHex(string asciiString)
        {
            string str = "";
            for (int i = 0; i < asciiString.Length; i++)
            {
                int characterCode = asciiString[i];
                str = str + string.Format("{0:x2}", System.Convert.ToUInt32(characterCode.ToString()));
            }
            return str;
        }

        /// <summary>
        /// The UTF-8 bytes have no byte order mark and no terminating zero, and a character outside
        /// ASCII takes more than one byte.
        /// </summary>
        public static byte[] CStringToByteArray(ref string strString)
        {
            return new UTF8Encoding().GetBytes(strString);
        }
    }
}
