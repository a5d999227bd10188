/*
 * Holds the settings a chart binds to when it plots data from a table: whether data comes from
 * rows or columns, bounds, axis and value sources, the list of plots, colors, legend layout, axis
 * caption fonts and zoom. The constructor reads defaults from the table's chart data view and
 * fills localized option lists whose selected items write back to the matching enum or int
 * properties. Setters raise PropertyChanged with a name so bound controls and the chart refresh.
 * Some names, such as "Add", "Remove", "AutoZoom" and "Bounds", are not properties and act as
 * signals. Bound limits are read live from the data view according to DataSourceType, and edits to
 * the plots in PlotsInfo are passed on as this object's own events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Zenlelio.Micro.Data;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Data.Views
{
    /// <summary>
    /// Configuration of a chart drawn from the data of a table.
    /// </summary>
    public class DataTableChartConfigView : INotifyPropertyChanged
    {
        #region Private Fields
        /// <summary>
        /// Chart-wide brushes. PlotColor and OpacityColor here belong to this object and are
        /// separate from the colors each PlotInfo in PlotsInfo carries.
        /// </summary>
        private Brush backgroundColor = Brushes.Black;
        private Brush foregroundColor = Brushes.White;
        private Brush plotColor = Brushes.Red;
        private Brush opacityColor = Brushes.Red;
        /// <summary>
        /// Chooses whether plots read columns or rows. The bound getters and setters, the bound
        /// limits, ValueSources and UnitsSources all branch on it.
        /// </summary>
        private DataSourceType dataSourceType;
        /// <summary>
        /// The table's chart data view, taken in the constructor. Column names, units, counts,
        /// bounds and the current position are all read from it.
        /// </summary>
        private DataTableChartDataView dataView;
        private Plot2DType plotType;
        /// <summary>
        /// A [low, high] pair. The constructor and the LowerBound/UpperBound setters replace it
        /// with the data view's array, while SetBounds writes into it in place.
        /// </summary>
        private int[] bounds = new int[2];
        /// <summary>
        /// Stays false until the constructor has created the first plot. While it is false, the
        /// DataSourceType setter rebuilds the plot list even when the value is unchanged.
        /// </summary>
        private bool initialized = false;
        private string plotName = "Test";
        private bool visible;
        private bool showPlane = true;
        private bool showPoints = true;
        private bool showGuides = true;
        private bool showMouse = true;
        private bool showLegend = true;
        /// <summary>
        /// Column index for the x axis. It is set to -1 when rows are the data source.
        /// </summary>
        private int xAxisSource;
        /// <summary>
        /// Column index the values are read from. It is clamped to the data view's column range by
        /// its setter.
        /// </summary>
        private int valuesSource;
        private double maxValue;
        /// <summary>
        /// The plots of the chart. Its CollectionChanged event is hooked in the constructor, so
        /// additions are relayed and each plot's property changes are forwarded.
        /// </summary>
        private ObservableCollection<PlotInfo> plotsInfo = new ObservableCollection<PlotInfo>();
        #endregion
        #region Constructor

        /// <summary>
        /// Sets the x axis to the current column position
        /// and the values to the next column, if there is one.
        /// </summary>
        public DataTableChartConfigView(TableDocument table)
        {
            // Subscribe to the data view so its change notifications reach
            // DataView_PropertyChanged.
            dataView = table.ChartDataView;
            dataView.PropertyChanged += new PropertyChangedEventHandler(DataView_PropertyChanged);
            // Defaults are written to the fields directly, so no events are raised and the
            // DataSourceType setter does not rebuild the plot list here.
            plotType = Plot2DType.plot2DBarchart;
            dataSourceType = DataSourceType.dataSourceColumns;
            // The x axis starts at the view's current column and the values start at the column
            // after it. For example, position 2 with four column names gives x axis 2 and values
            // 3; with a single column both are the same column.
            xAxisSource = dataView.ColumnPosition;
            if (dataView.ColumnNames.Count > 1)
                this.valuesSource = dataView.ColumnPosition + 1;
            else
                this.valuesSource = dataView.ColumnPosition;
            // Seed the maximum from the current row and take the view's column bounds array as
            // this object's bounds.
            maxValue = dataView.MaxValueInCurrentRow;
            bounds = dataView.ColumnBounds;
            // The handler is attached before the first plot is added, so that Add event reaches
            // PlotsInfo_CollectionChanged and subscribes to the new plot's PropertyChanged.
            plotsInfo.CollectionChanged += new NotifyCollectionChangedEventHandler(PlotsInfo_CollectionChanged);
            PlotInfo newPlotInfo = new PlotInfo();
            plotsInfo.Add(newPlotInfo);

            // Mark setup done once the default plot exists. From here on the DataSourceType setter
            // only reacts to real changes.
            initialized = true;

            // Each option pairs a stored value with a label fetched from the localizer by key,
            // with the English text passed alongside.
            Localizer localizer = Localizer.Instance;
            plot2DTypeListItems.Add(new MetadataListItem(Plot2DType.plot2DBarchart, localizer.GetString("SeriesSettingsControl_Bar", "Bar")));
            plot2DTypeListItems.Add(new MetadataListItem(Plot2DType.plot2DLine, localizer.GetString("SeriesSettingsControl_Line", "Line")));
            // Select the list entry whose value matches the current PlotType, which is Bar after
            // the defaults above.
            plot2DTypeListItem = plot2DTypeListItems.GetAtValue(PlotType);
            dataSourceTypeListItems.Add(new MetadataListItem(DataSourceType.dataSourceRows, localizer.GetString("ChartDataSourceControl_Rows", "Rows")));
            dataSourceTypeListItems.Add(new MetadataListItem(DataSourceType.dataSourceColumns, localizer.GetString("ChartDataSourceControl_Columns", "Columns")));

            // The values 0 to 2 are exactly the range ChartLegenHorizontalAlignment accepts, so
            // any of these items can be written back.
            chartLegendHorizontalAlignmentListItems.Add(new MetadataListItem(0, localizer.GetString("DataTableListViewControl_Left", "Left")));
            chartLegendHorizontalAlignmentListItems.Add(new MetadataListItem(1, localizer.GetString("DataTableListViewControl_Center", "Center")));
            chartLegendHorizontalAlignmentListItems.Add(new MetadataListItem(2, localizer.GetString("DataTableListViewControl_Right", "Right")));
            // The alignment field starts at 0, so the Left entry is selected.
            chartLegendHorizontalAlignmentListItem = chartLegendHorizontalAlignmentListItems.GetAtValue(ChartLegenHorizontalAlignment);

            // Vertical alignment uses the same 0 to 2 range as ChartLegendVerticalAlignment; the
            // default of 0 selects Top.
            chartLegendVerticalAlignmentListItems.Add(new MetadataListItem(0, localizer.GetString("OverlayFormatChooser_Top", "Top")));
            chartLegendVerticalAlignmentListItems.Add(new MetadataListItem(1, localizer.GetString("DataTableListViewControl_Center", "Center")));
            chartLegendVerticalAlignmentListItems.Add(new MetadataListItem(2, localizer.GetString("OverlayFormatChooser_Bottom", "Bottom")));
            chartLegendVerticalAlignmentListItem = chartLegendVerticalAlignmentListItems.GetAtValue(ChartLegendVerticalAlignment);

            // Positions are stored as ChartLegendPositions values. The selected item's setter
            // casts the value to int, which must fall in the 0 to 3 range ChartLegendPosition
            // accepts.
            chartLegendPositionListItems.Add(new MetadataListItem(ChartLegendPositions.Left, localizer.GetString("DataTableListViewControl_Left", "Left")));
            chartLegendPositionListItems.Add(new MetadataListItem(ChartLegendPositions.Top, localizer.GetString("OverlayFormatChooser_Top", "Top")));
            chartLegendPositionListItems.Add(new MetadataListItem(ChartLegendPositions.Right, localizer.GetString("DataTableListViewControl_Right", "Right")));
            chartLegendPositionListItems.Add(new MetadataListItem(ChartLegendPositions.Bottom, localizer.GetString("OverlayFormatChooser_Bottom", "Bottom")));
            chartLegendPositionListItem = chartLegendPositionListItems.GetAtValue(ChartLegendPosition);

            // Font sizes are stored as doubles. ChartLegendFontSizeListItem converts the chosen
            // value to the int ChartLegendFontSize property.
            chartLegendFontSizeListItems.Add(new MetadataListItem(8.0, "8.0"));
            chartLegendFontSizeListItems.Add(new MetadataListItem(10.0, "10.0"));
            chartLegendFontSizeListItems.Add(new MetadataListItem(12.0, "12.0"));

            chartLegendFontSizeListItem = chartLegendFontSizeListItems.GetAtValue(ChartLegendFontSize);
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// The comparison result is discarded, so this object's state stays the same when the data
        /// view reports a change.
        /// </summary>
        void DataView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            e.PropertyName.Equals("DataTable");
        }
        #endregion
        #region Public Properties

        /// <summary>
        /// A size value a listener can read. FitHeightCommand raises "FitHeight" without changing
        /// this value.
        /// </summary>
        private double fitHeight;
        public double FitHeight
        {
            get
            {
                return this.fitHeight;
            }
            set
            {
                this.fitHeight = value;
                this.OnPropertyChanged("FitHeight");
            }
        }

        private double fitWidth;
        public double FitWidth
        {
            get
            {
                return this.fitWidth;
            }
            set
            {
                this.fitWidth = value;
                this.OnPropertyChanged("FitWidth");
            }
        }

        /// <summary>
        /// Horizontal zoom factor, where 1 is full width. It is reset by FullWidth and scaled by
        /// 1.2 in IncreaseZoomX and DecreaseZoomX.
        /// </summary>
        private double zoomx = 1;
        public double ZoomX
        {
            get
            {
                return this.zoomx;
            }
            set
            {
                this.zoomx = value;
                this.OnPropertyChanged("ZoomX");
            }
        }

        /// <summary>
        /// Vertical zoom factor, where 1 is full height. It is reset by FullHeight and scaled by
        /// 1.2 in IncreaseZoomY and DecreaseZoomY.
        /// </summary>
        private double zoomy = 1;
        public double ZoomY
        {
            get
            {
                return this.zoomy;
            }
            set
            {
                this.zoomy = value;
                this.OnPropertyChanged("ZoomY");
            }
        }

        /// <summary>
        /// The Scale and Grid flags start on, and their setters raise the event even when the value
        /// is unchanged.
        /// </summary>
        private bool scale = true;
        public bool Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                this.scale = value;
                this.OnPropertyChanged("Scale");
            }
        }

        private bool grid = true;
        public bool Grid
        {
            get
            {
                return this.grid;
            }
            set
            {
                this.grid = value;
                this.OnPropertyChanged("Grid");
            }
        }

        private Point point = new Point(0,0);
        public Point Point
        {
            get
            {
                return this.point;
            }
            set
            {
                this.point = value;
                this.OnPropertyChanged("Point");
            }
        }

        /// <summary>
        /// Builds a new list of six colors on every read, so changes a caller makes to the returned
        /// list are not kept.
        /// </summary>
        public static List<Color> ColorSources
        {
            get
            {
                return new List<Color>()
                {
                    Colors.Gray, Colors.Orange, Colors.Blue, Colors.Green, Colors.Yellow, Colors.Pink
                };
            }
        }

        private int tabPos;
        public int TabPos
        {
            get
            {
                return tabPos;
            }
            set
            {
                // The event is raised only when the tab index actually changes.
                if (tabPos != value)
                {
                    tabPos = value;
                    OnPropertyChanged("TabPos");
                }
            }
        }

        /// <summary>
        /// Unlike TabPos, this setter raises the event even when the same string is assigned again.
        /// </summary>
        private string grStyle;
        public string GraphStyle
        {
            get
            {
                return grStyle;
            }
            set
            {
                grStyle = value;
                OnPropertyChanged("GraphStyle");
            }
        }

        /// <summary>
        /// Raised by its own setter, and also by PlotsInfo_PropertyChanged when any plot's name
        /// changes, even though this getter returns this object's own field.
        /// </summary>
        public string PlotName
        {
            get
            {
                return plotName;
            }
            set
            {
                if (plotName != value)
                {
                    plotName = value;
                    OnPropertyChanged("PlotName");
                }
            }
        }

        /// <summary>
        /// Like the other Show flags below, this one is also announced by PlotsInfo_PropertyChanged
        /// whenever a plot changes the property of the same name.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }

        public bool ShowPlane
        {
            get
            {
                return showPlane;
            }
            set
            {
                if (showPlane != value)
                {
                    showPlane = value;
                    OnPropertyChanged("ShowPlane");
                }
            }
        }

        public bool ShowPoints
        {
            get
            {
                return showPoints;
            }
            set
            {
                if (showPoints != value)
                {
                    showPoints = value;
                    OnPropertyChanged("ShowPoints");
                }
            }
        }

        /// <summary>
        /// Backed by the showGuides field but published under the name "ShowGuide", which is the
        /// name PlotsInfo_PropertyChanged matches.
        /// </summary>
        public bool ShowGuide
        {
            get
            {
                return showGuides;
            }
            set
            {
                if (showGuides != value)
                {
                    showGuides = value;
                    OnPropertyChanged("ShowGuide");
                }
            }
        }

        public bool ShowMouse
        {
            get
            {
                return showMouse;
            }
            set
            {
                if (showMouse != value)
                {
                    showMouse = value;
                    OnPropertyChanged("ShowMouse");
                }
            }
        }

        public bool ShowLegend
        {
            get
            {
                return showLegend;
            }
            set
            {
                if (showLegend != value)
                {
                    showLegend = value;
                    OnPropertyChanged("ShowLegend");
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the plots take their data from rows or columns.
        /// </summary>
        public DataSourceType DataSourceType
        {
            get
            {
                return dataSourceType;
            }
            set
            {
                // The !initialized test lets the plot list be rebuilt before setup finishes, even
                // if the value matches.
                if ((dataSourceType != value) || !initialized)
                {
                    dataSourceType = value;
                    // Switching source discards every plot and starts again with one default plot.
                    // Clear raises a Reset action, which PlotsInfo_CollectionChanged ignores; the
                    // later Add raises "Add".
                    plotsInfo.Clear();
                    PlotInfo newPlotInfo = new PlotInfo();
                    if (dataSourceType == DataSourceType.dataSourceColumns)
                    {
                        // Set on the field directly, so no XAxisSource event is raised. In column
                        // mode the x axis is column 0 and the plot reads column 1 if it exists.
                        // For example, with three columns the plot reads column 1 and is named
                        // after ColumnNames[1].
                        this.xAxisSource = 0;
                        if (dataView.ColumnCount > 1)
                        {
                            newPlotInfo.ValuesSource = 1;
                        }
                        else
                        {
                            newPlotInfo.ValuesSource = 0;
                        }
                        // The plot is named after the column it reads, so ColumnNames needs an
                        // entry at index 0 or 1 to match the count checked above.
                        newPlotInfo.PlotName = dataView.ColumnNames[newPlotInfo.ValuesSource];
                        newPlotInfo.PlotColor = System.Windows.Media.Brushes.Red;
                        newPlotInfo.OpacityColor = System.Windows.Media.Brushes.Red;
                        plotsInfo.Add(newPlotInfo);
                    }
                    else
                    {
                        // In row mode there is no x axis column. Writing -1 to the field skips the
                        // clamp in the XAxisSource setter, and the single plot reads index 0 under
                        // the name "Rows".
                        this.xAxisSource = -1;
                        newPlotInfo.ValuesSource = 0;
                        newPlotInfo.PlotName = "Rows";
                        newPlotInfo.PlotColor = System.Windows.Media.Brushes.Red;
                        newPlotInfo.OpacityColor = System.Windows.Media.Brushes.Red;
                        plotsInfo.Add(newPlotInfo);
                    }
                    // Raised only after the plot list is rebuilt, so listeners see the new plot.
                    OnPropertyChanged("DataSourceType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the plot type.
        /// </summary>
        public Plot2DType PlotType
        {
            get
            {
                return plotType;
            }
            set
            {
                // The event is raised only on an actual change.
                if (plotType != value)
                {
                    plotType = value;
                    OnPropertyChanged("PlotType");
                }
            }
        }

        /// <summary>
        /// Gets or sets the background color value of the object.
        /// </summary>
        public Brush BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                // Brush does not overload equality, so this compares references. A new brush of
                // the same color still counts as a change.
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
        }

        /// <summary>
        /// Gets or sets the foreground color value of the object.
        /// </summary>
        public Brush ForegroundColor
        {
            get
            {
                return foregroundColor;
            }
            set
            {
                if (foregroundColor != value)
                {
                    foregroundColor = value;
                    OnPropertyChanged("ForegroundColor");
                }
            }
        }

        /// <summary>
        /// Gets or sets the plot color value of the object.
        /// </summary>
        public Brush PlotColor
        {
            get
            {
                return plotColor;
            }
            set
            {
                if (plotColor != value)
                {
                    plotColor = value;
                    OnPropertyChanged("PlotColor");
                }
            }
        }

        /// <summary>
        /// Gets or sets the opacity color value of the object.
        /// </summary>
        public Brush OpacityColor
        {
            get
            {
                return opacityColor;
            }
            set
            {
                if (opacityColor != value)
                {
                    opacityColor = value;
                    OnPropertyChanged("OpacityColor");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximal value of the object.
        /// </summary>
        public double MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                // An exact double comparison decides whether the event is raised.
                if (maxValue != value)
                {
                    maxValue = value;
                    OnPropertyChanged("MaxValue");
                }
            }
        }

        // bounds property
        /// <summary>
        /// Gets or sets the bounds of the object.
        /// </summary>
        public int[] Bounds
        {
            get
            {
                // Returns the live array, so a caller that writes into it changes this object's
                // bounds without any event.
                return bounds;
            }
            set
            {
                // Replaces the array without raising "Bounds".
                bounds = value;
            }
        }

        /// <summary>
        /// Gets or sets the lower bound of the object.
        /// </summary>
        public int LowerBound
        {
            get
            {
                // Read from the data view, not from the bounds field, and chosen by source type.
                // For columns it returns the view's column bounds; for rows it returns the row
                // bounds.
                if (DataSourceType == DataSourceType.dataSourceColumns)
                    return dataView.ColumnBounds[0];
                else
                    return dataView.RowBounds[0];
            }
            set
            {
                // Only the low end changes; the current high end is read back and passed with it.
                // For example, column bounds [2, 8] with LowerBound set to 4 call
                // SetColumnBounds(4, 8). The bounds field then takes the view's array and "Bounds"
                // is raised.
                if (DataSourceType == DataSourceType.dataSourceColumns)
                {
                    int high = dataView.ColumnBounds[1];
                    dataView.SetColumnBounds(value, high);
                    bounds = dataView.ColumnBounds;
                }
                else
                {
                    int high = dataView.RowBounds[1];
                    dataView.SetRowBounds(value, high);
                    bounds = dataView.RowBounds;
                }
                OnPropertyChanged("Bounds");
            }
        }

        /// <summary>
        /// Gets or sets the upper bound of the object.
        /// </summary>
        public int UpperBound
        {
            get
            {
                if (DataSourceType == DataSourceType.dataSourceColumns)
                    return dataView.ColumnBounds[1];
                else
                    return dataView.RowBounds[1];
            }
            set
            {
                // Keeps the current low end and passes the new high end. For example, row bounds
                // [1, 6] with UpperBound set to 9 call SetRowBounds(1, 9). Any range check is left
                // to the data view.
                if (DataSourceType == DataSourceType.dataSourceColumns)
                {
                    int low = dataView.ColumnBounds[0];
                    dataView.SetColumnBounds(low, value);
                    bounds = dataView.ColumnBounds;
                }
                else
                {
                    int low = dataView.RowBounds[0];
                    dataView.SetRowBounds(low, value);
                    bounds = dataView.RowBounds;
                }
                OnPropertyChanged("Bounds");
            }
        }
        /// <summary>
        /// Gets the lower bound minimum of the object.
        /// </summary>
        public int LowerBoundMin
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the lower bound maximum of the object.
        /// </summary>
        public int LowerBoundMax
        {
            get
            {
                // Leaves room for an upper bound above it. With 10 columns the lower bound runs
                // from 0 to 8 and the upper bound from 1 to 9.
                if (DataSourceType == DataSourceType.dataSourceColumns)
                    return dataView.ColumnCount - 2;
                else
                    return dataView.RowCount - 2;
            }
        }

        /// <summary>
        /// Gets the upper bound minimum of the object.
        /// </summary>
        public int UpperBoundMin
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the upper bound maximum of the object.
        /// </summary>
        public int UpperBoundMax
        {
            get
            {
                // The last valid index of the active dimension: ColumnCount - 1 or RowCount - 1.
                if (DataSourceType == DataSourceType.dataSourceColumns)
                    return dataView.ColumnCount - 1;
                else
                    return dataView.RowCount - 1;
            }
        }

        /// <summary>
        /// Gets or sets the x axis source of the object.
        /// </summary>
        public int XAxisSource
        {
            get
            {
                return xAxisSource;
            }
            set
            {
                // Clamped against the column count in both source modes. The clamping paths return
                // before the event, so a bound control is not told the value was adjusted. For
                // example, with 5 columns, 7 stores 4 and -3 stores 0, both silently.
                if (dataView.ColumnCount == 0)
                {
                    xAxisSource = 0;
                    return;
                }
                if (value < 0)
                {
                    xAxisSource = 0;
                    return;
                }
                if (value > (dataView.ColumnCount - 1))
                {
                    xAxisSource = dataView.ColumnCount - 1;
                    return;
                }
                if (xAxisSource != value)
                {
                    xAxisSource = value;
                    OnPropertyChanged("XAxisSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the values source of the object.
        /// </summary>
        public int ValuesSource
        {
            get
            {
                return valuesSource;
            }
            set
            {
                // Same clamping as XAxisSource. With no columns the value is forced to 0, and
                // out-of-range input is stored clamped without an event.
                if (dataView.ColumnCount == 0)
                {
                    valuesSource = 0;
                    return;
                }
                if (value < 0)
                {
                    valuesSource = 0;
                    return;
                }
                if (value > (dataView.ColumnCount - 1))
                {
                    valuesSource = dataView.ColumnCount - 1;
                    return;
                }
                if (valuesSource != value)
                {
                    valuesSource = value;
                    OnPropertyChanged("ValuesSource");
                }
            }
        }

        /// <summary>
        /// Gets the column names or the row numbers to choose the values from.
        /// </summary>
        public List<string> ValueSources
        {
            get
            {
                // A new list is built on each read. Column mode copies the column names. Row mode
                // lists the row indexes as text, for example "0", "1", "2" for three rows.
                List<string> strs = new List<string>();
                if (this.DataSourceType == DataSourceType.dataSourceColumns)
                {
                    foreach (String str in dataView.ColumnNames)
                    {
                        strs.Add(str);
                    }
                }
                else
                {
                    for (int i = 0; i < dataView.RowCount; i++)
                    {
                        strs.Add(i.ToString());
                    }
                }
                return strs;
            }
        }

        private int sizeWidth = 1;
        /// <summary>
        /// Gets the length of the longest column name.
        /// </summary>
        public int SizeWidth
        {
            get
            {
                // Expects at least one column name, since index 0 is read before the loop. The
                // field only caches the result of the last read and is recomputed each time.
                sizeWidth = dataView.ColumnNames[0].Length;
                foreach (String str in dataView.ColumnNames)
                {
                    if (sizeWidth < str.Length)
                    {
                        sizeWidth = str.Length;
                    }
                }
                return sizeWidth;
            }
        }


        /// <summary>
        /// Gets the column units or the row numbers.
        /// </summary>
        public List<string> UnitsSources
        {
            get
            {
                // Same shape as ValueSources, but column mode copies each column's unit instead of
                // its name.
                List<string> strs = new List<string>();
                if (this.DataSourceType == DataSourceType.dataSourceColumns)
                {
                    foreach (String str in dataView.ColumnUnits)
                    {
                        strs.Add(str);
                    }
                }
                else 
                {
                    for (int i = 0; i < dataView.RowCount; i++)
                    {
                        strs.Add(i.ToString());
                    }
                }
                return strs;
            }
        }

        /// <summary>
        /// Gets or sets the plots of the chart.
        /// </summary>
        public ObservableCollection<PlotInfo> PlotsInfo
        {
            get
            {
                return plotsInfo;
            }
            // Replacing the collection does not attach PlotsInfo_CollectionChanged to the new one.
            set
            {
                plotsInfo = value;
            }
        }

        private MetadataListItemCollection plot2DTypeListItems = new MetadataListItemCollection();
        public MetadataListItemCollection Plot2DTypeListItems
        {
            get { return plot2DTypeListItems; }
        }

        private MetadataListItem plot2DTypeListItem;
        public MetadataListItem Plot2DTypeListItem
        {
            get { return plot2DTypeListItem; }
            set
            {
                // Null selections are ignored. A non-null item with a null Value is still stored
                // as the selection, but it leaves PlotType unchanged.
                if (value != null)
                {
                    if (value.Value != null)
                    {
                        // The Value is cast to Plot2DType, and PlotType raises its own event
                        // before this item's event.
                        this.PlotType = (Plot2DType)value.Value;
                    }

                    plot2DTypeListItem = value;
                    OnPropertyChanged("Plot2DTypeListItem");
                }
            }
        }
        #endregion
        #region Enable and Visible

        /// <summary>
        /// The flags in this region raise their event on every set, even when the value is
        /// unchanged.
        /// </summary>
        bool _enabledComboBox = true;
        public bool EnabledComboBox
        {
            get { return this._enabledComboBox; }
            set
            {
                this._enabledComboBox = value;
                OnPropertyChanged("EnabledComboBox");
            }
        }

        bool _visibleChart = true;
        public bool VisibleChart
        {
            get { return this._visibleChart; }
            set
            {
                this._visibleChart = value;
                OnPropertyChanged("VisibleChart");
            }
        }

        bool _visibleTable = true;
        public bool VisibleTable
        {
            get { return this._visibleTable; }
            set
            {
                this._visibleTable = value;
                OnPropertyChanged("VisibleTable");
            }
        }
        #endregion

        #region Chart Legen

        /// <summary>
        /// Combo box option lists. The constructor fills the legend lists; the plot type and data
        /// source lists are also filled there, before these declarations.
        /// </summary>
        private MetadataListItemCollection chartLegendHorizontalAlignmentListItems = new MetadataListItemCollection();
        private MetadataListItemCollection chartLegendVerticalAlignmentListItems = new MetadataListItemCollection();
        private MetadataListItemCollection chartLegendPositionListItems = new MetadataListItemCollection();
        private MetadataListItemCollection chartLegendFontSizeListItems = new MetadataListItemCollection();
        private MetadataListItemCollection dataSourceTypeListItems = new MetadataListItemCollection();
        private MetadataListItemCollection xAxisSourceListItems = new MetadataListItemCollection();
        private MetadataListItemCollection lowerBoundListItems = new MetadataListItemCollection();
        private MetadataListItemCollection upperBoundListItems = new MetadataListItemCollection();
        private MetadataListItemCollection plotListItems = new MetadataListItemCollection();
        private MetadataListItemCollection valuesSourcesItems = new MetadataListItemCollection();

        /// <summary>
        /// Selections start as empty items; the constructor replaces the four legend selections
        /// with entries from their lists.
        /// </summary>
        private MetadataListItem chartLegendHorizontalAlignmentListItem = new MetadataListItem();
        private MetadataListItem chartLegendVerticalAlignmentListItem = new MetadataListItem();
        private MetadataListItem chartLegendPositionListItem = new MetadataListItem();
        private MetadataListItem chartLegendFontSizeListItem = new MetadataListItem();
        private MetadataListItem dataSourceTypeListItem = new MetadataListItem();
        private MetadataListItem xAxisSourceListItem = new MetadataListItem();
        private MetadataListItem lowerBoundListItem = new MetadataListItem();
        private MetadataListItem upperBoundListItem = new MetadataListItem();
        private MetadataListItem plotListItem = new MetadataListItem();
        private MetadataListItem valuesSourcesItem = new MetadataListItem();

        public MetadataListItem ChartLegendHorizontalAlignmentListItem
        {
            get { return chartLegendHorizontalAlignmentListItem; }
            set
            {
                // The value must not be null, since value.Value is read first. An int outside 0 to
                // 2 is dropped by the alignment setter, but the item is still stored as the
                // selection.
                if (value.Value != null)
                {
                    ChartLegenHorizontalAlignment = (int)value.Value;
                }

                chartLegendHorizontalAlignmentListItem = value;
                this.OnPropertyChanged("ChartLegendHorizontalAlignmentListItem");
            }
        }
        public MetadataListItemCollection ChartLegendHorizontalAlignmentListItems
        {
            get { return chartLegendHorizontalAlignmentListItems; }
        }

        public MetadataListItem ChartLegendVerticalAlignmentListItem
        {
            get { return chartLegendVerticalAlignmentListItem; }
            set
            {
                // Same pattern as the horizontal alignment item. The boxed value is cast to int
                // and must pass the 0 to 2 check to take effect.
                if (value.Value != null)
                {
                    ChartLegendVerticalAlignment = (int)value.Value;
                }

                chartLegendVerticalAlignmentListItem = value;
                this.OnPropertyChanged("ChartLegendVerticalAlignmentListItem");
            }
        }
        public MetadataListItemCollection ChartLegendVerticalAlignmentListItems
        {
            get { return chartLegendVerticalAlignmentListItems; }
        }

        public MetadataListItem ChartLegendPositionListItem
        {
            get { return chartLegendPositionListItem; }
            set
            {
                // The boxed ChartLegendPositions value is cast to int. Only 0 to 3 pass the
                // position setter's check.
                if (value.Value != null)
                {
                    ChartLegendPosition = (int)value.Value;
                }

                chartLegendPositionListItem = value;
                this.OnPropertyChanged("ChartLegendPositionListItem");
            }
        }
        public MetadataListItemCollection ChartLegendPositionListItems
        {
            get { return chartLegendPositionListItems; }
        }

        public MetadataListItemCollection ChartLegendFontSizeListItems
        {
            get { return chartLegendFontSizeListItems; }
        }

        public MetadataListItem ChartLegendFontSizeListItem
        {
            get { return chartLegendFontSizeListItem; }
            set
            {
                if (value.Value != null)
                {
                    // Convert.ToInt32 turns the double sizes into ints, for example 10.0 into 10.
                    // A value of 10.5 would round to 10 and 11.5 to 12, because halves round to
                    // even.
                    ChartLegendFontSize = Convert.ToInt32(value.Value);
                }

                chartLegendFontSizeListItem = value;
                this.OnPropertyChanged("ChartLegendFontSizeListItem");
            }
        }




        private int chartLegenHorizontalAlignment;
        public int ChartLegenHorizontalAlignment
        {
            get { return this.chartLegenHorizontalAlignment; }
            set
            {
                // Values outside 0 to 2 are dropped with no event and no error.
                if ((value >= 0) && (value <= 2))
                {
                    this.chartLegenHorizontalAlignment = value;
                    this.OnPropertyChanged("ChartLegenHorizontalAlignment");
                }
            }
        }

        private int chartLegendVerticalAlignment;
        public int ChartLegendVerticalAlignment
        {
            get { return this.chartLegendVerticalAlignment; }
            set
            {
                if ((value >= 0) && (value <= 2))
                {
                    this.chartLegendVerticalAlignment = value;
                    this.OnPropertyChanged("ChartLegendVerticalAlignment");
                }
            }
        }

        /// <summary>
        /// Starts at 3; the setter accepts 0 to 3 and drops anything else silently.
        /// </summary>
        private int chartLegendPosition = 3;
        public int ChartLegendPosition
        {
            get { return this.chartLegendPosition; }
            set
            {
                if ((value >= 0) && (value <= 3))
                {
                    this.chartLegendPosition = value;
                    this.OnPropertyChanged("ChartLegendPosition");
                }
            }
        }

        /// <summary>
        /// There is no range check, unlike the alignment and position setters above.
        /// </summary>
        private int chartLegendFontSize = 8;
        public int ChartLegendFontSize
        {
            get { return this.chartLegendFontSize; }
            set
            {
                this.chartLegendFontSize = value;
                this.OnPropertyChanged("ChartLegendFontSize");
            }
        }
        #endregion
        #region Chart Axis
        #region Axis Y Captions
        /// <summary>
        /// The axis caption settings are protected fields, so derived classes can read them without
        /// going through the setters. The caption font size starts at 0.
        /// </summary>
        protected double captionFontSize;
        public double CaptionFontSize
        {
            get { return this.captionFontSize; }
            set
            {
                this.captionFontSize = value;
                this.OnPropertyChanged("CaptionFontSize");
            }
        }

        protected double valueFontSize = 8;
        public double ValueFontSize
        {
            get { return this.valueFontSize; }
            set
            {
                this.valueFontSize = value;
                this.OnPropertyChanged("ValueFontSize");
            }
        }

        /// <summary>
        /// Maps 0 to Italic, 1 to Bold, 2 to Normal and 3 to Oblique through CaptionFontStyle,
        /// which raises its own event. Other values leave the style unchanged, but
        /// "IndexCaptionFontStyle" is still raised.
        /// </summary>
        public void SetIndexCaptionFontStyle(int value)
        {
            if (value == 0)
                this.CaptionFontStyle = "Italic";
            if (value == 1)
                this.CaptionFontStyle = "Bold";
            else if (value == 2)
                this.CaptionFontStyle = "Normal";
            else if (value == 3)
                this.CaptionFontStyle = "Oblique";
            this.OnPropertyChanged("IndexCaptionFontStyle");
        }

        /// <summary>
        /// Same mapping as the caption version, applied to ValueFontStyle. It always ends by
        /// raising "IndexCaptionValueFontStyle".
        /// </summary>
        public void SetIndexCaptionValueFontStyle(int value)
        {
            if (value == 0)
                this.ValueFontStyle = "Italic";
            if (value == 1)
                this.ValueFontStyle = "Bold";
            else if (value == 2)
                this.ValueFontStyle = "Normal";
            else if (value == 3)
                this.ValueFontStyle = "Oblique";
            this.OnPropertyChanged("IndexCaptionValueFontStyle");
        }

        protected string captionFontStyle = "Italic";
        public string CaptionFontStyle
        {
            get { return this.captionFontStyle; }
            set
            {
                this.captionFontStyle = value;
                this.OnPropertyChanged("CaptionFontStyle");
            }
        }

        protected string valueFontStyle = "Italic";
        public string ValueFontStyle
        {
            get { return this.valueFontStyle; }
            set
            {
                this.valueFontStyle = value;
                this.OnPropertyChanged("ValueFontStyle");
            }
        }
        /// <summary>
        /// The font families start as null until a caller assigns them.
        /// </summary>
        protected System.Windows.Media.FontFamily captionFontName;
        public System.Windows.Media.FontFamily CaptionFontName
        {
            get { return this.captionFontName; }
            set
            {
                this.captionFontName = value;
                this.OnPropertyChanged("CaptionFontName");
            }
        }

        protected System.Windows.Media.FontFamily valueFontName;
        public System.Windows.Media.FontFamily ValueFontName
        {
            get { return this.valueFontName; }
            set
            {
                this.valueFontName = value;
                this.OnPropertyChanged("ValueFontName");
            }
        }

        protected string textXCaption;
        public string TextXCaption
        {
            get { return this.textXCaption; }
            set
            {
                this.textXCaption = value;
                this.OnPropertyChanged("TextXCaption");
            }
        }

        protected string textYCaption;
        public string TextYCaption
        {
            get { return this.textYCaption; }
            set
            {
                this.textYCaption = value;
                this.OnPropertyChanged("TextYCaption");
            }
        }

        protected bool showXAxisCaption = true;
        public bool ShowXAxisCaption
        {
            get { return this.showXAxisCaption; }
            set
            {
                this.showXAxisCaption = value;
                this.OnPropertyChanged("ShowXAxisCaption");
            }
        }

        protected bool showYAxisCaption = true;
        public bool ShowYAxisCaption
        {
            get { return this.showYAxisCaption; }
            set
            {
                this.showYAxisCaption = value;
                this.OnPropertyChanged("ShowYAxisCaption");
            }
        }

        public void PlotsInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards a plot's change under the same name, so listeners on this object hear about
            // it. Which plot changed is not passed on. Names not listed here, such as
            // OpacityColor, are not forwarded.
            if (e.PropertyName == "PlotName")
            {
                this.OnPropertyChanged("PlotName");
            }
            else if (e.PropertyName == "PlotColor")
            {
                this.OnPropertyChanged("PlotColor");
            }
            else if (e.PropertyName == "ValuesSource")
            {
                this.OnPropertyChanged("ValuesSource");
            }
            else if (e.PropertyName == "Visible")
            {
                this.OnPropertyChanged("Visible");
            }
            else if (e.PropertyName == "ShowPlane")
            {
                this.OnPropertyChanged("ShowPlane");
            }
            else if (e.PropertyName == "ShowPoints")
            {
                this.OnPropertyChanged("ShowPoints");
            }
            else if (e.PropertyName == "ShowGuide")
            {
                this.OnPropertyChanged("ShowGuide");
            }
            else if (e.PropertyName == "ShowMouse")
            {
                this.OnPropertyChanged("ShowMouse");
            }
            else if (e.PropertyName == "ShowLegend")
            {
                this.OnPropertyChanged("ShowLegend");
            }
        }

        public void PlotsInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Reset, Replace and Move, including the Clear in the
            // DataSourceType setter, raise nothing here.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // "Add" is raised before the plots are subscribed, so a listener that reacts at
                // once sees the new plot's later edits only after this method returns.
                this.OnPropertyChanged("Add");
                // The sender is cast to the collection and each plot in it, not only the new one,
                // gets the forwarding handler.
                ObservableCollection<PlotInfo> col = sender as ObservableCollection<PlotInfo>;
                for (int i = 0; i < col.Count; i++)
                {
                    col[i].PropertyChanged += new PropertyChangedEventHandler(this.PlotsInfo_PropertyChanged);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                this.OnPropertyChanged("Remove");
            }
        }

        #endregion
        #endregion

        #region Chart Misc
        /// <summary>
        /// Sets the bounds of the object.
        /// </summary>
        public void SetBounds(int low, int high)
        {
            // Writes into the existing array rather than going through the data view. For example,
            // bounds [0, 5] with SetBounds(0, 5) raise nothing, while SetBounds(1, 5) updates the
            // low end and raises "Bounds".
            if ((bounds[0] != low) || (bounds[1] != high))
            {
                this.bounds[0] = low;
                this.bounds[1] = high;
                this.OnPropertyChanged("Bounds");
            }
        }

        /// <summary>
        /// Notifies an auto zoom request.
        /// </summary>
        public void SetAutoZoom()
        {
            // There is no AutoZoom property; the name is a signal for the chart to rescale.
            OnPropertyChanged("AutoZoom");
        }

        /// <summary>
        /// Gets the plots of the chart.
        /// </summary>
        public ObservableCollection<PlotInfo> GetPlotsInfo()
        {
            // Returns the same collection as the PlotsInfo getter.
            if (plotsInfo != null)
            {
                return plotsInfo;
            }
            else return null;
        }

        /// <summary>
        /// Notifies a change of the given property.
        /// </summary>
        public void NotifyUpdate(string updateWhat)
        {
            // Lets outside code raise any name, including signal names that match no property.
            OnPropertyChanged(updateWhat);
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            // There are no subscribers until a binding or listener attaches, so the null check
            // avoids invoking an empty delegate.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        /// <summary>
        /// Set full width of the chart.
        /// </summary>
        public void FullWidth()
        {
            // Goes through the ZoomX setter, so "ZoomX" is raised even when the zoom is already 1.
            ZoomX = 1;
        }

        /// <summary>
        /// Set full height of the chart.
        /// </summary>
        public void FullHeight()
        {
            ZoomY = 1;
        }

        // Zoom functions

        /// <summary>
        /// Set ZoomX value on zoom.
        /// </summary>
        public void IncreaseZoomX()
        {
            // Each step multiplies by 1.2, so two increases from 1 give 1.44. An increase followed
            // by a decrease returns to 1, up to floating-point rounding.
            ZoomX = ZoomX * 1.2;
        }

        /// <summary>
        /// Set ZoomX value on zoom.
        /// </summary>
        public void DecreaseZoomX()
        {
            ZoomX = ZoomX / 1.2;
        }

        /// <summary>
        /// Set ZoomY value on zoom.
        /// </summary>
        public void IncreaseZoomY()
        {
            ZoomY = ZoomY * 1.2;
        }

        /// <summary>
        /// Set ZoomY value on zoom.
        /// </summary>
        public void DecreaseZoomY()
        {
            ZoomY = ZoomY / 1.2;
        }

        /// <summary>
        /// Fit width to the chart.
        /// </summary>
        public void FitWidthCommand()
        {
            // Raises "FitWidth" without changing the FitWidth value, leaving the listener to work
            // out the fit.
            NotifyUpdate("FitWidth");
        }

        /// <summary>
        /// Fit height to the chart.
        /// </summary>
        public void FitHeightCommand()
        {
            NotifyUpdate("FitHeight");
        }

        // Add and remove plots
        /// <summary>
        /// Add new plot to PlotsInfo collection.
        /// </summary>
        public void AddPlot()
        {
            // Inserting at Count appends the new plot, which raises Add so the plot gets the
            // forwarding handler. The new plot keeps PlotInfo's defaults rather than a name and
            // colors.
            PlotsInfo.Insert(PlotsInfo.Count, new PlotInfo());
            // Passes the index of the new plot, for example 2 when the collection grows from 2 to
            // 3 plots. The ValuesSource setter then clamps that number to the last column index.
            ValuesSource = PlotsInfo.Count - 1;
        }

        /// <summary>
        /// Remove the plot at the values source position from PlotsInfo collection.
        /// </summary>
        public void RemovePlot()
        {
            // ValuesSource is used as the index of the plot to remove, so the first plot at index
            // 0 is not removed by this method. For example, ValuesSource 2 removes the third plot.
            // ValuesSource must be less than PlotsInfo.Count, or RemoveAt throws.
            if (this.ValuesSource > 0)
                PlotsInfo.RemoveAt(this.ValuesSource);
        }
    }
}
