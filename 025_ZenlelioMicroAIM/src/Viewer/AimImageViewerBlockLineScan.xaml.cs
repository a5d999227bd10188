using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.Viewer
{
	/// <summary>
	/// Interaction logic for AimImageViewerBlockLineScan.xaml
	/// </summary>
	public partial class AimImageViewerBlockLineScan : UserControl
	{
		/// <summary>
		/// Loads the line scan layout defined in the XAML file.
		/// </summary>
		public AimImageViewerBlockLineScan()
		{
			this.InitializeComponent();
		}
	}
}
