/*
 * Defines four tile-region setup panels. Three of them only load their XAML. The options panel
 * looks up the tiles view model once and caches it. Whenever that panel becomes hidden, it calls
 * ResetOverlayContour on the view model.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for TileRegionSetupByPredefinedControl.xaml
    /// </summary>
    public partial class TileRegionSetupByPredefinedControl : ExtendedUserControl
    {
        public TileRegionSetupByPredefinedControl()
            : base()
        {
            this.InitializeComponent();
        }
    }

    public partial class TileRegionSetupBySampleCarrierControl : ExtendedUserControl
    {
        public TileRegionSetupBySampleCarrierControl()
            : base()
        {
            this.InitializeComponent();
        }
    }

    public partial class TileRegionSetupByShapeControl : ExtendedUserControl
    {
        public TileRegionSetupByShapeControl()
            : base()
        {
            this.InitializeComponent();
        }
    }

    public partial class TileRegionSetupOptionsControl : ExtendedUserControl
    {
        /// <summary>
        /// Cached view model, filled on first use of the TilesViewModel property below.
        /// </summary>
        TilesViewModel tilesViewModel = null;

        public TileRegionSetupOptionsControl()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Retrieve the tiles viewmodel datacontext.
        /// </summary>
        TilesViewModel TilesViewModel
        {
            get
            {
                // A null lookup result is not cached, so the lookup runs again on the next access.
                if (this.tilesViewModel == null)
                    this.tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();

                return this.tilesViewModel;
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only hiding the panel has an effect: the overlay contour is reset, and showing the
            // panel does nothing.
            if (this.IsVisible == false)
                this.TilesViewModel.ResetOverlayContour();
        }
    }
}
