/*
 * Holds the settings of a 2.5D surface view (bounds within the image, projection angle, z scale,
 * zoom and auto-rotate) and raises change notifications through the base class. WriteXml puts
 * IsAutoRotate on the current element and writes Bounds, Projection and some empty sections as
 * children, and ReadXml reads the same shape back, ignoring sections it does not use. Clone writes
 * to an XDocument and reads into a fresh instance, so only what survives that round trip is
 * copied. Bounds is clipped to ImageBounds, and setting ImageBounds clips the current Bounds
 * again.
 */
using Zenlelio.Micro;
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CyriTix.ViewModels
{
    using Math = System.Math;

    /// <summary>
    /// Settings of a 2.5D image series view
    /// </summary>
    [DataContract]
    [XmlRoot(Namespace = XmlNamespace, ElementName = XmlElementName)]
    public class Image2_5dSeriesSetting : Image2_5dSeriesViewModelBase, IXmlSerializableElement, IXmlSerializable, IXPersistable, ICloneable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Image2_5dSeriesSetting"/> class.
        /// </summary>
        public Image2_5dSeriesSetting()
        {
            // Every new instance, including the copy made by Clone, starts the series turns with
            // these end angles; WriteXml never writes Series, so a copy keeps these values.
            Series.TurnAroundX.AngleEnd = 80;
            Series.TurnAroundZ.AngleEnd = 180;
        }

        #endregion

        #region Storage

        /// <summary>
        /// Child elements are only read back when they carry this namespace, so it must match
        /// between writing and reading.
        /// </summary>
        internal const string XmlNamespace = "http://www.zenlelio.example/micro/imaging/view/2_5d/2011";
        internal const string XmlElementName = "Image2_5dSeriesSetting";

        #endregion

        #region Fields

        private bool isAutoRotate;
        private bool apply;
        private SubsetBounds bounds;
        private SubsetBounds imageBounds;
        private readonly Render3dLighting lighting = new Render3dLighting();
        private readonly Image2_5dSeriesCollection series = new Image2_5dSeriesCollection();
        private double zoom = 100.0;
        private Color? background = Colors.Black;
        private double backgroundDistance = 100.0;

        /// <summary>
        /// Camera angle in the range 0°-90°. 0° is the top view. 90° offers a view from the side.
        /// Default value is 45°.
        /// </summary>
        private double projectionAngle = 45;

        /// <summary>
        /// Relative scaling of the z-axis.
        /// Values less than 100 make the model appear flatter along the y-axis.
        /// 100 is no change, values larger than 100 emphasize the z-axis.
        /// Default value is 100%.
        /// </summary>
        private double projectionScaleZ = 100;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the bounds.
        /// </summary>
        /// <value>The bounds.</value>
        public SubsetBounds Bounds
        {
            get { return bounds; }
            set
            {
                // The same reference means no change. Otherwise a clone of the value is clipped to
                // ImageBounds when those are known, and it is stored and announced only when
                // object.Equals reports a difference from the current bounds.
                var current = Bounds;
                var newValue = value;
                if (!ReferenceEquals(newValue, current))
                {
                    newValue = newValue.Clone();
                    if (ImageBounds != null)
                        newValue.Intersect(ImageBounds);

                    if (!Equals(current, newValue))
                    {
                        bounds = newValue;
                        OnPropertyChanged("Bounds");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the series.
        /// </summary>
        /// <value>The series.</value>
        public Image2_5dSeriesCollection Series
        {
            get { return series; }
        }

        public bool Apply
        {
            get { return apply; }
            set
            {
                if (apply != value)
                {
                    apply = value;
                    OnPropertyChanged("Apply");
                }
            }
        }

        /// <summary>
        /// Flag to indicate the camera will move to the next position.
        /// </summary>
        public bool IsAutoRotate
        {
            get { return isAutoRotate; }
            set
            {
                if (IsAutoRotate != value)
                {
                    isAutoRotate = value;
                    OnPropertyChanged("IsAutoRotate");
                }
            }
        }

        public double Zoom
        {
            get { return zoom; }
            set
            {
                double current = Zoom;
                var newValue = value;
                // Zoom is stored as given, without a range check; the default is 100.
                if (current != newValue)
                {
                    zoom = newValue;
                    OnPropertyChanged("Zoom");
                }
            }
        }

        public double ProjectionAngle
        {
            get { return projectionAngle; }
            set
            {
                var current = ProjectionAngle;
                var newValue = value;
                if (current != newValue)
                {
                    projectionAngle = newValue;
                    OnPropertyChanged("ProjectionAngle");
                }
            }
        }

        public double ProjectionScaleZ
        {
            get { return projectionScaleZ; }
            set
            {
                var current = ProjectionScaleZ;
                var newValue = value;
                // Negative scales become 0, for example -20 is stored as 0.
                newValue = Math.Max(0, newValue);
                if (current != newValue)
                {
                    projectionScaleZ = newValue;
                    OnPropertyChanged("ProjectionScaleZ");
                }
            }
        }

        /// <summary>
        /// Gets the image bounds.
        /// </summary>
        /// <value>The image bounds.</value>
        internal SubsetBounds ImageBounds
        {
            get { return imageBounds; }
            set
            {
                var current = ImageBounds;
                var newValue = value;

                // Only a new reference counts as a change; the same object with edited contents is
                // not passed on again.
                if (ReferenceEquals(current, newValue))
                {
                    return;
                }

                imageBounds = newValue;
                // The series position list gets the same bounds object.
                Series.PositionList.ImageBounds = value;

                // A clone of Bounds is a new reference, so the Bounds setter runs in full and
                // clips the current bounds to the new ImageBounds; this is why imageBounds is
                // stored before this step. It only happens when Matches reports that the new image
                // bounds differ from the old.
                if (Bounds != null && newValue != null && !newValue.Matches(current))
                {
                    Bounds = Bounds.Clone();
                }

                // Announces the names SupportedFeatures and FastFeatures, not ImageBounds.
                OnPropertyChanged("SupportedFeatures");
                OnPropertyChanged("FastFeatures");
            }
        }
        #endregion

        #region Public Methods

        public void Reset(object feature)
        {
            // Takes either a Render3dFeatures value or any object whose text
            // Render3dExtensions.ParseFeatures reads; feature must not be null, because the
            // non-enum path calls ToString on it.
            var features = feature is Render3dFeatures ? (Render3dFeatures)feature : Render3dExtensions.ParseFeatures(feature.ToString());

            // Only the Projection flag has an effect here; it restores the field defaults of 45
            // and 100 and leaves Zoom as it is.
            if ((features & Render3dFeatures.Projection) == Render3dFeatures.Projection)
            {
                ProjectionAngle = 45;
                ProjectionScaleZ = 100;
            }
        }

        /// <summary>
        /// Reset settings to default
        /// </summary>
        public void ResetAll()
        {
            Reset(Render3dFeatures.All);
        }
        #endregion

        #region IXmlSerializable Members

        /// <summary>
        /// Do not implement
        /// </summary>
        /// <returns></returns>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the xml data.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The qualified name is kept so the child loop can recognise this element's end tag;
            // the reader must already be on the start tag, because the name is taken before
            // IsStartElement moves to content.
            string oldName = reader.Name;
            if (!reader.IsStartElement(XmlElementName, XmlNamespace))
            {
                throw new ArgumentException("Not a Image2_5dSeriesSetting: " + reader.BaseURI);
            }

            // Attributes are matched by local name only, and unknown ones are skipped.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "IsAutoRotate":
                        // XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws
                        // FormatException for anything else.
                        IsAutoRotate = XmlConvert.ToBoolean(reader.Value);
                        break;

                    case "RenderMode":
                        // RenderMode is parsed into a discarded value and so has no effect.
                        Render3dMode _;
                        Enum.TryParse(reader.Value, out _);
                        break;
                }
            }

            // add attribute support as well...
            if (reader.NodeType == XmlNodeType.Attribute)
            {
                // Back on the element, so that IsEmptyElement below reports on the element and not
                // on an attribute.
                reader.MoveToElement();
            }

            // A self-closing element has no children; one Read moves past it and nothing else
            // changes.
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            reader.Read();
            reader.MoveToContent();
            // Walks the child nodes until the end tag with the saved name comes up or the input
            // ends.
            while (reader.Name != oldName && !reader.EOF)
            {
                // Elements from other namespaces and non-element nodes are stepped over one node
                // at a time.
                if (reader.IsStartElement() && reader.NamespaceURI == XmlNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "DepthCoding":
                        case "Background":
                            // Ignore
                            reader.Read();
                            break;

                        case "Bounds":
                            // Starts from a copy of the current bounds, or from new bounds when
                            // none are set, and assigns through the setter so the result is
                            // clipped to ImageBounds.
                            var boundsIn = Bounds != null ? Bounds.Clone() : new SubsetBounds();
                            boundsIn.ReadXmlContent(reader);
                            Bounds = boundsIn;
                            break;

                        case "Rotation":
                            // Ignore
                            var rotation = new Render3dRotation();
                            rotation.ReadXml(reader);
                            break;

                        case "Projection":
                            ReadProjection(reader);
                            break;

                        case "Precision":
                            // Ignore
                            var precisionIn = new Render3dPrecision();
                            precisionIn.ReadXml(reader);
                            break;

                        default:
                            // Unknown elements, such as the Clipping element that WriteXml emits,
                            // are stepped over the same way.
                            reader.Read();
                            break;
                    }
                }
                else
                {
                    reader.Read();
                }
                reader.MoveToContent();
            }

            // Consumes this element's end tag, leaving the reader on the node after it.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the xml.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Written as an attribute of the element the caller has already opened, so it must
            // come before any child element is started; WriteElement opens that element before
            // calling here.
            writer.WriteAttributeString("IsAutoRotate", XmlConvert.ToString(IsAutoRotate));

            // Bounds...
            if (Bounds != null)
            {
                writer.WriteStartElement("Bounds", XmlNamespace);

                // Each range becomes a pair of attributes named after its dimension; a dimension
                // named X with start 10 and size 100 would give StartX="10" and SizeX="100".
                foreach (ImageDimensionRange range in Bounds)
                {
                    var name = range.Dimension.ToString();
                    writer.WriteAttributeString("Start" + name, XmlConvert.ToString(range.Start));
                    writer.WriteAttributeString("Size" + name, XmlConvert.ToString(range.Size));
                }

                writer.WriteEndElement();
            }

            // ReadProjection reads these three attributes back.
            writer.WriteStartElement("Projection", XmlNamespace);
            writer.WriteAttributeString("Angle", XmlConvert.ToString(ProjectionAngle));
            writer.WriteAttributeString("ScaleZ", XmlConvert.ToString(ProjectionScaleZ));
            writer.WriteAttributeString("Zoom", XmlConvert.ToString(Zoom));
            writer.WriteEndElement();

            // Clipping and DepthCoding are written empty and are skipped on reading.
            writer.WriteStartElement("Clipping", XmlNamespace);
            writer.WriteEndElement();

            writer.WriteStartElement("DepthCoding", XmlNamespace);
            writer.WriteEndElement();

            writer.WriteStartElement("Background", XmlNamespace);
            // The background distance is written, but ReadXml skips the Background element, so
            // this value is not read back.
            writer.WriteAttributeString("Distance", XmlConvert.ToString(backgroundDistance));
            writer.WriteEndElement();
        }

        public void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // Wraps the content in the root element that ReadXml checks for.
            writer.WriteStartElement(XmlElementName, XmlNamespace);

            WriteXml(writer);

            writer.WriteEndElement();
        }
        #endregion

        public void LoadFromXml(IXStorage st)
        {
            // The storage element is passed on as an XElement, or as null when it is some other
            // type.
            Render3dExtensions.ReadFromElement(this, st.StorageElement as XElement);
        }

        public void SaveToXml(IXStorage st)
        {
            Render3dExtensions.WriteToElement(this, st.StorageElement as XElement);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            var sb = new StringBuilder();

            // Zoom defaults to 100, so a default instance yields an empty string; any other zoom
            // gives "/Zoom 150 %" with a non-breaking space before the sign.
            if (Zoom != 100)
            {
                sb.AppendFormat("/Zoom {0:F0}\u00A0%", Zoom);
            }
            return sb.ToString();
        }


        #region ICloneable

        public object Clone()
        {
            var result = new Image2_5dSeriesSetting();
            // Copies through XML, so only the values ReadXml takes back (IsAutoRotate, Bounds and
            // the projection angle, z scale and zoom) come across, and everything else in the copy
            // keeps its constructor value.
            var doc = new XDocument();
            using (var writer = doc.CreateWriter())
            {
                this.WriteElement(writer);
                // The writer is flushed and closed before the document is read, so the reader sees
                // the complete element.
                writer.Flush();
            }
            using (var reader = doc.CreateReader())
            {
                // Moves from the initial state onto the root element, which ReadXml needs before
                // it saves the element name.
                reader.MoveToContent();
                result.ReadXml(reader);
            }
            return result;
        }

        #endregion

        private void ReadProjection(XmlReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                // Every attribute of Projection is converted to a double before its name is
                // checked, so any non-numeric attribute there throws FormatException; the values
                // go through the setters, so ScaleZ is still clamped at 0.
                var value = XmlConvert.ToDouble(reader.Value);
                switch (reader.LocalName)
                {
                    case "Angle":
                        ProjectionAngle = value;
                        break;
                    case "ScaleZ":
                        ProjectionScaleZ = value;
                        break;
                    case "Zoom":
                        Zoom = value;
                        break;
                }
            }
            Render3dExtensions.LeaveElement(reader);
        }
    }
}
