using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola
{
    // https://en.wikipedia.org/wiki/SREC_(file_format)

    /*
    Record  Record Type Description From Wikipedia.

    S0	   SREC header	 This is required to be the first record, and is set by the program to provide information about the file that follows. The content of this record typically doesn't matter to the microcontroller and is used by the CPU operator or the programming tool. It should not be loaded onto the microcontroller. This has the same role as the header record described in the BNPF file format. For example, setting it up the record to have an arbitrary value may describe what the file is about.
    S1	Code/Data of 2-byte addresses	The most common type of record, representing loadable code or data with 2-byte addresses.
    S2	Code/Data of 3-byte addresses	Representing loadable code or data with 3-byte addresses.
    S3	Code/Data of 4-byte addresses	Representing loadable code or data with 4-byte addresses.
    S4	Reserved	reserved
    S5	Count of previous S1,S2,S3 records	Optionally used just before S7/S8/S9 record to show the count of all S1/S2/S3 records in the file. This can serve as a quality check when reading in SREC data.
    S6	Reserved	reserved
    S7	Execution start address	When present, S7 must be the last record in the SREC file. Similar to S8 the S7 record may have an address field where a program (e.g. the linker) may specify the start address. Not all systems that support long addresses can use this record, for which reason the S8 record was specified.
    S8	Execution start address	When present, S8 must be the last record in the SREC file. It may contain an address where the program (e.g. the linker) has specified the start address. Systems which do not set the start address within the S8 record may use the S9 instead.
    S9	Execution start address	Typically used at the end of file to provide an initial IP for the CPU ; the record has 2-byte addresses.
    */

    public enum SRecordType
    {
        /// <summary>
        /// Each value packs the two ASCII characters of the record prefix into one int, so 'S'
        /// (0x53) shifted left 8 bits OR '0' (0x30) gives 0x5330. A record can be matched by
        /// combining its first two characters the same way.
        /// </summary>
        S0 = 'S' << 8 | '0',
        S1 = 'S' << 8 | '1',
        S2 = 'S' << 8 | '2',
        S3 = 'S' << 8 | '3',
        /// <summary>
        /// S4 and S6 are reserved, so any other prefix matches no member.
        /// </summary>
        S5 = 'S' << 8 | '5',
        S7 = 'S' << 8 | '7',
        S8 = 'S' << 8 | '8',
        S9 = 'S' << 8 | '9'
    }
}
