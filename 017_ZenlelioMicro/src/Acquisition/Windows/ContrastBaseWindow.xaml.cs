/*
 * Drives a picker dialog with three lists (recently added, dye database and contrasting methods)
 * plus a search box, and keeps at most one list holding a selection. On load, and after each
 * ordinary key in the search box, the first dye database item is selected and the other lists are
 * cleared. Up and Down in the search box move that selection without leaving the box.
 * Double-click, the Add button, the OK button and Enter all lead to one method that runs the named
 * AddContrastBase routed command with a flag that is true only for OK and Enter.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.LM;
using Zenlelio.Micro.Reflection;
using System.Windows.Input;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for ContrastBaseWindow.xaml
    /// </summary>
    [WindowAttribute("ContrastBaseWindow", false)]
    public partial class ContrastBaseWindow : Window
    {
        #region Constants

        /// <summary>
        /// Same string as the one given to the WindowAttribute on this class.
        /// </summary>
        public const string WindowName = "ContrastBaseWindow";

        #endregion Constants

        #region Constructors & Finalizer

        /// <summary>
        /// Constructor.
        /// </summary>
        public ContrastBaseWindow()
        {
            this.InitializeComponent();

            // GotFocus bubbles, so focusing any item inside a list also raises these handlers,
            // which clear the other two lists.
            this.recentlyAddedList.GotFocus += new RoutedEventHandler(RecentlyAddedList_GotFocus);
            this.dyeDataBaseList.GotFocus += new RoutedEventHandler(DyeDataBaseList_GotFocus);
            this.contrastingMethodsList.GotFocus += new RoutedEventHandler(ContrastingMethodsList_GotFocus);
            this.Loaded += new RoutedEventHandler(this.ContrastBaseWindow_Loaded);
        }

        /// <summary>
        /// Removal with fresh delegate instances still works, because delegates compare equal by
        /// target and method.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            this.recentlyAddedList.GotFocus -= new RoutedEventHandler(RecentlyAddedList_GotFocus);
            this.dyeDataBaseList.GotFocus -= new RoutedEventHandler(DyeDataBaseList_GotFocus);
            this.contrastingMethodsList.GotFocus -= new RoutedEventHandler(ContrastingMethodsList_GotFocus);
            this.Loaded -= new RoutedEventHandler(this.ContrastBaseWindow_Loaded);

            base.OnClosed(e);
        }

        #endregion Constructors & Finalizer

        #region Methods

        /// <summary>
        /// Hands any routed command executed here on to ApplicationCommandManager unchanged.
        /// </summary>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        /// <summary>
        /// Will be called when the Window got loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The RoutedPropertyChangedEventArgs.</param>
        private void ContrastBaseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts with the first dye database entry selected, or nothing when that list is
            // empty, and the other two lists cleared. The search box restores this same state for
            // ordinary keys.
            this.recentlyAddedList.SelectedItem = null;
            if (this.dyeDataBaseList.Items.Count > 0)
            {
                this.dyeDataBaseList.SelectedItem = this.dyeDataBaseList.Items[0];
            }
            else
            {
                this.dyeDataBaseList.SelectedItem = null;
            }
            this.contrastingMethodsList.SelectedItem = null;

            // keep align with settings restore behavior
            this.searchTextBox.SelectAll();
            if (this.searchTextBox.Focusable)
            {
                this.searchTextBox.Focus();
            }
        }

        /// <summary>
        /// Will called when the RecentlyAdded got focus, the other listboxes will be de-selected to keep only one item selected on all
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The RoutedEventArgs.</param>
        private void RecentlyAddedList_GotFocus(object sender, RoutedEventArgs e)
        {
            this.dyeDataBaseList.SelectedItem = null;
            this.contrastingMethodsList.SelectedItem = null;
        }

        /// <summary>
        /// Will called when the DyeDataBase got focus, the other listboxes will be de-selected to keep only one item selected on all
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The RoutedEventArgs.</param>
        private void DyeDataBaseList_GotFocus(object sender, RoutedEventArgs e)
        {
            this.recentlyAddedList.SelectedItem = null;
            this.contrastingMethodsList.SelectedItem = null;
        }

        /// <summary>
        /// Will called when the ContrastingMethods got focus, the other listboxes will be de-selected to keep only one item selected on all
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The RoutedEventArgs.</param>
        private void ContrastingMethodsList_GotFocus(object sender, RoutedEventArgs e)
        {
            this.recentlyAddedList.SelectedItem = null;
            this.dyeDataBaseList.SelectedItem = null;
        }

        /// <summary>
        /// For all listbox items which registers this handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The MouseButtonEventArgs instance containing the event data.</param>
        private void Item_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a left double-click adds, and it keeps the window open. The event is marked
            // handled for every button, so it goes no further.
            if (e.ChangedButton == MouseButton.Left)
            {
                this.ExecuteAddContrastBaseRoutedCommand(false);
            }
            e.Handled = true;
        }

        private void AddContrastBaseButton_Click(object sender, RoutedEventArgs e)
        {
            this.ExecuteAddContrastBaseRoutedCommand(false);
        }

        private void OkContrastBaseButton_Click(object sender, RoutedEventArgs e)
        {
            this.ExecuteAddContrastBaseRoutedCommand(true);
        }

        private void ExecuteAddContrastBaseRoutedCommand(bool isWindowClosed)
        {
            // Nothing happens when no list has a selection or when ApplicationCommandManager
            // returns no command for the name. The flag travels as the command parameter, and the
            // Add button is always the command target, whichever control raised the request.
            if (this.recentlyAddedList.SelectedItem != null || this.dyeDataBaseList.SelectedItem != null || this.contrastingMethodsList.SelectedItem != null)
            {
                RoutedCommand addContrastBaseRoutedCommand = ApplicationCommandManager.Instance.OpenRoutedCommand("AddContrastBase");

                if (addContrastBaseRoutedCommand != null)
                {
                    addContrastBaseRoutedCommand.Execute(isWindowClosed, this.addContrastBaseButton);
                }
            }
        }

        /// <summary>
        /// Preview events tunnel from the window first, so this runs before the search box's
        /// preview handler. Marking Enter handled stops it from reaching that handler, whose reset
        /// branch would otherwise catch it.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)//if user press Enter
            {
                this.ExecuteAddContrastBaseRoutedCommand(true);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Type-ahead for the dye database: it selects the first entry whose Name starts with the
        /// typed text, ignoring case, so typing "c" picks the first name beginning with C or c.
        /// Every item must be a ChannelContrastObject, or the loop throws. The input is always
        /// marked handled, match or not, so the ListBox's own text search cannot also move the
        /// selection.
        /// </summary>
        private void DyeDataBaseList_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (ChannelContrastObject item in this.dyeDataBaseList.Items)
            {
                if (item.Name.StartsWith(e.Text, System.StringComparison.OrdinalIgnoreCase))
                {
                    this.dyeDataBaseList.SelectedItem = item;
                    this.dyeDataBaseList.ScrollIntoView(this.dyeDataBaseList.SelectedItem);
                    break;
                }
            }
            e.Handled = true;
        }

        private void SearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // With nothing selected, Up selects the first item and index stays 0. Otherwise the
            // selected item's index is reduced by one and clamped at 0, so index 3 moves to 2
            // and index 0 stays at 0.
            if (e.Key == Key.Up)
            {
                int index = 0;

                if (this.dyeDataBaseList.SelectedItem == null)
                {
                    if (this.dyeDataBaseList.Items.Count > 0)
                    {
                        this.dyeDataBaseList.SelectedItem = this.dyeDataBaseList.Items[0];
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    index = this.dyeDataBaseList.Items.IndexOf(this.dyeDataBaseList.SelectedItem);
                    index--;
                }
                // force index to be positive
                index = index > 0 ? index : 0;

                // ContainerFromIndex returns null when no container has been generated for that
                // index, and the selection then stays as it is.
                DependencyObject tempObject = this.dyeDataBaseList.ItemContainerGenerator.ContainerFromIndex(index);

                if (tempObject != null)
                {
                    this.dyeDataBaseList.SelectedItem = this.dyeDataBaseList.ItemContainerGenerator.ItemFromContainer(tempObject);
                    this.dyeDataBaseList.ScrollIntoView(this.dyeDataBaseList.SelectedItem);
                }
            }
            else if (e.Key == Key.Down)
            {
                // Mirror of the Up branch: the index grows by one and is clamped to the last item,
                // so with 5 items and index 4 selected, 5 is cut back to 4.
                int index = 0;

                if (this.dyeDataBaseList.SelectedItem == null)
                {
                    if (this.dyeDataBaseList.Items.Count > 0)
                    {
                        this.dyeDataBaseList.SelectedItem = this.dyeDataBaseList.Items[0];
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    index = this.dyeDataBaseList.Items.IndexOf(this.dyeDataBaseList.SelectedItem);
                    index++;
                }
                // force index to be less than list size
                index = index < this.dyeDataBaseList.Items.Count ? index : this.dyeDataBaseList.Items.Count - 1;

                DependencyObject tempObject = this.dyeDataBaseList.ItemContainerGenerator.ContainerFromIndex(index);

                if (tempObject != null)
                {
                    this.dyeDataBaseList.SelectedItem = this.dyeDataBaseList.ItemContainerGenerator.ItemFromContainer(tempObject);
                    this.dyeDataBaseList.ScrollIntoView(this.dyeDataBaseList.SelectedItem);
                }
            }
            else
            {
                // Any other key, typed characters included, lands here before the text box
                // processes it. All three lists scroll to the top through their PART_ScrollViewer,
                // and the selection returns to the load state.
                ScrollViewer scrollViewer1 = ExtendedVisualTreeHelper.FindVisualChild(recentlyAddedList, "PART_ScrollViewer") as ScrollViewer;
                if (scrollViewer1 != null)
                {
                    scrollViewer1.ScrollToHome();
                }
                ScrollViewer scrollViewer2 = ExtendedVisualTreeHelper.FindVisualChild(dyeDataBaseList, "PART_ScrollViewer") as ScrollViewer;
                if (scrollViewer2 != null)
                {
                    scrollViewer2.ScrollToHome();
                }
                ScrollViewer scrollViewer3 = ExtendedVisualTreeHelper.FindVisualChild(contrastingMethodsList, "PART_ScrollViewer") as ScrollViewer;
                if (scrollViewer3 != null)
                {
                    scrollViewer3.ScrollToHome();
                }

                this.recentlyAddedList.SelectedItem = null;

                if (this.dyeDataBaseList.Items.Count > 0)
                {
                    this.dyeDataBaseList.SelectedItem = this.dyeDataBaseList.Items[0];
                }
                else
                {
                    this.dyeDataBaseList.SelectedItem = null;
                }
                this.contrastingMethodsList.SelectedItem = null;
            }
        }

        #endregion Methods
    }
}
