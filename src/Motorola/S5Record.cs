/*
 * Count record created for "S5" lines. Its previous-record count is a settable value that the
 * parser leaves at zero.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    class S5Record : CountRecord
    {
        private int _numberOfPreviousRecords = 0;
        public int NumberOfPreviousRecords
        {
            get { return _numberOfPreviousRecords; }
            set { _numberOfPreviousRecords = value; }
        }
        public S5Record() : base()
        {

        }
    }
}
