/*
 * Code-behind for the AimFcsCoincidenceOptionControl user control in the Viewer namespace; its
 * constructor only invokes InitializeComponent to load the XAML content.
 */
using System.Windows.Controls;
using Zenlelio.Micro.AIM.GUI;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimFcsCoincidenceOptionControl.xaml
    /// </summary>
    public partial class AimFcsCoincidenceOptionControl : UserControl
    {
        public AimFcsCoincidenceOptionControl()
        {
            InitializeComponent();
        }
    }
}
