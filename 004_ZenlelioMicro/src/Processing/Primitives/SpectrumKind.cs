/*
 * Chooses which form of a Fourier spectrum is produced; Complex is the default value 0.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
  [LocalizedEnum(GroupKey = "SpectrumKind")]
  public enum SpectrumKind
  {
    Complex,

    LogMagnitude,

    LogPower,

    Phase,
    // Names that callers of another version use: they act as the default
    None,
  }
}
