namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Meta-Data for event 'SetInterval'.
	/// </summary>
	public class SetIntervalEventMetadata : MetadataStore
	{
		#region Properties

        /// <summary>
        /// Gets / Sets value for key Interval.
        /// </summary>
        public double Interval { get { return GetValue(@"Interval", double.NaN); } set { SetValue(@"Interval", value); } }

		#endregion Properties
		#region Methods

		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Returns cloned Object.</returns>
		public SetIntervalEventMetadata Clone()
		{
			SetIntervalEventMetadata clone = new SetIntervalEventMetadata();
			{
				AddClonedItems(clone);
			}
			return clone;
		}

		#endregion Methods
	}
}
