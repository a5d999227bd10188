/*
 * Draws an XY line and scatter chart with WPF drawing primitives. ProcessChartableDataCore turns
 * each data series into a LinePlotSettings entry, takes its X values from a chosen series or from
 * 1-based positions, and then sizes the four axes. UpdateChildRectanglesCore lays out the plotting
 * area and the four axis bands, rescales the pan and maps every item to a pixel point. RenderCore
 * draws those points under the pan transform, with error bars, value labels and selection handles.
 * Hit testing, rubber-band zoom and panning feed back into the axes and the pan transform.
 * Settings, axes, plots and data can be copied, or saved to and loaded from XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    public class XYChart : Chart
    {
        #region Private Members

        private const bool DoOptimization = true;
        /// <summary>
        /// The four axes are created eagerly, so every member that touches them can assume they
        /// exist; the constructor then fixes each one's orientation and side.
        /// </summary>
        private XYAbscissaAxis xAxisBottom = new XYAbscissaAxis(ChartType.XYPlot);
        private XYAbscissaAxis xAxisTop = new XYAbscissaAxis(ChartType.XYPlot);
        private OrdinateAxis yAxisLeft = new OrdinateAxis(ChartType.XYPlot);
        private OrdinateAxis yAxisRight = new OrdinateAxis(ChartType.XYPlot);
        // sensitive areas hit test related
        private Rect xAxisBottomArea = Rect.Empty;
        private Rect xAxisTopArea = Rect.Empty;
        private Rect yAxisLeftArea = Rect.Empty;
        private Rect yAxisRightArea = Rect.Empty;
        // Flag data member
        private bool disposed;
        // XY Element data member
        private string xAxisName;
        private string xAxisUnit;
        /// <summary>
        /// Key of the data series that supplies X values; when it is empty or names no series,
        /// InitPlotSettings uses 1-based positions as X.
        /// </summary>
        private string xAxisValueFrom = string.Empty;
        // XYChart properties data members
        private ChartDataGrouping selectedGrouping;
        private AxisDrawingMode showXCaption = AxisDrawingMode.On;
        private ValuesTextPosition selectedTextDirection = ValuesTextPosition.AboveVertical;
        private PointType selectedMarkTypeForm;
        private bool showMarker = true;
        private int markTypeSize = 4;
        private LineDrawStyle lineStyle = LineDrawStyle.Solid;
        private double strokeThickness = 1;
        private MetadataListItem strokeThicknessListItem;
        private MetadataListItemCollection strokeThicknessListItems = new MetadataListItemCollection();
        // others
        private int errorBarsTabChanged;
        /// <summary>
        /// Fill and outline used for the selection handles that RenderCore draws around a selected
        /// axis band or series.
        /// </summary>
        private Brush handleBrush = Brushes.Blue;
        private Pen handlePen = new Pen(Brushes.DarkGray, 1);
        private CategoryPlotType plotType;

        #endregion

        #region Public Members

        public XYChart(Rect rc) : base(rc)
        {
            ChType = ChartType.XYPlot;

            // Set before any axis setup so the base class treats this chart as customisable from
            // the start.
            InternalCanCustom = true;

            // setting axis parameters
            xAxisBottom.Orientation = AxisOrientation.Horizontal;
            xAxisBottom.LinePosition = AxisLinePosition.Bottom;

            xAxisTop.Orientation = AxisOrientation.Horizontal;
            xAxisTop.LinePosition = AxisLinePosition.Top;

            yAxisLeft.Orientation = AxisOrientation.Vertical;
            yAxisLeft.LinePosition = AxisLinePosition.Left;

            yAxisRight.Orientation = AxisOrientation.Vertical;
            yAxisRight.LinePosition = AxisLinePosition.Right;
        }
        #endregion

        #region Internal  Members

        /// <summary>
        /// Creates the collection on first read, so callers always get a non-null collection even
        /// before any data has been processed.
        /// </summary>
        public PlotSettingsCollection PlotSettingsCollection
        {
            get
            {
                if (ChartPlotSettingsCollection == null)
                    ChartPlotSettingsCollection = new PlotSettingsCollection();
                return ChartPlotSettingsCollection;
            }
        }
        public CategoryPlotType PlotType
        {
            get { return plotType; }
            set
            {
                plotType = value;
            }
        }
        /// <summary>
        /// Grouping is copied to all four axes only when it actually changes, so setting the same
        /// value again neither notifies nor touches the axes.
        /// </summary>
        public ChartDataGrouping SelectedGrouping
        {
            get { return selectedGrouping; }
            set
            {
                if (selectedGrouping != value)
                {
                    selectedGrouping = value;
                    OnPropertyChanged("SelectedGrouping");
                    xAxisBottom.SelectedGrouping = value;
                    xAxisTop.SelectedGrouping = value;
                    yAxisLeft.SelectedGrouping = value;
                    yAxisRight.SelectedGrouping = value;
                }
            }
        }
        // X Axis
        public XYAbscissaAxis XAxisBottom
        {
            get { return xAxisBottom; }
            set
            { xAxisBottom = value; }
        }
        public XYAbscissaAxis XAxisTop
        {
            get { return xAxisTop; }
            set
            { xAxisTop = value; }
        }
        /// <summary>
        /// Changing this only records the key; the X mapping is rebuilt only when
        /// ProcessChartableDataCore runs InitPlotSettings again.
        /// </summary>
        public string XAxisValueFrom
        {
            get { return xAxisValueFrom; }
            set
            {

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
        // Y Axis
        public OrdinateAxis YAxisLeft
        {
            get { return yAxisLeft; }
            set
            {
                yAxisLeft = value;
                OnPropertyChanged("YAxisLeft");
            }
        }
        public OrdinateAxis YAxisRight
        {
            get { return yAxisRight; }
            set
            {
                yAxisRight = value;
                OnPropertyChanged("YAxisRight");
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
        public double StrokeThickness
        {
            get { return strokeThickness; }
            set
            {
                strokeThickness = value;
                OnPropertyChanged("StrokeThickness");
            }
        }
        public int ErrorBarsTabChanged
        {
            get { return errorBarsTabChanged; }
            set
            {
                if (errorBarsTabChanged != value)
                {
                    errorBarsTabChanged = value;
                    OnPropertyChanged("ErrorBarsTabChanged");
                }
            }
        }
        public MetadataListItemCollection StrokeThicknessListItems
        {
            get { return strokeThicknessListItems; }
        }
        /// <summary>
        /// A null item is ignored and leaves the current item and thickness unchanged; a non-null
        /// Value is unboxed, so it must hold a boxed double or the cast throws.
        /// </summary>
        public MetadataListItem StrokeThicknessListItem
        {
            get { return strokeThicknessListItem; }
            set
            {
                if (value != null)
                {
                    if (value.Value != null)
                        StrokeThickness = (double)value.Value;
                    strokeThicknessListItem = value;
                    OnPropertyChanged("StrokeThicknessListItem");
                }
            }
        }
        private bool ShowMarker
        {
            get { return showMarker; }
            set
            {
                if (showMarker != value)
                {
                    showMarker = value;
                    OnPropertyChanged("ShowMarker");
                }
            }
        }
        private PointType SelectedMarkTypeForm
        {
            get { return selectedMarkTypeForm; }
            set
            {
                if (selectedMarkTypeForm != value)
                {
                    selectedMarkTypeForm = value;
                    OnPropertyChanged("SelectedMarkTypeForm");
                }
            }
        }
        private int MarkTypeSize
        {
            get { return markTypeSize; }
            set
            {
                if (markTypeSize != value)
                {
                    markTypeSize = value;
                    OnPropertyChanged("MarkTypeSize");
                }
            }
        }
        #endregion

        #region Public Voids

        /// <summary>
        /// Each axis reads the whole plot settings collection to set up its values, so
        /// InitPlotSettings or a load must have filled that collection first.
        /// </summary>
        public void InitAxesValues()
        {
            yAxisLeft.ProcessChartableData(ChartPlotSettingsCollection, true);
            yAxisRight.ProcessChartableData(ChartPlotSettingsCollection, true);
            xAxisBottom.ProcessChartableData(ChartPlotSettingsCollection, true);
            xAxisTop.ProcessChartableData(ChartPlotSettingsCollection, true);
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// The disposed flag makes the owned objects release only once; the axes and plot settings
        /// are released only on an explicit Dispose, while the base class is called on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    xAxisBottom.Dispose();
                    XAxisTop.Dispose();
                    yAxisLeft.Dispose();
                    yAxisRight.Dispose();

                    if (ChartPlotSettingsCollection != null)
                    {
                        foreach (var plotSetting in ChartPlotSettingsCollection)
                            plotSetting.Dispose();
                    }
                }

                // Note disposing has been done.
                disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Maps an axis kind and side to the matching sensitive area; an unmatched side leaves the
        /// selection as it was, but the refresh notification is still raised.
        /// </summary>
        protected override void SetActiveAxisCore(AxisType axisType, AxisLinePosition axisLinePosition)
        {
            switch (axisType)
            {
                case AxisType.XYAbscissa:
                    if (axisLinePosition == AxisLinePosition.Bottom)
                        SelSensitiveArea = ChartSensitiveArea.XAxisBottomArea;
                    else if (axisLinePosition == AxisLinePosition.Top)
                        SelSensitiveArea = ChartSensitiveArea.XAxisTopArea;
                    break;

                case AxisType.Ordinate:
                    if (axisLinePosition == AxisLinePosition.Left)
                        SelSensitiveArea = ChartSensitiveArea.YAxisLeftArea;
                    else if (axisLinePosition == AxisLinePosition.Right)
                        SelSensitiveArea = ChartSensitiveArea.YAxisRightArea;
                    break;
            }
            OnPropertyChanged("NeedRefresh");
        }

        /// <summary>
        /// Draws in layers: frame, then axes, then the clipped and panned series, and finally at
        /// most one set of selection handles.
        /// </summary>
        protected override void RenderCore(DrawingContext dc)
        {
            DrawFrame(dc);

            // Is there any data to render?
            var emptyData = true;
            // Each entry is read as LinePlotSettings; the loop stops at the first series with at
            // least one item, so only an all-empty chart skips everything but the frame.
            foreach (LinePlotSettings po in ChartPlotSettingsCollection)
            {
                if (po.Items.Count <= 0)
                    continue;
                emptyData = false;
                break;
            }

            if (emptyData)
                return;

            DrawAxes(dc);


            // The clip starts as the plotting area; when zoomed out it shrinks on each side, e.g.
            // width 400 at ZoomX 0.5 gives incWidth -100, so the clip is 200 wide.
            var rc = new Rect(PlottingArea.Left, PlottingArea.Top, PlottingArea.Width, PlottingArea.Height);

            double incWidth = 0;
            double incHeight = 0;
            if (ZoomX < 1)
                incWidth = 0.5 * PlottingArea.Width * (ZoomX - 1);
            rc.Inflate(incWidth, incHeight);

            // The clip is pushed after the pan transform, so it is moved back by the pan to stay
            // over the plotting area on screen while the series move.
            dc.PushTransform(PanTransform);
            if (!rc.IsEmpty)
                rc.Offset(-PanTransform.X, -PanTransform.Y);

            dc.PushClip(new RectangleGeometry(rc));

            DrawLines(dc);

            dc.Pop();// pops the clip data of the plottingArea
            dc.Pop();// pops the PanTransform             

            // The checks for an axis band each return after drawing, so a selected axis and
            // selected series handles are never drawn together.
            if (SelSensitiveArea == ChartSensitiveArea.XAxisBottomArea)
            {
                dc.DrawGeometry(handleBrush, handlePen, CreateHandleGeometry(xAxisBottomArea, 3d, true));
                return;
            }
            
            if (SelSensitiveArea == ChartSensitiveArea.XAxisTopArea)
            {
                dc.DrawGeometry(handleBrush, handlePen, CreateHandleGeometry(xAxisTopArea, 3d, true));
                return;
            }

            if (SelSensitiveArea == ChartSensitiveArea.YAxisLeftArea)
            {
                dc.DrawGeometry(handleBrush, handlePen, CreateHandleGeometry(yAxisLeftArea, 3d, true));
                return;
            }

            if (SelSensitiveArea == ChartSensitiveArea.YAxisRightArea)
            {
                dc.DrawGeometry(handleBrush, handlePen, CreateHandleGeometry(yAxisRightArea, 3d, true));
                return;
            }
            
            // Series handles are drawn under the same pan and a clip 2 pixels larger each side, so
            // handles on the border are not cut off; only visible, selected LinePlotSettings
            // entries get them.
            if (SelSensitiveArea == ChartSensitiveArea.SeriesArea)
            {
                dc.PushTransform(PanTransform);
                rc.Inflate(2, 2);
                dc.PushClip(new RectangleGeometry(rc));
                    foreach (PlotSettings ps in ChartPlotSettingsCollection)
                {
                    if (!ps.Visible || !ps.Selected) continue;
                        var lps = ps as LinePlotSettings;
                        if (lps == null) continue;
                        // With markers shown the handles follow the marker shapes, otherwise they
                        // sit on the bare points.
                        if (lps.ShowMarker)
                        {
                            Geometry handlesGeometry = lps.GetXYHandlesGeometryForForm(true);
                            dc.DrawGeometry(handleBrush, handlePen, handlesGeometry);
                        }
                        else
                        {
                            Geometry handlesGeometry = lps.GetXYHandlesGeometryForPoint(true);
                            dc.DrawGeometry(handleBrush, handlePen, handlesGeometry);
                        }
                    }
                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// Order matters: plot settings are rebuilt from the fresh series, the axes read those
        /// settings for their values, and ticks are computed from those values; with no Chartable
        /// nothing changes.
        /// </summary>
        protected override void ProcessChartableDataCore()
        {
            if (Chartable == null)
                return;
            {
                ChartDataSeriesCollection = Chartable.GetDataSeriesCollection();

                InitPlotSettings();

                InitAxesValues();

                UpdateAxesTicks();
            }
        }

        /// <summary>
        /// Returns 0 with no plot settings; otherwise entries that are null or have no name are
        /// left out, and the other names and colors go to the legend container, whose result is
        /// returned.
        /// </summary>
        protected override double UpdateChartLegendCore()
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
                return 0;

            var captions = new List<string>();
            var unitFormats = new List<string>();
            var colors = new List<Brush>();

            for (int i = 0; i < ChartPlotSettingsCollection.Count; i++)
            {
                PlotSettings ps = ChartPlotSettingsCollection[i];
                if (ps == null || ps.Name == null)
                    continue;
                captions.Add(ps.Name);
                unitFormats.Add(ps.Key);
                colors.Add(ps.SeriesColor);
            }
            return LegendContainer.Init(captions, colors);
        }

        protected override object GetPropertyCore(string propertyName)
        {
            return null;
        }

        /// <summary>
        /// Every property is first forwarded to all plot settings, and then the names below also
        /// update the chart itself; casts assume the value already has the property's type.
        /// </summary>
        protected override void SetPropertyCore(string propertyName, object value)
        {
            if (ChartPlotSettingsCollection != null)
                ChartPlotSettingsCollection.SetProperty(propertyName, value);

            switch (propertyName)
            {
                case "XAxisValueFrom":
                    XAxisValueFrom = (string)value;
                    break;
                // The incoming name differs from the property's own name, so callers must send
                // "SelectedDataGrouping" to change SelectedGrouping.
                case "SelectedDataGrouping":
                    SelectedGrouping = (ChartDataGrouping)value;
                    break;
                case "ShowMarker":
                    ShowMarker = (bool)value;
                    break;
                case "MarkTypeSize":
                    MarkTypeSize = (int)value;
                    break;
                case "SelectedMarkTypeForm":
                    SelectedMarkTypeForm = (PointType)value;
                    break;
                case "LineStyle":
                    LineStyle = (LineDrawStyle)value;
                    break;
                case "StrokeThickness":
                    StrokeThickness = (double)value;
                    break;
                case "ErrorBarsTabChanged":
                    ErrorBarsTabChanged = (int)value;
                    break;
                case "StrokeThicknessListItem":
                    StrokeThicknessListItem = (MetadataListItem)value;
                    break;
                case "IsCustom":
                    IsCustom = (bool)value;
                    break;
                case "SelectedTextDirection":
                    // Written to the field directly, so no change notification is raised for this
                    // one.
                    selectedTextDirection = (ValuesTextPosition)value;
                    break;
                // When a series is selected only selected series get the new color; in any other
                // selection state all series do.
                case "SeriesColor":
                    foreach (PlotSettings d in ChartPlotSettingsCollection)
                    {
                        if (SelSensitiveArea == ChartSensitiveArea.SeriesArea && !d.Selected)
                            continue;
                        d.SeriesColor = (Brush)value;
                    }
                    break;
            }
        }

        /// <summary>
        /// Routes an axis property change to the one axis matching kind and side; any other
        /// combination is ignored.
        /// </summary>
        protected override void SetAxisPropertyCore(AxisType type, AxisLinePosition position, string propertyName, object[] values)
        {
            switch (type)
            {
                case AxisType.XYAbscissa:
                    if (position == AxisLinePosition.Bottom)
                        xAxisBottom.SetProperty(propertyName, values);
                    else if (position == AxisLinePosition.Top)
                        xAxisTop.SetProperty(propertyName, values);
                    break;
                case AxisType.Ordinate:
                    if (position == AxisLinePosition.Left)
                        yAxisLeft.SetProperty(propertyName, values);
                    else if (position == AxisLinePosition.Right)
                        yAxisRight.SetProperty(propertyName, values);
                    break;
            }
        }

        /// <summary>
        /// An empty chart area leaves the layout and points untouched. Layout runs twice around a
        /// tick update so that the space each axis reserves is measured with ticks computed for the
        /// first layout.
        /// </summary>
        protected override void UpdateChildRectanglesCore()
        {
            Rect rc = ChartArea;
            if (rc.IsEmpty)
                return;

            double oldPlottingAreaWidth = PlottingArea.Width;
            double oldPlottingAreaHeight = PlottingArea.Height;

            RecalculatesAreaRectangles();
            UpdateAxesTicks();
            RecalculatesAreaRectangles();

            // When the plotting area is resized while zoomed, the pan grows with it, e.g. width
            // 400 to 800 with PanTransform.X 50 gives 100; a zero size on either side skips this
            // to avoid dividing by zero.
            if (oldPlottingAreaWidth != 0 && PlottingArea.Width != 0 && oldPlottingAreaHeight != 0 && PlottingArea.Height != 0)
            {
                var rr = PlottingArea.Width / oldPlottingAreaWidth;
                var newPanTranformX = PanTransform.X * rr;
                if (!double.IsNaN(newPanTranformX) && PanTransform.X != newPanTranformX && !double.IsNaN(PanTransform.X) && ZoomX != 1)
                {
                    PanTransform.X = newPanTranformX;
                    // ProcessPanning is called with no extra offset so the rescaled pan is passed
                    // on through the usual panning path.
                    ProcessPanning(0, 0);
                }

                rr = PlottingArea.Height / oldPlottingAreaHeight;
                double newPanTranformY = PanTransform.Y * rr;
                if (!double.IsNaN(newPanTranformY) && PanTransform.Y != newPanTranformY && !double.IsNaN(PanTransform.Y) && ZoomY != 1)
                {
                    PanTransform.Y = newPanTranformY;
                    ProcessPanning(0, 0);
                }
            }
            // Ticks are updated again for the final area, and points are mapped last because they
            // depend on the axes' final scale.
            UpdateAxesTicks();
            CalculatePoints();
        }

        /// <summary>
        /// Only works in Select mode; the point is tested against the bottom, top, left and right
        /// axis bands, then the plotting area, and the first band that contains it wins.
        /// </summary>
        protected override ChartSensitiveArea ProcessHitTestCore(Point pt, Key pressedKey)
        {
            if (OpMode != ChartOperationModes.Select)
                return ChartSensitiveArea.None;

            ChartSensitiveArea hitResult = ChartSensitiveArea.None;

            var bottomAxisGeo = new RectangleGeometry(xAxisBottomArea);
            var topAxisGeo = new RectangleGeometry(xAxisTopArea);
            var leftAxisGeo = new RectangleGeometry(yAxisLeftArea);
            var rightAxisGeo = new RectangleGeometry(yAxisRightArea);
            var seriesAreaGeo = new RectangleGeometry(PlottingArea);

            // A 1 by 1 square centred on the point lets FillContainsWithDetail test the point as
            // an area.
            var rc = new Rect(pt.X - 0.5, pt.Y - 0.5, 1.0, 1.0);

            var ptRectGeo = new RectangleGeometry(rc);            

            // X axis
            if (bottomAxisGeo.FillContainsWithDetail(ptRectGeo) != IntersectionDetail.Empty) // hit inside the axis area
            {
                hitResult = ChartSensitiveArea.XAxisBottomArea;
                OnSelectionChanged(hitResult, XAxisBottom, pressedKey);
            }
            else if (topAxisGeo.FillContainsWithDetail(ptRectGeo) != IntersectionDetail.Empty)
            {
                hitResult = ChartSensitiveArea.XAxisTopArea;
                OnSelectionChanged(hitResult, XAxisTop, pressedKey);
            }
            // Y axis
            else if (leftAxisGeo.FillContainsWithDetail(ptRectGeo) != IntersectionDetail.Empty)
            {
                hitResult = ChartSensitiveArea.YAxisLeftArea;
                OnSelectionChanged(hitResult, YAxisLeft, pressedKey);
            }
            else if (rightAxisGeo.FillContainsWithDetail(ptRectGeo) != IntersectionDetail.Empty)
            {
                hitResult = ChartSensitiveArea.YAxisRightArea;
                OnSelectionChanged(hitResult, YAxisRight, pressedKey);
            }
            else if (seriesAreaGeo.FillContainsWithDetail(ptRectGeo) != IntersectionDetail.Empty)
            {
                bool found = false;
                PlotSettings lp = null;
                // Series are tested in collection order and the first visible series hit wins;
                // each one is cast to LinePlotSettings, so the collection must hold only that
                // type.
                foreach (PlotSettings ps in ChartPlotSettingsCollection)
                {
                    if (!ps.Visible)
                        continue;
                    
                    var r = new Rect(pt.X, pt.Y, 2, 2);
                    var geo = new RectangleGeometry(r);
                    var lps = (LinePlotSettings)ps;
                    
                    if (lps.PlotType == CategoryPlotType.Line)
                    {
                        Geometry mGeo = null;
                        // first we do hit test agains the Markers then sgainst the Lines
                        if (lps.ShowMarker)
                            mGeo = lps.GetXYLinesAndMarkersGeometry(true, false);
                        else
                            mGeo = lps.GetXYLinesGeometry();
                                                
                        // The series geometry is moved by the pan so it lines up with what is
                        // drawn on screen.
                        if (PanTransform != null && mGeo != null)
                            mGeo.Transform = PanTransform;
                        if (mGeo == null)
                            continue;
                        var result = geo.FillContainsWithDetail(mGeo);
                        if (result == IntersectionDetail.Empty)
                            continue;

                        found = true;
                        lp = ps;
                        break;
                    }
                    else if (lps.PlotType == CategoryPlotType.Scatter)
                    {
                        var mGeo = lps.GetXYMarkersGeometry(true, false);

                        if (PanTransform != null && mGeo != null)
                            mGeo.Transform = PanTransform;
                        if (mGeo != null)
                        {
                            var result = geo.FillContainsWithDetail(mGeo);
                            if (result != IntersectionDetail.Empty)
                            {
                                lp = ps;
                                found = true;
                                break;
                            }
                        }
                    }
                }
                // Only the hit series is set Selected here; a miss inside the plotting area
                // reports None with no object.
                if (found && lp != null)
                {
                    lp.Selected = true;
                    hitResult = ChartSensitiveArea.SeriesArea;
                    OnSelectionChanged(hitResult, lp, pressedKey);
                }
                else
                {
                    hitResult = ChartSensitiveArea.None;
                    OnSelectionChanged(hitResult, null, pressedKey);
                }
            }
            else
            {
                hitResult = ChartSensitiveArea.None;
                OnSelectionChanged(hitResult, null, pressedKey);
            }
            return hitResult;
        }

        protected override ChartSensitiveArea ProcessMouseMoveCore(Point pt)
        {
            return ChartSensitiveArea.None;
        }

        /// <summary>
        /// Normalises the drag so that x1,y1 is the top-left corner, then clamps it to the plotting
        /// area, e.g. a drag from (300,50) to (100,200) with the left edge at 120 gives x from 120
        /// to 300.
        /// </summary>
        protected override bool ProcessMoveWhileZoomRectangleCore(Point pointBegin, Point pointEnd)
        {
            // checks what of the points are smaller and what of the larger
            double x1 = pointBegin.X;
            double y1 = pointBegin.Y;
            double x2 = pointEnd.X;
            double y2 = pointEnd.Y;

            if (x1 > x2)
            {
                double temp = x1;
                x1 = x2;
                x2 = temp;
            }
            if (y1 > y2)
            {
                double temp = y1;
                y1 = y2;
                y2 = temp;
            }

            // checks if the points are not out of the plottingArea
            if (x1 < PlottingArea.Left)
                x1 = PlottingArea.Left;

            if (y1 < PlottingArea.Top)
                y1 = PlottingArea.Top;

            if (x2 > PlottingArea.Right)
                x2 = PlottingArea.Right;

            if (y2 > PlottingArea.Bottom)
                y2 = PlottingArea.Bottom;

            // Math.Max keeps the size non-negative when the whole drag lies outside the plotting
            // area on one side, where clamping can cross the corners.
            ZoomRect = new Rect(x1, y1, Math.Max(x2 - x1, 0), Math.Max(y2 - y1, 0));
            return true;

        }

        protected override void BeginZoomRectangleCore(Point pt)
        {
            PlottingArea.Contains(pt);
        }
        
        /// <summary>
        /// Zooms so that the dragged rectangle fills the plotting area and its centre moves to the
        /// centre of the plotting area.
        /// </summary>
        protected override void ProcessZoomRectangleCore(Point pt, Rect zoomRect)
        {
            if (ChartPlotSettingsCollection.Count == 0 || zoomRect.IsEmpty)
                return;

            // makes inflations of the zoomrectangle
            Rect rect = zoomRect;
            // Inflating by 1 keeps the ratios finite for a zero-width or zero-height drag; e.g. a
            // 98 pixel wide drag in a 400 pixel area becomes 100, giving xRatio 4.
            rect.Inflate(1.0, 1.0);

            // calculates the ratio between the plottingArea rectangle and the zoomRectangle
            double xRatio = PlottingArea.Width / rect.Width;
            double yRatio = PlottingArea.Height / rect.Height;

            // calculates the center of the PlottingArea and the center of the zoomRectangle
            Point centerOfThePlottingArea = new Point(PlottingArea.Left + (PlottingArea.Width / 2.0),
                    PlottingArea.Top + (PlottingArea.Height / 2.0));
            // The pan is subtracted so that the centre is measured in unpanned coordinates, which
            // are the ones the zoom acts on.
            Point centerOfZoomRectangle = new Point(rect.Left - PanTransform.X + rect.Width / 2.0,
                    rect.Top - PanTransform.Y + rect.Height / 2.0);

            // calculates the delta in pixels between the center of the rectangles
            var deltaXPixel = centerOfThePlottingArea.X - centerOfZoomRectangle.X;
            var deltaYPixel = centerOfThePlottingArea.Y - centerOfZoomRectangle.Y;
            // The offset is divided by the old zoom and later multiplied by the new one, e.g.
            // offset 50 at ZoomX 1 becomes 200 after zooming to 4.
            deltaXPixel /= ZoomX;
            deltaYPixel /= ZoomY;

            // sets the zoom
            SetZoom(ZoomX * xRatio, ZoomY * yRatio);
            ProcessZoomChangedCore();

            // calculates the pan distance
            deltaXPixel *= ZoomX;
            deltaYPixel *= ZoomY;

            // The pan is cleared so that ProcessPanning applies the full computed offset from an
            // unpanned start.
            PanTransform.X = 0;
            PanTransform.Y = 0;

            // sets the pan
            ProcessPanning(deltaXPixel, deltaYPixel);
            IsDirty = true;
        }

        /// <summary>
        /// Resets both zoom factors to 1, but only when the point lies inside the plotting area.
        /// </summary>
        protected override void EndZoomRectangleCore(Point pt)
        {
            if (!PlottingArea.Contains(pt))
                return; // outside area, ignore point

            // resetting the zoom values
            SetZoom(1.0, 1.0);
            IsDirty = true;
        }

        /// <summary>
        /// Vertical axes follow the Y pan and horizontal axes the X pan.
        /// </summary>
        protected override void ProcessPanCore(TranslateTransform panTransform)
        {
            yAxisLeft.ProcessPanChanged(panTransform.Y);
            yAxisRight.ProcessPanChanged(panTransform.Y);
            xAxisBottom.ProcessPanChanged(panTransform.X);
            xAxisTop.ProcessPanChanged(panTransform.X);
        }

        protected override void ProcessZoomChangedCore()
        {
            yAxisLeft.ProcessZoomChanged(ZoomX, ZoomY);
            yAxisRight.ProcessZoomChanged(ZoomX, ZoomY);
            xAxisBottom.ProcessZoomChanged(ZoomX, ZoomY);
            xAxisTop.ProcessZoomChanged(ZoomX, ZoomY);
        }

        /// <summary>
        /// Copies display, marker and error bar settings onto current series from a collection
        /// matched by key; a collection whose first entry is not an XY plot is ignored, and series
        /// without a match keep their settings.
        /// </summary>
        protected override void InitFromPlotSettingsCollectionCore(PlotSettingsCollection p)
        {
            var plotCol = ChartPlotSettingsCollection;
            if (p != null && p.Count > 0 && p[0].ChartType != ChartType.XYPlot)
                return;

            foreach (PlotSettings ps in plotCol)
            {
                var key = ps.Key;
                plotCol.IndexOf(ps);
                LinePlotSettings lps = null;
                if (p != null && p.Contains(key))
                {
                    PlotSettings psInCol = p[key];
                    lps = (LinePlotSettings)ps;
                    var lps1 = (LinePlotSettings)psInCol;

                    lps.StrokeThickness = lps1.StrokeThickness;
                    lps.MarkTypeSize = lps1.MarkTypeSize;
                    lps.ShowMarker = lps1.ShowMarker;
                    lps.ShowMarkerType = lps1.ShowMarkerType;
                    lps.ShowCaption = lps1.ShowCaption;
                    lps.LineStyle = lps1.LineStyle;
                    lps.SelectedMarkTypeForm = lps1.SelectedMarkTypeForm;
                    lps.LineFillStyle = lps1.LineFillStyle;
                    lps.StDev = lps1.StDev;
                    lps.ErrorBars = lps1.ErrorBars;
                    lps.SourceForValuesStDev = lps1.SourceForValuesStDev;
                    lps.SourceForValuesErrBars = lps1.SourceForValuesErrBars;
                    lps.StDevValue = lps1.StDevValue;
                    lps.ErrorBarsValue = lps1.ErrorBarsValue;
                    lps.StDevLineColor = lps1.StDevLineColor;
                    lps.StErrLineColor = lps1.StErrLineColor;
                    lps.StDevBarsWithCaps = lps1.StDevBarsWithCaps;
                    lps.StErrBarsWithCaps = lps1.StErrBarsWithCaps;
                    lps.ErrorBarsTabChanged = lps1.ErrorBarsTabChanged;
                    lps.StrokeThicknessListItem = lps1.StrokeThicknessListItem;
                    lps.StDevStrokeThicknessListItem = lps1.StDevStrokeThicknessListItem;
                    lps.StErrStrokeThicknessListItem = lps1.StErrStrokeThicknessListItem;
                    lps.StDevStrokeThickness = lps1.StDevStrokeThickness;
                    lps.StErrStrokeThickness = lps1.StErrStrokeThickness;
                }
            }
            // The notification and axis refresh also run when p is null or empty.
            OnPropertyChanged("DataChanged");
            InitAxesValues();
        }

        /// <summary>
        /// Builds a new XYChart, copies base state and then this chart's settings; the handle pen
        /// is rebuilt so the copy does not share the Pen object.
        /// </summary>
        protected override void CopyCore(ref Chart c)
        {
            c = new XYChart(Rect.Empty);

            var c2 = c as XYChart;

            base.CopyCore(ref c);

            c2.xAxisValueFrom = xAxisValueFrom;
            c2.plotType = plotType;
            c2.selectedGrouping = selectedGrouping;
            c2.showXCaption = showXCaption;
            c2.selectedTextDirection = selectedTextDirection;
            c2.selectedMarkTypeForm = selectedMarkTypeForm;
            c2.markTypeSize = markTypeSize;
            c2.lineStyle = lineStyle;
            c2.strokeThickness = strokeThickness;
            c2.handleBrush = handleBrush;
            c2.handlePen = new Pen(handlePen.Brush, handlePen.Thickness);
            c2.ErrorBarsTabChanged = ErrorBarsTabChanged;
            c2.XAxisValueFrom = XAxisValueFrom;
            c2.ChartDataSeriesCollection = new DataSeriesCollection();
            if (ChartDataSeriesCollection != null)
            foreach (var ds in ChartDataSeriesCollection)
            {
                var clonedDs = ds.Clone() as DataSeries;
                c2.ChartDataSeriesCollection.Add(clonedDs);
            }
            // With plot settings present they are cloned and the axes set up from them; without
            // them the copy rebuilds its settings from its data source through
            // ProcessChartableData.
            c2.ChartPlotSettingsCollection = new PlotSettingsCollection();
            if (ChartPlotSettingsCollection != null && ChartPlotSettingsCollection.Count > 0)
            {
                c2.XAxisBottom = XAxisBottom.Clone() as XYAbscissaAxis;
                c2.XAxisTop = XAxisTop.Clone() as XYAbscissaAxis;
                c2.YAxisLeft = YAxisLeft.Clone() as OrdinateAxis;
                c2.YAxisRight = YAxisRight.Clone() as OrdinateAxis;
                foreach (var ps in ChartPlotSettingsCollection)
                {
                    var lps = ps.Clone() as LinePlotSettings;
                    c2.ChartPlotSettingsCollection.Add(lps);
                }
                c2.InitAxesValues();
            }
            else
            {
                c2.XAxisBottom = XAxisBottom.Clone() as XYAbscissaAxis;
                c2.XAxisTop = XAxisTop.Clone() as XYAbscissaAxis;
                c2.YAxisLeft = YAxisLeft.Clone() as OrdinateAxis;
                c2.YAxisRight = YAxisRight.Clone() as OrdinateAxis;

                c2.ProcessChartableData();
            }
            // Lays out the copy with whatever ChartArea the base copy gave it; an empty area makes
            // this return at once.
            c2.UpdateChildRectanglesCore();
        }
        #endregion

        #region Private Voids

        private void DrawAxes(DrawingContext dc)
        {
            xAxisBottom.Draw(dc);
            xAxisTop.Draw(dc);
            yAxisLeft.Draw(dc);
            yAxisRight.Draw(dc);
        }

        /// <summary>
        /// Fills the plotting area with the chart area appearance, outlines it with a 1 pixel black
        /// pen, and, if enabled, draws the image stretched over it.
        /// </summary>
        private void DrawFrame(DrawingContext dc)
        {
            var areaBrush = CreateFillAppearance(ChartAreaColor, Brushes.Transparent, ChartAreaFillStyle);
            dc.DrawRectangle(areaBrush, new Pen(Brushes.Black, 1), PlottingArea);
            if (VisibleImage)
                dc.DrawImage(ImageSource, PlottingArea);
        }

        /// <summary>
        /// Draws lines and values
        /// </summary>
        private void DrawLines(DrawingContext dc)
        {
            if (ChartPlotSettingsCollection == null || ChartPlotSettingsCollection.Count == 0)
                return;

            // Only Line and Scatter series are drawn; the index j is passed on so error bars can
            // fall back to it when the series key is not found.
            for (int j = 0; j < ChartPlotSettingsCollection.Count; j++)
            {
                if (ChartPlotSettingsCollection[j].PlotType != CategoryPlotType.Line && ChartPlotSettingsCollection[j].PlotType != CategoryPlotType.Scatter)
                    continue;

                var lps = (LinePlotSettings)ChartPlotSettingsCollection[j];

                if (!lps.Visible)
                    continue;

                Pen p = null;

                // A clone of the series color at opacity 0.5 replaces SeriesColor, so everything
                // later that reads SeriesColor, including the legend, sees the half-transparent
                // brush; opacity is set, not multiplied, so repeated renders do not fade it
                // further.
                Brush brush = lps.SeriesColor.CloneCurrentValue();
                brush.Opacity = 0.5;
                lps.SeriesColor = brush;

                // With LineStyle None the pen stays null and the line geometry is filled but not
                // outlined.
                if (lps.LineStyle != LineDrawStyle.None)
                {
                    p = new Pen(lps.SeriesColor, lps.StrokeThickness);
                    p.StartLineCap = PenLineCap.Round;
                    p.EndLineCap = PenLineCap.Round;
                    p.DashStyle = GetDashStyleFromLineDrawStyle(lps.LineStyle);
                }

                if (lps.PlotType == CategoryPlotType.Line)
                {
                    // Line series are tied to the bottom axis before their geometry is built.
                    lps.XAxis = xAxisBottom;
                    dc.DrawGeometry(lps.SeriesColor, p, lps.GetXYLinesGeometry());

                    p = new Pen(lps.SeriesColor, 1);
                    p.DashStyle = GetDashStyleFromLineDrawStyle(lps.LineStyle);
                    dc.DrawGeometry(lps.SeriesColor, p, lps.GetXYMarkersGeometry(true, false));

                    // Selecting a series that has bar settings turns error bars on for it, and
                    // nothing in this method turns them off again.
                    if (lps.Selected)
                    {
                        if (lps.StDev != StDevErrorBarsType.None || lps.ErrorBars != StDevErrorBarsType.None)
                        {
                            lps.ShowStDevAndErr = true;
                        }
                    }
                    if (lps.ShowStDevAndErr)
                    {
                        for (int t = 0; t < lps.Items.Count; t++)
                            DrawDevAndErrLines(dc, lps.Items[t], lps, j);
                    }
                }
                else if (lps.PlotType == CategoryPlotType.Scatter)
                {
                    dc.DrawGeometry(lps.SeriesColor, new Pen(lps.SeriesColor, 1), lps.GetXYMarkersGeometry(true, false));
                }
                
                #region Fill lines
                // The fill runs from the line down to a baseline: the bottom of the plotting area,
                // or the zero line when the axis minimum is negative, e.g. minimum -10 mapping to
                // 40 pixels puts the baseline 40 pixels above the bottom.
                if (lps.PlotType == CategoryPlotType.Line && lps.LineFillStyle != FillStyle.None)
                {
                    double BaseLineY = 0.0;
                    double incHeight = 0;
                    // When zoomed in vertically the baseline moves down by half of the extra
                    // height, e.g. height 300 at ZoomY 2 adds 150.
                    if (ZoomY > 1)
                        incHeight = 0.5 * PlottingArea.Height * (ZoomY - 1);
                    if (ChartPlotSettingsCollection[j].Axis == AxisLinePosition.Left)
                    {
                        BaseLineY = yAxisLeft.EndPoint.Y;

                        if (yAxisLeft.MinValue < 0)
                            BaseLineY -= yAxisLeft.GetPixelValue(Math.Abs(yAxisLeft.MinValue));
                        else
                            BaseLineY += incHeight;
                    }
                    else
                    {
                        BaseLineY = yAxisRight.EndPoint.Y;

                        if (yAxisRight.MinValue < 0)
                            BaseLineY -= yAxisRight.GetPixelValue(Math.Abs(yAxisRight.MinValue));
                        else
                            BaseLineY += incHeight;
                    }
                    // The fill uses its own copy of the half-transparent brush, so setting its
                    // opacity does not change SeriesColor.
                    Brush colorBrush = brush.CloneCurrentValue();
                    colorBrush.Opacity = lps.AreaAppearanceOpacity;
                    var seriesColorBrush = CreateFillAppearance(colorBrush, Brushes.Transparent, lps.LineFillStyle);

                    var p1 = lps.GetXYFillLinesGeometry(BaseLineY, true);
                    dc.DrawGeometry(seriesColorBrush, new Pen(colorBrush, 0), p1);
                }
                #endregion

                #region Values

                if (lps.ShowValues)
                {
                    foreach (LineItem item in lps.Items)
                    {
                        // DBNull values get no label; a value that fails to convert is still
                        // labelled, as 0.
                        if (item.ItemValueY is DBNull)
                            continue;
                        double value = 0;
                        try { value = ChartValuesConverters.ObjectToDouble(item.ItemValueY); }
                        catch { }
                        var ft = new FormattedText(value.ToString(lps.FormatValuesDisplay), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, ChartTypefaceFont.Typeface, ChartTypefaceFont.FontSize, lps.SeriesColor);
                        Point point = item.ItemPoint;
                        var r = new Rect();
                        
                        // For each position the label's bounding box is moved by the pan and must
                        // lie fully inside the plotting area, or the label is skipped.
                        switch (lps.SelectedTextDirection)
                        {
                            // Vertical labels are rotated 270 degrees about their anchor so they
                            // read upward; width and height of the box are swapped to match.
                            case ValuesTextPosition.AboveVertical:
                                point.Y -= lps.MarkTypeSize / 2.0 + 2;
                                point.X -= ft.Height / 2;
                                r = new Rect(new Point(point.X, point.Y - ft.Width), new Size(ft.Height, ft.Width));
                                r.Offset(PanTransform.X, PanTransform.Y);
                                if (!PlottingArea.Contains(r))
                                    continue;
                                dc.PushTransform(new RotateTransform(270, point.X, point.Y));
                                dc.DrawText(ft, new Point(point.X, point.Y));
                                dc.Pop();
                                break;
                            case ValuesTextPosition.InsideVertical:
                                point.Y += lps.MarkTypeSize / 2.0 + 2;
                                point.X -= ft.Height / 2;
                                r = new Rect(new Point(point.X, point.Y), new Size(ft.Height, ft.Width));
                                point.Y += ft.Width;
                                r.Offset(PanTransform.X, PanTransform.Y);
                                if (!PlottingArea.Contains(r))
                                    continue;
                                dc.PushTransform(new RotateTransform(270, point.X, point.Y));
                                dc.DrawText(ft, new Point(point.X, point.Y));
                                dc.Pop();
                                break;
                            // Placed before Stacked, so any unlisted position is drawn as a
                            // horizontal label centred above the marker.
                            case ValuesTextPosition.AboveHorizontal:
                            default:
                                point.Y -= lps.MarkTypeSize / 2.0 + 2;
                                point.Y -= ft.Height;
                                point.X -= ft.Width / 2;
                                r = new Rect(new Point(point.X, point.Y), new Size(ft.Width, ft.Height));
                                r.Offset(PanTransform.X, PanTransform.Y);
                                if (!PlottingArea.Contains(r))
                                    continue;
                                dc.DrawText(ft, new Point(point.X, point.Y));
                                break;
                            // Draws one character per row downward from below the marker; the box
                            // height is character count times the first character's height, e.g.
                            // "12.5" needs 4 rows.
                            case ValuesTextPosition.Stacked:
                                var array = value.ToString(lps.FormatValuesDisplay).ToCharArray();
                                var formattedText = new FormattedText(array[0].ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, ChartTypefaceFont.Typeface, ChartTypefaceFont.FontSize, lps.SeriesColor);
                                point.Y += lps.MarkTypeSize / 2.0 + 2;
                                point.X -= formattedText.WidthIncludingTrailingWhitespace / 2;
                                r = new Rect(new Point(point.X, point.Y), new Size(formattedText.WidthIncludingTrailingWhitespace, (array.Count() * formattedText.Height)));
                                r.Offset(PanTransform.X, PanTransform.Y);
                                if (PlottingArea.Contains(r))
                                {
                                    foreach (char t in array)
                                    {
                                        formattedText = new FormattedText(t.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, ChartTypefaceFont.Typeface, ChartTypefaceFont.FontSize, lps.SeriesColor);
                                        dc.DrawText(formattedText, new Point(point.X, point.Y));
                                        point.Y += formattedText.Height;
                                    }

                                }
                                break;
                        }
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Fixed values are drawn only when nonzero and the bar type is not None; the FromColumns
        /// branches compute the value from the series data instead.
        /// </summary>
        private void DrawDevAndErrLines(DrawingContext dc, LineItem item, LinePlotSettings lps, int index)
        {
            if (lps.SourceForValuesStDev == SourceForValuesType.Fixed && lps.StDevValue != 0 && lps.StDev != StDevErrorBarsType.None && ErrorBarsTabChanged == 0)
                DrawStDevFixedLines(dc, item, lps);
            else if (lps.SourceForValuesStDev == SourceForValuesType.FromColumns && ErrorBarsTabChanged == 0)
                DrawStDevFromColumnsLines(dc, item, lps, index);

            if (lps.SourceForValuesErrBars == SourceForValuesType.Fixed && lps.ErrorBarsValue != 0 && lps.ErrorBars != StDevErrorBarsType.None && ErrorBarsTabChanged == 1)
                DrawStErrFixedLines(dc, item, lps);
            else if (lps.SourceForValuesErrBars == SourceForValuesType.FromColumns && ErrorBarsTabChanged == 1)
                DrawStErrFromColumnsLines(dc, item, lps, index);
        }

        private void DrawStDevFixedLines(DrawingContext dc, LineItem item, LinePlotSettings lps)
        {
            DoDrawingStDevLines(dc, item, lps);
        }

        private void DrawStErrFixedLines(DrawingContext dc, LineItem item, LinePlotSettings lps)
        {
            DoDrawingStErrLines(dc, item, lps);
        }

        /// <summary>
        /// Uses the population standard deviation of the whole matching data series, not of the
        /// item.
        /// </summary>
        private void DrawStDevFromColumnsLines(DrawingContext dc, LineItem item, LinePlotSettings lps, int index)
        {
            double standardDeviation = CalculateStDev(GetDataSeriesIndex(lps, index), out _);
            DoDrawingStDevLines(dc, item, lps, standardDeviation);
        }

        private void DrawStErrFromColumnsLines(DrawingContext dc, LineItem item, LinePlotSettings lps, int index)
        {
            double standardError = CalculateStErr(GetDataSeriesIndex(lps, index));
            DoDrawingStErrLines(dc, item, lps, standardError);
        }

        /// <summary>
        /// Finds the data series by the plot's key; the fallback position can differ from the data
        /// series position because InitPlotSettings skips the X source series.
        /// </summary>
        private int GetDataSeriesIndex(LinePlotSettings lps, int index)
        {
            for (int i = 0; i < ChartDataSeriesCollection.Count; i++)
            {
                if (ChartDataSeriesCollection[i].Key.Equals(lps.Key))
                    return i;
            }
            return index;
        }


        /// <summary>
        /// A zero deviation falls back to the fixed StDevValue, so a computed deviation of 0 still
        /// draws the fixed bar.
        /// </summary>
        private void DoDrawingStDevLines(DrawingContext dc, LineItem item, LinePlotSettings lps, double standardDeviation = 0)
        {
            if (standardDeviation == 0)
                standardDeviation = lps.StDevValue;
            AxisLinePosition linePos = lps.Axis;
            standardDeviation = ScalingYValue(standardDeviation, linePos);

            // The X expressions reduce to the item's X, e.g. X + 10 - (20 / 2); a one-sided bar
            // runs from the point up by the scaled amount, since screen Y grows downward.
            if (lps.StDev == StDevErrorBarsType.OneSided)
            {
                dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness),
                    new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y),
                    new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardDeviation));
                // The cap expressions reduce to a horizontal line from X - 10 to X + 10 at the
                // bar's top.
                if (lps.StDevBarsWithCaps)
                    dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness),
                        new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardDeviation),
                        new Point(item.ItemPoint.X + 10 - ((item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2), item.ItemPoint.Y - standardDeviation));
            }
            // A two-sided bar spans from Y plus to Y minus the scaled amount, with caps at both
            // ends when enabled.
            if (lps.StDev == StDevErrorBarsType.TwoSided)
            {
                dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness),
                    new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardDeviation),
                    new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardDeviation));
                if (lps.StDevBarsWithCaps)
                {
                    dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness),
                        new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardDeviation),
                        new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardDeviation));
                    dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness),
                        new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardDeviation),
                        new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y + standardDeviation));
                }
            }
        }

        /// <summary>
        /// Turns a data amount into a pixel length on the series' axis; the sign is dropped, and
        /// when zoomed in vertically half the extra height is added, e.g. height 300 at ZoomY 2
        /// adds 150.
        /// </summary>
        private double ScalingYValue(double value, AxisLinePosition linePos)
        {
            if (linePos == AxisLinePosition.Left)
                value = yAxisLeft.GetPixelValue(Math.Abs(value));
            else
                value = yAxisRight.GetPixelValue(Math.Abs(value));
            
            double incHeight = 0;
            if (ZoomY > 1)
                incHeight = 0.5 * PlottingArea.Height * (ZoomY - 1);
            value += incHeight;
            return value;
        }

        /// <summary>
        /// Standard error bars are scaled on the Y axis that the series uses.
        /// </summary>
        private void DoDrawingStErrLines(DrawingContext dc, LineItem item, LinePlotSettings lps, double standardError = 0)
        {
            // As with standard deviation, a zero value falls back to the fixed ErrorBarsValue.
            if (standardError == 0)
                standardError = lps.ErrorBarsValue;
            AxisLinePosition linePos = lps.Axis;
            standardError = ScalingYValue(standardError, linePos);

            // Same geometry as the standard deviation bars: the line sits at the item's X and caps
            // run 10 pixels to each side.
            if (lps.ErrorBars == StDevErrorBarsType.OneSided)
            {
                dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness),
                    new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y),
                    new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
                if (lps.StErrBarsWithCaps)
                    dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness),
                        new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardError),
                        new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
            }
            if (lps.ErrorBars == StDevErrorBarsType.TwoSided)
            {
                dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness),
                    new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardError),
                    new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
                if (lps.StErrBarsWithCaps)
                {
                    dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness),
                        new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardError),
                        new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
                    dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness),
                        new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardError),
                        new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y + standardError));
                }
            }
        }

        /// <summary>
        /// Population standard deviation over the whole data series at index. It divides by the
        /// count, not by count minus 1. For example, the values 2, 4, 4, 4, 5, 5, 7, 9 have a mean
        /// of 5 and give 2. Values that do not convert to double are left out.
        /// </summary>
        private double CalculateStDev(int index, out int total)
        {
            // The out count is the number of values that converted to a number; CalculateStErr
            // reuses it as the sample size.
            List<object> collectionToClearStDev = ChartDataSeriesCollection[index].Values;

            double avg = 0;
            total = 0;

            foreach (var item in collectionToClearStDev)
            {
                double v = ChartValuesConverters.ObjectToDouble(item);
                if (double.IsNaN(v))
                    continue;
                avg += v;
                total++;
            }
            double avgtotal = (avg / total);
            double dev = 0;
            foreach (var item in collectionToClearStDev)
            {
                double v = ChartValuesConverters.ObjectToDouble(item);
                if (double.IsNaN(v))
                    continue;
                dev += Math.Pow((v - avgtotal), 2);
            }

            double deva = 0;
            deva = Math.Sqrt(dev / total);

            return Math.Abs(deva);
        }

        /// <summary>
        /// Standard error is the deviation divided by the square root of the counted values, e.g.
        /// deviation 2 over 8 values gives about 0.707.
        /// </summary>
        private double CalculateStErr(int index)
        {
            var standardError = 0.0;
            double standardDeviation = CalculateStDev(index, out int numElementsOfTheCollection);
            standardError = standardDeviation / Math.Sqrt(numElementsOfTheCollection);
            return standardError;
        }

        /// <summary>
        /// Rebuilds the plot settings from scratch, one LinePlotSettings per data series, each
        /// visible and on the left axis; with no data series the existing settings are left alone.
        /// </summary>
        private void InitPlotSettings()
        {
            if (ChartDataSeriesCollection == null)
                return;

            if (ChartPlotSettingsCollection != null)
                ChartPlotSettingsCollection.Clear();
            else
                ChartPlotSettingsCollection = new PlotSettingsCollection();

            for (var i = 0; i < ChartDataSeriesCollection.Count; i++)
            {
                DataSeries ds = ChartDataSeriesCollection[i];
                // The X source series is plotted only when it is the only series; otherwise it
                // gives the bottom axis its caption and unit and gets no plot entry.
                if (ChartDataSeriesCollection.Count > 1 && ds.Key.Equals(XAxisValueFrom))
                {
                    xAxisName = ds.Key;
                    xAxisUnit = ds.UnitFormat;
                    xAxisBottom.AxisCaptionText = ds.Key;
                    xAxisBottom.AxisUnitFormat = ds.UnitFormat;
                    continue;
                }
                PlotSettings ps = new LinePlotSettings();
                var lps = (LinePlotSettings)ps;
                lps.ChartType = ChartType.XYPlot;

                if (ds is SingleColorDataSeries)
                {
                    lps.SeriesColor = (ds as SingleColorDataSeries).Color;
                }
                DataSeries xAxisDS = null;

                ObservableCollection<LineItem> items = new ObservableCollection<LineItem>();
                for (Int32 j = 0; j < ds.Values.Count; j++)
                {
                    object dataX = DBNull.Value;
                    // Without a usable X source, X is the 1-based position, e.g. the third value
                    // gets 3, and stays DBNull where the Y value is null or DBNull.
                    if (XAxisValueFrom.Equals(string.Empty) || !ChartDataSeriesCollection.Contains(xAxisValueFrom))
                    {
                        if (ds.Values[j] != null && ds.Values[j].GetType() != typeof(DBNull))
                            dataX = j + 1;
                    }
                    else
                    {
                        if (xAxisDS == null)
                            xAxisDS = ChartDataSeriesCollection[XAxisValueFrom];
                        if (xAxisDS != null)
                        {
                            // String X values are parsed, and text that is not a number becomes 0;
                            // other X values are used as they are.
                            if (xAxisDS.Values[j] != null && xAxisDS.Values[j].GetType() == typeof(string))
                            {
                                var value = ObjectToConverters.ObjectToDouble(xAxisDS.Values[j], double.NaN, true);
                                if (double.IsNaN(value))
                                    dataX = 0;
                                else
                                    dataX = value;
                            }
                            else
                                dataX = xAxisDS.Values[j];
                        }
                    }
                    var item = new LineItem(new Point(), dataX, ds.Values[j]);

                    // Non-string values, DBNull included, are kept as they are; null or string
                    // values are kept, as doubles, only when ObjectToDouble gives a number.
                    if (ds.Values[j] != null && ds.Values[j].GetType() != typeof(string))
                        items.Add(item);
                    else
                    {
                        double val = ObjectToConverters.ObjectToDouble(ds.Values[j], double.NaN, true);
                        if (!double.IsNaN(val))
                        {
                            item.ItemValueY = val;
                            items.Add(item);
                        }
                    }
                }
                lps.Items = items;
                ps.Key = ds.Key;
                ps.Name = ds.Name;
                ps.UnitFormat = ds.UnitFormat;
                ps.Visible = true;
                ps.Axis = AxisLinePosition.Left;
                ChartPlotSettingsCollection.Add(ps);
            }
        }

        /// <summary>
        /// Maps each item to a pixel point: X from the left edge, Y up from the bottom edge, since
        /// screen Y grows downward; an empty plotting area leaves points as they were.
        /// </summary>
        private void CalculatePoints()
        {
            if (PlottingArea.Equals(Rect.Empty))
                return;

            foreach (PlotSettings lp in ChartPlotSettingsCollection)
            {
                var lps = (LinePlotSettings)lp;
                if (lps == null)
                    continue;
                foreach (LineItem item in lps.Items)
                {
                    // Items missing either value, or whose values fail to convert, keep their
                    // previous point.
                    if (item.ItemValueY == null || item.ItemValueY is DBNull || item.ItemValueX == null || item.ItemValueX is DBNull)
                    {
                        continue;
                    }

                    double X = 0;
                    double Y = 0;

                    try
                    {
                        X = ChartValuesConverters.ObjectToDouble(item.ItemValueX);
                        Y = ChartValuesConverters.ObjectToDouble(item.ItemValueY);
                    }
                    catch
                    {
                        continue;
                    }

                    var itempoint = new Point();

                    // On a linear scale the axis minimum is subtracted first, e.g. minimum 10 and
                    // value 35 pass 25 to GetPixelValue; if that gives 100 and Left is 50, X is
                    // 150.
                    if (xAxisBottom.ScaleType == ChartScaleType.Linear)
                        X -= xAxisBottom.MinValue;
                    var xValue = xAxisBottom.GetPixelValue(X);

                    itempoint.X = PlottingArea.Left + xValue;

                    if (lps.Axis == AxisLinePosition.Left)
                    {
                        if (yAxisLeft.ScaleType == ChartScaleType.Linear)
                            Y -= yAxisLeft.MinValue;
                        var yValue = yAxisLeft.GetPixelValue(Y);

                        itempoint.Y = PlottingArea.Bottom - yValue;
                    }
                    else
                    {
                        if (yAxisRight.ScaleType == ChartScaleType.Linear)
                            Y -= yAxisRight.MinValue;
                        var yValue = yAxisRight.GetPixelValue(Y);

                        itempoint.Y = PlottingArea.Bottom - yValue;
                    }

                    item.ItemPoint = itempoint;
                }
            }
        }

        /// <summary>
        /// Like CalculatePoints, but it first rereads each item's Y from the data series with the
        /// same key, and only for series whose value count still equals the item count.
        /// </summary>
        private void RecalculatePoints()
        {
            if (ChartDataSeriesCollection == null || ChartDataSeriesCollection.Count == 0)
                return;

            foreach (PlotSettings lp in ChartPlotSettingsCollection)
            {
                var lps = (LinePlotSettings)lp;
                if (lps == null)
                    continue;

                var ds = ChartDataSeriesCollection[lp.Key];

                if (ds == null || ds.Values.Count != lps.Items.Count)
                    continue;

                for (int i = 0; i < lps.Items.Count; i++)
                {
                    LineItem item = lps.Items[i];
                    item.ItemValueY = ds.Values[i];
                    double X = 0;
                    double Y = 0;
                    try
                    {
                        X = ChartValuesConverters.ObjectToDouble(item.ItemValueX);
                        Y = ChartValuesConverters.ObjectToDouble(item.ItemValueY);
                    }
                    catch { continue; }
                    var itempoint = new Point();
                    // Here the X minimum, and for the right axis the Y minimum, is subtracted only
                    // when it is positive, unlike in CalculatePoints.
                    if (xAxisBottom.MinValue > 0)
                    {
                        if (xAxisBottom.ScaleType == ChartScaleType.Linear)
                            X -= xAxisBottom.MinValue;
                    }
                    var xValue = xAxisBottom.GetPixelValue(X);
                    itempoint.X = PlottingArea.Left + xValue;

                    if (lps.Axis == AxisLinePosition.Left)
                    {
                        if (yAxisLeft.ScaleType == ChartScaleType.Linear)
                            Y -= yAxisLeft.MinValue;
                        var yValue = yAxisLeft.GetPixelValue(Y);

                        itempoint.Y = PlottingArea.Bottom - yValue;
                    }
                    else
                    {
                        if (yAxisRight.MinValue > 0)
                        {
                            if (yAxisRight.ScaleType == ChartScaleType.Linear)
                                Y -= yAxisRight.MinValue;
                        }
                        var yValue = yAxisRight.GetPixelValue(Y);
                        itempoint.Y = PlottingArea.Bottom - yValue;
                    }
                    item.ItemPoint = itempoint;
                }
            }
            OnPropertyChanged("NeedsRefresh");
        }

        private void UpdateAxesTicks()
        {
            yAxisLeft.UpdateTicks();
            yAxisRight.UpdateTicks();
            xAxisBottom.UpdateTicks();
            xAxisTop.UpdateTicks();
        }
        
        /// <summary>
        /// Carves the chart area into a central plotting area and four axis bands, with each band
        /// capped at a third of the chart's width or height.
        /// </summary>
        private void RecalculatesAreaRectangles()
        {
            // calculates the size of the plotting area, not sensitive to the axes size
            PlottingArea = ChartArea;

            #region Calculate Area For Axes

            #region Calculate Dimensions in Left and Top of the Axes

            // calculates the space needed for area surface
            double spaceNeededInLeftSideRect = yAxisLeft.CalculateMinimumNeededSize();
            // E.g. a chart 600 wide whose left axis asks for 250 gets a 200 pixel band.
            spaceNeededInLeftSideRect = Math.Min(spaceNeededInLeftSideRect, ChartArea.Width / 3.0);

            double spaceNeededInRightSideRect = yAxisRight.CalculateMinimumNeededSize();
            spaceNeededInRightSideRect = Math.Min(spaceNeededInRightSideRect, ChartArea.Width / 3.0);

            double spaceNeededInBottomSideRect = xAxisBottom.CalculateMinimumNeededSize();
            spaceNeededInBottomSideRect = Math.Min(spaceNeededInBottomSideRect, ChartArea.Height / 3.0);

            double spaceNeededInTopSideRect = xAxisTop.CalculateMinimumNeededSize();
            spaceNeededInTopSideRect = Math.Min(spaceNeededInTopSideRect, ChartArea.Height / 3.0);

            // calculate the Location and Plotting Rectangle
            PlottingArea = new Rect(
                new Point(ChartArea.Left + spaceNeededInLeftSideRect, ChartArea.Top + spaceNeededInTopSideRect),
                new Size(ChartArea.Width - (spaceNeededInLeftSideRect + spaceNeededInRightSideRect),
                ChartArea.Height - (spaceNeededInTopSideRect + spaceNeededInBottomSideRect)));
            #endregion
            #region SetRectangles
            // calculates the location and rectangle for the Y-Axis
            yAxisLeftArea = new Rect(PlottingArea.Left - spaceNeededInLeftSideRect, ChartArea.Top,
                spaceNeededInLeftSideRect, ChartArea.Height);
            // The left and right bands span the full chart height, while the top and bottom bands
            // span only the plotting width, so the corners belong to the vertical axes for hit
            // testing.
            yAxisLeft.SetRect(yAxisLeftArea);
            // Vertical axes get the plotting width as grid length and horizontal axes the plotting
            // height, so grid lines cross the whole plotting area.
            yAxisLeft.SetGridLength(PlottingArea.Width);
            yAxisLeft.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.BottomLeft);

            yAxisRightArea = new Rect(PlottingArea.Right, ChartArea.Top,
                spaceNeededInRightSideRect, ChartArea.Height);
            yAxisRight.SetRect(yAxisRightArea);
            yAxisRight.SetGridLength(PlottingArea.Width);
            yAxisRight.SetStartEndPosition(PlottingArea.TopRight, PlottingArea.BottomRight);

            // calculates the location and rectangle for the X-Axis
            xAxisBottomArea = new Rect(PlottingArea.Left, PlottingArea.Bottom, PlottingArea.Width,
                spaceNeededInBottomSideRect);
            xAxisBottom.SetRect(xAxisBottomArea);
            xAxisBottom.SetGridLength(PlottingArea.Height);
            xAxisBottom.SetStartEndPosition(PlottingArea.BottomLeft, PlottingArea.BottomRight);

            // The top band is always computed for hit testing, but it is handed to the axis only
            // when that axis is drawn.
            xAxisTopArea = new Rect(PlottingArea.Left, ChartArea.Top, PlottingArea.Width,
                spaceNeededInTopSideRect);
            if (xAxisTop.DrawAxis)
            {
                xAxisTop.SetRect(xAxisTopArea);
                xAxisTop.SetGridLength(PlottingArea.Height);
                xAxisTop.SetStartEndPosition(PlottingArea.TopLeft, PlottingArea.TopRight);
            }
            #endregion
            #endregion
        }

        #endregion

        #region Load/Save

        /// <summary>
        /// Writes base state first, then this chart's settings, then the four axes under "Axes",
        /// each plot under "Plots", and the data under "Data" when a Chartable exists; the "Data"
        /// element is added either way.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SetElementValue("XAxisValueFrom", XAxisValueFrom);
            st.SetElementValue("PlotType", plotType);
            st.SetElementValue("SelectedGrouping", selectedGrouping);
            st.SetElementValue("ErrorBarsTabChanged", errorBarsTabChanged);
            st.SetElementValue("ShowXCaption", showXCaption);
            st.SetElementValue("SelectedTextDirection", selectedTextDirection);
            st.SetElementValue("SelectedMarkTypeForm", selectedMarkTypeForm);
            st.SetElementValue("MarkTypeSize", markTypeSize);
            st.SetElementValue("LineStyle", lineStyle);
            st.SetElementValue("StrokeThickness", strokeThickness);

            // Serialize the axes
            IXStorage xStAxes = st.AddElement("Axes");
            IXStorage xStXAxisBottom = xStAxes.AddElement("XAxisBottom");
            IXStorage xStXAxisTop = xStAxes.AddElement("XAxisTop");
            IXStorage xStYAxisLeft = xStAxes.AddElement("YAxisLeft");
            IXStorage xStYAxisRight = xStAxes.AddElement("YAxisRight");
            xAxisBottom.SaveToXml(xStXAxisBottom);
            xAxisTop.SaveToXml(xStXAxisTop);
            yAxisLeft.SaveToXml(xStYAxisLeft);
            yAxisRight.SaveToXml(xStYAxisRight);

            //Serialize the plots
            IXStorage xStPlots = st.AddElement("Plots");
            // Each entry is read as LinePlotSettings, so the collection must hold only that type.
            foreach (LinePlotSettings lps in ChartPlotSettingsCollection)
            {
                lps.SaveToXml(xStPlots);
            }

            // Serialize the chartables - if persisting
            IXStorage xStData = st.AddElement("Data");
            {
                if (Chartable != null)
                {
                    Chartable.GetDataSeriesCollection().SaveToXml(xStData);
                }
            }
        }

        /// <summary>
        /// Reads fields before the base load; a missing MarkTypeSize or StrokeThickness loads as 0,
        /// not the constructor defaults of 4 and 1.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            xAxisValueFrom = st.GetElementValue("XAxisValueFrom", string.Empty);
            plotType = PropertyConverter.GetEnumFromString<CategoryPlotType>(st.GetElementValue("PlotType", "Line"), CategoryPlotType.Line);
            selectedGrouping = PropertyConverter.GetEnumFromString<ChartDataGrouping>(st.GetElementValue("SelectedGrouping", "Separate"), ChartDataGrouping.Separate);
            errorBarsTabChanged = st.GetElementValue("ErrorBarsTabChanged", 0);
            showXCaption = PropertyConverter.GetEnumFromString<AxisDrawingMode>(st.GetElementValue("ShowXCaption", "On"), AxisDrawingMode.On);
            selectedTextDirection = PropertyConverter.GetEnumFromString<ValuesTextPosition>(st.GetElementValue("SelectedTextDirection", "AboveVertical"), ValuesTextPosition.AboveVertical);
            selectedMarkTypeForm = PropertyConverter.GetEnumFromString<PointType>(st.GetElementValue("SelectedMarkTypeForm", "Square"), PointType.Square);
            markTypeSize = st.GetElementValue("MarkTypeSize", 0);
            lineStyle = PropertyConverter.GetEnumFromString<LineDrawStyle>(st.GetElementValue("LineStyle", "Solid"), LineDrawStyle.Solid);
            strokeThickness = st.GetElementValue("StrokeThickness", 0.0);

            base.LoadFromXmlCore(st);

            // Plot Settings Collection
            ChartPlotSettingsCollection.Clear();
            IXStorage xStPlots = st.GetElement("Plots");
            if (xStPlots != null)
            {
                var xStPlotCol = xStPlots.GetElements("PlotSettings");
                foreach (IXStorage pi in xStPlotCol)
                {
                    var ps = new LinePlotSettings();
                    ps.LoadFromXml(pi);
                    ChartPlotSettingsCollection.Add(ps);
                }
            }

            // Stored data is used only when the chart has neither a Chartable nor a series
            // collection; it is wrapped in a ChartableObject that becomes both Chartable and
            // DataSource.
            if (Chartable == null && ChartDataSeriesCollection == null)
            {
                ChartDataSeriesCollection = new DataSeriesCollection();

                // Chartable
                IXStorage xStData = st.GetElement("Data");
                if (xStData != null)
                {
                    ChartDataSeriesCollection.LoadFromXml(xStData);
                    var ist = new ChartableObject();
                    for (var i = 0; i < ChartDataSeriesCollection.Count; i++)
                    {
                        ist.AddDataSeries(ChartDataSeriesCollection[i]);
                    }
                    Chartable = ist;
                    DataSource = Chartable;
                }
            }

            IXStorage xStAxes = st.GetElement("Axes");
            if (xStAxes != null)
            {
                IXStorage xStXAxisBottom = xStAxes.GetElement("XAxisBottom");
                if (xStXAxisBottom != null)
                {
                    xAxisBottom.LoadFromXml(xStXAxisBottom);
                }
                IXStorage xStXAxisTop = xStAxes.GetElement("XAxisTop");
                if (xStXAxisTop != null)
                {
                    xAxisTop.LoadFromXml(xStXAxisTop);
                }

                IXStorage xStYAxisLeft = xStAxes.GetElement("YAxisLeft");
                if (xStYAxisLeft != null)
                {
                    yAxisLeft.LoadFromXml(xStYAxisLeft);
                }
                IXStorage xStYAxisRight = xStAxes.GetElement("YAxisRight");
                if (xStYAxisRight != null)
                {
                    yAxisRight.LoadFromXml(xStYAxisRight);
                }
                // Scale info is recomputed only when an "Axes" element exists, after all four axes
                // have loaded.
                xAxisBottom.RecalcScaleInfo();
                xAxisTop.RecalcScaleInfo();
                yAxisLeft.RecalcScaleInfo();
                yAxisRight.RecalcScaleInfo();
            }
        }

        #endregion

        /// <summary>
        /// Switches to report colors: black grid, lines and fonts on all four axes, and gray error
        /// bars on every line series.
        /// </summary>
        public override void SetReportColors()
        {
            base.SetReportColors();
            xAxisBottom.AxisMajorGridColor = Brushes.Black;
            xAxisBottom.LineColor = Brushes.Black;
            xAxisBottom.AxisLabelsTypefaceFont.Color = Brushes.Black;
            xAxisBottom.AxisCaptionTypefaceFont.Color = Brushes.Black;

            xAxisTop.AxisMajorGridColor = Brushes.Black;
            xAxisTop.LineColor = Brushes.Black;
            xAxisTop.AxisLabelsTypefaceFont.Color = Brushes.Black;
            xAxisTop.AxisCaptionTypefaceFont.Color = Brushes.Black;

            yAxisLeft.AxisMajorGridColor = Brushes.Black;
            yAxisLeft.LineColor = Brushes.Black;
            yAxisLeft.AxisLabelsTypefaceFont.Color = Brushes.Black;
            yAxisLeft.AxisCaptionTypefaceFont.Color = Brushes.Black;

            yAxisRight.AxisMajorGridColor = Brushes.Black;
            yAxisRight.LineColor = Brushes.Black;
            yAxisRight.AxisLabelsTypefaceFont.Color = Brushes.Black;
            yAxisRight.AxisCaptionTypefaceFont.Color = Brushes.Black;

            foreach (PlotSettings ps in ChartPlotSettingsCollection)
            {
                var lps = ps as LinePlotSettings;
                if (lps == null)
                    continue;
                lps.StDevLineColor = Brushes.Gray;
                lps.StErrLineColor = Brushes.Gray;
            }
        }
    }
}
