using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerFrapControl.xaml
	/// </summary>
	public partial class AimImageViewerFrapControl : UserControl
	{
		/// <summary>
		/// Loads the layout defined in the XAML file.
		/// </summary>
		public AimImageViewerFrapControl()
		{
			this.InitializeComponent();
		}
	}
}
