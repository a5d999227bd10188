using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using Zenlelio.Micro.AIM.Utilities;
using Zenlelio.Micro.CLA.Data;
using Zenlelio.Micro.CLA.Data.Physics;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.FcsSystem;
using Zenlelio.Micro.ImageUI;
using Zenlelio.Micro.ImageUI.Service;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.UI;
using Zenlelio.Micro.UI.Choreography;
using Zenlelio.Micro.UI.Service;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for FcsXYZScanControl.xaml
	/// </summary>
    [ObbevikSupportsInfo(false),
	ObbevikSupportsAdvancedMode(true),
	ObbevikIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderZStack))]
    public partial class AimFcsXYZScanControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Attributes mark this panel as advanced-capable with no info view, and the XAML supplies
        /// its content.
        /// </summary>
        public AimFcsXYZScanControl()
        {            
            this.InitializeComponent();
        }
    }
}
