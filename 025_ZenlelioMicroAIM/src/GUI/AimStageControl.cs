/*
 * A user control with no code beyond loading its markup. Attributes turn info support off and
 * advanced mode on, and add a stage toolheader icon.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using System.Windows;
using Zenlelio.Micro.UI;

namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for AIM_GUI_StageControl.xaml
	/// </summary>
    [ZisSupportsInfo(false), 
	ZisSupportsAdvancedMode(true),
	ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderStage))]
    public partial class AimStageControl : System.Windows.Controls.UserControl
    {
        public AimStageControl()
        {            
            this.InitializeComponent();
        }		        
    }
}
