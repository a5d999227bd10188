/*
 * Holds a chart's settings as one keyed property bag, plus four flags that decide which groups of
 * settings are written to and read from XML storage. The constructor fills the bag with defaults.
 * LoadFromXml clears the bag and refills only the groups whose flags are set in the stored
 * ChartSettings element, so keys for disabled groups are then absent. SaveToXml writes the flags
 * first and then the same groups, each taken from the bag's current entries. The color scheme and
 * general settings sit under ChartSettings, while the table selection and table filter go beside
 * it on the same storage node. OpenCore and SaveCore pass files to LoadFromXmlFile and
 * SaveToXmlFile between the opening and saving events.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Implements the chart settings in the product file.
    /// </summary>
    public class ChartSetting : DocumentBase, IXPersistable
    {
        /// <summary>
        /// File extension that CanSaveAsCore accepts, compared without regard to case.
        /// </summary>
        public static readonly string Extension = ".czchs";

        /// <summary>
        /// Null until a caller assigns it. SaveToXml writes a PlotSettingsCollection element only
        /// when it is non-null, and LoadFromXml never sets it.
        /// </summary>
        ObservableCollection<object> plotSettingsCollection;
        /// <summary>
        /// The single bag for all settings. It is readonly, so callers holding the instance from
        /// PropertyCollection see the contents that LoadFromXml clears and refills. Being a
        /// hashtable, a missing key reads as null and a second Add of the same key throws.
        /// </summary>
        readonly PropertyCollection propertyCollection = new PropertyCollection();
        /// <summary>
        /// Set only by LoadFromXml, and only when general settings are loaded, to the
        /// GeneralChartSetting node it read. This keeps that node reachable after the load,
        /// including children such as axis and plot settings that LoadFromXml itself does not read.
        /// </summary>
        IXStorage generalChartSettingStorage;

        /// <summary>
        /// Flags choosing which groups SaveToXml writes and LoadFromXml reads. The initial values
        /// true, true, false, false are also the defaults LoadFromXml uses when a flag element is
        /// missing.
        /// </summary>
        bool saveColorScheme = true;
        bool saveGeneralChartSetting = true;
        bool saveDataSource;
        bool saveTableFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChartSetting"/> class.
        /// </summary>
        public ChartSetting() : base("ChartSetting")
        {
            // Starts modified so that SaveCore writes a new setting even before it has a file.
            IsModified = true;
            // These assignments match the field initializers, so each setter finds no change and
            // raises no PropertyChanged event.
            this.SaveColorScheme = true;
            this.SaveGeneralChartSetting = true;
            this.SaveDataSource = false;
            this.SaveTableFilter = false;

            // Defaults for the keys SaveToXml reads. ColorScheme stays null until a caller or
            // LoadFromXml stores one. Keys such as XAxisValuesFrom, SeriesFrom and the pie keys
            // are not added here, so they read as null until loaded or set.
            propertyCollection.Add("ColorScheme", null);
            propertyCollection.Add("DisplayOptions", ChartAndTableDisplayOptions.TableOnly);
            // Stored as the enum value; SaveToXml checks for this type before choosing a
            // chart-specific section.
            propertyCollection.Add("ChartType", ChartType.CategoryBar);
            propertyCollection.Add("PlottingArrangement", string.Empty);
            propertyCollection.Add("IsCustom", false);

            //legend info
            propertyCollection.Add("ShowLegend", true);
            // Built from Chart.FontFamily at size 10.0. SaveToXml writes it as a nested element
            // through SaveElementData, not as a single value.
            propertyCollection.Add("LegendTypefaceFont", new TypefaceFont(
                new Typeface(Chart.FontFamily), 10.0, null));
            propertyCollection.Add("LegendPosition", LegendPosition.Bottom);
            propertyCollection.Add("LegendVerticalAlignment", VerticalAlignment.Top);
            propertyCollection.Add("LegendHorizontalAlignment", HorizontalAlignment.Left);
            propertyCollection.Add("IsFixedLegendAreaSize", true);
            // Stored as the int 10, which LoadFromXml also uses as its default when the element is
            // missing.
            propertyCollection.Add("LegendAreaSizePercent", 10);
            // The default here is the Rect itself, while LoadFromXml passes Rect.Empty.ToString()
            // as its default text for the same key.
            propertyCollection.Add("LegendCustomRectanglePosition", Rect.Empty);
            propertyCollection.Add("LegendCustomMoved", false);

            // chart area
            propertyCollection.Add("ChartAreaRect", Rect.Empty);
            propertyCollection.Add("ChartAreaColor", null);
            propertyCollection.Add("ChartAreaFillStyle", FillStyle.Solid);
            propertyCollection.Add("BackgroundImageSource", string.Empty);
            propertyCollection.Add("BackgroundImageVisible", false);

            // settings specific to bar chart & line chart
            propertyCollection.Add("DrawHighBarInBack", false);
            // Doubles of 0.0, matching the defaults LoadFromXml uses for the category bar section.
            propertyCollection.Add("OverlapFactor", 0.0);
            propertyCollection.Add("GapFactor", 0.0);
            propertyCollection.Add("SortingOrder", string.Empty);
            propertyCollection.Add("SortingOrderColumn", string.Empty);
            // settings specific to stacked bar and bar chart
            propertyCollection.Add("BarItemBorderBrush", null);

            // After a load this key exists only when the table filter flag was set, because
            // LoadFromXml clears the bag first.
            propertyCollection.Add("VisibleColumns", string.Empty);
        }

        /// <summary>
        /// Gets the property collection, which contains
        /// all the general settings for chart and all
        /// plot settings.
        /// </summary>
        /// <value>The property collection.</value>
        public PropertyCollection PropertyCollection
        {
            // Returns the live bag, not a copy, so edits go straight into what SaveToXml writes.
            get { return this.propertyCollection; }
        }

        /// <summary>
        /// Gets or sets the plot settings collection.
        /// </summary>
        /// <value>The plot settings collection.</value>
        public ObservableCollection<object> PlotSettingsCollection
        {
            get { return this.plotSettingsCollection; }
            // Replaces the reference only; no change event is raised and IsModified is not
            // touched.
            set { this.plotSettingsCollection = value; }
        }

        /// <summary>
        /// Gets the general chart setting storage.
        /// Used by Datasource setting.
        /// </summary>
        /// <value>The general chart setting storage.</value>
        public IXStorage GeneralChartSettingStorage
        {
            // Null until LoadFromXml has loaded a general settings section.
            get { return generalChartSettingStorage; }
        }

        /// <summary>
        /// Gets or sets the save color scheme.
        /// </summary>
        /// <value>The save color scheme.</value>
        public bool SaveColorScheme
        {
            get { return this.saveColorScheme; }
            set
            {
                // Only a real change stores the value and raises PropertyChanged, so assigning the
                // current value is silent.
                if (this.saveColorScheme != value)
                {
                    this.saveColorScheme = value;
                    OnPropertyChanged("SaveColorScheme");
                }
            }
        }

        /// <summary>
        /// Gets or sets the save general chart setting.
        /// </summary>
        /// <value>The save general chart setting.</value>
        public bool SaveGeneralChartSetting
        {
            get { return this.saveGeneralChartSetting; }
            set
            {
                if (this.saveGeneralChartSetting != value)
                {
                    this.saveGeneralChartSetting = value;
                    OnPropertyChanged("SaveGeneralChartSetting");
                }
            }
        }

        /// <summary>
        /// Gets or sets the save data source.
        /// </summary>
        /// <value>The save data source.</value>
        public bool SaveDataSource
        {
            get { return this.saveDataSource; }
            set
            {
                if (this.saveDataSource != value)
                {
                    this.saveDataSource = value;
                    OnPropertyChanged("SaveDataSource");
                }
            }
        }

        /// <summary>
        /// Gets or sets the save table filter.
        /// </summary>
        /// <value>The save table filter.</value>
        public bool SaveTableFilter
        {
            get { return this.saveTableFilter; }
            set
            {
                if (this.saveTableFilter != value)
                {
                    this.saveTableFilter = value;
                    OnPropertyChanged("SaveTableFilter");
                }
            }
        }

        #region IXPersistable Members
        /// <summary>
        /// Loads from XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            // Everything except the table selection and table filter is read under this
            // ChartSettings child. Those two are read from st itself, mirroring where SaveToXml
            // writes them.
            IXStorage chartSettingStorage = st.GetElement("ChartSettings");
            // Clearing is required because the bag already holds the constructor's defaults, and
            // Add would throw on the first repeated key. It also means a group whose flag is off
            // has no keys at all after the load.
            this.propertyCollection.Clear();
            // The flags are read before anything else because they decide which sections below are
            // read. Setting them through the properties raises PropertyChanged for each one that
            // differs from its current value.
            this.SaveColorScheme = chartSettingStorage.GetElementValue("SaveColorScheme", true);
            this.SaveGeneralChartSetting = chartSettingStorage.GetElementValue("SaveGeneralChartSetting", true);
            this.SaveDataSource = chartSettingStorage.GetElementValue("SaveDataSource", false);
            this.SaveTableFilter = chartSettingStorage.GetElementValue("SaveTableFilter", false);

            // Any exception stops the load part-way and is passed on to the caller, so IsModified
            // is not set to false below.
            try
            {
                if (this.saveColorScheme)
                {
                    // A fresh ColorScheme starts with its built-in palette, which its own
                    // LoadFromXml clears before reading the stored colors.
                    ColorScheme cs = new ColorScheme();
                    IXStorage colorSchemeStorage = chartSettingStorage.GetElement("ColorScheme");
                    colorSchemeStorage.LoadElementData(cs);
                    this.propertyCollection.Add("ColorScheme", cs);
                }

                if (this.saveGeneralChartSetting)
                {
                    IXStorage generalChartSettingStorage = chartSettingStorage.GetElement("GeneralChartSetting");
                    // Unlike ChartType, DisplayOptions is stored as read, with the enum's name as
                    // default text, and is not converted back to ChartAndTableDisplayOptions here.
                    this.propertyCollection.Add("DisplayOptions", generalChartSettingStorage.GetElementValue("DisplayOptions",
                        ChartAndTableDisplayOptions.TableOnly.ToString()));
                    // ChartType is converted to the enum, with CategoryBar passed as the fallback.
                    // The branches below and SaveToXml compare it with enum values.
                    ChartType chartType = PropertyConverter.GetEnumFromString<ChartType>(
                        generalChartSettingStorage.GetElementValue("ChartType",
                        ChartType.CategoryBar.ToString()), ChartType.CategoryBar);
                    this.propertyCollection.Add("ChartType", chartType);
                    this.propertyCollection.Add("PlottingArrangement", generalChartSettingStorage.GetElementValue("PlottingArrangement",
                        string.Empty));
                    this.propertyCollection.Add("XAxisValuesFrom", generalChartSettingStorage.GetElementValue("XAxisValuesFrom", string.Empty));
                    this.propertyCollection.Add("SeriesFrom", generalChartSettingStorage.GetElementValue("SeriesFrom", string.Empty));
                    this.propertyCollection.Add("IsCustom", generalChartSettingStorage.GetElementValue("IsCustom", false));

                    // legend 
                    IXStorage legendSettingStorage = generalChartSettingStorage.GetElement("Legend");
                    this.propertyCollection.Add("ShowLegend", legendSettingStorage.GetElementValue("ShowLegend", true));
                    // The legend font is a nested element loaded into a new TypefaceFont rather
                    // than read as a single value.
                    IXStorage legendTypefaceFontStorage = legendSettingStorage.GetElement("LegendTypefaceFont");
                    TypefaceFont legendTypefaceFont = new TypefaceFont();
                    legendTypefaceFontStorage.LoadElementData(legendTypefaceFont);
                    this.propertyCollection.Add("LegendTypefaceFont", legendTypefaceFont);
                    // Legend position and both alignments are read with the enum names as default
                    // text, in the same way as DisplayOptions.
                    this.propertyCollection.Add("LegendPosition", legendSettingStorage.GetElementValue("LegendPosition",
                        LegendPosition.Bottom.ToString()));
                    this.propertyCollection.Add("LegendVerticalAlignment", legendSettingStorage.GetElementValue("LegendVerticalAlignment",
                        VerticalAlignment.Top.ToString()));
                    this.propertyCollection.Add("LegendHorizontalAlignment", legendSettingStorage.GetElementValue("LegendHorizontalAlignment",
                        HorizontalAlignment.Left.ToString()));
                    this.propertyCollection.Add("IsFixedLegendAreaSize", legendSettingStorage.GetElementValue("IsFixedLegendAreaSize", true));
                    this.propertyCollection.Add("LegendAreaSizePercent", legendSettingStorage.GetElementValue("LegendAreaSizePercent", 10));
                    this.propertyCollection.Add("LegendCustomRectanglePosition",
                        legendSettingStorage.GetElementValue("LegendCustomRectanglePosition", Rect.Empty.ToString()));
                    this.propertyCollection.Add("LegendCustomMoved", legendSettingStorage.GetElementValue("LegendCustomMoved", false));

                    // plotting area
                    IXStorage plottingAreaStorage = generalChartSettingStorage.GetElement("ChartArea");
                    this.propertyCollection.Add("ChartAreaRect", plottingAreaStorage.GetElementValue("ChartAreaRect", Rect.Empty.ToString()));
                    this.propertyCollection.Add("ChartAreaColor", plottingAreaStorage.GetElementValue("ChartAreaColor", string.Empty));
                    this.propertyCollection.Add("ChartAreaFillStyle", plottingAreaStorage.GetElementValue("ChartAreaFillStyle", FillStyle.Solid.ToString()));

                    this.propertyCollection.Add("BackgroundImageSource", plottingAreaStorage.GetElementValue("BackgroundImageSource", string.Empty));
                    this.propertyCollection.Add("BackgroundImageVisible", plottingAreaStorage.GetElementValue("BackgroundImageVisible", false));

                    // Keeps the node just read so that GeneralChartSettingStorage can reach it
                    // later. A load with the general flag off leaves the previous node in place,
                    // since the field is not reset.
                    this.generalChartSettingStorage = generalChartSettingStorage;

                    // Exactly one chart-specific child is read, chosen by the loaded chart type.
                    // Other types, such as CategoryLine and XYPlot, read none here, so keys like
                    // OverlapFactor or PieExplosion stay absent.
                    if (chartType == ChartType.CategoryBar)
                    {
                        IXStorage categoryBarSettingStorage = generalChartSettingStorage.GetElement("CategoryBar");
                        this.propertyCollection.Add("DrawHighBarInBack", categoryBarSettingStorage.GetElementValue("DrawHighBarInBack", false));
                        this.propertyCollection.Add("OverlapFactor", categoryBarSettingStorage.GetElementValue("OverlapFactor", 0.0));
                        this.propertyCollection.Add("GapFactor", categoryBarSettingStorage.GetElementValue("GapFactor", 0.0));
                        this.propertyCollection.Add("SortingOrder", categoryBarSettingStorage.GetElementValue("SortingOrder", string.Empty));
                        this.propertyCollection.Add("SortingOrderColumn", categoryBarSettingStorage.GetElementValue("SortingOrderColumn", string.Empty));
                        this.propertyCollection.Add("BarItemBorderBrush", categoryBarSettingStorage.GetElementValue("BarItemBorderBrush", string.Empty));
                    }
                    else if (chartType == ChartType.StackedBar)
                    {
                        IXStorage stackedbarSettingStorage = generalChartSettingStorage.GetElement("StackedBar");
                        // Stacked bars share the sorting and border keys with category bars but
                        // have no overlap, gap or draw-order keys.
                        this.propertyCollection.Add("SortingOrder", stackedbarSettingStorage.GetElementValue("SortingOrder", string.Empty));
                        this.propertyCollection.Add("SortingOrderColumn", stackedbarSettingStorage.GetElementValue("SortingOrderColumn", string.Empty));
                        this.propertyCollection.Add("BarItemBorderBrush", stackedbarSettingStorage.GetElementValue("BarItemBorderBrush", string.Empty));
                    }
                    else if (chartType == ChartType.Pie)
                    {
                        IXStorage pieSettingStorage = generalChartSettingStorage.GetElement("Pie");
                        this.propertyCollection.Add("PieExplosion", pieSettingStorage.GetElementValue("PieExplosion", 0.0));
                        this.propertyCollection.Add("PieStartAngle", pieSettingStorage.GetElementValue("PieStartAngle", 0.0));
                    }
                    else if (chartType == ChartType.Donut)
                    {
                        IXStorage donutSettingStorage = generalChartSettingStorage.GetElement("Donut");
                        // Donut reads the same two pie keys from its own element, plus
                        // DonutHoleSize with a default of 10.
                        this.propertyCollection.Add("PieExplosion", donutSettingStorage.GetElementValue("PieExplosion", 0.0));
                        this.propertyCollection.Add("PieStartAngle", donutSettingStorage.GetElementValue("PieStartAngle", 0.0));
                        this.propertyCollection.Add("DonutHoleSize", donutSettingStorage.GetElementValue("DonutHoleSize", 10));
                    }
                }

                if (this.saveDataSource)
                {
                    // The table selection is loaded from st itself, outside ChartSettings,
                    // matching where SaveToXml writes it.
                    ChartTableSelection dataTableRowSelection = new ChartTableSelection();
                    st.LoadElementData(dataTableRowSelection);
                    this.propertyCollection.Add("TableSelection", dataTableRowSelection);
                }

                if (this.saveTableFilter)
                {
                    // The four filter keys are read from a TableFilter child of st, and this is
                    // the only place a load restores VisibleColumns.
                    IXStorage tableFilterStorage = st.GetElement("TableFilter");
                    this.propertyCollection.Add("FilterString", tableFilterStorage.GetElementValue("FilterString", string.Empty));
                    this.propertyCollection.Add("Filter", tableFilterStorage.GetElementValue("Filter", string.Empty));
                    this.propertyCollection.Add("SortString", tableFilterStorage.GetElementValue("SortString", string.Empty));
                    this.propertyCollection.Add("VisibleColumns", tableFilterStorage.GetElementValue("VisibleColumns", string.Empty));
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Marks the freshly loaded state as unmodified.
            IsModified = false;
        }

        /// <summary>
        /// Saves to XML.
        /// </summary>
        /// <param name="st">The storage.</param>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            // The four flags are written first, inside a new ChartSettings element, so that a
            // later load knows which sections follow.
            IXStorage chartSettingStorage = st.AddElement("ChartSettings");
            chartSettingStorage.AddElementValue("SaveColorScheme", this.saveColorScheme);
            chartSettingStorage.AddElementValue("SaveGeneralChartSetting", this.saveGeneralChartSetting);
            chartSettingStorage.AddElementValue("SaveDataSource", this.saveDataSource);
            chartSettingStorage.AddElementValue("SaveTableFilter", this.saveTableFilter);

            if (this.saveColorScheme)
            {
                IXStorage colorSchemeStorage = chartSettingStorage.AddElement("ColorScheme");
                // The as cast yields null when the entry is missing or is not a ColorScheme, and
                // that null is what gets passed on.
                ColorScheme cs = this.PropertyCollection["ColorScheme"] as ColorScheme;
                colorSchemeStorage.SaveElementData(cs);
            }

            if (this.saveGeneralChartSetting)
            {
                IXStorage generalChartSettingStorage = chartSettingStorage.AddElement("GeneralChartSetting");
                // Each value is taken from the bag as it stands, whether that is the constructor's
                // enum or the text a load stored.
                generalChartSettingStorage.AddElementValue("DisplayOptions", this.PropertyCollection["DisplayOptions"]);
                generalChartSettingStorage.AddElementValue("ChartType", this.PropertyCollection["ChartType"]);
                generalChartSettingStorage.AddElementValue("PlottingArrangement", this.PropertyCollection["PlottingArrangement"]);
                generalChartSettingStorage.AddElementValue("XAxisValuesFrom", this.PropertyCollection["XAxisValuesFrom"]);
                generalChartSettingStorage.AddElementValue("SeriesFrom", this.PropertyCollection["SeriesFrom"]);
                generalChartSettingStorage.AddElementValue("IsCustom", this.PropertyCollection["IsCustom"]);

                // legend 
                IXStorage legendSettingStorage = generalChartSettingStorage.AddElement("Legend");
                legendSettingStorage.AddElementValue("ShowLegend", this.PropertyCollection["ShowLegend"]);
                IXStorage legendTypefaceFontStorage = legendSettingStorage.AddElement("LegendTypefaceFont");
                TypefaceFont legendTypefaceFont = this.PropertyCollection["LegendTypefaceFont"] as TypefaceFont;
                legendTypefaceFontStorage.SaveElementData(legendTypefaceFont);
                legendSettingStorage.AddElementValue("LegendPosition", this.PropertyCollection["LegendPosition"]);
                legendSettingStorage.AddElementValue("LegendVerticalAlignment", this.PropertyCollection["LegendVerticalAlignment"]);
                legendSettingStorage.AddElementValue("LegendHorizontalAlignment", this.PropertyCollection["LegendHorizontalAlignment"]);

                legendSettingStorage.AddElementValue("IsFixedLegendAreaSize", this.PropertyCollection["IsFixedLegendAreaSize"]);
                legendSettingStorage.AddElementValue("LegendAreaSizePercent", this.PropertyCollection["LegendAreaSizePercent"]);
                legendSettingStorage.AddElementValue("LegendCustomMoved", this.PropertyCollection["LegendCustomMoved"]);
                legendSettingStorage.AddElementValue("LegendCustomRectanglePosition", this.PropertyCollection["LegendCustomRectanglePosition"]);

                // plotting area
                IXStorage plottingAreaStorage = generalChartSettingStorage.AddElement("ChartArea");
                plottingAreaStorage.AddElementValue("ChartAreaRect", this.PropertyCollection["ChartAreaRect"]);

                plottingAreaStorage.AddElementValue("ChartAreaColor", this.PropertyCollection["ChartAreaColor"]);
                plottingAreaStorage.AddElementValue("ChartAreaFillStyle", this.PropertyCollection["ChartAreaFillStyle"]);

                plottingAreaStorage.AddElementValue("BackgroundImageSource", this.PropertyCollection["BackgroundImageSource"]);
                plottingAreaStorage.AddElementValue("BackgroundImageVisible", this.PropertyCollection["BackgroundImageVisible"]);

                if (this.plotSettingsCollection != null)
                {
                    IXStorage plotSettingsCollection = generalChartSettingStorage.AddElement("PlotSettingsCollection");
                    foreach (object item in this.plotSettingsCollection)
                    {
                        // Each item is cast with as, so an item that is not IXPersistable is
                        // passed on as null.
                        IXPersistable persistable = item as IXPersistable;
                        plotSettingsCollection.SaveElementData(persistable);
                    }
                }

                // Uses the entry when it holds a ChartType (the constructor default or a loaded
                // value); otherwise falls back to CategoryBar, as LoadFromXml does.
                object chartTypeValue = this.PropertyCollection["ChartType"];
                ChartType chartType = chartTypeValue is ChartType ? (ChartType)chartTypeValue : ChartType.CategoryBar;
                // Mirrors the loader: one child element for CategoryBar, StackedBar, Pie or Donut,
                // and none for other types.
                if (chartType == ChartType.CategoryBar)
                {
                    IXStorage categoryBarSettingStorage = generalChartSettingStorage.AddElement("CategoryBar");
                    categoryBarSettingStorage.AddElementValue("DrawHighBarInBack", this.PropertyCollection["DrawHighBarInBack"]);
                    categoryBarSettingStorage.AddElementValue("OverlapFactor", this.PropertyCollection["OverlapFactor"]);
                    categoryBarSettingStorage.AddElementValue("GapFactor", this.PropertyCollection["GapFactor"]);
                    categoryBarSettingStorage.AddElementValue("SortingOrder", this.PropertyCollection["SortingOrder"]);
                    categoryBarSettingStorage.AddElementValue("SortingOrderColumn", this.PropertyCollection["SortingOrderColumn"]);
                    categoryBarSettingStorage.AddElementValue("BarItemBorderBrush", this.PropertyCollection["BarItemBorderBrush"]);
                }
                else if (chartType == ChartType.StackedBar)
                {
                    IXStorage stackedbarSettingStorage = generalChartSettingStorage.AddElement("StackedBar");
                    stackedbarSettingStorage.AddElementValue("SortingOrder", this.PropertyCollection["SortingOrder"]);
                    stackedbarSettingStorage.AddElementValue("SortingOrderColumn", this.PropertyCollection["SortingOrderColumn"]);
                    stackedbarSettingStorage.AddElementValue("BarItemBorderBrush", this.PropertyCollection["BarItemBorderBrush"]);
                }
                else if (chartType == ChartType.Pie)
                {
                    IXStorage pieSettingStorage = generalChartSettingStorage.AddElement("Pie");
                    pieSettingStorage.AddElementValue("PieExplosion", this.PropertyCollection["PieExplosion"]);
                    pieSettingStorage.AddElementValue("PieStartAngle", this.PropertyCollection["PieStartAngle"]);
                }
                else if (chartType == ChartType.Donut)
                {
                    IXStorage donutSettingStorage = generalChartSettingStorage.AddElement("Donut");
                    donutSettingStorage.AddElementValue("PieExplosion", this.PropertyCollection["PieExplosion"]);
                    donutSettingStorage.AddElementValue("PieStartAngle", this.PropertyCollection["PieStartAngle"]);
                    donutSettingStorage.AddElementValue("DonutHoleSize", this.PropertyCollection["DonutHoleSize"]);
                }

                // axis setting for some chart types (line, bar, XY)
                if (chartType == ChartType.CategoryBar || chartType == ChartType.CategoryLine || chartType == ChartType.StackedBar
                  || chartType == ChartType.XYPlot)
                {
                    // Bottom X and left Y axes are written for the four axis-based types, and top
                    // X and right Y below for the same types except StackedBar. Each is written
                    // only when its key holds a non-null value, which the constructor never sets.
                    // A Pie chart, for example, writes no axis element.
                    object axisSettings = PropertyCollection["BottomXAxis"];
                    if (axisSettings != null)
                    {
                        IXStorage labelSettings = generalChartSettingStorage.AddElement("BottomXAxis");
                        labelSettings.SaveElementData(axisSettings as IXPersistable);
                    }

                    axisSettings = PropertyCollection["LeftYAxis"];
                    if (axisSettings != null)
                    {
                        IXStorage labelSettings = generalChartSettingStorage.AddElement("LeftYAxis");
                        labelSettings.SaveElementData(axisSettings as IXPersistable);
                    }
                }

                // StackedBar is left out here, so a stacked bar writes only its bottom and left
                // axes.
                if (chartType == ChartType.CategoryBar || chartType == ChartType.CategoryLine
              || chartType == ChartType.XYPlot)
                {
                    object axisSettings = PropertyCollection["TopXAxis"];
                    if (axisSettings != null)
                    {
                        IXStorage labelSettings = generalChartSettingStorage.AddElement("TopXAxis");
                        labelSettings.SaveElementData(axisSettings as IXPersistable);
                    }

                    axisSettings = PropertyCollection["RightYAxis"];
                    if (axisSettings != null)
                    {
                        IXStorage labelSettings = generalChartSettingStorage.AddElement("RightYAxis");
                        labelSettings.SaveElementData(axisSettings as IXPersistable);
                    }
                }
            }

            if (this.saveDataSource)
            {
                // A direct cast: a missing key gives null, which is skipped below, while a value
                // of another type throws InvalidCastException.
                ChartTableSelection dataTableRowSelection = (ChartTableSelection)this.PropertyCollection["TableSelection"];
                if (dataTableRowSelection != null)
                {
                    st.SaveElementData(dataTableRowSelection);
                }
            }

            if (this.saveTableFilter)
            {
                // The filter sits under st beside ChartSettings, matching where LoadFromXml looks
                // for it.
                IXStorage tableFilterStorage = st.AddElement("TableFilter");
                tableFilterStorage.AddElementValue("FilterString", this.PropertyCollection["FilterString"]);
                tableFilterStorage.AddElementValue("Filter", this.PropertyCollection["Filter"]);
                tableFilterStorage.AddElementValue("SortString", this.PropertyCollection["SortString"]);
                tableFilterStorage.AddElementValue("VisibleColumns", this.PropertyCollection["VisibleColumns"]);
            }

            this.LoadFromXml(st);
        }

        /// <summary>
        /// Determines whether this document can be saved as the specified file.
        /// </summary>
        /// <param name="fileName">The name of file.</param>
        /// <value><c>true</c> if this document can be saved; otherwise, <c>false</c>.</value>
        protected override bool CanSaveAsCore(string fileName)
        {
            // Only the extension counts, compared ordinally ignoring case. For example,
            // report.CZCHS passes, report.xml fails, and a name with no extension gives an empty
            // string and fails.
            if (string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="readOnly">if set to <c>true</c> [read only].</param>
        /// <param name="loadOnDemand">if set to <c>true</c> [load on demand].</param>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            // A missing file returns silently, with no Opening event and with the current settings
            // and file info left unchanged.
            if (!File.Exists(fileName))
            {
                return;
            }

            DocumentOpenEventArgs e = new DocumentOpenEventArgs(fileName, readOnly);
            // Opening is raised before the file is read.
            OnOpening(e);

            this.LoadFromXmlFile(fileName);
            // File info is recorded only after LoadFromXmlFile returns, so a load that throws
            // leaves the previous file info.
            base.SetFileInfo(new FileInfo(fileName));
        }

        /// <summary>
        /// Writes to the specified file.
        /// </summary>
        /// <param name="fileName">The name of file.</param>
        /// <param name="saveCopy">if set to <c>true</c> [save copy].</param>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            // An unmodified setting is skipped only when it has no file on disk. For example,
            // IsModified false with FileInfo null returns at once, but IsModified false with an
            // existing file still rewrites it.
            if (!IsModified)
            {
                if (this.FileInfo == null || !File.Exists(this.FileInfo.FullName))
                {
                    return;
                }
            }

            // The source name is null for a setting that has never been opened or saved.
            string sourceFileName = this.FileInfo == null ? null : this.FileInfo.FullName;
            DocumentSaveEventArgs e = new DocumentSaveEventArgs(sourceFileName, fileName);
            OnSaving(e);
            // A handler can cancel the save; then nothing is written and Saved is not raised.
            if (e.Cancel)
            {
                return;
            }
            try
            {
                // The root element name comes from the runtime type, which is ChartSetting for
                // this class.
                this.SaveToXmlFile(GetType().Name, fileName);
            }
            finally
            {
                // Saved is raised even when writing throws, and the exception still reaches the
                // caller.
                OnSaved(e);
            }
        }
        #endregion
    }
}
