using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources.Icons;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimFcsModelsControl.xaml
    /// </summary>
    [ZisIcon(typeof(ToolheaderModels))]
    [ZisSupportsAdvancedMode(true)]
    [ZisSupportsInfo(false)]
    public partial class AimFcsModelsControl : UserControl
    {

        /// <summary>
        /// Creates a new Control instance.
        /// </summary>
        public AimFcsModelsControl()
        {
            // Icon, advanced mode and info support are declared by the class attributes; the
            // constructor only loads the XAML.
            InitializeComponent();
        }


    }
}
