using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for MiscellaneousOpenFolder.xaml
	/// </summary>
	public partial class MiscellaneousOpenFolder : ContentControl
	{
		public MiscellaneousOpenFolder()
		{
			// InitializeComponent loads the bundled layout; skipping it leaves the open-folder
			// icon blank.
			this.InitializeComponent();
		}
	}
}
