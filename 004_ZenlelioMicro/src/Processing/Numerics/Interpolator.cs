/*
 * Holds a private helper that rounds a float to the nearest integer, halves away from zero.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
	public class Interpolator
	{
		private static int NINT(float x)
		{
			return (int)((x >= 0) ? (x + 0.5) : (x - 0.5));
		}
	}
}
