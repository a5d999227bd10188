/*
 * Extends the common store with four children, Scaling, DisplaySetting, Layers and Appliances,
 * under the schema path "MetadataNode". Each child's getter creates an empty instance on first
 * use. Each Has flag is true only when the child exists and holds at least one item, and that flag
 * decides whether the child is cloned and is the save condition passed to storage. Element names
 * reach the loading switch only after the common store has declined them. SynchronizeFrom
 * refreshes Information and DisplaySetting from an image container, optionally limited to a subset
 * of its bounds.
 */
using System;
using System.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;

namespace Zenlelio.Micro.Metadata
{
    public class ImageMetadataNodeStore : CommonMetadataStore
    {
        /// <summary>
        /// Shared by every instance; GetSchemaPath returns this same array on each call.
        /// </summary>
        static string[] schemaPath = new string[] { "MetadataNode" };
        private GraphicLayerCollection layers;
        private Scaling scaling;
        private DisplaySetting displaySetting;
        private ApplianceCollection appliances;

        #region public properties
        public GraphicLayerCollection Layers
        {
            get
            {
                if (layers == null)
                {
                    layers = new GraphicLayerCollection();
                }
                return layers;
            }
            set
            {
                layers = value;
            }
        }

        public bool HasLayers
        {
            // An existing but empty collection counts as absent, so it is neither cloned nor
            // treated as present on save.
            get { return (this.layers != null && this.layers.Count > 0); }
        }

        public ApplianceCollection Appliances
        {
            get
            {
                if (appliances == null)
                {
                    appliances = new ApplianceCollection();
                }
                return appliances;
            }
            set
            {
                appliances = value;
            }
        }

        public bool HasAppliances
        {
            get { return (appliances != null && appliances.Count > 0); }
        }

        public Scaling Scaling
        {
            get
            {
                if (scaling == null)
                {
                    scaling = new Scaling();
                }
                return scaling;
            }
            set
            {
                scaling = value;
            }
        }

        public bool HasScaling
        {
            // Tests Scaling.Items rather than the Scaling object, so a Scaling with no items is
            // treated as missing.
            get { return ((scaling != null) && scaling.Items.Count > 0); }
        }

        public DisplaySetting DisplaySetting
        {
            get
            {
                if (displaySetting == null)
                {
                    displaySetting = new DisplaySetting();
                }
                return displaySetting;
            }
            set
            {
                displaySetting = value;
            }
        }

        public bool HasDisplaySetting
        {
            get { return ((displaySetting != null) && (displaySetting.Channels.Count > 0)); }
        }

        /// <summary>
        /// Removes the channel with this id from both the image dimension channels and the
        /// display-setting channels, and returns true if either list held it. Reading Information
        /// and DisplaySetting creates them when absent, so the call can leave empty nodes in place
        /// even when it returns false.
        /// </summary>
        public Boolean RemoveChannel(string id)
        {
            Boolean removed = false;
            DimensionChannelMetadata metadata = this.Information.Image.Dimensions.Channels.Find(id);
            if (metadata != null)
            {
                this.Information.Image.Dimensions.Channels.Remove(metadata);
                removed = true;
            }

            var setting = this.DisplaySetting.Channels.FindById(id);
            if (setting != null)
            {
                this.DisplaySetting.Channels.Remove(setting);
                removed = true;
            }

            return removed;
        }

        #endregion

        public ImageMetadataNodeStore Clone()
        {
            ImageMetadataNodeStore result = new ImageMetadataNodeStore();
            AddClonedItems(result);
            return result;
        }

        /// <summary>
        /// Synchronizes from the whole of the container.
        /// </summary>
        public void SynchronizeFrom(IImageContainer imageContainer)
        {
            // Reads imageContainer.Bounds directly, so imageContainer must not be null for this
            // overload.
            SynchronizeFrom(imageContainer, imageContainer.Bounds);
        }

        public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
        {
            Stopwatch sw = Stopwatch.StartNew();

            // Information is synchronised before DisplaySetting; both getters create their nodes
            // if absent, so both exist after this call.
            Information.SynchronizeFrom(imageContainer, bounds);
            DisplaySetting.SynchronizeFrom(imageContainer, bounds);

            sw.Stop();
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            ImageMetadataNodeStore cloned = store as ImageMetadataNodeStore;

            if (cloned != null)
            {
                // Children whose Has flag is false stay null in the clone, and its getters
                // recreate them empty on demand.
                if (HasScaling)
                {
                    cloned.scaling = scaling.Clone();
                }
                if (HasLayers)
                {
                    cloned.layers = layers.Clone();
                }
                if (HasDisplaySetting)
                {
                    cloned.displaySetting = displaySetting.Clone();
                }
                if (HasAppliances)
                {
                    cloned.appliances = appliances.Clone();
                }
            }
        }

        protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage st1)
        {
            // The common store gets the first chance at each element, so a name it handles, such
            // as "Information", never reaches this switch.
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool handled = true;
            switch (st1.Name)
            {
                case "Scaling":
                    st1.LoadElementData(this.Scaling);
                    break;
                case "DisplaySetting":
                    st1.LoadElementData(this.DisplaySetting);
                    break;
                case "Layers":
                    st1.LoadElementData(this.Layers);
                    break;
                case "Appliances":
                    st1.LoadElementData(this.Appliances);
                    break;

                default:
                    handled = false;
                    break;
            }
            return handled;
        }

        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // The base writes the Information element before the four children below.
            base.SaveToXmlCore(st);

            // As in the other stores, an empty child has its element removed, so an element that
            // is already in the storage does not come back on the next load.
            st.SaveElementDataOrRemoveElement("Scaling", this.scaling, HasScaling);
            st.SaveElementDataOrRemoveElement("DisplaySetting", this.displaySetting, HasDisplaySetting);
            st.SaveElementDataOrRemoveElement("Layers", this.layers, HasLayers);
            st.SaveElementDataOrRemoveElement("Appliances", this.appliances, HasAppliances);
        }

        protected override void FreezeEventsCore(Boolean freeze)
        {
            base.FreezeEventsCore(freeze);

            // These calls go through the getters, so freezing creates Scaling, DisplaySetting and
            // Layers instances where none existed.
            Scaling.FreezeEvents(freeze);
            DisplaySetting.FreezeEvents(freeze);
            Layers.FreezeEvents(freeze);
        }

        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
    }
}
