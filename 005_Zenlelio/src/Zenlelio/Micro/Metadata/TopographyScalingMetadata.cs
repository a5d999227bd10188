/*
 * Wraps the collection of scaling entries, which is created on first access and can be replaced
 * through the setter, and persists it as an Items child element. Loading fills Items when that
 * element is present, and saving writes it only when there is at least one entry. Cloning copies
 * the collection whenever the field is set, even if it is empty.
 */
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
    public class TopographyScalingMetadata : MetadataStore
    {
        private TopographyScalingItemMetadataCollection items = null;

        public bool HasItems
        {
            get
            {
                // False both for a null field and for an empty collection, so reading Items alone
                // does not make this true.
                return items != null && items.Count > 0;
            }
        }

        public TopographyScalingItemMetadataCollection Items
        {
            get
            {
                if (items == null)
                {
                    this.items = new TopographyScalingItemMetadataCollection();
                }

                return items;
            }
            set
            {
                this.items = value;
            }
        }

        public TopographyScalingMetadata Clone()
        {
            TopographyScalingMetadata clone = new TopographyScalingMetadata();

            this.AddClonedItems(clone);

            return clone;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            TopographyScalingMetadata clone = store as TopographyScalingMetadata;

            if (clone != null)
            {
                if (this.items != null)
                {
                    clone.items = this.items.Clone();
                }
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool loaded = true;
            switch (st1.Name)
            {
                case ("Items"):
                    st1.LoadElementData(Items);
                    break;
                default:
                    loaded = false;
                    break;
            }
            return loaded;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            st.SaveElementDataOrRemoveElement("Items", items, this.HasItems);
        }

        protected override string[] GetSchemaPath()
        {
            // Unlike the other classes here, the path has two segments: TopographyData, then
            // TopographyScaling.
            return new string[] { "TopographyData", "TopographyScaling" };
        }
    }
}
