using System.Windows;

namespace Thorlabs.MotionControl.FirmwareUpdateUtility
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
