/*
 * Data record with a four-byte address, created for lines starting with "S3".
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class S3Record : DataRecord
    {
        private const int NumberOfAddressCharacters = 4;
        public S3Record() : base() { }
    }
}
