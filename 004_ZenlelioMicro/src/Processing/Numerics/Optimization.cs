/*
 * Names one-dimensional minimization methods: bracketing, golden-section search and Brent's
 * method.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
  public enum Optimization
  {
    Bracket, Golden, Brent
  }
}
