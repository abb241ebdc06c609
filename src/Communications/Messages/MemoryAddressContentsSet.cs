namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    using System.Runtime.Serialization;
    using System.Collections.ObjectModel;


    /// <summary>
    /// Gets or sets the contents of device memory starting at address.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MemoryAddressContentsSet : DeviceMessage
    {
        #region Fields

        /// <summary>
        /// The memory address.
        /// </summary>
        private uint _memoryAddress;

        /// <summary>
        /// The contents of the memory.
        /// </summary>
        [DataMember]
        private List<byte> _memoryContents;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAddressContentsSet"/> class.
        /// </summary>
        public MemoryAddressContentsSet()
        {
        }

        /// <summary>
        /// Contents are non-null only when built through the address-and-contents constructor.
        /// After the parameterless constructor this property throws until the list has been set.
        /// </summary>
        public ReadOnlyCollection<byte> MemoryContents => _memoryContents.AsReadOnly();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAddressContentsSet"/> class.
        /// </summary>
        /// <param name="address">The starting memory address.</param>
        /// <param name="memoryContents">The memory content.</param>
        public MemoryAddressContentsSet(uint address, byte[] memoryContents)
        {
            // The bytes are copied into a new list, so later changes to the caller's array do not
            // alter the message.
            _memoryAddress = address;
            _memoryContents = new List<byte>();
            _memoryContents.AddRange(memoryContents);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAddressContentsSet"/> class from the specified byte array.
        /// </summary>
        /// <param name="bytes">The bytes describing the object.</param>
        /// <param name="index">The index where the message starts.</param>
        public MemoryAddressContentsSet(byte[] bytes, int index)
        {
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
        internal override MessageType IDNumber => MessageType.MemoryAddressContentsSet;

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

            bw.Write((Int16)IDNumber);
            // The length field counts the two-byte word address plus the data bytes. For example,
            // 4 data bytes give a length of 6, and the whole message is 6 header bytes + 2 + 4 =
            // 12 bytes.
            bw.Write((ushort)(this._memoryContents.Count + 2));
            // Adding 0x80 (ExtraBytesMask) marks the header as followed by a data packet. This
            // only sets the top bit cleanly for destinations below 0x80; for example, 0x21 becomes
            // 0xA1.
            bw.Write((byte)(destination + ExtraBytesMask));
            bw.Write((byte)source);
            // As in the request, the address is sent in 16-bit words: byte address 0x1000 is
            // written as 0x0800. An odd address loses its low bit, and the cast keeps only the low
            // 16 bits of the quotient.
            bw.Write((ushort)(_memoryAddress / 2));
            // The data follows the header and address unchanged and in list order.
            foreach (byte b in _memoryContents)
            {
                bw.Write(b);
            }
            return memoryStream.ToArray();
        }
        #endregion
    }
}
