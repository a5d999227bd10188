/*
 * Keeps the measurement recorders and subset-region storage tied to one image document, and saves
 * them all into a single XML file whose location is recorded in the image's custom metadata. Every
 * storage is built through InitializeStorageItem: if the image metadata already holds a path under
 * the storage's name, the storage is loaded from that file, otherwise the shared persistence path
 * is written under that name. The persistence path is generated lazily or adopted from the image
 * metadata when ImageData is assigned and the file exists. Save first records the paths of all
 * present storages in the metadata and then writes them as child elements under one root node.
 * ImageData should be set before the lazy properties are first read.
 */
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Processing.ViewModels
{
    using System;
    using System.IO;
    using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
    using Zenlelio.Micro.Controls;
    using CyriTix;

    using Zenlelio.Micro.Metadata;
    using Zenlelio.Micro.Utilities;

    using IXPersistable = Zenlelio.Micro.IXPersistable;
    using IXStorage = Zenlelio.Micro.IXStorage;
    using XStorage = Zenlelio.Micro.XStorage;
    public class PhysiologyMeasurementStorage : IXPersistable
    {
        /// <summary>
        /// Used both as the XML root element and as the metadata key under which the image
        /// remembers the whole file's path; OnImageDataChanged reads this key back.
        /// </summary>
        private const string XmlRootNode = @"PhysiologyMeasurementStorage";

        private const string PersistanceSuffix = @"Physiology";

        private InteractiveMeasurementRecorder interactiveMeasurementRecorder;

        private InteractiveMeasurementRecorder backgroundImageMeasurementRecorder;

        private InteractiveMeasurementRecorder referenceImageMeasurementRecorder;

        private SubsetRoisStorage subsetRoisStorage;

        /// <summary>
        /// Cached once computed; every storage created here shares this one file path.
        /// </summary>
        private string persistencePath;

        private ImageDocument imageData;

        /// <summary>
        /// Setting a different document may replace the persistence path from its metadata; set it
        /// before the lazy properties below are first read, because they use ImageData only at
        /// creation.
        /// </summary>
        public ImageDocument ImageData
        {
            get { return imageData; }
            set
            {
                if (imageData != value)
                {
                    imageData = value;
                    OnImageDataChanged();
                }
            }
        }

        public MeasurementDataProvider MeasurementData { get; set; }

        /// <summary>
        /// Generated on first read as a new Physiology measurement file name in the default export
        /// folder and kept afterwards, unless a later ImageData change points it at an existing
        /// file.
        /// </summary>
        public string PersistencePath
        {
            get
            {
                if (persistencePath == null)
                {
                    persistencePath = 
                        PhysiologyImageImportExport.GetMeasurementExportPath(PersistanceSuffix);
                }
                return persistencePath;
            }
        }

        /// <summary>
        /// Created on first access against the current ImageData; its storage name is the
        /// measurement-records prefix plus the time-series source, and SaveAllRecords is set to
        /// false here while the other two recorders set it to true.
        /// </summary>
        public InteractiveMeasurementRecorder InteractiveMeasurementRecorder
        {
            get
            {
                if (interactiveMeasurementRecorder == null)
                {
                    interactiveMeasurementRecorder =
                        CreatePhysiologyMeasurementRecorder( ImageData,
                                                            PhysiologyHelper.PrefixMeasurementRecords +
                                                            PhysiologyMeasurementSource.TimeSeriesScan,
                                                            PersistencePath);
                    interactiveMeasurementRecorder.InteractiveMeasurementStorage.SaveAllRecords = false;
                }
                return interactiveMeasurementRecorder;
            }
            set { interactiveMeasurementRecorder = value; }
        }

        public InteractiveMeasurementRecorder BackgroundImageMeasurementRecorder
        {
            get
            {
                if (backgroundImageMeasurementRecorder == null)
                {
                    backgroundImageMeasurementRecorder =
                        CreatePhysiologyMeasurementRecorder(ImageData,
                                                            PhysiologyHelper.PrefixMeasurementRecords +
                                                            PhysiologyMeasurementSource.Experiment,
                                                            PersistencePath);
                    backgroundImageMeasurementRecorder.InteractiveMeasurementStorage.SaveAllRecords = true;
                }
                return backgroundImageMeasurementRecorder;
            }
            set { backgroundImageMeasurementRecorder = value; }
        }

        /// <summary>
        /// Unlike the other recorders this one has no setter, so it only ever comes from lazy
        /// creation.
        /// </summary>
        public InteractiveMeasurementRecorder ReferenceImageMeasurementRecorder
        {
            get
            {
                if (referenceImageMeasurementRecorder == null)
                {
                    referenceImageMeasurementRecorder =
                        CreatePhysiologyMeasurementRecorder(ImageData,
                                                            PhysiologyHelper.PrefixMeasurementRecords +
                                                            PhysiologyMeasurementSource.ReferenceImage,
                                                            PersistencePath);
                    referenceImageMeasurementRecorder.InteractiveMeasurementStorage.SaveAllRecords = true;
                }
                return referenceImageMeasurementRecorder;
            }
        }

        /// <summary>
        /// Reading this property creates the storage, which also writes its metadata key when none
        /// exists; Save and SaveToXml use the field instead, so they never create it.
        /// </summary>
        public SubsetRoisStorage SubsetRoisStorage
        {
            get
            {
                if (subsetRoisStorage == null)
                {
                    subsetRoisStorage =
                        CreateSubsetRoisStorage(ImageData,
                                                PhysiologyHelper.PrefixSubsetRois,
                                                PersistencePath);
                }
                return subsetRoisStorage;
            }
            set { subsetRoisStorage = value; }
        }

        /// <summary>
        /// The Create methods differ only in the storage type; each constructs an empty item and
        /// hands it to InitializeStorageItem, which either loads it or registers its file in the
        /// metadata.
        /// </summary>
        public ChannelRoisMeasurementsStorage CreateTimeSeriesMeasurementsStorage(
            ImageDocument imageDocument, string storageName, string storageFileName)
        {
            var storageItem = new ChannelRoisMeasurementsStorage(storageName);
            InitializeStorageItem(imageDocument, storageName, storageFileName, storageItem);
            return storageItem;
        }

        public InteractiveMeasurementRecorder CreatePhysiologyMeasurementRecorder(
            ImageDocument imageDocument, string storageName, string storageFileName)
        {
            // Only this factory replaces a null or empty name, with MeasurementRecords; the name
            // is then both the metadata key and the XML node read back.
            var recordsStorageName = string.IsNullOrEmpty(storageName) ? "MeasurementRecords" : storageName;
            var recorderStorage = new InteractiveMeasurementStorage(recordsStorageName);
            InitializeStorageItem(imageDocument, recordsStorageName, storageFileName, recorderStorage);
            var recorder = new InteractiveMeasurementRecorder(recorderStorage);
            return recorder;
        }

        public FeatureMeasurementsStorage CreateExtraMeasurementsStorage(
            ImageDocument imageDocument, string storageName, string storageFileName)
        {
            var storageItem = new FeatureMeasurementsStorage(storageName);
            InitializeStorageItem(imageDocument, storageName, storageFileName, storageItem);
            return storageItem;
        }

        public CustomEventMarkersStorage CreateEventMarksStorage(
            ImageDocument imageDocument, string storageName, string storageFileName)
        {
            var storageItem = new CustomEventMarkersStorage(storageName);
            InitializeStorageItem(imageDocument, storageName, storageFileName, storageItem);
            return storageItem;
        }

        public RoiFeaturesMeasurementsStorage CreateRatioMeasurementsStorage(
            ImageDocument imageDocument, string storageName, string storageFileName)
        {
            var storageItem = new RoiFeaturesMeasurementsStorage(storageName);
            InitializeStorageItem(imageDocument, storageName, storageFileName, storageItem);
            return storageItem;
        }

        public SubsetRoisStorage CreateSubsetRoisStorage(
            ImageDocument imageDocument, string storageName, string storageFileName)
        {
            var storageItem = new SubsetRoisStorage(storageName);
            InitializeStorageItem(imageDocument, storageName, storageFileName, storageItem);
            return storageItem;
        }

        /// <summary>
        /// Metadata is updated before writing so the image records the file path under each
        /// storage's key and under the root key; any failure is shown in a message box.
        /// </summary>
        public void Save()
        {
            try
            {
                AddMetadata();
                this.SaveToXmlFile(XmlRootNode, PersistencePath);
            }
            catch (Exception ex)
            {
                ExtendedMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Loading happens per storage through InitializeStorageItem, never through this method,
        /// which always throws.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes each non-null storage of MeasurementData, then the subset-region storage if it
        /// was created, as child elements named after each storage; errors go to the local event
        /// log instead of a message box.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            try
            {
                if (MeasurementData != null)
                {
                    if (MeasurementData.TimeSeriesMeasurementsStorage != null)
                    {
                        st.SaveAddElementData(MeasurementData.TimeSeriesMeasurementsStorage.Name, MeasurementData.TimeSeriesMeasurementsStorage);
                    }
                    if (MeasurementData.BackgroundImageMeasurementsStorage != null)
                    {
                        st.SaveAddElementData(MeasurementData.BackgroundImageMeasurementsStorage.Name, MeasurementData.BackgroundImageMeasurementsStorage);
                    }
                    if (MeasurementData.ReferenceImageMeasurementsStorage != null)
                    {
                        st.SaveAddElementData(MeasurementData.ReferenceImageMeasurementsStorage.Name, MeasurementData.ReferenceImageMeasurementsStorage);
                    }

                    if (MeasurementData.ExtraFeatureMeasurementsStorage != null)
                    {
                        st.SaveAddElementData(MeasurementData.ExtraFeatureMeasurementsStorage.Name, MeasurementData.ExtraFeatureMeasurementsStorage);
                    }
                    if (MeasurementData.EventMarkersStorage != null)
                    {
                        st.SaveAddElementData(MeasurementData.EventMarkersStorage.Name, MeasurementData.EventMarkersStorage);
                    }
                    if (MeasurementData.RatioMeasurementsStorage != null)
                    {
                        st.SaveAddElementData(MeasurementData.RatioMeasurementsStorage.Name, MeasurementData.RatioMeasurementsStorage);
                    }
                    if (MeasurementData.AcquisitionTimeStorage != null)
                    {
                        st.SaveAddElementData(MeasurementData.AcquisitionTimeStorage.Name, MeasurementData.AcquisitionTimeStorage);
                    }
                }

                if (subsetRoisStorage != null)
                {
                    st.SaveAddElementData(subsetRoisStorage.Name, subsetRoisStorage);
                }
            }
            catch (Exception ex)
            {
                LocalEventLog.Instance.Add(LocalEventType.Error, $@"Exception Measurement Storage SaveToXML : {ex.Message}");
            }

        }

        /// <summary>
        /// Loads the whole file and hands the element named nodeName to the object; a missing file
        /// is skipped, leaving the object as constructed.
        /// </summary>
        private void LoadFromXmlFile(string fileName, string nodeName, IXPersistable persistableObject)
        {
            TimingSection timingSection = new TimingSection(this, 1, nameof(LoadFromXmlFile));
            if (File.Exists(fileName))
            {
                var xmlStorage = new XStorage();
                xmlStorage.Load(fileName);
                var node = xmlStorage.GetElement(nodeName);
                persistableObject.LoadFromXml(node);
            }
            timingSection.Stop();
        }

        /// <summary>
        /// The metadata entry decides the direction: if the image already has a key for
        /// storageName, its value is taken as a file path to load from, and an empty value loads
        /// nothing; otherwise the key is created with storageFileName. For example, a key holding
        /// the path of a deleted file loads nothing and is not rewritten. With no image document
        /// nothing happens.
        /// </summary>
        private void InitializeStorageItem(
            ImageDocument imageDocument, string storageName, string storageFileName, IXPersistable storageItem)
        {
            try
            {
                if (imageDocument != null)
                {                    
                    if (imageDocument.Metadata.CustomAttributes.Contains(storageName))
                    {
                        var path = imageDocument.Metadata.CustomAttributes[storageName];
                        if (!string.IsNullOrEmpty(path))
                        {
                           LoadFromXmlFile(path, storageName, storageItem);
                        }
                    }
                    else if (!string.IsNullOrEmpty(storageFileName))
                    {
                        imageDocument.Metadata.CustomAttributes[storageName] = storageFileName;
                    }
                }
            }
            catch (Exception exc)
            {
                LocalEventLog.Instance.Add(LocalEventType.Error, $@"Exception Measurement Storage Load {storageName} : {exc.Message}");
            }
        }

        /// <summary>
        /// Each present storage gets its prefixed key pointed at PersistencePath; the time-series
        /// keys here are built from PrefixTimeSeriesMeasurement plus the source.
        /// </summary>
        private void AddMetadata()
        {
            var hasData = false;
            if (MeasurementData != null)
            {
                if (MeasurementData.TimeSeriesMeasurementsStorage != null)
                {
                    PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                        PhysiologyHelper.PrefixTimeSeriesMeasurement + PhysiologyMeasurementSource.TimeSeriesScan,
                        PersistencePath);
                    hasData = true;
                }
                if (MeasurementData.BackgroundImageMeasurementsStorage != null)
                {
                    PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                        PhysiologyHelper.PrefixTimeSeriesMeasurement + PhysiologyMeasurementSource.Experiment,
                        PersistencePath);
                    hasData = true;
                }
                if (MeasurementData.ReferenceImageMeasurementsStorage != null)
                {
                    PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                        PhysiologyHelper.PrefixTimeSeriesMeasurement + PhysiologyMeasurementSource.ReferenceImage,
                        PersistencePath);
                    hasData = true;
                }
                if (MeasurementData.ExtraFeatureMeasurementsStorage != null)
                {
                    PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                        PhysiologyHelper.PrefixExtraMeasurement + PhysiologyMeasurementSource.TimeSeriesScan,
                        PersistencePath);
                    hasData = true;
                }
                if (MeasurementData.EventMarkersStorage != null)
                {
                    PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                                                              PhysiologyHelper.PrefixEventMarkers,
                                                              PersistencePath);
                    hasData = true;
                }

                if (MeasurementData.RatioMeasurementsStorage != null)
                {
                    PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                                                              PhysiologyHelper.PrefixRatioMeasurements,
                                                              PersistencePath);
                    hasData = true;
                }

                if (MeasurementData.AcquisitionTimeStorage != null)
                {
                    PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                                                              PhysiologyHelper.PrefixAcquisitionTime,
                                                              PersistencePath);
                    hasData = true;
                }
            }

            // Uses the field, so a subset-region storage that was never created gets no key.
            if (subsetRoisStorage != null)
            {
                PhysiologyHelper.AddStoragePathToMetadata(ImageData,
                                                          PhysiologyHelper.PrefixSubsetRois,
                                                          PersistencePath);
                hasData = true;
            }

            // The root key is written only when at least one storage was present, so
            // OnImageDataChanged can restore the path later only for images saved with data.
            if (hasData)
            {
                PhysiologyHelper.AddStoragePathToMetadata(ImageData, XmlRootNode, PersistencePath);
            }
        }

        /// <summary>
        /// Adopts the path stored under the root key only when that file exists; otherwise
        /// persistencePath keeps its value, whether cached or still null for lazy generation.
        /// </summary>
        private void OnImageDataChanged()
        {
            if (ImageData == null ||
                !ImageData.Metadata.CustomAttributes.Contains(XmlRootNode))
            {
                return;
            }
            var path = ImageData.Metadata.CustomAttributes[XmlRootNode];
            if (File.Exists(path))
            {
                persistencePath = path;
            }
        }
    }
}
