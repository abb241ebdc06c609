/*
 * Abstract base for terminating S-records; S7, S8 and S9 derive from it.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public abstract class EndOfBlockRecord : SRecord
    {
        protected EndOfBlockRecord() : base() { }
    }
}
