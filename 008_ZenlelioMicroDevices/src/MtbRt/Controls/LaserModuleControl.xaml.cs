/*
 * Code-behind for the laser module view, derived from ExtendedUserControl. It keeps a typed
 * reference to its view model: every DataContext change stores the context as a
 * LaserModuleViewModel, or null for another type. The change handler is attached before
 * InitializeComponent, so a context assigned while the XAML loads is seen.
 */
namespace Zenlelio.Micro.Devices.MtbRt.Controls {
    using System.Windows;

    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices.MtbRt;
    using Zenlelio.Micro.Devices.MtbRt.ViewModels;

    public partial class LaserModuleControl : ExtendedUserControl {
        private LaserModuleViewModel laserModuleViewModel;

        public LaserModuleControl() {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.LaserModuleControl_DataContextChanged);
            this.InitializeComponent();
            this.Unloaded += new RoutedEventHandler(this.YokogawaCSUControl_Unloaded);
        }

        private void YokogawaCSUControl_Unloaded(object sender, RoutedEventArgs e) {
        }

        private void LaserModuleControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.laserModuleViewModel = this.DataContext as LaserModuleViewModel;
        }
    }
}
