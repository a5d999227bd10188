/*
 * Code-behind for the beam-path user control, which only loads its XAML; the Zis attributes mark
 * it as supporting advanced mode but not info, and assign its toolheader icon type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

using Zenlelio.Micro.Controls;
using Zenlelio.Micro.GUI;

using Zenlelio.Micro.Win32;
using Zenlelio.Micro.Interface;


namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for AimBeamPathControl.xaml
	/// </summary>
	[ZisSupportsAdvancedMode(true)]
	[ZisSupportsInfo(false)]
    [ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderPathofLight))]
	public partial class AimBeamPathControl : UserControl
	{
		public AimBeamPathControl()
		{
			this.InitializeComponent();
		}
	}
}
