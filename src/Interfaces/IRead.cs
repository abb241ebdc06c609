namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Interfaces
{
    /// <summary>
    /// Interface describing a read-only object...
    /// </summary>
    public interface IRead
    {
        /// <summary>
        /// Fills buffer with up to bytesToRead bytes and reports the count through bytesRead;
        /// readTimeOut is passed through to the implementation.
        /// </summary>
        void Read(ref byte[] buffer, int bytesToRead, ref int bytesRead, int readTimeOut);
    }
}
