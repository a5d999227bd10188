/*
 * Enumerates four execution states; Stop comes first, so it is the default value.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
  #region Enumerations

  public enum ExecutionState
  {
    Stop,
    Start,
    Pause,
    Continue,
    Undefined,
  }

  #endregion Enumerations
}
