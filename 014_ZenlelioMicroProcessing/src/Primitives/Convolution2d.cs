/*
 * Sets up a two-dimensional convolution in the frequency domain on top of FFT2d. Properties hold
 * the transfer function, operand, scale, regularization and polar-coordinate settings. Execute
 * clamps the normalization bounds so they are not negative, then delegates to the base.
 * SupportsInputPixelType accepts fewer pixel types when a direct transform tiles along X.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// 2d Convolution.
  /// </summary>
	public class Convolution2d : FFT2d
	{
    private Image2d transferFunction;
    public Convolution2d(Image2dBorder margin) : base(margin) { }

    /// <summary>
    /// Sets the 2d transfer function.
    /// </summary>
    public Image2d TransferFunction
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
    public float RegularizationParameter{ get; set; }

    /// <summary>
    /// Sets RegularizationMode which is used only if Regularization == WIENER or IMPOSED_NORM.
    /// </summary>
    public Regularization Regularization { get; set; }

    /// <summary>
    /// Determines if the given 2d transfer function is given in polar coordinate.
    /// If false transfer function is in cartesian coordinate.
    /// </summary>
    public Boolean TFIsPolar { get; set; }

    public override void Execute()
    {
      // Enum members are compared by underlying value, so every mode declared before
      // ParsevalsTheorem gets the clamp, and ParsevalsTheorem and later modes keep their bounds.
      if (this.Normalization < FTNormalization.OneOverSqrtN)
      {
        // The clamp writes back to the properties, so it persists after the call; for example
        // NormMin -0.5 and NormMax 2 become 0 and 2.
        this.NormMin = Math.Max(0, this.NormMin);
        this.NormMax = Math.Max(0, this.NormMax);
      }

      // Runs after the clamp, so the base transform sees the adjusted bounds.
      base.Execute();
    }

    /// <summary>
    /// Returns <code>true</code> if a given input pixel type is supported
    /// for this instance.
    /// </summary>
    public override Boolean SupportsInputPixelType(PixelType pixelType)
    {
      // The mask test matches any TilingDimension that includes the X flag, such as X combined
      // with Y, not only X alone.
      if ((this.TilingDimension & ProcessingDimensions.X) == ProcessingDimensions.X && // X tiling
          this.ProcessingKind == FourierTransformMode.DirectTransform)                     // direktions
      {
        // Here only Gray32 and Gray64 pass, whatever the base class would allow.
        return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
      }
      else
      {
        return base.SupportsInputPixelType(pixelType);
      }
    }
	}
}
