/*
 * Gives FTDI USB chip types fixed uint codes, so a numeric device-type value casts straight onto a
 * member.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX
{
    internal enum DeviceType : uint
    {
      FT_DEVICE_232BM = 0,
      FT_DEVICE_232AM = 1,
      FT_DEVICE_100AX = 2,
      /// <summary>
      /// Code 3 marks an unrecognised chip.
      /// </summary>
      FT_DEVICE_UNKNOWN = 3,
      FT_DEVICE_2232C = 4,
      FT_DEVICE_232R = 5,
      FT_DEVICE_2232H = 6,
      FT_DEVICE_4232H = 7,
      FT_DEVICE_232H = 8
    }
}
