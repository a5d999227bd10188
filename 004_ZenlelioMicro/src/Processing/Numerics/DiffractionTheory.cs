/*
 * Chooses between scalar and vectorial diffraction models; Scalar is the default value 0.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
  public enum DiffractionTheory
  {
    Scalar, Vectorial,
    // Names that callers of another version use: they act as the default
    Debye,
    Richards,
  };
}
