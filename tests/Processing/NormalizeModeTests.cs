using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The Auto normalization of the filter functions (Laplace, LocalVariance, EnhanceContour ...)
    /// and of ApoTomeProcessing: a first pass in Auto gathers the range of the results, the second
    /// pass (a negative, scaling mode) maps that range onto the output's pixel type.
    /// </summary>
    public class NormalizeModeTests
    {
        [Fact]
        public void ApoTomeAutoNormalizationMapsTheGatheredRangeOntoTheClipValue()
        {
            var info = new SimNormalizationInfo { NormalizationMode = NormalizeMode.Auto, ClipValue = 255 };
            info.Initialize();
            info.UpdateMinMax(new SimNormalizationInfo { MinSectioned = 100, MaxSectioned = 1120, MinWidefield = 0, MaxWidefield = 510 });

            info.UpdateFactorOffset();

            Assert.True(info.IsValid);
            Assert.Equal(0.25, info.SectionedFactor, 6);
            Assert.Equal(-100.0, info.SectionedOffset);
            Assert.Equal(0.5, info.WidefieldFactor, 6);
            Assert.Equal(255, info.SectionedReplacementGreyValue);
        }

        [Fact]
        public void ClipKeepsTheApoTomeValuesUnscaled()
        {
            var info = new SimNormalizationInfo { NormalizationMode = NormalizeMode.Clip, ClipValue = 255 };
            info.Initialize();
            info.UpdateMinMax(new SimNormalizationInfo { MinSectioned = 100, MaxSectioned = 1120, MinWidefield = 0, MaxWidefield = 510 });

            info.UpdateFactorOffset();

            Assert.False(info.IsValid);
            Assert.Equal(1.0, info.SectionedFactor);
            Assert.Equal(0.0, info.SectionedOffset);
        }

        /// <summary>
        /// A 3x3x3 volume, 0 but for 10 in the middle: the Laplace is -60 there and 10 at its six
        /// face neighbours.
        /// </summary>
        private static Image3d Spot(PixelType pixelType)
        {
            var input = new Image3d(3, 3, 3, pixelType, new Image3dBorder(1, BorderMode.Repeat));
            input.Clear(0);
            input.BeginAccess();
            input.SetValue(1, 1, 1, 10);
            return input;
        }

        [Fact]
        public void Laplace3dAutoGathersTheRangeThatTheScalingPassMapsOntoTheType()
        {
            var input = Spot(PixelType.Gray8);

            // The Laplace function's two passes: Auto from the opposite extremes, then (-1).
            var first = new Laplace3d(NormalizeMode.Auto) { NormMin = float.MaxValue, NormMax = float.MinValue };
            first.Execute(input, new Image3d(3, 3, 3, PixelType.Gray8, Image3dBorder.Empty));
            Assert.Equal(-60f, first.NormMin);
            Assert.Equal(10f, first.NormMax);

            var output = new Image3d(3, 3, 3, PixelType.Gray8, Image3dBorder.Empty);
            new Laplace3d((NormalizeMode)(-1)) { NormMin = first.NormMin, NormMax = first.NormMax }.Execute(input, output);
            output.BeginAccess();
            Assert.Equal(255, output.GetValueInt(0, 1, 1));
            Assert.Equal(0, output.GetValueInt(1, 1, 1));
            Assert.Equal(0, output.GetValueInt(0, 0, 0));
        }

        [Fact]
        public void Laplace3dColourKernelGathersTheRangeInAuto()
        {
            var input = Spot(PixelType.Bgr24);

            var first = new Laplace3d(NormalizeMode.Auto) { NormMin = float.MaxValue, NormMax = float.MinValue };
            first.Execute(input, new Image3d(3, 3, 3, PixelType.Bgr24, Image3dBorder.Empty));

            Assert.Equal(-60f, first.NormMin);
            Assert.Equal(10f, first.NormMax);
        }

        [Fact]
        public void Laplace3dColourKernelReadsTheNeighbourRowsAtTheCentrePixel()
        {
            // (1, 0, 1) lies next to the spot along y: its Laplace is 10, which ShiftClip stores
            // as 137.
            var output = new Image3d(3, 3, 3, PixelType.Bgr24, Image3dBorder.Empty);
            new Laplace3d(NormalizeMode.ShiftClip).Execute(Spot(PixelType.Bgr24), output);

            output.BeginAccess();
            Assert.Equal(137, output.GetValueInt(1, 0, 1));
            Assert.Equal(127, output.GetValueInt(2, 0, 1));
        }

        [Fact]
        public void EnhanceContour3dColourKernelReadsTheNeighbourRowsAtTheCentrePixel()
        {
            // (1, 0, 1) lies next to the spot along y: 7 * 0 less the six neighbours is -10,
            // which ShiftClip stores as 117; (2, 0, 1) has no spot among its neighbours.
            var output = new Image3d(3, 3, 3, PixelType.Bgr24, Image3dBorder.Empty);
            new EnhanceContour3d(NormalizeMode.ShiftClip) { Strength = 1 }.Execute(Spot(PixelType.Bgr24), output);

            output.BeginAccess();
            Assert.Equal(117, output.GetValueInt(1, 0, 1));
            Assert.Equal(127, output.GetValueInt(2, 0, 1));
        }

        [Fact]
        public void Roberts3dAutoGathersTheRangeOfTheMagnitudes()
        {
            // The cube at (1, 1, 1) and the one at (0, 0, 0) hold the 10 on a space diagonal; the
            // cube at (2, 2, 2) lies in the 0 border.
            var first = new Roberts3d { Normalization = NormalizeMode.Auto, NormMin = float.MaxValue, NormMax = float.MinValue };
            first.Execute(Spot(PixelType.Gray8), new Image3d(3, 3, 3, PixelType.Gray8, Image3dBorder.Empty));

            Assert.Equal(0f, first.NormMin);
            Assert.Equal(10f, first.NormMax);
        }

        [Fact]
        public unsafe void Laplace2dAutoGathersTheRangeThatTheScalingPassMapsOntoTheType()
        {
            var input = new Image2d(3, 3, PixelType.Gray8, new Image2dBorder(1, 1, 1, 1));
            input.BeginAccess();
            byte** lines = (byte**)input.Data.dataLines;
            for (int y = -1; y < 4; y++)
            {
                for (int x = -1; x < 4; x++)
                {
                    lines[y][x] = (byte)(x == 1 && y == 1 ? 10 : 0);
                }
            }
            input.EndAccess();

            var first = new Laplace2d(NormalizeMode.Auto) { NormMin = float.MaxValue, NormMax = float.MinValue };
            first.Execute(input, new Image2d(3, 3, PixelType.Gray8));
            Assert.Equal(-40f, first.NormMin);
            Assert.Equal(10f, first.NormMax);

            var output = new Image2d(3, 3, PixelType.Gray8);
            new Laplace2d((NormalizeMode)(-1)) { NormMin = first.NormMin, NormMax = first.NormMax }.Execute(input, output);
            output.BeginAccess();
            byte** outLines = (byte**)output.Data.dataLines;
            Assert.Equal(255, outLines[1][0]);
            Assert.Equal(0, outLines[1][1]);
            output.EndAccess();
        }

        [Fact]
        public unsafe void LocalVariance2dAutoGathersTheRangeOfTheVariances()
        {
            // 9 at (0, 0), 0 elsewhere (border too): the 3x3 sample variance is 9 where the window
            // holds that pixel and 0 at (2, 2), where it does not.
            var input = new Image2d(3, 3, PixelType.Gray8, new Image2dBorder(1, 1, 1, 1));
            input.BeginAccess();
            byte** lines = (byte**)input.Data.dataLines;
            for (int y = -1; y < 4; y++)
            {
                for (int x = -1; x < 4; x++)
                {
                    lines[y][x] = (byte)(x == 0 && y == 0 ? 9 : 0);
                }
            }
            input.EndAccess();

            var first = new LocalVariance2d(NormalizeMode.Auto) { KernelSizeX = 3, KernelSizeY = 3, NormMin = float.MaxValue, NormMax = float.MinValue };
            first.Execute(input, new Image2d(3, 3, PixelType.Gray8));

            Assert.Equal(0f, first.NormMin);
            Assert.Equal(9f, first.NormMax, 4);
        }
    }
}
