namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// None is 0 and therefore the default mode.
    /// </summary>
    public enum ChartOperationModes
	{
		/// <summary>
		/// Default mode.
		/// </summary>
		None,
		/// <summary>
		/// the user can force a selection
		/// </summary>
		Select,
		/// <summary>
		/// Zoom by a rectangle.
		/// </summary>
		ZoomRectangle,
		/// <summary>
		/// panning window
		/// </summary>
		Panning,
		// Names that callers of another version use
		Edit = 4,
		Zoom = 5,
		Pan = 6,
		SelectionMode = 7,
		SetZoomRectangle = 8,
		PanningMode = 9,
	}
}
