/*
 * Runs edge detection on a Gray32Float image with a kernel length chosen by KernelLength. Execute
 * opens both images, passes their data to ExecuteOnData and always closes them again.
 * ExecuteOnData sends lengths 3, 5 and 7 to dedicated routines and every other length to a general
 * one. GetBorder2d requests a mirrored border as wide as the kernel length on every side.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
  public partial class SmoothEdgeDetection2d : ImageProcessingPrimitive2d1In1Out
  {
    #region Constructors and Destructors

    public SmoothEdgeDetection2d()
    {
    }

    /// <summary>
    /// Only the kernel length is set; the images are assigned later through the base properties.
    /// </summary>
    public SmoothEdgeDetection2d(int kernelLength)
    {
      this.kernelLength = kernelLength;
    }

    /// <summary>
    /// Keeps the default kernel length of 1.
    /// </summary>
    public SmoothEdgeDetection2d(Image2d input, Image2d output)
      : base(input, output)
    { }

    #endregion

    #region Public Properties

    public int KernelLength
    {
      get { return kernelLength; }
      set { kernelLength = value; }
    }

    #endregion

    #region Public Methods

    public override void Execute()
    {
      Image2d imageIn = Input;
      Image2d imageOut = Output;

      imageIn.BeginAccess();
      imageOut.BeginAccess();
      try
      {
        ExecuteOnData(imageIn.Data, imageOut.Data);
      }
      finally
      {
        imageIn.EndAccess();
        imageOut.EndAccess();
      }
    }

    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      return pixelType == PixelType.Gray32Float;
    }

    public override Image2dBorder GetBorder2d()
    {
      // The border equals the full kernel length, not half of it. Example: a length of 5 asks for
      // 5 mirrored pixels on each side.
      return new Image2dBorder(kernelLength, BorderMode.Reflect);
    }

    #endregion
    #region Private Methods and Operators

    /// <summary>
    /// An empty border means the image's own border is used. Otherwise the requested border must
    /// fit inside the image border, or an exception is thrown.
    /// </summary>
    private Image2dBorder CheckBorders(Image2dData imageData, Image2dBorder border)
    {
      if (border.IsEmpty)
        border = imageData.border;
      else if (!imageData.border.IsInside(border))
        throw new ImageProcessingException(GetType().Name,
            "The border of the image must not be smaller than the border property of the primitive!");
      return border;
    }


    private void ExecuteOnData(Image2dData imageIn, Image2dData imageOut)
    {
      // Example: the default length of 1 matches no case and goes to the general routine, and so
      // does a length of 9.
      switch (KernelLength)
      {
        case 3: ExecuteKernel3(imageIn, imageOut);
          break;
        case 5: ExecuteKernel5(imageIn, imageOut);
          break;
        case 7: ExecuteKernel7(imageIn, imageOut);
          break;
        default:
          ExecuteGeneral(imageIn, imageOut);
          break;
      }
    }

    #endregion

    #region Static Fields

    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(SmoothEdgeDetection2d));
    /// <summary>
    /// Starts at 1, so a parameterless instance uses the general routine and a 1-pixel border.
    /// </summary>
    private int kernelLength = 1;

    #endregion
  }
}
