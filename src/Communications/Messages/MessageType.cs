/*
 * Gives each kind of message the communications layer handles a fixed integer code. A code read as
 * an int can be cast to MessageType and compared, and a member can be cast back to int to recover
 * its code. Every member has an explicit value, so the order of declaration has no effect. Many
 * groups sit at consecutive values in set, request and reply order. Exactly two pairs of names
 * share one value.
 */
namespace Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages
{
    /// <summary>
    /// Message types for communications
    /// </summary>
    public enum MessageType : int
    {
        /// <summary>
        /// Undefined messsage
        /// </summary>
        Null = 0,
        /// <summary>
        /// The values from 1 to 30 are written in decimal and leave gaps at 4, 7 to 15 and 19.
        /// Casting one of those gap integers to MessageType gives a value that matches no name, and
        /// Enum.IsDefined reports it as undefined.
        /// </summary>
        Ping = 1,
        Disconnect = 2,
        TimeSet = 3,
        /// <summary>
        /// The request and its response sit at 5 and 6, so the response code is the request code
        /// plus one.
        /// </summary>
        DeviceInformationRequest = 5,
        DeviceInformationResponse = 6,
        /// <summary>
        /// The set member for device information sits at 16, away from its request and response
        /// pair at 5 and 6.
        /// </summary>
        DeviceInformationSet = 16,
        UpdateMessagesStart = 17,
        UpdateMessagesStop = 18,
        DevelopmentParametersSet = 20,
        DevelopmentParametersRequest = 21,
        DevelopmentParametersAdvertisement = 22,
        /// <summary>
        /// Enable and disable form an adjacent pair at 23 and 24.
        /// </summary>
        FlashProgrammingEnable = 23,
        FlashProgrammingDisable = 24,
        HostRunning = 25,
        FirmwareDownloadModeSet = 26,
        FirmwareDownloadModeAdvertisement = 27,
        MemoryAddressContentsRequest = 28,
        MemoryAddressContentsAdvertisement = 29,
        MemoryAddressContentsSet = 30,
        /// <summary>
        /// 0x20 is 32 in decimal, so this member continues the decimal run from 30:
        /// SetFlashProgramData and SoftwareReset take 33 and 34. Either notation compiles to the
        /// same int.
        /// </summary>
        MGMSG_START_SERVER_RUNNING_MSGS = 0x20,
        SetFlashProgramData = 33,
        SoftwareReset = 34,
        /// <summary>
        /// The 0x30 to 0x35 group runs start (0x30), ready/error (0x31), set data (0x32), verify
        /// (0x33), request data (0x34) and get data (0x35).
        /// </summary>
        MGMSG_SET_START_FP_PROG = 0x30,
        MGMSG_GET_FP_READY_ERROR = 0x31,
        MGMSG_SET_FP_PROG_DATA = 0x32,
        MGMSG_VERIFY_FP_PROG_DATA = 0x33,
        MGMSG_REQ_FP_PROG_DATA = 0x34,
        MGMSG_GET_FP_PROG_DATA = 0x35,
        /// <summary>
        /// The host address uses the SET, REQ, GET order at 0x40, 0x41 and 0x42.
        /// </summary>
        MGMSG_HW_SET_HOSTADDRESS = 0x40,
        MGMSG_HW_REQ_HOSTADDRESS = 0x41,
        MGMSG_HW_GET_HOSTADDRESS = 0x42,
        RackBayUsedRequest = 0x60,
        RackBayUsedAdvertisement = 0x61,
        /// <summary>
        /// BayUsedRequest and HubBayUsedRequest both equal 0x65, and BayUsedAdvertisement and
        /// HubBayUsedAdvertisement both equal 0x66. A received 0x65 therefore compares equal to
        /// either name, and the value alone cannot tell them apart.
        /// </summary>
        BayUsedRequest = 0x65,
        BayUsedAdvertisement = 0x66,
        /// <summary>
        /// These names repeat the values above. A switch over MessageType cannot list both names of
        /// a pair as case labels, because the compiler rejects duplicate case values. ToString on
        /// 0x65 or 0x66 may return either name.
        /// </summary>
        HubBayUsedRequest = 0x65,
        HubBayUsedAdvertisement = 0x66,
        /// <summary>
        /// Duty cycle, power supply and cooling each use a request and advertisement pair. The
        /// request takes the even code and the advertisement takes the next odd one, from 0x70 to
        /// 0x75.
        /// </summary>
        DutyCycleInformationRequest = 0x70,
        DutyCycleInformationAdvertisement = 0x71,
        PowerSupplyInformationRequest = 0x72,
        PowerSupplyInformationAdvertisement = 0x73,
        CoolingInformationRequest = 0x74,
        CoolingInformationAdvertisement = 0x75,
        HardwareEventAdvertisement = 0x80,
        HardwareRichEventAdvertisement = 0x81,
        /// <summary>
        /// From 0x210 the codes run in Set, Request, Advertisement triples at consecutive values,
        /// for example 0x210, 0x211 and 0x212 for the channel enable state.
        /// </summary>
        ChannelEnableStateSet = 0x210,
        ChannelEnableStateRequest = 0x211,
        ChannelEnableStateAdvertisement = 0x212,
        DigitalOutputsSet = 0x213,
        DigitalOutputsRequest = 0x214,
        DigitalOutputsAdvertisement = 0x215,
        SerialPortParametersSet = 0x218,
        SerialportParametersRequest = 0x219,
        SerialPortParametersAdvertisement = 0x220,
        MGMSG_MOD_WRITESERPORTDATA = 0x221,
        MGMSG_MOD_READSERPORTDATA = 0x222,
        Identify = 0x223,
        SaveSettingsToMemory = 0x224,
        SaveSettingsToMemoryAdvertisement = 0x225,
        RackStatusBitsRequest = 0x226,
        RackStatusBitsAdvertisement = 0x227,
        MGMSG_RACK_SET_DIGOUTPUTS = 0x228,
        MGMSG_RACK_REQ_DIGOUTPUTS = 0x229,
        /// <summary>
        /// 560 is written in decimal and equals 0x230. Enum values are plain ints, so the notation
        /// has no effect on comparisons or casts.
        /// </summary>
        MGMSG_RACK_GET_DIGOUTPUTS = 560,
        MGMSG_RACK_REQ_HWINFO = 0x240,
        MGMSG_RACK_REQ_BAYIDENT = 0x241,
        MGMSG_MOD_REQ_DEVICEINFO = 0x280,
        MGMSG_MOD_GET_DEVICEINFO = 0x281,
        MGMSG_MOD_SET_FRONTPANENABLESTATE = 0x300,
        MGMSG_MOD_REQ_FRONTPANENABLESTATE = 0x301,
        /// <summary>
        /// 770 is decimal for 0x302, which completes the SET 0x300, REQ 0x301, GET 0x302 triple.
        /// </summary>
        MGMSG_MOD_GET_FRONTPANENABLESTATE = 770,
        MGMSG_MOD_SET_FIFOPAE = 0x3C0,
        MGMSG_MOD_SET_FIFOPAF = 0x3C1,
        /// <summary>
        /// The hardware-parameters-initialised group follows the two FIFO set members. It runs SET
        /// 0x3C2, REQ 0x3C3 and GET 0x3C4.
        /// </summary>
        MGMSG_MOD_SET_HWPARAMSINITIALISED = 0x3C2,
        MGMSG_MOD_REQ_HWPARAMSINITIALISED = 0x3C3,
        MGMSG_MOD_GET_HWPARAMSINITIALISED = 0x3C4,
        /// <summary>
        /// The MOT-prefixed members start at 0x400 and mostly follow SET, REQ, GET at consecutive
        /// values, for example 0x400, 0x401 and 0x402 for the position control mode.
        /// </summary>
        MGMSG_MOT_SET_POSCONTROLMODE = 0x400,
        MGMSG_MOT_REQ_POSCONTROLMODE = 0x401,
        MGMSG_MOT_GET_POSCONTROLMODE = 0x402,
        MGMSG_MOT_SET_MICROSTEPDIVIDER = 0x403,
        MGMSG_MOT_REQ_MICROSTEPDIVIDER = 0x404,
        MGMSG_MOT_GET_MICROSTEPDIVIDER = 0x405,
        MGMSG_MOT_SET_POSSTEPRES = 0x406,
        MGMSG_MOT_REQ_POSSTEPRES = 0x407,
        MGMSG_MOT_GET_POSSTEPRES = 0x408,
        MGMSG_MOT_SET_ENCCOUNTER = 0x409,
        MGMSG_MOT_REQ_ENCCOUNTER = 0x40A,
        MGMSG_MOT_GET_ENCCOUNTER = 0x40B,
        MGMSG_MOT_SET_POSCOUNTER = 0x410,
        MGMSG_MOT_REQ_POSCOUNTER = 0x411,
        MGMSG_MOT_GET_POSCOUNTER = 0x412,
        MGMSG_MOT_SET_VELPARAMS = 0x413,
        MGMSG_MOT_REQ_VELPARAMS = 0x414,
        MGMSG_MOT_GET_VELPARAMS = 0x415,
        MGMSG_MOT_SET_JOGPARAMS = 0x416,
        MGMSG_MOT_REQ_JOGPARAMS = 0x417,
        MGMSG_MOT_GET_JOGPARAMS = 0x418,
        MGMSG_MOT_SET_ANALOGIPPARAMS = 0x420,
        MGMSG_MOT_REQ_ANALOGIPPARAMS = 0x421,
        MGMSG_MOT_GET_ANALOGIPPARAMS = 0x422,
        /// <summary>
        /// 1059, 1060 and 1061 are decimal for 0x423, 0x424 and 0x425. The limit switch triple
        /// therefore sits between ANALOGIPPARAMS, which ends at 0x422, and POWERPARAMS, which
        /// starts at 0x426.
        /// </summary>
        LimitSwitchParametersSet = 1059,
        LimitSwitchParametersRequest = 1060,
        LimitSwitchParametersAdvertisement = 1061,
        MGMSG_MOT_SET_POWERPARAMS = 0x426,
        MGMSG_MOT_REQ_POWERPARAMS = 0x427,
        MGMSG_MOT_GET_POWERPARAMS = 0x428,
        /// <summary>
        /// Status bits have only a REQ and GET pair, 0x429 and 0x42A, with no set member.
        /// </summary>
        MGMSG_MOT_REQ_STATUSBITS = 0x429,
        MGMSG_MOT_GET_STATUSBITS = 0x42A,
        MGMSG_MOT_REQ_ADCINPUTS = 0x42B,
        MGMSG_MOT_GET_ADCINPUTS = 0x42C,
        MGMSG_MOT_SET_OPERMODE = 0x42D,
        MGMSG_MOT_SET_CALIBCONST = 0x42E,
        MGMSG_MOT_GET_SYNCSERVERPARAMS = 0x42F,
        /// <summary>
        /// The stage axis members use REQ, GET, SET order: request 0x430, get 0x431, set 0x432. The
        /// reply is still the request plus one, but the set is at plus two rather than minus one.
        /// </summary>
        MGMSG_MOT_REQ_STAGEAXISPARAMS = 0x430,
        MGMSG_MOT_GET_STAGEAXISPARAMS = 0x431,
        MGMSG_MOT_SET_STAGEAXISPARAMS = 0x432,
        MGMSG_MOT_REQ_STAGEAXISLUT = 0x433,
        MGMSG_MOT_GET_STAGEAXISLUT = 0x434,
        MGMSG_MOT_SET_STAGEAXISLUT = 0x435,
        MGMSG_MOT_SET_JOYVELPARAMS = 0x436,
        MGMSG_MOT_REQ_JOYVELPARAMS = 0x437,
        MGMSG_MOT_GET_JOYVELPARAMS = 0x438,
        /// <summary>
        /// 0x43A is followed by 1083 and 1084, which are decimal for 0x43B and 0x43C, giving a Set,
        /// Request, Advertisement triple.
        /// </summary>
        GeneralMoveParametersSet = 0x43A,
        GeneralMoveParametersRequest = 1083,
        GeneralMoveParametersAdvertisement = 1084,
        HomeParametersSet = 0x440,
        HomeParametersRequest = 0x441,
        HomeParametersAdvertisement = 0x442,
        /// <summary>
        /// MotorMoveHome at 0x443 is directly followed by MOVE_HOMED at 0x444. MOVE_STOP 0x465 and
        /// MOVE_STOPPED 0x466 further down pair up the same way.
        /// </summary>
        MotorMoveHome = 0x443,
        MGMSG_MOT_MOVE_HOMED = 0x444,
        MGMSG_MOT_SET_MOVERELPARAMS = 0x445,
        MGMSG_MOT_REQ_MOVERELPARAMS = 0x446,
        MGMSG_MOT_GET_MOVERELPARAMS = 0x447,
        MGMSG_MOT_MOVE_RELATIVE = 0x448,
        MoveAbsoluteParametersSet = 0x450,
        MoveAbsoluteParametersRequest = 0x451,
        MoveAbsoluteParametersAdvertisement = 0x452,
        /// <summary>
        /// MoveAbsolute at 0x453 follows its parameter triple at 0x450 to 0x452.
        /// </summary>
        MoveAbsolute = 0x453,
        MGMSG_MOT_MOVE_VELOCITY = 0x457,
        MGMSG_MOT_SET_POSLUT = 0x460,
        MGMSG_MOT_REQ_POSLUT = 0x461,
        MGMSG_MOT_GET_POSLUT = 0x462,
        MGMSG_MOT_MOVE_LUT = 0x463,
        MGMSG_MOT_MOVE_COMPLETED = 0x464,
        MGMSG_MOT_MOVE_STOP = 0x465,
        MGMSG_MOT_MOVE_STOPPED = 0x466,
        MGMSG_MOT_MOVE_JOG = 0x46A,
        MGMSG_MOT_SUSPEND_ENDOFMOVEMSGS = 0x46B,
        MGMSG_MOT_RESUME_ENDOFMOVEMSGS = 0x46C,
        MGMSG_MOT_REQ_STATUSUPDATE = 0x480,
        MGMSG_MOT_GET_STATUSUPDATE = 0x481,
        MGMSG_MOT_REQ_MINISTATUSUPDATE = 0x48A,
        MGMSG_MOT_GET_MINISTATUSUPDATE = 0x48B,
        /// <summary>
        /// The DC status update uses a REQ, GET, ACK triple at 0x490, 0x491 and 0x492. The PZ, NT,
        /// LA, LD, TEC, QUAD, CHOP and PZMOT status updates below repeat this shape, while PM has
        /// only REQ and GET.
        /// </summary>
        MGMSG_MOT_REQ_DCSTATUSUPDATE = 0x490,
        MGMSG_MOT_GET_DCSTATUSUPDATE = 0x491,
        MGMSG_MOT_ACK_DCSTATUSUPDATE = 0x492,
        MGMSG_MOT_SET_DCPIDPARAMS = 0x4A0,
        MGMSG_MOT_REQ_DCPIDPARAMS = 0x4A1,
        MGMSG_MOT_GET_DCPIDPARAMS = 0x4A2,
        MGMSG_MOT_REQ_ADVANCEDDCPARAMS = 0x4A3,
        MGMSG_MOT_GET_ADVANCEDDCPARAMS = 0x4A4,
        MGMSG_MOT_MOVE_ABSOLUTE_ACQUIRE = 0x4A5,
        MGMSG_MOT_MOVE_RELATIVE_ACQUIRE = 0x4A6,
        MGMSG_MOT_SET_POSITIONDATARATE = 0x4A7,
        MGMSG_MOT_GET_POSITIONDATA = 0x4A8,
        MGMSG_MOT_SET_POTPARAMS = 0x4B0,
        MGMSG_MOT_REQ_POTPARAMS = 0x4B1,
        MGMSG_MOT_GET_POTPARAMS = 0x4B2,
        AudioVisualModesSet = 0x4B3,
        AudioVisualModesRequest = 0x4B4,
        AudioVisualModesAdvertisement = 0x4B5,
        ButtonParametersSet = 0x4B6,
        /// <summary>
        /// 1207 and 1208 are decimal for 0x4B7 and 0x4B8, so the button parameters form a triple
        /// starting at 0x4B6.
        /// </summary>
        ButtonParameterRequest = 1207,
        ButtonParametersAdvertisement = 1208,
        MGMSG_MOT_SET_EEPROMPARAMS = 0x4B9,
        MGMSG_MOT_REQ_MOTORIDENT = 0x4BA,
        MGMSG_MOT_GET_MOTORIDENT = 0x4BB,
        /// <summary>
        /// SetSolenoidState is 0x4CB even though it is declared before the 0x4C0 group. The other
        /// solenoid state members are 0x4CC and 0x4CD.
        /// </summary>
        SetSolenoidState = 0x4CB,
        SetSolenoiOperatingMode = 0x4C0,
        SolenoidOperatingModeSolicitation = 0x4C1,
        SolenoidOperatingModeAdvertisement = 0x4C2,
        SolenoidCycleParametersSet = 0x4C3,
        SolenoidCyceParametersRequest = 0x4C4,
        SolenoidCycleParametersAdvertisement = 0x4C5,
        MGMSG_MOT_SET_SOL_INTERLOCKMODE = 0x4C6,
        MGMSG_MOT_REQ_SOL_INTERLOCKMODE = 0x4C7,
        MGMSG_MOT_GET_SOL_INTERLOCKMODE = 0x4C8,
        MGMSG_MOT_REQ_SOL_STATE = 0x4CC,
        MGMSG_MOT_GET_SOL_STATE = 0x4CD,
        /// <summary>
        /// The PMD message has a SET at 0x4D0 and a GET at 0x4D2, with no member at 0x4D1.
        /// </summary>
        MGMSG_MOT_SET_PMD_MSG = 0x4D0,
        MGMSG_MOT_GET_PMD_MSG = 0x4D2,
        MGMSG_MOT_SET_PMDCURRRENTLOOPPARAMS = 0x4D4,
        MGMSG_MOT_REQ_PMDCURRRENTLOOPPARAMS = 0x4D5,
        MGMSG_MOT_GET_PMDCURRRENTLOOPPARAMS = 0x4D6,
        MGMSG_MOT_SET_PMDPOSITIONLOOPPARAMS = 0x4D7,
        MGMSG_MOT_REQ_PMDPOSITIONLOOPPARAMS = 0x4D8,
        MGMSG_MOT_GET_PMDPOSITIONLOOPPARAMS = 0x4D9,
        MGMSG_MOT_SET_PMDMOTOROUTPUTPARAMS = 0x4DA,
        MGMSG_MOT_REQ_PMDMOTOROUTPUTPARAMS = 0x4DB,
        MGMSG_MOT_GET_PMDMOTOROUTPUTPARAMS = 0x4DC,
        MGMSG_MOT_SET_PMDTRACKSETTLEPARAMS = 0x4E0,
        MGMSG_MOT_REQ_PMDTRACKSETTLEPARAMS = 0x4E1,
        MGMSG_MOT_GET_PMDTRACKSETTLEPARAMS = 0x4E2,
        MGMSG_MOT_SET_PMDPROFILEMODEPARAMS = 0x4E3,
        MGMSG_MOT_REQ_PMDPROFILEMODEPARAMS = 0x4E4,
        MGMSG_MOT_GET_PMDPROFILEMODEPARAMS = 0x4E5,
        MGMSG_MOT_SET_PMDJOYSTICKPARAMS = 0x4E6,
        MGMSG_MOT_REQ_PMDJOYSTICKPARAMS = 0x4E7,
        MGMSG_MOT_GET_PMDJOYSTICKPARAMS = 0x4E8,
        MGMSG_MOT_SET_PMDSETTLEDCURRRENTLOOPPARAMS = 0x4E9,
        MGMSG_MOT_REQ_PMDSETTLEDCURRRENTLOOPPARAMS = 0x4EA,
        MGMSG_MOT_GET_PMDSETTLEDCURRRENTLOOPPARAMS = 0x4EB,
        MGMSG_MOT_SET_PMDSTAGEAXISPARAMS = 0x4F0,
        MGMSG_MOT_REQ_PMDSTAGEAXISPARAMS = 0x4F1,
        MGMSG_MOT_GET_PMDSTAGEAXISPARAMS = 0x4F2,
        MGMSG_MOT_SET_PMDSTAGEPARAMDEFAULTS = 0x4F3,
        MGMSG_MOT_SET_TRIGGER = 0x500,
        MGMSG_MOT_REQ_TRIGGER = 0x501,
        MGMSG_MOT_GET_TRIGGER = 0x502,
        MGMSG_MOT_SET_STAGEAXISENCPARAMS = 0x503,
        MGMSG_MOT_REQ_STAGEAXISENCPARAMS = 0x504,
        MGMSG_MOT_GET_STAGEAXISENCPARAMS = 0x505,
        /// <summary>
        /// The PZ-prefixed members begin at 0x600, again mostly in SET, REQ, GET triples, for
        /// example NTCHANNELS at 0x600, 0x601 and 0x602.
        /// </summary>
        MGMSG_PZ_SET_NTCHANNELS = 0x600,
        MGMSG_PZ_REQ_NTCHANNELS = 0x601,
        MGMSG_PZ_GET_NTCHANNELS = 0x602,
        MGMSG_PZ_SET_NTMODE = 0x603,
        MGMSG_PZ_REQ_NTMODE = 0x604,
        MGMSG_PZ_GET_NTMODE = 0x605,
        MGMSG_PZ_SET_NTTRACKTHRESHOLD = 0x606,
        MGMSG_PZ_REQ_NTTRACKTHRESHOLD = 0x607,
        MGMSG_PZ_GET_NTTRACKTHRESHOLD = 0x608,
        MGMSG_PZ_SET_NTCIRCHOMEPOS = 0x609,
        /// <summary>
        /// The REQ and GET here are 0x610 and 0x611, so 0x60A to 0x60F have no member.
        /// </summary>
        MGMSG_PZ_REQ_NTCIRCHOMEPOS = 0x610,
        MGMSG_PZ_GET_NTCIRCHOMEPOS = 0x611,
        MGMSG_PZ_MOVE_NTCIRCTOHOMEPOS = 0x612,
        MGMSG_PZ_REQ_NTCIRCCENTREPOS = 0x613,
        MGMSG_PZ_GET_NTCIRCCENTREPOS = 0x614,
        MGMSG_PZ_SET_NTBPFILTERPARAMS = 0x615,
        MGMSG_PZ_REQ_NTBPFILTERPARAMS = 0x616,
        MGMSG_PZ_GET_NTBPFILTERPARAMS = 0x617,
        MGMSG_PZ_SET_NTCIRCPARAMS = 0x618,
        MGMSG_PZ_REQ_NTCIRCPARAMS = 0x619,
        /// <summary>
        /// NTCIRCDIA at 0x61A falls between REQ_NTCIRCPARAMS at 0x619 and GET_NTCIRCPARAMS at
        /// 0x620.
        /// </summary>
        MGMSG_PZ_SET_NTCIRCDIA = 0x61A,
        MGMSG_PZ_GET_NTCIRCPARAMS = 0x620,
        MGMSG_PZ_SET_NTCIRCDIALUT = 0x621,
        MGMSG_PZ_REQ_NTCIRCDIALUT = 0x622,
        MGMSG_PZ_GET_NTCIRCDIALUT = 0x623,
        MGMSG_PZ_SET_NTPHASECOMPPARAMS = 0x626,
        MGMSG_PZ_REQ_NTPHASECOMPPARAMS = 0x627,
        MGMSG_PZ_GET_NTPHASECOMPPARAMS = 0x628,
        MGMSG_PZ_ADJUST_NTPHASECOMPPARAMS = 0x629,
        MGMSG_PZ_SET_NTTIARANGEPARAMS = 0x630,
        MGMSG_PZ_REQ_NTTIARANGEPARAMS = 0x631,
        MGMSG_PZ_GET_NTTIARANGEPARAMS = 0x632,
        MGMSG_PZ_SET_NTGAINPARAMS = 0x633,
        MGMSG_PZ_REQ_NTGAINPARAMS = 0x634,
        MGMSG_PZ_GET_NTGAINPARAMS = 0x635,
        /// <summary>
        /// The NTGAINLUT triple, 0x62A to 0x62C, is declared after 0x633 to 0x635. By value it
        /// falls between the phase compensation group ending at 0x629 and TIARANGE starting at
        /// 0x630.
        /// </summary>
        MGMSG_PZ_SET_NTGAINLUT = 0x62A,
        MGMSG_PZ_REQ_NTGAINLUT = 0x62B,
        MGMSG_PZ_GET_NTGAINLUT = 0x62C,
        MGMSG_PZ_SET_NTTIALPFILTERPARAMS = 0x636,
        MGMSG_PZ_REQ_NTTIALPFILTERPARAMS = 0x637,
        MGMSG_PZ_GET_NTTIALPFILTERPARAMS = 0x638,
        MGMSG_PZ_REQ_NTTIAREADING = 0x639,
        MGMSG_PZ_GET_NTTIAREADING = 0x63A,
        MGMSG_PZ_SET_NTFEEDBACKSRC = 0x63B,
        MGMSG_PZ_REQ_NTFEEDBACKSRC = 0x63C,
        MGMSG_PZ_GET_NTFEEDBACKSRC = 0x63D,
        MGMSG_PZ_REQ_NTSTATUSBITS = 0x63E,
        MGMSG_PZ_GET_NTSTATUSBITS = 0x63F,
        MGMSG_PZ_SET_POSCONTROLMODE = 0x640,
        MGMSG_PZ_REQ_POSCONTROLMODE = 0x641,
        MGMSG_PZ_GET_POSCONTROLMODE = 0x642,
        MGMSG_PZ_SET_OUTPUTVOLTS = 0x643,
        MGMSG_PZ_REQ_OUTPUTVOLTS = 0x644,
        MGMSG_PZ_GET_OUTPUTVOLTS = 0x645,
        MGMSG_PZ_SET_OUTPUTPOS = 0x646,
        MGMSG_PZ_REQ_OUTPUTPOS = 0x647,
        MGMSG_PZ_GET_OUTPUTPOS = 0x648,
        MGMSG_PZ_REQ_MAXTRAVEL = 0x650,
        MGMSG_PZ_GET_MAXTRAVEL = 0x651,
        MGMSG_PZ_SET_INPUTVOLTSSRC = 0x652,
        MGMSG_PZ_REQ_INPUTVOLTSSRC = 0x653,
        MGMSG_PZ_GET_INPUTVOLTSSRC = 0x654,
        MGMSG_PZ_SET_PICONSTS = 0x655,
        MGMSG_PZ_REQ_PICONSTS = 0x656,
        MGMSG_PZ_GET_PICONSTS = 0x657,
        MGMSG_PZ_SET_ZERO = 0x658,
        MGMSG_PZ_REQ_ZEROOFFSETS = 0x659,
        MGMSG_PZ_GET_ZEROOFFSETS = 0x65A,
        MGMSG_PZ_REQ_PZSTATUSBITS = 0x65B,
        MGMSG_PZ_GET_PZSTATUSBITS = 0x65C,
        MGMSG_PZ_SET_IOSETTINGS = 0x670,
        MGMSG_PZ_REQ_IOSETTINGS = 0x671,
        /// <summary>
        /// 1650 is decimal for 0x672, the GET matching SET 0x670 and REQ 0x671.
        /// </summary>
        MGMSG_PZ_GET_IOSETTINGS = 1650,
        MGMSG_PZ_SET_MIDIRACKMODULE = 0x673,
        MGMSG_PZ_SET_EEPROMPARAMS = 0x7D0,
        MGMSG_PZ_SET_TPZ_DISPSETTINGS = 0x7D1,
        MGMSG_PZ_REQ_TPZ_DISPSETTINGS = 0x7D2,
        MGMSG_PZ_GET_TPZ_DISPSETTINGS = 0x7D3,
        MGMSG_PZ_SET_TPZ_IOSETTINGS = 0x7D4,
        MGMSG_PZ_REQ_TPZ_IOSETTINGS = 0x7D5,
        MGMSG_PZ_GET_TPZ_IOSETTINGS = 0x7D6,
        MGMSG_PZ_SET_TSG_IOSETTINGS = 0x7DA,
        MGMSG_PZ_REQ_TSG_IOSETTINGS = 0x7DB,
        MGMSG_PZ_GET_TSG_IOSETTINGS = 0x7DC,
        MGMSG_PZ_REQ_TSG_READING = 0x7DD,
        MGMSG_PZ_GET_TSG_READING = 0x7DE,
        MGMSG_PZ_SET_TSG_TRIGPARAMS = 0x7E0,
        MGMSG_PZ_REQ_TSG_TRIGPARAMS = 0x7E1,
        MGMSG_PZ_GET_TSG_TRIGPARAMS = 0x7E2,
        MGMSG_PZ_TSG_TRIGGEREVENT = 0x7E3,
        /// <summary>
        /// The NT-prefixed EEPROM and TNA settings members, 0x7E7 to 0x7ED, share the 0x7xx range
        /// with the PZ display, IO and trigger groups above.
        /// </summary>
        MGMSG_NT_SET_EEPROMPARAMS = 0x7E7,
        MGMSG_NT_SET_TNA_DISPSETTINGS = 0x7E8,
        MGMSG_NT_REQ_TNA_DISPSETTINGS = 0x7E9,
        MGMSG_NT_GET_TNA_DISPSETTINGS = 0x7EA,
        MGMSG_NT_SET_TNA_IOSETTINGS = 0x7EB,
        MGMSG_NT_REQ_TNA_IOSETTINGS = 0x7EC,
        MGMSG_NT_GET_TNA_IOSETTINGS = 0x7ED,
        /// <summary>
        /// 1633, 1634 and 1637 are decimal for 0x661, 0x662 and 0x665. That puts the PZ status
        /// update triple at 0x660 to 0x662 and the NT one at 0x664 to 0x666, even though they are
        /// declared after the 0x7xx members.
        /// </summary>
        MGMSG_PZ_REQ_PZSTATUSUPDATE = 0x660,
        MGMSG_PZ_GET_PZSTATUSUPDATE = 1633,
        MGMSG_PZ_ACK_PZSTATUSUPDATE = 1634,
        MGMSG_PZ_REQ_NTSTATUSUPDATE = 0x664,
        MGMSG_PZ_GET_NTSTATUSUPDATE = 1637,
        MGMSG_PZ_ACK_NTSTATUSUPDATE = 0x666,
        /// <summary>
        /// The output LUT members run SET, REQ, GET for the item (0x700 to 0x702) and for the
        /// parameters (0x703 to 0x705), then start, stop and value type at 0x706 to 0x708.
        /// </summary>
        MGMSG_PZ_SET_OUTPUTLUTITEM = 0x700,
        MGMSG_PZ_REQ_OUTPUTLUTITEM = 0x701,
        MGMSG_PZ_GET_OUTPUTLUTITEM = 0x702,
        MGMSG_PZ_SET_OUTPUTLUTPARAMS = 0x703,
        MGMSG_PZ_REQ_OUTPUTLUTPARAMS = 0x704,
        MGMSG_PZ_GET_OUTPUTLUTPARAMS = 0x705,
        MGMSG_PZ_START_LUTOUTPUT = 0x706,
        MGMSG_PZ_STOP_LUTOUTPUT = 0x707,
        MGMSG_PZ_SET_LUTVALUETYPE = 0x708,
        MGMSG_PZ_FACT_DAC_TEST = 0x7C0,
        MGMSG_PZ_FACT_ADC_TEST = 0x7C1,
        MGMSG_PZ_FACT_REQ_EEPROM_TEST = 0x7C2,
        MGMSG_PZ_FACT_GET_EEPROM_TEST = 0x7C3,
        /// <summary>
        /// 0x7c8 uses a lowercase hex digit, which C# reads the same as 0x7C8.
        /// </summary>
        MGMSG_PZ_FACT_SOFT_RESET = 0x7c8,
        MGMSG_PZ_FACT_STARTING = 0x7C9,
        /// <summary>
        /// The LA and LD names share 0x800 to 0x827. Their status update triples sit at 0x820 to
        /// 0x822 and 0x825 to 0x827.
        /// </summary>
        MGMSG_LA_SET_PARAMS = 0x800,
        MGMSG_LA_REQ_PARAMS = 0x801,
        MGMSG_LA_GET_PARAMS = 0x802,
        MGMSG_LA_SET_EEPROMPARAMS = 0x810,
        MGMSG_LA_ENABLEOUTPUT = 0x811,
        MGMSG_LA_DISABLEOUTPUT = 0x812,
        MGMSG_LD_OPENLOOP = 0x813,
        MGMSG_LD_CLOSEDLOOP = 0x814,
        MGMSG_LD_POTROTATING = 0x815,
        MGMSG_LD_MAXCURRENTADJUST = 0x816,
        MGMSG_LD_SET_MAXCURRENTDIGPOT = 0x817,
        MGMSG_LD_REQ_MAXCURRENTDIGPOT = 0x818,
        MGMSG_LD_GET_MAXCURRENTDIGPOT = 0x819,
        MGMSG_LD_FINDTIAGAIN = 0x81A,
        MGMSG_LD_TIAGAINADJUST = 0x81B,
        MGMSG_LA_REQ_STATUSUPDATE = 0x820,
        MGMSG_LA_GET_STATUSUPDATE = 0x821,
        MGMSG_LA_ACK_STATUSUPDATE = 0x822,
        MGMSG_LD_REQ_STATUSUPDATE = 0x825,
        MGMSG_LD_GET_STATUSUPDATE = 0x826,
        MGMSG_LD_ACK_STATUSUPDATE = 0x827,
        MGMSG_TEC_SET_PARAMS = 0x840,
        MGMSG_TEC_REQ_PARAMS = 0x841,
        MGMSG_TEC_GET_PARAMS = 0x842,
        MGMSG_TEC_SET_EEPROMPARAMS = 0x850,
        MGMSG_TEC_ENABLE = 0x851,
        MGMSG_TEC_DISABLE = 0x852,
        MGMSG_TEC_REQ_STATUSUPDATE = 0x860,
        MGMSG_TEC_GET_STATUSUPDATE = 0x861,
        MGMSG_TEC_ACK_STATUSUPDATE = 0x862,
        MGMSG_QUAD_SET_PARAMS = 0x870,
        MGMSG_QUAD_REQ_PARAMS = 0x871,
        MGMSG_QUAD_GET_PARAMS = 0x872,
        MGMSG_QUAD_SET_EEPROMPARAMS = 0x875,
        MGMSG_QUAD_REQ_STATUSUPDATE = 0x880,
        MGMSG_QUAD_GET_STATUSUPDATE = 0x881,
        MGMSG_QUAD_ACK_STATUSUPDATE = 0x882,
        MGMSG_CHOP_SET_PARAMS = 0x890,
        MGMSG_CHOP_REQ_PARAMS = 0x891,
        MGMSG_CHOP_GET_PARAMS = 0x892,
        MGMSG_CHOP_SET_EEPROMPARAMS = 0x8A0,
        MGMSG_CHOP_MOTORON = 0x8A1,
        MGMSG_CHOP_MOTOROFF = 0x8A2,
        MGMSG_CHOP_REQ_STATUSUPDATE = 0x8B0,
        MGMSG_CHOP_GET_STATUSUPDATE = 0x8B1,
        MGMSG_CHOP_ACK_STATUSUPDATE = 0x8B2,
        /// <summary>
        /// The PZMOT group repeats the MOT move names at 0x8D1 to 0x8D9, following its parameter
        /// triple at 0x8C0 to 0x8C2 and the EEPROM set at 0x8D0.
        /// </summary>
        MGMSG_PZMOT_SET_PARAMS = 0x8C0,
        MGMSG_PZMOT_REQ_PARAMS = 0x8C1,
        MGMSG_PZMOT_GET_PARAMS = 0x8C2,
        MGMSG_PZMOT_SET_EEPROMPARAMS = 0x8D0,
        MGMSG_PZMOT_MOVE_HOME = 0x8D1,
        MGMSG_PZMOT_MOVE_HOMED = 0x8D2,
        MGMSG_PZMOT_MOVE_RELATIVE = 0x8D3,
        MGMSG_PZMOT_MOVE_ABSOLUTE = 0x8D4,
        MGMSG_PZMOT_MOVE_VELOCITY = 0x8D5,
        MGMSG_PZMOT_MOVE_COMPLETED = 0x8D6,
        MGMSG_PZMOT_MOVE_STOP = 0x8D7,
        MGMSG_PZMOT_MOVE_STOPPED = 0x8D8,
        MGMSG_PZMOT_MOVE_JOG = 0x8D9,
        MGMSG_PZMOT_REQ_STATUSUPDATE = 0x8E0,
        MGMSG_PZMOT_GET_STATUSUPDATE = 0x8E1,
        MGMSG_PZMOT_ACK_STATUSUPDATE = 0x8E2,
        /// <summary>
        /// The PM-prefixed members start at 0x900 and use SET, REQ, GET triples up to 0x932. They
        /// are followed by REQ and GET pairs for head info and power.
        /// </summary>
        MGMSG_PM_SET_MEASURETYPE = 0x900,
        MGMSG_PM_REQ_MEASURETYPE = 0x901,
        MGMSG_PM_GET_MEASURETYPE = 0x902,
        MGMSG_PM_SET_MEASUREUNITS = 0x903,
        MGMSG_PM_REQ_MEASUREUNITS = 0x904,
        MGMSG_PM_GET_MEASUREUNITS = 0x905,
        MGMSG_PM_SET_WAVELENGTH = 0x906,
        MGMSG_PM_REQ_WAVELENGTH = 0x907,
        MGMSG_PM_GET_WAVELENGTH = 0x908,
        MGMSG_PM_SET_RANGINGMODE = 0x910,
        MGMSG_PM_REQ_RANGINGMODE = 0x911,
        MGMSG_PM_GET_RANGINGMODE = 0x912,
        MGMSG_PM_SET_FILTERINPATH = 0x913,
        MGMSG_PM_REQ_FILTERINPATH = 0x914,
        MGMSG_PM_GET_FILTERINPATH = 0x915,
        MGMSG_PM_SET_RANGE = 0x916,
        MGMSG_PM_REQ_RANGE = 0x917,
        MGMSG_PM_GET_RANGE = 0x918,
        MGMSG_PM_SET_ATTENFACTOR = 0x920,
        MGMSG_PM_REQ_ATTENFACTOR = 0x921,
        MGMSG_PM_GET_ATTENFACTOR = 0x922,
        MGMSG_PM_SET_LOWPASSFILTER = 0x923,
        MGMSG_PM_REQ_LOWPASSFILTER = 0x924,
        MGMSG_PM_GET_LOWPASSFILTER = 0x925,
        MGMSG_PM_SET_BPLANEANALOGOUTPUT = 0x926,
        MGMSG_PM_REQ_BPLANEANALOGOUTPUT = 0x927,
        MGMSG_PM_GET_BPLANEANALOGOUTPUT = 0x928,
        MGMSG_PM_SET_AUTORANGELIMITS = 0x930,
        MGMSG_PM_REQ_AUTORANGELIMITS = 0x931,
        MGMSG_PM_GET_AUTORANGELIMITS = 0x932,
        MGMSG_PM_REQ_HEADINFO = 0x933,
        MGMSG_PM_GET_HEADINFO = 0x934,
        MGMSG_PM_REQ_POWER = 0x935,
        MGMSG_PM_GET_POWER = 0x936,
        MGMSG_PM_REQ_STATUSUPDATE = 0x960,
        MGMSG_PM_GET_STATUSUPDATE = 0x961,
        MGMSG_PM_SET_TRIGPARAMS = 0x970,
        MGMSG_PM_REQ_TRIGPARAMS = 0x971,
        MGMSG_PM_GET_TRIGPARAMS = 0x972,
        MGMSG_PM_SET_CAPTUREPARAMS = 0x973,
        MGMSG_PM_REQ_CAPTUREPARAMS = 0x974,
        MGMSG_PM_GET_CAPTUREPARAMS = 0x975,
        /// <summary>
        /// The capture members run start 0x976 and abort 0x977, then REQ and GET pairs for status
        /// (0x978, 0x979) and data (0x97A, 0x97B).
        /// </summary>
        MGMSG_PM_START_CAPTURE = 0x976,
        MGMSG_PM_ABORT_CAPTURE = 0x977,
        MGMSG_PM_REQ_CAPTURESTATUS = 0x978,
        MGMSG_PM_GET_CAPTURESTATUS = 0x979,
        MGMSG_PM_REQ_CAPTUREDATA = 0x97A,
        /// <summary>
        /// 0x97B (2427) is the largest value declared here, so every named code fits in an unsigned
        /// 16-bit field. A cast to ushort and back keeps any member.
        /// </summary>
        MGMSG_PM_GET_CAPTUREDATA = 0x97B,
    }
}
