using System;
using System.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Stores instrument filter information.
	/// </summary>
	[DebuggerDisplay( "Name={Name}" )]
	public class InstrumentFilterMetadata :
		InstrumentMetadataStore
	{
		#region Fields

		private string name;
		/// <summary>
		/// The range stays null until it is first accessed. HasTransmittanceRange and saving both
		/// depend on that null.
		/// </summary>
		private TransmittanceRangeMetadata transmittanceRange = null;

		#endregion

		/// <summary>
		/// Gets or sets the name of the filter.
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Gets the filter transmittance range.
		/// </summary>
		public TransmittanceRangeMetadata TransmittanceRange
		{
			get
			{
				// Reading this property creates the range, so after that HasTransmittanceRange is
				// true even if the range holds no values.
				if (this.transmittanceRange == null)
				{
					this.transmittanceRange = new TransmittanceRangeMetadata();
				}
				return this.transmittanceRange;
			}
		}


		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a TransmittanceRange element.
		/// </summary>
		public bool HasTransmittanceRange
		{
			get
			{
				// This checks the field without creating it, so it reports whether a range was
				// ever accessed, loaded or cloned.
				if (this.transmittanceRange == null)
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Gets or sets the type of the instrument filter.
		/// </summary>
		/// <value>The type of the instrument
		/// filter.</value>
		/// <remarks>Examples: BP, LP, MP</remarks>
		public string Type
		{
			get { return GetValue( "Type", String.Empty ); }
			set { SetValue( "Type", value ); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Type element.
		/// </summary>
		public bool HasType
		{
			get
			{
				return HasValue( "Type" );
			}
		}

		/// <summary>
		/// Gets or sets the wheel where this filter is mounted.
		/// </summary>
		/// <value>The wheel where this filter is mounted.</value>
		/// <remarks>Examples: FL1, FL2</remarks>
		public string FilterWheel
		{
			get { return GetValue( "FilterWheel", String.Empty ); }
			set { SetValue( "FilterWheel", value ); }
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a FilterWheel element.
		/// </summary>
		public bool HasFilterWheel
		{
			get
			{
				return HasValue( "FilterWheel" );
			}
		}

		/// <summary>
		/// Creates a shallow copy of the metadata store.
		/// </summary>
		/// <remarks>
		/// Allocates and returns a new metadata store with a copy of all
		/// the items of the metadata store the method is called on.
		/// Please note that values are not cloned. That means if a store
		/// contains a reference to another store, the reference will stay
		/// the same (not cloned).
		/// </remarks>
		/// <returns>A shallow copy of this metadata store.</returns>
		public InstrumentFilterMetadata Clone()
		{
			InstrumentFilterMetadata store = new InstrumentFilterMetadata();
			AddClonedItems( store );

			return store;
		}

		#region MetadataStore Members

		/// <summary>
		/// This extends the base copy with the fields kept outside the store: the transmittance
		/// range is cloned and the name is copied.
		/// </summary>
		protected override void AddClonedItems( MetadataStore store )
		{
			base.AddClonedItems( store );

			InstrumentFilterMetadata instrumentFilter = store as InstrumentFilterMetadata;
			if (instrumentFilter != null)
			{
				if ( transmittanceRange != null )
				{
					// The range is cloned rather than shared, so editing the copy's range leaves
					// the original unchanged.
					instrumentFilter.transmittanceRange = transmittanceRange.Clone();
				}

				instrumentFilter.name = name;
			}
		}

		/// <summary>
		///  Gets the path of the metadata store to be used as element names
		///  upon serialization.
		/// </summary>
		/// <returns>Array of element names which represent the nested position
		/// of this metadata store.</returns>
		protected override string[] GetSchemaPath()
		{
			return new string[] { "InstrumentFilter" };
		}

		/// <summary>
		/// Loads the filter data from the given storage.
		/// </summary>
		/// <param name="st1">Storage to load the filter data from.</param>
		/// <returns>True if storage element found was processed</returns>
		protected override bool LoadSingleElement( IXStorage st1 )
		{
			// The base gets the first chance at each element, and only elements it does not handle
			// reach the switch below.
			if ( base.LoadSingleElement( st1 ) )
			{
				return true;
			}

			bool bResult = true;

			switch ( st1.Name )
			{
				case "TransmittanceRange":
				{
					// Going through the property creates the range before data is loaded into it.
					st1.LoadElementData( TransmittanceRange );
					break;
				}

				default:
				{
					// Returning false tells the caller that this element was not handled here.
					bResult = false;
					break;
				}
			}

			return bResult;
		}

		/// <summary>
		/// Core implementation to set all the Instrument Filter data from the given storage.
		/// </summary>
		/// <param name="st">Storage to load the Instrument Filter data from.</param>
		protected override void LoadFromXmlCore( IXStorage st )
		{
			base.LoadFromXmlCore( st );

			// The name is read from an attribute, not a child element, so LoadSingleElement never
			// sees it.
			name = st.GetAttributeValue( "Name", String.Empty );
		}

		/// <summary>
		/// Core implementation to save all the Instrument Filter data to the given storage.
		/// </summary>
		/// <param name="st">Storage to save the Instrument Filter data to.</param>
		protected override void SaveToXmlCore( IXStorage st )
		{
			base.SaveToXmlCore( st );

			// A null range removes any existing element, so a filter whose range was never touched
			// saves no TransmittanceRange.
			st.SaveElementDataOrRemoveElement( "TransmittanceRange", transmittanceRange );

			if ( !String.IsNullOrEmpty( name ) )
			{
				st.SetAttributeValue( "Name", name );
			}
		}

		#endregion
	}
}
