/*
 * Chooses the normalization applied around a Fourier transform. Exact is the default value 0 and
 * None is 2, and the members are localized under the Normalization group.
 */
using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  [LocalizedEnum(GroupKey="Normalization")]
  public enum FTNormalization
  {
    [Description ("It is expected that Image 2 can be accumulated from the reconstructed by integer automatic/exact, and that the source values are mostly expected in the first quadrant level images.")]
  Exact,

  [Description ("It is expected that Image 2 can only be accumulated from the various filtered of a reconstructed image by normalization, and that the source values are mostly expected in the first quadrant level images.")]
  Auto,

  [Description ("It is expected that the Sum of source values is expected in the first quadrant.")]
  None,
    // Names that callers of another version use: they act as the default
    ByFrameSize,
    On,
    OneOverSqrtN,
  }
}
