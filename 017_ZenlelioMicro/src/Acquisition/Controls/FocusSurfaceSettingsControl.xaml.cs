/*
 * Code-behind for a focus setting control whose content is all declared in XAML; the constructor
 * only builds that markup, and the attribute marks the control as supporting advanced mode.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for FocusSurfaceSettingsControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FocusSurfaceSettingsControl : ExtendedUserControl
    {   
        /// <summary>
        /// Initializes a new instance of the <see cref="FocusSurfaceSettingsControl"/> class.
        /// </summary>
        public FocusSurfaceSettingsControl()
        {
            this.InitializeComponent();
        }
    }
}
