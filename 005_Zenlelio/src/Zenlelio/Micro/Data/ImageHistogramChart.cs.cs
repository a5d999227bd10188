/*
 * Draws one or more histogram series as filled step outlines inside a plotting area, with a
 * horizontal value axis and a vertical count axis, and drives zooming, panning and two measurement
 * tools (a picker and an X caliper) from mouse events. Data enters through
 * ProcessChartableDataCore: the first data series supplies the bin X values, each later series
 * becomes a HistogramPlotSettings of BinItems, empty edge bins are optionally trimmed, and the
 * axes are then refreshed from the result. RenderCore draws the frame, the axes, the bars through
 * either the linear or the log-binning path, and then the active tool or guide line. The mouse
 * handlers, the drawing code and the tools share PlottingArea, PanTransform, ZoomX/ZoomY,
 * currentMeasurementTool, currentMeasureToolPos and isMoving. Every pixel-to-value conversion in
 * the class subtracts PlottingAreaBoundingRect.Left and PanTransform.X before asking the x-axis
 * for a value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Represents a histogram chart
    /// </summary>
    public class ImageHistogramChart : Chart
    {
        #region Private Members 

        private const bool showMeasureValue = true;
        /// <summary>
        /// Lower bound, in pixels, for a drawn bar. Both drawing paths raise the computed bin width
        /// to this value before working out how many bins must share one bar, so a narrow plot
        /// merges bins instead of drawing sub-pixel bars.
        /// </summary>
        private const double minBinWidth = 2.0;
        /// <summary>
        /// As a constant true, DrawHistogram always takes its grouping path; the block it guards
        /// holds all of that method's drawing code.
        /// </summary>
        private const bool doOptimization = true;


        /// <summary>
        /// Both axes are built for the histogram chart type. The constructor then fixes their
        /// orientation and edge, and RecalculatesAreaRectangles later positions them from
        /// PlottingArea.
        /// </summary>
        private HistogramAbscissaAxis xAxis = new HistogramAbscissaAxis(ChartType.Histogram);
        private OrdinateAxis yAxis = new OrdinateAxis(ChartType.Histogram);

        /// <summary>
        /// The bins width
        /// </summary>
        private int binSize;

        /// <summary>
        /// The area of the x-axis.
        /// </summary>
        private Rect xAxisArea = Rect.Empty;

        /// <summary>
        /// The area of the y-axis.
        /// </summary>
        private Rect yAxisArea = Rect.Empty;

        /// <summary>
        /// A flag indicating whether the chart uses log scale
        /// </summary>
        private bool isLogBinning;

        /// <summary>
        /// Flag to indicate that the view is zoomed
        /// </summary>
        private bool isZoomed;

        /// <summary>
        /// Flag to indicate that the user is moving a measurement tool.
        /// </summary>
        private bool isMoving;

        /// <summary>
        /// The current measured value on X axix
        /// </summary>
        private double currentMeasureValueX;

        /// <summary>
        /// The measurement mode
        /// </summary>
        private ChartMeasurementMode measurementMode = ChartMeasurementMode.Normal;

        /// <summary>
        /// The measurement tool
        /// </summary>
        private ChartMeasurementTool currentMeasurementTool = null;

        /// <summary>
        /// The position where the measurement tool has been created
        /// </summary>
        private Point currentMeasureToolPos = new Point();

        /// <summary>
        /// The position of the mouse
        /// </summary>
        private Point currentMousePos = new Point();

        #endregion

        #region Constructs a new Instance

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageHistogramChart"/> class.
        /// </summary>
        /// <param name="rc">The containing rectangle.</param>
        public ImageHistogramChart(Rect rc)
            : base(rc)
        {
            // Custom editing is switched off and the axes are pinned: x horizontal along the
            // bottom, y vertical along the left. This matches the start and end points that
            // RecalculatesAreaRectangles gives them.
            InternalCanCustom = false;
            IsCustom = false;
            ChType = ChartType.Histogram;
            xAxis.Orientation = AxisOrientation.Horizontal;
            xAxis.LinePosition = AxisLinePosition.Bottom;
            yAxis.Orientation = AxisOrientation.Vertical;
            yAxis.LinePosition = AxisLinePosition.Left;
            currentMeasurementTool = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the collection of Histogram plot settings.
        /// </summary>
        public PlotSettingsCollection PlotSettingsCollection
        {
            get
            {
                // The backing collection is created on first read, so this property never returns
                // null, even before any data has been processed.
                if (ChartPlotSettingsCollection == null)
                {
                    ChartPlotSettingsCollection = new PlotSettingsCollection();
                }

                return ChartPlotSettingsCollection;
            }
        }

        /// <summary>
        /// Gets or sets the x axis.
        /// </summary>
        public HistogramAbscissaAxis XAxis
        {
            get
            {
                return xAxis;
            }

            set
            {
                xAxis = value;
            }
        }

        /// <summary>
        /// Gets or sets the y axis.
        /// </summary>
        public OrdinateAxis YAxis
        {
            get
            {
                return yAxis;
            }

            set
            {
                yAxis = value;
                OnPropertyChanged("YAxis");
            }
        }

        /// <summary>
        /// Gets or sets the width of the single Bin (measured in picxels)
        /// </summary>
        public int BinSize
        {
            // DrawHistogram divides this value by the x-axis range (MaxValue - MinValue + 1) and
            // scales the result by the axis length in pixels and ZoomX, so it acts as a width in
            // x-axis value units. With MinValue 0, MaxValue 255, BinSize 1 and a 512 px axis, each
            // bar is 2 px wide. DrawHistogramWithLogBinning does not read it.
            get
            {
                return binSize;
            }

            set
            {
                binSize = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the histogram uses logaritmic scale on X axis.
        /// </summary>
        public bool IsLogBinning
        {
            get { return isLogBinning; }

            set
            {
                // The x-axis scale type is switched together with the flag. When set through this
                // property, RenderCore's choice between DrawHistogram and
                // DrawHistogramWithLogBinning stays in step with the axis pixel mapping.
                isLogBinning = value;

                if (isLogBinning == true)
                {
                    xAxis.ScaleType = ChartScaleType.Logarithmic;
                }
                else
                {
                    xAxis.ScaleType = ChartScaleType.Linear;
                }
            }
        }

        /// <summary>
        /// Gets or sets the measurement mode.
        /// </summary>
        public ChartMeasurementMode MeasurementMode
        {
            get
            {
                return measurementMode;
            }

            set
            {
                // The tool is discarded whenever the current mode is Normal or the new mode
                // differs from it; setting the same non-Normal mode again keeps the current tool.
                // Discarding also zeroes the pending tool position, which recomputes
                // CurrentMeasureValueX for pixel 0. It then raises CheckIsMeasurementValid so
                // listeners re-check whether a measurement exists.
                if (measurementMode == ChartMeasurementMode.Normal || measurementMode != value)
                {
                    currentMeasurementTool = null;
                    SetCurrentMeasureToolPos(new Point(0, 0));
                    OnPropertyChanged("CheckIsMeasurementValid");
                }

                measurementMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the measurement tool.
        /// </summary>
        public ChartMeasurementTool MeasurementTool
        {
            get
            {
                return currentMeasurementTool;
            }

            set
            {
                this.currentMeasurementTool = value;
            }
        }

        /// <summary>
        /// Gets or sets the legend typeface font.
        /// </summary>
        public TypefaceFont LegendTypefaceFont
        {
            get { return LegendContainer.LegendTypefaceFont; }
            set { LegendContainer.LegendTypefaceFont = value; }
        }

        /// <summary>
        /// Gets or sets the current measure value.
        /// </summary>
        /// <value>The current measure value.</value>
        public double CurrentMeasureValueX
        {
            get { return currentMeasureValueX; }
            set
            {
                // Change notification is raised only when the value actually differs, so setting
                // the same value twice raises a single notification.
                if (this.currentMeasureValueX != value)
                {
                    currentMeasureValueX = value;
                    OnPropertyChanged("CurrentMeasureValueX");
                }
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Handles the mouse left button up.
        /// </summary>
        /// <param name="pt">The mouse point.</param>
        /// <param name="isInZoomMode">is ine zoom mode.</param>
        public void ProcessHistogramLeftButtonUp(Point pt, bool isInZoomMode)
        {
            // In zoom mode, a release inside the chart's Rect applies the dragged ZoomRect and
            // marks the view as zoomed. A release outside discards the rectangle without zooming.
            // The release also ends a tool drag by clearing isMoving, which RenderCore uses to
            // choose the moving draw style for the picker or caliper.
            if (isInZoomMode)
            {
                if (Rect.Contains(pt))
                {
                    // An empty rectangle, such as a click without a drag, returns here and leaves
                    // both ZoomRect and isMoving as they are.
                    if (ZoomRect.IsEmpty)
                    {
                        return;
                    }

                    ProcessHistogramZoomRectangle(ZoomRect);
                    isZoomed = true;
                }

                ZoomRect = Rect.Empty;
            }

            isMoving = false;
        }

        /// <summary>
        /// Handles the mouse right button up.
        /// </summary>
        /// <param name="pt">The mouse point.</param>
        public void ProcessHistogramRightButtonUp(Point pt)
        {
            // A right-click undoes a zoom. EndHistogramZoomRectangle resets the zoom to 1:1 only
            // when the point is inside PlottingArea, so isZoomed stays true exactly when the click
            // fell outside and nothing was reset.
            if (isZoomed)
            {
                ZoomRect = Rect.Empty;
                EndHistogramZoomRectangle(pt);
                isZoomed = !PlottingArea.Contains(pt);
            }

            isMoving = false;
        }
        /// <summary>
        /// Called when [mouse move while zoomRectangle].
        /// </summary>
        /// <param name="pointBegin">The point begin.</param>
        /// <param name="pointEnd">The point end.</param>
        public void ProcessHistogramMouseMoveWhileZoomRectangle(Point pointBegin, Point pointEnd)
        {
            // With no series there is nothing to zoom, and ZoomRect keeps its previous value.
            if (ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            double left = pointBegin.X;
            double top = pointBegin.Y;
            double right = pointEnd.X;
            double bottom = pointEnd.Y;

            // The two drag points can come in any order, so they are swapped until left and top
            // are the smaller coordinates. For example, dragging from (300, 50) to (100, 200)
            // gives left 100, right 300, top 50 and bottom 200.
            if (left > right)
            {
                double tmp = left;
                left = right;
                right = tmp;
            }

            if (top > bottom)
            {
                double tmp = top;
                top = bottom;
                bottom = tmp;
            }


            // Do not allow to draw outside
            if (left < PlottingArea.Left)
            {
                left = PlottingArea.Left;
            }

            if (top < PlottingArea.Top)
            {
                top = PlottingArea.Top;
            }

            if (right > PlottingArea.Right)
            {
                right = PlottingArea.Right;
            }

            if (bottom > PlottingArea.Bottom)
            {
                bottom = PlottingArea.Bottom;
            }

            // After clamping, left can exceed right (or top exceed bottom) when both points lie
            // beyond the same edge. Math.Max keeps such a size at zero, because a WPF Rect throws
            // on a negative width or height.
            ZoomRect = new Rect(left, top, Math.Max(right - left, 0.0), Math.Max(bottom - top, 0.0));
        }

        /// <summary>
        /// Beginning of the rectangle zooming sequence
        /// </summary>
        /// <param name="pt">The mouse position</param>
        public void BeginHistogramZoomRectangle(Point pt)
        {
            if (!PlottingArea.Contains(pt))
            {
                return;
            }
        }

        /// <summary>
        /// Processes the zoom rectangle.
        /// </summary>
        /// <param name="zoomRect">The zoom rect.</param>
        public void ProcessHistogramZoomRectangle(Rect zoomRect)
        {
            // When there are no series, or the rectangle is empty or has zero width and zero
            // height, the zoom is left unchanged.
            if ((ChartPlotSettingsCollection.Count == 0) || zoomRect.IsEmpty || ((zoomRect.Width == 0) && (zoomRect.Height == 0)))
            {
                return;
            }

            Rect zoomedRect = zoomRect;

            // The rectangle grows by one pixel on every side before the ratios are taken, which
            // also keeps a zero-width or zero-height drag from dividing by zero. Example: a 98 x
            // 48 drag inside a 400 x 300 plotting area becomes 100 x 50, giving ratios 4 and 6.
            zoomedRect.Inflate(1.0, 1.0);
            double ratioWidth = PlottingArea.Width / zoomedRect.Width;
            double ratioHeight = PlottingArea.Height / zoomedRect.Height;

            Point centerRect = new Point(PlottingArea.Left + (PlottingArea.Width / 2.0), PlottingArea.Top + (PlottingArea.Height / 2.0));
            // The new rectangle's centre is taken with the current pan removed, and dX/dY is its
            // distance from the plotting-area centre. Dividing by the old zoom turns that distance
            // into unzoomed pixels; multiplying by the zoom set below scales it back up. Example:
            // plotting area from x 0 to 400 (centre 200), drag centre 100, no pan, ZoomX 1 and
            // ratio 4 give dX = 100, which is still 100 unzoomed and becomes 400 at ZoomX 4.
            Point centerNewRect = new Point((zoomedRect.Left - PanTransform.X) + (zoomedRect.Width / 2.0), (zoomedRect.Top - PanTransform.Y) + (zoomedRect.Height / 2.0));

            double dX = centerRect.X - centerNewRect.X;
            double dY = centerRect.Y - centerNewRect.Y;

            dX /= ZoomX;
            dY /= ZoomY;

            // The new zoom multiplies the current one, so zooms compound. Two successive drags
            // that each cover about half the width give about 4x.
            SetZoom(ZoomX * ratioWidth, ZoomY * ratioHeight);

            // The axes receive the new zoom before the pan below is applied, so the pan works
            // against axes that already use the new scale.
            ProcessZoomChangedCore();

            dX *= ZoomX;
            dY *= ZoomY;

            // The pan is rebuilt from zero with the scaled offset instead of being added to the
            // old pan, because dX and dY were measured with the old pan already removed.
            PanTransform.X = 0;
            PanTransform.Y = 0;
            ProcessPanning(dX, dY);

            IsDirty = true;
        }

        /// <summary>
        /// Ends the histogram zoom rectangle.
        /// </summary>
        /// <param name="pt">The mouse point.</param>
        public void EndHistogramZoomRectangle(Point pt)
        {
            // A point outside PlottingArea leaves the zoom in place. Inside it, the zoom returns
            // to 1:1; PanTransform is not touched by this method.
            if (!PlottingArea.Contains(pt))
            {
                return;
            }

            SetZoom(1, 1);
            IsDirty = true;
        }

        /// <summary>
        /// Processes the mouse move.
        /// </summary>
        /// <param name="pt">The pt.</param>
        /// <param name="measurementTool">The chart measurement mode.</param>
        /// <param name="caliperSensArea">The caliper sensitive area.</param>
        public void ProcessHistogramMouseMove(Point pt, ref ChartMeasurementMode measurementTool, ref ChartCaliperSensitiveArea caliperSensArea)
        {
            // Both ref outputs are reset first, so the caller sees Normal and None unless a hit
            // test below succeeds. The raw point is stored before any offset is applied. Point is
            // a struct, so the pan shift applied to pt further down leaves currentMousePos, which
            // RenderCore passes to DrawPicker, unchanged.
            measurementTool = ChartMeasurementMode.Normal;
            caliperSensArea = ChartCaliperSensitiveArea.None;
            currentMousePos = pt;

            if (currentMeasurementTool == null)
            {
                return;
            }

            if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker)
            {
                var histogramPicker = currentMeasurementTool as ChartPicker;
                if (histogramPicker != null)
                {
                    // Only the horizontal pan is removed before hit testing, matching CreatePicker
                    // and CreateXCaliper, which also subtract PanTransform.X when they place a
                    // tool; the vertical position is passed through unchanged.
                    pt.Offset(-PanTransform.X, 0);
                    if (histogramPicker.HitTest(pt))
                    {
                        measurementTool = ChartMeasurementMode.Picker;
                    }
                }
            }
            else if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
            {
                var histogramCaliper = currentMeasurementTool as ChartCaliper;
                if (histogramCaliper != null)
                {
                    pt.Offset(-PanTransform.X, 0);
                    // The caliper's hit test writes into caliperSensArea, which reaches the caller
                    // through the ref parameter.
                    if (histogramCaliper.HitTest(pt, ref caliperSensArea))
                    {
                        measurementTool = ChartMeasurementMode.CaliperX;
                    }
                }
            }
        }

        /// <summary>
        /// Processes the picker move.
        /// </summary>
        /// <param name="offsetXInPix">The offset in pix.</param>
        public void ProcessPickerMove(double offsetXInPix)
        {
            // Requires currentMeasurementTool to be set, because its MeasurementType is read
            // first. isMoving is set so RenderCore draws the picker in its moving style until a
            // button-up handler clears the flag.
            if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker)
            {
                var histogramPicker = currentMeasurementTool as ChartPicker;
                if (histogramPicker != null)
                {
                    isMoving = true;

                    histogramPicker.Offset(offsetXInPix);

                    if (histogramPicker.ReferentAxis != null && histogramPicker.ReferentAxis.MaxValue != 0)
                    {
                        // The reported value is the picker value as a fraction of the axis
                        // maximum. A missing axis or a zero maximum leaves CurrentMeasureValueX
                        // unchanged. Example: value 64 on an axis with MaxValue 256 gives 0.25.
                        CurrentMeasureValueX = histogramPicker.Value / histogramPicker.ReferentAxis.MaxValue;
                    }
                }
            }
        }

        /// <summary> Processes the X caliper move.
        /// </summary>
        /// <param name="lowOffsetXInPix">The low offset in pix.</param>
        /// <param name="highOffsetXInPix">The high offset in pix.</param>
        /// <param name="swapPlace">defines whether the exchange (true) or not (false) is required.</param>
        public void ProcessXCaliperMove(double lowOffsetXInPix, double highOffsetXInPix, ref bool swapPlace)
        {
            // As in ProcessPickerMove, a tool must already be set. Both pan components are handed
            // to the caliper with the pixel offsets, and swapPlace is passed through to it by ref,
            // so any change the caliper makes reaches the caller.
            if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
            {
                var histogramCaliper = currentMeasurementTool as ChartCaliper;
                if (histogramCaliper != null)
                {
                    isMoving = true;

                    histogramCaliper.OffsetCaliper(lowOffsetXInPix, highOffsetXInPix, PanTransform.X, PanTransform.Y, ref swapPlace);
                }
            }
        }

        /// <summary>
        /// Processes the X connector move.
        /// </summary>
        /// <param name="offsetYInPix">The offset Y in pix.</param>
        public void ProcessXConnectorMove(double offsetYInPix)
        {
            // Moves only the caliper's connector and, unlike the edge moves, does not set
            // isMoving.
            if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
            {
                var histogramCaliper = currentMeasurementTool as ChartCaliper;
                if (histogramCaliper != null)
                {
                    histogramCaliper.OffsetConnector(offsetYInPix);
                }
            }
        }

        /// <summary>
        /// Creates the picker.
        /// </summary>
        /// <param name="position">The position.</param>
        public void CreatePicker(Point position)
        {
            // The mouse X is made relative to the plotting area's left edge, and the horizontal
            // pan is removed, giving a position on the unpanned axis that
            // GetValueFromPixelCoordinate turns into an x value. Example: left edge 50, pan -100
            // and mouse at 150 give 150 - 50 + 100 = 200 px along the axis. Any previous tool is
            // replaced.
            double pickerValue = XAxis.GetValueFromPixelCoordinate(position.X - PlottingAreaBoundingRect.Left - PanTransform.X);
            this.currentMeasurementTool = new ChartPicker(XAxis, pickerValue);
            OnPropertyChanged("CheckIsMeasurementValid");
        }

        /// <summary>
        /// Creates the X caliper.
        /// </summary>
        /// <param name="lowPos">The low pos.</param>
        /// <param name="highPos">The high pos.</param>
        public void CreateXCaliper(double lowPos, double highPos)
        {            
            // NaN marks a position that was not supplied, and the matching value then stays NaN. A
            // first call with only lowPos creates a caliper whose HighValue is NaN, which
            // RenderCore draws in the moving style. A later call with both positions updates that
            // caliper in place.
            double lowValue = double.NaN;
            double highValue = double.NaN;
            if (!double.IsNaN(lowPos))
            {
                lowValue = XAxis.GetValueFromPixelCoordinate(lowPos - PlottingAreaBoundingRect.Left - PanTransform.X);
            }

            if (!double.IsNaN(highPos))
            {
                highValue = XAxis.GetValueFromPixelCoordinate(highPos - PlottingAreaBoundingRect.Left - PanTransform.X);
            }

            // Nothing happens when no tool exists and lowPos is NaN, when a tool exists and either
            // position is NaN, or when the existing tool is not a ChartCaliper.
            if ((this.currentMeasurementTool == null) && (!double.IsNaN(lowPos)))
            {
                this.currentMeasurementTool = new ChartCaliper(XAxis, false, lowValue, highValue);
            }
            else if ((this.currentMeasurementTool != null) && (!double.IsNaN(lowPos)) && (!double.IsNaN(highPos)))
            {
                var histogramCaliper = this.currentMeasurementTool as ChartCaliper;
                if (histogramCaliper != null)
                {
                    histogramCaliper.LowValue = lowValue;
                    histogramCaliper.HighValue = highValue;
                    OnPropertyChanged("CheckIsMeasurementValid");
                }
            }
        }

        /// <summary>
        /// Sets the caliper connector position.
        /// </summary>
        /// <param name="xPos">The x pos.</param>
        /// <param name="yPos">The y pos.</param>
        public void SetCaliperConnectorPosition(double xPos, double yPos)
        {
            if (currentMeasurementTool == null)
            {
                return;
            }

            // Zeroing the pending tool position turns off the dashed guide line and value label in
            // RenderCore, which draws them only while no tool exists and both coordinates of that
            // position are non-zero.
            this.currentMeasureToolPos.X = 0;
            this.currentMeasureToolPos.Y = 0;

            // Caliper
            if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
            {
                var histogramCaliper = this.currentMeasurementTool as ChartCaliper;
                if (histogramCaliper != null)
                {
                    histogramCaliper.SetCaliperConnectorPosition(xPos, yPos);
                }
            }
        }

        /// <summary>
        /// Sets the current position of the measurement tool
        /// </summary>
        /// <param name="pos">The mouse position</param>
        public void SetCurrentMeasureToolPos(Point pos)
        {
            // Stores the raw screen position for RenderCore and converts it to an x value the same
            // way CreatePicker does. The value is reported as a fraction of the axis maximum, or
            // unscaled when MaxValue is 0 to avoid dividing by zero. Example: value 128 with
            // MaxValue 256 gives 0.5.
            this.currentMeasureToolPos = pos;
            double value = XAxis.GetValueFromPixelCoordinate(currentMeasureToolPos.X - PlottingAreaBoundingRect.Left - PanTransform.X);
            if (XAxis.MaxValue != 0)
            {
                CurrentMeasureValueX = value / XAxis.MaxValue;
            }
            else
            {
                CurrentMeasureValueX = value;
            }
        }

        /// <summary>
        /// Normalize the values of the x-axis.
        /// </summary>
        public void NormalizeXAxis()
        {
            // When the first setting is a hidden histogram, its items are cleared. Both trimming
            // loops below take their length from that first setting, so once it is emptied they
            // remove nothing.
            int i;
            for (i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                if (ChartPlotSettingsCollection[0].PlotType == CategoryPlotType.Histogram)
                {
                    HistogramPlotSettings p = (HistogramPlotSettings)ChartPlotSettingsCollection[0];
                    if (!p.Visible)
                    {
                        p.Items.Clear();
                    }
                }
            }

            // With no settings there is nothing to trim, but the axes are still reset.
            if (ChartPlotSettingsCollection.Count == 0)
            {
                InitAxesValues();
                return;
            }

            // Trailing bins are removed from the end. An index is dropped from every visible
            // setting when no visible setting has a positive, non-NaN count there, and the scan
            // stops at the first index that has one. Example: counts [0, 3, 5, 0, 0] lose their
            // last two bins. Each setting must hold at least as many items as the first one,
            // because its item is read before its visibility is checked.
            for (i = ((ChartPlotSettingsCollection[0] as HistogramPlotSettings).Items.Count); i > 0; i--)
            {
                bool allZero = true;
                int j;
                for (j = 0; j < ChartPlotSettingsCollection.Count; j++)
                {
                    HistogramPlotSettings p = (HistogramPlotSettings)ChartPlotSettingsCollection[j];
                    if (!double.IsNaN(p.Items[i - 1].ValueY) && p.Visible && p.Items[i - 1].ValueY > 0)
                    {
                        allZero = false;
                        break;
                    }
                }

                if (!allZero)
                {
                    break;
                }

                for (j = 0; j < ChartPlotSettingsCollection.Count; j++)
                {
                    HistogramPlotSettings p = (HistogramPlotSettings)ChartPlotSettingsCollection[j];
                    if (p.Visible)
                    {
                        p.Items.RemoveAt(i - 1);
                    }
                }
            }

            // Leading bins are trimmed in the same way, always from index 0, until a bin with a
            // positive value is found or the list is empty.
            for (i = 0; i < (ChartPlotSettingsCollection[0] as HistogramPlotSettings).Items.Count; )
            {
                bool allZero = true;
                int j;
                for (j = 0; j < ChartPlotSettingsCollection.Count; j++)
                {
                    HistogramPlotSettings p = (HistogramPlotSettings)ChartPlotSettingsCollection[j];
                    if (!double.IsNaN(p.Items[0].ValueY) && p.Visible && p.Items[0].ValueY > 0)
                    {
                        allZero = false;
                        break;
                    }
                }

                if (!allZero)
                {
                    break;
                }

                for (j = 0; j < ChartPlotSettingsCollection.Count; j++)
                {
                    HistogramPlotSettings p = (HistogramPlotSettings)ChartPlotSettingsCollection[j];
                    if (p.Visible)
                    {
                        p.Items.RemoveAt(0);
                    }
                }
            }

            // The axes are rebuilt from the trimmed settings. InitAxesValues still takes MaxValue
            // from the last value of the first data series, which this trimming does not change.
            InitAxesValues();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Copies the core.
        /// </summary>
        /// <param name="c">The c.</param>
        protected override void CopyCore(ref Chart c)
        {
            // A new chart with the same bounds is built first and handed to the base copy by ref;
            // the histogram-specific parts are filled in afterwards. The copy's axis lines, grids
            // and label colours are set to black whatever this chart uses.
            c = new ImageHistogramChart(BoundingRect);
            base.CopyCore(ref c);

            var imageHistogramChart = c as ImageHistogramChart;

            imageHistogramChart.Key = this.Key;
            imageHistogramChart.DataSource = this.DataSource;

            imageHistogramChart.XAxis.LineColor = Brushes.Black;
            imageHistogramChart.XAxis.AxisMajorGridColor = Brushes.Black;
            imageHistogramChart.XAxis.AxisLabelsTypefaceFont.Color = Brushes.Black;

            imageHistogramChart.YAxis.LineColor = Brushes.Black;
            imageHistogramChart.YAxis.AxisMajorGridColor = Brushes.Black;
            imageHistogramChart.YAxis.AxisLabelsTypefaceFont.Color = Brushes.Black;
        }

        /// <summary>
        /// Loads chart object from an XML storage
        /// </summary>
        /// <param name="st">Input XML storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Black serves both as the default text for a missing value and as the fallback brush
            // passed to the converter. A missing XAxis, YAxis or Font element leaves the current
            // colours untouched.
            base.LoadFromXmlCore(st);

            var xAxisStorage = st.GetElement("XAxis");
            if (xAxisStorage != null)
            {
                this.xAxis.LineColor = PropertyConverter.GetBrushFromInvariantString(xAxisStorage.GetElementValue("LineColor", "Black"), Brushes.Black);
                this.xAxis.AxisMajorGridColor = PropertyConverter.GetBrushFromInvariantString(xAxisStorage.GetElementValue("AxisMajorGridColor", "Black"), Brushes.Black);

                var fontStorage = xAxisStorage.GetElement("Font");
                if (fontStorage != null)
                {
                    this.xAxis.AxisLabelsTypefaceFont.Color = PropertyConverter.GetBrushFromInvariantString(fontStorage.GetElementValue("Color", "Black"), Brushes.Black);
                }
            }

            var yAxisStorage = st.GetElement("YAxis");
            if (yAxisStorage != null)
            {
                this.yAxis.LineColor = PropertyConverter.GetBrushFromInvariantString(yAxisStorage.GetElementValue("LineColor", "Black"), Brushes.Black);
                this.yAxis.AxisMajorGridColor = PropertyConverter.GetBrushFromInvariantString(yAxisStorage.GetElementValue("AxisMajorGridColor", "Black"), Brushes.Black);

                var fontStorage = yAxisStorage.GetElement("Font");
                if (fontStorage != null)
                {
                    this.yAxis.AxisLabelsTypefaceFont.Color = PropertyConverter.GetBrushFromInvariantString(fontStorage.GetElementValue("Color", "Black"), Brushes.Black);
                }
            }

            // Stored series are loaded into a fresh ChartableObject, which replaces DataSource.
            var dataStorage = st.GetElement("Data");
            if (dataStorage != null)
            {
                var chartableStorage = new ChartableObject();
                chartableStorage.GetDataSeriesCollection().LoadFromXml(dataStorage);

                DataSource = chartableStorage;
            }
        }

        /// <summary>
        /// Saves chart object to an XML storage
        /// </summary>
        /// <param name="st">Input XML storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetAttributeValue("Type", "Histogram");

            // The axis line, grid and label-font colours are written in the same element layout
            // that LoadFromXmlCore reads back.
            var xAxisStorage = st.AddElement("XAxis");
            if (xAxisStorage != null)
            {
                xAxisStorage.SetElementValue("LineColor", this.xAxis.LineColor);
                xAxisStorage.SetElementValue("AxisMajorGridColor", this.xAxis.AxisMajorGridColor);

                var fontStorage = xAxisStorage.AddElement("Font");
                if (fontStorage != null)
                {
                    fontStorage.SetElementValue("Color", this.XAxis.AxisLabelsTypefaceFont.Color);
                }
            }

            var yAxisStorage = st.AddElement("YAxis");
            if (yAxisStorage != null)
            {
                yAxisStorage.SetElementValue("LineColor", this.yAxis.LineColor);
                yAxisStorage.SetElementValue("AxisMajorGridColor", this.yAxis.AxisMajorGridColor);

                var fontStorage = yAxisStorage.AddElement("Font");
                if (fontStorage != null)
                {
                    fontStorage.SetElementValue("Color", this.YAxis.AxisLabelsTypefaceFont.Color);
                }
            }

            var dataStorage = st.AddElement("Data");
            if (dataStorage != null)
            {
                // Series are saved only when Data implements IChartable and returns a collection;
                // otherwise the Data element is written empty.
                IChartable chartable = this.Data as IChartable;
                DataSeriesCollection coll = null;

                if (chartable != null)
                {
                    coll = chartable.GetDataSeriesCollection();
                }

                if (coll != null)
                {
                    coll.SaveToXml(dataStorage);
                }
            }
        }

        /// <summary>
        /// Renders content of the chart.
        /// </summary>
        /// <param name="dc">The DrawingContext used for rendering.</param>
        protected override void RenderCore(DrawingContext dc)
        {
            // The frame is drawn even when there is nothing else to show. The loop below then
            // checks whether any histogram setting has at least one item; without one, the axes
            // and bars are skipped.
            DrawFrame(dc);

            var visibleSeries = false;

            // Check if any series and if they are visible
            foreach (var plotSettings in ChartPlotSettingsCollection)
            {
                if (plotSettings.PlotType == CategoryPlotType.Histogram)
                {
                    var histogramPlotSettings = (HistogramPlotSettings)plotSettings;

                    if (histogramPlotSettings.Items.Count > 0)
                    {
                        visibleSeries = true;

                        break;
                    }
                    else
                    {
                        visibleSeries = false;
                    }
                }
            }

            if (!visibleSeries)
            {
                return;
            }

            DrawAxes(dc);

            // Everything drawn after this point is clipped to PlottingArea, so panned or zoomed
            // bars and tools that fall outside are cut at its edges. The matching Pop is at the
            // end of the method.
            dc.PushClip(new RectangleGeometry(PlottingArea));

            if (!IsLogBinning)
            {
                DrawHistogram(dc);
            }
            else
            {
                DrawHistogramWithLogBinning(dc);
            }

            if (currentMeasurementTool != null)
            {
                // A tool is drawn only when its type matches the current mode; for example, a
                // picker left over while in CaliperX mode is not drawn.
                if (measurementMode == ChartMeasurementMode.Picker && (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker))
                {
                    var histogramPicker = currentMeasurementTool as ChartPicker;
                    if (histogramPicker != null)
                    {
                        if (isMoving)
                        {
                            histogramPicker.DrawPicker(dc, PanTransform.X, PlottingArea.Height, currentMousePos, true);
                        }
                        else
                        {
                            histogramPicker.DrawPicker(dc, PanTransform.X, PlottingArea.Height, currentMousePos, false);
                        }
                    }
                }
                else if (measurementMode == ChartMeasurementMode.CaliperX && currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
                {
                    var histogramCaliper = currentMeasurementTool as ChartCaliper;
                    if (histogramCaliper != null)
                    {
                        // A caliper that has no HighValue yet, because it was created from a
                        // single position in CreateXCaliper, is drawn in the moving style, just
                        // like one being dragged.
                        if (isMoving || double.IsNaN(histogramCaliper.HighValue))
                        {
                            histogramCaliper.DrawCaliper(dc, PanTransform.X, PlottingArea.Height, true);
                        }
                        else
                        {
                            histogramCaliper.DrawCaliper(dc, PanTransform.X, PlottingArea.Height, false);
                        }
                    }
                }
            }
            else
            {
                // With no tool, a pending position whose coordinates are both non-zero draws, in
                // CaliperX mode only, a red dashed vertical guide across the plotting area at that
                // X together with its value label.
                if (measurementMode != ChartMeasurementMode.Normal && currentMeasureToolPos.X != 0 && currentMeasureToolPos.Y != 0)
                {
                    Pen pen = new Pen(Brushes.Red, 1);
                    pen.DashStyle = DashStyles.Dash;

                    if (measurementMode == ChartMeasurementMode.CaliperX)
                    {
                        dc.DrawLine(pen, new Point(currentMeasureToolPos.X, PlottingArea.Bottom), new Point(currentMeasureToolPos.X, PlottingArea.Top));
                        DrawXMeasureValue(dc);
                    }
                }
            }

            dc.Pop();
        }

        /// <summary>
        /// Processes chartable data in the render thread.
        /// </summary>
        protected override void ProcessChartableDataCore()
        {
            // Order matters: plot settings are rebuilt from the data series, optionally trimmed by
            // NormalizeXAxis, and only then are the axis ranges computed from them. Without a
            // Chartable, the existing settings and axes are kept.
            if (Chartable == null)
            {
                return;
            }

            ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();
            InitPlotSettings();

            if (xAxis.IsNormalized)
            {
                NormalizeXAxis();
            }

            InitAxesValues();
        }

        /// <summary>
        /// Updates Chart Legend.
        /// </summary>
        /// <returns>width in points</returns>
        protected override double UpdateChartLegendCore()
        {
            // Returns a legend width of 0 when no settings exist yet.
            if (ChartPlotSettingsCollection == null)
            {
                return 0;
            }

            List<string> keys = new List<string>();
            List<string> toolTips = new List<string>();
            List<Brush> brushes = new List<Brush>();

            string strRed = Localizer.Instance.GetString("ImageHistogramView_Red", "Red");
            // The legend order depends on the first setting alone. When its Name equals the
            // localized Red text, the legend follows the collection order; otherwise it runs in
            // reverse. Example: settings [Blue, Green, Red] give Red, Green, Blue, while [Red,
            // Green, Blue] keep their order. Hidden or unnamed settings are left out.
            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                // Insert Red series as first legend item if there is
                PlotSettings ps = ChartPlotSettingsCollection[0];
                if (!ps.Name.Equals(strRed))
                {
                    ps = ChartPlotSettingsCollection[ChartPlotSettingsCollection.Count - 1 - i];
                }
                else
                {
                    ps = ChartPlotSettingsCollection[i];
                }

                if (ps == null || ps.Name == null || !ps.Visible)
                {
                    continue;
                }

                keys.Add(ps.Name);
                toolTips.Add(ps.Key);
                brushes.Add(ps.SeriesColor);
            }

            return LegendContainer.Init(keys, brushes);
        }

        /// <summary>
        /// Updates child rectangles.
        /// </summary>
        protected override void UpdateChildRectanglesCore()
        {
            // An empty chart area leaves the layout untouched.
            Rect ca = ChartArea;
            if (ca.IsEmpty)
            {
                return;
            }

            // The old plotting size is kept so the pan can be rescaled after layout. Layout runs
            // twice with a tick update in between, so the second pass sizes the axes using ticks
            // computed for the new axis lengths.
            double widthPrevios = this.PlottingArea.Width;
            double heightPrevios = this.PlottingArea.Height;
            RecalculatesAreaRectangles();
            UpdateAxesTicks();
            RecalculatesAreaRectangles();

            if (PlottingArea.Width != 0 && widthPrevios != 0)
            {
                if (PlottingArea.Height != 0 && heightPrevios != 0)
                {
                    // When the plotting area is resized, each pan component is scaled by the same
                    // ratio as its dimension, so the pan keeps the same proportion of the plotting
                    // size. Example: width 400 to 800 with PanTransform.X -300 gives -600. Each
                    // direction is rescaled only when its own zoom is not 1, and only when both
                    // old and new sizes are non-zero, which keeps the ratio finite.
                    double ratioWidth = PlottingArea.Width / widthPrevios;
                    double ratioHeight = PlottingArea.Height / heightPrevios;

                    double changeXTrans = PanTransform.X * ratioWidth;
                    double changeYTrans = PanTransform.Y * ratioHeight;

                    if (ratioWidth != 0 && !double.IsNaN(changeXTrans) && PanTransform.X != changeXTrans && !double.IsNaN(PanTransform.X) && ZoomX != 1)
                    {
                        PanTransform.X = changeXTrans;
                        ProcessPanning(0, 0);
                    }

                    if (!double.IsNaN(changeYTrans) && PanTransform.Y != changeYTrans && !double.IsNaN(PanTransform.Y) && ZoomY != 1)
                    {
                        PanTransform.Y = changeYTrans;
                        ProcessPanning(0, 0);
                    }
                }
            }

            // Ticks are refreshed again because the pan may have changed above.
            UpdateAxesTicks();
        }

        /// <summary>
        /// Processes panning changed.
        /// </summary>
        /// <param name="panTransform">The pan transform.</param>
        protected override void ProcessPanCore(TranslateTransform panTransform)
        {
            // Each axis receives only its own pan component.
            yAxis.ProcessPanChanged(panTransform.Y);
            xAxis.ProcessPanChanged(panTransform.X);
        }

        /// <summary>
        /// Processes zoom changed.
        /// </summary>       
        protected override void ProcessZoomChangedCore()
        {
            yAxis.ProcessZoomChanged(ZoomX, ZoomY);
            xAxis.ProcessZoomChanged(ZoomX, ZoomY);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes series of data for plotting.
        /// </summary>
        private void InitPlotSettings()
        {
            // Without data series, the existing settings are left as they are. Otherwise the
            // collection is emptied first, so fewer than two series (an X series plus at least one
            // count series) leaves it empty.
            if (ChartDataSeriesCollection == null)
            {
                return;
            }

            if (ChartPlotSettingsCollection != null)
            {
                ChartPlotSettingsCollection.Clear();
            }
            else
            {
                ChartPlotSettingsCollection = new PlotSettingsCollection();
            }

            if (ChartDataSeriesCollection.Count < 2)
            {
                return;
            }

            // Series 0 holds the bin positions shared by every count series. Each later series
            // becomes one HistogramPlotSettings whose BinItems pair the j-th X value with the j-th
            // count. Example: series [bins, red, green] produce two settings. No count series may
            // be longer than series 0, and each must be a SingleColorDataSeries for its colour to
            // be read.
            DataSeries dataSeriesX = ChartDataSeriesCollection[0];

            for (int i = 1; i < ChartDataSeriesCollection.Count; i++)
            {
                DataSeries ds1 = ChartDataSeriesCollection[i];

                HistogramPlotSettings ps = new HistogramPlotSettings();
                ps.ChartType = ChartType.Histogram;
                ps.SeriesColor = (ds1 as SingleColorDataSeries).Color;

                List<BinItem> lData = new List<BinItem>();

                for (int j = 0; j < ds1.Values.Count; j++)
                {
                    // The bar rectangle starts empty; the drawing methods fill in BinRect each
                    // time they render.
                    Rect rc = new Rect();
                    double valueX = ChartValuesConverters.ObjectToDouble(dataSeriesX.Values[j]);
                    double valueY = ChartValuesConverters.ObjectToDouble(ds1.Values[j]);

                    BinItem bi = new BinItem(rc, valueX, valueY);

                    lData.Add(bi);
                }

                ps.Items = lData;
                ps.Visible = true;
                ps.Key = ds1.Key;
                ps.Name = ds1.Name;
                ps.UnitFormat = ds1.UnitFormat;
                // Every series is tied to the left axis, which is the only case for which the
                // drawing methods compute a bar height and baseline.
                ps.Axis = AxisLinePosition.Left;
                ChartPlotSettingsCollection.Add(ps);
            }
        }

        /// <summary>
        /// Processes the chartable data.
        /// </summary>
        private void InitAxesValues()
        {
            // The axes first derive their ranges from the plot settings. The x maximum is then
            // overwritten with the last value of series 0, so the last bin position, not
            // necessarily the largest one, becomes MaxValue. Example: bin positions 0 to 255 give
            // MaxValue 255. AxisStartPoint is then aligned to the axis minimum.
            yAxis.ProcessChartableData(ChartPlotSettingsCollection, true);
            xAxis.ProcessChartableData(ChartPlotSettingsCollection, true);

            if (ChartDataSeriesCollection == null)
            {
                return;
            }

            if (ChartDataSeriesCollection.Count < 1)
            {
                return;
            }

            DataSeries dataSeriesX = ChartDataSeriesCollection[0];

            if (dataSeriesX.Values.Count > 0)
            {
                XAxis.MaxValue = ChartValuesConverters.ObjectToDouble(dataSeriesX.Values[dataSeriesX.Values.Count - 1]);
            }

            XAxis.AxisStartPoint = XAxis.MinValue;
        }

        /// <summary>
        /// Renders the frame of the chart.
        /// </summary>
        /// <param name="dc">Drawing context to use</param>
        private void DrawFrame(DrawingContext dc)
        {
            // The plotting area is filled using the chart's area colour and fill style and
            // outlined with a 1 px black pen. An optional background image is stretched over the
            // same rectangle, on top of the fill.
            Brush aappearance = Chart.CreateFillAppearance(ChartAreaColor, Brushes.Transparent, ChartAreaFillStyle);
            dc.DrawRectangle(aappearance, new Pen(Brushes.Black, 1), PlottingArea);

            if (VisibleImage)
            {
                dc.DrawImage(ImageSource, PlottingArea);
            }
        }

        /// <summary>
        /// Renders both axes of the xy plot.
        /// </summary>
        /// <param name="dc">The used DrawingContext.</param>
        private void DrawAxes(DrawingContext dc)
        {
            xAxis.Draw(dc);
            yAxis.Draw(dc);
        }

        /// <summary>
        /// Renders the histogram.
        /// </summary>
        /// <param name="dc">The DrawingContext to be used.</param>
        private void DrawHistogram(DrawingContext dc)
        {
            // With no settings there is nothing to draw.
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            double negativeStartOffset = 0;

            // When zoomed vertically, bars are lengthened by half of the extra zoomed height.
            // Example: a 400 px tall plotting area at ZoomY 2 gives an offset of 200 px.
            if (ZoomY > 1)
            {
                negativeStartOffset = 0.5 * PlottingArea.Height * (ZoomY - 1);
            }

            int binGroupSize = 1;
            // binWidth is the share of the x range that one bin covers, and pixelBinWidth is its
            // width on the zoomed axis. Example: BinSize 1, MinValue 0, MaxValue 255 and a 512 px
            // axis at ZoomX 1 give 1/256 and 2 px.
            double binWidth = binSize / (XAxis.MaxValue - XAxis.MinValue + 1);
            double pixelBinWidth = binWidth * (XAxis.EndPoint.X - XAxis.StartPoint.X) * ZoomX;

            if (doOptimization)
            {
                // the width in pixels of the histogram
                double totalPixelHistogramWidth;

                // Settings are drawn from last to first, so the first setting is painted on top of
                // the others.
                for (int i = ChartPlotSettingsCollection.Count - 1; i >= 0; i--)
                {
                    PlotSettings hp = ChartPlotSettingsCollection[i];
                    if (hp == null || !hp.Visible | hp.PlotType != CategoryPlotType.Histogram)
                    {
                        continue;
                    }

                    var ht = (HistogramPlotSettings)hp;

                    pixelBinWidth = Math.Max(pixelBinWidth, minBinWidth);

                    // totalPixelHistogramWidth is the number of bars of that width that fit across
                    // the zoomed plotting area, and binGroupSize is the number of bins that must
                    // share one bar. Example: 256 bins in a 200 px area at ZoomX 1 with 2 px bars
                    // give 100 slots and a group size of 2. A result of 0 or 1 draws every bin on
                    // its own.
                    totalPixelHistogramWidth = PlottingArea.Width * ZoomX / pixelBinWidth;

                    // the group size for the bins
                    binGroupSize = (int)(ht.Items.Count / totalPixelHistogramWidth);

                    int currentIndex = 0;   // the current index in the group
                    double max = 0;         // the group's max
                    int groupCount = 0;     // no of groups

                    var pi = new PointCollection();   // the points used to draw with

                    // iterate thru the items in the histogram
                    // if the group size is grater than 1 then draw the bins in groups
                    // else print all the items
                    for (int j = 0; j < ht.Items.Count; j++)
                    {
                        BinItem bi = ht.Items[j];
                        if (double.IsNaN(bi.ValueY))
                        {
                            continue;
                        }

                        double valueY = bi.ValueY;
                        double valueX = bi.ValueX;

                        // Bins are collected into a group, keeping the highest count, until
                        // currentIndex reaches k. The bin that overflows the group is not
                        // consumed: j is stepped back, so the loop's j++ makes that same bin start
                        // the next group. Example with a group size of 2: bins 0 and 1 are
                        // collected, bin 2 closes the group, the bar is drawn at bin 0's X with
                        // the larger count, and bin 2 then begins the next group. Reaching the
                        // last bin draws whatever has been collected.
                        if (binGroupSize > 1)
                        {
                            int k = binGroupSize;
                            if (groupCount == 0)
                            {
                                k++;
                            }

                            if (currentIndex < k)
                            {
                                max = Math.Max(max, bi.ValueY);
                                currentIndex++;

                                // unless we are at the last item, keep collecting the group
                                if (j < ht.Items.Count - 1)
                                {
                                    groupCount++;
                                    continue;
                                }
                            }
                            else
                            {
                                j--;
                            }

                            valueY = max;
                            // Whether a group was closed by an overflowing bin or by the last bin,
                            // j is now the group's last collected bin, so j - currentIndex + 1 is
                            // its first.
                            valueX = ht.Items[j - currentIndex + 1].ValueX;

                            currentIndex = 0;
                            max = 0;
                            groupCount++;
                        }

                        // On a linear y-axis with a positive minimum, counts are measured from
                        // that minimum; on a log axis, negative counts are raised to the minimum.
                        // The x value gets the same treatment against the x-axis.
                        if (yAxis.ScaleType == ChartScaleType.Linear && yAxis.MinValue > 0)
                        {
                            valueY -= yAxis.MinValue;
                        }
                        else if (valueY < 0 && yAxis.ScaleType == ChartScaleType.Logarithmic)
                        {
                            valueY = yAxis.MinValue;
                        }

                        if (xAxis.ScaleType == ChartScaleType.Linear && xAxis.MinValue > 0)
                        {
                            valueX -= xAxis.MinValue;
                        }
                        else if (valueX < 0 && xAxis.ScaleType == ChartScaleType.Logarithmic)
                        {
                            valueX = xAxis.MinValue;
                        }

                        double y = 0;
                        double heightInPixels = 0;
                        // Only left-axis settings get a height and baseline. y starts at the
                        // y-axis end point, which RecalculatesAreaRectangles sets to the plotting
                        // area's bottom-left. On a linear axis with a negative minimum, the
                        // baseline is raised to where zero lies; for example, minimum -10 lifts it
                        // by the pixel length of 10. On a log axis with a minimum between 0 and 1,
                        // the baseline is raised to the value 1: counts of 1 or more measure their
                        // height above it, and smaller counts measure their distance below it.
                        if (hp.Axis == AxisLinePosition.Left)
                        {
                            heightInPixels = yAxis.GetPixelValue(Math.Abs(valueY));
                            y = yAxis.EndPoint.Y;
                            if (yAxis.ScaleType == ChartScaleType.Linear && yAxis.MinValue < 0)
                            {
                                y -= yAxis.GetPixelValue(Math.Abs(yAxis.MinValue));
                            }
                            else if (yAxis.ScaleType == ChartScaleType.Logarithmic && yAxis.MinValue > 0 && yAxis.MinValue < 1)
                            {
                                y -= yAxis.GetPixelValue(1);
                                if (bi.ValueY >= 1)
                                {
                                    heightInPixels -= yAxis.GetPixelValue(1);
                                }
                                else
                                {
                                    heightInPixels = yAxis.GetPixelValue(1) - heightInPixels;
                                }
                            }
                        }

                        Rect histogramBar = new Rect();
                        // The bar's left edge is the x-axis pixel of valueX, measured from the
                        // plotting area's left edge and shifted by the horizontal pan.
                        histogramBar.X = PlottingArea.Left + xAxis.GetPixelValue(valueX);
                        histogramBar.X += PanTransform.X;
                        histogramBar.Y = y;

                        // If slope is increasing
                        if (yAxis.ScaleType == ChartScaleType.Linear)
                        {
                            // On a linear axis, non-negative counts grow upward from the baseline.
                            // With a non-negative minimum, the zoom offset is added to the height
                            // while the top stays put, so the bar reaches below the baseline by
                            // that offset. Example: baseline 400, a 100 px count and offset 200
                            // give a bar from 300 down to 600 before the vertical pan. Negative
                            // counts keep Y at the baseline and hang below it.
                            heightInPixels += negativeStartOffset;
                            if (bi.ValueY >= 0)
                            {
                                histogramBar.Y -= heightInPixels;
                                if (yAxis.MinValue >= 0)
                                {
                                    histogramBar.Y += negativeStartOffset;
                                }
                            }
                        }
                        else
                        {
                            // On a log axis with a minimum between 0 and 1, only counts above 1
                            // move the top up; lower counts keep Y at the value-1 baseline and
                            // extend down by their distance from it. Other log axes use the same
                            // offset handling as the linear case.
                            if (yAxis.MinValue > 0 && yAxis.MinValue < 1)
                            {
                                if (bi.ValueY > 1)
                                {
                                    histogramBar.Y -= heightInPixels;
                                }
                            }
                            else
                            {
                                heightInPixels += negativeStartOffset;
                                histogramBar.Y -= heightInPixels;
                                histogramBar.Y += negativeStartOffset;
                            }
                        }

                        histogramBar.Y += PanTransform.Y;
                        // The bar is shifted by the vertical pan, and negative sizes are clamped
                        // to zero because a WPF Rect throws on them.
                        histogramBar.Height = Math.Max(heightInPixels, 0);
                        histogramBar.Width = Math.Max(pixelBinWidth, 0);

                        // BinRect is written before the visibility test, so it is updated even for
                        // bars that fall outside the plotting area.
                        bi.BinRect = histogramBar;

                        // Bars lying wholly outside the plotting area add no points to the
                        // outline.
                        if (bi.BinRect.Right < PlottingArea.Left ||
                            bi.BinRect.Left > PlottingArea.Right ||
                            bi.BinRect.Top > PlottingArea.Bottom || bi.BinRect.Bottom < PlottingArea.Top)
                        {
                            continue;
                        }

                        // insert a point at the left bottom corner
                        if (pi.Count == 0)
                        {
                            pi.Add(new Point(histogramBar.Left, PlottingArea.Bottom));
                        }
                        else if (pi.Count > 0)
                        {
                            // When the next bar starts more than half a pixel to the right of the
                            // previous point, the outline drops to the bottom and rises again, so
                            // the gap between bars stays unfilled.
                            if (histogramBar.Left - pi[pi.Count - 1].X > 0.5)
                            {
                                pi.Add(new Point(pi[pi.Count - 1].X, PlottingArea.Bottom));
                                pi.Add(new Point(histogramBar.Left, PlottingArea.Bottom));
                            }
                        }

                        // Each bar adds its top-left and top-right corners, so adjacent bars form
                        // a stepped line.
                        pi.Add(histogramBar.TopLeft);
                        pi.Add(histogramBar.TopRight);
                    }

                    if (pi.Count > 0)
                    {
                        // insert a point at the right bottom corner
                        pi.Add(new Point(pi[pi.Count - 1].X, PlottingArea.Bottom));

                        // The figure is filled, but its polyline segments are not stroked, so
                        // mostly the fill shows. One geometry per setting means a single draw call
                        // per series.
                        StreamGeometry geometry = new StreamGeometry();
                        using (StreamGeometryContext ctx = geometry.Open())
                        {
                            ctx.BeginFigure(pi[0], true, false);
                            ctx.PolyLineTo(pi, false, false);
                        }

                        geometry.Freeze();
                        dc.DrawGeometry(ht.SeriesColor, new Pen(ht.SeriesColor, 0.5), geometry);
                    }
                }
            }
        }

        /// <summary>
        /// Renders the histogram with logaritmic bin increments.
        /// </summary>
        /// <param name="dc">The DrawingContext to be used.</param>
        private void DrawHistogramWithLogBinning(DrawingContext dc)
        {
            // With no settings there is nothing to draw.
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            double negativeStartOffset = 0;
            if (ZoomY > 1)
            {
                negativeStartOffset = 0.5 * PlottingArea.Height * (ZoomY - 1);
            }

            int binGroupSize = 1;

            for (int i = ChartPlotSettingsCollection.Count - 1; i >= 0; i--)
            {
                PlotSettings ps = ChartPlotSettingsCollection[i];

                if (ps == null || !ps.Visible || ps.PlotType != CategoryPlotType.Histogram)
                {
                    continue;
                }

                var histogramPlotSettings = (HistogramPlotSettings)ps;
                // Bar widths here come from the bins' own X positions rather than from BinSize; a
                // uniform width is used only to estimate how many bins share a bar. The count is
                // floored at 1 so an empty setting does not divide by zero. Example: 1000 bins on
                // a 500 px axis give 0.5 px, raised to 2 px; a 500 px plotting area then holds 250
                // bars, and the group size is 4.
                int totalNoOfBins = Math.Max(histogramPlotSettings.Items.Count, 1);

                double binWidth = 1.0 / totalNoOfBins;     // calculate the relative width of a bin
                double pixelBinWidth = binWidth * (XAxis.EndPoint.X - XAxis.StartPoint.X) * ZoomX;
                pixelBinWidth = Math.Max(pixelBinWidth, minBinWidth);       // aprx the width in pixels of each bin

                double totalPixelHistogramWidth = PlottingArea.Width * ZoomX / pixelBinWidth;     // the width in pixels of the histogram
                binGroupSize = (int)(histogramPlotSettings.Items.Count / totalPixelHistogramWidth);     // the group size for the bins
                binGroupSize = Math.Max(binGroupSize, 1);          // a bin size can't be 'bigger' than the width of the histogram

                int currentIndex = 0;   // the current index in the group
                double max = 0;         // the group's max
                int groupCount = 0;     // no of groups
                PointCollection pointCollection = new PointCollection();   // the points used to draw with

                for (int j = 0; j < histogramPlotSettings.Items.Count; j++)
                {
                    BinItem bi = histogramPlotSettings.Items[j];
                    // Bins without an X are skipped as well, because both the bar's left edge and
                    // its width are taken from X.
                    if (double.IsNaN(bi.ValueY) || double.IsNaN(bi.ValueX))
                    {
                        continue;
                    }

                    double valueY = bi.ValueY;
                    double valueX = bi.ValueX;
                    // Bins are merged exactly as in DrawHistogram: each group's highest count is
                    // drawn at the X of its first bin.
                    if (binGroupSize > 1)
                    {
                        int k = binGroupSize;
                        if (groupCount == 0)
                        {
                            k++;
                        }

                        if (currentIndex < k)
                        {
                            max = Math.Max(max, bi.ValueY);
                            currentIndex++;

                            // unless we are at the last item, keep collecting the group
                            if (j < histogramPlotSettings.Items.Count - 1)
                            {
                                groupCount++;
                                continue;
                            }
                        }
                        else
                        {
                            j--;
                        }

                        valueY = max;
                        valueX = histogramPlotSettings.Items[j - currentIndex + 1].ValueX;

                        currentIndex = 0;
                        max = 0;
                        groupCount++;
                    }

                    if (yAxis.ScaleType == ChartScaleType.Linear && yAxis.MinValue > 0)
                    {
                        valueY -= yAxis.MinValue;
                    }
                    else if (valueY < 0 && yAxis.ScaleType == ChartScaleType.Logarithmic)
                    {
                        valueY = yAxis.MinValue;
                    }

                    if (xAxis.ScaleType == ChartScaleType.Linear && xAxis.MinValue > 0)
                    {
                        valueX -= xAxis.MinValue;
                    }
                    else if (valueX < 0 && xAxis.ScaleType == ChartScaleType.Logarithmic)
                    {
                        valueX = xAxis.MinValue;
                    }

                    double y = 0;
                    double heightInPixels = 0;
                    if (ps.Axis == AxisLinePosition.Left)
                    {
                        heightInPixels = yAxis.GetPixelValue(Math.Abs(valueY));
                        y = yAxis.EndPoint.Y;
                        if (yAxis.ScaleType == ChartScaleType.Linear && yAxis.MinValue < 0)
                        {
                            y -= yAxis.GetPixelValue(Math.Abs(yAxis.MinValue));
                        }
                        else if (yAxis.ScaleType == ChartScaleType.Logarithmic && yAxis.MinValue > 0 && yAxis.MinValue < 1)
                        {
                            y -= yAxis.GetPixelValue(1);
                            if (bi.ValueY >= 1)
                            {
                                heightInPixels -= yAxis.GetPixelValue(1);
                            }
                            else
                            {
                                heightInPixels = yAxis.GetPixelValue(1) - heightInPixels;
                            }
                        }
                    }

                    Rect histogramBar = new Rect();
                    histogramBar.X = PlottingArea.Left + xAxis.GetPixelValue(valueX);
                    histogramBar.X += PanTransform.X;
                    histogramBar.Y = y;

                    // If slope is increasing
                    if (yAxis.ScaleType == ChartScaleType.Linear)
                    {
                        heightInPixels += negativeStartOffset;
                        if (bi.ValueY >= 0)
                        {
                            histogramBar.Y -= heightInPixels;
                            if (yAxis.MinValue >= 0)
                            {
                                histogramBar.Y += negativeStartOffset;
                            }
                        }
                    }
                    else
                    {
                        if (yAxis.MinValue > 0 && yAxis.MinValue < 1)
                        {
                            if (bi.ValueY > 1)
                            {
                                histogramBar.Y -= heightInPixels;
                            }
                        }
                        else
                        {
                            heightInPixels += negativeStartOffset;
                            histogramBar.Y -= heightInPixels;
                            histogramBar.Y += negativeStartOffset;
                        }
                    }

                    histogramBar.Y += PanTransform.Y;
                    histogramBar.Height = Math.Max(heightInPixels, 0);

                    double tempWidth = 0;
                    // The bar width is the pixel distance from this bin's X to the X of the bin
                    // binGroupSize places ahead (one further when grouping). When that index is
                    // exactly the last bin, the bar stretches to the axis maximum instead. When it
                    // is past the end, or lands on a bin with no X, the bin is not drawn. Example
                    // with no grouping and 10 bins: bin 8 reaches to MaxValue and bin 9 is
                    // skipped.
                    int groupIndex = j + binGroupSize;
                    if (groupIndex == histogramPlotSettings.Items.Count - 1)
                    {
                        tempWidth = XAxis.GetPixelValue(XAxis.MaxValue) - XAxis.GetPixelValue(bi.ValueX);
                    }
                    else
                    {
                        if (binGroupSize > 1)
                        {
                            groupIndex++;
                        }

                        if (groupIndex > histogramPlotSettings.Items.Count - 1)
                        {
                            continue;
                        }

                        groupIndex = Math.Min(groupIndex, histogramPlotSettings.Items.Count - 1);
                        BinItem btemp = histogramPlotSettings.Items[groupIndex];
                        if (double.IsNaN(btemp.ValueX))
                        {
                            continue;
                        }

                        tempWidth = XAxis.GetPixelValue(btemp.ValueX) - XAxis.GetPixelValue(bi.ValueX);
                    }

                    histogramBar.Width = Math.Max(tempWidth, 0);

                    bi.BinRect = histogramBar;

                    if (bi.BinRect.Right < PlottingArea.Left ||
                        bi.BinRect.Left > PlottingArea.Right ||
                        bi.BinRect.Top > PlottingArea.Bottom || bi.BinRect.Bottom < PlottingArea.Top)
                    {
                        continue;
                    }

                    // Insert range in point collection
                    pointCollection.Add(histogramBar.TopLeft);
                    pointCollection.Add(histogramBar.TopRight);
                }

                // The collected top corners are closed with bottom points under the first and last
                // bars. No bottom points are inserted between bars, so any horizontal gap between
                // bars is spanned by the outline rather than left empty.
                if (pointCollection.Count > 0)
                {
                    // insert a point at the left bottom corner
                    pointCollection.Insert(0, new Point(pointCollection[0].X, PlottingArea.Bottom));

                    // insert a point at the right bottom corner
                    pointCollection.Add(new Point(pointCollection[pointCollection.Count - 1].X, PlottingArea.Bottom));
                    // Unlike DrawHistogram, the segments are stroked with smooth joins, so the 0.5
                    // px pen outlines the shape as well as filling it.
                    StreamGeometry geometry = new StreamGeometry();
                    using (StreamGeometryContext ctx = geometry.Open())
                    {
                        ctx.BeginFigure(pointCollection[0], true, false);
                        ctx.PolyLineTo(pointCollection, true, true);
                    }

                    geometry.Freeze();
                    dc.DrawGeometry(histogramPlotSettings.SeriesColor, new Pen(histogramPlotSettings.SeriesColor, .5), geometry);
                }
            }
        }

        /// <summary>
        /// Recalculates the rectangles of the child objects (axes, plotting area).
        /// </summary>
        private void RecalculatesAreaRectangles()
        {
            PlottingArea = ChartArea;

            // The y-axis takes the width it asks for and the x-axis the height it asks for, each
            // capped at a third of the chart area; the plotting area is what remains to the right
            // of the y-axis and above the x-axis. Example: a 300 x 240 chart area with a y-axis
            // asking for 120 px and an x-axis asking for 30 px gives a 200 x 210 plotting area.
            double minAxisWidth = yAxis.CalculateMinimumNeededSize();

            minAxisWidth = Math.Min(minAxisWidth, ChartArea.Width / 3);

            double minAxisHeight = xAxis.CalculateMinimumNeededSize();

            minAxisHeight = Math.Min(minAxisHeight, ChartArea.Height / 3);

            PlottingArea = new Rect(
                new Point(ChartArea.Left + minAxisWidth, ChartArea.Top),
                new Size(ChartArea.Width - minAxisWidth, ChartArea.Height - minAxisHeight));

            // Each axis gets its strip beside the plotting area, a grid length spanning the
            // plotting area, and start and end points along the shared edge: the y-axis runs from
            // top-left to bottom-left, and the x-axis from bottom-left to bottom-right.
            yAxisArea = new Rect(PlottingArea.Left - minAxisWidth, ChartArea.Top, minAxisWidth, ChartArea.Height);

            yAxis.SetRect(yAxisArea);
            yAxis.SetGridLength(PlottingArea.Width);
            yAxis.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.BottomLeft);

            xAxisArea = new Rect(PlottingArea.Left, PlottingArea.Bottom, PlottingArea.Width, minAxisHeight);

            xAxis.SetRect(xAxisArea);
            xAxis.SetGridLength(PlottingArea.Height);
            xAxis.SetStartEndPosition(PlottingArea.BottomLeft, PlottingArea.BottomRight);
        }

        /// <summary>
        /// Updates the ticks.
        /// </summary>
        private void UpdateAxesTicks()
        {
            xAxis.UpdateTicks();
            yAxis.UpdateTicks();
        }

        /// <summary>Draws the value of the measurement when caliperX is used</summary>
        /// <param name="dc">Drawing context to use</param>
        private void DrawXMeasureValue(DrawingContext dc)
        {
            // Converts the pending tool position to an x value the same way
            // SetCurrentMeasureToolPos does, but without dividing by MaxValue.
            double value = XAxis.GetValueFromPixelCoordinate(currentMeasureToolPos.X - PlottingAreaBoundingRect.Left - PanTransform.X);

            // Rounds half up to an integer for display. For example, 127.5 shows as 128 and
            // -0.7 shows as -1.
            int intValue = (int)Math.Floor(value + 0.5);

            FormattedText text = new FormattedText(
                intValue.ToString(),
                CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(Chart.FontFamily),
                10,
                Brushes.Red);

            Point topLeft = currentMeasureToolPos;

            // The label normally sits 2 px to the right of and above the guide point. If it would
            // cross the plotting area's right edge, it moves to the left and stays above;
            // otherwise, if it would cross the top, it moves below. Example: point (390, 100), a
            // 30 px wide label and right edge 400 give a top-left of (358, 100 minus the text
            // height minus 2).
            if (topLeft.X + text.Width > PlottingArea.Right)
            {
                topLeft.Offset(-(text.Width + 2), -(text.Height + 2));
            }
            else if (topLeft.Y - text.Height < PlottingArea.Top)
            {
                topLeft.Offset(2, text.Height + 2);
            }
            else
            {
                topLeft.Offset(2, -(text.Height + 2));
            }

            dc.DrawText(text, topLeft);
        }
        #endregion
    }
}
