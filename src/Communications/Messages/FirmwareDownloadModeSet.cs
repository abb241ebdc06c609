using System;
using System.Linq;
using System.Runtime.Serialization;
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Instructs hardware firmware to enter download mode.
    /// </summary>
     [Serializable]
     [DataContract]
    public class FirmwareDownloadModeSet : DeviceMessage
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="FirmwareDownloadModeSet"/> class.
        /// </summary>
        public FirmwareDownloadModeSet() { }


        internal override MessageType IDNumber
        {
            get { return MessageType.FirmwareDownloadModeSet; }
        }

        internal override byte[] Bytes(int destination, int source)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);

            // Message ID (2 bytes)
            binaryWriter.Write((Int16)IDNumber);

            // This constant goes out little-endian as 55 AA in the two parameter bytes.
            binaryWriter.Write((UInt16)0xAA55);

            // Destination (1 byte)
            // Bit 0x80 is # Destination has extra bytes (set to 1 for legacy APT devices)
            binaryWriter.Write((byte)destination);

            // Source (1 byte)
            binaryWriter.Write((byte)source);

            return memoryStream.ToArray(); 
        }
    }
}
