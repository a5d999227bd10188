/*
 * Holds the physiology settings of an acquisition helper: a region-of-interest graphic layer, a
 * background graphic layer, appliance physiology metadata and a display scale. The three object
 * values are created lazily by their getters. Clone, LoadFromXmlCore and SaveToXmlCore read the
 * backing fields directly, so a value that was never requested stays null, is not copied and is
 * skipped when saving. Loading fills existing instances in place, creating them first only when
 * the storage holds the matching element. Setters raise change notifications only when the
 * reference or value differs.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    [HelperSetup("PhysiologyROISetup")]
    public class PhysiologyROISetup : HelperSetup
    {
        #region data

        /// <summary>
        /// Backing field for PhysiologyROILayer; it stays null until the getter, the setter or a
        /// load with an "ROI" element fills it.
        /// </summary>
        private GraphicLayer physiologyROILayer;
        private GraphicLayer physiologyBackgroundLayer;
        private AppliancesPhysiologyMetadata physiologyMetadata;
        /// <summary>
        /// Defaults to 1.0 and keeps its current value when loaded storage has no GraphicScale
        /// attribute.
        /// </summary>
        private double graphicScale = 1.0;
        #endregion

        #region properties

        /// <summary>
        /// Gets/sets the physiology ROI layer
        /// </summary>
        public GraphicLayer PhysiologyROILayer
        {
            get
            {
                // The getter never returns null: even after null is assigned, the next read
                // creates a fresh layer named and tagged "PhysiologyROI".
                if (physiologyROILayer == null)
                {
                    physiologyROILayer = CreateLayer(Graphics.GraphicLayerUsage.PhysiologyROI);
                }

                return physiologyROILayer;
            }
            set
            {
                // Reference comparison, so assigning the same layer instance again raises no
                // notification.
                if (physiologyROILayer != value)
                {
                    physiologyROILayer = value;

                    OnPropertyChanged("PhysiologyROILayer");
                }
            }
        }

        /// <summary>
        /// Gets/sets the physiology background layer
        /// </summary>
        public GraphicLayer PhysiologyBackgroundLayer
        {
            get
            {
                if (physiologyBackgroundLayer == null)
                {
                    physiologyBackgroundLayer = CreateLayer(Graphics.GraphicLayerUsage.InBackground);
                }

                return physiologyBackgroundLayer;
            }
            set
            {
                if (physiologyBackgroundLayer != value)
                {
                    physiologyBackgroundLayer = value;

                    OnPropertyChanged("PhysiologyBackgroundLayer");
                }
            }
        }

        /// <summary>
        /// Gets/sets to the physiology metadata
        /// </summary>
        public AppliancesPhysiologyMetadata PhysiologyMetadata
        {
            get
            {
                if (physiologyMetadata == null)
                {
                    physiologyMetadata = new AppliancesPhysiologyMetadata();
                }

                return physiologyMetadata;
            }
            set
            {
                if (physiologyMetadata != value)
                {
                    physiologyMetadata = value;

                    OnPropertyChanged("PhysiologyMetadata");
                }
            }
        }

        /// <summary>
        /// Gets/sets the graphic scale
        /// </summary>
        public double GraphicScale
        {
            get { return graphicScale; }
            set
            {
                // Plain double comparison: assigning NaN always counts as a change, since NaN
                // never equals itself, so it notifies every time.
                if (graphicScale != value)
                {
                    graphicScale = value;

                    OnPropertyChanged("GraphicScale");
                }
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// Returns a copy of this setup.
        /// </summary>
        /// <returns> The copy of this setup. </returns>
        public override object Clone()
        {
            PhysiologyROISetup clone = new PhysiologyROISetup();

            SetClone(clone, this);

            // The fields are tested rather than the properties so that reading them does not
            // trigger lazy creation. A null field leaves the clone's field null, and the clone
            // then creates its own value on first read. Assigning through the properties raises
            // PropertyChanged on the clone.
            if (this.physiologyROILayer != null)
                clone.PhysiologyROILayer = CloneGraphicLayer(this.physiologyROILayer);

            if (this.physiologyBackgroundLayer != null)
                clone.PhysiologyBackgroundLayer = CloneGraphicLayer(this.physiologyBackgroundLayer);

            if (this.physiologyMetadata != null)
                clone.PhysiologyMetadata = this.physiologyMetadata.Clone();

            // Written to the field directly, so unlike the values above no GraphicScale
            // notification is raised on the clone.
            clone.graphicScale = this.graphicScale;

            return clone;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // A missing element leaves the current layer untouched rather than resetting it.
            if (st.HasElement("ROI"))
            {
                IXStorage roiStorage = st.GetElement("ROI");

                if (physiologyROILayer == null)
                {
                    physiologyROILayer = CreateLayer(GraphicLayerUsage.PhysiologyROI);
                }

                // Data is loaded into the existing instance, so anyone already holding this layer
                // sees the loaded content. No PropertyChanged is raised, because the field is
                // written directly.
                roiStorage.LoadElementData(physiologyROILayer);
            }

            if (st.HasElement("Background"))
            {
                IXStorage backgroundStorage = st.GetElement("Background");

                if (physiologyBackgroundLayer == null)
                {
                    physiologyBackgroundLayer = CreateLayer(GraphicLayerUsage.InBackground);
                }

                backgroundStorage.LoadElementData(physiologyBackgroundLayer);
            }

            if (st.HasElement("Appliances"))
            {
                IXStorage physiologyStorage = st.GetElement("Appliances");

                if (physiologyMetadata == null)
                {
                    physiologyMetadata = new AppliancesPhysiologyMetadata();
                }

                physiologyStorage.LoadElementData(physiologyMetadata);
            }

            if (st.HasAttribute("GraphicScale"))
            {
                // The current scale is passed as the default value of the read.
                this.graphicScale = st.GetAttributeValue<double>("GraphicScale", this.graphicScale);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Only values that exist are written. A layer that was never read stays null and
            // produces no element, so loading such storage keeps the target's own layer.
            if (this.physiologyROILayer != null)
            {
                IXStorage roiStorage = st.AddElement("ROI");
                roiStorage.SaveElementData(this.physiologyROILayer);
            }

            if (this.physiologyBackgroundLayer != null)
            {
                IXStorage backgroundStorage = st.AddElement("Background");
                backgroundStorage.SaveElementData(this.physiologyBackgroundLayer);
            }

            if (this.physiologyMetadata != null)
            {
                IXStorage physiologyStorage = st.AddElement("Appliances");
                physiologyStorage.SaveElementData(this.physiologyMetadata);
            }

            // Written unconditionally, so saved storage always carries the GraphicScale attribute.
            st.SetAttributeValue("GraphicScale", this.graphicScale);
        }

        /// <summary>
        /// Returns a copy of the given graphic layer.
        /// </summary>
        /// <param name="layer"> The layer to copy. </param>
        /// <returns> The copy of the layer. </returns>
        GraphicLayer CloneGraphicLayer(GraphicLayer layer)
        {
            if (layer == null)
                return null;

            GraphicLayer clone = new GraphicLayer();

            clone.Name = layer.Name;
            clone.Opacity = layer.Opacity;
            clone.Usage = layer.Usage;

            // Each element is cloned and then given the source's UniqueName and DisplayId, so
            // elements in the copy carry the same identifiers as the originals.
            foreach (GraphicElement graphicElement in layer.Elements)
            {
                GraphicElement graphicElementClone = graphicElement.Clone();
                graphicElementClone.UniqueName = graphicElement.UniqueName;
                graphicElementClone.DisplayId = graphicElement.DisplayId;

                clone.Elements.Add(graphicElementClone);
            }

            // The protection flag is assigned only after all elements have been added to the copy.
            clone.IsProtected = layer.IsProtected;

            return clone;
        }

        private GraphicLayer CreateLayer(Graphics.GraphicLayerUsage layerUsage)
        {
            // Both Name and Usage come from the enum name; for GraphicLayerUsage.InBackground both
            // become "InBackground".
            var graphicLayerAtlas = new GraphicLayer(layerUsage.ToString()) { Usage = layerUsage.ToString() };

            return graphicLayerAtlas;
        }


        #endregion
    }
}
