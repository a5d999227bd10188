/*
 * Stores a user's hand-drawn measurement records for an image as a named XML attachment inside the
 * image document, and reads them back. Saving runs PrepareSave, then AddXmlFormatAttachment, which
 * picks either every record or only the valid ones that match a drawn element. It then swaps the
 * old attachment for a new one. Loading runs InitializeFrom, then GetXmlFormatAttachment, where
 * GetRecords replaces Records with the parsed collection. UpdateRecordGeometryAndFeatures then
 * refreshes each record from its element. Both directions use GetAttachmentName, so the storage
 * name must be the same when saving and when loading.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;

using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using CyriTix;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Interfaces;

using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
	public class InteractiveMeasurementStorage : CustomStorageItem, IPrepareSave, INotifyPropertyChanged, IXPersistable
	{
		/// <summary>
		/// Overwritten on every read of ValidRecords and on every save. After a save with
		/// SaveAllRecords set, it is the same instance as Records.
		/// </summary>
		private InteractiveMeasurementRecordCollection validMeasurementRecords = new InteractiveMeasurementRecordCollection();
		private InteractiveMeasurementRecordCollection interactiveMeasurementRecords = new InteractiveMeasurementRecordCollection();

		public event PropertyChangedEventHandler PropertyChanged;

		public InteractiveMeasurementRecordCollection Records
		{
			get { return interactiveMeasurementRecords; }
			set { interactiveMeasurementRecords = value; }
		}

		public InteractiveMeasurementRecordCollection ValidRecords
		{
			get
			{
				// Filters only on validity and a non-empty Measurements list. Unlike the save
				// path, it never checks that a matching drawn element exists.
				validMeasurementRecords = GetValidMeasurementRecords();
				return validMeasurementRecords;
			}
		}

		/// <summary>
		/// When true, saving writes every record, including invalid ones and ones with no drawn
		/// element. It defaults to false.
		/// </summary>
		public bool SaveAllRecords { get; set; }

		public InteractiveMeasurementStorage() : base("InteractiveMeasurementStorage")
		{
		}

		public InteractiveMeasurementStorage(string name) : base(name)
		{
		}

		public void InitializeFrom(ImageDocument imageDocument)
		{
			GetMeasurementsFromDocument(imageDocument);
		}

		public void PrepareSave(DocumentBase document)
		{
			AddToAttachments(document as ImageDocument);
		}

		public void LoadFromXml(IXStorage st)
		{
			Records.LoadFromXml(st);
		}

		public void SaveToXml(IXStorage st)
		{
			Records.SaveToXml(st);
		}

		public void RaisePropertyChanged(string propertyName)
		{
			// No setter in this class raises PropertyChanged, so callers notify listeners through
			// this method.
			OnPropertyChanged(propertyName);
		}

		public void UpdateRecordGeometryAndFeatures(ImageDocument imageDocument)
		{
			// A null document leaves every record unchanged.
			if (imageDocument == null)
				return;

			ImageMetadataNodeCollection metadataNodesCollection;
			foreach (InteractiveMeasurementRecord record in Records)
			{
				if (record == null)
					continue;

				// Looks first for nodes that exactly match the record's bounds. If none are found,
				// it falls back to the wider GetSubset. If the element is still missing, it
				// searches the document-level layers.
				metadataNodesCollection = imageDocument.Metadata.MetadataNodes.GetExactSubset(record.SubsetBounds);
				if ((metadataNodesCollection == null) || (metadataNodesCollection.Count < 1))
				{
					metadataNodesCollection = imageDocument.Metadata.MetadataNodes.GetSubset(record.SubsetBounds);
				}

				GraphicElement element = InteractiveMeasurementHelper.FindElement(metadataNodesCollection, record.ElementUniqueName);
				if (element == null)
				{
					element = InteractiveMeasurementHelper.FindElement(imageDocument.Metadata.Layers, record.ElementUniqueName);
				}
				// A record whose element is not found keeps its previous geometry and features.
				if (element != null)
				{
					record.ElementGeometry = InteractiveMeasurementHelper.GetRenderGeometry(element);
					SelectedFeatures selectedFeatures = InteractiveMeasurementHelper.GetSelectedFeatures(element);
					if (selectedFeatures != null)
					{
						// The record stores the result of Clone rather than the element's own
						// SelectedFeatures instance.
						record.SelectedFeatures = selectedFeatures.Clone() as SelectedFeatures;
					}
				}
			}
		}
		#region Private Methods
		private void OnPropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		private void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null) PropertyChanged(this, e);
		}

		private void AddToAttachments(ImageDocument imageDocument)
		{
			AddMeasurementsToDocument(imageDocument);
		}

		private void AddMeasurementsToDocument(ImageDocument imageDocument)
		{
			AddXmlFormatAttachment(imageDocument);
		}

		private void GetMeasurementsFromDocument(ImageDocument imageDocument)
		{
			GetXmlFormatAttachment(imageDocument);
		}

		private InteractiveMeasurementRecordCollection GetValidMeasurementRecords(ImageDocument imageDocument)
		{
			InteractiveMeasurementRecordCollection interactiveMeasurementRecords = new InteractiveMeasurementRecordCollection();
			lock (Records.SyncRoot)
			{
				if ((Records != null) && (imageDocument != null))
				{
					// Gathers the document's layers plus the layers of every metadata node into
					// one collection. A record then counts as matched if its element sits in any
					// of them.
					GraphicLayerCollection draw2DElements = new GraphicLayerCollection();
					draw2DElements.Merge(imageDocument.Metadata.Layers);
					ImageMetadataNodeCollection imageMetadataNodes = imageDocument.Metadata.MetadataNodes;
					foreach (ImageMetadataNode metaDataNode in imageMetadataNodes)
					{
						if (metaDataNode.HasLayers)
						{
							draw2DElements.Merge(metaDataNode.Layers);
						}
					}

					foreach (InteractiveMeasurementRecord record in Records)
					{
						if ((record != null) && (record.IsValid) && (record.Measurements != null) && (record.Measurements.Count > 0))
						{
							bool foundMatchingGraphicalElement = false;
							// The break leaves only the element loop and the layer loop keeps
							// running. The flag stays true, so the outcome is the same.
							foreach (GraphicLayer layer in draw2DElements)
							{
								foreach (GraphicElement element in layer.Elements)
								{
									if (element.UniqueName == record.ElementUniqueName)
									{
										foundMatchingGraphicalElement = true;
										break;
									}
								}
							}
							if (foundMatchingGraphicalElement)
							{
								interactiveMeasurementRecords.Add(record);
							}
						}
					}
				}
			}
			return interactiveMeasurementRecords;
		}

		private InteractiveMeasurementRecordCollection GetValidMeasurementRecords()
		{
			InteractiveMeasurementRecordCollection interactiveMeasurementRecords = new InteractiveMeasurementRecordCollection();
			if (Records != null)
			{
				foreach (InteractiveMeasurementRecord record in Records)
				{
					if ((record != null) && (record.IsValid) && (record.Measurements != null) && (record.Measurements.Count > 0))
					{
						interactiveMeasurementRecords.Add(record);
					}
				}
			}
			return interactiveMeasurementRecords;
		}

		private void AddXmlFormatAttachment(ImageDocument imageDocument)
		{
			if (imageDocument == null)
				return;

			try
			{
				// Starts from the live Records collection. Only when SaveAllRecords is false is it
				// replaced by the filtered copy.
				validMeasurementRecords = Records;
				if (!SaveAllRecords)
				{
					validMeasurementRecords = GetValidMeasurementRecords(imageDocument);
				}

				string name = GetAttachmentName();

				// Any existing attachment with this name is removed and disposed first, so the
				// document never holds two. If no records remain, the old attachment is removed
				// and no new one is added.
				BinaryData binaryData = imageDocument.Attachments.Find(name);
				if (binaryData != null)
				{
					imageDocument.Attachments.Remove(binaryData);
					binaryData.SafeDispose();
				}

				if (validMeasurementRecords.Count != 0)
				{
					binaryData = new BinaryData();

					XStorage xStorage = new XStorage(name);
					validMeasurementRecords.SaveToXml(xStorage);

					binaryData.Name = name;
					// The XML text is stored as the attachment's data. GetRecords reads it back
					// with GetString and XStorage.Parse.
					binaryData.SetData(xStorage.ToString());
					imageDocument.Attachments.Add(binaryData);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		private void GetXmlFormatAttachment(ImageDocument imageDocument)
		{
			if (imageDocument == null)
				return;

			string name = GetAttachmentName();

			BinaryData binaryData = imageDocument.Attachments.Find(name);
			// Geometry and features are refreshed only when GetRecords reports success.
			if (GetRecords(binaryData))
			{
				UpdateRecordGeometryAndFeatures(imageDocument);
			}
		}

		private bool GetRecords(BinaryData binaryData)
		{
			if (binaryData == null)
				return false;

			try
			{
				string xml = binaryData.GetString();
				// An empty string leaves Records untouched but still returns true. The refresh
				// then runs on the existing records.
				if (!string.IsNullOrEmpty(xml))
				{
					IXStorage xStorage = XStorage.Parse(xml);
					Records = new InteractiveMeasurementRecordCollection();
					Records.LoadFromXml(xStorage);
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		private string GetAttachmentName()
		{
			string attachmentName = Name;
			// The default storage name maps to "InteractiveMeasurement". Any other name is used as
			// it stands, so a storage built with "Foo" saves to an attachment named "Foo".
			if (string.Equals(Name, "InteractiveMeasurementStorage", StringComparison.Ordinal))
			{
				attachmentName = "InteractiveMeasurement";
			}
			return attachmentName;
		}
		#endregion
	}
}
