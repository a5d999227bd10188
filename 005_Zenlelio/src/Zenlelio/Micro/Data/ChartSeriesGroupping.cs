namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Columns is 0 and therefore the default grouping.
    /// </summary>
    public enum ChartSeriesGroupping
	{
		/// <summary>
		/// column
		/// </summary>
		Columns,
		/// <summary>
		/// row
		/// </summary>
		Rows
	}
}
