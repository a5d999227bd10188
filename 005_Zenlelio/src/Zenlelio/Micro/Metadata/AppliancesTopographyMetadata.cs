using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Represents topography data. This data is device-specific instead of independent of any device
    /// like e.g. objective information
    /// </summary>
    [ApplianceMetadata("TopographyData")]
    public class AppliancesTopographyMetadata : MetadataStore
    {
        private TopographyDataItemMetadataCollection items;
        private TopographyScalingMetadata topographyScaling; // optional

        /// <summary>
        /// Indicates whether a topography scaling is set
        /// </summary>
        public bool HasTopographyScaling
        {
            // Tested on the field, since the TopographyScaling getter would create an empty
            // object.
            get { return this.topographyScaling != null; }
        }

        /// <summary>
        /// Indicates whether the collection containes at least one item
        /// </summary>
        public bool HasItems
        {
            get { return this.items != null && this.items.Count > 0; }
        }

        /// <summary>
        /// Convenience method provided by the auto-generator: Gets or sets the optional <see cref="TopographyScalingMetadata"/> element.
        /// </summary>
        public TopographyScalingMetadata TopographyScaling
        {
            get
            {
                // Reading TopographyScaling always creates it, after which HasTopographyScaling is
                // true and the element is saved even if empty.
                if (this.topographyScaling == null)
                {
                    this.topographyScaling = new TopographyScalingMetadata();
                }

                return this.topographyScaling;
            }

            set
            {
                this.topographyScaling = value;
            }
        }

        /// <summary>
        /// Convenience method provided by the auto-generator: Gets or sets the <see cref="TopographyDataItemMetadataCollection"/> element.
        /// </summary>
        public TopographyDataItemMetadataCollection Items
        {
            get
            {
                if (this.items == null)
                {
                    this.items = new TopographyDataItemMetadataCollection();
                }

                return this.items;
            }

            set
            {
                this.items = value;
            }
        }

        /// <summary>
        /// Returns the first item in the list or null. 
        /// </summary>
        /// <returns></returns>
        public TopographyScalingItemMetadata GetScalingItem()
        {
            // Uses the field so that querying does not create scaling metadata as a side effect.
            if (this.HasTopographyScaling && this.topographyScaling.HasItems)
            {
                return this.topographyScaling.Items[0];
            }
            return null;
        }

        /// <summary>
        /// Always sets the first item. If null, nothing is changed.
        /// </summary>
        /// <param name="item"></param>
        public void SetScalingItem(TopographyScalingItemMetadata item)
        {
            if (item == null)
            {
                return;
            }

            // Goes through the property so the scaling element is created when missing; any
            // earlier items are replaced, leaving exactly one.
            this.TopographyScaling.Items.Clear();
            this.TopographyScaling.Items.Add(item);
        }

        /// <summary>
        /// Creates and returns a clone version of this object.
        /// </summary>
        /// <returns></returns>
        public AppliancesTopographyMetadata Clone()
        {
            AppliancesTopographyMetadata tgt = new AppliancesTopographyMetadata();
            AddClonedItems(tgt);
            return tgt;
        }

        /// <summary>
        /// Adds clone objects of this one to the target object 
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            // A store of another type gets only the base class items.
            AppliancesTopographyMetadata tgt = store as AppliancesTopographyMetadata;
            if (tgt != null)
            {
                if (this.topographyScaling != null)
                {
                    tgt.topographyScaling = this.topographyScaling.Clone();
                }
                if (this.items != null)
                {
                    tgt.items = this.items.Clone();
                }
            }
        }

        /// <summary>
        /// Loads only the element itself. Overrides need to call this method at the beginning and call their
        /// direct base class if this one returns false.
        /// </summary>
        /// <param name="st1">Storage, positioned at the current node (don't change the position!)</param>
        /// <returns>True if loading completed, false if not completed, and the complete implementation should be walked through for loading</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool rc = true;
            // Element names must match those written in SaveToXmlCore; returning false hands
            // unknown names on to the caller.
            switch (st1.Name)
            {
                case "TopographyScaling":
                    st1.LoadElementData(this.TopographyScaling);
                    break;
                case "Items":
                    st1.LoadElementData(this.Items);
                    break;
                default:
                    rc = false;
                    break;
            }
            return rc;
        }

        /// <summary>
        /// Saves elements content to the given XML node.
        /// </summary>
        /// <param name="st">Type specific save code</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Empty or missing parts remove their element instead of writing an empty one.
            st.SaveElementDataOrRemoveElement("TopographyScaling",  this.topographyScaling, this.HasTopographyScaling);
            st.SaveElementDataOrRemoveElement("Items", this.items, this.HasItems);
        }

        /// <summary>
        /// Virtual link to the schema file
        /// </summary>
        /// <returns></returns>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "TopographyData" };
        }
    }


    /// <summary>
    /// Represents height map specific data stored in RefImgXml, i.e. the metadata which describes the area of an image
    /// which contains a height map.
    /// </summary>
    public class TopographyHeightMapMetadata : MetadataStore
    {
        private CyriTix.SubsetBounds bounds;
        private TopographyScalingItemMetadata scaling;

        /// <summary>
        /// Convenience method provided by the auto-generator: Gets or sets the ID attribute.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Convenience method provided by the auto-generator: Gets or sets the Bounds element.
        /// </summary>
        public CyriTix.SubsetBounds Bounds
        {
            get 
            {
                // Lazily created, so reading Bounds never returns null but makes SaveToXmlCore
                // write bounds.
                return this.bounds ?? (this.bounds = new CyriTix.SubsetBounds()); 
            }
            
            set       
            {
                this.bounds = value; 
            }
        }

        /// <summary>
        /// Convenience method provided by the auto-generator: Gets the Scaling element.
        /// </summary>
        public TopographyScalingItemMetadata Scaling
        {
            get
            {
                return this.scaling ?? (this.scaling = new TopographyScalingItemMetadata());
            }
        }

        /// <summary>
        /// Creates and returns a clone version of this object.
        /// </summary>
        /// <returns></returns>
        public TopographyHeightMapMetadata Clone()
        {
            TopographyHeightMapMetadata tgt = new TopographyHeightMapMetadata();
            AddClonedItems(tgt);
            return tgt;
        }

        /// <summary>
        /// Adds clone objects of this one to the target object 
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            TopographyHeightMapMetadata tgt = store as TopographyHeightMapMetadata;
            if (tgt != null)
            {
                tgt.Id = this.Id;
                if (this.scaling != null)
                {
                    tgt.scaling = this.scaling.Clone();
                }
                if (this.bounds != null)
                {
                    tgt.bounds = this.bounds.Clone();
                }
            }
        }

        /// <summary>
        /// Loads only the element itself. Overrides need to call this method at the beginning and call their
        /// direct base class if this one returns false.
        /// </summary>
        /// <param name="st1">Storage, positioned at the current node (don't change the position!)</param>
        /// <returns>True if loading completed, false if not completed, and the complete implementation should be walked through for loading</returns>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }
            bool rc = true;
            switch (st1.Name)
            {
                case "Scaling":
                    st1.LoadElementData(this.Scaling);
                    break;
                default:
                    rc = false;
                    break;
            }
            return rc;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.Id = st.GetAttributeValue("Id", this.Id);
            // Bounds are read from the attributes of this same node, not from a child element.
            this.Bounds.LoadFromXml(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (!string.IsNullOrEmpty(this.Id))
            {
                st.SetAttributeValue("Id", this.Id);
            }
            if (this.bounds != null)
            {
                this.bounds.SaveToXml(st);
            }
            // Saved whenever the Scaling getter has been read, because that creates the object.
            st.SaveElementDataOrRemoveElement("Scaling", this.scaling);
        }

        /// <summary>
        /// Virtual link to the schema file
        /// </summary>
        /// <returns></returns>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "TopographyHeightMap" };
        }
    }

    /// <summary>
    /// Meta data describing a texture.
    /// </summary>
    public class TopographyTextureMetadata : MetadataStore
    {
        /// <summary>
        /// Created eagerly, so a new texture always writes bounds unless set to null.
        /// </summary>
        private CyriTix.SubsetBounds bounds = new CyriTix.SubsetBounds();

        /// <summary>
        /// Convenience method provided by the auto-generator: Gets or sets the ID attribute.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Convenience method provided by the auto-generator: Gets or sets the Bounds element.
        /// </summary>
        public CyriTix.SubsetBounds Bounds
        {
            get { 
                return this.bounds ?? (this.bounds = new CyriTix.SubsetBounds()); 
            }
            
            set       { 
                this.bounds = value; 
            }
        }

        /// <summary>
        /// Creates and returns a clone version of this object.
        /// </summary>
        /// <returns></returns>
        public TopographyTextureMetadata Clone()
        {
            TopographyTextureMetadata tgt = new TopographyTextureMetadata();
            AddClonedItems(tgt);
            return tgt;
        }

        /// <summary>
        /// Adds clone objects of this one to the target object 
        /// </summary>
        /// <param name="store"></param>
        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            TopographyTextureMetadata tgt = store as TopographyTextureMetadata;
            if (tgt != null)
            {
                tgt.Id = this.Id;
                if (this.bounds != null)
                {
                    tgt.bounds = this.bounds.Clone();
                }
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            this.Id = st.GetAttributeValue("Id", this.Id);
            this.Bounds.LoadFromXml(st);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (!string.IsNullOrEmpty(this.Id))
            {
                st.SetAttributeValue("Id", this.Id);
            }
            if (this.bounds != null)
            {
                this.bounds.SaveToXml(st);
            }
        }

        /// <summary>
        /// Virtual link to the schema file
        /// </summary>
        /// <returns></returns>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "TopographyTexture" };
        }
    }

    /// <summary>
    /// Represents a collection of height maps.
    /// </summary>
    public class TopographyHeightMapMetadataCollection : System.Collections.ObjectModel.Collection<TopographyHeightMapMetadata>, IXPersistable
    {
        /// <summary>
        /// Creates and returns a clone version of this object.
        /// </summary>
        /// <returns></returns>
        public TopographyHeightMapMetadataCollection Clone()
        {
            TopographyHeightMapMetadataCollection tgt = new TopographyHeightMapMetadataCollection();
            foreach (TopographyHeightMapMetadata item in this)
            {
                tgt.Add(item.Clone());
            }
            return tgt;
        }

        public void LoadFromXml(IXStorage st)
        {
            // Loading replaces the contents; items not present in the XML are lost.
            this.Clear();
            foreach (IXStorage st1 in st.GetElements("HeightMap"))
            {
                var item = new TopographyHeightMapMetadata();
                item.LoadFromXml(st1);
                this.Add(item);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Removes existing child nodes first so a save does not append to earlier entries.
            st.RemoveNodes();
            foreach(TopographyHeightMapMetadata value in this)
            {
                st.SaveAddElementData("HeightMap", value); 
            }
        }
    }

    /// <summary>
    /// Represents a collection of textures.
    /// </summary>
    public class TopographyTextureMetadataCollection : System.Collections.ObjectModel.Collection<TopographyTextureMetadata>, IXPersistable
    {
        /// <summary>
        /// Creates and returns a clone version of this object.
        /// </summary>
        /// <returns></returns>
        public TopographyTextureMetadataCollection Clone()
        {
            TopographyTextureMetadataCollection tgt = new TopographyTextureMetadataCollection();
            foreach (TopographyTextureMetadata item in this)
            {
                tgt.Add(item.Clone());
            }
            return tgt;
        }

        public void LoadFromXml(IXStorage st)
        {
            this.Clear();
            foreach (IXStorage st1 in st.GetElements("Texture"))
            {
                var item = new TopographyTextureMetadata();
                item.LoadFromXml(st1);
                this.Add(item);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (TopographyTextureMetadata value in this)
            {
                st.SaveAddElementData("Texture", value);
            }
        }
    }
}
