/*
 * Enumerates batch outcomes and running states; Success, not Undefined, is the zero default.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  public enum BatchProcessingResult
  {
    Success,
    Failed,
    Runnig,
    Paused,
    Cancelled,
    Undefined,
  }

  #endregion Enumerations
}
