/*
 * Runs the arithmetic of generalized cross-validation on locked pixel buffers, with one primitive
 * for 2D tiles and one for 3D blocks. The GCV function builds a new primitive for every tile, with
 * Pass, RegValue, DftScale, Regularization and TFIsPolar already set, so ExecuteCore only branches
 * on Pass. The passes before the last one write a complex result through
 * GCVOperations.CalculateGCVComplex2d or 3d, and each pass uses its own regularization choice. The
 * last pass writes no image. It leaves three values in SumA, SumB and SumC, and the caller adds
 * these up across all tiles.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Ipp;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
  /// <summary>
  /// Implements the GCV
  /// </summary>
  internal partial class GCV2d : ImageProcessingPrimitive3dTransformTo2d3x2dIn1x2dOut
  {
    #region Ctor

    /// <summary>
    /// The function passes the 2D slice of its own margin here.
    /// </summary>
    public GCV2d( Image2dBorder border )
      : base( border )
    {
      // CalculateGCV also requires Gray32float for its output image.
      OutputPixelType = PixelType.Gray32Float; // default is double
    }

    #endregion // Ctor

    #region ImageProcessingPrimitive overrides

    /// <summary>
    /// Execute the GCV
    /// </summary>
    protected override void ExecuteCore()
    {
      // Pass 3 runs inside every functional evaluation, and there the output image is null. That
      // is why only the three sums are produced and no output buffer is locked.
      if ( Pass == 3 ) // regularization threshold detection
      {
        // All three locks stay held for the whole SumElementsGCV call, because that call reads the
        // raw data buffers.
        using ( ImageDataLock psfLockIn = new ImageDataLock( Image2d0 ) )
        using ( ImageDataLock psfLockOut = new ImageDataLock( Image2d1 ) )
        using ( ImageDataLock tfLock = new ImageDataLock( Image2d2 ) )
        {
          // Element count of one tile. For example, 512 x 256 gives 131072. The product is formed
          // in int and then cast to uint.
          uint elements = (uint)( Image2d0.SizeX * Image2d0.SizeY );

          // Locals receive the sums by ref, because properties cannot be passed by ref.
          double localSumA = 0.0;
          double localSumB = 0.0;
          double localSumC = 0.0;
          unsafe
          {
            // The last height argument is 0 for a polar transfer function and the buffer height
            // otherwise. The other passes use the same switch.
            GCVOperations.SumElementsGCV( Image2d0.PixelType, psfLockIn.DataBuffer, Image2d1.LutOffsetBytes, psfLockOut.DataBuffer, Image2d2.LutOffsetBytes, tfLock.DataBuffer, Image2d0.LutOffsetBytes, elements, TFIsPolar ? 0 : Image2d0.BufferHeight, ref localSumA, ref localSumB, ref localSumC, this.ProcessingKind );
          }
          // Kept on the primitive so that GCV.Execute2d can read the sums after Execute returns
          // and add them to its totals under a lock.
          SumA = (double)localSumA;
          SumB = (double)localSumB;
          SumC = (double)localSumC;
        }
      }
      else
      {
        // Evaluate the functional
        // check
        ProcessingTypeHelper.CheckPixelType( Image2d0.PixelType );

        // Passes 1 and 2 write a tile into OutputImage2d. Execute2d initializes that image to the
        // tile output size before it calls Execute.
        using ( ImageDataLock lockData = new ImageDataLock( Image2d0 ) )
        using ( ImageDataLock lockData2 = new ImageDataLock( Image2d1 ) )
        using ( ImageDataLock lockDataOut = new ImageDataLock( OutputImage2d ) )
        {
          // The output type argument comes from the second input image, not from OutputImage2d.
          PixelType outType = Image2d1.PixelType;

          unsafe
          {
            // Ha complex
            if ( Pass == 1 )
            {
              // Pass 1 uses the Regularization chosen on the function and passes the origins of
              // the tile's input and output rectangles. The input type is always given as
              // Complex32float, whatever the pixel type of Image2d0.
              GCVOperations.CalculateGCVComplex2d( PixelType.Gray64ComplexFloat, outType, lockData.DataBuffer, Image2d0.LutOffsetBytes, lockData2.DataBuffer, Image2d1.LutOffsetBytes, lockDataOut.DataBuffer, OutputImage2d.LutOffsetBytes, (uint)OutputImage2d.SizeX, Image2d0.BufferHeight, TFIsPolar ? 0 : Image2d0.BufferHeight, RegValue, this.ProcessingKind, this.Regularization, new Gray64ComplexFloatPixel( DftScale ), TileContext.InputRect.X, TileContext.InputRect.Y, TileContext.OutputRect.X, TileContext.OutputRect.Y );
            }
            else if ( Pass == 2 )
            {
              // Pass 2 differs from pass 1 only in using ZeroOrder, whatever mode is configured.
              GCVOperations.CalculateGCVComplex2d( PixelType.Gray64ComplexFloat, outType, lockData.DataBuffer, Image2d0.LutOffsetBytes, lockData2.DataBuffer, Image2d1.LutOffsetBytes, lockDataOut.DataBuffer, OutputImage2d.LutOffsetBytes, (uint)OutputImage2d.SizeX, Image2d0.BufferHeight, TFIsPolar ? 0 : Image2d0.BufferHeight, RegValue, this.ProcessingKind, Zenlelio.Micro.Processing.Primitives.Regularization.ZeroOrder, new Gray64ComplexFloatPixel( DftScale ), TileContext.InputRect.X, TileContext.InputRect.Y, TileContext.OutputRect.X, TileContext.OutputRect.Y );
            }
          }
        }
      }
    }

    /// <summary>
    /// Prepares the execution of the GCV
    /// </summary>
    /// <param name="tileContext">Provides a tile context</param>
    protected override bool PreExecuteCore( TileContext tileContext )
    {
      // Nothing is prepared per tile. Returning true lets execution go on.
      return true;
    }

    #endregion // ImageProcessingPrimitive overrides

    #region Public methods

    /// <summary>
    /// Calculates the GCV functional
    /// </summary>
    /// <param name="regParameter">The regularization parameter</param>
    /// <param name="image">Image</param>
    /// <param name="transferFunction">Transfer function</param>
    /// <param name="outputImage">Output image</param>
    /// <param name="kind">Processing kind</param>
    public void CalculateGCV( double regParameter, Image2d image, Image2d transferFunction, Image2d outputImage, Gray64ComplexFloatPixel gcvScale, FourierTransformMode kind )
    {
      // Both checks run before any buffer is locked. The output image must be Gray32float.
      ProcessingTypeHelper.CheckPixelType( image.PixelType );
      ProcessingTypeHelper.CheckPixelType( outputImage.PixelType, new PixelType[] { PixelType.Gray32Float } );

      // ProcessingKind is stored on the primitive and stays set after this call returns.
      ProcessingKind = kind;

      using ( ImageDataLock lockData = new ImageDataLock( image ) )
      using ( ImageDataLock lockData2 = new ImageDataLock( transferFunction ) )
      using ( ImageDataLock lockDataOut = new ImageDataLock( outputImage ) )
      {
        // Unlike the pass-driven path, this call uses the caller's parameter and scale and the
        // images' own pixel types, and it passes no tile offsets.
        unsafe
        {
          // Ha complex
          GCVOperations.CalculateGCVComplex2d( image.PixelType, outputImage.PixelType, lockData.DataBuffer, image.LutOffsetBytes, lockData2.DataBuffer, transferFunction.LutOffsetBytes, lockDataOut.DataBuffer, outputImage.LutOffsetBytes, (uint)outputImage.SizeX, image.BufferHeight, TFIsPolar ? 0 : image.BufferHeight, regParameter, this.ProcessingKind, this.Regularization, gcvScale );
        }
      }
    }

    #endregion // Public methods
  }

  /// <summary>
  /// Implements the GCV 3d
  /// </summary>
  internal partial class GCV3d : ImageProcessingPrimitive3d1In1Out
  {
    #region Ctor

    /// <summary>
    /// Receives the full 3D margin of the function.
    /// </summary>
    public GCV3d( Image3dBorder border )
      : base( border )
    {
      OutputPixelType = PixelType.Gray32Float; // default is double      
    }

    #endregion // Ctor

    #region ImageProcessingPrimitive overrides

    /// <summary>
    /// Execute the GCV
    /// </summary>
    protected override void ExecuteCore()
    {
      // In 3D the summing pass is number 4, because the function runs three transform passes
      // first.
      if ( Pass == 4 ) // regularization threshold detection
      {
        using ( ImageDataLock psfLockIn = new ImageDataLock( Image3d0 ) )
        using ( ImageDataLock psfLockOut = new ImageDataLock( Image3d1 ) )
        using ( ImageDataLock tfLock = new ImageDataLock( Image3d2 ) )
        {
          // X*Y is computed in int and widened before the ulong multiplication by Z. For example,
          // 256 x 256 x 64 gives 4194304.
          ulong elements = (ulong)( Image3d0.SizeX * Image3d0.SizeY ) * (ulong)Image3d0.SizeZ;

          double localSumA = 0.0;
          double localSumB = 0.0;
          double localSumC = 0.0;
          unsafe
          {
            // Besides the buffer height, a second value, BufferHeight times SizeZ, is passed. Both
            // become 0 for a polar transfer function.
            GCVOperations.SumElementsGCV( Image3d0.PixelType, psfLockIn.DataBuffer, Image3d1.LutOffsetBytes, psfLockOut.DataBuffer, Image3d2.LutOffsetBytes, tfLock.DataBuffer, Image3d0.LutOffsetBytes, elements, ( TFIsPolar ) ? 0 : Image3d0.BufferHeight, ( TFIsPolar ) ? 0 : Image3d0.BufferHeight * Image3d0.SizeZ, ref localSumA, ref localSumB, ref localSumC, this.ProcessingKind );
          }
          // Read by GCV.Execute3d after Execute returns.
          SumA = (double)localSumA;
          SumB = (double)localSumB;
          SumC = (double)localSumC;
        }
      }
      else
      {
        // Evaluate the functional
        // check
        ProcessingTypeHelper.CheckPixelType( Image3d0.PixelType );

        // Passes 1 to 3 write into OutputImage3d, which Execute3d has sized to the block output
        // box.
        using ( ImageDataLock lockData = new ImageDataLock( Image3d0 ) )
        using ( ImageDataLock lockData2 = new ImageDataLock( Image3d1 ) )
        using ( ImageDataLock lockDataOut = new ImageDataLock( OutputImage3d ) )
        {
          PixelType outType = Image3d1.PixelType;

          unsafe
          {
            // Ha complex
            if ( Pass == 1 )
            {
              // Pass 1 uses the configured regularization and passes the X, Y and Z origins of the
              // block's input and output boxes.
              GCVOperations.CalculateGCVComplex3d( PixelType.Gray64ComplexFloat, outType, lockData.DataBuffer, Image3d0.LutOffsetBytes, lockData2.DataBuffer, Image3d1.LutOffsetBytes, lockDataOut.DataBuffer, OutputImage3d.LutOffsetBytes, (uint)OutputImage3d.SizeX, Image3d0.BufferHeight, TFIsPolar ? 0 : Image3d0.BufferHeight, TFIsPolar ? 0 : Image3d0.BufferHeight * OutputImage3d.SizeZ, RegValue, ProcessingKind, this.Regularization, new Gray64ComplexFloatPixel( DftScale ), BlockContext.InputBox.X, BlockContext.InputBox.Y, BlockContext.InputBox.Z, BlockContext.OutputBox.X, BlockContext.OutputBox.Y, BlockContext.OutputBox.Z );
            }
            else if ( Pass == 2 )
            {
              // Pass 2 always uses ZeroOrder.
              GCVOperations.CalculateGCVComplex3d( PixelType.Gray64ComplexFloat, outType, lockData.DataBuffer, Image3d0.LutOffsetBytes, lockData2.DataBuffer, Image3d1.LutOffsetBytes, lockDataOut.DataBuffer, OutputImage3d.LutOffsetBytes, (uint)OutputImage3d.SizeX, Image3d0.BufferHeight, TFIsPolar ? 0 : Image3d0.BufferHeight, TFIsPolar ? 0 : Image3d0.BufferHeight * OutputImage3d.SizeZ, RegValue, ProcessingKind, Zenlelio.Micro.Processing.Primitives.Regularization.ZeroOrder, new Gray64ComplexFloatPixel( DftScale ), BlockContext.InputBox.X, BlockContext.InputBox.Y, BlockContext.InputBox.Z, BlockContext.OutputBox.X, BlockContext.OutputBox.Y, BlockContext.OutputBox.Z );
            }
            else if ( Pass == 3 )
            {
              // Pass 3 always uses FirstOrder. This extra pass is why the summing pass is number 4
              // in 3D.
              GCVOperations.CalculateGCVComplex3d( PixelType.Gray64ComplexFloat, outType, lockData.DataBuffer, Image3d0.LutOffsetBytes, lockData2.DataBuffer, Image3d1.LutOffsetBytes, lockDataOut.DataBuffer, OutputImage3d.LutOffsetBytes, (uint)OutputImage3d.SizeX, Image3d0.BufferHeight, TFIsPolar ? 0 : Image3d0.BufferHeight, TFIsPolar ? 0 : Image3d0.BufferHeight * OutputImage3d.SizeZ, RegValue, ProcessingKind, Zenlelio.Micro.Processing.Primitives.Regularization.FirstOrder, new Gray64ComplexFloatPixel( DftScale ), BlockContext.InputBox.X, BlockContext.InputBox.Y, BlockContext.InputBox.Z, BlockContext.OutputBox.X, BlockContext.OutputBox.Y, BlockContext.OutputBox.Z );

            }
          }
        }
      }
    }

    /// <summary>
    /// Prepares the execution of the GCV
    /// </summary>
    /// <param name="blockContext">Provides a tile context</param>
    protected override bool PreExecuteCore( CyriTix.Primitives.BlockContext blockContext )
    {
      // Nothing is prepared per block.
      return true;
    }

    #endregion // ImageProcessingPrimitive overrides

    #region Public methods

    /// <summary>
    /// Calculates the GCV functional
    /// </summary>
    /// <param name="regParameter">The regularization parameter</param>
    /// <param name="image">Image</param>
    /// <param name="transferFunction">Transfer function</param>
    /// <param name="outputImage">Output image</param>
    /// <param name="kind">Processing kind</param>
    public void CalculateGCV( double regParameter, Image3d image, Image3d transferFunction, Image3d outputImage, Gray64ComplexFloatPixel gcvScale, FourierTransformMode kind )
    {
      // Both checks run before locking. The output must be Gray32float.
      ProcessingTypeHelper.CheckPixelType( image.PixelType );
      ProcessingTypeHelper.CheckPixelType( outputImage.PixelType, new PixelType[] { PixelType.Gray32Float } );

      ProcessingKind = kind;

      using ( ImageDataLock lockData = new ImageDataLock( image ) )
      using ( ImageDataLock lockData2 = new ImageDataLock( transferFunction ) )
      using ( ImageDataLock lockDataOut = new ImageDataLock( outputImage ) )
      {
        // Same as the 2D method, but it adds BufferHeight times SizeZ and passes no block offsets.
        unsafe
        {
          // Ha complex
          GCVOperations.CalculateGCVComplex3d( image.PixelType, outputImage.PixelType, lockData.DataBuffer, image.LutOffsetBytes, lockData2.DataBuffer, transferFunction.LutOffsetBytes, lockDataOut.DataBuffer, outputImage.LutOffsetBytes, (uint)outputImage.SizeX, image.BufferHeight, TFIsPolar ? 0 : image.BufferHeight, TFIsPolar ? 0 : image.BufferHeight * image.SizeZ, regParameter, ProcessingKind, this.Regularization, gcvScale );
        }

      }
    }

    #endregion // Public methods
  }
}
