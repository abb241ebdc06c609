using System;
using System.Collections.Generic;
using System.Runtime.Serialization; 
using Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions.System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Represents the response of a standard APT hardware unit or a controller to a request for the contents of a memory address.
    /// </summary>
    /// <remarks>APT hardware units do not have memory address contents request or advertisement messages types implemented.</remarks>
    [Serializable]
    [DataContract]
    public class MemoryAddressContentsAdvertisement : DeviceMessage
    {
        #region Private Fields
        UInt32 _memoryAddress;

        [DataMember]
        List<byte> _memoryContents;
        #endregion

        #region Public Fields
        /// <summary>
        /// Initialises a new instance of the <see cref="MemoryAddressContentsAdvertisement"/> class.
        /// </summary>
        public MemoryAddressContentsAdvertisement()
        {
      
        }

        /// <summary>
        /// Throws when the instance was built without data bytes, because the list is then null.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<byte> MemoryContents
        {
            get { return _memoryContents.AsReadOnly(); }
        }

        public MemoryAddressContentsAdvertisement(uint address)
        {
            _memoryAddress = address;
        }

        /// <summary>
        /// Stores everything after the first two bytes as the contents. The leading 16-bit length
        /// is read but not used, and index is ignored.
        /// </summary>
        public MemoryAddressContentsAdvertisement(byte[] bytes, int index)
        {
            _memoryContents = new List<byte>();
            UInt16 dataLength = BitConverter.ToUInt16(bytes, 0);
            _memoryContents.AddRange(bytes.SubArray(2, (bytes.Length - 2)));
         
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the memory address whose contents are advertised.
        /// </summary>
         [DataMember]
        public uint MemoryAddress
        {
            get { return _memoryAddress; }
            set { _memoryAddress = value; }
        }
        #endregion

        #region Public Methods

        internal override byte[] Bytes(int destination, int source)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);

            // Message ID (2 bytes)
            binaryWriter.Write((Int16)IDNumber);

            // Only the low 16 bits of the address fit in the short-form parameter bytes.
            binaryWriter.Write((UInt16)_memoryAddress);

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
            get { return MessageType.MemoryAddressContentsAdvertisement; }
        }
        #endregion

    }
}
