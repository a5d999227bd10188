/*
 * Dual-camera first calibration step holding a single AnimatedStopButton. The button's IsStarted
 * flag mirrors the private isLiveRunning field, which starts true, and each click flips the field
 * and pushes the new value to the button.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for DualCameraFirstCalibrationStepControl.xaml
    /// </summary>
    public partial class DualCameraFirstCalibrationStepControl
        : ExtendedUserControl
    {
        #region MemberData
        private bool isLiveRunning;
        #endregion

        #region Constructors
        public DualCameraFirstCalibrationStepControl()
        {
            InitializeComponent();
            // Both assignments must follow InitializeComponent, because thisAnimatedStopButton
            // exists only once the XAML has been loaded.
            this.isLiveRunning = true;
            this.thisAnimatedStopButton.IsStarted = true;
        }
        #endregion

        #region Methods
        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            this.isLiveRunning = !this.isLiveRunning;

            this.thisAnimatedStopButton.IsStarted = this.isLiveRunning;
        }
        #endregion
    }
}
