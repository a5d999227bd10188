/*
 * Edits a list of sort rows held by the DataGridViewModel in DataContext and turns them into the
 * sort string of its DataTableAccessView. When the list box loads, the current sort string is
 * parsed into DataTableFilterItem rows. The plus and minus buttons add or remove rows, the radio
 * buttons set SortState on the selected row, and OK rebuilds the string from each row's controls.
 * ChangeButtonVisibilty runs after every change to the row list, so only the last row shows its
 * plus button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Data.Views;


namespace Zenlelio.Micro.Data.Controls
{
	/// <summary>
	/// Interaction logic for DataTableSortWindow.xaml
	/// </summary>
	public partial class DataTableSortWindow : ExtendedUserControl
	{
		/// <summary>
		/// Same collection object as the view model's TableSortItems, which the list box binds to,
		/// so adding or removing here changes the rows on screen.
		/// </summary>
		private ObservableCollection<DataTableFilterItem> tableSortItems;
		private int columnCount;
		private string sortString = null;

		private ListBoxItem listBoxItem = null;
		private Border border = null;
		private ContentPresenter cell = null;
		private DataTemplate dataTemplate = null;

		public DataTableSortWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Eventhandler for loaded event from listbox.
		/// Sets data context and loads all sorted columns with the sort order toggle button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Listbox_Loaded(object sender, RoutedEventArgs e)
		{
			tableSortItems = ((DataGridViewModel)DataContext).TableSortItems;
			columnCount = ((DataGridViewModel)DataContext).DataTableConfigView.Columns.Count;
			sortString = ((DataGridViewModel)DataContext).DataTableAccessView.Sort;

			// clear collection, otherwise collection collects items during sort
			tableSortItems.Clear();
			DataTableFilterItem tableItem;

			// With no sort applied, one empty row is shown so the user has a column box to start
			// from.
			if (sortString == null || sortString.Equals(String.Empty))
			{
				tableItem = new DataTableFilterItem((DataGridViewModel)DataContext);
				tableItem.SelectedColumn = null;
				tableSortItems.Add(tableItem);
			}
			else
			{
				string sorting =  ((DataGridViewModel)DataContext).DataTableAccessView.Sort;
				// A sort string such as "Area  ASC,Length DESC" splits into "Area  ASC" and
				// "Length DESC", and each of those splits on spaces into a name and a direction;
				// RemoveEmptyEntries absorbs the doubled space that ApplySort writes.
				string[] tmpSorts = sorting.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);

				foreach (string item in tmpSorts)
				{
					var sortColumnWithSort = item.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

					// The same index i picks the column in the config view and in the new row's
					// Columns, so both lists must hold the columns in the same order.
					for (int i = 0; i < columnCount; i++)
					{

						if (sortColumnWithSort[0].Equals(((DataGridViewModel)DataContext).DataTableConfigView.Columns[i].ColumnName))
						{
							tableItem = new DataTableFilterItem((DataGridViewModel)DataContext);
							tableItem.SelectedColumn = tableItem.Columns[i];
							tableSortItems.Add(tableItem);

							// Each entry must carry a direction word after the name; any word
							// containing DESC gives descending, and every other word gives
							// ascending.
							if (sortColumnWithSort[1].Contains("DESC"))
							{
								tableItem.SortState = SortToggleButtonState.Desc;
							}

							else
							{
								tableItem.SortState = SortToggleButtonState.Asc;
							}

							if (tableSortItems.Count > 1)
							{
								tableItem.LabelSortContent = Localizer.Instance.GetString("DataTableSortWindow_ThenBy", "Then by");
							}
						}
					}
				}
			}
			ChangeButtonVisibilty();
		}

		/// <summary>
		/// Eventhandler for click event on AddButton.
		/// Add new sortitem to collection and change button visibility
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddButton_Click(object sender, RoutedEventArgs e)
		{
			// The new row starts with no column, and it is labelled Then by along with every other
			// row after the first.
			tableSortItems.Add(new DataTableFilterItem((DataGridViewModel)DataContext));

			for (int i = 1; i < tableSortItems.Count; i++)
			{
				tableSortItems[i].LabelSortContent = Localizer.Instance.GetString("DataTableSortWindow_ThenBy", "Then by");
			}

			ChangeButtonVisibilty();
		}

		/// <summary>
		/// Eventhandler for click event on DeleteButton.
		/// Remove sortitem from collection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			// A row is removed only when one is selected and more than one exists, so the list
			// never empties; otherwise the first row just loses its column.
			if (thisDataTableSort.listbox.SelectedIndex >= 0 && thisDataTableSort.listbox.Items.Count>1)
			{
				tableSortItems.Remove(((DataGridViewModel)DataContext).TableSortItems[thisDataTableSort.listbox.SelectedIndex]);
			}

			else
			{
				tableSortItems[0].SelectedColumn = null;
			}
			ChangeButtonVisibilty();
		}

		/// <summary>
		/// Eventhandler for click event on OkButton.
		/// Read selected columns and toggle button state,
		/// construct sort string and apply sorting.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ApplySort(object sender, RoutedEventArgs e)
		{
			// Example: rows (Area, asc) and (Length, desc) give "Area ", then "Area  ASC", then
			// "Area  ASC,", and finally "Area  ASC,Length  DESC".
			string sortQuery = string.Empty;
			for (int i = 0; i < thisDataTableSort.listbox.Items.Count; i++)
			{
				// Rows after the first one without a column are ignored, so an empty first row
				// makes the sort string empty.
				if (tableSortItems[i].SelectedColumn == null)
				{
					break;
				}
				// Reaches the row's template through the ListBoxItem's visual tree, expecting a
				// Border whose first child is the ContentPresenter; this needs the item containers
				// to have been generated.
				listBoxItem = ((ListBoxItem)(this.thisDataTableSort.listbox.ItemContainerGenerator.ContainerFromIndex(i)));
				border = (Border)VisualTreeHelper.GetChild(listBoxItem, 0);
				cell = (ContentPresenter)VisualTreeHelper.GetChild(border, 0);
				dataTemplate = cell.ContentTemplate;

				dataTemplate.FindName("sortLabel", cell);
				var columnName = dataTemplate.FindName("selectedColumn", cell);
				var asc = dataTemplate.FindName("toggleAsc", cell);
				dataTemplate.FindName("toggleDesc", cell);

				if (columnName != null)
				{
					string label = tableSortItems[i].SelectedColumn.ColumnName;

					if (!label.Equals(String.Empty))
					{
						sortQuery = sortQuery + label + " ";

						// The direction is read from the asc radio button's state, not from the
						// row's SortState.
						if (((ToggleButton)asc).IsChecked.Value)
						{
							sortQuery = sortQuery + " ASC";
						}

						else
						{
							sortQuery = sortQuery + " DESC";
						}

						if (i < thisDataTableSort.listbox.Items.Count - 1 && tableSortItems[i + 1].SelectedColumn != null)
						{
							sortQuery = sortQuery + ",";
						}
					}
					(DataContext as DataGridViewModel).LastSortedColumnName = label;
				}
			}
			( DataContext as DataGridViewModel ).DataTableAccessView.Sort = sortQuery;
		}

		/// <summary>
		/// Eventhandler for click event on DataBoundRadioButton with Content="asc".
		/// Set SortState to asc.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ToggleButtonASC_Checked(object sender, RoutedEventArgs e)
		{
			tableSortItems[thisDataTableSort.listbox.SelectedIndex].SortState = SortToggleButtonState.Asc;
		}

		/// <summary>
		/// Eventhandler for click event on DataBoundRadioButton with Content="desc".
		/// Set SortState to desc.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ToggleButtonDESC_Checked(object sender, RoutedEventArgs e)
		{
			tableSortItems[thisDataTableSort.listbox.SelectedIndex].SortState = SortToggleButtonState.Desc;
		}

		/// <summary>
		/// Changes button visibility.
		/// </summary>
		private void ChangeButtonVisibilty()
		{
			// Hidden rather than Collapsed keeps each button's space, so the rows stay aligned.
			for (int i = 0; i < tableSortItems.Count; i++)
			{
				tableSortItems[i].VisibilityAddSortToggleButton = Visibility.Hidden;
			}

			if (tableSortItems.Count > 0)
			{
				tableSortItems[((DataGridViewModel)DataContext).TableSortItems.Count-1].VisibilityAddSortToggleButton = Visibility.Visible;
			}
		}

		/// <summary>
		/// Evenhandler for the preview mouse down event of the list box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		void ListBoxItem_OnPreviewMouseDown(object sender, RoutedEventArgs args)
		{
			// PreviewMouseDown tunnels to the item before its buttons see the mouse, so a click on
			// any control in a row first selects that row and gives the handlers above a valid
			// SelectedIndex.
			var item = sender as ListBoxItem;

			item.IsSelected = true;
		}
	}
}
