/*
 * Code-behind for a control whose XAML is an empty Grid; the constructor builds it and then
 * registers the finished instance with ObjectObserver.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerCalibrationWizardMainControl.xaml
    /// </summary>
    public partial class SlideScannerCalibrationWizardMainControl : ExtendedUserControl
    {
        public SlideScannerCalibrationWizardMainControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }
    }
}
