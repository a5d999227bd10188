/*
 * Code-behind for a hardware setup step view; the class adds nothing beyond loading its
 * XAML-declared tree.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for VivaTomeHardwareSetupStepControl.xaml
	/// </summary>
	public partial class VivaTomeHardwareSetupStepControl : ExtendedUserControl
	{
		public VivaTomeHardwareSetupStepControl() : base()
		{
			this.InitializeComponent();
		}
	}
}
