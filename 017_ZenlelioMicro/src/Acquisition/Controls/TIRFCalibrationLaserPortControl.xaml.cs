/*
 * Hosts a laser control chosen at load time. On the first Loaded event with a
 * TIRFOffsetCalibrationWizard as DataContext, it builds either a LaserPortControl or an
 * AOTFControl, binds it to the wizard's LaserPortViewModel and adds it to mainGrid. The
 * isLaserControlCreated flag keeps later Loaded events from adding a second child.
 */
using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices.Mtb.Controls;
using Zenlelio.Micro.Devices.MtbRt.Controls;
using Zenlelio.Micro.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for TIRFCalibrationLaserPortControl.xaml
    /// </summary>
    public partial class TIRFCalibrationLaserPortControl : ExtendedUserControl
    {
        //Flag to check, if Laser Port viewmodel already created.
        private bool isLaserControlCreated = false;

        public TIRFCalibrationLaserPortControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!isLaserControlCreated)
            {
                // If DataContext is not yet the wizard, nothing is built and the flag stays false,
                // so a later Loaded event tries again.
                TIRFOffsetCalibrationWizard vm = this.DataContext as TIRFOffsetCalibrationWizard;
                if (vm != null)
                {
                    UserControl ctrl = null;
                    if (vm.IsLaserBenchModule)
                    {
                        ctrl = new LaserPortControl();
                    }
                    else
                    {
                        ctrl = new AOTFControl(); 
                    }
                    ctrl.DataContext = vm.LaserPortViewModel;
                    this.mainGrid.Children.Add(ctrl);
                    isLaserControlCreated = true;
                }
            }
        }
    }
}
