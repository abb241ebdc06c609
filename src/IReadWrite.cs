namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// Provides an interface for a provider that can be both read and written.
    /// </summary>
    public interface IReadWrite : IRead, IWrite
    {
    }
}
