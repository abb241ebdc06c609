/*
 * Talks to a PIC24F bootloader through framed packets and uses them to erase program memory.
 * SendPacket wraps a payload in two STX bytes and an ETX, puts DLE before any control byte and
 * appends a two's-complement checksum. GetPacket waits for two consecutive STX, removes escapes
 * until ETX and rejects a payload whose bytes, checksum included, do not sum to zero.
 * SendGetPacket pairs the two and resends after a checksum error, and EraseMemoryRange splits a
 * range into erase commands of at most 255 blocks built by ErasePIC.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.PIC24F
{
    using Convert = System.Convert;

    [Serializable()]
    public class BadCheckSumException : Exception
    {
        public BadCheckSumException() : base() { }
    }

    abstract class Device : FirmwareUpdateUtility.Device
    {
        /// <summary>
        /// Receive limit that ErasePIC passes to SendGetPacket; GetPacket throws OverflowException
        /// when its count of payload bytes reaches this value.
        /// </summary>
        public const int MaxPacketSize = 0x105;

        /// <summary>
        /// Gets the number of bytes per address.
        /// </summary>
        /// <remarks>In the PIC24 there are ***2 bytes per address ***</remarks>
        abstract internal int DeviceBytesPerAddress { get; }

        /// <summary>
        /// Gets the size of the erase block in bytes.
        /// </summary>
        /// <remarks>In the PIC24 there are ***512 bytes per erase block ***</remarks>
        abstract internal int DeviceEraseBlockSize { get; }

        /// <summary>
        /// Erases the specified memory range.
        /// </summary>
        internal static void EraseMemoryRange(IReadWrite communicationPort, int addressLow, int addressHigh, int bytesPerAddress, int eraseBlockSize, int numberOfRetries)
        {
            int address = 0;
            int numberOfPagesToErase = 0;

            // Addresses count in units of bytesPerAddress bytes and the range is inclusive at both
            // ends; each pass erases from the current address upward until the address passes
            // addressHigh.
            address = addressLow;
            while (address <= addressHigh)
            {
                // Rounds the remaining bytes up to whole blocks: address 0, addressHigh 0x3FF, 2
                // bytes per address and 512-byte blocks give (0x400 * 2) / 512 = 4 blocks.
                numberOfPagesToErase = (int)Math.Ceiling((decimal)((addressHigh - address + 1) * bytesPerAddress) / eraseBlockSize);
                // ErasePIC sends the block count as one byte, so a larger range is erased in
                // passes of 255 blocks.
                if (numberOfPagesToErase > 0xFF)
                {
                    numberOfPagesToErase = 0xFF;
                }

                try
                {
                    ErasePIC(communicationPort, address, numberOfPagesToErase, numberOfRetries);
                }
                catch (CommunicationException ex)
                {
                    // Wraps a failure from ErasePIC with the block count and the start address in
                    // hex.
                    throw new CommunicationException(string.Format("Failed to erase {0} blocks within the PIC at address h{1:x}", numberOfPagesToErase, address), ex);
                }

                // Moves past the blocks just erased, converting bytes back to addresses: 4 * 512 /
                // 2 = 1024, so the example ends at 0x400. After a capped pass the next one starts
                // 255 * 512 / 2 = 65280 addresses further on.
                address = address + (numberOfPagesToErase * eraseBlockSize / bytesPerAddress);
            }
        }

        /// <summary>
        /// Erases the PIC.
        /// </summary>
        /// <remarks>A block is 512 bytes and an address is two bytes.</remarks>
        internal static void ErasePIC(IReadWrite communicationPort, int address, int numberOfBlocks, int numberofRetrys)
        {
            // Payload is the command code, the block count, then the 24-bit start address low byte
            // first: address 0x012345 gives 0x45, 0x23, 0x01. Bits above 24 are dropped.
            byte[] byteData = new byte[5];
            byte[] receiveData = new byte[MaxPacketSize];

            byteData[0] = (byte)Bootloader.BootloaderCommands.EraseProgramMemory;
            byteData[1] = (byte)numberOfBlocks;
            byteData[2] = (byte)(address & 0xFF);
            byteData[3] = (byte)((address & 0xFF00) / 0x100);
            byteData[4] = (byte)((address & 0xFF0000) / 0x10000);

            SendGetPacket(communicationPort, byteData, 5, out receiveData, MaxPacketSize, numberofRetrys);
        }

        internal static void SendGetPacket(IReadWrite communicationPort, byte[] sendData, int sendNumberOfBytes, out byte[] receiveData, int receiveByteLimit, int numberOfRetries)
        {
            int count = 0;

            // Each pass sends the whole packet again before reading, so numberOfRetries 2 allows 3
            // attempts and the final message reports 3. Only a checksum error leads to another
            // attempt; any other exception leaves at once.
            do
            {
                SendPacket(communicationPort, sendData, sendNumberOfBytes);
                
                try
                {
                    GetPacket(communicationPort, out receiveData, receiveByteLimit);
                    return;
                }
                catch (ChecksumErrorException)
                {
                }

                count++;
            } while (count <= numberOfRetries);

            throw new CommunicationException(string.Format("Failed to send and get a data packet after {0} attempts", count));
        }

        internal static void GetPacket(IRead communicationPort, out byte[] data, int receiveByteLimit)
        {
            int bytesRead = 0;
            byte[] incomingBytes = new byte[1];
            int STXCount = 0; //Count the number of STX's encountered. A data packet should be proceeded by 2 STX characters
            bool receiveComplete = false;
            int checksum = 0;
            int receiveCount = 0;
            List<byte> receivedData = new List<byte>();
            List<byte> completeReceivedPacket = new List<byte>();

            do
            {
                communicationPort.Read(ref incomingBytes, 1, ref bytesRead);

                // A read that returns no bytes counts as a timeout, so a silent device ends the
                // wait with TimeoutException.
                if (bytesRead == 0) throw new TimeoutException("Timeout reading byte from communication port.");

                if (incomingBytes[0] == (byte)Bootloader.ControlCharacters.STX)
                {
                    STXCount++;
                }
                else
                {
                    STXCount = 0;
                }

                // Two STX in a row start a packet; any other byte resets the count, so bytes
                // before the start pair are discarded.
                if (STXCount == 2)
                {
                    receiveCount = 0;
                    completeReceivedPacket = new List<byte>();
                    completeReceivedPacket.Add((byte)Bootloader.ControlCharacters.STX);
                    completeReceivedPacket.Add((byte)Bootloader.ControlCharacters.STX);

                    while (receiveComplete == false)
                    {
                        bool escaped = false;
                        bytesRead = 0;
                        communicationPort.Read(ref incomingBytes, 1, ref bytesRead);
                        if (bytesRead == 0) throw new TimeoutException("Timeout reading byte from communication port.");
                        completeReceivedPacket.Add(incomingBytes[0]);

                        switch (incomingBytes[0])
                        {
                            case (byte)Bootloader.ControlCharacters.ETX:
                                receiveComplete = true;
                                break;

                            // The DLE itself is not kept: the next byte is read and taken as data
                            // even when it is STX, ETX or DLE.
                            case (byte)Bootloader.ControlCharacters.DLE: //The intander message has over flowed with data which is a "command word". 
                                escaped = true;
                                bytesRead = 0;
                                communicationPort.Read(ref incomingBytes, 1, ref bytesRead);
                                if (bytesRead == 0) throw new TimeoutException("Timeout reading byte from communication port.");
                                break;

                            // An unescaped STX inside a packet is skipped and enters neither the
                            // data nor the checksum.
                            case (byte)Bootloader.ControlCharacters.STX: //IT IS VERY UnLIKELY THAT STX WILL BE FOUND IN A COMMAND STREAM          

                                break;

                        }

                        // Payload bytes and the checksum are summed, so a valid packet sums to
                        // zero modulo 256; the last byte of the data returned is the checksum. An
                        // escaped STX or ETX is data too.
                        if (escaped | (!(incomingBytes[0] == (byte)Bootloader.ControlCharacters.STX) & !(incomingBytes[0] == (byte)Bootloader.ControlCharacters.ETX)))
                        {
                            checksum += incomingBytes[0];
                            receivedData.Add(incomingBytes[0]);
                            receiveCount++;
                            // The check runs after adding, so at most receiveByteLimit - 1 bytes,
                            // checksum included, are accepted.
                            if (receiveCount >= receiveByteLimit) throw new OverflowException("Data packet being read exceeds receive byte limit");
                        }
                    }

                    if (receiveComplete) break;
                }
            }
            while (true);


            // A checksum failure is raised as ChecksumErrorException, the one error that
            // SendGetPacket retries.
            if ((byte)(checksum & 0xFF) != 0x00) throw new ChecksumErrorException("Received data packet has an invalid checksum.");

            data = receivedData.ToArray();
        }

        internal static void SendPacket(IWrite communicationPort, byte[] packetData, int numberOfBytes)
        {
            List<byte> sendData = new List<byte>();
            // Summed over the unescaped payload bytes, so DLE prefixes do not count toward it.
            byte checkSum = 0x00;

            sendData.Add((byte)Bootloader.ControlCharacters.STX); //Send the two start codes
            sendData.Add((byte)Bootloader.ControlCharacters.STX);

            // Send data
            for (int i = 0; i <= numberOfBytes - 1; i++)
            {
                // Any payload byte equal to DLE, ETX or STX is preceded by DLE so the receiver
                // cannot take it for framing.
                switch (packetData[i])
                {
                    case (byte)Bootloader.ControlCharacters.DLE:
                    case (byte)Bootloader.ControlCharacters.ETX:
                    case (byte)Bootloader.ControlCharacters.STX:
                        sendData.Add((byte)Bootloader.ControlCharacters.DLE);
                        break;
                }

                sendData.Add(packetData[i]);
                checkSum += packetData[i];
            }
            
            // Send checksum
            checkSum = Convert.ToByte((~(checkSum & 0xFF) & 0xFF) + 0x01 & 0xFF);
            // The checksum is the two's complement of the sum, so payload plus checksum totals
            // zero modulo 256: a sum of 0x04 gives ~0x04 + 1 = 0xFC. It is escaped like any
            // payload byte.
            switch (checkSum)
            {
                case (byte)Bootloader.ControlCharacters.DLE:
                case (byte)Bootloader.ControlCharacters.ETX:
                case (byte)Bootloader.ControlCharacters.STX:
                    sendData.Add((byte)Bootloader.ControlCharacters.DLE);
                    break;
            }
            
            sendData.Add(checkSum);

            sendData.Add((byte)Bootloader.ControlCharacters.ETX); //Send the end code

            communicationPort.Write(sendData.ToArray(), 0, sendData.Count); //Send all of the data
        }
    }
}
