/*
 * Detects tissue regions, slide markers or block outlines in a prescan overview image and turns
 * them into polygon annotation layers on that image. ProcessPreScannedImage drives a run: it can
 * shade-correct the image, finds the brightest histogram peak to set HighLevelSample, picks one of
 * three extraction paths, and hands the resulting list of region collections to DrawRegions, which
 * makes one layer per collection and shows only the last. The settings, the analyzer data holding
 * named working images and regions, the step counter and the log buffer are all static. Every
 * instance therefore shares them, and constructing a new instance replaces the settings for the
 * others. Each extraction method calls InitApl first so the shared analyzer is sized to the
 * current image before working images are registered in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.Apl;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Document;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Processing class
    /// </summary>
    public class TissueDetectionProcessing
    {
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(TissueDetectionProcessing));
        /// <summary>
        /// Static, so every instance shares it. Each constructor replaces it, and static helpers
        /// such as GetMinRegionSize read whichever settings the last-constructed instance
        /// installed. Every ProcessPreScannedImage run overwrites its HighLevelSample.
        /// </summary>
        private static PreScanSetting preScanSettings;

        /// <summary>
        /// Shared store of named working images and regions. InitApl resizes it to the image being
        /// analysed, and the extraction methods register their intermediate images here under fixed
        /// names that several methods reuse.
        /// </summary>
        private static readonly Analyzer2dData Analyzer2DData = new Analyzer2dData();
        private static readonly Analyzer2dFunctions Functions = new Analyzer2dFunctions(Analyzer2DData);

        /// <summary>
        /// These are instance fields, but they refer to function sets of the same static Functions
        /// object as the static fields below.
        /// </summary>
        private readonly Functions2dRegionsToImage functionsR2I = Functions.FunctionsRegionsToImage;
        private readonly Functions2dImageToImage functionsI2I = Functions.FunctionsImageToImage;
        private static readonly Functions2dImageToRegions FunctionsI2R = Functions.FunctionsImageToRegions;
        private static readonly Functions2dRegionsToRegions FunctionsR2R = Functions.FunctionsRegionsToRegions;

        /// <summary>
        /// SplitStep uses this step number to name and number its output collections; the
        /// extraction code sets it before each filtering stage.
        /// </summary>
        private static int analysisStep;
        private string settingsFileName;
        private bool isSlideMarked;
        private bool isRacPrescan;

        /// <summary>
        /// Collects the SplitStep summaries for one run. Only ProcessPreScannedImage creates it, so
        /// SplitStep needs that method to have started a run; before that this is null.
        /// </summary>
        private static StringBuilder logEntry;

        /// <summary>
        /// Method DrawRegions
        /// </summary>
        /// <param name="colRegions">the regions collection of regions2d</param>
        /// <param name="orgImageDoc">the native image document</param>
        /// <returns>the image document with annotation</returns>
        public ImageDocument DrawRegions(IList<Regions2d> colRegions, ImageDocument orgImageDoc)
        {
            Log.Debug("TissueDetectionProcessing: DrawRegions");
            // Removes every existing layer first, so the result holds exactly one layer per entry
            // of colRegions, in list order.
            orgImageDoc.Metadata.Layers.Clear();
            for (int i = 0; i < colRegions.Count; i++)
            {
                Regions2d myRegions = colRegions[i];
                // The brush follows the collection's ID, not its position in the list.
                SolidColorBrush brush = ColorBrush(myRegions.ID);
                var regLayer = CreateAnnotationLayer(myRegions, brush);

                // Only the last collection is shown and renamed, which is why every extraction
                // path puts its final result at the end of the list. Earlier entries, which are
                // rejected or placeholder collections, stay as hidden layers.
                if (i == colRegions.Count - 1)  // the last Layer
                {
                    regLayer.Name = "Annotation";
                    regLayer.Usage = "Annotation";
                    regLayer.Visibility = Visibility.Visible;
                }
                else
                    regLayer.Visibility = Visibility.Hidden;

                orgImageDoc.Metadata.Layers.Add(regLayer);
            }
            return orgImageDoc;
        }

        /// <summary>
        /// Method ShadeCorrection, create shade corrected from acquired and shading definition image
        /// </summary>
        public ImageDocument ShadeCorrection(ImageDocument acquiredImage, ImageDocument shadingDef,
                                             ShadingCorrectionMode mode, uint offset, bool auto)
        {
            ImageDocument outputDoc = new ImageDocument();

            ShadingCorrection shadingCorrection = new ShadingCorrection()
                { Input = acquiredImage, Input2 = shadingDef, Mode = mode, Auto = auto, Offset = offset, Output = outputDoc };

            // Failures are logged and swallowed, so on error the caller still receives outputDoc,
            // which may then hold no usable image.
            try
            {
                shadingCorrection.Execute();
                if (shadingCorrection.LastError != null)
                    Log.ErrorFormat("TissueDetectionProcessing(): Exception during shadingCorrection.Execute(): {0}",
                                    shadingCorrection.LastError);

                // Turns a faulted operation into an exception, so the catch below logs that case
                // as well.
                ProcessingExceptionHelper.ThrowIfFaulted(this, shadingCorrection);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("TissueDetectionProcessing(): Exception during creation of shading image: {0}", ex);
            }
            return outputDoc;
        }

        /// <summary>
        /// Method DrawContours
        /// </summary>
        internal static ImageDocument DrawContours(ImageDocument binaryImageDoc, ImageDocument orgImageDoc)
        {
            // The default overlay colour is teal, RGB 0, 128, 128.
            return DrawContours(binaryImageDoc, orgImageDoc, new SolidColorBrush(Color.FromRgb(0, 128, 128)));
        }

        /// <summary>
        /// Method DrawContours
        /// </summary>
        internal static ImageDocument DrawContours(ImageDocument binaryImageDoc, ImageDocument orgImageDoc, SolidColorBrush colBrush)
        {
            Log.Debug("TissueDetectionProcessing: DrawContours");
            var binLayer = CreateAnnotationLayer(binaryImageDoc, colBrush);
            // Takes the document's segmentation layer and empties it, so each call replaces
            // earlier contours instead of adding to them.
            var ovlLayer = orgImageDoc.Metadata.Layers.EnsureLayer(GraphicLayerUsage.Segmentation);
            ovlLayer.Elements.Clear();
            foreach (GraphicElement elem in binLayer.Elements)
            {
                elem.Stroke = colBrush;
                ovlLayer.Elements.Add(elem);
            }
            // Notifies listeners, because the layer elements were changed in place.
            orgImageDoc.RaiseDataChanged();
            return orgImageDoc;
        }

        /// <summary>
        /// Maps a collection ID to its layer colour: 0 black, 1 blue, 2 red, 3 green, 4 turquoise,
        /// and 5 or more yellow. A negative ID reaches the array index and throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static SolidColorBrush ColorBrush(int layerId)
        {
            SolidColorBrush[] brush = { Brushes.Black, Brushes.Blue, Brushes.Red, Brushes.Green, Brushes.Turquoise };
            if (layerId >= brush.Length)
                return Brushes.Yellow;
            else
                return brush[layerId];
        }

        /// <summary>
        /// Method CreateAnnotationLayer
        /// </summary>
        private static GraphicLayer CreateAnnotationLayer(ImageDocument inpImageDoc, SolidColorBrush brush)
        {
            Log.Debug("TissueDetectionProcessing: CreateAnnotationLayer in input image");
            // Only the first 2D plane of the document is used. It is registered in the shared
            // analyzer as workImage, and its white areas are split into regions.
            ImageAccessor accInpImage = GetImageAccessorFrom(inpImageDoc, 0);
            Image2d inpImg2D = Analyzer2DData.AddImage("workImage", accInpImage);
            Regions2d resultRegions = new Regions2d("workRegions", 0);
            FunctionsI2R.SplitBinary(inpImg2D, resultRegions);


            return CreateAnnotationLayer(resultRegions, brush);
        }

        /// <summary>
        /// Method CreateAnnotationLayer
        /// </summary>
        private static GraphicLayer CreateAnnotationLayer(Regions2d myRegions, SolidColorBrush brush)
        {
            Log.Debug("TissueDetectionProcessing: CreateAnnotationLayer from regions collection");
            GraphicLayer annoLayer = new GraphicLayer
            {
                Name = myRegions.Name,
                Usage = myRegions.Name,
                Visibility = Visibility.Visible
            };

            // The accuracy passed to the regions depends on their count: 1 to 10 regions use 4, 11
            // to 20 use 2, and more than 20 use 1. For example, 15 regions give accuracy 2.
            int accuracy = 4;

            // limit accuracy depending on the overall region count
            if (myRegions.Count > 10)
                accuracy = 2;
            if (myRegions.Count > 20)
                accuracy = 1;

            myRegions.SetPolygonAccuracy(accuracy);

            for (int i = 0; i < myRegions.Count; i++)
            {
                PolygonGraphics poly = new PolygonGraphics();

                // Regions whose crack count is at most the accuracy value are drawn from their
                // outer coordinate points instead of the polygon. With accuracy 2, a region of 2
                // cracks uses the points and one of 3 uses the polygon.
                if (myRegions[i].CrackCount <= accuracy) // use the internal points
                {
                    poly.Points = new ObservablePointCollection(myRegions[i].GetOuterCoordinatePoints());
                }
                else
                {
                    poly.Points = new ObservablePointCollection(myRegions[i].GetPolygon());
                }

                poly.IsAnnotationVisible = true;
                poly.StrokeThickness = 2;
                poly.Stroke = brush;
                poly.StrokeZoomWithImage = false;
                annoLayer.Elements.Add(poly);
            }

            return annoLayer;
        }

        /// <summary>
        /// Fills holes of up to maxHoleSize pixels. The mask is inverted so holes become objects,
        /// Scrap removes objects in the 0 to maxHoleSize range, and inverting again turns those
        /// holes into foreground. The result is both returned and written to outImage, and callers
        /// use it either way.
        /// </summary>
        private Image2d FillSmallHoles(Image2d inpImage, out Image2d outImage, int maxHoleSize)
        {
            outImage = functionsI2I.NotIpp(inpImage);
            functionsI2I.Scrap(outImage, outImage, 0, maxHoleSize, false);
            outImage = functionsI2I.NotIpp(outImage);

            return outImage;
        }

        /// <summary>
        /// The t issue detection processing settings
        /// </summary>
        public TissueDetectionProcessing()
        {
            // Replaces the shared static settings for all instances with defaults. The
            // SettingsFileName setter below then loads the template file over them if that file
            // exists.
            preScanSettings = new PreScanSetting();

            string templateDir = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData),
                ScanProfileCollection.TemplateSubFolder);
            SettingsFileName = Path.Combine(templateDir, preScanSettings.SettingsFileName);
        }

        /// <summary>
        /// The t issue detection processing settings
        /// </summary>
        public TissueDetectionProcessing(PreScanSetting settings)
        {
            // Stores a clone rather than the caller's object, and the clone becomes the shared
            // static settings. SettingsFileName stays null on this path.
            preScanSettings = (PreScanSetting)settings.Clone();
        }

        /// <summary>
        /// Gets or sets result regions collection
        /// </summary>
        public List<Regions2d> ResultRegions { get; set; }

        /// <summary>
        /// Gets or sets the shade corrected image.
        /// </summary>
        public ImageDocument ShadeCorrectedImage { get; set; }

        /// <summary>
        /// Gets or sets the name of the settings file.
        /// </summary>
        /// <value>The name of the settings file.</value>
        public string SettingsFileName
        {
            get { return settingsFileName; }
            set
            {
                settingsFileName = value;
                // A missing file is ignored and the current settings stay in force; an existing
                // file overwrites them.
                if (File.Exists(settingsFileName))
                {
                    preScanSettings.LoadFromXmlFile(settingsFileName);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [isSlideMarked] is true (marked) or false (not marked).
        /// </summary>
        public bool IsSlideMarked
        {
            get { return isSlideMarked; }
            set { isSlideMarked = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic] high levels.
        /// </summary>
        /// <value><c>true</c> if [automatic]; otherwise, <c>false</c>.</value>
        public bool IsAutomatic
        {
            // Reads and writes the shared settings, so the choice affects every instance. It
            // decides whether tissue thresholds use the measured HighLevelSample or the fixed
            // MinGreyLevelGlass.
            get { return preScanSettings.AutomaticHighLevelSample; }
            set { preScanSettings.AutomaticHighLevelSample = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [isRAC-Prescan] is RAC-Prescan True/False.
        /// </summary>
        /// <returns>True for RAC blocks, false for a normal slide prescan.</returns>
        public bool IsRACPrescan
        {
            get { return isRacPrescan; }
            set { isRacPrescan = value; }
        }

        /// <summary>
        /// Holds the value computed by the last ProcessPreScannedImage run, which is the peak
        /// position minus OverThePeakFactor times the peak width. Before any run it holds whatever
        /// the settings contained.
        /// </summary>
        public int HighLevelSample
        {
            get { return preScanSettings.HighLevelSample; }
        }


        /// <summary>
        /// Method ProcessPreScannedImage to compute the detected tissue regions
        /// </summary>
        public ImageDocument ProcessPreScannedImage(ImageDocument acquiredImage, ImageDocument shadingDef)
        {
            // Puts tissue settings into log
            preScanSettings.LogData();
            // Without a shading definition the acquired document itself is processed, so its
            // layers are cleared and redrawn below.
            ShadeCorrectedImage = acquiredImage;
            // A new log buffer is created per run. SplitStep appends to it during extraction, and
            // it is written to the log at the end.
            logEntry = new StringBuilder();
            if (shadingDef != null)
            {
                // Uses flat mode with zero offset and no automatic adjustment. If correction
                // fails, the document returned from ShadeCorrection's error path is used.
                ShadeCorrectedImage = ShadeCorrection(acquiredImage, shadingDef, ShadingCorrectionMode.Multiplicative, 0, false);
                logEntry.AppendFormat(
                    "TissueDetectionProcessing called with shading information: Marker {0}; RAC-Prescan {1} \n",
                    IsSlideMarked, IsRACPrescan);
            }
            else
                logEntry.AppendFormat(
                    "TissueDetectionProcessing called without shading information: Marker {0}; RAC-Prescan {1} \n",
                    IsSlideMarked, IsRACPrescan);

            List<Regions2d> colRegions = new List<Regions2d>();
            colRegions.Clear();

            analysisStep = 1;
            var resultImage = ShadeCorrectedImage;
            // Clears the layers of the processed image; DrawRegions clears them again before
            // drawing.
            resultImage.Metadata.Layers.Clear();

            //  detection of high level
            int highLevelSamplePosition;
            int highLevelWidth;
            ReportPeakPosAndSize(ShadeCorrectedImage, out highLevelSamplePosition, out highLevelWidth);
            // The bright-level threshold sits below the peak by OverThePeakFactor peak widths. A
            // peak at 220 with width 8 and factor 1.5 gives 220 - 12 = 208. In automatic mode this
            // value becomes the bright bound of the tissue threshold in the marker and normal
            // paths.
            preScanSettings.HighLevelSample = highLevelSamplePosition -
                                              Convert.ToInt32(preScanSettings.OverThePeakFactor * highLevelWidth);

            if (IsSlideMarked)
            {
                // Three placeholder entries keep the marker result at index 3. All three are the
                // same empty collection, so the ID set last, 2, applies to each of them.
                Regions2d blackReg = new Regions2d("markerRegs", 101);

                for (int i = 0; i < 3; i++)
                {
                    colRegions.Add(blackReg);
                    colRegions[i].ID = i;
                }

                // Reassigning blackReg leaves the placeholder entries already in the list
                // untouched. The marker collection takes ID 3 from its list position.
                blackReg = ExtractSampleMarkers(ShadeCorrectedImage);
                colRegions.Add(blackReg);
                colRegions[colRegions.Count - 1].ID = colRegions.Count - 1;
            }
            else if (IsRACPrescan) // use a special procedure for detection of RAC-scans
            {
                // Same layout as the marker path: one shared empty collection three times, with ID
                // 2, followed by the block result at index 3.
                Regions2d redReg = new Regions2d("markerRegs", 101);

                for (int i = 0; i < 3; i++)
                {
                    colRegions.Add(redReg);
                    colRegions[i].ID = i;
                }
                redReg = ExtractRacRegions(ShadeCorrectedImage);
                colRegions.Add(redReg);
                colRegions[colRegions.Count - 1].ID = colRegions.Count - 1;
            }
            else
            {
                // In the normal path, ExtractSampleRegions clears and fills the list itself and
                // ends it with the accepted tissue regions.
                ExtractSampleRegions(ShadeCorrectedImage, colRegions);
            }

            // DrawRegions works on ShadeCorrectedImage in place, so the returned document is that
            // same object.
            var orgImageDoc = DrawRegions(colRegions, ShadeCorrectedImage);

            // ResultRegions keeps the whole list, including rejected and placeholder collections;
            // the final result is the last entry.
            ResultRegions = colRegions;
            Log.Info(logEntry.ToString());
            logEntry.Clear();
            return orgImageDoc;
        }

        /// <summary>
        /// The algorithm returns the center of the maximum histogram peak, and the width 
        /// at half height of the peak to the right of center.
        /// </summary>
        /// <param name="orgImage">an image document</param>
        /// <param name="peakPosition">out parameter, center of peak</param>
        /// <param name="peakWidth">out parameter, measured width at half height</param>
        public void ReportPeakPosAndSize(ImageDocument orgImage, out int peakPosition, out int peakWidth)
        {
            // Sizes the shared analyzer with a border of 17 for this measurement.
            InitApl(orgImage, 17);
            ImageAccessor accInpImage = GetImageAccessorFrom(orgImage, 0);
            Image2d inpImg2D = Analyzer2DData.AddImage("idRoi2d", accInpImage, ImageComponent.Gray, PixelType.Gray8);

            Measure2dIntensity measureIntensity = new Measure2dIntensity(inpImg2D); //constructor 2D
            Region2d regionForMeasure = new Region2d();

            // Histogram bins darker than MaxGreyLevelBlack are skipped in the peak search, so a
            // large dark area cannot become the peak.
            int darkestGreyLevel = preScanSettings.MaxGreyLevelBlack;

            // apl cracks out the inner rectangle from the image analysis - make sure it contains the whole sample
            int left = preScanSettings.BorderLeft;
            int top = preScanSettings.BorderTop;
            // The measurement rectangle is the image inset by the four border settings. With a
            // 1000-pixel width and borders of 50 on the left and 30 on the right, it covers x from
            // 50 to 969, a width of 920.
            int width = orgImage.Bounds.SizeX - left - preScanSettings.BorderRight;
            int height = orgImage.Bounds.SizeY - top - preScanSettings.BorderBottom;
            Int32Rect recInput = new Int32Rect(left, top, width, height);
            regionForMeasure.SetRectangle(recInput);
            measureIntensity.Region = regionForMeasure;

            uint[] peakNumbers = measureIntensity.Histogram;
            ulong peakHeight = 0;
            int highLevelSamplePosition = 0;

            // The strict comparison means that among equal highest bins the darkest one wins. If
            // every bin from darkestGreyLevel upward is zero, the position stays 0.
            for (int i = darkestGreyLevel; i < peakNumbers.Length; i++)
            {
                if (peakNumbers[i] > peakHeight)
                {
                    highLevelSamplePosition = i;
                    peakHeight = peakNumbers[i];
                }
            }

            // determine the peak width at half height
            int left_ind = highLevelSamplePosition;
            // Walks outward from the peak while the bins stay above half the peak height. The left
            // walk stops at darkestGreyLevel and the right walk at the last bin, so the width
            // never reaches beyond the searched range.
            while (peakNumbers[left_ind] > peakHeight / 2)
            {
                left_ind = left_ind - 1;
                if (left_ind == darkestGreyLevel)
                    break;
            }

            int right_ind = highLevelSamplePosition;
            while (peakNumbers[right_ind] > peakHeight / 2)
            {
                right_ind = right_ind + 1;
                if (right_ind >= peakNumbers.Length - 1)
                    break;
            }
            peakPosition = highLevelSamplePosition; // center of the peak measured
            // This is half the distance between the two half-height crossings, taken on both sides
            // of the peak. Crossings at 194 and 210 give (210 - 194) / 2 = 8, and integer division
            // truncates odd spans.
            peakWidth = (right_ind - left_ind) / 2; // width at half height
        }

        /// <summary>
        /// Fills colRegions with four collections in this order: regions rejected by the shape and
        /// size test, regions rejected by the border test, regions rejected by the repeated shape
        /// and size test, and the accepted tissue regions grown to their extent. Only the last is
        /// shown by DrawRegions.
        /// </summary>
        public void ExtractSampleRegions(ImageDocument slideImage, List<Regions2d> colRegions)
        {
            Log.Debug("TissueDetectionProcessing: ExtractSampleRegions");
            // When all four borders are zero, the border filter f2 accepts every region.
            var ignoreBounds = preScanSettings.BorderBottom + preScanSettings.BorderTop + preScanSettings.BorderLeft + preScanSettings.BorderRight == 0;
            InitApl(slideImage, 10);

            colRegions.Clear();
            analysisStep = 1;

            // scaleX and scaleY stay 1, so scalingProduct is always 1 and the replacement at the
            // dilation step below always applies.
            double scaleX = 1;
            double scaleY = 1;
            double scalingProduct = Math.Abs(scaleX * scaleY);

            // Minimum region area in pixels, derived from the settings in square millimetres and
            // the image scaling.
            long minRegionSize = GetMinRegionSize(slideImage);

            // detect the sample high levels
            int highLevelSamplePosition;
            int highLevelWidth;
            ReportPeakPosAndSize(slideImage, out highLevelSamplePosition, out highLevelWidth);
            // Upper bound of the air mask, two peak widths above the peak: a peak at 220 with
            // width 8 gives 236.
            int higLimit = highLevelSamplePosition + 2 * highLevelWidth;

            //---------------------------  Analyze the image -------------------------------

            ImageAccessor accImageDoc = GetImageAccessorFrom(slideImage, 0);
            Image2d imageDocRoi2D = Analyzer2DData.AddImage("idRoi2d", accImageDoc, ImageComponent.Gray, PixelType.Gray8);

            // Threshold pixels inside range 0 to  higLimit
            Image2d outAir = Analyzer2DData.AddImage("outAir", PixelType.Gray8);
            const bool INCLUDE_EXCLUDE = true;
            const bool SET_TO_ZERO = true;

            // Builds a binary mask from the 0 to higLimit range, then removes noise objects of up
            // to 500 pixels.
            functionsI2I.Threshold(imageDocRoi2D, outAir, 0, Convert.ToDouble(higLimit), INCLUDE_EXCLUDE, SET_TO_ZERO);
            // remove small noise particles
            functionsI2I.Scrap(outAir, outAir, 0, 500, false);

            // dilate
            if (preScanSettings.AirBorderDilate == 0) // minimum dilate is 1, to ensure sample contact
            {
                // With AirBorderDilate at 0, the air mask is left undilated and only a debug
                // message is written.
                Log.DebugFormat("TissueDetectionProcessing: !! AirBorderDilate = 0 !!");
            }
            else
            {
                functionsI2I.DilateBinary(outAir, outAir, StructureElementTypes.Square, preScanSettings.AirBorderDilate);
            }

            // find local dark areas on the slide

            var darkside = Analyzer2DData.AddImage("darkside", PixelType.Gray8);
            // Builds a mask of pixels from 0 to MaxGreyLevelBlack, removes objects of up to 500
            // pixels from it, and dilates it by 4 so it reaches a little beyond the dark pixels.
            functionsI2I.Threshold(imageDocRoi2D, darkside, 0, Convert.ToDouble(preScanSettings.MaxGreyLevelBlack), INCLUDE_EXCLUDE, false);
            functionsI2I.Scrap(darkside, darkside, 0, 500, false);
            functionsI2I.DilateBinary(darkside, darkside, StructureElementTypes.Square, 4);

            // Threshold pixels inside range LowLevel to HighLevel
            UInt32 lowLevel = preScanSettings.AutomaticHighLevelSample ? (UInt32)preScanSettings.HighLevelSample : (UInt32)preScanSettings.MinGreyLevelGlass;
            // The tissue range runs from MaxGreyLevelBlack up to the bright bound. The variable
            // named highLevel holds the dark limit and is passed in the lower-bound position,
            // matching the argument order of the 0-to-higLimit call above. The bright bound is the
            // measured HighLevelSample in automatic mode, otherwise MinGreyLevelGlass.
            UInt32 highLevel = (UInt32)preScanSettings.MaxGreyLevelBlack;
            Image2d outImage2D = Analyzer2DData.AddImage("outImage2D", PixelType.Gray8);
            functionsI2I.Threshold(imageDocRoi2D, outImage2D, highLevel, lowLevel, INCLUDE_EXCLUDE, false);

            // Merges the air and dark masks so both are handled by the masking step against the
            // tissue mask that follows.
            functionsI2I.Or(darkside, outAir, darkside);
            // snip dark areas
            functionsI2I.NotIpp(darkside);
            functionsI2I.And(outImage2D, darkside, outImage2D);
            // Fills holes of up to 500 pixels inside the tissue mask; objects below the minimum
            // region size are then scrapped.
            FillSmallHoles(outImage2D, out outImage2D, 500);

            // Get rid of holes and noise
            functionsI2I.Scrap(outImage2D, outImage2D, 0, minRegionSize, false);

            // --- select valid regions ---
            Func<Region2d, bool> f1 = (Region2d reg) =>
                {
                    // Shape and size test. A region fails when its height-to-width ratio reaches
                    // MaxElongation or drops to its reciprocal. With MaxElongation 5, a region 100
                    // high and 20 wide (ratio 5) fails, while 100 by 30 (ratio 3.3) passes. A zero
                    // bound width gives an infinite ratio and fails. A passing region also needs
                    // at least minRegionSize pixels.
                    bool con1 = 1.0 * reg.BoundHeight / reg.BoundWidth >= preScanSettings.MaxElongation
                                || reg.BoundHeight * 1.0 / reg.BoundWidth <= 1.0 / preScanSettings.MaxElongation;
                    bool con2 = reg.Area >= minRegionSize;
                    return !con1 && con2;
                };

            Func<Region2d, bool> f2 = (Region2d reg) =>
                {
                    if (ignoreBounds)
                        return true;

                    // Border test: a region passes only if its bounding box lies inside the image
                    // inset by the four border settings.
                    long bottom = slideImage.Bounds.SizeY - preScanSettings.BorderBottom;
                    long right = slideImage.Bounds.SizeX - preScanSettings.BorderRight;
                    bool con1 = reg.BoundLeft >= preScanSettings.BorderLeft && reg.BoundRight <= right;
                    bool con2 = reg.BoundTop >= preScanSettings.BorderTop && reg.BoundBottom <= bottom;
                    return con1 && con2;
                };

            // Accepts every region; it is used for step 2 below.
            Func<Region2d, bool> f3 = (Region2d reg) =>
                {
                    return true;
                };

            Regions2d yesRegions;
            Regions2d yes1Regions = new Regions2d("2yes", 2);
            Regions2d noRegions, noRegions2, yes2Regions, okRegions2;

            // regular regions
            Regions2d allRegions = SelectAllRegions(outImage2D);
            Log.DebugFormat("TissueDetectionProcessing: SelectSampleRegions allRegions contain {0} regions!", allRegions.Count);

            analysisStep = 1;
            // In step 1, regions failing f1 are stored as the first rejected collection.
            SplitStep(allRegions, out yesRegions, out noRegions, f1);
            colRegions.Add(noRegions);
            Log.DebugFormat("TissueDetectionProcessing: SelectSampleRegions yes1Regions contain {0} regions!", yesRegions.Count);

            Log.DebugFormat("TissueDetectionProcessing: SelectSampleRegions yes2Regions contain {0} regions!", yes1Regions.Count);
            analysisStep = 2;
            // Step 2 runs with f3, so yes1Regions receives every region the filter passes.
            // noRegions keeps only the regions SplitStep could not find among them by reference.
            SplitStep(yesRegions, out yes1Regions, out noRegions, f3);

            Image2d idBin2D3 = Analyzer2DData.AddImage("idBin2D3", PixelType.Gray8);
            Image2d idBin2D4 = Analyzer2DData.AddImage("idBin2D4", PixelType.Gray8);

            // Runs only when step 2 left regions in noRegions. The resulting regions are appended
            // to yes1Regions so they go through the border and shape checks that follow.
            if (noRegions.Count > 0)
            {
                Image2d workImage;

                workImage = FillSmallHoles(outImage2D, out workImage, 2000);

                Image2d bubbleMask = functionsI2I.ErodeBinary(workImage, StructureElementTypes.Square, 10);
                bubbleMask = functionsI2I.DilateBinary(bubbleMask, StructureElementTypes.Square, 20);
                bubbleMask.Clear();
                // Draws the step 2 leftover regions into bubbleMask with the value 255.
                functionsR2I.LabelRegions(noRegions, bubbleMask, 255.0);

                idBin2D4 = functionsI2I.Multiply(idBin2D3, bubbleMask, idBin2D4);

                Regions2d okRegions = new Regions2d("okRegions", 0);
                FunctionsI2R.SplitBinary(idBin2D4, okRegions, 1);

                for (int i = 0; i < okRegions.Count; i++)
                {
                    yes1Regions.Append(okRegions[i]);
                }
            }

            // The border check still runs under step number 2; its rejects become the second
            // collection.
            SplitStep(yes1Regions, out yes2Regions, out noRegions2, f2);
            colRegions.Add(noRegions2);

            analysisStep = 3;
            // Step 3 repeats f1 on the regions that passed the border check; its rejects become
            // the third collection.
            SplitStep(yes2Regions, out okRegions2, out noRegions2, f1);
            colRegions.Add(noRegions2);

            analysisStep = 4;
            okRegions2.Name = "yes4Regions";
            Image2d idBin2D5 = Analyzer2DData.AddImage("idBin2D5", PixelType.Gray8);
            Image2d idBin2D6 = Analyzer2DData.AddImage("idBin2D6", PixelType.Gray8);
            Image2d idBin2D7 = Analyzer2DData.AddImage("idBin2D7", PixelType.Gray8);

            // Step 4 regrows the accepted regions. They are labelled, dilated by 20 with a Type6
            // element, and intersected with a fresh threshold from MaxGreyLevelBlack up to
            // MinGreyLevelGlass. This step always uses the glass level as the bright bound, even
            // in automatic mode.
            functionsR2I.LabelRegions(okRegions2, idBin2D5, 255.0, (Region2d reg) => true);

            functionsI2I.DilateBinary(idBin2D5, idBin2D5, StructureElementTypes.Octagon, 20);

            lowLevel = (UInt32)preScanSettings.MinGreyLevelGlass;
            highLevel = (UInt32)preScanSettings.MaxGreyLevelBlack;
            functionsI2I.Threshold(imageDocRoi2D, idBin2D6, highLevel, lowLevel, INCLUDE_EXCLUDE, false);
            functionsI2I.And(idBin2D5, idBin2D6, idBin2D7);
            functionsI2I.Scrap(idBin2D7, idBin2D7, 0, minRegionSize, false);
            // The combined mask refills okRegions2, and the collection is then renamed again.
            FunctionsI2R.SplitBinary(idBin2D7, okRegions2, 1, 65535);
            okRegions2.Name = "yes4Regions";

            // --------------  calculate tissue region extent and store the regions ------------- //
            Image2d idlab1 = Analyzer2DData.AddImage("idlab1");
            idlab1.Clear();

            // apply the dilation to the region extent with correction for unreal scalar values, reason unknown
            if (Math.Abs(scalingProduct - 1) < 1e-10)
                scalingProduct = 26 * 26;
            // With scalingProduct replaced by 26 * 26, its square root is 26, so dilLim =
            // TissueRegionDilation / 26 / 2.5, truncated. A setting of 650 gives 10, and any
            // setting below 65 gives 0, which skips the dilation.
            int dilLim = (int)(preScanSettings.TissueRegionDilation / Math.Sqrt(scalingProduct) / 2.5);
            functionsR2I.LabelRegions(okRegions2, idlab1, 255.0, (Region2d reg) => true);
            if (dilLim > 0)
            {
                functionsI2I.DilateBinary(idlab1, idlab1, StructureElementTypes.Octagon, dilLim);

            }
            else
                Log.DebugFormat("TissueDetectionProcessing: SelectSampleRegions: TissueRegionDilation ignored!!");

            // Dilate the region again to get the proper tissue region extent
            functionsR2I.LabelRegions(okRegions2, idlab1, 255.0, (Region2d reg) => true);
            // The original regions are drawn into the already dilated image, which is then dilated
            // again. The final extent therefore grows by about twice dilLim.
            if (dilLim > 0)
            {
                functionsI2I.DilateBinary(idlab1, idlab1, StructureElementTypes.Octagon, dilLim);
            }
            else
                Log.DebugFormat("TissueDetectionProcessing: SelectSampleRegions: TissueRegionDilation ignored!!");

            // The final extent replaces the content of okRegions2, and the collection is added
            // last, making it the visible Annotation layer.
            FunctionsI2R.SplitBinary(idlab1, okRegions2, 1, 65535);
            colRegions.Add(okRegions2);
            Log.DebugFormat("TissueDetectionProcessing: SelectSampleRegions yes4Regions contain {0} regions!",
                            okRegions2.Count);
        }

        /// <summary>
        /// Splits allRegions by filterCondition. The library filter fills yesRegions, and every
        /// region of allRegions not found in yesRegions by reference equality goes to noRegions.
        /// Both collections are named with the current analysisStep, which is also passed as the
        /// second constructor argument. The nested loop makes the split quadratic in the region
        /// count.
        /// </summary>
        internal static void SplitStep(Regions2d allRegions, out Regions2d yesRegions, out Regions2d noRegions,
                                        Func<Region2d, bool> filterCondition)
        {
            yesRegions = new Regions2d("yes" + analysisStep + "Regions", analysisStep);
            yesRegions.Clear();
            FunctionsR2R.Filter(allRegions, yesRegions, filterCondition);
            noRegions = new Regions2d("no" + analysisStep + "Regions", analysisStep);
            noRegions.Clear();
            for (int k = 0; k < allRegions.Count; k++)
            {
                Region2d reg = allRegions[k];
                bool keep = true;
                for (int i = 0; i < yesRegions.Count; i++)
                {
                    if (reg == yesRegions[i])
                    {
                        keep = false;
                        break;
                    }
                }
                if (keep)
                {
                    noRegions.Add(reg);
                }
            }
            // Requires logEntry to exist, meaning a ProcessPreScannedImage run has already created
            // it.
            logEntry.AppendFormat("SplitStep {0} regions: all: {1},  yes: {2},  no; {3} !\n", analysisStep,
                                  allRegions.Count, yesRegions.Count, noRegions.Count);
        }

        /// <summary>
        /// sets the grey values of the respective fiducials to the replace value, other implications disturb result of ExtractSampleRegions
        /// </summary>
        private void EliminateFiducials(Image2d inpImage2D, int low, int high, int replaceValue)
        {
            // Replaces values strictly above low and up to high. With low 10, high 40 and
            // replaceValue 200, a value of 10 stays, 11 to 40 become 200, and 41 stays.
            Func<int, int> t = (int value) =>
                {
                    if (low < value && value <= high)
                        return replaceValue;
                    else
                        return value;
                };
            functionsI2I.PixelTransform(inpImage2D, t);
        }

        /// <summary>
        /// just to find the rect silhouette of the slide
        /// </summary>
        private Regions2d ExtractRacRegions(ImageDocument slideImage)
        {
            // Computes the local variance over a 7 by 7 window without normalisation, so flat
            // areas give low values and structured areas give high ones.
            ImageDocument resultImageDoc = LocalVariance(slideImage, 7, 7, NormalizeMode.Clip);
            // Sizes the analyzer from the variance image with no border.
            InitApl(resultImageDoc);

            ImageAccessor accInpImage = GetImageAccessorFrom(slideImage, 0);
            Analyzer2DData.AddImage("inpImg2D", accInpImage, ImageComponent.Gray, PixelType.Gray8);

            ImageAccessor accOutImage = GetImageAccessorFrom(resultImageDoc, 0);
            Image2d outImg2D = Analyzer2DData.AddImage("locVar2D", accOutImage, ImageComponent.Gray, PixelType.Gray8);
            Image2d scpImg2D = Analyzer2DData.AddImage("scpImg2D", PixelType.Gray8);
            Image2d filImg2D = Analyzer2DData.AddImage("filImg2D", PixelType.Gray8);
            Image2d outImg2D2 = Analyzer2DData.AddImage("thrImg2D", PixelType.Gray8);
            Image2d sftImg2D = Analyzer2DData.AddImage("sftImg2D", PixelType.Gray8);

            // Marks the 0 to MinGreyLevelGlass range of the variance image, so the glass
            // grey-level setting serves here as a variance limit.
            functionsI2I.Threshold(outImg2D, outImg2D2, 0, (uint)preScanSettings.MinGreyLevelGlass, true, true);
            long minRegionSize = GetMinRegionSize(slideImage);
            // Drops objects below the minimum region size; the returned regions are taken from
            // this scrapped mask.
            functionsI2I.Scrap(outImg2D2, scpImg2D, 0, minRegionSize, false);
            functionsI2I.FillHoles(scpImg2D, filImg2D);
            return SelectAllRegions(scpImg2D);
        }

        private Regions2d ExtractSampleMarkers(ImageDocument slideImage)
        {
            new Regions2d("markedRegs", 101);
            InitApl(slideImage, 10);

            ImageAccessor accInpImage = GetImageAccessorFrom(slideImage, 0);
            Image2d inpImg2D = Analyzer2DData.AddImage("idRoi2d", accInpImage, ImageComponent.Gray, PixelType.Gray8);

            long minRegionSize = GetMinRegionSize(slideImage);

            // Uses the same tissue range as ExtractSampleRegions: from MaxGreyLevelBlack up to
            // HighLevelSample in automatic mode, otherwise up to MinGreyLevelGlass.
            int lowLevel = preScanSettings.AutomaticHighLevelSample ? preScanSettings.HighLevelSample : preScanSettings.MinGreyLevelGlass;
            int highLevel = preScanSettings.MaxGreyLevelBlack; // pixels darker than this level are not tissue

            Image2d outImage2D = Analyzer2DData.AddImage("outImage2D", PixelType.Gray8);
            functionsI2I.Threshold(inpImg2D, outImage2D, highLevel, lowLevel, true, false);

            outImage2D = functionsI2I.Scrap(outImage2D, 0, minRegionSize, false);

            Image2d outImg2DDil = Analyzer2DData.AddImage("Dilated2d", PixelType.Gray8);
            // The mask is dilated by 12 with a Type6 element, the dilated mask is thinned, and the
            // thinned lines are ORed back with the undilated mask.
            functionsI2I.DilateBinary(outImage2D, outImg2DDil, StructureElementTypes.Octagon, 12);

            Image2d outImg2DThi = Analyzer2DData.AddImage("thinned2d", PixelType.Gray8);
            outImg2DThi = functionsI2I.Thinning(outImg2DDil, outImg2DThi, ThinningTypes.ThinningShort, false, 30);

            outImg2DDil = functionsI2I.Or(outImg2DThi, outImage2D, outImg2DDil);

            Image2d outImg2DFil = Analyzer2DData.AddImage("Filled2d", PixelType.Gray8);
            // Fills holes and takes the difference from the unfilled mask, which leaves only the
            // enclosed areas. Areas below the minimum region size are removed, and each remaining
            // area becomes a marker region.
            functionsI2I.FillHoles(outImg2DDil, outImg2DFil);

            Image2d outImg2DHol = Analyzer2DData.AddImage("holes2d", PixelType.Gray8);
            functionsI2I.Subtract(outImg2DDil, outImg2DFil, outImg2DHol, NormalizeModes.Logarithmic);
            outImg2DHol = functionsI2I.Scrap(outImg2DHol, 0, minRegionSize, false);

            // create list of regions within the holes image
            return SelectAllRegions(outImg2DHol);
        }

        /// <summary>
        /// Sizes the shared analyzer from the first plane of imageDoc; borderSize is passed through
        /// and is 0 by default.
        /// </summary>
        internal static void InitApl(ImageDocument imageDoc, int borderSize = 0)
        {
            ImageAccessor accSlideDoc = GetImageAccessorFrom(imageDoc, 0);
            Analyzer2DData.SetImageSize(accSlideDoc, borderSize);
        }

        /// <summary>
        /// Analyzer: labeling of the white (255) areas of binary image, create list of regions within the binary image 
        /// </summary>
        internal static Regions2d SelectAllRegions(Image2d binaryImage)
        {
            // Registered in the shared analyzer under the fixed name allRegions, which every
            // caller shares.
            Regions2d allRegions = Analyzer2DData.AddRegions("allRegions", 0);
            FunctionsI2R.SplitBinary(binaryImage, allRegions);
            Log.DebugFormat("TissueDetectionProcessing: SelectAllRegions originalRegions contain {0} regions!", allRegions.Count);
            return allRegions;
        }

        internal static void AttachImage2D(Image2d image2D, string imgDocName)
        {
        }

        /// <summary>
        /// Splits the document into its 2D planes and returns the one at subIndex; every caller
        /// here uses plane 0.
        /// </summary>
        internal static ImageAccessor GetImageAccessorFrom(ImageDocument imageDoc, int subIndex)
        {
            var acImageDoc2Ds = imageDoc.CreateAccessor().Split2d();
            return acImageDoc2Ds[subIndex];
        }

        /// <summary>
        /// Converts MinRegionSize, given in square millimetres, into a pixel count using the
        /// image's stage scaling.
        /// </summary>
        internal static long GetMinRegionSize(ImageDocument inpImage)
        {
            double minRegionSizeUi = preScanSettings.MinRegionSize;

            // Values above 100 are replaced by 3.
            if (minRegionSizeUi > 100)
            {
                Log.DebugFormat("{0} {1} - 3mm2 assumed", "TissueDetectionProcessing: unreasonable minRegionSize in settings", minRegionSizeUi);
                minRegionSizeUi = 3;
            }

            // Convert the size in square millimeters into pixels
            double scaleX = 26 * 1e-6;
            double scaleY = 26 * 1e-6;
            var desc = inpImage.GetScaling();


            // reasonable limits on the resolution  1 - 1000 um/pix
            if (desc != null)
            {
                // Scaling is in metres per pixel. Values outside 1e-6 to 1e-3, that is 1 to 1000
                // micrometres, fall back to 26e-6 on both axes.
                var scalingX = desc[ImageDimension.X];
                scaleX = scalingX.Value;

                var scalingY = desc[ImageDimension.Y];
                scaleY = scalingY.Value;

                if (scaleX < 1e-6 || scaleY < 1e-6 || scaleX > 1e-3 || scaleY > 1e-3)
                {
                    Log.DebugFormat("{0} {1}: scaleX {2}, scaleY {3} - 26um/pix assumed", "TissueDetectionProcessing: unreasonable scalings in slide",
                      inpImage.Name, scaleX, scaleY);
                    scaleX = 26 * 1e-6;
                    scaleY = 26 * 1e-6;

                }
            }
            else
            {
                Log.DebugFormat("TissueDetectionProcessing: slide {0} has no scaling - 26 um/pixel assumed", inpImage.Name);
                scaleX = 26 * 1e-6;
                scaleY = 26 * 1e-6;
            }

            // Multiplying the pixel area in square metres by 1e6 gives square millimetres: 26e-6 *
            // 26e-6 = 6.76e-10 m², which is 6.76e-4 mm². A 3 mm² minimum therefore becomes 3 /
            // 6.76e-4, about 4438 pixels after rounding.
            double scalingProduct = Math.Abs(scaleX * scaleY); // Area between two scan points
            scalingProduct *= 1E+6;
            // A MinRegionSize of 0 gives 0, so no region counts as too small.
            return Convert.ToInt64(minRegionSizeUi / scalingProduct);
        }

        /// <summary>
        /// local variance on an grey level image document which consists of one 2D image
        /// </summary>
        /// <param name="input">image document with one grey level image page</param>
        internal ImageDocument LocalVariance(ImageDocument input, int kernelSizeX, int kernelSizeY, NormalizeMode normalization)
        {
            // The using block disposes the operation. The output belongs to the caller once
            // returned; it is disposed here only when execution throws, just before the exception
            // is rethrown.
            using (LocalVariance func = new LocalVariance { Input = input })
            {
                ImageDocument output = new ImageDocument();
                try
                {
                    func.Output = output;
                    func.KernelSizeX = kernelSizeX;
                    func.KernelSizeY = kernelSizeY;
                    func.Normalization = normalization;
                    func.Execute();
                    ProcessingExceptionHelper.ThrowIfFaulted(this, func);
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// convert pixel type into a designated pixel type
        /// </summary>
        /// <param name="input">image document with one grey level image page</param>
        /// <param name="pixType">new image type as an argument of the enum type PixelType</param>

        internal ImageDocument ChangePixelType(ImageDocument input, PixelType pixType)
        {
            // Follows the same ownership pattern as LocalVariance: on failure the output is
            // disposed and the exception is rethrown.
            using (ChangePixelType func = new ChangePixelType { Input = input })
            {
                ImageDocument output = new ImageDocument();
                try
                {
                    func.Output = output;
                    func.Execute();
                    ProcessingExceptionHelper.ThrowIfFaulted(this, func);
                    return output;
                }
                catch (Exception)
                {
                    output.Dispose();
                    throw;
                }
            }
        }
    }
}
