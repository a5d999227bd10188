namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// None is 0, so an unset field means no caliper area.
    /// </summary>
    public enum ChartCaliperSensitiveArea
	{
		/// <summary>
		/// None
		/// </summary>
		None,
		/// <summary>
		/// LowArea
		/// </summary>
		LowArea,
		/// <summary>
		/// HighArea
		/// </summary>
		HighArea,
		/// <summary>
		/// ConnectorLineArea
		/// </summary>
		ConnectorLineArea,
		/// <summary>
		/// ConnectorCenterArea
		/// </summary>
		ConnectorCenterArea,
		// Names that callers of another version use
		Left = 5,
		Right = 6,
		Connector = 7,
		Whole = 8,
		LeftHook = 9,
		RightHook = 10,
		WholeLine = 11,
	}
}
