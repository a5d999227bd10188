using System.Windows;

using Zenlelio.Micro.AIM.SignalInterface;

using Zenlelio.Micro.UI.Service;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CLA.Data;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.AIM.Utilities;
using Zenlelio.Micro.UI.Utilities;

using Zenlelio.Micro.Usa.DataFormats;
using Zenlelio.Micro.ImageUI;
using Zenlelio.Micro.Acquisition.Service;
using Zenlelio.Micro.LSM.Service;
using Zenlelio.Micro.ImageUI.Service;
using Zenlelio.Micro.UI.Choreography;
using Zenlelio.Micro.ImageUI.Control;
using Zenlelio.Micro.Microscope.Service;
using Zenlelio.Micro.CLA.Data.Physics;
using Zenlelio.Micro.Usa.DataFormats.Meta;
using Zenlelio.Micro.CLA.Data.Physics.AcquisitionMode;
using Zenlelio.Micro.AIM.Utilities.FillCombo;
using Zenlelio.Micro.AIM.ImageUI;
using Zenlelio.Micro.ImageUI.Utilities;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for AcquisitionControl.xaml
	/// </summary>
    [ObbevikSupportsInfo(false), 
	ObbevikSupportsAdvancedMode(true),
	ObbevikIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderExtendedParameters))]
    public partial class AimAcquisitionControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The acquisition panel supports advanced mode but has no info view. The constructor only
        /// loads the XAML, which defines all fields and bindings.
        /// </summary>
        public AimAcquisitionControl()
        {            
            this.InitializeComponent();
        }
    }
    
}
