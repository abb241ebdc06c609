using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Instructs a standard APT hardware unit or controller to respond with a device information advertisement packet.
    /// </summary>
    [DataContract]
    public class DeviceInformationRequest : DeviceMessage
    {
        #region Public Methods
        
        /// <summary>
        /// Short 6-byte request with two zero parameter bytes. The destination is written as
        /// passed, with no 0x80 flag.
        /// </summary>
        internal override byte[] Bytes(int destination, int source)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);

            // Message ID (2 bytes)
            binaryWriter.Write((UInt16)IDNumber);

            binaryWriter.Write((UInt16)0);

            // Destination (1 byte)
            // Bit 0x80 is # Destination has extra bytes (set to 1 for legacy APT devices)
            binaryWriter.Write((byte)destination);

            // Source (1 byte)
            binaryWriter.Write((byte)source);

            return memoryStream.ToArray();
        }
        #endregion

        #region Properties
        internal override MessageType IDNumber
        {
            get { return MessageType.DeviceInformationRequest; }
        }
        #endregion
    }
}
