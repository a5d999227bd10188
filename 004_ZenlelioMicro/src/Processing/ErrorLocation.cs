/*
 * Names the processing stage where an error arose, from construction and property setting through
 * the pre-execute, execute and post-execute stages in their 2d, 3d and accessor variants; None
 * means no location. Members are numbered implicitly from 0 in declaration order, so inserting one
 * renumbers all that follow.
 */
namespace Zenlelio.Micro.Processing
{
  /// <summary>
  /// Where in a processing function an error occurred.
  /// </summary>
  public enum ErrorLocation
  {
    None,
    ChangeDisplaySetting,
    CloneParameters,
    CompareParameterValues,
    Constructor,
    Execute2d,
    Execute3d,
    ExecuteCore,
    ExecuteImageAccessor,
    ExecuteImageAccessor2d,
    ExecuteImageAccessor2dArray,
    ExecuteImageAccessor3d,
    ExecuteImageAccessor3dArray,
    ExecuteImageAccessorArray,
    GetBorder2d,
    GetBorder3d,
    GetInputSubsetImageAccessors,
    GetOutputSubsetImageAccessors,
    InitializeOutputImageDocumentOverride,
    InitializeOutputImageOverride,
    MustRepeatExecuteCoreOverride,
    PostExecuteCoreOverride,
    PostExecuteOverride,
    PreExecute2d,
    PreExecute3d,
    PreExecuteCoreOverride,
    PreExecuteOverride,
    PropertySetter,
    SupportsInputPixelType
  }
}
