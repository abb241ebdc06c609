/*
 * Gives readable names to two 16-bit device ID values.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.STM32
{
    public enum DeviceID : ushort
    {
        STM32F405xx_07xxAndSTM32F415xx_17xx = 0x0413,
        STM32F42xxxAndSTM32F43xxx = 0x0419
    }
}
