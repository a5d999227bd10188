// Added (absent from the first commit, markup and code-behind): the view of the TIRF calibration wizard's filterset and laser line step (FiltersetSelectionStep);
// the plainest view, nothing names its content.
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	public partial class FiltersetSelectionControl : ExtendedUserControl
	{
		public FiltersetSelectionControl()
		{
			this.InitializeComponent();
		}
	}
}
