/*
 * Draws the series of a ChartableObject as one or more charts in a grid inside a scroll viewer,
 * and keeps them in step with a ChartViewModel held in Viewer. Assigning Data while IsNewSource is
 * true runs DataChanged and SetNewData, which reach CreateCharts. CreateCharts disposes the old
 * charts and builds a Chart and ChartCanvas pair per series, or per value index in grouped 100%
 * stacked bar mode, laid out by SectionChartOrganization. PropertyChanged events from the view
 * model rebuild, re-sort or restyle the charts, and selection events from the charts flow back as
 * the active plot or axis view model. The charts and chartCanvases lists share their indices,
 * which the size handler relies on when it resizes each canvas together with its chart.
 */
namespace Zenlelio.Micro.Data.Controls
{
    using Zenlelio.Micro.Data.Views;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zenlelio.Micro.CoreControls;

    /// <summary>
    /// Interaction logic for ChartDisplayControl.xaml
    /// </summary>
    public partial class ChartDisplayControl : ExtendedUserControl
    {
        /// <summary>
        /// Holds the dependency propterty of the ViewerModel.
        /// </summary>
        public static readonly DependencyProperty ViewerProperty = DependencyProperty.Register(
                                                            "Viewer",
                                                            typeof(object),
                                                            typeof(ChartDisplayControl),
                                                            new UIPropertyMetadata(
                                                                null,
                                                                Viewer_Changed));
        /// <summary>
        /// Holds the dependency propterty of the Document.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
                                                            "Document",
                                                            typeof(object),
                                                            typeof(ChartDisplayControl),
                                                            new UIPropertyMetadata(
                                                                null,
                                                                Document_Changed));
        /// <summary>
        /// Holds the dependency propterty of the DataModel.
        /// </summary>
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
                                                            "Data",
                                                            typeof(ChartableObject),
                                                            typeof(ChartDisplayControl),
                                                            new UIPropertyMetadata(
                                                                null,
                                                                Data_Changed));
        /// <summary>
        /// Smallest width or height, in device-independent units, that a chart gets when several
        /// charts share the panel. When dividing the panel would give less than this, every chart
        /// keeps this size, the grid grows past the viewport and the scroll viewer scrolls.
        /// </summary>
        private const double defaultSize = 200;
        /// <summary>
        /// Margin taken from ActualWidth and ActualHeight before canvases are sized, leaving room
        /// for the scroll bars. For example, a 610 by 410 panel gives a single chart a 600 by 400
        /// canvas.
        /// </summary>
        private const double scrollBarSize = 10;
        /// <summary>
        /// Holds one canvas for each entry in charts, at the same index. CreateCharts adds both
        /// lists in step and clears both together, and ChartControl_SizeChanged pairs
        /// chartCanvases[i] with charts[i].
        /// </summary>
        private ObservableCollection<ChartCanvas> chartCanvases = new ObservableCollection<ChartCanvas>();
        /// <summary>
        /// Charts built by CreateCharts, in the order their canvases were created. In vertical and
        /// multi layouts that order is from the last series back to the first.
        /// </summary>
        private ChartsCollection charts = new ChartsCollection();
        /// <summary>
        /// Snapshot of Data in its unsorted order, cloned once per Data value: when the active axis
        /// changes or before SortValues first reorders Data. A new Data value clears it.
        /// </summary>
        private ChartableObject originalData;
        /// <summary>
        /// Hint ribbon put in the grid by CreateInfoRibbon when there is nothing to chart. It is
        /// created once here and recreated only if it has been set to null.
        /// </summary>
        private InfoRibbon info = new InfoRibbon();
        /// <summary>
        /// Plots selected across all charts. A Ctrl+click on a plot toggles its entry, and any
        /// other click clears the set first.
        /// </summary>
        private PlotSettingsCollection selectedPlots = new PlotSettingsCollection();
        /// <summary>
        /// Gate read by Data_Changed: only while it is true does a new Data value rebuild the
        /// charts.
        /// </summary>
        private bool isNewSource = false;
        /// <summary>
        /// Key of the plot last clicked. ActivePlotViewModel_PropertyChanged uses it to reselect
        /// that series in the view model's series list after a plot setting changes.
        /// </summary>
        private string selKey;
        /// <summary>
        /// Initializes a new instance of the ChartDisplayControl class.
        /// </summary>
        public ChartDisplayControl()
        {
            // Binds Document to the Document path of the inherited DataContext. The SeriesColor
            // handler reads that value as a TableDocument to find column positions.
            this.SetBinding(DocumentProperty, "Document");
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the Viewer attribute for the UserControl.
        /// </summary>
        public object Viewer
        {
            get
            {
                return this.GetValue(ViewerProperty);
            }

            // A new value goes through Viewer_Changed, which subscribes this control to the
            // model's PropertyChanged events.
            set
            {
                this.SetValue(ViewerProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Document attribute for the UserControl.
        /// </summary>
        public object Document
        {
            get
            {
                return this.GetValue(DocumentProperty);
            }

            set
            {
                this.SetValue(DocumentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Data attribute for the UserControl.
        /// </summary>
        public ChartableObject Data
        {
            get
            {
                return (ChartableObject)this.GetValue(DataProperty);
            }

            // This wrapper runs only when code assigns Data directly, because WPF bindings call
            // SetValue themselves. Assigning the value Data already holds makes every chart
            // reprocess its data, since the property system raises no change callback for an equal
            // value. A different value is handled by Data_Changed instead.
            set
            {
                if ((this.Data == value))
                {
                    foreach (Chart chart in this.charts)
                    {
                        chart.ProcessChartableData();
                    }
                }

                this.SetValue(DataProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Data attribute is new or not
        /// </summary>
        public bool IsNewSource
        {
            get
            {
                return this.isNewSource;
            }

            // Callers set this to true before assigning a new Data value so that the change
            // rebuilds the charts. DataChanged sets it back to false when it is done.
            set
            {
                this.isNewSource = value;
            }
        }

        /// <summary>
        /// Sets the active ordinate axis view model.
        /// </summary>
        /// <param name="activeAxisViewModel">The acitve axis view model.</param>
        public void SetActiveOrdinateAxisViewModel(AxisViewModel activeAxisViewModel)
        {
            // Seeds the given Y axis view model from one chart's Y axis, chosen by chart type.
            // StackedColumn and StackedBar charts are CategoryChart instances with left and right
            // Y axes. StackedBar100 uses the single YAxis of StackedBarChart, and Scatter uses the
            // Y axes of XYChart. Other chart types leave the view model unchanged.
            if ((this.Viewer as ChartViewModel).SelectedChartType == ChartType.StackedColumn || (this.Viewer as ChartViewModel).SelectedChartType == ChartType.StackedBar)
            {
                // Several charts with a fixed range: find the chart whose left axis reaches
                // highest and copy that chart's axis. For example, left-axis maxima of 50, 120 and
                // 80 give max 120 and c = 1, so charts[1] seeds the view model.
                if (this.charts.Count > 1 && (this.Viewer as ChartViewModel).ActiveAxisViewModel.AxisAutoFixPlottingRange == false)
                {
                    double max = (this.charts[0] as CategoryChart).YAxisLeft.MaxValue;
                    int c = 0;
                    for (int i = 0; i < this.charts.Count; i++)
                    {
                        if (this.charts[i] != null)
                        {
                            if ((this.charts[i] as CategoryChart).YAxisLeft.MaxValue > max)
                            {
                                max = (this.charts[i] as CategoryChart).YAxisLeft.MaxValue;
                                c = i;
                            }
                        }
                    }

                    // MinXMinY is treated as the left Y axis, and any other line position as the
                    // right Y axis of the same chart.
                    if (activeAxisViewModel.AxisLinePosition == AxisLinePosition.MinXMinY)
                    {
                        activeAxisViewModel.InitFromAxis((this.charts[c] as CategoryChart).YAxisLeft);
                    }
                    else
                    {
                        activeAxisViewModel.InitFromAxis((this.charts[c] as CategoryChart).YAxisRight);
                    }
                }
                else if (this.charts.Count > 1 && (this.Viewer as ChartViewModel).ActiveAxisViewModel.AxisAutoFixPlottingRange == true)
                {
                    // Several charts with an automatic range: the highest left-axis maximum across
                    // all charts becomes the range of the active axis view model, from 0 up to
                    // that maximum. In this case no single chart's axis is copied.
                    double max = (this.charts[0] as CategoryChart).YAxisLeft.MaxValue;
                    for (int i = 0; i < this.charts.Count; i++)
                    {
                        if (this.charts[i] != null)
                        {
                            if ((this.charts[i] as CategoryChart).YAxisLeft.MaxValue > max)
                            {
                                max = (this.charts[i] as CategoryChart).YAxisLeft.MaxValue;
                            }
                        }
                    }

                    (this.Viewer as ChartViewModel).ActiveAxisViewModel.MaxValue = max;
                    (this.Viewer as ChartViewModel).ActiveAxisViewModel.MinValue = 0;
                    for (int i = 0; i < this.charts.Count; i++)
                    {
                        (this.Viewer as ChartViewModel).ActiveAxisViewModel.AxisAutoFixPlottingRange = true;
                    }
                }
                else
                {
                    // Single chart, or no Viewer range setting applies: the first chart's axis
                    // seeds the view model on the side given by its line position.
                    if (this.charts[0] != null)
                    {
                        if (activeAxisViewModel.AxisLinePosition == AxisLinePosition.MinXMinY)
                        {
                            activeAxisViewModel.InitFromAxis((this.charts[0] as CategoryChart).YAxisLeft);
                        }
                        else
                        {
                            activeAxisViewModel.InitFromAxis((this.charts[0] as CategoryChart).YAxisRight);
                        }
                    }
                }
            }
            else if ((this.Viewer as ChartViewModel).SelectedChartType == ChartType.StackedBar100)
            {
                // Starts from the first chart's maximum at index 0. With several charts, c100
                // moves to any chart that reaches higher, and an automatic range is written as 0
                // to that maximum. The chosen chart's YAxis is then copied in every case.
                double max100 = (this.charts[0] as StackedBarChart).YAxis.MaxValue;
                int c100 = 0;
                if (this.charts.Count > 1)
                {
                    for (int i = 0; i < this.charts.Count; i++)
                    {
                        if (this.charts[i] != null)
                        {
                            if ((this.charts[i] as StackedBarChart).YAxis.MaxValue > max100)
                            {
                                max100 = (this.charts[i] as StackedBarChart).YAxis.MaxValue;
                                c100 = i;
                            }
                        }
                    }

                    if ((this.Viewer as ChartViewModel).ActiveAxisViewModel.AxisAutoFixPlottingRange == true)
                    {
                        (this.Viewer as ChartViewModel).ActiveAxisViewModel.MaxValue = max100;
                        (this.Viewer as ChartViewModel).ActiveAxisViewModel.MinValue = 0;
                        for (int i = 0; i < this.charts.Count; i++)
                        {
                            (this.Viewer as ChartViewModel).ActiveAxisViewModel.AxisAutoFixPlottingRange = true;
                        }
                    }
                }

                activeAxisViewModel.InitFromAxis((this.charts[c100] as StackedBarChart).YAxis);
            }
            else if ((this.Viewer as ChartViewModel).SelectedChartType == ChartType.Scatter)
            {
                // Scatter follows the same rule as StackedBar100, using XYChart left-axis maxima.
                // For example, maxima of 10 and 40 give c = 1, so the second chart's left or right
                // Y axis seeds the view model.
                double maxk = (this.charts[0] as XYChart).YAxisLeft.MaxValue;
                int c = 0;
                if (this.charts.Count > 1)
                {
                    for (int i = 0; i < this.charts.Count; i++)
                    {
                        if (this.charts[i] != null)
                        {
                            if ((this.charts[i] as XYChart).YAxisLeft.MaxValue > maxk)
                            {
                                maxk = (this.charts[i] as XYChart).YAxisLeft.MaxValue;
                                c = i;
                            }
                        }
                    }

                    if ((this.Viewer as ChartViewModel).ActiveAxisViewModel.AxisAutoFixPlottingRange == true)
                    {
                        (this.Viewer as ChartViewModel).ActiveAxisViewModel.MaxValue = maxk;
                        (this.Viewer as ChartViewModel).ActiveAxisViewModel.MinValue = 0;
                        for (int i = 0; i < this.charts.Count; i++)
                        {
                            (this.Viewer as ChartViewModel).ActiveAxisViewModel.AxisAutoFixPlottingRange = true;
                        }
                    }
                }

                // The side again follows the line position: MinXMinY copies the left axis of
                // charts[c], and any other position copies its right axis.
                if (activeAxisViewModel.AxisLinePosition == AxisLinePosition.MinXMinY)
                {
                    activeAxisViewModel.InitFromAxis((this.charts[c] as XYChart).YAxisLeft);
                }
                else
                {
                    activeAxisViewModel.InitFromAxis((this.charts[c] as XYChart).YAxisRight);
                }
            }
        }

        /// <summary>
        /// Sets the active abscissa axis view model.
        /// </summary>
        /// <param name="activeAxisViewModel">The acitve axis view model.</param>
        public void SetActiveAbscissaAxisViewModel(AxisViewModel activeAxisViewModel)
        {
            // Copies each non-null chart's X axis into the view model in turn. With several
            // charts, the last chart's axis is the one that remains, because each call overwrites
            // the one before.
            if ((this.Viewer as ChartViewModel).SelectedChartType == ChartType.StackedColumn || (this.Viewer as ChartViewModel).SelectedChartType == ChartType.StackedBar)
            {
                for (int i = 0; i < this.charts.Count; i++)
                {
                    if (this.charts[i] != null)
                    {
                        // MinYMinX is treated as the bottom X axis, and any other position as the
                        // top X axis.
                        if (activeAxisViewModel.AxisLinePosition == AxisLinePosition.MinYMinX)
                        {
                            activeAxisViewModel.InitFromAxis((this.charts[i] as CategoryChart).XAxisBottom);
                        }
                        else
                        {
                            activeAxisViewModel.InitFromAxis((this.charts[i] as CategoryChart).XAxisTop);
                        }
                    }
                }
            }
            else if ((this.Viewer as ChartViewModel).SelectedChartType == ChartType.StackedBar100)
            {
                for (int i = 0; i < this.charts.Count; i++)
                {
                    if (this.charts[i] != null)
                    {
                        // StackedBarChart has a single X axis, so the line position is not
                        // consulted here.
                        activeAxisViewModel.InitFromAxis((this.charts[i] as StackedBarChart).XAxis);
                    }
                }
            }
            else if ((this.Viewer as ChartViewModel).SelectedChartType == ChartType.Scatter)
            {
                for (int i = 0; i < this.charts.Count; i++)
                {
                    if (this.charts[i] != null)
                    {
                        if (activeAxisViewModel.AxisLinePosition == AxisLinePosition.MinYMinX)
                        {
                            activeAxisViewModel.InitFromAxis((this.charts[i] as XYChart).XAxisBottom);
                        }
                        else
                        {
                            activeAxisViewModel.InitFromAxis((this.charts[i] as XYChart).XAxisTop);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the right button down event as handled
        /// </summary>
        /// <param name="e">Information concerning the mouse button event</param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Marking the event handled stops the right-button press from bubbling on to parent
            // elements.
            e.Handled = true;
        }

        /// <summary>
        /// Marks the right button up event as handled
        /// </summary>
        /// <param name="e">Information concerning the mouse button event</param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // Marking the event handled stops the right-button release from bubbling on to parent
            // elements.
            e.Handled = true;
        }

        /// <summary>
        /// Updates the brushes as soon as the foreground color Changed
        /// </summary>
        /// <param name="e">A System.Windows.DependencyPropertyChangedEventArgs that contains the event data.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Call base implementation
            base.OnPropertyChanged(e);

            // A new Foreground makes the view model rebuild its brushes. ChartSettingsEventFrozen
            // is set to true around the call and back to false afterwards.
            if (e.Property.Name.Equals("Foreground") && this.Viewer != null)
            {
                (this.Viewer as ChartViewModel).ChartSettingsEventFrozen = true;
                (this.Viewer as ChartViewModel).UpdateBrushes();
                (this.Viewer as ChartViewModel).ChartSettingsEventFrozen = false;
            }
        }

        /// <summary>
        /// Contains static dependency property changed event handler for property Viewer
        /// </summary>
        /// <param name="d">A reference to the dependency object containing this callback</param>
        /// <param name="e">A set of arguments passed by the property system when it invokes the event handler. </param>
        private static void Viewer_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the property is registered with ChartDisplayControl as its
            // owner type, so d is always this control type.
            var control = d as ChartDisplayControl;

            if (e.OldValue is ChartViewModel)
            {
                (e.OldValue as ChartViewModel).PropertyChanged -= new PropertyChangedEventHandler(control.ChartViewModel_PropertyChanged);
            }

            control.ViewerChanged();
        }

        /// <summary>
        /// Contains static dependency property changed event handler for property Data
        /// </summary>
        /// <param name="d">A reference to the dependency object containing this callback</param>
        /// <param name="e">A set of arguments passed by the property system when it invokes the event handler. </param>
        private static void Data_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as ChartDisplayControl;
            control.originalData = null;

            // The new value is already stored, but the charts are rebuilt only when IsNewSource
            // was set before the assignment.
            if (control.IsNewSource)
            {
                control.DataChanged();
            }
        }

        /// <summary>
        /// Contains static dependency property changed event handler for property Document
        /// </summary>
        /// <param name="d">A reference to the dependency object containing this callback</param>
        /// <param name="e">A set of arguments passed by the property system when it invokes the event handler. </param>
        private static void Document_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Nothing to do
        }

        private void ViewerChanged()
        {
            // The Viewer is expected to be a ChartViewModel. Its PropertyChanged events drive
            // every rebuild and restyle in ChartViewModel_PropertyChanged.
            if (this.Viewer != null)
            {
                (this.Viewer as ChartViewModel).PropertyChanged += new PropertyChangedEventHandler(this.ChartViewModel_PropertyChanged);
            }
        }

        private void ActivePlotViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pushes one changed plot setting into the charts through PlotViewModel.UpdateChart,
            // then reselects the clicked series in the series list by selKey.
            ChartViewModel viewer = this.Viewer as ChartViewModel;
            PlotViewModel plotViewModel = sender as PlotViewModel;

            if (plotViewModel == null)
            {
                return;
            }

            // With a single chart, the series list is reselected only for properties outside the
            // list below. The listed properties are colour, fill, line style and standard
            // deviation or error bar settings.
            if (this.charts.Count == 1)
            {
                plotViewModel.UpdateChart(this.charts[0], e.PropertyName);
                if (e.PropertyName != "SeriesColor"
                && e.PropertyName != "AreaAppearanceOpacity"
                && e.PropertyName != "LineStyleListItem"
                && e.PropertyName != "LineStyle"
                && e.PropertyName != "BarFillStyleListItem"
                && e.PropertyName != "LineFillStyleListItem"
                  && e.PropertyName != "StDev"
                && e.PropertyName != "ErrorBars"
                && e.PropertyName != "StDevItem"
                && e.PropertyName != "ErrorBarsItem"
                && e.PropertyName != "SourceForValuesStDev"
                && e.PropertyName != "SourceForValuesStDevItem"
                && e.PropertyName != "SourceForValuesErrBars"
                && e.PropertyName != "SourceForValuesErrBarsItem"
                && e.PropertyName != "StDevValue"
                && e.PropertyName != "ErrorBarsValue"
                && e.PropertyName != "StDevLineColor"
                && e.PropertyName != "StErrLineColor"
                && e.PropertyName != "StDevBarsWithCaps"
                && e.PropertyName != "StErrBarsWithCaps"
                && e.PropertyName != "ShowStDevAndErr"
                  && e.PropertyName != "StDevStrokeThickness"
                  && e.PropertyName != "StErrStrokeThickness"
                  && e.PropertyName != "StDevStrokeThicknessListItem"
                  && e.PropertyName != "StErrStrokeThicknessListItem")
                {
                    viewer.SeriesNamesListItem = viewer.SeriesNamesListItems.GetAtValue(this.selKey);
                }
            }
            else
            {
                // With several charts, the setting is applied to every chart, and the series list
                // is reselected after each update.
                foreach (Chart chart in this.charts)
                {
                    plotViewModel.UpdateChart(chart, e.PropertyName);
                    viewer.SeriesNamesListItem = viewer.SeriesNamesListItems.GetAtValue(this.selKey);
                }
            }
        }

        private void ChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Dispatches on the name of the changed property. ActivePlotSettings, PlotType and
            // DisplayOptions need no work here.
            if (e.PropertyName.Equals("ActivePlotSettings") || e.PropertyName.Equals("PlotType"))
            {
                return;
            }
            else if (e.PropertyName.Equals("SeriesColor"))
            {
                // Stores the active plot's colour in the active colour scheme at the table column
                // position of the plot's key, then marks the scheme as modified. For example, a
                // plot keyed on the third table column writes ColorList[2]. Nothing happens when
                // there is no TableDocument or no active plot.
                ChartViewModel viewModel = this.Viewer as ChartViewModel;
                if (viewModel != null)
                {
                    TableDocument tableDocument = this.Document as TableDocument;
                    if (tableDocument == null)
                    {
                        return;
                    }

                    if (viewModel.ActivePlotViewModel == null)
                    {
                        return;
                    }

                    // Colours are indexed by table column position, not by the series' position
                    // within the chart data.
                    int columnIndex = tableDocument.Columns.IndexOf(viewModel.ActivePlotViewModel.Key);
                    viewModel.ActiveColorScheme.ColorList[columnIndex] = (viewModel.ActivePlotViewModel.SeriesColor as SolidColorBrush).Color;
                    viewModel.ActiveColorScheme.IsModified = true;
                }
            }
            else if (e.PropertyName.Equals("ActiveAxisViewModel"))
            {
                // When the active axis changes, Data is snapshotted unless a snapshot exists, the
                // sorting column choices are refilled from the current series, and every chart is
                // told which axis type and line position are now active.
                ChartViewModel viewModel = this.Viewer as ChartViewModel;
                if (this.Data != null && this.originalData == null)
                {
                    this.originalData = this.Data.Clone() as ChartableObject;
                }
                if (viewModel != null)
                {
                    if (this.Data != null)
                    {
                        viewModel.InitSortingOrderColumn(this.Data.GetDataSeriesCollection());
                    }

                    if (viewModel.ActiveAxisViewModel != null)
                    {
                        AxisViewModel axisViewModel = viewModel.ActiveAxisViewModel;
                        foreach (Chart chart in this.charts)
                        {
                            chart.SetActiveAxis(axisViewModel.AxisType, axisViewModel.AxisLinePosition);
                        }
                    }
                }
            }
            else if (e.PropertyName.Equals("DisplayOptions"))
            {
                return;
            }
            else if (e.PropertyName.Equals("SeriesNamesListItem"))
            {
                // Selecting a series in the series list highlights the matching plot, as if it had
                // been clicked, through OnSelectionChanged with the Plot area and no key pressed.
                ChartViewModel viewModel = this.Viewer as ChartViewModel;
                ChartSensitiveArea sensitiveArea = ChartSensitiveArea.None;
                sensitiveArea = ChartSensitiveArea.Plot;
                Key key = Key.None;

                // The selected list item's value is a series key, used to look up plot settings by
                // key.
                string selectedSerie = viewModel.SeriesNamesListItem.Value.ToString();
                if (this.charts.Count == 1)
                {
                    // One chart: its plot settings are looked up by the selected key. Only stacked
                    // column, stacked bar and scatter charts are handled here.
                    if (this.charts[0].SelectedChartType == ChartType.StackedColumn || this.charts[0].SelectedChartType == ChartType.StackedBar)
                    {
                        PlotSettingsCollection settings = (this.charts[0] as CategoryChart).GetPlotSettingsCollection();
                        this.charts[0].OnSelectionChanged(sensitiveArea, settings[selectedSerie], key);
                    }
                    else if (this.charts[0].SelectedChartType == ChartType.Scatter)
                    {
                        PlotSettingsCollection settings = (this.charts[0] as XYChart).GetPlotSettingsCollection();
                        this.charts[0].OnSelectionChanged(sensitiveArea, settings[selectedSerie], key);
                    }
                }
                else
                {
                    // Several charts: only a chart whose first plot setting carries the selected
                    // key is notified. In the sectioned layouts, CreateCharts adds a chart's own
                    // series before the optional X-value series.
                    if (this.charts[0].SelectedChartType == ChartType.StackedColumn || this.charts[0].SelectedChartType == ChartType.StackedBar)
                    {
                        for (int i = 0; i < this.charts.Count; i++)
                        {
                            PlotSettingsCollection settings = (this.charts[i] as CategoryChart).GetPlotSettingsCollection();
                            if (settings[0].Key == selectedSerie)
                            {
                                this.charts[i].OnSelectionChanged(sensitiveArea, settings[selectedSerie], key);
                            }
                        }
                    }
                    else
                    {
                        // Every type other than StackedColumn and StackedBar is treated as an
                        // XYChart here.
                        for (int i = 0; i < this.charts.Count; i++)
                        {
                            PlotSettingsCollection settings = (this.charts[i] as XYChart).GetPlotSettingsCollection();
                            if (settings[0].Key == selectedSerie)
                            {
                                this.charts[i].OnSelectionChanged(sensitiveArea, settings[selectedSerie], key);
                            }
                        }
                    }
                }
            }
            else if (e.PropertyName.Equals("SelectedChartType"))
            {
                // A new chart type refills the sorting column choices for StackedColumn and
                // StackedBar100. It resets the pie explosion and start angle to 0 and the donut
                // hole size to 10, then rebuilds all charts for the new type.
                ChartViewModel viewModel = (ChartViewModel)this.Viewer;
                if (viewModel.SelectedChartType == ChartType.StackedColumn
                    || viewModel.SelectedChartType == ChartType.StackedBar100)
                {
                    viewModel.SortingOrderColumnListItems.Clear();
                    if (this.Data != null)
                    {
                        viewModel.InitSortingOrderColumn(this.Data.GetDataSeriesCollection());
                    }
                }

                viewModel.PieExplosion = 0;
                viewModel.PieStartAngle = 0;
                viewModel.DonutHoleSize = 10;

                this.CreateCharts(this.Data);
            }
            else if (e.PropertyName.Equals("SectionChartOrganization") ||
                     e.PropertyName.Equals("XAxisValueFrom") ||
                     e.PropertyName.Equals("ActiveColorScheme"))
            {
                // Changing the layout, the X-value source or the colour scheme rebuilds every
                // chart. The plot settings collected here are reapplied afterwards so that series
                // styling survives the rebuild. They are merged by key and the first one found
                // wins, so a series that appears in several charts, such as the shared X-value
                // series, keeps the settings of the first chart that lists it.
                PlotSettingsCollection oldSettings = new PlotSettingsCollection();
                if (this.charts != null)
                {
                    foreach (Chart chart in this.charts)
                    {
                        PlotSettingsCollection collection = chart.GetPlotSettingsCollection();
                        foreach (PlotSettings setting in collection)
                        {
                            if (!oldSettings.Contains(setting.Key))
                            {
                                oldSettings.Add(setting);
                            }
                        }
                    }
                }

                this.CreateCharts(this.Data);

                foreach (Chart chart in this.charts)
                {
                    // The second argument is true only for a colour scheme change, so each chart
                    // knows whether colours come from the new scheme.
                    chart.InitFromPlotSettingsCollection(oldSettings, e.PropertyName.Equals("ActiveColorScheme"));
                }
            }
            else if (e.PropertyName.Equals("SortingOrder") ||
                     e.PropertyName.Equals("SortingOrderColumnKey"))
            {
                // Values are reordered only when a sorting column key is set. An empty or null key
                // leaves the current order in place.
                ChartViewModel viewModel = this.Viewer as ChartViewModel;
                if (viewModel.SortingOrderColumnKey != null && viewModel.SortingOrderColumnKey.Length > 0)
                {
                    this.SortValues(viewModel.SortingOrderColumnKey, viewModel.SortingOrder);
                }
            }
            else if (e.PropertyName.Equals("VisibleChartControl"))
            {
                // Gives every canvas the control's own Visibility and forces it to redraw.
                foreach (ChartCanvas chartCanvas in this.chartCanvases)
                {
                    chartCanvas.Visibility = this.Visibility;
                    chartCanvas.InvalidateVisual();
                }
            }
            else if (e.PropertyName.Equals("RepaintChartArea"))
            {
                // Makes the first chart's area transparent over a white scroll viewer background,
                // then forces a layout pass so the change is applied at once.
                this.charts[0].ChartAreaColor = Brushes.Transparent;
                this.scrollViewer.Background = Brushes.White;
                this.UpdateLayout();
            }
            else if (e.PropertyName.Equals("UndoRepaintChartArea"))
            {
                // Sets only the scroll viewer background back to transparent. The chart area
                // colour is not changed here.
                this.scrollViewer.Background = Brushes.Transparent;
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Recomputes scroll bar visibility and resizes every canvas for the current layout mode.
        /// The per-chart size rules match the ones CreateCharts used when it built the layout, so a
        /// resize keeps the same arrangement.
        /// </summary>
        private void ChartControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Both scroll bars start as Auto. Each is then hidden when there is at most one unit
            // to scroll, measured against the layout from before this resize.
            this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            if (this.scrollViewer.ScrollableHeight <= 1)
            {
                this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }

            if (this.scrollViewer.ScrollableWidth <= 1)
            {
                this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }

            // Canvas sizing needs a view model and at least one canvas. Without either, only the
            // scroll bars and the hint ribbon are adjusted.
            if (this.Viewer != null && this.chartCanvases.Count > 0)
            {
                // All series share one chart, so its canvas fills the panel less the margin, never
                // below zero, and both scroll bars stay hidden.
                if ((this.Viewer as ChartViewModel).SectionChartOrganization == SectionChartType.None)
                {
                    this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    this.chartCanvases[0].Width = this.ActualWidth - scrollBarSize > 0 ? this.ActualWidth - scrollBarSize : 0;
                    this.chartCanvases[0].Height = this.ActualHeight - scrollBarSize > 0 ? this.ActualHeight - scrollBarSize : 0;
                }
                else if ((this.Viewer as ChartViewModel).SectionChartOrganization == SectionChartType.HorizontalSectionChart)
                {
                    //etwas Resizing
                    double spaceForAllCharts = defaultSize;
                    // One chart takes the whole width less the margin. Several charts share it,
                    // but never drop below defaultSize. For example, 4 charts in a 1010-wide panel
                    // get 1000 / 4 = 250 each. For 6 charts, 1000 / 6 is about 166.7, so each gets
                    // 200 and the 1200-wide grid scrolls.
                    if (this.chartCanvases.Count == 1)
                    {
                        spaceForAllCharts = this.ActualWidth - scrollBarSize;
                    }
                    else if ((this.ActualWidth - scrollBarSize) / this.chartCanvases.Count > defaultSize)
                    {
                        spaceForAllCharts = (this.ActualWidth - scrollBarSize) / this.chartCanvases.Count;
                    }

                    if (spaceForAllCharts < 0)
                    {
                        spaceForAllCharts = 0;
                    }

                    // Grid width is the total of all columns, so the scroll viewer can measure how
                    // far to scroll.
                    this.grid.Width = spaceForAllCharts * this.chartCanvases.Count;
                    this.grid.UpdateLayout();
                    for (int i = 0; i < this.chartCanvases.Count; i++)
                    {
                        this.chartCanvases[i].Width = spaceForAllCharts;
                        //Resizing der Grid beschess
                        double height = this.ActualHeight - scrollBarSize > 0 ? this.ActualHeight - scrollBarSize : 0;
                        this.chartCanvases[i].Height = height;
                        // Viewport and BoundingRect are set together so the chart draws in exactly
                        // the canvas's new area.
                        this.chartCanvases[i].Viewport = new Rect(0, 0, spaceForAllCharts, height);
                        this.charts[i].BoundingRect = this.chartCanvases[i].Viewport;
                        // Relies on CreateCharts having added one column definition for each
                        // canvas in horizontal mode.
                        this.grid.ColumnDefinitions[i].Width = new GridLength(spaceForAllCharts);
                    }
                }
                else if ((this.Viewer as ChartViewModel).SectionChartOrganization == SectionChartType.VerticalSectionChart)
                {
                    // Same rule as horizontal, applied to height. For example, 3 charts in a
                    // 710-high panel get 700 / 3, about 233.3 each. For 4 charts, 700 / 4 = 175,
                    // so each gets 200 and the grid is 800 high.
                    int anzahlCharts = this.chartCanvases.Count;

                    //etwas Resizing
                    double spaceForAllCharts = defaultSize;

                    if (anzahlCharts == 1)
                    {
                        spaceForAllCharts = this.ActualHeight - scrollBarSize;
                    }
                    else if ((this.ActualHeight - scrollBarSize) / anzahlCharts > defaultSize)
                    {
                        spaceForAllCharts = (this.ActualHeight - scrollBarSize) / anzahlCharts;
                    }

                    if (spaceForAllCharts < 0)
                    {
                        spaceForAllCharts = 0;
                    }

                    // Relies on CreateCharts having added one row definition for each canvas in
                    // vertical mode.
                    for (int i = 0; i < anzahlCharts; i++)
                    {
                        this.grid.RowDefinitions[i].Height = new GridLength(spaceForAllCharts);
                    }

                    this.grid.Height = anzahlCharts * spaceForAllCharts;
                    this.grid.UpdateLayout();
                    for (int i = 0; i < this.chartCanvases.Count; i++)
                    {

                        // Every stacked chart spans the full width less the margin, never below
                        // zero.
                        double width = this.ActualWidth - scrollBarSize > 0 ? this.ActualWidth - scrollBarSize : 0;

                        this.chartCanvases[i].Width = width;
                        //Resizing der Grid beschess
                        this.chartCanvases[i].Height = spaceForAllCharts;
                        this.chartCanvases[i].Viewport = new Rect(0, 0, width, spaceForAllCharts);
                        this.charts[i].BoundingRect = this.chartCanvases[i].Viewport;
                    }
                }
                else if ((this.Viewer as ChartViewModel).SectionChartOrganization == SectionChartType.Multi)
                {
                    // A grid with at most two columns. maxchart is the column count, 2 once there
                    // are several canvases. anzahlCharts is the row count, half the canvases
                    // rounded up. For example, 5 canvases give 3 rows, and in a 710-high panel
                    // each row is 700 / 3, about 233.3.
                    int maxchart = 1;
                    if (this.chartCanvases.Count > 1)
                    {
                        maxchart++;
                    }

                    int anzahlCharts = this.chartCanvases.Count / 2;
                    if (this.chartCanvases.Count % 2 != 0)
                    {
                        anzahlCharts++;
                    }
                    //etwas Resizing
                    double spaceForAllCharts = defaultSize;
                    if (anzahlCharts == 1)
                    {
                        spaceForAllCharts = this.ActualHeight - scrollBarSize;
                    }
                    else if ((this.ActualHeight - scrollBarSize) / anzahlCharts > defaultSize)
                    {
                        spaceForAllCharts = (this.ActualHeight - scrollBarSize) / anzahlCharts;
                    }

                    if (spaceForAllCharts < 0)
                    {
                        spaceForAllCharts = 0;
                    }

                    for (int i = 0; i < anzahlCharts; i++)
                    {
                        //etwas Resizing
                        this.grid.RowDefinitions[i].Height = new GridLength(spaceForAllCharts);
                    }

                    this.grid.Height = anzahlCharts * spaceForAllCharts;
                    this.grid.UpdateLayout();
                    for (int i = 0; i < this.chartCanvases.Count; i++)
                    {
                        double width = this.ActualWidth - scrollBarSize > 0 ? this.ActualWidth - scrollBarSize : 0;

                        // Each canvas gets half the usable width when there are two columns. For
                        // example, a 1010-wide panel gives canvases 500 wide.
                        this.chartCanvases[i].Width = width / maxchart;
                        //Resizing der Grid beschess
                        this.chartCanvases[i].Height = spaceForAllCharts;
                        this.chartCanvases[i].Viewport = new Rect(0, 0, width / maxchart, spaceForAllCharts);
                        this.charts[i].BoundingRect = this.chartCanvases[i].Viewport;
                    }
                }
            }

            // While Data has no series, the hint ribbon is resized to the panel less the margin,
            // never below zero.
            if (this.Data != null
                && this.info != null
                && this.Data.DataSeriesCollection != null
                && this.Data.DataSeriesCollection.Count == 0)
            {
                this.info.Width = this.ActualWidth - scrollBarSize > 0 ? this.ActualWidth - scrollBarSize : 0;
                this.info.MaxHeight = this.ActualHeight - scrollBarSize > 0 ? this.ActualHeight - scrollBarSize : 0;
            }
        }

        /// <summary>
        /// Returns false without touching the grid when there is no view model, no data or no
        /// series. Otherwise it tears down the previous charts and builds new ones for the current
        /// layout. It still returns false when a sectioned layout finds nothing to chart, leaving
        /// the grid empty.
        /// </summary>
        private bool CreateCharts(ChartableObject chartData)
        {
            ChartViewModel viewModel = this.Viewer as ChartViewModel;

            if (viewModel == null || chartData == null || chartData.DataSeriesCollection == null || chartData.DataSeriesCollection.Count == 0)
            {
                return false;
            }

            // NaN clears any explicit size from an earlier layout, so the grid sizes from the row
            // and column definitions added below.
            this.grid.Width = double.NaN;
            this.grid.Height = double.NaN;
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();
            this.grid.ColumnDefinitions.Clear();

            // Old charts are unsubscribed and disposed before the list is cleared, so they raise
            // no more selection events into this control.
            foreach (Chart chart in this.charts)
            {
                chart.SelectionChanged -= new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                chart.Dispose();
            }

            this.charts.Clear();

            // Canvases drop their data source handlers before they are discarded together with the
            // grid children above.
            foreach (ChartCanvas chartCanvas in this.chartCanvases)
            {
                chartCanvas.RemoveDataSourceHandler();
            }
            this.chartCanvases.Clear();
            viewModel.RemoveAllCharts();

            // The active plot view model refers to plots of the discarded charts, so it is
            // unsubscribed and cleared.
            if (viewModel.ActivePlotViewModel != null)
            {
                viewModel.ActivePlotViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.ActivePlotViewModel_PropertyChanged);

                viewModel.ActivePlotViewModel = null;
            }

            // In group mode every value index gets its own data object.
            List<ChartableObject> groupedData = new List<ChartableObject>();
            // Grouped 100% stacked bars in a sectioned layout get one data object per value index,
            // holding the k-th value of every series that has one. For example, A = [1, 2, 3] and
            // B = [4, 5] give three groups: {A: 1, B: 4}, {A: 2, B: 5} and {A: 3}.
            if (viewModel.SectionChartOrganization != SectionChartType.None
                && viewModel.SelectedDataGrouping == ChartDataGrouping.Value
                && viewModel.SelectedChartType == ChartType.StackedBar100)
            {
                DataSeriesCollection seriesCollection = chartData.GetDataSeriesCollection();
                int maxValueCount = 0;
                for (int i = 0; i < seriesCollection.Count; i++)
                {
                    if (maxValueCount < seriesCollection[i].Values.Count)
                    {
                        maxValueCount = seriesCollection[i].Values.Count;
                    }
                }

                for (int k = 0; k < maxValueCount; k++)
                {
                    ChartableObject groupData = new ChartableObject();
                    for (int m = 0; m < seriesCollection.Count; m++)
                    {
                        if (seriesCollection[m].Values.Count > k)
                        {
                            // Each series is cloned to keep its key and settings, then its values
                            // are cut down to the single value at index k.
                            SingleColorDataSeries series = seriesCollection[m].Clone() as SingleColorDataSeries;
                            series.Values.Clear();
                            series.Values.Add(seriesCollection[m].Values[k]);
                            groupData.AddDataSeries(series);
                        }
                    }

                    groupedData.Add(groupData);
                }
            }

            // No Section means that all charts are in one ChartControl
            if (viewModel.SectionChartOrganization == SectionChartType.None)
            {
                // All series go into one chart. A pie chart receives only the first series.
                ChartableObject innerChartData = chartData;

                if (viewModel.SelectedChartType == ChartType.Pie)
                {
                    // Create a new ChartableObject with only the first column.
                    innerChartData = new ChartableObject();
                    innerChartData.AddDataSeries(chartData.DataSeriesCollection[0]);
                }

                Chart chart = ChartFactory.CreateChart(viewModel.SelectedChartType);
                chart.SelectionChanged += new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                chart.AdaptLegendWidth = true;
                this.charts.Add(chart);

                ChartCanvas chartCanvas = new ChartCanvas();
                chartCanvas.Padding = new Thickness(0);
                this.chartCanvases.Add(chartCanvas);

                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                this.grid.RowDefinitions.Add(rowDefinition);
                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = GridLength.Auto;
                this.grid.ColumnDefinitions.Add(columnDefinition);
                Grid.SetColumn(chartCanvas, 0);
                Grid.SetRow(chartCanvas, 0);
                this.grid.Children.Add(chartCanvas);

                // The canvas fills the panel less the margin, never below zero, and its viewport
                // and the chart's bounding rectangle match that size.
                chartCanvas.Width = this.ActualWidth - scrollBarSize >= 0 ? this.ActualWidth - scrollBarSize : 0;
                chartCanvas.Height = this.ActualHeight - scrollBarSize >= 0 ? this.ActualHeight - scrollBarSize : 0;
                chartCanvas.Viewport = new Rect(0, 0, chartCanvas.Width, chartCanvas.Height);
                chart.BoundingRect = chartCanvas.Viewport;

                chartCanvas.Data = innerChartData;
                viewModel.AttachChart(chart);
                chartCanvas.Chart = chart;
            }
            else if (viewModel.SectionChartOrganization == SectionChartType.HorizontalSectionChart)
            {
                // maxchart is the number of loop passes, and anzahlCharts is the number of charts
                // actually built. When the X-value series is among the columns it gets no chart of
                // its own, but is added to each other chart. For example, columns X, A and B with
                // XAxisValueFrom = X give maxchart 3, anzahlCharts 2, and charts A+X and B+X.
                double spaceForAllCharts = 0;
                int anzahlCharts = 0;
                int maxchart = 0;

                DataSeriesCollection collection = null;

                //Wenn Group-Modus muss die visuelle Darstellung entsprechend Angepasst werden.
                if (viewModel.SelectedDataGrouping == ChartDataGrouping.Value && viewModel.SelectedChartType == ChartType.StackedBar100)
                {
                    if (groupedData.Count == 0)
                    {
                        return false;
                    }

                    maxchart = groupedData.Count;
                    anzahlCharts = maxchart;
                }
                else
                {
                    //Feststellung der Maximalen Anzahl beschess
                    collection = chartData.GetDataSeriesCollection();
                    if (collection.Count == 0)
                    {
                        return false;
                    }

                    maxchart = collection.Count;
                    if (maxchart > 1 && collection.Contains(viewModel.XAxisValueFrom))
                    {
                        anzahlCharts = maxchart - 1;
                    }
                    else
                    {
                        anzahlCharts = maxchart;
                    }
                }

                bool isAdaptLegendWidthForSingleChart = true;
                Thickness padding = new Thickness(0);
                RowDefinition rowDefinition = new RowDefinition();
                rowDefinition.Height = GridLength.Auto;
                this.grid.RowDefinitions.Add(rowDefinition);
                int columnIndex = 0;

                for (int i = 0; i < maxchart; i++)
                {
                    ChartableObject innerChartData = new ChartableObject();
                    if (viewModel.SelectedDataGrouping == ChartDataGrouping.Value && viewModel.SelectedChartType == ChartType.StackedBar100)
                    {
                        innerChartData = groupedData[i];
                    }
                    else
                    {
                        // Skips the X-value series itself when there are several series.
                        if (maxchart > 1 && viewModel.XAxisValueFrom.Length > 0 && !viewModel.XAxisValueFrom.Equals(string.Empty) && collection[i].Key.Equals(viewModel.XAxisValueFrom))
                        {
                            continue;
                        }

                        innerChartData.AddDataSeries(collection[i]);
                        // Adds the X-value series after the chart's own series, looked up by key
                        // in the collection.
                        if (!viewModel.XAxisValueFrom.Equals(string.Empty) && !collection[i].Key.Equals(viewModel.XAxisValueFrom))
                        {
                            innerChartData.AddDataSeries(collection[viewModel.XAxisValueFrom]);
                        }
                    }

                    ColumnDefinition columnDefinition = new ColumnDefinition();
                    double spaceForActualChart = defaultSize;
                    // One chart takes the full width less the margin in an Auto column. Several
                    // charts divide the full ActualWidth, never below defaultSize. For example, 4
                    // charts in a 1000-wide panel get 250 each, and 8 charts get 200 each.
                    if (anzahlCharts == 1)
                    {
                        spaceForActualChart = this.ActualWidth - scrollBarSize;
                        columnDefinition.Width = GridLength.Auto;
                    }
                    else
                    {
                        if (this.ActualWidth / anzahlCharts > defaultSize)
                        {
                            spaceForActualChart = this.ActualWidth / anzahlCharts;
                        }
                        columnDefinition.Width = new GridLength(spaceForActualChart);
                    }

                    this.grid.ColumnDefinitions.Add(columnDefinition);

                    Chart chart = ChartFactory.CreateChart(viewModel.SelectedChartType);
                    chart.SelectionChanged += new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                    ChartCanvas chartCanvas = new ChartCanvas();

                    // Once there are several charts, legends are no longer adapted to width and
                    // each canvas gets 5 units of padding.
                    if (anzahlCharts > 1)
                    {
                        isAdaptLegendWidthForSingleChart = false;
                        padding = new Thickness(5);
                    }

                    chart.AdaptLegendWidth = isAdaptLegendWidthForSingleChart;
                    chartCanvas.Padding = padding;
                    this.charts.Add(chart);
                    this.chartCanvases.Add(chartCanvas);

                    // The chart is attached to the view model before its canvas receives data and
                    // chart, which matches the order used in the other layouts.
                    viewModel.AttachChart(chart);
                    Grid.SetColumn(chartCanvas, columnIndex);
                    Grid.SetRow(chartCanvas, 0);

                    this.grid.Children.Add(chartCanvas);

                    double canvasHeight = this.ActualHeight - scrollBarSize > 0 ? this.ActualHeight - scrollBarSize : 0;
                    if (spaceForActualChart < 0)
                    {
                        spaceForActualChart = 0;
                    }

                    chartCanvas.Width = spaceForActualChart;
                    chartCanvas.Height = canvasHeight;
                    chartCanvas.Viewport = new Rect(0, 0, spaceForActualChart, canvasHeight);

                    chart.BoundingRect = chartCanvas.Viewport;

                    chartCanvas.Data = innerChartData;
                    chartCanvas.Chart = chart;

                    // Running total of column widths, used as the grid width so the scroll viewer
                    // can scroll over every chart.
                    spaceForAllCharts += spaceForActualChart;
                    columnIndex++;
                }

                // A single chart keeps the NaN width set above and follows the panel.
                if (anzahlCharts > 1)
                {
                    this.grid.Width = spaceForAllCharts;
                    this.grid.UpdateLayout();
                }
            }
            else if (viewModel.SectionChartOrganization == SectionChartType.VerticalSectionChart)
            {
                // Vertical layout: the series and X-value rules are the same as in horizontal
                // mode, but the charts are stacked in rows of a single Auto column.
                int maxchart = 0;
                int anzahlCharts = 0;

                DataSeriesCollection collection = null;

                //Wenn Group-Modus muss die visuelle Darstellung entsprechend Angepasst werden.
                if (viewModel.SelectedDataGrouping == ChartDataGrouping.Value && viewModel.SelectedChartType == ChartType.StackedBar100)
                {
                    if (groupedData.Count == 0)
                    {
                        return false;
                    }

                    maxchart = groupedData.Count;
                    anzahlCharts = maxchart;
                }
                else
                {
                    //Feststellung der Maximalen Anzahl beschess
                    collection = chartData.GetDataSeriesCollection();
                    if (collection.Count == 0)
                    {
                        return false;
                    }

                    maxchart = collection.Count;
                    if (maxchart > 1 && collection.Contains(viewModel.XAxisValueFrom))
                    {
                        anzahlCharts = maxchart - 1;
                    }
                    else
                    {
                        anzahlCharts = maxchart;
                    }
                }

                ColumnDefinition columnDefinition = new ColumnDefinition();
                columnDefinition.Width = GridLength.Auto;
                this.grid.ColumnDefinitions.Add(columnDefinition);

                int countOfItems;
                if (anzahlCharts == 1)
                {
                    countOfItems = 1;
                }
                else
                {
                    countOfItems = anzahlCharts;
                }

                // One chart gets the full height less the margin. Several charts divide the full
                // ActualHeight, never below defaultSize. For example, 2 charts in a 610-high panel
                // get 305 each, and 5 charts get 200 each, for a 1000-high grid.
                double spaceForAllCharts = 0;
                GridLength spaceForActualChart = new GridLength(defaultSize);
                if (countOfItems == 1)
                {
                    spaceForActualChart = new GridLength(this.ActualHeight - scrollBarSize > 0 ? this.ActualHeight - scrollBarSize : 0);
                }
                else
                {
                    spaceForAllCharts = this.ActualHeight / countOfItems;
                    if (spaceForAllCharts > defaultSize)
                    {
                        spaceForActualChart = new GridLength(spaceForAllCharts);
                    }
                }

                // spaceForAllCharts is reused from zero as the running total of row heights, which
                // later becomes the grid height.
                spaceForAllCharts = 0;
                for (int i = 0; i < countOfItems; i++)
                {
                    RowDefinition rowDefinition = new RowDefinition();
                    rowDefinition.Height = spaceForActualChart;
                    this.grid.RowDefinitions.Add(rowDefinition);
                    spaceForAllCharts += spaceForActualChart.Value;
                }

                bool isAdaptLegendWidthForSingleChart = true;
                Thickness padding = new Thickness(0);
                int chartIndex = 0;
                // The series are walked from last to first while rows are filled from the bottom
                // up, so the first series lands in row 0. A skipped X-value series does not use up
                // a row. For example, columns X, A and B put B in row 1 and A in row 0.
                chartIndex = countOfItems - 1;

                for (int i = maxchart - 1; i >= 0; i--)
                {
                    ChartableObject innerChartData = new ChartableObject();
                    if (viewModel.SelectedDataGrouping == ChartDataGrouping.Value && viewModel.SelectedChartType == ChartType.StackedBar100)
                    {
                        innerChartData = groupedData[i];
                    }
                    else
                    {
                        if (maxchart > 1 && viewModel.XAxisValueFrom.Length > 0 && !viewModel.XAxisValueFrom.Equals(string.Empty) && collection[i].Key.Equals(viewModel.XAxisValueFrom))
                        {
                            continue;
                        }

                        innerChartData.AddDataSeries(collection[i]);
                        if (!viewModel.XAxisValueFrom.Equals(string.Empty) && !collection[i].Key.Equals(viewModel.XAxisValueFrom))
                        {
                            innerChartData.AddDataSeries(collection[viewModel.XAxisValueFrom]);
                        }
                    }

                    Chart chart = ChartFactory.CreateChart(viewModel.SelectedChartType);
                    chart.SelectionChanged += new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                    this.charts.Add(chart);

                    ChartCanvas chartCanvas = new ChartCanvas();

                    // Padding and legend adaptation follow the same rule as in the horizontal
                    // layout: several rows mean 5 units of padding and no legend adaptation.
                    if (countOfItems > 1)
                    {
                        isAdaptLegendWidthForSingleChart = false;
                        padding = new Thickness(5);
                    }

                    chart.AdaptLegendWidth = isAdaptLegendWidthForSingleChart;
                    chartCanvas.Padding = padding;
                    this.chartCanvases.Add(chartCanvas);

                    viewModel.AttachChart(chart);
                    Grid.SetColumn(chartCanvas, 0);
                    Grid.SetRow(chartCanvas, chartIndex);

                    this.grid.Children.Add(chartCanvas);

                    double width = this.ActualWidth - scrollBarSize > 0 ? this.ActualWidth - scrollBarSize : 0;
                    chartCanvas.Width = width;
                    chartCanvas.Height = spaceForActualChart.Value;
                    chartCanvas.Viewport = new Rect(0, 0, width, spaceForActualChart.Value);

                    chart.BoundingRect = chartCanvas.Viewport;

                    chartCanvas.Data = innerChartData;
                    chartCanvas.Chart = chart;

                    chartIndex--;
                }

                // An explicit grid height is set only when there are several rows, so a single
                // chart follows the panel height.
                if (this.chartCanvases.Count > 1 && countOfItems > 1)
                {
                    this.grid.Height = spaceForAllCharts;
                    this.grid.UpdateLayout();
                }
            }
            else if (viewModel.SectionChartOrganization == SectionChartType.Multi)
            {
                // Multi layout: a two-column grid filled row by row. The series and X-value rules
                // are the same as in the other sectioned layouts.
                int maxchart = 0;
                int anzahlCharts = 0;
                DataSeriesCollection collection = chartData.GetDataSeriesCollection();

                //Wenn Group-Modus muss die visuelle Darstellung entsprechend Angepasst werden.
                if (viewModel.SelectedDataGrouping == ChartDataGrouping.Value && viewModel.SelectedChartType == ChartType.StackedBar100)
                {
                    if (groupedData.Count == 0)
                    {
                        return false;
                    }

                    maxchart = groupedData.Count;
                    anzahlCharts = maxchart;
                }
                else
                {
                    //Feststellung der Maximalen Anzahl beschess
                    collection = chartData.GetDataSeriesCollection();
                    if (collection.Count == 0)
                    {
                        return false;
                    }

                    maxchart = collection.Count;
                    if (collection.Count > 1 && collection.Contains(viewModel.XAxisValueFrom))
                    {
                        anzahlCharts = maxchart - 1;
                    }
                    else
                    {
                        anzahlCharts = maxchart;
                    }
                }

                //Layout beschess
                ColumnDefinition columnDefinition1 = new ColumnDefinition();
                columnDefinition1.Width = GridLength.Auto;
                this.grid.ColumnDefinitions.Add(columnDefinition1);
                if (anzahlCharts > 1)
                {
                    columnDefinition1 = new ColumnDefinition();
                    columnDefinition1.Width = GridLength.Auto;
                    this.grid.ColumnDefinitions.Add(columnDefinition1);
                }

                // The row count is half the chart count rounded up. For example, 5 charts need 3
                // rows and 4 charts need 2.
                int countOfItems;
                if (anzahlCharts == 1)
                {
                    countOfItems = 1;
                }
                else if (anzahlCharts % 2 != 0)
                {
                    countOfItems = anzahlCharts / 2 + 1;
                }
                else
                {
                    countOfItems = anzahlCharts / 2;
                }

                // Row heights follow the vertical rule, but are divided by the row count. For
                // example, 3 rows in a 900-high panel get 300 each.
                double spaceForAllCharts = 0;
                GridLength spaceForActualChart = new GridLength(defaultSize);
                if (countOfItems == 1)
                {
                    spaceForActualChart = new GridLength(this.ActualHeight - scrollBarSize > 0 ? this.ActualHeight - scrollBarSize : 0);
                }
                else
                {
                    spaceForAllCharts = this.ActualHeight / countOfItems;
                    if (spaceForAllCharts > defaultSize)
                    {
                        spaceForActualChart = new GridLength(spaceForAllCharts);
                    }
                }

                spaceForAllCharts = 0;
                for (int i = 0; i < countOfItems; i++)
                {
                    RowDefinition rowDefinition1 = new RowDefinition();
                    rowDefinition1.Height = spaceForActualChart;
                    this.grid.RowDefinitions.Add(rowDefinition1);
                    spaceForAllCharts += spaceForActualChart.Value;
                }

                bool isAdaptLegendWidthForSingleChart = true;
                Thickness padding = new Thickness(0);
                // The chart position counts down from the last one as the series are walked
                // backwards. Position k goes to column k % 2 and row k / 2, so position 3 lands in
                // column 1, row 1, and the first series sits top left.
                int chartIndex = anzahlCharts - 1;

                for (int i = maxchart - 1; i >= 0; i--)
                {
                    ChartableObject innerChartData = new ChartableObject();
                    if (viewModel.SelectedDataGrouping == ChartDataGrouping.Value && viewModel.SelectedChartType == ChartType.StackedBar100)
                    {
                        innerChartData = groupedData[i];
                    }
                    else
                    {
                        if (maxchart > 1 && viewModel.XAxisValueFrom.Length > 0 && !viewModel.XAxisValueFrom.Equals(string.Empty) && collection[i].Key.Equals(viewModel.XAxisValueFrom))
                        {
                            continue;
                        }

                        innerChartData.AddDataSeries(collection[i]);
                        if (!viewModel.XAxisValueFrom.Equals(string.Empty) && !collection[i].Key.Equals(viewModel.XAxisValueFrom))
                        {
                            innerChartData.AddDataSeries(collection[viewModel.XAxisValueFrom]);
                        }
                    }

                    Chart chart = ChartFactory.CreateChart(viewModel.SelectedChartType);
                    chart.SelectionChanged += new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                    this.charts.Add(chart);
                    viewModel.AttachChart(chart);

                    ChartCanvas chartCanvas = new ChartCanvas();
                    if (anzahlCharts > 1)
                    {
                        isAdaptLegendWidthForSingleChart = false;
                        padding = new Thickness(5);
                    }

                    chart.AdaptLegendWidth = isAdaptLegendWidthForSingleChart;
                    chartCanvas.Padding = padding;
                    this.chartCanvases.Add(chartCanvas);

                    Grid.SetColumn(chartCanvas, chartIndex % 2);
                    Grid.SetRow(chartCanvas, chartIndex / 2);

                    this.grid.Children.Add(chartCanvas);

                    // Two charts share each row when there are several, so each canvas gets half
                    // the usable width.
                    double chartNumber = 1;
                    if (anzahlCharts > 1)
                    {
                        chartNumber = 2;
                    }

                    double width = this.ActualWidth - scrollBarSize > 0 ? this.ActualWidth - scrollBarSize : 0;
                    chartCanvas.Width = width / chartNumber;
                    chartCanvas.Height = spaceForActualChart.Value;
                    chartCanvas.Viewport = new Rect(0, 0, width / chartNumber, spaceForActualChart.Value);

                    chart.BoundingRect = chartCanvas.Viewport;

                    chartCanvas.Data = innerChartData;
                    chartCanvas.Chart = chart;

                    chartIndex--;
                }

                // An explicit grid height is set only when there are several rows.
                if (anzahlCharts > 1 && countOfItems > 1)
                {
                    this.grid.Height = spaceForAllCharts;
                    this.grid.UpdateLayout();
                }
            }

            // New canvases take on the control's current Visibility and are redrawn.
            foreach (ChartCanvas chartCanvas in this.chartCanvases)
            {
                chartCanvas.Visibility = this.Visibility;
                chartCanvas.InvalidateVisual();
            }

            // reset visibility.
            this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

            // Sums the definition sizes to decide which scroll bars are needed. An Auto length
            // counts as its Value of 1, so an Auto-sized layout never forces a scroll bar on its
            // own.
            double sizeOfAllRowDefinitions = 0;
            double sizeOfAllColumnDefinitions = 0;

            foreach (ColumnDefinition def in this.grid.ColumnDefinitions)
            {
                sizeOfAllColumnDefinitions += def.Width.Value;
            }

            foreach (RowDefinition def in this.grid.RowDefinitions)
            {
                sizeOfAllRowDefinitions += def.Height.Value;
            }

            if (sizeOfAllRowDefinitions <= this.ActualHeight)
            {
                this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }

            if (sizeOfAllColumnDefinitions <= this.ActualWidth)
            {
                this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;

            }

            // The single-chart layout never scrolls, whatever the sums gave.
            if (viewModel.SectionChartOrganization == SectionChartType.None)
            {
                this.scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                this.scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            }
            return true;
        }

        /// <summary>
        /// called when a new data source is selected
        /// </summary>
        private void SetNewData()
        {
            // Applies a new data source. The first data builds the charts, an empty source shows
            // the hint ribbon, the single-chart layout only swaps its canvas data, and sectioned
            // layouts are rebuilt.
            ChartViewModel viewModel = this.Viewer as ChartViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Clears the X-value source for the new data between FreezeEvents(true) and
            // FreezeEvents(false), so each new source starts with no column used for X values.
            viewModel.FreezeEvents(true);
            viewModel.XAxisValueFrom = string.Empty;
            viewModel.FreezeEvents(false);

            ChartableObject innerData = this.Data;
            if (this.Viewer != null && this.Data != null && innerData != null)
            {
                // First Collection
                if (this.charts.Count == 0 || this.chartCanvases.Count == 0)
                {
                    // No charts exist yet, so they are built now. If CreateCharts finds nothing to
                    // chart, the hint ribbon is shown instead.
                    bool chartsGenerated = this.CreateCharts(this.Data);
                    if (!chartsGenerated)
                    {
                        this.CreateInfoRibbon();
                    }
                }
                else
                {
                    //no-data-modus
                    if (this.Data.DataSeriesCollection == null || this.Data.DataSeriesCollection.Count == 0)
                    {
                        // An empty source shows the hint ribbon, and the code below still runs.
                        this.CreateInfoRibbon();
                    }
                    //Collection neu befüllen
                    if (viewModel.SectionChartOrganization == SectionChartType.None)
                    {
                        // The single-chart layout keeps its chart and only replaces the canvas
                        // data. A pie chart gets just the first series, and other types get the
                        // whole Data object.
                        ChartableObject newData = new ChartableObject();
                        if (viewModel.SelectedChartType == ChartType.Pie)
                        {
                            if (this.Data.DataSeriesCollection != null && this.Data.DataSeriesCollection.Count > 0)
                            {
                                newData.AddDataSeries(this.Data.DataSeriesCollection[0]);
                            }

                        }
                        else
                        {
                            newData = this.Data;
                        }
                        this.chartCanvases[0].Data = newData;
                    }
                    else
                    {
                        this.CreateCharts(this.Data);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a click in any chart into view model state. A Ctrl+click on a plot extends the
        /// selection, and any other click first clears the selected plots in every chart. Legend
        /// clicks mark the legend in all charts. Axis clicks pick the matching axis view model and
        /// seed it from the charts. Plot clicks rebuild the active PlotViewModel from the selected
        /// plots.
        /// </summary>
        private void Chart_SelectionChanged(object sender, ChartSelectionChangedEventArgs e)
        {
            ChartSensitiveArea sensitiveArea = e.Type;
            object selection = e.Selection;
            Key pressedKey = e.PressedKey;

            bool ctrlKeyPressed = false;
            if (pressedKey == Key.LeftCtrl || pressedKey == Key.RightCtrl)
            {
                ctrlKeyPressed = true;
            }

            if (e.Type != ChartSensitiveArea.Plot || !ctrlKeyPressed)
            {
                this.selectedPlots.Clear();
                foreach (Chart chart in this.charts)
                {
                    chart.DeselectAllPlots();
                }
            }

            // Every chart's sensitive area is reset here, and the branches below set it again
            // where they need to.
            foreach (Chart chart in this.charts)
            {
                chart.SelectedSensitiveArea = ChartSensitiveArea.None;
            }

            ChartViewModel viewModel = this.Viewer as ChartViewModel;
            // A click on nothing clears both the active plot and the active axis view model.
            if (selection == null)
            {
                viewModel.ActivePlotViewModel = null;
                viewModel.ActiveAxisViewModel = null;
                return;
            }
            else if (sensitiveArea == ChartSensitiveArea.Legend)
            {
                foreach (Chart chart in this.charts)
                {
                    chart.SelectedSensitiveArea = ChartSensitiveArea.Legend;
                }

                viewModel.ActiveAxisViewModel = null;
            }
            else if (sensitiveArea == ChartSensitiveArea.XAxisBottom)
            {
                // The abscissa is numeric for scatter charts and a category axis for all other
                // types. The axis view model is then seeded from the charts' bottom X axis.
                viewModel.ActiveAxisViewModel = viewModel.XAxisBottomViewModel;
                if (viewModel.SelectedChartType == ChartType.Scatter)
                {
                    viewModel.ActiveAxisViewModel.AxisType = AxisType.Numeric;
                }
                else
                {
                    viewModel.ActiveAxisViewModel.AxisType = AxisType.Category;
                }

                this.SetActiveAbscissaAxisViewModel(viewModel.XAxisBottomViewModel);
            }
            else if (sensitiveArea == ChartSensitiveArea.XAxisTop)
            {
                viewModel.ActiveAxisViewModel = viewModel.XAxisTopViewModel;
                if (viewModel.SelectedChartType == ChartType.Scatter)
                {
                    viewModel.ActiveAxisViewModel.AxisType = AxisType.Numeric;
                }
                else
                {
                    viewModel.ActiveAxisViewModel.AxisType = AxisType.Category;
                }

                this.SetActiveAbscissaAxisViewModel(viewModel.XAxisTopViewModel);
            }
            else if (sensitiveArea == ChartSensitiveArea.YAxisLeft)
            {
                // Both Y axes are value axes. The axis view model is then seeded from the chart
                // with the highest range, as chosen by SetActiveOrdinateAxisViewModel.
                viewModel.ActiveAxisViewModel = viewModel.YAxisLeftViewModel;
                viewModel.ActiveAxisViewModel.AxisType = AxisType.Value;

                this.SetActiveOrdinateAxisViewModel(viewModel.YAxisLeftViewModel);
            }
            else if (sensitiveArea == ChartSensitiveArea.YAxisRight)
            {
                viewModel.ActiveAxisViewModel = viewModel.YAxisRightViewModel;
                viewModel.ActiveAxisViewModel.AxisType = AxisType.Value;

                this.SetActiveOrdinateAxisViewModel(viewModel.YAxisRightViewModel);
            }
            else if (sensitiveArea == ChartSensitiveArea.Plot)
            {
                // A plot click carries its PlotSettings as the selection. Its key is remembered in
                // selKey and its name is passed to the view model.
                PlotSettings plotSettings = (PlotSettings)selection;
                string key = plotSettings.Key;
                this.selKey = key;
                viewModel.SelectedSeriaName = plotSettings.Name;

                if (ctrlKeyPressed)
                {
                    // A Ctrl+click toggles the plot in the selection. The series name list is then
                    // copied out and refilled with new items that have the same values and texts.
                    if (this.selectedPlots.Contains(key))
                    {
                        this.selectedPlots.Remove(key);
                    }
                    else
                    {
                        this.selectedPlots.Add(plotSettings);
                    }

                    MetadataListItemCollection items = new MetadataListItemCollection();

                    for (int i = 0; i < viewModel.SeriesNamesListItems.Count; i++)
                    {
                        items.Add(new MetadataListItem(viewModel.SeriesNamesListItems[i].Value, viewModel.SeriesNamesListItems[i].Text));
                    }

                    viewModel.SeriesNamesListItems.Clear();

                    for (int i = 0; i < items.Count; i++)
                    {
                        viewModel.SeriesNamesListItems.Add(new MetadataListItem(items[i].Value, items[i].Text));
                    }
                }
                else
                {
                    // A plain plot click cleared the set at the top of the method, so this plot
                    // becomes the only selected one.
                    this.selectedPlots.Add(plotSettings);
                }

                // Every chart reselects the whole set, so a series highlighted in one chart is
                // also highlighted in the others.
                foreach (Chart chart in this.charts)
                {
                    chart.DeselectAllPlots();
                    foreach (PlotSettings setting in this.selectedPlots)
                    {
                        chart.SelectPlot(setting.Key);
                    }
                }

                // The previous plot view model is unsubscribed before it is replaced, so its
                // changes no longer reach the charts.
                if (viewModel.ActivePlotViewModel != null)
                {
                    viewModel.ActivePlotViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.ActivePlotViewModel_PropertyChanged);

                    viewModel.ActivePlotViewModel = null;
                }

                if (this.selectedPlots.Count != 0)
                {
                    PlotViewModel newPlotViewModel = new PlotViewModel();
                    newPlotViewModel.InitFromSelectedPlots(this.selectedPlots);
                    viewModel.ActivePlotViewModel = newPlotViewModel;
                    viewModel.ActivePlotViewModel.PropertyChanged += new PropertyChangedEventHandler(this.ActivePlotViewModel_PropertyChanged);

                    // With one plot selected, the series list is moved to its key only if the list
                    // does not already show it. With several plots, the new plot view model
                    // receives fresh copies of the plot type, visibility and axis choices.
                    if (this.selectedPlots.Count == 1)
                    {
                        if (viewModel.SeriesNamesListItem.Value != null)
                        {
                            if (viewModel.SeriesNamesListItem.Value.ToString() != plotSettings.Key)
                            {
                                viewModel.SeriesNamesListItem = viewModel.SeriesNamesListItems.GetAtValue(key);
                            }
                        }
                        else
                        {
                            viewModel.SeriesNamesListItem = viewModel.SeriesNamesListItems.GetAtValue(key);
                        }
                    }
                    else
                    {
                        viewModel.ActivePlotViewModel.PlotTypeItems.Clear();
                        viewModel.ActivePlotViewModel.VisibleItems.Clear();
                        viewModel.ActivePlotViewModel.AxisItems.Clear();

                        for (int i = 0; i < viewModel.PlotTypeItems.Count; i++)
                        {
                            viewModel.ActivePlotViewModel.PlotTypeItems.Add(new MetadataListItem(viewModel.PlotTypeItems[i].Value, viewModel.PlotTypeItems[i].Text));
                        }
                        for (int i = 0; i < viewModel.VisibleItems.Count; i++)
                        {
                            viewModel.ActivePlotViewModel.VisibleItems.Add(new MetadataListItem(viewModel.VisibleItems[i].Value, viewModel.VisibleItems[i].Text));
                        }
                        for (int i = 0; i < viewModel.AxisItems.Count; i++)
                        {
                            viewModel.ActivePlotViewModel.AxisItems.Add(new MetadataListItem(viewModel.AxisItems[i].Value, viewModel.AxisItems[i].Text));
                        }
                    }

                }
                // A plot selection clears the active axis view model.
                viewModel.ActiveAxisViewModel = null;
            }
        }

        private void DataChanged()
        {
            // Rebuilds from the new data first, then closes the IsNewSource gate so that later
            // assignments store values without rebuilding, and finally clears the active axis view
            // model.
            this.SetNewData();
            this.IsNewSource = false;

            ChartViewModel viewModel = this.Viewer as ChartViewModel;
            if (viewModel != null)
            {
                viewModel.ActiveAxisViewModel = null;
            }
        }

        private void ChangeChartType()
        {
            // Replaces every chart with a new chart of the selected type on the existing canvases.
            // Each new chart keeps the old chart's Key and its canvas's viewport. Each canvas
            // loses its data, a legend placed in the chart area moves to the bottom, and the X
            // axis types follow the new chart type.
            ChartsCollection temp = new ChartsCollection();
            ChartType type = (this.Viewer as ChartViewModel).SelectedChartType;
            foreach (Chart chart in this.charts)
            {
                chart.SelectionChanged -= new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
            }

            (this.Viewer as ChartViewModel).RemoveAllCharts();

            for (int i = 0; i < this.charts.Count; i++)
            {
                Chart chart = ChartFactory.CreateChart(type);
                chart.SelectionChanged += new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                chart.AdaptLegendWidth = true;
                chart.Key = this.charts[i].Key;
                temp.Add(chart);

                this.chartCanvases[i].Data = null;
                chart.BoundingRect = this.chartCanvases[i].Viewport;
                this.chartCanvases[i].Chart = chart;
                (this.Viewer as ChartViewModel).AttachChart(chart);
                if ((this.Viewer as ChartViewModel).LegendViewModel.LegendPosition == LegendPosition.ChartArea)
                {
                    (this.Viewer as ChartViewModel).LegendViewModel.LegendPosition = LegendPosition.Bottom;
                }
                if (type == ChartType.StackedColumn || type == ChartType.StackedBar || type == ChartType.StackedBar100)
                {
                    (this.Viewer as ChartViewModel).XAxisBottomViewModel.AxisType = AxisType.Category;
                    (this.Viewer as ChartViewModel).XAxisTopViewModel.AxisType = AxisType.Category;
                }
                else if (type == ChartType.Scatter)
                {
                    (this.Viewer as ChartViewModel).XAxisBottomViewModel.AxisType = AxisType.Numeric;
                    (this.Viewer as ChartViewModel).XAxisTopViewModel.AxisType = AxisType.Numeric;
                }
            }

            // The new list replaces the old one, keeping the same indices as the canvases.
            this.charts = temp;
        }

        private void ChartControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a bound view model, a default ChartViewModel is created. Setting Viewer runs
            // Viewer_Changed, which subscribes this control to it.
            if (this.Viewer == null)
            {
                this.Viewer = new ChartViewModel(true);
            }
            else
            {
                (this.Viewer as ChartViewModel).PropertyChanged -= new PropertyChangedEventHandler(this.ChartViewModel_PropertyChanged);
                (this.Viewer as ChartViewModel).PropertyChanged += new PropertyChangedEventHandler(this.ChartViewModel_PropertyChanged);
            }

            for (int i = 0; i < this.charts.Count; i++)
            {
                this.charts[i].SelectionChanged -= new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                this.charts[i].SelectionChanged += new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
            }
        }

        private void ChartControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes from the view model and from every chart, so neither calls back into
            // this control while it is unloaded.
            if (this.Viewer != null)
            {
                (this.Viewer as ChartViewModel).PropertyChanged -= new PropertyChangedEventHandler(this.ChartViewModel_PropertyChanged);

                for (int i = 0; i < this.charts.Count; i++)
                {
                    this.charts[i].SelectionChanged -= new ChartSelectionChangedEventHandler(this.Chart_SelectionChanged);
                }
            }
        }

        /// <summary>
        /// Reorders the values of every series in Data in place, by the numeric values of the
        /// chosen series. It then rebuilds the charts and reapplies the plot settings collected
        /// beforehand, merged by key with the first one found winning. An empty key changes
        /// nothing.
        /// </summary>
        private void SortValues(string dataSerieKey, SortingOrder sortingOrder)
        {
            if (string.IsNullOrEmpty(dataSerieKey)) { return; }

            PlotSettingsCollection oldSettings = new PlotSettingsCollection();
            if (this.charts != null)
            {
                foreach (Chart chart in this.charts)
                {
                    PlotSettingsCollection collection = chart.GetPlotSettingsCollection();
                    foreach (PlotSettings setting in collection)
                    {
                        if (!oldSettings.Contains(setting.Key))
                        {
                            oldSettings.Add(setting);
                        }
                    }
                }
            }

            DataSeriesCollection originalCollection = this.Data.GetDataSeriesCollection();
            if (this.originalData == null)
            {
                this.originalData = this.Data.Clone() as ChartableObject;
            }

            // With no sorting order, the values of Data are restored from the snapshot, the charts
            // are rebuilt, and the collected plot settings are reapplied.
            if (sortingOrder == SortingOrder.None)
            {
                DataSeriesCollection setCollection = this.originalData.GetDataSeriesCollection();

                for (int i = 0; i < originalCollection.Count; i++)
                {
                    originalCollection[i].Values.Clear();
                    for (int j = 0; j < setCollection[i].Values.Count; j++)
                    {
                        originalCollection[i].Values.Add(setCollection[i].Values[j]);
                    }
                }

                this.CreateCharts(this.Data);

                foreach (Chart chart in this.charts)
                {
                    chart.InitFromPlotSettingsCollection(oldSettings, false);
                }
                return;
            }

            // A key that is not among the series leaves the data and the charts unchanged.
            if (originalCollection.Contains(dataSerieKey))
            {
                List<object> sortingOrderCollection = originalCollection[dataSerieKey].Values;
                double o1 = 0;
                double o2 = 0;

                // indices records the permutation: indices[j] is the original position of the
                // value that ends up at j. It starts as the identity, 0 to n - 1.
                int n = sortingOrderCollection.Count;
                int[] indices = new int[n];
                for (int i = 0; i < n; i++)
                {
                    indices[i] = i;
                }

                // An adjacent-swap sort of the key series that swaps the matching entries of
                // indices at the same time. A value that cannot be converted to double skips its
                // pair, leaving both values where they are.
                for (int i = 1; i < n; ++i)
                {
                    for (int j = 0; j < n - i; ++j)
                    {
                        if (o1.GetType() != typeof(DBNull) && o2.GetType() != typeof(DBNull))
                        {
                            try
                            {
                                o1 = Convert.ToDouble(sortingOrderCollection[j]);
                            }
                            catch
                            {
                                continue;
                            }

                            try
                            {
                                o2 = Convert.ToDouble(sortingOrderCollection[j + 1]);
                            }
                            catch
                            {
                                continue;
                            }

                            // Ascending example: key values [3, 1, 2] become [1, 2, 3], with
                            // indices [1, 2, 0]. The first pass swaps 3 and 1, then 3 and 2. The
                            // second pass finds 1 and 2 already in order.
                            if (sortingOrder == SortingOrder.Ascending)
                            {
                                if (o1 > o2)
                                {
                                    object t = sortingOrderCollection[j];
                                    sortingOrderCollection[j] = sortingOrderCollection[j + 1];
                                    sortingOrderCollection[j + 1] = t;

                                    t = indices[j];
                                    indices[j] = indices[j + 1];
                                    indices[j + 1] = Convert.ToInt32(t);
                                }
                            }
                            else if (sortingOrder == SortingOrder.Descending)
                            {
                                if (o1 <= o2)
                                {
                                    object t = sortingOrderCollection[j];
                                    sortingOrderCollection[j] = sortingOrderCollection[j + 1];
                                    sortingOrderCollection[j + 1] = t;

                                    t = indices[j];
                                    indices[j] = indices[j + 1];
                                    indices[j + 1] = Convert.ToInt32(t);
                                }
                            }
                        }
                    }
                }
                // Every other series is copied into a buffer before it is cleared, then refilled
                // in the permuted order. Continuing the example, [a, b, c] becomes [b, c, a]. The
                // buffer has the length of the series being copied.
                for (int i = 0; i < originalCollection.Count; i++)
                {
                    if (!originalCollection[i].Key.Equals(dataSerieKey))
                    {
                        int count = originalCollection[i].Values.Count;
                        object[] range = new object[count];
                        originalCollection[i].Values.CopyTo(range, 0);
                        originalCollection[i].Values.Clear();

                        for (int j = 0; j < indices.Length; j++)
                        {
                            if (indices[j] < count)
                            {
                                originalCollection[i].Values.Add(range[indices[j]]);
                            }
                        }

                        for (int j = indices.Length; j < count; j++)
                        {
                            originalCollection[i].Values.Add(range[j]);
                        }
                    }
                }

                // The charts are rebuilt from the reordered Data, and the plot settings collected
                // before the sort are reapplied so styling carries over.
                this.CreateCharts(this.Data);

                foreach (Chart chart in this.charts)
                {
                    chart.InitFromPlotSettingsCollection(oldSettings, false);
                }
            }
        }

        private void CreateInfoRibbon()
        {
            // Replaces the grid contents with a single Auto-sized cell that holds the hint ribbon,
            // after clearing any explicit size and any charts' canvases.
            this.grid.Width = double.NaN;
            this.grid.Height = double.NaN;
            this.grid.Children.Clear();
            this.grid.RowDefinitions.Clear();
            this.grid.ColumnDefinitions.Clear();

            if (this.info == null)
            {
                this.info = new InfoRibbon();
            }
            this.info.Visibility = Visibility.Visible;

            // The hint text is fetched by resource key with a built-in fallback text. Literal
            // backslash-n sequences in it are then turned into real line breaks.
            string text = Localizer.Instance.GetString("ChartDisplayControl_InfoText", "locPlease select a Data Range in the data table\r\nand click on „New Data Source“ on the Chart Data Source Tab!");
            text = text.Replace("\\n", "\r\n");
            this.info.Text = text;

            RowDefinition rowDefinition = new RowDefinition();
            rowDefinition.Height = GridLength.Auto;
            this.grid.RowDefinitions.Add(rowDefinition);
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            this.grid.ColumnDefinitions.Add(columnDefinition);

            Grid.SetColumn(this.info, 0);
            Grid.SetRow(this.info, 0);

            this.grid.Children.Add(this.info);

            // The ribbon is sized to the panel less the margin, never below zero.
            // ChartControl_SizeChanged keeps that size current while Data has no series.
            if (this.info != null && this.info.Visibility == Visibility.Visible)
            {
                this.info.Width = this.ActualWidth - scrollBarSize > 0 ? this.ActualWidth - scrollBarSize : 0;
                this.info.MaxHeight = this.ActualHeight - scrollBarSize > 0 ? this.ActualHeight - scrollBarSize : 0;
            }
        }

    }
}
