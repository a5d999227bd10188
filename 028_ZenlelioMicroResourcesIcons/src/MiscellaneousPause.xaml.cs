using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for MiscellaneousPause.xaml
	/// </summary>
	public partial class MiscellaneousPause : ContentControl
	{
		public MiscellaneousPause()
		{
			// InitializeComponent loads the bundled layout; without it the pause icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
