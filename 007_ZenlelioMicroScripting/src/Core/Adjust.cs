/*
 * Exposes image adjustments to scripts by forwarding each call to ZenProcessing.ProcessingCore and
 * wrapping the result for the caller. Every adjustment has three families of overloads: explicit
 * values, last-used parameters, and a saved setting object, and each family has a variant that
 * takes an interactive flag, which defaults to false. On the direct path the matching core method
 * runs and its result is wrapped in a new ZenImage. On the interactive path a processing function
 * object gets input.Core and the starting values and is handed to InteractiveFunctionExecute. The
 * last-parameter overloads load saved values into a throwaway function object, then forward them
 * to the explicit-value overload.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Zenlelio.Micro.Document;
    using CyriTix;
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Scripting;
    using Zenlelio.Micro.Scripting.Enumerations;
    using Zenlelio.Micro.Scripting.ProcessingSettings;

    /// <summary>
    /// Deriving from StandardOleMarshalObject makes COM clients in other apartments reach this
    /// object through the standard OLE marshaler, so their calls are marshaled rather than made
    /// directly on the caller's thread.
    /// </summary>
    public class Adjust : StandardOleMarshalObject
    {
        /// <summary>
        /// Backing field for Settings; it stays null until the property is first read.
        /// </summary>
        private AdjustSettings settings = null;
        /// <summary>
        /// Created lazily on first access; every later read returns that same instance, so changes
        /// made through it persist for the lifetime of this Adjust object.
        /// </summary>
        public AdjustSettings Settings 
        { 
            get 
            {
                if (settings == null)
                {
                    settings = new AdjustSettings();
                }
                return settings;
            }
        }

        /// <summary>
        /// Shorthand for the explicit-value overload with interactive set to false, so it always
        /// takes the direct path.
        /// </summary>
        public ZenImage BrightnessContrastGamma(ZenImage input, int brightness, double contrast, Double gamma)
        {
            return BrightnessContrastGamma(input, brightness, contrast, gamma, false);
        }

        /// <summary>
        /// The interactive branch copies the three values onto a new function object as the
        /// dialog's starting values. The direct branch passes them straight to the core method.
        /// </summary>
        public ZenImage BrightnessContrastGamma(ZenImage input, int brightness, double contrast, double gamma, bool interactive)
        {
            // The null check comes before any function object is built, so a null input fails with
            // ArgumentNullException naming "input" rather than with a null dereference on
            // input.Core.
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                BrightnessContrastGamma function = new BrightnessContrastGamma();
                function.Input = input.Core;
                function.Contrast = contrast;
                function.Brightness = brightness;
                function.Gamma = gamma;
                // InteractiveFunctionExecute already yields the script-level image, so unlike the
                // direct branch the result is returned without wrapping it in a new ZenImage.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // The core method takes contrast before brightness, the reverse of this method's
                // parameter order; for example, brightness 10 and contrast 1.2 become the call
                // (input.Core, 1.2, 10, gamma).
                return new ZenImage(ZenProcessing.ProcessingCore.BrightnessContrastGamma(input.Core, contrast, brightness, gamma));
            }
        }

        public ZenImage BrightnessContrastGamma(ZenImage input)
        {
            return BrightnessContrastGamma(input, false);
        }

        /// <summary>
        /// The function object here only reads the last-used values. The using block disposes it
        /// after the forwarded call returns, and that call builds its own function object if it
        /// runs interactively.
        /// </summary>
        public ZenImage BrightnessContrastGamma(ZenImage input, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            using (BrightnessContrastGamma function = new BrightnessContrastGamma())
            {
                function.Input = input.Core;
                // Input is assigned before the last parameters are loaded; every last-parameter
                // overload in this class keeps this order.
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // The interactive flag is passed through, so an interactive call opens the dialog
                // with the last-used values as its starting point.
                return BrightnessContrastGamma(input, function.Brightness, function.Contrast, function.Gamma, interactive);
            }
        }

        public ZenImage BrightnessContrastGamma(ZenImage input, BrightnessContrastGammaSetting parameter)
        {
            return BrightnessContrastGamma(input, parameter, false);
        }

        /// <summary>
        /// With a setting object, the interactive branch sets no values on the function itself; the
        /// setting is passed alongside it to InteractiveFunctionExecute. The direct branch hands
        /// the setting to the core overload that accepts it.
        /// </summary>
        public ZenImage BrightnessContrastGamma(ZenImage input, BrightnessContrastGammaSetting parameter, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                BrightnessContrastGamma function = new BrightnessContrastGamma();
                function.Input = input.Core;                
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.BrightnessContrastGamma(input.Core, parameter));
            }
        }

        /// <summary>
        /// Nine offsets, three colour axes for each of the shadow, midtone and highlight ranges,
        /// forwarded with interactive set to false.
        /// </summary>
        public ZenImage ColorBalance(ZenImage input, int shadowsBlueToYellow, int shadowsGreenToMagenta, int shadowsRedToCyan, int midtonesBlueToYellow, int midtonesGreenToMagenta, int midtonesRedToCyan, int highlightsBlueToYellow, int highlightsGreenToMagenta, int highlightsRedToCyan)
        {
            return ColorBalance(input, shadowsBlueToYellow, shadowsGreenToMagenta, shadowsRedToCyan, midtonesBlueToYellow, midtonesGreenToMagenta, midtonesRedToCyan, highlightsBlueToYellow, highlightsGreenToMagenta, highlightsRedToCyan, false);
        }

        /// <summary>
        /// The same three offsets are applied to all three tonal ranges; for example (10, -5, 0)
        /// becomes shadows 10, -5, 0, midtones 10, -5, 0 and highlights 10, -5, 0.
        /// </summary>
        public ZenImage ColorBalance(ZenImage input, int blueToYellow, int greenToMagenta, int redToCyan)
        {
            return ColorBalance(input, blueToYellow, greenToMagenta, redToCyan, blueToYellow, greenToMagenta, redToCyan, blueToYellow, greenToMagenta, redToCyan, false);
        }

        /// <summary>
        /// Each of the nine arguments maps one to one onto a property of the ColorBalance function
        /// on the interactive path, and onto the core call in the same order on the direct path.
        /// </summary>
        public ZenImage ColorBalance(ZenImage input, int shadowsBlueToYellow, int shadowsGreenToMagenta, int shadowsRedToCyan, int midtonesBlueToYellow, int midtonesGreenToMagenta, int midtonesRedToCyan, int highlightsBlueToYellow, int highlightsGreenToMagenta, int highlightsRedToCyan, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                ColorBalance function = new ColorBalance();
                function.Input = input.Core;
                function.ShadowsBlueToYellow = shadowsBlueToYellow;
                function.ShadowsGreenToMagenta = shadowsGreenToMagenta;
                function.ShadowsRedToCyan = shadowsRedToCyan;
                function.MidtonesBlueToYellow = midtonesBlueToYellow;
                function.MidtonesGreenToMagenta = midtonesGreenToMagenta;
                function.MidtonesRedToCyan = midtonesRedToCyan;
                function.HighlightsBlueToYellow = highlightsBlueToYellow;
                function.HighlightsGreenToMagenta = highlightsGreenToMagenta;
                function.HighlightsRedToCyan = highlightsRedToCyan;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                // The direct path leaves the core method's range level at its default, as the
                // interactive branch leaves the function's.
                return new ZenImage(ZenProcessing.ProcessingCore.ColorBalance(input.Core, shadowsBlueToYellow, shadowsGreenToMagenta, shadowsRedToCyan, midtonesBlueToYellow, midtonesGreenToMagenta, midtonesRedToCyan, highlightsBlueToYellow, highlightsGreenToMagenta, highlightsRedToCyan));
            }
        }

        public ZenImage ColorBalance(ZenImage input)
        {
            return ColorBalance(input, false);
        }

        /// <summary>
        /// Reads all nine last-used offsets from a temporary ColorBalance function and forwards
        /// them in shadows, midtones, highlights order.
        /// </summary>
        public ZenImage ColorBalance(ZenImage input, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            using (ColorBalance function = new ColorBalance())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                return ColorBalance(input, function.ShadowsBlueToYellow, function.ShadowsGreenToMagenta, function.ShadowsRedToCyan,
                                    function.MidtonesBlueToYellow, function.MidtonesGreenToMagenta,function.MidtonesRedToCyan,
                                    function.HighlightsBlueToYellow, function.HighlightsGreenToMagenta, function.HighlightsRedToCyan, interactive);
            }
        }

        public ZenImage ColorBalance(ZenImage input, ColorBalanceSetting parameter)
        {
            return ColorBalance(input, parameter, false);
        }

        public ZenImage ColorBalance(ZenImage input, ColorBalanceSetting parameter, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                // The object initializer sets Input exactly as the separate assignments do in the
                // other overloads.
                ColorBalance function = new ColorBalance { Input = input.Core };
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.ColorBalance(input.Core, parameter));
            }
        }

        public ZenImage HueSaturationLightness(ZenImage input, int hue, int saturation, int lightness)
        {
            return HueSaturationLightness(input, hue, saturation, lightness, false);
        }

        /// <summary>
        /// Hue, saturation and lightness become the dialog's starting values on the interactive
        /// path, or go straight to the core method on the direct path.
        /// </summary>
        public ZenImage HueSaturationLightness(ZenImage input, int hue, int saturation, int lightness, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                HueSaturationLightness function = new HueSaturationLightness();
                function.Input = input.Core;
                function.Hue = hue;
                function.Saturation = saturation;
                function.Lightness = lightness;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                return new ZenImage(ZenProcessing.ProcessingCore.HueSaturationLightness(input.Core, hue, saturation, lightness));
            }
        }

        public ZenImage HueSaturationLightness(ZenImage input)
        {
            return HueSaturationLightness(input, false);
        }

        /// <summary>
        /// Loads the last-used hue, saturation and lightness, then reuses the explicit-value
        /// overload, so both paths share one implementation.
        /// </summary>
        public ZenImage HueSaturationLightness(ZenImage input, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            using (HueSaturationLightness function = new HueSaturationLightness())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                return HueSaturationLightness(input, function.Hue, function.Saturation, function.Lightness, interactive);
            }
        }

        public ZenImage HueSaturationLightness(ZenImage input, HueSaturationLightnessSetting parameter)
        {
            return HueSaturationLightness(input, parameter, false);
        }

        /// <summary>
        /// As with the other setting overloads, the setting goes to InteractiveFunctionExecute
        /// unchanged, or to the core overload that takes a HueSaturationLightnessSetting.
        /// </summary>
        public ZenImage HueSaturationLightness(ZenImage input, HueSaturationLightnessSetting parameter, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                HueSaturationLightness function = new HueSaturationLightness();
                function.Input = input.Core;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.HueSaturationLightness(input.Core, parameter));                
            }
        }

        /// <summary>
        /// shadingReference may be null; on both paths a null reference becomes a null second input
        /// rather than an exception.
        /// </summary>
        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference, ZenTilesShadingModeType tilesShadingMode, ZenShadingCorrectionMode mode, double offset, bool auto, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                SubblockShadingCorrection function = new SubblockShadingCorrection();
                function.Input = input.Core;
                function.Input2 = shadingReference == null ? null : shadingReference.Core;
                // The scripting-level mode and tiles mode are converted to the processing enums
                // with GeneratedScriptingEnumConverter before they are stored on the function.
                function.Mode = GeneratedScriptingEnumConverter.ToBaseEnum(mode);
                function.Offset = offset;
                function.TilesShadingMode = GeneratedScriptingEnumConverter.ToBaseEnum(tilesShadingMode);
                function.Auto = auto;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                return new ZenImage(ZenProcessing.ProcessingCore.SubblockShadingCorrection(input.Core, shadingReference == null ? null : shadingReference.Core, GeneratedScriptingEnumConverter.ToBaseEnum(mode), offset, auto));
            }
        }

        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference, ZenTilesShadingModeType tilesShadingMode, ZenShadingCorrectionMode mode, double offset, bool auto)
        {
            return ShadingCorrection(input, shadingReference, tilesShadingMode, mode, offset, auto, false);
        }

        /// <summary>
        /// Same as the tiles-mode overload except that TilesShadingMode is never assigned here.
        /// </summary>
        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference, ZenShadingCorrectionMode mode, double offset, bool auto, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                SubblockShadingCorrection function = new SubblockShadingCorrection();
                function.Input = input.Core;
                function.Input2 = shadingReference == null ? null : shadingReference.Core;
                function.Mode = GeneratedScriptingEnumConverter.ToBaseEnum(mode);
                function.Offset = offset;
                function.Auto = auto;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {                
                return new ZenImage(ZenProcessing.ProcessingCore.SubblockShadingCorrection(input.Core, shadingReference == null ? null : shadingReference.Core, GeneratedScriptingEnumConverter.ToBaseEnum(mode), offset, auto));
            }
        }

        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference, ZenShadingCorrectionMode mode, double offset, bool auto)
        {
            return ShadingCorrection(input, shadingReference, mode, offset, auto, false);
        }

        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference)
        {
            return ShadingCorrection(input, shadingReference, false);
        }

        /// <summary>
        /// Both images are attached before the last parameters are loaded. The saved values are
        /// then forwarded to the overload without a tiles mode.
        /// </summary>
        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            using (SubblockShadingCorrection function = new SubblockShadingCorrection())
            {
                function.Input = input.Core;
                function.Input2 = shadingReference == null ? null : shadingReference.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                // Mode goes back through ToScriptingEnum so it matches the scripting parameter
                // type; Offset and Auto are already the double and bool that the overload expects.
                return ShadingCorrection(input, shadingReference, GeneratedScriptingEnumConverter.ToScriptingEnum(function.Mode),
                                         function.Offset, function.Auto, interactive);
            }
        }

        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference, ShadingCorrectionSetting parameter)
        {
            return ShadingCorrection(input, shadingReference, parameter, false);
        }

        /// <summary>
        /// This is the only shading overload whose direct branch calls
        /// ProcessingCore.ShadingCorrection rather than SubblockShadingCorrection.
        /// </summary>
        public ZenImage ShadingCorrection(ZenImage input, ZenImage shadingReference, ShadingCorrectionSetting parameter, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                SubblockShadingCorrection function = new SubblockShadingCorrection();
                function.Input = input.Core;
                function.Input2 = shadingReference == null ? null : shadingReference.Core;
                // Maps a property name to an enum type; here it tells the interactive run that the
                // setting's Mode value is of type ShadingCorrectionMode. The map is passed along
                // with the setting.
                Dictionary<string, object> enumTypeFixes = new Dictionary<string, object>();
                enumTypeFixes.Add("Mode", typeof(ShadingCorrectionMode));
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter, enumTypeFixes);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.ShadingCorrection(input.Core, shadingReference == null ? null : shadingReference.Core, parameter));
            }
        }

        public ZenImage WhiteBalance(ZenImage input, int temperatureDelta)
        {
            return WhiteBalance(input, temperatureDelta, false);
        }

        /// <summary>
        /// Unlike the other explicit-value overloads, the interactive branch first loads the last
        /// parameters and then overwrites TemperatureDelta and Auto. The caller's delta therefore
        /// wins, automatic mode is turned off, and any other saved fields are kept.
        /// </summary>
        public ZenImage WhiteBalance(ZenImage input, int temperatureDelta, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                WhiteBalance function = new WhiteBalance();
                function.Input = input.Core;                
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                function.TemperatureDelta = temperatureDelta;
                function.Auto = false;

                // Reuses the container that already holds the input document if there is one;
                // otherwise a new DocumentContainer is built around input.Core for the dialog's
                // image view.
                var container = Zenlelio.Micro.Application.DocumentContainerArea.Instance.ContainerFromDocument(input.Core);
                if (container == null)
                {
                    container = new Zenlelio.Micro.Application.DocumentContainer(input.Core);
                }

                // This custom layout defines the dialog's controls: an image view labelled "Input"
                // that receives the input and its container, and a dimension control bound to the
                // same input.
                List<InteractiveScriptingControl> customLayout = new List<InteractiveScriptingControl>();
                customLayout.Add(new InteractiveScriptingControl("Input", InteractiveScriptingControl.ControlType.Image2dView, null, null, new object[] { input.Core, container }, "0", "1-3"));
                customLayout.Add(new InteractiveScriptingControl(string.Empty, InteractiveScriptingControl.ControlType.Dimension, null, null, input.Core, "1", "2"));

                // No setting object and no enum map are passed; only the prepared function and the
                // custom layout are supplied.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, null, null, customLayout);
            }
            else
            {
                // The direct path passes a default Bgr48Pixel and true to the core WhiteBalance
                // together with the caller's temperature delta.
                return new ZenImage(ZenProcessing.ProcessingCore.WhiteBalance(input.Core, default(Bgr48Pixel), true, temperatureDelta));
            }
        }

        public ZenImage WhiteBalance(ZenImage input)
        {
            return WhiteBalance(input, false);
        }

        /// <summary>
        /// Only TemperatureDelta is read from the last parameters. On the interactive path the
        /// explicit overload loads those parameters again before it overrides the delta and Auto.
        /// </summary>
        public ZenImage WhiteBalance(ZenImage input, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            using (WhiteBalance function = new WhiteBalance())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                return WhiteBalance(input, function.TemperatureDelta, interactive);
            }
        }

        public ZenImage WhiteBalance(ZenImage input, WhiteBalanceSetting parameter)
        {
            return WhiteBalance(input, parameter, false);
        }

        /// <summary>
        /// The setting-based interactive branch uses the default dialog layout, without the custom
        /// image view and container that the explicit-value overload builds.
        /// </summary>
        public ZenImage WhiteBalance(ZenImage input, WhiteBalanceSetting parameter, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                WhiteBalance function = new WhiteBalance();
                function.Input = input.Core;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function, parameter);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.WhiteBalance(input.Core, parameter));
            }
        }

        public ZenImage ColorTemperature(ZenImage input, int temperatureDelta)
        {
            return ColorTemperature(input, temperatureDelta, false);
        }

        /// <summary>
        /// Uses the WhiteBalanceCorrection function rather than WhiteBalance. On the interactive
        /// path the last parameters are loaded first and then only TemperatureDelta is overwritten,
        /// with no custom layout.
        /// </summary>
        public ZenImage ColorTemperature(ZenImage input, int temperatureDelta, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            if (interactive)
            {
                WhiteBalanceCorrection function = new WhiteBalanceCorrection();
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                function.TemperatureDelta = temperatureDelta;
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(function);
            }
            else
            {
                // The direct path passes only the image and the temperature delta to the core
                // correction.
                return new ZenImage(ZenProcessing.ProcessingCore.WhiteBalanceCorrection(input.Core, temperatureDelta));
            }
        }

        public ZenImage ColorTemperature(ZenImage input)
        {
            return ColorTemperature(input, false);
        }

        /// <summary>
        /// Reads the last-used TemperatureDelta from a temporary WhiteBalanceCorrection and
        /// forwards it with the interactive flag.
        /// </summary>
        public ZenImage ColorTemperature(ZenImage input, bool interactive)
        {
            if (input == null) { throw new ArgumentNullException("input"); }
            using (WhiteBalanceCorrection function = new WhiteBalanceCorrection())
            {
                function.Input = input.Core;
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(function);
                return ColorTemperature(input, function.TemperatureDelta, interactive);
            }
        }
    }
}
