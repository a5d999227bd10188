namespace Zenlelio.Micro.Analyzing.ViewModels
{
  #region Enumerations

  /// <summary>
  /// Enum for defining different opacity values
  /// </summary>
  public enum OpacityDefinitions
  {
    /// <summary>
    /// Off, invisible state
    /// </summary>
    Off,

    /// <summary>
    /// Low opacity, 25 %
    /// </summary>
    O25,

    /// <summary>
    /// High opacity 100%, opaque
    /// </summary>
    Opaque,
  }

  #endregion Enumerations
}
