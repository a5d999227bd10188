
namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Shuttle and Find appliance meta data.
	/// </summary>
	public class AppliancesShuttleAndFindMetadata : MetadataStore
	{
		private ShuttleAndFindCalibrationMetadata calibration;

		/// <summary>
		/// Creates a new <see cref="AppliancesShuttleAndFindMetadata"/>.
		/// </summary>
		public AppliancesShuttleAndFindMetadata()
		{
			// NaN marks the rotation as unknown. It is not copied by Clone, nor loaded or saved
			// here.
			ImageRotation = double.NaN;
		}

		#region Properties

		/// <summary>
		/// Denotes whether this instance has a calibration metadata or not.
		/// </summary>
		public bool HasCalibration
		{
			get { return this.calibration != null; }
		}

		/// <summary>
		/// Gets or sets the image rotation.
		/// </summary>
		public double ImageRotation { get; set; }

		/// <summary>
		/// Gets or sets the Shuttle and Find calibration metadata.
		/// </summary>
		public ShuttleAndFindCalibrationMetadata Calibration
		{
			get 
			{ 
				// Reading creates empty calibration, which is then saved.
				if (this.calibration == null)
					this.calibration = new ShuttleAndFindCalibrationMetadata();

				return this.calibration; 
			}
			set 
			{ 
				this.calibration = value;
			}
		}

		#endregion

        #region ICloneable Members

		/// <summary>
		/// Creates a clone.
		/// </summary>
		/// <returns>Clone.</returns>
		public AppliancesShuttleAndFindMetadata Clone()
		{
			var clone = new AppliancesShuttleAndFindMetadata();

			AddClonedItems(clone);

			return clone;
		}
        #endregion

        #region Overriden methods

		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			var clone = store as AppliancesShuttleAndFindMetadata;
			if (clone != null)
			{
				if (calibration != null)
					clone.calibration = this.calibration.Clone();
			}
		}

		protected override bool LoadSingleElement(IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			bool result = true;
			switch (st1.Name)
			{
				case "Calibration":
					st1.LoadElementData(this.Calibration);
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		protected override void SaveToXmlCore(IXStorage st)
		{
			// The base save is not called; calibration is written when present and removed
			// otherwise.
			st.SaveElementDataOrRemoveElement("Calibration", this.calibration);
		}

		/// <summary>
		/// Gets the schema path.
		/// </summary>
		/// <returns>Schema path.</returns>
		protected override string[] GetSchemaPath()
		{
			return new[] { "ShuttleAndFindData" };
		}
        #endregion
	}
}
