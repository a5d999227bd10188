/*
 * Keeps one grid column's visible slice: its rectangle on screen, the raw values of the rows in
 * view and one FormattedText per value. The constructor reads the column's settings and values
 * through the view model and builds the texts with UpdateColumnContent; RoundColumn rebuilds them
 * with a fixed decimal pattern instead. DrawColumn paints the background, the selection highlights
 * and the texts row by row, using the view model's row heights. ChangePosition and ChangeSize move
 * or widen the rectangle, and HitTest, OrdinalNumberOfCell and IndexOfSelectedCell turn a mouse
 * point into a column or a cell. Cell i always stands for table row RowPositon + i.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Custom uniqe class that represents single column of a table.
    /// </summary>
    public class DataGridColumn
    {
        private Rect rectangle;
        private string caption;
        private string columnName;
        private HorizontalAlignment alignment;
        private Type dataType;
        /// <summary>
        /// One formatted text per value in columnValues, in the same order; both lists hold only
        /// the rows in view.
        /// </summary>
        private List<FormattedText> contentOfColumn = new List<FormattedText>();
        /// <summary>
        /// Raw cell values, kept so the texts can be rebuilt with other formatting without reading
        /// the table again.
        /// </summary>
        private List<object> columnValues = new List<object>();
        private Brush selectedBrushBackground;
        private DataGridViewModel dataGridViewModel;
        private SolidColorBrush columnColor;
        private Brush textBrush;

        /// <summary>
        /// Constructor of column takes the caption and parameters of the column from the column view of the view model.
        /// The unit of the column is added to the caption in brackets.
        /// r is the rectangle where the column needs to be drawn.
        /// Null is rendered as empty string,
        /// double and int values are formatted with the column's number format.
        /// </summary>        
        public DataGridColumn(string columnName, Rect r, DataGridViewModel dataGridViewModel)
        {
            // The rectangle is taken as given; its height is the sum of the visible row heights
            // worked out by the caller.
            rectangle = r;            
            dataType = dataGridViewModel.DataTableConfigView.Columns[columnName].DataType;
            columnColor = dataGridViewModel.DataTableConfigView.Columns[columnName].ColumnColor;
            caption = dataGridViewModel.DataTableConfigView.Columns[columnName].ColumnCaption;
            textBrush = dataGridViewModel.TextBrush;
            selectedBrushBackground = dataGridViewModel.CellSelectedBackground;

            // A non-empty unit is appended to the caption in brackets with no space, so caption
            // "Mass" with unit "kg" becomes "Mass[kg]".
            string decorator = dataGridViewModel.DataTableConfigView.Columns[columnName].ColumnUnit;

            if (!string.IsNullOrEmpty(decorator))
            {
                decorator = "[" + decorator + "]";
                Caption += decorator;
            }

            this.columnName = columnName;
            alignment = dataGridViewModel.DataTableConfigView.Columns[columnName].Justification;
            contentOfColumn.Clear();
            this.dataGridViewModel = dataGridViewModel;
            // The values are fetched by the column's index among the table's column keys, not by
            // its name.
            int column = dataGridViewModel.DataTableAccessView.GetColumnKeys().IndexOf(columnName);

            FormattedText ftCell = null;
            // Rows past the end of the table are skipped, so near the bottom the column holds
            // fewer cells than RowsCount.
            for (int row = dataGridViewModel.RowPositon; row < dataGridViewModel.RowsCount + dataGridViewModel.RowPositon; row++)
            {
                // A null placeholder is added for each value; UpdateColumnContent then clears the
                // list and fills it with real texts.
                if (row < dataGridViewModel.DataTableAccessView.RowCount) 
                {
                    columnValues.Add(dataGridViewModel.DataTableAccessView.GetValue(row, column));
                    contentOfColumn.Add(ftCell);
                }
            }
            
            // Called only after the view model is stored, because UpdateColumnContent reads the
            // column settings through it.
            UpdateColumnContent();
        }

        /// <summary>
        /// Gets the rectangle that is the outline of a column.
        /// </summary>
        /// <value>
        /// The rectangle of the column.
        /// </value>
        public Rect Rectangle
        {
            get
            {
                return rectangle;
            }
        }

        /// <summary>
        /// Gets or sets the column caption.
        /// </summary>
        /// <value>
        /// The column caption.
        /// </value>
        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        /// <value>
        /// The name of the column.
        /// </value>
        public string ColumnName
        {
            get
            {
                return columnName;
            }
            set
            {
                columnName = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the type of the column.
        /// </summary>
        /// <value>The type of the column.</value>
        public Type DataType
        {
            get
            {
                return dataType;
            }
            
            set
            {
                dataType = value;
            }
        }

        /// <summary>
        /// Gets or sets the content of the column.
        /// </summary>
        /// <value>
        /// The content of the column.
        /// </value>
        public List<FormattedText> ContentOfColumn
        {
            get
            {
                return contentOfColumn;
            }
            
            set
            {
                contentOfColumn = value;
            }
        }

        /// <summary>
        /// Gets or sets the column allignment.
        /// </summary>
        /// <value>
        /// The column allignment.
        /// </value>
        public HorizontalAlignment Alignment
        {
            get
            {
                return alignment;
            }
            
            set
            {
                alignment = value;
            }
        }

        /// <summary>
        /// Gets or sets the column color.
        /// </summary>
        /// <value>
        /// The column color.
        /// </value>
        public SolidColorBrush ColumnColor
        {
            get
            {
                return columnColor;
            }
            
            set
            {
                columnColor = value;
            }
        }

        /// <summary>
        /// Hits the test for mouse click event.
        /// </summary>
        /// <param name="p">The Point where the mouse click event is raised.</param>
        /// <returns>Specific column</returns>
        public DataGridColumn HitTest(Point p)
        {
            // Rect.Contains counts the edges, so a point on the border shared with the next column
            // also hits this one.
            if (rectangle.Contains(p))
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// Ordinals the number of cell in row.
        /// </summary>
        /// <param name="p">The point.</param>
        /// <returns>Order number of cell</returns>
        public int OrdinalNumberOfCell(Point p)
        {
            int posn;
            // Each row has its own height from the view model, as in DrawColumn; the rows are
            // walked from the top of the rectangle until one reaches below the point.
            double bottom = rectangle.TopLeft.Y;
            for (posn = 0; posn < contentOfColumn.Count; posn++)
            {
                bottom += dataGridViewModel.GetRowHeight(dataGridViewModel.RowPositon + posn); // line height
                if (p.Y < bottom)
                {
                    break;
                }
            }
            return posn;
        }

        /// <summary>
        /// Draws the column with the drawing context of the main window.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        public void DrawColumn(DrawingContext drawingContext)
        {
            // Brings the text and selection brushes up to date with the view model before anything
            // is drawn.
            UpdateBrushes();
            double height = 0;
            double top = 0;
            double left = 0;
            Rect selected;
            Point p = new Point(0, 0);
            // The same brush marks cells in the chart selection and cells linked from the chart.
            SolidColorBrush freezedMappedChartSelectionBrush = dataGridViewModel.CellSelectedNewDataSource;

            drawingContext.DrawRectangle(dataGridViewModel.BackgroundBrush, null, rectangle);
            string[] stringSeparators = new string[] { "::", "!!" };

            // With no rows in the table only the empty background is drawn.
            if (dataGridViewModel.DataTableConfigView.Rows.Count == 0)
            {
                return;
            }

            for (int i = 0; i < contentOfColumn.Count; i++)
            {
                // Drawing stops at the last row of the table.
                if (dataGridViewModel.RowPositon + i >= dataGridViewModel.DataTableConfigView.Rows.Count)
                {
                    return;
                }

                Brush brush = null;
                double rowHeight = dataGridViewModel.GetRowHeight(dataGridViewModel.RowPositon + i);

                // Chart-selected cells get the chart brush first; an ordinary cell selection below
                // may override it.
                if (dataGridViewModel.ChartTableSelection != null && dataGridViewModel.ChartTableSelection.SelectedColumnNames.Contains(columnName)
                    && dataGridViewModel.ChartTableSelection.SelectedRows.ContainsItemWithRowColumnName(i + dataGridViewModel.RowPositon, columnName))
                {
                    brush = freezedMappedChartSelectionBrush;
                }

                // A row's selected cells are listed as column keys split on "::" or "!!"; a match
                // paints the cell with the selection background.
                if (dataGridViewModel.DataTableConfigView.Rows[i + dataGridViewModel.RowPositon].IsAnyColumnSelected)
                {
                    string[] columns = dataGridViewModel.DataTableConfigView.Rows[i + dataGridViewModel.RowPositon].SelectedColumnKeys.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string item in columns)
                    {
                        if (item.Equals(ColumnName))
                        {
                            brush = selectedBrushBackground;
                            break;
                        }
                    }
                }

                // Cells that are chart-selected and whose series is picked in the chart take the
                // chart brush back over the cell selection. With columns grouping the series is
                // matched by column name, with rows grouping by the row number as text.
                if (dataGridViewModel.ChartTableSelection != null && dataGridViewModel.ChartTableSelection.SelectedColumnNames.Contains(columnName)
                    && dataGridViewModel.ChartTableSelection.SelectedRows.ContainsItemWithRowColumnName(i + dataGridViewModel.RowPositon, columnName))
                {
                    if ((dataGridViewModel.SelectedSourceDataItemsFromChart != null && dataGridViewModel.DataSource == ChartSeriesGroupping.Columns && dataGridViewModel.SelectedSourceDataItemsFromChart.Contains(columnName))
                        || (dataGridViewModel.SelectedSourceDataItemsFromChart != null && dataGridViewModel.DataSource == ChartSeriesGroupping.Rows && dataGridViewModel.SelectedSourceDataItemsFromChart.Contains((i + dataGridViewModel.RowPositon).ToString())))
                    {
                        brush = freezedMappedChartSelectionBrush;
                    }
                }

                // The highlight fills the whole cell, full column width and the row's own height.
                if (brush != null)
                {
                    selected = new Rect(new Point(rectangle.X, rectangle.Y + height), new Size(rectangle.Width, rowHeight));
                    drawingContext.DrawRectangle(brush, null, selected);
                }

                // Text is inset 5 pixels from the side it is aligned to.
                if (alignment == HorizontalAlignment.Left)
                {
                    left = rectangle.X + 5;
                }
                else if (alignment == HorizontalAlignment.Center)
                {
                    // Text at least 10 pixels narrower than the column is centred; wider text
                    // falls back to the left inset, so its start stays visible.
                    if (contentOfColumn[i].Width >= (rectangle.Width - 10))
                    {
                        left = rectangle.X + 5;
                    }
                    else
                    {
                        left = rectangle.X + (rectangle.Width / 2) - (contentOfColumn[i].Width / 2);
                    }
                }
                else if (alignment == HorizontalAlignment.Right)
                {
                    // Right-aligned text narrower than the column less 5 ends 5 pixels from the
                    // right edge; wider text starts at the left inset instead.
                    if (contentOfColumn[i].Width > (rectangle.Width - 5))
                    {
                        left = rectangle.X + 5;
                    }
                    else
                    {
                        left = rectangle.Right - 5 - contentOfColumn[i].Width;
                    }
                }

                // Text is centred vertically in its row: a 20-high row with 14-high text puts it 3
                // pixels below the row top.
                top = rectangle.Y + height + ((rowHeight - contentOfColumn[i].Height) / 2);
                p = new Point(left, top);
                height += rowHeight;
                drawingContext.DrawText(contentOfColumn[i], p);
            }
        }

        /// <summary>
        /// Changes the position of the column.
        /// Its used when column is draged or to fit the columns;
        /// </summary>
        /// <param name="x">The x.</param>
        public void ChangePosition(double x)
        {
            // Only X moves; the cell texts are placed from the rectangle each time they are drawn.
            rectangle.X = rectangle.X + x;
        }

        /// <summary>
        /// Changes the size of the column.
        /// </summary>
        /// <param name="x">The x change.</param>
        public void ChangeSize(double x)
        {
            // The wrap width of every cell text changes by the same amount, so the 10-pixel
            // padding set when the texts were built is kept.
            rectangle.Width = rectangle.Width + x;

            foreach (FormattedText item in contentOfColumn)
            {
                item.MaxTextWidth += x;
            }
        }

        /// <summary>
        /// Rounds the column to selected round.
        /// If value is negative then the column is left unchanged.
        /// </summary>
        /// <param name="round">The round.</param>
        public void RoundColumn(int round)
        {
            // A negative round leaves the texts as they are.
            if (round <= -1)
            {
                return;
            }

            // The pattern is "0." followed by one "0" per decimal digit, so round 2 gives "0.00";
            // round 0 gives an empty pattern, which .NET formats like the general format.
            string numberDecimalDigits = string.Empty;
            if (round > 0)
            {
                numberDecimalDigits = "0.";
            }

            for (int i = 0; i < round; i++)
            {
                numberDecimalDigits += "0";
            }

            contentOfColumn.Clear();
            double val;
            for (int i = 0; i < columnValues.Count; i++)
            {
                string content;
                
                try
                {
                    // DBNull values are shown as empty cells.
                    if (System.DBNull.Value.Equals(columnValues[i]))
                    {
                        content = string.Empty;
                    }
                    else
                    {
                        Type dataType = columnValues[i].GetType();
                        // Only double values are rounded, away from zero at the midpoint: 2.345
                        // with round 2 becomes 2.35 and shows as "2.35". Ints and other types keep
                        // their ToString text.
                        if (dataType == typeof(double))
                        {
                            val = Convert.ToDouble(columnValues[i]);

                            if (round >= 0)
                            {
                                val = Math.Round(val, round, MidpointRounding.AwayFromZero);
                            }

                            content = val.ToString(numberDecimalDigits);                            
                        }
                        else
                        {
                            content = columnValues[i].ToString();
                        }
                    }
                }
                catch (Exception)
                {
                    content = string.Empty;
                }

                // Unlike UpdateColumnContent, these texts get no maximum height.
                FormattedText text = new FormattedText(content, System.Globalization.CultureInfo.CurrentCulture,
                                        FlowDirection.LeftToRight, dataGridViewModel.TypeFace, dataGridViewModel.FontSize, textBrush);
                text.MaxTextWidth = rectangle.Width - 10;
                contentOfColumn.Add(text);
            }
        }

        /// <summary>
        /// Return selected cell in column. 
        /// </summary>
        /// <param name="pt">The mouse OnClick event point.</param>
        /// <returns>Index of the selected cell</returns>
        public int IndexOfSelectedCell(Point pt)
        {
            double currentTop = 0;
            double currentBottom = 0;
            double height = 0;
            int index = 0;
            // currentTop starts at the heights of all rows above RowPositon added together, so
            // pt.Y is measured from the top of table row 0, not from the column's rectangle.
            for (int i = 0; i < dataGridViewModel.RowPositon; i++)
            {
                currentTop += dataGridViewModel.GetRowHeight(i);
            }

            // A point on the boundary between two rows matches the upper one, because the upper
            // row is tested first.
            for (int i = 0; i < contentOfColumn.Count; i++)
            {
                height = dataGridViewModel.GetRowHeight(dataGridViewModel.RowPositon + i);
                currentBottom = currentTop + height;

                if (pt.Y >= currentTop && pt.Y <= currentBottom)
                {
                    index = i + dataGridViewModel.RowPositon;
                    break;
                }

                currentTop += height;
            }

            // Returns an absolute table row index, or 0 when no row in view contains the point.
            return index;
        }

        /// <summary>
        /// Updates the column content.
        /// </summary>
        public void UpdateColumnContent()
        {
            DataTableColumnView columnView = dataGridViewModel.DataTableConfigView.Columns[this.ColumnName];
            // The invariant number format is cloned, so the column's decimal digits and separators
            // can be set without touching the shared culture.
            System.Globalization.NumberFormatInfo numberFormat = (System.Globalization.NumberFormatInfo)System.Globalization.CultureInfo.InvariantCulture.NumberFormat.Clone();
            numberFormat.NumberDecimalDigits = columnView.Round; 
            numberFormat.NumberDecimalSeparator = columnView.DecimalSeparator;
            numberFormat.NumberGroupSeparator = columnView.ThousandsSeparator;

            contentOfColumn.Clear();

            for (int i = 0; i < columnValues.Count; i++)
            {
                string content;

                try
                {
                    if (System.DBNull.Value.Equals(columnValues[i]))
                    {
                        content = string.Empty;
                    }
                    else
                    {
                        Type dataType = columnValues[i].GetType();
                        // Ints and doubles are formatted with "n", which groups thousands: 1234.5
                        // with round 2, decimal separator "," and thousands separator "." shows as
                        // "1.234,50". For an int the decimal digits are set to 0.
                        if (dataType == typeof(double) || dataType == typeof(int))
                        {
                            double val = Convert.ToDouble(columnValues[i]);
                            if (dataType == typeof(int))
                            {
                                numberFormat.NumberDecimalDigits = 0;
                            }

                            // A failed conversion or format lands in the catch below and leaves
                            // the cell empty.
                            content = val.ToString("n", numberFormat);
                        }
                        else
                        {
                            content = columnValues[i].ToString();
                        }
                    }
                }
                catch (Exception)
                {
                    content = string.Empty;
                }

                FormattedText text = new FormattedText(content, System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, dataGridViewModel.TypeFace, dataGridViewModel.FontSize, textBrush);
                text.MaxTextWidth = rectangle.Width - 10;

                // A text is capped at its row's height only when that row exists in the table.
                if (dataGridViewModel.DataTableConfigView.Rows.Count > dataGridViewModel.RowPositon + i)
                {
                    text.MaxTextHeight = dataGridViewModel.DataTableConfigView.Rows[dataGridViewModel.RowPositon + i].Height;
                }

                contentOfColumn.Add(text);
            }
        }

        /// <summary>
        /// Brushes are compared by reference, so the texts are rewritten only when the view model
        /// hands out a different brush object.
        /// </summary>
        private void UpdateBrushes()
        {
            // The existing texts are recoloured in place rather than rebuilt.
            if (textBrush != dataGridViewModel.TextBrush)
            {
                textBrush = dataGridViewModel.TextBrush;

                for (int i = 0; i < contentOfColumn.Count; i++)
                {
                    contentOfColumn[i].SetForegroundBrush(textBrush);
                }
            }
            
            if (selectedBrushBackground != dataGridViewModel.CellSelectedBackground)
            {
                selectedBrushBackground = dataGridViewModel.CellSelectedBackground;
            }
        }
    }
}
