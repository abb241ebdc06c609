/*
 * Holds one block of bytes with its absolute start address and orders blocks by address alone, so
 * a list of them can be sorted; the data array is empty until it is set.
 */
using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex
{
    class DataRecord : IComparable<DataRecord>
    {
        private int _address;
        internal int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        private byte[] _data = new byte[0];
        internal byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        internal DataRecord(int address)
        {
            _address = address;
        }

        /// <summary>
        /// Blocks with equal addresses compare as 0, so sorting gives them no defined order between
        /// each other.
        /// </summary>
        int IComparable<DataRecord>.CompareTo(DataRecord other)
        {
            if (_address > other.Address) { return 1; }
            if (_address < other.Address) { return -1; }
            return 0;
        }

    }
}
