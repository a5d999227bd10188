using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerSplitXtControl.xaml
	/// </summary>
	public partial class AimImageViewerSplitXtControl : UserControl
	{
		public AimImageViewerSplitXtControl()
		{
			// The markup declares no content, so the control starts empty.
			this.InitializeComponent();
		}
	}

}
