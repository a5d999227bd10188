/*
 * UserControl whose code-behind only loads its XAML layout.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

public partial class AimImageViewerBlockCut : UserControl
{
	public AimImageViewerBlockCut() {
		InitializeComponent();
	}
}
