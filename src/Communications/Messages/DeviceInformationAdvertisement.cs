using System;
using System.Linq;
using System.Text;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Core;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions.System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Represents the response of a standard APT hardware unit or a controller to a request for device information from the PC.
    /// </summary>
    [Serializable]
    public class DeviceInformationAdvertisement : DeviceMessage
    {
        

        #region Constants

        /// <summary>
        /// Field offsets and sizes inside the data part of a device information advertisement. The
        /// highest offset read is 82, so the message needs at least 84 bytes.
        /// </summary>
        private const int ModelNameByteCount = 8;
        private const int DescriptionByteCount = 48;
        private const int UnusedSpaceByteCount = 10;
        private const int SerialNumberByteCount = 4;
        private const int DeviceTypeByteCount = 1;
        private const int SoftwareVersionByteCount = 4;

        private const int _serialNumberIndex = 0;
        private const int _modelNameIndex = 4;
        private const int _deviceTypeIndex = 12;
        private const int _softwareRevisionIndex = 14;
        private const int _softwareMinorIndex = 15;
        private const int _softwareMajorIndex = 16;
        private const int _descriptionIndex = 18;
        private const int _futureUseSpaceIndex = 66;
        private const int _motorIdentityIndex = 76;
        private const int _hardwareVersionIndex = 78;
        private const int _modificationStateIndex = 80;
        private const int _numberOfChannelsindex = 82;
        #endregion

        #region Private Fields

        private DeviceType _deviceType;

        [NonSerialized]
        SoftwareVersion _softwareVersion;
        private int _hardwareVersion;
        private int _modificationState;
        private int _numberOfChannels;

        #endregion
        /// <summary>
        /// Gets or sets the description for the hardware unit, a maximum of 48 bytes.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (value == null)
                {
                    throw new Exception("Value cannot be null.");
                }
                _description = value;
            }
        }

        private string _serialNumber = String.Empty;
        private string _modelName = String.Empty;
        private string _description = String.Empty;
        
        /// <summary>
        /// Represents a device information advertisement message, whereby the hardware unit describes itself.
        /// </summary>
        public DeviceInformationAdvertisement(string serialNumber)
        {

        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DeviceInformationAdvertisement"/> class.
        /// </summary>
        public DeviceInformationAdvertisement()
        {
            
        }

        /// <summary>
        /// Parses the advertisement data. It throws if the array is too short for the offsets, or
        /// if byte 12 is not a DeviceType.
        /// </summary>
        internal DeviceInformationAdvertisement(byte[] message)
        {
            UTF8Encoding uTF8Encoding = new UTF8Encoding();
            /* Serial Number
             * 4 bytes
             */
            _serialNumber = BitConverter.ToInt32(message, _serialNumberIndex).ToString();

            /* Model Number
             * 8 bytes
             */
            _modelName = uTF8Encoding.GetString(message, _modelNameIndex, ModelNameByteCount);
            // See 6.6.1 - the response string has trailing nulls. None of the other strings have this trailing null.
            // See example C.
            _modelName = _modelName.TrimEnd("\0".ToCharArray());

            /* Device Type
             * 2 bytes
             */
            if (!Enum.IsDefined(typeof(DeviceType), (int)message[_deviceTypeIndex]))
            {
                throw new Exception("Device type is unknown");
            }
            _deviceType = (DeviceType)(message[_deviceTypeIndex]);

            /* Firmware Version
             * 4 bytes - little endian
             * See Example C when first using this class.
             */
            _softwareVersion.Major = BitConverter.ToInt16(message, _softwareMajorIndex);
            _softwareVersion.Minor = message[_softwareMinorIndex];
            _softwareVersion.Revision = message[_softwareRevisionIndex];

            _description = uTF8Encoding.GetString(message, _descriptionIndex, DescriptionByteCount);
            // See 6.6.1 - the response string has trailing nulls. None of the other strings have this trailing null.
            _description = _description.TrimEnd("\0".ToCharArray());

            /* Description
             * 48 bytes
             */

            /* 
             * Future Use Space
             * 10 bytes
             * All 0x0.
             */

            /* Motor Identity
             * 2 bytes
             */
            UInt16 motorIdentity = BitConverter.ToUInt16(message, _motorIdentityIndex);
            // Communications protocol stores these values in little endian format internally.
            if (!BitConverter.IsLittleEndian)
            {
                motorIdentity.SwapUInt16();
            }
            // Check in the message type is defined.
            if (!Enum.IsDefined(typeof(MotorType), (int)motorIdentity))
            {
                // Unknown motor type is handled elsewhere.
            }


            /* Hardware Version
             * 2 bytes
             * Future use. 
             */
            _hardwareVersion = BitConverter.ToInt16(message, _hardwareVersionIndex);

            /* Modification State
             * 2 bytes
             * Future use.
             */
            _modificationState = BitConverter.ToInt16(message, _modificationStateIndex);

            /* Number of Channels
             * 2 bytes
             * Future use. Channel supported of the hardware unit: 2 for Polestar Piezo Rhino, 1 for all others.
             */
            _numberOfChannels = BitConverter.ToInt16(message, _numberOfChannelsindex);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the model name of the hardware unit.
        /// </summary>
        /// <exception cref="Exception">Value is null.</exception>
        public string ModelName
        {
            get { return _modelName; }
            set
            {
                if (value == null)
                {
                    throw new Exception("Model name cannot be null.");
                }
                _modelName = value;
            }
        }

        /// <summary>
        /// Gets or sets the device type of the hardware unit.
        /// </summary>
        /// <remarks>Unknown configurations are ignored.</remarks>
        internal DeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        /// <summary>
        /// Gets or sets the serial number of the hardware unit.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        /// <summary>
        /// Gets the software version indicating the firmware version of the hardware unit.
        /// </summary>
        /// <remarks>API uses software versioning but different terminology name of: patch.minor.version</remarks>
        public SoftwareVersion SoftwareVersion
        {
            get { return _softwareVersion; }
            set { _softwareVersion = value; }
        }

        /// <summary>
        /// Future use. 2 Bytes
        /// </summary>
        public int HardwareVersion
        {
            get { return _hardwareVersion; }
            set { _hardwareVersion = value; }
        }

        public int ModificationState
        {
            get { return _modificationState; }
            set { _modificationState = value; }
        }

        /// <summary>
        /// Future use. Channel supported of the hardware unit: 2 for Polestar Piezo Rhino, 1 for all others.
        /// </summary>
        public int NumberOfChannels
        {
            get { return _numberOfChannels; }
            set { _numberOfChannels = value; }
        }
    #endregion

        #region Public Methods

        /// <summary>
        /// This is a receive-only message, so it cannot be serialized.
        /// </summary>
        internal override byte[] Bytes(int destination, int source)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Properties

        internal override MessageType IDNumber
        {
            get { return MessageType.DeviceInformationResponse; }
        }
        #endregion
    }
}
