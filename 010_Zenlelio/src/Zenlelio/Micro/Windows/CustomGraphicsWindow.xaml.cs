/*
 * Hosts three lists of overlay graphics: the custom graphics, the graphics list and the frequent
 * annotations. All three share one CustomGraphicsViewModel, which is built on load from the
 * LayersViewModel passed in Tag. Focusing any list clears the selection in the other two, so at
 * most one list shows a selection at a time. Double-clicking a graphic or frequent annotation
 * copies it into the custom graphics through the view model. Double-clicking a custom graphic
 * opens the format window on that same view model and disables this window until the format window
 * closes. Up and Down in the search box move the selection in the graphics list, and every other
 * key resets both lower lists to their top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.GUI.ViewModels;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.CoreControls;


namespace Zenlelio.Micro.Windows
{
    /// <summary>
    /// Interaction logic for CustomGraphicsWindow.xaml
    /// </summary>
    [Window("CustomGraphicsWindow", false)]
    public partial class CustomGraphicsWindow : Window
    {
        /// <summary>
        /// The view model is built in the Loaded handler rather than here, so Tag is read only once
        /// the window has loaded.
        /// </summary>
        public CustomGraphicsWindow()
        {
            InitializeComponent();

            customGraphicsList.GotFocus += OnCustomGraphicsListGotFocus;
            graphicsList.GotFocus += OnGraphicsListotFocus;
            frequentAnnotationsList.GotFocus += OnFrequentAnnotationsLisGotFocus;

            Loaded += OnCustomGraphicsWindowLoaded;

        }

        /// <summary>
        /// Removes the window's subscriptions to the custom graphics list, the graphics list and
        /// the Loaded event before base close processing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            customGraphicsList.GotFocus -= OnCustomGraphicsListGotFocus;
            graphicsList.GotFocus -= OnGraphicsListotFocus;

            Loaded -= OnCustomGraphicsWindowLoaded;

            base.OnClosed(e);
        }


        /// <summary>
        /// Routed commands and their can-execute queries are passed unchanged to
        /// ApplicationCommandManager, so this window adds no command logic of its own.
        /// </summary>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        protected void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ApplicationCommandManager.CanInvokeRoutedCommand(sender, e);
        }


        private void OnCustomGraphicsWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Tag is expected to carry the LayersViewModel; if it holds any other type, the
            // as-cast hands null to the view model.
            CustomGraphicsViewModel viewModel = new CustomGraphicsViewModel(Tag as LayersViewModel);

            // An empty Graphics collection closes the window at once.
            if (viewModel.Graphics.Count == 0)
            {
                this.Close();
            }

            this.DataContext = viewModel;

            // After the new DataContext is applied, the first custom graphic is selected, or
            // nothing when that list is empty.
            customGraphicsList.SelectedItem = null;

            if (customGraphicsList.Items.Count > 0)
            {
                customGraphicsList.SelectedItem = customGraphicsList.Items[0];
            }
            else
            {
                customGraphicsList.SelectedItem = null;
            }

            // The search text is emptied and the box is focused, so typing starts a new search at
            // once; Focus is called only when the box can take focus.
            searchTextBox.SelectAll();
            searchTextBox.Text = string.Empty;

            if (searchTextBox.Focusable == true)
            {
                searchTextBox.Focus();
            }
        }

        /// <summary>
        /// Each list's focus handler clears the selection of the other two lists. For example,
        /// focusing the graphics list drops any selected custom graphic and frequent annotation.
        /// </summary>
        private void OnCustomGraphicsListGotFocus(object sender, RoutedEventArgs e)
        {
            graphicsList.SelectedItem = null;
            frequentAnnotationsList.SelectedItem = null;
        }

        private void OnGraphicsListotFocus(object sender, RoutedEventArgs e)
        {
            customGraphicsList.SelectedItem = null;
            frequentAnnotationsList.SelectedItem = null;
        }

        private void OnFrequentAnnotationsLisGotFocus(object sender, RoutedEventArgs e)
        {
            customGraphicsList.SelectedItem = null;
            graphicsList.SelectedItem = null;
        }

        /// <summary>
        /// Only a left double-click copies, but the event is marked handled for every button. The
        /// clicked item is not passed, so the copy relies on the view model's own state.
        /// </summary>
        private void OnGraphicsItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                (DataContext as CustomGraphicsViewModel).CopyToCustomGraphics();
            }
            e.Handled = true;
        }

        private void OnFrequentAnnotationsItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                (DataContext as CustomGraphicsViewModel).CopyFrequentAnnotationToCustomGraphics();
            }
            e.Handled = true;
        }

        /// <summary>
        /// The clicked element is read from the ListViewItem's Content, and elements whose Metadata
        /// reports HasNone are not opened for formatting.
        /// </summary>
        private void OnCustomGraphicsItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                ListViewItem item = sender as ListViewItem;
                GraphicElement graphicElement = item.Content as GraphicElement;

                if (graphicElement != null && !graphicElement.Metadata.HasNone)
                {
                    OpenCustomOverlayFormatWindow(graphicElement);
                }
            }
            e.Handled = true;
        }


        /// <summary>
        /// WindowManager supplies the format window, and nothing happens if it returns none. This
        /// window's view model becomes both DataContext and Tag of the format window, so changes
        /// made there reach this window's view model directly. The button flags set first are read
        /// through that shared view model.
        /// </summary>
        private void OpenCustomOverlayFormatWindow(GraphicElement element)
        {
            // create dialog window
            Window newCustomOverlayFormatWindow = WindowManager.GetWindow("CustomOverlayFormatWindow");

            if (newCustomOverlayFormatWindow != null)
            {
                newCustomOverlayFormatWindow.Title = Localizer.Instance.GetGroupedString("OverlayFormatChooser", "TitelNewCustomGraphicTool", "Format New Custom Graphic Tool");

                CustomGraphicsViewModel viewModel = this.DataContext as CustomGraphicsViewModel;
                if (viewModel != null)
                {
                    viewModel.IsResetDefaultButtonVisible = false;
                    viewModel.IsCancelButtonVisible = false;
                    viewModel.IsCancelFormatCustomGraphicButtonVisible = true;
                    viewModel.IsOkButtonVisible = true;
                    // Tells the shared view model which custom graphic the format window works on.
                    viewModel.ActiveCustomElement = element;

                    //copy custom graphics view model
                    newCustomOverlayFormatWindow.DataContext = this.DataContext;
                    newCustomOverlayFormatWindow.Tag = this.DataContext;

                    // This subscription is the only path that re-enables this window, and it is
                    // attached before Show.
                    newCustomOverlayFormatWindow.Closed += OnCustomOverlayFormatWindowClosed;

                    // show dynamically created format window
                    this.IsEnabled = false;
                    // While the format window is open this window stays disabled, so no second
                    // format edit can start from here.
                    WindowManager.Show("CustomOverlayFormatWindow");
                }
            }
        }

        private void OnCustomOverlayFormatWindowClosed(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window != null)
            {
                // Each opening subscribes again, so removing the handler here keeps one
                // subscription per opening.
                window.Closed -= OnCustomOverlayFormatWindowClosed;
            }

            this.IsEnabled = true;
        }

        private void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Return handled in the preview phase stops its KeyDown from reaching the
            // controls inside this window.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        private void OnSearchTextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up moves the graphics list selection one item back and stops at the first item. For
            // example, selected index 3 gives 2, and index 0 gives -1, which is clamped to 0. With
            // no selection, the first item is selected and index 0 is used. An empty list ends the
            // handler without change.
            if (e.Key == Key.Up)
            {
                int selectedIndex = 0;

                if (graphicsList.SelectedItem == null)
                {
                    if (graphicsList.Items.Count > 0)
                    {
                        graphicsList.SelectedItem = graphicsList.Items[0];
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // The index is read from the list's items; if the item is not found,
                    // IndexOf gives -1 and the clamp below turns the result into 0.
                    selectedIndex = graphicsList.Items.IndexOf(graphicsList.SelectedItem);
                    selectedIndex -= 1;
                }
                selectedIndex = selectedIndex > 0 ? selectedIndex : 0;

                // ContainerFromIndex returns null for an item without a generated container, and
                // the selection is then left as it is.
                var item = graphicsList.ItemContainerGenerator.ContainerFromIndex(selectedIndex); ;
                if (item != null)
                {
                    graphicsList.SelectedItem = graphicsList.ItemContainerGenerator.ItemFromContainer(item);
                    graphicsList.ScrollIntoView(graphicsList.SelectedItem);
                }
            }
            else if (e.Key == Key.Down)
            {
                // Down moves one item forward and stops at the last item. For example, with 5
                // items index 4 gives 5, which is clamped to 4. With no selection the first item
                // is selected and stays selected, since index 0 is kept.
                int selectedIndex = 0;

                if (graphicsList.SelectedItem == null)
                {
                    if (graphicsList.Items.Count > 0)
                    {
                        graphicsList.SelectedItem = graphicsList.Items[0];
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    selectedIndex = graphicsList.Items.IndexOf(graphicsList.SelectedItem);
                    selectedIndex += 1;
                }
                selectedIndex = selectedIndex < graphicsList.Items.Count ? selectedIndex : graphicsList.Items.Count - 1;

                var item = graphicsList.ItemContainerGenerator.ContainerFromIndex(selectedIndex); ;
                if (item != null)
                {
                    graphicsList.SelectedItem = graphicsList.ItemContainerGenerator.ItemFromContainer(item);
                    graphicsList.ScrollIntoView(graphicsList.SelectedItem);
                }
            }
            else
            {
                // Any other key, typing included, scrolls both lower lists to the top, clears the
                // custom graphics selection and selects the first graphic. Arrow keys therefore
                // start from the top after each keystroke.
                ScrollViewer scrollViewer = ExtendedVisualTreeHelper.FindVisualChild(graphicsList, "PART_ScrollViewer") as ScrollViewer;

                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToHome();
                }

                scrollViewer = ExtendedVisualTreeHelper.FindVisualChild(frequentAnnotationsList, "PART_ScrollViewer") as ScrollViewer;

                if (scrollViewer != null)
                {
                    scrollViewer.ScrollToHome();
                }

                customGraphicsList.SelectedItem = null;

                if (graphicsList.Items.Count > 0)
                {
                    graphicsList.SelectedItem = graphicsList.Items[0];
                }
                else
                {
                    graphicsList.SelectedItem = null;
                }
            }
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
