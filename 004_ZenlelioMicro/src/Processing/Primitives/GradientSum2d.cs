/*
 * Sum of the absolute gradients in four directions (horizontal, vertical, both diagonals): the
 * central differences across each pixel, added.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public class GradientSum2d : GradientFilter2d
    {
        protected override double Compute(double[] window)
        {
            GetGradients(window, out double g0, out double g90, out double g45, out double g135);
            return g0 + g90 + g45 + g135;
        }
    }
}
