/*
 * Wraps single image-processing operations as method calls that take input documents and
 * parameters and return newly created result documents. Every method follows one pattern: build
 * the operation object, attach inputs, attach a new empty output document, copy the parameters
 * onto the operation, run it through Execute, then read LastError. A null LastError means success,
 * and the outputs go to the caller. A cancellation becomes OperationCanceledException and any
 * other error becomes ImageProcessingException, both wrapping the original error. Output documents
 * are disposed on every exceptional path and the operation object is always disposed in finally,
 * so only returned documents outlive a call.
 */
using System;
using Zenlelio.Micro.Analyzing.Processing;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Scripting.Core
{
    public partial class ProcessingCore
    {
        #region IIRFilter

        /// <summary>
        /// Runs the IIR filter on input with the given sigma and filter type and returns a new
        /// document, which the caller owns and must dispose; nothing here disposes input.
        /// </summary>
        public ImageDocument IIRFilter(ImageDocument input, double sigma, IirFilterType filterType)
        {
            // The operation object is created outside the try, so finally only runs once it
            // exists; if the constructor throws, there is nothing to dispose.
            IIRFilter function = new IIRFilter();
            try
            {
                // Input is attached before the output document is created, so a failure while
                // assigning it leaves no output to clean up.
                function.Input = input;

                // The output is allocated here and filled by the operation during Execute; on
                // success this same instance is returned.
                ImageDocument Output = new ImageDocument();
                // This inner try exists so its catch can dispose Output when anything below
                // throws, including the exceptions this method raises itself from LastError. On
                // the success path, return leaves before the catch and the document survives.
                try
                {
                    function.Output = Output;

                    function.Sigma = sigma;
                    function.FilterType = filterType;


                    // Errors of the operation are read from LastError afterwards rather than
                    // relying on Execute to throw. An exception that does escape Execute still
                    // passes through the catch below and disposes Output.
                    this.Execute(function);
                    // A null LastError is the only success test; the document is returned even
                    // though finally then disposes the operation object.
                    if (function.LastError == null) return Output;
                    // IsInstanceOfType also matches subclasses, so a TaskCanceledException stored
                    // in LastError is reported as cancellation rather than as a processing
                    // failure.
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        // A new exception is thrown instead of rethrowing LastError, so the caller
                        // sees the cancellation from this call site while the original, with its
                        // stack trace, stays available as InnerException.
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    // Any other error is wrapped with the operation's Name, so a script failure
                    // can be traced to the step that produced it.
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                // Runs on success and on every exception, after the return value has been
                // captured; the returned document is a separate object and is not disposed here.
                function.Dispose();
            }
        }

        #endregion IIRFilter


        #region ImageHistogram

        /// <summary>
        /// Computes a histogram of input with the given length, scaling, 2D data limit and
        /// evaluation mode. It creates no output document and returns nothing, so the caller learns
        /// only whether it completed; failures and cancellation still surface as exceptions.
        /// </summary>
        public void ImageHistogram(ImageDocument input, int histogramLength, bool scaleHistogram, int maximum2dDataSize, StatisticsEvaluationMode evaluationMode)
        {
            ImageHistogram function = new ImageHistogram();
            try
            {
                function.Input = input;

                function.HistogramLength = histogramLength;
                function.ScaleHistogram = scaleHistogram;
                function.Maximum2dDataSize = maximum2dDataSize;
                function.EvaluationMode = evaluationMode;


                // With no output document there is no inner try; an exception from Execute or from
                // the checks below goes straight to finally.
                this.Execute(function);
                if (function.LastError == null) return;
                if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                {
                    throw new OperationCanceledException(function.LastError.Message, function.LastError);
                }
                throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion ImageHistogram


        #region ImageImport

        /// <summary>
        /// Imports an image described by an importer settings object. There is no input document,
        /// so the operation gets its source only from settings and writes into the new output.
        /// </summary>
        public ImageDocument ImageImport(IImageImporterSettings settings)
        {
            ImageImport function = new ImageImport();
            try
            {
                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    // The settings object is assigned as given and is not checked here; problems
                    // with it can only show up through LastError or an exception during Execute.
                    function.Settings = settings;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        /// <summary>
        /// Performs the same import as the settings overload, but the operation's configuration is
        /// loaded from an XML string instead of being set property by property.
        /// </summary>
        public ImageDocument ImageImport(string xml)
        {
            ImageImport function = new ImageImport();
            try
            {
                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    // Load new settings
                    var xstorage = Zenlelio.Micro.XStorage.Parse(xml);
                    // Parsing and loading happen inside the inner try, so if Parse or LoadFromXml
                    // throws on the string, the already created Output is still disposed before
                    // the exception reaches the caller.
                    function.LoadFromXml(xstorage);

                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }
        #endregion ImageImport


        #region ImageLeveling

        /// <summary>
        /// Levels the grey values of input: black and white values, an output range and an input
        /// gamma are copied to the operation unchanged. With the defaults, both the black/white
        /// pair and the output range are 0 and 1000 and gamma is 1. No range check is done here, so
        /// whether a combination such as blackValue greater than whiteValue is accepted is decided
        /// by the operation during Execute; a rejection arrives as ImageProcessingException.
        /// </summary>
        public ImageDocument ImageLeveling(ImageDocument input, int blackValue = 0, int whiteValue = 1000, int outRangeMin = 0, int outRangeMax = 1000, double inputGamma = 1)
        {
            ImageLeveling function = new ImageLeveling();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.BlackValue = blackValue;
                    function.WhiteValue = whiteValue;
                    function.OutRangeMin = outRangeMin;
                    function.OutRangeMax = outRangeMax;
                    function.InputGamma = inputGamma;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion ImageLeveling


        #region Inversion

        /// <summary>
        /// Applies the Inversion operation with a numeric operand, 0 by default, and returns a new
        /// document. The Invert method below takes no operand and uses a different operation class.
        /// </summary>
        public ImageDocument Inversion(ImageDocument input, double operand = 0)
        {
            Inversion function = new Inversion();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.Operand = operand;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        /// <summary>
        /// Runs the Invert operation, which has no parameters beyond its input; error handling and
        /// disposal match the other single-output methods.
        /// </summary>
        public ImageDocument Invert(ImageDocument input)
        {
            Invert function = new Invert();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }
        #endregion Inversion


        #region LabelImage

        /// <summary>
        /// Labels input into a new document; labelBackground and localLabels default to false and
        /// are passed straight to the operation.
        /// </summary>
        public ImageDocument LabelImage(ImageDocument input, bool labelBackground = false, bool localLabels = false)
        {
            LabelImage function = new LabelImage();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.LabelBackground = labelBackground;
                    function.LocalLabels = localLabels;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion LabelImage


        #region LabelRegions

        /// <summary>
        /// Runs LabelRegions on input with no parameters and returns the new document.
        /// </summary>
        public ImageDocument LabelRegions(ImageDocument input)
        {
            LabelRegions function = new LabelRegions();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }
        #endregion LabelRegions


        #region LabelRegionsCombine

        /// <summary>
        /// Combines four input documents into three outputs, returned in the order Output1,
        /// Output2, Output3. Each output gets its own nested try so that, on failure, exactly the
        /// outputs already created are disposed.
        /// </summary>
        public ImageDocument[] LabelRegionsCombine(ImageDocument input1, ImageDocument input2, ImageDocument input3, ImageDocument input4)
        {
            LabelRegionsCombine function = new LabelRegionsCombine();
            try
            {
                function.Input1 = input1;
                function.Input2 = input2;
                function.Input3 = input3;
                function.Input4 = input4;

                // Three levels of try are nested because each catch rethrows: an exception inside
                // the innermost block disposes Output3, then Output2, then Output1 as it unwinds.
                // If, for example, constructing Output2 throws, only the Output1 catch applies and
                // Output1 is the one document disposed.
                ImageDocument Output1 = new ImageDocument();
                try
                {
                    function.Output1 = Output1;


                    // Output2 is created only after Output1 is attached, so at every point the
                    // documents that exist are exactly the ones the enclosing catches will
                    // dispose.
                    ImageDocument Output2 = new ImageDocument();
                    try
                    {
                        function.Output2 = Output2;


                        ImageDocument Output3 = new ImageDocument();
                        try
                        {
                            function.Output3 = Output3;


                            this.Execute(function);
                            // On success, no enclosing catch runs, so the caller receives three
                            // live documents and must dispose each one.
                            if (function.LastError == null) return new ImageDocument[] { Output1, Output2, Output3 };
                            if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                            {
                                throw new OperationCanceledException(function.LastError.Message, function.LastError);
                            }
                            throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                        }
                        catch (Exception) { Output3.Dispose(); throw; }

                    }
                    catch (Exception) { Output2.Dispose(); throw; }

                }
                catch (Exception) { Output1.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion LabelRegionsCombine


        #region Laplace

        /// <summary>
        /// Runs the Laplace operation. Normalization defaults to ShiftClip and the third processing
        /// dimension defaults to Z; both are copied onto the operation unchanged.
        /// </summary>
        public ImageDocument Laplace(ImageDocument input, NormalizeMode normalization = NormalizeMode.ShiftClip, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            Laplace function = new Laplace();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.Normalization = normalization;
                    function.Dimension3rd = dimension3rd;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion Laplace


        #region LocalVariance

        /// <summary>
        /// Variant with a single kernel size, set through the operation's KernelSize property. A
        /// call such as LocalVariance(img, 5, NormalizeMode.ShiftClip) can only bind here, because
        /// the other overload needs an int in the third position.
        /// </summary>
        public ImageDocument LocalVariance(ImageDocument input, int kernelSize = 3, NormalizeMode normalization = NormalizeMode.ShiftClip)
        {
            LocalVariance function = new LocalVariance();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.KernelSize = kernelSize;
                    function.Normalization = normalization;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        /// <summary>
        /// Per-axis variant: kernelSizeX, kernelSizeY, kernelSize3rd and the dimension that the
        /// third size applies to are each set on the operation. This overload never sets
        /// KernelSize, and the overload above never sets the per-axis properties.
        /// </summary>
        public ImageDocument LocalVariance(ImageDocument input, int kernelSizeX = 3, int kernelSizeY = 3, int kernelSize3rd = 3, NormalizeMode normalization = NormalizeMode.ShiftClip, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            LocalVariance function = new LocalVariance();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.KernelSizeX = kernelSizeX;
                    function.KernelSizeY = kernelSizeY;
                    function.KernelSize3rd = kernelSize3rd;
                    function.Normalization = normalization;
                    function.Dimension3rd = dimension3rd;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion LocalVariance


        #region Logarithm

        /// <summary>
        /// Applies the Logarithm operation to input; it takes no parameters, and failures come back
        /// through LastError as in the other methods.
        /// </summary>
        public ImageDocument Logarithm(ImageDocument input)
        {
            Logarithm function = new Logarithm();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion Logarithm


        #region Lowpass

        /// <summary>
        /// Variant with a single kernel size that, unlike the other methods, restores previously
        /// saved parameters first and saves them again afterwards. Lowpass(img, 2, 5) binds here
        /// rather than to the per-axis overload, because C# prefers the candidate that needs no
        /// default values filled in; Lowpass(img, 2, 5, 7) goes to the per-axis overload.
        /// </summary>
        public ImageDocument Lowpass(ImageDocument input, int count = 1, int kernelSize = 3)
        {
            Lowpass function = new Lowpass();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    // The restore runs before Count and KernelSize are assigned, so the explicit
                    // arguments overwrite whatever it set for those two. It sits inside the inner
                    // try, so a throw here still disposes Output.
                    this.InitializeWithLastParameters(function);
                    
                    function.Output = Output;

                    function.Count = count;
                    function.KernelSize = kernelSize;


                    this.Execute(function);
                    // Parameters are saved before LastError is checked, so they are stored even
                    // when the operation failed or was cancelled. If Execute itself throws, this
                    // line is skipped. If saving throws, the catch below disposes Output.
                    this.SaveLastParameters(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        /// <summary>
        /// Per-axis variant: count plus separate X, Y and third-dimension kernel sizes and the
        /// third dimension itself. This method does not call InitializeWithLastParameters or
        /// SaveLastParameters, so its arguments are the only source of its settings.
        /// </summary>
        public ImageDocument Lowpass(ImageDocument input, int count = 1, int kernelSizeX = 3, int kernelSizeY = 3, int kernelSize3rd = 3, ThirdProcessingDimension dimension3rd = ThirdProcessingDimension.Z)
        {
            Lowpass function = new Lowpass();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.Count = count;
                    function.KernelSizeX = kernelSizeX;
                    function.KernelSizeY = kernelSizeY;
                    function.KernelSize3rd = kernelSize3rd;
                    function.Dimension3rd = dimension3rd;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion Lowpass


        #region MarkRegions

        /// <summary>
        /// Takes a second input alongside input and passes selectMarked to the operation. The
        /// result goes into one new document, and neither input is disposed here.
        /// </summary>
        public ImageDocument MarkRegions(ImageDocument input, ImageDocument input2, bool selectMarked)
        {
            MarkRegions function = new MarkRegions();
            try
            {
                function.Input = input;
                function.Input2 = input2;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.SelectMarked = selectMarked;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion MarkRegions

        #region Marr

        /// <summary>
        /// Runs the Marr operation, with defaults of sigma 1.8, Direct contour mode and tile
        /// processing off. The three values are set on the operation before Execute and are not
        /// checked here.
        /// </summary>
        public ImageDocument Marr(ImageDocument input, double sigma = 1.8d, ContourMode mode = ContourMode.Edges, bool processTiles = false)
        {
            Marr function = new Marr();
            try
            {
                function.Input = input;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;

                    function.Sigma = sigma;
                    function.Mode = mode;
                    function.ProcessTiles = processTiles;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion Marr


        #region Maximum

        /// <summary>
        /// Combines two input documents with the Maximum operation into one new output. The two
        /// inputs are only attached, and this method never disposes them.
        /// </summary>
        public ImageDocument Maximum(ImageDocument input, ImageDocument input2)
        {
            Maximum function = new Maximum();
            try
            {
                function.Input = input;
                function.Input2 = input2;

                ImageDocument Output = new ImageDocument();
                try
                {
                    function.Output = Output;


                    this.Execute(function);
                    if (function.LastError == null) return Output;
                    if (typeof(OperationCanceledException).IsInstanceOfType(function.LastError))
                    {
                        throw new OperationCanceledException(function.LastError.Message, function.LastError);
                    }
                    throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                }
                catch (Exception) { Output.Dispose(); throw; }
            }
            finally
            {
                function.Dispose();
            }
        }

        #endregion Maximum
    }
}
