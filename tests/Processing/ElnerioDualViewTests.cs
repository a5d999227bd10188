using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The dual-view (VivaTome) primitives: the frame splits at its centre into the mirrored
    /// reflected view and the transmitted view; a view's covered region is where its field is lit;
    /// the reconstruction gives C T - R (sectioned) and C T + R (widefield) with R taken where the
    /// calibration's disparity points.
    /// </summary>
    public class ElnerioDualViewTests
    {
        private const int Height = 3;

        private static unsafe Image2d Frame(int width, PixelType type, Func<int, int, double> value)
        {
            var image = new Image2d(width, Height, type);
            image.BeginAccess();
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < width; x++)
                {
                    byte* line = ((byte**)image.Data.dataLines)[y];
                    if (type == PixelType.Gray16) ((ushort*)line)[x] = (ushort)value(x, y);
                    else ((float*)line)[x] = (float)value(x, y);
                }
            image.EndAccess();
            return image;
        }

        private static unsafe double Pixel(Image2d image, int x, int y)
        {
            image.BeginAccess();
            try
            {
                byte* line = ((byte**)image.Data.dataLines)[y];
                return image.PixelType == PixelType.Gray16 ? ((ushort*)line)[x] : ((float*)line)[x];
            }
            finally { image.EndAccess(); }
        }

        private static TileContext Whole(int width) => new TileContext(new Int32Rect(0, 0, width, Height)) { InputBoundingRect = new Int32Rect(0, 0, width, Height) };

        [Theory]
        [InlineData(0)]   // centre of the frame
        [InlineData(4)]   // left of it: the two columns at the right edge stay unused
        public void TheFrameSplitsIntoTheMirroredReflectedAndTheTransmittedView(int centerX)
        {
            var info = new ElnerioCalibrationInfo(centerX, 10);
            Image2d frame = Frame(10, PixelType.Gray16, (x, y) => 10 * x + y);
            Image2d reflected = new Image2d(), transmitted = new Image2d();
            new ElnerioCalibration2d { ElnerioInfo = info, TileContext = Whole(10) }.Execute(new[] { frame }, new[] { reflected, transmitted });

            Assert.Equal(info.MidWidth, transmitted.Width);
            for (int x = 0; x < info.MidWidth; x++)
            {
                Assert.Equal(10 * (info.CenterX - 1 - x) + 2, Pixel(reflected, x, 2));
                Assert.Equal(10 * (info.CenterX + x) + 2, Pixel(transmitted, x, 2));
            }
        }

        [Fact]
        public void TheCoveredRegionIsWhereTheFieldIsLit()
        {
            Image2d view = Frame(8, PixelType.Gray16, (x, y) => x >= 2 && x <= 5 && y >= 1 ? 1000 : 20);
            var primitive = new ElnerioCalibration2d { ElnerioInfo = new ElnerioCalibrationInfo(4, 8), TileContext = Whole(8) };
            primitive.Execute(new[] { view }, null);

            Assert.Equal(new Int32Rect(2, 1, 4, 2), primitive.CoverageRegion);
        }

        [Theory]
        [InlineData(0f)]
        [InlineData(1f)]
        public void TheReconstructionGivesTheSectionedAndTheWidefieldImage(float disparity)
        {
            // views 4 wide: transmitted T(x) = 100 + 10x, reflected R(x) = 50 + 5x (frame column 3 - x)
            Func<int, double> t = x => 100 + 10 * x, r = x => 50 + 5 * x;
            Image2d frame = Frame(8, PixelType.Gray16, (x, y) => x >= 4 ? t(x - 4) : r(3 - x));
            Image2d map = Frame(4, PixelType.Gray32Float, (x, y) => disparity);
            var info = new ElnerioCalibrationInfo(4, 8) { CurrentCoverageRegion = new Int32Rect(0, 0, 3, Height) };
            var primitive = new ElnerioProcessing2d
            {
                Operation = ElnerioProcessing2d.ElnerioOperation.Reconstruction,
                ProcessingMode = ElnerioProcessingMode.SideBySide,
                CalibrationInfo = info,
                CompensationFactor = 0.8,
                NormalizationInfo = new SimNormalizationInfo { ClipValue = 4095, SaturationThreshold = 5 },
                TileContext = Whole(8),
            };
            var output = new Image2d(6, Height, PixelType.Gray16);
            primitive.Execute(new[] { frame, map }, new[] { output });

            for (int x = 0; x < 3; x++)
            {
                double reflected = r(x + (int)disparity);
                Assert.Equal(Math.Round(0.8 * t(x) - reflected), Pixel(output, x, 1));
                Assert.Equal(Math.Round(0.8 * t(x) + reflected), Pixel(output, x + 3, 1));
            }

            // the factor from the image: the largest R / T, so that nothing sectioned is negative
            primitive.Operation = ElnerioProcessing2d.ElnerioOperation.AutoCFactor;
            primitive.Execute(new[] { frame, map }, null);
            Assert.Equal(r(0 + (int)disparity) / t(0), primitive.CompensationFactor, 6);
        }
    }
}
