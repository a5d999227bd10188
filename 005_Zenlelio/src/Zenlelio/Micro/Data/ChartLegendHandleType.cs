namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// NoHandle is 0. Corners run clockwise from top left (1 to 4), then edge centers clockwise
    /// from top (5 to 8), then the middle (9).
    /// </summary>
    public enum ChartLegendHandleType
	{
		/// <summary>
		/// No handle
		/// </summary>
		NoHandle,
		/// <summary>
		/// Top Left handle
		/// </summary>
		TopLeftHandle,
		/// <summary>
		/// Top Right handle
		/// </summary>
		TopRightHandle,
		/// <summary>
		/// Bottom Right handle
		/// </summary>
		BottomRightHandle,
		/// <summary>
		/// Bottom Left handle
		/// </summary>
		BottomLeftHandle,
		/// <summary>
		/// Top Center handle
		/// </summary>
		TopCenterHandle,
		/// <summary>
		/// Right Center handle
		/// </summary>
		RightCenterHandle,
		/// <summary>
		/// Bottom Center handle
		/// </summary>
		BottomCenterHandle,
		/// <summary>
		/// Left Center handle
		/// </summary>
		LeftCenterHandle,
		/// <summary>
		/// Middle Center handle
		/// </summary>
		MiddleCenterHandle,
		// Names that callers of another version use
		MoveCaption = 10,
		MoveText = 11,
		UpperLeft = 12,
		LowerRight = 13,
		UpperRight = 14,
		LowerLeft = 15,
		Left = 16,
		Right = 17,
		Top = 18,
		Bottom = 19,
		RowUp = 20,
		RowDown = 21,
		ColumnLeft = 22,
		ColumnRight = 23,
	}
}
