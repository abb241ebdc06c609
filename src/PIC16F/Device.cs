/*
 * Abstract base for PIC16F devices that adds nothing to the Device class it derives from.
 */
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.PIC16F
{
    abstract class Device : Thorlabs.MotionControl.FirmwareUpdateUtility.Device
    {
        protected Device()
        {

        }
    }
}
