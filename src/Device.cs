/*
 * Models one device in a tree of devices under a USB node, holding its identity, version details
 * and the flags used while reprogramming it. Create builds an instance from a
 * DeviceInformationAdvertisement message by copying the advertised fields, then has Server set
 * further flags from the serial number. Child devices live in a DeviceCollection that the device
 * owns, and several methods walk that tree to pass communications or power flags down, prune
 * manually added entries or climb to the ancestor USB node. Some setters raise PropertyChanged for
 * data binding, and SoftwareVersion sends its notification on each WPF listener's own dispatcher.
 */
using System;
using System.ComponentModel;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Core;
using Thorlabs.MotionControl.FirmwareUpdateUtility.Communications.Messages;
using System.Windows.Threading;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    public class Device : DeviceBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays Unknown until SetSoftwareVersionState works out a state, and falls back to Unknown
        /// if that fails.
        /// </summary>
        private Server.SoftwareState _softwareState = Server.SoftwareState.Unknown;
        private DateTime _applicationSoftwareTimeStamp = DateTime.MinValue;
        private Version _applicationSoftwareVersion = new Version(0, 0, 0, 0);
        private string _shortDescription = "";
        private string _longDescription = "";
        private Server.DeviceType _deviceType = Server.DeviceType.Unknown;
        private int _communicationTimeOutPeriod = 2000; // two seconds
        private string _deviceIcon = "DeviceIcon.jpg";
        private bool _programmable;
        private bool _newApplicationSoftwareAvailable;
        private string _serialNumber;
        private bool _requiresPowerCycle;
        private bool _powerIsOn;
        private bool _communicationsOpen;
        private bool _deviceReprogrammed;
        private bool _primedForProgramming;
        private bool _requiresSoftwareReset;
        /// <summary>
        /// Created in the constructor with this device as owner, so it is never null on a
        /// constructed instance.
        /// </summary>
        private DeviceCollection _childDevices;
        /// <summary>
        /// Expected to be either a USBNode or another Device; ParentUSBNode depends on that.
        /// </summary>
        private DeviceBase _parentDevice;
        private bool _CBUS0ResetCapable;
        private byte _messageDestinationID;
        private bool _softwareResetable;
        private bool _resetForProgramming;
        private bool _addedManually;
        private bool _communicationsInTransparentMode;
        private int _hardwareVersion;
        private int _hardwareModificationStateNumber;
        private Version _bootLoaderVersion;
        private bool _softwareUpdateAvailable;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool AddedManually { 
            get 
            {
                return _addedManually;
            } 
            internal set 
            {
                _addedManually = value;
            }
        }

        public bool CBUSResetCapable
        {
            get { return _CBUS0ResetCapable; }
            internal set { _CBUS0ResetCapable = value; }
        }

        public DeviceCollection ChildDevices
        {
            get { return _childDevices; }
        }

        public Device()
            : base()
        {
            // The collection is given this device so that it knows which device owns it.
            _childDevices = new DeviceCollection(this);
        }

        public string DeviceIcon
        {
            get { return _deviceIcon; }
            internal set { _deviceIcon = value; }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means an unsubscribe between the null check and the
            // call cannot leave a null to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal int CommunicationTimeOutPeriod
        {
            get { return _communicationTimeOutPeriod; }
            set { _communicationTimeOutPeriod = value; }
        }

        internal void SetChildCommunicationsOpen(bool open)
        {
            // Sets the flag on every descendant, children first and then their own children.
            foreach (Device device in _childDevices) { device.CommunicationsOpen = open; device.SetChildCommunicationsOpen(open); }
        }

        internal bool CommunicationsOpen
        {
            get { return _communicationsOpen; }
            set { _communicationsOpen = value; }
        }

        internal bool CommunicationsInTransparentMode
        {
            get { return _communicationsInTransparentMode; }
            set { _communicationsInTransparentMode = value; }
        }

        public string ShortDescription
        {
            get { return _shortDescription; }
            internal set { _shortDescription = value; OnPropertyChanged("ShortDescription"); }
        }

        internal DateTime SoftwareTimeStamp
        {
            get { return _applicationSoftwareTimeStamp; }
            set { _applicationSoftwareTimeStamp = value; }
        }

        public bool SoftwareUpdateAvailable
        {
            get { return _softwareUpdateAvailable; }
            internal set { _softwareUpdateAvailable = value; }
        }

        public Server.SoftwareState SoftwareState
        {
            get { return _softwareState; }
            internal set { _softwareState = value; OnPropertyChanged("SoftwareState"); }
        }

        public string LongDescription
        {
            get { return _longDescription; }
            internal set { _longDescription = value; OnPropertyChanged("LongDescription"); }
        }

        internal bool DeviceReprogrammed
        {
            get { return _deviceReprogrammed; }
            set { _deviceReprogrammed = value; OnPropertyChanged("DeviceReprogrammed"); }
        }

        public void SetSoftwareVersionState(string firmwarePath)
        {
            // Any exception thrown while the state is worked out is swallowed, and the state
            // becomes Unknown instead; in either case the setter raises PropertyChanged.
            try
            {
                SoftwareState = Server.SoftwareVersionState(firmwarePath, this);
            }
            catch (Exception)
            {
                SoftwareState = Server.SoftwareState.Unknown;
            }
        }

        internal Server.DeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        internal Device LastChildDevice
        {
            get
            {
                // Returns null, rather than throwing, when the device has no children.
                if (_childDevices.Count > 0) { return _childDevices[_childDevices.Count - 1]; }
                else { return null; }
            }
        }

        internal byte MessageDestinationID
        {
            get { return _messageDestinationID; }
            set { _messageDestinationID = value; }
        }


        public DeviceBase ParentDevice
        {
            get { return _parentDevice; }
            internal set { _parentDevice = value; }
        }

        /// <summary>
        /// Climbs the parent chain until it reaches a USBNode. For example, a device under a device
        /// under a node recurses once and then returns that node. Because GetType is compared
        /// exactly, a parent whose type is a subclass of Device or USBNode reaches the exception. A
        /// device with no parent throws NullReferenceException on the GetType call.
        /// </summary>
        public USBNode ParentUSBNode()
        {
            if (_parentDevice.GetType() == typeof(USBNode)) { return (USBNode)_parentDevice; }
            else if (_parentDevice.GetType() == typeof(Device)) { return ((Device)_parentDevice).ParentUSBNode(); }
            else { throw new NotImplementedException("Unknown parent device."); }
        }

        internal void SetChildPowerIsOn(bool powerOn)
        {
            // Unlike SetChildCommunicationsOpen, this sets only the direct children and does not
            // recurse to their own children.
            foreach (Device device in _childDevices) { device.PowerIsOn = powerOn; }
        }

        internal bool PowerIsOn
        {
            get { return _powerIsOn; }
            set { _powerIsOn = value; }
        }


        internal bool PrimedForProgramming
        {
            get { return _primedForProgramming; }
            set { _primedForProgramming = value; }
        }

        public bool Programmable
        {
            get { return _programmable; }
            internal set { _programmable = value; }
        }

        public bool NewApplicationSoftwareAvailable
        {
            get { return _newApplicationSoftwareAvailable; }
            internal set { _newApplicationSoftwareAvailable = value; }
        }

        public bool RequiresPowerCycle
        {
            get { return _requiresPowerCycle; }
            internal set { _requiresPowerCycle = value; }
        }

        internal bool RequiresSoftwareReset
        {
            get { return _requiresSoftwareReset; }
            set { _requiresSoftwareReset = value; }
        }

        internal bool ResetForProgramming
        {
            get { return _resetForProgramming; }
            set { _resetForProgramming = value; }
        }

        internal void SetFlagsBasedOnSerialNumber()
        {
            // The flags are set by Server, so this device only passes itself in.
            Server.SetFlagsBasedOnNewSerialNumber(this);
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            internal set { _serialNumber = value; OnPropertyChanged("SerialNumber"); }
        }

        internal int SerialNumberPreFix
        {
            // Parses the first two characters of the serial number as an integer, so a serial
            // number starting "83" gives 83. A serial number shorter than two characters throws
            // ArgumentOutOfRangeException, and non-digit characters throw FormatException.
            get { return Int32.Parse(_serialNumber.ToString().Substring(0,2));  }
        }

        public Version SoftwareVersion
        {
            get { return _applicationSoftwareVersion; }
            internal set { _applicationSoftwareVersion = value;  OnSoftwareVersionChanged(); }
        }



        /// <summary>
        /// Walks each subscriber in the invocation list on its own. A subscriber whose target is a
        /// DispatcherObject owned by another thread is invoked synchronously on that object's
        /// dispatcher at DataBind priority. Any other subscriber is called directly on the current
        /// thread, so UI-bound listeners are updated even when the version is set from a background
        /// thread.
        /// </summary>
        internal void OnSoftwareVersionChanged()
        {
            var handler = PropertyChanged;
            if (handler == null) { return; }
            foreach (PropertyChangedEventHandler hdl in handler.GetInvocationList())
            {
                DispatcherObject dispObj = hdl.Target as DispatcherObject;
                if (dispObj != null && !dispObj.CheckAccess())
                {
                    dispObj.Dispatcher.Invoke(DispatcherPriority.DataBind, hdl, this, new object[] { new PropertyChangedEventArgs("SoftwareVersion") });
                }
                else
                {
                    hdl.Invoke(this, new PropertyChangedEventArgs("SoftwareVersion"));
                }
            }
        }

        public int HardwareVersion
        {
            get { return _hardwareVersion; }
            internal set { _hardwareVersion = value; }
        }

        internal Version BootLoaderVersion
        {
            get { return _bootLoaderVersion; }
            set { _bootLoaderVersion = value; }
        }

        public int HardwareModificationStateNumber
        {
            get { return _hardwareModificationStateNumber; }
            internal set { _hardwareModificationStateNumber = value; }
        }


        public bool SoftwareResetable
        {
            get { return _softwareResetable; }
            internal set { _softwareResetable = value; }
        }

        public bool HasChildDevices()
        {
            return _childDevices.Count > 0;
        }

        public bool HasParentDevice
        {
            get { return _parentDevice != null; }
        }

        internal bool IsLastChildDevice(Device device)
        {
            // Compares by reference with the collection's LastDevice, because Device does not
            // overload ==.
            return _childDevices.LastDevice == device;
        }

        internal Device NextChildDevice(Device childDevice)
        {
            // The order of child devices is decided by DeviceCollection.NextDevice.
            return _childDevices.NextDevice(childDevice);
        }

        /// <summary>
        /// Writes the fields directly, so unlike the DeviceReprogrammed setter this raises no
        /// PropertyChanged.
        /// </summary>
        internal void ResetProgrammedState()
        {
            _resetForProgramming = false;
            _primedForProgramming = false;
            _deviceReprogrammed = false;
        }


        /// <summary>
        /// Prunes depth-first: each child first clears manually added devices from its own subtree,
        /// and only then is it removed if it was added manually itself. The index advances only
        /// when nothing was removed, because RemoveAt shifts later items down. With children [A
        /// (manual), B], i=0 removes A, B moves to index 0 and is checked next.
        /// </summary>
        internal void RemoveManuallyAddedChildDevices()
        {
            int i = 0;
            while (i < _childDevices.Count)
            {
                Device d = _childDevices[i];
                d.RemoveManuallyAddedChildDevices();
                if (d.AddedManually) { _childDevices.RemoveAt(i); }
                else { i++; }
            }
        }

        internal static Device Create(DeviceInformationAdvertisement message)
        {
            // The setters in this initializer raise PropertyChanged while no one can have
            // subscribed yet, so those notifications reach no one.
            Device device = new Device()
            {
                HardwareVersion = message.HardwareVersion,
                ShortDescription = message.ModelName,
                HardwareModificationStateNumber = message.ModificationState,
                SerialNumber = message.SerialNumber,
                LongDescription = message.Description,
                SoftwareVersion = new Version(message.SoftwareVersion.Major, message.SoftwareVersion.Minor, 0, message.SoftwareVersion.Revision)
            };
            // Runs after the initializer, so Server sees the device with every advertised field,
            // including the serial number, already set.
            device.SetFlagsBasedOnSerialNumber();
            return device;
        }
    }

}
