namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Contains meta-data understood on SEM.
	/// </summary>
	public class SEMParametersMetadata : MetadataStore
	{
		#region Fields

		private SEMSystemParametersMetadata system;

		#endregion Fields

		#region Properties

        /// <summary>
        /// Gets HasSystem.
        /// </summary>
        public bool HasSystem
        {
            get
            {
                return (system != null);
            }
        }

        /// <summary>
        /// Gets/Sets System.
        /// </summary>
		public SEMSystemParametersMetadata System
        {
            get
            {
                if (system == null)
                { 
					system = new SEMSystemParametersMetadata();
                }
                return system;
            }
            set { system = value; }
        }
        
        /// <summary>
        /// <para>Gets / Sets value for key AcceleratingVoltage.</para>
        /// </summary>
        public string AcceleratingVoltage { get { return GetValue(@"AcceleratingVoltage", string.Empty); } set { SetValue(@"AcceleratingVoltage", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key Magnification.</para>
        /// </summary>
        public string Magnification { get { return GetValue(@"Magnification", string.Empty); } set { SetValue(@"Magnification", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key StageZPosition.</para>
        /// </summary>
        public string StageZPosition { get { return GetValue(@"StageZPosition", string.Empty); } set { SetValue(@"StageZPosition", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key StageTilt.</para>
        /// </summary>
        public string StageTilt { get { return GetValue(@"StageTilt", string.Empty); } set { SetValue(@"StageTilt", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key StageRotation.</para>
        /// </summary>
        public string StageRotation { get { return GetValue(@"StageRotation", string.Empty); } set { SetValue(@"StageRotation", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key Brightness.</para>
        /// </summary>
        public string Brightness { get { return GetValue(@"Brightness", string.Empty); } set { SetValue(@"Brightness", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key Contrast.</para>
        /// </summary>
        public string Contrast { get { return GetValue(@"Contrast", string.Empty); } set { SetValue(@"Contrast", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key CollectorBias.</para>
        /// </summary>
        public string CollectorBias { get { return GetValue(@"CollectorBias", string.Empty); } set { SetValue(@"CollectorBias", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key SampleId.</para>
        /// </summary>
        public string SampleId { get { return GetValue(@"SampleId", string.Empty); } set { SetValue(@"SampleId", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key PhotoNumber.</para>
        /// </summary>
        public string PhotoNumber { get { return GetValue(@"PhotoNumber", string.Empty); } set { SetValue(@"PhotoNumber", value); } }
        ///  <summary>
        /// <para>Gets / Sets value for key ChamberPressure.</para>
        /// </summary>
        public string ChamberPressure { get { return GetValue(@"ChamberPressure", string.Empty); } set { SetValue(@"ChamberPressure", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key SystemVacuum.</para>
        /// </summary>
        public string SystemVacuum { get { return GetValue(@"SystemVacuum", string.Empty); } set { SetValue(@"SystemVacuum", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key SpecimenCurrent.</para>
        /// </summary>
        public string SpecimenCurrent { get { return GetValue(@"SpecimenCurrent", string.Empty); } set { SetValue(@"SpecimenCurrent", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key ScanSpeed.</para>
        /// </summary>
        public string ScanSpeed { get { return GetValue(@"ScanSpeed", string.Empty); } set { SetValue(@"ScanSpeed", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key NoiseReductionMode.</para>
        /// </summary>
        public string NoiseReductionMode { get { return GetValue(@"NoiseReductionMode", string.Empty); } set { SetValue(@"NoiseReductionMode", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key NoiseReduction.</para>
        /// </summary>
        public string NoiseReduction { get { return GetValue(@"NoiseReduction", string.Empty); } set { SetValue(@"NoiseReduction", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key StigmationX.</para>
        /// </summary>
        public string StigmationX { get { return GetValue(@"StigmationX", string.Empty); } set { SetValue(@"StigmationX", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key StigmationY.</para>
        /// </summary>
        public string StigmationY { get { return GetValue(@"StigmationY", string.Empty); } set { SetValue(@"StigmationY", value); } }
		#endregion Properties
		#region Methods

		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Returns cloned Object.</returns>
		public SEMParametersMetadata Clone()
		{
			SEMParametersMetadata clone = new SEMParametersMetadata();
			{
				AddClonedItems(clone);
			}
			return clone;
		}

		/// <remarks>Increment the clone type version if adding new elements to this method.  Failure to do so could cause
		/// any clones of clone type source for copy operations retaining this version to load correctly throwing an
		/// exception about an 'unexpected element' when loading from Xml.</remarks>
		/// <summary>
		/// <para>Add clones of this instance's items to clone.</para>
		/// </summary>
		/// <param name="store">Store of type SEMParametersMetadata.  Cannot be NULL.</param>
		/// <exception cref="System.ArgumentNullException"><para><paramref name="store"/> is a NULL reference.</para></exception>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			SEMParametersMetadata clone = store as SEMParametersMetadata;
			if (clone != null)
			{
				// The System block is deep-copied through its own Clone, so the clone does not
				// share it with this instance.
				if (system != null)
				{
					clone.system = system.Clone();
				}
			}
		}

        /// <summary>
        /// <para>Load a single element from its official definition in SchemaDefinitions.xsd.</para>
        /// </summary>
        /// <param name="st1">
        /// Xml storage to load.  Cannot be NULL.  Assumes the position of the reader is
        /// at the Element start node.
        /// </param>
        /// <returns>bool true if the element is known and was loaded.  Return false if unknown.</returns>
        /// <exception cref="System.ArgumentNullException"><para><paramref name="st1"/> is a NULL reference.</para></exception>
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool bLoaded = true;

            switch (st1.Name)
            {
                case @"System":
                    st1.LoadElementData(System);
                    break;
                default:
                    bLoaded = false;
                    break;
            }

            return bLoaded;
        }

        /// <summary>
        /// <para>
        /// Save this instance's data to the Xml storage override.
        /// </para>
        /// </summary>
        /// <param name="st">
        /// IXStorage object to save this instance's data to.  Cannot be NULL.
        /// This object is specifically a ConfigStorage object from the Micro.RP without ConfigManager present as an override.。
        /// Though it is designed to run independent of the Micro.RP, ConfigStorage is implemented for functionality in the RP.
        /// </para>
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <para><paramref name="st"/> is a NULL reference.</para>
        /// </exception>
        protected override void SaveToXmlCore(IXStorage st)
        {
            // Uses the field, so a System block that was never read or loaded is not written.
            st.SaveElementDataOrRemoveElement(@"System", system);
        }

		#endregion Methods
	}
}
