namespace Zenlelio.Micro.Data
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Zenlelio.Micro.Graphics;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// abstract class for charting
    /// </summary>
    public abstract class Chart
        : System.ComponentModel.INotifyPropertyChanged, 
          IXPersistable, 
          System.ICloneable, 
          IDisposable
    {
        /// <summary>
        /// Minimum zoom
        /// </summary>
        private const double MinZoom = 0.01;   
   
        /// <summary>
        /// Maximum zoom
        /// </summary>
        private const double MaxZoom = 1.7976931348623156E+306;   
   
        /// <summary>
        /// Factor for margins
        /// </summary>
        private const double Factor = 0.04;

        /// <summary>
        /// Initializes a new instance of the <see cref="Chart"/> class.
        /// </summary>
        /// <param name="rc">Chart rectangle</param>
        protected Chart(Rect rc)
        {
            this.Key = "default";
            this.Rect = rc;
            this.CompleteChartArea = default(Rect);
            this.LegendPos = LegendPosition.Bottom;
            this.AdaptLegendWidth = true;
            // LegendArea is still the default zero rectangle here; the first split gives the
            // container its real area.
            this.LegendContainer = new ChartLegendContainer(this.LegendArea);
            this.SelSensitiveArea = ChartSensitiveArea.None;
            this.InternalCanCustom = false;
            this.InternalIsCustom = false;
            this.CanZoomRect = true;
            this.OpMode = ChartOperationModes.Select;
            this.ZoomRect = Rect.Empty;
            // PanTransform must exist before SetZoom, which writes to it without a null check.
            this.PanTransform = new TranslateTransform();
            this.PanTransform.X = 0;
            this.PanTransform.Y = 0;
            this.ChartDataSeriesCollection = null;
            this.ChartPlotSettingsCollection = new PlotSettingsCollection();
        }

        /// <summary>
        /// Gets font family to be used for vector text
        /// </summary>
        public static string FontFamily
        {
            get
            {
                // Read from the options on every access. The chart font field takes it when an
                // instance is created.
                return Options.Instance.GetValue("FontFamily", "Calibri");
            }
        }

        #region additional properties

        /// <summary>
        /// Gets or sets chart key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets complete chart area
        /// </summary>
        public Rect CompleteChartArea { get; set; }

        /// <summary>
        /// Gets or sets chart organization
        /// </summary>
        public SectionChartType ChartOrganization { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LegendCustomModeVisibilityChanged
        /// </summary>
        public bool LegendCustomModeVisibilityChanged
        {
            get
            {
                return this.legendCustomModeVisibilityChanged;
            }

            set
            {
                this.legendCustomModeVisibilityChanged = value;
            }
        }
        #endregion

        #region chart properties implementations

        /// <summary>
        /// Gets or sets a value indicating whether a redraw is needed to show correct chart layout
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return this.needsRefresh;
            }

            set
            {
                this.needsRefresh = value;
            }
        }

        /// <summary>
        /// Gets or sets bounding rectangle of the chart
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                return this.Rect;
            }

            set
            {
                // An equal value changes nothing, so the layout is not marked dirty again. The
                // notification name is "BoundingRectangle".
                if (!this.Rect.Equals(value))
                {
                    this.Rect = value;
                    this.IsDirty = true;
                    this.OnPropertyChanged("BoundingRectangle");
                }
            }
        }

        /// <summary>
        /// Gets chart area bounding rectangle of the chart
        /// </summary>
        public Rect ChartAreaBoundingRect
        {
            get { return this.ChartArea; }
        }

        /// <summary>
        /// Gets plotting area bounding rectangle of the chart
        /// </summary>
        public Rect PlottingAreaBoundingRect
        {
            get { return this.PlottingArea; }
        }

        /// <summary>
        /// Gets legend area bounding rectangle of the chart
        /// </summary>
        public Rect LegendAreaBoundingRect
        {
            get { return this.LegendArea; }
        }

        /// <summary>
        /// Gets or sets selected chart type
        /// </summary>
        public ChartType SelectedChartType
        {
            get
            {
                return this.ChType;
            }

            set
            {
                this.ChType = value;
                this.OnPropertyChanged("SelectedChartType");
            }
        }

        /// <summary>
        /// Gets or sets data source of the chart. Throws exception if the object is not valid
        /// </summary>
        public object DataSource
        {
            get
            {
                return this.Data;
            }

            set
            {
                // The notification uses the name "Data", not "DataSource".
                this.Data = value;
                this.OnPropertyChanged("Data");
                try
                {
                    // The old source is unsubscribed first, so its later changes no longer
                    // reprocess this chart. Setting the same object again leaves a single
                    // subscription.
                    if (this.Chartable != null)
                    {
                        this.Chartable.DataChanged -= new EventHandler<ChartableEventArgs>(this.Chartable_DataChanged);
                    }

                    // A value that is not IChartable leaves Chartable null, with no handler
                    // attached.
                    this.Chartable = this.Data as IChartable;

                    if (this.Chartable != null)
                    {
                        this.Chartable.DataChanged += new EventHandler<ChartableEventArgs>(this.Chartable_DataChanged);
                        // Data is processed at once, not only on the next DataChanged.
                        this.ProcessChartableData();
                    }
                }
                catch (InvalidCastException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether show the legend
        /// </summary>
        public bool ShowLegend
        {
            get
            {
                return this.ShowLeg;
            }

            set
            {
                this.ShowLeg = value;
                this.OnPropertyChanged("ShowLegend");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to move the legend
        /// </summary>
        public bool CustomLegendMoved
        {
            get
            {
                return this.movedLegend;
            }

            set
            {
                this.movedLegend = value;
            }
        }

        /// <summary>
        /// Gets or sets the legend position
        /// </summary>
        public LegendPosition LegendPosition
        {
            get
            {
                return this.LegendPos;
            }

            set
            {
                this.LegendPos = value;
                this.OnPropertyChanged("LegendPosition");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether automatically adapt the legend width when changing the chart width or height
        /// </summary>
        public bool AdaptLegendWidth
        {
            get
            {
                return this.AdaptLW;
            }

            set
            {
                if (this.AdaptLW != value)
                {
                    this.AdaptLW = value;
                    this.OnPropertyChanged("AdaptLegendWidth");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a chart size is changed when the user drag a Splitter component to resize the chart area
        /// </summary>
        public bool ChartSizeChangedOnSplitterDrag
        {
            get
            {
                return this.chartSizeChangedOnSplitterDrag;
            }

            set
            {
                this.chartSizeChangedOnSplitterDrag = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a chart is loaded from settings file
        /// </summary>
        public bool LoadFromSettingsFile
        {
            get
            {
                return this.loadFromSettingsFile;
            }

            set
            {
                this.loadFromSettingsFile = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether legend items are rearranged (this occurs when the legend position is changed to CustomMove)
        /// </summary>
        public bool LegendItemsRearranged
        {
            get
            {
                return this.legendItemsRearranged;
            }

            set
            {
                this.legendItemsRearranged = value;
            }
        }

        /// <summary>
        /// Gets or sets Typeface used for the chart
        /// </summary>
        public TypefaceFont ChartTypefaceFont
        {
            get
            {
                return this.chartTypefaceFont;
            }

            set
            {
                // Reference comparison: assigning another font object raises the notification, but
                // edits to the same object do not.
                if (this.chartTypefaceFont != value)
                {
                    this.chartTypefaceFont = value;
                    this.OnPropertyChanged("ChartTypefaceFont");
                }
            }
        }

        /// <summary>
        /// Gets or sets chart area color 
        /// </summary>
        public Brush ChartAreaColor
        {
            get
            {
                return this.ChartAreaCol;
            }

            set
            {
                this.ChartAreaCol = value;
                this.OnPropertyChanged("ChartAreaColor");
            }
        }
      
        /// <summary>
        /// Gets or sets background color of the chart  
        /// </summary>
        public Brush RectBackground
        {
            get
            {
                // Never returns null: an unset background draws and saves as Transparent.
                if (this.rectBackground == null)
                {
                    return System.Windows.Media.Brushes.Transparent;
                }

                return this.rectBackground;
            }

            set
            {
                this.rectBackground = value;
            }
        }

        /// <summary>
        /// Gets or sets BarItemBorderBrush used for unselected series data
        /// </summary>
        public Brush BarItemBorderBrush { get; set; }

        /// <summary>
        /// Gets or sets a fill style of chart area
        /// </summary>
        public FillStyle ChartAreaFillStyle
        {
            get
            {
                return this.ChartAreaFSt;
            }

            set
            {
                this.ChartAreaFSt = value;
                this.OnPropertyChanged("ChartAreaFillStyle");
            }
        }

        /// <summary>
        /// Gets or sets bitmap source of background image of the chart 
        /// </summary>
        public BitmapSource ImageSource
        {
            get
            {
                return this.ImageSrc;
            }

            set
            {
                this.ImageSrc = value;
                this.OnPropertyChanged("ImageSource");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether background image of the chart is visible
        /// </summary>
        public bool VisibleImage
        {
            get
            {
                return this.VisibleImg;
            }

            set
            {
                this.VisibleImg = value;
                this.OnPropertyChanged("VisibleImage");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether can chart organization independent from zoom of master chart 
        /// </summary>
        public bool CanCustom
        {
            get
            {
                return this.InternalCanCustom;
            }

            set
            {
                if (this.InternalCanCustom != value)
                {
                    this.InternalCanCustom = value;
                    // Raised under the name "IsCustom", the name the IsCustom setter uses too.
                    this.OnPropertyChanged("IsCustom");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a chart organization independent from zoom of master chart 
        /// </summary>
        public bool IsCustom
        {
            get
            {
                return this.InternalIsCustom;
            }

            set
            {
                if (this.InternalIsCustom != value)
                {
                    this.InternalIsCustom = value;
                    this.OnPropertyChanged("IsCustom");
                }
            }
        }

        /// <summary>
        /// Gets current value of X zoom
        /// </summary>
        public double ZoomX
        {
            get
            {
                return this.zoomXValue;
            }
        }

        /// <summary>
        /// Gets current value of Y zoom
        /// </summary>
        public double ZoomY
        {
            get
            {
                return this.zoomYValue;
            }
        }

        /// <summary>
        /// Gets current zoom mode
        /// </summary>
        public ChartZoomMode ZoomMode
        {
            get
            {
                return this.zoomMode;
            }
        }

        /// <summary>
        /// Gets or sets selected sensitive area
        /// </summary>
        public ChartSensitiveArea SelectedSensitiveArea
        {
            get
            {
                return this.SelSensitiveArea;
            }

            set
            {
                if (this.SelectedSensitiveArea != value)
                {
                    this.SelSensitiveArea = value;
                    this.OnPropertyChanged("SelectedSensitiveArea");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the zoom rectangle can be used
        /// </summary>
        public bool CanZoomRectangle
        {
            get
            {
                return this.CanZoomRect;
            }

            set
            {
                if (this.CanZoomRect != value)
                {
                    this.CanZoomRect = value;
                    this.OnPropertyChanged("CanZoomRectangle");
                }
            }
        }

        /// <summary>
        /// Gets or sets operation mode for mouse handling
        /// </summary>
        public ChartOperationModes OperationMode
        {
            get
            {
                return this.OpMode;
            }

            set
            {
                if (this.OpMode != value)
                {
                    this.OpMode = value;

                    // reset selected sensitive area
                    if (this.OpMode == ChartOperationModes.ZoomRectangle)
                    {
                        // Entering ZoomRectangle clears the selection through the backing field,
                        // so no SelectedSensitiveArea notification is raised.
                        this.SelSensitiveArea = ChartSensitiveArea.None;
                    }

                    this.OnPropertyChanged("OperationMode");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether legend area is fixed and doesn't change depending on new size of the chart component
        /// </summary>
        public bool IsFixedLegendAreaSize
        {
            get
            {
                return this.isFixedLegendAreaSize;
            }

            set
            {
                // When set, docked legends take 10% of the height or 35% of the width, shrunk to
                // the measured need.
                this.isFixedLegendAreaSize = value;
                this.OnPropertyChanged("IsFixedLegendAreaSize");
            }
        }

        /// <summary>
        /// Gets or sets percentage of legend area used to draw it
        /// </summary>
        public int LegendAreaSizePercent
        {
            get
            {
                return this.legendAreaSizePercent;
            }

            set
            {
                // Used as a share of the available space, so 10 means 10%. It is ignored while
                // IsFixedLegendAreaSize is set.
                this.legendAreaSizePercent = value;
                this.OnPropertyChanged("LegendAreaSizePercent");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the legend used the custom mode in initial state
        /// </summary>
        public bool InitialCustomLegendMode
        {
            get
            {
                return this.initialCustomLegendMode;
            }

            set
            {
                this.initialCustomLegendMode = value;
            }
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets dat series collection
        /// </summary>
        protected DataSeriesCollection ChartDataSeriesCollection { get; set; }

        /// <summary>
        /// Gets or sets a collection of plot settings for all plots on chart
        /// </summary>
        public PlotSettingsCollection ChartPlotSettingsCollection
        {
            get
            {
                return this.chartPlotSettingsCollection;
            }

            set
            {
                this.chartPlotSettingsCollection = value;
            }
        }

        /// <summary>
        /// Gets or sets rectangle of this chart
        /// </summary>
        protected Rect Rect { get; set; }

        /// <summary>
        /// Gets or sets rectangle of this chart
        /// </summary>
        public Rect ChartArea { get; set; }

        /// <summary>
        /// Gets or sets plotting area
        /// </summary>
        public Rect PlottingArea { get; set; }

        /// <summary>
        /// Gets or sets legend area
        /// </summary>
        public Rect LegendArea { get; set; }

        /// <summary>
        /// Gets or sets legend container
        /// </summary>
        public ChartLegendContainer LegendContainer { get; set; }

        /// <summary>
        /// Gets or sets type of chart
        /// </summary>
        protected ChartType ChType { get; set; }

        /// <summary>
        /// Gets or sets position of the legend
        /// </summary>
        protected LegendPosition LegendPos { get; set; }

        /// <summary>
        /// Gets or sets the object of new charting model
        /// </summary>
        protected IChartable Chartable { get; set; }

        /// <summary>
        /// Gets or sets data source
        /// </summary>
        protected object Data { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether legend area is renderd
        /// </summary>
        protected bool ShowLeg { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether automatically adapt the legend width when changing the chart width or height
        /// </summary>
        protected bool AdaptLW { get; set; }
            
        /// <summary>
        /// Gets or sets a value indicating whether a chart organization independent from zoom of master chart
        /// </summary>
        protected bool InternalCanCustom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a chart organization independent from zoom of master chart
        /// </summary>
        protected bool InternalIsCustom { get; set; }

        /// <summary>
        /// Gets or sets selected sensitive area
        /// </summary>
        protected ChartSensitiveArea SelSensitiveArea { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the zoom rectangle can be used
        /// </summary>
        protected bool CanZoomRect { get; set; }

        /// <summary>
        /// Gets or sets operation mode for mouse handling
        /// </summary>
        protected ChartOperationModes OpMode { get; set; }

        /// <summary>
        /// Gets or sets translate transform used for panning
        /// </summary>
        protected TranslateTransform PanTransform { get; set; }

        /// <summary>
        /// Gets or sets zoom rectangle used to drag a temporary zoom rectangle
        /// </summary>
        protected Rect ZoomRect { get; set; }

        /// <summary>
        /// Gets or sets color of chart area 
        /// </summary>
        protected Brush ChartAreaCol { get; set; }

        /// <summary>
        /// Gets or sets fill style of chart area
        /// </summary>
        protected FillStyle ChartAreaFSt { get; set; }

        /// <summary>
        /// Gets or sets bitmap source of background image of the chart 
        /// </summary>
        protected BitmapSource ImageSrc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether background image of the chart is visible
        /// </summary>
        protected bool VisibleImg { get; set; }
        #endregion

        #region functions

        /// <summary>
        /// Renders this chart into the specified
        /// </summary>
        /// <param name="dc">Drawing context where the renderer paints this chart</param>
        public void Render(DrawingContext dc)
        {
            // Draw order is layout, background, chart body, legend, then the manipulator and the
            // zoom rectangle on top. An empty Rect draws nothing and leaves the dirty flag as it
            // is.
            Rect rc = this.Rect;
            if (rc.IsEmpty)
            {
                return;
            }

            // perform a full chart layout calculation
            this.RefreshLayout();

            // render chart background retangle
            dc.DrawRectangle(this.RectBackground, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Transparent, 1.0), this.Rect);

            // render chart inside charting area
            this.RenderCore(dc);

            // Change legend manipulator area when it was resized
            if (this.LegendPos == LegendPosition.CustomMove)
            {
                // The container area from before this render becomes the complete available area,
                // and only then does the container take the current LegendArea. Swapping these two
                // lines would lose the earlier area.
                this.LegendContainer.CompleteAvailableLegendArea = this.LegendContainer.LegendContainerArea;
                this.LegendContainer.LegendContainerArea = this.LegendArea;
            }

            // render legend container of chart area 
            if (this.ShowLegend)
            {
                this.LegendContainer.Draw(dc);
            }

            // After drawing, the manipulator's rectangle becomes LegendArea, so a legend moved or
            // resized through the manipulator is kept.
            if (this.LegendArea != this.LegendContainer.LegendManipulator.BoundingRect)
            {
                this.LegendArea = this.LegendContainer.LegendManipulator.BoundingRect;
            }

            if (this.ShowLegend && (this.SelectedSensitiveArea == ChartSensitiveArea.LegendArea) && this.LegendContainer.LegendManipulator != null)
            {
                this.LegendContainer.LegendManipulator.Draw(dc);
            }

            // Records the size this render used. CalculateChartAndLegendRectanglePosition scales a
            // free legend against it on the next resize.
            this.CompleteChartArea = this.Rect;

            // render zoom rectmagle
            if (this.OpMode == ChartOperationModes.ZoomRectangle)
            {
                if (!this.ZoomRect.IsEmpty)
                {
                    var brush = System.Windows.Media.Brushes.Gray;
                    // Brushes.Gray is frozen, so a modifiable copy is needed before the opacity
                    // can be set.
                    var zoomRectFillPen = brush.CloneCurrentValue();
                    zoomRectFillPen.Opacity = 0.5;
                    dc.DrawRectangle(zoomRectFillPen, this.zoomRectPen, this.ZoomRect);
                }
            }
        }

        /// <summary>
        /// Perform notification to clients about property changes.
        /// </summary>
        /// <param name="propertyname">Name of property</param>
        public void OnPropertyChanged(string propertyname)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyname));
            }
        }

        /// <summary>
        /// Sets property    
        /// </summary>
        /// <param name="propertyName">Name of property</param>
        /// <param name="value">New value</param>
        public void SetProperty(string propertyName, object value)
        {
            // Known names are handled here with direct casts, which throw for a value of another
            // type. Any other name goes to SetPropertyCore.
            if (propertyName.Equals("ChartTypefaceFont"))
            {
                this.ChartTypefaceFont = (TypefaceFont)value;
                return;
            }

            if (propertyName.Equals("AdaptLegendWidth"))
            {
                this.AdaptLegendWidth = (bool)value;
                return;
            }

            if (propertyName.Equals("OperationMode"))
            {
                this.OperationMode = (ChartOperationModes)value;
                return;
            }

            if (propertyName.Equals("CanZoomRectangle"))
            {
                // Convert.ToBoolean also accepts "True" and "False" strings and numbers, where any
                // non-zero number is true.
                this.CanZoomRectangle = Convert.ToBoolean(value);
                return;
            }

            if (propertyName.Equals("ChartAreaColor"))
            {
                this.ChartAreaColor = (Brush)value;
                return;
            }

            if (propertyName.Equals("BarItemBorderBrush"))
            {
                this.BarItemBorderBrush = (Brush)value;
                return;
            }

            if (propertyName.Equals("ChartAreaFillStyle"))
            {
                this.ChartAreaFillStyle = (FillStyle)value;
                return;
            }

            if (propertyName.Equals("ImageSource"))
            {
                this.ImageSource = (BitmapSource)value;
                return;
            }

            if (propertyName.Equals("VisibleImage"))
            {
                this.VisibleImage = (bool)value;
                return;
            }

            if (propertyName.Equals("Zoom"))
            {
                // called only from chart controller
                double newZoomValue;
                try
                {
                    // A value that fails to convert zooms to 1 on both axes. A null value converts
                    // to 0, which SetZoom raises to 0.01.
                    newZoomValue = Convert.ToDouble(value);
                }
                catch (Exception)
                {
                    newZoomValue = 1;
                }

                this.SetZoom(newZoomValue, newZoomValue);
                return;
            }

            this.SetPropertyCore(propertyName, value);
        }

        /// <summary>
        /// Gets property
        /// </summary>
        /// <param name="propertyname">Name of property</param>
        /// <returns>Value of property</returns>
        public object GetProperty(string propertyname)
        {
            return this.GetPropertyCore(propertyname);
        }

        /// <summary>
        /// Sets axis property
        /// </summary>
        /// <param name="type">Axis type</param>
        /// <param name="position">Axis linear position</param>
        /// <param name="propertyName">Name of property</param>
        /// <param name="value">New value of property</param>
        public void SetAxisProperty(AxisType type, AxisLinePosition position, string propertyName, object[] value)
        {
            this.SetAxisPropertyCore(type, position, propertyName, value);
        }

        /// <summary>
        /// Sets axis property
        /// </summary>
        /// <param name="type">Axis type</param>
        /// <param name="position">Axis linear position</param>
        /// <param name="propertyName">Name of property</param>
        /// <param name="value">New value of property</param>
        protected virtual void SetAxisPropertyCore(AxisType type, AxisLinePosition position, string propertyName, object[] value)
        {
        }

        /// <summary>
        /// Initializes plot settings collection
        /// </summary>
        /// <param name="p">Plot settings collection</param>
        /// <param name="ignoreColorOnColorSchemeChange">Ignore color change when color scheme changes</param>
        public void InitFromPlotSettingsCollection(PlotSettingsCollection p, bool ignoreColorOnColorSchemeChange = false)
        {
            // The derived hook runs first. The loop then walks p and copies into this chart's
            // entries whose key is also in p.
            this.InitFromPlotSettingsCollectionCore(p);

            PlotSettingsCollection colSource = p;
            foreach (PlotSettings psSource in colSource)
            {
                string key = psSource.Key;
                PlotSettings psdest = null;
                foreach (PlotSettings psCandidate in this.ChartPlotSettingsCollection)
                {
                    if (psCandidate.Key.Equals(key))
                    {
                        psdest = psCandidate;
                    }
                }

                if (psdest != null)
                {
                    psdest.ChartType = psSource.ChartType;
                    psdest.Key = psSource.Key;
                    psdest.Name = psSource.Name;
                    psdest.PlotType = psSource.PlotType;

                    // visible
                    psdest.Visible = psSource.Visible;
                    
                    // selected
                    psdest.Selected = psSource.Selected;
                    // A selected plot makes SeriesArea the selected sensitive area.
                    if (psdest.Selected)
                    {
                        this.SelectedSensitiveArea = ChartSensitiveArea.SeriesArea;
                    }

                    psdest.Axis = psSource.Axis;

                    psdest.ShowValues = psSource.ShowValues;

                    psdest.ShowStDevAndErr = psSource.ShowStDevAndErr;
                    psdest.ErrorBars = psSource.ErrorBars;
                    psdest.StDev = psSource.StDev;

                    psdest.ShowPercent = psSource.ShowPercent;

                    // With ignoreColorOnColorSchemeChange set, colors are left as they are.
                    if (!ignoreColorOnColorSchemeChange)
                    {
                        // Slice settings that have a slice color take that color. All others,
                        // including slices without one, take SeriesColor.
                        if (psSource.GetType() == typeof(SlicePlotSettings) && (psSource as SlicePlotSettings).SliceColor != null)
                        {
                            (psdest as SlicePlotSettings).SliceColor = (psSource as SlicePlotSettings).SliceColor;
                        }
                        else
                        {
                            psdest.SeriesColor = psSource.SeriesColor;
                        }
                    }

                    psdest.AreaAppearanceOpacity = psSource.AreaAppearanceOpacity;
                    psdest.AutoFixDecimalPlaces = psSource.AutoFixDecimalPlaces;
                    psdest.DecimalPlaces = psSource.DecimalPlaces;
                    psdest.ValuesWithZeros = psSource.ValuesWithZeros;
                    psdest.SelectedTextDirection = psSource.SelectedTextDirection;
                    psdest.FormatValuesDisplay = psSource.FormatValuesDisplay;
                }
            }
        }

        /// <summary>
        /// Disposes all things allocated by this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sets zoom to 100%
        /// </summary>
        public void SetZoom100()
        {
            // Resets both axes and the pan first; without an image, this is the final zoom.
            this.SetZoom(1.0, 1.0);

            // if the image is visible and zoom is set to 100% zoom should be changed 
            // according to pixel size
            if (this.ImageSrc != null)
            {
                //// adjust zoom, so as 1 image pixel equals 1 screen pixel
                double zoomX = this.ImageSrc.Width / this.PlottingArea.Width;
                // Example: an 800 x 600 image in a 400 x 400 plotting area gives 2 and 1.5, and
                // the smaller value, 1.5, is used for both axes. A zero plotting width with a
                // non-zero image width gives infinity, which SetZoom caps at MaxZoom.
                double zoomY = this.ImageSrc.Height / this.PlottingArea.Height;

                // that zoom value could be chosen as zoom both x and y
                double newzoom = Math.Min(zoomX, zoomY);
                this.SetZoom(newzoom, newzoom);
            }

            // The mode is set after SetZoom, so listeners of the Zoom notification still see the
            // previous mode.
            this.zoomMode = ChartZoomMode.Zoom100;
        }

        /// <summary>
        /// Sets zoom to Fit to View
        /// </summary>
        public void FitToView()
        {
            // Zoom 1 on both axes also resets the pan to 0.
            this.SetZoom(1.0, 1.0);
            this.zoomMode = ChartZoomMode.FitToView;
        }

        /// <summary>
        /// Increases zoom
        /// </summary>
        /// <param name="deltaValue">Delta value for zoom change</param>
        public void IncreaseZoom(double deltaValue)
        {
            // Both axes continue from the larger zoom, so unequal values become equal: 1.5 and 2
            // with a delta of 0.25 give 2.25 for both.
            double zoom = Math.Max(this.zoomXValue, this.zoomYValue);
            this.SetZoom(zoom + deltaValue, zoom + deltaValue);
            this.zoomMode = ChartZoomMode.CustomZoom;
        }

        /// <summary>
        /// Decreases zoom
        /// </summary>
        /// <param name="deltaValue">Delta value for zoom change</param>
        public void DecreaseZoom(double deltaValue)
        {
            // A result below 0.01 is clamped by SetZoom, so repeated decreases stop there.
            double zoom = Math.Max(this.zoomXValue, this.zoomYValue);
            this.SetZoom(zoom - deltaValue, zoom - deltaValue);
            this.zoomMode = ChartZoomMode.CustomZoom;
        }

        /// <summary>
        /// Determines validity of left mouse button down event 
        /// and returns selected sensitive area if valid.
        /// </summary>
        /// <param name="pt">Left mouse button down point position</param>
        /// <param name="pressedKey">Key being pressed</param>
        /// <returns>Location of point</returns>
        public ChartSensitiveArea ProcessLeftButtonDown(System.Windows.Point pt, Key pressedKey)
        {
            if (this.OpMode == ChartOperationModes.Select)
            {
                // The legend hit zone grows by 2 on each side: a legend at (10, 10) sized 100 x 20
                // catches points from (8, 8) to (112, 32).
                Rect lsRect = this.LegendAreaBoundingRect;
                lsRect.Inflate(2, 2);

                bool contained = lsRect.Contains(pt);

                // The legend is tested before the core hit test, so it wins where it overlaps the
                // plot.
                if (contained)
                {
                    // a hit on legend area
                    this.SelectedSensitiveArea = ChartSensitiveArea.LegendArea;

                    // fire this event too so that property browser which listens for these properties gets fresh values
                    this.OnSelectionChanged(this.SelSensitiveArea, this.LegendContainer, pressedKey);
                    return this.SelectedSensitiveArea;
                }

                // if not a hit on legend area, process core-level hit test type
                this.SelectedSensitiveArea = this.ProcessHitTestCore(pt, pressedKey);
                return this.SelectedSensitiveArea;
            }
            else if (this.OpMode == ChartOperationModes.ZoomRectangle)
            {
                // start zoom rectangle selection
                return this.ProcessMouseMoveCore(pt);
            }
            else if (this.OpMode == ChartOperationModes.Panning)
            {
                // start panning
                return this.ProcessMouseMoveCore(pt);
            }

            return ChartSensitiveArea.None;
        }

        /// <summary>
        /// Determines specific hit test sensitive area under current mouse position
        /// and its validity so that the cursor can be changed accordingly.
        /// </summary>
        /// <param name="pt">Mouse position</param>
        /// <param name="handleType">The handle type</param>
        /// <returns>valid if true</returns>
        public bool ProcessMouseMove(System.Windows.Point pt, ref ChartLegendHandleType handleType)
        {
            if (this.OpMode == ChartOperationModes.Select)
            {
                if (this.SelectedSensitiveArea == ChartSensitiveArea.LegendArea)
                {
                    // Only a free legend offers move and resize handles.
                    if (this.LegendPosition == LegendPosition.CustomMove)
                    {
                        return this.LegendContainer.LegendManipulator.HitTest(pt, ref handleType);
                    }
                }
            }

            // Zoom and pan modes accept points up to 1 outside the plotting area; handleType is
            // set only on such a hit.
            if (this.OpMode == ChartOperationModes.ZoomRectangle)
            {
                Rect rc = this.PlottingAreaBoundingRect;
                rc.Inflate(1, 1);
                if (rc.Contains(pt))
                {
                    handleType = ChartLegendHandleType.NoHandle;
                    return true;
                }
            }

            if (this.OpMode == ChartOperationModes.Panning)
            {
                Rect rc = this.PlottingAreaBoundingRect;
                rc.Inflate(1, 1);
                if (rc.Contains(pt))
                {
                    handleType = ChartLegendHandleType.NoHandle;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves and/or resizes legend if allowed based on legend position mode
        /// </summary>
        /// <param name="pointBegin">Current actual mouse position</param>
        /// <param name="pointEnd">Temporary mouse positon where the manipulator container is moved and/or resized temporarily</param>
        /// <param name="handleType">Specified type of handle used in resizing</param>
        /// <returns>True if performed</returns>
        public bool ProcessDragAndDrop(System.Windows.Point pointBegin, System.Windows.Point pointEnd, ChartLegendHandleType handleType)
        {
            // if it's legend and not legend position is not docked and legend is selected - dragging is allowed
            if (this.OpMode == ChartOperationModes.Select && this.LegendPosition == LegendPosition.CustomMove)
            {
                ////moving or resizing legend, disable rendering on interaction
                this.LegendContainer.LegendManipulator.IsMoving = true;

                // move or resize the legend container
                bool isMove = this.LegendContainer.LegendManipulator.MoveSize(pointBegin, pointEnd, handleType);

                // if manipulator container has been moved, we need to set movingLegend flag to true 
                // to enable updating of legend rectangle when left mouse button is up.
                if (isMove)
                {
                    // movingLegend tells ProcessLeftButtonUp to commit the new legend rectangle.
                    this.movingLegend = true;
                }

                // The layout is marked dirty on every drag step, even when MoveSize reported no
                // change.
                this.needsRefresh = true;
                return isMove;
            }

            return false;
        }

        /// <summary>
        /// Handle the mouse moving event when the zoom rectangle is enable.
        /// </summary>
        /// <param name="pointBegin">The begin point of the zoom editing</param>
        /// <param name="pointEnd">The end point of the zoom editing</param>
        /// <returns>True if the process performed</returns>
        public bool ProcessMoveWhileZoomRectangle(System.Windows.Point pointBegin, System.Windows.Point pointEnd)
        {
            if (this.OpMode == ChartOperationModes.ZoomRectangle)
            {
                return this.ProcessMoveWhileZoomRectangleCore(pointBegin, pointEnd);
            }

            return false;
        }

        /// <summary>
        /// Handle action for panning
        /// </summary>
        /// <param name="xOffset">Change of position in x</param>
        /// <param name="yOffset">Change of position in y</param>
        public void ProcessPanning(double xOffset, double yOffset)
        {
            // Recreated when null, so the offsets below can be added.
            if (this.PanTransform == null)
            {
                this.PanTransform = new TranslateTransform();
                this.PanTransform.X = 0;
                this.PanTransform.Y = 0;
            }

            // Offsets accumulate on the existing translation.
            this.PanTransform.X += xOffset;
            this.PanTransform.Y += yOffset;

            // keep zoomed chart within boundaries (not for pies)
            if ((this.SelectedChartType != ChartType.Pie) && (this.SelectedChartType != ChartType.Donut))
            {
                // Same limit as in SetZoom: zoom 3 on a width of 300 allows 300 either way. Pies
                // and donuts are not limited.
                double maxX = 0.5 * (this.zoomXValue - 1.0) * this.PlottingArea.Width;
                double maxY = 0.5 * (this.zoomYValue - 1.0) * this.PlottingArea.Height;

                this.PanTransform.X = Math.Min(maxX, this.PanTransform.X);
                this.PanTransform.X = Math.Max(-maxX, this.PanTransform.X);

                this.PanTransform.Y = Math.Min(maxY, this.PanTransform.Y);
                this.PanTransform.Y = Math.Max(-maxY, this.PanTransform.Y);
            }

            this.ProcessPanCore(this.PanTransform);

            this.IsDirty = true;
        }

        /// <summary>
        /// Handle the left mouse button up event (move or resize specified legend)
        /// </summary>
        /// <param name="pt">The mouse point position</param>
        public void ProcessLeftButtonUp(System.Windows.Point pt)
        {
            // A legend drag is committed only after a drag step has moved it. A click without
            // movement leaves the legend as it was.
            if (this.OpMode == ChartOperationModes.Select && 
                this.SelectedSensitiveArea == ChartSensitiveArea.LegendArea &&
                this.movingLegend)
            {
                this.movingLegend = false;

                ////moving or resizing legend, enable redraw and reset border
                this.LegendContainer.LegendManipulator.IsMoving = false;

                // update to new legend container area after moving
                this.LegendContainer.LegendContainerArea = this.LegendContainer.LegendManipulator.BoundingRect;

                // The old LegendArea is compared with the manipulator before LegendArea is
                // overwritten below. Rounding to two places means a move that leaves the size
                // equal to two decimals is not counted as a resize.
                if ((Math.Round(this.LegendArea.Height, 2) != Math.Round(this.LegendContainer.LegendManipulator.BoundingRect.Height, 2)) ||
                    (Math.Round(this.LegendArea.Width, 2) != Math.Round(this.LegendContainer.LegendManipulator.BoundingRect.Width, 2)))
                {
                    // A changed size marks the items for rearranging inside the new area.
                    this.LegendContainer.LegendCustomMoveItemRearranged = true;
                    this.legendItemsRearranged = true;
                }

                this.LegendArea = this.LegendContainer.LegendContainerArea;

                this.needsRefresh = true;
                this.OnPropertyChanged("CustomLegendPosition");
            }

            if (this.OpMode == ChartOperationModes.ZoomRectangle)
            {
                // Releasing outside the chart discards the rectangle without zooming.
                if (this.BoundingRect.Contains(pt))
                { 
                    // An empty rectangle returns before the reset below, since it is already
                    // empty.
                    if (this.ZoomRect.IsEmpty)
                    {
                        return;
                    }

                    // Zooms to the dragged rectangle and sets the mode to CustomZoom.
                    this.ProcessZoomRectangle(pt, this.ZoomRect);
                }

                this.ZoomRect = Rect.Empty;
            }
        }

        /// <summary>
        /// Handle the right mouse button up event
        /// </summary>
        /// <param name="pt">The mouse point position</param>
        public void ProcessRightButtonUp(System.Windows.Point pt)
        {
            // The right button cancels the rectangle and returns to FitToView through
            // EndZoomRectangle.
            if (this.OpMode == ChartOperationModes.ZoomRectangle)
            {
                this.ZoomRect = Rect.Empty;
                this.EndZoomRectangle(pt);
            }
        }

        /// <summary>
        /// Begins zoom rectmagle selection
        /// </summary>
        /// <param name="pt">Mouse point position</param>
        public void BeginZoomRectangle(System.Windows.Point pt)
        {
            this.BeginZoomRectangleCore(pt);
            this.needsRefresh = true;
        }

        /// <summary>
        /// Zooms chart using zoom rectangle
        /// </summary>
        /// <param name="pt">Mouse point position</param>
        /// <param name="zoomRect">Zoom rectangle in chart's screen coordinates</param>
        public void ProcessZoomRectangle(System.Windows.Point pt, Rect zoomRect)
        {
            this.ProcessZoomRectangleCore(pt, zoomRect);
            this.needsRefresh = true;
            this.zoomMode = ChartZoomMode.CustomZoom;
            this.OnPropertyChanged("ZoomMode");
        }

        /// <summary>
        /// Ends zoom rectmagle selection
        /// </summary>
        /// <param name="pt">Mouse point position</param>
        public void EndZoomRectangle(System.Windows.Point pt)
        {
            this.EndZoomRectangleCore(pt);
            this.needsRefresh = true;
            this.zoomMode = ChartZoomMode.FitToView;
            this.OnPropertyChanged("ZoomMode");
        }

        /// <summary>
        /// Sets active axis
        /// </summary>
        /// <param name="axisType">Axis type</param>
        /// <param name="axisLinePosition">Axis linear position</param>
        public void SetActiveAxis(AxisType axisType, AxisLinePosition axisLinePosition)
        {
            this.SetActiveAxisCore(axisType, axisLinePosition);
        }

        /// <summary>
        /// Selects (or highlights) a specific plot on the chart
        /// </summary>
        /// <param name="key">Plot key</param>
        public void SelectPlot(string key)
        {
            // The sensitive area is set before the core selection. Listeners are signalled with
            // the name "NeedsRefresh", which is not a property of this class.
            this.SelectedSensitiveArea = ChartSensitiveArea.SeriesArea;
            this.SelectPlotCore(key);
            this.OnPropertyChanged("NeedsRefresh");            
        }

        /// <summary>
        /// Deselects all plots (removes highlights)
        /// </summary>
        public void DeselectAllPlots()
        {
            // SelectedSensitiveArea is left as it is.
            this.DeselectAllPlotsCore();
            this.OnPropertyChanged("NeedsRefresh");                        
        }

        /// <summary>
        /// Notifies selection change event
        /// </summary>
        /// <param name="type">Selected sensitive area type</param>
        /// <param name="selection">Selection object</param>
        /// <param name="pressedKey">Key being pressed</param>
        public void OnSelectionChanged(ChartSensitiveArea type, object selection, Key pressedKey)
        {
            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, new ChartSelectionChangedEventArgs(type, selection, pressedKey ));
            }
        }

        /// <summary>
        /// Processes chartable data
        /// </summary>
        public void ProcessChartableData()
        {
            // Reads OverrideCursor before the core step and writes it back only when that step
            // throws. The exception is not passed on to the caller.
            Cursor original = null;

            try
            {
                if (this.enableWaitCursor)
                {
                    original = Mouse.OverrideCursor;
                }

                this.ProcessChartableDataCore();
            }
            catch
            {
                if (this.enableWaitCursor)
                {
                    Mouse.OverrideCursor = original;
                }
            }
        }

        /// <summary>
        /// Gets the current plot settings collection
        /// </summary>
        /// <returns>Plot settings collection</returns>
        public PlotSettingsCollection GetPlotSettingsCollection()
        {
            return this.ChartPlotSettingsCollection;
        }

        /// <summary>
        /// Refreshes layout
        /// </summary>
        public void RefreshLayout()
        {
            // Layout is recomputed only while dirty. Setters such as BoundingRect, as well as
            // SetZoom, set the flag.
            if (!this.needsRefresh)
            {
                return;
            }

            if (!this.ShowLegend)
            {
                // Without a legend, the plotting area is inset 30 on the left and 5 at the top, is
                // 40 narrower, and takes 90% of the height. Example: 500 x 300 at the origin gives
                // (30, 5, 460, 270); a width of 40 or less gives zero width.
                this.PlottingArea = new Rect(this.Rect.Left + 30, this.Rect.Top + 5, this.Rect.Width > 40 ? this.Rect.Width - 40 : 0, this.Rect.Height * 0.9);
            }
            else
            {
                // The split here is repeated by RefreshChartLegend with the measured legend size.
                this.SplitRectangles(0);
            }

            // update legend
            this.RefreshChartLegend();

            // update positions of all children when chart rectangle or layout is changed
            this.UpdateChildRectanglesCore();

            // update done
            this.needsRefresh = false;
        }

        /// <summary>
        /// Sets zoom
        /// </summary>
        /// <param name="zoomX">Zoom value in x</param>
        /// <param name="zoomY">Zoom value in y</param>
        public void SetZoom(double zoomX, double zoomY)
        {
            // restrict zoom within minimum and maximum
            zoomX = Math.Max(zoomX, MinZoom);
            // Each axis ends in the range from 0.01 to MaxZoom; for example, 0.001 becomes 0.01.
            zoomX = Math.Min(zoomX, MaxZoom);

            zoomY = Math.Max(zoomY, MinZoom);
            zoomY = Math.Min(zoomY, MaxZoom);

            // set the zoom for x and y
            this.zoomXValue = zoomX;
            // Both values are stored before the pan clamp, which reads them.
            this.zoomYValue = zoomY;

            // The pan limit is half the overflow: zoom 2 on a plotting width of 400 gives 0.5 * 1
            // * 400 = 200, so X stays within -200 to 200. The limit uses the PlottingArea of the
            // last layout.
            if (zoomX <= 1)
            {
                // reset pan transform in X, chart is exactly fitting plotting area
                this.PanTransform.X = 0;
            }
            else
            {
                // restrict pan transform within plotting area at each zoom change
                double maxXValue = 0.5 * (this.zoomXValue - 1.0) * this.PlottingArea.Width;
                this.PanTransform.X = Math.Min(maxXValue, this.PanTransform.X);
                this.PanTransform.X = Math.Max(-maxXValue, this.PanTransform.X);
            }

            // Same rule for Y, using the plotting height.
            if (zoomY <= 1)
            {
                // reset pan transform in Y, chart is exactly fitting plotting area
                this.PanTransform.Y = 0;
            }
            else
            {
                // restrict pan transform within plotting area at each zoom change
                double maxYValue = 0.5 * (this.zoomYValue - 1.0) * this.PlottingArea.Height;
                this.PanTransform.Y = Math.Min(maxYValue, this.PanTransform.Y);
                this.PanTransform.Y = Math.Max(-maxYValue, this.PanTransform.Y);
            }

            // apply pan transform
            this.ProcessPanCore(this.PanTransform);

            // process zoom changed with any specific chart definition
            this.ProcessZoomChangedCore();

            // set dirty flag to force re-rendering
            this.IsDirty = true;

            // notify zoom property change
            this.OnPropertyChanged("Zoom"); 
        }

        /// <summary>
        /// Do disabling of just the application-specific wait cursor, not global application
        /// </summary>
        /// <param name="enableWaitCursor">Set to true or false</param>
        public void EnableWaitCursor(bool enableWaitCursor)
        {
            // Only affects ProcessChartableData.
            this.enableWaitCursor = enableWaitCursor;
        }

        /// <summary>
        /// Loads chart from Xml storage
        /// </summary>
        /// <param name="st">Xml Storage</param>
        public void LoadFromXml(IXStorage st)   
        {
            this.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Saves chart to Xml storage
        /// </summary>
        /// <param name="st">Xml Storage</param>
        public void SaveToXml(IXStorage st)
        {
            this.SaveToXmlCore(st);        
        }

        /// <summary>
        /// Clones chart
        /// </summary>
        /// <returns>Clone of this chart</returns>
        public object Clone()
        {
            // Stays null unless an override of CopyCore creates the target.
            Chart chart = null;
            this.Copy(ref chart);
            return chart;
        }

        /// <summary>
        /// Copies properties from this instance to the parameter's one.
        /// If the parameter is null, creates new one.
        /// </summary>
        /// <param name="c">Destination instance</param>
        public void Copy(ref Chart c)
        {
            this.CopyCore(ref c);
        }

        /// <summary>
        /// Sets the chart rectangle
        /// </summary>
        /// <param name="r">Chart rectangle</param>
        public void SetRect(Rect r)
        {
            // Splits at once instead of waiting for the next render, so the areas match the new
            // rectangle right away.
            this.BoundingRect = r;
            this.SplitRectangles();
            this.UpdateChildRectanglesCore();
        }

        /// <summary>
        /// Sets background color for printing
        /// </summary>
        public virtual void SetReportColors()
        {
            this.RectBackground = Brushes.White;
            this.ChartAreaColor = Brushes.White;
        }
        #endregion

        #region helper functions

        /// <summary>
        /// Gets list of different selected indexed (to be used for x-axis)
        /// </summary>
        /// <param name="dataCollection">Data collection</param>
        /// <returns>List of different indexes</returns>
        protected static List<int> GetListOfDifferentSelectedIndexes(DataSeriesCollection dataCollection)
        {
            // The result runs from 0 to the longest series length minus 1, in ascending order.
            // Example: series of 3 and 2 values give [0,1,2,0,1], sorted [0,0,1,1,2], and without
            // duplicates [0,1,2]. An empty collection gives an empty list.
            List<int> result = new List<int>();

            // get the maximum number of selected values in every data series
            // and count the selected indexes temporarily 
            for (int i = 0; i < dataCollection.Count; i++)
            {
                for (int j = 0; j < dataCollection[i].Values.Count; j++)
                {
                    result.Add(j);
                }
            }

            // sort the result
            result.Sort();

            // remove the same selected indexes
            int k = 0;
            // Sorting first puts equal indexes next to each other, so comparing neighbours removes
            // every duplicate. k advances only when nothing was removed.
            while (k < result.Count - 1)
            {
                if (result[k] == result[k + 1])
                {
                    result.RemoveAt(k);
                }
                else
                {
                    k++;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the maximum number of selected values in every data series
        /// </summary>
        /// <param name="dataCollection">Data collection</param>
        /// <returns>The maximum number</returns>
        protected static int GetMaximumNumberOfSelectedValuesInSeries(DataSeriesCollection dataCollection)
        {
            // An empty collection, or one with only empty series, gives 0.
            int maxNumber = 0;
            for (int i = 0; i < dataCollection.Count; i++)
            {
                if (maxNumber <= dataCollection[i].Values.Count)
                {
                    maxNumber = dataCollection[i].Values.Count;
                }
            }

            return maxNumber;
        }

        /// <summary>
        /// Helper function to get dash style from LineDrawStyle graphic enumeration
        /// </summary>
        /// <param name="lineDrawStyle">Line draw style</param>
        /// <returns>
        /// Dash Style based on the line draw style parameter
        /// </returns>
        protected static DashStyle GetDashStyleFromLineDrawStyle(LineDrawStyle lineDrawStyle)
        {
            // None yields null, which callers must treat as having no dash style.
            if (lineDrawStyle == LineDrawStyle.None)
            {
                return null;
            }

            DashStyle dashStyle = DashStyles.Solid;
            // Solid needs no lookup.
            if (lineDrawStyle != LineDrawStyle.Solid)
            {
                dashStyle = SharedResources.GetDashStyle(lineDrawStyle);
            }

            return dashStyle;
        }

        /// <summary>
        /// Creates fill appearance by the passed parameters
        /// </summary>
        /// <param name="fill">Fill color</param>
        /// <param name="background">Background color for pattern-based filling</param>
        /// <param name="fillStyle">Fill style</param>
        /// <returns>Brush for fill appearance of visual elements</returns>
        protected static Brush CreateFillAppearance(Brush fill, Brush background, FillStyle fillStyle)
        {
            // None returns the background, which may be null. Solid returns the fill unchanged.
            if (fillStyle == FillStyle.None)
            {
                return background;
            }

            if (fillStyle == FillStyle.Solid)
            {
                return fill;
            }

            DrawingBrush fillBrush = new DrawingBrush();
            Pen fillPen = new Pen(fill, 1);
            fillPen.Freeze();

            // The pattern repeats every 6 units in absolute coordinates, so its density does not
            // depend on the size of the filled shape.
            int tileSize = 6;
            fillBrush.TileMode = System.Windows.Media.TileMode.Tile;

            fillBrush.Viewport = new Rect(0, 0, tileSize, tileSize);
            fillBrush.Viewbox = new Rect(0, 0, tileSize, tileSize);
            fillBrush.ViewportUnits = BrushMappingMode.Absolute;
            fillBrush.ViewboxUnits = BrushMappingMode.Absolute;

            GeometryGroup gg = new GeometryGroup();
            GeometryDrawing gd = new GeometryDrawing();
            RotateTransform rt = new RotateTransform();

            // Reference comparison: only a set, non-Transparent background is painted behind the
            // lines. The square runs from -1 to 9, beyond the 6-unit tile, so no seam shows at the
            // tile edges.
            if (background != null && background != Brushes.Transparent)
            {
                gg.Children.Add(new RectangleGeometry(new Rect(-1, -1, 10, 10)));
            }

            // Styles not listed here draw no lines, only the background, if there is one.
            switch (fillStyle)
            {
                case FillStyle.HorizontalLine:
                    {
                        LineGeometry l1 = new LineGeometry(new Point(0, 0), new Point(tileSize, 0));
                        gg.Children.Add(l1);
                    }

                    break;
                case FillStyle.VerticalLine:
                    {
                        LineGeometry l1 = new LineGeometry(new Point(0, 0), new Point(0, tileSize));
                        gg.Children.Add(l1);
                    }

                    break;
                case FillStyle.DownwardsDiagonal:
                    {
                        LineGeometry l1 = new LineGeometry(new Point(0, 0), new Point(tileSize, 0));
                        gg.Children.Add(l1);
                        // Rotating the whole brush turns the horizontal line into a diagonal; 45
                        // and -45 give the two directions.
                        rt.Angle = 45;
                    }

                    break;
                case FillStyle.UpwardsDiagonal:
                    {
                        LineGeometry l1 = new LineGeometry(new Point(0, 0), new Point(tileSize, 0));
                        gg.Children.Add(l1);
                        rt.Angle = -45;
                    }

                    break;
                case FillStyle.Cross:
                    {
                        LineGeometry l1 = new LineGeometry(new Point(0, 0), new Point(tileSize, 0));
                        // The top edge and the right edge of each tile join into a grid when
                        // tiled.
                        LineGeometry l2 = new LineGeometry(new Point(tileSize, 0), new Point(tileSize, tileSize));
                        gg.Children.Add(l1);
                        gg.Children.Add(l2);
                    }

                    break;
                case FillStyle.DiagonalCross:
                    {
                        LineGeometry l1 = new LineGeometry(new Point(0, 0), new Point(tileSize, 0));
                        LineGeometry l2 = new LineGeometry(new Point(tileSize, 0), new Point(tileSize, tileSize));
                        gg.Children.Add(l1);
                        gg.Children.Add(l2);
                        rt.Angle = 45;
                    }

                    break;
            }

            gd.Pen = fillPen;
            gd.Geometry = gg;
            gd.Brush = background;

            fillBrush.Drawing = gd;
            fillBrush.Transform = rt;
            // Frozen, so the brush can be shared and can no longer be changed.
            fillBrush.Freeze();

            return fillBrush;
        }

        /// <summary>
        /// Creates path geometry from an input rectangle and handle radius
        /// </summary>
        /// <param name="inputRect">Geometry's input rectangle</param>
        /// <param name="handleRadius">Radius of handles</param>
        /// <param name="showBounds">Flag for drawing bounding</param>
        /// <returns>Look of manipulators with handles</returns>
        protected static Geometry CreateHandleGeometry(Rect inputRect, double handleRadius, bool showBounds)
        {
            // Edge lines stop handleRadius short of each corner, where the corner circles begin.
            // For (0, 0, 100, 50) and a radius of 4, the top line runs from 4 to 96.
            GeometryGroup handleGeometryGroup = new GeometryGroup();
            if (showBounds)
            {
                handleGeometryGroup.Children.Add(new LineGeometry(new Point(inputRect.Left + handleRadius, inputRect.Top), new Point(inputRect.Right - handleRadius, inputRect.Top)));
                handleGeometryGroup.Children.Add(new LineGeometry(new Point(inputRect.Right, inputRect.Top + handleRadius), new Point(inputRect.Right, inputRect.Bottom - handleRadius)));
                handleGeometryGroup.Children.Add(new LineGeometry(new Point(inputRect.Right - handleRadius, inputRect.Bottom), new Point(inputRect.Left + handleRadius, inputRect.Bottom)));
                handleGeometryGroup.Children.Add(new LineGeometry(new Point(inputRect.Left, inputRect.Bottom - handleRadius), new Point(inputRect.Left, inputRect.Top + handleRadius)));
            }

            // Corner circles are always added; showBounds only adds the edges.
            handleGeometryGroup.Children.Add(new EllipseGeometry(new Point(inputRect.Left, inputRect.Top), handleRadius, handleRadius));
            handleGeometryGroup.Children.Add(new EllipseGeometry(new Point(inputRect.Right, inputRect.Top), handleRadius, handleRadius));
            handleGeometryGroup.Children.Add(new EllipseGeometry(new Point(inputRect.Right, inputRect.Bottom), handleRadius, handleRadius));
            handleGeometryGroup.Children.Add(new EllipseGeometry(new Point(inputRect.Left, inputRect.Bottom), handleRadius, handleRadius));
            return handleGeometryGroup;
        }

        /// <summary>
        /// Disposes specific resources of this object
        /// </summary>
        /// <param name="disposing">true if object is disposed from outside</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. The DataChanged handler is removed only when disposing is
            // true.
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.Chartable != null)
                    {
                        this.Chartable.DataChanged -= new EventHandler<ChartableEventArgs>(this.Chartable_DataChanged);
                    }
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Copies properties from this instance to the parameter's one.
        /// </summary>
        /// <param name="c">Destination instance</param>
        protected virtual void CopyCore(ref Chart c)
        {
            // With a null target nothing is copied.
            if (c == null)
            {
                return;
            }

            c.AdaptLegendWidth = this.AdaptLegendWidth;
            c.CanCustom = this.CanCustom;
            c.CanZoomRectangle = this.CanZoomRectangle;
            c.ChartAreaFillStyle = this.ChartAreaFillStyle;
            c.CompleteChartArea = new Rect(new Point(this.CompleteChartArea.X, this.CompleteChartArea.Y), this.CompleteChartArea.Size);
            c.CustomLegendMoved = this.CustomLegendMoved;
            c.IsCustom = this.IsCustom;
            c.IsDirty = this.IsDirty;
            c.Key = this.Key;
            c.LegendArea = new Rect(new Point(this.LegendArea.X, this.LegendArea.Y), this.LegendArea.Size);
            c.LegendPosition = this.LegendPosition;
            c.LoadFromSettingsFile = this.LoadFromSettingsFile;
            c.OperationMode = this.OperationMode;
            c.PlottingArea = new Rect(new Point(this.PlottingArea.X, this.PlottingArea.Y), this.PlottingArea.Size);
            c.SelectedChartType = this.SelectedChartType;
            c.SelectedSensitiveArea = this.SelectedSensitiveArea;
            c.ShowLegend = this.ShowLegend;
            c.VisibleImage = this.VisibleImage;
            c.ChartAreaColor = this.ChartAreaColor;
            // Data is shared, not copied, and no DataChanged handler is attached to the copy.
            c.Data = this.Data;
            // A new transform, so panning the copy leaves the source unchanged.
            c.PanTransform = new TranslateTransform(this.PanTransform.X, this.PanTransform.Y);
            c.ZoomRect = new Rect(new Point(this.ZoomRect.X, this.ZoomRect.Y), this.ZoomRect.Size);
            c.zoomXValue = this.zoomXValue;
            c.zoomYValue = this.zoomYValue;
            c.movingLegend = this.movingLegend;
            c.movedLegend = this.movedLegend;
            c.initialCustomLegendMode = this.initialCustomLegendMode;
            c.loadFromSettingsFile = this.loadFromSettingsFile;
            c.chartSizeChangedOnSplitterDrag = this.chartSizeChangedOnSplitterDrag;
            c.chartOrganization = this.chartOrganization;
            c.legendItemsRearranged = this.legendItemsRearranged;
            c.legendCustomModeVisibilityChanged = this.legendCustomModeVisibilityChanged;
            c.isFixedLegendAreaSize = this.isFixedLegendAreaSize;
            c.legendAreaSizePercent = this.legendAreaSizePercent;

            // here it is necessary to copy TypefaceFont because that would result unwanted effect of self-notifying
            c.chartTypefaceFont = new TypefaceFont(this.chartTypefaceFont);
            c.needsRefresh = this.needsRefresh;
            // A new pen, so the target and the source do not share one.
            c.zoomRectPen = new Pen(this.zoomRectPen.Brush, this.zoomRectPen.Thickness);
            c.rectBackground = this.rectBackground;

            // Rect.Empty has a negative infinite size, which the Rect constructor rejects, so an
            // empty rectangle is not copied.
            if (this.BoundingRect != Rect.Empty)
            {
                c.BoundingRect = new Rect(this.BoundingRect.X, this.BoundingRect.Y, this.BoundingRect.Width, this.BoundingRect.Height);
            }

            // The legend container is cloned, so changing one chart's legend leaves the other's
            // alone. The clone's font color is then set to black.
            ChartLegendContainer legendContainer = this.LegendContainer.Clone() as ChartLegendContainer;
            if (legendContainer != null)
            {
                c.LegendContainer = legendContainer;
                c.LegendContainer.LegendTypefaceFont.Color = Brushes.Black;
            }

            // Areas are split again once BoundingRect and the legend are in place, since the split
            // reads both.
            c.SplitRectangles();
            c.UpdateChildRectanglesCore();
        }

        /// <summary>
        /// Calls chartable object's ProcessData when state of the object is changed (Data property)
        /// </summary>
        /// <param name="sender">Event parameter</param>
        /// <param name="e">Event parameter</param>
        protected virtual void Chartable_DataChanged(object sender, ChartableEventArgs e)
        {
            this.ProcessChartableData();
            this.OnPropertyChanged("NeedsRefresh");
        }

        /// <summary>
        /// Loads chart from Xml storage
        /// </summary>
        /// <param name="st">Xml Storage</param>
        protected virtual void LoadFromXmlCore(IXStorage st)
        {
            // Missing elements fall back to the given defaults. Rectangles are read as
            // invariant-culture numbers, and missing parts read as 0.
            this.AdaptLegendWidth = st.GetElementValue("AdaptLegendWidth", true);
            this.CanCustom = st.GetElementValue("CanCustom", true);
            this.CanZoomRectangle = st.GetElementValue("CanZoomRectangle", true);
            this.ChartAreaFillStyle = PropertyConverter.GetEnumFromString<FillStyle>(st.GetElementValue("ChartAreaFillStyle", "None"), FillStyle.None);

            IXStorage xstorage_CompleteChartArea = st.GetElement("CompleteChartArea");
            if (xstorage_CompleteChartArea != null)
            {
                double l = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_CompleteChartArea.GetElementValue("Left", "0"), 0);
                double t = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_CompleteChartArea.GetElementValue("Top", "0"), 0);
                double w = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_CompleteChartArea.GetElementValue("Width", "0"), 0);
                double h = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_CompleteChartArea.GetElementValue("Height", "0"), 0);
                this.CompleteChartArea = new Rect(l, t, w, h);
            }

            this.CustomLegendMoved = st.GetElementValue("CustomLegendMoved", true);
            this.IsCustom = st.GetElementValue("IsCustom", true);
            this.IsDirty = st.GetElementValue("IsDirty", true);
            this.Key = st.GetElementValue("Key", string.Empty);

            IXStorage xstorage_LegendArea = st.GetElement("LegendArea");
            if (xstorage_LegendArea != null)
            {
                double l = PropertyConverter.GetDoubleFromInvariantString(xstorage_LegendArea.GetElementValue("Left", "0"), 0);
                double t = PropertyConverter.GetDoubleFromInvariantString(xstorage_LegendArea.GetElementValue("Top", "0"), 0);
                double w = PropertyConverter.GetDoubleFromInvariantString(xstorage_LegendArea.GetElementValue("Width", "0"), 0);
                double h = PropertyConverter.GetDoubleFromInvariantString(xstorage_LegendArea.GetElementValue("Height", "0"), 0);              
                this.LegendArea = new Rect(l, t, w, h);
            }

            this.LegendAreaSizePercent = st.GetElementValue("LegendAreaSizePercent", 0);
            this.LegendPosition = PropertyConverter.GetEnumFromString<LegendPosition>(st.GetElementValue("LegendPosition", "Bottom"), LegendPosition.Bottom);
            this.LoadFromSettingsFile = st.GetElementValue("LoadFromSettingsFile", true);

            IXStorage xstorage_PlottingArea = st.GetElement("PlottingArea");
            if (xstorage_PlottingArea != null)
            {
                double l = PropertyConverter.GetDoubleFromInvariantString(xstorage_PlottingArea.GetElementValue("Left", "0"), 0);
                double t = PropertyConverter.GetDoubleFromInvariantString(xstorage_PlottingArea.GetElementValue("Top", "0"), 0);
                double w = PropertyConverter.GetDoubleFromInvariantString(xstorage_PlottingArea.GetElementValue("Width", "0"), 0);
                double h = PropertyConverter.GetDoubleFromInvariantString(xstorage_PlottingArea.GetElementValue("Height", "0"), 0);
                this.PlottingArea = new Rect(l, t, w, h);
            }

            this.SelectedChartType = PropertyConverter.GetEnumFromString<ChartType>(st.GetElementValue("ChartType", "CategoryBar"), ChartType.CategoryBar);
            this.ShowLegend = st.GetElementValue("ShowLegend", true);
            this.VisibleImage = st.GetElementValue("VisibleImage", true);
            this.ChartAreaColor = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("ChartAreaColor", "White"), Brushes.White);

            IXStorage xstorage_ZoomRect = st.GetElement("ZoomRect");
            if (xstorage_ZoomRect != null)
            {
                double l = PropertyConverter.GetDoubleFromInvariantString(xstorage_ZoomRect.GetElementValue("Left", "0"), 0);
                double t = PropertyConverter.GetDoubleFromInvariantString(xstorage_ZoomRect.GetElementValue("Top", "0"), 0);
                double w = PropertyConverter.GetDoubleFromInvariantString(xstorage_ZoomRect.GetElementValue("Width", "0"), 0);
                double h = PropertyConverter.GetDoubleFromInvariantString(xstorage_ZoomRect.GetElementValue("Height", "0"), 0);
                this.ZoomRect = new Rect(l, t, w, h);
            }

            this.InitialCustomLegendMode = st.GetElementValue("InitialCustomLegendMode", true);
            this.ChartSizeChangedOnSplitterDrag = st.GetElementValue("ChartSizeChangedOnSplitterDrag", true);
            this.ChartOrganization = PropertyConverter.GetEnumFromString<SectionChartType>(st.GetElementValue("ChartOrganization", "ClassicSectionChart"), SectionChartType.ClassicSectionChart);
            this.LegendItemsRearranged = st.GetElementValue("LegendItemsRearranged", true);
            this.IsFixedLegendAreaSize = st.GetElementValue("IsFixedLegendAreaSize", true);
            IXStorage xstorage_TypefaceFont = st.GetElement("ChartTypefaceFont");

            if (xstorage_TypefaceFont != null)
            {
                // Loaded into the existing font object, so no ChartTypefaceFont notification is
                // raised.
                this.ChartTypefaceFont.LoadFromXml(xstorage_TypefaceFont);
            }

            this.RectBackground = PropertyConverter.GetBrushFromInvariantString(st.GetElementValue("RectBackground", "White"), Brushes.White);

            IXStorage xstorage_BoundingRect = st.GetElement("BoundingRect");
            if (xstorage_BoundingRect != null)
            {
                double l = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_BoundingRect.GetElementValue("Left", "0"), 0);
                double t = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_BoundingRect.GetElementValue("Top", "0"), 0);
                double w = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_BoundingRect.GetElementValue("Width", "0"), 0);
                double h = PropertyConverter.GetDoubleFromInvariantString(
                    xstorage_BoundingRect.GetElementValue("Height", "0"), 0);
                // Set through BoundingRect, which marks the layout dirty when the value differs.
                this.BoundingRect = new Rect(l, t, w, h);
            }

            IXStorage xstorage_LegendContainer = st.GetElement("LegendContainer");
            if (xstorage_LegendContainer != null)
            {
                this.LegendContainer.LoadFromXml(xstorage_LegendContainer);
            }

            // ChartArea is not stored in the XML; it is rebuilt here from the loaded rectangle.
            this.SplitRectangles();
            this.UpdateChildRectanglesCore();
        }

        /// <summary>
        /// Saves chart to Xml storage
        /// </summary>
        /// <param name="st">Xml Storage</param>
        protected virtual void SaveToXmlCore(IXStorage st)
        {
            // Element names must match those LoadFromXmlCore reads. Rectangles are written as
            // Left, Top, Width and Height children.
            st.SetElementValue("AdaptLegendWidth", this.AdaptLegendWidth);
            st.SetElementValue("CanCustom", this.CanCustom);
            st.SetElementValue("CanZoomRectangle", this.CanZoomRectangle);
            st.SetElementValue("ChartAreaFillStyle", this.ChartAreaFillStyle);

            IXStorage xstorage_CompleteChartArea = st.AddElement("CompleteChartArea");
            xstorage_CompleteChartArea.SetElementValue("Left", this.CompleteChartArea.Left);
            xstorage_CompleteChartArea.SetElementValue("Top", this.CompleteChartArea.Top);
            xstorage_CompleteChartArea.SetElementValue("Width", this.CompleteChartArea.Width);
            xstorage_CompleteChartArea.SetElementValue("Height", this.CompleteChartArea.Height);
            st.SetElementValue("CustomLegendMoved", this.CustomLegendMoved);
            st.SetElementValue("IsCustom", this.IsCustom);
            st.SetElementValue("IsDirty", this.IsDirty);
            st.SetElementValue("Key", this.Key);

            IXStorage xstorage_LegendArea = st.AddElement("LegendArea");
            xstorage_LegendArea.SetElementValue("Left", this.LegendArea.Left);
            xstorage_LegendArea.SetElementValue("Top", this.LegendArea.Top);
            xstorage_LegendArea.SetElementValue("Width", this.LegendArea.Width);
            xstorage_LegendArea.SetElementValue("Height", this.LegendArea.Height);
            st.SetElementValue("LegendAreaSizePercent", this.LegendAreaSizePercent);
            st.SetElementValue("LegendPosition", this.LegendPosition);
            st.SetElementValue("LoadFromSettingsFile", this.LoadFromSettingsFile);
            st.SetElementValue("OperationMode", this.OperationMode);

            IXStorage xstorage_PlottingArea = st.AddElement("PlottingArea");
            xstorage_PlottingArea.SetElementValue("Left", this.PlottingArea.Left);
            xstorage_PlottingArea.SetElementValue("Top", this.PlottingArea.Top);
            xstorage_PlottingArea.SetElementValue("Width", this.PlottingArea.Width);
            xstorage_PlottingArea.SetElementValue("Height", this.PlottingArea.Height);
            st.SetElementValue("ChartType", this.SelectedChartType);
            st.SetElementValue("ShowLegend", this.ShowLegend);
            st.SetElementValue("VisibleImage", this.VisibleImage);
            st.SetElementValue("ChartAreaColor", this.ChartAreaColor);

            IXStorage xstorage_ZoomRect = st.AddElement("ZoomRect");
            xstorage_ZoomRect.SetElementValue("Left", this.ZoomRect.Left);
            xstorage_ZoomRect.SetElementValue("Top", this.ZoomRect.Top);
            xstorage_ZoomRect.SetElementValue("Width", this.ZoomRect.Width);
            xstorage_ZoomRect.SetElementValue("Height", this.ZoomRect.Height);

            st.SetElementValue("InitialCustomLegendMode", this.InitialCustomLegendMode);
            st.SetElementValue("ChartSizeChangedOnSplitterDrag", this.ChartSizeChangedOnSplitterDrag);
            st.SetElementValue("ChartOrganization", this.ChartOrganization);
            st.SetElementValue("LegendItemsRearranged", this.LegendItemsRearranged);
            st.SetElementValue("LegendCustomModeVisibilityChanged", this.LegendCustomModeVisibilityChanged);

            st.SetElementValue("IsFixedLegendAreaSize", this.IsFixedLegendAreaSize);
            IXStorage xstorage_TypefaceFont = st.AddElement("ChartTypefaceFont");
            if (xstorage_TypefaceFont != null)
            {
                xstorage_TypefaceFont.SaveElementData(this.ChartTypefaceFont);
            }

            // The getter substitutes Transparent for an unset background.
            st.SetElementValue("RectBackground", this.RectBackground);

            IXStorage xstorage_BoundingRect = st.AddElement("BoundingRect");
            xstorage_BoundingRect.SetElementValue("Left", this.BoundingRect.Left);
            xstorage_BoundingRect.SetElementValue("Top", this.BoundingRect.Top);
            xstorage_BoundingRect.SetElementValue("Width", this.BoundingRect.Width);
            xstorage_BoundingRect.SetElementValue("Height", this.BoundingRect.Height);

            IXStorage xstorage_LegendContainer = st.AddElement("LegendContainer");
            // The container saves into its own child element, which LoadFromXmlCore reads back.
            this.LegendContainer.SaveToXml(xstorage_LegendContainer);
        }

        /// <summary>
        /// Initializes plot settings collection
        /// </summary>
        /// <param name="p">Plot settings collection</param>
        protected virtual void InitFromPlotSettingsCollectionCore(PlotSettingsCollection p)
        {
        }

        /// <summary>
        /// Renders inside of this charting area frame
        /// </summary>
        /// <param name="dc">Drawing context where renderer paints this frame</param>
        protected virtual void RenderCore(DrawingContext dc)
        {
        }

        /// <summary>
        /// Sets property
        /// </summary>
        /// <param name="propertyName">Name of property</param>
        /// <param name="value">Property value</param>
        protected virtual void SetPropertyCore(string propertyName, object value)
        {
        }

        /// <summary>
        /// Gets property
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>Property value</returns>
        protected virtual object GetPropertyCore(string propertyName)
        {
            return null;
        }

        /// <summary>
        /// Selects (or highlights) a specific plot on the chart
        /// </summary>
        /// <param name="key">Plot key</param>
        protected virtual void SelectPlotCore(string key)
        {
            foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
            {
                if (ps.Key.Equals(key))
                {
                    ps.Selected = true;
                }
            }
        }

        /// <summary>
        /// Deselects all plots (removes highlights)
        /// </summary>
        protected virtual void DeselectAllPlotsCore()
        {
            foreach (PlotSettings ps in this.ChartPlotSettingsCollection)
            {
                ps.Selected = false;
            }
        }

        /// <summary>
        /// Defines update procedure for child rectangles when chart changes its position
        /// </summary>
        protected virtual void UpdateChildRectanglesCore()
        {
        }

        /// <summary>
        /// Processes chartable data
        /// </summary>
        protected virtual void ProcessChartableDataCore()
        {
        }

        /// <summary>
        /// Gets width of legend and updates appropriate variables 
        /// </summary>
        /// <returns>Legend width</returns>
        protected virtual double UpdateChartLegendCore()
        {
            return 0;
        }

        /// <summary>
        /// Determines specific hit test sensitive area under current mouse position
        /// and its validity so that the cursor can be changed accordingly.
        /// </summary>
        /// <param name="pt">Mouse position</param>
        /// <returns>Sensitive area type at mouse position</returns>
        protected virtual ChartSensitiveArea ProcessMouseMoveCore(System.Windows.Point pt)
        {
            return ChartSensitiveArea.None;
        }

        /// <summary>
        /// Handle the mouse moving event when the zoom rectangle is enable.
        /// </summary>
        /// <param name="pointBegin">The begin point of the zoom editing</param>
        /// <param name="pointEnd">The end point of the zoom editing</param>
        /// <returns>False in this case</returns>
        protected virtual bool ProcessMoveWhileZoomRectangleCore(System.Windows.Point pointBegin, System.Windows.Point pointEnd)
        {
            return false;
        }

        /// <summary>
        /// Processes panning on chart derived apply translate transform to inner drawn content
        /// </summary>
        /// <param name="panTransform">Translate transform</param>
        protected virtual void ProcessPanCore(TranslateTransform panTransform)
        {
        }

        /// <summary>
        /// May process anything when the zoom rectangle selection is beginning
        /// </summary>
        /// <param name="pt">Mouse position</param>
        protected virtual void BeginZoomRectangleCore(System.Windows.Point pt)
        {
        }

        /// <summary>
        /// Performs everything when the zoom rectangle selection is performed
        /// </summary>
        /// <param name="pt">Mouse position</param>
        /// <param name="zoomRect">Zoom rectangle</param>
        protected virtual void ProcessZoomRectangleCore(System.Windows.Point pt, Rect zoomRect)
        {
        }

        /// <summary>
        /// May process anything when the zoom rectangle selection is ending
        /// </summary>
        /// <param name="pt">Mouse position</param>
        protected virtual void EndZoomRectangleCore(System.Windows.Point pt)
        {
        }

        /// <summary>
        /// Processes zoom changed for specific purposes of chart by its nature
        /// </summary>
        protected virtual void ProcessZoomChangedCore()
        {
        }

        /// <summary>
        /// Sets active axis
        /// </summary>
        /// <param name="axisType">Axis type</param>
        /// <param name="axisLinePosition">Axis linear position</param>
        protected virtual void SetActiveAxisCore(AxisType axisType, AxisLinePosition axisLinePosition)
        {
        }

        /// <summary>
        /// Processes hit test for plotting area chart parts
        /// </summary>
        /// <param name="pt">Mouse point position</param>
        /// <param name="pressedKey">The pressed key</param>
        /// <returns>Result resolution of hit test area</returns>
        protected virtual ChartSensitiveArea ProcessHitTestCore(System.Windows.Point pt, Key pressedKey)
        {
            return ChartSensitiveArea.None;
        }

        /// <summary>
        /// Recalculates chart and legend rectangles according to the needed legend size
        /// </summary>
        private void RefreshChartLegend()
        {
            // With a hidden legend, the split uses no legend size, so the chart takes all the
            // space.
            if (!this.ShowLegend)
            {
                this.SplitRectangles(0);
                return;
            }

            // The core measures the legend width. 1.5 times this width is passed only for a
            // fixed-size or free legend.
            double legendWidth = this.UpdateChartLegendCore();
            if (this.IsFixedLegendAreaSize)
            {
                this.SplitRectangles(legendWidth * 1.5);
                return;
            }

            // A docked legend of variable size is split by its percent alone.
            if (this.LegendPos != LegendPosition.CustomMove)
            {
                this.SplitRectangles(0);
                return;
            }

            this.SplitRectangles(legendWidth * 1.5);
        }

        /// <summary>
        /// Splits the chart rectangle into chart area and legend area
        /// </summary>
        /// <param name="neccessarySpaceForLegend">Space needed by the legend, 0 if unknown</param>
        private void SplitRectangles(double neccessarySpaceForLegend = 0)
        {
            // An empty Rect leaves every area unchanged, because there is nothing to split.
            if (this.Rect.IsEmpty)
            {
                return;
            }

            // Margins scale with the smaller side: a 500 x 300 rectangle gets 300 * 0.04 = 12 on
            // all four sides.
            double margin = Math.Min(this.Rect.Width, this.Rect.Height) * Factor;
            Thickness margins = new Thickness(margin, margin, margin, margin);
            Size availableSize = new Size(0, 0);
            double spacing;
            double legendRatio;
            double chartSize;
            double legendSize;

            switch (this.LegendPosition)
            {
                case LegendPosition.Bottom:
                case LegendPosition.Top:
                    // The gap between chart and legend exists only while the legend is shown.
                    spacing = this.ShowLegend ? margin : 0;
                    availableSize.Height = this.Rect.Height - (margins.Top + margins.Bottom + spacing);
                    availableSize.Width = this.Rect.Width - (margins.Left + margins.Right);
                    // A fixed legend takes 10% of the height. Otherwise the share is
                    // LegendAreaSizePercent / 100, so 10 gives 0.1.
                    legendRatio = this.isFixedLegendAreaSize ? 0.1 : this.legendAreaSizePercent / 100d;
                    // The measured size may only shrink the legend share, never grow it. Example:
                    // an available height of 264 gives a limit of 26.4 at 0.1, and a need of 20
                    // sets the ratio to 20 / 264.
                    if (neccessarySpaceForLegend != 0 && neccessarySpaceForLegend < availableSize.Height * legendRatio)
                    {
                        legendRatio = neccessarySpaceForLegend / availableSize.Height;
                    }

                    // A hidden legend gives the chart the whole height and leaves the legend a
                    // zero-height area.
                    chartSize = availableSize.Height * (this.ShowLegend ? 1 - legendRatio : 1);
                    legendSize = availableSize.Height * (this.ShowLegend ? legendRatio : 0);

                    if (this.LegendPosition == LegendPosition.Bottom)
                    {
                        this.ChartArea = new Rect(this.Rect.Left + margins.Left, this.Rect.Top + margins.Top, availableSize.Width, chartSize);
                        // For Bottom, the legend starts after the chart plus the spacing. With a
                        // top of 0, margins of 12 and a chart 237.6 high, the legend starts at
                        // 261.6 and ends at 288.
                        this.LegendArea = new Rect(this.Rect.Left + margins.Left, this.Rect.Top + margins.Top + chartSize + spacing, availableSize.Width, legendSize);
                    }
                    else
                    {
                        this.ChartArea = new Rect(this.Rect.Left + margins.Left, this.Rect.Top + margins.Top + legendSize + spacing, availableSize.Width, chartSize);
                        this.LegendArea = new Rect(this.Rect.Left + margins.Left, this.Rect.Top + margins.Top, availableSize.Width, legendSize);
                    }

                    // Docking resets the custom-move state; see UpdateDockedLegendContainer.
                    this.UpdateDockedLegendContainer(LegendOrientation.Horizontal);
                    break;

                case LegendPosition.Left:
                case LegendPosition.Right:
                    spacing = this.ShowLegend ? margin : 0;
                    availableSize.Height = this.Rect.Height - (margins.Top + margins.Bottom);
                    availableSize.Width = this.Rect.Width - (margins.Left + margins.Right + spacing);
                    // A fixed side legend takes 35% of the width.
                    legendRatio = this.isFixedLegendAreaSize ? 0.35 : this.legendAreaSizePercent / 100d;
                    if (neccessarySpaceForLegend != 0 && neccessarySpaceForLegend < availableSize.Width * legendRatio)
                    {
                        legendRatio = neccessarySpaceForLegend / availableSize.Width;
                    }

                    chartSize = availableSize.Width * (this.ShowLegend ? 1 - legendRatio : 1);
                    legendSize = availableSize.Width * (this.ShowLegend ? legendRatio : 0);

                    if (this.LegendPosition == LegendPosition.Right)
                    {
                        this.ChartArea = new Rect(this.Rect.Left + margins.Left, this.Rect.Top + margins.Top, chartSize, availableSize.Height);
                        this.LegendArea = new Rect(this.Rect.Left + margins.Left + chartSize + spacing, this.Rect.Top + margins.Top, legendSize, availableSize.Height);
                    }
                    else
                    {
                        this.ChartArea = new Rect(this.Rect.Left + margins.Left + legendSize + spacing, this.Rect.Top + margins.Top, chartSize, availableSize.Height);
                        this.LegendArea = new Rect(this.Rect.Left + margins.Left, this.Rect.Top + margins.Top, legendSize, availableSize.Height);
                    }

                    this.UpdateDockedLegendContainer(LegendOrientation.Vertical);
                    break;

                case LegendPosition.CustomMove:
                    // While movedLegend is set, this yields CustomMove. Otherwise the side is
                    // derived from where the legend lies next to the chart.
                    LegendPosition legendPosition = this.DeterminateLegendPosition();
                    // The measured path applies only to a classic section chart outside the
                    // initial custom legend mode. In every other case the position is laid out
                    // directly with the given size.
                    if (!this.initialCustomLegendMode && this.chartOrganization == SectionChartType.ClassicSectionChart)
                    {
                        // Same measure as CalculateChartAndLegendRectanglePosition: one line
                        // height, and the widest item as font size + text width + 15. Needs at
                        // least one plot setting.
                        double legendHeight = this.CreateLegendItemText(0).Height;
                        double legendWidth = 0;
                        for (int i = 0; i < this.ChartPlotSettingsCollection.Count; i++)
                        {
                            FormattedText itemText = this.CreateLegendItemText(i);
                            double itemWidth = this.LegendContainer.LegendTypefaceFont.FontSize + itemText.WidthIncludingTrailingWhitespace + 15;
                            legendWidth = legendWidth < itemWidth ? itemWidth : legendWidth;
                        }

                        // After a visibility change, the current ChartArea is cached once. The
                        // flag is then cleared, so later passes do not overwrite the cache.
                        if (this.legendCustomModeVisibilityChanged)
                        {
                            this.chartArea = this.ChartArea;
                            this.legendCustomModeVisibilityChanged = false;
                        }

                        // The flag was cleared just above, so the layout is recomputed when no
                        // area is cached or the legend is hidden. Side positions use 1.5 times the
                        // widest item; top and bottom use a single line height.
                        if (this.chartArea == Rect.Empty || (!this.legendCustomModeVisibilityChanged && !this.ShowLeg))
                        {
                            switch (legendPosition)
                            {
                                case LegendPosition.Left:
                                case LegendPosition.Right:
                                    this.CalculateChartAndLegendRectanglePosition(legendPosition, legendWidth * 1.5);
                                    break;
                                case LegendPosition.Top:
                                case LegendPosition.Bottom:
                                    this.CalculateChartAndLegendRectanglePosition(legendPosition, legendHeight);
                                    break;
                                case LegendPosition.CustomMove:
                                    this.CalculateChartAndLegendRectanglePosition(legendPosition, neccessarySpaceForLegend);
                                    break;
                            }
                        }
                        else if (neccessarySpaceForLegend != 0)
                        {
                            // With a measured size, the cached chart area is restored and then
                            // dropped, so it is applied only once.
                            this.ChartArea = this.chartArea;
                            this.chartArea = Rect.Empty;
                        }
                    }
                    else
                    {
                        this.CalculateChartAndLegendRectanglePosition(legendPosition, neccessarySpaceForLegend);
                    }

                    break;
            }

            // Picks up a move made through the manipulator. movedLegend is not cleared here, only
            // when the legend is docked.
            if (!this.movedLegend && this.LegendContainer.LegendManipulator.LegendCustomModeMoved)
            {
                this.movedLegend = this.LegendContainer.LegendManipulator.LegendCustomModeMoved;
            }

            // Raised after every split, whether or not an area changed.
            this.OnPropertyChanged("CustomLegendPosition");
        }

        /// <summary>
        /// Updates the legend container after the legend has been docked
        /// </summary>
        /// <param name="orientation">Orientation of the legend items</param>
        private void UpdateDockedLegendContainer(LegendOrientation orientation)
        {
            if (this.LegendContainer != null)
            {
                this.LegendContainer.Orientation = orientation;
                this.LegendContainer.LegendContainerArea = this.LegendArea;
            }

            this.LegendContainer.CompleteAvailableLegendArea = this.LegendArea;
            // Docking ends any custom move. The rearranged and moved flags are cleared, so a later
            // switch to CustomMove starts without them.
            if (this.LegendContainer.LegendCustomMoveItemRearranged)
            {
                this.LegendContainer.LegendCustomMoveItemRearranged = false;
                this.legendItemsRearranged = false;
            }

            if (this.LegendContainer.LegendManipulator.LegendCustomModeMoved)
            {
                this.LegendContainer.LegendManipulator.LegendCustomModeMoved = false;
            }

            this.movedLegend = false;
        }

        /// <summary>
        /// Creates the formatted text of a legend item
        /// </summary>
        /// <param name="index">Index of the plot settings</param>
        /// <returns>Formatted legend item text</returns>
        private FormattedText CreateLegendItemText(int index)
        {
            // Uses the current culture and left-to-right flow. The index must lie within the plot
            // settings collection.
            TypefaceFont legendFont = this.LegendContainer.LegendTypefaceFont;
            return new FormattedText(
                this.ChartPlotSettingsCollection[index].Name,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                legendFont.Typeface,
                legendFont.FontSize,
                legendFont.Color);
        }

        /// <summary>
        /// Determines where the legend lies relative to the chart area
        /// </summary>
        /// <returns>Legend position</returns>
        private LegendPosition DeterminateLegendPosition()
        {
            // Bottom is the answer when no other side matches, which includes a legend overlapping
            // the chart. The checks run left, top, right, so a legend both left of and above the
            // chart counts as Left.
            LegendPosition position = LegendPosition.Bottom;
            // A moved legend is always reported as CustomMove, without looking at the geometry.
            if (!this.movedLegend)
            {
                if (this.LegendArea.Left < this.ChartArea.Left)
                {
                    position = LegendPosition.Left;
                }
                else if (this.LegendArea.Top < this.ChartArea.Top)
                {
                    position = LegendPosition.Top;
                }
                else if (Math.Round(this.LegendArea.Right) > Math.Round(this.ChartArea.Right) &&
                    !(Math.Round(this.ChartArea.Bottom) < Math.Round(this.LegendArea.Top)))
                {
                    // Right needs the rounded right edge to lie beyond the chart's and the legend
                    // not to start below the chart's bottom. Rounding ignores sub-pixel
                    // differences.
                    position = LegendPosition.Right;
                }
            }
            else
            {
                position = LegendPosition.CustomMove;
            }

            return position;
        }

        /// <summary>
        /// Keeps the moved legend inside the chart bounds and updates the legend container area
        /// </summary>
        /// <param name="legendLeft">Left of the legend</param>
        /// <param name="legendTop">Top of the legend</param>
        private void KeepLegendInsideBounds(ref double legendLeft, ref double legendTop)
        {
            // Only the right and bottom edges are checked, so a legend left of or above the bounds
            // keeps its position. Coming within 5 of an edge snaps the legend flush to it: with a
            // width of 100 and a right edge of 800, a left of 720 moves to 700.
            if (legendLeft + this.LegendArea.Width > this.BoundingRect.Right - 5)
            {
                legendLeft = this.BoundingRect.Right - this.LegendArea.Width;
            }

            if (legendTop + this.LegendArea.Height > this.BoundingRect.Bottom - 5)
            {
                legendTop = this.BoundingRect.Bottom - this.LegendArea.Height;
            }

            // Writes the container area directly; the caller sets LegendArea later.
            this.LegendContainer.LegendContainerArea = new Rect(legendLeft, legendTop, this.LegendArea.Width, this.LegendArea.Height);
        }

        /// <summary>
        /// Calculates chart and legend rectangles for the given legend position
        /// </summary>
        /// <param name="legendPosition">Legend position</param>
        /// <param name="neccessarySpaceForLegend">Space needed by the legend, 0 if unknown</param>
        private void CalculateChartAndLegendRectanglePosition(LegendPosition legendPosition, double neccessarySpaceForLegend)
        {
            // Lays out ChartArea and LegendArea for one legend position. Docked positions split
            // the rectangle as SplitRectangles does, but the measured size may shrink the legend
            // share only while IsFixedLegendAreaSize is set. CustomMove keeps or rescales the free
            // legend. Margin example: a 500 x 300 rectangle gives 300 * 0.04 = 12 on every side.
            double margin = Math.Min(this.Rect.Width, this.Rect.Height) * Factor;
            Thickness margins = new Thickness(margin, margin, margin, margin);
            Size availableSize = new Size(0, 0);
            double legendRatio;
            double spacing;
            double chartSize;
            double legendSize = 0;

            double fontSize = this.LegendContainer.LegendTypefaceFont.FontSize;
            // Expects at least one plot setting, because the first entry sizes a single legend
            // line. Example: font size 10 and a text width of 40 give legendWidth 10 + 40 + 15 =
            // 65, and legendHeight is the text height + 5.
            FormattedText firstItemText = this.CreateLegendItemText(0);
            double legendHeight = firstItemText.Height + 5;
            double legendWidth = fontSize + firstItemText.WidthIncludingTrailingWhitespace + 15;

            double chartHeight = 0;
            double chartWidth = 0;
            double chartLeft = 0;
            double chartTop = 0;
            double legendLeft = 0;
            double legendTop = 0;
            double verticalLegendWidth = 0;
            double horizontalLegendHeight = 0;

            switch (legendPosition)
            {
                case LegendPosition.Bottom:
                case LegendPosition.Top:
                    spacing = this.ShowLegend ? margin : 0;
                    availableSize.Height = this.Rect.Height - (margins.Top + margins.Bottom + spacing);
                    availableSize.Width = this.Rect.Width - (margins.Left + margins.Right);
                    legendRatio = this.isFixedLegendAreaSize ? 0.1 : this.legendAreaSizePercent / 100d;
                    // Unlike SplitRectangles, the needed space shrinks the ratio only for a
                    // fixed-size legend; otherwise the percent alone decides. The share is never
                    // enlarged beyond legendRatio.
                    if (neccessarySpaceForLegend != 0 && neccessarySpaceForLegend < availableSize.Height * legendRatio && this.IsFixedLegendAreaSize)
                    {
                        legendRatio = neccessarySpaceForLegend / availableSize.Height;
                    }

                    chartSize = availableSize.Height * (this.ShowLegend ? 1 - legendRatio : 1);
                    legendSize = availableSize.Height * (this.ShowLegend ? legendRatio : 0);

                    chartLeft = this.Rect.Left + margins.Left;
                    chartWidth = availableSize.Width;
                    chartHeight = chartSize;
                    legendLeft = this.Rect.Left + margins.Left;
                    if (legendPosition == LegendPosition.Bottom)
                    {
                        chartTop = this.Rect.Top + margins.Top;
                        legendTop = this.Rect.Top + margins.Top + chartSize + spacing;
                    }
                    else
                    {
                        chartTop = this.Rect.Top + margins.Top + legendSize + spacing;
                        legendTop = this.Rect.Top + margins.Top;
                    }

                    this.LegendContainer.Orientation = LegendOrientation.Horizontal;
                    if (legendSize != 0)
                    {
                        this.LegendContainer.LegendContainerArea = new Rect(legendLeft, legendTop, availableSize.Width, legendSize);
                    }

                    // Divides out the 1.5 factor applied by RefreshChartLegend. The result is
                    // turned into a line height near the end of this method.
                    horizontalLegendHeight = neccessarySpaceForLegend / 1.5;
                    break;

                case LegendPosition.Left:
                case LegendPosition.Right:
                    spacing = this.ShowLegend ? margin : 0;
                    availableSize.Height = this.Rect.Height - (margins.Top + margins.Bottom);
                    availableSize.Width = this.Rect.Width - (margins.Left + margins.Right + spacing);
                    legendRatio = this.isFixedLegendAreaSize ? 0.35 : this.legendAreaSizePercent / 100d;
                    if (neccessarySpaceForLegend != 0 && neccessarySpaceForLegend < availableSize.Width * legendRatio && this.IsFixedLegendAreaSize)
                    {
                        legendRatio = neccessarySpaceForLegend / availableSize.Width;
                    }

                    chartSize = availableSize.Width * (this.ShowLegend ? 1 - legendRatio : 1);
                    legendSize = availableSize.Width * (this.ShowLegend ? legendRatio : 0);

                    chartTop = this.Rect.Top + margins.Top;
                    chartWidth = chartSize;
                    chartHeight = availableSize.Height;
                    legendTop = this.Rect.Top + margins.Top;
                    if (legendPosition == LegendPosition.Left)
                    {
                        chartLeft = this.Rect.Left + margins.Left + legendSize + spacing;
                        legendLeft = this.Rect.Left + margins.Left;
                    }
                    else
                    {
                        chartLeft = this.Rect.Left + margins.Left;
                        legendLeft = this.Rect.Left + margins.Left + chartSize + spacing;
                    }

                    this.LegendContainer.Orientation = LegendOrientation.Vertical;
                    if (legendSize != 0)
                    {
                        this.LegendContainer.LegendContainerArea = new Rect(legendLeft, legendTop, legendSize, availableSize.Height);
                    }

                    // Divides out the 1.5 factor as well. The result later replaces the widest
                    // item width as the legend width.
                    verticalLegendWidth = neccessarySpaceForLegend / 1.5;
                    break;

                case LegendPosition.CustomMove:
                    // Zero means no measured size. The legend is then rescaled with the chart, so
                    // it keeps its position relative to the chart rectangle.
                    if (neccessarySpaceForLegend == 0)
                    {
                        // CompleteChartArea holds the Rect of the last render, the size that the
                        // current legend coordinates refer to. A zero size falls back to the
                        // present Rect, which gives a ratio against itself.
                        double completeWidth = this.CompleteChartArea.Width == 0 ? this.Rect.Width : this.CompleteChartArea.Width;
                        double completeHeight = this.CompleteChartArea.Height != 0 ? this.CompleteChartArea.Height : this.Rect.Height;

                        // keep the legend at the same relative position in the resized chart
                        double relativeLegendLeft = Math.Round(Math.Max(this.LegendArea.Left, 1), 2) / completeWidth;
                        double relativeLegendTop = Math.Round(Math.Max(this.LegendArea.Top, 1), 2) / completeHeight;
                        // Example: a legend left of 300 in a previous width of 600 gives 0.5, so
                        // in a new width of 800 the legend moves to 400. The Max with 1 keeps the
                        // ratio above zero for a legend at or left of zero.
                        legendLeft = this.Rect.Width * relativeLegendLeft;
                        legendTop = this.Rect.Height * relativeLegendTop;

                        // The ratio is taken against the current Rect, so for a width of at least
                        // 1 this gives back the old left, rounded to two places.
                        double relativeChartLeft = Math.Round(this.ChartArea.Left, 2) / Math.Max(this.Rect.Width, 1);
                        double relativeChartTop = Math.Round(this.ChartArea.Top, 2) / Math.Max(this.Rect.Height, 1);

                        // A legend lying fully inside the chart area lets the chart fill the
                        // rectangle within the margins. Otherwise the chart keeps its previous
                        // offset.
                        bool legendInsideChart = this.ChartArea.Contains(this.LegendArea);
                        chartLeft = legendInsideChart ? this.Rect.Left + margins.Left : this.Rect.Width * relativeChartLeft;
                        chartTop = legendInsideChart ? this.Rect.Top + margins.Top : this.Rect.Height * relativeChartTop;
                        chartWidth = this.Rect.Width - (margins.Left + margins.Right);
                        chartHeight = this.Rect.Height - (margins.Top + margins.Bottom);

                        this.KeepLegendInsideBounds(ref legendLeft, ref legendTop);
                        // A non-zero legendSize is the marker that makes the end of this method
                        // write LegendArea. In CustomMove the value is not used as a size.
                        legendSize = 1;
                    }
                    else
                    {
                        // A measured size keeps the legend where it is. A visible legend also
                        // keeps the current chart area and is pushed back inside the bounds. A
                        // hidden legend gives the chart the whole rectangle minus the margins.
                        legendLeft = this.LegendArea.Left;
                        legendTop = this.LegendArea.Top;
                        if (this.ShowLeg)
                        {
                            chartLeft = this.ChartArea.Left;
                            chartTop = this.ChartArea.Top;
                            chartWidth = this.ChartArea.Width;
                            chartHeight = this.ChartArea.Height;
                            this.KeepLegendInsideBounds(ref legendLeft, ref legendTop);
                        }
                        else
                        {
                            chartLeft = this.Rect.Left + margins.Left;
                            chartTop = this.Rect.Top + margins.Top;
                            chartWidth = this.Rect.Width - margins.Left - margins.Right;
                            chartHeight = this.Rect.Height - margins.Bottom - margins.Top;
                        }

                        legendSize = 1;
                    }

                    break;
            }

            // measure the legend items
            if (legendPosition == LegendPosition.Bottom || legendPosition == LegendPosition.Top)
            {
                legendWidth = 0;
                for (int i = 0; i < this.ChartPlotSettingsCollection.Count; i++)
                {
                    FormattedText itemText = this.CreateLegendItemText(i);
                    // A horizontal legend places its items side by side, so the widths add up:
                    // items of 65 and 80 give 145.
                    legendWidth += fontSize + itemText.WidthIncludingTrailingWhitespace + 15;
                }
            }
            else if (legendPosition == LegendPosition.Left || legendPosition == LegendPosition.Right)
            {
                legendWidth = 0;
                for (int i = 0; i < this.ChartPlotSettingsCollection.Count; i++)
                {
                    FormattedText itemText = this.CreateLegendItemText(i);
                    double itemWidth = fontSize + itemText.WidthIncludingTrailingWhitespace + 15;
                    // A vertical legend is as wide as its widest item.
                    legendWidth = legendWidth < itemWidth ? itemWidth : legendWidth;
                }

                // Vertical legends stack one line per plot. Example: a line height of 18 and 4
                // plots give 72.
                legendHeight *= this.ChartPlotSettingsCollection.Count;
            }
            else
            {
                // A free legend keeps the size it already has.
                legendHeight = this.LegendArea.Height;
                legendWidth = this.LegendArea.Width;
            }

            // Alignment only moves a docked legend inside its container. CustomMove positions are
            // never aligned.
            if (legendPosition != LegendPosition.CustomMove)
            {
                // align the legend inside its container
                Rect containerArea = this.LegendContainer.LegendContainerArea;
                if (this.LegendContainer.VerticalContentAlignment != VerticalAlignment.Top)
                {
                    if (this.LegendContainer.VerticalContentAlignment == VerticalAlignment.Center)
                    {
                        // Centred example: a container top of 200, a height of 40 and a legend 18
                        // high give 200 + 11 = 211. There is no clamp here, so a legend taller
                        // than its container starts above it.
                        legendTop = ((containerArea.Height - legendHeight) / 2) + containerArea.Top;
                    }
                    else if (this.LegendContainer.VerticalContentAlignment == VerticalAlignment.Bottom)
                    {
                        legendTop = containerArea.Bottom - legendHeight;
                    }
                }

                if (this.LegendContainer.HorizontalContentAlignment != HorizontalAlignment.Left)
                {
                    if (this.LegendContainer.HorizontalContentAlignment == HorizontalAlignment.Center)
                    {
                        // A legend wider than its container starts at the container's left edge
                        // instead of at a negative offset. Example: a container left of 12, a
                        // width of 476 and a legend of 200 give 12 + 138 = 150.
                        legendLeft = containerArea.Width - legendWidth < 0 ? containerArea.Left : ((containerArea.Width - legendWidth) / 2) + containerArea.Left;
                    }
                    else if (this.LegendContainer.HorizontalContentAlignment == HorizontalAlignment.Right)
                    {
                        legendLeft = containerArea.Width - legendWidth < 0 ? containerArea.Left : containerArea.Width - legendWidth + containerArea.Left;
                    }
                }
            }
            else if (!this.legendItemsRearranged)
            {
                // Only a free legend that neither lies in nor touches the chart area gets a
                // reduced available area, on the side where it lies.
                if (!this.ChartArea.Contains(this.LegendArea) && !this.ChartArea.IntersectsWith(this.LegendArea))
                {
                    // movedLegend is cleared only for this call, so DeterminateLegendPosition
                    // classifies by geometry instead of answering CustomMove. The flag is true on
                    // entry, because CustomMove is returned only while it is set, so setting it
                    // back restores it.
                    this.movedLegend = false;
                    LegendPosition outsidePosition = this.DeterminateLegendPosition();
                    this.movedLegend = true;

                    switch (outsidePosition)
                    {
                        case LegendPosition.Bottom:
                            // The available area runs from the legend's top to the bottom of the
                            // chart rectangle. Abs keeps the height non-negative, since the Rect
                            // constructor rejects negative sizes.
                            this.LegendContainer.CompleteAvailableLegendArea = new Rect(legendLeft, legendTop, chartWidth, Math.Abs(this.Rect.Bottom - legendTop));
                            break;
                        case LegendPosition.Top:
                            this.LegendContainer.CompleteAvailableLegendArea = new Rect(legendLeft, legendTop, chartWidth, Math.Abs(legendTop - this.Rect.Top));
                            break;
                        case LegendPosition.Left:
                            // The width reaches from the chart rectangle's left edge to the
                            // legend's right edge.
                            this.LegendContainer.CompleteAvailableLegendArea = new Rect(legendLeft, legendTop, legendLeft + legendWidth - this.Rect.Left, chartHeight);
                            break;
                        case LegendPosition.Right:
                            this.LegendContainer.CompleteAvailableLegendArea = new Rect(legendLeft, legendTop, Math.Abs(this.Rect.Right - legendLeft), chartHeight);
                            break;
                    }
                }
            }

            // horizontalLegendHeight is non-zero only for Top or Bottom with a measured size.
            // Dividing by the font size and multiplying by font size + 5 adds 5 per font-size
            // unit: 30 with font size 10 becomes 3 * 15 = 45.
            if (horizontalLegendHeight != 0)
            {
                horizontalLegendHeight /= fontSize;
                horizontalLegendHeight *= fontSize + 5;
                legendHeight = horizontalLegendHeight;
            }
            else if (verticalLegendWidth != 0)
            {
                // For Left or Right, the measured width replaces the widest item width computed
                // above.
                legendWidth = verticalLegendWidth;
            }

            // ChartArea is always written, even when LegendArea stays as it is.
            this.ChartArea = new Rect(chartLeft, chartTop, chartWidth, chartHeight);
            // LegendArea stays unchanged when the legend takes no space, as with a hidden docked
            // legend.
            if (legendSize != 0)
            {
                this.LegendArea = new Rect(legendLeft, legendTop, legendWidth, legendHeight);
            }
        }
        #endregion

        #region events

        /// <summary>
        /// Event for notifying property changed
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event for notifying selection changed
        /// </summary>
        public event ChartSelectionChangedEventHandler SelectionChanged;
        #endregion

        #region Private Fields

        /// <summary>
        /// Indicates horizontal zoom level for chart used when drawing
        /// </summary>
        private double zoomXValue = 1.0;

        /// <summary>
        /// Indicates vertical zoom level for chart used when drawing
        /// </summary>
        private double zoomYValue = 1.0;

        /// <summary>
        /// Zoom mode
        /// </summary>
        private ChartZoomMode zoomMode;

        /// <summary>
        /// Indicates is the legend moving on the chart
        /// </summary>
        private bool movingLegend = false;

        /// <summary>
        /// Indicates has legend been moved
        /// </summary>
        private bool movedLegend = false;

        /// <summary>
        /// Indicates that the chart used initial legend position mode and will return to it
        /// </summary>
        private bool initialCustomLegendMode = false;

        /// <summary>
        /// Indicates that a chart is loaded from settings file
        /// </summary>
        private bool loadFromSettingsFile = false;

        /// <summary>
        /// Indicates that a chart size is changed when the user drag a Splitter component to resize the chart area 
        /// </summary>
        private bool chartSizeChangedOnSplitterDrag = false;

        /// <summary>
        /// Indicates that legend items are rearranged (this occurs when the legend position is changed to CustomMove)
        /// </summary>
        private bool legendItemsRearranged = false;

        /// <summary>
        /// Indicates that the legend container visibility is changed 
        /// </summary>
        private bool legendCustomModeVisibilityChanged = false;

        /// <summary>
        /// Indicates chart area rectangle 
        /// </summary>
        private Rect chartArea = Rect.Empty;

        /// <summary>
        /// Chart organization
        /// </summary>
        private SectionChartType chartOrganization = SectionChartType.ClassicSectionChart;

        /// <summary>
        /// Indicates whether legend area is a fixed size and doesn't change depending on new size of the chart component
        /// </summary>
        private bool isFixedLegendAreaSize = true;

        /// <summary>
        /// Indicates percentage of legend area used to draw it
        /// </summary>
        private int legendAreaSizePercent = Convert.ToInt32(10);

        /// <summary>
        /// Indicates Typeface used for the chart
        /// </summary>
        private TypefaceFont chartTypefaceFont = new TypefaceFont(new Typeface(FontFamily), 10.0, Brushes.Black);

        /// <summary>
        /// Indicates wether a redraw is needed to show correct chart layout
        /// </summary>
        private bool needsRefresh = true;

        /// <summary>
        /// Zoom rectangle pen for rendering
        /// </summary>
        private Pen zoomRectPen = new Pen(Brushes.DarkGray, 1);

        /// <summary>
        /// Plot settings collection
        /// </summary>
        private PlotSettingsCollection chartPlotSettingsCollection;

        /// <summary>
        /// Indicates disposal status
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Indicates a value indicating whether the wait cursor is enabled
        /// </summary>
        private bool enableWaitCursor = true;

        /// <summary>
        /// Indicates background rectangle color
        /// </summary>
        private Brush rectBackground;
        #endregion
    }
}
