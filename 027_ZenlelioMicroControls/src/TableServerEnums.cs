/*
 * Three curve display modes numbered from zero, starting with CurveAboveSpectra.
 */
using System.Windows;

namespace Zenlelio.Micro.Controls
{
	public enum CurveDisplayModeEnum
	{
		CurveAboveSpectra=0,
		CurveBelowSpectra,
		CurveInSpectra
	};
}
