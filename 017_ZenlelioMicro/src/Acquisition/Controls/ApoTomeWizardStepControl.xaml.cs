/*
 * Code-behind for a wizard step view; the constructor only builds the element tree declared in its
 * XAML.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for ApoTomeWizardStepControl.xaml
	/// </summary>
	public partial class ApoTomeWizardStepControl : ExtendedUserControl
	{
		public ApoTomeWizardStepControl() : base()
		{
			this.InitializeComponent();
		}
	}
}
