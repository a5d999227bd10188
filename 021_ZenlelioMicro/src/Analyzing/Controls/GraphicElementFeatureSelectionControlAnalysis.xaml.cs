/*
 * Lets users move measurement features between a list of valid features and a list of selected
 * ones, and keeps both lists' selections in sync with same-named DataContext properties bound in
 * the constructor. A press on a list item records the source list, the opposite list as target and
 * the source's selected items. Moving past the system drag threshold starts a blocking drag with a
 * floating adorner, and a drop inside the target runs an add or delete command. Double-click,
 * arrow keys and the display column header also run application commands fetched by name.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Resources;
    using Zenlelio.Micro.Scripting;

    /// <summary>
    /// Interaction logic for GraphicElementFeatureSelectionControlAnalysis.xaml
    /// </summary>
    public sealed partial class GraphicElementFeatureSelectionControlAnalysis : ExtendedUserControl
    {
        /// <summary>
        /// Pushed to the DataContext only (OneWayToSource); the valid list's SelectionChanged
        /// handler is its only writer here.
        /// </summary>
        public static readonly DependencyProperty ValidFeaturesSelectionProperty = DependencyProperty.Register("ValidFeaturesSelection", typeof(System.Collections.IList), typeof(GraphicElementFeatureSelectionControlAnalysis), new UIPropertyMetadata(null));
        /// <summary>
        /// Bound two-way; whenever a new list arrives from either side, the change callback
        /// reselects exactly those items in the selected features list.
        /// </summary>
        public static readonly DependencyProperty SelectedFeaturesSelectionProperty = DependencyProperty.Register("SelectedFeaturesSelection", typeof(System.Collections.IList), typeof(GraphicElementFeatureSelectionControlAnalysis), new UIPropertyMetadata(null, SelectedFeatursSelection_Changed));
        /// <summary>
        /// Mirrors the search box text out to the DataContext on every keystroke; nothing in this
        /// control reads it back.
        /// </summary>
        public static readonly DependencyProperty FeatureSearchTextProperty = DependencyProperty.Register("FeatureSearchText", typeof(string), typeof(GraphicElementFeatureSelectionControlAnalysis), new UIPropertyMetadata(null));
        /// <summary>
        /// Bound two-way; each change re-fits both columns of the selected features list so their
        /// widths follow the new rows.
        /// </summary>
        public static readonly DependencyProperty SelectedFeaturesCountProperty = DependencyProperty.Register("SelectedFeaturesCount", typeof(int), typeof(GraphicElementFeatureSelectionControlAnalysis), new UIPropertyMetadata(0, SelectedFeaturesCount_Changed));
        /// <summary>
        /// Bound two-way to the DataContext; nothing else in this control reads or writes it.
        /// </summary>
        public static readonly DependencyProperty IsFeatureRenameEnabledProperty = DependencyProperty.Register("IsFeatureRenameEnabled", typeof(bool), typeof(GraphicElementFeatureSelectionControlAnalysis), new UIPropertyMetadata(false));

        /// <summary>
        /// Custom data format registered by name; OnDragOver offers Move only for data carrying it,
        /// so drags from anywhere else show no drop effect.
        /// </summary>
        private readonly DataFormat format = DataFormats.GetDataFormat("FeatureSelectionFormat");

        /// <summary>
        /// Position of the last left press, relative to this control; while it is null no drag can
        /// start.
        /// </summary>
        private Point? dragStartPoint;
        /// <summary>
        /// True while DoDragDrop runs, so mouse moves handled during that call cannot start a
        /// second drag.
        /// </summary>
        private bool dragging = false;
        private ListView dragSource;
        private ListView dragTarget;
        /// <summary>
        /// The source list's SelectedItems collection, captured on press and refreshed by the
        /// selection handlers, because the press is seen here before the list updates its
        /// selection.
        /// </summary>
        Object dragData;
        DragAdorner dragAdorner;
        /// <summary>
        /// Every adorner added during a drag, so all of them can be removed from the layer when the
        /// drag ends.
        /// </summary>
        List<Adorner> dragAdorners = new List<Adorner>();

        /// <summary>
        /// Set while ResetSelectedFeatureList changes item selection, so the resulting
        /// SelectionChanged events do not publish a half-built selection back to
        /// SelectedFeaturesSelection.
        /// </summary>
        private bool isFeatureSelectionChanging = false;

        /// <summary>
        /// Static property-changed callback; forwards to the instance so the list's visible
        /// selection follows the new value.
        /// </summary>
        private static void SelectedFeatursSelection_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            GraphicElementFeatureSelectionControlAnalysis graphicElementFeatureSelectionControlAnalysis = o as GraphicElementFeatureSelectionControlAnalysis;
            if (graphicElementFeatureSelectionControlAnalysis != null)
                graphicElementFeatureSelectionControlAnalysis.OnSelectedFeatursSelectionChanged();
        }

        /// <summary>
        /// Forwards count changes to the instance, which re-fits the selected list's columns.
        /// </summary>
        private static void SelectedFeaturesCount_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            GraphicElementFeatureSelectionControlAnalysis graphicElementFeatureSelectionControlAnalysis = o as GraphicElementFeatureSelectionControlAnalysis;
            if (graphicElementFeatureSelectionControlAnalysis != null)
                graphicElementFeatureSelectionControlAnalysis.OnSelectedFeatursCountChanged();
        }

        /// <summary>
        /// Re-fits an auto-sized column to its current content. Setting Width to NaN when it is
        /// already NaN changes nothing and causes no remeasure, so the column is first pinned to
        /// its actual width. Switching back to NaN then makes the GridView measure it again.
        /// Example: an auto column 80 wide is set to 80, then to NaN, and is sized anew against its
        /// rows.
        /// </summary>
        private static void ResizeGridViewColumn(GridViewColumn column)
        {
            if (double.IsNaN(column.Width))
            {
                column.Width = column.ActualWidth;
            }

            column.Width = double.NaN;
        }

        public GraphicElementFeatureSelectionControlAnalysis()
        {
            InitializeComponent();

            this.Unloaded += OnUnloaded;
            this.Loaded += OnLoaded;
            // Watches ItemsSource through its property descriptor so that a new source re-fits the
            // name column; the handler is removed in OnUnloaded because the descriptor keeps it
            // referenced.
            System.ComponentModel.TypeDescriptor.GetProperties(validFeaturesList)["ItemsSource"].AddValueChanged(validFeaturesList, OnValidFeaturesListItemsSourceChanged);

            // These bindings have no Source, so each resolves against the control's DataContext
            // and ties a dependency property to the view-model property of the same name.
            System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("ValidFeaturesSelection");
            binding.Mode = System.Windows.Data.BindingMode.OneWayToSource;
            System.Windows.Data.BindingOperations.SetBinding(this, ValidFeaturesSelectionProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("SelectedFeaturesSelection");
            // Two-way, so a selection set by the DataContext reaches the list through the change
            // callback.
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(this, SelectedFeaturesSelectionProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("SelectedFeaturesCount");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(this, SelectedFeaturesCountProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("FeatureSearchText");
            binding.Mode = System.Windows.Data.BindingMode.OneWayToSource;
            System.Windows.Data.BindingOperations.SetBinding(this, FeatureSearchTextProperty, binding);

            binding = new System.Windows.Data.Binding();
            binding.Path = new PropertyPath("IsFeatureRenameEnabled");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            System.Windows.Data.BindingOperations.SetBinding(this, IsFeatureRenameEnabledProperty, binding);
        }

        public System.Collections.IList ValidFeaturesSelection
        {
            get { return (System.Collections.IList)GetValue(ValidFeaturesSelectionProperty); }
            set { SetValue(ValidFeaturesSelectionProperty, value); }
        }

        public System.Collections.IList SelectedFeaturesSelection
        {
            get { return (System.Collections.IList)GetValue(SelectedFeaturesSelectionProperty); }
            set { SetValue(SelectedFeaturesSelectionProperty, value); }
        }

        public string FeatureSearchText
        {
            get { return (string)GetValue(FeatureSearchTextProperty); }
            set { SetValue(FeatureSearchTextProperty, value); }
        }

        public int SelectedFeaturesCount
        {
            get { return (int)GetValue(SelectedFeaturesCountProperty); }
            set { SetValue(SelectedFeaturesCountProperty, value); }
        }

        public bool IsFeatureRenameEnabled
        {
            get { return (bool)GetValue(IsFeatureRenameEnabledProperty); }
            set { SetValue(IsFeatureRenameEnabledProperty, value); }
        }

        public SelectedFeatures SelectedFeatures { get; set; }

        /// <summary>
        /// Top margin for a hint shown over the selected list: 40 % of the list's height, or 200
        /// before layout has given it a height. Example: a list 250 high gives a top of 100.
        /// </summary>
        public Thickness FeatureSelectionHintMargin
        {
            get
            {
                var height = selectedFeaturesList.ActualHeight;
                var top = double.IsNaN(height) || height == 0d ? 200d : 0.4 * height;
                return new Thickness(5, top, 5, 0);
            }
        }

        /// <summary>
        /// Prepares a possible drag on every left press over a list item, before the list itself
        /// handles the click. Source and target are chosen by which list contains the item. A press
        /// that is not on a list item returns before anything is recorded.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (!(e.OriginalSource is Visual sourceElement))
                return;

            // make sure we are over some listview item
            if (!(ExtendedVisualTreeHelper.FindVisualParent(sourceElement, typeof(ListViewItem), false) is ListViewItem targetListItem))
                return;

            // make sure we start on a list view
            ListView sourceView = ExtendedVisualTreeHelper.FindVisualParent(sourceElement, typeof(ListView), false) as ListView;
            if (sourceView == validFeaturesList)
            {
                dragSource = validFeaturesList;
                dragTarget = selectedFeaturesList;
                // The press has not yet changed this list's selection;
                // OnValidFeaturesListSelectionChanged refreshes dragData once it does.
                dragData = GetSelectedItemsFromValidFeatureList();
            }
            else if (sourceView == selectedFeaturesList)
            {
                dragSource = selectedFeaturesList;
                dragTarget = validFeaturesList;
                dragData = GetSelectedItemsFromSelectedFeatureList();
            }
            else
            {
                dragSource = null;
                dragTarget = null;
                dragData = null;
            }

            // remember the mouse position on left mouse down
            this.dragStartPoint = e.GetPosition(this);
        }

        /// <summary>
        /// A drag starts only once the pointer has moved past the system minimum distance from the
        /// press point on either axis, and only while the left button stays down and no drag is
        /// running.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            // we start dragging on movement to avoid unintended drag operations
            if (dragData != null && e.LeftButton == MouseButtonState.Pressed && !(dragging) && dragStartPoint.HasValue)
            {
                // calculate the distance between left mouse down and now
                Point position = e.GetPosition(this);
                double distX = Math.Abs(position.X - dragStartPoint.Value.X);
                double distY = Math.Abs(position.Y - dragStartPoint.Value.Y);

                // Example: with a 4-pixel minimum, a press at (10,10) and a move to (13,16) starts
                // a drag, because the vertical distance of 6 exceeds 4.
                if ((distX > SystemParameters.MinimumHorizontalDragDistance) ||
                    (distY > SystemParameters.MinimumVerticalDragDistance))
                {
                    // find the list item that is currently under the mouse
                    DependencyObject dependencyObject = InputHitTest(dragStartPoint.Value) as DependencyObject;
                    if (dependencyObject == null)
                    {
                        return;
                    }
                    // The list comes from a hit test at the press point rather than the current
                    // position, so the adorner is attached to the list where the press began.
                    ListView sourceView = ExtendedVisualTreeHelper.FindVisualParent(dependencyObject, typeof(ListView), false) as ListView;
                    if (sourceView == null)
                    {
                        return;
                    }

                    // Set before DoDragDrop so that mouse moves handled during the drag skip this
                    // whole block.
                    dragging = true;

                    // Returns null when there is no drag data or no adorner layer; the drag then
                    // proceeds without a visual.
                    AdornerLayer adornerLayer = InitializeAdornerLayer(sourceView);

                    // start to drag
                    DataObject dataObject = new DataObject();
                    // Stored under the custom format so that only this control's drop handlers
                    // accept it.
                    dataObject.SetData(format.Name, dragData);

                    // tell WPF that we are dragging the data as a move operation
                    // this method will fall through (block) until the drag is completed
                    DragDrop.DoDragDrop(dragSource, dataObject, DragDropEffects.Move);

                    // After the drop or a cancel, the drag flag, the press point and the adorners
                    // are cleared so that the next press starts fresh.
                    dragging = false;

                    // reset our mouse position on up (new location for the next drag)
                    dragStartPoint = null;

                    if (adornerLayer != null)
                    {
                        dragAdorner = null;

                        foreach (var adorner in dragAdorners) adornerLayer.Remove(adorner);
                        dragAdorners.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the press point so that a later move without a new press cannot start a drag;
        /// dragData and the source list keep their values.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);

            // reset our mouse position on up (new location for the next drag)
            dragging = false;
            dragStartPoint = null;
        }

        /// <summary>
        /// Called for every new SelectedFeaturesSelection, including the list built in
        /// OnSelectedFeaturesListSelectionChanged, which then reselects the same items under the
        /// isFeatureSelectionChanging guard.
        /// </summary>
        private void OnSelectedFeatursSelectionChanged()
        {
            ResetSelectedFeatureList(SelectedFeaturesSelection);
        }

        private void OnSelectedFeatursCountChanged()
        {
            ResizeGridViewColumn(selectedFeatureNameColumn);
            ResizeGridViewColumn(selectedFeatureDisplayColumn);
        }

        /// <summary>
        /// Double-clicking runs the add command, using the valid list's current selection as the
        /// null check.
        /// </summary>
        private void OnValidFeaturesListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddValidFeaturesToSelectedList(validFeaturesList.SelectedItems);
        }

        private void OnSearchFeatureNameTextChanged(object sender, TextChangedEventArgs e)
        {
            FeatureSearchText = searchFeatureName.Text;
        }

        /// <summary>
        /// Clicking the text in the display column header runs the DisplaySelectedFeatures command,
        /// if the command manager returns one for that name.
        /// </summary>
        private void OnDisplayHeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Commands are looked up by name and run with no parameter and no target; WPF then
            // routes a RoutedCommand from the element that has keyboard focus. A null lookup
            // result means nothing runs.
            RoutedCommand displaySelectedFeaturesCommand = ApplicationCommandManager.Instance.OpenRoutedCommand("DisplaySelectedFeatures");
            if (displaySelectedFeaturesCommand != null)
                displaySelectedFeaturesCommand.Execute(null, null);

        }

        /// <summary>
        /// A selection change in the available elements list re-fits all three columns of both
        /// feature lists to their current content.
        /// </summary>
        private void OnAvailableElementsListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ResizeGridViewColumn(validFeatureNameColumn);
            ResizeGridViewColumn(selectedFeatureNameColumn);
            ResizeGridViewColumn(selectedFeatureDisplayColumn);
        }

        /// <summary>
        /// Detaches the ItemsSource watcher added in the constructor.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            System.ComponentModel.TypeDescriptor.GetProperties(validFeaturesList)["ItemsSource"].RemoveValueChanged(validFeaturesList, OnValidFeaturesListItemsSourceChanged);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var descriptor = System.ComponentModel.TypeDescriptor.GetProperties(validFeaturesList)["ItemsSource"];
            descriptor.RemoveValueChanged(validFeaturesList, OnValidFeaturesListItemsSourceChanged);
            descriptor.AddValueChanged(validFeaturesList, OnValidFeaturesListItemsSourceChanged);
        }

        private void OnValidFeaturesListItemsSourceChanged(object sender, EventArgs e)
        {
            ResizeGridViewColumn(validFeatureNameColumn);
        }

        /// <summary>
        /// Publishes the valid list's selection and, while that list is the drag source, makes it
        /// the data of the pending drag.
        /// </summary>
        private void OnValidFeaturesListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ValidFeaturesSelection = GetSelectedItemsFromValidFeatureList();
            if (dragSource == validFeaturesList) dragData = ValidFeaturesSelection;
        }

        /// <summary>
        /// Copies the list's selection into SelectedFeaturesSelection only when it differs as a
        /// set. Otherwise changes caused by ResetSelectedFeatureList, or by the same selection
        /// arriving from the DataContext, would pass through the change callback again.
        /// </summary>
        private void OnSelectedFeaturesListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isFeatureSelectionChanging) return;

            // Equal counts plus every item of each side being contained in the other count as the
            // same selection. Example: SelectedItems [C, A] and a property value [A, C] are the
            // same, so nothing is published.
            bool isSame = false;
            if (SelectedFeaturesSelection != null && selectedFeaturesList.SelectedItems != null &&
                SelectedFeaturesSelection.Count == selectedFeaturesList.SelectedItems.Count)
            {
                isSame = true;

                foreach (var feature in selectedFeaturesList.SelectedItems)
                {
                    if (!SelectedFeaturesSelection.Contains(feature))
                    {
                        isSame = false;
                        break;
                    }
                }

                foreach (var feature in SelectedFeaturesSelection)
                {
                    if (!(selectedFeaturesList.SelectedItems.Contains(feature)))
                    {
                        isSame = false;
                        break;
                    }
                }
            }

            if (!isSame)
            {
                // The published list follows display order, not click order. Example: with items
                // A, B, C and C clicked before A, SelectedItems is [C, A] but the published list
                // is [A, C].
                List<object> selection = new List<object>();
                foreach (var feature in selectedFeaturesList.Items)
                {
                    if (selectedFeaturesList.SelectedItems.Contains(feature))
                        selection.Add(feature);
                }
                SelectedFeaturesSelection = selection;
            }

            // Keeps a pending drag from this list pointed at the up-to-date selection.
            if (dragSource == selectedFeaturesList) dragData = selectedFeaturesList.SelectedItems;
        }

        /// <summary>
        /// Up and Down run the move commands and are marked handled, so the list does not also move
        /// its own focus or selection. Every other key goes to the control's OnPreviewKeyDown.
        /// </summary>
        private void OnSelectedFeaturesListPreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    RoutedCommand moveUpSelectedFeaturesCommand = ApplicationCommandManager.Instance.OpenRoutedCommand("MoveUpSelectedFeatures");
                    if (moveUpSelectedFeaturesCommand != null)
                        moveUpSelectedFeaturesCommand.Execute(null, null);
                    e.Handled = true;
                    break;
                case Key.Down:
                    RoutedCommand moveDownSelectedFeaturesCommand = ApplicationCommandManager.Instance.OpenRoutedCommand("MoveDownSelectedFeatures");
                    if (moveDownSelectedFeaturesCommand != null)
                        moveDownSelectedFeaturesCommand.Execute(null, null);
                    e.Handled = true;
                    break;
                case Key.Right:
                default:
                    this.OnPreviewKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// The list is only checked for null, because the add command runs without a parameter;
        /// afterwards the valid list scrolls to its selected item.
        /// </summary>
        private void AddValidFeaturesToSelectedList(System.Collections.IList validFeatures)
        {
            if (validFeatures == null) return;

            RoutedCommand addSelectedFeaturesCommand = ApplicationCommandManager.Instance.OpenRoutedCommand("AddSelectedFeatures");
            if (addSelectedFeaturesCommand != null)
                addSelectedFeaturesCommand.Execute(null, null);
            validFeaturesList.ScrollIntoView(validFeaturesList.SelectedItem);
        }

        /// <summary>
        /// Same pattern with the delete command; the passed list only decides whether the command
        /// runs.
        /// </summary>
        private void RemoveSelectedFeaturesFromList(System.Collections.IList selectedFeatureInfos)
        {
            if (selectedFeatureInfos == null) return;

            RoutedCommand deleteSelectedFeaturesCommand = ApplicationCommandManager.Instance.OpenRoutedCommand("DeleteSelectedFeatures");
            if (deleteSelectedFeaturesCommand != null)
                deleteSelectedFeaturesCommand.Execute(null, null);
        }

        private void ResizeFrameworkElement(FrameworkElement fe)
        {
            if (fe == null) return;

            if (double.IsNaN(fe.Width))
            {
                fe.Width = fe.ActualWidth;
            }

            fe.Width = double.NaN;
        }

        private System.Collections.IList GetSelectedItemsFromValidFeatureList()
        {
            return validFeaturesList.SelectedItems;
        }

        System.Collections.IList GetSelectedItemsFromSelectedFeatureList()
        {
            return selectedFeaturesList.SelectedItems;
        }

        System.Collections.IList GetSelectedItemsFromSelectedFeatureList(IList<int> selectedItemsIndexes)
        {
            foreach (MeasurementFeatureInfo feature in selectedFeaturesList.SelectedItems)
            {
                selectedItemsIndexes.Add(selectedFeaturesList.Items.IndexOf(feature));
            }

            return selectedFeaturesList.SelectedItems;
        }

        private void InvalidateListViewItemContainer(ListView listView)
        {
            if (listView == null) return;

            foreach (var feature in listView.Items)
            {
                ListViewItem item = listView.ItemContainerGenerator.ContainerFromItem(feature) as ListViewItem;
                if (item != null)
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Makes the selected list's visible selection equal to the given items: all containers are
        /// deselected first, then each given item that has a container is selected. Items with no
        /// generated container are left unchanged. A null argument leaves the selection untouched.
        /// </summary>
        private void ResetSelectedFeatureList(System.Collections.IList selectedItems)
        {
            if (selectedItems != null)
            {
                // The guard stops each IsSelected change from running the comparison in
                // OnSelectedFeaturesListSelectionChanged and publishing a partial selection.
                isFeatureSelectionChanging = true;
                foreach (var feature in selectedFeaturesList.Items)
                {
                    ListViewItem item = this.selectedFeaturesList.ItemContainerGenerator.ContainerFromItem(feature) as ListViewItem;
                    if (item != null)
                    {
                        item.IsSelected = false;
                    }
                }

                foreach (var feature in selectedItems)
                {
                    ListViewItem item = this.selectedFeaturesList.ItemContainerGenerator.ContainerFromItem(feature) as ListViewItem;
                    if (item != null)
                    {
                        item.IsSelected = true;
                    }
                }
                isFeatureSelectionChanging = false;
            }
        }

        /// <summary>
        /// Enter and leave reuse OnDragOver for the effect and the adorner position, then show or
        /// hide the adorner so that it appears only while the pointer is over a list.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
            if (dragAdorner != null) dragAdorner.Visibility = Visibility.Visible;
            e.Handled = true;
        }

        private void OnDragLeave(object sender, DragEventArgs e)
        {
            OnDragOver(sender, e);
            if (dragAdorner != null) dragAdorner.Visibility = Visibility.Hidden;
            e.Handled = true;
        }

        /// <summary>
        /// Move is offered only for data in this control's format; the adorner follows the pointer
        /// either way.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(format.Name))
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            UpdateDragAdornerLocation(e.GetPosition(this));
            e.Handled = true;
        }

        /// <summary>
        /// Acts only when the drop lands inside the bounds of the list opposite the drag source, so
        /// a drop back on the source list is ignored. Example: dragging from the valid list in the
        /// left column and dropping on it gives a negative X relative to the selected list on the
        /// right, so nothing happens.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if ((e.AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
            {
                return;
            }

            dragging = false;
            dragStartPoint = null;

            e.Handled = true;

            // Measured relative to dragTarget rather than the list that raised the event, since
            // both lists share this handler.
            Point position = e.GetPosition(dragTarget);
            if (position.X < 0 || position.X > dragTarget.ActualWidth ||
                position.Y < 0 || position.Y > dragTarget.ActualHeight)
            {
                return;
            }

            object data = e.Data.GetData(format.Name);
            if (data == null)
            {
                return;
            }

            // Valid features dropped on the selected list are added. Selected features dropped on
            // the valid list are deleted, and the selected list then scrolls to its remaining
            // selected item.
            if (dragSource == validFeaturesList)
            {
                AddValidFeaturesToSelectedList(data as System.Collections.IList);
            }
            else if (dragSource == selectedFeaturesList)
            {
                RemoveSelectedFeaturesFromList(data as System.Collections.IList);
                selectedFeaturesList.ScrollIntoView(selectedFeaturesList.SelectedItem);
            }
        }

        /// <summary>
        /// Moves the adorner to the pointer by converting this control's coordinates into those of
        /// the adorned list.
        /// </summary>
        void UpdateDragAdornerLocation(Point moveTo)
        {
            if (dragAdorner == null) return;

            var startPoint = dragStartPoint.Value;

            // perform the offset on the adorners and not on the floating windows since
            // a window can never go outside the desktop area, while an adorner can be 
            // positioned where ever it wants
            Point position = TranslatePoint(moveTo, dragAdorner.AdornedElement);
            dragAdorner.SetOffsets(position.X, position.Y);
        }

        /// <summary>
        /// Builds the drag visual: a list box of the dragged items' NameLocalized values, painted
        /// through a VisualBrush onto a DragAdorner at 0.3 opacity over the source list. Returns
        /// the layer so the caller can remove the adorners, or null when there is no data or no
        /// layer.
        /// </summary>
        AdornerLayer InitializeAdornerLayer(FrameworkElement adornedElement)
        {
            if (dragData == null) return null;

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(this);
            if (adornerLayer == null)
            {
                return null;
            }

            ExtendedListBox copy = new ExtendedListBox();
            copy.HorizontalAlignment = HorizontalAlignment.Left;
            copy.VerticalAlignment = VerticalAlignment.Center;
            List<string> names = new List<string>();
            // Width is the longest name's character count times the width of "A" in the
            // application font; starting at 1 keeps it at least one character wide. Example: names
            // "Area" and "Perimeter" give 9 times the width of "A" and a height of two text lines.
            double width = 1;

            System.Collections.IList features = dragData as System.Collections.IList;
            if (features != null && features.Count > 0)
            {
                foreach (var feature in features)
                {
                    // NameLocalized is read by reflection, so any item type that exposes it is
                    // shown; items without that property are left out of the visual.
                    Type type = feature.GetType();
                    PropertyInfo propertyInfo = type.GetProperty("NameLocalized");
                    if (propertyInfo != null)
                    {
                        object tmp = propertyInfo.GetValue(feature, null);
                        string name = tmp.ToString();
                        names.Add(name);
                        width = width > name.Length ? width : name.Length;
                    }
                }
            }

            FormattedText text = new FormattedText("A", System.Globalization.CultureInfo.CurrentUICulture, 
                FlowDirection.LeftToRight, new Typeface(ApplicationOptions.FontFamily), this.FontSize, this.Foreground);
            width *= text.Width;
            copy.ItemsSource = names;
            
            copy.UpdateLayout();

            VisualBrush vb = new VisualBrush(copy);

            dragAdorner = new DragAdorner(adornedElement, new Size(width, text.Height * names.Count), vb);
            dragAdorner.Opacity = 0.3;

            // Also tracked in dragAdorners so that OnPreviewMouseMove can remove it when the drag
            // ends.
            adornerLayer.Add(dragAdorner);
            dragAdorners.Add(dragAdorner);

            return adornerLayer;
        }
    }
}
