// Added (absent from the first commit, markup and code-behind): the view of the TIRF calibration wizard's intensity step (IntensityAndLocalizationStep);
// the plainest view, nothing names its content.
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	public partial class IntensityAndLocalizationControl : ExtendedUserControl
	{
		public IntensityAndLocalizationControl()
		{
			this.InitializeComponent();
		}
	}
}
