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
		Bottom,
		// Names that callers of another version use
		MinXMinY = 4,
		MinYMinX = 5,
		LeftVertical = 6,
		RigthVertical = 7,
		BottomHorizontal = 8,
		TopHorizontal = 9,
	}
}
