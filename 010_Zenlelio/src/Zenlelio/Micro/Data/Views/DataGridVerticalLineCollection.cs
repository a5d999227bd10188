/*
 * Builds one vertical separator per column at the right edge of each column's rectangle, then
 * draws them, shifts them when a column changes width and finds the line under a point or for a
 * column name. Lines stay in column order, which ChangePosition relies on to move a column's line
 * and every line to its right.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Represents a collection of vertical lines.
    /// </summary>
    public class DataGridVerticalLineCollection : ObservableCollection<DataGridVerticalLine>
    {
        /// <summary>
        /// Create an instance of this object
        /// </summary>
        /// <param name="dataGridViewModel">ViewModel containing the columns.</param>
        public DataGridVerticalLineCollection(DataGridViewModel dataGridViewModel)
        {
            Pen pen = dataGridViewModel.LinesPen;
            DataGridVerticalLine line;
            DataGridColumnCollection columnCollection = dataGridViewModel.ColumnCollection;
            Point startPoint, endPoint;
            Clear();
            for (int i = 0; i < columnCollection.Count; i++)
            {
                // Each line runs from the column rectangle's top-right corner down by its height;
                // e.g. a column at X 0, Y 10, 80 wide and 200 high gives a line from (80, 10) to
                // (80, 210).
                Rect r = columnCollection[i].Rectangle;
                Point topRight = r.TopRight;
                startPoint = new Point(topRight.X, columnCollection[i].Rectangle.TopRight.Y);
                endPoint = startPoint;
                endPoint.Y += columnCollection[i].Rectangle.Height;
                line = new DataGridVerticalLine(startPoint, endPoint, columnCollection[i].ColumnName, pen);
                Add(line);
            }
        }
        /// <summary>
        /// Draws all vertical lines, contained in this collection
        /// </summary>
        /// <param name="drawingContext">DrawingContext that shall be used for the rendering.</param>
        public void DrawVerticalLines(DrawingContext drawingContext)
        {
            if (this != null && this.Count > 0)
            {
                foreach (DataGridVerticalLine line in this)
                {
                    line.DrawVerticalLine(drawingContext);
                }
            }

        }
        /// <summary>
        /// Changes the position of some lines.
        /// </summary>
        /// <param name="columnName">Name of the column to which the vertical line belongs that should be changed.</param>
        /// <param name="x">Offset added to the X position.</param>
        public void ChangePosition(string columnName, double x)
        {
            int index = 0;
            // Finds the index of the first line for the column; if none matches, index ends at
            // Count and no line moves.
            for (; index < Count; index++)
            {
                if (this[index].ColumnName.Equals(columnName))
                {
                    break;
                }
            }
            // The matching line and all later ones shift, e.g. with columns A, B and C, an offset
            // of 10 for B moves the lines of B and C but not A.
            for (int i = index; i < Count; i++)
            {
                this[i].ChangePosition(x);
            }
        }

        /// <summary>
        /// Performs a hit test on all lines of this collection. The first instance that will hit will be returned.
        /// </summary>
        /// <param name="p">Point of the hit test.</param>
        /// <returns>Instance of a DataGridVerticalLine that was hit, or null if no line was hit.</returns>
        public DataGridVerticalLine HitTest(Point p)
        {
            // Lines are tested in column order, so where the tolerance zones of close lines
            // overlap, the one earlier in the collection is returned.
            foreach (DataGridVerticalLine line in this)
            {
                if (line.HitTest(p) != null)
                {
                    return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Return the first line, which belongs to the given column name.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        /// <returns>DataGridVerticalLine instance if a matching infomration is contained in this collection, otherwise null.</returns>
        public DataGridVerticalLine FindVerticalLineByColumnName(string columnName)
        {
            foreach (DataGridVerticalLine line in this)
            {
                // Returns the first match in column order; if names repeat, later lines with the
                // same name are never found.
                if (line.ColumnName.Equals(columnName))
                {
                    return line;
                }
            }
            return null;
        }
    }
}
