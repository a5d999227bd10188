/*
 * Names three orthogonal viewing directions of a volume; Frontal is the default value 0.
 */
using Zenlelio.Micro.Reflection;
using System.ComponentModel;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Specifies the direction from which an image is viewed.
  /// </summary>
  [ScriptingAPI]
  [LocalizedEnum(GroupKey = "ViewDirection")]
  public enum ViewDirection
  {
    [Description("Corresponds to the typical initial position of the camera, pointing the z-axis vertically downward and the z-axis vertically upward.")]
    Frontal,

    [Description("Corresponds to the camera being rotated 90° about its x-axis, pointing the z-axis horizontally to the left and the z-axis horizontally to the right.")]
    Transverse,
    
    /// <summary>
    /// Frontal looks along z. Transverse, turned 90° about x, looks along y. Sagittal, turned 90°
    /// about y, looks along x, and its extra turn about z only rotates the picture within the view.
    /// </summary>
    [Description("Corresponds to the camera being rotated 90° about its y-axis followed by an additional -90° rotation about its z-axis, pointing the z-axis horizontally to the front and the z-axis.")]
    Sagittal,
    // Names that callers of another version use: PeakToValleyContrast picks its block shape
    // from them; OrthoView has no projection for them
    XView,
    YView,
    ZView,
  }
}
