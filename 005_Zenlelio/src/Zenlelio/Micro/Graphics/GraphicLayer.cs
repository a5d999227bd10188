/*
 * Models drawing layers and an ordered collection of them. A GraphicLayer owns a list of graphic
 * elements plus a name, usage, visibility, protection, flags and opacity. It renders its elements
 * in order and reads and writes itself through IXStorage, keeping any child elements it does not
 * recognise in a side storage so they are written back on save. GraphicLayerCollection renders its
 * layers in order, finds or creates layers by name or usage, merges and deep-clones, and on load
 * reuses layers already present under the same name instead of replacing them. Subclasses extend a
 * layer through LoadFromXmlCore and SaveToXmlCore, which run after the base work, and through
 * CloneCore.
 */
namespace Zenlelio.Micro.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;
    using System.ComponentModel;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using Zenlelio.Micro.Interfaces;
    using Zenlelio.Micro.Utilities;
    using Zenlelio.Micro.Reflection;

    /// <summary>
    /// A single drawing layer: a named, usage-tagged list of graphic elements with visibility,
    /// protection, flags and opacity. Each property raises a change notification only when its
    /// value actually changes.
    /// </summary>
    [DebuggerDisplay("{Name} {Usage}")]
    public class GraphicLayer : BindableObject, IVisualizeGraphicElement, IXPersistable
    {
        private string name = null;
        private bool isProtected = false;
        /// <summary>
        /// Left at the enum default, which for WPF Visibility is Visible; the setter never stores
        /// Collapsed.
        /// </summary>
        private Visibility visibility;
        private GraphicElementCollection elements = new GraphicElementCollection();
        private GraphicLayerFlags layerFlags = GraphicLayerFlags.Visible;
        /// <summary>
        /// Usage string that groups layers; the collection's FindFirstLayer, FindLayers and
        /// EnsureLayer match on it exactly, and SaveToXml always writes it.
        /// </summary>
        private string usage = "Annotation";
        private bool active = true;
        private double opacity = 1;
        /// <summary>
        /// Opacity presets copied into Opacity by the Active setter: 0.5 when inactive and 1 when
        /// active, unless changed.
        /// </summary>
        private double inactiveOpacity = 0.5;
        private double activeOpacity = 1;
        /// <summary>
        /// Holds copies of child elements that LoadFromXml did not recognise so that SaveToXml can
        /// write them back; it is replaced with a fresh empty storage at the start of every load
        /// with a non-null storage.
        /// </summary>
        private IXStorage storage = new XStorage("tmp");
        /// <summary>
        /// Read by GraphicLayerCollection.SaveToXml, which skips layers where this is false.
        /// </summary>
        private bool isPersistable = true;

        public GraphicLayer()
        {
        }

        public GraphicLayer(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Usage
        {
            get
            {
                return this.usage;
            }
            set
            {
                if (this.usage != value)
                {
                    this.usage = value;
                    OnPropertyChanged("Usage");
                }
            }
        }

        public string UsageLocalizedString
        {
            get
            {
                // Builds the resource key from a fixed prefix plus Usage, e.g.
                // "Graphics_LayerUsageAnnotation" for the default usage, and passes the raw Usage
                // as the second argument.
                return Localizer.Instance.GetString("Graphics_LayerUsage" + Usage, Usage);
            }
        }

        public bool IsProtected
        {
            get
            {
                return this.isProtected;
            }
            set
            {
                if (this.isProtected != value)
                {
                    this.isProtected = value;
                    // Raising this notification runs the OnPropertyChanged override below, which
                    // copies the new value onto every element in the layer.
                    OnPropertyChanged("IsProtected");
                }
            }
        }

        public GraphicLayerFlags LayerFlags
        {
            get
            {
                return this.layerFlags;
            }
            set
            {
                if (this.layerFlags != value)
                {
                    this.layerFlags = value;
                    OnPropertyChanged("LayerFlags");
                }
            }
        }

        public Visibility Visibility
        {
            get { return this.visibility; }

            set
            {
                if (this.visibility != value)
                {
                    // Collapsed is stored as Hidden, so the layer only ever holds Visible or
                    // Hidden.
                    if (value == System.Windows.Visibility.Collapsed)
                    {
                        value = System.Windows.Visibility.Hidden;
                    }

                    this.visibility = value;
                    OnPropertyChanged("Visibility");
                }
            }
        }

        /// <summary>
        /// Read-only reference: loading and cloning fill this one collection rather than replacing
        /// it.
        /// </summary>
        public GraphicElementCollection Elements 
        {
            get 
            { 
                return this.elements; 
            }
        }

        public bool Active
        {
            get { return this.active; }

            set
            {
                // Only a real change swaps Opacity to the matching preset; editing ActiveOpacity
                // or InactiveOpacity afterwards has no effect until Active flips again.
                if (this.active != value)
                {
                    this.active = value;
                    if (this.active)
                    {
                        this.Opacity = this.activeOpacity;
                    }
                    else
                    {
                        this.Opacity = this.inactiveOpacity;
                    }

                    OnPropertyChanged("Active");
                }
            }
        }
        
        public double Opacity
        {
            get { return this.opacity; }

            set
            {
                if (this.opacity != value)
                {
                    this.opacity = value;
                    OnPropertyChanged("Opacity");
                }
            }
        }

        /// <summary>
        /// Plain stores with no notification and no immediate effect on Opacity, here and in
        /// ActiveOpacity.
        /// </summary>
        public double InactiveOpacity
        {
            get
            {
                return inactiveOpacity;
            }
            set
            {
                inactiveOpacity = value;
            }
        }

        public double ActiveOpacity
        {
            get
            {
                return activeOpacity;
            }
            set
            {
                activeOpacity = value;
            }
        }

        /// <summary>
        /// This returns true if the layer contains no graphic elements.
        /// </summary>
        public virtual bool IsEmpty
        {
            get { return Elements.Count == 0; }
        }

        public bool IsPersistable
        {
            get
            {
                return isPersistable;
            }
            set
            {
                isPersistable = value;
                }
            }

        /// <summary>
        /// Delegates to the virtual CloneCore so that subclasses can return their own type.
        /// </summary>
        public GraphicLayer Clone()
        {
            return this.CloneCore();
        }

        #region IGraphicElement Member

        /// <summary>
        /// Draws elements in collection order, so later elements paint over earlier ones; elements
        /// that do not implement IVisualizeGraphicElement are skipped. The layer's own Visibility
        /// and Opacity are not applied here.
        /// </summary>
        public void Render(DrawingContext drawingContext, RenderContext renderContext)
        {
            IVisualizeGraphicElement visualizeGraphicElement;
            foreach (var element in Elements)
            {
                visualizeGraphicElement = element as IVisualizeGraphicElement;
                if (visualizeGraphicElement != null)
                {
                    visualizeGraphicElement.Render(drawingContext, renderContext);
                }
            }
        }

        public void RenderAdornerLayer(DrawingContext drawingContext, RenderContext renderContext)
        {
        }

        /// <summary>
        /// Returns a new empty collection on every call; the layer itself offers no handles.
        /// </summary>
        public HandleCollection GetHandles()
        {
            return new HandleCollection();
        }

        #endregion

        /// <summary>
        /// Walks the child elements of st and reads each recognised name back through its property
        /// setter, using the current value as the fallback; every other child is copied into the
        /// side storage. The side storage is reset first so that repeated loads do not pile up
        /// unknown content. LoadFromXmlCore runs last, even when st is null.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            if (st != null)
            {
                this.storage = new XStorage("tmp");
                foreach (IXStorage element in st.GetElements(null))
                {
                    switch (element.Name)
                    {
                        case "Usage":
                            this.Usage = st.GetElementValue<string>("Usage", this.usage);
                            break;
                        case "Visibility":
                            this.Visibility = PropertyConverter.GetVisibilityFromString(st.GetElementValue<string>("Visibility", string.Empty), this.Visibility);
                            break;
                        case "Name":
                            // Name is read as an attribute of st, matching how SaveToXml writes
                            // it.
                            this.Name = st.GetAttributeValue<string>("Name", this.name);
                            break;
                        case "IsProtected":
                            this.IsProtected = st.GetElementValue<bool>("IsProtected", this.IsProtected);
                            break;
                        case "LayerFlags":
                            // Flags round-trip as their integer value.
                            this.LayerFlags = (GraphicLayerFlags)st.GetElementValue<int>("LayerFlags", (int)this.LayerFlags);
                            break;
                       case "Elements":
                            // Element data is loaded into the existing Elements collection.
                            st.LoadElementData("Elements", this.Elements);
                            break;
                        default:
                            // Unknown children keep their name and XML content, so data this class
                            // does not understand survives a load and save round trip.
                            var storage = this.storage.AddElement(element.Name);
                            storage.MergeAddXmlContent(element);
                            break;
                    }
                }
            }

            this.LoadFromXmlCore(st);
        }

        /// <summary>
        /// Writes the known properties, then the element list, then the preserved unknown children,
        /// then the subclass hook. Visibility is omitted when Visible and Name when null or empty,
        /// so on load those keep their current values.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            if (this.Visibility != Visibility.Visible)
            {
                st.SetElementValue("Visibility", PropertyConverter.GetInvariantStringFromEnum<Visibility>(this.Visibility));
            }

            st.SetElementValue("Usage", this.Usage);

            if (!string.IsNullOrEmpty(this.name))
            {
                st.SetAttributeValue("Name", this.Name);
            }

            st.SetElementValue("IsProtected", this.IsProtected);
            st.SetElementValue("LayerFlags", (int)this.LayerFlags);
            st.SaveElementData("Elements", this.Elements);

            foreach (var element in this.storage.GetElements(null))
            {
                var storage = st.AddElement(element.Name);
                storage.MergeAddXmlContent(element);
            }

            this.SaveToXmlCore(st);
        }

        protected virtual void LoadFromXmlCore(IXStorage st)
        {
        }

        protected virtual void SaveToXmlCore(IXStorage st)
        {
        }

        /// <summary>
        /// The base notification runs first; an IsProtected change is then pushed to every element,
        /// overwriting any protection set on individual elements.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.PropertyName)
            {
                case "IsProtected":
                    foreach (var go in this.Elements)
                    {
                        go.IsProtected = this.IsProtected;
                    }

                    break;
            }
        }

        /// <summary>
        /// Copies Name, Opacity and Usage through their setters and deep-copies each element
        /// through its own Clone. Protection and persistability are assigned to the fields, so no
        /// notification fires and the cloned elements keep the protection they were cloned with.
        /// Visibility, LayerFlags, Active, the opacity presets and the side storage start at their
        /// defaults in the clone, and the result is always a plain GraphicLayer.
        /// </summary>
        protected virtual GraphicLayer CloneCore()
        {
            GraphicLayer clonedGraphicLayer = new GraphicLayer();
            clonedGraphicLayer.Name = this.Name;
            clonedGraphicLayer.Opacity = this.Opacity;
            clonedGraphicLayer.Usage = this.Usage;

            foreach (var go in this.Elements)
            {
                clonedGraphicLayer.Elements.Add(go.Clone());
            }

            clonedGraphicLayer.isProtected = this.isProtected;
            clonedGraphicLayer.isPersistable = this.isPersistable;

            return clonedGraphicLayer;
        }
    }

    /// <summary>
    /// Ordered list of layers; rendering and saving both follow this order.
    /// </summary>
    public sealed class GraphicLayerCollection : FreezableObservableCollection<GraphicLayer>, IVisualizeGraphicElement, IXPersistable, IXmlSerializableElement, IXmlSerializable
    {
        public GraphicLayerCollection()
        {
        }

        #region Methods

        /// <summary>
        /// Deep copy: each layer is cloned, so the copy shares no layers or elements with the
        /// source.
        /// </summary>
        public GraphicLayerCollection Clone()
        {
            GraphicLayerCollection cloned = new GraphicLayerCollection();

            foreach (var layer in this)
            {
                cloned.Add(layer.Clone());
            }

            return cloned;
        }

        /// <summary>
        /// Adds each layer of other that this collection does not already contain and ignores a
        /// null argument. The added layers are shared instances, not clones.
        /// </summary>
        public void Merge(GraphicLayerCollection other)
        {
            if (other != null)
            {
                foreach (GraphicLayer ol in other)
                {
                    this.Merge(ol);
                }
            }
        }

        /// <summary>
        /// Membership is decided by Contains, so a second call with the same layer adds nothing.
        /// </summary>
        public void Merge(GraphicLayer otherLayer)
        {
            if (!this.Contains(otherLayer))
            {
                this.Add(otherLayer);
            }
        }

        /// <summary>
        /// Returns the first layer whose Name equals name, or null if none matches; names are not
        /// required to be unique.
        /// </summary>
        public GraphicLayer FindName(string name)
        {
            foreach (GraphicLayer go in this)
            {
                if (go.Name == name)
                {
                    return go;
                }
            }

            return null;
        }

        public GraphicLayer FindFirstLayer(string usage)
        {
            foreach (GraphicLayer go in this)
            {
                if (go.Usage == usage)
                {
                    return go;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null or empty usage, but an empty collection when usage is valid and
        /// no layer matches; the result holds the same layer instances.
        /// </summary>
        public GraphicLayerCollection FindLayers(string usage)
        {
            if (!(string.IsNullOrEmpty(usage)))
            {
                GraphicLayerCollection result = new GraphicLayerCollection();

                foreach (GraphicLayer go in this)
                {
                    if (go.Usage == usage)
                    {
                        result.Add(go);
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Uses the enum member's name as the usage string.
        /// </summary>
        public GraphicLayer EnsureLayer(GraphicLayerUsage usage, GraphicLayerFlags newLayerFlags = GraphicLayerFlags.Visible)
        {
            return EnsureLayer(usage.ToString(), newLayerFlags);
        }

        /// <summary>
        /// Returns the first layer with this usage and creates and appends a new one with the given
        /// flags only when none exists, so newLayerFlags never changes an existing layer.
        /// </summary>
        public GraphicLayer EnsureLayer(string usage, GraphicLayerFlags newLayerFlags = GraphicLayerFlags.Visible)
        {
            GraphicLayer layer = this.FindFirstLayer(usage);
            if (layer == null)
            {
                GraphicLayer l = new GraphicLayer();
                l.Usage = usage;
                l.LayerFlags = newLayerFlags;
                
                this.Add(l);
                layer = l;
            }
            return layer;
        }

        public GraphicLayer EnsureLayer(string usage, int index, GraphicLayerFlags newLayerFlags = GraphicLayerFlags.Visible)
        {
            GraphicLayer layer = this.FindFirstLayer(usage);
            if (layer == null)
            {
                GraphicLayer l = new GraphicLayer();
                l.Usage = usage;
                l.LayerFlags = newLayerFlags;
                
                layer = l;
                // An index outside 0 to Count-1 appends instead; e.g. with three layers, index 3
                // or -1 adds the layer at the end.
                if (index >= 0 && index < this.Count)
                {
                    this.Insert(index, l);
                }
                else
                {
                    this.Add(l);
                }
            }
            return layer;
        }

        /// <summary>
        /// A null argument yields false and an empty others yields true; otherwise every layer must
        /// be found by Contains.
        /// </summary>
        public bool ContainsAll(GraphicLayerCollection others)
        {
            if (others != null)
            {
                foreach (var layer in others)
                {
                    if (!this.Contains(layer))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Flattens the elements of all layers into a new list, layer by layer in collection order.
        /// </summary>
        public List<GraphicElement> GetAllElements()
        {
            return this.SelectMany(layer => layer.Elements).ToList();
        }

        #endregion

        #region IXPersistable

        /// <summary>
        /// For each "Layer" child, a layer that already exists under the same Name attribute is
        /// reused with its elements cleared, so existing layer objects stay in place. Otherwise a
        /// new layer is created and appended after it has loaded. The name "3D Measurements" is
        /// created through TypeInformation instead of as a plain GraphicLayer, and the entry is
        /// skipped if that yields null.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            IXStorage[] layers = st.GetElements("Layer");
            for (int i=0; i<layers.Length; i++)
            {
                bool add = true;
                GraphicLayer glayer = null;
                string name = layers[i].GetAttributeValue<string>("Name", string.Empty);

                GraphicLayer ToLoad = this.FindName(name);
                if (ToLoad != null)
                {
                    ToLoad.Elements.Clear();
                    glayer = ToLoad;
                    add = false;
                }
                else if (name == "3D Measurements")
                {
                    glayer = (GraphicLayer)new TypeInformation()
                    {
                        Assembly = "Zenlelio.Micro.GUI",
                        TypeName = "CyriTix.ViewModels.GraphicLayer3D"
                    }.CreateInstance();
                }
                else
                {
                    glayer = new GraphicLayer()
                    {
                        Name = name
                    };
                }

                if (glayer != null)
                {
                    // Loading happens before Add, so a new layer is complete by the time it joins
                    // the collection.
                    layers[i].LoadElementData(glayer);
                    //if new layer create and add
                    if (add)
                    {
                        Add(glayer);
                    }
                }
            }
        }

        public void SaveToXml(IXStorage st)
        {
            // Existing child nodes are removed first so that the storage mirrors the current
            // collection exactly.
            st.RemoveNodes();

            foreach (GraphicLayer glayer in this)
            {
                // An empty layer is written only when its element collection reports storage
                // elements, and a non-persistable layer is never written.
                if (!glayer.IsEmpty || glayer.Elements.HasStorageElements)
                {
                    if (glayer.IsPersistable)
                    {
                        st.SaveAddElementData("Layer", glayer);
                    }
                }
            }
        }

        #endregion

        #region IGraphicElement Member

        /// <summary>
        /// Renders the layers in order, so each later layer paints over the earlier ones.
        /// </summary>
        void IVisualizeGraphicElement.Render(DrawingContext drawingContext, RenderContext renderContext)
        {
            foreach (var layer in this)
            {
                IVisualizeGraphicElement element = layer;
                if (element != null)
                {
                    element.Render(drawingContext, renderContext);
                }
            }
        }

        void IVisualizeGraphicElement.RenderAdornerLayer(DrawingContext drawingContext, RenderContext renderContext)
        {
        }

        /// <summary>
        /// Unlike GraphicLayer.GetHandles, this returns null rather than an empty collection.
        /// </summary>
        HandleCollection IVisualizeGraphicElement.GetHandles()
        {
            return null;
        }

        #endregion

        #region IXmlSerializableElement Member

        /// <summary>
        /// Wraps the content in a "Layers" element; ReadXml and WriteXml below use the same content
        /// helpers without the wrapper.
        /// </summary>
        void IXmlSerializableElement.WriteElement(XmlWriter writer)
        {
            writer.WriteStartElement("Layers");
            this.WriteXmlContent(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region IXmlSerializable Member

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            this.ReadXmlContent(reader);
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            this.WriteXmlContent(writer);
        }

        #endregion
    }
}
