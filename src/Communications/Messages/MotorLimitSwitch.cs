/*
 * Names the clockwise (1) and counterclockwise (4) limit switch codes.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    public enum MotorLimitSwitch
    {
        Clockwise = 1, // 0x0001
        CounterClockwise = 4, // 0x0004
    }
}
