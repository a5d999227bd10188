/*
 * Enables the plot list only when the data context is a ChartViewModel whose IsCustom is true, and
 * selects a list item as soon as the mouse is pressed on it.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Data.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using Zenlelio.Micro.Data.Views;

    public partial class CustomSeriesSettingsControl : ExtendedUserControl
    {
        public CustomSeriesSettingsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The check runs only on Loaded. A later change of IsCustom has no effect until the next
        /// Loaded, and a data context that is not a ChartViewModel leaves IsEnabled unchanged.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext != null)
            {
                ChartViewModel chartViewModel = this.DataContext as ChartViewModel;

                if (chartViewModel != null)
                {
                    if (chartViewModel.IsCustom)
                    {
                        this.plotViewModelItems.IsEnabled = true;
                    }
                    else
                    {
                        this.plotViewModelItems.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Because this handles the preview event, the row is selected before any child control in
        /// it handles the mouse press.
        /// </summary>
        private void ListViewItem_OnPreviewMouseDown(object sender, RoutedEventArgs args)
        {
            ((ListViewItem)sender).IsSelected = true;
        }
    }
}
