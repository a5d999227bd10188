using System;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Stores instrument filter set information.
	/// </summary>
	[DebuggerDisplay( "Name={Name}" )]
	public class InstrumentFilterSetMetadata :
		InstrumentMetadataStore
	{
		#region Fields

		/// <summary>
		/// All three references stay null until first used. The Has properties and saving treat
		/// null as absent.
		/// </summary>
		private ObjectReference dichroicRef = null;
		private ObjectReferenceCollection emissionFilterReferences = null;
		private ObjectReferenceCollection excitationFilterReferences = null;
		private string name;

		#endregion

		/// <summary>
		/// Gets or sets the name of the filter set.
		/// </summary>
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure
		/// contains a dichroic filter reference or not.
		/// </summary>
		/// <value>True if the metadata structure contains
		/// a dichroic filter reference, false otherwise.</value>
		public bool HasDichroicRef
		{
			get
			{
				// A reference that exists but has an empty Id counts as absent, so a DichroicRef
				// created by the getter alone does not count.
				return (this.dichroicRef != null) && (!String.IsNullOrEmpty( this.dichroicRef.Id ));
			}
		}

		/// <summary>
		/// Gets or sets the dichroic referenced by the
		/// instrument filter set metadata.
		/// </summary>
		/// <value>The dichroic referenced by the instrument filter
		/// set metadata.</value>
		public ObjectReference DichroicRef
		{
			get
			{
				if (this.dichroicRef == null)
				{
					// The getter creates an empty reference on demand, which HasDichroicRef still
					// reports as absent until an Id is set.
					this.dichroicRef = new ObjectReference();
				}

				return this.dichroicRef;
			}
			set
			{
				this.dichroicRef = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure
		/// contains a emission filter references or not.
		/// </summary>
		/// <value>True if the metadata structure contains
		/// a emission filter references, false otherwise.</value>
		public bool HasEmissionFilterReferences
		{
			get
			{
				// An empty collection counts the same as none, so a collection created only by the
				// getter is not saved.
				return (this.emissionFilterReferences != null) &&
					   (this.emissionFilterReferences.Count > 0);
			}
		}

		/// <summary>
		/// Gets or sets the emission filter references of the instrument
		/// filter set metadata store.
		/// </summary>
		/// <value>The emission filter reference collection of the instrument
		/// filter set metadata store.</value>
		public ObjectReferenceCollection EmissionFilterReferences
		{
			get
			{
				if (this.emissionFilterReferences == null)
				{
					// The string passed in is used as the name for each reference entry within the
					// collection.
					this.emissionFilterReferences =
						new ObjectReferenceCollection( "EmissionFilterRef" );
				}

				return this.emissionFilterReferences;
			}
			set
			{
				this.emissionFilterReferences = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure
		/// contains a exitation filter references or not.
		/// </summary>
		/// <value>True if the metadata structure contains
		/// a excitation filter references, false otherwise.</value>
		public bool HasExcitationFilterReferences
		{
			get
			{
				return (this.excitationFilterReferences != null) &&
					   (this.excitationFilterReferences.Count > 0);
			}
		}

		/// <summary>
		/// Gets or sets the excitation filter references of the instrument
		/// filter set metadata store.
		/// </summary>
		/// <value>The excitation filter reference collection of the instrument
		/// filter set metadata store.</value>
		public ObjectReferenceCollection ExcitationFilterReferences
		{
			get
			{
				if (this.excitationFilterReferences == null)
				{
					this.excitationFilterReferences =
						new ObjectReferenceCollection( "ExcitationFilterRef" );
				}

				return this.excitationFilterReferences;
			}
			set
			{
				this.excitationFilterReferences = value;
			}
		}

		/// <summary>
		/// Evaluates the dichroic ref into a dichroic metadata instance.
		/// </summary>
		/// <param name="instrumentMetadata">
		/// The instrument metadata store that will be used for evaluation.
		/// </param>
		/// <returns>The dichroic referenced by the instrument filter set 
        /// metadata.</returns>
		public InstrumentDichroicMetadata GetDichroic( InstrumentMetadata instrumentMetadata )
		{
			// Each guard returns null rather than throwing, whether the reference is unset, no
			// instrument is passed, or the instrument has no dichroics.
			if ( this.HasDichroicRef && 
                (instrumentMetadata != null) &&
				instrumentMetadata.HasDichroics )
			{
				// The lookup is by Id, and the result may be null when no dichroic has that Id.
				return instrumentMetadata.Dichroics.Find( dichroicRef.Id );
			}

			return null;
		}

		/// <summary>
		/// Evaluates the emission filter references into a collection
		/// of filter metadata instances.
		/// </summary>
		/// <param name="instrumentMetadata">
		/// The instrument metadata store that will be used for evaluation.
		/// </param>
		/// <returns>The emission filters referenced by the instrument 
		/// filter set metadata.</returns>
		public Collection<InstrumentFilterMetadata> GetEmissionFilters( InstrumentMetadata instrumentMetadata )
		{
			// The result is always a new collection, never null, so callers can enumerate it
			// without a null check.
			Collection<InstrumentFilterMetadata> filters =
				new Collection<InstrumentFilterMetadata>();

			if (this.HasEmissionFilterReferences && 
				(instrumentMetadata != null) &&
				instrumentMetadata.HasFilters)
			{
				foreach (ObjectReference filterReference in
					this.emissionFilterReferences)
				{
					// References with empty Ids and Ids that match no filter are skipped silently,
					// so the result can be shorter than the reference list.
					if (!String.IsNullOrEmpty( filterReference.Id ))
					{
						InstrumentFilterMetadata filter = instrumentMetadata.Filters.Find(
							filterReference.Id );
						if (filter != null)
						{
							// The order follows the reference order, and a repeated Id adds the
							// same filter instance twice.
							filters.Add( filter );
						}
					}
				}
			}

			return filters;
		}

		/// <summary>
		/// Evaluates the excitation filter references into a collection
		/// of filter metadata instances.
		/// </summary>
		/// <param name="instrumentMetadata">
		/// The instrument metadata store that will be used for evaluation.
		/// </param>
		/// <returns>The exitation filters referenced by the instrument 
		/// filter set metadata.</returns>
		public Collection<InstrumentFilterMetadata> GetExcitationFilters(InstrumentMetadata instrumentMetadata)
		{
			Collection<InstrumentFilterMetadata> filters =
				new Collection<InstrumentFilterMetadata>();

			if (this.HasExcitationFilterReferences && 
				(instrumentMetadata != null) &&
				instrumentMetadata.HasFilters)
			{
				foreach (ObjectReference filterReference in
					this.excitationFilterReferences)
				{
					// Same rules as for emission filters: empty or unmatched Ids are dropped, and
					// order and duplicates are kept.
					if (!String.IsNullOrEmpty( filterReference.Id ))
					{
						InstrumentFilterMetadata filter = instrumentMetadata.Filters.Find(
							filterReference.Id );
						if (filter != null)
						{
							filters.Add( filter );
						}
					}
				}
			}

			return filters;
		}

		/// <summary>
		/// Returns a string of emission wavelength values separated with commas
		/// </summary>
		/// <returns>A string of emission wavelength values separated with commas</returns>		
		public string GetEmissionWavelengthsString( InstrumentMetadata instrumentMetadata )
		{
			// An unresolved or empty reference list gives an empty string.
			return GetWavelengthsString( GetEmissionFilters( instrumentMetadata ) );
		}

		/// <summary>
		/// Returns a string of excitation wavelength values separated with commas
		/// </summary>
		/// <returns>A string of excitation wavelength values separated with commas</returns>
		public string GetExcitationWavelengthsString(InstrumentMetadata instrumentMetadata)
		{
			return GetWavelengthsString( GetExcitationFilters( instrumentMetadata ) );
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
		public InstrumentFilterSetMetadata Clone()
		{
			InstrumentFilterSetMetadata store = new InstrumentFilterSetMetadata();
			AddClonedItems(store);
			
			return store;
		}

		#region MetadataStore Members

		protected override void ClearCore()
		{
			base.ClearCore();
			// Clearing drops all references back to null, so the Has properties report false
			// afterwards.
			dichroicRef = null;
			emissionFilterReferences = null;
			excitationFilterReferences = null;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			InstrumentFilterSetMetadata instrumentFilterSet = store as
				InstrumentFilterSetMetadata;
			if (instrumentFilterSet != null)
			{
				if (dichroicRef != null)
				{
					// References are cloned so that the copy's links can be edited without
					// affecting the original.
					instrumentFilterSet.dichroicRef =
						dichroicRef.Clone();
				}
				if (emissionFilterReferences != null)
				{
					instrumentFilterSet.emissionFilterReferences =
						emissionFilterReferences.Clone();
				}
				if (excitationFilterReferences != null)
				{
					instrumentFilterSet.excitationFilterReferences =
						excitationFilterReferences.Clone();
				}

				instrumentFilterSet.name = name;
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
			return new string[] { "InstrumentFilterSet" };
		}

		/// <summary>
		/// Loads the instrument filter set data from the given storage.
		/// </summary>
		/// <param name="st1">Storage to load the instrument filter set data from.</param>
		/// <returns>True if storage element found was processed</returns>
		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool bResult = true;

			switch (st1.Name)
			{
				// Each case goes through the property, which creates the target before data is
				// loaded into it.
				case "DichroicRef":
				{
					st1.LoadElementData(DichroicRef);
					break;
				}

				case "EmissionFilters":
				{
					st1.LoadElementData(EmissionFilterReferences);
					break;
				}

				case "ExcitationFilters":
				{
					st1.LoadElementData(ExcitationFilterReferences);
					break;
				}

				default:
				{
					bResult = false;
					break;
				}
			}

			return bResult;
		}
		        
        /// <summary>
        /// Core implementation to set all the Instrument Filter set data from the given storage.
        /// </summary>
        /// <param name="st">Storage to load the Instrument Filter set data from.</param>
		protected override void LoadFromXmlCore( IXStorage st )
		{
			base.LoadFromXmlCore( st );

			name = st.GetAttributeValue( "Name", String.Empty );
		}

        /// <summary>
        /// Core implementation to save all the Instrument Filter set data to the given storage.
        /// </summary>
        /// <param name="st">Storage to save the Instrument Filter set data to.</param>
		protected override void SaveToXmlCore( IXStorage st )
		{
			base.SaveToXmlCore( st );

			// A null dichroicRef removes the element. A present reference is passed along even if
			// its Id is empty.
			st.SaveElementDataOrRemoveElement( "DichroicRef", dichroicRef );
			// The Has flag decides here, so an empty collection removes the element instead of
			// writing an empty list.
			st.SaveElementDataOrRemoveElement( "EmissionFilters", emissionFilterReferences, HasEmissionFilterReferences );
			st.SaveElementDataOrRemoveElement( "ExcitationFilters", excitationFilterReferences, HasExcitationFilterReferences );

            if (!String.IsNullOrEmpty( name ))
            {
                st.SetAttributeValue( "Name", name );
            }
		}

		#endregion

		private static string GetWavelengthsString( Collection<InstrumentFilterMetadata> filters )
		{
			string wavelengths = String.Empty;
			if (filters != null)
			{
				foreach (InstrumentFilterMetadata filter in filters)
				{
					if (!filter.HasTransmittanceRange)
					{
						continue;
					}

					if (wavelengths.Length > 0)
					{
						wavelengths += ", ";
					}

					// Each filter with a range adds "CutIn - CutOut" using the default ToString
					// formatting. For example, two filters give "450 - 490, 515 - 565".
					wavelengths +=
						filter.TransmittanceRange.CutIn.ToString() +
						" - " +
						filter.TransmittanceRange.CutOut.ToString();
				}
			}

			return wavelengths;
		}
	}
}
