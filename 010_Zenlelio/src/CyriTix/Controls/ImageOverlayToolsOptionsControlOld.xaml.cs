/*
 * Keeps the list of overlay shapes and the overlay's selection in step. A selection made in the
 * list is written to the overlay, and a SelectedElements change from the overlay is copied back
 * into the list, with a flag that keeps the two from feeding each other. Header clicks flip one
 * stored flag per column and apply it to every element of the active layer, or cycle the sort
 * order of the bound ActiveLayerElements view. Columns are recorded once, by their position in the
 * XAML, so they can be removed and later put back at the right place. A context menu that is
 * rebuilt on each opening picks the active layer.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix.View;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;
using Key = System.Windows.Input.Key;

namespace CyriTix.Controls
{
    /// <summary>
    ///     Interaction logic for ImageOverlayToolsOptionsControlOld.xaml
    /// </summary>
    public partial class ImageOverlayToolsOptionsControlOld
    {
        #region Private variables
        /// <summary>
        /// True while UpdateSelection changes the list's selection itself, so
        /// OverlayListView_SelectionChanged returns early instead of writing that selection back to
        /// the overlay.
        /// </summary>
        private bool handled;
        /// <summary>
        /// Per-control toggle states for the header clicks; they are not read from the elements, so
        /// the first click sets every element to the flipped stored value even when the elements
        /// were mixed.
        /// </summary>
        private bool isPositionFixed;
        private bool isMeasureEnabled;
        private bool isIDVisible;
        private bool isAnnotationVisible;
        /// <summary>
        /// Starts true, so the first click on the Visible header collapses all elements.
        /// </summary>
        private bool isOverlayVisible = true;
        /// <summary>
        /// Refreshed from the data context by GetOverlay and OnViewPropertyChanged; several
        /// handlers only check it for null and do not refresh it.
        /// </summary>
        private LayersViewModel overlay;
        /// <summary>
        /// Keys 0 to 6 follow the XAML column order (Visible, Fix, Type, ID, Annotation, Measure,
        /// Name) and keep the column objects while they are removed from the GridView.
        /// </summary>
        private Dictionary<int, GridViewColumn> gridViewColumnDir;
        private Dictionary<int, double> gridViewColumnWidthDir;
        #endregion

        #region Construction and Destruction

        public ImageOverlayToolsOptionsControlOld()
        {
            InitializeComponent();
        }
        #endregion

        #region Shared event handlers

        /// <summary>
        /// Besides rewiring handlers, closes the CustomGraphicsWindow when the data context becomes
        /// null.
        /// </summary>
        private void MainContent_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name == "DataContext" && e.NewValue == null)
            {
                var win = WindowManager.GetWindow("CustomGraphicsWindow");
                if (win != null && win.IsVisible)
                {
                    win.Close();
                }
            }

            if (mainContent.DataContext is ImageViewModel viewModel)
            {
                viewModel.PropertyChanged += OnViewPropertyChanged;
                this.overlay = viewModel.Overlay;
                this.overlay.PropertyChanged += Overlay_PropertyChanged;

                // Removing before adding keeps the handler registered once; it removes itself
                // after the first layout pass.
                overlayListView.LayoutUpdated -= OnOverlayListViewLayoutUpdated;
                overlayListView.LayoutUpdated += OnOverlayListViewLayoutUpdated;
            }
            // Detaches from the previous overlay so a replaced view model no longer drives this
            // list.
            if (e.OldValue is ImageViewModel)
            {
                (e.OldValue as ImageViewModel).PropertyChanged -= OnViewPropertyChanged;
                (e.OldValue as ImageViewModel).Overlay.PropertyChanged -= Overlay_PropertyChanged;
            }

            // Filled only once, here or in OnLoaded, whichever runs first, while all seven columns
            // are still in the GridView.
            if (gridViewColumnDir == null)
            {
                gridViewColumnDir = new Dictionary<int, GridViewColumn>();
                gridViewColumnWidthDir = new Dictionary<int, double>();
                int index = 0;
                foreach (GridViewColumn col in (overlayListView.View as GridView).Columns)
                {
                    gridViewColumnDir[index] = col;
                    gridViewColumnWidthDir[index] = col.ActualWidth;
                    index++;
                }
            }
        }
        /// <summary>
        /// When the view model swaps its Overlay, moves the SelectedElements listener from the old
        /// overlay to the new one.
        /// </summary>
        private void OnViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Overlay", System.StringComparison.Ordinal))
            {
                if (this.overlay != null)
                {
                    this.overlay.PropertyChanged -= Overlay_PropertyChanged;
                }
                if (sender is ImageViewModel viewModel)
                {
                    this.overlay = viewModel.Overlay;
                    this.overlay.PropertyChanged += Overlay_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Runs once after the list has laid out its items, so the overlay's current selection can
        /// be shown, then unsubscribes.
        /// </summary>
        private void OnOverlayListViewLayoutUpdated(object sender, System.EventArgs e)
        {
            UpdateSelection();
            overlayListView.LayoutUpdated -= OnOverlayListViewLayoutUpdated;
        }

        /// <summary>
        /// Copies the overlay's selection into the list. It does nothing when both already hold the
        /// same elements, checked by equal count plus containment.
        /// </summary>
        private void UpdateSelection(GraphicElementCollection selectedElements)
        {
            using (new TimingSection(typeof(ImageOverlayToolsOptionsControl), 1, "UpdateSelection", "UpdateSelection"))
            {
                // Unselect all
                if (selectedElements == null || selectedElements.Count < 1)
                {
                    overlayListView.UnselectAll();
                    return;
                }

                // Equal counts and every overlay element present in the list selection means the
                // two sets match.
                bool selected = selectedElements.Count > 0 && overlayListView.SelectedItems.Count > 0 && selectedElements.Count == overlayListView.SelectedItems.Count;

                if (selected)
                {
                    foreach (GraphicElement item in selectedElements)
                    {
                        if (!overlayListView.SelectedItems.Contains(item))
                        {
                            selected = false;
                            break;
                        }
                    }
                }

                if (!selected)
                {
                    // Suppresses SelectionChanged for every item toggled below; reset at the end.
                    this.handled = true;
                    // Picks the cheaper way to reach the target state. With 10 items and 7
                    // selected, 7 > 10 / 2 = 5, so it selects all and clears 3. With 4 selected,
                    // it clears all and sets 4.
                    if (selectedElements.Count > (overlayListView.Items.Count / 2))
                    {
                        overlayListView.SelectAll();
                        foreach (GraphicElement element in overlayListView.Items)
                        {
                            if (!selectedElements.Contains(element))
                            {
                                // A row's container may not exist until it is scrolled into view;
                                // items whose container is still null keep their current state.
                                overlayListView.ScrollIntoView(element);
                                var fel = overlayListView.ItemContainerGenerator.ContainerFromItem(element) as ListViewItem;
                                if (fel != null)
                                {
                                    fel.IsSelected = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        overlayListView.UnselectAll();
                        foreach (GraphicElement element in overlayListView.Items)
                        {
                            if (selectedElements.Contains(element))
                            {
                                overlayListView.ScrollIntoView(element);
                                var fel = overlayListView.ItemContainerGenerator.ContainerFromItem(element) as ListViewItem;
                                if (fel != null)
                                {
                                    fel.IsSelected = true;
                                }
                            }
                        }
                    }
                    
                    this.handled = false;
                }
            }
        }

        /// <summary>
        /// Only SelectedElements changes are handled; every other overlay property is ignored.
        /// </summary>
        private void Overlay_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedElements":
                    UpdateSelection();
                    break;
            }
        }
        #endregion
        #region FrameworkElement event handlers
        /// <summary>
        /// Needs a valid ImageViewModel overlay; without one, the column table, advanced columns
        /// and visibility hook are not set up on this load.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            mainContent.DataContextChanged += MainContent_DataContextChanged;
            if (mainContent.DataContext is ImageViewModel loadedViewModel)
            {
                loadedViewModel.PropertyChanged -= OnViewPropertyChanged;
                loadedViewModel.PropertyChanged += OnViewPropertyChanged;
            }

            if (!GetOverlay())
            {
                return;
            }

            if (mainContent.DataContext != null && mainContent.DataContext is ImageViewModel)
            {
                (mainContent.DataContext as ImageViewModel).Overlay.PropertyChanged += Overlay_PropertyChanged;
            }

            if (gridViewColumnDir == null)
            {
                gridViewColumnDir = new Dictionary<int, GridViewColumn>();
                gridViewColumnWidthDir = new Dictionary<int, double>();
                int index = 0;
                foreach (GridViewColumn col in (overlayListView.View as GridView).Columns)
                {
                    gridViewColumnDir[index] = col;
                    gridViewColumnWidthDir[index] = col.ActualWidth;
                    index++;
                }
            }

            ShowAdvancedListViewColumns();
            AutoColorAdvancedContent.IsVisibleChanged += OtherAdvancedContent_IsVisibleChanged;
        }

        /// <summary>
        /// Any change in the advanced area's visibility re-evaluates which advanced columns are
        /// shown.
        /// </summary>
        private void OtherAdvancedContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ShowAdvancedListViewColumns();
        }

        /// <summary>
        /// Reads the ShowAdvancedMode attached property as seen on this control and shows or hides
        /// columns 3, 4 and 5 together.
        /// </summary>
        private void ShowAdvancedListViewColumns()
        {
            bool advancedMode = (bool)this.GetValue(AdvancedContainer.ShowAdvancedModeProperty);

            ShowGridViewColumn(3, advancedMode); //Id
            ShowGridViewColumn(4, advancedMode); //Show Annotation
            ShowGridViewColumn(5, advancedMode); //Show Measurement
        }

        /// <summary>
        /// The data context hook and the view model and overlay handlers added in OnLoaded are
        /// removed.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            mainContent.DataContextChanged -= MainContent_DataContextChanged;

            if (mainContent.DataContext is ImageViewModel unloadedViewModel && unloadedViewModel.Overlay != null)
            {
                unloadedViewModel.PropertyChanged -= OnViewPropertyChanged;
                unloadedViewModel.Overlay.PropertyChanged -= Overlay_PropertyChanged;
            }
        }

        /// <summary>
        /// Pushes the list selection to the overlay unless a programmatic update is running or the
        /// overlay has its selection updates switched off.
        /// </summary>
        private void OverlayListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!GetOverlay())
            {
                return;
            }

            if (handled == true)
            {
                return;
            }

            if (!this.overlay.SelectedElementsUpdateEnabled)
            {
                return;
            }

            // An empty list selection is not pushed, so clearing the list leaves the overlay's
            // selection unchanged.
            if (overlayListView.SelectedItems.Count > 0)
            {
                var selectedElements = new GraphicElementCollection();
                foreach (GraphicElement element in overlayListView.SelectedItems)
                {
                    // Elements the overlay will not select are dropped, so the overlay may end up
                    // with fewer elements than the list shows as selected.
                    if (this.overlay.IsElementSelectable(element))
                    {
                        selectedElements.Add(element);
                    }
                }
                this.overlay.SelectedElements = selectedElements;
                this.overlay.CenterViewportToSelection(selectedElements);
            }
        }
        #endregion
        /// <summary>
        /// Re-reads the overlay from the data context on every call; returns false when the context
        /// is not an ImageViewModel or its Overlay is null.
        /// </summary>
        private bool GetOverlay()
        {
            if (mainContent.DataContext == null || !(mainContent.DataContext is ImageViewModel))
            {
                return false;
            }
            this.overlay = (mainContent.DataContext as ImageViewModel).Overlay;

            if (this.overlay == null)
            {
                return false;
            }

            return true;
        }

        #region OverlayListViewHeaderClicks

        /// <summary>
        /// Only elements with an annotation are changed; the others keep their annotation flag.
        /// </summary>
        private void AnnotationVisibilityHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isAnnotationVisible = !this.isAnnotationVisible;

            if (this.overlay != null)
            {
                foreach (GraphicElement element in this.overlay.ActiveLayer.Elements)
                {
                    if (element.Metadata.HasAnnotation)
                    {
                        element.IsAnnotationVisible = this.isAnnotationVisible;
                    }
                }
            }
        }

        /// <summary>
        /// Ascending first, then it alternates. The direction check reads the first sort
        /// description whatever its property, so going from a Type sort to Name continues from that
        /// sort's direction.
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

        /// <summary>
        /// Removes all sorting, so the view falls back to the order of its source collection.
        /// </summary>
        private void IDHeader_ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (this.overlay != null)
            {
                this.overlay.ActiveLayerElements.SortDescriptions.Clear();
            }
        }

        /// <summary>
        /// Same cycle as the Name header, keyed on IconName and sharing the same sort description
        /// list.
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

        /// <summary>
        /// Sets the displayed-ID flag on every element of the active layer; unlike the annotation
        /// toggle, it does not filter elements.
        /// </summary>
        private void IDHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isIDVisible = !this.isIDVisible;

            if (this.overlay != null)
            {
                foreach (GraphicElement element in this.overlay.ActiveLayer.Elements)
                {
                    element.IsDisplayIdVisible = this.isIDVisible;
                }
            }
        }

        /// <summary>
        /// IsProtected is set on every element of the active layer; the first click protects all of
        /// them.
        /// </summary>
        private void FixPositionHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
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

        /// <summary>
        /// Only elements with CanMeasureEnable get their measurement visibility changed.
        /// </summary>
        private void MeasureEnabledHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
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

        #region OverlayListViewColumns

        #region ShowColumn

        /// <summary>
        /// Out-of-range ids are ignored. Showing a column already present or hiding one already
        /// absent does nothing.
        /// </summary>
        private void ShowGridViewColumn(int columnId, bool shown)
        {
            GridView gridView = overlayListView.View as GridView;

            if (columnId >= 0 && columnId < gridViewColumnDir.Count)
            {
                if (shown)
                {
                    if (!gridView.Columns.Contains(gridViewColumnDir[columnId]))
                    {
                        // Reinserted relative to the other columns still shown, so the XAML order
                        // is kept.
                        gridView.Columns.Insert(GetColumnInsertionPosition(columnId, gridView.Columns), gridViewColumnDir[columnId]);

                        // We need to set the Width of the column twice, even when changing it to the same value.
                        gridViewColumnDir[columnId].Width = 0;
                        gridViewColumnDir[columnId].Width = double.NaN;
                    }
                }
                else
                {
                    if (gridView.Columns.Contains(gridViewColumnDir[columnId]))
                    {
                        gridView.Columns.Remove(gridViewColumnDir[columnId]);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the shown columns, looks up each one's XAML id and moves the position past every
        /// column whose id is not larger than columnId. It stops at the first larger id. With ids
        /// 0, 1, 2 and 6 shown, inserting 4 gives 3, just before Name.
        /// </summary>
        private int GetColumnInsertionPosition(int columnId, GridViewColumnCollection columns)
        {
            if (columns == null)
            {
                // With no collection, the column goes first.
                return 0;
            }

            int position = 0;

            for (int index = 0; index < columns.Count; index++)
            {
                foreach (int id in gridViewColumnDir.Keys)
                {
                    if (columns[index] == gridViewColumnDir[id])
                    {
                        if (columnId >= id)
                        {
                            position = index + 1;
                        }
                        else
                        {
                            // Pushing index to the end also ends the outer loop once the inner
                            // break runs.
                            index = columns.Count;
                            break;
                        }
                    }
                }
            }
            
            return position;
        }

        #endregion

        #endregion
        /// <summary>
        /// Forces a layout pass first so item containers exist before
        /// UpdateSelection(GraphicElementCollection) looks them up.
        /// </summary>
        private void UpdateSelection()
        {
            if (GetOverlay())
            {
                overlayListView.UpdateLayout();
                UpdateSelection(this.overlay.SelectedElements);
            }
        }
        #region Commands methods
        /// <summary>
        /// Needs at least two selected rows and groups them as selected in the list, without the
        /// selectable filter used in OverlayListView_SelectionChanged.
        /// </summary>
        private void GroupOverlay(object sender, ExecutedRoutedEventArgs e)
        {
            if (!GetOverlay())
            {
                return;
            }

            if (this.overlayListView.SelectedItems.Count >= 2)
            {
                var selectedElements = new GraphicElementCollection();

                foreach (GraphicElement element in this.overlayListView.SelectedItems)
                {
                    selectedElements.Add(element);
                }

                this.overlay.Command.GroupElements(selectedElements);
            }
        }

        /// <summary>
        /// Each ShowColumn command handler casts its parameter to bool, so a non-bool parameter
        /// throws InvalidCastException; the index is the column's XAML position.
        /// </summary>
        private void ShowColumnOverlayVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGridViewColumn(0, (bool)e.Parameter);
        }

        private void ShowColumnOverlayFixPosition(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGridViewColumn(1, (bool)e.Parameter);
        }

        private void ShowColumnOverlayType(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGridViewColumn(2, (bool)e.Parameter);
        }

        private void ShowColumnOverlayId(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGridViewColumn(3, (bool)e.Parameter);
        }

        private void ShowColumnOverlayAnnotationVisibility(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGridViewColumn(4, (bool)e.Parameter);
        }

        private void ShowColumnOverlayMeasureEnabled(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGridViewColumn(5, (bool)e.Parameter);
        }

        private void ShowColumnOverlayName(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGridViewColumn(6, (bool)e.Parameter);
        }

        /// <summary>
        /// Opens the overlay format chooser for the selected element unless its metadata reports
        /// HasNone.
        /// </summary>
        private void OnOverlayListViewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            GraphicElement element = (sender as ExtendedListView).SelectedItem as GraphicElement;
            if (element != null)
            {
                if (!element.Metadata.HasNone)
                {
                    overlay.View.IsOverlayFormatChooserVisible = true;
                }
            }
        }
        #endregion
        /// <summary>
        /// Escape runs three independent checks in order: close the format chooser, drop a kept
        /// shape selection after a new shape was drawn, and leave drawing or annotation editing
        /// modes.
        /// </summary>
        private void ImageOverlayToolsOptions_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && overlay.View.IsOverlayFormatChooserVisible)
            {
                overlay.View.IsOverlayFormatChooserVisible = false;
            }

            // Clearing NextNewShapeCategory together with the kept selection means the next shape
            // does not reuse the previous category.
            if (e.Key == Key.Escape && overlay.View.Overlay.IsShapeSelectionKept && overlay.NewGraphicElementDrawn)
            {
                overlay.View.Overlay.IsShapeSelectionKept = false;
                overlay.NextNewShapeCategory = null;
            }

            if (e.Key == Key.Escape)
            {
                // Only these three modes are reset; any other operation mode survives Escape.
                if (overlay.View.OperationMode == ViewOperationModes.MeasurementDraw || overlay.View.OperationMode == ViewOperationModes.AnnotationEditing || overlay.View.OperationMode == ViewOperationModes.ShapeDraw)
                {
                    overlay.View.OperationMode = ViewOperationModes.Default;
                }
            }
        }

        /// <summary>
        /// Switches off automatic choice, then activates every layer whose localized usage string
        /// equals the clicked header. Two layers sharing that string would both be set active.
        /// </summary>
        private void ActiveLayerManualChange_Click(object sender, RoutedEventArgs e)
        {
            this.overlay.IsActiveLayerAutomaticSet = false;

            foreach (var layer in this.overlay.Layers)
            {
                if ((string)((MenuItem)sender).Header == layer.UsageLocalizedString)
                {
                    layer.Active = true;
                    
                }
            }

            // Notifies the overlay only after the Active flags are set, then clears the pending
            // shape category.
            this.overlay.OnActiveLayerManualChange();
            overlay.NextNewShapeCategory = null;
        }

        /// <summary>
        /// Only calls OnActiveLayerManualChange; it leaves IsActiveLayerAutomaticSet and the
        /// layers' Active flags untouched.
        /// </summary>
        private void ActiveLayerAutomaticSet_Click(object sender, RoutedEventArgs e)
        {
            this.overlay.OnActiveLayerManualChange();
        }

        /// <summary>
        /// Rebuilds the submenu on every opening so it matches the current layers: the first item
        /// (Automatic) is kept, followed by a separator and one checkable item per layer.
        /// </summary>
        private void LayersContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Saved before Clear so the Automatic item and its Click handler survive the rebuild.
            var activeLayer = (MenuItem)this.MenuItemActiveLayer.Items[0];
            this.MenuItemActiveLayer.Items.Clear();
            this.MenuItemActiveLayer.Items.Add(activeLayer);
            this.MenuItemActiveLayer.Items.Add(new Separator());

            foreach (GraphicLayer layer in overlay.Layers)
            {
                var onDemandItem = new MenuItem();
                onDemandItem.Header = layer.UsageLocalizedString;
                onDemandItem.ToolTip = layer.UsageLocalizedString;
                onDemandItem.IsChecked = layer.Active;
                // Each item's header is what ActiveLayerManualChange_Click later compares against
                // the layers to find the one to activate.
                onDemandItem.Click += ActiveLayerManualChange_Click;
                this.MenuItemActiveLayer.Items.Add(onDemandItem);
            }
        }

        /// <summary>
        /// Runs on every mouse press inside the control, tunnelling before child controls see it,
        /// and calls RegisterEventsHandler on the current overlay.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!GetOverlay())
            {
                return;
            }

            this.overlay.RegisterEventsHandler();
        }
    }
}
