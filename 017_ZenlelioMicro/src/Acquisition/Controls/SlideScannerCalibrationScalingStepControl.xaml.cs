/*
 * Code-behind for a step whose XAML shows the labels Description, OpticName, ScXTopic and
 * ScYTopic; construction loads them and registers the instance with ObjectObserver.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerCalibrationScalingStepControl.xaml
    /// </summary>
    public partial class SlideScannerCalibrationScalingStepControl : ExtendedUserControl
    {

        public SlideScannerCalibrationScalingStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }



    }
}
