namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Base class for all hardware metadata store classes, which are related to instrument configuration settings.
    /// </summary>
    public abstract class InstrumentMetadataStore : MetadataStore
    {
        private ManufacturerMetadata manufacturer;
        /// <summary>
        /// New components start with id "1", but loading replaces it with the XML attribute or an
        /// empty string.
        /// </summary>
        private string id = "1";

        /// <summary>
        /// Gets or sets the internal id of this component within the instrument configuration.
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets whether there is any manufacturer metadata.
        /// </summary>
        /// <seealso cref="Manufacturer"/>
        public bool HasManufacturerMetadata
        {
            get
            {
                // Reading Manufacturer creates an instance, which makes this true from then on.
                if (this.manufacturer == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Gets the metadata related to the manufacturer
        /// </summary>
        /// <seealso cref="HasManufacturerMetadata"/>
        public ManufacturerMetadata Manufacturer
        {
            get
            {
                if (this.manufacturer == null)
                {
                    // There is no setter; reading this property is the only way to create
                    // manufacturer data.
                    this.manufacturer = new ManufacturerMetadata();
                }
                return this.manufacturer;
            }
        }

        /// <summary>
        /// Adds the cloned references to the given clone
        /// </summary>
        /// <param name="store">The clone.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            InstrumentMetadataStore clone = store as InstrumentMetadataStore;
            if (clone != null)
            {
                if (this.manufacturer != null)
                {
                    // The clone gets its own manufacturer copy, so edits to one do not reach the
                    // other.
                    clone.manufacturer = this.manufacturer.Clone();
                }
                clone.id = this.id;
            }
        }

        /// <summary>
        /// Loads the settings from XML.
        /// </summary>
        /// <param name="st">The storage representing this instance.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing Id attribute gives an empty string, not the "1" default that new instances
            // get.
            this.id = st.GetAttributeValue("Id", string.Empty);
        }

        /// <summary>
        /// Saves the settings to XML.
        /// </summary>
        /// <param name="st">The storage representing the MetadataStoreItem</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // The field is passed so that a component never given manufacturer data writes no
            // element.
            st.SaveElementDataOrRemoveElement("Manufacturer", this.manufacturer);
            // Id is always written, even when empty.
            st.SetAttributeValue("Id", this.Id);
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
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool found = true;
            switch (st1.Name)
            {   //Instrument types
                case "Manufacturer":
                    st1.LoadElementData(this.Manufacturer);
                    break;
                default:
                    found = false;
                    break;
            }
           
            return found;
        }

        /// <summary>
        /// Clears all contained settings.
        /// </summary>
        protected override void ClearCore()
        {
            base.ClearCore();
            // Resets to null so HasManufacturerMetadata is false again; Id is left unchanged.
            this.manufacturer = null;
        }
    }
}
