/*
 * Holds measurement series nested by channel key, ROI key and feature key, and persists them as an
 * XML attachment on an ImageDocument named after this storage item. Writers get or create the
 * nested entries and place each value at its time-point index; a new series is zero-filled first,
 * and some overloads pad gaps. Readers find a feature either by its exact key or by a
 * Channel_<channel+1> prefixed key that ends in the feature name. Before saving, ROIs listed in
 * InvalidRois are stripped from the measurements and, when the attachment is written, from the
 * document's graphic layers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
	public class ChannelRoisMeasurementsStorage : CustomStorageItem, IPrepareSave, IXPersistable
	{
		/// <summary>
		/// Created lazily by the property below; GetMinMeasurementsListSize and
		/// GetMaxMeasurementsListSize read the field directly, so they do not create it.
		/// </summary>
		private ChannelRoisMeasurements channelRoisMeasurements;

		public ChannelRoisMeasurements ChannelRoisMeasurements
		{
			get
			{
				if (this.channelRoisMeasurements == null)
				{
					this.channelRoisMeasurements = new ChannelRoisMeasurements();
				}
				return this.channelRoisMeasurements;
			}
		}

		/// <summary>
		/// ROI keys whose measurements are removed on save; they are also matched against graphic
		/// element UniqueName values when the attachment is written.
		/// </summary>
		public List<string> InvalidRois
		{
			get;
			set;
		}

		public ChannelRoisMeasurementsStorage() : base("ChannelRoisMeasurementsStorage")
		{
		}

		public ChannelRoisMeasurementsStorage(string name) : base(name)
		{
		}

		public void InitializeFrom(ImageDocument imageDocument)
		{
			this.GetXmlFormatAttachment(imageDocument);
		}

		/// <summary>
		/// Only makes sure the channel, ROI and feature entries exist, creating empty ones where
		/// needed.
		/// </summary>
		public void AddMeasurementValues(int channelKey, string roiKey, string featureKey, ValuesCollection measurementValues)
		{
			this.AddFeatureMeasurements(channelKey, roiKey, featureKey);
		}

		public void AddMeasurementValues(IList<MeasureResult> measureResults, int channelKey, string roiKey, int timePoint)
		{
			if (measureResults == null)
			{
				return;
			}
			foreach (MeasureResult measureResult in measureResults)
			{
				this.AddMeasurementValue(measureResult, channelKey, roiKey, timePoint);
			}
		}

		public void AddMeasurementValues(IList<MeasureResult> measureResults, int channelKey, string roiKey, string roiDisplayName, int timePoint)
		{
			if (measureResults == null)
			{
				return;
			}
			foreach (MeasureResult measureResult in measureResults)
			{
				this.AddMeasurementValue(measureResult, channelKey, roiKey, roiDisplayName, timePoint);
			}
		}

		public void AddMeasurementValue(object measurementValue, int channelKey, string roiKey, string featureKey, int timePoint)
		{
			if (measurementValue == null)
			{
				return;
			}
			// A series that did not exist before is first filled with timePoint zeros, so the new
			// value lands exactly at index timePoint; for example, timePoint 3 gives 0, 0, 0,
			// value.
			bool isNewSeries = this.GetFeatureMeasurements(channelKey, roiKey, featureKey) == null;
			ValuesCollection valuesCollection = this.AddFeatureMeasurements(channelKey, roiKey, featureKey);
			if (isNewSeries)
			{
				ChannelRoisMeasurementsStorage.InitializeValues(valuesCollection, timePoint, 0.0);
			}
			// Past the end, the last stored value is repeated up to index timePoint - 1 and then
			// the new value is appended. Example: series a, b with timePoint 5 becomes a, b, b, b,
			// b, value. A single stored value is repeated in the same way, so the new value goes
			// to index timePoint.
			if (valuesCollection.Count <= timePoint)
			{
				int lastIndex = valuesCollection.Count - 1;
				if (lastIndex >= 0)
				{
					int i = lastIndex + 1;
					object lastValue = valuesCollection[lastIndex];
					while (i++ < timePoint)
					{
						valuesCollection.Add(lastValue);
					}
				}
				valuesCollection.Add(measurementValue);
				return;
			}
			// Inside the range, the value replaces the one at timePoint.
			valuesCollection[timePoint] = measurementValue;
		}

		public void AddMeasurementValue(MeasureResult measureResult, int channelKey, string roiKey, int timePoint)
		{
			if (measureResult == null)
			{
				return;
			}
			string name = measureResult.Name;
			bool isNewSeries = this.GetFeatureMeasurements(channelKey, roiKey, name) == null;
			ValuesCollection valuesCollection = this.AddFeatureMeasurements(channelKey, roiKey, name);
			if (isNewSeries)
			{
				ChannelRoisMeasurementsStorage.InitializeValues(valuesCollection, timePoint, 0.0);
			}
			// This overload does not pad: past the end the value is simply appended, so a, b with
			// timePoint 5 becomes a, b, value.
			if (valuesCollection.Count <= timePoint)
			{
				valuesCollection.Add(measureResult.Value);
				return;
			}
			valuesCollection[timePoint] = measureResult.Value;
		}

		public void AddMeasurementValue(MeasureResult measureResult, int channelKey, string roiKey, string roiDisplayName, int timePoint)
		{
			if (measureResult == null)
			{
				return;
			}
			string name = measureResult.Name;
			bool isNewSeries = this.GetFeatureMeasurements(channelKey, roiKey, name) == null;
			// Same as the object overload, except that a newly created ROI entry also receives
			// roiDisplayName.
			ValuesCollection valuesCollection = this.AddFeatureMeasurements(channelKey, roiKey, roiDisplayName, name);
			if (isNewSeries)
			{
				ChannelRoisMeasurementsStorage.InitializeValues(valuesCollection, timePoint, 0.0);
			}
			if (valuesCollection.Count <= timePoint)
			{
				int lastIndex = valuesCollection.Count - 1;
				if (lastIndex >= 0)
				{
					int i = lastIndex + 1;
					object lastValue = valuesCollection[lastIndex];
					while (i++ < timePoint)
					{
						valuesCollection.Add(lastValue);
					}
				}
				valuesCollection.Add(measureResult.Value);
				return;
			}
			valuesCollection[timePoint] = measureResult.Value;
		}

		public object GetMeasurementValue(int channelKey, string roiKey, string featureKey, int timePoint)
		{
			ValuesCollection featureMeasurements = this.GetFeatureMeasurements(channelKey, roiKey, featureKey);
			// Returns null when the feature is missing or timePoint is out of range.
			if (featureMeasurements != null && timePoint >= 0 && timePoint < featureMeasurements.Count)
			{
				return featureMeasurements[timePoint];
			}
			return null;
		}

		public void GetMeasurementValues(int channelKey, string roiKey, string featureKey, ObservableCollection<object> measurementValues)
		{
			if (measurementValues == null)
			{
				return;
			}
			ValuesCollection featureMeasurements = this.GetFeatureMeasurements(channelKey, roiKey, featureKey);
			if (featureMeasurements != null)
			{
				// Values are appended to the caller's collection, which is not cleared first.
				foreach (object value in featureMeasurements)
				{
					measurementValues.Add(value);
				}
			}
		}

		public void GetMeasurementValues(int channelKey, string roiKey, string featureKey, int start, int end, ObservableCollection<object> measurementValues)
		{
			if (measurementValues == null)
			{
				return;
			}
			ValuesCollection featureMeasurements = this.GetFeatureMeasurements(channelKey, roiKey, featureKey);
			if (featureMeasurements == null)
			{
				return;
			}
			// start is raised to 0 and end is lowered to Count, and end is exclusive; with 4
			// values, start -2 and end 10 copy indices 0 to 3.
			int first = Math.Max(0, start);
			int stop = Math.Min(end, featureMeasurements.Count);
			if (first >= featureMeasurements.Count)
			{
				return;
			}
			for (int i = first; i < stop; i++)
			{
				measurementValues.Add(featureMeasurements[i]);
			}
		}

		public ValuesCollection GetFeatureMeasurements(int channelKey, string roiKey, string featureKey)
		{
			FeatureMeasurements roiFeaturesMeasurements = this.GetRoiFeaturesMeasurements(channelKey, roiKey);
			if (roiFeaturesMeasurements != null)
			{
				// Channel keys are zero-based but the prefix is one-based. For channelKey 0 and
				// feature Mean, both Mean and Channel_1.Mean match, and the first match in
				// dictionary order is returned.
				int channelNumber = channelKey + 1;
				foreach (string key in roiFeaturesMeasurements.Keys)
				{
					if (string.Equals(featureKey, key, StringComparison.Ordinal) || (key.StartsWith("Channel_" + channelNumber, StringComparison.Ordinal) && key.EndsWith("." + featureKey, StringComparison.Ordinal)))
					{
						return roiFeaturesMeasurements[key];
					}
				}
			}
			return null;
		}

		public int GetMinMeasurementsListSize(string featureKey)
		{
			if (this.channelRoisMeasurements == null)
			{
				return 0;
			}
			// Smallest series length of the feature over every channel and ROI, using the first
			// matching key in each ROI; int.MaxValue means nothing matched and is returned as 0.
			int minSize = int.MaxValue;
			foreach (int channelKey in this.channelRoisMeasurements.Keys)
			{
				int channelNumber = channelKey + 1;
				RoiFeaturesMeasurements roiFeaturesMeasurements = this.channelRoisMeasurements[channelKey];
				foreach (string roiKey in roiFeaturesMeasurements.Keys)
				{
					foreach (string key in roiFeaturesMeasurements[roiKey].Keys)
					{
						if (string.Equals(featureKey, key, StringComparison.Ordinal) || (key.StartsWith("Channel_" + channelNumber, StringComparison.Ordinal) && key.EndsWith("." + featureKey, StringComparison.Ordinal)))
						{
							minSize = Math.Min(minSize, roiFeaturesMeasurements[roiKey][key].Count);
							break;
						}
					}
				}
			}
			if (minSize == int.MaxValue)
			{
				return 0;
			}
			return minSize;
		}

		public int GetMaxMeasurementsListSize(string featureKey)
		{
			if (this.channelRoisMeasurements == null)
			{
				return 0;
			}
			// Same search as the minimum but keeps the largest length; int.MinValue means nothing
			// matched and is returned as 0.
			int maxSize = int.MinValue;
			foreach (int channelKey in this.channelRoisMeasurements.Keys)
			{
				int channelNumber = channelKey + 1;
				RoiFeaturesMeasurements roiFeaturesMeasurements = this.channelRoisMeasurements[channelKey];
				foreach (string roiKey in roiFeaturesMeasurements.Keys)
				{
					foreach (string key in roiFeaturesMeasurements[roiKey].Keys)
					{
						if (string.Equals(featureKey, key, StringComparison.Ordinal) || (key.StartsWith("Channel_" + channelNumber, StringComparison.Ordinal) && key.EndsWith("." + featureKey, StringComparison.Ordinal)))
						{
							maxSize = Math.Max(maxSize, roiFeaturesMeasurements[roiKey][key].Count);
							break;
						}
					}
				}
			}
			if (maxSize == int.MinValue)
			{
				return 0;
			}
			return maxSize;
		}

		public void LoadFromXml(IXStorage st)
		{
			this.ChannelRoisMeasurements.LoadFromXml(st);
		}

		public void SaveToXml(IXStorage st)
		{
			// Saving removes the measurements of invalid ROIs from memory as well, not only from
			// the written XML.
			this.RemoveInvalidRoisMeasurements();
			this.ChannelRoisMeasurements.SaveToXml(st);
		}

		public void PrepareSave(DocumentBase document)
		{
			// Anything other than an ImageDocument arrives as null and is ignored.
			this.AddToAttachments(document as ImageDocument);
		}

		private static void InitializeValues(ValuesCollection valuesCollection, int collectionSize, double initialValue)
		{
			if (valuesCollection == null || collectionSize < 0)
			{
				return;
			}
			// Existing values are cleared first; a null collection or a negative size leaves the
			// collection untouched.
			valuesCollection.Clear();
			for (int i = 0; i < collectionSize; i++)
			{
				valuesCollection.Add(initialValue);
			}
		}

		private void AddChannelRoisMeasurement(int channelKey)
		{
			// Dictionary.Add throws on a duplicate channel, so callers check ContainsKey first.
			this.ChannelRoisMeasurements.Add(channelKey, new RoiFeaturesMeasurements());
		}

		private void AddRoiFeaturesMeasurementsToAllChannels(string roiKey)
		{
			// Adds the ROI entry to every channel that already exists, without creating new
			// channels.
			foreach (int channelKey in this.ChannelRoisMeasurements.Keys)
			{
				this.AddRoiFeaturesMeasurements(channelKey, roiKey);
			}
		}

		private FeatureMeasurements AddRoiFeaturesMeasurements(int channelKey, string roiKey)
		{
			if (!this.ChannelRoisMeasurements.ContainsKey(channelKey))
			{
				this.AddChannelRoisMeasurement(channelKey);
			}
			if (!this.ChannelRoisMeasurements[channelKey].ContainsKey(roiKey))
			{
				this.ChannelRoisMeasurements[channelKey].Add(roiKey, new FeatureMeasurements());
			}
			return this.ChannelRoisMeasurements[channelKey][roiKey];
		}

		private FeatureMeasurements AddRoiFeaturesMeasurements(int channelKey, string roiKey, string roiDisplayName)
		{
			if (!this.ChannelRoisMeasurements.ContainsKey(channelKey))
			{
				this.AddChannelRoisMeasurement(channelKey);
			}
			if (!this.ChannelRoisMeasurements[channelKey].ContainsKey(roiKey))
			{
				// The display name is set only when the ROI entry is created; an existing entry
				// keeps its own.
				this.ChannelRoisMeasurements[channelKey].Add(roiKey, roiDisplayName, new FeatureMeasurements());
			}
			return this.ChannelRoisMeasurements[channelKey][roiKey];
		}

		private FeatureMeasurements GetRoiFeaturesMeasurements(int channelKey, string roiKey)
		{
			if (!this.ChannelRoisMeasurements.ContainsKey(channelKey) || !this.ChannelRoisMeasurements[channelKey].ContainsKey(roiKey))
			{
				return null;
			}
			return this.ChannelRoisMeasurements[channelKey][roiKey];
		}

		private ValuesCollection AddFeatureMeasurements(int channelKey, string roiKey, string featureKey)
		{
			FeatureMeasurements featureMeasurements = this.AddRoiFeaturesMeasurements(channelKey, roiKey);
			if (!featureMeasurements.ContainsKey(featureKey))
			{
				featureMeasurements.Add(featureKey, new ValuesCollection());
			}
			return featureMeasurements[featureKey];
		}

		private ValuesCollection AddFeatureMeasurements(int channelKey, string roiKey, string roiDisplayName, string featureKey)
		{
			FeatureMeasurements featureMeasurements = this.AddRoiFeaturesMeasurements(channelKey, roiKey, roiDisplayName);
			if (!featureMeasurements.ContainsKey(featureKey))
			{
				featureMeasurements.Add(featureKey, new ValuesCollection());
			}
			return featureMeasurements[featureKey];
		}

		private void AddToAttachments(ImageDocument imageDocument)
		{
			this.AddXmlFormatAttachment(imageDocument);
		}

		private void AddXmlFormatAttachment(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}
			try
			{
				// Any old attachment with this name is removed and disposed first. A new one is
				// written only when there are measurements, so an empty storage leaves the
				// document with no such attachment.
				BinaryData binaryData = imageDocument.Attachments.Find(base.Name);
				if (binaryData != null)
				{
					imageDocument.Attachments.Remove(binaryData);
					binaryData.SafeDispose();
				}
				if (this.ChannelRoisMeasurements.Count != 0)
				{
					binaryData = new BinaryData();
					XStorage xStorage = new XStorage(base.Name);
					// Invalid ROIs are dropped from both the graphic layers and the measurements
					// before serializing.
					this.RemoveInvalidRois(imageDocument);
					this.ChannelRoisMeasurements.SaveToXml(xStorage);
					binaryData.Name = base.Name;
					binaryData.SetData(xStorage.ToString());
					imageDocument.Attachments.Add(binaryData);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are caught here and do not reach the caller.
				string message = ex.Message;
			}
		}

		private void GetXmlFormatAttachment(ImageDocument imageDocument)
		{
			if (imageDocument == null)
			{
				return;
			}
			BinaryData binaryData = imageDocument.Attachments.Find(base.Name);
			this.GetMeasurements(binaryData);
		}

		private void GetMeasurements(BinaryData binaryData)
		{
			if (binaryData == null)
			{
				return;
			}
			try
			{
				string @string = binaryData.GetString();
				// An empty attachment string loads nothing. Parsed data merges into what is
				// already held, and parse errors are caught and not rethrown.
				if (!string.IsNullOrEmpty(@string))
				{
					IXStorage st = XStorage.Parse(@string);
					this.ChannelRoisMeasurements.LoadFromXml(st);
				}
			}
			catch (Exception ex)
			{
				string message = ex.Message;
			}
		}

		private void RemoveInvalidRois(ImageDocument imageDocument)
		{
			this.RemoveInvalidRoisFromSubsetLayers(imageDocument);
			this.RemoveInvalidRoisMeasurements();
		}

		private void RemoveInvalidRoisFromSubsetLayers(ImageDocument imageDocument)
		{
			if (this.InvalidRois == null || imageDocument == null)
			{
				return;
			}
			foreach (ImageMetadataNode node in imageDocument.Metadata.MetadataNodes)
			{
				if (node.HasLayers)
				{
					foreach (GraphicLayer layer in node.Layers)
					{
						// Elements are copied into a separate collection first, so removing them
						// from the layer does not change the collection being enumerated.
						GraphicElementCollection graphicElementCollection = new GraphicElementCollection();
						layer.Elements.CopyTo(graphicElementCollection);
						foreach (GraphicElement invalidElement in 
							from element in graphicElementCollection
							where this.InvalidRois.Contains(element.UniqueName)
							select element)
						{
							layer.Elements.Remove(invalidElement);
						}
					}
				}
			}
		}

		private void RemoveInvalidRoisMeasurements()
		{
			if (this.InvalidRois == null)
			{
				return;
			}
			foreach (int channelKey in this.ChannelRoisMeasurements.Keys)
			{
				// ROI keys are copied to an array for the same reason before entries are removed
				// from the channel's dictionary.
				string[] roiKeys = new string[this.ChannelRoisMeasurements[channelKey].Keys.Count];
				this.ChannelRoisMeasurements[channelKey].Keys.CopyTo(roiKeys, 0);
				foreach (string invalidRoiKey in 
					from roiKey in roiKeys
					where this.InvalidRois.Contains(roiKey)
					select roiKey)
				{
					this.ChannelRoisMeasurements[channelKey].Remove(invalidRoiKey);
				}
			}
		}
	}
}
