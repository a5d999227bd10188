/*
 * Clears the tiles view model's overlay contour whenever this setup options panel stops being
 * visible, using a view model that is found lazily and then cached.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class SingleTileRegionSetupOptionsControl : ExtendedUserControl
    {
        #region private fields

        /// <summary>
        /// Cache filled on the first read of TilesViewModel.
        /// </summary>
        private TilesViewModel tilesViewModel;

        #endregion

        #region public constructor
        public SingleTileRegionSetupOptionsControl()
        {
            InitializeComponent();
        }
        #endregion
        
        #region private properties
        
        /// <summary>
        /// Looks the view model up when it is first needed and keeps it; a null result is retried
        /// on the next read.
        /// </summary>
        private TilesViewModel TilesViewModel
        {
            get
            {
                if (this.tilesViewModel == null)
                {
                    this.tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
                }
                return this.tilesViewModel;
            }
        }

        #endregion

        #region private event handler
        /// <summary>
        /// Reads IsVisible rather than the event args; hiding the panel, including through a hidden
        /// parent, resets the contour, while becoming visible does nothing.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!this.IsVisible)
            {
                TilesViewModel.ResetOverlayContour();
            }
        }
        #endregion
    }
}
