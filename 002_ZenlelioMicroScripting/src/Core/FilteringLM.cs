/*
 * Adds the local minimum or maximum filter to the scripting smoothing functions. FilteringLM
 * exposes one static FilteringSmoothLM, created on first access, in place of the base Smooth
 * property. The full LocalMaxOrMin overload does the work. It either fills a LocalMaxOrMin
 * function object and runs it through ProcessingCore.InteractiveFunctionExecute, or calls
 * ProcessingCore.LocalMaxOrMin directly. The shorter overloads reach it with interactive set to
 * false or with the parameters from the last run.
 */
using Zenlelio.Micro.Scripting.ProcessingSettings;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
	/// <summary>
	/// A collection of filtering functions.
	/// </summary>
	/// <category>Image Processing Functions</category>
  /// <templateId>0356f860-384d-46aa-89bf-94668004e454</templateId>
    public class FilteringLM : Filtering
    {
        /// <summary>
        /// Static, so every FilteringLM shares one FilteringSmoothLM. The new Smooth property hides
        /// the base property, which callers holding a Filtering-typed reference still reach.
        /// </summary>
        private static FilteringSmoothLM smooth;
        
        /// <summary>
        /// Smoothing filters.
        /// </summary>
        public new FilteringSmoothLM Smooth
        {
            get
            {
                if (smooth == null)
                {
                    smooth = new FilteringSmoothLM();
                }
                return smooth;
            }
        }
    }

    /// <summary>
    /// Smoothing filters.
    /// </summary>
	/// <category>Image Processing Functions</category>
  /// <templateId>046d1e41-7c9d-4f33-a60c-05df0b860c0b</templateId>
    public class FilteringSmoothLM : FilteringSmooth
    {

        /// <summary>
        /// Local maximum or minimum value filter replaces all filter pixels with the local maximum or local minimum.
        /// This function can be used for 2D and 3D data.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="viewDirection">Dimension the local maximum or minimum is determined.</param>
        /// <param name="minimumOrMaximumMode">Filter mode</param>
        /// <param name="startZ">First slice used for calculation (only valid for 3D stacks).</param>
        /// <param name="sizeZ">Number of slices used for local minimum or maximum calculation (only valid if view direction is not 2D).</param>
        /// <param name="kernelSize">Kernel size/mask size</param>
        /// <param name="interactive">Call the processing function interactively.</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage LocalMaxOrMin(ZenImage input, ZenViewDirection viewDirection, ZenLocalMinOrMaxMode minimumOrMaximumMode, int startZ, int sizeZ, int kernelSize, bool interactive)
        {
            // Null input is rejected before any function object is created.
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }

            if (interactive == true)
            {
                // Interactive mode copies all five parameters onto a function object, converting
                // the two enums from scripting to base form. startZ, sizeZ and kernelSize are
                // passed as given, with no range checks here.
                var inv = new Zenlelio.Micro.Processing.LocalMaxOrMin();
                inv.Input = input.Core;
                inv.StartZ = startZ;
                inv.SizeZ = sizeZ;
                inv.KernelSize = kernelSize;
                inv.ViewDirection = Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(viewDirection);
                inv.MinimumOrMaximumMode = Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverterLM.ToBaseEnum(minimumOrMaximumMode);
                // The function object is the only argument; no settings object or widget map is
                // supplied.
                return Zenlelio.Micro.Scripting.Core.ZenProcessingLM.ProcessingCore.InteractiveFunctionExecute(inv, null, null, null);
            }
            
            // The direct call takes view direction, mode, startZ, sizeZ and kernelSize in this
            // method's own order, and wraps the result in a new ZenImage.
            return new Zenlelio.Micro.Scripting.ZenImage(Zenlelio.Micro.Scripting.Core.ZenProcessingLM.ProcessingCore.LocalMaxOrMin(input.Core, Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToBaseEnum(viewDirection), Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverterLM.ToBaseEnum(minimumOrMaximumMode), startZ, sizeZ, kernelSize));
        }
        
        /// <summary>
        /// Local maximum or minimum value filter replaces all filter pixels with the local maximum or local minimum.
        /// This function can be used for 2D and 3D data.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="viewDirection">Dimension the local maximum or minimum is determined.</param>
        /// <param name="minimumOrMaximumMode">Filter mode</param>
        /// <param name="startZ">First slice used for calculation (only valid for 3D stacks).</param>
        /// <param name="sizeZ">Number of slices used for local minimum or maximum calculation (only valid if view direction is not 2D).</param>
        /// <param name="kernelSize">Kernel size/mask size</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage LocalMaxOrMin(ZenImage input, ZenViewDirection viewDirection, ZenLocalMinOrMaxMode minimumOrMaximumMode, int startZ, int sizeZ, int kernelSize)
        {
            // The non-interactive form of the full overload, with all explicit parameters passed
            // through.
            return LocalMaxOrMin(input, viewDirection, minimumOrMaximumMode, startZ, sizeZ, kernelSize, false);
        }
        
        /// <summary>
        /// Local maximum or minimum value filter replaces all filter pixels with the local maximum or local minimum.
        /// This function can be used for 2D and 3D data.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage LocalMaxOrMin(ZenImage input)
        {
            // Runs with the last-used parameters and without the interactive function.
            return LocalMaxOrMin(input, false);
        }
        
        /// <summary>
        /// Local maximum or minimum value filter replaces all filter pixels with the local maximum or local minimum.
        /// This function can be used for 2D and 3D data.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="interactive">Call the processing function interactively.</param>
        /// <returns>
        /// Output image holding the result of the processing operation. The image has the same type as the input image.
        /// </returns>
        public ZenImage LocalMaxOrMin(ZenImage input, bool interactive)
        {
            if (input == null)
            {
                throw new System.ArgumentNullException("input");
            }
            // A temporary object that only carries the last-used parameters. It is disposed in the
            // finally block even if the delegated call throws.
            Zenlelio.Micro.Processing.LocalMaxOrMin fct = new Zenlelio.Micro.Processing.LocalMaxOrMin();
            		            
            try
            {
                fct.Input = input.Core;
                // After this call, fct supplies the view direction, mode, StartZ, SizeZ and
                // KernelSize. The enums are converted back to scripting form so that the full
                // overload can convert them to base form again.
                ZenProcessingLM.ProcessingCore.InitializeWithLastParameters(fct);
                // The full overload checks input for null again and, when interactive is true,
                // builds its own LocalMaxOrMin object rather than reusing fct.
                return LocalMaxOrMin(input, Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverter.ToScriptingEnum(fct.ViewDirection), 
Zenlelio.Micro.Scripting.Enumerations.GeneratedScriptingEnumConverterLM.ToScriptingEnum(fct.MinimumOrMaximumMode), 
fct.StartZ, fct.SizeZ, fct.KernelSize, interactive);
            }
            finally
            {
                fct.Dispose();
            }
        }
    }
}
