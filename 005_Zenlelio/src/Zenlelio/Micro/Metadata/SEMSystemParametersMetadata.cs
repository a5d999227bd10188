namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Contains information about SEM specific parameters.
	/// </summary>
	public class SEMSystemParametersMetadata : MetadataStore
	{
		#region Fields

		/// <summary>
		/// Name is kept in a field and saved as an attribute, unlike the keyed values below.
		/// </summary>
		private string name;

		#endregion Fields

		#region Properties
        ///<summary>
        /// Gets/Sets Name.
        /// </summary>
        public string Name { get { return name; } set { name = value; } }

        /// <summary>
        /// <para>Gets / Sets value for key ProbeCurrent.</para>
        /// </summary>
        public string ProbeCurrent { get { return GetValue(@"ProbeCurrent", string.Empty); } set { SetValue(@"ProbeCurrent", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key FilamentType.</para>
        /// </summary>
        public string FilamentType { get { return GetValue(@"FilamentType", string.Empty); } set { SetValue(@"FilamentType", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key FilamentCurrent.</para>
        /// </summary>
        public string FilamentCurrent { get { return GetValue(@"FilamentCurrent", string.Empty); } set { SetValue(@"FilamentCurrent", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key OptiBeamMode.</para>
        /// </summary>
        public string OptiBeamMode { get { return GetValue(@"OptiBeamMode", string.Empty); } set { SetValue(@"OptiBeamMode", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key ApertureSelection.</para>
        /// </summary>
        public string ApertureSelection { get { return GetValue(@"ApertureSelection", string.Empty); } set { SetValue(@"ApertureSelection", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key VPAperture.</para>
        /// </summary>
        public string VPAperture { get { return GetValue(@"VPAperture", string.Empty); } set { SetValue(@"VPAperture", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key AirWaterMode.</para>
        /// </summary>
        public string AirWaterMode { get { return GetValue(@"AirWaterMode", string.Empty); } set { SetValue(@"AirWaterMode", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key StageTemperature.</para>
        /// </summary>
        public string StageTemperature { get { return GetValue(@"StageTemperature", string.Empty); } set { SetValue(@"StageTemperature", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key BeamCurrent.</para>
        /// </summary>
        public string BeamCurrent { get { return GetValue(@"BeamCurrent", string.Empty); } set { SetValue(@"BeamCurrent", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key ExtractorVoltage.</para>
        /// </summary>
        public string ExtractorVoltage { get { return GetValue(@"ExtractorVoltage", string.Empty); } set { SetValue(@"ExtractorVoltage", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key ExtractionCurrent.</para>
        /// </summary>
        public string ExtractionCurrent { get { return GetValue(@"ExtractionCurrent", string.Empty); } set { SetValue(@"ExtractionCurrent", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key ApertureNumber.</para>
        /// </summary>
        public string ApertureNumber { get { return GetValue(@"ApertureNumber", string.Empty); } set { SetValue(@"ApertureNumber", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key HighCurrentMode.</para>
        /// </summary>
        public string HighCurrentMode { get { return GetValue(@"HighCurrentMode", string.Empty); } set { SetValue(@"HighCurrentMode", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key FIBVoltage.</para>
        /// </summary>
        public string FIBVoltage { get { return GetValue(@"FIBVoltage", string.Empty); } set { SetValue(@"FIBVoltage", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key FIBMode.</para>
        /// </summary>
        public string FIBMode { get { return GetValue(@"FIBMode", string.Empty); } set { SetValue(@"FIBMode", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key FIBProbeCurrent.</para>
        /// </summary>
        public string FIBProbeCurrent { get { return GetValue(@"FIBProbeCurrent", string.Empty); } set { SetValue(@"FIBProbeCurrent", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key FIBAperture.</para>
        /// </summary>
        public string FIBAperture { get { return GetValue(@"FIBAperture", string.Empty); } set { SetValue(@"FIBAperture", value); } }
        
        /// <summary>
        /// <para>Gets / Sets value for key FIBGISChannel.</para>
        /// </summary>
        public string FIBGISChannel { get { return GetValue(@"FIBGISChannel", string.Empty); } set { SetValue(@"FIBGISChannel", value); } }
		#endregion Properties
		#region Methods
		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Returns cloned Object.</returns>
		public SEMSystemParametersMetadata Clone()
		{
			SEMSystemParametersMetadata clone = new SEMSystemParametersMetadata();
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
		/// <param name="store">Store of type SEMSystemParametersMetadata.  Cannot be NULL.</param>
		/// <exception cref="System.ArgumentNullException"><para><paramref name="store"/> is a NULL reference.</para></exception>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			SEMSystemParametersMetadata clone = store as SEMSystemParametersMetadata;
			if (clone != null)
			{
				clone.name = name;
			}
		}

        /// <remarks>Increment the clone type version if adding new elements to this method.  Failure to do so could cause
        /// any clones of clone type source for copy operations retaining this version to load correctly throwing an
        /// exception about an 'unexpected element' when loading from Xml.</remarks>
        /// <summary>
        /// <para>Overridable LoadFromXmlCore method for defined members of this base.</para>
        /// </summary>
        /// <param name="st">
        /// IXStorage object to load settings from.  Cannot be NULL.
        /// This object is specifically a ConfigStorage object from the Micro.RP without ConfigManager present as an override.
        /// Though it is designed to run independent of the Micro.RP, ConfigStorage is implemented for functionality in the RP.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <para><paramref name="st"/> is a NULL reference.</para>
        /// </exception>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing attribute loads as empty, and empty is not written back on save.
            name = st.GetAttributeValue(@"Name", string.Empty);
        }

        /// <summary>
        /// <para>Overridable method for saving locally defined settings in this base.</para>
        /// </summary>
        /// <param name="st">
        /// IXStorage object to save settings to.  Cannot be NULL.
        /// This object is specifically a ConfigStorage object from the Micro.RP without ConfigManager present as an override.
        /// Though it is designed to run independent of the Micro.RP, ConfigStorage is implemented for functionality in the RP.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <para><paramref name="st"/> is a NULL reference.</para>
        /// </exception>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            if (!string.IsNullOrEmpty(name))
            {
                st.SetAttributeValue(@"Name", Name);
            }
        }
		#endregion Methods
	}
}
