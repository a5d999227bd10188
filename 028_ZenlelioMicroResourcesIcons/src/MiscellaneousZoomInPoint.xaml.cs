using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for MiscellaneousZoomInPoint.xaml
	/// </summary>
	public partial class MiscellaneousZoomInPoint : ContentControl
	{
		public MiscellaneousZoomInPoint()
		{
			// InitializeComponent loads the bundled layout; without it the zoom-in point icon
			// stays blank.
			this.InitializeComponent();
		}
	}
}
