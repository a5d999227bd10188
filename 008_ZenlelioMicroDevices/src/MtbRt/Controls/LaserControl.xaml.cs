/*
 * Code-behind for the laser view. Whenever DataContext changes, it stores the new context as a
 * DiracLaserViewModel, or null for any other type. The handler is attached before
 * InitializeComponent, so a context set while the XAML loads is caught too.
 */
namespace Zenlelio.Micro.Devices.MtbRt.Controls {
    using System.Windows;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices.MtbRt.ViewModels;

    public partial class LaserControl : ExtendedUserControl {
        private DiracLaserViewModel laserViewModel;

        public LaserControl() {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.LaserControl_DataContextChanged);
            this.InitializeComponent();
        }

        private void LaserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.laserViewModel = this.DataContext as DiracLaserViewModel;
        }
    }
}
