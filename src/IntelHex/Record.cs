/*
 * Holds one parsed Intel hex line: its raw 16-bit address field, its record type and its data
 * bytes. The data starts empty and is replaced by the reader.
 */
using System.Security;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex
{
    class Record
    {
        /// <summary>
        /// Every line that is not a ';' comment must begin with this character, and the reader
        /// checks for it.
        /// </summary>
        internal const string StartCode = ":";

        private byte[] _data = new byte[0];

        private int _address;
        internal int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        private RecordType _recordType;
        internal RecordType RecordType
        {
            get { return _recordType; }
            set { _recordType = value; }
        }

        internal byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        internal Record(int address, RecordType recordType)
        {
            _address = address;
            _recordType = recordType;
        }

    }
}
