/*
 * Wraps one DataColumn for display: the name, caption and data type are read from and written to
 * the column itself, while width, colour, units, rounding, separators, filter operator and value
 * limits are held in the view and mostly announced through PropertyChanged. At construction, text
 * alignment is chosen from the column's data type and the number of decimal places is read from
 * Options. CopyColumnViewFrom copies every writable public property from another view by
 * reflection, except the column itself, its colour and its letter, and it ignores any setter that
 * throws.
 */
namespace Zenlelio.Micro.Data.Views
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Provides a view of a DataColumn which is suitable for use in a WPF binding.
    /// </summary>
    public class DataTableColumnView : INotifyPropertyChanged
    {
        #region private fields
        private string columnName;
		private HorizontalAlignment justification;
		private string columnUnit;
		private Visibility visible;
		private DataColumn column;
		private string operatorCell;
        /// <summary>
        /// Default width until a caller sets ColumnWidth.
        /// </summary>
        private double columnWidth=100;
        private double valueMin;
        private double valueMax;
		/// <summary>
		/// Used only until the constructor reads the TableDecimalPlaces option, whose own default
		/// is also 3.
		/// </summary>
		private int round = 3;
        /// <summary>
        /// MinValues and MaxValues return these same list instances, so callers fill them in place.
        /// They have no setters, so CopyColumnViewFrom leaves them alone.
        /// </summary>
        System.Collections.Generic.List<double> minValues = new System.Collections.Generic.List<double>();
        System.Collections.Generic.List<double> maxValues = new System.Collections.Generic.List<double>();
        /// <summary>
        /// Starts as the word "All" rather than a symbol; IndexOperatorCellNew reads it as 4
        /// through its fallback branch.
        /// </summary>
        private string operatorCellNew = "All";
        private SolidColorBrush columnColor = new SolidColorBrush(Colors.Transparent);
        private bool isCalculated;
        private string columnLetter = string.Empty;
        private string decimalSeparator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberDecimalSeparator;
        private string thousandsSeparator = System.Globalization.CultureInfo.InvariantCulture.NumberFormat.NumberGroupSeparator;
        /// <summary>
        /// Set to -1 whenever the column is hidden.
        /// </summary>
        private int select = -1;
        private string columnExpression = string.Empty;
        #endregion

        /// <summary>
        /// The column is stored before DataType is read, because DataType reads from the column.
        /// Text columns align left, int columns center, and all other types, double included, align
        /// right.
        /// </summary>
        public DataTableColumnView(DataColumn column)
        {
            this.columnName = column.ColumnName;
			this.column = column;
			if (this.DataType.Equals(typeof(String)))
			{
				this.justification = System.Windows.HorizontalAlignment.Left;
			}
			else if (this.DataType.Equals(typeof(int)))
			{
				this.justification = System.Windows.HorizontalAlignment.Center;
			}
			else
			{
				this.justification = System.Windows.HorizontalAlignment.Right;
			}
            this.round = Options.Instance.GetValue("TableDecimalPlaces", 3);
        }

        #region INotifyPropertyChanged helpers

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region public properties
        /// <summary>
        /// Reads and writes the DataColumn's own name, so a rename changes the table; no change
        /// event is raised.
        /// </summary>
        public string ColumnName
        {
            get { return this.column.ColumnName; }
            set { this.column.ColumnName = value; }
        }


        /// <summary>
        /// The caption lives on the DataColumn; the change event fires after the final assignment.
        /// </summary>
        public string ColumnCaption
        {
            get
            {
                return this.column.Caption;
            }
            set
            {
                this.column.Caption = value + 1;
                this.column.Caption = value;
                OnPropertyChanged("ColumnCaption");
            }
        }

        /// <summary>
        /// Plain storage with no change event, unlike most of the other display settings.
        /// </summary>
        public string ColumnUnit
        {
            get { return columnUnit; }
            set { this.columnUnit = value; }
        }

        public SolidColorBrush ColumnColor
        {
            get { return columnColor; }
            set
            {
                columnColor = value;
                OnPropertyChanged("ColumnColor");
            }
        }

        public string ColumnLetter
        {
            get { return columnLetter; }
            set
            {
                columnLetter = value;
                OnPropertyChanged("ColumnLetter");
            }
        }

        public HorizontalAlignment Justification
		{
            get { return this.justification; }
            set
            {
                this.justification = value;
                OnPropertyChanged("Justification");
            }
		}

        /// <summary>
        /// Notifies only on a real change. Hidden resets Select to -1; Collapsed does not.
        /// </summary>
        public Visibility Visible
		{
			get { return this.visible; }
            set
            {
                if (this.visible != value)
                {
                    this.visible = value;
                    if (value == Visibility.Hidden)
                    {
                        this.select = -1;
                    }
                    OnPropertyChanged("Visible");
                }
            }
		}

        public Type DataType
        {
            get { return this.column.DataType; }
            set { this.column.DataType = value; }
        }

        /// <summary>
        /// Types other than int, double and string read as 0, the same as int. Setting an index
        /// other than 0 to 2 changes nothing but still raises both events. The type is written to
        /// the DataColumn, which refuses the change once it holds data, and that exception reaches
        /// the caller.
        /// </summary>
        public int IndexDataType
        {
			get
			{
                if (this.DataType.Equals(typeof(int)))
                {
                    return 0;
                }
                else if (this.DataType.Equals(typeof(double)))
                {
                    return 1;
                }
                else if (this.DataType.Equals(typeof(string)))
                {
                    return 2;
                }
                else
                {
                    return 0;
                }
			}
            set
            {
                if (value == 0)
                {
                    this.DataType = typeof(int);
                }
                else if (value == 1)
                {
                    this.DataType = typeof(double);
                }
                else if (value == 2)
                {
                    this.DataType = typeof(string);
                }
                OnPropertyChanged("DataType");
                OnPropertyChanged("IndexDataType");
            }
		}

		public int Round
		{
			get { return this.round; }
            set
            {
                this.round = value;
                OnPropertyChanged("Round");
            }
		}

        public string DecimalSeparator
        {
            get { return decimalSeparator; }
            set
            {
                decimalSeparator = value;
                OnPropertyChanged("DecimalSeparator");
            }
        }

        public string ThousandsSeparator
        {
            get { return thousandsSeparator; }
            set
            {
                thousandsSeparator = value;
                OnPropertyChanged("ThousandsSeparator");
            }
        }

        public DataColumn Column
        {
            get { return this.column; }
        }

		public double ValueMin
		{
			get { return this.valueMin; }
            set {
                this.valueMin = value;
                OnPropertyChanged("ValueMin");
            }
		}

		public double ValueMax
		{
			get { return this.valueMax; }
            set {
                this.valueMax = value;
                OnPropertyChanged("ValueMax");
            }
		}

        public System.Collections.Generic.List<double> MinValues
        {
            get { return minValues; }
        }

        public System.Collections.Generic.List<double> MaxValues
        {
            get { return maxValues; }
        }

        public string OperatorCell
        {
            get { return operatorCell; }
            set
            {
                this.operatorCell = value;
                OnPropertyChanged("OperatorCell");
            }
        }

        /// <summary>
        /// The setter takes words and stores symbols, so the getter returns "&lt;", "=", "&gt;",
        /// "&gt;&lt;" or "/". An unknown word is ignored and raises no event.
        /// </summary>
        public string OperatorCellNew
        {
            get { return this.operatorCellNew; }
            set
            {
                if (value.Equals("Smaller"))
                {
                    this.operatorCellNew = "<";
                    OnPropertyChanged("OperatorCellNew");
                }
                else if (value.Equals("Equal"))
                {
                    this.operatorCellNew = "=";
                    OnPropertyChanged("OperatorCellNew");
                }
                else if (value.Equals("Bigger"))
                {
                    this.operatorCellNew = ">";
                    OnPropertyChanged("OperatorCellNew");
                }
                else if (value.Equals("Between"))
                {
                    this.operatorCellNew = "><";
                    OnPropertyChanged("OperatorCellNew");
                }
                else if (value.Equals("All"))
                {
                    this.operatorCellNew = "/";
                    OnPropertyChanged("OperatorCellNew");
                }
            }
        }


        /// <summary>
        /// The getter maps the stored symbol to an index from 0 to 4, and anything else, such as
        /// the initial "All", to 4. The setter ignores indices outside 0 to 4 but raises both
        /// events.
        /// </summary>
        public int IndexOperatorCellNew
        {

            get
            {
                if (this.operatorCellNew.Equals("<"))
                {
                    return 0;
                }
                else if (this.operatorCellNew.Equals("="))
                {
                    return 1;
                }
                else if (this.operatorCellNew.Equals(">"))
                {
                    return 2;
                }
                else if (this.operatorCellNew.Equals("><"))
                {
                    return 3;
                }
                else if (this.operatorCellNew.Equals("/"))
                {
                    return 4;
                }
                else return 4;
            }
            set
            {
                if (value == 0)
                {
                    this.operatorCellNew = "<";
                }
                else if (value == 1)
                {
                    this.operatorCellNew = "=";
                }
                else if (value == 2)
                {
                    this.operatorCellNew = ">";
                }
                else if (value == 3)
                {
                    this.operatorCellNew = "><";
                }
                else if (value == 4)
                {
                    this.operatorCellNew = "/";
                }
                OnPropertyChanged("OperatorCellNew");
                OnPropertyChanged("IndexOperatorCellNew");
            }
        }


        public double ColumnWidth
        {
            get { return columnWidth; }

            set
            { 
                columnWidth = value;
                OnPropertyChanged("ColumnWidth");
            }
        }

        /// <summary>
        /// Raises no change event, so bindings are not told when it changes.
        /// </summary>
        public int Select
        {
            get { return select; }
            set
            {
                select = value;
            }
        }

        public bool IsCalculated
        {
            get { return isCalculated; }
            set
            {
                isCalculated = value;
                OnPropertyChanged("IsCalculated");
            }
        }
        
        public string ColumnExpression
        {
            get { return columnExpression; }
            set
            {
                columnExpression = value;
                OnPropertyChanged("ColumnExpression");
            }
        }
        #endregion

        /// <summary>
        /// Stretch requests the default for the type: text aligns left and every other type right,
        /// so int gets Right here rather than the constructor's Center. No change event is raised.
        /// </summary>
        public void SetNewJustification(HorizontalAlignment justification)
        {
            if (justification == HorizontalAlignment.Stretch)
            {
                if (this.DataType.Equals(typeof(String)))
                {
                    this.justification = HorizontalAlignment.Left;
                }
                else
                {
                    this.justification = HorizontalAlignment.Right;
                }
            }
            else 
            {
                this.justification = justification;
            }
        }

        /// <summary>
        /// Returns false only for a null source. ColumnName and DataType are copied too, which
        /// renames this view's DataColumn and changes its type. Passing OperatorCellNew through its
        /// setter hands over a symbol that matches no word, so it is IndexOperatorCellNew that
        /// carries the operator across.
        /// </summary>
        public bool CopyColumnViewFrom(DataTableColumnView sourceDataTableColumnView)
        {
            if (sourceDataTableColumnView == null)
            {
                return false;
            }
            Type sourceType = sourceDataTableColumnView.GetType();
            Type targetType = this.GetType();
            PropertyInfo[] propertyInfos = sourceType.GetProperties();
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                object value = propertyInfo.GetValue(sourceDataTableColumnView, null);
                
                PropertyInfo targetPropertyInfo = targetType.GetProperty(propertyInfo.Name);
                if (targetPropertyInfo != null && targetPropertyInfo.CanWrite
                    && !targetPropertyInfo.Name.Equals("Column")
                    && !targetPropertyInfo.Name.Equals("ColumnColor")
                    && !targetPropertyInfo.Name.Equals("ColumnLetter"))
                {
                    // A failing setter, such as DataType on a column that already holds data, is
                    // skipped so the remaining properties are still copied.
                    try
                    {
                        targetPropertyInfo.SetValue(this, value, null);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return true;
        }

    }
}
