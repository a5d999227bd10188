using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerUnmixingControl.xaml
	/// </summary>
	public partial class AimImageViewerUnmixingControl : UserControl
	{
		/// <summary>
		/// The markup declares no content, so the control starts empty.
		/// </summary>
		public AimImageViewerUnmixingControl()
		{
			this.InitializeComponent();
		}
	}

}
