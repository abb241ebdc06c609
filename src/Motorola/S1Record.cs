/*
 * Data record with a two-byte address, created for lines starting with "S1".
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class S1Record : DataRecord
    {
        private const int NumberOfAddressCharacters = 2;
        public S1Record() : base() { }
    }
}
