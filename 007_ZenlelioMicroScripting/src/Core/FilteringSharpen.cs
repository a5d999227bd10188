/*
 * Exposes the contour operations Delineate and EnhanceContour to scripts. Each operation has a set
 * of overloads that all end in one worker method per operation. The worker either calls the
 * processing core directly and wraps the raw result in a ZenImage, or it builds a processing
 * function object, loads the last used settings into it, overwrites some of them with the
 * arguments and opens the interactive dialog with it. Overloads that take only the image read the
 * last used settings from a temporary function object and pass them on. Overloads that take a
 * settings object hand it, unchanged, to the dialog or to the core.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Zenlelio.Micro.Application;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Scripting.ProcessingSettings;
using System.Reflection.Emit;
using Zenlelio.Micro.Acquisition;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Scripting;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Holds no state, so calls do not affect each other. Each method takes a ZenImage, uses its
    /// Core as the processing input and returns a ZenImage.
    /// </summary>
    public class FilteringSharpen : StandardOleMarshalObject
    {
        public ZenImage Delineate(ZenImage input, int threshold, int size, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                // The order matters: first Input, then metadata, then the last used parameters,
                // then the explicit arguments. Because the arguments are written last, they win
                // over the stored settings.
                var iPFunction = new Delineate();
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.Threshold = threshold;
                iPFunction.Size = size;

                // The null arguments leave out the settings object and the enum type map that the
                // settings-based overloads below supply. The dialog therefore starts from the
                // properties set on the function object.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // In the silent path no function object is created: the core works on the plain
                // values and its result is wrapped in a new ZenImage.
                return new ZenImage(ZenProcessing.ProcessingCore.Delineate(input.Core, threshold, size));
            }
        }

        public ZenImage Delineate(ZenImage input, int threshold, int size)
        {
            return Delineate(input, threshold, size, false);
        }

        public ZenImage Delineate(ZenImage input)
        {
            return Delineate(input, false);
        }

        /// <summary>
        /// Reads the last used Threshold and Size and passes them to the four-argument worker as if
        /// the script had supplied them.
        /// </summary>
        public ZenImage Delineate(ZenImage input, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }

            var iPFunction = new Zenlelio.Micro.Processing.Delineate();
            try
            {
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                return Delineate(input, iPFunction.Threshold, iPFunction.Size, interactive);
            }
            finally
            {
                // The function object here is only used to read settings, so it is disposed even
                // when the delegated call throws. The worker creates its own object for the
                // dialog.
                iPFunction.Dispose();
            }
        }

        /// <summary>
        /// Enhances the contours of the input image (usually a binary image). The result is an image in which the contours are highlighted with stronger intensity values.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="strength">Iteration times of the function.</param>
        /// <param name="normalization">Choose the mode for normalizing the result.</param>
        /// <param name="dimension3rd">The dimension in which the filter will be applied.</param>
        /// <param name="interactive"> A flag to work with no interactive dialog (false) or with a interactive dialog (true).</param>
        /// <returns></returns>
        public ZenImage EnhanceContour(ZenImage input, int strength, ZenNormalizeMode normalization, ZenThirdProcessingDimension dimension3rd, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                var iPFunction = new EnhanceContour();
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.Strength = strength;
                iPFunction.Normalization = GeneratedScriptingEnumConverter.ToBaseEnum(normalization);
                // After the last used settings are loaded, Normalization and Dimension3rd are
                // overwritten with the scripting enum arguments, converted to base enums by
                // GeneratedScriptingEnumConverter.
                iPFunction.Dimension3rd = GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd);

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // The core takes normalization before strength, which differs from this method's
                // parameter order. Both enums are converted to their base types first.
                return new ZenImage(ZenProcessing.ProcessingCore.EnhanceContour(input.Core, GeneratedScriptingEnumConverter.ToBaseEnum(normalization), strength, GeneratedScriptingEnumConverter.ToBaseEnum(dimension3rd)));
            }
        }

        public ZenImage EnhanceContour(ZenImage input, int strength, ZenNormalizeMode normalization, ZenThirdProcessingDimension dimension3rd)
        {
            return EnhanceContour(input, strength, normalization, dimension3rd, false);
        }

        public ZenImage EnhanceContour(ZenImage input)
        {
            return EnhanceContour(input, false);
        }

        public ZenImage EnhanceContour(ZenImage input, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }

            var iPFunction = new Zenlelio.Micro.Processing.EnhanceContour();
            try
            {
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // The loaded base enum values are turned back into scripting enums so they can
                // pass through the public overload, which converts them to base enums again.
                var dimension3rd = GeneratedScriptingEnumConverter.ToScriptingEnum(iPFunction.Dimension3rd);
                var normalization = GeneratedScriptingEnumConverter.ToScriptingEnum(iPFunction.Normalization);

                return EnhanceContour(input, iPFunction.Strength, normalization, dimension3rd, interactive);
            }
            finally
            {
                iPFunction.Dispose();
            }
        }

        public ZenImage Delineate(ZenImage input, DelineateSetting parameter, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                var iPFunction = new Delineate();
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                // With a settings object, no last used parameters are loaded; the dialog receives
                // the object itself as its starting values.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, parameter, null, null);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.Delineate(input.Core, parameter));
            }
        }

        public ZenImage Delineate(ZenImage input, DelineateSetting parameter)
        {
            return Delineate(input, parameter, false);
        }

        public ZenImage EnhanceContour(ZenImage input, EnhanceContourSetting parameter, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                var iPFunction = new EnhanceContour();
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                // Tells InteractiveFunctionExecute which base enum type belongs to each
                // enum-valued property name. The Delineate settings overload above passes null in
                // this position.
                var enumDictionary = new Dictionary<String, Object>();
                enumDictionary.Add("Normalization", typeof(NormalizeMode));
                enumDictionary.Add("Dimension3rd", typeof(ThirdProcessingDimension));

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, parameter, enumDictionary, null);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.EnhanceContour(input.Core, parameter));
            }
        }

        public ZenImage EnhanceContour(ZenImage input, EnhanceContourSetting parameter)
        {
            return EnhanceContour(input, parameter, false);
        }

    }
}
