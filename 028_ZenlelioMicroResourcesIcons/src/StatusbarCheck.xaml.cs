using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for StatusbarCheck.xaml
	/// </summary>
	public partial class StatusbarCheck :UserControl
	{
		public StatusbarCheck()
		{
			// InitializeComponent loads the bundled layout; without it the check mark renders
			// empty.
			InitializeComponent();
		}
	}
}
