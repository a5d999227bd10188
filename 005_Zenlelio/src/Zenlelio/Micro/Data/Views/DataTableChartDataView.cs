/*
 * Presents a windowed view of a table's access view for charting: an inclusive row range and an
 * inclusive column range limit which names, units and cell values are returned. A current row
 * position and a current column position, each clamped into its range, choose which single row or
 * column series is read. The constructor takes the table's access view, subscribes to its change
 * event, sets both ranges to the whole table and only then sets the positions, so the clamping
 * sees real ranges. The min and max properties pull the current row or column through the value
 * properties and convert each cell to double. The Move methods change a position and raise
 * PropertyChanged, which the position setters themselves do not do.
 */
namespace Zenlelio.Micro.Data.Views
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;

    /// <summary>
    ///   A view of the data in a data table which is suitable for graphing values from the table in a chart
    /// </summary>
    public class DataTableChartDataView : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of every name, unit and cell value; the bound setters and the Move-to-last
        /// methods use it without a null check, so it must be set before they run.
        /// </summary>
        public DataTableAccessView _accessView;
        /// <summary>
        /// Inclusive row indices into the full table, lower bound first and upper bound second: a
        /// 10-row table spanned completely is [0, 9].
        /// </summary>
        private int[] _rowBounds = new int[2];
        /// <summary>
        /// Inclusive column indices into the full table, in the same lower-then-upper layout as the
        /// row bounds.
        /// </summary>
        private int[] _columnBounds = new int[2];
        /// <summary>
        /// An absolute row index into the table, not an offset within RowBounds; the setter keeps
        /// it inside the bounds.
        /// </summary>
        private int _rowPosition;
        /// <summary>
        /// An absolute column index, kept inside ColumnBounds by its setter; CurrentColumnName
        /// relies on it being absolute.
        /// </summary>
        private int _columnPosition;



        /// <summary>
        /// The access view is assigned first because SetRowBounds and SetColumnBounds read its
        /// counts. The upper argument is the count itself, which the clamp lowers to count minus
        /// one: 10 rows gives [0, 9]. The positions are set last so that 0 is clamped against the
        /// ranges just set.
        /// </summary>
        public DataTableChartDataView(TableDocument dataTable)
        {        
            _accessView = dataTable.AccessDataView;
            _accessView.PropertyChanged += new PropertyChangedEventHandler(_accessView_PropertyChanged);
            this.SetRowBounds(0, dataTable.RowCount);
            this.SetColumnBounds(0, dataTable.ColumnCount);

            this.RowPosition = 0;
            this.ColumnPosition = 0;
        }

        /// <summary>
        /// Only a "DataTable" change is forwarded, under the same name; other property changes on
        /// the access view are not passed on.
        /// </summary>
        void _accessView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName.Equals("DataTable")))
            {
                this.OnPropertyChanged("DataTable");
            }
        }

        /// <summary>
        /// Copies names from ColumnBounds[0] through ColumnBounds[1] inclusive: with bounds [2, 4]
        /// and columns A to F the result is C, D, E. Without an access view the list is empty.
        /// </summary>
        public List<string> ColumnNames
        {
            get
            {
                List<string> columnNames = new List<string>();
                if (_accessView != null)
                {
                    List<string> tempColumnNames = _accessView.GetColumnNames();
                    for (int index = this.ColumnBounds[0]; index <= this.ColumnBounds[1]; index++)
                    {
                        columnNames.Add(tempColumnNames[index]);
                    }
                }
                return columnNames;
            }
        }

        /// <summary>
        /// The full table's row count, not the number of rows inside RowBounds.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (_accessView != null)
                {
                    return _accessView.RowCount;
                }
                return 0;
            }
        }

        public int ColumnCount
        {
            get
            {
                if (_accessView != null)
                {
                    return _accessView.ColumnCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// Clamps into RowBounds: with bounds [2, 5], setting 7 stores 5 and setting -1 stores 2.
        /// Without an access view it stores 0 whatever the value. No change event is raised here.
        /// </summary>
        public int RowPosition
        {
            get { return _rowPosition; }
            set
            {
                if (_accessView != null)
                {
                    if (value < this.RowBounds[0])
                    {
                        _rowPosition = this.RowBounds[0];
                        return;
                    }
                    if (value > this.RowBounds[1])
                    {

                        _rowPosition = this.RowBounds[1];
                        return;
                    }
                 
                    _rowPosition = value;
                    return;
                }
                _rowPosition = 0;
            }
        }

        /// <summary>
        /// Works like ColumnNames, except that a null unit is replaced by an empty string in the
        /// list GetColumnUnits returned before it is copied, so callers never receive null units.
        /// </summary>
        public List<string> ColumnUnits
        {
            get
            {
                List<string> columnUnits = new List<string>();
                if (_accessView != null)
                {
                    List<string> tempColumnUnits = _accessView.GetColumnUnits();
                    for (int index = this.ColumnBounds[0]; index <= this.ColumnBounds[1]; index++)
                    {
                        if (tempColumnUnits[index] == null)
                        {
                            tempColumnUnits[index] = string.Empty;
                        }

                        columnUnits.Add(tempColumnUnits[index]);
                    }
                }
                return columnUnits;
            }
        }

        /// <summary>
        /// Indexes the full, unbounded name list with ColumnPosition directly, which gives the
        /// right column because the position is an absolute index.
        /// </summary>
        public string CurrentColumnName
        {
            get
            {
                string columnName = string.Empty;
                if (_accessView != null)
                {
                    return _accessView.GetColumnNames()[this.ColumnPosition];
                }
                return columnName;
            }
        }

        public string CurrentColumnUnit
        {
            get
            {
                string columnUnit = string.Empty;
                if (_accessView != null)
                {
                    return _accessView.GetColumnUnits()[this.ColumnPosition];
                }
                return columnUnit;
            }
        }

        /// <summary>
        /// The current row's cells, limited to the columns inside ColumnBounds; it is the input for
        /// the row min and max.
        /// </summary>
        public List<object> ValuesInCurrentRow
        {
            get
            {
                List<object> currentValues = new List<object>();
                if (_accessView != null)
                {
                    List<object> tempCurrentValues = _accessView.GetRowValues(this.RowPosition);
                    for (int index = this.ColumnBounds[0]; index <= this.ColumnBounds[1]; index++)
                    {
                        currentValues.Add(tempCurrentValues[index]);
                    }
                }
                return currentValues;
            }
        }

        /// <summary>
        /// The current column's cells, limited to RowBounds: bounds [3, 5] give three cells.
        /// </summary>
        public List<object> ValuesInCurrentColumn
        {
            get
            {
                List<object> currentValues = new List<object>();
                if (_accessView != null)
                {
                    List<object> tempCurrentValues = _accessView.GetColumnValues(this.ColumnPosition);
                    for (int index = this.RowBounds[0]; index <= this.RowBounds[1]; index++)
                    {
                        currentValues.Add(tempCurrentValues[index]);
                    }
                }
                return currentValues;
            }
        }

        public double MaxValueInCurrentRow
        {
            get
            {
                double max = 0.0;
                List<object> list = this.ValuesInCurrentRow;
                for (int i = 0; i < list.Count; i++)
                {
                    double val = 0.0;
                    try
                    {
                        val = Convert.ToDouble(list[i]);
                    }
                    catch
                    {
                        val = 0;
                    }
                    if (max < val)
                    {
                        max = val;
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// The minimum starts at 0.0, so it is never above zero: cells 3 and 7 give 0, and cells
        /// -5, "x" and 3 give -5.
        /// </summary>
        public double MinValueInCurrentRow
        {
            get
            {
                double min = 0.0;
                List<object> list = this.ValuesInCurrentRow;
                for (int i = 0; i < list.Count; i++)
                {
                    double val = 0.0;
                    try
                    {
                        val = Convert.ToDouble(list[i]);
                    }
                    catch
                    {
                        val = 0;
                    }
                    if (min > val)
                    {
                        min = val;
                    }
                }
                return min;
            }
        }

        /// <summary>
        /// The same scan as MaxValueInCurrentRow, run over the current column within RowBounds.
        /// </summary>
        public double MaxValueInCurrentColumn
        {
            get
            {
                double max = 0.0;
                List<object> list = this.ValuesInCurrentColumn;
                for (int i = 0; i < list.Count; i++)
                {
                    double val = 0.0;
                    try
                    {
                        val = Convert.ToDouble(list[i]);
                    }
                    catch
                    {
                        val = 0;
                    }
                    if (max < val)
                    {
                        max = val;
                    }
                }
                return max;
            }
        }

        /// <summary>
        /// The same scan as MinValueInCurrentRow, run over the current column within RowBounds.
        /// </summary>
        public double MinValueInCurrentColumn
        {
            get
            {
                double min = 0.0;
                List<object> list = this.ValuesInCurrentColumn;
                for (int i = 0; i < list.Count; i++)
                {
                    double val = 0.0;
                    try
                    {
                        val = Convert.ToDouble(list[i]);
                    }
                    catch
                    {
                        val = 0;
                    }
                    if (min > val)
                    {
                        min = val;
                    }
                }
                return min;
            }
        }

        /// <summary>
        /// Clamps into ColumnBounds in the same way as RowPosition, storing 0 when there is no
        /// access view.
        /// </summary>
        public int ColumnPosition
        {
            get { return _columnPosition; }
            set
            {
                if (_accessView != null)
                {
                    if (value < this.ColumnBounds[0])
                    {
                        _columnPosition = this.ColumnBounds[0];
                        return;
                    }
                    if (value > this.ColumnBounds[1])
                    {
                        _columnPosition = this.ColumnBounds[1];
                        return;
                    }

                    _columnPosition = value;
                    return;
                }
                _columnPosition = 0;
            }
        }

        /// <summary>
        /// Returns the live array, so writing into it moves the bounds without the clamping that
        /// SetRowBounds applies.
        /// </summary>
        public int[] RowBounds
        {
            get { return _rowBounds; }
        }

        public int[] ColumnBounds
        {
            get { return _columnBounds; }
        }

        /// <summary>
        /// Setting 0 is raised to RowBounds[0] by the setter: with bounds [2, 5] the position
        /// becomes 2.
        /// </summary>
        public void MoveFirstRow()
        {
            this.RowPosition = 0;
            this.OnPropertyChanged("RowPosition");
        }

        /// <summary>
        /// The last table row is clamped to RowBounds[1]: 10 rows with bounds [2, 5] gives 5.
        /// </summary>
        public void MoveLastRow()
        {
            this.RowPosition = _accessView.RowCount - 1;
            this.OnPropertyChanged("RowPosition");
        }

        /// <summary>
        /// At the upper bound the clamp keeps the position where it is, yet the change event is
        /// still raised.
        /// </summary>
        public void MoveNextRow()
        {
            this.RowPosition = this.RowPosition + 1;
            this.OnPropertyChanged("RowPosition");
        }

        public void MovePreviousRow()
        {
            this.RowPosition = this.RowPosition - 1;
            this.OnPropertyChanged("RowPosition");
        }

        public void MoveFirstColumn()
        {
            this.ColumnPosition = 0;
            this.OnPropertyChanged("ColumnPosition");
        }

        public void MoveLastColumn()
        {
            this.ColumnPosition = _accessView.ColumnCount - 1;
            this.OnPropertyChanged("ColumnPosition");
        }

        public void MoveNextColumn()
        {
            this.ColumnPosition = this.ColumnPosition + 1;
            this.OnPropertyChanged("ColumnPosition");
        }

        public void MovePreviousColumn()
        {
            this.ColumnPosition = this.ColumnPosition - 1;
            this.OnPropertyChanged("ColumnPosition");
        }

        /// <summary>
        /// Small tables ignore the arguments: 0 rows leaves the bounds as they were, 1 row gives
        /// [0, 0] and 2 rows give [0, 1].
        /// </summary>
        public void SetRowBounds(int lower, int upper)
        {
            if (_accessView.RowCount == 0)
            {
                return;
            }
            if (_accessView.RowCount == 1)
            {
                _rowBounds[0] = 0;
                _rowBounds[1] = 0;
                return;
            }

            if (_accessView.RowCount == 2)
            {
                _rowBounds[0] = 0;
                _rowBounds[1] = 1;
                return;
            }
           
            _rowBounds[0] = lower;
            _rowBounds[1] = upper;

            if (_rowBounds[0] < 0)
            {
                _rowBounds[0] = 0;
            }
            // The lower bound is kept at most two rows from the end so the range can span two
            // rows. Example with 10 rows and SetRowBounds(9, 3): the lower bound becomes 8, then
            // the upper bound 3 is below it and becomes 9, giving [8, 9].
            if (_rowBounds[0] > _accessView.RowCount - 2)
            {
                _rowBounds[0] = _accessView.RowCount - 2;
            }
            if (_rowBounds[1] > _accessView.RowCount - 1)
            {
                _rowBounds[1] = _accessView.RowCount - 1;
            }

            if (_rowBounds[1] < _rowBounds[0])
            {
                _rowBounds[1] = _rowBounds[0] + 1;
            }
            if (_rowBounds[1] == 0)
            {
                _rowBounds[1] = _rowBounds[0];
            }
        }

        /// <summary>
        /// Restores the full range without re-clamping the positions; a table with zero rows gives
        /// [0, -1], which makes the inclusive loops return empty lists.
        /// </summary>
        public void ResetRowBounds()
        {
            _rowBounds[0] = 0;
            _rowBounds[1] = _accessView.RowCount - 1;
        }

        public void ResetColumnBounds()
        {
            _columnBounds[0] = 0;
            _columnBounds[1] = _accessView.ColumnCount - 1;
        }

        /// <summary>
        /// The same small-table cases as SetRowBounds: 0 columns leaves the bounds unchanged, 1
        /// column gives [0, 0] and 2 columns give [0, 1].
        /// </summary>
        public void SetColumnBounds(int lower, int upper)
        {
            if (_accessView.ColumnCount == 0)
            {
                return;
            }

            if (_accessView.ColumnCount == 1)
            {
                _columnBounds[0] = 0;
                _columnBounds[1] = 0;
                return;
            }
         

            if (_accessView.ColumnCount == 2)
            {
                _columnBounds[0] = 0;
                _columnBounds[1] = 1;
                return;
            }

          

            
            _columnBounds[0] = lower;
            _columnBounds[1] = upper;
          
            if (_columnBounds[0] < 0)
            {
                _columnBounds[0] = 0;
            }
            if (_columnBounds[0] > _accessView.ColumnCount - 2)
            {
                _columnBounds[0] = _accessView.ColumnCount - 2;
            }
          
            // Unlike the row version, an upper bound of 0 is replaced by the lower bound before
            // the other checks. With 10 columns, SetColumnBounds(3, 0) gives a single column [3,
            // 3], whereas SetRowBounds(3, 0) gives [3, 4].
            if (_columnBounds[1] == 0)
            {
                _columnBounds[1] = _columnBounds[0];
            }
            if (_columnBounds[1] > _accessView.ColumnCount - 1)
            {
                _columnBounds[1] = _accessView.ColumnCount - 1;
            }
            if (_columnBounds[1] < _columnBounds[0])
            {
                _columnBounds[1] = _columnBounds[0] + 1;
            }
        }

        /// <summary>
        /// String cells are replaced by 0 in the list obtained from the access view. With
        /// bRespectBounds, indices 0 through RowCount - 1 are copied, so the result is trimmed to
        /// the table's row count, not to RowBounds.
        /// </summary>
        public List<object> GetColumnValues(int ColumnIndex, bool bRespectBounds)
        {
            List<object> retVal = new List<object>();
            List<object> temp = _accessView.GetColumnValues(ColumnIndex);

            for (int i = 0; i < temp.Count; ++i)
            {
                if (temp[i] is string)
                {
                    temp[i] = 0;
                }
            }

            if (bRespectBounds)
            {
                for (int i = 0; i <= _accessView.RowCount - 1; ++i)
                {
                    retVal.Add(temp[i]);
                }
            }
            else
            {
                retVal.AddRange(temp);
            }
            return retVal;
        }

        /// <summary>
        /// Replaces string cells with 0 in the same way; an empty column returns an empty list at
        /// once. With bRespectBounds, the first columnCount entries are copied, so columnCount must
        /// not exceed the column's length.
        /// </summary>
        public List<object> GetColumnValuesColumnSource(int ColumnIndex, int columnCount, bool bRespectBounds)
        {
            List<object> retVal = new List<object>();

            List<object> temp = _accessView.GetColumnValues(ColumnIndex);
            if (temp.Count == 0)
            {
                return retVal;
            }
            for (int i = 0; i < temp.Count; ++i)
            {
                if (temp[i] is string)
                {
                    temp[i] = 0;
                }
            }

            if (bRespectBounds)
            {
                for (int i = 0; i <= columnCount - 1; ++i)
                {
                    retVal.Add(temp[i]);
                }
            }
            else
            {
                retVal.AddRange(temp);
            }

            return retVal;
        }

        /// <summary>
        /// With bRespectBounds, only the cells inside ColumnBounds are copied; otherwise the whole
        /// row is returned.
        /// </summary>
        public List<object> GetRowValues(int RowIndex, bool bRespectBounds)
        {
            List<object> retVal = new List<object>();
            List<object> temp = _accessView.GetRowValues(RowIndex);
            if (bRespectBounds)
            {
                for (int i = this.ColumnBounds[0]; i <= this.ColumnBounds[1]; ++i)
                {
                    retVal.Add(temp[i]);
                }
            }
            else
            {
                retVal.AddRange(temp);
            }
            return retVal;
        }

        /// <summary>
        ///   The data in our graph must be updated
        /// </summary>
        public void DataChanged(string property)
        {
            // Any name is passed through unchecked, so consumers re-read whichever property the
            // caller names.
            this.OnPropertyChanged(property);
        }

        #region INotifyPropertyChanged helpers

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
