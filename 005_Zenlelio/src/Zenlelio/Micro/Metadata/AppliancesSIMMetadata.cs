namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Schema based content of the AppliancesSIM.xml file of the cdocstruct.
    /// General SIM processing settings can be found in the Applications or AcquisitionProtocol metadata,
    /// here only information contained in the Appliances are collected.
    /// In particular the SABCEpsilon, SABCDecay and NormalizeMode settings are relevant for the processing.
    /// </summary>
    public class AppliancesSIMMetadata : MetadataStore
    {
        /// <summary>
        /// Null until first read or loaded; HasProcessingSettings depends on it staying null until
        /// then.
        /// </summary>
        private SIMProcessingSettingsMetadata processingSettings;

        /// <summary>
        /// Gets whether there are specific sim processing settings contained.
        /// </summary>
        public bool HasProcessingSettings
        {
            // Reading ProcessingSettings creates an instance, which makes this true from then on.
            get { return !(this.processingSettings == null); }
        }

        /// <summary>
        /// Gets the specific sim processing settings contained in this file.
        /// </summary>
        public SIMProcessingSettingsMetadata ProcessingSettings
        {
            get
            {
                if (this.processingSettings == null)
                {
                    this.processingSettings = new SIMProcessingSettingsMetadata();
                }
                return this.processingSettings;
            }
            // Assigning null removes the settings from the saved output.
            set { this.processingSettings = value; }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public AppliancesSIMMetadata Clone()
        {
            AppliancesSIMMetadata clone = new AppliancesSIMMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Adds the cloned references to the given clone
        /// </summary>
        /// <param name="store">The clone.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            AppliancesSIMMetadata clone = store as AppliancesSIMMetadata;
            if (clone != null)
            {
                if (this.processingSettings != null)
                {
                    // A deep copy keeps the clone independent of later edits to the source
                    // settings.
                    clone.processingSettings = this.processingSettings.Clone();
                }
            }
        }

        /// <summary>
        /// Loads a single element of the cdocstruct, which is not part of the general metadata (like microscope or objective).
        /// </summary>
        /// <param name="st1">The IXStorage</param>
        /// <returns>
        /// True if an element has been found and successfully loaded, false otherwise.
        /// </returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Base elements are tried first; false is returned only when neither the base nor
            // ProcessingSettings matches.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool found = true;
            switch (st1.Name)
            {
                case "ProcessingSettings":
                    // The property is used so the target instance exists before its data is
                    // loaded.
                    st1.LoadElementData(this.ProcessingSettings);
                    break;
                default:
                    found = false;
                    break;
            }
            return found;
        }

        /// <summary>
        /// Saves the settings to XML.
        /// </summary>
        /// <param name="st">The storage representing the MetadataStoreItem</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // The field, not the property, is passed so that a store never given settings does not
            // write an empty element.
            st.SaveElementDataOrRemoveElement("ProcessingSettings", this.processingSettings);
        }

        /// <summary>
        /// Gets the path in the XML schema of this store.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            // The schema root is "SIMData", not the class or file name.
            return new string[] { "SIMData" };
        }
    }
}
