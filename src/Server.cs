/*
 * Maps a connected unit's serial-number prefix and hardware version to a processor type and
 * capability flags. That type then drives the rest: which flashing routine to use, whether priming
 * or an exit message is needed, and which newest firmware or FPGA file in a folder to load. The
 * six version digits in that file's name are compared with the version the device reports. It also
 * checks raw message strings by their message-ID character, and decodes the fixed-layout
 * hardware-information and bay-used replies. Every member is static and every field is a constant,
 * so no state is shared; the Device object carries the results from one call to the next.
 * DeviceType must be set, for example by SetFlagsBasedOnNewSerialNumber, before the lookups that
 * switch on it, and those lookups throw for types they do not list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;


using System.Windows;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Common.Extensions.System;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    public static class Server
    {
        // Client includes 40 extra bytes for development (pre-release) messages but this
        // is not needed here when building against the release version of the Client
        internal const int DevelopmentMessageExtraByteCount = 40;

        /// <summary>
        /// Exact length of a serial number string in characters. StringIsValidSerialNumber,
        /// ValidBayNumbers and ValidHardwareRevisions reject any other length, and
        /// DefaultSerialNumber's prefix times 1000000 gives eight digits for any two-digit prefix.
        /// </summary>
        internal const Int16 SerialNumberStringLength = 8;
        /// <summary>
        /// Number of version digits just before the extension in a firmware file name. It matches
        /// the six ? positions in every FirmwareFileName pattern and is the slice that
        /// SoftwareVersionState and SoftwareVersionInDate cut out and split into three two-digit
        /// fields.
        /// </summary>
        private const int _fileNameSerialNumberStringLength = 6;

        internal const string UNKNOWN_SOFTWARE_VERSION = "UNKNOWN";
        internal const string TYPE1_DSP_DESCRIPTION = "DSP807";

        /// <summary>
        /// CMessageToHardwarePresent ANDs the reply's status value with this bit, so a status of 1
        /// means the bay is used; a status of 2, P_HW_BAYUNUSED, leaves the bit clear and means not
        /// used.
        /// </summary>
        internal const short P_HW_BAYUSED = 0x01;           // bay used
        internal const short P_HW_BAYUNUSED = 0x02;         // bay not used
        internal const short MGMSG_FP_PROG_DATA = 0x001B;       // Download quadlets for flash programming
        internal const short MGMSG_REQ_FP_PROG_DATA = 0x001C;       // Request quadlets for flash programming
        internal const short MGMSG_FP_PROG_DATA_UNKNOWN = 0x001D;       // This is the data packet send when the programming ID is unknown
        internal const short MGMSG_HW_PROG_DC_CUBE = 0x00A5;        // Download quadlets for flash programming
        internal const short MGMSG_PZ_FACT_DAC_TEST = 0x07C0;       // cause the board to run the dac test internal
        internal const short MGMSG_PZ_FACT_ADC_TEST = 0x07C1;       // cause the board to run the adc test internal
        internal const short MGMSG_PZ_FACT_REQ_EEPROM_TEST = 0x07C2;    //for factory testing of the EEPROM - request the response message
        internal const short MGMSG_PZ_FACT_GET_EEPROM_TEST = 0x07C3;    //for factory testing of the EEPROM - gets the response message
        internal const short MGMSG_PZ_FACT_SOFT_RESET = 0x07C8;     // Test MC547 board by reseting program
        /// <summary>
        /// Also the whole length of a header-only message. IsValidMessage needs at least this many
        /// characters, and CMessageToHardwarePresent requires exactly this many.
        /// </summary>
        internal const int MGMSG_PKT_HDR_SIZE = 0x06;                // The data header that is required for all communication packets
        internal const short MGMSG_HWDEV_SIZE = 40;                  // Size of device information packet
        /// <summary>
        /// CMessageToHardwareInfo rejects any string that is not exactly this long. Its fixed
        /// offsets reach index 88 at most, so all of them fit inside 90 characters.
        /// </summary>
        internal const short MGMSG_HWINFO_SIZE = 90;                 // Size of hardware information

        /// <summary>
        /// The bay addresses rise by one from 0x21. The DeviceID enum reuses the first six and
        /// numbers them from one, so RackBay1 is SRCDEST_MOD_BAY0.
        /// </summary>
        internal const short SRCDEST_MOD_BAY0 = 0x21;    // Slot 0 on rack
        internal const short SRCDEST_MOD_BAY1 = 0x22;    // Slot 1 on rack
        internal const short SRCDEST_MOD_BAY2 = 0x23;    // Slot 2 on rack
        internal const short SRCDEST_MOD_BAY3 = 0x24;    // Slot 3 on rack
        internal const short SRCDEST_MOD_BAY4 = 0x25;    // Slot 4 on rack
        internal const short SRCDEST_MOD_BAY5 = 0x26;    // Slot 5 on rack
        internal const short SRCDEST_MOD_BAY6 = 0x27;    // Slot 6 on rack
        internal const short SRCDEST_MOD_BAY7 = 0x28;    // Slot 7 on rack
        internal const short SRCDEST_MOD_BAY8 = 0x29;    // Slot 8 on rack
        internal const short SRCDEST_MOD_BAY9 = 0x2A;    // Slot 9 on rack
        internal const short SRCDEST_RACK = 0x11;        // The rack of the controller
        /// <summary>
        /// ANDing a 32-bit ID with USBVendorIDMask keeps only its upper 16 bits. So 0x0403FAF0
        /// gives 0x04030000, and any value of the form 0x26D1xxxx gives KinesisUSBDeviceIDMask.
        /// </summary>
        internal const uint APTUSBDeviceID = 0x0403FAF0U;   // Device ID of APT boxes
        internal const uint KinesisUSBDeviceIDMask = 0x26D10000U; // this is masked off the PID to get
        internal const uint USBVendorIDMask = 0xFFFF0000U;    // this is masked off the PID to get the manufacturer ID

        internal const short SRCDEST_HOST = 0x01;                // The host PC
        internal const short SRCDEST_USBUNIT = 0x50;             // The USB unit not in switched mode
        internal const short SRCDEST_USBUNITODC001 = 0x20;       // The USB unit not in switched mode
        internal const short P_DATAPKT = 0x80;                   // Data packet (always has data following 6-byte header)

        /// <summary>
        /// 'ResetMessageRequiredAfterReprogramming(ByRef objDevice As Device)' determines if the device needs a reset after
        /// programming.  In past the object was determined with serial number that had bay info
        /// but with the 13xx-2 the serial numbers are all the same for USB.  Check the destination instead.</summary>
        /// <param name="objDevice">'objDevice'  ref user defined object type cMDevice.</param>
        /// <returns></returns>
        internal static bool ResetMessageRequiredAfterReprogramming(ref Device objDevice)
        {
            // Returns false for whatever device is passed. objDevice is never read, and the ref
            // argument is not changed.
            return false;
        }

        /// <summary>
        /// 'ExitReprogrammingMessageNeeded(ByRef objDevice As Device)' determines if the exit reprogramming mode message is needed.
        /// i.e we dont want to send the exit reprogramming mode message to these devices since they propbably havent
        /// been programmed with the correct image!.  Do not re-run the POST , the new image might be psuedo boot loader.
        /// Don't reset because it may be a psuedo image of the application with buggy PICs etc</summary>
        /// <param name="objDevice">'objDevice'  ref user defined object type cMDevice.</param>
        /// <returns>Boolean</returns>
        internal static bool ExitReprogrammingMessageNeeded(ref Device objDevice)
        {
            // True only for ODCProcessor, TDCProcessor and TSGProcessor, the same three types that
            // ProgrammingRoutineUsed maps to PICProgramming. Every other type falls through to
            // false, TDCProcessorVersion2 included.
            if (objDevice.DeviceType == DeviceType.ODCProcessor)
            {
                return true;
            }
            else if (objDevice.DeviceType == DeviceType.TDCProcessor)
            {
                    return true;
            }
            else if (objDevice.DeviceType == DeviceType.TSGProcessor)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///  'objDevice' ref user defined object type cMDevice
        ///
        /// Determines if 'prime' message is needed to put device into programming mode
        /// Prime message installs boot-loader code into SRAM (ie. flash prog) or SBSRAM (ie DSP)</summary>
        /// <param name="objDevice">ref user defined object type cMDevice</param>
        internal static bool PrimeMessageRequired(ref Device objDevice)
        {
            // A device already marked as primed never gets a second prime, whatever its type, so
            // this test runs before the type test. An MSTProcessorVersion2 device with
            // PrimedForProgramming false gives true; once primed, the same device gives false.
            if (objDevice.PrimedForProgramming)
            {
                return false;
            }

            // All twelve types listed here map to DSPProgramming in ProgrammingRoutineUsed, but
            // not every DSP-programmed type is listed. BBDProcessor and TPZProcessorVersion1, for
            // example, use the DSP routine yet get false here.
            if (objDevice.DeviceType == DeviceType.BMSProcessor ||
                objDevice.DeviceType == DeviceType.MLJProcessor ||
                objDevice.DeviceType == DeviceType.TSCProcessor ||
                objDevice.DeviceType == DeviceType.TSTProcessorVersion1 ||
                objDevice.DeviceType == DeviceType.BSCChildCardProcessorVersion1 ||
                objDevice.DeviceType == DeviceType.BSCChildCardProcessorVersion2 ||
                objDevice.DeviceType == DeviceType.BSC202ChildCardProcessorVersion2 ||
                objDevice.DeviceType == DeviceType.OSTProcessor ||
                objDevice.DeviceType == DeviceType.BDCChildCardProcessor ||
                objDevice.DeviceType == DeviceType.LTSProcessor ||
                objDevice.DeviceType == DeviceType.MSTProcessorVersion3 ||
                objDevice.DeviceType == DeviceType.MSTProcessorVersion2)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the flashing procedure from the device type alone. Hardware version and serial
        /// number matter only through the DeviceType that SetFlagsBasedOnNewSerialNumber has
        /// already chosen from them.
        /// </summary>
        internal static ProgrammingRoutine ProgrammingRoutineUsed(DeviceType deviceType)
        {
            switch (deviceType)
            {
                case DeviceType.ODCProcessor:
                case DeviceType.TSGProcessor:
                case DeviceType.TDCProcessor:
                    // PICProgramming covers the ODC, TSG and first TDC processors.
                    // TDCProcessorVersion2 shares the TDC serial prefix but is flashed with PIC33F
                    // further down.
                    return ProgrammingRoutine.PICProgramming;
                case DeviceType.MLJProcessor:
                case DeviceType.BSCChildCardProcessorVersion1:
                case DeviceType.BSCChildCardProcessorVersion2:
                case DeviceType.BSC202ChildCardProcessorVersion2:
                case DeviceType.BDCChildCardProcessor:
                case DeviceType.BBDProcessor:
                case DeviceType.BBD202Processor:
                case DeviceType.BSCProcessorVersion1:
                case DeviceType.BSCProcessorVersion2:
                case DeviceType.BMSProcessor:
                case DeviceType.MSTBSCProcessor:
                case DeviceType.MSTProcessorVersion2:
                case DeviceType.MSTProcessorVersion3:
                case DeviceType.OSTProcessor:
                case DeviceType.BPCProcessorVersion1:
                case DeviceType.BPC301Processor:
                case DeviceType.BPCProcessorVersion2:
                case DeviceType.BPC303Processor:
                case DeviceType.BPC101Processor:
                case DeviceType.MMRProcessorVersion2:
                case DeviceType.TPZProcessorVersion1:
                case DeviceType.TPZProcessorVersion2:
                case DeviceType.TSTProcessorVersion1:
                case DeviceType.TSCProcessor:
                case DeviceType.TDIProcessor:
                case DeviceType.BPSProcessor:
                case DeviceType.TNAProcessor:
                case DeviceType.TLSProcessor:
                case DeviceType.TECProcessor:
                case DeviceType.TQDProcessor:
                case DeviceType.TLDProcessor:
                case DeviceType.LTSProcessor:
                    // The largest group. Several of its types also need a prime message first, as
                    // decided by PrimeMessageRequired.
                    return ProgrammingRoutine.DSPProgramming;
                case DeviceType.TDITriggerProcessor:
                    // TDITriggerProcessor is the only type with an FPGA routine. FPGAFileName
                    // likewise knows a pattern for this type only.
                    return ProgrammingRoutine.FPGAProgramming;
                case DeviceType.TBDProcessor:
                case DeviceType.LTSProcessorVersion3:
                case DeviceType.MMRProcessorVersion3:
                case DeviceType.TSTProcessorVersion3:
                    // Apart from TBDProcessor, these are the version-3 variants that
                    // SetFlagsBasedOnNewSerialNumber picks when the hardware version is 3.
                    return ProgrammingRoutine.PIC24F;
                case DeviceType.MFFProcessor:
                case DeviceType.TDCProcessorVersion2:
                    return ProgrammingRoutine.PIC33F;
                case DeviceType.PPC102MainProcessor:
                case DeviceType.PPC102SlaveProcessor:
                case DeviceType.PPCProcessorVersion1:
                case DeviceType.PPCProcessorVersion2:
                case DeviceType.KBDProcessor:
                case DeviceType.KDCProcessorVersion1:
                case DeviceType.KDCProcessorVersion2:
                case DeviceType.KIMProcessor:
                case DeviceType.K10CR1Processor:
                case DeviceType.KLDProcessor:
                case DeviceType.KLSProcessor:
                case DeviceType.KNAProcessor:
                case DeviceType.KPAProcessor:
                case DeviceType.KPZProcessor:
                case DeviceType.KSCProcessor:
                case DeviceType.KSGProcessor:
                case DeviceType.KSTProcessor:
                case DeviceType.KVSProcessor:
                case DeviceType.TIMProcessor:
                case DeviceType.TPAProcessor:
                    // Every K-named type except KDAProcessor is here, along with the PPC family,
                    // TIMProcessor and TPAProcessor.
                    return ProgrammingRoutine.STM32;
                default:
                    // Types with no case, such as KDAProcessor, BPCChildCardProcessor,
                    // PPC102VirtualSlaveProcessor, MMRVirtualBayProcessor, BBDIONModule and
                    // Unknown, raise a plain Exception instead of getting a default routine. A new
                    // DeviceType member needs a case here before a routine can be chosen for it.
                    throw new Exception("Programming routine not known for device.");
            }
        }

        /// <summary>
        /// Serial-port handshaking choices returned by FlowControlTypeNeeded.
        /// </summary>
        internal enum FlowControl
        {
            XonXoffFlowControl,
            NoFlowControl,
            RTSCTSFlowControl
        }
        /// <summary>
        /// Processor kinds that SetFlagsBasedOnNewSerialNumber assigns from prefix and hardware
        /// version, and that the routine, priming, exit-message and file-name switches read. The
        /// members are numbered implicitly from zero in declaration order, so inserting one changes
        /// the value of every member after it.
        /// </summary>
        internal enum DeviceType
        {
            MLJProcessor,
            BSCChildCardProcessorVersion1,
            BSCChildCardProcessorVersion2,
            BSC202ChildCardProcessorVersion2,
            BDCChildCardProcessor,
            BBDProcessor,
            BBD202Processor,
            TBDProcessor,
            MFFProcessor,

            BPCChildCardProcessor,
            PPC102MainProcessor,
            PPC102SlaveProcessor,
            PPC102VirtualSlaveProcessor,
            PPCProcessorVersion1,
            PPCProcessorVersion2,
            KBDProcessor,
            KDAProcessor,
            KDCProcessorVersion1,
            KDCProcessorVersion2,
            KIMProcessor,
            K10CR1Processor,
            KLDProcessor,
            KLSProcessor,
            KNAProcessor,
            KPAProcessor,
            KPZProcessor,
            KSCProcessor,
            KSGProcessor,
            KSTProcessor,
            KVSProcessor,
            BSCProcessorVersion1,
            BSCProcessorVersion2,
            BMSProcessor,
            MSTBSCProcessor,
            MSTProcessorVersion2,
            MSTProcessorVersion3,
            LTSProcessorVersion3,
            OSTProcessor,
            BPCProcessorVersion1,
            BPC301Processor,
            BPCProcessorVersion2,
            BPC303Processor,
            BPC101Processor,
            ODCProcessor,
            MMRProcessorVersion2,
            MMRProcessorVersion3,
            MMRVirtualBayProcessor,
            TPZProcessorVersion1,
            TPZProcessorVersion2,

            TIMProcessor,
            TSGProcessor,
            TDCProcessor,
            TDCProcessorVersion2,
            TSTProcessorVersion1,
            TSTProcessorVersion3,
            TSCProcessor,
            TDIProcessor,
            TDITriggerProcessor,
            BPSProcessor,
            TNAProcessor,
            TLSProcessor,
            TECProcessor,
            TQDProcessor,
            TPAProcessor,
            TLDProcessor,
            LTSProcessor,
            BBDIONModule,
            Unknown,

        }

        /// <summary>
        /// Message IDs stored as short. IsValidMessage compares these values with the byte taken
        /// from the second character of a raw message.
        /// </summary>
        internal enum Message : short
        {
            MGMSG_HW_PING = 0x0001,
            MGMSG_HW_REQ_INFO = 0x0005,
            MGMSG_HW_GET_INFO = 0x0006,
            MGMSG_HW_SET_DEVPARAMS = 0x0014,
            MGMSG_HW_PROG = 0x0017,
            MGMSG_HW_NOTPROG = 0x0018,
            MGMSG_RACK_REQ_BAYUSED = 0x60,
            MGMSG_RACK_GET_BAYUSED = 0x61,
        }

        /// <summary>
        /// Addresses taken from the SRCDEST constants. Bay names count from one while the constants
        /// count from zero, and only six of the ten bay constants appear.
        /// </summary>
        internal enum DeviceID
        {
            USBDevice = SRCDEST_USBUNIT,
            RackControllerHost = SRCDEST_RACK,
            RackBay1 = SRCDEST_MOD_BAY0,
            RackBay2 = SRCDEST_MOD_BAY1,
            RackBay3 = SRCDEST_MOD_BAY2,
            RackBay4 = SRCDEST_MOD_BAY3,
            RackBay5 = SRCDEST_MOD_BAY4,
            RackBay6 = SRCDEST_MOD_BAY5
        }

        /// <summary>
        /// The flashing procedures that ProgrammingRoutineUsed can return; each processor type maps
        /// to at most one of them.
        /// </summary>
        internal enum ProgrammingRoutine
        {
            PICProgramming,
            DSPProgramming,
            FPGAProgramming,
            PIC24F,
            PIC33F,
            STM32
        }

        /// <summary>
        /// Each value is the two leading decimal digits of an eight-digit serial number, as cut out
        /// by GetSerialNumberPreFix and by the Substring(0, 2) parses in ValidBayNumbers and
        /// ValidHardwareRevisions. For example, 83123456 has prefix 83, which is
        /// TDCSerialNumberPrefix.
        /// </summary>
        internal enum SerialNumberPrefix
        {
            STEPPER_SERNUM_PREFIX = 20,
            PIEZO_SERNUM_PREFIX = 21,
            NANOTRAK_SERNUM_PREFIX = 22,
            KVSSerialNumberPrefix = 24,
            MINISTEPPER_SERNUM_PREFIX = 25,
            KSTSerialNumberPrefix = 26,
            KDCSerialNumberPrefix = 27,
            KBDSerialNumberPrefix = 28,
            KPZSerialNumberPrefix = 29,
            STEPPER_SERNUM_PREFIX_1CHAN = 30,
            PIEZO_SERNUM_PREFIX_1CHAN = 31,
            MINISTEPPER_SERNUM_PREFIX_1CHAN = 35,
            MFFSerialNumberPrefix = 37,
            STEPPER_SERNUM_PREFIX_1CHAN_BSC101 = 40,
            PIEZO_SERNUM_PREFIX_1CHAN_BPC101 = 41,
            DCSERVO_SERNUM_PREFIX_1CHAN = 43,
            PPCSerialNumberPrefix = 44,
            LongTravelStageSerialPrefix = 45,
            MLJSerialNumberPrefix = 46,
            MIDIRACK_BAY_SERNUM_PREFIX = 48,
            LabJack2SeriaPrefix = 49,
            MIDIRACK_STEPPER_SERNUM_PREFIX = 50,
            MIDIRACK_PIEZO_SERNUM_PREFIX = 51,
            MIDIRACK_NANOTRAK_SERNUM_PREFIX = 52,
            MIDIRACK_DCSERVO_SERNUM_PREFIX = 53,
            K10CR1SerialNumberPrefix = 55,
            KLSSerialNumberPrefix = 56,
            KNASerialNumberPrefix = 57,
            KDASerialNumberPrefix = 58,
            KSGSerialNumberPrefix = 59,
            OTSSerialNumberPrefix = 60,
            ODCSerialNumberPrefix = 63,
            TLDSerialNumberPrefix = 64,
            TIMSerialNumberPrefix = 65,
            TBDSerialNumberPrefix = 67,
            KSCSerialNumberPrefix = 68,
            KPASerialNumberPrefix = 69,
            MOTOR_SERNUM_PREFIX_3CHAN = 70,
            PIZEO_SERNUM_PREFIX_3CHAN = 71,
            HYBRID_SERNUM_PREFIX_3CHAN = 72,
            BRUSHLESS_SERNUM_PREFIX_3CHAN = 73,
            MIDIRACK_SERNUM_PREFIX_USB = 75,
            TDI_BRUSHLESS_SERNUM_PREFIX = 77,
            TDI_BRUSHLESSTRIGGER_SERNUM_PREFIX = 78,
            TSTSerialNumberPrefix = 80,
            TPZSerialNumberPrefix = 81,
            TNASerialNumberPrefix = 82,
            TDCSerialNumberPrefix = 83,
            TSGSerialNumberPrefix = 84,
            TSCSerialNumberPrefix = 85,
            TLSSerialNumberPrefix = 86,
            TECSerialNumberPrefix = 87,
            TQDSerialNumberPrefix = 89,
            CARD_STEPPER_SERNUM_PREFIX_1CHAN = 90,
            CARD_PIEZO_SERNUM_PREFIX_1CHAN = 91,
            CARD_DCSERVO_SERNUM_PREFIX_1CHAN = 93,
            CARD_BRUSHLESS_SERNUM_PREFIX_1CHAN = 94,
            PPC102MainMPU = 95,
            PPC102SlaveMPU = 96,
            KIMSerialNumberPrefix = 97,
            KLDSerialNumberPrefix = 98,
        }

        /// <summary>
        /// Public result type of SoftwareVersionState, with fixed numeric values so int casts stay
        /// stable. SoftwareVersionState itself returns only InDate, Older or Newer and reports
        /// every other outcome by throwing.
        /// </summary>
        public enum SoftwareState
        {
            InDate = 0,
            Older = 1,
            Newer = 2,
            Unknown = 3
        }

        internal static int DefaultSerialNumber(ref int lngSerialNumberPrefix)
        {
            // Shifts the prefix six decimal places to make a base serial number: prefix 83 gives
            // 83000000, an eight-digit value whose first two digits are the prefix again. The ref
            // parameter is only read.
            return lngSerialNumberPrefix * 1000000;
        }

        /// <summary>
        /// Chooses handshaking from the node's serial prefix and whether the port is opened for
        /// reprogramming. Traced through the branches: prefix 63 gives NoFlowControl when
        /// reprogramming and XonXoff otherwise; prefixes 83 and 84 give NoFlowControl in both
        /// modes; prefix 87 gives RTSCTS in both modes; any other prefix gives RTSCTS in normal
        /// mode and XonXoff when reprogramming.
        /// </summary>
        internal static FlowControl FlowControlTypeNeeded(USBNode objUSBNode, bool blnReprogrammingMode)
        {
            // If device is a pre-production unit then use Xon/Xoff flow control
            FlowControl functionReturnValue = FlowControl.XonXoffFlowControl;
            // use XonXoff unless someone tell use to do otherwise
            if (objUSBNode.SerialNumberPreFix == (int)SerialNumberPrefix.ODCSerialNumberPrefix & blnReprogrammingMode)
            {
                functionReturnValue = FlowControl.NoFlowControl;
                return functionReturnValue;
            }
            else if (objUSBNode.SerialNumberPreFix == (int)SerialNumberPrefix.ODCSerialNumberPrefix & (blnReprogrammingMode == false))
            {
                functionReturnValue = FlowControl.XonXoffFlowControl;
                return functionReturnValue;
            }
            else if ((objUSBNode.SerialNumberPreFix == (int)SerialNumberPrefix.TDCSerialNumberPrefix) || (objUSBNode.SerialNumberPreFix == (int)SerialNumberPrefix.TSGSerialNumberPrefix))
            {
                // Only the node's prefix is tested, so every unit with the TDC prefix gets
                // NoFlowControl here, whatever its hardware version or processor type.
                functionReturnValue = FlowControl.NoFlowControl;
                return functionReturnValue;
            }
            else if (objUSBNode.SerialNumberPreFix == (int)SerialNumberPrefix.TECSerialNumberPrefix)
            {
                functionReturnValue = FlowControl.RTSCTSFlowControl;
                return functionReturnValue;
            }
            // Reached only for prefixes not handled above. Both paths overwrite the XonXoff value
            // set when the variable was declared.
            if (blnReprogrammingMode == false)
            {
                functionReturnValue = FlowControl.RTSCTSFlowControl;
            }
            else
            {
                functionReturnValue = FlowControl.XonXoffFlowControl;
            }
            return functionReturnValue;
        }

        internal static int GetSerialNumberPreFix(int lngSerialNumber)
        {
            // Takes the first two characters of the number's decimal text, so 83123456 gives 83. A
            // single-digit value such as 7 has no second character, and Substring throws
            // ArgumentOutOfRangeException. A negative number gives its sign and first digit: -1234
            // gives -1.
            return int.Parse(lngSerialNumber.ToString().Substring(0, 2));
        }

        /// <summary>
        /// Accepts a raw message when it is at least one header long and the ID read from its
        /// second character is one of the listed codes. Nothing past that character is examined, so
        /// the rest of the header and any data are not checked here.
        /// </summary>
        internal static bool IsValidMessage(string strRawMessage)
        {
            bool blnReturn = false;
            byte[] theBytes;
            int theType;

            // Strings shorter than the six-character header are refused before any indexing, which
            // also keeps Substring(1, 1) in range.
            if (strRawMessage.Length >= MGMSG_PKT_HDR_SIZE)
            {
                // Define the Encoding type.(UTF8 encode type is different from ccASCIIEncoding encoding type)
                System.Text.Encoding asciiEncoding = System.Text.Encoding.UTF8;
                // Get the ascii values of characters of the String into a byte array
                theBytes = asciiEncoding.GetBytes(strRawMessage.Substring(1, 1));
                // Only the first encoded byte is kept. For a character below 0x80 this is the
                // character's code, so a string whose second character is U+0006 gives 6,
                // MGMSG_HW_GET_INFO, and is accepted.
                theType = theBytes[0];
                switch (theType)
                {
                    case ((short)Message.MGMSG_HW_PING):
                    case ((short)Message.MGMSG_RACK_REQ_BAYUSED):
                    case ((short)Message.MGMSG_RACK_GET_BAYUSED):
                    case ((short)Message.MGMSG_HW_REQ_INFO):
                    case ((short)Message.MGMSG_HW_PROG):
                    case ((short)Message.MGMSG_HW_NOTPROG):
                    case ((short)Message.MGMSG_HW_GET_INFO):
                    case MGMSG_FP_PROG_DATA:
                    case MGMSG_REQ_FP_PROG_DATA:
                    case MGMSG_FP_PROG_DATA_UNKNOWN:
                    case ((short)Message.MGMSG_HW_SET_DEVPARAMS):
                    case 40:
                    case MGMSG_HW_PROG_DC_CUBE:

                    case MGMSG_PZ_FACT_DAC_TEST:
                    case MGMSG_PZ_FACT_ADC_TEST:
                    case MGMSG_PZ_FACT_REQ_EEPROM_TEST:
                    case MGMSG_PZ_FACT_GET_EEPROM_TEST:
                    case MGMSG_PZ_FACT_SOFT_RESET:
                        blnReturn = true;
                        break;
                    default:
                        blnReturn = false;
                        break;
                }
            }
            else
            {
                return false;
            }
            return blnReturn;
        }

        /// <summary>
        /// Maps the device type to a file-name pattern, searches the folder with it, and returns
        /// the full path of the last match after sorting. The six ? positions hold the version
        /// digits. Every pattern ends in .s or .hex, which the two version-reading methods rely on
        /// to find those digits.
        /// </summary>
        internal static string FirmwareFileName(string strFirmwarePath, ref Device device)
        {
            string strFileNamePattern = null;
            switch (device.DeviceType)
            {
                case DeviceType.BBDProcessor:
                    strFileNamePattern = "162121_01_02_??????.s";
                    break;
                case DeviceType.BBD202Processor:
                    strFileNamePattern = "162275_01_02_??????.s";
                    break;
                case DeviceType.MFFProcessor:
                    strFileNamePattern = "169557_01_02_??????.hex";
                    break;
                case DeviceType.KBDProcessor:
                    strFileNamePattern = "163055_01_02_??????.hex";
                    break;
                case DeviceType.KDAProcessor:
                    strFileNamePattern = "168400_01_02_??????.hex";
                    break;
                case DeviceType.KDCProcessorVersion1:
                    strFileNamePattern = "163065_01_02_??????.hex";
                    break;
                case DeviceType.KDCProcessorVersion2:
                    strFileNamePattern = "163065_01_03_??????.hex";
                    break;
                case DeviceType.KLDProcessor:
                    strFileNamePattern = "170023_01_02_??????.hex";
                    break;
                case DeviceType.KLSProcessor:
                    strFileNamePattern = "169753_01_02_??????.hex";
                    break;
                case DeviceType.KIMProcessor:
                    strFileNamePattern = "169903_01_02_??????.hex";
                    break;
                case DeviceType.KNAProcessor:
                    strFileNamePattern = "169757_01_02_??????.hex";
                    break;
                case DeviceType.KPAProcessor:
                    strFileNamePattern = "163108_01_02_??????.hex";
                    break;
                case DeviceType.KPZProcessor:
                    strFileNamePattern = "163081_01_02_??????.hex";
                    break;
                case DeviceType.KSCProcessor:
                    strFileNamePattern = "163102_01_02_??????.hex";
                    break;
                case DeviceType.KSGProcessor:
                    strFileNamePattern = "169795_01_02_??????.hex";
                    break;
                case DeviceType.KSTProcessor:
                    strFileNamePattern = "163098_01_02_??????.hex";
                    break;
                case DeviceType.KVSProcessor:
                    strFileNamePattern = "169764_01_02_??????.hex";
                    break;
                case DeviceType.PPC102MainProcessor:
                // The main and slave processors share one pattern, so both resolve to the same
                // newest image.
                case DeviceType.PPC102SlaveProcessor:
                    strFileNamePattern = "169943_01_02_??????.hex";
                    break;
                case DeviceType.PPCProcessorVersion1:
                    strFileNamePattern = "169566_01_02_??????.hex";
                    break;
                case DeviceType.PPCProcessorVersion2:
                    strFileNamePattern = "169566_01_03_??????.hex";
                    break;
                case DeviceType.BPCProcessorVersion1:
                    strFileNamePattern = "161340_01_01_??????.s";
                    break;
                case DeviceType.MSTBSCProcessor:
                    strFileNamePattern = "161320_01_01_??????.s";
                    break;
                case DeviceType.MSTProcessorVersion2:
                    strFileNamePattern = "161570_01_02_??????.s";
                    break;
                case DeviceType.MSTProcessorVersion3:
                    strFileNamePattern = "161782_01_02_??????.s";
                    break;
                case DeviceType.MLJProcessor:
                    strFileNamePattern = "162485_01_02_??????.s";
                    break;
                case DeviceType.K10CR1Processor:
                    strFileNamePattern = "166315_01_02_??????.hex";
                    break;
                case DeviceType.BMSProcessor:
                    strFileNamePattern = "161301_01_01_??????.s";
                    break;
                case DeviceType.ODCProcessor:
                    strFileNamePattern = "161526_01_01_??????.hex";
                    break;
                case DeviceType.BSCChildCardProcessorVersion1:
                    strFileNamePattern = "161512_01_01_??????.s";
                    break;
                case DeviceType.BSCChildCardProcessorVersion2:
                    strFileNamePattern = "169527_01_02_??????.s";
                    break;
                case DeviceType.BSC202ChildCardProcessorVersion2:
                    strFileNamePattern = "169519_01_02_??????.s";
                    break;
                case DeviceType.BSCProcessorVersion1:
                    strFileNamePattern = "161361_01_01_??????.s";
                    break;
                case DeviceType.BSCProcessorVersion2:
                    strFileNamePattern = "169528_01_02_??????.s";
                    break;
                case DeviceType.MMRProcessorVersion2:
                    strFileNamePattern = "168333_01_01_??????.hex";
                    break;
                case DeviceType.MMRProcessorVersion3:
                    strFileNamePattern = "168333_01_04_??????.hex";
                    break;
                case DeviceType.BPC303Processor:
                    strFileNamePattern = "162219_01_02_??????.s";
                    break;
                case DeviceType.BPCProcessorVersion2:
                    strFileNamePattern = "161361_01_02_??????.s";
                    break;
                case DeviceType.BPC101Processor:
                    strFileNamePattern = "161363_01_01_??????.s";
                    break;
                case DeviceType.TPZProcessorVersion1:
                    strFileNamePattern = "161580_01_01_??????.s";
                    break;
                case DeviceType.TPZProcessorVersion2:
                    strFileNamePattern = "161580_01_03_??????.s";
                    break;
                case DeviceType.TIMProcessor:
                    strFileNamePattern = "162058_01_01_??????.hex";
                    break;
                case DeviceType.TSGProcessor:
                    strFileNamePattern = "161583_01_01_??????.hex";
                    break;
                case DeviceType.TDCProcessor:
                    strFileNamePattern = "161625_01_01_??????.hex";
                    break;
                case DeviceType.TDCProcessorVersion2:
                    strFileNamePattern = "162285_01_02_??????.hex";
                    break;
                case DeviceType.TSTProcessorVersion1:
                    strFileNamePattern = "161597_01_01_??????.s";
                    break;
                case DeviceType.TSTProcessorVersion3:
                    strFileNamePattern = "162512_01_02_??????.hex";
                    break;
                case DeviceType.TSCProcessor:
                    strFileNamePattern = "161604_01_01_??????.s";
                    break;
                case DeviceType.OSTProcessor:
                    strFileNamePattern = "161542_01_01_??????.s";
                    break;
                case DeviceType.BPSProcessor:
                    strFileNamePattern = "161364_01_02_??????.s";
                    break;
                case DeviceType.TNAProcessor:
                    strFileNamePattern = "161673_01_02_??????.s";
                    break;
                case DeviceType.TLSProcessor:
                    strFileNamePattern = "161667_01_02_??????.s";
                    break;
                case DeviceType.BDCChildCardProcessor:
                    strFileNamePattern = "161510_01_02_??????.s";
                    break;
                case DeviceType.TECProcessor:
                    strFileNamePattern = "161991_01_02_??????.hex";
                    break;
                case DeviceType.TQDProcessor:
                    strFileNamePattern = "161978_01_02_??????.s";
                    break;
                case DeviceType.TPAProcessor:
                    strFileNamePattern = "166311_01_02_??????.hex";
                    break;
                case DeviceType.TLDProcessor:
                    strFileNamePattern = "161982_01_02_??????.s";
                    break;
                case DeviceType.LTSProcessor:
                    strFileNamePattern = "161730_01_02_??????.s";
                    break;
                case DeviceType.LTSProcessorVersion3:
                    strFileNamePattern = "162514_01_02_??????.hex";
                    break;
                case DeviceType.BPC301Processor:
                    strFileNamePattern = "162215_01_02_??????.s";
                    break;
                case DeviceType.TBDProcessor:
                    strFileNamePattern = "162468_01_02_??????.hex";
                    break;
                case DeviceType.TDIProcessor:
                    strFileNamePattern = "162299_01_02_??????.s";
                    break;
                case DeviceType.TDITriggerProcessor:
                    strFileNamePattern = "162303_01_01_??????.hex";
                    break;
                default:
                    strFileNamePattern = "";
                    // Types without a pattern, such as Unknown, BBDIONModule or
                    // PPC102VirtualSlaveProcessor, throw before the folder is searched. The empty
                    // pattern assigned just before the throw never reaches the search.
                    throw new Exception("Cannot determine firmware filename pattern.");
            }

            List<string> names = new List<string>();
            try
            {
                // EnumerateFiles returns paths that include strFirmwarePath. Every match shares
                // the fixed part of the pattern, so sorting puts the highest six-digit suffix
                // last: ..._010203.hex sorts before ..._010300.hex, and the latter is returned.
                names.AddRange(Directory.EnumerateFiles(strFirmwarePath, strFileNamePattern));
                names.Sort();
            }
            catch (FileNotFoundException ex)
            {
                // Only FileNotFoundException is rewrapped here. A missing folder raises
                // DirectoryNotFoundException, which is not a FileNotFoundException, so it passes
                // out unchanged.
                throw new FileNotFoundException("Could not find latest firmware file.", ex);
            }
            // The search returns no matches without throwing when the folder exists but nothing
            // matches. An empty list is therefore turned into the same FileNotFoundException
            // message here.
            if (names.Count == 0)
            {
                throw new FileNotFoundException("Could not find latest firmware file.");
            }
            else
            {
                return names[names.Count - 1];
            }
        }

        /// <summary>
        /// Return fpga filename with correct serial number
        /// </summary>
        internal static string FPGAFileName(string fPGAPath, ref Device device)
        {
            string strFileNamePattern = null;
            // Only TDITriggerProcessor has an FPGA image pattern, and it uses the .mcs extension;
            // every other type throws.
            switch (device.DeviceType)
            {
                case DeviceType.TDITriggerProcessor:
                    {
                        strFileNamePattern = "162303_02_02_??????.mcs";
                        break;
                    }

                default:
                    {
                        strFileNamePattern = "";
                        throw new Exception("Cannot determine FPGA filename pattern.");
                    }
            }

            List<string> names = new List<string>();
            try
            {
                // Same search as FirmwareFileName: enumerate, sort, take the last entry. The
                // highest six-digit suffix wins, and an empty result raises FileNotFoundException.
                names.AddRange(Directory.EnumerateFiles(fPGAPath, strFileNamePattern));
                names.Sort();
            }
            catch (FileNotFoundException ex)
            {
                throw new FileNotFoundException("Could not find latest FPGA file.", ex);
            }
            if (names.Count == 0)
            {
                throw new FileNotFoundException("Could not find latest FPGA file.");
            }
            else
            {
                return names[names.Count - 1];
            }
        }

        /// <summary>
        /// Compares the device's reported version with the six digits in the newest firmware file
        /// name, two digits each for major, minor and revision. Every failure, including a missing
        /// file or a device type without a pattern, is rethrown inside an Exception with the
        /// message below. Callers therefore see one exception type, with the cause in
        /// InnerException.
        /// </summary>
        internal static SoftwareState SoftwareVersionState(string strFirmwarePath, Device objDevice)
        {
            // The default is InDate, but every path below either overwrites it or throws, so this
            // value is never returned as it stands.
            SoftwareState functionReturnValue = default(SoftwareState);
            // compare the six chars in file name with version number

            string strFirmwareFilePath = null;
            bool blnHexFileName = false;
            bool blnSFileName = false;
            int lngLastCharPos;
            string strFileDate = null;
            int lngMajorDateDiff = 0;
            int lngMinorDateDiff = 0;
            int lngRevDateDiff = 0;

            try
            {
                // Try to get the latest firmware image file name
                strFirmwareFilePath = FirmwareFileName(strFirmwarePath, ref objDevice);
                // IndexOf starts at Length minus the extension length, so it can match only the
                // final characters, and it ignores case. A .hex name never counts as .s because
                // its last two characters are ex.
                lngLastCharPos = strFirmwareFilePath.Length;
                if (lngLastCharPos >= (".hex").Length)
                {
                    blnHexFileName = strFirmwareFilePath.IndexOf(".hex", lngLastCharPos - (".hex").Length, StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (lngLastCharPos >= (".s").Length)
                {
                    blnSFileName = strFirmwareFilePath.IndexOf(".s", lngLastCharPos - (".s").Length, StringComparison.OrdinalIgnoreCase) >= 0;
                }

                // 13-10-2014 Ticket 32601 - SDP.mcs breaking loader

                if (blnHexFileName)
                {
                    // Worked example: for a path ending in _020513.hex the slice starts 4 + 6
                    // characters from the end and gives 020513. For a path ending in _020513.s it
                    // starts 2 + 6 from the end and gives the same six characters.
                    strFileDate = strFirmwareFilePath.Substring(lngLastCharPos - (".hex").Length - _fileNameSerialNumberStringLength, _fileNameSerialNumberStringLength);
                }
                else if (blnSFileName)
                {
                    strFileDate = strFirmwareFilePath.Substring(lngLastCharPos - (".s").Length - _fileNameSerialNumberStringLength, _fileNameSerialNumberStringLength);
                }
                else
                {
                    // A name with neither extension leaves an empty date. That fails the numeric
                    // and length tests below, so the result is Older if the device version is null
                    // and an exception otherwise.
                    strFileDate = "";
                }

                // File date must have charaters to be an integer

                // 13-10-2014 Ticket 32623 - User null to test in case of unknown devices
                if (strFileDate.IsInt32() & (strFileDate.Length == _fileNameSerialNumberStringLength) & (objDevice.SoftwareVersion != null && objDevice.SoftwareVersion.ToString().Length > 0))
                {
                    // Each difference is device minus file. A device at major 2, minor 5, Revision
                    // 14 against file digits 020513 gives differences of 0, 0 and 1.
                    lngMajorDateDiff = objDevice.SoftwareVersion.Major - int.Parse(strFileDate.Substring(0, 2));
                    lngMinorDateDiff = objDevice.SoftwareVersion.Minor - int.Parse(strFileDate.Substring(2, 2));
                    lngRevDateDiff = objDevice.SoftwareVersion.Revision - int.Parse(strFileDate.Substring(4, 2));

                    // The order is lexicographic: major decides first, then minor, then revision.
                    // In the example, 0, 0 and 1 make the device Newer. Differences of 0, -1 and 5
                    // make it Older, because a lower minor outweighs a higher revision.
                    if ((lngMajorDateDiff == 0) & (lngMinorDateDiff == 0) & (lngRevDateDiff == 0))
                    {
                        functionReturnValue = SoftwareState.InDate;
                    }
                    else if ((lngMajorDateDiff > 0) | (lngMajorDateDiff == 0 & lngMinorDateDiff > 0) | (lngMajorDateDiff == 0 & lngMinorDateDiff == 0 & lngRevDateDiff > 0))
                    {
                        functionReturnValue = SoftwareState.Newer;
                    }
                    else
                    {
                        functionReturnValue = SoftwareState.Older;
                    }
                }
                else if (objDevice.SoftwareVersion == null)
                {
                    // A device that reported no version counts as Older whatever the file holds.
                    // The first test always fails for a null version, so this branch is reached
                    // even when the file digits are valid.
                    functionReturnValue = SoftwareState.Older;
                }
                else
                {
                    // Reached when the device has a version but the file suffix is not six numeric
                    // digits. The catch below wraps this exception in another with the same
                    // message.
                    throw new Exception("Failed to determine software version state.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to determine software version state.", ex);
            }

            return functionReturnValue;
        }

        /// <summary>
        /// Determine if the software in the firmware file is in 
        /// </summary>

        internal static bool SoftwareVersionInDate(string strFirmwarePath, ref Device objDevice)
        {
            // Answers only equal or not equal, by comparing text. The six file digits are rebuilt
            // as major.minor.0.revision and matched against the device version's ToString. A null
            // SoftwareVersion raises NullReferenceException at the comparison, which the catch
            // wraps like any other failure.
            bool functionReturnValue = false;

            string strFirmwareFilePath = null;
            bool blnHexFileName = false;
            bool blnSFileName = false;
            int lngLastCharPos;
            string strFileDate = null;

            try
            {
                // Try to get the latest firmware image file name
                strFirmwareFilePath = FirmwareFileName(strFirmwarePath, ref objDevice);

                // Same tail test and six-character slice as in SoftwareVersionState; the
                // subtraction is grouped differently but gives the same start index.
                lngLastCharPos = strFirmwareFilePath.Length;
                if (lngLastCharPos >= (".hex").Length)
                {
                    blnHexFileName = strFirmwareFilePath.IndexOf(".hex", lngLastCharPos - (".hex").Length, StringComparison.OrdinalIgnoreCase) >= 0;
                }
                if (lngLastCharPos >= (".s").Length)
                {
                    blnSFileName = strFirmwareFilePath.IndexOf(".s", lngLastCharPos - (".s").Length, StringComparison.OrdinalIgnoreCase) >= 0;
                }

                // 13-10-2014 Ticket 32601 - SDP.mcs breaking loader
                if (blnHexFileName)
                {
                    strFileDate = strFirmwareFilePath.Substring(lngLastCharPos -( (".hex").Length+_fileNameSerialNumberStringLength), _fileNameSerialNumberStringLength);
                }
                else if (blnSFileName)
                {
                    strFileDate = strFirmwareFilePath.Substring(lngLastCharPos - ((".s").Length + _fileNameSerialNumberStringLength), _fileNameSerialNumberStringLength);
                }
                else
                {
                    strFileDate = "";
                }

                // File date must have charaters to be an integer
                if (strFileDate.IsInt32() & (strFileDate.Length > 0))
                {
                    strFileDate = new Version(int.Parse(strFileDate.Substring(0, 2)), int.Parse(strFileDate.Substring(2, 2)), 0, int.Parse(strFileDate.Substring(4, 2))).ToString();
                }

                // Device version is a Version with the revision in its fourth field, as
                // discovery sets it, so its text is "major.minor.0.revision".
                functionReturnValue = objDevice.SoftwareVersion.ToString() == strFileDate;
            }
            catch (Exception ex)
            {
                // Any failure, from the file lookup to the parsing, comes out as one Exception
                // with this message and the cause as InnerException.
                throw new Exception("Failure to determine software version is in date.", ex);
            }
            return functionReturnValue;
        }

        /// <summary>
        /// Splits a 90-character hardware-information reply into its fields by fixed character
        /// offsets. The serial number is left blank unless the four characters from index 7, read
        /// in reverse order, convert to eight hex digits beginning with 0. Any exception while
        /// slicing or converting is rethrown as ArgumentException, the same type used for a wrong
        /// length.
        /// </summary>
        internal static void CMessageToHardwareInfo(string strMessage, out string strSerialNumber,
                    out string strSoftwareVersion, out string strShortDescription, out string strLongDescription,
                    out int lngHardwareVersionNumber, out int lngHardwareModStateNumber,
                    out string strFirmwareTimeStamp, out int lngBootloaderVersion)
        {
            string serialNumberHex;

            // Set before any check, so the serial-number out value is defined on every path,
            // including the one where the serial characters are rejected.
            strSerialNumber = "";

            // Only the exact reply length is accepted; every offset used below counts from the
            // start of this string.
            if (strMessage.Length != MGMSG_HWINFO_SIZE)
            {
                throw new ArgumentException("Message is invalid, cannot convert to hardware information.");
            }

            Convert.ConvertStringValToHexString(strMessage);

            try
            {
                // 13-10-2014 Ticket 32606 - SDP waiting indefinitely
                serialNumberHex = Convert.ConvertStringValToHexString(strMessage.Substring(7, 4).ReverseString());

                // The four serial characters are reversed before conversion, so the last one
                // received becomes the most significant. If the reversed text converts to
                // 04F45D00, the leading 0 passes, and read as hex the value is 83123456.
                if (serialNumberHex.Length == 8)
                {
                    // Requiring a leading hex 0 keeps the accepted value below 0x10000000.
                    if (serialNumberHex.Substring(0, 1) == "0")
                    {
                        // The first character in the serial number is 0.
                        // The serial number can be converted.
                        strSerialNumber = Convert.CHexStringToLong(Convert.ConvertStringValToHexString(strMessage.Substring(7, 4).ReverseString())).ToString();
                    }
                    else
                    {
                        // The first character in the serial number is not a 0.
                        // The device serial number will be set to being wrong
                        // when this false is returned
                        strSerialNumber = "";
                    }
                }
                else
                {
                    // Serial number was too long
                }
                //Short decsription
                strShortDescription = strMessage.Substring(11, 8);
                //Long decsription
                strLongDescription = strMessage.Substring(25, 32);
                //Bootloader version
                lngBootloaderVersion = Convert.CByteStringToLong(strMessage.Substring(71, 2));
                //firmware time stamp
                strFirmwareTimeStamp = strMessage.Substring(73, 12);
                //HW version, mod state
                lngHardwareVersionNumber = Convert.CByteStringToLong(strMessage.Substring(85, 2));
                // Layout read here: short description at 11 for 8 characters, long description at
                // 25 for 32, bootloader version at 71 for 2, firmware time stamp at 73 for 12,
                // hardware version at 85 for 2, and mod state at 87 for 2. The version text reads
                // the characters at 23, 22 and 21 as character codes, so codes 3, 1 and 2 give
                // V3.1.2.
                lngHardwareModStateNumber = Convert.CByteStringToLong(strMessage.Substring(87, 2));
                //Software version
                strSoftwareVersion = "V" + (System.Convert.ToInt32(strMessage.Substring(23, 1)[0])) + "." + (System.Convert.ToInt32(strMessage.Substring(22, 1)[0])) +
                            "." + (System.Convert.ToInt32(strMessage.Substring(21, 1)[0]));
            }
            catch (Exception ex)
            {
                // Rewrapping keeps the failure type the same as the length check, so a caller
                // catching ArgumentException handles bad content and a wrong length alike.
                throw new ArgumentException("Message is invalid, cannot convert to hardware information.", ex);
            }
        }

        /// <summary>
        /// Decodes a six-character bay-used reply into a bay number and a used flag. Any other
        /// length throws before a character is read.
        /// </summary>
        internal static void CMessageToHardwarePresent(string strMessage, out int lngBayNumber, out bool blnBayUsed)
        {
            //The bay number will be on fourth byte
            //The type of message will be on the second byte
            //The status wll be indicated on the last byte

            byte lngStatus = 0x00;

            if (strMessage.Length != MGMSG_PKT_HDR_SIZE)
            {
                throw new Exception("Invalid message format.");
            }

            Convert.ConvertStringValToHexString(strMessage);

            // The text from ConvertStringValToHexString is read with int.Parse and byte.Parse,
            // that is, as decimal digits.
            lngBayNumber = int.Parse(Convert.ConvertStringValToHexString(strMessage.Substring(3, 1)));
            lngStatus = byte.Parse(Convert.ConvertStringValToHexString(strMessage.Substring(4, 1)));

            // Only the P_HW_BAYUSED bit decides: a status of 1 gives true, and a status of 2
            // (P_HW_BAYUNUSED) gives false.
            blnBayUsed = ((lngStatus & P_HW_BAYUSED) != 0);
        }

        //This routine checks that the string is a valid serial number
        internal static bool StringIsValidSerialNumber(string strSerialNumber)
        {
            bool returnValue = false;

            // Both conditions must hold: eight characters and a value that IsInt32 accepts. So
            // 83123456 passes, while 8312345 (too short) and 8312345X fail. The single & means
            // IsInt32 runs even when the length is already wrong.
            if (strSerialNumber.Length == SerialNumberStringLength & strSerialNumber.IsInt32())
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }
            return returnValue;
        }

        //This routine sets the firmware, can be prog, prog proof, capable of soft reset, programmable
        internal static void SetFlagsBasedOnNewSerialNumber(Device device)
        {
            // Fills DeviceType and the Programmable, SoftwareResetable and CBUSResetCapable flags
            // from the serial prefix, with HardwareVersion choosing between variants of one
            // prefix. The tests are separate ifs, not else-ifs, so a later block can overwrite an
            // earlier one. Each block sets only the flags it names; any flag it leaves out keeps
            // the device's previous value. Prefixes with no block, such as
            // MIDIRACK_DCSERVO_SERNUM_PREFIX or any value outside the enum, leave the device
            // unchanged.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TIMSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TIMProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = false;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KIMSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KIMProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }
            // This block does not touch CBUSResetCapable, so the device keeps whatever value it
            // had before.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.ODCSerialNumberPrefix)
            {
                device.Programmable = true;
                device.SoftwareResetable = true;
                device.DeviceType = DeviceType.ODCProcessor;
            }
            // LabJack2SeriaPrefix (49) gives MLJProcessor, while MLJSerialNumberPrefix (46),
            // handled further down, gives LTSProcessor.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.LabJack2SeriaPrefix)
            {
                device.Programmable = true;
                device.SoftwareResetable = true;
                device.DeviceType = DeviceType.MLJProcessor;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.OTSSerialNumberPrefix)
            {
                device.Programmable = true;
                device.SoftwareResetable = true;
                device.DeviceType = DeviceType.OSTProcessor;
            }
            // Prefix 48 sets no reset flag, so SoftwareResetable keeps its previous value.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MIDIRACK_BAY_SERNUM_PREFIX)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.BPCProcessorVersion1;
            }
            if ((device.SerialNumberPreFix == (int)SerialNumberPrefix.STEPPER_SERNUM_PREFIX) || (device.SerialNumberPreFix == (int)SerialNumberPrefix.STEPPER_SERNUM_PREFIX_1CHAN))
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.MSTBSCProcessor;
            }
            // The mixed || and | make no difference here, because every operand is a plain
            // comparison with no side effects.
            if ((device.SerialNumberPreFix == (int)SerialNumberPrefix.PIEZO_SERNUM_PREFIX) || (device.SerialNumberPreFix == (int)SerialNumberPrefix.NANOTRAK_SERNUM_PREFIX) | (device.SerialNumberPreFix == (int)SerialNumberPrefix.PIEZO_SERNUM_PREFIX_1CHAN))
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.BPCProcessorVersion1;
            }
            // Hardware version 2 selects BSCProcessorVersion2, and any other value, 1 or 3
            // included, selects version 1. ValidHardwareRevisions lists 1 and 2 for this prefix.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MOTOR_SERNUM_PREFIX_3CHAN)
            {
                if (device.HardwareVersion == 2)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BSCProcessorVersion2;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BSCProcessorVersion1;
                    device.SoftwareResetable = true;
                }
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.BRUSHLESS_SERNUM_PREFIX_3CHAN)
            {
                if (device.HardwareVersion == 2)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BBD202Processor;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BBDProcessor;
                    device.SoftwareResetable = true;
                }
            }
            // For the card stepper prefix the split is on hardware version 3, matching the 1 and 3
            // that ValidHardwareRevisions allows for prefix 90.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.CARD_STEPPER_SERNUM_PREFIX_1CHAN)
            {
                if (device.HardwareVersion == 3)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BSC202ChildCardProcessorVersion2;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BSCChildCardProcessorVersion1;
                    device.SoftwareResetable = true;
                }
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.STEPPER_SERNUM_PREFIX_1CHAN_BSC101)
            {
                if (device.HardwareVersion == 3)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BSCChildCardProcessorVersion2;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.BSCChildCardProcessorVersion1;
                    device.SoftwareResetable = true;
                }
            }
            // Prefix 25 is tested again further down, where SoftwareResetable is also set to
            // false. Both blocks run, so the final state is a programmable BMSProcessor that
            // cannot be reset in software.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MINISTEPPER_SERNUM_PREFIX)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.BMSProcessor;
            }
            // The two TPZ tests are exact opposites on hardware version 2, so exactly one of them
            // fires for prefix 81.
            if ((device.SerialNumberPreFix == (int)SerialNumberPrefix.TPZSerialNumberPrefix & (device.HardwareVersion != 2)))
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TPZProcessorVersion1;
                device.SoftwareResetable = true;
            }
            if ((device.SerialNumberPreFix == (int)SerialNumberPrefix.TPZSerialNumberPrefix & device.HardwareVersion == 2))
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TPZProcessorVersion2;
                device.SoftwareResetable = true;
            }
            // The MIDIRACK stepper prefix has three tests: version below 2, exactly 2, and exactly
            // 3. A hardware version above 3 matches none of them and leaves the type unchanged.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MIDIRACK_STEPPER_SERNUM_PREFIX & device.HardwareVersion < 2)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.MSTBSCProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MIDIRACK_STEPPER_SERNUM_PREFIX & device.HardwareVersion == 2)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.MSTProcessorVersion2;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MIDIRACK_STEPPER_SERNUM_PREFIX & device.HardwareVersion == 3)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.MSTProcessorVersion3;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MIDIRACK_NANOTRAK_SERNUM_PREFIX)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.BPCProcessorVersion1;
                device.SoftwareResetable = true;
            }
            // Here DeviceType is chosen first and both flags are set afterwards for either
            // variant. Other prefixes repeat the flags in each branch, with the same effect.
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MIDIRACK_SERNUM_PREFIX_USB)
            {
                if (device.HardwareVersion == 3)
                {
                    device.DeviceType = DeviceType.MMRProcessorVersion3;
                }
                else
                {
                    device.DeviceType = DeviceType.MMRProcessorVersion2;
                }
                device.Programmable = true;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.PIZEO_SERNUM_PREFIX_3CHAN)
            {
                if (device.HardwareVersion == 3)
                {
                    device.DeviceType = DeviceType.BPC303Processor;
                }
                else
                {
                    device.DeviceType = DeviceType.BPCProcessorVersion2;
                }
                device.Programmable = true;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.PIEZO_SERNUM_PREFIX_1CHAN_BPC101)
            {
                if (device.HardwareVersion == 3)
                {
                    device.DeviceType = DeviceType.BPC301Processor;
                }
                else
                {
                    device.DeviceType = DeviceType.BPC101Processor;
                }
                device.Programmable = true;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.PPC102MainMPU)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.PPC102MainProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.PPC102SlaveMPU)
            {
                // Even slave serial numbers are virtual slaves that can be neither programmed nor
                // reset: 96000002 gives PPC102VirtualSlaveProcessor, while 96000001 gives
                // PPC102SlaveProcessor. A serial number that IsInt32 rejects is treated like an
                // odd one. The virtual type has no case in ProgrammingRoutineUsed or
                // FirmwareFileName, so both throw for it.
                if (device.SerialNumber.IsInt32() && (int.Parse(device.SerialNumber) % 2 == 0))
                {
                    device.Programmable = false;
                    device.DeviceType = DeviceType.PPC102VirtualSlaveProcessor;
                    device.SoftwareResetable = false;
                    device.CBUSResetCapable = false;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.PPC102SlaveProcessor;
                    device.SoftwareResetable = true;
                    device.CBUSResetCapable = false;
                }
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TSGSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TSGProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TDCSerialNumberPrefix)
            {
                if (device.HardwareVersion == 2)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.TDCProcessorVersion2;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.TDCProcessor;
                    device.SoftwareResetable = true;
                }
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TSTSerialNumberPrefix)
            {
                if (device.HardwareVersion == 3)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.TSTProcessorVersion3;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.TSTProcessorVersion1;
                    device.SoftwareResetable = true;
                }
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TSCSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TSCProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TNASerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TNAProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MIDIRACK_PIEZO_SERNUM_PREFIX)
            {
                device.Programmable = true;
                device.SoftwareResetable = true;
                device.DeviceType = DeviceType.BPCProcessorVersion1;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MINISTEPPER_SERNUM_PREFIX_1CHAN)
            {
                device.Programmable = true;
                device.SoftwareResetable = false;
                device.DeviceType = DeviceType.BMSProcessor;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MINISTEPPER_SERNUM_PREFIX)
            {
                device.Programmable = true;
                device.SoftwareResetable = false;
                device.DeviceType = DeviceType.BMSProcessor;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.HYBRID_SERNUM_PREFIX_3CHAN)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.BPSProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.CARD_PIEZO_SERNUM_PREFIX_1CHAN)
            {
                // The card piezo prefix gives a non-programmable BPCChildCardProcessor, a type
                // that neither the routine switch nor the file-name switch handles.
                device.Programmable = false;
                device.DeviceType = DeviceType.BPCChildCardProcessor;
                device.SoftwareResetable = false;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TLSSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TLSProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.CARD_DCSERVO_SERNUM_PREFIX_1CHAN)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.BDCChildCardProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.DCSERVO_SERNUM_PREFIX_1CHAN)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.BDCChildCardProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TECSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TECProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TQDSerialNumberPrefix)
            {
                // Hardware version 3 under the TQD prefix selects TPAProcessor, which has its own
                // file pattern and the STM32 routine; other versions stay TQDProcessor.
                if (device.HardwareVersion == 3)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.TPAProcessor;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.TQDProcessor;
                    device.SoftwareResetable = true;
                }
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TLDSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TLDProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.LongTravelStageSerialPrefix)
            {
                if (device.HardwareVersion == 3)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.LTSProcessorVersion3;
                    device.SoftwareResetable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.LTSProcessor;
                    device.SoftwareResetable = true;
                }
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.K10CR1SerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.K10CR1Processor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KVSSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KVSProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MLJSerialNumberPrefix)
            {
                // MLJSerialNumberPrefix sets LTSProcessor, the same type the long travel stage
                // prefix gets for any hardware version other than 3.
                device.Programmable = true;
                device.SoftwareResetable = true;
                device.DeviceType = DeviceType.LTSProcessor;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.CARD_BRUSHLESS_SERNUM_PREFIX_1CHAN)
            {
                // BBDIONModule is marked non-programmable and has no programming routine or file
                // pattern either.
                device.Programmable = false;
                device.DeviceType = DeviceType.BBDIONModule;
                device.SoftwareResetable = false;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TBDSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.TBDProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TDI_BRUSHLESS_SERNUM_PREFIX)
            {      //++support for TDI
                device.Programmable = true;
                device.DeviceType = DeviceType.TDIProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.TDI_BRUSHLESSTRIGGER_SERNUM_PREFIX)
            {      //++support for TDI
                // The trigger processor is programmable but not resettable in software, and it is
                // the only type served by FPGAProgramming and FPGAFileName.
                device.Programmable = true;
                device.DeviceType = DeviceType.TDITriggerProcessor;
                device.SoftwareResetable = false;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.MFFSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.MFFProcessor;
                device.SoftwareResetable = true;
            }
            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KBDSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KBDProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }
            // 13xx-2 from here
            // Kinesis devices also included in the following as they share the same F/W

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KDASerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KDAProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KDCSerialNumberPrefix)
            {
                // The test here is the reverse of most prefixes: only hardware version 1 gets
                // version 1, and every other value, 0 included, gets KDCProcessorVersion2.
                if (device.HardwareVersion == 1)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.KDCProcessorVersion1;
                    device.SoftwareResetable = true;
                    device.CBUSResetCapable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.KDCProcessorVersion2;
                    device.SoftwareResetable = true;
                    device.CBUSResetCapable = true;
                }
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KLDSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KLDProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KLSSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KLSProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KNASerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KNAProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KPASerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KPAProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KPZSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KPZProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KSCSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KSCProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KSGSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KSGProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.KSTSerialNumberPrefix)
            {
                device.Programmable = true;
                device.DeviceType = DeviceType.KSTProcessor;
                device.SoftwareResetable = true;
                device.CBUSResetCapable = true;
            }

            if (device.SerialNumberPreFix == (int)SerialNumberPrefix.PPCSerialNumberPrefix)
            {
                // PPC hardware version 2 picks version 2; any other value falls back to version 1.
                if (device.HardwareVersion == 2)
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.PPCProcessorVersion2;
                    device.SoftwareResetable = true;
                    device.CBUSResetCapable = true;
                }
                else
                {
                    device.Programmable = true;
                    device.DeviceType = DeviceType.PPCProcessorVersion1;
                    device.SoftwareResetable = true;
                    device.CBUSResetCapable = true;
                }
            }
        }

        /// <summary>
        /// Gives the bays a child unit may occupy, from the prefixes of its own serial number and
        /// its parent's. Both strings must be exactly eight characters with a numeric two-character
        /// prefix, or the result is empty. Parent 70 with child 90 gives 1 to 3; child 70 or 93
        /// gives 1 to 3 whatever the parent; everything else gives an empty array, never null.
        /// </summary>
        internal static int[] ValidBayNumbers(string parentSerialNumber, string serialNumber)
        {
            int parentSerialNumberPrefix, serialNumberPrefix;

            // The && chain stops at the first failure, so Substring runs only on strings already
            // known to be eight characters long. A null string still throws at the Length read.
            if (parentSerialNumber.Length == Server.SerialNumberStringLength &&
                int.TryParse(parentSerialNumber.Substring(0, 2), out parentSerialNumberPrefix) &&
                serialNumber.Length == Server.SerialNumberStringLength &&
                int.TryParse(serialNumber.Substring(0, 2), out serialNumberPrefix))
            {
                // 13-10-2014 Ticket 32623 - Wrong order of parent serial number detection
                //--- The BSC202 has 3 bays
                if (((parentSerialNumberPrefix == (int)SerialNumberPrefix.MOTOR_SERNUM_PREFIX_3CHAN) &&
                     (serialNumberPrefix == (int)SerialNumberPrefix.CARD_STEPPER_SERNUM_PREFIX_1CHAN)))
                {
                    return new int[] { 1, 2, 3 };
                }
                else if ((serialNumberPrefix == (int)SerialNumberPrefix.MOTOR_SERNUM_PREFIX_3CHAN)
                        || (serialNumberPrefix == (int)SerialNumberPrefix.CARD_DCSERVO_SERNUM_PREFIX_1CHAN))
                {
                    // -- All the BSC102s have 3 bays
                    return new int[] { 1, 2, 3 };
                }
                else
                {
                    return new int[0];
                }
            }
            else
            {
                return new int[0];
            }
        }

        /// <summary>
        /// Lists the hardware revisions accepted for a serial number's prefix, trying the groups
        /// below in order. Worked: 41000001 gives 1, 2, 3; 83123456 gives 1, 2; 80000001 gives 1,
        /// 3; 20000001, a declared prefix in no special group, gives 1. 99000001, whose prefix is
        /// not declared, gives an empty array, as does any string that is not eight characters
        /// long.
        /// </summary>
        internal static int[] ValidHardwareRevisions(string serialNumber)
        {
            int serialNumberPrefix;

            if (serialNumber.Length == SerialNumberStringLength && int.TryParse(serialNumber.Substring(0, 2), out serialNumberPrefix))
            {
                // --- The BPC101 & BMM 001 have 3 HW revisions
                if (serialNumberPrefix == (int)SerialNumberPrefix.PIEZO_SERNUM_PREFIX_1CHAN_BPC101 ||
                    serialNumberPrefix == (int)SerialNumberPrefix.MIDIRACK_STEPPER_SERNUM_PREFIX)
                {
                    return new int[] { 1, 2, 3 };
                }
                else if (serialNumberPrefix == (int)SerialNumberPrefix.TPZSerialNumberPrefix ||
                    serialNumberPrefix == (int)SerialNumberPrefix.TDCSerialNumberPrefix ||
                    serialNumberPrefix == (int)SerialNumberPrefix.BRUSHLESS_SERNUM_PREFIX_3CHAN ||
                    serialNumberPrefix == (int)SerialNumberPrefix.MOTOR_SERNUM_PREFIX_3CHAN)
                {
                    return new int[] { 1, 2 };
                }
                else if (serialNumberPrefix == (int)SerialNumberPrefix.STEPPER_SERNUM_PREFIX_1CHAN_BSC101 ||
                         serialNumberPrefix == (int)SerialNumberPrefix.CARD_STEPPER_SERNUM_PREFIX_1CHAN ||
                         serialNumberPrefix == (int)SerialNumberPrefix.PIZEO_SERNUM_PREFIX_3CHAN ||
                         serialNumberPrefix == (int)SerialNumberPrefix.LongTravelStageSerialPrefix ||
                         serialNumberPrefix == (int)SerialNumberPrefix.TSTSerialNumberPrefix ||
                         serialNumberPrefix == (int)SerialNumberPrefix.TQDSerialNumberPrefix)
                {
                    return new int[] { 1, 3 };
                }
                else if (System.Enum.IsDefined(typeof(SerialNumberPrefix), serialNumberPrefix))
                {
                    // Enum.IsDefined checks the integer against the declared SerialNumberPrefix
                    // values, so gaps such as 23 or 99 fall through to the empty result.
                    return new int[] { 1 };
                }
                else
                {
                    return new int[0];
                }
            }
            else
            {
                return new int[0];
            }
        }

        /// <summary>
        /// Looks for the latest file in the specified path that matches the specified filename pattern
        /// </summary>
        /// <param name="strPath">Directory path to search in.</param>
        /// <param name="strFileNamePattern">File name pattern to match the files with.</param>
        /// <returns>Full file name with path for the latest file.</returns>
        private static string LatestFirmwareFileName(ref string strPath, ref string strFileNamePattern)
        {
            // Same enumerate, sort and take-last logic as FirmwareFileName, with the folder and
            // pattern supplied by the caller; the ref parameters are only read. As there, both an
            // empty match list and a FileNotFoundException from the search end in
            // FileNotFoundException.
            List<string> names = new List<string>();
            try
            {
                names.AddRange(Directory.EnumerateFiles(strPath, strFileNamePattern));
                names.Sort();
            }
            catch (FileNotFoundException ex)
            {
                throw new FileNotFoundException("Could not find latest firmware file.", ex);
            }
            if (names.Count == 0)
            {
                throw new FileNotFoundException("Could not find latest firmware file.");
            }
            else
            {
                return names[names.Count - 1];
            }
        }
    }
}
