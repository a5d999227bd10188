/*
 * Keeps the projection settings of the 3D view (the view angle, the z scale and the stereo
 * options) as a view model whose setters raise a change notification only when the stored value
 * changes. Scale, parallax and camera offset are clamped inside their setters. ResetAll and
 * ReadXml both go through those setters, so loaded and reset values obey the same limits and
 * announce their changes. WriteElement and WriteXml save each setting as an attribute of a
 * Projection element, and ReadXml applies such attributes in any order.
 */
using System;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;
using Zenlelio.Micro;

namespace CyriTix.ViewModels
{
	/// <summary>
	/// Collects all settings related to the visible projection frames as there are:
	/// stereo mode settings and angle/z scaling for the projection frame.
	/// </summary>
	[XmlRoot(ElementName = XmlElementName, Namespace = Render3dExtensions.XmlNamespace)]
    public class Render3dProjection : LightweightViewModelBase, IXmlSerializableElement
	{
        internal const string XmlElementName = "Projection";

        /// <summary>
        /// These names serve both as XML attribute names and as the names passed to
        /// OnPropertyChanged, and each equals its property name; renaming one changes the saved
        /// format and the binding notification together. ProjectionAngle is the exception: it
        /// raises its own literal name but is saved as Angle.
        /// </summary>
        private const string StereoEnabledXmlAttributeName = "IsStereoEnabled";
        private const string StereoModeXmlAttributeName = "StereoMode";
        private const string ParallaxXmlAttributeName = "StereoParallax";
        private const string CameraOffsetXmlAttributeName = "StereoCameraOffset";
        private const string AngleXmlAttributeName = "Angle";
        private const string ScaleZXmlAttributeName = "ScaleZ";

        private bool isStereoEnabled = false;
        /// <summary>
        /// Starts at the enum's default value; ResetAll sets RedGreenAnaglyph explicitly.
        /// </summary>
        private Render3dStereoMode stereoMode;
        private double parallax = 0;
        /// <summary>
        /// These initial values match the ones ResetAll assigns.
        /// </summary>
        private double cameraOffset = 5;
        private double projectionAngle = 45;
        private double projectionScaleZ = 100;

		/// <summary>
		/// Gets or sets the projection angle.
		/// </summary>
		/// <value>The projection angle.</value>
		public double ProjectionAngle
		{
			get
			{
				return this.projectionAngle;
			}

			set
			{
				double oldValue = this.ProjectionAngle;
				double newValue = value;
				// No range is enforced on the angle; any double is stored and compared exactly.
				if (oldValue != newValue)
				{
					this.projectionAngle = newValue;
					this.OnPropertyChanged("ProjectionAngle");
				}
			}
		}

		/// <summary>
		/// Gets or sets the z scale factor in percent.
		/// </summary>
		/// <value>The scale z.</value>
		public double ScaleZ
		{
			get
			{
				return this.projectionScaleZ;
			}

			set
			{
				double oldValue = this.ScaleZ;
				double newValue = value;
				// Clamped before the comparison, so a repeated negative input raises nothing: from
				// 100, setting -10 stores 0 and notifies, and a following -5 also becomes 0 and is
				// ignored.
				newValue = Math.Max(0, newValue);
				if (oldValue != newValue)
				{
					this.projectionScaleZ = newValue;
					this.OnPropertyChanged(ScaleZXmlAttributeName);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether stereo view is activated.
		/// </summary>
		/// <value>True, if stereo mode active.</value>
		public bool IsStereoEnabled
		{
			get
			{
				return this.isStereoEnabled;
			}

			set
			{
				bool oldValue = this.IsStereoEnabled;
				bool newValue = value;
				if (oldValue != newValue)
				{
					this.isStereoEnabled = newValue;
					this.OnPropertyChanged(StereoEnabledXmlAttributeName);
				}
			}
		}

		/// <summary>
		/// Gets or sets the anaglyph stereo mode.
		/// </summary>
		/// <value>The stereo mode.</value>
		public Render3dStereoMode StereoMode
		{
			get
			{
				return this.stereoMode;
			}

			set
			{
				Render3dStereoMode oldValue = this.stereoMode;
				Render3dStereoMode newValue = value;
				if (oldValue != newValue)
				{
					this.stereoMode = newValue;
					this.OnPropertyChanged(StereoModeXmlAttributeName);
				}
			}
		}

		/// <summary>
		/// Gets or sets the parallax shift in percent given a value range from -100 (left eye) to +100 (right eye).
		/// </summary>
		/// <value>The parallax shift.</value>
		public double StereoParallax
		{
			get
			{
				return this.parallax;
			}

			set
			{
				double oldValue = this.StereoParallax;
				double newValue = value;
				// Here the raw input is compared before clamping to -100..100, so from a stored
				// 100, setting 150 passes the check, clamps back to 100 and still raises a
				// notification.
				if (oldValue != newValue)
				{
					newValue = Math.Max(-100, newValue);
					newValue = Math.Min(100, newValue);
					this.parallax = newValue;
					this.OnPropertyChanged(ParallaxXmlAttributeName);
				}
			}
		}

		/// <summary>
		/// Gets or sets the stereo camera offset in mm.
		/// </summary>
		/// <value>The camera offset in mm.</value>
		public double StereoCameraOffset
		{
			get
			{
				return this.cameraOffset;
			}

			set
			{
				double oldValue = this.StereoCameraOffset;
				double newValue = value;
				if (oldValue != newValue)
				{
					// Same order as the parallax: compare first, then clamp to 0..20, so setting
					// 25 from a stored 20 stores 20 again and notifies.
					newValue = Math.Max(0, newValue);
					newValue = Math.Min(20, newValue);
					this.cameraOffset = newValue;
					this.OnPropertyChanged(CameraOffsetXmlAttributeName);
				}
			}
		}

		/// <summary>
		/// Resets all settings in this group to their defaults.
		/// </summary>
		public void ResetAll()
		{
			// Uses the setters rather than the fields, so each setting that differs from its
			// default raises its own notification.
			this.IsStereoEnabled = false;
			this.StereoMode = Render3dStereoMode.RedGreenAnaglyph;
			this.StereoParallax = 0;
			this.StereoCameraOffset = 5;
			this.ProjectionAngle = 45;
			this.ScaleZ = 100;
		}

        #region IXmlSerializableElement

        public void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartElement(XmlElementName, Render3dExtensions.XmlNamespace);
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion IXmlSerializableElement

        #region IxmlSerializable

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (null == reader)
            {
                throw new ArgumentNullException("reader");
            }

            // Every attribute goes through its setter, so clamping applies on load: ScaleZ="-3"
            // loads as 0 and StereoParallax="250" loads as 100. Missing attributes keep their
            // current values and unknown names are skipped. A malformed number or boolean makes
            // XmlConvert throw a FormatException, and the attributes read before it stay applied.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case Render3dProjection.CameraOffsetXmlAttributeName:
                        this.StereoCameraOffset = XmlConvert.ToDouble(reader.Value);
                        break;
                    case Render3dProjection.StereoEnabledXmlAttributeName:
                        this.IsStereoEnabled = XmlConvert.ToBoolean(reader.Value);
                        break;
                    case Render3dProjection.StereoModeXmlAttributeName:
                        Render3dStereoMode mode;
                        // StereoMode text that does not parse leaves the current mode in place
                        // instead of throwing. Enum.TryParse also accepts numeric text, so a
                        // number is taken even when it names no defined member.
                        if (!Enum.TryParse(reader.Value, out mode))
                        {
                            break;
                        }

                        this.StereoMode = mode;
                        break;
                    case Render3dProjection.ParallaxXmlAttributeName:
                        this.StereoParallax = XmlConvert.ToDouble(reader.Value);
                        break;
                    case Render3dProjection.AngleXmlAttributeName:
                        this.ProjectionAngle = XmlConvert.ToDouble(reader.Value);
                        break;
                    case Render3dProjection.ScaleZXmlAttributeName:
                        this.ScaleZ = XmlConvert.ToDouble(reader.Value);
                        break;
                    default:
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

            writer.WriteAttributeString(Render3dProjection.StereoEnabledXmlAttributeName, XmlConvert.ToString(this.IsStereoEnabled));
            // The enum name from ToString is the text that TryParse in ReadXml reads back.
            writer.WriteAttributeString(Render3dProjection.StereoModeXmlAttributeName, this.StereoMode.ToString());
            writer.WriteAttributeString(Render3dProjection.ParallaxXmlAttributeName, XmlConvert.ToString(this.StereoParallax));
            writer.WriteAttributeString(Render3dProjection.CameraOffsetXmlAttributeName, XmlConvert.ToString(this.StereoCameraOffset));
            writer.WriteAttributeString(Render3dProjection.AngleXmlAttributeName, XmlConvert.ToString(this.ProjectionAngle));
            writer.WriteAttributeString(Render3dProjection.ScaleZXmlAttributeName, XmlConvert.ToString(this.ScaleZ));
        }

        #endregion IxmlSerializable
    }
}
