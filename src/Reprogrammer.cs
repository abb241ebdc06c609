/*
 * Drives firmware updates and device discovery for USB-attached controllers reached through FTDI
 * ports. DeviceToProgram selects the target; StartReprogrammingDevice and StartHardwareDiscovery
 * each attach a DoWork handler to one shared BackgroundWorker, so at most one of the two jobs runs
 * at a time, and each handler detaches itself when it ends. Reprogramming picks a scheme from the
 * device type; each scheme loads the firmware file, may wait for the user to power-cycle the node,
 * opens the port, pushes the device into its loader, writes the image and closes the port.
 * Discovery refreshes the node list from the FTDI driver, opens and purges every port, queries
 * each node and its rack bays, and closes them again. State reaches a UI through PropertyChanged,
 * with Busy derived from two flags and two 500 ms timers that clear the traffic flags.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Extensions;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Motorola;
using Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Exceptions;
using Thorlabs.MotionControl.FirmwareUpdateUtility.IntelHex;
using Thorlabs.MotionControl.FirmwareUpdateUtility.PIC24F;
using Thorlabs.MotionControl.FirmwareUpdateUtility.DSPIC33F;
using Thorlabs.MotionControl.FirmwareUpdateUtility.STM32;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.USB;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility

{
    /// <summary>
    /// PropertyChanged, ProgrammingComplete and ProgrammingError are raised on whatever thread
    /// makes the change: the BackgroundWorker's thread-pool thread during a job, or a timer thread
    /// for BytesSent and BytesReceived. A UI subscriber has to marshal back to its own thread
    /// itself.
    /// </summary>
    public class Reprogrammer : INotifyPropertyChanged, IDisposable
    {
        #region Overrides

        /// <summary>
        /// Class_Initialize_Renamed must run first because it creates the node collection;
        /// subscribing to SentBytes and ReceivedBytes before that would dereference a null field.
        /// The collection's setter has already hooked SentRawBytes by the time these two
        /// subscriptions are added.
        /// </summary>
        public Reprogrammer() : base()
        {
            Class_Initialize_Renamed();
            m_objUSBNodes.SentBytes += new USBNodeCollection.SentBytesEventHandler(m_objUSBNodes_SentBytes);
            m_objUSBNodes.ReceivedBytes += new USBNodeCollection.ReceivedBytesEventHandler(m_objUSBNodes_ReceivedBytes);

            _TXTimer.Elapsed += _TXTimer_Elapsed;
            _RXTimer.Elapsed += _RXTimer_Elapsed;
        }

        
        #endregion

        #region Events
        /// <summary>
        /// Raised both by NotifyPropertyChanged and by OnPropertyChanged; the two helpers differ
        /// only in that OnPropertyChanged copies the delegate to a local before testing it and can
        /// be overridden.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        internal event USBMessageSentEventHandler USBMessageSent;
        internal event USBMessageReceivedEventHandler USBMessageReceived;
        internal event USBRawBytesSentEventHandler USBRawBytesSent;
        #endregion

        #region Public
        #region Variables

        /// <summary>
        /// One worker serves both discovery and reprogramming. RunWorkerAsync throws while it is
        /// busy, which is what keeps the two jobs from overlapping.
        /// </summary>
        BackgroundWorker _backgroundWorker = new BackgroundWorker();

        bool _targetDeviceHasBeenReprogrammed = false;

        bool _targetDeviceNeedsToBePoweredOff = false;

        bool _targetDeviceNeedsToBePoweredOn = false;
        #endregion

        #region Properties

        bool _reprogramming = false;
        /// <summary>
        /// Set to true at the start of bwStartReprogramming_DoWork and back to false on both its
        /// success and failure paths. Each set also calls SetBusy, so Busy follows it.
        /// </summary>
        public bool Reprogramming
        {
            get { return _reprogramming; }
            internal set
            {
                _reprogramming = value;
                NotifyPropertyChanged("Reprogramming");
                SetBusy();
            }
        }


        /// <summary>
        /// Together with TargetDeviceNeedsToBePoweredOn this lets a UI prompt the user during
        /// WaitForPowerCycle: this one is true while the node is still present, the other while it
        /// is absent.
        /// </summary>
        public bool TargetDeviceNeedsToBePoweredOff
        {
            get { return _targetDeviceNeedsToBePoweredOff; }
            internal set
            {
                _targetDeviceNeedsToBePoweredOff = value;
                NotifyPropertyChanged("TargetDeviceNeedsToBePoweredOff");
            }
        }

        public bool TargetDeviceNeedsToBePoweredOn
        {
            get { return _targetDeviceNeedsToBePoweredOn; }
            internal set
            {
                _targetDeviceNeedsToBePoweredOn = value;
                NotifyPropertyChanged("TargetDeviceNeedsToBePoweredOn");
            }
        }


        bool _deviceSearchInProgress = false;

        private bool _busy = false;
        /// <summary>
        /// Read-only outside; only SetBusy changes it, and only SetBusy raises its change
        /// notification.
        /// </summary>
        public bool Busy
        {
            get
            {
                return _busy;
            }
        }
        /// <summary>
        /// After this runs, _busy always equals _reprogramming OR _deviceSearchInProgress. The
        /// update is skipped only when _busy already equals _reprogramming and no search is
        /// running, and in that case the OR is just _reprogramming, so nothing needs to change.
        /// Example: reprogramming true, search true, then reprogramming is set false: the search
        /// term forces the update and Busy stays true.
        /// </summary>
        internal void SetBusy()
        {
            if (!(_busy == _reprogramming) | _deviceSearchInProgress)
            {
                _busy = _reprogramming | _deviceSearchInProgress;
                NotifyPropertyChanged("Busy");
            }
        }

        /// <summary>
        /// Set to true only after a scheme finishes without throwing, and reset to false whenever
        /// DeviceToProgram is assigned, so it always describes the currently selected device.
        /// </summary>
        public bool TargetDeviceHasBeenReprogrammed
        {
            get { return _targetDeviceHasBeenReprogrammed; }
            internal set
            {
                _targetDeviceHasBeenReprogrammed = value;
                NotifyPropertyChanged("TargetDeviceHasBeenReprogrammed");
            }
        }


        private string _TEST = "TESTWORKED";

        public string TEST
        {
            get { return _TEST; }
            set { _TEST = value; }
        }




        /// <summary>
        /// Does the same job as OnPropertyChanged, but tests the event field directly, and it is
        /// used by most of the flag setters.
        /// </summary>
        protected void NotifyPropertyChanged(String sProp)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sProp));
            }
        }



        #region Private Properties


        /// <summary>
        /// Backing field for m_objUSBNodes. Always assign through the property so the SentRawBytes
        /// subscription moves with the collection.
        /// </summary>
        USBNodeCollection withEventsField_m_objUSBNodes;
        /// <summary>
        /// Replacing the collection first unsubscribes SentRawBytes from the old one and then
        /// subscribes it on the new one, so a discarded collection cannot keep forwarding raw bytes
        /// here. SentBytes and ReceivedBytes are hooked once in the constructor, not here, so they
        /// stay on the first collection.
        /// </summary>
        private USBNodeCollection m_objUSBNodes
        {
            get { return withEventsField_m_objUSBNodes; }
            set
            {
                if (withEventsField_m_objUSBNodes != null)
                {
                    withEventsField_m_objUSBNodes.SentRawBytes -= m_objUSBNodes_SentRawBytes;
                }
                withEventsField_m_objUSBNodes = value;
                if (withEventsField_m_objUSBNodes != null)
                {
                    withEventsField_m_objUSBNodes.SentRawBytes += m_objUSBNodes_SentRawBytes;
                }
            }
        }
        #endregion


        /// <summary>
        /// Same effect as UpdateProgress; both store the value and raise "Progress". The value is a
        /// percentage from 0 to 100, and every scheme sets it back to 0 when it ends.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                NotifyPropertyChanged("Progress");

            }
        }



        /// <summary>
        /// True for the whole of DiscoverHardware; the catch path there clears it before
        /// rethrowing, so it is never left set after a failure. Like Reprogramming, every set goes
        /// through SetBusy.
        /// </summary>
        public bool DeviceSearchInProgress
        {
            get { return _deviceSearchInProgress; }
            internal set
            {
                _deviceSearchInProgress = value;
                NotifyPropertyChanged("DeviceSearchInProgress");
                SetBusy();
            }

        }



        /// <summary>
        /// Kept as a field because the schemes pass it by ref to Server helpers such as
        /// FirmwareFileName and PrimeMessageRequired, which a property could not be passed to.
        /// </summary>
        Device m_objDeviceToProgram;


        int m_lngLastHWNumberIssued;

        private int _progress = 0;

        private string _customFirmwarePath = string.Empty;



        #endregion


        #region Subroutines

        /// <summary>
        /// Clears the per-node search flag on every node currently in the collection;
        /// StartDeviceSearch does the same thing.
        /// </summary>
        internal void ResetDeviceSearchInprogress()
        {
            int i = 0;
            for (i = 0; i < m_objUSBNodes.Count; i++)
            {
                m_objUSBNodes[i].DeviceSearchInProgress = false;
            }
        }


        /// <summary>
        /// The setter recomputes CanProgramTargetDevice, clears TargetDeviceHasBeenReprogrammed and
        /// raises "DeviceToProgram", in that order, so listeners see a consistent state when the
        /// last notification arrives. Assigning null makes CanProgramTargetDevice false.
        /// </summary>
        public Device DeviceToProgram
        {
            get { return m_objDeviceToProgram; }
            set
            {
                m_objDeviceToProgram = value;
                SetCanStartProgrammingTargetDeviceFlag();
                TargetDeviceHasBeenReprogrammed = false;
                OnPropertyChanged("DeviceToProgram");
            }
        }


        /// <summary>
        /// True when at least one USB node is known; it reflects the last DiscoverUSBNodes call,
        /// not live hardware.
        /// </summary>
        internal bool HardwarePresent
        {
            get { return (m_objUSBNodes.Count > 0); }
        }

        private bool _useCustomFirmwareLocation = false;
        /// <summary>
        /// Read by FirmwarePathInUse on every scheme and discovery call. The setter raises no
        /// notification itself; OnUseCustomFirmwareLocationChanged does that separately.
        /// </summary>
        public bool UseCustomFirmwareLocation
        {
            get { return _useCustomFirmwareLocation; }
            set { _useCustomFirmwareLocation = value; }
        }

        public USBNodeCollection USBNodes
        {
            get { return m_objUSBNodes; }
        }

        /// <summary>
        /// Adds a bare node by serial and description, passing an empty string as the third value;
        /// no port is opened here.
        /// </summary>
        internal void AddDeviceManually(string serialNumber, string description)
        {
            m_objUSBNodes.Add(serialNumber, description, string.Empty);
        }

        public bool AdvancedMode
        {
            get
            {
                return _advancedMode;
            }
            set
            {
                if (_advancedMode != value)
                {
                    _advancedMode = value;

                    NotifyPropertyChanged("AdvancedMode");
                }
            }
        }

        private bool _advancedMode = false;

        /// <summary>
        /// Set to true by the schemes just before they call WaitForPowerCycle; nothing in this
        /// class resets it.
        /// </summary>
        internal bool _targetDeviceNeedsToBePowerCycled;

        /// <summary>
        /// Only a parent whose exact runtime type is USBNode or Device gets a child; any other
        /// type, including a subclass of either, is ignored without error. The new device is marked
        /// AddedManually, which makes the PIC24F, PIC33F, DSP and STM32 schemes ask for a power
        /// cycle instead of a software reset. RemoveManuallyAddedDevices clears it out again at the
        /// next discovery.
        /// </summary>
        public void AddDeviceManually(DeviceBase parent, string serialNumber, int hardwareVersion, int messageDestinationID, bool SetDefaults)
        {
            Device objAddedDevice = default(Device);
            if (parent.GetType() == typeof(USBNode))
            {
                USBNode objNode = (USBNode)parent;

                objAddedDevice = new Device();

                objAddedDevice.SerialNumber = serialNumber;
                objAddedDevice.HardwareVersion = hardwareVersion;
                objAddedDevice.AddedManually = true;
                // The cast keeps only the low 8 bits under the default unchecked arithmetic, so
                // 0x150 becomes 0x50.
                objAddedDevice.MessageDestinationID = (byte)messageDestinationID;
                objNode.RootDevices.Add(objAddedDevice);
                if (SetDefaults)
                {
                    // With SetDefaults, Server derives the device's flags from its serial number;
                    // without it the device keeps the defaults of a new Device.
                    Server.SetFlagsBasedOnNewSerialNumber(objAddedDevice);
                }
            }
            else
            {
                if (parent.GetType() == typeof(Device))
                {
                    Device objDevice = (Device)parent;

                    objAddedDevice = new Device();

                    objAddedDevice.SerialNumber = serialNumber;
                    objAddedDevice.HardwareVersion = hardwareVersion;
                    objAddedDevice.AddedManually = true;
                    objAddedDevice.MessageDestinationID = (byte)messageDestinationID;
                    objDevice.ChildDevices.Add(objAddedDevice);
                    if (SetDefaults)
                    {
                        Server.SetFlagsBasedOnNewSerialNumber(objAddedDevice);
                    }
                }
            }
        }


        internal int LastHWNumberIssued
        {
            get { return m_lngLastHWNumberIssued; }
            set { m_lngLastHWNumberIssued = value; }
        }

        /// <summary>
        /// The order matters: stale manual devices are dropped, then the node list is refreshed,
        /// and only then are the ports opened and purged, so that discovery replies are not mixed
        /// with old buffered bytes. All ports are closed before progress returns to 0.
        /// </summary>
        private void DiscoverHardware()
        {
            DeviceSearchInProgress = true;
            try
            {
                RemoveManuallyAddedDevices();
                DiscoverUSBNodes();
                OpenAllUSBNodeComms();
                PurgeAllUSBNodes();
                SendAndProcessDiscoveryMessages();
                CloseAllUSBNodeComms();
                UpdateProgress(0);
            }
            catch (Exception ex)
            {
                // A step that fails leaves the ports open, so they are closed here as well.
                CloseAllUSBNodeComms();
                DeviceSearchInProgress = false;
                // Rethrown so that bwStartHardwareDiscovery_DoWork can detach its handler and pass
                // the failure on to the worker's completion.
                throw ex;
            }

            DeviceSearchInProgress = false;
        }

        internal string FirmwarePathInUse()
        {
            // The folder given by /f while UseCustomFirmwareLocation is set, otherwise the
            // Firmware folder beside the executable.
            if (UseCustomFirmwareLocation)
            {
                return CustomFirmwarePath;
            }
            return System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + @"\Firmware";
        }

        /// <summary>
        /// Progress milestones in percent: 5 after the file loads, 95 as the ceiling for
        /// chip-writing progress, and 100 when the device has restarted or discovery is done. Each
        /// scheme still ends with UpdateProgress(0).
        /// </summary>
        private const int ProgressAfterLoadingFile = 5;
        private const int ProgressAfterWritingProgram = 95;
        private const int ProgressAfterDeviceHasStarted = 100;
        private const int ProgressAfterDeviceSearchComplete = 100;
        /// <summary>
        /// The handler is attached on each start and detached inside DoWork. Without the detach, a
        /// later RunWorkerAsync would also run this work. RunWorkerAsync throws
        /// InvalidOperationException if the worker is still busy, and the handler is then detached
        /// before the exception goes on.
        /// </summary>
        internal void StartReprogrammingDevice()
        {
            _backgroundWorker.DoWork += bwStartReprogramming_DoWork;
            try
            {
                _backgroundWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException)
            {
                _backgroundWorker.DoWork -= bwStartReprogramming_DoWork;
                throw;
            }
        }

        /// <summary>
        /// This uses the same worker as reprogramming, so discovery cannot start while a
        /// reprogramming run is still active; that start throws, as above.
        /// </summary>
        internal void StartHardwareDiscovery()
        {
            _backgroundWorker.DoWork += bwStartHardwareDiscovery_DoWork;
            try
            {
                _backgroundWorker.RunWorkerAsync();
            }
            catch (InvalidOperationException)
            {
                _backgroundWorker.DoWork -= bwStartHardwareDiscovery_DoWork;
                throw;
            }
        }


        /// <summary>
        /// Runs on the worker thread. The handler is detached on both paths so that the next
        /// RunWorkerAsync, whichever start method calls it, runs only the handler that method
        /// attached.
        /// </summary>
        internal void bwStartHardwareDiscovery_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {

                DiscoverHardware();
            }
            catch (Exception ex)
            {
                _backgroundWorker.DoWork -= bwStartHardwareDiscovery_DoWork;
                throw ex;
            }
            _backgroundWorker.DoWork -= bwStartHardwareDiscovery_DoWork;
        }



        /// <summary>
        /// Runs on the worker thread. DeviceToProgram must be non-null before start, since its
        /// DeviceType chooses the scheme.
        /// </summary>
        internal void bwStartReprogramming_DoWork(object sender, DoWorkEventArgs e)
        {


            Reprogramming = true;

            try
            {
                // Server.ProgrammingRoutineUsed maps the device type to one of six routines, and
                // each case calls its matching scheme. FPGAProgramming goes through the STM32FPGA
                // wrapper.
                switch (Server.ProgrammingRoutineUsed(DeviceToProgram.DeviceType))
                {
                    case Server.ProgrammingRoutine.DSPProgramming:
                        {
                            ReprogramDeviceUsingDSPScheme();
                            break;
                        }

                    case Server.ProgrammingRoutine.FPGAProgramming:
                        {
                            ReprogramDeviceUsingSTM32FPGAScheme();
                            break;
                        }

                    case Server.ProgrammingRoutine.PIC24F:
                        {
                            ReprogramDeviceUsingPIC24FScheme();
                            break;
                        }

                    case Server.ProgrammingRoutine.PIC33F:
                        {
                            ReprogramDeviceUsingPIC33FScheme();
                            break;
                        }

                    case Server.ProgrammingRoutine.PICProgramming:
                        {
                            ReprogramDeviceUsingPICScheme();
                            break;
                        }

                    case Server.ProgrammingRoutine.STM32:
                        {
                            ReprogramDeviceUsingSTM32Scheme();
                            break;
                        }

                    // A routine value without a case throws, and the catch below treats it like
                    // any other scheme failure.
                    default:
                        {
                            throw new NotImplementedException("Unknown reprogramming scheme,");
                        }
                }
            }
            catch (Exception ex)
            {
                // The steps run in this order: detach the handler, close the ports that the failed
                // scheme left open, clear Reprogramming, notify ProgrammingError subscribers, then
                // rethrow so the worker's completion also carries the error.
                _backgroundWorker.DoWork -= bwStartReprogramming_DoWork;
                CloseAllUSBNodeComms();
                Reprogramming = false;
                OnProgrammingError(new System.Threading.ThreadExceptionEventArgs(ex));
                throw;
            }

            // The success path detaches first, then clears Reprogramming, then sets
            // TargetDeviceHasBeenReprogrammed, so Busy has dropped before ProgrammingComplete
            // subscribers run.
            _backgroundWorker.DoWork -= bwStartReprogramming_DoWork;
            Reprogramming = false;
            TargetDeviceHasBeenReprogrammed = true;
            OnProgrammingComplete(new EventArgs());
        }

        /// <summary>
        /// Legacy scheme that streams S-records as raw bytes. A device that is not
        /// software-resettable, or was added manually, needs a power cycle before programming. A
        /// resettable one is reset by a packet, and some processor types also need the port
        /// reopened after the reset. Rack-hosted devices get an extra rack packet that names their
        /// bay.
        /// </summary>
        private void ReprogramDeviceUsingDSPScheme()
        {
            USBNode objUSBNode;
            byte[] bytBytes;
            SRecordCollection objSRecords;
            LegacyUSBPacket objPacket;
            // Reused as the 40-byte payload of every DevelopmentParametersSet packet in this
            // method; it is cleared before each use so bytes from an earlier packet do not carry
            // over.
            byte[] bytData = new byte[40];


            // The file name comes from Server using the active firmware folder. Parsing happens
            // before any port is touched, so a bad file fails before the device is disturbed.
            objSRecords = SRecordCollection.Create(Server.FirmwareFileName(FirmwarePathInUse(), ref m_objDeviceToProgram));
            UpdateProgress(ProgressAfterLoadingFile);

            objUSBNode = m_objDeviceToProgram.ParentUSBNode();
            // The non-short-circuit | evaluates both flags. Example: SoftwareResetable true and
            // AddedManually true still takes this branch.
            if (!m_objDeviceToProgram.SoftwareResetable | m_objDeviceToProgram.AddedManually)
            {
                _targetDeviceNeedsToBePowerCycled = true;
                WaitForPowerCycle(objUSBNode.SerialNumber, 0);
                System.Threading.Thread.Sleep(250);

                // Nodes whose serial starts with "70" get a further 10 s after reappearing, on top
                // of the 250 ms.
                if (objUSBNode.SerialNumber.StartsWith("70"))
                {
                    // need to wait for FTDI to get wakey wakey
                    System.Threading.Thread.Sleep(10000);
                }
            }
            // A fixed 500 ms pause before the port is opened, whether or not a power cycle took
            // place.
            System.Threading.Thread.Sleep(500);
            objUSBNode.OpenComms(Server.FlowControlTypeNeeded(m_objDeviceToProgram.ParentUSBNode(), true), FTD2XX.FTDI.Parity.None);


            // For a "75" node with a parent, the packet goes to the rack with the bay number in
            // byte 8. Message IDs other than RackBay1 to RackBay6 leave byte 8 at zero.
            if (objUSBNode.SerialNumber.StartsWith("75") & (m_objDeviceToProgram.ParentDevice != null))
            {
                //setup Dev params
                Array.Clear(bytData, 0, bytData.Length);
                // Bytes 0, 1, 4 and 5 carry the same fixed pattern in every
                // DevelopmentParametersSet this class sends, apart from the PIC scheme; only byte
                // 8 (bay) and, in the FPGA scheme, bytes 12 and 13 vary.
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;

                if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay1)
                {
                    bytData[8] = 1;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay2)
                {
                    bytData[8] = 2;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay3)
                {
                    bytData[8] = 3;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay4)
                {
                    bytData[8] = 4;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay5)
                {
                    bytData[8] = 5;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay6)
                {
                    bytData[8] = 6;
                }



                // Sent from host to the rack address rather than to the device's own ID. After it,
                // the method waits 1 s and discards anything the rack sent back, so that later
                // reads do not see its reply.
                objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = Server.SRCDEST_RACK;
                objUSBNode.SendLegacyPacket(objPacket);
                System.Threading.Thread.Sleep(1000);
                objUSBNode.ClearAllBuffersAndMessageQueue();
            }

            // This is the logical complement of the power-cycle test above, so a device takes
            // exactly one of the two restart paths: a power cycle or this reset packet.
            if (m_objDeviceToProgram.SoftwareResetable & !m_objDeviceToProgram.AddedManually)
            {
                Array.Clear(bytData, 0, bytData.Length);
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;

                objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = m_objDeviceToProgram.MessageDestinationID;
                objUSBNode.SendLegacyPacket(objPacket);

                // For these eight processor types the port is closed 100 ms after the reset
                // packet, and the branch below reopens it; other types keep the port open across
                // the reset.
                if (m_objDeviceToProgram.DeviceType == (Server.DeviceType.TPZProcessorVersion1) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TPZProcessorVersion2) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TSTProcessorVersion1) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TNAProcessor) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TLSProcessor) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TQDProcessor) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TLDProcessor) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TSCProcessor))
                {
                    System.Threading.Thread.Sleep(100);
                    objUSBNode.CloseComms();
                }

                // Every resettable device gets 1 s here, and then a further wait that depends on
                // its type.
                System.Threading.Thread.Sleep(1000);
                // wait till device restarts TPZ/TST wait for destination address to change to PIC

                if (m_objDeviceToProgram.DeviceType == Server.DeviceType.TPZProcessorVersion1 | m_objDeviceToProgram.DeviceType == Server.DeviceType.TPZProcessorVersion2 | m_objDeviceToProgram.DeviceType == Server.DeviceType.TQDProcessor)
                {
                    // TPZ (both versions) and TQD processors get 4 s before the port is reopened;
                    // the branch below gives the other types that were closed 1.5 s. Between the
                    // two lists, every type closed above is reopened.
                    System.Threading.Thread.Sleep(4000);
                    objUSBNode.OpenComms(Server.FlowControlTypeNeeded(objUSBNode, true), FTD2XX.FTDI.Parity.None);
                }
                else if (m_objDeviceToProgram.DeviceType == Server.DeviceType.TSTProcessorVersion1 | m_objDeviceToProgram.DeviceType == Server.DeviceType.TSCProcessor | m_objDeviceToProgram.DeviceType == Server.DeviceType.TNAProcessor | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TLSProcessor) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TLDProcessor) | m_objDeviceToProgram.DeviceType == (Server.DeviceType.TSCProcessor))
                {
                    System.Threading.Thread.Sleep(1500);
                    objUSBNode.OpenComms(Server.FlowControlTypeNeeded(objUSBNode, true), FTD2XX.FTDI.Parity.None);
                }
            }

            // A second rack packet for nodes beginning "70" or "72" with a device serial beginning
            // "90", or node "70" with device "93", but only when the device has a parent. It maps
            // only RackBay1 to RackBay3; any other ID leaves byte 8 at zero.
            if (((objUSBNode.SerialNumber.StartsWith("70") & m_objDeviceToProgram.SerialNumber.StartsWith("90"))
                  | (objUSBNode.SerialNumber.StartsWith("72") & m_objDeviceToProgram.SerialNumber.StartsWith("90"))
                  | (objUSBNode.SerialNumber.StartsWith("70") & m_objDeviceToProgram.SerialNumber.StartsWith("93"))) & (m_objDeviceToProgram.ParentDevice != null))
            {
                //setup Dev params
                Array.Clear(bytData, 0, bytData.Length);
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;

                if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay1)
                {
                    bytData[8] = 1;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay2)
                {
                    bytData[8] = 2;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay3)
                {
                    bytData[8] = 3;
                }


                objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = Server.SRCDEST_RACK;
                objUSBNode.SendLegacyPacket(objPacket);
                System.Threading.Thread.Sleep(1000);
                objUSBNode.ClearAllBuffersAndMessageQueue();
            }

            // Server decides from the device whether a FlashProgrammingEnable must come before the
            // data; the 500 ms wait gives the device time to act on it before the records start.
            if (Server.PrimeMessageRequired(ref m_objDeviceToProgram))
            {
                objPacket = new LegacyUSBPacket(new FlashProgrammingEnable());
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = m_objDeviceToProgram.MessageDestinationID;
                objUSBNode.SendLegacyPacket(objPacket);
                System.Threading.Thread.Sleep(500);
            }

            // Each S-record is sent as raw bytes followed by a 30 ms pause in total; there is no
            // per-record acknowledgement read.
            foreach (SRecord bat in objSRecords)
            {
                bytBytes = bat.GetBytes();
                objUSBNode.SendRawBytes(ref bytBytes);
                System.Threading.Thread.Sleep(5);
                System.Threading.Thread.Sleep(25);

                // Scaled to 90 instead of 95. Example: record index 9 of 45 gives 90*9/45 = 18.
                // The last record gives less than 90, since the index is zero-based.
                int progress = (int)(90 * objSRecords.IndexOf(bat) / (double)objSRecords.Count);
                UpdateProgress(progress);
            }

            // Non-resettable devices need a second power cycle to start the new firmware;
            // resettable ones only get a 1 s pause before the port closes.
            if (!m_objDeviceToProgram.SoftwareResetable)
            {
                // user has to manually reset
                _targetDeviceNeedsToBePowerCycled = true;
                WaitForPowerCycle(objUSBNode.SerialNumber, 0);
                System.Threading.Thread.Sleep(250);
            }
            else
            {
                System.Threading.Thread.Sleep(1000);
            }
            objUSBNode.CloseComms();
            m_objDeviceToProgram.DeviceReprogrammed = true;
            UpdateProgress(0);
        }

        /// <summary>
        /// This scheme erases, writes, verifies and resets through the PIC24FJ64GA104 bootloader
        /// helpers. Write progress is reported through WriteProgressUpdateHandler.
        /// </summary>
        private void ReprogramDeviceUsingPIC24FScheme()
        {
            // The Intel HEX file is read, turned into data records and grouped into rows by
            // PIC24FJ64GA104.CreateRowData before anything is sent.
            RecordCollection objRawRecords;
            USBNode objUSBNode;
            DataRecordCollection objSortedRecords;
            byte[] bytData = new byte[40];

            objRawRecords = RecordCollection.ReadIntelHexFile(Server.FirmwareFileName(FirmwarePathInUse(), ref m_objDeviceToProgram));
            objSortedRecords = PIC24FJ64GA104.CreateRowData(DataRecordCollection.Create(ref objRawRecords));
            UpdateProgress(ProgressAfterLoadingFile);


            objUSBNode = m_objDeviceToProgram.ParentUSBNode();
            // Same power-cycle test as the DSP scheme, but with no extra delay for "70" nodes.
            if (!m_objDeviceToProgram.SoftwareResetable | m_objDeviceToProgram.AddedManually)
            {
                _targetDeviceNeedsToBePowerCycled = true;
                WaitForPowerCycle(objUSBNode.SerialNumber, 0);
                System.Threading.Thread.Sleep(250);
            }

            objUSBNode.OpenComms(Server.FlowControlTypeNeeded(m_objDeviceToProgram.ParentUSBNode(), true), FTD2XX.FTDI.Parity.None);
            // The reset packet goes to the device's own MessageDestinationID, then 1 s is allowed
            // for the bootloader to come up before the erase.
            if (!m_objDeviceToProgram.AddedManually & m_objDeviceToProgram.SoftwareResetable)
            {
                Array.Clear(bytData, 0, bytData.Length);
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;

                LegacyUSBPacket objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = m_objDeviceToProgram.MessageDestinationID;
                objUSBNode.SendLegacyPacket(objPacket);

                System.Threading.Thread.Sleep(1000); 
            }

            // Erase, write, verify and reset run in this fixed order; a failure in any step throws
            // out to bwStartReprogramming_DoWork, which closes the ports.
            PIC24FJ64GA104.EraseProgramMemory(objUSBNode);
            PIC24FJ64GA104.WriteProgramMemory(objUSBNode, objSortedRecords, WriteProgressUpdateHandler);

            PIC24FJ64GA104.VerifyOK(objUSBNode);
            PIC24FJ64GA104.Reset(objUSBNode);
            System.Threading.Thread.Sleep(250);
            // Purged after the reset so that bytes left from the bootloader session are dropped
            // before the port closes.
            objUSBNode.Purge();
            objUSBNode.CloseComms();

            m_objDeviceToProgram.DeviceReprogrammed = true;
            UpdateProgress(0);
        }


        /// <summary>
        /// Uses the STM32 system-memory bootloader. The device is reset in one of three ways: by a
        /// power cycle, by toggling the FTDI CBUS pins when CBUSResetCapable, or by a packet.
        /// Devices behind a rack need a rack packet that names their bay. ParentDevice must be set,
        /// since its type is read without a null test.
        /// </summary>
        private void ReprogramDeviceUsingSTM32Scheme()
        {
            RecordCollection objRawRecords;
            USBNode objUSBNode;
            DataRecordCollection objSortedRecords;
            byte[] bytData = new byte[40];
            LegacyUSBPacket objPacket;

            byte options = 0;

            objRawRecords = RecordCollection.ReadIntelHexFile(Server.FirmwareFileName(FirmwarePathInUse(), ref m_objDeviceToProgram));
            objSortedRecords = DataRecordCollection.Create(ref objRawRecords);
            UpdateProgress(ProgressAfterLoadingFile);


            objUSBNode = m_objDeviceToProgram.ParentUSBNode();

            // send lty reset rack/bays

          

            if ((!m_objDeviceToProgram.SoftwareResetable | m_objDeviceToProgram.AddedManually) & !m_objDeviceToProgram.CBUSResetCapable)
            {
                // CBUS-capable devices never get the power-cycle prompt, even when not
                // software-resettable or added manually, because the CBUS toggle below resets
                // them.
                _targetDeviceNeedsToBePowerCycled = true;
                WaitForPowerCycle(objUSBNode.SerialNumber, 0);
                System.Threading.Thread.Sleep(250);
            }

            // A device whose parent is the USB node itself is opened with XON/XOFF and even
            // parity; a device behind a rack is opened with RTS/CTS and no parity.
            if (m_objDeviceToProgram.ParentDevice.GetType() == typeof(USBNode))
            {
                objUSBNode.OpenComms(Server.FlowControl.XonXoffFlowControl, FTD2XX.FTDI.Parity.Even);
            }
            else
            {
                objUSBNode.OpenComms(Server.FlowControl.RTSCTSFlowControl, FTD2XX.FTDI.Parity.None);
            }

            // Rack bays get the rack packet with the bay in byte 8; only RackBay1 to RackBay3 are
            // mapped, so other IDs leave byte 8 at zero.
            if (m_objDeviceToProgram.ParentDevice.GetType() != typeof(USBNode))
            {
                //setup Dev params
                Array.Clear(bytData, 0, bytData.Length);
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;


                if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay1)
                {
                    bytData[8] = 1;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay2)
                {
                    bytData[8] = 2;
                } 
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay3)
                {
                    bytData[8] = 3;
                }


                objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = Server.SRCDEST_RACK;
                objUSBNode.SendLegacyPacket(objPacket);
                // Makes sure that the child program has jumped into Boot loader



                System.Threading.Thread.Sleep(2000);

                // Only bay 1 has its port reopened with XON/XOFF and even parity after the 2 s
                // wait; other bays keep the RTS/CTS settings opened above.
                if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay1)
                {
                    objUSBNode.CloseComms();
                    objUSBNode.OpenComms(Server.FlowControl.XonXoffFlowControl, FTD2XX.FTDI.Parity.Even);
                }


                // Drops any reply from the rack packet so the bootloader handshake begins with
                // empty buffers.
                objUSBNode.ClearAllBuffersAndMessageQueue();
            }


            // Only a directly attached, software-resettable device that was not added manually and
            // has no CBUS reset gets this packet, addressed to the USB unit. The other cases were
            // handled by a power cycle above or by the CBUS toggle below.
            if (!m_objDeviceToProgram.AddedManually & m_objDeviceToProgram.SoftwareResetable & !m_objDeviceToProgram.CBUSResetCapable & m_objDeviceToProgram.ParentDevice.GetType() == typeof(USBNode))
            {

                Array.Clear(bytData, 0, bytData.Length);
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;

                objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = Server.SRCDEST_USBUNIT;
                objUSBNode.SendLegacyPacket(objPacket);

                System.Threading.Thread.Sleep(1000);
 
            }


            if (m_objDeviceToProgram.CBUSResetCapable)
            {
                // The CBUS bit-bang output is set to one value, held for 1.5 s, then set to the
                // other and allowed 150 ms to settle; the purge then drops anything received while
                // the pins changed.
                objUSBNode.SetBitMode(0x10, FTD2XX.FTDI.BitModes.CBUSBitBang);
                System.Threading.Thread.Sleep(1500);
                objUSBNode.SetBitMode(0x11, FTD2XX.FTDI.BitModes.CBUSBitBang);
                System.Threading.Thread.Sleep(150);
                objUSBNode.Purge();

            }



            // The bootloader calls run in this order: enter boot mode, Get, erase, write, Go. Get
            // fills options and the supported command list.
            STM32.Device.EnterSystemMemoryBootMode(objUSBNode);
            STM32.Bootloader.Commands[] cmds;
            STM32.Device.Get(objUSBNode, out options, out cmds);
            // Extended erase is given five page numbers, 0 to 4; only those pages are erased
            // before writing.
            STM32.Device.ExtendedEraseMemory(objUSBNode, new ushort[] { 0, 1, 2, 3, 4 });
            // The write reports through WriteProgressUpdateHandler, so progress runs up to 95 here
            // and is then set back to 0 at the end.
            STM32.Device.WriteToMemory(objUSBNode, objSortedRecords, WriteProgressUpdateHandler);
            STM32.Device.Go(objUSBNode);
            objUSBNode.Purge();
            objUSBNode.CloseComms();

            m_objDeviceToProgram.DeviceReprogrammed = true;
            UpdateProgress(0);
        }

        /// <summary>
        /// The setter always raises "CustomFirmwarePath", even when the value is unchanged; the
        /// path is used only while UseCustomFirmwareLocation is true.
        /// </summary>
        public string CustomFirmwarePath
        {
            get { return _customFirmwarePath; }
            set
            {
                _customFirmwarePath = value;
                OnCustomFirmwarePathChanged();
            }
        }

        /// <summary>
        /// The FPGA routine calls this wrapper, which forwards to ReprogramDeviceUsingFPGAScheme
        /// unchanged.
        /// </summary>
        private void ReprogramDeviceUsingSTM32FPGAScheme()
        {
            ReprogramDeviceUsingFPGAScheme();
        }

        /// <summary>
        /// Sends a raw MCS image one byte at a time. The port and rack handling matches the STM32
        /// scheme, except that the rack packet also carries the two extra bytes set below, and no
        /// power cycle is ever requested.
        /// </summary>
        private void ReprogramDeviceUsingFPGAScheme()
        {
            USBNode objUSBNode;
            byte[] bytData = new byte[40];
            LegacyUSBPacket objPacket;

            // The image comes from Server.FPGAFileName, not FirmwareFileName, and is read whole
            // into memory as raw bytes.
            byte[] bytBytes = SilexMCS.RecordCollection.ReadRawSilexMCSFile(Server.FPGAFileName(FirmwarePathInUse(), ref m_objDeviceToProgram));
            UpdateProgress(ProgressAfterLoadingFile);


            objUSBNode = m_objDeviceToProgram.ParentUSBNode();

            // send lty reset rack/bays
            if (m_objDeviceToProgram.ParentDevice.GetType() == typeof(USBNode))
            {
                // Same port choice as the STM32 scheme: XON/XOFF with even parity when the parent
                // is the USB node, RTS/CTS with no parity otherwise.
                objUSBNode.OpenComms(Server.FlowControl.XonXoffFlowControl, FTD2XX.FTDI.Parity.Even);
            }
            else
            {
                objUSBNode.OpenComms(Server.FlowControl.RTSCTSFlowControl, FTD2XX.FTDI.Parity.None);
            }

            if (m_objDeviceToProgram.ParentDevice.GetType() != typeof(USBNode))
            {
                //setup Dev params
                Array.Clear(bytData, 0, bytData.Length);
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;

                if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay1)
                {
                    bytData[8] = 1;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay2)
                {
                    bytData[8] = 2;
                }
                else if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay3)
                {
                    bytData[8] = 3;
                }

                // start FPGA Programming Mode
                bytData[12] = 160;// 0xa0;
                // Bytes 12 and 13 are the only difference from the STM32 scheme's rack packet.
                bytData[13] = 15; // 0x0f;

                objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = Server.SRCDEST_RACK;
                // Sent to the rack address; the 2 s that follows, the bay 1 reopen and the buffer
                // clear match the STM32 scheme.
                objUSBNode.SendLegacyPacket(objPacket);
                // Makes sure that the child program has jumped into Boot loader

                System.Threading.Thread.Sleep(2000);

                if (m_objDeviceToProgram.MessageDestinationID == (byte)Server.DeviceID.RackBay1)
                {
                    objUSBNode.CloseComms();
                    objUSBNode.OpenComms(Server.FlowControl.XonXoffFlowControl, FTD2XX.FTDI.Parity.Even);
                }

                objUSBNode.ClearAllBuffersAndMessageQueue();
            }



            // send start  bytes to FPGA
            byte[] bytData2 = new byte[2] { 0x63, 0x0a }; // start
            // The reply to this two-byte sequence is read into a 27-byte buffer and then not
            // examined, so its content does not affect what happens next.
            objUSBNode.SendRawBytes(ref bytData2);

            // read back version
            byte[] bytDataBack = new byte[27];
            int lngBytesRead = 0;
            // lngBytesRead receives the count actually read, which may be fewer than 27.
            objUSBNode.Read(ref bytDataBack, 27, ref lngBytesRead);

            byte[] bytData3 = new byte[2] { 0x70, 0x0a }; // end
            objUSBNode.SendRawBytes(ref bytData3);

            byte[] bytDataTemp;
            int lngBytesReadTemp;

            // now send program
            for (int n = 0; n <= bytBytes.Length - 1; n++)
            {
                // After each byte, the loop reads away every byte waiting in the receive queue,
                // one at a time, so echoes never build up in the driver buffer.
                objUSBNode.SendRawByte(bytBytes[n]);
                bytDataTemp = new byte[1];
                lngBytesReadTemp = 0;
                for (int i = objUSBNode.BytesInRXQueue(); i >= 1; i--)
                {
                    objUSBNode.Read(ref bytDataTemp, 1, ref lngBytesReadTemp);
                }

                // Progress is updated once every 64 bytes, with a 1 ms pause. Example: n = 128 of
                // 1000 gives 12. The else-if reports 100 for the last index only when that index
                // is not a multiple of 64; for a 129-byte image the last index, 128, takes the
                // first branch and reports 99.
                if (n % 64 == 0)
                {
                    System.Threading.Thread.Sleep(1);
                    UpdateProgress((int)(100 * n / (double)bytBytes.Length)); // slow it down a bit

                }
                else if (n == bytBytes.Length - 1)
                {
                    UpdateProgress(100); // done
                }
            }

            byte[] bytData4 = new byte[2] { 0x63, 0x0a }; // end writing
            // The closing two-byte sequence is sent before the purge, so any reply to it is
            // discarded.
            objUSBNode.SendRawBytes(ref bytData4);

            objUSBNode.Purge();
            objUSBNode.CloseComms();

            m_objDeviceToProgram.DeviceReprogrammed = true;
            UpdateProgress(0);
        }

        /// <summary>
        /// Same flow as the PIC24F scheme, using DSPIC33FJ32MC304 helpers, except that the reset
        /// packet goes to the USB unit address instead of the device's own ID.
        /// </summary>
        private void ReprogramDeviceUsingPIC33FScheme()
        {
            RecordCollection objRawRecords;
            USBNode objUSBNode;
            DataRecordCollection objSortedRecords;
            byte[] bytData = new byte[40];

            objRawRecords = RecordCollection.ReadIntelHexFile(Server.FirmwareFileName(FirmwarePathInUse(), ref m_objDeviceToProgram));
            // CreateRowData groups the parsed records into rows for this chip before the erase.
            objSortedRecords = DSPIC33FJ32MC304.CreateRowData(DataRecordCollection.Create(ref objRawRecords));
            UpdateProgress(ProgressAfterLoadingFile);

            objUSBNode = m_objDeviceToProgram.ParentUSBNode();
            if (!m_objDeviceToProgram.SoftwareResetable | m_objDeviceToProgram.AddedManually)
            {
                _targetDeviceNeedsToBePowerCycled = true;
                WaitForPowerCycle(objUSBNode.SerialNumber, 0);
                System.Threading.Thread.Sleep(250);
            }

            objUSBNode.OpenComms(Server.FlowControlTypeNeeded(m_objDeviceToProgram.ParentUSBNode(), true), FTD2XX.FTDI.Parity.None);
            // Only a software-resettable device not added manually gets the packet; the others
            // were power-cycled above and go straight to the erase.
            if (!m_objDeviceToProgram.AddedManually & m_objDeviceToProgram.SoftwareResetable)
            {
                Array.Clear(bytData, 0, bytData.Length);
                bytData[0] = 144;
                bytData[1] = 1;
                bytData[4] = 197;
                bytData[5] = 7;

                LegacyUSBPacket objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = Server.SRCDEST_USBUNIT;
                objUSBNode.SendLegacyPacket(objPacket);

                System.Threading.Thread.Sleep(1000);
            }
            

            // Erase, write, verify and reset run in this order, and then the port is purged and
            // closed after 250 ms.
            DSPIC33FJ32MC304.EraseProgramMemory(objUSBNode);
            DSPIC33FJ32MC304.WriteProgramMemory(objUSBNode, objSortedRecords, WriteProgressUpdateHandler);

            DSPIC33FJ32MC304.VerifyOK(objUSBNode);
            DSPIC33FJ32MC304.Reset(objUSBNode);
            System.Threading.Thread.Sleep(250);
            objUSBNode.Purge();
            objUSBNode.CloseComms();

            m_objDeviceToProgram.DeviceReprogrammed = true;
            UpdateProgress(0);
        }

        /// <summary>
        /// Shared by the PIC24F, PIC33F and STM32 schemes as their write callback.
        /// </summary>
        private void WriteProgressUpdateHandler(int written, int totalToWrite)
        {
            // Scales to at most 95, leaving headroom for the steps after writing. Example: 512 of
            // 1024 written gives 95*512/1024 = 47 (truncated from 47.5). A totalToWrite of zero
            // would make the double division produce a non-finite value before the int cast.
            int progress = (int)(ProgressAfterWritingProgram * written / (double)totalToWrite);
            UpdateProgress(progress);
        }

        /// <summary>
        /// Legacy PIC scheme that does a read-modify-write for each HEX record through memory
        /// request and set messages, all addressed with source and destination 0x00. Only
        /// non-resettable devices are power-cycled; AddedManually is not checked here.
        /// </summary>
        private void ReprogramDeviceUsingPICScheme()
        {
            USBNode objUSBNode;


            LegacyUSBPacket objPacket;
            byte[] bytData = new byte[40];

            RecordCollection objRawRecords = RecordCollection.ReadIntelHexFile(Server.FirmwareFileName(FirmwarePathInUse(), ref m_objDeviceToProgram));
            UpdateProgress(ProgressAfterLoadingFile);

            objUSBNode = m_objDeviceToProgram.ParentUSBNode();
            if (!m_objDeviceToProgram.SoftwareResetable)
            {
                // user has to manually reset
                _targetDeviceNeedsToBePowerCycled = true;
                WaitForPowerCycle(objUSBNode.SerialNumber, 0);
                System.Threading.Thread.Sleep(250);
            }





            System.Threading.Thread.Sleep(500);
            objUSBNode.OpenComms(Server.FlowControlTypeNeeded(m_objDeviceToProgram.ParentUSBNode(), true), FTD2XX.FTDI.Parity.None);

            // A resettable device gets a one-byte DevelopmentParametersSet to the USB unit; the
            // array is fresh, so every other byte is zero.
            if (m_objDeviceToProgram.SoftwareResetable)
            {
                bytData[0] = 0xA5;
                objPacket = new LegacyUSBPacket(new DevelopmentParametersSet(bytData));
                objPacket.SourceAddress = Server.SRCDEST_HOST;
                objPacket.DestinationAddress = Server.SRCDEST_USBUNIT;
                objUSBNode.SendLegacyPacket(objPacket);
            }




            // After 1 s the device is switched into download mode, and the one reply read
            // afterwards is not inspected.
            System.Threading.Thread.Sleep(1000);
            // wait till device restarts
            objPacket = new LegacyUSBPacket(new FirmwareDownloadModeSet());
            // Every packet in this loop uses address 0x00 for both source and destination, unlike
            // the other schemes.
            objPacket.SourceAddress = 0x00;
            objPacket.DestinationAddress = 0x00;
            objUSBNode.SendLegacyPacket(objPacket);
            // wait
            System.Threading.Thread.Sleep(100);
            // read response

            objUSBNode.GetLegacyPacket(out objPacket);
            // do each line
            foreach (Record objRecord in objRawRecords)
            {
                // Records at address 0 or at 0x3D00 and above are skipped, but they still count
                // toward progress. The non-short-circuit & evaluates both comparisons.
                if (objRecord.Address != 0x00 & objRecord.Address < 0x3D00)
                {
                    // get rows contents
                    objPacket = new LegacyUSBPacket(new MemoryAddressContentsRequest((uint)objRecord.Address));
                    objPacket.SourceAddress = 0x00;
                    objPacket.DestinationAddress = 0x00;
                    objUSBNode.SendLegacyPacket(objPacket);
                    System.Threading.Thread.Sleep(20);

                    // read response
                    if (objRawRecords.IndexOf(objRecord) == 0) // this is a bug in the PIC code
                    {
                        // The first record in the collection gets 2 s more before its reply is
                        // read, on top of the 20 ms every record gets.
                        System.Threading.Thread.Sleep(2000);
                    }
                    // The reply is cast to MemoryAddressContentsAdvertisement without a type test,
                    // so any other message makes the cast throw and fails the run.
                    objUSBNode.GetLegacyPacket(out objPacket);
                    MemoryAddressContentsAdvertisement objAdvertisement = (MemoryAddressContentsAdvertisement)objPacket.Message;
                    // A 16-byte row buffer: the current contents are copied in first, then the
                    // record's data overwrites the bytes from offset 0, so bytes beyond the
                    // record's length keep their existing values.
                    byte[] bytBytes = new byte[16]; // only 8 on a PIC 16
                    objAdvertisement.MemoryContents.CopyTo(bytBytes, 0);
                    // Record data must fit in 16 bytes; Array.CopyTo throws if the source is
                    // longer than the space left in the destination.
                    objRecord.Data.CopyTo(bytBytes, 0);

                    objPacket = new LegacyUSBPacket(new MemoryAddressContentsSet((uint)objRecord.Address, bytBytes));
                    objPacket.SourceAddress = 0x00;
                    objPacket.DestinationAddress = 0x00;
                    // The return value of Bytes() is not used; the packet is sent just after.
                    objPacket.Bytes();
                    objUSBNode.SendLegacyPacket(objPacket);

                    // read response
                    objUSBNode.GetLegacyPacket(out objPacket);
                }

                // Scaled to 90 by the record's index. Example: index 30 of 120 gives 22.
                int progress = (int)(90 * objRawRecords.IndexOf(objRecord) / (double)objRawRecords.Count);
                UpdateProgress(progress);

            }

            // Whether or not the FlashProgrammingDisable is sent, progress reaches 100 before the
            // port closes; the disable path shows 95 first and waits 500 ms.
            if (Server.ExitReprogrammingMessageNeeded(ref m_objDeviceToProgram))
            {
                UpdateProgress(ProgressAfterWritingProgram);
                //reset to normal operation
                objPacket = new LegacyUSBPacket(new FlashProgrammingDisable());
                objPacket.SourceAddress = 0x00;
                objPacket.DestinationAddress = 0x00;
                objUSBNode.SendLegacyPacket(objPacket);

                System.Threading.Thread.Sleep(500);
                UpdateProgress(ProgressAfterDeviceHasStarted);
            }
            else
            {
                UpdateProgress(ProgressAfterDeviceHasStarted);
            }
            objUSBNode.Purge();
            objUSBNode.CloseComms();
            m_objDeviceToProgram.DeviceReprogrammed = true;
            UpdateProgress(0);
        }




        /// <summary>
        /// Raised on the worker thread after the device is marked reprogrammed and Busy has
        /// dropped.
        /// </summary>
        internal void OnProgrammingComplete(EventArgs e)
        {
            ProgrammingCompleteHandler evnt = ProgrammingComplete;
            if (evnt != null)
            {
                evnt(this, e);
            }
        }

        /// <summary>
        /// Raised with the scheme's exception before it is rethrown, so subscribers learn of the
        /// failure even if no one handles the worker's completion.
        /// </summary>
        internal void OnProgrammingError(System.Threading.ThreadExceptionEventArgs e)
        {
            ProgrammingErrorHandler evnt = ProgrammingError;
            if (evnt != null)
            {
                evnt(this, e);
            }
        }

        /// <summary>
        /// Raises the change for UseCustomFirmwareLocation, whose own setter does not.
        /// </summary>
        internal void OnUseCustomFirmwareLocationChanged()
        {
            OnPropertyChanged("UseCustomFirmwareLocation");
        }

        internal void OnCustomFirmwarePathChanged()
        {
            OnPropertyChanged("CustomFirmwarePath");
        }

        /// <summary>
        /// Copies the delegate into a local first, so a subscriber removed on another thread
        /// between the test and the call cannot cause a null call.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {

            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Used by the schemes and discovery instead of the Progress setter; the effect is the
        /// same.
        /// </summary>
        internal void UpdateProgress(int progress)
        {
            _progress = progress;
            OnPropertyChanged("Progress");

        }





        /// <summary>
        /// Blocks the calling thread, polling the FTDI driver every 250 ms, first until the node's
        /// serial disappears and then until it returns. There is no time limit in these loops: they
        /// wait as long as the user takes. The timeout parameter is not read.
        /// </summary>
        internal void WaitForPowerCycle(string nodeSerialNumber, int timeout)
        {

            TargetDeviceNeedsToBePoweredOff = true;

            // wait to be unplugged
            while (FTD2XX.FTDI.Port.DeviceAvailable(nodeSerialNumber))
            {
                System.Threading.Thread.Sleep(250);
            }
            // Both flags change here; for a short moment both are true, so a UI may see the "on"
            // prompt before the "off" prompt clears.
            TargetDeviceNeedsToBePoweredOff = false;
            TargetDeviceNeedsToBePoweredOn = true;

            //wait to be replugged
            while (!FTD2XX.FTDI.Port.DeviceAvailable(nodeSerialNumber))
            {
                System.Threading.Thread.Sleep(250);
            }

            TargetDeviceNeedsToBePoweredOn = false;
        }


        /// <summary>
        /// Makes the node collection match the FTDI driver's current list: nodes whose serials are
        /// gone are removed, new serials with an accepted ID are added, and existing accepted nodes
        /// get their description refreshed.
        /// </summary>
        internal void DiscoverUSBNodes()
        {
            DeviceInformationCollection objDevices;
            USBNode objNode;


            USBNodeCollection objNodesToBeRemoved = new USBNodeCollection();

            //get ftdi devices
            try
            {
                // A driver failure is wrapped with a message and the original as the inner
                // exception, so discovery stops before the collection is changed.
                objDevices = FTD2XX.FTDI.Port.AllDeviceInformation();
            }
            catch (Exception ex)
            {              
                throw new Exception("Failed to discover USB Nodes.", ex);
            }

            // Removals are collected into a separate collection first, so the collection being
            // enumerated is not changed inside its own loop.
            foreach (USBNode node in m_objUSBNodes)
            {
                if (objDevices.Find((d) => d.SerialNumber == node.SerialNumber) == null)
                {
                    //node no longer exists
                    objNodesToBeRemoved.Add(node);
                }
            }
            foreach (USBNode node in objNodesToBeRemoved)
            {
                m_objUSBNodes.Remove(node);
            }

            foreach (DeviceInformation foundDeviceInformation in objDevices)
            {
                // Matching is by serial number only, so a node that was removed and plugged back
                // in keeps its existing object and devices.
                objNode = m_objUSBNodes.Find((CurrentDevice) => CurrentDevice.SerialNumber == foundDeviceInformation.SerialNumber);

                // A device is accepted if its ID equals APTUSBDeviceID or its upper 16 bits equal
                // 0x26c1. Any other device is ignored.
                if (objNode == null && (foundDeviceInformation.ID == Server.APTUSBDeviceID || (Server.USBVendorIDMask & foundDeviceInformation.ID) == 0x26c10000))
                {
                    objNode = new USBNode();
                    objNode.SerialNumber = foundDeviceInformation.SerialNumber;
                    objNode.Description = foundDeviceInformation.Description;
                    m_objUSBNodes.AddNode(objNode);
                }
                else if (foundDeviceInformation.ID == Server.APTUSBDeviceID || (Server.USBVendorIDMask & foundDeviceInformation.ID) == 0x26c10000)
                {
                    // Reached only for a node that already exists and has an accepted ID; a found
                    // device with an unaccepted ID falls through both branches and is ignored.
                    objNode.Description = foundDeviceInformation.Description;
                }
            }
        }





        /// <summary>
        /// Clears the field directly, bypassing the DeviceToProgram setter, so
        /// CanProgramTargetDevice and TargetDeviceHasBeenReprogrammed are not updated and no
        /// notification is raised.
        /// </summary>
        internal void ClearHardwareDeviceToProgram()
        {
            m_objDeviceToProgram = null;
        }

        /// <summary>
        /// Clears every node's per-node DeviceSearchInProgress flag; it starts no search itself.
        /// </summary>
        internal void StartDeviceSearch()
        {
            for (int i = 0; i < this.USBNodes.Count; i++)
            {
                m_objUSBNodes[i].DeviceSearchInProgress = false;
            }
        }

        /// <summary>
        /// Lets each node drop its own manually added children, so the devices found next reflect
        /// only what answers on the bus.
        /// </summary>
        private void RemoveManuallyAddedDevices()
        {
            foreach (var item in m_objUSBNodes)
            {
                ((USBNode)item).RemoveManuallyAddedChildDevices();
            }
        }

        /// <summary>
        /// Nodes are queried one after another on the calling thread; an exception from any node
        /// stops the loop, leaving later nodes unqueried.
        /// </summary>
        internal void SendAndProcessDiscoveryMessages()
        {
            for (int i = 0; i <= USBNodes.Count - 1; i++)
            {
                SendAndProcessDiscoveryMessage(USBNodes[i]);
                // Progress is the share of nodes done. Example: with 4 nodes it reports 25, 50, 75
                // and 100.
                UpdateProgress((int)(100 * (i + 1) / (double)USBNodes.Count));
            }
        }


        bool _canProgramTargetDevice = false;

        /// <summary>
        /// Changed only through SetCanStartProgrammingTargetDeviceFlag, which the DeviceToProgram
        /// setter calls.
        /// </summary>
        public bool CanProgramTargetDevice
        {
            get { return _canProgramTargetDevice; }
        }

        /// <summary>
        /// True only when a device is selected and its Programmable flag is set; the change is
        /// raised only when the value actually differs.
        /// </summary>
        private void SetCanStartProgrammingTargetDeviceFlag()
        {

            bool newValue;
            if (m_objDeviceToProgram == null)
            {
                newValue = false;
            }
            else
            {
                if (m_objDeviceToProgram.Programmable)
                {
                    newValue = true;
                }
                else
                {
                    newValue = false;
                }
            }
            if (_canProgramTargetDevice != newValue)
            {
                _canProgramTargetDevice = newValue;
                OnPropertyChanged("CanProgramTargetDevice");
            }
        }

        /// <summary>
        /// Assigns through the m_objUSBNodes property so the SentRawBytes subscription is made
        /// along with the collection.
        /// </summary>
        private void Class_Initialize_Renamed()
        {
            m_objUSBNodes = new USBNodeCollection();
            m_strUniqueKeys = new List<Object>();
        }




        /// <summary>
        /// Delegate shapes for progress callbacks; WriteProgress matches
        /// WriteProgressUpdateHandler.
        /// </summary>
        internal delegate void ProgressUpdateHandler(int progress);

        internal delegate void WriteProgress(int written, int totalToWrite);

        #endregion

        #endregion
        #region Friend

        #region Variables

        #endregion
        #region Properties
        #endregion
        #region Subroutines
        #endregion
        #endregion

        #region Private

        /// <summary>
        /// Both 500 ms timers work as one-shot indicators: each Elapsed handler disables its own
        /// timer and clears its flag, so a flag stays true until 500 ms after the last traffic.
        /// </summary>
        System.Timers.Timer _TXTimer = new System.Timers.Timer(500);
        System.Timers.Timer _RXTimer = new System.Timers.Timer(500);

        /// <summary>
        /// Forwarded from the node collection; it restarts the receive indicator timer.
        /// </summary>
        private void m_objUSBNodes_ReceivedBytes(object sender, USBNodeCollection.NodeIdentifyingEventArgs e)
        {
            SetBytesReceived();
        }


        /// <summary>
        /// Runs on a timer thread, so the BytesReceived change is raised there.
        /// </summary>
        private void _RXTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _RXTimer.Enabled = false;
            BytesReceived = false;
        }

        /// <summary>
        /// Runs on a timer thread, so the BytesSent change is raised there.
        /// </summary>
        private void _TXTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _TXTimer.Enabled = false;
            BytesSent = false;
        }

        /// <summary>
        /// Disabling and then enabling a System.Timers.Timer restarts its interval, so a steady
        /// stream of sends keeps BytesSent true without it flickering.
        /// </summary>
        internal void SetBytesSent()
        {
            if (_TXTimer.Enabled)
                _TXTimer.Enabled = false;
            _TXTimer.Enabled = true;
            BytesSent = true;
        }

        internal void SetBytesReceived()
        {
            if (_RXTimer.Enabled)
                _RXTimer.Enabled = false;
            _RXTimer.Enabled = true;
            BytesReceived = true;
        }


        bool _bytesSent = false;
        /// <summary>
        /// The setter skips both the store and the notification when the value is unchanged, so the
        /// per-byte calls to SetBytesSent raise at most one change.
        /// </summary>
        public bool BytesSent
        {
            get
            {
                return _bytesSent;
            }
            internal set
            {
                if (_bytesSent == value)
                {
                    return;
                }
                _bytesSent = value;
                NotifyPropertyChanged("BytesSent");
            }
        }

        bool _bytesReceived = false;
        public bool BytesReceived
        {
            get
            {
                return _bytesReceived;
            }
            internal set
            {
                if (_bytesReceived == value)
                {
                    return;
                }
                _bytesReceived = value;
                NotifyPropertyChanged("BytesReceived");
            }
        }


        private void m_objUSBNodes_SentBytes(object sender, USBNodeCollection.NodeIdentifyingEventArgs e)
        {
            SetBytesSent();
        }

        /// <summary>
        /// Returns the device's Programmable flag, or false for a null reference; ref is not used
        /// to change the caller's variable.
        /// </summary>
        internal bool DevProgrammable(ref Device objDevice)
        {
            bool functionReturnValue = false;
            if (objDevice != null & objDevice != null)
            {
                functionReturnValue = objDevice.Programmable;
            }
            else if (objDevice != null & objDevice != null)
            {
                functionReturnValue = objDevice.Programmable;
            }
            else
            {
                functionReturnValue = false;
            }
            return functionReturnValue;
        }

        const string m_cnstUSBNodePrefix = "USB:";


        List<Object> m_strUniqueKeys;

        /// <summary>
        /// Looks for an FTDI device whose description equals the target's ShortDescription and
        /// whose serial equals the target's serial. int.Parse throws FormatException for a
        /// non-numeric serial. Because the parsed number is compared through ToString, a serial
        /// "0123" would be compared as "123".
        /// </summary>
        internal bool DeviceToProgramOn()
        {
            int lngHandle = 0;
            string strhardwareToProgramDescription = null;
            short intCounter = 0;
            string strSerialNumber = String.Empty;
            string strDescription = String.Empty;
            int lngNumberOfDevices = 0;



            try
            {
                lngNumberOfDevices = FTD2XX.FTDI.Port.NumberOfDevices();
            }
            catch (Exception ex)
            {              
                throw new Exception("Failed to discover if device to be programmed is switched on.", ex);
            }

            strhardwareToProgramDescription = DeviceToProgram.ShortDescription;
            lngHandle = int.Parse(DeviceToProgram.SerialNumber);

            // The counter runs from 1, while the driver uses zero-based indexes, hence the "- 1"
            // in both calls.
            for (intCounter = 1; intCounter <= lngNumberOfDevices; intCounter++)
            {
                strSerialNumber = FTD2XX.FTDI.Port.DeviceSerialNumber(intCounter - 1);
                FTD2XX.FTDI.Port.DeviceDescription(intCounter - 1, out strDescription);
                if (strhardwareToProgramDescription == strDescription)
                {
                    if (strSerialNumber == lngHandle.ToString())
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Marks every root device, and its children, as powered when any FTDI device's serial, cut
        /// to its first 8 characters, equals the node's serial. With no FTDI devices the inner loop
        /// does not run, so every device is left off.
        /// </summary>
        internal void DiscoverPowerOnState()
        {
            short i = 0;
            string strDescriptionNames = ("").PadRight(1024);
            string strName = ("").PadRight(1024);
            int lngNumberOfDevices = 0;
            string[] strDeviceSerialNumbers = new string[0];
            string[] strDeviceDescriptions = null;

            try
            {
                lngNumberOfDevices = FTD2XX.FTDI.Port.NumberOfDevices();
            }
            catch (Exception ex)
            {              
                throw new Exception("Failed to determine power on state of connected devices.", ex);
            }

            if (lngNumberOfDevices > 0)
            {
                strDeviceSerialNumbers = new string[lngNumberOfDevices];
                strDeviceDescriptions = new string[lngNumberOfDevices];
                for (i = 1; i <= lngNumberOfDevices; i++)
                {
                    // Serial and description come from one DeviceInformation call per index.
                    DeviceInformation objInfo = FTD2XX.FTDI.Port.DeviceInformation(i - 1);

                    strName = objInfo.Description;
                    strDescriptionNames = objInfo.SerialNumber;
                    // The serial and description are cut to at most 8 characters.
                    strDeviceSerialNumbers[i - 1] = strDescriptionNames.Substring(0, Math.Min(8, strDescriptionNames.Length));
                    strDeviceDescriptions[i - 1] = strName.Substring(0, Math.Min(8, strName.Length));
                }
            }

            // Every root device is first set to off and then switched on by any matching serial,
            // so a node that has gone leaves its devices off.
            foreach (USBNode objUSBNode in m_objUSBNodes)
            {
                foreach (Device objDevice in objUSBNode.RootDevices)
                {

                    objDevice.PowerIsOn = false;
                    objDevice.SetChildPowerIsOn(false);

                    for (i = 1; i <= lngNumberOfDevices; i++)
                    {
                        if ((lngNumberOfDevices > 0))
                        {
                            if ((strDeviceSerialNumbers[i - 1] == objUSBNode.SerialNumber.ToString()))
                            {
                                objDevice.PowerIsOn = true;
                                objDevice.SetChildPowerIsOn(true);
                            }
                        }
                        else
                        {
                            objDevice.PowerIsOn = false;
                            objDevice.SetChildPowerIsOn(false);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Opens each node with the flow control Server picks for discovery, passing false where
        /// the schemes pass true.
        /// </summary>
        internal void OpenAllUSBNodeComms()
        {
            int i = 0;
            for (i = 0; i < m_objUSBNodes.Count; i++)
            {
                OpenUSBNodeComms(m_objUSBNodes[i]);
            }
        }



        /// <summary>
        /// Discards buffered bytes on every node so that discovery replies are not read together
        /// with stale data.
        /// </summary>
        internal void PurgeAllUSBNodes()
        {
            int i = 0;
            for (i = 0; i < m_objUSBNodes.Count; i++)
            {
                m_objUSBNodes[i].Purge();
            }
        }


        /// <summary>
        /// Used after discovery and in both failure paths, so no port stays open after a job ends.
        /// </summary>
        internal void CloseAllUSBNodeComms()
        {
            int i = 0;
            for (i = 0; i < m_objUSBNodes.Count; i++)
            {
                CloseUSBNodeComms(m_objUSBNodes[i]);
            }
        }

        internal void OpenUSBNodeComms(USBNode uSBNode)
        {
            uSBNode.OpenComms(Server.FlowControlTypeNeeded(uSBNode, false), FTD2XX.FTDI.Parity.None);
        }

        internal void CloseUSBNodeComms(USBNode uSBNode)
        {
            uSBNode.CloseComms();
        }

        /// <summary>
        /// Opens the device's parent node with the programming flow control and marks the device
        /// and its children as open; CloseComms below reverses both steps.
        /// </summary>
        internal void OpenComms(ref Device objDeviceToOpenComms)
        {
            objDeviceToOpenComms.ParentUSBNode().OpenComms(Server.FlowControlTypeNeeded(objDeviceToOpenComms.ParentUSBNode(), true), FTD2XX.FTDI.Parity.None);
            objDeviceToOpenComms.CommunicationsOpen = true;
            objDeviceToOpenComms.SetChildCommunicationsOpen(true);
        }

        internal void CloseComms(Device objDeviceToOpenComms)
        {
            objDeviceToOpenComms.ParentUSBNode().CloseComms();
            objDeviceToOpenComms.CommunicationsOpen = false;
            objDeviceToOpenComms.SetChildCommunicationsOpen(false);
        }

        /// <summary>
        /// Picks a query plan from the node's serial prefix. Single-device nodes get one
        /// information request to the USB device address. A second group first gets
        /// FlashProgrammingDisable. Rack nodes are asked for their own information and then for
        /// each bay. A reply timeout skips the node instead of failing, while an unexpected message
        /// type throws. A prefix outside the three groups throws.
        /// </summary>
        internal void SendAndProcessDiscoveryMessage(USBNode objUSBNode)
        {
            DeviceInformationAdvertisement objDeviceAdvertisementMessage;
            bool blnDeviceOnline;
            Device objChildDevice;
            Device objParentDevice = null;
            Device objFoundDevice;

            LegacyUSBPacket objPacket;


            int lngBaySize = 0;
            // The prefix comes from the node's serial number and selects the case below.
            int lngPrefix = objUSBNode.SerialNumberPreFix;

            switch (lngPrefix)
            {

                case (int)Server.SerialNumberPrefix.KVSSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KSTSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KDCSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KBDSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KPZSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.MFFSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.PPCSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KLSSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KNASerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KDASerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KSGSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.ODCSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TLDSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TIMSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TBDSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KSCSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KPASerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TPZSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TNASerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TDCSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TLSSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KIMSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.KLDSerialNumberPrefix:
                    objPacket = new LegacyUSBPacket(new DeviceInformationRequest(), Server.SRCDEST_HOST, (byte)Server.DeviceID.USBDevice);
                    try
                    {
                        objUSBNode.SendLegacyPacket(objPacket);
                    }
                    catch (USBIOException ex)
                    {
                        throw new USBIOException(string.Format("Failed to determine devices connected to USB node with serial number {0}.", objUSBNode.SerialNumber), ex);
                    }
                    // 100 ms is allowed before reading the reply; only this group waits before its
                    // first read.
                    System.Threading.Thread.Sleep(100);
                    try
                    {
                        // A timeout breaks out of the switch, leaving the node with no device
                        // added or updated.
                        objUSBNode.GetLegacyPacket(out objPacket);
                    }
                    catch (System.TimeoutException)
                    {
                        break;
                    }
                    if (objPacket.Message.GetType() != typeof(DeviceInformationAdvertisement))
                    {
                        throw new CommunicationException(string.Format("Unexpected message from USB node with serial number {0}.", objUSBNode.SerialNumber));
                    }
                    objDeviceAdvertisementMessage = (DeviceInformationAdvertisement)(objPacket.Message);
                    // The node's serial replaces the one the device reports, so the root device is
                    // always found by node serial on later passes.
                    if ((objDeviceAdvertisementMessage.SerialNumber != objUSBNode.SerialNumber))
                    {
                        objDeviceAdvertisementMessage.SerialNumber = objUSBNode.SerialNumber;
                    }

                    // An existing root device is updated in place; a new one is created from the
                    // advertisement with its software state set against the active firmware
                    // folder.
                    objChildDevice = objUSBNode.RootDevices.Find((d) => d.SerialNumber == objDeviceAdvertisementMessage.SerialNumber);

                    if ((objChildDevice == null))
                    {
                        objParentDevice = Device.Create(objDeviceAdvertisementMessage);
                        objParentDevice.SetSoftwareVersionState(FirmwarePathInUse());
                        objUSBNode.RootDevices.Add(objParentDevice);
                    }
                    else
                    {
                        objChildDevice.LongDescription = objDeviceAdvertisementMessage.Description;
                        objChildDevice.ShortDescription = objDeviceAdvertisementMessage.ModelName;
                        objChildDevice.HardwareVersion = objDeviceAdvertisementMessage.HardwareVersion;
                        objChildDevice.SoftwareVersion = objDeviceAdvertisementMessage.SoftwareVersion.ToVersion();
                        objChildDevice.SetSoftwareVersionState(FirmwarePathInUse());
                    }
                    break;


                case (int)Server.SerialNumberPrefix.STEPPER_SERNUM_PREFIX:
                case (int)Server.SerialNumberPrefix.PIEZO_SERNUM_PREFIX:
                case (int)Server.SerialNumberPrefix.NANOTRAK_SERNUM_PREFIX:
                case (int)Server.SerialNumberPrefix.MINISTEPPER_SERNUM_PREFIX:
                case (int)Server.SerialNumberPrefix.STEPPER_SERNUM_PREFIX_1CHAN:
                case (int)Server.SerialNumberPrefix.PIEZO_SERNUM_PREFIX_1CHAN:
                case (int)Server.SerialNumberPrefix.MINISTEPPER_SERNUM_PREFIX_1CHAN:
                case (int)Server.SerialNumberPrefix.STEPPER_SERNUM_PREFIX_1CHAN_BSC101:
                case (int)Server.SerialNumberPrefix.PIEZO_SERNUM_PREFIX_1CHAN_BPC101:
                case (int)Server.SerialNumberPrefix.DCSERVO_SERNUM_PREFIX_1CHAN:
                case (int)Server.SerialNumberPrefix.LongTravelStageSerialPrefix:
                case (int)Server.SerialNumberPrefix.MLJSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.LabJack2SeriaPrefix:
                case (int)Server.SerialNumberPrefix.K10CR1SerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.OTSSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TSTSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TSGSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TSCSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TECSerialNumberPrefix:
                case (int)Server.SerialNumberPrefix.TQDSerialNumberPrefix:
                    // FlashProgrammingDisable goes first, so a device left in programming mode
                    // returns to normal before being asked what it is.
                    objPacket = new LegacyUSBPacket(new FlashProgrammingDisable(), Server.SRCDEST_HOST, (byte)Server.DeviceID.USBDevice);
                    try
                    {
                        objUSBNode.SendLegacyPacket(objPacket);
                    }
                    catch (USBIOException ex)
                    {
                        throw new USBIOException(string.Format("Failed to determine devices connected to USB node with serial number {0}.", objUSBNode.SerialNumber), ex);
                    }

                    // this is a bug in the TPZ piezo controller software, but can now happen on a TPZ using APT
                    if (objUSBNode.SerialNumberPreFix == (int)Server.SerialNumberPrefix.MINISTEPPER_SERNUM_PREFIX)
                    {
                        // Only MINISTEPPER nodes wait 1.9 s between the disable and the
                        // information request.
                        System.Threading.Thread.Sleep(1900);
                    }

                    objPacket = new LegacyUSBPacket(new DeviceInformationRequest(), Server.SRCDEST_HOST, (byte)Server.DeviceID.USBDevice);
                    try
                    {
                        objUSBNode.SendLegacyPacket(objPacket);
                    }
                    catch (USBIOException ex)
                    {
                        throw new USBIOException(string.Format("Failed to determine devices connected to USB node with serial number {0}.", objUSBNode.SerialNumber), ex);
                    }
                    try
                    {
                        objUSBNode.GetLegacyPacket(out objPacket);
                    }
                    catch (System.TimeoutException)
                    {
                        break;
                    }
                    if (objPacket.Message.GetType() != typeof(DeviceInformationAdvertisement))
                    {
                        throw new CommunicationException(string.Format("Unexpected message from USB node with serial number {0}.", objUSBNode.SerialNumber));
                    }
                    objDeviceAdvertisementMessage = (DeviceInformationAdvertisement)(objPacket.Message);

                    // Nodes whose serial starts with "48" keep the serial the device reports; all
                    // others take the node's serial.
                    if ((objDeviceAdvertisementMessage.SerialNumber != objUSBNode.SerialNumber & (!objUSBNode.SerialNumber.StartsWith("48"))))
                    {
                        objDeviceAdvertisementMessage.SerialNumber = objUSBNode.SerialNumber;
                    }

                    objChildDevice = objUSBNode.RootDevices.Find((d) => d.SerialNumber == objDeviceAdvertisementMessage.SerialNumber);
                    if ((objChildDevice == null))
                    {
                        objParentDevice = Device.Create(objDeviceAdvertisementMessage);
                        objParentDevice.SetSoftwareVersionState(FirmwarePathInUse());
                        // New devices in this group are addressed at the USB device ID, which the
                        // schemes later use as the destination.
                        objParentDevice.MessageDestinationID = (byte)Server.DeviceID.USBDevice;
                        objUSBNode.RootDevices.Add(objParentDevice);
                    }
                    else
                    {
                        // device exists
                        objChildDevice.LongDescription = objDeviceAdvertisementMessage.Description;
                        objChildDevice.ShortDescription = objDeviceAdvertisementMessage.ModelName;
                        objChildDevice.HardwareVersion = objDeviceAdvertisementMessage.HardwareVersion;
                        objChildDevice.SoftwareVersion = objDeviceAdvertisementMessage.SoftwareVersion.ToVersion();
                        objChildDevice.SetSoftwareVersionState(FirmwarePathInUse());
                    }
                    break;


                case (int)Server.SerialNumberPrefix.MOTOR_SERNUM_PREFIX_3CHAN:
                case (int)Server.SerialNumberPrefix.PIZEO_SERNUM_PREFIX_3CHAN:
                case (int)Server.SerialNumberPrefix.HYBRID_SERNUM_PREFIX_3CHAN:
                case (int)Server.SerialNumberPrefix.BRUSHLESS_SERNUM_PREFIX_3CHAN:
                case (int)Server.SerialNumberPrefix.MIDIRACK_SERNUM_PREFIX_USB:
                case (int)Server.SerialNumberPrefix.TDI_BRUSHLESS_SERNUM_PREFIX:
                case (int)Server.SerialNumberPrefix.PPC102MainMPU:
                    // Rack controllers are addressed at RackControllerHost; the advertisement's
                    // NumberOfChannels is then used as the number of bays to query.
                    objPacket = new LegacyUSBPacket(new DeviceInformationRequest(), Server.SRCDEST_HOST, (byte)Server.DeviceID.RackControllerHost);
                    try
                    {
                        objUSBNode.SendLegacyPacket(objPacket);
                    }
                    catch (USBIOException ex)
                    {
                        throw new USBIOException(string.Format("Failed to determine devices connected to USB node with serial number {0}.", objUSBNode.SerialNumber), ex);
                    }
                    try
                    {
                        objUSBNode.GetLegacyPacket(out objPacket);
                    }
                    catch (System.TimeoutException)
                    {
                        break;
                    }
                    if (objPacket.Message.GetType() != typeof(DeviceInformationAdvertisement))
                    {
                        throw new CommunicationException(string.Format("Unexpected message from USB node with serial number {0}.", objUSBNode.SerialNumber));
                    }

                    objDeviceAdvertisementMessage = (DeviceInformationAdvertisement)(objPacket.Message);
                    if ((objDeviceAdvertisementMessage.SerialNumber != objUSBNode.SerialNumber))
                    {
                        objDeviceAdvertisementMessage.SerialNumber = objUSBNode.SerialNumber;
                    }

                    objChildDevice = objUSBNode.RootDevices.Find((d) => d.SerialNumber == objDeviceAdvertisementMessage.SerialNumber);


                    if ((objChildDevice == null))
                    {
                        objParentDevice = Device.Create(objDeviceAdvertisementMessage);
                        objParentDevice.SetSoftwareVersionState(FirmwarePathInUse());
                        objParentDevice.MessageDestinationID = (byte)Server.DeviceID.RackControllerHost;
                        objUSBNode.RootDevices.Add(objParentDevice);
                        // objFoundDevice is the rack device, new or existing, and each bay's
                        // device is attached to its ChildDevices.
                        objFoundDevice = objParentDevice;
                    }
                    else
                    {
                        // device exists
                        objChildDevice.LongDescription = objDeviceAdvertisementMessage.Description;
                        objChildDevice.ShortDescription = objDeviceAdvertisementMessage.ModelName;
                        objChildDevice.HardwareVersion = objDeviceAdvertisementMessage.HardwareVersion;
                        objChildDevice.SoftwareVersion = objDeviceAdvertisementMessage.SoftwareVersion.ToVersion();
                        objChildDevice.SetSoftwareVersionState(FirmwarePathInUse());
                        objFoundDevice = objChildDevice;
                    }


                    // BAY
                    lngBaySize = objDeviceAdvertisementMessage.NumberOfChannels;
                    // Bays are numbered from 0 in requests and addressed as RackBay1 + i. Example:
                    // i = 2 sends to RackBay1 + 2.
                    for (int i = 0; i < lngBaySize; i++)
                    {
                        objPacket = new LegacyUSBPacket(new RackBayUsedRequest { BayIndex = i }, Server.SRCDEST_HOST, (byte)Server.DeviceID.RackControllerHost);
                        try
                        {
                            objUSBNode.SendLegacyPacket(objPacket);
                        }
                        catch (USBIOException ex)
                        {
                            throw new USBIOException(string.Format("Failed to determine child devices connected to USB node with serial number {0}.", objUSBNode.SerialNumber), ex);
                        }
                        try
                        {
                            objUSBNode.GetLegacyPacket(out objPacket);
                        }
                        catch (System.TimeoutException)
                        {
                            // A timeout on a bay-used query returns from the whole method, so
                            // later bays of this rack are not queried in this pass.
                            return;
                        }
                        // IsAssignableFrom accepts RackBayUsedAdvertisement or any subclass;
                        // anything else throws.
                        if (!typeof(RackBayUsedAdvertisement).IsAssignableFrom(objPacket.Message.GetType()))
                        {
                            throw new CommunicationException(string.Format("Unexpected message from USB node with serial number {0}.", objUSBNode.SerialNumber));
                        }
                        blnDeviceOnline = ((RackBayUsedAdvertisement)objPacket.Message).BayUsed;



                        // Empty bays are skipped without a further request.
                        if (blnDeviceOnline == true)
                        {
                            objPacket = new LegacyUSBPacket(new DeviceInformationRequest());
                            objPacket.DestinationAddress = ((byte)Server.DeviceID.RackBay1) + i; // rack bay here;
                            objPacket.SourceAddress = Server.SRCDEST_HOST;
                            try
                            {
                                objUSBNode.SendLegacyPacket(objPacket);
                            }
                            catch (USBIOException ex)
                            {
                                throw new USBIOException(string.Format("Failed to determine child devices connected to USB node with serial number {0}.", objUSBNode.SerialNumber), ex);
                            }
                            try
                            {
                                objUSBNode.GetLegacyPacket(out objPacket);

                                // For MIDIRACK nodes the source address is forced to the queried
                                // bay's ID, so MessageDestinationID below records the right bay
                                // even if the reply says otherwise.
                                if (objUSBNode.SerialNumberPreFix == (int)Server.SerialNumberPrefix.MIDIRACK_SERNUM_PREFIX_USB && objPacket.SourceAddress != ((byte)Server.DeviceID.RackBay1) + i)
                                {
                                    objPacket.SourceAddress = (byte)(((byte)Server.DeviceID.RackBay1) + i);
                                }

                                if (!typeof(DeviceInformationAdvertisement).IsAssignableFrom(objPacket.Message.GetType()))
                                {
                                    throw new CommunicationException(string.Format("Unexpected message from USB node with serial number {0}.", objUSBNode.SerialNumber));
                                }
                                objDeviceAdvertisementMessage = (DeviceInformationAdvertisement)(objPacket.Message);
                                // Children are matched by reported serial within this rack only; a
                                // serial seen in another rack is a separate device.
                                objChildDevice = objFoundDevice.ChildDevices.Find((d) => d.SerialNumber == objDeviceAdvertisementMessage.SerialNumber);

                                if ((objChildDevice == null))
                                {
                                    objParentDevice = Device.Create(objDeviceAdvertisementMessage);
                                    // Only programmable children get a software state from the
                                    // firmware folder; the others are marked Unknown.
                                    if (objParentDevice.Programmable)
                                    {
                                        objParentDevice.SetSoftwareVersionState(FirmwarePathInUse());
                                    }
                                    else
                                    {
                                        objParentDevice.SoftwareState = Server.SoftwareState.Unknown;
                                    }
                                    // The reply's source address becomes the child's destination
                                    // ID; the schemes later map it back to a bay number.
                                    objParentDevice.MessageDestinationID = (byte)objPacket.SourceAddress; //rack bay here
                                    objFoundDevice.ChildDevices.Add(objParentDevice);
                                }
                                else
                                {
                                    // device exists
                                    objChildDevice.LongDescription = objDeviceAdvertisementMessage.Description;
                                    objChildDevice.ShortDescription = objDeviceAdvertisementMessage.ModelName;
                                    objChildDevice.HardwareVersion = objDeviceAdvertisementMessage.HardwareVersion;
                                    objChildDevice.SoftwareVersion = objDeviceAdvertisementMessage.SoftwareVersion.ToVersion();
                                    if (objChildDevice.Programmable)
                                    {
                                        objChildDevice.SetSoftwareVersionState(FirmwarePathInUse());
                                    }
                                    else
                                    {
                                        objChildDevice.SoftwareState = Server.SoftwareState.Unknown;
                                    }
                                }
                            }
                            catch (System.TimeoutException)
                            {
                            }
                        }

                    }
                    break;

                // Any serial prefix not listed above stops discovery of every remaining node,
                // because SendAndProcessDiscoveryMessages has no catch.
                default:
                    //If unhandled type we just error
                    throw new Exception("Serial prefix unhandled");

            }

        }


        internal delegate void USBMessageReceivedEventHandler(int lngUSBNode, System.Windows.Forms.Message objMessage);

        /// <summary>
        /// Forwards a node message to USBMessageReceived subscribers unchanged.
        /// </summary>
        private void m_objUSBNodes_MessageReceived(int lngUSBNode, System.Windows.Forms.Message objMessage)
        {
            if (USBMessageReceived != null)
            {
                USBMessageReceived(lngUSBNode, objMessage);
            }
        }
        internal delegate void USBMessageSentEventHandler(int lngUSBNode, System.Windows.Forms.Message objMessage);


        /// <summary>
        /// Forwards a node message to USBMessageSent subscribers unchanged.
        /// </summary>
        private void m_objUSBNodes_MessageSent(int lngUSBNode, System.Windows.Forms.Message objMessage)
        {
            if (USBMessageSent != null)
            {
                USBMessageSent(lngUSBNode, objMessage);
            }
        }


        internal delegate void USBRawBytesSentEventHandler(int lngUSBNode, byte[] bytBytes);


        /// <summary>
        /// Passes the node and packet bytes from the collection's event on to USBRawBytesSent
        /// subscribers.
        /// </summary>
        private void m_objUSBNodes_SentRawBytes(object sender, USBNodeCollection.RawBytesPacketEventArgs e)
        {
            if (USBRawBytesSent != null)
            {
                USBRawBytesSent(e.USBnode, e.Packet);
            }
        }












        #endregion


        #region IDisposable Support
        public delegate void UpdateProgressDelegate(int progress);

        /// <summary>
        /// Raised only on the success path of bwStartReprogramming_DoWork.
        /// </summary>
        public event ProgrammingCompleteHandler ProgrammingComplete;

        public delegate void ProgrammingCompleteHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised only on the failure path of bwStartReprogramming_DoWork, before the exception is
        /// rethrown.
        /// </summary>
        public event ProgrammingErrorHandler ProgrammingError;

        public delegate void ProgrammingErrorHandler(object sender, System.Threading.ThreadExceptionEventArgs e);


        /// <summary>
        /// Disposes the worker and both timers and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// The worker and timers are disposed whichever way this is called, including from the
        /// finalizer; disposing only controls whether finalization is suppressed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_backgroundWorker != null)
                _backgroundWorker.Dispose();

            if (_TXTimer != null)
                _TXTimer.Dispose();

            if (_RXTimer != null)
                _RXTimer.Dispose();

            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Calls Dispose(false) when the object is collected without an explicit Dispose.
        /// </summary>
        ~Reprogrammer()
        {
            Dispose(false);
        }


        #endregion
    }
}
