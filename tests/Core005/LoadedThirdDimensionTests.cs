/*
 * Checks that a Laplace function saved with no third processing dimension keeps that choice after
 * loading, even once its input becomes a z-stack. Its metadata must still list Z as a choice.
 * ZStack builds that input from one 8x8 Gray8 sub block per plane.
 */
using System.Linq;
using CyriTix;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;

namespace Tests.Core005
{
    /// <summary>
    /// A function loaded from storage keeps its stored third dimension when it first sees a
    /// z-stack, and still offers the stack's dimensions to choose from.
    /// </summary>
    public class LoadedThirdDimensionTests
    {
        private static ImageDocument ZStack(int planes)
        {
            var document = new ImageDocument();
            for (int z = 0; z < planes; z++)
            {
                var block = new ImageSubBlock();
                // Each block covers exactly one plane, z, so three planes give blocks at z 0, 1
                // and 2.
                block.Initialize(PixelType.Gray8, new SubsetBounds(0, 0, 8, 8) { StartZ = z, SizeZ = 1 });
                document.SubBlocks.Add(block);
            }

            document.RecalculateBounds();
            return document;
        }

        [Fact]
        public void TheFirstStackAfterLoadingKeepsTheStoredSlicesChoice()
        {
            var st = new XStorage("Laplace");
            using (var saved = new Laplace { Dimension3rd = ThirdProcessingDimension.None })
            {
                saved.SaveToXml(st);
            }

            using (var loaded = new Laplace())
            {
                loaded.LoadFromXml(XStorage.Parse(st.Xml));
                loaded.Input = ZStack(3);
                // UpdateMetadata is where the new input's dimensions are taken in, and the stored
                // None must survive it.
                loaded.UpdateMetadata();

                Assert.Equal(ThirdProcessingDimension.None, loaded.Dimension3rd);
                var items = (MetadataListItemCollection)loaded.Metadata["Dimension3rd"].ValueMetadata;
                Assert.Contains(items, i => ThirdProcessingDimension.Z.Equals(i.Value));
            }
        }
    }
}
