using System.Collections.Generic;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.USB
{
    /// <summary>
    /// Represents a collection of packets.
    /// </summary>
    public class LegacyUSBPacketCollection : List<LegacyUSBPacket>
    {

    }
}
