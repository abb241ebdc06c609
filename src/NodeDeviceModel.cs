/*
 * Holds a device's prefix, serial number, channel count and hardware revision, all set together by
 * the constructor and each changeable afterward through its property.
 */
using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    public class NodeDeviceModel
    {
        /// <summary>
        /// The single constructor overwrites all four fields, so these defaults are never observed.
        /// </summary>
        private int _channelCount = 1;
        private string _devicePrefix = String.Empty;
        private int _hardwareRevision = 1;
        private string _serialNumber = String.Empty;

        public NodeDeviceModel(string devicePrefix, string serialNumber, int channelCount, int hardwareRevision)
        {
            _devicePrefix = devicePrefix;
            _serialNumber = serialNumber;
            _channelCount = channelCount;
            _hardwareRevision = hardwareRevision;
        }

        public int ChannelCount
        {
            get { return _channelCount; }
            set
            {
                // Assignment happens only when the value differs, and no other side effect
                // follows, so the outcome matches a plain assignment.
                if (_channelCount != value)
                {
                    _channelCount = value;
                }
            }
        }

        public string DevicePrefix
        {
            get { return _devicePrefix; }
            set
            {
                // String inequality compares by value with case-sensitive ordinal rules, so a
                // prefix that differs only in case replaces the stored one.
                if (_devicePrefix != value)
                {
                    _devicePrefix = value;
                }
            }
        }

        public int HardwareRevision
        {
            get { return _hardwareRevision; }
            set
            {
                if (_hardwareRevision != value)
                {
                    _hardwareRevision = value;
                }
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set
            {
                if (_serialNumber != value)
                {
                    _serialNumber = value;
                }
            }
        }
    }
}
