/*
 * Builds and maintains the data behind a time-series chart. One hidden x-axis series, keyed by
 * xAxisValueSource, holds each frame's acquisition time, and one series per channel and ROI holds
 * that ROI's measured value, both indexed by frame number. The UpdateChartData overloads read
 * times and values through a PhysiologyMeasurementAccessor and write them with SetDataSeriesValue.
 * They also record each frame's TimeSpan in acquisitionTimeSpanDir, which SetDisplayRange and
 * ChangeDisplayTimeUnit later convert into the selected unit. The remaining public methods find a
 * ROI's series by matching the ROI's UniqueName against series keys, then rename, recolour, select
 * or remove those series.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using System;
using System.Windows.Media;
using Zenlelio.Micro.Processing.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    public class MeasurementChartViewModel : ExtendedViewModelBase
    {
        private ChartSettingsViewModel chartSettingsViewModel;

        /// <summary>
        /// Half-open range of channel planes [Start, Start + Size) to plot. Both UpdateChartData
        /// overloads dereference it, so it must be set before either is called.
        /// </summary>
        public ImageDimensionRange ImageChannelRange { get; set; }

        public ChartSettingsViewModel ChartSettingsViewModel
        {
            // Created on first read, so this getter never returns null and callers can use it
            // without checking.
            get
            {
                if (chartSettingsViewModel == null)
                {
                    chartSettingsViewModel = new ChartSettingsViewModel();
                }
                return chartSettingsViewModel;
            }
            set
            {
                if (chartSettingsViewModel != value)
                {
                    chartSettingsViewModel = value;
                    OnPropertyChanged("ChartSettingsViewModel");
                }
            }
        }
        ChartableObject chartData;

        public ChartableObject ChartData
        {
            // Created on first read, like ChartSettingsViewModel, so the null checks on ChartData
            // elsewhere never fail through this getter.
            get
            {
                if (chartData == null)
                {
                    chartData = new ChartableObject();
                }
                return chartData;
            }
            set
            {
                if (chartData != value)
                {
                    chartData = value;
                    OnPropertyChanged("ChartData");
                }
            }
        }

        public PhysiologyChart Chart { get; set; }

        /// <summary>
        /// Key and name of the x-axis series; AddXAxisDataSeries creates it and every other method
        /// skips or looks it up by this key.
        /// </summary>
        private string xAxisValueSource = "Id";

        public string XAxisValueSource
        {
            get
            {
                return xAxisValueSource;
            }
        }

        private string xAxisValueFrom = string.Empty;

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
                    OnPropertyChanged("XAxisValueFrom");
                }
            }
        }
        /// <summary>
        /// Plain auto-style property with no change notification.
        /// </summary>
        private PointType markerType;

        public PointType MarkerType
        {
            get { return markerType; }
            set { markerType = value; }
        }
        /// <summary>
        /// Part of every ROI series key and the choice made in GetMeasurementValue. Changing it
        /// between updates produces new keys such as "Ratio_…" beside the old "Intensity_…" series
        /// instead of overwriting them.
        /// </summary>
        private ChartValueType chartValueType;

        public ChartValueType ChartValueType
        {
            get { return chartValueType; }
            set { chartValueType = value; }
        }

        /// <summary>
        /// Frame index to time since the base time, kept as a TimeSpan so values can be reconverted
        /// to any unit without compounding rounding. SetXAxisRange treats Count - 1 as the last
        /// frame index, which holds when frames are filled from 0 upward.
        /// </summary>
        private Dictionary<int, TimeSpan> acquisitionTimeSpanDir = new Dictionary<int, TimeSpan>();

        public void SetDisplayRange(ImageDimensionRange displayTimeRange)
        {
            // Uses the unit currently chosen in the chart settings, so after ChangeDisplayTimeUnit
            // the axis limits match the converted x values only if that setting was updated too.
            SetXAxisRange(ChartSettingsViewModel.XAxisUnit, displayTimeRange);
        }

        public void UpdateChartData(PhysiologyMeasurementAccessor measurementAccessor, ImageDimensionRange timeRange)
        {
            MeasurementDataProvider measurementData = measurementAccessor.MeasurementData;
            // Nothing is created, not even the x-axis series, when there is no data or no ROI to
            // measure.
            if (measurementData == null || !measurementData.HasMeasureRois())
            {
                return;
            }

            TimingSection updateChartSection = new TimingSection(this, 2, "UpdateChartData");

            AddXAxisDataSeries(measurementData.XAxisUnit);

            DateTime baseTime = measurementData.GetBaseTime();
            // lastPoint and lastTimePoint are the same bounds as the loop below, so the per-ROI
            // loop covers exactly frames [Start, Start + Size).
            int lastPoint = timeRange.Start;
            int lastTimePoint = timeRange.Start + timeRange.Size;
            // Fills the x-axis time and the stored TimeSpan for every frame in the range before
            // any ROI values are written.
            for (int i = timeRange.Start; i < timeRange.Start + timeRange.Size; i++)
            {
                double time = measurementData.GetRelativeTime(i, baseTime);
                SetDataSeriesValue(ChartData.DataSeriesCollection[xAxisValueSource].Values, time, i);
                acquisitionTimeSpanDir[i] = measurementData.GetRelativeTimeSpan(i, baseTime);
            }

            int localPlaneStart = ImageChannelRange.Start;
            int localPlaneStop = ImageChannelRange.Start + ImageChannelRange.Size;

            for (int planeIndex = localPlaneStart; planeIndex < localPlaneStop; planeIndex++)
            {
                foreach (var roi in measurementData.MeasureRois)
                {
                    if (!measurementData.IsValidMeasureRoi(roi))
                    {
                        continue;
                    }

                    // Key is "<ValueType>_<channel ROI key>", so each plane, ROI and value type
                    // gets its own series; the ROI's UniqueName at the key's end is what the
                    // lookup methods below match on.
                    string roiValueKey = chartValueType.ToString() + "_" + PhysiologyHelper.GetChannelRoiKey(planeIndex, roi.UniqueName);
                    string dataSeriesName = measurementData.GetLocalizedChannelName(planeIndex) + "_" + PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);

                    // Ratio values do not depend on the plane, so the display name drops the
                    // channel. The key still includes the plane, so each plane still gets its own
                    // series.
                    if (this.ChartValueType == ChartValueType.Ratio)
                    {
                        dataSeriesName = PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);
                    }

                    // Only new keys get a series; existing series keep their name and colour,
                    // which UpdateRoisDisplayNames and SyncChartColorWithRois update instead.
                    if (!ChartData.DataSeriesCollection.Contains(roiValueKey))
                    {
                        var dataSeries = new SingleColorDataSeries()
                        {
                            Key = roiValueKey,
                            Name = dataSeriesName,
                            Color = roi.Stroke
                        };
                        ChartData.AddDataSeries(dataSeries);
                    }

                    int stop = lastTimePoint;
                    for (int i = lastPoint; i < stop; i++)
                    {
                        double value = GetMeasurementValue(measurementAccessor, roi, planeIndex, i);
                        SetDataSeriesValue(ChartData.DataSeriesCollection[roiValueKey].Values, value, i);
                    }
                }
            }
            updateChartSection.Stop();
        }

        public void UpdateChartData(PhysiologyMeasurementAccessor measurementAccessor, int currentTimePoint)
        {
            // Fills a single frame, for example while acquisition is running, and backfills the x
            // axis if earlier frames were never recorded.
            TimingSection updateChartSection = new TimingSection(this, 3, "UpdateChartData_CurrentTimePoint");

            MeasurementDataProvider measurementData = measurementAccessor.MeasurementData;
            AddXAxisDataSeries(measurementData.XAxisUnit);
            DateTime baseTime = measurementData.GetBaseTime();

            double time = measurementData.GetRelativeTime(currentTimePoint, baseTime);
            // A non-positive time for any frame except frame 0 stops the update before any ROI
            // series is touched.
            if (time <= 0 && currentTimePoint != 0)
            {
                return;
            }

            // Backfill runs only when the series is shorter than currentTimePoint. For example,
            // with 3 values and frame 7, frames 0 to 6 are rewritten from the measurement data.
            // With exactly 7 values, frame 7 is simply appended.
            if (ChartData.DataSeriesCollection[xAxisValueSource].Values.Count < currentTimePoint)
            {

                for (int i = 0; i < currentTimePoint; i++)
                {
                    time = measurementData.GetRelativeTime(i, baseTime);
                    SetDataSeriesValue(ChartData.DataSeriesCollection[xAxisValueSource].Values, time, i);
                    acquisitionTimeSpanDir[i] = measurementData.GetRelativeTimeSpan(i, baseTime);
                }
                time = measurementData.GetRelativeTime(currentTimePoint, baseTime);
            }

            //record xaxis data 
            SetDataSeriesValue(ChartData.DataSeriesCollection[xAxisValueSource].Values, time, currentTimePoint);
            acquisitionTimeSpanDir[currentTimePoint] = measurementData.GetRelativeTimeSpan(currentTimePoint, baseTime);

            int localPlaneStart = ImageChannelRange.Start;
            int localPlaneStop = ImageChannelRange.Start + ImageChannelRange.Size;

            for (int planeIndex = localPlaneStart; planeIndex < localPlaneStop; planeIndex++)
            {
                foreach (var roi in measurementData.MeasureRois)
                {
                    if (!measurementData.IsValidMeasureRoi(roi))
                    {
                        continue;
                    }

                    string roiValueKey = chartValueType.ToString() + "_" + PhysiologyHelper.GetChannelRoiKey(planeIndex, roi.UniqueName);
                    string dataSeriesName = measurementData.GetLocalizedChannelName(planeIndex) + "_" + PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);
                    if (this.ChartValueType == ChartValueType.Ratio)
                    {
                        dataSeriesName = PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);
                    }

                    if (!ChartData.DataSeriesCollection.Contains(roiValueKey))
                    {
                        var dataSeries = new SingleColorDataSeries()
                        {
                            Key = roiValueKey,
                            Name = dataSeriesName,
                            Color = roi.Stroke
                        };
                        ChartData.AddDataSeries(dataSeries);
                    }

                    // One value per plane and ROI for this frame; for Ratio every plane gets the
                    // same value for a given ROI.
                    double value = GetMeasurementValue(measurementAccessor, roi, planeIndex, currentTimePoint);
                    SetDataSeriesValue(ChartData.DataSeriesCollection[roiValueKey].Values, value, currentTimePoint);
                }
            }
            updateChartSection.Stop();
        }

        /// <summary>
        /// Intensity reads the value for the given channel; Ratio reads a per-ROI value and ignores
        /// channelId. Any other value type returns NaN, which SetDataSeriesValue drops, so such
        /// types leave series empty.
        /// </summary>
        private double GetMeasurementValue(PhysiologyMeasurementAccessor measurementAccessor, GraphicElement roi, int channelId, int timeIndex)
        {
            if (this.ChartValueType == ChartValueType.Intensity)
            {
                TimingSection intensityValueSection = new TimingSection(this, 5, "GetMeasurementValue_Internsity");
                double value = measurementAccessor.GetCorrectedMeasurementValue(roi, channelId, timeIndex);
                intensityValueSection.Stop();

                return value;
            }
            else if (this.ChartValueType == ChartValueType.Ratio)
            {
                TimingSection ratioValueSection = new TimingSection(this, 6, "GetMeasurementValue_Ratio");
                double value = measurementAccessor.GetRatioValue(roi, timeIndex);
                ratioValueSection.Stop();

                return value;
            }
            return Double.NaN;
        }

        private void SetXAxisRange(TimeUnit newTimeUnit, ImageDimensionRange timeRange)
        {

            // Clamps the start to [0, Count - 1] and the end to [start, Count - 1]. With 10 stored
            // frames and a range of Start 2, Size 5, start is 2 and end is min(6, 9) = 6. With no
            // stored frames both become -1 and neither limit changes.
            int startTime = Math.Min(Math.Max(0, timeRange.Start), (acquisitionTimeSpanDir.Count - 1));
            int endTime = Math.Max(startTime, Math.Min(timeRange.Start + timeRange.Size - 1, (acquisitionTimeSpanDir.Count - 1)));
            // The ContainsKey checks leave a limit unchanged when its frame has no stored
            // TimeSpan.
            if (acquisitionTimeSpanDir.ContainsKey(startTime))
            {
                ChartSettingsViewModel.XAxisMinValue = PhysiologyHelper.ConverTimeSpan(acquisitionTimeSpanDir[startTime], newTimeUnit);
            }

            if (acquisitionTimeSpanDir.ContainsKey(endTime))
            {
                ChartSettingsViewModel.XAxisMaxValue = PhysiologyHelper.ConverTimeSpan(acquisitionTimeSpanDir[endTime], newTimeUnit);
            }
        }

        private void AddXAxisDataSeries(TimeUnit timeUnit)
        {
            // Created once; UnitFormat is set only here, so later unit changes go through
            // ChangeDisplayTimeUnit.
            if (ChartData.DataSeriesCollection == null || !ChartData.DataSeriesCollection.Contains(xAxisValueSource))
            {
                var dataSeries = new SingleColorDataSeries()
                {
                    Key = xAxisValueSource,
                    Name = xAxisValueSource,
                    Color = Brushes.Transparent,
                    UnitFormat = timeUnit.ToLocalizedString()
                };
                ChartData.AddDataSeries(dataSeries);
            }
        }

        private void SetDataSeriesValue(IList<object> dataSeriesValues, object value, int timePoint)
        {
            // Null and NaN are skipped, so a missing measurement leaves the slot's old value or
            // leaves the series short. No TimingSection is started for them.
            if (value == null || (value is double && double.IsNaN((double)value)))
            {
                return;
            }

            TimingSection setDataSeriesValueSection = new TimingSection(this, 4, "SetDataSeriesValue");

            // An index inside the list is overwritten in place.
            if (timePoint >= 0 && timePoint < dataSeriesValues.Count)
            {
                dataSeriesValues[timePoint] = value;
            }
            else
            {
                // An index past the end pads the gap with copies of the same value, then appends
                // it. With Count 3 and timePoint 6, indices 3 to 6 all get the value and Count
                // becomes 7, so indices stay aligned with frame numbers.
                int oldCount = dataSeriesValues.Count;
                int oldLastIndex = oldCount - 1;
                for (int i = oldLastIndex + 1; i < timePoint; i++)
                {
                    dataSeriesValues.Add(value);
                }
                dataSeriesValues.Add(value);
            }

            setDataSeriesValueSection.Stop();
        }

        /// <summary>
        /// Extends the chart by one frame. The x axis gets the given time, and every other series
        /// repeats its last value so all series keep the same length. Empty series stay empty, and
        /// acquisitionTimeSpanDir is not updated for this frame.
        /// </summary>
        public void AppendLastData(double time)
        {
            if (ChartData.DataSeriesCollection == null || !ChartData.DataSeriesCollection.Contains(xAxisValueSource))
            {
                return;
            }

            ChartData.DataSeriesCollection[xAxisValueSource].Values.Add(time);

            int itemCount = ChartData.DataSeriesCollection.Count;
            // Walks a snapshot array of the series rather than the live collection.
            DataSeries[] dataSeriesArray = new DataSeries[itemCount];
            ChartData.DataSeriesCollection.CopyTo(dataSeriesArray, 0);

            for (int i = 0; i < itemCount; i++)
            {
                DataSeries ds = dataSeriesArray[i];
                if (ds.Key == xAxisValueSource)
                {
                    continue;
                }

                int frameCount = ds.Values.Count;
                if (frameCount > 0)
                {
                    ds.Values.Add(ds.Values[frameCount - 1]);
                }

            }
        }

        /// <summary>
        /// Matches a series when its key ends with the ROI's UniqueName, ordinally. Only the ROI
        /// part of the name changes; the channel prefix and the series key stay.
        /// </summary>
        public void UpdateRoisDisplayNames(IList<GraphicElement> rois)
        {
            if (rois == null || ChartData == null || ChartData.DataSeriesCollection == null)
            {
                return;
            }

            int itemCount = ChartData.DataSeriesCollection.Count;
            DataSeries[] dataSeriesArray = new DataSeries[itemCount];
            ChartData.DataSeriesCollection.CopyTo(dataSeriesArray, 0);

            for (int i = 0; i < itemCount; i++)
            {
                DataSeries ds = dataSeriesArray[i];
                foreach (GraphicElement roi in rois)
                {
                    // The break below stops at the first matching ROI, so each series is renamed
                    // at most once per call.
                    if (ds.Key != null && ds.Key.EndsWith(roi.UniqueName, StringComparison.Ordinal))
                    {
                        string displayName = ds.Name;
                        int pos = displayName.LastIndexOf("_");
                        // Names without "_" are Ratio names, which hold only the ROI label, so the
                        // whole name is replaced.
                        if (pos < 0)
                        {
                            ds.Name = PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);
                            break;
                        }
                        // Keeps everything before the last "_": "GFP_ROI 3" keeps "GFP" and gets
                        // "_" plus the new ROI label.
                        string channelName = displayName.Remove(displayName.LastIndexOf("_"));
                        ds.Name = channelName + "_" + PhysiologyHelper.GetRoiDisplayNameFromId(roi.DisplayId);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the x values in the new unit from the stored TimeSpans; frames without a stored
        /// TimeSpan keep their old value. Axis limits are not touched here.
        /// </summary>
        public void ChangeDisplayTimeUnit(TimeUnit newTimeUnit)
        {
            if (ChartData == null || ChartData.DataSeriesCollection == null || !ChartData.DataSeriesCollection.Contains(xAxisValueSource))
            {
                return;
            }

            // The x-axis series is always created as a SingleColorDataSeries by
            // AddXAxisDataSeries, so the cast holds for it.
            SingleColorDataSeries dataSeries = ChartData.DataSeriesCollection[xAxisValueSource] as SingleColorDataSeries;
            dataSeries.UnitFormat = newTimeUnit.ToLocalizedString();
            for (int i = 0; i < dataSeries.Values.Count; i++)
            {
                if (acquisitionTimeSpanDir.ContainsKey(i))
                {
                    var newDouble = PhysiologyHelper.ConverTimeSpan(acquisitionTimeSpanDir[i], newTimeUnit);

                    dataSeries.Values[i] = newDouble;
                }
            }
        }

        public void RemoveChartData(IList rois)
        {
            if (rois == null || ChartData == null || ChartData.DataSeriesCollection == null)
            {
                return;
            }

            bool needUpdateChartData = false;
            int itemCount = ChartData.DataSeriesCollection.Count;
            DataSeries[] dataSeriesArray = new DataSeries[itemCount];
            // Matches against a snapshot, so removing from the live collection does not disturb
            // the scan.
            ChartData.DataSeriesCollection.CopyTo(dataSeriesArray, 0);

            foreach (GraphicElement roi in rois)
            {

                for (int i = 0; i < itemCount; i++)
                {
                    DataSeries ds = dataSeriesArray[i];
                    // Every series whose key ends with the ROI's UniqueName is removed, one per
                    // plane.
                    if (ds.Key.EndsWith(roi.UniqueName, StringComparison.Ordinal))
                    {
                        needUpdateChartData = true;
                        ChartData.DataSeriesCollection.Remove(ds);
                    }
                }
            }
            if (needUpdateChartData)
            {
                // Notified explicitly because replacing a series inside the collection does not
                // change the ChartData reference.
                OnPropertyChanged("ChartData");
            }
        }

        /// <summary>
        /// Like the IList overload, this one handles every key ending with each ROI's
        /// UniqueName, one per plane, then removes by key after the scan. Duplicate keys from
        /// several ROIs are harmless removals.
        /// </summary>
        public void RemoveChartData(IEnumerable<GraphicElement> rois)
        {
            if (rois == null || ChartData == null || ChartData.DataSeriesCollection == null)
            {
                return;
            }

            bool needUpdateChartData = false;
            List<string> matchedRoiKeys = new List<string>();
            int itemCount = ChartData.DataSeriesCollection.Count;
            DataSeries[] dataSeriesArray = new DataSeries[itemCount];
            ChartData.DataSeriesCollection.CopyTo(dataSeriesArray, 0);
            foreach (GraphicElement roi in rois)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    DataSeries ds = dataSeriesArray[i];
                    if (ds.Key.EndsWith(roi.UniqueName, StringComparison.Ordinal))
                    {
                        needUpdateChartData = true;
                        matchedRoiKeys.Add(ds.Key);
                    }
                }
            }
            foreach (string roiKey in matchedRoiKeys)
            {
                ChartData.DataSeriesCollection.Remove(roiKey);
            }
            if (needUpdateChartData)
            {
                OnPropertyChanged("ChartData");
            }
        }

        public void SelectRoisDataSeries(IList<GraphicElement> selectedRois)
        {
            // Null or empty selection sends a one-item list holding "deselectAllOverlay" rather
            // than an empty list.
            if (selectedRois == null || selectedRois.Count == 0)
            {
                List<string> lastDeSelectRoiId = new List<string>();
                lastDeSelectRoiId.Add("deselectAllOverlay");
                this.ChartSettingsViewModel.SelectedRoisId = lastDeSelectRoiId;
                return;
            }
            List<string> selectedRoiNameList = new List<string>();
            if (ChartData != null && ChartData.DataSeriesCollection != null)
            {
                int itemCount = ChartData.DataSeriesCollection.Count;
                DataSeries[] dataSeriesArray = new DataSeries[itemCount];
                ChartData.DataSeriesCollection.CopyTo(dataSeriesArray, 0);
                for (int i = 0; i < itemCount; i++)
                {
                    DataSeries ds = dataSeriesArray[i];

                    foreach (GraphicElement roi in selectedRois)
                    {
                        // Uses a substring match, not the suffix match used for renaming and
                        // removal. Each series key is added at most once, because of the break.
                        if (ds.Key != null && ds.Key.Contains(roi.UniqueName))
                        {
                            selectedRoiNameList.Add(ds.Key);
                            break;
                        }
                    }
                }
            }
            this.ChartSettingsViewModel.SelectedRoisId = selectedRoiNameList;
        }

        /// <summary>
        /// Returns true only when at least one series colour actually changed, so callers can skip
        /// a redraw otherwise.
        /// </summary>
        public bool SyncChartColorWithRois(IList<GraphicElement> rois)
        {
            if (rois == null || ChartData == null || ChartData.DataSeriesCollection == null)
            {
                return false;
            }

            bool any = false;
            int itemCount = ChartData.DataSeriesCollection.Count;
            DataSeries[] dataSeriesArray = new DataSeries[itemCount];
            ChartData.DataSeriesCollection.CopyTo(dataSeriesArray, 0);
            foreach (GraphicElement roi in rois)
            {
                for (int i = 0; i < itemCount; i++)
                {
                    SingleColorDataSeries ds = dataSeriesArray[i] as SingleColorDataSeries;
                    // Series that are not SingleColorDataSeries are skipped. The substring match
                    // means one ROI can recolour several series, one per plane.
                    if (ds != null && ds.Key != null && ds.Key.Contains(roi.UniqueName) && ds.Color != roi.Stroke)
                    {
                        ds.Color = roi.Stroke;
                        any = true;
                    }
                }
            }
            return any;
        }
    }
}
