namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Line is 0 and therefore the default plot type for unset fields.
    /// </summary>
    public enum CategoryPlotType
	{
		/// <summary>
		/// Line
		/// </summary>
		Line,
		/// <summary>
		/// Bar
		/// </summary>
		Bar,
		/// <summary>
		/// Scatter
		/// </summary>
		Scatter,
		/// <summary>
		/// Pie
		/// </summary>
		Pie,
		/// <summary>
		/// Donut
		/// </summary>
		Donut,
		/// <summary>
		/// Histogram
		/// </summary>
		Histogram,
		// Names that callers of another version use
		StackedArea = 6,
		Slice = 7,
	}
}
