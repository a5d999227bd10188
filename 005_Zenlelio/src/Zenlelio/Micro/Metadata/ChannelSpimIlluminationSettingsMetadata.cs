using System;
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Contains Imaging-SPIM channel illumination settings.
	/// </summary>
	public class ChannelSpimIlluminationSettingsMetadata : MetadataStore
	{
		private ObjectReference cylinderLensRef;
		private InstrumentObjectiveSettingsMetadata illuminationObjectiveSettings;
		private ChannelSpimIlluminationResonanceScannerSettingsMetadata resonanceScannerSettings;
		private ChannelSpimIlluminationGalvoScannerSettingsMetadata galvoScannerSettings;

		/// <summary>
		/// Gets whether this instance has a light sheet NA or not.
		/// </summary>
		public bool HasNALightSheet
		{
			// The key alone does not count: a stored NaN reads as absent, matching the NaN default
			// of the getter.
			get { return HasValue("NALightSheet") && !double.IsNaN(this.NALightSheet); }
		}

		/// <summary>
		/// Light sheet numerical aperture of the Selected Imaging-SPIM illumination.
		/// </summary>
		public double NALightSheet
		{
			get { return GetValue("NALightSheet", double.NaN); }
			set { SetValue("NALightSheet", value); }
		}

		/// <summary>
		/// Gets whether this instance has a beam type or not.
		/// </summary>
		public bool HasBeamType
		{
			// A stored null or empty string counts as absent.
			get { return HasValue("BeamType") && !string.IsNullOrEmpty(this.BeamType); }
		}

		/// <summary>
		/// A read-only string indicating the light sheet configuration: <i>LightSheet</i> or <i>Pencil</i>.
		/// </summary>
		public string BeamType
		{
			get { return GetValue("BeamType", null); }
			set { SetValue("BeamType", value); }
		}

        /// <summary>
        /// Gets a reference to one "Cylindrical Lens" configuration that has been used for illumination, 
        /// and that has been defined in the "Instrument" element of this document.
		/// </summary>
		public ObjectReference CylinderLensRef
		{
			// Reading creates an empty reference on demand, which then makes HasCylinderLensRef
			// true, so check that flag before touching this getter.
			get 
			{ 
				if (this.cylinderLensRef == null)
					this.cylinderLensRef = new ObjectReference();
				
				return this.cylinderLensRef;
			}

			set
			{
				this.cylinderLensRef = value;
			}
		}

		/// <summary>
		/// Gets whether this instance has a cylinder lens reference or not.
		/// </summary>
		public bool HasCylinderLensRef
		{
			// Tests the field, not the getter, so asking never creates a reference.
			get { return this.cylinderLensRef != null; }
		}

		/// <summary>
		/// Gets wheter this instance has illumnation objective settings or not.
		/// </summary>
		public bool HasIlluminationObjectiveSettings
		{
			get { return this.illuminationObjectiveSettings != null; }
		}

		/// <summary>
		/// Gets the <see cref="InstrumentObjectiveSettingsMetadata"/> for this instance.
		/// </summary>
		public InstrumentObjectiveSettingsMetadata IlluminationObjectiveSettings
		{
			// Reading creates empty settings on demand; once created, they are written on save
			// even if nothing was set.
			get 
			{
				if (this.illuminationObjectiveSettings == null)
					this.illuminationObjectiveSettings = new InstrumentObjectiveSettingsMetadata();

				return this.illuminationObjectiveSettings;
			}
		}

		/// <summary>
		/// Gets whether this instance has resonance scanner settings or not.
		/// </summary>
		public bool HasResonanceScannerSettings
		{
			get { return this.resonanceScannerSettings != null; }
		}

		public ChannelSpimIlluminationResonanceScannerSettingsMetadata ResonanceScannerSettings
		{
			get 
			{
				if (this.resonanceScannerSettings == null)
					this.resonanceScannerSettings = new ChannelSpimIlluminationResonanceScannerSettingsMetadata();

				return this.resonanceScannerSettings;
			}
		}

		/// <summary>
		/// Gets whether this instance has galvo scanner settings or not.
		/// </summary>
		public bool HasGalvoScannerSettings
		{
			get { return this.galvoScannerSettings != null; }
		}

		public ChannelSpimIlluminationGalvoScannerSettingsMetadata GalvoScannerSettings
		{
			get 
			{
				if (this.galvoScannerSettings == null)
					this.galvoScannerSettings = new ChannelSpimIlluminationGalvoScannerSettingsMetadata();

				return this.galvoScannerSettings;
			}
		}

		/// <summary>
		/// Gets the <see cref="InstrumentCylindricalLensMetadata"/> referenced by <see cref="CylinderLensRef"/>.
		/// </summary>
		/// <param name="instrumentMetadata">Instrument metadata to search in.</param>
		/// <returns>InstrumentCylindricalLensMetadat.</returns>
		public InstrumentCylindricalLensMetadata GetCylinderLens(InstrumentMetadata instrumentMetadata)
		{
			// Returns null when no reference was created, when no instrument is given, or when it
			// has no cylindrical lenses; the lookup itself may also yield null for an unknown id.
			if (this.cylinderLensRef != null)
			{
				string id = this.cylinderLensRef.Id;

				if (instrumentMetadata != null && instrumentMetadata.HasCylindricalLenses)
				{
					return instrumentMetadata.CylindricalLenses.Find(id);
				}
			}

			return null;
		}

		#region ICloneable Members

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>Clone.</returns>
		public ChannelSpimIlluminationSettingsMetadata Clone()
		{
			var clone = new ChannelSpimIlluminationSettingsMetadata();

			// Base items are copied first; the sub-objects are then deep-cloned only where they
			// exist, so absent parts stay absent in the clone.
			AddClonedItems(clone);

			return clone;
		}
		#endregion

		#region Overriden methods

		/// <summary>
		/// Resets this instance to its initial state.
		/// </summary>
		protected override void ClearCore()
		{
			base.ClearCore();

			// Fields are set to null rather than emptied, so every Has... flag reads false
			// afterwards.
			this.cylinderLensRef = null;
			this.illuminationObjectiveSettings = null;
			this.resonanceScannerSettings = null;
			this.galvoScannerSettings = null;
		}

		/// <summary>
		/// Core method when cloning.
		/// </summary>
		/// <param name="store">Clone instance.</param>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var clone = store as ChannelSpimIlluminationSettingsMetadata;
			if (clone != null)
			{
				if (this.cylinderLensRef != null)
					clone.cylinderLensRef = this.cylinderLensRef.Clone();

				if (this.illuminationObjectiveSettings != null)
					clone.illuminationObjectiveSettings = this.illuminationObjectiveSettings.Clone();

                if (this.resonanceScannerSettings != null)
                    clone.resonanceScannerSettings = this.resonanceScannerSettings.Clone();

                if (this.galvoScannerSettings != null)
                    clone.galvoScannerSettings = this.galvoScannerSettings.Clone();
            }
		}

		/// <summary>
		/// Loads a single storage.
		/// </summary>
		/// <param name="st1">Storage.</param>
		/// <returns>True, if loaded.</returns>
		protected override bool LoadSingleElement(IXStorage st1)
		{
			// Base elements take precedence; only names the base did not handle are matched here.
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool result = true;
			switch (st1.Name)
			{
				// Loading goes through the getter, so an element in the file always brings its
				// sub-object into being.
				case "CylinderLensRef":
					st1.LoadElementData(this.CylinderLensRef);
					break;
				case "IlluminationObjectiveSettings":
					st1.LoadElementData(this.IlluminationObjectiveSettings);
					break;
				case "ResonanceScannerSettings":
					st1.LoadElementData(this.ResonanceScannerSettings);
					break;
				case "GalvoScannerSettings":
					st1.LoadElementData(this.GalvoScannerSettings);
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		/// <summary>
		/// Core method when saving XML.
		/// </summary>
		/// <param name="st">Storage.</param>
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);

			// Each element is written when present and removed when absent, so a reused storage
			// keeps no stale child.
			st.SaveElementDataOrRemoveElement("CylinderLensRef", this.cylinderLensRef, this.HasCylinderLensRef);
			st.SaveElementDataOrRemoveElement("IlluminationObjectiveSettings", this.illuminationObjectiveSettings);
			st.SaveElementDataOrRemoveElement("ResonanceScannerSettings", this.resonanceScannerSettings);
			st.SaveElementDataOrRemoveElement("GalvoScannerSettings", this.galvoScannerSettings);
		}

		/// <summary>
		/// Gets the schema path.
		/// </summary>
		/// <returns>Schema path.</returns>
		protected override string[] GetSchemaPath()
		{
			return new[] { "ChannelSPIMIlluminationSettings" };
		}
		#endregion
	}
}
