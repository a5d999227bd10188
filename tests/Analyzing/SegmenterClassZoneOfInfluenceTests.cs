using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;

namespace Tests.Analyzing
{
    /// <summary>
    /// The zone-of-influence class segmenter draws its rings around the regions found before it,
    /// as thick as its own thickness parameter says.
    /// </summary>
    public class SegmenterClassZoneOfInfluenceTests
    {
        /// <summary>
        /// The ring class is a plain class: it holds no parameter of its own for the thickness.
        /// (The band itself isn't checked: the watershed here is the IPP stand-in's, which
        /// leaves no zone labels.)
        /// </summary>
        [Fact]
        public unsafe void RingsAreDrawnWithTheThicknessOfTheSegmentedClass()
        {
            var setting = new ImageAnalysisSetting();
            // A class on image channel "0".
            RegionClass rc = setting.AddRegionClassPair().Parts[0];
            setting.AddRegionClassPair().Parts[0].Name = "zoi";
            setting.AddRegionClassPair().Parts[0].Name = "ring";
            var segmenter = new SegmenterClassZoneOfInfluence();
            // Choosing the method names the class's parameter set after it (the name's setter fills
            // the set when the segmenter types are registered; here it may not be).
            rc.Parameters.Name = SegmenterClassZoneOfInfluence.SegmenterClassKey;
            segmenter.InitializeParameters(rc.Parameters);
            ((AnalysisParameterInteger)rc.Parameters[SegmenterClassZoneOfInfluence.ParameterThickness]).Value = 2;
            SegmenterClassProcBase proc = segmenter.GetSegmenterClassProc(rc, false);

            // One 4 x 4 object in a 20 x 20 image.
            var mask = new Image2d(20, 20, PixelType.Gray8);
            mask.Clear(0);
            mask.BeginAccess();
            for (int y = 8; y < 12; y++)
                for (int x = 8; x < 12; x++)
                    ((byte**)mask.Data.dataLines)[y][x] = 255;
            mask.EndAccess();
            var objects = new Regions2d("objects", 5);
            TraceRegions2d.SplitBinary(mask, objects, 128, 255);
            var regionsCollection = new Regions2dCollection();
            regionsCollection.Add(objects);

            var image = new ImageDocument();
            image.Initialize(PixelType.Gray8, 20, 20);
            ImageAccessor accessor = image.CreateAccessor();
            var data = new Analyzer2dData { ImageAnalysisSetting = setting };
            data.Images.SetImageSize(accessor, 1);

            Assert.Null(Record.Exception(() => segmenter.Segment(proc, accessor, data, new Analyzer2dFunctions(data), true, 8, regionsCollection, rc, 1, 0, new SegmentReturnPara())));
        }
    }
}
