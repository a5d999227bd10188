/*
 * Answers chart and table queries about a live-cell time series from several measurement storages
 * set by the caller. Values are looked up by ROI unique name, channel id, time point and feature
 * name. For intensity features, background is subtracted using the configured correction mode,
 * which draws on the background image storage, a constant or the mean of local background ROIs.
 * Times come from AcquisitionTimeDir when it holds the time point and otherwise from the image
 * document through PhysiologyHelper. Event markers are matched to time points within a tolerance.
 * Missing storages, invalid ROIs and absent values give 0, an empty string or false rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Processing;
using System.Collections.ObjectModel;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Measurement;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
	/// <summary>
	/// MeasurementDataProvider
	/// </summary>
	public class MeasurementDataProvider
	{
		/// <summary>
		/// Created lazily by the AcquisitionTimeDir getter. The time methods read this field
		/// directly, so until someone uses the property they fall back to image-derived times
		/// without creating an empty dictionary.
		/// </summary>
		private Dictionary<int, DateTime> acquisitionTimeDir;

		#region Properties

		/// <summary>
		/// Gets or sets the image data.
		/// </summary>
		public ImageDocument ImageData { get; set; }

		/// <summary>
		/// Gets or sets the time series measurements storage.
		/// </summary>
		/// <value>The time series measurements storage.</value>
		public ChannelRoisMeasurementsStorage TimeSeriesMeasurementsStorage { get; set; }

		/// <summary>
		/// Gets or sets the background image measurements storage.
		/// </summary>
		/// <value>The background image measurements storage.</value>
		public ChannelRoisMeasurementsStorage BackgroundImageMeasurementsStorage { get; set; }

		/// <summary>
		/// Gets or sets the reference image measurements storage.
		/// </summary>
		/// <value>The reference image measurements storage.</value>
		public ChannelRoisMeasurementsStorage ReferenceImageMeasurementsStorage { get; set; }

		/// <summary>
		/// Gets or sets the extra feature measurements storage.
		/// </summary>
		/// <value>The extra feature measurements storage.</value>
		public FeatureMeasurementsStorage ExtraFeatureMeasurementsStorage { get; set; }

		/// <summary>
		/// Gets or sets the ratio meaurements storage.
		/// </summary>
		public RoiFeaturesMeasurementsStorage RatioMeasurementsStorage { get; set; }

		/// <summary>
		/// Gets or sets the Physiology event markers storage.
		/// </summary>
		public CustomEventMarkersStorage EventMarkersStorage { get; set; }

		/// <summary>
		/// Gets or sets the Acquisition Time storage.
		/// </summary>
		public AcquisitionTimeStorage AcquisitionTimeStorage { get; set; }

		/// <summary>
		/// Gets or sets the measure rois.
		/// </summary>
		/// <value>The measure rois.</value>
		public IList<GraphicElement> MeasureRois { get; set; }

		/// <summary>
		/// Gets or sets the background rois names.
		/// </summary>
		/// <value>The background rois names.</value>
		public IList<string> BackgroundRoisNames { get; set; }

		/// <summary>
		/// Gets or sets the background value.
		/// </summary>
		/// <value>The background value.</value>
		public double BackgroundValue { get; set; }

		/// <summary>
		/// Gets or sets the background correction mode.
		/// </summary>
		/// <value>The background correction mode.</value>
		public PhysiologyCorrectionMode BackgroundCorrectionMode { get; set; }

		/// <summary>
		/// Gets or sets the name of the selected feature.
		/// </summary>
		/// <value>The name of the selected feature.</value>
		public MeasurementFeatureMode SelectedFeatureName { get; set; }

		/// <summary>
		/// Gets the acquisition times by time point index.
		/// </summary>
		public Dictionary<int, DateTime> AcquisitionTimeDir
		{
			get
			{
				// The getter never returns null. Callers fill it by time point index, and the
				// entry at index 0 also serves as the base time in GetBaseTime.
				if (this.acquisitionTimeDir == null)
				{
					this.acquisitionTimeDir = new Dictionary<int, DateTime>();
				}
				return this.acquisitionTimeDir;
			}
		}

		/// <summary>
		/// Gets or sets the X axis unit. Default value is second.
		/// </summary>
		/// <value>The X axis unit.</value>
		public TimeUnit XAxisUnit { get; set; }

		/// <summary>
		/// Gets or sets the event markers location in x asix of charts.
		/// </summary>
		public Collection<int> Markers { get; set; }

		/// <summary>
		/// Gets or sets the switches location in x asix of charts.
		/// </summary>
		public Collection<int> Switches { get; set; }

		/// <summary>
		/// Gets or sets the average time interval between two time point in minisecond.
		/// </summary>
		/// <value>The average time interval between two time point in minisecond.</value>
		public double AverageTimeInterval { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Determines whether mesure rois are not empty
		/// </summary>
		/// <returns>True when the Mesure Rois are not empty, otherwise False.</returns>
		public bool HasMeasureRois()
		{
			// Null and empty lists both count as having no measure ROIs.
			return this.MeasureRois != null && this.MeasureRois.Count > 0;
		}

		/// <summary>
		/// Gets the acquisition start time.
		/// </summary>
		/// <returns>The acquisition start time in DateTime format.</returns>
		public DateTime GetBaseTime()
		{
			// A recorded time for index 0 wins over the start time taken from the image document.
			if (this.acquisitionTimeDir != null && this.acquisitionTimeDir.ContainsKey(0))
			{
				return this.acquisitionTimeDir[0];
			}
			return PhysiologyHelper.GetBaseTime(this.ImageData);
		}

		/// <summary>
		/// Gets the time since point in specified time unit and start time.
		/// </summary>
		/// <param name="timePoint">The time point index.</param>
		/// <param name="baseTime">The start time.</param>
		/// <returns>The relative time to start time.</returns>
		public double GetRelativeTime(int timePoint, DateTime baseTime)
		{
			if (this.acquisitionTimeDir != null && this.acquisitionTimeDir.ContainsKey(timePoint))
			{
				// Example: times 10:00:00 at index 0 and 10:00:04.5 at index 3, with baseTime from
				// GetBaseTime, give a 4.5 s span converted to XAxisUnit. An index missing from the
				// dictionary falls back to the image document while keeping the given baseTime.
				return PhysiologyHelper.ConverTimeSpan(acquisitionTimeDir[timePoint] - baseTime, this.XAxisUnit);
			}
			return PhysiologyHelper.GetRelativeTime(this.ImageData, timePoint, baseTime, this.XAxisUnit);
		}

		/// <summary>
		/// Gets the time since point in TimeSpan and start time.
		/// </summary>
		/// <param name="timePoint">The time point index.</param>
		/// <param name="baseTime">The start time.</param>
		/// <returns>The relative time to start time.</returns>
		public TimeSpan GetRelativeTimeSpan(int timePoint, DateTime baseTime)
		{
			if (this.acquisitionTimeDir != null && this.acquisitionTimeDir.ContainsKey(timePoint))
			{
				// Same lookup as GetRelativeTime, but the raw TimeSpan is returned without unit
				// conversion.
				return acquisitionTimeDir[timePoint] - baseTime;
			}
			return PhysiologyHelper.GetRelativeTimeSpan(this.ImageData, timePoint, baseTime);
		}

		/// <summary>
		/// Gets Corrected Measurement Value from current measurement and background measurement.
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The current time point index.</param>
		/// <returns>The corrected measurement value.</returns>
		public double GetCorrectedMeasurementValue(GraphicElement roi, int channelId, int currentTimePoint)
		{
			// The SelectedFeatureName enum member's name is used as the feature key, so stored
			// feature names must match those names exactly.
			return GetCorrectedMeasurementValue(roi, channelId, currentTimePoint, this.SelectedFeatureName.ToString());
		}

		/// <summary>
		/// Gets the corrected measurement value.
		/// </summary>
		/// <param name="roiUniqueName">The roi unique name.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The current time point index.</param>
		/// <returns>The corrected measurement value.</returns>
		public double GetCorrectedMeasurementValue(string roiUniqueName, int channelId, int currentTimePoint)
		{
			return GetCorrectedMeasurementValue(roiUniqueName, channelId, currentTimePoint, this.SelectedFeatureName.ToString());
		}

		/// <summary>
		/// Gets the corrected measurement value.
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The current time point index.</param>
		/// <param name="featureName">Name of the feature.</param>
		/// <returns>The corrected measurement value.</returns>
		public double GetCorrectedMeasurementValue(GraphicElement roi, int channelId, int currentTimePoint, string featureName)
		{
			if (roi == null)
			{
				// A null ROI gives 0, the same as a missing measurement, so callers cannot tell
				// the two apart.
				return 0;
			}
			return GetCorrectedMeasurementValue(roi.UniqueName, channelId, currentTimePoint, featureName);
		}

		/// <summary>
		/// Gets the corrected measurement value.
		/// </summary>
		/// <param name="roiUniqueName">The roi unique name.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The current time point index.</param>
		/// <param name="featureName">Name of the feature.</param>
		/// <returns>The corrected measurement value.</returns>
		public double GetCorrectedMeasurementValue(string roiUniqueName, int channelId, int currentTimePoint, string featureName)
		{
			// Background is subtracted only when the feature name is registered with
			// FeatureManager as a Measure2dIntensity measure. Example: in Constant mode with
			// BackgroundValue 200, a measurement of 1200 gives 1000 and a measurement of 150 gives
			// −50, because nothing is clamped. Any other feature, or an unregistered name, is
			// returned uncorrected.
			if (FeatureManager.Instance.AvailableMeasureObjectsDir.ContainsKey(featureName) && FeatureManager.Instance.AvailableMeasureObjectsDir[featureName] is Measure2dIntensity)
			{
				return GetCurrentMeasurementValue(roiUniqueName, channelId, currentTimePoint, featureName) - GetCurrentBackgroundValue(roiUniqueName, channelId, currentTimePoint, featureName);
			}
			return GetCurrentMeasurementValue(roiUniqueName, channelId, currentTimePoint, featureName);
		}

		/// <summary>
		/// Determines whether the Roi  is a valid mesure roi .
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <returns>True if ROI is valid MeasureRoi , otherwise False.</returns>
		public bool IsValidMeasureRoi(GraphicElement roi)
		{
			// A ROI is rejected if it is null, named as a background ROI, or listed as invalid in
			// the time-series storage. Because && binds tighter than ||, the invalid list is
			// searched only when the storage and the list both exist. Survivors must also appear
			// in MeasureRois.
			if (roi == null ||
				(this.BackgroundRoisNames != null && this.BackgroundRoisNames.Contains(roi.UniqueName)) ||
				(this.TimeSeriesMeasurementsStorage != null && this.TimeSeriesMeasurementsStorage.InvalidRois != null) &&
				this.TimeSeriesMeasurementsStorage.InvalidRois.Contains(roi.UniqueName))
			{
				return false;
			}
			return IsMeasureRoi(roi);
		}

		/// <summary>
		/// Determines whether the specified Roi unique name is a valid non background roi.
		/// </summary>
		/// <param name="roiUniqueName">The Roi unique name.</param>
		/// <returns>True if the Roi is valid non background Roi, otherwise False.</returns>
		public bool IsValidNonBackgoundRoi(string roiUniqueName)
		{
			// Uses the same exclusion rules by name, plus a rejection of empty names. Unlike
			// IsValidMeasureRoi, it does not require the ROI to be in MeasureRois.
			if (string.IsNullOrEmpty(roiUniqueName) ||
				(this.BackgroundRoisNames != null && this.BackgroundRoisNames.Contains(roiUniqueName)) ||
				(this.TimeSeriesMeasurementsStorage != null && this.TimeSeriesMeasurementsStorage.InvalidRois != null) &&
				this.TimeSeriesMeasurementsStorage.InvalidRois.Contains(roiUniqueName))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Determines whether the specified channel is contain measurements.
		/// </summary>
		/// <param name="channelId">The channel id.</param>
		/// <returns>True if the measurement data containts lifetime measurment, otherwise False.</returns>
		public bool ContainsMeasurement(int channelId)
		{
			// Only checks that the channel key exists. A channel with no ROI values still counts.
			return this.TimeSeriesMeasurementsStorage != null &&
				this.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements.ContainsKey(channelId);
		}

		/// <summary>
		/// Determines whether the specified Roi is in measurements.
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <returns>True if the measurement data containts specified Roi, otherwise False.</returns>
		public bool ContainsMeasurement(GraphicElement roi)
		{
			if (roi != null && this.TimeSeriesMeasurementsStorage != null)
			{
				// Returns true at the first channel that has an entry under the ROI's unique name.
				// A null ROI or a missing storage gives false.
				foreach (var channelId in this.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements.Keys)
				{
					if (this.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements[channelId].ContainsKey(roi.UniqueName))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the measurement data contains the specified roi and channel, time point.
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The current time point index.</param>
		/// <returns>True if the measurement contains the specified roi and channel in cached feature, false otherwise.</returns>
		public bool ContainsMeasurement(GraphicElement roi, int channelId, int currentTimePoint)
		{
			// Has no null check, so roi must not be null. The lookup uses SelectedFeatureName.
			return ContainsMeasurement(roi.UniqueName, channelId, currentTimePoint);
		}

		/// <summary>
		/// Determines whether the measurement data contains the specified roi and channel, time point.
		/// </summary>
		/// <param name="roiUniqueName">The roi unique name.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The current time point index.</param>
		/// <returns>True if the measurement contains the specified roi and channel in cached feature, false otherwise.</returns>
		public bool ContainsMeasurement(string roiUniqueName, int channelId, int currentTimePoint)
		{
			if (this.TimeSeriesMeasurementsStorage != null)
			{
				// Any non-null stored value counts as present. Unlike GetCurrentMeasurementValue,
				// InvalidRois is not consulted here.
				object value = this.TimeSeriesMeasurementsStorage.GetMeasurementValue(channelId, roiUniqueName, this.SelectedFeatureName.ToString(), currentTimePoint);
				if (value != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the measurement data contains the specified roi and channel, time point.
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The current time point index.</param>
		/// <param name="featureName">Name of the feature.</param>
		/// <returns>True if the measurement contains the specified roi and channel and featureName in cached feature, false otherwise.</returns>
		public bool ContainsMeasurement(GraphicElement roi, int channelId, int currentTimePoint, string featureName)
		{
			if (this.TimeSeriesMeasurementsStorage != null)
			{
				// Same test with an explicit feature name. roi must not be null here either.
				object value = this.TimeSeriesMeasurementsStorage.GetMeasurementValue(channelId, roi.UniqueName, featureName, currentTimePoint);
				if (value != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the display name of the roi.
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <returns>The display name of roi within any channel.</returns>
		public string GetRoiDisplayName(GraphicElement roi)
		{
			if (roi != null)
			{
				return GetRoiDisplayName(roi.UniqueName);
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets the display name of the roi.
		/// </summary>
		/// <param name="roiUniqueName">The roi unique display name.</param>
		/// <returns>The roi display name</returns>
		public string GetRoiDisplayName(string roiUniqueName)
		{
			if (this.TimeSeriesMeasurementsStorage != null)
			{
				// Channels are searched in dictionary order and the first display name found is
				// returned. An empty string means no channel has one.
				foreach (var channelId in this.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements.Keys)
				{
					var measurement = this.TimeSeriesMeasurementsStorage.ChannelRoisMeasurements[channelId];
					if (measurement != null && measurement.RoiDisplayNames != null &&
						measurement.RoiDisplayNames.ContainsKey(roiUniqueName))
					{
						return measurement.RoiDisplayNames[roiUniqueName];
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets localized channel name.
		/// </summary>
		/// <param name="channelId">The channel id.</param>
		/// <returns>The localized channel name.</returns>
		public string GetLocalizedChannelName(int channelId)
		{
			return PhysiologyHelper.GetLocalizedChannelName(this.ImageData, channelId);
		}

		/// <summary>
		/// Gets the current measurement value.
		/// </summary>
		/// <param name="roiUniqueName">The roi unique name.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The timepoint index.</param>
		/// <param name="featureName"></param>
		/// <returns>The current measurement value.</returns>
		public double GetCurrentMeasurementValue(string roiUniqueName, int channelId, int currentTimePoint, string featureName)
		{
			// A missing storage and a ROI listed as invalid both give 0, like an absent value.
			if (this.TimeSeriesMeasurementsStorage == null || (this.TimeSeriesMeasurementsStorage.InvalidRois != null &&
				this.TimeSeriesMeasurementsStorage.InvalidRois.Contains(roiUniqueName)))
			{
				return 0;
			}

			object value = this.TimeSeriesMeasurementsStorage.GetMeasurementValue(channelId, roiUniqueName, featureName, currentTimePoint);
			if (value != null)
			{
				// The stored object must be a boxed double. Any other boxed type makes this
				// unboxing cast throw InvalidCastException.
				return (double)value;
			}
			return 0;
		}

		/// <summary>
		/// Gets the background image measurement value.
		/// </summary>
		/// <param name="roiUniqueName">The roi unique name.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The timepoint index .</param>
		/// <param name="featureName">Name of the feature.</param>
		/// <returns>The background image measurement value</returns>
		public double GetBackgroundImageMeasurementValue(string roiUniqueName, int channelId, int currentTimePoint, string featureName)
		{
			// The background image storage uses the shared lookup, so invalid ROIs and missing
			// data read as 0.
			return GetImageMeasurementValueFromStorage(this.BackgroundImageMeasurementsStorage, roiUniqueName, channelId, currentTimePoint, featureName);
		}

		/// <summary>
		/// Gets the reference image measurement value.
		/// </summary>
		/// <param name="roiUniqueName">The roi unique name.</param>
		/// <param name="channelId">The channel id.</param>
		/// <param name="currentTimePoint">The timepoint index of measurement data.</param>
		/// <param name="featureName">Name of the feature.</param>
		/// <returns>The reference image measurement value.</returns>
		public double GetReferenceImageMeasurementValue(string roiUniqueName, int channelId, int currentTimePoint, string featureName)
		{
			if (ReferenceImageMeasurementsStorage != null)
			{
				object value = null;
				// Reference values are indexed by time point and clamp to the last entry when the
				// index is out of range. Example: with 5 values, time point 7 or −1 reads index 4,
				// and a single stored value serves every time point. InvalidRois is not checked.
				var featureValue = ReferenceImageMeasurementsStorage.GetFeatureMeasurements(channelId, roiUniqueName, featureName);
				if ((featureValue != null) && (featureValue.Count > 0))
				{
					if ((currentTimePoint >= 0) && (currentTimePoint < featureValue.Count))
					{
						value = featureValue[currentTimePoint];
					}
					else
					{
						value = featureValue[featureValue.Count - 1];
					}
				}
				// Non-double values give 0 instead of throwing, unlike the casts in the other
				// lookups.
				if ((value != null) && (value is double))
				{
					return (double)value;
				}
			}
			return 0;
		}

		/// <summary>
		/// Gets the event markers at time index.
		/// </summary>
		/// <param name="timeIndex">The time index.</param>
		/// <returns>The event markers at this time index.</returns>
		public List<CustomEventMarker> GetEventMarkersAt(int timeIndex)
		{
			// Returns null, not an empty list, when there is no storage or no marker. Otherwise
			// the list may be empty, so callers must handle both cases.
			if (this.EventMarkersStorage == null || this.EventMarkersStorage.EventMarkers.Count == 0)
			{
				return null;
			}

			// The current time and the marker times are both measured against image-derived times,
			// not AcquisitionTimeDir.
			var curTimeValue = PhysiologyHelper.GetRelativeTime(this.ImageData, this.ImageData.Bounds.StartT, timeIndex, XAxisUnit);
			var markers = new List<CustomEventMarker>();
			var firstImageStartTime = PhysiologyHelper.GetBaseTime(this.ImageData);
			foreach (var m in this.EventMarkersStorage.EventMarkers)
			{
				var markerTimeValue = PhysiologyHelper.ConverTimeSpan(m.StartTime - firstImageStartTime, XAxisUnit);
				// The window is inclusive, and AverageTimeInterval is compared with a difference
				// already converted to XAxisUnit. Example: marker at 12.0, current time 11.5,
				// interval 0.5 gives |0.5| ≤ 0.5, so the marker is included. A marker can match
				// several neighbouring time indices, and an interval of 0 keeps only exact
				// matches.
				if (Math.Abs(markerTimeValue - curTimeValue) <= AverageTimeInterval)
				{
					markers.Add(m);
				}
			}
			return markers;
		}
		#endregion

		#region Private methods
		private double GetImageMeasurementValueFromStorage(ChannelRoisMeasurementsStorage storage, string roiUniqueName, int channelId, int currentTimePoint, string featureName)
		{
			// Shared by the background lookups. A null storage, an invalid ROI and a missing value
			// all read as 0.
			if (storage == null)
			{
				return 0;
			}

			if (storage.InvalidRois != null && storage.InvalidRois.Contains(roiUniqueName))
			{
				return 0;
			}

			object value = storage.GetMeasurementValue(channelId, roiUniqueName, featureName, currentTimePoint);
			if (value != null)
			{
				return (double)value;
			}
			return 0;
		}

		private double GetCurrentBackgroundValue(string roiUniqueName, int channelId, int currentTimePoint, string featureName)
		{
			// Camera and Series both read the background image storage for the same ROI and
			// channel. Constant returns BackgroundValue, and LocalRoi averages the background
			// ROIs. Any other mode returns 0, so no correction is applied.
			switch (this.BackgroundCorrectionMode)
			{
				case PhysiologyCorrectionMode.Camera:
				case PhysiologyCorrectionMode.Series:
					return GetBackgroundImageMeasurementValue(roiUniqueName, channelId, currentTimePoint, featureName);
				case PhysiologyCorrectionMode.Constant:
					return this.BackgroundValue;
				case PhysiologyCorrectionMode.LocalRoi:
					return GetLocalBackgroundRoisMeanValue(channelId, currentTimePoint, featureName);
			}
			return 0;
		}

		private double GetLocalBackgroundRoisMeanValue(int channelId, int currentTimePoint, string featureName)
		{
			// The result is the same for every measured ROI, since only the channel, time point
			// and feature select the values.
			if (this.TimeSeriesMeasurementsStorage == null ||
				this.BackgroundRoisNames == null || this.BackgroundRoisNames.Count < 1)
			{
				return 0;
			}
			double value = 0;
			int count = 0;
			// Invalid background ROIs and ROIs with no value are skipped. Example: values 100 and
			// 120 plus one missing give (100 + 120) / 2 = 110.
			foreach (var roi in this.BackgroundRoisNames)
			{
				if (this.TimeSeriesMeasurementsStorage.InvalidRois != null && this.TimeSeriesMeasurementsStorage.InvalidRois.Contains(roi))
				{
					continue;
				}
				object meanValue = this.TimeSeriesMeasurementsStorage.GetMeasurementValue(channelId, roi, featureName, currentTimePoint);
				if (meanValue != null)
				{
					value += (double)meanValue;
					count += 1;
				}
			}
			// If nothing contributed, count stays 0 and the method returns 0 instead of dividing by
			// zero.
			if (count != 0)
			{
				value = value / count;
			}
			return value;
		}

		private bool IsMeasureRoi(GraphicElement roi)
		{
			if (roi == null || this.MeasureRois == null)
			{
				return false;
			}
			// Membership is decided by an ordinal comparison of unique names in a linear scan, not
			// by object reference.
			foreach (var r in this.MeasureRois)
			{
				if (string.Equals(r.UniqueName, roi.UniqueName, StringComparison.Ordinal))
				{
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
