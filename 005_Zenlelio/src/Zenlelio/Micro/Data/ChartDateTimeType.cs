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
		OnlyTime
	}
}
