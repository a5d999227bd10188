/*
 * Code-behind for a channel setup step view; the class adds nothing beyond loading its
 * XAML-declared tree.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for VivaTomeChannelSetupStepControl.xaml
	/// </summary>
	public partial class VivaTomeChannelSetupStepControl : ExtendedUserControl
	{
		public VivaTomeChannelSetupStepControl() : base()
		{
			this.InitializeComponent();
		}
	}
}
