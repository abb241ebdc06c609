using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions.System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Instructs the hardware unit to from memory and transmit the development parameters.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DevelopmentParametersSet : DeviceMessage
    {
        #region Private Fields

        [DataMember]
        List<byte> _parameters;
        #endregion

        #region Public Methods
        /// <summary>
        /// Represents the Development Parameters Set 
        /// </summary>
        public const int NumberOfDevelopmentParameters = 40;
        public IList<byte> Parameters
        {
            get { return _parameters.AsReadOnly(); }
        }

        /// <summary>
        /// Initialises the new instance of the <see cref="DevelopmentParametersSet"/> class
        /// </summary>
        /// <param name="parameters">Sets the list of bytes to the development parameters</param>
        public DevelopmentParametersSet(byte[] parameters)
        {
            // The capacity is only a hint. Any number of parameter bytes is accepted here.
            _parameters = new List<byte>(NumberOfDevelopmentParameters);
            for(int i = 0; i < parameters.Length;i++)
            {
               _parameters.Add(parameters[i]);
            }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="DevelopmentParametersSet"/> class.
        /// </summary>
        public DevelopmentParametersSet()
        {
            _parameters = new List<byte>(NumberOfDevelopmentParameters);
        }

        /// <summary>
        /// Writes the ID, a length of 40, destination with 0x80 set, source, and then 40 parameter
        /// bytes. Fewer than 40 stored parameters makes the Write throw.
        /// </summary>
        internal override byte[] Bytes(int destination, int source)
        {

            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            System.IO.BinaryWriter binaryWriter = new System.IO.BinaryWriter(memoryStream);

            // Message ID (2 bytes)
            binaryWriter.Write((UInt16)IDNumber);

            // Number of extra data bytes
            binaryWriter.Write((UInt16)NumberOfDevelopmentParameters);

            // Destination (1 byte)
            // Bit 0x80 is # Destination has extra bytes (set to 1 for legacy APT devices)
            binaryWriter.Write((byte)(destination + ExtraBytesMask));

            // Source (1 byte)
            binaryWriter.Write((byte)source);

            binaryWriter.Write(_parameters.ToArray(), 0, NumberOfDevelopmentParameters);

            return memoryStream.ToArray(); 
        }
        #endregion

        #region Properties
        internal override MessageType IDNumber
        {
            get { return MessageType.DevelopmentParametersSet; }
        }
        #endregion
    }
}
