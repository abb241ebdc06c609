using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Exceptions
{
    /// <summary>
    /// Exception that is thrown when error occurs in USB communications module.
    /// </summary>
    [Serializable]
    public class USBIOException : Exception
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="USBIOException"/> class.
        /// </summary>
        public USBIOException() { }

        /// <summary>
        /// Initialises a new instance of the <see cref="USBIOException"/> class with specified detail message.
        /// </summary>
        /// <param name="message">A message to include with this exception.</param>
        public USBIOException(string message) : base(message) { }

        /// <summary>
        /// Initialises a new instance of the <see cref="USBIOException"/> class with specified detail message and a reference to the inner exception.
        /// </summary>
        /// <param name="message">A message to include with this exception.</param>
        /// <param name="innerexception">A reference to the inner exception.</param>
        public USBIOException(string message, Exception innerexception) : base(message, innerexception) { }
    }
}
