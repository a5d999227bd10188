namespace Zenlelio.Micro.Metadata
{
	/// <summary>Holds parameters of a SEM.</summary>
	public class AppliancesSEMMetadata : MetadataStore
	{
		#region Fields

        private SEMParametersMetadata parameters;

		#endregion Fields

		#region Properties

        /// <summary>
        /// Gets HasParameters.
        /// </summary>
        public bool HasParameters
        {
            get
            {
                return (parameters != null);
            }
        }

        /// <summary>
        /// Gets/Sets Parameters.
        /// </summary>
		public SEMParametersMetadata Parameters
        {
            get
            {
                if (parameters == null)
                { 
					parameters = new SEMParametersMetadata();
                }
                return parameters;
            }
            set { parameters = value; }
        }
		#endregion Properties
		#region Methods

		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Returns cloned Object.</returns>
		public AppliancesSEMMetadata Clone()
		{
			AppliancesSEMMetadata clone = new AppliancesSEMMetadata();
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
		/// <param name="store">Store of type AppliancesSEMMetadata.  Cannot be NULL.</param>
		/// <exception cref="System.ArgumentNullException"><para><paramref name="store"/> is a NULL reference.</para></exception>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			AppliancesSEMMetadata clone = store as AppliancesSEMMetadata;
			if (clone != null)
			{
				// Leaves the clone without parameters when this instance has none, instead of
				// creating an empty set.
				if (parameters != null)
				{
					clone.parameters = parameters.Clone();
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
                case @"Parameters":
                    // Reading Parameters creates the instance when it is missing, so loading
                    // always has a target.
                    st1.LoadElementData(Parameters);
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
            // Uses the field rather than the property, so saving never creates parameters, and the
            // element is removed when there are none.
            st.SaveElementDataOrRemoveElement(@"Parameters", parameters);
        }

		#endregion Methods
	}
}
