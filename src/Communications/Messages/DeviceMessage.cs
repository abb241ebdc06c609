namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Represents a message to a device.
    /// </summary>
    public abstract class DeviceMessage : MessageBase
    {
        #region Properties
        /// <summary>
        /// When overriden in a derived class it returns the message IDNumber for the message type.
        /// </summary>
        internal abstract MessageType IDNumber { get; }
        #endregion

        /// <summary>
        /// Builds the wire bytes for this message. Destination and source are each truncated to one
        /// byte.
        /// </summary>
        internal abstract byte[] Bytes(int destination, int source);
    }
}
