using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions.System
{
    public static class Int32Extensions
    {
        /// <summary>
        /// Returns the 2's compliment of the number.
        /// </summary>
        /// <param name="x"></param>
        public static int TwosCompliment(this int x)
        {
            // Equals -x, so 5 becomes -5. Int32.MinValue returns itself in unchecked arithmetic.
            return ~x+1;
        }

        /// <summary>
        /// Reverse the order of the bytes in a 32 bit number.
        /// http://stackoverflow.com/a/19439943
        /// </summary>
        /// <param name="x"></param>
        public static UInt32 SwapUInt32(UInt32 x)
        {    
            // Swaps the bytes within each half, then swaps the halves. 0x11223344 becomes
            // 0x44332211.
            return (((UInt16Extensions.SwapUInt16((UInt16)x) & 0x0000ffffu) << 16) |
                    (UInt16Extensions.SwapUInt16((UInt16)(x >> 16)) & 0x0000ffffu));
        }

    }
}
