namespace Thorlabs.MotionControl.FirmwareUpdateUtility.SilexMCS
{
    public enum RecordType
    {
        /// <summary>
        /// These numbers are the same as in the IntelHex enum.
        /// </summary>
        DataRecord = 0,
        EndOfFileRecord = 1,
        ExtendedSegmentAddressRecord = 2,
        StartSegmentAddressRecord = 3,
        ExtendedLinearAddressRecord = 4,
        StartLinearAddressRecord = 5
    };
}
