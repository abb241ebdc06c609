using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization; 
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Instructs hardware firmware to sets flash download mode.
    /// </summary>
     [Serializable]
     [DataContract]
    public class FlashProgrammingEnable : DeviceMessage
    {
       
        /// <summary>
        /// Initialises a new instance of the <see cref="FlashProgrammingEnable"/> class.
        /// </summary>
        public FlashProgrammingEnable() { }

      
        internal override MessageType IDNumber
        {
            get { return MessageType.FlashProgrammingEnable; }
        }

        internal override byte[] Bytes(int destination, int source)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);

            // Message ID (2 bytes)
            binaryWriter.Write((Int16)IDNumber);

            // Short 6-byte message with both parameter bytes zero. Only the message ID separates
            // it from FlashProgrammingDisable.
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
