using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.Controls;


namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimFcsCarrierPositionControl.xaml
    /// </summary>
	[ZisSupportsAdvancedMode(true)]
	[ZisSupportsInfo(false)]
    [ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderCarrierPosition))]
    public partial class AimFcsCarrierPositionControl : UserControl
    {
        public AimFcsCarrierPositionControl()
        {
            InitializeComponent();

            // Lets keyboard input reach Windows Forms controls hosted in WPF windows.
            System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();
        }
        
        #region Pop-up handling

        /// <summary>
        /// When the pop-up window closes (by clicking outside the pop-up window or
        /// clicking the close button), we need to uncheck the button that opens it.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event data</param>
        public void OnPopupClose(object sender, RoutedEventArgs e)
        {
            // Keeps the toggle in step with the pop-up when it closes without the toggle being
            // clicked.
            CameraToggleButton.IsChecked = false;
        }

        #endregion
    }
}
