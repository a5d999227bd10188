/*
 * Code-behind for the laser line view. Each DataContext change stores the new context as a
 * LaserLineViewModel, or null if it has another type. Subscribing before InitializeComponent also
 * catches a context set during loading.
 */
namespace Zenlelio.Micro.Devices.MtbRt.Controls {
    using System.Windows;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices.MtbRt.ViewModels;

    public partial class LaserLineControl : ExtendedUserControl {
        private LaserLineViewModel laserLineViewModel;

        public LaserLineControl() {
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.LaserLineControl_DataContextChanged);
            this.InitializeComponent();
        }

        private void LaserLineControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            this.laserLineViewModel = this.DataContext as LaserLineViewModel;
        }
    }
}
