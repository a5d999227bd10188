using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ToolbarPaste.xaml
	/// </summary>
	public partial class ToolbarPaste : UserControl
	{
		public ToolbarPaste()
		{
			// InitializeComponent loads the bundled layout; without it the paste icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
