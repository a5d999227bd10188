using System.Windows;

namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// Selects how a curve is drawn.
	/// </summary>
	public enum CurveDrawModeEnum
	{
		Polyline=0,
		Spline,
		Pixel
	};

	/// <summary>
	/// Places the curve relative to the spectra.
	/// </summary>
	public enum CurveDisplayModeEnum
	{
		CurveAboveSpectra=0,
		CurveBelowSpectra,
		CurveInSpectra
	};
}
