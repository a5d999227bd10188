namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// FitToView is 0 and therefore the default zoom.
    /// </summary>
    public enum ChartZoomMode
	{
		/// <summary>
		/// FitToView
		/// </summary>
		FitToView,
		/// <summary>
		/// Zoom100
		/// </summary>
		Zoom100,
		/// <summary>
		/// CustomZoom
		/// </summary>
		CustomZoom,
		// Names that callers of another version use
		IncreaseZoom = 3,
	}
}
