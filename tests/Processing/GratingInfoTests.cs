using System;
using CyriTix.Primitives;
using Tests.ProcessingPrimitives;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// A grating info built from its values, then measured on phase images.
    /// </summary>
    public class GratingInfoTests
    {
        [Fact]
        public void APeriodMeasuredWithoutMetadataIsKept()
        {
            var phases = new Image2d[3];
            for (int i = 0; i < phases.Length; i++)
            {
                // stripes along x, 8 rows a period, shifted by a third of it per phase
                phases[i] = MorphologyTests.Gray8(64, 64, (x, y) => (byte)(100 + 50 * Math.Cos(2 * Math.PI * (y / 8.0 + i / 3.0))));
            }

            var info = new GratingInfo(20, 0, double.NaN);
            info.Update(phases);

            Assert.InRange(info.GratingPeriod, 7.5, 8.5);
            Assert.True(double.IsNaN(info.GratingLinesPerMillimeter));
        }
    }
}
