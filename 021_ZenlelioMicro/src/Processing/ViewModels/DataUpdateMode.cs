/*
 * Bit flags selecting Chart, Table or both; combining them gives 3, and zero selects neither.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  [System.Flags]
  public enum DataUpdateMode
  {
    Chart = 1,
    Table = 2,
  }

  #endregion Enumerations
}
