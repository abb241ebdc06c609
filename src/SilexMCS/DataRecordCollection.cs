/*
 * Turns parsed file records into address-sorted data records. Each data record's 16-bit address is
 * added to the current extended base, an extended linear address record replaces that base, and
 * other record types are ignored.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.SilexMCS
{
    class DataRecordCollection : List<DataRecord>
    {
        public static DataRecordCollection Create(ref RecordCollection records)
        {
            DataRecordCollection dataRecords = new DataRecordCollection();
            DataRecord dataRecord = null;
            int extendedAddress = 0;

            foreach (Record record in records)
            {
                switch (record.RecordType)
                {
                    case RecordType.DataRecord:
                        dataRecord = new DataRecord(extendedAddress + record.Address);
                        dataRecord.Data = new byte[record.Data.Length];
                        record.Data.CopyTo(dataRecord.Data, 0);
                        dataRecords.Add(dataRecord);
                        break;
                    case RecordType.ExtendedLinearAddressRecord:
                        // The base is the first two data bytes, high first, times 65536: bytes 00
                        // 02 give 0x20000, so a later data record at 0x1000 lands at 0x21000.
                        extendedAddress = ((record.Data[0] * 256) + record.Data[1]) * 65536;
                        break;
                    default:
                        break;
                }
            }

            dataRecords.Sort();

            return dataRecords;
        }
    }
}
