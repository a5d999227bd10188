/*
 * Lets scripts generate synthetic gray-scale test images through the shared light-microscopy
 * processing core, either directly or through the interactive panel. The full overload takes every
 * generator setting explicitly. The shorter ones either pass interactive as false or load the
 * last-used settings into a temporary generator object and feed them back into the full overload.
 * Gray values are accepted as Double but passed on as Single, and pattern and pixel type go
 * through two different converters.
 */
using System;

using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Scripting.Enumerations;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// The container class for utilities.
    /// </summary>
    public class UtilitiesLM : Utilities
    {
        #region Standard UtilitiesLM
        /// <summary>
        /// Creates an image with gray value distribution based on the image generator. 
        /// See <see cref="T:Zenlelio.Micro.Processing.Images.ImageGenerator"/> for type of this image.
        /// </summary>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <param name="minimumGrayValue">The minimum gray value of the image.</param>
        /// <param name="maximumGrayValue">The maximum gray value of the image.</param>
        /// <param name="pattern">The pattern of the image to be generated.</param>
        /// <param name="pixelType">The pixel type that determines the size of the image.</param>
        /// <param name="interactive">If the value is true, the interactive panel on GUI will apear.</param>
        /// <returns>The generated image.</returns>
        public ZenImage CreateGrayScaleImage(Int32 width, Int32 height, Double minimumGrayValue, Double maximumGrayValue,
            ZenImageGeneratorPattern pattern, ZenPixelType pixelType, Boolean interactive)
        {
            // In interactive mode all six settings are copied onto a function object that the
            // panel then runs; unlike the alignment code, no stored parameters are loaded into it
            // first.
            if (interactive == true)
            {
                Zenlelio.Micro.Processing.ImageGeneratorSimple IG = new Processing.ImageGeneratorSimple();
                IG.Width = width;
                IG.Height = height;
                // Narrowing to Single loses precision, so 0.1 becomes about 0.100000001, and a
                // Double beyond the Single range becomes infinity.
                IG.MinimumGrayValue = (Single)minimumGrayValue;
                IG.MaximumGrayValue = (Single)maximumGrayValue;
                // Pattern is converted by GeneratedScriptingEnumConverterLM and pixel type by
                // GeneratedScriptingEnumConverter; the same pairing is used in the direct call and
                // in the reverse conversion below.
                IG.Pattern = GeneratedScriptingEnumConverterLM.ToBaseEnum(pattern);
                IG.PixelType = GeneratedScriptingEnumConverter.ToBaseEnum(pixelType);

                // Returns whatever the panel produces, without the wrapping used on the direct
                // path.
                return ZenProcessingLM.ProcessingCore.InteractiveFunctionExecute(IG);
            }

            // Reached only when interactive is false, since the interactive branch returns; the
            // core builds the image from the same narrowed and converted values and the result is
            // wrapped in a new ZenImage.
            return new ZenImage(ZenProcessingLM.ProcessingCore.ImageGeneratorSimple(width, height, (Single)minimumGrayValue, (Single)maximumGrayValue,
                GeneratedScriptingEnumConverterLM.ToBaseEnum(pattern), GeneratedScriptingEnumConverter.ToBaseEnum(pixelType)));

        }

        /// <summary>
        /// Creates an image with gray value distribution based on the image generator. 
        /// See <see cref="T:Zenlelio.Micro.Processing.Images.ImageGenerator"/> for type of this image.
        /// </summary>
        /// <param name="width">The width of the image.</param>
        /// <param name="height">The height of the image.</param>
        /// <param name="minimumGrayValue">The minimum gray value of the image.</param>
        /// <param name="maximumGrayValue">The maximum gray value of the image.</param>
        /// <param name="pattern">The pattern of the image to be generated.</param>
        /// <param name="pixelType">The pixel type that determines the size of the image.</param>
        /// <returns>The generated image.</returns>
        public ZenImage CreateGrayScaleImage(Int32 width, Int32 height, Double minimumGrayValue, Double maximumGrayValue,
            ZenImageGeneratorPattern pattern, ZenPixelType pixelType)
        {
            // Always skips the panel.
            return CreateGrayScaleImage(width, height, minimumGrayValue, maximumGrayValue, pattern, pixelType, false);
        }

        /// <summary>
        /// Creates an image with gray value distribution based on the image generator. 
        /// See <see cref="T:Zenlelio.Micro.Processing.Images.ImageGenerator"/> for type of this image.
        /// </summary>
        /// <returns>The generated image.</returns>
        public ZenImage CreateGrayScaleImage()
        {
            // Generates from the last-used settings without the panel.
            return CreateGrayScaleImage(false);
        }

        /// <summary>
        /// Creates an image with gray value distribution based on the image generator. 
        /// See <see cref="T:Zenlelio.Micro.Processing.Images.ImageGenerator"/> for type of this image.
        /// </summary>
        /// <param name="interactive">If the value is true, the interactive panel on GUI will apear.</param>
        /// <returns>The generated image.</returns>
        public ZenImage CreateGrayScaleImage(Boolean interactive)
        {
            // Temporary generator used only to read stored settings; disposed in finally even if
            // generation throws.
            Zenlelio.Micro.Processing.ImageGeneratorSimple IG = new Processing.ImageGeneratorSimple();
            try
            {
                ZenProcessingLM.ProcessingCore.InitializeWithLastParameters(IG);

                // The stored Single gray values widen to Double exactly and are narrowed back to
                // the same Single in the full overload, so they round-trip unchanged; pattern and
                // pixel type are converted to scripting enums only to be converted back there.
                return CreateGrayScaleImage(IG.Width, IG.Height, IG.MinimumGrayValue, IG.MaximumGrayValue,
                   GeneratedScriptingEnumConverterLM.ToScriptingEnum(IG.Pattern),
                   GeneratedScriptingEnumConverter.ToScriptingEnum(IG.PixelType), interactive);
            }
            finally
            {
                IG.Dispose();
            }
        }
        #endregion Standard UtilitiesLM
    }
}
