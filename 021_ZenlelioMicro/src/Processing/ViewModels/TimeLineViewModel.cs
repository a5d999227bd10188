/*
 * Keeps a timeline chart in step with image acquisition and with the user's choice of channels and
 * data sources. Channel and source selectors are built from the document's channel settings. Their
 * PropertyChanged handlers enable or disable one another and raise ChannelItemSelectorChanged or
 * SourceItemSelectorChanged. UpdateChartData gathers intensity, ratio, temperature and focus
 * series, and RearrangeChartSource rebuilds the lazily created chart view model from them
 * according to the current selection. The time-axis maximum, timeline position and selection width
 * live on the chart settings view model, grow as new time values arrive, and are shared by every
 * public call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Provides a view model for <see cref="Zenlelio.Micro.Processing.Views.TimeLineView"/> and related views.
    /// </summary>
    public class TimeLineViewModel : ExtendedViewModelBase
    {
        /// <summary>
        /// Thresholds in seconds for the default selection width. Spans below TimeLowLimit get half
        /// the span, spans at or above TimeHightLimit get 3 percent, and spans between them are
        /// halved stepwise in SetSelectedTimeRangeSize.
        /// </summary>
        private const double TimeLowLimit = 120.0;
        private const double TimeHightLimit = 1900.0;
        /// <summary>
        /// Fractions of the axis span used as the selection width; the high limit is also the
        /// starting fraction of the stepwise halving.
        /// </summary>
        private const double ToolWidthLowLimit = 0.03;
        private const double ToolWidthHighLimit = 0.5;

        /// <summary>
        /// Created on the first read of CompositeChartViewModel. Several methods read this field
        /// directly, so they rely on the property having been read first.
        /// </summary>
        private MeasurementChartViewModel compositeChartViewModel;
        /// <summary>
        /// Starts true, so the Ratio channel selector is visible unless a caller hides it.
        /// </summary>
        private bool isRatioChartVisible = true;
        /// <summary>
        /// Gates SetCurrentTimeLinePosition and the document-based SetTimeLinePosition overload;
        /// changing it raises no notification.
        /// </summary>
        private bool isTimeLinePositionChangeEnabled = true;
        private MetadataListItemSelectorCollection channelItemSelectors;
        private MetadataListItemSelectorCollection sourceItemSelectors;
        /// <summary>
        /// Rebuilt by UpdateChartData and read by RearrangeChartSource; any of the three may be
        /// null when its source data is missing.
        /// </summary>
        private DataSeriesCollection intensityDataSeriesCollection;
        private DataSeriesCollection temperatureDataSeriesCollection;
        private DataSeriesCollection focusDataSeriesCollection;
        /// <summary>
        /// Set once SetSelectedTimeRangeSize stores a positive width, so the width is computed only
        /// once until SetCurrentTimeLinePosition clears the flag after growing the axis.
        /// </summary>
        private bool isTimeLineSelectionRangeSizeSet;
        /// <summary>
        /// Marker count last seen by SetTimeLineViewXAxisRange.
        /// </summary>
        private int markersCount;

        /// <summary>
        /// Event fired when a channel item selector changes.
        /// </summary>
        internal event EventHandler<MetadataListItemSelectionEventArgs> ChannelItemSelectorChanged;

        /// <summary>
        /// Event fired when a source item selector changes.
        /// </summary>
        internal event EventHandler<MetadataListItemSelectionEventArgs> SourceItemSelectorChanged;

        /// <summary>
        /// Gets the view model of <see cref="MeasurementChartView"/>.
        /// </summary>
        public MeasurementChartViewModel CompositeChartViewModel
        {
            get
            {
                // Created on the first read; the moving timeline and the 0.1 Y-axis step are
                // applied only at creation.
                if (this.compositeChartViewModel == null)
                {
                    this.compositeChartViewModel = new MeasurementChartViewModel();
                    this.compositeChartViewModel.ChartSettingsViewModel.IsTimeLineMoving = true;
                    this.compositeChartViewModel.ChartSettingsViewModel.YAxisSmallChange = 0.1;
                    // Removing the handler before adding it leaves exactly one subscription, so
                    // TimeLinePosition and SelectedTimeRangeSize changes are forwarded once.
                    this.compositeChartViewModel.ChartSettingsViewModel.PropertyChanged -= this.OnChartSettingsViewModelPropertyChanged;
                    this.compositeChartViewModel.ChartSettingsViewModel.PropertyChanged += this.OnChartSettingsViewModelPropertyChanged;
                }

                return this.compositeChartViewModel;
            }
        }

        /// <summary>
        /// Gets or sets whether the chart of RatioValueSource is visible or not.
        /// </summary>
        public bool IsRatioChartVisible
        {
            get
            {
                return this.isRatioChartVisible;
            }

            set
            {
                // Only a real change updates the Ratio selector and notifies bindings.
                // OnRatioChartVisibleChanged runs before the notification, so listeners already
                // see the selector updated.
                if (this.isRatioChartVisible != value)
                {
                    this.isRatioChartVisible = value;
                    this.OnRatioChartVisibleChanged();
                    this.OnPropertyChanged("IsRatioChartVisible");
                }
            }
        }

        /// <summary>
        /// Gets the measurement chart's channel item selectors used as callback object of streaming binning control.
        /// </summary>
        public MetadataListItemSelectorCollection ChannelItemSelectors
        {
            get
            {
                // Created empty on the first read; ResetChannelItemSelectors fills it.
                if (this.channelItemSelectors == null)
                {
                    this.channelItemSelectors = new MetadataListItemSelectorCollection();
                }

                return this.channelItemSelectors;
            }
        }

        /// <summary>
        /// Gets the measurement chart's source item selectors.
        /// </summary>
        public MetadataListItemSelectorCollection SourceItemSelectors
        {
            get
            {
                // Created empty on the first read; ResetSourceItemSelectors fills it with the
                // Chart, Temperature and Focus selectors, but only while it is still empty.
                if (this.sourceItemSelectors == null)
                {
                    this.sourceItemSelectors = new MetadataListItemSelectorCollection();
                }

                return this.sourceItemSelectors;
            }
        }

        /// <summary>
        /// Gets whether multiple source selection is enabled.
        /// </summary>
        public bool IsSourceSelectionEnabled
        {
            get
            {
                // Counts the selected sources other than EventMarker and returns true while fewer
                // than two are selected. With only Chart selected the count is 1 and the result is
                // true. With Chart and Temperature selected it is 2 and the result is false, which
                // makes HandleSourceItemSelection disable the unselected sources.
                int count = 0;
                foreach (MetadataListItemSelector selector in this.SourceItemSelectors)
                {
                    if (!selector.IsSelected || selector.Id == PhysiologyChartDataSource.EventMarker.ToString())
                    {
                        continue;
                    }

                    count++;
                }

                return count < 2;
            }
        }

        /// <summary>
        /// Gets or sets whether changing time line position is enabled.
        /// </summary>
        public bool IsTimeLinePositionChangeEnabled
        {
            get
            {
                return this.isTimeLinePositionChangeEnabled;
            }

            set
            {
                // Callers switch this off to stop SetCurrentTimeLinePosition and the
                // document-based SetTimeLinePosition from moving the timeline.
                this.isTimeLinePositionChangeEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets whether time line view is initialized or not.
        /// </summary>
        public bool IsTimeLineViewXAxisRangeSet
        {
            // Becomes true once SetTimeLineViewXAxisRange has stored a usable axis maximum;
            // setting it back to false makes the next call recompute the maximum.
            get;
            set;
        }

        /// <summary>
        /// Gets the data series key prefix from the itemSelector.
        /// </summary>
        /// <param name="itemSelector">The MetadataListItemSelector object.</param>
        /// <returns>Returns the data series key prefix vaue in string.</returns>
        public static string GetChannelDataSeriesKeyPrefixFrom(MetadataListItemSelector itemSelector)
        {
            // A null selector, or an Id other than Intensity or Ratio, yields an empty prefix.
            if (itemSelector == null)
            {
                return string.Empty;
            }

            string prefix = string.Empty;

            // Intensity prefixes carry the selector's Value, which ResetChannelItemSelectors sets
            // to the channel's index, so Value 2 gives the Intensity name followed by
            // "_Channel_2". Ratio uses one shared prefix that every ratio series matches.
            if (itemSelector.Id == ChartValueType.Intensity.ToString())
            {
                prefix = ChartValueType.Intensity.ToString() + "_Channel_" + itemSelector.Value;
            }
            else if (itemSelector.Id == ChartValueType.Ratio.ToString())
            {
                prefix = ChartValueType.Ratio.ToString() + "_";
            }

            return prefix;
        }

        /// <summary>
        /// Initailzes and registers the neccessary events.
        /// </summary>
        /// <param name="imageDocument">The current image document.</param>
        public void Initialize(ImageDocument imageDocument)
        {
            // A running experiment defers selector creation. Only DataChanged is subscribed, and
            // OnImageDocumentDataChanged builds the selectors once the document reports a
            // dimension change; a finished document builds them at once.
            if (imageDocument == null)
            {
                return;
            }

            this.RegisterSelectorPropertyChangedEvents();

            if (ExperimentHelper.IsExperimentRunning(imageDocument))
            {
                // Removing before adding keeps a single subscription when Initialize is called
                // again for the same document.
                imageDocument.DataChanged -= this.OnImageDocumentDataChanged;
                imageDocument.DataChanged += this.OnImageDocumentDataChanged;
                // TimeLineAffectsRender is true only while acquisition runs and false for a
                // completed document.
                this.CompositeChartViewModel.ChartSettingsViewModel.TimeLineAffectsRender = true;
                return;
            }

            this.ResetItemSelectors(imageDocument.Metadata.DisplaySetting.Channels);
            this.CompositeChartViewModel.ChartSettingsViewModel.TimeLineAffectsRender = false;
        }

        /// <summary>
        /// Uninitailzes and unregisters the event handler.
        /// </summary>
        /// <param name="oldImage">The image document to uninitailze.</param>
        public void Uninitialize(ImageDocument oldImage)
        {
            // Selector handlers are removed whether or not a document is given; the selectors
            // themselves stay in their collections.
            this.UnregisterSelectorPropertyChangedEvents();

            if (oldImage != null)
            {
                oldImage.DataChanged -= this.OnImageDocumentDataChanged;
            }
        }

        /// <summary>
        /// Sets the chart's data series.
        /// </summary>
        /// <param name="dataSplitDisplayViewModel">Contains physiology operation data.</param>
        public void UpdateChartData(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            if (dataSplitDisplayViewModel == null)
            {
                return;
            }

            // Intensity must be gathered first, because GetExtraDataSeries trims temperature and
            // focus series to the length of the first intensity series. The chart is rebuilt only
            // when at least one of the three collections exists.
            this.intensityDataSeriesCollection = this.GetIntensityDataSeries(dataSplitDisplayViewModel);
            this.temperatureDataSeriesCollection = this.GetExtraDataSeries(dataSplitDisplayViewModel, PhysiologyChartDataSource.Temperature.ToString());
            this.focusDataSeriesCollection = this.GetExtraDataSeries(dataSplitDisplayViewModel, PhysiologyChartDataSource.Focus.ToString());

            if (this.intensityDataSeriesCollection != null || this.temperatureDataSeriesCollection != null || this.focusDataSeriesCollection != null)
            {
                this.RearrangeChartSource();
            }
        }

        /// <summary>
        /// Sets the channel data series visibility from chart plot settings from itemsSelector.
        /// </summary>
        /// <param name="chartPlotSettingsCollection">The PlotSettingsCollection object</param>
        /// <param name="itemSelector">The MetadataListItemSelector object.</param>
        /// <returns>Flag indicates whether the channel selection changing has functional changes.</returns>
        public bool SetChannelDataSeriesVisibility(PlotSettingsCollection chartPlotSettingsCollection, MetadataListItemSelector itemSelector)
        {
            // Channel visibility is applied only while the Chart source is selected. Otherwise
            // nothing changes and false is returned, leaving source visibility to
            // SetSourceDataSeriesVisibility.
            if (chartPlotSettingsCollection == null || itemSelector == null || !this.IsSourceItemSelected(PhysiologyChartDataSource.Chart))
            {
                return false;
            }

            bool isChanged = false;
            // An empty prefix, as returned for an unrecognised selector Id, matches every key
            // through StartsWith.
            string channelDataSeriesKeyPrefix = TimeLineViewModel.GetChannelDataSeriesKeyPrefixFrom(itemSelector);
            foreach (PlotSettings plotSettings in chartPlotSettingsCollection)
            {
                if (plotSettings.Key.StartsWith(channelDataSeriesKeyPrefix))
                {
                    //// Intensity / Ratio
                    if (plotSettings.Visible != itemSelector.IsSelected)
                    {
                        // A setting is written and counted only when its visibility differs, so a
                        // true result means at least one series actually switched.
                        plotSettings.Visible = itemSelector.IsSelected;
                        isChanged = true;
                    }
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Sets the channel data series visibility from chart plot settings based on itemsSelector's selected state.
        /// </summary>
        /// <param name="chartPlotSettingsCollection">The PlotSettingsCollection object</param>
        /// <returns>Flag indicates whether the channel selection changing has functional changes.</returns>
        public bool SetChannelDataSeriesVisibility(PlotSettingsCollection chartPlotSettingsCollection)
        {
            if (chartPlotSettingsCollection == null)
            {
                return false;
            }

            // Every channel selector is applied. The result is true if any one of them changed a
            // series, and the loop does not stop at the first change.
            bool result = false;
            foreach (MetadataListItemSelector itemSelector in this.ChannelItemSelectors)
            {
                if (this.SetChannelDataSeriesVisibility(chartPlotSettingsCollection, itemSelector))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the source data series visibility from chart plot settings from itemSelectors.
        /// </summary>
        /// <param name="chartPlotSettingsCollection">The PlotSettingsCollection object.</param>
        /// <returns>Flag indicates whether the source selection changing has functional changes.</returns>
        public bool SetSourceDataSeriesVisibility(PlotSettingsCollection chartPlotSettingsCollection)
        {
            bool result = false;
            // Each source is applied in turn without stopping early, so a selector later in the
            // list can override the axis visibility set by an earlier one.
            foreach (MetadataListItemSelector itemSelector in this.SourceItemSelectors)
            {
                if (this.SetSourceDataSeriesVisibility(chartPlotSettingsCollection, itemSelector))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the source data series visibility from chart plot settings from itemsSelector's selected state.
        /// </summary>
        /// <param name="chartPlotSettingsCollection">The PlotSettingsCollection object.</param>
        /// <param name="itemSelector">The MetadataListItemSelector object.</param>
        /// <returns>Flag indicates whether the source selection changing has functional changes.</returns>
        public bool SetSourceDataSeriesVisibility(PlotSettingsCollection chartPlotSettingsCollection, MetadataListItemSelector itemSelector)
        {
            if (chartPlotSettingsCollection == null || itemSelector == null)
            {
                return false;
            }

            bool isChanged = false;
            // The Chart source controls intensity and ratio series as a group; other sources match
            // every plot key that contains their Id anywhere.
            if (itemSelector.Id == PhysiologyChartDataSource.Chart.ToString())
            {
                if (itemSelector.IsSelected)
                {
                    // When Chart is selected, the per-channel selection decides which intensity
                    // and ratio series show.
                    isChanged = this.SetChannelDataSeriesVisibility(chartPlotSettingsCollection);
                }
                else
                {
                    // When Chart is deselected, every key containing Intensity or Ratio is hidden,
                    // and the result is true even if those series were already hidden.
                    foreach (PlotSettings plotSettings in chartPlotSettingsCollection)
                    {
                        //// Chart: show or hide Intensity and Ratio data
                        if (plotSettings.Key.Contains(ChartValueType.Intensity.ToString()) || plotSettings.Key.Contains(ChartValueType.Ratio.ToString()))
                        {
                            plotSettings.Visible = false;
                            isChanged = true;
                        }
                    }
                }

                // The left axis is shown here when Chart is selected; deselecting Chart leaves its
                // visibility as it was.
                if (itemSelector.IsSelected)
                {
                    this.CompositeChartViewModel.ChartSettingsViewModel.YAxisLeftVisible = itemSelector.IsSelected;
                }
            }
            else
            {
                // Because matching is by substring, an Id such as Focus matches every
                // focus-related key, so all of a source's series switch together.
                foreach (PlotSettings plotSettings in chartPlotSettingsCollection)
                {
                    if (!plotSettings.Key.Contains(itemSelector.Id))
                    {
                        continue;
                    }

                    //// Non Intensity/ Ratio
                    if (plotSettings.Visible != itemSelector.IsSelected)
                    {
                        plotSettings.Visible = itemSelector.IsSelected;
                        isChanged = true;
                    }

                    // Axis visibility follows the last matching series on each side, so when
                    // several series share an axis the final one decides.
                    if (plotSettings.Axis == AxisLinePosition.Left)
                    {
                        this.CompositeChartViewModel.ChartSettingsViewModel.YAxisLeftVisible = plotSettings.Visible;
                    }
                    else if (plotSettings.Axis == AxisLinePosition.Right)
                    {
                        this.CompositeChartViewModel.ChartSettingsViewModel.YAxisRightVisible = plotSettings.Visible;
                    }
                }
            }

            // Scaling types are re-applied only after some visibility actually changed.
            if (isChanged)
            {
                this.SetAxisScalingType();
            }

            return isChanged;
        }

        /// <summary>
        /// Verifies whether the data series related to item selector id is in chart's plot settings collection.
        /// </summary>
        /// <param name="chartPlotSettingsCollection">The PlotSettingsCollection object.</param>
        /// <param name="itemSelector">The MetadataListItemSelector object.</param>
        /// <returns>Flag indicating whether the specified data series exists in the chart or not.</returns>
        public bool IsSourceDataSeriesInChart(PlotSettingsCollection chartPlotSettingsCollection, MetadataListItemSelector itemSelector)
        {
            // Returns true as soon as any plot key contains the selector Id, using the same
            // substring match as SetSourceDataSeriesVisibility.
            if (chartPlotSettingsCollection == null || itemSelector == null)
            {
                return false;
            }

            foreach (PlotSettings plotSettings in chartPlotSettingsCollection)
            {
                if (plotSettings.Key.Contains(itemSelector.Id))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rearranges chart data series from data source selection.
        /// </summary>
        public void RearrangeChartSource()
        {
            // The chart is cleared and fully rebuilt on each call. Fields are used directly, so
            // the chart view model must already exist through CompositeChartViewModel and the
            // source selectors through ResetSourceItemSelectors.
            this.compositeChartViewModel.ChartData.DataSeriesCollection.Clear();

            // A source is available when its collection holds at least one non-zero double outside
            // the index series, as decided by IsDataSourceValid.
            bool isIntensityDataSourceAvailable = this.IsDataSourceAvailable(PhysiologyChartDataSource.Chart.ToString());
            bool isTemperatureDataSourceAvailable = this.IsDataSourceAvailable(PhysiologyChartDataSource.Temperature.ToString());
            bool isFocusDataSourceAvailable = this.IsDataSourceAvailable(PhysiologyChartDataSource.Focus.ToString());
            bool isIntensitySelected = this.IsSourceItemSelected(PhysiologyChartDataSource.Chart);
            bool isRatioSelected = this.IsChannelItemSelected(ChartValueType.Ratio);

            // First layout: intensity or ratio is wanted and intensity data exists, so that data
            // goes on the left axis and temperature and focus on the right. Otherwise the second
            // layout keeps only the Id series and lets temperature take the left axis.
            if ((isIntensitySelected == true || isRatioSelected == true) && isIntensityDataSourceAvailable == true)
            {
                if (isIntensitySelected == true)
                {
                    this.AddDataSeries(
                        this.intensityDataSeriesCollection,
                        null,
                        AxisLinePosition.Left,
                        PhysiologyChartDataSource.Chart.ToLocalizedString());
                }
                else if (isRatioSelected && this.intensityDataSeriesCollection != null)
                {
                    // Ratio alone keeps the time series named by XAxisValueSource and every key
                    // containing Ratio, dropping the per-channel intensity series.
                    DataSeriesCollection ratioDataSeriesCollection = new DataSeriesCollection();
                    foreach (DataSeries dataSeries in this.intensityDataSeriesCollection)
                    {
                        if (!string.IsNullOrEmpty(dataSeries.Key)
                            && (dataSeries.Key == this.CompositeChartViewModel.XAxisValueSource
                                    || dataSeries.Key.Contains(ChartValueType.Ratio.ToString())))
                        {
                            ratioDataSeriesCollection.Add(dataSeries);
                        }
                    }

                    this.AddDataSeries(
                        ratioDataSeriesCollection,
                        null,
                        AxisLinePosition.Left,
                        PhysiologyChartDataSource.Chart.ToLocalizedString());
                }

                // Selector properties are written while iterating. Each write can raise the
                // selector's PropertyChanged and so reach OnSourceItemSelectorPropertyChanged and
                // SourceItemSelectorChanged.
                foreach (MetadataListItemSelector selector in this.sourceItemSelectors)
                {
                    if (selector.Id == PhysiologyChartDataSource.Chart.ToString())
                    {
                        // This branch already required intensity data, so the Chart selector is
                        // enabled here.
                        if (isIntensityDataSourceAvailable == true)
                        {
                            selector.IsEnabled = true;
                        }
                        else
                        {
                            selector.IsEnabled = false;
                        }
                    }

                    // An unavailable source is also deselected, so it does not stay selected while
                    // disabled.
                    if (selector.Id == PhysiologyChartDataSource.Temperature.ToString())
                    {
                        if (isTemperatureDataSourceAvailable == true)
                        {
                            selector.IsEnabled = true;
                            if (selector.IsSelected)
                            {
                                this.AddDataSeries(
                                    this.temperatureDataSeriesCollection,
                                    Brushes.OrangeRed,
                                    AxisLinePosition.Right,
                                    PhysiologyChartDataSource.Temperature.ToLocalizedString());
                                // The break ends the selector loop, so selectors after this one
                                // are not visited in this call.
                                break;
                            }
                        }
                        else
                        {
                            selector.IsSelected = false;
                            selector.IsEnabled = false;
                        }
                    }

                    if (selector.Id == PhysiologyChartDataSource.Focus.ToString())
                    {
                        if (isFocusDataSourceAvailable == true)
                        {
                            selector.IsEnabled = true;
                            if (selector.IsSelected)
                            {
                                this.AddDataSeries(
                                    this.focusDataSeriesCollection,
                                    Brushes.Yellow,
                                    AxisLinePosition.Right,
                                    PhysiologyChartDataSource.Focus.ToLocalizedString());
                                break;
                            }
                        }
                        else
                        {
                            selector.IsSelected = false;
                            selector.IsEnabled = false;
                        }
                    }
                }
            }
            else
            {
                // Without intensity or ratio, only the series keyed Id is taken from the intensity
                // collection, and the remaining sources fill the axes.
                if (this.intensityDataSeriesCollection != null && this.intensityDataSeriesCollection.Contains("Id"))
                {
                    this.compositeChartViewModel.ChartData.AddDataSeries(this.intensityDataSeriesCollection["Id"]);

                    if (this.sourceItemSelectors != null)
                    {
                        bool isAnyNonFocusSourceSelected = false;
                        // Selectors are visited in the order ResetSourceItemSelectors added them:
                        // Chart, Temperature, Focus. So when Focus is reached, the flag already
                        // records whether Chart or Temperature is enabled and selected.
                        foreach (MetadataListItemSelector selector in this.sourceItemSelectors)
                        {
                            if (selector.Id == PhysiologyChartDataSource.Chart.ToString())
                            {
                                isAnyNonFocusSourceSelected = isAnyNonFocusSourceSelected || (selector.IsEnabled && selector.IsSelected);
                            }
                            else if (selector.Id == PhysiologyChartDataSource.Temperature.ToString())
                            {
                                if (isTemperatureDataSourceAvailable == true)
                                {
                                    selector.IsEnabled = true;
                                    if (selector.IsSelected)
                                    {
                                        // Temperature goes on the left axis in this layout, since
                                        // no intensity data occupies it.
                                        this.AddDataSeries(
                                            this.temperatureDataSeriesCollection,
                                            Brushes.OrangeRed,
                                            AxisLinePosition.Left,
                                            PhysiologyChartDataSource.Temperature.ToLocalizedString());
                                    }
                                }
                                else
                                {
                                    selector.IsSelected = false;
                                    selector.IsEnabled = false;
                                }

                                isAnyNonFocusSourceSelected =
                                    isAnyNonFocusSourceSelected || (selector.IsSelected && selector.IsEnabled);
                            }
                            else if (selector.Id == PhysiologyChartDataSource.Focus.ToString())
                            {
                                if (isFocusDataSourceAvailable == true)
                                {
                                    selector.IsEnabled = true;
                                    if (isAnyNonFocusSourceSelected == false)
                                    {
                                        // ensure that at least one item is selected, if none of other chart data source is selected/available, enable focus chart source.
                                        selector.IsSelected = true;
                                    }

                                    if (selector.IsSelected)
                                    {
                                        // Counts every enabled and selected source, Focus
                                        // included, to decide how the focus series are split
                                        // between the axes.
                                        int selectedSourceCount = 0;
                                        foreach (MetadataListItemSelector sourceSelector in this.sourceItemSelectors)
                                        {
                                            if (sourceSelector.IsSelected && sourceSelector.IsEnabled)
                                            {
                                                selectedSourceCount++;
                                            }
                                        }

                                        // IsDataSourceValid has already proved the focus
                                        // collection non-null and non-empty here. With another
                                        // source also shown, or only one focus series, all focus
                                        // series share the right axis. When focus is shown alone
                                        // with at least two series, the first goes left as Focus
                                        // Position and the rest go right as Relative Focus.
                                        if (selectedSourceCount > 1 || this.focusDataSeriesCollection.Count < 2)
                                        {
                                            this.AddDataSeries(
                                                this.focusDataSeriesCollection,
                                                Brushes.Yellow,
                                                AxisLinePosition.Right,
                                                PhysiologyChartDataSource.Focus.ToLocalizedString());
                                        }
                                        else if (this.focusDataSeriesCollection.Count > 1)
                                        {
                                            DataSeriesCollection focusDataSeriesColleciton = new DataSeriesCollection();
                                            DataSeriesCollection imageRelFocusDataSeriesCollection = new DataSeriesCollection();
                                            for (int i = 0; i < this.focusDataSeriesCollection.Count; i++)
                                            {
                                                if (i == 0)
                                                {
                                                    focusDataSeriesColleciton.Add(this.focusDataSeriesCollection[i]);
                                                }
                                                else
                                                {
                                                    imageRelFocusDataSeriesCollection.Add(this.focusDataSeriesCollection[i]);
                                                }
                                            }

                                            // Captions come from the localizer, with English text
                                            // as the fallback.
                                            string focusPositionAxisCaption = Localizer.Instance.GetString("DataSource_FocusPosition", "Focus Position");
                                            string imageRelFocusPositionAxisCaption = Localizer.Instance.GetString("DataSource_ImageRelFocusPosition", "Relative Focus");
                                            this.AddDataSeries(focusDataSeriesColleciton, Brushes.Yellow, AxisLinePosition.Left, focusPositionAxisCaption);
                                            this.AddDataSeries(imageRelFocusDataSeriesCollection, Brushes.Green, AxisLinePosition.Right, imageRelFocusPositionAxisCaption);
                                        }
                                    }
                                }
                                else
                                {
                                    selector.IsSelected = false;
                                    selector.IsEnabled = false;
                                }
                            }
                        }
                    }
                }
            }

            // The series were changed in place, so this notification makes bindings re-read
            // ChartData.
            this.compositeChartViewModel.RaisePropertyChanged("ChartData");
        }

        /// <summary>
        /// Sets x and y axis range of charts.
        /// </summary>
        /// <param name="chart">The chart instance to set range.</param>
        public void SetChartAxisRange(PhysiologyChart chart)
        {
            if (chart == null)
            {
                return;
            }

            // Only a positive maximum that differs from the chart's current one is written, so the
            // chart axis is left untouched when nothing changed.
            TimingSection timing = new TimingSection(this, 3, "SetChartAxisRange");
            if (this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue > 0.0 &&
                Math.Abs(chart.XAxis.MaxValue - this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue) > double.Epsilon)
            {
                chart.XAxis.MaxValue = this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue;
            }

            timing.Stop();
        }

        /// <summary>
        /// Sets x axis range of time line view.
        /// </summary>
        /// <param name="imageDocument">The current image document.</param>
        public void SetTimeLineViewXAxisRange(ImageDocument imageDocument)
        {
            if (imageDocument == null)
            {
                return;
            }

            TimeSeriesSetup timeSeriesSetup = ExperimentHelper.GetTimeSeriesSetupFromActiveExperiment();

            // The stored marker count is refreshed whenever the length of the marker list changes.
            if (this.CompositeChartViewModel.ChartSettingsViewModel.MarkersValues != null
                && this.CompositeChartViewModel.ChartSettingsViewModel.MarkersValues.Count != this.markersCount)
            {
                this.markersCount = this.CompositeChartViewModel.ChartSettingsViewModel.MarkersValues.Count;
            }

            // The axis maximum is computed once. Later calls go straight to the selection-width
            // step until IsTimeLineViewXAxisRangeSet is cleared.
            if (!this.IsTimeLineViewXAxisRangeSet)
            {
                TimingSection timing = new TimingSection(this, 4, "SetTimeLineViewXAxisRange");
                // While acquiring with more than one time point, the range comes from the
                // experiment setup; otherwise it comes from the recorded times of the document.
                if (ExperimentHelper.IsExperimentRunning(imageDocument) && imageDocument.Bounds.SizeT > 1)
                {
                    DataSeries xAxisDataSeries = this.GetTimeLineViewXAxisDataSeries();
                    if (xAxisDataSeries != null && xAxisDataSeries.Values.Count > 1)
                    {
                        double experimentTimeRange = this.GetExperimentTimeRange(imageDocument);
                        // GetExperimentTimeRange returns double.MinValue when there is no setup or
                        // no time values. Returning here leaves the flag false, so a later call
                        // tries again.
                        if (experimentTimeRange == double.MinValue)
                        {
                            return;
                        }

                        double xAxisMaxValue = experimentTimeRange;
                        double durationsTime = 0.0;
                        // Marker spans are added so the axis also fits them. A range of 600 with
                        // markers from 10 to 40 and from 100 to 120 gives 600 + 30 + 20 = 650.
                        // Math.Abs makes a marker whose end precedes its start count the same.
                        if (CompositeChartViewModel.ChartSettingsViewModel.MarkersValues != null)
                        {
                            foreach (ChartMarkerData marker in CompositeChartViewModel.ChartSettingsViewModel.MarkersValues)
                            {
                                durationsTime += Math.Abs(marker.EndPositionX - marker.StartPositionX);
                            }
                        }

                        this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue = xAxisMaxValue + durationsTime;
                        this.IsTimeLineViewXAxisRangeSet = true;
                    }
                }
                else
                {
                    // For a finished document the maximum is the relative time from the first to
                    // the last time point, in the current axis unit; negative results are clamped
                    // to zero.
                    double xAxisMaxValue = PhysiologyHelper.GetRelativeTime(imageDocument, 0, imageDocument.Bounds.SizeT - 1, this.CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit);
                    this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue = Math.Max(0.0, xAxisMaxValue);

                    // A zero maximum leaves the flag unset, so a later call can retry once time
                    // data exists.
                    if (this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue > 0.0)
                    {
                        this.IsTimeLineViewXAxisRangeSet = true;
                    }
                }

                timing.Stop();
            }

            // The selection width comes after the maximum because SetSelectedTimeRangeSize derives
            // the width from XAxisMaxValue.
            if (!this.isTimeLineSelectionRangeSizeSet)
            {
                this.SetSelectedTimeRangeSize();
            }
        }

        /// <summary>
        /// Sets the current time position in chart linking tool.
        /// </summary>
        public void SetCurrentTimeLinePosition()
        {
            // Moves the timeline to the newest time value as acquisition adds data.
            if (!this.IsTimeLinePositionChangeEnabled)
            {
                return;
            }

            DataSeries xAxisDataSeries = this.GetTimeLineViewXAxisDataSeries();
            if (xAxisDataSeries == null || xAxisDataSeries.Values.Count == 0)
            {
                return;
            }

            TimingSection timing = new TimingSection(this, 2, "SetCurrentTimeLinePosition");

            // The last x value is cast straight to double, so the time series must hold doubles,
            // as SetXAxisDataSeries fills it.
            double xAxisCurrentLastValue = (double)xAxisDataSeries.Values[xAxisDataSeries.Values.Count - 1];

            // When the newest time reaches the axis maximum, the axis and the position maximum are
            // doubled and the selection width is recomputed for the wider axis. A last value of
            // 300 with a maximum of 250 makes both 600. A zero last value never triggers growth.
            if (Math.Abs(xAxisCurrentLastValue) > double.Epsilon && this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue <= xAxisCurrentLastValue)
            {
                this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue = xAxisCurrentLastValue * 2;
                this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePositionMaxium = xAxisCurrentLastValue * 2;
                // Clearing the flag lets SetSelectedTimeRangeSize compute again, because that
                // method returns at once while the flag is set.
                this.isTimeLineSelectionRangeSizeSet = false;
                this.SetSelectedTimeRangeSize();
            }

            this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePosition = xAxisCurrentLastValue;

            timing.Stop();
        }

        /// <summary>
        /// Resets current time position which is max value in the chart linking tool to the data series last value.
        /// </summary>
        public void SetMaxTimeLinePosition()
        {
            // Without any time values the maximum is left as it was.
            DataSeries xAxisDataSeries = this.GetTimeLineViewXAxisDataSeries();
            if (xAxisDataSeries == null || xAxisDataSeries.Values.Count == 0)
            {
                return;
            }

            TimingSection timing = new TimingSection(this, 1, "SetMaxTimeLinePosition");

            double xAxisCurrentLastValue = (double)xAxisDataSeries.Values[xAxisDataSeries.Values.Count - 1];

            // The position maximum becomes exactly the newest time value, unlike
            // SetCurrentTimeLinePosition, which doubles it when growing the axis.
            this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePositionMaxium = xAxisCurrentLastValue;

            timing.Stop();
        }

        /// <summary>
        /// Resets the current time position by add 1 second in case the time line doesn't match.
        /// </summary>
        public void ResetMaxTimeLinePosition()
        {
            // The maximum is first raised by one axis unit and then set to the newest time value,
            // so the final assignment differs from the prior value even when the newest time
            // equals the old maximum. With no time series, SetMaxTimeLinePosition returns early
            // and the maximum stays one unit higher.
            this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePositionMaxium = this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePositionMaxium + 1;
            this.SetMaxTimeLinePosition();
        }

        /// <summary>
        /// Sets time line view's parameters.
        /// </summary>
        /// <param name="isExperimentRunning">Flag indicating whether the experiment is running or not.</param>
        public void SetTimeLineParameters(bool isExperimentRunning)
        {
            // The position maximum is reset first. A finished experiment then uses consistent
            // selection opacity and re-announces SelectedTimeRangeSize so views redraw the
            // selection.
            this.SetMaxTimeLinePosition();

            this.CompositeChartViewModel.ChartSettingsViewModel.HasSelectionRangeConsistentOpacity = !isExperimentRunning;

            if (!isExperimentRunning)
            {
                this.CompositeChartViewModel.ChartSettingsViewModel.RaisePropertyChanged("SelectedTimeRangeSize");
            }
        }

        /// <summary>
        /// Sets time line position.
        /// </summary>
        /// <param name="timeLinePosition">Time line position.</param>
        /// <param name="followAcquisition">Flag indicates whether follow acquisition or not.</param>
        public void SetTimeLinePosition(double timeLinePosition, bool followAcquisition)
        {
            // The axis doubles when the position reaches or passes it, so position 500 with
            // maximum 400 gives 1000; unlike SetCurrentTimeLinePosition, the selection width is
            // not recomputed.
            if (this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue <= timeLinePosition)
            {
                this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue = timeLinePosition * 2;
            }

            this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePosition = timeLinePosition;
        }

        /// <summary>
        /// Sets time line position.
        /// </summary>
        /// <param name="imageDocument">The image document to get relative time.</param>
        /// <param name="currentTimePoint">The current T time point.</param>
        /// <param name="followAcquisition">Flag indicates whether follow acquisition or not.</param>
        public void SetTimeLinePosition(ImageDocument imageDocument, int currentTimePoint, bool followAcquisition)
        {
            // Because && binds tighter than ||, the call is ignored either when acquisition runs
            // and is being followed, or whenever position changes are disabled.
            if (ExperimentHelper.IsExperimentRunning(imageDocument) == true && followAcquisition == true
                || !this.IsTimeLinePositionChangeEnabled)
            {
                return;
            }

            // The position is the time from the first time point to currentTimePoint, in the
            // current axis unit; the axis maximum is not checked here.
            double relativeTime = PhysiologyHelper.GetRelativeTime(imageDocument, 0, currentTimePoint, this.CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit);

            this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePosition = relativeTime;
        }

        /// <summary>
        /// Changes the display time unit of time line view.
        /// </summary>
        /// <param name="newTimeUnit">The new display time unit.</param>
        public void ChangeDisplayTimeUnit(TimeUnit newTimeUnit)
        {
            // The settings unit is set first, then the chart view model is updated for the new
            // unit. The position and range are reset last, so they read the state after both
            // steps.
            this.CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit = newTimeUnit;
            this.CompositeChartViewModel.ChangeDisplayTimeUnit(newTimeUnit);
            this.ResetTimeLinePositionAndRange();
        }

        /// <summary>
        /// Resets the Time Line Position and the Range to the values defined for maximum zoom of the Time Line.
        /// </summary>
        public void ResetTimeLinePositionAndRange()
        {
            // Both values come from the settings view model's own getters; this method only writes
            // them back.
            this.CompositeChartViewModel.ChartSettingsViewModel.TimeLinePosition = this.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeLinePosition();
            this.CompositeChartViewModel.ChartSettingsViewModel.SelectedTimeRangeSize = this.CompositeChartViewModel.ChartSettingsViewModel.GetCurrentTimeRangeSelectionSize();
        }

        /// <summary>
        /// Resets Left and Right Axis Scaling Type
        /// </summary>
        public void SetAxisScalingType()
        {
            // Bug 41077. Changing scaling type to default behaviour in order to fix layout
            AxisScalingType lScalingType = this.CompositeChartViewModel.ChartSettingsViewModel.YAxisLeftScalingType;
            // Each scaling type is switched to Custom and then back to its saved value, so its
            // setter runs again with the original type. If the saved type is already Custom, both
            // assignments leave it as Custom.
            this.CompositeChartViewModel.ChartSettingsViewModel.YAxisLeftScalingType = AxisScalingType.Custom;
            this.CompositeChartViewModel.ChartSettingsViewModel.YAxisLeftScalingType = lScalingType;
            lScalingType = this.CompositeChartViewModel.ChartSettingsViewModel.YAxisRightScalingType;
            this.CompositeChartViewModel.ChartSettingsViewModel.YAxisRightScalingType = AxisScalingType.Custom;
            this.CompositeChartViewModel.ChartSettingsViewModel.YAxisRightScalingType = lScalingType;
        }

        /// <summary>
        /// Adds the basic data series.
        /// </summary>
        /// <param name="measurementData">The measurement data to specify x value source.</param>
        public void SetXAxisDataSeries(MeasurementDataProvider measurementData)
        {
            // Returns early when the time series already exists, so repeated calls add it only
            // once.
            if (measurementData == null || measurementData.ImageData == null
                || (this.CompositeChartViewModel.ChartData.DataSeriesCollection != null
                && this.CompositeChartViewModel.ChartData.DataSeriesCollection.Contains(this.CompositeChartViewModel.XAxisValueSource)))
            {
                return;
            }

            SingleColorDataSeries timeDataSeries = new SingleColorDataSeries();

            timeDataSeries.Key = this.CompositeChartViewModel.XAxisValueSource;
            timeDataSeries.Name = timeDataSeries.Key;
            // The transparent color keeps the time series as an x source without a visible line of
            // its own.
            timeDataSeries.Color = Brushes.Transparent;
            timeDataSeries.UnitFormat = measurementData.XAxisUnit.ToLocalizedString();

            this.CompositeChartViewModel.ChartData.AddDataSeries(timeDataSeries);

            DateTime baseTime = measurementData.GetBaseTime();
            // Indices run over the document's time bounds, so StartT 3 with SizeT 4 covers indices
            // 3 to 6.
            int start = measurementData.ImageData.Bounds.StartT;
            int end = start + measurementData.ImageData.Bounds.SizeT;

            for (int i = start; i < end; i++)
            {
                double relativeTime = measurementData.GetRelativeTime(i, baseTime);
                // The first non-positive time after absolute index 0 ends the loop, so the series
                // keeps only the times before it; a non-positive value at index 0 is still stored.
                if (relativeTime <= 0 && i != 0)
                {
                    // skip negative value, this can happen in timer setup with pattern
                    return;
                }

                timeDataSeries.Values.Add(relativeTime);
            }
        }

        /// <summary>
        /// Checks whether EventMarker item selector has selected status.
        /// </summary>
        /// <returns>Flag indicating whether EventMarker item is selected or not.</returns>
        public bool IsEventMarkerVisible()
        {
            // Before any source selectors exist the marker counts as visible. Once they exist, it
            // is visible only if an EventMarker selector is present and selected.
            if (this.sourceItemSelectors != null)
            {
                foreach (MetadataListItemSelector eventSelector in this.sourceItemSelectors)
                {
                    if (eventSelector.Id == PhysiologyChartDataSource.EventMarker.ToString())
                    {
                        return eventSelector.IsSelected;
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whether specified item selector has selected status.
        /// </summary>
        /// <param name="chartDataSource">The specified chart data source.</param>
        /// <returns>Flag indicating whether specified item selector is selected or not.</returns>
        public bool IsSourceItemSelected(PhysiologyChartDataSource chartDataSource)
        {
            // Returns the state of the first selector with the given Id, or false when there is
            // none or the collection was never created.
            if (this.sourceItemSelectors != null)
            {
                foreach (MetadataListItemSelector itemSelector in this.sourceItemSelectors)
                {
                    if (itemSelector.Id == chartDataSource.ToString())
                    {
                        return itemSelector.IsSelected;
                    }
                }
            }

            return false;
        }

        #region Private methods

        /// <summary>
        /// The method which sets TimeLine Selected Range
        /// </summary>
        private void SetSelectedTimeRangeSize()
        {
            // Returns when a width is already set or when XAxisMaxValue is an extreme value or not
            // a finite number, so no width is derived from an unset axis.
            if (this.isTimeLineSelectionRangeSizeSet
                || this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue == double.MinValue
                || this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue == double.MaxValue
                || double.IsNegativeInfinity(this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue)
                || double.IsPositiveInfinity(this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue)
                || double.IsNaN(this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue))
            {
                return;
            }

            // The axis maximum is converted to seconds so the second-based limits apply whatever
            // XAxisUnit is.
            double timeRangeSpanInSeconds =
                    PhysiologyHelper.ConvertToTimeSpan(this.CompositeChartViewModel.ChartSettingsViewModel.XAxisMaxValue, this.CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit).TotalSeconds;
            // the intial range size of TimeLineSelectionTool which ranges from 0 <= timeLinePosition <= XAxisMaxValue is set to:
            // 50% of the actual range (if lastImageAcquisitionTime is < 120s)
            // 3% of the actual range (if lastImageAcquisitionTime >=1900 s)
            // between the lower and the higher limits (if lastImageAcquisitionTime is between 120s and 1900s)
            double selectedTimeRangeSize = this.CompositeChartViewModel.ChartSettingsViewModel.SelectedTimeRangeSize;
            // Worked values: 60 s gives 0.5 × 60 = 30 s, and 2000 s gives 0.03 × 2000 = 60 s.
            if (timeRangeSpanInSeconds < TimeLowLimit)
            {
                selectedTimeRangeSize = ToolWidthHighLimit * timeRangeSpanInSeconds;
            }
            else if (timeRangeSpanInSeconds >= TimeHightLimit)
            {
                selectedTimeRangeSize = ToolWidthLowLimit * timeRangeSpanInSeconds;
            }
            else
            {
                // Between the limits the span is halved repeatedly, and the fraction is halved
                // each time the halved span still exceeds 120 s. For 600 s, 300 gives 0.25, 150
                // gives 0.125 and 75 stops, so the width is 75 s. For 200 s the first halving
                // gives 100, the fraction stays 0.5 and the width is 100 s.
                double toolWidthPercentage = ToolWidthHighLimit;
                double interVariable = timeRangeSpanInSeconds;
                while (toolWidthPercentage > ToolWidthLowLimit && interVariable > TimeLowLimit)
                {
                    interVariable = interVariable / 2;
                    if (interVariable > TimeLowLimit)
                    {
                        toolWidthPercentage = toolWidthPercentage / 2;
                    }
                }

                selectedTimeRangeSize = timeRangeSpanInSeconds * toolWidthPercentage;
            }

            // The width in seconds is converted back into the axis unit before it is stored. Only
            // a positive result marks it as set, so a zero span is retried later.
            this.CompositeChartViewModel.ChartSettingsViewModel.SelectedTimeRangeSize = PhysiologyHelper.ConverTimeSpan(TimeSpan.FromSeconds(selectedTimeRangeSize), this.CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit);
            if (this.CompositeChartViewModel.ChartSettingsViewModel.SelectedTimeRangeSize > 0)
            {
                this.isTimeLineSelectionRangeSizeSet = true;
            }
        }

        /// <summary>
        /// Gets the data series value from chart's XAxisValueSource key.
        /// </summary>
        /// <returns>Returns the instance of DataSeries.</returns>
        private DataSeries GetTimeLineViewXAxisDataSeries()
        {
            // Returns the series keyed by XAxisValueSource, or null when the chart has no data or
            // no such series.
            if (this.CompositeChartViewModel.ChartData != null && this.CompositeChartViewModel.ChartData.DataSeriesCollection != null
                && this.CompositeChartViewModel.ChartData.DataSeriesCollection.Count > 0)
            {
                if (this.CompositeChartViewModel.ChartData.DataSeriesCollection.Contains(this.CompositeChartViewModel.XAxisValueSource))
                {
                    return this.CompositeChartViewModel.ChartData.DataSeriesCollection[this.CompositeChartViewModel.XAxisValueSource];
                }
            }

            return null;
        }

        private void SetYAxisLeft(string caption, bool visible, AxisScalingType scalingType, double min, double max)
        {
            // Sets caption, visibility and range, with the scaling type assigned last;
            // SetYAxisRight below does the same for the right axis.
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisLeftCaption = caption;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisLeftVisible = visible;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisLeftMinValue = min;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisLeftMaxValue = max;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisLeftScalingType = scalingType;
        }

        private void SetYAxisRight(string caption, bool visible, AxisScalingType scalingType, double min, double max)
        {
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisRightCaption = caption;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisRightVisible = visible;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisRightMinValue = min;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisRightMaxValue = max;
            this.compositeChartViewModel.ChartSettingsViewModel.YAxisRightScalingType = scalingType;
        }

        private void AddDataSeries(DataSeriesCollection dataSeriesCollection)
        {
            if (dataSeriesCollection == null)
            {
                return;
            }

            // Series whose key is already in the chart are skipped, so each key appears once. Any
            // exception while adding ends the loop silently and keeps the series added before it.
            try
            {
                foreach (DataSeries dataSeries in dataSeriesCollection)
                {
                    if (this.compositeChartViewModel.ChartData.DataSeriesCollection == null || !this.compositeChartViewModel.ChartData.DataSeriesCollection.Contains(dataSeries.Key))
                    {
                        this.compositeChartViewModel.ChartData.AddDataSeries(dataSeries);
                    }
                }
            }
            catch
            {
            }
        }

        private void AddDataSeries(DataSeriesCollection dataSeriesCollection, Brush color, AxisLinePosition axisPosition, string axisCaption)
        {
            if (dataSeriesCollection == null)
            {
                return;
            }

            // The series objects are changed in place, so the new color and axis side also show in
            // any other collection holding the same instances. Each item must be a
            // SingleColorDataSeries, or the cast in the loop throws.
            foreach (SingleColorDataSeries dataSeries in dataSeriesCollection)
            {
                // A null color keeps each series' own color, as the intensity and ratio layouts
                // use.
                if (color != null)
                {
                    dataSeries.Color = color;
                }

                dataSeries.AxisPosition = axisPosition;
            }

            this.AddDataSeries(dataSeriesCollection);

            // The chosen axis gets this caption and is shown, even when the collection was empty.
            if (axisPosition == AxisLinePosition.Left)
            {
                this.compositeChartViewModel.ChartSettingsViewModel.YAxisLeftCaption = axisCaption;
                this.compositeChartViewModel.ChartSettingsViewModel.YAxisLeftVisible = true;
            }
            else if (axisPosition == AxisLinePosition.Right)
            {
                this.compositeChartViewModel.ChartSettingsViewModel.YAxisRightCaption = axisCaption;
                this.compositeChartViewModel.ChartSettingsViewModel.YAxisRightVisible = true;
            }
        }

        /// <summary>
        /// Gets the result value from dataSplitDisplayViewModel object.
        /// It will be objects which contain all values of the plot result.
        /// </summary>
        /// <param name="dataSplitDisplayViewModel">The DataSplitDisplayViewModel object</param>
        /// <returns>DataSeriesCollection instance indicate all channels's information and ratio information of a one-time plot result</returns>
        private DataSeriesCollection GetIntensityDataSeries(DataSplitDisplayViewModel dataSplitDisplayViewModel)
        {
            // Returns null when the composite chart or its series are missing; the ratio chart is
            // optional.
            if (dataSplitDisplayViewModel == null || dataSplitDisplayViewModel.CompositeChartViewModel == null ||
                dataSplitDisplayViewModel.CompositeChartViewModel.ChartData.DataSeriesCollection == null)
            {
                return null;
            }

            DataSeriesCollection dataSeriesCollection = new DataSeriesCollection();

            int intensityCount = dataSplitDisplayViewModel.CompositeChartViewModel.ChartData.DataSeriesCollection.Count;
            DataSeries[] intensityArray = new DataSeries[intensityCount];
            // CopyTo copies references, so the result shares the composite chart's series objects,
            // while the ratio series are cloned below.
            dataSplitDisplayViewModel.CompositeChartViewModel.ChartData.DataSeriesCollection.CopyTo(intensityArray, 0);
            foreach (DataSeries intensityItem in intensityArray)
            {
                dataSeriesCollection.Add(intensityItem);
            }

            if (dataSplitDisplayViewModel.RatioChartViewModel != null &&
               dataSplitDisplayViewModel.RatioChartViewModel.ChartData.DataSeriesCollection != null)
            {
                int ratioCount = dataSplitDisplayViewModel.RatioChartViewModel.ChartData.DataSeriesCollection.Count;
                DataSeries[] ratioArray = new DataSeries[ratioCount];
                dataSplitDisplayViewModel.RatioChartViewModel.ChartData.DataSeriesCollection.CopyTo(ratioArray, 0);
                foreach (DataSeries ratioItem in ratioArray)
                {
                    // The ratio chart's series keyed like this chart's x source is left out, so
                    // only its other series are added.
                    if (ratioItem.Key == this.compositeChartViewModel.XAxisValueSource)
                    {
                        continue;
                    }

                    DataSeries item = ratioItem.Clone() as DataSeries;
                    dataSeriesCollection.Add(item);
                }
            }

            return dataSeriesCollection;
        }

        /// <summary>
        /// Gets the extra data series which are not intensity or ratio values.
        /// </summary>
        /// <param name="dataSplitDisplayViewModel">The DataSplitDisplayViewModel object</param>
        /// <param name="referenceKey">The key string</param>
        /// <returns>Extra DataSeriesCollection.</returns>
        private DataSeriesCollection GetExtraDataSeries(DataSplitDisplayViewModel dataSplitDisplayViewModel, string referenceKey)
        {
            // Returns null when there is no extra feature storage or it is empty; otherwise it
            // returns a collection that may itself be empty.
            if (dataSplitDisplayViewModel == null || dataSplitDisplayViewModel.PhysiologyMeasurementAccessor == null ||
                dataSplitDisplayViewModel.PhysiologyMeasurementAccessor.MeasurementData == null ||
                dataSplitDisplayViewModel.PhysiologyMeasurementAccessor.MeasurementData.ExtraFeatureMeasurementsStorage == null ||
                dataSplitDisplayViewModel.PhysiologyMeasurementAccessor.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements.Count == 0)
            {
                return null;
            }

            DataSeriesCollection dataSeriesCollection = new DataSeriesCollection();

            FeatureMeasurements featureMeasurements = dataSplitDisplayViewModel.PhysiologyMeasurementAccessor.MeasurementData.ExtraFeatureMeasurementsStorage.FeatureMeasurements;
            foreach (string key in featureMeasurements.Keys)
            {
                // Keys are matched by substring, so every feature key containing the reference
                // name becomes its own series.
                if (key.Contains(referenceKey))
                {
                    ValuesCollection valuesCollection = featureMeasurements[key];
                    if (valuesCollection == null || valuesCollection.Count == 0)
                    {
                        continue;
                    }

                    SingleColorDataSeries extraDataSeries = new SingleColorDataSeries();
                    extraDataSeries.Key = key;
                    extraDataSeries.Name = key;
                    extraDataSeries.DataType = typeof(double);

                    // The unit is chosen from the key text; keys containing neither word get no
                    // unit.
                    if (key.Contains("Temperature"))
                    {
                        extraDataSeries.UnitFormat = "°C";
                    }
                    else if (key.Contains("Focus"))
                    {
                        extraDataSeries.UnitFormat = "μm";
                    }

                    // The series is cut to the length of the first intensity series, so 120
                    // temperature values against 100 intensity points keep 100.
                    int valueCount = valuesCollection.Count;
                    if (this.intensityDataSeriesCollection != null &&
                        this.intensityDataSeriesCollection.Count > 0)
                    {
                        valueCount = Math.Min(valueCount, this.intensityDataSeriesCollection[0].Values.Count);
                    }

                    for (int i = 0; i < valueCount; i++)
                    {
                        extraDataSeries.Values.Add(valuesCollection[i]);
                    }

                    dataSeriesCollection.Add(extraDataSeries);
                }
            }

            return dataSeriesCollection;
        }

        /// <summary>
        /// Gets the range of <see cref="DataSeriesCollection"/>.
        /// </summary>
        /// <param name="dataSeriesCollection">The <see cref="DataSeriesCollection"/> instance to get range.</param>
        /// <param name="min">The min value of the range.</param>
        /// <param name="max">The max value of the range.</param>
        private void GetMinMax(DataSeriesCollection dataSeriesCollection, out double min, out double max)
        {
            // A null collection gives NaN for both bounds.
            if (dataSeriesCollection == null)
            {
                min = double.NaN;
                max = double.NaN;
            }
            else
            {
                min = double.MaxValue;
                max = double.MinValue;

                foreach (DataSeries dataSeries in dataSeriesCollection)
                {
                    // The Id series is left out of the range, and only double values count.
                    if (dataSeries.Key == "Id")
                    {
                        continue;
                    }

                    int count = dataSeries.Values.Count;
                    for (int i = 0; i < count; i++)
                    {
                        if (i >= dataSeries.Values.Count)
                        {
                            continue;
                        }

                        object val = dataSeries.Values[i];
                        if (val is double)
                        {
                            double value = (double)val;
                            min = Math.Min(min, value);
                            max = Math.Max(max, value);
                        }
                    }
                }

                // The padding is 5 percent of min + max on each side, so min 10 and max 30 give an
                // interval of 2 and the bounds 8 and 32. Equal bounds are then spread by one, so 0
                // and 0 become -1 and 1. With no double values, min stays double.MaxValue and max
                // stays double.MinValue.
                double interval = (min + max) * 0.1 / 2;
                min = min - interval;
                max = max + interval;

                if (min == max)
                {
                    min = min - 1;
                    max = max + 1;
                }
            }
        }

        /// <summary>
        /// Called when the experiment data on the image document has changed.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event args object.</param>
        private void OnImageDocumentDataChanged(object sender, EventArgs eventArgs)
        {
            DataChangedEventArgs e = eventArgs as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            // Only dimension changes rebuild the selectors, and only when the document has at
            // least one channel; this is how selectors appear for a document that was still
            // acquiring when Initialize ran.
            ImageDocument imageDocument = sender as ImageDocument;
            if (imageDocument == null)
            {
                return;
            }

            //// Open a document with single plane and single position
            if (e.Hints.HasFlag(DataChangeHints.Bounds))
            {
                if (imageDocument.Metadata.DisplaySetting.Channels.Count > 0)
                {
                    this.ResetItemSelectors(imageDocument.Metadata.DisplaySetting.Channels);
                }
            }
        }

        private void OnChartSettingsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the timeline position and the selection width are re-raised on this view model,
            // under the same property names.
            if (e.PropertyName == "TimeLinePosition" || e.PropertyName == "SelectedTimeRangeSize")
            {
                this.OnPropertyChanged(e.PropertyName);
            }
        }

        private void OnChannelItemSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MetadataListItemSelector itemSelector = sender as MetadataListItemSelector;
            // Selecting a visible selector deselects every selector with a different Id. All
            // channel selectors share the Intensity Id, so picking a channel only deselects Ratio,
            // while picking Ratio deselects every channel. The deselections can re-enter this
            // handler, but with IsSelected false they go no further.
            if (itemSelector.IsVisible && itemSelector.IsSelected)
            {
                foreach (MetadataListItemSelector selector in this.ChannelItemSelectors)
                {
                    if (selector.Id == itemSelector.Id)
                    {
                        continue;
                    }

                    selector.IsSelected = false;
                }
            }

            // The event is raised for any property change of the selector, not only for selection.
            if (this.ChannelItemSelectorChanged != null)
            {
                this.ChannelItemSelectorChanged(this, new MetadataListItemSelectionEventArgs(itemSelector));
            }
        }

        private void OnSourceItemSelectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Enabling is recomputed first. Then the Chart source enables or disables all channel
            // selectors, and the event is raised only for IsSelected changes.
            this.HandleSourceItemSelection();

            MetadataListItemSelector itemSelector = sender as MetadataListItemSelector;
            if (itemSelector.Id == PhysiologyChartDataSource.Chart.ToString())
            {
                foreach (MetadataListItemSelector selector in this.ChannelItemSelectors)
                {
                    selector.IsEnabled = itemSelector.IsSelected;
                }
            }

            if (this.SourceItemSelectorChanged != null && e.PropertyName == "IsSelected")
            {
                this.SourceItemSelectorChanged(this, new MetadataListItemSelectionEventArgs(itemSelector));
            }
        }

        private void OnRatioChartVisibleChanged()
        {
            // Only the Ratio selector's visibility follows IsRatioChartVisible; intensity
            // selectors are left alone.
            foreach (MetadataListItemSelector selector in this.ChannelItemSelectors)
            {
                if (selector.Id == ChartValueType.Ratio.ToString())
                {
                    selector.IsVisible = this.IsRatioChartVisible;
                }
            }
        }

        /// <summary>
        /// Checks whether the DataSource is available or not to prevent erroneous chart drawings.
        /// </summary>
        /// <param name="dataSource">The data source string which indicate the name of data source</param>
        /// <returns>Flag indicates whether the specified DataSource is available or not.</returns>
        private bool IsDataSourceAvailable(string dataSource)
        {
            // Intensity treats its first series as an index series and skips it, while temperature
            // and focus check every series. Any other name, such as EventMarker, is reported
            // unavailable.
            if (dataSource == PhysiologyChartDataSource.Chart.ToString())
            {
                return this.IsDataSourceValid(this.intensityDataSeriesCollection, true);
            }
            else if (dataSource == PhysiologyChartDataSource.Temperature.ToString())
            {
                return this.IsDataSourceValid(this.temperatureDataSeriesCollection, false);
            }
            else if (dataSource == PhysiologyChartDataSource.Focus.ToString())
            {
                return this.IsDataSourceValid(this.focusDataSeriesCollection, false);
            }

            return false;
        }

        private bool IsDataSourceValid(DataSeriesCollection dataSeries, bool includeIndexSerie = false)
        {
            // Intensity with only its index series is unavailable. A source counts only if some
            // series holds a non-zero double, so a temperature series of all 0.0 values counts as
            // no data.
            if (dataSeries == null || dataSeries.Count == 0 || (includeIndexSerie == true && dataSeries.Count == 1))
            {
                return false;
            }

            // Check if any value/series except where's the ChartValueType.Time is different from zero
            int seriesStartIndex = includeIndexSerie == true ? 1 : 0;
            for (int i = seriesStartIndex; i < dataSeries.Count; i++)
            {
                foreach (object val in dataSeries[i].Values)
                {
                    if (val is double && Math.Abs((double)val) > double.Epsilon)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void HandleSourceItemSelection()
        {
            // With fewer than two sources selected, every available source is enabled. With two or
            // more, only the selected ones stay enabled, so no further source can be picked.
            // Unavailable sources keep their current state.
            if (this.IsSourceSelectionEnabled)
            {
                foreach (MetadataListItemSelector selector in this.SourceItemSelectors)
                {
                    if (!this.IsDataSourceAvailable(selector.Id))
                    {
                        continue;
                    }

                    selector.IsEnabled = true;
                }
            }
            else
            {
                foreach (MetadataListItemSelector selector in this.SourceItemSelectors)
                {
                    if (!this.IsDataSourceAvailable(selector.Id))
                    {
                        continue;
                    }

                    selector.IsEnabled = selector.IsSelected;
                }
            }
        }

        private void RegisterSelectorPropertyChangedEvents()
        {
            if (this.channelItemSelectors != null)
            {
                foreach (MetadataListItemSelector selector in this.channelItemSelectors)
                {
                    selector.PropertyChanged -= this.OnChannelItemSelectorPropertyChanged;
                    selector.PropertyChanged += this.OnChannelItemSelectorPropertyChanged;
                }
            }

            if (this.sourceItemSelectors != null)
            {
                foreach (MetadataListItemSelector selector in this.sourceItemSelectors)
                {
                    selector.PropertyChanged -= this.OnSourceItemSelectorPropertyChanged;
                    selector.PropertyChanged += this.OnSourceItemSelectorPropertyChanged;
                }
            }
        }

        private void UnregisterSelectorPropertyChangedEvents()
        {
            this.UnregisterChannelSelectorPropertyChangedEvents();
            this.UnregisterSourceSelectorPropertyChangedEvents();
        }

        private void UnregisterChannelSelectorPropertyChangedEvents()
        {
            if (this.channelItemSelectors != null)
            {
                foreach (MetadataListItemSelector selector in this.channelItemSelectors)
                {
                    selector.PropertyChanged -= this.OnChannelItemSelectorPropertyChanged;
                }
            }
        }

        private void UnregisterSourceSelectorPropertyChangedEvents()
        {
            if (this.sourceItemSelectors != null)
            {
                foreach (MetadataListItemSelector selector in this.sourceItemSelectors)
                {
                    selector.PropertyChanged -= this.OnSourceItemSelectorPropertyChanged;
                }
            }
        }

        private void ResetItemSelectors(ChannelSettingCollection channelSettings)
        {
            this.ResetChannelItemSelectors(channelSettings);
            this.ResetSourceItemSelectors();
        }

        private bool IsChannelChanged(ChannelSettingCollection channelSettings)
        {
            // With no channel settings, a change means selectors exist. Otherwise a change means
            // some channel name has no selector with matching Text; selectors left over from
            // channels that disappeared are not detected.
            if (channelSettings == null)
            {
                return this.ChannelItemSelectors.Count != 0;
            }
            else
            {
                foreach (ChannelSetting setting in channelSettings)
                {
                    if (this.GetChannelItemSelector(setting.Name) == null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private MetadataListItemSelector GetChannelItemSelector(string selectorText)
        {
            foreach (MetadataListItemSelector selector in this.ChannelItemSelectors)
            {
                // Selectors are found by exact ordinal Text comparison, so names that differ only
                // in case count as different channels.
                if (string.Equals(selector.Text, selectorText, StringComparison.Ordinal))
                {
                    return selector;
                }
            }

            return null;
        }

        private void ResetChannelItemSelectors(ChannelSettingCollection channelSettings)
        {
            if (channelSettings == null)
            {
                return;
            }

            // Nothing is added when every channel already has a selector.
            if (!this.IsChannelChanged(channelSettings))
            {
                return;
            }

            for (int i = 0; i < channelSettings.Count; i++)
            {
                ChannelSetting item = channelSettings[i];

                // Only missing channels get a selector. Existing selectors keep their Value, so a
                // channel stays keyed by the index it had when first added.
                if (this.GetChannelItemSelector(item.Name) == null)
                {
                    MetadataListItemSelector itemSelector = new MetadataListItemSelector();
                    itemSelector.Id = ChartValueType.Intensity.ToString();
                    itemSelector.Text = item.Name;
                    // Value is the channel's index in channelSettings, and
                    // GetChannelDataSeriesKeyPrefixFrom puts it into the series key prefix.
                    itemSelector.Value = i;
                    itemSelector.PropertyChanged += this.OnChannelItemSelectorPropertyChanged;

                    this.ChannelItemSelectors.Add(itemSelector);
                }
            }

            // A single unselected Ratio selector is appended after the channels, and only when
            // none exists yet.
            bool isRatioChannelContained = false;
            foreach (MetadataListItemSelector selector in this.ChannelItemSelectors)
            {
                if (selector.Id == ChartValueType.Ratio.ToString())
                {
                    isRatioChannelContained = true;
                    break;
                }
            }

            if (!isRatioChannelContained)
            {
                MetadataListItemSelector itemSelector = new MetadataListItemSelector()
                {
                    Id = ChartValueType.Ratio.ToString(),
                    Text = ChartValueType.Ratio.ToLocalizedString(),
                    IsSelected = false
                };
                itemSelector.PropertyChanged += this.OnChannelItemSelectorPropertyChanged;
                this.ChannelItemSelectors.Add(itemSelector);
            }

            // Applies IsRatioChartVisible to the Ratio selector, including one just created.
            this.OnRatioChartVisibleChanged();
        }

        private void ResetSourceItemSelectors()
        {
            // Source selectors are created only once; a non-empty collection is left as it is.
            if (this.sourceItemSelectors != null && this.sourceItemSelectors.Count > 0)
            {
                return;
            }

            // RearrangeChartSource relies on the order Chart, Temperature, Focus when it decides
            // whether Focus must be selected. Focus starts disabled and unselected until
            // RearrangeChartSource finds focus data.
            MetadataListItemSelector itemSelector = new MetadataListItemSelector()
            {
                Id = PhysiologyChartDataSource.Chart.ToString(),
                Text = PhysiologyChartDataSource.Chart.ToLocalizedString()
            };
            itemSelector.PropertyChanged += this.OnSourceItemSelectorPropertyChanged;
            this.SourceItemSelectors.Add(itemSelector);

            itemSelector = new MetadataListItemSelector()
            {
                Id = PhysiologyChartDataSource.Temperature.ToString(),
                Text = PhysiologyChartDataSource.Temperature.ToLocalizedString()
            };
            itemSelector.PropertyChanged += this.OnSourceItemSelectorPropertyChanged;
            this.SourceItemSelectors.Add(itemSelector);

            itemSelector = new MetadataListItemSelector()
            {
                Id = PhysiologyChartDataSource.Focus.ToString(),
                Text = PhysiologyChartDataSource.Focus.ToLocalizedString(),
                IsEnabled = false,
                IsSelected = false
            };
            itemSelector.PropertyChanged += this.OnSourceItemSelectorPropertyChanged;
            this.SourceItemSelectors.Add(itemSelector);
        }

        private bool IsChannelItemSelected(ChartValueType chartValueType)
        {
            // Returns the state of the first selector with that Id; since all channel selectors
            // share the Intensity Id, for Intensity this reports the first channel only.
            if (this.channelItemSelectors != null)
            {
                foreach (MetadataListItemSelector itemSelector in this.channelItemSelectors)
                {
                    if (itemSelector.Id == chartValueType.ToString())
                    {
                        return itemSelector.IsSelected;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the experiment time range in the experiment.
        /// </summary>
        /// <param name="imageDocument">The current image document</param>
        /// <returns>The time range value</returns>
        private double GetExperimentTimeRange(ImageDocument imageDocument)
        {
            // double.MinValue marks a missing setup or missing time values, and
            // SetTimeLineViewXAxisRange checks for it before using the result.
            double maxValue = double.MinValue;
            TimeSeriesSetup timeSeriesSetup = ExperimentHelper.GetTimeSeriesSetupFromActiveExperiment();
            if (timeSeriesSetup == null)
            {
                return maxValue;
            }

            DataSeries xAxisDataSeries = this.GetTimeLineViewXAxisDataSeries();
            if (xAxisDataSeries == null || xAxisDataSeries.Values.Count == 0)
            {
                return maxValue;
            }

            // For open-ended runs the range is twice the last non-zero time value, scanning back
            // past trailing zeros, so times 0, 5, 10, 0 give 20. For a fixed duration, the
            // configured duration is converted to the axis unit.
            if (timeSeriesSetup.IsLongAsPossible)
            {
                for (int i = xAxisDataSeries.Values.Count - 1; i >= 0; i--)
                {
                    double xAxisCurrentLastValue = (double)xAxisDataSeries.Values[i];

                    if (Math.Abs(xAxisCurrentLastValue) > double.Epsilon)
                    {
                        maxValue = xAxisCurrentLastValue * 2;
                        break;
                    }
                }
            }
            else
            {
                maxValue = PhysiologyHelper.ConverTimeSpan(TimeSeriesSetup.GetTimeSpanUnitItem(timeSeriesSetup.Duration, timeSeriesSetup.DurationUnit).ToTimeSpan(), this.CompositeChartViewModel.ChartSettingsViewModel.XAxisUnit);
            }

            return maxValue;
        }
        #endregion Private methods
    }
}
