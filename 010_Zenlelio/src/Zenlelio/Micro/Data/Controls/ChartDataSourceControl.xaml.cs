/*
 * Lists data series and lets the user edit each series' cell range in the row's "dataSeriesRange"
 * TextEditBoxControl. Each handler finds that box by walking the row's visual tree:
 * ListViewItem, its Border, the GridViewRowPresenter, then the second ContentPresenter, whose
 * template is searched by name. Selection copies the selected rows into the DataContext's
 * SelectedDataItems and hooks the box's LostFocus, the button starts editing, losing focus
 * validates or reverts the range, and a key press hooks the enclosing TabControl so a click on a
 * Border ends editing.
 */
namespace Zenlelio.Micro.Data.Controls
{
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Data.Views;

    /// <summary>
    /// Interaction for the chart data source control
    /// </summary>
    public partial class ChartDataSourceControl : ExtendedUserControl
    {
        /// <summary>
        /// Set only by Button_Click to the range box it put into edit mode.
        /// </summary>
        private TextEditBoxControl textEditBox;
        public ChartDataSourceControl()
        {
            this.InitializeComponent();
        }

        private void DataSourceItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }

            // Found by reflection, so any DataContext with a settable SelectedDataItems works;
            // without it, selection is not passed on.
            var property = this.DataContext.GetType().GetProperty("SelectedDataItems");
            if (property != null && this.dataSourceItems.SelectedItems.Count > 0)
            {
                int index = this.dataSourceItems.SelectedIndex;
                // ContainerFromIndex gives null when the row has no generated container, so the
                // walk stops there.
                ListViewItem listViewItem = (ListViewItem)this.dataSourceItems.ItemContainerGenerator.ContainerFromIndex(this.dataSourceItems.SelectedIndex);
                if (listViewItem == null)
                    return;
                // The casts and child indices depend on the row layout; index 1 is the second
                // column, and a different template would make these casts throw.
                Border lvBorder = (Border)VisualTreeHelper.GetChild(listViewItem, 0);
                GridViewRowPresenter rowPresenter = (GridViewRowPresenter)VisualTreeHelper.GetChild(lvBorder, 0);
                ContentPresenter contentPresenter = (ContentPresenter)VisualTreeHelper.GetChild(rowPresenter, 1);
                DataTemplate template = contentPresenter.ContentTemplate;
                TextEditBoxControl textEditBox = (TextEditBoxControl)template.FindName("dataSeriesRange", contentPresenter);
                // Removing before adding keeps one LostFocus subscription per box however often
                // the row is selected.
                textEditBox.textBox.LostFocus -= TextBox_LostFocus;
                textEditBox.textBox.LostFocus += TextBox_LostFocus;
                // A new collection is assigned each time, replacing the view model's value instead
                // of changing it.
                MetadataListItemCollection listItems = new MetadataListItemCollection();
                foreach (MetadataListItem context in this.dataSourceItems.SelectedItems)
                {
                    listItems.Add(context);
                }
                property.SetValue(this.DataContext, listItems, null);
            }
        }

        private void TabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            int index = this.dataSourceItems.SelectedIndex;
            // Only a click whose original source is a Border ends editing; clicks on other
            // elements leave the box in edit mode.
            if (index != -1 && e.OriginalSource.GetType() == typeof(Border))
            {
                ListViewItem listViewItem = (ListViewItem)this.dataSourceItems.ItemContainerGenerator.ContainerFromIndex(this.dataSourceItems.SelectedIndex);
                if (listViewItem == null)
                    return;
                Border lvBorder = (Border)VisualTreeHelper.GetChild(listViewItem, 0);
                GridViewRowPresenter rowPresenter = (GridViewRowPresenter)VisualTreeHelper.GetChild(lvBorder, 0);
                ContentPresenter contentPresenter = (ContentPresenter)VisualTreeHelper.GetChild(rowPresenter, 1);
                DataTemplate template = contentPresenter.ContentTemplate;
                TextEditBoxControl textEditBox = (TextEditBoxControl)template.FindName("dataSeriesRange", contentPresenter);
                textEditBox.IsEditing = false;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ListViewItem listViewItem = ItemsControl.ContainerFromElement(this.dataSourceItems, sender as DependencyObject) as ListViewItem;
            if (listViewItem == null)
                return;
            int index = this.dataSourceItems.ItemContainerGenerator.IndexFromContainer(listViewItem);
            if (index < 0)
                return;
            Border lvBorder = (Border)VisualTreeHelper.GetChild(listViewItem, 0);
            GridViewRowPresenter rowPresenter = (GridViewRowPresenter)VisualTreeHelper.GetChild(lvBorder, 0);
            ContentPresenter contentPresenter = (ContentPresenter)VisualTreeHelper.GetChild(rowPresenter, 1);
            DataTemplate template = contentPresenter.ContentTemplate;
            TextEditBoxControl textEditBox = (TextEditBoxControl)template.FindName("dataSeriesRange", contentPresenter);
            // Accepts letters and a row number without a leading zero, a hyphen with optional
            // spaces, then the same again: "A1-B10" and "AB2 - C5" match, while "A0-B3" and
            // "A1:B3" do not.
            var result = Regex.Match(textEditBox.Value.ToString(), @"^[a-zA-Z]+[1-9][0-9]*(\s)*[-](\s)*[a-zA-Z]+[1-9][0-9]*$");
            if (result.Success)
            {
                // A valid range is passed to EditDataSourceItem for the row's index, and the
                // box shows the text it returns.
                textEditBox.Value = ((DataDisplayViewModel)this.DataContext).EditDataSourceItem(textEditBox.Value.ToString(), index);
            }
            else
            {
                // An invalid range is replaced by the series' current RangeMarkUp, which requires
                // the item's Value to be a DataSeries.
                textEditBox.Value = (((DataDisplayViewModel)this.DataContext).DataItems[index].Value as DataSeries).RangeMarkUp;
            }
        }

        /// <summary>
        /// Buttons the click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var item = this.dataSourceItems;
            ListViewItem listViewItem = ItemsControl.ContainerFromElement(item, sender as DependencyObject) as ListViewItem;
            if (listViewItem == null)
                return;
            Border lvBorder = (Border)VisualTreeHelper.GetChild(listViewItem, 0);
            GridViewRowPresenter rowPresenter = (GridViewRowPresenter)VisualTreeHelper.GetChild(lvBorder, 0);
            ContentPresenter contentPresenter = (ContentPresenter)VisualTreeHelper.GetChild(rowPresenter, 1);
            DataTemplate template = contentPresenter.ContentTemplate;
            // Uses an as-cast and a null check, so a row without the named box does not enter edit
            // mode.
            this.textEditBox = template.FindName("dataSeriesRange", contentPresenter) as TextEditBoxControl;
            if (this.textEditBox != null)
            {
                this.textEditBox.IsEditing = true;
            }
        }

        /// <summary>
        /// Runs on every key press in the list; removing before adding keeps a single mouse handler
        /// on the TabControl, and both a Border and a TabControl must exist above the control.
        /// </summary>
        private void DataSourceItems_KeyDown(object sender, KeyEventArgs e)
        {
            DependencyObject listViewObj = thisChartDataSource.VisualParent;
            DependencyObject listViewBorderObj = ExtendedVisualTreeHelper.FindVisualParent(listViewObj, typeof(Border), false) as Border;
            TabControl tabControl = ExtendedVisualTreeHelper.FindVisualParent(listViewBorderObj, typeof(TabControl), false) as TabControl;

            tabControl.PreviewMouseLeftButtonDown -= TabItem_PreviewMouseLeftButtonDown;
            tabControl.PreviewMouseLeftButtonDown += TabItem_PreviewMouseLeftButtonDown;
        }
  }
}
