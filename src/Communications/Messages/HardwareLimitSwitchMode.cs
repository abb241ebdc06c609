namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The actions that a limit switch can trigger
    /// </summary>
    [DataContract]
    public enum HardwareLimitSwitchMode
    {
        /// <summary>
        /// Ignores the limt switch.
        /// </summary>
        [EnumMember]
        SwitchIgnore = 1,

        /// <summary>
        /// Makes the circuit on the limit switch to signal
        /// </summary>
        [EnumMember]
        SwitchMakes = 2,

        /// <summary>
        /// Breaks the circuit on the limit switch to signal.
        /// </summary>
        [EnumMember]
        SwitchBreaks = 3,

        /// <summary>
        /// Makes the circuit on the limit switch to signal and starts the homing routine.
        /// </summary>
        [EnumMember]
        SwitchMakesForHome = 4,

        /// <summary>
        /// Breaks the circuit on the limit switch to signal and starts the homing routine.
        /// </summary>
        [EnumMember]
        SwitchBreaksForHome = 5,
    }
}
