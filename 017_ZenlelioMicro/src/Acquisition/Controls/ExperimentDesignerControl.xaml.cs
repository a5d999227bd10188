/*
 * Lets the user reorder the horizontal row of experiment blocks by dragging one block onto
 * another, and delete the selected loop definitions. A press on a block records that block and the
 * start point. Once the mouse moves past the system drag distance, a move-only drag of the block's
 * view model starts, and DragEnter, DragOver and Drop handle it on the same list. While dragging,
 * one shared adorner marks the drop spot, and a timer scrolls the list one item at a time when the
 * pointer nears either edge. Drop moves the block in the bound ObservableCollection and refreshes
 * every block's index text; the collection-change handler then scrolls the selection into view.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System;
    using System.Collections;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Reflection;
    /// <summary>
    /// Interaction logic for ExperimentDesignerControl.
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class ExperimentDesignerControl : ExtendedUserControl
    {
        #region Private fields

        /// <summary>
        /// Drag start point.
        /// </summary>
        private Point dragStartPoint;

        /// <summary>
        /// True, if scroll in the left direction.
        /// </summary>
        private bool scrollLeft;

        /// <summary>
        /// Timer.
        /// </summary>
        private DispatcherTimer scrollTimer = new DispatcherTimer();

        /// <summary>
        /// Dragged item.
        /// </summary>
        private ListBoxItem draggedItem;

        /// <summary>
        /// Drag adorner.
        /// </summary>
        private ExperimentBlockDropAdorner dragAdorner;

        /// <summary>
        /// Layer of drag adorner.
        /// </summary>
        private AdornerLayer adornerLayer;

        /// <summary>
        /// Item, which is scroll.
        /// </summary>
        private ListBoxItem scrolledItem;
        #endregion

        #region public constructors/destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentDesignerControl"/> class.
        /// </summary>
        public ExperimentDesignerControl()
        {
            this.InitializeComponent();
            // Every auto-scroll tick advances the list by one item and then stops the timer, so
            // 250 ms is the shortest gap between two scroll steps while the pointer stays near an
            // edge.
            this.scrollTimer.Interval = TimeSpan.FromMilliseconds(250);
            this.scrollTimer.Tick += new EventHandler(this.ScrollTimer_Tick);
            (this.experimentBlocksListBox.Items as INotifyCollectionChanged).CollectionChanged += this.ExperimentDesignerControl_CollectionChanged;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Handles the <see cref="CollectionChanged"/> event of the <see cref="ExperimentBlocksListBox"/> collection of the ExperimentDesignerControl class.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void ExperimentDesignerControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added blocks are brought into view one after another, so after a multi-item add the
            // last one ends up visible. Any other change, such as the Move done by Drop, scrolls
            // the selected block into view instead; after a drag that is the block that was
            // pressed.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var newItem in e.NewItems)
                {
                    var lastItem = newItem as ExperimentBlockViewModel;
                    if (lastItem != null)
                    {
                        this.experimentBlocksListBox.ScrollIntoView(lastItem);
                    }
                }
            }
            else
            {
                this.experimentBlocksListBox.ScrollIntoView(this.experimentBlocksListBox.SelectedItem);
            }
        }

        /// <summary>
        /// Handle the delete loop definition event.
        /// </summary>
        /// <param name="sender">The selected loop definitions.</param>
        /// <param name="e">The event arguments.</param>
        private void DeleteLoopDefinitionButton_Click(object sender, RoutedEventArgs e)
        {
            // Removal goes through the bound source list because WPF does not allow removing from
            // Items while ItemsSource is set. Indexes from Items are used on the source list
            // directly, so this relies on the view showing the source in its own order.
            IList sourceList = this.loopDefinitionsListBox.ItemsSource as IList;
            if (sourceList == null)
            {
                return;
            }

            // Walking from the last index down keeps the indexes still to visit valid after each
            // RemoveAt. With items 0 to 4 and items 1 and 3 selected, index 3 is removed first,
            // and index 1 still names the same item.
            for (int index = this.loopDefinitionsListBox.Items.Count - 1; index >= 0; index--)
            {
                if (this.loopDefinitionsListBox.SelectedItems.Contains(this.loopDefinitionsListBox.Items[index]))
                {
                    sourceList.RemoveAt(index);
                }
            }
        }

        #region Drag and Drop

        /// <summary>
        /// Handles the PreviewMouseLeftButtonDown event of the ExperimentBlocksListBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ExperimentBlocksListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The start point is taken relative to the root, which is the same reference
            // PreviewMouseMove uses when it measures how far the mouse has travelled.
            this.dragStartPoint = e.GetPosition(null);
            // A press outside any block sets draggedItem to null, which makes PreviewMouseMove
            // ignore the mouse until a block is pressed again.
            this.draggedItem = ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject, typeof(ListBoxItem), false) as ListBoxItem;
            if (this.draggedItem != null)
            {
                this.draggedItem.IsSelected = true;
                // Marking the press handled keeps the ListBox's own mouse handling from running,
                // which is why the selection is set here explicitly.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the PreviewMouseMove event of the ExperimentBlocksListBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseEventArgs"/> instance containing the event data.</param>
        private void ExperimentBlocksListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this.draggedItem == null)
            {
                return;
            }

            // The view model, not its container, is carried as drag data, because Drop locates and
            // moves it inside the source collection.
            ExperimentBlockViewModel experimentBlockViewModel = this.experimentBlocksListBox.ItemContainerGenerator.ItemFromContainer(this.draggedItem) as ExperimentBlockViewModel;
            if (experimentBlockViewModel == null)
            {
                return;
            }

            Vector dragStartVector = this.dragStartPoint - e.GetPosition(null);
            // A drag starts only while the left button is down and the pointer has moved beyond
            // the system minimum drag distance on either axis since the press.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (Math.Abs(dragStartVector.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(dragStartVector.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    if (this.draggedItem != null)
                    {
                        // The adorner is built once and then reused for later drags. Any adorners
                        // already on the list are removed first so that only this drop marker is
                        // drawn. The layer stays collapsed until SetDragAdornerPosition finds a
                        // different block under the pointer.
                        if (this.dragAdorner == null || this.adornerLayer == null)
                        {
                            this.dragAdorner = new ExperimentBlockDropAdorner(this.experimentBlocksListBox);
                            this.adornerLayer = AdornerLayer.GetAdornerLayer(this.experimentBlocksListBox);
                            Adorner[] adorners = this.adornerLayer.GetAdorners(this.experimentBlocksListBox);
                            if (adorners != null)
                            {
                                foreach (var adro in adorners)
                                {
                                    this.adornerLayer.Remove(adro);
                                }                                
                            }

                            this.adornerLayer.Add(this.dragAdorner);
                            this.adornerLayer.Visibility = Visibility.Collapsed;
                        }
                    }

                    // The data is keyed by the view-model type, which DragEnter checks and Drop
                    // reads back.
                    DataObject dataObject = new DataObject(typeof(ExperimentBlockViewModel), experimentBlockViewModel);
                    // DoDragDrop blocks until the drop or a cancel. A result of None means nothing
                    // was dropped, so the marker that DragOver may have shown is hidden here.
                    if (DragDrop.DoDragDrop(this.experimentBlocksListBox, dataObject, DragDropEffects.Move) == DragDropEffects.None)
                    {
                        if (this.adornerLayer != null)
                        {
                            this.adornerLayer.Visibility = Visibility.Collapsed;
                        }
                    }

                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles the DragEnter event of the ExperimentBlocksListBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void ExperimentBlocksListBox_DragEnter(object sender, DragEventArgs e)
        {
            // Only payloads carrying an ExperimentBlockViewModel are accepted; anything else gets
            // the no-drop cursor.
            if (e.Data.GetDataPresent(typeof(ExperimentBlockViewModel)))
            {
                this.SetDragAdornerPosition(e);
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
                
            e.Handled = true;
        }

        /// <summary>
        /// Handles the DragLeave event of the ExperimentBlocksListBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void ExperimentBlocksListBox_DragLeave(object sender, DragEventArgs e)
        {
            // Leaving the list hides the drop marker. The adorner itself stays in the layer and is
            // reused by the next drag.
            if (this.adornerLayer != null)
            {
                this.adornerLayer.Visibility = Visibility.Collapsed;
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Handles the DragOver event of the ExperimentBlocksListBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void ExperimentBlocksListBox_DragOver(object sender, DragEventArgs e)
        {
            // Hit-testing at the pointer and walking up to the enclosing ListBoxItem finds the
            // block under the cursor. A point over the list but outside every block gives no item,
            // which clears scrolledItem and shows the no-drop cursor.
            UIElement td = this.experimentBlocksListBox.InputHitTest(e.GetPosition(this.experimentBlocksListBox)) as UIElement;
            if (td != null)
            {
                ListBoxItem listBoxItem = ExtendedVisualTreeHelper.FindVisualParent(td as DependencyObject, typeof(ListBoxItem), false) as ListBoxItem;
                if (listBoxItem == null)
                {
                    this.scrolledItem = null;
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    // Over a block, the marker is repositioned, and ScrollListBox may start
                    // auto-scrolling relative to that block.
                    this.SetDragAdornerPosition(e);
                    this.scrolledItem = listBoxItem;
                    this.ScrollListBox(e);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles the Drop event of the ExperimentBlocksListBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void ExperimentBlocksListBox_Drop(object sender, DragEventArgs e)
        {
            // The marker is hidden first so that it disappears even when the drop lands outside
            // any block and the method returns early.
            if (this.adornerLayer != null)
            {
                this.adornerLayer.Visibility = Visibility.Collapsed;
            }

            UIElement td = this.experimentBlocksListBox.InputHitTest(e.GetPosition(this.experimentBlocksListBox)) as UIElement;
            if (td == null)
            {
                return;
            }

            ListBoxItem listBoxItem = ExtendedVisualTreeHelper.FindVisualParent(td as DependencyObject, typeof(ListBoxItem), false) as ListBoxItem;
            if (listBoxItem == null)
            {
                return;
            }

            ExperimentBlockViewModel experimentBlockViewModel = e.Data.GetData(typeof(ExperimentBlockViewModel)) as ExperimentBlockViewModel;
            if (experimentBlockViewModel == null)
            {
                return;
            }

            ObservableCollection<ExperimentBlockViewModel> blockOC = this.experimentBlocksListBox.ItemsSource as ObservableCollection<ExperimentBlockViewModel>;
            if (blockOC == null)
            {
                return;
            }
            
            // The block moves to the target container's index, so dropping on a later block places
            // it after that block, and dropping on an earlier one places it before. With blocks A,
            // B, C, D, dragging A onto C gives Move(0, 2) and the order B, C, A, D.
            blockOC.Move(blockOC.IndexOf(experimentBlockViewModel), this.experimentBlocksListBox.ItemContainerGenerator.IndexFromContainer(listBoxItem));
            // Each block's index text comes from a multibinding that is refreshed here by hand
            // with UpdateTarget, so that every displayed position matches the new order.
            foreach (var item in this.experimentBlocksListBox.Items)
            {
                var container = this.experimentBlocksListBox.ItemContainerGenerator.ContainerFromItem(item);
                var textBlock = ExtendedVisualTreeHelper.FindVisualChild(container, "blockIndexText") as TextBlock;
                if (textBlock != null)
                {
                    var blockIndex = BindingOperations.GetMultiBindingExpression(textBlock, TextBlock.TextProperty);
                    blockIndex.UpdateTarget();
                }
            }

            // Stopping the timer drops any pending scroll step that was started while hovering
            // near an edge.
            if (this.scrollTimer != null && this.scrollTimer.IsEnabled)
            {
                this.scrollTimer.Stop();
            }
        }

        /// <summary>
        /// Sets the drag adorner position.
        /// </summary>
        /// <param name="e">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        private void SetDragAdornerPosition(DragEventArgs e)
        {
            Point currentPoint = e.GetPosition(this);

            UIElement tnn = this.experimentBlocksListBox.InputHitTest(e.GetPosition(this.experimentBlocksListBox)) as UIElement;
            if (tnn == null)
            {
                return;
            }

            ListBoxItem listBoxItem = ExtendedVisualTreeHelper.FindVisualParent(tnn as DependencyObject, typeof(ListBoxItem), false) as ListBoxItem;
            if (listBoxItem == null)
            {
                return;
            }
            
            // The marker's X position starts at the target block's left edge, in list coordinates.
            var pos = listBoxItem.TranslatePoint(new Point(0, 0), this.experimentBlocksListBox).X;
            // When the dragged block lies before the target, X is shifted 54 units further right,
            // because Move then puts the block after the target rather than before it.
            if (this.experimentBlocksListBox.ItemContainerGenerator.IndexFromContainer(this.draggedItem) < this.experimentBlocksListBox.ItemContainerGenerator.IndexFromContainer(listBoxItem))
            {
                pos += 54;
            }

            // The marker sits 4 units left of that X, but at no less than 1, at a fixed vertical
            // offset of 15. For a target at X 120 with the dragged block before it, 120 + 54 - 4
            // gives 170.
            this.dragAdorner.SetOffsets(Math.Max(1, pos - 4), 15);
            // The layer is shown only when the pointer is over a block other than the dragged one.
            if (this.experimentBlocksListBox.ItemContainerGenerator.IndexFromContainer(this.draggedItem) != this.experimentBlocksListBox.ItemContainerGenerator.IndexFromContainer(listBoxItem))
            {
                this.adornerLayer.Visibility = Visibility.Visible;
            }                
        }

        /// <summary>
        /// Scroll the list box.
        /// </summary>
        /// <param name="e">The event location.</param>
        private void ScrollListBox(DragEventArgs e)
        {
            if (this.scrolledItem == null)
            {
                return;
            }

            Point location = e.GetPosition(this.experimentBlocksListBox);
            // The edge zones are half as wide as the hovered block. With blocks 60 wide in a list
            // 500 wide, X below 30 scrolls left, X above 470 scrolls right, and anything in
            // between stops the timer.
            if (Math.Abs(location.X - 0) < this.scrolledItem.ActualWidth / 2)
            {
                this.scrollLeft = true;
                // The timer is started only when idle, so the steady stream of DragOver events
                // does not keep resetting its interval.
                if (!this.scrollTimer.IsEnabled)
                {
                    this.scrollTimer.Start();
                }
            }
            else if (Math.Abs(this.experimentBlocksListBox.ActualWidth - location.X) < this.scrolledItem.ActualWidth / 2)
            {
                this.scrollLeft = false;
                if (!this.scrollTimer.IsEnabled)
                {
                    this.scrollTimer.Start();
                }
            }
            else
            {
                this.scrollTimer.Stop();
            }
        }

        /// <summary>
        /// Handle the drag scoll timer tick event.
        /// </summary>
        /// <param name="sender">The parameter is not used.</param>
        /// <param name="e">The parameter is not used.</param>
        private void ScrollTimer_Tick(object sender, EventArgs e)
        {
            if (this.scrolledItem == null)
            {
                return;
            }

            // Scrolling targets the neighbour of the hovered block.
            int index = this.experimentBlocksListBox.ItemContainerGenerator.IndexFromContainer(this.scrolledItem);

            if (this.scrolledItem != null && this.experimentBlocksListBox.Items.Count > index)
            {
                if (this.scrollLeft)
                {
                    // The neighbour index is clamped to the first item, so at the left end the
                    // edge block itself is brought into view.
                    this.experimentBlocksListBox.ScrollIntoView(this.experimentBlocksListBox.Items[Math.Min(Math.Max(index - 1, 0), this.experimentBlocksListBox.Items.Count - 1)]);
                }
                else
                {
                    // The neighbour index is clamped to the last item, so at the right end the
                    // edge block itself is brought into view.
                    this.experimentBlocksListBox.ScrollIntoView(this.experimentBlocksListBox.Items[Math.Max(Math.Min(index + 1, this.experimentBlocksListBox.Items.Count - 1), 0)]);
                }
            }

            // The timer stops after a single step. The next DragOver inside an edge zone starts it
            // again, which paces scrolling to at most one item per interval.
            this.scrollTimer.Stop();
        }
        #endregion
        #endregion
    }
}
