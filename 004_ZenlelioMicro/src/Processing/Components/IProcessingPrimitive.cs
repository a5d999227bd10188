/*
 * One processing step that turns an input volume into an output volume. It states its memory
 * overhead factor, the border it needs and which input pixel types it accepts.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Components
{
  internal interface IProcessingPrimitive
  {
    // overhead factor for this algorithm 
    float MemoryOverhead { get; }

    void Execute(IImageXd input, IImageXd output);
    Image3dBorder GetBorder();

    bool SupportsInputPixelType(PixelType pixelType);
  }
}
