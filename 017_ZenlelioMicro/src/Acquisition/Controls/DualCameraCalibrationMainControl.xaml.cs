/*
 * Code-behind for the dual-camera calibration main control. The constructor only loads its XAML,
 * which holds an empty Grid.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for DualCameraCalibrationMainControl.xaml
    /// </summary>
    public partial class DualCameraCalibrationMainControl
        : ExtendedUserControl
    {
        #region Constructors
        public DualCameraCalibrationMainControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
