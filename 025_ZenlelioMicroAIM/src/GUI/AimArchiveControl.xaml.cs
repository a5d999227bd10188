/*
 * Code-behind for a user control tagged with ZisSupportsInfo(false) and
 * ZisSupportsAdvancedMode(false); its constructor only loads the XAML content via
 * InitializeComponent.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimArchiveControl.xaml
    /// </summary>
    [ZisSupportsInfo(false), ZisSupportsAdvancedMode(false)]
    public partial class AimArchiveControl : UserControl
    {
        public AimArchiveControl()
        {
            InitializeComponent();
        }
    }
}
