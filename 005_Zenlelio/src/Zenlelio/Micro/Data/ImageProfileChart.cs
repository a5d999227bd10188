using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// A ImageProfile chart object
    /// </summary>
    public class ImageProfileChart : Chart
    {
        #region PublicNestedType

        /// <summary>
        /// The event argument that provides new chart calipher measurement.
        /// </summary>
        public class NewChartCalipherMeasurementArgs
        {
            /// <summary>
            /// This holds the caliper's low and high axis values at the time the event is raised.
            /// HighValue may be NaN for a caliper that has not been completed.
            /// </summary>
            public double LowValue { get; set; }
            public double HighValue { get; set; }
        }

        #endregion


        #region Fields

        /// <summary>
        /// The x-axis of the chart.
        /// </summary>
        protected XYAbscissaAxis xAxis = new XYAbscissaAxis(ChartType.ImageProfileLine);

        /// <summary>
        /// The y-axis of the chart.
        /// </summary>
        protected OrdinateAxis yAxis = new OrdinateAxis(ChartType.ImageProfileLine);

        /// <summary>
        /// The rectangle of the xAxis.
        /// </summary>
        Rect xAxisArea = Rect.Empty;

        /// <summary>
        /// The rectangle of the yAxis.
        /// </summary>
        Rect yAxisArea = Rect.Empty;

        /// <summary>
        /// The mouse's position when it is on the plotting area and the mouse's left button is down.
        /// </summary>
        protected Point currentMeasureToolPos = new Point();

        /// <summary>
        /// The mouse's real time position.
        /// </summary>
        protected Point currentMousePos = new Point();

        /// <summary>
        /// The line geometries of the plotted series.
        /// </summary>
        protected GeometryCollection drawingGeometries = new GeometryCollection();

        /// <summary>
        /// This doOptimization should be initialized to true to improve performance.
        /// </summary>
        private const bool doOptimization = true;

        /// <summary>
        /// Set to true when the chart is zoomed.
        /// </summary>
        private bool isZoomed = false;

        /// <summary>
        /// The currently measurement mode of the chart.
        /// </summary>
        private ChartMeasurementMode measurementMode;

        /// <summary>
        /// The currently measurement tool.
        /// </summary>
        private ChartMeasurementTool currentMeasurementTool;

        /// <summary>
        /// Is chart's marker moved.
        /// </summary>
        protected bool isMoving = false;

        /// <summary>
        /// Current X-Value of the chart measurement tool.
        /// </summary>
        private double currentMeasureValueX = 0;

        /// <summary>
        /// Visualize the measured value of chart.
        /// </summary>
        protected bool showMeasureValue = true;

        #endregion


        #region Constructor & Destructor

        /// <summary>
        /// Construct a ImageProfile chart object
        /// </summary>
        public ImageProfileChart(Rect rc)
            : base(rc)
        {
            InternalCanCustom = false;
            IsCustom = false;

            ChType = ChartType.ImageProfileLine;

            xAxis.Orientation = AxisOrientation.Horizontal;
            xAxis.LinePosition = AxisLinePosition.Bottom;
            xAxis.AxisAutoFixUnitFormat = true;

            yAxis.Orientation = AxisOrientation.Vertical;
            yAxis.LinePosition = AxisLinePosition.Left;
            yAxis.AxisAutoFixUnitFormat = false;

            // The setter is used instead of the field so that tool event hookup always goes
            // through one path.
            this.MeasurementTool = null;
        }

        #endregion


        #region Event Handler

        public event System.EventHandler<NewChartCalipherMeasurementArgs> NewChartCalipherMeasurement;

        #endregion


        #region Properties

        /// <summary>
        /// Gets the plot settings of chart
        /// </summary>
        public PlotSettingsCollection PlotSettingsCollection
        {
            get
            {
                if (ChartPlotSettingsCollection == null)
                {
                    ChartPlotSettingsCollection = new PlotSettingsCollection();
                }
                return ChartPlotSettingsCollection;
            }
        }

        /// <summary>
        /// Gets or sets the x-axis of the chart
        /// </summary>
        public XYAbscissaAxis XAxis
        {
            get { return xAxis; }
            set
            {
                xAxis = value;
                OnPropertyChanged("XAxis");
            }
        }

        /// <summary>
        /// Gets or sets the y-axis of the chart
        /// </summary>
        public OrdinateAxis YAxis
        {
            get { return yAxis; }
            set
            {
                yAxis = value;
                OnPropertyChanged("YAxis");
            }
        }

        /// <summary>
        /// Gets or sets the measurement mode of the chart
        /// </summary>
        public ChartMeasurementMode MeasurementMode
        {
            get
            {
                return measurementMode;
            }
            set
            {
                // Leaving mode None, or changing to a different mode, drops the current tool and
                // resets the cursor position. Setting the same non-None mode again keeps the tool.
                if ((measurementMode == ChartMeasurementMode.Normal) || (measurementMode != value))
                {
                    MeasurementTool = null;
                    // Resetting to (0,0) also resets CurrentMeasureValueX through
                    // SetCurrentMeasureToolPos. Because the position is then (0,0), DrawLines will
                    // not draw the cross line.
                    SetCurrentMeasureToolPos(new Point(0.0, 0.0));
                    OnPropertyChanged("CheckIsMeasurementValid");
                }

                measurementMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the measurement tool of the chart
        /// </summary>
        public ChartMeasurementTool MeasurementTool
        {
            get { return currentMeasurementTool; }
            set
            {
                // The handler is unhooked from the old tool before it is replaced, so a discarded
                // tool no longer raises caliper events from this chart.
                if (currentMeasurementTool != null)
                {
                    currentMeasurementTool.PropertyChanged -= CurrentMeasurementTool_PropertyChanged;
                }

                currentMeasurementTool = value;
                if (currentMeasurementTool != null)
                {
                    currentMeasurementTool.PropertyChanged += CurrentMeasurementTool_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Make the property of measurement tool range change for triggering event "PropertyChanged"
        /// </summary>
        public void RaiseChartCaliperMeasurement()
        {
            if (currentMeasurementTool != null)
            {
                // Raising "HighValue" sends the caliper's current low and high values to
                // NewChartCalipherMeasurement listeners without changing them. For a picker the
                // cast in the handler fails, so nothing is raised.
                currentMeasurementTool.RaisePropertyChanged("HighValue");
            }
        }

        /// <summary>
        /// Make the property of measurement tool position change for triggering event "PropertyChanged"
        /// </summary>
        private void CurrentMeasurementTool_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ChartCaliper chartMeasurementTool = sender as ChartCaliper;
            if (chartMeasurementTool != null)
            {
                // Only changes to a caliper's range are reported to listeners. Other property
                // changes on the tool are ignored.
                if ((e.PropertyName == "HighValue") || (e.PropertyName == "LowValue"))
                {
                    if (NewChartCalipherMeasurement != null)
                    {
                        NewChartCalipherMeasurementArgs newMeasurement = new NewChartCalipherMeasurementArgs()
                                {
                                    LowValue = chartMeasurementTool.LowValue,
                                    HighValue = chartMeasurementTool.HighValue
                                };
                        NewChartCalipherMeasurement(this, newMeasurement);
                    }
                }
            }
        }

        /// <summary>
        /// The font used for legend text
        /// </summary>
        public TypefaceFont LegendTypefaceFont
        {
            get { return LegendContainer.LegendTypefaceFont; }
            set { LegendContainer.LegendTypefaceFont = value; }
        }

        /// <summary>
        /// Gets or sets the measure current X Value of the chart measurement tool
        /// and recalculate measurement tools if any valid to match current X value
        /// </summary>
        public double CurrentMeasureValueX
        {
            get
            {
                return currentMeasureValueX;
            }

            set
            {
                // The equality check stops the loop with ProcessPickerMove, which sets this
                // property from the picker's own value.
                if (currentMeasureValueX != value)
                {
                    // CurrentMeasureValueX is a value as a fraction of the reference axis maximum.
                    // Setting it moves a picker to MaxValue * fraction, so with MaxValue 200, a
                    // value of 0.25 puts the picker at 50.
                    currentMeasureValueX = value;
                    if ((currentMeasurementTool != null) && (currentMeasurementTool.ReferentAxis != null))
                    {
                        ChartPicker picker = currentMeasurementTool as ChartPicker;
                        if (picker != null)
                        {
                            // A caliper tool is left alone here. Only a picker follows the
                            // fractional value.
                            picker.Value = currentMeasurementTool.ReferentAxis.MaxValue * value;
                        }
                    }

                    OnPropertyChanged("CurrentMeasureValueX");
                    OnPropertyChanged("NeedsRefresh");
                }
            }
        }

        #endregion


        #region Interface

        /// <summary>
        /// Processes the left mouse button up operation for the image profile chart.
        /// </summary>
        /// <param name="pt">The mouse's position when releasing left mouse button.</param>
        /// <param name="isInZoomMode">Is chart zoom mode.</param>
        public void ProcessProfileLeftButtonUp(Point pt, bool isInZoomMode)
        {
            if (isInZoomMode)
            {
                // A release outside the chart rectangle discards the drag without zooming. A
                // release inside with an empty rectangle returns early and leaves ZoomRect as it
                // is.
                if (Rect.Contains(pt))
                {
                    if (ZoomRect.IsEmpty)
                    {
                        return;
                    }

                    ProcessProfileZoomRectangle(ZoomRect);
                    isZoomed = true;
                }

                ZoomRect = System.Windows.Rect.Empty;
            }

            isMoving = false;
        }

        /// <summary>
        /// Processes the right mouse button up operation for the image profile chart.
        /// </summary>
        /// <param name="pt"></param>
        public void ProcessProfileRightButtonUp(Point pt)
        {
            // The right button undoes a zoom only after a rectangle zoom was applied. The reset
            // and the clearing of the flag happen only if the click lies in the plotting area.
            if (isZoomed)
            {
                // remove the zoom rectangle
                ZoomRect = Rect.Empty;
                EndProfileZoomRectangle(pt);

                if (PlottingArea.Contains(pt))
                    isZoomed = false;
            }

            isMoving = false;
        }

        /// <summary>
        /// Processes the mouse move while the zoom rectangle mouse operation is on, and calculates the new zoomRect.
        /// X coordinates must be on the x-Axis.
        /// </summary>
        /// <param name="pointBegin">The mouse left button down point.</param>
        /// <param name="pointEnd">Current mouse position.</param>
        public void ProcessProfileMouseMoveWhileZoomRectangle(Point pointBegin, Point pointEnd)
        {
            double left = pointBegin.X;
            double top = pointBegin.Y;
            double right = pointEnd.X;
            double bottom = pointEnd.Y;

            // The two points are put in order so a drag in any direction gives a rectangle with a
            // positive size.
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

            // Clipping to the plotting area keeps the zoom rectangle inside the drawn data.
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

            // Math.Max guards against a negative width or height when the whole drag lies outside
            // the plot, which would make the Rect constructor throw.
            ZoomRect = new Rect(left, top, Math.Max(right - left, 0), Math.Max(bottom - top, 0));
        }

        /// <summary>
        /// Processes the mouse move when the mouse is on the image profile chart plotting area and captured the measurement tools.
        /// Specifically captures the measure tool types.
        /// </summary>
        /// <param name="pt">The position of mouse.</param>
        /// <param name="measurementTool">The measurement tool that the mouse captured.</param>
        /// <param name="caliperSensArea">The sensitive region that the mouse captured.</param>
        public void ProcessProfileMouseMove(Point pt, out ChartMeasurementMode measurementTool, out ChartCaliperSensitiveArea caliperSensArea)
        {
            // Normal and None are the results when nothing is hit. The ref parameters are reset on
            // every call, so a caller never keeps a stale hit.
            measurementTool = ChartMeasurementMode.Normal;
            caliperSensArea = ChartCaliperSensitiveArea.None;
            currentMousePos = pt;

            // tool validity
            if (MeasurementTool == null)
            {
                return;
            }

            if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker)
            {
                ChartPicker picker = MeasurementTool as ChartPicker;
                if (picker != null)
                {
                    // The tool is hit-tested in unpanned coordinates, so the pan is taken off
                    // along the axis the tool measures. This is X for a picker and an X caliper,
                    // and Y for a Y caliper.
                    pt.Offset(-PanTransform.X, 0.0);
                    if (picker.HitTest(pt))
                    {
                        measurementTool = ChartMeasurementMode.Picker;
                        return;
                    }
                }
            }
            else if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
            {
                ChartCaliper caliperX = MeasurementTool as ChartCaliper;
                if (caliperX != null)
                {
                    pt.Offset(-PanTransform.X, 0.0);
                    if (caliperX.HitTest(pt, ref caliperSensArea))
                    {
                        measurementTool = ChartMeasurementMode.CaliperX;
                        return;
                    }
                }
            }
            else if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY)
            {
                ChartCaliper caliperY = MeasurementTool as ChartCaliper;
                if (caliperY != null)
                {
                    pt.Offset(0.0, -PanTransform.Y);
                    if (caliperY.HitTest(pt, ref caliperSensArea))
                    {
                        measurementTool = ChartMeasurementMode.CaliperY;
                    }
                }
            }
        }

        /// <summary>
        /// Processes the chart picker location update.
        /// </summary>
        /// <param name="offsetXInPix">Offset.</param>
        public void ProcessPickerMove(double offsetXInPix)
        {
            // MeasurementTool is not checked for null, so these move handlers expect a tool to
            // exist.
            if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker)
            {
                ChartPicker picker = MeasurementTool as ChartPicker;
                if (picker != null)
                {
                    isMoving = true;

                    // update picker position and then the measurement value
                    picker.Offset(offsetXInPix);
                    // A zero maximum would divide by zero, so in that case the fraction is not
                    // updated.
                    if ((picker.ReferentAxis != null) && (picker.ReferentAxis.MaxValue != 0.0))
                    {
                        CurrentMeasureValueX = picker.Value /  picker.ReferentAxis.MaxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Processes the x-caliper location update.
        /// </summary>
        /// <param name="lowOffsetXInPix">The left offset.</param>
        /// <param name="highOffsetXInPix">The right offset.</param>
        public void ProcessXCaliperMove(double lowOffsetXInPix, double highOffsetXInPix, ref bool swapPlace)
        {
            if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
            {
                ChartCaliper caliper = MeasurementTool as ChartCaliper;
                if (caliper != null)
                {
                    isMoving = true;

                    // update caliper position and then the measurement value
                    caliper.OffsetCaliper(lowOffsetXInPix, highOffsetXInPix, PanTransform.X, PanTransform.Y, ref swapPlace);
                }
            }
        }

        /// <summary>
        /// Processes the x-connector location update.
        /// </summary>
        /// <param name="offsetYInPix">The top offset.</param>
        public void ProcessXConnectorMove(double offsetYInPix)
        {
            if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX)
            {
                ChartCaliper caliper = MeasurementTool as ChartCaliper;
                if (caliper != null)
                {
                    caliper.OffsetConnector(offsetYInPix);
                }
            }
        }

        /// <summary>
        /// Processes the y-caliper location update.
        /// </summary>
        /// <param name="lowOffsetYInPix">The lower offset.</param>
        /// <param name="highOffsetYInPix">The higher offset.</param>
        public void ProcessYCaliperMove(double lowOffsetYInPix, double highOffsetYInPix, ref bool swapPlace)
        {
            if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY)
            {
                ChartCaliper caliper = MeasurementTool as ChartCaliper;
                if (caliper != null)
                {
                    isMoving = true;

                    // update caliper position and then the measurement value
                    caliper.OffsetCaliper(lowOffsetYInPix, highOffsetYInPix, PanTransform.X, PanTransform.Y, ref swapPlace);
                }
            }
        }

        /// <summary>
        /// Processes the y-connector location update.
        /// </summary>
        /// <param name="offsetXInPix">The left offset.</param>
        public void ProcessYConnectorMove(double offsetXInPix)
        {
            if (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY)
            {
                ChartCaliper caliper = MeasurementTool as ChartCaliper;
                if (caliper != null)
                {
                    caliper.OffsetConnector(offsetXInPix);
                }
            }
        }

        /// <summary>
        /// Begin the zoom rectangle operation on image profile chart.
        /// </summary>
        /// <param name="pt">The position of mouse.</param>
        public void BeginProfileZoomRectangle(Point pt)
        {
            bool isInPlottingArea = PlottingArea.Contains(pt);
        }

        /// <summary>
        /// Processes the chart zoom rectangle operation.
        /// </summary>
        /// <param name="zoomRect">The rectangle region that the drag mouse operation.</param>
        public void ProcessProfileZoomRectangle(Rect zoomRect)
        {
            // Without plot settings, or with an empty rectangle, nothing is zoomed, and the zoom
            // and pan stay as they are.
            if ((ChartPlotSettingsCollection.Count == 0) || (zoomRect.IsEmpty))
            {
                // No data or no zoom
                return;
            }

            Rect rc = zoomRect;
            // Growing the rectangle by one pixel on each side keeps rc.Width and rc.Height above
            // zero for a zero-size drag, so the scale factors below stay finite. A 0x0 drag
            // becomes 2x2, so a 400-pixel-wide plot zooms by 200.
            rc.Inflate(1.0, 1.0);
            double scaleX = PlottingArea.Width / rc.Width;
            double scaleY = PlottingArea.Height / rc.Height;

            Point centerBefore = new Point(PlottingArea.Left + PlottingArea.Width / 2, PlottingArea.Top + PlottingArea.Height / 2);
            Point centerAfter = new Point(rc.Left - PanTransform.X + rc.Width / 2, rc.Top - PanTransform.Y + rc.Height / 2);
            // dx and dy are the pixel shift that brings the centre of the dragged rectangle to the
            // centre of the plot. The current pan is taken out first, so the rectangle is measured
            // in unpanned coordinates.
            double dx = centerBefore.X - centerAfter.X;
            double dy = centerBefore.Y - centerAfter.Y;
            // Dividing by the old zoom and multiplying by the new zoom after SetZoom turns the
            // shift into pixels of the new scale. For example, a 50-pixel shift at zoom 2 that
            // becomes zoom 6 turns into a 150-pixel pan.
            dx /= ZoomX;
            dy /= ZoomY;

            // The zoom multiplies the current zoom, so repeated rectangle zooms build on one
            // another. ProcessZoomChangedCore must then run so the axes take the new zoom before
            // the pan is applied.
            SetZoom(ZoomX * scaleX, ZoomY * scaleY);
            ProcessZoomChangedCore();

            dx *= ZoomX;
            dy *= ZoomY;
            // The pan is reset before ProcessPanning so the new offset replaces the old pan
            // instead of adding to it.
            PanTransform.X = 0;
            PanTransform.Y = 0;
            ProcessPanning(dx, dy);

            IsDirty = true;
        }

        /// <summary>
        /// End the zoom rectangle operation on image profile chart.
        /// </summary>
        /// <param name="pt">The position of mouse.</param>
        public void EndProfileZoomRectangle(Point pt)
        {
            bool isInPlottingArea = PlottingArea.Contains(pt);
            if (!isInPlottingArea)
            {
                return;
            }

            SetZoom(1.0, 1.0);
            IsDirty = true;
        }

        /// <summary>
        /// Creates a chart picker with its initial position at mouse click point.
        /// </summary>
        /// <param name="position">The mouse clicked position that is on the image profile chart.</param>
        public void CreatePicker(Point position)
        {
            // The click is turned into a value relative to the unpanned plot's left edge. This
            // matches how CalculatePointsAndRectangles adds the pan when it maps values to pixels.
            double value = xAxis.GetValueFromPixelCoordinate(position.X - PlottingAreaBoundingRect.Left - PanTransform.X);
            MeasurementTool = new ChartPicker(xAxis, value);

            OnPropertyChanged("CheckIsMeasurementValid");
        }

        /// <summary>
        /// Creates(update only) a chart caliper from low or high x-coordinate with format 'center_scr | range_src'.
        /// </summary>
        /// <param name="lowPos">The left X coordinate in the plot area.</param>
        /// <param name="highPos">The right X coordinate in the plot area.</param>
        public void CreateXCaliper(double lowPos, double highPos)
        {
            double value1, value2;
            value1 = value2 = double.NaN;
            if (!double.IsNaN(lowPos))
            {
                value1 = xAxis.GetValueFromPixelCoordinate(lowPos - PlottingAreaBoundingRect.Left - PanTransform.X);
            }

            if (!double.IsNaN(highPos))
            {
                value2 = xAxis.GetValueFromPixelCoordinate(highPos - PlottingAreaBoundingRect.Left - PanTransform.X);
            }

            // if measurement tool is null, create a new ChartCaliper object
            if ((MeasurementTool == null) && !double.IsNaN(lowPos))
            {
                MeasurementTool = new ChartCaliper(xAxis, false, value1, value2);
            }
            // and also, Change high value
            else if ((MeasurementTool != null) && !double.IsNaN(lowPos) && !double.IsNaN(highPos))
            {
                ChartCaliper caliper = MeasurementTool as ChartCaliper;
                if (caliper != null)
                {
                    caliper.LowValue = value1;
                    caliper.HighValue = value2;
                    // recalculate result of measurement tool, fire an OnPropertyChanged("CheckIsMeasurementValid") event for its dependent property by factory.
                    OnPropertyChanged("CheckIsMeasurementValid");
                }
            }
        }

        /// <summary>
        /// Creates(update only) a chart caliper from low or high y-coordinate with format 'center_scr | range_src'.
        /// </summary>
        /// <param name="lowPos">The lower Y coordinate in the plot area.</param>
        /// <param name="highPos">The higher Y coordinate in the plot area.</param>
        public void CreateYCaliper(double lowPos, double highPos)
        {
            double value1, value2;
            value1 = value2 = double.NaN;
            if (!double.IsNaN(lowPos))
            {
                // The Y pixel is flipped because screen Y grows downward while the axis value
                // grows upward. The pan is added back with the opposite sign to X.
                value1 = yAxis.GetValueFromPixelCoordinate(PlottingAreaBoundingRect.Bottom - lowPos + PanTransform.Y);
            }

            if (!double.IsNaN(highPos))
            {
                value2 = yAxis.GetValueFromPixelCoordinate(PlottingAreaBoundingRect.Bottom - highPos + PanTransform.Y);
            }

            // if measurement tool is null, create a new ChartCaliper object
            if ((MeasurementTool == null) && !double.IsNaN(lowPos))
            {
                MeasurementTool = new ChartCaliper(yAxis, true, value1, value2);
            }
            // and also, Change high value
            else if ((MeasurementTool != null) && !double.IsNaN(lowPos) && !double.IsNaN(highPos))
            {
                ChartCaliper caliper = MeasurementTool as ChartCaliper;
                if (caliper != null)
                {
                    caliper.LowValue = value1;
                    caliper.HighValue = value2;
                    // recalculate result of measurement tool, fire an OnPropertyChanged("CheckIsMeasurementValid") event for its dependent property by factory.
                    OnPropertyChanged("CheckIsMeasurementValid");
                }
            }
        }

        /// <summary>
        /// Sets the caliper connector position.
        /// </summary>
        /// <param name="xPos">The x position of mouse.</param>
        /// <param name="yPos">The y position of mouse.</param>
        public void SetCaliperConnectorPosition(double xPos, double yPos)
        {
            if (MeasurementTool == null) 
            {
                return;
            }

            // The cross-line position is reset so the dashed guide line stops drawing once a tool
            // exists.
            currentMeasureToolPos.X = 0.0;
            currentMeasureToolPos.Y = 0.0;
            if ((MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX) || (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY))
            {
                ChartCaliper caliper = MeasurementTool as ChartCaliper;
                if (caliper != null)
                {
                    caliper.SetCaliperConnectorPosition(xPos, yPos);
                }
            }
        }

        /// <summary>
        /// Sets the current measurement tool position.
        /// </summary>
        /// <param name="pos">Current position.</param>
        public void SetCurrentMeasureToolPos(Point pos)
        {
            currentMeasureToolPos = pos;

            // convert current coordinate to real value
            double value = xAxis.GetValueFromPixelCoordinate(currentMeasureToolPos.X - PlottingAreaBoundingRect.Left - PanTransform.X);

            // With a zero axis maximum the raw value is stored instead of a fraction, so
            // CurrentMeasureValueX then has a different meaning.
            if (xAxis.MaxValue != 0.0)
            {
                CurrentMeasureValueX = value / xAxis.MaxValue;
            }
            else
            {
                CurrentMeasureValueX = value;
            }
        }
        #endregion


        #region Drawing & Rendering

        /// <summary>
        /// Render the image profile chart on the desired drawing context.
        /// </summary>
        /// <param name="dc">The context as a drawing.</param>
        protected override void RenderCore(DrawingContext dc)
        {
            // render supporting grid and clipping area border
            DrawFrame(dc);

            // render the axes with ticks, labels and title
            DrawAxes(dc);

            // set clipping region
            dc.PushClip(new RectangleGeometry(PlottingArea));
            // The lines and measurement tools are clipped to the plotting area, so panned or
            // zoomed data does not draw over the axes.
            DrawLines(dc);
            dc.Pop();

            // sets the zoom rectangle, if any
            if (!ZoomRect.IsEmpty)
            {
                Pen rectPen = new Pen(Brushes.DarkGray, 1);
                // The shared Gray brush is frozen and cannot have its opacity changed, so a clone
                // is made before setting it.
                Brush bursh = Brushes.Gray.Clone(); bursh.Opacity = 0.5;
                dc.DrawRectangle(bursh, rectPen, ZoomRect);
            }
        }

        /// <summary>
        /// Processes the chartable part of the chart.
        /// </summary>
        protected override void ProcessChartableDataCore()
        {
            if (Chartable == null)
            {
                return;
            }

            // The order matters here. The axes take their ranges from the plot settings, and the
            // ticks depend on those ranges.
            ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();
            InitPlotSettings();
            InitAxesValues();
            UpdateAxesTicks();
        }

        /// <summary>
        /// Updates the chart legend.
        /// </summary>
        protected override double UpdateChartLegendCore()
        {
            if ((ChartPlotSettingsCollection == null) || (ChartPlotSettingsCollection.Count == 0))
            {
                return 0;
            }

            var legendItemNames = new List<string>();
            var legendItemTags = new List<string>();
            var legendItemColors = new List<Brush>();
            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                PlotSettings settings = ChartPlotSettingsCollection[i];
                if ((settings == null) || (settings.Name == null) || !settings.Visible)
                {
                    continue;
                }

                legendItemNames.Add(settings.Name);
                legendItemTags.Add(settings.Key);
                legendItemColors.Add(settings.SeriesColor);
            }

            return LegendContainer.Init(legendItemNames, legendItemColors);
        }

        /// <summary>
        /// Updates the child rectangle like axis or plot area if chart area is resized.
        /// </summary>
        protected override void UpdateChildRectanglesCore()
        {
            if (ChartArea.IsEmpty)
            {
                return;
            }

            // The old plot size is saved so the pan can be scaled in step with the resize and the
            // same data stays in view.
            double lastPlotWidth = PlottingArea.Width;
            double lastPlotHeight = PlottingArea.Height;

            // The areas are calculated twice because the axis size depends on its ticks, and the
            // ticks depend on the area. The second pass uses the updated tick labels.
            RecalculatesAreaRectangles();
            UpdateAxesTicks();

            RecalculatesAreaRectangles();
            if ((PlottingArea.Width != 0) && (lastPlotWidth != 0) && (PlottingArea.Height != 0) && (lastPlotHeight != 0))
            {
                double scaleX = PlottingArea.Width / lastPlotWidth;
                double scaleY = PlottingArea.Height / lastPlotHeight;
                double panTransformX = PanTransform.X * scaleX;
                double panTransformY = PanTransform.Y * scaleY;

                // The pan is rescaled only while zoomed. At zoom 1 the pan is left unchanged. For
                // example, a plot that grows from 300 to 600 pixels turns an X pan of -40 into
                // -80.
                if ((scaleX != 0) && !double.IsNaN(panTransformX) && (PanTransform.X != panTransformX) &&
                    !double.IsNaN(PanTransform.X) && (ZoomX != 1))
                {
                    PanTransform.X = panTransformX;
                    ProcessPanning(0, 0);
                }

                if (!double.IsNaN(panTransformY) && PanTransform.Y != panTransformY && !double.IsNaN(PanTransform.Y) && ZoomY != 1)
                {
                    PanTransform.Y = panTransformY;
                    ProcessPanning(0, 0);
                }
            }

            UpdateAxesTicks();
            CalculatePointsAndRectangles();
        }

        /// <summary>
        /// Processes the panning operation.
        /// </summary>
        /// <param name="panTransform">The current panTransform value.</param>
        protected override void ProcessPanCore(TranslateTransform panTransform)
        {
            yAxis.ProcessPanChanged(panTransform.Y);
            xAxis.ProcessPanChanged(panTransform.X);
        }

        /// <summary>
        /// Processes the adjustments required after a zoom change.
        /// </summary>
        protected override void ProcessZoomChangedCore()
        {
            yAxis.ProcessZoomChanged(ZoomX, ZoomY);
            xAxis.ProcessZoomChanged(ZoomX, ZoomY);
        }

        /// <summary>
        /// Initializes the plot settings used to render a xy plot chart.
        /// </summary>
        private void InitPlotSettings()
        {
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

            // Series 0 holds the Y values and every later series holds X values. With fewer than
            // two series no lines are made, and the settings are left empty.
            if (ChartDataSeriesCollection.Count < 2)
            {
                return;
            }

            DataSeries dataSeriesY = ChartDataSeriesCollection[0];
            for (int i = 1; i < ChartDataSeriesCollection.Count; i++)
            {
                DataSeries dataSeriesX = ChartDataSeriesCollection[i];

                PlotSettings plotSettings = new LinePlotSettings();
                LinePlotSettings xyPlotSettings = (LinePlotSettings)plotSettings;

                xyPlotSettings.ChartType = ChartType.XYPlot;
                if (dataSeriesX is SingleColorDataSeries)
                {
                    xyPlotSettings.SeriesColor = (dataSeriesX as SingleColorDataSeries).Color;
                }

                ObservableCollection<LineItem> itemCollection = new ObservableCollection<LineItem>();
                for (int j = 0; j < dataSeriesX.Values.Count; j++)
                {
                    // When the Y series is shorter, its missing values become DBNull, and
                    // CalculatePointsAndRectangles skips those points.
                    object iy = Convert.DBNull;
                    if (j < dataSeriesY.Values.Count)
                    {
                        iy = dataSeriesY.Values[j];
                    }

                    LineItem item = new LineItem(new Point(0, 0), iy, dataSeriesX.Values[j]);
                    itemCollection.Add(item);
                }

                xyPlotSettings.Items = itemCollection;

                // attach to collection
                plotSettings.Key = dataSeriesX.Key;
                plotSettings.Name = dataSeriesX.Name;
                plotSettings.UnitFormat = dataSeriesX.UnitFormat;
                plotSettings.Visible = true;
                plotSettings.Axis = AxisLinePosition.Left;

                // some defaults
                xyPlotSettings.LineStyle = Zenlelio.Micro.Graphics.LineDrawStyle.Solid;
                xyPlotSettings.ShowMarker = false;
                xyPlotSettings.LineFillStyle = Zenlelio.Micro.Graphics.FillStyle.Solid;

                ChartPlotSettingsCollection.Add(plotSettings);
            }
        }

        /// <summary>
        /// Inits the values for XY-Axis.
        /// </summary>
        private void InitAxesValues()
        {
            yAxis.ProcessChartableData(ChartPlotSettingsCollection, true);
            xAxis.ProcessChartableData(ChartPlotSettingsCollection, true);
        }

        #region Axes drawing

        /// <summary>
        /// Draws the area frame
        /// </summary>
        private void DrawFrame(DrawingContext dc)
        {
            Brush fill = CreateFillAppearance(ChartAreaColor, Brushes.Transparent, ChartAreaFillStyle);

            // First we clear the plot area contents
            dc.DrawRectangle(fill, new Pen(System.Windows.Media.Brushes.Black, 1), PlottingArea);

            if (VisibleImage)
            {
                dc.DrawImage(ImageSource, PlottingArea);
            }
        }

        /// <summary>
        /// Draws the x and y axis
        /// </summary>
        private void DrawAxes(DrawingContext dc)
        {
            xAxis.Draw(dc);
            yAxis.Draw(dc);
        }

        /// <summary>
        /// Draws the lines
        /// </summary>
        protected virtual void DrawLines(DrawingContext dc)
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            bool canContinue = false;
            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                // This assumes every setting is a LinePlotSettings and that drawingGeometries
                // holds one geometry per setting at the same index. CalculatePointsAndRectangles
                // builds them in the same order.
                LinePlotSettings plotSettings = (LinePlotSettings)ChartPlotSettingsCollection[i];
                if (plotSettings.Visible)
                {
                    Pen drawingPen = new Pen(plotSettings.SeriesColor, 1);
                    Geometry geometry = drawingGeometries[i];
                    // draw the geometry
                    dc.DrawGeometry(null, drawingPen, geometry);

                    // check if we have something to continue
                    if (plotSettings.Items.Count > 0)
                    {
                        canContinue = true;
                    }
                }
            }

            // Measurement tools are drawn only when at least one visible series has points.
            if (!canContinue)
            {
                return;
            }

            if (MeasurementTool != null)
            {
                // draw picker and caliper if tool type match current measurement mode
                if ((measurementMode == ChartMeasurementMode.Picker) && (MeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker))
                {
                    ChartPicker picker = MeasurementTool as ChartPicker;
                    if (picker != null)
                    {
                        if (showMeasureValue && isMoving)
                        {
                            // while the picker is moved, show its measured value
                            picker.DrawPicker(dc, PanTransform.X, PlottingArea.Height, currentMousePos, true);
                        }
                        else
                        {
                            // normally
                            picker.DrawPicker(dc, PanTransform.X, PlottingArea.Height, currentMousePos, false);
                        }
                    }
                }
                else if ((measurementMode == ChartMeasurementMode.CaliperX) && (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX))
                {
                    ChartCaliper captureCaliper = MeasurementTool as ChartCaliper;
                    if (captureCaliper != null)
                    {
                        if (showMeasureValue &&
                            (isMoving || double.IsNaN(captureCaliper.HighValue)))
                        {
                            // while the caliper is moved or not yet complete, show its measured value
                            captureCaliper.DrawCaliper(dc, PanTransform.X, PlottingArea.Height, true);
                        }
                        else
                        {
                            // normally
                            captureCaliper.DrawCaliper(dc, PanTransform.X, PlottingArea.Height, false);
                        }
                    }
                }
                else if ((measurementMode == ChartMeasurementMode.CaliperY) && (MeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY))
                {
                    ChartCaliper captureCaliper = MeasurementTool as ChartCaliper;
                    if (captureCaliper != null)
                    {
                        if (showMeasureValue &&
                            (isMoving || double.IsNaN(captureCaliper.HighValue)))
                        {
                            // while the caliper is moved or not yet complete, show its measured value
                            captureCaliper.DrawCaliper(dc, PanTransform.Y, PlottingArea.Width, true);
                        }
                        else
                        {
                            // normally
                            captureCaliper.DrawCaliper(dc, PanTransform.Y, PlottingArea.Width, false);
                        }
                    }
                }
            }
            else
            {   // draw cross line if current tool is empty
                // A position of exactly zero in either coordinate counts as "no position", which
                // is the value set by the MeasurementMode reset.
                if ((measurementMode != ChartMeasurementMode.Normal) && (currentMeasureToolPos.X != 0.0) && (currentMeasureToolPos.Y != 0.0))
                {
                    Pen pen = new Pen(Brushes.Red, 1);
                    pen.DashStyle = DashStyles.Dash;
                    if ((measurementMode == ChartMeasurementMode.Picker) || (measurementMode == ChartMeasurementMode.CaliperX))
                    {
                        dc.DrawLine(pen, new Point(currentMeasureToolPos.X, PlottingArea.Bottom), new Point(currentMeasureToolPos.X, PlottingArea.Top));
                        DrawXMeasureValue(dc);
                    }
                    else if (measurementMode == ChartMeasurementMode.CaliperY)
                    {
                        dc.DrawLine(pen, new Point(PlottingArea.Left, currentMeasureToolPos.Y), new Point(PlottingArea.Right, currentMeasureToolPos.Y));
                        DrawYMeasureValue(dc);
                    }
                }
            }
        }

        #endregion Axes drawing

        #region Calculation

        /// <summary>
        /// Recalculates all needed points and rectangles.
        /// </summary>
        private void CalculatePointsAndRectangles()
        {
            // Until the layout has run, there is no area to map values onto.
            if (PlottingArea.Equals(Rect.Empty))
            {
                return;
            }

            drawingGeometries.Clear();
            foreach (PlotSettings plotSetting in ChartPlotSettingsCollection)
            {
                LinePlotSettings linePlotSettings = (LinePlotSettings)plotSetting;
                if (linePlotSettings != null)
                {
                    linePlotSettings.XAxis = this.xAxis;
                    // update points collection for drawing
                    foreach (LineItem itemData in linePlotSettings.Items)
                    {
                        if ((itemData.ItemValueY == null) || (itemData.ItemValueY.GetType() == typeof(DBNull)) ||
                            (itemData.ItemValueX == null) || (itemData.ItemValueX.GetType() == typeof(DBNull)))
                        {
                            continue;
                        }

                        double valueX = 0.0;
                        double valueY = 0.0;
                        try
                        {
                            valueX = ChartValuesConverters.ObjectToDouble(itemData.ItemValueX);
                            valueY = ChartValuesConverters.ObjectToDouble(itemData.ItemValueY);
                        }
                        catch
                        {
                            // A value that cannot be converted to double leaves a gap instead of
                            // stopping the whole series.
                            continue;
                        }

                        Point itemPoint = new Point();
                        // On a linear scale, pixels are measured from the axis minimum. For other
                        // scale types the raw value is passed through.
                        if (xAxis.ScaleType == ChartScaleType.Linear)
                        {
                            valueX -= xAxis.MinValue;
                        }
                        double pixelValueX = xAxis.GetPixelValue(valueX);
                        itemPoint.X = PlottingArea.Left + pixelValueX;

                        itemPoint.X += PanTransform.X;

                        if (yAxis.ScaleType == ChartScaleType.Linear)
                        {
                            valueY -= yAxis.MinValue;
                        }

                        double pixelValueY = yAxis.GetPixelValue(valueY);
                        itemPoint.Y = PlottingArea.Bottom - pixelValueY;

                        itemPoint.Y += PanTransform.Y;

                        itemData.ItemPoint = itemPoint;
                    }

                    var drawingGeometry = linePlotSettings.GetXYLinesGeometry();
                    drawingGeometries.Add(drawingGeometry);
                }
            }
        }
        #endregion Calculation

        #region Areas calculations

        /// <summary>
        /// Recalculates chart area of xy chart.
        /// </summary>
        private void RecalculatesAreaRectangles()
        {
            PlottingArea = ChartArea;
            // Dynamically calculate offset before create PlottingArea.
            double yAxisWidth = yAxis.CalculateMinimumNeededSize();
            // CalculateMinimumNeededSize may return big value, which will make the plot area empty

            yAxisWidth = Math.Min(yAxisWidth, ChartArea.Width / 3);
            double xAxisHeight = xAxis.CalculateMinimumNeededSize();
            xAxisHeight = Math.Min(xAxisHeight, ChartArea.Height / 3);
            PlottingArea = new Rect(new Point(ChartArea.Left + yAxisWidth, ChartArea.Top),
                                        new Size(ChartArea.Width - yAxisWidth, ChartArea.Height - xAxisHeight));

            // yAxis
            yAxisArea = new Rect(PlottingArea.Left - yAxisWidth, ChartArea.Top, yAxisWidth, ChartArea.Height);
            yAxis.SetRect(yAxisArea);
            yAxis.SetGridLength(PlottingArea.Width);
            yAxis.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.BottomLeft);

            // xAxis
            xAxisArea = new Rect(PlottingArea.Left, PlottingArea.Bottom, PlottingArea.Width, xAxisHeight);
            xAxis.SetRect(xAxisArea);
            xAxis.SetGridLength(PlottingArea.Height);
            xAxis.SetStartEndPosition(PlottingArea.BottomLeft, PlottingArea.BottomRight);
        }

        /// <summary>
        /// Updates the ticks visible X and Y axes. 
        /// </summary>
        private void UpdateAxesTicks()
        {
            xAxis.UpdateTicks();
            yAxis.UpdateTicks();
        }

        /// <summary>
        /// Shows integer value on XAxis by painting text on the DrawingContext, Red text.
        /// </summary>
        /// <param name="dc">The DrawingContext to render to.</param>
        protected void DrawXMeasureValue(DrawingContext dc)
        {
            if (!this.showMeasureValue)
            {
                return;
            }

            double value = xAxis.GetValueFromPixelCoordinate(currentMeasureToolPos.X - PlottingAreaBoundingRect.Left - PanTransform.X);

            // show integer value only
            int intValue = (int)(value + 0.5);
            FormattedText text = new FormattedText(intValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                    new Typeface(Chart.FontFamily),
                                    10, System.Windows.Media.Brushes.Red);

            Point pos = currentMeasureToolPos;
            // The label is flipped to the left of the line near the right edge, and placed below
            // the cursor near the top, so it stays inside the plot.
            if (pos.X + text.Width > PlottingArea.Right)
            {
                pos.Offset(-(text.Width + 2), -(text.Height + 2));
            }
            else if (pos.Y - text.Height < PlottingArea.Top)
            {
                pos.Offset(2, text.Height + 2);
            }
            else
            {
                pos.Offset(2, -(text.Height + 2));
            }

            dc.DrawText(text, pos);
        }

        /// <summary>
        /// Shows interger value on YAxis by painting text on the DrawingContext.
        /// </summary>
        /// <param name="dc">The DrawingContext to render to.</param>
        private void DrawYMeasureValue(DrawingContext dc)
        {
            if (!this.showMeasureValue)
            {
                return;
            }

            double value = yAxis.GetValueFromPixelCoordinate(PlottingAreaBoundingRect.Bottom - currentMeasureToolPos.Y + PanTransform.Y);

            // to show integer value only
            int intValue = (int)(value + 0.5);
            FormattedText text = new FormattedText(intValue.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                    new Typeface(Chart.FontFamily),
                                    10, System.Windows.Media.Brushes.Red);

            Point pos = currentMeasureToolPos;
            if (pos.X + text.Width > PlottingArea.Right)
            {
                // Near the right edge, the label is shifted left by exactly how far it overruns
                // the plot's right border.
                pos.Offset(-(pos.X + text.Width - PlottingArea.Right),
                               -(text.Height + 2));
            }
            else if (pos.Y - text.Height < PlottingArea.Top)
            {
                pos.Offset(2, 2);
            }
            else
            {
                pos.Offset(2, -(text.Height + 2));
            }
            dc.DrawText(text, pos);
        }

        #endregion Areas calculations
        #endregion Drawing & Rendering
    }
}
