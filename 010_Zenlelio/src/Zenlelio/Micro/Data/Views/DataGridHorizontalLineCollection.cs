/*
 * Builds one horizontal line per visible row from the view model, placing each at the running
 * bottom edge of its row, and draws or stretches them as a group.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Views
{
    public class DataGridHorizontalLineCollection : ObservableCollection<DataGridHorizontalLine>
    {
        /// <summary>
        /// Creates a new horizontal line collection.
        /// </summary>
        /// <param name="dataGridViewModel">ViewModel containing horizontalLines.</param>
        public DataGridHorizontalLineCollection(DataGridViewModel dataGridViewModel)
        {
            Pen pen = dataGridViewModel.LinesPen;
            DataGridHorizontalLine line;
            Rect rectangle = dataGridViewModel.ColumnCollection.Rectangle;
            Clear();
            int row = dataGridViewModel.RowPositon;
            Point startPoint = new Point(rectangle.X, rectangle.Y);
            Point endPoint = new Point(rectangle.X + rectangle.Width, startPoint.Y);
            double rowHeight = 0;
            // Iterates RowsCount rows starting at RowPositon; each line sits at the cumulative
            // height, e.g. top Y 0 with row heights 20 and 25 gives lines at Y 20 and 45. Point is
            // a value type, so each line keeps its own copy of the moving points.
            for (; row - dataGridViewModel.RowPositon < dataGridViewModel.RowsCount; row++)
            {
                rowHeight = dataGridViewModel.GetRowHeight(row);
                startPoint.Y += rowHeight;
                endPoint.Y += rowHeight;
                line = new DataGridHorizontalLine(startPoint, endPoint, pen);
                Add(line);
            }
        }

        /// <summary>
        /// Changes the X Position of the lines.
        /// </summary>
        /// <param name="x">Offset added to the X Position.</param>
        public void ChangePosition(double x)
        {
            // Every line gets the same offset, keeping their right ends aligned.
            for (int i = 0; i < Count; i++)
            {
                this[i].ChangePosition(x);
            }
        }

        public void DrawHorizontalLines(DrawingContext drawingContext)
        {
            if (this != null && this.Count > 0)
            {
                foreach (DataGridHorizontalLine line in this)
                {
                    line.DrawHorizontalLine(drawingContext);
                }
            }

        }
    }
}
