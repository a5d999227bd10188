/*
 * How regions are drawn; values are given explicitly and skip 5, 9 and 10, so each member must
 * keep its number when the list changes.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// How regions are displayed.
  /// </summary>
  public enum DisplayRegionsModes
  {
    None = 0,
    ID = 1,
    Unique = 2,
    Constant = 3,
    Dens = 4,
    Class = 6,
    Feature = 7,
    FeatureNorm = 8,
    DensClassMix = 11,
    DensClass = 12,
    FeatureClassMix = 13,
    FeatureNormClassMix = 14,
    DensConstantMix = 15,
    FeatureUnique = 16,
    AddClass = 17,
    UniqueColor = 18,
    // Names that callers of another version combine as flags: distinct bits above the values
    Contours = 32,
    OverlayInputImage = 64
  }
}
