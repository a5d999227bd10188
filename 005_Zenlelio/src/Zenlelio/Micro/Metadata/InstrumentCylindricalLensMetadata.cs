using System.Linq;
namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Metadata of a cylindrical lens, which is part of the instrument configuration.
    /// </summary>
    public class InstrumentCylindricalLensMetadata : InstrumentMetadataStore
    {
        /// <summary>
        /// The name is kept as an XML attribute, outside the base value store, so it is cloned,
        /// loaded and saved by hand.
        /// </summary>
        private string name;

        /// <summary>
        /// Gets or sets the Component name.
        /// The component name is shared across all applications, more then one component can have the same name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets whether a <see cref="FocalLength"/> value has been set.
        /// </summary>
        /// <seealso cref="FocalLength"/>
        public bool HasFocalLength
        {
            // A stored NaN counts as unset, the same as a missing value.
            get { return this.HasValue("FocalLength") && !double.IsNaN(this.FocalLength); }
        }

        /// <summary>
        /// Gets or sets the value for the focal length of the cylindrical lens.
        /// </summary>
        /// <seealso cref="HasFocalLength"/>
        public double FocalLength
        {
            // NaN is the fallback when no focal length is stored.
            get { return this.GetValue<double>("FocalLength", double.NaN); }
            set { this.SetValue("FocalLength", value); }
        }

        /// <summary>
        /// Creates a deep clone of this instance.
        /// </summary>
        /// <returns></returns>
        public InstrumentCylindricalLensMetadata Clone()
        {
            InstrumentCylindricalLensMetadata clone = new InstrumentCylindricalLensMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        /// <summary>
        /// Adds the cloned references to the given clone
        /// </summary>
        /// <param name="store">The clone.</param>
        protected override void AddClonedItems(MetadataStore store)
        {
            // The base copies Id, Manufacturer and stored values; only the name is added here.
            base.AddClonedItems(store);
            InstrumentCylindricalLensMetadata clone = store as InstrumentCylindricalLensMetadata;
            if (clone != null)
            {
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
            // A missing Name attribute gives an empty string, not null.
            name = st.GetAttributeValue("Name", string.Empty);
        }

        /// <summary>
        /// Saves the settings to XML.
        /// </summary>
        /// <param name="st">The storage representing <see cref="InstrumentMetadataStore"/>.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // An empty or null name writes no attribute, and loading it back gives an empty
            // string.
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
            return new string[] { "InstrumentCylindricalLens"};
        }
    }
}
