/*
 * Keeps the tile-region list view and the tiles view model's selection in step both ways, and acts
 * on the listed regions. The view model is looked up once and cached. Loaded hooks the list's
 * SelectionChanged and the view model's PropertyChanged, and Unloaded unhooks them. Each handler
 * detaches the other side's handler while it writes, so a selection pushed one way is not echoed
 * back. Double-clicking a row moves stage and focus to that region, and the command handlers
 * reorder or sort the sample holder's TileRegions collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using System.ComponentModel;


namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for TileRegionsControl.xaml
    /// </summary>
    public partial class TileRegionsControl : ExtendedUserControl
    {
        #region Members

        /// <summary>
        /// Cached view model, filled on first use of the TilesViewModel property.
        /// </summary>
        TilesViewModel tilesViewModel = null;

        #endregion

        #region Construction

        public TileRegionsControl()
            : base()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Internals

        /// <summary>
        /// Retrieve the tiles viewmodel datacontext.
        /// </summary>
        TilesViewModel TilesViewModel
        {
            get
            {
                // A null lookup result is not cached, so the lookup is retried on every access and
                // callers must check for null.
                if (this.tilesViewModel == null)
                    this.tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();

                return this.tilesViewModel;
            }
        }



        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription, because WPF can raise Loaded
            // more than once for the same control.
            this.tileRegionsListView.SelectionChanged -= this.TileRegionsListView_SelectionChanged;
            this.tileRegionsListView.SelectionChanged += this.TileRegionsListView_SelectionChanged;

            if (this.TilesViewModel != null)
            {
                this.TilesViewModel.PropertyChanged -= TilesViewModel_PropertyChanged;
                this.TilesViewModel.PropertyChanged += TilesViewModel_PropertyChanged;
            }

            // The center position column is shown only when this option is true; with the default
            // false it is removed from the GridView.
            bool isCenterPositionInTileRegionsVisible = Options.Instance.GetValue("IsCenterPositionInTileRegionsVisible", false);
            if(isCenterPositionInTileRegionsVisible == false)
            {
                GridView gridView = this.tileRegionsListView.View as GridView;
                if(gridView != null)
                {
                    gridView.Columns.Remove(this.centerPositionColumn);
                }
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.TilesViewModel != null)
            {
                this.TilesViewModel.PropertyChanged -= TilesViewModel_PropertyChanged;
            }

            this.tileRegionsListView.SelectionChanged -= this.TileRegionsListView_SelectionChanged;
        }

        /// <summary>
        /// On currently selected tileRegions changed, adjust listview selected items.
        /// </summary>
        void TilesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes are mirrored into the list; other view model properties are
            // ignored.
            if (e.PropertyName == "SelectedTileRegions")
            {
                // Pushing the selection into the list adds items one at a time, and each add would
                // raise SelectionChanged and write a partial selection back to the view model, so
                // that handler is detached first.
                TilesViewModel vm = this.TilesViewModel;

                // Disable event handler while changing selection.
                this.tileRegionsListView.SelectionChanged -= this.TileRegionsListView_SelectionChanged;

                // Unselect all, as we do not know which have been unselected.
                this.tileRegionsListView.UnselectAll();

                // A null selection leaves the list with nothing selected.
                if (vm.SelectedTileRegions != null)
                {
                    foreach (TileRegion positionedRegion in vm.SelectedTileRegions)
                    {
                        this.tileRegionsListView.SelectedItems.Add(positionedRegion);
                    }

                    // Scroll to first selection
                    if (vm.SelectedTileRegions.Count > 0)
                    {
                        // Only the first selected region is scrolled into view, so later ones may
                        // stay off screen.
                        this.tileRegionsListView.ScrollIntoView(vm.SelectedTileRegions[0]);
                    }
                }

                // Enable again.
                this.tileRegionsListView.SelectionChanged += this.TileRegionsListView_SelectionChanged;
            }
        }

        void TileRegionsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilds the view model's selection from the list's current selected items,
            // replacing it as a whole on every change.
            TilesViewModel vm = this.TilesViewModel;

            if (vm != null)
            {
                // Collect positioned regions
                ObservableCollection<TileRegion> tileRegions = null;

                // With nothing selected the view model gets null rather than an empty collection,
                // matching the null case handled in TilesViewModel_PropertyChanged.
                if (this.tileRegionsListView.SelectedItems.Count > 0)
                {
                    tileRegions = new ObservableCollection<TileRegion>();

                    foreach (TileRegion tileRegion in this.tileRegionsListView.SelectedItems)
                    {
                        tileRegions.Add(tileRegion);
                    }
                }

                // Disable eventing.
                vm.PropertyChanged -= TilesViewModel_PropertyChanged;

                // Apply to viewmodel.
                vm.BeginSelectedElementsOperation();

                vm.SelectedTileRegions = tileRegions;
                // TileRegionsToShapes copies the region selection onto the drawn template shapes.
                vm.SynchronizeSelectedTemplateShapesWithSelectedRegions(TilesViewModel.TemplateShapesSynchronizationMode.TileRegionsToShapes);

                vm.EndSelectedElementsOperation();

                // Enable eventing.
                vm.PropertyChanged += TilesViewModel_PropertyChanged;
            }
        }


        /// <summary>
        /// Move stage.
        /// </summary>
        private void TileRegionItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.TilesViewModel != null)
            {
                ListViewItem listViewItem = sender as ListViewItem;
                if (listViewItem != null)
                {
                    TileRegion positionedRegion = listViewItem.Content as TileRegion;
                    if (positionedRegion != null)
                    {
                        // The stage target is the region's center X and Y, with the region's Z for
                        // focus.
                        Point stagePos = positionedRegion.CenterPosition;

                        TilesViewModelHelper.MoveStageAndFocusToPosition(stagePos.X, positionedRegion.CenterPosition.Y, positionedRegion.Z);
                    }
                }
            }
        }

        #endregion

        #region MoveUpDown Commands

        /// <summary>
        /// Shared by both move commands, which are enabled only while at least one region is
        /// selected.
        /// </summary>
        private void MoveDownUpSelectedPositionedRegionsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.tileRegionsListView.SelectedItems.Count > 0;
        }

        private void MoveDownSelectedPositionedRegionsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.tileRegionsListView.SelectedItems.Count > 0)
            {
                // Passes the list's selected items and the sample holder's full region collection,
                // so the helper moves the selected regions within that collection.
                TilesViewModelHelper.MoveDownSubsetOfItems(this.tileRegionsListView.SelectedItems, TilesViewModel.SampleHolder.TileRegions);
            }
        }

        private void MoveUpSelectedPositionedRegionsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.tileRegionsListView.SelectedItems.Count > 0)
            {
                TilesViewModelHelper.MoveUpSubsetOfItems(this.tileRegionsListView.SelectedItems, TilesViewModel.SampleHolder.TileRegions);
            }
        }

        /// <summary>
        /// The sort commands have no CanExecute here, so this guard is what skips sorting when the
        /// list is empty.
        /// </summary>
        private void SortPositionedRegionsByCenterPositionFirstXCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if(this.tileRegionsListView.Items.Count > 0)
            {
                // Sorts the region collection in place with the TilesHelper center position
                // comparer.
                TilesViewModel.SampleHolder.TileRegions.Sort(new TilesHelper.RegionCenterPositionComparerFirstX());
            }
        }

        private void SortPositionedRegionsByCenterPositionFirstYCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.tileRegionsListView.Items.Count > 0)
            {
                TilesViewModel.SampleHolder.TileRegions.Sort(new TilesHelper.RegionCenterPositionComparerFirstY());
            }
        }

        private void SortPositionedRegionsByCategoryNameCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if(this.tileRegionsListView.Items.Count > 0)
            {
                // Sorts the region collection in place by category name.
                TilesViewModel.SampleHolder.TileRegions.Sort(new TilesHelper.RegionCategoryNameComparer());
            }
        }


        #endregion
    }
}
