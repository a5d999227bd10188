using System;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Root of the instrument description. Each part collection stays null until first used, and
	/// null or empty means the part is absent when saving.
	/// </summary>
	public class InstrumentMetadata :
		MetadataStore
	{
		#region Fields

		private string id;
		/// <summary>
		/// Every collection is created lazily by its property. The Has properties read the fields
		/// directly so that checking never allocates.
		/// </summary>
		private MicroscopeMetadataCollection microscopes = null;
		private DetectorMetadataCollection detectors = null;
		private ObjectiveMetadataCollection objectives = null;
		private LightsheetCondenserMetadataCollection lightsheetCondensers = null;
		private TubeLensMetadataCollection tubeLenses = null;
		private FilterMetadataCollection filters = null;
		private DichroicMetadataCollection dichroics = null;
		private LightSourceMetadataCollection lightSources = null;
		private FilterSetMetadataCollection filterSets = null;
		private CylindricalLensMetadataCollection cylindricalLenses = null;
		private SIMDeviceMetadataCollection simDevices = null;
		private OTFMetadataCollection otfs = null;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the identifier of the instrument.
		/// </summary>
		/// <value>The identifier assigned with the instrument.</value>
		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Microscopes element.
		/// </summary>
		public bool HasMicroscopes
		{
			get
			{
				// An empty collection counts the same as a null one, so touching the property
				// alone does not make the part appear in saved output.
				return (microscopes != null) && (microscopes.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all microscopes.
		/// </summary>
		/// <value>The microscope meta data elements
		/// of the instrument.</value>
		public MicroscopeMetadataCollection Microscopes
		{
			get
			{
				if (microscopes == null)
				{
					microscopes = new MicroscopeMetadataCollection();
				}
				return microscopes;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a LightSources element.
		/// </summary>
		public bool HasLightSources
		{
			get
			{
				return (lightSources != null) && (lightSources.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all lightsources.
		/// </summary>
		/// <value>The lightsource meta data elements
		/// of the instrument.</value>
		public LightSourceMetadataCollection LightSources
		{
			get
			{
				if (lightSources == null)
				{
					lightSources = new LightSourceMetadataCollection();
				}
				return lightSources;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Detectors element.
		/// </summary>
		public bool HasDetectors
		{
			get
			{
				return (detectors != null) && (detectors.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all detectors.
		/// </summary>
		/// <value>The detector meta data elements
		/// of the instrument.</value>
		public DetectorMetadataCollection Detectors
		{
			get
			{
				if (detectors == null)
				{
					detectors = new DetectorMetadataCollection();
				}
				return detectors;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Objectives element.
		/// </summary>
		public bool HasObjectives
		{
			get
			{
				return (objectives != null) && (objectives.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all objectives.
		/// </summary>
		/// <value>The objective meta data elements
		/// of the instrument.</value>
		public ObjectiveMetadataCollection Objectives
		{
			get
			{
				if (objectives == null)
				{
					objectives = new ObjectiveMetadataCollection();
				}
				return objectives;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a TubeLenses element.
		/// </summary>
		public bool HasTubeLenses
		{
			get
			{
				return (tubeLenses != null) && (tubeLenses.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all tube lenses.
		/// </summary>
		/// <value>The tube lens meta data elements
		/// of the instrument.</value>
		public TubeLensMetadataCollection TubeLenses
		{
			get
			{
				if (tubeLenses == null)
				{
					tubeLenses = new TubeLensMetadataCollection();
				}
				return tubeLenses;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a CylindricalLenses element.
		/// </summary>
		public bool HasCylindricalLenses
		{
			get
			{
				return (cylindricalLenses != null) && (cylindricalLenses.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all cylindrical lenses.
		/// </summary>
		/// <value>The cylindrical lens meta data elements
		/// of the instrument.</value>
		public CylindricalLensMetadataCollection CylindricalLenses
		{
			get
			{
				if (cylindricalLenses == null)
				{
					cylindricalLenses = new CylindricalLensMetadataCollection();
				}
				return cylindricalLenses;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a FilterSets element.
		/// </summary>
		public bool HasFilterSets
		{
			get
			{
				return (filterSets != null) && (filterSets.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all filter sets.
		/// </summary>
		/// <value>The filterset meta data elements
		/// of the instrument.</value>
		public FilterSetMetadataCollection FilterSets
		{
			get
			{
				if (filterSets == null)
				{
					filterSets = new FilterSetMetadataCollection();
				}
				return filterSets;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Filters element.
		/// </summary>
		public bool HasFilters
		{
			get
			{
				return (filters != null) && (filters.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all filters.
		/// </summary>
		/// <value>The filter meta data elements
		/// of the instrument.</value>
		public FilterMetadataCollection Filters
		{
			get
			{
				if (filters == null)
				{
					filters = new FilterMetadataCollection();
				}
				return filters;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Dichroics element.
		/// </summary>
		public bool HasDichroics
		{
			get
			{
				return (dichroics != null) && (dichroics.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all dichroics.
		/// </summary>
		/// <value>The dichroic meta data elements
		/// of the instrument.</value>
		public DichroicMetadataCollection Dichroics
		{
			get
			{
				if (dichroics == null)
				{
					dichroics = new DichroicMetadataCollection();
				}
				return dichroics;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a SIMDevices element.
		/// </summary>
		public bool HasSIMDevices
		{
			get
			{
				return (simDevices != null) && (simDevices.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all SIM devices.
		/// </summary>
		/// <value>The SIM device meta data elements
		/// of the instrument.</value>
		public SIMDeviceMetadataCollection SIMDevices
		{
			get
			{
				if (simDevices == null)
				{
					simDevices = new SIMDeviceMetadataCollection();
				}
				return simDevices;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a OTFs element.
		/// </summary>
		public bool HasOTFs
		{
			get
			{
				return (otfs != null) && (otfs.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all OFTs.
		/// </summary>
		/// <value>The OTF meta data elements
		/// of the instrument.</value>
		public OTFMetadataCollection OTFs
		{
			get
			{
				if (otfs == null)
				{
					otfs = new OTFMetadataCollection();
				}
				return otfs;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the metadata structure contains a Lightsheet Condensers element.
		/// </summary>
		public bool HasLightsheetCondensers
		{
			get
			{
				return (this.lightsheetCondensers != null) && (this.lightsheetCondensers.Count > 0);
			}
		}

		/// <summary>
		/// Gets a collection containing all lightsheet condensers.
		/// </summary>
		/// <value>The lightsheet condenser metadata elements
		/// of the instrument.</value>
		public LightsheetCondenserMetadataCollection LightsheetCondensers
		{
			get
			{
				if (this.lightsheetCondensers == null)
				{
					this.lightsheetCondensers = new LightsheetCondenserMetadataCollection();
				}
				return this.lightsheetCondensers;
			}
		}

		public void ClearLightsheetCondensers()
		{
			// Setting the field to null, rather than clearing the items, makes
			// HasLightsheetCondensers false and removes the element on the next save.
			this.lightsheetCondensers = null;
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
		public InstrumentMetadata Clone()
		{
			InstrumentMetadata store = new InstrumentMetadata();
			AddClonedItems(store);
			
			return store;
		}

		#endregion

		#region Methods
		
		protected override void ClearCore()
		{
			// The base store is cleared first, then every collection is reset to null, so every
			// Has property is false afterwards. Id is not reset here.
			base.ClearCore();
			microscopes = null;
			detectors = null;
			objectives = null;
			tubeLenses = null;
			filters = null;
			dichroics = null;
			lightSources = null;
			lightsheetCondensers = null;
			filterSets = null;
			simDevices = null;
			otfs = null;
			cylindricalLenses = null;
		}

		protected override void AddClonedItems(MetadataStore store)
		{
			// The base copies the stored items. The id and the collections are fields, so they are
			// copied below.
			base.AddClonedItems(store);

			InstrumentMetadata instrument =
				store as InstrumentMetadata;
			if (instrument != null)
			{
				// Id is a string, which cannot be changed in place, so sharing the reference is
				// equivalent to copying it.
				instrument.id = id;
				// Empty collections are not cloned, so the copy keeps null fields for them. It
				// still reads the same, because the properties create collections on demand.
				if (HasMicroscopes)
				{
					// Each collection is cloned rather than shared, so adding to or removing from
					// the copy leaves the original's lists unchanged.
					instrument.microscopes =
						microscopes.Clone();
				}
				if (HasLightSources)
				{
					instrument.lightSources =
						lightSources.Clone();
				}
				if (HasDetectors)
				{
					instrument.detectors =
						detectors.Clone();
				}
				if (HasObjectives)
				{
					instrument.objectives =
						objectives.Clone();
				}
				if (HasTubeLenses)
				{
					instrument.tubeLenses =
						tubeLenses.Clone();
				}
				if (HasFilterSets)
				{
					instrument.filterSets =
						filterSets.Clone();
				}
				if (HasFilters)
				{
					instrument.filters =
						filters.Clone();
				}
				if (HasDichroics)
				{
					instrument.dichroics =
						dichroics.Clone();
				}
				if (HasSIMDevices)
				{
					instrument.simDevices =
						simDevices.Clone();
				}
				if (HasOTFs)
				{
					instrument.otfs =
						otfs.Clone();
				}
				if (HasLightsheetCondensers)
				{
					instrument.lightsheetCondensers =
						lightsheetCondensers.Clone();
				}
				if (HasCylindricalLenses)
				{
					instrument.cylindricalLenses =
						cylindricalLenses.Clone();
				}
			}
		}

		protected override bool LoadSingleElement(IXStorage st1)
		{
			// The base may handle an element first. Only unrecognised names fall through to the
			// switch below.
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool bResult = true;

			switch (st1.Name)
			{
				case "Microscopes":
					{
						// The property creates the collection if needed, so after loading, the Has
						// properties reflect the elements that were read.
						st1.LoadElementData(Microscopes);
						break;
					}

				case "LightSources":
					{
						st1.LoadElementData(LightSources);
						break;
					}

				case "Detectors":
					{
						st1.LoadElementData(Detectors);
						break;
					}

				case "Objectives":
					{
						st1.LoadElementData(Objectives);
						break;
					}

				case "TubeLenses":
					{
						st1.LoadElementData(TubeLenses);
						break;
					}

				case "FilterSets":
					{
						st1.LoadElementData(FilterSets);
						break;
					}

				case "Filters":
					{
						st1.LoadElementData(Filters);
						break;
					}

				case "Dichroics":
					{
						st1.LoadElementData(Dichroics);
						break;
					}

				case "SIMDevices":
					{
						st1.LoadElementData(SIMDevices);
						break;
					}

				case "OTFs":
					{
						st1.LoadElementData(OTFs);
						break;
					}

				case "LightsheetCondensers":
					{
						st1.LoadElementData(LightsheetCondensers);
						break;
					}

				case "CylindricalLenses":
				case "CylindricalLeneses":
					{
						st1.LoadElementData(CylindricalLenses);
						break;
					}

				default:
					{
						// Returning false lets the caller treat the element as unknown to this
						// store.
						bResult = false;
						break;
					}
			}

			return bResult;
		}

		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);

			// A missing Id attribute loads as an empty string, which SaveToXmlCore then leaves
			// unwritten.
			this.id = st.GetAttributeValue("Id", String.Empty);
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// A null or empty id writes no attribute, so a saved and reloaded instrument reads
			// back an empty Id.
			if ((id != null) &&
				(id.Length > 0))
			{
				st.SetAttributeValue("Id", id);
			}

			// Each part is written only when its Has property is true. Otherwise any stale element
			// with that name is removed, so saving into existing storage leaves no outdated parts.
			st.SaveElementDataOrRemoveElement( "Microscopes", microscopes, HasMicroscopes );
			st.SaveElementDataOrRemoveElement( "LightSources", lightSources, HasLightSources );
			st.SaveElementDataOrRemoveElement( "Detectors", detectors, HasDetectors );
			st.SaveElementDataOrRemoveElement( "Objectives", objectives, HasObjectives );
			st.SaveElementDataOrRemoveElement( "TubeLenses", tubeLenses, HasTubeLenses );
			st.SaveElementDataOrRemoveElement( "FilterSets", filterSets, HasFilterSets );
			st.SaveElementDataOrRemoveElement( "Filters", filters, HasFilters );
			st.SaveElementDataOrRemoveElement( "Dichroics", dichroics, HasDichroics );
			st.SaveElementDataOrRemoveElement( "SIMDevices", simDevices, HasSIMDevices );
			st.SaveElementDataOrRemoveElement( "OTFs", otfs, HasOTFs );
			st.SaveElementDataOrRemoveElement( "LightsheetCondensers", lightsheetCondensers, HasLightsheetCondensers );
			// The element name written here is the one existing saved data uses, so it must be
			// kept as it stands.
			st.SaveElementDataOrRemoveElement( "CylindricalLeneses", cylindricalLenses, HasCylindricalLenses );
		}
		#endregion
	}
}
