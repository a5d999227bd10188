/*
 * The bounds of a mosaic's first tile, by which Convolution and GCV size their margins when they
 * split the input by sub-blocks.
 */
using CyriTix;

namespace Zenlelio.Micro.Processing
{
  public partial class PSFAdaptationHelper
  {
    /// <summary>
    /// Union of the bounds of the sub-blocks that lie at the image's first M index; the image's
    /// own bounds when it is no document or holds a single tile.
    /// </summary>
    public static SubsetBounds GetBoundsOfFirstMosaicTile(IImage image)
    {
      SubsetBounds bounds = image.Bounds;
      var document = image as ImageDocument;
      if (document == null || !bounds.ValidM || bounds.SizeM <= 1)
      {
        return bounds;
      }

      SubsetBounds tile = null;
      foreach (ImageSubBlock block in document.SubBlocks)
      {
        if (block.Bounds.StartM != bounds.StartM)
        {
          continue;
        }

        if (tile == null)
        {
          tile = block.Bounds.Clone();
        }
        else
        {
          tile.Union(block.Bounds);
        }
      }

      return tile ?? bounds;
    }
  }
}
