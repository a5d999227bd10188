/*
 * Describes a tile region category with a name, an optional description and a display color, kept
 * in fields and persisted on top of the base metadata store. Name is an XML attribute, while
 * Description and Color are child elements read through LoadSingleElement. Clone copies all three
 * fields into a new instance after the base items.
 */
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    public class TileRegionCategoryMetadata : MetadataStore
    {
        #region Fields
        
        /// <summary>
        /// Yellow is the color of new instances and the fallback passed when a stored Color string
        /// is converted on load.
        /// </summary>
        static readonly Color DefaultColor = Colors.Yellow;
        string name = string.Empty;
        string description = string.Empty;
        Color color = DefaultColor;
        #endregion Fields

        #region Properties
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a clone from the current instance and all child metadata objects.
        /// </summary>
        /// <returns></returns>
        public TileRegionCategoryMetadata Clone()
        {
            var clone = new TileRegionCategoryMetadata();
            AddClonedItems(clone);

            return clone;
        }
        #endregion Methods


        #region MetadataStore Members

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            var store2 = store as TileRegionCategoryMetadata;
            if (store2 != null)
            {
                store2.name = name;
                store2.description = description;
                store2.color = color;
            }
        }

        /// <summary>
        /// Loads category settings.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // Only the Name attribute is read here, and a missing one becomes an empty string;
            // description and color arrive as elements.
            name = st.GetAttributeValue("Name", string.Empty);
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // Base class elements take precedence; unknown names return false.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool known = true;

            switch (st1.Name)
            {
                case "Description":
                    description = st1.Value;
                    break;
                case "Color":
                    color = PropertyConverter.GetColorFromString(st1.Value, DefaultColor);
                    break;
                default:
                    known = false;
                    break;
            }
            return known;
        }

        /// <summary>
        /// Saves category settings.
        /// </summary>
        /// <param name="st"></param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            st.SetAttributeValue("Name", name);

            // A null or empty description is not written, so loading that XML keeps whatever
            // description the field already holds.
            if( !string.IsNullOrEmpty(description))
            {
                st.SetElementValue("Description", description);
            }

            // Color is always written as an invariant string, which GetColorFromString converts
            // back on load.
            st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(color));
        }
        #endregion MetadataStore Members
    }
}
