/*
 * Holds one device's type, ID, serial number, description, and open and high-speed flags, plus a
 * list type that collects such records.
 */
using System;
using System.Collections.Generic;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX
{
    class DeviceInformation
    {
        internal bool Opened;
        internal bool HighSpeed;
        internal DeviceType Type;
        internal uint ID;
        internal string SerialNumber;
        internal string Description;
    }

    class DeviceInformationCollection : List<DeviceInformation> { }
}
