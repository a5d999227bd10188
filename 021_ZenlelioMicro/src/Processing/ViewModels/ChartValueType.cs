/*
 * Enumerates the two chart value kinds, plain intensity and intensity ratio, and carries the
 * LocalizedEnum attribute.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  [Zenlelio.Micro.Reflection.LocalizedEnum]
  public enum ChartValueType
  {
    /// <summary>
    /// current base mode for calculating the function
    /// </summary>
    Intensity,

    /// <summary>
    /// intensity ratio
    /// </summary>
    Ratio,
  }

  #endregion Enumerations
}
