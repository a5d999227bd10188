/*
 * Builds the visible set of grid columns and the rectangle around them, placing them side by side
 * from the view model's starting point. Columns are taken from ColumnPositon on, hidden ones
 * skipped, until ColumnCount visible columns are placed or the table runs out. All columns share
 * one height, the sum of the heights of the rows in view. Drawing, rounding and content refresh
 * are passed on to each column in order, and resizing a column moves every column to its right and
 * widens the collection rectangle.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Inherited class that represent all columns in a DataGrid.
    /// </summary>
    public class DataGridColumnCollection : ObservableCollection<DataGridColumn>
    {
        private Rect rectangle;

        /// <summary>
        /// Constructor of the column collection.
        /// This collection has methods to draw the columns.
        /// Increase and decrease the size of each column.
        /// Fit them into the width of the collection.
        /// </summary>        
        public DataGridColumnCollection(DataGridViewModel dataGridViewModel)
        {
            Clear();

            Point gridPoint = dataGridViewModel.StartPointForDrawing;
            Point tmp = dataGridViewModel.StartPointForDrawing;
            double columnWidth = 0;
            int columnPositon = dataGridViewModel.ColumnPositon;
            int columnCount = dataGridViewModel.ColumnCount;
            double CollectionWidth = 0;
            double height = 0;
            // Every column gets the total height of the rows in view, counted from RowPositon.
            for (int j = 0; j < dataGridViewModel.RowsCount; j++)
            {
                height += dataGridViewModel.GetRowHeight(dataGridViewModel.RowPositon + j);
            }

           // ColumnCount counts placed visible columns, not table columns, so hidden columns do
           // not use up the budget.
           for (int i = columnPositon; i < dataGridViewModel.DataTableConfigView.Columns.Count && columnCount > 0; i++)
            {
                if (dataGridViewModel.DataTableConfigView.Columns[i].Visible == System.Windows.Visibility.Visible)
               {
                    // Each column starts where the previous one ended: widths 80 and 60 from X=10
                    // place the second at X=90, and the collection is 140 wide.
                    columnWidth = dataGridViewModel.GetColumnWidth(i);
                    Rect r = new Rect(tmp, new Size(columnWidth, height));
                    DataGridColumn column = new DataGridColumn(dataGridViewModel.DataTableConfigView.Columns[i].ColumnName, r, dataGridViewModel);
                    Add(column);
                    columnCount--;
                    tmp.X = tmp.X + columnWidth;
                    CollectionWidth += columnWidth;
                }
            }

            // With no visible columns the collection rectangle is zero-sized at the starting
            // point.
            if (Count > 0)
            {
                rectangle = new Rect(gridPoint, new Size(CollectionWidth, height));
            }
            else
            {
                rectangle = new Rect(gridPoint, new Size(0, 0));
            }
        }

        /// <summary>
        /// Gets or sets the rectangle that represents the column collecton.
        /// </summary>
        /// <value>
        /// The rectangle of the column collection
        /// </value>
        public Rect Rectangle
        {
            get
            {
                return rectangle;
            }

            set
            {
                rectangle = value;
            }
        }

        /// <summary>
        /// Determines which Column the mouse was on when it is clicked
        /// </summary>
        /// <param name="p">Point where user have clicked</param>
        /// <returns>return pointer to column. Unable to return index coz its possible for moving.</returns>
        public DataGridColumn HitTest(Point p)
        {
            // Columns are tested in order, so a point on a border shared by two columns goes to
            // the left one.
            foreach (DataGridColumn item in this)
            {
                if (item.HitTest(p) != null)
                {
                    return item.HitTest(p);
                }
            }

            return null;
        }

        /// <summary>
        /// Changes the size of the selected column and shifts the columns after it.
        /// </summary>
        /// <param name="columnName">Column name of column to be changed</param>
        /// <param name="x">Size of change eather minus or plus</param>
        public void ChangePosition(string columnName, double x)
        {
            // Finds the index of the named column by scanning from the left.
            int index = 0;
            for (; index < Count; index++)
            {
                if (this.Items[index].ColumnName.Equals(columnName))             
                {
                    break;
                }
            }

            // all other columns need to be shifted for maintain table
            for (int i = index + 1; i < Count; i++)
            {
                // Widening one column by 15 moves every column to its right 15 pixels, so none
                // overlap; a negative x moves them left.
                this.Items[i].ChangePosition(x);
            }

            // Changes size of the column
            this.Items[index].ChangeSize(x);
            // size of the table is changed too.
            rectangle.Width += x;
        }

        /// <summary>
        /// Finds the column by column name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>if column is found then its returned else null</returns>        
        public DataGridColumn FindColumnByColumnName(string columnName)
        {
            foreach (DataGridColumn item in this)
            {
                if (item.ColumnName.Equals(columnName))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Draws the all columns that have been vissible in this collection.
        /// </summary>
        /// <param name="drawingContext">Drwaing Context injected from main window</param>
        public void DrawColumnCollection(DrawingContext drawingContext)
        {
            if (this != null && this.Count > 0)
            {
                foreach (DataGridColumn item in this)
                {
                    item.DrawColumn(drawingContext);
                }
            }
        }

        /// <summary>
        /// Rounds all numeric columns to selected number of decimal digits.
        /// </summary>
        /// <param name="round">The round.</param>
        public void RoundAllTable(int round)
        {
            // Only columns whose DataType is double are rounded; all others keep their current
            // texts.
            foreach (DataGridColumn item in this)
            {
                if (item.DataType == typeof(double))
                {
                    item.RoundColumn(round);
                }
            }
        }

        /// <summary>
        /// Updates the content of all columns.
        /// </summary>
        public void UpdateColumnContent()
        {
            foreach (var item in this)
            {
                item.UpdateColumnContent();
            }
        }       
    }
}
