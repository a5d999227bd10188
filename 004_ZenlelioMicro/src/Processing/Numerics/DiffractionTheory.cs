/*
 * Chooses between scalar and vectorial diffraction models; Scalar is the default value 0.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
  public enum DiffractionTheory
  {
    Scalar, Vectorial,
  };
}
