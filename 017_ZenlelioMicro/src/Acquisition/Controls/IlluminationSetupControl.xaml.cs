/*
 * Code-behind for the illumination setup control, marked as supporting advanced mode; the
 * constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for IlluminationSetupControl.xaml
    /// </summary>
    [Zenlelio.Micro.Reflection.SupportsAdvancedMode(true)]
    public partial class IlluminationSetupControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        public IlluminationSetupControl()
        {
            this.InitializeComponent();
        }
    }
}
