/*
 * Top-level image metadata store under the schema path "Metadata", adding metadata nodes, views
 * and attachment infos to what ImageMetadataNodeStore keeps. The three collections follow the node
 * store's pattern: getters that create them on first read, Has flags that need a non-empty
 * collection, and clone, load and save hooks that call the base first. Clone(false) leaves the
 * metadata nodes out of a copy. The plain Clone and the virtual single-argument AddClonedItems
 * both include them.
 */
using System;

namespace Zenlelio.Micro.Metadata
{
    public class ImageMetadataStore : ImageMetadataNodeStore
    {
        static string[] schemaPath = new string[] { "Metadata" };
        /// <summary>
        /// Each of these three stays null until its getter is read or its element is loaded; none
        /// has a setter, so callers fill them in place.
        /// </summary>
        private ImageMetadataNodeCollection metadataNodes;
        private ViewMetadataCollection views;
        private AttachmentInfoMetadataCollection attachmentInfos;

        public ImageMetadataStore()
        {
        }

        public ImageMetadataNodeCollection MetadataNodes
        {
            get
            {
                if (this.metadataNodes == null)
                {
                    this.metadataNodes = new ImageMetadataNodeCollection();
                }
                return this.metadataNodes;
            }
        }

        public bool HasMetadataNodes
        {
            get { return ((this.metadataNodes != null) && (this.metadataNodes.Count > 0)); }
        }

        public ViewMetadataCollection Views
        {
            get
            {
                if (this.views == null)
                {
                    this.views = new ViewMetadataCollection();
                }
                return this.views;
            }
        }

        public bool HasViews
        {
            get { return ((views != null) && (views.Count > 0)); }
        }

        public AttachmentInfoMetadataCollection AttachmentInfos
        {
            get
            {
                if (attachmentInfos == null)
                {
                    attachmentInfos = new AttachmentInfoMetadataCollection();
                }
                return attachmentInfos;
            }
        }

        public bool HasAttachmentInfos
        {
            get { return ((attachmentInfos != null) && (attachmentInfos.Count > 0)); }
        }

        public CustomAttributeElementCollection RawCodecTags
        {
            get;
            set;
        }

        /// <summary>
        /// With includeMetadataNodes false the copy gets every other child but no metadata nodes,
        /// and its MetadataNodes getter then returns a new empty collection.
        /// </summary>
        public ImageMetadataStore Clone(Boolean includeMetadataNodes)
        {
            ImageMetadataStore result = new ImageMetadataStore();
            AddClonedItems(result, includeMetadataNodes);
            return result;
        }

        public ImageMetadataStore Clone()
        {
            ImageMetadataStore result = new ImageMetadataStore();
            AddClonedItems(result);
            return result;
        }

        protected void AddClonedItems(MetadataStore store, Boolean includeMetadataNodes)
        {
            // Runs ImageMetadataNodeStore's version, which copies Information, Scaling,
            // DisplaySetting, Layers and Appliances before the collections below.
            base.AddClonedItems(store);

            ImageMetadataStore cloned = store as ImageMetadataStore;

            if (cloned != null)
            {
                if (includeMetadataNodes && HasMetadataNodes)
                {
                    cloned.metadataNodes = this.metadataNodes.Clone();
                }
                if (HasViews)
                {
                    cloned.views = this.views.Clone();
                }
                if (HasAttachmentInfos)
                {
                    cloned.attachmentInfos = this.attachmentInfos.Clone();
                }
            }
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            // Routes the virtual single-argument form to the two-argument one with nodes included,
            // so Clone() and any base-class caller copy the metadata nodes.
            AddClonedItems(store, true);
        }

        protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool handled = true;
            switch (st1.Name)
            {
                case "MetadataNodes":
                    st1.LoadElementData(this.MetadataNodes);
                    break;
                case "Views":
                    st1.LoadElementData(this.Views);
                    break;
                case "AttachmentInfos":
                    st1.LoadElementData(this.AttachmentInfos);
                    break;

                default:
                    handled = false;
                    break;
            }
            return handled;
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Each Has flag is passed as the save condition, so an empty collection is handled
            // like an absent one, as in the node store.
            st.SaveElementDataOrRemoveElement("MetadataNodes", this.metadataNodes, this.HasMetadataNodes);
            st.SaveElementDataOrRemoveElement("Views", this.views, this.HasViews);
            st.SaveElementDataOrRemoveElement("AttachmentInfos", this.attachmentInfos, this.HasAttachmentInfos);
        }

        protected override string[] GetSchemaPath()
        {
            // Replaces the node store's "MetadataNode" path with "Metadata".
            return schemaPath;
        }

        protected override void FreezeEventsCore(Boolean freeze)
        {
            base.FreezeEventsCore(freeze);
            
            // The field is checked instead of the getter, so freezing does not create an empty
            // collection.
            if(metadataNodes != null)
            {
                metadataNodes.FreezeEvents(freeze);
            }
        }
    }
}
