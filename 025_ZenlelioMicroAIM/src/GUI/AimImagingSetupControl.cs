/*
 * A markup-defined user control with no code beyond its constructor. Its attributes turn info
 * support off and advanced mode on, and add an imaging-setup icon.
 */
namespace Zenlelio.Micro.AIM.GUI
{
	/// <summary>
	/// Interaction logic for ImagingSetup.xaml
	/// </summary>
    [Zenlelio.Micro.Controls.ZisSupportsInfo(false)] 
    [Zenlelio.Micro.Controls.ZisSupportsAdvancedMode(true)]
    [Zenlelio.Micro.Controls.ZisIcon(typeof(Zenlelio.Micro.Resources.Icons.ToolheaderImagingSetup))]
    public partial class AimImagingSetupControl : System.Windows.Controls.UserControl
    {
        public AimImagingSetupControl()
        {            
            this.InitializeComponent();                       
        }        
    }   
}
