/*
 * Exposes built-in image-processing steps to scripts. Each public method creates a processing
 * function object, optionally describes enum-typed settings properties, and passes it to a shared
 * runner. The runner checks that the settings are a FunctionSetting, assigns the input images and
 * a new output document, applies the settings through ZenProcessing.FunctionSettingsHelper, calls
 * Execute, and turns any LastError into an exception. The output is disposed on any failure and
 * returned to the caller otherwise; the function object is disposed on every path once the runner
 * has entered its try block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Scripting.ProcessingSettings;

namespace Zenlelio.Micro.Scripting.Core
{    
    /// <summary>
    /// Class for scripting the various image processing algorithms available directly within the application.
    /// </summary>
    public partial class ProcessingCore
    {
        /// <summary>
        /// Storage container created under the name "ProcessingParameters", one per ProcessingCore
        /// instance.
        /// </summary>
        private IXStorage parameters = new XStorage("ProcessingParameters");

        /// <summary>
        /// Binary attachment names for the slide preview, label and prescan, held once for all
        /// instances.
        /// </summary>
        private static readonly string[] attachmentsToCopy = new string[] { BinaryDataNames.SlidePreview, BinaryDataNames.Label, BinaryDataNames.Prescan };

        /// <summary>
        /// Generates an artificial noise image, where each pixel value is selected independently from the noise
        /// distribution.        
        /// </summary>
        /// <param name="input">Input 2D image.</param>
        /// <param name="settings">The processing settings, an object of type <see cref="NoiseVariateSettings"/>.</param>
        /// <returns>The result image.</returns>
        /// <remarks>
        /// Generates an artificial noise image, where each pixel value is selected independently from the noise
        /// distribution.        
        /// </remarks>
        public ImageDocument NoiseVariate(ImageDocument input, object settings)
        {
            // Uses the single-input runner because noise generation reads one image and writes one
            // result.
            var function = new NoiseVariate();
            // Tells the settings helper that the "Distribution" settings property has the enum
            // type DistributionType.
            var additionalProperties = new Dictionary<string, object>() {
                { "Distribution", typeof(DistributionType) } };

            return ImageProcessingFunction1In1Out(function, input, settings, additionalProperties);
        }

        /// <summary>
        /// Performs a combined adjustment of the minimum, average, and maximum values per channel, similar to the effect of 
        /// the four lightness sliders.
        /// </summary>
        public ImageDocument ColorBalance(ImageDocument input, object settings)
        {
            // Colour balance needs no extra property typing, so no property map is passed.
            var function = new ColorBalance();
            return ImageProcessingFunction1In1Out(function, input, settings);
        }

        /// <summary>
        /// Adjusts the white balance per channel.
        /// </summary>
        public ImageDocument WhiteBalance(ImageDocument input, object settings)
        {
            // Same single-input path as colour balance; only the function object differs.
            var function = new WhiteBalance();
            return ImageProcessingFunction1In1Out(function, input, settings);
        }

        /// <summary>
        /// Adjusts hue saturation and lightness
        /// </summary>
        public ImageDocument HueSaturationLightness(ImageDocument input, object settings)
        {
            // Same single-input path; all adjustment values come from the script settings.
            var function = new HueSaturationLightness();
            return ImageProcessingFunction1In1Out(function, input, settings);
        }

        /// <summary>
        /// Adjusts brigtness contrast and gamma
        /// </summary>
        public ImageDocument BrightnessContrastGamma(ImageDocument input, object settings)
        {
            // Same single-input path; brightness, contrast and gamma values come from the script
            // settings.
            var function = new BrightnessContrastGamma();
            return ImageProcessingFunction1In1Out(function, input, settings);
        }

        /// <param name="input1">Image to correct (input pixel coordinates).</param>
        /// <param name="input2">Reference image giving the reference coordinates.</param>
        /// <param name="settings">The processing settings.</param>
        /// <returns>The result image.</returns>
        public ImageDocument ShadingCorrection(ImageDocument input1, ImageDocument input2, object settings)
        {
            // Uses the two-input runner: input1 becomes Input (the image to correct) and input2
            // becomes Input2 (the reference).
            var function = new SubblockShadingCorrection();
            // Tells the settings helper that the "Mode" settings property has the enum type
            // ShadingCorrectionMode.
            var additionalProperties = new Dictionary<string, object>() {
                { "Mode", typeof(ShadingCorrectionMode) } };

            return ImageProcessingFunction2In1Out(function, input1, input2, settings, additionalProperties);
        }

        /// <summary>
        /// Shared runner for single-input, single-output functions; the caller owns the returned
        /// document.
        /// </summary>
        protected ImageDocument ImageProcessingFunction1In1Out(ImageProcessingFunction1In1Out function, ImageDocument input, object settings,
            Dictionary<string, object> additionalProperties = null)
        {
            // A null settings value also fails this check, so null settings raise
            // ArgumentException before any output document is created.
            if (!(settings is ProcessingSettings.FunctionSetting))
            {
                throw new ArgumentException("settings must be of basetype FunctionSetting");
            }
            try
            {
                // Created before the inner try so the catch below can always reach and dispose it.
                ImageDocument output = new ImageDocument();
                try
                {
                    // Input and output are assigned before the settings are applied, so the helper
                    // sees a fully wired function.
                    function.Input = input;
                    function.Output = output;

                    ZenProcessing.FunctionSettingsHelper(settings as ProcessingSettings.FunctionSetting, function, additionalProperties);

                    // Failures inside the run are read from LastError below, in addition to any
                    // exception Execute itself throws.
                    Execute(function);

                    if (function.LastError != null)
                    {
                        // A cancellation is rethrown as OperationCanceledException, so callers can
                        // tell a user abort apart from a processing failure.
                        if (function.LastError is OperationCanceledException)
                        {
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        // Other errors are wrapped with the function's name, and the original
                        // error is kept as the inner exception.
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    // Disposes the partly filled output on any failure, including the exceptions
                    // thrown just above, then rethrows with the stack intact.
                    output.Dispose();
                    throw;
                }
                return output;
            }
            finally
            {
                // Runs on success and on failure, so the function object never outlives this call;
                // only the output document leaves this method.
                function.Dispose();
            }
        }

        /// <summary>
        /// Same steps as the single-input runner, with the second image assigned to Input2 before
        /// the settings are applied.
        /// </summary>
        protected ImageDocument ImageProcessingFunction2In1Out(ImageProcessingFunction2In1Out function, 
            ImageDocument input1, 
            ImageDocument input2, 
            object settings,
            Dictionary<string, object> additionalProperties = null)
        {
            // Null or wrongly typed settings are rejected before the output document is allocated.
            if (!(settings is ProcessingSettings.FunctionSetting))
            {
                throw new ArgumentException("settings must be of basetype FunctionSetting");
            }
            try
            {
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Input = input1;
                    function.Input2 = input2;
                    function.Output = output;

                    // Settings are applied only after both inputs and the output are assigned.
                    ZenProcessing.FunctionSettingsHelper(settings as ProcessingSettings.FunctionSetting, function, additionalProperties);

                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (function.LastError is OperationCanceledException)
                        {
                            // Cancellation keeps its own exception type, wrapping the original
                            // error.
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    // On failure the output is disposed and the exception propagates unchanged.
                    output.Dispose();
                    throw;
                }
                return output;
            }
            finally
            {
                function.Dispose();
            }
        }
        /// <summary>
        /// Runner for multi-dimensional functions; it differs from the single-input runner only by
        /// the InitializeWithLastParameters step.
        /// </summary>
        protected ImageDocument MultiDimensionalIPFunction1In1Out(MultiDimensionalIPFunction1In1Out function, ImageDocument input, object settings,
            Dictionary<string, object> additionalProperties = null)
        {
            // Rejects null or wrongly typed settings with ArgumentException.
            if (!(settings is ProcessingSettings.FunctionSetting))
            {
                throw new ArgumentException("settings must be of basetype FunctionSetting");
            }
            try
            {
                ImageDocument output = new ImageDocument();
                try
                {
                    function.Input = input;
                    function.Output = output;

                    // Called before the script settings are applied, so the settings applied next
                    // come after anything this call sets.
                    InitializeWithLastParameters(function);

                    // finally apply settings
                    ZenProcessing.FunctionSettingsHelper(settings as ProcessingSettings.FunctionSetting, function, additionalProperties);

                    // Executes once all inputs, initial parameters and script settings are in
                    // place.
                    Execute(function);

                    if (function.LastError != null)
                    {
                        if (function.LastError is OperationCanceledException)
                        {
                            // Cancellation is surfaced as OperationCanceledException; every other
                            // LastError becomes an ImageProcessingException.
                            throw new OperationCanceledException(function.LastError.Message, function.LastError);
                        }
                        throw new ImageProcessingException(function.Name, function.LastError.Message, function.LastError);
                    }
                }
                catch (Exception)
                {
                    // Disposes the output on any failure so no half-processed document is
                    // returned.
                    output.Dispose();
                    throw;
                }
                return output;
            }
            finally
            {
                // Disposes the function whether the run succeeded or not.
                function.Dispose();
            }
        }
        
    }
}
