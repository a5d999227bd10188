/*
 * Multiplies complex image spectra, grey or BGR, in place by a transfer function, its conjugate,
 * its squared form or a regularized inverse, and sums the quantities used to choose the
 * regularization strength by generalized cross-validation. The transfer function is read element
 * by element, or, when it is a single row flagged as polar, interpolated from a radial profile by
 * each element's distance from the zero frequency. The public Convolution and GCV methods count
 * pixels, build PolarHelper, LaplaceHelper and GCVHelper objects from the tile or block context,
 * and switch on pixel types and operator to reach one unsafe loop per case. 3D volumes go slice by
 * slice through the same 2D path, with the slice index selecting the z cosine of the Laplacian.
 * GCV routines hand their sums back through the GCVHelper inside an InverseHelper, and
 * OperandNeighbourSum accumulates filtered neighbour planes into a buffer that
 * OperandNearestNeighbour then subtracts from the input.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Implements a collection of typical algorithmic operations in the DFT domain, required for image restauration.
    /// </summary>
    public class DFTDomainNumerics
    {
        /// <summary>
        /// Performs convolution operations in the DFT domain for 3d Images.
        /// </summary>
        /// <param name="dftImage"></param>The DFT 3d in-image.
        /// <param name="transferFunction"></param> The transfer function image.
        /// <param name="scaleFactor"></param>A scaling factor for the output in case the inverse operator was used.
        /// <param name="regularizationParameter"></param> The regularization parameter for incremental diagnol loading in case the inverse operator was used.
        /// <param name="regularization"></param>Additional regularization method in case the inverse operator was used.
        /// <param name="operand"></param>An enumerated flag to check the type of DFT domain operator in case operators acting on the image and its adjoint need to be dealt with.
        /// <param name="blockContext"></param> Contains the borders, dimensions and rotation angle for the input image.
        /// <param name="tfIsPolar"></param> Indicated whether the transfer function describes a polar (isotropic) function.
        public static void Convolution(Image3dData dftImage, Image3dData transferFunction, Gray64ComplexFloatPixel scaleFactor, float regularizationParameter, Regularization regularization, ConvolutionOperand operand, BlockContext blockContext, bool tfIsPolar, bool complexOperand = false)
        {
            // Only slices present in both volumes are processed. With image depth 5 and transfer
            // depth 3, slices 0 to 2 are changed and slices 3 and 4 keep their values. A depth of
            // 0 in either volume leaves the loop without touching any data.
            int slices = Math.Min(dftImage.depth, transferFunction.depth);
            for (int z = 0; z < slices; z++)
            {
                // Each slice takes the shared 2D path with the whole block context and its local
                // z. For first-order regularization, LaplaceHelper adds the block's starting z to
                // that index to pick the matching entry of its z cosine table. A non-polar
                // transfer slice is read at the same local z as the image slice.
                DFTDomainNumerics.Convolution(
                    dftImage.GetImage2dDataSlice(z),
                    transferFunction.GetImage2dDataSlice(z + ((transferFunction.height == 1 && tfIsPolar) ? blockContext.InputBox.Z : 0)),
                    scaleFactor, 
                    regularizationParameter,
                    regularization,
                    operand,
                    blockContext,
                    tfIsPolar,
                    z,
                    complexOperand);
            }
        }

        /// <summary>
        /// Performs convolution operations in the DFT domain for 2d Images.
        /// </summary>
        /// <param name="dftImage"></param>he DFT 2d in-image.
        /// <param name="transferFunction"></param> The transfer function image.
        /// <param name="scaleFactor"></param> A scaling factor for the output in case the inverse operator was used.
        /// <param name="regularizationParameter"></param> The regularization parameter for incremental diagnol loading in case the inverse operator was used.
        /// <param name="regularization"></param>Additional regularization method in case the inverse operator was used.
        /// <param name="operand"></param>An enumerated flag to check the type of DFT domain operator in case operators acting on the image and its adjoint need to be dealt with.
        /// <param name="tileContext"></param> > Contains the borders, dimensions and rotation angle for the input image.
        /// <param name="tfIsPolar"></param> Indicated whether the transfer function describes a polar (isotropic) function.
        public static void Convolution(Image2dData dftImage, Image2dData transferFunction, Gray64ComplexFloatPixel scaleFactor, float regularizationParameter, Regularization regularization, ConvolutionOperand operand, TileContext tileContext, bool tfIsPolar, bool complexOperand = false)
        {
            // A tile has no depth, so zPos is 0. With a TileContext, LaplaceHelper builds only x
            // and y cosine tables, and the z position is never read.
            DFTDomainNumerics.Convolution(dftImage, transferFunction, scaleFactor, regularizationParameter, regularization, operand, tileContext, tfIsPolar, 0, complexOperand);
        }

        /// <summary>
        /// Performs convolution operations in the DFT domain for 2D and 3D Images.
        /// </summary>
        /// <param name="dftImage"></param>The DFT 2d or 3d in-image.
        /// <param name="transferFunction"></param> The transfer function image.
        /// <param name="scaleFactor"></param> A scaling factor for the output in case the inverse operator was used.
        /// <param name="regularizationParameter"></param> The regularization parameter for incremental diagnol loading in case the inverse operator was used.
        /// <param name="regularization"></param>Additional regularization method in case the inverse operator was used.
        /// <param name="operand"></param>An enumerated flag to check the type of DFT domain operator in case operators acting on the image and its adjoint need to be dealt with.
        /// <param name="tilingContext"></param> Contains the borders, dimensions and rotation angle for the input image.
        /// <param name="tfIsPolar"></param> Indicated whether the transfer function describes a polar (isotropic) function.
        /// <param name="zPos"></param> The z-position of the tile within the in-focus block. This value is required to partion the cosine and sine functions defined on all three axes for calculation of the Laplacian.
        private static void Convolution(Image2dData dftImage, Image2dData transferFunction, Gray64ComplexFloatPixel scaleFactor, float regularizationParameter, Regularization regularization, ConvolutionOperand operand, object tilingContext, bool tfIsPolar, int zPos, bool complexOperand)
        {
            // The count of pixels, not bytes, drives every unsafe loop. If GetBytesPerPixel
            // returns 8 for a buffer of 8192 bytes, each loop runs over 1024 elements. The
            // transfer buffer is indexed with the same counter unless a polar helper remaps the
            // index to a radius.
            int operationBufferSize = dftImage.BufferSize / dftImage.GetBytesPerPixel();
            int transferFunctionBufferSize = transferFunction.BufferSize / transferFunction.GetBytesPerPixel();

            // A polar helper is built only for a transfer function that is a single row and is
            // flagged as polar. That row is then a radial profile of TotalWidth samples. Any other
            // transfer function is read element by element, so it must hold at least as many
            // elements as the image. With complexOperand true, the PolarHelper constructor throws,
            // so a polar profile cannot be combined with a complex operand.
            PolarHelper polarHelper = null;
            if (transferFunction.height == 1) {
                if (tfIsPolar) {
                    polarHelper = new PolarHelper(tilingContext, transferFunction.TotalWidth, complexOperand);
                }
            }
            // Dispatch runs first on the image pixel type, then on the transfer pixel type, then
            // on the operator. A grey image accepts a real or a complex grey transfer function. A
            // BGR image applies one grey transfer value to all three channels. Only phase
            // correlation takes a BGR transfer function.
            switch (dftImage.PixelType) {
                case PixelType.Gray64ComplexFloat: {
                    switch (transferFunction.PixelType) {
                        case PixelType.Gray32Float: {
                            switch (operand) {
                                // The conjugate of a real transfer value is the value itself, so
                                // the forward and adjoint operators share one routine. Only
                                // scaleFactor.Real is passed, so any imaginary part of the scale
                                // has no effect with a real transfer function.
                                case ConvolutionOperand.Psf:
                                case ConvolutionOperand.PsfAdjoint:
                                    OperandPSFReal(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real,
                                        operationBufferSize, polarHelper);
                                    break;
                                // The autocorrelation multiplies by the square of the scaled real
                                // transfer value, again using only the real part of the scale.
                                case ConvolutionOperand.PsfAutoCorrelation:
                                    OperandACorrPSFReal(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real,
                                        operationBufferSize, polarHelper);
                                    break;
                                case ConvolutionOperand.PsfInverse:
                                    // The inverse routine reads the Laplace helper only for
                                    // first-order regularization. zPos is passed so that a block
                                    // context can place this slice in its z cosine table.
                                    InverseHelper inverseHelper = new InverseHelper {
                                        PolarHelper = polarHelper,
                                        LaplaceHelper = new LaplaceHelper(tilingContext, zPos, complexOperand),
                                        Regularization = regularization,
                                        RegularizationParameter = regularizationParameter
                                    };
                                    OperandInversePSFReal(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real,
                                        operationBufferSize, inverseHelper);
                                    break;
                                // Phase correlation and any other operator not listed above are
                                // rejected for a real transfer function.
                                default: {
                                    throw new NotImplementedException();
                                }
                            }
                        }
                            break;
                        // A complex grey transfer function supports every operator, with separate
                        // routines for the forward and the conjugated (adjoint) product.
                        case PixelType.Gray64ComplexFloat: {
                            switch (operand) {
                                case ConvolutionOperand.PhaseCorrelation: {
                                    // Phase correlation uses neither scaleFactor nor the
                                    // regularization settings. It needs the image and the
                                    // reference as grey complex buffers of equal length, and it
                                    // rejects a polar helper.
                                    OperandPhaseCorrelation(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), operationBufferSize, polarHelper);
                                    break;
                                }
                                // Forward operator: each image element is multiplied by the
                                // complex transfer value times the complex scale.
                                case ConvolutionOperand.Psf: {
                                    OperandPSFComplex(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, polarHelper);
                                    break;
                                }
                                // Adjoint operator: the transfer value is conjugated before it is
                                // multiplied into the image.
                                case ConvolutionOperand.PsfAdjoint: {
                                    OperandAdjointPSFComplex(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, polarHelper);
                                    break;
                                }
                                // Autocorrelation: the image is multiplied by a real factor taken
                                // from Norm() of the scaled transfer value, so real and imaginary
                                // parts are scaled alike.
                                case ConvolutionOperand.PsfAutoCorrelation: {
                                    OperandACorrPSFComplex(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, polarHelper);
                                    break;
                                }
                                // The complex inverse receives the full complex scale, unlike the
                                // real inverse, which sees only its real part.
                                case ConvolutionOperand.PsfInverse: {
                                    InverseHelper inverseHelper = new InverseHelper {
                                        PolarHelper = polarHelper,
                                        LaplaceHelper = new LaplaceHelper(tilingContext, zPos, complexOperand),
                                        Regularization = regularization,
                                        RegularizationParameter = regularizationParameter
                                    };
                                    OperandInversePSFComplex(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor,
                                        operationBufferSize, inverseHelper);
                                    break;
                                }
                                default: throw new NotImplementedException();
                            }
                        }
                            break;
                        // Gray32Float and Gray64ComplexFloat are the only transfer types a grey
                        // image accepts. Any other type throws before a buffer is touched.
                        default:
                            throw new InvalidOperationException(
                                "Transfer function can only be real or complex, no RGB or integer types are allowed");
                    }
                }
                    break;
                // The BGR branches mirror the grey ones. The grey transfer value is applied
                // identically to the blue, green and red parts of each pixel.
                case PixelType.Bgr192ComplexFloat: {
                    switch (transferFunction.PixelType) {
                        case PixelType.Gray32Float: {
                            switch (operand) {
                                // As in the grey case, a real kernel makes the forward and adjoint
                                // products the same, so both map to one routine.
                                case ConvolutionOperand.Psf:
                                case ConvolutionOperand.PsfAdjoint:
                                    OperandPSFRealBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real,
                                        operationBufferSize, polarHelper);
                                    break;
                                // The squared real transfer value scales all six real and
                                // imaginary parts of each colour pixel.
                                case ConvolutionOperand.PsfAutoCorrelation:
                                    OperandACorrPSFRealBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real,
                                        operationBufferSize, polarHelper);
                                    break;
                                // The regularized inverse for a BGR image with a real transfer
                                // function uses the same factors as the grey version.
                                case ConvolutionOperand.PsfInverse:
                                    InverseHelper inverseHelper = new InverseHelper {
                                        PolarHelper = polarHelper,
                                        LaplaceHelper = new LaplaceHelper(tilingContext, zPos, complexOperand),
                                        Regularization = regularization,
                                        RegularizationParameter = regularizationParameter
                                    };
                                    OperandInversePSFRealBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real,
                                        operationBufferSize, inverseHelper);
                                    break;
                                default: {
                                    throw new NotImplementedException();
                                }
                            }
                        }
                            break;
                        // A complex grey transfer function is expanded into a three-channel pixel
                        // with the same value in each channel before multiplying.
                        case PixelType.Gray64ComplexFloat: {
                            switch (operand) {
                                case ConvolutionOperand.Psf: {
                                    OperandPSFComplexBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, polarHelper);
                                    break;
                                }
                                case ConvolutionOperand.PsfAdjoint: {
                                    OperandAdjointPSFComplexBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, polarHelper);
                                    break;
                                }
                                case ConvolutionOperand.PsfAutoCorrelation: {
                                    OperandACorrPSFComplexBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, polarHelper);
                                    break;
                                }
                                // The complex inverse for BGR images builds one regularized factor
                                // per element and copies it into all three channels.
                                case ConvolutionOperand.PsfInverse: {
                                    InverseHelper inverseHelper = new InverseHelper {
                                        PolarHelper = polarHelper,
                                        LaplaceHelper = new LaplaceHelper(tilingContext, zPos, complexOperand),
                                        Regularization = regularization,
                                        RegularizationParameter = regularizationParameter
                                    };
                                    OperandInversePSFComplexBGR(
                                        dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, inverseHelper);
                                    break;
                                }
                                default: throw new NotImplementedException();
                            }
                        }
                            break;
                        // A BGR reference is accepted only for phase correlation. Every other
                        // operator with a BGR transfer function throws.
                        case PixelType.Bgr192ComplexFloat: {
                            switch (operand) {
                                case ConvolutionOperand.PhaseCorrelation: {
                                    // The BGR buffers are walked as grey complex values, three per
                                    // pixel, so the element count is tripled. Element 3k + c of
                                    // the image is then correlated with element 3k + c of the
                                    // reference.
                                    OperandPhaseCorrelation(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), operationBufferSize*3, polarHelper);
                                    break;
                                }
                                default: throw new NotImplementedException();
                            }
                        }
                            break;
                        default: throw new NotImplementedException();
                    }
                }
                    break;
                // Only complex spectra are accepted. Any other image pixel type throws with a
                // localized message, before any transfer buffer is read.
                default:
                    throw new ImageProcessingInputException("DFT", Localizer.Instance.GetString("ImageProcessing_InputIsNotComplex", "Input is not complex valued." ));
            }

        }

        #region OperandPSF...

        /// <summary>
        /// Applies a multiplication of the image spectrum with a purely real kernel spectrum. This is equivalent to a convolution
        /// of the input image with the kernel in the spatial domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandPSFReal(IntPtr dftImage, IntPtr transferFunction, float scaleFactor, int size, PolarHelper polarHelper) 
        {
            // Multiplies each complex image element by a real factor, which scales its magnitude
            // and keeps its real-to-imaginary ratio. A negative factor flips the sign of both
            // parts.
            Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
            float* transfer = (float*)transferFunction.ToPointer();
            float scaledTransfer; 

            // In polar mode the factor is looked up by the element's radius instead of its index,
            // so a profile of R samples serves a whole 2D tile.
            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) {
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    // Beyond R - 2 there is no following sample to blend with. A radius whose
                    // integer part is exactly R - 1 takes the last sample, and anything farther is
                    // cut to zero. With R = 64, r = 63.4 uses transfer[63], and r = 65.0 gives 0,
                    // which removes that frequency entirely.
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : 0f;
                    }
                    else {
                        // This is linear interpolation between neighbouring samples. For example,
                        // r = 10.25 gives 0.75 * transfer[10] + 0.25 * transfer[11].
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                    }
                    // The scale is applied after interpolation, so every element gets the same
                    // factor whichever samples its radius fell between.
                    scaledTransfer *= scaleFactor;
                    image[i].Real *= scaledTransfer;
                    image[i].Imaginary *= scaledTransfer;
                }
            } else {
                // Non-polar mode needs one real transfer value per image element, stored in the
                // same order as the spectrum.
                for (int i = 0; i < size; i++) {
                    scaledTransfer = transfer[i] * scaleFactor;
                    image[i].Real *= scaledTransfer;
                    image[i].Imaginary *= scaledTransfer;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the image spectrum with the square of a purely real kernel spectrum. This is equivalent to an
        /// evaluation of the auto-correlation of the PSF of the imaging system and an auto-convolution in the image domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandACorrPSFReal(IntPtr dftImage, IntPtr transferFunction, float scaleFactor, int size, PolarHelper polarHelper) {
            Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
            float* transfer = (float*)transferFunction.ToPointer();
            float scaledTransfer;
            // The scale is squared once outside the loop, so the factor equals (scale * H)^2. With
            // H = 0.5 and scale 2, the factor is exactly 1.
            float sf2 = scaleFactor*scaleFactor;

            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) {
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    // The profile lookup is the same as in OperandPSFReal: last sample at R - 1
                    // and zero beyond it.
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : 0;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                    }
                    // After squaring, the factor is never negative, so unlike the plain operator a
                    // negative transfer value does not flip the sign of the element.
                    scaledTransfer = scaledTransfer*scaledTransfer*sf2;
                    image[i].Real *= scaledTransfer;
                    image[i].Imaginary *= scaledTransfer;
                }
            } else {
                for (int i = 0; i < size; i++) {
                    // Non-polar autocorrelation squares the stored transfer value directly,
                    // element by element.
                    scaledTransfer = transfer[i];
                    scaledTransfer = scaledTransfer*scaledTransfer*sf2;
                    image[i].Real *= scaledTransfer;
                    image[i].Imaginary *= scaledTransfer;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the image spectrum with the inverse of the spectrum of a purely real transfer function. This is equivalent to applying the inverse operator to the measured
        /// image. The kernel spectrum is regularized using diagonal loading with the regularization parameter defined in the inverseHelper structure:
        /// 1.) DiagonalLoading - Applies a normalized method: 1 / H (H + beta) with H the transfer function and beta the regularization parameter.
        /// 2.) FirstOrder - Applies the same expression as in 1.), however calculates the value H as a function of spatial position (step 2.)
        /// The kernel gets automatically real-valued e.g., after real multiplication H* (H* + beta L), L = -8*(cos u + cos v + cos - 3) and 
        ///  H*/(H* + beta L )* .
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="inverseHelper"></param>
        private static unsafe void OperandInversePSFReal(IntPtr dftImage, IntPtr transferFunction, float scaleFactor, int size, InverseHelper inverseHelper) { 
            // beta is the regularization strength. Zero-order regularization adds it to a
            // denominator as a constant, and first-order regularization weights it by the
            // Laplacian L of each frequency.
            float beta = inverseHelper.RegularizationParameter;
            PolarHelper polarHelper = inverseHelper.PolarHelper; 
            // Only ZeroOrder and FirstOrder are handled. Any other regularization throws before
            // the image is read.
            switch (inverseHelper.Regularization) {
                case Regularization.ZeroOrder: {
                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer(); 
                    float* transfer = (float*)transferFunction.ToPointer();

                    // Apply normalized diagonal loading and calculate an isotropic transfer function in the Fourier domain. 

                    float scaledTransfer;  
                    // The same radial interpolation and cutoff as in the forward routine produce H
                    // before the inverse factor is formed.
                    if (polarHelper != null) { 
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0; 
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;                                 
                            }
                            scaledTransfer *= scaleFactor;
                            // float.Epsilon is the smallest positive float, so this test skips
                            // only zero and negative scaled values. Those elements keep their
                            // original spectrum instead of being divided. This also covers every
                            // radius cut to zero beyond the profile.
                            if (scaledTransfer > float.Epsilon) {
                                // The zero-order factor is (H + beta) / (H^2 + beta). With beta =
                                // 0.01, H = 1 gives 1.01 / 1.01 = 1, and H = 0.5 gives 0.51 / 0.26
                                // ≈ 1.96. With beta = 0 it reduces to 1 / H, and beta bounds the
                                // gain where H is small.
                                scaledTransfer = (scaledTransfer + beta) / (scaledTransfer * scaledTransfer + beta); 
                                image[i].Real *= scaledTransfer; 
                                image[i].Imaginary *= scaledTransfer;
                            }
                        }
                    } else {
                        // Non-polar zero order uses the same factor and the same skip rule, with H
                        // read at the element's own index.
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scaleFactor; 
                            if (scaledTransfer > float.Epsilon) {
                                scaledTransfer = (scaledTransfer + beta) / (scaledTransfer * scaledTransfer + beta); 
                                image[i].Real *= scaledTransfer;
                                image[i].Imaginary *= scaledTransfer;
                            }
                        }
                    }
                }
                    break; 
                // In first order the constant beta becomes beta times L, so frequencies where the
                // Laplacian is large get more damping than low ones.
                case Regularization.FirstOrder: {
                    // Precompute various references to minimize dereferencing in the inner loop.
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    // dimScale is the constant part of the Laplacian. With three cosine tables (a
                    // block context), it is the z cosine at this slice minus 3. Otherwise it is -2
                    // for two dimensions. L below is therefore -8 (cos u + cos v + cos w - 3) or
                    // -8 (cos u + cos v - 2).
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2; 
                    // X is the width of the region the buffer holds. Xs and Ys shift its columns
                    // and rows into the bounding area that the cosine tables span.
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer(); 
                    float* transfer = (float*)transferFunction.ToPointer();

                    // Step 1 
                    float scaledTransfer;  
                    if (polarHelper != null) { 
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0; 
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;                                 
                            }
                            scaledTransfer *= scaleFactor;

                            // These lines turn the buffer index into table indices. With X = 100,
                            // Xs = 0, Ys = 0 and i = 1005, ii = 5 and jj = 10. A tile starting at
                            // Xs = 16 would read column 21 of the x table for the same element.
                            int ii = i % X + Xs;
                            int jj = i / X + Ys;
                            // Each cosine is at most 1, so L is never negative. It is 0 at the
                            // zero frequency and grows toward high frequencies. For example, cos u
                            // = 0 and cos v = 1 in 2D give L = -8 * (0 + 1 - 2) = 8.
                            float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                            // The first-order factor is H / (H^2 + beta L). With H = 0.5, beta =
                            // 0.01 and L = 8, the denominator is 0.25 + 0.08 = 0.33 and the factor
                            // is about 1.52. At the zero frequency L = 0, so the factor is the
                            // plain inverse 1 / H.
                            scaledTransfer = scaledTransfer / (scaledTransfer * scaledTransfer + beta * L);
                            image[i].Real *= scaledTransfer;
                            image[i].Imaginary *= scaledTransfer;
                        }
                    } else {
                        // The non-polar first-order loop looks up L only for elements whose scaled
                        // transfer value is positive. The others keep their spectrum unchanged.
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scaleFactor;
                            // Skipping non-positive H here also avoids the 0 / 0 that the factor
                            // would give at the zero frequency, where L is 0.
                            if (scaledTransfer > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                                scaledTransfer = scaledTransfer / (scaledTransfer * scaledTransfer + beta * L);
                                image[i].Real *= scaledTransfer;
                                image[i].Imaginary *= scaledTransfer;
                            }
                        }
                    }
                }
                    break; 
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Applies a multiplication of the BGR image spectrum with a purely real kernel spectrum. This is equivalent to a convolution
        /// of the input image with the kernel in the spatial domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandPSFRealBGR(IntPtr dftImage, IntPtr transferFunction, float scaleFactor, int size, PolarHelper polarHelper) {
            // This is the colour form of OperandPSFReal. One real factor per element multiplies
            // all six float parts of the BGR pixel.
            Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
            float* transfer = (float*)transferFunction.ToPointer();
            float scaledTransfer;

            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) {
                    // The radius depends only on the element position, so the three channels share
                    // one interpolated profile value.
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : 0f;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                    }
                    // The factor is scaled once per element, then reused for every channel part.
                    scaledTransfer *= scaleFactor;
                    image[i].RealBlue *= scaledTransfer;
                    image[i].RealGreen *= scaledTransfer;
                    image[i].RealRed *= scaledTransfer;
                    image[i].ImaginaryBlue *= scaledTransfer;
                    image[i].ImaginaryGreen *= scaledTransfer;
                    image[i].ImaginaryRed *= scaledTransfer;
                }
            } else {
                // Non-polar mode reads one real transfer value per colour pixel, not per channel.
                for (int i = 0; i < size; i++) {
                    scaledTransfer = transfer[i] * scaleFactor;
                    image[i].RealBlue *= scaledTransfer;
                    image[i].RealGreen *= scaledTransfer;
                    image[i].RealRed *= scaledTransfer;
                    image[i].ImaginaryBlue *= scaledTransfer;
                    image[i].ImaginaryGreen *= scaledTransfer;
                    image[i].ImaginaryRed *= scaledTransfer;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the BGR image spectrum with the square of a purely real kernel spectrum. This is equivalent to an
        /// evaluation of the auto-correlation of the PSF of the imaging system and an auto-convolution in the image domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandACorrPSFRealBGR(IntPtr dftImage, IntPtr transferFunction, float scaleFactor, int size, PolarHelper polarHelper) {
            // This is the colour form of OperandACorrPSFReal, multiplying every channel part by
            // (scale * H)^2.
            Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
            float* transfer = (float*)transferFunction.ToPointer();
            float scaledTransfer;
            // The squared scale is computed once, so each element costs one extra multiply for the
            // square of H.
            float sf2 = scaleFactor*scaleFactor;

            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) {
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : 0;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                    }
                    // The squared factor is never negative, so no channel changes sign.
                    scaledTransfer = scaledTransfer*scaledTransfer*sf2;
                    image[i].RealBlue *= scaledTransfer;
                    image[i].RealGreen *= scaledTransfer;
                    image[i].RealRed *= scaledTransfer;
                    image[i].ImaginaryBlue *= scaledTransfer;
                    image[i].ImaginaryGreen *= scaledTransfer;
                    image[i].ImaginaryRed *= scaledTransfer;
                }
            } else {
                // Non-polar squaring uses the transfer value at the element's own index.
                for (int i = 0; i < size; i++) {
                    scaledTransfer = transfer[i];
                    scaledTransfer = scaledTransfer*scaledTransfer*sf2; 
                    image[i].RealBlue *= scaledTransfer;
                    image[i].RealGreen *= scaledTransfer;
                    image[i].RealRed *= scaledTransfer;
                    image[i].ImaginaryBlue *= scaledTransfer;
                    image[i].ImaginaryGreen *= scaledTransfer;
                    image[i].ImaginaryRed *= scaledTransfer;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the BGR image spectrum with the inverse of the spectrum of a purely real transfer function. This is equivalent to applying the inverse operator to the measured
        /// image. The kernel spectrum is regularized using diagonal loading with the regularization parameter defined in the inverseHelper structure:
        /// 1.) DiagonalLoading - Applies a normalized method: 1 / H (H + beta) with H the transfer function and beta the regularization parameter.
        /// 2.) FirstOrder - Applies the same expression as in 1.), however calculates the value H as a function of spatial position (step 2.)
        /// The kernel gets automatically real-valued e.g., after real multiplication H* (H* + beta L), L = -8*(cos u + cos v + cos - 3) and 
        ///  H*/(H* + beta L )* .
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="inverseHelper"></param>
        private static unsafe void OperandInversePSFRealBGR(IntPtr dftImage, IntPtr transferFunction, float scaleFactor, int size, InverseHelper inverseHelper) { 
            // This is the colour form of OperandInversePSFReal, with the same zero-order and
            // first-order factors applied to all six parts of each pixel.
            float beta = inverseHelper.RegularizationParameter;
            PolarHelper polarHelper = inverseHelper.PolarHelper; 
            switch (inverseHelper.Regularization) {
                // The zero-order factor is (H + beta) / (H^2 + beta) per element. Elements where H
                // is not positive are left unchanged in every channel.
                case Regularization.ZeroOrder: {
                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer(); 
                    float* transfer = (float*)transferFunction.ToPointer();

                    // Apply normalized diagonal loading and calculate an isotropic transfer function in the Fourier domain. 

                    float scaledTransfer;  
                    if (polarHelper != null) { 
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0; 
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;                                 
                            }
                            scaledTransfer *= scaleFactor;
                            // Frequencies cut to zero beyond the profile are skipped, so their
                            // colour values pass through unmodified.
                            if (scaledTransfer > float.Epsilon) {
                                // For example, beta = 0.01 and H = 0.5 give a factor of about 1.96
                                // on every channel part.
                                scaledTransfer = (scaledTransfer + beta) / (scaledTransfer * scaledTransfer + beta); 
                                image[i].RealBlue *= scaledTransfer;
                                image[i].RealGreen *= scaledTransfer;
                                image[i].RealRed *= scaledTransfer;
                                image[i].ImaginaryBlue *= scaledTransfer;
                                image[i].ImaginaryGreen *= scaledTransfer;
                                image[i].ImaginaryRed *= scaledTransfer;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scaleFactor; 
                            if (scaledTransfer > float.Epsilon) {
                                scaledTransfer = (scaledTransfer + beta) / (scaledTransfer * scaledTransfer + beta); 
                                image[i].RealBlue *= scaledTransfer;
                                image[i].RealGreen *= scaledTransfer;
                                image[i].RealRed *= scaledTransfer;
                                image[i].ImaginaryBlue *= scaledTransfer;
                                image[i].ImaginaryGreen *= scaledTransfer;
                                image[i].ImaginaryRed *= scaledTransfer;
                            }
                        }
                    }
                }
                    break; 
                // In first order, the Laplacian for this position replaces the constant beta with
                // beta * L.
                case Regularization.FirstOrder: {
                    // Precompute various references to minimize dereferencing in the inner loop.
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    // With a block context the z cosine of this slice enters the constant. With a
                    // tile the constant is -2.
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2; 
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer(); 
                    float* transfer = (float*)transferFunction.ToPointer();

                    // Step 1 
                    float scaledTransfer;  
                    if (polarHelper != null) { 
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0; 
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;                                 
                            }
                            scaledTransfer *= scaleFactor;

                            // Index mapping is the same as in the grey routine: column i % X plus
                            // Xs and row i / X plus Ys in the bounding area.
                            int ii = i % X + Xs;
                            int jj = i / X + Ys;
                            float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                            // The factor is H / (H^2 + beta L), shared by all channels. At L = 8,
                            // H = 0.5 and beta = 0.01 it is about 1.52.
                            scaledTransfer = scaledTransfer / (scaledTransfer * scaledTransfer + beta * L);
                            image[i].RealBlue *= scaledTransfer;
                            image[i].RealGreen *= scaledTransfer;
                            image[i].RealRed *= scaledTransfer;
                            image[i].ImaginaryBlue *= scaledTransfer;
                            image[i].ImaginaryGreen *= scaledTransfer;
                            image[i].ImaginaryRed *= scaledTransfer;
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scaleFactor;
                            // Non-polar first order only touches elements with positive H, leaving
                            // the rest of the colour spectrum as it was.
                            if (scaledTransfer > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                                scaledTransfer = scaledTransfer / (scaledTransfer * scaledTransfer + beta * L);
                                image[i].RealBlue *= scaledTransfer;
                                image[i].RealGreen *= scaledTransfer;
                                image[i].RealRed *= scaledTransfer;
                                image[i].ImaginaryBlue *= scaledTransfer;
                                image[i].ImaginaryGreen *= scaledTransfer;
                                image[i].ImaginaryRed *= scaledTransfer;
                            }
                        }
                    }
                }
                    break; 
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Applies a multiplication of the image spectrum with the inverse of the spectrum of a purely complex transfer function. This is equivalent to applying the inverse operator to the measured
        /// image. The kernel spectrum is regularized using diagonal loading with the regularization parameter defined in the inverseHelper structure:
        /// 1.) DiagonalLoading - Applies a normalized method: 1 / H (H + beta) with H the transfer function and beta the regularization parameter.
        /// 2.) FirstOrder - Applies the same expression as in 1.), however calculates the value H as a function of spatial position (step 2.)
        /// The kernel gets automatically real-valued e.g., after real multiplication H* (H* + beta L), L = -8*(cos u + cos v + cos - 3) and 
        ///  H*/(H* + beta L )* .
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="size"></param>
        /// <param name="inverseHelper"></param>
        private static unsafe void OperandInversePSFComplex(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, InverseHelper inverseHelper) {
            // The complex inverse mirrors the real one with conjugates. A zero-order or
            // first-order factor is built from the conjugate of the scaled transfer value over
            // Norm() plus a regularization term.
            float beta = inverseHelper.RegularizationParameter;
            PolarHelper polarHelper = inverseHelper.PolarHelper; 
            // A zero complex value stands in for radii beyond the profile. Its Norm() fails the
            // epsilon test, so those elements are skipped.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            switch (inverseHelper.Regularization) {
                case Regularization.ZeroOrder: {
                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

                    // Apply normalized diagonal loading and calculate an isotropic transfer function in the Fourier domain. 

                    Gray64ComplexFloatPixel scaledTransfer;  
                    if (polarHelper != null) { 
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                // At the cutoff the last complex sample is copied as a whole.
                                // Farther out the value is zero.
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero; 
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                // The real and imaginary parts are interpolated separately with
                                // the same weights, for example 0.7 and 0.3 at r = 40.3.
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;                                 
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;                                 
                            }
                            // The scale is complex here, so the transfer value is multiplied by it
                            // before Norm() is taken, and both the magnitude and the phase of the
                            // scale enter the factor.
                            scaledTransfer *= scale;
                            // Elements whose Norm() is not above float.Epsilon are left unchanged
                            // rather than divided.
                            float normO = scaledTransfer.Norm(); 
                            if (normO > float.Epsilon) {
                                // One reciprocal is shared by both parts of the factor, so the
                                // division happens once per element.
                                float normOi = 1 / (normO + beta);
                                scaledTransfer.Real = normOi * (scaledTransfer.Real + beta); 
                                // The factor has real part (Re H + beta) / (Norm + beta) and
                                // imaginary part -Im H / (Norm + beta). That is the conjugate of H
                                // with beta added to its real part, over Norm plus beta.
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                                // The image element is replaced by its product with the factor.
                                image[i] *= scaledTransfer;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float normO = scaledTransfer.Norm();
                            if (normO > float.Epsilon) {
                                float normOi = 1 / (normO + beta);
                                scaledTransfer.Real = normOi * (scaledTransfer.Real + beta); 
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);                                
                                image[i] *= scaledTransfer;
                            }
                        }
                    }
                }
                    break; 
                // First order keeps the conjugate of H but replaces beta by beta * L in the
                // denominator and drops beta from the numerator.
                case Regularization.FirstOrder: {
                    // Precompute various references to minimize dereferencing in the inner loop.
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    // The Laplacian constant is -2 for a tile, or the slice's z cosine minus 3 for
                    // a block, exactly as in the real routines.
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2; 
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer(); 
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

                    // Step 1 
                    Gray64ComplexFloatPixel scaledTransfer;  
                    if (polarHelper != null) { 
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero; 
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;                                 
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;                                 
                            }
                            scaledTransfer *= scale;
                            float normO = scaledTransfer.Norm(); 
                            // The Laplacian is looked up only for elements that pass the Norm()
                            // test, so skipped elements cost no table reads.
                            if (normO > float.Epsilon) {

                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // The factor is conj(H) / (Norm(H) + beta L). At the zero
                                // frequency L is 0, and the denominator is Norm(H) alone.
                                float normOi = 1 / (normO + beta*L);
                                // The real part keeps its sign. Negating the imaginary part
                                // through -normOi forms the conjugate.
                                scaledTransfer.Real = scaledTransfer.Real * normOi;
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                                image[i] *= scaledTransfer;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float normO = scaledTransfer.Norm();
                            // Non-polar first order reads H at the element's own index, with the
                            // same skip rule and factor.
                            if (normO > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                                float normOi = 1 / (normO + beta*L);
                                scaledTransfer.Real = scaledTransfer.Real * normOi;
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                                image[i] *= scaledTransfer;
                            }
                        }
                    }
                }
                    break; 
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Applies a multiplication of the image spectrum with a purely complex kernel spectrum. This is equivalent to
        /// a convolution of the image with the kernel in the spatial domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scale"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandPSFComplex(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, PolarHelper polarHelper) {
            // Forward complex operator: image[i] is multiplied by the scaled transfer value,
            // interpolated from the profile in polar mode.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

            // The inner braces only scope scaledTransfer to the polar branch.
            if (polarHelper != null) {
                int R = polarHelper.R;
                {
                    Gray64ComplexFloatPixel scaledTransfer;
                    for (int i = 0; i < size; i++) { 
                        float r = polarHelper.Radius(i);
                        int ri = (int)r;
                        if (ri > (R - 2)) {
                            // Radii past the last full interval take the last sample or zero, as
                            // in every polar routine here.
                            scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                        }
                        else {
                            float rf = r - ri;
                            float rc = 1f - rf;
                            scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                            scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                        }
                        // The transfer value is multiplied by the scale first, and that product
                        // then multiplies the image element in place.
                        image[i] *= scaledTransfer*scale;
                    }
                }
            } else {
                // Non-polar mode needs the transfer buffer to hold one complex value per image
                // element.
                for (int i = 0; i < size; i++) {
                    image[i] *= transfer[i] * scale;
                }
            }
        }

        /// <summary>
        /// Applies a phase realignment of an image mapping the spectrum to the Dirac delta in the spatial domain. The flagged polarHelper parameter must not be used in from
        /// the function method.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandPhaseCorrelation(IntPtr dftImage, IntPtr transferFunction, int size, PolarHelper polarHelper) {
            // Phase correlation replaces the image spectrum by the normalized cross-power spectrum
            // with the reference held in transferFunction.
            Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();
           
            // Polar mode throws before any element changes, so the reference must be a full
            // spectrum of the same length as the image.
            if (polarHelper != null) {
                throw new ArgumentException("Phase correlation with polar reference not implemented"); 
            }

            for (int i = 0; i < size; i++) {
                    // Working on a copy of the reference value leaves the reference buffer
                    // untouched. Negating the imaginary part conjugates it.
                    Gray64ComplexFloatPixel transferConj = transfer[i]; 
                    transferConj.Imaginary = -transferConj.Imaginary; 
                    // The product of the conjugated reference and the image carries the phase
                    // difference between the two spectra at this frequency.
                    transferConj *= image[i]; 
                    float mag = transferConj.Abs();
                    // Dividing by the magnitude keeps only the phase. A product of 3 + 4i with
                    // magnitude 5 becomes 0.6 + 0.8i. A zero product keeps factor 1 and stays zero
                    // instead of becoming NaN.
                    mag = (mag > 0) ? 1 / mag : 1;
                    transferConj.Real *= mag;
                    transferConj.Imaginary *= mag;
                    // The result overwrites the image in place, and only the reference buffer is
                    // read.
                    image[i] = transferConj; 
            }
        }
        
        /// <summary>
        /// Applies a multiplication of the image spectrum with the complex conjugate of a purely complex kernel spectrum. This is equivalent to
        /// a convolution of the image with the adjoint kernelin the spatial domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scale"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandAdjointPSFComplex(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, PolarHelper polarHelper) {
            // Adjoint complex operator: each image element is multiplied by the conjugated
            // transfer value and the scale.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();
            Gray64ComplexFloatPixel scaledTransfer; 
            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) { 
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    if (ri > (R - 2)) {
                        // At the cutoff the conjugate is taken after the last sample is selected.
                        // The zero value beyond it stays zero.
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                        scaledTransfer.Imaginary = -scaledTransfer.Imaginary;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        // Negating the blended imaginary part equals blending the conjugated
                        // samples, because interpolation is linear.
                        scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                        scaledTransfer.Imaginary = -(transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf);
                    }
                    // In the polar branch the conjugate is scaled, so the factor is conj(H) *
                    // scale.
                    image[i] *= scaledTransfer * scale;
                }
            } else {
                for (int i = 0; i < size; i++) {
                    // The non-polar branch also conjugates the raw transfer value before scaling,
                    // giving conj(H) * scale.
                    scaledTransfer = transfer[i];
                    scaledTransfer.Imaginary = -scaledTransfer.Imaginary;
                    image[i] *= scaledTransfer * scale;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the image spectrum with the square of a purely complex kernel spectrum. This is equivalent to an
        /// evaluation of the auto-correlation of the PSF of the imaging system and an auto-convolution in the image domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandACorrPSFComplex(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scaleFactor, int size, PolarHelper polarHelper) {
            // Autocorrelation for a complex transfer function: the image is multiplied by the real
            // value Norm() of the scaled transfer value.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) {
                    Gray64ComplexFloatPixel scaledTransfer;
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                        scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                    }
                    // The scale is applied before Norm() is taken, so a complex scale changes the
                    // factor through its magnitude.
                    scaledTransfer = scaledTransfer*scaleFactor;
                    // Both parts get the same real factor, so the image keeps its
                    // real-to-imaginary ratio and only its size changes.
                    float mag = scaledTransfer.Norm();
                    image[i].Real *= mag;
                    image[i].Imaginary *= mag; 
                }
            } else {
                for (int i = 0; i < size; i++) {
                    // The non-polar branch forms the scaled product and its Norm() in one
                    // expression per element.
                    float mag = (transfer[i]*scaleFactor).Norm();
                    image[i].Real *= mag;
                    image[i].Imaginary *= mag; 
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the BGR image spectrum with a purely complex kernel spectrum. This is equivalent to
        /// a convolution of the image with the kernel in the spatial domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scale"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandPSFComplexBGR(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, PolarHelper polarHelper) {
            // Colour forward operator: one complex grey transfer value per element is spread over
            // the three channels.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();
            if (polarHelper != null) {
                int R = polarHelper.R;
                {
                    Gray64ComplexFloatPixel sts;
                    for (int i = 0; i < size; i++) { 
                        float r = polarHelper.Radius(i);
                        int ri = (int)r;
                        if (ri > (R - 2)) {
                            // sts holds the interpolated, then scaled, transfer value. The cutoff
                            // rule is the same as in the grey routine.
                            sts = (ri == R - 1) ? transfer[ri] : zero;
                        }
                        else {
                            float rf = r - ri;
                            float rc = 1f - rf;
                            sts.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                            sts.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                        }
                        // The scale is applied once per element, before the value is copied into
                        // the channels.
                        sts *= scale;
                        // The grey transfer value is copied into blue, green and red, so every
                        // channel is multiplied by the same complex factor.
                        Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(sts, sts, sts);
                        image[i] *= temp;
                    }
                }
            } else {
                for (int i = 0; i < size; i++) {
                    // Non-polar mode reads one complex grey transfer value per colour pixel.
                    Gray64ComplexFloatPixel sts = transfer[i] * scale; 
                    Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(sts, sts, sts);
                    image[i] *= temp;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the BGR image spectrum with the complex conjugate of a purely complex kernel spectrum. This is equivalent to
        /// a convolution of the image with the adjoint kernel in the spatial domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scale"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandAdjointPSFComplexBGR(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, PolarHelper polarHelper) {
            // Colour adjoint operator: the conjugated transfer value is applied equally to all
            // three channels.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();
            Gray64ComplexFloatPixel sts; 
            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) { 
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    // In polar mode the conjugate is formed from the profile before scaling,
                    // giving conj(H) * scale.
                    if (ri > (R - 2)) {
                        sts = (ri == R - 1) ? transfer[ri] : zero;
                        sts.Imaginary = -sts.Imaginary;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        sts.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                        sts.Imaginary = -(transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf);
                    }
                    // The scale multiplies the already conjugated value.
                    sts *= scale; 
                    Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(sts, sts, sts);
                    image[i] *= temp;
                }
            } else {
                for (int i = 0; i < size; i++) {
                    // This branch conjugates the raw transfer value and then scales it, so the
                    // factor is conj(H) * scale.
                    sts = transfer[i];
                    sts.Imaginary = -sts.Imaginary;
                    sts *= scale;
                    Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(sts, sts, sts);
                    image[i] *= temp;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the BGR image spectrum with the square of a purely complex kernel spectrum. This is equivalent to an
        /// evaluation of the auto-correlation of the PSF of the imaging system and an auto-convolution in the image domain.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="size"></param>
        /// <param name="polarHelper"></param>
        private static unsafe void OperandACorrPSFComplexBGR(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scaleFactor, int size, PolarHelper polarHelper) {
            // Colour autocorrelation: the real Norm() of the scaled transfer value scales all six
            // parts of each pixel.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < size; i++) {
                    Gray64ComplexFloatPixel scaledTransfer;
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                        scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                    }
                    scaledTransfer = scaledTransfer*scaleFactor;
                    // One real factor per element is shared by all three channels and both parts.
                    float mag = scaledTransfer.Norm();
                    image[i].RealBlue *= mag; 
                    image[i].RealGreen *= mag; 
                    image[i].RealRed *= mag; 
                    image[i].ImaginaryBlue *= mag;
                    image[i].ImaginaryGreen *= mag;
                    image[i].ImaginaryRed *= mag;
                }
            } else {
                for (int i = 0; i < size; i++) {
                    // Non-polar mode computes the same factor from the transfer value at the
                    // element's index.
                    float mag = (transfer[i]* scaleFactor).Norm();
                    image[i].RealBlue *= mag; 
                    image[i].RealGreen *= mag; 
                    image[i].RealRed *= mag; 
                    image[i].ImaginaryBlue *= mag;
                    image[i].ImaginaryGreen *= mag;
                    image[i].ImaginaryRed *= mag;
                }
            }
        }

        /// <summary>
        /// Applies a multiplication of the BGR image spectrum with the regularized inverse of the spectrum of a purely complex transfer function.
        /// This is equivalent to applying the inverse operator to the measured image, using the regularization defined in the inverseHelper structure.
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scale"></param>
        /// <param name="size"></param>
        /// <param name="inverseHelper"></param>
        private static unsafe void OperandInversePSFComplexBGR(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, InverseHelper inverseHelper) {
            // Colour form of OperandInversePSFComplex. One regularized complex factor per element
            // is spread to all channels, and elements whose Norm() does not exceed float.Epsilon
            // are left unchanged.
            float beta = inverseHelper.RegularizationParameter;
            PolarHelper polarHelper = inverseHelper.PolarHelper;
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            switch (inverseHelper.Regularization) {
                // The zero-order factor is ((Re H + beta) - i Im H) / (Norm(H) + beta), with H the
                // scaled transfer value.
                case Regularization.ZeroOrder: {
                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

                    Gray64ComplexFloatPixel scaledTransfer;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                            }
                            scaledTransfer *= scale;
                            float normO = scaledTransfer.Norm();
                            if (normO > float.Epsilon) {
                                // The shared reciprocal gives both parts of the factor from one
                                // division.
                                float normOi = 1 / (normO + beta);
                                scaledTransfer.Real = normOi * (scaledTransfer.Real + beta);
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                                // The same regularized factor is copied into all three channels
                                // before the multiply.
                                Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(scaledTransfer, scaledTransfer, scaledTransfer);
                                image[i] *= temp;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float normO = scaledTransfer.Norm();
                            // Non-polar mode applies the same zero-order factor and skip rule with
                            // H read at the element's index.
                            if (normO > float.Epsilon) {
                                float normOi = 1 / (normO + beta);
                                scaledTransfer.Real = normOi * (scaledTransfer.Real + beta);
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                                Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(scaledTransfer, scaledTransfer, scaledTransfer);
                                image[i] *= temp;
                            }
                        }
                    }
                }
                    break;
                // First order for colour images uses conj(H) / (Norm(H) + beta L), with L taken
                // from the Laplace helper's cosine tables.
                case Regularization.FirstOrder: {
                    // Precompute various references to minimize dereferencing in the inner loop.
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2;
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

                    Gray64ComplexFloatPixel scaledTransfer;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                            }
                            scaledTransfer *= scale;
                            float normO = scaledTransfer.Norm();
                            // The Laplacian is evaluated only where the Norm() test passes, and
                            // skipped pixels keep all channels unchanged.
                            if (normO > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // At the zero frequency L is 0, so this is 1 / Norm(H). At higher
                                // frequencies beta * L increases the damping.
                                float normOi = 1 / (normO + beta*L);
                                scaledTransfer.Real = scaledTransfer.Real * normOi;
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                                Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(scaledTransfer, scaledTransfer, scaledTransfer);
                                image[i] *= temp;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float normO = scaledTransfer.Norm();
                            // Non-polar first order uses the transfer value at the element's own
                            // index, with the same rules.
                            if (normO > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8 * (cosine[0][ii] + cosine[1][jj] + dimScale);

                                float normOi = 1 / (normO + beta*L);
                                scaledTransfer.Real = scaledTransfer.Real * normOi;
                                scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                                Bgr192ComplexFloatPixel temp = new Bgr192ComplexFloatPixel(scaledTransfer, scaledTransfer, scaledTransfer);
                                image[i] *= temp;
                            }
                        }
                    }
                }
                    break;
                default: throw new NotImplementedException();
            }
        }

        #endregion OperandPSF...

        #region GCV

        /// <summary>
        /// This computes the GCV sums A, B and C for the case that an spatially variant realization of the inverse operator is applied, 
        /// i.e., for a 1st regularization order. In turn there are three DFT convolutions necessary: 
        /// 1.) The convolution of the input image (unless scaled een if scaledes by the factor 1).
        /// 2.) The evaluation of a step with op as optical transfer function. 
        /// 3.) Lastly another evaluation of a step with the corresponding OTF of the adjoint imaging operator.. 
        /// </summary>
        /// <param name="dftImage"></param>ftImage2d The DFT 2d inImage2d after convolving with the point-spread function.
        /// <param name="transferFunction"></param> The transfer function image.
        /// <param name="scaleFactor"></param>A scaling factor for the output in case the inverse operator was used.
        /// <param name="regularizationParameter"></param> The regularization parameter for incremental diagnol loading in case the inverse operator was used.
        /// <param name="sumA"></param>One of three sums from the GCV calculation.
        /// <param name="sumB"></param>One of three sums from the GCV calculation.
        /// <param name="sumC"></param>One of three sums from the GCV calculation.To be evaluated in the calling function (not necessary here.
        /// <param name="regularization"></param> Additional regularization method in case the inverse operator was used.
        /// <param name="tileContext"></param> Contains the borders, dimensions and rotation angle for the input image.
        /// <param name="tfisPolar"></param> Indicated whether the transfer function describes a polar (isotropic) function.
        public static void GCV(Image2dData dftImage, Image2dData transferFunction, Gray64ComplexFloatPixel scaleFactor, float regularizationParameter, out double sumA, out double sumB, out double sumC, Regularization regularization, TileContext tileContext, bool tfisPolar, bool complexOperand = false) {
            // The tile overload runs at z position 0. Its three sums come back through the out
            // parameters.
            DFTDomainNumerics.GCV(dftImage, transferFunction, scaleFactor, regularizationParameter, out sumA, out sumB, out sumC, regularization, tileContext, tfisPolar, 0, complexOperand);
        }

        /// <summary>
        /// This computes the GCV sums A, B and C for the case that an spatially variant realization of the inverse operator is applied, 
        /// i.e., for a 1st regularization order. In turn there are three DFT convolutions necessary: 
        /// 1.) The convolution of the input image (unless scaled een if scaledes by the factor 1).
        /// 2.) The evaluation of a step with op as optical transfer function. 
        /// 3.) Lastly another evaluation of a step with the corresponding OTF of the adjoint imaging operator.. 
        /// </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scaleFactor"></param>
        /// <param name="regularizationParameter"></param>
        /// <param name="sumA"></param>
        /// <param name="sumB"></param>
        /// <param name="sumC"></param>
        /// <param name="regularization"></param>
        /// <param name="tilingContext"></param>
        /// <param name="tfisPolar"></param>
        /// <param name="zPos"></param>
        private static void GCV(Image2dData dftImage, Image2dData transferFunction, Gray64ComplexFloatPixel scaleFactor, float regularizationParameter, out double sumA, out double sumB, out double sumC, Regularization regularization, object tilingContext, bool tfisPolar, int zPos, bool complexOperand) {
            // The out parameters must be assigned before the method returns. They are set to zero
            // here, and the real values are copied from the helper at the end.
            sumA = sumB = sumC = 0;
            // Element count for the GCV loops, derived as in Convolution from buffer size and
            // bytes per pixel.
            int operationBufferSize = dftImage.BufferSize / dftImage.GetBytesPerPixel();
            int transferFunctionBufferSize = transferFunction.BufferSize / transferFunction.GetBytesPerPixel();

            // A polar profile is used only for a single-row transfer function flagged as polar.
            // complexOperand true makes the PolarHelper constructor throw.
            PolarHelper polarHelper = null;
            if (transferFunction.height == 1) {
                if (tfisPolar) {
                    polarHelper = new PolarHelper(tilingContext, transferFunction.TotalWidth, complexOperand);
                }
            }

            // The GCVHelper is how the unsafe routines return their sums. The LaplaceHelper is
            // built for every order except zero order, the one whose loops do not need cosine
            // tables.
            var inverseHelper = new InverseHelper {
                PolarHelper = polarHelper,
                GCVHelper = new GCVHelper(tilingContext, complexOperand),
                LaplaceHelper = (regularization != Regularization.ZeroOrder) ? new LaplaceHelper(tilingContext, zPos, complexOperand) : null,
                Regularization = regularization,
                RegularizationParameter = regularizationParameter
            };

            // Dispatch covers grey and BGR spectra with real or complex grey transfer functions.
            // There is no phase-correlation or BGR-transfer case here.
            switch (dftImage.PixelType) {
                case PixelType.Gray64ComplexFloat: {
                    switch (transferFunction.PixelType) {
                        // A real transfer function passes only scaleFactor.Real, so an imaginary
                        // part of the scale has no effect here.
                        case PixelType.Gray32Float: {
                            GCV_PSFReal(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real, operationBufferSize, 
                            inverseHelper);
                        }
                            break;
                        // The complex path also fills SumC, from the imaginary part of its
                        // weights.
                        case PixelType.Gray64ComplexFloat: {
                            GCV_PSFComplex(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, inverseHelper);
                        }
                            break;
                        default:
                            throw new InvalidOperationException(
                                "Transfer function can only be real or complex, no RGB or integer types are allowed");
                    }

                }
                    break;
                case PixelType.Bgr192ComplexFloat: {
                    switch (transferFunction.PixelType) {
                        // Colour spectra with a real transfer function share the real weights of
                        // the grey case, with one magnitude per pixel.
                        case PixelType.Gray32Float: {
                            GCV_PSFRealBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor.Real, operationBufferSize, 
                            inverseHelper);
                        }
                            break;
                        // Colour spectra with a complex transfer function fill all three sums.
                        case PixelType.Gray64ComplexFloat: {
                            GCV_PSFComplexBGR(dftImage.GetDataBuffer(), transferFunction.GetDataBuffer(), scaleFactor, operationBufferSize, inverseHelper);
                        }
                            break;
                        default:
                            throw new InvalidOperationException(
                                "Transfer function can only be real or complex, no RGB or integer types are allowed");
                    }

                }
                    break;
                default:
                    // Non-complex input throws before any sum is computed.
                    throw new ImageProcessingInputException("GCV2d", Localizer.Instance.GetString("ImageProcessing_InputIsNotComplex", "Input is not complex valued."));
            }

            // The sums are read back after the routine has run. For a real transfer function, SumC
            // is never written and stays at the 0 set when the GCVHelper was initialized.
            sumA = inverseHelper.GCVHelper.SumA;
            sumB = inverseHelper.GCVHelper.SumB;
            sumC = inverseHelper.GCVHelper.SumC;
        }


        /// <summary>
        /// Accumulates the GCV sums for a grey spectrum and a complex transfer function, then
        /// stores them in the helper. In zero order, with w = conj(H) - 1 and m = Norm(H) + beta,
        /// each element with Norm(H) above float.Epsilon adds p * Norm(w) * Norm(Y) / m^2 to A and
        /// p * Re w / m and p * Im w / m to B and C. Here p is the Parseval weight and Y the image
        /// value. First order uses L in place of w and beta * L in place of beta, and leaves C at
        /// zero.
        /// </summary>
        private static unsafe void GCV_PSFComplex(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, InverseHelper inverseHelper) {
            PolarHelper polarHelper = inverseHelper.PolarHelper;
            GCVHelper gcvHelper = inverseHelper.GCVHelper;
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f); 
            float beta = inverseHelper.RegularizationParameter;

            // The sums accumulate in doubles, so many small float terms do not lose precision. The
            // helper is written once, after the loops.
            double sumA = 0, sumB = 0, sumC = 0;

            // Get the evaluations by calculating the convolution of the OTF and the selected DFT image with the 
            // GCV numerator in the parameter space. This computes for the 1-step operator 
            switch (inverseHelper.Regularization) {
                // Zero order uses the same factor structure as OperandInversePSFComplex, so these
                // sums describe that operator.
                case Regularization.ZeroOrder:{
                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

                    Gray64ComplexFloatPixel scaledTransfer, evalWeight;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf; 
                            }
                            scaledTransfer *= scale;
                            // Norm() of the scaled transfer value drives both the skip test and
                            // the denominator.
                            float mag = scaledTransfer.Norm();
                            // Elements whose transfer value vanishes contribute nothing to any
                            // sum.
                            if (mag > float.Epsilon) {
                                // evalWeight is conj(H) - 1. For H = 0.8 + 0.1i it is -0.2 - 0.1i.
                                evalWeight.Real = scaledTransfer.Real - 1f; 
                                evalWeight.Imaginary =  -scaledTransfer.Imaginary;                                
                                
                                // Norm() of the weight and of the image value enter sum A as a
                                // product.
                                float evalWeightMag = evalWeight.Norm(); 
                                float imageMag = image[i].Norm();
                                // The zero-order denominator Norm(H) + beta is the same one the
                                // inverse operator uses.
                                float mod = mag + beta;

                                // Interior columns of a half spectrum count twice, so they also
                                // stand for their mirrored bins. See GetParsevalFactor.
                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                // Sum A divides by the squared denominator, so elements where
                                // Norm(H) is small relative to beta add little.
                                sumA += parsFact * evalWeightMag*imageMag / (mod * mod);
                                // Sums B and C collect the real and imaginary parts of the weight
                                // over the denominator, without any image data.
                                sumB += parsFact * evalWeight.Real / mod;
                                sumC += parsFact * evalWeight.Imaginary / mod;
                            }
                        }
                    }
                    else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float mag = scaledTransfer.Norm();
                            if (mag > float.Epsilon) {
                                evalWeight.Real = scaledTransfer.Real - 1f;
                                evalWeight.Imaginary = -scaledTransfer.Imaginary; 
                                float evalWeightMag = evalWeight.Norm();
                                float imageMag = image[i].Norm();
                                float mod = mag + beta;

                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                sumA += parsFact * evalWeightMag*imageMag / (mod * mod);
                                sumB += parsFact * evalWeight.Real / mod;
                                sumC += parsFact * evalWeight.Imaginary / mod;

                            }
                        }
                    }
                }
                    break;
                // First order: the cosine tables supply L at each frequency. Only A and B are
                // accumulated, and C stays zero.
                case Regularization.FirstOrder:{
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2; 
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

                    Gray64ComplexFloatPixel scaledTransfer;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf; 
                            }
                            scaledTransfer *= scale;
                            float mag = scaledTransfer.Norm();
                            // The Laplacian is looked up only for elements that pass the Norm()
                            // test.
                            if (mag > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                // L follows the same formula as in the inverse routines, 0 at the
                                // zero frequency and at most 32 in 2D or 48 in 3D.
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm();
                                // The first-order denominator Norm(H) + beta * L matches the one
                                // used by the complex first-order inverse.
                                float mod = mag + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                // A weights the squared Laplacian with the image magnitude over
                                // the squared denominator. B is L over the denominator.
                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    } else {
                        // Non-polar first order reads H at the element's own index, with the same
                        // terms.
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float mag = scaledTransfer.Norm();
                            if (mag > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm();
                                float mod = mag + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    }
                }
                    break;
                default:
                    throw new NotImplementedException();

            }
            // Sums A and B require an additional normalization, whereas sum C is independent of the evaluation of the norms (calculated anyway in the caller function)         
            gcvHelper.SumA = sumA;
            gcvHelper.SumB = sumB;
            gcvHelper.SumC = sumC;
        }

        /// <summary>
        /// Real-transfer GCV sums. In zero order, each element with positive scaled H adds p * (H -
        /// 1)^2 * Norm(Y) / (H^2 + beta)^2 to A and p * (H - 1) / (H^2 + beta) to B. For example, H
        /// = 0.5, beta = 0.01 and p = 2 give B a term of 2 * -0.5 / 0.26 ≈ -3.85. First order uses
        /// L and beta * L instead.
        /// </summary>
        private static unsafe void GCV_PSFReal(IntPtr dftImage, IntPtr transferFunction, float scale, int size, InverseHelper inverseHelper) {
            PolarHelper polarHelper = inverseHelper.PolarHelper;
            GCVHelper gcvHelper = inverseHelper.GCVHelper;
            float beta = inverseHelper.RegularizationParameter;
            // No C sum exists for a real transfer function, and the helper's SumC keeps its
            // initial zero.
            double sumA = 0, sumB = 0;

            // Get the evaluations by calculating the convolution of the OTF and the selected DFT image with the 
            // GCV numerator in the parameter space. This computes for the 1-step operator 
            switch (inverseHelper.Regularization) {
                case Regularization.ZeroOrder: {
                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
                    float* transfer = (float*)transferFunction.ToPointer();
                    float scaledTransfer;
                    float evalWeight;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0;
                            }
                            else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                            }
                            scaledTransfer *= scale;
                            // Non-positive scaled values are skipped, matching the elements the
                            // real inverse leaves unchanged.
                            if (scaledTransfer > float.Epsilon) {
                                // The weight H - 1 is 0 where H is 1, so a frequency passed
                                // unchanged adds nothing to A or B.
                                evalWeight = scaledTransfer - 1f;
                                float imageMag = image[i].Norm();
                                // The denominator H^2 + beta is the one in the real zero-order
                                // inverse factor (H + beta) / (H^2 + beta).
                                float mod = scaledTransfer*scaledTransfer + beta;
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                // With H = 0.5, beta = 0.01 and p = 2, A gains 2 * 0.25 * Norm(Y)
                                // / 0.0676 ≈ 7.40 * Norm(Y).
                                sumA += parsFact * evalWeight * evalWeight * imageMag / (mod * mod);
                                // B carries the sign of H - 1, so frequencies with H below 1 add
                                // negative terms.
                                sumB += parsFact * evalWeight / mod;
                            }
                        }
                    }
                    else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            if (scaledTransfer > float.Epsilon) {
                                evalWeight = scaledTransfer - 1f;
                                float imageMag = image[i].Norm();
                                float mod = scaledTransfer*scaledTransfer + beta;
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                sumA += parsFact * evalWeight * evalWeight * imageMag / (mod * mod);
                                sumB += parsFact * evalWeight / mod;

                            }
                        }
                    }
                }
                    break;
                // First order uses the cosine tables of the Laplace helper. The constant is -2 for
                // tiles, or the z cosine minus 3 for blocks.
                case Regularization.FirstOrder: {
                    // Precompute various references to minimize dereferencing in the inner loop.
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2; 
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Gray64ComplexFloatPixel* image = (Gray64ComplexFloatPixel*)dftImage.ToPointer();
                    float* transfer = (float*)transferFunction.ToPointer();

                    float scaledTransfer;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0;
                            }
                            else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                            }
                            scaledTransfer *= scale;
                            // Skipping non-positive H also keeps the zero-frequency term, where L
                            // is 0, from becoming 0 / 0.
                            if (scaledTransfer > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm();
                                // The denominator H^2 + beta * L matches the real first-order
                                // inverse H / (H^2 + beta L).
                                float mod = scaledTransfer*scaledTransfer + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                // With L = 8, H = 0.5, beta = 0.01 and p = 1, the denominator is
                                // 0.33. A gains 64 * Norm(Y) / 0.1089 ≈ 588 * Norm(Y), and B gains
                                // 8 / 0.33 ≈ 24.2.
                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            if (scaledTransfer > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm();
                                float mod = scaledTransfer*scaledTransfer + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    }
                }
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Sums A and B require an additional normalization, whereas sum C is independent of the evaluation of the norms (calculated anyway in the caller function)         
            gcvHelper.SumA = sumA;
            gcvHelper.SumB = sumB;
        }

        /// <summary>
        /// Colour form of GCV_PSFComplex. The weights depend only on the grey transfer value, and
        /// the image enters through one grey magnitude per pixel.
        /// </summary>
        private static unsafe void GCV_PSFComplexBGR(IntPtr dftImage, IntPtr transferFunction, Gray64ComplexFloatPixel scale, int size, InverseHelper inverseHelper) {
            PolarHelper polarHelper = inverseHelper.PolarHelper;
            GCVHelper gcvHelper = inverseHelper.GCVHelper;
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f); 
            float beta = inverseHelper.RegularizationParameter;

            double sumA = 0, sumB = 0, sumC = 0;
            // Get the evaluations by calculating the convolution of the OTF and the selected DFT image with the 
            // GCV numerator in the parameter space. This computes for the 1-step operator 
            switch (inverseHelper.Regularization) {
                case Regularization.ZeroOrder: {
                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();
                    Gray64ComplexFloatPixel scaledTransfer, evalWeight;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf; 
                            }
                            scaledTransfer *= scale;
                            float mag = scaledTransfer.Norm();
                            if (mag > float.Epsilon) {
                                evalWeight.Real = scaledTransfer.Real - 1f; 
                                evalWeight.Imaginary =  -scaledTransfer.Imaginary;                                
                                
                                float evalWeightMag = evalWeight.Norm(); 
                                // The colour Norm() is converted to a single grey value, so each
                                // pixel adds one magnitude to A rather than three.
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                // The denominator is the same one the colour zero-order inverse
                                // uses.
                                float mod = mag + beta;

                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                sumA += parsFact * evalWeightMag*imageMag / (mod * mod);
                                sumB += parsFact * evalWeight.Real / mod;
                                sumC += parsFact * evalWeight.Imaginary / mod;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float mag = scaledTransfer.Norm();
                            if (mag > float.Epsilon) {
                                evalWeight.Real = scaledTransfer.Real - 1f;
                                evalWeight.Imaginary = -scaledTransfer.Imaginary; 
                                float evalWeightMag = evalWeight.Norm();
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                float mod = mag + beta;

                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                sumA += parsFact * evalWeightMag*imageMag / (mod * mod);
                                sumB += parsFact * evalWeight.Real / mod;
                                sumC += parsFact * evalWeight.Imaginary / mod;

                            }
                        }
                    }
                }
                    break;
                // First order fills A and B from the Laplacian, and C stays at zero for colour
                // images as well.
                case Regularization.FirstOrder: {
                    // Precompute various references to minimize dereferencing in the inner loop.
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2; 
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
                    Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)transferFunction.ToPointer();

                    Gray64ComplexFloatPixel scaledTransfer;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                                scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf; 
                            }
                            scaledTransfer *= scale;
                            float mag = scaledTransfer.Norm();
                            if (mag > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                // The denominator Norm(H) + beta * L matches the one in
                                // OperandInversePSFComplexBGR.
                                float mod = mag + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            float mag = scaledTransfer.Norm();
                            if (mag > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                float mod = mag + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);
                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    }
                }
                    break;
                default:
                    throw new NotImplementedException();

            }
            // Sums A and B require an additional normalization, whereas sum C is independent of the evaluation of the norms (calculated anyway in the caller function)         
            gcvHelper.SumA = sumA;
            gcvHelper.SumB = sumB;
            gcvHelper.SumC = sumC;
        }

        /// <summary>
        /// This computes the GCV sums for the incremental diagnolly loaded inverse operator (1st regularization order): 
        ///  </summary>
        /// <param name="dftImage"></param>
        /// <param name="transferFunction"></param>
        /// <param name="scale"></param>
        /// <param name="size"></param>
        /// <param name="inverseHelper"></param>
        private static unsafe void GCV_PSFRealBGR(IntPtr dftImage, IntPtr transferFunction, float scale, int size, InverseHelper inverseHelper) {
            // Real-transfer GCV for colour spectra. The weights are those of GCV_PSFReal, and the
            // image magnitude is reduced to one grey value per pixel.
            PolarHelper polarHelper = inverseHelper.PolarHelper;
            GCVHelper gcvHelper = inverseHelper.GCVHelper;
            float beta = inverseHelper.RegularizationParameter;
            double sumA = 0, sumB = 0;

            // Get the evaluations by calculating the convolution of the OTF and the selected DFT image with the 
            // GCV numerator in the parameter space. This computes for the 1-step operator 
            switch (inverseHelper.Regularization) {
                case Regularization.ZeroOrder: {
                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
                    float* transfer = (float*)transferFunction.ToPointer();
                    float scaledTransfer;
                    float evalWeight;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0;
                            }
                            else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                            }
                            scaledTransfer *= scale;
                            if (scaledTransfer > float.Epsilon) {
                                evalWeight = scaledTransfer - 1f;
                                // The colour magnitude is turned into a single float before it is
                                // weighted.
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                float mod = scaledTransfer*scaledTransfer + beta;
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                // As in the grey case, the squared weight (H - 1)^2 makes A zero
                                // wherever H is exactly 1.
                                sumA += parsFact * evalWeight * evalWeight * imageMag / (mod * mod);
                                sumB += parsFact * evalWeight / mod;
                            }
                        }
                    }
                    else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            if (scaledTransfer > float.Epsilon) {
                                evalWeight = scaledTransfer - 1f;
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                float mod = scaledTransfer*scaledTransfer + beta;
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                sumA += parsFact * evalWeight * evalWeight * imageMag / (mod * mod);
                                sumB += parsFact * evalWeight / mod;

                            }
                        }
                    }
                }
                    break;
                // First-order colour sums use the same L lookup and index mapping as the grey
                // routines.
                case Regularization.FirstOrder: {
                    // Precompute various references to minimize dereferencing in the inner loop.
                    float[][] cosine = inverseHelper.LaplaceHelper.CosUVW;
                    float dimScale = cosine.Length == 3 ? cosine[2][inverseHelper.LaplaceHelper.zPos] - 3 : -2; 
                    int X = inverseHelper.LaplaceHelper.X;
                    int Xs = inverseHelper.LaplaceHelper.Xs;
                    int Ys = inverseHelper.LaplaceHelper.Ys;

                    Bgr192ComplexFloatPixel* image = (Bgr192ComplexFloatPixel*)dftImage.ToPointer();
                    float* transfer = (float*)transferFunction.ToPointer();

                    float scaledTransfer;
                    if (polarHelper != null) {
                        int R = polarHelper.R;
                        for (int i = 0; i < size; i++) {
                            float r = polarHelper.Radius(i);
                            int ri = (int)r;
                            if (ri > (R - 2)) {
                                scaledTransfer = (ri == R - 1) ? transfer[ri] : 0;
                            } else {
                                float rf = r - ri;
                                float rc = 1f - rf;
                                scaledTransfer = transfer[ri] * rc + transfer[ri + 1] * rf;
                            }
                            scaledTransfer *= scale;
                            if (scaledTransfer > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                float mod = scaledTransfer*scaledTransfer + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                // A and B gain the same Laplacian terms as GCV_PSFReal, with the
                                // colour magnitude in A.
                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    } else {
                        for (int i = 0; i < size; i++) {
                            scaledTransfer = transfer[i] * scale;
                            if (scaledTransfer > float.Epsilon) {
                                int ii = i % X + Xs;
                                int jj = i / X + Ys;
                                float L = -8* (cosine[0][ii] + cosine[1][jj] + dimScale);

                                // Evaluate the image dependent part of the expression for A
                                float imageMag = image[i].Norm().ToGray32FloatPixel().Value;
                                float mod = scaledTransfer*scaledTransfer + beta*L; // Evaluate sigma^2 + beta (bI - op[x])
                                float parsFact = gcvHelper.GetParsevalFactor(i);

                                sumA += parsFact * L*L*imageMag / (mod * mod);
                                sumB += parsFact * L / mod;
                            }
                        }
                    }
                }
                    break;
                default:
                    throw new NotImplementedException();
            }
            // Sums A and B require an additional normalization, whereas sum C is independent of the evaluation of the norms (calculated anyway in the caller function)         
            gcvHelper.SumA = sumA;
            gcvHelper.SumB = sumB;
        }

        /// <summary>
        /// This computes the GCV sums A, B and C for the case that an spatially variant realization of the inverse operator is applied, 
        /// i.e., for a 1st regularization order. In turn there are three DFT convolutions necessary: 
        /// 1.) The convolution of the input image (unless scaled een if scaledes by the factor 1).
        /// 2.) The evaluation of a step with op as optical transfer function. 
        /// 3.) Lastly another evaluation of a step with the corresponding OTF of the adjoint imaging operator.. 
        /// </summary>
        /// <param name="dftImage"></param>ftImage2d The DFT 2d inImage2d after convolving with the point-spread function.
        /// <param name="transferFunction"></param> The transfer function image.
        /// <param name="scaleFactor"></param>A scaling factor for the output in case the inverse operator was used.
        /// <param name="regularizationParameter"></param> The regularization parameter for incremental diagnol loading in case the inverse operator was used.
        /// <param name="sumA"></param>One of three sums from the GCV calculation.
        /// <param name="sumB"></param>One of three sums from the GCV calculation.
        /// <param name="sumC"></param>One of three sums from the GCV calculation.To be evaluated in the calling function (not necessary here.
        /// <param name="regularization"></param> Additional regularization method in case the inverse operator was used.
        /// <param name="blockContext"></param> Contains the borders, dimensions and rotation angle for the input image.
        /// <param name="tfisPolar"></param> Indicated whether the transfer function describes a polar (isotropic) function.
        public static void GCV(Image3dData dftImage, Image3dData transferFunction, Gray64ComplexFloatPixel scaleFactor, float regularizationParameter, out double sumA, out double sumB, out double sumC, Regularization regularization, BlockContext blockContext, bool tfisPolar, bool complexOperand = false ) {
            // The totals start at zero, because each slice's sums are added below.
            sumA = sumB = sumC = 0;

            // Only slices present in both volumes contribute, so a depth of 0 in either returns
            // three zeros.
            var slices = Math.Min(dftImage.depth, transferFunction.depth);
            // This repeats the polar test of the 2D path, so the slice offset below is applied
            // only when a polar helper will be built.
            bool isPolar = transferFunction.height == 1 && tfisPolar;

            for (var z = 0; z < slices; z++)
            {
                // For a polar profile the transfer slice is chosen by absolute z, block start plus
                // local slice. The block's z offset must therefore fall inside the transfer
                // volume. A non-polar transfer function is read at the same local slice.
                int tfz = z + ((isPolar)? blockContext.InputBox.Z : 0);
                double outSumA, outSumB, outSumC; 
                // Each slice is evaluated as a 2D problem with the block context and local z,
                // which LaplaceHelper turns into an absolute z for its cosine table.
                DFTDomainNumerics.GCV(
                    dftImage.GetImage2dDataSlice(z),
                    transferFunction.GetImage2dDataSlice(tfz),
                    scaleFactor,
                    regularizationParameter,
                    out outSumA,
                    out outSumB,
                    out outSumC,
                    regularization,
                    blockContext,
                    tfisPolar,
                    z, 
                    complexOperand);

                // Slice sums are simply added, so the totals are sums over the whole block, not
                // averages.
                sumA += outSumA;
                sumB += outSumB;
                sumC += outSumC; 
            }
        }

        /// <summary>
        /// This computes the neighbour summed image for the STED variant of the confocal microscope.
        /// </summary>
        /// <param name="inputData"></param>
        /// <param name="outputData"></param>
        /// <param name="inputUpper"></param>
        /// <param name="inputLower"></param>
        /// <param name="otfUpper"></param>
        /// <param name="otfLower"></param>
        /// <param name="scaleUpper"></param>
        /// <param name="scaleLower"></param>
        /// <param name="tfIsPolar"></param>
        /// <param name="tilingContext"></param>
        public static void OperandNeighbourSum(Image2dData inputData, Image2dData outputData, Image2dData inputUpper, Image2dData inputLower, Image2dData otfUpper, Image2dData otfLower, Gray64ComplexFloatPixel scaleUpper, Gray64ComplexFloatPixel scaleLower, bool tfIsPolar, object tilingContext)
        {
            // Whether the profile is polar is decided from otfUpper alone. otfLower is then read
            // with the same layout, so both transfer functions must have the same shape.
            PolarHelper polarHelper = null;
            if (otfUpper.Height == 1) {
                if (tfIsPolar) {
                    // complexOperand is not passed, so this helper is built for the default
                    // real-operand layout and never throws for complex input.
                    polarHelper = new PolarHelper(tilingContext, otfUpper.TotalWidth);
                }
            }
            // The count comes from inputData. inputUpper, inputLower and outputData are walked for
            // the same number of elements and must be at least that long.
            int operationBufferSize = inputData.BufferSize / inputData.GetBytesPerPixel();
            // The pixel type of inputData selects grey or colour. The other image buffers are read
            // with that type without checking their own.
            switch (inputData.PixelType) {
                case PixelType.Gray64ComplexFloat: {
                    OperandNeighbourSumComplex(inputData.GetDataBuffer(), outputData.GetDataBuffer(), inputUpper.GetDataBuffer(), inputLower.GetDataBuffer(), otfUpper.GetDataBuffer(), otfLower.GetDataBuffer(), scaleUpper, scaleLower, operationBufferSize, polarHelper);
                }
                    break;
                case PixelType.Bgr192ComplexFloat: {
                    OperandNeighbourSumBGRComplex(inputData.GetDataBuffer(), outputData.GetDataBuffer(), inputUpper.GetDataBuffer(), inputLower.GetDataBuffer(), otfUpper.GetDataBuffer(), otfLower.GetDataBuffer(), scaleUpper, scaleLower, operationBufferSize, polarHelper);
                }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// This computes the neighbour normalized difference image for the STED variant of the confocal microscope.
        /// </summary>
        /// <param name="inputData2d"></param>
        /// <param name="outputData2d"></param>
        /// <param name="otfInFocusData"></param>
        /// <param name="inFocusScale"></param>
        /// <param name="beta"></param>
        /// <param name="tfIsPolar"></param>
        /// <param name="tilingContext"></param>
        public static void OperandNearestNeighbour(Image2dData inputData2d, Image2dData outputData2d, Image2dData otfInFocusData, Gray64ComplexFloatPixel inFocusScale, float beta, bool tfIsPolar, object tilingContext) {
            // The in-focus transfer function alone decides polar mode. As in OperandNeighbourSum,
            // the helper uses the default real-operand layout.
            PolarHelper polarHelper = null;
            if (otfInFocusData.Height == 1) {
                if (tfIsPolar) {
                    polarHelper = new PolarHelper(tilingContext, otfInFocusData.TotalWidth);
                }
            }
            // The element count is taken from the input, and the output buffer is assumed to match
            // it in length and pixel type.
            int operationBufferSize = inputData2d.BufferSize / inputData2d.GetBytesPerPixel();
            // Only grey and colour complex spectra are handled. Any other pixel type throws before
            // the output is read.
            switch (inputData2d.PixelType) {
                case PixelType.Gray64ComplexFloat: {
                    OperandNearestNeighbourComplex(inputData2d.GetDataBuffer(), outputData2d.GetDataBuffer(), otfInFocusData.GetDataBuffer(),
                        inFocusScale, operationBufferSize, beta, polarHelper);

                }
                    break;
                case PixelType.Bgr192ComplexFloat: {
                    OperandNearestNeighbourBGRComplex(inputData2d.GetDataBuffer(), outputData2d.GetDataBuffer(), otfInFocusData.GetDataBuffer(), 
                        inFocusScale, operationBufferSize, beta, polarHelper);
                }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Adds the upper and lower neighbour BGR spectra, each multiplied with its scaled transfer function, to the output spectrum.
        /// </summary>
        private static unsafe void OperandNeighbourSumBGRComplex(IntPtr inputImage2d, IntPtr outputImage, IntPtr inputUpper, IntPtr inputLower, IntPtr otfUpper, IntPtr otfLower, Gray64ComplexFloatPixel scaleUpper, Gray64ComplexFloatPixel scaleLower, int imageSize, PolarHelper polarHelper) {
            // Colour neighbour sum: the upper and lower spectra are each multiplied by their own
            // scaled grey transfer value, and both products are added into output.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Bgr192ComplexFloatPixel* upper = (Bgr192ComplexFloatPixel*)inputUpper.ToPointer();
            Bgr192ComplexFloatPixel* lower = (Bgr192ComplexFloatPixel*)inputLower.ToPointer();
            Gray64ComplexFloatPixel* transferUpper = (Gray64ComplexFloatPixel*)otfUpper.ToPointer();
            Gray64ComplexFloatPixel* transferLower = (Gray64ComplexFloatPixel*)otfLower.ToPointer();
            Bgr192ComplexFloatPixel* output = (Bgr192ComplexFloatPixel*)outputImage.ToPointer();
            if (polarHelper != null) {
                int R = polarHelper.R;
                {
                    Gray64ComplexFloatPixel stsUpper, stsLower;
                    for (int i = 0; i < imageSize; i++) {
                        float r = polarHelper.Radius(i);
                        int ri = (int)r;
                        if (ri > (R - 2)) {
                            // Both profiles use the same radius and cutoff, so the upper and lower
                            // values are taken at identical sample positions.
                            stsUpper = (ri == R - 1) ? transferUpper[ri] : zero;
                            stsLower = (ri == R - 1) ? transferLower[ri] : zero;
                        } else {
                            float rf = r - ri;
                            float rc = 1f - rf;
                            stsUpper.Real = transferUpper[ri].Real * rc + transferUpper[ri + 1].Real * rf;
                            stsUpper.Imaginary = transferUpper[ri].Imaginary * rc + transferUpper[ri + 1].Imaginary * rf;
                            stsLower.Real = transferLower[ri].Real * rc + transferLower[ri + 1].Real * rf;
                            stsLower.Imaginary = transferLower[ri].Imaginary * rc + transferLower[ri + 1].Imaginary * rf;
                        }
                        // Each neighbour has its own complex scale, applied after interpolation.
                        stsUpper *= scaleUpper;
                        stsLower *= scaleLower;
                        // The grey transfer values are copied into all three channels before they
                        // multiply the colour spectra.
                        Bgr192ComplexFloatPixel tempUpper = new Bgr192ComplexFloatPixel(stsUpper, stsUpper, stsUpper);
                        Bgr192ComplexFloatPixel tempLower = new Bgr192ComplexFloatPixel(stsLower, stsLower, stsLower);
                        // The products are added to output, not assigned, so the caller must clear
                        // or prefill it. Calling twice adds the neighbours twice.
                        output[i] += upper[i] * tempUpper + lower[i] * tempLower;
                    }
                }
            } else {
                // Non-polar mode reads one upper and one lower transfer value per pixel at the
                // element's index.
                for (int i = 0; i < imageSize; i++) {
                    Gray64ComplexFloatPixel stsUpper = transferUpper[i] * scaleUpper;
                    Gray64ComplexFloatPixel stsLower = transferLower[i] * scaleLower;
                    Bgr192ComplexFloatPixel tempUpper = new Bgr192ComplexFloatPixel(stsUpper, stsUpper, stsUpper);
                    Bgr192ComplexFloatPixel tempLower = new Bgr192ComplexFloatPixel(stsLower, stsLower, stsLower);
                    output[i] += upper[i] * tempUpper + lower[i] * tempLower;
                }
            }
        }

        /// <summary>
        /// Adds the upper and lower neighbour spectra, each multiplied with its scaled transfer function, to the output spectrum.
        /// </summary>
        private static unsafe void OperandNeighbourSumComplex(IntPtr inputImage2d, IntPtr outputImage, IntPtr inputUpper, IntPtr inputLower, IntPtr otfUpper, IntPtr otfLower, Gray64ComplexFloatPixel scaleUpper, Gray64ComplexFloatPixel scaleLower, int imageSize, PolarHelper polarHelper) {
            // Grey neighbour sum: output gains upper * scaled upper transfer plus lower * scaled
            // lower transfer, element by element.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Gray64ComplexFloatPixel* upper = (Gray64ComplexFloatPixel*)inputUpper.ToPointer();
            Gray64ComplexFloatPixel* lower = (Gray64ComplexFloatPixel*)inputLower.ToPointer();
            Gray64ComplexFloatPixel* transferUpper = (Gray64ComplexFloatPixel*)otfUpper.ToPointer();
            Gray64ComplexFloatPixel* transferLower = (Gray64ComplexFloatPixel*)otfLower.ToPointer();
            Gray64ComplexFloatPixel* output = (Gray64ComplexFloatPixel*)outputImage.ToPointer();
            if (polarHelper != null) {
                int R = polarHelper.R;
                {
                    Gray64ComplexFloatPixel stsUpper, stsLower;
                    for (int i = 0; i < imageSize; i++) {
                        float r = polarHelper.Radius(i);
                        int ri = (int)r;
                        if (ri > (R - 2)) {
                            stsUpper = (ri == R - 1) ? transferUpper[ri] : zero;
                            stsLower = (ri == R - 1) ? transferLower[ri] : zero;
                        } else {
                            float rf = r - ri;
                            float rc = 1f - rf;
                            stsUpper.Real = transferUpper[ri].Real * rc + transferUpper[ri + 1].Real * rf;
                            stsUpper.Imaginary = transferUpper[ri].Imaginary * rc + transferUpper[ri + 1].Imaginary * rf;
                            stsLower.Real = transferLower[ri].Real * rc + transferLower[ri + 1].Real * rf;
                            stsLower.Imaginary = transferLower[ri].Imaginary * rc + transferLower[ri + 1].Imaginary * rf;
                        }
                        stsUpper *= scaleUpper;
                        stsLower *= scaleLower;
                        // Accumulation into output means its previous contents are kept and added
                        // to.
                        output[i] += upper[i] * stsUpper + lower[i] * stsLower;
                    }
                }
            } else {
                for (int i = 0; i < imageSize; i++) {
                    // The non-polar branch multiplies the same three factors per neighbour, with
                    // the scale written first.
                    output[i] += scaleUpper * upper[i] * transferUpper[i] + scaleLower * lower[i] * transferLower[i];
                }
            }
        }

        /// <summary>
        /// Replaces the output spectrum by the difference of input and output, multiplied with the regularized inverse of the scaled in-focus transfer function.
        /// </summary>
        private static unsafe void OperandNearestNeighbourComplex(IntPtr inputData2d, IntPtr outputData2d, IntPtr otfInFocusData, Gray64ComplexFloatPixel inFocusScale, int imageSize, float beta, PolarHelper polarHelper) {
            // Takes the neighbour estimate already stored in output, subtracts it from the input,
            // and passes the difference through the zero-order regularized inverse of the scaled
            // in-focus transfer function.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Gray64ComplexFloatPixel* input = (Gray64ComplexFloatPixel*)inputData2d.ToPointer();
            Gray64ComplexFloatPixel* output = (Gray64ComplexFloatPixel*)outputData2d.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)otfInFocusData.ToPointer();
            Gray64ComplexFloatPixel scaledTransfer;
            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < imageSize; i++) {
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                        scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                    }
                    scaledTransfer *= inFocusScale;
                    float normO = scaledTransfer.Norm();
                    // Elements whose in-focus Norm() does not exceed float.Epsilon are not
                    // written, so output keeps the value it held before the call there.
                    if (normO > float.Epsilon) {
                        float normOi = 1 / (normO + beta);
                        // This builds the same factor as OperandInversePSFComplex zero order: ((Re
                        // H + beta) - i Im H) / (Norm(H) + beta).
                        scaledTransfer.Real = normOi * (scaledTransfer.Real + beta);
                        scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                        // output is read before it is overwritten, so it must already hold the
                        // estimate to remove, such as the sum accumulated by OperandNeighbourSum.
                        output[i] = (input[i] - output[i]) * scaledTransfer;
                    }
                }
            } else {
                // Non-polar mode reads the in-focus transfer value at each element's index.
                for (int i = 0; i < imageSize; i++) {
                    scaledTransfer = transfer[i] * inFocusScale;
                    float normO = scaledTransfer.Norm();
                    if (normO > float.Epsilon) {
                        float normOi = 1 / (normO + beta);
                        scaledTransfer.Real = normOi * (scaledTransfer.Real + beta);
                        scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                        output[i] = (input[i] - output[i]) * scaledTransfer;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the output BGR spectrum by the difference of input and output, multiplied with the regularized inverse of the scaled in-focus transfer function.
        /// </summary>
        private static unsafe void OperandNearestNeighbourBGRComplex(IntPtr inputData2d, IntPtr outputData2d, IntPtr otfInFocusData, Gray64ComplexFloatPixel inFocusScale, int imageSize, float beta, PolarHelper polarHelper) {
            // Colour form of OperandNearestNeighbourComplex. One grey regularized factor per
            // element multiplies the channel-wise difference of input and output.
            Gray64ComplexFloatPixel zero = new Gray64ComplexFloatPixel(0f);
            Bgr192ComplexFloatPixel* input = (Bgr192ComplexFloatPixel*)inputData2d.ToPointer();
            Bgr192ComplexFloatPixel* output = (Bgr192ComplexFloatPixel*)outputData2d.ToPointer();
            Gray64ComplexFloatPixel* transfer = (Gray64ComplexFloatPixel*)otfInFocusData.ToPointer();
            Gray64ComplexFloatPixel scaledTransfer;
            if (polarHelper != null) {
                int R = polarHelper.R;
                for (int i = 0; i < imageSize; i++) {
                    float r = polarHelper.Radius(i);
                    int ri = (int)r;
                    if (ri > (R - 2)) {
                        scaledTransfer = (ri == R - 1) ? transfer[ri] : zero;
                    } else {
                        float rf = r - ri;
                        float rc = 1f - rf;
                        scaledTransfer.Real = transfer[ri].Real * rc + transfer[ri + 1].Real * rf;
                        scaledTransfer.Imaginary = transfer[ri].Imaginary * rc + transfer[ri + 1].Imaginary * rf;
                    }
                    scaledTransfer *= inFocusScale;
                    float normO = scaledTransfer.Norm();
                    if (normO > float.Epsilon) {
                        float normOi = 1 / (normO + beta);
                        scaledTransfer.Real = normOi * (scaledTransfer.Real + beta);
                        scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                        // The factor is copied into all three channels. Output is read as the
                        // subtrahend before it is replaced.
                        output[i] = (input[i] - output[i]) * new Bgr192ComplexFloatPixel(scaledTransfer, scaledTransfer, scaledTransfer);
                    }
                }
            } else {
                for (int i = 0; i < imageSize; i++) {
                    scaledTransfer = transfer[i] * inFocusScale;
                    float normO = scaledTransfer.Norm();
                    if (normO > float.Epsilon) {
                        float normOi = 1 / (normO + beta);
                        scaledTransfer.Real = normOi * (scaledTransfer.Real + beta);
                        scaledTransfer.Imaginary = scaledTransfer.Imaginary * (-normOi);
                        // The non-polar branch has the same skip rule: where the in-focus value
                        // vanishes, the colour output keeps its previous contents.
                        output[i] = (input[i] - output[i]) * new Bgr192ComplexFloatPixel(scaledTransfer, scaledTransfer, scaledTransfer);
                    }
                }
            }
        }
        #endregion GCV

        #region infraClasses
        /// <summary>
        /// This class helps building cosine and sine lookup tables to compute the Laplacian on 2D or separable 3D kernels. 
        /// In 2D there are the radial frequencies exp(i u_hx) and exp(i u_hy). The Laplacian then has the form:
        /// exp( u_x * i) + exp( -u_x * i) + exp( u_y * i) + exp( -u_y * i). By simple trigonometric reformulation thfis turns to the expression
        /// 2 (cos u_x + cos u_y) = -8 (cos u_hx + cos u_hy  - 2). 
        /// The class populates lookup tables for the cosine and sine functions that can be recalled when iterating through the image buffer for 
        /// spatially variant realizations of the inverse operator.
        /// </summary>
        internal class LaplaceHelper
        {
            /// <summary>
            /// X is the width of the region held in the buffer and splits an index into column and
            /// row. Xs, Ys and Zs place that region inside the bounding area the tables span. zPos
            /// is the absolute z index into the third table.
            /// </summary>
            public int X, Xs, Ys, Zs, zPos;
            /// <summary>
            /// One cosine table per axis: two for a tile, three for a block or for explicit sizes.
            /// </summary>
            float[][] cosUVW;
            private bool complexOperand; 

            /// <summary>
            /// The context decides the table count. Any other object type leaves cosUVW unset and
            /// the offsets at zero.
            /// </summary>
            public LaplaceHelper(object tilingContext, int zPos, bool complexOperand = false)
            {
                this.complexOperand = complexOperand; 
                // A tile gets only x and y tables, and zPos keeps its default of 0.
                if (tilingContext is TileContext)
                {
                    InitLaplaceHelper(tilingContext as TileContext);
                }
                else if (tilingContext is BlockContext)
                {
                    InitLaplaceHelper(tilingContext as BlockContext);
                    // The local slice index is made absolute by adding the block's starting z,
                    // because the z table spans the whole bounding box.
                    this.zPos = Zs + zPos;
                }
            }

            /// <summary>
            /// Builds the three tables from explicit sizes without a tiling context, so X, Xs, Ys
            /// and Zs stay 0.
            /// </summary>
            public LaplaceHelper(int sizeX, int sizeY, int sizeZ, bool complexOperand = false) {
                this.complexOperand = complexOperand; 
                // The tables have exactly one entry per index along each axis.
                cosUVW = new float[3][] { new float[sizeX], new float[sizeY], new float[sizeZ] };
                var cos = 0D;
                // Compensate for the fact taht the DFT of a real-valued input will actually be twice the size
                var step = (complexOperand) ? 2 * Math.PI / sizeX : Math.PI / sizeX;
                 
                // The x angle advances by π / sizeX for a real operand and by 2π / sizeX for a
                // complex one. With sizeX = 4, a real operand gives 1, 0.707, 0, -0.707, and a
                // complex one gives 1, 0, -1, 0.
                for (var u = 0; u < sizeX; u++)
                {
                    cosUVW[0][u] = (float)Math.Cos(cos); 
                    cos += step;
                }

                cos = 0;
                // Along y the full circle is always used. sizeY = 4 gives 1, 0, -1, 0.
                step = (2 * Math.PI / sizeY);
                for (var v = 0; v < sizeY; v++)
                {
                    cosUVW[1][v] = (float)Math.Cos(cos); 
                    cos += step;
                }

                cos = 0;
                // The z axis also spans the full circle in sizeZ steps, independent of
                // complexOperand.
                step = (2 * Math.PI / sizeZ);

                for (var w = 0; w < sizeZ; w++)
                {
                    cosUVW[2][w] = (float)Math.Cos(cos); 
                    cos += step;
                }
            }  

            /// <summary>
            /// The tables are exposed directly, and callers index them by absolute position, for
            /// example cosine[0][i % X + Xs].
            /// </summary>
            public float[][] CosUVW
            {
                get{ return cosUVW; }
            }

            /// <summary>
            /// This is the 3D Laplacian straight from the tables. At u = v = w = 0 all cosines are
            /// 1 and the value is 0, and it reaches 48 where all three are -1.
            /// </summary>
            public float this[int u, int v, int w]
            {
                get { return -8 * (cosUVW[0][u] + cosUVW[1][v] + cosUVW[2][w] - 3); }
            }

            /// <summary>
            /// 2D form of the same expression. It is 0 at the origin and at most 32.
            /// </summary>
            public float this[int u, int v]
            {
                get { return -8 * (cosUVW[0][u] + cosUVW[1][v] - 2); }
            }

            /// <summary>
            /// The tables span the tile's bounding rectangle, while X, Xs and Ys come from the
            /// inner input rectangle. ii = i % X + Xs therefore addresses the bounding-rectangle
            /// column of each element.
            /// </summary>
            private void InitLaplaceHelper(TileContext tileContext)
            {
                X = tileContext.InputRect.Width;
                Xs = tileContext.InputRect.X;
                Ys = tileContext.InputRect.Y;

                // The table sizes set the angular step, so each frequency index maps to the same
                // angle whichever tile of the bounding area it lies in.
                int tileXSize = tileContext.InputBoundingRect.Width;   
                int tileYSize = tileContext.InputBoundingRect.Height;
                
                cosUVW = new float[2][] { new float[tileXSize], new float[tileYSize] };
                
                var cos = 0D; 
                // The real-operand step is π / tileXSize, so the x angle runs from 0 to just under
                // π.
                var step = (complexOperand)? (2 * Math.PI)/tileXSize : Math.PI / tileXSize;
                 
                for (var u = 0; u < tileXSize; u++)
                {
                    cosUVW[0][u] = (float)Math.Cos(cos); 
                    cos += step;
                }
                
                cos = 0;
                // Along y the step covers the full circle over the bounding height.
                step = (2 * Math.PI) / tileYSize;

                for (var v = 0; v < tileYSize; v++)
                {
                    cosUVW[1][v] = (float)Math.Cos(cos); 
                    cos += step;
                }
            }

            /// <summary>
            /// The block version adds a z table over the bounding depth and records the block's
            /// starting z in Zs.
            /// </summary>
            private void InitLaplaceHelper(BlockContext blockContext)
            {
                X = blockContext.InputBox.Width;
                Xs = blockContext.InputBox.X;
                Ys = blockContext.InputBox.Y;
                // Zs is added to the local slice index in the constructor to address the z table.
                Zs = blockContext.InputBox.Z;

                int tileXSize = blockContext.InputBoundingBox.Width;   
                int tileYSize = blockContext.InputBoundingBox.Height;
                // The z table length is the bounding depth, so absolute z must lie in 0 to depth -
                // 1.
                int tileZSize = blockContext.InputBoundingBox.Depth;

                cosUVW = new float[3][] { new float[tileXSize], new float[tileYSize], new float[tileZSize] };
                var cos = 0D;
                var step = (complexOperand) ? (2 * Math.PI)/tileXSize : Math.PI / tileXSize;
                
                for (var u = 0; u < tileXSize; u++)
                {
                    cosUVW[0][u] = (float)Math.Cos(cos); 
                    cos += step;
                }
                
                cos = 0;
                step = (2 * Math.PI)/tileYSize;

                for (var v = 0; v < tileYSize; v++)
                {
                    cosUVW[1][v] = (float)Math.Cos(cos); 
                    cos += step;
                }

                cos = 0;
                // The z angle advances by 2π over the bounding depth, as the y angle does over the
                // height.
                step = (2 * Math.PI)/tileZSize;
                for (var w = 0; w < tileZSize; w++)
                {
                    cosUVW[2][w] = (float)Math.Cos(cos); 
                    cos += step;
                }
            }
        }

        /// <summary>
        /// This class allows to specilaize the computations to be performed with a transfer function represenation in radial (polar) coordinates
        /// to avoid spatial dependency o the isotropic functions. This also helps to avoid the necessity to generate lots of transfer functions with identical values.
        /// </summary>
        internal class PolarHelper
        {
            /// <summary>
            /// X, Xs and Ys locate an element as in LaplaceHelper. Xt and Yt are the bounding
            /// sizes, Yh is half of Yt for folding rows, and R is the profile length.
            /// </summary>
            public int X, Yt, Xt, Yh, R, Xs, Ys;
            /// <summary>
            /// fx and fy turn column and row indices into positions along the profile, and Radius
            /// combines them.
            /// </summary>
            public float fx, fy;

            /// <summary>
            /// Complex operands throw before anything else. A block context is reduced to its tile
            /// context, so the radius depends only on x and y.
            /// </summary>
            public PolarHelper(object tilingContext, int radius, bool complexOperand = false) {
                // Every polar routine in this class depends on this constructor, so a complex
                // operand with a polar profile always fails here.
                if (complexOperand) {
                    throw new NotImplementedException("Complex convolutions with polar kernel are not yet implemented."); 
                }
                if (tilingContext is TileContext)
                {
                    InitPolarHelper(tilingContext as TileContext, radius);
                }
                else if (tilingContext is BlockContext)
                {
                    InitPolarHelper((tilingContext as BlockContext).GetTileContext(), radius);
                }
            }

            /// <summary>
            /// Returns a fractional profile position for a buffer index. Callers interpolate
            /// between the two samples around it.
            /// </summary>
            public float Radius(int bufferIndex)
            { 
                // The column is shifted into the bounding rectangle and scaled by fx without
                // folding.
                float x = (bufferIndex % X + this.Xs) * fx; 
                int j = bufferIndex / X + this.Ys;
                // Rows above Yh are mirrored to Yt - j. With Yt = 256, row 200 counts as 56, so
                // rows equally far from the ends give the same radius.
                float y = ((j > Yh) ? Yt - j : j) * fy;
                // For example, with X = 100, Xs = Ys = 0 and index 1005, the element is column 5,
                // row 10, and the result is sqrt((5 fx)^2 + (10 fy)^2).
                return (float)Math.Sqrt(x * x + y * y);
            }

            /// <summary>
            /// radius is the profile length R. Elements whose radius reaches R - 1 or beyond hit
            /// the cutoff rules in the callers.
            /// </summary>
            private void InitPolarHelper(TileContext tileContext, int radius) {
                this.R = radius;
                this.X = tileContext.InputRect.Width;
                this.Xt = tileContext.InputBoundingRect.Width;
                this.Yt = tileContext.InputBoundingRect.Height;
                // Yh is Yt / 2 rounded down, so for Yt = 255 rows 128 and up are mirrored.
                this.Yh = Yt >> 1;
                this.Xs = tileContext.InputRect.X;
                this.Ys = tileContext.InputRect.Y;

                // Xtb is 2 for an even bounding width and 1 for an odd one, so (Xt - Xtb) * 2
                // gives 256 for both Xt = 129 and Xt = 130.
                int Xtb = 1 + (1 - (this.Xt % 2));
                // The scaling factors are computed from that doubled width and the full height,
                // and they are written straight into fx and fy.
                PSFConverterPrimitive.GetAnisotropicScalingFactors((this.Xt - Xtb) * 2, this.Yt, out this.fx, out this.fy);
            }
        }

        /// <summary>
        /// Bundles the settings for one call of an inverse or GCV routine. PolarHelper is null
        /// unless a polar profile is used, LaplaceHelper is read only in first order, and GCVHelper
        /// is set only on the GCV path, where it also carries the sums back.
        /// </summary>
        internal class InverseHelper
        {
            public PolarHelper PolarHelper { get; set; }
            public LaplaceHelper LaplaceHelper { get; set; }
            public Regularization Regularization { get; set; }
            /// <summary>
            /// beta in the factors and sums. It is added to Norm(H) or H^2 in zero order and
            /// multiplied by L in first order.
            /// </summary>
            public float RegularizationParameter { get; set; }
            public GCVHelper GCVHelper { get; set; }
        }

        /// <summary>
        /// Holds the GCV sums and the column layout needed to weight each element in the Parseval
        /// sums.
        /// </summary>
        internal class GCVHelper
        {
            /// <summary>
            /// The GCV routines write these fields and GCV reads them back. A fresh helper per call
            /// keeps sums from different calls apart.
            /// </summary>
            public double SumA, SumB, SumC;
            /// <summary>
            /// X, Xt and Xs are the input width, the bounding width and the column offset, as in
            /// PolarHelper.
            /// </summary>
            int X, Xt, Xs;
            private bool complexOperand;

            /// <summary>
            /// A block context is reduced to its tile context, so the weights depend only on the
            /// column.
            /// </summary>
            public GCVHelper(object tilingContext, bool complexOperand = false) {
                this.complexOperand = complexOperand; 
                if (tilingContext is TileContext)
                {
                    InitGCVHelper(tilingContext as TileContext);
                }
                else if (tilingContext is BlockContext)
                {
                    InitGCVHelper((tilingContext as BlockContext).GetTileContext());
                }
            }

            /// <summary>
            /// The weight is 1 for complex operands and for the first and last columns of the
            /// bounding rectangle, and 2 for every other column. With X = Xt = 129 and Xs = 0,
            /// index 0 and index 128 give 1, index 5 gives 2, and index 134 (row 1, column 5) also
            /// gives 2.
            /// </summary>
            public float GetParsevalFactor(int bufferIndex) {
                int x = bufferIndex%X + Xs;
                // Only the column matters, so every row shares the same weight pattern.
                return (complexOperand ||(x == 0 || x == Xt-1))? 1 : 2;
            }

            /// <summary>
            /// The sums are reset here, so a helper built from a tile or block context always
            /// starts from zero.
            /// </summary>
            private void InitGCVHelper(TileContext tileContext) {
                X = tileContext.InputRect.Width;
                Xt = tileContext.InputBoundingRect.Width;
                Xs = tileContext.InputRect.X;
                SumA = SumB = SumC = 0;
            }

        }
        #endregion infraClasses
    }
}
