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

    #region Kernel runners

    /// <summary>
    /// Runs a window kernel over every line of the output. The window reaches GetBorder2d() past
    /// each pixel (left/top before, right/bottom after), so the kernel gets kernelSizeY input row
    /// pointers that start border.left pixels left of the first output pixel, and one output line.
    /// </summary>
    protected unsafe void RunKernel(Image2dData inputData, Image2dData outputData, KernelByte kernel, params object[] list)
    {
      byte*[] rows = null;
      RunLines(inputData, outputData, (byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY) =>
      {
        if (rows == null)
        {
          rows = new byte*[kernelSizeY];
        }
        for (int j = 0; j < kernelSizeY; j++)
        {
          rows[j] = inputRows[j];
        }
        kernel(rows, outputLine, inputData.width, kernelSizeX, kernelSizeY, list);
      });
    }

    protected unsafe void RunKernel(Image2dData inputData, Image2dData outputData, KernelByteFloat kernel, params object[] list)
    {
      byte*[] rows = null;
      RunLines(inputData, outputData, (byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY) =>
      {
        if (rows == null)
        {
          rows = new byte*[kernelSizeY];
        }
        for (int j = 0; j < kernelSizeY; j++)
        {
          rows[j] = inputRows[j];
        }
        kernel(rows, (float*)outputLine, inputData.width, kernelSizeX, kernelSizeY, list);
      });
    }

    protected unsafe void RunKernel(Image2dData inputData, Image2dData outputData, KernelFloat kernel, params object[] list)
    {
      float*[] rows = null;
      RunLines(inputData, outputData, (byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY) =>
      {
        if (rows == null)
        {
          rows = new float*[kernelSizeY];
        }
        for (int j = 0; j < kernelSizeY; j++)
        {
          rows[j] = (float*)inputRows[j];
        }
        kernel(rows, (float*)outputLine, inputData.width, kernelSizeX, kernelSizeY, list);
      });
    }

    protected unsafe void RunKernel(Image2dData inputData, Image2dData outputData, KernelFloatByte kernel, params object[] list)
    {
      float*[] rows = null;
      RunLines(inputData, outputData, (byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY) =>
      {
        if (rows == null)
        {
          rows = new float*[kernelSizeY];
        }
        for (int j = 0; j < kernelSizeY; j++)
        {
          rows[j] = (float*)inputRows[j];
        }
        kernel(rows, outputLine, inputData.width, kernelSizeX, kernelSizeY, list);
      });
    }

    protected unsafe void RunKernel(Image2dData inputData, Image2dData outputData, KernelFloatWord kernel, params object[] list)
    {
      float*[] rows = null;
      RunLines(inputData, outputData, (byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY) =>
      {
        if (rows == null)
        {
          rows = new float*[kernelSizeY];
        }
        for (int j = 0; j < kernelSizeY; j++)
        {
          rows[j] = (float*)inputRows[j];
        }
        kernel(rows, (ushort*)outputLine, inputData.width, kernelSizeX, kernelSizeY, list);
      });
    }

    protected unsafe void RunKernel(Image2dData inputData, Image2dData outputData, KernelWord kernel, params object[] list)
    {
      ushort*[] rows = null;
      RunLines(inputData, outputData, (byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY) =>
      {
        if (rows == null)
        {
          rows = new ushort*[kernelSizeY];
        }
        for (int j = 0; j < kernelSizeY; j++)
        {
          rows[j] = (ushort*)inputRows[j];
        }
        kernel(rows, (ushort*)outputLine, inputData.width, kernelSizeX, kernelSizeY, list);
      });
    }

    protected unsafe void RunKernel(Image2dData inputData, Image2dData outputData, KernelWordFloat kernel, params object[] list)
    {
      ushort*[] rows = null;
      RunLines(inputData, outputData, (byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY) =>
      {
        if (rows == null)
        {
          rows = new ushort*[kernelSizeY];
        }
        for (int j = 0; j < kernelSizeY; j++)
        {
          rows[j] = (ushort*)inputRows[j];
        }
        kernel(rows, (float*)outputLine, inputData.width, kernelSizeX, kernelSizeY, list);
      });
    }

    /// <summary>
    /// Separable kernels along x: each input line starts border.left pixels left of the first
    /// output pixel and holds width + border pixels; the kernel length is border.left +
    /// border.right + 1. The line is copied first, so input and output may be the same image.
    /// </summary>
    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelByteSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(byte), sizeof(byte), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel(inputLine, outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelByteSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(byte), sizeof(byte), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel(inputLine, outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelByteFloatSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(byte), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel(inputLine, (float*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelByteFloatSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(byte), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel(inputLine, (float*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelComplexSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(Gray64ComplexFloatPixel), sizeof(Gray64ComplexFloatPixel), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((Gray64ComplexFloatPixel*)inputLine, (Gray64ComplexFloatPixel*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelComplexSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(Gray64ComplexFloatPixel), sizeof(Gray64ComplexFloatPixel), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((Gray64ComplexFloatPixel*)inputLine, (Gray64ComplexFloatPixel*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelFloatSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(float), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, (float*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelFloatSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(float), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, (float*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelFloatByteSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(float), sizeof(byte), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelFloatByteSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(float), sizeof(byte), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelFloatWordSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(float), sizeof(ushort), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, (ushort*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelFloatWordSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(float), sizeof(ushort), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((float*)inputLine, (ushort*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelWordFloatSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(ushort), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((ushort*)inputLine, (float*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelWordFloatSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(ushort), sizeof(float), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((ushort*)inputLine, (float*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelX(Image2dData inputData, Image2dData outputData, KernelWordSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, true, sizeof(ushort), sizeof(ushort), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((ushort*)inputLine, (ushort*)outputLine, size, kernelSize, list));
    }

    protected unsafe void RunKernelY(Image2dData inputData, Image2dData outputData, KernelWordSeparable kernel, params object[] list)
    {
      RunSeparable(inputData, outputData, false, sizeof(ushort), sizeof(ushort), (byte* inputLine, byte* outputLine, int size, int kernelSize) => kernel((ushort*)inputLine, (ushort*)outputLine, size, kernelSize, list));
    }

    /// <summary>
    /// In place on one image (decimation before an affine transform).
    /// </summary>
    protected unsafe void RunKernelX(Image2dData imageData, KernelByteSeparable kernel, params object[] list)
    {
      RunKernelX(imageData, imageData, kernel, list);
    }

    protected unsafe void RunKernelY(Image2dData imageData, KernelByteSeparable kernel, params object[] list)
    {
      RunKernelY(imageData, imageData, kernel, list);
    }

    /// <summary>
    /// In place on one image (decimation before an affine transform).
    /// </summary>
    protected unsafe void RunKernelX(Image2dData imageData, KernelComplexSeparable kernel, params object[] list)
    {
      RunKernelX(imageData, imageData, kernel, list);
    }

    protected unsafe void RunKernelY(Image2dData imageData, KernelComplexSeparable kernel, params object[] list)
    {
      RunKernelY(imageData, imageData, kernel, list);
    }

    /// <summary>
    /// In place on one image (decimation before an affine transform).
    /// </summary>
    protected unsafe void RunKernelX(Image2dData imageData, KernelFloatSeparable kernel, params object[] list)
    {
      RunKernelX(imageData, imageData, kernel, list);
    }

    protected unsafe void RunKernelY(Image2dData imageData, KernelFloatSeparable kernel, params object[] list)
    {
      RunKernelY(imageData, imageData, kernel, list);
    }

    /// <summary>
    /// In place on one image (decimation before an affine transform).
    /// </summary>
    protected unsafe void RunKernelX(Image2dData imageData, KernelWordSeparable kernel, params object[] list)
    {
      RunKernelX(imageData, imageData, kernel, list);
    }

    protected unsafe void RunKernelY(Image2dData imageData, KernelWordSeparable kernel, params object[] list)
    {
      RunKernelY(imageData, imageData, kernel, list);
    }

    /// <summary>
    /// Turns a kernel response into an output value of the given range: Wrap keeps the low bits
    /// of the integer value, ShiftClip moves zero to the middle of the range, Absolute drops the
    /// sign, and Clip and Auto scale by NormOffset and NormFactor (0 and 1 unless Execute set them
    /// from NormMin and NormMax) and clip. Auto (a function's first pass) also widens NormMin and
    /// NormMax to the response, the range its second pass scales by.
    /// </summary>
    protected float NormalizeValue(float value, float minValue, float maxValue)
    {
      if (normalization == NormalizeMode.Auto)
      {
        min = Math.Min(min, value);
        max = Math.Max(max, value);
      }

      switch (normalization)
      {
        case NormalizeMode.Wrap:
          return value;
        case NormalizeMode.ShiftClip:
          value += (float)Math.Floor((maxValue - minValue) / 2);
          break;
        case NormalizeMode.Absolute:
          value = Math.Abs(value);
          break;
        default:
          value = (value + offset) * factor;
          break;
      }
      return value < minValue ? minValue : value > maxValue ? maxValue : value;
    }

    protected byte NormalizeByte(float value)
    {
      return normalization == NormalizeMode.Wrap ? unchecked((byte)(int)value) : (byte)(NormalizeValue(value, byte.MinValue, byte.MaxValue) + 0.5f);
    }

    protected ushort NormalizeWord(float value)
    {
      return normalization == NormalizeMode.Wrap ? unchecked((ushort)(int)value) : (ushort)(NormalizeValue(value, ushort.MinValue, ushort.MaxValue) + 0.5f);
    }

    /// <summary>
    /// Float output keeps the response; only the factor and offset of the scaling apply.
    /// </summary>
    protected float NormalizeFloat(float value)
    {
      return normalization == NormalizeMode.Wrap ? value : (value + offset) * factor;
    }

    private unsafe delegate void LineRunner(byte*[] inputRows, byte* outputLine, int kernelSizeX, int kernelSizeY);

    private unsafe delegate void SeparableRunner(byte* inputLine, byte* outputLine, int size, int kernelSize);

    private unsafe void RunLines(Image2dData inputData, Image2dData outputData, LineRunner runner)
    {
      Image2dBorder border = CheckBorders(inputData, GetBorder2d());
      int kernelSizeX = border.left + border.right + 1;
      int kernelSizeY = border.top + border.bottom + 1;
      int leftBytes = border.left * inputData.GetBytesPerPixel();
      byte** inputLines = (byte**)inputData.dataLines;
      byte** outputLines = (byte**)outputData.dataLines;
      byte*[] inputRows = new byte*[kernelSizeY];
      siteHelper.Site = ExecuteSite;
      siteHelper.Maximum = outputData.height;
      siteHelper.Reset();
      for (int y = 0; y < outputData.height; y++)
      {
        currentY = y;
        for (int j = 0; j < kernelSizeY; j++)
        {
          inputRows[j] = inputLines[y - border.top + j] - leftBytes;
        }
        runner(inputRows, outputLines[y], kernelSizeX, kernelSizeY);
        if (siteHelper.SetProgress_CheckCancel())
        {
          return;
        }
      }
    }

    /// <summary>
    /// Copies each input line (x) or column (y) with its border into a buffer, runs the kernel on
    /// it and writes the result back. Columns are taken per sample, so a colour image is filtered
    /// channel by channel along y.
    /// </summary>
    private unsafe void RunSeparable(Image2dData inputData, Image2dData outputData, bool alongX, int inputSampleSize, int outputSampleSize, SeparableRunner runner)
    {
      Image2dBorder border = CheckBorders(inputData, GetBorder2d());
      byte** inputLines = (byte**)inputData.dataLines;
      byte** outputLines = (byte**)outputData.dataLines;
      int bytesPerPixel = inputData.GetBytesPerPixel();
      siteHelper.Site = ExecuteSite;
      siteHelper.Reset();
      if (alongX)
      {
        int kernelSize = border.left + border.right + 1;
        int lineBytes = (outputData.width + kernelSize - 1) * bytesPerPixel;
        byte[] inputBuffer = new byte[lineBytes];
        siteHelper.Maximum = outputData.height;
        fixed (byte* pInput = inputBuffer)
        {
          for (int y = 0; y < outputData.height; y++)
          {
            currentY = y;
            byte* source = inputLines[y] - border.left * bytesPerPixel;
            for (int i = 0; i < lineBytes; i++)
            {
              pInput[i] = source[i];
            }
            runner(pInput, outputLines[y], outputData.width, kernelSize);
            if (siteHelper.SetProgress_CheckCancel())
            {
              return;
            }
          }
        }
      }
      else
      {
        int kernelSize = border.top + border.bottom + 1;
        int length = outputData.height + kernelSize - 1;
        int samples = outputData.width * bytesPerPixel / inputSampleSize;
        byte[] inputBuffer = new byte[length * inputSampleSize];
        byte[] outputBuffer = new byte[outputData.height * outputSampleSize];
        siteHelper.Maximum = samples;
        fixed (byte* pInput = inputBuffer, pOutput = outputBuffer)
        {
          for (int x = 0; x < samples; x++)
          {
            for (int i = 0; i < length; i++)
            {
              byte* source = inputLines[i - border.top] + x * inputSampleSize;
              for (int b = 0; b < inputSampleSize; b++)
              {
                pInput[i * inputSampleSize + b] = source[b];
              }
            }
            runner(pInput, pOutput, outputData.height, kernelSize);
            for (int y = 0; y < outputData.height; y++)
            {
              byte* target = outputLines[y] + x * outputSampleSize;
              for (int b = 0; b < outputSampleSize; b++)
              {
                target[b] = pOutput[y * outputSampleSize + b];
              }
            }
            if (siteHelper.SetProgress_CheckCancel())
            {
              return;
            }
          }
        }
      }
    }

    #endregion
  }
}
