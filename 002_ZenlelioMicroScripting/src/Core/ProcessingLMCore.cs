/*
 * Wraps each image-processing function of the suite in a typed method. Each method builds the
 * function object inside a using block, assigns its input documents, creates fresh ImageDocument
 * outputs, copies every setting onto the function and calls the inherited Execute. Success is read
 * from function.LastError afterwards rather than from an exception. When LastError is null the
 * outputs are returned. A cancellation is rethrown as OperationCanceledException, and any other
 * error becomes an ImageProcessingException naming the function. Output documents are disposed on
 * every failure path, and the function object is disposed on every path.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    using System;
    using System.Reflection;
    using CyriTix;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Numerics;
    using Zenlelio.Micro.Processing.Primitives;
    using System.Collections.Generic;
    using Zenlelio.Micro.Graphics;
    using CyriTix.Primitives;
    using static Zenlelio.Micro.Algorithm.ZernikeFit;


    /// <summary>
    /// Keeps no fields of its own. Each method creates, configures, runs and disposes its own
    /// function object, so no settings carry over from one call to the next within this class.
    /// </summary>
    internal class ProcessingLMCore : Zenlelio.Micro.Scripting.Core.ProcessingCore
    {
        /// <summary>
        /// Applies the affine transform function to input and returns the result in a new document
        /// that this method never disposes on success. forceSizes defaults to true, interpolation
        /// to Linear and dimension3rd to Z. All three are copied unchanged onto the
        /// function before it runs.
        /// </summary>
        public ImageDocument AffineTransform(ImageDocument input, bool forceSizes = true, Interpolation interpolation = Interpolation.Linear, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            // using disposes the function whether the method returns or throws. This includes the
            // success path, where the return statement inside the try has already chosen output as
            // the result.
            using (var function = new AffineTransform())
            {
                // Input is assigned before output is created, so if this setter throws there is no
                // output document yet and nothing needs disposing.
                function.Input = input;
                // Created outside the try so the catch block can still reach and dispose it. A
                // fresh, empty document is made on every call for the function to fill.
                ImageDocument output = new ImageDocument();
                try
                {
                    // Output and all settings are assigned inside the try. If any setter throws,
                    // the catch disposes the new document before the exception leaves the method.
                    function.Output = output;
                    function.ForceSizes = forceSizes;
                    function.Interpolation = interpolation;
                    function.Dimension3rd = dimension3rd;
                    // Execute comes from the base class, and the outcome is read afterwards from
                    // LastError. If Execute throws instead of recording an error, the catch below
                    // still disposes output.
                    Execute(function);
                    // A null LastError is the only success signal. The filled output is then
                    // returned, and the using block disposes the function after the return value
                    // is fixed.
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        // IsInstanceOfType also matches subclasses, so any error derived from
                        // OperationCanceledException is reported as a plain
                        // OperationCanceledException. It keeps the same message and carries the
                        // original as InnerException.
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        // Any other error is wrapped in ImageProcessingException carrying
                        // function.Name, so a script running several operations can tell which one
                        // failed. The original exception stays available as InnerException.
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // This catch also receives the two exceptions thrown just above, so every
                    // failure path disposes output before propagating and callers never receive a
                    // partly written document.
                    output.Dispose();
                    // A bare throw rethrows the same exception object with its stack trace, so the
                    // cancellation or processing error reaches the caller unchanged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs ApoTome processing on input. The defaults are Basic mode, Applied correction,
        /// Clip, sectioned order 1, epsilon 0.05, saturation threshold 5, Std filter
        /// components, filter size 20 and no grating filter. A call overriding only filterSize, for
        /// example filterSize: 30, keeps all the other defaults.
        /// </summary>
        public ImageDocument ApoTomeProcessing(ImageDocument input, ApoTomeProcessingMode processingMode = ApoTomeProcessingMode.Basic, SimCorrectionMode correctionMode = SimCorrectionMode.Applied, NormalizeMode normalizeMode = NormalizeMode.Clip, int sectionedOrder = 1, double sABCEpsilon = 0.05, int saturationThreshold = 5, FourierFilterComponents filterComponents = FourierFilterComponents.SecondAndFifthHarmonic, double filterSize = 20, bool useGratingFilter = false)
        {
            // The function instance lives only for this call. A second call builds a new one, so
            // nothing set here survives into the next run.
            using (var function = new ApoTomeProcessing())
            {
                // Assigned before the output exists, so a failing Input setter leaves nothing to
                // clean up.
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.ProcessingMode = processingMode;
                    function.CorrectionMode = correctionMode;
                    // The parameter normalizeMode feeds the property called Normalization. The
                    // other wrappers name the same parameter normalization.
                    function.Normalization = normalizeMode;
                    function.SectionedOrder = sectionedOrder;
                    function.SABCEpsilon = sABCEpsilon;
                    // saturationThreshold is an int, so a fractional threshold cannot be passed
                    // through this method.
                    function.SaturationThreshold = saturationThreshold;
                    function.FilterComponents = filterComponents;
                    function.FilterSize = filterSize;
                    // The grating filter is off by default. FilterComponents and FilterSize are
                    // set above in either case, with the same filter size default of 20 that
                    // GratingFilter uses.
                    function.UseGratingFilter = useGratingFilter;
                    // All ten settings are in place before this call, and nothing is changed on
                    // the function after it.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // On failure the empty or partly filled output is disposed here. Input is
                    // never touched by this catch because this method did not create it.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a calibration image from a pattern image and an FL chart image using
        /// registration, and returns it as a new document. horizontalCenter defaults to -1 and is
        /// passed through unchanged. The other defaults ask for 3 horizontal and 3 vertical regions
        /// with 10 percent overlap, RigidXYZ registration and Medium quality.
        /// </summary>
        public ImageDocument ElnerioCalibration(ImageDocument patternImage, ImageDocument fLChartImage, Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.RigidXYZ, RegistrationQuality quality = RegistrationQuality.Medium, double regionOverlapPercentage = 10, int horizontalCenter = -1, int horizontalRegions = 3, int vericalRegions = 3)
        {
            using (var function = new ElnerioCalibration())
            {
                // Both source documents are set before the output document exists, so a failing
                // setter here leaves nothing to dispose.
                function.PatternImage = patternImage;
                function.FLChartImage = fLChartImage;
                ImageDocument output = new ImageDocument();
                try
                {
                    // The new document is bound to CalibrationImage rather than to an Output
                    // property. That property is what this method later returns.
                    function.CalibrationImage = output;
                    function.RegistrationMethod = registrationMethod;
                    function.Quality = quality;
                    // regionOverlapPercentage is a double, so a value such as 12.5 passes through
                    // without rounding.
                    function.RegionOverlapPercentage = regionOverlapPercentage;
                    function.HorizontalCenter = horizontalCenter;
                    function.HorizontalRegions = horizontalRegions;
                    // Both the parameter and the property keep the spelling vericalRegions, and a
                    // caller using named arguments must write it that way.
                    function.VericalRegions = vericalRegions;
                    // Runs with the two source images and five settings assigned above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the calibration document on every failure, including a cancellation
                    // raised from LastError.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Processes input with a calibration document that the caller supplies as a separate
        /// ImageDocument. The defaults are DenseCameraRefinedChannelTransform mode, Calibration
        /// compensation with factor 1, Clip normalization and no shading correction.
        /// </summary>
        public ImageDocument ElnerioProcessing(ImageDocument input, ImageDocument calibrationImage, ElnerioProcessingMode processingMode = ElnerioProcessingMode.DenseCameraRefinedChannelTransform, CompensationMode compensationMode = CompensationMode.Calibration, double compensationFactor = 1, NormalizeMode normalization = NormalizeMode.Clip, bool useShadingCorrection = false)
        {
            using (var function = new ElnerioProcessing())
            {
                function.Input = input;
                // calibrationImage is only handed to the function. This method never disposes it
                // or reassigns it, so it stays with the caller.
                function.CalibrationImage = calibrationImage;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.ProcessingMode = processingMode;
                    function.CompensationMode = compensationMode;
                    // compensationFactor is set even when compensationMode is Calibration. This
                    // method does not choose between them, and the function receives both.
                    function.CompensationFactor = compensationFactor;
                    function.Normalization = normalization;
                    function.UseShadingCorrection = useShadingCorrection;
                    // Both inputs and five settings are in place at this point.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Only the output created here is disposed. input and calibrationImage are
                    // left alone.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the barcode detector on input and returns nothing, so the caller sees only
        /// failures, as exceptions. No output document is created, so there is no try/catch and
        /// only the function needs disposing.
        /// </summary>
        public void BarcodeDetector(ImageDocument input)
        {
            // using still disposes the function when either exception below is thrown.
            using (var function = new BarcodeDetector())
            {
                function.Input = input;
                // Any outcome other than an error is not reported back by this method.
                Execute(function);
                // The empty branch is the success case, and the method simply returns.
                if (null == function.LastError)
                {
                }
                else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    // A cancellation, including derived cancellation types, becomes
                    // OperationCanceledException with the original as InnerException.
                    throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    // Other errors surface as ImageProcessingException tagged with function.Name.
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Aligns the channels of input and returns the aligned copy. The defaults are
        /// QuadraticTranslationXYZ registration, Linear interpolation, Medium quality and
        /// Z as the third dimension.
        /// </summary>
        public ImageDocument ChannelAlignment(ImageDocument input, Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.QuadraticTranslationXYZ, Interpolation interpolation = Interpolation.Linear, RegistrationQuality quality = RegistrationQuality.Medium, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new ChannelAlignment())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The conditional below reads the parameter registrationMethod, not the
                    // property, so setting the property first does not change its outcome.
                    function.RegistrationMethod = registrationMethod;
                    function.Interpolation = interpolation;
                    function.Quality = quality;
                    // One registration method forces the third dimension. With
                    // RigidChromaticAberrationAutoFocus, a call passing dimension3rd Z
                    // still runs with Single. With the default QuadraticTranslationXYZ, the
                    // caller's Z is kept. For that one method the dimension3rd parameter
                    // is ignored.
                    function.Dimension3rd = registrationMethod == Zenlelio.Micro.Processing.Primitives.RegistrationMethod.RigidChromaticAberrationAutoFocus ? ThirdProcessingDimension.None : dimension3rd;
                    // Runs with the possibly overridden third dimension.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the aligned document on any failure, whichever registration method
                    // was chosen.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Fuses the channels of input into a new document. stackAlignment defaults to
        /// default(AlignmentQuality), the enum's zero value, rather than to a named member.
        /// fusionMethod defaults to Wavelets.
        /// </summary>
        public ImageDocument ChannelFusion(ImageDocument input, AlignmentQuality stackAlignment = default(AlignmentQuality), TopoMapAlgorithm fusionMethod = TopoMapAlgorithm.Wavelets)
        {
            using (var function = new ChannelFusion())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The default stackAlignment is whatever AlignmentQuality member has the
                    // underlying value zero.
                    function.StackAlignment = stackAlignment;
                    function.FusionMethod = fusionMethod;
                    // Only the two settings above are assigned here. Dimension3rd is left
                    // untouched, unlike in ContentFusion.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the fused document when fusion fails or is cancelled.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Joins up to eight input documents along concatenateDimension into one new document.
        /// numberOfInputs defaults to 2 and X is the default dimension. forceToUniformity
        /// and createMultiBlockImage both default to false.
        /// </summary>
        public ImageDocument Concatenate(ImageDocument input1, ImageDocument input2, ImageDocument input3, ImageDocument input4, ImageDocument input5, ImageDocument input6, ImageDocument input7, ImageDocument input8, int numberOfInputs = 2, ImageDimension concatenateDimension = ImageDimension.X, bool forceToUniformity = false, bool createMultiBlockImage = false)
        {
            using (var function = new Concatenate())
            {
                // All eight input slots are assigned every time, whatever numberOfInputs is. With
                // the default of 2, input3 through input8 are still passed to the function exactly
                // as given, null or not.
                function.Input1 = input1;
                function.Input2 = input2;
                function.Input3 = input3;
                function.Input4 = input4;
                function.Input5 = input5;
                function.Input6 = input6;
                function.Input7 = input7;
                function.Input8 = input8;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // No range check happens here. A value such as 9, or one that disagrees with
                    // the number of non-null inputs, goes to the function unchanged.
                    function.NumberOfInputs = numberOfInputs;
                    function.ConcatenateDimension = concatenateDimension;
                    function.ForceToUniformity = forceToUniformity;
                    // createMultiBlockImage and forceToUniformity are independent flags. This
                    // method passes both as given.
                    function.CreateMultiBlockImage = createMultiBlockImage;
                    // All eight inputs and four settings are set before the run.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes only the concatenated output. None of the eight inputs is disposed.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deconvolves input with the point spread function pSF by the constrained iterative
        /// method. saveAfterNIterations and refreshOutput have no defaults and must always be
        /// passed. The other defaults are regularization parameter 0.00178, no likelihood, Identity
        /// regularization, Execute execution, the input image as first estimate, Nonadaptive
        /// optimization, at most 40 iterations, auto-stop 1 and volume expansion on.
        /// </summary>
        public ImageDocument ConstrainedIterative(ImageDocument input, ImageDocument pSF, int saveAfterNIterations, bool refreshOutput, NormalizeMode normalization = NormalizeMode.Clip, double regularizationParameter = 0.00178, Likelihood likelihood = Likelihood.Poisson, Regularization regularization = Regularization.Identity, DcvExecutionOption executionOption = DcvExecutionOption.Execute, EstimatePrecondition firstEstimate = EstimatePrecondition.Input, DcvOptimization optimization = DcvOptimization.Nonadaptive, int maximumNumberOfIterations = 40, double autoStopPercentage = 1, bool useVolumeExpansion = true)
        {
            using (var function = new ConstrainedIterative())
            {
                function.Input = input;
                // pSF is a second input document. Like input, it is only referenced by the
                // function and never disposed here.
                function.PSF = pSF;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The two required values are set first among the settings, in the order of
                    // the parameter list.
                    function.SaveAfterNIterations = saveAfterNIterations;
                    function.RefreshOutput = refreshOutput;
                    function.Normalization = normalization;
                    // The regularization parameter is a double defaulting to 0.00178, passed
                    // without any range check.
                    function.RegularizationParameter = regularizationParameter;
                    function.Likelihood = likelihood;
                    function.Regularization = regularization;
                    function.ExecutionOption = executionOption;
                    function.FirstEstimate = firstEstimate;
                    function.Optimization = optimization;
                    // The maximum iteration count and the auto-stop value are sent separately.
                    // With the defaults of 40 and 1, the function receives both, and this method
                    // does not relate one to the other.
                    function.MaximumNumberOfIterations = maximumNumberOfIterations;
                    function.AutoStopPercentage = autoStopPercentage;
                    function.UseVolumeExpansion = useVolumeExpansion;
                    // Runs once with all thirteen settings. Any per-iteration saving or refreshing
                    // is up to the function, driven by the values set above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the deconvolved output on failure or cancellation. Neither input
                    // nor pSF is disposed.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Fuses the content of input into a new document. It has the same stackAlignment and
        /// fusionMethod defaults as ChannelFusion, and additionally passes dimension3rd, which
        /// defaults to Z.
        /// </summary>
        public ImageDocument ContentFusion(ImageDocument input, AlignmentQuality stackAlignment = default(AlignmentQuality), TopoMapAlgorithm fusionMethod = TopoMapAlgorithm.Wavelets, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new ContentFusion())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.StackAlignment = stackAlignment;
                    function.FusionMethod = fusionMethod;
                    // This is the one setting ChannelFusion does not assign.
                    function.Dimension3rd = dimension3rd;
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the fused output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the convolution function on input with pSF and returns the result. The ten settings
        /// default to Identity regularization with parameter 0.00178, no GCV, Clip, Execute
        /// execution, XYZ dimension, Numerator operand, Optimal padding and no window.
        /// </summary>
        public ImageDocument Convolution(ImageDocument input, ImageDocument pSF, Regularization regularization = Regularization.Identity, double regularizationParameter = 0.00178, bool useGCV = false, NormalizeMode normalization = NormalizeMode.Clip, DcvExecutionOption executionOption = DcvExecutionOption.Execute, PsfDimension dimension = PsfDimension.XYZ, ConvolutionOperand operand = ConvolutionOperand.Numerator, ConvolutionBorder padding = ConvolutionBorder.Optimal, DftWindowMode window = DftWindowMode.Rectangular)
        {
            using (var function = new Convolution())
            {
                function.Input = input;
                function.PSF = pSF;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Regularization = regularization;
                    function.RegularizationParameter = regularizationParameter;
                    // useGCV is sent alongside regularizationParameter. This method sets both
                    // whatever useGCV is, and leaves the choice between them to the function.
                    function.UseGCV = useGCV;
                    function.Normalization = normalization;
                    function.ExecutionOption = executionOption;
                    function.Dimension = dimension;
                    // Operand, Padding and Window take enum values straight from the parameters.
                    // The Optimal border default here differs from the Default border that
                    // Correlation uses.
                    function.Operand = operand;
                    function.Padding = padding;
                    function.Window = window;
                    // All settings precede this call, and none are read back afterwards.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the convolution output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the correlation function on input with the given resolution info and returns
        /// nothing. resolutionInfo is a PSFChannelInfo value, not an image, and has no default.
        /// padding defaults to ConvolutionBorder.Default and dimension3rd to Z.
        /// </summary>
        public void Correlation(ImageDocument input, PSFChannelInfo resolutionInfo, ConvolutionBorder padding = ConvolutionBorder.Default, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new Correlation())
            {
                function.Input = input;
                // All settings are assigned outside any try block because there is no output
                // document to release if a setter throws.
                function.ResolutionInfo = resolutionInfo;
                function.Padding = padding;
                function.Dimension3rd = dimension3rd;
                // Only an error is reported back to the caller of this method.
                Execute(function);
                if (null == function.LastError)
                {
                }
                else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    // The original cancellation is kept as InnerException.
                    throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    // The wrapped error names the correlation function through function.Name.
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Runs the deconvolution application function on input. The five settings after input have
        /// no defaults and must be passed. The rest default to the Iterative algorithm, Applied SIM
        /// correction, saving after 0 iterations, at most 40 iterations, auto-stop 1, Nonadaptive
        /// optimization, manual strength true, Execute execution and the input image as first
        /// estimate.
        /// </summary>
        public ImageDocument DeconvolutionApplication(ImageDocument input, double regularizationValue, NormalizeMode normalization, Likelihood likelihood, Regularization regularization, ImageCorrectionModes correctionMode, DcvAlgorithm algorithm = DcvAlgorithm.FastIterative, SimCorrectionMode simCorrectionMode = SimCorrectionMode.Applied, int saveAfterNIterations = 0, int maximumNumberOfIterations = 40, double autoStopPercentage = 1, DcvOptimization optimization = DcvOptimization.Nonadaptive, bool? useManualStrength = true, DcvExecutionOption executionOption = DcvExecutionOption.Execute, EstimatePrecondition firstEstimate = EstimatePrecondition.Input)
        {
            using (var function = new DeconvolutionApplication())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // regularizationValue is required here, whereas the iterative wrappers give
                    // their regularization parameter a default of 0.00178.
                    function.RegularizationValue = regularizationValue;
                    function.Normalization = normalization;
                    function.Likelihood = likelihood;
                    function.Regularization = regularization;
                    function.CorrectionMode = correctionMode;
                    // Algorithm defaults to Iterative. The iteration-related settings below are
                    // sent whichever algorithm is chosen.
                    function.Algorithm = algorithm;
                    function.SimCorrectionMode = simCorrectionMode;
                    // saveAfterNIterations defaults to 0 here, while ConstrainedIterative and
                    // FastIterative require it.
                    function.SaveAfterNIterations = saveAfterNIterations;
                    function.MaximumNumberOfIterations = maximumNumberOfIterations;
                    function.AutoStopPercentage = autoStopPercentage;
                    function.Optimization = optimization;
                    // useManualStrength is a nullable bool. The default is true, but a caller may
                    // pass null, and null is assigned to the property as it is.
                    function.UseManualStrength = useManualStrength;
                    function.ExecutionOption = executionOption;
                    function.FirstEstimate = firstEstimate;
                    // Runs with all fourteen settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on any failure, including one thrown by a setter before
                    // Execute.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Has the same parameters, defaults and assignment order as DeconvolutionApplication. Only
        /// the function class differs, so a script can switch between the two by changing the
        /// method name alone.
        /// </summary>
        public ImageDocument DeconvolutionApplicationSimple(ImageDocument input, double regularizationValue, NormalizeMode normalization, Likelihood likelihood, Regularization regularization, ImageCorrectionModes correctionMode, DcvAlgorithm algorithm = DcvAlgorithm.FastIterative, SimCorrectionMode simCorrectionMode = SimCorrectionMode.Applied, int saveAfterNIterations = 0, int maximumNumberOfIterations = 40, double autoStopPercentage = 1, DcvOptimization optimization = DcvOptimization.Nonadaptive, bool? useManualStrength = true, DcvExecutionOption executionOption = DcvExecutionOption.Execute, EstimatePrecondition firstEstimate = EstimatePrecondition.Input)
        {
            using (var function = new DeconvolutionApplicationSimple())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The value is passed on without a check, as in DeconvolutionApplication.
                    function.RegularizationValue = regularizationValue;
                    function.Normalization = normalization;
                    function.Likelihood = likelihood;
                    function.Regularization = regularization;
                    function.CorrectionMode = correctionMode;
                    function.Algorithm = algorithm;
                    function.SimCorrectionMode = simCorrectionMode;
                    function.SaveAfterNIterations = saveAfterNIterations;
                    function.MaximumNumberOfIterations = maximumNumberOfIterations;
                    function.AutoStopPercentage = autoStopPercentage;
                    function.Optimization = optimization;
                    // As in DeconvolutionApplication, null is a valid argument here and is
                    // assigned as null.
                    function.UseManualStrength = useManualStrength;
                    function.ExecutionOption = executionOption;
                    function.FirstEstimate = firstEstimate;
                    // Runs the simple variant with the same fourteen settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Warps input according to the disparity document and returns the warped copy. disparity
        /// has no default and is set as a second input. interpolation defaults to Linear.
        /// </summary>
        public ImageDocument DisparityWarping(ImageDocument input, ImageDocument disparity, Interpolation interpolation = Interpolation.Linear)
        {
            using (var function = new DisparityWarping())
            {
                function.Input = input;
                // The disparity document is only referenced by the function and is never disposed
                // by this method.
                function.Disparity = disparity;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Interpolation = interpolation;
                    // Runs after both inputs and the interpolation mode are set.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the warped output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Aligns the channels of a dual-camera image in input. The only setting is the
        /// registration method, which defaults to QuadraticTranslationXY_PODAC.
        /// </summary>
        public ImageDocument DualCameraChannelAlignment(ImageDocument input, Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.QuadraticTranslationXY_PODAC)
        {
            using (var function = new DualCameraChannelAlignment())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Unlike ChannelAlignment, no third dimension or quality is set here.
                    function.RegistrationMethod = registrationMethod;
                    // Runs with the single registration setting.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the aligned output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a disparity map from input and returns it. registerDimension defaults to
        /// default(ImageDimension), the enum's zero value rather than a named member.
        /// registrationMethod defaults to QuadraticTranslationXY_PODAC, as in
        /// DualCameraChannelAlignment.
        /// </summary>
        public ImageDocument DualCameraRegionDisparityMap(ImageDocument input, Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.QuadraticTranslationXY_PODAC, ImageDimension registerDimension = default(ImageDimension))
        {
            using (var function = new DualCameraRegionDisparityMap())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.RegistrationMethod = registrationMethod;
                    // The zero ImageDimension is passed unchanged when the caller omits this
                    // argument.
                    function.RegisterDimension = registerDimension;
                    // Runs with the two settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the disparity map on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Computes an extended-depth-of-focus image from input. The EDF settings default to
        /// reconstruction factor 0, Quick stack alignment, no decay flicker correction, smoothing 7
        /// and length scale 5.
        /// </summary>
        public ImageDocument ExtendedDepthOfFocus(ImageDocument input, int startZ = 0, double eDFReconstructionFactor = 0, int sizeZ = 0, AlignmentQuality eDFZStackAlignment = AlignmentQuality.Quick, bool eDFDecayFlickerCorrection = false, int eDFSmoothing = 7, int eDFLengthScale = 5)
        {
            using (var function =  new ExtendedDepthOfFocus())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // EDFReconstructionFactor is a double, and its default of 0 goes through
                    // unchanged.
                    function.EDFReconstructionFactor = eDFReconstructionFactor;
                    // This alignment default is the named member Quick, while the fusion wrappers
                    // use default(AlignmentQuality).
                    function.EDFZStackAlignment = eDFZStackAlignment;
                    function.EDFDecayFlickerCorrection = eDFDecayFlickerCorrection;
                    // eDFSmoothing and eDFLengthScale are ints, so fractional values cannot be
                    // passed.
                    function.EDFSmoothing = eDFSmoothing;
                    function.EDFLengthScale = eDFLengthScale;
                    // Runs with the five EDF settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the EDF output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Deconvolves input with pSF by the fast iterative method. The parameters mirror
        /// ConstrainedIterative with three differences: strength replaces regularizationParameter,
        /// likelihood defaults to PoissonMeinel rather than Poisson, and regularization defaults to
        /// default(Regularization), the zero value, rather than Identity.
        /// </summary>
        public ImageDocument FastIterative(ImageDocument input, ImageDocument pSF, int saveAfterNIterations, bool refreshOutput, NormalizeMode normalization = NormalizeMode.Clip, double strength = 0.00178, Likelihood likelihood = Likelihood.PoissonMeinel, Regularization regularization = default(Regularization), DcvExecutionOption executionOption = DcvExecutionOption.Execute, EstimatePrecondition firstEstimate = EstimatePrecondition.Input, DcvOptimization optimization = DcvOptimization.Nonadaptive, int maximumNumberOfIterations = 40, double autoStopPercentage = 1, bool useVolumeExpansion = true)
        {
            using (var function = new FastIterative())
            {
                function.Input = input;
                function.PSF = pSF;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // As in ConstrainedIterative, the two required values are set first.
                    function.SaveAfterNIterations = saveAfterNIterations;
                    function.RefreshOutput = refreshOutput;
                    function.Normalization = normalization;
                    // Strength has the same default of 0.00178 as the regularization parameter in
                    // ConstrainedIterative.
                    function.Strength = strength;
                    function.Likelihood = likelihood;
                    // When the caller omits regularization, the zero member of Regularization is
                    // sent.
                    function.Regularization = regularization;
                    function.ExecutionOption = executionOption;
                    function.FirstEstimate = firstEstimate;
                    function.Optimization = optimization;
                    function.MaximumNumberOfIterations = maximumNumberOfIterations;
                    function.AutoStopPercentage = autoStopPercentage;
                    function.UseVolumeExpansion = useVolumeExpansion;
                    // Runs with all thirteen settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on failure. input and pSF stay with the caller.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies the fusion transform to input. fusion defaults to false and blendingOverlap to
        /// 0. forceSizes, interpolation and dimension3rd default to true, Linear and Z,
        /// the same as in AffineTransform.
        /// </summary>
        public ImageDocument FusionTransform(ImageDocument input, bool fusion = false, int blendingOverlap = 0, bool forceSizes = true, Interpolation interpolation = Interpolation.Linear, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new FusionTransform())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Fusion = fusion;
                    // blendingOverlap is an int defaulting to 0 and is set whether fusion is on or
                    // off.
                    function.BlendingOverlap = blendingOverlap;
                    function.ForceSizes = forceSizes;
                    function.Interpolation = interpolation;
                    function.Dimension3rd = dimension3rd;
                    // Runs with all five settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the transformed output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Computes a Gaussian derivative of input. sigmaValue and resolution are floats with
        /// defaults of 2.5 and 1.0, and dimension3rd defaults to Z.
        /// </summary>
        public ImageDocument GaussianDerivative(ImageDocument input, ProcessingDimensions dimension = ProcessingDimensions.X, float sigmaValue = 2.5f, float resolution = 1.0f, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new GaussianDerivative())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // SigmaValue and Resolution take floats, so a double variable must be cast
                    // before it is passed, for example (float)sigma.
                    function.Dimension = dimension;
                    function.SigmaValue = sigmaValue;
                    function.Resolution = resolution;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the settings assigned above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the derivative output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Filters input in the Fourier domain around a grating. gratingRotation defaults to 0,
        /// gratingPeriod to 16 and filterSize to 20. filterComponents defaults to
        /// default(FourierFilterComponents), the zero value, rather than the Std default used by
        /// ApoTomeProcessing.
        /// </summary>
        public ImageDocument GratingFilter(ImageDocument input, FourierFilterComponents filterComponents = default(FourierFilterComponents), double gratingRotation = 0, double gratingPeriod = 16, double filterSize = 20)
        {
            using (var function = new GratingFilter())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.FilterComponents = filterComponents;
                    // Rotation, period and filter size are doubles passed without range checks.
                    function.GratingRotation = gratingRotation;
                    function.GratingPeriod = gratingPeriod;
                    function.FilterSize = filterSize;
                    // Runs with the four filter settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the filtered output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the GCV function on input and pSF and returns nothing, so only failures are visible
        /// to the caller. The defaults are Identity regularization and XYZ dimension, as in
        /// Convolution and InverseFilter.
        /// </summary>
        public void GCV(ImageDocument input, ImageDocument pSF, Regularization regularization = Regularization.Identity, PsfDimension dimension = PsfDimension.XYZ)
        {
            using (var function = new GCV())
            {
                function.Input = input;
                function.PSF = pSF;
                // Both settings are assigned outside a try block because no output document exists
                // here.
                function.Regularization = regularization;
                function.Dimension = dimension;
                // The method ends normally when LastError is null.
                Execute(function);
                if (null == function.LastError)
                {
                }
                else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    // Cancellation is rethrown with the original attached.
                    throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    // Other errors are wrapped with function.Name.
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Computes the Haar gradient magnitude of input. stepSize defaults to 1 and is the only
        /// setting.
        /// </summary>
        public ImageDocument HaarGradientMagnitude(ImageDocument input, int stepSize = 1)
        {
            using (var function = new HaarGradientMagnitude())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // An int step size is passed as given, with no check for zero or negative
                    // values.
                    function.StepSize = stepSize;
                    // Runs with the step size set above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the gradient output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Merges three input documents into one new document. There are no settings beyond the
        /// three inputs, which are assigned in order to Input, Input2 and Input3.
        /// </summary>
        public ImageDocument HeightContrastMerging(ImageDocument input, ImageDocument input2, ImageDocument input3)
        {
            using (var function = new HeightContrastMerging())
            {
                function.Input = input;
                function.Input2 = input2;
                // All three inputs are bound before the output exists, so a failing setter here
                // leaves nothing to dispose.
                function.Input3 = input3;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Runs with the three inputs and the output only.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the merged output on failure. None of the inputs is disposed.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs heightmap interpolation on two inputs and returns two new documents as an array.
        /// Element 0 holds what the function wrote to Output and element 1 what it wrote to
        /// Output2. A failure disposes both documents before the exception leaves.
        /// </summary>
        public ImageDocument[] HeightmapInterpolation(ImageDocument input, ImageDocument input2)
        {
            using (var function = new HeightmapInterpolation())
            {
                function.Input = input;
                function.Input2 = input2;
                // The first output is created before the outer try, so the outer catch can dispose
                // it if anything after this point fails.
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The second output is created inside the outer try but before the inner one.
                    // If its constructor throws, only the first output exists, and the outer catch
                    // disposes it.
                    ImageDocument output2 = new ImageDocument();
                    try
                    {
                        function.Output2 = output2;
                        // Runs only after both outputs are bound to the function.
                        Execute(function);
                        if (null == function.LastError)
                        {
                            // The array is built only on success. Neither document is disposed by
                            // this method on this path.
                            return new ImageDocument[]{output, output2};
                        }
                        else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        else
                        {
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Disposes the second output. The bare throw then passes the exception to
                        // the outer catch, which disposes the first, so on failure output2 is
                        // disposed before output.
                        output2.Dispose();
                        throw;
                    }
                }
                catch (System.Exception)
                {
                    // Reached both by failures before the inner try and by exceptions rethrown
                    // from it. Each failure disposes output exactly once, here.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Reconstructs a heightmap from two inputs, assigned to Input and Input2, and returns one
        /// new document.
        /// </summary>
        public ImageDocument HeightmapReconstruction(ImageDocument input, ImageDocument input2)
        {
            using (var function = new HeightmapReconstruction())
            {
                function.Input = input;
                // Both inputs are set before the output document exists.
                function.Input2 = input2;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Runs with the two inputs and no other settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the reconstructed output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Maps input as texture onto a height map. The second parameter is named input2 but is
        /// assigned to the HeightMap property, not to an Input2 property.
        /// </summary>
        public ImageDocument HeightTextureMapping(ImageDocument input, ImageDocument input2)
        {
            using (var function = new HeightTextureMapping())
            {
                function.Input = input;
                // A script passing the height map as the second argument lands here. Swapping the
                // arguments would hand the texture to HeightMap.
                function.HeightMap = input2;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Runs with the texture input, the height map and the output.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the mapped output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Merges differently exposed images in input into one high dynamic range document.
        /// exposureTimes, biasMode, inputBias, outputPixelType and outputBias are required.
        /// cameraRangeLimit defaults to 100 and dimension3rd to Z. The bias-mode and
        /// pixel-type enums are nested in HighDynamicRangeMerge.
        /// </summary>
        public ImageDocument HighDynamicRangeMerge(ImageDocument input, double[] exposureTimes, HighDynamicRangeMerge.HdrBiasMode biasMode, ushort inputBias, HighDynamicRangeMerge.HdrOutputPixelType outputPixelType, ushort outputBias, double cameraRangeLimit = 100, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new HighDynamicRangeMerge())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // exposureTimes is passed to the function with no length or null check in this
                    // method.
                    function.ExposureTimes = exposureTimes;
                    function.BiasMode = biasMode;
                    // inputBias and outputBias are ushort, so they hold values from 0 to 65535.
                    function.InputBias = inputBias;
                    function.OutputPixelType = outputPixelType;
                    function.OutputBias = outputBias;
                    // cameraRangeLimit is a double defaulting to 100 and is passed unchanged.
                    function.CameraRangeLimit = cameraRangeLimit;
                    function.Dimension3rd = dimension3rd;
                    // Runs with all seven settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the merged output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Equalizes the histogram of input and returns the result in a new document.
        /// </summary>
        public ImageDocument HistogramEqualization(ImageDocument input, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new HistogramEqualization())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    // The output is the only document this method creates.
                    function.Output = output;
                    // Runs with input and output bound.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the equalized output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies image corrections to input. correctionMode defaults to Background, Flicker
        /// and Decay combined with bitwise OR. executionOption defaults to Execute
        /// and dimension3rd to Z. StackCorrection further down has the identical
        /// signature and assignments with a different function.
        /// </summary>
        public ImageDocument ImageCorrection(ImageDocument input, ImageCorrectionModes correctionMode = ImageCorrectionModes.Background | ImageCorrectionModes.Flicker | ImageCorrectionModes.Decay, DcvExecutionOption executionOption = DcvExecutionOption.Execute, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new ImageCorrection())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The combined mode value is passed whole. A caller who wants only shading
                    // correction passes ImageCorrectionModes.Background alone.
                    function.CorrectionMode = correctionMode;
                    function.ExecutionOption = executionOption;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the three settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the corrected output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Generates a synthetic image without any input document. With all defaults it requests
        /// 1024 by 1024 pixels, one plane each in Z, C and T, gray values from 0 to 255, the
        /// WhiteLight pattern, Gray8 pixels and Z as the third dimension.
        /// </summary>
        public ImageDocument ImageGenerator(int width = 1024, int height = 1024, int sizeZ = 1, int sizeC = 1, int sizeT = 1, float minimumGrayValue = 0F, float maximumGrayValue = 255F, Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern pattern = Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern.WhiteLight, PixelType pixelType = PixelType.Gray8, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new ImageGenerator())
            {
                // No Input is assigned because the function creates the content. The output
                // document is the only image involved.
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The sizes are ints passed without checks, so zero or negative sizes reach
                    // the function as given.
                    function.Width = width;
                    function.Height = height;
                    function.SizeZ = sizeZ;
                    function.SizeC = sizeC;
                    function.SizeT = sizeT;
                    // The gray limits are floats passed without an ordering check, so a minimum
                    // above the maximum reaches the function unchanged.
                    function.MinimumGrayValue = minimumGrayValue;
                    function.MaximumGrayValue = maximumGrayValue;
                    function.Pattern = pattern;
                    function.PixelType = pixelType;
                    function.Dimension3rd = dimension3rd;
                    // Runs with all ten settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the generated output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// A smaller variant of ImageGenerator with width, height, gray range, pattern and pixel
        /// type only, and no Z, C, T or third-dimension settings. Its default pattern is
        /// ProliferationAnalysisDemo instead of WhiteLight.
        /// </summary>
        public ImageDocument ImageGeneratorSimple(int width = 1024, int height = 1024, float minimumGrayValue = 0F, float maximumGrayValue = 255F, Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern pattern = Zenlelio.Micro.Processing.Primitives.ImageGeneratorPattern.ProliferationAnalysisDemo, PixelType pixelType = PixelType.Gray8)
        {
            using (var function = new ImageGeneratorSimple())
            {
                ImageDocument output = new ImageDocument();
                try
                {
                    // As in ImageGenerator, the function has no input and only fills this
                    // document.
                    function.Output = output;
                    function.Width = width;
                    function.Height = height;
                    function.MinimumGrayValue = minimumGrayValue;
                    function.MaximumGrayValue = maximumGrayValue;
                    function.Pattern = pattern;
                    function.PixelType = pixelType;
                    // Runs with the six settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the generated output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the SIM import function on input and returns the imported result as a new document.
        /// There are no settings.
        /// </summary>
        public ImageDocument ImportSIMImage(ImageDocument input)
        {
            using (var function = new ImportSIMImage())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Runs with input and output only.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the imported output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies an inverse filter to input with the point spread function psf. The defaults are
        /// XYZ dimension, Identity regularization with parameter 0.00178, Clip and no GCV.
        /// These match the regularization defaults of Convolution, in a different parameter order.
        /// </summary>
        public ImageDocument InverseFilter(ImageDocument input, ImageDocument psf, PsfDimension dimension = PsfDimension.XYZ, Regularization regularization = Regularization.Identity, double regularizationParameter = 0.00178, NormalizeMode normalization = NormalizeMode.Clip, bool useGCV = false)
        {
            using (var function = new InverseFilter())
            {
                function.Input = input;
                // The parameter is spelled psf here but pSF in the other deconvolution wrappers.
                // Both feed a property named PSF.
                function.PSF = psf;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Dimension = dimension;
                    function.Regularization = regularization;
                    function.RegularizationParameter = regularizationParameter;
                    function.Normalization = normalization;
                    // useGCV is set alongside the explicit regularization parameter. This method
                    // sends both.
                    function.UseGCV = useGCV;
                    // Runs with the five settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the filtered output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Aligns views in input using landmarks, with optional landmark removal and fusion.
        /// registrationSubset is a required string. The defaults include sigma 1.5, deltaSigma 0.4
        /// and logCurvature -6.0 with the LogCurvature smoothing prior, plus zero strength, radius
        /// and shell thickness. The fusion, blending and sizing defaults match FusionTransform.
        /// </summary>
        public ImageDocument LandmarkAlignment(ImageDocument input, string registrationSubset, double sigma = 1.5, double deltaSigma = 0.4, double logCurvature = -6.0, SmoothingPrior smoothingPrior = SmoothingPrior.LogCurvature, bool detectMinima = false, bool isotropicOutput = false, bool useLandmarkRemoval = false, bool diagnosticInfo = false, bool fusion = false, int blendingOverlap = 0, bool forceSizes = true, Interpolation interpolation = Interpolation.Linear, ImageDimension registerDimension = default(ImageDimension), double strength = 0, double radius = 0, double shellThickness = 0, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new LandmarkAlignment())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The string is assigned without checks, so an empty or null subset reaches
                    // the function as given.
                    function.RegistrationSubset = registrationSubset;
                    function.Sigma = sigma;
                    function.DeltaSigma = deltaSigma;
                    // Here -6.0 pairs with SmoothingPrior.LogCurvature by default.
                    // LandmarkRegistration and LocalExtrema instead default to negative infinity
                    // with SmoothingPrior.None.
                    function.LogCurvature = logCurvature;
                    function.SmoothingPrior = smoothingPrior;
                    function.DetectMinima = detectMinima;
                    function.IsotropicOutput = isotropicOutput;
                    // useLandmarkRemoval defaults to false. Strength, radius and shell thickness
                    // are still set below when it is off.
                    function.UseLandmarkRemoval = useLandmarkRemoval;
                    function.DiagnosticInfo = diagnosticInfo;
                    function.Fusion = fusion;
                    function.BlendingOverlap = blendingOverlap;
                    function.ForceSizes = forceSizes;
                    function.Interpolation = interpolation;
                    // When omitted, registerDimension is the zero member of ImageDimension.
                    function.RegisterDimension = registerDimension;
                    function.Strength = strength;
                    function.Radius = radius;
                    function.ShellThickness = shellThickness;
                    function.Dimension3rd = dimension3rd;
                    // Runs with all eighteen settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the aligned output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Registers input using landmarks. registrationSubset is required. The rest default to the
        /// zero ImageDimension, detectMinima false, no smoothing prior, logCurvature negative
        /// infinity, sigma 0, deltaSigma 0 and Z.
        /// </summary>
        public ImageDocument LandmarkRegistration(ImageDocument input, string registrationSubset, ImageDimension registerDimension = default(ImageDimension), bool detectMinima = false, SmoothingPrior smoothingPrior = SmoothingPrior.None, double logCurvature = Double.NegativeInfinity, double sigma = 0, double deltaSigma = 0, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new LandmarkRegistration())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The subset string is passed through unchecked, as in LandmarkAlignment.
                    function.RegistrationSubset = registrationSubset;
                    function.RegisterDimension = registerDimension;
                    function.DetectMinima = detectMinima;
                    function.SmoothingPrior = smoothingPrior;
                    // Double.NegativeInfinity is a valid double and is passed as is. This method
                    // does not replace it with a finite number.
                    function.LogCurvature = logCurvature;
                    function.Sigma = sigma;
                    function.DeltaSigma = deltaSigma;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the eight settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the registered output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes landmarks from input. It shares LandmarkAlignment's detection defaults (sigma
        /// 1.5, deltaSigma 0.4, logCurvature -6.0, LogCurvature prior, detectMinima false). It adds
        /// scale, which defaults to 0 like strength, radius and shellThickness.
        /// </summary>
        public ImageDocument LandmarkRemoval(ImageDocument input, double sigma = 1.5, double deltaSigma = 0.4, double logCurvature = -6.0, SmoothingPrior smoothingPrior = SmoothingPrior.LogCurvature, bool detectMinima = false, double strength = 0, double radius = 0, double scale = 0, double shellThickness = 0)
        {
            using (var function = new LandmarkRemoval())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Sigma = sigma;
                    function.DeltaSigma = deltaSigma;
                    function.LogCurvature = logCurvature;
                    function.SmoothingPrior = smoothingPrior;
                    function.DetectMinima = detectMinima;
                    function.Strength = strength;
                    function.Radius = radius;
                    // scale is the one setting here that neither landmark-alignment wrapper sends.
                    function.Scale = scale;
                    function.ShellThickness = shellThickness;
                    // Runs with all nine settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Detects local extrema of input. It uses the same detection settings and defaults as
        /// LandmarkRegistration, without the registration subset and register dimension.
        /// </summary>
        public ImageDocument LocalExtrema(ImageDocument input, bool detectMinima = false, SmoothingPrior smoothingPrior = SmoothingPrior.None, double logCurvature = Double.NegativeInfinity, double sigma = 0, double deltaSigma = 0, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new LocalExtrema())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.DetectMinima = detectMinima;
                    function.SmoothingPrior = smoothingPrior;
                    // The default of negative infinity goes to the function unchanged.
                    function.LogCurvature = logCurvature;
                    function.Sigma = sigma;
                    function.DeltaSigma = deltaSigma;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the six settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Computes a local maximum or minimum of input along viewDirection, which is required. The
        /// mode enum is nested in LocalMaxOrMin3d and defaults to Maximum. startZ, sizeZ and
        /// kernelSize all default to 0 and are passed unchanged.
        /// </summary>
        public ImageDocument LocalMaxOrMin(ImageDocument input, Zenlelio.Micro.Processing.Primitives.ViewDirection viewDirection, LocalMaxOrMin3d.LocalMinOrMaxMode minimumOrMaximumMode = LocalMaxOrMin3d.LocalMinOrMaxMode.Maximum, int startZ = 0, int sizeZ = 0, int kernelSize = 0)
        {
            using (var function = new LocalMaxOrMin())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.ViewDirection = viewDirection;
                    // The mode type comes from LocalMaxOrMin3d even though the function class here
                    // is LocalMaxOrMin.
                    function.MinimumOrMaximumMode = minimumOrMaximumMode;
                    function.StartZ = startZ;
                    function.SizeZ = sizeZ;
                    function.KernelSize = kernelSize;
                    // Runs with the five settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a maximum-contrast heightmap from input along viewDirection and returns two
        /// documents. Element 0 of the array is the document bound to Output2 and element 1 the one
        /// bound to Output, the reverse of HeightmapInterpolation. startZ defaults to 0, sizeZ to 1
        /// and isotropic to false.
        /// </summary>
        public ImageDocument[] MaxContrastHeightmap(ImageDocument input, Zenlelio.Micro.Processing.Primitives.ViewDirection viewDirection, int startZ = 0, int sizeZ = 1, bool isotropic = false)
        {
            using (var function = new MaxContrastHeightmap())
            {
                function.Input = input;
                // Although it is named output, this document is bound to Output2 below. It is
                // created first so that the outer catch can dispose it.
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output2 = output;
                    // output0 is the document bound to the function's Output property.
                    ImageDocument output0 = new ImageDocument();
                    try
                    {
                        function.Output = output0;
                        function.ViewDirection = viewDirection;
                        function.StartZ = startZ;
                        function.SizeZ = sizeZ;
                        function.Isotropic = isotropic;
                        // Runs only after both outputs and all settings are bound.
                        Execute(function);
                        if (null == function.LastError)
                        {
                            // The array order follows creation order, not property order: first
                            // the Output2 document, then the Output document. Scripts reading the
                            // result must index it accordingly.
                            return new ImageDocument[]{output, output0};
                        }
                        else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                        {
                            throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        else
                        {
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Disposes the Output document first. The rethrow then lets the outer
                        // catch dispose the Output2 document.
                        output0.Dispose();
                        throw;
                    }
                }
                catch (System.Exception)
                {
                    // Reached for any failure, so the Output2 document is disposed exactly once
                    // whatever went wrong.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Aligns multiple views in input. registrationSubset is required. The defaults are no
        /// isotropic output, Medium quality, the Rigid method with QuadraticTranslationXY_Shell
        /// pre-registration and no diagnostics, plus the fusion, sizing and dimension defaults
        /// shared with LandmarkAlignment.
        /// </summary>
        public ImageDocument MultiViewAlignment(ImageDocument input, string registrationSubset, bool isotropicOutput = false, RegistrationQuality quality = RegistrationQuality.Medium, RegisterMethod registrationMethod = RegisterMethod.Rigid, PreRegisterMethods preRegistrationMethod = PreRegisterMethods.QuadraticTranslationXY_Shell, bool diagnosticInfo = false, bool fusion = false, int blendingOverlap = 0, bool forceSizes = true, Interpolation interpolation = Interpolation.Linear, ImageDimension registerDimension = default(ImageDimension), ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new MultiViewAlignment())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.RegistrationSubset = registrationSubset;
                    function.IsotropicOutput = isotropicOutput;
                    function.Quality = quality;
                    // registrationMethod here is a RegisterMethod, a different enum from the
                    // Primitives RegistrationMethod used by ChannelAlignment and the other
                    // registration wrappers.
                    function.RegistrationMethod = registrationMethod;
                    // The pre-registration method is a separate PreRegisterMethods value set
                    // alongside the main method.
                    function.PreRegistrationMethod = preRegistrationMethod;
                    function.DiagnosticInfo = diagnosticInfo;
                    function.Fusion = fusion;
                    function.BlendingOverlap = blendingOverlap;
                    function.ForceSizes = forceSizes;
                    function.Interpolation = interpolation;
                    function.RegisterDimension = registerDimension;
                    function.Dimension3rd = dimension3rd;
                    // Runs with all twelve settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the aligned output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs multi-view registration with only dimension3rd set. No input document is assigned
        /// and nothing is returned, so only errors are visible to the caller.
        /// </summary>
        public void MultiViewRegistration(ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new MultiViewRegistration())
            {
                // The only value this method hands to the function.
                function.Dimension3rd = dimension3rd;
                // The function runs without any input assigned by this method.
                Execute(function);
                if (null == function.LastError)
                {
                }
                else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    // A cancellation surfaces as OperationCanceledException.
                    throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    // Other errors surface as ImageProcessingException with the function's name.
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Deconvolves input with pSF by the nearest neighbour method. Unlike the other
        /// deconvolution wrappers, normalization defaults to Auto. strength defaults to
        /// 0.25, sharpness to 1, execution to Execute and numberOfNeighbours to 1.
        /// </summary>
        public ImageDocument NearestNeighbour(ImageDocument input, ImageDocument pSF, NormalizeMode normalization = NormalizeMode.Auto, double strength = 0.25, double sharpness = 1, DcvExecutionOption executionOption = DcvExecutionOption.Execute, int numberOfNeighbours = 1)
        {
            using (var function = new NearestNeighbour())
            {
                function.Input = input;
                function.PSF = pSF;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Normalization = normalization;
                    function.Strength = strength;
                    function.Sharpness = sharpness;
                    function.ExecutionOption = executionOption;
                    // numberOfNeighbours is an int passed without a range check.
                    function.NumberOfNeighbours = numberOfNeighbours;
                    // Runs with the five settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on failure. pSF is not disposed.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Computes peak-to-valley contrast of input along the required viewDirection. startZ,
        /// sizeZ and kernelSize default to 0, as in LocalMaxOrMin.
        /// </summary>
        public ImageDocument PeakToValleyContrast(ImageDocument input, Zenlelio.Micro.Processing.Primitives.ViewDirection viewDirection, int startZ = 0, int sizeZ = 0, int kernelSize = 0)
        {
            using (var function = new PeakToValleyContrast())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.ViewDirection = viewDirection;
                    function.StartZ = startZ;
                    function.SizeZ = sizeZ;
                    function.KernelSize = kernelSize;
                    // Runs with the four settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the contrast output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Adapts the PSF document input to referenceImage and returns the adapted PSF.
        /// destinationType defaults to Normal and dimension to XYZ. The circularization margin and
        /// the PSF generator are both used by default.
        /// </summary>
        public ImageDocument PSFAdaptation(ImageDocument input, ImageDocument referenceImage, PsfTypes destinationType = PsfTypes.None, PsfDimension dimension = PsfDimension.XYZ, bool addCircularizationMargin = true, bool usePSFGenerator = true)
        {
            using (var function = new PSFAdaptation())
            {
                function.Input = input;
                // referenceImage is only referenced by the function. This method never disposes
                // it.
                function.ReferenceImage = referenceImage;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.DestinationType = destinationType;
                    function.Dimension = dimension;
                    function.AddCircularizationMargin = addCircularizationMargin;
                    function.UsePSFGenerator = usePSFGenerator;
                    // Runs with the four settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the adapted PSF on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Converts the PSF in input to destinationType, which defaults to WideField, and returns
        /// the converted document.
        /// </summary>
        public ImageDocument PSFConverter(ImageDocument input, PsfTypes destinationType = PsfTypes.WideField, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new PSFConverter())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.DestinationType = destinationType;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the destination type and third dimension set.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the converted PSF on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Generates a point spread function from input and the optics settings. Five values are
        /// required: transversePlane, extendThreshold, the illumination and detection wavelengths,
        /// and the pinhole size. Most optical parameters default to Double.NaN, and only
        /// embeddingRefractiveIndex has a numeric default, 1.334. type defaults to WideFieldGreen
        /// combined with ApoTome, pupil geometry to Circular and theory to
        /// Scalar.
        /// </summary>
        public ImageDocument PSFGenerator(ImageDocument input, bool transversePlane, double extendThreshold, double illuminationWavelength, double detectionWavelength, double pinholeSize, PsfTypes type = PsfTypes.WideFieldGreen | PsfTypes.ApoTome, PupilGeometry pupilGeometry = PupilGeometry.Circular, double nAObjective = Double.NaN, double immersionRefractiveIndex = Double.NaN, double designImmersionRefractiveIndex = Double.NaN, double coverSlipRefractiveIndex = Double.NaN, double designCoverSlipRefractiveIndex = Double.NaN, double coverSlipThickness = Double.NaN, double designCoverSlipThickness = Double.NaN, double embeddingRefractiveIndex = 1.334, double embeddingThickness = Double.NaN, double designWorkingDistance = Double.NaN, double transverseScale = Double.NaN, double axialScale = Double.NaN, Zenlelio.Micro.Processing.Numerics.DiffractionTheory theory = Zenlelio.Micro.Processing.Numerics.DiffractionTheory.Scalar, bool forceToNonAberrated = false, bool fuseMultiviewPSF = true)
        {
            using (var function = new PSFGenerator())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The five required values are set first, in parameter order.
                    function.TransversePlane = transversePlane;
                    function.ExtendThreshold = extendThreshold;
                    function.IlluminationWavelength = illuminationWavelength;
                    function.DetectionWavelength = detectionWavelength;
                    function.PinholeSize = pinholeSize;
                    // The default type is two PsfTypes members combined with bitwise OR and is
                    // passed as one value.
                    function.Type = type;
                    function.PupilGeometry = pupilGeometry;
                    // NaN defaults are assigned as NaN, and this method never substitutes values
                    // for them. Passing nAObjective: 1.4, for example, changes only that one
                    // property and leaves the others NaN.
                    function.NAObjective = nAObjective;
                    function.ImmersionRefractiveIndex = immersionRefractiveIndex;
                    function.DesignImmersionRefractiveIndex = designImmersionRefractiveIndex;
                    function.CoverSlipRefractiveIndex = coverSlipRefractiveIndex;
                    function.DesignCoverSlipRefractiveIndex = designCoverSlipRefractiveIndex;
                    function.CoverSlipThickness = coverSlipThickness;
                    function.DesignCoverSlipThickness = designCoverSlipThickness;
                    // This is the one optical parameter with a numeric default, 1.334. An explicit
                    // NaN is also accepted here and reaches the function as NaN.
                    function.EmbeddingRefractiveIndex = embeddingRefractiveIndex;
                    function.EmbeddingThickness = embeddingThickness;
                    function.DesignWorkingDistance = designWorkingDistance;
                    function.TransverseScale = transverseScale;
                    function.AxialScale = axialScale;
                    function.Theory = theory;
                    // forceToNonAberrated defaults to false and fuseMultiviewPSF to true.
                    function.ForceToNonAberrated = forceToNonAberrated;
                    function.FuseMultiviewPSF = fuseMultiviewPSF;
                    // Runs with all twenty-two settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the generated PSF on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the redo-stitching function on input and returns nothing. Any effect is left to the
        /// function, and only failures reach the caller.
        /// </summary>
        public void RedoStitching(ImageDocument input)
        {
            using (var function = new RedoStitching())
            {
                // No output document is created here, so there is nothing to dispose except the
                // function.
                function.Input = input;
                Execute(function);
                if (null == function.LastError)
                {
                }
                else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    // Cancellation keeps the original exception as InnerException.
                    throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    // Other errors are wrapped with function.Name.
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Builds a region disparity map from input. The defaults are QuadraticTranslationXYZ
        /// registration, the zero ImageDimension, 3 regions in X, 3 in Y and 1 along the third
        /// dimension, Medium quality, 10 percent tile overlap and Z.
        /// </summary>
        public ImageDocument RegionDisparityMap(ImageDocument input, Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.QuadraticTranslationXYZ, ImageDimension registerDimension = default(ImageDimension), int regionsX = 3, int regionsY = 3, int regions3rd = 1, RegistrationQuality quality = RegistrationQuality.Medium, double tileOverlapPercentage = 10, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new RegionDisparityMap())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.RegistrationMethod = registrationMethod;
                    function.RegisterDimension = registerDimension;
                    // The region counts are ints passed without a lower-bound check, so zero or
                    // negative counts reach the function as given.
                    function.RegionsX = regionsX;
                    function.RegionsY = regionsY;
                    function.Regions3rd = regions3rd;
                    function.Quality = quality;
                    // tileOverlapPercentage is a double defaulting to 10.
                    function.TileOverlapPercentage = tileOverlapPercentage;
                    function.Dimension3rd = dimension3rd;
                    // Runs with all eight settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the disparity map on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the Resize_WBa function on input with no settings and returns its output as a new
        /// document.
        /// </summary>
        public ImageDocument Resize_WBa(ImageDocument input)
        {
            using (var function = new Resize_WBa())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Runs with input and output only.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Rigidly registers input. registerDimension comes first among the settings here, unlike
        /// in the other registration wrappers. The defaults are the zero ImageDimension,
        /// QuadraticTranslationXYZ, Linear, Medium and Z.
        /// </summary>
        public ImageDocument RigidRegistration(ImageDocument input, ImageDimension registerDimension = default(ImageDimension), Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.QuadraticTranslationXYZ, Interpolation interpolation = Interpolation.Linear, RegistrationQuality quality = RegistrationQuality.Medium, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new RigidRegistration())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // When omitted, this is the zero member of ImageDimension.
                    function.RegisterDimension = registerDimension;
                    function.RegistrationMethod = registrationMethod;
                    function.Interpolation = interpolation;
                    function.Quality = quality;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the five settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the registered output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Detects edges in input with a smoothing kernel whose length defaults to 3.
        /// </summary>
        public ImageDocument SmoothEdgeDetection(ImageDocument input, int kernelLength = 3)
        {
            using (var function = new SmoothEdgeDetection())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // kernelLength is an int passed without a check for even or non-positive
                    // values.
                    function.KernelLength = kernelLength;
                    // Runs with the kernel length set.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the edge output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Has the same parameters, defaults and assignments as ImageCorrection, but uses the stack
        /// correction function. A call with only input, or with an ImageCorrectionModes value as
        /// the second argument, binds to this overload rather than to the settings-object overload
        /// at the end of the class, because the enum argument is an exact match.
        /// </summary>
        public ImageDocument StackCorrection(ImageDocument input, ImageCorrectionModes correctionMode = ImageCorrectionModes.Background | ImageCorrectionModes.Flicker | ImageCorrectionModes.Decay, DcvExecutionOption executionOption = DcvExecutionOption.Execute, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new StackCorrection())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The default combines three correction flags with bitwise OR, as in
                    // ImageCorrection.
                    function.CorrectionMode = correctionMode;
                    function.ExecutionOption = executionOption;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the three settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the corrected output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stitches tiles from input and input2 into a new document. shadingCorrectionIsAutomatic,
        /// singleThreaded and borderMode are required. The defaults are no Sobel, Free mode, Quick
        /// optimization, Determined overlaps, no debugging, confidence threshold 80, minimal moving
        /// overlap 5, padding 10 percent, search depth 15 for tile 1 and 5 for tile 2, and
        /// automatic search depths off.
        /// </summary>
        public ImageDocument Stitching(ImageDocument input, ImageDocument input2, bool shadingCorrectionIsAutomatic, bool singleThreaded, BorderMode borderMode, bool doSobel = false, StitchingMode stitchingMode = StitchingMode.Free, StitchingOptimizationMode stitchingOptimizationMode = StitchingOptimizationMode.Quick, StitchingOverlapMode stitchingOverlaps = StitchingOverlapMode.Determined, bool doDebugging = false, double confidenceThreshold = 80, int minimalMovingOverlap = 5, int paddingPercentage = 10, double searchDepthTile2 = 5, double searchDepthTile1 = 15, bool setSearchDepthsAutomatically = false, FftCorrelationNormalization normalizationMode = FftCorrelationNormalization.Standard)
        {
            using (var function = new Stitching())
            {
                function.Input = input;
                // The second tile document is only referenced, never disposed here.
                function.Input2 = input2;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The three required settings are assigned first, in parameter order.
                    function.ShadingCorrectionIsAutomatic = shadingCorrectionIsAutomatic;
                    function.SingleThreaded = singleThreaded;
                    function.BorderMode = borderMode;
                    function.DoSobel = doSobel;
                    function.StitchingMode = stitchingMode;
                    function.StitchingOptimizationMode = stitchingOptimizationMode;
                    function.StitchingOverlaps = stitchingOverlaps;
                    function.DoDebugging = doDebugging;
                    // confidenceThreshold is a double defaulting to 80. minimalMovingOverlap and
                    // paddingPercentage are ints defaulting to 5 and 10.
                    function.ConfidenceThreshold = confidenceThreshold;
                    function.MinimalMovingOverlap = minimalMovingOverlap;
                    function.PaddingPercentage = paddingPercentage;
                    // SearchDepthTile2 is assigned before SearchDepthTile1, following the
                    // parameter order. Both are set before Execute runs.
                    function.SearchDepthTile2 = searchDepthTile2;
                    function.SearchDepthTile1 = searchDepthTile1;
                    // setSearchDepthsAutomatically defaults to false. Both search depths are
                    // assigned whether it is true or false.
                    function.SetSearchDepthsAutomatically = setSearchDepthsAutomatically;
                    // Runs with the settings assigned above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the stitched output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a text image without an input document. The defaults are 513 by 517 pixels, one
        /// plane each in Z, C and T, Gray8 and Z.
        /// </summary>
        public ImageDocument TextImageCreator(int width = 513, int height = 517, int sizeZ = 1, int sizeC = 1, int sizeT = 1, PixelType pixelType = PixelType.Gray8, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new TextImageCreator())
            {
                // The output is the only document involved, so it is the only thing the catch
                // below can dispose.
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Width = width;
                    function.Height = height;
                    function.SizeZ = sizeZ;
                    function.SizeC = sizeC;
                    function.SizeT = sizeT;
                    function.PixelType = pixelType;
                    function.Dimension3rd = dimension3rd;
                    // Runs with all seven settings.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the created image on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Aligns the time points of input. It has the same parameters and defaults as
        /// ZStackAlignment and ChannelAlignment, and always sends dimension3rd as given, without
        /// the override ChannelAlignment applies for one registration method.
        /// </summary>
        public ImageDocument TimelapseAlignment(ImageDocument input, Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.QuadraticTranslationXYZ, Interpolation interpolation = Interpolation.Linear, RegistrationQuality quality = RegistrationQuality.Medium, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new TimelapseAlignment())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.RegistrationMethod = registrationMethod;
                    function.Interpolation = interpolation;
                    function.Quality = quality;
                    // The caller's dimension3rd is sent for every registration method.
                    function.Dimension3rd = dimension3rd;
                    // Runs with the four settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the aligned output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Stitches input over time. fillMode defaults to default(FillMode), the zero value, and
        /// zHandling to Interpolate.
        /// </summary>
        public ImageDocument TimeStitching(ImageDocument input, FillMode fillMode = default(FillMode), ZHandling zHandling = ZHandling.Interpolate)
        {
            using (var function = new TimeStitching())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.FillMode = fillMode;
                    function.ZHandling = zHandling;
                    // Runs with the two settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the stitched output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a time profile image from input along curveRoi, a GraphicElement with no default.
        /// The defaults select the selected channel, Z plane 1 and a width of 1.
        /// </summary>
        public ImageDocument TimeProfileImage(ImageDocument input, GraphicElement curveRoi, TimeProfileImage.ChannelSelection selectionC = Zenlelio.Micro.Processing.TimeProfileImage.ChannelSelection.Visible, int selectionZ = 1, int width = 1)
        {
            using (var function = new TimeProfileImage())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The ROI object is handed over as it is. This method does not check its kind.
                    function.CurveRoi = curveRoi;
                    function.SelectionC = selectionC;
                    // selectionZ and width are ints defaulting to 1, passed without range checks.
                    function.SelectionZ = selectionZ;
                    function.Width = width;
                    // Runs with the four settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the profile image on failure. The ROI is left alone.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Computes a topographic map of input. levels defaults to 0, wavelet to Haar and the
        /// method to Wavelets, the same TopoMapAlgorithm default as ChannelFusion and
        /// ContentFusion. dimension3rd defaults to Z.
        /// </summary>
        public ImageDocument TopoMap(ImageDocument input, int levels = 0, Wavelet wavelet = Wavelet.Haar, TopoMapAlgorithm topoMapMethod = TopoMapAlgorithm.Wavelets, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new TopoMap())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Levels = levels;
                    function.Wavelet = wavelet;
                    function.TopoMapMethod = topoMapMethod;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the four settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the map on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the undo-stitching function on input and returns nothing. Like RedoStitching, it
        /// reports only failures.
        /// </summary>
        public void UndoStitching(ImageDocument input)
        {
            using (var function = new UndoStitching())
            {
                // Only the input is assigned, and there is no output to dispose.
                function.Input = input;
                Execute(function);
                if (null == function.LastError)
                {
                }
                else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    // Cancellation surfaces as OperationCanceledException.
                    throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    // Other errors carry function.Name.
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Runs Zernike correction with two inputs, input and input2. The defaults are offset 0,
        /// auto off, precision 0, expansion degree 0, the Diagonal radius and the
        /// Additive output mode, an enum nested in ZernikeCorrection2d.
        /// </summary>
        public ImageDocument ZernikeCorrection(ImageDocument input, ImageDocument input2, double offset = 0, bool auto = false, int precision = 0, int expansionDegree = 0, AutomaticRadiusModes zernikeRadius = AutomaticRadiusModes.Diagonal, ZernikeCorrection2d.ZernikeCorrectionOutputMode mode = ZernikeCorrection2d.ZernikeCorrectionOutputMode.Additive)
        {
            using (var function = new ZernikeCorrection())
            {
                function.Input = input;
                function.Input2 = input2;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Offset = offset;
                    // auto defaults to false. precision and expansionDegree are set below in
                    // either case.
                    function.Auto = auto;
                    function.Precision = precision;
                    function.ExpansionDegree = expansionDegree;
                    function.ZernikeRadius = zernikeRadius;
                    function.Mode = mode;
                    // Runs with the six settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the corrected output on failure. Neither input is disposed.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Computes Zernike coefficients of input into a new document. expansionDegree defaults to
        /// 0 and automaticRadiusMode to Diagonal, as in ZernikeCorrection.
        /// </summary>
        public ImageDocument ZernikeCoefficients(ImageDocument input, int expansionDegree = 0, AutomaticRadiusModes automaticRadiusMode = AutomaticRadiusModes.Diagonal)
        {
            using (var function = new ZernikeCoefficients())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.ExpansionDegree = expansionDegree;
                    function.AutomaticRadiusMode = automaticRadiusMode;
                    // Runs with the two settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the coefficient output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Aligns the planes of a Z stack in input, with the same defaults as TimelapseAlignment.
        /// </summary>
        public ImageDocument ZStackAlignment(ImageDocument input, Zenlelio.Micro.Processing.Primitives.RegistrationMethod registrationMethod = Zenlelio.Micro.Processing.Primitives.RegistrationMethod.QuadraticTranslationXYZ, Interpolation interpolation = Interpolation.Linear, RegistrationQuality quality = RegistrationQuality.Medium, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (var function = new ZStackAlignment())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.RegistrationMethod = registrationMethod;
                    function.Interpolation = interpolation;
                    function.Quality = quality;
                    function.Dimension3rd = dimension3rd;
                    // Runs with the four settings above.
                    Execute(function);
                    if (null == function.LastError)
                    {
                        return output;
                    }
                    else if (typeof(System.OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new System.OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (System.Exception)
                {
                    // Disposes the aligned output on failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs stack correction with settings given as an arbitrary object instead of typed
        /// parameters. It builds a dictionary with one entry, the key Dimension3rd mapped to the
        /// type ThirdProcessingDimension. It then passes the function, input, settings and that
        /// dictionary to the base helper MultiDimensionalIPFunction1In1Out and returns that
        /// helper's result directly.
        /// </summary>
        public ImageDocument StackCorrection(ImageDocument input, object settings)
        {
            // Created with no settings assigned. The helper receives it in this state together
            // with the settings object.
            var function = new StackCorrection();
            // Maps property names to types. Only the names added below are listed.
            Dictionary<string, Object> defs = new Dictionary<string, Object>();

            // Dictionary.Add throws on a duplicate key, so each property name can be added only
            // once.
            defs.Add("Dimension3rd", typeof(ThirdProcessingDimension));

            // This method creates no output document itself. The return value is whatever the
            // helper returns.
            return MultiDimensionalIPFunction1In1Out(function, input, settings, defs);
        }
    }
}
