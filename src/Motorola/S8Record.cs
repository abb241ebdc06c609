/*
 * End record for three-byte addresses, created for lines starting with "S8".
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class S8Record : EndOfBlockRecord
    {
        private const int NumberOfAddressCharacters = 3;
        public S8Record() : base() { }
    }
}
