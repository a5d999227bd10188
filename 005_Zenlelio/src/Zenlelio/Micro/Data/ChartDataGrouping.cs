namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Separate is 0 and therefore the default grouping.
    /// </summary>
    public enum ChartDataGrouping
	{
		/// <summary>
		/// Separate
		/// </summary>
		Separate,
		/// <summary>
		/// Interleaved
		/// </summary>
		Interleaved,
		// Names that callers of another version use
		Value = 2,
		Together = 3,
	}
}
