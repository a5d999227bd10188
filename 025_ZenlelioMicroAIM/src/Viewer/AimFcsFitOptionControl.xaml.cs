using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimFcsFitOptionControl.xaml
    /// </summary>
    public partial class AimFcsFitOptionControl : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimFcsFitOptionControl()
        {
            // The fit options panel is defined in XAML; this only loads it.
            InitializeComponent();
        }
    }
}
