// Added (absent from the first commit, markup and code-behind): the view of the TIRF calibration wizard's camera ROI step (CameraROIStep);
// the plainest view, nothing names its content.
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	public partial class CameraROIControl : ExtendedUserControl
	{
		public CameraROIControl()
		{
			this.InitializeComponent();
		}
	}
}
