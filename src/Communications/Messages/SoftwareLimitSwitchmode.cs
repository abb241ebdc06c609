using System.Runtime.Serialization;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Represents the mode of the software limit switches.
    /// </summary>
    [DataContract]
    public enum SoftwareLimitSwitchmode
    {
        /// <summary>
        /// Ignore the software limit switch.
        /// </summary>
        [EnumMember]
        Ignore = 1, 
        /// <summary>
        /// Stop the motor immediately if the software limit switch is reached.
        /// </summary>
        [EnumMember]
        ImmediateStopOnLimit = 2,
        /// <summary>
        /// Stop the motor on a profile if the software limit switch is reached.
        /// </summary>
        [EnumMember]
        ProfiledStopOnLimit = 3
    }
}
