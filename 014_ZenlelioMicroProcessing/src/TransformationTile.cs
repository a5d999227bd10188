/*
 * Links one mosaic tile's image subblock with an old and a new bounds.
 */
using CyriTix;


namespace Zenlelio.Micro.Processing
{
  class TransformationTile
  {
    public SubsetBounds OldBounds { get; set; }
    public SubsetBounds NewBounds { get; set; }
    public ImageSubBlock Subblock { get; set; }
  }
}
