/*
 * A user control built entirely by InitializeComponent from its markup. Its attributes set info
 * support off, advanced mode on, and a z-stack toolheader icon.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for FcsXYZScanControl.xaml
	/// </summary>
    [ZisSupportsInfo(false),
	ZisSupportsAdvancedMode(true),
	ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderZStack))]
    public partial class AimFcsXYZScanControl : System.Windows.Controls.UserControl
    {
        public AimFcsXYZScanControl()
        {            
            this.InitializeComponent();
        }
    }
}
