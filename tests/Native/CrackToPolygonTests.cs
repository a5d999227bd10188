using System;
using System.Linq;
using Xunit;
using Zenlelio.Micro.Interfaces;

namespace Tests.Native
{
    /// <summary>
    /// The crack-to-polygon wrapper (015) turns a region's packed crack code into the outline that the
    /// region renderer draws.
    /// </summary>
    public class CrackToPolygonTests
    {
        // East, south, west, north, packed two bits a crack, lowest first: a one-pixel square.
        private static readonly ushort[] Square = { (ushort)(0 | 3 << 2 | 2 << 4 | 1 << 6) };

        // The converter that Zenlelio.Native.ClassFactory.CreateCracks2Polygon hands out.
        private static ICracks2Polygon Converter()
        {
            Type type = typeof(ICracks2Polygon).Assembly.GetType("CCrack2Polygon", true);
            return (ICracks2Polygon)type.GetMethod("GetInstance").Invoke(null, null);
        }

        private static string Text(System.Drawing.Point[] points, int count)
        {
            return string.Join(" ", points.Take(count).Select(p => p.X + "," + p.Y));
        }

        [Fact]
        public void ACrackCodeBecomesTheClosedOutlineFromItsStart()
        {
            System.Drawing.Point[] points = new System.Drawing.Point[8];
            int used = 0;

            Assert.True(Converter().CrackToPolygon(Square, 4, new System.Windows.Point(2, 3), 1, 1, 0, 0, points, points.Length, ref used));
            Assert.Equal("2,3 3,3 3,4 2,4 2,3", Text(points, used));
        }

        [Fact]
        public void TooFewPointsAreRefusedWithTheNumberNeeded()
        {
            System.Drawing.Point[] points = new System.Drawing.Point[2];
            int used = 0;

            Assert.False(Converter().CrackToPolygon(Square, 4, new System.Windows.Point(0, 0), 1, 1, 0, 0, points, points.Length, ref used));
            Assert.Equal(5, used);
            Assert.Equal("0,0 0,0", Text(points, 2));
        }

        [Fact]
        public void PointsAreScaledToTheViewAndMergedWhereTheyShareABitmapPixel()
        {
            System.Drawing.Point[] points = new System.Drawing.Point[8];
            int used = 0;

            Assert.True(Converter().CrackToPolygon(Square, 4, new System.Windows.Point(2, 3), 2, 2, 1, 1, points, points.Length, ref used));
            Assert.Equal("2,4 4,4 4,6 2,6 2,4", Text(points, used));

            // Sixteen cracks east at a tenth of a bitmap pixel each: four at a time, one bitmap pixel in all.
            ushort[] line = { 0, 0 };
            Assert.True(Converter().CrackToPolygon(line, 16, new System.Windows.Point(0, 0), 0.1, 0.1, 0, 0, points, points.Length, ref used));
            Assert.Equal("0,0 1,0 1,0", Text(points, used));
        }
    }
}
