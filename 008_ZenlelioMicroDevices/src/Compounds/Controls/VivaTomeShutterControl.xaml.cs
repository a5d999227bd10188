/*
 * Code-behind for a user control with no logic of its own; its content and bindings come from the
 * XAML, which the constructor loads through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for VivaTomeShutterControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class VivaTomeShutterControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public VivaTomeShutterControl()
        {
            InitializeComponent();
        }
    }
}
