using CyriTix;
using Xunit;
using Zenlelio.Micro.Analyzing.Apl;

namespace Tests.Analyzing
{
    /// <summary>
    /// The analysis functions' named working images: a name the collection lacks is told apart from
    /// the first image's.
    /// </summary>
    public class AnalysisImage2dCollectionTests
    {
        [Fact]
        public void GetImageIndexOfAMissingNameIsMinusOne()
        {
            using (var images = new AnalysisImage2dCollection())
            {
                images.SetImageSize(4, 4);
                images.Add("cells", PixelType.Gray8);
                images.Add("nuclei", PixelType.Gray8);

                Assert.Equal(1, images.GetImageIndex("nuclei"));
                Assert.Equal(-1, images.GetImageIndex("spots"));
            }
        }
    }
}
