/*
 * Drives the bootloader of a DSPIC33FJ32MC304 over a communication port. It erases the program
 * area, packs hex data records into 256-byte rows, writes each row, and sends verify and reset
 * commands. Every command goes through the framing, checksum and retry helpers of the base Device
 * class. Each wrapper rethrows a CommunicationException from below with its own message, keeping
 * the original as the inner exception. WriteProgramMemory sends each record's Address as the row's
 * target, so it expects the word-addressed rows that CreateRowData builds.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Exceptions;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.DSPIC33F
{
    using Convert = System.Convert;

internal class DSPIC33FJ32MC304 : Device
    {
        #region Constants

        /// <summary>
        /// Memory addresses here count words of BytesPerAddress bytes. ProgramStartAddress to
        /// ProgramEndAddress is the range that EraseProgramMemory clears.
        /// </summary>
        internal const int UserMemorySpaceLowerAddress = 0x00000000;
        internal const int UserMemorySpaceUpperAddress = 0x007FFFFF;
        internal const int ProgramStartAddress = 0x00000000;
        internal const int ProgramEndAddress = 0x000057FF;
        internal const int BootloaderStartAddress = 0x00000400;
        /// <summary>
        /// EraseBlockSize is in bytes, so with two bytes per address one erase block spans 0x400
        /// addresses. WriteBlockSize is the byte length of every row that CreateRowData builds.
        /// </summary>
        internal const int EraseBlockSize = 0x00000800;
        internal const int BytesPerAddress = 2;
        /// <summary>
        /// Resends after a checksum error, so erase and verify make up to six attempts.
        /// </summary>
        internal const int NumberOfRetries = 5;
        internal const int WriteBlockSize = 256;

        #endregion

        #region Properties

        internal override int DeviceBytesPerAddress
        {
            get { return BytesPerAddress; }
        }

        internal override int DeviceEraseBlockSize
        {
            get { return EraseBlockSize; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 0 to 0x57FF at 2 bytes per address is 0xB000 bytes, which is 22 erase blocks of 0x800,
        /// sent as a single erase command.
        /// </summary>
        internal static void EraseProgramMemory(IReadWrite communicationPort)
        {
            try
            {
                EraseMemoryRange(communicationPort, ProgramStartAddress, ProgramEndAddress);
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException(String.Format("Failed to erase PIC program memory space. (Addresses {0:x} to {1:x})", ProgramStartAddress, ProgramEndAddress), ex);
            }
        }

        internal static void EraseMemoryRange(IReadWrite communicationPort, int startAddress, int endAddress)
        {
            try
            {

                // Supplies this chip's geometry and retry count to the shared block-splitting loop
                // in the base class.
                EraseMemoryRange(communicationPort, startAddress, endAddress, BytesPerAddress, EraseBlockSize, NumberOfRetries);
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException(String.Format("Failed to erase memory of PIC from address h{0:x} to h{1:x}", startAddress, endAddress), ex);
            }
        }

        /// <summary>
        /// The callback receives the number of rows written so far and the total number of rows.
        /// </summary>
        internal delegate void WriteProgress(int written, int totalToWrite);

        /// <summary>
        /// Stops at the first row that fails. The message counts that row and every row after it as
        /// unwritten: a failure on the third of ten rows reports 8 out of 10.
        /// </summary>
        internal void WriteProgramMemory(IReadWrite communicationPort, DataRecordCollection rowRecords)
        {
            foreach (DataRecord rowRecord in rowRecords)
            {
                try
                {
                    WriteProgramMemory(communicationPort, rowRecord);
                }
                catch (CommunicationException ex)
                {
                    throw new CommunicationException(String.Format("Failed to write {0} out of {1} row records.", (rowRecords.Count - rowRecords.IndexOf(rowRecord)), rowRecords.Count), ex);
                }
            }
        }

        internal static void WriteProgramMemory(IReadWrite communicationPort, DataRecordCollection rowRecords, WriteProgress callback)
        {
            foreach (DataRecord rowRecord in rowRecords)
            {
                try
                {
                    WriteProgramMemory(communicationPort, rowRecord);
                }
                catch (CommunicationException ex)
                {
                    throw new CommunicationException(String.Format("Failed to write {0} out of {1} row records.", (rowRecords.Count - rowRecords.IndexOf(rowRecord)), rowRecords.Count), ex);
                }

                // Called only after a row is accepted, so the first argument runs from 1 up to the
                // row count.
                callback((rowRecords.IndexOf(rowRecord) + 1), rowRecords.Count);
            }
        }

        /// <summary>
        /// Sends a framed packet of two zero bytes and reads no reply, so a write-only port is
        /// enough.
        /// </summary>
        internal static void Reset(IWrite communicationPort)
        {
            byte[] sendData = new byte[2];
            sendData[0] = 0x00;
            sendData[1] = 0x00;

            try
            {
                SendPacket(communicationPort, sendData, sendData.Length);
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send reset message.", ex);
            }
        }

        internal static void VerifyOK(IReadWrite communicationPort)
        {
            byte[] sendData = new byte[1];
            byte[] receivedData = new byte[262];
            sendData[0] = (byte)Bootloader.BootloaderCommands.VerifyOk;

            try
            {
                // Resends up to NumberOfRetries times on checksum errors. A timeout is rethrown
                // with its own message, while a CommunicationException raised after the retries
                // passes up unchanged. The reply bytes are discarded.
                SendGetPacket(communicationPort, sendData, sendData.Length, out receivedData, MaxPacketSize, NumberOfRetries);
            }
            catch (TimeoutException ex)
            {
                throw new TimeoutException("Failed to send Verify OK message.", ex);
            }
        }

        internal static void WriteProgramMemory(IReadWrite communicationPort, DataRecord rowRecord)
        {

            byte[] sendData=null;
            byte[] receivedData = new byte[262];

            // Packet layout is the command, a fixed 0x01, the row address as three little-endian
            // bytes, then the row data. A 256-byte row therefore gives 261 bytes before framing.
            sendData = new byte[(4 + (rowRecord.Data.Length) + 1)];

            sendData[0] = (byte)Bootloader.BootloaderCommands.WriteProgramMemory;
            sendData[1] = 0x01;
            // The address is split by masking and dividing: 0x012345 gives 0x45, 0x23, 0x01. Bits
            // above the lowest 24 are not sent.
            sendData[2] = Convert.ToByte(rowRecord.Address & 0x000000FF);
            sendData[3] = Convert.ToByte((rowRecord.Address & 0x0000FF00) / 0x00000100);
            sendData[4] = Convert.ToByte((rowRecord.Address & 0x00FF0000) / 0x00010000);
            rowRecord.Data.CopyTo(sendData, 5);
        
            try
            {
                // A retry count of 0 allows exactly one attempt, so a checksum error on the reply
                // ends in a CommunicationException.
                SendGetPacket(communicationPort, sendData, sendData.Length, out receivedData, MaxPacketSize, 0);
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to write program row record.", ex);
            }
        }

        /// <summary>
        /// Rounds a byte address down to the start of its 256-byte row, then halves it into a word
        /// address. For example, 0x1234 becomes 0x1200 and then 0x900.
        /// </summary>
        private static int WriteBlockWordAddress(int byteAddress)
        {
     
            int remainder = 0;

            remainder = byteAddress % WriteBlockSize;
            return (byteAddress - remainder) / 2;
         
        }

        /// <summary>
        /// Copies the bytes of each record, in order, into 256-byte rows whose Address is a word
        /// address. A row stays open across records, so consecutive records that land in the same
        /// row share it. A record that runs past a row's end is split, and its remainder starts a
        /// new row. A record with no data still opens a row if none is open.
        /// </summary>
        internal static DataRecordCollection CreateRowData(DataRecordCollection dataRecords)
        {
            DataRecord rowRecord = null;
            int rowIndex = 0;
            int rowStartAddress = 0;
            int rowEndAddress = 0;
            int index = 0;
            int rowAddress = 0;
            bool recordIsWrittenFlag = false;
            DataRecordCollection rowRecords = new DataRecordCollection();

            int numberOfBytes = 0;
            int remainingRowBytes = 0;

            foreach (DataRecord dataRecord in dataRecords)
            {
                recordIsWrittenFlag = false;
                index = 0;
                while (recordIsWrittenFlag == false)
                {
                    if (rowRecord == null)
                    {
                        rowAddress = WriteBlockWordAddress(dataRecord.Address + index);

                        rowRecord = new DataRecord(rowAddress);
                        // New rows start blank: every fourth byte is 0x00 and the rest are 0xFF.
                        // Bytes not covered by any record keep this pattern.
                        rowRecord.Data = new byte[WriteBlockSize];

                        for (int rowByteIndex = 0; rowByteIndex <= (WriteBlockSize - 1); rowByteIndex++)
                        {
                            if (((rowByteIndex + 1) % 4) == 0)
                            {
                                rowRecord.Data[rowByteIndex] = 0x00;
                            }
                            else
                            {
                                rowRecord.Data[rowByteIndex] = 0xFF;
                            }
                        }

                        rowIndex = 0;
                        // Converts the word address back to bytes so record byte positions can be
                        // tested against the row's range.
                        rowStartAddress = (rowAddress * BytesPerAddress);
                        rowEndAddress = (rowStartAddress + WriteBlockSize - 1);

                        rowRecords.Add(rowRecord);
                    }

                    // If the next byte to copy lies outside the open row, the row is dropped here.
                    // The next pass then opens the row that contains it.
                    if (((dataRecord.Address + index >= rowStartAddress) & (dataRecord.Address + index <= rowEndAddress)))
                    {
                        rowIndex = dataRecord.Address + index - rowStartAddress;

                        // Example: a 32-byte record at 0xF0 finds only 16 bytes left in the row at
                        // 0. The else branch copies those 16 and closes the row, and the next pass
                        // opens the row at byte 0x100 (word 0x80) for the other 16.
                        if ((rowRecord.Data.Length - rowIndex) >= (dataRecord.Data.Length - index))
                        {
                            numberOfBytes = (dataRecord.Data.Length - index);
                            Array.Copy(dataRecord.Data, index, rowRecord.Data, rowIndex, numberOfBytes);
                            rowIndex = rowIndex + numberOfBytes;
                            index = index + numberOfBytes;
                            recordIsWrittenFlag = true;
                        }
                        else
                        {
                            remainingRowBytes = rowRecord.Data.Length- rowIndex;
                            Array.Copy(dataRecord.Data, index, rowRecord.Data, rowIndex, remainingRowBytes);
                            rowIndex = rowIndex + remainingRowBytes;
                            index = index + remainingRowBytes;
                            rowRecord = null;
                        }
                    }
                    else
                    {
                        rowRecord = null;
                    }
                }
            }

            return rowRecords;
        }

        #endregion
    }
}
