/*
 * Code-behind for a WPF user control; its constructor builds the markup-defined visual tree by
 * calling InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;


namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaktionslogik für AimPathOfLightLsmUnmixing.xaml
    /// </summary>
    public partial class AimPathOfLightLsmUnmixing : UserControl
    {
        public AimPathOfLightLsmUnmixing()
        {
            InitializeComponent();
        }
    }
}
