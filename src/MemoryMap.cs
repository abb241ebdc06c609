using System;
using System.Collections.Generic;

using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// Memory map of dictionaries containing byte data...
    /// Key = Memory block base address
    /// Value = Memory block (each able to hold up to 1024000 bytes)
    /// </summary>
    public class MemoryMap
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryMap"/> class.
        /// </summary>
        internal MemoryMap()
        {
        }

        Dictionary<int, MemoryBlock> _blocks = new Dictionary<int, MemoryBlock>();
        internal Dictionary<int, MemoryBlock> MemoryBlocks { get { return _blocks; } }


        /// <summary>
        /// Builds one block per distinct linear start address, keyed by extended address plus the
        /// run's base offset; records are expected in file order.
        /// </summary>
        internal void LoadFromHexRecords(RecordCollection hexRecords)
        {
            // Organize/store hex record data into allocated blocks...
            // The idea behind this is to map the data contained within the hex records
            //  to their proper locations within the microcontroller's flash memory
            if (hexRecords == null)
            {
                throw new Exception("Unable to create memory map from HEX records (hexRecords is null).");
            }

            int extendedAddress = 0;
            int currentLinearBaseAddress = 0;
            int blockBaseAddress = 0;

            foreach (Record hexRecord in hexRecords)
            {                
                switch (hexRecord.RecordType)
                {
                    case (RecordType.ExtendedLinearAddressRecord):
                        // Processing an extended linear address record..
                        // These extended linear address records specify bits 16-31 of the data's starting address...
                        // Bits 0-15 of the data's starting address are contained within the data records...
                        extendedAddress = ((hexRecord.Data[0] * 256) + hexRecord.Data[1]) * 65536; // Upper 16 bits of the linear address
                        // Resetting both trackers means the first data record after a new segment
                        // always opens a new block at its own offset.
                        currentLinearBaseAddress = 0; // Reset to zero...
                        blockBaseAddress = 0;
                        break;

                    case (RecordType.DataRecord):
                        // A record that begins after the end of the previous record starts a new
                        // block; a record that starts at or before that end is appended to the
                        // current block, even if it overlaps or goes backwards.
                        if (hexRecord.Address > blockBaseAddress)
                        {
                            // New block detected...
                            currentLinearBaseAddress = hexRecord.Address;
                        }                        
                        StoreBytes(extendedAddress + currentLinearBaseAddress, hexRecord.Data);
                        // End of the record just stored, e.g. offset 0x100 with 16 bytes gives
                        // 0x110, so a following record at 0x110 continues the same block.
                        blockBaseAddress = hexRecord.Address + hexRecord.Data.Length;
                        break;
                }
            }
        }

        /// <summary>
        /// Appends to the block at this address, creating it on first use; a full block throws from
        /// MemoryBlock.StoreBytes.
        /// </summary>
        void StoreBytes(int blockBaseAddress, byte[] bytes)
        {
            MemoryBlock memoryBlock = null;
            if (!this._blocks.TryGetValue(blockBaseAddress, out memoryBlock) || memoryBlock == null)
            {
                memoryBlock = new MemoryBlock();
                if (memoryBlock == null)
                {
                    throw new System.OutOfMemoryException("Unable to allocate memory for MemoryBlock instance.");
                }
                this._blocks[blockBaseAddress] = memoryBlock;
            }
            memoryBlock.StoreBytes(bytes);
        }
    }
}
