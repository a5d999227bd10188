/*
 * Enumerates two colour modes, RGBMode and HLSMode; RGBMode is the zero default.
 */
namespace Zenlelio.Micro.Analyzing.ViewModels
{
  #region Enumerations

  public enum ColorMode
  {
    RGBMode,
    HLSMode,
  }

  #endregion Enumerations
}
