namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    /// <summary>
    /// Requests that the host nodes reports whether the host-configured EEPROM reports device present.
    /// </summary>
    /// <remarks>
    /// The Rack Controller uses the host configured EEPROM to report if a controller card is installed.
    /// This can be used to determine if the slide has been moved to  
    /// different bays or swapped with another slide.
    /// </remarks>
    [DataContract]
    public class RackBayUsedRequest : DeviceMessage
    {
        #region Fields

        private int _bayIndex;

        #endregion

        #region Properties
        /// <summary>
        /// The bay number where the device is suspected to be installed.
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

        internal override MessageType IDNumber => MessageType.RackBayUsedRequest;

        #endregion

        #region Methods
        /// <summary>
        /// This builds a 6-byte header-only message whose first parameter byte carries the bay
        /// index.
        /// </summary>
        internal override byte[] Bytes(int destination, int source)
        {
            MemoryStream bytestream = new MemoryStream();
            BinaryWriter binarywriter = new BinaryWriter(bytestream);

            binarywriter.Write((Int16)IDNumber);
            // Only the low 8 bits of the bay index are sent. For example, 256 would go out as 0.
            binarywriter.Write((byte)_bayIndex);
            // The second parameter byte is unused by this request and is always zero.
            binarywriter.Write((byte)0);
            // The destination is written without the 0x80 flag because no data packet follows.
            binarywriter.Write((byte)destination);
            binarywriter.Write((byte)source);

            return bytestream.ToArray();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RackBayUsedRequest"/> class.
        /// </summary>
        public RackBayUsedRequest()
        {
        }

        #endregion

    }
}
