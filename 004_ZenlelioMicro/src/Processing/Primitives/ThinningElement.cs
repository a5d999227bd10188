/*
 * Chooses the Arcelli or Levialdi element for thinning, exposed to scripting.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Defines the laod of thinning of image using Arcelli's or Levialdy's thinning element.
  /// </summary>
  [Zenlelio.Micro.Reflection.ScriptingAPI]
  [Zenlelio.Micro.Reflection.LocalizedEnum]
  public enum ThinningElement
  {
    Arcelli, Levialdi
  }
}
