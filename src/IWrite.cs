namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// Provides an interface for writing to a device type.
    /// </summary>
    public interface IWrite
    {
        /// <summary>
        /// Writes a sequence of bytes to the current provider.
        /// </summary>
        /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the provider.</param>
        /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the provider.</param>
        /// <param name="count">The number of bytes to be written to the provider.</param>
        void Write(byte[] buffer, int offset, int count);
    }
}
