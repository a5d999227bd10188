/*
 * Describes one topography data item with an optional Id attribute and subset bounds that are read
 * from and written to the item's own element. It also holds collections of textures and height
 * maps, which are created on first access and can be replaced. Textures and HeightMaps elements
 * are loaded into those collections when present and written only when non-empty. Cloning copies
 * the Id, the bounds and any collection that exists.
 */
using CyriTix;

namespace Zenlelio.Micro.Metadata
{
	public class TopographyDataItemMetadata : MetadataStore
	{
		/// <summary>
		/// Starts as null. When loading finds no Id attribute, the current value is kept.
		/// </summary>
		public string Id { get; set; }

        public bool HasTextures
        {
            get
            {
                return textures != null && textures.Count > 0;
            }
        }

        public bool HasHeightMaps
        {
            get
            {
                return heightMaps != null && heightMaps.Count > 0;
            }
        }

		private TopographyTextureMetadataCollection textures = null;
        public TopographyTextureMetadataCollection Textures
        {
            get { return textures ?? (textures = new TopographyTextureMetadataCollection()); }
			set { this.textures = value; }
        }

		/// <summary>
		/// Because the field is readonly, it can never be swapped for another instance, so a clone
		/// has to fill its own bounds object in place.
		/// </summary>
		private readonly SubsetBounds bounds = new SubsetBounds();

        private TopographyHeightMapMetadataCollection heightMaps = null;

        public TopographyHeightMapMetadataCollection HeightMaps
        {
            get
            {
                if (heightMaps == null)
                {
                    this.heightMaps = new TopographyHeightMapMetadataCollection();
                }

                return heightMaps;
            }
            set
            {
                this.heightMaps = value;
            }
        }

        public TopographyDataItemMetadata Clone()
        {
            TopographyDataItemMetadata clone = new TopographyDataItemMetadata();

            this.AddClonedItems(clone);

            return clone;
        }

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			TopographyDataItemMetadata clone = store as TopographyDataItemMetadata;

			if (clone != null)
			{
				// The bounds are copied by saving them into a scratch XStorage and loading the
				// clone's bounds from it. This gives the clone equal values in its own object.
				var bnd = new XStorage();
				clone.Id = this.Id;
				bounds.SaveToXml(bnd);
				clone.bounds.LoadFromXml(bnd);

				// Only a null check applies here, so an empty but existing collection is still
				// cloned, even though HasTextures would report false.
				if (this.textures != null)
				{
					clone.textures = this.textures.Clone();
				}
                if (this.heightMaps != null)
                {
                    clone.heightMaps = this.heightMaps.Clone();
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
				case ("Textures"):
					st1.LoadElementData(Textures);
					break;
                case ("HeightMaps"):
                    st1.LoadElementData(HeightMaps);
                    break;
				default:
                    loaded = false;
					break;
			}
		    return loaded;
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			Id = st.GetAttributeValue("Id", Id);
			bounds.LoadFromXml(st);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// A null or empty Id writes no attribute, and loading such an element then keeps
			// whatever Id the target object already had.
			if (!string.IsNullOrEmpty(Id))
			{
				st.SetAttributeValue("Id", Id);
			}
			bounds.SaveToXml(st);
			st.SaveElementDataOrRemoveElement("Textures", textures, HasTextures);
            st.SaveElementDataOrRemoveElement("HeightMaps", heightMaps, HasHeightMaps);
		}

		protected override string[] GetSchemaPath()
		{
			return new string[]{"TopographyDataItem"};
		}
	}
}
