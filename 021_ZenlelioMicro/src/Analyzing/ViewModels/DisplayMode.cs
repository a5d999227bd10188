/*
 * Enumerates the two display choices, Table and List; Table is the zero default.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
  #region Enumerations

  public enum DisplayMode
  {
    Table,
    List,
  }

  #endregion Enumerations
}
