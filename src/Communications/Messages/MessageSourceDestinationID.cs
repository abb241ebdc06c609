namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// An enumeration of messsage source and destinations.
    /// </summary>
    internal enum MessageSourceDestinationID
    {
        /// <summary>
        /// Host.
        /// </summary>
        Host = 0x01,

        /// <summary>
        /// Generic USB Hardware unit
        /// </summary>
        MultiChannelDevice = 0x11,

        /// <summary>
        /// cassette ID 0
        /// </summary>
        Bay0 = 0x21,

        /// <summary>
        /// cassette ID 1
        /// </summary>
        Bay1 = 0x22,

        /// <summary>
        /// cassette ID 2
        /// </summary>
        Bay2 = 0x23,

        /// <summary>
        /// cassette ID 3
        /// </summary>
        Bay3 = 0x24,

        /// <summary>
        /// cassette ID 4
        /// </summary>
        Bay4 = 0x25,

        /// <summary>
        /// cassette ID 5
        /// </summary>
        Bay5 = 0x26,

        /// <summary>
        /// cassette ID 6
        /// </summary>
        Bay6 = 0x27
    }
}
