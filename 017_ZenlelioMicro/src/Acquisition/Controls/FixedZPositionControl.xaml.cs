/*
 * Code-behind for a focus setting control whose content comes entirely from XAML; the constructor
 * builds that markup, and the class is flagged as supporting advanced mode.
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
    /// Interaction logic for FixedZPositionControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class FixedZPositionControl : ExtendedUserControl
    {   
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedZPositionControl"/> class.
        /// </summary>
        public FixedZPositionControl()
        {
            this.InitializeComponent();
        }
    }
}
