namespace Zenlelio.Micro.Analyzing.ViewModels
{
  #region Enumerations

  /// <summary>
  /// Exports the origin of the data to be calculated and visualized
  /// </summary>
  public enum DataOrigin
  {
    /// <summary>Use only data from current view </summary>
    CurrentView,

    /// <summary>Use data from all Zstacks with common T and S index</summary>
    AllZstacks,

    /// <summary>Use data from all time points with common Z and S index</summary>
    AllTime,

    /// <summary>Use all data from all views</summary>
    AllViews,
  }

  #endregion Enumerations
}
