/*
 * Code-behind for a list of focus strategies that routes the Delete, MoveUp, MoveDown and New
 * commands to the FocusMapViewModel held in DataContext. The CanExecute handlers read the list
 * view's selection and item count. The Executed handlers either reorder FocusStrategiesList in
 * place or hand removal and adding to the view model. New only switches IsAddingMode on, and the
 * sharpness page creates the strategy later. If DataContext is not a FocusMapViewModel, every
 * Executed handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    using FocusPointStrategyHelper = Zenlelio.Micro.Acquisition.ViewModels.FocusPointStrategyHelper;

    /// <summary>
    /// Interaction logic for FocusStrategiesControl.xaml
    /// </summary>
    public partial class FocusStrategiesControl : ExtendedUserControl
    {
        public FocusStrategiesControl()
        {
            this.InitializeComponent();
        }

        private void MoveUpDownSelectedStrategyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // This needs a selection and at least two items. A move past either end of the list
            // still passes this check and is stopped by the index checks in the Executed handlers.
            e.CanExecute = this.focusStrategiesListView.SelectedItems.Count > 0
                && this.focusStrategiesListView.Items.Count > 1;
        }

        private void MoveDownSelectedStrategyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.focusStrategiesListView.SelectedItems.Count > 0)
            {
                FocusMapViewModel focusMapViewModel = this.DataContext as FocusMapViewModel;
                if (focusMapViewModel != null)
                {
                    // When several items are selected, SelectedItem is the first of them, so only
                    // that one moves.
                    FocusPointStrategyHelper selectedItem = this.focusStrategiesListView.SelectedItem as FocusPointStrategyHelper;
                    int index = focusMapViewModel.FocusStrategiesList.IndexOf(selectedItem);
                    // The last item cannot go further down. With three strategies and index 2
                    // selected, the check 2 < 2 fails and nothing moves.
                    if (index < focusMapViewModel.FocusStrategiesList.Count - 1)
                    {
                        focusMapViewModel.FocusStrategiesList.Move(index, index + 1);
                    }
                }
            }
        }

        private void MoveUpSelectedStrategyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.focusStrategiesListView.SelectedItems.Count > 0)
            {
                FocusMapViewModel focusMapViewModel = this.DataContext as FocusMapViewModel;
                if (focusMapViewModel != null)
                {
                    FocusPointStrategyHelper selectedItem = this.focusStrategiesListView.SelectedItem as FocusPointStrategyHelper;

                    int index = focusMapViewModel.FocusStrategiesList.IndexOf(selectedItem);
                    // For example, index 1 moves to 0, while index 0 stays where it is.
                    if (index > 0)
                    {
                        focusMapViewModel.FocusStrategiesList.Move(index, index - 1);
                    }
                }
            }
        }

        private void DeleteSelectedFocusStrategyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is refused when every item is selected, so at least one strategy always
            // remains. With three strategies and three selected, the check 3 < 3 fails.
            e.CanExecute = this.focusStrategiesListView.SelectedItems.Count > 0
                && this.focusStrategiesListView.SelectedItems.Count < this.focusStrategiesListView.Items.Count;
        }

        private void DeleteSelectedFocusStrategyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.focusStrategiesListView.SelectedItem != null)
            {
                FocusMapViewModel focusMapViewModel = this.DataContext as FocusMapViewModel;

                if (focusMapViewModel != null)
                {
                    FocusPointStrategyHelper selectedItem = this.focusStrategiesListView.SelectedItem as FocusPointStrategyHelper;
                    focusMapViewModel.RemoveFocusPointStrategy(selectedItem);
                }
            }
        }

        private void AddNewStrategyCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void AddNewStrategyCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            FocusMapViewModel focusMapViewModel = this.DataContext as FocusMapViewModel;

            if (focusMapViewModel != null)
            {
                // This only sets the flag. The sharpness page's Add button creates the strategy
                // and clears the flag again.
                focusMapViewModel.IsAddingMode = true;
            }
        }
    }
}
