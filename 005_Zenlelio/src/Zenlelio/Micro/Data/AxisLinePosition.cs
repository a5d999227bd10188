namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Left is 0 and therefore the default position.
    /// </summary>
    public enum AxisLinePosition
	{
		/// <summary>
		/// Left
		/// </summary>
		Left,
		/// <summary>
		/// Right
		/// </summary>
		Right,
		/// <summary>
		/// Top
		/// </summary>
		Top,
		/// <summary>
		/// Bottom
		/// </summary>
		Bottom
	}
}
