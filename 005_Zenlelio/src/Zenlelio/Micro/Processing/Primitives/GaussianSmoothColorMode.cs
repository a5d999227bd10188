/*
 * Lists the two colour modes for Gaussian smoothing: Rgb or Luminance.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
	public enum GaussianSmoothColorMode
	{
		Rgb,
		Luminance
	}
}
