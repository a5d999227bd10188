/*
 * Builds the default segmentation step for microscope images, in two phases: first it fills a
 * region class's parameter set with defaults, then it segments an image for that class.
 * GetSegmenterClassProc creates a SegmenterClassProc, which reads the class's parameters into
 * plain settings and returns the border size that smoothing and sharpening need; that value goes
 * into BorderSize. Segment then takes that proc, optionally smooths and sharpens the gray image or
 * each of the three color component images, optionally converts them to HLS, and thresholds them
 * into regions. It can then separate touching particles, and it classifies the regions. The
 * parameter key constants are shared by both phases, so the names written in InitializeParameters
 * must match the names read back in the proc.
 */
namespace Zenlelio.Micro.Analyzing.Processing
{
    using System;
    using Zenlelio.Micro.Analyzing.Apl;
    using Zenlelio.Micro.Analyzing.Parameters;
    using Zenlelio.Micro.Analyzing.Regions;
    using CyriTix;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Processing.Primitives;
    using Zenlelio.Micro.Reflection;
    using SegmentSourceTypes = Zenlelio.Micro.Analyzing.Regions.SegmentSourceType;

    /// <summary>
    /// The attribute ties SegmenterClassKey to this type; the same key is passed to the base
    /// constructor and stored as the parameter set's Name, and Segment skips any region class whose
    /// parameter Name differs from it.
    /// </summary>
    [SegmenterClass(SegmenterClassKey, typeof(SegmenterClassBuiltinDefault))]
    public class SegmenterClassBuiltinDefault : SegmenterClassBase
    {
        #region Constants and Fields

        public const string SegmenterClassKey = "SegmenterClassBuiltinDefault";

        /// <summary>
        /// Keys under which InitializeParameters adds each parameter and under which
        /// SegmenterClassProc and Segment look them up again; changing one here changes both sides,
        /// but parameter sets already saved under the old key would no longer be found.
        /// </summary>
        private const string ParameterSmoothing = "Smoothing1";

        private const string ParameterSharpening = "Sharpening1";

        private const string ParameterMinArea = "MinArea1";

        private const string ParameterThresholdHistogram = "ThresholdHistogram1";

        private const string ParameterFill = "Fill1";

        private const string ParameterSeparate = "Separate1";

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Passes SegmenterClassKey to the base so that this instance is identified by the same key
        /// as the registration attribute.
        /// </summary>
        public SegmenterClassBuiltinDefault()
            : base(SegmenterClassKey)
        {
        }

        /// <summary>
        /// Holds one region class's segmentation settings, copied once from its parameters so that
        /// Segment reads plain properties instead of looking parameters up again for every image.
        /// </summary>
        private class SegmenterClassProc : SegmenterClassProcBase
        {
            /// <summary>
            /// Created with the proc and never replaced; InitializeParameters configures it and
            /// Segment asks it for thresholds and for whether segmentation is valid.
            /// </summary>
            private ThresholdHistogramParameter thresholdHistogramParameter = new ThresholdHistogramParameter();
            /// <summary>
            /// </summary>
            /// <param name="rc">
            ///   The rc.
            /// </param>
            /// <param name="segmenter">
            ///   The segmenter.
            /// </param>
            public SegmenterClassProc(RegionClass rc, SegmenterClassBase segmenter)
                : base(rc, segmenter)
            {
            }

            /// <summary>
            ///   type of smoothing
            /// </summary>
            public string SmoothType { get; set; }

            /// <summary>
            ///   size of smoothing
            /// </summary>
            public int SmoothSize { get; set; }

            /// <summary>
            ///   sigma of smoothing
            /// </summary>
            public double SmoothSigma { get; set; }

            /// <summary>
            ///   whether is smoothing or not
            /// </summary>
            public bool MustSmooth { get; set; }

            /// <summary>
            ///   type of sharpening
            /// </summary>
            public string EdgerType { get; set; }

            /// <summary>
            ///   delineate threshold
            /// </summary>
            public int DelineateThreshold { get; set; }

            /// <summary>
            ///   delineate size
            /// </summary>
            public int DelineateSize { get; set; }

            /// <summary>
            ///   unsharp masking radius
            /// </summary>
            public int UnsharpRadius { get; set; }

            /// <summary>
            ///   unsharp masking strength
            /// </summary>
            public double UnsharpStrength { get; set; }

            /// <summary>
            ///   whether is sharpen
            /// </summary>
            public bool MustEdge { get; set; }


            /// <summary>
            ///   MinArea
            /// </summary>
            public int MinArea { get; set; }

            /// <summary>
            ///  TraceImageMode
            /// </summary>
            public TraceImageModes TraceImageMode { get; set; }

            /// <summary>
            ///   type of separation
            /// </summary>
            public SeparationModes SeparateType { get; set; }

            /// <summary>
            ///   size of separation
            /// </summary>
            public int SeparateSize { get; set; }

            /// <summary>
            ///   whether do separation
            /// </summary>
            public bool MustSeparate { get; set; }

            public ThresholdHistogramParameter ThresholdHistogramParameter
            {
                get
                {
                    return thresholdHistogramParameter;
                }
            }

            /// <summary>
            /// Reads each known parameter of RegionClass into the properties above and returns how
            /// many pixels of border the chosen smoothing and sharpening need;
            /// GetSegmenterClassProc stores that return value as the segmenter's BorderSize.
            /// </summary>
            public int InitializeParameters(bool isColor)
            {
                // The border starts at zero and only grows through Math.Max, so the result is the
                // largest need of any active filter, not their sum.
                int borderSizeBefore = 0;

                // With no region class or no image channel, every property keeps its default value
                // and the border stays 0.
                if (RegionClass == null)
                {
                    return borderSizeBefore;
                }

                if (!RegionClass.HasImageChannel)
                {
                    return borderSizeBefore;
                }

                // Smoothing is off unless a Smoothing1 parameter of the right type is present and
                // its Mode is one of the three handled names.
                this.MustSmooth = false;
                if (RegionClass.Parameters.Contains(ParameterSmoothing))
                {
                    AnalysisParameterSmoothing para =
                        RegionClass.Parameters[ParameterSmoothing] as AnalysisParameterSmoothing;

                    if (para != null)
                    {
                        this.SmoothType = para.Mode;
                        this.MustSmooth = true;
                        this.SmoothSize = 0;
                        // Sigma is reset to 0.4 before the switch, so only the Gauss case replaces
                        // it; for Gauss, SmoothSize stays 0 and the border is not raised.
                        this.SmoothSigma = 0.4;
                        // Lowpass and Median each take their own kernel size, and that size
                        // becomes the border need, e.g. a Median kernel of 3 gives a border of 3.
                        switch (this.SmoothType)
                        {
                            case "Lowpass":
                                this.SmoothSize = para.LowpassKernelSize;
                                borderSizeBefore = Math.Max(borderSizeBefore, this.SmoothSize);
                                break;
                            case "Median":
                                this.SmoothSize = para.MedianKernelSize;
                                borderSizeBefore = Math.Max(borderSizeBefore, this.SmoothSize);
                                break;
                            case "Gauss":
                                this.SmoothSigma = para.GaussSigma;
                                break;
                            // An unknown Mode turns smoothing back off even though SmoothType
                            // keeps that string; Smooth would do nothing with it anyway.
                            default:
                                this.MustSmooth = false;
                                break;
                        }
                    }
                }

                // Sharpening follows the same pattern: it is active only for the modes Delineate
                // or UnsharpMasking.
                this.MustEdge = false;
                if (RegionClass.Parameters.Contains(ParameterSharpening))
                {
                    AnalysisParameterSharpening para =
                        RegionClass.Parameters[ParameterSharpening] as AnalysisParameterSharpening;
                    if (para != null)
                    {
                        this.EdgerType = para.Mode;
                        this.MustEdge = true;
                        switch (this.EdgerType)
                        {
                            case "Delineate":
                                this.DelineateThreshold = para.DelineateThreshold;
                                this.DelineateSize = para.DelineateSize;
                                borderSizeBefore = Math.Max(borderSizeBefore, this.DelineateSize);
                                // Delineate needs at least 3 border pixels even with a smaller
                                // size; with the default DelineateSize of 1 the border becomes
                                // max(1, 3) = 3.
                                borderSizeBefore = Math.Max(borderSizeBefore, 3);
                                break;
                            case "UnsharpMasking":
                                this.UnsharpRadius = para.UnsharpRadius;
                                this.UnsharpStrength = para.UnsharpStrength;
                                // The unsharp border is six times the radius; the default radius 2
                                // gives 2 * 2 * 3 = 12, which is larger than the 3 a default
                                // Lowpass or Median kernel asks for, so the result is 12.
                                borderSizeBefore =
                                    Math.Max(borderSizeBefore, 2 * this.UnsharpRadius * 3);
                                break;
                            default:
                                this.MustEdge = false;
                                break;
                        }
                    }
                }

                // MinArea defaults to 1 and is truncated from the parameter's Value to an int.
                this.MinArea = 1;
                if (RegionClass.Parameters.Contains(ParameterMinArea))
                {
                    AnalysisParameterMinArea para =
                        RegionClass.Parameters[ParameterMinArea] as AnalysisParameterMinArea;
                    if (para != null)
                    {
                        this.MinArea = (int)para.Value;
                    }
                }

                // TraceImageMode is only assigned when a Fill1 parameter exists; without one the
                // property keeps whatever value it already had.
                if (RegionClass.Parameters.Contains(ParameterFill))
                {
                    AnalysisParameterBoolean para = RegionClass.Parameters[ParameterFill] as AnalysisParameterBoolean;
                    // Filling holes is expressed by adding AddLevel1Regions to the Default flag,
                    // so an unchecked or wrongly typed Fill1 parameter leaves plain Default.
                    this.TraceImageMode = TraceImageModes.Default;
                    if (para != null && para.Value)
                    {
                        this.TraceImageMode |= TraceImageModes.AddLevel1Regions;
                    }
                }

                // The histogram threshold settings are handed to the shared
                // ThresholdHistogramParameter together with isColor, so color and gray inputs get
                // their matching configuration.
                if (RegionClass.Parameters.Contains(ParameterThresholdHistogram))
                {
                    AnalysisParameterThresholdHistogram para =
                        RegionClass.Parameters[ParameterThresholdHistogram] as AnalysisParameterThresholdHistogram;
                    this.ThresholdHistogramParameter.SetParameters(para, isColor);
                }

                // Separation needs both a Separate1 parameter and a recognized Mode; Count becomes
                // SeparateSize before the Mode check and stays set even when the Mode is rejected.
                this.MustSeparate = false;
                if (RegionClass.Parameters.Contains(ParameterSeparate))
                {
                    AnalysisParameterSeparate para =
                        RegionClass.Parameters[ParameterSeparate] as AnalysisParameterSeparate;
                    if (para != null)
                    {
                        this.SeparateSize = para.Count;
                        this.MustSeparate = true;
                        switch (para.Mode)
                        {
                            case "Morphology":
                                this.SeparateType = SeparationModes.Morphology;
                                break;
                            case "Watersheds":
                                this.SeparateType = SeparationModes.Watersheds;
                                break;
                            default:
                                this.MustSeparate = false;
                                break;
                        }
                    }
                }

                return borderSizeBefore;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="parameters">
        ///   The parameters.
        /// </param>
        public override void InitializeParameters(AnalysisParameters parameters)
        {
            // The collection is cleared first so that calling this again yields exactly one of
            // each default parameter, with none left over from earlier settings.
            parameters.Clear();
            parameters.Key = "Segmentation";
            // This Name is what Segment compares with SegmenterClassKey to decide whether the
            // class's parameters belong to this segmenter.
            parameters.Name = SegmenterClassKey;

            {
                // smoothing
                AnalysisParameterSmoothing parameter = new AnalysisParameterSmoothing(ParameterSmoothing);
                // Defaults for all three smoothing modes are stored together; the parameter's Mode
                // decides later which of them is used.
                parameter.LowpassKernelSize = 3;
                parameter.MedianKernelSize = 3;
                parameter.GaussSigma = 1.3;
                parameters.Add(parameter);
            }
            {
                // sharpening;
                AnalysisParameterSharpening parameter = new AnalysisParameterSharpening(ParameterSharpening);
                // Default sharpening values: a Delineate size of 1 yields a border of 3, and an
                // unsharp radius of 2 yields a border of 12.
                parameter.DelineateThreshold = 0;
                parameter.DelineateSize = 1;
                parameter.UnsharpRadius = 2;
                parameter.UnsharpStrength = 1;
                parameters.Add(parameter);
            }
            {
                // minimum area;
                AnalysisParameterMinArea parameter = new AnalysisParameterMinArea(ParameterMinArea);
                // Minimum area runs from 1 to 1000 pixels, with 1 as its starting value, which is
                // also what the proc uses when the parameter is absent.
                parameter.Minimum = 1;
                parameter.Value = 1;
                parameter.Maximum = 1000;
                parameter.MustExecute = true;
                parameters.Add(parameter);
            }
            {
                // threshold
                AnalysisParameterThresholdHistogram parameter = new AnalysisParameterThresholdHistogram(ParameterThresholdHistogram);
                // The threshold is the interactive parameter; in interactive runs Segment fills
                // the histogram for the selected region class through SetHistogram.
                parameter.IsInteractive = true;
                parameters.Add(parameter);
            }
            {
                // fill
                AnalysisParameterBoolean parameter = new AnalysisParameterBoolean(ParameterFill);
                // This Name is a lookup key for displayed text, not one of the parameter keys that
                // the proc searches for.
                parameter.Name = "@ImageAnalysisWizard_SegmentationFill";
                parameter.Value = false;
                parameter.MustExecute = true;
                parameters.Add(parameter);
            }
            {
                // separate
                AnalysisParameterSeparate parameter = new AnalysisParameterSeparate(ParameterSeparate);
                // Separation starts with a Count of 3, which the proc passes to the separation
                // call as SeparateSize.
                parameter.Count = 3;
                parameters.Add(parameter);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="isColor">
        ///   The is color.
        /// </param>
        /// <returns>
        /// </returns>
        public override SegmenterClassProcBase GetSegmenterClassProc(RegionClass rc, bool isColor)
        {
            SegmenterClassProc scp = new SegmenterClassProc(rc, this);
            // InitializeParameters must run before the proc is returned; it both fills the proc's
            // settings and sets BorderSize on this segmenter, so the last class prepared decides
            // the border.
            this.BorderSize = scp.InitializeParameters(isColor);
            return scp;
        }

        /// <summary>
        /// </summary>
        /// <param name="scp1">
        ///   The scp1.
        /// </param>
        /// <param name="subimage">
        ///   The image.
        /// </param>
        /// <param name="analyzerData">
        ///   The analyzer data.
        /// </param>
        /// <param name="functions">
        ///   The functions.
        /// </param>
        /// <param name="regionsCollection">
        ///   The regions collection.
        /// </param>
        public override void Segment(SegmenterClassProcBase scp1, ImageAccessor subimage, Analyzer2dData analyzerData, Analyzer2dFunctions functions, bool interactive, int validBitsPerPixel, Regions2dCollection regionsCollection, RegionClass regionClassObsolete, int borderSize, int particleSize, SegmentReturnPara segmentReturnPara)
        {
            // Segment works through these steps in order: register the output regions, prepare the
            // images, inflate by particleSize, smooth, sharpen or convert to HLS, threshold into
            // regions, optionally separate, classify, then deflate.
            ImageAnalysisSetting ias = analyzerData.ImageAnalysisSetting;
            if (ias == null)
                return;
            // Only procs made by GetSegmenterClassProc of this class carry the needed settings;
            // any other proc type is ignored.
            SegmenterClassProc scp = scp1 as SegmenterClassProc;
            if (scp == null)
            {
                return;
            }

            RegionClass rc = scp.RegionClass;
            // The regions container is created and added to regionsCollection before any of the
            // early returns below, so a skipped class still contributes an empty entry.
            Regions2d regions = analyzerData.AddRegions(rc.Name, rc.ID);
            regions.ImageAnalysisSetting = ias;
            regionsCollection.Add(regions);

            // Bei interaktiver Analyse oder bei einer automatischer Analyseschritt
            if (!interactive && !ias.AnalysisStepCollection.ExistAutomaticSegmentationStep)  
                return;

            // MaskRegion
            if (rc.IgnoreRegions)
            {
                return;
            }

            // Falls keine Bildkanaele ausgewaehlt sind, werden auch kein Analysen generiert
            if (!rc.HasImageChannel)
                return;

            // Falls nachtraeglich ein parameter aktiviert wird, der nicht von rc unterstützt wird
            if (rc.Parameters == null || rc.Parameters.Name != SegmenterClassKey)
                return;

            Functions2dImageToImage ii = functions.FunctionsImageToImage;
            Functions2dImageToRegions ir = functions.FunctionsImageToRegions;
            Functions2dRegionsToRegions rr = functions.FunctionsRegionsToRegions;
            Functions2dRegionsToImage ri = functions.FunctionsRegionsToImage;

            RegionClass rcSelected = ias.SelectedRegionClass;
            MeasureFrame measureFrame = ias.MeasureFrame;

            // Intermediate smoothed and sharpened images use the component pixel type of the
            // source, so for color input each one is a single channel of the same depth.
            PixelType ptBeforeSmooth = PixelHelper.GetComponentPixelType(subimage.PixelType);
            bool isColor = PixelHelper.GetIsColor(subimage.PixelType);
            // The channel image name is built from the class's ImageChannelName, so each region
            // class gets its own source image entry in analyzerData.
            string channelName = "$Channel$" + rc.ImageChannelName;
            
            // These two bit images are only created when separation is on; the separation block at
            // the end relies on MustSeparate to know they exist.
            Image2d imageSeparation = null;
            Image2d imageSecondary = null;

            // Color
            if (isColor)
            {
                // AddImages returns three component images, which are taken here in reverse order
                // as the main, H and S inputs.
                Image2d[] ims = analyzerData.AddImages(channelName, subimage);
                Image2d imSrcColor = ims[2];
                Image2d imSrcColorHH = ims[1];
                Image2d imSrcColorS = ims[0];
                Image2d imSourceColor = imSrcColor;
                Image2d imSourceColorH = imSrcColorHH;
                Image2d imSourceColorS = imSrcColorS;
                // Without smoothing the source variables point at the raw components, so later
                // steps read the originals directly.
                if (scp.MustSmooth)
                {
                    imSourceColor = analyzerData.AddImage(imSrcColor.Name + "Smooth", ptBeforeSmooth);
                    imSourceColorH = analyzerData.AddImage(imSrcColorHH.Name + "Smooth", ptBeforeSmooth);
                    imSourceColorS = analyzerData.AddImage(imSrcColorS.Name + "Smooth", ptBeforeSmooth);
                }

                Image2d imOutColor = imSourceColor;
                Image2d imOutColorH = imSourceColorH;
                Image2d imOutColorS = imSourceColorS;
                // Output images are only allocated when sharpening or HLS conversion writes new
                // data; otherwise thresholding reads the source images themselves.
                if (scp.MustEdge || scp.ThresholdHistogramParameter.IsHLS)
                {
                    imOutColor = analyzerData.AddImage(imSourceColor.Name + "EdgeOrHLS", ptBeforeSmooth);
                    imOutColorH = analyzerData.AddImage(imSourceColorH.Name + "EdgeOrHLS", ptBeforeSmooth);
                    imOutColorS = analyzerData.AddImage(imSourceColorS.Name + "EdgeOrHLS", ptBeforeSmooth);
                }

                // In interactive mode only the selected region class reports its output image
                // names back to the caller.
                if (interactive && rcSelected != null && rc.ID == rcSelected.ID)
                {
                    segmentReturnPara.SetImageNames(imOutColor.Name, imOutColorH.Name, imOutColorS.Name);
                }

                if (scp.MustSeparate)
                {
                    imageSeparation = analyzerData.AddImage("ImageSeparate", PixelType.Bit);
                    imageSecondary = analyzerData.AddImage("ImageSeparate2", PixelType.Bit);
                }

                // inflate image
                analyzerData.Images.InflateImages(particleSize);

                // Source Type
                switch (scp.RegionClass.SegmentSourceType)
                {
                    // Only segmentation from the image itself is supported; palette background and
                    // unknown source types end the run here, after the regions and images have
                    // already been added.
                    case SegmentSourceTypes.ImageChannel:
                        break;
                    case SegmentSourceTypes.PaletteBackground:
                        // There is no image for this mode
                        analyzerData.Images.DeflateImages(particleSize);
                        return;
                    default:
                        analyzerData.Images.DeflateImages(particleSize);
                        return;
                }

                // Each of the three components is smoothed separately with the same settings.
                if (scp.MustSmooth)
                {
                    Smooth(ii, imSrcColor, imSourceColor, scp);
                    Smooth(ii, imSrcColorHH, imSourceColorH, scp);
                    Smooth(ii, imSrcColorS, imSourceColorS, scp);
                }

                if (scp.MustEdge)
                {
                    Edge(ii, imSourceColor, imOutColor, scp);
                    Edge(ii, imSourceColorH, imOutColorH, scp);
                    Edge(ii, imSourceColorS, imOutColorS, scp);
                    // When sharpening is on, HLS conversion works in place on the sharpened
                    // images; otherwise the six-image overload reads the sources and writes the
                    // outputs.
                    if (scp.ThresholdHistogramParameter.IsHLS)
                    {
                        ii.ConvertRGB2HLS(imOutColor, imOutColorH, imOutColorS, validBitsPerPixel);
                    }
                }
                else if (scp.ThresholdHistogramParameter.IsHLS)
                {
                    ii.ConvertRGB2HLS(imSourceColor, imSourceColorH, imSourceColorS, imOutColor, imOutColorH, imOutColorS, validBitsPerPixel);
                }

                // The histogram is computed only after the images are final, so that it describes
                // the same data the thresholds will be applied to.
                if (interactive && rcSelected != null && rc.ID == rcSelected.ID)
                {
                    ThresholdHistogramParameter.SetHistogram(analyzerData, subimage.PixelType, rcSelected.Parameters[ParameterThresholdHistogram] as AnalysisParameterThresholdHistogram, segmentReturnPara);
                }

                // If the threshold settings are not valid, no regions are traced and the regions
                // added earlier stay empty.
                if (!scp.ThresholdHistogramParameter.IsSegmentationValid)
                {
                    analyzerData.Images.DeflateImages(particleSize);
                    return;
                }

                double lowerThreshold;
                double autoThreshold;
                double upperThreshold;
                double standardDeviation;
                double averageValue;
                double histogramMinimum;
                // The color overload also returns auto threshold, spread, average and histogram
                // minimum, and all of them go to SplitBinary; the last argument tells
                // GetThresholds whether this is the selected class.
                segmentReturnPara.Thresholds = scp.ThresholdHistogramParameter.GetThresholds(imOutColor, imOutColorH, imOutColorS, out lowerThreshold, out autoThreshold, out upperThreshold, out standardDeviation, out averageValue, out histogramMinimum, rcSelected != null && rc.ID == rcSelected.ID);
                MeasureFrame mf = measureFrame;
                // When separation follows, the first trace runs without the measure frame; the
                // frame is applied only in the final split after separation.
                if (scp.MustSeparate) mf = null;
                // The regions are traced from the three output images, with the lower and upper
                // thresholds, removing areas smaller than MinArea and filling holes when
                // TraceImageMode requests it.
                ir.SplitBinary(imOutColor, imOutColorH, imOutColorS, regions, lowerThreshold, upperThreshold, averageValue, autoThreshold, standardDeviation, histogramMinimum, TraceImageThresholdMode.Default, scp.MinArea, true, scp.TraceImageMode, mf);
            }
            else
            {
                // Gray
                Image2d imSrc = analyzerData.AddImage(channelName, subimage, ImageComponent.Gray);
                // The gray branch follows the same steps as the color branch, but on the single
                // first component and without HLS conversion.
                Image2d imSource = imSrc;
                if (scp.MustSmooth)
                {
                    imSource = analyzerData.AddImage(channelName + "Smooth", ptBeforeSmooth);
                }

                // With neither smoothing nor sharpening, imOut is the raw channel image and
                // thresholding reads it directly.
                Image2d imOut = imSource;
                if (scp.MustEdge)
                {
                    imOut = analyzerData.AddImage(channelName + "Edge", ptBeforeSmooth);
                }

                if (interactive && rcSelected != null && rc.ID == rcSelected.ID)
                {
                    segmentReturnPara.SetImageName(imOut.Name);
                }

                if (scp.MustSeparate)
                {
                    imageSeparation = analyzerData.AddImage("ImageSeparate", PixelType.Bit);
                    imageSecondary = analyzerData.AddImage("ImageSeparate2", PixelType.Bit);
                }

                // inflate image
                analyzerData.Images.InflateImages(particleSize);

                // Source Type
                switch (scp.RegionClass.SegmentSourceType)
                {
                    case SegmentSourceTypes.ImageChannel:
                        break;
                    case SegmentSourceTypes.PaletteBackground:
                        // There is no image for this mode
                        analyzerData.Images.DeflateImages(particleSize);
                        return;
                    default:
                        analyzerData.Images.DeflateImages(particleSize);
                        return;
                }

                if (scp.MustSmooth)
                {
                    Smooth(ii, imSrc, imSource, scp);
                }

                if (scp.MustEdge)
                {
                    Edge(ii, imSource, imOut, scp);
                }

                if (interactive && rcSelected != null && rc.ID == rcSelected.ID)
                {
                    ThresholdHistogramParameter.SetHistogram(analyzerData, subimage.PixelType, rcSelected.Parameters[ParameterThresholdHistogram] as AnalysisParameterThresholdHistogram, segmentReturnPara);
                }

                if (!scp.ThresholdHistogramParameter.IsSegmentationValid)
                {
                    analyzerData.Images.DeflateImages(particleSize);
                    return;
                }

                double lowerThreshold;
                double upperThreshold;
                // The gray overload returns only the lower and upper thresholds.
                segmentReturnPara.Thresholds = scp.ThresholdHistogramParameter.GetThresholds(imOut, out lowerThreshold, out upperThreshold, rcSelected != null && rc.ID == rcSelected.ID);

                if (rc.IgnoreRegions && !interactive)
                {
                    Image2d imageMask = analyzerData.AddImage("RegionsMaskImage", PixelType.Bit);
                    Image2d imageFrame = analyzerData.AddImage("RegionsFrameImage", PixelType.Bit);

                    ri.LabelRegions(measureFrame.Regions, imageFrame, 255);

                    ii.Threshold(imOut, imageMask, lowerThreshold, upperThreshold, true, false);
                }
                else
                {
                    MeasureFrame mf = measureFrame;
                    // As in the color branch, the measure frame is left out here when separation
                    // will produce the final regions.
                    if (scp.MustSeparate) mf = null;
                    ir.SplitBinary(imOut, regions, lowerThreshold, upperThreshold, TraceImageThresholdMode.Default, scp.MinArea, true, scp.TraceImageMode, mf);
                }
            }

            // Separation redraws the traced regions as a bit image, splits touching particles on
            // it, then traces the result back into the same regions object.
            if (scp.MustSeparate)
            {
                // preprocessing for separation
                ii.Fill(imageSeparation, 0);
                // The bit image is cleared first so that only the current regions are set to 255;
                // this matters because analyzerData may return an image that already holds data.
                ri.LabelRegions(regions, imageSeparation, 255);
                // Separation reads imageSeparation and writes imageSecondary, using the chosen
                // mode with SeparateSize.
                ii.Separation(imageSeparation, imageSecondary, scp.SeparateType, scp.SeparateSize);

                // Watershed preprocessing remove fine boundaries
                Image2d imageForSplit;
                // After watershed separation, one erosion step with a cross element removes the
                // thin boundary lines, and the result is written back into imageSeparation, which
                // is free again.
                if (scp.SeparateType == SeparationModes.Watersheds)
                {
                    ii.ErodeBinary(imageSecondary, imageSeparation, StructureElementTypes.Cross, 1);
                    imageForSplit = imageSeparation;
                }
                else
                {
                    imageForSplit = imageSecondary;
                }
                // Thresholding at exactly 255 keeps only the set pixels; this time the measure
                // frame is applied, together with MinArea and the fill mode.
                ir.SplitBinary(imageForSplit, regions, 255, 255, TraceImageThresholdMode.Default, scp.MinArea, true, scp.TraceImageMode, measureFrame);
            }

            // Classification runs on every path that reaches this point, whether or not separation
            // was done.
            Regions2dOperations.Classify(regions, regions.ID);

            // Reverses the InflateImages call that used the same particleSize.
            analyzerData.Images.DeflateImages(particleSize);
        }

        /// <summary>
        /// Applies the smoothing chosen in SmoothType from imin into imout; for any other
        /// SmoothType the output image is left untouched.
        /// </summary>
        private static void Smooth(Functions2dImageToImage ii, Image2d imin, Image2d imout, SegmenterClassProc para)
        {
            bool isIpp = true;
            switch (para.SmoothType)
            {
                case "Lowpass":

                    if (isIpp)
                    {
                        // Lowpass kernels larger than 5 go to Lowpass and kernels up to 5 go to
                        // LowpassIpp, e.g. the default size 3 uses LowpassIpp.
                        if (para.SmoothSize > 5)
                        {
                            ii.Lowpass(imin, imout, para.SmoothSize, 1);
                        }
                        else
                        {
                            ii.LowpassIpp(imin, imout, para.SmoothSize, 1);
                        }

                    }
                    else
                    {
                        ii.Lowpass(imin, imout, para.SmoothSize, 1);
                    }

                    break;
                case "Gauss":
                    // Gauss uses only the sigma; the kernel size is not passed.
                    ii.Gauss(imin, imout, para.SmoothSigma);

                    break;
                case "Median":

                    // Median takes its kernel size from SmoothSize, which InitializeParameters
                    // filled from MedianKernelSize.
                    if (isIpp)
                    {
                        ii.MedianIpp(imin, imout, para.SmoothSize);
                    }
                    else
                    {
                        ii.Median(imin, imout, para.SmoothSize);
                    }
                    break;
            }
        }

        /// <summary>
        /// Applies the sharpening chosen in EdgerType from imin into imout, using the Delineate
        /// threshold and size or the unsharp radius and strength; for any other type imout is left
        /// as it was.
        /// </summary>
        private static void Edge(Functions2dImageToImage ii, Image2d imin, Image2d imout, SegmenterClassProc para)
        {
            switch (para.EdgerType)
            {
                case "Delineate":
                    ii.Delineate(imin, imout, para.DelineateThreshold, para.DelineateSize);
                    break;
                case "UnsharpMasking":
                    ii.UnsharpMasking(imin, imout, para.UnsharpRadius, para.UnsharpStrength);
                    break;
            }
        }

        #endregion
    }
}
