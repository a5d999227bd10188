/*
 * Code-behind that only loads the XAML; the Zis attributes declare support for the enabled state
 * and advanced mode, no info support, and a Z-stack toolheader icon.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
	using Controls;

	/// <summary>
	/// Interaktionslogik für AimZStackControl.xaml
	/// </summary>
	[ZisSupportsEnabled(true)]
	[ZisSupportsAdvancedMode(true)]
	[ZisSupportsInfo(false)]
    [ZisIcon(typeof(Resources.Icons.ToolheaderZStack))]
	public partial class AimZStackControl : UserControl
	{
		public AimZStackControl()
		{
			this.InitializeComponent();
        }
	}
}
