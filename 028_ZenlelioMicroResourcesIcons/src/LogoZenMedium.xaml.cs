using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for LogoZenMedium.xaml
	/// </summary>
	public partial class LogoZenMedium : ContentControl
	{
		public LogoZenMedium()
		{
			// InitializeComponent loads the bundled layout; without it this logo shows no drawing.
			this.InitializeComponent();
		}
	}
}
