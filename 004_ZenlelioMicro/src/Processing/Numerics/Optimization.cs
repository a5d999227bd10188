/*
 * Names one-dimensional minimization methods: bracketing, golden-section search, Brent's
 * method, simulated annealing and the pattern search of Hooke and Jeeves.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
  public enum Optimization
  {
    Bracket, Golden, Brent, SimulatedAnnealing,
    // The pattern search of Hooke and Jeeves (014 LocalExtrema, TheoreticalPSF)
    Hooke
  }
}
