/*
 * Header record created by SRecord.TryParse for lines starting with "S0".
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    public class S0Record : BlockHeaderRecord
    {
        private const int NumberOfAddressCharacters = 2;

        public S0Record() : base() { }

    }
}
