/*
 * Chooses a statistical distribution, Gauss or Poisson, and is tagged for scripting and localized
 * display.
 */
using System.ComponentModel;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Numerics
{
  [ScriptingAPI]
  [LocalizedEnum]
  public enum DistributionType
  {
    [Description("The normal distribution (aka Bell curve)")]
    Gauss,
    [Description("Poisson distribution where mean and variance are equal")]
    Poisson
  }
}
