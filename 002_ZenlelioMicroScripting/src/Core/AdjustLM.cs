/*
 * Adds stack correction to the scripting adjust functions in three call forms. The
 * explicit-parameter and settings-object overloads each choose between two paths: build a
 * StackCorrection function object and hand it to ProcessingCore.InteractiveFunctionExecute, or
 * call ProcessingCore.StackCorrection directly and wrap the result in a new ZenImage. The
 * input-only overloads load the last-used parameters into a temporary function object, convert
 * them to scripting enums and reuse the explicit-parameter path. Settings are held in one static
 * instance shared by every AdjustLM.
 */
using Zenlelio.Micro.Scripting.ProcessingSettings;
using System.Collections.Generic;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Processing.Primitives;
namespace Zenlelio.Micro.Scripting.Core
{
	/// <summary>
	/// A collection of adjust functions.
	/// </summary>
	/// <category>Image Processing Functions</category>
  /// <templateId>fe4394df-1b2a-499b-868c-aac3b757d4a4</templateId>
    public class AdjustLM : Adjust
    {
        /// <summary>
        /// Static, so all AdjustLM instances share one settings object; it is created on the first
        /// read of Settings and reused after that.
        /// </summary>
        private static AdjustSettingsLM settings;
        
        /// <summary>
        /// Settings for the processing functions.
        /// </summary>
        public new AdjustSettingsLM Settings
        {
            // The new modifier hides the base Settings property, so code that holds an
            // Adjust-typed reference reaches the base member, not this one.
            get
            {
                if (settings == null)
                {
                    settings = new AdjustSettingsLM();
                }
                return settings;
            }
        }
        
        /// <summary>
        /// Stack correction compensates illumination differences of images in one dimension of an image stack.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="dimension3rd">The dimension that is included into stack correction calculation.</param>
        /// <param name="correctionMode">[@Parameter_correctionMode_Image]</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage StackCorrection(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenImageCorrectionModes correctionMode)
        {
            return StackCorrection(input, dimension3rd, correctionMode, false);
        }
        
        /// <summary>
        /// Stack correction compensates illumination differences of images in one dimension of an image stack.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="dimension3rd">The dimension that is included into stack correction calculation.</param>
        /// <param name="correctionMode">[@Parameter_correctionMode_Image]</param>
        /// <param name="interactive">Call the processing function interactively.</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage StackCorrection(ZenImage input, ZenThirdProcessingDimension dimension3rd, ZenImageCorrectionModes correctionMode, bool interactive)
        {
            // Checked before either path, so no function object is built and no processing call is
            // made for a null input.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            if (interactive == true)
            {
                // In interactive mode the parameters are copied onto a function object, with both
                // enums converted from scripting to base form. The object then goes to
                // InteractiveFunctionExecute with no settings object and no widget map.
                var inv = new Zenlelio.Micro.Processing.StackCorrection();
                inv.Input = input.Core;
                inv.Dimension3rd = Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);
                inv.CorrectionMode = Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverterLM.ToBaseEnum(correctionMode);
                return Zenlelio.Micro.Scripting.Core.ZenProcessingLM.ProcessingCore.InteractiveFunctionExecute(inv, null, null, null);
            }
            
            // The direct call takes the correction mode before the third dimension, which reverses
            // this method's parameter order, with default(DcvExecutionOption) placed between them.
            return new Zenlelio.Micro.Scripting.ZenImage(Zenlelio.Micro.Scripting.Core.ZenProcessingLM.ProcessingCore.StackCorrection(input.Core, Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverterLM.ToBaseEnum(correctionMode), default(DcvExecutionOption), Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
        }
        
        /// <summary>
        /// Stack correction compensates illumination differences of images in one dimension of an image stack.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage StackCorrection(ZenImage input)
        {
            return StackCorrection(input, false);
        }
        
        /// <summary>
        /// Stack correction compensates illumination differences of images in one dimension of an image stack.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="interactive">Call the processing function interactively.</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage StackCorrection(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }
        
            // A temporary function object that only carries the last-used parameters. It is
            // disposed in the finally block even when the delegated call throws.
            Zenlelio.Micro.Processing.StackCorrection fct = new Zenlelio.Micro.Processing.StackCorrection();
		            
            try
            {
                fct.Input = input.Core;
                // After this call, fct holds the Dimension3rd and CorrectionMode values that the
                // next line converts back to scripting enums.
                ZenProcessingLM.ProcessingCore.InitializeWithLastParameters(fct);
                // The delegated overload repeats the null check. When interactive is true, it
                // creates a second StackCorrection object of its own rather than reusing fct.
                return StackCorrection(input, Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(fct.Dimension3rd), 
Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverterLM.ToScriptingEnum(fct.CorrectionMode), interactive);
            }
            finally
            {
                fct.Dispose();
            }
        }
        
        /// <summary>
        /// Stack correction compensates illumination differences of images in one dimension of an image stack.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="parameter">Function settings class containing the individual function parameters.</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage StackCorrection(ZenImage input, StackCorrectionSetting parameter)
        {
            return StackCorrection(input, parameter, false);
        }
        
        /// <summary>
        /// Stack correction compensates illumination differences of images in one dimension of an image stack.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="parameter">Function settings class containing the individual function parameters.</param>
        /// <param name="interactive">Call the processing function interactively.</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage StackCorrection(ZenImage input, StackCorrectionSetting parameter, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            // Unlike the explicit overload, this interactive path sets only Input on the function
            // object; dimension and mode reach it through the settings object passed alongside.
            if (interactive == true)
            {
                var inv = new Zenlelio.Micro.Processing.StackCorrection();
                inv.Input = input.Core;

                // Maps the Dimension3rd parameter name to the base ThirdProcessingDimension enum
                // type for the interactive call.
                var wpfWidget = new Dictionary<string, object> { { "Dimension3rd", typeof(Zenlelio.Micro.Processing.ThirdProcessingDimension) } };
                return Zenlelio.Micro.Scripting.Core.ZenProcessingLM.ProcessingCore.InteractiveFunctionExecute(inv, parameter, wpfWidget, null);
            }
            
            // The non-interactive path passes the settings object through unchanged and wraps the
            // processed image in a new ZenImage.
            return new Zenlelio.Micro.Scripting.ZenImage(Zenlelio.Micro.Scripting.Core.ZenProcessingLM.ProcessingCore.StackCorrection(input.Core, parameter));
        }
    }
}
