using CyriTix;
using Xunit;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;

namespace Tests.Analyzing
{
    /// <summary>
    /// The default class segmenter grows the images by the particle size while it works and gives
    /// that back on every way out.
    /// </summary>
    public class SegmenterClassBuiltinDefaultTests
    {
        [Fact]
        public void AClassWithoutAThresholdLeavesTheImagesAtTheirSize()
        {
            var setting = new ImageAnalysisSetting();
            // A class on image channel "0".
            RegionClass rc = setting.AddRegionClassPair().Parts[0];
            var segmenter = new SegmenterClassBuiltinDefault();
            segmenter.InitializeParameters(rc);
            SegmenterClassProcBase proc = segmenter.GetSegmenterClassProc(rc, false);
            const int particleSize = 2;
            int borderSize = segmenter.BorderSize + particleSize;

            var image = new ImageDocument();
            image.Initialize(PixelType.Gray8, 16, 12);
            ImageAccessor accessor = image.CreateAccessor();
            var data = new Analyzer2dData { ImageAnalysisSetting = setting };
            data.Images.SetImageSize(accessor, borderSize);

            // A new class has no valid threshold yet, so no regions are traced.
            segmenter.Segment(proc, accessor, data, new Analyzer2dFunctions(data), true, 8, new Regions2dCollection(), rc, borderSize, particleSize, new SegmentReturnPara());

            Assert.Equal(16, data.Images["$Channel$0"].Width);
            Assert.Equal(12, data.Images["$Channel$0"].Height);
        }
    }
}
