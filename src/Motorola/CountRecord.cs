/*
 * Abstract base for count S-records; S5Record derives from it.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public abstract class CountRecord : SRecord
    {
        protected CountRecord() : base() { }
    }
}
