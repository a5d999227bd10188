/*
 * Renders and edits a category chart that draws data series as bars, lines or both over four axes:
 * bottom, top, left and right. Data series from the chartable source pass through
 * InitPlotSettings, which makes one bar or line plot setting per series. InitAxesValues and
 * UpdateAxesTicks then fill the axes. CalculateInterleaved or CalculateSeparated turn the values
 * into item rectangles and points, which RenderCore draws and ProcessHitTestCore tests. Layout
 * writes xAxisLabelsOffset, categoryCount and the axis areas, and drawing and hit-testing read
 * them, so a layout pass must run before rendering. Zoom is applied as pixel inflation and pan as
 * a pushed translate transform.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// This class represents the category chart class.
    /// </summary>
    public class CategoryChart : Chart
    {
        #region Private data

        private const bool DoOptimization = true;
        /// <summary>
        /// Chosen plot kind for newly built settings. InitPlotSettings makes every setting a bar or
        /// every setting a line from this value, while settings loaded from XML or converted in
        /// InitFromPlotSettingsCollectionCore may mix both kinds.
        /// </summary>
        private CategoryPlotType plotType = CategoryPlotType.Bar;
        /// <summary>
        /// Interleaved puts one value from every series side by side per category. Separate gives
        /// each series its own horizontal slot holding all of its values. Layout, drawing,
        /// hit-testing and axis value setup all branch on this value.
        /// </summary>
        private ChartDataGrouping selectedGrouping;
        private PointType selectedMarkTypeForm;
        /// <summary>
        /// Percent of each category slot kept free around the bar block: the block width is factor
        /// * (100 - gap) / 100, so a gap of 40 leaves 60 percent of the slot for bars.
        /// </summary>
        private double barGapFactor;
        /// <summary>
        /// Percent overlap between neighbouring bars in a block. 0 places them edge to edge, 1..100
        /// widens them so they overlap, and -100..-1 narrows them to leave gaps. Values outside
        /// -100..100 match no branch in the layout code and keep the plain bar width.
        /// </summary>
        private double barOverlapFactor;
        private bool drawHighBarInBack;
        private MetadataListItem strokeThicknessListItem;
        /// <summary>
        /// Chooses which error bars are drawn. 0 enables standard-deviation bars and lines, 1
        /// enables standard-error ones, and any other value draws neither kind.
        /// </summary>
        private int errorBarsTabChanged;

        /// <summary>
        /// The four axes live as long as the chart. Layout, drawing, zoom, pan, disposal and report
        /// colouring each act on all four; SetPropertyCore-style routing reaches a single axis by
        /// its edge.
        /// </summary>
        private AbscissaAxis xAxisBottom = new AbscissaAxis(ChartType.CategoryBar);
        private AbscissaAxis xAxisTop = new AbscissaAxis(ChartType.CategoryBar);
        private OrdinateAxis yAxisLeft = new OrdinateAxis(ChartType.CategoryBar);
        private OrdinateAxis yAxisRight = new OrdinateAxis(ChartType.CategoryBar);
        /// <summary>
        /// Screen areas of the axes, filled by RecalculatesAreaRectangles. ProcessHitTestCore and
        /// the selection handles in RenderCore read them, so until the first layout pass they are
        /// empty and no axis can be hit.
        /// </summary>
        private Rect xAxisBottomArea = Rect.Empty;
        private Rect xAxisTopArea = Rect.Empty;
        private Rect yAxisLeftArea = Rect.Empty;
        private Rect yAxisRightArea = Rect.Empty;
        private AxisDrawingMode showXCaption = AxisDrawingMode.On;
        /// <summary>
        /// Number of categories. CalculateInterleaved sets it to the bottom axis' major value count
        /// and CalculateSeparated to the plot count. Drawing and label grouping read it, so it
        /// holds the value from the last layout pass or from loading.
        /// </summary>
        private int categoryCount = 0;
        /// <summary>
        /// Number of neighbouring values merged into one label group, set by UpdateAxesTicks. At 0
        /// or 1 every value is shown on its own; above 1 bars, line points, value texts and handles
        /// all work on group averages.
        /// </summary>
        private int xAxisLabelsOffset;
        private ValuesTextPosition selectedTextDirection = ValuesTextPosition.AboveVertical;
        private bool showMarker = true;
        private int markTypeSize = 4;
        private LineDrawStyle lineStyle = LineDrawStyle.Solid;
        private double strokeThickness = 1;
        private MetadataListItemCollection strokeThicknessListItems = new MetadataListItemCollection();
        /// <summary>
        /// Key of the data series that supplies the category labels. InitPlotSettings leaves that
        /// series out of the plots when more than one series exists. Empty means the labels are the
        /// numbers 1..N.
        /// </summary>
        private string xAxisValueFrom = string.Empty;
        private bool disposed;
        /// <summary>
        /// Brush and pen for the small selection handles drawn on the selected axis or on the items
        /// of a selected series.
        /// </summary>
        private Brush handleBrush = Brushes.Blue;
        private Pen handlePen = new Pen(Brushes.DarkGray, 1);

        #endregion

        #region Constructor and destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryChart"/> class with area rectangle.
        /// </summary>
        /// <param name="rc">The rectangle area of this chart.</param>
        public CategoryChart(Rect rc)
            : base(rc)
        {
            InternalCanCustom = true; // CategoryChart can be custom
            IsCustom = false; // CategoryChart is not custom
            this.ChType = ChartType.CategoryBar;
            this.plotType = CategoryPlotType.Bar;
            // Fixes the orientation and edge of each axis. Layout, hit-testing and drawing address
            // the axes by field, so each field's edge must match the side its field is used for.
            this.xAxisBottom.Orientation = AxisOrientation.Horizontal;
            this.xAxisBottom.LinePosition = AxisLinePosition.Bottom;
            this.xAxisTop.Orientation = AxisOrientation.Horizontal;
            this.xAxisTop.LinePosition = AxisLinePosition.Top;
            this.yAxisLeft.Orientation = AxisOrientation.Vertical;
            this.yAxisLeft.LinePosition = AxisLinePosition.Left;
            this.yAxisRight.Orientation = AxisOrientation.Vertical;
            this.yAxisRight.LinePosition = AxisLinePosition.Right;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets a value indicating what is the selected chart type.
        /// </summary>
        /// <value>The selected type of chart.</value>
        public ChartType SelectedChartType
        {
            get
            {
                // Any plot type other than Bar is reported as CategoryLine.
                ChartType result = ChartType.CategoryLine;
                if (this.PlotType == CategoryPlotType.Bar)
                {
                    result = ChartType.CategoryBar;
                }
                return result;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating what is the selected grouping.
        /// </summary>
        /// <value>The selected grouping of chart.</value>
        public ChartDataGrouping SelectedGrouping
        {
            get { return this.selectedGrouping; }
            set
            {
                // Only a real change does anything. The notification is raised before the axes
                // receive the new grouping, so handlers run while the four axes still hold the old
                // value.
                if (this.selectedGrouping != value)
                {
                    this.selectedGrouping = value;
                    this.OnPropertyChanged("SelectedGrouping");
                    this.xAxisBottom.SelectedGrouping = value;
                    this.xAxisTop.SelectedGrouping = value;
                    this.yAxisLeft.SelectedGrouping = value;
                    this.yAxisRight.SelectedGrouping = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating what is the plot type.
        /// </summary>
        /// <value>The type of the plot.</value>
        public CategoryPlotType PlotType
        {
            get
            {
                return this.plotType;
            }
            set
            {
                // An unchanged value does nothing. A change rebuilds every plot setting from the
                // data series through InitPlotSettings, which clears the collection first, so
                // per-series styling set earlier is lost.
                if (this.plotType != value)
                {
                    this.plotType = value;
                    this.InitPlotSettings();
                    this.OnPropertyChanged("PlotType");
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the X axis bottom.
        /// </summary>
        /// <value>The X axis bottom.</value>
        public AbscissaAxis XAxisBottom
        {
            get
            {
                return this.xAxisBottom;
            }
            set
            {
                // Replaces the axis without notification and without disposing the old one.
                // CopyCore installs cloned axes this way.
                this.xAxisBottom = value;
            }
        }

        /// <summary>
        /// Gets or sets the X axis Top.
        /// </summary>
        /// <value>The X axis top.</value>
        public AbscissaAxis XAxisTop
        {
            get
            {
                return this.xAxisTop;
            }
            set
            {
                this.xAxisTop = value;
            }
        }

        /// <summary>
        /// Gets or sets the XAxisValueFrom.
        /// </summary>
        /// <value>The XAxisValueFrom.</value>
        public string XAxisValueFrom
        {
            get
            {
                return this.xAxisValueFrom;
            }
            set
            {
                // Only stores the key and notifies. The plotted series and the axis labels change
                // only once InitPlotSettings and InitAxesValues run again.
                if (this.xAxisValueFrom != value)
                {
                    this.xAxisValueFrom = value;
                    this.OnPropertyChanged("XAxisValueFrom");
                }
            }
        }

        /// <summary>
        /// Gets or sets the show XCaption.
        /// </summary>
        /// <value>The showXCaption.</value>
        public AxisDrawingMode ShowXCaption
        {
            get
            {
                return this.showXCaption;
            }

            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                this.showXCaption = value;
                this.OnPropertyChanged("ShowXCaption");
            }
        }

        /// <summary>
        /// Gets or sets the YAxisLeft.
        /// </summary>
        /// <value>The YAxisLeft.</value>
        public OrdinateAxis YAxisLeft
        {
            get
            {
                return this.yAxisLeft;
            }

            set
            {
                this.yAxisLeft = value;
                this.OnPropertyChanged("YAxisLeft");
            }
        }

        /// <summary>
        /// Gets or sets the YAxisRight.
        /// </summary>
        /// <value>The YAxisRight.</value>
        public OrdinateAxis YAxisRight
        {
            get
            {
                return this.yAxisRight;
            }

            set
            {
                this.yAxisRight = value;
                this.OnPropertyChanged("YAxisRight");
            }
        }

        /// <summary>
        /// Gets or sets the barOverlapFactor.
        /// </summary>
        /// <value>The barOverlapFactor.</value>
        public double BarOverlapFactor
        {
            get
            {
                return this.barOverlapFactor;
            }

            set
            {
                // Recomputes every bar rectangle right away with the current layout, before
                // notifying, and does so even for an unchanged value.
                this.barOverlapFactor = value;
                this.CalculatePointsAndRectangles();
                this.OnPropertyChanged("BarOverlapFactor");
            }
        }

        /// <summary>
        /// Gets or sets the barGapFactor.
        /// </summary>
        /// <value>The barGapFactor.</value>
        public double BarGapFactor
        {
            get
            {
                return this.barGapFactor;
            }

            set
            {
                // Like BarOverlapFactor, this recomputes geometry on every assignment before
                // notifying.
                this.barGapFactor = value;
                this.CalculatePointsAndRectangles();
                this.OnPropertyChanged("BarGapFactor");
            }
        }

        /// <summary>
        /// Gets or sets the drawHighBarInBack.
        /// </summary>
        /// <value>The drawHighBarInBack.</value>
        public bool DrawHighBarInBack
        {
            get
            {
                return this.drawHighBarInBack;
            }

            set
            {
                // Chart-level copy of the flag. The drawing code reads the per-series
                // BarPlotSettings.DrawHighBarInBack instead.
                if (this.drawHighBarInBack != value)
                {
                    this.drawHighBarInBack = value;
                    this.OnPropertyChanged("DrawHighBarInBack");
                }
            }
        }

        /// <summary>
        /// Gets or sets the error bars tab changed.
        /// </summary>
        /// <value>The error bars tab changed.</value>
        public int ErrorBarsTabChanged
        {
            get
            {
                return this.errorBarsTabChanged;
            }

            set
            {
                // Read by the error-bar helpers: 0 selects standard deviation, 1 selects standard
                // error.
                if (this.errorBarsTabChanged != value)
                {
                    this.errorBarsTabChanged = value;
                    this.OnPropertyChanged("ErrorBarsTabChanged");
                }
            }
        }

        /// <summary>
        /// Gets the stroke thickness list items.
        /// </summary>
        /// <value>The stroke thickness list items.</value>
        public MetadataListItemCollection StrokeThicknessListItems
        {
            get
            {
                return this.strokeThicknessListItems;
            }
        }

        /// <summary>
        /// Gets or sets the stroke thickness list item.
        /// </summary>
        /// <value>The stroke thickness list item.</value>
        public MetadataListItem StrokeThicknessListItem
        {
            get
            {
                return this.strokeThicknessListItem;
            }

            set
            {
                // A null item is ignored entirely. A non-null Value is unboxed to double and
                // applied through StrokeThickness, so it must hold a boxed double or the cast
                // throws. An item whose Value is null is still stored and notified without
                // changing the thickness.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        this.StrokeThickness = (double)value.Value;
                    }

                    this.strokeThicknessListItem = value;
                    this.OnPropertyChanged("StrokeThicknessListItem");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected text direction.
        /// </summary>
        /// <value>The selected text direction.</value>
        public ValuesTextPosition SelectedTextDirection
        {
            get { return this.selectedTextDirection; }
            set 
            {
                // Notifies on every assignment. SetPropertyCore writes the backing field directly,
                // so that path raises no notification.
                this.selectedTextDirection = value;
                this.OnPropertyChanged("SelectedTextDirection");
            }
        }

        /// <summary>
        /// Gets or sets the line style.
        /// </summary>
        /// <value>The line style.</value>
        public LineDrawStyle LineStyle
        {
            get { return this.lineStyle; }
            set
            {
                this.lineStyle = value;
                this.OnPropertyChanged("LineStyle");
            }
        }

        /// <summary>
        /// Gets or sets the thickness of the stroke.
        /// </summary>
        /// <value>The thickness of the stroke.</value>
        public double StrokeThickness
        {
            get { return this.strokeThickness; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                this.strokeThickness = value; 
                this.OnPropertyChanged("StrokeThickness");
            }
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Re-calculate the scale infos for axes.
        /// </summary>
        public void RecalcScaleInfosForAxes()
        {
            // Has each axis rebuild its scale data. LoadFromXmlCore calls this once all saved axes
            // are restored.
            this.xAxisBottom.RecalcScaleInfo();
            this.xAxisTop.RecalcScaleInfo();
            this.yAxisLeft.RecalcScaleInfo();
            this.yAxisRight.RecalcScaleInfo();
        }
        #endregion

        #region Internal Functions

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; 
        /// <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes the axes and plot settings be disposed only on the first call with
            // disposing true. base.Dispose runs on every call either way.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.xAxisBottom.Dispose();
                    this.XAxisTop.Dispose();
                    this.yAxisLeft.Dispose();
                    this.yAxisRight.Dispose();

                    // Plot settings are disposed together with the chart. The collection may be
                    // null here, unlike in SaveToXmlCore, which iterates it without a check.
                    if (this.ChartPlotSettingsCollection != null)
                    {
                        foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
                        {
                            ps.Dispose();
                        }
                    }
                }

                this.disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Saves to XML core.
        /// </summary>
        /// <param name="st">The little storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Base fields come first, then the chart-level options, one element per plot setting
            // under Plots, and the data series under Data. LoadFromXmlCore reads the same element
            // names, so renaming a key here stops older files from restoring that value.
            base.SaveToXmlCore(st);
            st.SetElementValue("BarGapFactor", this.barGapFactor);
            st.SetElementValue("BarOverlapFactor", this.barOverlapFactor);
            st.SetElementValue("DrawHighBarInBack", this.drawHighBarInBack);
            st.SetElementValue("ErrorBarsTabChanged", this.errorBarsTabChanged);
            st.SetElementValue("LineStyle", this.lineStyle);
            st.SetElementValue("MarkTypeSize", this.markTypeSize);
            st.SetElementValue("SelectedMarkTypeForm", this.selectedMarkTypeForm);
            st.SetElementValue("SelectedTextDirection", this.selectedTextDirection);
            st.SetElementValue("ShowMarker", this.showMarker);
            st.SetElementValue("ShowXCaption", this.showXCaption);
            st.SetElementValue("StrokeThickness", this.strokeThickness);
            st.SetElementValue("XAxisValueFrom", this.xAxisValueFrom);
            st.SetElementValue("SelectedGrouping", this.selectedGrouping);
            st.SetElementValue("PlotType", this.plotType);
            st.SetElementValue("CategoryCount", this.categoryCount);

            // Plot settings collection
            IXStorage plots = st.AddElement("Plots");
            // The plot settings collection must be non-null here; each setting writes its own
            // element into Plots.
            foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
            {
                ps.SaveToXml(plots);
            }

            // Data series collection
            {
                IXStorage dataStorage = st.AddElement("Data");
                // Without a chartable source the Data element is still added, but left empty.
                if (this.Chartable != null)
                {
                    this.Chartable.GetDataSeriesCollection().SaveToXml(dataStorage);
                }
            }
        }

        /// <summary>
        /// Loads from XML storage.
        /// </summary>
        /// <param name="st">The little storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Values go through the public setters, so loading raises notifications. BarGapFactor
            // and BarOverlapFactor also recompute geometry with whatever layout is current at that
            // point.
            base.LoadFromXmlCore(st);
            this.BarGapFactor = st.GetElementValue("BarGapFactor", 0.0);
            this.BarOverlapFactor = st.GetElementValue("BarOverlapFactor", 0.0);
            this.DrawHighBarInBack = st.GetElementValue("DrawHighBarInBack", false);
            this.ErrorBarsTabChanged = st.GetElementValue("ErrorBarsTabChanged", 0);

            // Enums are stored by name and parsed back with a fallback, so a missing or unknown
            // name restores the default given as the last argument.
            this.LineStyle = PropertyConverter.GetEnumFromString<LineDrawStyle>(st.GetElementValue("LineStyle", "Solid"), LineDrawStyle.Solid);
            this.MarkTypeSize = st.GetElementValue("MarkTypeSize", 0);
            this.SelectedMarkTypeForm = PropertyConverter.GetEnumFromString<PointType>(st.GetElementValue("SelectedMarkTypeForm", "Square"), PointType.Square);
            this.SelectedTextDirection = PropertyConverter.GetEnumFromString<ValuesTextPosition>(st.GetElementValue("SelectedTextDirection", "AboveVertical"), ValuesTextPosition.AboveVertical);
            this.ShowMarker = st.GetElementValue("ShowMarker", true);
            this.ShowXCaption = PropertyConverter.GetEnumFromString<AxisDrawingMode>(st.GetElementValue("ShowXCaption", "On"), AxisDrawingMode.On);
            this.StrokeThickness = st.GetElementValue("StrokeThickness", 0.0);
            this.XAxisValueFrom = st.GetElementValue("XAxisValueFrom", string.Empty);
            this.SelectedGrouping = PropertyConverter.GetEnumFromString<ChartDataGrouping>(st.GetElementValue("SelectedGrouping", "Interleaved"), ChartDataGrouping.Interleaved);
            // When this changes the plot type, the setter rebuilds plot settings from any existing
            // series. Those settings are thrown away a few lines below, when the collection is
            // cleared and refilled from the saved Plots element.
            this.PlotType = PropertyConverter.GetEnumFromString<CategoryPlotType>(st.GetElementValue("PlotType", null), CategoryPlotType.Bar);
            // Written straight to the field. The next CalculateInterleaved or CalculateSeparated
            // pass overwrites it.
            this.categoryCount = st.GetElementValue("CategoryCount", 0);

            // PlotsettingCollection
            ChartPlotSettingsCollection.Clear();
            IXStorage plots = st.GetElement("Plots");

            if (plots != null)
            {
                foreach (IXStorage plot in plots.GetElements("PlotSettings"))
                {
                    // A missing ChartType reads as CategoryBar. Any value other than exactly
                    // CategoryBar builds line settings.
                    string chartType = plot.GetElementValue("ChartType", "CategoryBar");

                    if (chartType.Equals("CategoryBar"))
                    {
                        BarPlotSettings bplot = new BarPlotSettings();
                        bplot.LoadFromXml(plot);
                        ChartPlotSettingsCollection.Add(bplot);
                    }
                    else
                    {
                        LinePlotSettings lplot = new LinePlotSettings();
                        lplot.LoadFromXml(plot);
                        ChartPlotSettingsCollection.Add(lplot);
                    }
                }
            }

            // DataSeriesCollection
            if (this.Chartable == null && ChartDataSeriesCollection == null)
            {
                ChartDataSeriesCollection = new DataSeriesCollection();

                IXStorage dataStorage = st.GetElement("Data");
                if (dataStorage != null)
                {
                    ChartDataSeriesCollection.LoadFromXml(dataStorage);
                    ChartableObject cobj = new ChartableObject();
                    for (int i = 0; i < ChartDataSeriesCollection.Count; i++)
                    {
                        cobj.AddDataSeries(ChartDataSeriesCollection[i]);
                    }

                    this.Chartable = cobj;
                    this.DataSource = Chartable;
                }
            }

            // Axes
            {
                // Each axis is restored only if its element exists. Scale info is recalculated
                // once, after all present axes are loaded, and only when the Axes element itself
                // exists.
                IXStorage axes = st.GetElement("Axes");

                if (axes != null)
                {
                    IXStorage ax = axes.GetElement("XAxisBottom");
                    if (ax != null)
                    {
                        xAxisBottom.LoadFromXml(ax);
                    }

                    ax = axes.GetElement("XAxisTop");
                    if (ax != null)
                    {
                        xAxisTop.LoadFromXml(ax);
                    }

                    ax = axes.GetElement("YAxisLeft");
                    if (ax != null)
                    {
                        yAxisLeft.LoadFromXml(ax);
                    }

                    ax = axes.GetElement("YAxisRight");
                    if (ax != null)
                    {
                        yAxisRight.LoadFromXml(ax);
                    }

                    this.RecalcScaleInfosForAxes();
                }
            }
        }

        /// <summary>
        /// Sets the active axis.
        /// </summary>
        /// <param name="axisType">Type of the axis.</param>
        /// <param name="axisLinePosition">The axis line position.</param>
        protected override void SetActiveAxisCore(AxisType axisType, AxisLinePosition axisLinePosition)
        {
            // Maps an axis kind and edge to the matching sensitive area. A pair that matches
            // nothing leaves the current selection unchanged, but a refresh is still requested.
            switch (axisType)
            {
                case AxisType.Abscissa:
                    if (axisLinePosition == AxisLinePosition.Bottom)
                    {
                        this.SelSensitiveArea = ChartSensitiveArea.XAxisBottomArea;
                    }
                    else if (axisLinePosition == AxisLinePosition.Top)
                    {
                        this.SelSensitiveArea = ChartSensitiveArea.XAxisTopArea;
                    }

                    break;
                case AxisType.Ordinate:
                    if (axisLinePosition == AxisLinePosition.Left)
                    {
                        this.SelSensitiveArea = ChartSensitiveArea.YAxisLeftArea;
                    }
                    else if (axisLinePosition == AxisLinePosition.Right)
                    {
                        this.SelSensitiveArea = ChartSensitiveArea.YAxisRightArea;
                    }

                    break;
                default:
                    break;
            }

            this.OnPropertyChanged("NeedRefresh");
        }

        /// <summary>
        /// Subclasses could override this to do the actual drawing.
        /// </summary>
        /// <param name="dc">The drawing context.</param>
        protected override void RenderCore(DrawingContext dc)
        {
            // The frame is drawn before the data check, so an empty chart still shows its
            // background and border.
            this.DrawFrame(dc);

            // Check if we have data to show
            bool hasData = false;
            // Rendering continues only if at least one bar or line setting has items; the loop
            // stops at the first non-empty one.
            foreach (PlotSettings ps in ChartPlotSettingsCollection)
            {
                if (ps.PlotType == CategoryPlotType.Bar)
                {
                    BarPlotSettings bps = (BarPlotSettings)ps;
                    if (bps.Items.Count > 0)
                    {
                        hasData = true;
                        break;
                    }
                    else 
                    {
                        hasData = false;
                    }
                }
                else if (ps.PlotType == CategoryPlotType.Line)
                {
                    LinePlotSettings lps = (LinePlotSettings)ps;
                    if (lps.Items.Count > 0)
                    {
                        hasData = true;
                        break;
                    }
                    else 
                    {
                        hasData = false;
                    }
                }
            }

            if (!hasData)
            {
                return;
            }

            // Axes are drawn before the pan transform is pushed, so the translation applies only
            // to the series drawn below.
            this.DrawAxes(dc);
            
            Rect r = PlottingArea;
            double inflateX = 0.0;
            double inflateY = 0.0;
            // When zoomed out, the clip shrinks by half the lost width on each side: width 400 at
            // ZoomX 0.5 gives inflateX -100 and a clip 200 wide. At ZoomX 1 or more the clip is
            // the plotting area itself.
            if (ZoomX < 1.0)
            {
                inflateX = 0.5 * this.PlottingArea.Width * (ZoomX - 1.0);
            }

            r.Inflate(inflateX, inflateY);
            dc.PushTransform(this.PanTransform);

            if (!r.IsEmpty)
            {
                // The clip is pushed after the pan transform, so it is moved by the negative pan.
                // This keeps it over the plotting area on screen while the content moves.
                r.Offset(-this.PanTransform.X, -this.PanTransform.Y);
            }

            dc.PushClip(new RectangleGeometry(r));
            // Draw paints bars and then lines under both the transform and the clip; the two Pops
            // remove them in reverse order.
            this.Draw(dc);
            dc.Pop();
            dc.Pop();

            // Axis handles are drawn after the pops, outside the clip, using the areas computed in
            // RecalculatesAreaRectangles.
            if (this.SelSensitiveArea == ChartSensitiveArea.XAxisBottomArea)
            {
                dc.DrawGeometry(this.handleBrush, this.handlePen, CreateHandleGeometry(this.xAxisBottomArea, 3, true));
            }
            else if (this.SelSensitiveArea == ChartSensitiveArea.XAxisTopArea)
            {
                dc.DrawGeometry(this.handleBrush, this.handlePen, CreateHandleGeometry(this.xAxisTopArea, 3, true));
            }
            else if (this.SelSensitiveArea == ChartSensitiveArea.YAxisLeftArea)
            {
                dc.DrawGeometry(this.handleBrush, this.handlePen, CreateHandleGeometry(this.yAxisLeftArea, 3, true));
            }
            else if (this.SelSensitiveArea == ChartSensitiveArea.YAxisRightArea)
            {
                dc.DrawGeometry(this.handleBrush, this.handlePen, CreateHandleGeometry(this.yAxisRightArea, 3, true));
            }
            else if (this.SelSensitiveArea == ChartSensitiveArea.SeriesArea)
            {
                // Series handles use the pan transform again, with a clip 2 pixels larger on each
                // side so handles on the edge of the plotting area remain visible.
                dc.PushTransform(this.PanTransform);
                r.Inflate(2, 2);
                dc.PushClip(new RectangleGeometry(r));
                double width = 0;

                // width is the x offset of the current series' slot. In Separate grouping every
                // series, hidden or not, advances it by (axis width + 2 * inflateX) / series
                // count; inflateX is 0 unless zoomed out, so a 600-wide axis with three series
                // steps by 200. Interleaved grouping keeps it at 0.
                foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
                {
                    if (!ps.Visible)
                    {
                        if (this.selectedGrouping == ChartDataGrouping.Separate)
                        {
                            width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflateX) / this.ChartPlotSettingsCollection.Count;
                        }
                        else
                        {
                            width = 0;
                        }
                    }
                    else if (!ps.Selected)
                    {
                        if (this.selectedGrouping == ChartDataGrouping.Separate)
                        {
                            width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflateX) / this.ChartPlotSettingsCollection.Count;
                        }
                        else
                        {
                            width = 0;
                        }
                    }
                    else
                    {
                        // Line series get handles on their markers when markers are shown,
                        // otherwise on their plain points, measured against the y axis the series
                        // is bound to.
                        if (ps.PlotType == CategoryPlotType.Line)
                        {
                            LinePlotSettings lps = ps as LinePlotSettings;
                            if (lps != null)
                            {
                                if (lps.ShowMarker)
                                {
                                    if (lps.Axis == AxisLinePosition.Left)
                                    {
                                        dc.DrawGeometry(this.handleBrush, this.handlePen, lps.GetHandlesGeometryForForm(this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true));
                                    }
                                    else
                                    {
                                        dc.DrawGeometry(this.handleBrush, this.handlePen, lps.GetHandlesGeometryForForm(this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true));
                                    }
                                }
                                else
                                {
                                    if (lps.Axis == AxisLinePosition.Left)
                                    {
                                        dc.DrawGeometry(this.handleBrush, this.handlePen, lps.GetHandlesGeometryForPoint(this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true));
                                    }
                                    else
                                    {
                                        dc.DrawGeometry(this.handleBrush, this.handlePen, lps.GetHandlesGeometryForPoint(this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true));
                                    }
                                }

                                if (this.selectedGrouping == ChartDataGrouping.Separate)
                                {
                                    width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflateX) / this.ChartPlotSettingsCollection.Count;
                                }
                                else
                                {
                                    width = 0;
                                }
                            }
                        }
                        else if (ps.PlotType == CategoryPlotType.Bar)
                        {
                            // With label grouping, labelsCount becomes the number of groups. index
                            // starts at 1 and steps by the offset until it reaches the value
                            // count, so 10 values with offset 3 give 3 groups, and the last group
                            // takes the rest: 3, 3 and 4.
                            int labelsCount = 0;
                            if (this.xAxisLabelsOffset > 1)
                            {
                                if (this.selectedGrouping == ChartDataGrouping.Separate)
                                {
                                    labelsCount = this.xAxisBottom.ScaleInfo.MaxValueCount;

                                    int index = 1;
                                    int count = 0;

                                    while (index < this.xAxisBottom.ScaleInfo.MaxValueCount)
                                    {
                                        index += this.xAxisLabelsOffset;
                                        ++count;
                                    }

                                    labelsCount = Math.Max(count, 1);
                                }
                                else if (this.selectedGrouping == ChartDataGrouping.Interleaved)
                                {
                                    labelsCount = this.categoryCount;

                                    int index = 1;
                                    int count = 0;

                                    while (index < this.categoryCount)
                                    {
                                        index += this.xAxisLabelsOffset;
                                        ++count;
                                    }

                                    labelsCount = Math.Max(count, 1);
                                }
                            }

                            // One handle per bar, or one per label group when grouping is on. All
                            // items of a group share one rectangle from the layout pass, so any
                            // member of the group can carry its handle.
                            GeometryGroup gg = null;
                            BarPlotSettings bps = (BarPlotSettings)ps;
                            int counter = 0;
                            int labelsCountItems = 0;
                            int labelsCountTicks = this.xAxisLabelsOffset;

                            for (int j = 0; j < bps.Items.Count; j++)
                            {
                                BarItem bi = bps.Items[j];

                                // Null and DBNull values get no handle and do not count toward a
                                // group.
                                if (bi.ItemValueY != null && !bi.ItemValueY.GetType().Equals(typeof(DBNull)))
                                {
                                    // The last group absorbs the remainder. With 10 values, offset
                                    // 3 and 3 groups, the third group's size becomes 10 - 2 * 3 =
                                    // 4.
                                    if (labelsCountItems == labelsCount - 1 && this.xAxisLabelsOffset > 1)
                                    {
                                        if (this.selectedGrouping == ChartDataGrouping.Separate)
                                        {
                                            labelsCountTicks = this.xAxisBottom.ScaleInfo.MaxValueCount - labelsCountItems * this.xAxisLabelsOffset;
                                        }
                                        else if (this.selectedGrouping == ChartDataGrouping.Interleaved)
                                        {
                                            labelsCountTicks = this.categoryCount - labelsCountItems * this.xAxisLabelsOffset;
                                        }
                                    }

                                    if (gg == null)
                                    {
                                        gg = new GeometryGroup();
                                    }

                                    if (this.xAxisLabelsOffset > 1)
                                    {
                                        // Items are counted until the group is full. The next item
                                        // closes the group by placing a handle on the group's
                                        // first member, at j minus the group size. j then steps
                                        // back so that item opens the next group. The final item
                                        // closes the last group directly.
                                        if (counter < labelsCountTicks)
                                        {
                                            counter++;
                                            if (j >= bps.Items.Count - 1)
                                            {
                                                labelsCountItems++;
                                                gg.Children.Add(CreateHandleGeometry(bi.ItemRect, 3, false));
                                            }
                                        }
                                        else
                                        {
                                            gg.Children.Add(CreateHandleGeometry(bps.Items[Math.Max(j - labelsCountTicks, 0)].ItemRect, 3, false));
                                            labelsCountTicks = this.xAxisLabelsOffset;
                                            j--;
                                            counter = 0;
                                            labelsCountItems++;
                                        }
                                    }
                                    else
                                    {
                                        gg.Children.Add(CreateHandleGeometry(bi.ItemRect, 3, false));
                                        labelsCountItems++;
                                    }
                                }
                            }

                            if (gg != null)
                            {
                                dc.DrawGeometry(this.handleBrush, this.handlePen, gg);
                            }
                        }
                    }
                }

                dc.Pop();
                dc.Pop();
            }
        }

        /// <summary>
        /// Processes the chartable object.
        /// </summary>
        protected override void ProcessChartableDataCore()
        {
            // Nothing happens without a chartable source. The order matters: plot settings are
            // built from the series, the axes read those settings for their values, and the ticks
            // are computed from those axis values.
            if (this.Chartable == null)
            {
                return;
            }

            this.ChartDataSeriesCollection = this.Chartable.GetDataSeriesCollection();
            this.InitPlotSettings();
            this.InitAxesValues();
            this.UpdateAxesTicks();
        }

        /// <summary>
        /// Updates the chart legend.
        /// </summary>
        /// <returns>
        /// legend width.
        /// </returns>
        protected override double UpdateChartLegendCore()
        {
            // Returns 0 when there are no plot settings; otherwise returns the width reported by
            // the legend container.
            if (this.ChartPlotSettingsCollection == null || this.ChartPlotSettingsCollection.Count == 0)
            {
                return 0.0;
            }

            List<string> series = new List<string>();
            List<string> keys = new List<string>();
            List<Brush> colors = new List<Brush>();

            for (int i = 0; i < this.ChartPlotSettingsCollection.Count; i++)
            {
                PlotSettings ps = this.ChartPlotSettingsCollection[i];
                if (ps != null)
                {
                    // Settings without a name are left out of the legend.
                    if (ps.Name != null)
                    {
                        series.Add(ps.Name);
                        keys.Add(ps.Key);
                        colors.Add(ps.SeriesColor);
                    }
                }
            }

            return LegendContainer.Init(series, colors);
        }

        /// <summary>
        /// Gets the property core.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>
        /// The property.
        /// </returns>
        protected override object GetPropertyCore(string propertyName)
        {
            // The bottom x axis is asked first, and the left y axis only when it returns null. The
            // top and right axes are never asked.
            object result = null;
            result = this.xAxisBottom.GetProperty(propertyName);
            if (result == null)
            {
                result = this.yAxisLeft.GetProperty(propertyName);
            }

            return result;
        }

        /// <summary>
        /// Sets the property core.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        protected override void SetPropertyCore(string propertyName, object value)
        {
            // Every property is first offered to all plot settings, then to the chart-level
            // options below. Unknown names are ignored, and a value of the wrong type makes its
            // cast throw.
            if (this.ChartPlotSettingsCollection != null)
            {
                this.ChartPlotSettingsCollection.SetProperty(propertyName, value);
            }

            switch (propertyName)
            {
                case "XAxisValueFrom":
                    this.XAxisValueFrom = (string)value;
                    break;
                // The key SelectedDataGrouping maps to the SelectedGrouping property.
                case "SelectedDataGrouping":
                    this.SelectedGrouping = (ChartDataGrouping)value;
                    break;
                case "ShowMarker":
                    this.ShowMarker = (bool)value;
                    break;
                case "MarkTypeSize":
                    this.MarkTypeSize = (int)value;
                    break;
                case "SelectedMarkTypeForm":
                    this.SelectedMarkTypeForm = (PointType)value;
                    break;
                case "LineStyle":
                    this.LineStyle = (LineDrawStyle)value;
                    break;
                case "StrokeThickness":
                    this.StrokeThickness = (double)value;
                    break;
                case "BarOverlapFactor":
                    this.BarOverlapFactor = (double)value;
                    break;
                case "BarGapFactor":
                    this.BarGapFactor = (double)value;
                    break;
                case "IsCustom":
                    IsCustom = (bool)value;
                    break;
                case "SelectedTextDirection":
                    // Writes the field directly, so no notification is raised for this key.
                    this.selectedTextDirection = (ValuesTextPosition)value;
                    break;
                case "DrawHighBarInBack":
                    this.DrawHighBarInBack = (bool)value;
                    break;
                case "ErrorBarsTabChanged":
                    this.ErrorBarsTabChanged = (int)value;
                    break;
                case "StrokeThicknessListItem":
                    this.StrokeThicknessListItem = (MetadataListItem)value;
                    break;
                case "SeriesColor":
                    // A colour goes to every series, except when the series area is selected; then
                    // only the selected series change.
                    foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
                    {
                        if (this.SelSensitiveArea != ChartSensitiveArea.SeriesArea ||
                            (this.SelSensitiveArea == ChartSensitiveArea.SeriesArea && ps.Selected == true))
                        {
                            ps.SeriesColor = (Brush)value;
                        }
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the axis property core.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="position">The position.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="values">The values.</param>
        protected override void SetAxisPropertyCore(AxisType type, AxisLinePosition position, string propertyName, object[] values)
        {
            // Routes the property to one axis chosen by kind and edge. Other combinations are
            // ignored.
            switch (type)
            {
                case AxisType.Abscissa:
                    if (position == AxisLinePosition.Bottom)
                    {
                        this.xAxisBottom.SetProperty(propertyName, values);
                    }
                    else if (position == AxisLinePosition.Top)
                    {
                        this.xAxisTop.SetProperty(propertyName, values);
                    }

                    break;
                case AxisType.Ordinate:
                    if (position == AxisLinePosition.Left)
                    {
                        this.yAxisLeft.SetProperty(propertyName, values);
                    }
                    else if (position == AxisLinePosition.Right)
                    {
                        this.yAxisRight.SetProperty(propertyName, values);
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the child rectangles core.
        /// </summary>
        protected override void UpdateChildRectanglesCore()
        {
            // Calculate the maximum size of the elements to display
            if (this.ChartArea.IsEmpty)
            {
                // No layout happens until the chart has an area.
                return;
            }

            // Save the last size of graphics
            double oldWidth = this.PlottingArea.Width;
            double oldHeight = this.PlottingArea.Height;

            // Layout runs twice around the tick update. The first pass sizes the plotting area,
            // ticks are computed for that size, and the second pass sizes the axes again with
            // those ticks.
            this.RecalculatesAreaRectangles();
            this.UpdateAxesTicks();
            this.RecalculatesAreaRectangles();
            // Pan is rescaled in proportion to the size change only when both the old and the new
            // sizes are nonzero. For example, a width change from 400 to 800 turns PanX -100 into
            // -200. Each direction is adjusted only while its zoom is not 1.
            if (oldWidth != 0 && oldHeight != 0)
            {
                // Calculate the zoom ratios
                if (this.PlottingArea.Width != 0 && this.PlottingArea.Height != 0)
                {
                    double widthFactor = this.PlottingArea.Width / oldWidth;
                    double heightFactor = this.PlottingArea.Height / oldHeight;

                    // Adjust the pan to the new zoom level
                    double newPanX = this.PanTransform.X * widthFactor;
                    double newPanY = this.PanTransform.Y * heightFactor;

                    if (!double.IsNaN(newPanX) && this.PanTransform.X != newPanX && !double.IsNaN(this.PanTransform.X) && this.ZoomX != 1)
                    {
                        this.PanTransform.X = newPanX;
                        // ProcessPanning with a zero delta re-applies the adjusted pan through the
                        // base chart's panning logic without moving it further.
                        this.ProcessPanning(0, 0);
                    }

                    if (!double.IsNaN(newPanY) && this.PanTransform.Y != newPanY && !double.IsNaN(this.PanTransform.Y) && this.ZoomY != 1)
                    {
                        this.PanTransform.Y = newPanY;
                        this.ProcessPanning(0, 0);
                    }
                }
            }

            // Ticks and item geometry are refreshed last, after any pan change.
            this.UpdateAxesTicks();
            this.CalculatePointsAndRectangles();
        }
        #endregion

        #region Interaction
        /// <summary>
        /// Processes the hit test core.
        /// </summary>
        /// <param name="pt">The pt.</param>
        /// <param name="pressedKey">The pressed key.</param>
        /// <returns>
        /// The <c>ChartSensitiveArea</c>.
        /// </returns>
        protected override ChartSensitiveArea ProcessHitTestCore(Point pt, Key pressedKey)
        {
            // Hit-testing works only in Select mode; every other mode reports None.
            if (this.OpMode != ChartOperationModes.Select)
            {
                return ChartSensitiveArea.None;
            }

            ChartSensitiveArea result = ChartSensitiveArea.None;
            RectangleGeometry rcXBot = new RectangleGeometry(this.xAxisBottomArea);
            RectangleGeometry rcXTop = new RectangleGeometry(this.xAxisTopArea);
            RectangleGeometry rcYLeft = new RectangleGeometry(this.yAxisLeftArea);
            RectangleGeometry rcYRight = new RectangleGeometry(this.yAxisRightArea);
            RectangleGeometry rcSeries = new RectangleGeometry(this.PlottingArea);
            // A 1x1 probe centred on the pointer is tested against the axis areas in a fixed
            // order: bottom, top, left, right, then the plotting area. The first match wins and is
            // reported through OnSelectionChanged.
            Rect rr = new Rect(pt.X - 0.5, pt.Y - 0.5, 1.0, 1.0);

            RectangleGeometry rHit = new RectangleGeometry(rr);
            if (rcXBot.FillContainsWithDetail(rHit) != IntersectionDetail.Empty)
            {
                result = ChartSensitiveArea.XAxisBottomArea;
                this.OnSelectionChanged(result, this.XAxisBottom, pressedKey);
            }
            else if (rcXTop.FillContainsWithDetail(rHit) != IntersectionDetail.Empty)
            {
                result = ChartSensitiveArea.XAxisTopArea;
                this.OnSelectionChanged(result, this.XAxisTop, pressedKey);
            }
            else if (rcYLeft.FillContainsWithDetail(rHit) != IntersectionDetail.Empty)
            {
                result = ChartSensitiveArea.YAxisLeftArea;
                this.OnSelectionChanged(result, this.YAxisLeft, pressedKey);
            }
            else if (rcYRight.FillContainsWithDetail(rHit) != IntersectionDetail.Empty)
            {
                result = ChartSensitiveArea.YAxisRightArea;
                this.OnSelectionChanged(result, this.YAxisRight, pressedKey);
            }
            else if (rcSeries.FillContainsWithDetail(rHit) != IntersectionDetail.Empty)
            {
                bool isSelected = false;
                PlotSettings psSelected = null;
                double width = 0;
                // axis width + 2 * inflate equals ZoomX times the axis width, the zoomed span
                // divided among series in Separate grouping. A 600-wide axis at ZoomX 2 with three
                // series steps by 400.
                double inflate = 0.5 * this.xAxisBottom.BoundingRect.Width * (ZoomX - 1.0);

                for (int i = 0; i < this.ChartPlotSettingsCollection.Count; i++)
                {
                    PlotSettings ps = this.ChartPlotSettingsCollection[i];
                    // Hidden series only advance the slot offset; they cannot be hit.
                    if (!ps.Visible)
                    {
                        if (this.selectedGrouping == ChartDataGrouping.Separate)
                        {
                            width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflate) / this.ChartPlotSettingsCollection.Count;
                        }
                        else
                        {
                            width = 0;
                        }
                    }
                    else
                    {
                        // Series are tested with a 2x2 probe anchored at the pointer rather than
                        // centred on it.
                        Rect r = new Rect(pt.X, pt.Y, 2, 2);
                        RectangleGeometry rHit2 = new RectangleGeometry(r);

                        if (ps.PlotType == CategoryPlotType.Line)
                        {
                            LinePlotSettings lps = (LinePlotSettings)(object)ps;

                            Geometry geo = null;

                            if (lps.ShowMarker)
                            {
                                if (lps.Axis == AxisLinePosition.Left)
                                {
                                    geo = lps.GetLinesAndMarkersGeometry(this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true);
                                }
                                else
                                {
                                    geo = lps.GetLinesAndMarkersGeometry(this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true);
                                }
                            }
                            else
                            {
                                if (lps.Axis == AxisLinePosition.Left)
                                {
                                    geo = lps.GetLinesGeometry(this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true);
                                }
                                else
                                {
                                    geo = lps.GetLinesGeometry(this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true);
                                }
                            }

                            // Series geometry is built in unpanned coordinates, so the pan
                            // transform is attached before it is tested against the screen-space
                            // probe.
                            if (this.PanTransform != null && geo != null)
                            {
                                geo.Transform = this.PanTransform;
                            }

                            // Create the transparent pen and decide whether hit area is too small.
                            if (geo != null && rHit2.FillContainsWithDetail(geo.GetWidenedPathGeometry(new Pen(lps.SeriesColor, lps.StrokeThickness + 2.0))) != IntersectionDetail.Empty)
                            {
                                // The first visible series hit, in collection order, is selected
                                // and the search stops.
                                psSelected = ps;
                                isSelected = true;
                                break;
                            }
                        }
                        else if (ps.PlotType == CategoryPlotType.Bar)
                        {
                            BarPlotSettings bps = (BarPlotSettings)(object)ps;

                            Geometry geo = bps.GetBarsGeometry();

                            if (geo != null && this.PanTransform != null)
                            {
                                geo.Transform = this.PanTransform;
                            }

                            // FillContainsWithDetail tests the probe against the bars' geometry
                            // built in the layout pass.
                            IntersectionDetail hitDetail = rHit2.FillContainsWithDetail(geo);
                            if (hitDetail != IntersectionDetail.Empty)
                            {
                                psSelected = ps;
                                isSelected = true;
                                break;
                            }
                        }

                        if (this.selectedGrouping == ChartDataGrouping.Separate)
                        {
                            width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflate) / this.ChartPlotSettingsCollection.Count;
                        }
                        else
                        {
                            width = 0;
                        }
                    }
                }

                // A hit marks the series selected and reports SeriesArea. A miss inside the
                // plotting area reports None with a null object. This code does not clear the
                // Selected flag of other series.
                if (isSelected && psSelected != null)
                {
                    psSelected.Selected = true;
                    result = ChartSensitiveArea.SeriesArea;
                    this.OnSelectionChanged(result, psSelected, pressedKey);
                }
                else
                {
                    result = ChartSensitiveArea.None;
                    this.OnSelectionChanged(result, null, pressedKey);
                }
            }
            else
            {
                result = ChartSensitiveArea.None;
                this.OnSelectionChanged(result, null, pressedKey);
            }

            return result;
        }

        /// <summary>
        /// Process the mouse move event for the chart.
        /// </summary>
        /// <param name="pt">The point.</param>
        /// <returns>
        /// The sensitive area.
        /// </returns>
        protected override ChartSensitiveArea ProcessMouseMoveCore(Point pt)
        {
            // Mouse movement never changes the sensitive area in this chart.
            return ChartSensitiveArea.None;
        }

        /// <summary>
        /// Processes the zoom rectangle while moving the mouse core.
        /// </summary>
        /// <param name="pointBegin">The point begin.</param>
        /// <param name="pointEnd">The point end.</param>
        /// <returns>The value; returns true if it generates one, false otherwise.</returns>
        protected override bool ProcessMoveWhileZoomRectangleCore(Point pointBegin, Point pointEnd)
        {
            // The drag corners are sorted and clamped to the plotting area. Dragging from (500,10)
            // to (100,300) over a plotting area from (50,20) to (450,280) gives a zoom rectangle
            // from (100,20) to (450,280). The result is always true.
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

            if (x1 < this.PlottingArea.Left)
            {
                Rect r = this.PlottingArea;
                x1 = r.Left;
            }

            if (y1 < this.PlottingArea.Top)
            {
                Rect r = this.PlottingArea;
                y1 = r.Top;
            }

            if (x2 > this.PlottingArea.Right)
            {
                Rect r = this.PlottingArea;
                x2 = r.Right;
            }

            if (y2 > this.PlottingArea.Bottom)
            {
                y2 = this.PlottingArea.Bottom;
            }

            this.ZoomRect = new Rect(x1, y1, Math.Max(x2 - x1, 0), Math.Max(y2 - y1, 0));

            return true;
        }

        /// <summary>
        /// Begins the zoom rectangle core.
        /// </summary>
        /// <param name="pt">The pt.</param>
        protected override void BeginZoomRectangleCore(Point pt)
        {
            if (!this.PlottingArea.Contains(pt))
            {
                return;
            }
        }

        /// <summary>
        /// Process ending the zoom rectangle core.
        /// </summary>
        /// <param name="pt">The point.</param>
        /// <param name="zoomRect">The zoom rectangle.</param>
        protected override void ProcessZoomRectangleCore(Point pt, Rect zoomRect)
        {
            // Nothing happens without plot settings or with an empty rectangle.
            if (this.ChartPlotSettingsCollection.Count == 0 || zoomRect.IsEmpty)
            {
                return;
            }
            
            Rect rZoom = zoomRect;
            // The rectangle grows by 1 pixel on each side before the ratios are taken: a 98x73
            // drag over a 400x300 plotting area becomes 100x75 and gives factors of 4 and 4.
            rZoom.Inflate(1.0, 1.0);

            double widthFactor = this.PlottingArea.Width / rZoom.Width;
            double heightFactor = this.PlottingArea.Height / rZoom.Height;

            Point centerChartRect = new Point(this.PlottingArea.Left + this.PlottingArea.Width / 2.0, this.PlottingArea.Top + this.PlottingArea.Height / 2.0);

            // The centre of the zoom rectangle is moved into unpanned coordinates by subtracting
            // the current pan.
            Point centerZoomRect = new Point(rZoom.Left - this.PanTransform.X + rZoom.Width / 2.0, rZoom.Top - this.PanTransform.Y + rZoom.Height / 2.0);

            double deltaX = centerChartRect.X - centerZoomRect.X;
            double deltaY = centerChartRect.Y - centerZoomRect.Y;

            // The centre offset is divided by the old zoom and then multiplied by the new zoom, so
            // it scales with the magnification: an offset of 50 at zoom 1 becomes 200 at zoom 4.
            deltaX /= this.ZoomX;
            deltaY /= this.ZoomY;

            // The new zoom is the old zoom times the factor, so successive rectangle zooms
            // compound. The axes are told about it before the pan is re-applied.
            this.SetZoom(this.ZoomX * widthFactor, this.ZoomY * heightFactor);
            this.ProcessZoomChangedCore();

            deltaX *= this.ZoomX;
            deltaY *= this.ZoomY;

            // The pan is reset and then applied as one delta derived from the scaled centre
            // offset.
            this.PanTransform.X = 0;
            this.PanTransform.Y = 0;
            this.ProcessPanning(deltaX, deltaY);
            this.IsDirty = true;
        }

        /// <summary>
        /// Ends the zoom rectangle core.
        /// </summary>
        /// <param name="pt">The point.</param>
        protected override void EndZoomRectangleCore(Point pt)
        {
            // Ending with the pointer inside the plotting area resets both zoom factors to 1;
            // outside it, nothing changes.
            if (!this.PlottingArea.Contains(pt))
            {
                return;
            }

            this.SetZoom(1.0, 1.0);
            this.IsDirty = true;
        }

        /// <summary>
        /// Processes the pan core.
        /// </summary>
        /// <param name="panTransform">The pan transform.</param>
        protected override void ProcessPanCore(TranslateTransform panTransform)
        {
            // Y axes receive the vertical pan and x axes the horizontal pan.
            this.yAxisLeft.ProcessPanChanged(panTransform.Y);
            this.yAxisRight.ProcessPanChanged(panTransform.Y);
            this.xAxisBottom.ProcessPanChanged(panTransform.X);
            this.xAxisTop.ProcessPanChanged(panTransform.X);
        }

        /// <summary>
        /// Processes the zoom changed core.
        /// </summary>
        protected override void ProcessZoomChangedCore()
        {
            // Every axis receives both zoom factors.
            this.yAxisLeft.ProcessZoomChanged(this.ZoomX, this.ZoomY);
            this.yAxisRight.ProcessZoomChanged(this.ZoomX, this.ZoomY);
            this.xAxisBottom.ProcessZoomChanged(this.ZoomX, this.ZoomY);
            this.xAxisTop.ProcessZoomChanged(this.ZoomX, this.ZoomY);
        }
        #endregion

        /// <summary>
        /// Initializes from plot settings collection core.
        /// </summary>
        /// <param name="p">The plot settings collection.</param>
        protected override void InitFromPlotSettingsCollectionCore(PlotSettingsCollection p)
        {
            // Copies styling from another chart's settings p onto this chart's settings, matched
            // by key. Settings whose key is absent from p stay as they are. Nothing happens unless
            // p is non-empty and its first entry is a category chart setting.
            PlotSettingsCollection psc = this.ChartPlotSettingsCollection;

            /* sorted gets firstPlotSettingsCollection elements are according
             * to orderd from old chart  */
            if (p != null && p.Count != 0)
            {
                if (p[0].ChartType == ChartType.CategoryLine || p[0].ChartType == ChartType.CategoryBar)
                {
                    for (int k = 0; k < psc.Count(); ++k)
                    {
                        PlotSettings ps = psc[k];
                        string key = ps.Key;

                        BarPlotSettings barSettings = null;
                        LinePlotSettings lineSettings = null;

                        if (p.Contains(key))
                        {
                            PlotSettings psComp = p[key];

                            // When the kinds differ, the setting at index k is replaced by a
                            // converted bar or line setting, so the copy below has a target of the
                            // right type.
                            if (ps.PlotType != psComp.PlotType)
                            {
                                if (psComp.PlotType == CategoryPlotType.Bar)
                                {
                                    lineSettings = (LinePlotSettings)(object)ps;
                                    barSettings = new BarPlotSettings();
                                    barSettings.CopyPropertiesFromLine(lineSettings, k);
                                    psc.RemoveAt(k);
                                    psc.Insert(k, barSettings);
                                }
                                else
                                {
                                    barSettings = (BarPlotSettings)(object)ps;
                                    lineSettings = new LinePlotSettings();
                                    lineSettings.CopyPropertiesFromBar(barSettings);
                                    psc.RemoveAt(k);
                                    psc.Insert(k, lineSettings);
                                }
                            }
                            else
                            {
                                if (ps.PlotType == CategoryPlotType.Line)
                                {
                                    lineSettings = (LinePlotSettings)(object)ps;
                                }
                                else
                                {
                                    barSettings = (BarPlotSettings)(object)ps;
                                }
                            }

                            // The options listed here come from the matching source setting. Key,
                            // name and items are not assigned here, so the data stays this chart's
                            // own.
                            if (psComp.PlotType == CategoryPlotType.Line)
                            {
                                LinePlotSettings linePsComp = (LinePlotSettings)(object)psComp;
                                lineSettings.StrokeThickness = linePsComp.StrokeThickness;
                                lineSettings.MarkTypeSize = linePsComp.MarkTypeSize;
                                lineSettings.ShowMarker = linePsComp.ShowMarker;
                                lineSettings.ShowMarkerType = linePsComp.ShowMarkerType;
                                lineSettings.ShowCaption = linePsComp.ShowCaption;
                                lineSettings.LineStyle = linePsComp.LineStyle;
                                lineSettings.SelectedMarkTypeForm = linePsComp.SelectedMarkTypeForm;
                                lineSettings.LineFillStyle = linePsComp.LineFillStyle;
                                lineSettings.StDev = linePsComp.StDev;
                                lineSettings.ErrorBars = linePsComp.ErrorBars;
                                lineSettings.SourceForValuesStDev = linePsComp.SourceForValuesStDev;
                                lineSettings.SourceForValuesErrBars = linePsComp.SourceForValuesErrBars;
                                lineSettings.StDevValue = linePsComp.StDevValue;
                                lineSettings.ErrorBarsValue = linePsComp.ErrorBarsValue;
                                lineSettings.StDevLineColor = linePsComp.StDevLineColor;
                                lineSettings.StErrLineColor = linePsComp.StErrLineColor;
                                lineSettings.StDevBarsWithCaps = linePsComp.StDevBarsWithCaps;
                                lineSettings.StErrBarsWithCaps = linePsComp.StErrBarsWithCaps;
                                lineSettings.ErrorBarsTabChanged = linePsComp.ErrorBarsTabChanged;
                                lineSettings.StrokeThicknessListItem = linePsComp.StrokeThicknessListItem;
                                lineSettings.StDevStrokeThicknessListItem = linePsComp.StDevStrokeThicknessListItem;
                                lineSettings.StErrStrokeThicknessListItem = linePsComp.StErrStrokeThicknessListItem;
                                lineSettings.StDevStrokeThickness = linePsComp.StDevStrokeThickness;
                                lineSettings.StErrStrokeThickness = linePsComp.StErrStrokeThickness;
                            }
                            else
                            {
                                BarPlotSettings barPsComp = (BarPlotSettings)(object)psComp;
                                barSettings.BorderStyle = barPsComp.BorderStyle;
                                barSettings.DrawHighBarInBack = barPsComp.DrawHighBarInBack;
                                barSettings.BarOverlapFactor = barPsComp.BarOverlapFactor;
                                barSettings.BarGapFactor = barPsComp.BarGapFactor;
                                barSettings.BarFillStyle = barPsComp.BarFillStyle;
                                barSettings.StrokeThickness = barPsComp.StrokeThickness;
                                barSettings.StDev = barPsComp.StDev;
                                barSettings.ErrorBars = barPsComp.ErrorBars;
                                barSettings.SourceForValuesStDev = barPsComp.SourceForValuesStDev;
                                barSettings.SourceForValuesErrBars = barPsComp.SourceForValuesErrBars;
                                barSettings.StDevValue = barPsComp.StDevValue;
                                barSettings.ErrorBarsValue = barPsComp.ErrorBarsValue;
                                barSettings.StDevLineColor = barPsComp.StDevLineColor;
                                barSettings.StErrLineColor = barPsComp.StErrLineColor;
                                barSettings.StDevBarsWithCaps = barPsComp.StDevBarsWithCaps;
                                barSettings.StErrBarsWithCaps = barPsComp.StErrBarsWithCaps;
                                barSettings.ErrorBarsTabChanged = barPsComp.ErrorBarsTabChanged;
                                barSettings.StrokeThicknessListItem = barPsComp.StrokeThicknessListItem;
                                barSettings.StDevStrokeThicknessListItem = barPsComp.StDevStrokeThicknessListItem;
                                barSettings.StErrStrokeThicknessListItem = barPsComp.StErrStrokeThicknessListItem;
                                barSettings.StDevStrokeThickness = barPsComp.StDevStrokeThickness;
                                barSettings.StErrStrokeThickness = barPsComp.StErrStrokeThickness;
                            }
                        }
                    }

                    // The series that feeds the category labels lends its unit format to the
                    // bottom axis. Its name also becomes the bottom caption when the caption is
                    // shown.
                    if (p.Contains(this.XAxisValueFrom))
                    {
                        PlotSettings psComp = p[this.XAxisValueFrom];
                        if (psComp != null)
                        {
                            string axisUnit = psComp.UnitFormat;
                            this.xAxisBottom.AxisUnitFormat = axisUnit;

                            if (this.xAxisBottom.AxisCaption)
                            {
                                this.xAxisBottom.AxisCaptionText = psComp.Name;
                            }
                        }
                    }

                    // DataChanged is raised once, after all settings are merged.
                    this.OnPropertyChanged("DataChanged");
                }
            }
        }

        /// <summary>
        /// Copies the core.
        /// </summary>
        /// <param name="c">The clone parameter</param>
        protected override void CopyCore(ref Chart c)
        {
            // The ref parameter is replaced by a new chart with an empty area. base.CopyCore then
            // copies the shared chart fields into it before the category-specific values below are
            // set.
            c = new CategoryChart(Rect.Empty);

            // Now copy the content
            CategoryChart ch = c as CategoryChart;

            // General properties
            base.CopyCore(ref c);

            // Specified properties
            ch.BarGapFactor = this.BarGapFactor;
            ch.BarOverlapFactor = this.BarOverlapFactor;
            ch.DrawHighBarInBack = this.DrawHighBarInBack;  
            ch.ErrorBarsTabChanged = this.ErrorBarsTabChanged;
            ch.LineStyle = this.LineStyle;
            ch.MarkTypeSize = this.MarkTypeSize;
            ch.SelectedMarkTypeForm = this.SelectedMarkTypeForm;
            ch.SelectedTextDirection = this.SelectedTextDirection;
            ch.ShowMarker = this.ShowMarker;
            ch.ShowXCaption = this.ShowXCaption;
            ch.StrokeThickness = this.StrokeThickness;
            // Assigning these fields directly bypasses the setters, so copying plotType does not
            // rebuild plot settings and copying selectedGrouping does not notify or touch the
            // axes.
            ch.xAxisValueFrom = this.xAxisValueFrom;
            ch.plotType = this.plotType;
            ch.selectedGrouping = this.selectedGrouping;
            ch.categoryCount = this.categoryCount;

            // Each data series is cloned into a new collection, so the copy holds its own series
            // objects.
            ch.ChartDataSeriesCollection = new DataSeriesCollection();

            // DataSeriesCollection
            if (this.ChartDataSeriesCollection != null && this.ChartDataSeriesCollection.Count > 0)
            {
                foreach (DataSeries ds in this.ChartDataSeriesCollection)
                {
                    DataSeries dse = ds.Clone() as DataSeries;
                    ch.ChartDataSeriesCollection.Add(dse);
                }
            }

            ch.ChartPlotSettingsCollection = new PlotSettingsCollection();

            // ChartPlotSettingsCollection
            if (this.ChartPlotSettingsCollection != null && this.ChartPlotSettingsCollection.Count > 0)
            {
                // When plot settings exist, the clones keep all per-series styling and only the
                // axis values are rebuilt from them. Otherwise the copy builds everything from its
                // chartable data.
                ch.XAxisBottom = this.XAxisBottom.Clone() as AbscissaAxis;
                ch.XAxisTop = this.XAxisTop.Clone() as AbscissaAxis;
                ch.YAxisLeft = this.YAxisLeft.Clone() as OrdinateAxis;
                ch.YAxisRight = this.YAxisRight.Clone() as OrdinateAxis;

                foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
                {
                    PlotSettings pse = ps.Clone() as PlotSettings;
                    ch.ChartPlotSettingsCollection.Add(pse);
                }

                ch.InitAxesValues();
            }
            else
            {
                ch.XAxisBottom = this.XAxisBottom.Clone() as AbscissaAxis;
                ch.XAxisTop = this.XAxisTop.Clone() as AbscissaAxis;
                ch.YAxisLeft = this.YAxisLeft.Clone() as OrdinateAxis;
                ch.YAxisRight = this.YAxisRight.Clone() as OrdinateAxis;
                ch.ProcessChartableData();
            }

            /* Do not copy Pan transform - this allows the user to move any of the copied charts independently */

            ch.UpdateChildRectanglesCore();
        }

        #region Private helper functions
        /// <summary>
        /// Gets or sets a value indicating whether [show marker].
        /// </summary>
        /// <value><c>true</c> if [show marker]; otherwise, <c>false</c>.</value>
        private bool ShowMarker
        {
            // Private option set through SetPropertyCore, loading and copying. The drawing code
            // reads each LinePlotSettings' own ShowMarker instead.
            get
            {
                return this.showMarker;
            }

            set
            {
                if (this.showMarker != value)
                {
                    this.showMarker = value;
                    this.OnPropertyChanged("ShowMarker");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected mark.
        /// </summary>
        private PointType SelectedMarkTypeForm
        {
            get
            {
                return this.selectedMarkTypeForm;
            }

            set
            {
                // Notifies only on a real change.
                if (this.selectedMarkTypeForm != value)
                {
                    this.selectedMarkTypeForm = value;
                    this.OnPropertyChanged("SelectedMarkTypeForm");
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the mark type.
        /// </summary>
        /// <value>The size of the mark type.</value>
        private int MarkTypeSize
        {
            get
            {
                return this.markTypeSize;
            }

            set
            {
                // Notifies only on a real change; the value is persisted and copied with the
                // chart.
                if (this.markTypeSize != value)
                {
                    this.markTypeSize = value;
                    this.OnPropertyChanged("MarkTypeSize");
                }
            }
        }

        /// <summary>
        /// Sort the rectangles.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
        private static void HeapSort(ref List<BarItem> items, bool isAscending)
        {
            // Sorts in place as a heap sort. BuildHeap arranges the list; then each pass moves the
            // root to the end of a shrinking range and sifts the displaced item down from the
            // root. With isAscending false the heap keeps the smallest value at the root, so the
            // list ends largest first; true gives smallest first.
            int length = items.Count;
            CategoryChart.BuildHeap(ref items, isAscending);

            for (int i = length - 1; i >= 1; i--)
            {
                // The root moves to position i, and the item that was at i is sifted down over
                // positions 0..i-1.
                BarItem tmp = items[i];
                items[i] = items[0];
                CategoryChart.InsertSpecial(tmp, ref items, 0, i - 1, isAscending);
            }
        }

        /// <summary>
        /// Builds the heap.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
        private static void BuildHeap(ref List<BarItem> items, bool isAscending)
        {
            int length = items.Count;
            // Sifting starts at the last parent, (length - 2) / 2, and walks back to the root: six
            // items start at index 2. Lists of 0 or 1 items need no work.
            for (int i = (length - 2) / 2; i >= 0; i--)
            {
                CategoryChart.InsertSpecial(items[i], ref items, i, length - 1, isAscending);
            }
        }

        /// <summary>
        /// Sort the rectangles.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="heap">The heap.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
        private static void InsertSpecial(BarItem x, ref List<BarItem> heap, int start, int end, bool isAscending)
        {
            // Sifts x down from start, moving the preferred child up until x fits, then writes x
            // into the final hole. DBNull values are never compared: a DBNull x or child only
            // advances the child index, so a DBNull x ends up at start.
            int child = 2 * start + 1;
            while (child <= end)
            {
                if (x.ItemValueY.GetType().Equals(typeof(DBNull)))
                {
                    child++;
                    continue;
                }

                if (heap[child].ItemValueY.GetType().Equals(typeof(DBNull)))
                {
                    child++;
                    continue;
                }

                if (child < end && heap[child + 1].ItemValueY.GetType().Equals(typeof(DBNull)))
                {
                    child++;
                    continue;
                }

                // A value that fails to convert is treated as 0 in the comparisons.
                double child1Value = 0;
                
                try
                {
                    child1Value = ChartValuesConverters.ObjectToDouble(heap[child].ItemValueY);
                }
                catch
                {
                }

                double xValue = 0;

                try
                {
                    xValue = ChartValuesConverters.ObjectToDouble(x.ItemValueY);
                }
                catch
                { 
                }
            
                // Ascending keeps a max-heap: the larger child is preferred, and x stops sinking
                // once it is greater than the compared child value.
                if (isAscending)
                {
                    if (child < end)
                    {
                        double child2Value = 0;
                        try
                        {
                            child2Value = ChartValuesConverters.ObjectToDouble(heap[child + 1].ItemValueY);
                        }
                        catch
                        {
                        }
    
                        if (child1Value < child2Value)
                        {
                            child++;
                        }
                    }

                    if (xValue > child1Value)
                    {
                        break;
                    }
    
                    heap[start] = heap[child];
                    start = child;
                    child = 2 * start + 1;
                }
                else
                {
                    // Descending keeps a min-heap: the smaller child is preferred and its value
                    // used, and x stops once it is smaller. Equal values keep sinking.
                    if (child < end)
                    {
                        double child2Value = 0;

                        try
                        {
                            child2Value = ChartValuesConverters.ObjectToDouble(heap[child + 1].ItemValueY);
                        }
                        catch
                        {
                        }

                        if (child1Value > child2Value)
                        {
                            child++;
                            child1Value = child2Value;
                        }
                    }

                    if (xValue < child1Value)
                    {
                        break;
                    }

                    heap[start] = heap[child];
                    start = child;
                    child = 2 * start + 1;
                }
            }

            heap[start] = x;
        }

        /// <summary>
        /// Gets the maximum number of values in plots.
        /// </summary>
        /// <param name="plotsCollection">The plots collection.</param>
        /// <returns>
        /// The value.
        /// </returns>
        private static int GetMaximumNumberOfValuesInPlots(PlotSettingsCollection plotsCollection)
        {
            // Returns the largest item count among the bar and line settings, or 0 for an empty
            // collection. InitAxesValues uses it as the number of category labels when grouping is
            // interleaved.
            int result = 0;
            for (int k = 0; k < plotsCollection.Count; ++k)
            {
                PlotSettings ps = plotsCollection[k];
                if (ps.PlotType == CategoryPlotType.Bar)
                {
                    BarPlotSettings bps = (BarPlotSettings)(object)ps;
                    if (result <= bps.Items.Count)
                    {
                        result = bps.Items.Count;
                    }
                }
                else if (ps.PlotType == CategoryPlotType.Line)
                {
                    LinePlotSettings lps = (LinePlotSettings)(object)ps;
                    if (result <= lps.Items.Count)
                    {
                        result = lps.Items.Count;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Initializes the plot settings.
        /// </summary>
        private void InitPlotSettings()
        {
            // Does nothing without data series. Otherwise it discards all existing plot settings
            // and builds one per series, of the kind given by PlotType, each visible and bound to
            // the left axis.
            if (this.ChartDataSeriesCollection == null)
            {
                return;
            }

            if (this.ChartPlotSettingsCollection != null)
            {
                this.ChartPlotSettingsCollection.Clear();
            }
            else
            {
                this.ChartPlotSettingsCollection = new PlotSettingsCollection();
            }

            // plotCounter counts only the settings actually added, so it equals each setting's
            // index in ChartPlotSettingsCollection. Bar items carry it as ItemSettingsID, which
            // DrawBarsInterleaved uses to find their setting again.
            int plotCounter = 0;
            for (int i = 0; i < this.ChartDataSeriesCollection.Count; i++)
            {
                DataSeries ds = this.ChartDataSeriesCollection[i];
                // The series that supplies the x labels is skipped, unless it is the only series.
                if (this.ChartDataSeriesCollection.Count > 1 && ds.Key.Equals(this.XAxisValueFrom))
                {
                    continue;
                }

                PlotSettings ps = null;
                SingleColorDataSeries scds = ds as SingleColorDataSeries;

                if (this.PlotType == CategoryPlotType.Bar)
                {
                    ps = new BarPlotSettings();
                    BarPlotSettings bps = (BarPlotSettings)ps;
                    bps.ChartType = ChartType.CategoryBar;
                    if (scds != null)
                    {
                        bps.SeriesColor = scds.Color;
                    }

                    List<BarItem> barItems = new List<BarItem>();
                    for (int j = 0; j < ds.Values.Count; j++)
                    {
                        BarItem item = new BarItem(new Rect(), plotCounter, ds.Values[j], ds.Key, plotCounter);
                        // Non-string values are kept as they are. A string is converted, stored as
                        // its double value, and dropped if the conversion yields NaN.
                        if (!item.ItemValueY.GetType().Equals(typeof(string)))
                        {
                            barItems.Add(item);
                        }
                        else
                        {
                            double val = ObjectToConverters.ObjectToDouble(item.ItemValueY, double.NaN, true);
                            if (!double.IsNaN(val))
                            {
                                item.ItemValueY = val;
                                barItems.Add(item);
                            } 
                        }
                    }

                    bps.Items = barItems;
                }
                else
                {
                    ps = new LinePlotSettings();
                    LinePlotSettings lps = (LinePlotSettings)ps;
                    lps.ChartType = ChartType.CategoryLine;
                    if (scds != null)
                    {
                        lps.SeriesColor = scds.Color;
                    }

                    ObservableCollection<LineItem> lineItems = new ObservableCollection<LineItem>();
                    for (int j = 0; j < ds.Values.Count; j++)
                    {
                        LineItem item = new LineItem(new Point(), plotCounter, ds.Values[j]);
                        // Null values and strings both go through the conversion branch and are
                        // kept only when it yields a number.
                        if (item.ItemValueY != null && !item.ItemValueY.GetType().Equals(typeof(string)))
                        {
                            lineItems.Add(item);
                        }
                        else
                        {
                            double val = ObjectToConverters.ObjectToDouble(item.ItemValueY, double.NaN, true);
                            if (!double.IsNaN(val))
                            {
                                item.ItemValueY = val;
                                lineItems.Add(item);
                            } 
                        }
                    }

                    lps.Items = lineItems;
                }

                ps.Key = ds.Key;
                ps.Name = ds.Name;
                ps.UnitFormat = ds.UnitFormat;
                ps.Visible = true;
                ps.Axis = AxisLinePosition.Left;
                ChartPlotSettingsCollection.Add(ps);
                ++plotCounter;
            }
        }

        /// <summary>
        /// Initializes the axes values.
        /// </summary>
        public void InitAxesValues()
        {
            // Each axis first processes all plot settings. Then both x axes receive the same list
            // of category values.
            this.yAxisLeft.ProcessChartableData(this.ChartPlotSettingsCollection, true);
            this.yAxisRight.ProcessChartableData(this.ChartPlotSettingsCollection, true);
            this.xAxisBottom.ProcessChartableData(this.ChartPlotSettingsCollection, true);
            this.xAxisTop.ProcessChartableData(this.ChartPlotSettingsCollection, true);

            List<object> vals = new List<object>();
            // Separate grouping: one category per plot. The labels are 1..MaxValueCount unless a
            // label series is set and present; then that series' raw values are used.
            if (this.ChartDataSeriesCollection != null && this.selectedGrouping == ChartDataGrouping.Separate)
            {
                this.xAxisBottom.AxisCategoriesCount = this.yAxisLeft.ScaleInfo.PlotCount;
                this.xAxisTop.AxisCategoriesCount = this.yAxisLeft.ScaleInfo.PlotCount;
                if (this.XAxisValueFrom == string.Empty || !this.ChartDataSeriesCollection.Contains(this.xAxisValueFrom))
                {
                    for (int i = 1; i <= this.yAxisLeft.ScaleInfo.MaxValueCount; i++)
                    {
                        vals.Add(i);
                    }
                }
                else if (this.ChartDataSeriesCollection.Contains(this.XAxisValueFrom))
                {
                    DataSeries ds = this.ChartDataSeriesCollection[this.xAxisValueFrom];
                    if (ds != null)
                    {
                        for (int i = 0; i < ds.Values.Count; i++)
                        {
                            vals.Add(ds.Values[i]);
                        }
                    }
                }
            }
            else
            {
                // Interleaved grouping: a single category block. The labels are 1..N for the
                // longest series, or the label series' values when one is set. If a label key is
                // set and plots exist but no series has that key, the list stays empty.
                this.xAxisBottom.AxisCategoriesCount = 1;
                this.xAxisTop.AxisCategoriesCount = 1;
                int maxLength = GetMaximumNumberOfValuesInPlots(this.ChartPlotSettingsCollection);
                if (this.XAxisValueFrom == string.Empty || this.ChartPlotSettingsCollection.Count == 0)
                {
                    for (int i = 1; i <= maxLength; i++)
                    {
                        vals.Add(i);
                    }
                }
                else if (this.ChartDataSeriesCollection.Contains(this.XAxisValueFrom))
                {
                    DataSeries ds = this.ChartDataSeriesCollection[this.xAxisValueFrom];
                    if (ds != null)
                    {
                        for (int i = 0; i < ds.Values.Count; i++)
                        {
                            vals.Add(ds.Values[i]);
                        }
                    }
                }
            }

            this.xAxisBottom.SetValues(vals);
            this.xAxisTop.SetValues(vals);
        }

        /// <summary>
        /// Method used for "saving" to the file the Chart's, settings, but with "report" colors(black&white). Colors are changed to black and white.
        /// </summary>
        public override void SetReportColors()
        {
            // After the base recolouring, all four axes get black grid, line and text colours, and
            // every series' error bars turn gray.
            base.SetReportColors();

            this.xAxisBottom.AxisMajorGridColor = Brushes.Black;
            this.xAxisBottom.LineColor = Brushes.Black;
            this.xAxisBottom.AxisLabelsTypefaceFont.Color = Brushes.Black;
            this.xAxisBottom.AxisCaptionTypefaceFont.Color = Brushes.Black;

            this.xAxisTop.AxisMajorGridColor = Brushes.Black;
            this.xAxisTop.LineColor = Brushes.Black;
            this.xAxisTop.AxisLabelsTypefaceFont.Color = Brushes.Black;
            this.xAxisTop.AxisCaptionTypefaceFont.Color = Brushes.Black;

            this.yAxisLeft.AxisMajorGridColor = Brushes.Black;
            this.yAxisLeft.LineColor = Brushes.Black;
            this.yAxisLeft.AxisLabelsTypefaceFont.Color = Brushes.Black;
            this.yAxisLeft.AxisCaptionTypefaceFont.Color = Brushes.Black;

            this.yAxisRight.AxisMajorGridColor = Brushes.Black;
            this.yAxisRight.LineColor = Brushes.Black;
            this.yAxisRight.AxisLabelsTypefaceFont.Color = Brushes.Black;
            this.yAxisRight.AxisCaptionTypefaceFont.Color = Brushes.Black;

            foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
            {
                BarPlotSettings barps = ps as BarPlotSettings;
                if (barps != null)
                {
                    barps.StDevLineColor = Brushes.Gray;
                    barps.StErrLineColor = Brushes.Gray;
                }

                LinePlotSettings lineps = ps as LinePlotSettings;
                if (lineps != null)
                {
                    lineps.StDevLineColor = Brushes.Gray;
                    lineps.StErrLineColor = Brushes.Gray;
                }
            }
        }

        /// <summary>
        /// Draws the frame.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        private void DrawFrame(DrawingContext dc)
        {
            // Fills the plotting area with the chart's fill style and a 1-pixel black border, then
            // draws the background image stretched over it when enabled.
            Brush chartAreaColorBrush = CreateFillAppearance(this.ChartAreaColor, Brushes.Transparent, this.ChartAreaFillStyle);
            dc.DrawRectangle(chartAreaColorBrush, new Pen(Brushes.Black, 1), this.PlottingArea);

            if (this.VisibleImage)
            {
                dc.DrawImage(this.ImageSource, this.PlottingArea);
            }
        }

        /// <summary>
        /// Draws the axes.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        private void DrawAxes(DrawingContext dc)
        {
            // The axes draw themselves in a fixed order: bottom, top, left, right.
            this.xAxisBottom.Draw(dc);
            this.xAxisTop.Draw(dc);
            this.yAxisLeft.Draw(dc);
            this.yAxisRight.Draw(dc);
        }

        /// <summary>
        /// Draws the bars interleaved.
        /// </summary>
        /// <param name="labelsCount">The lables count.</param>
        /// <param name="dc">The rendering context.</param>
        private void DrawBarsInterleaved(int labelsCount, DrawingContext dc)
        {
            // Draws category by category. For each category it gathers one item per visible,
            // non-empty bar series, or the averaged item of a label group. It can reorder the
            // items, then draws each with its border, error bars and value text.
            if (this.ChartPlotSettingsCollection == null || this.ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            if (this.selectedGrouping != ChartDataGrouping.Interleaved)
            {
                return;
            }

            // Only the series at index 0 decides whether tall bars go to the back. If it is not a
            // visible bar series with items, the flag stays false.
            bool drawHighBarInBack = false;

            int labelsCounter = 0;
            for (int k = 0; k < this.categoryCount; ++k)
            {
                List<BarItem> items = new List<BarItem>();
                int labelsCountTicks = this.xAxisLabelsOffset;

                // The last label group covers the remaining categories: 10 categories, offset 3
                // and 3 groups give a last group of 4.
                if (labelsCounter == labelsCount - 1 && this.xAxisLabelsOffset > 1)
                {
                    labelsCountTicks = this.categoryCount - labelsCounter * this.xAxisLabelsOffset;
                }

                for (int i = 0; i < this.ChartPlotSettingsCollection.Count; ++i)
                {
                    PlotSettings ps = this.ChartPlotSettingsCollection[i];
                    if (ps.PlotType != CategoryPlotType.Bar)
                    {
                        continue;
                    }

                    BarPlotSettings bps = (BarPlotSettings)(object)ps;
                    if (!bps.Visible || bps.Items.Count == 0)
                    {
                        continue;
                    }

                    if (i == 0)
                    {
                        drawHighBarInBack = bps.DrawHighBarInBack;
                    }

                    List<BarItem> bi = bps.Items;

                    // Grouped case: the group's values starting at category k are averaged, with
                    // NaN counted as 0, into a new item that reuses the first item's rectangle,
                    // key and setting id. Values 2, 4 and 6 become one item of 4.
                    if (this.xAxisLabelsOffset > 1)
                    {
                        int counter = 0;
                        double val = 0;
                        BarItem bItem = null;

                        for (int j = k; j < bi.Count; ++j)
                        {
                            if (counter == 0)
                            {
                                bItem = bi[j];
                            }

                            if (counter < labelsCountTicks)
                            {
                                double itemVal = ChartValuesConverters.ObjectToDouble(bi[j].ItemValueY);
                                if (double.IsNaN(itemVal))
                                {
                                    itemVal = 0;
                                }

                                val += itemVal;
                                counter++;
                                // If the series ends before the group is full, the partial group
                                // is still emitted with the average of the values read.
                                if (j >= bi.Count - 1 && bItem != null)
                                {
                                    BarItem item = new BarItem(bItem.ItemRect, bItem.ItemValueX, val / counter, bItem.ItemKey, bItem.ItemSettingsID);
                                    items.Add(item);
                                }
                            }
                            else if (bItem != null)
                            {
                                BarItem item = new BarItem(bItem.ItemRect, bItem.ItemValueX, val / counter, bItem.ItemKey, bItem.ItemSettingsID);
                                items.Add(item);

                                counter = 0;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Ungrouped case: the series' own item for category k is taken. A shorter
                        // series simply contributes nothing to later categories.
                        if (k < bi.Count)
                        {
                            items.Add(bi[k]);
                        }
                    }
                }

                // Sorting largest first means tall bars are painted first, and shorter bars of the
                // same category are drawn over them.
                if (drawHighBarInBack)
                {
                    CategoryChart.HeapSort(ref items, false);
                }

                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].ItemValueY == null || items[i].ItemValueY.GetType().Equals(typeof(DBNull)))
                    {
                        continue;
                    }

                    // ItemSettingsID is the setting's collection index from InitPlotSettings. The
                    // key check skips items whose index now points at a different setting.
                    BarPlotSettings bps = (BarPlotSettings)(object)this.ChartPlotSettingsCollection[items[i].ItemSettingsID];
                    if (bps == null || bps.Key != items[i].ItemKey)
                    {
                        continue;
                    }

                    Brush brushFill = bps.SeriesColor;
                    // A clone of the series brush at 70 percent opacity colours the value text;
                    // the series brush itself is not changed.
                    brushFill = brushFill.CloneCurrentValue();
                    brushFill.Opacity = 0.7;

                    Brush brushNoFill = CreateFillAppearance(bps.SeriesColor, Brushes.Transparent, bps.BarFillStyle);
                    Pen borderPen = null;
                    if (bps.BorderStyle != LineDrawStyle.None)
                    {
                        borderPen = new Pen(this.BarItemBorderBrush, 1);
                        borderPen.DashStyle = GetDashStyleFromLineDrawStyle(bps.BorderStyle);
                    }
                    
                    double yVal = ChartValuesConverters.ObjectToDouble(items[i].ItemValueY);
                    if (!double.IsNaN(yVal))
                    {
                        if (bps.Axis == AxisLinePosition.Left)
                        {
                            // Three cases. A value within the axis range draws a bordered bar with
                            // its value text. A value above the range draws the bar with its top
                            // edge left open. A value below the range leaves the bottom edge open.
                            // Value text appears only in the in-range case.
                            if (yVal >= this.yAxisLeft.MinValue && yVal <= this.yAxisLeft.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, borderPen, items[i].ItemRect);
                                // Selecting a series that has error bars configured switches its
                                // ShowStDevAndErr flag on before the flag is checked.
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    // The item's position i in this category's list is passed as
                                    // the index that picks the data series for column-based error
                                    // values.
                                    DrawDevErrBarsInterleaved(dc, items[i], i, bps);
                                }
                                
                                if (bps.ShowValues)
                                {
                                    DrawBarValue(dc, items[i], bps.FormatValuesDisplay, bps.SelectedTextDirection, brushFill);
                                }
                            }
                            else if (yVal >= 0 && yVal >= this.yAxisLeft.MinValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[i].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsInterleaved(dc, items[i], i, bps);
                                }
                                
                                dc.DrawLine(borderPen, items[i].ItemRect.TopLeft, items[i].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[i].ItemRect.BottomLeft, items[i].ItemRect.BottomRight);
                                dc.DrawLine(borderPen, items[i].ItemRect.TopRight, items[i].ItemRect.BottomRight);
                            }
                            else if (yVal < 0 && yVal <= this.yAxisLeft.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[i].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsInterleaved(dc, items[i], i, bps);
                                }
                                
                                dc.DrawLine(borderPen, items[i].ItemRect.TopLeft, items[i].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[i].ItemRect.TopLeft, items[i].ItemRect.TopRight);
                                dc.DrawLine(borderPen, items[i].ItemRect.TopRight, items[i].ItemRect.BottomRight);
                            }
                        }
                        else if (bps.Axis == AxisLinePosition.Right)
                        {
                            // The right axis follows the same three cases, checked against its own
                            // range.
                            if (yVal >= this.yAxisRight.MinValue && yVal <= this.yAxisRight.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, borderPen, items[i].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsInterleaved(dc, items[i], i, bps);
                                }
                                
                                if (bps.ShowValues)
                                {
                                    DrawBarValue(dc, items[i], bps.FormatValuesDisplay, bps.SelectedTextDirection, brushFill);
                                }
                            }
                            else if (yVal >= 0 && yVal >= this.yAxisRight.MinValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[i].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsInterleaved(dc, items[i], i, bps);
                                }
                                
                                dc.DrawLine(borderPen, items[i].ItemRect.TopLeft, items[i].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[i].ItemRect.BottomLeft, items[i].ItemRect.BottomRight);
                                dc.DrawLine(borderPen, items[i].ItemRect.TopRight, items[i].ItemRect.BottomRight);
                            }
                            else if (yVal < 0 && yVal <= this.yAxisRight.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[i].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsInterleaved(dc, items[i], i, bps);
                                }
                                
                                dc.DrawLine(borderPen, items[i].ItemRect.TopLeft, items[i].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[i].ItemRect.TopLeft, items[i].ItemRect.TopRight);
                                dc.DrawLine(borderPen, items[i].ItemRect.TopRight, items[i].ItemRect.BottomRight);
                            }
                        }
                    }
                }

                // k jumps over the rest of the label group, so the next pass starts at the first
                // category of the next group.
                if (labelsCountTicks > 1)
                {
                    k += labelsCountTicks - 1;
                }

                ++labelsCounter;
            }
        }

        /// <summary>
        /// Draws the bars separate.
        /// </summary>
        /// <param name="labelsCount">The lables count.</param>
        /// <param name="dc">The rendering context.</param>
        private void DrawBarsSeparate(int labelsCount, DrawingContext dc)
        {
            // Draws each visible bar series in its own slot. With label grouping the items are
            // first merged into group averages, then optionally sorted and drawn under the same
            // range rules as the interleaved path.
            if (this.ChartPlotSettingsCollection == null || this.ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            if (this.selectedGrouping != ChartDataGrouping.Separate)
            {
                return;
            }

            for (int i = 0; i < this.ChartPlotSettingsCollection.Count; ++i)
            {
                if (this.ChartPlotSettingsCollection[i].PlotType != CategoryPlotType.Bar)
                {
                    continue;
                }

                BarPlotSettings bps = (BarPlotSettings)(object)this.ChartPlotSettingsCollection[i];
                if (!bps.Visible)
                {
                    continue;
                }

                int counter = 0;
                int labelsCountItems = 0;
                double sum = 0;
                BarItem bItem = null;
                int labelsCountTicks = this.xAxisLabelsOffset;

                List<BarItem> items = new List<BarItem>();

                for (int j = 0; j < bps.Items.Count; ++j)
                {
                    BarItem bi = bps.Items[j];
                    labelsCountTicks = this.xAxisLabelsOffset;
                    // The last group absorbs the remainder of the x axis' value count.
                    if (labelsCountItems == labelsCount - 1 && this.xAxisLabelsOffset > 1)
                    {
                        labelsCountTicks = this.xAxisBottom.ScaleInfo.MaxValueCount - labelsCountItems * this.xAxisLabelsOffset;
                    }

                    if (this.xAxisLabelsOffset > 1)
                    {
                        if (counter == 0)
                        {
                            bItem = bi;
                        }

                        // Values are summed with NaN as 0. When the next item overflows the group,
                        // an averaged item that reuses the group's first rectangle is emitted, and
                        // j steps back so that item opens the next group. Offset 2 over 1, 3, 5, 7
                        // (two groups) yields 2 and 6.
                        if (counter < labelsCountTicks)
                        {
                            double val = ChartValuesConverters.ObjectToDouble(bi.ItemValueY);
                            if (double.IsNaN(val))
                            {
                                val = 0;
                            }

                            sum += val;
                            counter++;

                            if (j >= bps.Items.Count - 1 && bItem != null)
                            {
                                BarItem item = new BarItem(bItem.ItemRect, bItem.ItemValueX, sum / counter, bItem.ItemKey, bItem.ItemSettingsID);
                                items.Add(item);
                            }
                        }
                        else if (bItem != null)
                        {
                            BarItem item = new BarItem(bItem.ItemRect, bItem.ItemValueX, sum / counter, bItem.ItemKey, bItem.ItemSettingsID);
                            items.Add(item);

                            counter = 0;
                            sum = 0;
                            j--;
                            labelsCountItems++;
                        }
                    }
                    else
                    {
                        // Without grouping, items are used as they are.
                        items.Add(bi);
                    }
                }

                // Sorting largest first paints this series' tall bars first, so shorter ones are
                // drawn over them.
                if (bps.DrawHighBarInBack)
                {
                    CategoryChart.HeapSort(ref items, false);
                }

                // One border pen is shared by every bar of the series; with BorderStyle None it
                // stays null.
                Pen borderPen = null;

                // Render the rectangles
                if (bps.BorderStyle != LineDrawStyle.None)
                {
                    borderPen = new Pen(this.BarItemBorderBrush, 1);
                    borderPen.DashStyle = GetDashStyleFromLineDrawStyle(bps.BorderStyle);
                }

                for (int j = 0; j < items.Count; ++j)
                {
                    // DBNull values leave a gap in the series.
                    if (items[j].ItemValueY.GetType().Equals(typeof(DBNull)))
                    {
                        continue;
                    }

                    Brush brushFill = bps.SeriesColor;
                    brushFill = brushFill.CloneCurrentValue();
                    brushFill.Opacity = 0.7;

                    Brush brushNoFill = CreateFillAppearance(bps.SeriesColor, Brushes.Transparent, bps.BarFillStyle);

                    double yVal = ChartValuesConverters.ObjectToDouble(items[j].ItemValueY);
                    if (!double.IsNaN(yVal))
                    {
                        if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                        {
                            // In-range bars on the left axis draw error bars only while the series
                            // is selected. The out-of-range branches depend on ShowStDevAndErr
                            // instead.
                            if (yVal >= this.yAxisLeft.MinValue && yVal <= this.yAxisLeft.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, borderPen, items[j].ItemRect);
                                if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                {
                                    if (bps.Selected == true)
                                    {
                                        DrawDevErrBarsSeparate(dc, items[j], bps, i);
                                    }
                                }

                                if (bps.ShowValues)
                                {
                                    DrawBarValue(dc, items[j], bps.FormatValuesDisplay, bps.SelectedTextDirection, brushFill);
                                }
                            }
                            else if (yVal >= 0 && yVal >= this.yAxisLeft.MinValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[j].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsSeparate(dc, items[j], bps, i);
                                }
                                
                                dc.DrawLine(borderPen, items[j].ItemRect.TopLeft, items[j].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[j].ItemRect.BottomLeft, items[j].ItemRect.BottomRight);
                                dc.DrawLine(borderPen, items[j].ItemRect.TopRight, items[j].ItemRect.BottomRight);
                            }
                            else if (yVal < 0 && yVal <= this.yAxisLeft.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[j].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsSeparate(dc, items[j], bps, i);
                                }
                                
                                dc.DrawLine(borderPen, items[j].ItemRect.TopLeft, items[j].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[j].ItemRect.TopLeft, items[j].ItemRect.TopRight);
                                dc.DrawLine(borderPen, items[j].ItemRect.TopRight, items[j].ItemRect.BottomRight);
                            }
                        }
                        else
                        {
                            // Series bound to any axis other than Left are measured against the
                            // right axis.
                            if (yVal >= this.yAxisRight.MinValue && yVal <= this.yAxisRight.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, borderPen, items[j].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsSeparate(dc, items[j], bps, i);
                                }
                                
                                if (bps.ShowValues)
                                {
                                    DrawBarValue(dc, items[j], bps.FormatValuesDisplay, bps.SelectedTextDirection, brushFill);
                                }
                            }
                            else if (yVal >= 0 && yVal >= this.yAxisRight.MinValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[j].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsSeparate(dc, items[j], bps, i);
                                }
                                
                                dc.DrawLine(borderPen, items[j].ItemRect.TopLeft, items[j].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[j].ItemRect.BottomLeft, items[j].ItemRect.BottomRight);
                                dc.DrawLine(borderPen, items[j].ItemRect.TopRight, items[j].ItemRect.BottomRight);
                            }
                            else if (yVal < 0 && yVal <= this.yAxisRight.MaxValue)
                            {
                                dc.DrawRectangle(brushNoFill, null, items[j].ItemRect);
                                if (bps.Selected == true)
                                {
                                    if (bps.StDev != StDevErrorBarsType.None || bps.ErrorBars != StDevErrorBarsType.None)
                                    {
                                        bps.ShowStDevAndErr = true;
                                    }
                                }

                                if (bps.ShowStDevAndErr == true)
                                {
                                    DrawDevErrBarsSeparate(dc, items[j], bps, i);
                                }
                                
                                dc.DrawLine(borderPen, items[j].ItemRect.TopLeft, items[j].ItemRect.BottomLeft);
                                dc.DrawLine(borderPen, items[j].ItemRect.TopLeft, items[j].ItemRect.TopRight);
                                dc.DrawLine(borderPen, items[j].ItemRect.TopRight, items[j].ItemRect.BottomRight);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the development error bars interleaved.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="index">The index.</param>
        /// <param name="bps">The bar plot settings.</param>
        private void DrawDevErrBarsInterleaved(DrawingContext dc, BarItem item, int index, BarPlotSettings bps)
        {
            // ErrorBarsTabChanged picks the kind: 0 draws standard deviation, 1 draws standard
            // error. A fixed source needs a nonzero value and a bar type other than None. A column
            // source computes the statistic from the data series at index.
            if (bps.SourceForValuesStDev == SourceForValuesType.Fixed && bps.StDevValue != 0 && bps.StDev != StDevErrorBarsType.None && this.ErrorBarsTabChanged == 0)
            {
                this.DrawStDevFixedBars(dc, item, bps);
            }
            else if (bps.SourceForValuesStDev == SourceForValuesType.FromColumns && this.ErrorBarsTabChanged == 0)
            {
                this.DrawStDevFromColumnsBars(dc, item, index, bps);
            }

            if (bps.SourceForValuesErrBars == SourceForValuesType.Fixed && bps.ErrorBarsValue != 0 && bps.ErrorBars != StDevErrorBarsType.None && this.ErrorBarsTabChanged == 1)
            {
                this.DrawStErrFixedBars(dc, item, bps);
            }
            else if (bps.SourceForValuesErrBars == SourceForValuesType.FromColumns && this.ErrorBarsTabChanged == 1)
            {
                this.DrawStErrFromColumnsBars(dc, item, index, bps);
            }
        }

        /// <summary>
        /// Draws the development error bars separate.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="bps">The bar plot settings.</param>
        /// <param name="index">The index.</param>
        private void DrawDevErrBarsSeparate(DrawingContext dc, BarItem item, BarPlotSettings bps, int index)
        {
            // Same choice as the interleaved variant; here index is the plot-setting position of
            // the series.
            if (bps.SourceForValuesStDev == SourceForValuesType.Fixed && bps.StDevValue != 0 && bps.StDev != StDevErrorBarsType.None && this.ErrorBarsTabChanged == 0)
            {
                this.DrawStDevFixedBars(dc, item, bps);
            }
            else if (bps.SourceForValuesStDev == SourceForValuesType.FromColumns && this.ErrorBarsTabChanged == 0)
            {
                this.DrawStDevFromColumnsBars(dc, item, index, bps);
            }

            if (bps.SourceForValuesErrBars == SourceForValuesType.Fixed && bps.ErrorBarsValue != 0 && bps.ErrorBars != StDevErrorBarsType.None && this.ErrorBarsTabChanged == 1)
            {
                this.DrawStErrFixedBars(dc, item, bps);
            }
            else if (bps.SourceForValuesErrBars == SourceForValuesType.FromColumns && this.ErrorBarsTabChanged == 1)
            {
                this.DrawStErrFromColumnsBars(dc, item, index, bps);
            }
        }

        /// <summary>
        /// Draws the standard deviation fixed bars.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="bps">The bar plot settings.</param>
        private void DrawStDevFixedBars(DrawingContext dc, BarItem item, BarPlotSettings bps)
        {
            // No value is passed, so DoDrawingStDevBars falls back to the fixed bps.StDevValue.
            this.DoDrawingStDevBars(dc, item, bps);
        }

        /// <summary>
        /// Draw standard error fixed bars.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="bps">The bar plot settings.</param>
        private void DrawStErrFixedBars(DrawingContext dc, BarItem item, BarPlotSettings bps)
        {
            // No value is passed, so DoDrawingStErrBars falls back to the fixed
            // bps.ErrorBarsValue.
            this.DoDrawingStErrBars(dc, item, bps);
        }

        /// <summary>
        /// Draws the standard deviation from columns.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="index">The index.</param>
        /// <param name="bps">The bar plot settings.</param>
        private void DrawStDevFromColumnsBars(DrawingContext dc, BarItem item, int index, BarPlotSettings bps)
        {
            // The deviation is computed over the whole data series at index, so every bar that
            // uses this index gets the same length.
            double standardDeviation = this.CalculateStDev(index);

            this.DoDrawingStDevBars(dc, item, bps, standardDeviation);
        }

        /// <summary>
        /// Draws the standard error from columns.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="index">The index.</param>
        /// <param name="bps">The bar plot settings.</param>
        private void DrawStErrFromColumnsBars(DrawingContext dc, BarItem item, int index, BarPlotSettings bps)
        {
            double standardError = this.CalculateStErr(index);

            this.DoDrawingStErrBars(dc, item, bps, standardError);
        }

        /// <summary>
        /// Calculates the standard deviation.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The standard deviation.</returns>
        private double CalculateStDev(int index)
        {
            List<object> values = this.ChartDataSeriesCollection[index].Values;
            double mean = 0.0;
            int count = values.Count;

            foreach (object item in values)
            {
                mean += Convert.ToDouble(item);
            }

            mean = mean / count;
            double sum = 0;

            foreach (object item in values)
            {
                sum += Math.Pow(Convert.ToDouble(item) - mean, 2);
            }

            double veryTmp = 0;
            veryTmp = Math.Sqrt(sum / count);

            return Math.Abs(veryTmp);
        }

        /// <summary>
        /// Calculates the standard error.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The standard error.</returns>
        private double CalculateStErr(int index)
        {
            // Standard error is the standard deviation divided by sqrt(n): a deviation of 2 over
            // 16 values gives 0.5.
            List<object> values = this.ChartDataSeriesCollection[index].Values;
            int count = values.Count;
            double tmp = 0.0;
            double tmp2 = this.CalculateStDev(index);
            tmp = tmp2 / Math.Sqrt(count);

            return tmp;
        }

        /// <summary>
        /// Does the drawing for the standard deviation bars.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="bps">The bar plot settings.</param>
        /// <param name="standardDeviation">The standard deviation.</param>
        private void DoDrawingStDevBars(DrawingContext dc, BarItem item, BarPlotSettings bps, double standardDeviation = 0)
        {
            // A zero deviation, whether omitted or computed, falls back to the fixed StDevValue.
            if (standardDeviation == 0)
            {
                standardDeviation = bps.StDevValue;
            }

            AxisLinePosition axisLinePosition = bps.Axis;
            // The length in data units becomes pixels on the series' own y axis.
            standardDeviation = this.ScalingYValue(standardDeviation, axisLinePosition);

            // Lines run vertically through the bar's horizontal centre, Right minus half the
            // width, and caps are 20 pixels wide, 10 to each side. One-sided bars start at the top
            // edge of a positive bar or the bottom edge of a negative one and run a deviation's
            // length toward smaller y. A value of exactly 0 draws nothing.
            if (bps.StDev == StDevErrorBarsType.OneSided)
            {
                if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                {
                    dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.Bottom), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.BottomLeft.Y - standardDeviation));
                }
                else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                {
                    dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.Top), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.TopLeft.Y - standardDeviation));
                }

                if (bps.StDevBarsWithCaps == true)
                {
                    if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                    {
                        dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 - 10, item.ItemRect.BottomLeft.Y - standardDeviation), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 + 10, item.ItemRect.BottomLeft.Y - standardDeviation));
                    }
                    else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                    {
                        dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 - 10, item.ItemRect.TopLeft.Y - standardDeviation), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 + 10, item.ItemRect.TopLeft.Y - standardDeviation));
                    }
                }
            }

            // Two-sided bars span the deviation both above and below the top edge of a positive
            // bar, or the bottom edge of a negative one. With caps, each end gets one.
            if (bps.StDev == StDevErrorBarsType.TwoSided)
            {
                if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                {
                    dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.BottomLeft.Y + standardDeviation), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.BottomLeft.Y - standardDeviation));
                }
                else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                {
                    dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.TopLeft.Y + standardDeviation), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.TopLeft.Y - standardDeviation));
                }

                if (bps.StDevBarsWithCaps == true)
                {
                    if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                    {
                        dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 - 10, item.ItemRect.BottomLeft.Y - standardDeviation), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 + 10, item.ItemRect.BottomLeft.Y - standardDeviation));
                        dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 - 10, item.ItemRect.BottomLeft.Y + standardDeviation), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 + 10, item.ItemRect.BottomLeft.Y + standardDeviation));
                    }
                    else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                    {
                        dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 - 10, item.ItemRect.TopLeft.Y - standardDeviation), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 + 10, item.ItemRect.TopLeft.Y - standardDeviation));
                        dc.DrawLine(new Pen(bps.StDevLineColor, bps.StDevStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 - 10, item.ItemRect.TopLeft.Y + standardDeviation), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 + 10, item.ItemRect.TopLeft.Y + standardDeviation));
                    }
                }
            }
        }

        /// <summary>
        /// Scales the value for the Y axis.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="linePos">The line position.</param>
        /// <returns>The scaled value.</returns>
        private double ScalingYValue(double value, AxisLinePosition linePos)
        {
            // Converts a length in data units to pixels, using its absolute value on the left axis
            // or, for any other side, the right axis. When zoomed in vertically, half the extra
            // height is added: height 300 at ZoomY 2 adds 150.
            if (linePos == AxisLinePosition.Left)
            {
                value = this.yAxisLeft.GetPixelValue(Math.Abs(value));
            }
            else
            {
                value = this.yAxisRight.GetPixelValue(Math.Abs(value));
            }

            double inflate = 0;
            if (this.ZoomY > 1)
            {
                inflate = 0.5 * this.PlottingArea.Height * (this.ZoomY - 1.0);
            }

            value += inflate;

            return value;
        }

        /// <summary>
        /// Does the drawing for the standard error bars.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="bps">The bar plot settings.</param>
        /// <param name="standardError">The standard error.</param>
        private void DoDrawingStErrBars(DrawingContext dc, BarItem item, BarPlotSettings bps, double standardError = 0)
        {
            // Same geometry as the standard-deviation bars, with the standard-error colour,
            // thickness and caps settings. A zero value falls back to ErrorBarsValue.
            if (standardError == 0)
            {
                standardError = bps.ErrorBarsValue;
            }

            AxisLinePosition axisLinePosition = bps.Axis;
            standardError = this.ScalingYValue(standardError, axisLinePosition);

            if (bps.ErrorBars == StDevErrorBarsType.OneSided)
            {
                if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                {
                    dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.Bottom), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.BottomLeft.Y - standardError));
                }
                else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                {
                    dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.Top), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.TopLeft.Y - standardError));
                }

                if (bps.StErrBarsWithCaps == true)
                {
                    if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                    {
                        dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 - 10, item.ItemRect.BottomLeft.Y - standardError), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 + 10, item.ItemRect.BottomLeft.Y - standardError));
                    }
                    else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                    {
                        dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 - 10, item.ItemRect.TopLeft.Y - standardError), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 + 10, item.ItemRect.TopLeft.Y - standardError));
                    }
                }
            }

            if (bps.ErrorBars == StDevErrorBarsType.TwoSided)
            {
                if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                {
                    dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.BottomLeft.Y + standardError), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2, item.ItemRect.BottomLeft.Y - standardError));
                }
                else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                {
                    dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.TopLeft.Y + standardError), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2, item.ItemRect.TopLeft.Y - standardError));
                }

                if (bps.StErrBarsWithCaps == true)
                {
                    if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) < 0)
                    {
                        dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 - 10, item.ItemRect.BottomLeft.Y - standardError), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 + 10, item.ItemRect.BottomLeft.Y - standardError));
                        dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 - 10, item.ItemRect.BottomLeft.Y + standardError), new Point(item.ItemRect.BottomRight.X - (item.ItemRect.BottomRight.X - item.ItemRect.BottomLeft.X) / 2 + 10, item.ItemRect.BottomLeft.Y + standardError));
                    }
                    else if (ChartValuesConverters.ObjectToDouble(item.ItemValueY) > 0)
                    {
                        dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 - 10, item.ItemRect.TopLeft.Y - standardError), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 + 10, item.ItemRect.TopLeft.Y - standardError));
                        dc.DrawLine(new Pen(bps.StErrLineColor, bps.StErrStrokeThickness), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 - 10, item.ItemRect.TopLeft.Y + standardError), new Point(item.ItemRect.TopRight.X - (item.ItemRect.TopRight.X - item.ItemRect.TopLeft.X) / 2 + 10, item.ItemRect.TopLeft.Y + standardError));
                    }
                }
            }
        }

        /// <summary>
        /// Draws the lines.
        /// </summary>
        /// <param name="labelsCount">The labels count.</param>
        /// <param name="dc">The rendering context.</param>
        private void DrawLines(int labelsCount, DrawingContext dc)
        {
            // Draws every line series over the bars: line geometry, optional markers, error lines,
            // optional area fill and value texts. width offsets each series' slot in Separate
            // grouping, stepping by ZoomX times the axis width divided by the series count,
            // because width + 2 * inflate equals ZoomX times the width. A 600-wide axis at ZoomX 2
            // with three series steps by 400.
            double width = 0;
            double inflate = 0.5 * this.xAxisBottom.BoundingRect.Width * (this.ZoomX - 1.0);

            for (int k = 0; k < this.ChartPlotSettingsCollection.Count; ++k)
            {
                PlotSettings currentPs = this.ChartPlotSettingsCollection[k];
                // Bar series and hidden series still advance the slot offset, so later line series
                // land in their own slots.
                if (currentPs.PlotType != CategoryPlotType.Line)
                {
                    if (this.selectedGrouping == ChartDataGrouping.Separate)
                    {
                        width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflate) / this.ChartPlotSettingsCollection.Count;
                    }
                    else
                    {
                        width = 0;
                    }

                    continue;
                }

                LinePlotSettings lps = (LinePlotSettings)(object)currentPs;
                if (!lps.Visible)
                {
                    if (this.selectedGrouping == ChartDataGrouping.Separate)
                    {
                        width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflate) / this.ChartPlotSettingsCollection.Count;
                    }
                    else
                    {
                        width = 0;
                    }

                    continue;
                }

                // Draw the lines      
                Pen pen = null;
                Brush brushFill = lps.SeriesColor;
                // The series brush is replaced by a clone with opacity 0.5. Because the opacity is
                // assigned rather than multiplied, repeated renders keep it at 0.5.
                Brush tmpBrush = lps.SeriesColor.CloneCurrentValue();
                tmpBrush.Opacity = 0.5;
                lps.SeriesColor = tmpBrush.CloneCurrentValue();

                // LineStyle None leaves the pen null, so the line geometry gets no stroke.
                if (lps.LineStyle != LineDrawStyle.None)
                {
                    pen = new Pen(lps.SeriesColor, lps.StrokeThickness);
                    pen.StartLineCap = PenLineCap.Round;
                    pen.EndLineCap = PenLineCap.Round;
                    pen.DashStyle = GetDashStyleFromLineDrawStyle(lps.LineStyle);
                }

                if (lps.ShowMarker)
                {
                    if (lps.Axis == AxisLinePosition.Left)
                    {
                        dc.DrawGeometry(lps.SeriesColor, pen, lps.GetLinesGeometry(this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true));
                        // Markers use a 1-pixel pen in the series' dash style.
                        pen = new Pen(lps.SeriesColor, 1);
                        pen.DashStyle = GetDashStyleFromLineDrawStyle(lps.LineStyle);
                        dc.DrawGeometry(lps.SeriesColor, pen, lps.GetMarkersGeometry(this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true));

                        if (lps.Selected == true)
                        {
                            if (lps.StDev != StDevErrorBarsType.None || lps.ErrorBars != StDevErrorBarsType.None)
                            {
                                lps.ShowStDevAndErr = true;
                            }
                        }

                        // With markers, error lines are drawn for each item only once
                        // ShowStDevAndErr is on. Without markers they are attempted for every
                        // item, and DrawDevAndErrLines applies its own conditions.
                        if (lps.ShowStDevAndErr == true)
                        {
                            for (int i = 0; i < lps.Items.Count; i++)
                            {
                                DrawDevAndErrLines(dc, lps.Items[i], lps, k);
                            }
                        }
                    }
                    else
                    {
                        dc.DrawGeometry(lps.SeriesColor, pen, lps.GetLinesGeometry(this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true));
                        pen = new Pen(lps.SeriesColor, 1);
                        pen.DashStyle = GetDashStyleFromLineDrawStyle(lps.LineStyle);
                        dc.DrawGeometry(lps.SeriesColor, pen, lps.GetMarkersGeometry(this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true));

                        if (lps.Selected == true)
                        {
                            if (lps.StDev != StDevErrorBarsType.None || lps.ErrorBars != StDevErrorBarsType.None)
                            {
                                lps.ShowStDevAndErr = true;
                            }
                        }

                        if (lps.ShowStDevAndErr == true)
                        {
                            for (int i = 0; i < lps.Items.Count; i++)
                            {
                                DrawDevAndErrLines(dc, lps.Items[i], lps, k);
                            }
                        }
                    }
                }
                else
                {
                    if (lps.Axis == AxisLinePosition.Left)
                    {
                        dc.DrawGeometry(lps.SeriesColor, pen, lps.GetLinesGeometry(this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true));

                        for (int i = 0; i < lps.Items.Count; i++)
                        {
                            DrawDevAndErrLines(dc, lps.Items[i], lps, k);
                        }
                    }
                    else
                    {
                        dc.DrawGeometry(lps.SeriesColor, pen, lps.GetLinesGeometry(this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true));

                        for (int i = 0; i < lps.Items.Count; i++)
                        {
                            DrawDevAndErrLines(dc, lps.Items[i], lps, k);
                        }
                    }
                }

                // Fill the area    
                if (lps.LineFillStyle != Zenlelio.Micro.Graphics.FillStyle.None)
                {
                    // The fill baseline is the y axis' bottom end. It is raised to the zero line
                    // when the axis minimum is negative; otherwise it is lowered by the vertical
                    // zoom inflation.
                    double startPoint = 0;
                    double inf = 0;

                    if (this.ZoomY > 1)
                    {
                        inf = 0.5 * this.PlottingArea.Height * (this.ZoomY - 1.0);
                    }

                    if (currentPs.Axis == AxisLinePosition.Left)
                    {
                        startPoint = this.yAxisLeft.EndPoint.Y;
                        if (this.yAxisLeft.MinValue < 0)
                        {
                            startPoint -= this.yAxisLeft.GetPixelValue(Math.Abs(this.yAxisLeft.MinValue));
                        }
                        else
                        {
                            startPoint += inf;
                        }
                    }
                    else
                    {
                        startPoint = this.yAxisRight.EndPoint.Y;
                        if (this.yAxisRight.MinValue < 0)
                        {
                            startPoint -= this.yAxisRight.GetPixelValue(Math.Abs(this.yAxisRight.MinValue));
                        }
                        else
                        {
                            startPoint += inf;
                        }
                    }

                    // The fill brush is another copy of the half-opacity brush, set to the series'
                    // AreaAppearanceOpacity.
                    brushFill = tmpBrush.CloneCurrentValue();
                    brushFill.Opacity = currentPs.AreaAppearanceOpacity;

                    Brush pFillBrush = CreateFillAppearance(brushFill, Brushes.Transparent, lps.LineFillStyle);
                    Geometry g = null;

                    if (lps.Axis == AxisLinePosition.Left)
                    {
                        g = lps.GetFillLinesGeometry(startPoint, this.xAxisBottom, this.yAxisLeft, width, this.xAxisLabelsOffset, true);
                    }
                    else
                    {
                        g = lps.GetFillLinesGeometry(startPoint, this.xAxisBottom, this.yAxisRight, width, this.xAxisLabelsOffset, true);
                    }
                    
                    dc.DrawGeometry(pFillBrush, new Pen(brushFill, 0), g);
                    // Error lines are drawn again after the fill, which paints them over the
                    // filled area.
                    for (int i = 0; i < lps.Items.Count; i++)
                    {
                        DrawDevAndErrLines(dc, lps.Items[i], lps, k);
                    }
                }

                // Draw the text values
                if (lps.ShowValues)
                {
                    // With label grouping, each group's values are averaged into one text placed
                    // at the group's x position. Without it, each item is labelled at its own
                    // position.
                    int labelsCounter = 0;
                    int labelsCountTicks = 0;
                    int counter = 0;

                    double itemXVal = 0.0;
                    for (int i = 0; i < lps.Items.Count; i++)
                    {
                        LineItem lItem = lps.Items[i];

                        if (lItem.ItemValueY.GetType().Equals(typeof(DBNull)))
                        {
                            continue;
                        }

                        // Calculate the item y. value
                        double yVal = ChartValuesConverters.ObjectToDouble(lItem.ItemValueY);
                        if (double.IsNaN(yVal))
                        {
                            continue;
                        }

                        Point pt = new Point();
                        FormattedText text;

                        if (this.xAxisLabelsOffset > 1)
                        {
                            labelsCountTicks = this.xAxisLabelsOffset;
                            if (labelsCounter == labelsCount - 1 && this.xAxisLabelsOffset > 1)
                            {
                                if (this.selectedGrouping == ChartDataGrouping.Separate)
                                {
                                    labelsCountTicks = this.xAxisBottom.ScaleInfo.MaxValueCount - labelsCounter * this.xAxisLabelsOffset;
                                }
                                else if (this.selectedGrouping == ChartDataGrouping.Interleaved)
                                {
                                    labelsCountTicks = this.categoryCount - labelsCounter * this.xAxisLabelsOffset;
                                }
                            }

                            // Groups are counted as in the bar paths: the item that overflows a
                            // group is revisited through --i, and the last item closes its group
                            // directly.
                            if (counter < labelsCountTicks)
                            {
                                itemXVal += yVal;
                                ++counter;

                                if (i < lps.Items.Count - 1)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                --i;
                            }

                            itemXVal /= counter;
                            text = new FormattedText(itemXVal.ToString(lps.FormatValuesDisplay), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, lps.SeriesColor);
                            // x comes from the group index on the bottom axis plus the series slot
                            // offset; y is the pixel height of the average above the axis end.
                            double xVal = this.xAxisBottom.GetPixelValue(labelsCounter);
                            pt.X = this.xAxisBottom.StartPoint.X + width + xVal;
                            if (lps.Axis == AxisLinePosition.Left)
                            {
                                pt.Y = this.yAxisLeft.EndPoint.Y - this.yAxisLeft.GetPixelValue(itemXVal);
                            }
                            else
                            {
                                pt.Y = this.yAxisRight.EndPoint.Y - this.yAxisRight.GetPixelValue(itemXVal);
                            }

                            counter = 0;
                            itemXVal = 0;
                            ++labelsCounter;
                        }
                        else
                        {
                            text = new FormattedText(yVal.ToString(lps.FormatValuesDisplay), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, lps.SeriesColor);
                            pt = lItem.ItemPoint;
                            // Ungrouped texts keep the item's y, but take x from the item index on
                            // the bottom axis plus the slot offset.
                            pt.X = this.xAxisBottom.StartPoint.X + width + this.xAxisBottom.GetPixelValue(i);
                        }
                        
                        Rect rVal = new Rect();
                        // Each placement builds the text's bounding box, shifts it by the pan into
                        // screen space and draws only if the box lies wholly inside the plotting
                        // area. Vertical placements rotate 270 degrees around the anchor, so the
                        // text reads upward.
                        switch (currentPs.SelectedTextDirection)
                        {
                            case ValuesTextPosition.AboveVertical:
                                {
                                    pt.Y -= lps.MarkTypeSize / 2.0 + 2;
                                    pt.X -= text.Height / 2;
                                    rVal = new Rect(new Point(pt.X, pt.Y - text.Width), new Size(text.Height, text.Width));

                                    rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                                    if (this.PlottingArea.Contains(rVal))
                                    {
                                        dc.PushTransform(new RotateTransform(270, pt.X, pt.Y));
                                        dc.DrawText(text, new Point(pt.X, pt.Y));
                                        dc.Pop();
                                    }
                                }

                                break;
                            case ValuesTextPosition.InsideVertical:
                                {
                                    pt.Y += lps.MarkTypeSize / 2.0 + 2;
                                    pt.X -= text.Height / 2;
                                    rVal = new Rect(new Point(pt.X, pt.Y), new Size(text.Height, text.Width));
                                    pt.Y += text.Width;

                                    rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                                    if (this.PlottingArea.Contains(rVal))
                                    {
                                        dc.PushTransform(new RotateTransform(270, pt.X, pt.Y));
                                        dc.DrawText(text, new Point(pt.X, pt.Y));
                                        dc.Pop();
                                    }
                                }

                                break;
                            case ValuesTextPosition.AboveHorizontal:
                            default:
                                {
                                    pt.Y -= lps.MarkTypeSize / 2.0 + 2;
                                    pt.Y -= text.Height;
                                    pt.X -= text.Width / 2;
                                    rVal = new Rect(new Point(pt.X, pt.Y), new Size(text.Width, text.Height));

                                    rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                                    if (this.PlottingArea.Contains(rVal))
                                    {
                                        dc.DrawText(text, new Point(pt.X, pt.Y));
                                    }
                                }

                                break;
                            // Writes one character per row, going down from just below the marker.
                            // The box is sized from the first character's width and height.
                            case ValuesTextPosition.Stacked:
                                {
                                    char[] characters = yVal.ToString(lps.FormatValuesDisplay).ToCharArray();
                                    text = new FormattedText(characters[0].ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, lps.SeriesColor);

                                    pt.Y += lps.MarkTypeSize / 2.0 + 2;
                                    pt.X -= text.WidthIncludingTrailingWhitespace / 2;
                                    rVal = new Rect(new Point(pt.X, pt.Y), new Size(text.WidthIncludingTrailingWhitespace, characters.Count() * text.Height));

                                    rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                                    if (this.PlottingArea.Contains(rVal))
                                    {
                                        foreach (var chr in characters)
                                        {
                                            text = new FormattedText(chr.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, lps.SeriesColor);
                                            dc.DrawText(text, new Point(pt.X, pt.Y));
                                            pt.Y += text.Height;
                                        }
                                    }
                                }

                                break;
                        }
                    }
                }

                // The slot offset advances after each line series, as for the skipped ones above.
                if (this.selectedGrouping == ChartDataGrouping.Separate)
                {
                    width += (this.xAxisBottom.BoundingRect.Width + 2.0 * inflate) / this.ChartPlotSettingsCollection.Count;
                }
                else
                {
                    width = 0;
                }
            }
        }

        /// <summary>
        /// Draws the development and error lines.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="lps">The line plot settings.</param>
        /// <param name="index">The index.</param>
        private void DrawDevAndErrLines(DrawingContext dc, LineItem item, LinePlotSettings lps, int index)
        {
            // Same choice as for bars: ErrorBarsTabChanged 0 draws standard deviation and 1 draws
            // standard error. A fixed source needs a nonzero value and a type other than None; a
            // column source computes the statistic from data series index.
            if (lps.SourceForValuesStDev == SourceForValuesType.Fixed && lps.StDevValue != 0 && lps.StDev != StDevErrorBarsType.None && this.ErrorBarsTabChanged == 0)
            {
                this.DrawStDevFixedLines(dc, item, lps);
            }
            else if (lps.SourceForValuesStDev == SourceForValuesType.FromColumns && this.ErrorBarsTabChanged == 0)
            {
                this.DrawStDevFromColumnsLines(dc, item, lps, index);
            }

            if (lps.SourceForValuesErrBars == SourceForValuesType.Fixed && lps.ErrorBarsValue != 0 && lps.ErrorBars != StDevErrorBarsType.None && this.ErrorBarsTabChanged == 1)
            {
                this.DrawStErrFixedLines(dc, item, lps);
            }
            else if (lps.SourceForValuesErrBars == SourceForValuesType.FromColumns && this.ErrorBarsTabChanged == 1)
            {
                this.DrawStErrFromColumnsLines(dc, item, lps, index);
            }
        }

        /// <summary>
        /// Draws the standard deviation fixed lines.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="lps">The line plot settings.</param>
        private void DrawStDevFixedLines(DrawingContext dc, LineItem item, LinePlotSettings lps)
        {
            // No value is passed, so the fixed StDevValue is used.
            this.DoDrawingStDevLines(dc, item, lps);          
        }

        /// <summary>
        /// Draws the standard error fixed lines.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="lps">The line plot settings.</param>
        private void DrawStErrFixedLines(DrawingContext dc, LineItem item, LinePlotSettings lps)
        {
            this.DoDrawingStErrLines(dc, item, lps);
        }

        /// <summary>
        /// Draws the standard deviation from columns lines.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="lps">The line plot settings.</param>
        /// <param name="index">The index.</param>
        private void DrawStDevFromColumnsLines(DrawingContext dc, LineItem item, LinePlotSettings lps, int index)
        {
            // The whole data series at index supplies the deviation, so every point of the series
            // gets the same length.
            double standardDeviation = this.CalculateStDev(index);

            this.DoDrawingStDevLines(dc, item, lps, standardDeviation);
        }

        /// <summary>
        /// Draw standard error from columns lines.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="lps">The line plot settings.</param>
        /// <param name="index">The index.</param>
        private void DrawStErrFromColumnsLines(DrawingContext dc, LineItem item, LinePlotSettings lps, int index)
        {
            double standardError = this.CalculateStErr(index);

            this.DoDrawingStErrLines(dc, item, lps, standardError);
        }

        /// <summary>
        /// Does the drawing for the standard deviation lines.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="lps">The line plot settings.</param>
        /// <param name="standardDeviation">The standard deviation.</param>
        private void DoDrawingStDevLines(DrawingContext dc, LineItem item, LinePlotSettings lps, double standardDeviation = 0)
        {
            // A zero deviation falls back to StDevValue. The x arithmetic reduces to the point's
            // own X for the vertical line (X + 10 - 20 / 2), and to X - 10 .. X + 10 for caps, a
            // 20-pixel cap centred on the point. One-sided lines run from the point up by the
            // deviation; two-sided lines span it both ways.
            if (standardDeviation == 0)
            {
                standardDeviation = lps.StDevValue;
            }

            AxisLinePosition axisLinePosition = lps.Axis;
            standardDeviation = this.ScalingYValue(standardDeviation, axisLinePosition);

            if (lps.StDev == StDevErrorBarsType.OneSided)
            {
                dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y), new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardDeviation));
                if (lps.StDevBarsWithCaps == true)
                {
                    dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness), new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardDeviation), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardDeviation));
                }
            }

            if (lps.StDev == StDevErrorBarsType.TwoSided)
            {
                dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardDeviation), new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardDeviation));
                if (lps.StDevBarsWithCaps == true)
                {
                    dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness), new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardDeviation), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardDeviation));
                    dc.DrawLine(new Pen(lps.StDevLineColor, lps.StDevStrokeThickness), new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardDeviation), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y + standardDeviation));
                }
            }
        }

        /// <summary>
        /// Does the drawing for the standard error lines.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="lps">The line plot settings.</param>
        /// <param name="standardError">The standard error.</param>
        private void DoDrawingStErrLines(DrawingContext dc, LineItem item, LinePlotSettings lps, double standardError = 0)
        {
            // Same geometry as the deviation lines, using the standard-error colour, thickness,
            // caps and fixed ErrorBarsValue fallback.
            if (standardError == 0)
            {
                standardError = lps.ErrorBarsValue;
            }

            AxisLinePosition axisLinePosition = lps.Axis;
            standardError = this.ScalingYValue(standardError, axisLinePosition);

            if (lps.ErrorBars == StDevErrorBarsType.OneSided)
            {
                dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y), new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
                if (lps.StErrBarsWithCaps == true)
                {
                    dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness), new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardError), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
                }
            }

            if (lps.ErrorBars == StDevErrorBarsType.TwoSided)
            {
                dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardError), new Point(item.ItemPoint.X - 10 - (item.ItemPoint.X - 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
                if (lps.StErrBarsWithCaps == true)
                {
                    dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness), new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y - standardError), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y - standardError));
                    dc.DrawLine(new Pen(lps.StErrLineColor, lps.StErrStrokeThickness), new Point(item.ItemPoint.X - (item.ItemPoint.X + 10 - item.ItemPoint.X + 10) / 2, item.ItemPoint.Y + standardError), new Point(item.ItemPoint.X + 10 - (item.ItemPoint.X + 10 - item.ItemPoint.X - 10) / 2, item.ItemPoint.Y + standardError));
                }
            }
        }

        /// <summary>
        /// Renders to device.
        /// </summary>
        /// <param name="dc">The device context.</param>
        private void Draw(DrawingContext dc)
        {
            // Bars come first for the active grouping, then lines on top. labelsCount is the
            // number of label groups, or of categories or values when ungrouped, and is passed to
            // both. With any other grouping value no bars are drawn and labelsCount stays 1.
            if (this.ChartPlotSettingsCollection == null || this.ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            int labelsCount = 1;
            if (this.selectedGrouping == ChartDataGrouping.Interleaved)
            {
                // Interleaved counts categories, and Separate counts the bottom axis' values. The
                // stepping loop turns the count into a number of groups: 7 with offset 3 gives 2
                // groups, of 3 and 4.
                labelsCount = this.categoryCount;
                if (this.xAxisLabelsOffset > 1)
                {
                    int index = 1;
                    int count = 0;
                    while (index < this.categoryCount)
                    {
                        index += this.xAxisLabelsOffset;
                        ++count;
                    }

                    labelsCount = Math.Max(count, 1);
                }

                this.DrawBarsInterleaved(labelsCount, dc);
            }
            else if (this.selectedGrouping == ChartDataGrouping.Separate)
            {
                labelsCount = this.xAxisBottom.ScaleInfo.MaxValueCount;
                if (this.xAxisLabelsOffset > 1)
                {
                    int index = 1;
                    int count = 0;

                    while (index < this.xAxisBottom.ScaleInfo.MaxValueCount)
                    {
                        index += this.xAxisLabelsOffset;
                        ++count;
                    }

                    labelsCount = Math.Max(count, 1);
                }

                this.DrawBarsSeparate(labelsCount, dc);
            }

            this.DrawLines(labelsCount, dc);
        }

        /// <summary>
        /// Calculates the points and rectangles.
        /// </summary>
        private void CalculatePointsAndRectangles()
        {
            // Skipped until a plotting area exists. Otherwise every item's rectangle or point is
            // refreshed for the current grouping, zoom, gap and overlap.
            if (this.PlottingArea.Equals(Rect.Empty))
            {
                return;
            }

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
        /// Calculates the interleaved.
        /// </summary>
        private void CalculateInterleaved()
        {
            if (this.ChartPlotSettingsCollection == null || this.ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            // inflate is half the extra width from horizontal zoom and shifts everything left:
            // width 400 at ZoomX 2 gives 200. Vertical inflation applies only when zoomed in.
            double inflate = 0.5 * this.PlottingArea.Width * (this.ZoomX - 1.0);
            double inflateY = 0;

            if (this.ZoomY > 1)
            {
                inflateY = 0.5 * this.PlottingArea.Height * (this.ZoomY - 1.0);
            }

            // Categories follow the bottom axis' major values. factor is the zoomed width of one
            // category, or of one label group when grouping is on: width 400, ZoomX 1 and 8
            // categories give 50.
            this.categoryCount = this.xAxisBottom.AxisMajorValues.Count;
            double factor = this.ZoomX * this.PlottingArea.Width / (Math.Max(this.categoryCount, 1));

            int labelsCount = this.categoryCount;
            if (this.xAxisLabelsOffset > 1)
            {
                int index = 1;
                int count = 0;

                while (index < this.categoryCount)
                {
                    index += this.xAxisLabelsOffset;
                    ++count;
                }

                labelsCount = Math.Max(count, 1);
                factor = this.ZoomX * this.PlottingArea.Width / (Math.Max(labelsCount, 1));
            }

            int bar = 0; // Represents the series (Series1, Series2, Series3). Only bars

            // Zoom and Pan operations
            // We must identify here, each value
            // and each line series
            for (int i = 0; i < this.ChartPlotSettingsCollection.Count; ++i)
            {
                PlotSettings ps = this.ChartPlotSettingsCollection[i];
                if (ps == null)
                {
                    continue;
                }

                // ps.Visible value isn't taken in consideration here. it is used just in rendering.
                // In this way the user can activate/deactivate a series while he is zooming or panning parts of the graph
                if (ps.PlotType == CategoryPlotType.Line)
                {
                    LinePlotSettings lps = (LinePlotSettings)(object)ps;

                    double actualFactor = factor;
                    int xOffset = this.xAxisLabelsOffset;
                    int itemIndex = 0;
                    double itemXValue = 0;
                    int counter = 0;

                    // Grouped line items are averaged per group. The averaged point is written to
                    // the item that closes the group and copied back to the group's earlier items,
                    // so all share one position.
                    for (int j = 0; j < lps.Items.Count; ++j)
                    {
                        if (lps.Items[j].ItemValueY == null || lps.Items[j].ItemValueY.GetType().Equals(typeof(DBNull)))
                        {
                            continue;
                        }

                        double yVal = ChartValuesConverters.ObjectToDouble(lps.Items[j].ItemValueY);
                        if (double.IsNaN(yVal))
                        {
                            continue;
                        }

                        if (xOffset > 1)
                        {
                            xOffset = this.xAxisLabelsOffset;
                            if (itemIndex == labelsCount - 1)
                            {
                                xOffset = this.categoryCount - itemIndex * this.xAxisLabelsOffset;
                            }

                            if (counter < xOffset)
                            {
                                itemXValue += yVal;
                                ++counter;

                                if (j >= lps.Items.Count - 1)
                                {
                                    yVal = itemXValue / counter;
                                    itemXValue = 0;
                                    counter = 0;
                                    ++itemIndex;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                --j;
                                yVal = itemXValue / counter;
                                itemXValue = 0;
                                counter = 0;
                                ++itemIndex;
                            }
                        }
                        else
                        {
                            ++itemIndex;
                            yVal = ChartValuesConverters.ObjectToDouble(lps.Items[j].ItemValueY);
                            if (double.IsNaN(yVal))
                            {
                                continue;
                            }
                        }
  
                        Rect r = this.PlottingArea;
                        // x steps by factor for each item index j, and the point is centred in
                        // that step.
                        double x = r.Left + j * factor - inflate;
                        double val = yVal;

                        // On a linear axis values are measured from the axis minimum: with minimum
                        // 10, a value of 35 is placed 25 units up.
                        if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                        {
                            if (this.yAxisLeft.ScaleType == ChartScaleType.Linear)
                            {
                                val = yVal - this.yAxisLeft.MinValue;
                            }
                        }
                        else
                        {
                            if (this.yAxisRight.ScaleType == ChartScaleType.Linear)
                            {
                                val = yVal - this.yAxisRight.MinValue;
                            }
                        }

                        // Any failure while converting to pixels is swallowed, leaving that item's
                        // previous point.
                        try
                        {
                            // Compute the envelope
                            double endPoint = 0;
                            double yPxVal = 0;
                            if (ps.Axis == AxisLinePosition.Left)
                            {
                                yPxVal = this.yAxisLeft.GetPixelValue(val);
                                endPoint = this.yAxisLeft.EndPoint.Y;
                            }
                            else
                            {
                                yPxVal = this.yAxisRight.GetPixelValue(val);
                                endPoint = this.yAxisRight.EndPoint.Y;
                            }

                            double y = endPoint - yPxVal;
                            double centeredX = x + actualFactor / 2.0;
                            Point ptOutput = new Point(centeredX, y);
                            lps.Items[j].ItemPoint = ptOutput;

                            if (xOffset > 1)
                            {
                                int tic = xOffset - 1;
                                if (j <= lps.Items.Count - 1)
                                {
                                    int start = Math.Max(j - tic, 0);
                                    for (int k = j - 1; k >= start; k--)
                                    {
                                        lps.Items[k].ItemPoint = ptOutput;
                                    }
                                }
                            }
                        }
                        catch 
                        {
                        }
                    }
                }
                else if (ps.PlotType == CategoryPlotType.Bar)
                {
                    // Bar slots are shared by every bar series, visible or not; only line series
                    // are subtracted from the count.
                    int numberOfBars = this.ChartPlotSettingsCollection.Count;
                    for (int k = 0; k < this.ChartPlotSettingsCollection.Count; ++k)
                    {
                        PlotSettings pse = this.ChartPlotSettingsCollection[k];
                        if (pse != null && pse.PlotType != CategoryPlotType.Bar)
                        {
                            --numberOfBars;
                        }
                    }

                    // factor 100 and gap 40 leave xFP = 60 for the bars of one category, centred
                    // with 20 pixels on either side.
                    double ff = (100 - this.barGapFactor) / 100;
                    double xFP = factor * ff;

                    double widthOfBar = xFP / Math.Max(numberOfBars, 1);
                    double bw = widthOfBar;

                    double dist = 0.0;

                    // With three bars and overlap 0, each bar is 20 wide. Overlap 50 gives bw = 60
                    // / (1 + 0.5 * 2) = 30, so each bar covers half of its neighbour.
                    if (0 == this.barOverlapFactor)
                    {
                        bw = widthOfBar;
                    }
                    else if (0 < this.barOverlapFactor && this.barOverlapFactor <= 100)
                    {
                        if (numberOfBars == 1)
                        {
                            bw = widthOfBar;
                        }
                        else
                        {
                            bw = xFP / (1 + (1 - this.barOverlapFactor / 100) * (numberOfBars - 1));
                        }
                    }
                    else if (-100 <= this.barOverlapFactor && this.barOverlapFactor < 0)
                    {
                        // dist is 0, so this is widthOfBar * (1 + overlap / 100): overlap -50 with
                        // width 20 gives 10.
                        bw = widthOfBar + (widthOfBar - dist) * (this.barOverlapFactor / 100);
                    }

                    // dw spaces the bars so the last one ends at xFP: bw 20 gives dw 20 (edge to
                    // edge), bw 30 gives 15, and bw 10 gives 25, leaving 15-pixel gaps.
                    double dw = numberOfBars > 1 ? (xFP - bw) / (numberOfBars - 1) : 0.0;
                    BarPlotSettings bps = (BarPlotSettings)(object)ps;
                    int counter = 0;
                    int labelsCountTicks = 0;
                    // labelsCountItems is both the grouping switch and the current group size.
                    // labelsCountTicks counts emitted bars and gives the 1-based slot of the
                    // current one.
                    int labelsCountItems = this.xAxisLabelsOffset;
                    double itemValue = 0;
                    double yVal = 0;

                    for (int j = 0; j < bps.Items.Count; ++j)
                    {
                        if (labelsCountItems > 1)
                        {
                            yVal = ChartValuesConverters.ObjectToDouble(bps.Items[j].ItemValueY);
                            if (double.IsNaN(yVal))
                            {
                                yVal = 0;
                            }

                            labelsCountItems = this.xAxisLabelsOffset;
                            if (labelsCountTicks == labelsCount - 1)
                            {
                                labelsCountItems = this.categoryCount - labelsCountTicks * this.xAxisLabelsOffset;
                            }

                            // Items are summed until the group is full, with NaN as 0. The item
                            // that overflows closes the group and is revisited through --j; the
                            // final item closes the last group directly.
                            if (counter < labelsCountItems)
                            {
                                itemValue += yVal;
                                ++counter;

                                if (j >= bps.Items.Count - 1)
                                {
                                    yVal = itemValue / counter;
                                    itemValue = 0;
                                    counter = 0;
                                    ++labelsCountTicks;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                --j;
                                yVal = itemValue / counter;
                                itemValue = 0;
                                counter = 0;
                                ++labelsCountTicks;
                            }
                        }
                        else
                        {
                            ++labelsCountTicks;
                            yVal = ChartValuesConverters.ObjectToDouble(bps.Items[j].ItemValueY);
                            if (double.IsNaN(yVal))
                            {
                                continue;
                            }
                        }

                        // The slot starts factor per emitted bar from the left edge, minus the
                        // zoom inflation, and the bar block is centred in it. rect.X then adds bar
                        // * dw for this series' place in the block.
                        double x = PlottingArea.Left - inflate;
                        x += (labelsCountTicks - 1) * factor;

                        double centeredX = x + (factor - xFP) / 2.0;
                        double val = yVal;
                        // On a linear axis with a positive minimum, bars are measured from that
                        // minimum. Negative values on a logarithmic axis are pinned to the axis
                        // minimum.
                        if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                        {
                            if (this.yAxisLeft.ScaleType == ChartScaleType.Linear && this.yAxisLeft.MinValue > 0)
                            {
                                val -= this.yAxisLeft.MinValue;
                            }
                            else if (val < 0 && this.yAxisLeft.ScaleType == ChartScaleType.Logarithmic)
                            {
                                val = this.yAxisLeft.MinValue;
                            }
                        }
                        else
                        {
                            if (this.yAxisRight.ScaleType == ChartScaleType.Linear && this.yAxisRight.MinValue > 0)
                            {
                                val -= this.yAxisRight.MinValue;
                            }
                            else if (val < 0 && this.yAxisRight.ScaleType == ChartScaleType.Logarithmic)
                            {
                                val = this.yAxisRight.MinValue;
                            }
                        }

                        try
                        {
                            // Compute the envelope
                            double endPoint = 0;
                            Rect rect = new Rect();
                            rect.X = centeredX + bar * dw;
                            double yPxVal = 0;
                            if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                            {
                                // endPoint becomes the bar's base line. On a linear axis that goes
                                // negative, the axis end is raised to the zero line (minimum -20
                                // raises it by the pixel length of 20). On a logarithmic axis
                                // whose minimum lies between 0 and 1, it is raised to the line of
                                // value 1, and heights are measured from 1 in either direction.
                                yPxVal = this.yAxisLeft.GetPixelValue(Math.Abs(val));
                                endPoint = this.yAxisLeft.EndPoint.Y;
                                if (this.yAxisLeft.ScaleType == ChartScaleType.Linear && this.yAxisLeft.MinValue < 0)
                                {
                                    endPoint -= this.yAxisLeft.GetPixelValue(Math.Abs(this.yAxisLeft.MinValue));
                                }
                                else 
                                {
                                    if (this.yAxisLeft.ScaleType == ChartScaleType.Logarithmic && this.yAxisLeft.MinValue > 0 && this.yAxisLeft.MinValue < 1)
                                    {
                                        endPoint -= this.yAxisLeft.GetPixelValue(1);
                                        if (yVal >= 1)
                                        {
                                            yPxVal -= this.yAxisLeft.GetPixelValue(1);
                                        }
                                        else
                                        {
                                            yPxVal = this.yAxisLeft.GetPixelValue(1) - yPxVal;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                yPxVal = this.yAxisRight.GetPixelValue(Math.Abs(val));
                                endPoint = this.yAxisRight.EndPoint.Y;
                                if (this.yAxisRight.ScaleType == ChartScaleType.Linear && this.yAxisRight.MinValue < 0)
                                {
                                    endPoint -= this.yAxisRight.GetPixelValue(Math.Abs(this.yAxisRight.MinValue));
                                }
                                else 
                                {
                                    if (this.yAxisRight.ScaleType == ChartScaleType.Logarithmic && this.yAxisRight.MinValue > 0 && this.yAxisRight.MinValue < 1)
                                    {
                                        endPoint -= this.yAxisRight.GetPixelValue(1);
                                        if (yVal >= 1)
                                        {
                                            yPxVal -= this.yAxisRight.GetPixelValue(1);
                                        }
                                        else
                                        {
                                            yPxVal = this.yAxisRight.GetPixelValue(1) - yPxVal;
                                        }
                                    }
                                }
                            }

                            // Screen y grows downward. A positive linear bar has its top at
                            // endPoint minus the height; a negative one keeps its top on the base
                            // line and extends down. Vertical zoom adds inflateY to the height,
                            // and when the minimum is not negative the top is moved back, so the
                            // extra length lies below the base line.
                            rect.Y = endPoint;
                            if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                            {
                                if (this.yAxisLeft.ScaleType == ChartScaleType.Linear)
                                {
                                    yPxVal += inflateY;

                                    if (yVal >= 0)
                                    {
                                        rect.Y -= yPxVal;

                                        if (this.yAxisLeft.MinValue >= 0)
                                        {
                                            rect.Y += inflateY;
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.yAxisLeft.MinValue > 0 && this.yAxisLeft.MinValue < 1)
                                    {
                                        if (yVal > 1)
                                        {
                                            rect.Y -= yPxVal;
                                        }
                                    }
                                    else 
                                    {
                                        yPxVal += inflateY;
                                        rect.Y -= yPxVal;
                                        rect.Y += inflateY;
                                    }
                                }
                            }
                            else
                            {
                                if (this.yAxisRight.ScaleType == ChartScaleType.Linear)
                                {
                                    yPxVal += inflateY;

                                    if (yVal >= 0)
                                    {
                                        rect.Y -= yPxVal;

                                        if (this.yAxisRight.MinValue >= 0)
                                        {
                                            rect.Y += inflateY;
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.yAxisRight.MinValue > 0 && this.yAxisRight.MinValue < 1)
                                    {
                                        if (yVal > 1)
                                        {
                                            rect.Y -= yPxVal;
                                        }
                                    }
                                    else 
                                    {
                                        yPxVal += inflateY;
                                        rect.Y -= yPxVal;
                                        rect.Y += inflateY;
                                    }
                                }
                            }
                            
                            rect.Width = bw;
                            rect.Height = yPxVal;
                            bps.Items[j].ItemRect = rect;

                            // Grouped items all receive the rectangle of the item that closed
                            // their group, which the selection handles and the grouped drawing
                            // rely on.
                            if (labelsCountItems > 1)
                            {
                                int tic = labelsCountItems - 1;
                                if (j <= bps.Items.Count - 1)
                                {
                                    int start = Math.Max(j - tic, 0);
                                    for (int k = j - 1; k >= start; k--)
                                    {
                                        bps.Items[k].ItemRect = rect;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }

                    // bar counts bar series whether they are visible or not, so every series keeps
                    // its place in the block when others are hidden.
                    ++bar;
                }
            }
        }

        /// <summary>
        /// Calculates the separated.
        /// </summary>
        private void CalculateSeparated()
        {
            if (this.ChartPlotSettingsCollection == null || this.ChartPlotSettingsCollection.Count == 0)
            {
                return;
            }

            double inflate = 0.5 * this.PlottingArea.Width * (ZoomX - 1.0);
            double inflateY = 0;

            if (this.ZoomY > 1)
            {
                inflateY = 0.5 * this.PlottingArea.Height * (ZoomY - 1.0);
            }

            // categoryCount becomes the number of plots, one slot per series.
            this.categoryCount = this.yAxisLeft.ScaleInfo.PlotCount;

            // Zoom and Pan operations
            // We must identify here, each value
            // and each line series
            for (int i = 0; i < this.ChartPlotSettingsCollection.Count; ++i)
            {
                PlotSettings ps = this.ChartPlotSettingsCollection[i];
                // Unlike the interleaved pass, hidden series are skipped here, so their items keep
                // their previous geometry.
                if (ps == null || !ps.Visible)
                {
                    continue;
                }

                // Series i gets a slot of width factor = ZoomX * width / plot count, starting at i
                // * factor: width 600 with three plots gives slots starting at 0, 200 and 400
                // before the inflation shift.
                double factor = this.ZoomX * this.PlottingArea.Width / (Math.Max(this.yAxisLeft.ScaleInfo.PlotCount, 1));
                double x = this.PlottingArea.Left + i * factor - inflate;

                if (this.ChartPlotSettingsCollection[i].PlotType == CategoryPlotType.Line)
                {
                    // Line points split the slot into MaxValueCount sub-slots and sit at their
                    // centres: a 200-wide slot with 4 values puts points at 25, 75, 125 and 175.
                    double actualFactor = factor / Math.Max(this.yAxisLeft.ScaleInfo.MaxValueCount, 1);
                    LinePlotSettings lps = (LinePlotSettings)(object)ps;

                    for (int j = 0; j < lps.Items.Count; ++j)
                    {
                        if (lps.Items[j].ItemValueY.GetType().Equals(typeof(DBNull)))
                        {
                            continue;
                        }

                        double yVal = ChartValuesConverters.ObjectToDouble(lps.Items[j].ItemValueY);
                        if (double.IsNaN(yVal))
                        {
                            continue;
                        }

                        double val = yVal;
                        if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                        {
                            if (this.yAxisLeft.ScaleType == ChartScaleType.Linear)
                            {
                                val -= this.yAxisLeft.MinValue;
                            }
                        }
                        else
                        {
                            if (this.yAxisRight.ScaleType == ChartScaleType.Linear)
                            {
                                val -= this.yAxisRight.MinValue;
                            }
                        }

                        try
                        {
                            // Compute the envelope
                            double endPoint = 0;
                            double yPxVal = 0;
                            if (ps.Axis == AxisLinePosition.Left)
                            {
                                yPxVal = this.yAxisLeft.GetPixelValue(val);
                                endPoint = this.yAxisLeft.EndPoint.Y;
                            }
                            else
                            {
                                yPxVal = this.yAxisRight.GetPixelValue(val);
                                endPoint = this.yAxisRight.EndPoint.Y;
                            }

                            double y = endPoint - yPxVal;
                            double centeredX = x + j * actualFactor + actualFactor / 2.0;
                            Point ptOutput = new Point(centeredX, y);
                            lps.Items[j].ItemPoint = ptOutput;
                        }
                        catch 
                        {
                        }
                    }
                }
                else if (ps.PlotType == CategoryPlotType.Bar)
                {
                    // Within a slot, the bars are the series' own values. widthOfBar divides xFP
                    // by the value count, or by the label group count when grouping is on.
                    double ff = (100 - this.barGapFactor) / 100;
                    double xFP = factor * ff;

                    double widthOfBar = xFP / Math.Max(this.yAxisLeft.ScaleInfo.MaxValueCount, 1);
                    double bw = widthOfBar;

                    double dist = 0.0;

                    if (this.xAxisLabelsOffset > 1)
                    {
                        int index = 1;
                        int count = 0;
                        while (index < this.yAxisLeft.ScaleInfo.MaxValueCount)
                        {
                            index += this.xAxisLabelsOffset;
                            ++count;
                        }

                        int labelsCount = Math.Max(count, 1);
                        widthOfBar = xFP / Math.Max(labelsCount, 1);
                    }

                    if (0 == this.barOverlapFactor)
                    {
                        bw = widthOfBar;
                    }
                    else if (0 < this.barOverlapFactor && this.barOverlapFactor <= 100)
                    {
                        if (this.yAxisLeft.ScaleInfo.MaxValueCount == 1)
                        {
                            bw = widthOfBar;
                        }
                        else
                        {
                            int index = 1;
                            int count = 0;
                            if (this.xAxisLabelsOffset > 1)
                            {
                                while (index < this.yAxisLeft.ScaleInfo.MaxValueCount)
                                {
                                    index += this.xAxisLabelsOffset;
                                    ++count;
                                }
                            }

                            // Without grouping, count stays 0, so the overlap formula uses 2 bars
                            // whatever the value count.
                            int labelCount = Math.Max(count, 2);

                            bw = xFP / (1 + (1 - this.barOverlapFactor / 100) * (labelCount - 1));
                        }
                    }
                    else if (-100 <= this.barOverlapFactor && this.barOverlapFactor < 0)
                    {
                        bw = widthOfBar + (widthOfBar - dist) * (this.barOverlapFactor / 100);
                    }

                    // Slicing of bars
                    double startX = x + (factor - xFP) / 2.0;
                    double dw = 0;
                    int maxValue = this.yAxisLeft.ScaleInfo.MaxValueCount;

                    if (this.yAxisLeft.ScaleInfo.MaxValueCount > 1)
                    {
                        if (this.xAxisLabelsOffset > 1)
                        {
                            int index = 1;
                            int count = 0;
                            // The group count here comes from the x axis' value count, while the
                            // widths above use the left y axis' MaxValueCount.
                            while (index < this.xAxisBottom.ScaleInfo.MaxValueCount)
                            {
                                index += this.xAxisLabelsOffset;
                                ++count;
                            }

                            maxValue = Math.Max(count, 1);
                            maxValue = Math.Max(maxValue, 2);
                        }

                        dw = (xFP - bw) / (maxValue - 1);
                    }

                    BarPlotSettings bps = (BarPlotSettings)(object)ps;
                    int counter = 0;
                    int labelsCountTicks = 0;
                    int labelsCountItems = this.xAxisLabelsOffset;
                    double itemValue = 0;
                    double yVal = 0;
                    // Grouping follows the interleaved pass, with maxValue marking the last group,
                    // whose size takes the rest of the x axis' values.
                    for (int j = 0; j < bps.Items.Count; ++j)
                    {
                        if (labelsCountItems > 1)
                        {
                            yVal = ChartValuesConverters.ObjectToDouble(bps.Items[j].ItemValueY);
                            if (double.IsNaN(yVal))
                            {
                                yVal = 0;
                            }

                            labelsCountItems = this.xAxisLabelsOffset;
                            if (labelsCountTicks == maxValue - 1)
                            {
                                labelsCountItems = this.xAxisBottom.ScaleInfo.MaxValueCount - labelsCountTicks * this.xAxisLabelsOffset;
                            }

                            if (counter < labelsCountItems)
                            {
                                itemValue += yVal;
                                ++counter;

                                if (j >= bps.Items.Count - 1)
                                {
                                    yVal = itemValue / counter;
                                    itemValue = 0;
                                    counter = 0;
                                    ++labelsCountTicks;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                --j;
                                yVal = itemValue / counter;
                                itemValue = 0;
                                counter = 0;
                                ++labelsCountTicks;
                            }
                        }
                        else
                        {
                            ++labelsCountTicks;
                            yVal = ChartValuesConverters.ObjectToDouble(bps.Items[j].ItemValueY);
                            if (double.IsNaN(yVal))
                            {
                                continue;
                            }
                        }

                        double val = yVal;
                        if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                        {
                            if (this.yAxisLeft.ScaleType == ChartScaleType.Linear && this.yAxisLeft.MinValue > 0)
                            {
                                val -= this.yAxisLeft.MinValue;
                            }
                            else if (val < 0 && this.yAxisLeft.ScaleType == ChartScaleType.Logarithmic)
                            {
                                val = this.yAxisLeft.MinValue;
                            }
                        }
                        else
                        {
                            if (this.yAxisRight.ScaleType == ChartScaleType.Linear && this.yAxisRight.MinValue > 0)
                            {
                                val -= this.yAxisRight.MinValue;
                            }
                            else if (val < 0 && this.yAxisRight.ScaleType == ChartScaleType.Logarithmic)
                            {
                                val = this.yAxisRight.MinValue;
                            }
                        } 

                        try
                        {
                            // Compute the envelope
                            double endPoint = 0;
                            Rect rect = new Rect();
                            // Bars step by dw inside the series' slot, using their 1-based emitted
                            // index.
                            rect.X = startX + (labelsCountTicks - 1) * dw;
                            double yPxVal = 0;
                            if (ps.Axis == AxisLinePosition.Left)
                            {
                                yPxVal = this.yAxisLeft.GetPixelValue(Math.Abs(val));
                                endPoint = this.yAxisLeft.EndPoint.Y;
                                if (this.yAxisLeft.ScaleType == ChartScaleType.Linear && this.yAxisLeft.MinValue < 0)
                                {
                                    endPoint -= this.yAxisLeft.GetPixelValue(Math.Abs(this.yAxisLeft.MinValue));
                                }
                                else 
                                {
                                    if (this.yAxisLeft.ScaleType == ChartScaleType.Logarithmic && this.yAxisLeft.MinValue > 0 && this.yAxisLeft.MinValue < 1)
                                    {
                                        endPoint -= this.yAxisLeft.GetPixelValue(1);
                                        if (yVal >= 1)
                                        {
                                            yPxVal -= this.yAxisLeft.GetPixelValue(1);
                                        }
                                        else
                                        {
                                            yPxVal = this.yAxisLeft.GetPixelValue(1) - yPxVal;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                yPxVal = this.yAxisRight.GetPixelValue(Math.Abs(val));
                                endPoint = this.yAxisRight.EndPoint.Y;
                                if (this.yAxisRight.ScaleType == ChartScaleType.Linear && this.yAxisRight.MinValue < 0)
                                {
                                    endPoint -= this.yAxisRight.GetPixelValue(Math.Abs(this.yAxisRight.MinValue));
                                }
                                else 
                                {
                                    if (this.yAxisRight.ScaleType == ChartScaleType.Logarithmic && this.yAxisRight.MinValue > 0 && this.yAxisRight.MinValue < 1)
                                    {
                                        endPoint -= this.yAxisRight.GetPixelValue(1);
                                        if (yVal >= 1)
                                        {
                                            yPxVal -= this.yAxisRight.GetPixelValue(1);
                                        }
                                        else
                                        {
                                            yPxVal = this.yAxisRight.GetPixelValue(1) - yPxVal;
                                        }
                                    }
                                }
                            }
                            
                            rect.Y = endPoint;
                            if (this.ChartPlotSettingsCollection[i].Axis == AxisLinePosition.Left)
                            {
                                if (this.yAxisLeft.ScaleType == ChartScaleType.Linear)
                                {
                                    yPxVal += inflateY;

                                    if (yVal >= 0)
                                    {
                                        rect.Y -= yPxVal;
                                        if (this.yAxisLeft.MinValue >= 0)
                                        {
                                            rect.Y += inflateY;
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.yAxisLeft.MinValue > 0 && this.yAxisLeft.MinValue < 1)
                                    {
                                        if (yVal > 1)
                                        {
                                            rect.Y -= yPxVal;
                                        }
                                    }
                                    else 
                                    {
                                        yPxVal += inflateY;
                                        rect.Y -= yPxVal;
                                        rect.Y += inflateY;
                                    }
                                }
                            }
                            else
                            {
                                if (this.yAxisRight.ScaleType == ChartScaleType.Linear)
                                {
                                    yPxVal += inflateY;

                                    if (yVal >= 0)
                                    {
                                        rect.Y -= yPxVal;
                                        if (this.yAxisRight.MinValue >= 0)
                                        {
                                            rect.Y += inflateY;
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.yAxisRight.MinValue > 0 && this.yAxisRight.MinValue < 1)
                                    {
                                        if (yVal > 1)
                                        {
                                            rect.Y -= yPxVal;
                                        }
                                    }
                                    else
                                    {
                                        yPxVal += inflateY;
                                        rect.Y -= yPxVal;
                                        rect.Y += inflateY;
                                    }
                                }
                            }
                            
                            rect.Width = bw;
                            rect.Height = yPxVal;
                            bps.Items[j].ItemRect = rect;

                            if (labelsCountItems > 1)
                            {
                                int tic = labelsCountItems - 1;
                                if (j <= bps.Items.Count - 1)
                                {
                                    int start = Math.Max(j - tic, 0);
                                    for (int k = j - 1; k >= start; k--)
                                    {
                                        bps.Items[k].ItemRect = rect;
                                    }
                                }
                            }
                        }
                        catch 
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the bar value.
        /// </summary>
        /// <param name="dc">The rendering context.</param>
        /// <param name="item">The bar item.</param>
        /// <param name="formatValuesDisplay">The format of displaygroed values.</param>
        /// <param name="textDirection">The text direction.</param>
        /// <param name="seriesColor">The series color.</param>
        private void DrawBarValue(DrawingContext dc, BarItem item, string formatValuesDisplay, ValuesTextPosition textDirection, Brush seriesColor)
        {
            // DBNull and NaN values get no text. The text box is placed by direction, shifted by
            // the pan into screen space, and drawn only if it lies wholly inside the plotting
            // area. Negative bars put their text on the bottom side.
            if (item.ItemValueY.GetType().Equals(typeof(DBNull)))
            {
                return;
            }

            double yVal = ChartValuesConverters.ObjectToDouble(item.ItemValueY);
            if (double.IsNaN(yVal))
            {
                return;
            }

            var text = new FormattedText(yVal.ToString(formatValuesDisplay), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, seriesColor);
                                
            Point pt = new Point();
            Rect rVal = new Rect();

            char[] characters;
            FormattedText textChar;

            switch (textDirection)
            {
                case ValuesTextPosition.AboveVertical:
                    {
                        if (yVal >= 0)
                        {
                            // AboveVertical anchors 2 pixels above the top edge, or below the
                            // bottom edge for negative values, and rotates 270 degrees so the text
                            // reads upward from the anchor.
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Top);
                            pt.Y -= 2;
                            pt.X -= text.Height / 2;
                            rVal = new Rect(new Point(pt.X, pt.Y - text.Width), new Size(text.Height, text.Width));
                        }
                        else
                        {
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Bottom + text.Width);
                            pt.Y += 2;
                            pt.X -= text.Height / 2;
                            rVal = new Rect(new Point(pt.X, pt.Y - text.Width), new Size(text.Height, text.Width));
                        }

                        rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                        if (this.PlottingArea.Contains(rVal))
                        {
                            dc.PushTransform(new RotateTransform(270, pt.X, pt.Y));
                            dc.DrawText(text, new Point(pt.X, pt.Y));
                            dc.Pop();
                        }
                    }

                    break;
                case ValuesTextPosition.InsideVertical:
                    {
                        // InsideVertical and Stacked texts are black and sit inside the bar.
                        // Zero-height bars get no text in these two placements or in
                        // AboveHorizontal.
                        text.SetForegroundBrush(Brushes.Black);
                        if (yVal >= 0)
                        {
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Top + text.Width);
                            pt.Y += 2; 
                            pt.X -= text.Height / 2;
                            rVal = new Rect(new Point(pt.X, pt.Y - text.Width), new Size(text.Height, text.Width));
                        }
                        else
                        {
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Bottom);
                            pt.Y -= 2;  
                            pt.X -= text.Height / 2;
                            rVal = new Rect(new Point(pt.X, pt.Y - text.Width), new Size(text.Height, text.Width));
                        }

                        rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                        if (this.PlottingArea.Contains(rVal))
                        {
                            if (item.ItemRect.Height != 0)
                            {
                                dc.PushTransform(new RotateTransform(270, pt.X, pt.Y));
                                dc.DrawText(text, new Point(pt.X, pt.Y));
                                dc.Pop();
                            }
                        }
                    }

                    break;
                case ValuesTextPosition.AboveHorizontal:
                default:
                    {
                        // Horizontal text is centred on the bar: above the top edge for values of
                        // 0 or more, just below the bottom edge for negative ones.
                        if (yVal >= 0)
                        {
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Top);
                            pt.Y -= text.Height;
                            pt.X -= text.Width / 2;
                        }
                        else
                        {
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Bottom);
                            pt.X -= text.Width / 2;
                        }

                        rVal = new Rect(new Point(pt.X, pt.Y), new Size(text.Width, text.Height));
                        rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                        if (this.PlottingArea.Contains(rVal))
                        {
                            if (item.ItemRect.Height != 0)
                            {
                                dc.DrawText(text, new Point(pt.X, pt.Y));
                            }
                        }
                    }

                    break;
                case ValuesTextPosition.Stacked:
                    {
                        // Stacked writes one character per row, sized from the first character. A
                        // positive bar's column starts 2 pixels inside its top; a negative bar's
                        // column ends 2 pixels above its bottom.
                        characters = yVal.ToString(formatValuesDisplay).ToCharArray();
                        textChar = new FormattedText(characters[0].ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, Brushes.Black);

                        if (yVal >= 0)
                        {
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Top);
                            pt.Y += 2;
                            pt.X -= textChar.WidthIncludingTrailingWhitespace / 2;
                            rVal = new Rect(new Point(pt.X, pt.Y), new Size(textChar.WidthIncludingTrailingWhitespace, characters.Count() * textChar.Height));
                        }
                        else
                        {
                            pt = new Point(item.ItemRect.Left + item.ItemRect.Width / 2, item.ItemRect.Bottom);
                            pt.Y -= characters.Count() * textChar.Height + 2;
                            pt.X -= textChar.WidthIncludingTrailingWhitespace / 2;
                            rVal = new Rect(new Point(pt.X, pt.Y), new Size(textChar.WidthIncludingTrailingWhitespace, characters.Count() * textChar.Height));
                        }

                        rVal.Offset(this.PanTransform.X, this.PanTransform.Y);
                        if (this.PlottingArea.Contains(rVal))
                        {
                            if (item.ItemRect.Height != 0)
                            {
                                foreach (var chr in characters)
                                {
                                    textChar = new FormattedText(chr.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, this.ChartTypefaceFont.Typeface, this.ChartTypefaceFont.FontSize, Brushes.Black);
                                    dc.DrawText(textChar, new Point(pt.X, pt.Y));
                                    pt.Y += textChar.Height;
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Recalculates the area rectangles.
        /// </summary>
        private void RecalculatesAreaRectangles()
        {
            // Each axis reports its needed margin, capped at a third of the chart width for y axes
            // or of the height for x axes: a left axis wanting 250 in a 600-wide chart gets 200.
            // The plotting area is what remains, and each axis rectangle is placed around it.
            this.PlottingArea = this.ChartArea;
            double leftMin = this.yAxisLeft.CalculateMinimumNeededSize();
            leftMin = Math.Min(leftMin, this.ChartArea.Width / 3.0);
            double rightMin = yAxisRight.CalculateMinimumNeededSize();
            rightMin = Math.Min(rightMin, this.ChartArea.Width / 3.0);
            double bottomMin = this.xAxisBottom.CalculateMinimumNeededSize();
            bottomMin = Math.Min(bottomMin, this.ChartArea.Height / 3.0);
            double topMin = this.xAxisTop.CalculateMinimumNeededSize();
            topMin = Math.Min(topMin, this.ChartArea.Height / 3.0);

            this.PlottingArea = new Rect(new Point(this.ChartArea.Left + leftMin, this.ChartArea.Top + topMin), new Size(this.ChartArea.Width - (leftMin + rightMin), this.ChartArea.Height - (topMin + bottomMin)));

            // Y axes span the full chart height. Their grid lines run across the plotting width,
            // between the plotting area's corners.
            this.yAxisLeftArea = new Rect(this.PlottingArea.Left - leftMin, this.ChartArea.Top, leftMin, this.ChartArea.Height);
            this.yAxisLeft.SetRect(this.yAxisLeftArea);
            this.yAxisLeft.SetGridLength(this.PlottingArea.Width);
            this.yAxisLeft.SetStartEndPosition(this.PlottingArea.TopLeft, this.PlottingArea.BottomLeft);

            this.yAxisRightArea = new Rect(this.PlottingArea.Right, this.ChartArea.Top, rightMin, this.ChartArea.Height);
            this.yAxisRight.SetRect(this.yAxisRightArea);
            this.yAxisRight.SetGridLength(this.PlottingArea.Width);
            this.yAxisRight.SetStartEndPosition(this.PlottingArea.TopRight, this.PlottingArea.BottomRight);

            // X axis areas are always computed for hit-testing, but an axis receives its rectangle
            // and grid length only when it is drawn.
            this.xAxisBottomArea = new Rect(this.PlottingArea.Left, this.PlottingArea.Bottom, this.PlottingArea.Width, bottomMin);
            if (this.xAxisBottom.DrawAxis)
            {
                this.xAxisBottom.SetRect(this.xAxisBottomArea);
                this.xAxisBottom.SetGridLength(this.PlottingArea.Height);
            }

            this.xAxisTopArea = new Rect(this.PlottingArea.Left, this.ChartArea.Top, this.PlottingArea.Width, topMin);
            if (this.xAxisTop.DrawAxis)
            {
                this.xAxisTop.SetRect(this.xAxisTopArea);
                this.xAxisTop.SetGridLength(this.PlottingArea.Height);
            }
        }

        /// <summary>
        /// Updates the axes ticks.
        /// </summary>
        private void UpdateAxesTicks()
        {
            // After each axis updates its ticks, the width and height of a sample letter stand in
            // for one label's size when estimating how many labels fit across each x axis.
            this.xAxisBottom.UpdateTicks();
            this.xAxisTop.UpdateTicks();
            this.yAxisLeft.UpdateTicks();
            this.yAxisRight.UpdateTicks();
            // axis labels

            bool isBottomValuesRotated = false;
            // Labels at +90 or -90 degrees are treated as rotated.
            if (this.xAxisBottom.LabelsOrientation == 90 || this.xAxisBottom.LabelsOrientation == -90)
            {
                isBottomValuesRotated = true;
            }

            FormattedText bottomText = new FormattedText(
                "A",
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                this.xAxisBottom.AxisLabelsTypefaceFont.Typeface,
                this.xAxisBottom.AxisLabelsTypefaceFont.FontSize,
                this.xAxisBottom.AxisLabelsTypefaceFont.Color);

            System.Drawing.SizeF szBot = new System.Drawing.SizeF((float)bottomText.Width, (float)bottomText.Height);

            bool isTopValuesRotated = false;
            if (this.xAxisTop.LabelsOrientation == 90 || this.xAxisTop.LabelsOrientation == -90)
            {
                isTopValuesRotated = true;
            }

            bottomText = new FormattedText(
                "A",
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                this.xAxisTop.AxisLabelsTypefaceFont.Typeface,
                this.xAxisTop.AxisLabelsTypefaceFont.FontSize,
                this.xAxisTop.AxisLabelsTypefaceFont.Color);

            System.Drawing.SizeF szTop = new System.Drawing.SizeF((float)bottomText.Width, (float)bottomText.Height);
            int max = Math.Max(this.xAxisBottom.AxisMajorValues.Count, this.xAxisTop.AxisMajorValues.Count);
            int labelOffsetBot = 0;
            if (this.xAxisBottom.DrawAxis)
            {
                int numberOfLabels = 0;
                // Without a label series or plots, the estimate uses the range 1..max; otherwise
                // it uses the actual major values. The available width is ZoomX times the axis
                // width divided by the category count.
                if (this.XAxisValueFrom == string.Empty || this.ChartPlotSettingsCollection.Count == 0)
                {
                    numberOfLabels = SmartAxisLabels.GoodGuessForMaxNumberOfLabelsInCategoryCharts(1, max, (this.ZoomX * this.xAxisBottom.BoundingRect.Width) / (Math.Max(this.xAxisBottom.AxisCategoriesCount, 0)), szBot, isBottomValuesRotated);
                }
                else
                {
                    numberOfLabels = SmartAxisLabels.GoodGuessForMaxNumberOfLabelsInCategoryCharts(this.xAxisBottom.AxisMajorValues, (this.ZoomX * this.xAxisBottom.BoundingRect.Width) / (Math.Max(this.xAxisBottom.AxisCategoriesCount, 0)), szBot, isBottomValuesRotated);
                }

                // When fewer labels fit than there are values, the offset is the rounded ratio: 20
                // values with room for 6 give 20 / 6 = 3.33, rounded to 3. Otherwise the offset
                // stays 0.
                if (numberOfLabels < this.xAxisBottom.AxisMajorValues.Count)
                {
                    double result = (double)this.xAxisBottom.AxisMajorValues.Count / Math.Max(numberOfLabels, 1);
                    labelOffsetBot = (int)(result + 0.5);
                }
            }

            int labelOffsetTop = 0;
            if (this.xAxisTop.DrawAxis)
            {
                int numberOfLabels = 0;
                if (this.XAxisValueFrom == string.Empty || this.ChartPlotSettingsCollection.Count == 0)
                {
                    numberOfLabels = SmartAxisLabels.GoodGuessForMaxNumberOfLabelsInCategoryCharts(1, max, (this.ZoomX * this.xAxisTop.BoundingRect.Width) / (Math.Max(this.xAxisTop.AxisCategoriesCount, 0)), szTop, isTopValuesRotated);
                }
                else
                {
                    numberOfLabels = SmartAxisLabels.GoodGuessForMaxNumberOfLabelsInCategoryCharts(this.xAxisTop.AxisMajorValues, (this.ZoomX * this.xAxisTop.BoundingRect.Width) / (Math.Max(this.xAxisTop.AxisCategoriesCount, 0)), szTop, isTopValuesRotated);
                }

                if (numberOfLabels < this.xAxisTop.AxisMajorValues.Count)
                {
                    double result = (double)this.xAxisTop.AxisMajorValues.Count / Math.Max(numberOfLabels, 1);
                    labelOffsetTop = (int)(result + 0.5);
                }
            }

            // Both x axes share the larger offset, so their label groups match. Layout, drawing
            // and handles then group values by this same number.
            this.xAxisLabelsOffset = Math.Max(labelOffsetBot, labelOffsetTop);
            this.xAxisBottom.AxisValuesOffset = this.xAxisLabelsOffset;
            this.xAxisTop.AxisValuesOffset = this.xAxisLabelsOffset;
        }

        #endregion
    }
}
