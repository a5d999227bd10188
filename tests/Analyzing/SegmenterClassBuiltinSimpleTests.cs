using CyriTix;
using Xunit;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;

namespace Tests.Analyzing
{
    /// <summary>
    /// The simple class segmenter grows the images by the particle size while it works and gives
    /// that back on every way out.
    /// </summary>
    public class SegmenterClassBuiltinSimpleTests
    {
        [Fact]
        public void AClassWithoutAThresholdLeavesTheImagesAtTheirSize()
        {
            var setting = new ImageAnalysisSetting();
            // A class on image channel "0".
            RegionClass rc = setting.AddRegionClassPair().Parts[0];
            var segmenter = new SegmenterClassBuiltinSimple();
            // Choosing the method names the class's parameter set after it (the name's setter fills
            // the set when the segmenter types are registered; here it may not be).
            rc.Parameters.Name = SegmenterClassBuiltinSimple.SegmenterClassKey;
            segmenter.InitializeParameters(rc.Parameters);
            SegmenterClassProcBase proc = segmenter.GetSegmenterClassProc(rc, false);
            const int particleSize = 2;
            int borderSize = segmenter.BorderSize + particleSize;

            var image = new ImageDocument();
            image.Initialize(PixelType.Gray8, 16, 12);
            ImageAccessor accessor = image.CreateAccessor();
            setting.SelectRegionClass(rc.Name);
            var data = new Analyzer2dData { ImageAnalysisSetting = setting };
            data.Images.SetImageSize(accessor, borderSize);

            // A new class has no valid threshold yet, so no regions are traced.
            segmenter.Segment(proc, accessor, data, new Analyzer2dFunctions(data), true, 8, new Regions2dCollection(), rc, borderSize, particleSize, new SegmentReturnPara());

            Assert.Equal(16, data.Images["$Channel$0"].Width);
            Assert.Equal(12, data.Images["$Channel$0"].Height);
        }
    }
}
