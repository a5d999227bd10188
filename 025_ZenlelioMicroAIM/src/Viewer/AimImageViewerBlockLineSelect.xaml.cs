/*
 * Plain UserControl; the constructor only loads its XAML layout.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

public partial class AimImageViewerBlockLineSelect : UserControl {
	public AimImageViewerBlockLineSelect() {
		InitializeComponent();
	}
}
