/*
 * Code-behind for a focus setting control defined in XAML; the constructor builds that markup and
 * nothing else, and the class is flagged as supporting advanced mode.
 */
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.CoreControls;
using System.Windows.Markup;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for FocusStrategyControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FocusStrategyControl : ExtendedUserControl
    {   
        /// <summary>
        /// Initializes a new instance of the <see cref="FocusStrategyControl"/> class.
        /// </summary>
        public FocusStrategyControl()
        {
            this.InitializeComponent();
        }
    }
}
