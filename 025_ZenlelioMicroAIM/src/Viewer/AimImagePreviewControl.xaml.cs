/*
 * Code-behind for the AimImagePreviewControl user control; the constructor only calls
 * InitializeComponent to load its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImagePreviewControl.xaml
    /// </summary>
    public partial class AimImagePreviewControl : UserControl
    {
        public AimImagePreviewControl()
        {
            InitializeComponent();
        }
    }
}
