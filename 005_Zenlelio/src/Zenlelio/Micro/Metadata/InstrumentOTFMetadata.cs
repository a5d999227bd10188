using System;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Support class for instrument OTF metadata.
    /// </summary>
    public class InstrumentOTFMetadata : InstrumentMetadataStore
    {
        /// <summary>
        /// Correction type.
        /// </summary>
        public string Correction
        {
            get { return GetValue("Correction", string.Empty); }
            set { SetValue("Correction", value); }
        }

        public string Immersion
        {
            get { return GetValue("Immersion", string.Empty); }
            set { SetValue("Immersion", value); }
        }

        /// <summary>
        /// Lens numerical aperture.
        /// </summary>
        public double LensNA
        {
            // NaN is the default passed to GetValue. Callers must test with double.IsNaN, because
            // NaN == NaN is false.
            get { return GetValue("LensNA", Double.NaN); }
            set { SetValue("LensNA", value); }
        }

        /// <summary>
        /// Nominal magnification (always a multiple of ten).
        /// </summary>
        public double NominalMagnification
        {
            get { return GetValue("NominalMagnification", Double.NaN); }
            set { SetValue("NominalMagnification", value); }
        }

        /// <summary>
        /// Calibrated magnification (may deviate from the nominal magnification).
        /// </summary>
        public double CalibratedMagnification
        {
            get { return GetValue("CalibratedMagnification", Double.NaN); }
            set { SetValue("CalibratedMagnification", value); }
        }

        /// <summary>
        /// Working distance of the objective.
        /// </summary>
        public double WorkingDistance
        {
            get { return GetValue("WorkingDistance", Double.NaN); }
            set { SetValue("WorkingDistance", value); }
        }

        /// <summary>
        /// Flag to signal wether the OTF has been measured with iris.
        /// </summary>
        public bool Iris
        {
            // False is the default passed to GetValue, so an absent flag reads the same as an
            // explicit false.
            get { return GetValue("Iris", false); }
            set { SetValue("Iris", value); }
        }

        /// <summary>
        /// Creates a clone of this object instance.
        /// </summary>
        public InstrumentOTFMetadata Clone ()
        {
            InstrumentOTFMetadata clone = new InstrumentOTFMetadata();
            // AddClonedItems fills the new store, so the clone holds its own items and editing it
            // leaves this instance alone.
            AddClonedItems(clone);
            return clone;
        }

        // Returns the schema path of the store metadata described by this class.
        protected override string[] GetSchemaPath ()
        {
            // This path names the schema for OTF entries and must stay in step with the stored
            // data.
            return new string[]{ "InstrumentOTF" };
        }
    }

    /// <summary>
    /// Holds a collection of OTFs and provides methods for serialization.
    /// </summary>
    public class OTFMetadataCollection : Collection<InstrumentOTFMetadata>, IXPersistable
    {
        /// <summary>
        /// Opens an OTF object. In this case the OTF object is not a COM component but a data
        /// structure which is part of the MicroscopeMetadata object. Hence, creating one
        /// is a bit easier and is accomplished by using the 'Open()' method.
        /// </summary>
        public InstrumentOTFMetadata Open(string id)
        {
            // Ids are compared with string ==, which is ordinal and case-sensitive. A null id
            // matches an entry whose Id is null.
            foreach (InstrumentOTFMetadata fsmd in this)
                if (fsmd.Id == id)
                    return fsmd;
            // Nothing matched, so a new entry is appended. Calling Open twice with the same id
            // returns the same instance and never adds a duplicate.
            InstrumentOTFMetadata newOTFMd = new InstrumentOTFMetadata();
            newOTFMd.Id = id;
            this.Add(newOTFMd);
            return newOTFMd;
        }

        /// <summary>
        /// Performs deep clone operation for an OTF collection
        /// </summary>
        public OTFMetadataCollection Clone()
        {
            OTFMetadataCollection clone = new OTFMetadataCollection();
            foreach (InstrumentOTFMetadata mdStore in this)
                clone.Add(mdStore.Clone());

            return clone;
        }

        #region IXPersistable members

        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the contents. Entries that were added before the load are dropped,
            // not merged.
            this.Clear();
            foreach (IXStorage otfMdStoreNode in st.GetElements("OTF"))
            {
                InstrumentOTFMetadata otfMdStore = new InstrumentOTFMetadata();
                otfMdStore.LoadFromXml(otfMdStoreNode);
                this.Add(otfMdStore);
            }
        }

        public void SaveToXml (IXStorage st)
        {
            // Existing child nodes are removed first, so saving twice writes each entry once, not
            // twice.
            st.RemoveNodes();
            foreach (InstrumentOTFMetadata otfMdStore in this)
                st.SaveAddElementData("OTF", otfMdStore);
        }

        #endregion
    }
}
