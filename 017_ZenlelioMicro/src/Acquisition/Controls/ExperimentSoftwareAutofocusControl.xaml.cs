/*
 * Code-behind for one of the focus setting controls: its layout and bindings are defined in XAML,
 * the constructor only builds that markup, and the class is marked as supporting advanced mode.
 */
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.ViewModels;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ExperimentSoftwareAutofocusControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class ExperimentSoftwareAutofocusControl : ExtendedUserControl
    {   
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentSoftwareAutofocusControl"/> class.
        /// </summary>
        public ExperimentSoftwareAutofocusControl()
        {
            this.InitializeComponent();
        }
    }
}
