/*
 * A user control whose layout comes from its markup. It is tagged with info, advanced-mode and
 * toolheader-icon attributes and contains no logic of its own.
 */
using System.Windows;


using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for AcquisitionControl.xaml
	/// </summary>
    [ZisSupportsInfo(false), 
	ZisSupportsAdvancedMode(true),
	ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderExtendedParameters))]
    public partial class AimAcquisitionControl : System.Windows.Controls.UserControl
    {
        public AimAcquisitionControl()
        {            
            this.InitializeComponent();
        }
    }
    
}
