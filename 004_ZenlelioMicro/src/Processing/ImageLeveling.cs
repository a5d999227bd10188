/*
 * Adjusts image levels with a lookup table. The table is built from black and white points, a
 * gamma exponent and an output range, and ApplyLookUpTable2d applies it. All parameters except
 * gamma are stored as integers in thousandths (0..1000), and Execute2d scales them to 0..1.
 * DoCalculationOfLut then fills one table sized to the pixel type's component value count. The
 * output first receives a copy of the input and is then rewritten in place, one stripe tile at a
 * time, using the same table for gray, red, green and blue.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
  // this function uses Zenlelio.Micro.Processing.Primitives.ApplyLookUpTable2d

  [ImageProcessing(CanExecuteAsync = true, CanProcessInPlace = true, CanProcessOxyz = true, CanProcessRois = true, CanUseDirtyHandling = false, SupportedImageTypes = SupportedImageTypes.IImage, CanProcessMultiBlockImages = false)]
  [Function("ImageLeveling", "Changes the brightness, contrast and gamma of an image taking gamma, start and end plus output range as parameters.")]
  public class ImageLeveling : ImageProcessingFunction1In1Out
  {
    #region Constructor

    /// <summary>
    /// Processing runs in stripe tiles, and the metadata ranges of 0..1000 match the thousandths
    /// scale that Execute2d divides by.
    /// </summary>
    public ImageLeveling()
    {
      CanProcessInplace = true;
      UseTiling = true;
      TileMode = Image2dTileMode.Stripes;
      // Add properties to metadata
      Metadata.Add(new FunctionPropertyMetadata("BlackValue", new RangeMetadata(0, 1000, 1), 0, ShowAllMode.ShowNever));
      Metadata.Add(new FunctionPropertyMetadata("WhiteValue", new RangeMetadata(0, 1000, 1), 1000, ShowAllMode.ShowNever));
      Metadata.Add(new FunctionPropertyMetadata("InputGamma", new RangeMetadata(0.05, 10, 0.05, 0.2), 1.0, ShowAllMode.ShowNever));
      Metadata.Add(new FunctionPropertyMetadata("OutRangeMin", new RangeMetadata(0, 1000, 1), 0, ShowAllMode.ShowNever));
      Metadata.Add(new FunctionPropertyMetadata("OutRangeMax", new RangeMetadata(0, 1000, 1), 1000, ShowAllMode.ShowNever));

    }

    #endregion

    #region Properties

    private Int32 blackValue = 0;
    [FunctionProperty()]
    public Int32 BlackValue
    {
      get { return blackValue; }
      set { blackValue = value; }
    }

    private Int32 whiteValue = 1000;
    [FunctionProperty()]
    public Int32 WhiteValue
    {
      get { return whiteValue; }
      set { whiteValue = value; }
    }

    private Int32 outRangeMin = 0;
    [FunctionProperty()]
    public Int32 OutRangeMin
    {
      get { return outRangeMin; }
      set { outRangeMin = value; }
    }

    private Int32 outRangeMax = 1000;
    [FunctionProperty()]
    public Int32 OutRangeMax
    {
      get { return outRangeMax; }
      set { outRangeMax = value; }
    }

    private Double inputGamma = 1.0;
    [FunctionProperty()]
    public Double InputGamma
    {
      get { return inputGamma; }
      set { inputGamma = value; }
    }

    #endregion

    #region Methods

    public override Boolean SupportsInputPixelType(PixelType pixelType)
    {
      return new ApplyLookUpTable2d().SupportsInputPixelType(pixelType);
    }

    #endregion

    #region Execute

    protected override void Execute2d(Image2d input2D, Image2d output2D, TileContext tileContext)
    {
      // The copy is needed because the lookup primitive below reads from and writes to output2D.
      // Without it, the output would not start from the input pixels.
      output2D.InitializeFrom(input2D, Image2dInitializeModes.CopyContent);
      var componentValueCount = input2D.PixelType.GetComponentValueCount();
      var lut = new ushort[componentValueCount];

      // Example: BlackValue 100 and WhiteValue 900 become start 0.1 and end 0.9.
      DoCalculationOfLut(blackValue * 0.001, whiteValue * 0.001, inputGamma, outRangeMin * 0.001, outRangeMax * 0.001, lut);

      ApplyLookUpTable2d primitive = new ApplyLookUpTable2d{ExecuteSite = this.ExecuteSite, Input = output2D };
      
      primitive.RedLookUpTable.Table = lut;
      primitive.GreenLookUpTable.Table = lut;
      primitive.GrayLookUpTable.Table = lut;
      primitive.BlueLookUpTable.Table = lut;

      primitive.Execute(output2D);
      primitive.ExecuteSite = null;
    }

    private static void DoCalculationOfLut(Double start, Double end, Double gamma, Double outmin, Double outmax, UInt16[] lut)
    {
      var lutLength = lut.Length;
      var lutLengthM1 = lutLength - 1;

      var scaleFactor = 1 / (end - start);
      var xOffset = start * -scaleFactor;
      var outmaxm = outmax * lutLengthM1;
      var outminm = outmin * lutLengthM1;
      var outScale = outmaxm - outminm;
      var useGamma = Math.Abs(gamma - 1) > 0.000001;

      // Example with 1000 entries, start 0.1, end 0.9, gamma 1 and output 0..1: scaleFactor is
      // 1.25 and xOffset is -0.125, so entry 500 maps to about 0.5006. Then 0.5006 × 999 ≈ 500.1,
      // which rounds to 500.
      for (Int32 i = 0; i < lutLength; i++)
      {
        var x = end != start ? i * scaleFactor / lutLengthM1 + xOffset : (i >= start * lutLengthM1 ? 1.0 : 0.0);
        // Clipping to 0..1 sends inputs below the black point to the output minimum and inputs
        // above the white point to the output maximum. It also keeps Math.Pow away from negative
        // bases.
        x = IpMath.Clip(x, 1, 0);

        if (useGamma)
        {
          x = Math.Pow(x, gamma);
        }

        x = x * outScale + outminm;
        lut[i] = (ushort)(x + 0.5);
      }
    }

    #endregion
  }
}
