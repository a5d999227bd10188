/*
 * Code-behind for a shading correction step view; the constructor only builds the element tree
 * declared in XAML.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for VivaTomeShadingCorrectionStepControl.xaml
	/// </summary>
	public partial class VivaTomeShadingCorrectionStepControl : ExtendedUserControl
	{
		public VivaTomeShadingCorrectionStepControl()
			: base()
		{
			this.InitializeComponent();
		}
	}
}
