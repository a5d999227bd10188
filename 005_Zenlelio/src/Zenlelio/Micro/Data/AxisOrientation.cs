namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Horizontal is 0 and therefore the default orientation.
    /// </summary>
    public enum AxisOrientation
	{
		/// <summary>
		/// Horizontal
		/// </summary>
		Horizontal,
		/// <summary>
		/// Vertical
		/// </summary>
		Vertical
	}
}
