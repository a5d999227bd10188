/*
 * Hosts a chart object on a WPF canvas, passes drawing and mouse input to it, and keeps its data
 * hooks in step. The Chart and Data setters connect the chart to a ChartableObject and subscribe
 * to PropertyChanged on the chart and on each series. Those handlers mark the chart dirty and call
 * InvalidateVisual, after which WPF calls OnRender and the chart draws itself. A size change
 * recomputes the padded Viewport and hands it to the chart as its bounding rectangle. Mouse
 * handlers branch on the chart's operation mode (Edit legend drag, Zoom rectangle, Pan) and share
 * refPoint, handleType, beginZoomPoint and the zoom and pan flags from button down through move to
 * up. Chart must be set before the canvas is sized or gets mouse input, because those handlers use
 * it without a null check.
 */
namespace Zenlelio.Micro.Data.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// This subclass of Canvas exists solely because mouse related events are only 
    /// routed to user controls or Canvases; drawing context is not available outside
    /// a subclass of Canvas or UserControl.
    /// </summary>
    public partial class ChartCanvas : Canvas
    {
        /// <summary>
        /// Property : The data to display in the chart
        /// </summary>
        private object data = null;
        /// <summary>
        /// The chart to draw.
        /// </summary>
        private Chart chart = null;
        /// <summary>
        /// Viewport for chart, all chart components are drawn in viewport.
        /// </summary>
        private Rect viewport = Rect.Empty;
        /// <summary>
        ///  Property : Padding on the four sides of the chart, excludes drawing area for chart
        /// </summary>
        private Thickness padding = new Thickness(0);
        /// <summary>
        /// Property : The max size of the viewport
        /// </summary>
        private Size maxViewportSize = new Size();
        /// <summary>
        /// Property : The size of the canvas in the x-axis
        /// </summary>
        private int sizeX = 0;
        /// <summary>
        /// Property : The size of the canvas in the y-axis
        /// </summary>
        private int sizeY = 0;
        /// <summary>
        /// Reference point used for panning, and dragging.
        /// </summary>
        private Point refPoint = new Point(0, 0);
        /// <summary>
        /// Handle type while drag and drop.
        /// </summary>
        private ChartLegendHandleType handleType;
        /// <summary>
        /// Is zoom rectangle is in progress
        /// </summary>
        private bool doZoomRectangle = false;
        /// <summary>
        /// Begin point while zooming.
        /// </summary>
        private Point beginZoomPoint = new Point(0, 0);
        /// <summary>
        /// Is panning is in progress
        /// </summary>
        private bool doPanning = false;

        /// <summary>
        /// Occurs when a property value is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChartCanvas()
        {
            // InitializeComponent attaches the size, mouse and unload handlers declared in the
            // markup, so every input path below depends on this call.
            this.InitializeComponent();
        }

        /// <summary>
        /// The size of the canvas in the x-axis
        /// </summary>
        public int SizeX { get { return this.sizeX; } }

        /// <summary>
        /// The size of the canvas in the y-axis
        /// </summary>
        public int SizeY { get { return this.sizeY; } }

        /// <summary>
        /// Maximum size of the viewport
        /// </summary>
        public Size MaxViewportSize
        {
            get
            {
                return this.maxViewportSize;
            }
            // The setter only stores the value and raises no notification, so listeners learn of a
            // new maximum only through the Viewport notification that comes with it.
            set
            {
                if (this.maxViewportSize != value)
                {
                    this.maxViewportSize = value;
                }
            }
        }

        /// <summary>
        /// Padding on the four sides of the chart, excluded from the drawing area of the chart
        /// </summary>
        public Thickness Padding
        {
            get
            {
                return this.padding;
            }
            // Changing Padding does not recompute a viewport that already exists; the new insets
            // apply at the next Viewport assignment, which the size-changed handler makes on the
            // next resize.
            set
            {
                if (this.padding != value)
                {
                    this.padding = value;
                }
            }
        }

        /// <summary>
        /// Viewport is the drawing space for chart,viewport will be equal to chart view space.
        /// Viewport is taken with respect to padding.
        /// </summary>
        public Rect Viewport
        {
            // The getter fills the cached viewport lazily, and only when it is still empty and
            // both SizeX and SizeY are positive; in every other case it returns the cached value,
            // which starts as Rect.Empty.
            get
            {
                if (this.viewport.IsEmpty && (this.SizeX > 0 && this.SizeY > 0))
                {

                    // If the padding on either axis is larger than the size, a zero rectangle is
                    // stored in place of one with negative width or height. Example: SizeX 15 with
                    // Left 10 and Right 10 gives 15 < 20, so the viewport becomes 0,0,0,0.
                    if (this.SizeX < this.padding.Left + this.padding.Right || this.SizeY <  this.padding.Top + this.padding.Bottom)
                    {
                        this.viewport = new Rect(0, 0, 0, 0);
                    }
                    else
                    {
                        // Example: SizeX 200 and SizeY 100 with padding Left 10, Top 5, Right 10,
                        // Bottom 5 give Rect(10, 5, 180, 90).
                        this.viewport = new Rect(this.padding.Left,
                                             this.padding.Top,
                                             this.SizeX - this.padding.Left - this.padding.Right,
                                             this.SizeY - this.padding.Top - this.padding.Bottom);
                    }
                }

                return this.viewport;
            }

            set
            {
                if (this.viewport != value)
                {
                    // The incoming value is the outer area and is shrunk by the padding. An area
                    // smaller than the padding becomes a zero rectangle, because the WPF Rect
                    // constructor rejects negative width or height.
                    if (value.Width < padding.Left + padding.Right || value.Height < padding.Top + padding.Bottom)
                    {
                        this.viewport = new Rect(0, 0, 0, 0);
                    }
                    else
                    {
                        // Example: value 0,0,200,100 with padding Left 10, Top 5, Right 10, Bottom
                        // 5 gives 10,5,180,90. The same size placed at 20,30 would give a viewport
                        // at 30,35.
                        this.viewport = new Rect(value.Left + padding.Left,
                                             value.Top + padding.Top,
                                             value.Width - padding.Left - padding.Right,
                                             value.Height - padding.Top - padding.Bottom);
                    }

                    // MaxViewportSize only grows. Each axis keeps the larger of the old maximum
                    // and the new viewport, so an old maximum of 300x80 and a new viewport of
                    // 180x90 give 300x90.
                    this.MaxViewportSize = new Size(Math.Max(this.viewport.Width, maxViewportSize.Width),
                                                    Math.Max(this.viewport.Height, maxViewportSize.Height));

                    // This is the only place the canvas raises its own PropertyChanged event.
                    this.OnPropertyChanged("Viewport");
                }
            }
        }

        /// <summary>
        /// Gets / Sets chart
        /// </summary>
        public Chart Chart
        {
            get { return this.chart; }
            set
            {
                // The value must not be null, because it is dereferenced right after assignment.
                // Assigning a chart equal to the current one does nothing, so repeated assignment
                // does not add a second handler.
                if (this.chart == null || !(this.chart.Equals(value)))
                {
                    // Remove subscription for old chart
                    if (this.chart != null)
                    {
                        // Detaching first stops a replaced chart from still causing redraws of
                        // this canvas.
                        this.RemoveDataSourceHandler();
                    }

                    // Set new chart
                    this.chart = value;

                    // Subscribe chart's property change event
                    this.chart.PropertyChanged += Chart_PropertyChanged;

                    // If no data source, set data source to chart.
                    if (this.chart.DataSource == null)
                    {
                        // When the chart has no source yet, it is disposed and then given whatever
                        // Data already holds. This is how a Data value set before Chart reaches
                        // the chart.
                        this.chart.Dispose();
                        this.chart.DataSource = Data;

                        if (this.chart.DataSource != null)
                        {
                            // DataSource must be a ChartableObject here; for any other type the as
                            // cast yields null and reading DataSeriesCollection throws.
                            DataSeriesCollection dataSeriesCollection = (this.chart.DataSource as ChartableObject).DataSeriesCollection;
                            for (int i = 0; i < dataSeriesCollection.Count; i++)
                            {
                                // Each series present at this moment is hooked so that renaming it
                                // refreshes the plot settings and redraws the canvas.
                                dataSeriesCollection[i].PropertyChanged += this.DataSeries_PropertyChanged;
                            }
                        }
                    }
                    else
                    {
                        DataSeriesCollection dataSeriesCollection = (this.chart.DataSource as ChartableObject).DataSeriesCollection;
                        for (int i = 0; i < dataSeriesCollection.Count; i++)
                        {
                            // Add subscription to PropertyChanged event of each series
                            dataSeriesCollection[i].PropertyChanged += this.DataSeries_PropertyChanged;
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets IChartable Data
        /// </summary>
        public object Data
        {
            get { return this.data; }
            set
            {
                // The value is stored even when it is not IChartable or no chart is set yet. In
                // the second case the Chart setter picks it up later.
                this.data = value;
                // Set the data source as ChartableObject (which is sent from Chart Control Creator)
                var chartableObject = value as IChartable;

                // Check whether the data source is null
                if (chartableObject != null && this.chart != null)
                {
                    // Remove subscription for old data model
                    if (this.chart.DataSource != null)
                    {
                        // Handlers are first removed from the old source's series, so those series
                        // no longer reach this canvas and reassigning the same source does not
                        // leave duplicate handlers.
                        DataSeriesCollection dataSeriesCollection = (this.chart.DataSource as ChartableObject).DataSeriesCollection;
                        for (int i = 0; i < dataSeriesCollection.Count; i++)
                        {
                            dataSeriesCollection[i].PropertyChanged -= this.DataSeries_PropertyChanged;
                        }
                    }

                    // The order matches the Chart setter: dispose the chart, assign the new
                    // source, then subscribe to every series it holds.
                    this.chart.Dispose();
                    this.chart.DataSource = chartableObject;

                    if (this.chart.DataSource != null)
                    {
                        DataSeriesCollection dataSeriesCollection = (this.chart.DataSource as ChartableObject).DataSeriesCollection;
                        for (int i = 0; i < dataSeriesCollection.Count; i++)
                        {
                            // Add subscription to PropertyChanged event of each series
                            dataSeriesCollection[i].PropertyChanged += this.DataSeries_PropertyChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets to null the subscription of Chart_PropertyChanged.
        /// </summary>
        public void RemoveDataSourceHandler()
        {
            // Unlike the Unloaded handler, this only detaches handlers and does not dispose the
            // chart. After the call, changes to the chart or its series no longer cause this
            // canvas to redraw.
            if (this.chart != null)
            {
                // Remove subscription for old chart
                this.chart.PropertyChanged -= Chart_PropertyChanged;

                if (this.chart.DataSource != null)
                {
                    DataSeriesCollection dataSeriesCollection = (this.chart.DataSource as ChartableObject).DataSeriesCollection;
                    for (int i = 0; i < dataSeriesCollection.Count; i++)
                    {
                        // Remove subscription for old data model
                        dataSeriesCollection[i].PropertyChanged -= this.DataSeries_PropertyChanged;
                    }
                }
            }
        }
        
        /// <summary>
        /// Renders.
        /// </summary>
        /// <param name="dc">Pointer to drawing context</param>
        protected override void OnRender(DrawingContext dc)
        {
            // Drawing happens only when a chart is set, its source holds at least one series and
            // the canvas is Visible; otherwise nothing is drawn. The chart's DataSource must be a
            // ChartableObject for the count check.
            if (this.chart != null)
            {
                if (this.chart.DataSource != null && (this.chart.DataSource as ChartableObject).DataSeriesCollection.Count != 0)
                {
                    if (this.Visibility == Visibility.Visible)
                    {
                        this.chart.Render(dc);
                        // InitialCustomLegendMode is cleared after the first successful render, so
                        // it is in effect for that first draw only.
                        this.chart.InitialCustomLegendMode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Event handler of 'PropertyChanged' event.
        /// </summary>
        /// <param name="sender">Source that raises the event</param>
        /// <param name="e">PropertyChanged event argument</param>
        void Chart_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change other than NeedsRefresh marks the chart dirty and schedules a
            // render. Changes to NeedsRefresh are ignored here, so setting it does not cause a
            // redraw through this handler.
            Chart chart = sender as Chart;

            if (!e.PropertyName.Equals("NeedsRefresh"))
            {
                chart.IsDirty = true;
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Subscribed PropertyChanged of each dataseries
        /// </summary>
        /// <param name="sender">Source that raises the event</param>
        /// <param name="e">PropertyChanged event argument</param>
        void DataSeries_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only renames are handled. The new name is copied into the chart's plot-settings
            // entry for the series Key so that the next render uses it. For chart types other than
            // the three branches, the canvas is only invalidated.
            if (e.PropertyName.Equals("Name"))
            {
                DataSeries dataSeries = sender as DataSeries;

                // Update the plot settings of data series which are already exist in the chart
                if (this.chart.SelectedChartType == ChartType.CategoryBar ||
                    this.chart.SelectedChartType == ChartType.CategoryLine)
                {
                    // The entry is updated only if the collection already holds the series key; a
                    // series the chart has no settings for is skipped, and the redraw still
                    // follows.
                    if ((this.chart as CategoryChart).GetPlotSettingsCollection().Contains(dataSeries.Key))
                    {
                        (this.chart as CategoryChart).GetPlotSettingsCollection()[dataSeries.Key].Name = dataSeries.Name;
                        (this.chart as CategoryChart).IsDirty = true;
                    }
                }
                else if (this.chart.SelectedChartType == ChartType.StackedBar)
                {
                    if ((this.chart as StackedBarChart).GetPlotSettingsCollection().Contains(dataSeries.Key))
                    {
                        (this.chart as StackedBarChart).GetPlotSettingsCollection()[dataSeries.Key].Name = dataSeries.Name;
                        (this.chart as StackedBarChart).IsDirty = true;
                    }
                }
                else if (this.chart.SelectedChartType == ChartType.XYLineChart)
                {
                    if ((this.chart as XYChart).GetPlotSettingsCollection().Contains(dataSeries.Key))
                    {
                        (this.chart as XYChart).GetPlotSettingsCollection()[dataSeries.Key].Name = dataSeries.Name;
                        (this.chart as XYChart).IsDirty = true;
                    }
                }
                
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Triggers the property changed event.
        /// </summary>
        /// <param name="propName">The changed property name</param>
        private void OnPropertyChanged(string propName)
        {
            // The event is null when nobody has subscribed, so the check avoids a null invocation.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Canvas Size change event handler.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Size changed event argument</param>
        private void CanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Size newSize = e.NewSize;
            // PreviousSize equals default(Size), which is 0x0, on the first layout pass.
            // ChartSizeChangedOnSplitterDrag is therefore set only for later resizes, not for the
            // initial sizing.
            if (e.PreviousSize != default(Size))
            {
                this.chart.ChartSizeChangedOnSplitterDrag = true;
            }
            // The Viewport setter applies the padding, and the padded result becomes the chart's
            // BoundingRect. Example: a 640x480 canvas with padding 10 on every side gives
            // 10,10,620,460.
            this.Viewport = new Rect(0, 0, newSize.Width, newSize.Height);
            this.chart.BoundingRect = this.Viewport;
        }

        /// <summary>
        /// Mouse left button down event handler.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Mouse left button event argument</param>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(this);
            // refPoint is reset at every press, so later drag and pan deltas are measured from the
            // press position.
            this.refPoint = pos;
            // Left Ctrl takes priority when both Ctrl keys are held. The chosen key, or Key.None,
            // is passed to ProcessLeftButtonDown.
            Key leftCtrlKey = Key.None;
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                leftCtrlKey = Key.LeftCtrl;
            }
            else if (Keyboard.IsKeyDown(Key.RightCtrl))
            {
                leftCtrlKey = Key.RightCtrl;
            }

            // Both flags are cleared at every press, so a gesture left unfinished, for example by
            // the mouse leaving, does not carry into the new one.
            this.doZoomRectangle = false;
            this.doPanning = false;

            if (this.chart.OperationMode == ChartOperationModes.Edit)
            {
                // If the handling on left button down is resize or dragging, then call the ProcessMouseMove
                // method to update the handletype for a mouse position.
                ChartSensitiveArea sensitiveArea = this.chart.ProcessLeftButtonDown(pos, leftCtrlKey);
                // On a legend hit, ProcessMouseMove at the press position fills handleType, and
                // the drag in Canvas_MouseMove then uses that handle.
                if (sensitiveArea == ChartSensitiveArea.SensitiveAreaLegend)
                {
                    this.chart.ProcessMouseMove(pos, ref this.handleType);
                }
            }
            else if (chart.OperationMode == ChartOperationModes.Zoom)
            {
                Rect plotRect = chart.PlottingAreaBoundingRect;
                // Inflating by 1 on each side widens a plot area of 50,20,400,300 to
                // 49,19,402,302, so a press on the border line still counts as inside.
                plotRect.Inflate(1, 1);
                if (plotRect.Contains(pos))
                {
                    // If the mouse down pos is in plotarea, start the zoom rectangle.
                    this.chart.BeginZoomRectangle(pos);
                    // beginZoomPoint stays fixed as the anchor corner for the rest of the drag.
                    this.beginZoomPoint = pos;
                    this.doZoomRectangle = true;
                }
            }
            else if (this.chart.OperationMode == ChartOperationModes.Pan)
            {
                Rect plotRect = chart.PlottingAreaBoundingRect;
                plotRect.Inflate(1, 1);
                if (plotRect.Contains(pos))
                {
                    // If the mouse down pos is in plotarea, start panning when the chart is zoomed.
                    if (this.chart.ZoomX >= 1.0 || this.chart.ZoomY >= 1.0)
                    { 
                        doPanning = true;
                    }
                    else
                    {
                        doPanning = false;
                    }
                }
            }

            // The canvas redraws after every press, whatever the mode.
            this.InvalidateVisual();
        }

        /// <summary>
        /// Mouse move event handler.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Mouse event argument</param>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(this);

            if (this.chart.OperationMode == ChartOperationModes.Edit)
            {
                // While hovering, the legend is hit-tested to set handleType and the cursor.
                // handleType is not updated while the button is held, so a drag keeps the handle
                // found at the press or the last hover.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // While mouse move call the ProcessMouseMove for updating the cursor shape depending
                    // on the mouse move in legend area.
                    if (this.chart.ProcessMouseMove(pos, ref this.handleType))
                    {
                        // Change the cursor shape.
                        switch (this.handleType)
                        {
                            case ChartLegendHandleType.MoveCaption:
                            case ChartLegendHandleType.MoveText:
                                this.Cursor = Cursors.SizeAll;
                                break;

                            case ChartLegendHandleType.UpperLeft:
                            case ChartLegendHandleType.LowerRight:
                                this.Cursor = Cursors.SizeNWSE;
                                break;

                            case ChartLegendHandleType.UpperRight:
                            case ChartLegendHandleType.LowerLeft:
                                this.Cursor = Cursors.SizeNESW;
                                break;

                            case ChartLegendHandleType.Left:
                            case ChartLegendHandleType.Right:
                                this.Cursor = Cursors.SizeWE;
                                break;

                            case ChartLegendHandleType.Top:
                            case ChartLegendHandleType.Bottom:
                                this.Cursor = Cursors.SizeNS;
                                break;

                            case ChartLegendHandleType.RowUp:
                            case ChartLegendHandleType.RowDown:
                                this.Cursor = Cursors.SizeNS;
                                break;

                            case ChartLegendHandleType.ColumnLeft:
                            case ChartLegendHandleType.ColumnRight:
                                this.Cursor = Cursors.SizeWE;
                                break;

                            // Any other handle value clears the local cursor, so the inherited
                            // cursor shows again.
                            default:
                                this.Cursor = null;
                                break;
                        }
                    }
                    else
                    {
                        // A miss also clears the cursor, so a resize or move cursor does not
                        // linger after the pointer leaves the legend.
                        this.Cursor = null;
                    }
                }

                // If mouse left button is pressed, then do the drag and drop
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // To resize the legend move or resize.
                    this.chart.ProcessDragAndDrop(this.refPoint, pos, this.handleType);
                    // Moving refPoint after each step means the next ProcessDragAndDrop call
                    // covers only the movement since this event, not since the press.
                    this.refPoint = pos;
                }
            }
            else if (chart.OperationMode == ChartOperationModes.Zoom)
            {
                ChartLegendHandleType hiitTest = default;
                // In zoom mode ProcessMouseMove serves only as a hit test for the cursor; the
                // handle it returns is discarded.
                if (this.chart.ProcessMouseMove(pos, ref hiitTest))
                {
                    // Change the cursor shape.
                    this.Cursor = Cursors.Cross;
                }
                else
                {
                    this.Cursor = null;
                }

                if (e.LeftButton == MouseButtonState.Pressed && this.doZoomRectangle)
                {
                    // The rectangle always runs from the fixed beginZoomPoint to the current
                    // point, not from refPoint, so it grows and shrinks with the pointer.
                    this.chart.ProcessMoveWhileZoomRectangle(this.beginZoomPoint, pos);
                    this.refPoint = pos;
                }
            } 
            else if (this.chart.OperationMode == ChartOperationModes.Pan)
            {
                ChartLegendHandleType hiitTest = default;
                if (this.chart.ProcessMouseMove(pos, ref hiitTest))
                {
                    // Change the cursor shape.
                    this.Cursor = Cursors.Hand;
                }
                else
                {
                    this.Cursor = null;
                }

                if (e.LeftButton == MouseButtonState.Pressed && this.doPanning)
                {
                    // Example: refPoint 100,50 and pos 110,45 give dx 10 and dy -5. refPoint then
                    // becomes 110,45, so the next event gives a delta from there.
                    double dx = pos.X - this.refPoint.X;
                    double dy = pos.Y - this.refPoint.Y;
                    this.chart.ProcessPanning(dx, dy);
                    this.refPoint = pos;
                }
            }

            // The canvas redraws only while the button is held; plain hovering changes only the
            // cursor.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Mouse left button up event handler.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Mouse event argument</param>
        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(this);
            // Both flags are cleared before the chart is told of the release, so later moves do
            // not continue a zoom or pan until the next press. The release reaches the chart in
            // every mode.
            this.doZoomRectangle = false;
            this.doPanning = false;
            this.chart.ProcessLeftButtonUp(pos);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Mouse right button up event handler.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Mouse event argument</param>
        private void Canvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(this);
            // The right-button release goes to the chart with its position, and the canvas then
            // redraws to show any result.
            this.chart.ProcessRightButtonUp(pos);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Mouse leave event handler.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Mouse event argument</param>
        private void Canvas_MouseLeave(object sender, MouseEventArgs e)
        {
            Point pos = e.GetPosition(this);
            // Leaving the canvas ends the gesture on the chart side as if the button were
            // released, but neither clears the zoom and pan flags nor redraws; the flags are
            // cleared at the next press.
            this.chart.ProcessLeftButtonUp(pos);
        }

        /// <summary>
        /// Canvas unloaded event handler.
        /// </summary>
        /// <param name="sender">The source object</param>
        /// <param name="e">Routed event argument</param>
        private void Canvas_Unloaded(object sender, RoutedEventArgs e)
        {
            // On unload the chart is detached and disposed, then the series handlers are removed.
            // The DataSource is read after Dispose, and it must still be a ChartableObject for the
            // cast.
            if (this.chart != null)
            {
                // Remove subscription for old chart
                this.chart.PropertyChanged -= Chart_PropertyChanged;
                this.chart.Dispose();

                // Remove subscription to data series property changed events
                if (this.chart.DataSource != null)
                {
                    DataSeriesCollection dataSeriesCollection = (this.chart.DataSource as ChartableObject).DataSeriesCollection;
                    for (int i = 0; i < dataSeriesCollection.Count; i++)
                    {
                        dataSeriesCollection[i].PropertyChanged -= this.DataSeries_PropertyChanged;
                    }
                }
            }
        }
    }
}
