/*
 * Data record with a three-byte address, created for lines starting with "S2".
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class S2Record : DataRecord
    {
        private const int NumberOfAddressCharacters = 3;
        public S2Record() : base() { }
    }
}
