namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Advertisement as to whether the host configured EEPROM reports a device installed in the specified bay.
    /// </summary>
    /// <remarks>
    /// This message is the response to <see cref="RackBayUsedRequest"/> and 
    /// is also broadcast periodically by the rack controller.
    /// </remarks>
    [DataContract]
    public class RackBayUsedAdvertisement : DeviceMessage
    {
        #region Fields

        private int _bayIndex;
        private bool _bayUsed;

        #endregion
        #region Properties

        /// <summary>
        /// The bay number that this advertisement message pertains to.
        /// </summary>
        public int BayIndex
        {
            get
            {
                return _bayIndex;
            }

            set
            {
                _bayIndex = value;
            }
        }

        /// <summary>
        /// The boolean state that indicates whether the device has been found in the specified bay.
        /// </summary>
        public bool BayUsed
        {
            get
            {
                return _bayUsed;
            }

            set
            {
                _bayUsed = value;
            }
        }
        internal override MessageType IDNumber => MessageType.RackBayUsedAdvertisement;

        #endregion
        #region Enumerations

        /// <summary>
        /// These are the wire values of the bay-state byte. Any other value is rejected when
        /// parsing.
        /// </summary>
        private enum BayUsedFlag
        {
            BayUsed = 0x00000001,
            BayUnused = 0x00000002,
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Parsing reads from the start of the buffer: byte 0 is the bay index and byte 1 is the
        /// state flag.
        /// </summary>
        internal RackBayUsedAdvertisement(byte[] bytes, int index)
        {

            var ms = new MemoryStream(bytes);

            var br = new BinaryReader(ms);

            _bayIndex = br.ReadByte();

            var msg = br.ReadByte();

            if (msg == (int)BayUsedFlag.BayUsed)
            {
                _bayUsed = true;
            }
            else if (msg == (int)BayUsedFlag.BayUnused)
            {
                this._bayUsed = false;
            }
            else
            {
                // An unrecognised state byte fails construction rather than defaulting to unused.
                throw new System.Exception("Message creation failure.");
            }

        }
        #endregion
        #region Methods
        internal override byte[] Bytes(int destination, int source)
        {
            MemoryStream bytestream = new MemoryStream();
            BinaryWriter binarywriter = new BinaryWriter(bytestream);
            // This builds a 6-byte header: ID, bay index, state flag, destination, source. The bay
            // state travels in the header's second parameter byte.
            binarywriter.Write((UInt16)IDNumber);
            // The cast keeps only the low 8 bits of the bay index.
            binarywriter.Write((byte)_bayIndex);
            if (_bayUsed)
            {
                binarywriter.Write((byte)BayUsedFlag.BayUsed);
            }
            else
            {
                binarywriter.Write((byte)BayUsedFlag.BayUnused);
            }
            binarywriter.Write((byte)destination);
            binarywriter.Write((byte)source);
            return bytestream.ToArray();
        }

        #endregion

    }
}
