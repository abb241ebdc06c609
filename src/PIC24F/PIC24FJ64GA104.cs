using System;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.PIC24F
{
    [global::System.Serializable]
    public class ReadByteLimitException : Exception
    {
        public ReadByteLimitException() { }
    }

    [global::System.Serializable]
    public class ChecksumErrorException : Exception
    {
        public ChecksumErrorException(string message, Exception innerException) : base(message, innerException) { }
        public ChecksumErrorException(string message) : base(message) { }
        public ChecksumErrorException() { }
    }

    //Detailed information can be found in the PIC24FJ64GA104 Family Datasheet (DS25290)
    internal class PIC24FJ64GA104 : Device
    {
        //Memory Addresses
        //Even multiples of 2048 can be used for erasing flash blocks
        internal const int UserMemorySpaceLowerAddress = 0x000000;
        internal const int UserMemorySpaceUpperAddress = 0x7FFFFF;
        internal const int ProgramStartAddress = 0x000000; //Reset Start
        internal const int ProgramEndAddress = 0xABFF; //Last Program Memory Address
        internal const int BootloaderStartAddress = 0x000400;
        /// <summary>
        /// The device erases in blocks of 2048 bytes, four bytes per instruction word.
        /// </summary>
        internal const int EraseBlockSize = 512*4;
        internal const int BytesPerAddress = 2;
        internal const int NumberOfRetries = 5;
        /// <summary>
        /// A row is 256 bytes, which is 64 instruction words of four bytes each.
        /// </summary>
        internal const int WriteBlockSize = 64*4;
        /// <summary>
        /// The size of the smallest addressable word on the device.
        /// </summary>
        internal override int DeviceBytesPerAddress { get {return BytesPerAddress; } }
        /// <summary>
        /// The size of the smallest erasable block in the device. 
        /// </summary>
        internal override int DeviceEraseBlockSize { get { return EraseBlockSize; } }

        internal static void EraseProgramMemory(IReadWrite communicationPort)
        {
            try
            {
                // Wraps the generic range erase so the exception message names the program memory
                // range in hex.
                EraseMemoryRange(communicationPort, ProgramStartAddress, ProgramEndAddress);
            }
            catch (CommunicationException e)
            {
                throw new CommunicationException(String.Format("Failed to erase PIC program memory space. (Addresses {0:x} to {1:x})", ProgramStartAddress, ProgramEndAddress), e);
            }
        }

        internal static void EraseMemoryRange(IReadWrite communicationPort, int startAddress, int endAddress)
        {
            try
            {
                // Passes the device's fixed geometry and retry count to the shared erase routine.
                Device.EraseMemoryRange(communicationPort, startAddress, endAddress, BytesPerAddress, EraseBlockSize, NumberOfRetries);
            }
            catch (CommunicationException e)
            {
                throw new CommunicationException(String.Format("Failed to erase memory of PIC from address h{0:x} to h{1:x}", startAddress, endAddress), e);
            }
        }


        internal void WriteProgramMemory(IReadWrite communicationPort, DataRecordCollection rowRecords)
        {
            foreach (var row in rowRecords)
            {
                try
                {
                    WriteProgramMemory(communicationPort, row);
                }
                catch (CommunicationException e)
                {
                    // The remaining count comes from IndexOf, which assumes each row instance
                    // appears only once in the collection.
                    throw new CommunicationException(String.Format("Failed to write {0} out of {1} row records.", (rowRecords.Count - rowRecords.IndexOf(row)), rowRecords.Count), e);
                }
            }
        }

        internal delegate void WriteProgress(int written, int totalToWrite);
        internal static void WriteProgramMemory(IReadWrite communicationPort, DataRecordCollection rowRecords, WriteProgress callback)
        {
            foreach (var row in rowRecords)
            {
                try
                {
                    WriteProgramMemory(communicationPort, row);
                }
                catch (CommunicationException e)
                {
                    throw new CommunicationException(String.Format("Failed to write {0} out of {1} row records.", (rowRecords.Count - rowRecords.IndexOf(row)), rowRecords.Count), e);
                }
                // Reports progress only after a row is written successfully, as a 1-based count
                // out of the total.
                callback(rowRecords.IndexOf(row) + 1, rowRecords.Count);
            }
        }

        internal static void Reset(IWrite communicationPort)
        {
            byte[] txPacket = new byte[2];

            // Both bytes are zero, so the packet holds only the command and a zero argument.
            txPacket[0] = 0x00; //PICbootCommands.RESET;
            txPacket[1] = 0x00;

            try
            {
                Device.SendPacket(communicationPort, txPacket, txPacket.Length);
            }
            catch (CommunicationException e)
            {
                throw new CommunicationException("Failed to send reset message.", e);
            }
        }

        internal static void VerifyOK(IReadWrite communicationPort)
        {
            byte[] txPacket = new byte[1];
            byte[] rxPacket = new byte[262];

            txPacket[0] = (byte)Bootloader.BootloaderCommands.VerifyOk;

            try
            {
                // The reply buffer is replaced by the out parameter, so the 262-byte allocation is
                // never read.
                Device.SendGetPacket(communicationPort, txPacket, txPacket.Length, out rxPacket, MaxPacketSize, NumberOfRetries);
            }
            catch (TimeoutException e)
            {
                throw new TimeoutException("Failed to send Verify OK message.", e);
            }

        }

        internal static void WriteProgramMemory(IReadWrite communicationPort, DataRecord rowRecord)
        {
            byte[] txPacket = null;
            byte[] rxPacket = new byte[262];

            // The packet is a five-byte header followed by the row data, because the data copy
            // starts at index 5.
            txPacket = new byte[4 + rowRecord.Data.Length + 1];

            txPacket[0] = (byte)Bootloader.BootloaderCommands.WriteProgramMemory;
            txPacket[1] = 0x01; //enable modify bootloader
            txPacket[2] = (byte)((rowRecord.Address & 0x000000FF) >> 0); //LSB of address
            // Dividing by WriteBlockSize (256) is the same as shifting right 8 bits, so this byte
            // is bits 8 to 15 of the address.
            txPacket[3] = (byte)((rowRecord.Address & 0x0000FF00) / WriteBlockSize);
            // Dividing by 0x10000 takes bits 16 to 23 of the address.
            txPacket[4] = (byte)((rowRecord.Address & 0x00FF0000) / 0x10000);

            rowRecord.Data.CopyTo(txPacket, 5);

            try
            {
                // Zero retries here, unlike erase and verify, so a failed row write fails at once.
                Device.SendGetPacket(communicationPort, txPacket, txPacket.Length, out rxPacket, MaxPacketSize, 0);
            }
            catch (CommunicationException e)
            {
                throw new CommunicationException("Failed to write program row record.", e);
            }

        }

        /// <summary>
        /// Rounds a byte address down to the start of its 256-byte row and halves it into a word
        /// address. For example, byte address 0x1234 gives 0x1200, then 0x900.
        /// </summary>
        private static int WriteBlockWordAddress(int byteAddress)
        {
            int remainder = 0;
            remainder = byteAddress % WriteBlockSize;
            return (byteAddress - remainder) / 2;
        }

        /// <summary>
        /// Packs the data records into 256-byte rows aligned to row boundaries. The records must be
        /// sorted by address, or rows for the same address get duplicated.
        /// </summary>
        internal static DataRecordCollection CreateRowData(DataRecordCollection dataRecords)
        {
            DataRecord row = null;
            int rowIndex = 0;
            int rowLowerAddress = 0;
            int rowUpperAddress = 0;

            int bytesWritten = 0;
            bool dataRecordFullyWritten = false;

            DataRecordCollection rowRecords = new DataRecordCollection();
            int numberOfBytesToCopy = 0;

            int dataRowStartAddress = 0;

            //This expects data records to be sorted lowest to highest
            foreach (var dataRecord in dataRecords)
            {
                //While loop
                dataRecordFullyWritten = false;
                bytesWritten = 0;

                while (dataRecordFullyWritten == false)
                {
                    //If row == null then we need to create a new row and write the new data to this row.
                    if (row == null)
                    {
                        //New row needs to be created now
                        dataRowStartAddress = WriteBlockWordAddress(dataRecord.Address + bytesWritten);

                        row = new DataRecord(dataRowStartAddress); //Start address for row (write block start)
                        row.Data = new byte[WriteBlockSize];
                        // Bytes not covered by data stay 0xFF, and every fourth byte is 0x00,
                        // because each four-byte slot holds a 24-bit instruction plus a zero
                        // phantom byte.
                        for (int i = 0; i <= (WriteBlockSize - 1); i++) //Default to NOP
                        {
                            if ((i + 1) % 4 == 0) row.Data[i]=0x00; // EVERY 4TH BYTE MUST BE 0x00 i.e. DOCUMENT PROGRAMMING SPECIFICATION
                            else row.Data[i]=0xff;
                        }

                        rowIndex = 0;
                        // Converts the word address back to a byte address so it can be compared
                        // with the record addresses.
                        rowLowerAddress = dataRowStartAddress * BytesPerAddress;
                        rowUpperAddress = rowLowerAddress + WriteBlockSize - 1;

                        rowRecords.Add(row);
                    }

                    //Copy bytes as needed until current data record is copied or the row is full.
                    if ((dataRecord.Address + bytesWritten) >= rowLowerAddress & (dataRecord.Address + bytesWritten) <= rowUpperAddress) //Address is within the range of the current row.
                    {
                        rowIndex = (dataRecord.Address + bytesWritten) - rowLowerAddress;

                        // Checks whether the rest of the record fits in the space left in the row.
                        if ((row.Data.Length - rowIndex) >= (dataRecord.Data.Length - bytesWritten))
                        {
                            //Copy and finish with this data record.
                            numberOfBytesToCopy = dataRecord.Data.Length - bytesWritten;

                            Array.Copy(dataRecord.Data, bytesWritten, row.Data, rowIndex, numberOfBytesToCopy);

                            rowIndex += numberOfBytesToCopy;
                            bytesWritten += numberOfBytesToCopy;
                            dataRecordFullyWritten = true;

                        }
                        else
                        {
                            //Copy until the row is filled and leave dataRecordFullyWritten = false
                            numberOfBytesToCopy = row.Data.Length - rowIndex; //Fill the remainder of the row

                            Array.Copy(dataRecord.Data, bytesWritten, row.Data, rowIndex, numberOfBytesToCopy);

                            rowIndex += numberOfBytesToCopy;
                            bytesWritten += numberOfBytesToCopy;

                            // The record spills into the next row. The loop goes round again and
                            // opens a row at the next boundary.
                            row = null; //We've filled a row so force a new row to be created.
                        }
                    }
                    else
                    {
                        //Address is not within this row so force a new row to be created.
                        row = null;
                    }
                }
            }

            return rowRecords;

        }


    }
}
