namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Abscissa is 0 and therefore the default axis type.
    /// </summary>
    public enum AxisType
	{
		/// <summary>
		/// Abscissa
		/// </summary>
		Abscissa,
		/// <summary>
		/// Ordinate
		/// </summary>
		Ordinate,
		/// <summary>
		/// XYAbscissa
		/// </summary>
		XYAbscissa,
		// Names that callers of another version use
		Numeric = 3,
		Category = 4,
		Value = 5,
		TimeAxis = 6,
	}
}
