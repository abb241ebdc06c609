namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Contains constant members relevant to the message class.
    /// </summary>
    public abstract class MessageBase
    {
        #region Fields
        /// <summary>
        /// The common values for a host-controller message.
        /// </summary>
        internal const int MessageHeaderSize = 6;

        /// <summary>
        /// Mask used to indicate whether a message header is associated with a data packet.
        /// </summary>
        internal const byte ExtraBytesMask = 0x80;
        #endregion

        #region Protected Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBase"/> class.
        /// </summary>
        protected MessageBase()
        {

        }
        #endregion
    }
}
