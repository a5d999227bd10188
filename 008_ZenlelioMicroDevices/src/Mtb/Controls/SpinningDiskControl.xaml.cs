/*
 * Spinning disk panel that loads its XAML layout and keeps its DataContext, when it has the view
 * model type the field declares, in a typed field refreshed on each change.
 */
using System.Windows;
using Zenlelio.Micro.Devices.Mtb.ViewModels;

namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    public partial class SpinningDiskControl
    {
        private YokogawaCSUSpinningDiskViewModel yokogawaCSUViewModel;

        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="SpinningDiskControl" /> Klasse.
        /// </summary>
        public SpinningDiskControl()
        {
            // Attached before InitializeComponent so a DataContext set by the XAML itself is
            // caught.
            DataContextChanged += SpinningDiskControl_DataContextChanged;
            InitializeComponent();
        }

        private void SpinningDiskControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            yokogawaCSUViewModel = DataContext as YokogawaCSUSpinningDiskViewModel;
        }
    }
}
