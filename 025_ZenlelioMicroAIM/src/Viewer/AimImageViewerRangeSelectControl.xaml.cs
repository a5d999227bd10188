/*
 * Plain UserControl whose constructor only loads its XAML layout.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

public partial class AimImageViewerRangeSelectControl : System.Windows.Controls.UserControl {
	public AimImageViewerRangeSelectControl() {
		InitializeComponent();
	}
}
