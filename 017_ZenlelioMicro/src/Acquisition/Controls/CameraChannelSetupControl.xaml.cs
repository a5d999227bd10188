// Added (absent from the first commit, markup and code-behind): the channel details of a camera channel
// (TrackDetectionModeUiFactory shows it for a CameraFrameSetup); the plainest view, nothing names its content.
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
  public partial class CameraChannelSetupControl : UserControl
  {
    public CameraChannelSetupControl()
    {
      InitializeComponent();
    }
  }
}
