/*
 * Names the numerical integration rule; GaussKronrod comes first and is therefore the default
 * value 0.
 */
namespace Zenlelio.Micro.Processing.Numerics
{
  public enum IntegrationRule
  {
    GaussKronrod, GaussLegendre, Trapezoidal, Midpoint,
  }
}
