/*
 * Chooses how a value between pixels is estimated.
 */
using Zenlelio.Micro.Reflection;
using System.ComponentModel;


namespace Zenlelio.Micro.Processing.Numerics
{
  [ScriptingAPI]
  [LocalizedEnum(GroupKey = "Interpolation")]
  public enum Interpolation
  {
    [Description ("Keep the the grey level of the nearest neighbor")]
    NearestNeighbour,

    [Description ("Linear interpolation between the grey level of the two nearest value")]
    Linear,
    
    /// <summary>
    /// Cubic uses four samples per axis where Linear uses two, for example 4×4×4 = 64 samples
    /// against 8 in 3D.
    /// </summary>
    [Description("Bi - or tricubic interpolation between the grey levels of the values with the next lowest and next highest coordinates")]
    Cubic,

    // Names that callers of another version use
    None = 3
  }
}
