/*
 * Code-behind for the dual-camera calibration camera control. The constructor only loads its XAML,
 * an empty Grid.
 */
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for DualCameraCalibrationCameraControl.xaml
    /// </summary>
    public partial class DualCameraCalibrationCameraControl
        : ExtendedUserControl
    {
        #region Constructors
        public DualCameraCalibrationCameraControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
