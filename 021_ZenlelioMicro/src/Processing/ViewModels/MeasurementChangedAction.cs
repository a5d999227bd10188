/*
 * Enumerates measurement changes: Move, Add, Remove, Update; Move is the zero default.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  public enum MeasurementChangedAction
  {
    Move,
    Add,
    Remove,
    Update,
  }

  #endregion Enumerations
}
