/*
 * Code-behind for a user control marked ZisSupportsInfo(false) and ZisSupportsAdvancedMode(false);
 * the constructor chains to the UserControl base and then loads the XAML content.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimGalleryControl.xaml
    /// </summary>
    [ZisSupportsInfo(false), ZisSupportsAdvancedMode(false)]
    public partial class AimGalleryControl : UserControl
    {
        public AimGalleryControl()
            : base()
        {
            InitializeComponent();
        }
    }
}
