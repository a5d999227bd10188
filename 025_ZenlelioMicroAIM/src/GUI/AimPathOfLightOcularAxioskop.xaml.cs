using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.AIM.GUI;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimPathOfLightOcularAxioskop.xaml
    /// </summary>
    public partial class AimPathOfLightOcularAxioskop : UserControl
    {
        /// <summary>
        /// Creates a new Control instance.
        /// </summary>
        public AimPathOfLightOcularAxioskop()
        {
            // Loads the ocular light path panel from XAML; no state is kept here.
            InitializeComponent();
        }
    }
}
