using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ImageViews3DView.xaml
	/// </summary>
	public partial class ImageViews3DView : ContentControl
	{
		public ImageViews3DView()
		{
			// InitializeComponent loads the bundled layout; without it the 3D view icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
