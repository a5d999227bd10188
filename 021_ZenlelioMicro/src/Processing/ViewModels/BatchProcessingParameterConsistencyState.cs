/*
 * Enumerates parameter consistency states; Undefined comes first, so it is the default value.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  public enum BatchProcessingParameterConsistencyState
  {
    Undefined,
    Ok,
    Inconsistent,
  }

  #endregion Enumerations
}
