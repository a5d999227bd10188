namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// SingleColor is 0 and therefore the default series type.
    /// </summary>
    public enum DataSeriesType
	{
		/// <summary>
		/// SingleColor
		/// </summary>
		SingleColor,
		/// <summary>
		/// MultipleColors
		/// </summary>
		MultipleColors
	}
}
