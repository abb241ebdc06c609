namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Gets or sets the contents of device memory starting at address.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MemoryAddressContentsRequest : DeviceMessage
    {
        #region Fields

        /// <summary>
        /// The memory address.
        /// </summary>
        private uint _memoryAddress;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAddressContentsRequest"/> class.
        /// </summary>
        public MemoryAddressContentsRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAddressContentsRequest"/> class.
        /// </summary>
        /// <param name="address">The starting memory address.</param>
        public MemoryAddressContentsRequest(uint address)
        {
            _memoryAddress = address;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the memory address.
        /// </summary>
        [DataMember]
        public uint MemoryAddress
        {
            get { return _memoryAddress; }
            set { _memoryAddress = value; }
        }

        /// <summary>
        /// Gets the message type ID.
        /// </summary>
        internal override MessageType IDNumber => MessageType.MemoryAddressContentsRequest;

        #endregion

        #region Methods

        /// <summary>
        /// Returns a byte array containing the binary representation of this message.
        /// </summary>       
        /// <param name="destination">The node that the message is being sent to.</param>
        /// <param name="source">The node that the message is coming from.</param>
        /// <returns></returns>
        internal override byte[] Bytes(int destination, int source)
        {
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(memoryStream);

            // Together with the next three writes this forms the fixed 6-byte header: message ID,
            // the parameter word, destination and source. BinaryWriter writes the multi-byte
            // fields little-endian.
            bw.Write((Int16)IDNumber);
            // The address goes out as a 16-bit word index, so byte address 0x1000 is sent as
            // 0x0800. An odd address drops its low bit. Addresses of 0x20000 and above wrap,
            // because the unchecked cast keeps only the low 16 bits.
            bw.Write((ushort)(_memoryAddress / 2));
            // There is no 0x80 flag on the destination, so this header announces no trailing data
            // packet.
            bw.Write((byte)destination);
            bw.Write((byte)source);

            return memoryStream.ToArray();
        }
        #endregion
    }
}
