using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM.Viewer
{
    /// <summary>
    /// Defines the image information block.
    /// </summary>
    public partial class AimImageViewerImageInformation : UserControl
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public AimImageViewerImageInformation()
        {
            // Loads the image information layout from XAML; no code-behind state is kept.
            this.InitializeComponent();
        }
    }
}
