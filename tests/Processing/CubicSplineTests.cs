using System;
using Xunit;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.Processing
{
    /// <summary>
    /// CubicSpline (resampling and profile interpolation): a natural cubic spline through the samples.
    /// </summary>
    public class CubicSplineTests
    {
        [Fact]
        public void SplinePassesThroughTheSamplesAndFollowsASmoothCurveBetweenThem()
        {
            double[] x = new double[41];
            double[] y = new double[41];
            for (int i = 0; i < x.Length; i++)
            {
                x[i] = i * 0.25;
                y[i] = Math.Sin(x[i]);
            }

            var spline = new CubicSpline(x, y);

            Assert.Equal(y[7], spline.GetValue(x[7]), 12);
            Assert.Equal(y[40], spline.GetValue(x[40]), 12);
            // Between the knots the natural spline of a sine sampled every 0.25 is off by far less than 1e-3.
            Assert.Equal(Math.Sin(3.125), spline.GetValue(3.125), 3);
            Assert.Equal(Math.Sin(5.6), spline.GetValue(5.6), 3);

            // Straight-line data give the straight line (all second derivatives are zero).
            var line = new CubicSpline(null, new[] { 1.0, 3.0, 5.0, 7.0 });
            Assert.Equal(4.0, line.GetValue(1.5), 12);
            Assert.Equal(9.0, line.GetValue(4.0), 12);
        }
    }
}
