/*
 * Exposes image operations to scripts as methods of ProcessingCore. Each method builds one
 * processing function object, fills its properties from the arguments and runs it. The methods
 * from TopHatWhite to Xor share one pattern: they attach the caller's inputs, create a fresh
 * ImageDocument as the output, copy typed parameters onto the function, call Execute, and then let
 * the function's LastError decide between returning the output and throwing. Cancellation is
 * rethrown as OperationCanceledException and every other error as ImageProcessingException
 * carrying the function name; in both cases the output document is disposed before the exception
 * leaves. ZviExport follows the same error path but produces no output, while the remaining
 * methods take an untyped settings object and delegate to shared helpers, passing a per-call table
 * that maps setting names to enum types.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Scripting.Core
{
    public partial class ProcessingCore
    {
        /// <summary>
        /// Runs TopHatWhite on input with StructureElement and Count taken from the arguments;
        /// called with only an image, it uses Cross and a Count of 1. The returned document is new
        /// and belongs to the caller, and the using block disposes the function object on every
        /// path, including the successful return.
        /// </summary>
        public ImageDocument TopHatWhite(ImageDocument input, StructureElement structureElement = StructureElement.Cross, int count = 1)
        {
            using (TopHatWhite function = new TopHatWhite())
            {
                // Input is attached before the output exists, so a failure here leaves nothing to
                // release; the try below starts only once there is a document to clean up.
                function.Input = input;
                // A fresh document is created on every call, so repeated calls never share an
                // output, and it leaves this method only through the successful return.
                ImageDocument output = new ImageDocument();
                try
                {
                    // Output is assigned inside the try, so a setter that throws here still
                    // reaches the catch and the new document is released.
                    function.Output = output;
                    function.StructureElement = structureElement;
                    function.Count = count;
                    // The outcome of the run is read from LastError afterwards rather than from a
                    // return value; if Execute itself throws, the catch below still disposes
                    // output.
                    Execute(function);
                    if (function.LastError == null)
                    {
                        // On success the output is returned without disposal, which hands
                        // ownership to the caller, while the using block still disposes the
                        // function object.
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
                    {
                        // A new OperationCanceledException is raised with the same message and the
                        // original error as its inner exception, so callers can catch cancellation
                        // by type apart from processing failures.
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    else
                    {
                        // Any other error is wrapped together with function.Name, so the raised
                        // exception records which operation failed and keeps the original as its
                        // inner exception.
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    // The exceptions thrown just above are raised inside the try and land here
                    // too, so output is disposed on every failing path, whether the error came
                    // from a setter, from Execute or from LastError; the bare throw keeps the
                    // original stack trace.
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Follows the TopHatWhite pattern with an added Converge flag. UltimateErode(img) runs
        /// with Cross, Count 1 and Converge false, and all three values are copied onto the
        /// function before Execute.
        /// </summary>
        public ImageDocument UltimateErode(ImageDocument input, StructureElement structureElement = StructureElement.Cross, int count = 1, bool converge = false)
        {
            using (UltimateErode function = new UltimateErode())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.StructureElement = structureElement;
                    function.Count = count;
                    function.Converge = converge;
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// Copies Sigma, Threshold and ProcessTiles onto the function. Valleys(img) runs with Sigma
        /// 1.8, Threshold 0 and ProcessTiles false, and this method passes the values on as given,
        /// without range checks.
        /// </summary>
        public ImageDocument Valleys(ImageDocument input, double sigma = 1.8, double threshold = 0, bool processTiles = false)
        {
            using (Valleys function = new Valleys())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Sigma = sigma;
                    function.Threshold = threshold;
                    function.ProcessTiles = processTiles;
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// Sets only a Basins flag, which stays false unless the caller passes true; the run, the
        /// error mapping and the output release match the other single-input methods.
        /// </summary>
        public ImageDocument Watersheds(ImageDocument input, bool basins = false)
        {
            using (Watersheds function = new Watersheds())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Basins = basins;
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// Copies five settings onto the function before running it. With only an image given, it
        /// runs a Haar wavelet with one level over XY dimensions, non-stationary, and with no third
        /// dimension.
        /// </summary>
        public ImageDocument WaveletDecomposition(ImageDocument input, Wavelet wavelet = Wavelet.Haar, int levels = 1, ProcessingDimensions dimension = ProcessingDimensions.XY, bool stationary = false, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.None)
        {
            using (WaveletDecomposition function = new WaveletDecomposition())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Wavelet = wavelet;
                    function.Levels = levels;
                    function.Dimension = dimension;
                    function.Stationary = stationary;
                    function.Dimension3rd = dimension3rd;
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// Takes the same parameter list and defaults as WaveletDecomposition, so a script that
        /// passes identical arguments to both gets identical settings on each function object.
        /// </summary>
        public ImageDocument WaveletReconstruction(ImageDocument input, Wavelet wavelet = Wavelet.Haar, int levels = 1, ProcessingDimensions dimension = ProcessingDimensions.XY, bool stationary = false, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.None)
        {
            using (WaveletReconstruction function = new WaveletReconstruction())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Wavelet = wavelet;
                    function.Levels = levels;
                    function.Dimension = dimension;
                    function.Stationary = stationary;
                    function.Dimension3rd = dimension3rd;
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// whiteSpot has no default, so every call must supply it. It is copied onto the function
        /// together with Auto (true by default) and TemperatureDelta (0 by default), and all three
        /// are set whatever the value of Auto.
        /// </summary>
        public ImageDocument WhiteBalance(ImageDocument input, Bgr48Pixel whiteSpot, bool auto = true, int temperatureDelta = 0)
        {
            using (WhiteBalance function = new WhiteBalance())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.WhiteSpot = whiteSpot;
                    function.Auto = auto;
                    function.TemperatureDelta = temperatureDelta;
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// Sets only TemperatureDelta, which is 0 unless given; unlike WhiteBalance, there is no
        /// white spot or Auto flag to pass here.
        /// </summary>
        public ImageDocument WhiteBalanceCorrection(ImageDocument input, int temperatureDelta = 0)
        {
            using (WhiteBalanceCorrection function = new WhiteBalanceCorrection())
            {
                function.Input = input;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.TemperatureDelta = temperatureDelta;
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// Two-input method. Both input and input2 are attached before the output is created, so a
        /// failure while assigning either one leaves no document to release.
        /// </summary>
        public ImageDocument Xor(ImageDocument input, ImageDocument input2)
        {
            using (Xor function = new Xor())
            {
                function.Input = input;
                // Input2 is the second operand, and this method does no null or size check on
                // either document before handing both to the function.
                function.Input2 = input2;
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Xor takes no typed parameters, so the only state the function receives is
                    // the two inputs and the output.
                    Execute(function);
                    if (function.LastError == null)
                    {
                        return output;
                    }
                    else if (function.LastError is OperationCanceledException)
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
        /// Runs the export with only an input. There is no output document, so no try block is
        /// needed, and success simply returns. Failures are still mapped to
        /// OperationCanceledException or ImageProcessingException, and the using block disposes the
        /// function on every path.
        /// </summary>
        public void ZviExport(ImageDocument input)
        {
            using (ZviExport function = new ZviExport())
            {
                function.Input = input;
                Execute(function);
                if (function.LastError == null)
                {
                    return;
                }
                else if (function.LastError is OperationCanceledException)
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
        /// Delegates to ImageProcessingFunction2In1Out with the untyped settings object. The
        /// accompanying optionalSettings table maps the name Normalization to the NormalizeMode
        /// type, and it is built anew on each call, so Add never meets a duplicate key.
        /// </summary>
        public ImageDocument Addition(ImageDocument input1, ImageDocument input2, object settings)
        {
            Addition function = new Addition();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            // The helper receives the function object, both inputs, the settings and the table,
            // and its result is returned unchanged, so output handling and error reporting for
            // this group rest entirely with the helper.
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, optionalSettings);
        }

        /// <summary>
        /// Same as Addition apart from the function type; the one-entry table again maps
        /// Normalization to NormalizeMode.
        /// </summary>
        public ImageDocument Subtraction(ImageDocument input1, ImageDocument input2, object settings)
        {
            Subtraction function = new Subtraction();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, optionalSettings);
        }

        /// <summary>
        /// Average, Minimum and Maximum below follow the Addition pattern exactly, each with its
        /// own function object and the same single Normalization entry.
        /// </summary>
        public ImageDocument Average(ImageDocument input1, ImageDocument input2, object settings)
        {
            Average function = new Average();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, optionalSettings);
        }

        public ImageDocument Minimum(ImageDocument input1, ImageDocument input2, object settings)
        {
            Minimum function = new Minimum();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, optionalSettings);
        }

        public ImageDocument Maximum(ImageDocument input1, ImageDocument input2, object settings)
        {
            Maximum function = new Maximum();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, optionalSettings);
        }

        /// <summary>
        /// Passes null instead of a table, so Combine, like Division and Multiplication below,
        /// gives the helper no optional-settings entries at all.
        /// </summary>
        public ImageDocument Combine(ImageDocument input1, ImageDocument input2, object settings)
        {
            Combine function = new Combine();
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, null);
        }

        /// <summary>
        /// Differs from Subtraction only in the null table, so no Normalization entry is offered
        /// for Division.
        /// </summary>
        public ImageDocument Division(ImageDocument input1, ImageDocument input2, object settings)
        {
            Division function = new Division();
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, null);
        }

        public ImageDocument Multiplication(ImageDocument input1, ImageDocument input2, object settings)
        {
            Multiplication function = new Multiplication();
            return ImageProcessingFunction2In1Out(function, input1, input2, settings, null);
        }

        /// <summary>
        /// Single-image filters from here on go through MultiDimensionalIPFunction1In1Out rather
        /// than the two-input helper. Here the table has one entry mapping Dimension3rd to
        /// ThirdProcessingDimension, the same enum type the wavelet methods take as a typed
        /// parameter.
        /// </summary>
        public ImageDocument Gauss(ImageDocument input, object settings)
        {
            Gauss function = new Gauss();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Lowpass(ImageDocument input, object settings)
        {
            Lowpass function = new Lowpass();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Binomial(ImageDocument input, object settings)
        {
            Binomial function = new Binomial();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        /// <summary>
        /// Median, Rank and Sigma repeat the Gauss pattern, changing only the function type, with a
        /// fresh one-entry Dimension3rd table on each call.
        /// </summary>
        public ImageDocument Median(ImageDocument input, object settings)
        {
            Median function = new Median();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Rank(ImageDocument input, object settings)
        {
            Rank function = new Rank();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Sigma(ImageDocument input, object settings)
        {
            Sigma function = new Sigma();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        /// <summary>
        /// The only single-input method here that uses ImageProcessingFunction1In1Out, and it
        /// passes null, so Delineate is offered neither a Dimension3rd nor a Normalization entry.
        /// </summary>
        public ImageDocument Delineate(ImageDocument input, object settings)
        {
            Delineate function = new Delineate();
            return ImageProcessingFunction1In1Out(function, input, settings, null);
        }

        /// <summary>
        /// The table carries two entries, Normalization and Dimension3rd, each mapped to its own
        /// enum type; the keys differ, so the two Add calls on the fresh dictionary cannot collide.
        /// </summary>
        public ImageDocument EnhanceContour(ImageDocument input, object settings)
        {
            EnhanceContour function = new EnhanceContour();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        /// <summary>
        /// Highpass, GradientMax, GradientSum, Roberts, Sobel, Laplace and LocalVariance below
        /// build the same two-entry table as EnhanceContour and pass it to the same
        /// multidimensional helper.
        /// </summary>
        public ImageDocument Highpass(ImageDocument input, object settings)
        {
            Highpass function = new Highpass();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument GradientMax(ImageDocument input, object settings)
        {
            GradientMax function = new GradientMax();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument GradientSum(ImageDocument input, object settings)
        {
            GradientSum function = new GradientSum();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Roberts(ImageDocument input, object settings)
        {
            Roberts function = new Roberts();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Sobel(ImageDocument input, object settings)
        {
            Sobel function = new Sobel();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Laplace(ImageDocument input, object settings)
        {
            Laplace function = new Laplace();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument LocalVariance(ImageDocument input, object settings)
        {
            LocalVariance function = new LocalVariance();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Normalization", typeof(NormalizeMode));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        /// <summary>
        /// Mirror, and likewise Rotate and Shift below, offers only the Dimension3rd entry, with no
        /// Normalization entry in its table.
        /// </summary>
        public ImageDocument Mirror(ImageDocument input, object settings)
        {
            Mirror function = new Mirror();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Rotate(ImageDocument input, object settings)
        {
            Rotate function = new Rotate();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        /// <summary>
        /// The only method whose table includes Interpolation, which maps to the Interpolation enum
        /// type alongside the usual Dimension3rd entry; the table is rebuilt on every call, like
        /// all the others.
        /// </summary>
        public ImageDocument Resample(ImageDocument input, object settings)
        {
            Resample function = new Resample();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Interpolation", typeof(Interpolation));
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }

        public ImageDocument Shift(ImageDocument input, object settings)
        {
            Shift function = new Shift();
            Dictionary<string, object> optionalSettings = new Dictionary<string, object>();
            optionalSettings.Add("Dimension3rd", typeof(ThirdProcessingDimension));
            return MultiDimensionalIPFunction1In1Out(function, input, settings, optionalSettings);
        }
    }
}
