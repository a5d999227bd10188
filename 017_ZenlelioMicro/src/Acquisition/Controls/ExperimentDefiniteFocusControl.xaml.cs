/*
 * Code-behind for a focus setting control that holds no logic of its own; the constructor builds
 * the XAML markup and the attribute marks the control as usable in advanced mode.
 */
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ExperimentDefiniteFocusControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class ExperimentDefiniteFocusControl : ExtendedUserControl
    {   
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentDefiniteFocusControl"/> class.
        /// </summary>
        public ExperimentDefiniteFocusControl()
        {
            this.InitializeComponent();
        }
    }
}
