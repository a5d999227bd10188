namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// Off is 0 and therefore the default drawing mode.
    /// </summary>
    public enum AxisDrawingMode
	{
		/// <summary>
		/// Off
		/// </summary>
		Off,
		/// <summary>
		/// On
		/// </summary>
		On
	}
}
