/*
 * Code-behind for the AimProcessingFuncCorrelation user control; constructing it only runs
 * InitializeComponent, which builds the element tree declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimProcessingFuncCorrelation.xaml
    /// </summary>
    public partial class AimProcessingFuncCorrelation : UserControl
    {
        public AimProcessingFuncCorrelation()
        {
            InitializeComponent();
        }
    }
}
