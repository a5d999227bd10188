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
		XYAbscissa
	}
}
