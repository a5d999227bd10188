using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for OpenImagesSpot.xaml
	/// </summary>
	public partial class OpenImagesSpot : ContentControl
	{
		public OpenImagesSpot()
		{
			// InitializeComponent loads the bundled layout; without it the spot icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
