/*
 * Keeps every setting of an interactive 3D view in one change-notifying object and turns them into
 * XML and back. Property setters coerce or clamp their input, raise PropertyChanged, and pass some
 * changes on. The render mode is pushed into the clipping planes, series and channel settings, and
 * it decides which option panels are visible. Rotation and zoom are copied into whichever end of
 * the start/stop series is selected, and that series pushes its own edits back through a weak
 * listener. WriteXml writes attributes first and then child elements in a fixed order, while
 * ReadXml dispatches child elements by local name. Clone copies the channel list and then
 * round-trips everything else through an in-memory XML document.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using Zenlelio.Micro;
using System.Runtime.Serialization;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;
using CyriTix.View;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// ReadXml and WriteXml work inside an element that the caller opens and closes, as
    /// XmlSerializer expects, while WriteElement writes its own root element around the same
    /// content.
    /// </summary>
    [DataContract]
    [XmlRoot(Namespace = XmlNamespace, ElementName = XmlElementName)]
    public class Render3dSettings : LightweightViewModelBase, IXmlSerializableElement, IXmlSerializable, IXPersistable, ICloneable
    {
        #region Fields

        /// <summary>
        /// Every element is written in this namespace, and ReadElement skips any child element in
        /// another namespace, so this string has to match between writer and reader.
        /// </summary>
        public const string XmlNamespace = "http://www.zenlelio.example/micro/imaging/view/3D/2011";
        public const string XmlElementName = "Render3dSettings";
        /// <summary>
        /// Several XML names here also serve as PropertyChanged names (Zoom, IsAutoRotate, Bounds,
        /// Background, IsShadowVisible, FlightSpeed), so renaming the XML name or the property
        /// alone breaks either bindings or the file format.
        /// </summary>
        public const string ZoomXmlAttributeName = "Zoom";
        private const string RenderModeXmlAttributeName = "RenderMode";
        private const string IsAutoRotateXmlAttributeName = "IsAutoRotate";
        private const string DistanceXmlAttributeName = "Distance";
        private const string RoughnessXmlAttributeName = "Roughness";
        private const string IsShadowVisibleXmlAttributeName = "IsShadowVisible";
        private const string DepthCodingXmlElementName = "DepthCoding";
        private const string BoundsXmlElementName = "Bounds";
        private const string BackgroundXmlElementName = "Background";
        private const string BackgroundColorXmlElementName = "Color";
        private const string FlightSpeedXmlElementeName = "FlightSpeed";

        /// <summary>
        /// Kept in a field so the listener lives as long as this object, because
        /// PropertyChangedEventManager holds its listeners only weakly and a listener held nowhere
        /// else could be collected.
        /// </summary>
        private readonly WeakEventListener<PropertyChangedEventArgs> startStopSeriesListener;
        private readonly Render3dClippingCollection clipping = new Render3dClippingCollection();
        private readonly Render3dAxisStyle axisStyle = new Render3dAxisStyle();
        private readonly Render3dProjection projection = new Render3dProjection();
        private readonly Render3dLighting lighting = new Render3dLighting();
        private readonly Render3dChannelSettingCollection channelSettings = new Render3dChannelSettingCollection();
        private readonly Render3dSeriesCollection series = new Render3dSeriesCollection();
        /// <summary>
        /// The dictionary is created only when a color is first stored; readers check
        /// IsValueCreated before touching Value, so lookups never create it, and a missing key
        /// falls back to the family default color.
        /// </summary>
        private readonly Lazy<Dictionary<Render3dMode, Color>> background = new Lazy<Dictionary<Render3dMode, Color>>();
        private readonly Render3dRendererConfiguration config = new Render3dRendererConfiguration();
        /// <summary>
        /// Remembers, for each general mode (submode bits cleared), the last submode chosen, so
        /// returning to a general mode restores that submode; CoerceSelectedRenderMode reads and
        /// fills it.
        /// </summary>
        private readonly Lazy<Dictionary<Render3dMode, Render3dMode>> renderSubModes = new Lazy<Dictionary<Render3dMode, Render3dMode>>();

        private Render3dRotation rotation;
        private Render3dMode selectedRenderMode = Render3dMode.MaximumIntensityGPU;
        private bool isAutoRotate;
        /// <summary>
        /// Zoom and FlightSpeed start at 100, and Reset puts FlightSpeed back to 100 together with
        /// the renderer configuration.
        /// </summary>
        private double zoom = 100;
        private double flightSpeed = 100;
        private bool isDepthCodingEnabled;
        private Render3dScaleBar depthCodingScaleBar = Render3dScaleBar.Horizontal;
        private Render3dPrecision precision;
        /// <summary>
        /// The raw user choice; IsShadowVisible returns it only when the mode supports both Shadow
        /// and BackgroundSwitch.
        /// </summary>
        private bool isShadowVisible = true;
        private double backgroundDistance = 100;
        private double shadowRoughness;
        private ViewOperationModes mouseMode;
        private bool isScalingQuantitative = true;
        private ObjectNamespaceDictionary optionsVisibilities;
        private SubsetBounds imageBounds;
        /// <summary>
        /// Never null: the Bounds setter rejects null and always stores its own clipped copy.
        /// </summary>
        private SubsetBounds bounds = new SubsetBounds();
        private Render3dMeasurementTool measurementTool;

        #endregion

        #region Construction

        /// <summary>
        /// The constructor first stamps the mode on the clipping planes, then registers the series
        /// listener, then pushes the initial mode everywhere. It calls the non-virtual Core method,
        /// so no derived override runs from the constructor.
        /// </summary>
        public Render3dSettings()
        {
            foreach (var clip in Clipping)
            {
                clip.RenderMode = SelectedRenderMode;
            }

            startStopSeriesListener = new WeakEventListener<PropertyChangedEventArgs>(OnStartStopSeriesPropertyChanged);
            // An empty property name subscribes to every property change of the start/stop series;
            // OnStartStopSeriesPropertyChanged filters them itself.
            PropertyChangedEventManager.AddListener(Series.StartStop, startStopSeriesListener, string.Empty);

            OnSelectedRenderModeChangedCore(SelectedRenderMode);
        }

        #endregion

        #region Properties

        [NotNull]
        public Render3dRendererConfiguration RendererConfiguration
        {
            get { return config; }
        }

        [NotNull]
        public SubsetBounds Bounds
        {
            get { return bounds; }
            // The setter stores a clone intersected with ImageBounds when that is known, so later
            // edits to the caller's object never reach this one, and it notifies only when the
            // result differs.
            set
            {
                var oldValue = Bounds;
                var newValue = value;
                if (newValue == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Clone before Intersect so the caller's instance is not narrowed in place.
                newValue = newValue.Clone();

                if (ImageBounds != null)
                {
                    newValue.Intersect(ImageBounds);
                }

                // Matches compares ranges rather than references, so assigning an equal range
                // raises no PropertyChanged.
                if (!newValue.Matches(oldValue))
                {
                    bounds = newValue;
                    OnPropertyChanged(BoundsXmlElementName);
                }
            }
        }

        public Render3dMode SelectedRenderMode
        {
            get { return selectedRenderMode; }
            // The equality check runs before coercion. Example: with submode S of mode G active,
            // assigning G alone passes the check, coercion maps it back to S, and the
            // notifications are still raised even though the stored value is unchanged.
            set
            {
                var oldValue = selectedRenderMode;
                var newValue = value;
                if (oldValue == newValue)
                {
                    return;
                }

                // Coerce new value.
                newValue = CoerceSelectedRenderMode(newValue);

                selectedRenderMode = newValue;
                OnSelectedRenderModeChanged(oldValue, newValue);
                // An empty name tells WPF bindings that every property changed, because
                // SupportedFeatures, Background, IsShadowVisible and IsDepthCodingEnabled all
                // depend on the mode.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Computed on each read from the mode and ImageBounds; without quantitative scaling, depth
        /// coding and precision are removed. There is no backing field, so IsScalingQuantitative
        /// and ImageBounds announce this name themselves.
        /// </summary>
        public Render3dFeatures SupportedFeatures
        {
            get
            {
                var features = SelectedRenderMode.GetSupportedFeatures(ImageBounds);
                if (!IsScalingQuantitative)
                {
                    features &= ~Render3dFeatures.DepthCoding;
                    features &= ~Render3dFeatures.VariablePrecision;
                }
                return features;
            }
        }

        public Render3dFeatures FastFeatures
        {
            get { return SelectedRenderMode.GetFastFeatures(ImageBounds); }
        }

        [NotNull]
        public Render3dChannelSettingCollection ChannelSettings
        {
            get { return channelSettings; }
        }

        [NotNull]
        public Render3dSeriesCollection Series
        {
            get { return series; }
        }

        public Render3dRotation Rotation
        {
            get { return rotation; }
            set
            {
                // OnRotationChanged copies the value into the selected series end, the series then
                // reports its change, and the handler assigns the same value back here, where this
                // inequality check ends the loop.
                if (rotation != value)
                {
                    rotation = value;
                    OnRotationChanged();
                    OnPropertyChanged("Rotation");
                }
            }
        }

        public bool IsAutoRotate
        {
            get { return isAutoRotate; }
            set
            {
                if (IsAutoRotate != value)
                {
                    isAutoRotate = value;
                    OnPropertyChanged(IsAutoRotateXmlAttributeName);
                }
            }
        }

        public double Zoom
        {
            get { return zoom; }
            set
            {
                var oldValue = this.Zoom;
                var newValue = value;
                // Zoom follows the same round trip as Rotation through the start/stop series, and
                // this check stops it.
                if (oldValue != newValue)
                {
                    zoom = newValue;

                    OnZoomChanged();

                    OnPropertyChanged(ZoomXmlAttributeName);
                }
            }
        }

        public double FlightSpeed
        {
            get { return flightSpeed; }
            set
            {
                var oldValue = this.FlightSpeed;
                var newValue = value;
                // The range check runs only for a differing value, so assigning the current speed
                // never throws. Zero or a negative value throws ArgumentOutOfRangeException, which
                // ReadFlightSpeed lets escape.
                if (oldValue != newValue)
                {
                    if (value <= 0)
                    {
                        throw new ArgumentOutOfRangeException("value");
                    }

                    flightSpeed = newValue;

                    OnPropertyChanged(FlightSpeedXmlElementeName);
                }
            }
        }

        [NotNull]
        public Render3dClippingCollection Clipping
        {
            get { return clipping; }
        }

        public bool IsDepthCodingEnabled
        {
            // The getter masks the stored flag with the DepthCoding feature, so the flag reads
            // false in modes without that feature while the stored choice survives a mode switch.
            get { return isDepthCodingEnabled && SupportedFeatures.HasFlag(Render3dFeatures.DepthCoding); }
            set
            {
                // This compares with the masked value. In a mode without depth coding, assigning
                // false stores nothing, and assigning true stores true but still reads false.
                if (IsDepthCodingEnabled != value)
                {
                    isDepthCodingEnabled = value;
                    OnPropertyChanged("IsDepthCodingEnabled");
                }
            }
        }

        public Render3dScaleBar DepthCodingScaleBar
        {
            get { return depthCodingScaleBar; }
            set
            {
                var oldValue = DepthCodingScaleBar;
                var newValue = value;
                if (newValue != oldValue)
                {
                    depthCodingScaleBar = newValue;
                    OnPropertyChanged("DepthCodingScaleBar");
                }
            }
        }

        [NotNull]
        public Render3dAxisStyle AxisStyle
        {
            get { return axisStyle; }
        }

        [NotNull]
        public Render3dProjection Projection
        {
            get { return projection; }
        }

        [NotNull]
        public Render3dLighting Lighting
        {
            get { return lighting; }
        }

        public Render3dPrecision Precision
        {
            get { return precision; }
            set
            {
                if (!precision.Equals(value))
                {
                    precision = value;
                    OnPropertyChanged("Precision");
                }
            }
        }

        /// <summary>
        /// MeasurementTool and MouseMode drive each other. Choosing a tool switches to DefaultView,
        /// clearing the tool moves DefaultView to MouseOperation, and entering DefaultView without
        /// a tool picks Line. The inequality checks in both setters end the recursion.
        /// </summary>
        public Render3dMeasurementTool MeasurementTool
        {
            get { return measurementTool; }
            set
            {
                var oldValue = MeasurementTool;
                var newValue = value;

                if (oldValue != newValue)
                {
                    measurementTool = newValue;

                    OnMeasurementToolChanged(newValue);
                    OnPropertyChanged("MeasurementTool");
                }
            }
        }

        public Color Background
        {
            // All modes of one family share a color: both the getter and the setter go through the
            // family of the current mode.
            get { return GetBackgroundColor(SelectedRenderMode); }
            set
            {
                var oldValue = Background;
                var newValue = value;
                if (oldValue != newValue)
                {
                    background.Value[SelectedRenderMode.GetFamily()] = newValue;
                    OnPropertyChanged(BackgroundXmlElementName);
                }
            }
        }

        public bool IsShadowVisible
        {
            // Modes without Shadow always read false, and modes with Shadow but no
            // BackgroundSwitch always read true; only with both features does the stored choice
            // apply.
            get
            {
                var result = false;
                var features = SupportedFeatures;
                if (features.HasFlag(Render3dFeatures.Shadow))
                {
                    result = true;
                    if (features.HasFlag(Render3dFeatures.BackgroundSwitch))
                    {
                        return isShadowVisible;
                    }
                }

                return result;
            }
            set
            {
                var oldValue = IsShadowVisible;
                var newValue = value;
                // This compares with the effective value. Where the value is forced, assigning the
                // forced value stores nothing, and assigning the other value stores it without
                // changing what is read.
                if (oldValue != value)
                {
                    isShadowVisible = newValue;
                    OnPropertyChanged(IsShadowVisibleXmlAttributeName);
                }
            }
        }

        public double BackgroundDistance
        {
            get { return backgroundDistance; }
            set
            {
                var oldValue = BackgroundDistance;
                // Negative input becomes 0 before the comparison; for example, -5 becomes 0, and
                // if the distance already is 0 no event fires.
                var newValue = Math.Max(0, value);
                if (oldValue != newValue)
                {
                    backgroundDistance = newValue;
                    OnPropertyChanged("BackgroundDistance");
                }
            }
        }

        public double SurfaceRoughness
        {
            get { return shadowRoughness; }
            set
            {
                var oldValue = SurfaceRoughness;
                var newValue = value;
                // Clamped to 0..100 before the comparison, so 150 becomes 100 and -3 becomes 0.
                newValue = Math.Min(100, Math.Max(0, newValue));
                if (oldValue != newValue)
                {
                    shadowRoughness = newValue;
                    OnPropertyChanged("SurfaceRoughness");
                }
            }
        }

        public ViewOperationModes MouseMode
        {
            get { return mouseMode; }
            set
            {
                var oldValue = MouseMode;
                var newValue = value;
                if (oldValue != newValue)
                {
                    mouseMode = newValue;
                    OnMouseModeChanged(oldValue, newValue);
                    OnPropertyChanged("MouseMode");
                }
            }
        }

        public bool IsScalingQuantitative
        {
            get { return isScalingQuantitative; }
            set
            {
                var oldValue = IsScalingQuantitative;
                var newValue = value;
                if (oldValue != newValue)
                {
                    isScalingQuantitative = newValue;
                    // AxisStyle keeps its own copy of the feature set, so that copy is refreshed
                    // here before SupportedFeatures is announced.
                    AxisStyle.SupportedFeatures = SupportedFeatures;
                    OnPropertyChanged("SupportedFeatures");
                }
            }
        }

        [CanBeNull]
        public ObjectNamespaceDictionary OptionsVisibilities
        {
            get { return optionsVisibilities; }
            set
            {
                optionsVisibilities = value;
                // Any assignment, even of the same dictionary or null, re-runs the mode-change
                // hook with None as the old value, so panel visibilities for the current mode are
                // registered at once.
                OnSelectedRenderModeChanged(Render3dMode.None, SelectedRenderMode);
            }
        }

        [CanBeNull]
        public SubsetBounds ImageBounds
        {
            get { return imageBounds; }
            set
            {
                var oldValue = imageBounds;
                var newValue = value;
                // This is a reference comparison, so a new instance with equal ranges still counts
                // as a change and is forwarded to the series position list.
                if (!ReferenceEquals(oldValue, newValue))
                {
                    imageBounds = newValue;
                    Series.PositionList.ImageBounds = newValue;

                    if (newValue != null && !newValue.Matches(oldValue))
                    {
                        // Assigning a clone of the current Bounds runs the Bounds setter again,
                        // which intersects it with the new image bounds; this is skipped when the
                        // new bounds are null or match the old ones.
                        Bounds = Bounds.Clone();
                    }

                    // Both feature sets depend on ImageBounds, so both are announced.
                    OnPropertyChanged("SupportedFeatures");
                    OnPropertyChanged("FastFeatures");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the specified flag of <see cref="Render3dFeatures"/> and returns whether it is supported and fast (true) or supported and slow (false).
        /// If not supported at all, then false ist returned. There is no boolean flag to see if the feature is supported at all.
        /// </summary>
        public bool IsFast(Render3dFeatures feature)
        {
            // This works bit by bit. With feature = A|B, where A is supported and fast and B is
            // supported but slow, supportedFeature is A|B and fastFeature is A, so the result is
            // false. The result is true only when every requested supported bit is also fast.
            var supportedFeature = feature & SupportedFeatures;
            var fastFeature = feature & FastFeatures;

            return fastFeature != 0 && fastFeature == supportedFeature;
        }

        public void Reset(object feature)
        {
            // Accepts a Render3dFeatures value or anything whose ToString parses to features, such
            // as a command parameter string. Only Projection and RendererConfiguration are acted
            // on; other flags are ignored.
            var flags = feature is Render3dFeatures ? (Render3dFeatures)feature : Render3dExtensions.ParseFeatures(feature.ToString());

            if (flags.HasFlag(Render3dFeatures.Projection))
            {
                Projection.ResetAll();
            }

            // This test fires when any bit of RendererConfiguration is set, while the HasFlag
            // above needs every bit of Projection.
            if ((flags & Render3dFeatures.RendererConfiguration) != 0)
            {
                RendererConfiguration.ResetAll();
                FlightSpeed = 100;
            }
        }

        public void ResetAll()
        {
            Reset(Render3dFeatures.All);
        }

        public void ResetBasicFeatures(object parameter)
        {
            // Brightness is always reset. Transparency is reset only when the parameter is a
            // channel setting, so any other parameter, null included, resets only brightness.
            Lighting.Brightness = 100;

            var channelSetting = parameter as Render3dChannelSetting;
            if (channelSetting != null)
            {
                channelSetting.Reset("Transparency");
            }
        }

        #endregion

        #region XML

        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            ReadXml(reader, false);
        }

        public void ReadXml(XmlReader reader, bool existingChannelsOnly)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // The reader must already be on this class's start element in its namespace; Clone
            // moves to content first to satisfy this.
            if (!reader.IsStartElement(XmlElementName, XmlNamespace))
                throw new ArgumentException("Not a Render3dSettings: " + reader.BaseURI);

            // Attributes, including RenderMode, are applied before any child element.
            // Feature-dependent setters such as IsDepthCodingEnabled and IsShadowVisible therefore
            // compare against the loaded mode. Values go through the property setters, so they are
            // coerced and raise notifications.
            reader.ReadAttributes(ReadAttribute);
            // existingChannelsOnly is passed to ChannelSettings.ReadXml; every other element
            // ignores it.
            reader.ReadChildElements(r => ReadElement(r, existingChannelsOnly));
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteAttributeString(RenderModeXmlAttributeName, SelectedRenderMode.ToString());
            writer.WriteAttributeString(IsAutoRotateXmlAttributeName, XmlConvert.ToString(IsAutoRotate));

            writer.WriteStartElement(BoundsXmlElementName, XmlNamespace);
            // Each range becomes two attributes named after its dimension; a dimension named X
            // would give StartX and SizeX.
            foreach (var range in Bounds)
            {
                var dimName = range.Dimension.ToString();

                writer.WriteAttributeString("Start" + dimName, XmlConvert.ToString(range.Start));
                writer.WriteAttributeString("Size" + dimName, XmlConvert.ToString(range.Size));
            }
            writer.WriteEndElement();

            RendererConfiguration.WriteElement(writer);
            ChannelSettings.WriteElement(writer);
            Rotation.WriteElement(writer);

            writer.WriteElementString(FlightSpeedXmlElementeName, XmlNamespace, XmlConvert.ToString(FlightSpeed));

            // Zoom is written as an attribute of the Projection element, and ReadProjection reads
            // it before handing the element to the projection.
            writer.WriteStartElement("Projection", XmlNamespace);
            writer.WriteAttributeString(ZoomXmlAttributeName, XmlConvert.ToString(Zoom));
            projection.WriteXml(writer);
            writer.WriteEndElement();

            Clipping.WriteElement(writer);

            writer.WriteStartElement(DepthCodingXmlElementName, XmlNamespace);
            // This writes the masked value, so a choice made in a mode without depth coding is
            // saved as false.
            writer.WriteAttributeString("IsEnabled", XmlConvert.ToString(IsDepthCodingEnabled));
            writer.WriteAttributeString("ScaleBar", DepthCodingScaleBar.ToString());
            writer.WriteEndElement();

            AxisStyle.WriteElement(writer);
            Lighting.WriteElement(writer);
            Precision.WriteElement(writer);

            writer.WriteStartElement(BackgroundXmlElementName, XmlNamespace);
            // IsShadowVisible is written as the effective value for the current mode, while the
            // distance comes straight from its field.
            writer.WriteAttributeString(IsShadowVisibleXmlAttributeName, XmlConvert.ToString(IsShadowVisible));
            writer.WriteAttributeString(DistanceXmlAttributeName, XmlConvert.ToString(backgroundDistance));
            writer.WriteAttributeString(RoughnessXmlAttributeName, XmlConvert.ToString(SurfaceRoughness));

            {
                var converter = new ColorConverter();
                // One Color element per general mode: None and every value carrying a Submode bit
                // are skipped. A mode with no stored color writes its family default, and modes of
                // the same family write the same color.
                var modes = ((Render3dMode[])Enum.GetValues(typeof(Render3dMode))).Where(mode => mode != Render3dMode.None && (mode & Render3dMode.Submode) == 0);
                foreach (var mode in modes)
                {
                    writer.WriteStartElement(BackgroundColorXmlElementName, XmlNamespace);

                    writer.WriteAttributeString(RenderModeXmlAttributeName, mode.ToString());

                    // The invariant string form makes the file read back the same under any
                    // culture; ReadBackgroundColor parses it with ConvertFromInvariantString.
                    writer.WriteString(converter.ConvertToInvariantString(GetBackgroundColor(mode)));

                    writer.WriteEndElement();
                }

                // Closes the Background element opened before the attributes.
                writer.WriteEndElement();
            }
        }

        #endregion

        public void WriteElement(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartElement(XmlElementName, XmlNamespace);
            WriteXml(writer);
            writer.WriteEndElement();
        }

        public void LoadFromXml(IXStorage st)
        {
            // The storage element is cast with as, so a storage element that is not an XElement is
            // passed on as null.
            this.ReadFromElement(st.StorageElement as XElement);
        }

        public void SaveToXml(IXStorage st)
        {
            this.WriteToElement(st.StorageElement as XElement);
        }

        #endregion

        /// <summary>
        /// Builds a slash-separated label from the general mode name, the zoom, each non-zero
        /// rotation angle and the channel names, with a no-break space before each unit.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder(((SelectedRenderMode & ~Render3dMode.Submode)).ToString());
            if (Zoom != 100)
            {
                builder.AppendFormat("/Zoom {0:F0}\u00A0%", Zoom);
            }

            if (Rotation.AngleX != 0)
            {
                builder.AppendFormat("/x {0:F0}\u00A0°", Rotation.AngleX);
            }

            if (Rotation.AngleY != 0)
            {
                builder.AppendFormat("/y {0:F0}\u00A0°", Rotation.AngleY);
            }

            if (Rotation.AngleZ != 0)
            {
                builder.AppendFormat("/z {0:F0}\u00A0°", Rotation.AngleZ);
            }

            foreach (var channel in ChannelSettings)
            {
                // Whitespace and the listed separators and brackets are removed from channel
                // names, so a channel named "GFP / 488" contributes "GFP488".
                builder.Append("/" + Regex.Replace(channel.Channel.Name, @"[\s/\\,:;\+=<>\[\]\|]", string.Empty));
            }

            return builder.ToString();
        }

        /// <summary>
        /// The clone gets fresh channel settings for the same channels, and the XML round trip then
        /// fills them and every other written setting. ImageBounds, OptionsVisibilities, MouseMode,
        /// MeasurementTool and IsScalingQuantitative are not written, so the clone keeps its own
        /// defaults for them.
        /// </summary>
        public object Clone()
        {
            var result = new Render3dSettings();

            foreach (var setting in ChannelSettings)
            {
                result.ChannelSettings.Add(new Render3dChannelSetting(setting.Channel));
            }

            var doc = new XDocument();
            using (var writer = doc.CreateWriter())
            {
                WriteElement(writer);
                writer.Flush();
            }
            using (var reader = doc.CreateReader())
            {
                // Moves from the document node to the root element, which ReadXml checks by name
                // and namespace.
                reader.MoveToContent();
                result.ReadXml(reader);
            }
            return result;
        }

        #region Protected Methods

        public virtual void OnMouseModeChanged(ViewOperationModes oldValue, ViewOperationModes newValue)
        {
            if (newValue == ViewOperationModes.DefaultView)
            {
                if (MeasurementTool == Render3dMeasurementTool.None)
                {
                    // Default measurement mode is line
                    MeasurementTool = Render3dMeasurementTool.Line;
                }
            }
            else
            {
                // Clearing the tool calls OnMeasurementToolChanged, which does nothing more here
                // because MouseMode already holds the new value, which is not DefaultView.
                MeasurementTool = Render3dMeasurementTool.None;

                // ShiftBackface together with a front or back shadow mode switches the view to
                // ShadowAnyView.
                if (newValue == ViewOperationModes.ShiftBackface
                    && (SelectedRenderMode == Render3dMode.ShadowBack || SelectedRenderMode == Render3dMode.ShadowFront))
                {
                    SelectedRenderMode = Render3dMode.ShadowAnyView;
                }
            }
        }

        protected virtual void OnMeasurementToolChanged(Render3dMeasurementTool newValue)
        {
            if (newValue == Render3dMeasurementTool.None)
            {
                if (MouseMode == ViewOperationModes.DefaultView)
                {
                    MouseMode = ViewOperationModes.MouseOperation;
                }
            }
            else
            {
                MouseMode = ViewOperationModes.DefaultView;
            }
        }

        protected virtual Render3dMode CoerceSelectedRenderMode(Render3dMode baseValue)
        {
            // Splits the value into its general mode and the submode remembered for it, falling
            // back to the mode's default submode. A bare general mode becomes that submode, and an
            // explicit submode is kept and remembered. Example: choosing submode S2 of G stores S2
            // under G, so later choosing G alone yields S2 instead of G's default submode.
            var newValue = baseValue;
            var generalMode = baseValue & ~Render3dMode.Submode;
            var subMode = renderSubModes.IsValueCreated && renderSubModes.Value.ContainsKey(generalMode) ? renderSubModes.Value[generalMode] : generalMode.GetDefaultSubmode();

            if (generalMode == baseValue)
            {
                newValue = subMode;
            }
            else
            {
                if (newValue != subMode)
                {
                    // Writing through Value creates the dictionary on first use; the lookup above
                    // checks IsValueCreated first, so reading alone never creates it.
                    renderSubModes.Value[generalMode] = newValue;
                }
            }

            return newValue;
        }

        /// <summary>
        /// An overridable hook; the base version only pushes the new mode through the Core method.
        /// </summary>
        protected virtual void OnSelectedRenderModeChanged(Render3dMode oldValue, Render3dMode newValue)
        {
            OnSelectedRenderModeChangedCore(newValue);
        }

        protected virtual void OnRotationChanged()
        {
            // Whichever end of the start/stop series is selected receives the current rotation, so
            // editing the view edits that end.
            var startStopSeries = Series.StartStop;

            if (startStopSeries.IsStartSelected)
            {
                startStopSeries.RotationStart = Rotation;
            }
            else
            {
                startStopSeries.RotationStop = Rotation;
            }
        }

        protected virtual void OnZoomChanged()
        {
            var startStopSeries = Series.StartStop;

            if (startStopSeries.IsStartSelected)
            {
                startStopSeries.StartZoom = Zoom;
            }
            else
            {
                startStopSeries.StopZoom = Zoom;
            }
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Starts from a clone of the current bounds and overwrites start and size only for the
        /// dimensions present in the loaded bounds, so dimensions missing from the file keep their
        /// current range. The result is null only when both inputs are null.
        /// </summary>
        [CanBeNull]
        private static SubsetBounds MergeBounds(SubsetBounds oldBounds, SubsetBounds loadedBounds)
        {
            SubsetBounds newBounds;
            if (oldBounds == null)
            {
                newBounds = loadedBounds == null ? null : loadedBounds.Clone();
            }
            else
            {
                if (loadedBounds == null)
                {
                    newBounds = oldBounds.Clone();
                }
                else
                {
                    newBounds = oldBounds.Clone();

                    foreach (var range in loadedBounds)
                    {
                        newBounds.SetStart(range.Dimension, range.Start);
                        newBounds.SetSize(range.Dimension, range.Size);
                    }
                }
            }

            return newBounds;
        }

        #endregion

        #region XML Helper Methods

        private void ReadAttribute(string attribute, string value)
        {
            // Unknown attributes are ignored. A RenderMode that does not parse keeps the current
            // mode, while an IsAutoRotate that is not a valid XML boolean makes XmlConvert throw.
            switch (attribute)
            {
                case IsAutoRotateXmlAttributeName:
                    IsAutoRotate = XmlConvert.ToBoolean(value);
                    break;
                case RenderModeXmlAttributeName:
                    Render3dMode mode;
                    if (Enum.TryParse(value, out mode))
                    {
                        SelectedRenderMode = mode;
                    }
                    break;
            }
        }

        private void ReadElement(XmlReader reader, bool existingChannelsOnly)
        {
            // Each branch either consumes the current element or steps past the node. Elements
            // with unknown names and nodes from other namespaces are advanced by a single Read.
            if (reader.IsStartElement() && reader.NamespaceURI == XmlNamespace)
            {
                switch (reader.LocalName)
                {
                    case BoundsXmlElementName:
                        var loadedBounds = new SubsetBounds();
                        loadedBounds.ReadXmlContent(reader);
                        // An empty Bounds element leaves the current bounds untouched; otherwise
                        // the merged result still passes through the Bounds setter, which clips it
                        // to ImageBounds.
                        if (loadedBounds.Any())
                        {
                            var newBounds = MergeBounds(Bounds, loadedBounds);
                            if (newBounds != null)
                            {
                                Bounds = newBounds;
                            }
                        }
                        break;
                    case "ChannelSettings":
                        ChannelSettings.ReadXml(reader, existingChannelsOnly);
                        break;
                    // Rotation and Precision are read into new instances and then assigned, so
                    // their setters run and notify; the other sections are read in place into the
                    // existing objects.
                    case "Rotation":
                        var r = new Render3dRotation();
                        r.ReadXml(reader);
                        Rotation = r;
                        break;
                    case "Projection":
                        ReadProjection(reader);
                        break;
                    case "Clipping":
                        Clipping.ReadXml(reader);
                        break;
                    case DepthCodingXmlElementName:
                        ReadDepthCoding(reader);
                        break;
                    case "AxisStyle":
                        AxisStyle.ReadXml(reader);
                        break;
                    case "Lighting":
                        Lighting.ReadXml(reader);
                        break;
                    case "Precision":
                        var p = new Render3dPrecision();
                        p.ReadXml(reader);
                        Precision = p;
                        break;
                    case "RendererConfiguration":
                        RendererConfiguration.ReadXml(reader);
                        break;
                    case BackgroundXmlElementName:
                        ReadBackground(reader);
                        break;
                    case FlightSpeedXmlElementeName:
                        ReadFlightSpeed(reader);
                        break;
                    default:
                        reader.Read();
                        break;
                }
            }
            else
            {
                reader.Read();
            }
        }

        private void ReadFlightSpeed(XmlReader reader)
        {
            // An empty element is stepped over and the current speed is kept. Otherwise the text
            // is parsed in invariant form and must pass the setter's positive check.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                var content = reader.ReadElementString();
                FlightSpeed = XmlConvert.ToDouble(content);
            }
        }

        private void ReadBackground(XmlReader reader)
        {
            // Attributes are applied through their setters, so distance and roughness are clamped,
            // and IsShadowVisible compares against the effective value for the mode already
            // loaded.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case IsShadowVisibleXmlAttributeName:
                        IsShadowVisible = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case DistanceXmlAttributeName:
                        BackgroundDistance = XmlConvert.ToDouble(reader.Value);
                        break;
                    case RoughnessXmlAttributeName:
                        SurfaceRoughness = XmlConvert.ToDouble(reader.Value);
                        break;
                }
            }

            reader.ReadChildElements(ReadBackgroundColor);

            // Colors are stored straight into the dictionary and bypass the Background setter, so
            // this single notification covers them.
            OnPropertyChanged(BackgroundXmlElementName);
        }

        private void ReadBackgroundColor(XmlReader reader)
        {
            // The attribute is read before ReadElementContentAsString moves the reader past the
            // element.
            var renderMode = reader.GetAttribute(RenderModeXmlAttributeName);
            Render3dMode mode;
            // Elements with another name, a missing or unparsable mode, or a submode value are
            // stepped over with Read.
            if (reader.IsStartElement(BackgroundColorXmlElementName, XmlNamespace)
                && renderMode != null
                && Enum.TryParse(renderMode, out mode)
                && (mode & Render3dMode.Submode) == 0)
            {
                var converter = new ColorConverter();
                var value = reader.ReadElementContentAsString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var color = converter.ConvertFromInvariantString(value.Trim());
                    // A color equal to the one already returned is not stored, so loading default
                    // colors does not create the dictionary.
                    if (color is Color && (Color)color != GetBackgroundColor(mode))
                    {
                        background.Value[mode] = (Color)color;
                    }
                }
            }
            else
            {
                reader.Read();
            }
        }

        /// <summary>
        /// Looks up by family, and falls back to the family default color without creating the
        /// dictionary.
        /// </summary>
        private Color GetBackgroundColor(Render3dMode mode)
        {
            var family = mode.GetFamily();
            return background.IsValueCreated && background.Value.ContainsKey(family) ? background.Value[family] : family.GetDefaultColor();
        }

        private void ReadDepthCoding(XmlReader reader)
        {
            while (reader.MoveToNextAttribute())
            {
                Render3dScaleBar scaleBar;
                switch (reader.LocalName)
                {
                    case "IsEnabled":
                        // This goes through the masked setter. In a mode without depth coding, a
                        // loaded false does not overwrite a stored true, but a loaded true is
                        // stored.
                        IsDepthCodingEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case "ScaleBar":
                        // A ScaleBar value that does not parse keeps the current scale bar.
                        if (Enum.TryParse(reader.Value, out scaleBar))
                        {
                            DepthCodingScaleBar = scaleBar;
                        }
                        break;
                }
            }
            reader.LeaveElement();
        }

        private void ReadProjection(XmlReader reader)
        {
            // Zoom is taken from the Projection element's attribute first, because
            // projection.ReadXml then moves the reader on.
            var value = reader.GetAttribute(ZoomXmlAttributeName);
            if (value != null)
            {
                Zoom = XmlConvert.ToDouble(value);
            }

            projection.ReadXml(reader);
        }

        #endregion

        #region Event Handlers

        private void OnStartStopSeriesPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var startStopSeries = (Render3dStartStopSeries)sender;

            // A change of IsStartSelected, or an empty name meaning every property changed, copies
            // both rotation and zoom of the selected end. Any other name copies only the matching
            // property of that end, and edits to the unselected end are ignored.
            var commonPropertyChanged = args.PropertyName == "IsStartSelected" || string.IsNullOrWhiteSpace(args.PropertyName);
            if (startStopSeries.IsStartSelected)
            {
                if (commonPropertyChanged || args.PropertyName == "RotationStart")
                {
                    this.Rotation = startStopSeries.RotationStart;
                }
                if (commonPropertyChanged || args.PropertyName == "StartZoom")
                {
                    this.Zoom = startStopSeries.StartZoom;
                }
            }
            else
            {
                if (commonPropertyChanged || args.PropertyName == "RotationStop")
                {
                    this.Rotation = startStopSeries.RotationStop;
                }
                if (commonPropertyChanged || args.PropertyName == "StopZoom")
                {
                    this.Zoom = startStopSeries.StopZoom;
                }
            }
        }

        private void OnSelectedRenderModeChangedCore(Render3dMode newValue)
        {
            // The mode is pushed into every clipping plane, series and the channel settings before
            // the features are read.
            foreach (var clip in Clipping)
            {
                clip.RenderMode = newValue;
            }
            foreach (var serie in Series)
            {
                serie.RenderMode = newValue;
            }

            ChannelSettings.RenderMode = newValue;

            // Read after the new mode is stored, so the features reflect the new mode; when no
            // visibility dictionary is set, only the propagation above takes place.
            var superfeatures = SupportedFeatures;
            AxisStyle.SupportedFeatures = superfeatures;
            if (OptionsVisibilities != null)
            {
                OptionsVisibilities.RegisterDataContext("3DClipping", (superfeatures & Render3dFeatures.Clipping) == 0 ? Visibility.Collapsed : Visibility.Visible);
                OptionsVisibilities.RegisterDataContext("3DMeasurement", (superfeatures & Render3dFeatures.Measurement) == 0 ? Visibility.Collapsed : Visibility.Visible);
                OptionsVisibilities.RegisterDataContext("Graphics3D", (superfeatures & Render3dFeatures.Measurement) == 0 ? Visibility.Collapsed : Visibility.Visible);
                OptionsVisibilities.RegisterDataContext("3DSeries", (superfeatures & Render3dFeatures.Series) == 0 ? Visibility.Collapsed : Visibility.Visible);
                OptionsVisibilities.RegisterDataContext("3DRenderer", (superfeatures & Render3dFeatures.RendererConfiguration) == 0 ? Visibility.Collapsed : Visibility.Visible);
            }
        }

        #endregion
    }
}
