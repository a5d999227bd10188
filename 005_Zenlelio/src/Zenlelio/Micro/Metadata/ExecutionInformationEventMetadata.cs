namespace Zenlelio.Micro.Metadata
{
	/// <summary>Meta-Data for ExeinfoEventS.</summary>
	public class ExecutionInformationEventMetadata : MetadataStore
	{
		#region Properties

        /// <summary>
        /// Gets / Sets value for key Type.
        /// </summary>
        public string Type { get { return GetValue(@"Type", string.Empty); } set { SetValue(@"Type", value); } }

		#endregion Properties
		#region Methods

		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Returns cloned Object.</returns>
		public ExecutionInformationEventMetadata Clone()
		{
			ExecutionInformationEventMetadata clone = new ExecutionInformationEventMetadata();
			{
				AddClonedItems(clone);
			}
			return clone;
		}

		#endregion Methods
	}
}
