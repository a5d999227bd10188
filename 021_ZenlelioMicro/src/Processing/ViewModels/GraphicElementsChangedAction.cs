/*
 * Enumerates kinds of change to graphic elements, with None as the zero default.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  public enum GraphicElementsChangedAction
  {
    None,
    Select,
    Remove,
    Change,
  }

  #endregion Enumerations
}
