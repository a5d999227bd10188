using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for MiscellaneousPlayerEnd.xaml
	/// </summary>
	public partial class MiscellaneousPlayerEnd : ContentControl
	{
		public MiscellaneousPlayerEnd()
		{
			// InitializeComponent loads the bundled layout; without it the player end icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
