/*
 * Computes background-corrected ratio values for each measurement region and time index from a
 * measurement data provider, a ratio setup and a channel list. CalculateRatios walks a time range
 * for every measured region and writes the results into that region's Ratio list in the ratio
 * storage, either recomputed or read back through GetRatioValue. CalculateRatioValue picks the
 * single- or dual-wavelength formula; both subtract background values from GetBackgroundValues,
 * which come from constants or from the mean of a selected background region in the time-series
 * storage. GetChannelId turns a channel reference id into its position among activated channels,
 * and that position is the index passed to storage.
 */
namespace Zenlelio.Micro.Acquisition.Processing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zenlelio.Micro.Graphics;
    using CyriTix;
    using Zenlelio.Micro.Processing;

    /// <summary>
    /// Accessor for measured values.
    /// </summary>
    public class PhysiologyMeasurementAccessor
    {
        #region Properties (3) 

        /// <summary>
        /// Ratio setup
        /// </summary>
        public RatioSetup RatioSetup { get; set; }

        /// <summary>
        /// Measured data, which will made accessible for conditions processing.
        /// </summary>
        public MeasurementDataProvider MeasurementData { get; set; }

        /// <summary>
        /// List of available channels.
        /// Only used for ratio mode.
        /// </summary>
        public IList<ChannelSetup> AvailableChannels { get; set; }

        #endregion Properties 

        #region Constructors (1) 

        /// <summary>
        /// Initializes a new instance of the PhysiologyMeasurementAccessor class.
        /// </summary>
        /// <param name="ratioSetup">The ratio setup.</param>
        public PhysiologyMeasurementAccessor(RatioSetup ratioSetup, MeasurementDataProvider measurementData, IList<ChannelSetup> availableChannels)
        {
            RatioSetup = ratioSetup;
            this.MeasurementData = measurementData;
            AvailableChannels = availableChannels;
        }

        #endregion Constructors 

        #region Methods (13) 

        #region Public Methods (8) 

        /// <summary>
        /// Gets a value instead of Roi.Measure, which has to be used.
        /// </summary>
        /// <param name="roi">Region measured.</param>
        /// <param name="channelId">Channel measured.</param>
        /// <param name="timeIndex">Time index measured.</param>
        /// <returns>Background-corrected measurement value.</returns>
        public double GetCorrectedMeasurementValue(GraphicElement roi, int channelId, int timeIndex)
        {
            // Delegates to the provider; with no provider the value is 0.
            if (this.MeasurementData != null)
            {
                return this.MeasurementData.GetCorrectedMeasurementValue(roi, channelId, timeIndex);
            }

            return 0;
        }

        /// <summary>
        /// Ratio calculation.
        /// </summary>
        /// <param name="timeRange">Measured time range</param>
        /// <param name="enforceRecalculation">Enforces the refresh of time value</param>
        public void CalculateRatios(ImageDimensionRange timeRange, bool enforceRecalculation = false)
        {
            // Without a ratio storage there is nowhere to write, so nothing is computed.
            if (this.MeasurementData == null || this.MeasurementData.RatioMeasurementsStorage == null)
            {
                return;
            }

            // Make sure, we find a storeage space for the roi and a binding for "Ratio"
            foreach (var roi in MeasurementData.MeasureRois)
            {
                // A region seen for the first time gets a feature set with an empty Ratio list, so
                // the lookup below finds one for it.
                if (!MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements.ContainsKey(roi.UniqueName))
                {
                    FeatureMeasurements newFeatureMeasurements = new FeatureMeasurements();
                    MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements[roi.UniqueName] = newFeatureMeasurements;
                    newFeatureMeasurements["Ratio"] = new ValuesCollection();
                }

                 ValuesCollection ratioValues = MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements[roi.UniqueName]["Ratio"];

                 // Fill the missing time indices
                 for (int timeIndex = timeRange.Start; timeIndex < timeRange.Start + timeRange.Size; timeIndex++)
                 {
                     double ratioValue = 0;
                     // A single time point is always recomputed; longer ranges reuse stored values
                     // unless enforceRecalculation is set. For example, Start 3 and Size 1
                     // recomputes index 3, while Start 0 and Size 5 reads indices 0 to 4 through
                     // GetRatioValue, which still computes any index not yet stored.
                     if (enforceRecalculation || timeRange.Size == 1)
                     {
                         ratioValue = CalculateRatioValue(roi, timeIndex);
                     }
                     else if (timeRange.Size > 1)
                     {
                         ratioValue = GetRatioValue(roi, timeIndex);
                     }

                     // An index already present in the list is overwritten in place.
                     if (timeIndex >= 0 && timeIndex < ratioValues.Count)
                     {
                         ratioValues[timeIndex] = ratioValue;
                     }
                     else
                     {
                         // Past the end of the list, the gap up to timeIndex is padded with the
                         // same value and then the value itself is appended, keeping list position
                         // equal to time index. For example, Count 3 and timeIndex 5 add the value
                         // at 3 and 4 as filler and then at 5.
                         int currentListLength = ratioValues.Count;
                         int lastValidTimeIndex = currentListLength - 1;
                         for (int i = lastValidTimeIndex + 1; i < timeIndex; i++)
                         {
                             ratioValues.Add(ratioValue);
                         }

                         ratioValues.Add(ratioValue);
                     }
                 }
            }
        }

        /// <summary>
        /// Accessor to the last measured value
        /// </summary>
        public double GetRatioValue(GraphicElement roi, int timeIndex)
        {
            // The stored value is used only when the region has a Ratio list long enough to hold
            // timeIndex; otherwise the ratio is computed but not stored.
            if (this.MeasurementData != null &&
                this.MeasurementData.RatioMeasurementsStorage != null &&
                this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements.ContainsKey(roi.UniqueName) &&
                this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements[roi.UniqueName].ContainsKey("Ratio") &&
                this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements[roi.UniqueName]["Ratio"].Count > timeIndex)
            {
                return (double)this.MeasurementData.RatioMeasurementsStorage.RoiFeaturesMeasurements[roi.UniqueName]["Ratio"][timeIndex];
            }

            return this.CalculateRatioValue(roi, timeIndex);
        }

        /// <summary>
        /// Calculates the ratio value with the method selected in the ratio setup.
        /// </summary>
        /// <param name="roi">Measurement region</param>
        /// <param name="timeIndex">The current time index</param>
        /// <returns>Ratio value</returns>
        public double CalculateRatioValue(GraphicElement roi, int timeIndex)
        {
            // With no setup, or a method other than the two handled, the ratio is 0.
            if (this.RatioSetup == null)
            {
                return 0;
            }

            double ratioValue = 0;
            switch (this.RatioSetup.SelectedMethod)
            {
                case RatioSetup.RatioMethod.SingleWavelength:
                    ratioValue = this.GetRatioValueWithSingleWavelength(roi, timeIndex);
                    break;
                case RatioSetup.RatioMethod.DualWavelength:
                    ratioValue = this.GetRatioValueWithDualWavelength(roi, timeIndex);
                    break;
            }

            return ratioValue;
        }

        /// <summary>
        /// Gets a measured background value with condition respect.
        /// For ratio calculation, both channels for a given timeIndex are used.
        /// If conditionA.condition is met take conditionA.Value.
        /// If conditionB.condition is met take conditionB.Value.
        /// Otherwise the background value is 0.
        /// </summary>
        /// <param name="timeIndex">
        /// Time index for which background data values have to be calculated.
        /// </param>
        /// <returns>
        /// </returns>
        public double[] GetBackgroundValues(int timeIndex)
        {
            // Index 0 holds the background for channel 1, the numerator channel, and index 1 the
            // background for channel 2. An entry stays 0 when no correction is selected or a
            // region mean does not come back as a double.
            double[] backgroundValue = new double[2];
            switch (this.RatioSetup.SelectedBackgroundCorrection)
            {
                case RatioSetup.RatioBackgroundCorrection.ConstantIntegerValue:
                    backgroundValue[0] = this.RatioSetup.BackgroundCorrectionChannel1;
                    backgroundValue[1] = this.RatioSetup.BackgroundCorrectionChannel2;
                    break;
                case RatioSetup.RatioBackgroundCorrection.Roi:
                    // GetSelectedRoiMean returns null when the channel is not active or there is
                    // no time-series storage, so each channel's value is copied only when a double
                    // is returned.
                    object meanBackgroundValueRef = this.GetSelectedRoiMean(this.RatioSetup.SelectedReferenceIdChannel1, timeIndex);
                    if (meanBackgroundValueRef is double)
                    {
                        backgroundValue[0] = (double)meanBackgroundValueRef;
                    }

                    meanBackgroundValueRef = this.GetSelectedRoiMean(this.RatioSetup.SelectedReferenceIdChannel2, timeIndex);
                    if (meanBackgroundValueRef is double)
                    {
                        backgroundValue[1] = (double)meanBackgroundValueRef;
                    }

                    break;
                case RatioSetup.RatioBackgroundCorrection.None:
                    break;
            }

            return backgroundValue;
        }

        /// <summary>
        /// The getChannelNumber.
        /// </summary>
        /// <param name="channelReferenceId">
        /// The channelReferenceId.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetChannelId(long channelReferenceId)
        {
            int index;
            if (AvailableChannels != null)
            {
                // Returns the zero-based position among activated channels only, not among all
                // available ones. For example, with A active, B inactive and C active, C's id
                // gives 1. An unknown or inactive id, or a missing channel list, gives -1.
                List<ChannelSetup> activeChannels = new List<ChannelSetup>();
                foreach (var channel in this.AvailableChannels)
                {
                    if (channel.IsActivated)
                    {
                        activeChannels.Add(channel);
                    }
                }

                foreach (var activeChannel in activeChannels)
                {
                    if (activeChannel.ChannelSetupId == channelReferenceId)
                    {
                        index = activeChannels.IndexOf(activeChannel);
                        return index;
                    }
                }
            }

            return -1;
        }

        #endregion Public Methods 

        #region Private Methods (5) 

        /// <summary>
        /// Ratio calculation with single wavelength method.
        /// </summary>
        /// <param name="roi">
        /// Measurement region
        /// </param>
        /// <param name="timeIndex">
        /// The current Timeindex
        /// </param>
        /// <returns>
        /// Ratio value
        /// </returns>
        private double GetRatioValueWithSingleWavelength(GraphicElement roi, int timeIndex)
        {
            // When background comes from regions, a region listed as a background region gets
            // ratio 0.
            if (this.RatioSetup.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.Roi
                && this.MeasurementData.BackgroundRoisNames != null
                && this.MeasurementData.BackgroundRoisNames.Contains(roi.UniqueName))
            {
                return 0;
            }

            double[] backgroundValues = this.GetBackgroundValues(timeIndex);

            int channelId = this.GetChannelId(this.RatioSetup.SelectedReferenceIdChannel1);
            // Compares the current mean of channel 1 with the mean in the reference image for the
            // same region, channel and time.
            double referenceChannelMeasurement = this.MeasurementData.GetReferenceImageMeasurementValue(roi.UniqueName, channelId, timeIndex, MeasurementFeatureMode.Mean.ToString());
            double currentValue = this.MeasurementData.GetCurrentMeasurementValue(roi.UniqueName, channelId, timeIndex, MeasurementFeatureMode.Mean.ToString());
            // Thresholds apply only when IsOptionalThreshold is set; otherwise the floor is 0,
            // which still rejects a negative numerator or denominator.
            int thresholdValueChannel1 = this.RatioSetup.IsOptionalThreshold ? this.RatioSetup.OptionalThresholdChannel1 : 0;

            // The result is (current − background − reference) × Multiplicator / reference. For
            // example, current 150, background 10, reference 100 and Multiplicator 1 give 40 / 100
            // = 0.4.
            double zValue = currentValue - backgroundValues[0] - referenceChannelMeasurement;
            double nValue = referenceChannelMeasurement;

            // Avoid division by zero.
            const double EpsDivZero = 1.0e-24;

            // Preventing uncontrolled increase of ratio value
            if (zValue < thresholdValueChannel1 || nValue < thresholdValueChannel1 || Math.Abs(nValue) < EpsDivZero)
            {
                // A value below its threshold, or a denominator within 1e-24 of zero, gives 0
                // instead of a ratio.
                return 0.0;
            }

            // A negative result, for example from a negative Multiplicator or negative thresholds,
            // is clamped to 0.
            return Math.Max(0.0, zValue * this.RatioSetup.Multiplicator / nValue);
        }

        /// <summary>
        /// Ratio calculation with two wavelengths.
        /// </summary>
        /// <param name="roi">
        /// Measurement region
        /// </param>
        /// <param name="timeIndex">
        /// The current TimeIndex.
        /// </param>
        /// <returns>
        /// Ratio value.
        /// </returns>
        private double GetRatioValueWithDualWavelength(GraphicElement roi, int timeIndex)
        {
            if (this.RatioSetup.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.Roi
                && this.MeasurementData.BackgroundRoisNames != null
                && this.MeasurementData.BackgroundRoisNames.Contains(roi.UniqueName))
            {
                return 0.0;
            }

            double[] backgroundValues = this.GetBackgroundValues(timeIndex);

            // Channel 1 supplies the numerator and channel 2 the denominator, each resolved to its
            // position among activated channels.
            int channelIdRef = this.GetChannelId(this.RatioSetup.SelectedReferenceIdChannel1);
            int channelIdMeasurement = this.GetChannelId(this.RatioSetup.SelectedReferenceIdChannel2);

            double channelMeasurement1 = this.MeasurementData.GetCurrentMeasurementValue(roi.UniqueName, channelIdRef, timeIndex, MeasurementFeatureMode.Mean.ToString());
            double channelMeasurement2 = this.MeasurementData.GetCurrentMeasurementValue(roi.UniqueName, channelIdMeasurement, timeIndex, MeasurementFeatureMode.Mean.ToString());

            int thresholdValueChannel1 = this.RatioSetup.IsOptionalThreshold ? this.RatioSetup.OptionalThresholdChannel1 : 0;
            int thresholdValueChannel2 = this.RatioSetup.IsOptionalThreshold ? this.RatioSetup.OptionalThresholdChannel2 : 0;

            // Each channel has its own background subtracted. For example, 300 and 180 with
            // backgrounds 20 and 40 and Multiplicator 1 give 280 / 140 = 2.
            double zValue = channelMeasurement1 - backgroundValues[0];
            double nValue = channelMeasurement2 - backgroundValues[1];

            // Avoid division by zero.
            const double EpsDivZero = 1.0e-24;

            // Preventing uncontrolled increase of ratio value
            if (zValue < thresholdValueChannel1 || nValue < thresholdValueChannel2 || Math.Abs(nValue) < EpsDivZero)
            {
                // Each side is checked against its own threshold, and a denominator near zero also
                // gives 0.
                return 0.0;
            }

            return Math.Max(0.0, zValue * this.RatioSetup.Multiplicator / nValue);
        }

        /// <summary>
        /// Gets the Mean-value for a reference channel measured in RoiSelectedByUser.
        /// In timeseries the Mean has been measured.
        /// The mean value has to be taken to correct the measurement value due to background information.
        /// Background information is measurement inside RoiSelectedByUser.
        /// </summary>
        /// <param name="referenceChannelId">
        /// The reference Channel ID.
        /// </param>
        /// <param name="timeIndex">
        /// The time index.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        private object GetSelectedRoiMean(long referenceChannelId, int timeIndex)
        {
            // Returns null rather than 0, so the caller can tell a missing mean from a measured
            // zero.
            int numChannel = this.GetChannelId(referenceChannelId);
            if (numChannel < 0)
            {
                return null;
            }

            if (this.MeasurementData == null || this.MeasurementData.TimeSeriesMeasurementsStorage == null)
            {
                return null;
            }

            // The background region is found by the display id chosen in the setup, and its Mean
            // is read for this channel position and time index.
            return this.MeasurementData.TimeSeriesMeasurementsStorage.GetMeasurementValue(numChannel, this.GetRoiKey(this.RatioSetup.SelectedRoiId), MeasurementFeatureMode.Mean.ToString(), timeIndex);
        }

        /// <summary>
        /// Try to find the unique name by the roi selected display ID
        /// </summary>
        /// <param name="displayId">the selected display ID by user, default value starts by 1</param>
        /// <returns>the roi unique name</returns>
        private string GetRoiKey(int displayId)
        {
            // Background-layer regions are searched first; measure-layer regions are searched only
            // when no background region has this display id.
            string unique = this.GetRoiKey(displayId, PhysiologyHelper.BackgroundLayerUsage);

            if (string.IsNullOrEmpty(unique))
            {
                unique = this.GetRoiKey(displayId, PhysiologyHelper.MeasureLayerUsage);
            }

            return unique;
        }

        /// <summary>
        /// Try to find the unique name by the roi display ID
        /// </summary>
        /// <param name="displayId">the selected display ID by user, default value starts by 1</param>
        /// <param name="layerUsage">given layer usage, i.e. Background or Measure</param>
        /// <returns>the roi unique name</returns>
        private string GetRoiKey(int displayId, string layerUsage)
        {
            // Each failure returns an empty string rather than null, which the caller tests with
            // IsNullOrEmpty.
            if (this.MeasurementData == null || this.MeasurementData.ImageData == null)
            {
                return string.Empty;
            }

            GraphicLayerCollection allLayers = PhysiologyHelper.GetAllLayers(this.MeasurementData.ImageData, layerUsage);
            if (allLayers == null || allLayers.Count == 0)
            {
                return string.Empty;
            }

            // retrive all the roi
            var rois = allLayers.GetAllElements();

            if (this.MeasurementData.TimeSeriesMeasurementsStorage != null)
            {
                // The region list and the storage's InvalidRois are passed to RemoveInvalidRois
                // before display ids are matched.
                PhysiologyHelper.RemoveInvalidRois(this.MeasurementData.TimeSeriesMeasurementsStorage.InvalidRois, rois);
            }

            if (rois == null)
            {
                return string.Empty;
            }

            // The first match in layer order is returned, and later regions with the same display
            // id are ignored.
            foreach (var roi in rois.Where(roi => roi.DisplayId == displayId))
            {
                return roi.UniqueName;
            }

            return string.Empty;
        }

        #endregion Private Methods 

        #endregion Methods 
    }
}
