/*
 * A dialog for adding a device by hand under a parent device. Each change to the serial-number box
 * refills the hardware-version and bay-number lists from Server and picks the first entry in each.
 * The CanSelect flags are raised for binding only when a list has more than one entry. OK checks
 * the serial number, works out a destination address from the chosen bay, hands everything to the
 * Reprogrammer and closes. ParentDevice and Reprogrammer must be set before the user types,
 * because the text-changed handler reads the parent device.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// Interaction logic for ManualAddDeviceWindow.xaml
    /// </summary>
    public partial class ManualAddDeviceWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        ObservableCollection<int> _validHardwareVersions = new ObservableCollection<int>();
        ObservableCollection<int> _validBayNumbers = new ObservableCollection<int>();

        DeviceBase _parentDevice;

        Reprogrammer _reprogrammer;

        public ManualAddDeviceWindow()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's own properties, such as the two
            // lists and the CanSelect flags.
            DataContext = this;
        }

        #region IPropertyChanged Implementation
        // floats a PropertyChanged event when a property is changed.
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
        #endregion IPropertyChanged Implementation

        #region Properties
        private void SerialNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetHardwareVersions();

            SetValidBayNumbers();

        }

        bool _canSelectHardwareVersion;
        public bool CanSelectHardwareVersion
        {
            get { return _canSelectHardwareVersion; }
        }

        bool _canSelectBayNumber;
        public bool CanSelectBayNumber
        {
            get { return _canSelectBayNumber; }
        }

        private void SetCanSelectHardwareVersion()
        {
            // With a single option there is nothing to choose, so a count of 1 gives false and a
            // count of 2 gives true.
            _canSelectHardwareVersion = _validHardwareVersions.Count > 1;
            OnPropertyChanged("CanSelectHardwareVersion");
        }

        private void SetCanSelectBayNumber()
        {
            _canSelectBayNumber = _validBayNumbers.Count > 1;
            OnPropertyChanged("CanSelectBayNumber");
        }

        private void SetHardwareVersions()
        {
            var hwVs = Server.ValidHardwareRevisions(SerialNumber.Text);
            // The same collection instance is cleared and refilled rather than replaced, so bound
            // controls keep their source without a property-changed event for the list.
            ValidHardwareVersions.Clear();
            foreach (int n in hwVs)
            {
                _validHardwareVersions.Add(n);
            }

            if (_validHardwareVersions.Count > 0)
            {
                // Preselecting the first version gives HardwareVersionNumber.Text a value for
                // Ok_Click to parse.
                HardwareVersionNumber.SelectedIndex = 0;
            }
            SetCanSelectHardwareVersion();
        }

        private void SetValidBayNumbers()
        {
            int[] validBays;
            // This is an exact type match, so a subclass of Device gets no bays. An empty bay list
            // later makes DestinationAddress fall back to the USB unit address.
            if (_parentDevice.GetType() == typeof(Device))
            {
                validBays = Server.ValidBayNumbers(((Device)_parentDevice).SerialNumber, SerialNumber.Text);
            }
            else
            {
                validBays = new int[0];
            }
            ValidBayNumbers.Clear();
            foreach (int n in validBays)
            {
                _validBayNumbers.Add(n);
            }
            if (_validBayNumbers.Count > 0)
            {
                BayNumber.SelectedIndex = 0;
            }
            SetCanSelectBayNumber();
        }

        public ObservableCollection<int> ValidHardwareVersions { get { return _validHardwareVersions; } }
        public ObservableCollection<int> ValidBayNumbers { get { return _validBayNumbers; } }

        private void OnValidHardwareVersionsChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("ValidHardwareVersions"));
            }
        }
        private void SerialNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int parsedValue;
            // Each typed chunk must parse as an int, and anything else is swallowed, so typed
            // input is limited to digits.
            if (!int.TryParse(e.Text, out parsedValue))
                e.Handled = true;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!Server.StringIsValidSerialNumber(SerialNumber.Text))
            {
                System.Windows.MessageBox.Show("Serial number is invalid.");
                return;
            }

            _reprogrammer.AddDeviceManually(_parentDevice, SerialNumber.Text, int.Parse(HardwareVersionNumber.Text), DestinationAddress(), true);
            Close();
        }

        private int DestinationAddress()
        {
            if (ValidBayNumbers.Count > 0)
            {

                int bayNumber = int.Parse(BayNumber.Text);
                // Bays count from 1, so bay 1 maps to SRCDEST_MOD_BAY0 itself and bay 3 to
                // SRCDEST_MOD_BAY0 + 2.
                return Server.SRCDEST_MOD_BAY0 + bayNumber - 1;
            }
            else
            {
                return Server.SRCDEST_USBUNIT;
            }
        }

        /// <summary>
        /// This must be set before the serial number changes, since SetValidBayNumbers calls
        /// GetType on it.
        /// </summary>
        public DeviceBase ParentDevice { get { return _parentDevice; } set { _parentDevice = value; } }
        public Reprogrammer Reprogrammer { get { return _reprogrammer; } set { _reprogrammer = value; } }

        #endregion Properties
    }

    /// <summary>
    /// This class is empty. It is only the declared type of ParentDevice, and only an instance
    /// whose exact type is Device yields bay numbers.
    /// </summary>
    public class DeviceBase 
    {
    }
}
