using System;
using System.Linq;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions.System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.USB
{
    /// <summary>
    /// Represents a packet that is sent through the legacy USB communications protocol.
    /// </summary>
    public class LegacyUSBPacket
    {
        #region Private Fields
        private int _sourceAddress;
        private int _destinationAddress;
        private DeviceMessage _message;
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Attempts to determine the number of extra bytes at the end of a packet based on the first 6 bytes of a packet.
        /// </summary>
        /// <param name="header">The first 6 bytes of a packet, that is bytes 0 through 5 inclusive.</param>
        /// <param name="numberOfExtraBytes">When this method returns, the number of extra bytes at the end of the packet based on the information in the first six bytes of a packet.</param>
        /// <returns><c>false</c> if <paramref name="header"/> contains less than 6 bytes, otherwise <c>true</c>.</returns>
        /// <remarks>If the byte 4 does not have the left-most bit set then 0 is returned.</remarks>
        public static bool TryParseNumberOfExtraBytes(byte[] header, out int numberOfExtraBytes)
        {
            // With fewer than 6 bytes the header is incomplete. Destination is byte 4 and source
            // is byte 5.
            if(header.Length < MessageBase.MessageHeaderSize)
            {
                numberOfExtraBytes = 0;
                return false;
            }
            // Check the left-most bit of the destination byte. See 6.4.
            if ((header.ElementAt(4) & MessageBase.ExtraBytesMask) != 0)
            {
                // If the next byte is a little-endian 16 bit unsigned integer that expresses
                // the number of extra bytes following the source byte. If the destination
                // byte did not have the left-most bit set then we wouldn't get this far.
                numberOfExtraBytes = BitConverter.ToUInt16(header.SubArray(2, 2), 0);
                return true;
            }
            numberOfExtraBytes = 0;
            return true;
        }

        /// <summary>
        /// Attempts to parse an array of bytes into a <see cref="LegacyUSBPacket"/>
        /// </summary>
        /// <param name="bytes">Array of bytes that contains the information for a legacy USB communications protocol based packet: see Section 4 of the APT Comms Protocol Guide.</param>
        /// <param name="packet">When this method returns, the packet represented by the byte array; <c>null</c> if the byte array is invalid.</param>
        /// <returns><c>true</c> if all bytes could be parsed successfully into a packet, otherwise <c>false</c>.</returns>
        public static bool TryParse(byte[] bytes, out LegacyUSBPacket packet)
        {
            packet = null;

            if (bytes.Length < MessageBase.MessageHeaderSize)
            {
                return false;
            }

            UInt16 numberOfExtraBytes;

            byte[] data;

            // Check the left-most bit of the destination byte. See 6.4.
            if ((bytes.ElementAt(4) & MessageBase.ExtraBytesMask) != 0)
            {
                // If the next byte is a little-endian 16 bit unsigned integer that expresses the number of extra bytes following the source byte.
                numberOfExtraBytes = BitConverter.ToUInt16(bytes.SubArray(2, 2), 0);
                // SwapUInt16 is called as a statement here and its result is not assigned.
                if (!BitConverter.IsLittleEndian)
                {
                    numberOfExtraBytes.SwapUInt16();
                }

                /*
                 * There must be at least enough bytes remaining in the byte array as described by the 2 bytes that identify the 
                 * numberOfExtraBytes.  A correct data packet can never have more bytes that numberOfExtraBytes + 6.
                 * 
                 * ELSE
                 * returning false prevents reading off the end of the bytes array should numberOfExtraBytes not match the number
                 * of bytes in the array (logic in the 'else' branch depends on data being numberOfExtraBytes + 6 in length).
                 */
                if (MessageBase.MessageHeaderSize + numberOfExtraBytes != bytes.Length)
                {
                    return false;
                }
                // The data is from and including the 7th byte onwards. See 6.4.
                data = bytes.SubArray(MessageBase.MessageHeaderSize, bytes.Length - MessageBase.MessageHeaderSize);
            }
            // Data is from and including the 3rd byte, that is the 2nd and 3rd bytes inclusive. See 6.4.
            else
            {
                // This packet doesn't have extra data following the source byte.
                data = bytes.SubArray(2, 2);
            }

            // Message ID is in the first and second bytes inclusive.
            UInt16 messageID = BitConverter.ToUInt16(bytes.SubArray(0, 2), 0);
            // Communications protocol stores these values in little endian format internally.
            if (!BitConverter.IsLittleEndian)
            {
                messageID.SwapUInt16();
            }
            // Check in the message type is defined.
            MessageType messageType;
            // The message ID must be a MessageType member. Defined IDs that are not handled in the
            // switch return false as well.
            if (Enum.IsDefined(typeof(MessageType), (int)messageID))
            {
                messageType = (MessageType)messageID;
            }
            else
            {
                // Unknown message type is received.
                return false;
            }

            DeviceMessage message = null;
            switch (messageType)
            {
                // This message type is only used for legacy V1 hardware, use the same message as the V2 equivalent.
                case (MessageType.DeviceInformationResponse):
                    message = new DeviceInformationAdvertisement(data);
                    break;
                case (MessageType.MemoryAddressContentsAdvertisement):
                    message = new MemoryAddressContentsAdvertisement(data, 0);
                    break;
                case (MessageType.RackBayUsedAdvertisement):
                    message = new RackBayUsedAdvertisement(data, 0);
                    break;
                case (MessageType.FirmwareDownloadModeAdvertisement):
                    message = new FirmwareDownloadModeAdvertisement(data, 0);
                    break;
                case (MessageType.HardwareRichEventAdvertisement):
                    message = new HardwareRichEventAdvertisement(data);
                    break;
                default:
                    // No class is parsed for this message type.
                    return false;
            }

            // Shouldn't happen if the valid messages types are being handled.
            if (message != null)
            {
                packet = new LegacyUSBPacket(message);

                // Left-most bit of the destination byte is to be ignored. See 6.4.
                packet.DestinationAddress = bytes[4] & 0x7F;
                packet.SourceAddress = bytes[5];
                return true;
            }
            return false;
            
        }
        #endregion
        /// <summary>
        /// Source address of the hardware unit or remote control issuing the message. See 6.1.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">value is negative.</exception>
        public int SourceAddress
        {
            get { return _sourceAddress; }
            set
            {
                if (value < 0) { throw new ArgumentOutOfRangeException(); }
                _sourceAddress = value;
            }
        }

        /// <summary>
        /// Returns the packet, represented as an array of bytes, that is sent through a serial or USB device.
        /// </summary>
        /// <returns>An array of bytes that represents the packet.</returns>
        /// <remarks>The packet is built using the most recent information set for the source and destination byte addresses, the data and the message ID.</remarks>
        public byte[] Bytes()
        {
            return _message.Bytes(_destinationAddress, _sourceAddress);
        }

        /// <summary>
        /// Destination address of the hardware unit(s) that the message is intended for. See 6.1.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">value is negative.</exception>
        public int DestinationAddress
        {
            get { return _destinationAddress; }
            set
            {
                if (value < 0) { throw new ArgumentOutOfRangeException(); }
                _destinationAddress = value;
            }
        }

        public MessageBase Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LegacyUSBPacket"/> class with a default source and destination address that is set to 0.
        /// </summary>
        /// <param name="message">Message that forms the content of the data packet being sent.</param>
        /// <exception cref="ArgumentNullException"/>
        public LegacyUSBPacket(DeviceMessage message)
        {
            if (message == null) throw new ArgumentNullException();
            _message = message;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LegacyUSBPacket"/> class with a source and destination address.
        /// </summary>
        /// <param name="message">Message that forms the contents of the data packet being sent.</param>
        /// <param name="sourceAddress">Address of the hardware unit that will be sending the data packet; the source address.</param>
        /// <param name="destinationAddress">Address of the hardware unit that the data packet will be sent to; the destination address.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentOutOfRangeException">A source address or destination address is negative.</exception>
        public LegacyUSBPacket(DeviceMessage message, int sourceAddress, int destinationAddress)
        {
            if (message == null) { throw new ArgumentNullException(); }
            if (sourceAddress < 0) { throw new ArgumentOutOfRangeException("sourceAddress"); }
            if (destinationAddress < 0) { throw new ArgumentOutOfRangeException("destinationAddress"); }
            _sourceAddress = sourceAddress;
            _destinationAddress = destinationAddress;
            _message = message;
        }
    }
}
