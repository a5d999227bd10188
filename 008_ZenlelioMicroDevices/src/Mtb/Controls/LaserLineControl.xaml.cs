/*
 * Laser line panel that loads its XAML layout and keeps a typed reference to its view model,
 * refreshed whenever DataContext changes.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using System.Windows;

    using Zenlelio.Micro.Devices.Mtb.ViewModels;

    /// <summary>
    ///     Interaktionslogik für LaserLineControl.xaml
    /// </summary>
    public partial class LaserLineControl
    {
        private LaserLineViewModel laserLineViewModel;

        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="LaserLineControl" /> Klasse.
        /// </summary>
        public LaserLineControl()
        {
            // Subscribed before InitializeComponent so a DataContext set while the XAML loads also
            // reaches the handler.
            this.DataContextChanged += this.LaserLineControl_DataContextChanged;
            this.InitializeComponent();
        }

        private void LaserLineControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.laserLineViewModel = this.DataContext as LaserLineViewModel;
        }
    }
}
