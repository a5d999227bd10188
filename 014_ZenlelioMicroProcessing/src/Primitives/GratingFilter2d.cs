/*
 * Suppresses the grating harmonics in one image by Fourier filtering. ExecuteImage2d enlarges the
 * image with a mean-padded border and runs a real-to-complex transform. It then applies the filter
 * profiles from GetFilterArray in the Fourier domain, transforms back and copies the interior into
 * the output. For each harmonic selected in the component bits, GetFilterArray builds an x and a y
 * profile through MakeFilter, which projects the harmonic's frequency onto the axes and places
 * raised-cosine bumps with FilterA. One GratingFilter2d object runs both the forward transform and
 * the filtering pass.
 */
using System;
using System.Linq;
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using CyriTix.Primitives;
using CyriTix;

namespace Zenlelio.Micro.Processing.Primitives
{
	/// <summary>
	/// Fourier filter image processing primitive
	/// </summary>
	public partial class GratingFilter2d : Zenlelio.Micro.Processing.Primitives.FFT2d
  {
    /// <summary>
    /// Number of component bits read: bit i selects harmonic i + 1, which is filtered at basePeriod
    /// / (i + 1).
    /// </summary>
    private const int MaxComponents = 8;

    //************************************************************************
    #region Construction

    public GratingFilter2d(Image2dBorder margin)
      : base(margin)
    {

    }

    #endregion

    // ***********************************************************************
    #region properties

	/// <summary>
	/// Gets or sets the filter array.
	/// </summary>
	/// <value>The filter array.</value>
    public float[][] FilterArray { get; set; }

	/// <summary>
	/// Gets or sets the filter components.
	/// </summary>
	/// <value>The filter components.</value>
    public FourierFilterComponents FilterComponents { get; set; }

    #endregion

    //************************************************************************
    #region implementation

    public static void ExecuteImage2d( Image2d inputImage2d, Image2d outputImage2d, FourierFilterComponents filterComponent, double filterSize, double gratingPeriod, double rotation)
    {
      Image2dBorder border = new Image2dBorder();

      // Border width per side is filterSize rounded half up and never negative; 4.6 gives 5, and a
      // negative size gives 0.
      int m = (int)Math.Max(0, filterSize + 0.5);

      int paddedWidth = inputImage2d.TotalWidth;
      int paddedHeight = inputImage2d.TotalHeight;
      
      int enlargedWidth = paddedWidth + 2 * m;
      int enlargedHeight = paddedHeight + 2 * m;

      // Both sizes are rounded up to a multiple of 4, so 1031 becomes 1032 and 1032 stays as it
      // is.
      enlargedWidth = (enlargedWidth + 3) & (~3);
      enlargedHeight = (enlargedHeight + 3) & (~3);

      // The extra pixels are split with the smaller half on the left and top; a width of 1021 with
      // m = 5 grows to 1031, then 1032, which gives Left 5 and Right 6.
      border.Left = Math.Max(0, (enlargedWidth - paddedWidth) / 2);
      border.Right = Math.Max(0, enlargedWidth - paddedWidth - border.Left);
      border.Top = Math.Max(0, (enlargedHeight - paddedHeight) / 2);
      border.Bottom = Math.Max(0, enlargedHeight - paddedHeight - border.Top);
			border.Mode = BorderMode.GrayMean;
      border.RelatedData = GetMeans(inputImage2d);


      using (Image2d workImage = new Image2d())
        using (Image2d workFourier = new Image2d())
        {
          workImage.InitializeFrom(inputImage2d, border, inputImage2d.PixelType);

          Int32Rect workRect = new Int32Rect(0, 0, workImage.TotalWidth, workImage.TotalHeight);
          Int32Rect borderRect = new Int32Rect(border.Left, border.Top, workImage.Width, workImage.Height);

          FillBorders.Execute(workImage.Data, workRect, borderRect);


          GratingFilter2d forwardFFT = new GratingFilter2d( border ); 
          forwardFFT.FilterComponents = filterComponent;
          forwardFFT.FilterArray = GetFilterArray(new SubsetBounds(enlargedWidth, enlargedHeight), rotation, filterSize, gratingPeriod, filterComponent);

          forwardFFT.TileContext = new TileContext(new Int32Rect());
          forwardFFT.Normalization = FTNormalization.None;
          forwardFFT.ProcessingDimension = ProcessingDimensions.X | ProcessingDimensions.XY;

          // A real-to-complex transform of a W x H image needs only W / 2 + 1 complex columns over
          // the full height; for the multiple-of-4 widths used here this equals NHP1 of the width
          // that GetFilterArray uses.
          int w = workImage.TotalWidth / 2 + 1;
          int h = workImage.TotalHeight;

          PixelType pt = PixelHelper.GetIsColor(inputImage2d.PixelType) ?
                 PixelType.Gray64ComplexFloat : PixelType.Gray64ComplexFloat;

          workFourier.Initialize(w, h, pt, Image2dBorder.Empty);

          Int32Rect workInputRect = new Int32Rect(0, 0, workImage.Width, workImage.Height);
          Int32Rect ftOutputrect = new Int32Rect(0, 0, w, h);
          forwardFFT.TileContext.InputBoundingRect = forwardFFT.TileContext.InputRect = workInputRect;
          forwardFFT.TileContext.OutputBoundingRect = forwardFFT.TileContext.OutputRect = ftOutputrect;

          // Forward pass: the real padded image becomes the half spectrum, tiled along one
          // dimension.
          forwardFFT.ProcessingKind = FourierTransformMode.RealToComplex;
          forwardFFT.TilingDimension = ProcessingDimensions.X;
          forwardFFT.Input = workImage;
          forwardFFT.Output = workFourier;

          forwardFFT.Execute();


          // Second pass on the same object filters workFourier in place, tiled in two dimensions;
          // it relies on the forward pass having filled workFourier.
          forwardFFT.TileContext.InputBoundingRect = forwardFFT.TileContext.InputRect = ftOutputrect;
          forwardFFT.TileContext.OutputBoundingRect = forwardFFT.TileContext.OutputRect = ftOutputrect;
          forwardFFT.ProcessingKind = FourierTransformMode.FilterFourierDomain;
          forwardFFT.TilingDimension = ProcessingDimensions.XY;
          forwardFFT.Input = workFourier;
          forwardFFT.Output = workFourier;

          forwardFFT.Execute();

          FFT2d inverseFFT = new FFT2d();
          inverseFFT.Normalization = FTNormalization.None;
          inverseFFT.ProcessingDimension = ProcessingDimensions.X | ProcessingDimensions.XY;
          inverseFFT.ProcessingKind = FourierTransformMode.ComplexToReal;
          inverseFFT.TilingDimension = ProcessingDimensions.X;
          inverseFFT.TileContext = new TileContext(new Int32Rect());
          

          workRect = new Int32Rect(0, 0, workImage.TotalWidth, workImage.TotalHeight);

          inverseFFT.TileContext.InputBoundingRect = inverseFFT.TileContext.InputRect = ftOutputrect;
          inverseFFT.TileContext.OutputBoundingRect = inverseFFT.TileContext.OutputRect = workRect;

		  inverseFFT.Input = workFourier;
          // workImage is re-initialized with the input size and the same border, so the inverse
          // result keeps the enlarged layout with the interior at (Left, Top).
          workImage.Initialize(inputImage2d.Width, inputImage2d.Height, inputImage2d.PixelType, border);
		      inverseFFT.Output = workImage;
          
          inverseFFT.Execute();
          
          outputImage2d.Initialize(inputImage2d.Width, inputImage2d.Height, inputImage2d.PixelType);

          Copy2d copier = new Copy2d();
          // Only the interior is copied back, which drops the padding added above.
          copier.ExecuteOnData(workImage.Data, outputImage2d.Data, 0, 0, outputImage2d.Width, outputImage2d.Height);
        }
    }

    /// <summary>
    /// Returns two flat arrays, x profiles then y profiles, each with MaxComponents rows; rows
    /// whose bit is clear stay zero. Example: components 3 with sizeX 1032 gives x rows of 2 * 517
    /// = 1034 floats for periods basePeriod and basePeriod / 2.
    /// </summary>
    public unsafe static float[][] GetFilterArray(SubsetBounds dftBounds, double angle, double fullWidthHalfMaximum, double basePeriod, FourierFilterComponents components)
    {
      int sizeX = dftBounds.SizeX;
      int sizeY = dftBounds.SizeY;

      int szRealX = NHP1(sizeX);
      int lineStrideX = 2 * szRealX;
      int lineStrideY = sizeY;

      float[] arFx = new float[lineStrideX * MaxComponents];
      float[] arFy = new float[lineStrideY * MaxComponents];

      for (int i = 0; i < MaxComponents; i++)
      {
        if ((((1 << i) & (int)components) != 0))
        {
          // fixed pins both arrays at the start of row i so that MakeFilter can write that row
          // through raw pointers.
          fixed (float* pFx = &arFx[i * lineStrideX], pFy = &arFy[i * lineStrideY])
          {
            MakeFilter(pFx, pFy, sizeX, sizeY, angle, basePeriod / (i + 1), fullWidthHalfMaximum);
          }
        }
      }

      return new float[][] { arFx, arFy };
    }

    /// <summary>
    /// Limits input to 8- and 16-bit grayscale only for a real-to-complex transform tiled along one
    /// dimension; other setups defer to FFT2d.
    /// </summary>
    public override bool SupportsInputPixelType(PixelType pixelType)
    {
      if ((((TilingDimension & ProcessingDimensions.X) != 0)
        && (ProcessingKind == FourierTransformMode.RealToComplex)))
      {
        return (pixelType == PixelType.Gray8) || (pixelType == PixelType.Gray16);
      }

      return base.SupportsInputPixelType(pixelType);
    }

    /// <summary>
    /// Half of n rounded up, plus one: 7 and 8 both give 5.
    /// </summary>
    private static  int NHP1(int n)
    {
      return ((n + n % 2) >> 1) + 1;
    }

    /// <summary>
    /// Raised-cosine bump over the open interval (0, 2π): 0 at both ends and outside, 1 at π.
    /// </summary>
    private static double CosineBurst(double x)
    {
      if ((x > 0) && (x < Math.PI * 2))
      {
        return 0.5 - 0.5 * Math.Cos(x);
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Adds two bumps centred at middlePoint + shift and middlePoint - shift. Each falls to 0.5 at
    /// FWHM / 2 samples from its centre and to zero at FWHM. The larger of that sum and the value
    /// already stored is kept. Example: size 10, shift 2 and FWHM 2 put the centres at 7.5 and 3.5.
    /// </summary>
    private static unsafe void FilterA(float* filterArray, int size, double fullWidthHalfMaximum, double shift)
    {
      double middlePoint = size * 0.5f + 0.5f;
      double sigma = Math.PI / fullWidthHalfMaximum;
      double left = shift + middlePoint;
      double right = -shift + middlePoint;

      for (int i = 0; i < (size); i++)
      {
        filterArray[i] = (float)Math.Max(filterArray[i], CosineBurst(sigma * (i - left) + Math.PI) + CosineBurst(sigma * (i - right) + Math.PI));
      }
    }

    private static unsafe void MakeFilter(float* pFx, float* pFy, int sizeX, int sizeY, double angle, double basePeriod, double fullWidthHalfMaximum)
    {
      // The angle is turned by -90 degrees and wrapped into [0, 360], so a rotation of 0 becomes
      // 270.
      angle -= 90.0;
      while (angle < 0) angle += 360.0;
      while (angle > 360) angle -= 360.0;

      // Grating cycles across each side, projected onto the axes: with sizeY 1032, period 20 and
      // angle 270, fy = 51.6 · sin 270° = -51.6, and fx is about 0.
      double fcountx = sizeX / basePeriod;
      double fcounty = sizeY / basePeriod;
      double fx = (fcountx) * Math.Cos(angle * (Math.PI / 180.0));
      double fy = (fcounty) * Math.Sin(angle * (Math.PI / 180.0));

      //there are two cases this depends on the period in x and y direction, we need to decide then 
      //on which component (x, y) the period matches better.

      if ((((angle > 45) && (angle < 135)) || ((angle > (180 + 45)) && (angle < (360 - 45)))))
      {
        // Angles strictly between 45 and 135 or between 225 and 315 degrees use FilterA on the y
        // profile, and the x profile gets FilterB, with fx negated above 225 degrees.
        FilterA(pFy, sizeY, fullWidthHalfMaximum, fy);
        FilterB(pFx, NHP1(sizeX) * 2, fullWidthHalfMaximum, angle > (180 + 45) ? -fx : fx);
      }
      else
      {
        // Otherwise FilterA takes the x profile over its full row of 2 * NHP1(sizeX) floats, and
        // the y offset is negated strictly between 135 and 225 degrees.
        FilterA(pFx, NHP1(sizeX) * 2, fullWidthHalfMaximum, fx);
        FilterB(pFy, sizeY, fullWidthHalfMaximum, angle > (90 + 45) && angle < (180 + 45) ? -fy : fy);
      }
    }

    #endregion

  }

}
