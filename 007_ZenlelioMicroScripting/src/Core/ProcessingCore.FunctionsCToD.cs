/*
 * Wraps each image-processing function type in one script-facing call on the partial
 * ProcessingCore class, and every call follows the same steps. It creates the function inside a
 * using block, assigns the inputs and parameters, attaches a freshly created output ImageDocument
 * where there is one, calls Execute, then inspects LastError. A stored cancellation is rethrown as
 * a new OperationCanceledException, and any other stored error becomes an ImageProcessingException
 * carrying the function's Name. Both keep the original exception as the inner exception. Output
 * documents created here pass to the caller only on a successful return; if any exception is
 * raised inside the try, they are disposed before the exception leaves the method. Methods without
 * an output document either change the input in place or leave their result as a side effect of
 * the function.
 */
using System;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Primitives = Zenlelio.Micro.Processing.Primitives;
using PImagingArithmetics = Zenlelio.Micro.Analyzing.Processing.CombineUltimate;
using CyriTix;
using Zenlelio.Micro.Scripting.Core;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Provides function accessor methods for any function that is in the Processing namespace.
    /// For documentation on the intended use of the parameters, please refer to the correspondig function class members.
    /// </summary>
    public partial class ProcessingCore
    {
        /// <summary>
        /// See <see cref="ChangeScaling.XScaling"/>
        /// See <see cref="ChangeScaling.YScaling"/>
        /// See <see cref="ChangeScaling.ZScaling"/>
        /// See <see cref="ChangeScaling.XUnit"/>
        /// See <see cref="ChangeScaling.YUnit"/>
        /// See <see cref="ChangeScaling.ZUnit"/>
        /// </summary>
        /// <returns>In-place result stored in input image.</returns>
        public void ChangeScaling(ImageDocument input, double xScaling, double yScaling, double zScaling, string xUnit, string yUnit, string zUnit)
        {
            // The function object lives only for this call, and the using block disposes it after
            // the error check, whether the method returns normally or throws. No output document
            // is attached, so any result can only be held in the input or inside the function, and
            // there is nothing for this method to clean up on failure.
            using (var function = new ChangeScaling())
            {
                function.Input = input;
                function.XScaling = xScaling;
                function.YScaling = yScaling;
                function.ZScaling = zScaling;
                function.XUnit = xUnit;
                function.YUnit = yUnit;
                function.ZUnit = zUnit;
                // Execute is the only point in this method where the function runs, and every
                // parameter has been assigned before it. The outcome is read back from LastError
                // below instead of being taken only from exceptions raised by Execute itself.
                Execute(function);

                // A null LastError is the only success signal checked here. A non-null value
                // always ends the call with an exception, and nothing is returned.
                if (function.LastError != null)
                {
                    // IsInstanceOfType also matches subclasses, so TaskCanceledException or any
                    // other type derived from OperationCanceledException is reported as a
                    // cancellation. This lets scripts tell an abort apart from a processing
                    // failure. The new exception keeps the original message and sets the original
                    // as InnerException.
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    else
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }
        /// <summary>
        /// See <see cref="Close.StructureElement"/>
        /// See <see cref="Close.Count"/>
        /// See <see cref="Close.Binary"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Close(ImageDocument input, Primitives.StructureElement structureElement = Primitives.StructureElement.Square, int count = 1, bool binary = false)
        {
            // Input and Output are inherited from ImageProcessingFunction2In1Out, and the
            // morphology settings from MorphologyBasics. Only the first input slot is filled by
            // this method.
            using (var function = new Close())
            {
                function.Input = input;
                // The output document is created before the try so that the catch below can
                // dispose it. It is created after Input is set, so an exception while setting
                // Input leaves no document to clean up.
                var output = new ImageDocument();
                // Everything from attaching the output to the error check sits inside this try. An
                // exception from a property setter, from Execute, or from the error mapping below
                // therefore releases the output.
                try
                {
                    function.Output = output;
                    function.StructureElement = structureElement;
                    function.Count = count;
                    function.Binary = binary;
                    // The structure element defaults to Square, count to 1 and binary to false, so
                    // a call passing only input runs with those values.
                    Execute(function);

                    // A stored error is turned into an exception here, inside the try, so the
                    // catch below disposes the output before the mapped exception reaches the
                    // script.
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Disposing here also covers the cancellation and processing exceptions thrown
                    // above, since they are raised inside the try. The caller never receives a
                    // document from a failed run.
                    output.Dispose();
                    // A bare throw rethrows the same exception object with its original stack
                    // trace, so the mapped exception types reach the caller unchanged.
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="ColocalizationExtract.IndexHorizontal"/>
        /// See <see cref="ColocalizationExtract.IndexVertical"/>
        /// See <see cref="ColocalizationExtract.Quadrant"/>
        /// See <see cref="ColocalizationExtract.ThresholdHorizontal"/>
        /// See <see cref="ColocalizationExtract.ThresholdVertical"/>
        /// See <see cref="ColocalizationExtract.Dimension3rd"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument ColocalizationExtract(ImageDocument input, int indexHorizontal = 0, int indexVertical = 0, Primitives.Quadrants quadrant = Primitives.Quadrants.BackGround, int thresholdHorizontal = 1200, int thresholdVertical = 1200, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.None)
        {
            // Input, Output and Dimension3rd come from the MultiDimensionalIPFunction1In1Out and
            // MultiDimensionalIPFunction types. The index, quadrant and threshold settings are
            // declared on ColocalizationExtract itself.
            using (var function = new ColocalizationExtract())
            {
                function.Input = input;
                // As in the other calls, the output exists only from here on, so a failure while
                // assigning Input does not need the catch.
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Both index parameters default to 0, so a call passing only input uses the
                    // same value for horizontal and vertical. The thresholds default to 1200 each,
                    // the quadrant to BackGround and the third dimension to None.
                    function.IndexHorizontal = indexHorizontal;
                    function.IndexVertical = indexVertical;
                    function.Quadrant = quadrant;
                    function.ThresholdHorizontal = thresholdHorizontal;
                    function.ThresholdVertical = thresholdVertical;
                    function.Dimension3rd = dimension3rd;
                    // All six settings, including Dimension3rd of the base type, are in
                    // place before this single run.
                    Execute(function);

                    // An error check identical to the one in every other method here; only the
                    // disposal of this method's single output depends on it.
                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Releases the document created for this call, so an exception thrown by the
                    // function leaves no undisposed output behind.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="ColocalizationTable.IndexHorizontal"/>
        /// See <see cref="ColocalizationTable.IndexVertical"/>
        /// See <see cref="ColocalizationTable.ThresholdHorizontal"/>
        /// See <see cref="ColocalizationTable.ThresholdVertical"/>
        /// See <see cref="ColocalizationTable.Dimension3rd"/>
        /// </summary>
        /// <returns>Analysis target index and result export done as functions side effects.</returns>
        public void ColocalizationTable(ImageDocument input, int indexHorizontal = 0, int indexVertical = 0, int thresholdHorizontal = 1200, int thresholdVertical = 1200, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.None)
        {
            // No output document is created or attached, so nothing here needs disposing on
            // failure. The caller receives either an exception or a normal return with no value.
            using (var function = new ColocalizationTable())
            {
                function.Input = input;
                // The parameters and defaults match ColocalizationExtract except that no quadrant
                // is chosen: indices 0 and 0, thresholds 1200 and 1200, third dimension
                // None.
                function.IndexHorizontal = indexHorizontal;
                function.IndexVertical = indexVertical;
                function.ThresholdHorizontal = thresholdHorizontal;
                function.ThresholdVertical = thresholdVertical;
                function.Dimension3rd = dimension3rd;
                // Any result stays with the function or its input, and this method reports only
                // failure.
                Execute(function);

                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    else
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }
        /// <summary>
        /// See <see cref="ColorBalance.ShadowsBlueToYellow"/>
        /// See <see cref="ColorBalance.ShadowsGreenToMagenta"/>
        /// See <see cref="ColorBalance.ShadowsRedToCyan"/>
        /// See <see cref="ColorBalance.MidtonesBlueToYellow"/>
        /// See <see cref="ColorBalance.MidtonesGreenToMagenta"/>
        /// See <see cref="ColorBalance.MidtonesRedToCyan"/>
        /// See <see cref="ColorBalance.HighlightsBlueToYellow"/>
        /// See <see cref="ColorBalance.HighlightsGreenToMagenta"/>
        /// See <see cref="ColorBalance.HighlightsRedToCyan"/>
        /// See <see cref="ColorBalance.RangeLevel"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument ColorBalance(ImageDocument input, int shadowsBlueToYellow = 0, int shadowsGreenToMagenta = 0, int shadowsRedToCyan = 0, int midtonesBlueToYellow = 0, int midtonesGreenToMagenta = 0, int midtonesRedToCyan = 0, int highlightsBlueToYellow = 0, int highlightsGreenToMagenta = 0, int highlightsRedToCyan = 0, int rangeLevel = 2)
        {
            // Nine shift values, three for each tone range, all default to 0, and rangeLevel
            // defaults to 2. A call passing only input hands exactly those values to the function.
            using (var function = new ColorBalance())
            {
                function.Input = input;
                // Input is assigned before the output document exists; the output is attached
                // inside the try.
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Each shadows, midtones and highlights argument is copied to the property of
                    // the same name, so callers must keep the parameter order. Swapping two int
                    // arguments still compiles but changes a different property.
                    function.ShadowsBlueToYellow = shadowsBlueToYellow;
                    function.ShadowsGreenToMagenta = shadowsGreenToMagenta;
                    function.ShadowsRedToCyan = shadowsRedToCyan;
                    function.MidtonesBlueToYellow = midtonesBlueToYellow;
                    function.MidtonesGreenToMagenta = midtonesGreenToMagenta;
                    function.MidtonesRedToCyan = midtonesRedToCyan;
                    function.HighlightsBlueToYellow = highlightsBlueToYellow;
                    function.HighlightsGreenToMagenta = highlightsGreenToMagenta;
                    function.HighlightsRedToCyan = highlightsRedToCyan;
                    function.RangeLevel = rangeLevel;
                    // Runs once with all ten settings assigned; none are validated in this method.
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Disposes the result document on any failure, including a failure from one of
                    // the ten setters before Execute.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="ColourConversion.Model"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument ColourConversion(ImageDocument input, Primitives.ColorConversionModel model = Primitives.ColorConversionModel.RgbToHls)
        {
            // The script-facing method is called ColourConversion while the function type it
            // creates is ColorConversion.
            using (var function = new ColorConversion())
            {
                function.Input = input;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Model defaults to RGB, so a call with only input passes RGB to the function.
                    function.Model = model;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // The output created for this call is disposed before the exception
                    // propagates.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="Combine.Factor1"/>
        /// See <see cref="Combine.Factor2"/>
        /// See <see cref="Combine.Offset"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Combine(ImageDocument input, ImageDocument input2, double factor1 = 0.5, double factor2 = 0.5, double offset = 0)
        {
            // Both inputs are set before the output exists.
            // A failure while assigning either input therefore leaves no output to dispose.
            using (var function = new Combine())
            {
                function.Input = input;
                function.Input2 = input2;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // With the defaults, factor1 = 0.5, factor2 = 0.5 and offset = 0 are passed.
                    // How these values are applied to pixels is decided by Combine, not here.
                    function.Factor1 = factor1;
                    function.Factor2 = factor2;
                    function.Offset = offset;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Only the output created in this method is disposed; the two input documents
                    // are left untouched.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="PImagingArithmetics.Input1"/>
        /// See <see cref="PImagingArithmetics.Input2"/>
        /// See <see cref="PImagingArithmetics.Input3"/>
        /// See <see cref="PImagingArithmetics.Input4"/>
        /// </summary>
        /// <returns>An array of new image documents that contains the result.</returns>
        public ImageDocument[] CombineUltimate(ImageDocument input1, ImageDocument input2, ImageDocument input3, ImageDocument input4)
        {
            // PImagingArithmetics is the alias given to CombineUltimate in the using directives.
            // Four inputs are set, but only three outputs are attached and returned.
            using (var function = new PImagingArithmetics())
            {
                function.Input1 = input1;
                function.Input2 = input2;
                function.Input3 = input3;
                function.Input4 = input4;
                // Each output gets its own try, nested inside the previous one, so a failure at
                // any depth unwinds outward through every enclosing catch.
                var output1 = new ImageDocument();
                try
                {
                    function.Output1 = output1;
                    // Created inside the try for output1, so if creating or assigning output2
                    // throws, output1 is still disposed by the outer catch.
                    var output2 = new ImageDocument();
                    try
                    {
                        function.Output2 = output2;
                        // Created inside the try for output2, so a failure here disposes output2
                        // and then output1 as the exception moves outward.
                        var output3 = new ImageDocument();
                        try
                        {
                            function.Output3 = output3;
                            // Runs once with all four inputs and three outputs attached.
                            Execute(function);

                            // Example: if LastError is set after Execute, the exception thrown
                            // here is caught first by the innermost catch, which disposes output3
                            // and rethrows. The next catch disposes output2, and the outermost
                            // disposes output1, so none of the three reaches the caller.
                            if (function.LastError != null)
                            {
                                if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                                    throw new OperationCanceledException(function.LastError.Message, function.LastError);
                                else
                                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                            }
                            else
                                return new ImageDocument[] { output1, output2, output3 };
                        }
                        catch (Exception)
                        {
                            // Innermost cleanup; rethrowing hands the same exception to the catch
                            // that owns output2.
                            output3.Dispose();
                            throw;
                        }
                    }
                    catch (Exception)
                    {
                        // Reached both by failures that came through the inner catch and by
                        // failures before output3 existed.
                        output2.Dispose();
                        throw;
                    }
                }
                catch (Exception)
                {
                    // Reached by every failure after output1 was created, so no output survives a
                    // failed call.
                    output1.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="ComponentCombiner.OutputPixelType"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument ComponentCombiner(PixelType outputPixelType)
        {
            // No input is assigned, so whatever the function combines is not passed by this
            // method. Only the output document and the pixel type are supplied.
            using (var function = new ComponentCombiner())
            {
                // The document returned on success is this newly created one, which is disposed if
                // the run fails.
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // The pixel type has no default, so scripts must always pass one.
                    function.OutputPixelType = outputPixelType;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="ComponentSplitter.OutputPixelType"/>
        /// </summary>
        /// <returns>Result is stored by the function's implicit side effect.</returns>
        public void ComponentSplitter(ImageDocument input, PixelType outputPixelType)
        {
            // No output is attached, and the method returns nothing on success. Results are left
            // by the function as a side effect, and only failure is reported, through an
            // exception.
            using (var function = new ComponentSplitter())
            {
                function.Input = input;
                function.OutputPixelType = outputPixelType;
                Execute(function);

                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    else
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }
        /// <summary>
        /// See <see cref="Concat.ConcatenationDimension"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Concat(ImageDocument input, ImageDocument input2, ImageDimension concatenationDimension = ImageDimension.C)
        {
            // Input, Input2 and Output come from ConcatBase, while ConcatenationDimension is
            // set on Concat itself. The dimension defaults to C.
            using (var function = new Concat())
            {
                function.Input = input;
                function.Input2 = input2;
                // Created after both inputs are assigned, so only failures from this point onward
                // need the catch.
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.ConcatenationDimension = concatenationDimension;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Disposes the concatenation result on failure; the two inputs are not
                    // disposed.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <returns><paramref name="output"/></returns>
        public ImageDocument CopyAnnotations(ImageDocument input, ImageDocument output)
        {
            // The null check runs before the function is created, so a missing output fails with
            // ArgumentNullException rather than ImageProcessingException, and no function object
            // is built.
            if (output == null)
                throw new ArgumentNullException("output");
            // Unlike most calls here, this one does not create the output document; it writes into
            // the one the caller supplies.
            using (var function = new CopyAnnotations())
            {
                function.Input = input;
                // The output document comes from the caller, so on any failure the exception is
                // rethrown and the document stays with the caller.
                try
                {
                    function.Output = output;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="CRC.CRCMode"/>
        /// </summary>
        /// <returns>No result.</returns>
        public void CRC(ImageDocument input, Primitives.CrcMode cRCMode)
        {
            // No output document and no return value; the call only reports failure, through an
            // exception.
            using (var function = new CRC())
            {
                function.Input = input;
                // The mode has no default, so scripts must always pass one.
                function.CRCMode = cRCMode;
                Execute(function);

                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    else
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }

            }
        }

        /// <summary>
        /// See <see cref="Delineate.Threshold"/>
        /// See <see cref="Delineate.Size"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Delineate(ImageDocument input, int threshold = 0, int size = 3)
        {
            // Input and Output come from ImageProcessingFunction1In1Out, while Threshold and Size
            // are declared on Delineate itself.
            using (var function = new Delineate())
            {
                function.Input = input;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    // Defaults are threshold = 0 and size = 3; neither value is range-checked in
                    // this method.
                    function.Threshold = threshold;
                    function.Size = size;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="Denoise.Method"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Denoise(ImageDocument input, Wavelet method = Wavelet.Haar)
        {
            // Same single-input, single-output pattern, with one wavelet setting that defaults to
            // Haar.
            using (var function = new Denoise())
            {
                function.Input = input;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Method = method;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Releases the denoised document if the run or the error mapping throws.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="Dilate.StructureElement"/>
        /// See <see cref="Dilate.Count"/>
        /// See <see cref="Dilate.Binary"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Dilate(ImageDocument input, Primitives.StructureElement structureElement = Primitives.StructureElement.Square, int count = 1, bool binary = false)
        {
            // Same setup as Close, differing only in the function type created: the image slots come
            // from ImageProcessingFunction2In1Out and the settings from MorphologyBasics,
            // with the same defaults.
            using (var function = new Dilate())
            {
                function.Input = input;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.StructureElement = structureElement;
                    function.Count = count;
                    function.Binary = binary;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Disposes the dilation result on failure before the exception propagates.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Distance(ImageDocument input)
        {
            // Only Input and Output are set; no parameters are assigned before Execute.
            using (var function = new Distance())
            {
                function.Input = input;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // The only resource this method creates is the output, so it is the only thing
                    // released here.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="Division.Factor"/>
        /// </summary>
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument Division(ImageDocument input, ImageDocument input2, double factor = 1)
        {
            // Factor defaults to 1 and is passed as given.
            using (var function = new Division())
            {
                function.Input = input;
                function.Input2 = input2;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    function.Factor = factor;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Disposes the division result on failure; neither input is touched.
                    output.Dispose();
                    throw;
                }
            }
        }
        /// <summary>
        /// See <see cref="DrawScaleBarIntoImage.Alignment"/>
        /// See <see cref="DrawScaleBarIntoImage.Orientation"/>
        /// See <see cref="DrawScaleBarIntoImage.DistanceFromBorder"/>
        /// </summary>
        /// <returns>In-place result stored in input image.</returns>
        public void DrawScaleBarIntoImage(ImageDocument input, System.Drawing.ContentAlignment alignment, System.Windows.Controls.Orientation orientation, int distanceFromBorder)
        {
            // Alignment uses the System.Drawing ContentAlignment type and orientation uses the WPF
            // Orientation type, so scripts pass values of those enums. distanceFromBorder has no
            // default and is not range-checked in this method.
            using (var function = new DrawScaleBarIntoImage())
            {
                // No output is attached; any drawing can only land in input or stay within the
                // function.
                function.Input = input;
                function.Alignment = alignment;
                function.Orientation = orientation;
                function.DistanceFromBorder = distanceFromBorder;
                Execute(function);

                if (function.LastError != null)
                {
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    else
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
            }
        }
        /// <returns>A new image document that contains the result.</returns>
        public ImageDocument DyadicBoolean(ImageDocument input, ImageDocument input2)
        {
            // Two inputs and one output, with no settings passed from the script; the function
            // keeps whatever parameter values it starts with.
            using (var function = new DyadicBoolean())
            {
                function.Input = input;
                function.Input2 = input2;
                var output = new ImageDocument();
                try
                {
                    function.Output = output;
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        else
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                    else
                        return output;
                }
                catch (Exception)
                {
                    // Disposes the result document on any failure, matching the ownership rule of
                    // every other method that creates an output.
                    output.Dispose();
                    throw;
                }
            }
        }
    }
}
