/*
 * Holds the light-source values of the 3D view and keeps each one in range as it is set: azimuth
 * is clamped, elongation wrapped, distance floored at zero, and a brightness that is not positive
 * is rejected. A setter raises its notification only when the stored value actually changes.
 * ReadXml applies attributes through these setters, so XML input gets the same clamping and
 * checks. WriteXml emits the current values as attributes in the form ReadXml parses.
 */
using Zenlelio.Micro;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


namespace CyriTix.ViewModels
{
	/// <summary>
	/// Describes and controls the lighting of the 3D rendering feature.
	/// </summary>
	[XmlRootAttribute(ElementName = XmlElementName, Namespace = "http://www.vendor.example/micro/imaging/view/3D/2011")]
	public class Render3dLighting : LightweightViewModelBase, IXmlSerializableElement
	{
		internal const string XmlElementName = "Lighting";
		/// <summary>
		/// These defaults are restored by ResetAll; the field initialisers below repeat the same
		/// values.
		/// </summary>
		private const Double DefaultAzimuth = 80.0;
		private const Double DefaultElongation = -130.0;
		private const Boolean DefaultInnerSurfaceColored = true;
		private const Boolean DefaultInnerSurfaceLighted = false;

		private double azimuth = 80.0;
		private double brightness = 100.0;
		private double distance = 100.0;
		private double elongation = -130.0;
		private bool isInnerSurfaceColored = true;
		/// <summary>
		/// Starts false, so IsInnerSurfaceColored reads false until lighting is switched on.
		/// </summary>
		private bool isInnerSurfaceLighted;

		#region Public Properties

		/// <summary>
		/// Gets or sets the azimuth of a single light source.
		/// </summary>
		/// <value>The width of the cone of light.</value>
		/// <remarks><para>This value is clamped to the range [0°, 90°].</para><para>This property determines the cone width, or azimuth, of the light source. A smaller azimuth results in more shadows being present in the image, while a higher azimuth produces more uniformly lit images.</para></remarks>
		/// <seealso cref="Render3dLighting.Elongation">Render3dLighting.Elongation Property</seealso>
		/// <seealso cref="Render3dLighting.Distance">Render3dLighting.Distance Property</seealso>
		public Double Azimuth
		{
			get { return this.azimuth; }
			set
			{
				Double oldValue = this.Azimuth;
				Double newValue = value;
				// Clamps to [0, 90]: 120 becomes 90 and -5 becomes 0.
				newValue = Math.Max(0.0, Math.Min(90.0, newValue));
				if (oldValue != newValue)
				{
					this.azimuth = newValue;
					OnPropertyChanged("Azimuth");
				}
			}
		}

		/// <summary>
		/// Gets or sets the elongation of the light source.
		/// </summary>
		/// <value>The angle from the positive x-axis.</value>
		/// <remarks><para>This value is always kept within the range [–180°, 180°].</para><para>The elongation is the angular offset of the light source. It indicates deviation from the standard light source alignment with the positive x-axis.</para></remarks>
		/// <seealso cref="Render3dLighting.Azimuth">Render3dLighting.Azimuth Property</seealso>
		/// <seealso cref="Render3dLighting.Distance">Render3dLighting.Distance Property</seealso>
		public Double Elongation
		{
			get { return this.elongation; }
			set
			{
				Double oldValue = this.Elongation;
				Double newValue = value;
				// Values already within [-180, 180] are kept, including both ends. Otherwise the
				// value is shifted to [0, 360), wrapped and shifted back; the extra +360 handles
				// C#'s negative remainders. Examples: 190 gives 370, then 10, then -170; -190
				// gives -10, then 350, then 170.
				if (newValue < -180 || 180 < newValue)
				{
					var shifted = newValue + 180;
					shifted = (shifted % 360 + 360) % 360;
					newValue = shifted - 180;
				}
				if (oldValue != newValue)
				{
					this.elongation = newValue;
					OnPropertyChanged("Elongation");
				}
			}
		}

		/// <summary>
		/// Gets or sets the distance of the light source from the object.
		/// </summary>
		/// <value>A percentage of the maximal distance.</value>
		/// <remarks><para>The bounds of this property, 0% to 100%, refer to the minimum and maximum distance that the light source can have from the rendered object. Lower distances introduce stronger shadows (for a given <see cref="Render3dLighting.Azimuth">azimuth</see>), resulting in uneven shading; higher distances tend to reduce shadows and create more constant illumination.</para></remarks>
		/// <seealso cref="Render3dLighting.Azimuth">Render3dLighting.Azimuth Property</seealso>
		/// <seealso cref="Render3dLighting.Elongation">Render3dLighting.Elongation Property</seealso>
		public Double Distance
		{
			get { return this.distance; }
			set
			{
				Double oldValue = this.Distance;
				Double newValue = value;
				// Only the lower bound is applied here: -5 is stored as 0, and 150 is stored
				// unchanged.
				if (newValue < 0.0)
				{
					newValue = 0.0;
				}
				if (oldValue != newValue)
				{
					this.distance = newValue;
					OnPropertyChanged("Distance");
				}
			}
		}

		/// <summary>
		/// Gets or sets the brightness of the light.
		/// </summary>
		/// <value>A percentage of maximal brightness.</value>
		public Double Brightness
		{
			get { return this.brightness; }
			set
			{
				Double oldValue = this.Brightness;
				Double newValue = value;
				// Zero or a negative value throws instead of being clamped. Inside ReadXml this
				// aborts reading, and the attributes processed before it stay applied.
				if (newValue <= 0.0)
				{
					throw new ArgumentOutOfRangeException("value", "Value must be greater than zero.");
				}
				if (oldValue != newValue)
				{
					this.brightness = newValue;
					OnPropertyChanged("Brightness");
				}
			}
		}

		/// <summary>
		/// Gets or sets a flag determining whether the axial surface of the <see cref="CyriTix.Window.RenderVolume3d">RenderVolume3d</see> object is shaded by a light source.
		/// </summary>
		public Boolean IsInnerSurfaceLighted
		{
			get { return this.isInnerSurfaceLighted; }
			set
			{
				Boolean oldValue = this.IsInnerSurfaceLighted;
				Boolean newValue = value;
				if (oldValue != newValue)
				{
					this.isInnerSurfaceLighted = newValue;
					OnPropertyChanged("IsInnerSurfaceLighted");
					// IsInnerSurfaceColored's getter depends on this flag, so its notification is
					// raised as well.
					OnPropertyChanged("IsInnerSurfaceColored");
				}
			}
		}

		/// <summary>
		/// Gets or sets a flag determining whether the axial surface of the <see cref="CyriTix.Window.RenderVolume3d">RenderVolume3d</see> object is shaded with reflections alone or colored reflections.
		/// </summary>
		public Boolean IsInnerSurfaceColored
		{
			// The effective value requires lighting: a stored colored flag of true with lighted
			// false reads as false.
			get { return this.isInnerSurfaceColored && this.isInnerSurfaceLighted; }
			set
			{
				// Compares against the stored flag. While unlit, setting false clears the stored
				// flag, and setting true stores true and raises a notification even though the
				// getter still returns false.
				Boolean oldValue = this.isInnerSurfaceColored;
				Boolean newValue = value;
				if (oldValue != newValue)
				{
					this.isInnerSurfaceColored = newValue;
					OnPropertyChanged("IsInnerSurfaceColored");
				}
			}
		}

		#endregion

		#region Public Methods

		public void ResetAll()
		{
			// Assigns the fields directly, which skips the setters' range checks and per-property
			// notifications.
			this.azimuth = DefaultAzimuth;
			this.brightness = 100.0;
			this.distance = 100.0;
			this.elongation = DefaultElongation;
			this.isInnerSurfaceColored = DefaultInnerSurfaceColored;
			this.isInnerSurfaceLighted = DefaultInnerSurfaceLighted;
			// Request redrawing
			this.OnPropertyChanged(String.Empty);
		}

		#endregion


		#region IXmlSerializableElement

		public void WriteElement(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Writes the wrapper element; WriteXml only adds attributes to it.
			writer.WriteStartElement(XmlElementName, "http://www.vendor.example/micro/imaging/view/3D/2011");
			this.WriteXml(writer);
			writer.WriteEndElement();
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		#endregion


		#region IXmlSerializable

		public void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			// Attributes are applied in document order through the property setters.
			while (reader.MoveToNextAttribute())
			{
				switch (reader.LocalName)
				{
					case "IsInnerSurfaceLighted":
						// XmlConvert accepts only the XML boolean forms: true, false, 1 or 0.
						IsInnerSurfaceLighted = XmlConvert.ToBoolean(reader.Value);
						break;
					case "IsInnerSurfaceColored":
						// The element holds the effective value, which is false whenever unlit, so it is
						// compared with the effective value: an unlit false keeps the stored choice.
						Boolean isColored = XmlConvert.ToBoolean(reader.Value);
						if (isColored != IsInnerSurfaceColored)
							IsInnerSurfaceColored = isColored;
						break;

					case "Azimuth":
					case "Elongation":
					case "Brightness":
					case "Distance":
						// Numbers are parsed independently of culture, so a decimal point is
						// expected whatever the locale.
						Double dblVal = XmlConvert.ToDouble(reader.Value);
						switch (reader.LocalName)
						{
							case "Azimuth":
								this.Azimuth = dblVal;
								break;
							case "Elongation":
								this.Elongation = dblVal;
								break;
							case "Brightness":
								this.Brightness = dblVal;
								break;
							case "Distance":
								this.Distance = dblVal;
								break;
						}
						break;
				}
			}

			// Returns from the last attribute to the element and reads past its end, skipping any
			// child content.
			reader.LeaveElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// XmlConvert writes culture-invariant text and lowercase booleans, which is the form
			// ReadXml parses.
			writer.WriteAttributeString("Azimuth", XmlConvert.ToString(this.Azimuth));
			writer.WriteAttributeString("Elongation", XmlConvert.ToString(this.Elongation));
			writer.WriteAttributeString("Brightness", XmlConvert.ToString(this.Brightness));
			writer.WriteAttributeString("Distance", XmlConvert.ToString(this.Distance));
			// IsInnerSurfaceColored is written as its effective value, so it is false whenever
			// lighting is off.
			writer.WriteAttributeString("IsInnerSurfaceLighted", XmlConvert.ToString(this.IsInnerSurfaceLighted));
			writer.WriteAttributeString("IsInnerSurfaceColored", XmlConvert.ToString(this.IsInnerSurfaceColored));
		}

		#endregion
	}
}
