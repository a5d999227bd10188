/*
 * Shows the shapes of the current image's active layer in a grid list and keeps the list selection
 * and the overlay's SelectedElements in step in both directions. When the data context or its
 * Overlay changes, the handlers move the PropertyChanged subscription to the new overlay, and a
 * change of SelectedElements re-selects the matching rows. A row selection made by the user is
 * written back to the overlay unless the handled flag shows that the change came from the sync
 * itself. Header clicks sort the shapes or switch one setting for every shape, and command
 * handlers show, hide or reinsert columns. Columns are restored by their first index, which was
 * recorded once when the control first got a view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for ImageOverlayListControl.xaml
    /// </summary>
    public partial class ImageOverlayListControl : ExtendedUserControl
    {
        #region Fields
        /// <summary>
        /// Set while UpdateSelection changes list rows from code, so that
        /// OverlayListView_SelectionChanged ignores those changes and does not write them back to
        /// the overlay.
        /// </summary>
        private bool handled;
        /// <summary>
        /// Panel-wide toggle states for the header clicks, flipped before they are applied to every
        /// shape; they are not read back from the shapes. Visibility starts true, so the first
        /// click on its header hides all shapes, while the others start false and the first click
        /// switches them on.
        /// </summary>
        private bool isOverlayVisible = true;
        private bool isPositionFixed;
        private bool isMeasureEnabled;
        private bool isIDVisible;
        private bool isAnnotationVisible;
        /// <summary>
        /// Last overlay taken from the ImageViewModel; GetOverlay refreshes it, and the handlers
        /// that don't call GetOverlay skip their work while it is null.
        /// </summary>
        private LayersViewModel overlay;
        /// <summary>
        /// Maps each column's first index (0 to 6, as the ShowColumn commands use it) to its column
        /// object, so a column that was removed can be found again and put back in order.
        /// </summary>
        private Dictionary<int, GridViewColumn> gridViewColumnDir;
        private Dictionary<int, double> gridViewColumnWidthDir;

        #endregion

        #region Constructors - Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageOverlayListControl"/> class.
        /// </summary>
        public ImageOverlayListControl()
        {
            this.InitializeComponent();
        }

        #endregion

        private void MainContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null new context means no image is shown any more, so the custom graphics window
            // is closed with it.
            if (e.Property.Name == "DataContext" && e.NewValue == null)
            {
                Window window = WindowManager.GetWindow("CustomGraphicsWindow");
                if (window != null && window.IsVisible)
                {
                    window.Close();
                }
            }

            ImageViewModel imageViewModel = this.mainContent.DataContext as ImageViewModel;
            if (imageViewModel != null)
            {
                // Follows Overlay replacements on the view model so the selection subscription can
                // be moved to the new overlay.
                imageViewModel.PropertyChanged += this.OnViewPropertyChanged;
                this.overlay = imageViewModel.Overlay;
                this.overlay.PropertyChanged += this.Overlay_PropertyChanged;
                // Removing the handler before adding it keeps repeated context changes from
                // hooking the one-shot layout handler twice.
                this.overlayListView.LayoutUpdated -= this.OnOverlayListViewLayoutUpdated;
                this.overlayListView.LayoutUpdated += this.OnOverlayListViewLayoutUpdated;
            }

            // Detaches from the previous image's overlay so its selection changes no longer reach
            // this list.
            if (e.OldValue is ImageViewModel)
            {
                (e.OldValue as ImageViewModel).Overlay.PropertyChanged -= this.Overlay_PropertyChanged;
                (e.OldValue as ImageViewModel).PropertyChanged -= this.OnViewPropertyChanged;
            }

            // Runs only once, so the indexes and widths reflect the full column set as declared,
            // before any column has been hidden.
            if (this.gridViewColumnDir == null)
            {
                this.gridViewColumnDir = new Dictionary<int, GridViewColumn>();
                this.gridViewColumnWidthDir = new Dictionary<int, double>();

                int i = 0;
                foreach (GridViewColumn column in (this.overlayListView.View as GridView).Columns)
                {
                    this.gridViewColumnDir[i] = column;
                    this.gridViewColumnWidthDir[i] = column.ActualWidth;
                    i++;
                }

                this.ShowAdvancedListViewColumns();
            }
        }

        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ordinal comparison on the property name; any other property of the view model is
            // ignored.
            if (e.PropertyName.Equals("Overlay", StringComparison.Ordinal))
            {
                if (this.overlay != null)
                {
                    this.overlay.PropertyChanged -= this.Overlay_PropertyChanged;
                }

                ImageViewModel view = sender as ImageViewModel;
                if (view != null)
                {
                    this.overlay = view.Overlay;
                    this.overlay.PropertyChanged += this.Overlay_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// One-shot: it runs on the first layout pass after a context change, when the rows exist,
        /// syncs the selection, then unsubscribes itself.
        /// </summary>
        private void OnOverlayListViewLayoutUpdated(object sender, EventArgs e)
        {
            this.UpdateSelection();
            this.overlayListView.LayoutUpdated -= this.OnOverlayListViewLayoutUpdated;
        }

        /// <summary>
        /// Makes the list selection match the given elements. It leaves the list untouched when
        /// both already hold the same elements, and otherwise rebuilds the selection with the
        /// fewest row changes.
        /// </summary>
        private void UpdateSelection(GraphicElementCollection selectedElements)
        {
            using (var section = new TimingSection(typeof(ImageOverlayToolsOptionsControl), 1, "UpdateSelection", "UpdateSelection"))
            {
                // An empty or null overlay selection clears the list selection as well.
                if (selectedElements == null || selectedElements.Count < 1)
                {
                    this.overlayListView.UnselectAll();
                    return;
                }

                // A quick test on the counts first. The membership loop below then decides, so a
                // list with equal counts but different elements is still rebuilt.
                Boolean selectedElementsAreTheSame = (selectedElements.Count > 0)
                    && (this.overlayListView.SelectedItems.Count > 0)
                    && (selectedElements.Count == this.overlayListView.SelectedItems.Count)
                    ? true
                    : false;

                if (selectedElementsAreTheSame)
                {
                    foreach (GraphicElement graphicElement in selectedElements)
                    {
                        if (!this.overlayListView.SelectedItems.Contains(graphicElement))
                        {
                            selectedElementsAreTheSame = false;
                            break;
                        }
                    }
                }

                if (!selectedElementsAreTheSame)
                {
                    // Suppresses the SelectionChanged echo while rows are changed here; it is
                    // cleared again only after both branches have finished.
                    this.handled = true;

                    //If a high percentage of the elements is selected, them its faster to select all and deselect the relevant ones.
                    if (selectedElements.Count > this.overlayListView.Items.Count / 2)
                    {
                        // The threshold uses integer division. With 10 rows, 6 selected elements
                        // gives 6 > 5, so all rows are selected and the other 4 are cleared. With
                        // 5 selected elements the else branch selects them one by one.
                        this.overlayListView.SelectAll();
                        foreach (GraphicElement graphicElement in this.overlayListView.Items)
                        {
                            if (!selectedElements.Contains(graphicElement))
                            {
                                // Scrolling first creates the row container when the list
                                // virtualizes its rows; a row that still has no container is
                                // skipped.
                                this.overlayListView.ScrollIntoView(graphicElement);
                                ListViewItem listViewItem = this.overlayListView.ItemContainerGenerator.ContainerFromItem(graphicElement) as ListViewItem;
                                if (listViewItem != null)
                                {
                                    listViewItem.IsSelected = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        this.overlayListView.UnselectAll();
                        foreach (GraphicElement graphicElement in this.overlayListView.Items)
                        {
                            if (selectedElements.Contains(graphicElement))
                            {
                                this.overlayListView.ScrollIntoView(graphicElement);
                                ListViewItem listViewItem = this.overlayListView.ItemContainerGenerator.ContainerFromItem(graphicElement) as ListViewItem;
                                if (listViewItem != null)
                                {
                                    listViewItem.IsSelected = true;
                                }
                            }
                        }
                    }

                    this.handled = false;
                }
            }
        }

        private void Overlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedElements triggers a resync; other overlay properties are ignored here.
            switch (e.PropertyName)
            {
                case "SelectedElements":
                    this.UpdateSelection();
                    break;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.mainContent.DataContextChanged += this.MainContent_DataContextChanged;
            this.advancedContentHelper.IsVisibleChanged += this.AdvancedContentHelper_IsVisibleChanged;
            ImageViewModel imageViewModel = this.mainContent.DataContext as ImageViewModel;
            if (imageViewModel != null)
            {
                imageViewModel.PropertyChanged -= this.OnViewPropertyChanged;
                imageViewModel.PropertyChanged += this.OnViewPropertyChanged;
            }

            // With no ImageViewModel or overlay yet, loading stops here, so the column
            // dictionaries are filled and the advanced mode is applied on a later
            // DataContextChanged.
            if (!this.GetOverlay())
            {
                return;
            }

            if (this.mainContent.DataContext != null && this.mainContent.DataContext is ImageViewModel)
            {
                (this.mainContent.DataContext as ImageViewModel).Overlay.PropertyChanged -= this.Overlay_PropertyChanged;
                (this.mainContent.DataContext as ImageViewModel).Overlay.PropertyChanged += this.Overlay_PropertyChanged;
            }

            // The same one-time column snapshot as in MainContent_DataContextChanged; whichever
            // runs first fills it.
            if (this.gridViewColumnDir == null)
            {
                this.gridViewColumnDir = new Dictionary<int, GridViewColumn>();
                this.gridViewColumnWidthDir = new Dictionary<int, double>();

                int i = 0;
                foreach (GridViewColumn column in (this.overlayListView.View as GridView).Columns)
                {
                    this.gridViewColumnDir[i] = column;
                    this.gridViewColumnWidthDir[i] = column.ActualWidth;
                    i++;
                }
            }

            // Applies the current advanced mode to columns 3 to 5 once, and then again on each
            // visibility change of the helper element.
            this.ShowAdvancedListViewColumns();
        }

        private void AdvancedContentHelper_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.gridViewColumnDir != null)
            {
                this.ShowAdvancedListViewColumns();
            }
        }

        /// <summary>
        /// Shows the advanced columns in the list view based on the AdvancedMode enabled property.
        /// </summary>
        public void ShowAdvancedListViewColumns()
        {
            // Reads the advanced-mode value that the control holds for
            // AdvancedContainer.ShowAdvancedModeProperty. It requires the column dictionary to be
            // filled already, because ShowGridViewColumn reads its Count.
            var showAdvanced = (Boolean)this.GetValue(AdvancedContainer.ShowAdvancedModeProperty);
            // Columns 3, 4 and 5 are the ID, annotation visibility and measurement columns, going
            // by the ShowColumn command handlers below.
            this.ShowGridViewColumn(3, showAdvanced);
            this.ShowGridViewColumn(4, showAdvanced);
            this.ShowGridViewColumn(5, showAdvanced);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the subscriptions made in OnLoaded.
            if (this.overlay != null)
            {
                this.overlay.PropertyChanged -= this.Overlay_PropertyChanged;
            }

            ImageViewModel imageViewModel = this.mainContent.DataContext as ImageViewModel;
            if (imageViewModel != null)
            {
                imageViewModel.PropertyChanged -= this.OnViewPropertyChanged;
            }

            this.advancedContentHelper.IsVisibleChanged -= this.AdvancedContentHelper_IsVisibleChanged;
            this.mainContent.DataContextChanged -= this.MainContent_DataContextChanged;
        }

        /// <summary>
        /// Writes a user's row selection back to the overlay as SelectedElements and centers the
        /// viewport on it.
        /// </summary>
        private void OverlayListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.GetOverlay())
            {
                return;
            }

            if (this.handled)
            {
                return;
            }

            // The overlay can block selection updates itself; the list selection then stays out of
            // step until the next SelectedElements change.
            if (this.overlay.SelectedElementsUpdateEnabled == false)
            {
                return;
            }

            // A selection that becomes empty is not passed on, so clearing the list leaves the
            // overlay selection as it is.
            if (this.overlayListView.SelectedItems.Count > 0)
            {
                GraphicElementCollection selectedElements = new GraphicElementCollection();
                foreach (GraphicElement item in this.overlayListView.SelectedItems)
                {
                    // Rows the overlay reports as not selectable are dropped. The overlay
                    // selection can then be smaller than the list selection, and the next resync
                    // will reconcile the two.
                    if (this.overlay.IsElementSelectable(item))
                    {
                        selectedElements.Add(item);
                    }
                }

                this.overlay.SelectedElements = selectedElements;
                this.overlay.CenterViewportToSelection(selectedElements);
            }
        }

        /// <summary>
        /// Reloads this.overlay from the current data context and reports whether a usable overlay
        /// exists. On false, the field keeps whatever it held before.
        /// </summary>
        private bool GetOverlay()
        {
            if (this.mainContent.DataContext == null || (this.mainContent.DataContext is ImageViewModel) == false)
            {
                return false;
            }
            else
            {
                this.overlay = (this.mainContent.DataContext as ImageViewModel).Overlay;

                if (this.overlay == null)
                {
                    return false;
                }
            }

            return true;
        }

        #region Header Events
        private void AnnotationVisibilityHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The flag flips even when there is no overlay, so a click made before an image is
            // loaded still changes the state used by the next click.
            this.isAnnotationVisible = !this.isAnnotationVisible;
            if (this.overlay != null)
            {
                foreach (GraphicElement element in this.overlay.ActiveLayer.Elements)
                {
                    //Don't apply visibility for elements that do not have annotation
                    if (element.Metadata.HasAnnotation == false)
                    {
                        continue;
                    }

                    element.IsAnnotationVisible = this.isAnnotationVisible;
                }
            }
        }

        /// <summary>
        /// Cycles the sort by Name between ascending and descending. The direction is taken from
        /// whatever sort is active, so if Type is sorted ascending, the first click here sorts Name
        /// descending.
        /// </summary>
        private void NameHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.overlay != null)
            {
                if (this.overlay.ActiveLayerElements.SortDescriptions.Count == 0)
                {
                    this.overlay.ActiveLayerElements.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
                else if (this.overlay.ActiveLayerElements.SortDescriptions[0].Direction == ListSortDirection.Ascending)
                {
                    this.overlay.ActiveLayerElements.SortDescriptions.Clear();
                    this.overlay.ActiveLayerElements.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Descending));
                }
                else
                {
                    this.overlay.ActiveLayerElements.SortDescriptions.Clear();
                    this.overlay.ActiveLayerElements.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                }
            }
        }

        private void IDHeader_ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.overlay != null)
            {
                // Clearing all sort descriptions returns the rows to the collection's own order.
                this.overlay.ActiveLayerElements.SortDescriptions.Clear();
            }
        }

        /// <summary>
        /// Same cycle as the Name header, but it sorts by the IconName property, which is used here
        /// as the shape type.
        /// </summary>
        private void TypeHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.overlay != null)
            {
                if (this.overlay.ActiveLayerElements.SortDescriptions.Count == 0)
                {
                    this.overlay.ActiveLayerElements.SortDescriptions.Add(new SortDescription("IconName", ListSortDirection.Ascending));
                }
                else if (this.overlay.ActiveLayerElements.SortDescriptions[0].Direction == ListSortDirection.Ascending)
                {
                    this.overlay.ActiveLayerElements.SortDescriptions.Clear();
                    this.overlay.ActiveLayerElements.SortDescriptions.Add(new SortDescription("IconName", ListSortDirection.Descending));
                }
                else
                {
                    this.overlay.ActiveLayerElements.SortDescriptions.Clear();
                    this.overlay.ActiveLayerElements.SortDescriptions.Add(new SortDescription("IconName", ListSortDirection.Ascending));
                }
            }
        }

        private void IDHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Shows or hides the display ID on every element of the active layer, not only on the
            // listed or selected rows.
            this.isIDVisible = !this.isIDVisible;
            if (this.overlay != null)
            {
                foreach (GraphicElement element in this.overlay.ActiveLayer.Elements)
                {
                    element.IsDisplayIdVisible = this.isIDVisible;
                }
            }
        }

        private void FixPositionHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sets IsProtected on every element of the active layer to the new panel state.
            this.isPositionFixed = !this.isPositionFixed;

            if (this.overlay != null)
            {
                foreach (GraphicElement element in this.overlay.ActiveLayer.Elements)
                {
                    element.IsProtected = this.isPositionFixed;
                }
            }
        }

        private void VisibleHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Visible and Collapsed are the only two states used; no shape is set to Hidden from
            // here.
            this.isOverlayVisible = !this.isOverlayVisible;

            if (this.overlay != null)
            {
                foreach (GraphicElement element in this.overlay.ActiveLayer.Elements)
                {
                    if (this.isOverlayVisible)
                    {
                        element.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        element.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void MeasureEnabledHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only elements that report CanMeasureEnable get the new measurement visibility; the
            // others keep their own.
            this.isMeasureEnabled = !this.isMeasureEnabled;

            if (this.overlay != null)
            {
                foreach (GraphicElement element in this.overlay.ActiveLayer.Elements)
                {
                    if (element.CanMeasureEnable)
                    {
                        element.IsMeasurementVisible = this.isMeasureEnabled;
                    }
                }
            }
        }
        #endregion

        #region Visibility Handling
        /// <summary>
        /// Shows or hides a column inside the list view.
        /// </summary>
        /// <param name="columnId">Column id.</param>
        /// <param name="shown">Wheter if column is shown or not.</param>
        private void ShowGridViewColumn(int columnId, bool shown)
        {
            // The indexes are the first positions taken from gridViewColumnDir, not positions in
            // the current column list. An index outside the recorded range is ignored.
            GridView gridView = this.overlayListView.View as GridView;

            if (columnId >= 0 && columnId < this.gridViewColumnDir.Count)
            {
                if (shown)
                {
                    // Adding a column that is already shown, or removing one that is already gone,
                    // does nothing, so the commands can repeat safely.
                    if (!gridView.Columns.Contains(this.gridViewColumnDir[columnId]))
                    {
                        gridView.Columns.Insert(this.GetColumnInsertionPosition(columnId, gridView.Columns), this.gridViewColumnDir[columnId]);
                        // This resets the width of the inserted column to automatic (NaN);
                        // setting 0 first makes sure the value really changes, even when it was
                        // already NaN.
                        this.gridViewColumnDir[columnId].Width = 0;
                        this.gridViewColumnDir[columnId].Width = Double.NaN;
                    }
                }
                else
                {
                    if (gridView.Columns.Contains(this.gridViewColumnDir[columnId]))
                    {
                        gridView.Columns.Remove(this.gridViewColumnDir[columnId]);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the original position of columns for the index and calculates
        /// the real position according to the columns present on list view in the case some columns were unselected/removed
        /// from the view.
        /// </summary>
        /// <param name="columnId">The column ID to display.</param>
        /// <param name="columns">The column collection.</param>
        /// <returns>The real position in which insertion will take place.</returns>
        private int GetColumnInsertionPosition(int columnId, GridViewColumnCollection columns)
        {
            // A null collection puts the column at the front.
            if (columns == null)
            {
                return 0;
            }

            int position = 0;
            for (int i = 0; i < columns.Count; i++)
            {
                foreach (int key in this.gridViewColumnDir.Keys)
                {
                    if (columns[i] == this.gridViewColumnDir[key])
                    {
                        if (columnId >= key)
                        {
                            position = i + 1;
                        }
                        else
                        {
                            // Setting i to Count ends the outer loop, and break ends the inner
                            // one.
                            i = columns.Count;
                            break;
                        }
                    }
                }
            }

            return position;
        }
        #endregion

        /// <summary>
        /// Updates selection.
        /// </summary>
        public void UpdateSelection()
        {
            if (this.GetOverlay())
            {
                // The layout pass first creates the row containers that the selection sync needs
                // for ContainerFromItem.
                this.overlayListView.UpdateLayout();
                this.UpdateSelection(this.overlay.SelectedElements);
            }
        }

        #region Commands
        #region Grouping

        /// <summary>
        /// Groups the rows selected in the list, not the overlay's SelectedElements, and does not
        /// filter them by IsElementSelectable. Fewer than two selected rows does nothing.
        /// </summary>
        private void GroupOverlay(object sender, ExecutedRoutedEventArgs e)
        {
            if (!this.GetOverlay())
            {
                return;
            }

            if (this.overlayListView.SelectedItems.Count < 2)
            {
                return;
            }

            GraphicElementCollection selectedElements = new GraphicElementCollection();
            foreach (GraphicElement el in this.overlayListView.SelectedItems)
            {
                selectedElements.Add(el);
            }

            this.overlay.Command.GroupElements(selectedElements);
        }
        #endregion

        #region Columns
        /// <summary>
        /// Each column command takes a bool parameter, true to show and false to hide, and the
        /// constant is the column's first index from 0 to 6.
        /// </summary>
        private void ShowColumnOverlayVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowGridViewColumn(0, (bool)e.Parameter);
        }

        private void ShowColumnOverlayFixPosition(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowGridViewColumn(1, (bool)e.Parameter);
        }

        private void ShowColumnOverlayType(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowGridViewColumn(2, (bool)e.Parameter);
        }

        private void ShowColumnOverlayId(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowGridViewColumn(3, (bool)e.Parameter);
        }

        private void ShowColumnOverlayAnnotationVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowGridViewColumn(4, (bool)e.Parameter);
        }

        private void ShowColumnOverlayMeasureEnabled(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowGridViewColumn(5, (bool)e.Parameter);
        }

        private void ShowColumnOverlayName(object sender, ExecutedRoutedEventArgs e)
        {
            this.ShowGridViewColumn(6, (bool)e.Parameter);
        }
        #endregion
        #endregion

        private void OnOverlayListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click opens the format chooser only on a selected element whose
            // Metadata.HasNone is false.
            GraphicElement element = ((ExtendedListView)sender).SelectedItem as GraphicElement;
            if (element != null && !element.Metadata.HasNone)
            {
                this.overlay.View.IsOverlayFormatChooserVisible = true;
            }
        }

        /// <summary>
        /// The three Escape checks are independent, so one press can close the format chooser, end
        /// kept shape selection and leave a polygon or polyline operation all at once.
        /// </summary>
        private void ImageOverlayToolsOptions_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.overlay == null)
            {
                return;
            }

            if (e.Key == Key.Escape && this.overlay.View.IsOverlayFormatChooserVisible)
            {
                this.overlay.View.IsOverlayFormatChooserVisible = false;
            }

            // escape will reset the keep selected shape mode
            if (e.Key == Key.Escape && this.overlay.View.Overlay.IsShapeSelectionKept && this.overlay.NewGraphicElementDrawn)
            {
                this.overlay.View.Overlay.IsShapeSelectionKept = false;
                this.overlay.NextNewShapeCategory = null;
            }

            // escape will finish the draw operation
            if (e.Key == Key.Escape)
            {
                // Only polygon, polyline and polygon reshape modes are ended by Escape; the view
                // then returns to interactive mode.
                if (this.overlay.View.OperationMode == ViewOperationModes.DrawPolygon ||
                    this.overlay.View.OperationMode == ViewOperationModes.DrawPolyline ||
                    this.overlay.View.OperationMode == ViewOperationModes.ReshapePolygon)
                {
                    this.overlay.View.OperationMode = ViewOperationModes.Interactive;
                }
            }
        }

        /// <summary>
        /// Preview runs before the list handles the click, so the overlay's event handlers are
        /// registered before any row selection reaches it.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.GetOverlay())
            {
                return;
            }

            this.overlay.RegisterEventsHandler();
        }
    }
}
