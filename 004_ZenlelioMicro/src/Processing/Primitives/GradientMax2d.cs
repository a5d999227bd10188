/*
 * Maximum of the absolute gradients in four directions (horizontal, vertical, both diagonals): the
 * largest central difference across each pixel.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    public class GradientMax2d : GradientFilter2d
    {
        protected override double Compute(double[] window)
        {
            GetGradients(window, out double g0, out double g90, out double g45, out double g135);
            return Math.Max(Math.Max(g0, g90), Math.Max(g45, g135));
        }
    }
}
