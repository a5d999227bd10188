using CyriTix;
using Xunit;

namespace Tests.Core005
{
    /// <summary>
    /// Views that show an image (the gallery) listen to ImageStructureChanged to learn that its bounds changed.
    /// </summary>
    public class ImageDocumentStructureTests
    {
        [Fact]
        public void ChangeBoundsRaisesImageStructureChanged()
        {
            var document = new ImageDocument();
            int raised = 0;
            document.ImageStructureChanged += (sender, e) => raised++;

            document.ChangeBounds(new SubsetBounds(64, 32));

            Assert.Equal(1, raised);
            Assert.Equal(64, document.Bounds.SizeX);
            Assert.Equal(32, document.Bounds.SizeY);
        }
    }
}
