using System.Diagnostics;
using System.Linq;
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata of a particular SIM Device, which is part of the Instrument Configuration.
    /// </summary>
    public class InstrumentSIMDeviceMetadata : InstrumentMetadataStore
    {
        /// <summary>
        /// The name is an XML attribute and is copied by hand in clone, load and save.
        /// </summary>
        private string name;

        /// <summary>
        /// Gets or sets the SIM Device name.
        /// The SIM Device name is shared across all applications, more then one component can have the same name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the Hardware Version.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string HardwareVersion
        {
            // An empty string is the fallback; this property has no Has check to tell unset from
            // empty.
            get { return this.GetValue("HardwareVersion", string.Empty); }
            set { this.SetValue("HardwareVersion", value); }
        }
        
        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public InstrumentSIMDeviceMetadata Clone()
        {
            InstrumentSIMDeviceMetadata clone = new InstrumentSIMDeviceMetadata();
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
            InstrumentSIMDeviceMetadata clone = store as InstrumentSIMDeviceMetadata;
            if (clone != null)
            {
                // Only the name is added here; the base copies Id, Manufacturer and stored values.
                clone.name = this.name;
            }
        }

        /// <summary>
        /// Loads the settings from XML.
        /// </summary>
        /// <param name="st">The storage representing <see cref="InstrumentMetadataStore"/>.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing Name attribute gives an empty string.
            name = st.GetAttributeValue("Name", string.Empty);
        }

        /// <summary>
        /// Saves the settings to XML.
        /// </summary>
        /// <param name="st">The storage representing <see cref="InstrumentMetadataStore"/>.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // An empty name is not written.
            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue("Name", name);
            }
        }

        /// <summary>
        /// Gets the path in the XML schema of this store.
        /// </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "InstrumentSIMDevice" };
        }
    }
}
