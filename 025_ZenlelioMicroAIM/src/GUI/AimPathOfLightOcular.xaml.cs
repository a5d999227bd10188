/*
 * UserControl whose only code-behind step is loading its XAML in the constructor.
 */
namespace Zenlelio.Micro.AIM.GUI;

using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.AIM;

public partial class AimPathOfLightOcular : UserControl
{
	public AimPathOfLightOcular() {
		InitializeComponent();
	}

}
