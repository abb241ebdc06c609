/*
 * Loads a Silex MCS file in two forms: ReadSilexMCSFile parses each text line into a Record after
 * checking its format, and ReadRawSilexMCSFile returns the file's bytes unchanged. Both turn I/O,
 * access and permission failures into MCSFileReadException with the path. A malformed line raises
 * FileFormatException naming the line, so one bad line rejects the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Security.Permissions;


namespace Thorlabs.MotionControl.FirmwareUpdateUtility.SilexMCS
{
    class RecordCollection : List<Record>
    {
        internal static RecordCollection ReadSilexMCSFile(string path)
        {
            string[] hexRecords = null;
            string recordString;
            int length = 0;
            int recordAddress = 0;
            RecordType recordType = RecordType.DataRecord;
            byte[] recordData = null;
            int checksum = 0;
            int arrayLength = 0;
            Record record = null;
            CultureInfo provider = CultureInfo.InvariantCulture;
            RecordCollection records = new RecordCollection();
            byte[] arrayBytes = null;

            try
            {
                hexRecords = File.ReadAllLines(path);
            }
            catch (IOException ex)
            {
                throw new MCSFileReadException("Failed to read hex record", path, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new MCSFileReadException("Failed to read hex record due to unauthorised file access.", path, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new MCSFileReadException("Failed to read hex record as caller does not have the required permissions.", path, ex);
            }

            foreach (string line in hexRecords)
            {
                //Reset the checksum each line
                checksum = 0;

                recordString = line.Replace(Environment.NewLine, "");

                // Lines starting with a semicolon are skipped; an empty line does not start with
                // one and fails the length check below.
                if (!recordString.StartsWith(";")) //Silex SCU file use a semicolon as a comment delimiter
                {
                    //Minimum length of a record string is 11 characters.
                    if (recordString.Length < 11)
                    {
                        throw new FileFormatException("Hex record is too short - '" + recordString + "'");

                    }

                    if (!recordString.StartsWith(Record.StartCode)) throw new FileFormatException("Hex record is missing start character - '" + recordString + "'");

                    // After the start code every byte takes two hex digits, so the remaining
                    // length must be even. The 11-character minimum is 1 + 5 * 2: length, two
                    // address bytes, type and checksum.
                    if ((recordString.Length - 1) % 2 != 0) throw new FileFormatException("Hex record has invalid byte format - '" + recordString + "'");

                    arrayLength = (int)((recordString.Length - 1) * 0.5);
                    arrayBytes = new byte[arrayLength];

                    // Parses the hex pairs one by one; a pair that is not hex rejects the line.
                    for (int hexDigit = 0; hexDigit <= arrayLength - 1; hexDigit++)
                    {
                        //This could also be written using Convert.ToByte()
                        if (!byte.TryParse(recordString.Substring(1 + hexDigit * 2, 2), NumberStyles.HexNumber, provider, out arrayBytes[hexDigit])) throw new FileFormatException("Hex record has invalid byte format - '" + recordString + "'");
                        // Every byte, checksum included, goes into the sum that is checked after
                        // parsing.
                        checksum += arrayBytes[hexDigit];
                    }

                    length = arrayBytes[0];

                    // The byte count must equal the length field plus the five fixed bytes: a
                    // length of 0x10 needs 21 bytes, which is 43 characters with the start code.
                    if (!(arrayLength == (5 + length))) throw new FileFormatException("Invalid record length - '" + recordString + "'");

                    // Address bytes are big-endian, so 12 34 gives 0x1234.
                    recordAddress = arrayBytes[2] + arrayBytes[1] * 256;

                    // A type byte not defined in RecordType rejects the line.
                    if (!Enum.IsDefined(typeof(RecordType), (int)arrayBytes[3])) throw new FileFormatException("Invalid record type - '" + recordString + "'");

                    recordType = (RecordType)arrayBytes[3];

                    recordData = new byte[length];

                    for (int dataByte = 0; dataByte <= length - 1; dataByte++)
                    {
                        recordData[dataByte] = arrayBytes[4 + dataByte];
                    }

                    // The low byte of the sum must be zero, as in ':00000001FF' where 00 + 00 + 00
                    // + 01 + FF = 0x100.
                    if ((checksum & 0xFF) != 0)
                    {
                        throw new FileFormatException("Invalid record checksum - '" + recordString + "'");
                    }

                    record = new Record(recordAddress, recordType);
                    record.Data = recordData;
                    records.Add(record);

                }
            }

            return records;
        }

        internal static Byte[] ReadRawSilexMCSFile(string path)
        {
            try
            {
                // Returns the whole file as bytes, with no parsing or checks.
                return System.IO.File.ReadAllBytes(path);
            }
            catch (IOException ex)
            {
                throw new MCSFileReadException("Failed to read MCS record", path, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new MCSFileReadException("Failed to read hex record due to unauthorised file access.", path, ex);
            }
            catch (System.Security.SecurityException ex)
            {
                throw new MCSFileReadException("Failed to read hex record as caller does not have the required permissions.", path, ex);
            }

        }
    }
}
