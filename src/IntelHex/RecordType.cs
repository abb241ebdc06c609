namespace Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex
{
	// https://en.wikipedia.org/wiki/Intel_HEX

	public enum RecordType
	{
		/// <summary>
		/// Record type 3 has no member here, so casting a parsed type byte of 3 yields an unnamed
		/// value.
		/// </summary>
		DataRecord = 0,
		EndOfFileRecord = 1,
		ExtendedSegmentAddressRecord = 2,
		ExtendedLinearAddressRecord = 4,
		StartLinearAddressRecord = 5
	};
}
