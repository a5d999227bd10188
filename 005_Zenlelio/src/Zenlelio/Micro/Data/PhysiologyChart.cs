using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Runtime.InteropServices;

using System.Windows.Input;

using System.Linq;

using Zenlelio.Micro.Graphics;

namespace Zenlelio.Micro.Data
{
    using IntervalScale = Zenlelio.Micro.Data.ChartScaleType;
    /// <summary>
    /// PhysiologyChart  
    /// Line chart that shows physiology measurement series over time, with a time axis
    /// at the bottom and value axes on the left and right side.
    /// </summary>
    public partial class PhysiologyChart : Chart
    {
        #region Members
        /// <summary>
        /// Set this to true to enable optimization in the HitTest function. You might want to set this to false if you run
        /// into some problems. 
        /// </summary>
        private const bool DoOptimization = true;

        protected bool isMoving;

        //On Right Mouse Button Zoom Rection
        private bool isZoomed;

        private ChartPhysiologyMarker marker;
        private ChartPhysiologyTimeline timelinePhysiology;
        private string selKey;
        private bool isTimelineMoving;
        private ToolTip dataToolTip;

        protected XYAbscissaAxis xAxis = new XYAbscissaAxis(ChartType.PhysiologyLine);
        protected OrdinateAxis yAxisLeft = new OrdinateAxis(ChartType.PhysiologyLine);
        protected OrdinateAxis yAxisRight = new OrdinateAxis(ChartType.PhysiologyLine);

        protected GeometryCollection drawingGeometries = new GeometryCollection();
        
        protected bool showMeasureValue = true;

        private Rect xAxisArea = Rect.Empty;
        private Rect yAxisLeftArea = Rect.Empty;
        private Rect yAxisRightArea = Rect.Empty;

        private string xAxisValueFrom = string.Empty;

        private ObservableCollection<ChartPhysiologyMarker> markersCollection = new ObservableCollection<ChartPhysiologyMarker>();
        private List<ChartMarkerData> markersActualValues = new List<ChartMarkerData>();

        private Brush handleBrush = Brushes.Blue;
        private Pen handlePen = new Pen(Brushes.DarkGray, 1);

        private PlotSettingsCollection selectedPlots = new PlotSettingsCollection();
        private bool isTimelineVisible = true;
        private bool isTimelineValueVisible = true;

        private double markerHeight = 20;
        private bool isMarkerVisible = true;

        private WriteableBitmap writeableBitmap;
        private System.Drawing.Bitmap drawingBitmap;
        private System.Drawing.Graphics drawingGraphics;
        private double plottingAreaLeft;
        private double plottingAreaTop;
        private bool timeLineAffectsRender = true;
        private bool enforceChartImageRender;
        #endregion

        #region CTOR

        public PhysiologyChart(Rect rc) : base(rc)
        {
            InternalCanCustom = false;
            IsCustom = false;
            ChType = ChartType.PhysiologyLine;

            xAxis.Orientation = AxisOrientation.Horizontal;
            xAxis.LinePosition = AxisLinePosition.Bottom;
            xAxis.AxisAutoFixUnitFormat = true;

            yAxisLeft.Orientation = AxisOrientation.Vertical;
            yAxisLeft.LinePosition = AxisLinePosition.Left;
            yAxisLeft.AxisAutoFixUnitFormat = false;

            yAxisRight.Orientation = AxisOrientation.Vertical;
            yAxisRight.LinePosition = AxisLinePosition.Right;
            yAxisRight.AxisAutoFixUnitFormat = false;
            
            SelectionChanged += new ChartSelectionChangedEventHandler(PhysiologyChart_SelectionChanged);

            UpdateChartImage();

        }
        #endregion

        #region Properties
		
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
        /// X Axis is for Time.
        /// </summary>
        public XYAbscissaAxis XAxis
        {
            get
            {
                return xAxis;
            }
            set
            {
                xAxis = value;
                OnPropertyChanged("XAxis");
            }
        }

        public OrdinateAxis YAxisLeft
        {
            get
            {
                return yAxisLeft;
            }
            set
            {
                yAxisLeft = value;
                OnPropertyChanged("YAxisLeft");
            }
        }

        public OrdinateAxis YAxisRight
        {
            get
            {
                return yAxisRight;
            }
            set
            {
                yAxisRight = value;
                OnPropertyChanged("YAxisRight");
            }
        }

        public string XAxisValueFrom
        {
            get
            {
                return xAxisValueFrom;
            }
            set
            {
                if (xAxisValueFrom != value)
                {
                    xAxisValueFrom = value;
                }
            }
        }
        
        public ChartPhysiologyMarker MarkerPhysiology
        {
            get
            {
                return marker;
            }
            set
            {
                if (marker != value)
                {
                    marker = value;
                }
            }
        }

        public List<ChartMarkerData> MarkersActualValues
        {
            get
            {
                return markersActualValues;
            }
            set
            {
                markersActualValues = value;
                CalculateMarkersPixelvalues();
                OnPropertyChanged("NeedsRefresh");

            }
        }

        public double MarkerHeight
        {
            get
            {
                return markerHeight;
            }

            set
            {
                if (markerHeight != value)
                {
                    markerHeight = value;
                    OnPropertyChanged("NeedsRefresh");
                }
            }

        }

        public ObservableCollection<ChartPhysiologyMarker> MarkersCollection
        {
            get
            {
                return markersCollection;
            }

            set
            {
                if (markersCollection != value)
                {
                    markersCollection = value;
                }

                if (markersCollection != null)
                {
                    markersCollection.CollectionChanged -= new NotifyCollectionChangedEventHandler(MarkersCollection_CollectionChanged);
                    foreach (var item in markersCollection)
                    {
                        item.PropertyChanged -= MarkerItem_PropertyChanged;
                        item.PropertyChanged += MarkerItem_PropertyChanged;
                    }
                    markersCollection.CollectionChanged += new NotifyCollectionChangedEventHandler(MarkersCollection_CollectionChanged);
                }

            }
        }


        public ChartPhysiologyTimeline TimelinePhysiology
        {
            get
            {
                return timelinePhysiology;
            }
            set
            {
                if (timelinePhysiology != value)
                {
                    if (timelinePhysiology != null)
                    {
                        timelinePhysiology.PropertyChanged -= OnTimelinePhysiologyPropertyChanged;
                    }

                    timelinePhysiology = value;

                    if (timelinePhysiology != null)
                    {
                        timelinePhysiology.PropertyChanged += OnTimelinePhysiologyPropertyChanged;
                    }
                }

            }
        }

        public bool IsTimelineMoving
        {
            get
            {
                return isTimelineMoving;
            }
            set
            {
                isTimelineMoving = value;

                if (timelinePhysiology.FeedbackTimeLineItem != null)
                {
                    timelinePhysiology.FeedbackTimeLineItem.IsMoving = value;
                }
            }
        }

        public bool IsTimelineVisible
        {
            get { return isTimelineVisible; }
            set
            {
                isTimelineVisible = value;
                OnPropertyChanged("NeedsRefresh");
            }
        }

        public bool IsTimelineValueVisible
        {
            get { return isTimelineValueVisible; }
            set
            {
                isTimelineValueVisible = value;
                OnPropertyChanged("NeedsRefresh");
            }
        }

        public bool IsMarkerVisible
        {
            get
            {
                return isMarkerVisible;
            }

            set
            {

                if (isMarkerVisible != value)
                {
                    isMarkerVisible = value;
                    OnPropertyChanged("NeedsRefresh");
                }
            }
        }

        public bool IsInZoomMode
        {
            get { return isZoomed; }
        }

        public ToolTip DataToolTip
        {
            get
            {
                if (dataToolTip == null)
                {
                    dataToolTip = new ToolTip();
                    dataToolTip.StaysOpen = true;
                    dataToolTip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    dataToolTip.HorizontalOffset = 10;
                    dataToolTip.VerticalOffset = 10;
                    dataToolTip.Padding = new Thickness(5);
                    dataToolTip.IsOpen = false;
                }

                return dataToolTip;
            }
        }

        public bool IsWriteableBitmapUsedForChartRendering { get; set; }

        public bool TimeLineAffectsRender
        {
            get
            {
                return timeLineAffectsRender;
            }
            set
            {
                timeLineAffectsRender = value;
            }
        }
        #endregion

        #region Public Methods

        #region Experiment

        public void ProcessPhysiologyLeftButtonDown(Point pt)
        {
            if (TimelinePhysiology != null)
            {
                bool isHit = timelinePhysiology.HitTest(pt);

                if (isHit)
                {
                    IsTimelineMoving = true;
                }
                else if (XAxis.BoundingRect.Contains(pt))
                {
                    TimelinePhysiology.Value = Math.Max(0, Math.Min(TimelinePhysiology.MaxValue, XAxis.GetValueFromPixelCoordinate(pt.X - XAxis.StartPoint.X - PanTransform.X)));
                }
            }
        }

        public void ProcessPhysiologyLeftButtonUp(Point pt, bool isInZoomMode)
        {
            ProcessToolTipAt(pt);

            if (isInZoomMode)
            {
                Rect rc = this.Rect;
                if (rc.Contains(pt))
                {
                    if (ZoomRect.IsEmpty)
                    {
                        return;
                    }
                    // here we zoom in
                    ProcessPhysiologyZoomRectangle(ZoomRect);
                    isZoomed = true;
                }

                ZoomRect = Rect.Empty;
            }
            else if (isTimelineMoving)
            {
                IsTimelineMoving = false;
            }

            isMoving = false;
        }

        public void ProcessPhysiologyRightButtonUp(Point pt)
        {
            if (isZoomed)
            {
                ZoomRect = Rect.Empty;
                EndPhysiologyZoomRectangle(pt);
                if (PlottingArea.Contains(pt))
                    isZoomed = false;
            }

            isMoving = false;
        }

        public void ProcessPhysiologyMouseMoveWhileZoomRectangle(Point pointBegin, Point pointEnd)
        {
            double x1 = pointBegin.X;
            double y1 = pointBegin.Y;
            double x2 = pointEnd.X;
            double y2 = pointEnd.Y;
            if (x1 > x2)
            {
                double tt = x1;
                x1 = x2;
                x2 = tt;
            }

            if (y1 > y2)
            {
                double tt = y1;
                y1 = y2;
                y2 = tt;
            }

            if (x1 < PlottingArea.Left)
            {
                x1 = PlottingArea.Left;
            }

            if (y1 < PlottingArea.Top)
            {
                y1 = PlottingArea.Top;
            }

            if (x2 > PlottingArea.Right)
            {
                x2 = PlottingArea.Right;
            }

            if (y2 > PlottingArea.Bottom)
            {
                y2 = PlottingArea.Bottom;
            }
            ZoomRect = new Rect(x1, y1, Math.Max(x2 - x1, 0), Math.Max(y2 - y1, 0));
        }

        public void ProcessPsyiologyMouseMove(Point pt)
        {
            ProcessToolTipAt(pt);
        }

        // Called on mouse down
        public void BeginPhysiologyZoomRectangle(Point pt)
        {
            if (PlottingArea.Contains(pt))
            {
            }
        }

        // Called on mouse up
        public void ProcessPhysiologyZoomRectangle(Rect zoomRect)
        {
            if (ChartPlotSettingsCollection.Count == 0 || zoomRect.IsEmpty)
            {
                return;
            }

            Rect seriesRect = zoomRect;
            seriesRect.Inflate(1, 1);

            double scaleX = PlottingArea.Width / seriesRect.Width;
            double scaleY = PlottingArea.Height / seriesRect.Height;

            Point centerOfPlottingRect = new Point(
                PlottingArea.Left + PlottingArea.Width / 2,
                PlottingArea.Top + PlottingArea.Height / 2);

            Point centerOfZoomRect = new Point(
                seriesRect.Left - PanTransform.X + seriesRect.Width / 2,
                seriesRect.Top - PanTransform.Y + seriesRect.Height / 2);

            double deltaX = centerOfPlottingRect.X - centerOfZoomRect.X;
            double deltaY = centerOfPlottingRect.Y - centerOfZoomRect.Y;

            deltaX = deltaX / ZoomX;
            deltaY = deltaY / ZoomY;

            // Make proper zoom
            SetZoom(ZoomX * scaleX, ZoomY * scaleY);
            ProcessZoomChangedCore();

            deltaX = deltaX * ZoomX;
            deltaY = deltaY * ZoomY;

            // Center after zooming
            PanTransform.X = 0;
            PanTransform.Y = 0;
            ProcessPanning(deltaX, deltaY);

            IsDirty = true;

        }

        // Called when zoom ends and zooms out
        public void EndPhysiologyZoomRectangle(Point pt)
        {
            if (!PlottingArea.Contains(pt))
            {
                return;
            }

            // Zoom out back to normal view.
            SetZoom(1d, 1d);
            IsDirty = true;
        }

        public void ProcessTimelineMove(double offsetXInPix)
        {
            if (timelinePhysiology != null)
            {
                isMoving = true;

                timelinePhysiology.Offset(offsetXInPix);

                OnPropertyChanged("NeedsRefresh");
            }
        }

        public void ProcessTimelineMove(Point clickPoint, Point refPoint)
        {
            if (timelinePhysiology != null)
            {
                isMoving = true;

                double offset = clickPoint.X - refPoint.X;
                if (Math.Abs(offset) < Double.Epsilon)
                {
                    return;
                }

                double x;

                // Move plot to right.
                if (offset > 0)
                {
                    x = XAxis.GetPixelValue(TimelinePhysiology.Value + TimelinePhysiology.Range / 2 - XAxis.MinValue) + offset + PanTransform.X;

                    if (x > XAxis.BoundingRect.Right)
                    {
                        ProcessPanning(-offset, 0);
                        enforceChartImageRender = true;
                    }
                }
                else
                {
                    // Move plot to left.

                    x = XAxis.GetPixelValue(TimelinePhysiology.Value - TimelinePhysiology.Range / 2 - XAxis.MinValue) + offset + PanTransform.X;

                    if (x < XAxis.BoundingRect.Left)
                    {
                        ProcessPanning(-offset, 0);
                        enforceChartImageRender = true;
                    }
                }

                timelinePhysiology.Offset(clickPoint, refPoint, PanTransform.X);
            }
        }

        // Called on left mouse button down.
        public void CreateTimeline(Point position)
        {
            double timeValue = xAxis.GetValueFromPixelCoordinate(position.X - PlottingAreaBoundingRect.Left - PanTransform.X);

            TimelinePhysiology = new ChartPhysiologyTimeline(xAxis, timeValue);

            OnPropertyChanged("NeedsRefresh");
        }

        public void SyncSelectedRoisWithCharts(List<string> selectedRois)
        {
            if (this.PlotSettingsCollection != null && this.PlotSettingsCollection.Count > 0 && selectedRois.Count > 0)
            {
                SelectedSensitiveArea = ChartSensitiveArea.None;

                bool changed = false;
                // Check if need to unselect selected ones.
                for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
                {
                    PlotSettings item = ChartPlotSettingsCollection[i];
                    if (item.Selected)
                    {
                        changed = true;
                        break;
                    }
                }

                if (changed)
                {
                    DeselectAllPlots();
                }

                // Check if need to select.
                bool selectedFlag = false;
                foreach (var roiKey in selectedRois)
                {
                    if (ChartPlotSettingsCollection.Contains(roiKey))
                    {
                        for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
                        {
                            PlotSettings item = ChartPlotSettingsCollection[i];
                            if (item.Key.Equals(roiKey))
                            {
                                item.Selected = true;
                                selectedFlag = true;
                            }
                        }
                    }
                }

                if (selectedFlag)
                {
                    SelectedSensitiveArea = ChartSensitiveArea.SeriesArea;
                    OnPropertyChanged("NeedsRefresh");
                }
            }
        }

        public void OnUnloaded()
        {
            HideToolTip();
        }

        public Rect GetZoomRect()
        {
            return ZoomRect;
        }

        public void DrawMarkers(DrawingContext dc)
        {
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.DrawMarkers, "DrawMarkers"))
            {
                if (markersCollection != null && markersCollection.Count > 0)
                {
                    for (int i = 0; i < markersCollection.Count; i++)
                    {
                        markersCollection[i].DrawMarker(dc);
                    }
                }
            }
        }

        public void DrawTimeline(DrawingContext dc)
        {
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.DrawTimeLine, "DrawTimeLine"))
            {
                if (timelinePhysiology != null && isTimelineVisible)
                {
                    timelinePhysiology.DrawTimeline(dc, PanTransform.X, PlottingArea.Height, isTimelineValueVisible);
                }
            }
        }

        public void DrawTimeLinePlayHead(DrawingContext dc)
        {
            if (timelinePhysiology != null && isTimelineVisible)
            {
                timelinePhysiology.DrawTimelinePlayHead(dc, PanTransform.X);
            }
        }
        #endregion

        #endregion

        #region Protected and Private Methods

        protected override void ProcessPanCore(TranslateTransform panTransform)
        {
            yAxisLeft.ProcessPanChanged(panTransform.Y);
            yAxisRight.ProcessPanChanged(panTransform.Y);
            xAxis.ProcessPanChanged(panTransform.X);
        }

        protected override void ProcessZoomChangedCore()
        {
            yAxisLeft.ProcessZoomChanged(ZoomX, ZoomY);
            yAxisRight.ProcessZoomChanged(ZoomX, ZoomY);
            xAxis.ProcessZoomChanged(ZoomX, ZoomY);
        }


        protected override void RenderCore(DrawingContext dc)
        {
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_RenderCore, "RenderCore"))
            {
                // Draw Frame and backgroud area
                DrawFrame(dc);

                if (IsWriteableBitmapUsedForChartRendering)
                {
                    RenderChartImage();
                }

                // Draw X and two Y Axes
                DrawAxes(dc);

                // Draw lines.
                dc.PushClip(new RectangleGeometry(PlottingArea));
                {
                    if (!IsWriteableBitmapUsedForChartRendering)
                    {
                        DrawLines(dc);

                        if (TimelinePhysiology != null)
                        {
                            TimelinePhysiology.IsChanged = false;
                        }
                    }
                }
                dc.Pop();

                OnPropertyChanged("RefreshTimeLineSelection");

                // Draw selection handles          
                Rect extendedArea = new Rect(PlottingArea.Left, PlottingArea.Top, PlottingArea.Width, PlottingArea.Height);
                double inflateWidth = 0;
                double inflateHeight = 0;
                if (ZoomX < 1)
                {
                    inflateWidth = 0.5 * PlottingArea.Width * (ZoomX - 1);
                }
                extendedArea.Inflate(inflateWidth, inflateHeight);

                switch (SelSensitiveArea)
                {
                    case ChartSensitiveArea.XAxisBottomArea:
                        dc.DrawGeometry(handleBrush, handlePen, CreateHandleGeometry(xAxisArea, 3, true));
                        break;

                    case ChartSensitiveArea.YAxisLeftArea:
                        dc.DrawGeometry(handleBrush, handlePen, CreateHandleGeometry(yAxisLeftArea, 3, true));
                        break;

                    case ChartSensitiveArea.YAxisRightArea:
                        dc.DrawGeometry(handleBrush, handlePen, CreateHandleGeometry(yAxisRightArea, 3, true));
                        break;

                    case ChartSensitiveArea.SeriesArea:
                        // we don't want handles
                        break;
                }
            }
        }

        protected override void ProcessChartableDataCore()
        {
            if (Chartable == null)
            {
                return;
            }

            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_ProcessChartableDataCore, "ProcessChartableDataCore"))
            {
                ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();
                foreach (PlotSettings plotSettings in ChartPlotSettingsCollection)
                {
                    if (plotSettings.PlotType == CategoryPlotType.Line
                        || plotSettings.PlotType == CategoryPlotType.Scatter)
                    {
                        LinePlotSettings lineSettings = (LinePlotSettings)plotSettings;
                        lineSettings.XAxis = xAxis;
                    }
                }

                InitPlotSettings();

                InitAxesValues();
                UpdateAxesTicks();
            }
        }

        protected override double UpdateChartLegendCore()
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
            {
                if (ChartPlotSettingsCollection != null && ChartPlotSettingsCollection.Count == 0)
                {
                    return LegendContainer.Init(new List<string>(), new List<Brush>());
                }
                return 0;
            }

            List<string> legendsText = new List<string>();
            List<string> legendsKeyText = new List<string>();
            List<Brush> legendsBrush = new List<Brush>();

            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                PlotSettings plotSettings = ChartPlotSettingsCollection[i];
                if (plotSettings != null && plotSettings.Name != null && plotSettings.Visible)
                {
                    legendsText.Add(plotSettings.Name);
                    legendsKeyText.Add(plotSettings.Key);
                    legendsBrush.Add(plotSettings.SeriesColor);
                }
            }

            return LegendContainer.Init(legendsText, legendsBrush);
        }

        protected override void UpdateChildRectanglesCore()
        {
            if (ChartArea.IsEmpty)
            {
                return;
            }

            RecalculatesAreaRectangles();
            UpdateAxesTicks();

            // yaxis use xaxis start end, and bounding rect use yaxis width. so have these to steps.
            RecalculatesAreaRectangles();
            UpdateAxesTicks();

            CalculatePointsAndRectangles();

        }
        protected override ChartSensitiveArea ProcessHitTestCore(Point pt, Key pressedKey)
        {
            ChartSensitiveArea retVal = ChartSensitiveArea.None;
            if (OpMode != ChartOperationModes.Select)
            {
                return retVal;
            }

            RectangleGeometry rectangleGeometryXAxisArea = new RectangleGeometry(xAxisArea);
            RectangleGeometry rectangleGeometryYAxisLeftArea = new RectangleGeometry(yAxisLeftArea);
            RectangleGeometry rectangleGeometryYAxisRightArea = new RectangleGeometry(yAxisRightArea);
            RectangleGeometry rectangleGeometrySeriesArea = new RectangleGeometry(PlottingArea);
            Rect rectPointer = new Rect(new Point(pt.X - 0.5, pt.Y - 0.5), new Size(1, 1)); // at the mouse pointer.                        
            RectangleGeometry rectanglePointer = new RectangleGeometry(rectPointer);

            if (rectangleGeometryXAxisArea.FillContainsWithDetail(rectanglePointer) != IntersectionDetail.Empty)
            {
                retVal = ChartSensitiveArea.XAxisBottomArea;
                OnSelectionChanged(retVal, XAxis, pressedKey);
            }
            else if (rectangleGeometryYAxisLeftArea.FillContainsWithDetail(rectanglePointer) != IntersectionDetail.Empty)
            {
                retVal = ChartSensitiveArea.YAxisLeftArea;
                OnSelectionChanged(retVal, YAxisLeft, pressedKey);
            }
            else if (rectangleGeometryYAxisRightArea.FillContainsWithDetail(rectanglePointer) != IntersectionDetail.Empty)
            {
                retVal = ChartSensitiveArea.YAxisRightArea;
                OnSelectionChanged(retVal, YAxisRight, pressedKey);
            }
            else if (rectangleGeometrySeriesArea.FillContainsWithDetail(rectanglePointer) != IntersectionDetail.Empty)
            {
                PlotSettings plotSetting = GetPlotSettingsHitAt(pt);
                if (plotSetting != null)
                {
                    plotSetting.Selected = true;
                    retVal = ChartSensitiveArea.SeriesArea;
                    OnSelectionChanged(retVal, plotSetting, pressedKey);
                }
                else
                {
                    retVal = ChartSensitiveArea.None;
                    OnSelectionChanged(retVal, null, pressedKey);
                }
            }
            else
            {
                retVal = ChartSensitiveArea.None;
                OnSelectionChanged(retVal, null, pressedKey);
            }

            return retVal;
        }

        protected override void Chartable_DataChanged(object sender, ChartableEventArgs e)
        {
            base.Chartable_DataChanged(sender, e);
        }
        #endregion

        #region Private Methods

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

            if (ChartDataSeriesCollection.Count < 2)
            {
                return;
            }

            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_InitPlotSettings, "InitPlotSettings"))
            {
                DataSeries dsX = ChartDataSeriesCollection[0];
                double defaultValue = double.NaN;
                object listLast = Zenlelio.Micro.Utilities.ObjectToConverters.ObjectToDouble(defaultValue, double.NaN, true);
                for (int i = 1; i < ChartDataSeriesCollection.Count; i++)
                {
                    DataSeries ds = ChartDataSeriesCollection[i];

                    PlotSettings plotSettings = new LinePlotSettings();
                    LinePlotSettings linePlotSettings = (LinePlotSettings)plotSettings;

                    linePlotSettings.ChartType = ChartType.PhysiologyLine;
                    if (ds is SingleColorDataSeries)
                    {
                        linePlotSettings.SeriesColor = (ds as SingleColorDataSeries).Color;
                    }

                    ObservableCollection<LineItem> lineItems = new ObservableCollection<LineItem>();

                    for (int index = 0; index < ds.Values.Count; index++)
                    {
                        object valueX = listLast;
                        if (index < dsX.Values.Count)
                        {
                            valueX = dsX.Values[index];
                        }

                        LineItem lineItem = new LineItem(default(Point), valueX, ds.Values[index]);

                        lineItems.Add(lineItem);
                    }

                    linePlotSettings.Items = lineItems;

                    plotSettings.Key = ds.Key;
                    plotSettings.Name = ds.Name;
                    plotSettings.UnitFormat = ds.UnitFormat;
                    plotSettings.Visible = true;
                    if (ds is SingleColorDataSeries)
                    {
                        plotSettings.Axis = (ds as SingleColorDataSeries).AxisPosition;
                    }
                    linePlotSettings.LineStyle = LineDrawStyle.Solid;
                    linePlotSettings.ShowMarker = false;
                    linePlotSettings.LineFillStyle = FillStyle.None;

                    ChartPlotSettingsCollection.Add(plotSettings);
                }
            }
        }

        private void InitAxesValues()
        {
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_InitAxesValues, "InitAxesValues"))
            {
                yAxisLeft.ProcessChartableData(ChartPlotSettingsCollection, true);
                yAxisRight.ProcessChartableData(ChartPlotSettingsCollection, true);
                xAxis.ProcessChartableData(ChartPlotSettingsCollection, true);
            }
        }

        private void DrawFrame(DrawingContext dc)
        {
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_DrawFrame, "DrawFrame"))
            {
                Brush chartAreaBrush = CreateFillAppearance(ChartAreaColor, Brushes.Transparent, ChartAreaFillStyle);

                dc.DrawRectangle(chartAreaBrush, new Pen(Brushes.Black, 1), PlottingArea);
            }

        }

        private void DrawAxes(DrawingContext dc)
        {
#if DEBUG
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_DrawAxes_X, "DrawAxes X"))
            {
#endif
                xAxis.Draw(dc);
#if DEBUG
            }

            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_DrawAxes_Y_Left, "DrawAxes YLeft"))
            {
#endif
            
                yAxisLeft.Draw(dc);

#if DEBUG
            }
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_DrawAxes_Y_Right, "DrawAxes YRight"))
            {
#endif
                yAxisRight.Draw(dc);
#if DEBUG
            }
#endif
        }

        private void DrawLines(DrawingContext dc)
        {
#if DEBUG
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_DrawLine, "DrawLines"))
            {
#endif
                if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
                {
                    return;
                }
                bool hasSelectedPlotSettings = false;
                foreach (PlotSettings plot in ChartPlotSettingsCollection)
                {
                    if (plot.Selected)
                    {
                        hasSelectedPlotSettings = true;
                        break;
                    }
                }

                foreach (PlotSettings plotSetting in ChartPlotSettingsCollection)
                {
                    if (plotSetting.PlotType == CategoryPlotType.Line
                        || plotSetting.PlotType == CategoryPlotType.Scatter)
                    {

                        LinePlotSettings lineSettings = (LinePlotSettings)plotSetting;
                        if (!lineSettings.Visible)
                        {
                            continue;
                        }

                        Pen pen = null;
                        Brush seriesBrush = lineSettings.SeriesColor;

                        Brush seriesBrushClone = lineSettings.SeriesColor.CloneCurrentValue();
                        if (lineSettings.LineStyle != LineDrawStyle.None)
                        {
                            if (!hasSelectedPlotSettings)
                            {
                                seriesBrushClone.Opacity = 1;
                                pen = new Pen(seriesBrushClone, lineSettings.StrokeThickness);
                            }
                            else
                            {
                                if (lineSettings.Selected)
                                {
                                    seriesBrushClone.Opacity = 1;
                                    pen = new Pen(seriesBrushClone, lineSettings.StrokeThickness + 2);
                                }
                                else
                                {
                                    seriesBrushClone.Opacity = 0.2;
                                    pen = new Pen(seriesBrushClone, lineSettings.StrokeThickness);
                                }
                            }

                            pen.StartLineCap = PenLineCap.Flat;
                            pen.EndLineCap = PenLineCap.Flat;
                            pen.DashStyle = Chart.GetDashStyleFromLineDrawStyle(lineSettings.LineStyle);
                        }

                        seriesBrushClone.Freeze();
                        if (pen != null)
                        {
                            pen.Freeze();
                        }

                        lineSettings.SeriesColor = seriesBrushClone;

                        if (plotSetting.PlotType == CategoryPlotType.Line)
                        {
                            if (lineSettings.ShowMarker)
                            {
                                lineSettings.XAxis = xAxis;                           
                                dc.DrawGeometry(lineSettings.SeriesColor, pen, lineSettings.GetXYLinesStreamGeometry());
                            }
                            else
                            {
                                Geometry geometry = lineSettings.GetXYLinesStreamGeometry();
                                dc.DrawGeometry(lineSettings.SeriesColor, pen, geometry);
                            }
                        }
                        else if (plotSetting.PlotType == CategoryPlotType.Scatter)
                        {
                            dc.DrawGeometry(lineSettings.SeriesColor, new Pen(lineSettings.SeriesColor, 1), lineSettings.GetXYMarkersGeometry(true, true));
                        }

                        if (plotSetting.PlotType == CategoryPlotType.Line && lineSettings.LineFillStyle != FillStyle.None)
                        {
                            double yAxisValue = 0;
                            double inflateHeight = 0;
                            inflateHeight = 0;

                            if (ZoomY > 1)
                            {
                                inflateHeight = 0.5 * PlottingArea.Height * (ZoomY - 1);
                            }

                            if (plotSetting.Axis == AxisLinePosition.Left)
                            {
                                yAxisValue = YAxisLeft.EndPoint.Y;

                                if (yAxisLeft.MinValue < 0)
                                {
                                    yAxisValue -= YAxisLeft.GetPixelValue(Math.Abs(YAxisLeft.MinValue));
                                }
                                else
                                {
                                    yAxisValue += inflateHeight;
                                }
                            }

                            seriesBrush = seriesBrushClone.CloneCurrentValue();
                            seriesBrush.Opacity = lineSettings.AreaAppearanceOpacity;

                            Brush fillBrush = CreateFillAppearance(
                                seriesBrush, Brushes.Transparent, lineSettings.LineFillStyle);
                            
                            Geometry fillGeometry = lineSettings.GetXYFillLinesGeometry(yAxisValue, true);

                            dc.DrawGeometry(fillBrush, new Pen(seriesBrush, 0), fillGeometry);
                        }

                        if (lineSettings.ShowValues)
                        {
                            foreach (LineItem item in lineSettings.Items)
                            {
                                if (!(item.ItemValueY is DBNull))
                                {
                                    double value = 0;
                                    try
                                    {
                                        value = ChartValuesConverters.ObjectToDouble(item.ItemValueY);
                                    }
                                    catch
                                    {
                                        continue;
                                    }

                                    FormattedText markFormattedText = new FormattedText(
                                        value.ToString(lineSettings.FormatValuesDisplay),
                                        System.Globalization.CultureInfo.CurrentCulture,
                                        System.Windows.FlowDirection.LeftToRight,
                                        ChartTypefaceFont.Typeface,
                                        ChartTypefaceFont.FontSize,
                                        lineSettings.SeriesColor);

                                    Point position = item.ItemPoint;

                                    Rect bounds = new Rect();

                                    switch (lineSettings.SelectedTextDirection)
                                    {
                                        case ValuesTextPosition.AboveVertical:
                                            position.Y -= (lineSettings.MarkTypeSize / 2) + 2;
                                            position.X -= (markFormattedText.Height / 2);

                                            bounds = new Rect(new Point(position.X, position.Y - markFormattedText.Width),
                                                new Size(markFormattedText.Height, markFormattedText.Width));

                                            bounds.Offset(PanTransform.X, PanTransform.Y);

                                            if (!PlottingArea.Contains(bounds))
                                            {
                                                continue;
                                            }

                                            dc.PushTransform(new RotateTransform(270, position.X, position.Y));
                                            dc.DrawText(markFormattedText, new Point(position.X, position.Y));
                                            dc.Pop();
                                            break;

                                        case ValuesTextPosition.InsideVertical:
                                            position.Y += (lineSettings.MarkTypeSize / 2) + 2;
                                            position.X -= (markFormattedText.Height / 2);

                                            bounds = new Rect(new Point(position.X, position.Y),
                                                new Size(markFormattedText.Height, markFormattedText.Width));
                                            position.Y += markFormattedText.Width;
                                            
                                            bounds.Offset(PanTransform.X, PanTransform.Y);

                                            if (!PlottingArea.Contains(bounds))
                                            {
                                                continue;
                                            }

                                            dc.PushTransform(new RotateTransform(270, position.X, position.Y));
                                            dc.DrawText(markFormattedText, new Point(position.X, position.Y));
                                            dc.Pop();
                                            break;

                                        case ValuesTextPosition.AboveHorizontal:
                                        default:
                                            position.Y -= (lineSettings.MarkTypeSize / 2) + 2;
                                            position.Y -= markFormattedText.Height;
                                            position.X -= (markFormattedText.Width / 2);

                                            bounds = new Rect(new Point(position.X, position.Y), 
                                                new Size(markFormattedText.Width, markFormattedText.Height));

                                            bounds.Offset(PanTransform.X, PanTransform.Y);

                                            if (!PlottingArea.Contains(bounds))
                                            {
                                                continue;
                                            }

                                            dc.DrawText(markFormattedText, new Point(position.X, position.Y));
                                            break;

                                        case ValuesTextPosition.Stacked:
                                            char[] array = value.ToString(lineSettings.FormatValuesDisplay).ToCharArray();
                                            string currentChar;
                                            FormattedText evaluatedText;
                                            
                                            currentChar = array[0].ToString();
                                            evaluatedText = new FormattedText(
                                                currentChar,
                                                System.Globalization.CultureInfo.CurrentCulture,
                                                System.Windows.FlowDirection.LeftToRight,
                                                ChartTypefaceFont.Typeface,
                                                ChartTypefaceFont.FontSize,
                                                lineSettings.SeriesColor);

                                            position.Y += (lineSettings.MarkTypeSize / 2) + 2;
                                            position.X -= (evaluatedText.WidthIncludingTrailingWhitespace / 2);

                                            bounds = new Rect(new Point(position.X, position.Y),
                                                new Size(evaluatedText.WidthIncludingTrailingWhitespace, array.Count() * evaluatedText.Height));
                                            
                                            bounds.Offset(PanTransform.X, PanTransform.Y);

                                            if (!PlottingArea.Contains(bounds))
                                            {
                                                break;
                                            }

                                            foreach(char c in array)
                                            {
                                                currentChar = c.ToString();
                                                evaluatedText = new FormattedText(
                                                    c.ToString(),
                                                    System.Globalization.CultureInfo.CurrentCulture,
                                                    System.Windows.FlowDirection.LeftToRight,
                                                    ChartTypefaceFont.Typeface,
                                                    ChartTypefaceFont.FontSize,
                                                    lineSettings.SeriesColor);

                                                dc.DrawText(evaluatedText, new Point(position.X, position.Y));
                                                position.Y += evaluatedText.Height;
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
#if DEBUG
            }
#endif
        }

        private void CalculatePointsAndRectangles()
        {
            Rect plottingArea = PlottingArea;
            if (plottingArea.Equals(Rect.Empty))
            {
                return;
            }

            drawingGeometries.Clear();

#if DEBUG
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_CalculatePointsAndRectangles_Phase_1, "CalculatePointsAndRectangles - Phase 1"))
            {
#endif
                bool isFirst = true;
                // Evaluate each series.
                LinePlotSettings linePlotSettings0 = null;
                foreach (PlotSettings plotSetting in ChartPlotSettingsCollection)
                {
                    LinePlotSettings linePlotSettings = (LinePlotSettings)plotSetting;
                    if (linePlotSettings == null)
                    {
                        continue;
                    }

                    linePlotSettings.XAxis = xAxis;

                    // Remove old. We always update drawing geometries.
                    linePlotSettings.ClearGeometries();

                    double leftOffset = PanTransform.X + PlottingArea.Left;
                    double bottomYOffset = PanTransform.Y + PlottingArea.Bottom;

                    double minX = xAxis.MinValue;

                    double minYLeft = yAxisLeft.MinValue;
                    double minYRight = yAxisRight.MinValue;

                    if (isFirst)
                    {
                        foreach (var item in linePlotSettings.Items)
                        {
                            if (item.IsValidDoubleData)
                            {
                                double dot = 0;
                                try
                                {
                                    if (xAxis.ScaleType == IntervalScale.Logarithmic)
                                    {
                                        dot = item.ItemValueXDbl - minX;
                                    }
                                    else
                                    {
                                        dot = item.ItemValueXDbl;
                                    }
                                }
                                catch
                                {
                                    continue;
                                }

                                item.ItemPointX = leftOffset + xAxis.GetPixelValue(dot);
                            }
                        }

                        linePlotSettings0 = linePlotSettings;

                        isFirst = false;
                    }

                    // Handle with left Y axis.
                    if (linePlotSettings.Axis == AxisLinePosition.Left)
                    {
                        int index = -1;
                        foreach (LineItem item in linePlotSettings.Items)
                        {
                            ++index;

                            if (item.IsValidDoubleData && index < linePlotSettings0.Items.Count)
                            {
                                double value = 0;
                                try
                                {
                                    if (xAxis.ScaleType == IntervalScale.Logarithmic)
                                    {
                                        value = item.ItemValueYDbl - minYLeft;
                                    }
                                    else
                                    {
                                        value = item.ItemValueYDbl;
                                    }
                                }
                                catch
                                {
                                    continue;
                                }
                                item.ItemPointX = linePlotSettings0.Items[index].ItemPointX;
                                item.ItemPointY = bottomYOffset - yAxisLeft.GetPixelValue(value);
                            }
                        }
                    }
                    else if (linePlotSettings.Axis == AxisLinePosition.Right)
                    {
                        // Evaluate plots
                        int index = -1;
                        foreach (LineItem item in linePlotSettings.Items)
                        {
                            ++index;
                            if (item.IsValidDoubleData && index < linePlotSettings0.Items.Count)
                            {
                                double value = 0;

                                try
                                {
                                    if (xAxis.ScaleType == IntervalScale.Logarithmic)
                                    {
                                        value = item.ItemValueYDbl - minYRight;
                                    }
                                    else
                                    {
                                        value = item.ItemValueYDbl;
                                    }
                                }
                                catch
                                {
                                    continue;
                                }

                                item.ItemPointX = linePlotSettings0.Items[index].ItemPointX;
                                item.ItemPointY = bottomYOffset - yAxisRight.GetPixelValue(value);
                            }
                        }
                    }
                }
#if DEBUG
            }

            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_CalculatePointsAndRectangles_Phase_2, "CalculatePointsAndRectangles - Phase 2"))
            {
#endif
#if DEBUG
            }
#endif
        }

        private void RecalculatesAreaRectangles()
        {
            PlottingArea = ChartArea; // reset first.

            double yLeftMinSize = yAxisLeft.CalculateMinimumNeededSize();
            yLeftMinSize = Math.Min(yLeftMinSize, ChartArea.Width / 3);
            double yRightMinSize = yAxisRight.CalculateMinimumNeededSize();
            yRightMinSize = Math.Min(yRightMinSize, ChartArea.Width / 3);
            double xMinSize = xAxis.CalculateMinimumNeededSize();
            xMinSize = Math.Min(xMinSize, ChartArea.Height / 3);

            // Set Plot Area
            PlottingArea = new Rect(new Point(ChartArea.Left + yLeftMinSize, ChartArea.Top),
                new Size(ChartArea.Width - (yLeftMinSize + yRightMinSize), ChartArea.Height - xMinSize));

            // Set YAxisLeft
            yAxisLeftArea = new Rect(
                PlottingArea.Left - yLeftMinSize,
                ChartArea.Top, yLeftMinSize, ChartArea.Height);
            yAxisLeft.SetRect(yAxisLeftArea);
            yAxisLeft.SetGridLength(PlottingArea.Width);
            yAxisLeft.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.BottomLeft);

            // Set YAxisRight
            yAxisRightArea = new Rect(
            PlottingArea.Right, ChartArea.Top, yRightMinSize, ChartArea.Height);
            yAxisRight.SetRect(yAxisRightArea);
            yAxisRight.SetGridLength(PlottingArea.Width);
            yAxisRight.SetStartEndPosition(PlottingArea.TopRight, PlottingArea.BottomRight);

            // Set XAxis
            xAxisArea = new Rect(
                PlottingArea.Left,
                PlottingArea.Bottom,
                PlottingArea.Width,
                xMinSize);

            xAxis.SetRect(xAxisArea);
            xAxis.SetGridLength(PlottingArea.Height);
            xAxis.SetStartEndPosition(PlottingArea.BottomLeft, PlottingArea.BottomRight);
        }

        private void UpdateAxesTicks()
        {
#if DEBUG
            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_UpdateAxesTicks, "UpdateAxesTicks"))
            {
#endif
                xAxis.UpdateTicks();
                yAxisLeft.UpdateTicks();
                yAxisRight.UpdateTicks();

                HideToolTip();

                if (markersActualValues != null && markersActualValues.Count > 0)
                {
                    CalculateMarkersPixelvalues();
                }
#if DEBUG
            }
#endif
        }

        private void PhysiologyChart_SelectionChanged(object sender, ChartSelectionChangedEventArgs e)
        {
            ChartSensitiveArea type = e.Type;
            object selection = e.Selection;
            Key pressedKey = e.PressedKey;

            bool isKeyCtrl = false;
            if (pressedKey == System.Windows.Input.Key.LeftCtrl || pressedKey == System.Windows.Input.Key.RightCtrl)
            {
                isKeyCtrl = true;
            }

            if ((e.Type != ChartSensitiveArea.SeriesArea) || (!isKeyCtrl))
            {
                bool isFoundFirstSelectedPlot = false;
                for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
                {
                    PlotSettings plotSetting = ChartPlotSettingsCollection[i];
                    if (plotSetting.Selected)
                    {
                        isFoundFirstSelectedPlot = true;
                    }
                }

                selectedPlots.Clear();
                if (isFoundFirstSelectedPlot)
                {
                    DeselectAllPlots();
                }
            }

            // Hilight the selected item.
            SelectedSensitiveArea = ChartSensitiveArea.None;
            if (type == ChartSensitiveArea.SeriesArea)
            {
                PlotSettings selectedPlotSetting = (PlotSettings)selection;
                string keyName = selectedPlotSetting.Key;

                selKey = keyName;
                if (isKeyCtrl)
                {
                    if (selectedPlots.Contains(keyName))
                    {
                        selectedPlots.Remove(keyName);
                    }
                    else
                    {
                        selectedPlots.Add(selectedPlotSetting);
                    }
                }
                else
                {
                    selectedPlots.Add(selectedPlotSetting);
                }

                if (selectedPlots.Count > 0)
                {
                    DeselectAllPlots();
                }

                foreach (var plot in selectedPlots)
                {
                    if (ChartPlotSettingsCollection.Contains(plot.Key))
                    {
                        for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
                        {
                            PlotSettings item = ChartPlotSettingsCollection[i];
                            if (item.Key.Equals(plot.Key))
                            {
                                item.Selected = true;
                            }
                        }
                    }
                }

                if (selectedPlots.Count > 0)
                {
                    SelectedSensitiveArea = ChartSensitiveArea.SeriesArea;
                }
            }
        }

        private void MarkerItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void MarkersCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        private void CalculateMarkersPixelvalues()
        {
            if (markersActualValues == null || markersActualValues.Count == 0)
            {
                return;
            }

            ObservableCollection<ChartPhysiologyMarker> temp = new ObservableCollection<ChartPhysiologyMarker>();
            for (int i = 0; i < markersActualValues.Count; i++)
            {
                temp.Add(new ChartPhysiologyMarker());

                Point pt = new Point();
                double value = markersActualValues[i].StartPositionX;
                pt.X = this.xAxis.StartPoint.X + xAxis.GetPixelValue(value - xAxis.MinValue) + PanTransform.X;
                pt.Y = yAxisLeft.EndPoint.Y - this.markerHeight;
                temp[i].MarkerStartPosition = pt;

                value = markersActualValues[i].EndPositionX;
                pt.X = xAxis.StartPoint.X + xAxis.GetPixelValue(value - xAxis.MinValue) + PanTransform.X;
                pt.Y = yAxisLeft.EndPoint.Y - markerHeight;
                temp[i].MarkerEndPosition = pt;

                temp[i].MarkerHeight = markerHeight;

                temp[i].Description = string.IsNullOrEmpty(markersActualValues[i].Description) ? markersActualValues[i].Name : markersActualValues[i].Description;
                temp[i].SetDrawingBrushPenFromColor(markersActualValues[i].Color);
            }

            if (temp.Count > 0)
            {
                MarkersCollection = temp;
            }
        }

        private void ProcessToolTipAt(Point pt)
        {
            Rect rect = PlottingArea;

            if (rect.Contains(pt) || xAxis.BoundingRect.Contains(pt))
            {
                ShowToolTipAt(pt);
            }
            else
            {
                HideToolTip();
            }
        }

        private void ShowToolTipAt(Point pt)
        {
            ShowEventMarkerToolTip(pt);
            ShowDataToolTip(pt);
        }

        private void HideToolTip()
        {
            if (dataToolTip != null)
            {
                dataToolTip.IsOpen = false;
            }

            if (markersCollection != null)
            {
                foreach (var marker in markersCollection)
                {
                    marker.CloseToolTip();
                }
            }
        }

        private void ShowEventMarkerToolTip(Point pt)
        {
            if (markersCollection != null
                 && markersCollection.Count > 0)
            {
                for (int i = 0; i < markersCollection.Count; i++)
                {
                    if (markersCollection[i].HitTest(pt))
                    {
                        markersCollection[i].OpenToolTip();
                    }
                    else
                    {
                        markersCollection[i].CloseToolTip();
                    }
                }
            }
        }

        private void ShowDataToolTip(Point point)
        {
            PlotSettings plotSetting = GetPlotSettingsHitAt(point);
            string tipString = GetToolTipFrom(plotSetting as LinePlotSettings, point);

            if (string.IsNullOrEmpty(tipString))
            {
                if (dataToolTip != null)
                {
                    dataToolTip.IsOpen = false;
                }
            }
            else
            {
                DataToolTip.Content = tipString;
                DataToolTip.IsOpen = true;
            }
        }

        private string GetToolTipFrom(LinePlotSettings activePlotSettings, Point point)
        {
            if (activePlotSettings == null)
            {
                return string.Empty;
            }

            // Calculate x value from current point.
            double x = xAxis.GetValueFromPixelCoordinate(point.X - PlottingAreaBoundingRect.Left - PanTransform.X);

            LineItem lineItem = null;
            double distance = double.MaxValue;

            ObservableCollection<LineItem> items = activePlotSettings.Items;
            foreach (var item in items)
            {
                if (item.ItemValueX is double)
                {
                    var val = (item.ItemValueX as double?).Value;

                    double tmp = Math.Abs(val - x);
                    if (distance > tmp)
                    {
                        distance = tmp;
                        lineItem = item;
                    }
                }
            }

            //interpolation to evaluate Y value
            object yValue = lineItem.ItemValueY;
            var index = items.IndexOf(lineItem);
            if (x > (double)(lineItem.ItemValueX))
            {
                int row = Math.Min(index + 1, items.Count - 1);
                if (row != index)
                {
                    yValue = ((double)lineItem.ItemValueY * ((double)(items[row].ItemValueX) - x) + (double)(items[row].ItemValueY) * (x - (double)(lineItem.ItemValueX))) / ((double)(items[row].ItemValueX) - (double)(lineItem.ItemValueX));
                }
            }
            else
            {
                if (x < (double)(lineItem.ItemValueX))
                {
                    int row = Math.Max(index - 1, 0);
                    if (row != index)
                    {
                        yValue = ((double)lineItem.ItemValueY * (x - (double)(items[row].ItemValueX)) + (double)(items[row].ItemValueY) * ((double)lineItem.ItemValueX - x)) / ((double)lineItem.ItemValueX - (double)(items[row].ItemValueX));
                    }
                }
            }

            string intensityKey = string.Empty;
            string channelKey = string.Empty;
            string roiKey = string.Empty;

            if (activePlotSettings.Key.Contains("Ratio"))
            {
                intensityKey = Localizer.Instance.GetString("Physiology_Ratio", "Ratio");
                roiKey = activePlotSettings.Name;
            }
            else if (activePlotSettings.Key.Contains("Temperature"))
            {
                intensityKey = Localizer.Instance.GetString("Physiology_Temperature", "Temperature");
                channelKey = activePlotSettings.Key.Substring(activePlotSettings.Key.IndexOf("Channel"), 8);
            }
            else if (activePlotSettings.Key.Contains("ImageRelFocusPosition"))
            {
                intensityKey = Localizer.Instance.GetString("Physiology_RelativeFocus", "Relative Focus");
            }
            else if (activePlotSettings.Key.Contains("FocusPosition"))
            {
                intensityKey = Localizer.Instance.GetString("Physiology_FocusPosition", "Focus Position");
            }
            else
            {
                intensityKey = Localizer.Instance.GetString("Physiology_Intensity", "Intensity");
                if (!string.IsNullOrEmpty(activePlotSettings.Name))
                {
                    int firstCharIndex = activePlotSettings.Name.IndexOf("_");
                    channelKey = activePlotSettings.Name.Substring(0, firstCharIndex);
                    roiKey = activePlotSettings.Name.Substring(firstCharIndex + 1, activePlotSettings.Name.Length - firstCharIndex - 1);
                }
            }

            StringBuilder tmpString = new StringBuilder();
            string decimalPlacesFmt = Zenlelio.Micro.Utilities.StringFormatHelper.DoubleStringFormat(
                Options.Instance.GetValue("NumberOfDecimalPlaces", 3));

            if (!string.IsNullOrEmpty(intensityKey))
            {
                tmpString.Append(intensityKey);
                tmpString.Append(": ");
                if (yValue != null)
                {
                    tmpString.Append(((double)yValue).ToString(decimalPlacesFmt, CultureInfo.CurrentCulture));
                }
                if (!string.IsNullOrEmpty(activePlotSettings.UnitFormat))
                {
                    tmpString.Append(" " + activePlotSettings.UnitFormat);
                }
                tmpString.AppendLine();
            }

            if (!string.IsNullOrEmpty(roiKey))
            {
                tmpString.AppendLine(Localizer.Instance.GetString("Physiology_ROI", "ROI") + ": " + roiKey);
            }

            if (!string.IsNullOrEmpty(channelKey))
            {
                tmpString.AppendLine(Localizer.Instance.GetString("Physiology_Channel", "Channel") + ": " + channelKey);
            }

            if (!Double.IsNaN(x))
            {
                tmpString.Append(Localizer.Instance.GetString("Physiology_Time", "Time") + ": " + x.ToString(decimalPlacesFmt, CultureInfo.CurrentCulture));
            }

            return tmpString.ToString();
        }

        private PlotSettings GetPlotSettingsHitAt(Point pt)
        {
            RectangleGeometry rectangleGeometrySeriesArea = new RectangleGeometry(PlottingArea);
            Rect rectPointer = new Rect(new Point(pt.X - 0.5, pt.Y - 0.5), new Size(1, 1)); // at the mouse pointer.                                
            RectangleGeometry rectanglePointer = new RectangleGeometry(rectPointer);

            if (rectangleGeometrySeriesArea.FillContainsWithDetail(rectanglePointer) == IntersectionDetail.Empty)
            {
                return null;
            }

            Rect rectPointer1 = new Rect(new Point(pt.X, pt.Y), new Size(5, 5)); // at the mouse pointer.                        
            RectangleGeometry mouseGeometryBounds = new RectangleGeometry(rectPointer1);

            PlotSettings retVal = null;
            foreach (PlotSettings item in ChartPlotSettingsCollection)
            {
                if (!item.Visible)
                {
                    continue;
                }

                LinePlotSettings lineItem = (LinePlotSettings)item;
                if (lineItem.PlotType == CategoryPlotType.Line)
                {
                    Geometry plottedGeometry = null;
                    if (lineItem.ShowMarker)
                    {
                        plottedGeometry = lineItem.GetXYLinesStreamGeometry();
                    }
                    else
                    {
                        plottedGeometry = lineItem.GetXYLinesStreamGeometry();
                    }

                    if (plottedGeometry != null)
                    {
                        if (Rect.Intersect(rectPointer1, plottedGeometry.Bounds) != Rect.Empty)
                        {
                            IntersectionDetail detail = mouseGeometryBounds.FillContainsWithDetail(
                                plottedGeometry.GetWidenedPathGeometry(
                                new Pen(lineItem.SeriesColor, lineItem.StrokeThickness + 2)));

                            if (detail != IntersectionDetail.Empty)
                            {
                                retVal = item;                            
                                break;
                            }
                        }
                    }
                }
                else if (lineItem.PlotType == CategoryPlotType.Scatter)
                {
                    Geometry plottedGeometry = lineItem.GetXYMarkersGeometry(true, true);

                    if (PanTransform != null && plottedGeometry != null)
                    {
                        plottedGeometry = plottedGeometry.Clone();
                        plottedGeometry.Transform = PanTransform;
                    }

                    if (plottedGeometry != null)
                    {
                        IntersectionDetail detail = mouseGeometryBounds.FillContainsWithDetail(plottedGeometry);
                        if (detail != IntersectionDetail.Empty)
                        {
                            retVal = item;                            
                            break;
                        }
                    }
                }
            }
            return retVal;
        }


        private void OnTimelinePhysiologyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FeedbackTimeLineItem")
            {
                if (timelinePhysiology.FeedbackTimeLineItem != null)
                {
                    timelinePhysiology.FeedbackTimeLineItem.PropertyChanged -= OnFeedbackTimeLineItemPropertyChanged;
                    timelinePhysiology.FeedbackTimeLineItem.PropertyChanged += OnFeedbackTimeLineItemPropertyChanged;
                }
            }
        }

        private void OnFeedbackTimeLineItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!IsTimeLineInVisibleRange())
            {
                SetXAxisRange();
            }

            OnPropertyChanged("RefreshTimeLineSelection");
        }

        private bool IsTimeLineInVisibleRange()
        {
            if (timelinePhysiology.FeedbackTimeLineItem != null)
            {
                double x = timelinePhysiology.FeedbackTimeLineItem.Value;

                return x > XAxis.MinValue && x < XAxis.MaxValue;
            }

            return true;
        }

        /// <summary>
        /// Method to change x axis range if needed. It is called when slider is moving
        /// </summary>
        private void SetXAxisRange()
        {
            if (timelinePhysiology.FeedbackTimeLineItem != null)
            {
                if (timelinePhysiology.FeedbackTimeLineItem.IsMoving)
                {
                    if (timelinePhysiology.FeedbackTimeLineItem.Value < XAxis.MinValue)
                    {
                        double offset = XAxis.MinValue - timelinePhysiology.FeedbackTimeLineItem.Value;

                        XAxis.MinValue = Math.Max(0, XAxis.MinValue - offset);
                        XAxis.MaxValue = Math.Max(0, XAxis.MaxValue - offset);
                    }

                    if (timelinePhysiology.FeedbackTimeLineItem.Value > XAxis.MaxValue)
                    {
                        double offset = timelinePhysiology.FeedbackTimeLineItem.Value - XAxis.MaxValue;

                        XAxis.MinValue = Math.Max(0, XAxis.MinValue + offset);
                        XAxis.MaxValue = Math.Max(0, XAxis.MaxValue + offset);
                    }

                    OnPropertyChanged("NeedsRefresh");
                }
            }
        }
        public double PlottingAreaLeft
        {
            get { return plottingAreaLeft; }
            set
            {
                plottingAreaLeft = value;
                OnPropertyChanged("PlottingAreaLeft");
            }
        }

        /// <summary>
        /// Public accessable PlottingAreaTop property.
        /// </summary>
        public double PlottingAreaTop
        {
            get { return plottingAreaTop; }
            set
            {
                plottingAreaTop = value;
                OnPropertyChanged("PlottingAreaTop");
            }
        }

        #region Render to image

        private void RenderChartImage()
        {
            if (TimelinePhysiology == null
                || !TimelinePhysiology.IsChanged
                || TimeLineAffectsRender
                || enforceChartImageRender)
            {
                UpdateChartImage();
                enforceChartImageRender = false;
            }

            if (TimelinePhysiology != null)
            {
                TimelinePhysiology.IsChanged = false;
            }
        }

        private void UpdateChartImage()
        {
            if (!IsWriteableBitmapUsedForChartRendering)
            {
                return;
            }

            using (new Zenlelio.Micro.Diagnostics.TimingSection(this, TimingLabel.Render_UpdateChartImage, "UpdateChartImage"))
            {
                // this creates the bitmap we want to use for rendering
                double widthPlusLeft = Math.Max(1, PlottingArea.Width + PlottingArea.Left);
                double heightPlusTop = Math.Max(1, PlottingArea.Height + PlottingArea.Top);

                writeableBitmap = new WriteableBitmap(
                (int)(widthPlusLeft),
                (int)(heightPlusTop), 96, 96,
                PixelFormats.Bgra32, null);

                System.Drawing.Bitmap previousBitmap = drawingBitmap;
                drawingBitmap = new System.Drawing.Bitmap(
                    writeableBitmap.PixelWidth,
                    writeableBitmap.PixelHeight,
                    writeableBitmap.BackBufferStride,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb,
                    writeableBitmap.BackBuffer);

                if (drawingGraphics != null)
                {
                    drawingGraphics.Dispose();
                }
                if (previousBitmap != null)
                {
                    previousBitmap.Dispose();
                }
                drawingGraphics = System.Drawing.Graphics.FromImage(drawingBitmap);

                DrawChartImage();
            }
        }

        private void DrawChartImage()
        {
            // Important, lock, do work, then unlock.
            writeableBitmap.Lock();

            DrawLinesInWriteableBitmap();

            writeableBitmap.AddDirtyRect(new Int32Rect(
                0, 0, (int)(writeableBitmap.Width), (int)(writeableBitmap.Height)));
            writeableBitmap.Unlock();
            Int32Rect crop;
            crop = new Int32Rect((int)PlottingArea.Left, (int)PlottingArea.Top,
                (int)PlottingArea.Width, (int)PlottingArea.Height);
            if (crop.Width == 0 || crop.Height == 0)
            {
                ImageSource = null;
            }
            else
            {
                ImageSource = new CroppedBitmap(
                writeableBitmap,
                crop);
            }
            PlottingAreaTop = PlottingArea.Top;
            PlottingAreaLeft = PlottingArea.Left;
        }

        private void DrawLinesInWriteableBitmap()
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }
            bool hasSelectedPlotSettings = false;

            foreach (PlotSettings plot in ChartPlotSettingsCollection)
            {
                if (plot.Selected)
                {
                    hasSelectedPlotSettings = true;
                    break;
                }
            }

            foreach (PlotSettings plotSetting in ChartPlotSettingsCollection)
            {
                if (plotSetting.PlotType == CategoryPlotType.Line
                    || plotSetting.PlotType == CategoryPlotType.Scatter)
                {

                    LinePlotSettings lineSettings = (LinePlotSettings)plotSetting;
                    if (!lineSettings.Visible)
                    {
                        continue;
                    }

                    Brush seriesBrushClone = lineSettings.SeriesColor.CloneCurrentValue();
                    double strokeThickness = lineSettings.StrokeThickness;

                    if (lineSettings.LineStyle != LineDrawStyle.None)
                    {
                        if (!hasSelectedPlotSettings)
                        {
                            seriesBrushClone.Opacity = 1;
                        }
                        else
                        {
                            if (lineSettings.Selected)
                            {
                                seriesBrushClone.Opacity = 1;
                                strokeThickness = lineSettings.StrokeThickness + 2;
                            }
                            else
                            {
                                seriesBrushClone.Opacity = 0.2;
                            }
                        }
                    }

                    seriesBrushClone.Freeze();
                    lineSettings.SeriesColor = seriesBrushClone;

                    SolidColorBrush solidColour = seriesBrushClone as SolidColorBrush;

                    System.Windows.Media.Color colour = solidColour.Color;
                    System.Drawing.Color penColour = System.Drawing.Color.FromArgb(colour.A, solidColour.Color.R, solidColour.Color.G, solidColour.Color.B);

                    System.Drawing.Pen pen = new System.Drawing.Pen(penColour, (float)strokeThickness);
                    pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                    pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;

                    if (plotSetting.PlotType == CategoryPlotType.Line)
                    {
                        if (lineSettings.ShowMarker)
                        {
                            lineSettings.XAxis = xAxis;
                        }

                        lineSettings.GetXYLinesStreamGeometry();

                        DrawPolyLine(lineSettings.PolyLineSegment, pen);
                    }

                    pen.Dispose();
                }
            }
        }

        private void DrawPolyLine(PolyLineSegment polyLineSegment, System.Drawing.Pen drawingPen)
        {
            if (polyLineSegment == null || polyLineSegment.Points == null || polyLineSegment.Points.Count < 2)
            {
                return;
            }

            Point lastPoint = polyLineSegment.Points[0];
            for (int index = 1; index < polyLineSegment.Points.Count; index++)
            {
                Point point = polyLineSegment.Points[index];

                DrawLine(lastPoint, point, drawingPen);
                lastPoint = point;
            }
        }

        private void DrawLine(Point p1, Point p2, System.Drawing.Pen drawingPen)
        {
            int x1 = (int)p1.X;
            int y1 = (int)p1.Y;
            int x2 = (int)p2.X;
            int y2 = (int)p2.Y;

            drawingGraphics.DrawLine(drawingPen, x1, y1, x2, y2);
        }
        #endregion Render to image
        #endregion
    }
}
