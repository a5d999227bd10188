/*
 * Panel that limits the stage area in which tile regions may be scanned and recomputes the tiles
 * of the selected regions. On load it takes the TilesViewModel from its DataContext and copies the
 * sample holder's allowed scan area into four min/max values and a check box. The update command
 * writes these back as a Rect, or as Rect.Empty when the box is unchecked. Both commands do
 * nothing unless loading has found a TilesViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for TilesInternalsControl.xaml
    /// </summary>
    public partial class TilesInternalsControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
        #region public static instance

        /// <summary>
        /// The defaults span -60000 to 60000 in X and -40000 to 40000 in Y, and they stay in effect
        /// when the sample holder stores no allowed scan area.
        /// </summary>
        private static readonly DependencyProperty MinScanAreaXProperty = DependencyProperty.Register("MinScanAreaX", typeof(double), typeof(TilesInternalsControl), new UIPropertyMetadata(-60000.0));
        private static readonly DependencyProperty MaxScanAreaXProperty = DependencyProperty.Register("MaxScanAreaX", typeof(double), typeof(TilesInternalsControl), new UIPropertyMetadata(60000.0));

        private static readonly DependencyProperty MinScanAreaYProperty = DependencyProperty.Register("MinScanAreaY", typeof(double), typeof(TilesInternalsControl), new UIPropertyMetadata(-40000.0));
        private static readonly DependencyProperty MaxScanAreaYProperty = DependencyProperty.Register("MaxScanAreaY", typeof(double), typeof(TilesInternalsControl), new UIPropertyMetadata(40000.0));

        #endregion


        #region members

        /// <summary>
        /// Set only in OnLoaded from the DataContext; it stays null when the DataContext is not a
        /// TilesViewModel.
        /// </summary>
        private TilesViewModel tilesViewModel;

        private System.Windows.Input.ICommand updateAllowedScanAreaCommand;
        private System.Windows.Input.ICommand recalculateSelectedTileRegionsCommand;

        #endregion


        #region public methods

        public TilesInternalsControl()
        {
            InitializeComponent();
        }

        public System.Windows.Input.ICommand UpdateAllowedScanAreaCommand
        {
            get
            {
                if (this.updateAllowedScanAreaCommand == null)
                {
                    this.updateAllowedScanAreaCommand = new RelayCommand((o) => this.UpdateAllowedScanArea());
                }

                return this.updateAllowedScanAreaCommand;
            }
        }

        public System.Windows.Input.ICommand RecalculateSelectedTileRegionsCommand
        {
            get
            {
                if (this.recalculateSelectedTileRegionsCommand == null)
                {
                    this.recalculateSelectedTileRegionsCommand = new RelayCommand((o) => this.RecalculateSelectedTileRegions());
                }

                return this.recalculateSelectedTileRegionsCommand;
            }
        }

        #endregion


        #region private properties

        private double MinScanAreaX
        {
            get { return (double)GetValue(MinScanAreaXProperty); }
            set { SetValue(MinScanAreaXProperty, value); }
        }

        private double MaxScanAreaX
        {
            get { return (double)GetValue(MaxScanAreaXProperty); }
            set { SetValue(MaxScanAreaXProperty, value); }
        }

        private double MinScanAreaY
        {
            get { return (double)GetValue(MinScanAreaYProperty); }
            set { SetValue(MinScanAreaYProperty, value); }
        }

        private double MaxScanAreaY
        {
            get { return (double)GetValue(MaxScanAreaYProperty); }
            set { SetValue(MaxScanAreaYProperty, value); }
        }

        #endregion


        #region private methods

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.tilesViewModel = this.DataContext as TilesViewModel;

            if (this.tilesViewModel != null)
            {
                SampleHolder sampleHolder = this.tilesViewModel.SampleHolder;

                // The check box mirrors whether an area is stored, with Rect.Empty meaning there
                // is no restriction.
                this.useAllowedScanAreaCheckBox.IsChecked = !sampleHolder.TileRegionAllowedScanArea.IsEmpty;

                if (!sampleHolder.TileRegionAllowedScanArea.IsEmpty)
                {
                    // A Rect stores an origin and a size, so each maximum is the origin plus the
                    // width or height; X -500 with width 1000, for example, gives MinScanAreaX
                    // -500 and MaxScanAreaX 500.
                    this.MinScanAreaX = sampleHolder.TileRegionAllowedScanArea.X;
                    this.MaxScanAreaX = sampleHolder.TileRegionAllowedScanArea.X + sampleHolder.TileRegionAllowedScanArea.Width;

                    this.MinScanAreaY = sampleHolder.TileRegionAllowedScanArea.Y;
                    this.MaxScanAreaY = sampleHolder.TileRegionAllowedScanArea.Y + sampleHolder.TileRegionAllowedScanArea.Height;
                }
            }
        }

        private void UpdateAllowedScanArea()
        {
            if (this.tilesViewModel != null)
            {
                Rect allowedScanArea = Rect.Empty;

                // An unchecked box stores Rect.Empty, which clears the restriction and leaves the
                // four values unchanged.
                if (this.useAllowedScanAreaCheckBox.IsChecked.Value)
                {
                    // The maxima are turned back into sizes; X from -60000 to 60000, for example,
                    // gives a width of 120000. A maximum below its minimum gives a negative size,
                    // for which the Rect constructor throws ArgumentException.
                    allowedScanArea = new Rect(this.MinScanAreaX, this.MinScanAreaY,
                        this.MaxScanAreaX - this.MinScanAreaX,
                        this.MaxScanAreaY - this.MinScanAreaY);
                }

                this.tilesViewModel.SampleHolder.TileRegionAllowedScanArea = allowedScanArea;
            }
        }

        private void RecalculateSelectedTileRegions()
        {
            // Only the selected regions are recalculated, and a null view model or null selection
            // makes the command do nothing.
            if (this.tilesViewModel != null && this.tilesViewModel.SelectedTileRegions != null)
            {
                foreach (TileRegion tileRegion in this.tilesViewModel.SelectedTileRegions)
                {
                    tileRegion.RecalculateTiles();
                }
            }
        }

        #endregion
    }
}
