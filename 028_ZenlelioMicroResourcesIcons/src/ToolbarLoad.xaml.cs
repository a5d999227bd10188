using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ToolbarLoad.xaml
	/// </summary>
	public partial class ToolbarLoad : ContentControl
	{
		public ToolbarLoad()
		{
			// InitializeComponent loads the bundled layout; without it the load icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
