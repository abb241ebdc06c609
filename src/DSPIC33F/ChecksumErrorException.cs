using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.DSPIC33F
{
    /// <summary>
    /// Exception thrown when the checksum doesn't match during the firmware update process.
    /// </summary>
    [Serializable]
    public class ChecksumErrorException : Exception
    {
        /// <summary>
        /// These three constructors follow Exception's usual set, so a caller can wrap an
        /// underlying error.
        /// </summary>
        public ChecksumErrorException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public ChecksumErrorException(string message) : base(message)
        {
        }

        public ChecksumErrorException()
        {
        }
    }
}
