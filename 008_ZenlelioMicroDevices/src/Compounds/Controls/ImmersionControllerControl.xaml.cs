/*
 * Code-behind for the immersion controller panel. Its constructor only builds the control's
 * content from the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.Devices.Compounds.Controls
{
    /// <summary>
    /// Interaction logic for ImmersionControllerControl.xaml
    /// </summary>
    public partial class ImmersionControllerControl : ExtendedUserControl
    {
        public ImmersionControllerControl()
        {
            InitializeComponent();
        }
    }
}
