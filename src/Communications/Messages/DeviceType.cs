namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// These values are device type codes, not ordered by value. RackRouter is 0x0003, below the
    /// controllers that start at 0x0010. Changing a value changes how that device type is
    /// identified.
    /// </summary>
    internal enum DeviceType
    {
        /// <summary>
        /// Stepper motor controller.
        /// </summary>
        MotorController = 0x0010,

        /// <summary>
        /// Piezo controller.
        /// </summary>
        PiezoController = 0x0012,

        /// <summary>
        /// Power meter.
        /// </summary>
        PowerMeter = 0x0013,

        /// <summary>
        /// NanoTrak controller.
        /// </summary>
        NanoTrak = 0x0014,

        /// <summary>
        /// Photonics mount controller.
        /// </summary>
        PhotonicsController = 0x0015,

        /// <summary>
        /// Piezo motor.
        /// </summary>
        PiezoMotor = 0x0016,

        /// <summary>
        /// Router.
        /// </summary>
        RouterMotor = 0x0020,

        /// <summary>
        /// Piezo Router.
        /// </summary>
        RouterPiezo = 0x0022,

        /// <summary>
        /// Mixed Router.
        /// </summary>
        RouterMixed = 0x0023,

        /// <summary>
        /// Rack.
        /// </summary>
        RackRouter = 0x0003,

        /// <summary>
        /// Brushless Servo Controller Card.
        /// </summary>
        BrushlessServoControllerCard = 0x002C,

        /// <summary>
        /// Brushless BenchTop Controller.
        /// </summary>
        BrushlessBenchTopController = 0x002D,

        /// <summary>
        /// TDI Controller Card.
        /// </summary>
        TDIController = 0x002F,
    }
}
