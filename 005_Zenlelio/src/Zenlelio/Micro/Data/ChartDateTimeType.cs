namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// DateTime is 0, so both date and time are shown by default.
    /// </summary>
    public enum ChartDateTimeType
	{
		/// <summary>
		/// DateTime is shown
		/// </summary>
		DateTime,
		/// <summary>
		/// Only date is shown
		/// </summary>
		OnlyDate,
		/// <summary>
		/// Only time is shown
		/// </summary>
		OnlyTime,
		// Names that callers of another version use
		ByDateTime = 3,
		ByDate = 4,
		ByTime = 5,
	}
}
