using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ToolheaderApoTome.xaml
	/// </summary>
	public partial class ToolheaderApoTome : UserControl
	{
		public ToolheaderApoTome()
		{
			// InitializeComponent loads the bundled layout; without it this header icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
