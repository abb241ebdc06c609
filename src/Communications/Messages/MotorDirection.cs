/*
 * Names the two motor directions with the fixed codes 1 and 2.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    public enum MotorDirection
    {
        Clockwise = 1, // 0x0001
        CounterClockwise = 2, // 0x0002
    }
}
