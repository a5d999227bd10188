/*
 * Code-behind for a split channel alignment step view; the constructor only builds the tree
 * declared in XAML.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
	/// <summary>
	/// Interaction logic for VivaTomeSplitChannelAlignmentStepControl.xaml
	/// </summary>
	public partial class VivaTomeSplitChannelAlignmentStepControl : ExtendedUserControl
	{
		public VivaTomeSplitChannelAlignmentStepControl()
			: base()
		{
			this.InitializeComponent();
		}
	}
}
