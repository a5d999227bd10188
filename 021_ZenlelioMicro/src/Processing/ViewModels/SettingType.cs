/*
 * Enumerates whether a setting is Auto or Fixed; Auto is the zero default.
 */
namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  public enum SettingType
  {
    Auto,
    Fixed,
  }

  #endregion Enumerations
}
