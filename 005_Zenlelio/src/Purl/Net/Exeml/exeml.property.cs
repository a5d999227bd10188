namespace Purl.Net.Exeml
{
	using System;
	using System.Globalization;
	using System.Text;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;	//	Used by IXmlSerializer.

	/// <summary>Defines the property structure of a named material.</summary>
	/// <remarks>This structure can define characteristics like refractive index and temperature.</remarks>
	[Serializable]
	[XmlRootAttribute( ElementName = "property", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false )]
	public class ExemlProperty : Element, IXmlSerializableElement, IXmlSerializable
	{
		private string unitField = null;

		private string nameField = "name";

		private string valueField = "value";


		/// <summary>Initializes a new instance of the <see cref="ExemlProperty"/> class.</summary>
		public ExemlProperty() { }

		/// <summary>Initializes a new instance of the <see cref="ExemlProperty"/> class.</summary>
		/// <param name="name">The lower-case name of this property.</param>
		/// <param name="value">The set value of this property.</param>
		public ExemlProperty( string name, string value )
		{
			// Unlike the setters, these constructors store the arguments as given, with no
			// lower-casing, normalizing or numeric check.
			this.nameField = name;
			this.valueField = value;
		}

		/// <summary>Initializes a new instance of the <see cref="ExemlProperty"/> class.</summary>
		/// <param name="name">The lower-case name of this property.</param>
		/// <param name="value">The set value of this property.</param>
		/// <param name="unit">The unit of the value.</param>
		public ExemlProperty( string name, double value, string unit )
		{
			this.nameField = name;
			// Invariant culture keeps the decimal point a '.', e.g. 1.33 is stored as "1.33"
			// regardless of the user's locale.
			this.valueField = value.ToString( CultureInfo.InvariantCulture );
			this.unitField = unit;
		}

		/// <summary>Copy constructor. Initializes a new instance of the <see cref="ExemlProperty"/> to be equal to <paramref name="other"/>.</summary>
		/// <param name="other">The other instance.</param>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="other"/> is a null reference (Nothing in Visual Basic).
		///	</exception>
		protected ExemlProperty( ExemlProperty other )
		{
			if ( null == other ) throw new ArgumentNullException( "other" );
			this.unitField = other.unitField;
			this.valueField = other.valueField;
			this.nameField = other.nameField;
		}


		/// <summary>Gets or sets the lower-case identifier for this property.</summary>
		/// <exception cref="System.ArgumentNullException">
		/// 	<paramref name="value"/> is null (Nothing in Visual Basic).
		///	</exception>
		public string Name
		{
			get { return this.nameField; }
			set
			{ // Value is always reset to be lower case.
				this.WritePreamble();
				if ( null == value ) throw new ArgumentNullException( "value" );
				// Lower-cased before normalizing, so " Refractive  Index" becomes "refractive
				// index".
				string val = value.ToLowerInvariant();
				val = val.NormalizeSpace();
				if ( this.nameField != val )
				{
					this.nameField = val;
					this.OnPropertyChanged( "Name" );
					this.WritePostscript();
				}
			}
		}

		/// <summary>Gets or sets the value of this property.</summary>
		/// <exception cref="System.ArgumentNullException">The set value is null.</exception>
		/// <exception cref="System.ArgumentException">The value is not a valid Double when Unit is not null (Nothing in Visual Basic).</exception>
		public string Value
		{
			get { return this.valueField; }
			set
			{
				this.WritePreamble();
				if ( null == value ) throw new ArgumentNullException( "value" );
				double dummy;
				// A property is numeric exactly when it has a non-empty unit, and its value must
				// then parse as a double.
				if ( this.IsNumeric && !double.TryParse( value, NumberStyles.Float, CultureInfo.InvariantCulture, out dummy ) )
					throw new ArgumentException( "The Value of a Property with a Unit must be numeric.", "value" );
				string val = value.NormalizeSpace();
				if ( this.valueField != val )
				{
					this.valueField = val;
					this.OnPropertyChanged( "Value" ); this.WritePostscript();
				}
			}
		}

		/// <summary>Gets or sets the unit value for this property.</summary>
		public string Unit
		{
			get { return this.unitField; }
			set
			{
				this.WritePreamble();
				// A null unit stays null; an empty string after normalizing also counts as
				// non-numeric.
				string val = null == value ? value : value.NormalizeSpace();
				if ( this.unitField != val )
				{
					bool wasNum = this.IsNumeric;
					this.unitField = val;
					double dummy;
					// If it was not numeric, but now it is, make sure the value is numeric
					if ( !wasNum && this.IsNumeric && !double.TryParse( this.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out dummy ) )
						this.Value = "0";
					// If it changed from numeric to non-numeric or viceversa, raise the change event
					if ( wasNum ^ this.IsNumeric ) this.OnPropertyChanged( "IsNumeric" );
					this.OnPropertyChanged( "Unit" );
					this.WritePostscript();
				}
			}
		}

		/// <summary>Gets a value indicating whether this is a numeric property.</summary>
		/// <value>A value indicating whether this property is numeric.</value>
		public bool IsNumeric { get { return !String.IsNullOrEmpty( this.Unit ); } }


		/// <summary>Writes the XML representation of this instance into the supplied <paramref name="writer"/> object.</summary>
		/// <param name="writer">The output stream where the XML content must be written to.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is a null reference (Nothing in Visual Basic).</exception>
		public void WriteElement( XmlWriter writer )
		{
			if ( writer == null ) throw new ArgumentNullException( "writer" );
			writer.WriteStartElement( "property", "http://purl.org/NET/exeml/1.0" );
			this.WriteXml( writer );
			writer.WriteEndElement();
		}

		/// <summary>Writes the XML representation of this instance into the supplied <paramref name="writer"/> object.</summary>
		/// <param name="writer">The output stream where the XML content must be written to.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is a null reference (Nothing in Visual Basic).</exception>
		public virtual void WriteXml( XmlWriter writer )
		{
			if ( writer == null ) throw new ArgumentNullException( "writer" );
			writer.WriteAttributeString( "name", this.Name );
			writer.WriteAttributeString( "value", this.Value );
			// The unit attribute is written only for numeric properties, so an empty unit is never
			// serialized.
			if ( this.IsNumeric )
				writer.WriteAttributeString( "unit", this.Unit );
		}

		/// <summary>Reads the XML serialization of this instance from the supplied <paramref name="reader"/>.</summary>
		/// <param name="reader">The source stream to read the data from.</param>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="reader"/> is null (Nothing in Visual Basic).
		///	</exception>
		/// <exception cref="Purl.Net.Exeml.ExemlParseException">
		///		<paramref name="reader"/> contains an invalid ExeML representation.
		///	</exception>
		public virtual void ReadXml( XmlReader reader )
		{
			if ( reader == null ) throw new ArgumentNullException( "reader" );
			reader.CheckExemlStartElement( "property" );
			// Name must come first and Value before Unit: Value is checked against the unit still
			// held from before, and Unit then coerces a non-numeric value.
			this.Name = reader.GetAttribute( "name" );
			this.Value = reader.GetAttribute( "value" );
			this.Unit = reader.GetAttribute( "unit" );
			if ( reader.IsEmptyElement ) { reader.Read(); return; }
			reader.Read();
			reader.MoveToContent();
			reader.CheckExemlEndElement( "property" );
			reader.ReadEndElement();
		}

		XmlSchema IXmlSerializable.GetSchema() { return null; }


		/// <summary>Creates a deep copy of this instance.</summary>
		/// <returns>A Deep Copy of this instance.</returns>
		public override ExemlFreezable Clone()
		{
			return new ExemlProperty( this );
		}

		/// <summary>Determines if the <paramref name="obj"/> object is equal to the current instance.</summary>
		/// <param name="obj">The object object to compare with the current instance.</param>
		/// <returns>
		///		Returns a boolean indicating if the two instances are equal.
		///	</returns>
		public override bool Equals( Object obj )
		{
			if ( obj == this ) return true;
			ExemlProperty other = obj as ExemlProperty;
			return ( null != other ) &&
				other.Name == this.Name &&
				other.Value == this.Value &&
				other.Unit == this.Unit;
		}

		/// <summary>Determines if the <paramref name="property"/> object is equal to the current <see cref="ExemlProperty"/> instance.</summary>
		/// <param name="property">The object to compare the current instance to.</param>
		/// <returns>Returns a boolean value indicating whether the objects are equal.</returns>
		public bool Equals( ExemlProperty property )
		{
			return ( property == this ) ||
				( null != property ) &&
				property.Name == this.Name &&
				property.Value == this.Value &&
				property.Unit == this.Unit;
		}

		/// <summary>Gets an unique hash code for this property instance.</summary>
		/// <returns>The hash code for this instance.</returns>
		public override int GetHashCode()
		{
			int hash = 17;
			// Name is never null through the setter, so it is hashed without a null check.
			hash = 31 * hash + this.Name.GetHashCode();
			hash = 31 * hash + ( this.Value == null ? 0 : this.Value.GetHashCode() );
			hash = 31 * hash + ( this.Unit == null ? 0 : this.Unit.GetHashCode() );
			return hash;
		}

		/// <summary>Returns a String that represents the current property instance.</summary>
		/// <returns>A String that represents the current property instance.</returns>
		public override String ToString()
		{
			var sb = new StringBuilder();
			sb.Append( this.Name ).Append( ": " );
			sb.Append( this.Value );
			// A unit of "1" marks a dimensionless value and is left out, so "index: 1.33" rather
			// than "index: 1.33 1".
			if ( this.IsNumeric && "1" != this.Unit ) sb.Append( ' ' ).Append( this.Unit );
			return sb.ToString();
		}
	}
}
