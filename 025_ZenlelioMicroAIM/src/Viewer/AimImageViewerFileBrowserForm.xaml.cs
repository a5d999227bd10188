using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for FileBrowserForm.xaml
	/// </summary>
	public partial class AimImageViewerFileBrowserForm : UserControl
	{
		/// <summary>
		/// Loads the file browser form layout from XAML.
		/// </summary>
		public AimImageViewerFileBrowserForm()
		{
			this.InitializeComponent();
		}
	}
}
