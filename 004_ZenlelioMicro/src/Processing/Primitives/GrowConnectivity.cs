using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the assumption and accuracy for the practical growth 
  /// and the subsequent determination of the neighbourhood of pixels.
  /// </summary>
  [ScriptingAPI]
  public enum GrowConnectivity
  {
    /// <summary>
    /// Each pixel has four connections and the criteria applies to all four
    /// </summary>
    Connectivity4,

    /// <summary>
    /// Each pixel has eight connections and the criteria applies to all eight
    /// </summary>
    Connectivity8,
  }
}
