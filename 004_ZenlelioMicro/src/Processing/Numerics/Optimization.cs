/*
 * Names one-dimensional minimization methods: bracketing, golden-section search, Brent's
 * method and simulated annealing.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
  public enum Optimization
  {
    Bracket, Golden, Brent, SimulatedAnnealing
  }
}
