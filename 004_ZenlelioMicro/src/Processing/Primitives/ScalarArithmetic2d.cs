/*
 * Applies one selected Operation element by element to one or more equally sized 2D float images,
 * optionally combined with a scalar or an array of scalars, and either writes output images,
 * returns a scalar, or does both. Execute prepares the inputs: it converts the first input to a
 * supported float type if needed and every other input to the first one's type, checks sizes,
 * reinitializes outputs whose pixel type differs, locks all buffers and hands them to
 * ExecuteOnData or ExecuteOnComplexData. Those two build raw pointer arrays, and a switch routes
 * each Operation to a private static kernel that loops over a flat element count. Set Operation
 * and ScalarOperand before calling Execute, and read ScalarResult afterwards; temporary converted
 * inputs are disposed when Execute ends.
 */
using System;
using System.Collections.Generic;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives {
  /// <summary>
  /// The only instance state is the operand, the operation and the last result; all pixel work
  /// happens in static methods, which can also be called directly on locked Image2dData.
  /// </summary>
  public partial class ScalarArithmetic2d : ImageProcessingPrimitive2d {

    #region constants
    /// <summary>
    /// Threshold for the square root computed in SquareRootEpsilon: a root below it is replaced by
    /// the floor pair derived from VerySmall.
    /// </summary>
    private const float Eps = 1e-45f;
    private const float Small = .1f;
    /// <summary>
    /// Floor written to the second SquareRootEpsilon output, with its square root written to the
    /// first, wherever the computed value is non-positive or its root falls under Eps.
    /// </summary>
    private const float VerySmall = 1e-5f;
    #endregion

    #region properties

    #region scalar result

    /// <summary>
    /// Set only by Execute from the kernel's return value: a boxed double for most operations,
    /// boxed 0 for operations that only write pixels, a double[2] for the D* derivative operations,
    /// the object from Statistics.CalculateFromImageData for Statistics, and a
    /// Gray64ComplexFloatPixel for the complex DotProduct. Null until Execute has run once.
    /// </summary>
    private object scalarResult;
    public object ScalarResult {
      get { return scalarResult; }
    }

    #endregion

    #region scalarOperand

    /// <summary>
    /// Read either as a boxed double (a single scalar) or as a double[] (one value per input, or a
    /// pair of parameters). Any other value, including null or a boxed int, makes the single scalar
    /// 1 and the array {1}; a double[] likewise leaves the single scalar at 1.
    /// </summary>
    private object scalarOperand;
    public object ScalarOperand {
      get { return scalarOperand; }
      set { scalarOperand = value; }
    }

    #endregion

    #region operation

    /// <summary>
    /// Selects the kernel in ExecuteOnData or ExecuteOnComplexData; values that the chosen switch
    /// does not list throw NotImplementedException.
    /// </summary>
    public Operation Operation { get; set; }
    #endregion
    #endregion

    #region public methods

    /// <summary>
    /// Works on data buffers that must all share the first input's size and pixel type. Only raw
    /// pointers are passed on, so the caller must hold the buffer locks for the whole call. Returns
    /// a boxed double, a double[] or a statistics object, depending on the operation.
    /// </summary>
    public static unsafe object ExecuteOnData(Image2dData[] inputArray, Image2dData[] outputArray, object scalarOperand, Operation operation) {
      double result = 0;

      // Example: ScalarOperand 2.0 gives oneOperand 2 and the array {2}. ScalarOperand new
      // double[] {0.5, 3} gives oneOperand 1 and the array {0.5, 3}, so Addition would then add 1,
      // not 0.5.
      double oneOperand = NumberOr(scalarOperand, 1);
      // Kernels that take several values (WeightedSum, Minimum, Maximum, FactorOffset,
      // PeriaswamyProbability, Normalization) read this array, so a single double still reaches
      // them as a one-element array.
      double[] scalarOperandArray = scalarOperand is double[] ? (double[])scalarOperand : new double[] { oneOperand };

      // Counts float elements, not pixels, so colour channels are processed as independent values.
      // Example: a 1200-byte buffer at 12 bytes per pixel with 3 components gives 100 pixels and
      // an imageSize of 300.
      int imageSize = (inputArray[0].BufferSize / inputArray[0].GetBytesPerPixel()) * inputArray[0].PixelType.GetComponentCount();
      // One float pointer per input. The kernels index all of them with the same element index,
      // which relies on Execute having made every input equal in size and type.
      float*[] pNInp = new float*[inputArray.Length];

      for (int inputCounter = 0; inputCounter < inputArray.Length; inputCounter++) {
        pNInp[inputCounter] = (float*)(inputArray[inputCounter].GetDataBuffer()).ToPointer();
      }
      // Stays null when there are no outputs. Operations that write pixels need at least one
      // output image; the scalar-only ones (DotProduct, Norm, the likelihoods, GDifferencePenalty
      // and the D* derivatives) never touch it.
      float*[] pNOut = null;
      if (outputArray != null) {
        pNOut = new float*[outputArray.Length];
        for (int outputCounter = 0; outputCounter < outputArray.Length; outputCounter++) {
          pNOut[outputCounter] = (float*)(outputArray[outputCounter].GetDataBuffer()).ToPointer();
        }
      }

      // Cases that produce a scalar return it directly; cases that only write pixels break out and
      // return result, which is still 0.
      switch (operation) {
      case Operation.Addition:
        Addition(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Subtraction:
        Subtraction(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Multiplication:
        Multiplication(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Division:
        Division(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.ConstrainedDivision:
        ConstrainedDivision(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.ConstrainedDivisionMerit:
        // Writes the ratio image and, in the same pass, returns the accumulated squared deviation
        // of the ratios from 1.
        return ConstrainedDivisionMerit(pNInp, pNOut, imageSize, oneOperand);
      case Operation.DotProduct:
        return DotProduct(pNInp, imageSize);
      case Operation.WeightedSum:
        WeightedSum(pNInp, pNOut, imageSize, scalarOperandArray);
        break;
      case Operation.Statistics:
        // Bypasses the float pointers and passes the raw buffer with its pixel type, so statistics
        // cover the first input only and are computed serially.
        return Statistics.CalculateFromImageData(inputArray[0].GetDataBuffer(), inputArray[0].BufferSize, inputArray[0].PixelType, StatisticsEvaluationMode.Serial);
      case Operation.Maximum:
        Maximum(pNInp, pNOut, imageSize, scalarOperandArray);
        break;
      case Operation.Minimum:
        Minimum(pNInp, pNOut, imageSize, scalarOperandArray);
        break;
      case Operation.SquareRootEpsilon:
        SquareRootEpsilon(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Square:
        Square(pNInp, pNOut, imageSize);
        break;
      case Operation.PoissonGradient:
        PoissonGradient(pNInp, pNOut, imageSize);
        break;
      case Operation.GaussGradient:
        GaussGradient(pNInp, pNOut, imageSize);
        break;
      case Operation.GDifferencePenalty:
        return GDifferencePenalty(pNInp, imageSize);
      case Operation.PoissonLikelihood:
        return PoissonLikelihood(pNInp, imageSize, oneOperand);
      case Operation.GaussLikelihood:
        return GaussLikelihood(pNInp, imageSize, oneOperand);
      case Operation.DPoissonL:
        return DPoissonL(pNInp, imageSize, oneOperand);
      case Operation.DGaussL:
        return DGaussL(pNInp, imageSize, oneOperand);
      case Operation.DGDifferenceR:
        return DGDifferenceR(pNInp, imageSize, oneOperand);
      case Operation.DGoodsRoughnessR:
        return DGoodsRoughnessR(pNInp, imageSize, oneOperand);
      case Operation.DTikhonovMillerR:
        return DTikhonovMillerR(pNInp, imageSize, oneOperand);
      case Operation.NewKss:
        NewKss(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.RegularizationGradientOrderZeroMinus2s:
        RegularizationGradient_OrderZero_Minus2s(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.RegularizationGradientOrderZero:
        RegularizationGradient_OrderZero(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.RegularizationGradientOrderOneMinus2s:
        RegularizationGradient_OrderOne_Minus2s(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.RegularizationGradientOrderTwoMinus2s:
        RegularizationGradient_OrderTwo_Minus2s(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Normalization:
        // Needs at least two values from a double[] operand, which are passed on as floats; with a
        // single double nothing is written and 0 is returned. imageSize is recomputed as a pixel
        // count because PixelConverter.ScalePixels receives a pixel count together with the output
        // pixel type, not a float count.
        if (scalarOperandArray.Length > 1) {
          imageSize = (inputArray[0].BufferSize / inputArray[0].GetBytesPerPixel());
          PixelConverter.ScalePixels(
            inputArray[0].GetDataBuffer(),
            outputArray[0].GetDataBuffer(),
            imageSize,
            outputArray[0].PixelType,
            (float)scalarOperandArray[0],
            (float)scalarOperandArray[1]);
        }
        break;
      case Operation.PeriaswamyProbability:
        // Returns the largest probability written, as a double.
        return PeriaswamyProbability(pNInp, pNOut, imageSize, scalarOperandArray);
      case Operation.FactorOffset:
        FactorOffset(pNInp, pNOut, imageSize, scalarOperandArray); 
        break;
      case Operation.Norm:
        // With one input this is the sum of squared elements, and with two inputs the sum of their
        // products, exactly as DotProduct computes it.
        result = DotProduct(pNInp, imageSize);
        break;
      default:
        // The terms of the constrained iterative deconvolution; other values throw there.
        return ExecuteDeconvolutionTerm(pNInp, pNOut, imageSize, oneOperand, operation);
      }
      return result;
    }

    /// <summary>
    /// Complex counterpart of ExecuteOnData. It handles only single-channel complex pixels, and
    /// only the four basic arithmetic operations, DotProduct and Norm. Each pointer element is a
    /// whole Gray64ComplexFloatPixel, so imageSize here is a pixel count, not a float count.
    /// </summary>
    public static unsafe object ExecuteOnComplexData(Image2dData[] inputArray, Image2dData[] outputArray, object scalarOperand, Operation operation) {
      double result = 0;
      // Colour complex data is rejected before any pointer is taken.
      if (inputArray[0].PixelType.GetIsColor()) {
        throw new ArgumentException("Complex RGB is not yet implemented in scalar arithmetics");
      }
      // Built from the double operand cast to float, or from 1 for any other operand; a double[]
      // operand has no effect on the complex path.
      Gray64ComplexFloatPixel oneOperand = new Gray64ComplexFloatPixel(scalarOperand is double ? (float)(double)scalarOperand : 1);
      int imageSize = (inputArray[0].BufferSize / inputArray[0].GetBytesPerPixel());
      Gray64ComplexFloatPixel*[] pNInp = new Gray64ComplexFloatPixel*[inputArray.Length];

      for (int inputCounter = 0; inputCounter < inputArray.Length; inputCounter++) {
        pNInp[inputCounter] = (Gray64ComplexFloatPixel*)(inputArray[inputCounter].GetDataBuffer()).ToPointer();
      }
      Gray64ComplexFloatPixel*[] pNOut = null;
      if (outputArray != null) {
        pNOut = new Gray64ComplexFloatPixel*[outputArray.Length];
        for (int outputCounter = 0; outputCounter < outputArray.Length; outputCounter++) {
          pNOut[outputCounter] = (Gray64ComplexFloatPixel*)(outputArray[outputCounter].GetDataBuffer()).ToPointer();
        }
      }

      // Operations outside this list, including all likelihood, gradient and min/max ones, throw
      // for complex input.
      switch (operation) {
      case Operation.Addition:
        Addition(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Subtraction:
        Subtraction(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Multiplication:
        Multiplication(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.Division:
        Division(pNInp, pNOut, imageSize, oneOperand);
        break;
      case Operation.DotProduct:
        // Returned as a boxed Gray64ComplexFloatPixel, not a double.
        return DotProduct(pNInp, imageSize);
      case Operation.Norm:
        return Norm(pNInp, imageSize);
      default:
        throw new NotImplementedException();
      }
      return result;
    }

    /// <summary>
    /// Pixel types the kernels can read directly through float or complex-float pointers; any other
    /// input type is converted by Execute before processing.
    /// </summary>
    public override bool SupportsInputPixelType(PixelType pixelType) {
      switch (pixelType) {
        case PixelType.Gray32Float:
        case PixelType.Bgr96Float:
        case PixelType.Gray64ComplexFloat:
        case PixelType.Bgr192ComplexFloat:
          return true;
        default:
          return false;
      }
    }

    /// <summary>
    /// Fills ScalarResult and, for pixel-writing operations, the images in OutputArray. Throws when
    /// any input or output differs in width or height from the first input after conversion.
    /// </summary>
    public override void Execute() {
      int inputImageCount = InputArray.Length;
      // Is 0 when OutputArray is null; the output checks are then skipped and a null output array
      // is passed down.
      int outputImageCount = OutputArray == null ? 0 : OutputArray.Length;

      // Works on a copy of the array, so substituting converted images never changes the caller's
      // InputArray; the caller's images themselves are left untouched.
      Image2d[] inputArray = (Image2d[])InputArray.Clone();
      // Collects only the images created by conversion here. This method owns them and disposes
      // them in the finally block.
      List<IDisposable> imageListToBeDeleted = new List<IDisposable>();
      try {

        // check if the pixel type of the first input image is supported. If
        // the first image is not supported, the first image will be converted.
        // if the first image is supported all other input images will
        // be converted to match the pixel type of the first image. During that
        // conversion no further check for pixel type support is performed, since 
        // images of all supported pixel types can be converted.
        if (!SupportsInputPixelType(inputArray[0].PixelType)) {
          // Example: an unsupported colour image becomes Bgr96Float and an unsupported gray image
          // becomes Gray32Float; the converted image is tracked for disposal.
          PixelType pixelType = inputArray[0].PixelType.GetIsColor() ? PixelType.Bgr96Float : PixelType.Gray32Float;
          inputArray[0] = ChangePixelType2d.Execute(inputArray[0], pixelType);
          imageListToBeDeleted.Add(inputArray[0]);
        }
        // The loop includes index 0, which always matches itself, so only later inputs are
        // converted. Afterwards every input shares the first one's pixel type and element layout,
        // which the pointer kernels need.
        for (int inputIndex = 0; inputIndex < inputImageCount; inputIndex++) {
          if (inputArray[inputIndex].PixelType != inputArray[0].PixelType) {
            inputArray[inputIndex] = ChangePixelType2d.Execute(inputArray[inputIndex], inputArray[0].PixelType);
            imageListToBeDeleted.Add(inputArray[inputIndex]);
          }
          // Sizes are compared after conversion, and the exception reports the input index
          // together with both sizes.
          if (inputArray[inputIndex].Width != inputArray[0].Width) {
            throw ProcessingExceptionHelper.WrongInputSize(typeof(ScalarArithmetic2d).Name, ImageDimension.X, inputArray[inputIndex].Width, inputArray[0].Width, inputIndex);
          }
          if (inputArray[inputIndex].Height != inputArray[0].Height) {
            throw ProcessingExceptionHelper.WrongInputSize(typeof(ScalarArithmetic2d).Name, ImageDimension.Y, inputArray[inputIndex].Height, inputArray[0].Height, inputIndex);
          }
        }

        for (int outputIndex = 0; outputIndex < outputImageCount; outputIndex++) {
          // An output with another pixel type is reinitialized from the first input so that its
          // buffer has the same element layout. Outputs that already have that type are reused as
          // they are, and their size is checked next.
          if (OutputArray[outputIndex].PixelType != inputArray[0].PixelType) {
            OutputArray[outputIndex].InitializeFrom(inputArray[0],Image2dInitializeModes.Extent);
          }
          if (OutputArray[outputIndex].Width != inputArray[0].Width) {
            throw ProcessingExceptionHelper.WrongOutputSize(typeof(ScalarArithmetic2d).Name, ImageDimension.X, OutputArray[outputIndex].Width, inputArray[0].Width, outputIndex);
          }
          if (OutputArray[outputIndex].Height != inputArray[0].Height) {
            throw ProcessingExceptionHelper.WrongOutputSize(typeof(ScalarArithmetic2d).Name, ImageDimension.Y, OutputArray[outputIndex].Height, inputArray[0].Height, outputIndex);
          }
        }

        // The locks are held for as long as the raw pointers built from these buffers are in use.
        // They are released when the using blocks end, also when an exception is thrown.
        using (ImageDataLock inputDataLock = new ImageDataLock(inputArray))
        using (ImageDataLock outputDataLock = new ImageDataLock(OutputArray)) {
          Image2dData[] inputDataArray = inputArray.ToDataArray();
          // Stays null without outputs, in which case only scalar-returning operations can run.
          Image2dData[] outputDataArray = OutputArray != null ? OutputArray.ToDataArray() : null;

          // The real or complex path is chosen from the first image of InputArray; the two complex
          // types accepted by SupportsInputPixelType reach this point unconverted.
          if (InputArray[0].PixelType.IsComplex()) {
            scalarResult = ExecuteOnComplexData(inputDataArray, outputDataArray, scalarOperand, Operation);
          } else {
            scalarResult = ExecuteOnData(inputDataArray, outputDataArray, scalarOperand, Operation);
          }
        }
      }
      finally {
        // Runs even when a size check or a kernel throws, so temporary converted inputs are always
        // released; caller-supplied images are never in this list.
        foreach (IDisposable imageToBeDeleted in imageListToBeDeleted) {
          imageToBeDeleted.Dispose();
        }
      }
    }
    #endregion

    /// <summary>
    /// A boxed number of any numeric type as a double; any other value gives otherwise.
    /// </summary>
    internal static double NumberOr(object value, double otherwise) {
      return value is double || value is float || value is int || value is long || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte || value is decimal ? Convert.ToDouble(value) : otherwise;
    }

    #region static unsafe methods

    /// <summary>
    /// Requires exactly one input, one output and at least two values in the operand array, and
    /// computes out = in * factor + offset. Example: factor 2, offset 1 and element 3 give 7. A
    /// single double operand yields a one-element array and therefore throws ArgumentException.
    /// </summary>
    private static unsafe void FactorOffset(float*[] pNInp, float*[] pNOut, int imageSize, double[] scalarOperandArray) {
      if (pNInp.Length != 1)
        throw ProcessingExceptionHelper.WrongNumberOfInputs(typeof(ScalarArithmetic2d).Name, pNInp.Length, 1);

      if (scalarOperandArray.Length > 1) {
        float* pImageInp = pNInp[0];
        float* pImageOut = pNOut[0];
        float factor = (float)scalarOperandArray[0];
        float offset = (float)scalarOperandArray[1];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = pImageInp[pixelIndex] * factor + offset;
        }
      } else
        throw new ArgumentException("scalarOperandArray must have length greater than 1.");
    }

    /// <summary>
    /// Needs exactly two operand values, nu and nu1; otherwise nothing is written and 0 is
    /// returned. With one input, each element x maps to e = exp(-x/nu) and then to e/(e + nu1).
    /// With two inputs, x is replaced by the squared difference of the two images. Example: x = 0
    /// and nu1 = 1 give e = 1 and a value of 0.5. Returns the maximum value written; with three or
    /// more inputs, or an empty image, that is double.MinValue.
    /// </summary>
    private static unsafe double PeriaswamyProbability(float*[] pNInp, float*[] pNOut, int imageSize, double[] scalarOperandArray) {
      double result = 0;
      if (scalarOperandArray.Length == 2) {
        float* pImageOut = pNOut[0];
        float nu = (float)scalarOperandArray[0];
        float nu1 = (float)scalarOperandArray[1];
        double maxValue = double.MinValue;

        if (pNInp.Length == 1) {
          float* pImageInp = pNInp[0];
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float arg = (float)System.Math.Exp(-pImageInp[pixelIndex] / nu);
            float value = (float)arg / (arg + nu1);
            pImageOut[pixelIndex] = value;
            if (value > maxValue) maxValue = value;
          }
        } else if (pNInp.Length == 2) {
          float* pImageInp = pNInp[0];
          float* pImageInp2 = pNInp[1];
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float diff = pImageInp[pixelIndex] - pImageInp2[pixelIndex];
            // Squaring the difference makes the result symmetric in the two inputs and, for nu >
            // 0, keeps the exponent non-positive, so e lies in (0, 1].
            float arg = (float)System.Math.Exp(-diff * diff / nu);
            float value = (float)arg / (arg + nu1);
            pImageOut[pixelIndex] = value;
            if (value > maxValue) maxValue = value;
          }
        }

        result = maxValue;
      }

      return result;
    }

    /// <summary>
    /// With one input, out = w0 * in. With several inputs, the first pass writes w0*in0 + w1*in1
    /// into output 0, and every later pass adds w_k*in_k to it; any weight missing from the array
    /// counts as 1. Example: a single double 2 with three inputs a, b and c gives 2a + b + c.
    /// </summary>
    private static unsafe void WeightedSum(float*[] pNInp, float*[] pNOut, int imageSize, double[] scalarOperandArray) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        float scalarOperand1 = (float)scalarOperandArray[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = scalarOperand1 * pImageInp1[pixelIndex];
        }
      } else {
        // This pass pattern is shared by the multi-input kernels: there are pNInp.Length - 1
        // passes, pass 0 combines inputs 0 and 1 into output 0, and pass k folds input k + 1 into
        // the value already there.
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          // Weight of the input folded in by this pass; the weight of input 0 is read only on pass
          // 0.
          float scalarOperand2 = (inputIndex + 1 < scalarOperandArray.Length) ? (float)scalarOperandArray[inputIndex + 1] : 1;
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            float scalarOperand1 = (inputIndex < scalarOperandArray.Length) ? (float)scalarOperandArray[inputIndex] : 1;
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = scalarOperand1 * pImageInp1[pixelIndex] + scalarOperand2 * pImageInp2[pixelIndex];
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] += scalarOperand2 * pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// Computes the same ratios as ConstrainedDivision and writes them to output 0. It also returns
    /// the sum, over every computed ratio q, of (1 - q)^2. A zero operand gives q = 1, which adds
    /// nothing. Example: scalar 2 and element 4 give q = 0.5 and add 0.25. With three or more
    /// inputs, each element contributes once per pass.
    /// </summary>
    private static unsafe double ConstrainedDivisionMerit(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      double result = 0;
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float inp = pImageInp1[pixelIndex];
          float addend = 1;
          // A scalar of 0 sets every ratio to 1 rather than to 0.
          if ((singleScalarOperand != 0) && (inp != 0)) {
            addend = (float)(singleScalarOperand / inp);
          }
          pImageOut[pixelIndex] = addend;
          addend = 1 - addend;
          result += addend * addend;
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              float inp1 = pImageInp1[pixelIndex];
              float inp2 = pImageInp2[pixelIndex];
              float addend = 1;
              // The chained ratio starts as in0 / in1 and is replaced by 1 when either value is
              // zero.
              if ((inp1 != 0) && (inp2 != 0)) {
                addend = inp1 / inp2;
              }
              pImageOut[pixelIndex] = addend;
              addend = 1 - addend;
              result += addend * addend;
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              // Later passes divide the running ratio by the next input, so a ratio that was reset
              // to 1 restarts the chain from 1.
              float inp1 = pImageOut[pixelIndex];
              float inp2 = pImageInp[pixelIndex];
              float addend = 1;
              if ((inp1 != 0) && (inp2 != 0))
                addend = inp1 / inp2;
              pImageOut[pixelIndex] = addend;
              addend = 1 - addend;
              result += addend * addend;
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Performs division but skips it whenever either operand is zero, giving 1 for that step. With
    /// one input the result is scalar / element; with several inputs it is in0 / in1 / in2 and so
    /// on. Example: scalar 3 and element 0 give 1, while scalar 3 and element 6 give 0.5.
    /// </summary>
    private static unsafe void ConstrainedDivision(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float inp = pImageInp1[pixelIndex];
          float addend = 1;
          if ((singleScalarOperand != 0) && (inp != 0)) {
            addend = (float)(singleScalarOperand / inp);
          }
          pImageOut[pixelIndex] = addend;
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              float inp1 = pImageInp1[pixelIndex];
              float inp2 = pImageInp2[pixelIndex];
              float addend = 1;
              if ((inp1 != 0) && (inp2 != 0))
                addend = inp1 / inp2;
              pImageOut[pixelIndex] = addend;
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              float inp1 = pImageOut[pixelIndex];
              float inp2 = pImageInp[pixelIndex];
              float addend = 1;
              if ((inp1 != 0) && (inp2 != 0))
                addend = inp1 / inp2;
              pImageOut[pixelIndex] = addend;
            }
          }
        }
      }
    }

    /// <summary>
    /// Needs the inputs uNse, tmp and cur in that order and one output, otherwise it throws
    /// ArgumentException. It computes out = -2 * tmp * (cur + 2s * uNse). Example: s = 0.5, uNse =
    /// 1, tmp = 2 and cur = 3 give -2 * 2 * (3 + 1) = -16.
    /// </summary>
    private static unsafe void RegularizationGradient_OrderTwo_Minus2s(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 3 && pNOut.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float* pImageOut = pNOut[0];
        float s2 = 2.0f * (float)singleScalarOperand;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float uNse = pImageInp1[pixelIndex];
          float tmp = pImageInp2[pixelIndex];
          float cur = pImageInp3[pixelIndex];
          pImageOut[pixelIndex] = -2 * tmp * (cur + s2 * uNse);
        }
      } else {
        throw new System.ArgumentException("Wrong number of images for this operation.");
      }
    }

    /// <summary>
    /// Uses the same inputs and checks as the order-two variant, but the scalar is not doubled and
    /// tmp multiplies only cur: out = -2 * (cur * tmp + s * uNse). Example: s = 0.5, uNse = 1, tmp
    /// = 2 and cur = 3 give -2 * (6 + 0.5) = -13.
    /// </summary>
    private static unsafe void RegularizationGradient_OrderOne_Minus2s(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 3 && pNOut.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float* pImageOut = pNOut[0];
        float s2 = (float)singleScalarOperand;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float uNse = pImageInp1[pixelIndex];
          float tmp = pImageInp2[pixelIndex];
          float cur = pImageInp3[pixelIndex];
          pImageOut[pixelIndex] = -2 * (cur * tmp + s2 * uNse);
        }
      } else {
        throw new System.ArgumentException("Wrong number of images for this operation.");
      }
    }

    /// <summary>
    /// With two inputs (uNse, cur), one output and s != 0, it computes out = cur * (-4s) * (cur^2 -
    /// uNse). Example: s = 0.5, cur = 2 and uNse = 1 give 2 * -2 * 3 = -12. A scalar of 0
    /// zero-fills output 0 without reading the inputs; any other input count throws.
    /// </summary>
    private static unsafe void RegularizationGradient_OrderZero(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 2 && pNOut.Length == 1 && singleScalarOperand != 0) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageOut = pNOut[0];
        float s2 = -4 * (float)singleScalarOperand;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float uNse = pImageInp1[pixelIndex];
          float cur = pImageInp2[pixelIndex];
          pImageOut[pixelIndex] = cur * s2 * (cur * cur - uNse);
        }
      } else if (singleScalarOperand == 0) {
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = 0;
        }
      } else {
        throw new System.ArgumentException("Wrong number of images for this operation.");
      }
    }

    /// <summary>
    /// With three inputs (uNse, tmp, cur) and s != 0, it computes out = -2 * tmp * (cur + 2s *
    /// (tmp^2 - uNse)). With two inputs (uNse, cur) and any s, it computes out = -2 * uNse * cur.
    /// Three inputs with s = 0 match neither branch and throw. Example: s = 0.5, uNse = 1, tmp = 2
    /// and cur = 3 give -2 * 2 * (3 + 3) = -24.
    /// </summary>
    private static unsafe void RegularizationGradient_OrderZero_Minus2s(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 3 && pNOut.Length == 1 && singleScalarOperand != 0) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float* pImageOut = pNOut[0];
        float s2 = 2 * (float)singleScalarOperand;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float uNse = pImageInp1[pixelIndex];
          float tmp = pImageInp2[pixelIndex];
          float cur = pImageInp3[pixelIndex];
          pImageOut[pixelIndex] = -2 * tmp * (cur + s2 * (tmp * tmp - uNse));
        }
      } else if (pNInp.Length == 2 && pNOut.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float uNse = pImageInp1[pixelIndex];
          float cur = pImageInp2[pixelIndex];
          pImageOut[pixelIndex] = -2 * uNse * cur;
        }
      } else {
        throw new System.ArgumentException("Wrong number of images for this operation.");
      }
    }

    /// <summary>
    /// Takes three inputs (result, temp, cur) and one output, and computes out = cur + 2s * result
    /// + s^2 * temp. Example: s = 0.5, result = 4, temp = 8 and cur = 1 give 1 + 4 + 2 = 7.
    /// </summary>
    private static unsafe void NewKss(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 3 && pNOut.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float* pImageOut = pNOut[0];
        float s2 = (float)(singleScalarOperand * 2);
        float s2Squared = (float)(singleScalarOperand * singleScalarOperand);
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float result = pImageInp1[pixelIndex];
          float temp = pImageInp2[pixelIndex];
          float cur = pImageInp3[pixelIndex];
          pImageOut[pixelIndex] = cur + s2 * result + s2Squared * temp;
        }
      } else {
        throw new System.ArgumentException("Wrong number of images for this operation.");
      }
    }

    /// <summary>
    /// Needs five inputs: Z, Y, X and two further images. The fourth image is scaled by the scalar
    /// Delx and the fifth by 2 before use, and BigB enters only through C = 3 * Delx * Y. Sums two
    /// quantities over all elements and returns them as {g6, H62}, in that order. Per-element terms
    /// are computed in float and accumulated in double.
    /// </summary>
    private static unsafe double[] DTikhonovMillerR(float*[] pNInp, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 5) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float* pImageInp4 = pNInp[3];
        float* pImageInp5 = pNInp[4];
        float Delx = (float)singleScalarOperand;
        float BigB = 3.0f * (float)singleScalarOperand;
        double g6 = 0;
        double H62 = 0;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float Z = pImageInp1[pixelIndex];
          float Y = pImageInp2[pixelIndex];
          float X = pImageInp3[pixelIndex];
          float Q = pImageInp4[pixelIndex] * Delx;
          float R = pImageInp5[pixelIndex] * 2.0f;
          float A = 4 * Y;
          float C = BigB * Y;
          g6 += A * (Z + Y * Delx) * X + Delx * (R + Q);
          H62 += A * (X * Y + R * (Z + C) + Q * (2 * Z + C));
        }
        return new double[] { g6, H62 };
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes three inputs Z, Y and X. With A = 2X, g6 sums A * (Z + Delx * Y) and H62 sums A * Y,
    /// and both are returned as {g6, H62}. Example: Z = 1, Y = 2, X = 3 and Delx = 0.5 add 12 to g6
    /// and 12 to H62.
    /// </summary>
    private static unsafe double[] DGoodsRoughnessR(float*[] pNInp, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 3) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float Delx = (float)singleScalarOperand;
        double g6 = 0;
        double H62 = 0;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float Z = pImageInp1[pixelIndex];
          float Y = pImageInp2[pixelIndex];
          float X = pImageInp3[pixelIndex];
          float A = 2.0f * X;
          H62 += A * Y;
          g6 += A * (Z + Delx * Y);
        }
        return new double[] { g6, H62 };
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes three inputs Z, Y and X. With t = (Y + Delx * X)^2, g6 sums 4XY(t - Z) and H62 sums
    /// 4X^2(3t - Z), and both are returned as {g6, H62}. Example: Z = 1, Y = 1, X = 1 and Delx = 1
    /// give t = 4, adding 12 to g6 and 44 to H62.
    /// </summary>
    private static unsafe double[] DGDifferenceR(float*[] pNInp, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 3) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float Delx = (float)singleScalarOperand;
        double g6 = 0;
        double H62 = 0;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float Z = pImageInp1[pixelIndex];
          float Y = pImageInp2[pixelIndex];
          float X = pImageInp3[pixelIndex];
          float tmp = Y + Delx * X;
          float temp1 = tmp * tmp;
          float A = X * 4.0f;
          H62 += A * X * (3 * temp1 - Z);
          g6 += A * Y * (temp1 - Z);
        }
        return new double[] { g6, H62 };
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes four inputs Z, Y, X and F1. With CM = F1 + Delx * X and Q = Y + Delx * (2 * F1 + Delx
    /// * X) - Z, g6 sums 4 * CM * Q and H62 sums 4 * X * Q + 8 * CM^2, and both are returned as
    /// {g6, H62}. Elements with Z = 0 get Q = 0, so they add nothing to g6 but still add 8 * CM^2
    /// to H62.
    /// </summary>
    private static unsafe double[] DGaussL(float*[] pNInp, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 4) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float* pImageInp4 = pNInp[3];
        float Delx = (float)singleScalarOperand;
        double g6 = 0;
        double H62 = 0;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float Z = pImageInp1[pixelIndex];
          float Y = pImageInp2[pixelIndex];
          float X = pImageInp3[pixelIndex];
          float F1 = pImageInp4[pixelIndex];
          float EX = X * Delx;
          float S = 2 * F1 + EX;
          float CM = F1 + EX;
          float Q = (Z == 0) ? 0 : Y + Delx * S - Z;
          g6 += 4 * CM * Q;
          H62 += 4 * X * Q + 8 * CM * CM;
        }
        return new double[] { g6, H62 };
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes four inputs Z, Y, X and F1. With D = Y + Delx * (2 * F1 + Delx * X) and CM = F1 + Delx
    /// * X, it forms A = 1 - Z / D and P = CM / D. phif sums 2 * CM * A and PHI11 sums 2 * X * A +
    /// 4 * Z * P^2, and both are returned as {phif, PHI11}. A zero D or Z makes A = 0, and a zero D
    /// or CM makes P = 1.
    /// </summary>
    private static unsafe double[] DPoissonL(float*[] pNInp, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 4) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageInp3 = pNInp[2];
        float* pImageInp4 = pNInp[3];
        float Delx = (float)singleScalarOperand;
        double phif = 0;
        double PHI11 = 0;
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float Z = pImageInp1[pixelIndex];
          float Y = pImageInp2[pixelIndex];
          float X = pImageInp3[pixelIndex];
          float F1 = pImageInp4[pixelIndex];
          float F2X2 = Y + Delx * (2 * F1 + Delx * X);
          // Example: Z = 0 gives A = 0, and the 4 * Z * P^2 term is then 0 as well, so such an
          // element adds nothing to either sum.
          float A = 1 - ((F2X2 == 0 || Z == 0) ? 1 : Z / F2X2);
          float CM = F1 + Delx * X;
          float AP11 = ((F2X2 == 0 || CM == 0) ? 1 : CM / F2X2);
          PHI11 += 2 * X * A + 4 * Z * AP11 * AP11;
          phif += 2 * CM * A;
        }
        return new double[] { phif, PHI11 };
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes two inputs Z and Y and sums (Z - Y)^2 over the elements with Z != 0; elements with Z =
    /// 0 add nothing. A scalar of exactly 1, which is also the default, gives the positive sum, and
    /// any other value gives the negated sum. Example: Z = 3 and Y = 1 add 4, or -4 when negated.
    /// </summary>
    private static unsafe double GaussLikelihood(float*[] pNInp, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 2) {
        double result = 0;
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        if (singleScalarOperand == 1) {
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float Z = pImageInp1[pixelIndex];
            float Y = pImageInp2[pixelIndex];
            float zMinusY = (Z != 0) ? Z - Y : 0;
            result += zMinusY * zMinusY;
          }
        } else {
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float z = pImageInp1[pixelIndex];
            float y = pImageInp2[pixelIndex];
            float r = (z != 0) ? z - y : 0;
            result += -r * r;
          }
        }
        return result;
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }

    /// <summary>
    /// Takes two inputs zP and yP and sums yP - zP * ln(yP) over the elements with zP != 0 and yP
    /// &gt; 0; all other elements add 0. A scalar of exactly 1, which is also the default, keeps
    /// the sign, and any other value negates every term. Example: zP = 2 and yP = 1 add 1 - 2 * 0 =
    /// 1.
    /// </summary>
    private static unsafe double PoissonLikelihood(float*[] pNInp, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 2) {
        double result = 0;
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        if (singleScalarOperand == 1) {
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float zP = pImageInp1[pixelIndex];
            float yP = pImageInp2[pixelIndex];
            result += (zP != 0 && yP > 0) ? yP - zP * System.Math.Log(yP) : 0;
          }
        } else {
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float zP = pImageInp1[pixelIndex];
            float yP = pImageInp2[pixelIndex];
            result += (zP != 0 && yP > 0) ? -(yP - zP * System.Math.Log(yP)) : 0;
          }
        }
        return result;
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes two inputs z and y and sums (y^2 - z)^2 over the elements with z != 0. Example: y = 2
    /// and z = 3 add 1, while z = 0 adds nothing whatever y is.
    /// </summary>
    private static unsafe double GDifferencePenalty(float*[] pNInp, int imageSize) {
      if (pNInp.Length == 2) {
        double result = 0;
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float z = pImageInp1[pixelIndex];
          float y = pImageInp2[pixelIndex];
          if (z != 0) {
            float r = y * y - z;
            result += r * r;
          }
        }
        return result;
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes two inputs z and y and writes 2 * (y - z) to output 0 where z != 0, and 0 elsewhere.
    /// Example: z = 1 and y = 4 give 6.
    /// </summary>
    private static unsafe void GaussGradient(float*[] pNInp, float*[] pNOut, int imageSize) {
      if (pNInp.Length == 2) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float z = pImageInp1[pixelIndex];
          float y = pImageInp2[pixelIndex];
          pImageOut[pixelIndex] = (z != 0) ? 2.0f * (y - z) : 0.0f;
        }
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes two inputs z and y and writes 1 - z / y to output 0. Where either value is zero the
    /// ratio defaults to 1, so the output is 0. Example: z = 2 and y = 4 give 0.5.
    /// </summary>
    private static unsafe void PoissonGradient(float*[] pNInp, float*[] pNOut, int imageSize) {
      if (pNInp.Length == 2) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float z = pImageInp1[pixelIndex];
          float y = pImageInp2[pixelIndex];
          float r = 1f;
          if (z != 0 && y != 0)
            r = z / y;
          pImageOut[pixelIndex] = 1 - r;
        }
      } else {
        throw new System.ArgumentException("Wrong number of inputs for this operation.");
      }
    }
    /// <summary>
    /// Takes the elementwise minimum, with optional per-input upper bounds from the operand array.
    /// NaN marks a bound as absent, either because the index is past the end of the array or
    /// because NaN was supplied, and that input is then used unclamped. With one input, out =
    /// min(bound0, in). With several inputs, pass 0 writes min(min(b0, in0), min(b1, in1)), and
    /// each later pass takes the minimum with the next input, clamped by its bound if present.
    /// Example: a single double 5 with inputs a and b gives min(min(5, a), b).
    /// </summary>
    private static unsafe void Minimum(float*[] pNInp, float*[] pNOut, int imageSize, double[] scalarOperandArray) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        float scalarOperand1 = (float)scalarOperandArray[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = System.Math.Min(scalarOperand1, pImageInp1[pixelIndex]);
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          // Pass k uses bound k + 1 for input k + 1; NaN means that input has no bound.
          float scalarOperand2 = (inputIndex + 1 < scalarOperandArray.Length) ? (float)scalarOperandArray[inputIndex + 1] : float.NaN;
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            float scalarOperand1 = (inputIndex < scalarOperandArray.Length) ? (float)scalarOperandArray[inputIndex] : float.NaN;
            if (!float.IsNaN(scalarOperand1) && !float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Min(System.Math.Min(scalarOperand1, pImageInp1[pixelIndex]), System.Math.Min(scalarOperand2, pImageInp2[pixelIndex]));
              }
            } else if (!float.IsNaN(scalarOperand1) && float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Min(System.Math.Min(scalarOperand1, pImageInp1[pixelIndex]), pImageInp2[pixelIndex]);
              }
            } else if (float.IsNaN(scalarOperand1) && !float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Min(pImageInp1[pixelIndex], System.Math.Min(scalarOperand2, pImageInp2[pixelIndex]));
              }
            } else {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Min(pImageInp1[pixelIndex], pImageInp2[pixelIndex]);
              }
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            if (!float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Min(pImageOut[pixelIndex], System.Math.Min(scalarOperand2, pImageInp[pixelIndex]));
              }
            } else {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Min(pImageOut[pixelIndex], pImageInp[pixelIndex]);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Mirrors Minimum with lower bounds: each present bound raises its input before the
    /// elementwise maximum is taken. Example: the operand array {0, 10} with inputs a and b gives
    /// max(max(0, a), max(10, b)), so every result is at least 10.
    /// </summary>
    private static unsafe void Maximum(float*[] pNInp, float*[] pNOut, int imageSize, double[] scalarOperandArray) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        float scalarOperand1 = (float)scalarOperandArray[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = System.Math.Max(scalarOperand1, pImageInp1[pixelIndex]);
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          float scalarOperand2 = (inputIndex + 1 < scalarOperandArray.Length) ? (float)scalarOperandArray[inputIndex + 1] : float.NaN;
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            float scalarOperand1 = (inputIndex < scalarOperandArray.Length) ? (float)scalarOperandArray[inputIndex] : float.NaN;
            if (!float.IsNaN(scalarOperand1) && !float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Max(System.Math.Max(scalarOperand1, pImageInp1[pixelIndex]), System.Math.Max(scalarOperand2, pImageInp2[pixelIndex]));
              }
            } else if (!float.IsNaN(scalarOperand1) && float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Max(System.Math.Max(scalarOperand1, pImageInp1[pixelIndex]), pImageInp2[pixelIndex]);
              }
            } else if (float.IsNaN(scalarOperand1) && !float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Max(pImageInp1[pixelIndex], System.Math.Max(scalarOperand2, pImageInp2[pixelIndex]));
              }
            } else {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Max(pImageInp1[pixelIndex], pImageInp2[pixelIndex]);
              }
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            if (!float.IsNaN(scalarOperand2)) {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Max(pImageOut[pixelIndex], System.Math.Max(scalarOperand2, pImageInp[pixelIndex]));
              }
            } else {
              for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
                pImageOut[pixelIndex] = System.Math.Max(pImageOut[pixelIndex], pImageInp[pixelIndex]);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// Writes each element squared, but only when there is exactly one input and one output; any
    /// other count leaves the output untouched and reports nothing.
    /// </summary>
    private static unsafe void Square(float*[] pNInp, float*[] pNOut, int imageSize) {
      if (pNInp.Length == 1 && pNOut.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float inp = pImageInp1[pixelIndex];
          pImageOut[pixelIndex] = inp * inp;
        }
      }
    }
    /// <summary>
    /// Needs one input and two outputs, otherwise nothing happens. Output 0 receives a square root
    /// and output 1 the value it was taken from: with eps = 0 that value is the element itself,
    /// otherwise it is max(0, eps - element). Wherever that value is non-positive or its root is
    /// below Eps, the outputs become sqrt(VerySmall) and VerySmall. Example: eps = 0 and element 4
    /// give 2 and 4, eps = 5 and element 1 give 2 and 4, and element -1 with eps = 0 gives the
    /// floor pair.
    /// </summary>
    private static unsafe void SquareRootEpsilon(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 1 && pNOut.Length == 2) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut1 = pNOut[0];
        float* pImageOut2 = pNOut[1];

        float eps = (float)singleScalarOperand;
        if (eps == 0) {
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float inp = pImageInp1[pixelIndex];
            float tmp = (float)System.Math.Sqrt(inp);
            if ((inp <= 0) || (tmp < Eps)) {
              pImageOut1[pixelIndex] = (float)System.Math.Sqrt(VerySmall);
              pImageOut2[pixelIndex] = VerySmall;
            } else {
              pImageOut1[pixelIndex] = tmp;
              pImageOut2[pixelIndex] = inp;
            }
          }
        } else {
          for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
            float inp = System.Math.Max(0, eps - pImageInp1[pixelIndex]);
            float tmp = (float)System.Math.Sqrt(inp);
            if (tmp < Eps) {
              // Writes VerySmall into output 1 first and takes the root of that stored value for
              // output 0, giving the same floor pair as the eps = 0 branch.
              pImageOut1[pixelIndex] = (float)System.Math.Sqrt((pImageOut2[pixelIndex] = VerySmall));
            } else {
              pImageOut1[pixelIndex] = tmp;
              pImageOut2[pixelIndex] = inp;
            }
          }
        }
      }
    }

    /// <summary>
    /// With one input, divides the scalar by the element (not the element by the scalar), in
    /// double, then casts to float. The default operand of 1 therefore gives the reciprocal, and a
    /// zero element gives an infinity or NaN. With several inputs it computes in0 / in1 / in2 and
    /// so on using plain float division, and the scalar is ignored.
    /// </summary>
    private static unsafe void Division(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = (float)(singleScalarOperand / pImageInp1[pixelIndex]);
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] / pImageInp2[pixelIndex];
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] /= pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// With one input, multiplies the scalar by the element in double, then casts to float. With
    /// several inputs it writes the elementwise product of all inputs, and the scalar is ignored.
    /// </summary>
    private static unsafe void Multiplication(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = (float)(singleScalarOperand * pImageInp1[pixelIndex]);
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] * pImageInp2[pixelIndex];
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] *= pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// With one input, computes the scalar minus the element, so scalar 10 and element 3 give 7;
    /// element minus scalar is what Addition with a negated scalar produces. With several inputs it
    /// computes in0 - in1 - in2 and so on, and the scalar is ignored.
    /// </summary>
    private static unsafe void Subtraction(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = (float)(singleScalarOperand - pImageInp1[pixelIndex]);
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] - pImageInp2[pixelIndex];
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] -= pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// With one input, adds the scalar to the element in double, then casts to float. With several
    /// inputs it writes the elementwise sum of all inputs, and the scalar is ignored. With a
    /// double[] operand, the scalar added is 1.
    /// </summary>
    private static unsafe void Addition(float*[] pNInp, float*[] pNOut, int imageSize, double singleScalarOperand) {
      if (pNInp.Length == 1) {
        float* pImageInp1 = pNInp[0];
        float* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = (float)(singleScalarOperand + pImageInp1[pixelIndex]);
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          float* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            float* pImageInp1 = pNInp[inputIndex];
            float* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] + pImageInp2[pixelIndex];
            }
          } else {
            float* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] += pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns 0 for zero inputs. With one input it returns the sum of squares. With two inputs it
    /// returns the sum of elementwise products, each formed in float and summed in double. With
    /// three or more inputs it forms the product of all inputs per element in double and sums
    /// those. Example: the inputs {1, 2} and {3, 4} give 3 + 8 = 11.
    /// </summary>
    private static unsafe double DotProduct(float*[] pNInp, int imageSize) {
      double result = 0;
      if (pNInp.Length == 1) {
        float* pImageInp = pNInp[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          float tmp = pImageInp[pixelIndex];
          result += tmp * tmp;
        }
      } else if (pNInp.Length == 2) {
        float* pImageInp1 = pNInp[0];
        float* pImageInp2 = pNInp[1];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          result += pImageInp1[pixelIndex] * pImageInp2[pixelIndex];
        }
      } else if (pNInp.Length > 2) {
        // Loops over elements on the outside and inputs on the inside, so each element's product
        // across all images is complete before it is added.
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          double tmp = 1;
          for (int inputIndex = 0; inputIndex < pNInp.Length; inputIndex++) {
            tmp *= pNInp[inputIndex][pixelIndex];
          }
          result += tmp;
        }
      }
      return result;
    }

    // Complex versions

    private static unsafe void Addition(Gray64ComplexFloatPixel*[] pNInp, Gray64ComplexFloatPixel*[] pNOut, int imageSize, Gray64ComplexFloatPixel singleScalarOperand) {
      // Complex counterpart of Addition, using the pixel type's operators: the scalar plus the
      // pixel for one input, or a running sum over all inputs otherwise, with the same pass
      // structure as the real kernels.
      if (pNInp.Length == 1) {
        Gray64ComplexFloatPixel* pImageInp1 = pNInp[0];
        Gray64ComplexFloatPixel* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = singleScalarOperand + pImageInp1[pixelIndex];
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          Gray64ComplexFloatPixel* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            Gray64ComplexFloatPixel* pImageInp1 = pNInp[inputIndex];
            Gray64ComplexFloatPixel* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] + pImageInp2[pixelIndex];
            }
          } else {
            Gray64ComplexFloatPixel* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] += pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// Complex counterpart of Subtraction: the scalar minus the pixel for one input, or in0 - in1 -
    /// in2 and so on otherwise, using the pixel type's operators.
    /// </summary>
    private static unsafe void Subtraction(Gray64ComplexFloatPixel*[] pNInp, Gray64ComplexFloatPixel*[] pNOut, int imageSize, Gray64ComplexFloatPixel singleScalarOperand) {
      if (pNInp.Length == 1) {
        Gray64ComplexFloatPixel* pImageInp1 = pNInp[0];
        Gray64ComplexFloatPixel* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = singleScalarOperand - pImageInp1[pixelIndex];
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          Gray64ComplexFloatPixel* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            Gray64ComplexFloatPixel* pImageInp1 = pNInp[inputIndex];
            Gray64ComplexFloatPixel* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] - pImageInp2[pixelIndex];
            }
          } else {
            Gray64ComplexFloatPixel* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] -= pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// Complex counterpart of Multiplication: the scalar times the pixel for one input, or a
    /// running product over all inputs otherwise, using the pixel type's multiplication operator.
    /// </summary>
    private static unsafe void Multiplication(Gray64ComplexFloatPixel*[] pNInp, Gray64ComplexFloatPixel*[] pNOut, int imageSize, Gray64ComplexFloatPixel singleScalarOperand) {
      if (pNInp.Length == 1) {
        Gray64ComplexFloatPixel* pImageInp1 = pNInp[0];
        Gray64ComplexFloatPixel* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = singleScalarOperand * pImageInp1[pixelIndex];
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          Gray64ComplexFloatPixel* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            Gray64ComplexFloatPixel* pImageInp1 = pNInp[inputIndex];
            Gray64ComplexFloatPixel* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] * pImageInp2[pixelIndex];
            }
          } else {
            Gray64ComplexFloatPixel* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] *= pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// Complex counterpart of Division: the scalar divided by the pixel for one input, or the
    /// chained quotient otherwise. Zero divisors behave as the pixel type's division operator
    /// defines.
    /// </summary>
    private static unsafe void Division(Gray64ComplexFloatPixel*[] pNInp, Gray64ComplexFloatPixel*[] pNOut, int imageSize, Gray64ComplexFloatPixel singleScalarOperand) {
      if (pNInp.Length == 1) {
        Gray64ComplexFloatPixel* pImageInp1 = pNInp[0];
        Gray64ComplexFloatPixel* pImageOut = pNOut[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          pImageOut[pixelIndex] = singleScalarOperand / pImageInp1[pixelIndex];
        }
      } else {
        for (int inputIndex = 0; inputIndex < pNInp.Length - 1; inputIndex++) {
          Gray64ComplexFloatPixel* pImageOut = pNOut[0];
          if (inputIndex < 1) {
            Gray64ComplexFloatPixel* pImageInp1 = pNInp[inputIndex];
            Gray64ComplexFloatPixel* pImageInp2 = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] = pImageInp1[pixelIndex] / pImageInp2[pixelIndex];
            }
          } else {
            Gray64ComplexFloatPixel* pImageInp = pNInp[inputIndex + 1];
            for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
              pImageOut[pixelIndex] /= pImageInp[pixelIndex];
            }
          }
        }
      }
    }

    /// <summary>
    /// Covers the same input counts as the real DotProduct but accumulates in a
    /// Gray64ComplexFloatPixel. With one input it sums each pixel multiplied by itself with the
    /// type's * operator, and with two inputs it sums their products. With more inputs it sums
    /// per-pixel products, each starting from a pixel built from 1.
    /// </summary>
    private static unsafe Gray64ComplexFloatPixel DotProduct(Gray64ComplexFloatPixel*[] pNInp, int imageSize) {
      Gray64ComplexFloatPixel result = new Gray64ComplexFloatPixel(0, 0);
      if (pNInp.Length == 1) {
        Gray64ComplexFloatPixel* pImageInp = pNInp[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          Gray64ComplexFloatPixel tmp = pImageInp[pixelIndex];
          result += tmp * tmp;
        }
      } else if (pNInp.Length == 2) {
        Gray64ComplexFloatPixel* pImageInp1 = pNInp[0];
        Gray64ComplexFloatPixel* pImageInp2 = pNInp[1];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          result += pImageInp1[pixelIndex] * pImageInp2[pixelIndex];
        }
      } else if (pNInp.Length > 2) {
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          Gray64ComplexFloatPixel tmp = new Gray64ComplexFloatPixel(1);
          for (int inputIndex = 0; inputIndex < pNInp.Length; inputIndex++) {
            tmp *= pNInp[inputIndex][pixelIndex];
          }
          result += tmp;
        }
      }
      return result;
    }

    /// <summary>
    /// Sums the double returned by Norm() for each pixel of a single input; with any other number
    /// of inputs it returns 0. The result is boxed as a double.
    /// </summary>
    private static unsafe object Norm(Gray64ComplexFloatPixel*[] pNInp, int imageSize) {
      double result = 0;
      if (pNInp.Length == 1) {
        Gray64ComplexFloatPixel* pImageInp = pNInp[0];
        for (int pixelIndex = 0; pixelIndex < imageSize; pixelIndex++) {
          result += pImageInp[pixelIndex].Norm();
        }
      }
      return result;
    }

    #endregion
  }
}
