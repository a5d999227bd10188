/*
 * Code-behind for a WPF user control; construction does nothing except load the control's XAML
 * layout via InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaktionslogik für AimPathOfLightOcularAxiovert.xaml
    /// </summary>
    public partial class AimPathOfLightOcularAxiovert : UserControl
    {
        public AimPathOfLightOcularAxiovert()
        {
            InitializeComponent();
        }
    }
}
