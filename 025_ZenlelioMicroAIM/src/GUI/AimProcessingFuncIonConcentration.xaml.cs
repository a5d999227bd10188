using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Resources.Icons;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimProcessingFuncIonConcentration.xaml
    /// </summary>
    public partial class AimProcessingFuncIonConcentration : UserControl
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AimProcessingFuncIonConcentration()
        {
            // The ion concentration panel is defined in XAML; this constructor only loads it.
            InitializeComponent();
        }
    }
}
