using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for OpenImagesReport.xaml
	/// </summary>
	public partial class OpenImagesReport : ContentControl
	{
		public OpenImagesReport()
		{
			// InitializeComponent loads the bundled layout; without it this report icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
