/*
 * Frees demand-loaded pixel data of the term's cached images before a step that allocates
 * (the convolution pair, the derivative filter).
 */
using CyriTix;

namespace Zenlelio.Micro.Processing
{
  public partial class LikelihoodTerm
  {
    /// <summary>
    /// Makes space in the cached kss, gradient and conjugate-gradient images with the force level
    /// (0..100) of ImageAccessor.MakeSpace.
    /// </summary>
    protected void Deallocate(int level)
    {
      foreach (ImageAccessor image in new[] { kssImage, gradient, conjGradient })
      {
        if (image != null)
        {
          image.MakeSpace(level);
        }
      }
    }

    /// <summary>
    /// Frees before a profiled step, with the level the convolution pair uses.
    /// </summary>
    protected void Deallocate(ProfilingEvent profilingEvent)
    {
      Deallocate(50);
    }
  }
}
