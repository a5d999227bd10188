using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ImageViews2DView.xaml
	/// </summary>
	public partial class ImageViews2DView : ContentControl
	{
		public ImageViews2DView()
		{
			// InitializeComponent loads the bundled layout; without it the 2D view icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
