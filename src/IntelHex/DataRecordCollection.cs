/*
 * Turns parsed hex records into data blocks sorted by absolute address. Data records are copied
 * with the current upper address added. Extended linear address records set that upper address for
 * the records after them, and every other record type is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;


namespace Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex
{
    class DataRecordCollection : List<DataRecord>
    {
        public static DataRecordCollection Create(ref RecordCollection records)
        {
            DataRecordCollection dataRecords = new DataRecordCollection();
            DataRecord dataRecord = null;

            // Starts at zero, so data records that come before any extended address record keep
            // their plain 16-bit address.
            int upperAddress=0;
            foreach (Record record in records)
            {
                switch (record.RecordType)
                {
                    case RecordType.DataRecord:
                        {
                            dataRecord = new DataRecord(upperAddress + record.Address);
                            dataRecord.Data = new byte[record.Data.Length];

                            // The bytes are copied into a new array, so later changes to the block
                            // leave the parsed record untouched.
                            record.Data.CopyTo(dataRecord.Data, 0);

                            dataRecords.Add(dataRecord);

                            break;
                        }
                    case RecordType.ExtendedLinearAddressRecord:
                        {
                            // The two data bytes are the upper 16 bits, high byte first: 0x00 0x01
                            // gives (0*256+1)*65536 = 0x10000, so a following data record at
                            // 0x0200 becomes 0x10200.
                            upperAddress = ((record.Data[0] * 256) + record.Data[1]) * 65536;

                            break;
                        }
                    default:
                        {
                            //do nothing
                            break;
                        }
                }
            }

            //Sort records from lowest to highest
            dataRecords.Sort();
            return dataRecords;
        }

    }
}
