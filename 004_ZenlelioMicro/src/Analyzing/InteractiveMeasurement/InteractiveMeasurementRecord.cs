/*
 * Holds one element's measurement state: its unique name, the measurement results, tags and the
 * subset bounds it was measured on. It also caches the geometry and selected features that
 * InteractiveMeasurementHelper.IsRecordChanged compares against the live element. LoadFromXml and
 * SaveToXml mirror each other element by element. Only the name, validity, tags, subset bounds and
 * measurements travel through XML; geometry and selected features stay in memory only.
 */
using System;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using System.Collections.Generic;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    [Serializable]
    public class InteractiveMeasurementRecord : IXPersistable
    {
        /// <summary>
        /// Fields marked NonSerialized are skipped by binary serialization and come back with
        /// default values (null, false), not their initializers.
        /// </summary>
        [NonSerialized]
        // no need to persist it because it's a InteractiveMeasurementHelper.GetRenderGeometry.
        private Geometry elementGeometry;
        [NonSerialized]
        // no need to persist it because it's used only to indicate whether the graphic element
        // region is completely un-intersected with the image region
        private bool isValid = true;
        [NonSerialized]
        private SubsetBounds subsetBounds = new SubsetBounds();
        private CustomAttributeElementCollection tags;
        /// <summary>
        /// Included in binary serialization but never written to or read from XML.
        /// </summary>
        private SelectedFeatures selectedFeatures;
        private IList<MeasureResult> measurements;
        private string elementUniqueName;

        public string ElementUniqueName
        {
            get
            {
                return elementUniqueName;
            }

            set
            {
                elementUniqueName = value;
            }
        }

        public IList<MeasureResult> Measurements
        {
            get
            {
                return measurements;
            }

            set
            {
                measurements = value;
            }
        }

        public SubsetBounds SubsetBounds
        {
            get
            {
                return subsetBounds;
            }

            set
            {
                subsetBounds = value;
            }
        }

        public Geometry ElementGeometry
        {
            get
            {
                return elementGeometry;
            }

            set
            {
                elementGeometry = value;
            }
        }

        public bool IsValid
        {
            get
            {
                return isValid;
            }

            set
            {
                isValid = value;
            }
        }

        public SelectedFeatures SelectedFeatures
        {
            get
            {
                return selectedFeatures;
            }

            set
            {
                selectedFeatures = value;
            }
        }

        public CustomAttributeElementCollection Tags
        {
            get
            {
                // Created on first read so callers can add tags without a null check. HasTags
                // reads the field directly so that asking does not create the collection.
                if (tags == null)
                {
                    tags = new CustomAttributeElementCollection();
                }

                return tags;
            }

            set
            {
                tags = value;
            }
        }

        public bool HasTags
        {
            get
            {
                return tags != null && tags.Count > 0;
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            this.ElementUniqueName = st.GetAttributeValue("ElementUniqueName", this.ElementUniqueName);

            this.IsValid = st.GetAttributeValue("IsValid", this.IsValid);

            // Tags
            IXStorage groupStorageTags = st.GetElement("Tags");
            if (groupStorageTags != null)
            {
                groupStorageTags.LoadElementData(this.Tags);
            }

            // A fresh SubsetBounds replaces the current one before loading, so values from the
            // previous object do not carry over.
            IXStorage subsetBoundsStorage = st.GetElement("SubsetBounds");
            if (subsetBoundsStorage != null)
            {
                this.SubsetBounds = new SubsetBounds();
                this.SubsetBounds.LoadFromXml(subsetBoundsStorage);
            }

            // Measurements
            IXStorage groupStorageMeasurements = st.GetElement("Measurements");
            if (groupStorageMeasurements != null)
            {
                IXStorage[] measurementStorages = groupStorageMeasurements.GetElements("Measurement");
                // Measurements are replaced only when at least one Measurement element exists;
                // otherwise any existing list is kept.
                if (measurementStorages != null && measurementStorages.Length > 0)
                {
                    this.Measurements = new List<MeasureResult>();

                    MeasureResult result;
                    foreach (IXStorage measurementStorage in measurementStorages)
                    {
                        result = new MeasureResult();
                        result.LoadFromXml(measurementStorage);
                        this.Measurements.Add(result);
                    }
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("ElementUniqueName", this.ElementUniqueName);

            st.SetAttributeValue("IsValid", this.IsValid);

            // Tags
            if (this.HasTags)
            {
                // Tags are written only when non-empty, and the element name must match the one
                // LoadFromXml reads.
                st.SaveElementData("Tags", this.Tags);
            }

            if (this.SubsetBounds != null)
            {
                IXStorage subsetBoundsStorage = st.AddElement("SubsetBounds");
                this.SubsetBounds.SaveToXml(subsetBoundsStorage);
            }

            // Measurements
            if (this.Measurements != null && this.Measurements.Count > 0)
            {
                // Each result goes into its own Measurement child under one Measurements group, in
                // list order, which LoadFromXml restores.
                IXStorage groupStorageMeasurements = st.AddElement("Measurements");
                IXStorage measurementStorage;
                foreach (MeasureResult result in this.Measurements)
                {
                    measurementStorage = groupStorageMeasurements.AddElement("Measurement");
                    result.SaveToXml(measurementStorage);
                }
            }
        }
    }
}
