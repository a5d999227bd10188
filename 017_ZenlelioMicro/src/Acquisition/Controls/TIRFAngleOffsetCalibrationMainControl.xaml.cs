// Added (absent from the first commit, markup and code-behind): the main control of the TIRF offset calibration wizard (TIRFOffsetCalibrationWizard hands its type to WizardBase);
// the plainest view, nothing names its content.
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	public partial class TIRFAngleOffsetCalibrationMainControl : ExtendedUserControl
	{
		public TIRFAngleOffsetCalibrationMainControl()
		{
			this.InitializeComponent();
		}
	}
}
