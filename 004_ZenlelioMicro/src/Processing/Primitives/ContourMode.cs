/*
 * Chooses which boundaries a contour step draws. The descriptions are shown through the
 * ContourModes localization group.
 */
using Zenlelio.Micro.Reflection;
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the mode to which contours are drawn.
  /// </summary>
  /// 
  [LocalizedEnum(GroupKey = "ContourModes")]
  [ScriptingAPI]
  public enum ContourMode
  {
    /// <summary>
    /// Only the outer boundary of an object is kept, so holes inside it get no contour.
    /// </summary>
    [Description("The contour operation takes only the outside boundary of the included object and draws that as the contour or boundary.")]
    Edges,
    
    [Description("The the contour operation finds all boundaries within the image and draws them as contours.")]
    Regions,

    // A name that Marr2d of another version uses (one mirrored line above and below)
    X
  }
}
