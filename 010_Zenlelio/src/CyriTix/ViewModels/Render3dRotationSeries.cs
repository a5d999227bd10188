/*
 * Describes a continuous rotation about the axis orthogonal to a plane fixed at construction. The
 * user sets raw start and end angles. The Actual... properties reduce these modulo 360, or in
 * panorama mode replace them with 0 and an end one frame short of a full turn, and ActualAngles
 * spreads the frames evenly between the two in the chosen direction. Every setter raises
 * notifications for the derived properties that depend on it, and frame-count changes are handled
 * in an override. The state round-trips through five XML attributes, and reading checks that the
 * stored plane matches this instance's plane.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using CyriTix.View;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    /// <summary>Defines a continuous pitch, yaw, or roll-rotation around one of the principle 3D-axes.</summary>
    [XmlRoot(Namespace = "http://www.zenlelio.de/micro/imaging/view/3D/2011", ElementName = Render3dRotationSeries.XmlElementName)]
    public sealed class Render3dRotationSeries : Render3dSeries
    {
        #region Private Fields

        /// <summary>The namespace-qualified name of the topmost XML-element of a serialized instance.</summary>
        internal const string XmlElementName = "RotationSeries";

        /// <summary>The final angle value assigned to the <see cref="AngleEnd"/> property.</summary>
        private double angleEnd = 90.0;

        /// <summary>The final angle value assigned to the <see cref="AngleStart"/> property.</summary>
        private double angleStart;

        /// <summary>The value of the <see cref="InvariantPlane"/> property.</summary>
        private readonly ImagePlane invariantPlane;

        /// <summary>The value of the <see cref="IsInPanoramaMode"/> property.</summary>
        private bool isInPanoramaMode;

        /// <summary>The value of the <see cref="IsDirectionReversed"/> property.</summary>
        private bool isDirectionReversed;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>Initializes a new instance of the <see cref="Render3dRotationSeries"/> class.</summary>
        /// <param name="name">The value of the <see cref="Name"/> property.</param>
        /// <param name="invariantPlane">The value of the <see cref="InvariantPlane"/> property.</param>
        public Render3dRotationSeries(string name, ImagePlane invariantPlane)
        {
            Name = name;
            this.invariantPlane = invariantPlane;

            // A rotation series needs no further data after construction, so it is ready at once.
            IsReady = true;
        }

        /// <summary>Initializes a new instance of the <see cref="Render3dRotationSeries"/> class.</summary>
        /// <param name="name">The value of the <see cref="Name"/> property.</param>
        /// <param name="axis">An <see cref="ImageDimension">ImageDimension</see> value specifying the orthogonal counterpart of the <see cref="InvariantPlane"/> property.</param>
        public Render3dRotationSeries(string name, ImageDimension axis)
        {
            Name = name;
            // The plane is derived from the axis here, and the Axis property maps it back.
            this.invariantPlane = axis.GetOrthogonalPlane();

            IsReady = true;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>Gets the <see cref="ImagePlane">axial 2D-plane</see> that always remains in view during animation.</summary>
        /// <value>An <see cref="ImagePlane"/> value specifying one of the principal axial 2D-planes.</value>
        public ImagePlane InvariantPlane
        {
            get { return invariantPlane; }
        }

        /// <summary>Gets the axis orthogonal to the <see cref="InvariantPlane"/> property.</summary>
        /// <value>An <see cref="ImageDimension">ImageDimension</see> value specifying one of the principal axes.</value>
        /// <seealso cref="Render3dExtensions.GetOrthogonalAxis"/>
        public ImageDimension Axis
        {
            // Computed from the plane on each read; no separate value is stored.
            get { return InvariantPlane.GetOrthogonalAxis(); }
        }

        /// <summary>Gets a value indicating whether a preview version of the animation is supported by the current configuration.</summary>
        /// <value><see langword="true">true</see> if the preview is supported; otherwise, <see langword="false">false</see>.</value>
        /// <seealso cref="Render3dExtensions.GetFastFeatures"/>
        public override bool IsPreviewReady
        {
            // A preview needs the render mode to draw rotation quickly, on top of the base
            // conditions.
            get { return base.IsPreviewReady && (this.RenderMode.GetFastFeatures() & Render3dFeatures.Rotation) != 0; }
        }

        /// <summary>Specifies whether the animation is performed in "forward" or "backward" direction.</summary>
        /// <value><see langword="true">true</see> if the animation direction is reversed; otherwise, <see langword="false">false</see>.</value>
        public bool IsDirectionReversed
        {
            get { return isDirectionReversed; }
            set
            {
                bool oldValue = IsDirectionReversed;
                bool newValue = value;
                if (oldValue != newValue)
                {
                    isDirectionReversed = newValue;
                    // The direction feeds the per-frame list and, in panorama mode, the effective
                    // end, so those are raised along with the property itself.
                    OnPropertyChanged("IsDirectionReversed");
                    OnPropertyChanged("ActualAngles");
                    OnPropertyChanged("ActualAngleEnd");
                    OnPropertyChanged("RotationStop");
                }
            }
        }

        /// <summary>Specifies whether consecutive animation frames are arranged 'circularly'.</summary>
        /// <remarks>In 'panorama mode', the start and end values are overridden with constant values (<see cref="ActualAngleStart"/> and <see cref="ActualAngleEnd"/>).</remarks>
        /// <value><see langword="true">true</see> if the panorama mode is active; otherwise, <see langword="false">false</see>.</value>
        public bool IsInPanoramaMode
        {
            get { return isInPanoramaMode; }
            set
            {
                bool oldValue = IsInPanoramaMode;
                bool newValue = value;
                if (oldValue != newValue)
                {
                    isInPanoramaMode = newValue;
                    // Panorama mode replaces both effective angles, so everything computed from
                    // them is re-raised.
                    OnPropertyChanged("IsInPanoramaMode");
                    OnPropertyChanged("ActualAngleStart");
                    OnPropertyChanged("ActualAngleEnd");
                    OnPropertyChanged("ActualAngles");
                    OnPropertyChanged("RotationStart");
                    OnPropertyChanged("RotationStop");
                }
            }
        }

        /// <summary>Gets the effective initial rotation angle in the range between zero and 360 degrees.</summary>
        /// <returns>The modulo-360 of the <see cref="AngleStart"/> property or zero in case the <see cref="IsInPanoramaMode"/> property is set.</returns>
        /// <seealso cref="AngleStart"/>
        /// <seealso cref="IsInPanoramaMode"/>
        public double ActualAngleStart
        {
            // Example: AngleStart 450 gives 90; in panorama mode the result is always 0.
            get { return IsInPanoramaMode ? 0.0 : ((AngleStart % 360.0) + 360.0) % 360.0; }
        }

        /// <summary>Gets or sets the initial rotation angle in degrees.</summary>
        /// <returns>The initial rotation angle in degrees.</returns>
        /// <seealso cref="ActualAngleStart"/>
        public double AngleStart
        {
            get { return this.angleStart; }
            set
            {
                double oldValue = this.AngleStart;
                double newValue = value;

                if (oldValue != newValue)
                {
                    this.angleStart = newValue;
                    // The start angle feeds the effective start, the frame list and RotationStart,
                    // so all of them are re-raised.
                    OnPropertyChanged("AngleStart");
                    OnPropertyChanged("ActualAngleStart");
                    OnPropertyChanged("ActualAngles");
                    OnPropertyChanged("RotationStart");
                }
            }
        }

        /// <summary>Gets the effective 'final' rotation angle in the range between zero and 360 degrees.</summary>
        /// <returns>The modulo-360 of the <see cref="AngleEnd"/> property or a value based on its value in case the <see cref="IsInPanoramaMode"/> property is set.</returns>
        /// <seealso cref="AngleEnd"/>
        public double ActualAngleEnd
        {
            get
            {
                // Example: outside panorama mode, AngleEnd 450 gives 90.
                double result = ((this.AngleEnd % 360.0) + 360.0) % 360.0;

                if (this.IsInPanoramaMode)
                {
                    // One frame's share of a full turn; for 36 frames this is 10 degrees. Max
                    // avoids dividing by zero when the frame count is zero or negative.
                    double epsilon = 360.0 / Math.Max(this.NumberOfFrames, 1);
                    // A forward panorama ends one step before a full turn, at 350 for 36 frames,
                    // so the last frame does not repeat the first one at 0; a reversed panorama
                    // ends at 10, one step past 0 going backwards.
                    result = this.IsDirectionReversed ? epsilon : (360.0 - epsilon);
                }

                return result;
            }
        }

        /// <summary>Gets or sets the 'final' rotation angle in degrees.</summary>
        /// <returns>The 'final' rotation angle in degrees.</returns>
        public double AngleEnd
        {
            get { return this.angleEnd; }
            set
            {
                double oldValue = this.AngleEnd;
                double newValue = value;

                if (oldValue != newValue)
                {
                    this.angleEnd = newValue;
                    // The end angle feeds the effective end, the frame list and RotationStop, so
                    // all of them are re-raised.
                    this.OnPropertyChanged("AngleEnd");
                    this.OnPropertyChanged("ActualAngleEnd");
                    this.OnPropertyChanged("ActualAngles");
                    OnPropertyChanged("RotationStop");
                }
            }
        }

        /// <summary>Gets the list of effective angles to rotate the <see cref="InvariantPlane">plane</see> through.</summary>
        [NotNull]
        public DoubleCollection ActualAngles
        {
            get
            {
                System.Collections.Generic.IEnumerable<double> angles;
                // A negative frame count is treated as zero.
                switch (Math.Max(NumberOfFrames, 0))
                {
                    case 0:
                        angles = Enumerable.Empty<double>();
                        break;

                    case 1:
                        // A single frame shows only the effective start angle.
                        angles = Enumerable.Repeat(ActualAngleStart, 1);
                        break;

                    default:
                        // Adding 360 keeps start + k*step non-negative for backward sweeps from a
                        // non-negative start, before the modulo brings each value back below 360.
                        double start = ActualAngleStart + 360.0;
                        // This is the sweep from start to end, not an angle; a negative difference
                        // is wrapped into 0..360, so start 300 and end 60 give -240 + 360 = 120.
                        double stop = ActualAngleEnd - ActualAngleStart;

                        if (stop < 0.0)
                        {
                            stop += 360.0;
                        }

                        if (IsDirectionReversed)
                        {
                            // Reversing turns the forward sweep into the complementary backward
                            // one, so 90 becomes -270.
                            stop -= 360.0;
                        }

                        // The frames include both ends, hence frames - 1 intervals. Example: start
                        // 0, end 90, 4 frames gives step 30 and angles 0, 30, 60, 90; reversed,
                        // step -90 gives 0, 270, 180, 90. With equal start and end, the forward
                        // sweep is 0 and every frame shows the same angle, while the reversed
                        // sweep is a full turn.
                        double step = stop / (NumberOfFrames - 1);
                        // Each value is reduced modulo 360, so 360 + 3 * 30 = 450 becomes 90.
                        angles = Enumerable.Range(0, NumberOfFrames).Select(k => (start + (k * step)) % 360.0);
                        break;
                }

                // A new collection is built on every read.
                return new DoubleCollection(angles);
            }
        } 
        /// <summary>
        /// The rotation for the effective start angle, so it follows panorama mode through
        /// ActualAngleStart.
        /// </summary>
        public Render3dRotation RotationStart
        {
            get { return ToRotation(ActualAngleStart); }
        }

        /// <summary>
        /// The rotation for the effective end angle; in panorama mode this is one frame short of a
        /// full turn, or one frame past 0 when reversed.
        /// </summary>
        public Render3dRotation RotationStop
        {
            get { return ToRotation(ActualAngleEnd); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>Reads an element in a namespace-independent manner.</summary>
        /// <param name="reader">The XML-reader to read from.</param>
        /// <returns>An instance assigned with the properties set as per the current element content.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null">null</see>.</exception>
        /// <exception cref="ArgumentException">The element holds no '<b>InvariantPlane</b>'-attribute.</exception>
        [NotNull]
        public static Render3dRotationSeries ReadFromXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The plane cannot change after construction, so it is taken from the attribute before
            // the instance is created.
            string invariantPlaneText = reader.GetAttribute("InvariantPlane");
            if (invariantPlaneText == null)
            {
                throw new ArgumentException("Missing required attribute: InvariantPlane", "reader");
            }

            // Enum.Parse is case-sensitive and throws ArgumentException for text that names no
            // ImagePlane member.
            var invariantPlane = (ImagePlane)Enum.Parse(typeof(ImagePlane), invariantPlaneText);
            // The instance is named with the element name constant; ReadXml then reads the
            // remaining attributes and checks the plane again.
            var result = new Render3dRotationSeries(XmlElementName, invariantPlane);
            result.ReadXml(reader);
            return result;
        }

        /// <summary>A deep copy of the current instance.</summary>
        /// <returns>A new instance with the same property values as the current instance.</returns>
        public override Render3dSeries Clone()
        {
            // Makes a deep copy by an XML round trip: the state is written into a wrapper element
            // and read into a new instance that already has the same name and plane, so the plane
            // check in ReadXmlCore passes.
            var wrapper = new XElement(XName.Get(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011"));
            this.WriteToElement(wrapper);

            var result = new Render3dRotationSeries(Name, InvariantPlane);
            result.ReadFromElement(wrapper);
            return result;
        }

        /// <summary>Gets the <see cref="Render3dRotation"/> instance equivalent of the current instance.</summary>
        /// <param name="angle">The rotation angle to apply in degrees.</param>
        /// <returns>A <see cref="Render3dRotation"/> instance that corresponds to the current instance with the coordinate center set to zero.</returns>
        /// <seealso cref="Add"/>
        /// <seealso cref="ActualAngleStart"/>
        /// <seealso cref="ActualAngleEnd"/>
        public Render3dRotation ToRotation(double angle)
        {
            // Builds the rotation from this series' invariant plane and the given angle in
            // degrees.
            return new Render3dRotation(this.invariantPlane, angle);
        }

        /// <summary>Adds the rotation specified through the <paramref name="angle"/> parameter to the specified <paramref name="rotation"/>.</summary>
        /// <param name="rotation">The instance to rotate.</param>
        /// <param name="angle">The angle to the base rotation in degrees.</param>
        /// <returns>A <see cref="Render3dRotation"/> instance that represents the combined rotation of the specified <paramref name="rotation"/> value and the additional rotation angle.</returns>
        public Render3dRotation Add(Render3dRotation rotation, double angle)
        {
            // Converts the angle into a rotation about this series' plane and adds it, axis by
            // axis, to the three angles of the given rotation; the center of the given rotation is
            // kept.
            Render3dRotation delta = ToRotation(angle);
            return new Render3dRotation(rotation.AngleX + delta.AngleX, rotation.AngleY + delta.AngleY, rotation.AngleZ + delta.AngleZ, rotation.CenterX, rotation.CenterY, rotation.CenterZ);
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Builds the axis name, optional "/Reverse" and "/Panorama" markers, the raw angles
            // rounded to whole degrees and the frame count.
            var result = new StringBuilder(Axis.ToString());

            if (IsDirectionReversed)
            {
                result.Append("/Reverse");
            }

            if (IsInPanoramaMode)
            {
                result.Append("/Panorama");
            }

            // Uses the raw angles, not the effective ones, so panorama mode still shows the
            // entered values; the non-breaking space keeps each number with its degree sign.
            result.AppendFormat("/{0:F0}\u00A0° - {1:F0}\u00A0°", AngleStart, AngleEnd);
            result.Append('/').Append(NumberOfFrames).Append(" Frames");

            return result.ToString();
        }

        /// <summary>Writes a namespace-universal XML-fragment of the effective content.</summary>
        /// <param name="writer">The XML-writer to write the result to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <see langword="null">null</see>.</exception>
        /// <remarks>The XML-representation of the instance is embedded into a <see cref="XmlElementName">wrapping DOM-element</see>.</remarks>
        public override void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The element is written in the series namespace under the constant name, and WriteXml
            // writes the attributes inside it.
            writer.WriteStartElement(XmlElementName, "http://www.zenlelio.de/micro/imaging/view/3D/2011");
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>Called when the value of the <see cref="Render3dSeries.RenderMode"/> property was changed.</summary>
        /// <param name="oldValue">The previous value of the <b>RenderMode</b> property.</param>
        /// <param name="newValue">The current value of the <b>RenderMode</b> property.</param>
        internal override void OnRenderModeChanged(Render3dMode oldValue, Render3dMode newValue)
        {
            base.OnRenderModeChanged(oldValue, newValue);
            // Only preview readiness depends on the render mode here.
            this.OnPropertyChanged("IsPreviewReady");
        }

        #endregion Internal Methods

        #region Protected Methods

        /// <summary>Reads an element in a namespace-independent manner.</summary>
        /// <param name="reader">The XML-reader to read from.</param>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null">null</see>.</exception>
        protected override void ReadXmlCore(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "InvariantPlane":
                        // The plane is fixed at construction, so a different stored plane is
                        // rejected rather than applied; the text is compared exactly as
                        // WriteXmlCore writes it.
                        if (reader.Value != InvariantPlane.ToString())
                        {
                            throw new InvalidOperationException("Serialized element has a different InvariantPlane.");
                        }

                        break;

                    case "IsInPanoramaMode":
                        // The backing fields are set directly, which skips the setters' individual
                        // notifications; a single notification for all properties follows the
                        // loop.
                        this.isInPanoramaMode = XmlConvert.ToBoolean(reader.Value);
                        break;

                    case "IsDirectionReversed":
                        this.isDirectionReversed = XmlConvert.ToBoolean(reader.Value);
                        break;

                    case "AngleStart":
                        // XmlConvert parses independently of culture, matching WriteXmlCore.
                        // Unknown attributes fall through the switch, and missing ones keep their
                        // current values.
                        this.angleStart = XmlConvert.ToDouble(reader.Value);
                        break;

                    case "AngleEnd":
                        this.angleEnd = XmlConvert.ToDouble(reader.Value);
                        break;
                }
            }

            reader.LeaveElement();
            // An empty name tells bindings that every property may have changed.
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>Writes an element in a namespace-independent manner.</summary>
        /// <param name="writer">The XML-writer to write to.</param>
        /// <exception cref="ArgumentNullException"><paramref name="writer"/> is <see langword="null">null</see>.</exception>
        protected override void WriteXmlCore(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The plane name lets ReadFromXml construct the instance with the right plane and lets
            // ReadXmlCore verify it.
            writer.WriteAttributeString("InvariantPlane", InvariantPlane.ToString());
            writer.WriteAttributeString("IsInPanoramaMode", XmlConvert.ToString(IsInPanoramaMode));
            writer.WriteAttributeString("IsDirectionReversed", XmlConvert.ToString(IsDirectionReversed));
            // The raw angles are stored, not the effective ones, so the modulo and panorama
            // reductions are computed again after loading; XmlConvert formats independently of
            // culture.
            writer.WriteAttributeString("AngleStart", XmlConvert.ToString(this.AngleStart));
            writer.WriteAttributeString("AngleEnd", XmlConvert.ToString(this.AngleEnd));
        }

        #endregion Protected Methods

        #region Overrides

        /// <summary>Called when the value of the <see cref="Render3dSeries.NumberOfFrames"/> property was changed.</summary>
        /// <param name="oldValue">The previous value of the <b>NumberOfFrames</b> property.</param>
        /// <param name="newValue">The current value of the <b>NumberOfFrames</b> property.</param>
        protected override void OnNumberOfFramesChanged(int oldValue, int newValue)
        {
            // affects only panoramic series
            if (this.IsInPanoramaMode)
            {
                // In panorama mode the end angle depends on the frame count, so it and
                // RotationStop are re-raised.
                this.OnPropertyChanged("ActualAngleEnd");
                this.OnPropertyChanged("RotationStop");
            }

            // The frame list always depends on the frame count.
            this.OnPropertyChanged("ActualAngles");
            base.OnNumberOfFramesChanged(oldValue, newValue);
        }

        #endregion
    }
}
