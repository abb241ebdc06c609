using System;
using System.Linq;
using System.Runtime.Serialization; 
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Instructs hardware firmware to clear flash download mode.
    /// </summary>
     [Serializable]
     [DataContract]
    public class FlashProgrammingDisable : DeviceMessage
    {
       
        /// <summary>
        /// Initialises a new instance of the <see cref="FlashProgrammingDisable"/> class.
        /// </summary>
        public FlashProgrammingDisable() { }

      
        internal override MessageType IDNumber
        {
            get { return MessageType.FlashProgrammingDisable; }
        }

        internal override byte[] Bytes(int destination, int source)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);

            // Message ID (2 bytes)
            binaryWriter.Write((Int16)IDNumber);

            // Short 6-byte message with both parameter bytes zero.
            binaryWriter.Write((UInt16)0x0);

            // Destination (1 byte)
            // Bit 0x80 is # Destination has extra bytes (set to 1 for legacy APT devices)
            binaryWriter.Write((byte)destination);

            // Source (1 byte)
            binaryWriter.Write((byte)source);

            return memoryStream.ToArray();
        }


    }
}
