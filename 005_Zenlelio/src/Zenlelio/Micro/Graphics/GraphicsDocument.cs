/*
 * A document of graphic elements saved on their own (a .cz graphics file): a set of elements
 * (for a layer of one usage, e.g. the bleach regions) and the scaling they were drawn in, so that
 * they can be converted to the scaling of the view they are inserted into. The configuration keeps
 * its default and user graphics in such documents. The file holds the usage as an attribute, the
 * scaling and the elements as child elements.
 */
using System;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Graphics
{
    public class GraphicsDocument : DocumentBase, IXPersistable
    {
        /// <summary>
        /// File extension of graphics documents.
        /// </summary>
        public static readonly string Extension = ".cz";

        private GraphicElementCollection graphics;

        private Scaling scaling;

        public GraphicsDocument()
            : this(new GraphicElementCollection(), GraphicLayerUsage.Annotation)
        {
        }

        /// <summary>
        /// Creates a document of the given elements (not copied) for a layer of the given usage.
        /// </summary>
        public GraphicsDocument(GraphicElementCollection graphics, GraphicLayerUsage layerUsage)
            : base("GraphicsDocument")
        {
            this.graphics = graphics ?? new GraphicElementCollection();
            this.LayerUsage = layerUsage;
        }

        /// <summary>
        /// Gets or sets the elements; setting another collection raises PropertyChanged("Graphics").
        /// </summary>
        public GraphicElementCollection Graphics
        {
            get
            {
                return this.graphics;
            }

            set
            {
                if (this.graphics != value)
                {
                    this.graphics = value;
                    this.OnPropertyChanged("Graphics");
                }
            }
        }

        /// <summary>
        /// Gets or sets the scaling that the elements' coordinates are in; null when unknown.
        /// </summary>
        public Scaling Scaling
        {
            get
            {
                return this.scaling;
            }

            set
            {
                if (this.scaling != value)
                {
                    this.scaling = value;
                    this.OnPropertyChanged("Scaling");
                }
            }
        }

        /// <summary>
        /// Gets the usage of the layer that the elements belong to.
        /// </summary>
        public GraphicLayerUsage LayerUsage { get; private set; }

        public void LoadFromXml(IXStorage st)
        {
            GraphicLayerUsage usage;
            this.LayerUsage = Enum.TryParse(st.GetAttributeValue("LayerUsage", GraphicLayerUsage.Annotation.ToString()), out usage)
                ? usage
                : GraphicLayerUsage.Annotation;

            IXStorage scalingStorage = st.GetElement("Scaling");
            Scaling loadedScaling = null;
            if (scalingStorage != null)
            {
                loadedScaling = new Scaling();
                loadedScaling.LoadFromXml(scalingStorage);
            }

            GraphicElementCollection loadedGraphics = new GraphicElementCollection();
            IXStorage graphicsStorage = st.GetElement("Graphics");
            if (graphicsStorage != null)
            {
                loadedGraphics.LoadFromXml(graphicsStorage);
            }

            this.Scaling = loadedScaling;
            this.Graphics = loadedGraphics;
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("LayerUsage", this.LayerUsage.ToString());
            if (this.scaling != null)
            {
                this.scaling.SaveToXml(st.AddElement("Scaling"));
            }

            this.graphics.SaveToXml(st.AddElement("Graphics"));
        }

        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            XPersistableExtensions.LoadFromXmlFile(this, fileName);
        }

        protected override void SaveCore(string fileName, bool saveCopy)
        {
            this.SaveToXmlFile("GraphicsDocument", fileName);
        }
    }
}
