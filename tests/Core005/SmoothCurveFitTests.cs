using System.Windows;
using Xunit;
using Zenlelio.Micro.Algorithm;

namespace Tests.Core005
{
    /// <summary>
    /// A curve through two knots stays on the straight segment between them.
    /// </summary>
    public class SmoothCurveFitTests
    {
        [Fact]
        public void TwoKnotsGiveControlPointsAtOneAndTwoThirds()
        {
            Point[] points = SmoothCurveFit.GetCurveControlPoints(new[] { new Point(3, 0), new Point(6, 3) });

            Assert.Equal(new[] { new Point(4, 1), new Point(5, 2), new Point(6, 3) }, points);
        }
    }
}
