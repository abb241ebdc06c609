/*
 * Defines the byte values the PIC24F device code uses to frame packets (two STX to start, ETX to
 * end, DLE to escape) and the command codes placed first in a packet's payload.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.PIC24F
{
    class Bootloader
    {
        internal enum ControlCharacters : byte
        {
            STX = 0x55,
            ETX = 0x04,
            DLE = 0x05
        }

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
    }
}
