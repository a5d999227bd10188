using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for OpenImagesDelete.xaml
	/// </summary>
	public partial class OpenImagesDelete : ContentControl
	{
		public OpenImagesDelete()
		{
			// InitializeComponent loads the bundled layout; without it the delete icon renders
			// empty.
			this.InitializeComponent();
		}
	}
}
