/*
 * Draws a single drag guide line over a data table and, when the left button is released, turns
 * the distance dragged into a new column width or row height on the shared DataGridViewModel. A
 * caller first anchors the line with SetStartPoints, which stores the anchor in oldMousePosition.
 * OnMouseMove then moves only the line's X (Vertical mode) or only its Y (Horizontal mode) through
 * SetPoints, and every move redraws through UpdateVisual. On release, the offset between the
 * current start point and the anchor is applied, clamped to a minimum and divided by Zoom, and the
 * line is reset to the origin. Vertical mode resizes the column named by SelectedColumnName, and
 * Horizontal mode resizes the row at SelectedRow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace Zenlelio.Micro.Data.Views
{
    public class DataTableResizeLine : FrameworkElement
    {
        // ----- Public methods.

        public enum LineMode
        {
            Horizontal,
            Vertical
        };

        // Constructor.
        public DataTableResizeLine(LineMode mode, DataGridViewModel dataGridViewModel)
        {
            this.dataGridViewModel = dataGridViewModel;
            this.lineMode = mode;
            // The collection is parented to this element, so its visuals are reported to WPF
            // through VisualChildrenCount and GetVisualChild.
            visualCollection = new VisualCollection(this);
        }

        // Hold the name of selected column.
        public string SelectedColumnName
        {
            get { return selectedColumnName; }
            set { selectedColumnName = value; }
        }

        // Hold the index of selected row.
        public int SelectedRow { get; set; }

        // Draws the visulas.
        public void UpdateVisual()
        {
            // Clear the visual collection, if it has drawings.
            if (visualCollection.Count > 0)
            {
                // Clearing first keeps at most one line in the collection, so each redraw replaces
                // the previous drawing instead of stacking on it.
                visualCollection.Clear();
            }

            DrawingVisual drawing = new DrawingVisual();

            // Retrieve the DrawingContext in order to create
            // new drawings.
            DrawingContext drawingContext = drawing.RenderOpen();

            // Create a line drawing.
            drawingContext.DrawLine(
                new Pen(Brushes.Black, 2), this.linePointsPar.StartPoint, this.linePointsPar.EndPoint);

            // Persist the drawings for future redrawings when other
            // windows overlap the application
            drawingContext.Close();
            // The visual is added only after Close, so the line's content is complete before it
            // becomes a child.
            visualCollection.Add(drawing);
        }

        // Set the start and end points of the drawing.
        public void SetPoints(Point startPoint, Point endPoint)
        {
            // Moves the line without touching oldMousePosition, so the anchor set by
            // SetStartPoints stays the reference for the final size change.
            linePointsPar.StartPoint = startPoint;
            linePointsPar.EndPoint = endPoint;

            // Redraw the drawing.
            UpdateVisual();
        }

        // Set the start points of the drawing.
        public void SetStartPoints(Point startPoint, Point endPoint)
        {
            linePointsPar.StartPoint = startPoint;
            linePointsPar.EndPoint = endPoint;
            // The start point becomes the anchor, and the resize amount is later measured as the
            // current start point minus this value.
            oldMousePosition = startPoint;

            // Redraw the drawing.
            UpdateVisual();
        }

        // Updates the width of the selected column by the new width.
        public void ChangedSizeOfColumn()
        {
            // Without a column name nothing is applied, and the guide line stays drawn.
            if (string.IsNullOrEmpty(selectedColumnName))
            {
                return;
            }

            // Calculate new width.
            Vector difference = this.linePointsPar.StartPoint - this.oldMousePosition;
            DataTableColumnView dataColumnView =
            dataGridViewModel.DataTableConfigView.Columns[selectedColumnName];

            double columnWidth = dataGridViewModel.GetColumnWidth(selectedColumnName);

            // Update the width with new width.
            if (dataColumnView != null)
            {
                // Example: width 100, a drag of +30 and Zoom 2 give 130, which passes the check,
                // so ChangedColumnWidth is 30 and ColumnWidth becomes Math.Round(130 / 2) = 65.
                // The lower bound used for columns is MinimumRowHeight.
                if ((columnWidth + difference.X) >= dataGridViewModel.MinimumRowHeight)
                {
                    dataGridViewModel.ChangedColumnWidth = difference.X;
                    dataColumnView.ColumnWidth = Math.Round((columnWidth + difference.X) / dataGridViewModel.Zoom);
                }
                else
                {
                    // Below the minimum, the recorded change is the amount needed to reach the
                    // minimum, and the stored width is the minimum divided by Zoom.
                    dataGridViewModel.ChangedColumnWidth = dataGridViewModel.MinimumRowHeight - columnWidth;
                    dataColumnView.ColumnWidth = Math.Round(dataGridViewModel.MinimumRowHeight / dataGridViewModel.Zoom);
                }
            }
            // Runs even when the column view is null, so the guide line disappears whether or not
            // a width was set.
            this.visualCollection.Clear();
        }

        // Updates the height of the selected row by the new height.
        public void ChangedSizeOfRow()
        {
            // Calculate new height.
            Vector difference = this.linePointsPar.StartPoint - this.oldMousePosition;
            double rowHeight = dataGridViewModel.GetRowHeight(SelectedRow);

            // Here, we round the decimal values to the nearest integer.
            difference.Y = Math.Round(difference.Y, MidpointRounding.AwayFromZero);

            // To avoid the vertical missalignment, we must adjust the difference always to the next bigger even value.
            if (difference.Y % 2 != 0)
            {
                difference.Y += 1;
            }

            // Update the height with new height.
            if ((rowHeight + difference.Y) >= 20)
            {
                dataGridViewModel.ChangedRowHeight = difference.Y;
                dataGridViewModel.DataTableConfigView.Rows[SelectedRow].Height = Math.Round((rowHeight + difference.Y) / dataGridViewModel.Zoom);
            }
            else
            {
                dataGridViewModel.ChangedRowHeight = dataGridViewModel.MinimumRowHeight - rowHeight;
                dataGridViewModel.DataTableConfigView.Rows[SelectedRow].Height = Math.Round(dataGridViewModel.MinimumRowHeight / dataGridViewModel.Zoom);
            }
            this.visualCollection.Clear();
        }

        // Removes all visuals form the visual collection.
        public void ClearVisualDrawings()
        {
            this.visualCollection.Clear();
        }

        // ----- Protected methods.

        protected override int VisualChildrenCount
        {
            get { return this.visualCollection.Count; }
        }

        /// <summary>
        /// WPF calls this with indexes below VisualChildrenCount to render and hit-test the drawn
        /// line.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            // if required index is less than zero, then throw exception.
            // if required index is not less than collection count, then throw exception.
            if (index < 0 || index >= this.visualCollection.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return this.visualCollection[index];
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // Vertical lines are dragged sideways, so they resize columns; horizontal lines resize
            // rows.
            if (this.lineMode == LineMode.Vertical)
            {
                ChangedSizeOfColumn();
            }
            else
            {
                ChangedSizeOfRow();
            }

            // Resetting both points and the anchor to the origin leaves a zero-length line, so the
            // next drag needs a new SetStartPoints call before its offset means anything.
            SetStartPoints(new Point(0, 0), new Point(0, 0));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Check whether the left mouse button is pressed or not.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (this.lineMode == LineMode.Vertical)
                {
                    this.Cursor = Cursors.SizeWE;
                    // GetPosition(this) is in this element's coordinates, so the anchor given to
                    // SetStartPoints must be in the same space.
                    SetPoints(
                        new Point(e.GetPosition(this).X, this.linePointsPar.StartPoint.Y),
                        new Point(e.GetPosition(this).X, this.linePointsPar.EndPoint.Y));
                }
                else
                {
                    this.Cursor = Cursors.SizeNS;
                    SetPoints(
                        new Point(this.linePointsPar.StartPoint.X, e.GetPosition(this).Y),
                        new Point(this.linePointsPar.EndPoint.X, e.GetPosition(this).Y));
                }
            }
        }

        // ----- Private fields.

        private LineMode lineMode;
        private DataGridViewModel dataGridViewModel;
        private VisualCollection visualCollection;
        /// <summary>
        /// Holds the current endpoints of the guide line; StartPoint also acts as the live drag
        /// position that is compared against oldMousePosition.
        /// </summary>
        private Controls.LinePointsPair linePointsPar;
        private Point oldMousePosition;
        private string selectedColumnName;
    }
}
