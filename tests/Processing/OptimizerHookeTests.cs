using System;
using Xunit;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.Processing
{
    /// <summary>
    /// The pattern search LocalExtrema's threshold filter and TheoreticalPSF's width searches ask the
    /// Optimizer for: the minimum inside the range, passing the extra arguments to the functional.
    /// </summary>
    public class OptimizerHookeTests
    {
        private static double Parabola(double x, params object[] par) => (x - (double)par[0]) * (x - (double)par[0]) + 1.0;

        [Fact]
        public void FindsTheInteriorMinimumAndStaysInsideTheRange()
        {
            var optimizer = new Optimizer(Parabola, Optimization.Hooke);

            double[] inside = optimizer.FindLocalMinimum(0, 1, 0.3);
            Assert.Equal(0.3, inside[0], 6);
            Assert.Equal(1.0, inside[1], 9);

            // The true minimum (2) lies outside [0, 1]: the search ends at the bound.
            double[] bound = optimizer.FindLocalMinimum(0, 1, 2.0);
            Assert.Equal(1.0, bound[0], 6);
            Assert.Equal(2.0, bound[1], 6);
        }
    }
}
