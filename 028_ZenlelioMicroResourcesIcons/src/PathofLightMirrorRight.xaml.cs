using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for PathofLightMirrorRight.xaml
	/// </summary>
	public partial class PathofLightMirrorRight : UserControl
	{
		public PathofLightMirrorRight()
		{
			// InitializeComponent loads the bundled layout; without it the right mirror icon
			// renders empty.
			this.InitializeComponent();
		}
	}
}
