namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Meta-Data for event 'DigitalInput'.
	/// </summary>
	public class DigitalInputEventMetadata : MetadataStore
	{
		#region Properties

        /// <summary>
        /// Gets / Sets value for key Name.
        /// </summary>
        public string Name { get { return GetValue(@"Name", string.Empty); } set { SetValue(@"Name", value); } }

        /// <summary>
        /// Gets / Sets value for key Value.
        /// </summary>
        public string Value { get { return GetValue(@"Value", string.Empty); } set { SetValue(@"Value", value); } }

		#endregion Properties
		#region Methods

		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Returns cloned Object.</returns>
		public DigitalInputEventMetadata Clone()
		{
			DigitalInputEventMetadata clone = new DigitalInputEventMetadata();
			{
				AddClonedItems(clone);
			}
			return clone;
		}

		#endregion Methods
	}
}
