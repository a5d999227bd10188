namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// None is 0, so an unset field means no area.
    /// </summary>
    public enum ChartSensitiveArea
	{
		/// <summary>
		/// None
		/// </summary>
		None,
		/// <summary>
		/// LegendArea
		/// </summary>
		LegendArea,
		/// <summary>
		/// XAxisBottomArea
		/// </summary>
		XAxisBottomArea,
		/// <summary>
		/// XAxisTopArea
		/// </summary>
		XAxisTopArea,
		/// <summary>
		/// YAxisLeftArea
		/// </summary>
		YAxisLeftArea,
		/// <summary>
		/// YAxisRightArea
		/// </summary>
		YAxisRightArea,
		/// <summary>
		/// SeriesArea
		/// </summary>
		SeriesArea,
		// Names that callers of another version use
		SensitiveAreaLegend = 7,
		Plot = 8,
		Legend = 9,
		XAxisBottom = 10,
		XAxisTop = 11,
		YAxisLeft = 12,
		YAxisRight = 13,
	}
}
