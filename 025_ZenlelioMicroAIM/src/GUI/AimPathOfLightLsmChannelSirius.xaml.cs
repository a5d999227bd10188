using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources.Icons;


namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimPathOfLightLsmChannelSirius.xaml
    /// </summary>
    public partial class AimPathOfLightLsmChannelSirius : UserControl
    {
        /// <summary>
        /// Create a new Display control.
        /// </summary>
        public AimPathOfLightLsmChannelSirius()
        {
            // The channel panel is fully defined in XAML; this constructor only loads it.
            InitializeComponent();
        }
    }
}
