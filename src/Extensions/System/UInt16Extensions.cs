using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions.System
{
    public static class UInt16Extensions
    {
        /// <summary>
        /// Switches the order of bytes within UInt16. 
        /// http://stackoverflow.com/a/19439943
        /// </summary>
        /// <param name="x"></param>
        public static UInt16 SwapUInt16(this UInt16 x)
        {
            // 0x1234 becomes 0x3412. The cast drops any bits shifted above 16.
            return (UInt16)(((x & 0x00ff) << 8) |
                         ((x >> 8) & 0x00ff));
        }
    }
}
