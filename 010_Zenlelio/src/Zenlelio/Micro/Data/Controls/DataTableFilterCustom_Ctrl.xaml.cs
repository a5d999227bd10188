/*
 * Code-behind for the filter panel, which shows the active filter string, an edit button and a
 * scrollable list of filter entries. It subscribes to the DataGridViewModel's PropertyChanged and
 * reacts to three notifications. MinimizeFilterControl collapses the list row and shows the edit
 * button, EditFilterControl restores the list and hides the button, and RemoveFilterControl ends
 * the subscription. A scroll event with no vertical movement selects the last list entry and
 * brings it into view.
 */
namespace Zenlelio.Micro.Data.Controls
{
    #region LocalImports

    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data.Views;

    #endregion LocalImports

    public partial class DataTableFilterCustomControl
    {
        #region Constructors and Destructors

        public DataTableFilterCustomControl()
        {
            this.InitializeComponent();

            this.scroll.ScrollChanged += this.Scroll_ScrollChanged;
        }

        #endregion Constructors and Destructors

        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ListBoxItem listBoxItem = null;
            // A change with no vertical offset movement, such as the extent growing when an entry
            // is added, jumps to the last item. Ordinary vertical scrolling by the user is left
            // alone.
            if(e.VerticalChange == 0)
            {
                // Walks up from the event's original source to the enclosing ListBox. If none is
                // found, nothing happens.
                ListBox listBox = ExtendedVisualTreeHelper.FindVisualParent(e.OriginalSource as DependencyObject,
                                                                            typeof (ListBox), false) as ListBox;
                if(listBox != null)
                {
                    // ContainerFromIndex returns null when that item has no generated container,
                    // and then nothing is selected.
                    listBoxItem = listBox.ItemContainerGenerator.ContainerFromIndex(listBox.Items.Count - 1) as ListBoxItem;
                    if(listBoxItem != null)
                    {
                        listBoxItem.BringIntoView();
                        listBoxItem.IsSelected = true;
                    }
                }
            }
            
        }

        private void ThisControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            DataGridViewModel oldViewModel = e.OldValue as DataGridViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= this.DataTableFilterCustomControl_PropertyChanged;
            }

            if (this.DataContext != null)
            {
                // Removing the handler before adding it keeps exactly one subscription when the
                // same view model is assigned again, so each notification is handled once.
                if (this.DataContext.GetType() == typeof(DataGridViewModel))
                {
                    (this.DataContext as DataGridViewModel).PropertyChanged -=
                        this.DataTableFilterCustomControl_PropertyChanged;
                    (this.DataContext as DataGridViewModel).PropertyChanged +=
                        this.DataTableFilterCustomControl_PropertyChanged;
                }
            }
        }

        private void DataTableFilterCustomControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName.Equals("MinimizeFilterControl"))
            {
                // Row 2 holds the scroll viewer with the list. Zero height hides it while the
                // filter summary and edit button stay visible.
                this.mainGrid.RowDefinitions[2].Height = new GridLength(0);
                this.editButton.Visibility = Visibility.Visible;
            }
            else if(e.PropertyName.Equals("EditFilterControl"))
            {
                this.mainGrid.RowDefinitions[2].Height = GridLength.Auto;
                this.editButton.Visibility = Visibility.Hidden;
            }
            else if ((e.PropertyName.Equals("RemoveFilterControl"))
                && sender is DataGridViewModel)
            {
                (sender as DataGridViewModel).PropertyChanged -= this.DataTableFilterCustomControl_PropertyChanged;
            }
        }
    }
}
