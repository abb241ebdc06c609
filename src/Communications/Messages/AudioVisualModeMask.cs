namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    using System;

    /// <summary>
    /// Bit mask for the hardware indication setting.
    /// </summary>
    [Flags]
    internal enum AudioVisualModeMask
    {
        /// <summary>
        /// Visual indication on identify
        /// </summary>
        VisualIndicationOnIdentify = 0x00000001,

        /// <summary>
        /// Visual indication on limit switch.
        /// </summary>
        VisualIndicationOnLimitSwitch = 0x00000002,

        /// <summary>
        /// Visual indication on channel mode change.
        /// </summary>
        VisualIndicationOnModeChange = 0x00000004,

        /// <summary>
        /// Visual indication on channel active.
        /// </summary>
        VisualIndicationOnActive = 0x00000008,

        /// <summary>
        /// Visual indication for power.
        /// </summary>
        VisualIndicationForPower = 0x00000010,

        /// <summary>
        /// Sound indication on identify.
        /// </summary>
        SoundIndicationOnIdentify = 0x00000100,

        /// <summary>
        /// Sound indication on limit switch.
        /// </summary>
        SoundIndicationOnLimitSwitch = 0x00000200,

        /// <summary>
        /// Sound indication on mode change.
        /// </summary>
        SoundIndicationOnModeChange = 0x00000400
    }
}
