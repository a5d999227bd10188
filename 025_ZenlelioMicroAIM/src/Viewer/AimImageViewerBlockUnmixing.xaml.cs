using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Interaction logic for AimImageViewerBlockUnmixing.xaml
    /// </summary>
    public partial class AimImageViewerBlockUnmixing : UserControl
    {
        /// <summary>
        /// Creates a new Block instance.
        /// </summary>
        public AimImageViewerBlockUnmixing()
        {
            // All layout and behaviour of the unmixing block come from its XAML; this class only
            // loads it.
            InitializeComponent();
        }
    }
}
