using System.Collections.Generic;
using System.Windows;
using Xunit;
using Zenlelio.Micro.Graphics;

namespace Tests.Core005
{
    /// <summary>
    /// Control points of an open bezier through given end points, as a bezier element draws them.
    /// </summary>
    public class GeometryHelperTests
    {
        [Fact]
        public void OpenBezierEndsAtTheLastEndPoint()
        {
            var endPoints = new List<Point> { new Point(10, 10), new Point(50, 40), new Point(90, 20) };
            var controlPoints = new List<Point>();

            GeometryHelper.ComputeOpenBezierControlPoints(endPoints, controlPoints);

            Assert.Equal(7, controlPoints.Count);
            Assert.Equal(new Point(90, 20), controlPoints[controlPoints.Count - 1]);
        }
    }
}
