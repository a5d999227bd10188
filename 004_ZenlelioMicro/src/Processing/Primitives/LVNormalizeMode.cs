namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies mode of normalization for 'LVertex' function in primitive
  /// </summary>
  public enum LVNormalizeMode
  {
    /// <summary>
    /// Normalization accomplished by clipping the negative results
    /// </summary>
    Clip,

    /// <summary>
    /// Normalization accomplished by shifting the bandpass of values
    /// </summary>
    Auto,
  }
}
