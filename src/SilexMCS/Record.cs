using System;
using System.Text;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.SilexMCS
{
    class Record
    {
        private int _address;
        private RecordType _recordType;
        private byte[] _data = new byte[0];
        internal const string StartCode = ":";

        internal int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        internal RecordType RecordType
        {
            get { return _recordType; }
            set { _recordType = value; }
        }

        internal byte[] Data
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        internal Record(int address, RecordType recordType)
        {
            _address = address;
            _recordType = recordType;
        }

        /// <summary>
        /// Builds the record's text form: start code, length, 16-bit address, record type, the data
        /// bytes and then the checksum byte.
        /// </summary>
        internal string RecordString()
        {
            StringBuilder recordString = new StringBuilder();
            byte[] checksumDataArray = new byte[_data.Length + 5];
            int checksum = 0;

            recordString.Append(Record.StartCode);
            recordString.Append(_data.Length.ToString("X2"));
            recordString.Append(_address.ToString("X4"));
            recordString.Append(((byte)_recordType).ToString("X2"));
            foreach (byte dataByte in _data)
            {
                recordString.Append(dataByte.ToString("X2"));
            }

            checksumDataArray[0] = (byte)(_data.Length);
            // Only the low 16 bits of the address fit in the record.
            checksumDataArray[1] = (byte)((ushort)_address >> 8);
            checksumDataArray[2] = (byte)(ushort)_address;
            checksumDataArray[3] = (byte)_recordType;
            _data.CopyTo(checksumDataArray, 4);

            // The last byte is the two's complement of the sum of the others, so that the whole
            // record sums to zero.
            foreach (byte dataByte in checksumDataArray)
            {
                checksum += dataByte;
            }
            checksumDataArray[checksumDataArray.Length - 1] = (byte)(0x100 - (checksum & 0xFF));
            recordString.Append(checksumDataArray[checksumDataArray.Length - 1].ToString("X2"));
            checksum += checksumDataArray[checksumDataArray.Length - 1];
            checksum &= 0xFF;

            // A record that does not sum to zero returns the text "help".
            if ((byte)(checksum & 0xFF) != 0)
            {
                return "help";
            }

            return recordString.ToString();

        }
    }

}
