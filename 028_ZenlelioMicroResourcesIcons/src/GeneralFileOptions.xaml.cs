using System.Windows;
using System.Windows.Controls;


namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for GeneralFileOptions.xaml
	/// </summary>
	public partial class GeneralFileOptions : ContentControl
	{
		public GeneralFileOptions()
		{
			// InitializeComponent loads the bundled layout; without it this file options icon
			// stays blank.
			this.InitializeComponent();
		}
	}
}
