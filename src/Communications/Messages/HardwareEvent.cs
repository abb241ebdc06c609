namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Defines a list of hardware generated error codes.
    /// </summary>
    public enum HardwareEvent
    {
        #region OKWNG

        /// <summary>
        /// OK, normal operating condition.
        /// </summary>
        P_OK = 0x8000,

        /// <summary>
        /// A high temperature limit has been reached.
        /// </summary>
        P_WNG_HIGHTEMP = 1,

        /// <summary>
        /// A low temperature limit has been reached.
        /// </summary>
        P_WNG_LOWTEMP = 2,

        /// <summary>
        /// Device Busy
        /// </summary>
        P_WNG_BUSY = 3,

        #endregion

        #region ERR

        /// <summary>
        /// Unknown error
        /// </summary>
        P_ERR_UNKNOWN = 0x8001,

        /// <summary>
        /// Unknown parameter error
        /// </summary>
        P_ERR_UNKNOWNPARAM = 0x8002,

        /// <summary>
        /// Run time parameter setting exceeds software stop
        /// </summary>
        P_ERR_PARAMOVERLIMIT = 0x8003,

        /// <summary>
        /// Run time parameter setting below software stop
        /// </summary>
        P_ERR_PARAMUNDERLIMIT = 0x8004,

        /// <summary>
        /// Controller busy
        /// </summary>
        P_ERR_BUSY = 0x8005,

        /// <summary>
        /// Unspecified fault
        /// </summary>
        P_ERR_FAILED = 0x8006,

        /// <summary>
        /// No response to host
        /// </summary>
        P_ERR_NORESPONSE = 0x8007,

        /// <summary>
        /// Voltage under minimum limit has been applied to DAQ port
        /// </summary>
        P_ERR_UNDERLIMIT = 0x8008,

        /// <summary>
        /// Voltage over maximum limit has been applied to DAQ port
        /// </summary>
        P_ERR_OVERLIMIT = 0x8009,

        /// <summary>
        /// Over temperature
        /// </summary>
        P_ERR_OVERHEAT = 0x800a,

        /// <summary>
        /// The interlock switch has opened
        /// </summary>
        P_ERR_INTERLOCKOPEN = 0x800b,

        /// <summary>
        /// General LPSU Failed
        /// </summary>
        P_ERR_GPSU_FAILED = 0x8010,

        /// <summary>
        /// -15V supply below minimum
        /// </summary>
        P_ERR_GPSUNEG15V_UNDERLIMIT = 0x8013,

        /// <summary>
        /// -15V supply above maximum
        /// </summary>
        P_ERR_GPSUNEG15V_OVERLIMIT = 0x8014,

        /// <summary>
        /// +15V supply below minimum
        /// </summary>
        P_ERR_GPSU15V_UNDERLIMIT = 0x8011,

        /// <summary>
        /// +15V supply above maximum
        /// </summary>
        P_ERR_GPSU15V_OVERLIMIT = 0x8012,

        /// <summary>
        /// +48V supply below minimum
        /// </summary>
        P_ERR_GPSU48V_UNDERLIMIT = 0x8015,

        /// <summary>
        /// +48V supply above maximum
        /// </summary>
        P_ERR_GPSU48V_OVERLIMIT = 0x8016,

        /// <summary>
        /// +96V supply below minimum
        /// </summary>
        P_ERR_GPSU96V_UNDERLIMIT = 0x8017,

        /// <summary>
        /// +96V supply above maximum
        /// </summary>
        P_ERR_GPSU96V_OVERLIMIT = 0x8018,

        /// <summary>
        /// GPSUM -15V supply below minimum
        /// </summary>
        P_ERR_GPSUM15V_UNDERLIMIT = 0x8023,

        /// <summary>
        /// GPSUM -15V supply above maximum
        /// </summary>
        P_ERR_GPSUM15V_OVERLIMIT = 0x8024,

        /// <summary>
        /// GPSUM 5V M-board supply below minimum
        /// </summary>
        P_ERR_GPSU5VM_UNDERLIMIT = 0x8029,

        /// <summary>
        /// GPSUM 5V M-board supply above maximum
        /// </summary>
        P_ERR_GPSU5VM_OVERLIMIT = 0x8030,

        /// <summary>
        /// GPSUM 5V analogue supply below minimum
        /// </summary>
        P_ERR_GPSU5VA_UNDERLIMIT = 0x8031,

        /// <summary>
        /// GPSUM 5V analogue supply above maximum
        /// </summary>
        P_ERR_GPSU5VA_OVERLIMIT = 0x8032,

        /// <summary>
        /// GPSUM 5V Power M supply below minimum
        /// </summary>
        P_ERR_GPSUPOWM_UNDERLIMIT = 0x8033,

        /// <summary>
        /// GPSUM 5V Power M supply above maximum
        /// </summary>
        P_ERR_GPSUPOWM_OVERLIMIT = 0x8034,

        /// <summary>
        /// GPSUM 5V M-motor supply below minimum
        /// </summary>
        P_ERR_GPSU5VD_UNDERLIMIT = 0x8036,

        /// <summary>
        /// GPSUM 5V M-motor supply above maximum
        /// </summary>
        P_ERR_GPSU5VD_OVERLIMIT = 0x8037,

        /// <summary>
        /// Fan 1 motor current below minimum
        /// </summary>
        P_ERR_FAN1_UNDERLIMIT = 0x8040,

        /// <summary>
        /// Fan 1 motor current above maximum
        /// </summary>
        P_ERR_FAN1_OVERLIMIT = 0x8041,

        /// <summary>
        /// Fan 2 motor current below minimum
        /// </summary>
        P_ERR_FAN2_UNDERLIMIT = 0x8042,

        /// <summary>
        /// Fan 2 motor current above maximum
        /// </summary>
        P_ERR_FAN2_OVERLIMIT = 0x8043,

        /// <summary>
        /// These names have no description. Their values continue the 0x804x range used for
        /// power-supply and fan limits.
        /// </summary>
        P_ERR_MOTGPSU5VD_UNDERLIMIT = 0x8045,

        P_ERR_MOTGPSU5VD_OVERLIMIT = 0x8046,

        P_ERR_MOTFAN1_UNDERLIMIT = 0x8050,

        P_ERR_MOTFAN1_OVERLIMIT = 0x8051,

        P_ERR_MOTFAN2_UNDERLIMIT = 0x8052,

        P_ERR_MOTFAN2_OVERLIMIT = 0x8053,

        /// <summary>
        /// This has the same value as P_ERR_MOTFAN1_UNDERLIMIT (0x8050). Once converted to the
        /// enum, the two cannot be told apart, and formatting may print either name.
        /// </summary>
        P_ERR_HVAMP_OVERTEMP = 0x8050,

        /// <summary>
        /// This is the single code in the 0x806x range.
        /// </summary>
        P_ERR_BDC_POSERROR = 0x8060,

        /// <summary>
        /// Brushless Servo Controller Card communications error
        /// </summary>
        P_ERR_BSCC_COMMSERR = 0x8070,

        // Rack Error Codes
        P_ERR_RACK_HDRINCOMPLETE = 0x8020,
        /// <summary>
        /// The rack codes sit at 0x8020 to 0x8022, inside the numeric span of the power-supply
        /// codes, so they cannot be told apart from those by range.
        /// </summary>
        P_ERR_RACK_HDRBAD = 0x8021,
        P_ERR_RACK_PKTTOOLONG = 0x8022,

        #endregion

        #region MOD

        /// <summary>
        /// These codes use the 0x88xx range, separate from the 0x80xx error codes.
        /// </summary>
        P_MOD_ERRA = 0x8800,
        P_MOD_ERRB = 0x8801
        #endregion
    }
}
