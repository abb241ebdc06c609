/*
 * Appends bytes into a fixed 1,024,000-byte buffer, placing each call's bytes right after earlier
 * ones, with ByteCount tracking the used length.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    class MemoryBlock
    {
        internal MemoryBlock()
        {
        }

        int _byteCount = 0;
        byte[] _bytes = new byte[1024000]; // Note: C# zero's (initializes) array values when instantiated

        internal int ByteCount => _byteCount;
        internal byte[] Bytes => _bytes;


        internal void StoreBytes(byte[] bytes)
        {
            // Overflowing input throws before copying, leaving count and contents unchanged.
            if ((_byteCount + bytes.Length) > _bytes.Length)
            {
                throw new Exception("Insufficient storage allocated in MemoryBlock instance.");
            }

            bytes.CopyTo(_bytes, _byteCount);
            _byteCount += bytes.Length;
        }
    }
}
