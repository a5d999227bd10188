// Added (absent from the first commit, markup and code-behind): the view of the TIRF calibration wizard's execute step (ExecuteCalibrationStep);
// the plainest view, nothing names its content.
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	public partial class ExecuteCalibrationControl : ExtendedUserControl
	{
		public ExecuteCalibrationControl()
		{
			this.InitializeComponent();
		}
	}
}
