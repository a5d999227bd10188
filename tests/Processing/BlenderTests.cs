using System.Windows;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.Processing
{
    /// <summary>
    /// The blending weights of a valid area that does not start at the origin.
    /// </summary>
    public class BlenderTests
    {
        [Fact]
        public void BlenderWithAnOffsetValidAreaReachesFullWeightInTheCentre()
        {
            // 20 x 20 valid pixels at (10, 10) in a 40 x 40 region, with an overlap of 15: each
            // ramp is at most 10 long, so the centre of the valid area gets weight 1, as it does
            // for the same area at the origin.
            var blender = new Blender(15, 40, 40, new Int32Rect(10, 10, 20, 20));

            Assert.Equal(1.0, blender.GetWeight(19, 20), 3);
            Assert.Equal(1.0, blender.GetWeight(20, 19), 3);
            Assert.Equal(0.0, blender.GetWeight(30, 20), 3);
        }
    }
}
