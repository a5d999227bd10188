/*
 * Builds chart data series from the cells selected in a table document, keeps that selection in
 * step with the grid, and saves and restores chart/table settings. The view model owns a
 * ChartViewModel and a DataGridViewModel. It listens to their PropertyChanged events and to column
 * and row collection changes. Almost every change ends in UpdateDataSource, which rebuilds
 * DataItems, XAxisValues, the chart's series name list and ChartableData from the shared
 * tableSelection. That selection stores each selected row as a DataTableItem whose ColumnsNames
 * string wraps column keys in "::!!" delimiters, and the add, edit and delete methods rewrite
 * those strings before rebuilding. Settings travel through the active ChartSetting's
 * PropertyCollection, written by ApplyDataDisplayViewModelToChartSettings and read back by
 * ApplyChartSettingsToDataDisplayViewModel.
 */
namespace Zenlelio.Micro.Data.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Microsoft.Win32;
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;

    /// <summary>
    /// The DataDisplayViewModel to handle the DataDisplay View
    /// </summary>
    [DataContextEntry("DataDisplayViewModel")]
    public class DataDisplayViewModel : ViewerBase
    {
        /// <summary>
        /// The chart view model
        /// </summary>
        private ChartViewModel chartViewModel;

        /// <summary>
        /// The data grid view model
        /// </summary>
        private DataGridViewModel dataGridViewModel;

        /// <summary>
        /// The chart able data
        /// </summary>
        private ChartableObject chartableData = null;

        /// <summary>
        /// The selected data items
        /// </summary>
        private MetadataListItemCollection selectedDataItems = new MetadataListItemCollection();

        /// <summary>
        /// The display text
        /// </summary>
        private string displayText = string.Empty;

        /// <summary>
        /// The table selection
        /// </summary>
        private ChartTableSelection tableSelection = new ChartTableSelection();

        /// <summary>
        /// The send series groupping
        /// </summary>
        private ChartSeriesGroupping dataSource;

        /// <summary>
        /// The data items
        /// </summary>
        private MetadataListItemCollection dataItems = new MetadataListItemCollection();

        /// <summary>
        /// The x axis values
        /// </summary>
        private MetadataListItemCollection xAxisValues = new MetadataListItemCollection();

        /// <summary>
        /// The x axis value
        /// </summary>
        private MetadataListItem xAxisValue = new MetadataListItem();

        /// <summary>
        /// The row x axis value height
        /// </summary>
        private GridLength rowxAxisValueHeight = GridLength.Auto;

        /// <summary>
        /// The original data
        /// </summary>
        private ChartableObject originalData;

        /// <summary>
        /// The table was modified
        /// </summary>
        private bool tableWasModified;

        /// <summary>
        /// The chart config file name
        /// </summary>
        private string chartConfigFileName = string.Empty;

        /// <summary>
        /// the image of rendered chart
        /// </summary>
        private string reportChartImageFilePath = string.Empty;

        /// <summary>
        /// Value that indicate if the user create new data source
        /// </summary>
        private bool isNewDataSourceCreate = false;

        /// <summary>
        /// Value that indicate if the data to use for chart is from histogram wizard
        /// </summary>
        private bool isCalculateHistogramChart = false; 

        #region constructor
        /// <summary>
        /// Initializes a new instance of the DataDisplayViewModel class
        /// </summary>
        public DataDisplayViewModel()
            : base(false)
        {
            // add chart view model:
            this.chartViewModel = new ChartViewModel(false);
            // The subscription routes chart type, color scheme, plot view model and IsCustom
            // changes into ChartViewModel_PropertyChanged. AttachChildViewModels later detaches
            // this handler from this instance and attaches it to the replacement chart view model.
            this.chartViewModel.PropertyChanged += new PropertyChangedEventHandler(this.ChartViewModel_PropertyChanged);
            // The series-settings panel visibility follows IsCustom at construction time.
            // ChartViewModel_PropertyChanged repeats the same registration whenever IsCustom
            // changes afterwards, so both places must register the same key.
            if (this.chartViewModel.IsCustom)
            {
                this.OptionsVisibilities.RegisterDataContext("TableChartSeriesSettings", Visibility.Visible);
            }
            else
            {
                this.OptionsVisibilities.RegisterDataContext("TableChartSeriesSettings", Visibility.Collapsed);
            }

            // add data grid view model:
            this.dataGridViewModel = new DataGridViewModel();
            // Grid notifications named Sort, Filter, Visible, SetNewValue and DataTable reach
            // DataGridViewModel_PropertyChanged, which rebuilds the chart data from the current
            // selection.
            this.dataGridViewModel.PropertyChanged += new PropertyChangedEventHandler(this.DataGridViewModel_PropertyChanged);
        }
        #endregion constructor

        #region properties

        /// <summary>
        /// Gets the chart view model
        /// </summary>
        public ChartViewModel ChartViewModel
        {
            get { return this.chartViewModel; }
        }

        /// <summary>
        /// Gets the data grid view model
        /// </summary>
        public DataGridViewModel DataGridViewModel
        {
            get { return this.dataGridViewModel; }
        }

        /// <summary>
        /// Get view options data context
        /// </summary>
        public object ViewOptionsDataContext
        {
            // Returns this instance itself, so an options panel bound to this property sees the
            // DataDisplayViewModel's own properties, such as XAxisValues and DataItems.
            get { return this; }
        }

        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        public ChartSeriesGroupping DataSource
        {
            get
            {
                return this.dataSource;
            }

            set
            {
                // The field must hold the new grouping before UpdateDataSource runs, because that
                // method branches on dataSource to build one series per column or one per row. The
                // grid gets the same value so both views agree on the grouping.
                this.dataSource = value;
                this.dataGridViewModel.DataSource = value;

                // There is no equality guard, so assigning the grouping that is already set still
                // forces a full rebuild. ApplyChartSettingsToDataDisplayViewModel and
                // SelectRows/SelectColumns depend on this to rebuild after changing the selection.
                this.UpdateDataSource();
                this.OnPropertyChanged("DataSource");
            }
        }

        /// <summary>
        /// Gets or sets the value that indicate if the user create new data source
        /// </summary>
        public bool IsNewDataSourceCreate
        {
            get
            {
                return this.isNewDataSourceCreate;
            }

            set
            {
                // The flag is raised by CreateNewDataSource, by UpdateDataSource when the
                // selection is empty, and while settings are applied. Nothing in this class ever
                // sets it back to false.
                this.isNewDataSourceCreate = value;
                this.OnPropertyChanged("IsNewDataSourceCreate");
            }
        }

        /// <summary>
        /// Gets or sets the chart able data
        /// </summary>
        public ChartableObject ChartableData
        {
            get
            {
                return this.chartableData;
            }

            set
            {
                // The guard skips the notification only when the same object is assigned again.
                // UpdateDataSource always assigns a freshly created ChartableObject, so every
                // rebuild notifies listeners.
                if (this.chartableData != value)
                {
                    this.chartableData = value;
                    this.OnPropertyChanged("ChartableData");
                }
            }
        }

        /// <summary>
        /// Gets or sets the chart config file name.
        /// </summary>
        /// <value>The chart config file name.</value>
        public string ChartConfigFileName
        {
            get { return this.chartConfigFileName; }
            set { this.chartConfigFileName = value; }
        }

        /// <summary>
        /// Gets the data items.
        /// </summary>
        public MetadataListItemCollection DataItems
        {
            get
            {
                return this.dataItems;
            }
        }

        /// <summary>
        /// Gets the x axis values.
        /// </summary>
        public MetadataListItemCollection XAxisValues
        {
            get
            {
                return this.xAxisValues;
            }
        }

        /// <summary>
        /// Gets or sets the x axis value.
        /// </summary>
        public MetadataListItem XAxisValue
        {
            get
            {
                return this.xAxisValue;
            }

            set
            {
                // A null value is ignored entirely. A failed lookup therefore leaves both the
                // previous X axis entry and the chart's XAxisValueFrom untouched.
                if (value != null)
                {
                    this.xAxisValue = value;

                    // The Auto Increment entry that UpdateDataSource places at index 0 carries
                    // string.Empty, not null. It therefore reaches the ToString branch and yields
                    // an empty XAxisValueFrom as well.
                    if (this.xAxisValue.Value == null)
                    {
                        this.chartViewModel.XAxisValueFrom = string.Empty;
                    }
                    else
                    {
                        this.chartViewModel.XAxisValueFrom = this.xAxisValue.Value.ToString();
                    }

                    // Choosing a real series as the X axis removes that series from the chart's
                    // series name list, so it cannot be both the X source and a named series.
                    // Choosing the entry whose Text is "Auto Increment" rebuilds the list from
                    // every X axis entry.
                    if (!value.Text.Equals("Auto Increment"))
                    {
                        for (int i = 0; i < this.ChartViewModel.SeriesNamesListItems.Count; i++)
                        {
                            // Both operands are typed object, so == compares references. The
                            // comparison matches because UpdateDataSource builds the XAxisValues
                            // entry and the series name entry from the same dataSeries.Key string
                            // instance.
                            if (this.ChartViewModel.SeriesNamesListItems[i].Value == xAxisValue.Value)
                            {
                                this.ChartViewModel.SeriesNamesListItems.RemoveAt(i);
                            }
                        }
                    }
                    else
                    {
                        this.ChartViewModel.SeriesNamesListItems.Clear();
                        // The loop starts at 1 to skip the Auto Increment entry. For example,
                        // XAxisValues [Auto, A, B] yields series names A and B.
                        for (int i = 1; i < XAxisValues.Count; i++)
                        {
                            this.ChartViewModel.SeriesNamesListItems.Add(new MetadataListItem(XAxisValues[i].Value, XAxisValues[i].Text));
                        }
                    }

                    this.OnPropertyChanged("XAxisValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected data items
        /// </summary>
        public MetadataListItemCollection SelectedDataItems
        {
            get
            {
                return this.selectedDataItems;
            }

            set
            {
                // Null is a valid value and is what UpdateDataSource assigns after every rebuild.
                // CalculateSelectedKeyItem then clears the grid cells that were highlighted from
                // the chart, because the old items refer to series that no longer exist.
                this.selectedDataItems = value;
                this.CalculateSelectedKeyItem();
                this.OnPropertyChanged("SelectedDataItems");
            }
        }

        /// <summary>
        /// Gets or sets the height of the row x axis value.
        /// </summary>
        /// <value>  The height of the row x axis value. </value>
        public GridLength RowXAxisValueHeight
        {
            get
            {
                return this.rowxAxisValueHeight;
            }

            set
            {
                this.rowxAxisValueHeight = value;
                this.OnPropertyChanged("RowXAxisValueHeight");
            }
        }

        /// <summary>
        /// Sets a value indicating whether the chart data are from the histogram wizard.
        /// </summary>
        /// <value>  The is calculate histogram chart. </value>
        public bool IsCalculateHistogramChart
        {
            set
            {
                // The flag is write-only. It is read only by CreateNewChartSettings, which applies
                // the histogram preset when it is true.
                this.isCalculateHistogramChart = value;
            }
        }

        /// <summary>
        /// Gets the image of rendered chart.
        /// </summary>
        /// <value>  The report chart image file path. </value>
        public string ReportChartImageFilePath
        {
            get 
            {
                return this.reportChartImageFilePath;       
            }
        }

        /// <summary>
        /// Element that provides a wrapper around the StorageProvider for the ChartSetting objects stored on disk
        /// </summary>
        private ChartSettingCollection ChartSettings
        {
            get 
            {
                // The collection is resolved again on every access from the application-wide
                // document manager. Clearing it in Load or CreateNewChartSettings therefore
                // affects the single shared ChartSetting category, not a per-view copy.
                return ApplicationDocumentManager.Instance.Categories["ChartSetting"] as ChartSettingCollection; 
            } 
        }
        #endregion properties

        #region methods

        /// <summary>
        /// Exports the active chart settings.
        /// </summary>
        public void Export()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // The dialog starts in the chart-settings subfolder of the user data folder, the same
            // folder that Import uses.
            string filePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), ChartSettingCollection.SubFolder);
            saveFileDialog.InitialDirectory = filePath.ToString();
            string title = Localizer.Instance.GetString("ImportExportViewControl_ChartTableSettings", "Chart/Table Settings");
            // The filter has one entry whose pattern is "*" followed by ChartSetting.Extension.
            // The dialog therefore offers only files with the settings extension.
            saveFileDialog.Filter = title + " |*" + ChartSetting.Extension;
            saveFileDialog.Title = Localizer.Instance.GetString("ImportExportViewControl_SaveFileDialogTitle", "Save Chart/Table Settings");
            saveFileDialog.FileName = Localizer.Instance.GetString("ImportExportViewControl_SaveFileDialogFileName", "Custom Settings");
            bool? result = saveFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, so only an explicit confirmation with a
            // non-empty name proceeds.
            if (result == true && !string.IsNullOrEmpty(saveFileDialog.FileName))
            {
                // When the table is unmodified, Save writes only if the active setting's
                // IsModified is true. Setting the flag here makes the export write even settings
                // that have not changed.
                this.chartViewModel.ActiveChartSetting.IsModified = true;
                this.Save(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Imports the selected chart settings.
        /// </summary>
        public void Import()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            string filePath = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), ChartSettingCollection.SubFolder);
            openFileDialog.InitialDirectory = filePath.ToString();
            string title = Localizer.Instance.GetString("ImportExportViewControl_ChartTableSettings", "Chart/Table Settings");
            openFileDialog.Filter = title + " |*" + ChartSetting.Extension;
            openFileDialog.Title = Localizer.Instance.GetString("ImportExportViewControl_OpenFileDialogTitle", "Select Chart/Table Settings");
            openFileDialog.Multiselect = false;
            bool? result = openFileDialog.ShowDialog();

            if (result != null && result == true && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                // The chart view model's LoadChartSettings flag is raised before Load runs, so it
                // is already true while the loaded settings are applied. This class never resets
                // it.
                this.ChartViewModel.LoadChartSettings = true;
                this.Load(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// Loads the specified chart settings filename.
        /// </summary>
        /// <param name="chartSettingsFilename">The chart settings filename.</param>
        public void Load(string chartSettingsFilename)
        {
            // Clearing first leaves the opened file as the only setting the shared collection
            // knows about.
            this.ChartSettings.Clear();
            this.chartViewModel.ActiveChartSetting = this.ChartSettings.Open(chartSettingsFilename);

            // When Open yields null, Load stops with a null active setting and an emptied
            // collection, and applies nothing to the table or chart.
            if (this.chartViewModel.ActiveChartSetting == null)
            {
                return;
            }

            if (this.ChartSettings != null)
            {
                this.ChartSettings.CurrentItem = this.chartViewModel.ActiveChartSetting;
            }

            // The chart view model's ChartSettingsEventFrozen flag is held true while the table
            // and data source values are applied. ApplyChartSettingsToDataDisplayViewModel catches
            // its own exceptions, so the flag is always cleared again.
            this.chartViewModel.ChartSettingsEventFrozen = true;
            this.ApplyChartSettingsToDataDisplayViewModel();
            this.chartViewModel.ChartSettingsEventFrozen = false;

            // Sorting selections are resolved from the stored SortingOrder and
            // SortingOrderColumnKey only after the apply step. That step rebuilds the data source,
            // which re-initializes the sorting column list through InitSortingOrderColumn.
            this.chartViewModel.SortingOrderListItem = this.chartViewModel.SortingOrderListItems.GetAtValue(this.chartViewModel.SortingOrder);
            this.chartViewModel.SortingOrderColumnListItem = this.chartViewModel.SortingOrderColumnListItems.GetAtValue(this.chartViewModel.SortingOrderColumnKey);
            this.chartViewModel.ApplyPlotSettingsCollection();
            this.chartViewModel.UpdateBrushes();
        }

        /// <summary>
        /// Creates new chart settings
        /// </summary>
        public void CreateNewChartSettings()
        {
            // A new default ColorScheme replaces the active one first. If the chart view model
            // raises ActiveColorScheme, the handler here pushes it to the grid and rebuilds the
            // series without changing the X axis choice.
            this.chartViewModel.ActiveColorScheme = new ColorScheme();
            this.ChartSettings.Clear();
            ChartSetting chartSetting = this.ChartSettings.CreateNewItem();
            this.chartViewModel.ActiveChartSetting = chartSetting;

            if (this.chartViewModel.ActiveChartSetting == null)
            {
                return;
            }

            // The new item is added to the emptied collection and made current. It therefore
            // becomes the only chart setting, just as after Load.
            this.ChartSettings.Add(this.chartViewModel.ActiveChartSetting);
            this.ChartSettings.CurrentItem = this.chartViewModel.ActiveChartSetting;
            // The chart view model's current state is copied into the new setting before the
            // histogram preset below changes that state.
            this.chartViewModel.ApplyChartViewModelToChartSettings(chartSetting);

            // Histogram preset order matters. Grouping is set to Columns before SelectAll
            // rebuilds, so every visible column becomes a series over all rows. SelectedChartType
            // is set last, so the series built by SelectAll use the chart type that was active
            // before. Changing the type afterwards only adjusts RowXAxisValueHeight in this class.
            if (this.isCalculateHistogramChart)
            {
                // set on show data as chart:
                this.DataSource = ChartSeriesGroupping.Columns;

                // clear data grid view selection:
                this.ClearTableSelection();

                // select all rows and columns:
                this.SelectAll();

                // save data source:
                this.chartViewModel.ActiveChartSetting.SaveDataSource = true;

                // ChartOnly shows the chart without the table for the wizard's histogram.
                this.ChartViewModel.DisplayOptions = ChartAndTableDisplayOptions.ChartOnly;

                // set rotation on -90 degree for labels on x axis:
                this.ChartViewModel.XAxisBottomViewModel.AxisLabelsOrientation = -90f;

                // set chart on histogram:
                this.ChartViewModel.SelectedChartType = ChartType.Histogram;

                // set legend on left:
                this.ChartViewModel.LegendViewModel.LegendPosition = LegendPosition.Left;
            }
        }

        /// <summary>
        /// The Apply of the chart settings to data display view model.
        /// </summary>
        public void ApplyChartSettingsToDataDisplayViewModel()
        {
            // Nothing is restored from a missing setting or from one whose PropertyCollection
            // holds no entries.
            if ((this.chartViewModel.ActiveChartSetting == null) || (this.chartViewModel.ActiveChartSetting.PropertyCollection.Count == 0))
            {
                return;
            }

            // The outer catch swallows every exception. Any failure, such as a stored value that
            // cannot be cast or converted, ends the restore silently and skips the steps after it.
            try
            {
                string tableFilterString = string.Empty;
                string tableViewFilter = string.Empty;
                string dataTableViewStort = string.Empty;

                // These keys match the ones written by ApplyDataDisplayViewModelToChartSettings.
                // They are read only when the setting says that table filtering and sorting were
                // saved with it.
                if (this.chartViewModel.ActiveChartSetting.SaveTableFilter)
                {
                    tableFilterString = this.chartViewModel.ActiveChartSetting.PropertyCollection["FilterString"].ToString();
                    tableViewFilter = this.chartViewModel.ActiveChartSetting.PropertyCollection["Filter"].ToString();
                    dataTableViewStort = this.chartViewModel.ActiveChartSetting.PropertyCollection["SortString"].ToString();
                }

                if (this.chartViewModel.ActiveChartSetting.SaveTableFilter)
                {
                    // The grid's filter text and the view's filter expression are restored only as
                    // a pair. If either is empty, no filter is applied.
                    if (!string.IsNullOrEmpty(tableFilterString) && !string.IsNullOrEmpty(tableViewFilter))
                    {
                        this.dataGridViewModel.FilterString = tableFilterString;
                        // If the stored filter expression is rejected by the view, every part of
                        // the filter is reset, rather than leaving the grid half-filtered.
                        try
                        {
                            this.dataGridViewModel.DataTableAccessView.Filter = tableViewFilter;
                            this.dataGridViewModel.AddFilterControl();
                            this.dataGridViewModel.MinimizeFilterControl();
                            this.dataGridViewModel.CreateFilterItems(tableViewFilter);
                        }
                        catch
                        {
                            // when apply the table filter from the setting, when apply this filter in the datatable 
                            // or datatableAccessView the inner exception occures so the setting is removed
                            this.dataGridViewModel.FilterString = string.Empty;
                            this.dataGridViewModel.DataTableAccessView.Filter = string.Empty;
                            this.dataGridViewModel.FilterIsApply = false;
                        }

                        // The view is refreshed after either outcome, so the grid shows the
                        // applied filter or the reset state.
                        this.dataGridViewModel.DataTableAccessView.RaiseDataChanged();
                    }

                    if (!string.IsNullOrEmpty(dataTableViewStort))
                    {
                        try
                        {
                            this.dataGridViewModel.DataTableAccessView.Sort = dataTableViewStort;
                            // The sort string is split on spaces and read as column then
                            // direction. For example, "B ASC" gives LastSortedColumnName "B" and
                            // LastDirectionSort "ASC". A value without a space throws at index 1
                            // and ends in the catch, which clears the sort.
                            string[] sortings = dataTableViewStort.Split(' ');
                            this.dataGridViewModel.LastSortedColumnName = sortings[0];
                            this.dataGridViewModel.LastDirectionSort = sortings[1];
                        }
                        catch
                        {
                            // when apply the table view sorting from the setting, when apply this sorting in the datatableAccessView 
                            // the inner exception occures so the setting is removed
                            this.dataGridViewModel.DataTableAccessView.Sort = string.Empty;
                        }
                    }
                }

                if (this.chartViewModel.ActiveChartSetting.SaveDataSource)
                {
                    // The stored selection replaces the shared tableSelection object, and the grid
                    // is given the same reference. Later edits through tableSelection are
                    // therefore seen by both.
                    ChartTableSelection tableSelection = (ChartTableSelection)this.chartViewModel.ActiveChartSetting.PropertyCollection["TableSelection"];
                    if (tableSelection != null)
                    {
                        this.tableSelection = tableSelection;
                        this.dataGridViewModel.ChartTableSelection = this.tableSelection;

                        // This rebuild uses the grouping that is still current. The DataSource
                        // assignment below rebuilds again with the stored grouping.
                        this.UpdateDataSource();
                    }
                }

                this.IsNewDataSourceCreate = true;
                // The stored SeriesFrom value is converted back to the enum, with Columns given as
                // the default value. Assigning DataSource pushes it to the grid and rebuilds.
                this.DataSource = PropertyConverter.GetEnumFromString<ChartSeriesGroupping>(
                    this.chartViewModel.ActiveChartSetting.PropertyCollection["SeriesFrom"].ToString(),
                    ChartSeriesGroupping.Columns);

                // The X axis entry is selected by its stored series key only when that key still
                // exists among the rebuilt XAxisValues. Otherwise the choice made by
                // UpdateDataSource stays.
                if (this.XAxisValues.GetAtValue(this.chartViewModel.ActiveChartSetting.PropertyCollection["XAxisValuesFrom"]) != null)
                {
                    this.XAxisValue = this.XAxisValues.GetAtValue(this.chartViewModel.ActiveChartSetting.PropertyCollection["XAxisValuesFrom"].ToString());
                }

                IXStorage storage = this.ChartViewModel.ActiveChartSetting.GeneralChartSettingStorage;

                if (storage != null)
                {
                    // The bottom X axis and left Y axis settings are restored for Histogram,
                    // FacetedCombo, Scatter and Combination charts. The block below restores the
                    // top X and right Y axes for the first three types only.
                    if ((this.ChartViewModel.SelectedChartType == ChartType.Histogram)
                        || (this.ChartViewModel.SelectedChartType == ChartType.FacetedCombo)
                        || (this.ChartViewModel.SelectedChartType == ChartType.Scatter)
                        || (this.ChartViewModel.SelectedChartType == ChartType.Combination))
                    {
                        IXStorage chartBottomXAxisStorage = storage.GetElement("BottomXAxis");
                        if (chartBottomXAxisStorage != null)
                        {
                            chartBottomXAxisStorage.LoadElementData(this.ChartViewModel.XAxisBottomViewModel);
                        }

                        IXStorage chartLeftYAxisStorage = storage.GetElement("LeftYAxis");
                        if (chartLeftYAxisStorage != null)
                        {
                            chartLeftYAxisStorage.LoadElementData(this.ChartViewModel.YAxisLeftViewModel);
                        }
                    }

                    if ((this.ChartViewModel.SelectedChartType == ChartType.Histogram) || (this.ChartViewModel.SelectedChartType == ChartType.FacetedCombo) || (this.ChartViewModel.SelectedChartType == ChartType.Scatter))
                    {
                        IXStorage chartTopXAxisStorage = storage.GetElement("TopXAxis");
                        if (chartTopXAxisStorage != null)
                        {
                            chartTopXAxisStorage.LoadElementData(this.ChartViewModel.XAxisTopViewModel);
                        }

                        IXStorage chartRightYAxisStorage = storage.GetElement("RightYAxis");
                        if (chartRightYAxisStorage != null)
                        {
                            chartRightYAxisStorage.LoadElementData(this.ChartViewModel.YAxisRightViewModel);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Saves the specified chart settings filename.
        /// </summary>
        /// <param name="chartSettingsFilename">The chart settings filename.</param>
        public void Save(string chartSettingsFilename)
        {
            // Without document data there is nothing to save, and no settings file is written.
            if (this.Data == null)
            {
                return;
            }

            if (this.chartViewModel.ActiveChartSetting == null)
            {
                // A new setting is created on demand so that both apply steps below have a target.
                this.chartViewModel.ActiveChartSetting = this.ChartSettings.CreateNewItem();
            }

            // The chart view model writes its state first, then this view model adds the table
            // selection, filter, sort, X axis and grouping keys.
            this.chartViewModel.ApplyChartViewModelToChartSettings();
            this.ApplyDataDisplayViewModelToChartSettings();

            // After the table was modified, the settings are written with SaveAs only once the
            // document is no longer modified, meaning the table itself has been saved. While a
            // table change is still unsaved, nothing is written. On this path the setting's
            // IsModified flag is not consulted.
            if (this.tableWasModified)
            {
                TableDocument tableDocument = this.dataGridViewModel.Data as TableDocument;

                if (!tableDocument.IsModified)
                {
                    this.chartViewModel.ActiveChartSetting.SaveAs(chartSettingsFilename);
                }
            }
            else
            {
                if (this.chartViewModel.ActiveChartSetting.IsModified)
                {
                    // With no file name given, as happens when OnDocumentClosed passes an empty
                    // ChartConfigFileName, the name is derived from the data file. For example,
                    // data\cells.csv has extension ".csv", the text before its last occurrence is
                    // data\cells, and the result is data\cells.czchs.
                    if (string.IsNullOrEmpty(chartSettingsFilename))
                    {
                        TableDocument tableDocument = this.dataGridViewModel.Data as TableDocument;
                        if (tableDocument != null)
                        {
                            var documentBase = tableDocument as DocumentBase;
                            if (documentBase.FileInfo == null)
                            {
                                // A document with no FileInfo leaves the name null, so the check
                                // below skips writing entirely.
                                chartSettingsFilename = null;
                            }
                            else
                            {
                                var ext = documentBase.FileInfo.Extension;
                                var dataFilename = documentBase.FileInfo.FullName;
                                int extIndex = dataFilename.LastIndexOf(ext);
                                var noExtName = dataFilename.Remove(extIndex);
                                chartSettingsFilename = noExtName + ".czchs";
                            }
                        }
                    }
    
                    if (!string.IsNullOrEmpty(chartSettingsFilename))
                    {
                        this.chartViewModel.ActiveChartSetting.SaveCopy(chartSettingsFilename);
                    }
                }
            }
        }

        /// <summary>
        /// The Apply of the data display view model to the chart settings.
        /// </summary>
        public void ApplyDataDisplayViewModelToChartSettings()
        {
            // The key names here must match those read back in
            // ApplyChartSettingsToDataDisplayViewModel. SelectedSeriaName is written but not read
            // back by this class.
            this.chartViewModel.ActiveChartSetting.PropertyCollection.Add("TableSelection", this.tableSelection);
            this.chartViewModel.ActiveChartSetting.PropertyCollection.Add("FilterString", this.dataGridViewModel.FilterString);
            this.chartViewModel.ActiveChartSetting.PropertyCollection.Add("Filter", this.dataGridViewModel.DataTableAccessView.Filter);
            this.chartViewModel.ActiveChartSetting.PropertyCollection.Add("SortString", this.dataGridViewModel.DataTableAccessView.Sort);
            this.chartViewModel.ActiveChartSetting.PropertyCollection.Add("XAxisValuesFrom", this.xAxisValue.Value);
            this.chartViewModel.ActiveChartSetting.PropertyCollection.Add("SeriesFrom", this.dataSource);
            this.chartViewModel.ActiveChartSetting.PropertyCollection.Add("SelectedSeriaName", this.chartViewModel.SeriesNamesListItem.Value);
        }
        
        /// <summary>
        /// Creates the new data source.
        /// </summary>
        public void CreateNewDataSource()
        {
            // The wait cursor stays in place until the using block ends, after the rebuild and the
            // grid deselection.
            using (var waitCursor = new OverrideCursor(Cursors.Wait))
            {
                this.IsNewDataSourceCreate = true;
                // The selection is rebuilt from the grid's current cell selection. Columns come
                // from the selected visible column keys. Each table row with at least one selected
                // cell becomes a DataTableItem that holds the row index and the grid's selected
                // column keys.
                this.tableSelection.Clear();
                this.tableSelection.SelectedColumnNames = this.dataGridViewModel.DataTableConfigView.GetSelectedVisibleColumnsKeys();
                for (int i = 0; i < this.dataGridViewModel.DataTableConfigView.Rows.Count; i++)
                {
                    if (this.dataGridViewModel.DataTableConfigView.Rows[i].IsAnyColumnSelected)
                    {
                        string columnsNames = this.dataGridViewModel.DataTableConfigView.Rows[i].SelectedColumnKeys;
                        DataTableItem item = new DataTableItem(i, columnsNames);
                        this.tableSelection.SelectedRows.Add(item);
                    }
                }

                // The grid receives the same selection object so it can mark the charted cells.
                this.dataGridViewModel.ChartTableSelection = this.tableSelection;

                if (this.chartViewModel != null)
                {
                    // Pie and bar geometry are reset to fixed defaults on both the chart view
                    // model and the active plot view model, so a new data source does not inherit
                    // the previous layout.
                    this.chartViewModel.EnableSeriesSettings = true;

                    this.chartViewModel.PieRadius = 100f;
                    this.chartViewModel.PieStartAngle = 0f;
                    this.chartViewModel.PieExplosion = 0f;
                    this.chartViewModel.DonutHoleSize = 10;
                    this.chartViewModel.BarGapFactor = 0f;
                    this.chartViewModel.BarOverlapFactor = 0f;

                    if (this.chartViewModel.ActivePlotViewModel != null)
                    {
                        this.chartViewModel.ActivePlotViewModel.PieStartAngle = 0f;
                        this.chartViewModel.ActivePlotViewModel.PieExplosion = 0f;
                        this.chartViewModel.ActivePlotViewModel.DonutHoleSize = 10;
                        this.chartViewModel.ActivePlotViewModel.PieRadius = 100f;
                        this.chartViewModel.ActivePlotViewModel.BarGapFactor = 0f;
                        this.chartViewModel.ActivePlotViewModel.BarOverlapFactor = 0f;
                    }
                }

                this.UpdateDataSource();
                // The grid's own cell selection is cleared only after it has been copied into
                // tableSelection and the chart rebuilt.
                this.dataGridViewModel.DeselectAll();
            }
        }
        
        /// <summary>
        /// Used to update the data sourc.
        /// </summary>
        /// <param name="setXAxisValue">if set to <c>true</c> sets the x axis value.</param>
        public void UpdateDataSource(bool setXAxisValue = true)
        {
            // The previous X axis entry is kept only when at least one real series existed. A
            // count above 1 means more than the Auto Increment entry, and the kept entry can be
            // reselected after the rebuild.
            MetadataListItem oldXValue = null;
            if (this.xAxisValues != null && this.xAxisValues.Count > 1)
            {
                oldXValue = this.xAxisValue;
            }

            // The lists are cleared and Auto Increment is added again at index 0 with an empty
            // value. Index 0 is therefore always the automatic entry, and real series start at
            // index 1.
            this.dataItems.Clear();
            this.xAxisValues.Clear();
            string str = Localizer.Instance.GetString("ChartDataSourceControl_AutoIncrement", "Auto Increment");
            this.xAxisValues.Add(new MetadataListItem(string.Empty, str));
            this.chartViewModel.SeriesNamesListItems.Clear();

            ChartableObject newChartableData = new ChartableObject();

            // With no selected columns or no selected rows, the chart gets an empty
            // ChartableObject and the method returns early. It does not touch the X axis choice or
            // the sorting columns in that case.
            if ((this.tableSelection.SelectedColumnNames.Count == 0) || (this.tableSelection.SelectedRows.Count == 0))
            {
                this.SelectedDataItems = null;
                this.IsNewDataSourceCreate = true;
                this.ChartableData = newChartableData;
                return;
            }

            Brush brushMultiColor;
            Brush color;

            // Columns grouping builds one series per selected column, in the order of
            // SelectedColumnNames, with one value per selected row.
            if (this.dataSource == ChartSeriesGroupping.Columns)
            {
                if ((this.tableSelection.SelectedColumnNames != null) && (this.tableSelection.SelectedColumnNames.Count > 0))
                {
                    int nRows = 0;
                    for (int s = 0; s < this.tableSelection.SelectedColumnNames.Count; s++)
                    {
                        string columnName = this.tableSelection.SelectedColumnNames[s];
                        int iColumns = this.dataGridViewModel.DataTableAccessView.GetColumnKeys().IndexOf(columnName);
                        string firstRow = string.Empty;
                        string lastRow = string.Empty;
                        DataSeries dataSeries = null;

                        // Plot and Bar charts get a MultipleColorDataSeries with one color per
                        // point. Other chart types get a single color, cloned from the column's
                        // color and made half transparent. The clone keeps the grid column's own
                        // brush unchanged.
                        if ((this.ChartViewModel.SelectedChartType == ChartType.Plot) || (this.ChartViewModel.SelectedChartType == ChartType.Bar))
                        {
                            dataSeries = new MultipleColorDataSeries();
                        }
                        else
                        {
                            dataSeries = new SingleColorDataSeries();
                            (dataSeries as SingleColorDataSeries).Color = this.dataGridViewModel.DataTableConfigView.Columns[columnName].ColumnColor.CloneCurrentValue();
                            (dataSeries as SingleColorDataSeries).Color.Opacity = 0.5;
                        }

                        dataSeries.Key = columnName;
                        dataSeries.Name = this.DataGridViewModel.DataTableConfigView.Columns[columnName].ColumnCaption;
                        dataSeries.UnitFormat = this.DataGridViewModel.DataTableConfigView.Columns[columnName].ColumnUnit;
                        nRows = 0;
                        // Every selected row contributes one value, either the cell or DBNull when
                        // this column is not selected in that row. Values stay aligned by position
                        // across series. For example, with rows 0, 1 and 2 selected but column B
                        // selected only in rows 0 and 2, B's values are [v0, DBNull, v2].
                        foreach (DataTableItem item in this.tableSelection.SelectedRows)
                        {
                            int iRow = item.Row;
                            object rowValue = null;

                            if (this.tableSelection.SelectedRows.ContainsItemWithRowColumnName(iRow, columnName))
                            {
                                if (firstRow.Equals(string.Empty))
                                {
                                    // Row numbers in the range text are 1-based. Table row index 0
                                    // is shown as 1.
                                    firstRow = (iRow + 1).ToString();
                                }

                                lastRow = (iRow + 1).ToString();

                                rowValue = this.dataGridViewModel.DataTableAccessView.GetValue(iRow, iColumns);

                                // add position of the key -> setting of the color for each point in chart
                                if (dataSeries.GetType() == typeof(MultipleColorDataSeries))
                                {
                                    // The point color is picked by the row's position within the
                                    // selection (nRows), not by its table row index. The third
                                    // selected row gets ColorScheme[2] whichever table row it is.
                                    brushMultiColor = new SolidColorBrush(this.DataGridViewModel.DataTableConfigView.ColorScheme[nRows]);

                                    if (brushMultiColor.CanFreeze)
                                    {
                                        // Freezing makes the WPF brush immutable, which lets the
                                        // chart share it without tracking changes.
                                        brushMultiColor.Freeze();
                                    }

                                    (dataSeries as MultipleColorDataSeries).ColorSchema.Add(brushMultiColor);
                                    (dataSeries as MultipleColorDataSeries).CategoryNames.Add(string.Format(CultureInfo.CurrentCulture, "{0}", nRows + 1));
                                }

                                nRows++;
                            }
                            else
                            {
                                // add position of the key -> setting of the color for each point in chart
                                if (dataSeries.GetType() == typeof(MultipleColorDataSeries))
                                {
                                    brushMultiColor = new SolidColorBrush(this.DataGridViewModel.DataTableConfigView.ColorScheme[nRows]);

                                    if (brushMultiColor.CanFreeze)
                                    {
                                        brushMultiColor.Freeze();
                                    }

                                    (dataSeries as MultipleColorDataSeries).ColorSchema.Add(brushMultiColor);
                                    (dataSeries as MultipleColorDataSeries).CategoryNames.Add(null);
                                }

                                rowValue = DBNull.Value;
                                nRows++;
                            }

                            dataSeries.Values.Add(rowValue);
                        }

                        // Adding of the range for chart - format: columnNameFirstRow : columnNameLastRow -  e.g. A1 - A10
                        string columnLetter = this.dataGridViewModel.DataTableConfigView.Columns[columnName].ColumnLetter;
                        // The range text uses the column letter with the first and last selected
                        // row numbers. Continuing the example, it is "B1 - B3". A column with no
                        // selected cell in any row gives "B - B".
                        string rangeMarkUp = columnLetter + firstRow + " - " + columnLetter + lastRow;
                        if (dataSeries != null)
                        {
                            dataSeries.RangeMarkUp = rangeMarkUp;
                            newChartableData.AddDataSeries(dataSeries);
                            // DataItems holds the series itself with the column color. XAxisValues
                            // and the series name list hold key/caption pairs that the XAxisValue
                            // setter and DeleteDataSourceItems match by key.
                            this.dataItems.Add(new MetadataListItem(dataSeries, null, null, this.dataGridViewModel.DataTableConfigView.Columns[columnName].ColumnColor));
                            this.xAxisValues.Add(new MetadataListItem(dataSeries.Key, dataSeries.Name));
                            this.chartViewModel.SeriesNamesListItems.Add(new MetadataListItem(dataSeries.Key, dataSeries.Name));
                            this.chartViewModel.EnableSeriesSettings = true;
                        }
                    }
                }
            }
            else if (this.dataSource == ChartSeriesGroupping.Rows)
            {
                // Rows grouping first decides whether the first selected cell of each row holds a
                // series name. The splitter treats "::" and "!!" separately and drops empty
                // entries, so "::!!A::!!B::!!" splits into A and B.
                bool isHeader = false;
                var listHeader = new List<object>();
                var listHeaderNames = new List<object>();
                List<string> columnSelected = this.tableSelection.SelectedColumnNames;
                object value = null;
                double convertToValue = 0;
                int counterRows = 0;
                string[] splitter = new string[] { "::", "!!" };

                // define what row contains header:
                foreach (DataTableItem item in this.tableSelection.SelectedRows)
                {
                    string[] itemsColumns = item.ColumnsNames.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    if (itemsColumns.Length == 0)
                    {
                        continue;
                    }

                    int iColumns = this.dataGridViewModel.DataTableAccessView.GetColumnKeys().IndexOf(itemsColumns[0]);
                    value = this.dataGridViewModel.DataTableAccessView.GetValue(item.Row, iColumns);
                    // The value's type name is taken before the null test that follows it.
                    string type = value.GetType().ToString();

                    if (value != null && value is string)
                    {
                        // The result is treated as a number unless it is NaN. The first row whose
                        // leading cell is a numeric string ends detection, clears the recorded
                        // header columns and turns header mode off. Non-string values clear the
                        // flag without stopping the loop.
                        convertToValue = ObjectToConverters.ObjectToDouble(value, double.NaN, true);
                        if (!double.IsNaN(convertToValue))
                        {
                            listHeaderNames.Clear();
                            isHeader = false;
                            break;
                        }
                        else
                        {
                            // A textual leading cell becomes that row's series name, and its
                            // column is recorded so the value loop below leaves it out. For
                            // example, leading cells "Sample" and "Control" give two named series.
                            listHeader.Add(value);
                            listHeaderNames.Add(itemsColumns[0]);
                            isHeader = true;
                        }
                    }
                    else
                    {
                        isHeader = false;
                    }
                }

                // The second pass builds one series per selected row, using counterRows as the
                // row's position within the selection.
                counterRows = 0;
                foreach (DataTableItem item1 in this.tableSelection.SelectedRows)
                {
                    // add position of the key -> setting of the color for each point in chart
                    brushMultiColor = new SolidColorBrush(this.DataGridViewModel.DataTableConfigView.ColorScheme[counterRows]);
                    if (brushMultiColor.CanFreeze)
                    {
                        brushMultiColor.Freeze();
                    }

                    DataSeries dataSeries = null;
                    if ((this.ChartViewModel.SelectedChartType == ChartType.Plot) || (this.ChartViewModel.SelectedChartType == ChartType.Bar))
                    {
                        dataSeries = new MultipleColorDataSeries();
                    }
                    else
                    {
                        dataSeries = new SingleColorDataSeries();
                        (dataSeries as SingleColorDataSeries).Color = brushMultiColor.CloneCurrentValue();
                        (dataSeries as SingleColorDataSeries).Color.Opacity = 0.5;
                    }

                    // The key is the zero-based table row index as text. DeleteDataSourceItems
                    // converts it back with Convert.ToInt32 to find the selection entry.
                    dataSeries.Key = item1.Row.ToString();
                    string range = string.Empty;

                    // Adding of the range for chart - format: columnNameFirstRow : columnNameLastRow - e.g. A1 - F1
                    string[] columnNamesValues = item1.ColumnsNames.Split(splitter, StringSplitOptions.RemoveEmptyEntries);                    
                    string firstCalumnsValue = string.Empty;
                    int firstColumnIndex = 0;
                    if (columnNamesValues.Length == 0)
                    {
                        continue;
                    }

                    // The counter is raised before use, so names and header lookups are 1-based by
                    // position. The third selected row is called "Row 3".
                    counterRows++;

                    if (isHeader)
                    {
                        // In header mode a row with a single selected cell holds only its name, so
                        // it produces no series. The counter has already advanced, which keeps
                        // later header names aligned.
                        if (columnNamesValues.Length == 1)
                        {
                            continue;
                        }
                        else if (columnNamesValues.Length > 1 && counterRows - 1 < listHeader.Count)
                        {
                            // The range then starts at the second selected column, because the
                            // first one holds the header text.
                            dataSeries.Name = listHeader[counterRows - 1].ToString();
                            firstCalumnsValue = this.dataGridViewModel.DataTableConfigView.Columns[columnNamesValues[1]].ColumnLetter;
                            firstColumnIndex = 1;
                        }
                    }
                    else
                    {
                        firstCalumnsValue = this.dataGridViewModel.DataTableConfigView.Columns[columnNamesValues[0]].ColumnLetter;
                        string unknown = Localizer.Instance.GetString("SeriesSettingsControl_Row", "Row");
                        dataSeries.Name = unknown + " " + counterRows;
                    }

                    // The range runs from the first data column letter to the last selected column
                    // letter on the same 1-based row. For example, table row index 4 with columns
                    // B to F selected gives "B5 - F5".
                    string secondCalumnsValue = this.dataGridViewModel.DataTableConfigView.Columns[columnNamesValues[columnNamesValues.Length - 1]].ColumnLetter;
                    range = firstCalumnsValue + (item1.Row + 1) + " - " + secondCalumnsValue + (item1.Row + 1);
                    dataSeries.RangeMarkUp = range;

                    firstColumnIndex = 0;
                    // Each non-header selected column adds one slot: the cell value with the
                    // column's color and caption when that cell is selected in this row, otherwise
                    // DBNull with a null color and caption. Every row series therefore has the
                    // same length.
                    for (int i = 0; i < columnSelected.Count; i++)
                    {
                        if (listHeaderNames.Contains(columnSelected[i]))
                        {
                            continue;
                        }

                        int iColumns = this.dataGridViewModel.DataTableAccessView.GetColumnKeys().IndexOf(columnSelected[i]);
                        if (columnNamesValues.Contains(columnSelected[i]))
                        {
                            value = this.dataGridViewModel.DataTableAccessView.GetValue(item1.Row, iColumns);
                            color = this.DataGridViewModel.DataTableConfigView.Columns[columnSelected[i]].ColumnColor;
                            string columnName = this.DataGridViewModel.DataTableConfigView.Columns[columnSelected[i]].ColumnCaption;

                            dataSeries.Values.Add(value);

                            // add position of the key -> setting of the color for each point in chart
                            if (dataSeries.GetType() == typeof(MultipleColorDataSeries))
                            {
                                (dataSeries as MultipleColorDataSeries).ColorSchema.Add(color);
                                (dataSeries as MultipleColorDataSeries).CategoryNames.Add(columnName);
                            }
                        }
                        else
                        {
                            value = DBNull.Value;
                            color = null;
                            string columnName = null;

                            // add position of the key -> setting of the color for each point in chart
                            if (dataSeries.GetType() == typeof(MultipleColorDataSeries))
                            {
                                (dataSeries as MultipleColorDataSeries).ColorSchema.Add(color);
                                (dataSeries as MultipleColorDataSeries).CategoryNames.Add(columnName);
                            }

                            dataSeries.Values.Add(value);
                        }
                    }
                    
                    newChartableData.AddDataSeries(dataSeries);

                    this.dataItems.Add(new MetadataListItem(dataSeries, null, null, brushMultiColor));
                    this.xAxisValues.Add(new MetadataListItem(dataSeries.Key, dataSeries.Name));
                    this.chartViewModel.SeriesNamesListItems.Add(new MetadataListItem(dataSeries.Key, dataSeries.Name));

                    this.chartViewModel.EnableSeriesSettings = true;
                }
            }

            // The selection is cleared because its items point to series from before the rebuild.
            // The grid's chart-driven highlight is cleared with it.
            this.SelectedDataItems = null;
            this.ChartableData = newChartableData;

            this.originalData = (ChartableObject)this.ChartableData.Clone();
            // The chart's sorting column choices are re-initialized from the new series
            // collection.
            this.chartViewModel.InitSortingOrderColumn(this.ChartableData.DataSeriesCollection);

            // With at least two real series and a Histogram, FacetedCombo or Scatter chart, the
            // previous X axis key is reselected if it is still present. Otherwise the first real
            // series is chosen. Every other case falls back to Auto Increment at index 0.
            if (setXAxisValue)
            {
                if (this.xAxisValues.Count > 2)
                {
                    if ((this.chartViewModel.SelectedChartType == ChartType.Histogram) || (this.chartViewModel.SelectedChartType == ChartType.FacetedCombo) || (this.chartViewModel.SelectedChartType == ChartType.Scatter))
                    {
                        if (oldXValue != null)
                        {
                            // If the old key is not found, selectedIndex stays 0 and Auto
                            // Increment is chosen. For example, old key B in [Auto, A, B, C] gives
                            // index 2.
                            int selectedIndex = 0;
                            for (int i = 1; i < this.xAxisValues.Count; i++)
                            {
                                if (this.xAxisValues[i].Value.Equals(oldXValue.Value))
                                {
                                    selectedIndex = i;
                                }
                            }

                            this.XAxisValue = this.xAxisValues[selectedIndex];
                        }
                        else
                        {
                            this.XAxisValue = this.xAxisValues[1];
                        }
                    }
                    else
                    {
                        this.XAxisValue = this.xAxisValues[0];
                    }
                }
                else
                {
                    this.XAxisValue = this.xAxisValues[0];
                }
            }
            else
            {
                // When called with false, as from the ActiveColorScheme handler, the X axis choice
                // is left alone, and only an ActiveColorScheme notification is raised on this view
                // model.
                this.OnPropertyChanged("ActiveColorScheme");
            }
        }

        /// <summary>
        /// Deletes the data source items.
        /// </summary>
        public void DeleteDataSourceItems()
        {
            using (var waitCursor = new OverrideCursor(System.Windows.Input.Cursors.Wait))
            {
                // Before Deleting items
                if (this.selectedDataItems != null)
                {
                    if (this.selectedDataItems.Count > 0)
                    {
                        // The question is a fixed English text, unlike the localized strings used
                        // elsewhere in this class.
                        this.displayText = "Do You really want to delete selected Data Range(s) ?";
                        MessageBoxResult result = ExtendedMessageBox.Show(this.displayText, "Warning", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.No);
                        // Only Yes deletes anything. No and Cancel skip to the rebuild at the end,
                        // which still runs for every answer.
                        if (result == MessageBoxResult.Yes)
                        {
                            // A clone is edited and assigned once at the end, so listeners of
                            // ChartableData see a single change after all removals.
                            ChartableObject newChartableData = (ChartableObject)this.ChartableData.Clone();
                            foreach (MetadataListItem item in this.selectedDataItems)
                            {
                                // remove series from the chart
                                string key = (item.Value as DataSeries).Key;
                                newChartableData.DataSeriesCollection.Remove(key);

                                // remove series from the DataItems
                                this.dataItems.Remove(item);

                                // remove series from the XAxisValues collections
                                MetadataListItem removeSeries = this.xAxisValues.GetAtValue((item.Value as DataSeries).Key);
                                if (removeSeries == this.xAxisValue)
                                {
                                    // If the deleted series was the X axis source, the choice
                                    // falls back to Auto Increment at index 0.
                                    this.XAxisValue = this.xAxisValues[0];
                                }

                                if (removeSeries == this.chartViewModel.SeriesNamesListItem)
                                {
                                    this.ChartViewModel.SelectedSeriaName = string.Empty;
                                }

                                this.xAxisValues.Remove(removeSeries);
                                this.ChartViewModel.SeriesNamesListItems.Remove(removeSeries);

                                // remove series from selection
                                if (this.dataSource == ChartSeriesGroupping.Columns)
                                {
                                    // In Columns grouping the key is a column name. It is removed
                                    // from the selected columns and from every row's ColumnsNames.
                                    if (this.tableSelection.SelectedColumnNames.Contains(key))
                                    {
                                        this.tableSelection.SelectedColumnNames.Remove(key);
                                        string forSearch = "::!!" + key + "::!!";

                                        // check if selected Rows from TableSelection doesn't contains the delete columns
                                        foreach (DataTableItem tableItem in this.tableSelection.SelectedRows)
                                        {
                                            int index = tableItem.ColumnsNames.IndexOf(forSearch);
                                            if (index >= 0)
                                            {
                                                string[] splitter = new string[] { "::", "!!" };
                                                string[] itemsColumns = tableItem.ColumnsNames.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                                                if (itemsColumns.Length == 1)
                                                {
                                                    tableItem.ColumnsNames = string.Empty;
                                                }
                                                else
                                                {
                                                    // Removing 4 + key.Length characters at the match
                                                    // drops the leading "::!!" and the key, and keeps
                                                    // the trailing delimiter. For example,
                                                    // "::!!A::!!B::!!" minus B gives "::!!A::!!". A row
                                                    // whose only column was the key becomes an empty
                                                    // string.
                                                    tableItem.ColumnsNames = tableItem.ColumnsNames.Remove(index, 4 + key.Length);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (this.dataSource == ChartSeriesGroupping.Rows)
                                {
                                    // In Rows grouping the key is the row index text from
                                    // UpdateDataSource. Throughout this class, an int passed to
                                    // Contains or to the indexer of SelectedRows is used as a
                                    // table row number.
                                    int chartRow = Convert.ToInt32(key);
                                    if (this.tableSelection.SelectedRows.Contains(chartRow))
                                    {
                                        DataTableItem row = this.tableSelection.SelectedRows[chartRow];
                                        this.tableSelection.SelectedRows.Remove(row);
                                    }
                                }
                            }

                            this.ChartableData = newChartableData;
                            // The grid's chart-driven highlight is cleared, because the
                            // highlighted series may be gone.
                            this.dataGridViewModel.SelectedSourceDataItemsFromChart = null;
                        }
                    }
                }

                // The rebuild runs for every dialog answer and regenerates DataItems and
                // XAxisValues from the edited selection.
                this.UpdateDataSource();
            }
        }

        /// <summary>
        /// Data source :  Row as series
        /// </summary>
        public void SelectRows()
        {
            using (new OverrideCursor(Cursors.Wait))
            {
                // Assigning DataSource rebuilds the series immediately, so the wait cursor covers
                // the whole rebuild.
                this.DataSource = ChartSeriesGroupping.Rows;
            }
        }

        /// <summary>
        /// Data source :  Column as series
        /// </summary>
        public void SelectColumns()
        {
            using (new OverrideCursor(Cursors.Wait))
            {
                this.DataSource = ChartSeriesGroupping.Columns;
            }
        }

        /// <summary>
        /// Adds the new data source item.
        /// </summary>
        public void AddNewDataSourceItem()
        {
            using (var waitCursor = new OverrideCursor(Cursors.Wait))
            {
                // The grid's current cell selection is merged into the existing selection instead
                // of replacing it. A column is kept if it was already selected or is selected now
                // (Select >= 0), and the result keeps the table's column order.
                List<string> columnSelection = new List<string>();
                DataTableColumnsView cols = this.dataGridViewModel.DataTableConfigView.Columns;
                this.dataGridViewModel.DataTableConfigView.GetSelectedVisibleColumnsKeys();
                for (int i = 0; i < cols.Count; i++)
                {
                    if (this.tableSelection.SelectedColumnNames.Contains(cols[i].ColumnName))
                    {
                        columnSelection.Add(cols[i].ColumnName);
                    }
                    else if (cols[i].Select >= 0)
                    {
                        columnSelection.Add(cols[i].ColumnName);
                    }
                }

                this.tableSelection.SelectedColumnNames = columnSelection;

                DataTableRowsView rows = this.dataGridViewModel.DataTableConfigView.Rows;
                CellSelection oldRows = this.tableSelection.SelectedRows;
                List<string> columnsList = new List<string>();
                List<int> sortedRows = new List<int>();
                for (int i = 0; i < rows.Count; i++)
                {
                    // Rows that are already selected get any newly selected column keys appended.
                    // Rows that are new are added with the grid's selected keys.
                    if (rows[i].IsAnyColumnSelected)
                    {
                        if (oldRows.Contains(i))
                        {
                            columnsList = rows[i].GetSelectedColumns();
                            string[] columnsName = oldRows[i].ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                            for (int j = 0; j < columnsList.Count; j++)
                            {
                                if (!columnsName.Contains(columnsList[j]))
                                {
                                    oldRows[i].ColumnsNames = oldRows[i].ColumnsNames + columnsList[j] + "::!!";
                                }
                            }
                        }
                        else
                        {
                            DataTableItem item = new DataTableItem(i, rows[i].SelectedColumnKeys);
                            this.tableSelection.SelectedRows.Add(item);
                        }
                    }
                }

                // oldRows is the same collection as tableSelection.SelectedRows, so rows added
                // above are normalized too. Each row's string is rewritten to hold only selected
                // columns, in column order. For example, columns [A, B, C] and "::!!C::!!A::!!"
                // become "::!!A::!!C::!!".
                foreach (DataTableItem item in oldRows)
                {
                    sortedRows.Add(item.Row);
                    string forSearch = "::!!";
                    string[] rowsColumns = item.ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < columnSelection.Count; i++)
                    {
                        if (rowsColumns.Contains(columnSelection[i]))
                        {
                            forSearch = forSearch + columnSelection[i] + "::!!";
                        }
                    }

                    item.ColumnsNames = forSearch;
                }

                // Row numbers are sorted and the entries fetched by row number, so SelectedRows
                // ends up in ascending table order. UpdateDataSource relies on that order for
                // first/last row numbers and for series order.
                sortedRows.Sort();
                CellSelection tempSelection = new CellSelection();
                for (int i = 0; i < sortedRows.Count; i++)
                {
                    tempSelection.Add(this.tableSelection.SelectedRows[sortedRows[i]]);
                }

                this.tableSelection.SelectedRows = tempSelection;
                this.dataGridViewModel.ChartTableSelection = this.tableSelection;
                this.UpdateDataSource();
                this.dataGridViewModel.DeselectAll();
            }
        }

        /// <summary>
        /// Edits the data source item.
        /// </summary>
        /// <param name="newRange">The new range.</param>
        /// <param name="index">The index.</param>
        /// <returns>New Range</returns>
        public string EditDataSourceItem(string newRange, int index)
        {
            using (var waitCursor = new OverrideCursor(Cursors.Wait))
            {
                // A negative index means no data item is selected. An empty string is returned and
                // nothing changes.
                if (index < 0)
                {
                    return string.Empty;
                }

                DataTableColumnsView columns = this.dataGridViewModel.DataTableConfigView.Columns;
                string oldRange = (this.dataItems[index].Value as DataSeries).RangeMarkUp;
                // Empty input keeps the old range. If either the old or the new range fails to
                // parse in CalculateDataRange, the old range is returned and the selection stays
                // untouched.
                if (newRange.Length == 0)
                {
                    return oldRange;
                }

                oldRange = oldRange.Trim();
                string oldFirstColumnKey = string.Empty;
                string oldSecondColumnKey = string.Empty;
                int oldFirstIntValue = -1;
                int oldSecondIntValue = -1;
                int valuesType = this.CalculateDataRange(oldRange, out oldFirstColumnKey, out oldSecondColumnKey, out oldFirstIntValue, out oldSecondIntValue);
                if (valuesType == 0)
                {
                    return oldRange;
                }

                newRange = newRange.Trim();
                string newFirstColumnKey = string.Empty;
                string newSecondColumnKey = string.Empty;
                int newFirstIntValue = -1;
                int newSecondIntValue = -1;
                valuesType = this.CalculateDataRange(newRange, out newFirstColumnKey, out newSecondColumnKey, out newFirstIntValue, out newSecondIntValue);
                if (valuesType == 0)
                {
                    return oldRange;
                }

                // remove all old range values from table selection
                if (this.dataSource == ChartSeriesGroupping.Columns)
                {
                    this.tableSelection.SelectedColumnNames.Remove(oldFirstColumnKey);

                    List<int> removeRows = new List<int>();
                    foreach (DataTableItem item in this.tableSelection.SelectedRows)
                    {
                        string[] itemsColumns = item.ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                        if (itemsColumns.Length == 1 && itemsColumns[0].Equals(oldFirstColumnKey))
                        {
                            removeRows.Add(item.Row);
                        }
                        else if (itemsColumns.Length > 1 && itemsColumns.Contains(oldFirstColumnKey))
                        {
                            int i = item.ColumnsNames.IndexOf("::!!" + oldFirstColumnKey + "::!!");
                            if (i >= 0)
                            {
                                item.ColumnsNames = item.ColumnsNames.Remove(i, 4 + oldFirstColumnKey.Length);
                            }
                        }
                    }

                    for (int i = 0; i < removeRows.Count; i++)
                    {
                        if (this.tableSelection.SelectedRows.Contains(removeRows[i]))
                        {
                            this.tableSelection.SelectedRows.Remove(removeRows[i]);
                        }
                    }
                }
                else if (this.dataSource == ChartSeriesGroupping.Rows)
                {
                    // In Rows grouping the parsed row number is 1-based, so 1 is subtracted to
                    // reach the table row. After removing the row, any of its columns that no
                    // remaining row still uses is dropped from the selected columns.
                    string[] itemsColumns = this.tableSelection.SelectedRows[oldFirstIntValue - 1].ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                    this.tableSelection.SelectedRows.Remove(oldFirstIntValue - 1);

                    bool remove = false;
                    for (int i = 0; i < itemsColumns.Length; i++)
                    {
                        remove = false;
                        foreach (DataTableItem item in this.tableSelection.SelectedRows)
                        {
                            if (item.ColumnsNames.IndexOf("::!!" + itemsColumns[i] + "::!!") >= 0)
                            {
                                remove = true;
                                break;
                            }
                        }

                        if (!remove)
                        {
                            this.tableSelection.SelectedColumnNames.Remove(itemsColumns[i]);
                        }
                    }
                }

                bool isSelection = false;
                string additionalRange = string.Empty;
                List<string> newColumnsSelection = new List<string>();
                if (this.dataSource == ChartSeriesGroupping.Columns)
                {
                    // The new column is inserted in table column order among those already
                    // selected.
                    if (!this.tableSelection.SelectedColumnNames.Contains(newFirstColumnKey))
                    {
                        for (int i = 0; i < columns.Count; i++)
                        {
                            if (columns[i].ColumnName.Equals(newFirstColumnKey) || this.tableSelection.SelectedColumnNames.Contains(columns[i].ColumnName))
                            {
                                newColumnsSelection.Add(columns[i].ColumnName);
                            }
                        }

                        this.tableSelection.SelectedColumnNames = newColumnsSelection;
                    }

                    // Rows from newFirstIntValue − 1 to newSecondIntValue − 1 receive the new
                    // column. For example, "C2 - C4" covers table rows 1, 2 and 3. New rows start
                    // with the bare key, which the normalization pass below wraps in delimiters.
                    for (int i = newFirstIntValue - 1; i < newSecondIntValue; i++)
                    {
                        if (!this.tableSelection.SelectedRows.Contains(i))
                        {
                            DataTableItem item = new DataTableItem(i, newFirstColumnKey);
                            this.tableSelection.SelectedRows.Add(item);
                        }
                        else
                        {
                            string[] itemsColumns = this.tableSelection.SelectedRows[i].ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                            if (!itemsColumns.Contains(newFirstColumnKey))
                            {
                                this.tableSelection.SelectedRows[i].ColumnsNames = this.tableSelection.SelectedRows[i].ColumnsNames + newFirstColumnKey + "::!!";
                            }
                        }
                    }
                }
                else if (this.dataSource == ChartSeriesGroupping.Rows)
                {
                    // Walking columns in table order selects every column from the first key to
                    // the second key. This builds a delimited list such as "::!!B::!!C::!!D::!!"
                    // for "B3 - D3" and keeps other already-selected columns. The loop expects the
                    // first key to come earlier in the table, as CalculateDataRange returns them.
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i].ColumnName.Equals(newFirstColumnKey))
                        {
                            isSelection = !newFirstColumnKey.Equals(newSecondColumnKey);
                            newColumnsSelection.Add(columns[i].ColumnName);
                            additionalRange = "::!!" + columns[i].ColumnName;
                        }
                        else if (columns[i].ColumnName.Equals(newSecondColumnKey))
                        {
                            newColumnsSelection.Add(columns[i].ColumnName);
                            additionalRange = additionalRange + "::!!" + columns[i].ColumnName;
                            isSelection = false;
                        }
                        else if (isSelection)
                        {
                            newColumnsSelection.Add(columns[i].ColumnName);
                            additionalRange = additionalRange + "::!!" + columns[i].ColumnName;
                        }
                        else if (this.tableSelection.SelectedColumnNames.Contains(columns[i].ColumnName))
                        {
                            newColumnsSelection.Add(columns[i].ColumnName);
                        }
                    }

                    additionalRange = additionalRange + "::!!";

                    this.tableSelection.SelectedColumnNames = newColumnsSelection;

                    // The row is added with its new column list, or an existing row gets only the
                    // columns it lacks appended.
                    if (!this.tableSelection.SelectedRows.Contains(newFirstIntValue - 1))
                    {
                        DataTableItem item = new DataTableItem(newFirstIntValue - 1, additionalRange);
                        this.tableSelection.SelectedRows.Add(item);
                    }
                    else
                    {
                        string[] itemsColumns = additionalRange.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                        string[] rowColumns = this.tableSelection.SelectedRows[newFirstIntValue - 1].ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < itemsColumns.Length; i++)
                        {
                            if (!rowColumns.Contains(itemsColumns[i]))
                            {
                                this.tableSelection.SelectedRows[newFirstIntValue - 1].ColumnsNames = this.tableSelection.SelectedRows[newFirstIntValue - 1].ColumnsNames + itemsColumns[i] + "::!!";
                            }
                        }
                    }
                }

                // This pass is the same normalization as in AddNewDataSourceItem: strings are
                // rewritten in selected-column order and rows are reordered by row number before
                // the grid and chart are updated.
                CellSelection oldRows = this.tableSelection.SelectedRows;
                string columnsList = string.Empty;
                List<int> sortedRows = new List<int>();
                newColumnsSelection = this.tableSelection.SelectedColumnNames;
                foreach (DataTableItem item in oldRows)
                {
                    sortedRows.Add(item.Row);
                    columnsList = "::!!";
                    string[] rowsColumns = item.ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < newColumnsSelection.Count; i++)
                    {
                        if (rowsColumns.Contains(newColumnsSelection[i]))
                        {
                            columnsList = columnsList + newColumnsSelection[i] + "::!!";
                        }
                    }

                    item.ColumnsNames = columnsList;
                }

                sortedRows.Sort();
                CellSelection tempSelection = new CellSelection();
                for (int i = 0; i < sortedRows.Count; i++)
                {
                    tempSelection.Add(this.tableSelection.SelectedRows[sortedRows[i]]);
                }

                this.tableSelection.SelectedRows = tempSelection;
                this.dataGridViewModel.ChartTableSelection = this.tableSelection;
                this.UpdateDataSource();
                this.dataGridViewModel.DeselectAll();

                // The trimmed text the user typed is returned, not a reformatted range.
                return newRange;
            }
        }

        /// <summary>
        /// Clears the table selection.
        /// </summary>
        public void ClearTableSelection()
        {
            if (this.dataGridViewModel.ChartTableSelection != null)
            {
                // The grid's selection object is usually the same instance as tableSelection, so
                // clearing it also empties the selection this view model builds series from.
                this.dataGridViewModel.ChartTableSelection.Clear();
            }
        }

        /// <summary>
        /// Selects all.
        /// </summary>
        public void SelectAll()
        {
            this.tableSelection.Clear();
            // The whole table is marked as selected before the keys are read. Unlike
            // CreateNewDataSource, every table row is added, including rows with no selected cell.
            this.dataGridViewModel.SelectAllTable = true;
            this.tableSelection.SelectedColumnNames = this.dataGridViewModel.DataTableConfigView.GetSelectedVisibleColumnsKeys();
            for (int i = 0; i < this.dataGridViewModel.DataTableConfigView.Rows.Count; i++)
            {
                string columnsNames = this.dataGridViewModel.DataTableConfigView.Rows[i].SelectedColumnKeys;
                DataTableItem item = new DataTableItem(i, columnsNames);
                this.tableSelection.SelectedRows.Add(item);
            }

            this.dataGridViewModel.ChartTableSelection = this.tableSelection;

            this.UpdateDataSource();
            this.dataGridViewModel.DeselectAll();
        }

        /// <summary>
        /// Adds the selection range.
        /// </summary>
        /// <param name="newRange">The new range.</param>
        /// <returns>Value indicate if the RangeMarkUp is correct.</returns>
        public bool AddSelectionRange(string newRange)
        {
            DataTableColumnsView columns = this.dataGridViewModel.DataTableConfigView.Columns;
            newRange = newRange.Trim();
            string firstColumnKey = string.Empty;
            string secondColumnKey = string.Empty;
            int firstError = -1;
            int secondError = -1;
            // firstError and secondError receive the 1-based row numbers found by
            // CalculateDataRange. False is returned only when the text cannot be parsed as a
            // range.
            int valuesType = this.CalculateDataRange(newRange, out firstColumnKey, out secondColumnKey, out firstError, out secondError);
            if (valuesType == 0)
            {
                return false;
            }

            bool isSelection = false;
            string[] splitter;
            string additionalRange = string.Empty;
            List<string> columnSelection = new List<string>();                
            // The steps below add the range without removing anything, in the same way as the
            // second half of EditDataSourceItem. Columns grouping inserts the column and extends
            // the rows, and Rows grouping adds the column span to a single row.
            if (this.dataSource == ChartSeriesGroupping.Columns)
            {
                if (!this.tableSelection.SelectedColumnNames.Contains(firstColumnKey))
                {
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i].ColumnName.Equals(firstColumnKey) || this.tableSelection.SelectedColumnNames.Contains(columns[i].ColumnName))
                        {
                            columnSelection.Add(columns[i].ColumnName);
                        }
                    }

                    this.tableSelection.SelectedColumnNames = columnSelection;
                }

                for (int i = firstError - 1; i < secondError; i++)
                {
                    if (!this.tableSelection.SelectedRows.Contains(i))
                    {
                        DataTableItem item = new DataTableItem(i, firstColumnKey);
                        this.tableSelection.SelectedRows.Add(item);
                    }
                    else
                    {
                        splitter = this.tableSelection.SelectedRows[i].ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                        if (!splitter.Contains(firstColumnKey))
                        {
                            this.tableSelection.SelectedRows[i].ColumnsNames = this.tableSelection.SelectedRows[i].ColumnsNames + firstColumnKey + "::!!";
                        }
                    }
                }
            }
            else if (this.dataSource == ChartSeriesGroupping.Rows)
            {
                for (int i = 0; i < columns.Count; i++)
                {
                    if (columns[i].ColumnName.Equals(firstColumnKey))
                    {
                        isSelection = !firstColumnKey.Equals(secondColumnKey);
                        columnSelection.Add(columns[i].ColumnName);
                        additionalRange = "::!!" + columns[i].ColumnName;
                    }
                    else if (columns[i].ColumnName.Equals(secondColumnKey))
                    {
                        columnSelection.Add(columns[i].ColumnName);
                        additionalRange = additionalRange + "::!!" + columns[i].ColumnName;
                        isSelection = false;
                    }
                    else if (isSelection)
                    {
                        columnSelection.Add(columns[i].ColumnName);
                        additionalRange = additionalRange + "::!!" + columns[i].ColumnName;
                    }
                    else if (this.tableSelection.SelectedColumnNames.Contains(columns[i].ColumnName))
                    {
                        columnSelection.Add(columns[i].ColumnName);
                    }
                }

                additionalRange = additionalRange + "::!!";
                this.tableSelection.SelectedColumnNames = columnSelection;

                if (!this.tableSelection.SelectedRows.Contains(firstError - 1))
                {
                    DataTableItem item = new DataTableItem(firstError - 1, additionalRange);
                    this.tableSelection.SelectedRows.Add(item);
                }
                else
                {
                    splitter = additionalRange.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                    string[] rowColumns = this.tableSelection.SelectedRows[firstError - 1].ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < splitter.Length; i++)
                    {
                        if (!rowColumns.Contains(splitter[i]))
                        {
                            this.tableSelection.SelectedRows[firstError - 1].ColumnsNames = this.tableSelection.SelectedRows[firstError - 1].ColumnsNames + splitter[i] + "::!!";
                        }
                    }
                }
            }

            // Normalization wraps bare keys in "::!!" delimiters, orders each row's columns like
            // the selected columns, and sorts rows by number. UpdateDataSource expects this form.
            CellSelection oldRows = this.tableSelection.SelectedRows;
            string tempString = string.Empty;
            List<int> sortedRows = new List<int>();
            columnSelection = this.tableSelection.SelectedColumnNames;
            foreach (DataTableItem item in oldRows)
            {
                sortedRows.Add(item.Row);
                tempString = "::!!";
                splitter = item.ColumnsNames.Split(new string[] { "::!!" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < columnSelection.Count; i++)
                {
                    if (splitter.Contains(columnSelection[i]))
                    {
                        tempString = tempString + columnSelection[i] + "::!!";
                    }
                }

                item.ColumnsNames = tempString;
            }

            sortedRows.Sort();
            CellSelection tempSelection = new CellSelection();
            for (int i = 0; i < sortedRows.Count; i++)
            {
                tempSelection.Add(this.tableSelection.SelectedRows[sortedRows[i]]);
            }

            this.tableSelection.SelectedRows = tempSelection;
            this.dataGridViewModel.ChartTableSelection = this.tableSelection;
            this.UpdateDataSource();
            this.dataGridViewModel.DeselectAll();
            return true;
        }

        /// <summary>
        /// Calculates the data range.
        /// </summary>
        /// <param name="rangeMarkUp">The range mark up.</param>
        /// <param name="firstColumnKey">First key of the column.</param>
        /// <param name="secondColumnKey">Second key of the column.</param>
        /// <param name="firstNumberValue">First number value.</param>
        /// <param name="secondNumberValue">Second number value.</param>
        /// <returns>The Value Types (0 - error or value is not found in the table), (1 - correct range)</returns>
        private int CalculateDataRange(string rangeMarkUp, out string firstColumnKey, out string secondColumnKey, out int firstNumberValue, out int secondNumberValue)
        {
            // A range has the form "letters digits - letters digits". Text is split at the first
            // '-'. Letters on each side become the column letter, which is upper-cased, and digits
            // become the row number. Other characters are ignored, so "a 1 - a 10" reads like "A1
            // - A10".
            rangeMarkUp = rangeMarkUp.Trim();
            int maxRows = this.dataGridViewModel.DataTableConfigView.Rows.Count;
            DataTableColumnsView columns = this.dataGridViewModel.DataTableConfigView.Columns;

            string tempFirstColumnKey = string.Empty;
            string tempSecondColumnKey = string.Empty;
            string firstNumberValueS = string.Empty;
            string secondNumberValueS = string.Empty;
            bool isSettingColumnKey = false;
            firstColumnKey = string.Empty;
            secondColumnKey = string.Empty;
            firstNumberValue = -1;
            secondNumberValue = -1;

            int splitterIndex = rangeMarkUp.IndexOf('-');
            if (splitterIndex < 0)
            {
                return 0; // error
            }

            string firstRangeName = rangeMarkUp.Substring(0, splitterIndex).Trim();
            for (int i = 0; i < firstRangeName.Length; i++)
            {
                if (char.IsLetter(firstRangeName[i]))
                {
                    tempFirstColumnKey += firstRangeName[i];
                }
                else if (char.IsDigit(firstRangeName[i]))
                {
                    firstNumberValueS += firstRangeName[i];
                }
            }

            string secondRangeName = rangeMarkUp.Substring(splitterIndex + 1).Trim();
            for (int i = 0; i < secondRangeName.Length; i++)
            {
                if (char.IsLetter(secondRangeName[i]))
                {
                    tempSecondColumnKey += secondRangeName[i];
                }
                else if (char.IsDigit(secondRangeName[i]))
                {
                    secondNumberValueS += secondRangeName[i];
                }
            }

            tempFirstColumnKey = tempFirstColumnKey.ToUpper();
            tempSecondColumnKey = tempSecondColumnKey.ToUpper();
            // An empty digit string makes Convert.ToInt32 throw, and a number above the table's
            // row count is rejected. Both cases leave -1.
            try
            {
                firstNumberValue = Convert.ToInt32(firstNumberValueS);
                if (firstNumberValue > maxRows)
                {
                    firstNumberValue = -1;
                }
            }
            catch
            {
                firstNumberValue = -1;
            }

            try
            {
                secondNumberValue = Convert.ToInt32(secondNumberValueS);
                if (secondNumberValue > maxRows)
                {
                    secondNumberValue = -1;
                }
            }
            catch
            {
                secondNumberValue = -1;
            }

            // The range is rejected when either row number is missing or not positive.
            if (firstNumberValue <= 0 || secondNumberValue <= 0)
            {
                return 0; // error
            }

            // In Rows grouping a series is a single row, so both ends must name the same row. "B3
            // - D3" passes and "B3 - D4" fails.
            if (this.dataSource == ChartSeriesGroupping.Rows && firstNumberValue != secondNumberValue)
            {
                return 0; // error
            }

            // In Columns grouping a series is a single column, so both letters must match. The row
            // numbers are then ordered, so "A10 - A1" yields 1 and 10.
            if (this.dataSource == ChartSeriesGroupping.Columns)
            {
                if (!tempFirstColumnKey.Equals(tempSecondColumnKey))
                {
                    return 0; // error
                }

                int max = Math.Max(firstNumberValue, secondNumberValue);
                int min = Math.Min(firstNumberValue, secondNumberValue);
                firstNumberValue = min;
                secondNumberValue = max;
            }

            // calculate key columns
            isSettingColumnKey = false;
            // With equal letters, both keys are the matching column's name. With different
            // letters, the first matching column in table order becomes firstColumnKey and the
            // next match becomes secondColumnKey, so "D3 - B3" returns B then D.
            for (int i = 0; i < columns.Count; i++)
            {
                if (tempFirstColumnKey.Equals(tempSecondColumnKey))
                {
                    if (columns[i].ColumnLetter.Equals(tempFirstColumnKey))
                    {
                        firstColumnKey = columns[i].ColumnName;
                        secondColumnKey = columns[i].ColumnName;
                        break;
                    }
                }
                else
                {
                    if (!isSettingColumnKey && (columns[i].ColumnLetter.Equals(tempFirstColumnKey) || columns[i].ColumnLetter.Equals(tempSecondColumnKey)))
                    {
                        firstColumnKey = columns[i].ColumnName;
                        isSettingColumnKey = true;
                        continue;
                    }
                }

                if (isSettingColumnKey)
                {
                    if (columns[i].ColumnLetter.Equals(tempFirstColumnKey) || columns[i].ColumnLetter.Equals(tempSecondColumnKey))
                    {
                        secondColumnKey = columns[i].ColumnName;
                        break;
                    }
                }
            }

            // A letter that matches no column leaves a key empty, and the range is rejected.
            if (firstColumnKey.Length <= 0 || secondColumnKey.Length <= 0)
            {
                return 0; // error
            }

            return 1; // correct data range
        }
        
        /// <summary>
        /// Attaches its own child View models to the the data display view model
        /// </summary>
        /// <param name="cvm">The chart view model.</param>
        /// <param name="dvm">The data grid view model</param>
        public void AttachChildViewModels(ChartViewModel cvm, DataGridViewModel dvm)
        {
            // The handler is removed with a new delegate instance. This works because C# delegates
            // with the same target and method compare equal.
            this.chartViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.ChartViewModel_PropertyChanged);
            this.chartViewModel = cvm;
            this.chartViewModel.PropertyChanged += new PropertyChangedEventHandler(this.ChartViewModel_PropertyChanged);

            this.dataGridViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.DataGridViewModel_PropertyChanged);
            this.dataGridViewModel = dvm;
            this.dataGridViewModel.PropertyChanged += new PropertyChangedEventHandler(this.DataGridViewModel_PropertyChanged);
            // The new grid's column and row collections and each existing column are hooked. This
            // lets caption changes, column removals and row deletions update the selection and the
            // chart.
            this.dataGridViewModel.DataTableConfigView.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Columns_CollectionChanged);

            DataTableColumnsView columns = this.dataGridViewModel.DataTableConfigView.Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].PropertyChanged += new PropertyChangedEventHandler(this.DataTableColumnView_PropertyChanged);
            }

            this.dataGridViewModel.DataTableConfigView.Rows.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Rows_CollectionChanged);

            // A zero-pixel height collapses the X axis selector row, which Plot and Bar charts do
            // not use.
            if ((this.chartViewModel.SelectedChartType == ChartType.Plot) || (this.chartViewModel.SelectedChartType == ChartType.Bar))
            {
                this.RowXAxisValueHeight = new GridLength(0.0, GridUnitType.Pixel);
            }
        }

        /// <summary>   Gets the image of chart for report. </summary>
        ///
        /// <param name="chartImageFilePath">   Full pathname of the chart image file. </param>
        public void GetImageOfChartForReport(string chartImageFilePath)
        {
            this.reportChartImageFilePath = chartImageFilePath;
            
            // Any earlier image at the path is deleted first, so a file found there afterwards
            // comes from the new render.
            if (File.Exists(this.reportChartImageFilePath))
            {
                File.Delete(this.reportChartImageFilePath);
            }

            // No property of this class is named PrintChartImageForReport. The notification acts
            // as a signal to listeners to produce the image at ReportChartImageFilePath.
            OnPropertyChanged("PrintChartImageForReport");         
        }
        #endregion methods

        #region OverrideMethods
        /// <summary>
        /// The method that is called when the data is changed in the viewer model.
        /// </summary>
        /// <param name="oldData">The old data object.</param>
        /// <param name="newData">The new new data object.</param>
        protected override void OnDataChanged(object oldData, object newData)
        {
            // The exact-type test means only a TableDocument itself, not a subclass, is wired up.
            // Any other data leaves the grid unchanged.
            if (newData != null && newData.GetType() == typeof(TableDocument))
            {
                TableDocument tableDocument = newData as TableDocument;
                // The Modified subscription keeps tableWasModified current. Save reads that flag
                // to decide whether settings may be written.
                tableDocument.Modified += new EventHandler<EventArgs>(this.Table_Modified);

                // The grid receives the data before its config view is used, because the hooks
                // below attach to that view's columns and rows.
                this.dataGridViewModel.Data = newData;

                this.dataGridViewModel.DataTableConfigView.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Columns_CollectionChanged);
                DataTableColumnsView columns = this.dataGridViewModel.DataTableConfigView.Columns;
                for (int i = 0; i < columns.Count; i++)
                {
                    columns[i].PropertyChanged += new PropertyChangedEventHandler(this.DataTableColumnView_PropertyChanged);
                }

                this.dataGridViewModel.DataTableConfigView.Rows.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Rows_CollectionChanged);

                if (this.chartViewModel.SelectedChartType == ChartType.Plot || this.chartViewModel.SelectedChartType == ChartType.Bar)
                {
                    this.RowXAxisValueHeight = new GridLength(0, GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// convenience method for handling closed docs
        /// Override this to perform custom behaviors when the viewer closes it's document.
        /// </summary>
        protected override void OnDocumentClosed()
        {
            base.OnDocumentClosed();

            // Settings are saved before handlers are detached. With an empty ChartConfigFileName,
            // Save derives the name from the data file.
            this.Save(this.chartConfigFileName);

            if (this.dataGridViewModel != null && this.dataGridViewModel.Data != null && this.dataGridViewModel.Data.GetType() == typeof(TableDocument))
            {
                TableDocument tableDocument = this.dataGridViewModel.Data as TableDocument;
                tableDocument.Modified -= this.Table_Modified;

                if (this.chartViewModel != null)
                {
                    this.chartViewModel.PropertyChanged -= this.ChartViewModel_PropertyChanged;
                    this.chartViewModel.DisposeViewModel();
                }

                this.dataGridViewModel.PropertyChanged -= this.DataGridViewModel_PropertyChanged;

                // The column and row handlers are detached only when the config view and its
                // columns exist. The grid view model is disposed inside that same check.
                if (this.dataGridViewModel.DataTableConfigView != null && this.dataGridViewModel.DataTableConfigView.Columns != null)
                {
                    this.dataGridViewModel.DataTableConfigView.Columns.CollectionChanged -= this.Columns_CollectionChanged;
                    DataTableColumnsView columns = this.dataGridViewModel.DataTableConfigView.Columns;
                    for (int i = 0; i < columns.Count; i++)
                    {
                        columns[i].PropertyChanged -= this.DataTableColumnView_PropertyChanged;
                    }

                    this.dataGridViewModel.DataTableConfigView.Rows.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.Rows_CollectionChanged);
                    this.dataGridViewModel.DisposeViewModel();
                }
            }
        }

        /// <summary>
        /// Called when the document is saving.
        /// </summary>
        /// <param name="e">The <see cref="Zenlelio.Micro.Document.DocumentSaveEventArgs"/> instance containing the event data.</param>
        protected override void OnDocumentSaving(DocumentSaveEventArgs e)
        {
            base.OnDocumentSaving(e);

            using (new OverrideCursor(Cursors.Arrow))
            {
                // An active filter triggers a warning before saving, with Yes as the default
                // answer. Only No cancels the save, through the event arguments. The arrow cursor
                // replaces any wait cursor while the dialog is open.
                if (!string.IsNullOrEmpty(this.dataGridViewModel.FilterString))
                {
                    string text = Localizer.Instance.GetString("TableDocument_FilterDataWarning", "Saving of the filtered table will lead to the loss of the data. Are you sure that you want to continue?");
                    string caption = Localizer.Instance.GetString("UserInformationType_Warning", "Warning");
                    MessageBoxResult result = ExtendedMessageBox.Show(text, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);
                    if (result.Equals(MessageBoxResult.No))
                    {
                        e.Cancel = true;
                    }
                }
            }
        }
        #endregion OverrideMethods

        #region Events
        /// <summary>
        /// Table Modified event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">contains the event data.</param>
        private void Table_Modified(object sender, EventArgs e)
        {
            var tableDocument = sender as TableDocument;
            // The flag mirrors the document's IsModified on every Modified event, so it falls back
            // to false once the document reports it is no longer modified.
            tableWasModified = tableDocument.IsModified;
        }

        /// <summary>
        /// The PropertyChanged event for data grid view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">contains the event data.</param>
        private void DataGridViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Sort") || e.PropertyName.Equals("Filter") || e.PropertyName.Equals("Visible") || e.PropertyName.Equals("SetNewValue") || e.PropertyName.Equals("DataTable"))
            {
                // A filter change discards the whole chart selection. The rebuild below then
                // yields an empty chart until new cells are chosen.
                if (e.PropertyName.Equals("Filter") && this.dataGridViewModel.ChartTableSelection != null)
                {    
                    // need to be not deleted
                    this.tableSelection.Clear();
                    this.dataGridViewModel.ChartTableSelection = this.tableSelection;
                }

                if (e.PropertyName.Equals("Filter") || e.PropertyName.Equals("Sort"))
                {
                    // Filter and sort changes mark the active setting as modified, so Save writes
                    // a settings file for them.
                    if (this.chartViewModel.ActiveChartSetting != null)
                    {
                        this.chartViewModel.ActiveChartSetting.IsModified = true;
                    }
                }

                this.UpdateDataSource();
            }
        }

        /// <summary>
        /// Called when the Selected Data Items changed.
        /// </summary>
        private void CalculateSelectedKeyItem()
        {
            // Null or empty clears the grid's chart-driven highlight.
            if (this.selectedDataItems == null || this.selectedDataItems.Count == 0)
            {
                this.dataGridViewModel.SelectedSourceDataItemsFromChart = null;
                return;
            }

            List<string> keyColumns = new List<string>();
            foreach (MetadataListItem item in this.selectedDataItems)
            {
                // The keys are column names in Columns grouping and row index texts in Rows
                // grouping, as set by UpdateDataSource.
                keyColumns.Add((item.Value as DataSeries).Key);
            }

            this.dataGridViewModel.SelectedSourceDataItemsFromChart = keyColumns;
        }

        /// <summary>
        /// The DataTableColumnView PropertyChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">contains the event data.</param>
        private void DataTableColumnView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Columns grouping keys series by column name. A renamed caption updates the
            // matching series name directly, without a rebuild, and raises SeriesName.
            if (this.dataSource == ChartSeriesGroupping.Columns && e.PropertyName.Equals("ColumnCaption") && this.chartableData != null)
            {
                DataTableColumnView changedColumn = sender as DataTableColumnView;
                DataSeriesCollection dataSeries = this.chartableData.GetDataSeriesCollection();
                for (int i = 0; i < dataSeries.Count; i++)
                {
                    if (dataSeries[i].Key.Equals(changedColumn.ColumnName))
                    {
                        dataSeries[i].Name = changedColumn.ColumnCaption;
                        this.OnPropertyChanged("SeriesName");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The Rows CollectionChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">contains the event data.</param>
        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // The removed row's index comes from OldStartingIndex. If that row was selected,
                // its entry is dropped from the selection.
                int deletedRow = e.OldStartingIndex;
                if (this.tableSelection.SelectedRows.Contains(deletedRow))
                {
                    this.tableSelection.SelectedRows.Remove(this.tableSelection.SelectedRows[deletedRow]);
                }

                List<DataTableItem> itemsTochangeIndex = new List<DataTableItem>();
                foreach (DataTableItem item in this.tableSelection.SelectedRows)
                {
                    // Entries after the deleted row are removed and added again with Row − 1. For
                    // example, deleting row 3 from a selection of rows 2, 3 and 5 leaves rows 2
                    // and 4. Other collection actions are ignored.
                    if (item.Row > deletedRow)
                    {
                        itemsTochangeIndex.Add(item);
                    }
                }

                for (int i = 0; i < itemsTochangeIndex.Count; i++)
                {
                    this.tableSelection.SelectedRows.Remove(itemsTochangeIndex[i]);
                }
                
                for (int i = 0; i < itemsTochangeIndex.Count; i++)
                {
                    int newRowIndex = itemsTochangeIndex[i].Row - 1;
                    this.tableSelection.SelectedRows.Add(new DataTableItem(newRowIndex, itemsTochangeIndex[i].ColumnsNames));
                }

                this.UpdateDataSource();
            }
        }

        /// <summary>
        /// The ChartViewModel PropertyChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">contains the event data.</param>
        private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SelectedChartType"))
            {
                // Plot and Bar collapse the X axis selector row, and every other chart type shows
                // it at automatic height.
                if ((this.chartViewModel.SelectedChartType == ChartType.Plot) || (this.chartViewModel.SelectedChartType == ChartType.Bar))
                {
                    this.RowXAxisValueHeight = new GridLength(0.0, GridUnitType.Pixel);
                }
                else
                {
                    this.RowXAxisValueHeight = GridLength.Auto;
                }
            }
            else if (e.PropertyName.Equals("ActiveColorScheme"))
            {
                // The new scheme goes to the grid first so column colors are updated before the
                // series are rebuilt from them. Passing false keeps the current X axis choice.
                this.dataGridViewModel.DataTableConfigView.ColorScheme = this.chartViewModel.ActiveColorScheme;
                this.dataGridViewModel.DataTableConfigView.UpdateColorsFromColorScheme();
                this.UpdateDataSource(false);
            }
            else if (e.PropertyName.Equals("ActivePlotViewModel"))
            {
                if (this.chartViewModel.ActivePlotViewModel != null)
                {
                    // Removing before adding keeps a single subscription even when the same plot
                    // view model is announced again.
                    this.chartViewModel.ActivePlotViewModel.PropertyChanged -= this.ActivePlotViewModel_PropertyChanged;
                    this.chartViewModel.ActivePlotViewModel.PropertyChanged += this.ActivePlotViewModel_PropertyChanged;
                }
            }
            else if (e.PropertyName.Equals("IsCustom"))
            {
                if (this.ChartViewModel.IsCustom)
                {
                    this.OptionsVisibilities.RegisterDataContext("TableChartSeriesSettings", Visibility.Visible);
                }
                else
                {
                    this.OptionsVisibilities.RegisterDataContext("TableChartSeriesSettings", Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// The ActivePlotViewModel PropertyChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">contains the event data.</param>
        private void ActivePlotViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("SeriesColor"))
            {
                PlotViewModel plotViewModel = sender as PlotViewModel;
                // A series color maps to table column colors in two cases: single-color series in
                // Columns grouping, where each series is a column, and per-point colors in Rows
                // grouping, where each point is a column.
                bool isColorPerPoint = this.chartViewModel.SelectedChartType == ChartType.Plot || this.chartViewModel.SelectedChartType == ChartType.Bar;
                if ((this.dataSource == ChartSeriesGroupping.Columns && isColorPerPoint == false) || (this.dataSource == ChartSeriesGroupping.Rows && isColorPerPoint == true))
                {
                    Color color = (plotViewModel.SeriesColor as SolidColorBrush).Color;
                    var activeColorScheme = this.chartViewModel.ActiveColorScheme;
                    // The scheme is marked custom and registered before editing. The color at the
                    // column's index in the table is then replaced in the scheme and applied to
                    // that column. A key that is not a table column changes no color.
                    activeColorScheme.IsCustom = true;
                    this.chartViewModel.AddCustomColorScheme();

                    TableDocument table = this.dataGridViewModel.Data as TableDocument;
                    int index = table.Columns.IndexOf(plotViewModel.Key);
                    if (index != -1)
                    {
                        activeColorScheme.ColorList[index] = (plotViewModel.SeriesColor as SolidColorBrush).Color;
                        table.TableConfigView.ChangeColumnColor(plotViewModel.Key, (plotViewModel.SeriesColor as SolidColorBrush).Color);
                    }

                    activeColorScheme.SetModified();
                }
            }
        }

        /// <summary>
        /// The CollectionChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">contains the event data.</param>
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only the first removed item is handled. The column's key is stripped from the
            // selection, in the same way as in DeleteDataSourceItems, and the chart is rebuilt
            // only when that column was selected.
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                // if in tableSelection.SelectedColumnNames not contains this column, there is no need to be calculate the UpdateDataSource
                DataTableColumnView removeColumn = e.OldItems[0] as DataTableColumnView;
                string columnName = removeColumn.ColumnName;
                if (this.tableSelection.SelectedColumnNames.Contains(columnName))
                {
                    this.tableSelection.SelectedColumnNames.Remove(columnName);
                    string forSearch = "::!!" + columnName + "::!!";

                    // check if selected Rows from TableSelection doesn't contains the delete columns
                    foreach (DataTableItem tableItem in this.tableSelection.SelectedRows)
                    {
                        int index = tableItem.ColumnsNames.IndexOf(forSearch);
                        if (index >= 0)
                        {
                            string[] splitter = new string[] { "::", "!!" };
                            string[] itemsColumns = tableItem.ColumnsNames.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                            if (itemsColumns.Length == 1)
                            {
                                tableItem.ColumnsNames = string.Empty;
                            }
                            else
                            {
                                tableItem.ColumnsNames = tableItem.ColumnsNames.Remove(index, 4 + columnName.Length);
                            }
                        }
                    }

                    this.UpdateDataSource();
                }

                // The removed column's handler is detached and the active scheme is marked custom
                // and registered, whether or not the column was charted.
                removeColumn.PropertyChanged -= this.DataTableColumnView_PropertyChanged;
                var activeColorScheme = this.chartViewModel.ActiveColorScheme;
                activeColorScheme.IsCustom = true;
                this.chartViewModel.AddCustomColorScheme();
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first added column is hooked for caption changes. Adding a column also
                // marks the active color scheme as custom and registers it.
                DataTableColumnView addColumn = e.NewItems[0] as DataTableColumnView;
                addColumn.PropertyChanged += new PropertyChangedEventHandler(this.DataTableColumnView_PropertyChanged);
                var activeColorScheme = this.chartViewModel.ActiveColorScheme;
                activeColorScheme.IsCustom = true;
                this.chartViewModel.AddCustomColorScheme();
            }
        }
        #endregion Events
    }
}
