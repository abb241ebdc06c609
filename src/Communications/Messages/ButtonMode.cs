namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// The operating mode of the push buttons on the controller.
    /// </summary>
    public enum ButtonMode
    {
        /// <summary>
        /// Buttons in jogging mode.
        /// </summary>
        JogMode = 1,

        /// <summary>
        /// Buttons in position mode.
        /// </summary>
        PositionMode = 2,
    }
}
