/*
 * Describes one scaling entry: an Id field written as an attribute, plus Factor, Unit and Offset
 * values in the base value store. The getters fall back to defaults of Factor 1E-6, Unit "m" and
 * Offset 0. The Has properties are therefore the only way to tell a stored value from a default.
 */
namespace Zenlelio.Micro.Metadata
{
    public class TopographyScalingItemMetadata : MetadataStore
    {
        /// <summary>
        /// New instances start with "1", but loading an element without an Id attribute sets an
        /// empty string.
        /// </summary>
        private string id = "1";

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public double Factor
        {
            get
            {
                return base.GetValue<double>("Factor", 1E-6);
            }
            set
            {
                base.SetValue("Factor", value);
            }
        }

        public string Unit
        {
            get
            {
                return base.GetValue<string>("Unit", "m");
            }
            set
            {
                base.SetValue("Unit", value);
            }
        }

        /// <summary>
        /// Reports only whether a value is stored, with no NaN test as in the scanner settings
        /// classes. A fresh item reads Unit as "m" while HasUnit is false.
        /// </summary>
        public bool HasUnit
        {
            get
            {
                return base.HasValue("Unit");
            }
        }

        public bool HasFactor
        {
            get
            {
                return base.HasValue("Factor");
            }
        }

        public double Offset
        {
            get
            {
                return base.GetValue<double>("Offset", 0);
            }
            set
            {
                base.SetValue("Offset", value);
            }
        }

        public bool HasOffset
        {
            get
            {
                return base.HasValue("Offset");
            }
        }

        public TopographyScalingItemMetadata Clone()
        {
            TopographyScalingItemMetadata clone = new TopographyScalingItemMetadata();

            this.AddClonedItems(clone);

            return clone;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            TopographyScalingItemMetadata clone = store as TopographyScalingItemMetadata;

            if (clone != null)
            {
                clone.id = this.id;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            this.id = st.GetAttributeValue("Id", string.Empty);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Always passed to SetAttributeValue, even when empty, unlike
            // TopographyDataItemMetadata, which skips an empty Id.
            st.SetAttributeValue("Id", this.Id);
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "TopographyScalingItem" };
        }
    }
}
