/*
 * Wraps the FTD2XX.dll driver as P/Invoke entry points and exposes them through the nested Port
 * class. Every Port call goes through Check, so a nonzero driver status becomes a USBIOException,
 * and on success only the converted out values come back. Enumeration takes two steps. First
 * NumberOfDevices, or AllDeviceInformation, which calls it, has the driver build its device-info
 * list. Then DeviceInformation, DeviceSerialNumber and DeviceDescription read entries of that list
 * by index. Open yields the handle that the other Port methods take until Close, and unsigned
 * driver counts are cast to int on the way out.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Exceptions;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX
{
    /// <summary>
    /// Wrapper around the FTDI D2XX driver (FTD2XX.dll). A driver status other than FT_OK throws a
    /// USBIOException that names the failed call.
    /// </summary>
    internal static class FTDI
    {
        /// <summary>
        /// Resolved by the platform's library loader when the first driver entry point is called,
        /// not when the class loads.
        /// </summary>
        private const string DriverLibrary = "FTD2XX.dll";

        /// <summary>
        /// The only status Check accepts; any other value throws.
        /// </summary>
        private const uint FT_OK = 0;
        /// <summary>
        /// Tells FT_OpenEx that its string argument is a serial number.
        /// </summary>
        private const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        /// <summary>
        /// Bits of the flags word returned by FT_GetDeviceInfoDetail, tested one at a time in
        /// DeviceInformation.
        /// </summary>
        private const uint FT_FLAGS_OPENED = 1;
        private const uint FT_FLAGS_HISPEED = 2;

        /// <summary>
        /// The enum values below are the driver's own codes, cast unchanged to the byte or ushort
        /// each driver call takes.
        /// </summary>
        internal enum BitModes : byte
        {
            CBUSBitBang = 0x20
        }

        internal enum DataBits : byte
        {
            EightBits = 8
        }

        internal enum StopBits : byte
        {
            FT_STOP_BITS_1 = 0
        }

        internal enum Parity : byte
        {
            None = 0,
            Even = 2
        }

        /// <summary>
        /// A ushort, to match the flowControl parameter of FT_SetFlowControl.
        /// </summary>
        internal enum FlowControl : ushort
        {
            None = 0x0000,
            RtsCts = 0x0100,
            XonXoff = 0x0400
        }

        /// <summary>
        /// Flags, so PurgeRx | PurgeTx (value 3) clears both queues in one FT_Purge call.
        /// </summary>
        [Flags]
        internal enum Purge : uint
        {
            PurgeRx = 1,
            PurgeTx = 2
        }

        #region Driver entry points

        /// <summary>
        /// Every import returns the driver status as a uint, which the Port wrappers hand to Check.
        /// </summary>
        [DllImport(DriverLibrary)]
        private static extern uint FT_CreateDeviceInfoList(ref uint numberOfDevices);

        /// <summary>
        /// The driver fills serialNumber and description; the caller sizes them, and
        /// DeviceInformation passes 16 and 64 bytes.
        /// </summary>
        [DllImport(DriverLibrary)]
        private static extern uint FT_GetDeviceInfoDetail(uint index, ref uint flags, ref uint type, ref uint id, ref uint locationId, byte[] serialNumber, byte[] description, ref IntPtr handle);

        /// <summary>
        /// Without a CharSet, DllImport marshals the serial number as an ANSI string.
        /// </summary>
        [DllImport(DriverLibrary)]
        private static extern uint FT_OpenEx(string serialNumber, uint flags, ref IntPtr handle);

        [DllImport(DriverLibrary)]
        private static extern uint FT_Close(IntPtr handle);

        [DllImport(DriverLibrary)]
        private static extern uint FT_SetBaudRate(IntPtr handle, uint baudRate);

        [DllImport(DriverLibrary)]
        private static extern uint FT_SetDataCharacteristics(IntPtr handle, byte wordLength, byte stopBits, byte parity);

        [DllImport(DriverLibrary)]
        private static extern uint FT_SetFlowControl(IntPtr handle, ushort flowControl, byte xon, byte xoff);

        [DllImport(DriverLibrary)]
        private static extern uint FT_SetRts(IntPtr handle);

        [DllImport(DriverLibrary)]
        private static extern uint FT_Purge(IntPtr handle, uint mask);

        [DllImport(DriverLibrary)]
        private static extern uint FT_ResetDevice(IntPtr handle);

        [DllImport(DriverLibrary)]
        private static extern uint FT_SetTimeouts(IntPtr handle, uint readTimeOut, uint writeTimeOut);

        /// <summary>
        /// The driver writes up to bytesToRead bytes into buffer, so the array must be at least
        /// that long.
        /// </summary>
        [DllImport(DriverLibrary)]
        private static extern uint FT_Read(IntPtr handle, byte[] buffer, uint bytesToRead, ref uint bytesReturned);

        [DllImport(DriverLibrary)]
        private static extern uint FT_Write(IntPtr handle, byte[] buffer, uint bytesToWrite, ref uint bytesWritten);

        [DllImport(DriverLibrary)]
        private static extern uint FT_GetQueueStatus(IntPtr handle, ref uint bytesInRxQueue);

        [DllImport(DriverLibrary)]
        private static extern uint FT_SetBitMode(IntPtr handle, byte mask, byte mode);

        #endregion

        /// <summary>
        /// Central status check: Port methods call the driver and then this, so no method returns
        /// after a failed call.
        /// </summary>
        private static void Check(uint status, string call)
        {
            if (status != FT_OK)
            {
                // For example, FT_OpenEx returning status 4 throws with the message "FT_OpenEx
                // failed with FTDI status 4.".
                throw new USBIOException(string.Format("{0} failed with FTDI status {1}.", call, status));
            }
        }

        internal static class Port
        {
            /// <summary>
            /// Builds the driver's device-info list and returns its entries.
            /// </summary>
            internal static DeviceInformationCollection AllDeviceInformation()
            {
                // Devices are added in driver index order, 0 to count - 1; a count of 0 returns an
                // empty collection.
                DeviceInformationCollection devices = new DeviceInformationCollection();
                // Rebuilds the driver's list first, so the indexes read below refer to the current
                // set of devices.
                int count = NumberOfDevices();
                for (int index = 0; index < count; index++)
                {
                    devices.Add(DeviceInformation(index));
                }
                return devices;
            }

            internal static bool DeviceAvailable(string serialNumber)
            {
                // Rebuilds and reads the whole list on every call, and compares serial numbers
                // with exact, case-sensitive string equality.
                return AllDeviceInformation().Exists(d => d.SerialNumber == serialNumber);
            }

            internal static int NumberOfDevices()
            {
                uint count = 0;
                // Besides counting, this call makes the driver build the list that
                // DeviceInformation reads by index.
                Check(FT_CreateDeviceInfoList(ref count), "FT_CreateDeviceInfoList");
                return (int)count;
            }

            /// <summary>
            /// Reads one entry of the list built by the last NumberOfDevices or AllDeviceInformation.
            /// </summary>
            internal static DeviceInformation DeviceInformation(int index)
            {
                // Only flags, type and id reach the result; handle is passed because the driver
                // call needs it.
                uint flags = 0, type = 0, id = 0, locationId = 0;
                IntPtr handle = IntPtr.Zero;
                // Fixed sizes for the driver to fill; AsString cuts each at its first zero byte.
                byte[] serialNumber = new byte[16];
                byte[] description = new byte[64];
                Check(FT_GetDeviceInfoDetail((uint)index, ref flags, ref type, ref id, ref locationId, serialNumber, description, ref handle), "FT_GetDeviceInfoDetail");
                return new DeviceInformation
                {
                    Opened = (flags & FT_FLAGS_OPENED) != 0,
                    HighSpeed = (flags & FT_FLAGS_HISPEED) != 0,
                    Type = (DeviceType)type,
                    ID = id,
                    SerialNumber = AsString(serialNumber),
                    Description = AsString(description)
                };
            }

            /// <summary>
            /// Each call re-reads the entry from the driver's current list, so a list rebuilt in
            /// between can give another device at the same index.
            /// </summary>
            internal static string DeviceSerialNumber(int index)
            {
                return DeviceInformation(index).SerialNumber;
            }

            internal static void DeviceDescription(int index, out string description)
            {
                description = DeviceInformation(index).Description;
            }

            internal static void Open(string serialNumber, out IntPtr handle)
            {
                // An out parameter must be assigned before it is passed by reference; the driver
                // fills it when the open succeeds.
                handle = IntPtr.Zero;
                Check(FT_OpenEx(serialNumber, FT_OPEN_BY_SERIAL_NUMBER, ref handle), "FT_OpenEx");
            }

            internal static void Close(IntPtr handle)
            {
                Check(FT_Close(handle), "FT_Close");
            }

            internal static void SetBaudRate(IntPtr handle, uint baudRate)
            {
                Check(FT_SetBaudRate(handle, baudRate), "FT_SetBaudRate");
            }

            internal static void SetDataCharacteristics(IntPtr handle, DataBits dataBits, StopBits stopBits, Parity parity)
            {
                Check(FT_SetDataCharacteristics(handle, (byte)dataBits, (byte)stopBits, (byte)parity), "FT_SetDataCharacteristics");
            }

            internal static void SetFlowControl(IntPtr handle, FlowControl flowControl, byte xon, byte xoff)
            {
                Check(FT_SetFlowControl(handle, (ushort)flowControl, xon, xoff), "FT_SetFlowControl");
            }

            internal static void SetRts(IntPtr handle)
            {
                Check(FT_SetRts(handle), "FT_SetRts");
            }

            internal static void Purge(IntPtr handle, FTDI.Purge mask)
            {
                Check(FT_Purge(handle, (uint)mask), "FT_Purge");
            }

            internal static void ResetDevice(IntPtr handle)
            {
                Check(FT_ResetDevice(handle), "FT_ResetDevice");
            }

            internal static void SetTimeOuts(IntPtr handle, uint readTimeOut, uint writeTimeOut)
            {
                // These timeouts decide how long Read waits before returning with fewer bytes than
                // asked.
                Check(FT_SetTimeouts(handle, readTimeOut, writeTimeOut), "FT_SetTimeouts");
            }

            /// <summary>
            /// A read timeout is not an error: bytesRead gives what arrived, which may be none.
            /// </summary>
            internal static void Read(IntPtr handle, ref byte[] buffer, int bytesToRead, out int bytesRead)
            {
                // The buffer is passed through unchanged; ref lets callers keep their own array
                // reference.
                uint read = 0;
                Check(FT_Read(handle, buffer, (uint)bytesToRead, ref read), "FT_Read");
                bytesRead = (int)read;
            }

            internal static void Write(IntPtr handle, byte[] buffer, int bytesToWrite, out int bytesWritten)
            {
                uint written = 0;
                Check(FT_Write(handle, buffer, (uint)bytesToWrite, ref written), "FT_Write");
                bytesWritten = (int)written;
            }

            internal static void NumberOfBytesInRxBuffer(IntPtr handle, out int bytesInRxBuffer)
            {
                // Count of received bytes waiting in the driver, letting a caller size a Read that
                // returns without waiting.
                uint count = 0;
                Check(FT_GetQueueStatus(handle, ref count), "FT_GetQueueStatus");
                bytesInRxBuffer = (int)count;
            }

            internal static void SetBitMode(IntPtr handle, byte mask, BitModes mode)
            {
                // The mask byte goes to the driver unchanged; only the mode is converted from the
                // enum.
                Check(FT_SetBitMode(handle, mask, (byte)mode), "FT_SetBitMode");
            }

            private static string AsString(byte[] text)
            {
                // For example, bytes 'A', 'B', 0, 'C' give "AB"; with no zero byte the whole array
                // is decoded as ASCII.
                int length = Array.IndexOf(text, (byte)0);
                return Encoding.ASCII.GetString(text, 0, length < 0 ? text.Length : length);
            }
        }
    }
}
