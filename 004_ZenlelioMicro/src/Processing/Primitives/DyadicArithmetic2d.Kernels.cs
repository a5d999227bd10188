/*
 * The typed routines of DyadicArithmetic2d that ExecuteOnData picks: per pixel (per channel for
 * the colour types) Add a + b, Sub a - b, Mul a * b, Div a / b (0 where b is 0), Combine
 * a * ArithFactor + b * ArithFactor2 + ArithOffset, Min and Max (complex values by magnitude).
 * Integer outputs go through Norm (the chosen normalization); float and complex outputs take the
 * result as it is.
 */
namespace Zenlelio.Micro.Processing.Primitives
{
  using System;
  using CyriTix;
  using CyriTix.Primitives;

  public partial class DyadicArithmetic2d
  {
    /// <summary>
    /// Squared magnitude of a complex value, used by MinComplex and MaxComplex to order values
    /// without a square root. Both sides are non-negative, so comparing squares gives the same
    /// order as comparing magnitudes. Example: 3 + 4i gives 9 + 16 = 25, the square of its
    /// magnitude 5.
    /// </summary>
    private static float Magnitude2(Gray64ComplexFloatPixel p)
    {
      return p.Real * p.Real + p.Imaginary * p.Imaginary;
    }

    /// <summary>
    /// The first input arrives as line pointers, while the second comes as image data whose
    /// dataLines are cast here. The caller must therefore pass a second input of the same sample
    /// type with at least sizeY lines of count samples each, and output lines of the same extent.
    /// </summary>
    private unsafe void AddByte(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      byte** in2 = (byte**)inpData2.dataLines;
      // count is the number of samples per line, not pixels; the colour wrappers pass three times
      // the width, and this loop never needs to know which it got.
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        // Each row is reached through its own line pointer, so the loop never assumes rows follow
        // one another in memory; only the samples within a line are taken as contiguous.
        byte* pIn1 = in1[y];
        byte* pIn2 = in2[y];
        byte* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          // Both samples are widened to int before adding, so 200 + 100 reaches Norm as 300
          // instead of wrapping around inside byte arithmetic; what becomes of a value above 255
          // is left to Norm.
          int a = pIn1[x];
          int b = pIn2[x];
          // Both values of a position are read before its output sample is written, so the output
          // lines may be the same memory as either input's without spoiling later reads.
          Norm(pOut + x, a + b);
        }
      }
    }

    /// <summary>
    /// Example: a Bgr24 line of width 100 holds 300 bytes, and AddByte walks all 300 as independent
    /// samples, so blue, green and red are added separately with no carry between channels.
    /// </summary>
    private unsafe void AddByteRgb(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      AddByte(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Same scheme as AddByte for 16-bit samples; the int sum of two ushort values is at most
    /// 131070, which int holds easily before Norm sees it.
    /// </summary>
    private unsafe void AddWord(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      ushort** in2 = (ushort**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        ushort* pIn1 = in1[y];
        ushort* pIn2 = in2[y];
        ushort* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, a + b);
        }
      }
    }

    /// <summary>
    /// Forwards to AddWord with the sample count tripled, as the three 16-bit samples of each
    /// colour pixel lie side by side in the line.
    /// </summary>
    private unsafe void AddWordRgb(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      AddWord(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Float outputs take the sum directly with no normalization, so results may leave any display
    /// range; for example 0.8 + 0.7 is stored as 1.5.
    /// </summary>
    private unsafe void AddFloat(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      float** in2 = (float**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        float* pIn1 = in1[y];
        float* pIn2 = in2[y];
        float* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          float a = pIn1[x];
          float b = pIn2[x];
          pOut[x] = a + b;
        }
      }
    }

    private unsafe void AddFloatBGR(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      AddFloat(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Complex values are summed with the pixel type's own + operator and stored unchanged; complex
    /// output has no normalization step.
    /// </summary>
    private unsafe void AddComplex(Gray64ComplexFloatPixel** in1, Image2dData inpData2, Gray64ComplexFloatPixel** outLines, int sizeX, int sizeY)
    {
      Gray64ComplexFloatPixel** in2 = (Gray64ComplexFloatPixel**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        Gray64ComplexFloatPixel* pIn1 = in1[y];
        Gray64ComplexFloatPixel* pIn2 = in2[y];
        Gray64ComplexFloatPixel* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          Gray64ComplexFloatPixel a = pIn1[x];
          Gray64ComplexFloatPixel b = pIn2[x];
          pOut[x] = a + b;
        }
      }
    }

    /// <summary>
    /// Subtraction keeps the sign in int: 10 - 20 reaches Norm as -10, so how a negative difference
    /// is stored is left to Norm.
    /// </summary>
    private unsafe void SubByte(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      byte** in2 = (byte**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        byte* pIn1 = in1[y];
        byte* pIn2 = in2[y];
        byte* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          // The first input is the minuend, so swapping the two inputs negates every difference
          // handed to Norm.
          Norm(pOut + x, a - b);
        }
      }
    }

    private unsafe void SubByteRgb(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      SubByte(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// As SubByte for 16-bit samples; the int difference ranges from -65535 to 65535.
    /// </summary>
    private unsafe void SubWord(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      ushort** in2 = (ushort**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        ushort* pIn1 = in1[y];
        ushort* pIn2 = in2[y];
        ushort* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, a - b);
        }
      }
    }

    private unsafe void SubWordRgb(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      SubWord(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Float differences are written as they are, negatives included, since float samples can hold
    /// either sign.
    /// </summary>
    private unsafe void SubFloat(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      float** in2 = (float**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        float* pIn1 = in1[y];
        float* pIn2 = in2[y];
        float* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          float a = pIn1[x];
          float b = pIn2[x];
          pOut[x] = a - b;
        }
      }
    }

    private unsafe void SubFloatBGR(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      SubFloat(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Complex subtraction through the pixel type's operator, first input minus second, stored
    /// without normalization.
    /// </summary>
    private unsafe void SubComplex(Gray64ComplexFloatPixel** in1, Image2dData inpData2, Gray64ComplexFloatPixel** outLines, int sizeX, int sizeY)
    {
      Gray64ComplexFloatPixel** in2 = (Gray64ComplexFloatPixel**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        Gray64ComplexFloatPixel* pIn1 = in1[y];
        Gray64ComplexFloatPixel* pIn2 = in2[y];
        Gray64ComplexFloatPixel* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          Gray64ComplexFloatPixel a = pIn1[x];
          Gray64ComplexFloatPixel b = pIn2[x];
          pOut[x] = a - b;
        }
      }
    }

    /// <summary>
    /// The product is formed in int: for bytes at most 255 * 255 = 65025, which is passed to Norm
    /// whole.
    /// </summary>
    private unsafe void MulByte(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      byte** in2 = (byte**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        byte* pIn1 = in1[y];
        byte* pIn2 = in2[y];
        byte* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, a * b);
        }
      }
    }

    private unsafe void MulByteRgb(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MulByte(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Word samples are multiplied in int arithmetic, as in MulByte, and the product goes to Norm.
    /// </summary>
    private unsafe void MulWord(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      ushort** in2 = (ushort**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        ushort* pIn1 = in1[y];
        ushort* pIn2 = in2[y];
        ushort* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, a * b);
        }
      }
    }

    private unsafe void MulWordRgb(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MulWord(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Float products are stored without normalization; 0.5 * 0.5 gives 0.25, so multiplying two
    /// images in the 0 to 1 range keeps the result in that range.
    /// </summary>
    private unsafe void MulFloat(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      float** in2 = (float**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        float* pIn1 = in1[y];
        float* pIn2 = in2[y];
        float* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          float a = pIn1[x];
          float b = pIn2[x];
          pOut[x] = a * b;
        }
      }
    }

    private unsafe void MulFloatBGR(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MulFloat(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Uses the pixel type's complex multiplication operator; nothing is normalized.
    /// </summary>
    private unsafe void MulComplex(Gray64ComplexFloatPixel** in1, Image2dData inpData2, Gray64ComplexFloatPixel** outLines, int sizeX, int sizeY)
    {
      Gray64ComplexFloatPixel** in2 = (Gray64ComplexFloatPixel**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        Gray64ComplexFloatPixel* pIn1 = in1[y];
        Gray64ComplexFloatPixel* pIn2 = in2[y];
        Gray64ComplexFloatPixel* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          Gray64ComplexFloatPixel a = pIn1[x];
          Gray64ComplexFloatPixel b = pIn2[x];
          pOut[x] = a * b;
        }
      }
    }

    /// <summary>
    /// Division runs in float so fractions survive to Norm: 3 / 2 gives 1.5, where integer division
    /// would give 1.
    /// </summary>
    private unsafe void DivByte(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      byte** in2 = (byte**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        byte* pIn1 = in1[y];
        byte* pIn2 = in2[y];
        byte* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          // A zero divisor yields 0 instead of the infinity or NaN the float division would
          // produce; 0 / 0 therefore also gives 0.
          Norm(pOut + x, b == 0 ? 0f : (float)a / b);
        }
      }
    }

    private unsafe void DivByteRgb(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      DivByte(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Same as DivByte for 16-bit samples, so a ratio such as 1000 / 3 reaches Norm as about
    /// 333.33.
    /// </summary>
    private unsafe void DivWord(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      ushort** in2 = (ushort**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        ushort* pIn1 = in1[y];
        ushort* pIn2 = in2[y];
        ushort* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, b == 0 ? 0f : (float)a / b);
        }
      }
    }

    private unsafe void DivWordRgb(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      DivWord(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Float division also maps a zero divisor to 0; the test b == 0 is true for negative zero as
    /// well, so a -0 divisor is caught too.
    /// </summary>
    private unsafe void DivFloat(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      float** in2 = (float**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        float* pIn1 = in1[y];
        float* pIn2 = in2[y];
        float* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          float a = pIn1[x];
          float b = pIn2[x];
          // Without the guard, 1 / 0 would store positive infinity and 0 / 0 NaN, and both would
          // spread through any later arithmetic on the image.
          pOut[x] = b == 0 ? 0f : a / b;
        }
      }
    }

    private unsafe void DivFloatBGR(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      DivFloat(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// A complex divisor counts as zero only when both parts are exactly 0; a tiny nonzero divisor
    /// is still divided and can give very large parts.
    /// </summary>
    private unsafe void DivComplex(Gray64ComplexFloatPixel** in1, Image2dData inpData2, Gray64ComplexFloatPixel** outLines, int sizeX, int sizeY)
    {
      Gray64ComplexFloatPixel** in2 = (Gray64ComplexFloatPixel**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        Gray64ComplexFloatPixel* pIn1 = in1[y];
        Gray64ComplexFloatPixel* pIn2 = in2[y];
        Gray64ComplexFloatPixel* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          Gray64ComplexFloatPixel a = pIn1[x];
          Gray64ComplexFloatPixel b = pIn2[x];
          pOut[x] = (b.Real == 0 && b.Imaginary == 0) ? new Gray64ComplexFloatPixel(0, 0) : a / b;
        }
      }
    }

    /// <summary>
    /// Combine forms the weighted sum a * arithFactor + b * arithFactor2 + arithOffset. With
    /// factors 0.5 and 0.5, offset 0 and samples 100 and 200, it gives 150, the mean of the two
    /// inputs.
    /// </summary>
    private unsafe void CombineByte(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      byte** in2 = (byte**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        byte* pIn1 = in1[y];
        byte* pIn2 = in2[y];
        byte* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          // The expression's type follows the types of arithFactor, arithFactor2 and arithOffset,
          // and that type selects which Norm overload receives it.
          Norm(pOut + x, a * arithFactor + b * arithFactor2 + arithOffset);
        }
      }
    }

    private unsafe void CombineByteRgb(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      CombineByte(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// As CombineByte on 16-bit samples; with arithFactor 1, arithFactor2 -1 and arithOffset 32768
    /// it gives a difference moved to the middle of the word range, so 1000 and 3000 give 30768.
    /// </summary>
    private unsafe void CombineWord(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      ushort** in2 = (ushort**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        ushort* pIn1 = in1[y];
        ushort* pIn2 = in2[y];
        ushort* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, a * arithFactor + b * arithFactor2 + arithOffset);
        }
      }
    }

    private unsafe void CombineWordRgb(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      CombineWord(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// The float weighted sum is stored directly; for example 2 * 0.2 + 0.5 * 0.4 + 0.1 gives 0.7.
    /// </summary>
    private unsafe void CombineFloat(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      float** in2 = (float**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        float* pIn1 = in1[y];
        float* pIn2 = in2[y];
        float* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          float a = pIn1[x];
          float b = pIn2[x];
          pOut[x] = a * arithFactor + b * arithFactor2 + arithOffset;
        }
      }
    }

    private unsafe void CombineFloatBGR(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      CombineFloat(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Both parts of each complex value are scaled by the same factors, but arithOffset is added to
    /// the real part alone, shifting values along the real axis. For example a = 1 + 2i, b = 3i,
    /// factors 1 and 1, offset 5 give 6 + 5i.
    /// </summary>
    private unsafe void CombineComplex(Gray64ComplexFloatPixel** in1, Image2dData inpData2, Gray64ComplexFloatPixel** outLines, int sizeX, int sizeY)
    {
      Gray64ComplexFloatPixel** in2 = (Gray64ComplexFloatPixel**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        Gray64ComplexFloatPixel* pIn1 = in1[y];
        Gray64ComplexFloatPixel* pIn2 = in2[y];
        Gray64ComplexFloatPixel* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          Gray64ComplexFloatPixel a = pIn1[x];
          Gray64ComplexFloatPixel b = pIn2[x];
          pOut[x] = new Gray64ComplexFloatPixel(a.Real * arithFactor + b.Real * arithFactor2 + arithOffset, a.Imaginary * arithFactor + b.Imaginary * arithFactor2);
        }
      }
    }

    /// <summary>
    /// Per-sample minimum. For colour lines each channel is compared on its own, so the result can
    /// mix channels from both inputs: (10, 200, 50) and (30, 100, 40) give (10, 100, 40).
    /// </summary>
    private unsafe void MinByte(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      byte** in2 = (byte**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        byte* pIn1 = in1[y];
        byte* pIn2 = in2[y];
        byte* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          // The minimum still passes through Norm like every other integer result, so the chosen
          // normalization applies to it as well.
          Norm(pOut + x, Math.Min(a, b));
        }
      }
    }

    private unsafe void MinByteRgb(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MinByte(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// As MinByte for 16-bit samples, widened to int before the comparison.
    /// </summary>
    private unsafe void MinWord(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      ushort** in2 = (ushort**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        ushort* pIn1 = in1[y];
        ushort* pIn2 = in2[y];
        ushort* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, Math.Min(a, b));
        }
      }
    }

    private unsafe void MinWordRgb(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MinWord(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Math.Min on floats returns NaN when either operand is NaN, so a NaN in one input carries
    /// into the output.
    /// </summary>
    private unsafe void MinFloat(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      float** in2 = (float**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        float* pIn1 = in1[y];
        float* pIn2 = in2[y];
        float* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          float a = pIn1[x];
          float b = pIn2[x];
          pOut[x] = Math.Min(a, b);
        }
      }
    }

    private unsafe void MinFloatBGR(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MinFloat(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Complex values have no natural order, so the value with the smaller magnitude is kept whole
    /// rather than part by part. On equal magnitudes the first input wins: a = 3 + 4i and b = 5
    /// both have squared magnitude 25, and a is chosen.
    /// </summary>
    private unsafe void MinComplex(Gray64ComplexFloatPixel** in1, Image2dData inpData2, Gray64ComplexFloatPixel** outLines, int sizeX, int sizeY)
    {
      Gray64ComplexFloatPixel** in2 = (Gray64ComplexFloatPixel**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        Gray64ComplexFloatPixel* pIn1 = in1[y];
        Gray64ComplexFloatPixel* pIn2 = in2[y];
        Gray64ComplexFloatPixel* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          Gray64ComplexFloatPixel a = pIn1[x];
          Gray64ComplexFloatPixel b = pIn2[x];
          pOut[x] = Magnitude2(a) <= Magnitude2(b) ? a : b;
        }
      }
    }

    /// <summary>
    /// Per-sample maximum mirroring MinByte; colour channels are again compared one by one, so a
    /// pixel's channels may come from different inputs.
    /// </summary>
    private unsafe void MaxByte(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      byte** in2 = (byte**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        byte* pIn1 = in1[y];
        byte* pIn2 = in2[y];
        byte* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, Math.Max(a, b));
        }
      }
    }

    private unsafe void MaxByteRgb(byte** in1, Image2dData inpData2, byte** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MaxByte(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// As MaxByte for 16-bit samples; the larger of the two values is passed to Norm.
    /// </summary>
    private unsafe void MaxWord(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      ushort** in2 = (ushort**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        ushort* pIn1 = in1[y];
        ushort* pIn2 = in2[y];
        ushort* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          int a = pIn1[x];
          int b = pIn2[x];
          Norm(pOut + x, Math.Max(a, b));
        }
      }
    }

    private unsafe void MaxWordRgb(ushort** in1, Image2dData inpData2, ushort** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MaxWord(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Math.Max also propagates a NaN from either input for float samples.
    /// </summary>
    private unsafe void MaxFloat(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      float** in2 = (float**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        float* pIn1 = in1[y];
        float* pIn2 = in2[y];
        float* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          float a = pIn1[x];
          float b = pIn2[x];
          pOut[x] = Math.Max(a, b);
        }
      }
    }

    private unsafe void MaxFloatBGR(float** in1, Image2dData inpData2, float** outLines, int sizeX, int sizeY)
    {
      // Every channel of a pixel is a value of its own: three values a pixel.
      MaxFloat(in1, inpData2, outLines, sizeX * 3, sizeY);
    }

    /// <summary>
    /// Keeps the value of larger magnitude. Because the test is &gt;=, ties again go to the first
    /// input, so a = 3 + 4i and b = -5 yield a here as they do in MinComplex.
    /// </summary>
    private unsafe void MaxComplex(Gray64ComplexFloatPixel** in1, Image2dData inpData2, Gray64ComplexFloatPixel** outLines, int sizeX, int sizeY)
    {
      Gray64ComplexFloatPixel** in2 = (Gray64ComplexFloatPixel**)inpData2.dataLines;
      int count = sizeX;
      for (int y = 0; y < sizeY; y++)
      {
        Gray64ComplexFloatPixel* pIn1 = in1[y];
        Gray64ComplexFloatPixel* pIn2 = in2[y];
        Gray64ComplexFloatPixel* pOut = outLines[y];
        for (int x = 0; x < count; x++)
        {
          Gray64ComplexFloatPixel a = pIn1[x];
          Gray64ComplexFloatPixel b = pIn2[x];
          pOut[x] = Magnitude2(a) >= Magnitude2(b) ? a : b;
        }
      }
    }
  }
}
