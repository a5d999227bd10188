/*
 * Chooses between the morphology and watershed methods; Morphology is the default value 0.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// The computation method used to implement the spatial closing.
  /// </summary>
  public enum SeparationModes
  {
    Morphology,

    Watersheds,
  }
}
