using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for ApplicationBarClose.xaml
	/// </summary>
	public partial class ApplicationBarClose : ContentControl
	{
		public ApplicationBarClose()
		{
			// InitializeComponent loads the bundled layout; without it the close icon shows
			// nothing.
			this.InitializeComponent();
		}
	}
}
