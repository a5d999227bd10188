/*
 * Chooses the reference for shading correction across tiles, Global or Camera.
 */
using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  [ScriptingAPI]
  [LocalizedEnum]
  public enum TilesShadingModeType
  {
    [Description("Global average gray scale value over all tiles")]
    Global,

    [Description("Global average gray scale value over all tiles")]
    Camera
  }
}
