/*
 * Code-behind for the image playback options panel: it only loads its XAML layout, so its
 * behaviour comes from the markup and from the ExtendedUserControl base class.
 */
namespace CyriTix.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.CoreControls;

    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;

    using Diag = System.Diagnostics;

    /// <summary>
    /// Interaction logic for ImageGeneralPlayerOptionsControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class ImageGeneralPlayerOptionsControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of ImageGeneralPlayerOptionsControl
        /// </summary>
        public ImageGeneralPlayerOptionsControl()
        {
            // Builds the visual content declared in the XAML, and nothing else runs at
            // construction.
            this.InitializeComponent();
        }

        #endregion

    }
}
