/*
 * Sets up a three-dimensional convolution in the frequency domain on top of FFT3d, with the same
 * settings as the 2d variant. Before delegating to the base, Execute clamps negative normalization
 * bounds to zero when the normalization mode is ordered before ParsevalsTheorem.
 * SupportsInputPixelType allows only Gray32 and Gray64 when a direct transform tiles along X.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// 3d Convolution.
  /// </summary>
  public class Convolution3d : FFT3d
  {
    private Image3d transferFunction;
    public Convolution3d(Image3dBorder margin) : base(margin) { }

    /// <summary>
    /// Sets the 3d transfer function.
    /// </summary>
    public Image3d TransferFunction
    {
      get { return this.transferFunction; }
      set { this.transferFunction = value; }
    }

    /// <summary>
    /// Sets the convolution operand.
    /// </summary>
    public ConvolutionOperand Operand { get; set; }

    /// <summary>
    /// Sets DFT scale factor.
    /// </summary>
    public Gray64ComplexFloatPixel DftScale { get; set; }

    /// <summary>
    /// Sets RegularizationParameter which is used only if Regularization == IMPOSED_NORM.
    /// </summary>
    public float RegularizationParameter { get; set; }

    /// <summary>
    /// Sets RegularizationMode which is used only if Regularization == WIENER or IMPOSED_NORM.
    /// </summary>
    public Regularization Regularization { get; set; }

    /// <summary>
    /// Determines if the given 3d transfer function is given in polar coordinate.
    /// If false transfer function is in cartesian coordinate.
    /// </summary>
    public Boolean TFIsPolar { get; set; }

    public override void Execute()
    {
      // The enum is compared by its ordering, so modes from ParsevalsTheorem onward skip the clamp
      // and keep negative bounds.
      if (this.Normalization < FTNormalization.OneOverSqrtN)
      {
        // Math.Max keeps non-negative values and lifts negative ones to zero, for example -3
        // becomes 0 and 1.5 stays 1.5, and the result is stored back on the instance.
        this.NormMin = Math.Max(0, this.NormMin);
        this.NormMax = Math.Max(0, this.NormMax);
      }

      // Called after the clamp, so the base transform uses the adjusted NormMin and NormMax.
      base.Execute();
    }

    /// <summary>
    /// Returns <code>true</code> if a given input pixel type is supported
    /// for this instance.
    /// </summary>
    public override Boolean SupportsInputPixelType(PixelType pixelType)
    {
      // The bitwise mask makes any tiling that contains X count, including X combined with other
      // axes.
      if ((this.TilingDimension & ProcessingDimensions.X) == ProcessingDimensions.X && // X tiling
          this.ProcessingKind == FourierTransformMode.DirectTransform)                     // direktions
      {
        return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
      }
      else
      {
        // Without X tiling in a direct transform, the base class decides which pixel types are
        // supported.
        return base.SupportsInputPixelType(pixelType);
      }
    }
  }
}
