/*
 * Plain UserControl whose code does nothing but load its XAML.
 */
namespace Zenlelio.Micro.AIM.GUI;

using System.Windows.Controls;

using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

public partial class AimOlineRatioType1 : UserControl
{
	public AimOlineRatioType1() {
		InitializeComponent();
	}
}
