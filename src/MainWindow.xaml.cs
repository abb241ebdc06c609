using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Thorlabs.MotionControl.FirmwareUpdateUtility.FTD2XX;
using System.Threading;
using System.Diagnostics;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        // this window is used to allow users to manually add device into
        // the device tree.
        private ManualAddDeviceWindow _manualAddDeviceWindow;

        // used to close this application when reprogramming is complete
        // i.e. for batch programming
        private bool _exitOnReprogrammingComplete;

        /// <summary>
        /// used to invoke the application shutdown from the Dispatcher.
        /// </summary>
        private Action ShutdownApplication = new Action(() => { Application.Current.Shutdown(); } );


        // This is the device associated with the tree item user has selected
        private DeviceBase _selectedDevice;

        /// <summary>
        /// This really just a lazy way to get at the reprogrammer - it's pretty certain
        /// one will never want a mix of xaml-created instances and coded instances of this window class.
        /// And too, after the xml is loaded up the resrouces are found and this window is visible to the
        /// reprogrammer instance.
        /// </summary>
        private Reprogrammer _reprogrammer;

        public MainWindow()
        {
            InitializeComponent();

            // The reprogrammer is the instance declared in the window's XAML resources, so this
            // lookup only works after InitializeComponent.
            _reprogrammer = (FindResource("TheReprogrammer") as Reprogrammer);

            // Setting the context to null first makes the tree rebind even when the same
            // collection is assigned again.
            DeviceView.DataContext = null;            
            DeviceView.DataContext = _reprogrammer.USBNodes;
            _reprogrammer.ProgrammingComplete += new Reprogrammer.ProgrammingCompleteHandler(_reprogrammer_ProgrammingComplete);
            _reprogrammer.ProgrammingError += new Reprogrammer.ProgrammingErrorHandler(_reprogrammer_ProgrammingError);

            // Runs last because batch mode can start reprogramming straight away, which needs the
            // tree binding and the event handlers already in place.
            ProcessCommandLineArguments();
        }

        void _reprogrammer_ProgrammingError(object sender, ThreadExceptionEventArgs e)
        {
            // The error may be raised off the UI thread, so the message box is posted to the
            // dispatcher.
            Dispatcher.BeginInvoke(new Action(() => { MessageBox.Show(this, e.Exception.Message, "Error"); }));
        }

        void _reprogrammer_ProgrammingComplete(object sender, EventArgs e)
        {
            // if we're supposed to exit when programming is complete, check now
            if(ExitOnReprogrammingComplete)
            {
                // have to invoke on the dispatcher because the event will be raised
                // on the reprogrammer's background thread.
                Dispatcher.BeginInvoke(ShutdownApplication);
            }
        }

        private void ProcessCommandLineArguments()
        {
            // Stays 1 when the add chain has no index part, or when that part does not parse.
            int minProductIndex = 1;

            string[] parameters = Environment.GetCommandLineArgs();

            // see if the /adv flag was set - for advanced useragetn to display debug messages.
            _reprogrammer.AdvancedMode = parameters.Contains("/adv", StringComparer.InvariantCultureIgnoreCase);

            ExitOnReprogrammingComplete = parameters.Contains("/x", StringComparer.InvariantCultureIgnoreCase);

            // if there's a firmware location passed, use it.
            for (int i = 0; i < parameters.Length; i++)
            {
                var parameter = parameters[i];

                // Everything after "/f" is taken as the path, e.g. "/fC:\fw" gives "C:\fw". Any
                // argument starting with "/f" counts.
                if (parameter.StartsWith("/f"))
                {
                    _reprogrammer.CustomFirmwarePath = parameter.Substring("/f".Length);
                    _reprogrammer.UseCustomFirmwareLocation = true;
                }

                // Check to see if a automatic batch programming add chain (and optional minProductIndex) was passed
                if (parameter.StartsWith("/add"))
                {
                    // A trailing "/add" with nothing after it is ignored.
                    if (parameter == "/add" && i + 1 == parameters.Length) { return; }

                    // prepare for quick and then check for cleaner command line
                    if(parameter == "/add")
                    {
                        // Accepts "/add X:Y" written as two arguments by joining them into the
                        // "/add:X|Y" form. The colon becomes a bar so that it matches the split
                        // below.
                        parameter = parameter + ":" + string.Copy(parameters[i + 1]).Replace(":","|");
                    }

                    // The expected form is "/add:<serialPrefix>|<deviceName>[-<minIndex>]", e.g.
                    // "/add:83|ABC-2" gives prefix "83", name "ABC" and index 2.
                    string rawAddChain = parameter.Substring("/add".Length + ":".Length).Trim();
                    string[] deviceChain = rawAddChain.Split("|".ToCharArray());
                    string[] addChain = deviceChain[1].Split("-".ToCharArray());

                    // The first connected FTDI device whose serial number starts with the given
                    // prefix is used as the host.
                    DeviceInformation hostUSBNode = FTDI.Port.AllDeviceInformation().Find(d => d.SerialNumber.StartsWith(deviceChain[0]));

                    if (hostUSBNode != null)
                    {
                        _reprogrammer.AddDeviceManually(hostUSBNode.SerialNumber, hostUSBNode.Description);
                        string addDeviceName = addChain[0];
                        if (addChain.Length > 1 && !Int32.TryParse(addChain[1], out minProductIndex)) { minProductIndex = 1; }
                        // Assumes the node just added ends up at index 0 of USBNodes, and that the
                        // device added under it is its first root device.
                        _reprogrammer.AddDeviceManually(_reprogrammer.USBNodes[0],addDeviceName, minProductIndex, 80, true);
                        _reprogrammer.DeviceToProgram = _reprogrammer.USBNodes[0].RootDevices[0];
                        _reprogrammer.StartReprogrammingDevice();
                        // Only the first "/add" argument is acted on; the method returns once it
                        // is handled.
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Cannot find target USB node, for batch programming.");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// These handlers help keep the device tree sane when it comes to expansion state.
        /// When expanding nodes, I don't want a horizontal scrollbar to appear - I want expanding
        /// to fit the window.  As of now, StackPanel has horizontal scrolling enabled all the time
        /// which unfortunately ignores the Visibility propterty.  I would need to use a ScrollViewer,
        /// but that messes up the UI by giving the tree a shadow, which I don't like for some reason.
        /// 
        /// These handlers, which are attached to the tree even, will select the tree item that's expanding
        /// or collapsing, then, using the visual tree, finds a child Expander control inside the TVI
        /// and sets it's expansion to match.  The net result is the expanders are opened or closed
        /// when the tree nodes are selected, and that kills the horizontal scrollbar unless there's
        /// a great big error message.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            // The cast assumes the routed source is always a TreeViewItem; any other source would
            // cause a null dereference here.
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
            tvi.IsSelected = true;
            Expander exp = tvi.FindVisualChild<Expander>();
            if (exp != null) { exp.IsExpanded = true; }
            
        }

        private void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
            tvi.IsSelected = true;
            Expander exp = tvi.FindVisualChild<Expander>();
            if(exp != null) { exp.IsExpanded = false; }
        }


        // sometimes I want the reprogrammer to exit the application
        // when reprogramming is complete - e.g. for batch programming, particularly using the 
        // remote command line too, for lack of a better name.
        public bool ExitOnReprogrammingComplete
        {
            get { return _exitOnReprogrammingComplete; }
            private set 
            { 
                _exitOnReprogrammingComplete = value; 
                OnExitOnReprogrammingCompleteChanged(); 
            }
        }

       

        /// <summary>
        /// Closing is cancelled while the reprogrammer is busy, so the window stays open during
        /// programming.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Reprogrammer nows props up the application
            // when doing reprogramming if the user clicks exit button,
            // don't want the application to exit.
            e.Cancel = _reprogrammer.Busy;
        }

        // implemented so I can create xaml bindings for this value
        private void OnExitOnReprogrammingCompleteChanged()
        {
            this.onPropertyChanged(this, "ExitOnReprogrammingComplete");
        }

        // implmeneted so I can create xaml bindgings for this value
        private void OnUseAdvancedFeaturesChanged()
        {
            this.onPropertyChanged(this, "UseAdvancedFeatures");
        }

        // implmeneted so I can create xaml bindgings for this value
        protected void onPropertyChanged(object sender, string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static RoutedCommand TestCommand = new RoutedCommand();

        public static RoutedCommand ExitApplicationCommand = new RoutedCommand();

        public static RoutedCommand DiscoverHardwareCommand = new RoutedCommand();

        public static RoutedCommand FlashFirmwareCommand = new RoutedCommand();

        public static RoutedCommand AddDeviceCommand = new RoutedCommand();

        private void AddDeviceCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void ExitApplicationCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExitApplicationCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Application.Current.Shutdown();
        }

        private void FlashFirmwareCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Flashing is offered only when neither programming nor a device search is in
            // progress.
            e.CanExecute = (_reprogrammer.Reprogramming == false) && (_reprogrammer.DeviceSearchInProgress == false);
            e.Handled = true;

        }

        private void FlashFirmwareCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void DiscoverHardwareCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// This handler shuts the application down.
        /// </summary>
        private void DiscoverHardwareCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            Application.Current.Shutdown();
        }

        private void AddDeviceButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog is modal and gets the current tree selection as the parent, which can be
            // null or a USB node as well as a device.
            _manualAddDeviceWindow = new ManualAddDeviceWindow();
            _manualAddDeviceWindow.Reprogrammer = _reprogrammer;
            _manualAddDeviceWindow.ParentDevice = SelectedDevice;
            _manualAddDeviceWindow.ShowDialog();
            _manualAddDeviceWindow = null;
        }

        private void DiscoverHardwareButton_Click(object sender, RoutedEventArgs e)
        {
            _reprogrammer.StartHardwareDiscovery();
        }

        private void FlashFirmwareButton_Click(object sender, RoutedEventArgs e)
        {
            _reprogrammer.StartReprogrammingDevice();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(@"FirmwareUpdateUtility.chm");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region INotifyPropertyChanged Interface

        public event PropertyChangedEventHandler PropertyChanged;

        private DeviceBase SelectedDevice
        {
            get { return _selectedDevice; }
            // The notification uses the name "DeviceSelected" so that bindings to the
            // DeviceSelected property refresh.
            set { _selectedDevice = value; OnPropertyChanged("DeviceSelected"); }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Only an exact Device becomes the programming target, so picking a USB node clears the
        /// target. The selection itself still records any DeviceBase.
        /// </summary>
        private void DeviceView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if ((e.NewValue != null) && e.NewValue.GetType() == typeof(Device))
            {
                _reprogrammer.DeviceToProgram = e.NewValue as Device;
            }
            else
            {
                _reprogrammer.DeviceToProgram = null;
            }

            SelectedDevice = (DeviceBase)e.NewValue;
        }

        public Boolean DeviceSelected
        {
            get
            {
                return (_selectedDevice != null);
            }
        }

    }
}
