namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Defines the Motor Types.
    /// </summary>
    enum MotorType : int
    {
        /// <summary>
        /// This is an unknown Motor Type.
        /// </summary>
        UnknownMotor = 0,

        /// <summary>
        /// NoMotor (1) is separate from UnknownMotor (0). After Z712Actuator (3) the values jump to
        /// 8, so 4 to 7 have no name.
        /// </summary>
        NoMotor = 1,

        /// <summary>
        /// Z 706 linear actuator
        /// </summary>
        Z706Actuator = 2,

        /// <summary>
        /// Z 712 linear actuator
        /// </summary>
        Z712Actuator = 3, 

        /// <summary>
        /// MTS 50 Z8 linear actuator
        /// </summary>
        MTS50_Z8 = 8
    }
}
