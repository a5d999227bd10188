/*
 * Plain UserControl; the constructor only loads its XAML.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

public partial class AimImageViewerPointScanControl : UserControl
{
	public AimImageViewerPointScanControl() {
		InitializeComponent();
	}
}
