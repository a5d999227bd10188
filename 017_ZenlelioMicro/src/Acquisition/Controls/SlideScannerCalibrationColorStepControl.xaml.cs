/*
 * Code-behind for a wizard step whose XAML is an empty Grid; construction loads that layout and
 * registers the instance with ObjectObserver.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerCalibrationColorStepControl.xaml
    /// </summary>
    public partial class SlideScannerCalibrationColorStepControl : ExtendedUserControl
    {

        public SlideScannerCalibrationColorStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
