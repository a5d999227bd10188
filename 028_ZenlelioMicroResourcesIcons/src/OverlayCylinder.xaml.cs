using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for OverlayCylinder.xaml
	/// </summary>
	public partial class OverlayCylinder : UserControl
	{
		public OverlayCylinder()
		{
			// InitializeComponent loads the bundled layout; without it the cylinder overlay icon
			// is empty.
			this.InitializeComponent();
		}
	}
}
