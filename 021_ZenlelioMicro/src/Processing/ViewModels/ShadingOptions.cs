/*
 * Enumerates automatic or reference shading; its LocalizedEnum attribute uses the Stitching group
 * key.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.ViewModels
{
  #region Enumerations

  [LocalizedEnum(GroupKey = "Stitching")]
  public enum ShadingOptions
  {
    AutomaticShading,
    ReferenceShading,
  }

  #endregion Enumerations
}
