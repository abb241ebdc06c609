/*
 * Holds one FTDI device's listing details, and splits a packed 32-bit device ID into its vendor
 * and product IDs.
 */
using System.ComponentModel;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX
{
    internal class FTDIDeviceInformation
    {
        internal string Description;
        internal bool HighSpeed;
        internal bool Opened;
        internal string SerialNumber;
        internal DeviceType FTDIDeviceType;

        internal FTDIDeviceInformation(uint deviceId)
        {
            // Example: deviceId 0x12345678 gives ProductId 0x5678 and VendorId 0x1234.
            ProductId = (ushort)(deviceId & 0x0000FFFF);
            VendorId = (ushort)((deviceId & 0xFFFF0000) >> 16);
        }

        internal ushort ProductId { get; private set; }

        internal ushort VendorId { get; private set; }
    }
}
