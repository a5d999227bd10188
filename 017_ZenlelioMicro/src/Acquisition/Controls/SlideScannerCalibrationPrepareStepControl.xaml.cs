/*
 * Code-behind for a step whose XAML is an empty Grid; the constructor only loads that layout and
 * registers the instance with ObjectObserver.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerCalibrationPrepareStepControl.xaml
    /// </summary>
    public partial class SlideScannerCalibrationPrepareStepControl : ExtendedUserControl
    {

        public SlideScannerCalibrationPrepareStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
