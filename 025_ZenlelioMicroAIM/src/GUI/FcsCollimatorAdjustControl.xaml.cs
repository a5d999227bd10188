using System.Windows.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for FcsCollimatorAdjustControl.xaml
    /// </summary>
    public partial class FcsCollimatorAdjustControl : UserControl
    {

        /// <summary>
        /// Creates a new Control instance.
        /// </summary>
        public FcsCollimatorAdjustControl()
        {
            // The collimator adjust panel is fully defined in XAML.
            InitializeComponent();
        }

    }
}
