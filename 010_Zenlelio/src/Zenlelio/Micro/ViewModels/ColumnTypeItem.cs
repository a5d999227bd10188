/*
 * A DataColumn that the table dialog can bind to directly. It offers a fixed list of three data
 * types and keeps the column's DataType and DefaultValue in line with the chosen entry. Choosing
 * DataTypeItem casts the entry's value to ColumnDataType and passes it to SelectedDataType, which
 * sets the type and a matching default. PropertyChanged is raised only for DefaultValue.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows;

namespace Zenlelio.Micro.ViewModels
{
    public class ColumnTypeItem : DataColumn, INotifyPropertyChanged
    {
        #region Fields

        private MetadataListItemCollection dataTypeListItems = new MetadataListItemCollection();

        private MetadataListItem dataTypeItem = new MetadataListItem();

        private ColumnDataType columnDataType;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public ColumnTypeItem(string columnName) : base()
        {
            this.ColumnName = columnName;
            // Datatype;
            ColumnDataType[] items = new ColumnDataType[3] { ColumnDataType.String, ColumnDataType.Integer, ColumnDataType.Double };    
            // The display strings are given in the same order as the types, so index 0 is string,
            // 1 is integer and 2 is double. The new-table dialog relies on this order when it
            // selects entries by index.
            this.DataTypeListItems.AddItems(items, 
                new string[] { "@NewTableDocumentControl_StringType|string1", 
                    "@NewTableDocumentControl_IntegerType|integer1", 
                    "@NewTableDocumentControl_DoubleType|double1" });
            // Every new column therefore starts as a string column with an empty-string default.
            this.DataTypeItem = this.DataTypeListItems[0];
        }

        #endregion Constructors

        #region Properties
        public MetadataListItemCollection DataTypeListItems
        {
            get { return this.dataTypeListItems; }
        }

        public MetadataListItem DataTypeItem
        {
            get { return this.dataTypeItem; }

            set
            {
                this.dataTypeItem = value;
                // The entry's Value must hold a ColumnDataType, or the cast throws
                // InvalidCastException; a null entry throws NullReferenceException.
                this.SelectedDataType =
                    (ColumnDataType)value.Value;
            }
        }

        public ColumnDataType SelectedDataType
        {
            get { return this.columnDataType; }
            set
            {
                this.columnDataType = value;

                // A value other than these three is stored in the field but leaves DataType and
                // DefaultValue unchanged.
                switch (this.columnDataType)
                {
                    case ColumnDataType.String:
                        // The default is cleared before DataType changes, so the old default, such
                        // as 0.0 from a double column, is never checked against the new type. Each
                        // case then sets a default of the new type.
                        this.DefaultValue = null;
                        this.DataType = typeof(string);
                        this.DefaultValue = string.Empty;
                        this.OnPropertyChanged("DefaultValue");
                        break;

                    case ColumnDataType.Integer:
                        this.DefaultValue = null;
                        this.DataType = typeof(int);
                        this.DefaultValue = 0;
                        this.OnPropertyChanged("DefaultValue");
                        break;

                    case ColumnDataType.Double:
                        this.DefaultValue = null;
                        this.DataType = typeof(double);
                        this.DefaultValue = 0.0;
                        this.OnPropertyChanged("DefaultValue");
                        break;
                }
            }
        }
        #endregion Properties

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the DefaultValue notifications shown above go through this event; DataColumn's own
        /// property changes do not raise it.
        /// </summary>
        protected void OnPropertyChanged(String PropertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
            }
        }

        #endregion
    }
}
