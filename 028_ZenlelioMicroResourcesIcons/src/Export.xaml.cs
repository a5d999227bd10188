using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for Export.xaml
	/// </summary>
	public partial class Export : Viewbox
	{
		public Export()
		{
			// As a Viewbox, the export drawing scales to the size the host assigns.
			this.InitializeComponent();
		}
	}
}
