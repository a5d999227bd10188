/*
 * Draws a stacked bar chart into a WPF DrawingContext, with one abscissa axis along the bottom and
 * one ordinate axis along the left. Data comes from the Chartable source: ProcessChartableDataCore
 * turns each data series into BarPlotSettings items (InitPlotSettings) and then builds the
 * category labels (InitAxesValues). UpdateChildRectanglesCore lays out the axis and plotting
 * rectangles, derives the label-merging offset in UpdateAxesTicks and computes every bar
 * rectangle, which RenderCore later draws under the pan transform inside a clip. In Separate
 * grouping each series becomes one column with its own values stacked; in Interleaved grouping the
 * series are stacked per value index. The xAxisLabelsOffset field is shared by layout, drawing and
 * selection handles, and merges neighbouring categories into averaged bars when labels would
 * crowd.
 */
namespace Zenlelio.Micro.Data
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Controls;
	using System.Windows.Media;

	using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Utilities;

	using Brushes = System.Windows.Media.Brushes;
	using Brush = System.Windows.Media.Brush;
	using Pen = System.Windows.Media.Pen;
	using Rect = System.Windows.Rect;
	using Color = System.Windows.Media.Color;

	/// <summary>
	/// Stacked bar chart with a fixed pair of axes (bottom abscissa, left ordinate); everything
	/// else it reports or accepts for other axis positions is ignored.
	/// </summary>
	public class StackedBarChart : Chart
	{
		#region Private members

		private const bool DoOptimization = true;
        private AbscissaAxis xAxis;
        private OrdinateAxis yAxis;

        /// <summary>
        /// Axis strips computed by RecalculatesAreaRectangles; they stay Rect.Empty until the first
        /// layout, and hit testing and selection handles read them.
        /// </summary>
        private Rect xAxisArea = Rect.Empty;
        private Rect yAxisArea = Rect.Empty;

        private double barWidth;
        private AxisDrawingMode showXCaption;
        private ChartDataGrouping selectedGrouping;
        /// <summary>
        /// How many consecutive categories are merged into one drawn bar and label; written only by
        /// UpdateAxesTicks, where 0 means every label fits. Every merging branch tests for a value
        /// greater than 1, so 0 and 1 both draw one bar per category.
        /// </summary>
        private int xAxisLabelsOffset = 0;

        private LineDrawStyle lineStyle = LineDrawStyle.Dash;
        private double strokeThickness = 0;

        private Brush handleBrush = System.Windows.Media.Brushes.Blue;
        private Pen handlePen = new Pen(System.Windows.Media.Brushes.DarkGray, 1);

        /// <summary>
        /// Chart-level text position, which DrawInside uses only to choose one or two drawing
        /// passes; DrawBarValue places each label by the position stored on its own plot.
        /// </summary>
        private SeriesValuesTextPosition selectedSeriesTextDirection;

        /// <summary>
        /// Key of the data series whose values label the x axis; InitPlotSettings leaves that
        /// series out of the plotted bars when there is more than one series.
        /// </summary>
        private string xAxisValueFrom = String.Empty;
        /// <summary>
        /// Recomputed on each layout: from yAxis.ScaleInfo.MaxValueCount in Interleaved grouping
        /// and from the x axis major value count in Separate grouping. The Interleaved drawing loop
        /// iterates over it, so drawing must follow a layout pass.
        /// </summary>
        private int categoryCount;

		#endregion Private members

		#region Properties

		public AbscissaAxis XAxis
		{
			get { return xAxis; }
			set 
			{
                xAxis = value;
                OnPropertyChanged("XAxis");
			}
		}

        public string XAxisValueFrom
        {
            get { return xAxisValueFrom; }
            set 
            {
                // Only this setter compares before storing, so assigning the same key raises no
                // notification; the other setters always notify.
                if (xAxisValueFrom != value)
                {
                    xAxisValueFrom = value;
                    OnPropertyChanged("XAxisValueFrom");
                }
            }
        }

        public AxisDrawingMode ShowXCaption
        {
            get { return showXCaption; }
            set
            {
                showXCaption = value;
                OnPropertyChanged("ShowXCaption");
            }
        }

        public OrdinateAxis YAxis
        {
          get { return yAxis; }
            set
            {
                yAxis = value;
                OnPropertyChanged("YAxis");
            }
        }

		public double BarWidth
		{
			get { return barWidth; }
			set 
			{
                barWidth = value;
                OnPropertyChanged("BarWidth");
			}            
		}

        public LineDrawStyle LineStyle
        {
            get { return lineStyle; }
            set
            {
                lineStyle = value;
                OnPropertyChanged("LineStyle");
            }
        }

		public ChartDataGrouping SelectedGrouping
		{
			get { return selectedGrouping; }
			set 
			{
                // The grouping is pushed to both axes as well, so their scale computations use the
                // same mode as the bar layout; both axes must be non-null here because they are
                // dereferenced without a check.
                selectedGrouping = value;
                OnPropertyChanged("SelectedGrouping");
                xAxis.SelectedGrouping = value;
                yAxis.SelectedGrouping = value;
			}
		}

        public double StrokeThickness
        {
            get { return strokeThickness; }
            set
            {
                strokeThickness = value;
                OnPropertyChanged("StrokeThickness");
            }
        }

        public SeriesValuesTextPosition SelectedSeriesTextDirection
        {
            get { return selectedSeriesTextDirection; }
            set
            {
                selectedSeriesTextDirection = value;
                OnPropertyChanged("SelectedSeriesTextDirection");
            }
        }

		#endregion Properties
        #region Constructors
        /// <summary>
        /// The axes are created at once with their fixed orientation and line position, so the
        /// property setters and layout code can dereference them from the start.
        /// </summary>
        public StackedBarChart(Rect rc)
            : base(rc)
		{
			xAxis = new AbscissaAxis(ChartType.StackedBar);
            xAxis.Orientation = AxisOrientation.Horizontal;
            xAxis.LinePosition = AxisLinePosition.Bottom;

			yAxis = new OrdinateAxis(ChartType.StackedBar);
			yAxis.Orientation = AxisOrientation.Vertical;
            yAxis.LinePosition = AxisLinePosition.Left;

            InternalCanCustom = false;
        }
        #endregion Constructors

        #region Protected Methods&Events

        /// <summary>
        /// Only the bottom abscissa and the left ordinate can become the selected area; any other
        /// position leaves SelSensitiveArea unchanged, yet NeedRefresh is raised in every case.
        /// </summary>
        protected override void SetActiveAxisCore(AxisType axisType, AxisLinePosition axisLinePosition)
        {
            switch(axisType)
            {
                case AxisType.Abscissa:  
                    if (axisLinePosition == AxisLinePosition.Bottom) SelSensitiveArea = ChartSensitiveArea.XAxisBottomArea; 
                    break;
                case AxisType.Ordinate:  
                    if (axisLinePosition == AxisLinePosition.Left) SelSensitiveArea = ChartSensitiveArea.YAxisLeftArea; 
                    break;
            }

            OnPropertyChanged("NeedRefresh");
        }

		/// <summary>
		/// Recomputes all geometry; returns at once while the chart area is empty, so nothing below
		/// runs before the chart has a size.
		/// </summary>
		protected override void UpdateChildRectanglesCore()
		{
            Rect rChart = ChartArea;

			if (rChart.IsEmpty) return;

			double oldPlottingAreaWidth = PlottingArea.Width;
			double oldPlottingAreaHeight = PlottingArea.Height;			

			// Areas are computed, ticks are recomputed for that size, and areas are computed
			// again, so the final rectangles reflect any change in the axes' needed sizes after
			// the tick update.
			RecalculatesAreaRectangles();
			UpdateAxesTicks();
			RecalculatesAreaRectangles();

			// When both the old and new plotting sizes are non-zero, the pan offsets are scaled by
			// the size ratio to keep the same content in view. Example: width 400 becomes 600 and
			// pan X is -100, so the new pan X is -100 * 1.5 = -150. This is done only for an axis
			// that is zoomed (zoom not 1), and ProcessPanning(0,0) passes the updated transform on
			// without adding any offset.
			if (oldPlottingAreaWidth != 0 && PlottingArea.Width != 0 && oldPlottingAreaHeight != 0 && PlottingArea.Height != 0)
			{
				double scaleXChange = PlottingArea.Width / oldPlottingAreaWidth;
				double scaleYChange = PlottingArea.Height / oldPlottingAreaHeight;

				double newPanXTransform = PanTransform.X * scaleXChange;
				double newPanYTransform = PanTransform.Y * scaleYChange;

				if (!Double.IsNaN(newPanXTransform) && PanTransform.X != newPanXTransform &&  !Double.IsNaN(PanTransform.X) && ZoomX != 1)
				{
					PanTransform.X = newPanXTransform;
					ProcessPanning(0,0);
				}
				
				if (!Double.IsNaN(newPanYTransform) && PanTransform.Y != newPanYTransform && !Double.IsNaN(PanTransform.Y) && ZoomY != 1)
				{
					PanTransform.Y = newPanYTransform;
					ProcessPanning(0,0);
				}
			}
			
			// Ticks are refreshed once more after the pan change, and bar rectangles are then
			// built from the final areas and the final xAxisLabelsOffset.
			UpdateAxesTicks();
			CalculatePointsAndRectangles();
		}

		/// <summary>
		/// Works only in Select mode. A 1x1 probe around the point is tested against the x axis
		/// strip, then the y axis strip, then the plotting area, and the first match wins. Every
		/// outcome in Select mode raises OnSelectionChanged, with a null subject when nothing is
		/// hit.
		/// </summary>
		protected override ChartSensitiveArea ProcessHitTestCore(Point pt, Key pressedKey)
		{
			if (OpMode != ChartOperationModes.Select) return ChartSensitiveArea.None;

			ChartSensitiveArea psa = ChartSensitiveArea.None;

			RectangleGeometry rg1 = new RectangleGeometry(xAxisArea);
			RectangleGeometry rg2 = new RectangleGeometry(yAxisArea);
			RectangleGeometry rg3 = new RectangleGeometry(PlottingArea);

			Rect rc = new Rect(pt.X - 0.5, pt.Y - 0.5, 1, 1);
			RectangleGeometry rg5 = new RectangleGeometry(rc);

			if (rg1.FillContainsWithDetail(rg5) != IntersectionDetail.Empty)
			{
				psa = ChartSensitiveArea.XAxisBottomArea;
                OnSelectionChanged(psa, this.XAxis,pressedKey);
			}
			else
			if (rg2.FillContainsWithDetail(rg5) != IntersectionDetail.Empty)
			{
				psa = ChartSensitiveArea.YAxisLeftArea;
                OnSelectionChanged(psa, this.YAxis, pressedKey);
			}
			else
			if (rg3.FillContainsWithDetail(rg5) != IntersectionDetail.Empty)
			{
				bool found = false;
				PlotSettings foundPlot = null;
				// Each visible plot is cast to BarPlotSettings. Its bar geometry is given the
				// current pan transform so it is compared where the bars appear on screen, and it
				// is tested against a 2x2 probe at the point. The first plot hit is marked
				// Selected; the Selected flags of the other plots are not changed here.
				foreach(PlotSettings ps in this.ChartPlotSettingsCollection)
				{
					if (ps.Visible)
					{
						Rect rcc = new Rect(pt.X, pt.Y, 2, 2);
						RectangleGeometry rg = new RectangleGeometry(rcc);
						BarPlotSettings bps = (BarPlotSettings)ps;
						Geometry gms = bps.GetBarsGeometry();

						if (PanTransform != null && gms != null) gms.Transform = PanTransform;

						IntersectionDetail det = rg.FillContainsWithDetail(gms);

						if (det != IntersectionDetail.Empty)
						{
							foundPlot = ps;
							found = true;
							break;
						}
					}
				}

				if (found && foundPlot != null)
				{
					foundPlot.Selected =  true;
					psa = ChartSensitiveArea.SeriesArea;
					OnSelectionChanged(psa, foundPlot,pressedKey);
				}
				else
				{
					psa = ChartSensitiveArea.None;
					OnSelectionChanged(psa, null,pressedKey);
				}
			}
			else
			{
				psa = ChartSensitiveArea.None;
				OnSelectionChanged(psa, null,pressedKey);
			}

			return psa;
		}

		/// <summary>
		/// Mouse movement never selects anything in this chart.
		/// </summary>
		protected override ChartSensitiveArea ProcessMouseMoveCore(Point pt)
		{	
			return ChartSensitiveArea.None;
		}

		/// <summary>
		/// Turns the drag into a rectangle with ordered corners clamped to the plotting area.
		/// Example: begin (300,50) and end (100,200) with the area's left edge at 120 give x from
		/// 120 to 300 and y from 50 to 200. The width and height are floored at 0 for drags that
		/// lie entirely outside; the method always returns true.
		/// </summary>
		protected override bool ProcessMoveWhileZoomRectangleCore(Point pointBegin, Point pointEnd)
		{
			double x1 = pointBegin.X;
			double y1 = pointBegin.Y;
			double x2 = pointEnd.X;
			double y2 = pointEnd.Y;

			if (x1 > x2)
			{
				double x = x1;
				x1 = x2;
				x2 = x;
			}

			if (y1 > y2)
			{
				double y = y1;
				y1 = y2;
				y2 = y;
			}

			if (x1 < PlottingArea.Left) x1 = PlottingArea.Left;
			if (y1 < PlottingArea.Top) y1 = PlottingArea.Top;
			if (x2 > PlottingArea.Right) x2 = PlottingArea.Right;

			if (y2 > PlottingArea.Bottom) y2 = PlottingArea.Bottom;

			ZoomRect = new Rect(x1, y1, Math.Max(x2 - x1, 0), Math.Max(y2 - y1, 0));

			return true;
		}

		protected override void BeginZoomRectangleCore(Point pt)
		{
			bool selResult = PlottingArea.Contains(pt);
		}

		protected override void ProcessZoomRectangleCore(Point pt, Rect zoomRect)
		{
			if (ChartPlotSettingsCollection.Count == 0 || zoomRect.IsEmpty) return;

			// Inflating by 1 on each side adds 2 to the width and height, so a zero-width drag
			// still gives a finite zoom factor.
			Rect rc2 = zoomRect;
			rc2.Inflate(1, 1);

			// The new zoom multiplies the current one by the ratio of plotting size to selection
			// size. Example: plotting width 400 and selection 98 (inflated to 100) give a factor
			// of 4, so ZoomX goes from 1 to 4.
			double zoomFactorX = PlottingArea.Width / rc2.Width;
			double zoomFactorY = PlottingArea.Height / rc2.Height;

			Point ptChartPlotCenter = new Point(PlottingArea.Left + PlottingArea.Width / 2, PlottingArea.Top + PlottingArea.Height / 2);
			// The selection centre is taken in unpanned coordinates by removing the current pan
			// before comparing it with the plotting centre.
			Point ptRectZoomCenter = new Point(rc2.Left - PanTransform.X + rc2.Width / 2, rc2.Top - PanTransform.Y + rc2.Height / 2);


			double dx = ptChartPlotCenter.X - ptRectZoomCenter.X;
			double dy = ptChartPlotCenter.Y - ptRectZoomCenter.Y;


			// The centre offset is divided by the old zoom and multiplied by the new zoom after
			// SetZoom. Example: centre 300, selection centre 250, zoom 1 to 4 gives dx = 50 / 1 *
			// 4 = 200. The pan is then reset and this offset applied from zero.
			dx = dx / ZoomX;
			dy = dy / ZoomY;

			SetZoom(ZoomX * zoomFactorX, ZoomY * zoomFactorY);

			ProcessZoomChangedCore();

			dx = dx * ZoomX;
			dy = dy * ZoomY;
	
			PanTransform.X = 0;
			PanTransform.Y = 0;

			ProcessPanning(dx, dy);

			IsDirty = true;
		}

		/// <summary>
		/// Ending the gesture inside the plotting area resets both zoom factors to 1; ending it
		/// outside leaves the zoom unchanged.
		/// </summary>
		protected override void EndZoomRectangleCore(Point pt)
		{
			if (!PlottingArea.Contains(pt)) return;

			SetZoom(1, 1);
			IsDirty = true;
		}

		/// <summary>
		/// Passes the pan offsets to the axes, so their labels and ticks follow the panned bars.
		/// </summary>
		protected override void ProcessPanCore(TranslateTransform panTransform)
		{
            yAxis.ProcessPanChanged(panTransform.Y);
            xAxis.ProcessPanChanged(panTransform.X);
		}

		protected override void ProcessZoomChangedCore()
		{
            yAxis.ProcessZoomChanged(ZoomX, ZoomY);
            xAxis.ProcessZoomChanged(ZoomX, ZoomY);
		}

		/// <summary>
		/// The frame is always drawn. Axes and bars are drawn only when at least one plot has
		/// items: the loop stops at the first non-empty plot, and a chart with no plots keeps
		/// drawContent false. Each plot is cast to BarPlotSettings.
		/// </summary>
		protected override void RenderCore(DrawingContext dc)
		{
			DrawFrame(dc);

			bool drawContent = false;    
			foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
			{
				BarPlotSettings bsp = (BarPlotSettings)ps;
				if (bsp.Items.Count > 0)
				{
					drawContent = true;
					break;
				}
				else
				{
					drawContent = false;
				}
			}
			if (!drawContent) return;

			DrawAxes(dc);

            #region Draw Inside and selection maker
            // When zoomed out (ZoomX below 1), dx is negative and Inflate narrows the clip by that
            // amount on each side. Example: width 400 and ZoomX 0.5 give dx = 0.5 * 400 * -0.5 =
            // -100, leaving a 200-pixel clip centred in the area. Zooming in leaves the clip equal
            // to the plotting area.
            Rect rcDrawable = new Rect(PlottingArea.Left, PlottingArea.Top, PlottingArea.Width, PlottingArea.Height);
            double dx = 0;
            double dy = 0;
            if (ZoomX < 1.0) dx = 0.5 * PlottingArea.Width * (ZoomX - 1.0);

            rcDrawable.Inflate(dx, dy);

            // Bars are drawn under the pan transform, so the clip is shifted by the opposite of
            // the pan to stay over the on-screen plotting area. The two Pops below remove the clip
            // and then the transform.
            dc.PushTransform(PanTransform);
            if (!rcDrawable.IsEmpty) rcDrawable.Offset(-PanTransform.X, -PanTransform.Y);
           
            dc.PushClip(new RectangleGeometry(rcDrawable));
            DrawInside(dc);

            dc.Pop();
            dc.Pop();

            // Axis handles are drawn outside the pan transform, in screen coordinates; series
            // handles are drawn under the pan transform, with the clip grown by 2 pixels so
            // handles on the bar edges are not cut off.
            if (this.SelSensitiveArea == ChartSensitiveArea.XAxisBottomArea)
            {
                dc.DrawGeometry(handleBrush,
                                  handlePen,
                                  Chart.CreateHandleGeometry(xAxisArea, 3, true));
            }
            else
                if (this.SelSensitiveArea == ChartSensitiveArea.YAxisLeftArea)
                {
                    dc.DrawGeometry(handleBrush,
                                       handlePen,
                                       Chart.CreateHandleGeometry(yAxisArea, 3, true));
                }
                else
                    if (this.SelSensitiveArea == ChartSensitiveArea.SeriesArea)
                    {
                        dc.PushTransform(PanTransform);
                        rcDrawable.Inflate(2,2);
                        dc.PushClip(new RectangleGeometry(rcDrawable));
                        foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
                        {
                            if (ps.Visible && ps.Selected)
                            {
                                BarPlotSettings bps = ps as BarPlotSettings;
                                if (bps != null)
                                {
                                    // When labels are merged (offset above 1), one handle is drawn
                                    // per group instead of per bar. DBNull values are skipped
                                    // before any counting. The first group counts one extra item,
                                    // and the i-- revisits the current item as the start of the
                                    // next group. Example with offset 3 and seven values: indices
                                    // 0 to 3 are counted, index 4 emits a handle on item 4 - 4 = 0
                                    // and restarts, and indices 4 to 6 are counted; item 6 gets a
                                    // handle because the last index is reached while still
                                    // counting.
                                    GeometryGroup geometryGroup = null;
                                    int skipItems = 0;
                                    int itemsToSkip = this.xAxisLabelsOffset;
                                    for (int i = 0; i < bps.Items.Count; i++)
                                    {
                                        BarItem barItem = bps.Items[i];
                                        if (barItem.ItemValueY.GetType() == typeof(System.DBNull)) continue;
                                        if (i == 0 && this.xAxisLabelsOffset > 1) itemsToSkip++;
                                        if (geometryGroup == null) geometryGroup = new GeometryGroup();
                                        if (this.xAxisLabelsOffset > 1)
                                        {
                                            if (skipItems < itemsToSkip)
                                            {
                                                skipItems++;
                                                if (i >= bps.Items.Count - 1)
                                                {
                                                    geometryGroup.Children.Add(Chart.CreateHandleGeometry(barItem.ItemRect, 3, false));
                                                }
                                            }
                                            else
                                            {
                                                geometryGroup.Children.Add(Chart.CreateHandleGeometry(bps.Items[Math.Max(i - itemsToSkip, 0)].ItemRect, 3, false));
                                                itemsToSkip = this.xAxisLabelsOffset;
                                                i--;
                                                skipItems = 0;
                                            }
                                            continue;
                                        }
                                        geometryGroup.Children.Add(Chart.CreateHandleGeometry(barItem.ItemRect, 3, false));
                                    }
                                    if (geometryGroup != null) dc.DrawGeometry(handleBrush, handlePen, geometryGroup);
                                }
                            }

                        }
                        dc.Pop();
                        dc.Pop();
                    }
            #endregion
			
		}

		/// <summary>
		/// The order matters: plot settings are rebuilt from the series first, because
		/// InitAxesValues reads ChartPlotSettingsCollection to build the axes and categories.
		/// </summary>
		protected override void ProcessChartableDataCore()
		{
            if (Chartable == null) return;
            ChartDataSeriesCollection = this.Chartable.GetDataSeriesCollection();

			InitPlotSettings();
			InitAxesValues();
		}

        /// <summary>
        /// Returns 0 without touching the legend when there are no plots. Plots whose Name is null
        /// are left out, and the names and colours are passed to the legend in collection order.
        /// </summary>
        protected override double UpdateChartLegendCore()
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0) return 0;
            List<String> names = new List<String>();
            List<String> keys = new List<string>();
            List<Brush> colors = new List<Brush>();
            
            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                BarPlotSettings ps = ChartPlotSettingsCollection[i] as BarPlotSettings;
                if (ps != null)
                {
                    if (ps.Name != null)
                    {
                        names.Add(ps.Name);
                        keys.Add(ps.Key);
                        colors.Add(ps.SeriesColor);
                    }
                }
            }
            return LegendContainer.Init(names, colors);
        }

		/// <summary>
		/// Chart-level names are resolved first; any other name goes to the x axis and then to the
		/// y axis, and the first non-null result wins. The chart-level values are boxed enums or
		/// doubles and never null, so a matched name never falls through. The name "XAxisCaption"
		/// reads the ShowXCaption mode.
		/// </summary>
		protected override object GetPropertyCore(string propertyName)
		{
			object obj = null;

            switch (propertyName)
            {
                case "SelectedDataGrouping":
                    obj = selectedGrouping;
                    break;
                case "XAxisCaption":
                    obj = ShowXCaption;
                    break;
                case "StrokeThickness":
                    obj = strokeThickness;
                    break;
                case "LineStyle":
                    obj = lineStyle;
                    break;
                case "SelectedSeriesTextDirection":
                    obj = selectedSeriesTextDirection;
                    break;
            }

            if (obj == null) obj = xAxis.GetProperty(propertyName);
            if (obj == null) obj = yAxis.GetProperty(propertyName);

            return obj;
		}

		/// <summary>
		/// Each value is unboxed with a cast, so it must already be of the exact type; for example,
		/// a boxed int for "StrokeThickness" throws InvalidCastException. Unknown names are ignored
		/// without error.
		/// </summary>
		protected override void SetPropertyCore(string propertyName, object value)
		{
			switch (propertyName)
			{
                case "XAxisValueFrom":
                    this.XAxisValueFrom = (String)value;
                    break;
                case "SelectedDataGrouping":
                    this.SelectedGrouping = (ChartDataGrouping)value;
                    break;
                case "StrokeThickness":
                    this.StrokeThickness = (double)value;
                    break;
                case "LineStyle":
                    this.LineStyle = (LineDrawStyle)value;
                    break;
                case "SelectedSeriesTextDirection":
                    this.SelectedSeriesTextDirection = (SeriesValuesTextPosition)value;
                    break;
				case "XAxis":
					this.XAxis  = (AbscissaAxis)value;
					break;
                // When a series is selected, only the selected plots are recoloured; in any other
                // selection state, every plot gets the new brush.
                case "SeriesColor":
                    foreach (PlotSettings ch in ChartPlotSettingsCollection)
                    {
                        if (SelSensitiveArea != ChartSensitiveArea.SeriesArea || (SelSensitiveArea == ChartSensitiveArea.SeriesArea && ch.Selected))
                        {
                            ch.SeriesColor = (Brush)value;
                        }
                    }
					break;
			}
		}

        /// <summary>
        /// Axis properties reach only the bottom abscissa or the left ordinate; requests for other
        /// positions are dropped silently.
        /// </summary>
        protected override void SetAxisPropertyCore(AxisType type, AxisLinePosition position, string propertyName, object[] values)
		{
			switch(type)
			{
				case AxisType.Abscissa:
					if (position == AxisLinePosition.Bottom)
					{ 
                        this.xAxis.SetProperty(propertyName, values);
					}
					break;

				case AxisType.Ordinate:
					if (position == AxisLinePosition.Left)
					{ 
						this.yAxis.SetProperty(propertyName, values);
					}
					break;
			}
		}

		/// <summary>
		/// Copies the bar appearance from p into the current plots whose keys match, leaving the
		/// data and items alone. A non-empty p whose first entry is not a stacked bar is rejected
		/// before anything is copied, and no DataChanged is raised. A null p copies nothing but
		/// still raises DataChanged. Matching entries in p are cast to BarPlotSettings.
		/// </summary>
		protected override void InitFromPlotSettingsCollectionCore(PlotSettingsCollection p)
		{
			PlotSettingsCollection plotSettings = ChartPlotSettingsCollection;

			if (p != null && p.Count > 0)
				if (p[0].ChartType != ChartType.StackedBar) return;

			
			foreach (PlotSettings ps in plotSettings)
			{   
				string psKey = ps.Key;
				BarPlotSettings bps = null;

				if (p != null && p.Contains(psKey))
				{
					PlotSettings plotSettingsValue = p[psKey];
					bps = (BarPlotSettings)ps;

					BarPlotSettings bpsValue = (BarPlotSettings)plotSettingsValue;
					bps.BorderStyle = bpsValue.BorderStyle;
					bps.DrawHighBarInBack = bpsValue.DrawHighBarInBack;
					bps.BarOverlapFactor = bpsValue.BarOverlapFactor;
					bps.BarGapFactor = bpsValue.BarGapFactor;
					bps.BarFillStyle = bpsValue.BarFillStyle;
					bps.StrokeThickness = bpsValue.StrokeThickness;
					bps.SelectedSeriesTextDirection = bpsValue.SelectedSeriesTextDirection;
				}
			}

			// The entry in p keyed by XAxisValueFrom supplies the x axis unit format; its name
			// becomes the caption text only when the axis caption is switched on.
			if (p != null && p.Contains(XAxisValueFrom))
			{
				PlotSettings psX = p[XAxisValueFrom];
				if (psX != null)
				{
					string str = psX.UnitFormat;
					this.XAxis.AxisUnitFormat = str;
					if (this.XAxis.AxisCaption == true)
						this.xAxis.AxisCaptionText = psX.Name;
				}
			}
            this.OnPropertyChanged("DataChanged");
		}

		/// <summary>
		/// Builds a detached copy: data series and plot settings are cloned item by item, and both
		/// axes are cloned. Brush and Pen are reference types, so the handle brush and pen are
		/// shared with the original rather than duplicated.
		/// </summary>
		protected override void CopyCore(ref Chart c)
		{
			c = new StackedBarChart(Rect.Empty);
			StackedBarChart narChart = c as StackedBarChart;

            narChart.selectedGrouping = this.selectedGrouping;
            narChart.categoryCount = this.categoryCount;            

            base.CopyCore(ref c);

            narChart.xAxisValueFrom = this.xAxisValueFrom;
            narChart.showXCaption = this.showXCaption;
            narChart.lineStyle = this.lineStyle;
            narChart.strokeThickness = this.strokeThickness;
            narChart.handleBrush = this.handleBrush;
            narChart.handlePen = this.handlePen;
            narChart.barWidth = this.barWidth;
            narChart.xAxisLabelsOffset = xAxisLabelsOffset;
            narChart.selectedSeriesTextDirection = this.selectedSeriesTextDirection;

			narChart.ChartDataSeriesCollection = new DataSeriesCollection();

			if (ChartDataSeriesCollection != null)
			{
				foreach (DataSeries ds in ChartDataSeriesCollection)
				{
					DataSeries newDS = ds.Clone() as DataSeries;
					narChart.ChartDataSeriesCollection.Add(newDS);
				}
			}

			narChart.ChartPlotSettingsCollection = new PlotSettingsCollection();

			// With existing plots, the cloned plots are kept and only the axes are re-initialised
			// from them; without plots, the copy rebuilds everything through ProcessChartableData.
			// Both paths end with a full layout so the copy has bar rectangles.
			if (ChartPlotSettingsCollection != null && ChartPlotSettingsCollection.Count > 0)
			{
                narChart.XAxis = this.XAxis.Clone() as AbscissaAxis;
                narChart.YAxis = this.YAxis.Clone() as OrdinateAxis;
                
				foreach (PlotSettings ps in ChartPlotSettingsCollection)
				{
					PlotSettings newPS = ps.Clone() as PlotSettings;
					narChart.ChartPlotSettingsCollection.Add(newPS);
				}
				narChart.InitAxesValues();
			}
			else
			{
                narChart.XAxis = this.XAxis.Clone() as AbscissaAxis;
                narChart.YAxis = this.YAxis.Clone() as OrdinateAxis;

				narChart.ProcessChartableData();
			}

			narChart.UpdateChildRectanglesCore();
		}

		#endregion Protected Methods&Events

		#region Private Methods

		/// <summary>
		/// Returns the largest item count of any plot, or 0 for a null or empty collection; every
		/// entry is cast to BarPlotSettings.
		/// </summary>
		static private int GetMaximumNumberOfValuesInPlots(PlotSettingsCollection plotsCollection)
		{
			int maximum = 0;
			if (plotsCollection == null) return 0;

			for (int i = 0; i < plotsCollection.Count; i++)
			{
				BarPlotSettings ps = (BarPlotSettings)plotsCollection[i];
				if (maximum <= ps.Items.Count)  maximum = ps.Items.Count;
			}
			return maximum;
		}

		/// <summary>
		/// Returns value as a percentage of the sum of the absolute values in the collection.
		/// DBNull entries are skipped, and entries that fail conversion count as 0. Example: value
		/// 30 with {10, -20, 30, DBNull} gives sum 60 and 30 / 0.6 = 50. A negative value gives a
		/// negative percent. When the sum is 0, the double division gives infinity or NaN rather
		/// than throwing.
		/// </summary>
		static private double GetPercent(double value, Collection<Object> values)
		{
			if (values == null || values.Count == 0) return 0;
			double piece = 0;
			double sum = 0;
			
			for (int i = 0; i < values.Count; i++)
			{
				if (values[i].GetType() == typeof(System.DBNull)) continue;
				double actualValue = 0;
                try
                {
                    actualValue = ChartValuesConverters.ObjectToDouble(values[i]);
                }
                catch { }
				sum += Math.Abs(actualValue);
			}
			piece = value / (sum / 100);

			return piece;
		}

		/// <summary>
		/// The plotting area is filled and outlined in black, and the optional image is drawn over
		/// it, underneath the axes and bars drawn later.
		/// </summary>
		private void DrawFrame(DrawingContext dc)
		{
			Brush chartAreaBrush = Chart.CreateFillAppearance(this.ChartAreaColor, Brushes.Transparent, 
				                                              this.ChartAreaFillStyle);
			dc.DrawRectangle(chartAreaBrush, new Pen(Brushes.Black, 1), PlottingArea);

            if (VisibleImage)
            {
                dc.DrawImage(this.ImageSource, PlottingArea);
            }
		}

		private void DrawAxes(DrawingContext dc)
		{
			xAxis.Draw(dc);
			yAxis.Draw(dc);
		}

		/// <summary>
		/// For the outside label positions, all bars are drawn first and all labels in a second
		/// pass, so labels that stick out are not painted over by later bars. Other positions use a
		/// single pass that draws each bar and its label together.
		/// </summary>
		private void DrawInside(DrawingContext dc)
		{
            if (this.SelectedSeriesTextDirection == SeriesValuesTextPosition.OutsideLeftCenter || this.SelectedSeriesTextDirection == SeriesValuesTextPosition.OutsideRightCenter)
            {
                this.DrawBars(dc, true, false);
                this.DrawBars(dc, false, true);
            }
            else
            {
                this.DrawBars(dc, true, true);
            }
		}

        /// <summary>
        /// Draws bars from rectangles computed earlier; it computes no geometry itself. The two
        /// flags let DrawInside split bars and labels into separate passes over the same data.
        /// </summary>
        private void DrawBars(DrawingContext dc, bool drawBars, bool drawBarValues)
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0) return;

            // Separate grouping: each visible plot is one stacked column. Positive and negative
            // values are summed apart so each part of the stack can be compared with the y axis
            // range.
            if (this.selectedGrouping == ChartDataGrouping.Separate)
            {
                foreach (BarPlotSettings bps in ChartPlotSettingsCollection)
                {
                    if (!bps.Visible) continue;
                    double sumPlus = 0;
                    double sumMinus = 0;
                    double actValue = 0;
                    for (int i = 0; i < bps.Items.Count; i++)
                    {
                        BarItem b = bps.Items[i];
                        if (b.ItemValueY.GetType() == typeof(System.DBNull)) continue;
                        actValue = ChartValuesConverters.ObjectToDouble(b.ItemValueY);
                        if (double.IsNaN(actValue)) continue;

                        if (actValue >= 0)
                        {
                            sumPlus += actValue;
                        }
                        else
                        {
                            sumMinus += actValue;
                        }

                        // A bar whose running stack total lies within [MinValue, MaxValue] gets a
                        // full border. Otherwise it is filled and its outer edge (top for positive
                        // bars, bottom for negative ones) is left unstroked. Example: axis maximum
                        // 100 and values 60 then 50 give 110 for the second bar, so its top edge
                        // is left open.
                        if (drawBars)
                        {
                            Brush barBrush = Chart.CreateFillAppearance(bps.SeriesColor, Brushes.Transparent, bps.BarFillStyle);
                            Pen pen = null;
                            if (bps.BorderStyle != LineDrawStyle.None)
                            {
                                pen = new Pen(this.BarItemBorderBrush, bps.StrokeThickness);
                                pen.DashStyle = Chart.GetDashStyleFromLineDrawStyle(bps.BorderStyle);
                            }

                            // Zero-sized rectangles, such as the new Rect() given to items that
                            // were never laid out, are skipped. The running sums were already
                            // updated above, so such items still shift later totals, and the
                            // continue also skips their labels.
                            if (b.ItemRect.Width == 0 && b.ItemRect.Height == 0) continue;
                            if (actValue >= 0)
                            {
                                if (sumPlus >= this.yAxis.MinValue && sumPlus <= this.yAxis.MaxValue)
                                {
                                    dc.DrawRectangle(barBrush, pen, b.ItemRect);
                                }
                                else
                                {
                                    dc.DrawRectangle(barBrush, null, b.ItemRect);
                                    dc.DrawLine(pen, b.ItemRect.TopLeft, b.ItemRect.BottomLeft);
                                    dc.DrawLine(pen, b.ItemRect.BottomLeft, b.ItemRect.BottomRight);
                                    dc.DrawLine(pen, b.ItemRect.TopRight, b.ItemRect.BottomRight);
                                }
                            }
                            else
                            {
                                if (sumMinus >= this.yAxis.MinValue && sumMinus <= this.yAxis.MaxValue)
                                {
                                    dc.DrawRectangle(barBrush, pen, b.ItemRect);
                                }
                                else
                                {
                                    dc.DrawRectangle(barBrush, null, b.ItemRect);
                                    dc.DrawLine(pen, b.ItemRect.TopLeft, b.ItemRect.BottomLeft);
                                    dc.DrawLine(pen, b.ItemRect.TopLeft, b.ItemRect.TopRight);
                                    dc.DrawLine(pen, b.ItemRect.TopRight, b.ItemRect.BottomRight);
                                }
                            }            
                        }
                        // Labels follow the same range test as the borders: a value is labelled
                        // only when its running stack total lies inside the axis range.
                        if (bps.ShowValues || bps.ShowPercent)
                        {
                            if (drawBarValues)
                            {
                                if (b.ItemRect.Width == 0 && b.ItemRect.Height == 0) continue;
                                if (actValue >= 0)
                                {
                                    if (sumPlus >= this.yAxis.MinValue && sumPlus <= this.yAxis.MaxValue)
                                    {
                                        this.DrawBarValue(dc, b, bps.ShowValues, bps.ShowPercent, bps.FormatValuesDisplay, bps.SelectedSeriesTextDirection, bps.SeriesColor);
                                    }
                                }
                                else
                                {
                                    if (sumMinus >= this.yAxis.MinValue && sumMinus <= this.yAxis.MaxValue)
                                    {
                                        this.DrawBarValue(dc, b, bps.ShowValues, bps.ShowPercent, bps.FormatValuesDisplay, bps.SelectedSeriesTextDirection, bps.SeriesColor);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Interleaved grouping: each category index is one stacked column made from the
                // item at that index in every visible plot.
                if (this.selectedGrouping == ChartDataGrouping.Interleaved)
                {
                    int pointsCount = this.categoryCount;
                    // The number of label groups is counted by stepping from 1 in strides of the
                    // offset until the category count is reached. Example: 10 categories with
                    // offset 3 step 1, 4, 7, 10, giving 3 groups. The last group takes the
                    // remainder, 10 - 2 * 3 = 4 items.
                    if (xAxisLabelsOffset > 1)
                    {
                        int chunk = 1;
                        int chunkCount = 0;
                        while (chunk < xAxis.AxisMajorValues.Count)
                        {
                            chunk += xAxisLabelsOffset;
                            chunkCount++;
                        }
                        pointsCount = Math.Max(chunkCount, 1);
                    }
                    int skipItem = 0;
                    for (int cat = 0; cat < categoryCount; cat++)
                    {
                        List<BarItem> items = new List<BarItem>();
                        int itemCountToDraw = this.xAxisLabelsOffset;
                        if (skipItem == pointsCount - 1 && this.xAxisLabelsOffset > 1) itemCountToDraw = this.categoryCount - skipItem * this.xAxisLabelsOffset;
                        for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
                        {
                            PlotSettings ps = ChartPlotSettingsCollection[i];
                            BarPlotSettings bps = (BarPlotSettings)ps;
                            if (!bps.Visible || bps.Items.Count == 0) continue;

                            List<BarItem> bitems = bps.Items;

                            // With merging, the group's values starting at cat are averaged into
                            // one new BarItem. It takes the rectangle, x value, key and settings
                            // id of the group's first item, and the group also ends when the last
                            // item is reached.
                            if (this.xAxisLabelsOffset > 1)
                            {
                                int cnt = 0;
                                double sumValues = 0;
                                BarItem toAdd = null;
                                for (int j = cat; j < bitems.Count; j++)
                                {
                                    if (cnt == 0) toAdd = bitems[j];
                                    if (cnt < itemCountToDraw)
                                    {
                                        sumValues += ChartValuesConverters.ObjectToDouble(bitems[j].ItemValueY);
                                        cnt++;
                                        if (j >= bitems.Count - 1 && toAdd != null)
                                        {
                                            Rect rc = toAdd.ItemRect;
                                            Object valueX = toAdd.ItemValueX;
                                            string itemKey = toAdd.ItemKey;
                                            int itemID = toAdd.ItemSettingsID;
                                            BarItem newItem = new BarItem(rc, valueX, sumValues / cnt, itemKey, itemID);
                                            items.Add(newItem);
                                        }
                                    }
                                    else
                                    {
                                        if (toAdd != null)
                                        {
                                            Rect rc = toAdd.ItemRect;
                                            Object valueX = toAdd.ItemValueX;
                                            string itemKey = toAdd.ItemKey;
                                            int itemID = toAdd.ItemSettingsID;
                                            BarItem newItem = new BarItem(rc, valueX, sumValues / cnt, itemKey, itemID);
                                            items.Add(newItem);
                                            cnt = 0;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without merging, each plot adds the item at this index if it has
                                // one.
                                if (cat < bitems.Count) items.Add(bitems[cat]);                                
                            }
                        }

                        double sumPlus = 0;
                        double sumMinus = 0;
                        // Items are matched to plots by position and kept only when the keys
                        // agree. When an earlier plot was skipped as hidden or empty, the
                        // positions shift, and the key test drops the items that no longer line
                        // up.
                        for (int it = 0; it < items.Count; it++)
                        {
                            BarItem barItem = items[it];
                            if (barItem.ItemValueY == null || barItem.ItemValueY.GetType() == typeof(System.DBNull)) continue;
                            BarPlotSettings bps = (BarPlotSettings)ChartPlotSettingsCollection[it];
                            if (bps == null || bps.Key != barItem.ItemKey) continue;

                            double value = 0;
                            try
                            {
                                value = ChartValuesConverters.ObjectToDouble(barItem.ItemValueY);
                            }
                            catch { }
                            if (value >= 0)
                            {
                                sumPlus += value;
                            }
                            else
                            {
                                sumMinus += value;
                            }

                            Brush barBrush = Chart.CreateFillAppearance(bps.SeriesColor, Brushes.Transparent, bps.BarFillStyle);
                            Pen pen = null;
                            if (bps.BorderStyle != LineDrawStyle.None)
                            {
                                pen = new Pen(this.BarItemBorderBrush, bps.StrokeThickness);
                                pen.DashStyle = Chart.GetDashStyleFromLineDrawStyle(bps.BorderStyle);
                            }
                            if (drawBars)
                            {
                                // Here a rectangle is skipped if its width or its height is zero,
                                // which is stricter than the both-zero test in the Separate
                                // branch.
                                if (barItem.ItemRect.Width == 0 || barItem.ItemRect.Height == 0) continue;
                                if (value >= 0)
                                {
                                    if (sumPlus >= this.yAxis.MinValue && sumPlus <= this.yAxis.MaxValue)
                                    {
                                        dc.DrawRectangle(barBrush, pen, barItem.ItemRect);
                                    }
                                    else
                                    {
                                        dc.DrawRectangle(barBrush, null, barItem.ItemRect);
                                        dc.DrawLine(pen, barItem.ItemRect.TopLeft, barItem.ItemRect.BottomLeft);
                                        dc.DrawLine(pen, barItem.ItemRect.BottomLeft, barItem.ItemRect.BottomRight);
                                        dc.DrawLine(pen, barItem.ItemRect.TopRight, barItem.ItemRect.BottomRight);
                                    }
                                }
                                else
                                {
                                    if (sumMinus >= this.yAxis.MinValue && sumMinus <= this.yAxis.MaxValue)
                                    {
                                        dc.DrawRectangle(barBrush, pen, barItem.ItemRect);
                                    }
                                    else
                                    {
                                        dc.DrawRectangle(barBrush, null, barItem.ItemRect);
                                        dc.DrawLine(pen, barItem.ItemRect.TopLeft, barItem.ItemRect.BottomLeft);
                                        dc.DrawLine(pen, barItem.ItemRect.TopLeft, barItem.ItemRect.TopRight);
                                        dc.DrawLine(pen, barItem.ItemRect.TopRight, barItem.ItemRect.BottomRight);
                                    }
                                }
                                
                            }
                            if (bps.ShowValues || bps.ShowPercent)
                            {
                                if (drawBarValues)
                                {
                                    if (barItem.ItemRect.Width == 0 || barItem.ItemRect.Height == 0) continue;
                                    if (value >= 0)
                                    {
                                        if (sumPlus >= this.yAxis.MinValue && sumPlus <= this.yAxis.MaxValue)
                                        {
                                            this.DrawBarValue(dc, barItem, bps.ShowValues, bps.ShowPercent, bps.FormatValuesDisplay, bps.SelectedSeriesTextDirection, bps.SeriesColor);
                                        }
                                    }
                                    else
                                    {
                                        if (sumMinus >= this.yAxis.MinValue && sumMinus <= this.yAxis.MaxValue)
                                        {
                                            this.DrawBarValue(dc, barItem, bps.ShowValues, bps.ShowPercent, bps.FormatValuesDisplay, bps.SelectedSeriesTextDirection, bps.SeriesColor);
                                        }
                                    }
                                }
                            }
                        }

                        // The loop index jumps over the whole group just drawn, so the next pass
                        // starts at the first category of the next group; skipItem counts the
                        // groups finished so far.
                        if (itemCountToDraw > 1) cat += itemCountToDraw - 1;
                        skipItem++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the label text from the value, the percent or both, then places it by
        /// textDirection. It draws only when the label, shifted by the pan, fits entirely inside
        /// the plotting area; labels that would be clipped are dropped, not trimmed.
        /// </summary>
        private void DrawBarValue(DrawingContext dc, BarItem item, bool showValues, bool showPercents, String formatValuesDisplay, SeriesValuesTextPosition textDirection,Brush seriesColor)
        {
            if (item.ItemValueY.GetType() == typeof(System.DBNull)) return;

            String text = String.Empty;
            if (showValues)
            {
                double value = 0;
                try
                {
                    value = ChartValuesConverters.ObjectToDouble(item.ItemValueY);
                }
                catch { }
                text += value.ToString(formatValuesDisplay);
                // When both parts are shown, they are joined with the first character of the
                // culture's list separator and a space. Example: value 12.5, percent 25, format
                // "0.0" and separator ',' give "12.5, 25.0 %".
                if (showPercents)
                {
                    System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
                    char separator = culture.TextInfo.ListSeparator.ToCharArray()[0];
                    text +=  separator + " ";
                }
            }
            if (showPercents)
            {
                double value = ChartValuesConverters.ObjectToDouble(item.ItemPercent);
                text += value.ToString(formatValuesDisplay) + " %";
            }


            FormattedText formattedText = new FormattedText(text,System.Globalization.CultureInfo.CurrentCulture,FlowDirection.LeftToRight, ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, seriesColor);
            Point pt = new Point();
            Rect rect = new Rect();

            // Inside labels use a colour made by shifting each RGB channel of the series colour by
            // 128, modulo 256, with alpha unchanged. Example: (255,0,0) becomes (127,128,128). The
            // series brush is read as a SolidColorBrush.
            Color seriesActualColor = (seriesColor as SolidColorBrush).Color;
            Color foreColor = Color.FromArgb(seriesActualColor.A, (byte)((seriesActualColor.R + 128) % 256), (byte)((seriesActualColor.G + 128) % 256), (byte)((seriesActualColor.B + 128) % 256));
                
            switch (textDirection)
            {
                case SeriesValuesTextPosition.InsideHorizontal:
                    {
                        formattedText.SetForegroundBrush(new SolidColorBrush(foreColor));
                        pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2.0 - formattedText.Width / 2.0,
                        item.ItemRect.Top + item.ItemRect.Height / 2.0 - formattedText.Height / 2.0);

                        rect = new Rect(new Point(pt.X, pt.Y), new Size(formattedText.Width, formattedText.Height));
                        rect.Offset(PanTransform.X, PanTransform.Y);

                        if (PlottingArea.Contains(rect))
                        {
                            dc.DrawText(formattedText, new Point(pt.X, pt.Y));
                        }
                        break;
                    }
                case SeriesValuesTextPosition.InsideVertical:
                    {
                        formattedText.SetForegroundBrush(new SolidColorBrush(foreColor));
                        // For vertical text, the label's width and height are swapped to centre it
                        // in the bar. The origin is moved down by the text width and the text is
                        // rotated 270 degrees around it, so it reads bottom to top within the box
                        // that was checked.
                        pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2.0 - formattedText.Height / 2.0, item.ItemRect.Top + item.ItemRect.Height / 2.0 - formattedText.Width / 2.0);
                        rect = new Rect(new Point(pt.X, pt.Y), new Size(formattedText.Height, formattedText.Width));
                        
                        pt.Y += formattedText.Width;
                        rect.Offset(PanTransform.X, PanTransform.Y);

                        if (PlottingArea.Contains(rect))
                        { 
                            dc.PushTransform(new System.Windows.Media.RotateTransform(270, pt.X, pt.Y));
                            dc.DrawText(formattedText, new Point(pt.X, pt.Y));
                            dc.Pop();
                        }
                        break;
                    }
                case SeriesValuesTextPosition.OutsideLeftCenter:
                    {
                        formattedText.SetForegroundBrush(System.Windows.Media.Brushes.White);
                        // Outside labels are white and sit 10 pixels left of the bar, or 2 pixels
                        // right of it, centred vertically.
                        pt = new Point(item.ItemRect.Left - (formattedText.Width + 10), item.ItemRect.Top + item.ItemRect.Height / 2.0 - formattedText.Height / 2.0);

                        rect = new Rect(new Point(pt.X, pt.Y), new Size(formattedText.Width, formattedText.Height));
                        rect.Offset(PanTransform.X, PanTransform.Y);

                        if (PlottingArea.Contains(rect))
                        {
                            dc.DrawText(formattedText, new Point(pt.X, pt.Y));
                        }
                        break;
                    }
                case SeriesValuesTextPosition.OutsideRightCenter:
                    {
                        formattedText.SetForegroundBrush(System.Windows.Media.Brushes.White);
                        pt = new Point(item.ItemRect.Right + 2, item.ItemRect.Top + item.ItemRect.Height / 2.0-formattedText.Height/2.0);

                        rect = new Rect(new Point(pt.X, pt.Y), new Size(formattedText.Width, formattedText.Height));
                        rect.Offset(PanTransform.X, PanTransform.Y);

                        if (PlottingArea.Contains(rect))
                        {
                            dc.DrawText(formattedText, new Point(pt.X, pt.Y));
                        }
                        break;
                    }
            };

        }

        /// <summary>
        /// Nothing is laid out until the plotting area exists. Interleaved has its own layout, and
        /// every other grouping value uses the Separate layout.
        /// </summary>
        private void CalculatePointsAndRectangles()
        {
            if (PlottingArea.Equals(Rect.Empty)) return;

            if (this.selectedGrouping == ChartDataGrouping.Interleaved)
            {
                this.CalculateInterleaved();
            }
            else
            {
                this.CalculateSeparated();
            }
        }

        /// <summary>
        /// Lays out one stacked column per value index, stacking the i-th item of every plot on
        /// running positive and negative sums kept per index.
        /// </summary>
        private void CalculateInterleaved()
		{
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0) return;
            // dx is half the extra width added by horizontal zoom and is subtracted from every
            // left edge, so the zoomed content spreads out around the centre. Example: width 400
            // and ZoomX 2 give dx = 200. Vertical zoom adds an offset only when zooming in.
            double dx = 0.5 * PlottingArea.Width * (ZoomX - 1);
            double dy = 0;
            if (ZoomY > 1.0) dy = 0.5 * PlottingArea.Height * (ZoomY - 1.0);

            // The slot width is the zoomed width divided by the number of x categories, or by the
            // number of label groups when merging; bars use 75% of it, centred.
            double rectWidth = this.ZoomX*PlottingArea.Width / Math.Max(xAxis.AxisMajorValues.Count, 1);
            
            categoryCount = this.yAxis.ScaleInfo.MaxValueCount;

            int pointsCount = this.categoryCount;
            if (this.xAxisLabelsOffset > 1)
            {
                int chunk = 1;
                int chunkCount = 0;
                while (chunk < xAxis.AxisMajorValues.Count)
                {
                    chunk += xAxisLabelsOffset;
                    chunkCount++;
                }
                pointsCount = Math.Max(chunkCount, 1);
                rectWidth = this.ZoomX * PlottingArea.Width / Math.Max(pointsCount, 1);
            }

            List<double> sumPlusArray = new List<double>();
            List<double> sumMinusArray = new List<double>();
            BarPlotSettings firstBps = this.ChartPlotSettingsCollection[0] as BarPlotSettings;
            if (firstBps == null) return;
            // The running sums are sized by the first plot's item count, and each later plot adds
            // to them at the same index.
            for (int i = 0, count = firstBps.Items.Count; i < count; i++)
            {
                sumMinusArray.Add(0);
                sumPlusArray.Add(0);
            }
            for (int ii = 0; ii < ChartPlotSettingsCollection.Count; ii++)
            {
                BarPlotSettings bps = ChartPlotSettingsCollection[ii] as BarPlotSettings;
                if (bps == null) continue;

                double barWidth = rectWidth * 0.75;
                int skipCount = 0;
                int cnt = 0;
                int itemCountToDraw = this.xAxisLabelsOffset;
                double sumValues = 0;
                for (int i = 0; i < bps.Items.Count; i++)
                {
                    if (bps.Items[i].ItemValueY == null || bps.Items[i].ItemValueY.GetType() == typeof(System.DBNull)) continue;

                    double dataValue = 0;
                    dataValue = ChartValuesConverters.ObjectToDouble(bps.Items[i].ItemValueY);

                    if (double.IsNaN(dataValue)) continue;

                    // Merging averages the values of a group and gives the result to the group's
                    // last item. When the count is already full, i-- closes the group on the
                    // previous item, and the next pass revisits the current item to start a new
                    // one. Example with offset 2: items 0 and 1 are summed; at item 2, i goes back
                    // to 1, the average of 0 and 1 is laid out at index 1, and item 2 opens the
                    // next group. The last group's size is whatever remains.
                    if (itemCountToDraw > 1)
                    {
                        itemCountToDraw = this.xAxisLabelsOffset;
                        if (skipCount == pointsCount - 1)
                            itemCountToDraw = this.categoryCount - skipCount * this.xAxisLabelsOffset;
                        if (cnt < itemCountToDraw)
                        {
                            sumValues += dataValue;
                            cnt++;
                            if (i < bps.Items.Count - 1) continue;
                        }
                        else
                        {
                            i--;
                        }
                        dataValue = sumValues / cnt;
                        sumValues = 0;
                        cnt = 0;
                        skipCount++;
                    }
                    else
                    {
                        skipCount++;
                    }
                    double pLeft = PlottingArea.Left + i * rectWidth - dx;
                    double pRight = pLeft + (rectWidth - barWidth) / 2;
                    double pYAxis = 0;
                    // The baseline starts at the y axis end point. On a linear scale with a
                    // negative minimum, it moves up by the pixel length of |MinValue|, so stacks
                    // grow from the zero line. Example: minimum -20 spanning 50 pixels puts the
                    // baseline 50 pixels above the end point.
                    pYAxis = yAxis.EndPoint.Y;

                    if (yAxis.ScaleType == ChartScaleType.Linear && yAxis.MinValue < 0)
                    {
                        pYAxis -= yAxis.GetPixelValue(Math.Abs(yAxis.MinValue));
                    }


                    Rect rectToDraw = new Rect();
                    rectToDraw.X = pRight;
                    double height = 0;
                    if (dataValue >= 0)
                    {
                        // A positive segment spans the pixels of the running sum and of the
                        // running sum plus the value, and its top is the baseline minus both. A
                        // positive axis minimum is subtracted from both ends, so the stack starts
                        // at the axis bottom rather than below it.
                        double pY1 = yAxis.GetPixelValue(sumPlusArray[i]);
                        if (yAxis.MinValue > 0) pY1 -= yAxis.GetPixelValue(yAxis.MinValue);

                        double pY2 = yAxis.GetPixelValue(sumPlusArray[i] + dataValue);

                        if (yAxis.MinValue > 0) pY2 -= yAxis.GetPixelValue(yAxis.MinValue);

                        height = pY2 - pY1;
                        rectToDraw.Y = pYAxis - pY1 - height;
                        if (yAxis.ScaleType == ChartScaleType.Linear && yAxis.MinValue < 0)
                        {
                            rectToDraw.Y -= dy;

                        }
                        if (yAxis.ScaleType == ChartScaleType.Logarithmic)
                        {                            
                            // On a logarithmic scale with a minimum between 0 and 1, the first
                            // plot's segment is lengthened by pY1 so it reaches down to the axis.
                            if (yAxis.MinValue > 0 && yAxis.MinValue < 1 && ii == 0)
                            {
                                height += pY1;
                            }
                            
                            rectToDraw.Y += dy;
                        }
                    }
                    else
                    {
                        // Negative segments hang below the baseline: pY1 is the pixel depth of the
                        // negative sum so far, and the height is the extra depth added by this
                        // value.
                        double pY1 = Math.Abs(yAxis.GetPixelValue(sumMinusArray[i]));
                        if (yAxis.MinValue > 0) pY1 -= yAxis.GetPixelValue(Math.Abs(yAxis.MinValue));

                        double pY2 = Math.Abs(yAxis.GetPixelValue(Math.Abs(sumMinusArray[i]) + Math.Abs(dataValue)));
                        height = pY2 - pY1;
                        rectToDraw.Y = pYAxis + pY1;
                        if (yAxis.MinValue < 0)
                        {
                            rectToDraw.Y += dy;
                        }
                    }

                    rectToDraw.Width = barWidth;
                    rectToDraw.Height = Math.Abs(height);
                    bps.Items[i].ItemRect = rectToDraw;

                    // All items of a merged group get the same rectangle, so each of them draws
                    // and hit-tests as one bar.
                    if (itemCountToDraw > 1)
                    {
                        int k = itemCountToDraw - 1;
                        if (i <= bps.Items.Count - 1)
                        {
                            int start = Math.Max(i - k, 0);
                            for (int j = i - 1; j >= start; j--)
                            {
                                bps.Items[j].ItemRect = rectToDraw;
                            }
                        }
                    }
                    // The value (an average when merging) is added to the running sum at this
                    // index, so the next plot stacks on top of it.
                    if (dataValue >= 0)
                    {
                        sumPlusArray[i] += dataValue;
                    }
                    else
                    {
                        sumMinusArray[i] += dataValue;
                    }
                }              
            }
        }

        /// <summary>
        /// Lays out one column per plot, stacking that plot's own items on running positive and
        /// negative sums kept per plot.
        /// </summary>
        private void CalculateSeparated()
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0) return;
            double dx = 0.5 * PlottingArea.Width * (ZoomX - 1);
            double dy = 0;
            if (ZoomY > 1.0) dy = 0.5 * PlottingArea.Height * (ZoomY - 1.0);

            // In this mode the category count is the number of x axis labels, which InitAxesValues
            // makes equal to the number of plots.
            categoryCount = xAxis.AxisMajorValues.Count;
            List<double> sumPlus = new List<double>();
            List<double> sumMinus = new List<double>();
            BarPlotSettings firstBps = this.ChartPlotSettingsCollection[0] as BarPlotSettings;
            if (firstBps == null) return;

            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                sumMinus.Add(0);
                sumPlus.Add(0);
            }

            double rectWidth = this.ZoomX * PlottingArea.Width / Math.Max(xAxis.AxisMajorValues.Count, 1);
            
            int pointsCount = this.categoryCount;
            if (this.xAxisLabelsOffset > 1)
            {
                int chunk = 1;
                int chunkCount = 0;
                while (chunk < categoryCount)
                {
                    chunk += xAxisLabelsOffset;
                    chunkCount++;
                }
                pointsCount = Math.Max(chunkCount, 1);
                rectWidth = this.ZoomX * PlottingArea.Width / Math.Max(pointsCount, 1);
            }

            int itemCountToDraw = this.xAxisLabelsOffset;
            int skipItem = 0;
            double pRight = 0;
            double barWidth = 0;
            double pLeft = 0;
            double sumValues = 0;
            int cnt = 0;

            for (int ii = 0; ii < ChartPlotSettingsCollection.Count; ii++)
            {
                BarPlotSettings bps = ChartPlotSettingsCollection[ii] as BarPlotSettings;
                if (bps == null) continue;
                
                // With merging, several plots share one group slot: each plot gets a sub-slot of
                // width rectWidth / group size, with a 75% bar centred in it. Once the slot is
                // full, skipItem moves to the next group and ii-- retries the same plot there.
                // Example with offset 2: plot 0 sits at Left, plot 1 at Left + rectWidth / 2, and
                // plot 2 fills the slot, advances, and is placed at Left + rectWidth.
                if (itemCountToDraw > 1)
                {
                    itemCountToDraw = this.xAxisLabelsOffset;
                    if (skipItem == pointsCount - 1)
                        itemCountToDraw = this.xAxis.AxisMajorValues.Count - skipItem * this.xAxisLabelsOffset;

                    if (cnt < itemCountToDraw)
                    {
                        pLeft = PlottingArea.Left + cnt * (rectWidth / itemCountToDraw) - dx + skipItem * rectWidth;
                        barWidth = rectWidth / itemCountToDraw * 0.75;
                        pRight = pLeft + (rectWidth / itemCountToDraw - barWidth) / 2;
                        cnt++;
                    }
                    else
                    {
                        cnt = 0;
                        skipItem++;
                        ii--;
                        continue;
                    }
                }
                else
                {
                    pLeft = PlottingArea.Left + ii * rectWidth - dx;
                    barWidth = rectWidth * 0.75;
                    pRight = pLeft + (rectWidth  - barWidth) / 2; 
                }

                // Null, DBNull and NaN values are skipped and keep whatever rectangle they had;
                // the running sums advance only for values that were laid out.
                for (int i = 0; i < bps.Items.Count; i++)
                {
                    if (bps.Items[i].ItemValueY == null || bps.Items[i].ItemValueY.GetType() == typeof(System.DBNull)) continue;

                    double value = 0;
                    value = ChartValuesConverters.ObjectToDouble(bps.Items[i].ItemValueY);

                    if (double.IsNaN(value)) continue;
                    
                    double pYAxis = 0;
                    pYAxis = yAxis.EndPoint.Y;

                    if (yAxis.ScaleType == ChartScaleType.Linear && yAxis.MinValue < 0)
                    {
                        pYAxis -= yAxis.GetPixelValue(Math.Abs(yAxis.MinValue));
                    }

                    Rect rectToDraw = new Rect();
                    rectToDraw.X = pRight;
                    double height = 0;
                    if (value >= 0)
                    {
                        double pY1 = yAxis.GetPixelValue(sumPlus[ii]);
                        double pY2 = yAxis.GetPixelValue(sumPlus[ii]+value);

                        height = pY2 - pY1;
                        rectToDraw.Y = pYAxis - pY1 - height;
                        // On a logarithmic scale with a minimum between 0 and 1, the first item of
                        // each column is lengthened by pY1 plus the vertical zoom offset so it
                        // reaches the axis.
                        if (yAxis.ScaleType == ChartScaleType.Logarithmic && yAxis.MinValue > 0 && yAxis.MinValue < 1 && i == 0)
                        {
                            height += pY1+dy;

                        }
                    }
                    else
                    {
                        // A negative segment starts at the pixel of the running negative sum; its
                        // height is the pixel distance from there to the sum after adding the
                        // value.
                        double pY1 = yAxis.GetPixelValue(sumMinus[ii]);
                        double pY2 = yAxis.GetPixelValue(sumMinus[ii]+value);
                        height = -(pY2 - pY1);
                        rectToDraw.Y = pYAxis - pY1;
                    }
                    rectToDraw.Width = barWidth;
                    rectToDraw.Height = Math.Abs(height);
                    bps.Items[i].ItemRect = rectToDraw;

                    if (value >= 0)
                    {
                        sumPlus[ii] += value;
                    }
                    else
                    {
                        sumMinus[ii] += value;
                    }
                }
            }

        }

		/// <summary>
		/// Rebuilds the plot settings from the data series: it clears the existing collection in
		/// place, or creates one, and adds one BarPlotSettings per series. The x-value series is
		/// left out only when other series exist, so a single series is always plotted.
		/// </summary>
		private void InitPlotSettings()
		{
			if (this.ChartDataSeriesCollection == null) return;

			if (ChartPlotSettingsCollection != null)
				ChartPlotSettingsCollection.Clear();
			else ChartPlotSettingsCollection = new PlotSettingsCollection();

			for (int ii = 0; ii < ChartDataSeriesCollection.Count; ii++)
			{
                DataSeries ds = ChartDataSeriesCollection[ii];
                if (ChartDataSeriesCollection.Count > 1 && ds.Key.Equals(XAxisValueFrom)) continue;

                BarPlotSettings bps = new BarPlotSettings();
                PlotSettings ps = bps;
                ps.ChartType = ChartType.StackedBar;

				SingleColorDataSeries scds = ds as SingleColorDataSeries;

				if (scds != null)
				{   
					bps.SeriesColor = scds.Color;
				}

                List<BarItem> items = new List<BarItem>();

                for (int i = 0; i < ds.Values.Count; i++)
                {
                    Object obj = ds.Values[i];
                    double value = 0;
                    double percent = 0;
                    // Null and DBNull values get percent 0 and are stored unconverted in the item;
                    // values that fail conversion count as 0.
                    if (obj != null && obj.GetType() != typeof(System.DBNull))
                    {
                        try
                        {
                            value = ChartValuesConverters.ObjectToDouble(obj);
                        }
                        catch { }

                        // In Separate mode the percent is a share of the value's own series.
                        // Otherwise it is a share of the values at the same index across every
                        // data series in the collection, including the one named by
                        // XAxisValueFrom.
                        if (this.selectedGrouping == ChartDataGrouping.Separate)
                        {
                            percent = GetPercent(value, new Collection<object>(ds.Values));
                        }
                        else
                        {
                            Collection<object> collection = new Collection<Object>();
                            for (int ij = 0; ij < this.ChartDataSeriesCollection.Count; ij++)
                            {
                                if (i < this.ChartDataSeriesCollection[ij].Values.Count) collection.Add(this.ChartDataSeriesCollection[ij].Values[i]);
                            }
                            percent = GetPercent(value, collection);
                        }
                    }

                    // Every item starts with new Rect(), a zero-sized rectangle that the drawing
                    // code skips until a layout pass sets it. The series index ii is passed in
                    // both the second and the last argument.
                    BarItem item = new BarItem(new Rect(), ii, ds.Values[i], percent, ds.Key,ii);
                    items.Add(item);
                }
				bps.Items = items;

				ps.Key = ds.Key;
                ps.Name = ds.Name;
				ps.UnitFormat = ds.UnitFormat;
				ps.Visible = true;
                ps.Axis = AxisLinePosition.Left;

				this.ChartPlotSettingsCollection.Add(ps);
            }
		}

        /// <summary>
        /// Axes must process the plots before the labels are built, because the Separate path reads
        /// yAxis.ScaleInfo.PlotCount. Separate mode gets one label per plot: 1..N, or the first N
        /// values of the XAxisValueFrom series. Interleaved mode gets one label per value index:
        /// 1..max item count, or every value of that series. Example: three plots in Separate mode
        /// with no x series give labels [1, 2, 3].
        /// </summary>
        public void InitAxesValues()
        {
            if (this.ChartPlotSettingsCollection == null) return;
            yAxis.ProcessChartableData(ChartPlotSettingsCollection, true);
            xAxis.ProcessChartableData(ChartPlotSettingsCollection, true);

            List<Object> categoryValues = new List<Object>();
            if (ChartDataSeriesCollection != null && this.selectedGrouping == ChartDataGrouping.Separate)
            {
                if (XAxisValueFrom == String.Empty || !ChartDataSeriesCollection.Contains(xAxisValueFrom))
                {
                    for (int i = 0; i < this.yAxis.ScaleInfo.PlotCount; i++) categoryValues.Add(i + 1);
                }
                else
                {
                    DataSeries ds = this.ChartDataSeriesCollection[XAxisValueFrom];
                    if (ds != null)
                    {
                        for (int i = 0; i < yAxis.ScaleInfo.PlotCount; i++)
                        {
                            if (i >= ds.Values.Count) continue;
                            categoryValues.Add(ds.Values[i]);
                        }
                    }
                }
            }
            else
            {
                int maxValues = GetMaximumNumberOfValuesInPlots(ChartPlotSettingsCollection);
                if (XAxisValueFrom == String.Empty || this.ChartPlotSettingsCollection.Count == 0)
                {
                    for (int i = 1; i <= maxValues; i++) categoryValues.Add(i);
                }
                else
                {
                    DataSeries ds = this.ChartDataSeriesCollection[XAxisValueFrom];
                    if (ds != null)
                    {
                        for (int i = 0; i < ds.Values.Count; i++)
                        {
                            categoryValues.Add(ds.Values[i]);
                        }
                    }
                }   
            }
            xAxis.SetValues(categoryValues);
        }

		/// <summary>
		/// The y axis strip is capped at a third of the chart width and the x axis strip at a third
		/// of its height; the plotting area is what is left to the right and above. Example: a
		/// 600x300 chart whose y axis asks for 250 and x axis for 40 gets a y strip of 200 and a
		/// plotting area of 400x260.
		/// </summary>
		private void RecalculatesAreaRectangles()
		{
			this.PlottingArea = this.ChartArea;

			double yAxisMinSize = yAxis.CalculateMinimumNeededSize();
            yAxisMinSize = Math.Min(yAxisMinSize, ChartArea.Width/3);

            double xAxisMinSize = xAxis.CalculateMinimumNeededSize();
            xAxisMinSize = Math.Min(xAxisMinSize, ChartArea.Height / 3);

			this.PlottingArea = new Rect(new Point(ChartArea.Left + yAxisMinSize, ChartArea.Top),
				                         new Size(ChartArea.Width - yAxisMinSize, ChartArea.Height - xAxisMinSize));

			yAxisArea = new Rect(PlottingArea.Left - yAxisMinSize, ChartArea.Top, yAxisMinSize, ChartArea.Height);
			yAxis.SetRect(yAxisArea);
			yAxis.SetGridLength(PlottingArea.Width);
			yAxis.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.BottomLeft);

            xAxisArea = new Rect(PlottingArea.Left, PlottingArea.Bottom, PlottingArea.Width, xAxisMinSize);

			// The x axis gets its rectangle and grid length only while it is drawn; xAxisArea is
			// updated anyway for hit testing and handles.
			if (xAxis.DrawAxis)
			{
				xAxis.SetRect(xAxisArea);
				xAxis.SetGridLength(PlottingArea.Height);
			}

		}

        /// <summary>
        /// Sets xAxisLabelsOffset from how many labels fit. The size of the letter "A" in the label
        /// font serves as the sample label size, and labels count as vertical at ±90 degrees. When
        /// fewer labels fit than there are categories, the offset is count / fit rounded: 50
        /// categories with 12 fitting give 4.17, so 4. Otherwise, and whenever the x axis is not
        /// drawn, it is 0. The value is copied to the axis as well.
        /// </summary>
        private void UpdateAxesTicks()
        {
            xAxis.UpdateTicks();
            yAxis.UpdateTicks();
            int counter = 0;

            bool isVertical = false;
            if (xAxis.LabelsOrientation == 90 || xAxis.LabelsOrientation == -90) isVertical = true;
            
            FormattedText text = new FormattedText("A", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, xAxis.AxisLabelsTypefaceFont.Typeface, xAxis.AxisLabelsTypefaceFont.FontSize, xAxis.AxisLabelsTypefaceFont.Color);
            System.Drawing.SizeF textSize = new System.Drawing.SizeF((float)text.Width, (float)text.Height);
            int totalCategoriesCount = xAxis.AxisMajorValues.Count;
            int itemCountToDraw = 0;
            if (xAxis.DrawAxis)
            {
                int dataToDisplay = Int32.MaxValue;

                if (this.XAxisValueFrom == String.Empty || this.ChartPlotSettingsCollection.Count == 0)
                {
                    dataToDisplay = SmartAxisLabels.GoodGuessForMaxNumberOfLabelsInCategoryCharts(1, totalCategoriesCount, this.ZoomX * xAxis.BoundingRect.Width / Math.Max(xAxis.AxisCategoriesCount, 0), textSize, isVertical);
                }
                else
                {
                    dataToDisplay = SmartAxisLabels.GoodGuessForMaxNumberOfLabelsInCategoryCharts(xAxis.AxisMajorValues, this.ZoomX * xAxis.BoundingRect.Width / Math.Max(xAxis.AxisCategoriesCount, 0), textSize, isVertical);
                }

                if (dataToDisplay < xAxis.AxisMajorValues.Count)
                {
                    double division = (double)xAxis.AxisMajorValues.Count / Math.Max(dataToDisplay, 1);
                    itemCountToDraw = (int)(division + 0.5);
                }
            }
            counter = itemCountToDraw;
            xAxisLabelsOffset = counter;
            this.xAxis.AxisValuesOffset = this.xAxisLabelsOffset;

        }
		#endregion Private Methods

        #region SaveLoad
		/// <summary>
		/// Writes the base data, then the scalar settings, then the Axes, Plots and Data elements
		/// in that order. Data holds the current Chartable's series and is added empty when there
		/// is no Chartable.
		/// </summary>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

            st.SetElementValue("SelectedGrouping", this.selectedGrouping);
            st.SetElementValue("CategoryCount", this.categoryCount);
            st.SetElementValue("XAxisValueFrom", xAxisValueFrom);
            st.SetElementValue("ShowXCaption", showXCaption);
            st.SetElementValue("LineStyle", lineStyle);
            st.SetElementValue("StrokeThickness", strokeThickness);
            st.SetElementValue("BarWidth", barWidth);
            st.SetElementValue("SelectedSeriesTextDirection", selectedSeriesTextDirection);

            IXStorage axes = st.AddElement("Axes");

            IXStorage xAxisElement = axes.AddElement("XAxis");
            IXStorage yAxisElement = axes.AddElement("YAxis");

            XAxis.SaveToXml(xAxisElement);
            YAxis.SaveToXml(yAxisElement);
            
            IXStorage plotsStore = st.AddElement("Plots");
            foreach (PlotSettings ps in ChartPlotSettingsCollection)
            {
                ps.SaveToXml(plotsStore);
            }

            IXStorage dataStore = st.AddElement("Data");
            if (this.Chartable != null)
            {
                this.Chartable.GetDataSeriesCollection().SaveToXml(dataStore);
            }
		}

		/// <summary>
		/// Missing elements fall back to the defaults given here (Separate, On, Dash,
		/// InsideHorizontal, zeros). ChartPlotSettingsCollection must already exist, because it is
		/// cleared without a check; stored plots are recreated as BarPlotSettings.
		/// </summary>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

            this.selectedGrouping = PropertyConverter.GetEnumFromString<ChartDataGrouping>(st.GetElementValue("SelectedGrouping", "Separate"), ChartDataGrouping.Separate);
            this.categoryCount = st.GetElementValue("CategoryCount", 0);
            this.xAxisValueFrom = st.GetElementValue("XAxisValueFrom", String.Empty);
            this.showXCaption = PropertyConverter.GetEnumFromString<AxisDrawingMode>(st.GetElementValue("ShowXCaption", "On"), AxisDrawingMode.On);
            this.lineStyle = PropertyConverter.GetEnumFromString<LineDrawStyle>(st.GetElementValue("LineStyle", "Dash"), LineDrawStyle.Dash);
            this.strokeThickness = st.GetElementValue("StrokeThickness", 0.0); 
            this.barWidth = st.GetElementValue("BarWidth", 0.0); 
            this.selectedSeriesTextDirection = PropertyConverter.GetEnumFromString<SeriesValuesTextPosition>(st.GetElementValue("SelectedSeriesTextDirection", "InsideHorizontal"), SeriesValuesTextPosition.InsideHorizontal);

            this.ChartPlotSettingsCollection.Clear();
            IXStorage plots = st.GetElement("Plots");
            if (plots != null)
            {
                foreach (IXStorage plotsSettings in plots.GetElements("PlotSettings"))
                {
                    BarPlotSettings newPlotSettings = new BarPlotSettings();
                    newPlotSettings.LoadFromXml(plotsSettings);
                    this.ChartPlotSettingsCollection.Add(newPlotSettings);
                }
            }

            // Stored data is used only when the chart has neither a Chartable nor data series. The
            // series are then wrapped in a new ChartableObject, which becomes both Chartable and
            // DataSource.
            if (this.Chartable == null && this.ChartDataSeriesCollection == null)
            {
                this.ChartDataSeriesCollection = new DataSeriesCollection();
                IXStorage data = st.GetElement("Data");
                if (data != null)
                {
                    this.ChartDataSeriesCollection.LoadFromXml(data);

                    ChartableObject c = new ChartableObject();
                    for (int i = 0; i < this.ChartDataSeriesCollection.Count; i++) c.AddDataSeries(this.ChartDataSeriesCollection[i]);
                    this.Chartable = c;
                    this.DataSource = this.Chartable;
                }
            }

            // Axes are loaded after the plots and data, and their scale info is recalculated so
            // they reflect the loaded settings.
            IXStorage axes = st.GetElement("Axes");
            if (axes != null)
            {
                IXStorage xAxisElement = axes.GetElement("XAxis");
                if (xAxisElement != null) this.XAxis.LoadFromXml(xAxisElement);
                IXStorage yAxisElement = axes.GetElement("YAxis");
                if (yAxisElement != null) this.YAxis.LoadFromXml(yAxisElement);

                this.XAxis.RecalcScaleInfo();
                this.YAxis.RecalcScaleInfo();
            }

        }        

		#endregion SaveLoad

        #region Reports

        /// <summary>
        /// Report colours: both axes' lines, grids, labels and captions turn black, and the
        /// standard deviation and standard error lines of every bar plot turn gray.
        /// </summary>
        public override void SetReportColors()
        {
            base.SetReportColors();
            
            xAxis.AxisMajorGridColor = Brushes.Black;
            xAxis.LineColor = Brushes.Black;
            xAxis.AxisLabelsTypefaceFont.Color = Brushes.Black;
            xAxis.AxisCaptionTypefaceFont.Color = Brushes.Black;

            yAxis.AxisMajorGridColor = Brushes.Black;
            yAxis.LineColor = Brushes.Black;
            yAxis.AxisLabelsTypefaceFont.Color = Brushes.Black;
            yAxis.AxisCaptionTypefaceFont.Color = Brushes.Black;

            foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
            {
                BarPlotSettings bps = ps as BarPlotSettings;
                if (bps == null) continue;
                bps.StDevLineColor = Brushes.Gray;
                bps.StErrLineColor = Brushes.Gray;
            }
        }

        #endregion Reports
    }
}
