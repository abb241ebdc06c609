namespace Thorlabs.MotionControl.FirmwareUpdateUtility.SilexMCS
{
    public enum RecordType
    {
        /// <summary>
        /// These numbers are the same as in the IntelHex enum, and type 3 is left out in the same
        /// way.
        /// </summary>
        DataRecord = 0,
        EndOfFileRecord = 1,
        ExtendedSegmentAddressRecord = 2,
        ExtendedLinearAddressRecord = 4,
        StartLinearAddressRecord = 5
    };
}
