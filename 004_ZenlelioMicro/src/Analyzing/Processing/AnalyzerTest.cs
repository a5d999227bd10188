/*
 * Checks tiled region counting with synthetic 200x200 Gray8 images built from a 2x2 grid of
 * 100-pixel tiles. A bright, dilated square is drawn at varying offsets around the tile borders,
 * and each image is analyzed in tiling mode. Any case where the counted region total is not
 * exactly one is logged. The sweep overload walks offsets across the image centre, where all four
 * tiles meet, and then across the vertical tile border on a fixed row; the other overload checks
 * one position. GenerateImage builds each test document, and Analyze configures, runs and checks
 * it.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    using System.Windows.Media;
    using Zenlelio.Micro.Analyzing.Parameters;
    using Zenlelio.Micro.Analyzing.Regions;
    using Zenlelio.Micro.Diagnostics;
    using CyriTix;
    using CyriTix.Primitives;
    using CyriTix.View;

    public class AnalyzerTest
    {
        /// <summary>
        /// With particleSize 20, startx and starty are 100-20-10-1 = 69 and endx and endy are
        /// 100+20+1 = 121, so the square's corner moves from before the centre at 100 to past it.
        /// The x loop includes endx, while the y loop stops before endy.
        /// </summary>
        public void Test(int particleSize)
        {
            var tileSize = 100;
            var tileCount = 2;
            var regionSize = 10;

            var xtotal = tileCount*tileSize;
            var ytotal = tileCount*tileSize;

            var startx = xtotal/2 - particleSize - regionSize - 1;
            var endx = xtotal/2 + particleSize + 1;
            var starty = ytotal/2 - particleSize - regionSize - 1;
            var endy = ytotal/2 + particleSize + 1;

            var ix = 0;
            var iy = 0;
            for (iy = starty; iy < endy; ++iy)
            {
                for (ix = startx; ix <= endx; ++ix)
                {
                    var imageDocument = GenerateImage(tileSize, tileCount, ix, iy, regionSize);
                    Analyze(imageDocument, tileSize, ix, iy, particleSize);
                }
                DebugTracer.WriteLine(string.Format("AnalyzeTest: iy={0}", iy));
            }

            // In the second sweep, row 50 lies inside the upper tiles and ix moves from 80 to 120
            // across the border at x = 100. Here regionSize, not particleSize, is passed as the
            // maximum particle size.
            iy = 50;
            for (var dx = -2*regionSize; dx <= 2*regionSize; ++dx)
            {
                ix = tileSize + dx;
                var imageDocument = GenerateImage(tileSize, tileCount, ix, iy, regionSize);
                Analyze(imageDocument, tileSize, ix, iy, regionSize);
            }
            DebugTracer.WriteLine(string.Format("AnalyzeTest: iy={0}", iy));
            DebugTracer.WriteLine(string.Format("AnalyzeTest: Finish"));
        }

        /// <summary>
        /// Analyzes a single square position using the same fixed tile, grid and square sizes as
        /// the sweep.
        /// </summary>
        public void Test(int ix, int iy, int particleSize)
        {
            var tileSize = 100;
            var tileCount = 2;
            var regionSize = 10;
            var imageDocument = GenerateImage(tileSize, tileCount, ix, iy, regionSize);
            Analyze(imageDocument, tileSize, ix, iy, particleSize);
            Zenlelio.Micro.Diagnostics.DebugTracer.WriteLine(string.Format("AnalyzeTest: Finish"));

        }

        /// <summary>
        /// Builds a fresh setting for each image. Class 2 segments pixels with intensity 190 to
        /// 210, which selects the square drawn at 200 and rejects the background at 50. Class 1
        /// gets a RegionsCount feature so that a "Count" value is measured. Results are embedded in
        /// the document and read back by the class name "regs", so a square split at a tile edge
        /// and counted twice would log the value 2.
        /// </summary>
        private void Analyze(ImageDocument imageDocument, int tileSize, int ix, int iy, int particleSize)
        {
            var imageAnalysisSetting = new ImageAnalysisSetting(BuiltinAnalysisSettingType.Default);
            imageAnalysisSetting.AddRegionClassPairFromTemplate("regs", 1, "reg", 2, "0");
            var regionClasses_check = imageAnalysisSetting.GetRegionClass(1);
            var regionClasses_segment = imageAnalysisSetting.GetRegionClass(2);
            var analysisParameterThresholdHistogram = regionClasses_segment.Parameters["ThresholdHistogram1"] as AnalysisParameterThresholdHistogram;
            // If the template has no ThresholdHistogram1 parameter, the image is skipped and
            // nothing is logged.
            if (analysisParameterThresholdHistogram == null)
            {
                return;
            }
            analysisParameterThresholdHistogram.ValueLower1 = 190;
            analysisParameterThresholdHistogram.ValueUpper1 = 210;

            var feature = new MeasurementFeatureInfo();
            feature.Name = "RegionsCount";
            feature.NameLocalized = "Count";
            feature.ImageChannelName = string.Empty;
            feature.ImageComponent = string.Empty;
            feature.IsDisplayEnabled = false;
            regionClasses_check.Features.Features.Add(feature);

            // The tile size equals the generated sub-block size, so the analysis tile borders fall
            // on the sub-block borders at 100.
            imageAnalysisSetting.TilingMode = ImageAnalysisTilingMode.Tiling;
            imageAnalysisSetting.TileSize = tileSize;
            imageAnalysisSetting.MaxParticleSize = particleSize;

            var analyzer = new Analyzer {
                Input = imageDocument,
                ImageAnalysisSetting = imageAnalysisSetting,
                AnalyzerMode = AnalyzerModes.SegmentAndMeasure,
                ExecuteParallel = false,
                AnalyzerResultSinkType = AnalyzerResultSinkType.Embed
            };
            analyzer.Execute();
            {
                var result = new Analyzer2dResultAccessor(imageDocument);
                {
                    var value = result.GetValue("regs", "Count");
                    if (value != 1)
                    {
                        DebugTracer.WriteLine(string.Format("Error AnalyzeTest: [{0}, {1}] ({2})", ix, iy, value));
                    }
                }
            }
        }

        /// <summary>
        /// Each sub-block is a tileSize square filled with 50 and placed at (ix*tileSize,
        /// iy*tileSize), and all of them share an M size of tileCount*tileCount and a single S.
        /// RecalculateBounds runs after these bounds edits so the document bounds cover the whole
        /// grid before the accessor is created.
        /// </summary>
        public static ImageDocument GenerateImage(int tileSize, int tileCount, int regionOffsetX, int regionOffsetY, int regionSize)
        {
            // Create image document
            var imageDocument = new ImageDocument();
            {
                if (null == imageDocument)
                {
                    return null;
                }
            }

            var subBlockWidth = tileSize;
            var subBlockHeight = tileSize;
            var subBlockCountX = tileCount;
            var subBlockCountY = tileCount;
            var channelIndex = 0;

            var ordinaryIntensity = 50;
            var regionIntensity = 200;

            // Create synthetic image data
            var subBlockCollection = imageDocument.SubBlocks;
            subBlockCollection.Clear();
            var iy = 0;
            for (iy = 0; iy < subBlockCountY; ++iy)
            {
                var ix = 0;
                for (ix = 0; ix < subBlockCountX; ++ix)
                {
                    var subBlock = new ImageSubBlock();
                    subBlockCollection.Add(subBlock);
                    {
                        var c = channelIndex;
                        var pixelType = PixelType.Gray8;
                        var bounds = new SubsetBounds(0, 0, subBlockWidth, subBlockHeight);
                        subBlock.Initialize(pixelType, bounds);
                        subBlock.Fill(ordinaryIntensity);

                        int offset = 0;

                        subBlock.Bounds.StartX = offset + ix*subBlockWidth;
                        subBlock.Bounds.SizeX = subBlockWidth;
                        subBlock.Bounds.StartY = offset + iy*subBlockHeight;
                        subBlock.Bounds.SizeY = subBlockHeight;

                        subBlock.Bounds.StartM = 0;
                        subBlock.Bounds.SizeM = subBlockCountX*subBlockCountY;
                        subBlock.Bounds.StartS = 0;
                        subBlock.Bounds.SizeS = 1;
                    }
                }
            }

            imageDocument.RecalculateBounds();
            var displaySetting = imageDocument.Metadata.DisplaySetting;
            displaySetting.MergeChannels = false;
            var channelCount = 1;
            for (int c = 0; c < channelCount; ++c)
            {
                displaySetting.Channels[c].Name = c.ToString();
                displaySetting.Channels[c].ColorMode = ChannelColorModes.Custom;
                if (channelCount == 1)
                {
                    displaySetting.Channels[c].Color = Color.FromRgb(255, 255, 255);
                }
                else
                {
                    displaySetting.Channels[c].Color = Zenlelio.Micro.Analyzing.Regions.LabelRegions2d.GetUniqueColor(c);
                }
            }
            // The square is drawn into an Image2d copy of the first 2D plane and then copied back
            // through the same accessor. Without CopyPixelsTo, the document would keep only the
            // uniform background.
            var accessors = imageDocument.CreateAccessor().Split2d();
            var accessor = accessors[0];
            var image = new Image2d();
            image.InitializeFrom(accessor, System.Windows.Int32Rect.Empty, Image2dBorder.Empty, Image2dInitializeModes.Replicate, imageDocument.PixelType);

            var circle = new Zenlelio.Micro.Analyzing.Regions.Region2d();
            // The regionSize square is dilated by 15 before labeling, so the drawn region is
            // larger than regionSize.
            circle.SetRectangle(regionOffsetX, regionOffsetY, regionSize, regionSize);
            circle = Zenlelio.Micro.Analyzing.Regions.Regions2dOperations.Dilate(circle, 15);
            Zenlelio.Micro.Analyzing.Regions.LabelRegions2d.LabelRegion(image, circle, regionIntensity);
            image.CopyPixelsTo(accessor);

            // Return image document
            return imageDocument;
        }
    }
}
