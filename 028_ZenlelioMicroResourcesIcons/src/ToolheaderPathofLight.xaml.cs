using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ToolheaderPathofLight.xaml
	/// </summary>
	public partial class ToolheaderPathofLight : UserControl
	{
		public ToolheaderPathofLight()
		{
			// InitializeComponent loads the bundled layout; without it this tool header icon stays
			// blank.
			this.InitializeComponent();
		}
	}
}
