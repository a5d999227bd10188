/*
 * Code-behind for a WPF user control; the constructor's only step is loading the XAML layout
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.AIM.GUI
{
    /// <summary>
    /// Interaktionslogik für AimProcessingFuncCopyChannel.xaml
    /// </summary>
    public partial class AimProcessingFuncCopyChannel : UserControl
    {
        public AimProcessingFuncCopyChannel()
        {
            InitializeComponent();
        }
    }
}
