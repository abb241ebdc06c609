namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Interfaces
{
    /// <summary>
    /// Interface describing a write-only object...
    /// </summary>
    public interface IWrite
    {
        /// <summary>
        /// Sends count bytes of buffer starting at offset.
        /// </summary>
        void Write(byte[] buffer, int offset, int count);
    }
}
