/*
 * UserControl whose code-behind does nothing but load its XAML.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

public partial class AimImageViewerPointSelectControl : UserControl {
	public AimImageViewerPointSelectControl() {
		InitializeComponent();
	}
}
