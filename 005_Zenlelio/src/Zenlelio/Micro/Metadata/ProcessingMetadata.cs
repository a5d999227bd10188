namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Processing metadata can be obtained from an image document via
	/// ImageDocument.GetMetadata&lt;ProcessingMetadata&gt;()
	/// </summary>
    public class ProcessingMetadata : MetadataStore
    {
		/// <summary>
		/// Each sub-metadata field stays null until its property getter is read or a setter assigns
		/// it, so null means "not present" for the Has* checks, cloning and saving.
		/// </summary>
		private ProcessingPSFMetadata psf;
		private ProcessingSIMMetadata sim;
		private ProcessingDFTMetadata dft;
		private ProcessingMVMMetadata mvm;

		/// <summary>
		/// Gets or sets the PSF metadata.
		/// </summary>
		/// <value>
		/// The PSF metadata, created on first access
		/// </value>
		public ProcessingPSFMetadata PSF
		{
			// Reading this getter creates the object, which makes HasPSF true afterwards; code
			// that only wants to test for presence should use HasPSF.
			get
			{
				if (psf == null)
				{
					psf = new ProcessingPSFMetadata();
				}
				return psf;
			}
			set
			{
				psf = value;
			}
		}

		/// <summary>
		/// Gets or sets the SIM metadata.
		/// </summary>
		/// <value>
		/// The SIM metadata, created on first access
		/// </value>
		public ProcessingSIMMetadata SIM
		{
			get
			{
				if (sim == null)
				{
					sim = new ProcessingSIMMetadata();
				}
				return sim;
			}
			set
			{
				sim = value;
			}
		}

		/// <summary>
		/// Gets or sets the DFT metadata, which contains rectangular areas of interests
		/// for topography calculation.
		/// </summary>
		/// <value>
		/// The DFT metadata, created on first access
		/// </value>
		public ProcessingDFTMetadata DFT
		{
			get
			{
				if (dft == null)
				{
					dft = new ProcessingDFTMetadata();
				}
				return dft;
			}
			set
			{
				dft = value;
			}
		}

		/// <summary>
		/// Gets or sets the MVM configuration and the alignment transformations for the executed Multiviews
		/// </summary>
		public ProcessingMVMMetadata MVM
		{
			get
			{
				if (mvm == null)
				{
					mvm = new ProcessingMVMMetadata();
				}
				return mvm;
			}
			set
			{
				mvm = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this ProcessingMetadata has PSF metadata.
		/// </summary>
		public bool HasPSF
		{
			// Tests the backing field, not the property, so it does not create the object as a
			// side effect.
			get { return psf != null; }
		}

		/// <summary>
		/// Gets a value indicating whether this ProcessingMetadata has SIM metadata.
		/// </summary>
		public bool HasSIM
		{
			get { return sim != null; }
		}

		/// <summary>
		/// Gets a value indicating whether this ProcessingMetadata has DFT metadata.
		/// </summary>
		public bool HasDFT
		{
			get { return dft != null; }
		}

		/// <summary>
		/// Gets a value indicating whether this ProcessingMetadata has MVM metadata.
		/// </summary>
		public bool HasMVM
		{
			get { return mvm != null; }
		}

		/// <summary>
		/// Creates a new ProcessingMetadata instance with all contained elements cloned
		/// </summary>
		public ProcessingMetadata Clone()
		{
			var clone = new ProcessingMetadata();
			// A new store is passed in so that the base items are copied first and the
			// sub-metadata is cloned after them.
			AddClonedItems(clone);
			return clone;
		}

		/// <summary>
		/// Adds cloned items to the given MetadataStore.
		/// </summary>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			// A store of a different type still gets the base items copied, but the sub-metadata
			// fields are skipped.
			ProcessingMetadata pm = store as ProcessingMetadata;
			if(null == pm)
			{
				return;
			}

			// Only non-null parts are cloned, so a part that is absent here stays absent in the
			// clone and its Has* flag stays false.
			if(psf != null)
			{
				pm.psf = psf.Clone();
			}
			if(sim != null)
			{
				pm.sim = sim.Clone();
			}
			if(dft != null)
			{
				pm.dft = dft.Clone();
			}
			if(mvm != null)
			{
				pm.mvm = mvm.Clone();
			}
		}

		/// <summary>
		/// Loads known metadata elements from the given storage
		/// </summary>
		/// <remarks>
		/// No recursion, only depth 1
		/// </remarks>
		protected override bool LoadSingleElement(IXStorage st1)
		{
			// The base class gets the first chance to handle the element, and an element it
			// consumes is not looked at here.
			if(base.LoadSingleElement(st1))
			{
				return true;
			}
			bool matched =  true;
			switch(st1.Name)
			{
				case "PSF":
					// Loading goes through the property, not the field, so the target object is
					// created on demand before it is filled.
					st1.LoadElementData(PSF);
					break;
				case "SIM":
					st1.LoadElementData(SIM);
					break;
				case "DFT":
					st1.LoadElementData(DFT);
					break;
				case "MVM":
					st1.LoadElementData(MVM);
					break;
				// Returning false for an unknown name lets the caller deal with elements that
				// neither this class nor the base recognises.
				default:
					matched = false;
					break;
			}
			return matched;
		}

		/// <summary>
		/// Saves the given Metadata into the given storage
		/// </summary>
		/// <remarks>
		/// Implemented by derived classes
		/// </remarks>
		protected override void SaveToXmlCore(IXStorage st)
		{
			// A null part removes its element from storage, so loading the saved XML again gives
			// the same set of Has* flags.
			st.SaveElementDataOrRemoveElement("PSF", psf);
			st.SaveElementDataOrRemoveElement("SIM", sim);
			st.SaveElementDataOrRemoveElement("DFT", dft);
			st.SaveElementDataOrRemoveElement("MVM", mvm);
		}

		/// <summary>
		/// Gets the xml root element path
		/// </summary>
		protected override string[] GetSchemaPath()
		{
			return new[] {"Processing"};
		}
    }
}
