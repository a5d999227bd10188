/*
 * Names the shapes of a morphological structuring element.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  [ScriptingAPI]
  [LocalizedEnum]
  public enum StructureElement
  {
    /// <summary>
    /// Horizontal, Diagonal45, Vertical and Diagonal135 step through line directions in 45° steps:
    /// 0°, 45°, 90° and 135°.
    /// </summary>
    [LocalizedBeautifierString("StructureElementHorizontal")]
    Horizontal,

    [LocalizedBeautifierString("StructureElementDiagonal45")]
    Diagonal45,

    [LocalizedBeautifierString("StructureElementVertical")]
    Vertical,
    
    [LocalizedBeautifierString("StructureElementDiagonal135")]
    Diagonal135,
    
    [LocalizedBeautifierString("StructureElementCross")]
    Cross,

    [LocalizedBeautifierString("StructureElementSquare")]
    Square,
    
    [LocalizedBeautifierString("StructureElementOctogon")]
    Octagon,
    // Names that callers of another version use: the morphology makes a cross of them
    Hexagon,
    Ball,
  }
}
