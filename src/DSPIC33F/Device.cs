/*
 * Implements the bootloader packet protocol shared by dsPIC33F devices. SendPacket frames a
 * command between two STX bytes and one ETX, escaping control bytes with DLE and appending a
 * checksum. GetPacket reads one such frame back and checks its sum, and SendGetPacket pairs the
 * two, resending on checksum failure. EraseMemoryRange splits an address range into erase commands
 * built by ErasePIC. Derived classes supply the bytes per address and the erase block size.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Exceptions;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.DSPIC33F
{
    using Convert = System.Convert;

internal abstract class Device : FirmwareUpdateUtility.Device
    {

        #region Constants

        /// <summary>
        /// Receive limit for GetPacket. Reading throws an OverflowException when the count of data
        /// bytes, including the checksum byte, reaches this value, so at most 260 are accepted.
        /// </summary>
        public const int MaxPacketSize = 261;
        #endregion

        #region Private Methods

        internal static void EraseMemoryRange(IReadWrite communicationPort, int addressLow, int addressHigh, int bytesPerAddress, int eraseBlockSize, int numberOfRetries)
        {
            int address = 0;
            int numberOfBlocks = 0;
            address = addressLow;
            while (address <= addressHigh)
            {
                // Rounds the remaining range, in bytes, up to whole erase blocks. The decimal cast
                // keeps the division exact before Math.Ceiling.
                numberOfBlocks = (int) Math.Ceiling((decimal) (addressHigh - address + 1) * bytesPerAddress / eraseBlockSize);
                // The block count travels in one byte of the command, so one command erases at
                // most 255 blocks and longer ranges loop.
                if (numberOfBlocks > 255)
                {
                    numberOfBlocks = 255;
                }
                try
                {
                    ErasePIC(communicationPort, address, numberOfBlocks, numberOfRetries);
                }
                catch (CommunicationException ex)
                {
                    throw new CommunicationException(String.Format("Failed to erase {0} blocks within the PIC at address h{1:x}", numberOfBlocks, address), ex);
                }
                // Advances by the erased blocks, counted in addresses. For 0 to 0x57FF with 2
                // bytes per address and 0x800-byte blocks, 22 blocks move the address to 0x5800
                // and end the loop. Because the count rounds up, the last command can erase past
                // addressHigh up to a block boundary.
                address = address + (numberOfBlocks * eraseBlockSize/bytesPerAddress);
            }
        }

        internal static void ErasePIC(IReadWrite communicationPort, int address, int numberOfBlocks, int numberofRetrys)
        {
            // Command layout is the erase command, the block count, then the start address as
            // three little-endian bytes.
            byte[] sendPacket = new byte[5];

            byte[] receivePacket = new byte[MaxPacketSize];

            sendPacket[0] = (byte)Bootloader.BootloaderCommands.EraseProgramMemory;
            sendPacket[1] = Convert.ToByte(numberOfBlocks);
            sendPacket[2] = Convert.ToByte(address & 0x000000FF);
            sendPacket[3] = Convert.ToByte((address & 0x0000FF00) / 0x00000100); 
            sendPacket[4] = Convert.ToByte((address & 0x00FF0000) / 0x00010000); 


            // The reply content is not used; the call only has to return a frame with a valid
            // checksum.
            SendGetPacket(communicationPort, sendPacket, sendPacket.Length, out receivePacket, MaxPacketSize, numberofRetrys);
        }

        internal static void SendGetPacket(IReadWrite communicationPort, byte[] sendData, int sendNumberOfBytes, out byte[] receiveData, int receiveByteLimit, int numberOfRetries)
        {
            // Counts checksum failures, so numberOfRetries of n allows at most n + 1 attempts.
            // Timeouts and overflows from GetPacket are not caught and end the call at once.
            int transmitsAttempted = 0;

            do
            {
                // The whole packet is sent again on every attempt, not only the first time.
                SendPacket(communicationPort, sendData, sendNumberOfBytes);
                try
                {
                    GetPacket(communicationPort, out receiveData, receiveByteLimit);
                }
                catch (ChecksumErrorException)
                {
                    transmitsAttempted = transmitsAttempted + 1;
                    continue;
                }
                return;
            }
            while (transmitsAttempted <= numberOfRetries);
            // Reached only when every attempt failed its checksum.
            throw new CommunicationException(String.Format("Failed to send and get a data packet after {0} attempts", transmitsAttempted));
        }

        internal static void GetPacket(IRead communicationPort, out byte[] data, int receiveByteLimit)
        {
            int bytesread = 0;
            byte[] packetSnippet = new byte[1];

            // Counts consecutive STX bytes; any other byte resets it. A frame starts only after
            // two STX in a row, and bytes before that are skipped.
            int count = 0;
            int checksum = 0;
            int currentDataByteCount=0;
            List<byte> receivedData=new List<byte>();
            List<byte> completeReceivedPacket = new List<byte>();

            while (true)
            {
               // Each read asks for one byte. A read that returns zero bytes is treated as a
               // timeout.
               communicationPort.Read(ref packetSnippet, 1, ref bytesread);

               if (bytesread == 0)
               {
                   throw new TimeoutException("Timeout reading byte from communication port.");
               }
               if (packetSnippet[0] == (byte)Bootloader.ControlCharacters.STX)
               {
                   count++;
               }
               else
               {
                   count = 0;
               }
               if (count == 2)
               {
                   currentDataByteCount = 0;

                   
                   // Holds the raw frame, including framing and escape bytes. Only receivedData is
                   // returned.
                   completeReceivedPacket=new List<byte>();
                   
                   completeReceivedPacket.Add((byte)Bootloader.ControlCharacters.STX);
                   completeReceivedPacket.Add((byte)Bootloader.ControlCharacters.STX);

                   bool endOfPacketFlag = false;

                   while (!endOfPacketFlag)
                   {
                       bool escaped = false;
                       bytesread = 0;
                       communicationPort.Read(ref packetSnippet, 1, ref bytesread);
                       if (bytesread == 0)
                       {
                           throw new TimeoutException("Timeout reading byte from communication port.");
                       }
                       completeReceivedPacket.Add(packetSnippet[0]);

                       switch (packetSnippet[0])
                       {
                           case (byte)Bootloader.ControlCharacters.ETX:

                               endOfPacketFlag = true;
                               break;

                           // DLE makes the next byte a literal. That byte overwrites the buffer
                           // and sets escaped, so a following STX, ETX or DLE is kept as data
                           // instead of ending the frame. The DLE itself is not kept.
                           case (byte)Bootloader.ControlCharacters.DLE:

                               escaped = true;
                               bytesread = 0;

                               communicationPort.Read(ref packetSnippet, 1, ref bytesread);

                               if (bytesread == 0)
                               {
                                   throw new TimeoutException("Timeout reading byte from communication port.");
                               }

                               break;
                       }
                       // Unescaped 0x55 and 0x04 are framing bytes and are excluded from the sum
                       // and the data. An escaped literal of the same value is data.
                       if (escaped | (!(packetSnippet[0] == (byte)Bootloader.ControlCharacters.STX) & !(packetSnippet[0] == (byte)Bootloader.ControlCharacters.ETX)))
                       {
                           // The sum includes the sender's trailing checksum byte, which also
                           // remains as the last element of the returned data.
                           checksum = checksum + packetSnippet[0];
                           receivedData.Add(packetSnippet[0]);
                           currentDataByteCount = currentDataByteCount + 1;

                           if (currentDataByteCount >= receiveByteLimit)
                           {
                               throw new OverflowException("Data packet being read exceeds receive byte limit");
                           }
                       }

                   }
                   // Only one frame is read per call; reading stops at its ETX.
                   if (endOfPacketFlag)
                   {
                       break;
                   }
               }
            }
            // A valid frame sums to zero modulo 256, matching the two's complement that SendPacket
            // appends.
            if (!((byte)(checksum & 0xFF) == 0x00))
            {
                throw new ChecksumErrorException("Received data packet has an invalid checksum.");
            }
            else
            {
                data = receivedData.ToArray();
            }

            
        }

        internal static void SendPacket(IWrite communicationPort, byte[] packetData, int numberOfBytes)
        {
            List<byte> writePacket = new List<byte>();
            int checksum = 0;
            byte checksumByte = 0;

            writePacket.Add((byte)Bootloader.ControlCharacters.STX);
            writePacket.Add((byte)Bootloader.ControlCharacters.STX);

            // Any byte equal to ETX, DLE or STX is preceded by DLE. The checksum uses the
            // unescaped value, matching what GetPacket sums after removing escapes.
            for (int dataCount = 0; dataCount <= (numberOfBytes - 1); dataCount++)
            {
                switch (packetData[dataCount])
                {
                    case (byte)Bootloader.ControlCharacters.ETX:
                    case (byte)Bootloader.ControlCharacters.DLE:
                    case (byte)Bootloader.ControlCharacters.STX:
                        writePacket.Add((byte)Bootloader.ControlCharacters.DLE);
                       break;
                    default:

                        break;
                }
                writePacket.Add(packetData[dataCount]);
                checksum = checksum + packetData[dataCount];

            }
         
            // Two's complement of the sum's low byte. For example, a sum of 0x1234 has low byte
            // 0x34, which inverts to 0xCB and becomes 0xCC after adding one; 0x34 + 0xCC = 0x100,
            // which is zero modulo 256. A low byte of 0 gives 0x100, which masks back to 0.
            checksumByte = Convert.ToByte((((~(Convert.ToByte(checksum & 0xFF)) & 0xFF))+1) & 0xFF);
            // The checksum byte is escaped by the same rule as the data bytes.
            switch (checksumByte)
            {
                case (byte)Bootloader.ControlCharacters.ETX:
                case (byte)Bootloader.ControlCharacters.DLE:
                case (byte)Bootloader.ControlCharacters.STX:
                    writePacket.Add((byte)Bootloader.ControlCharacters.DLE);
                   break;

                default:

                   break;
            }
            writePacket.Add(checksumByte);
            
            writePacket.Add((byte)Bootloader.ControlCharacters.ETX);

            // The complete frame is written in a single call.
            communicationPort.Write(writePacket.ToArray(), 0, writePacket.Count);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each chip class supplies its own addressing and erase geometry through these properties.
        /// </summary>
        internal abstract int DeviceBytesPerAddress { get; }
        internal abstract int DeviceEraseBlockSize { get; }

        #endregion
    }
}
