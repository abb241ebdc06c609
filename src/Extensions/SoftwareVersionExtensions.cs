using System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions
{
    public static class SoftwareVersionExtensions
    {
        /// <summary>
        /// Converts software version to a version object.
        /// </summary>
        /// <param name="x">Software version.</param>
        /// <returns><c>Version</c> with build 0.</returns>
        public static Version ToVersion(this Communications.Core.SoftwareVersion x)
        {
            // Revision goes into the fourth field. For 2.1 revision 5 the result is 2.1.0.5.
            // Version throws for negative parts.
            return new Version(x.Major, x.Minor, 0, x.Revision);
        }
    }
}
