/*
 * Which parameters a merit or Hessian evaluation covers besides the translations.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public enum EvaluationKind
    {
        None,
        Rotation,
        Skew,
    }
}
