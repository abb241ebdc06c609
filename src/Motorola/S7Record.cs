/*
 * End record for four-byte addresses, created for lines starting with "S7".
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class S7Record : EndOfBlockRecord
    {
        private const int NumberOfAddressCharacters = 4;
        public S7Record() : base() { }
    }
}
