// Sub namespace of FirmwareUpdateUtility;
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Interfaces
{
    /// <summary>
    /// Interface describing an object that supports both read and write operations...
    /// </summary>
    public interface IReadWrite : IRead, IWrite
    {
    }
}
