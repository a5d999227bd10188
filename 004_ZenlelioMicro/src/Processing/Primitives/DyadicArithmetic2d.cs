/*
 * Combines two images pixel by pixel with a selectable operation and writes the result to a third
 * image, for the gray, colour, float and complex pixel types that SupportsInputPixelType accepts.
 * Execute locks the three images, prepares scaling for the negative normalization modes, then
 * calls ExecuteOnData. ExecuteOnData limits the work area to the smallest image and picks a typed
 * routine from the operation and the first input's pixel type. The Norm overloads turn an integer
 * or float result into a byte or ushort output value under the chosen NormalizeMode. The min and
 * max fields are shared state: the Auto mode only widens them, and the negative modes read
 * them back to derive factor and offset, so a scaled run relies on a range gathered earlier or set
 * through NormMin and NormMax.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  using System;
  using Zenlelio.Micro;
  using CyriTix;
  using CyriTix.Primitives;
  using Zenlelio.Micro.Processing.Numerics;

  public partial class DyadicArithmetic2d : ImageProcessingPrimitive2d2In1Out
  {
    public DyadicArithmetic2d()
      : base()
    {
    }

    public DyadicArithmetic2d(Image2d input1, Image2d input2, Image2d output)
      : base(input1, input2, output)
    {
    }

    /// <summary>
    /// Chooses which branch of ExecuteOnData runs; any value outside the handled cases makes
    /// ExecuteOnData throw an ArgumentException.
    /// </summary>
    public DyadicArithmeticMode Operation { get; set; }

    /// <summary>
    /// Scale and shift for the negative normalization modes, applied as (val + offset) * factor.
    /// Execute recomputes both from min and max before each such run, so the defaults of 1 and 0
    /// only apply when ExecuteOnData is called directly without that step.
    /// </summary>
    private float factor = 1;
    /// <summary>
    /// Range of results. The Auto mode widens it pixel by pixel and never narrows it, and
    /// Execute reads it to derive factor and offset. Both start at 0, so a range gathered from that
    /// start always includes 0 unless NormMin and NormMax are set first.
    /// </summary>
    private float min;
    private float max;
    private float offset;
    private NormalizeMode normalization;

    /// <summary>
    /// Gives direct access to the upper bound, so a caller can seed the range before an Auto
    /// run or read it afterwards.
    /// </summary>
    public float NormMax
    {
      get { return max; }
      set { max = value; }
    }

    public float NormMin
    {
      get { return min; }
      set { min = value; }
    }

    /// <summary>
    /// Valid bits per pixel of the input images <see cref="P:CyriTix.Primitives.ImageProcessingPrimitive2d2In1Out.Input"/> and <see cref="P:CyriTix.Primitives.ImageProcessingPrimitive2d2In1Out.Input2"/>.
    /// </summary>
    public int ValidBitsInput1
    {
      get { return validBitsInput1; }
      set { validBitsInput1 = value; }
    }

    public int ValidBitsInput2
    {
      get { return validBitsInput2; }
      set { validBitsInput2 = value; }
    }

    /// <summary>
    /// Bit depths as set by the caller; the per-byte-pixel pair is derived from them at the start
    /// of each ExecuteOnData call and is written nowhere else.
    /// </summary>
    private int validBitsInput1;
    private int validBitsInput2;
    private int validBitsPerBytePixel1;
    private int validBitsPerBytePixel2;
    /// <summary>
    /// Largest value the first input's valid bits hold (4095 for 12 of them): the bound of
    /// KeepBitDepth and the span Divide halves; set with the pair above.
    /// </summary>
    private int validMax;

    /// <summary>
    /// Output pixel format normalization.
    /// </summary>
    public NormalizeMode Normalization
    {
      get { return normalization; }
      set { normalization = value; }
    }

    /// <summary>
    /// If <see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.Operation"/> == DyadicArithmeticMode.Combine, the formula used is Output =
    ///             (Input1 *<see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithFactor" />) +(Input2 *<see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithFactor2" />) + <see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithOffset" />.
    /// </summary>
    public float ArithFactor
    {
      get { return arithFactor; }
      set { arithFactor = value; }
    }

    /// <summary>
    /// If <see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.Operation"/> == DyadicArithmeticMode.Combine, the formula used is Output =
    ///             (Input1 *<see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithFactor" />) +(Input2 *<see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithFactor2" />) + <see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithOffset" />.
    /// </summary>
    public float ArithFactor2
    {
      get { return arithFactor2; }
      set { arithFactor2 = value; }
    }

    /// <summary>
    /// If <see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.Operation"/> == DyadicArithmeticMode.Combine, the formula used is Output =
    ///             (Input1 *<see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithFactor" />) +(Input2 *<see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithFactor2" />) + <see cref="P:Zenlelio.Micro.Processing.Primitives.DyadicArithmetic2d.ArithOffset" />.
    /// </summary>
    public float ArithOffset
    {
      get { return arithOffset; }
      set { arithOffset = value; }
    }

    /// <summary>
    /// Weights and offset for Combine; the defaults weight the first input by 1, the second by 0,
    /// with no offset. Average overwrites all three with 0.5, 0.5 and 0, and those values remain
    /// for later runs.
    /// </summary>
    private float arithFactor = 1;
    private float arithFactor2;
    private float arithOffset;

    /// <summary>
    /// Progress reporting; ExecuteOnData points it at ExecuteSite and sets sizeY as its maximum.
    /// </summary>
    private ExecutionSiteHelper siteHelper = new ExecutionSiteHelper();

    /// <summary>
    /// Runs the chosen operation on data that is already locked, without locking or preparing
    /// normalization itself; Execute is the entry point that does both. The output row pointers are
    /// cast to the same element type as the first input, so the output must share that element
    /// layout, and the second input is passed whole for the typed routine to read.
    /// </summary>
    public unsafe void ExecuteOnData( Image2dData inpData1, Image2dData inpData2
                                    , Image2dData outData)
    {
      // The work area is the smallest width and height among the three images, so pixels beyond
      // the smallest image are never touched; for example, widths 640, 512 and 600 give sizeX 512.
      int sizeX = Math.Min(inpData1.width, Math.Min(inpData2.width, outData.width));
      int sizeY = Math.Min(inpData1.height, Math.Min(inpData2.height, outData.height));

      siteHelper.Site = ExecuteSite;
      siteHelper.Maximum = sizeY;
      // Appends the localized operation name, so on Execute's normalized path the message reads
      // "...Normalization" followed by that name.
      siteHelper.Message += Operation.ToLocalizedString();

      // Colour types split the valid bits over three channels, so 24 valid bits on an RGB24 input
      // give 8 per channel; gray types keep the full count. Integer division drops any remainder,
      // so 16 gives 5.
      validBitsPerBytePixel1 = PixelHelper.GetIsColor(inpData1.PixelType) ? validBitsInput1 / 3 : validBitsInput1;
      validBitsPerBytePixel2 = PixelHelper.GetIsColor(inpData2.PixelType) ? validBitsInput2 / 3 : validBitsInput2;
      validMax = GetValidMaximum(validBitsPerBytePixel1, inpData1.PixelType);
      if (normalization == NormalizeMode.ToBitDepth)
      {
        // ToBitDepth maps the operation's possible results (both inputs within their valid bits)
        // linearly onto the output type's range: a sum of two 12-bit values, 0 to 8190, onto 0 to
        // 65535; a difference, -4095 to 4095, likewise.
        int validMax2 = GetValidMaximum(validBitsPerBytePixel2, inpData2.PixelType);
        float low = Operation == DyadicArithmeticMode.Subtraction ? -validMax2 : 0;
        float high = Operation == DyadicArithmeticMode.Addition ? validMax + validMax2 : validMax;
        offset = -low;
        factor = (float)(PixelHelper.GetMaxValue(outData.PixelType) - PixelHelper.GetMinValue(outData.PixelType)) / (high - low);
      }

      // Every branch picks its routine from the first input's pixel type only; an unsupported type
      // throws with GetType().Name in the message.
      switch (Operation)
      {
        case DyadicArithmeticMode.Addition:
          // Addition rejects Absolute normalization before any pixel is processed.
          if (normalization == NormalizeMode.Absolute)
          {
            throw ProcessingExceptionHelper.UnsupportedParameterValue("Addition", "Normalization", normalization);
          }
          switch (inpData1.PixelType)
          {
            case PixelType.Gray8:
              AddByte((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr24:
              AddByteRgb((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray16:
              AddWord((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr48:
              AddWordRgb((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray32Float:
              AddFloat((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr96Float:
              AddFloatBGR((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray64ComplexFloat:
              AddComplex((Gray64ComplexFloatPixel**)inpData1.dataLines, inpData2, (Gray64ComplexFloatPixel**)outData.dataLines, sizeX, sizeY);
              break;
            default:
              throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inpData1.PixelType, 0);
          }
          break;
        case DyadicArithmeticMode.Subtraction:
          switch (inpData1.PixelType)
          {
            case PixelType.Gray8:
              SubByte((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr24:
              SubByteRgb((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray16:
              SubWord((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr48:
              SubWordRgb((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray32Float:
              SubFloat((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr96Float:
              SubFloatBGR((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray64ComplexFloat:
              SubComplex((Gray64ComplexFloatPixel**)inpData1.dataLines, inpData2, (Gray64ComplexFloatPixel**)outData.dataLines, sizeX, sizeY);
              break;
            default:
              throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inpData1.PixelType, 0);
          }
          break;
        case DyadicArithmeticMode.Multiplication:
          switch (inpData1.PixelType)
          {
            case PixelType.Gray8:
              MulByte((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr24:
              MulByteRgb((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray16:
              MulWord((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr48:
              MulWordRgb((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray32Float:
              MulFloat((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr96Float:
              MulFloatBGR((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray64ComplexFloat:
              MulComplex((Gray64ComplexFloatPixel**)inpData1.dataLines, inpData2, (Gray64ComplexFloatPixel**)outData.dataLines, sizeX, sizeY);
              break;
            default:
              throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inpData1.PixelType, 0);
          }
          break;
        case DyadicArithmeticMode.Division:
          switch (inpData1.PixelType)
          {
            case PixelType.Gray8:
              DivByte((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr24:
              DivByteRgb((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray16:
              DivWord((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr48:
              DivWordRgb((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray32Float:
              DivFloat((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr96Float:
              DivFloatBGR((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray64ComplexFloat:
              DivComplex((Gray64ComplexFloatPixel**)inpData1.dataLines, inpData2, (Gray64ComplexFloatPixel**)outData.dataLines, sizeX, sizeY);
              break;
            default:
              throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inpData1.PixelType, 0);
          }
          break;
        case DyadicArithmeticMode.Combine:
          switch (inpData1.PixelType)
          {
            case PixelType.Gray8:
              CombineByte((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr24:
              CombineByteRgb((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray16:
              CombineWord((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr48:
              CombineWordRgb((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray32Float:
              CombineFloat((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr96Float:
              CombineFloatBGR((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray64ComplexFloat:
              CombineComplex((Gray64ComplexFloatPixel**)inpData1.dataLines, inpData2, (Gray64ComplexFloatPixel**)outData.dataLines, sizeX, sizeY);
              break;
            default:
              throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inpData1.PixelType, 0);
          }
          break;
        case DyadicArithmeticMode.Average:
          // Average is Combine with equal weights of one half and no offset, so pixels 100 and 200
          // give 150 before normalization.
          arithFactor = 0.5f;
          arithFactor2 = 0.5f;
          arithOffset = 0;
          goto case DyadicArithmeticMode.Combine;
        case DyadicArithmeticMode.Minimum:
          switch (inpData1.PixelType)
          {
            case PixelType.Gray8:
              MinByte((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr24:
              MinByteRgb((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray16:
              MinWord((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr48:
              MinWordRgb((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray32Float:
              MinFloat((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr96Float:
              MinFloatBGR((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray64ComplexFloat:
              MinComplex((Gray64ComplexFloatPixel**)inpData1.dataLines, inpData2, (Gray64ComplexFloatPixel**)outData.dataLines, sizeX, sizeY);
              break;
            default:
              throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inpData1.PixelType, 0);
          }
          break;
        case DyadicArithmeticMode.Maximum:
          switch (inpData1.PixelType)
          {
            case PixelType.Gray8:
              MaxByte((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr24:
              MaxByteRgb((byte**)inpData1.dataLines, inpData2, (byte**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray16:
              MaxWord((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr48:
              MaxWordRgb((ushort**)inpData1.dataLines, inpData2, (ushort**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray32Float:
              MaxFloat((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Bgr96Float:
              MaxFloatBGR((float**)inpData1.dataLines, inpData2, (float**)outData.dataLines, sizeX, sizeY);
              break;
            case PixelType.Gray64ComplexFloat:
              MaxComplex((Gray64ComplexFloatPixel**)inpData1.dataLines, inpData2, (Gray64ComplexFloatPixel**)outData.dataLines, sizeX, sizeY);
              break;
            default:
              throw ProcessingExceptionHelper.UnsupportedInputPixelType(GetType().Name, inpData1.PixelType, 0);
          }
          break;
        default:
          // Reached for any operation value not listed above.
          throw new ArgumentException("Unknown Operation!");
      }
    }

    /// <summary>
    /// Writes one integer result to a byte output under the chosen normalization. The Auto
    /// mode writes nothing and only widens min and max, so that pass leaves the output unchanged.
    /// The negative modes scale with offset and factor and add 0.5 before the cast, which rounds
    /// non-negative values to nearest. Wrap is a plain narrowing cast. Clip goes through
    /// IpMath.ClipByte. ShiftClip adds 127, so a difference of -27 maps to 100 before clipping.
    /// Absolute clips the magnitude.
    /// </summary>
    private unsafe void Norm(byte* pOut, int val)
    {
      // Range tracking compares against the shared fields and never resets them, so repeated runs
      // keep the widest range seen.
      if (normalization == NormalizeMode.Auto)
      {
        if (val < min)
        {
          min = val;
        }
        if (val > max)
        {
          max = val;
        }
      }
      else if (normalization < 0)
      {
        *pOut = (byte)((val + offset) * factor + 0.5f);
      }
      else if (normalization == NormalizeMode.Wrap)
      {
        *pOut = (byte)val;
      }
      else if (normalization == NormalizeMode.Clip)
      {
        *pOut = IpMath.ClipByte(val);
      }
      else if (normalization == NormalizeMode.ShiftClip)
      {
        *pOut = IpMath.ClipByte(val + 127);
      }
      else if (normalization == NormalizeMode.Absolute)
      {
        *pOut = IpMath.ClipByte(IpMath.Abs(val));
      }
      else if (normalization == NormalizeMode.KeepBitDepth)
      {
        // Keeps the first input's bit depth: the result clipped to its valid bits.
        *pOut = IpMath.ClipByte(Math.Min(val, validMax));
      }
      else if (normalization == NormalizeMode.ToBitDepth)
      {
        // The operation's possible range (ExecuteOnData) scaled onto the output type's range.
        *pOut = IpMath.ClipByte((val + offset) * factor);
      }
      else if (normalization == NormalizeMode.Divide)
      {
        // The signed difference halved, shifted to the middle of the valid bits (0 gives 128 of 255).
        *pOut = IpMath.ClipByte((val + validMax + 1) / 2);
      }
    }

    /// <summary>
    /// Same branches as the byte overload for a ushort output; ShiftClip shifts by 32767
    /// instead, so -767 becomes 32000 before clipping.
    /// </summary>
    private unsafe void Norm(ushort* pOut, int val)
    {
      if (normalization == NormalizeMode.Auto)
      {
        if (val < min)
        {
          min = val;
        }
        if (val > max)
        {
          max = val;
        }
      }
      else if (normalization < 0)
      {
        *pOut = (ushort)((val + offset) * factor + 0.5f);
      }
      else if (normalization == NormalizeMode.Wrap)
      {
        *pOut = (ushort)val;
      }
      else if (normalization == NormalizeMode.Clip)
      {
        *pOut = IpMath.ClipWord(val);
      }
      else if (normalization == NormalizeMode.ShiftClip)
      {
        *pOut = IpMath.ClipWord(val + 32767);
      }
      else if (normalization == NormalizeMode.Absolute)
      {
        *pOut = IpMath.ClipWord(IpMath.Abs(val));
      }
      else if (normalization == NormalizeMode.KeepBitDepth)
      {
        // Keeps the first input's bit depth: the result clipped to its valid bits.
        *pOut = IpMath.ClipWord(Math.Min(val, validMax));
      }
      else if (normalization == NormalizeMode.ToBitDepth)
      {
        // The operation's possible range (ExecuteOnData) scaled onto the output type's range.
        *pOut = IpMath.ClipWord((val + offset) * factor);
      }
      else if (normalization == NormalizeMode.Divide)
      {
        // The signed difference halved, shifted to the middle of the valid bits (0 gives 128 of 255).
        *pOut = IpMath.ClipWord((val + validMax + 1) / 2);
      }
    }

    /// <summary>
    /// Float-result variant of the byte overload. The cast in the None branch drops the fraction,
    /// so 12.9 is written as 12, while the scaled modes round by adding 0.5 first.
    /// </summary>
    private unsafe void Norm(byte* pOut, float val)
    {
      if (normalization == NormalizeMode.Auto)
      {
        if (val < min)
        {
          min = val;
        }
        if (val > max)
        {
          max = val;
        }
      }
      else if (normalization < 0)
      {
        *pOut = (byte)((val + offset) * factor + 0.5f);
      }
      else if (normalization == NormalizeMode.Wrap)
      {
        *pOut = (byte)val;
      }
      else if (normalization == NormalizeMode.Clip)
      {
        *pOut = IpMath.ClipByte(val);
      }
      else if (normalization == NormalizeMode.ShiftClip)
      {
        *pOut = IpMath.ClipByte(val + 127f);
      }
      else if (normalization == NormalizeMode.Absolute)
      {
        *pOut = IpMath.ClipByte(IpMath.Abs(val));
      }
      else if (normalization == NormalizeMode.KeepBitDepth)
      {
        // Keeps the first input's bit depth: the result clipped to its valid bits.
        *pOut = IpMath.ClipByte(Math.Min(val, validMax));
      }
      else if (normalization == NormalizeMode.ToBitDepth)
      {
        // The operation's possible range (ExecuteOnData) scaled onto the output type's range.
        *pOut = IpMath.ClipByte((val + offset) * factor);
      }
      else if (normalization == NormalizeMode.Divide)
      {
        // The signed difference halved, shifted to the middle of the valid bits (0 gives 128 of 255).
        *pOut = IpMath.ClipByte(val * 0.5f + (validMax + 1) / 2);
      }
    }

    /// <summary>
    /// Float-result variant for ushort output with the same branches; ShiftClip adds 32767f
    /// before clipping.
    /// </summary>
    private unsafe void Norm(ushort* pOut, float val)
    {
      if (normalization == NormalizeMode.Auto)
      {
        if (val < min)
        {
          min = val;
        }
        if (val > max)
        {
          max = val;
        }
      }
      else if (normalization < 0)
      {
        *pOut = (ushort)((val + offset) * factor + 0.5f);
      }
      else if (normalization == NormalizeMode.Wrap)
      {
        *pOut = (ushort)val;
      }
      else if (normalization == NormalizeMode.Clip)
      {
        *pOut = IpMath.ClipWord(val);
      }
      else if (normalization == NormalizeMode.ShiftClip)
      {
        *pOut = IpMath.ClipWord(val + 32767f);
      }
      else if (normalization == NormalizeMode.Absolute)
      {
        *pOut = IpMath.ClipWord(IpMath.Abs(val));
      }
      else if (normalization == NormalizeMode.KeepBitDepth)
      {
        // Keeps the first input's bit depth: the result clipped to its valid bits.
        *pOut = IpMath.ClipWord(Math.Min(val, validMax));
      }
      else if (normalization == NormalizeMode.ToBitDepth)
      {
        // The operation's possible range (ExecuteOnData) scaled onto the output type's range.
        *pOut = IpMath.ClipWord((val + offset) * factor);
      }
      else if (normalization == NormalizeMode.Divide)
      {
        // The signed difference halved, shifted to the middle of the valid bits (0 gives 128 of 255).
        *pOut = IpMath.ClipWord(val * 0.5f + (validMax + 1) / 2);
      }
    }

    /// <summary>
    /// Largest value of the given valid bits of one component; a count of 0, or one past the
    /// type's own, means the type's whole range. Only the integer types (8 or 16 bits) reach Norm.
    /// </summary>
    private static int GetValidMaximum(int validBits, PixelType pixelType)
    {
      int typeBits = Math.Min(PixelHelper.GetComponentBitCount(pixelType), 16);
      return (1 << (validBits > 0 && validBits < typeBits ? validBits : typeBits)) - 1;
    }

    /// <summary>
    /// Keeps both inputs and the output locked for the whole run. For the negative normalization
    /// modes it first derives a scaling that maps the recorded min to max range onto the full span
    /// of the output's pixel type; other modes go straight to ExecuteOnData.
    /// </summary>
    public override void Execute()
    {
      using (ImageDataLock il = new ImageDataLock(Input, Input2, Output))
      {
        if (normalization < 0)
        {
          siteHelper.Message = "...Normalization";
          // Span of the output's original pixel type; a type running from 0 to 255 gives 255.
          float valueRange = (float)(PixelHelper.GetMaxValue(Output.PixelTypeOrg) - PixelHelper.GetMinValue(Output.PixelTypeOrg));

          float imageRange = max - min;

          // Shifting by -min moves the smallest recorded result to 0.
          offset = -min;
          // A zero range would make the factor a division by zero, so a range of 2 is used instead,
          // with the offset moving min to 1, the middle of that range.
          if (imageRange == 0)
          {
            imageRange = 2;
            offset = 1 - min;
          }

          // With min -100, max 155 and an output span of 255, offset is 100 and factor is 1, so
          // results -100 and 155 land on 0 and 255.
          factor = (valueRange) / imageRange;

          ExecuteOnData(Input.Data, Input2.Data, Output.Data);
        }
        else
        {
          siteHelper.Message = string.Empty;
          ExecuteOnData(Input.Data, Input2.Data, Output.Data);
        }
      }
    }

    /// <summary>
    /// Returns true for the seven types ExecuteOnData handles. RGB96Float and Unknown return false,
    /// and any other PixelType value throws ArgumentOutOfRangeException rather than returning
    /// false.
    /// </summary>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      switch (pixelType)
      {
        case PixelType.Gray8:
        case PixelType.Gray16:
        case PixelType.Gray32Float:
        case PixelType.Bgr24:
        case PixelType.Bgr48:
        case PixelType.Bgr96Float:
        case PixelType.Gray64ComplexFloat:
          return true;
        default:
          throw new ArgumentOutOfRangeException(nameof(pixelType));
      }
    }
  }
}
