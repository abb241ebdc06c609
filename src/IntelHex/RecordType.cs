/*
 * Numbers the six Intel HEX record kinds by the type byte each record line carries, 0 through 5.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex
{
	// https://en.wikipedia.org/wiki/Intel_HEX

	public enum RecordType
	{
		DataRecord = 0,
		EndOfFileRecord = 1,
		ExtendedSegmentAddressRecord = 2,
		StartSegmentAddressRecord = 3,
		ExtendedLinearAddressRecord = 4,
		StartLinearAddressRecord = 5
	};
}
