/*
 * Abstract base for data S-records; S1, S2 and S3 records derive from it.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public abstract class DataRecord : SRecord
    {
        protected DataRecord() : base() { }
    }
}
