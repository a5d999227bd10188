/*
 * Builds a preview variant of a function for a given scale and region of interest. The token
 * allows the build to be cancelled.
 */
using System.Threading;
using CyriTix;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Reflection
{
  public interface IPreviewProvider
  {
    [NotNull]
    GeneralizedFunction GetPreviewFunction(
      [NotNull] GeneralizedFunction function,
      double scale,
      [NotNull] SubsetBounds roiBounds,
      CancellationToken token
    );
  }
}
