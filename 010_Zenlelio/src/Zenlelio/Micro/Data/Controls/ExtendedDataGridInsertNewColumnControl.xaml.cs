/*
 * Offers three column data types, each a DataType value paired with localized display text. On
 * Insert it hands the typed name, the chosen type, the default text and the picked colour as a
 * SolidColorBrush to the ExtendedDataGridControl that is the DataContext. Close shuts the parent
 * window only when that parent is a DataTableChangePropertyWindow.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Windows;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// ExtendedDataGridInsertNewColumnControl - UserControl for inserting a new columns in an ExtendedDataGrid.
    /// </summary>
    public partial class ExtendedDataGridInsertNewColumnControl : CoreControls.ExtendedUserControl
    {
        /// <summary>
        /// DataTypes - type of the DependencyProperty
        /// </summary>
        public static readonly DependencyProperty DataTypesProperty = DependencyProperty.Register("DataTypes", typeof(MetadataListItemCollection), typeof(ExtendedDataGridInsertNewColumnControl), new UIPropertyMetadata(null, null));

        /// <summary>
        /// DataTypes - Contains the DataTypes that can be selected for a dataColumn (String, Integer, Double).
        /// </summary>
        public MetadataListItemCollection DataTypes
        {
            get { return (MetadataListItemCollection)GetValue(DataTypesProperty); }
            set { SetValue(DataTypesProperty, value); }
        }

        // Constructor
        public ExtendedDataGridInsertNewColumnControl()
        {
            // DataTypes is assigned after the XAML has loaded; the combobox binds to it by element
            // name, so the dependency property's change notification delivers the new collection.
            InitializeComponent();

            // Create list of DataTypes
            DataTypes = new MetadataListItemCollection();
            // Each entry's Value is the enum that InsertNewColumn casts back; the second argument
            // is only the shown, localized text.
            DataTypes.Add(new MetadataListItem(Views.DataType.String, Localizer.Instance.GetString("DataTableInsertNewColumnControl_String", "String")));
            DataTypes.Add(new MetadataListItem(Views.DataType.Integer, Localizer.Instance.GetString("DataTableInsertNewColumnControl_Integer", "Integer")));
            DataTypes.Add(new MetadataListItem(Views.DataType.Double, Localizer.Instance.GetString("DataTableInsertNewColumnControl_Double", "Double")));
        }

        /// <summary>
        /// Button eventhandler for inserting a new column.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Not used.</param>
        private void InsertNewColumn(object sender, RoutedEventArgs e)
        {
            Views.DataType dataType = Views.DataType.String;
            // Get the selected Datatype from the combobox. If nothing selected use String.
            if (dataTypes.SelectedItem != null)
            {
                // The cast holds because the list contains only the three DataType items added in
                // the constructor; e.g. picking the second entry yields DataType.Integer.
                dataType = (Views.DataType)(((MetadataListItem)dataTypes.SelectedItem).Value);
            }

            // Insert the new Column into the DataGrid
            (this.DataContext as ExtendedDataGridControl).InsertNewColumn(newName.Text, dataType, defaultValue.Text, new System.Windows.Media.SolidColorBrush(colorChooser.Color));
        }

        /// <summary>
        /// Button eventhandler for closing the InsertNewColumnControl.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event-Parameter</param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // The exact runtime type is compared, so a parent of any other type, including a
            // derived one, leaves the button without effect.
            if (this.Parent.GetType() == typeof(DataTableChangePropertyWindow))
                (this.Parent as DataTableChangePropertyWindow).Close();
        }
    }
}
