/*
 * Code-behind for a factor calculation step view; the constructor only builds the element tree
 * declared in XAML.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for VivaTomeFactorCalculationStepControl.xaml
	/// </summary>
	public partial class VivaTomeFactorCalculationStepControl : ExtendedUserControl
	{
		public VivaTomeFactorCalculationStepControl()
			: base()
		{
			this.InitializeComponent();
		}
	}
}
