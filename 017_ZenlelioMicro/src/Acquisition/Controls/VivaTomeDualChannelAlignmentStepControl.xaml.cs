/*
 * Code-behind for a dual channel alignment step view; the constructor only builds the tree
 * declared in XAML.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for VivaTomeDualChannelAlignmentStepControl.xaml
	/// </summary>
	public partial class VivaTomeDualChannelAlignmentStepControl : ExtendedUserControl
	{
		public VivaTomeDualChannelAlignmentStepControl()
			: base()
		{
			this.InitializeComponent();
		}
	}
}
