/*
 * Wraps each image operation object in a single call for scripts. The method creates the
 * operation, hands it the input images and parameters, attaches a fresh ImageDocument as its
 * output, runs it through Execute and then reads LastError to decide the outcome. A null LastError
 * returns the filled output, which the caller then owns. A cancellation error is rethrown as
 * OperationCanceledException, and any other error becomes an ImageProcessingException carrying the
 * operation's Name. On any failure inside the try, the output document is disposed before the
 * exception moves on, and the using block disposes the operation object on every path; no state is
 * shared between calls.
 */
using System;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix;
using CyriTix.Codecs;
using CyriTix.Primitives;
using Zenlelio.Micro.Analyzing.Processing;

namespace Zenlelio.Micro.Scripting.Core
{
    public partial class ProcessingCore
    {
        /// <summary>
        /// Runs the ZviConvertSIMImage operation on one input. Every other method here repeats this
        /// same sequence, so a change to how errors or disposal are handled has to be made in each
        /// of them to keep them consistent.
        /// </summary>
        public ImageDocument ZviConvertSIMImage(ImageDocument input)
        {
            // The using block disposes the operation object when the method returns or throws,
            // including after the output has already been handed back to the caller.
            using (ZviConvertSIMImage function = new ZviConvertSIMImage())
            {
                // Input is assigned before the output document exists, so an exception from this
                // setter leaves nothing to clean up.
                function.Input = input;

                // A new document is created for every call; it passes to the caller only on the
                // success path and is disposed on every other path.
                ImageDocument output = new ImageDocument();

                // Everything that can fail after the output exists sits inside this try, so the
                // catch below can always dispose the output before the exception leaves the
                // method.
                try
                {
                    // Output is set inside the try, so if this setter throws, the new document is
                    // still disposed.
                    function.Output = output;

                    // Success or failure is judged from LastError after Execute returns. If
                    // Execute throws instead, the exception goes straight to the catch, which
                    // disposes the output and rethrows it unchanged.
                    Execute(function);

                    if (function.LastError == null)
                    {
                        // Returning from inside the using disposes the operation object but not
                        // output, so the caller must dispose the returned document.
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        // IsInstanceOfType also matches types derived from
                        // OperationCanceledException, so any cancellation comes back as a plain
                        // OperationCanceledException. That exception reuses the original message
                        // and keeps the original error as InnerException.
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        // Every other error is wrapped with the operation's Name so a script can
                        // tell which step failed. The original error is kept as InnerException.
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    // This also runs for the two exceptions thrown just above, so neither a failed
                    // nor a cancelled run returns or leaks the partly written output.
                    output.Dispose();
                    // A bare throw rethrows the same exception object with its original stack
                    // trace intact.
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the same run-and-check sequence as ZviConvertSIMImage, with one input and no
        /// extra parameters.
        /// </summary>
        public ImageDocument AbsoluteValue(ImageDocument input)
        {
            using (AbsoluteValue function = new AbsoluteValue())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    // Any failure from Execute, whether recorded in LastError or thrown, ends with
                    // the output disposed and an exception for the caller.
                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Takes two images, both assigned before the output is created. Neither input is disposed
        /// here, so the caller keeps ownership of input and input2.
        /// </summary>
        public ImageDocument AddChannels(ImageDocument input, ImageDocument input2)
        {
            using (AddChannels function = new AddChannels())
            {
                // The first image goes to Input and the second to Input2; callers must pass them
                // in that order.
                function.Input = input;

                function.Input2 = input2;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// The operand is set after Output and before Execute. The default of 0 means
        /// AddConstant(img) and AddConstant(img, 0) hand the operation the same value.
        /// </summary>
        public ImageDocument AddConstant(ImageDocument input, double operand = 0)
        {
            using (AddConstant function = new AddConstant())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    // A parameter set here is still inside the try, so a setter that rejects the
                    // value causes the output to be disposed.
                    function.Operand = operand;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// normalization defaults to NormalizeMode.Clip, so Addition(a, b) passes Clip to the
        /// operation unless the caller names another mode.
        /// </summary>
        public ImageDocument Addition(ImageDocument input, ImageDocument input2, NormalizeMode normalization = NormalizeMode.Clip)
        {
            using (Addition function = new Addition())
            {
                function.Input = input;

                function.Input2 = input2;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    // The mode is forwarded as given; checking it is left to the operation, and
                    // any error it records comes back as an ImageProcessingException.
                    function.Normalization = normalization;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the AImageGenerator operation on the single input, with the same ownership and
        /// error rules as the other methods.
        /// </summary>
        public ImageDocument AImageGenerator(ImageDocument input)
        {
            using (AImageGenerator function = new AImageGenerator())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the Analyzer operation with the same cancellation and error translation as the
        /// other methods.
        /// </summary>
        public ImageDocument Analyzer(ImageDocument input)
        {
            using (Analyzer function = new Analyzer())
            {
                function.Input = input;

                // The Analyzer works in place: its results are stored in the input document, which
                // is returned. The outcome is read from LastError exactly as in the other methods.
                Execute(function);

                if (function.LastError == null)
                {
                    return input;
                }
                else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    throw new OperationCanceledException(function.LastError.Message, function.LastError);
                }
                else
                {
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }

        /// <summary>
        /// Two-input operation; input and input2 are handed over as given, and the caller still
        /// owns both.
        /// </summary>
        public ImageDocument And(ImageDocument input, ImageDocument input2)
        {
            using (And function = new And())
            {
                function.Input = input;

                function.Input2 = input2;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// The second image goes to the Mask property rather than Input2. Like input, it stays
        /// owned by the caller.
        /// </summary>
        public ImageDocument ApplyMask(ImageDocument input, ImageDocument mask)
        {
            using (ApplyMask function = new ApplyMask())
            {
                function.Input = input;
                // Mask is set before the output exists, so a failure here needs no cleanup.
                function.Mask = mask;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// All four lookup tables are passed exactly as the caller supplies them; nothing here
        /// checks their length or whether any is null.
        /// </summary>
        public ImageDocument ApplyLut(ImageDocument input, ushort[] lookupTableGray, ushort[] lookupTableRed, ushort[] lookupTableGreen, ushort[] lookupTableBlue)
        {
            using (ApplyLut function = new ApplyLut())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;
                    // The tables are assigned inside the try, so if the operation rejects one in
                    // its setter, the output is disposed before the exception leaves.
                    function.LookupTableGray = lookupTableGray;
                    function.LookupTableRed = lookupTableRed;
                    function.LookupTableGreen = lookupTableGreen;
                    function.LookupTableBlue = lookupTableBlue;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Single-input operation with no parameters; it returns a new document and leaves input
        /// untouched by this method.
        /// </summary>
        public ImageDocument ArcTangent(ImageDocument input)
        {
            using (ArcTangent function = new ArcTangent())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Two-input operation with no parameters, following the same run, check and dispose
        /// sequence as Addition.
        /// </summary>
        public ImageDocument Average(ImageDocument input, ImageDocument input2)
        {
            using (Average function = new Average())
            {
                function.Input = input;

                function.Input2 = input2;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// kernelSize defaults to 3 and dimension3rd to ThirdProcessingDimension.Z. Both are
        /// forwarded without any range check here, so validation is left to the operation and its
        /// LastError.
        /// </summary>
        public ImageDocument Binomial(ImageDocument input, int kernelSize = 3, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (Binomial function = new Binomial())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    // Set after Output and before Execute, as with every parameter, so Execute
                    // always sees the final values.
                    function.KernelSize = kernelSize;

                    function.Dimension3rd = dimension3rd;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Full form of the border test: ShowTiles, the mode, each side and the two third-dimension
        /// limits are set one by one. With the defaults, Left, Top, Right and Bottom are 30 while
        /// Front3rd and Back3rd stay 0.
        /// </summary>
        public ImageDocument BorderTest(ImageDocument input, bool showTiles = true, BorderMode borderMode = BorderMode.None, int left = 30, int top = 30, int right = 30, int bottom = 30, int front3rd = 0, int back3rd = 0, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            using (BorderUtility function = new BorderUtility())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    // Each value is set on its own, so sides can differ; for example, left = 10
                    // and right = 50 give the operation different values for the two sides.
                    function.ShowTiles = showTiles;

                    function.BorderMode = borderMode;

                    function.Left = left;

                    function.Top = top;

                    function.Right = right;

                    function.Bottom = bottom;

                    function.Front3rd = front3rd;

                    function.Back3rd = back3rd;

                    // The dimension defaults to Z, matching the default used by Binomial.
                    function.Dimension3rd = dimension3rd;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets the borders of the image to an unique value to test how the image is displayed (defined position, fit to ...).
        /// </summary>
        /// <param name="borderMode">Which border is filled with the color.</param>
        /// <param name="input">Input image to change the border values.</param>
        /// <param name="size">Size of the border. Border is applied symmetrical.</param>
        /// <returns>Image with the border color.</returns>
        public ImageDocument BorderTest(ImageDocument input, int size = 30, BorderMode borderMode = BorderMode.None)
        {
            // Short form with one size for all six borders. ShowTiles and Dimension3rd are never
            // set here, so they keep whatever values the BorderUtility object starts with.
            using (BorderUtility function = new BorderUtility())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();
                
                try
                {
                    function.Output = output;

                    // The chained assignment gives every property the value of size itself, not a
                    // value read back from the next property. With size = 30, all six become 30,
                    // so unlike the full overload's defaults, Front3rd and Back3rd are 30 as well.
                    function.Left = function.Top = function.Right = function.Bottom = function.Front3rd = function.Back3rd = size;

                    // The mode is set after the sizes; both are in place before Execute runs.
                    function.BorderMode = borderMode;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// contrast and gamma are doubles while brightness is an int. The defaults of 1, 0 and 1
        /// are forwarded as given when the caller omits them.
        /// </summary>
        public ImageDocument BrightnessContrastGamma(ImageDocument input, double contrast = 1, int brightness = 0, double gamma = 1)
        {
            using (BrightnessContrastGamma function = new BrightnessContrastGamma())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    // The three settings are assigned in turn before Execute, so the operation
                    // sees all of them together when it runs.
                    function.Contrast = contrast;

                    function.Brightness = brightness;

                    function.Gamma = gamma;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Single-input operation with no parameters, run and checked like the rest.
        /// </summary>
        public ImageDocument BurnInAnnotation(ImageDocument input)
        {
            using (BurnInAnnotation function = new BurnInAnnotation())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Defaults are sigma 1.8, threshold 0 and processTiles false; each is forwarded unchanged,
        /// and the operation decides what values it accepts.
        /// </summary>
        public ImageDocument Canny(ImageDocument input, double sigma = 1.8, double threshold = 0, bool processTiles = false)
        {
            using (Canny function = new Canny())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    function.Sigma = sigma;

                    function.Threshold = threshold;

                    // The tile flag is the last setting applied before Execute.
                    function.ProcessTiles = processTiles;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// angularResolution defaults to 360 and interpolation to Interpolation.Linear. Both go to
        /// the operation without checks here.
        /// </summary>
        public ImageDocument CartesianToPolar(ImageDocument input, int angularResolution = 360, Interpolation interpolation = Interpolation.Linear)
        {
            using (CartesianToPolar function = new CartesianToPolar())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    function.AngularResolution = angularResolution;

                    function.Interpolation = interpolation;

                    // A cancellation during this call surfaces as OperationCanceledException, and
                    // the partly built output is disposed.
                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// pixelType defaults to PixelType.Gray16, so ChangePixelType(img) hands that type to
        /// the operation.
        /// </summary>
        public ImageDocument ChangePixelType(ImageDocument input, PixelType pixelType = PixelType.Gray16)
        {
            using (ChangePixelType function = new ChangePixelType())
            {
                function.Input = input;

                ImageDocument output = new ImageDocument();

                try
                {
                    function.Output = output;

                    // The type is set inside the try, so if the setter rejects it, the new output
                    // document is disposed.
                    function.PixelType = pixelType;

                    Execute(function);

                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        // Failures are reported with the operation's Name, so a script running
                        // several steps can tell that this one failed.
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    // The output is disposed on every failure path, including cancellation.
                    output.Dispose();
                    throw;
                }
            }
        }
    }
}
