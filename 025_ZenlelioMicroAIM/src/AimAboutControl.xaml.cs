namespace Zenlelio.Micro.AIM;

using System.Windows.Controls;

/// <summary>
/// Interaction logic for AimAboutControl.xaml
/// </summary>
public partial class AimAboutControl : System.Windows.Controls.UserControl
{
	/// <summary>
	/// About panel; no behaviour beyond loading its XAML.
	/// </summary>
	public AimAboutControl()
	{
		InitializeComponent();
	}
}
