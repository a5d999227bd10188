/*
 * Holds the settings of one clipping plane in the 3D view and saves and loads them as attributes
 * of a single XML element. Boolean settings are packed as bit flags in one sbyte and read and
 * written through GetValue and SetValue, which raise change notifications only on real changes.
 * Transparency clipping and the two half-space visibilities are coupled both ways: changing a
 * half-space reapplies the rule in UpdateIsTransparencyClippingEnabled, and changing transparency
 * clipping in MaximumIntensity or Transparency mode adjusts the half-spaces. Border and fill
 * colours are stored only when set explicitly; otherwise the border follows a per-plane default
 * and the fill is derived from the border. RenderMode, set from inside the assembly, reapplies the
 * transparency rule through OnRenderModeChanged.
 */
using Zenlelio.Micro;
using System;
using System.Windows.Media;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CyriTix.View;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// The root name and namespace are the same ones WriteElement uses, so serializer output and
    /// manual writes produce the same element.
    /// </summary>
    [XmlRoot(ElementName = XmlElementName, Namespace = XmlNamespace)]
    public class Render3dClipping : LightweightViewModelBase, IXmlSerializableElement, IXmlSerializable
    {
        public const string XmlElementName = "ClippingPlane";

        private const string XmlNamespace = "http://www.vendor.example/micro/imaging/view/3D/2011";

        /// <summary>
        /// Each flag is a distinct power of two, so one bit can be tested or changed in state
        /// without touching the others.
        /// </summary>
        private const sbyte Active = 1;
        private const sbyte NegativeHalfspace = 2;
        private const sbyte PositiveHalfspace = 4;
        private const sbyte ShowBorder = 8;
        private const sbyte ClipTransparency = 16;

        private readonly ImagePlane plane;

        private double position;
        private double alpha;
        private double beta;
        private Color? border;
        private Color? fill;

        private Render3dMode renderMode;

        /// <summary>
        /// Starts with the border shown and transparency clipping on, while the plane is disabled
        /// and neither half-space is visible.
        /// </summary>
        private sbyte state = ShowBorder | ClipTransparency;
        private Render3dClipPlaneStyle style = Render3dClipPlaneStyle.Textured;

        public Render3dClipping(ImagePlane plane)
        {
            this.plane = plane;
        }

        /// <summary>
        /// The flags are set through the property setters, so each raises its notification, and the
        /// half-space setters apply the transparency rule against the default RenderMode.
        /// </summary>
        internal Render3dClipping(ImagePlane plane, bool isEnabled, bool isNegativeHalfspaceVisible, bool isPositiveHalfspaceVisible)
        {
            this.plane = plane;
            IsEnabled = isEnabled;
            IsNegativeHalfspaceVisible = isNegativeHalfspaceVisible;
            IsPositiveHalfspaceVisible = isPositiveHalfspaceVisible;
        }

        /// <summary>
        /// Per-plane default border colours are used while no border colour is stored; each is
        /// fully opaque since the first FromScRgb argument is alpha.
        /// </summary>
        public static Color BorderXy
        {
#pragma warning disable 1591
            get { return Color.FromScRgb(1f, 0f, 0f, 0.694f); }
#pragma warning restore 1591
        }

        public static Color BorderXz
        {
#pragma warning disable 1591
            get { return Color.FromScRgb(1f, 0f, 0.745f, 0f); }
#pragma warning restore 1591
        }

        public static Color BorderYz
        {
#pragma warning disable 1591
            get { return Color.FromScRgb(1f, 0.224f, 0f, 0f); }
#pragma warning restore 1591
        }

        public ImagePlane Plane
        {
            get { return plane; }
        }

        public double Position
        {
            get { return position; }
            set
            {
                double oldValue = position;
                double newValue = value;
                if (oldValue != newValue)
                {
                    position = value;
                    OnPropertyChanged("Position");
                }
            }
        }

        /// <summary>
        /// The angle is a plain number; the axis it turns about comes from FirstRotationAxis.
        /// </summary>
        public double FirstRotationAngle
        {
            get { return alpha; }
            set
            {
                double oldValue = alpha;
                double newValue = value;
                if (oldValue != newValue)
                {
                    alpha = value;
                    OnPropertyChanged("FirstRotationAngle");
                }
            }
        }

        public double SecondRotationAngle
        {
            get { return beta; }
            set
            {
                double oldValue = beta;
                double newValue = value;
                if (oldValue != newValue)
                {
                    beta = value;
                    OnPropertyChanged("SecondRotationAngle");
                }
            }
        }

        /// <summary>
        /// The axes follow from the plane: Xy gives X then Y, Xz gives X then Z, Yz gives Y then Z,
        /// so both axes always lie within the plane.
        /// </summary>
        public ImageDimension FirstRotationAxis
        {
            get
            {
                ImageDimension dimension;
                switch (Plane)
                {
                    case ImagePlane.XY:
                    case ImagePlane.XZ:
                        dimension = ImageDimension.X;
                        break;
                    case ImagePlane.YZ:
                        dimension = ImageDimension.Y;
                        break;
                    default:
                        throw new InvalidOperationException("Unknown ImagePlane");
                }

                return dimension;
            }
        }

        public ImageDimension SecondRotationAxis
        {
            get
            {
                ImageDimension dimension;

                switch (Plane)
                {
                    case ImagePlane.XY:
                        dimension = ImageDimension.Y;
                        break;
                    case ImagePlane.XZ:
                    case ImagePlane.YZ:
                        dimension = ImageDimension.Z;
                        break;
                    default:
                        throw new InvalidOperationException("Unknown ImagePlane");
                }

                return dimension;
            }
        }

        public bool IsBorderEnabled
        {
            get { return GetValue(ShowBorder); }
            set { SetValue(ShowBorder, "IsBorderEnabled", value); }
        }

        public Color Border
        {
            get
            {
                // With nothing stored, the border follows the plane's default colour.
                if (!border.HasValue)
                {
                    return GetDefaultBorderColor(plane);
                }

                return border.Value;
            }

            set
            {
                // The comparison uses the effective colour, so assigning the current default while
                // nothing is stored changes nothing and the border keeps following the default.
                Color oldValue = Border;
                Color newValue = value;
                if (oldValue != newValue)
                {
                    border = newValue;
                    OnPropertyChanged("Border");
                }
            }
        }

        public Color Fill
        {
            get
            {
                if (fill.HasValue)
                {
                    return fill.Value;
                }

                // otherwise map from border color
                Color td = Border;
                // Derived fill: alpha becomes 0.8 and each colour channel is scaled by 1.2, capped
                // at 1; a border ScB of 0.5 gives 0.6, while 0.9 gives 1.08, clamped to 1.
                td.ScA = 0.8f;
                td.ScB = Math.Min(1f, td.ScB * 1.2f);
                td.ScG = Math.Min(1f, td.ScG * 1.2f);
                td.ScR = Math.Min(1f, td.ScR * 1.2f);
                return td;
            }

            set
            {
                // Assigning the derived colour while nothing is stored leaves fill unset, so the
                // fill keeps following later border changes.
                Color oldValue = Fill;
                Color newValue = value;
                if (oldValue != newValue)
                {
                    fill = newValue;
                    OnPropertyChanged("Fill");
                }
            }
        }

        public Render3dClipPlaneStyle Style
        {
            get { return style; }
            set
            {
                Render3dClipPlaneStyle oldValue = Style;
                Render3dClipPlaneStyle newValue = value;
                if (newValue != oldValue)
                {
                    style = newValue;
                    OnPropertyChanged("Style");
                }
            }
        }

        public bool IsEnabled
        {
            get { return GetValue(Active); }
            set { SetValue(Active, "IsEnabled", value); }
        }

        public bool IsTransparencyClippingEnabled
        {
            get { return GetValue(ClipTransparency); }
            set
            {
                bool oldValue = IsTransparencyClippingEnabled;
                SetValue(ClipTransparency, "IsTransparencyClippingEnabled", value);
                // Half-spaces are adjusted only when the flag really changed and the base render
                // mode, with clipping flags masked off, is MaximumIntensity or Transparency;
                // enabling with both halves visible hides the negative half, and disabling shows
                // both.
                if (oldValue != IsTransparencyClippingEnabled)
                {
                    Render3dMode realRenderMode = RenderMode & ~Render3dMode.ClippingFlags;
                    if (realRenderMode == Render3dMode.MaximumIntensity || realRenderMode == Render3dMode.Transparency)
                    {
                        if (value)
                        {
                            if (IsNegativeHalfspaceVisible && IsPositiveHalfspaceVisible)
                            {
                                IsNegativeHalfspaceVisible = false;
                            }
                        }
                        else
                        {
                            // These half-space setters call UpdateIsTransparencyClippingEnabled,
                            // which may assign this property again; each setter returns early when
                            // nothing changes, so the re-entry stops once the flags agree.
                            IsPositiveHalfspaceVisible = true;
                            IsNegativeHalfspaceVisible = true;
                        }
                    }
                }
            }
        }

        public bool IsNegativeHalfspaceVisible
        {
            get { return GetValue(NegativeHalfspace); }
            set
            {
                bool oldValue = IsNegativeHalfspaceVisible;
                SetValue(NegativeHalfspace, "IsNegativeHalfspaceVisible", value);
                if (oldValue != IsNegativeHalfspaceVisible)
                {
                    // Transparency clipping is recomputed only when the visibility actually
                    // changed.
                    UpdateIsTransparencyClippingEnabled();
                }
            }
        }

        public bool IsPositiveHalfspaceVisible
        {
            get { return GetValue(PositiveHalfspace); }
            set
            {
                bool oldValue = IsPositiveHalfspaceVisible;
                SetValue(PositiveHalfspace, "IsPositiveHalfspaceVisible", value);
                if (oldValue != IsPositiveHalfspaceVisible)
                {
                    UpdateIsTransparencyClippingEnabled();
                }
            }
        }

        /// <summary>
        /// Changing the mode reapplies the transparency rule through OnRenderModeChanged.
        /// </summary>
        internal Render3dMode RenderMode
        {
            get { return renderMode; }
            set
            {
                Render3dMode oldValue = RenderMode;
                Render3dMode newValue = value;
                if (renderMode != value)
                {
                    renderMode = value;
                    OnRenderModeChanged(oldValue, newValue);
                }
            }
        }

        /// <summary>
        /// Resets the clipping plane and sets it to <see cref="IsEnabled"/> = false.
        /// </summary>
        public void ResetAll()
        {
            ResetAll(false, false, false);
        }

        /// <summary>
        /// Writing state directly restores the default flags without notifications, so the setters
        /// below notify only where the requested value differs from the defaults; the empty-name
        /// notification at the end covers the rest.
        /// </summary>
        public void ResetAll(bool isEnabled, bool isNegativeHalfspaceVisible, bool isPositiveHalfspaceVisible)
        {
            state = ShowBorder | ClipTransparency;

            IsEnabled = isEnabled;
            IsNegativeHalfspaceVisible = isNegativeHalfspaceVisible;
            IsPositiveHalfspaceVisible = isPositiveHalfspaceVisible;

            // The fields are written directly, bypassing their individual notifications.
            position = 0d;
            alpha = 0d;
            beta = 0d;
            style = Render3dClipPlaneStyle.Textured;

            border = null;
            // Clearing the stored colours makes the border follow the plane default again and the
            // fill follow the border.
            fill = null;

            // Reapplies the transparency rule for the current mode, because the direct state write
            // may have put transparency clipping out of step with the half-spaces.
            OnRenderModeChanged(Render3dMode.None, RenderMode);
            // An empty property name means, by the INotifyPropertyChanged convention, that all
            // properties may have changed.
            OnPropertyChanged(string.Empty);
        }

        public void Reset(string parameter)
        {
            // Only "Orientation" is recognised; any other string, including null, reaches the
            // default case and throws ArgumentException.
            switch (parameter)
            {
                case "Orientation":
                    ResetOrientation();
                    break;

                default:
                    throw new ArgumentException("Don't know how to reset " + parameter, "parameter");
            }
        }

        public void ResetOrientation()
        {
            // Goes through the setters so each changed value raises its own notification; flags,
            // colours and style are left as they are.
            FirstRotationAngle = 0;
            SecondRotationAngle = 0;
            Position = 0;
        }

        /// <summary>
        /// Wraps the attributes from WriteXml in the element, since WriteXml writes attributes only
        /// and expects the element to be opened by its caller.
        /// </summary>
        public void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement(XmlElementName, XmlNamespace);
            WriteXml(writer);
            writer.WriteEndElement();
        }

        #region IXmlSerializable members

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Attributes are applied in document order through the setters, so each raises
        /// notifications, and a later half-space attribute may recompute
        /// IsTransparencyClippingEnabled after that attribute was read. Settings missing from the
        /// element keep their current values, except IsBorderEnabled.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            ColorConverter colorConverter = null;

            // The border flag is cleared first and set again only when a Border attribute is
            // present, matching WriteXml, which writes Border only while the border is enabled.
            IsBorderEnabled = false;

            while (reader.MoveToNextAttribute())
            {
                // Attributes without a case are skipped, including the Plane attribute from
                // WriteXml; the plane is fixed at construction.
                switch (reader.LocalName)
                {
                    case "IsEnabled":
                        // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws
                        // FormatException for anything else.
                        IsEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;

                    case "IsTransparencyClippingEnabled":
                        IsTransparencyClippingEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;

                    case "IsNegativeHalfspaceVisible":
                        IsNegativeHalfspaceVisible = XmlConvert.ToBoolean(reader.Value);
                        break;

                    case "IsPositiveHalfspaceVisible":
                        IsPositiveHalfspaceVisible = XmlConvert.ToBoolean(reader.Value);
                        break;

                    case "Position":
                        Position = XmlConvert.ToDouble(reader.Value);
                        break;

                    case "FirstRotationAngle":
                        FirstRotationAngle = XmlConvert.ToDouble(reader.Value);
                        break;

                    case "SecondRotationAngle":
                        SecondRotationAngle = XmlConvert.ToDouble(reader.Value);
                        break;

                    case "Border":
                        {
                            // One converter is created on first use and shared by the Border and
                            // Fill cases.
                            if (colorConverter == null) colorConverter = new ColorConverter();
                            IsBorderEnabled = true;
                            object convertedValue = colorConverter.ConvertFromInvariantString(reader.Value);
                            // A converted value that is not a Color leaves the stored colour
                            // unchanged.
                            if (convertedValue is Color) Border = (Color)convertedValue;
                        }
                        break;

                    case "Fill":
                        {
                            if (colorConverter == null) colorConverter = new ColorConverter();
                            object convertedValue = colorConverter.ConvertFromInvariantString(reader.Value);
                            if (convertedValue is Color) Fill = (Color)convertedValue;
                        }
                        break;

                    case "Style":
                        Render3dClipPlaneStyle tempStyle;
                        // A style name that does not parse is ignored, keeping the current style.
                        if (Enum.TryParse(reader.Value, out tempStyle))
                        {
                            Style = tempStyle;
                        }
                        break;
                }
            }

            Render3dExtensions.LeaveElement(reader);
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            ColorConverter colorConverter = new ColorConverter();

            // ReadXml does not read this attribute back.
            writer.WriteAttributeString("Plane", Plane.ToString());
            writer.WriteAttributeString("IsEnabled", XmlConvert.ToString(IsEnabled));
            writer.WriteAttributeString("IsTransparencyClippingEnabled", XmlConvert.ToString(IsTransparencyClippingEnabled));
            writer.WriteAttributeString("IsNegativeHalfspaceVisible", XmlConvert.ToString(IsNegativeHalfspaceVisible));
            writer.WriteAttributeString("IsPositiveHalfspaceVisible", XmlConvert.ToString(IsPositiveHalfspaceVisible));
            writer.WriteAttributeString("Position", XmlConvert.ToString(Position));
            writer.WriteAttributeString("FirstRotationAngle", XmlConvert.ToString(FirstRotationAngle));
            writer.WriteAttributeString("SecondRotationAngle", XmlConvert.ToString(SecondRotationAngle));
            writer.WriteAttributeString("Style", Style.ToString());

            if (IsBorderEnabled)
            {
                writer.WriteAttributeString("Border", colorConverter.ConvertToInvariantString(Border));
            }

            // Fill is always written, even when derived, so reading it back stores it explicitly
            // and it no longer follows later border changes.
            writer.WriteAttributeString("Fill", colorConverter.ConvertToInvariantString(Fill));
        }
        #endregion

        /// <summary>
        /// The base version only reapplies the transparency rule; both the old and the new mode are
        /// passed on.
        /// </summary>
        internal virtual void OnRenderModeChanged(Render3dMode oldValue, Render3dMode newValue)
        {
            UpdateIsTransparencyClippingEnabled();
        }

        private static Color GetDefaultBorderColor(ImagePlane plane)
        {
            // A plane outside the three named ones gets a transparent border.
            Color result = Colors.Transparent;

            switch (plane)
            {
                case ImagePlane.XY:
                    result = BorderXy;
                    break;

                case ImagePlane.XZ:
                    result = BorderXz;
                    break;

                case ImagePlane.YZ:
                    result = BorderYz;
                    break;
            }

            return result;
        }

        private bool GetValue(sbyte flag)
        {
            // Each flag is a single bit, so this is a single-bit test.
            return (state & flag) == flag;
        }

        private void SetValue(sbyte flag, string property, bool value)
        {
            bool oldValue = GetValue(flag);
            bool newValue = value;
            if (newValue != oldValue)
            {
                if (newValue)
                {
                    // Bitwise operators on sbyte produce int, hence the cast back; with all five
                    // flags set the total is 31, which fits.
                    state = (sbyte)(state | flag);
                }
                else
                {
                    // Clearing uses the complement: with state 24, clearing ShowBorder (8) leaves
                    // 16.
                    state = (sbyte)(state & ~flag);
                }

                OnPropertyChanged(property);
            }
        }

        private void UpdateIsTransparencyClippingEnabled()
        {
            // In modes whose features include TransparencyClipping and that are not Mixed,
            // clipping is on exactly when at least one half-space is hidden: both visible gives
            // false, either hidden gives true. Unsupported modes force it off, and Mixed modes
            // leave it as it is.
            Render3dFeatures features = RenderMode.GetSupportedFeatures();
            if ((features & Render3dFeatures.TransparencyClipping) == Render3dFeatures.TransparencyClipping)
            {
                if ((RenderMode & Render3dMode.Mixed) != Render3dMode.Mixed)
                {
                    IsTransparencyClippingEnabled = !IsNegativeHalfspaceVisible || !IsPositiveHalfspaceVisible;
                }
            }
            else
            {
                IsTransparencyClippingEnabled = false;
            }
        }
    }
}
