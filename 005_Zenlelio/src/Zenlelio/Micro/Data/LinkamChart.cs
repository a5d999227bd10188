/*
 * Draws several data series as lines against a shared time axis, with one value axis on the left
 * and one on the right, plus a draggable vertical time line and rectangle zoom.
 * ProcessChartableDataCore turns the data source into line plot settings: series 0 supplies the X
 * value for every point and each later series becomes one line. UpdateChildRectanglesCore then
 * lays out the plotting and axis areas and converts every item to pixels in drawingGeometries,
 * kept in the same order as the plot settings. RenderCore only draws what those steps stored, so
 * layout must run again after data, zoom or pan changes. LinkamTimeLine caches its pixel position
 * relative to the start point of its reference axis and adds the chart's horizontal pan only when
 * it draws or hit-tests.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;


namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Structure holding data to draw a Linkam chart in WPF
    /// </summary>
    public class LinkamChart : Chart
    {
        #region Members
        /// <summary>
        /// Horizontal time axis; every line's X values are mapped through it, and the time line is
        /// bound to this instance.
        /// </summary>
        private XYAbscissaAxis xAxisTime = new XYAbscissaAxis(ChartType.LinkamLine);
        /// <summary>
        /// Left value axis, used by series whose settings have Axis == AxisLinePosition.Left.
        /// </summary>
        private OrdinateAxis yAxisTemperature = new OrdinateAxis(ChartType.LinkamLine);
        /// <summary>
        /// Right value axis, used by series whose settings have Axis == AxisLinePosition.Right.
        /// </summary>
        private OrdinateAxis yAxisPressure = new OrdinateAxis(ChartType.LinkamLine);
        /// <summary>
        /// Axis areas start as Rect.Empty and are only set by RecalculatesAreaRectangles during
        /// layout.
        /// </summary>
        private Rect xAxisTimeArea = Rect.Empty;
        private Rect yAxisTemperatureArea = Rect.Empty;
        private Rect yAxisPressureArea = Rect.Empty;
        /// <summary>
        /// Created in the constructor, so it is non-null unless a derived change clears it; the
        /// null checks below still guard every use.
        /// </summary>
        private LinkamTimeLine timeLine = null;
        /// <summary>
        /// Set when a zoom rectangle is applied on left button up and cleared by a right button up
        /// inside the plotting area; right button up is ignored while it is false.
        /// </summary>
        private bool isZoomed = false;
        /// <summary>
        /// Last raw mouse position, passed to the time line at draw time.
        /// </summary>
        private Point currentMousePos = new Point();
        /// <summary>
        /// One geometry per entry of ChartPlotSettingsCollection, filled in the same order by
        /// CalculatePointsAndRectangles; DrawLines indexes it by the settings index, so both must
        /// be rebuilt together.
        /// </summary>
        private GeometryCollection drawingGeometries = new GeometryCollection();
        #endregion

        #region Constructors
        /// <summary>
        /// Linkam Chart constructor; it draws Temperatures and Pressures in two axes respectively versus time.
        /// </summary>
        /// <param name="rc">the drawing rectangle</param>
        public LinkamChart(Rect rc)
            : base(rc)
        {
            // The Linkam chart cannot be switched to a custom layout.
            this.InternalCanCustom = false;
            this.IsCustom = false;

            this.ChType = ChartType.LinkamLine;

            // Only the time axis fixes its unit format automatically; both value axes keep the
            // format they are given.
            this.xAxisTime.Orientation = AxisOrientation.Horizontal;
            this.xAxisTime.LinePosition = AxisLinePosition.Bottom;
            this.xAxisTime.AxisAutoFixUnitFormat = true;


            this.yAxisTemperature.Orientation = AxisOrientation.Vertical;
            this.yAxisTemperature.LinePosition = AxisLinePosition.Left;
            this.yAxisTemperature.AxisAutoFixUnitFormat = false;

            this.yAxisPressure.Orientation = AxisOrientation.Vertical;
            this.yAxisPressure.LinePosition = AxisLinePosition.Right;
            this.yAxisPressure.AxisAutoFixUnitFormat = false;

            // The time line keeps this axis instance; assigning XAxisTime later does not rebind
            // it.
            this.timeLine = new LinkamTimeLine(this.xAxisTime, 0.0);
        }
        #endregion

        #region Properties
        /// <summary>
        /// gets the chart plot settings
        /// </summary>
        public PlotSettingsCollection PlotSettingsCollection
        {
            // Creates the collection on first read so callers never get null.
            get
            {
                if (ChartPlotSettingsCollection == null)
                    ChartPlotSettingsCollection = new PlotSettingsCollection();

                return ChartPlotSettingsCollection;
            }
        }


        /// <summary>
        /// gets or sets the Linkam X Axis for Time
        /// </summary>
        public XYAbscissaAxis XAxisTime
        {
            get { return this.xAxisTime; }
            set
            {
                // Only replaces the axis and notifies; the new axis is not laid out or given data
                // until the next data or layout pass.
                this.xAxisTime = value;
                base.OnPropertyChanged("XAxisTime");
            }
        }

        /// <summary>
        /// gets or sets the Linkam Y Axis for Pressure
        /// </summary>
        public OrdinateAxis YAxisPressure
        {
            get { return this.yAxisPressure; }
            set
            {
                this.yAxisPressure = value;
                base.OnPropertyChanged("YAxisPressure");
            }
        }

        /// <summary>
        /// gets or sets the Linkam Y Axis for Temperature or Volume
        /// </summary>
        public OrdinateAxis YAxisTemperature
        {
            get { return this.yAxisTemperature; }
            set
            {
                this.yAxisTemperature = value;
                base.OnPropertyChanged("YAxisTemperature");
            }
        }


        /// <summary>
        /// gets the timeline.
        /// </summary>
        public LinkamTimeLine TimeLine
        {
            get { return this.timeLine; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks if the mouse left button up Point is inside the drawing area
        /// </summary>
        /// <param name="pt">the mouse left button up point</param>
        /// <param name="isInZoomMode">is in zoom mode?</param>
        public void ProcessLinkamLeftButtonUp(Point pt, bool isInZoomMode)
        {
            if (isInZoomMode)
            {
                // Left button up in zoom mode: a release outside the chart rectangle just discards
                // the rectangle.
                Rect rc = this.Rect;
                if (rc.Contains(pt))
                {
                    // A click without a drag leaves ZoomRect empty; returning here skips both the
                    // zoom and the reset below.
                    if (this.ZoomRect.IsEmpty)
                        return;

                    this.ProcessLinkamZoomRectangle(this.ZoomRect);
                    this.isZoomed = true;
                }
                this.ZoomRect = Rect.Empty;
            }
        }

        /// <summary>
        /// Ends the zoom when the chart is zoomed and the mouse right button is released
        /// </summary>
        /// <param name="pt">the mouse right button up point</param>
        public void ProcessLinkamRightButtonUp(Point pt)
        {
            // Right button up only undoes a zoom; it does nothing while the chart is not zoomed.
            if (this.isZoomed)
            {
                this.ZoomRect = Rect.Empty;
                this.EndLinkamZoomRectangle(pt);
                // EndLinkamZoomRectangle resets the zoom only for a point inside the plotting
                // area, so the zoomed flag is cleared under the same condition and stays set
                // otherwise.
                if (PlottingArea.Contains(pt))
                    this.isZoomed = false;
            }
        }

        /// <summary>
        /// Updates the zoom rectangle while the mouse moves, limited to the plotting area
        /// </summary>
        /// <param name="pointBegin">the mouse Begin Point</param>
        /// <param name="pointEnd">the mouse End Point</param>
        public void ProcessLinkamMouseMoveWhileZoomRectangle(Point pointBegin, Point pointEnd)
        {
            double xBegin = pointBegin.X;
            double yBegin = pointBegin.Y;
            double xEnd = pointEnd.X;
            double yEnd = pointEnd.Y;
            double val;

            // Swaps the corners so a drag in any direction yields left/top as the begin values.
            if (xBegin > xEnd)
            {
                val = xBegin;
                xBegin = xEnd;
                xEnd = val;
            }
            if (yBegin > yEnd)
            {
                val = yBegin;
                yBegin = yEnd;
                yEnd = val;
            }

            // Clamps the rectangle to the plotting area. Example: begin (300, 80), end (120, 200)
            // and PlottingArea.Left 150 give x from 150 to 300, width 150.
            if (xBegin < this.PlottingArea.Left)
                xBegin = this.PlottingArea.Left;
            if (yBegin < this.PlottingArea.Top)
                yBegin = this.PlottingArea.Top;
            if (xEnd > this.PlottingArea.Right)
                xEnd = this.PlottingArea.Right;
            if (yEnd > this.PlottingArea.Bottom)
                yEnd = this.PlottingArea.Bottom;

            // Math.Max keeps width and height at zero when the whole drag lies outside the area
            // (the clamp can leave end before begin), since a WPF Rect rejects negative sizes.
            this.ZoomRect = new Rect(xBegin, yBegin, Math.Max(xEnd - xBegin, 0), Math.Max(yEnd - yBegin, 0));
        }

        /// <summary>
        /// Processes the Mouse moving position coordinate
        /// </summary>
        /// <param name="pt">the mouse moved point</param>
        /// <param name="isMouseOverTimeLine">is mouse over the time line or not</param>
        public void ProcessLinkamMouseMove(Point pt, ref bool isMouseOverTimeLine)
        {
            // The raw position is stored for drawing, while the hit test below uses a
            // pan-corrected copy.
            this.currentMousePos = pt;
            isMouseOverTimeLine = false;
            if (this.timeLine != null)
            {
                // The time line's cached position excludes the pan, so the pan is removed from the
                // point before testing; Point is a struct, so currentMousePos is unchanged.
                pt.Offset(-PanTransform.X, 0);

                if (timeLine.HitTest(pt)) isMouseOverTimeLine = true;
            }
        }

        /// <summary>
        /// mouse move for the time line with offset
        /// </summary>
        /// <param name="offsetXInPix">the offset in pixel</param>
        public void ProcessTimeLineMove(double offsetXInPix)
        {
            if (this.timeLine != null)
            {
                // Moves the line by pixels and raises NeedsRefresh so the owner redraws it.
                this.timeLine.Offset(offsetXInPix);
                base.OnPropertyChanged("NeedsRefresh");
            }
        }

        /// <summary>
        /// Checks whether the point where the zoom rectangle begins lies inside the plotting area.
        /// </summary>
        /// <param name="pt">the point to begin the zoom rectangle</param> 
        public void BeginLinkamZoomRectangle(Point pt)
        {
            if (!PlottingArea.Contains(pt))
                return;
        }

        /// <summary>
        /// Zooms the chart to the given rectangle.
        /// </summary>
        /// <param name="zoomRect">the Zoom Rectangle</param> 
        public void ProcessLinkamZoomRectangle(Rect zoomRect)
        {
            // Nothing to zoom without series or without a dragged rectangle.
            if (ChartPlotSettingsCollection.Count == 0 || zoomRect.IsEmpty)
                return;
            // Grows the rectangle by 1 pixel on each side, so a 98 pixel wide selection becomes
            // 100 wide.
            zoomRect.Inflate(1, 1);

            //Calculates scale factors
            double zoomMultiplyX, zoomMultiplyY;

            // Scale factor is plotting size over selection size. Example: a 400 pixel wide area
            // and a 100 pixel selection give zoomMultiplyX = 4, so the zoom becomes four times the
            // current one.
            zoomMultiplyX = this.PlottingArea.Width / zoomRect.Width;
            zoomMultiplyY = this.PlottingArea.Height / zoomRect.Height;

            //gets points to calculate X and Y panning offset
            Point plottingAreaCenter = new Point(PlottingArea.Left + PlottingArea.Width / 2,
                                            PlottingArea.Top + PlottingArea.Height / 2);
            // The selection center is taken without the current pan, so the offset below is
            // measured in unpanned chart pixels.
            Point zoomRectCenter = new Point(zoomRect.Left - PanTransform.X + zoomRect.Width / 2,
                                    zoomRect.Top - PanTransform.Y + zoomRect.Height / 2);

            //Initializing Pan Offsets
            double horizontalOffset, verticalOffset;
            // Distance that moves the selection center onto the area center. Example: area Left 50
            // and width 400 give center 250; a selection from 149 to 249 with no pan has center
            // 199, so the offset is 51.
            horizontalOffset = plottingAreaCenter.X - zoomRectCenter.X;
            verticalOffset = plottingAreaCenter.Y - zoomRectCenter.Y;

            //gets offsets in data units
            horizontalOffset /= ZoomX;
            verticalOffset /= ZoomY;

            //Sets new zoom factor
            SetZoom(ZoomX * zoomMultiplyX, ZoomY * zoomMultiplyY);
            // The axes must learn the new zoom before the offset is converted back and panning is
            // applied.
            ProcessZoomChangedCore();

            //gets offsets in pixeles
            horizontalOffset *= ZoomX;
            verticalOffset *= ZoomY;

            //Resets pan
            PanTransform.X = 0;
            PanTransform.Y = 0;

            //creates new center
            ProcessPanning(horizontalOffset, verticalOffset);
            // Marks the chart for redraw; point positions are recomputed by the layout pass.
            this.IsDirty = true;
        }

        /// <summary>
        /// Ends the rects drawing with ends the zoom with zoom factor =1.
        /// </summary>
        /// <param name="pt">the point to end the Pan movement</param> 
        public void EndLinkamZoomRectangle(Point pt)
        {
            // A right-button release outside the plotting area leaves the zoom untouched.
            if (!PlottingArea.Contains(pt))
                return;

            // Returns both zoom factors to 1; the pan transform is not reset here.
            SetZoom(1, 1);
            this.IsDirty = true;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Implementation of the RenderCore method in the chart
        /// </summary>
        /// <param name="dc">The DrawingContext to draw the object</param>  
        protected override void RenderCore(DrawingContext dc)
        {
            // Frame and axes are drawn unclipped, so labels outside the plotting area stay
            // visible.
            this.DrawFrame(dc);
            this.DrawAxes(dc);

            // Lines and the time line are clipped to the plotting area, hiding the parts that
            // panning or zooming moves outside; every Push needs the matching Pop below.
            dc.PushClip(new RectangleGeometry(PlottingArea));

            this.DrawLines(dc);

            dc.Pop();

            // The zoom rectangle is drawn last and outside the clip, on top of the lines.
            if (!this.ZoomRect.IsEmpty)
            {
                Pen penZoomRect = new Pen(Brushes.DarkGray, 1);
                // Brushes.Gray is a frozen shared brush, so it is cloned before its opacity is
                // changed.
                Brush brushZoomRect = Brushes.Gray.Clone();
                brushZoomRect.Opacity = 0.50;
                dc.DrawRectangle(brushZoomRect, penZoomRect, this.ZoomRect);
            }
        }

        /// <summary>
        /// Implements the ProcessChartableData in the chart
        /// </summary>
        protected override void ProcessChartableDataCore()
        {
            if (Chartable == null)
                return;

            // Rebuilds everything from the data source in order: settings from series, then axis
            // ranges from settings, then ticks from ranges.
            this.ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();

            this.InitPlotSettings();

            this.InitAxesValues();

            this.UpdateAxesTicks();
        }

        /// <summary>
        /// Implements the UpdateChartLegend in the chart
        /// </summary>
        /// <returns>legend height</returns>
        protected override double UpdateChartLegendCore()
        {
            // With no settings object the legend takes no height; with an empty collection the
            // legend is still initialized, with empty lists, and its height returned.
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
            {
                if (ChartPlotSettingsCollection != null && ChartPlotSettingsCollection.Count == 0)
                    return LegendContainer.Init(new List<string>(), new List<Brush>());
                else
                    return 0;
            }

            List<string> seriesNames = new List<string>();
            List<string> seriesKeys = new List<string>();
            List<Brush> valueBrushes = new List<Brush>();

            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                PlotSettings ps = ChartPlotSettingsCollection[i];
                // Hidden or unnamed series get no legend entry, so legend entries may be fewer
                // than settings.
                if (ps == null || ps.Name == null || ps.Visible == false)
                    continue;

                seriesNames.Add(ps.Name);
                seriesKeys.Add(ps.Key);
                valueBrushes.Add(ps.SeriesColor);
            }

            return LegendContainer.Init(seriesNames, valueBrushes);
        }

        /// <summary>
        /// Implements the UpdateChildRectangles in the chart
        /// </summary>
        protected override void UpdateChildRectanglesCore()
        {
            // No layout is possible before the chart area is known.
            if (ChartArea.IsEmpty)
                return;

            // The old plotting size is kept to rescale the pan when the area is resized.
            double lastWidth = PlottingArea.Width;
            double lastHeight = PlottingArea.Height;

            // Layout runs twice around the tick update because new ticks can change label sizes
            // and therefore the space each axis needs.
            this.RecalculatesAreaRectangles();
            this.UpdateAxesTicks();
            this.RecalculatesAreaRectangles();

            // Zero sizes are excluded to avoid division by zero or a meaningless factor, as on the
            // first layout.
            if (PlottingArea.Width != 0 && lastWidth != 0 && PlottingArea.Height != 0 && lastHeight != 0)
            {
                // The pan keeps its proportion to the area. Example: a pan of -100 with the width
                // going from 400 to 600 gives factor 1.5 and a new pan of -150.
                double horizontalScaleFactor = PlottingArea.Width / lastWidth;
                double verticalScaleFactor = PlottingArea.Height / lastHeight;

                double calculatedHorizontalOffset = PanTransform.X * horizontalScaleFactor;
                double calculatedVerticalOffset = PanTransform.Y * verticalScaleFactor;

                // Pan is only rescaled while zoomed on that axis and when the value actually
                // changes; ProcessPanning(0, 0) then reapplies the adjusted pan to the axes
                // without adding a further offset.
                if (horizontalScaleFactor != 0 && !double.IsNaN(calculatedHorizontalOffset) && PanTransform.X != calculatedHorizontalOffset && !double.IsNaN(PanTransform.X) && ZoomX != 1)
                {
                    PanTransform.X = calculatedHorizontalOffset;
                    this.ProcessPanning(0, 0);
                }
                if (!double.IsNaN(calculatedVerticalOffset) && PanTransform.Y != calculatedVerticalOffset && !double.IsNaN(PanTransform.Y) && ZoomY != 1)
                {
                    PanTransform.Y = calculatedVerticalOffset;
                    ProcessPanning(0, 0);
                }
            }

            // Ticks are refreshed for the final pan before all points are converted to pixels.
            this.UpdateAxesTicks();
            this.CalculatePointsAndRectangles();
        }

        /// <summary>
        /// Implements the ProcessPan in the chart
        /// </summary>
        /// <param name="panTransform">the input Pan Transform to process</param>
        protected override void ProcessPanCore(TranslateTransform panTransform)
        {
            // Both value axes follow the same vertical pan, so left and right series scroll
            // together.
            this.yAxisTemperature.ProcessPanChanged(panTransform.Y);
            this.yAxisPressure.ProcessPanChanged(panTransform.Y);
            this.xAxisTime.ProcessPanChanged(panTransform.X);
        }

        /// <summary>
        /// Implements the ProcessZoomChanged in the chart
        /// </summary>
        protected override void ProcessZoomChangedCore()
        {
            // Each axis receives both zoom factors.
            this.yAxisTemperature.ProcessZoomChanged(this.ZoomX, this.ZoomY);
            this.yAxisPressure.ProcessZoomChanged(this.ZoomX, this.ZoomY);
            this.xAxisTime.ProcessZoomChanged(this.ZoomX, this.ZoomY);
        }
        #endregion

        #region Private Methods
        private void DrawFrame(DrawingContext dc)
        {
            // The plotting area, not the whole chart area, is filled with the chart area
            // appearance and outlined with a 1 pixel black border.
            Brush brushChartArea = Chart.CreateFillAppearance(this.ChartAreaColor, Brushes.Transparent, this.ChartAreaFillStyle);

            dc.DrawRectangle(brushChartArea, new Pen(Brushes.Black, 1), PlottingArea);
        }

        private void DrawAxes(DrawingContext dc)
        {
            this.xAxisTime.Draw(dc);
            this.yAxisTemperature.Draw(dc);
            this.yAxisPressure.Draw(dc);
        }

        private void DrawLines(DrawingContext dc)
        {
            // Returns when there are no settings; otherwise each visible series is drawn with its
            // geometry at the same index.
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
                return;

            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                // Each entry is cast to LinePlotSettings, as created by InitPlotSettings.
                LinePlotSettings lps = (LinePlotSettings)ChartPlotSettingsCollection[i];
                if (lps.Visible == false)
                    continue;

                Pen linePen = new Pen(lps.SeriesColor, 1);
                Geometry drawingGeometry = drawingGeometries[i];
                dc.DrawGeometry(null, linePen, drawingGeometry);
            }

            if (this.timeLine != null)
            {
                // The time line is drawn inside the plot clip, shifted by the horizontal pan and
                // as tall as the plotting area.
                this.timeLine.DrawTimeLine(dc, this.PanTransform.X, this.PlottingArea.Height, this.currentMousePos, true);
            }
        }

        private void InitPlotSettings()
        {
            if (this.ChartDataSeriesCollection == null)
                return;

            // Old settings are always dropped first, so fewer than two series leave an empty
            // collection and no lines.
            if (ChartPlotSettingsCollection != null)
                ChartPlotSettingsCollection.Clear();
            else
                ChartPlotSettingsCollection = new PlotSettingsCollection();

            if (ChartDataSeriesCollection.Count < 2)
                return;

            // Series 0 gives the X value of each point; series 1 and later become one line each.
            DataSeries keyDS = this.ChartDataSeriesCollection[0];
            // Fallback X value for points that have no matching entry in the key series.
            object infVal = ObjectToConverters.ObjectToDouble(double.NaN, double.NaN, true);

            for (int i = 1; i < ChartDataSeriesCollection.Count; i++)
            {
                DataSeries dataSeries = this.ChartDataSeriesCollection[i];

                PlotSettings baseLps = new LinePlotSettings();
                LinePlotSettings lps = (LinePlotSettings)baseLps;
                // The type value is set as PhysiologyLine even though the chart itself is
                // LinkamLine.
                lps.ChartType = ChartType.PhysiologyLine;
                if (dataSeries is SingleColorDataSeries)
                    lps.SeriesColor = (dataSeries as SingleColorDataSeries).Color;

                ObservableCollection<LineItem> lineItems = new ObservableCollection<LineItem>();
                for (int j = 0; j < dataSeries.Values.Count; j++)
                {
                    // Points are paired by index. Example: 5 key values and a 7 value series give
                    // items 5 and 6 the fallback X.
                    object keyItemValue = infVal;
                    if (j < keyDS.Values.Count)
                        keyItemValue = keyDS.Values[j];
                    LineItem lpi = new LineItem(new Point(), keyItemValue, dataSeries.Values[j]);
                    lineItems.Add(lpi);
                }

                lps.Items = lineItems;
                baseLps.Key = dataSeries.Key;
                baseLps.Name = dataSeries.Name;
                baseLps.UnitFormat = dataSeries.UnitFormat;
                baseLps.Visible = true;
                // The series' axis position decides whether the line is scaled by the left or the
                // right axis in CalculatePointsAndRectangles.
                baseLps.Axis = (dataSeries as SingleColorDataSeries).AxisPosition;
                lps.LineStyle = Zenlelio.Micro.Graphics.LineDrawStyle.Solid;
                lps.ShowMarker = false;
                lps.LineFillStyle = Zenlelio.Micro.Graphics.FillStyle.Solid;

                ChartPlotSettingsCollection.Add(baseLps);
            }
        }

        private void InitAxesValues()
        {
            // Each axis gets the whole settings collection to compute its value range.
            this.yAxisTemperature.ProcessChartableData(ChartPlotSettingsCollection, true);
            this.yAxisPressure.ProcessChartableData(ChartPlotSettingsCollection, true);
            this.xAxisTime.ProcessChartableData(ChartPlotSettingsCollection, true);
        }

        private void UpdateAxesTicks()
        {
            this.xAxisTime.UpdateTicks();
            this.yAxisTemperature.UpdateTicks();
            this.yAxisPressure.UpdateTicks();
        }

        private void RecalculatesAreaRectangles()
        {
            // Starts from the full chart area, then carves out space for the three axes.
            this.PlottingArea = this.ChartArea;

            double neededSpaceY = this.yAxisTemperature.CalculateMinimumNeededSize();
            // No axis may take more than a third of the chart area in its direction.
            neededSpaceY = Math.Min(neededSpaceY, (ChartArea.Width / 3));
            double neededSpaceY1 = this.yAxisPressure.CalculateMinimumNeededSize();
            neededSpaceY1 = Math.Min(neededSpaceY1, (ChartArea.Width / 3));
            double neededSpaceX = this.xAxisTime.CalculateMinimumNeededSize();
            neededSpaceX = Math.Min(neededSpaceX, (ChartArea.Height / 3));

            // Example: chart area 600 x 400 at (0, 0) with needs of 60 left, 50 right and 30
            // bottom gives a plotting area at (60, 0) sized 490 x 370.
            PlottingArea = new Rect(new Point(ChartArea.Left + neededSpaceY, ChartArea.Top), new Size(ChartArea.Width - (neededSpaceY + neededSpaceY1), ChartArea.Height - neededSpaceX));

            // Left axis band lies just left of the plotting area and spans the full chart height;
            // in the example (0, 0, 60, 400).
            yAxisTemperatureArea = new Rect(PlottingArea.Left - neededSpaceY, ChartArea.Top, neededSpaceY, ChartArea.Height);
            yAxisTemperature.SetRect(yAxisTemperatureArea);
            // Grid lines of a vertical axis span the plotting width, and it runs from the top left
            // to the bottom left corner of the plotting area.
            yAxisTemperature.SetGridLength(PlottingArea.Width);
            yAxisTemperature.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.BottomLeft);


            // Right axis band starts at the plotting area's right edge; in the example (550, 0,
            // 50, 400).
            yAxisPressureArea = new Rect(PlottingArea.Right, ChartArea.Top, neededSpaceY1, ChartArea.Height);
            yAxisPressure.SetRect(yAxisPressureArea);
            yAxisPressure.SetGridLength(PlottingArea.Width);
            yAxisPressure.SetStartEndPosition(PlottingArea.TopRight, PlottingArea.BottomRight);

            // Time axis band sits under the plotting area with the same width; in the example (60,
            // 370, 490, 30).
            xAxisTimeArea = new Rect(PlottingArea.Left, PlottingArea.Bottom, PlottingArea.Width, neededSpaceX);
            xAxisTime.SetRect(xAxisTimeArea);
            xAxisTime.SetGridLength(PlottingArea.Height);
            xAxisTime.SetStartEndPosition(PlottingArea.BottomLeft, PlottingArea.BottomRight);
        }

        private void CalculatePointsAndRectangles()
        {
            // Without a plotting area no pixel positions can be computed and the old geometries
            // stay as they are.
            if (PlottingArea.Equals(Rect.Empty))
                return;

            // Geometries are rebuilt from scratch so their order matches the settings order.
            drawingGeometries.Clear();

            foreach (PlotSettings ps in ChartPlotSettingsCollection)
            {
                LinePlotSettings lps = (LinePlotSettings)ps;
                if (lps == null)
                    continue;

                // Each series is bound to the time axis before its geometry is built.
                lps.XAxis = xAxisTime;

                foreach (LineItem lpi in lps.Items)
                {
                    // Items with a null or DBNull X or Y are skipped and keep their previous
                    // point.
                    if (lpi.ItemValueY == null || lpi.ItemValueY.GetType() == typeof(DBNull) || lpi.ItemValueX == null || lpi.ItemValueX.GetType() == typeof(DBNull))
                        continue;

                    double valX = 0, valY = 0;
                    // Values that cannot be converted to double are skipped the same way.
                    try
                    {
                        valX = ChartValuesConverters.ObjectToDouble(lpi.ItemValueX);
                        valY = ChartValuesConverters.ObjectToDouble(lpi.ItemValueY);
                    }
                    catch
                    {
                        continue;
                    }

                    Point pt = new Point();
                    // On a linear scale the value is taken relative to the axis minimum, since
                    // GetPixelValue receives the distance from the axis start.
                    if (this.xAxisTime.ScaleType == ChartScaleType.Linear)
                        valX -= this.xAxisTime.MinValue;

                    double pixelValueX = xAxisTime.GetPixelValue(valX);
                    // X grows to the right from the plotting area's left edge, shifted by the
                    // current horizontal pan.
                    pt.X = PlottingArea.Left + pixelValueX;
                    pt.X += PanTransform.X;


                    if (lps.Axis == AxisLinePosition.Left)
                    {
                        if (this.yAxisTemperature.ScaleType == ChartScaleType.Linear)
                            valY -= this.yAxisTemperature.MinValue;

                        double pixelValueY = yAxisTemperature.GetPixelValue(valY);
                        // Pixel Y grows downward, so the height is measured up from the bottom
                        // edge; the vertical pan is then added.
                        pt.Y = PlottingArea.Bottom - pixelValueY;
                        pt.Y += PanTransform.Y;
                    }
                    else if (lps.Axis == AxisLinePosition.Right)
                    {
                        if (this.yAxisPressure.ScaleType == ChartScaleType.Linear)
                            valY -= this.yAxisPressure.MinValue;

                        double pixelValueY1 = yAxisPressure.GetPixelValue(valY);
                        pt.Y = PlottingArea.Bottom - pixelValueY1;
                        pt.Y += PanTransform.Y;
                    }

                    // A series whose axis is neither Left nor Right keeps Y at 0, the top of the
                    // control.
                    lpi.ItemPoint = pt;
                }
                // Builds the line from the item points just set.
                Geometry lineGeometry = lps.GetXYLinesGeometry();
                drawingGeometries.Add(lineGeometry);
            }
        }
        #endregion
    }



    /// <summary> 
    /// Vertical time line drawn over the chart at a value of the abscissa axis
    /// </summary> 
    public class LinkamTimeLine : INotifyPropertyChanged
    {
        #region private fields
        /// <summary>
        /// Axis whose StartPoint is the line's base and origin for horizontalPosition; every method
        /// except HitTest returns early when it is null.
        /// </summary>
        ChartAxis refAxis = null;
        Pen pen = new Pen(Brushes.Blue, 2);
        /// <summary>
        /// Line height in pixels, set on each draw; until the first draw it is 0.
        /// </summary>
        double length = 0;
        double value = double.NaN;
        /// <summary>
        /// Pixel distance of the line from the axis start point, without pan.
        /// </summary>
        double horizontalPosition = double.NaN;
        #endregion

        #region ctor
        /// <summary>
        /// Initializes the TimeLine structure
        /// </summary>
        /// <param name="refAxis">reference ablscissa axis for the Time Line</param>
        /// <param name="value">initial position for the Time Line</param>
        public LinkamTimeLine(ChartAxis refAxis, double value)
        {
            // The axis is stored before Value is set so the setter can compute the pixel position.
            this.refAxis = refAxis;
            this.Value = value;
        }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Implementation of the PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region properties

        /// <summary>
        /// gets or sets the reference value of the time line
        /// </summary>
        public double Value
        {
            get { return this.value; }
            set
            {
                // Only a real change updates the position and notifies; setting the same value
                // does nothing. A NaN value never equals itself, so it is always treated as a
                // change.
                if (this.value != value)
                {
                    this.value = value;

                    if(this.refAxis != null)
                         this.horizontalPosition = this.refAxis.GetPixelValue((this.value - this.refAxis.MinValue));

                    this.RaisePropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// the length of the Time Line
        /// </summary>
        protected double Length
        {
            get { return length; }
            set { length = value; }
        }
        #endregion

        #region public methods


        /// <summary>
        /// moves the position of the time line with an offset, normaly from a Pan operation
        /// </summary>
        /// <param name="offsetXInPix">the offset to move the position X of the time line</param>
        public void Offset(double offsetXInPix)
        {
            // Moves the line by pixels and converts the result back into an axis value.
            if (refAxis == null) return;

            Point pt = refAxis.StartPoint;
            // Example: start X 50, position 100 and an offset of 20 give 170, so the new position
            // is 120 pixels from the start.
            double newXCoord = pt.X + this.horizontalPosition;
            newXCoord += offsetXInPix;

            this.horizontalPosition = newXCoord - pt.X;
            // The setter then recomputes the position from the converted value, keeping value and
            // position consistent.
            this.Value = refAxis.GetValueFromPixelCoordinate(this.horizontalPosition);
        }

        /// <summary>
        /// Checks if a point hits the time line
        /// </summary>
        /// <param name="pt">the point to test</param>
        /// <returns>return true if the Point hit the timeline</returns>
        public bool HitTest(Point pt)
        {
            double xCoord;

            // Assumes refAxis is set; unlike the other methods this one has no null check.
            Point pt0 = refAxis.StartPoint;

            xCoord = pt0.X + this.horizontalPosition;

            bool isHit = false;
            // Hit band is 2 pixels either side of the line. Example: a line at x 170 is hit by x
            // 168 through 172.
            if (pt.X >= xCoord - 2 && pt.X <= xCoord + 2) isHit = true;

            // Vertically the hit covers the line from the axis baseline up by Length; before the
            // first draw Length is 0, so only y equal to the baseline hits.
            if (pt.Y < refAxis.StartPoint.Y - this.Length || pt.Y > refAxis.StartPoint.Y) isHit = false;

            return isHit;
        }

        /// <summary>
        /// Draws the time line into the dc
        /// </summary>
        /// <param name="dc">DrawingContext where time line is drawn</param>
        /// <param name="panoffsetX">the offset from Pan Action</param>
        /// <param name="height">height of the time line</param>
        /// <param name="mousePos">the current position of the mouse</param>
        /// <param name="showValue">show value of the time line</param>
        public void DrawTimeLine(DrawingContext dc, double panoffsetX, double height, Point mousePos, bool showValue)
        {
            if (refAxis == null) return;

            Length = height;

            // Position is recomputed from the value on each draw so zoom changes move the line to
            // the right pixel.
            this.horizontalPosition = refAxis.GetPixelValue(value - refAxis.MinValue);

            Point pt0 = refAxis.StartPoint;

            // The pan is added only here; the stored position stays pan-free.
            Point startPt = new Point(pt0.X + this.horizontalPosition + panoffsetX, pt0.Y);
            Point endPt = new Point(pt0.X + this.horizontalPosition + panoffsetX, pt0.Y - Length);

            dc.DrawLine(pen, startPt, endPt);

            if (showValue)
            {
                // Label shows the value in the axis' display format at size 11, in the line's
                // brush.
                FormattedText text = new FormattedText(value.ToString(this.refAxis.AxisFormatValuesDisplay),
                                                        System.Globalization.CultureInfo.CurrentCulture,
                                                        System.Windows.FlowDirection.LeftToRight,
                                                        new Typeface(Chart.FontFamily), 11, pen.Brush);

                // Label is anchored at the middle of the line's height.
                Point textPt = new Point(startPt.X, (startPt.Y + endPt.Y) / 2);

                // A label that would reach past the axis end is placed to the left of the line
                // instead.
                if (textPt.X + text.Width >= refAxis.EndPoint.X)
                {
                    textPt.Offset(-(text.Width + 2), 2);
                }
                else if (textPt.Y + text.Height >= refAxis.StartPoint.Y)
                {
                    textPt.Offset(2, -(text.Height + 2));
                }
                else
                {
                    textPt.Offset(2, 2);
                }

                dc.DrawText(text, textPt);
            }
        }
        #endregion

        #region private methods

        /// <summary>
        /// Raise the PropertyChanged event
        /// </summary>
        /// <param name="property">name of the changed property</param>
        protected void RaisePropertyChanged(string property)
        {
            // Raised only when a handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
