/*
 * Abstract base for header S-records; S0Record derives from it.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public abstract class BlockHeaderRecord : SRecord
    {
        protected BlockHeaderRecord() : base() { }
    }
}
