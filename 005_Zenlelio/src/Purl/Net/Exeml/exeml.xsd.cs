namespace Purl.Net.Exeml
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;
	using System.Xml.Schema;	//	Used by IXmlSerializer.

	/// <summary>Class representing the root element of an eXeml dataset as defined by the http://purl.org/NET/exeml/1.0 XML Schema.</summary>
	/// <remarks>All XML lements contained in the 'http://purl.org/NET/exeml/1.0' schema.</remarks>
	[XmlRootAttribute( ElementName = "dataset", Namespace = "http://purl.org/NET/exeml/1.0", IsNullable = false )]
	public class ExemlDataSet : Element, IXmlSerializableElement, IXmlSerializable
	{
		private string idField;

		private Guid collection;


		/// <summary>Initialize a new instance of the <see cref="ExemlDataSet"/> class.</summary>
		public ExemlDataSet() : this( "Dye" + rand.Next().ToString( "X", System.Globalization.CultureInfo.InvariantCulture ) )
		{
		}

		private Emitter emitterField = new Emitter();

		private Spectra spectraField = new Spectra();


		/// <summary>Initialize a new instance of the <see cref="ExemlDataSet"/> class.</summary>
		/// <param name="id">The unique identifier for the new instance.</param>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="id"/> is null (Nothing in Visual Basic).
		///	</exception>
		/// <exception cref="System.ArgumentException">
		///		<paramref name="id"/> has illegal characters.
		///	</exception>
		public ExemlDataSet( string id )
		{
			CheckID( id );
			this.idField = id;
			this.emitterField.Changed += this.OnChildChanged;
			this.spectraField.Changed += this.OnChildChanged;
		}


		/// <summary>Gets the unique identifier of this instance.</summary>
		/// <exception cref="System.ArgumentNullException">
		///		The set <paramref name="value"/> is null (Nothing in Visual Basic).
		///	</exception>
		/// <exception cref="System.ArgumentException">
		///		The set <paramref name="value"/> has illegal characters.
		///	</exception>
		[XmlAttribute( AttributeName = "id", DataType = "ID" )]
		public string Id
		{
			get { return this.idField; }
			private set
			{
				this.WritePreamble();
				if ( value == this.idField ) return;
				CheckID( value );
				this.idField = value;
				this.OnPropertyChanged( "Id" ); this.WritePostscript();
			}
		}

		/// <summary>Gets or sets the emitter of this dataset.</summary>
		/// <value>The emitter object; never null.</value>
		/// <exception cref="System.ArgumentNullException">The set value is null.</exception>
		public Emitter Emitter
		{
			get { return this.emitterField; }
			set
			{
				this.WritePreamble();
				Emitter old = this.Emitter;
				// The null check comes before any unsubscribe, so a rejected value leaves the
				// current emitter and its change handler attached.
				if ( null == value ) throw new ArgumentNullException( "value" );
				if ( old == value ) return;
				if ( null != old && !old.IsFrozen ) old.Changed -= this.OnChildChanged;
				if ( null != value && !value.IsFrozen ) value.Changed += this.OnChildChanged;
				this.emitterField = value;
				this.OnPropertyChanged( "Emitter" ); this.WritePostscript();
			}
		}

		/// <summary>Gets or sets the spectra of this dataset.</summary>
		/// <value>The spectra object.</value>
		public Spectra Spectra
		{
			get { return this.spectraField; }
			set
			{
				this.WritePreamble();
				Spectra old = this.Spectra;
				// Unlike Emitter, null is accepted here; once null, WriteXml and the Spectra-based
				// shortcuts below would dereference it.
				if ( old == value ) return;
				// Frozen children cannot change, so they are never subscribed and must not be
				// unsubscribed either.
				if ( null != old && !old.IsFrozen ) old.Changed -= this.OnChildChanged;
				if ( null != value && !value.IsFrozen ) value.Changed += this.OnChildChanged;
				this.spectraField = value;
				this.OnPropertyChanged( "Spectra" ); this.WritePostscript();
			}
		}

		/// <summary>Gets or internally sets the identifier of the exeml collection this dataset belongs to.</summary>
		public Guid Collection
		{
			get { return this.collection; }
			internal set
			{
				this.WritePreamble();
				if ( value == this.collection ) return;
				this.collection = value;
				this.OnPropertyChanged( "Collection" ); this.WritePostscript();
			}
		}

		/// <summary>Gets display name of the dataset.</summary>
		/// <value>A string representing the dye name, or "Unnamed" followed by the class if unnamed.</value>
		public string DisplayName
		{
			get
			{
				if ( this.Emitter.Names.Count > 0 )
					return this.Emitter.Names[0].Value;
				else
					return "Unnamed " + this.Emitter.Class;
			}
		}


		/// <summary>Writes the XML representation of this instance into the supplied <paramref name="writer"/> object.</summary>
		/// <param name="writer">The output stream where the XML content must be written to.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is a null reference (Nothing in Visual Basic).</exception>
		public void WriteElement( System.Xml.XmlWriter writer )
		{
			if ( writer == null ) throw new ArgumentNullException( "writer" );
			writer.WriteStartElement( "dataset", "http://purl.org/NET/exeml/1.0" );
			this.WriteXml( writer );
			writer.WriteEndElement();
		}

		/// <summary>Writes the XML representation of this instance into the supplied <paramref name="writer"/> object.</summary>
		/// <param name="writer">The output stream where the XML content must be written to.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is a null reference (Nothing in Visual Basic).</exception>
		public void WriteXml( System.Xml.XmlWriter writer )
		{
			if ( writer == null ) throw new ArgumentNullException( "writer" );
			writer.WriteAttributeString( "id", this.Id );
			
			this.emitterField.WriteElement( writer );
			this.Spectra.WriteElement( writer );
		}

		/// <summary>Reads the XML serialization of an ExeML dataset from the specified <paramref name="reader"/> into this instance.</summary>
		/// <param name="reader">The source stream to read the data from.</param>
		/// <exception cref="System.ArgumentNullException">
		///		<paramref name="reader"/> is null (Nothing in Visual Basic).
		///	</exception>
		/// <exception cref="Purl.Net.Exeml.ExemlParseException">
		///		<paramref name="reader"/> contains an invalid ExeML representation.
		///	</exception>
		public void ReadXml( System.Xml.XmlReader reader )
		{
			this.WritePreamble();
			if ( reader == null ) throw new ArgumentNullException( "reader" );
			reader.CheckExemlStartElement( "dataset" );

			// Reset runs before the id is read, so a missing id attribute keeps the previous id
			// but leaves fresh, empty emitter and spectra.
			this.Reset();
            string attgo = reader.GetAttribute("id");

            if (attgo == null)
            {

                // A missing id is only traced, not thrown, so files without one still load under
                // the existing id.
                System.Diagnostics.Trace.TraceWarning("Missing attribute: dataset/@id");
            }
            else
            {
                Id = attgo;
            }
			
			// An empty dataset element has no children and no end tag, so reading stops after
			// consuming the start tag.
			if ( reader.IsEmptyElement ) { reader.Read(); return; }
			reader.Read();
			
			// Emitter must precede spectra, matching the order WriteXml emits them.
			this.emitterField.ReadXml( reader );
			this.spectraField.ReadXml( reader );


			reader.CheckExemlEndElement( "dataset" );
			reader.ReadEndElement();
		}

		XmlSchema IXmlSerializable.GetSchema() { return null; }


		/// <summary>Resets this dataset to have no values and empty spectra.</summary>
		public void Reset()
		{
			this.WritePreamble();
			// The setters are used instead of the fields so the old children are unsubscribed and
			// the new ones subscribed.
			this.Spectra = new Spectra();
			this.Emitter = new Emitter();
		}

		/// <summary>Creates a deep copy with a new id based on the current instance.</summary>
		/// <param name="id">The new NCName id for the clone.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="id"/> is null.</exception>
		/// <exception cref="System.ArgumentException"><paramref name="id"/> is not a valid NCName.</exception>
		/// <exception cref="System.InvalidOperationException">The current instance is frozen.</exception>
		public ExemlDataSet CreateDeepCopyWithId( string id )
		{
			CheckID( id );
			ExemlDataSet clone = (ExemlDataSet) this.Clone();
			// The field is written directly to skip the setter's change event; the id was already
			// checked above.
			clone.idField = id;
			return clone;
		}

		/// <summary>Deep copies this instance.</summary>
		/// <returns>A Deep Copy of this instance.</returns>
		public override ExemlFreezable Clone()
		{
			// The constructor subscribes to its own default children, and the initializer setters
			// then swap in the clones and rewire the handlers.
			return new ExemlDataSet( this.idField ) {
				Collection = this.Collection,
					Spectra = (Spectra) this.Spectra.Clone(),
					Emitter = (Emitter) this.Emitter.Clone()
			};
		}

		/// <summary>Prevents any further modification of the current instance.</summary>
		protected override void FreezeCore()
		{
			base.FreezeCore();
			if ( null != this.Spectra && !this.Spectra.IsFrozen ) this.Spectra.Freeze();
			if ( null != this.Emitter && !this.Emitter.IsFrozen ) this.Emitter.Freeze();
		}


		private static void CheckID( string value )
		{
            // VerifyNCName throws XmlException for a bad name; it is rewrapped so callers see the
            // ArgumentException documented on Id and the constructor.
            try { System.Xml.XmlConvert.VerifyNCName(value); }
            catch ( System.Xml.XmlException ex ) { throw new ArgumentException( value + " is not an NCName.", ex ); }
		}
		/// <summary>Gets or sets the emission spectrum and experiment metadata.</summary>
		public Emission Emission
		{
			get { return this.Spectra.Emission; }
			set { this.Spectra.Emission = value; }
		}

		/// <summary>Gets or sets the excitation spectrum and experiment metadata.</summary>
		public Excitation Excitation
		{
			get { return this.Spectra.Excitation; }
			set { this.Spectra.Excitation = value; }
		}

		/// <summary>Gets or sets the extinction spectrum and experiment metadata.</summary>
		public Extinction Extinction
		{
			get { return this.Spectra.Extinction; }
			set { this.Spectra.Extinction = value; }
		}

		/// <summary>Gets the set of wavelength-intensity points in the emission spectrum.</summary>
		public SpectrumDataCollection EmissionSpectrum { get { return null != this.Emission ? this.Emission.Data : null; } }

		/// <summary>Gets the set of wavelength-intensity points in the excitation spectrum.</summary>
		public SpectrumDataCollection ExcitationSpectrum { get { return null != this.Excitation ? this.Excitation.Data : null; } }

		/// <summary>Gets the set of wavelength-intensity points in the extinction spectrum.</summary>
		public SpectrumDataCollection ExtinctionSpectrum { get { return null != this.Extinction ? this.Extinction.Data : null; } }

		/// <summary>Gets or sets the conditions that could affect the emission spectrum.</summary>
		public EmissionExperiment EmissionExperiment
		{
			get { return null != this.Emission ? this.Emission.Experiment : null; }
			set
			{
				this.WritePreamble();
				// An Emission is created only when a non-null experiment is set; setting null on a
				// missing Emission does nothing.
				if ( null == this.Emission && null != value ) this.Emission = new Emission();
				if ( null != this.Emission ) this.Emission.Experiment = value;
			}
		}

		/// <summary>Gets or sets the conditions that could affect the excitation spectrum.</summary>
		public ExcitationExperiment ExcitationExperiment
		{
			get { return null != this.Excitation ? this.Excitation.Experiment : null; }
			set
			{
				this.WritePreamble();
				if ( null == this.Excitation && null != value ) this.Excitation = new Excitation();
				if ( null != this.Excitation ) this.Excitation.Experiment = value;
			}
		}

		/// <summary>Gets or sets the conditions that could affect the extinction spectrum.</summary>
		public ExtinctionExperiment ExtinctionExperiment
		{
			get { return null != this.Extinction ? this.Extinction.Experiment : null; }
			set
			{
				this.WritePreamble();
				if ( null == this.Extinction && null != value ) this.Extinction = new Extinction();
				if ( null != this.Extinction ) this.Extinction.Experiment = value;
			}
		}

		/// <summary>Gets the color of the data points in the emission spectrum.</summary>
		public Purl.Net.Exeml.Color.RgbColor EmissionColor { get { return this.Emission != null ? this.Emission.Data.Color : default(Purl.Net.Exeml.Color.RgbColor); } }


		/// <summary>
		/// One shared generator, so default ids such as "Dye1A2B3C" differ across instances created
		/// in quick succession.
		/// </summary>
		private static readonly Random rand = new Random();
	}
}
