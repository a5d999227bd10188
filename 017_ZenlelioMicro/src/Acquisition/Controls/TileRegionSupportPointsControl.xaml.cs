/*
 * Keeps the support point list view's selection and the shared tiles view model's
 * SelectedSupportPoints in two-way sync, and moves stage and focus to a support point's X, Y and Z
 * when its list item is double-clicked. Both event handlers are attached on load and detached on
 * unload. Each sync direction unhooks the handler for the opposite direction while it writes, so
 * an update never echoes back and loops. The view model is looked up lazily and cached in a field
 * shared by all handlers.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class TileRegionSupportPointsControl : ExtendedUserControl
    {
        #region ctor

        public TileRegionSupportPointsControl()
        {
            this.InitializeComponent();
        }

        #endregion ctor

        #region properties

        /// <summary>
        /// The view model is looked up on first access and cached; a null result is not stored, so
        /// the lookup is retried on every later access until one is found.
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

        #endregion properties

        #region methods

        #region private

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps exactly one subscription even when the control is
            // loaded several times, such as after being unloaded and reloaded.
            this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;
            this.supportPointsListView.SelectionChanged += this.SupportPointsListView_SelectionChanged;

            if (this.TilesViewModel != null)
            {
                this.TilesViewModel.PropertyChanged -= this.TilesViewModel_PropertyChanged;
                this.TilesViewModel.PropertyChanged += this.TilesViewModel_PropertyChanged;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.TilesViewModel != null)
            {
                this.TilesViewModel.PropertyChanged -= this.TilesViewModel_PropertyChanged;
            }

            this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;
        }

        private void TilesViewModel_PropertyChanged( object sender, PropertyChangedEventArgs e)
        {
            // Only changes to SelectedSupportPoints are mirrored into the list view; all other
            // property changes are ignored.
            if (e.PropertyName == "SelectedSupportPoints")
            {
                TilesViewModel tilesViewModel = this.TilesViewModel;

                // Unhooked while rebuilding, because UnselectAll and each Add raise
                // SelectionChanged, which would otherwise write a half-built selection back into
                // the view model in the middle of the loop.
                this.supportPointsListView.SelectionChanged -= this.SupportPointsListView_SelectionChanged;

                this.supportPointsListView.UnselectAll();

                // A null selection leaves the list view with nothing selected; otherwise every
                // point is selected and the first one is scrolled into view.
                if (tilesViewModel.SelectedSupportPoints != null)
                {
                    foreach (SupportPoint supportPoint in tilesViewModel.SelectedSupportPoints)
                    {
                        this.supportPointsListView.SelectedItems.Add(supportPoint);
                    }
                    if (tilesViewModel.SelectedSupportPoints.Count > 0)
                    {
                        this.supportPointsListView.ScrollIntoView(tilesViewModel.SelectedSupportPoints[0]);
                    }
                }

                this.supportPointsListView.SelectionChanged += this.SupportPointsListView_SelectionChanged;
            }
        }

        private void SupportPointsListView_SelectionChanged( object sender, SelectionChangedEventArgs e)
        {
            TilesViewModel tilesViewModel = this.TilesViewModel;

            if (tilesViewModel != null)
            {
                // An empty selection is stored as null rather than as an empty collection, and the
                // other sync direction treats null as "nothing selected". For example, deselecting
                // the last item sets SelectedSupportPoints to null.
                ObservableCollection<SupportPoint> selection = null;
                if (this.supportPointsListView.SelectedItems.Count > 0)
                {
                    // A new collection is built on every change, so the view model never holds the
                    // list view's own SelectedItems collection.
                    selection = new ObservableCollection<SupportPoint>();
                    foreach (SupportPoint supportPoint in this.supportPointsListView.SelectedItems)
                    {
                        selection.Add(supportPoint);
                    }
                }

                // Unsubscribed during the assignment so that the resulting change notification
                // does not rebuild the list view selection that has just produced it.
                tilesViewModel.PropertyChanged -= this.TilesViewModel_PropertyChanged;
                tilesViewModel.SelectedSupportPoints = selection;
                tilesViewModel.PropertyChanged += this.TilesViewModel_PropertyChanged;
            }
        }

        private void SupportPointItem_DoubleClick( object sender, MouseButtonEventArgs e)
        {
            if (this.TilesViewModel != null)
            {
                // Expects the sender to be a ListViewItem whose content is a SupportPoint; any
                // other sender or content is ignored. All three coordinates are passed on, so
                // focus moves to the point's Z as well.
                ListViewItem item = sender as ListViewItem;
                if (item != null)
                {
                    SupportPoint sp = item.Content as SupportPoint;
                    if (sp != null)
                    {
                        TilesViewModelHelper.MoveStageAndFocusToPosition(sp.X, sp.Y, sp.Z);
                    }
                }
            }
        }

        #endregion private

        #endregion methods

        #region fields

        /// <summary>
        /// Backing cache for the TilesViewModel property; always read it through the property so
        /// the lazy lookup runs.
        /// </summary>
        private TilesViewModel tilesViewModel;

        #endregion fields
    }
}
