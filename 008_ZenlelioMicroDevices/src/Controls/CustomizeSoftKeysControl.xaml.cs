/*
 * Lets the user drag command entries from a tree of menu items onto soft-key buttons, run a soft
 * key by clicking it, and reset one from its context menu. A left press in the source tree records
 * the item to drag and the start point. Mouse movement past the system drag threshold starts the
 * drag and shows a faint adorner that follows the pointer; the adorner is cleared when DoDragDrop
 * returns. A drop on a button hands that key's index and the dragged item to the view model.
 * Creation and unloading run the OnOpening and OnClosing routed commands against softKeyGrid.
 */
namespace Zenlelio.Micro.Devices.Controls {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.Application;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.ViewModels;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.UI.Configuration;
    using Zenlelio.Micro.Resources;

    [PlugInMetadata("VisibilityBinding", "IsSoftKeyTabVisible")]
    [PlugIn("CustomizeControl")]
    [PlugInMetadata("Header", "Soft Keys")]
    public partial class CustomizeSoftKeysControl {
        /// <summary>
        /// Custom data format name; OnDragOver allows a Move only when the dragged data carries
        /// this format, so data from other sources cannot be dropped.
        /// </summary>
        private DataFormat format = DataFormats.GetDataFormat("FeatureSelectionFormat");
        /// <summary>
        /// Where the left button went down, in this control's coordinates; null when no press is
        /// pending.
        /// </summary>
        private System.Windows.Point? dragStartPoint = null;
        /// <summary>
        /// Set while DoDragDrop runs, so OnPreviewMouseMove cannot start a second drag until the
        /// first has returned.
        /// </summary>
        private bool dragging = false;
        private TreeView dragSource;
        /// <summary>
        /// The UIMenuItem to assign on drop; set only for Item-type leaf entries of sourceTreeView
        /// and cleared by a press in any other tree.
        /// </summary>
        private object dragData;
        /// <summary>
        /// Every adorner added for the current drag; all of them are removed from the layer once
        /// the drag ends.
        /// </summary>
        private List<Adorner> dragAdorners = new List<Adorner>();
        private DragAdorner dragAdorner;

        public CustomizeSoftKeysControl() {
            this.InitializeComponent();
            this.OnOpening();
        }

        /// <summary>
        /// Starts a drag when a press on a draggable item moves further than the system minimum on
        /// either axis, e.g. with a minimum of 4 a move from (10,10) to (15,11) starts it because 5
        /// &gt; 4.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e) {
            base.OnPreviewMouseMove(e);

            if (this.dragData != null && e.LeftButton == MouseButtonState.Pressed && !this.dragging) {
                if (this.dragStartPoint.HasValue) {
                    System.Windows.Point currentPoint = e.GetPosition(this);
                    double xDifference = Math.Abs(currentPoint.X - this.dragStartPoint.Value.X);
                    double yDifference = Math.Abs(currentPoint.Y - this.dragStartPoint.Value.Y);
                    if (xDifference > SystemParameters.MinimumHorizontalDragDistance || yDifference > SystemParameters.MinimumVerticalDragDistance) {
                        // Hit-tests the press point, not the current one, so the drag belongs to
                        // the tree where the button went down; if that point is in no TreeView,
                        // nothing starts.
                        DependencyObject dObject = this.InputHitTest(this.dragStartPoint.Value) as DependencyObject;

                        if (dObject == null) {
                            return;
                        }
                        TreeView treeView = ExtendedVisualTreeHelper.FindVisualParent(dObject, typeof(TreeView), false) as TreeView;

                        if (treeView == null) {
                            return;
                        }

                        this.dragging = true;
                        AdornerLayer layer = this.InitializeAdornerLayer(treeView);

                        DataObject data = new DataObject();
                        data.SetData(this.format.Name, this.dragData);

                        // DoDragDrop blocks until the item is dropped or the drag is cancelled, so
                        // the state reset and adorner cleanup below run only after the whole drag
                        // has finished.
                        DragDrop.DoDragDrop(this.dragSource, data, DragDropEffects.Move);
                        this.dragging = false;
                        this.dragStartPoint = null;

                        if (layer != null) {
                            // Clearing the reference makes OnDragEnter, OnDragLeave and
                            // UpdateDragAdornerLocation skip the adorner until the next drag
                            // creates a new one.
                            this.dragAdorner = null;

                            foreach (Adorner adorner in this.dragAdorners) {
                                layer.Remove(adorner);
                            }

                            this.dragAdorners.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A right-click on a sourceTreeView item selects that item; clicks in other trees or
        /// outside any item change nothing.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);
            Visual visual = e.OriginalSource as Visual;

            if (visual == null) {
                return;
            }

            TreeViewItem treeViewItem = ExtendedVisualTreeHelper.FindVisualParent(visual, typeof(TreeViewItem), false) as TreeViewItem;

            if (treeViewItem == null) {
                return;
            }
            TreeView parentControl = ExtendedVisualTreeHelper.FindVisualParent(visual, typeof(TreeView), false) as TreeView;
            if (parentControl == this.sourceTreeView) {
                UIMenuItem uiMenuItem = treeViewItem.Header as UIMenuItem;
                this.sourceTreeView.SetSelectedItem(uiMenuItem);                
            }
        }

        /// <summary>
        /// Prepares a possible drag. Only leaf entries of sourceTreeView whose Type is neither
        /// Separator nor Menu become dragData, and a press in any other tree clears it. Presses on
        /// group nodes or blocked types return early and leave both dragData and the start point as
        /// they were.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);
            Visual visual = e.OriginalSource as Visual;

            if (visual == null) {
                return;
            }

            TreeViewItem sourceTreeViewItem = ExtendedVisualTreeHelper.FindVisualParent(visual, typeof(TreeViewItem), false) as TreeViewItem;
            if (sourceTreeViewItem == null) {
                return;
            }

            TreeView parentControl = ExtendedVisualTreeHelper.FindVisualParent(visual, typeof(TreeView), false) as TreeView;
            if (parentControl == this.sourceTreeView) {
                if (sourceTreeViewItem.HasItems) {
                    return;
                }
                
                UIMenuItem uiMenuItem = sourceTreeViewItem.Header as UIMenuItem;
                if (uiMenuItem == null) {
                    return;
                }
                // Separator
                if (uiMenuItem.Type == MenuItemType.Separator) {
                    return;
                }
                // Menu
                if (uiMenuItem.Type == MenuItemType.Menu) {
                    return;
                }
                this.dragSource = this.sourceTreeView;
                this.dragData = uiMenuItem;
            } else {
                this.dragData = null;
            }
            // Recorded for every press that gets this far, even when dragData was just cleared;
            // OnPreviewMouseMove then does nothing, because it needs dragData.
            this.dragStartPoint = new System.Windows.Point?(e.GetPosition(this));
        }

        /// <summary>
        /// Releasing the button before the threshold is crossed cancels the pending drag. dragData
        /// is kept.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonUp(e);
            this.dragging = false;
            this.dragStartPoint = null;
        }

        #region Drag & Drop
        /// <summary>
        /// Entering a drop target shows the adorner again after OnDragLeave hid it, and applies the
        /// same effect check as OnDragOver.
        /// </summary>
        private void OnDragEnter(object sender, DragEventArgs e) {
            this.OnDragOver(sender, e);
            if (this.dragAdorner != null) {
                this.dragAdorner.Visibility = Visibility.Visible;
            }
            e.Handled = true;
        }

        private void OnDragLeave(object sender, DragEventArgs e) {
            this.OnDragOver(sender, e);
            if (this.dragAdorner != null) {
                this.dragAdorner.Visibility = Visibility.Hidden;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Data without the custom format gets DragDropEffects.None, so it cannot be dropped here.
        /// Every call also moves the adorner to follow the pointer.
        /// </summary>
        private void OnDragOver(object sender, DragEventArgs e) {
            if (e.Data.GetDataPresent(this.format.Name)) {
                e.Effects = DragDropEffects.Move;
            } else {
                e.Effects = DragDropEffects.None;
            }
            this.UpdateDragAdornerLocation(e.GetPosition(this));
            e.Handled = true;
        }

        /// <summary>
        /// Assigns the stored dragData, not the contents of e.Data, to the index of the
        /// SoftKeyExecutable behind the target button, through this control's
        /// CustomizeViewSoftKeysModel. The drop is ignored if either context has another type.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e) {
            Button button = (Button)sender;
            if (button == null) {
                return;
            }

            SoftKeyExecutable skExecutable = button.DataContext as SoftKeyExecutable;
            if (skExecutable == null) {
                return;
            }

            CustomizeViewSoftKeysModel viewModel = this.DataContext as CustomizeViewSoftKeysModel;
            if(viewModel == null) {
                return;
            }
            viewModel.AdaptExecutable(skExecutable.SoftKeyIndex, this.dragData);
            
            this.dragging = false;
            this.dragStartPoint = null;
        }

        /// <summary>
        /// Converts the pointer position from this control's coordinates into those of the adorned
        /// tree and uses the result as the adorner's offsets, so the adorner moves with the
        /// pointer.
        /// </summary>
        private void UpdateDragAdornerLocation(System.Windows.Point moveTo) {
            if (this.dragAdorner == null) {
                return;
            }

            System.Windows.Point startPoint = this.dragStartPoint.Value;

            System.Windows.Point offset = this.TranslatePoint(
                moveTo,
                this.dragAdorner.AdornedElement);
            this.dragAdorner.SetOffsets(
                offset.X,
                offset.Y);
        }

        /// <summary>
        /// Builds the image shown under the pointer: a throwaway ExtendedListBox showing the
        /// localized name of the selected source item, painted through a VisualBrush onto a
        /// DragAdorner over the tree at 30% opacity. Returns null and adds nothing when there is no
        /// dragData or this control has no adorner layer.
        /// </summary>
        private AdornerLayer InitializeAdornerLayer(FrameworkElement adornedElement) {
            if (this.dragData == null) {
                return null;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null) {
                return null;
            }

            ExtendedListBox dummyControl = new ExtendedListBox();
            dummyControl.HorizontalAlignment = HorizontalAlignment.Left;
            dummyControl.VerticalAlignment = VerticalAlignment.Center;
            List<string> dummyText = new List<string>();
            double elementWidth = 1;
            {
                // Takes the text from the tree's current selection, not from dragData.
                UIMenuItem uiMenuItem = (UIMenuItem)this.sourceTreeView.SelectedItem;
                string localizedCommand = ApplicationCommandManager.LocalizeCommandText(uiMenuItem.Key, uiMenuItem.Key);
                dummyText.Add(ApplicationCommandManager.LocalizeCommandText(uiMenuItem.Key, uiMenuItem.Key));
                // Width is estimated as the character count times the width of a capital A in the
                // application font, e.g. a 12-character name with an A 8 units wide gives 96.
                elementWidth = localizedCommand.Length;
                FormattedText ft = new FormattedText("A", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(ApplicationOptions.FontFamily), this.FontSize, this.Foreground);
                elementWidth *= ft.Width;
            }
            dummyControl.ItemsSource = dummyText;

            dummyControl.UpdateLayout();
            VisualBrush brush = new VisualBrush(dummyControl);
            FormattedText fte = new FormattedText("A", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(ApplicationOptions.FontFamily), this.FontSize, this.Foreground);
            // Height is one line of A for each entry; the list always holds exactly one entry
            // here.
            this.dragAdorner = new DragAdorner(adornedElement, new Size(elementWidth, fte.Height * dummyText.Count), brush);
            this.dragAdorner.Opacity = 0.3;
            layer.Add(this.dragAdorner);
            this.dragAdorners.Add(this.dragAdorner);
            return layer;
        }

        #endregion

        #region RoutedCommand'ing
        /// <summary>
        /// Removing the handler before adding it leaves exactly one Unloaded subscription however
        /// often this runs. The OnOpening command runs only if it exists and can execute for
        /// softKeyGrid.
        /// </summary>
        private void OnOpening() {
            this.Unloaded -= new RoutedEventHandler(this.CustomizeSoftKeysControl_Unloaded);
            this.Unloaded += new RoutedEventHandler(this.CustomizeSoftKeysControl_Unloaded);

            {
                RoutedCommand command = ApplicationCommandManager.Instance.OpenRoutedCommand("OnOpening");
                if (command != null && command.CanExecute(null, this.softKeyGrid)) {
                    command.Execute(null, this.softKeyGrid);
                }
            }
        }

        /// <summary>
        /// OnOpening is called only from the constructor, so once this handler detaches itself, the
        /// closing command fires on the first unload only.
        /// </summary>
        private void CustomizeSoftKeysControl_Unloaded(object sender, RoutedEventArgs e) {
            this.OnClosing();
            this.Unloaded -= new RoutedEventHandler(this.CustomizeSoftKeysControl_Unloaded);
        }

        private void OnClosing() {
            {
                RoutedCommand command = ApplicationCommandManager.Instance.OpenRoutedCommand("OnClosing");
                if (command != null && command.CanExecute(null, this.softKeyGrid)) {
                    command.Execute(null, this.softKeyGrid);
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the clicked button's SoftKeyExecutable through SoftKeysManager; a DataContext of
        /// any other type is passed on as null.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e) {
            Button button = (Button)sender;
            SoftKeysManager.Instance.ExecuteSoftKey(button.DataContext as SoftKeyExecutable);
        }

        /// <summary>
        /// The clicked menu item lives in a ContextMenu whose PlacementTarget is the soft-key
        /// button, found by walking up the visual tree; that button's executable is reset.
        /// </summary>
        private void ResetSpecificExecutable_Click(object sender, RoutedEventArgs e) {
            ContextMenu cm = ExtendedVisualTreeHelper.FindVisualParent(e.Source as DependencyObject, typeof(ContextMenu), false) as ContextMenu;
            Button button = (Button)cm.PlacementTarget;
            if (button == null) {
                return;
            }
            SoftKeyExecutable skExecutable = button.DataContext as SoftKeyExecutable;
            if (skExecutable != null) {
                skExecutable.Reset();
            }
        }

        /// <summary>
        /// Once a press has made sourceTreeView the drag source, selecting an Item-type entry by
        /// any means also replaces dragData; other entry types leave it unchanged.
        /// </summary>
        private void SourceTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (this.dragSource == this.sourceTreeView) {
                UIMenuItem dor = this.sourceTreeView.SelectedItem as UIMenuItem;
                if (dor == null) {
                    return;
                }
                if (dor.Type == MenuItemType.Item) {
                    this.dragData = this.sourceTreeView.SelectedItem;
                }
            }
        }
    }
}
