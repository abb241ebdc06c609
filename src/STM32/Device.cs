/*
 * Drives an STM32 serial bootloader one command at a time over a read/write port. Each command
 * goes out as its code byte followed by 0xFF minus that code. Every step then waits for one byte
 * that must equal Bootloader.ACK, and a refused step becomes a CommunicationException naming it.
 * Parameters such as page lists, addresses and data rows follow as blocks whose last byte is the
 * XOR of the bytes before it. The commands cover entering boot mode, reading the bootloader
 * version and command list, erasing pages or all flash, writing row records and jumping to
 * StartAddress.
 */
using System;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.STM32
{
    abstract class Device : FirmwareUpdateUtility.Device
    {
        /// <summary>
        /// Address sent with every Go command.
        /// </summary>
        private const int StartAddress = 0x08000000;

        internal static bool SendBytesAndAcknowledge(IReadWrite communicationPort,  byte[] sendData)
        {
            // Sending and acknowledging are wrapped separately so the message tells which half
            // failed. Both rethrow as plain Exception, which the CommunicationException handlers
            // in the callers do not catch. A byte other than ACK is not an exception but a false
            // return.
            try
            {
                SendBytes(communicationPort, sendData);
            }
            catch (Exception ex)
            {
                throw new Exception("Error sending bytes and waiting for an acknowledegment.", ex);
            }

            try
            {
                return AcknowledgedResponse(communicationPort);
            }
            catch (Exception ex)
            {
                throw new Exception("Error waiting for acknowledgement after sending bytes.", ex);
            }
        }

        /// <summary>
        /// Waits for an acknowledgement after a command has been sent.
        /// </summary>
        private static bool AcknowledgedResponse(IRead communicationPort)
        {
            byte[] data = new Byte[1];
            int bytesRead = 0;

            try
            {
                // Reads exactly one byte. No byte raises TimeoutException, which the catch below
                // wraps, and any byte other than ACK returns false.
                GetBytes(communicationPort, out data, 1, ref bytesRead);                
                if(bytesRead != 1) throw new TimeoutException("No acknowledgement received.");
                return data[0] == Bootloader.ACK;
            }
            catch (Exception ex)
            {
                throw new Exception("Error waiting for acknowldgement.", ex);
            }
        }

        /// <summary>
        /// Sends the Get command to the device.
        /// </summary>
        internal static void Get(IReadWrite communicationPort, out byte bootloaderVersion, out Bootloader.Commands[] supportedCommands)
        {
            byte[] sendData = null;
            byte[] data = null;
            int bytesRead = 0;
            int dataLength = 0;

            // The second byte is 0xFF - code, so the pair XOR to 0xFF; a code of 0x10 would go out
            // as 0x10, 0xEF.
            sendData = new byte[2] { (byte)Bootloader.Commands.Get, (byte)(0xFF - (int)Bootloader.Commands.Get) };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send Get command. Get command not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send Get command.", ex);
            }

            try
            {
                // Reply layout read here: a count byte, the bootloader version byte, that many
                // command codes, then a closing ACK.
                GetBytes(communicationPort, out data, 1, ref bytesRead);
                if (bytesRead != 1) throw new CommunicationException("Failed to get number of bytes in Get command response.");
                // Taken as the exact number of command code bytes that follow the version byte.
                dataLength = data[0];
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to get number of bytes in Get command response.", ex);
            }

            try
            {
                GetBytes(communicationPort, out data, 1, ref bytesRead);
                if (bytesRead != 1) throw new CommunicationException("Failed to get bootloader version.");
                bootloaderVersion = data[0];
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to get boot loader version in Get Command response.", ex);
            }

            try
            {
                GetBytes(communicationPort, out data, dataLength, ref bytesRead);
                // A short read fails the whole Get rather than returning a partial list.
                if (bytesRead != dataLength) throw new CommunicationException("Failed to get supported commands in Get command response.");
                // Each byte becomes a Bootloader.Commands value, whether it is defined or not.
                supportedCommands = GetCommands(data);
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to get supported commands in Get command response.", ex);
            }

            try
            {
                // A closing byte other than ACK fails the call even though the version and command
                // list were already read.
                if (!AcknowledgedResponse(communicationPort)) throw new CommunicationException("Get command response not acknowledged.");
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to get final acknowldgement in Get command response.", ex);
            }
        }

        internal static void GetBytes(IRead communicationPort, out byte[] data, int numberOfBytesToRead, ref int bytesRead)
        {
            // Asks for numberOfBytesToRead bytes and returns a new array trimmed to the count
            // actually read. A short read gives a shorter array, so callers compare bytesRead with
            // what they asked for.
            byte[] tempData = new byte[numberOfBytesToRead];
            communicationPort.Read(ref tempData, numberOfBytesToRead, ref bytesRead);
            data = new byte[bytesRead];
            //Resize the incoming buffer to include onnly the bytes that were read
            Buffer.BlockCopy(tempData, 0, data, 0, bytesRead);
        }

        internal static void SendBytes(IWrite communicationPort, byte[] data)
        {
            communicationPort.Write(data, 0, data.Length);
        }


        /// <summary>
        /// Progress callback: written is the 1-based count of rows finished and totalToWrite is the
        /// collection size.
        /// </summary>
        internal delegate void WriteProgress(int written, int totalToWrite);

        internal static void WriteToMemory(IReadWrite communicationPort, DataRecordCollection rowRecords, WriteProgress callback)
        {
            // Rows are written in the collection's order with one full write command per row; the
            // first failure stops the loop.
            foreach (DataRecord rowRecord in rowRecords)
            {
                try
                {
                    WriteToMemory(communicationPort, rowRecord);                   
                }
                catch (CommunicationException ex)
                {
                    // Reports the rows not written, the failed one included: with 10 rows and a
                    // failure at index 3 the message says 7 out of 10.
                    throw new CommunicationException(string.Format("Failed to write {0} out of {1} row records.", rowRecords.Count - rowRecords.IndexOf(rowRecord), rowRecords.Count), ex);
                }

                // Called only after a row is acknowledged; the row's position is found again with
                // IndexOf.
                callback(rowRecords.IndexOf(rowRecord) + 1, rowRecords.Count);
            }
        }

        /// <summary>
        /// Sends the 0x7F command to the device causing it to enter system memory boot mode.
        /// This is done to allow writting to the memory.
        /// </summary>
        /// <remarks>Once a command is received to erase all or part of the flash memory, the device must be powered 
        /// cycled to return to user code.
        /// </remarks>
        internal static void EnterSystemMemoryBootMode(IReadWrite communicationPort)
        {
            // This command is the single byte alone, without the complement byte the other
            // commands add.
            byte[] sendData = new byte[1] { Bootloader.EnterSystemBootModeSpecialCommand };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send command to enter system memory boot mode. Command not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send enter system memory boot mode.", ex);
            }
        }

        /// <summary>
        /// Erase of listed pages: the command pair and its ACK, then the page block and its ACK.
        /// </summary>
        internal static void EraseMemory(IReadWrite communicationPort, ushort[] pagesToBeErased)
        {
            byte[] sendData = null;
            int i = 0;
            byte bytesXOR = 0x00;

            sendData = new byte[2] { (byte)Bootloader.Commands.Erase, (byte)(0xFF - (int)Bootloader.Commands.Erase) };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send erase coomand. Erase command not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send erase command.", ex);
            }


            //Number of pages in form N-1
            sendData = new byte[pagesToBeErased.Length + 2];//Us another byte as the bytesXOR is calculated including the number of pages
            // The page count goes first as count minus one, so three pages are sent as 2.
            sendData[0] = (byte)(pagesToBeErased.Length - 1);

            foreach (ushort pageToBeErased in pagesToBeErased)
            {
                // Only the low byte of each page number is sent, so page 0x0101 goes out as 0x01;
                // ExtendedEraseMemory sends both bytes.
                sendData[i + 1] = (byte)pageToBeErased;
                i++;
            }

            // The XOR runs over every byte including the last slot, which is still zero and so
            // leaves the result unchanged: pages 0, 1, 2 give 02 00 01 02 and a checksum of 0x01.
            foreach (byte dataByte in sendData)
            {
                bytesXOR ^= dataByte;
            }

            sendData[sendData.Length - 1] = bytesXOR;

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send erase commnad data bytes. Not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send erase commnad data bytes.", ex);
            }
        }

        /// <remarks>This erase command will erase all Flash memory</remarks>
        internal static void EraseMemory(IReadWrite communicationPort)
        {
            byte[] sendData = null;

            sendData = new byte[2] { (byte)Bootloader.Commands.Erase, (byte)(0xFF - (int)Bootloader.Commands.Erase) };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send erase coomand. Erase command not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send erase command.", ex);
            }
           
            // A fixed pair sent where the paged overload sends its page list.
            sendData = new byte[2] { 0xFF, 0x00 };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send erase commnad data bytes. Not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send erase commnad data bytes.", ex);
            }
        }

        internal static void ExtendedEraseMemory(IReadWrite communicationPort, ushort[] pagesToBeErased)
        {
            byte[] sendData = null;
            int i = 0;
            byte bytesXOR = 0x00;

            sendData = new byte[2] { (byte)Bootloader.Commands.ExtendedErase, (byte)(0xFF - (int)Bootloader.Commands.ExtendedErase) };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send extended erase. Extended erase command not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send extended erase.", ex);
            }

            
            // Two bytes of count, two per page and one for the XOR: 3 pages need 3 * 2 + 3 = 9
            // bytes.
            sendData = new byte[pagesToBeErased.Length * 2 + 3]; //Use another byte as the bytesXOR is calculated including the number of pages
            // Count minus one and each page number go high byte first.
            sendData[0] = (byte)(((pagesToBeErased.Length - 1) & 0xff00)>> 8);
            sendData[1] = (byte)((pagesToBeErased.Length - 1) & 0xff);

            foreach (ushort pageToBeErased in pagesToBeErased)
            {
                sendData[i * 2 + 2] = (byte)((pageToBeErased & 0xff00) >> 8);
                sendData[i * 2 + 3] = (byte)(pageToBeErased & 0xff);
                i++;
            }

            // XOR over all bytes while the last is still zero: one page 0x0102 gives 00 00 01 02
            // and checksum 0x03.
            foreach (byte dataByte in sendData)
            {
                bytesXOR ^= dataByte;
            }

            sendData[sendData.Length - 1] = bytesXOR;

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send extended erase commnad data bytes. Not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send extended erase commnad data bytes.", ex);
            }
        }

        internal static void WriteToMemory(IReadWrite communicationPort, DataRecord rowRecord)
        {
            byte[] sendData = null;

            sendData = new byte[2] { (byte)Bootloader.Commands.WriteMemory, (byte)(0xFF - (int)Bootloader.Commands.WriteMemory) };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send write command. Write command not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send write command.", ex);
            }

            //Send the address. This is sent as four bytes in Big Endian format.
            //This ordering is required even when the microcontlrollet is using Little Endian
            sendData = new byte[5];

            // Four address bytes high first, then their XOR: 0x12345678 gives 12 34 56 78 and
            // 0x08.
            sendData[0] = (byte)((rowRecord.Address & 0xFF000000) >> 24);
            sendData[1] = (byte)((rowRecord.Address & 0xFF0000) >> 16);
            sendData[2] = (byte)((rowRecord.Address & 0xFF00) >> 8);
            sendData[3] = (byte)(rowRecord.Address & 0xFF);
            sendData[4] = (byte)(sendData[0] ^ sendData[1] ^ sendData[2] ^ sendData[3]);

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send data address bytes. Not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send address bytes.", ex);
            }

            // Data block: count minus one, the row bytes, and an XOR covering both.
            sendData = DataByteArrayToSend(rowRecord.Data);

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send data address bytes. Not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send data bytes.", ex);
            }
        }

        internal static void Go(IReadWrite communicationPort)
        {
            byte[] sendData = null;

            sendData = new byte[2] { (byte)Bootloader.Commands.Go, (byte)(0xFF - (int)Bootloader.Commands.Go) };

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send go command. Go command not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send go command.", ex);
            }

            // Send flash address (the go command should be sent with the start-of-memory address).

            sendData = new Byte[5];
            // Same address block as in WriteToMemory, built from StartAddress.
            sendData[0] = (byte)((StartAddress & 0xFF000000) >> 24);
            sendData[1] = (byte)((StartAddress & 0xFF0000) >> 16);
            sendData[2] = (byte)((StartAddress & 0xFF00) >> 8);
            sendData[3] = (byte)(StartAddress & 0xFF);
            sendData[4] = (byte)(sendData[0] ^ sendData[1] ^ sendData[2] ^ sendData[3]);

            try
            {
                if (!SendBytesAndAcknowledge(communicationPort, sendData))
                {
                    throw new CommunicationException("Failed to send start address bytes. Not acknowledged.");
                }
            }
            catch (CommunicationException ex)
            {
                throw new CommunicationException("Failed to send start address bytes.", ex);
            }
        }

        private static byte[] DataByteArrayToSend(byte[] data)
        {
            // The XOR starts from the count byte, so the checksum covers it as well as the data.
            // Bytes 0x10, 0x20 give a count of 0x01 and a checksum of 0x01 ^ 0x10 ^ 0x20 = 0x31,
            // sent as 01 10 20 31.
            byte dataXOR = (byte)(data.Length - 1);
            byte[] sendData;

            //Create the array to hold all the data to be sent
            sendData = new byte[data.Length + 2];

            //Calculate the XOR of all data bytes excluding the NUM byte
            foreach (byte dataByte in data)
            {
                dataXOR ^= dataByte;
            }

            sendData[0] = (byte)(data.Length - 1);
            Buffer.BlockCopy(data, 0, sendData, 1, data.Length);
            sendData[sendData.Length - 1] = dataXOR;

            return sendData;
        }

        internal static Bootloader.Commands[] GetCommands(byte[] array)
        {
            Bootloader.Commands[] tempCommands = new Bootloader.Commands[array.Length];

            for (int i = 0; i < array.Length; i++)
            {
                // Casts each byte with no check, so a code not named in Bootloader.Commands still
                // appears as its numeric value.
                tempCommands[i] = (Bootloader.Commands)array[i];
            }

            return tempCommands;
        }
    }
}
