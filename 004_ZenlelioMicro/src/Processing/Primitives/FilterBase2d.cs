/*
 * Shared base for single-input, single-output two-dimensional filters. It holds the normalization
 * settings that derived filters apply: the public mode and min/max range, plus a protected factor
 * and offset for their own scaling. It also supplies a progress helper preset with a filtering
 * message, a border check that settles which border a filter works with, and delegate types for
 * the per-line kernel routines of derived filters.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  using System;
  using Zenlelio.Micro;
  using CyriTix;
  using CyriTix.Primitives;

  public abstract class FilterBase2d : ImageProcessingPrimitive2d1In1Out
  {
    #region Constructors

    protected FilterBase2d()
    {
    }

    /// <summary>
    /// Assigns the images through the Input and Output properties rather than passing them to a
    /// base constructor.
    /// </summary>
    protected FilterBase2d(Image2d input, Image2d output)
    {
      Input = input;
      Output = output;
    }

    #endregion

    #region Properties

    public float NormMax { get { return max; } set { max = value; } }

    public float NormMin { get { return min; } set { min = value; } }

    public NormalizeMode Normalization { get { return normalization; } set { normalization = value; } }

    /// <summary>
    /// Protected so derived filters can set and apply their own scaling; the defaults are factor 1
    /// and offset 0.
    /// </summary>
    protected float NormFactor { get { return factor; } set { factor = value; } }

    protected float NormOffset { get { return offset; } set { offset = value; } }

    #endregion

    private float factor = 1;

    private float min;

    private float max;

    private float offset;

    private NormalizeMode normalization;

    private ExecutionSiteHelper siteHelper = new ExecutionSiteHelper("2D filtering ...");

    protected ExecutionSiteHelper SiteHelper
    {
      get { return siteHelper; }
    }

    #region Methods

    /// <summary>
    /// Returns the border a filter should use. An empty requested border falls back to the image's
    /// own border. Otherwise the image border must contain the requested one, or a plain Exception
    /// is thrown.
    /// </summary>
    protected Image2dBorder CheckBorders(Image2dData imageData, Image2dBorder border)
    {
      if (border.IsEmpty)
      {
        return imageData.border;
      }

      if (!imageData.border.IsInside(border))
      {
        throw new Exception("The border of the image must not be smaller than the border property of the primitive!");
      }
      return border;
    }

    #endregion

    /// <summary>
    /// Two-dimensional kernel signature: ppInp is an array of input row pointers, pOut receives
    /// sizeX output values, and list carries filter-specific extra arguments. The name gives the
    /// input and output element types; for example, KernelWordFloat reads ushort and writes float.
    /// </summary>
    public unsafe delegate void KernelByte(byte*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list);

    public unsafe delegate void KernelByteFloat(byte*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list);

    /// <summary>
    /// Separable variants take a single input line and one kernel length instead of a row array and
    /// two kernel sizes.
    /// </summary>
    public unsafe delegate void KernelByteFloatSeparable(byte* pInp, float* pOut, int size, int kernelSize, params object[] list);

    public unsafe delegate void KernelByteSeparable(byte* pInp, byte* pOut, int size, int kernelSize, params object[] list);

    public unsafe delegate void KernelComplexSeparable(Gray64ComplexFloatPixel* pInp, Gray64ComplexFloatPixel* pOut, int size, int kernelSize, params object[] list);

    public unsafe delegate void KernelFloat(float*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list);

    public unsafe delegate void KernelFloatByte(float*[] ppInp, byte* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list);

    public unsafe delegate void KernelFloatByteSeparable(float* pInp, byte* pOut, int size, int kernelSize, params object[] list);

    public unsafe delegate void KernelFloatSeparable(float* pInp, float* pOut, int size, int kernelSize, params object[] list);

    public unsafe delegate void KernelFloatWord(float*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list);

    public unsafe delegate void KernelFloatWordSeparable(float* pInp, ushort* pOut, int size, int kernelSize, params object[] list);

    public unsafe delegate void KernelWord(ushort*[] ppInp, ushort* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list);

    public unsafe delegate void KernelWordFloat(ushort*[] ppInp, float* pOut, int sizeX, int kernelSizeX, int kernelSizeY, params object[] list);

    public unsafe delegate void KernelWordFloatSeparable(ushort* pInp, float* pOut, int size, int kernelSize, params object[] list);

    public unsafe delegate void KernelWordSeparable(ushort* pInp, ushort* pOut, int size, int kernelSize, params object[] list);

    private int currentY;
    protected int CurrentY { get { return currentY; } }
  }
}
