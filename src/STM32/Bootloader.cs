namespace Thorlabs.MotionControl.FirmwareUpdateUtility.STM32
{
    internal static class Bootloader
    {
        /// <summary>
        /// This is not enumerated in the AN, but is required to put a chip into system boot mode.
        /// </summary>
        internal const byte EnterSystemBootModeSpecialCommand = 0x7F;

        /// <summary>
        /// Each command and data block must be answered with ACK before the next one is sent; NACK
        /// means it was refused.
        /// </summary>
        internal const byte ACK  = 0x79;
        internal const byte NACK = 0x1F;

        /// <summary>
        /// Each command is one byte and is sent together with its bitwise complement, so 0x31 goes
        /// out as 0x31 0xCE.
        /// </summary>
        internal enum Commands : byte
        {
            Get                           = 0x00,
            GetVersionAndReadProtectionStatus = 0x01,
            GetID                         = 0x02,
            ReadMemory                    = 0x11, // note: 17
            Go                            = 0x21, // note: 33
            WriteMemory                   = 0x31,
            Erase                         = 0x43, // note 67
            ExtendedErase                 = 0x44, // note 68
            WriteProtect                  = 0x63,
            WriteUnprotect                = 0x73,
            ReadoutProtect                = 0x82,
            ReadoutUnprotect              = 0x92
        }
    }
}
