/*
 * Describes how finely the 3D view samples the volume, as a small value type: a step size per axis
 * and a cap on triangles for surface rendering. A field left at zero, as in
 * default(Render3dPrecision), reads back through its getter as a default (1 for each reduction,
 * 8192 triangles). Equality, hashing, ordering and XML all go through those getters, so an unset
 * instance and one set to the defaults behave alike. Ordering ranks by triangle cap first, then by
 * the product of the reductions, then by the single axes. WriteElement wraps the attributes from
 * WriteXml in a Precision element, and ReadXml takes them back from the attributes of the current
 * element.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Zenlelio.Micro;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// Holds precision settings for the 3D rendering in the view control.
    /// </summary>
    [XmlRoot(ElementName = Render3dPrecision.XmlElementName, Namespace = Render3dExtensions.XmlNamespace)]
    public struct Render3dPrecision : IComparable, IComparable<Render3dPrecision>, IXmlSerializableElement
	{
		/// <summary>
		/// Highest possible value for progressive reduction steps.
		/// </summary>
		public const int MaxReduction = 2097151;

        internal const string XmlElementName = "Precision";

		/// <summary>
		/// Zero means unset and reads as 8192. The property setter never stores less than 1, but
		/// the constructor stores its argument as given.
		/// </summary>
		private int maxTriangles;
		/// <summary>
		/// Zero means unset, and each reduction getter returns 1 for it; the setters store any
		/// other value unchanged.
		/// </summary>
		private int reductionX;
		private int reductionY;
		private int reductionZ;

		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dPrecision"/> class with
		/// with the same progressing reductions in both XY plane directions, disabling the
		/// reductions in z and specifying modes for quality represented.
		/// </summary>
		/// <param name="reductionXY">The amount of steps for the progressive reduction both in x and y.
		/// Specify 1 for highest quality with all data points.</param>
		/// <param name="maxNumberOfTriangles">The max number of triangles to be used during rendering.</param>
		public Render3dPrecision(int reductionXY, int maxNumberOfTriangles)
		{
			this.reductionX = reductionXY;
			this.reductionY = reductionXY;
			this.reductionZ = 1;

			this.maxTriangles = maxNumberOfTriangles;
		}

		/// <summary>
		/// Gets or sets the reduction step size in the X direction for rendering the slices with 3d.
		/// </summary>
		/// <value>The X reduction.</value>
		public int ReductionX
		{
			get
			{
				if (this.reductionX == 0)
				{
					return 1;
				}

				return this.reductionX;
			}

			set
			{
				this.reductionX = value;
			}
		}

		/// <summary>
		/// Gets or sets the reduction step size in the Y direction for rendering the slices with 3d.
		/// </summary>
		/// <value>The Y reduction.</value>
		public int ReductionY
		{
			get
			{
				if (this.reductionY == 0)
				{
					return 1;
				}

				return this.reductionY;
			}

			set
			{
				this.reductionY = value;
			}
		}

		/// <summary>
		/// Gets or sets the reduction step size in the Z direction for rendering the slices with 3d.
		/// </summary>
		/// <value>The Z reduction.</value>
		public int ReductionZ
		{
			get
			{
				if (this.reductionZ == 0)
				{
					return 1;
				}

				return this.reductionZ;
			}

			set
			{
				this.reductionZ = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of triangles allowed for a surface rendering.
		/// </summary>
		/// <value>The maximum number of triangles.</value>
		public int MaxNumberOfTriangles
		{
			get
			{
				if (this.maxTriangles == 0)
				{
					return 8192;
				}

				return this.maxTriangles;
			}

			set
			{
				// Clamping to at least 1 keeps the field from returning to zero, so the 8192
				// default applies only to an instance never given a cap: setting 0 or -5 stores 1.
				this.maxTriangles = Math.Max(1, value);
			}
		}

		/// <summary>
		/// Multiplied as long because the product of three int steps can exceed int range: 2000 ×
		/// 2000 × 2000 is 8,000,000,000. Only CompareTo uses it, and there a smaller product means
		/// finer sampling.
		/// </summary>
		private long ReductionFactor
		{
			get
			{
				// Values are already normalized by the corresponding getters
				long result = this.ReductionX;
				result = result * this.ReductionY;
				result = result * this.ReductionZ;
				return result;
			}
		}

		/// <summary>
		/// Compares two precision objects for number of triangles and reduction factors.
		/// </summary>
		/// <param name="obj1">Object 1.</param>
		/// <param name="obj2">Object 2.</param>
		/// <returns>True, if object 1 is more precise than object 2</returns>
		public static bool operator <(Render3dPrecision obj1, Render3dPrecision obj2)
		{
			// Goes by CompareTo, so this is true when obj1 has the lower triangle cap or, at an
			// equal cap, the larger reduction product; for example a cap of 4096 ranks below 8192
			// whatever the reductions.
			return obj1.CompareTo(obj2) < 0;
		}

		/// <summary>
		/// Compares two precision objects for number of triangles and reduction factors.
		/// </summary>
		/// <param name="obj1">Object 1.</param>
		/// <param name="obj2">Object 2.</param>
		/// <returns>True, if object 2 is less precise than object 1.</returns>
		public static bool operator >(Render3dPrecision obj1, Render3dPrecision obj2)
		{
			return obj1.CompareTo(obj2) > 0;
		}

		/// <summary>
		/// Checks two precision objects for identical values.
		/// </summary>
		/// <param name="obj1">Object 1.</param>
		/// <param name="obj2">Object 2.</param>
		/// <returns>True, if equal.</returns>
		public static bool operator ==(Render3dPrecision obj1, Render3dPrecision obj2)
		{
			return obj1.Equals(obj2);
		}

		/// <summary>
		/// Checks two precision objects for differences.
		/// </summary>
		/// <param name="obj1">Object 1.</param>
		/// <param name="obj2">Object 2.</param>
		/// <returns>True, if differences found.</returns>
		public static bool operator !=(Render3dPrecision obj1, Render3dPrecision obj2)
		{
			return !obj1.Equals(obj2);
		}

		/// <summary>
		/// Compares this object with another one.
		/// </summary>
		/// <param name="obj">The other object to compare this one with.</param>
		/// <returns>True, if identical to the other one.</returns>
		public override bool Equals(object obj)
		{
			if (!(obj is Render3dPrecision))
			{
				return false;
			}

			return this.Equals((Render3dPrecision)obj);
		}

		/// <summary>
		/// Compares this object with another one.
		/// </summary>
		/// <param name="obj">The other object to compare this one with.</param>
		/// <returns>True, if identical to the other one.</returns>
		public bool Equals(Render3dPrecision obj)
		{
			// Compares the normalized getters, not the fields, so a reduction field of 0 equals
			// one of 1, and an unset triangle cap equals an explicit 8192.
			bool isEqual = obj.ReductionX == this.ReductionX
				&& obj.ReductionY == this.ReductionY
				&& obj.ReductionZ == this.ReductionZ;
			isEqual &= this.MaxNumberOfTriangles == obj.MaxNumberOfTriangles;

			return isEqual;
		}

		/// <summary>
		/// Returns the hash code for the current instance.
		/// </summary>
		/// <returns>The hash code for the current instance.</returns>
		public override int GetHashCode()
		{
			// Built from the same getters as Equals, so equal instances get equal hashes. The
			// multiplications by 31 can leave int range and then wrap in an unchecked context.
			int hash = 17;
			hash = (hash * 31) + this.ReductionX;
			hash = (hash * 31) + this.ReductionY;
			hash = (hash * 31) + this.ReductionZ;
			hash = (hash * 31) + this.MaxNumberOfTriangles;

			return hash;
		}

		/// <summary>
		/// Compares this object to another one for number of triangles and reduction factors.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns>
		/// -1, if this one is less precise than the other one,
		/// 0, if both have the same precision,
		/// 1, if this one is more precise than the other one.
		/// </returns>
		public int CompareTo(object obj)
		{
			if (!(obj is Render3dPrecision))
			{
				// Null is not a Render3dPrecision either, so a null argument also ends here with
				// an ArgumentException rather than a positive result.
				throw new ArgumentException(obj + " is not a Render3dPrecision");
			}

			return this.CompareTo((Render3dPrecision)obj);
		}

		/// <summary>
		/// Compares this object to another one for number of triangles and reduction factors.
		/// </summary>
		/// <param name="other">The other object.</param>
		/// <returns>
		/// -1, if this one is less precise than the other one,
		/// 0, if both have the same precision,
		/// 1, if this one is more precise than the other one.
		/// </returns>
		public int CompareTo(Render3dPrecision other)
		{
			int toReturn;

			// Ties fall through five keys in turn. Example: both caps are 8192, A has reductions
			// 2, 2, 1 and B has 1, 1, 1; the products are 4 and 1, and for A
			// other.ReductionFactor.CompareTo(this.ReductionFactor) is 1.CompareTo(4) = -1, so A
			// ranks below B.
			toReturn = this.MaxNumberOfTriangles.CompareTo(other.MaxNumberOfTriangles);
			if (toReturn == 0)
			{
				toReturn = other.ReductionFactor.CompareTo(this.ReductionFactor);
			}

			if (toReturn == 0)
			{
				// The reduction keys compare other against this, so the smaller step ranks higher.
				// When the products match, z decides, then x, then y: 2, 1, 1 ranks below 1, 2, 1
				// because at x, other's 1 compared with this 2 gives -1.
				toReturn = other.ReductionZ.CompareTo(this.ReductionZ);
			}

			if (toReturn == 0)
			{
				toReturn = other.ReductionX.CompareTo(this.ReductionX);
			}

			if (toReturn == 0)
			{
				toReturn = other.ReductionY.CompareTo(this.ReductionY);
			}

			return toReturn;
		}

        #region IXmlSerializableElement

        public void WriteElement(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // WriteXml writes only attributes, so this wrapper supplies the Precision element in
            // the shared namespace; a caller that has already opened the element calls WriteXml
            // directly.
            writer.WriteStartElement(XmlElementName, Render3dExtensions.XmlNamespace);
            this.WriteXml(writer);
            writer.WriteEndElement();
        }

        #endregion IXmlSerializableElement

        #region IXmlSerializable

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

            // Each value is parsed as an int only once its name matches, so the attributes named
            // below must hold an integer or XmlConvert.ToInt32 throws; other attributes are skipped.
            // Attributes left out keep the values this instance already had.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "MaxNumberOfTriangles":
                        // Loaded through the setters, so a saved cap of 0 becomes 1, while
                        // reductions are taken as written.
                        this.MaxNumberOfTriangles = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "ReductionX":
                        this.ReductionX = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "ReductionY":
                        this.ReductionY = XmlConvert.ToInt32(reader.Value);
                        break;
                    case "ReductionZ":
                        this.ReductionZ = XmlConvert.ToInt32(reader.Value);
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

            // Writes the normalized getter values, so a default instance is saved as a cap of 8192
            // with reductions of 1, and reading that back yields an instance Equal to the
            // original.
            writer.WriteAttributeString("MaxNumberOfTriangles", XmlConvert.ToString(MaxNumberOfTriangles));
            writer.WriteAttributeString("ReductionX", XmlConvert.ToString(ReductionX));
            writer.WriteAttributeString("ReductionY", XmlConvert.ToString(ReductionY));
            writer.WriteAttributeString("ReductionZ", XmlConvert.ToString(ReductionZ));
        }

        #endregion IXmlSerializable
    }
}
