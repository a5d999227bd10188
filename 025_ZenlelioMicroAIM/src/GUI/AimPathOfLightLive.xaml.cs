/*
 * UserControl with no logic in code-behind; the constructor loads the XAML layout and nothing else
 * runs here.
 */
namespace Zenlelio.Micro.AIM.GUI;

using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.AIM;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

/// <summary>
/// Interaktionslogik für AimPathOfLightLive.xaml
/// </summary>
public partial class AimPathOfLightLive : UserControl
{
	public AimPathOfLightLive() {
		InitializeComponent();
	}

}
