using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for OverlayLine.xaml
	/// </summary>
	public partial class OverlayLine : UserControl
	{
		public OverlayLine()
		{
			// InitializeComponent loads the bundled layout; without it the line overlay icon is
			// empty.
			this.InitializeComponent();
		}
	}
}
