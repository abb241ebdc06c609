/*
 * Validates one line of S-record text and wraps it in the subclass for its type. TryParse checks
 * the two-character type and decodes every hex pair after it. It then requires enough bytes for
 * count, address and checksum, a count byte equal to the number of bytes after it, and a
 * ones'-complement checksum that matches. A valid line is kept only as text, and the decoded bytes
 * are discarded. The record hands the text back as a string or as UTF-8 bytes.
 */
using System;
using System.Globalization;
using System.Text;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class SRecord
    {

        #region "SRecord Definition"

        //S-Record Format 
        /* |<----------------------------- Character Pairs ---------------------------->|
         * |<--------- Byte 0 ---------->|<--------- Byte 1 ---------->|<---Byte n --->|
         * [S-Record Type:1][Byte Count:1][Address:4:9][[Data:0:216][Checksum Of Bytes]]
         * |<--------- S2-9x Record Definition --------->|               
         * |<--------------------------------- S0-3, 5-8 Record Definition ---------------------------->|
         * S[S-Record Type][Byte Count:ByteCountSCharPairs][Address][Data][Checksum]
         * <CR><LF>
         * 
         * [NumberOfAddressCharacters is the character pair length of the address for a type of S number]
         */
        #endregion

        #region"S-Record Indexes"
        internal const int IndexOfRecordCount = 2;
        internal const int IndexOfRecordType = 0;
        internal const int IndexOfRecordAddress = 4;
        #endregion

        #region"Byte Options"
        /// <summary>
        /// The line as passed to TryParse; it is the only state a record keeps.
        /// </summary>
        private string _sRecordString;

        internal const int NumberOfTypeCharacters = 2;
        internal const int NumberOfChecksumBytes = 1;
        internal const int NumberOfCountCharacters = 2;
        /// <summary>
        /// One count byte, taken from its two hex characters.
        /// </summary>
        internal const int NumberOfCountBytes = NumberOfCountCharacters / 2;

        public string SRecordString
        {
            get { return _sRecordString; }
            internal set { _sRecordString = value; }
        }

        #endregion


        #region"Parsing"

        /// <summary>
        /// Decodes the characters after the two-character type as hex pairs, starting at index 2,
        /// so "S1130000..." yields 0x13, 0x00, 0x00 and so on. A line of odd length is rejected
        /// because the type plus whole pairs is always even. A pair that is not hex returns false,
        /// leaving the bytes parsed up to that point.
        /// </summary>
        private static bool TryParseSRecordHexCharacters(string @record, out byte[] bytes)
        {
            //byte contains character pairs
            if ((@record.Length % 2) == 1) { bytes = new byte[0]; return false; }

            int numberOfBytes = (@record.Length - NumberOfTypeCharacters) / 2; //remove the S-Record Type indicator and calculate byte length
            bytes = new byte[numberOfBytes];

            for (int i = 0; i < numberOfBytes; i++)
            {
                if (byte.TryParse(@record.Substring(IndexOfRecordCount + (i * 2), 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]) == false)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool TryParseSRecordType(string @record, ref SRecordType type)
        {
            // The enum is parsed from the text "S0", "S1" and so on. Lines shorter than two
            // characters, and digits that name no member, are not a type.
            return @record.Length >= NumberOfTypeCharacters && Enum.TryParse(@record.Substring(0, NumberOfTypeCharacters), out type) && Enum.IsDefined(typeof(SRecordType), type);
        }

        /// <summary>
        /// A null line throws instead of returning false; any other line that fails validation
        /// gives false and a null record. The type found during validation picks the subclass, and
        /// a copy of the line is stored in it.
        /// </summary>
        public static bool TryParse(string recordString, out SRecord @record)
        {

            SRecordType type = new SRecordType();

            if (recordString == null) throw new ArgumentNullException(nameof(recordString));
            if (!RecordIsValid(recordString, ref type)) { @record = null; return false; }

            string recordCopy = string.Copy(recordString);

            switch (type)
            {
                case SRecordType.S0: { S0Record r = new S0Record(); r.SRecordString = recordCopy; @record = r; return true; }
                case SRecordType.S1: { S1Record r = new S1Record(); r.SRecordString = recordCopy; @record = r; return true; }
                case SRecordType.S2: { S2Record r = new S2Record(); r.SRecordString = recordCopy; @record = r; return true; }
                case SRecordType.S3: { S3Record r = new S3Record(); r.SRecordString = recordCopy; @record = r; return true; }
                case SRecordType.S5: { S5Record r = new S5Record(); r.SRecordString = recordCopy; @record = r; return true; }
                case SRecordType.S7: { S7Record r = new S7Record(); r.SRecordString = recordCopy; @record = r; return true; }
                case SRecordType.S8: { S8Record r = new S8Record(); r.SRecordString = recordCopy; @record = r; return true; }
                case SRecordType.S9: { S9Record r = new S9Record(); r.SRecordString = recordCopy; @record = r; return true; }
                // Reached only for a parsed type with no case above; for such a type, validation
                // has already thrown from NumberOfAddressCharacters.
                default: { @record = null; return false; }
            }
        }

        /// <summary>
        /// Checks type, hex pairs, minimum size, count and checksum in that order and stops at the
        /// first failure; it also fills in the type for TryParse.
        /// </summary>
        private static bool RecordIsValid(string @record, ref SRecordType type)
        {
            int checksum = 0;

            if (!TryParseSRecordType(@record, ref type)) { return false; }

            byte[] bytes;
            if (!TryParseSRecordHexCharacters(@record, out bytes)) { return false; }

            //Check for valid record length
            int addressBytes = NumberOfAddressCharacters(type);
            int numberOfBytes = NumberOfCountBytes + addressBytes + NumberOfChecksumBytes;
            // The count byte at index 0 counts the address, data and checksum bytes after it, so a
            // count of 0x13 = 19 requires 20 decoded bytes in all, and that is checked next.
            if (bytes.Length < numberOfBytes) return false;

            //Check for valid record length.
            if (bytes[0] + 1 != bytes.Length) { return false; }

            //Checksum
            //sum all bytes, including the count and the checksum
            foreach (byte b in bytes)
            {
                // The sum is valid when its low byte is 0xFF, so its complement is 0: count 0x03,
                // address 0x00 0x00 and checksum 0xFC sum to 0xFF.
                checksum = checksum + b;
            }

            //1's complement is 0 ie. Ones compliment is bytes  = 0. Take the least significant byte of the resultant.
            if ((~checksum & 0xFF) != 0) { return false; }

            return true;

        }

        #endregion


        /// <summary>
        /// Returns the address size as a byte count, which RecordIsValid adds to the count and
        /// checksum bytes: 2 for S0, S1, S5 and S9, 3 for S2 and S8, 4 for S3 and S7; any other
        /// type throws NotImplementedException.
        /// </summary>
        private static int NumberOfAddressCharacters(SRecordType type)
        {
            switch (type)
            {
                case SRecordType.S0:
                case SRecordType.S1:
                case SRecordType.S5:
                case SRecordType.S9:
                    {
                        return 2;
                    }
                case SRecordType.S2:
                case SRecordType.S8:
                    {
                        return 3;
                    }
                case SRecordType.S3:
                case SRecordType.S7:
                    {
                        return 4;
                    }
                default: throw new NotImplementedException("Unknow S Record type.");
            }
        }

        /// <summary>
        /// Encodes the stored text rather than decoded bytes; for a valid line each character
        /// becomes one byte.
        /// </summary>
        public byte[] GetBytes()
        {
            return System.Text.Encoding.UTF8.GetBytes(_sRecordString);
        }
        /// <summary>
        /// Gives a new string instance holding the stored line.
        /// </summary>
        public override string ToString()
        {
            return string.Copy(_sRecordString);
        }

    }
}
