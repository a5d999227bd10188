/*
 * Lists the sample holder's tile region arrays and keeps the list's selection in step with the
 * tiles view-model's SelectedSingleTileRegionArrays in both directions. Loaded attaches the list
 * and view-model handlers, and Unloaded detaches them. Each sync direction detaches the opposite
 * handler while it writes, so a change is not echoed back. Double-clicking an item moves the stage
 * to that array's centre. The move and sort commands rearrange the SingleTileRegionArrays
 * collection that the list is bound to, so the list shows the new order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Acquisition.ViewModels;
using CyriTix.ViewModels;
using System.Collections.ObjectModel;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SingleTileRegionArrayListControl.xaml
    /// </summary>
    public partial class SingleTileRegionArrayListControl : ExtendedUserControl
    {
        #region fields

        // the tiles view-model
        private TilesViewModel tilesViewModel;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleTileRegionArrayListControl"/> class.
        /// </summary>
        public SingleTileRegionArrayListControl()
        {
            InitializeComponent();
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the tiles view-model.
        /// </summary>
        /// <value>
        /// The tiles view-model.
        /// </value>
        private TilesViewModel TilesViewModel
        {
            // The view-model is looked up on first use and cached. While the lookup yields null,
            // every access tries again, which is why callers check the result for null.
            get
            {
                if (tilesViewModel == null)
                {
                    tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
                }
                return tilesViewModel;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Handles the Loaded event of the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // update external selection at over-all tiles setup when listview selection changes
            arraysListView.SelectionChanged -= ArraysListView_SelectionChanged;
            // Removing before adding keeps a repeated Loaded from attaching the handler twice.
            arraysListView.SelectionChanged += ArraysListView_SelectionChanged;

            // synchronize the selection from tilesViewModel
            if (TilesViewModel != null)
            {
                TilesViewModel.PropertyChanged -= TilesViewModel_PropertyChanged;
                // Same remove-then-add pattern for the view-model subscription.
                TilesViewModel.PropertyChanged += TilesViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Handles the Unloaded event of the control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Both handlers are detached so that neither side calls into the other after the
            // control is unloaded.
            if (TilesViewModel != null)
            {
                TilesViewModel.PropertyChanged -= TilesViewModel_PropertyChanged;
            }
            arraysListView.SelectionChanged -= ArraysListView_SelectionChanged;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the <see cref="tilesViewModel"/> object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void TilesViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to SelectedSingleTileRegionArrays are mirrored into the list.
            if (e.PropertyName == "SelectedSingleTileRegionArrays")
            {
                TilesViewModel localTilesViewModel = TilesViewModel;

                // temporarily remove all selection events
                arraysListView.SelectionChanged -= ArraysListView_SelectionChanged;

                // The list handler is detached here, so clearing and refilling the selection does
                // not write back into the view-model. Clearing first leaves the list holding
                // exactly the view-model's selection.
                arraysListView.UnselectAll();
                // A null collection stands for no selection and leaves the list with nothing
                // selected.
                if (localTilesViewModel.SelectedSingleTileRegionArrays != null)
                {
                    foreach (SingleTileRegionArray selectedRegion in localTilesViewModel.SelectedSingleTileRegionArrays)
                    {
                        arraysListView.SelectedItems.Add(selectedRegion);
                    }
                    // Only the first selected array is scrolled into view.
                    if (localTilesViewModel.SelectedSingleTileRegionArrays.Count > 0)
                    {
                        // ensure that the selected single tile region we have set is in the visible area
                        arraysListView.ScrollIntoView(localTilesViewModel.SelectedSingleTileRegionArrays[0]);
                    }
                }

                // add selection events
                arraysListView.SelectionChanged += ArraysListView_SelectionChanged;
            }
        }

        /// <summary>
        /// Handles the SelectionChanged event of the ArraysListView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void ArraysListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TilesViewModel localTilesViewModel = TilesViewModel;
            if (localTilesViewModel != null)
            {
                // An empty list selection is passed to the view-model as null rather than as an
                // empty collection, which matches the null check in
                // TilesViewModel_PropertyChanged.
                ObservableCollection<SingleTileRegionArray> selectedSingleTileRegionArrays = null;
                if (arraysListView.SelectedItems.Count > 0)
                {
                    // A new collection is built on each change, so the view-model is never handed
                    // the list's own SelectedItems.
                    selectedSingleTileRegionArrays = new ObservableCollection<SingleTileRegionArray>();

                    foreach (SingleTileRegionArray regionArray in arraysListView.SelectedItems)
                    {
                        selectedSingleTileRegionArrays.Add(regionArray);
                    }
                }

                // temporarily remove the properties changed handler
                localTilesViewModel.PropertyChanged -= TilesViewModel_PropertyChanged;

                // The view-model handler is detached first so the notifications raised here do not
                // reset the selection the user is making. The assignment and the template-shape
                // sync are bracketed by Begin/EndSelectedElementsOperation; keep the two calls
                // paired.
                localTilesViewModel.BeginSelectedElementsOperation();
                localTilesViewModel.SelectedSingleTileRegionArrays = selectedSingleTileRegionArrays;
                // ArraysToShapes makes the template shape selection follow the arrays just
                // selected.
                localTilesViewModel.SynchronizeSelectedTemplateShapesWithSelectedRegions(TilesViewModel.TemplateShapesSynchronizationMode.ArraysToShapes);
                localTilesViewModel.EndSelectedElementsOperation();

                // reactivate the properties changed handler
                localTilesViewModel.PropertyChanged += TilesViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Handles the DoubleClick event of the SingleTileRegionArrayItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void SingleTileRegionArrayItem_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The EventSetter in the markup attaches this handler to every list item, so sender is
            // the clicked ListViewItem and its Content is the bound array.
            if (TilesViewModel != null)
            {
                ListViewItem listViewItem = sender as ListViewItem;
                if (listViewItem != null)
                {
                    SingleTileRegionArray singleTileRegionArray = listViewItem.Content as SingleTileRegionArray;
                    // Content of any other type is ignored; otherwise the stage is sent to the
                    // array's CenterX and CenterY.
                    if (singleTileRegionArray != null)
                    {
                        // move the stage to the selected position
                        TilesViewModelHelper.MoveStageToPosition(singleTileRegionArray.CenterX, singleTileRegionArray.CenterY);
                    }
                }
            }
        }

        #endregion
        
        #region command handlers

        /// <summary>
        /// Handles the CanExecute event of the MoveDownUpSelectedPositionedRegionsCommand.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.CanExecuteRoutedEventArgs"/> instance containing the event data.</param>
        private void MoveDownUpSelectedPositionedRegionsCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Shared by move up and move down: both need at least one selected array.
            e.CanExecute = (arraysListView.SelectedItems.Count > 0);
        }

        /// <summary>
        /// Handles the Executed event of the MoveDownSelectedPositionedRegionsCommand.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void MoveDownSelectedPositionedRegionsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Repeats the CanExecute condition, so an invocation with nothing selected does
            // nothing.
            if (arraysListView.SelectedItems.Count > 0)
            {
                // The selected items are moved within the bound collection, and the list picks up
                // the new order through its ItemsSource binding.
                TilesViewModelHelper.MoveDownSubsetOfItems(arraysListView.SelectedItems, TilesViewModel.SampleHolder.SingleTileRegionArrays);
            }
        }

        /// <summary>
        /// Handles the Executed event of the MoveUpSelectedPositionedRegionsCommand.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void MoveUpSelectedPositionedRegionsCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (arraysListView.SelectedItems.Count > 0)
            {
                // Mirror of the move-down handler for the opposite direction.
                TilesViewModelHelper.MoveUpSubsetOfItems(arraysListView.SelectedItems, TilesViewModel.SampleHolder.SingleTileRegionArrays);
            }
        }

        /// <summary>
        /// Handles the Executed event of the SortPositionedRegionsByCenterPositionFirstXCommand.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void SortPositionedRegionsByCenterPositionFirstXCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Sorting is skipped when the list shows no items.
            if (arraysListView.Items.Count > 0)
            {
                // Sorts the bound collection in place by region centre with X first; the list
                // follows through its binding.
                TilesViewModel.SampleHolder.SingleTileRegionArrays.Sort(new TilesHelper.RegionCenterPositionComparerFirstX() as IComparer<SingleTileRegionArray>);
            }
        }

        /// <summary>
        /// Handles the Executed event of the SortPositionedRegionsByCenterPositionFirstYCommand.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.ExecutedRoutedEventArgs"/> instance containing the event data.</param>
        private void SortPositionedRegionsByCenterPositionFirstYCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (arraysListView.Items.Count > 0)
            {
                // Same as the X-first sort, but with the Y-first comparer.
                TilesViewModel.SampleHolder.SingleTileRegionArrays.Sort(new TilesHelper.RegionCenterPositionComparerFirstY() as IComparer<SingleTileRegionArray>);
            }
        }

        #endregion
    }
}
