/*
 * The wavelets offered: Haar, Daubechies 2 to 6, and dual-tree complex 10, 14, 16 and 18.
 */
namespace Zenlelio.Micro.Processing
{
  using Zenlelio.Micro.Reflection;

  /// <summary>
  /// The wavelets.
  /// </summary>
  [LocalizedEnum]
  [ScriptingAPI]
  public enum Wavelet
  {
    Haar,
    Daubechies2,
    Daubechies3,
    Daubechies4,
    Daubechies5,
    Daubechies6,
    DualTreeComplex10,
    DualTreeComplex14,
    DualTreeComplex16,
    DualTreeComplex18,
    // Names that callers of another version use (ContentFusion, TopoMap): no filter bank holds
    // a kernel for them, so a transform with them fails
    Daubechies,
    Sym4,
  }
}
