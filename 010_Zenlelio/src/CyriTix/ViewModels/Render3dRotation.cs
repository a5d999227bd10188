/*
 * Holds the orientation of the volume as three angles in degrees about the x, y and z axes, plus
 * the point the rotation turns about. The Rotation property composes the angles into one WPF
 * quaternion in z, y, x order. The RotateTransform3D constructor runs that composition backwards,
 * reading the angles off where the transform sends the unit axes. Equality compares the six
 * doubles exactly. The XML form stores them as attributes of a Rotation element, with angles
 * wrapped into 0 up to 360 on writing only.
 */
using System;
using System.Windows.Media.Media3D;
using System.Xml;
using System.Xml.Serialization;
using Zenlelio.Micro;
using CyriTix.View;

namespace CyriTix.ViewModels
{
	/// <summary>
	/// Holds angles as well as maximum boundaries for valid location points
	/// that rotations get calculated with.
	/// </summary>
    [XmlRoot(ElementName = XmlElementName, Namespace = Render3dExtensions.XmlNamespace)]
    public struct Render3dRotation : IXmlSerializableElement
	{
        internal const string XmlElementName = "Rotation";

		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dRotation"/> struct with specifed
		/// angles in x, y and z.
		/// </summary>
		/// <param name="angleX">The angle rotated around the x axis.</param>
		/// <param name="angleY">The angle rotated around the y axis.</param>
		/// <param name="angleZ">The angle rotated around the z axis.</param>
		public Render3dRotation(double angleX, double angleY, double angleZ) : this()
		{
			// The this() chain zero-fills the auto-property backing fields, which the compiler
			// demands in a struct constructor before property setters may be called.
			this.AngleX = angleX;
			this.AngleY = angleY;
			this.AngleZ = angleZ;
			this.CenterX = 0;
			this.CenterY = 0;
			this.CenterZ = 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dRotation"/> struct with a rotation
		/// object.
		/// </summary>
		/// <param name="rot">
		/// A <see cref="System.Windows.Media.Media3D.RotateTransform3D"/> containing the
		/// rotation data.
		/// </param>
		public Render3dRotation(RotateTransform3D rot) : this()
		{
			Vector3D[] ids = { new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1) };
			// This is where the rotation sends the x axis. In the z, y, x composition the x angle
			// leaves the x axis alone, so its image depends only on the y and z angles.
			Vector3D newAxis = rot.Transform(ids[0]);

			// The factor converts the radians of Math.Atan2 to degrees. Example: 90 degrees about
			// z sends x to (0, 1, 0), and atan2(1, 0) gives AngleZ = 90.
			this.AngleZ = 57.29577951308232 * Math.Atan2(newAxis.Y, newAxis.X);

			// Create a rotation quaternion from our angles, ordered as:(z, y, x)
			Quaternion rotation = new Quaternion(ids[2], -this.AngleZ);
			RotateTransform3D inv = new RotateTransform3D(new QuaternionRotation3D(rotation), rot.CenterX, rot.CenterY, rot.CenterZ);

			// Turning back by -AngleZ about z drops the x image into the xz plane, leaving only
			// the y part of the rotation.
			newAxis = inv.Transform(newAxis);
			// Turning x by a positive angle a about y points it toward negative z, giving (cos a,
			// 0, -sin a); atan2 of z and x therefore yields -a, which the minus sign undoes.
			this.AngleY = -57.29577951308232 * Math.Atan2(newAxis.Z, newAxis.X);

			// Adds the inverse y turn to the inverse z turn, so that inv now undoes both.
			rotation = new Quaternion(ids[1], -this.AngleY) * rotation;
			inv.Rotation = new QuaternionRotation3D(rotation);

			// The z axis is used here because the x angle leaves the x axis fixed. After undoing z
			// and y only the x turn remains, which sends z to (0, -sin a, cos a), so atan2(y, z)
			// is -a and is again negated.
			newAxis = inv.Transform(rot.Transform(ids[2]));
			this.AngleX = -57.29577951308232 * Math.Atan2(newAxis.Y, newAxis.Z);

			// The center is copied from rot as given.
			this.CenterX = rot.CenterX;
			this.CenterY = rot.CenterY;
			this.CenterZ = rot.CenterZ;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dRotation"/> struct with specifed
		/// angles and rotation center point.
		/// </summary>
		/// <param name="angleX">The angle rotated around the x axis.</param>
		/// <param name="angleY">The angle rotated around the y axis.</param>
		/// <param name="angleZ">The angle rotated around the z axis.</param>
		/// <param name="centerX">The x coordinate of the rotation center point.</param>
		/// <param name="centerY">The y coordinate of the rotation center point.</param>
		/// <param name="centerZ">The z coordinate of the rotation center point.</param>
		public Render3dRotation(double angleX, double angleY, double angleZ, double centerX, double centerY, double centerZ)
			: this()
		{
			this.AngleX = angleX;
			this.AngleY = angleY;
			this.AngleZ = angleZ;
			this.CenterX = centerX;
			this.CenterY = centerY;
			this.CenterZ = centerZ;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dRotation"/> struct with specifed
		/// angle legs to share around a given axis and defaults for the center.
		/// </summary>
		/// <param name="axis">The axis to apply the angle legs to.</param>
		/// <param name="angle">The angle to put on the rotation value of the specified axis.</param>
		public Render3dRotation(ImageDimension axis, double angle) : this()
		{
			// Only the chosen angle is set; the other angles and the center stay zero from this().
			// Example: (ImageDimension.Y, 30) gives AngleY 30 and all else 0, and any other axis
			// value throws ArgumentException.
			switch (axis)
			{
				case ImageDimension.X:
					this.AngleX = angle;
					break;
				case ImageDimension.Y:
					this.AngleY = angle;
					break;
				case ImageDimension.Z:
					this.AngleZ = angle;
					break;
				default:
					throw new ArgumentException("Axis must be X, Y, or Z.", "axis");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Render3dRotation"/> struct with specifed
		/// angle legs to share around a given projection plane and defaults for the center.
		/// </summary>
		/// <param name="invariantPlane">The image plane that defines it's invariant oriental axis for rotations.</param>
		/// <param name="angle">The angle to put on the rotation value of the specified axis.</param>
		internal Render3dRotation(ImagePlane invariantPlane, double angle) : 
            this(Render3dExtensions.GetOrthogonalAxis(invariantPlane), angle)
		{
		}

		/// <summary>
		/// Gets or sets the angle rotated around the x axis.
		/// </summary>
		/// <value>The x angle.</value>
		public double AngleX { get; set; }

		/// <summary>
		/// Gets or sets the angle rotated around the y axis.
		/// </summary>
		/// <value>The y angle.</value>
		public double AngleY { get; set; }

		/// <summary>
		/// Gets or sets the angle rotated around the z axis.
		/// </summary>
		/// <value>The z angle.</value>
		public double AngleZ { get; set; }

		/// <summary>
		/// Gets or sets the x coordinate value of the center point.
		/// </summary>
		/// <value>The X coordinate value.</value>
		public double CenterX { get; set; }

		/// <summary>
		/// Gets or sets the y coordinate value of the center point.
		/// </summary>
		/// <value>The Y coordinate value.</value>
		public double CenterY { get; set; }

		/// <summary>
		/// Gets or sets the z coordinate value of the center point.
		/// </summary>
		/// <value>The Z coordinate value.</value>
		public double CenterZ { get; set; }

		/// <summary>
		/// Gets or sets the point that this rotation is centered about.
		/// </summary>
		/// <value>A <see cref="Media3D.Point3D"/> that describes the point about
		/// which this rotation is centered about.</value>
		public Point3D Center
		{
			get
			{
				// Built fresh on each read; because the struct is a value type, setting Center
				// changes only the instance it is called on.
				return new Point3D(this.CenterX, this.CenterY, this.CenterZ);
			}

			set
			{
				this.CenterX = value.X;
				this.CenterY = value.Y;
				this.CenterZ = value.Z;
			}
		}

		/// <summary>
		/// Gets a rotation 3D describing this rotation.
		/// </summary>
		/// <value>A <see cref="Media3D.QuaternionRotation3D"/> that describes this
		/// rotation.</value>
		public QuaternionRotation3D Rotation
		{
			get
			{
				Vector3D[] axis = { new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1) };
				// The product is Rz·Ry·Rx, so a vector is turned about x first, then y, then z.
				// The RotateTransform3D constructor relies on this order when it reads AngleZ and
				// AngleY from the x axis. Example: AngleZ 90 with the others at 0 sends x to y.
				Quaternion q = new Quaternion(axis[2], this.AngleZ);

				// Order of rotations matters! Must be ZYX. Quaternions don't form a
				// commutative group.
				q *= new Quaternion(axis[1], this.AngleY);
				q *= new Quaternion(axis[0], this.AngleX);

				return new QuaternionRotation3D(q);
			}
		}

		/// <summary>
		/// Compares two rotation structs for equality.
		/// </summary>
		/// <param name="x">Rotation struct A to be compared.</param>
		/// <param name="y">Rotation struct B to be compared.</param>
		/// <returns><c>true</c>, if equal, otherwise <c>false</c></returns>
		public static bool operator ==(Render3dRotation x, Render3dRotation y)
		{
			// Doubles are compared exactly, so 0 and 360 compare unequal although they describe
			// the same turn. Angles can also compare unequal when they differ only by rounding
			// from the conversion out of a RotateTransform3D.
			return x.AngleX == y.AngleX &&
				x.AngleY == y.AngleY &&
				x.AngleZ == y.AngleZ &&
				x.CenterX == y.CenterX &&
				x.CenterY == y.CenterY &&
				x.CenterZ == y.CenterZ;
		}

		/// <summary>
		/// Compares two rotation structs for inequality.
		/// </summary>
		/// <param name="x">Rotation struct A to be compared.</param>
		/// <param name="y">Rotation struct B to be compared.</param>
		/// <returns><c>true</c>, if not equal, otherwise <c>false</c></returns>
		public static bool operator !=(Render3dRotation x, Render3dRotation y)
		{
			return !(x == y);
		}

		/// <summary>
		/// Compares with a given object.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns><c>true</c>, if equal, otherwise <c>false</c></returns>
		public override bool Equals(object obj)
		{
			return (obj is Render3dRotation) && (this == (Render3dRotation)obj);
		}

		/// <summary>
		/// Compares with another rotation corner.
		/// </summary>
		/// <param name="obj">The other object.</param>
		/// <returns><c>true</c>, if equal, otherwise <c>false</c></returns>
		public bool Equals(Render3dRotation obj)
		{
			return this == obj;
		}

		/// <summary>
		/// Gets the hash code.
		/// </summary>
		/// <returns>A hash code for this instance, suitable for use in hashing
		/// algorithms and data structures like a hash table.</returns>
		public override int GetHashCode()
		{
			// Uses the same six values as ==, so equal rotations hash alike. XOR ignores order, so
			// swapping two angles gives the same hash: (10, 20, 0) and (20, 10, 0) collide.
			int hash = this.AngleX.GetHashCode() ^ this.AngleY.GetHashCode() ^ this.AngleZ.GetHashCode();
			hash ^= this.CenterX.GetHashCode() ^ this.CenterY.GetHashCode() ^ this.CenterZ.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Gets enriched information about instance.
		/// </summary>
		/// <returns>Info.</returns>
		public override string ToString()
		{
			// Each value is formatted with three decimals in the current culture, so the decimal
			// separator depends on the machine's settings.
			System.Text.StringBuilder text = new System.Text.StringBuilder("{");
			text.Append("AngleX: ").AppendFormat("{0:F3}", this.AngleX).Append("; ");
			text.Append("AngleY: ").AppendFormat("{0:F3}", this.AngleY).Append("; ");
			text.Append("AngleZ: ").AppendFormat("{0:F3}", this.AngleZ).Append("; ");

			text.Append("CenterX: ").AppendFormat("{0:F3}", this.CenterX).Append("; ");
			text.Append("CenterY: ").AppendFormat("{0:F3}", this.CenterY).Append("; ");
			text.Append("CenterZ: ").AppendFormat("{0:F3}", this.CenterZ).Append('}');

			return text.ToString();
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

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "AngleX":
                        this.AngleX = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "AngleY":
                        this.AngleY = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "AngleZ":
                        this.AngleZ = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "CenterX":
                        this.CenterX = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "CenterY":
                        this.CenterY = XmlConvert.ToDouble(reader.Value);
                        break;
                    case "CenterZ":
                        this.CenterZ = XmlConvert.ToDouble(reader.Value);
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

            writer.WriteAttributeString("CenterX", XmlConvert.ToString(this.CenterX));
            writer.WriteAttributeString("CenterY", XmlConvert.ToString(this.CenterY));
            writer.WriteAttributeString("CenterZ", XmlConvert.ToString(this.CenterZ));

            // Angles are wrapped before writing, so a rotation with AngleX -90 reads back as 270
            // and no longer compares equal to the original under the exact ==.
            writer.WriteAttributeString("AngleX", XmlConvert.ToString(NormalizeAngle(this.AngleX)));
            writer.WriteAttributeString("AngleY", XmlConvert.ToString(NormalizeAngle(this.AngleY)));
            writer.WriteAttributeString("AngleZ", XmlConvert.ToString(NormalizeAngle(this.AngleZ)));
        }

        #endregion IXmlSerializable

        private static double NormalizeAngle(double angle)
        {
            // In C#, % keeps the sign of the dividend, so adding 360 lifts negative remainders and
            // the second % folds 360 back to 0. Examples: -90 gives -90, then 270, then 270; 720
            // gives 0, then 360, then 0; 370 gives 10.
            return (360 + (angle % 360)) % 360;
        }
    }
}
