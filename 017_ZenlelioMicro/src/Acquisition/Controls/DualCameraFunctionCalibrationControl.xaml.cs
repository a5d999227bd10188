/*
 * Code-behind that loads a layout of a calibration-function combo box above a
 * MultiChannelParametersControl. The class carries the SupportsAdvancedMode(true) attribute.
 */
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for DualCameraFunctionCalibrationControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class DualCameraFunctionCalibrationControl
        : ExtendedUserControl
    {
        #region Constructors
        public DualCameraFunctionCalibrationControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
