using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.STM32
{
    // Used as an index into the access array (bitfield) for the global chip erase command...
    //  Each 1 within the bitfield means "do not remove access to this memory page".
    //  Note: Ignored if bits 0-11 "are set to 0x3FFF" (sending bits 0-11 set to 1 erases the whole conent of the flash memory...
    //  This allows for a page or group of pages to be erased while retaining (i.e., protecting) others from being earsed...
    public enum ExtendedEraseBulkScope : int
    {
        Bank1 = 0xFFFE,
        Bank2 = 0xFFFD,
        Global = 0xFFFF,
    }
 

    // Source: AN3156.04/20.13 (applicable to STM32F0, STM32F3, STM32F7, STM32L0, STM32L1 family of devices)
    // Device Unique ID (for identifying device used)
    public enum DeviceIDs : ushort
    {
        STM32F40xxx_AND_41xxx = 0x413,      // Single-bank flash memory
        STM32F42xxx_AND_43xxx = 0x419,      // Dual-bank flash memory
        STM32F72xxx_AND_73xxx = 0x452,      // Dual-bank flash memory
        STM32F74xxx_AND_75xxx = 0x449,      // Dual-bank flash memory
        STM32F76xxx_AND_77xxx = 0x451,      // Dual-bank flash memory
        STM32G031 = 0x466,                  // Single-bank flash memory in this case (secure and non-secure)
        STM32H74xxx_AND_75xxx = 0x450,      // Single-bank flash memory
        STM32H7A3xx_AND_B3xx  = 0x480,      // Dual-bank flash memory
        STM32L01xxx_AND_02xxx = 0x457,      // Single-bank flash memory
        STM32L031xx_AND_041xx = 0x425,      // Single-bank flash memory
        STM32L05xxx_AND_06xxx = 0x417,      // Single-bank flash memory
        STM32L07xxx_AND_08xxx = 0x447,      // Single-bank flash memory
        STM32L1xxx68_AND_6B   = 0x416,      // Single-bank flash memory
        STM32L1xxx68A_AND_6BA = 0x429,      // Single-bank flash memory
        STM32L1xxxC           = 0x427,      // Single-bank flash memory
        STM32L1xxxD           = 0x436,      // Single-bank flash memory
        STM32L1xxxE           = 0x437,      // Dual-bank flash memory
        STM32L412xx_AND_422xx = 0x464,      // Single-bank flash memory
        STM32L43xxx_AND_44xxx = 0x435,      // Dual-bank flash memory
        STM32L45xxx_AND_46xxx = 0x462,      // Dual-bank flash memory
        STM32L47xxx_AND_48xxx = 0x415,      // Dual-bank flash memory
        STM32L496xx_AND_4A6xx = 0x461,      // Dual-bank flash memory
        STM32L4Rxx_AND_4Sxx   = 0x470,      // Dual-bank flash memory
        STM32L4P5xx_AND_Q5xx  = 0x471,      // Single-bank flash memory
        STM32WB50xx_AND_WB55xx = 0x495,     // Single-bank flash memory
        STM32WLE5xx = 0x497                 // Single-bank flash memory
    }
}
