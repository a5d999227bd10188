/*
 * Bit flags that can be combined with the | operator.
 */
using System;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the quadrant mask which is used to apply the specific shading correction mode
  /// over the given image information.
  /// </summary>
  [Flags]
  public enum Quadrants
  {
    HorizontalChannel = 1,
    VerticalChannel = 2,
    Colocalization = 4,
    BackGround = 8,
    /// <summary>
    /// 1|2|4|8 = 15, so EntireImage contains every single quadrant flag.
    /// </summary>
    EntireImage = HorizontalChannel | VerticalChannel | Colocalization | BackGround
  }
}
