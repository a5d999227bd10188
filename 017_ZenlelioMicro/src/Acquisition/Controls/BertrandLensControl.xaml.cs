// Added (absent from the first commit, markup and code-behind): the view of the TIRF calibration wizard's Bertrand lens step (BertrandLensStep);
// the plainest view, nothing names its content.
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	public partial class BertrandLensControl : ExtendedUserControl
	{
		public BertrandLensControl()
		{
			this.InitializeComponent();
		}
	}
}
