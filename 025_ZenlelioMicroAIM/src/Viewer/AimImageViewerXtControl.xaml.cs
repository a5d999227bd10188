using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerXtControl.xaml
	/// </summary>
	public partial class AimImageViewerXtControl : UserControl
	{
		public AimImageViewerXtControl()
		{
			// The markup declares no content, so the control starts empty.
			this.InitializeComponent();
		}
	}

}
