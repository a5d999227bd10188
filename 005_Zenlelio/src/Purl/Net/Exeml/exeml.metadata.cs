namespace Purl.Net.Exeml
{
	using System;
	using System.Diagnostics;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;

	/// <summary>Contains metadata associated with an Exeml collection of datasets.</summary>
	/// <remarks>Metadata adheres to the DCMI specification, see: http://dublincore.org/documents/dces/.</remarks>
	[XmlRootAttribute( ElementName = "metadata", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false )]
	public class ExemlMetadata : Element, IXmlSerializableElement, IXmlSerializable
	{
		/// <summary>The target namespace of the DCMI schema: http://purl.org/dc/elements/1.1/.</summary>
		public const string Namespace = "http://purl.org/dc/elements/1.1/";

		private readonly Lazy<FreezableCollection<string>> creator;

		private readonly Lazy<FreezableCollection<string>> contributor;

		private readonly Lazy<FreezableCollection<string>> coverage;

		private readonly Lazy<FreezableCollection<string>> description;

		private readonly Lazy<FreezableCollection<string>> format;

		private readonly Lazy<FreezableCollection<string>> language;

		private readonly Lazy<FreezableCollection<string>> publisher;

		private readonly Lazy<FreezableCollection<string>> relation;

		private readonly Lazy<FreezableCollection<string>> rights;

		private readonly Lazy<FreezableCollection<string>> source;

		private readonly Lazy<FreezableCollection<string>> subject;

		private readonly Lazy<FreezableCollection<string>> dctype;

		/// <summary>
		/// Same order in every instance, so Add can pair the fields of two metadata objects by
		/// index.
		/// </summary>
		private readonly Lazy<FreezableCollection<string>>[] lazyFields;
        
		private string titleField = "Exeml Collection";

		private Guid identifierField = System.Guid.NewGuid();

		private DateTime dateField = System.DateTime.UtcNow;


		/// <summary>Initializes a new instance of the <see cref="ExemlMetadata"/> class.</summary>
		public ExemlMetadata()
		{
			// Each FreezableCollection<string> is created only on demand, using the Lazy<T> class.
			this.creator = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.contributor = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.coverage = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.description = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.format = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.language = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.publisher = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.relation = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.rights = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.source = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.subject = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			this.dctype = new Lazy<FreezableCollection<string>>( this.CreateFreezableCollection<string> );
			// Any new collection field must be appended here too, or Reset, Freeze and Add will
			// skip it.
			this.lazyFields = new[] {
				creator, contributor, coverage, description, format,
				language, publisher, relation, rights, source, subject,
				dctype
			};
		}


		/// <summary>Gets the person or organization that contributes to this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Contributor
		{
			get { return this.contributor.Value; }
		}

		/// <summary>Gets the coverage of the datasets in this collection.</summary>
		public FreezableCollection<string> Coverage
		{
			get { return this.coverage.Value; }
		}

		/// <summary>Gets the person or organization that creates this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Creator
		{
			get { return this.creator.Value; }
		}

		/// <summary>Gets describes this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Description
		{
			get { return this.description.Value; }
		}

		/// <summary>Gets the file formats applicable to this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Format
		{
			get { return this.format.Value; }
		}

		/// <summary>Gets the language applicable to this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Language
		{
			get { return this.language.Value; }
		}

		/// <summary>Gets the company that publishes this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Publisher
		{
			get { return this.publisher.Value; }
		}

		/// <summary>Gets the references to resources related to this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Relation
		{
			get { return this.relation.Value; }
		}

		/// <summary>Gets the general rights notice for this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Rights
		{
			get { return this.rights.Value; }
		}

		/// <summary>Gets the reference to a related collection from which this collection of datasets is derived (0..n).</summary>
		public FreezableCollection<string> Source
		{
			get { return this.source.Value; }
		}

		/// <summary>Gets the subject matter of this collection of datasets (0..n).</summary>
		public FreezableCollection<string> Subject
		{
			get { return this.subject.Value; }
		}

		/// <summary>Gets the nature of genre of this collection of datasets (0..n).</summary>
		public FreezableCollection<string> DCType
		{
			get { return this.dctype.Value; }
		}


		/// <summary>Gets or sets the name given to this collection of datasets.</summary>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="value"/> is null (Nothing in Visual Basic).
		///	</exception>
		public string Title
		{
			get { return this.titleField; }
			set
			{
				this.WritePreamble();
				if ( null == value ) throw new ArgumentNullException( "value" );
				string val = value.NormalizeSpace();
				if ( this.titleField != val )
				{
					this.titleField = val;
					this.OnPropertyChanged( "Title" ); this.WritePostscript();
				}
			}
		}

		/// <summary>Gets the unique identifier for this collection of datasets.</summary>
		/// <remarks>
		///		You should dynamically supply a GUID or a UUID so that the same GUID always has the same resource.
		///		This is called 'Identifier' in the metadata specification.
		/// </remarks>
		public Guid Identifier
		{
			get { return this.identifierField; }
			private set // Use the setter only once as the file is created, and only via deserialization.
			{
				this.WritePreamble();
				if ( this.identifierField == value ) return;
				this.identifierField = value;
				this.OnPropertyChanged( "Identifier" ); this.WritePostscript();
			}
		}

		/// <summary>Date when the dataset or collection was made available (aka 'Cataloged' in metadata spec).</summary>
		public DateTime Date
		{
			get { return this.dateField; }
			set
			{
				this.WritePreamble();
				if ( this.dateField.Equals( value ) ) return;
				this.dateField = value;
				this.OnPropertyChanged( "Date" ); this.WritePostscript();
			}
		}

		/// <summary>Gets or sets the identifier for this dataset or collection in a string representation.</summary>
		/// <remarks>
		///		This xml element is called 'Identifier' in the metadata specification.
		/// </remarks>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="value"/> is null (Nothing in Visual Basic).
		///	</exception>
		private string XmlIdentifierElementString
		{
			// Gets the condensed string containing the uuid as a string prefixed with 'urn:uuid:'
			get { return "urn:uuid:" + this.identifierField.ToString(); }
			set
			{
				this.WritePreamble();
				if ( null == value ) throw new ArgumentNullException( "value" );
				// Comparing against the formatted form first avoids a parse and a change event
				// when the identifier is unchanged.
				if ( this.XmlIdentifierElementString == value ) return;
				try
				{
					if ( value.StartsWith( "urn:uuid:", StringComparison.Ordinal ) )
					{ // Strip the first 9 characters and convert to a Guid.
						string uuid = value.Substring( 9 );
						this.Identifier = new Guid( uuid );
						// A value without the prefix or with a malformed GUID is traced and
						// ignored, keeping the current identifier.
						this.WritePostscript();
					}
					else
						Trace.TraceWarning( "/exeml/metadata/dc:identifier " + value + " does not start with \"urn:uuid:\"" );
				}
				catch ( FormatException exception ) { Trace.TraceWarning( "Cannot parse the UUID at /exeml/metadata/dc:identifier " + exception.ToString() ); }
			}
		}


		/// <summary>Writes the XML representation of this instance into the supplied <paramref name="writer"/> object.</summary>
		/// <param name="writer">The output stream where the XML content must be written to.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is a null reference (Nothing in Visual Basic).</exception>
		public void WriteElement( XmlWriter writer )
		{
			if ( writer == null ) throw new ArgumentNullException( "writer" );
			writer.WriteStartElement( "metadata", "http://purl.org/NET/exeml/1.0" );
			this.WriteXml( writer );
			writer.WriteEndElement();
		}

		/// <summary>Writes the XML representation of this instance into the supplied <paramref name="writer"/> object.</summary>
		/// <param name="writer">The output stream where the XML content must be written to.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is a null reference (Nothing in Visual Basic).</exception>
		public virtual void WriteXml( XmlWriter writer )
		{
			if ( writer == null ) throw new ArgumentNullException( "writer" );
			// Declares the dc prefix once on this element so every child below is written with it
			// rather than with repeated declarations.
			writer.WriteAttributeString( "xmlns", "dc", null, Namespace );
			writer.WriteElementString( "title", Namespace, this.Title );
			writer.WriteElementString( "identifier", Namespace, this.XmlIdentifierElementString );
			writer.WriteStartElement( "date", Namespace );
			writer.WriteValue( this.Date );
			writer.WriteEndElement();
			WriteMetadata( writer, this.contributor, "contributor" );
			WriteMetadata( writer, this.coverage, "coverage" );
			WriteMetadata( writer, this.creator, "creator" );
			WriteMetadata( writer, this.dctype, "type" );
			WriteMetadata( writer, this.description, "description" );
			WriteMetadata( writer, this.format, "format" );
			WriteMetadata( writer, this.language, "language" );
			WriteMetadata( writer, this.publisher, "publisher" );
			WriteMetadata( writer, this.relation, "relation" );
			WriteMetadata( writer, this.rights, "rights" );
			WriteMetadata( writer, this.source, "source" );
			WriteMetadata( writer, this.subject, "subject" );
		}

		/// <summary>Reads the XML serialization of the DCMI metadata from the specified <paramref name="reader"/> into this instance.</summary>
		/// <param name="reader">The source stream to read the data from.</param>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="reader"/> is null (Nothing in Visual Basic).
		///	</exception>
		/// <exception cref="Purl.Net.Exeml.ExemlParseException">
		///		<paramref name="reader"/> contains an invalid ExeML metadata representation.
		///	</exception>
		public virtual void ReadXml( XmlReader reader )
		{
			if ( reader == null ) throw new ArgumentNullException( "reader" );
			reader.CheckExemlStartElement( "metadata" );
			// Reset clears the collections so reading does not append to earlier values; title,
			// identifier and date are overwritten next.
			this.Reset();
			reader.Read();
			reader.MoveToContent();
			// Title, identifier and date are read in fixed order and are required; the repeating
			// elements that follow may come in any order.
			this.Title = reader.ReadElementString( "title", Namespace );
			reader.MoveToContent();
			this.XmlIdentifierElementString = reader.ReadElementString( "identifier", Namespace );
			reader.MoveToContent();
			this.Date = reader.ReadElementContentAsDateTime( "date", Namespace );
			reader.MoveToContent();

			// The loop ends at the first element outside the DC namespace or at the end tag, which
			// CheckExemlEndElement then verifies.
			while ( reader.IsStartElement() && reader.NamespaceURI == Namespace )
			{
				switch ( reader.LocalName )
				{
				case "contributor": this.Contributor.Add( reader.ReadElementString() ); break;
				case "coverage": this.Coverage.Add( reader.ReadElementString() ); break;
				case "creator": this.Creator.Add( reader.ReadElementString() ); break;
				case "type": this.DCType.Add( reader.ReadElementString() ); break;
				case "description": this.Description.Add( reader.ReadElementString() ); break;
				case "format": this.Format.Add( reader.ReadElementString() ); break;
				case "language": this.Language.Add( reader.ReadElementString() ); break;
				case "publisher": this.Publisher.Add( reader.ReadElementString() ); break;
				case "relation": this.Relation.Add( reader.ReadElementString() ); break;
				case "rights": this.Rights.Add( reader.ReadElementString() ); break;
				case "source": this.Source.Add( reader.ReadElementString() ); break;
				case "subject": this.Subject.Add( reader.ReadElementString() ); break;
				// Any DC element not listed here is rejected with its position rather than
				// skipped.
				default: throw ExemlParseException.UnexpectedContent( reader, '<' + reader.LocalName + '>' );
				}
				reader.MoveToContent();
			}

			reader.CheckExemlEndElement( "metadata" );
			reader.ReadEndElement();
		}

		XmlSchema IXmlSerializable.GetSchema() { return null; }


		/// <summary>Adds all the constituent metadata information to this instance.</summary>
		/// <param name="metadata">The source of the metadata.</param>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="metadata"/> is a null reference (Nothing in Visual Basic).
		///	</exception>
		/// <exception cref="System.ArgumentException">
		///		<paramref name="metadata"/> has a different <see cref="Identifier"/> to the current instance.
		///	</exception>
		public void Add( ExemlMetadata metadata )
		{
			if ( metadata == null ) throw new ArgumentNullException( "metadata" );
			if ( metadata.Identifier != this.Identifier )
				throw new ArgumentException( "Different identifier.", "metadata" );
			// Title follows the newer date, so merging keeps the title of the most recent
			// metadata; on equal dates the current title stays.
			if ( metadata.Date > this.Date )
			{ // Update date always to be the latest.
				this.Date = metadata.Date;
				this.Title = metadata.Title;
			}
			for ( int i = 0; i < this.lazyFields.Length; ++i )
				AddAllNew( this.lazyFields[i], metadata.lazyFields[i] );
		}

		/// <summary>Resets this instance to the default state.</summary>
		/// <remarks>All metadata strings are cleared.</remarks>
		public void Reset()
		{
			this.WritePreamble();
			foreach ( Lazy<FreezableCollection<string>> @field in this.lazyFields )
				if ( @field.IsValueCreated ) @field.Value.Clear();
		}

		/// <summary>Creates a deep copy of the ExemlMetadata instance, containing all the freezable collections.</summary>
		/// <returns>A Deep Copy of this instance.</returns>
		public override ExemlFreezable Clone()
		{
			return this.CreateDeepCopy();
		}

		/// <summary>Freezes all the constituent non-derived freezable objects.</summary>
		protected override void FreezeCore()
		{
			base.FreezeCore();
			foreach ( Lazy<FreezableCollection<string>> @field in this.lazyFields )
				if ( @field.IsValueCreated && !@field.Value.IsFrozen ) @field.Value.Freeze();
		}


		private static void AddAllNew( Lazy<FreezableCollection<string>> target, Lazy<FreezableCollection<string>> source )
		{
			// Reading Value on the source would create an empty collection just to iterate it, so
			// uncreated sources are skipped.
			if ( !source.IsValueCreated ) return;
			foreach ( string value in source.Value )
				if ( !target.Value.Contains( value ) ) target.Value.Add( value );
		}

		private static void WriteMetadata( XmlWriter writer, Lazy<FreezableCollection<string>> field, string localName )
		{
			// Uncreated collections are skipped, so empty fields add no elements and are not
			// created by writing.
			if ( !field.IsValueCreated ) return;
			foreach ( string value in field.Value )
				writer.WriteElementString( localName, Namespace, value );
		}
	}
}
