/*
 * Holds one horizontal grid line as a start point, an end point and a pen, draws it snapped to
 * device pixels, and stretches it by moving only the end point's X.
 */
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Contains information about a horizontal separator line in the DataGrid.
    /// </summary>
    public class DataGridHorizontalLine
    {
        private Point startPoint;
        private Point endPoint;
        private Pen pen;
        /// <summary>
        /// Creates an instance of a DataGridHorizontalLine
        /// </summary>
        /// <param name="s">Start point of the line.</param>
        /// <param name="e">End point of the line. This point must have the same y-value as the startpoint.</param>
        /// <param name="p">Pen that shall be used to draw this line.</param>
        public DataGridHorizontalLine(Point s, Point e, Pen p)
        {
            startPoint = s;
            endPoint = e;
            pen = p;
        }

        /// <summary>
        /// Gets the start point of this line.
        /// </summary>
        public Point StartPoint
        {
            get
            {
                return startPoint;
            }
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
        /// Uses the given drawing-context to draw this horizontal line.
        /// </summary>
        /// <param name="drawingContext">Context used for drawing.</param>
        public void DrawHorizontalLine(DrawingContext drawingContext)
        {
            GuidelineSet set = new GuidelineSet();
            // Guidelines offset by half the pen thickness snap the line to whole device pixels so
            // it doesn't blur across two; e.g. a 1-unit pen at Y 20 gets a guideline at 20.5.
            double adjustValue = pen.Thickness / 2.0;
            set.GuidelinesX.Add(startPoint.X + adjustValue);
            set.GuidelinesY.Add(startPoint.Y + adjustValue);
            set.GuidelinesX.Add(endPoint.X + adjustValue);
            set.GuidelinesY.Add(endPoint.Y + adjustValue);
            drawingContext.PushGuidelineSet(set);
            drawingContext.DrawLine(pen, startPoint, endPoint);
            // Pop removes the guideline set so it doesn't apply to later drawing on the same
            // context.
            drawingContext.Pop();
        }
        /// <summary>
        /// Changes the position of the end point endpoint of this line.
        /// </summary>
        /// <param name="x">Offset added to the X value.</param>
        public void ChangePosition(double x)
        {
            // Only the end moves, so a positive x lengthens the line and a negative x shortens it
            // while the start stays put.
            endPoint.X = endPoint.X + x;
        }
    }
}
