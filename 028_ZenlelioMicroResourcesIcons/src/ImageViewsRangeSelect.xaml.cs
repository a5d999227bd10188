using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ImageViewsRangeSelect.xaml
	/// </summary>
	public partial class ImageViewsRangeSelect : ContentControl
	{
		public ImageViewsRangeSelect()
		{
			// InitializeComponent loads the bundled layout; without it the range select icon stays
			// blank.
			this.InitializeComponent();
		}
	}
}
