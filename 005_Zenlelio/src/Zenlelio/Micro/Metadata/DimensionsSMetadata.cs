/*
 * Holds the scene collection of the S dimension. The collection is created lazily through Scenes,
 * loaded from and saved to a "Scenes" element, deep-copied on Clone and dropped by ClearCore.
 * HasScenes is true only for a non-empty collection, and it is also the condition passed when
 * saving, so saving depends on at least one scene existing.
 */
namespace Zenlelio.Micro.Metadata
{
    public class DimensionsSMetadata : MetadataStore
    {
        private DimensionSceneMetadataCollection scenes;

        public bool HasScenes
        {
            // Reads the field, so the check never creates an empty collection.
            get { return this.scenes != null && this.scenes.Count > 0; }
        }

        public DimensionSceneMetadataCollection Scenes
        {
            get
            {
                if (this.scenes == null)
                {
                    this.scenes = new DimensionSceneMetadataCollection();
                }

                return this.scenes;
            }
        }

        public new DimensionsSMetadata Clone()
        {
            DimensionsSMetadata clone = new DimensionsSMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool result = true;
            switch (st1.Name)
            {
                case "Scenes":
                    // The getter makes sure a collection exists, and the collection's LoadFromXml
                    // clears it before reading the scenes.
                    st1.LoadElementData(this.Scenes);
                    break;

                default:
                    result = false;
                    break;
            }

            return result;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            DimensionsSMetadata clone = store as DimensionsSMetadata;
            if (clone != null && this.scenes != null)
            {
                // Each scene is cloned, so the copy shares no scene objects with this store.
                clone.scenes = this.scenes.Clone();
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            st.SaveElementDataOrRemoveElement("Scenes", this.scenes, this.HasScenes);
        }

        protected override void ClearCore()
        {
            base.ClearCore();
            this.scenes = null;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "Dimensions", "S" };
        }
    }
}
