namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Auto is 0 and therefore the default unit mode.
    /// </summary>
    public enum AxisUnitType
	{
		/// <summary>
		/// Auto
		/// </summary>
		Auto,
		/// <summary>
		/// Fixed
		/// </summary>
		Fixed
	}
}
