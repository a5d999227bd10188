namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for ImageViewerCoLocalizationControl.xaml
	/// </summary>
	public partial class AimImageViewerCoLocalizationControl : System.Windows.Controls.UserControl
	{
		/// <summary>
		/// Loads the XAML for the colocalization viewer.
		/// </summary>
		public AimImageViewerCoLocalizationControl()
		{
			this.InitializeComponent();
		}
	}
}
