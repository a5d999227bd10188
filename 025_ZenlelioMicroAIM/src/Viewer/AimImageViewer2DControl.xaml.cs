/*
 * UserControl with no code-behind behaviour beyond the constructor loading its XAML layout.
 */
namespace Zenlelio.Micro.AIM.Viewer;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

/// <summary>
/// Interaction logic for AimImageViewer2DControl.xaml
/// </summary>
public partial class AimImageViewer2DControl : System.Windows.Controls.UserControl
{
	public AimImageViewer2DControl()
	{
		InitializeComponent();
	}
}
