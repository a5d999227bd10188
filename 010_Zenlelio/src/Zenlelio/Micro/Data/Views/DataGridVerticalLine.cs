/*
 * Holds one vertical column separator, tied to a column by name, that can draw itself snapped to
 * device pixels, report whether a point lies on it, and shift sideways.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Contains information about a vertical separator line in a DataGrid.
    /// </summary>
    public class DataGridVerticalLine
    {
        private Point startPoint;
        private Point endPoint;
        private Pen pen;
        /// <summary>
        /// Name of the column whose right edge this line marks; the collection uses it to find the
        /// line and to choose which lines shift.
        /// </summary>
        private string columnName;

        /// <summary>
        /// Create instance of DataGridVerticalLine.
        /// </summary>
        /// <param name="startPoint">Start point of the line.</param>
        /// <param name="endPoint">End point of the line.</param>
        /// <param name="colName">Name of the column.</param>
        /// <param name="p">Pen that shall be used to draw this line.</param>
        public DataGridVerticalLine(Point startPoint, Point endPoint, string colName, Pen p)
        {
            this.startPoint = startPoint;
            this.endPoint = endPoint;
            pen = p;
            columnName = colName;
        }

        /// <summary>
        /// Gets or sets the line pen of this line.
        /// </summary>
        public Pen LinePen
        {
            get
            {
                return pen;
            }
            set
            {
                pen = value;
            }
        }
        /// <summary>
        /// Gets the column name of this line.
        /// </summary>
        public string ColumnName
        {
            get
            {
                return columnName;
            }
        }

        /// <summary>
        /// Draws this vertical line onto the given drawing-context.
        /// </summary>
        /// <param name="drawingContext">DrawingContext that shall be used for the rendering.</param>
        public void DrawVerticalLine(DrawingContext drawingContext)
        {
            GuidelineSet set = new GuidelineSet();
            // Half the pen thickness is added to both guidelines so the line snaps to whole device
            // pixels instead of blurring across two.
            double adjustValue = pen.Thickness / 2.0;
            set.GuidelinesX.Add(startPoint.X + adjustValue);
            set.GuidelinesY.Add(startPoint.Y + adjustValue);
            set.GuidelinesX.Add(endPoint.X + adjustValue);
            set.GuidelinesY.Add(endPoint.Y + adjustValue);
            drawingContext.PushGuidelineSet(set);
            drawingContext.DrawLine(pen, startPoint, endPoint);
            drawingContext.Pop();
        }

        /// <summary>
        /// Check if the given point is on this instance
        /// </summary>
        /// <param name="p">Point given by the user</param>
        /// <returns>Returns an instance of this object, if the point is on this vertical line, else null</returns>
        public DataGridVerticalLine HitTest(Point p)
        {
            // The point must lie between the ends vertically and within 4 units of the line's X
            // either way, a grab zone wider than the line; e.g. a line at X 100 is hit from X 96
            // to 104. Only the start X is checked, since both ends share it.
            int tolerance = 4;
            if ((p.Y >= startPoint.Y && p.Y <= endPoint.Y) && (p.X >= startPoint.X - tolerance && p.X <= startPoint.X + tolerance))
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Changes the position of this vertical line.
        /// </summary>
        /// <param name="x">Offset added to the X position.</param>
        public void ChangePosition(double x)
        {
            // Both ends move together, so the line stays vertical.
            startPoint.X = startPoint.X + x;
            endPoint.X = endPoint.X + x;
        }
    }
}
