/*
 * Lets the user choose a processing function from a tree, from a search result list or from a
 * recently used list. The tree and the search list share one grid cell, and SwitchVisibility shows
 * one while hiding the other and flags the chosen item as expanded and selected. The chosen leaf
 * is kept in SelectedFunctionTreeItem, which is bound two-way to the DataContext once the control
 * loads. A new value switches back to the tree and syncs the recently used list, and the handlers
 * keep at most one list holding a selection.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Utilities.UIAutomation;
using Zenlelio.Micro.Processing.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// ProcessingMethodControl class.
    /// </summary>
    [SupportsAdvancedMode(false)]
    public partial class ProcessingMethodControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Holds the chosen function. Tree clicks write it through SetCurrentValue, and its change
        /// callback drives the view switch, so a value set from the view model also reveals that
        /// item in the tree.
        /// </summary>
        public static readonly DependencyProperty SelectedFunctionTreeItemProperty =
            DependencyProperty.Register(
                "SelectedFunctionTreeItem",
                typeof(FunctionTreeItem),
                typeof(ProcessingMethodControl),
                new UIPropertyMetadata(null, OnSelectedTreeItemChanged));

        #endregion Dependency Properties


        public ProcessingMethodControl()
        {
            InitializeComponent();

            // GotFocus bubbles up from the item containers, so both handlers see the ListViewItem
            // as OriginalSource and ignore focus on the list itself.
            recentlyUsedList.GotFocus += OnRecentlyAddedListGotFocus;
            functionList.GotFocus += OnFunctionListGotFocus;

            // Watches the filtered view of the search results so that each new result set scrolls
            // both lists to the top and preselects its first entry.
            CollectionViewSource.GetDefaultView(functionList.Items).CollectionChanged += OnSearchFunctionListItemsChanged;
            processingTreeView.AddHandler(TreeViewItem.SelectedEvent,
                                         new RoutedEventHandler(OnTreeViewItemSelected));
        }

        public FunctionTreeItem SelectedFunctionTreeItem
        {
            get { return (FunctionTreeItem)GetValue(SelectedFunctionTreeItemProperty); }
            set { SetValue(SelectedFunctionTreeItemProperty, value); }
        }

        /// <summary>
        /// Wired to the CommandBindings in the markup; every routed command executed inside the
        /// control is passed on to the application command manager.
        /// </summary>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomAutomationPeer(this) { LocalizedClassName = "processing method" };
        }

        #region Selected Item

        private static void OnSelectedTreeItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var functionTree = d as ProcessingMethodControl;
            if (functionTree != null)
            {
                functionTree.OnSelectedTreeItemChanged(e.NewValue as FunctionTreeItem);
            }
        }

        /// <summary>
        /// Bringing the newly selected node into view and focusing it lets the arrow keys continue
        /// from the item selected in code, not from the item that had focus before.
        /// </summary>
        private static void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            var item = e.OriginalSource as TreeViewItem;
            if (item != null)
            {
                item.BringIntoView();
                item.Focus();
            }
        }

        private void OnSelectedTreeItemChanged(FunctionTreeItem selectedItem)
        {
            if (selectedItem != null)
            {
                SwitchVisibility(true, selectedItem);
                var list = recentlyUsedList;
                // IndexOf returns -1 for an item that is not in the recently used list, and
                // SelectedIndex -1 clears that list's selection, so an entry is highlighted only
                // when the choice is one of them.
                list.SelectedIndex = list.Items.IndexOf(selectedItem);
            }
        }

        #endregion Selected Item

        #region ListBox Events

        /// <summary>
        /// Focusing an entry in the recently used list switches back to the tree with that entry
        /// chosen.
        /// </summary>
        private void OnRecentlyAddedListGotFocus(object sender, RoutedEventArgs e)
        {
            var item = e.OriginalSource as ListViewItem;
            if (item != null)
            {
                var functionTreeItem = item.DataContext as FunctionTreeItem;
                SwitchVisibility(true, functionTreeItem);
            }
        }

        /// <summary>
        /// Focusing a search result keeps search mode, flags that result and clears the recently
        /// used selection, so only one list shows a selection.
        /// </summary>
        private void OnFunctionListGotFocus(object sender, RoutedEventArgs e)
        {
            var item = e.OriginalSource as ListViewItem;
            if (item != null)
            {
                var functionTreeItem = item.DataContext as FunctionTreeItem;
                SwitchVisibility(false, functionTreeItem);
                recentlyUsedList.SelectedItem = null;
            }
        }

        /// <summary>
        /// The style in the markup attaches this handler to every ListViewItem, so it serves both
        /// lists; a left double-click confirms the item and shows the tree, and the event is marked
        /// handled for any button.
        /// </summary>
        private void OnListViewItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var item = sender as ListViewItem;
                if (item != null)
                {
                    var functionTreeItem = item.DataContext as FunctionTreeItem;
                    SwitchVisibility(true, functionTreeItem);
                }
            }
            e.Handled = true;
        }

        #endregion ListBox Events

        #region Function List Search

        /// <summary>
        /// Typing while the search list has focus jumps to the first item, in list order, whose
        /// Name starts with the typed text, ignoring case: typing "t" selects the first name that
        /// begins with "T" or "t". Marking the input handled stops the list's own text search, even
        /// when nothing matches.
        /// </summary>
        private void OnFunctionListPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (FunctionTreeItem item in functionList.Items)
            {
                if (item.Name.StartsWith(e.Text, StringComparison.OrdinalIgnoreCase))
                {
                    functionList.SelectedItem = item;
                    functionList.ScrollIntoView(functionList.SelectedItem);
                    break;
                }
            }
            e.Handled = true;
        }

        private void OnFunctionTreeViewPreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void OnSearchFunctionListPreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                recentlyUsedList.SelectedItem = null;
                SwitchVisibility(true, functionList.SelectedItem as FunctionTreeItem);
            }
        }

        /// <summary>
        /// Releasing any key in the recently used list clears the search selection, so only one
        /// list stays selected.
        /// </summary>
        private void OnRecentlyUsedListPreviewKeyUp(object sender, KeyEventArgs e)
        {
            functionList.SelectedItem = null;
        }

        /// <summary>
        /// Every key pressed in the search box, including keys the switch ignores, first switches
        /// to search mode; the null item makes SwitchVisibility fall back to
        /// SelectedFunctionTreeItem.
        /// </summary>
        private void OnSearchTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            SwitchVisibility(false, null);
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    {
                        // index stays 0 when nothing was selected, so the first result gets
                        // selected and jump is not applied.
                        int index = 0;
                        int jump = e.Key == Key.Up ? -1 : 1;

                        if (functionList.SelectedItem == null)
                        {
                            if (functionList.Items.Count > 0)
                            {
                                functionList.SelectedItem = functionList.Items[0];
                            }
                            else
                            {
                                return;
                            }
                        }
                        else
                        {
                            // The position comes from the generated container. When the selected
                            // item has no container, as for one a virtualizing panel has not
                            // generated, the key does nothing.
                            var container = functionList.ItemContainerGenerator.ContainerFromItem(functionList.SelectedItem);
                            if (container == null)
                            {
                                return;
                            }

                            index = functionList.ItemContainerGenerator.IndexFromContainer(container);
                            index += jump;
                        }

                        // Clamping stops at the ends instead of wrapping: with five results, Down
                        // on index 4 gives 5, which is clamped to 4, and Up on index 0 gives -1,
                        // which is clamped to 0.
                        index = Math.Min(index, functionList.Items.Count - 1);
                        index = Math.Max(index, 0);

                        var nextContainer = functionList.ItemContainerGenerator.ContainerFromIndex(index);
                        if (nextContainer != null)
                        {
                            functionList.SelectedItem = functionList.ItemContainerGenerator.ItemFromContainer(nextContainer);
                            functionList.ScrollIntoView(functionList.SelectedItem);
                        }
                    }
                    break;
                // Enter confirms the highlighted result and shows the tree. When nothing is
                // highlighted, the tree shows SelectedFunctionTreeItem instead.
                case Key.Return:
                    {
                        recentlyUsedList.SelectedItem = null;
                        SwitchVisibility(true, functionList.SelectedItem as FunctionTreeItem);
                    }
                    break;
            }
        }

        private void OnSearchFunctionListItemsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnSearchFunctionListItemsChanged();
        }

        private void OnSearchFunctionListItemsChanged()
        {
            // Each list's scroll viewer is looked up by the name PART_ScrollViewer in its visual
            // tree; a list for which none is found is left unscrolled.
            var recentlyAddedList = ExtendedVisualTreeHelper.FindVisualChild(recentlyUsedList, "PART_ScrollViewer") as ScrollViewer;
            if (recentlyAddedList != null)
            {
                recentlyAddedList.ScrollToHome();
            }

            var searchResultScrollViewer = ExtendedVisualTreeHelper.FindVisualChild(functionList, "PART_ScrollViewer") as ScrollViewer;
            if (searchResultScrollViewer != null)
            {
                searchResultScrollViewer.ScrollToHome();
            }

            // select the first item in the list
            recentlyUsedList.SelectedItem = null;

            if (functionList.Items.Count > 0)
            {
                functionList.SelectedItem = functionList.Items[0];
            }
            else
            {
                functionList.SelectedItem = null;
            }
        }

        #endregion Function List Search

        #region Misc Events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Binds to the DataContext's SelectedFunctionTreeItem in both directions, so tree
            // choices reach the view model and view model changes run the change callback.
            var selectedItemBinding = new Binding("SelectedFunctionTreeItem");
            selectedItemBinding.Mode = BindingMode.TwoWay;
            SetBinding(SelectedFunctionTreeItemProperty, selectedItemBinding);

            recentlyUsedList.SelectedItem = null;
            if (functionList.Items.Count > 0)
            {
                functionList.SelectedItem = functionList.Items[0];
            }
            else
            {
                functionList.SelectedItem = null;
            }

            // With all the search text selected, the first keystroke replaces the previous query;
            // focus is requested only when the box can take it.
            searchTextBox.SelectAll();
            if (searchTextBox.Focusable)
            {
                searchTextBox.Focus();
            }
        }

        private void OnTreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var tree = sender as TreeView;
            if (tree == null)
            {
                return;
            }

            var functionTreeItem = tree.SelectedItem as FunctionTreeItem;
            if (functionTreeItem == null)
            {
                return;
            }

            // Only update selected items that have no child nodes.
            if (functionTreeItem.Count > 0)
            {
                return;
            }

            // SetCurrentValue changes the value without replacing the two-way binding made in
            // OnLoaded, so the choice still flows back to the DataContext; SetValue would remove
            // that binding.
            SetCurrentValue(SelectedFunctionTreeItemProperty, functionTreeItem);
        }

        /// <summary>
        /// When the tree loads with a selection that differs from SelectedFunctionTreeItem,
        /// reapplying the property's item flags it expanded and selected and shows the tree.
        /// </summary>
        void OnTreeViewLoaded(object sender, RoutedEventArgs e)
        {
            var tree = sender as TreeView;
            if (tree != null && tree.SelectedItem != SelectedFunctionTreeItem)
            {
                SwitchVisibility(true, SelectedFunctionTreeItem);
            }
        }

        private void OnEndSearchModeButtonClick(object sender, RoutedEventArgs e)
        {
            SwitchVisibility(true, null);
        }

        /// <summary>
        /// The cancel button is enabled only while the search list is visible. Hidden, unlike
        /// Collapsed, keeps both panels' space in the shared cell.
        /// </summary>
        private void SwitchVisibility(bool showTreeView, FunctionTreeItem treeItem)
        {
            // treeItem takes precedence and null falls back to the current
            // SelectedFunctionTreeItem; when both are null, only the visibility changes.
            var item = treeItem ?? SelectedFunctionTreeItem;
            if (item != null)
            {
                item.IsExpanded = true;
                item.IsSelected = true;
            }

            if (showTreeView)
            {
                processingTreeView.Visibility = Visibility.Visible;
                searchWindow.Visibility = Visibility.Hidden;
                cancelSearchButton.IsEnabled = false;
            }
            else
            {
                processingTreeView.Visibility = Visibility.Hidden;
                searchWindow.Visibility = Visibility.Visible;
                cancelSearchButton.IsEnabled = true;
            }
        }

        #endregion Misc Events
    }
}
