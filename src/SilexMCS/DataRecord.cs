/*
 * Holds one block of bytes together with its absolute address. Comparison looks only at the
 * address, so sorting a list of these orders them by ascending address. Two records at the same
 * address compare equal whatever their data.
 */
using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.SilexMCS
{
    class DataRecord : IComparable<DataRecord>
    {
        private int _address;
        /// <summary>
        /// Starts as an empty array, so Data is not null before it is set.
        /// </summary>
        private byte[] _data = new byte[0];

        internal int Address
        {
            get
            {
                return _address;
            }

            set { _address = value; }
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

        internal DataRecord(int address)
        {
            _address = address;
        }

        int IComparable<DataRecord>.CompareTo(DataRecord other)
        {
            if (_address > other.Address)
            {
                return 1;
            }
            else if (_address < other.Address)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
