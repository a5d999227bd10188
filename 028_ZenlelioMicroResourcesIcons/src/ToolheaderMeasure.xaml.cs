using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ToolheaderMeasure.xaml
	/// </summary>
	public partial class ToolheaderMeasure : ContentControl
	{
		public ToolheaderMeasure()
		{
			// InitializeComponent loads the bundled layout; without it the measure header icon
			// stays blank.
			this.InitializeComponent();
		}
	}
}
