/*
 * Draws a line chart of unmixing data, where the first data series supplies the x values and each
 * later series becomes one line. Incoming data flows from ProcessChartableDataCore through
 * CreatePlotSettings into the axes; layout, rendering, zoom and pan hooks of the base Chart then
 * position and draw it. Mouse handlers drive rubber-band zooming and a single current measurement
 * tool (picker or x/y caliper). That tool shares state with the measure position and
 * CurrentMeasureValueX, which stores the picker value as a fraction of the reference axis maximum.
 * Layout must run before point positions are valid, because CalculatePointsAndRectangles reads
 * PlottingArea and the axis scales.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Data
{
    using MarkType = Zenlelio.Micro.Data.StDevErrorBarsType;
	public class UnmixingChart : Chart {
		#region Events
		/// <summary>
		/// Lets InitPlotSettings handlers adjust each series' line settings; they run before the
		/// value format string is built, so their changes to units or formats take effect.
		/// </summary>
		public class InitPlotSettingsEventArgs : EventArgs {
			private LinePlotSettings plotSettings;
			internal InitPlotSettingsEventArgs(LinePlotSettings plotSettings) {
				this.plotSettings = plotSettings;
			}
			public LinePlotSettings PlotSettings { get { return plotSettings; } }
		}

		public event EventHandler<InitPlotSettingsEventArgs> InitPlotSettings;
		#endregion

		#region Private Members
		/// <summary>
		/// Tolerance for comparing doubles: smaller changes are ignored, and smaller magnitudes
		/// count as zero, so no division by zero happens.
		/// </summary>
		private const bool DoOptimization = true;
		private XYAbscissaAxis xAxis = new XYAbscissaAxis(ChartType.UnmixingLine);
		private OrdinateAxis yAxis = new OrdinateAxis(ChartType.UnmixingLine);

		/// <summary>
		/// Axis strips beside and below the plotting area; they are set by
		/// RecalculatesAreaRectangles.
		/// </summary>
		private Rect xAxisArea = Rect.Empty ;
		private Rect yAxisArea = Rect.Empty ;
		private GeometryCollection drawingGeometries = new GeometryCollection();
		/// <summary>
		/// Set after a rubber-band zoom and cleared by a right click inside the plotting area.
		/// </summary>
		private bool isZoomed = false;
		private bool showMeasureValue = true;
		private const double Epsilon = 0.000001;
		private ChartMeasurementMode measurementMode;
		private ChartMeasurementTool currentMeasurementTool = null;
		/// <summary>
		/// Measure position in screen pixels, including pan.
		/// </summary>
		private Point currentMeasureToolPos;
		/// <summary>
		/// Measure x value as a fraction of the axis MaxValue rather than in axis units; see
		/// SetCurrentMeasureToolPos.
		/// </summary>
		private double currentMeasureValueX;
		#endregion

		#region Constructors/Destructor
		public UnmixingChart(Rect rc) 
			:base(rc)
		{
			// By setting either InternalCanCustom or IsCustom from true to false, the chart configuration dialog won't appear when the user goes to Custom Chart.
			this.InternalCanCustom = false;
			this.IsCustom = false;
			this.ChType = ChartType.UnmixingLine;
			this.xAxis.Orientation = AxisOrientation.Horizontal;
			this.xAxis.LinePosition = AxisLinePosition.Bottom;
			this.xAxis.AxisAutoFixUnitFormat = true;

			this.xAxis.AxisCaptionOrientation = "Horizontal";
			this.yAxis.Orientation = AxisOrientation.Vertical;
			this.yAxis.LinePosition = AxisLinePosition.Left;
			this.yAxis.AxisAutoFixUnitFormat = false;

			this.currentMeasurementTool = null;
		}
		#endregion

		#region Public Methods

		#region Properties
		/// <summary>
		/// Creates the shared collection the first time it is read, so callers never get null.
		/// </summary>
		public PlotSettingsCollection PlotSettingsCollection {
			get {
				if (ChartPlotSettingsCollection == null)
					ChartPlotSettingsCollection = new PlotSettingsCollection();

				return ChartPlotSettingsCollection;
			}
		}

		public XYAbscissaAxis XAxis {
			get { return xAxis; }
			set { xAxis = value; OnPropertyChanged("XAxis"); }
		}

		public OrdinateAxis YAxis {
			get { return yAxis; }
			set { yAxis = value; OnPropertyChanged("YAxis"); }
		}

		/// <summary>
		/// When the old mode is Normal, or the mode changes, the current tool is discarded and the
		/// measure position goes back to the origin. That reset also recomputes
		/// CurrentMeasureValueX through SetCurrentMeasureToolPos.
		/// </summary>
		public ChartMeasurementMode MeasurementMode {
			set { 
				if (measurementMode == ChartMeasurementMode.Normal || measurementMode != value) {
					currentMeasurementTool = null;
					SetCurrentMeasureToolPos(new Point(0, 0));
					OnPropertyChanged("CheckIsMeasurementValid");
				}
				measurementMode = value; 
			}
			get { return measurementMode; } 
		}

		public ChartMeasurementTool MeasurementTool {
			set { currentMeasurementTool = value; }
			get { return currentMeasurementTool; }
		}

		public Zenlelio.Micro.Data.TypefaceFont LegendTypefaceFont {
			get { return LegendContainer.LegendTypefaceFont; }
			set { LegendContainer.LegendTypefaceFont = value; }
		}

		public double CurrentMeasureValueX {
			get { return currentMeasureValueX; }
			// Changes within Epsilon are dropped, with no notification. Otherwise the fraction is
			// turned back into a picker value by multiplying by the axis maximum. Example:
			// MaxValue 200 and value 0.25 give a picker value of 50. This mirrors the division in
			// ProcessPickerMove, so a round trip keeps the value.
			set {
				if (Math.Abs(currentMeasureValueX - value) > Epsilon) {
					currentMeasureValueX = value;
					if (currentMeasurementTool != null) {
						if(currentMeasurementTool.ReferentAxis != null){
							ChartPicker picker = currentMeasurementTool as ChartPicker;
							if (picker != null) {
								picker.Value = currentMeasurementTool.ReferentAxis.MaxValue * value;
							}
						}
					}
					OnPropertyChanged("CurrentMeasureValueX");
					OnPropertyChanged("NeedsRefresh");
				}
			}
		}

		#endregion

		#region Mouse Interaction Events
		/// <summary>
		/// Zooms only in zoom mode and only when the button is released inside the chart rectangle.
		/// In every other zoom-mode case the pending rectangle is cleared without zooming.
		/// </summary>
		public void ProcessProfileLeftButtonUp(Point pt, bool isInZoomMode) {
			if (isInZoomMode) {
				if (this.Rect.Contains(pt)) {
					if (ZoomRect.IsEmpty)
						return;
					
					ProcessProfileZoomRectangle(ZoomRect);
					isZoomed = true;
				}
				ZoomRect = Rect.Empty;
			}
		}

		/// <summary>
		/// Acts only while zoomed. The rectangle is cleared, and EndProfileZoomRectangle resets the
		/// zoom only for points inside the plotting area. The flag is cleared under the same
		/// condition, so it stays consistent with the zoom.
		/// </summary>
		public void ProcessProfileRightButtonUp(Point pt) {
			if (isZoomed) {
				this.ZoomRect = Rect.Empty; ;
				EndProfileZoomRectangle(pt);
				if (PlottingArea.Contains(pt))
					isZoomed = false;
			}
		}

		/// <summary>
		/// Normalizes a drag in any direction into a top-left/bottom-right rectangle, then clamps
		/// it to the plotting area. When the drag lies wholly outside on one side, the clamped end
		/// passes the begin, and Math.Max gives a zero size instead of a negative one.
		/// </summary>
		public void ProcessProfileMouseMoveWhileZoomRectangle(Point pointBegin, Point pointEnd) {
			double xBegin = pointBegin.X;
			double yBegin = pointBegin.Y;
			double xEnd = pointEnd.X;
			double yEnd = pointEnd.Y;

			if(xBegin > xEnd){
				double xtemp = xBegin;
				xBegin = xEnd;
				xEnd = xtemp;
			}
			if(yBegin > yEnd){
				double ytemp = yBegin;
				yBegin = yEnd;
				yEnd = ytemp;
			}

			if(xBegin < PlottingArea.Left){
				xBegin = PlottingArea.Left;
			}
			if(yBegin < PlottingArea.Top){
				yBegin = PlottingArea.Top;
			}
			if(xEnd > PlottingArea.Right){
				xEnd = PlottingArea.Right;
			}
			if(yEnd > PlottingArea.Bottom){
				yEnd = PlottingArea.Bottom;
			}
			ZoomRect = new Rect(xBegin, yBegin, Math.Max(xEnd - xBegin, 0), Math.Max(yEnd - yBegin, 0));
		}
	   
		/// <summary>
		/// Reports which tool, if any, is under the pointer, with Normal and None as defaults. The
		/// pan offset is removed along the tool's own axis before hit testing, because the tools
		/// test against unpanned positions.
		/// </summary>
		public void ProcessProfileMouseMove(Point pt, out ChartMeasurementMode measurementTool, out ChartCaliperSensitiveArea caliperSensArea) {
			measurementTool = ChartMeasurementMode.Normal;
			caliperSensArea = ChartCaliperSensitiveArea.None;

			if (currentMeasurementTool == null) return;
			
			if(currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX) {
				ChartCaliper xCaliper = currentMeasurementTool as ChartCaliper;
				if (xCaliper != null) {
					pt.Offset(-PanTransform.X, 0);
					if (xCaliper.HitTest(pt, ref caliperSensArea)) {
						measurementTool = ChartMeasurementMode.CaliperX;
					}
				}

			} else if(currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY) {
				ChartCaliper yCaliper = currentMeasurementTool as ChartCaliper;
				if (yCaliper != null) {
					pt.Offset(0, -PanTransform.Y);
					if (yCaliper.HitTest(pt, ref caliperSensArea)) {
						measurementTool = ChartMeasurementMode.CaliperY;
					}
				}
			} else if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker) {
				ChartPicker picker = currentMeasurementTool as ChartPicker;
				if (picker != null) {
					pt.Offset(-PanTransform.X, 0);
					if (picker.HitTest(pt)) {
						measurementTool = ChartMeasurementMode.Picker;
					}
				}
			}
			
		}
		
		/// <summary>
		/// Expects a current measurement tool to be set. After moving the picker, its value is
		/// stored as a fraction of the axis maximum. Example: value 50 on a maximum of 200 stores
		/// 0.25. A maximum within Epsilon of zero leaves the fraction unchanged.
		/// </summary>
		public void ProcessPickerMove(double offsetXInPix) {
			if(currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartPicker) {
				ChartPicker picker = currentMeasurementTool as ChartPicker;
				if (picker != null) {
					picker.Offset(offsetXInPix);
					if (picker.ReferentAxis != null) {
						if (Math.Abs(picker.ReferentAxis.MaxValue) > Epsilon) {
							CurrentMeasureValueX = picker.Value / picker.ReferentAxis.MaxValue;
						}
					}
				}
			}
		}

		/// <summary>
		/// Expects a current tool. Both caliper edges and the current pan are handed to the
		/// caliper, which may set swapPlace when the edges cross.
		/// </summary>
		public void ProcessXCaliperMove(double lowOffsetXInPix, double highOffsetXInPix, ref bool swapPlace) {
			if(currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX) {
				ChartCaliper xCaliper = currentMeasurementTool as ChartCaliper;
				if (xCaliper != null) {
					xCaliper.OffsetCaliper(lowOffsetXInPix, highOffsetXInPix, PanTransform.X, PanTransform.Y, ref swapPlace);
				}
			}
		}

		/// <summary>
		/// Moves the connector of an x caliper across the y direction; calls are ignored unless the
		/// current tool is an x caliper.
		/// </summary>
		public void ProcessXConnectorMove(double offsetYInPix) {
			if(currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX) {
				ChartCaliper xCaliper = currentMeasurementTool as ChartCaliper;
				if (xCaliper != null) {
					xCaliper.OffsetConnector(offsetYInPix);
				}
			}
		}

		public void ProcessYCaliperMove(double lowOffsetYInPix, double highOffsetYInPix, ref bool swapPlace) {
			if(currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY) {
				ChartCaliper yCaliper = currentMeasurementTool as ChartCaliper;
				if (yCaliper != null) {
					yCaliper.OffsetCaliper(lowOffsetYInPix, highOffsetYInPix, PanTransform.X, PanTransform.Y, ref swapPlace);
				}
			}
		}

		/// <summary>
		/// Counterpart of ProcessXConnectorMove for a y caliper: the connector moves along x.
		/// </summary>
		public void ProcessYConnectorMove(double offsetXInPix) {
			if(currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY) {
				ChartCaliper yCaliper = currentMeasurementTool as ChartCaliper;
				if (yCaliper != null) {
					yCaliper.OffsetConnector(offsetXInPix);
				}
			}
		}

		public void BeginProfileZoomRectangle(Point pt) {
		}

		/// <summary>
		/// Zooms so that the selected rectangle fills the plotting area, and re-centers it. Inflate
		/// adds one pixel on each side, so a zero-size selection still has width and height 2, and
		/// the divisions stay finite. Example: a 400x300 area and a 98x73 selection inflated to
		/// 100x75 give zx = zy = 4.
		/// </summary>
		public void ProcessProfileZoomRectangle(Rect zoomRect) {
			if (ChartPlotSettingsCollection.Count == 0 || zoomRect.IsEmpty)
				return;

			Rect actualRect = zoomRect;
			actualRect.Inflate(1, 1);

			double zx = PlottingArea.Width / actualRect.Width;
			double zy = PlottingArea.Height / actualRect.Height;
			Point centerScreenPoint = new Point(PlottingArea.Left + PlottingArea.Width / 2, PlottingArea.Top + PlottingArea.Height / 2);
			// Center of the selection in unpanned coordinates.
			Point centerZoomPoint = new Point(actualRect.Left - PanTransform.X + (actualRect.Width / 2), actualRect.Top - PanTransform.Y + (actualRect.Height / 2));
			Vector delta = centerScreenPoint - centerZoomPoint;

			// The offset is converted to unzoomed units, then rescaled with the new zoom after
			// SetZoom. Pan is rebuilt from zero, so the selection center lands at the area center.
			delta.X /= ZoomX;
			delta.Y /= ZoomY;

			SetZoom(
				ZoomX * zx,
				ZoomY * zy);

			ProcessZoomChangedCore();

			delta.X *= ZoomX;
			delta.Y *= ZoomY;
			PanTransform.X = 0;
			PanTransform.Y = 0;
			ProcessPanning(delta.X, delta.Y);


			IsDirty = true;
		}

		/// <summary>
		/// Resets both zoom factors to 1.
		/// </summary>
		public void EndProfileZoomRectangle(Point pt) {
			// Right-clicking outside the plotting area leaves the zoom unchanged, and the caller
			// keeps the zoomed flag.
			if (!PlottingArea.Contains(pt))
				return;

			SetZoom(1, 1);
			IsDirty = true;
		}
		#endregion

		#region Measurement Methods
		/// <summary>
		/// Screen x minus the plotting-area left edge and the pan gives the pixel offset along the
		/// axis, which is then converted to an axis value. Any existing tool is replaced.
		/// </summary>
		public void CreatePicker(Point position) {
			double currentMeasureValue = xAxis.GetValueFromPixelCoordinate(position.X - PlottingAreaBoundingRect.Left - PanTransform.X);
			currentMeasurementTool = new ChartPicker(xAxis, currentMeasureValue);
			OnPropertyChanged("CheckIsMeasurementValid");
		}

		/// <summary>
		/// NaN marks an edge position that was not supplied. Double.Equals, unlike ==, treats NaN
		/// as equal to NaN, so these tests detect it. A new caliper needs only the low edge, and
		/// its high value may stay NaN. An existing tool is updated only when both edges are given
		/// and it is a caliper; a picker is left alone.
		/// </summary>
		public void CreateXCaliper(double lowPos, double highPos) {
			double minValue = Double.NaN, maxValue = Double.NaN;

			if (!(lowPos).Equals(Double.NaN)) {
				minValue = xAxis.GetValueFromPixelCoordinate(lowPos - PlottingAreaBoundingRect.Left - PanTransform.X);
			}

			if (!(highPos).Equals(Double.NaN)) {
				maxValue = xAxis.GetValueFromPixelCoordinate(highPos - PlottingAreaBoundingRect.Left - PanTransform.X);
			}

			if (currentMeasurementTool == null) {
				if (!(lowPos).Equals(Double.NaN)) {
					currentMeasurementTool = new ChartCaliper(xAxis, false, minValue, maxValue);
				}
			}
			else {
				if ((lowPos).Equals(Double.NaN) == false && (highPos).Equals(Double.NaN) == false) {
					ChartCaliper caliper = currentMeasurementTool as ChartCaliper;
					if (caliper != null) {
						caliper.LowValue = minValue;
						caliper.HighValue = maxValue;
						this.OnPropertyChanged("CheckIsMeasurementValid");
					}
				}
			}
		}

		/// <summary>
		/// Same flow as CreateXCaliper, but on the vertical axis. The pixel distance is measured
		/// upward from the plotting-area bottom, and the pan is added back, because screen y grows
		/// downward.
		/// </summary>
		public void CreateYCaliper(double lowPos, double highPos) {
			double minValue = Double.NaN, maxValue = Double.NaN;

			if (!(lowPos).Equals(Double.NaN)) {
				minValue = yAxis.GetValueFromPixelCoordinate(PlottingAreaBoundingRect.Bottom - lowPos + PanTransform.Y);
			}

			if (!(highPos).Equals(Double.NaN)) {
				maxValue = yAxis.GetValueFromPixelCoordinate(PlottingAreaBoundingRect.Bottom - highPos + PanTransform.Y);
			}

			if (currentMeasurementTool == null) {
				if ((lowPos).Equals(Double.NaN) == false) {
					// Passes true where the x version passes false, along with the y axis.
					currentMeasurementTool = new ChartCaliper(yAxis, true, minValue, maxValue);
				}
			}
			else {
				if ((lowPos).Equals(Double.NaN) == false && (highPos).Equals(Double.NaN) == false) {
					ChartCaliper caliper = currentMeasurementTool as ChartCaliper;
					if (caliper != null) {
						caliper.LowValue = minValue;
						caliper.HighValue = maxValue;
						this.OnPropertyChanged("CheckIsMeasurementValid");
					}
				}
			}
		}

		/// <summary>
		/// Puts the stored measure position back at the origin directly, without recomputing
		/// CurrentMeasureValueX, then moves the caliper connector when the tool is a caliper.
		/// </summary>
		public void SetCaliperConnectorPosition(double xPos, double yPos) {
			if(currentMeasurementTool == null)
				return;
	
			currentMeasureToolPos.X = 0;
			currentMeasureToolPos.Y = 0;

			if (currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperX ||
				currentMeasurementTool.MeasurementType == ChartMeasurementType.ChartCaliperY) {
				ChartCaliper caliper = currentMeasurementTool as ChartCaliper;
				if (caliper != null) {
					caliper.SetCaliperConnectorPosition(xPos, yPos);
				}
			}
		}

		/// <summary>
		/// Converts the screen position to an x-axis value, then stores it as a fraction of the
		/// axis maximum. Example: a maximum of 500 and a value of 125 give 0.25. When the maximum
		/// is within Epsilon of zero, the raw value is stored instead.
		/// </summary>
		public void SetCurrentMeasureToolPos(Point pos){
			currentMeasureToolPos = pos;
			
			double currentMeasureValue = xAxis.GetValueFromPixelCoordinate(currentMeasureToolPos.X - PlottingAreaBoundingRect.Left - PanTransform.X);
			if (Math.Abs(xAxis.MaxValue) > Epsilon) {
				CurrentMeasureValueX = currentMeasureValue / xAxis.MaxValue;
			}
			else {
				CurrentMeasureValueX = currentMeasureValue;
			}
		}
		#endregion
		#endregion

		#region Protected Methods
		/// <summary>
		/// Axes are drawn first. Lines are clipped to the plotting area so zoomed or panned data
		/// cannot spill onto the axes. The pending zoom rectangle goes last, as a half-transparent
		/// gray overlay.
		/// </summary>
		protected override void RenderCore(DrawingContext dc) {
			DrawAxes(dc);
			dc.PushClip(new RectangleGeometry(PlottingArea));
			DrawLines(dc);
			dc.Pop();
			//Zoom
			if (!ZoomRect.IsEmpty) {
				Pen zoompen = new Pen(Brushes.DarkGray, 1);
				Brush zoomBrush = Brushes.Gray.Clone();
				zoomBrush.Opacity = 0.5;
				dc.DrawRectangle(zoomBrush, zoompen, ZoomRect);
			}
		}

		/// <summary>
		/// Order matters: plot settings are built from the new series before the axes read them for
		/// their ranges, and ticks come after the ranges.
		/// </summary>
		protected override void ProcessChartableDataCore() {
			if (Chartable == null)
				return;

			ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();
			CreatePlotSettings();

			InitAxesValues();
			UpdateAxesTicks();
		}

		/// <summary>
		/// Only visible series with a non-empty name get a legend entry, which leaves out the
		/// unnamed zero plot. The height returned by the legend container goes back to the base
		/// chart.
		/// </summary>
		protected override double UpdateChartLegendCore() {
			if (ChartPlotSettingsCollection == null)
				return 0;

			List<string> legend = new List<string>();
			List<string> keys = new List<string>();
			List<Brush> brushes = new List<Brush>();

			for (int i = 0; i < ChartPlotSettingsCollection.Count; i++) {
				PlotSettings set = ChartPlotSettingsCollection[i];
				if (set == null || set.Name == null || set.Visible == false || set.Name.Length == 0)
					continue;

				legend.Add(set.Name);
				keys.Add(set.Key);

				brushes.Add(set.SeriesColor);
			}
			double legendHeight = LegendContainer.Init(legend, brushes);
			return legendHeight;
		}

		/// <summary>
		/// Layout runs twice around the tick update, so the area sizes can take account of the
		/// updated axes. The previous plotting size is kept so that pan can be scaled to the new
		/// size.
		/// </summary>
		protected override void UpdateChildRectanglesCore() {
			Rect chartArea = ChartArea;
			if (chartArea.IsEmpty)
				return;

			double prevScreenWidth = this.PlottingArea.Width;
			double prevScreenHeight = this.PlottingArea.Height;

			RecalculatesAreaRectangles();

			UpdateAxesTicks();

			RecalculatesAreaRectangles();
			// Pan is scaled in proportion to the size change, so the same data stays in view.
			// Example: a width change from 400 to 800 turns pan x -100 into -200. This happens
			// only when that axis is zoomed and the pan really changes.
			if (Math.Abs(PlottingArea.Width) > Epsilon && Math.Abs(prevScreenWidth) > Epsilon && Math.Abs(PlottingArea.Height) > Epsilon && Math.Abs(prevScreenHeight) > Epsilon) {
		
				double currDeltaX = (PlottingArea.Width / prevScreenWidth);
				double currDeltaY = (PlottingArea.Height / prevScreenHeight);
			
				double newX = PanTransform.X * currDeltaX;
				double newY = PanTransform.Y * currDeltaY;

				if (Math.Abs(currDeltaX) > Epsilon && !Double.IsNaN(newX) && Math.Abs(PanTransform.X - newX) > Epsilon && !Double.IsNaN(PanTransform.X) && Math.Abs(ZoomX - 1) > Epsilon){
					PanTransform.X = newX; 
					ProcessPanning(0, 0);
				}
				if (!Double.IsNaN(newY) && Math.Abs(PanTransform.Y - newY) > Epsilon && !Double.IsNaN(PanTransform.Y) && Math.Abs(ZoomY - 1) > Epsilon){
					PanTransform.Y = newY; 
					ProcessPanning(0, 0);
				}
			}
			// Ticks and point positions are recomputed after any pan change, so drawing uses the
			// final layout.
			UpdateAxesTicks();
			CalculatePointsAndRectangles();
		}

		/// <summary>
		/// Forwards the pan offsets to the axes, so their labels follow the shifted data.
		/// </summary>
		protected override void ProcessPanCore(TranslateTransform panTransform)
		{
			yAxis.ProcessPanChanged(panTransform.Y);
			xAxis.ProcessPanChanged(panTransform.X);
		}

		protected override void ProcessZoomChangedCore() {
			yAxis.ProcessZoomChanged(this.ZoomX, this.ZoomY);
			xAxis.ProcessZoomChanged(this.ZoomX, this.ZoomY);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Rebuilds the plot settings from scratch. Series 0 is the abscissa. With only that
		/// series, a single transparent line at y = 0 is created so the axes still get a range.
		/// With more series, each later series becomes one solid, unmarked line on the left axis.
		/// </summary>
		private void CreatePlotSettings() {
			if (ChartDataSeriesCollection == null)
				return;

			if (ChartPlotSettingsCollection != null)
				ChartPlotSettingsCollection.Clear();
			else
				ChartPlotSettingsCollection = new PlotSettingsCollection();

			if (ChartDataSeriesCollection.Count < 1)
				return;

			DataSeries abscissa = ChartDataSeriesCollection[0];

			if (ChartDataSeriesCollection.Count == 1) {
				//create the zero plot
				PlotSettings ps = new LinePlotSettings();
				LinePlotSettings lps = (LinePlotSettings)ps;
				lps.ChartType = ChartType.XYPlot;

				ObservableCollection<LineItem> lis = new ObservableCollection<LineItem>();
				// Zero plot: each x value gets y = 0 and the point is placed later. The plot has
				// no name, so it stays out of the legend.
				for (int i = 0; i < abscissa.Values.Count; i++) {
					LineItem li = new LineItem(new Point(), abscissa.Values[i], 0);
					lis.Add(li);
				}
				lps.Items = lis;

				ps.Key = "zeroplot";
				ps.Axis = AxisLinePosition.Left;
				lps.LineStyle = LineDrawStyle.Solid;
				lps.LineFillStyle = FillStyle.None;
				lps.ShowMarker = false;

				lps.SeriesColor = new SolidColorBrush(Colors.Transparent);

				this.ChartPlotSettingsCollection.Add(ps);
			}
			else {
				for (int j = 1; j < ChartDataSeriesCollection.Count; j++) {

					DataSeries ordinat = ChartDataSeriesCollection[j];

					PlotSettings ps = new LinePlotSettings();
					LinePlotSettings lps = (LinePlotSettings)ps;
					lps.ChartType = ChartType.XYPlot;

					// Only single-color series provide a color; other series keep the default
					// color of LinePlotSettings.
					if (ordinat is SingleColorDataSeries) {
						lps.SeriesColor = (ordinat as SingleColorDataSeries).Color;
					}

					ObservableCollection<LineItem> lis = new ObservableCollection<LineItem>();
					// Points past the end of the abscissa get DBNull as their x, so
					// CalculatePointsAndRectangles skips them.
					for (int i = 0; i < ordinat.Values.Count; i++) {
						object absc = DBNull.Value;
						if (i < abscissa.Values.Count)
							absc = abscissa.Values[i];

						LineItem li = new LineItem(new Point(), absc, ordinat.Values[i]);
						lis.Add(li);
					}
					lps.Items = lis;

					ps.Key = ordinat.Key;
					ps.Name = ordinat.Name;
					ps.UnitFormat = ordinat.UnitFormat;
					ps.Visible = true;
					ps.Axis = AxisLinePosition.Left;
					lps.LineStyle = LineDrawStyle.Solid;
					lps.LineFillStyle = FillStyle.None;
					lps.ShowMarker = false;
					// Handlers run after the defaults are set, so they can override any of them
					// before the format string is built.
					RaiseInitPlotSettings(lps);

					lps.CreateValueFormatString();

					this.ChartPlotSettingsCollection.Add(ps);
				}
			}
		}

		private void RaiseInitPlotSettings(LinePlotSettings plotSettings) {
			if (InitPlotSettings != null)
				InitPlotSettings(this, new InitPlotSettingsEventArgs(plotSettings));
		}

		private void InitAxesValues() {
			yAxis.ProcessChartableData(ChartPlotSettingsCollection, true);
			xAxis.ProcessChartableData(ChartPlotSettingsCollection, true);
		}

		private void DrawAxes(DrawingContext dc) {
			xAxis.Draw(dc);
			yAxis.Draw(dc);
		}

		/// <summary>
		/// Only Line and Scatter settings are drawn, and the brush is replaced by a copy at half
		/// opacity. Opacity is assigned, not multiplied, so repeated renders keep it at 0.5. Line
		/// plots draw the line, then markers with a one-pixel pen. Scatter plots draw markers only.
		/// </summary>
		private void DrawLines(DrawingContext dc) {
			if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
				return;
			for (int i = 0; i < ChartPlotSettingsCollection.Count; i++) {
				if (ChartPlotSettingsCollection[i].PlotType == CategoryPlotType.Line || ChartPlotSettingsCollection[i].PlotType == CategoryPlotType.Scatter) {
					LinePlotSettings lps = (LinePlotSettings)ChartPlotSettingsCollection[i];
					if (lps.Visible == false)
						continue;

					Pen linesPen = null;
					Brush faceBrush = lps.SeriesColor.CloneCurrentValue();
					faceBrush.Opacity = .5;
					lps.SeriesColor = faceBrush;
					if (lps.LineStyle != LineDrawStyle.None){
						linesPen = new Pen(lps.SeriesColor, lps.StrokeThickness);
						linesPen.StartLineCap = PenLineCap.Round;
						linesPen.EndLineCap = PenLineCap.Round;
						linesPen.DashStyle = Chart.GetDashStyleFromLineDrawStyle(lps.LineStyle);
					}

					if (lps.PlotType == CategoryPlotType.Line) {
						lps.XAxis = this.xAxis;
						dc.DrawGeometry(lps.SeriesColor, linesPen, lps.GetXYLinesGeometry());
						linesPen = new Pen(lps.SeriesColor, 1);
						linesPen.DashStyle = Chart.GetDashStyleFromLineDrawStyle(lps.LineStyle);
						dc.DrawGeometry(lps.SeriesColor, linesPen, lps.GetXYMarkersGeometry(true, false));
						if (lps.Selected)
							if(lps.StDev != MarkType.None || lps.ErrorBars != MarkType.None)
								lps.ShowStDevAndErr = true;
	
					}else if (lps.PlotType == CategoryPlotType.Scatter)
						dc.DrawGeometry(lps.SeriesColor, new Pen(lps.SeriesColor, 1), lps.GetXYMarkersGeometry(true, false));

					// Fill baseline: it starts at the y axis end point. When the minimum is
					// negative, it moves up by the pixel height of that amount, which puts it at
					// zero. When zoomed in, it moves down by half the added height instead.
					// Example: height 300 and ZoomY 3 add 300 pixels.
					if(lps.PlotType == CategoryPlotType.Line && lps.LineFillStyle != FillStyle.None ){
						double yAxisWidth = 0;
						if (this.ZoomY > 1){
							yAxisWidth = 0.5 * this.PlottingArea.Height * (this.ZoomY - 1);
						
							}
						double linePositionYValue;
						linePositionYValue = yAxis.EndPoint.Y;

						if (yAxis.MinValue < 0){
							linePositionYValue = linePositionYValue - yAxis.GetPixelValue(Math.Abs(yAxis.MinValue));
						}
						else{
							linePositionYValue = linePositionYValue + yAxisWidth;
						}

						Brush fillBrush = faceBrush.CloneCurrentValue();
						fillBrush.Opacity = lps.AreaAppearanceOpacity;
						Brush toolsBrush = Chart.CreateFillAppearance(fillBrush, Brushes.Transparent, lps.LineFillStyle);

						Geometry fillLinesGeometry = lps.GetXYFillLinesGeometry(linePositionYValue, true);
						
						dc.DrawGeometry(toolsBrush, new Pen(fillBrush, 0), fillLinesGeometry);
					}

					// Labels skip DBNull values. A value that fails to convert is shown as 0. Each
					// label is drawn only if its box, shifted by the pan, fits wholly inside the
					// plotting area; otherwise the break leaves it out.
					if (lps.ShowValues) {
						foreach (LineItem item in lps.Items) {
							if (item.ItemValueY is DBNull)
								continue;

							double itemValueY = 0;
							try {
								itemValueY = ChartValuesConverters.ObjectToDouble(item.ItemValueY);
							}
							catch (InvalidCastException) {
							}
							catch (NullReferenceException) {
							}
							FormattedText value = new FormattedText(itemValueY.ToString(lps.FormatValuesDisplay), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, ChartTypefaceFont.Typeface, ChartTypefaceFont.FontSize, lps.SeriesColor);
							Point itemPoint = item.ItemPoint;
							switch (lps.SelectedTextDirection) {
								// Rotating 270 degrees about the anchor makes the text run upward
								// from just above the marker. The box is built with height and
								// width swapped to match.
								case ValuesTextPosition.AboveVertical:
									itemPoint.Y -= (lps.MarkTypeSize / 2) + 2;
									itemPoint.X -= value.Height / 2;
									Rect abovevRect = new Rect(new Point(itemPoint.X, itemPoint.Y - value.Width), new Size(value.Height, value.Width));
									abovevRect.Offset(this.PanTransform.X, this.PanTransform.Y);
									if (!PlottingArea.Contains(abovevRect))
										break;
									dc.PushTransform(new RotateTransform(270, itemPoint.X, itemPoint.Y));
									dc.DrawText(value, new Point(itemPoint.X, itemPoint.Y));
									dc.Pop();
									break;
								// Starts below the marker. The anchor moves down by the text
								// length, so the upward-rotated text ends at the marker side.
								case ValuesTextPosition.InsideVertical:
									itemPoint.Y += (lps.MarkTypeSize / 2) + 2;
									itemPoint.X -= value.Height / 2;
									Rect insidevRect = new Rect(new Point(itemPoint.X, itemPoint.Y), new Size(value.Height, value.Width));
									itemPoint.Y += value.Width;
									insidevRect.Offset(this.PanTransform.X, this.PanTransform.Y);
									if (!PlottingArea.Contains(insidevRect))
										break;
									dc.PushTransform(new RotateTransform(270, itemPoint.X, itemPoint.Y));
									dc.DrawText(value, new Point(itemPoint.X, itemPoint.Y));
									dc.Pop();
									break;
								// Horizontal text, centered on the point and lifted above the
								// marker by its height.
								default:
									itemPoint.Y -= (lps.MarkTypeSize / 2) + 2;
									itemPoint.Y -= value.Height;
									itemPoint.X -= value.Width / 2;
									Rect horRect = new Rect(itemPoint, new Size(value.Width, value.Height));
									horRect.Offset(this.PanTransform.X, this.PanTransform.Y);
									if (!PlottingArea.Contains(horRect))
										break;
									dc.DrawText(value, new Point(itemPoint.X, itemPoint.Y));
									break;
								// Draws one character per row, going down from below the marker.
								// Width and height come from the first character, so the fit check
								// assumes every row is that size.
								case ValuesTextPosition.Stacked:
									char[] values = itemValueY.ToString(lps.FormatValuesDisplay).ToCharArray();
									FormattedText tmpTxt = new FormattedText(values[0].ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, ChartTypefaceFont.Typeface, ChartTypefaceFont.FontSize, lps.SeriesColor);

									itemPoint.Y += (lps.MarkTypeSize / 2) + 2;
									itemPoint.X -= tmpTxt.WidthIncludingTrailingWhitespace / 2;
									Rect rect = new Rect(itemPoint, new Size(tmpTxt.WidthIncludingTrailingWhitespace, values.Length * tmpTxt.Height));
									rect.Offset(this.PanTransform.X, this.PanTransform.Y);
									if (PlottingArea.Contains(rect)) {
										foreach (char val in values) {
											tmpTxt = new FormattedText(val.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, ChartTypefaceFont.Typeface, ChartTypefaceFont.FontSize, lps.SeriesColor);
											dc.DrawText(tmpTxt, new Point(itemPoint.X, itemPoint.Y));
											itemPoint.Y += tmpTxt.Height;
										}
									}
									break;
							}
						}
					}
				}
			}

		}

		/// <summary>
		/// Turns each item's x and y values into screen points. Null, DBNull or unconvertible
		/// values are skipped, and such items keep their earlier point. On linear scales the axis
		/// minimum is subtracted first. Example: minimum 10 and value 30 give the pixel of 20 from
		/// the left edge. Y is measured up from the bottom, and the pan is added last.
		/// </summary>
		private void CalculatePointsAndRectangles() {
			if (PlottingArea.Equals(Rect.Empty))
				return;

			this.drawingGeometries.Clear();
			foreach (PlotSettings set in ChartPlotSettingsCollection) {
				LinePlotSettings lps = (LinePlotSettings)set;
				if (lps != null) {
					lps.XAxis = xAxis;
					foreach (LineItem item in lps.Items) {
						if (item.ItemValueY == null || ((item.ItemValueY is DBNull)))
							continue;

						if (item.ItemValueX == null || ((item.ItemValueX is DBNull)))
							continue;

						double valueX = 0;
						double valueY = 0;
						try {
							valueX = ChartValuesConverters.ObjectToDouble(item.ItemValueX);
							valueY = ChartValuesConverters.ObjectToDouble(item.ItemValueY);
						}
						catch {
							continue;
						}

						Point itemPoint = new Point();
						if (xAxis.ScaleType == ChartScaleType.Linear)
							valueX -= xAxis.MinValue;

						double pxValueX = xAxis.GetPixelValue(valueX);
						itemPoint.X = PlottingArea.Left + pxValueX;
						itemPoint.X += this.PanTransform.X;

						if (yAxis.ScaleType == ChartScaleType.Linear)
							valueY -= yAxis.MinValue;

						double pxValue = yAxis.GetPixelValue(valueY);
						itemPoint.Y = PlottingArea.Bottom - pxValue;
						itemPoint.Y += this.PanTransform.Y;
						item.ItemPoint = itemPoint;
					}
					
					Geometry RightSide = lps.GetXYLinesGeometry();
					this.drawingGeometries.Add(RightSide);
				}
			}
		}

		/// <summary>
		/// Reserves a strip on the left for the y axis and one at the bottom for the x axis, each
		/// capped at a third of the chart area. Example: a 600x300 area whose y axis asks for 250
		/// gets a 200 cap; with an x axis needing 50, the plotting area is 400x250.
		/// </summary>
		private void RecalculatesAreaRectangles() {
			this.PlottingArea = this.ChartArea;

			double yLabelsAndTitleWidth = yAxis.CalculateMinimumNeededSize();
			yLabelsAndTitleWidth = Math.Min(yLabelsAndTitleWidth, ChartArea.Width / 3);

			double xLabelsAndTitleHeight = xAxis.CalculateMinimumNeededSize();
			xLabelsAndTitleHeight = Math.Min(xLabelsAndTitleHeight, ChartArea.Height / 3);

			PlottingArea = new Rect(new Point(ChartArea.Left + yLabelsAndTitleWidth, ChartArea.Top), new Size(ChartArea.Width - yLabelsAndTitleWidth, ChartArea.Height - xLabelsAndTitleHeight));

			yAxisArea = new Rect(PlottingArea.Left - yLabelsAndTitleWidth, ChartArea.Top, yLabelsAndTitleWidth, ChartArea.Height);
			yAxis.SetRect(yAxisArea);
			yAxis.SetGridLength(PlottingArea.Width);
			// The axes get start and end points along the plotting-area edges and grid lengths
			// equal to its opposite size, so grid lines span it.
			yAxis.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.BottomLeft);

			xAxisArea = new Rect(PlottingArea.Left, PlottingArea.Bottom, PlottingArea.Width, xLabelsAndTitleHeight);
			xAxis.SetRect(xAxisArea);
			xAxis.SetGridLength(PlottingArea.Height);
			xAxis.SetStartEndPosition(PlottingArea.BottomLeft, PlottingArea.BottomRight);
		}

		private void UpdateAxesTicks() {
			xAxis.UpdateTicks();
			yAxis.UpdateTicks();
		}

		/// <summary>
		/// Shows the measure position's x value, rounded to an integer, in red next to the
		/// position.
		/// </summary>
		protected void DrawXMeasureValue(DrawingContext dc) {
			if (showMeasureValue == false)
				return;

			double currentMeasureValue = xAxis.GetValueFromPixelCoordinate(currentMeasureToolPos.X - PlottingAreaBoundingRect.Left - PanTransform.X);
			// Adding 0.5 and rounding down gives the nearest integer, halves rounded up.
			int value = (int)Math.Floor(currentMeasureValue + 0.5);

			FormattedText mousePositionText = new FormattedText(value.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, 
													new Typeface(Chart.FontFamily), 10, Brushes.Red);
			Point measureValuePos = currentMeasureToolPos;
			// Near the right edge the text flips to the left and above. Near the top it goes
			// below. Otherwise it sits above and to the right.
			if (measureValuePos.X + mousePositionText.Width > PlottingArea.Right) {
				measureValuePos.Offset(-(mousePositionText.Width + 2), -(mousePositionText.Height + 2));
			}
			else if (measureValuePos.Y - mousePositionText.Height < PlottingArea.Top) {
				measureValuePos.Offset(2, mousePositionText.Height + 2);
			}
			else {
				measureValuePos.Offset(2, -(mousePositionText.Height + 2));
			}

			dc.DrawText(mousePositionText, measureValuePos);
		}
		#endregion
	}
}
