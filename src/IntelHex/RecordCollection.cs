/*
 * Reads a hex file line by line into parsed records, kept in file order. Lines starting with ';'
 * are skipped. Each other line is checked for minimum length, the start character and an even
 * digit count, then decoded into bytes. Those bytes are checked against the length byte, the known
 * record types and a zero checksum. A bad line throws FileFormatException quoting the line, while
 * file access errors are wrapped in HexFileReadException carrying the path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex
{
    class RecordCollection : List<Record>
    {
        /// <summary>
        /// Returns List of Records contains in Intel Hex file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static RecordCollection ReadIntelHexFile(string path)
        {
            string[] records = null;
            string record = "";

            int length = 0;
            int address = 0;
            RecordType type = new RecordType();
            CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
            byte[] data = null;
            int checksum = 0;
            Record rec = null;

            RecordCollection recordCollection = new RecordCollection();
            byte[] byteRecord = null;
            int bytes = 0;

            try
            {
                // Only IO, access and permission errors are wrapped; other exceptions, such as
                // those for a malformed path argument, pass through unchanged.
                records = File.ReadAllLines(path);
            }
            catch (IOException e)
            { throw new HexFileReadException("Failed to read hex record", path, e); }
            catch (UnauthorizedAccessException e)
            { throw new HexFileReadException("Failed to read hex record due to unauthorised file access.", path, e); }
            catch (SecurityException e)
            { throw new HexFileReadException("Failed to read hex record as caller does not have the required permissions.", path, e); }

            //Intel Hex Record Format 
            /* |<----------------------------- Character Pairs ---------------------------->|
             * [:][Record Length][Address][Record Type][Data][Checksum]
             */

            foreach (string rawRecord in records)
            {
                // Reset for each line; the sum covers every decoded byte, including the checksum
                // byte itself.
                checksum = 0;

                record = rawRecord.Replace(Environment.NewLine, "");

                if (!record.StartsWith(";"))
                {
                    // Eleven characters is the shortest legal line: ':' plus two digits for
                    // length, four for address, two for type and two for checksum, with no data.
                    if (record.Length < 11) { throw new System.IO.FileFormatException("Hex record is too short - '" + record + "'"); }
                    if (!record.StartsWith(Record.StartCode)) { throw new System.IO.FileFormatException("Hex record is missing start character - '" + record + "'"); }
                    // After the start character the digits must come in pairs, one pair per byte.
                    if (((record.Length - 1) % 2) != 0) { throw new System.IO.FileFormatException("Hex record has invalid byte format - '" + record + "'"); }

                    // For example, a 43-character line gives (43 - 1) * 0.5 = 21 bytes.
                    bytes = (int)((record.Length - 1) * 0.5);
                    byteRecord = new byte[bytes];

                    for (int i = 0; i <= bytes - 1; i++)
                    {
                        // The result of TryParse is not checked, so a pair that is not valid hex
                        // is stored as 0.
                        byte.TryParse(record.Substring(1 + (i * 2), 2), NumberStyles.HexNumber, invariantCulture, out byteRecord[i]);
                        // The low byte of the total must be zero: bytes summing to 0xF3 plus a
                        // checksum of 0x0D give 0x100.
                        checksum += byteRecord[i];
                    }
                    //Record Length
                    length = byteRecord[0];
                    // The decoded bytes are length, two address bytes, type, data and checksum, so
                    // 16 data bytes need 5 + 16 = 21 bytes.
                    if (bytes != 5 + length) { throw new System.IO.FileFormatException("Invalid record length - '" + record + "'"); }

                    //Record Address (bytes 1 and 2)
                    address = byteRecord[2] + (byteRecord[1] * 256);

                    //Record Type
                    if (!Enum.IsDefined(typeof(RecordType), System.Convert.ToInt32(byteRecord[3]))) { throw new System.IO.FileFormatException("Invalid record type - '" + record + "'"); }
                    // Reached only when the byte matches a RecordType member.
                    type = (RecordType)byteRecord[3];

                    //Data (Optional). Extract if length is greater than zero
                    data = new byte[length];
                    // Data starts at index 4, after length, address and type; a length of zero
                    // leaves an empty array.
                    for (int i = 0; i <= (length - 1); i++)
                    {
                        data[i] = byteRecord[4 + i];
                    }

                    //Checksum
                    if ((checksum & 0xFF) != 0) { throw new System.IO.FileFormatException("Invalid record checksum - '" + record + "'"); }

                    // The stored address is the raw 16-bit field; extended addresses are applied
                    // later, when data blocks are built.
                    rec = new Record(address, type);
                    rec.Data = data;
                    recordCollection.Add(rec);

                }

            }
            return recordCollection;

        }
    }
}
