/*
 * Internal unit choice: Pixel is 0 and the default, Meter is 1.
 */
using Zenlelio.Micro.Analyzing.Measurement;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
	internal enum StandardValueUnit
	{
		// The standard combo box value unit.

		Pixel = 0,
		
		Meter
	}
}
