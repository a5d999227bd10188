/*
 * UserControl whose constructor only loads its XAML; the class attributes give it an icon type,
 * advanced-mode support and no info support.
 */
namespace Zenlelio.Micro.AIM.GUI;

using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Resources.Icons;

[ZisIcon(typeof(ToolheaderInformationOnExperiment))]
[ZisSupportsAdvancedMode(true)]
[ZisSupportsInfo(false)]
public partial class AimInformationOnExperimentControl : UserControl
{
	public AimInformationOnExperimentControl() {
		InitializeComponent();
	}

}
