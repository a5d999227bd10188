using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for PathofLightMirrorLeft.xaml
	/// </summary>
	public partial class PathofLightMirrorLeft : UserControl
	{
		public PathofLightMirrorLeft()
		{
			// InitializeComponent loads the bundled layout; without it the left mirror icon
			// renders empty.
			this.InitializeComponent();
		}
	}
}
