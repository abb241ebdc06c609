using System;

// Project specific namespaces...
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;


// Reprogramming scheme specific namespaces...
using System.Collections.Generic;
using System.IO;

// Sub namespace of: Thorlabs.MotionControl.FirmwareUpdateUtility;
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.ReprogrammingSchemes.dsPIC33E
{
    using Thorlabs.MotionControl.FirmwareUpdateUtility.Interfaces;
    using Convert = System.Convert;

    /// <summary>
    /// Bootloader scheme that streams the HEX file lines themselves, in batches, inside SOH/EOT
    /// framed packets with a CRC-16 trailer and DLE escaping.
    /// </summary>
    internal class dsPIC33EPXXXMC20X : IReprogrammingScheme
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="dsPIC33EPXXXMC20X"/> class.
        /// </summary>
        /// <param name="hexFileName">Name of the hex file.</param>
        public dsPIC33EPXXXMC20X(string hexFileName)
        {
            _hexFileName = hexFileName;
        }

        #region Commands
        private const byte READ_BOOT_INFO = 0x01;
        private const byte ERASE_FLASH = 0x02;
        private const byte JMP_TO_APP = 0x05;
        private const byte READ_CRC = 0x04;
        private const byte PROGRAM_FLASH = 0x03;
        #endregion

        private const byte SOH = 0x01;
        private const byte EOT = 0x04;
        private const byte DLE = 0x10;

        string _hexFileName = string.Empty;
        string[] _hexFileEntries;

        int _indexOfHexRecordToSend;
        /// <summary>
        /// Each batch holds at most this many non-empty HEX lines; the whole batch travels as one
        /// packet after the command byte.
        /// </summary>
        int _hexFileEntriesPerPacket = 11; // Override/change this as needed (maximum 11)...

        /// <summary>
        /// Nibble lookup table for CRC-16 with polynomial 0x1021, processing four bits per step.
        /// </summary>
        UInt16[] _crc_table = { 0x0000, 0x1021, 0x2042, 0x3063,
                0x4084, 0x50A5, 0x60C6, 0x70E7,
                0x8108, 0x9129, 0xA14A, 0xB16B,
                0xC18C, 0xD1AD, 0xE1CE, 0xF1EF
        };

        /// <summary>
        /// Receive state persists across ReadPacket calls, so a packet split over several reads is
        /// reassembled; the buffer holds at most 1000 unescaped bytes per packet.
        /// </summary>
        byte[] _readBuffer = new byte[1000];
        uint _readBufferLength = 0;
        bool _escaped = false;
        bool _packetStarted = false;


        DataRecordCollection IReprogrammingScheme.CreateRowData(DataRecordCollection dataRecords)
        {
            // The PIC devices require 64-byte "rows",
            //  therefore allow for the sending of 64-byte (or greater) blocks of data (i.e., rows)...
            return null;
        }


        void IReprogrammingScheme.EraseProgramMemory(IReadWrite communicationPort)
        {
            byte[] bytesReceived = null;
            // The device acknowledges the erase by echoing the command byte as the first payload
            // byte; up to three send attempts are made.
            SendPacketAndRead(communicationPort, new byte[] { ERASE_FLASH }, sizeof(byte), out bytesReceived, 3);
            if ((bytesReceived == null) ||
                (bytesReceived.Length == 0) ||
                (bytesReceived[0] != ERASE_FLASH))
            {
                throw new Exception("Unexpected response from device");
            }
        }


        void IReprogrammingScheme.LoadProgram()
        {
            if (String.IsNullOrEmpty(_hexFileName))
            {
                throw new Exception("Invalid HEX filename");
            }

            try
            {
                // The file is kept as raw text lines; each line is parsed only when its batch is
                // sent.
                _hexFileEntries = File.ReadAllLines(_hexFileName);
            }
            catch (Exception exc)
            {
                throw new HexFileReadException("Unable to read ", _hexFileName, exc);
            }

            if (_hexFileEntries == null ||
                _hexFileEntries.Length == 0)
            {
                throw new HexFileReadException("HEX file is empty", _hexFileName, null);
            }
        }


        void IReprogrammingScheme.Reset(IWrite communicationPort)
        {
            // Sent without waiting for a reply, since the device leaves the bootloader.
            SendPacket(communicationPort, new byte[] { JMP_TO_APP }, sizeof(byte));
        }


        void IReprogrammingScheme.VerifyOK(IReadWrite communicationPort)
        {
            // Not implemented ...
        }


        // Writes bytes sent to communications port
        void IReprogrammingScheme.WriteProgramMemory(IReadWrite communicationPort, DataRecordCollection rowRecords, Reprogrammer.WriteProgress writeProgressCallback )
        {
            // Restarting at the first line means each call sends the whole file again.
            _indexOfHexRecordToSend = 0;
            // The loop body is empty on purpose; every pass sends one batch and the condition is
            // true while lines remain.
            do
            {
                // Send a batch/packet of hex records together with the program memory write command...
                // Send/write the "next" batch of hex records until all have been sent...
            }
            while (WriteNextHexRecordBatch(communicationPort, writeProgressCallback));
        }


        static void LogToDebugOutput(DateTime occuredAt, string textToOutput)
        {
        }


        // Building packet...
        void AddTxByte(byte newByte, ref byte[] txBuffer, ref uint txBufferLength)
        {
            // Exit if the destination buffer (txBuffer) is null...
            if (txBuffer == null)
            {
                return;
            }

            // If this is a control character,
            //  stuff a DLE character first...
            switch (newByte)
            {
                case SOH:
                case EOT:
                case DLE:
                    // Escape/Use DLE character preceded byte data (or in other words:
                    //  It is forbidden to use the control characters (SOH, EOT, and DLE) when transmitting data after the header, 
                    //  therefore, should the CRC or a part of the transmitted software contain one of the control 
                    //  characters the sender adds a DLE character before it. 
                    //  The receiver knows that a DLE-data sequence is an escape sequence, and therefore ignores the DLE.)...
                    txBuffer[txBufferLength++] = DLE;
                    break;
            }

            // Store the byte to transmit in the provided destination buffer...
            txBuffer[txBufferLength++] = newByte;
        }

        /// <summary>
        /// Builds the transmit packet.
        /// </summary>
        /// <param name="userBytes">The user bytes.</param>
        /// <param name="userBytesCount">The user bytes count.</param>
        /// <param name="txPacket">The tx packet.</param>
        /// <param name="txPacketLength">Length of the tx packet.</param>
        void BuildTxPacket(byte[] userBytes, uint userBytesCount, out byte[] txPacket, out uint txPacketLength)
        {
            // Maximum possible length of transmit packet [packets[SOH + user_bytes (escaped, possibly) + CRC_LSB (escaped, possibly) + CRC_MSB (escaped, possibly) + EOT]
            //  where MAXIMUM POSSIBLE LENGTH = [(User_data_length + crc_lower byte + crc_upper byte) * 2 (maximum possible length of packet due to DLE character escape
            //  which may not be needed but can be used by the receiver to help delineate data) + SOH control byte + EOT control byte]
            txPacket = new byte[((userBytesCount + 2) * 2) + 2];
            txPacketLength = 0;

            // Exit if txPacket is null (no memory was allocated during previous creation of the data buffer)...
            if (txPacket == null)
            {
                return;
            }

            // Calculate/form the crc for the data being transmitted...
            UInt16 crc = CalculateCrc(userBytes, 0, userBytesCount - 1);

            // Write the start of header byte...
            txPacket[txPacketLength++] = SOH;

            unchecked
            {
                // Add the user data to the data being transmitted...
                for (int i = 0; i < userBytesCount; )
                {
                    AddTxByte(userBytes[i++], ref txPacket, ref txPacketLength);
                }

                // Add the crc_lower byte data to the data being transmitted...
                AddTxByte(LSB(crc), ref txPacket, ref txPacketLength);

                // Add the crc_upper byte data to the data being transmitted...
                AddTxByte(MSB(crc), ref txPacket, ref txPacketLength);

                // Write the end of header byte...
                txPacket[txPacketLength++] = EOT;
            }

        }

        UInt16 CalculateCrc(byte[] data, uint startIndex, uint endIndex)
        {
            UInt16 crc = 0;

            // Each byte feeds two table steps, high nibble first, then low nibble.
            for (uint count = startIndex; count <= endIndex; count++)
            {
                UInt32 index = (UInt32)((crc >> 12) ^ (data[count] >> 4));
                crc = (UInt16)(_crc_table[index & 0xf] ^ (crc << 4));

                index = (UInt32)((crc >> 12) ^ data[count]);
                crc = (UInt16)(_crc_table[index & 0xf] ^ (crc << 4));
            }

            return (UInt16)(crc & 0xFFFF);
        }

        /// <summary>
        /// Expects the unescaped frame: SOH, payload, CRC low, CRC high, EOT.
        /// </summary>
        bool IsPacketValid(byte[] packet, uint packetLength)
        {
            // Exit if the packet is null or too short to hold the SOH, crc_lower, crc_upper, and EOT bytes...
            if (packet == null || packetLength < 4)
            {
                return false;
            }
            // Calculate the CRC of the packet...
            UInt16 crc = CalculateCrc(packet, 1, packetLength - 4); // Exclude the SOH, crc_lower, crc_upper, and EOT bytes...

            // Ensure the CRC sends Least Significant Byte first, Most Significant Byte second...
            if (((ushort)((packet[packetLength - 2] << 8) & 0xFF00 /* Left shift by byte*/ | (packet[packetLength - 3] & 0x00FF)/*bitmask/OR*/) == crc))
            {
                return true;
            }

            return false;
        }

        byte LSB(UInt16 data)
        {
            return (byte)(data & 0x00FF);
        }

        byte MSB(UInt16 data)
        {
            return (byte)((data & 0xFF00) >> 8);
        }

        bool ReadPacket(IReadWrite communicationPort, out byte[] resultBuffer)
        {
            resultBuffer = null;
            if (communicationPort == null)
                return false;

            int bytesRead = 0;

            byte[] dataBuffer = new byte[1];
            bool eotReceived = false;
            DateTime dtStart = DateTime.Now;
            do
            {
                communicationPort.Read(ref dataBuffer, dataBuffer.Length, ref bytesRead, 5000);

                for (int dataBufferIndex = 0; dataBufferIndex < bytesRead; dataBufferIndex++)
                {
                    byte dataByte = dataBuffer[dataBufferIndex];
                    bool transferDataByte = false;
                    // The byte after a DLE is stored as data even if it equals SOH, EOT or DLE;
                    // outside a packet it is dropped.
                    if (_escaped)
                    {
                        _escaped = false;
                        if (_packetStarted)
                        {
                            transferDataByte = true;
                        }
                    }
                    else
                    {
                        switch (dataByte)
                        {
                            case (SOH): // Start of Header
                                _packetStarted = true;
                                // A fresh SOH discards any partial packet, so framing recovers
                                // after noise or a lost EOT.
                                _readBufferLength = 0;
                                transferDataByte = true;
                                break;

                            case (EOT): // End of Header
                                if (_packetStarted)
                                {
                                    eotReceived = true;
                                    transferDataByte = true;
                                }
                                break;

                            case (DLE):
                                _escaped = true;
                                break;

                            default:
                                // If packet started transfer received data byte...
                                if (_packetStarted)
                                {
                                    transferDataByte = true;
                                }
                                break;
                        }
                    }

                    if (transferDataByte)
                    {
                        // No bounds check: a frame longer than the 1000-byte buffer would throw
                        // here.
                        _readBuffer[_readBufferLength++] = dataByte;
                    }

                    if (eotReceived)
                    {
                        // Framing resets on every EOT, so a packet that fails the CRC check is
                        // discarded and reading ends for this attempt.
                        _packetStarted = false;
                        eotReceived = false;

                        LogToDebugOutput(DateTime.Now, @"Read (" + _readBufferLength.ToString() + " bytes): " + BitConverter.ToString(_readBuffer, 0, (int)_readBufferLength));

                        if (IsPacketValid(_readBuffer, _readBufferLength))
                        {
                            // Filter out the unwanted bytes such as CRC lower byte and upper byte...
                            resultBuffer = new byte[_readBufferLength - 4];
                            if (resultBuffer != null)
                            {
                                int transferCount = 0;
                                // Copies indices 1 to length-4, which drops SOH, the two CRC bytes
                                // and EOT.
                                for (int count = 1; count < _readBufferLength - 3; count++)
                                {
                                    resultBuffer[transferCount] = _readBuffer[count];
                                    transferCount++;
                                }

                                return true;
                            }
                        }
                    }
                }
            }
            while (!eotReceived && !ReadTimeExceeded(dtStart));
            return false;
        }


        bool ReadTimeExceeded(DateTime dtStart)
        {
            // Do not exceed x milliseconds from starting time...
            return (DateTime.Now - dtStart).TotalMilliseconds >= 5000; // 5 seconds...
        }


        // Sends packet containing same header/protocol information that PIC firmware uses...
        void SendPacket(IWrite communicationPort, byte[] userBytes, uint userBytesCount)
        {
            byte[] txPacket;
            uint txPacketLength;
            BuildTxPacket(userBytes, userBytesCount, out txPacket, out txPacketLength);
            communicationPort.Write(txPacket, 0, (int)txPacketLength);
        }


        void SendPacketAndRead(IReadWrite communicationPort, byte[] userBytes, uint userBytesCount, out byte[] receiveData, uint numberOfAttempts)
        {
            byte[] txPacket;
            uint txPacketLength;
            BuildTxPacket(userBytes, userBytesCount, out txPacket, out txPacketLength);
            // The same built packet is resent on every attempt; after the last failure a
            // CommunicationException is thrown.
            for (int count = 1; count <= numberOfAttempts; count++)
            {
                communicationPort.Write(txPacket, 0, (int)txPacketLength);
                if (ReadPacket(communicationPort, out receiveData))
                {
                    return;
                }
                LogToDebugOutput(DateTime.Now, "Read timeout");
            }
            throw new CommunicationException(@"Failed to send and receive a data packet after " + numberOfAttempts.ToString() + @" attempts");
        }

        void UpdateWriteProgress(Reprogrammer.WriteProgress writeProgressCallback)
        {
            if (writeProgressCallback != null)
            {
                // Progress counts file lines, including blank ones that are skipped, so the total
                // equals the file's line count.
                writeProgressCallback(_indexOfHexRecordToSend + 1, _hexFileEntries.Length);
            }
        }

        #region Communication Methods
        bool WriteNextHexRecordBatch(IReadWrite communicationPort, Reprogrammer.WriteProgress writeProgressCallback)
        {
            // Formulate a list of hex records, then write that list to the device..
            List<string> hexRecords = new List<string>(); ;

            // Take/gather the next "x" (_hexFileEntriesPerPacket) hex lines from the hex file,
            //  where x = the number of hex file entries that can be sent per packet...
            int numberOfRecordsThatCanBeSentPerPacket = _hexFileEntriesPerPacket;
            while ((numberOfRecordsThatCanBeSentPerPacket > 0) && (_indexOfHexRecordToSend < _hexFileEntries.Length))
            {
                UpdateWriteProgress(writeProgressCallback);
                string hexFileEntry = _hexFileEntries[_indexOfHexRecordToSend];
                // Drops the first character, the leading ':' of a HEX record; the rest is the
                // record's hex digits including its checksum.
                string hexLineString = hexFileEntry.Length > 0 ? hexFileEntry.Substring(1) : string.Empty;
                if (hexLineString.Length != 0)
                {
                    hexRecords.Add(hexLineString);
                    numberOfRecordsThatCanBeSentPerPacket--;
                }
                _indexOfHexRecordToSend++;
            }


            // Take the hex line string and convert it to one long array of bytes...
            // Sum the total length of the hex record's data... 
            uint byteCount = 1; // Start with at least "1" (the program memory write command)
            foreach (string hexLine in hexRecords)
            {
                // An odd character count loses its last character here, since only full pairs are
                // converted.
                byteCount += (uint)(hexLine.Length / 2); // Every "pair" of hex characters equates to [represents] one byte...
            }

            // Store the program memory write command and the hex record data in an array of bytes to transmit...
            byte[] bytesToSend = new byte[byteCount];
            uint bytesSendIndex = 0;
            bytesToSend[bytesSendIndex++] = PROGRAM_FLASH;
            foreach (string hexLine in hexRecords)
            {
                for (int charIndex = 0; charIndex < hexLine.Length; charIndex += 2) // +2 since every "pair" of hex characters equates to 1 byte...
                {
                    // Throws FormatException on any non-hex character in the line.
                    bytesToSend[bytesSendIndex++] = Convert.ToByte(hexLine.Substring(charIndex, 2), 16);
                }
            }

            // Send the program memory write command and the hex record data "bytesToSend"...
            byte[] bytesReceived = null;
            // Even a batch with no lines is sent as a lone PROGRAM_FLASH command.
            SendPacketAndRead(communicationPort, bytesToSend, (uint)bytesToSend.Length, out bytesReceived, 3);
            if (bytesReceived == null ||
                bytesReceived.Length == 0 ||
                bytesReceived[0] != PROGRAM_FLASH)
            {
                throw new Exception("Unexpected response from device");
            }
            LogToDebugOutput(DateTime.Now, string.Format(@"Write: {0}", BitConverter.ToString(bytesToSend, 0, bytesToSend.Length)));

            // True while unread lines remain, which keeps the write loop running.
            return _indexOfHexRecordToSend < _hexFileEntries.Length;
        }
        #endregion

       
    }
}
