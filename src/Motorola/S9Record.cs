/*
 * End record for two-byte addresses, created for lines starting with "S9".
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class S9Record : EndOfBlockRecord
    {
        private const int NumberOfAddressCharacters = 2;      

        public S9Record() : base() { }
    }
}
