using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Exceptions
{
    /// <summary>
    /// Exception that is thrown when a communications error occurs.
    /// </summary>
    [System.Serializable]
    public class CommunicationException : Exception
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="CommunicationException"/> class with specified detail message.
        /// </summary>
        /// <param name="message">A message to include with this exception.</param>
        public CommunicationException(String message) : base(message) { }

        /// <summary>
        /// Initialises a new instance of the <see cref="CommunicationException"/> class with specified detail message and a reference to the inner exception.
        /// </summary>
        /// <param name="message">A message to include with this exception.</param>
        /// <param name="ex">A reference to the inner exception.</param>
        public CommunicationException(String message, Exception ex) : base(message, ex) { }
    }
}
