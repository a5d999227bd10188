/*
 * Lets the user assemble a measurement program by moving graphic elements and features between
 * three panes, all bound to the surrounding DataContext. Double-clicks in the element and feature
 * lists push the current list selection into the data context through one-way-to-source
 * properties, and the search box pushes its text the same way. The middle tree shows the chosen
 * elements with their features as children, and its selection is kept in step with
 * CurrentSelection in both directions. Dragging inside the tree reorders elements or features.
 * Dragging a tree item back onto a list runs the DeleteSelectedFeatures command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for InteractiveMeasureProgramDefinitionControl.xaml
    /// </summary>
    public partial class InteractiveMeasureProgramDefinitionControl : ExtendedUserControl
    {
        /// <summary>
        /// Pointer position in tree coordinates at the last left button press; the drag threshold
        /// in OnTreeViewMouseMove is measured from here.
        /// </summary>
        private Point lastDragPosition;
        /// <summary>
        /// Set only when the dragged tree item is a top-level GraphicElementInfo and null when a
        /// feature is dragged, which makes the element reordering in OnTreeViewDrop skip.
        /// </summary>
        private GraphicElementInfo draggedElement;
        /// <summary>
        /// Holds the tree item carried by the most recent drag started in this control. The list
        /// drag handlers decide by its type whether to accept it, and OnTreeViewDrop reads it as
        /// the feature to move.
        /// </summary>
        private object dragData;
        private System.Windows.DataFormat format = DataFormats.GetDataFormat("FeatureSelectionFormat");

        /// <summary>
        /// Pushed to the data context only and never read back; the double-click handlers show how
        /// a repeat of the same selection still reaches the source.
        /// </summary>
        public static readonly DependencyProperty AvailableElementsSelectionProperty =
            DependencyProperty.Register(
                "AvailableElementsSelection",
                typeof(IList),
                typeof(InteractiveMeasureProgramDefinitionControl),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty ValidFeaturesSelectionProperty =
           DependencyProperty.Register(
               "ValidFeaturesSelection",
               typeof(IList),
               typeof(InteractiveMeasureProgramDefinitionControl),
               new UIPropertyMetadata(null));

        /// <summary>
        /// Bound both ways, so a tree selection reaches the data context and a selection set there
        /// is shown in the tree through CurrentSelection_Changed.
        /// </summary>
        public static readonly DependencyProperty CurrentSelectionProperty =
            DependencyProperty.Register(
               "CurrentSelection",
               typeof(object),
               typeof(InteractiveMeasureProgramDefinitionControl),
               new UIPropertyMetadata(null, CurrentSelection_Changed));

        public static readonly DependencyProperty FeatureSearchTextProperty =
           DependencyProperty.Register(
              "FeatureSearchText",
              typeof(string),
              typeof(InteractiveMeasureProgramDefinitionControl),
              new UIPropertyMetadata(null));

        public InteractiveMeasureProgramDefinitionControl()
        {
            this.InitializeComponent();

            // None of these bindings names a Source, so each path resolves against this control's
            // inherited DataContext. Each path uses the same name as the property it fills.
            Binding availableElementsSelectionBinding = new Binding();
            availableElementsSelectionBinding.Path = new System.Windows.PropertyPath("AvailableElementsSelection");
            availableElementsSelectionBinding.Mode = BindingMode.OneWayToSource;
            BindingOperations.SetBinding(this, InteractiveMeasureProgramDefinitionControl.AvailableElementsSelectionProperty, availableElementsSelectionBinding);

            Binding validFeaturesSelectionBinding = new Binding();
            validFeaturesSelectionBinding.Path = new System.Windows.PropertyPath("ValidFeaturesSelection");
            validFeaturesSelectionBinding.Mode = BindingMode.OneWayToSource;
            BindingOperations.SetBinding(this, InteractiveMeasureProgramDefinitionControl.ValidFeaturesSelectionProperty, validFeaturesSelectionBinding);

            Binding currentSelectionBinding = new Binding();
            currentSelectionBinding.Path = new System.Windows.PropertyPath("CurrentSelection");
            currentSelectionBinding.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(this, InteractiveMeasureProgramDefinitionControl.CurrentSelectionProperty, currentSelectionBinding);         

            Binding featureSearchTextBinding = new Binding();
            featureSearchTextBinding.Path = new System.Windows.PropertyPath("FeatureSearchText");
            featureSearchTextBinding.Mode = BindingMode.OneWayToSource;
            BindingOperations.SetBinding(this, InteractiveMeasureProgramDefinitionControl.FeatureSearchTextProperty, featureSearchTextBinding);    
        }

        public IList AvailableElementsSelection
        {
            get { return (IList)GetValue(AvailableElementsSelectionProperty); }
            set { SetValue(AvailableElementsSelectionProperty, value); }
        }

        public IList ValidFeaturesSelection
        {
            get { return (IList)GetValue(ValidFeaturesSelectionProperty); }
            set { SetValue(ValidFeaturesSelectionProperty, value); }
        }

        public object CurrentSelection
        {
            get { return GetValue(CurrentSelectionProperty); }
            set { SetValue(CurrentSelectionProperty, value); }
        }

        public string FeatureSearchText
        {
            get { return (string)GetValue(FeatureSearchTextProperty); }
            set { SetValue(FeatureSearchTextProperty, value); }
        }

        /// <summary>
        /// Forwards to the instance method; this callback runs only when the stored value actually
        /// changes.
        /// </summary>
        private static void CurrentSelection_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            InteractiveMeasureProgramDefinitionControl control = d as InteractiveMeasureProgramDefinitionControl;

            if (control != null)
            {
                control.CurrentSelectionChanged();
            }
        }

        /// <summary>
        /// Walks up the visual tree from the element hit by the drop and returns the enclosing
        /// TreeViewItem, or null when there is none.
        /// </summary>
        private static System.Windows.Controls.TreeViewItem GetNearestTreeViewItem(DependencyObject dependencyObject)
        {
            if (dependencyObject == null)
                return null;

            dependencyObject = ExtendedVisualTreeHelper.FindVisualParent(dependencyObject, typeof(System.Windows.Controls.TreeViewItem), false);

            if (dependencyObject == null)
                return null;

            return dependencyObject as System.Windows.Controls.TreeViewItem;
        }

        private void CurrentSelectionChanged()
        {
            // A null selection clears the tree instead of leaving the previous item highlighted.
            if (this.CurrentSelection != null)
            {
                TreeViewHelper.SelectItem(selectedElementsTree, this.CurrentSelection);
            }
            else
            {
                TreeViewHelper.UnselectAllItems(selectedElementsTree);
            }
        }
        private void OnSearchFeatureNameTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Every keystroke is passed on at once, so the data context sees each intermediate
            // text.
            this.FeatureSearchText = searchFeatureName.Text;
        }

        private void OnValidFeaturesListMouseDoubleClick(object sender,
          MouseButtonEventArgs e)
        {
            // this method is called always as a result of as the result of first click.
            // so to make sure double click is executed only on selected items need to set items to empty.
            // even though the binded property never returns null.
            this.ValidFeaturesSelection = null;
            // Setting the same SelectedItems instance twice would not count as a change. The null
            // in between makes the binding push the list to the source on every double-click.
            this.ValidFeaturesSelection = validFeaturesList.SelectedItems;
            // Only the first selected item is scrolled into view.
            validFeaturesList.ScrollIntoView(validFeaturesList.SelectedItem);
        }

        private void OnAvailableElementsListMouseDoubleClick(object sender,
          MouseButtonEventArgs e)
        {
            if (availableElementsList.SelectedItems != null)
            {
                // Same null-then-list step as for the feature list, so a second double-click on an
                // unchanged selection still reaches the source.
                this.AvailableElementsSelection = null;
                this.AvailableElementsSelection = availableElementsList.SelectedItems;
            }
        }

        private void OnSelectedElementsTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Pushes the tree's pick outward through the two-way binding.
            this.CurrentSelection = selectedElementsTree.SelectedItem;
        }

        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Clicking a check box selects the row it sits in, so the checked element or feature
            // also becomes CurrentSelection.
            TreeViewItem nearestTreeViewItem = ExtendedVisualTreeHelper.FindAncestor<System.Windows.Controls.TreeViewItem>(sender as DependencyObject);

            if (nearestTreeViewItem != null)
            {
                nearestTreeViewItem.IsSelected = true;
            }

        }

        private void OnTreeViewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The start point is recorded for the left button only, so a right press never moves
            // the threshold origin.
            if (e.ChangedButton == MouseButton.Left)
            {
                lastDragPosition = e.GetPosition(selectedElementsTree);
            }

            System.Windows.Controls.TreeViewItem item =
               sender as System.Windows.Controls.TreeViewItem;

            // This handler is attached to every TreeViewItem, and MouseDown bubbles from the
            // innermost item outward. Marking the event handled stops the enclosing element items
            // from reselecting themselves, so the item actually clicked stays selected.
            if (item != null)
            {
                item.IsSelected = true;
                e.Handled = true;
            }
        }

        private void OnTreeViewMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    Point currentMousePosition = e.GetPosition(selectedElementsTree);

                    // A drag starts only once the pointer has moved past the system threshold on
                    // either axis since the press. For example, with a threshold of 4, moving from
                    // (10,10) to (13,15) starts it because the vertical distance of 5 exceeds 4.
                    if ((Math.Abs(currentMousePosition.X - lastDragPosition.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                        (Math.Abs(currentMousePosition.Y - lastDragPosition.Y) > SystemParameters.MinimumVerticalDragDistance))
                    {
                        this.draggedElement = selectedElementsTree.SelectedItem as GraphicElementInfo;
                        this.dragData = selectedElementsTree.SelectedItem;

                        if (this.dragData != null)
                        {
                            // DoDragDrop runs the whole drag and returns only after the drop or
                            // cancel, so the tree drop handler and the list handlers all run while
                            // this call is still on the stack.
                            DragDrop.DoDragDrop(selectedElementsTree, selectedElementsTree.SelectedItem,
                                DragDropEffects.Move);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void OnTreeViewDrop(object sender, DragEventArgs e)
        {
            try
            {
                // Starts from no effect and marks the event handled, so enclosing items do not
                // handle the same drop again and an unmatched drop reports that nothing moved.
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                System.Windows.Controls.TreeViewItem treeViewItem = GetNearestTreeViewItem(e.OriginalSource as DependencyObject);

                if (treeViewItem != null)
                {
                    // Find the data behind the TreeViewItem
                    object parentItem = this.selectedElementsTree.ItemContainerGenerator.ItemFromContainer(treeViewItem);

                    // Get the index and collection of the item to drop onto, and perform the insert there,
                    // instead of at the root
                    int targetIndex = this.selectedElementsTree.Items.IndexOf(parentItem);

                    // ItemFromContainer only knows the top-level containers, and a nested feature
                    // item yields a value that is not in Items. An index below zero therefore
                    // means the drop landed on a feature.
                    if (targetIndex < 0)
                    {
                        MeasurementFeatureInfo dragFeatureInfo = dragData as MeasurementFeatureInfo;
                        MeasurementFeatureInfo parentFeature = treeViewItem.Header as MeasurementFeatureInfo;
                        foreach (var item in this.selectedElementsTree.Items)
                        {
                            GraphicElementInfo ge = item as GraphicElementInfo;
                            // Only a reorder within one element is made: the target and the
                            // dragged feature must both be in the same element's feature list,
                            // otherwise nothing changes.
                            if (ge != null && ge.SelectedFeatures.Features.Contains(parentFeature) && ge.SelectedFeatures.Features.Contains(dragFeatureInfo))
                            {
                                // The target's index is taken before the removal. With features
                                // [A,B,C,D], dragging D onto B gives [A,D,B,C], while dragging A
                                // onto C removes A first and gives [B,C,A,D], placing it after C.
                                targetIndex = ge.SelectedFeatures.Features.IndexOf(parentFeature);
                                ge.SelectedFeatures.Features.Remove(dragFeatureInfo);
                                ge.SelectedFeatures.Features.Insert(targetIndex, dragFeatureInfo);
                            }
                        }
                        return;
                    }

                    IList collection = null;

                    // Reorders the bound source when there is one, because Items cannot be changed
                    // while ItemsSource is set. If ItemsSource is not an IList, collection is null
                    // and nothing moves.
                    if (this.selectedElementsTree.ItemsSource != null) // has it been databound or not ?
                    {
                        collection = this.selectedElementsTree.ItemsSource as IList;
                    }
                    else
                    {
                        collection = this.selectedElementsTree.Items;
                    }

                    if (collection != null)
                    {
                        // The index is checked against the count before the removal, and the same
                        // removal shift applies as for features: elements [E1,E2,E3] with E1
                        // dropped on E3 become [E2,E3,E1].
                        if (targetIndex >= 0 && targetIndex < collection.Count)
                        {
                            // A feature dropped onto an element row leaves draggedElement null, so
                            // nothing is moved.
                            if (this.draggedElement != null)
                            {
                                collection.Remove(this.draggedElement);
                                collection.Insert(targetIndex, this.draggedElement);
                                // Selects the moved element again and reports Move to the drag
                                // source.
                                TreeViewHelper.SelectItem(selectedElementsTree, this.draggedElement);
                                e.Effects = DragDropEffects.Move;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets item to the nearest visual ancestor of type T, and leaves it unchanged when the
        /// start object is null or no such ancestor exists.
        /// </summary>
        private void GetNearestItem<T>(object dependencyObject, ref T item)
        {
            if (dependencyObject == null)
                return;

            dependencyObject = ExtendedVisualTreeHelper.FindVisualParent(dependencyObject as DependencyObject, typeof(T), false);

            if (dependencyObject == null)
                return;

            item = (T)dependencyObject;
        }

        private void OnAvailableElementsListDragEnter(object sender, DragEventArgs e)
        {
            // The elements list accepts only a dragged GraphicElementInfo, and DragOver repeats
            // the same test for every move over the list.
            if (this.dragData is GraphicElementInfo)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        void OnAvailableElementsListDragOver(object sender, DragEventArgs e)
        {
            if (this.dragData is GraphicElementInfo)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void OnAvailableElementsListDrop(object sender, DragEventArgs e)
        {
            // The drop is handed to the application command registered under this name and
            // executed with this control as the target. The dragged item is not passed on, and
            // nothing runs when no command is registered.
            RoutedCommand command = ApplicationCommandManager.Instance.OpenRoutedCommand("DeleteSelectedFeatures");
            if (command != null)
            {
                command.Execute(this, this);
            }
        }

        private void OnValidFeaturesListDragEnter(object sender, DragEventArgs e)
        {
            // The features list accepts only a dragged MeasurementFeatureInfo, tested again on
            // every DragOver.
            if (this.dragData is MeasurementFeatureInfo)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        void OnValidFeaturesListDragOver(object sender, DragEventArgs e)
        {
            if (this.dragData is MeasurementFeatureInfo)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1#", Justification = "Validated with If statements.")]
        private void OnValidFeaturesListDrop(object sender, DragEventArgs e)
        {
            // Runs the same command as a drop on the elements list.
            RoutedCommand command = ApplicationCommandManager.Instance.OpenRoutedCommand("DeleteSelectedFeatures");
            if (command != null)
            {
                command.Execute(this, this);
            }
        }
    }
}
