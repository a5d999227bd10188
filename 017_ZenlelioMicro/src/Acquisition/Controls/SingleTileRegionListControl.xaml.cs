/*
 * Keeps a list view of single-tile regions and the shared tiles view model's selected regions in
 * step both ways, and lets users reorder, sort and jump to positions. Loading subscribes to the
 * list's selection changes and the view model's property changes, and unloading removes both. Each
 * side's handler detaches the other side's handler while it writes, so a change made on one side
 * is not echoed back. Reorder and sort act on the region collection of the first region's parent
 * array, or on the sample holder's collection when that region has no array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class SingleTileRegionListControl : ExtendedUserControl
    {
        #region private fields

        /// <summary>
        /// Cache filled on the first read of TilesViewModel; it stays null until a lookup returns a
        /// view model.
        /// </summary>
        private TilesViewModel tilesViewModel;

        #endregion

        #region public constructor
        public SingleTileRegionListControl()
        {
            InitializeComponent();
        }
        #endregion

        #region private properties

        /// <summary>
        /// Looks the view model up lazily and keeps it; a null lookup is not cached, so each read
        /// retries until one succeeds.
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

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding means a repeated Loaded event, which WPF raises again when
            // the control is re-added to the tree, leaves one subscription instead of stacking
            // duplicates.
            this.singleTileRegionsListView.SelectionChanged -= new SelectionChangedEventHandler(SingleTileRegionsListView_SelectionChanged);
            this.singleTileRegionsListView.SelectionChanged += new SelectionChangedEventHandler(SingleTileRegionsListView_SelectionChanged);

            if (this.TilesViewModel != null)
            {
                this.TilesViewModel.PropertyChanged -= new PropertyChangedEventHandler(TilesViewModel_PropertyChanged);
                this.TilesViewModel.PropertyChanged += new PropertyChangedEventHandler(TilesViewModel_PropertyChanged);
            }
        }

        /// <summary>
        /// Drops both subscriptions so the view model's event no longer holds this unloaded
        /// control.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.TilesViewModel != null)
            {
                this.TilesViewModel.PropertyChanged -= new PropertyChangedEventHandler(TilesViewModel_PropertyChanged);
            }

            this.singleTileRegionsListView.SelectionChanged -= new SelectionChangedEventHandler(SingleTileRegionsListView_SelectionChanged);
        }

        private void TilesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the selected regions is mirrored; other view model properties are
            // ignored.
            if (e.PropertyName == "SelectedSingleTileRegions")
            {
                var localTilesViewModel = this.TilesViewModel;

                // Without detaching, UnselectAll and each Add would raise SelectionChanged, and
                // that handler would write the partial selection back to the view model, for
                // example null right after UnselectAll, wiping the selection being copied.
                this.singleTileRegionsListView.SelectionChanged -= new SelectionChangedEventHandler(SingleTileRegionsListView_SelectionChanged);

                this.singleTileRegionsListView.UnselectAll();

                if (localTilesViewModel.SelectedSingleTileRegions != null)
                {
                    foreach (var SingleTileRegion in localTilesViewModel.SelectedSingleTileRegions)
                    {
                        this.singleTileRegionsListView.SelectedItems.Add(SingleTileRegion);
                    }

                    // Brings the first selected region into view; an empty collection scrolls
                    // nothing.
                    if (localTilesViewModel.SelectedSingleTileRegions.Count > 0)
                    {
                        this.singleTileRegionsListView.ScrollIntoView(localTilesViewModel.SelectedSingleTileRegions[0]);
                    }
                }

                this.singleTileRegionsListView.SelectionChanged += new SelectionChangedEventHandler(SingleTileRegionsListView_SelectionChanged);
            }
        }

        private void SingleTileRegionsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var localTilesViewModel = this.TilesViewModel;
            if (localTilesViewModel != null)
            {
                // Null, not an empty collection, stands for no selection: selecting three rows
                // assigns a new three-item collection, and clearing all rows assigns null.
                System.Collections.ObjectModel.ObservableCollection<SingleTileRegion> selectedSingleTileRegions = null;
                if (this.singleTileRegionsListView.SelectedItems.Count > 0)
                {
                    selectedSingleTileRegions = new ObservableCollection<SingleTileRegion>();
                    foreach (SingleTileRegion SingleTileRegion in this.singleTileRegionsListView.SelectedItems)
                    {
                        selectedSingleTileRegions.Add(SingleTileRegion);
                    }
                }

                // Detached so the assignment does not run TilesViewModel_PropertyChanged, which
                // would clear and rebuild the list's selection while it is still changing.
                localTilesViewModel.PropertyChanged -= new PropertyChangedEventHandler(TilesViewModel_PropertyChanged);

                localTilesViewModel.SelectedSingleTileRegions = selectedSingleTileRegions;

                localTilesViewModel.PropertyChanged += new PropertyChangedEventHandler(TilesViewModel_PropertyChanged);
            }
        }

        /// <summary>
        /// Moves stage and focus to the X, Y and Z of the double-clicked row's region; rows whose
        /// content is not a SingleTileRegion are ignored.
        /// </summary>
        private void SingleTileRegionItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.TilesViewModel != null)
            {
                var listViewItem = sender as ListViewItem;
                if (listViewItem != null)
                {
                    SingleTileRegion SingleTileRegion = listViewItem.Content as SingleTileRegion;
                    if (SingleTileRegion != null)
                    {
                        TilesViewModelHelper.MoveStageAndFocusToPosition(SingleTileRegion.X, SingleTileRegion.Y, SingleTileRegion.Z);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the move-up and move-down commands: both are enabled only while at least one
        /// row is selected.
        /// </summary>
        private void MoveDownUpSelectedPositionedRegionsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.singleTileRegionsListView.SelectedItems.Count > 0;
        }

        private void MoveDownSelectedPositionedRegionsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.singleTileRegionsListView.SelectedItems.Count > 0)
            {
                // The first selected region picks the collection to reorder: its parent array's
                // regions, or the sample holder's regions when it has no array. The whole
                // selection is then moved within that one collection.
                var localSingleTileRegion = this.singleTileRegionsListView.SelectedItems[0] as SingleTileRegion;
                if (localSingleTileRegion.ParentArray != null)
                {
                    TilesViewModelHelper.MoveDownSubsetOfItems(this.singleTileRegionsListView.SelectedItems, localSingleTileRegion.ParentArray.SingleTileRegions);
                }
                else
                {
                    TilesViewModelHelper.MoveDownSubsetOfItems(this.singleTileRegionsListView.SelectedItems, this.TilesViewModel.SampleHolder.SingleTileRegions);
                }
            }
        }

        /// <summary>
        /// Mirrors the move-down handler and picks the collection the same way.
        /// </summary>
        private void MoveUpSelectedPositionedRegionsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.singleTileRegionsListView.SelectedItems.Count > 0)
            {
                var localSingleTileRegion = this.singleTileRegionsListView.SelectedItems[0] as SingleTileRegion;
                if (localSingleTileRegion.ParentArray != null)
                {
                    TilesViewModelHelper.MoveUpSubsetOfItems(this.singleTileRegionsListView.SelectedItems, localSingleTileRegion.ParentArray.SingleTileRegions);
                }
                else
                {
                    TilesViewModelHelper.MoveUpSubsetOfItems(this.singleTileRegionsListView.SelectedItems, this.TilesViewModel.SampleHolder.SingleTileRegions);
                }
            }
        }

        private void SortPositionedRegionsByCenterPositionFirstXCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Skipped on an empty list because SortBy reads the first item to choose the
            // collection.
            if (this.singleTileRegionsListView.Items.Count > 0)
            {
                SortBy(new TilesHelper.RegionCenterPositionComparerFirstX());
            }
        }

        private void SortPositionedRegionsByCenterPositionFirstYCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.singleTileRegionsListView.Items.Count > 0)
            {
                SortBy(new TilesHelper.RegionCenterPositionComparerFirstY());
            }
        }

        private void SortPositionedRegionsByCategoryNameCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.singleTileRegionsListView.Items.Count > 0)
            {
                SortBy(new TilesHelper.RegionCategoryNameComparer());
            }
        }

        /// <summary>
        /// Sorts in place with the given comparer; the first listed region decides whether its
        /// parent array's collection or the sample holder's collection is sorted.
        /// </summary>
        private void SortBy(IComparer<IPositionedRegion> comparer)
        {
            var localSingleTileRegion = this.singleTileRegionsListView.Items[0] as SingleTileRegion;
            if (localSingleTileRegion.ParentArray != null)
            {
                localSingleTileRegion.ParentArray.SingleTileRegions.Sort(comparer);
            }
            else
            {
                this.TilesViewModel.SampleHolder.SingleTileRegions.Sort(comparer);
            }
        }

        #endregion
    }
}
