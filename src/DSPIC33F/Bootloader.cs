/*
 * Holds the dsPIC33 bootloader's byte values: one enum of command codes numbered consecutively
 * from zero, and one of control characters.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.DSPIC33F
{
    /// <summary>
    /// Definitions for the dsPIC33 bootloader.
    /// </summary>
    class Bootloader
    {
        internal enum BootloaderCommands : byte
        {
            ReadBootloaderVersion = 0x00,
            ReadProgramMemory = 0x01,
            WriteProgramMemory = 0x02,
            EraseProgramMemory = 0x03,
            ReadEEData = 0x04,
            WriteEEData = 0x05,
            ReadConfiguration = 0x06,
            WriteConfiguration = 0x07,
            VerifyOk = 0x08
        }

        internal enum ControlCharacters : byte
        {
            /// <summary>
            /// Set from the character 'U' cast to byte, while the other control characters are
            /// numeric literals.
            /// </summary>
            STX = (byte)'U',
            ETX = 0x04,
            DLE = 0x05,
        }
    }
}
