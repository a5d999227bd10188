/*
 * Keeps one clipping object per image plane and derives two things from them: a tri-state overall
 * switch and an optional wedge mode. Changes flow both ways. Setting IsEnabled pushes a value down
 * to every plane. Each plane's PropertyChanged event flows back through OnItemPropertyChanged,
 * which recomputes the tri-state and drops the wedge when one of its planes is switched off.
 * Enabling or changing the wedge rewrites every plane's enabled state to match the wedge's planes.
 * The collection writes itself as a Clipping element with an optional Wedge attribute and one
 * child per plane, and reads the same shape back.
 */
namespace CyriTix.ViewModels
{
    using Zenlelio.Micro;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    using CyriTix.View;
    using Zenlelio.Micro.Reflection;

    [XmlRoot(ElementName = XmlElementName, Namespace = "http://www.zenlelio.de/micro/imaging/view/3D/2011")]
    public class Render3dClippingCollection : ReadOnlyCollection<Render3dClipping>, INotifyPropertyChanged, IXmlSerializableElement, IXmlSerializable
    {
        internal const string XmlElementName = "Clipping";
        /// <summary>
        /// Set while the IsEnabled setter pushes a value to the planes, so the collection's own
        /// PropertyChanged stays silent until the setter's final notifications.
        /// </summary>
        private bool mute = false;
        /// <summary>
        /// Tri-state summary of the planes: true when all are enabled, false when none are, null
        /// when mixed. OnItemPropertyChanged keeps it in step with the planes.
        /// </summary>
        private bool? isEnabled;
        private bool isWedgeClippingEnabled;
        private Render3dClippingWedge wedge;

        /// <summary>
        /// The base list is fixed at construction with one item per ImagePlane value, so the
        /// indexer finds a plane for each defined value.
        /// </summary>
        public Render3dClippingCollection() : 
            base(Enum.GetValues(typeof(ImagePlane)).Cast<ImagePlane>().Select(plane => new Render3dClipping(plane)).ToArray())
        {
            // Computed from the planes' initial states before subscribing; from then on the
            // subscription keeps it current.
            this.isEnabled = this.GetIsEnabled();
            foreach (var item in this)
            {
                item.PropertyChanged += this.OnItemPropertyChanged;
            }
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        #region Public properties

        [NotNull]
        public Render3dClipping Xy
        {
            get { return this[ImagePlane.XY]; }
        }

        [NotNull]
        public Render3dClipping Xz
        {
            get { return this[ImagePlane.XZ]; }
        }

        [NotNull]
        public Render3dClipping Yz
        {
            get { return this[ImagePlane.YZ]; }
        }

        public bool IsWedgeEnabled
        {
            get
            {
                return this.isWedgeClippingEnabled; 
            }

            // Turning the wedge on enables exactly the wedge's planes and disables the rest.
            // Turning it off leaves the planes as they are, because OnWedgeChanged acts only when
            // the wedge is enabled.
            set
            {
                var oldValue = this.IsWedgeEnabled;
                var newValue = value;
                if (newValue != oldValue)
                {
                    this.isWedgeClippingEnabled = newValue;
                    this.OnWedgeChanged();
                    this.OnPropertyChanged("IsWedgeEnabled");
                }
            }
        }

        public Render3dClippingWedge Wedge
        {
            get
            {
                return wedge; 
            }

            set
            {
                var oldValue = this.Wedge;
                var newValue = value;
                if (newValue != oldValue)
                {
                    this.wedge = newValue;
                    // If the wedge was already enabled, this assignment changes nothing and skips
                    // OnWedgeChanged, so the explicit call below is what applies the new wedge's
                    // planes.
                    this.IsWedgeEnabled = true;
                    this.OnWedgeChanged();
                    this.OnPropertyChanged("Wedge");
                }
            }
        }

        public bool? IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            // A null value only stores the mixed state and leaves the planes untouched; true or
            // false is copied to every plane. Each plane change re-enters OnItemPropertyChanged
            // with its notifications muted. The field is then set to the requested value before a
            // single IsEnabled notification is raised, followed by IsWedgeEnabled if the wedge dropped.
            set
            {
                var oldValue = this.IsEnabled;
                var newValue = value;
                if (newValue != oldValue)
                {
                    var wasWedgeEnabled = this.IsWedgeEnabled;
                    mute = true;
                    if (newValue != null)
                    {
                        foreach (var item in this)
                        {
                            item.IsEnabled = (bool)newValue;
                        }
                    }
                    isEnabled = newValue;
                    mute = false;
                    OnPropertyChanged("IsEnabled");
                    if (wasWedgeEnabled != this.IsWedgeEnabled)
                    {
                        OnPropertyChanged("IsWedgeEnabled");
                    }
                }
            }
        }

        #endregion
        #region Public indexer

        [NotNull]
        public Render3dClipping this[ImagePlane index]
        {
            // First throws InvalidOperationException when no plane matches the given value.
            get { return this.First(item => item.Plane == index); }
        }

        #endregion
        #region Public methods

        public void ResetAll()
        {
            foreach (var item in this)
            {
                item.ResetAll(item.IsEnabled, false, false);
            }
        }
        #endregion
        #region IXmlSerializableElement Members

        public void WriteElement([NotNull] XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Uses the same namespace as the XmlRoot attribute, so the element written here
            // matches what the type declares as its root.
            writer.WriteStartElement(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011");
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml([NotNull] XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The Wedge attribute has to be read while the reader still sits on the Clipping start
            // element; after the children are read it can no longer be reached.
            var wedge = reader.GetAttribute("Wedge");
            if (!reader.IsEmptyElement)
            {
                // Children are read until the reader comes back to a node with the Clipping name,
                // which is its end tag, or the input ends.
                var name = reader.Name;
                reader.Read();
                reader.MoveToContent();
                while (reader.Name != name && !reader.EOF)
                {
                    var handled = false;
                    if (reader.IsStartElement("ClippingPlane"))
                    {
                        var plane = reader.GetAttribute("Plane");
                        ImagePlane imagePlane;
                        if (plane != null && Enum.TryParse(plane, out imagePlane))
                        {
                            // The plane's ReadXml consumes its whole element, so no extra Read is
                            // done for a handled child.
                            this[imagePlane].ReadXml(reader);
                            handled = true;
                        }
                    }
                    if (!handled)
                    {
                        // Anything else, including a ClippingPlane without a parsable Plane
                        // attribute, is skipped one node at a time.
                        reader.Read();
                    }
                    reader.MoveToContent();
                }
                reader.ReadEndElement();
            }

            // The wedge is applied after the planes are read, so its planes override any enabled
            // states the ClippingPlane children carried.
            Render3dClippingWedge clippingWedgePlane;
            if (wedge != null && Enum.TryParse(wedge, out clippingWedgePlane))
            {
                this.Wedge = clippingWedgePlane;
                this.IsWedgeEnabled = true;
            }
        }

        public void WriteXml([NotNull] XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Attributes must come before child content in the XmlWriter, so Wedge is written
            // before the planes. It is left out when the wedge is off, and ReadXml then leaves the
            // current wedge unchanged.
            if (this.IsWedgeEnabled)
            {
                writer.WriteAttributeString("Wedge", this.Wedge.ToString());
            }

            foreach (var item in this)
            {
                item.WriteElement(writer);
            }
        }

        #endregion
        #region Protected methods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Stays silent while the IsEnabled setter has mute set.
            if (!this.mute && this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs for any property change of a plane, not only IsEnabled, and recomputes the
        /// tri-state each time. Example: with the wedge on, switching off one of the wedge's planes
        /// switches the wedge off and leaves the other planes as they are.
        /// </summary>
        protected virtual void OnItemPropertyChanged(Render3dClipping item, string propertyName)
        {
            var value = this.isEnabled;
            var newValue = this.GetIsEnabled();
            if (newValue != value)
            {
                this.isEnabled = newValue;
                this.OnPropertyChanged("IsEnabled");
            }

            if (!item.IsEnabled && this.IsWedgeEnabled && this.Wedge.Contains(item.Plane))
            {
                this.IsWedgeEnabled = false;
            }
        }

        protected virtual void OnWedgeChanged()
        {
            if (this.IsWedgeEnabled)
            {
                // Planes in the wedge become enabled and all others disabled; each change raises
                // the plane's event and re-enters OnItemPropertyChanged. Disabling planes outside
                // the wedge does not switch the wedge off, because that check only looks at the
                // wedge's own planes.
                var planes = this.Wedge.GetPlanes();

                foreach (var clipping in this)
                {
                    clipping.IsEnabled = planes.Contains(clipping.Plane);
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            this.OnItemPropertyChanged((Render3dClipping)sender, args.PropertyName);
        }
        private bool? GetIsEnabled()
        {
            // Example: two enabled planes give a count of 2 and so null, the mixed state. Only a
            // count of 3 yields true.
            var enabled = this.Count(plane => plane.IsEnabled);

            switch (enabled)
            {
                case 0:
                    return false;
                case 3:
                    return true;
                default:
                    return null;
            }
        }
        #endregion
    }
}
