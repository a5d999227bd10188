/*
 * Shows a window that is its own data context and exposes, as LaserModule, a view model for the
 * microscope's laser module device. The OK button closes it.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Devices.MtbRt;
using Zenlelio.Micro.Devices.MtbRt.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.MtbRt.Windows
{
    /// <summary>
    /// Interaction logic for LasersWindow.xaml
    /// </summary>
    [Window("Lasers", true)]
    public partial class LasersWindow : Window
    {
        public const string WindowName = "Lasers";

        public LasersWindow()
        {
            // The view model must exist before DataContext and InitializeComponent are set,
            // because LaserModule raises no change notification and the bindings read it only
            // once.
            this.InitializeViewModel();

            DataContext = this;

            this.InitializeComponent();
        }

        public LaserModuleViewModel LaserModule { get; private set; }

        private void InitializeViewModel()
        {
            var viewModel = new LaserModuleViewModel();
            viewModel.InitializeSubViewModels();
            viewModel.ConnectSubDevices(DeviceManager.Instance);

            Microscope microscope = Microscope.Instance;
            // Without a microscope, or without a laser module at that location, LaserModule stays
            // null and the view model built above is discarded.
            if (microscope == null)
            {
                return;
            }

            LaserModule module = microscope.GetDeviceByLocation("MTBLaserModule") as LaserModule;

            if (module == null)
            {
                return;
            }

            viewModel.Device = module;

            this.LaserModule = viewModel;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
