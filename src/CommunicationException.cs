using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// An exception which indicates that data received was corrupted or there was a time-out communicating with the unit.
    /// </summary>
    [Serializable]
    public class CommunicationException : Exception
    {
        
        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationException"/> class.
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="innerException">An inner exception used within this constructor</param>
        public CommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationException"/> class.
        /// </summary>
        /// <param name="message">The exception message.</param>
        public CommunicationException(string message) : base(message)
        {
        }

    }
}
