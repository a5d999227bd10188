using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Known implementations of <see cref="IFocusPointStrategy"/> used to determine a list of 3d focus points.
  /// </summary>
  [LocalizedEnum(GroupKey = "FocusPointStrategyTypes")]
  public enum FocusPointStrategyTypes
  {
    /// <summary>
    /// <see cref="OnionSkinFocusPointStrategy"/>
    /// </summary>
    OnionSkinFocusPointStrategy,
    /// <summary>
    /// <see cref="EveryNthRowAndColumnFocusPointStrategy"/>
    /// </summary>
    EveryNthRowAndColumnFocusPointStrategy,
    /// <summary>
    /// <see cref="EveryTileFocusPointStrategy"/>
    /// </summary>
    EveryTileFocusPointStrategy,
    /// <summary>
    /// <see cref="FixedNumberOfPointsFocusPointStrategy"/>
    /// </summary>
    FixedNumberOfPointsFocusPointStrategy,
    /// <summary>
    /// <see cref="FocusPointDensityStrategy"/>
    /// </summary>
    FocusPointDensityStrategy,
    /// <summary>
    /// <see cref="GridFocusPointStrategy"/>
    /// </summary>
    GridFocusPointStrategy,
    /// <summary>
    /// <see cref="CenterOfGravityFocusPointStrategy"/>
    /// </summary>
    CenterOfGravityFocusPointStrategy,
    // Names that the focus strategy screens (017) use: they act as the default
    FocusOnMultiROIsUserDefinedPoints,
    CenterArea,
    FocusOnThreshold,
  }
} // Zenlelio.Micro.Acquisition
