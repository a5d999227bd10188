namespace Zenlelio.Micro.AIM.Viewer;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for AimImageViewer3DControl.xaml
/// </summary>
public partial class AimImageViewer3DControl : System.Windows.Controls.UserControl
{
	/// <summary>
	/// 3D viewer panel; no behaviour beyond loading its XAML.
	/// </summary>
	public AimImageViewer3DControl()
	{
		InitializeComponent();
	}
}
