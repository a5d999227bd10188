using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerLambdaCodedControl.xaml
	/// </summary>
	public partial class AimImageViewerLambdaCodedControl : UserControl
	{
		public AimImageViewerLambdaCodedControl()
		{
			// The markup declares no content, so this control starts empty.
			this.InitializeComponent();
		}
	}

}
