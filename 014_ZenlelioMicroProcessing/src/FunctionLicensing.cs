/*
 * Decides whether a processing function type is covered by the user's license. IsLicensed checks
 * three tables in a fixed order: first a map from type to a specific license ID, then the
 * stitching set, then the general ZEN set. Each hit is answered by ZENLicensor.Instance, and any
 * type in none of the tables counts as licensed. Lookups match the exact runtime type, so a
 * subclass of a listed function is not covered by its base class's entry.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Processing.Components;

using ZENLicenseID = Zenlelio.Micro.ZENLicenseID;

namespace Zenlelio.Micro.Processing
{
    public static class FunctionLicensing
    {
        /// <summary>
        /// All the lightsheet entries below share this one license ID.
        /// </summary>
        const ZENLicenseID LightsheetLicenseID = ZENLicenseID.Lightsheet_Processing;

        /// <summary>
        /// Maps function types to the specific license ID they need. The collection initializer
        /// adds entries one by one, so listing a type twice would throw while the class is
        /// initialized.
        /// </summary>
        private static readonly Dictionary<Type, ZENLicenseID> ModuleNames = new Dictionary<Type, ZENLicenseID>
        {
            {typeof(Analyzer), ZENLicenseID.ImageAnalysis},

            // Fourier
            {typeof(DeconvolutionApplication), ZENLicenseID.DCV},
            {typeof(DeconvolutionApplicationSimple), ZENLicenseID.DCV},

            // Pixel
            {typeof(Highpass), ZENLicenseID.AdvancedProcessing},
            {typeof(Roberts), ZENLicenseID.AdvancedProcessing},
            {typeof(GradientMax), ZENLicenseID.AdvancedProcessing},
            {typeof(GradientSum), ZENLicenseID.AdvancedProcessing},
            {typeof(Sobel), ZENLicenseID.AdvancedProcessing},
            {typeof(Laplace), ZENLicenseID.AdvancedProcessing},
            {typeof(LocalVariance), ZENLicenseID.AdvancedProcessing},
            {typeof(Erode), ZENLicenseID.AdvancedProcessing},
            {typeof(Dilate), ZENLicenseID.AdvancedProcessing},
            {typeof(Open), ZENLicenseID.AdvancedProcessing},
            {typeof(Close), ZENLicenseID.AdvancedProcessing},
            {typeof(TopHatWhite), ZENLicenseID.AdvancedProcessing},
            {typeof(TopHatBlack), ZENLicenseID.AdvancedProcessing},
            {typeof(Gradient), ZENLicenseID.AdvancedProcessing},
            {typeof(Watersheds), ZENLicenseID.AdvancedProcessing},
            {typeof(GrayReconstruction), ZENLicenseID.AdvancedProcessing},
            {typeof(ContentFusion), ZENLicenseID.ExtendedFocus},
            {typeof(MultiMethodEdf), ZENLicenseID.ExtendedFocus},
            {typeof(Rank), ZENLicenseID.AdvancedProcessing},
            {typeof(Addition), ZENLicenseID.AdvancedProcessing},
            {typeof(AddConstant), ZENLicenseID.AdvancedProcessing},
            {typeof(Subtraction), ZENLicenseID.AdvancedProcessing},
            {typeof(Multiplication), ZENLicenseID.AdvancedProcessing},
            {typeof(MultiplyConstant), ZENLicenseID.AdvancedProcessing},
            {typeof(Division), ZENLicenseID.AdvancedProcessing},
            {typeof(Square), ZENLicenseID.AdvancedProcessing},
            {typeof(SquareRoot), ZENLicenseID.AdvancedProcessing},
            {typeof(Logarithm), ZENLicenseID.AdvancedProcessing},
            {typeof(Exponential), ZENLicenseID.AdvancedProcessing},
            {typeof(Negation), ZENLicenseID.AdvancedProcessing},
            {typeof(Inversion), ZENLicenseID.AdvancedProcessing},
            {typeof(Average), ZENLicenseID.AdvancedProcessing},
            {typeof(Combine), ZENLicenseID.AdvancedProcessing},
            {typeof(Minimum), ZENLicenseID.AdvancedProcessing},
            {typeof(Maximum), ZENLicenseID.AdvancedProcessing},

            {typeof(Threshold), ZENLicenseID.AdvancedProcessing},
            {typeof(ThresholdAutomatic), ZENLicenseID.AdvancedProcessing},
            {typeof(ThresholdDynamic), ZENLicenseID.AdvancedProcessing},
            {typeof(Valleys), ZENLicenseID.AdvancedProcessing},
            {typeof(Canny), ZENLicenseID.AdvancedProcessing},
            {typeof(Marr), ZENLicenseID.AdvancedProcessing},
            {typeof(RepairHeightMap), ZENLicenseID.AdvancedProcessing},
            {typeof(Scrap), ZENLicenseID.AdvancedProcessing},
            {typeof(MarkRegions), ZENLicenseID.AdvancedProcessing},
            {typeof(And), ZENLicenseID.AdvancedProcessing},
            {typeof(ApplyMask), ZENLicenseID.AdvancedProcessing},
            {typeof(Or), ZENLicenseID.AdvancedProcessing},
            {typeof(Xor), ZENLicenseID.AdvancedProcessing},
            {typeof(Invert), ZENLicenseID.AdvancedProcessing},
            {typeof(UltimateErode), ZENLicenseID.AdvancedProcessing},
            {typeof(Distance), ZENLicenseID.AdvancedProcessing},
            {typeof(Thinning), ZENLicenseID.AdvancedProcessing},
            {typeof(Exoskeleton), ZENLicenseID.AdvancedProcessing},
            {typeof(Separation), ZENLicenseID.AdvancedProcessing},
            {typeof(LabelImage), ZENLicenseID.AdvancedProcessing},
            {typeof(NoiseVariate), ZENLicenseID.AdvancedProcessing},
            {typeof(SplitHls), ZENLicenseID.AdvancedProcessing},
            {typeof(CombineHls), ZENLicenseID.AdvancedProcessing},

            // LS
            {typeof(Concatenate), LightsheetLicenseID},
            {typeof(MultiViewAlignment), LightsheetLicenseID},
            {typeof(LandmarkAlignment), LightsheetLicenseID},
            {typeof(ColorConversion), LightsheetLicenseID},

            {typeof(Zenlelio.Micro.Processing.Concat), LightsheetLicenseID},
            {typeof(Zenlelio.Micro.Processing.ErrorTester), LightsheetLicenseID},
            {typeof(Zenlelio.Micro.Processing.FFTForward), LightsheetLicenseID},
            {typeof(Zenlelio.Micro.Processing.FFTInverse), LightsheetLicenseID},
            {typeof(Zenlelio.Micro.Processing.ImageLeveling), LightsheetLicenseID},
            {typeof(Zenlelio.Micro.Processing.Noise), LightsheetLicenseID},
            {typeof(Zenlelio.Micro.Processing.Spectrum), LightsheetLicenseID}
        };

        #region isEnabledZEN

        /// <summary>
        /// Functions that need only the general ZEN license flag, not a specific license ID.
        /// </summary>
        static readonly HashSet<Type> isEnabledZEN = new HashSet<Type>
        {
            typeof(Overlay),
            typeof(Delineate),
            typeof(Lowpass),
            typeof(Binomial),
            typeof(Denoise),
            typeof(TimelapseAlignment),
            typeof(TimeAverage),
            typeof(TimeDerivative),
            typeof(TimeConcat),
            typeof(TimeStitching),
            typeof(TimeProfileImage)
        };

        #endregion

        #region isEnabledStitching

        /// <summary>
        /// Stitching functions, which are checked against the stitching flag.
        /// </summary>
        static readonly HashSet<Type> isEnabledStitching = new HashSet<Type>
        {
            typeof(Stitching),
            typeof(UndoStitching),
            typeof(RedoStitching)
        };

        #endregion

        /// <summary>
        /// The order of the checks sets precedence: a type in ModuleNames is decided there even if
        /// it is also in a set. For example, typeof(Sobel) resolves to PixelEssentials, and
        /// typeof(Stitching) resolves to IsEnabledStitching. A null type throws from the dictionary
        /// lookup.
        /// </summary>
        public static bool IsLicensed(Type type)
        {
            if(ModuleNames.ContainsKey(type))
            {
                return ZENLicensor.Instance.GetIsEnabled(ModuleNames[type]);
            }
            if(isEnabledStitching.Contains(type))
            {
                return ZENLicensor.Instance.IsEnabledStitching;
            }
            if(isEnabledZEN.Contains(type))
            {
                return ZENLicensor.Instance.IsEnabledZEN;
            }
            // Unlisted types fall through to true, so a new function that needs a license has to
            // be added to one of the tables.
            return true;
        }
    }
}
