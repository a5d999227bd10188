using System.Windows;
using System.Windows.Controls;
using Milestone.Libraries;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Configuration;
using Zenlelio.Micro.AIM.GUI.Blocks;
using Zenlelio.Micro.ProgramControl.Subsystems.ExperimentValidation;
using Zenlelio.Micro.Interface.Dll;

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
