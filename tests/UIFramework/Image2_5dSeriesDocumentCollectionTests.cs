using System.Linq;
using CyriTix;
using CyriTix.ViewModels;
using Xunit;

namespace Tests.UIFramework
{
    /// <summary>
    /// The collection of 2.5D series documents tells rotation series around the x-axis from those around the z-axis.
    /// </summary>
    public class Image2_5dSeriesDocumentCollectionTests
    {
        [Fact]
        public void TurnAroundViewsHoldOnlyTheSeriesOfTheirAxis()
        {
            var aroundX = new Image2_5dSeriesDocument(new Image2_5dRotationSeries("TurnAroundX", ImageDimension.X));
            var aroundZ = new Image2_5dSeriesDocument(new Image2_5dRotationSeries("TurnAroundZ", ImageDimension.Z));
            var collection = new Image2_5dSeriesDocumentCollection { aroundX, aroundZ };

            Assert.Equal(new[] { aroundX }, collection.TurnAroundX.ToArray());
            Assert.Equal(new[] { aroundZ }, collection.TurnAroundZ.ToArray());
        }
    }
}
