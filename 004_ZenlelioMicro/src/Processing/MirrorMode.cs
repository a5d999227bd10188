/*
 * Mirror axis of an image: FlipHorizontal, FlipVertical, or Flip3rd.
 */
namespace Zenlelio.Micro.Processing
{
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// How an image is mirrored.
  /// </summary>
  [ScriptingAPI]
  [LocalizedEnum(GroupKey = "MirrorMode")]
  public enum MirrorMode
  {
    FlipHorizontal,
    FlipVertical,
    Flip3rd
  }
}
