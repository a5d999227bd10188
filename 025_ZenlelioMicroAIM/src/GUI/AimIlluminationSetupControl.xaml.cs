/*
 * Code-behind for a user control tagged with ZisIcon(typeof(ToolheaderIlluminationSetup)),
 * ZisSupportsInfo(false) and ZisSupportsAdvancedMode(true); the constructor only calls
 * InitializeComponent to build the markup-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interface;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimIlluminationSetupControl.xaml
    /// </summary>
    [ZisIcon(typeof(ToolheaderIlluminationSetup))]
    [ZisSupportsInfo(false), ZisSupportsAdvancedMode(true)]
    public partial class AimIlluminationSetupControl : UserControl
    {
        public AimIlluminationSetupControl()
        {
            InitializeComponent();
        }
    }
}
