/*
 * Builds a tool area from the configuration held in UiToolArea. A UIToolArea becomes one tab per
 * configured tab, and a single UIToolAreaTabItem becomes one tab-less content area. Group header
 * controls can be dragged into two extra side columns. Setting UiToolArea calls Refresh, which
 * creates one header per group with a RowIndex from its configured position and ColumnIndex 0,
 * then fills each header with tool windows or loaded containers. A drop gives the dragged header,
 * and every later header in its panel, the column under the drop point. ReorderToolGroupHeaders
 * then keeps column indices non-decreasing and moves headers into the matching panel in row order.
 * On a tab change, UpdateColumns returns side-column headers to the old tab's panel and pulls the
 * new tab's column 1 and 2 headers out, and ShowHideColumns animates each column open or shut by
 * whether its panel has children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Collections.Generic;

using Zenlelio.Micro.App;
using Zenlelio.Micro.UI.Configuration;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
    {
    /// <summary>
    /// Interaction logic for ToolAreaControl.xaml
    /// </summary>
    public partial class ToolAreaControl : ContentControl
        {
        #region Attached Properties

        /// <summary>
        /// Used for the ColumnIndex property, which retrieves or sets the index of the ToolGroupHeader.
        /// </summary>
        public static readonly DependencyProperty ColumnIndexProperty = DependencyProperty.RegisterAttached
            (
            "ColumnIndex",
            typeof(Int32),
            typeof(ToolAreaControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.Inherits)
            );

        /// <summary>
        /// Used for the RowIndex property, which retrieves or sets the index of the row position of ToolGroupHeader.
        /// </summary>
        public static readonly DependencyProperty RowIndexProperty = DependencyProperty.RegisterAttached
            (
            "RowIndex",
            typeof(Int32),
            typeof(ToolAreaControl),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.Inherits)
            );
        #endregion

        /// <summary>
        /// Named data format used as the key for the dragged header inside the DataObject, so
        /// OnDragOver and OnDrop recognise data stored under this name.
        /// </summary>
        DataFormat format = DataFormats.GetDataFormat("MIF.ToolGroupFormat");

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public ToolAreaControl()
            {
            InitializeComponent();
            // Columns are rearranged on every tab switch, because the side panels hold headers
            // taken from the tab that is currently selected.
            tabControl.SelectionChanged += new SelectionChangedEventHandler(tabControl_SelectionChanged);
            }

        /// <summary>
        /// Takes the first removed and the first added item as the old and new tab. Either may be
        /// null, for example on the first selection, and UpdateColumns then skips that side.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            TabItem oldTabItem = null;
            if (e.RemovedItems.Count > 0)
                {
                oldTabItem = e.RemovedItems[0] as TabItem;
                }

            TabItem newTabItem = null;
            if (e.AddedItems.Count > 0)
                {
                newTabItem = e.AddedItems[0] as TabItem;
                }
            UpdateColumns(oldTabItem, newTabItem);
            
            }
        #endregion

        #region Properties

        /// <summary>
        /// Property contain the current ToolArea for this UserControl.
        /// </summary>
        public Object UiToolArea
            {
            get
                {
                return uiToolArea;
                }
            set
                {
                uiToolArea = value;
                // Assigning rebuilds the whole layout at once through Refresh. Assigning null
                // leaves the tab control empty.
                Refresh();
                }
            }
        private object uiToolArea;

        /// <summary>
        /// Retrieves or sets the index value of the column for the control
        /// </summary>
        public int ColumnIndex
            {
            get { return (int)GetValue(ColumnIndexProperty); }
            set { SetValue(ColumnIndexProperty, value); }
            }

        /// <summary>
        /// Retrieves or sets the index value of the row for the control
        /// </summary>
        public int RowIndex
            {
            get { return (int)GetValue(RowIndexProperty); }
            set { SetValue(RowIndexProperty, value); }
            }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Rebuilds the layout from the stored value after clearing all tabs. A UIToolAreaTabItem
        /// gives the tab-less single-area mode, a UIToolArea gives one ExtendedTabItem per
        /// configured tab, and any other value only restores the grid.
        /// </summary>
        internal void Refresh()
            {
            tabControl.Items.Clear();
            if (UiToolArea == null)
                return;

            ZisApplicationContext zisApplicationContext = ZisApplication.Current;
            bool useTabsInToolArea = zisApplicationContext.Options.GetOption("UseTabsInToolArea", false);

            // The local uiToolArea shadows the field, so "this." is needed to read the stored
            // value. Each cast yields null when the value is of the other type.
            var uiTabItem = this.uiToolArea as UIToolAreaTabItem;
            var uiToolArea = this.uiToolArea as Zenlelio.Micro.UI.Configuration.UIToolArea;
            if (uiTabItem == null)
            {
                // After single-tab mode the tab control and both column panels go back into the
                // grid.
                if (!mainGrid.Children.Contains(tabControl))
                    {
                    // Clearing first removes the single ContentControl added in single-tab mode
                    // before the three standard children are put back.
                    mainGrid.Children.Clear();
                    mainGrid.Children.Add(tabControl);
                    mainGrid.Children.Add(column1StackPanel);
                    mainGrid.Children.Add(column2StackPanel);
                    tabControl.Visibility = Visibility.Visible;
                    }
                if (uiToolArea == null)
                    return;
                
                foreach (UIToolAreaTabItem uiToolAreaTabItem in uiToolArea.Tabs)
                    {
                    var tabItem = new ExtendedTabItem();

                    // Header text falls back to the Key when Header is null or empty. Groups and
                    // items use the same rule further down.
                    string header = uiToolAreaTabItem.Key;
                    if (!String.IsNullOrEmpty(uiToolAreaTabItem.Header))
                        {
                        header = uiToolAreaTabItem.Header;
                        }
                    tabItem.Header = header;

                    if (!String.IsNullOrEmpty(uiToolAreaTabItem.IconSource))
                        {
                        // The icon is used only if the source yields a FrameworkElement, since its
                        // Height has to be set; otherwise the tab shows text only.
                        FrameworkElement img = Helpers.UIElementFromSource(uiToolAreaTabItem.IconSource) as FrameworkElement;
                        if (img != null)
                            {
                            img.Height = 20d;
                            tabItem.MinWidth = 68d + 1d;
                            tabItem.Icon = img;
                            }
                        }
                    tabControl.Items.Add(tabItem);

                    // A tab without groups is skipped, so later tabs in the configuration are
                    // still added, and the empty tab itself stays.
                    if (uiToolAreaTabItem.Groups == null || uiToolAreaTabItem.Groups.Count < 1)
                        continue;

                    AddTabItemToControl(uiToolAreaTabItem, tabItem);
                    }
                }
            else
            {
                // In single-tab mode the tab control is hidden and removed from the grid together
                // with both column panels. column0 then takes all the width as a star column.
                tabControl.Visibility = Visibility.Hidden;
                mainGrid.Children.Clear();
                column0.Width = new GridLength(1, GridUnitType.Star);

                ContentControl contentControl = new ContentControl();
                Grid.SetColumn(contentControl, 0);
                mainGrid.Children.Add(contentControl);
                // The tab item is rendered into a plain ContentControl in grid column 0 instead of
                // into a TabItem.
                AddTabItemToControl(uiTabItem, contentControl);
            }
            }

        /// <summary>
        /// Builds one tab's content. An outer DockPanel with margin 3 holds a ScrollViewer with
        /// both scroll bars disabled, which wraps an inner DockPanel where each group's header is
        /// docked to the top in configured order.
        /// </summary>
        internal void AddTabItemToControl(UIToolAreaTabItem uitoolAreaTabItem, ContentControl contentControl)
            {
            var panel = new DockPanel();

            var scrollViewer = new ScrollViewer();
            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
            panel.Margin = new Thickness(0, 0, 5, 0);
            scrollViewer.Content = panel;

            var newMainStackPanel = new DockPanel();
            newMainStackPanel.Margin = new Thickness(3);
            newMainStackPanel.LastChildFill = true;

            newMainStackPanel.Children.Add(scrollViewer);
            DockPanel.SetDock(scrollViewer, Dock.Bottom);
            contentControl.Content = newMainStackPanel;
            
            // RowIndex counts up from 0 on each call, so each tab numbers its groups
            // independently. ColumnIndex is set to 0, which puts every header in the tab's own
            // panel.
            int rowIndex = 0;
            foreach (UIToolGroup uiToolGroup in uitoolAreaTabItem.Groups)
                {
                var toolGroupHeaderControl = new Controls.ToolGroupHeaderControl();
                string header = uiToolGroup.Key;
                if (!String.IsNullOrEmpty(uiToolGroup.Header))
                    {
                    header = uiToolGroup.Header;
                    }
                toolGroupHeaderControl.SetValue(ToolAreaControl.ColumnIndexProperty, 0);
                toolGroupHeaderControl.SetValue(ToolAreaControl.RowIndexProperty, rowIndex++);
                // Pressing on the header's text starts the drag. GiveFeedback then updates opacity
                // and column visibility while the drag runs.
                toolGroupHeaderControl.TextBlock.MouseLeftButtonDown += new MouseButtonEventHandler(toolGroupHeaderControl_MouseLeftButtonDown);
                toolGroupHeaderControl.GiveFeedback += new GiveFeedbackEventHandler(toolGroupHeaderControl_GiveFeedback);
                toolGroupHeaderControl.Text = header;
                toolGroupHeaderControl.HeaderVisibility = uiToolGroup.HeaderVisibility;
                toolGroupHeaderControl.Margin = new Thickness(0, 0, 0, 0);
                panel.Children.Add(toolGroupHeaderControl);
                DockPanel.SetDock(toolGroupHeaderControl, Dock.Top);

                // A group with a single UIToolItem shows that element right after its header in
                // the inner panel, and a source that yields null is dropped without notice.
                // Otherwise a non-empty Items list fills the header itself.
                if (uiToolGroup.UIToolItem != null)
                    {
                    var uiElement = Helpers.UIElementFromSource(uiToolGroup.UIToolItem.Source);
                    if (uiElement != null)
                        {
                        panel.Children.Add(uiElement);
                        }
                    }
                else
                if (uiToolGroup.Items != null && uiToolGroup.Items.Count >= 1)
                    {
                    AddGroupToToolGroupControl(toolGroupHeaderControl, uiToolGroup, newMainStackPanel);
                    }
                }
            }
        /// <summary>
        /// Adds one child to the header per configured item. An item with a ContainerSource gets
        /// that container, with the item's Source loaded into it when the container is a
        /// ContentControl. Any other item becomes a ZisToolWindow titled with the header text.
        /// </summary>
        internal void AddGroupToToolGroupControl(ToolGroupHeaderControl toolGroupHeaderControl, UIToolGroup uiToolGroup, DockPanel mainStackPanel)
            {
            foreach (UIToolItem uiToolItem in uiToolGroup.Items)
                {
                string header = uiToolItem.Key;
                if (!String.IsNullOrEmpty(uiToolItem.Header))
                    {
                    header = uiToolItem.Header;
                    }
                if (!String.IsNullOrEmpty(uiToolItem.ContainerSource))
                    {
                    var uiElement = Helpers.UIElementFromSource(uiToolItem.ContainerSource);
                    if (uiElement != null)
                        {
                        var contentControl = uiElement as ContentControl;
                        if (contentControl != null)
                            {
                            // Load Control for Tool here
                            var userControl = Helpers.UIElementFromSource(uiToolItem.Source);
                            if (userControl == null)
                                {
                                // If the container is a ContentControl but the tool's own source
                                // yields null, the whole item is skipped and its container is not
                                // added.
                                continue;
                                }
                            contentControl.Content = userControl;
                            DockPanel.SetDock(userControl, Dock.Bottom);
                            }
                        // Reached both for a filled ContentControl and for a container of any
                        // other type; the latter is added without loading the item's Source.
                        DockPanel.SetDock(toolGroupHeaderControl, Dock.Bottom);
                        toolGroupHeaderControl.Children.Add(uiElement);
                        }
                    }
                else
                    {
                    // An item without a container gets a tool window that is handed the item's
                    // Source through ViewSource rather than an element loaded here. Its icon may
                    // be null when IconSource yields nothing.
                    var toolWindow = new ZisToolWindow();
                    toolWindow.TitleText = header;
                    toolWindow.ViewSource = uiToolItem.Source;
                    toolWindow.Icon = Helpers.UIElementFromSource(uiToolItem.IconSource);
                    toolWindow.Margin = new Thickness(0d, 0d, 0d, 2d);
                    toolGroupHeaderControl.Children.Add(toolWindow);
                    } 
                }
            }

        /// <summary>
        /// Moves side-column headers back into the old tab's StackPanel and pulls the new tab's
        /// column 1 and 2 headers into the side panels. Each half runs only when that tab's Content
        /// is a ScrollViewer whose Content is a StackPanel; otherwise that half is skipped.
        /// </summary>
        internal void UpdateColumns(TabItem oldTabItem, TabItem newTabItem)
            {
            StackPanel mainStackPanel = null;
            if (oldTabItem != null)
                {
                ScrollViewer scrollViewer = oldTabItem.Content as ScrollViewer;
                if (scrollViewer != null)
                    {
                    mainStackPanel = scrollViewer.Content as StackPanel;
                    if (mainStackPanel != null)
                        {
                        // Iterating backwards while inserting at a fixed index keeps the order.
                        // With column1 holding A,B, B goes in at the end, then A goes in at the
                        // same index and pushes B right, giving A,B.
                        int insertIndex = mainStackPanel.Children.Count;
                        for (int count = column1StackPanel.Children.Count - 1; count >= 0; count--)
                            {
                            ToolGroupHeaderControl toolGroupHeaderControl = column1StackPanel.Children[count] as ToolGroupHeaderControl;
                            if (toolGroupHeaderControl != null)
                                {
                                column1StackPanel.Children.Remove(toolGroupHeaderControl);
                                mainStackPanel.Children.Insert(insertIndex, toolGroupHeaderControl);
                                }
                            }
                        // Recomputed after column 1's headers are in, so column 2's headers follow
                        // them.
                        insertIndex = mainStackPanel.Children.Count;
                        for (int count = column2StackPanel.Children.Count - 1; count >= 0; count--)
                            {
                            ToolGroupHeaderControl toolGroupHeaderControl = column2StackPanel.Children[count] as ToolGroupHeaderControl;
                            if (toolGroupHeaderControl != null)
                                {
                                column2StackPanel.Children.Remove(toolGroupHeaderControl);
                                mainStackPanel.Children.Insert(insertIndex, toolGroupHeaderControl);
                                }
                            }
                        }
                    }
                }

            StackPanel stackPanel = null;
            if (newTabItem != null)
                {
                ScrollViewer scrollViewer = newTabItem.Content as ScrollViewer;
                if (scrollViewer != null)
                    {
                    stackPanel = scrollViewer.Content as StackPanel;
                    if (stackPanel != null)
                        {
                        for (int countChildren = 0; countChildren < stackPanel.Children.Count; countChildren++)
                            {
                            ToolGroupHeaderControl toolGroupHeaderControl = stackPanel.Children[countChildren] as ToolGroupHeaderControl;
                            if (toolGroupHeaderControl != null)
                                {
                                object objColumnIndex = toolGroupHeaderControl.GetValue(ToolAreaControl.ColumnIndexProperty);
                                int columnIndex = ObjectToConverters.ObjectToInt32(objColumnIndex, 0);
                                if (columnIndex >= 1)
                                    {
                                    if (columnIndex == 1)
                                        {
                                        stackPanel.Children.Remove(toolGroupHeaderControl);
                                        column1StackPanel.Children.Add(toolGroupHeaderControl);
                                        // The index is decreased after a removal so the child that
                                        // slid into this slot is not skipped. Headers with a
                                        // ColumnIndex above 2 stay in the tab's panel.
                                        --countChildren;
                                        }
                                    else if (columnIndex == 2)
                                        {
                                        stackPanel.Children.Remove(toolGroupHeaderControl);
                                        column2StackPanel.Children.Add(toolGroupHeaderControl);
                                        --countChildren;
                                        }
                                    }
                                }
                            }
                        // Called only when the new tab has the expected StackPanel; otherwise the
                        // columns keep their previous visibility.
                        ShowHideColumns();
                        }
                    }
                }
            }

        /// <summary>
        /// While the drag allows Move, the dragged header is half transparent and both columns are
        /// opened as drop targets. Otherwise the header is made opaque again and each column
        /// follows its contents.
        /// </summary>
        void toolGroupHeaderControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
            {
            ToolGroupHeaderControl toolGroupHeaderControl = sender as ToolGroupHeaderControl;
            if (toolGroupHeaderControl == null)
                return;

            if ((e.Effects & DragDropEffects.Move) == DragDropEffects.Move)
                {
                toolGroupHeaderControl.Opacity = 0.5;
                ShowColumn1();
                ShowColumn2();
                }
            else
                {
                toolGroupHeaderControl.Opacity = 1.0;
                ShowHideColumns();
                }
            }

        /// <summary>
        /// Opens column1 by animating its MinWidth from 0 to column0's Width value over 700 ms. It
        /// acts only when the column is not flagged visible and its own Width is below 1, and only
        /// then sets the flag.
        /// </summary>
        internal void ShowColumn1()
            {
            if (!column1Visible)
                {
                GridLength gridLength = column1.Width;
                if (gridLength.Value < 1 )
                    {
                    var minWidthAnimation = new DoubleAnimation(0, column0.Width.Value, new Duration(new TimeSpan(0, 0, 0, 0, 700)));
                    Storyboard.SetTargetProperty(minWidthAnimation, new PropertyPath("MinWidth"));

                    Storyboard storyBoard = new Storyboard();
                    storyBoard.Children.Add(minWidthAnimation);
                    storyBoard.Completed += delegate(Object senderB, EventArgs eB)
                        {
                        storyBoard.Children.Clear();
                        };

                    storyBoard.Begin(this.column1);

                    column1Visible = true;
                    }
                }
            }

        /// <summary>
        /// Same as ShowColumn1, but for column2 and column2Visible.
        /// </summary>
        internal void ShowColumn2()
            {
            if (!column2Visible)
                {
                GridLength gridLength = column2.Width;
                if (gridLength.Value < 1)
                    {
                    var minWidthAnimation = new DoubleAnimation(0, column0.Width.Value, new Duration(new TimeSpan(0, 0, 0, 0, 700)));
                    Storyboard.SetTargetProperty(minWidthAnimation, new PropertyPath("MinWidth"));

                    Storyboard storyBoard = new Storyboard();
                    storyBoard.Children.Add(minWidthAnimation);
                    storyBoard.Completed += delegate(Object senderB, EventArgs eB)
                        {
                        storyBoard.Children.Clear();
                        };

                    storyBoard.Begin(this.column2);

                    column2Visible = true;
                    }
                }
            }

        /// <summary>
        /// Runs when column1 is flagged visible or still has a positive Width, and clears the flag.
        /// </summary>
        internal void HideColumn1()
            {
            if (column1Visible || column1.Width.Value > 0)
                {
                column1.MinWidth = 0;
                var minWidthAnimation = new DoubleAnimation( column1.MinWidth, 0, new Duration(new TimeSpan(0, 0, 0, 0, 700)));
                Storyboard.SetTargetProperty(minWidthAnimation, new PropertyPath("MinWidth"));

                Storyboard storyBoard = new Storyboard();
                storyBoard.Children.Add(minWidthAnimation);
                storyBoard.Completed += delegate(Object senderB, EventArgs eB)
                    {
                    storyBoard.Children.Clear();
                    };

                storyBoard.Begin(this.column1);
                column1Visible = false;
                }
            }

        /// <summary>
        /// Mirrors HideColumn1 for column2 and column2Visible.
        /// </summary>
        internal void HideColumn2()
            {
            if (column2Visible || column2.Width.Value > 0)
                {
                column2.MinWidth = 0;
                var minWidthAnimation = new DoubleAnimation(column2.MinWidth, 0, new Duration(new TimeSpan(0, 0, 0, 0, 700)));
                Storyboard.SetTargetProperty(minWidthAnimation, new PropertyPath("MinWidth"));

                Storyboard storyBoard = new Storyboard();
                storyBoard.Children.Add(minWidthAnimation);
                storyBoard.Completed += delegate(Object senderB, EventArgs eB)
                    {
                    storyBoard.Children.Clear();
                    };

                storyBoard.Begin(this.column2);

                column2Visible = false;
                }
            }
        /// <summary>
        /// A side column is shown when its panel holds any child and hidden when it is empty.
        /// Because Show checks the visible flag, repeated calls do not restart an opening
        /// animation.
        /// </summary>
        internal void ShowHideColumns()
            {
            if (column1StackPanel.Children.Count > 0)
                {
                ShowColumn1();
                }
            else
                {
                HideColumn1();
                }

            if (column2StackPanel.Children.Count > 0)
                {
                ShowColumn2();
                }
            else
                {
                HideColumn2();
                }
            }
        #endregion

        #region Drag & Drop Handlers

        /// <summary>
        /// Initializes a drag action when a ToolGroupHeader is clicked.
        /// </summary>
        private void toolGroupHeaderControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
            // Ignores the event unless the left button is still pressed.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // The sender is the header's TextBlock, so the header is found by walking up the
            // visual tree. A text block that is not inside a header ends the handler here.
            ToolGroupHeaderControl toolGroupHeaderControl = VisualTreeHelperEx.FindVisualParent(sender as DependencyObject, typeof(ToolGroupHeaderControl)) as ToolGroupHeaderControl;
            if (toolGroupHeaderControl == null)
                return;

            var data = new DataObject();
            data.SetData(format.Name, toolGroupHeaderControl);

            // DoDragDrop blocks until the drag ends, so dragging is true only while a drag started
            // here is running. OnDragOver and OnDrop both require it.
            dragging = true;
            DragDrop.DoDragDrop
                (
                toolGroupHeaderControl,
                data,
                DragDropEffects.Move
                );
            dragging = false;
            // After the drag, whether it was dropped or cancelled, opacity and column visibility
            // are restored, since GiveFeedback may have left them in the drag state.
            toolGroupHeaderControl.Opacity = 1.0;
            ShowHideColumns();
            }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the DragOver event of the ToolAreaControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnDragOver(object sender, DragEventArgs e)
            {
            // Move is offered only for a drag begun by this control that carries data in the
            // header format; any other drag is refused with None.
            if (dragging && e.Data.GetDataPresent(
                 format.Name))
                e.Effects = DragDropEffects.Move;
            else
                e.Effects = DragDropEffects.None;
            }

        /// <summary>
        /// Handles the Drop event of the ToolAreaControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
        private void OnDrop(object sender, DragEventArgs e)
            {
            // Effects start as None, so every early return reports that nothing was moved.
            e.Effects = DragDropEffects.None;

            if (!dragging)
                return;
            if ((e.AllowedEffects & DragDropEffects.Move) != DragDropEffects.Move)
                return;
            if (!e.Data.GetDataPresent(format.Name))
                return;

            object objData = e.Data.GetData(format.Name);
            if (objData == null)
                return;

            ToolGroupHeaderControl toolGroupHeaderControl = objData as ToolGroupHeaderControl;
            if (toolGroupHeaderControl == null)
                return;

            // The header has to sit directly in a StackPanel, because the headers after it in that
            // panel are moved along with it.
            StackPanel stackPanel = toolGroupHeaderControl.Parent as StackPanel;
            if (stackPanel == null)
                return;

            // The column is chosen from the drop point's X against the column widths. With column0
            // 200 and column1 100 wide, X 150 gives 0, X 250 gives 1 and X 350 gives 2. X exactly
            // 200 matches no branch and keeps the initial 0.
            int columnIndex = 0;
            Point point = e.GetPosition(this);
            if (point.X > this.column0.ActualWidth + this.column1.ActualWidth)
                {
                columnIndex = 2;
                }
            else
            if (point.X > this.column0.ActualWidth)
                {
                columnIndex = 1;
                }
            else
            if (point.X < this.column0.ActualWidth)
                {
                columnIndex = 0;
                }

            int index = stackPanel.Children.IndexOf(toolGroupHeaderControl);
            // The dragged header and every later child of its panel get the new column, so a
            // header is never separated from the ones below it.
            for (int count = stackPanel.Children.Count - 1; count >= index; count--)
                {
                ToolGroupHeaderControl childToolGroupHeaderControl = stackPanel.Children[count] as ToolGroupHeaderControl;
                if (childToolGroupHeaderControl != null)
                    {
                    childToolGroupHeaderControl.SetValue(ToolAreaControl.ColumnIndexProperty, columnIndex);
                    }
                }

            ReorderToolGroupHeaders();

            e.Effects = DragDropEffects.Move;
            e.Handled = true;
            }

        /// <summary>
        /// Gathers the headers of the selected tab's panel and both side panels in that order,
        /// makes their column indices non-decreasing along that order, then moves each header whose
        /// column no longer matches its panel. Returns without change when the selected tab's
        /// content is not a ScrollViewer around a StackPanel.
        /// </summary>
        internal void ReorderToolGroupHeaders()
            {
            TabItem selectedTabItem = tabControl.SelectedItem as TabItem;
            if (selectedTabItem == null)
                {
                return;
                }
            ScrollViewer scrollViewer = selectedTabItem.Content as ScrollViewer;
            if (scrollViewer == null)
                {
                return;
                }
            StackPanel mainStackPanel = scrollViewer.Content as StackPanel;
            if (mainStackPanel == null)
                {
                return;
                }
                
            List<ToolGroupHeaderControl> controls = new List<ToolGroupHeaderControl>();
            foreach (ToolGroupHeaderControl child in mainStackPanel.Children)
                {
                controls.Add(child);
                }
            foreach (ToolGroupHeaderControl child in column1StackPanel.Children)
                {
                controls.Add(child);
                }
            foreach (ToolGroupHeaderControl child in column2StackPanel.Children)
                {
                controls.Add(child);
                }

            // Walks backwards, keeping the smallest column seen so far, and lowers any header with
            // a larger column to it. For example, columns 0,2,1 become 0,1,1, so no header sits in
            // a column to the right of a header that follows it.
            int columnIndex = 2;
            for (int count = controls.Count - 1; count >= 0; count--)
                {
                ToolGroupHeaderControl toolGroupHeaderControl = controls[count];
                if (toolGroupHeaderControl != null)
                    {
                    object objColumnIndex = toolGroupHeaderControl.GetValue(ToolAreaControl.ColumnIndexProperty);
                    int thisColumnIndex = (int)objColumnIndex;
                    if (thisColumnIndex > columnIndex)
                        {
                        toolGroupHeaderControl.SetValue(ToolAreaControl.ColumnIndexProperty, columnIndex);
                        }
                    else
                    if (thisColumnIndex < columnIndex)
                        {
                        columnIndex = thisColumnIndex;
                        }
                    }
                }
                
            foreach (ToolGroupHeaderControl toolGroupHeaderControl in controls)
                {
                // A header without a StackPanel parent is left where it is.
                var stackPanel = toolGroupHeaderControl.Parent as StackPanel;
                if (stackPanel == null)
                    continue;

                int thisColumnIndex = (int) toolGroupHeaderControl.GetValue(ToolAreaControl.ColumnIndexProperty);
                int rowIndex = (int)toolGroupHeaderControl.GetValue(ToolAreaControl.RowIndexProperty); 
                // A header moved into a panel is placed by its RowIndex, so each panel keeps the
                // configured group order.
                if (thisColumnIndex == 0 && toolGroupHeaderControl.Parent != mainStackPanel)
                    {
                    stackPanel.Children.Remove(toolGroupHeaderControl);
                    InsertByRowIndex(mainStackPanel, toolGroupHeaderControl, rowIndex);
                    }
                else
                if (thisColumnIndex == 1 && toolGroupHeaderControl.Parent != column1StackPanel)
                    {
                        stackPanel.Children.Remove(toolGroupHeaderControl);
                    InsertByRowIndex(column1StackPanel, toolGroupHeaderControl, rowIndex);
                    }
                else
                if (thisColumnIndex == 2 && toolGroupHeaderControl.Parent != column2StackPanel)
                    {
                    stackPanel.Children.Remove(toolGroupHeaderControl);
                    InsertByRowIndex(column2StackPanel, toolGroupHeaderControl, rowIndex);
                    }
                }
            }

        #endregion

        #region Private variables
        /// <summary>
        /// Set only while DoDragDrop runs for a header of this control.
        /// </summary>
        private bool dragging = false;
        /// <summary>
        /// Tracks whether each side column was last animated open, so Show calls do not start the
        /// opening animation again.
        /// </summary>
        private bool column1Visible = false;
        private bool column2Visible = false;
        #endregion

        /// <summary>
        /// Inserts after every child whose RowIndex is at most rowIndex, so a panel that is already
        /// sorted stays sorted. For example, with rows 0,2,5, a header with row 3 goes at index 2,
        /// and a header with an equal row goes after the existing one. Children without a set
        /// RowIndex read as 0, the property's default.
        /// </summary>
        private static void InsertByRowIndex(Panel panel, UIElement element, int rowIndex)
            {
            int index = 0;
            while (index < panel.Children.Count && (int)panel.Children[index].GetValue(ToolAreaControl.RowIndexProperty) <= rowIndex)
                index++;
            panel.Children.Insert(index, element);
            }


        }
    }
