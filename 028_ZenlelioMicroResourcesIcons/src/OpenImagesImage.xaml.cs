using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for OpenImagesImage.xaml
	/// </summary>
	public partial class OpenImagesImage : ContentControl
	{
		public OpenImagesImage()
		{
			// InitializeComponent loads the bundled layout; without it the image icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
