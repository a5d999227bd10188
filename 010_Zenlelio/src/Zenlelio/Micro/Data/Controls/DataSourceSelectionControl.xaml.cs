/*
 * Presents a list of data source definitions through a private DataSourceSelectionViewModel that
 * the control creates itself and sets as the grid's data context. The list, id label, group combo
 * box and search box are bound to that view model in code rather than in markup. When the view
 * model reports a new selection, the handler copies the chosen entry's Model into the public
 * SelectedItem dependency property, which is what hosts bind to. Selection flows one way only:
 * setting SelectedItem from outside does not change the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Data.ViewModels;

namespace Zenlelio.Micro.Data.Controls
{
	/// <summary>
	/// Interaction logic for DataSourceSelectionControl.xaml
	/// </summary>
	public partial class DataSourceSelectionControl : UserControl
	{
		/// <summary>
		/// DependencyProperty as the backing store for SelectedItem.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty SelectedItemProperty =   
			DependencyProperty.Register("SelectedItem", typeof(DataSourceDefinition), 
			typeof(DataSourceSelectionControl), 
			new UIPropertyMetadata(null));

		/// <summary>
		/// DependencyProperty as the backing store for CanSearch.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty CanSearchProperty =   
			DependencyProperty.Register("CanSearch", typeof(bool), 
			typeof(DataSourceSelectionControl), 
			new UIPropertyMetadata(true));

		/// <summary>
		///  internal property <see cref="DataSourceSelectionViewModel"/> to handle ui interactions.
		/// </summary>
		private DataSourceSelectionViewModel internalDataContext;

		/// <summary>
		/// Constructs <see cref="DataSourceSelectionControl"/>
		/// </summary>
		public DataSourceSelectionControl()
		{
			InitializeComponent();

			this.internalDataContext = new DataSourceSelectionViewModel();
			// The handler is attached right after the view model is created, so every later
			// selection change reaches the public SelectedItem property.
			this.internalDataContext.PropertyChanged += InternalDataContext_PropertyChanged;

			// Only the grid gets the view model, which leaves the control's own DataContext free
			// for the host. UpdateDataContext repeats this assignment.
			this.mainGrid.DataContext = this.internalDataContext;
			this.searchTextBox.Focus();

			// This check runs once, while the control is being constructed, so the warning appears
			// before the control is shown.
			if (DataSourcePool.FileNotFound)
			{
				ExtendedMessageBox.Show(DataSourcePool.FileNotFoundMessage);
			}
		}

		/// <summary>
		/// Gets or sets the currently selected data source definition.
		/// </summary>
		public DataSourceDefinition SelectedItem
		{
			get
			{
				return (DataSourceDefinition)GetValue(SelectedItemProperty);
			}

			set
			{
				SetValue(SelectedItemProperty, value);
			}
		}

		/// <summary>
		/// Gets or sets whether the search operation is available.
		/// </summary>
		public bool CanSearch
		{
			get
			{
				return (bool)GetValue(CanSearchProperty);
			}

			set
			{
				SetValue(CanSearchProperty, value);
			}
		}

		/// <summary>
		/// Invoked, when a <see cref="DataSourceSelectionViewModel"/> property was updated.
		/// When the currently selected item was changed, the referencing dependency property <see cref="SelectedItemProperty"/> is updated.
		/// </summary>
		/// <param name="sender"><see cref="DataSourceSelectionViewModel"/></param>
		/// <param name="e">Event arguments</param>
		private void InternalDataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			var ds = sender as DataSourceSelectionViewModel;
			if (ds != null && e.PropertyName == "SelectedItem")
			{
				// When the list selection is cleared to null, SelectedItem keeps its last value.
				// The host never sees it reset to null from here.
				if (ds.SelectedItem != null)
				{
					// The host receives the underlying definition (Model), not the view model's
					// wrapper item.
					this.SelectedItem = ds.SelectedItem.Model;
				}
			}
		}

		/// <summary>
		/// Invoked when the data context of the control was changed.
		/// Calls <see cref="UpdateDataContext"/>
		/// </summary>
		/// <param name="sender">Data Context</param>
		/// <param name="e">Event arguments</param>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Any context other than the internal view model, including null or one inherited from
			// a parent, causes a rebind. UpdateDataContext is called only from here, so the
			// controls stay unbound until the control's DataContext changes at least once.
			if (this.DataContext != this.internalDataContext)
			{
				UpdateDataContext();
			}
		}

		/// <summary>
		/// Sets binding for <see cref="DataSourceSelectionViewModel"/> and controls.
		/// </summary>
		private void UpdateDataContext()
		{
			// update the data context of the internal data context
			this.mainGrid.DataContext = this.internalDataContext;

			// update the items source of the list view
			this.listView.ItemsSource = this.internalDataContext.Items;

			// set up a binding between the list view and the selected item property
			Binding b = new Binding();
			// Setting Source explicitly makes the binding target the view model, whatever
			// DataContext the element inherits.
			b.Source = this.internalDataContext;
			b.Path = new PropertyPath("SelectedItem");
			this.listView.SetBinding(Selector.SelectedItemProperty, b);

			// set up a binding between the label and the id of the selected item
			b = new Binding();
			b.Source = this.internalDataContext;
			// The path walks SelectedItem.Model.Id. While nothing is selected it cannot resolve,
			// so the label shows no content.
			b.Path = new PropertyPath("SelectedItem.Model.Id");
			this.selectedItemLabel.SetBinding(ContentControl.ContentProperty, b);

			// set up a binding between the groups combo box and the group items
			b = new Binding();
			b.Source = this.internalDataContext;
			b.Path = new PropertyPath("GroupItems");
			this.groupsComboBox.SetBinding(ItemsControl.ItemsSourceProperty, b);

			// set up a binding between the groups combo box and the selected group property
			b = new Binding();
			b.Source = this.internalDataContext;
			b.Path = new PropertyPath("SelectedGroup");
			// This is two-way by the SelectedItem default, so picking a group writes SelectedGroup
			// back to the view model.
			this.groupsComboBox.SetBinding(Selector.SelectedItemProperty, b);

			// set up a binding between the text box and its text property using the update source trigger
			b = new Binding();
			b.Source = this.internalDataContext;
			b.Path = new PropertyPath("DataSourceSearchText");
			// With the PropertyChanged trigger, each keystroke updates DataSourceSearchText
			// instead of waiting for focus to leave. For example, typing "ab" sends "a" and then
			// "ab".
			b.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			this.searchTextBox.SetBinding(TextBox.TextProperty, b);
		}
	}
}
