using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerLineScanControl.xaml
    /// </summary>
    public partial class AimImageViewerLineScanControl : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimImageViewerLineScanControl()
        {
            // The line scan layout comes from XAML; no logic is added here.
            this.InitializeComponent();
        }
    }
}
