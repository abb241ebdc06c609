namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// Defines the read method that an implementor should provide.
    /// </summary>
    public interface IRead
    {
        /// <summary>
        /// Reads data from the provider at the specified index in a buffer.
        /// </summary>
        /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified 
        /// byte array with the values between <paramref name="bytesToRead"/> and 
        /// (<paramref name="bytesToRead"/>+<paramref name="bytesRead"/>-1) replaced by the bytes 
        /// read from the provider.</param>
        /// <param name="bytesToRead">The maximum number of bytes to be read from the provider.</param>
        /// <param name="bytesRead">
        /// The total number of bytes read into the buffer. This is the same as a 
        /// specified though it can be less if it is not currently available, or zero (0) if 
        /// the end of the provider is reached.
        /// </param>
        void Read(ref byte[] buffer, int bytesToRead, ref int bytesRead);
    }
}
