namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the mode of norlmalization for 'Roberts' primitive
  /// </summary>
  public enum RobertsNormalizeMode
  {
    /// <summary>
    /// Normalization accomplished by clipping the negative results
    /// </summary>
    Clip,

    /// <summary>
    /// Normalization achomplished by shifting the bandpass of values
    /// </summary>
    Auto,
  }
}
