/*
 * Wraps individual image-processing filters as one-call methods that take image documents and
 * plain parameter values and return newly created output documents. Every method follows the same
 * sequence: it builds the filter in a using block, attaches the caller's inputs, creates and
 * attaches each output document, copies the parameters across, runs the filter through Execute,
 * and then inspects LastError instead of a return value. A null LastError means success, and
 * ownership of the outputs passes to the caller. Any other value is rethrown as either an
 * OperationCanceledException or an ImageProcessingException that carries the filter's Name. Catch
 * blocks dispose every output created so far before rethrowing, input documents are never disposed
 * here, and the using block disposes the filter itself on every path.
 */
#pragma warning disable 1591
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using System;
using System.IO;

namespace Zenlelio.Micro.Scripting.Core
{
    public partial class ProcessingCore
    {
        /// <summary>
        /// Creates an output image with the same dimensions and metadata and with equal type but with each pixel being determined by applying a specific filter to the corresponding input pixel.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="normalization">The normalization.</param>
        /// <param name="dimension3rd">The dimension3rd.</param>
        /// <returns>The output document.</returns>
        public ImageDocument Sobel( ImageDocument input, NormalizeMode normalization = NormalizeMode.Clip, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.None )
        {
            // The local shares its name with the filter type, so inside the block every use of
            // Sobel refers to this instance. The using block disposes the filter on every exit,
            // after the output document has either been returned or disposed.
            using ( var Sobel = new Sobel() )
            {
                // Input is attached before the output document exists, so if this setter throws
                // there is nothing to dispose. The input document stays owned by the caller and is
                // not disposed on any path.
                Sobel.Input = input;
                // Created outside the try so that the catch block can reach it. From here until
                // the return, every exit by exception passes through the catch and disposes this
                // document.
                var output = new ImageDocument();
                try
                {
                    // The output is attached before the parameters are set, so a setter that
                    // throws afterwards still leaves a document that the catch block disposes.
                    Sobel.Output = output;
                    Sobel.Normalization = normalization;
                    Sobel.Dimension3rd = dimension3rd;
                    // Success or failure is judged only from LastError after Execute returns. All
                    // parameters must therefore be assigned before this call.
                    Execute( Sobel );
                    // On success the output is returned undisposed, and from then on the caller is
                    // responsible for disposing it.
                    if ( Sobel.LastError == null )
                        return output;

                    // IsInstanceOfType also matches subclasses, so a TaskCanceledException stored
                    // in LastError is reported as a cancellation as well. The new exception copies
                    // the message and keeps the original as InnerException, which lets callers
                    // catch cancellation separately from processing failures.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( Sobel.LastError ) )
                        throw new OperationCanceledException( Sobel.LastError.Message, Sobel.LastError );
                    // Any other error becomes an ImageProcessingException tagged with the filter's
                    // Name, so the caller can tell which step failed. The original error is kept
                    // as the inner exception.
                    throw new ImageProcessingException( Sobel.Name, Sobel.LastError.Message, Sobel.LastError );
                }
                catch ( Exception )
                {
                    // This catch also receives the two exceptions thrown just above, because they
                    // are raised inside the try. The output is therefore disposed after both error
                    // translations as well as after exceptions from the setters or Execute. The
                    // bare throw then rethrows the exception with its original stack trace.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates the spectrum of an input image.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="spectrumMode">The spectrum mode.</param>
        /// <param name="dimension3rd">The dimension3rd.</param>
        /// <returns>The output document.</returns>
        public ImageDocument Spectrum( ImageDocument input, SpectrumKind spectrumMode = SpectrumKind.Phase, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.None )
        {
            // Follows the same lifecycle as Sobel: filter disposed by using, output created after
            // Input is attached, and output returned only when LastError is null.
            using ( var Spectrum = new Spectrum() )
            {
                Spectrum.Input = input;
                var output = new ImageDocument();
                try
                {
                    Spectrum.Output = output;
                    // When omitted, spectrumMode defaults to Phase. The value is forwarded
                    // without any check here.
                    Spectrum.SpectrumMode = spectrumMode;
                    // Defaults to None, the same default Sobel uses.
                    Spectrum.Dimension3rd = dimension3rd;
                    // Execute runs only after all three settings are in place. Moving a setter
                    // below this call would leave the filter running with its previous value.
                    Execute( Spectrum );
                    if ( Spectrum.LastError == null )
                        return output;

                    // A cancellation stored in LastError, or any subclass of it, surfaces as an
                    // OperationCanceledException that wraps the stored error.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( Spectrum.LastError ) )
                        throw new OperationCanceledException( Spectrum.LastError.Message, Spectrum.LastError );
                    // Inside the try, so the output document is disposed before this exception
                    // reaches the caller.
                    throw new ImageProcessingException( Spectrum.Name, Spectrum.LastError.Message, Spectrum.LastError );
                }
                catch ( Exception )
                {
                    // Runs for every failure after the output document was created, including both
                    // translated errors thrown above.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Separates the hue, lightness and saturation components of an input image.
        /// </summary>
        /// <param name="input">The input image.</param>
        /// <param name="outputPixelType">Type of the output and format of the pixel data.</param>
        /// <returns>Array of documents: hue, lightness and saturation.</returns>
        public ImageDocument[] SplitHls( ImageDocument input, PixelType outputPixelType = PixelType.Gray8 )
        {
            // Three outputs are created one at a time, each inside its own try. The catch blocks
            // therefore unwind like a stack, and only documents that already exist get disposed.
            using ( var SplitHls = new SplitHls() )
            {
                SplitHls.Input = input;
                // The hue document is created first and becomes the outermost one. It is the last
                // to be disposed on any failure.
                var outputHue = new ImageDocument();
                try
                {
                    SplitHls.OutputHue = outputHue;
                    // Created only after the hue document is attached. If this constructor throws,
                    // the middle catch never runs, and the outer catch disposes the hue document.
                    var outputSaturation = new ImageDocument();
                    try
                    {
                        SplitHls.OutputSaturation = outputSaturation;
                        // Created last. If the lightness document fails to construct, the middle
                        // and outer catches dispose saturation and then hue.
                        var outputLightness = new ImageDocument();
                        try
                        {
                            SplitHls.OutputLightness = outputLightness;
                            // The pixel type applies to all three outputs because it is a single
                            // setting on the filter. It defaults to PixelType.Gray8.
                            SplitHls.OutputPixelType = outputPixelType;
                            Execute( SplitHls );
                            // The return order is hue, lightness, saturation, which differs from
                            // the order the outputs were attached (hue, saturation, lightness).
                            // Callers indexing the array find lightness at index 1 and saturation
                            // at index 2.
                            if ( SplitHls.LastError == null )
                                return new[] {outputHue, outputLightness, outputSaturation};

                            // Cancellation is translated the same way as for single-output
                            // filters. Because it is raised inside the innermost try, all three
                            // documents are disposed before the caller sees it.
                            if ( typeof( OperationCanceledException ).IsInstanceOfType( SplitHls.LastError ) )
                                throw new OperationCanceledException( SplitHls.LastError.Message, SplitHls.LastError );
                            // The ImageProcessingException is also caught by the three nested
                            // catches in turn, so no output survives a failed run.
                            throw new ImageProcessingException( SplitHls.Name, SplitHls.LastError.Message, SplitHls.LastError );
                        }
                        catch ( Exception )
                        {
                            // The innermost catch disposes lightness and rethrows. The middle
                            // catch then disposes saturation, and the outer catch disposes hue.
                            // For example, a failure in Execute disposes the documents in the
                            // order lightness, saturation, hue.
                            outputLightness.Dispose();
                            throw;
                        }
                    }
                    catch ( Exception )
                    {
                        // Reached either by the rethrow from the inner catch or directly. For
                        // example, if the OutputSaturation setter throws, only saturation and hue
                        // exist, and this catch and the outer one dispose both.
                        outputSaturation.Dispose();
                        throw;
                    }
                }
                catch ( Exception )
                {
                    // If the OutputHue setter throws, only this catch runs, because the other two
                    // documents have not been created yet.
                    outputHue.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Separates an image into its scenes and saves these images to disk.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="targetFolder">The target folder.</param>
        public void SplitScenes( ImageDocument input, DirectoryInfo targetFolder )
        {
            // Results go to targetFolder rather than to a document, so no output is created and no
            // try/catch is needed. Errors are translated and thrown directly, while the using
            // block still disposes the filter.
            using ( var SplitScenes = new SplitScenes() )
            {
                SplitScenes.Input = input;
                // The folder is passed exactly as given. This method neither checks that it exists
                // nor creates it.
                SplitScenes.TargetFolder = targetFolder;
                Execute( SplitScenes );
                // Nothing is returned on success. Whatever the filter wrote to the folder is the
                // only result.
                if ( SplitScenes.LastError == null )
                    return;

                // Cancellation is rethrown as an OperationCanceledException. Since no documents
                // were created, there is nothing to clean up first.
                if ( typeof( OperationCanceledException ).IsInstanceOfType( SplitScenes.LastError ) )
                    throw new OperationCanceledException( SplitScenes.LastError.Message, SplitScenes.LastError );
                // Raised outside any try, so it goes straight to the caller after the using block
                // disposes the filter.
                throw new ImageProcessingException( SplitScenes.Name, SplitScenes.LastError.Message, SplitScenes.LastError );
            }
        }

        /// <summary>
        /// Separates an image into its scenes.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <returns>Array of documents</returns>
        public ImageDocument[] SplitScenesWithOutputs( ImageDocument input )
        {
            // Two outputs are nested the same way as in SplitHls. Output2 is the outer document
            // and Output the inner one.
            using ( var SplitScenesWithOutputs = new SplitScenesWithOutputs() )
            {
                SplitScenesWithOutputs.Input = input;
                // Output2 is created and attached before Output, which makes it the last document
                // disposed on failure.
                var output2 = new ImageDocument();
                try
                {
                    SplitScenesWithOutputs.Output2 = output2;
                    // If this constructor throws, the inner try has not started yet, so only the
                    // outer catch runs and disposes output2.
                    var output = new ImageDocument();
                    try
                    {
                        SplitScenesWithOutputs.Output = output;
                        Execute( SplitScenesWithOutputs );
                        // The array puts Output2 at index 0 and Output at index 1, matching
                        // creation order rather than property naming.
                        if ( SplitScenesWithOutputs.LastError == null )
                            return new[] {output2, output};

                        // Raised inside the inner try, so both documents are disposed before the
                        // cancellation reaches the caller.
                        if ( typeof( OperationCanceledException ).IsInstanceOfType( SplitScenesWithOutputs.LastError ) )
                            throw new OperationCanceledException( SplitScenesWithOutputs.LastError.Message, SplitScenesWithOutputs.LastError );
                        throw new ImageProcessingException( SplitScenesWithOutputs.Name, SplitScenesWithOutputs.LastError.Message, SplitScenesWithOutputs.LastError );
                    }
                    catch ( Exception )
                    {
                        // Disposes output and rethrows into the outer catch, which then disposes
                        // output2. A failed Execute thus releases both documents.
                        output.Dispose();
                        throw;
                    }
                }
                catch ( Exception )
                {
                    // Runs on every failure after output2 exists, whether or not the inner
                    // document was ever created.
                    output2.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates an output image with the same dimensions and metadata and with equal type but with each pixel being determined by applying a specific filter to the corresponding input pixel.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <returns>The output document.</returns>
        public ImageDocument Square( ImageDocument input )
        {
            // A single-input filter with no parameters: only Input and Output are set before
            // Execute.
            using ( var Square = new Square() )
            {
                Square.Input = input;
                var output = new ImageDocument();
                try
                {
                    Square.Output = output;
                    // With no parameters to assign, Execute follows directly after the output is
                    // attached.
                    Execute( Square );
                    // On success the caller owns the returned document. The filter is still
                    // disposed when the using block ends.
                    if ( Square.LastError == null )
                        return output;

                    // Matches the exception type and its subclasses, so any cancellation flavour
                    // is reported uniformly.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( Square.LastError ) )
                        throw new OperationCanceledException( Square.LastError.Message, Square.LastError );
                    throw new ImageProcessingException( Square.Name, Square.LastError.Message, Square.LastError );
                }
                catch ( Exception )
                {
                    // Disposed on every failure path, including the translated errors from the two
                    // throws above.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates an output image with the same dimensions and metadata and with equal type but with each pixel being determined by applying a specific filter to the corresponding input pixel.
        /// </summary>
        /// <param name="input">The input document</param>
        /// <returns>The output document</returns>
        public ImageDocument SquareRoot( ImageDocument input )
        {
            // Same shape as Square: one input, one output, and no parameters.
            using ( var SquareRoot = new SquareRoot() )
            {
                SquareRoot.Input = input;
                var output = new ImageDocument();
                try
                {
                    SquareRoot.Output = output;
                    // The outcome is read from LastError after this call, not from a return value.
                    Execute( SquareRoot );
                    if ( SquareRoot.LastError == null )
                        return output;

                    // A cancellation is rewrapped with the same message and keeps the original as
                    // InnerException.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( SquareRoot.LastError ) )
                        throw new OperationCanceledException( SquareRoot.LastError.Message, SquareRoot.LastError );
                    throw new ImageProcessingException( SquareRoot.Name, SquareRoot.LastError.Message, SquareRoot.LastError );
                }
                catch ( Exception )
                {
                    // The output is disposed before any exception leaves the method, so a failed
                    // call leaks no document.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Corrects the intensities in each channel of an image using a shading template.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="input2">The input2 document.</param>
        /// <param name="mode">The image normalization mode.</param>
        /// <param name="offset">The added or subtracted offset.</param>
        /// <param name="auto">If set to <c>true</c>, the function estimates the parameters itself; otherwise, user input is expected.</param>
        /// <returns>The output document.</returns>
        public ImageDocument SubblockShadingCorrection( ImageDocument input, ImageDocument input2, ShadingCorrectionMode mode = ShadingCorrectionMode.Multiplicative, double offset = 0, bool auto = false )
        {
            // Takes two inputs, both attached before the output is created. Neither input is
            // disposed on any path.
            using ( var SubblockShadingCorrection = new SubblockShadingCorrection() )
            {
                SubblockShadingCorrection.Input = input;
                // The second input stays owned by the caller, like the first. If this setter
                // throws, no output exists yet.
                SubblockShadingCorrection.Input2 = input2;
                var output = new ImageDocument();
                try
                {
                    SubblockShadingCorrection.Output = output;
                    // The defaults are Division, an offset of 0 and auto off. All three values are
                    // forwarded without checks.
                    SubblockShadingCorrection.Mode = mode;
                    SubblockShadingCorrection.Offset = offset;
                    // Mode and Offset are assigned even when auto is true. This method leaves it
                    // to the filter whether they are used.
                    SubblockShadingCorrection.Auto = auto;
                    Execute( SubblockShadingCorrection );
                    if ( SubblockShadingCorrection.LastError == null )
                        return output;

                    // The cancellation check happens before the generic translation, so
                    // cancellations never become ImageProcessingException.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( SubblockShadingCorrection.LastError ) )
                        throw new OperationCanceledException( SubblockShadingCorrection.LastError.Message, SubblockShadingCorrection.LastError );
                    throw new ImageProcessingException( SubblockShadingCorrection.Name, SubblockShadingCorrection.LastError.Message, SubblockShadingCorrection.LastError );
                }
                catch ( Exception )
                {
                    // Disposes the corrected image on failure. The two input documents remain
                    // untouched.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates an output image with the same dimensions and metadata and with equal type but with each pixel being determined by applying a specific filter to the corresponding input pixel.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="input2">The input2 document.</param>
        /// <param name="normalization">The normalization.</param>
        /// <returns>The output document.</returns>
        public ImageDocument Subtraction( ImageDocument input, ImageDocument input2, NormalizeMode normalization = NormalizeMode.Clip )
        {
            // Attaches two inputs and one output. The argument order matters because the two
            // inputs go to different properties.
            using ( var Subtraction = new Subtraction() )
            {
                Subtraction.Input = input;
                // Swapping the arguments at the call site swaps which document goes to Input and
                // which to Input2.
                Subtraction.Input2 = input2;
                var output = new ImageDocument();
                try
                {
                    Subtraction.Output = output;
                    // Defaults to Clip, the same default Sobel and TimeDerivative
                    // use.
                    Subtraction.Normalization = normalization;
                    Execute( Subtraction );
                    if ( Subtraction.LastError == null )
                        return output;

                    // Raised inside the try, so the output document is disposed before the caller
                    // sees the cancellation.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( Subtraction.LastError ) )
                        throw new OperationCanceledException( Subtraction.LastError.Message, Subtraction.LastError );
                    throw new ImageProcessingException( Subtraction.Name, Subtraction.LastError.Message, Subtraction.LastError );
                }
                catch ( Exception )
                {
                    // Covers setter failures, Execute failures and both translated errors alike.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Swaps two dimensions of an image In-Place.
        /// </summary>
        /// <param name="inputImage">The input image document.</param>
        /// <param name="dimensionA">The first of the two input image dimensions that should be swapped.</param>
        /// <param name="dimensionB">The second of the two input image dimensions that should be swapped.</param>
        public void SwapDimensions( ImageDocument inputImage, ImageDimension dimensionA = ImageDimension.T, ImageDimension dimensionB = ImageDimension.Z )
        {
            // The filter works on the caller's document through InputImage, and no output document
            // is created. There is therefore no disposal path, and errors are thrown directly.
            using ( var SwapDimensions = new SwapDimensions() )
            {
                SwapDimensions.InputImage = inputImage;
                // The defaults are T and Z. Passing the same dimension for both is forwarded
                // unchanged, because this method does no comparison.
                SwapDimensions.DimensionA = dimensionA;
                SwapDimensions.DimensionB = dimensionB;
                Execute( SwapDimensions );
                // A void return on success. Any change lives in the document the caller passed in.
                if ( SwapDimensions.LastError == null )
                    return;

                // Not inside a try, so the translated exception goes straight to the caller once
                // the using block disposes the filter.
                if ( typeof( OperationCanceledException ).IsInstanceOfType( SwapDimensions.LastError ) )
                    throw new OperationCanceledException( SwapDimensions.LastError.Message, SwapDimensions.LastError );
                throw new ImageProcessingException( SwapDimensions.Name, SwapDimensions.LastError.Message, SwapDimensions.LastError );
            }
        }

        /// <summary>
        /// <para>For each image given as input1 the operation 'thinning' is repeated several times. A structuring element (e.g. a box) is centered at every pixel position of input image input1. If input image input2 is defined, the structuring element is additionally centered at the corresponding position of input image input2, i.e. there are two structuring elements, one at input1 and one a input2. In both structuring elements, save positions are determined. The two structuring elements (or a single one, resp.) are clipped by the save positions thus found, i.e. they do not extend beyond these positions. If the clipped structuring elements are identical to that part of thinning element image(s) which actually is superimposed on image(s) input1 (and input2, optionally), the image given at input1 (resp. the positions given at input1 and input2) is thought to belong to the structure which is to be thinned. In this case a pixel is set at the corresponding position in the output image. Otherwise, no pixel is set in the output image.</para>
        /// <para>Thinning elements may be defined by parameter 'MORPHOLOGY_THINNING_Parameter'.</para>
        /// <para>Input image input2 can be defined as a binary image without any additional metadata and with exactly the same dimensions as image input1.</para>
        /// <para>The type of output image is defined by the application. If a new image object is created by the application and registered as output image (e.g. via templates or via function 'Execute'), then the output type is 'binary' and the dimension configuration is 'identical to first input'.</para>
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="prune">Spine and branch pruning: A switch which activates a spine and branch pruning algorithm. The pruning algorithm analyses pixel neighborhoods to identify spines and branches in the object structure to be thinned. All spines identified will be pruned automaticaly by the algorithm. Only branches which are longer than two times the size of the selected thinning element will be pruned because the result of shortend branches is unpredictable.</param>
        /// <param name="converge">Switch which must be set in order to repeat the operation until no change occurs in the result image(s). If switch 'Converge' is set, parameter 'MORPHOLOGY_COUNT_Parameter' (number of iterations) will be ignored.</param>
        /// <param name="thinningElement">Thinning elements to be applied.</param>
        /// <param name="count">Number of iterations. If switch 'Converge' is set, parameter 'Count' will be ignored.</param>
        /// <param name="compatAV4">Switch which must be set if the function should behave like AxioVision Release 4.x, i.e. to ensure compatibility to AxioVision Release 4.x. Attention: Do not use this switch in new applications!</param>
        /// <returns>The output document.</returns>
        public ImageDocument Thinning( ImageDocument input, bool prune, bool converge, ThinningElement thinningElement = ThinningElement.Arcelli, int count = 1, bool compatAV4 = false )
        {
            // The output document follows the usual pattern: created after Input is attached and
            // disposed on any failure.
            using ( var Thinning = new Thinning() )
            {
                Thinning.Input = input;
                var output = new ImageDocument();
                try
                {
                    Thinning.Output = output;
                    // prune and converge have no defaults, so every call must supply both before
                    // any of the optional arguments.
                    Thinning.Prune = prune;
                    Thinning.Converge = converge;
                    Thinning.ThinningElement = thinningElement;
                    // count is assigned even when converge is true. This method does not skip it
                    // based on the flag.
                    Thinning.Count = count;
                    // compatAV4 defaults to false and is forwarded like the other switches.
                    Thinning.CompatAV4 = compatAV4;
                    Execute( Thinning );
                    if ( Thinning.LastError == null )
                        return output;

                    // A cancelled run surfaces as an OperationCanceledException wrapping the
                    // stored error.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( Thinning.LastError ) )
                        throw new OperationCanceledException( Thinning.LastError.Message, Thinning.LastError );
                    throw new ImageProcessingException( Thinning.Name, Thinning.LastError.Message, Thinning.LastError );
                }
                catch ( Exception )
                {
                    // Disposes the thinned output whenever anything after its creation fails.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies a threshold to an image or to one image channel in order to convert an image to a binary image with a black background (value 0) and pixel objects rendered opaquely with pixel value 255. A pixel is regarded as part of an object if its pixel value lies within the specified threshold limits. Threshold limits may refer to separate image channels, i.e. it should be possible to specify three different pairs of threshold limits for a multichannel image.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="thresholdLowB">Lower threshold limit for the first image channel.</param>
        /// <param name="thresholdHighB">Upper threshold limit for the first image channel.</param>
        /// <param name="thresholdLowG">Lower threshold limit for the second image channel.</param>
        /// <param name="thresholdHighG">Upper threshold limit for the second image channel.</param>
        /// <param name="thresholdLowR">Lower threshold limit for the third image channel.</param>
        /// <param name="thresholdHighR">Upper threshold limit for the third image channel.</param>
        /// <param name="createBinary">Switch which must be set if a new binary image should be created (default behaviour).</param>
        /// <param name="invertResult">Switch which must be set if the result should be inverted after the threshold operation.</param>
        /// <param name="processTiles">Switch which must be set if parameters should be processed in independent tiles.</param>
        /// <returns>The output document.</returns>
        public ImageDocument Threshold( ImageDocument input, double thresholdLowB = 0, double thresholdHighB = 255, double thresholdLowG = 0, double thresholdHighG = 255, double thresholdLowR = 0, double thresholdHighR = 255, bool createBinary = true, bool invertResult = false, bool processTiles = false )
        {
            // Nine settings are copied to the filter before Execute. Their assignment order does
            // not matter, but all of them must come before the call.
            using ( var Threshold = new Threshold() )
            {
                Threshold.Input = input;
                var output = new ImageDocument();
                try
                {
                    Threshold.Output = output;
                    // Each limit goes to the matching property. For example, Threshold(doc, 10,
                    // 200) sets the first channel to 10..200, while the second and third channels
                    // keep their default range of 0..255.
                    Threshold.ThresholdLowB = thresholdLowB;
                    Threshold.ThresholdHighB = thresholdHighB;
                    Threshold.ThresholdLowG = thresholdLowG;
                    Threshold.ThresholdHighG = thresholdHighG;
                    Threshold.ThresholdLowR = thresholdLowR;
                    Threshold.ThresholdHighR = thresholdHighR;
                    // The defaults are createBinary true, invertResult false and processTiles
                    // false. The flags are forwarded exactly as given.
                    Threshold.CreateBinary = createBinary;
                    Threshold.InvertResult = invertResult;
                    Threshold.ProcessTiles = processTiles;
                    Execute( Threshold );
                    if ( Threshold.LastError == null )
                        return output;

                    // A cancellation is reported separately from processing errors so callers can
                    // tell the two apart.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( Threshold.LastError ) )
                        throw new OperationCanceledException( Threshold.LastError.Message, Threshold.LastError );
                    throw new ImageProcessingException( Threshold.Name, Threshold.LastError.Message, Threshold.LastError );
                }
                catch ( Exception )
                {
                    // The output is disposed on failure, so a caller never receives or leaks a
                    // partially produced document.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies a threshold to an image or an image channel in order to convert an image to a binary image with a black background (value 0) and pixel objects rendered opaquely with pixel value 255. For image channels of type 16 bit the binary image will be 16 bit and pixel objects are rendered with pixel value 65535. Threshold limits are determined automatically by an optimizing algorithm.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="method">Algorithm used for automatic threshold calculation.</param>
        /// <param name="createBinary">Switch which determines if a new binary image should be created (default behaviour)</param>
        /// <param name="invertResult">Switch which must be set if the result should be inverted after the threshold operation.</param>
        /// <param name="processTiles">Switch which determines if the parameters should be processed in independent tiles.</param>
        /// <returns>The output document.</returns>
        public ImageDocument ThresholdAutomatic( ImageDocument input, ThresholdingMethod method = ThresholdingMethod.Otsu, bool createBinary = true, bool invertResult = false, bool processTiles = false )
        {
            // Like Threshold, but the filter chooses the limits, so only the method and three
            // switches are set.
            using ( var ThresholdAutomatic = new ThresholdAutomatic() )
            {
                ThresholdAutomatic.Input = input;
                var output = new ImageDocument();
                try
                {
                    ThresholdAutomatic.Output = output;
                    // Defaults to ThresholdingMethod.Default and is forwarded without a check.
                    ThresholdAutomatic.Method = method;
                    ThresholdAutomatic.CreateBinary = createBinary;
                    ThresholdAutomatic.InvertResult = invertResult;
                    ThresholdAutomatic.ProcessTiles = processTiles;
                    Execute( ThresholdAutomatic );
                    if ( ThresholdAutomatic.LastError == null )
                        return output;

                    // Any cancellation type is rewrapped as an OperationCanceledException with the
                    // original as InnerException.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( ThresholdAutomatic.LastError ) )
                        throw new OperationCanceledException( ThresholdAutomatic.LastError.Message, ThresholdAutomatic.LastError );
                    throw new ImageProcessingException( ThresholdAutomatic.Name, ThresholdAutomatic.LastError.Message, ThresholdAutomatic.LastError );
                }
                catch ( Exception )
                {
                    // Runs for every exception after the output was created, including the two
                    // thrown above.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Applies a threshold to an image in order to convert an image to a binary image with a black background (value 0) and objects rendered opaquely with pixel value 255. A pixel is regarded as belonging to an object if its value is related to the value of its surrounding pixels. A pixel is set to 'object color' iff its pixel value differs from the mean value of the corresponding kernel by more than a specific value.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="kernelSize">Kernel size that is used for mean value calculation.</param>
        /// <param name="threshold">Value for thresholding. A pixel is set to 'object' iff it differs from the mean value of the corresponding kernel by more than the value of this parameter.</param>
        /// <param name="createBinary">Switch which determines if a new binary image should be created (default behaviour).</param>
        /// <param name="invertResult">Switch which must be set if the result should be inverted after the threshold operation.</param>
        /// <param name="processTiles">Switch which determines, if the parameters should be processed in independent tiles.</param>
        /// <returns>The output document.</returns>
        public ImageDocument ThresholdDynamic( ImageDocument input, int kernelSize = 0, double threshold = 0, bool createBinary = true, bool invertResult = false, bool processTiles = false )
        {
            // Sets a kernel size and a difference threshold along with the usual three switches.
            using ( var ThresholdDynamic = new ThresholdDynamic() )
            {
                ThresholdDynamic.Input = input;
                var output = new ImageDocument();
                try
                {
                    ThresholdDynamic.Output = output;
                    // kernelSize and threshold both default to 0 and are forwarded without range
                    // checks, so a call with the defaults passes 0 for both.
                    ThresholdDynamic.KernelSize = kernelSize;
                    ThresholdDynamic.Threshold = threshold;
                    ThresholdDynamic.CreateBinary = createBinary;
                    ThresholdDynamic.InvertResult = invertResult;
                    ThresholdDynamic.ProcessTiles = processTiles;
                    Execute( ThresholdDynamic );
                    if ( ThresholdDynamic.LastError == null )
                        return output;

                    // The cancellation test precedes the generic error, so cancellations keep
                    // their own exception type.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( ThresholdDynamic.LastError ) )
                        throw new OperationCanceledException( ThresholdDynamic.LastError.Message, ThresholdDynamic.LastError );
                    throw new ImageProcessingException( ThresholdDynamic.Name, ThresholdDynamic.LastError.Message, ThresholdDynamic.LastError );
                }
                catch ( Exception )
                {
                    // Disposes the output and rethrows, leaving the caller's input intact.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Averages a series of images taken at different points in time.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="averagingLength">The length of the time subset of the given input image which is used for averaging.</param>
        /// <param name="scalingFactor">The scalingFactor.</param>
        /// <returns>The output document.</returns>
        public ImageDocument TimeAverage( ImageDocument input, int averagingLength = 2, double scalingFactor = 1.0 )
        {
            // Two numeric settings are forwarded, then the usual LastError inspection follows.
            using ( var TimeAverage = new TimeAverage() )
            {
                TimeAverage.Input = input;
                var output = new ImageDocument();
                try
                {
                    TimeAverage.Output = output;
                    // The defaults are an averagingLength of 2 and a scalingFactor of 1.0. Neither
                    // is checked here against the length of the time series.
                    TimeAverage.AveragingLength = averagingLength;
                    TimeAverage.ScalingFactor = scalingFactor;
                    Execute( TimeAverage );
                    if ( TimeAverage.LastError == null )
                        return output;

                    // Raised inside the try, so the averaged output is disposed before the
                    // exception propagates.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( TimeAverage.LastError ) )
                        throw new OperationCanceledException( TimeAverage.LastError.Message, TimeAverage.LastError );
                    throw new ImageProcessingException( TimeAverage.Name, TimeAverage.LastError.Message, TimeAverage.LastError );
                }
                catch ( Exception )
                {
                    // Covers every failure after the output document exists.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Concatenates two time series along the time dimension.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="input2">The input2 document.</param>
        /// <returns>The output document.</returns>
        public ImageDocument TimeConcat( ImageDocument input, ImageDocument input2 )
        {
            // Two inputs and one output. Neither input is disposed, and the output belongs to the
            // caller only on success.
            using ( var TimeConcat = new TimeConcat() )
            {
                TimeConcat.Input = input;
                // Input is attached before Input2, and their order is exactly as passed.
                TimeConcat.Input2 = input2;
                var output = new ImageDocument();
                try
                {
                    TimeConcat.Output = output;
                    Execute( TimeConcat );
                    if ( TimeConcat.LastError == null )
                        return output;

                    // Cancellation is rethrown as an OperationCanceledException, while any other
                    // error becomes an ImageProcessingException.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( TimeConcat.LastError ) )
                        throw new OperationCanceledException( TimeConcat.LastError.Message, TimeConcat.LastError );
                    throw new ImageProcessingException( TimeConcat.Name, TimeConcat.LastError.Message, TimeConcat.LastError );
                }
                catch ( Exception )
                {
                    // Disposes the concatenated output on any failure.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a time derivative for each input 2D(+t) image, i.e. the rate of change of the given intensities.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="orderOfDerivative">Defines the time derivative: '1' - the time derivative of the images intensity is calculated. '2' - the second time derivative of the images intensity is calculated.</param>
        /// <param name="inputSmoothingIterations">The number of iterations of the smoothing operation (filter 3*3*1) which should be applied before the time derivative is calculated.</param>
        /// <param name="normalization">The normalization.</param>
        /// <returns>The output document.</returns>
        public ImageDocument TimeDerivative( ImageDocument input, int orderOfDerivative = 1, int inputSmoothingIterations = 0, NormalizeMode normalization = NormalizeMode.Clip )
        {
            // Forwards three settings before Execute, following the same ownership rules as the
            // other single-output methods.
            using ( var TimeDerivative = new TimeDerivative() )
            {
                TimeDerivative.Input = input;
                var output = new ImageDocument();
                try
                {
                    TimeDerivative.Output = output;
                    // orderOfDerivative is forwarded as any int, with no restriction to particular
                    // values in this method. inputSmoothingIterations defaults to 0.
                    TimeDerivative.OrderOfDerivative = orderOfDerivative;
                    TimeDerivative.InputSmoothingIterations = inputSmoothingIterations;
                    TimeDerivative.Normalization = normalization;
                    Execute( TimeDerivative );
                    if ( TimeDerivative.LastError == null )
                        return output;

                    // Subclasses of OperationCanceledException match too, and the stored error
                    // becomes the inner exception.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( TimeDerivative.LastError ) )
                        throw new OperationCanceledException( TimeDerivative.LastError.Message, TimeDerivative.LastError );
                    throw new ImageProcessingException( TimeDerivative.Name, TimeDerivative.LastError.Message, TimeDerivative.LastError );
                }
                catch ( Exception )
                {
                    // Disposes the derivative output on failure and rethrows with the original
                    // stack trace.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// A morphology operation in which the dark objects in an image are morphologically opened, i.e. the darker background is opened as compared to the surrounding objects and the original background. In AxioVision Rel. 4.x no structuring element could be selected. Therefore in these versions the default structuring element is applied. Due to this reason the filter works in a backward compatible mode in cases where previously no structuring element was defined.
        /// </summary>
        /// <param name="input">The input document.</param>
        /// <param name="structureElement">Selecteded structuring element.</param>
        /// <param name="count">Number of iterations.</param>
        /// <returns>The output document.</returns>
        public ImageDocument TopHatBlack( ImageDocument input, StructureElement structureElement = StructureElement.Square, int count = 1 )
        {
            // The last of the wrappers follows the same lifecycle: filter in a using block, output
            // disposed on failure, and output returned on a null LastError.
            using ( var TopHatBlack = new TopHatBlack() )
            {
                TopHatBlack.Input = input;
                var output = new ImageDocument();
                try
                {
                    TopHatBlack.Output = output;
                    // The defaults are StructureElement.Square and a count of 1. Both are
                    // forwarded without checks.
                    TopHatBlack.StructureElement = structureElement;
                    TopHatBlack.Count = count;
                    Execute( TopHatBlack );
                    if ( TopHatBlack.LastError == null )
                        return output;

                    // A cancelled run is reported as an OperationCanceledException rather than as
                    // a processing error.
                    if ( typeof( OperationCanceledException ).IsInstanceOfType( TopHatBlack.LastError ) )
                        throw new OperationCanceledException( TopHatBlack.LastError.Message, TopHatBlack.LastError );
                    throw new ImageProcessingException( TopHatBlack.Name, TopHatBlack.LastError.Message, TopHatBlack.LastError );
                }
                catch ( Exception )
                {
                    // Disposes the output whenever setters, Execute or the error translation above
                    // throws.
                    output.Dispose();
                    throw;
                }
            }
        }
    }
}
