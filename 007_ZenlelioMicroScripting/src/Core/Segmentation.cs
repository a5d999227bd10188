/*
 * Offers segmentation to scripts: Canny and Marr contour detection, valley detection, region
 * growing from a seed pixel, and fixed, automatic and dynamic thresholds, each returned as a
 * ZenImage. Every operation is a chain of overloads that fills in missing arguments and ends in
 * one worker. The worker either calls the processing core and wraps its result, or prepares a
 * function object for the interactive dialog. Overloads that take only the image read the last
 * used settings from a temporary function object, dispose it and forward those values. Scripting
 * enums reach the core either through GeneratedScriptingEnumConverter or by parsing the member
 * name, so some enum pairs must share member names.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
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
namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Stateless: nothing is kept between calls, and each call builds its own function object when
    /// it needs one.
    /// </summary>
    public class Segmentation : StandardOleMarshalObject
    {
        /// <summary>
        /// Detects all contours in the input image, resulting in a binary image. This filter is based on the so called 'Canny filtering'.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="sigma">Sigma defines the strength of the smoothing function. A high value results in more connected contours.</param>
        /// <param name="threshold">A threshold for the detected contours (high pass filter of the gradient magnitude).</param>
        /// <returns></returns>
        public ZenImage Canny(ZenImage input, double sigma, double threshold, bool processTiles, bool interactive)
        {
            // This is the Canny worker. No argument check is made, so a null input fails at
            // input.Core with a NullReferenceException on either path.
            if (interactive)
            {
                var iPFunction = new Canny();
                // Input is assigned before the last used settings are loaded, and the script's
                // values are written after them, so the dialog opens with Sigma, Threshold and
                // ProcessTiles as given.
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.Sigma = sigma;
                iPFunction.Threshold = threshold;
                iPFunction.ProcessTiles = processTiles;

                // All extra arguments are null, so the dialog's starting values come from the
                // function object's properties set above.
                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // The silent path passes the values straight to the core and wraps the returned
                // image.
                return new ZenImage(ZenProcessing.ProcessingCore.Canny(input.Core, sigma, threshold, processTiles));
            }
        }

        /// <summary>
        /// This form takes no tiling argument. The interactive path keeps whatever ProcessTiles the
        /// last used settings hold, while the silent path always passes false.
        /// </summary>
        public ZenImage Canny(ZenImage input, double sigma, double threshold, bool interactive)
        {
            if (interactive)
            {
                var iPFunction = new Canny();
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.Sigma = sigma;
                iPFunction.Threshold = threshold;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.Canny(input.Core, sigma, threshold, false));
            }
        }

        public ZenImage Canny(ZenImage input, double sigma, double threshold)
        {
            return Canny(input, sigma, threshold, false);
        }

        public ZenImage Canny(ZenImage input)
        {
            return Canny(input, false);
        }

        public ZenImage Canny(ZenImage input, bool interactive)
        {
            var iPFunction = new Zenlelio.Micro.Processing.Canny();
            try
            {
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // Only Sigma and Threshold are read from the last used settings. The loaded
                // ProcessTiles is not forwarded, so a silent run gets false, while a dialog run
                // loads the last settings again on its own.
                return Canny(input, iPFunction.Sigma, iPFunction.Threshold, interactive);
            }
            finally
            {
                // The function object is disposed even if the forwarded call throws; it was only
                // used to read settings.
                iPFunction.Dispose();
            }
        }

        /// <summary>
        /// Detects all contours in the input image, resulting in a binary image. This filter is based on the 'Marr operator'.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="sigma">Sigma defines the strength of the smoothing function. A high value results in more connected contours.</param>
        /// <param name="mode">Select the image contours you want to detect.</param>
        /// <returns></returns>
        public ZenImage Marr(ZenImage input, double sigma, ZenContourMode mode, bool processTiles, bool interactive)
        {
            // Unlike the other interactive paths, no last used settings are loaded here.
            // Properties other than Mode, Sigma and ProcessTiles keep the values the new Marr
            // object starts with.
            if (interactive)
            {
                var iPFunction = new Marr();
                iPFunction.Input = input.Core;

                // Mode is converted from ZenContourMode to ContourMode by member name: ToString
                // gives the name and Enum.Parse looks it up. Enum.Parse throws ArgumentException
                // if ContourMode has no member of that name.
                iPFunction.Mode = (ContourMode)Enum.Parse(typeof(ContourMode), mode.ToString());

                //Set parameter
                iPFunction.Sigma = sigma;
                iPFunction.ProcessTiles = processTiles;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // Uses the same name-based conversion as the interactive branch, done once before
                // the core call.
                var m = (ContourMode)Enum.Parse(typeof(ContourMode), mode.ToString());
                return new ZenImage(ZenProcessing.ProcessingCore.Marr(input.Core, sigma, m, processTiles));
            }
        }

        /// <summary>
        /// This form takes no tiling argument. In the dialog, ProcessTiles stays as the new Marr
        /// object holds it, and the silent call passes false.
        /// </summary>
        public ZenImage Marr(ZenImage input, double sigma, ZenContourMode mode, bool interactive)
        {
            if (interactive)
            {
                var iPFunction = new Marr();
                iPFunction.Input = input.Core;

                iPFunction.Mode = (ContourMode)Enum.Parse(typeof(ContourMode), mode.ToString());

                //Set parameter
                iPFunction.Sigma = sigma;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                var m = (ContourMode)Enum.Parse(typeof(ContourMode), mode.ToString());
                return new ZenImage(ZenProcessing.ProcessingCore.Marr(input.Core, sigma, m, false));
            }
        }

        public ZenImage Marr(ZenImage input, double sigma, ZenContourMode mode)
        {
            return Marr(input, sigma, mode, false);
        }

        public ZenImage Marr(ZenImage input)
        {
            return Marr(input, false);
        }

        public ZenImage Marr(ZenImage input, bool interactive)
        {
            var iPFunction = new Zenlelio.Micro.Processing.Marr();
            try
            {
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // The reverse conversion, from ContourMode back to ZenContourMode by name, lets
                // the loaded mode pass through the public overload, which converts it forward
                // again.
                var mode = (ZenContourMode)Enum.Parse(typeof(ZenContourMode), iPFunction.Mode.ToString());

                // In interactive mode, the four-argument Marr builds a fresh object without
                // loading last settings, so only the Sigma and Mode read here reach the dialog.
                return Marr(input, iPFunction.Sigma, mode, interactive);
            }
            finally
            {
                // Disposed in finally, whether or not the forwarded call succeeds.
                iPFunction.Dispose();
            }
        }

        /// <summary>
        /// Starts with a seed pixel and compares all 4-connected or 8-connected neighbors. A pixel is added to the result if it meets the growing criterion. Iteratively the result is grown up.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="criterion">The criterion for growing the regions. Based on intensity or based on colour, or on both.</param>
        /// <param name="connectivity">Defines if the region growing inspects 4-connected or 8-connected neighbors.</param>
        /// <param name="intensityTolerance">If you select the 'Intensity' option for the growing criterion, a pixel value is added if the difference of the neighbors' pixel value and the seed's pixel value is lower than the intensity tolerance.</param>
        /// <param name="colorTolerance">If you select the 'Color' or 'Intensity and Color' for the growing criterion, a pixel value is added if the difference of the neighbor's colour and the seed's colour vector is lower than the colour tolerance.</param>
        /// <param name="createBinary">Creates a binary image or preserves the original pixel values.</param>
        /// <param name="seedX">The x coordinate of the seed pixel.</param>
        /// <param name="seedY">The y coordinate of the seed pixel.</param>
        /// <returns></returns>
        public ZenImage RegionGrowing(ZenImage input, ZenGrowCriterion criterion, ZenGrowConnectivity connectivity, double intensityTolerance, double colorTolerance, bool createBinary, int seedX, int seedY, bool interactive)
        {
            // This is the region growing worker. Seed coordinates and tolerances pass through
            // unchanged, and nothing here checks them against the image size.
            if (interactive)
            {
                var iPFunction = new RegionGrowing();
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.Criterion = (GrowCriterion)Enum.Parse(typeof(GrowCriterion), criterion.ToString());
                // Criterion and Connectivity are converted by member name, so each scripting enum
                // must share member names with its base enum, or Enum.Parse throws
                // ArgumentException.
                iPFunction.Connectivity = (GrowConnectivity)Enum.Parse(typeof(GrowConnectivity), connectivity.ToString());
                iPFunction.IntensityTolerance = intensityTolerance;
                iPFunction.ColorTolerance = colorTolerance;
                iPFunction.CreateBinary = createBinary;
                iPFunction.SeedX = seedX;
                iPFunction.SeedY = seedY;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // The silent path converts both enums the same way before calling the core.
                var criterionConv = (GrowCriterion)Enum.Parse(typeof(GrowCriterion), criterion.ToString());
                var connectivityConv = (GrowConnectivity)Enum.Parse(typeof(GrowConnectivity), connectivity.ToString());

                // The core takes its arguments in the same order as this method, ending with the
                // seed coordinates.
                return new ZenImage(ZenProcessing.ProcessingCore.RegionGrowing(input.Core, criterionConv, connectivityConv, intensityTolerance, colorTolerance, createBinary, seedX, seedY));
            }
        }

        public ZenImage RegionGrowing(ZenImage input, ZenGrowCriterion criterion, ZenGrowConnectivity connectivity, double intensityTolerance, double colorTolerance, bool createBinary, int seedX, int seedY)
        {
            return RegionGrowing(input, criterion, connectivity, intensityTolerance, colorTolerance, createBinary, seedX, seedY, false);
        }

        public ZenImage RegionGrowing(ZenImage input)
        {
            return RegionGrowing(input, false);
        }

        public ZenImage RegionGrowing(ZenImage input, bool interactive)
        {
            var iPFunction = new RegionGrowing();
            try
            {
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // Criterion comes back through name parsing and Connectivity through
                // GeneratedScriptingEnumConverter, giving the scripting enums the worker takes.
                var criterion = (ZenGrowCriterion)Enum.Parse(typeof(ZenGrowCriterion), iPFunction.Criterion.ToString());
                var connectivity = GeneratedScriptingEnumConverter.ToScriptingEnum(iPFunction.Connectivity);

                // All eight settings, seed position included, come from the last used parameters,
                // so a silent call reuses the stored seed.
                return RegionGrowing(input, criterion, connectivity, iPFunction.IntensityTolerance, iPFunction.ColorTolerance, iPFunction.CreateBinary, iPFunction.SeedX, iPFunction.SeedY, interactive);
            }
            finally
            {
                iPFunction.Dispose();
            }
        }

        /// <summary>
        /// 'Threshold' is a simple function to generate a binary image out of an RGB, a grey, or a binary image. 
        /// 'Threshold' processes each pixel value of the input image with upper and lower threshold values.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="thresholdLowR">Red pixel values of the input image with a lower value than the low threshold value will appear black in the result image, red pixel values of the input image with a higher value than the low threshold value will appear white in the result image.</param>
        /// <param name="thresholdHighR">Red pixel values of the input image with a lower value than the high threshold value output will appear white in the result image, red pixel values of the input image with a higher value than the high threshold value will appear black in the result image.</param>
        /// <param name="thresholdLowG">Green pixel values of the input image with a lower value than the low threshold value will appear black in the result image, green pixel values of the input image with a higher value than the low threshold value will appear white in the result image.</param>
        /// <param name="thresholdHighG">Gren pixel values of the input image with a lower value than the high threshold value output will appear white in the result image, green pixel values of the input image with a higher value than the high threshold value will appear black in the result image.</param>
        /// <param name="thresholdLowB">Blue pixel values of the input image with a lower value than the low threshold value will appear black in the result image, blue pixel values of the input image with a higher value than the low threshold value will appear white in the result image.</param>
        /// <param name="thresholdHighB">Blue pixel values of the input image with a lower value than the high threshold value output will appear white in the result image, blue pixel values of the input image with a higher value than the high threshold value will appear black in the result image.</param>
        /// <param name="createBinary">Creates a binary image or preserves the original input values.</param>
        /// <param name="invertResult">Select this option toggle the black and white colours in the result.</param>
        /// <returns></returns>
        public ZenImage Threshold(ZenImage input, double thresholdLowR, double thresholdHighR, double thresholdLowG, double thresholdHighG, double thresholdLowB, double thresholdHighB, bool createBinary, bool invertResult, bool processTiles, bool interactive)
        {
            // This is the fixed threshold worker. Each colour channel has its own low and high
            // bound.
            if (interactive)
            {
                var iPFunction = new Threshold();
                iPFunction.Input = input.Core;
                // UpdateMetadata runs before the last used settings are loaded, as it does in
                // every thresholding function in this class.
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.ThresholdLowR = thresholdLowR;
                iPFunction.ThresholdHighR = thresholdHighR;
                iPFunction.ThresholdLowG = thresholdLowG;
                iPFunction.ThresholdHighG = thresholdHighG;
                iPFunction.ThresholdLowB = thresholdLowB;
                iPFunction.ThresholdHighB = thresholdHighB;
                iPFunction.CreateBinary = createBinary;
                iPFunction.InvertResult = invertResult;
                iPFunction.ProcessTiles = processTiles;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // The core receives the blue pair first, then green, then red, which is the
                // reverse of this method's parameter order. Keep that order when editing so that
                // each channel gets its own bounds.
                return new ZenImage(ZenProcessing.ProcessingCore.Threshold(input.Core, thresholdLowB, thresholdHighB, thresholdLowG, thresholdHighG, thresholdLowR, thresholdHighR, createBinary, invertResult, processTiles));
            }
        }

        /// <summary>
        /// Without a tiling argument, ProcessTiles becomes false. This applies in the dialog too,
        /// because the worker writes it after loading the last settings.
        /// </summary>
        public ZenImage Threshold(ZenImage input, double thresholdLowR, double thresholdHighR, double thresholdLowG, double thresholdHighG, double thresholdLowB, double thresholdHighB, bool createBinary, bool invertResult, bool interactive)
        {
            return Threshold(input, thresholdLowR, thresholdHighR, thresholdLowG, thresholdHighG, thresholdLowB, thresholdHighB, createBinary, invertResult, false, interactive);
        }

        public ZenImage Threshold(ZenImage input, double thresholdLowR, double thresholdHighR, double thresholdLowG, double thresholdHighG, double thresholdLowB, double thresholdHighB, bool createBinary, bool invertResult)
        {
            return Threshold(input, thresholdLowR, thresholdHighR, thresholdLowG, thresholdHighG, thresholdLowB, thresholdHighB, createBinary, invertResult, false, false);
        }

        /// <summary>
        /// The single-pair forms copy one low and one high bound to all three channels.
        /// </summary>
        public ZenImage Threshold(ZenImage input, double thresholdLow, double thresholdHigh, bool createBinary, bool invertResult, bool processTiles, bool interactiv)
        {
            return Threshold(input, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, createBinary, invertResult, processTiles, interactiv);
        }

        public ZenImage Threshold(ZenImage input, double thresholdLow, double thresholdHigh, bool createBinary, bool invertResult, bool interactiv)
        {
            return Threshold(input, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, createBinary, invertResult, false, interactiv);
        }

        public ZenImage Threshold(ZenImage input, double thresholdLow, double thresholdHigh, bool createBinary, bool invertResult)
        {
            return Threshold(input, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, createBinary, invertResult, false, false);
        }

        /// <summary>
        /// Without flag arguments, createBinary is true, invertResult is false and tiling is false.
        /// </summary>
        public ZenImage Threshold(ZenImage input, double thresholdLow, double thresholdHigh, bool interactiv)
        {
            return Threshold(input, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, true, false, false, interactiv);
        }

        /// <summary>
        /// For example, Threshold(img, 50, 200) runs silently with R, G and B each bounded by 50
        /// and 200, a binary result, no inversion and no tiling.
        /// </summary>
        public ZenImage Threshold(ZenImage input, double thresholdLow, double thresholdHigh)
        {
            return Threshold(input, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, thresholdLow, thresholdHigh, true, false, false, false);
        }

        public ZenImage Threshold(ZenImage input, bool interactiv)
        {

            var iPFunction = new Zenlelio.Micro.Processing.Threshold();
            try
            {
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // This goes through the overload without a tiling argument, so the loaded
                // ProcessTiles is dropped and false is used. For a dialog run, the worker loads
                // the last settings again before writing these values back.
                return Threshold(input, iPFunction.ThresholdLowR, iPFunction.ThresholdHighR, iPFunction.ThresholdLowG, iPFunction.ThresholdHighG, iPFunction.ThresholdLowB, iPFunction.ThresholdHighB, iPFunction.CreateBinary, iPFunction.InvertResult, interactiv);
            }
            finally
            {
                // The settings-reading object is disposed even if the forwarded call throws.
                iPFunction.Dispose();
            }
        }

        public ZenImage Threshold(ZenImage input)
        {
            return Threshold(input, false);
        }

        public ZenImage ThresholdAutomatic(ZenImage input, ZenThresholdingMethod method, bool createBinary, bool invertResult, bool processTiles, bool interactive)
        {
            // This is the automatic threshold worker. Only the thresholding method and the flags
            // are supplied; no bounds are passed.
            if (interactive)
            {
                var iPFunction = new ThresholdAutomatic();
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.CreateBinary = createBinary;
                iPFunction.InvertResult = invertResult;
                // The scripting method enum is converted to the base enum through
                // GeneratedScriptingEnumConverter.
                iPFunction.Method = GeneratedScriptingEnumConverter.ToBaseEnum(method);
                iPFunction.ProcessTiles = processTiles;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // The silent path converts the method the same way and passes it to the core.
                return new ZenImage(ZenProcessing.ProcessingCore.ThresholdAutomatic(input.Core, GeneratedScriptingEnumConverter.ToBaseEnum(method), createBinary, invertResult, processTiles));
            }
        }

        public ZenImage ThresholdAutomatic(ZenImage input, ZenThresholdingMethod method, bool createBinary, bool invertResult, bool interactive)
        {
            return ThresholdAutomatic(input, method, createBinary, invertResult, false, interactive);
        }

        /// <summary>
        /// The five-argument call resolves to the overload whose last flag is interactive, so this
        /// is a silent run without tiling.
        /// </summary>
        public ZenImage ThresholdAutomatic(ZenImage input, ZenThresholdingMethod method, bool createBinary, bool invertResult)
        {
            return ThresholdAutomatic(input, method, createBinary, invertResult, false);
        }

        public ZenImage ThresholdAutomatic(ZenImage input)
        {
            return ThresholdAutomatic(input, false);
        }

        public ZenImage ThresholdAutomatic(ZenImage input, bool interactive)
        {
            var iPFunction = new ThresholdAutomatic();
            try
            {
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // Reads Method, CreateBinary and InvertResult from the last used settings. The
                // loaded ProcessTiles is not forwarded, so tiling becomes false.
                return ThresholdAutomatic(input, GeneratedScriptingEnumConverter.ToScriptingEnum(iPFunction.Method), iPFunction.CreateBinary, iPFunction.InvertResult, interactive);
            }
            finally
            {
                iPFunction.Dispose();
            }
        }

        /// <summary>
        /// 'ThresholdDynamic' processes an input image with a rolling ball with a size defined by the kernel size. Inside the ball all values that are brighter or darker than a defined threshold are removed.
        /// </summary>
        /// <param name="input">Input image</param>
        /// <param name="kernelSize">Kernel size in pixels defines the size of the rolling ball located around each processed pixel. The higher the value the greater is the area the function gathers information from.</param>
        /// <param name="threshold">The threshold defines how stable a gray value shift is against the surroundings.</param>
        /// <param name="createBinary">Creates a binary image or preserves the original pixel values.</param>
        /// <param name="invertResult">Select this option toggle the black and white colours in the result.</param>
        /// <returns></returns>
        public ZenImage ThresholdDynamic(ZenImage input, int kernelSize, double threshold, bool createBinary, bool invertResult, bool processTiles, bool interactive)
        {
            // This is the dynamic threshold worker. kernelSize and threshold go to the function
            // object or the core unchanged, with no range check here.
            if (interactive)
            {
                var iPFunction = new ThresholdDynamic();
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.KernelSize = kernelSize;
                iPFunction.Threshold = threshold;
                iPFunction.CreateBinary = createBinary;
                iPFunction.InvertResult = invertResult;
                iPFunction.ProcessTiles = processTiles;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                // The core takes the arguments in this method's own order.
                return new ZenImage(ZenProcessing.ProcessingCore.ThresholdDynamic(input.Core, kernelSize, threshold, createBinary, invertResult, processTiles));
            }
        }

        public ZenImage ThresholdDynamic(ZenImage input, int kernelSize, double threshold, bool createBinary, bool invertResult, bool interactive)
        {
            return ThresholdDynamic(input, kernelSize, threshold, createBinary, invertResult, false, interactive);
        }

        /// <summary>
        /// The six-argument call resolves to the overload ending in interactive, so this runs
        /// silently with tiling false.
        /// </summary>
        public ZenImage ThresholdDynamic(ZenImage input, int kernelSize, double threshold, bool createBinary, bool invertResult)
        {
            return ThresholdDynamic(input, kernelSize, threshold, createBinary, invertResult, false);
        }

        public ZenImage ThresholdDynamic(ZenImage input)
        {
            return ThresholdDynamic(input, false);
        }

        public ZenImage ThresholdDynamic(ZenImage input, bool interactive)
        {
            var iPFunction = new ThresholdDynamic();
            try
            {
                iPFunction.Input = input.Core;
                iPFunction.UpdateMetadata();

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // Kernel size, threshold and both flags come from the last used settings. Their
                // tiling choice is replaced by false.
                return ThresholdDynamic(input, iPFunction.KernelSize, iPFunction.Threshold, iPFunction.CreateBinary, iPFunction.InvertResult, interactive);
            }
            finally
            {
                iPFunction.Dispose();
            }
        }

        /// <summary>
        /// Detects all gradient valleys in the input image, resulting in a flat image.
        /// </summary>
        /// <param name="input">Input image.</param>
        /// <param name="sigma">Sigma defines the strength of the smoothing function. A high value results in more connected contours.</param>
        /// <param name="threshold">A threshold for the detected valleys (high pass filter of the Laplace transformed input image).</param>
        /// <returns></returns>
        public ZenImage Valleys(ZenImage input, double sigma, double threshold, bool processTiles, bool interactive)
        {
            // This is the valley detection worker. It follows the same steps as Canny: load the
            // last settings, then overwrite Sigma, Threshold and ProcessTiles.
            if (interactive)
            {
                var iPFunction = new Valleys();
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.Sigma = sigma;
                iPFunction.Threshold = threshold;
                iPFunction.ProcessTiles = processTiles;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.Valleys(input.Core, sigma, threshold, processTiles));
            }
        }

        /// <summary>
        /// This form takes no tiling argument. The dialog keeps the last used ProcessTiles, while
        /// the silent call passes false.
        /// </summary>
        public ZenImage Valleys(ZenImage input, double sigma, double threshold, bool interactive)
        {
            if (interactive)
            {
                var iPFunction = new Valleys();
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                //Set parameter
                iPFunction.Sigma = sigma;
                iPFunction.Threshold = threshold;

                return ZenProcessing.ProcessingCore.InteractiveFunctionExecute(iPFunction, null, null, null);
            }
            else
            {
                return new ZenImage(ZenProcessing.ProcessingCore.Valleys(input.Core, sigma, threshold, false));
            }
        }

        public ZenImage Valleys(ZenImage input, double sigma, double threshold)
        {
            return Valleys(input, sigma, threshold, false);
        }

        public ZenImage Valleys(ZenImage input)
        {
            return Valleys(input, false);
        }

        public ZenImage Valleys(ZenImage input, bool interactive)
        {
            var iPFunction = new Zenlelio.Micro.Processing.Valleys();
            try
            {
                iPFunction.Input = input.Core;

                //Initialzie function with the last used parameter settings
                ZenProcessing.ProcessingCore.InitializeWithLastParameters(iPFunction);

                // Only Sigma and Threshold are forwarded from the last used settings; tiling is
                // dropped as in Canny.
                return Valleys(input, iPFunction.Sigma, iPFunction.Threshold, interactive);
            }
            finally
            {
                // Disposed in finally whatever the forwarded call does.
                iPFunction.Dispose();
            }
        }
    }
}
