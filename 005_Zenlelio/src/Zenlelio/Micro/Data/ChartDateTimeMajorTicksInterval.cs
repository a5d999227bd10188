namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Ordered from largest to smallest unit; Year is 0 and the default.
    /// </summary>
    public enum ChartDateTimeMajorTicksInterval
	{
		/// <summary>
		/// Year
		/// </summary>
		Year,

		/// <summary>
		/// Month
		/// </summary>
		Month,

		/// <summary>
		/// Day
		/// </summary>
		Day,

		/// <summary>
		/// Hour
		/// </summary>
		Hour,

		/// <summary>
		/// Minute
		/// </summary>
		Minute,

		/// <summary>
		/// Second
		/// </summary>
		Second
	}
}
