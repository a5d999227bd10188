/*
 * Plain UserControl whose constructor only loads its XAML.
 */
namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

public partial class AimImageViewerFcsControl : UserControl
{
	public AimImageViewerFcsControl()
	{
		InitializeComponent();
	}
}
