/*
 * Flags for which features to copy; AllFeatures (3) equals Features | DrawFeatures.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  using System;

  /// <summary>
  /// Which features to copy.
  /// </summary>
  [Flags]
  public enum CopyFeaturesModes
  {
    Features = 1,
    DrawFeatures = 2,
    AllFeatures = 3
  }
}
