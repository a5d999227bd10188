/*
 * Collects processed results, given as 2D slices or as volumes, each with the SubsetBounds it
 * covers. Close ends the collection after the last Add.
 */
using System.Collections.Generic;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Components
{
  public interface IOutputAssembler
  {
    ThirdProcessingDimension ThirdProcessingDimension { get; set; }
    void Add(IEnumerable<Image2d> outputs, SubsetBounds outputBounds);
    void Add(IEnumerable<IImageXd> outputs, SubsetBounds outputBounds);
    void Close();
  }
}
