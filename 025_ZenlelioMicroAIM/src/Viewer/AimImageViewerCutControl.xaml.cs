using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerCutControl.xaml
    /// </summary>
    public partial class AimImageViewerCutControl : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimImageViewerCutControl()
        {
            // The cut view block is built in XAML; the constructor only loads it.
            InitializeComponent();
        }
    }
}
