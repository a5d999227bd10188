/*
 * Checks that negative start and end angles map into 0 to 360, each raised by 360: -90 gives 270
 * and -30 gives 330.
 */
using CyriTix.View;
using CyriTix.ViewModels;
using Xunit;

namespace Tests.Views
{
    public class Render3dRotationSeriesTests
    {
        [Fact]
        public void NegativeAnglesGiveEffectiveAnglesBetweenZeroAnd360()
        {
            var series = new Render3dRotationSeries("Rotation", ImagePlane.XY) { AngleStart = -90, AngleEnd = -30 };

            Assert.Equal(270.0, series.ActualAngleStart);
            Assert.Equal(330.0, series.ActualAngleEnd);
        }
    }
}
