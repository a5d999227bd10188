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
        const ZENLicenseID LightsheetLicenseID = ZENLicenseID.Lightsheet;

        /// <summary>
        /// Maps function types to the specific license ID they need. The collection initializer
        /// adds entries one by one, so listing a type twice would throw while the class is
        /// initialized.
        /// </summary>
        private static readonly Dictionary<Type, ZENLicenseID> ModuleNames = new Dictionary<Type, ZENLicenseID>
        {
            {typeof(Analyzer), ZENLicenseID.IA},

            // Fourier
            {typeof(DeconvolutionApplication), ZENLicenseID.DeconvolutionZEN},
            {typeof(DeconvolutionApplicationSimple), ZENLicenseID.DeconvolutionZEN},

            // Pixel
            {typeof(Highpass), ZENLicenseID.PixelEssentials},
            {typeof(Roberts), ZENLicenseID.PixelEssentials},
            {typeof(GradientMax), ZENLicenseID.PixelEssentials},
            {typeof(GradientSum), ZENLicenseID.PixelEssentials},
            {typeof(Sobel), ZENLicenseID.PixelEssentials},
            {typeof(Laplace), ZENLicenseID.PixelEssentials},
            {typeof(LocalVariance), ZENLicenseID.PixelEssentials},
            {typeof(Erode), ZENLicenseID.PixelEssentials},
            {typeof(Dilate), ZENLicenseID.PixelEssentials},
            {typeof(Open), ZENLicenseID.PixelEssentials},
            {typeof(Close), ZENLicenseID.PixelEssentials},
            {typeof(TopHatWhite), ZENLicenseID.PixelEssentials},
            {typeof(TopHatBlack), ZENLicenseID.PixelEssentials},
            {typeof(Gradient), ZENLicenseID.PixelEssentials},
            {typeof(Watersheds), ZENLicenseID.PixelEssentials},
            {typeof(GrayReconstruction), ZENLicenseID.PixelEssentials},
            {typeof(ContentFusion), ZENLicenseID.ExtendedDepthOfField},
            {typeof(MultiMethodEdf), ZENLicenseID.ExtendedDepthOfField},
            {typeof(Rank), ZENLicenseID.PixelEssentials},
            {typeof(Addition), ZENLicenseID.PixelEssentials},
            {typeof(AddConstant), ZENLicenseID.PixelEssentials},
            {typeof(Subtraction), ZENLicenseID.PixelEssentials},
            {typeof(Multiplication), ZENLicenseID.PixelEssentials},
            {typeof(MultiplyConstant), ZENLicenseID.PixelEssentials},
            {typeof(Division), ZENLicenseID.PixelEssentials},
            {typeof(Square), ZENLicenseID.PixelEssentials},
            {typeof(SquareRoot), ZENLicenseID.PixelEssentials},
            {typeof(Logarithm), ZENLicenseID.PixelEssentials},
            {typeof(Exponential), ZENLicenseID.PixelEssentials},
            {typeof(Negation), ZENLicenseID.PixelEssentials},
            {typeof(Inversion), ZENLicenseID.PixelEssentials},
            {typeof(Average), ZENLicenseID.PixelEssentials},
            {typeof(Combine), ZENLicenseID.PixelEssentials},
            {typeof(Minimum), ZENLicenseID.PixelEssentials},
            {typeof(Maximum), ZENLicenseID.PixelEssentials},

            {typeof(Threshold), ZENLicenseID.PixelEssentials},
            {typeof(ThresholdAutomatic), ZENLicenseID.PixelEssentials},
            {typeof(ThresholdDynamic), ZENLicenseID.PixelEssentials},
            {typeof(Valleys), ZENLicenseID.PixelEssentials},
            {typeof(Canny), ZENLicenseID.PixelEssentials},
            {typeof(Marr), ZENLicenseID.PixelEssentials},
            {typeof(RepairHeightMap), ZENLicenseID.PixelEssentials},
            {typeof(Scrap), ZENLicenseID.PixelEssentials},
            {typeof(MarkRegions), ZENLicenseID.PixelEssentials},
            {typeof(And), ZENLicenseID.PixelEssentials},
            {typeof(ApplyMask), ZENLicenseID.PixelEssentials},
            {typeof(Or), ZENLicenseID.PixelEssentials},
            {typeof(Xor), ZENLicenseID.PixelEssentials},
            {typeof(Invert), ZENLicenseID.PixelEssentials},
            {typeof(UltimateErode), ZENLicenseID.PixelEssentials},
            {typeof(Distance), ZENLicenseID.PixelEssentials},
            {typeof(Thinning), ZENLicenseID.PixelEssentials},
            {typeof(Exoskeleton), ZENLicenseID.PixelEssentials},
            {typeof(Separation), ZENLicenseID.PixelEssentials},
            {typeof(LabelImage), ZENLicenseID.PixelEssentials},
            {typeof(NoiseVariate), ZENLicenseID.PixelEssentials},
            {typeof(SplitHls), ZENLicenseID.PixelEssentials},
            {typeof(CombineHls), ZENLicenseID.PixelEssentials},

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
