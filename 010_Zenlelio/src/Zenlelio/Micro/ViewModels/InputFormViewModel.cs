/*
 * Builds a WPF element tree for an input form at run time and binds each input to a registered
 * data object. The form model comes from a definition file in the "Form Definition" folder under
 * common application data, or from an IXStorage passed in. A file is loaded on the first read of
 * FormControl if no form is set yet. getForm adds optional title and description rows, then
 * getChildrenFormItemControl walks the item tree recursively and hands each field reference to
 * getFieldControl, which picks an input control from the field's type and access flags. Data
 * targets must be registered with AddDataTarget before the form is built, because bindings and
 * default values look them up by key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.GUI;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.ViewModels
{
    using LineMode = Zenlelio.Micro.CoreControls.LineModes;
	/// <summary>
	/// The binding paths built below start with DataTargets or InputForm and set no Source, so they
	/// resolve against the DataContext and expect this view model to be it.
	/// </summary>
	public class InputFormViewModel:BindableObject
	{
		#region members

		public const string Extension = ".config";
		
		// the underlying model of this view model
		private InputForm inputForm = null;
		/// <summary>
		/// Set only when the form comes from a file, and SaveNewValuesInFile does nothing while it
		/// is null, so a form set from storage is saved with SaveNewValuesInStorage.
		/// </summary>
		private FormDefinitionDocument document = null;		
		/// <summary>
		/// Language picked from the context menu; while null, labels are looked up with the
		/// localizer's current culture.
		/// </summary>
		private CultureInfo culture = null;
		/// <summary>
		/// Cache filled on first use by the Languages property.
		/// </summary>
		private List<CultureInfo> languages = null;

		/// <summary>
		/// Label column share in effect while the tree is built; a group with its own value
		/// overrides it for its children, and getFieldControl reads it.
		/// </summary>
		private double? labelWidthPercent = null;
		
		// what targets can this viewmodel accept? registered through AddDataTarget method by the controller
		private Dictionary<string, object> dataTargets = new Dictionary<string, object>();

		/// <summary>
		/// Editable combo boxes created by getFieldValueControl, scanned by RefreshValues before
		/// saving.
		/// </summary>
		private List<object> saveNewListValues = new List<object>();

		/// <summary>
		/// File name only; initalizeFromFile combines it with the "Form Definition" folder under
		/// common application data.
		/// </summary>
		private string formDefinitionFileName = "DefaultFormDefinition.config";

		#endregion

		#region construction
		public InputFormViewModel()
			: base()
		{
		}

		#endregion

		#region public properties
		public Dictionary<string, object> DataTargets
		{
			get { return this.dataTargets; }
		}
		public InputForm InputForm
		{
			get { return this.inputForm; }
		}
		/// <summary>
		/// Builds a new element tree on every read; OnLanguageChanged raises PropertyChanged for
		/// this property so a bound view reads it again and gets labels in the new culture.
		/// </summary>
		public FrameworkElement FormControl
		{
			get { return this.getForm(); }
		}
		#endregion

		#region public methods

		/// <summary>
		/// Removing first makes this replace an existing entry with the same key instead of
		/// throwing on the duplicate.
		/// </summary>
		public void AddDataTarget(string key, object obj)
		{
			dataTargets.Remove(key);
			dataTargets.Add(key, obj);
		}

		/// <summary>
		/// Unregisters the previous form's user localized strings before the new form is created
		/// and loaded from the storage.
		/// </summary>
		public void SetFormDefinitionWithStorgage(IXStorage inputFormStorage)
		{
			if (this.inputForm != null)
			{
				this.inputForm.UnregisterUserLocalizedStrings();
			}
			this.document = null;
			this.saveNewListValues.Clear();
			this.inputForm = new InputForm();
			this.inputForm.LoadFromXml(inputFormStorage);
		}

		/// <summary>
		/// Loads at once; any load failure surfaces as FileNotFoundException from
		/// initalizeFromFile.
		/// </summary>
		public void SetFormDefinitionWithFile(string fileName)
		{
			this.formDefinitionFileName = fileName;
			this.initalizeFromFile();
		}

		/// <summary>
		/// RefreshValues runs first so text typed into editable combo boxes reaches the field
		/// definitions before the form is written under a new "FormDefinition" root element.
		/// </summary>
		public IXStorage SaveNewValuesInStorage()
		{
			this.RefreshValues();
			IXStorage form = new XStorage("FormDefinition");
			this.inputForm.SaveToXml(form);
			return form;
		}

		/// <summary>
		/// Saves through the document the form was opened from, so the list values added by
		/// RefreshValues are written back to that file.
		/// </summary>
		public void SaveNewValuesInFile()
		{
			this.RefreshValues();
			if (this.document != null)
			{
				this.document.Save();
			}
		}

		/// <summary>
		/// The outer grid built by getForm binds its IsEnabled to this property, but the language
		/// menu is only attached when the form is enabled at build time.
		/// </summary>
		public void SetInputFormEnabled(bool enabled)
		{
			if (this.inputForm != null)
			{
				this.inputForm.IsEnabled = enabled;
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Only fields whose access includes Add take new values, and a text already in the list is
		/// not added again; e.g. typing "North" twice into the same box adds it once. The field is
		/// found by the name stored in the combo box Tag.
		/// </summary>
		private void RefreshValues()
		{
			foreach (Object obj in this.saveNewListValues)
			{
				EditableComboBox comboBox = obj as EditableComboBox;
				if (comboBox != null)
				{
					InputFormField field = this.inputForm.Fields[comboBox.Tag.ToString()];
					if (field != null && ((field.Access & FieldAccess.Add) != 0))
					{
                        if (!String.IsNullOrEmpty(comboBox.Text) && !field.ListValues.Contains(comboBox.Text))
						{
							field.ListValues.Add(comboBox.Text);
						}
					}
				}
			}
		}

		/// <summary>
		/// document and inputForm are only assigned after Open succeeds, so a failed load keeps the
		/// previous state; any exception from Open is rethrown as FileNotFoundException carrying
		/// the full path.
		/// </summary>
		private void initalizeFromFile()
		{
			FormDefinitionDocument document = new FormDefinitionDocument();
            string filePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.WorkgroupData), "Form Definition", this.formDefinitionFileName);
			try
			{   
                document.Open(filePath);
                this.document = document;
                this.inputForm = document.InputForm;
                this.saveNewListValues.Clear();
			}
			catch (Exception ex)
			{
				throw new System.IO.FileNotFoundException("Cound not found resource file.", filePath, ex);
			}
		}

		/// <summary>
		/// Rows are added in order: optional title, optional description, then the item tree.
		/// rowIndex starts at -1 so the first row gets index 0; e.g. with a title and no
		/// description the title sits in row 0 and the tree in row 1.
		/// </summary>
		private FrameworkElement getForm()
		{
			if (this.inputForm == null)
			{
				this.initalizeFromFile();
			}
			// Resets the label width to the form-wide value before the recursive build, which
			// groups may override.
			this.labelWidthPercent = this.inputForm.LabelWidthPercent;
			this.saveNewListValues.Clear();

			Binding isEnabledBinding = new Binding("IsEnabled");
			isEnabledBinding.Source = this.inputForm;

			Grid grid = new Grid();
			grid.SetBinding(Grid.IsEnabledProperty, isEnabledBinding);

			if (this.inputForm.IsEnabled)
			{
				grid.ContextMenu = new ContextMenu();
                grid.ContextMenu.Items.Add(this.CreateLanguageMenuItem());
			}
			// Unloading the grid unregisters the form's user localized strings.
			grid.Unloaded += this.OnInputFormUnloaded;

			int rowIndex = -1;
			if (!String.IsNullOrEmpty(this.inputForm.Title))
			{
				grid.RowDefinitions.Add(new RowDefinition());
				rowIndex++;
				TextBlock textBlockTitle = new TextBlock();
				textBlockTitle.Text = this.inputForm.Title;
				textBlockTitle.Margin = new Thickness(0, 2, 10, 2);
				textBlockTitle.Padding = new Thickness(0, 1, 10, 1);
				textBlockTitle.SetValue(Grid.RowProperty, rowIndex);
				grid.Children.Add(textBlockTitle);
			}
            if (!String.IsNullOrEmpty(this.inputForm.Description))
			{
                grid.RowDefinitions.Add(new RowDefinition());
				rowIndex++;
                Label labelDescription = new Label();
                labelDescription.Content = this.inputForm.Description;
                labelDescription.Margin = new Thickness(0, 2, 10, 2);
                labelDescription.Padding = new Thickness(0, 1, 10, 1);
                labelDescription.SetValue(Grid.RowProperty, rowIndex);
                grid.Children.Add(labelDescription);
			}

			grid.RowDefinitions.Add(new RowDefinition());
			rowIndex++;
			Grid tree = this.getChildrenFormItemControl(this.inputForm.Tree);
            tree.SetValue(Grid.RowProperty, rowIndex);
			grid.Children.Add(tree);

			return grid;
		}

		/// <summary>
		/// Built once and cached; the invariant culture is left out and the rest are sorted with
		/// CultureInfoNativeNameComparer.
		/// </summary>
		private List<CultureInfo> Languages
		{
			get
			{
				if (languages == null)
				{
					languages = new List<CultureInfo>();
					foreach (CultureInfo ci in Localizer.Instance.AvailableCultures)
					{
						// ignore invariant
						if (!ci.Equals(CultureInfo.InvariantCulture))
						{
							languages.Add(ci);
						}
					}
                    languages.Sort(new CultureInfoNativeNameComparer());
				}
				return languages;
			}
		}

		/// <summary>
		/// Checks the entry matching the chosen culture, or the localizer's current UI culture
		/// while none is chosen, using the same comparer that sorts the list.
		/// </summary>
		private MenuItem CreateLanguageMenuItem()
		{
			MenuItem result = new MenuItem();
			result.Header = "Change language for the from";
			foreach (CultureInfo ci in this.Languages)
			{
				MenuItem languageMenuItem = new MenuItem();
				languageMenuItem.Header = ci.DisplayName;
				languageMenuItem.Tag = ci;
				languageMenuItem.IsCheckable = true;
				CultureInfoNativeNameComparer comp = new CultureInfoNativeNameComparer();
				if (culture == null)
				{
					if (comp.Compare(ci, Localizer.CurrentUICulture) == 0)
					{
						languageMenuItem.IsChecked = true;
					}
				}
				else if (comp.Compare(ci, culture) == 0)
				{
					languageMenuItem.IsChecked = true;
				}
				// Only Checked is handled, so clicking the already checked entry to uncheck it
				// leaves the culture unchanged.
				languageMenuItem.Checked += this.OnLanguageChanged;
				result.Items.Add(languageMenuItem);
			}
			return result;
		}

		/// <summary>
		/// Makes the checkable items act like radio buttons by unchecking every sibling, stores the
		/// culture from the Tag and raises FormControl changed so the form is rebuilt in that
		/// culture.
		/// </summary>
		private void OnLanguageChanged(object sender, RoutedEventArgs e)
		{
			foreach (object item in ((MenuItem)((MenuItem)sender).Parent).Items)
			{
				if (item != sender)
				{
					((MenuItem)item).IsChecked = false;
				}
			}
			culture = ((MenuItem)sender).Tag as CultureInfo;
			this.RaisePropertyChanged("FormControl");
		}

		private void OnInputFormUnloaded(object sender, RoutedEventArgs e)
		{
			this.inputForm.UnregisterUserLocalizedStrings();
		}

		/// <summary>
		/// Lays items out in rows of a new grid. Consecutive InputFormColumn items share one row
		/// and each adds a star-sized column weighted by its WidthPercent; e.g. columns of 30 and
		/// 70 split the row 3:7. Every other item adds its own row. Groups and columns recurse into
		/// their children.
		/// </summary>
		private Grid getChildrenFormItemControl(List<IInputFormItem> children)
		{
			Grid grid = new Grid();
			int rowIndex = -1;
			// Each run of columns gets a grid of its own, so its column definitions don't add to
			// those of an earlier run. It is null outside a run.
			Grid columnsGrid = null;
			foreach (IInputFormItem item in children)
			{
				if (item is InputFormColumn)
				{
					InputFormColumn column = item as InputFormColumn;
					Grid grid2 = this.getChildrenFormItemControl(column.Children);
					if (columnsGrid == null)
					{
						grid.RowDefinitions.Add(new RowDefinition());
						rowIndex++;
						columnsGrid = new Grid();
						columnsGrid.SetValue(Grid.RowProperty, rowIndex);
						grid.Children.Add(columnsGrid);
					}
					ColumnDefinition columnDefinition = new ColumnDefinition();
					columnDefinition.Width = new GridLength(column.WidthPercent, GridUnitType.Star);
					columnsGrid.ColumnDefinitions.Add(columnDefinition);
					grid2.SetValue(Grid.ColumnProperty, columnsGrid.ColumnDefinitions.Count - 1);
					columnsGrid.Children.Add(grid2);
				}
				else
				{
					grid.RowDefinitions.Add(new RowDefinition());
					rowIndex++;
					columnsGrid = null;

					if (item is InputFormFieldReference)
					{
						Grid grid2 = this.getFieldControl(item as InputFormFieldReference);

						grid2.SetValue(Grid.RowProperty, rowIndex);
						grid.Children.Add(grid2);
					}
					else if (item is InputFormSeparator)
					{
						SeparatorLine separator = new SeparatorLine();
						separator.LineMode = LineMode.Solid;
						separator.Margin = new Thickness( 0, 6, 0, 6);
						separator.SetValue(Grid.RowProperty, rowIndex);
						grid.Children.Add(separator);
					}
					else if (item is InputFormGroup)
					{
						InputFormGroup group = item as InputFormGroup;
						double? outerLabelWidthPercent = this.labelWidthPercent;

                        // A group's own label width applies to the fields built inside it and is
                        // restored after its children are built.
                        if (group.LabelWidthPercent != null)
                        {
                            this.labelWidthPercent = group.LabelWidthPercent;
                        }

						// GetString receives the localize ID and the definition's label text, and
						// also the chosen culture when one is set.
						string label = String.Empty;
						if (this.culture == null)
						{
							label = Localizer.Instance.GetString(group.LabelLocalizeID, group.Label);
						}
						else
						{
							label = Localizer.Instance.GetString(group.LabelLocalizeID, this.culture, group.Label);
						}

						// Expander groups start expanded and hold their children directly; plain
						// groups put the label in one row and the children in the next, so they
						// take two rows.
						if (group.HasExpander)
						{
							Expander expander = new Expander();
							expander.Header = label;
							expander.IsExpanded = true;
							expander.Padding = new Thickness(10, 5, 0, 2);
							Grid grid2 = this.getChildrenFormItemControl(group.Children);
							expander.Content = grid2;
							expander.SetValue(Grid.RowProperty, rowIndex);
							grid.Children.Add(expander);
						}
						else
						{
                            TextBlock textBlockLabel = new TextBlock();
							textBlockLabel.Margin = new Thickness(0, 2, 10, 2);
							textBlockLabel.Padding = new Thickness(0, 1, 10, 1);
							textBlockLabel.Text = label;
							textBlockLabel.SetValue(Grid.RowProperty, rowIndex);
							grid.Children.Add(textBlockLabel);

							Grid grid2 = this.getChildrenFormItemControl(group.Children);
							grid.RowDefinitions.Add(new RowDefinition());
							rowIndex++;
							grid2.SetValue(Grid.RowProperty, rowIndex);
							grid.Children.Add(grid2);
						}

						// Restores the enclosing width after the group's children are built, so
						// the group's setting does not carry over to following siblings.
						if (group.LabelWidthPercent != null)
						{
							this.labelWidthPercent = outerLabelWidthPercent;
						}
					}					
				}
			}
			return grid;
		}

		/// <summary>
		/// Looks the referenced field up by name; if no field has that name, an empty grid is
		/// returned and the row stays blank. Otherwise the label goes in the left column and
		/// getFieldValueControl adds the input on the right.
		/// </summary>
		private Grid getFieldControl(InputFormFieldReference fieldReference)
		{
			Grid grid = new Grid();
			InputFormField field = null;
			this.inputForm.Fields.TryGetValue(fieldReference.ReferenceName, out field);
			if (field != null)
			{
				ColumnDefinition col1 = new ColumnDefinition();
				ColumnDefinition col2 = new ColumnDefinition();

				// Only a label width strictly between 0 and 100 gives fixed proportions, e.g. 30
				// makes the columns 30* and 70*; otherwise the label column sizes to its content
				// and the input takes the rest.
				if (this.labelWidthPercent != null && 0 < this.labelWidthPercent  && this.labelWidthPercent < 100)
				{
					col1.Width = new GridLength(this.labelWidthPercent.Value, GridUnitType.Star);
					col2.Width = new GridLength(100 - this.labelWidthPercent.Value, GridUnitType.Star);
				}
				else
				{
					col1.Width = new GridLength(1, GridUnitType.Auto);
					col2.Width = new GridLength(1, GridUnitType.Star);
				}

				grid.ColumnDefinitions.Add(col1);
				grid.ColumnDefinitions.Add(col2);

				Label label = new Label();
                if (culture == null)
                {
                    label.Content = Localizer.Instance.GetString(fieldReference.LabelLocalizeID, fieldReference.Label);
                }
                else
                {
                    label.Content = Localizer.Instance.GetString(fieldReference.LabelLocalizeID, culture, fieldReference.Label);
                }
				label.Margin = new Thickness(0, 2, 10, 2);
				label.Padding = new Thickness(0, 1, 10, 1);
				grid.Children.Add(label);

				// The default value is written straight into the data target when the control is
				// built, so every rebuild, such as after a language change, writes it again.
				// DataTargets must already hold the field's DataTarget key, or the dictionary
				// lookup throws KeyNotFoundException.
				if (field.DefaultValue != null)
				{
					string path = field.DataTargetPath;
					object target = this.DataTargets[field.DataTarget];
					Data.DataSourceAccessor.SetData(target, path, field.DefaultValue);
				}

				return this.getFieldValueControl(field, grid);
			}
			return grid;
		}

		/// <summary>
		/// Chooses the control in this order: a writable DateTime gets a DatePicker, a writable
		/// field with list values or any field with Add access an EditableComboBox, a Select field
		/// a ComboBox, a writable field a TextBox, anything else a disabled TextField. The binding
		/// path for target "Order" and path "Customer.Name" is "DataTargets[Order].Customer.Name".
		/// </summary>
		private Grid getFieldValueControl(InputFormField field, Grid grid)
		{
			Binding FieldBinding = new Binding("DataTargets[" + field.DataTarget + "]." + field.DataTargetPath);

			if (field.Type == "DateTime" && (field.Access & FieldAccess.Write) != 0)
			{
				DatePicker datePicker = new DatePicker();
				datePicker.Margin = new Thickness(0, 2, 6, 2);
				datePicker.Padding = new Thickness(4, 1, 6, 1);
				datePicker.SetBinding(DatePicker.SelectedDateProperty, FieldBinding);
				datePicker.IsEnabled = ((field.Access & FieldAccess.Write) != 0);
				datePicker.IsTodayHighlighted = true;
				if (field.DefaultValue == null)
				{
					datePicker.SelectedDate = DateTime.Now;
				}
				else
				{
					datePicker.SelectedDate = field.DefaultValue as DateTime?;
				}
				datePicker.SetValue(Grid.ColumnProperty, 1);
				grid.Children.Add(datePicker);
				return grid;
			}
            else if ((field.Access & FieldAccess.Write) != 0 && field.ListValues != null || ((field.Access & FieldAccess.Add) != 0))
            {
				EditableComboBox comboBox = new EditableComboBox();
				comboBox.Margin = new Thickness(0, 2, 6, 2);
				comboBox.Padding = new Thickness(4, 1, 6, 1);
                // The items come from the field's own ListValues through InputForm, the same list
                // RefreshValues adds to.
                Binding ListBinding = new Binding("InputForm.Fields[" + field.Name + "].ListValues");
				comboBox.SetBinding(ComboBox.ItemsSourceProperty, ListBinding);
				comboBox.SetBinding(Selector.SelectedValueProperty, FieldBinding);
				comboBox.IsEnabled = true;
				comboBox.SetValue(Grid.ColumnProperty, 1);
				// Tag carries the field name so RefreshValues can find the field again.
				comboBox.Tag = field.Name;
				this.saveNewListValues.Add(comboBox);
				grid.Children.Add(comboBox);
				return grid;
			}
			else if ((field.Access & FieldAccess.Select) != 0)
			{
				ComboBox comboBox = new ComboBox();
				comboBox.Margin = new Thickness(0, 2, 6, 2);
				comboBox.Padding = new Thickness(4, 1, 6, 1);
                Binding ListBinding = new Binding("InputForm.Fields[" + field.Name + "].ListValues");
				comboBox.SetBinding(ComboBox.ItemsSourceProperty, ListBinding);
				comboBox.SetBinding(Selector.SelectedValueProperty, FieldBinding);
				comboBox.IsEnabled = true;
				comboBox.SetValue(Grid.ColumnProperty, 1);
				grid.Children.Add(comboBox);
				return grid;
			}
			else if ((field.Access & FieldAccess.Write) != 0)
			{
				TextBox textBox = new TextBox();
				textBox.Margin = new Thickness(0, 2, 6, 2);
				textBox.Padding = new Thickness(4, 1, 6, 1);
				textBox.TextAlignment = field.Align;
				textBox.SetBinding(TextBox.TextProperty, FieldBinding);
				textBox.IsEnabled = true;
				textBox.SetValue(Grid.ColumnProperty, 1);
				grid.Children.Add(textBox);
				return grid;
			}
			else
			{
				TextField textField = new TextField();
				textField.Margin = new Thickness(0, 2, 6, 2);
				textField.Padding = new Thickness(4, 1, 6, 1);
				textField.TextAlignment = field.Align;
				textField.SetBinding(ContentControl.ContentProperty, FieldBinding);
				textField.IsEnabled = false;
				textField.SetValue(Grid.ColumnProperty, 1);
				grid.Children.Add(textField);
				return grid;
			}
			
		}

		#endregion
	}
}
