/*
 * UserControl; its code-behind just loads the XAML layout.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

public partial class AimImageViewerLineSelectControl : UserControl {
	public AimImageViewerLineSelectControl() {
		InitializeComponent();
	}
}
