using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    /// <summary>
    /// Interaction logic for CameraPostProcessingControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class CameraPostProcessingControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public CameraPostProcessingControl()
        {
            this.InitializeComponent();
        }

    }
}
