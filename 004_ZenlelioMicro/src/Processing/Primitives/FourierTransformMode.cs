namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// The mode of the Forward and Inverse Fourier Transforms.
  /// </summary>
  public enum FourierTransformMode
  {
    /// <summary>
    /// Perform Forward transform of real input.
    /// </summary>
    RealToComplex,

    /// <summary>
    /// Perform Inverse transform of complex input.
    /// </summary>
    ComplexToReal,

    /// <summary>
    /// Perform Forward transform of complex input.
    /// </summary>
    ComplexToComplex,

    /// <summary>
    /// Perform Inverse transform of complex input.
    /// </summary>
    ComplexToComplexInverse,

    /// <summary>
    /// Indicates not initialized.
    /// </summary>
    Invalid,
    // Names that callers of another version use: they act as the default
    Complex,
    DirectTransform,
    Even,
    FilterFourierDomain,
    ForwardDft,
    ForwardFFT,
    GeneralComplexForward,
    HalfComplexBackward,
    HalfComplexForward,
    OTFMode,
    Odd,

    // Names that callers of another version use
    None,
    Two
  }
}
