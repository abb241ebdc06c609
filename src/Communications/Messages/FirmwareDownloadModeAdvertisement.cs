using System;
using System.Linq;
using System.Runtime.Serialization;
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Represents an advertisement from a hardware unit with firmware that is in a download mode.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FirmwareDownloadModeAdvertisement : DeviceMessage
    {
        //if it is 0x00 download mode is not set otherwise download mode is set
        /// <summary>
        /// Represents the flag used to determine if the firmware in the hardware unit is in a download mode.
        /// </summary>
        bool _downloadModeSet;

       
        /// <summary>
        /// Initialises a new instance of the <see cref="FirmwareDownloadModeAdvertisement"/> class.
        /// </summary>
        public FirmwareDownloadModeAdvertisement()
        {
        }

        internal override MessageType IDNumber
        {
            get { return MessageType.FirmwareDownloadModeAdvertisement; }
        }

        /// <summary>
        /// Initialises the new instance of the <see cref="FirmwareDownloadModeAdvertisement"/>
        /// </summary>
        public FirmwareDownloadModeAdvertisement(byte[] bytes, int index)
        {
            // Only the first data byte decides the flag. Any nonzero value means download mode is
            // set, and index is ignored.
            if (bytes[0] == 0x00)
            {
                _downloadModeSet = false;
            }
            else
            {
                _downloadModeSet = true;
            }
        }

        /// <summary>
        /// Short 6-byte form with 0x0100 in the parameter bytes, written little-endian as 00 01.
        /// </summary>
        internal override byte[] Bytes(int destination, int source)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);

            // Message ID (2 bytes)
            binaryWriter.Write((Int16)IDNumber);

            binaryWriter.Write((UInt16)0x100);

            // Destination (1 byte)
            // Bit 0x80 is # Destination has extra bytes (set to 1 for legacy APT devices)
            binaryWriter.Write((byte)destination);

            // Source (1 byte)
            binaryWriter.Write((byte)source);

            return memoryStream.ToArray(); 
        }
    }
}
