/*
 * Selects what to prepare for density features, each of Sum01, Sum012, MinMax and All offered as
 * Calc1 and Calc3.
 */
namespace Zenlelio.Micro.Analyzing.Regions
{
  /// <summary>
  /// What to prepare for density features.
  /// </summary>
  internal enum DensPrepareCode
  {
    Default,
    Calc1Sum01,
    Calc1Sum012,
    Calc1MinMax,
    Calc1All,
    Calc3Sum01,
    Calc3Sum012,
    Calc3MinMax,
    Calc3All
  }
}
