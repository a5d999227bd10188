/*
 * Outlines the cells of the current chart selection over the grid. With series grouped by columns,
 * each selected column is scanned top to bottom, and each run of consecutive rows whose
 * selected-column list names that column gets one rectangle in the column's color. With series
 * grouped by rows, each selected row in view is scanned left to right, and each run of adjacent
 * selected columns gets one rectangle in a color from the color scheme. The column list of a row
 * is a string split on "::" or "!!". Both scans keep the run state in the shared locals
 * isRecording, top and left.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Windows.Controls;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Draws bounding boxes around the cells that are selected for a chart,
    /// to denote the selection in the DataGrid.
    /// </summary>
    public class DataGridBoundingBoxes
    {
        // Representation for the DataGrid's view.
        private DataGridViewModel dataGridViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridBoundingBoxes"/> class.
        /// </summary>
        /// <param name="dataGridViewModel">The data grid view model class instance.</param>
        public DataGridBoundingBoxes(DataGridViewModel dataGridViewModel)
        {
            this.dataGridViewModel = dataGridViewModel;
        }

        /// <summary>
        /// Draws the bounding boxes.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        public void DrawBoundingBoxes(DrawingContext drawingContext)
        {
            // Without a view model or a chart selection nothing is drawn.
            if (dataGridViewModel == null || dataGridViewModel.ChartTableSelection == null)
            {
                return;
            }

            // The run state is shared by both groupings: isRecording tells whether a run is open,
            // and top and left mark where it began.
            string key;
            bool isRecording = false;
            double height = 0;
            double top = 0;
            double left = 0;

            // Series grouped by columns: one outline per vertical run of selected cells in each
            // selected column.
            if (dataGridViewModel.DataSource == ChartSeriesGroupping.Columns)
            {
                double posY = 0.0;
                double width;
                for (int i = 0; i < dataGridViewModel.ColumnCollection.Count; i++)
                {
                    key = dataGridViewModel.ColumnCollection[i].ColumnName;

                    if (dataGridViewModel.ChartTableSelection.SelectedColumnNames.Contains(key))
                    {
                        SolidColorBrush brush = dataGridViewModel.DataTableConfigView.Columns[key].ColumnColor;
                        // The width is shrunk by 2, and left is moved 1 pixel right, so the
                        // outline sits inside the column; a column at 100 with width 80 gives an
                        // outline from 101 to 179.
                        width = dataGridViewModel.GetColumnWidth(key) - 2;

                        left = dataGridViewModel.ColumnCollection[i].Rectangle.Left + 1;
                        top = 0;

                        Rect rectangle = Rect.Empty;
                        // posY walks down the visible rows from the column's top, adding each
                        // row's own height.
                        posY = dataGridViewModel.ColumnCollection[i].Rectangle.Top;

                        for (int j = 0; j < dataGridViewModel.ColumnCollection[i].ContentOfColumn.Count; j++)
                        {
                            // RowPositon is the first row in view, so j counts cells from the top
                            // of the visible part.
                            height = dataGridViewModel.GetRowHeight(dataGridViewModel.RowPositon + j);

                            string[] stringSeparators = new string[] { "::", "!!" };
                            string[] selectedColumnsInRow = null;

                            // A row that is missing from SelectedRows leaves selectedColumnsInRow
                            // null, which ends any open run.
                            if (dataGridViewModel.ChartTableSelection.SelectedRows.Contains(dataGridViewModel.RowPositon + j))
                            {
                                selectedColumnsInRow = dataGridViewModel.ChartTableSelection.SelectedRows[dataGridViewModel.RowPositon + j].ColumnsNames.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
                            }

                            // The first selected cell of a run records its top; later selected
                            // cells only extend the run, because posY keeps growing.
                            if (selectedColumnsInRow != null && selectedColumnsInRow.Contains(key))
                            {
                                if (isRecording == false)
                                {
                                    isRecording = true;
                                    top = posY;
                                }
                            }
                            else if (isRecording)
                            {
                                // A run is closed at the top of the first unselected cell. With
                                // three selected rows of height 20 starting at y=40, the outline
                                // spans from 40 to 100 and is 60 high.
                                if ((posY - top) > 0)
                                {
                                    rectangle = new Rect(new Point(left, top), new Size(width, posY - top));
                                    drawingContext.DrawRectangle(null, new Pen(brush, 1), rectangle);
                                }

                                top = 0;
                                isRecording = false;
                            }

                            posY += height;
                        }

                        // A run still open after the last cell ends at the column bottom;
                        // resetting isRecording keeps it from reaching into the next column.
                        if (isRecording)
                        {
                            rectangle = new Rect(new Point(left, top), new Size(width, posY - top));
                            drawingContext.DrawRectangle(null, new Pen(brush, 1), rectangle);
                            isRecording = false;
                        }
                    }
                }

                return;
            }

            // Series grouped by rows: one outline per horizontal run of selected columns in each
            // selected row in view.
            double filledWidth = 0;
            int selectedRowsCount = -1;
            double emHeight;
            // Walks the rows in view; height collects the heights of the rows above k and gives
            // row k's offset from the column tops.
            for (int k = dataGridViewModel.RowPositon; k < dataGridViewModel.RowPositon + dataGridViewModel.RowsCount; k++)
            {
                emHeight = dataGridViewModel.GetRowHeight(k);

                if (dataGridViewModel.ChartTableSelection.SelectedRows.Contains(k))
                {
                    filledWidth = 0;

                    // Starts at -1, so the first selected row in view takes entry 0 of the color
                    // scheme, the second takes entry 1, and so on; rows above RowPositon are not
                    // counted.
                    selectedRowsCount++;
                    int indexOfColorInColorScheme = selectedRowsCount;

                    var chartColor = new SolidColorBrush(dataGridViewModel.DataTableConfigView.ColorScheme[indexOfColorInColorScheme]);

                    // A frozen brush cannot change, so the renderer need not track it.
                    if (chartColor.CanFreeze)
                    {
                        chartColor.Freeze();
                    }

                    for (int j = 0; j < dataGridViewModel.ColumnCollection.Count; j++)
                    {
                        key = dataGridViewModel.ColumnCollection[j].ColumnName;

                        string[] stringSeparators = new string[] { "::", "!!" };
                        string[] selectedColumnsInRow = dataGridViewModel.ChartTableSelection.SelectedRows[k].ColumnsNames.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);

                        if (selectedColumnsInRow.Contains(key))
                        {
                            if (isRecording == false)
                            {
                                isRecording = true;
                                // The outline starts 1 pixel inside the cell, at the column top
                                // plus the heights of the rows above.
                                top = dataGridViewModel.ColumnCollection[j].Rectangle.Top + height + 1;
                                left = dataGridViewModel.ColumnCollection[j].Rectangle.Left + 1;
                            }

                            // The full widths of adjacent selected columns are added up; two
                            // selected neighbours of 80 and 60 give 140, drawn 138 wide after the
                            // 2-pixel inset.
                            filledWidth += dataGridViewModel.ColumnCollection[j].Rectangle.Width;
                        }
                        else if (isRecording)
                        {
                            // An unselected column closes the run; an outline 2 or fewer pixels
                            // wide is skipped.
                            if ((filledWidth - 2) > 0)
                            {
                                Rect rectangle = new Rect(new Point(left, top), new Size(filledWidth - 2, emHeight - 2));
                                drawingContext.DrawRectangle(null, new Pen(chartColor, 1), rectangle);
                            }

                            isRecording = false;
                            filledWidth = 0;
                        }
                    }

                    // A run that reaches the last column is closed here, before the next row
                    // starts.
                    if (isRecording)
                    {
                        Rect rectangle = new Rect(new Point(left, top), new Size(filledWidth - 2, emHeight - 2));
                        drawingContext.DrawRectangle(null, new Pen(chartColor, 1), rectangle);
                        isRecording = false;
                    }

                    // Both branches add the row height, so the offset stays right for selected
                    // rows that follow unselected ones.
                    height += emHeight;
                }
                else
                {
                    height += emHeight;
                }
            }
        }
    }
}
