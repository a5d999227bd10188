/*
 * Code-behind for the AimProcessingFuncMaximumIntensity user control; its constructor solely calls
 * InitializeComponent to create the XAML-declared elements.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaction logic for AimProcessingFuncMaximumIntensity.xaml
    /// </summary>
    public partial class AimProcessingFuncMaximumIntensity : UserControl
    {
        public AimProcessingFuncMaximumIntensity()
        {
            InitializeComponent();
        }
    }
}
