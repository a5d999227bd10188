/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Interaction logic for AimMessageBoxFrame.xaml
    /// </summary>
    public partial class AimMessageBoxFrame : UserControl
    {
        public AimMessageBoxFrame()
        {
            InitializeComponent();
        }
    }
}
