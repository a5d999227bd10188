/*
 * Holds the state of one slide during an automated scan and moves the slide's image files through
 * label reading, preview and tissue detection, focus mapping and final bundling. Most methods read
 * AdaptedProfile2Use, so AdaptProfile must have run before them. ProcessSlidePreviewImage fills
 * the prescan stage rectangle that the prescan-based region conversion needs, and
 * ProcessFocusMapExperiment fills the template support points that InitializeFocusMap copies into
 * regions for a fine map. Drawn regions live in WorkElementCollection in preview pixels and become
 * stage-coordinate TileRegions in the private sample holder, either through the tray type's
 * calibration matrix or through a prescan matrix. File paths come from ImageFile, which builds
 * them from Name plus a per-image suffix unless a path was stored, so renaming the slide redirects
 * later paths. Progress is a percentage over the ordered step list from InitializeProgress, plus a
 * fraction for the current step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Utilities;
using Matrix = System.Windows.Media.Matrix;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Represents a single slide on a tray frame together with its processing state,
    /// its label and preview images, its scan regions and its focus map data.
    /// </summary>
    public class SlideItem : BindableObject
    {
        #region Types
        #endregion

        #region Fields

        /// <summary>
        /// Base name for every derived file. An empty value means ImageFile will ask
        /// ScanManager.CreateName for a name on its first call and keep it.
        /// </summary>
        private string name = string.Empty;
        /// <summary>
        /// Current state of the slide. Only the SlideProcessingState setter writes
        /// lastSuccessfulProcessingState, and it records New, Finished or Previewed there.
        /// </summary>
        private SlideState slideProcessingState;
        private SlideState lastSuccessfulProcessingState;
        /// <summary>
        /// Starts as null and becomes the empty string only through Reset or Reset2Previewed.
        /// IsFaulty treats anything other than the empty string as an error.
        /// </summary>
        private string lastError;
        /// <summary>
        /// All four time stamps use the default DateTime to mean "not set". AddSpecialMetaData
        /// subtracts them in pairs, so a pair where both ends are unset adds a zero interval.
        /// </summary>
        private DateTime timeStartPreview = new DateTime();
        /// <summary>
        /// The time stamp at which the preview of the slide was finished
        /// </summary>
        private DateTime timePreviewFinished = new DateTime();
        /// <summary>
        /// The time stamp at which the scan of the clide was started
        /// </summary>
        private DateTime timeStartScan = new DateTime();
        /// <summary>
        /// The time stamp at which the scan of the clide was finished
        /// </summary>
        private DateTime timeScanFinished = new DateTime();
        /// <summary>
        /// Barcode type text and the joined OCR output. Both are written into the label metadata by
        /// AddSpecialMetaData.
        /// </summary>
        private string recognizedBarcodeInformation = string.Empty;
        private string ocrResult = string.Empty;
        /// <summary>
        /// Pixel-to-stage transform for prescan images. It stays identity until
        /// ProcessSlideTissueDetectionData receives prescan bounds, and the coordinate converters
        /// treat identity as "not available".
        /// </summary>
        private Matrix convertionMatrixPrescan2Slide = new Matrix();

        /// <summary>
        /// Overall progress in percent, capped at 100 by its setter and recomputed by
        /// UpdateProgress from the step list.
        /// </summary>
        private int slideProcessingStateValue;
        /// <summary>
        /// Sub-progress inside the current step. Only the ratio of value to max enters
        /// UpdateProgress; the minimum is published for binding but never used in the calculation.
        /// </summary>
        private double slideProcessingSubStateValue;
        private double slideProcessingSubStateMin;
        private double slideProcessingSubStateMax;
        private string slideProcessingSubStateText;
        /// <summary>
        /// Ordered steps of the current run, built by InitializeProgress. indexOfLastStep is the
        /// position reached so far, and UpdateProgress only ever moves it forward.
        /// </summary>
        private List<InternalSlideProcessingState> listOfSteps;
        private int indexOfLastStep;
        /// <summary>
        /// Copied from the profile by InitializeProgress. The two focus-map flags are set only for
        /// fluorescence profiles that do not use RAC for that map, and they make
        /// CalculateSubExperimentProgressInformation count regions instead of images.
        /// </summary>
        private bool isFluorescense;
        private bool isCoarseFluoFocusMap;
        private bool isFineFluoFocusMap;
        private bool isOfflineStitiching;


        /// <summary>
        /// The tray type sets the placeholder bitmap height and selects the calibration matrix used
        /// for every pixel-to-stage conversion. AdaptProfile also tunes the prescan and stage
        /// parameters to it.
        /// </summary>
        private SlideScannerTrayTypes slideOnFrameType;
        private int slideOnFramePos;
        private Int32 frameOnTrayPos;

        private BitmapSource labelImage;
        private BitmapSource previewImage;
        /// <summary>
        /// Thumbnail pixels per image pixel: 160 divided by the longer image side.
        /// </summary>
        private double previewImageScale;
        private GraphicLayerCollection previewGraphicLayerCollection;
        private string shadingRefPreviewFile;
        /// <summary>
        /// Automatic keeps Name empty until a generated name is requested. Other conventions get
        /// "&lt;frame&gt;-&lt;slide&gt;" on Reset.
        /// </summary>
        private NamingConvention naming;
        private bool isSelectedforProcessing;
        /// <summary>
        /// profile2Use is the profile that was chosen. adaptedProfile2Use is this slide's own clone
        /// of it, which AdaptProfile tunes to the tray type and which every processing method
        /// reads.
        /// </summary>
        private ScanProfile profile2Use;
        private ScanProfile adaptedProfile2Use;
        private RelayCommand showDetails;
        /// <summary>
        /// Owns the stage-coordinate scan regions and the focus support points used by tissue
        /// detection, focus mapping and scanning. InitSampleHolder replaces it on Reset.
        /// </summary>
        private SampleHolder sampleHolder;
        private string recognizedBarcode;
        private bool isAdapted;
        /// <summary>
        /// Regions in preview-image pixels. Setting this property also clears the sample holder's
        /// regions, so those must then be rebuilt from it.
        /// </summary>
        private GraphicElementCollection workElementCollection;
        /// <summary>
        /// Stage-coordinate extent of the prescan tiles. ProcessSlidePreviewImage computes it, and
        /// the prescan matrix and the manual-mode redraw scale prescan pixels to stage positions
        /// with it.
        /// </summary>
        private Rect rectanglePrescanStage;
        private SubsetBounds boundsPrescanImage;
        /// <summary>
        /// An empty path means ImageFile derives the path from Name and a suffix. ImageFile itself
        /// stores back only the temporary preview path.
        /// </summary>
        private string labelImageFile = string.Empty;
        private string previewImageFile = string.Empty;
        private string coarseFMImageFile = string.Empty;
        private string fineFMImageFile = string.Empty;
        private string tempPreviewFile = string.Empty;
        private string scanImageFile = string.Empty;
        /// <summary>
        /// Scan regions kept on the item instead of in the sample holder. They are filled when
        /// ProcessSlideTissueDetectionData is asked to save regions temporarily.
        /// </summary>
        private TileRegionCollection tileRegions;
        private InternalSlideProcessingState slideInternalProcesingState;

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(SlideItem));

        #endregion


        #region Constructor

        /// <summary>
        /// The standard constructor of the SlideItem class
        /// </summary>
        public SlideItem(SlideScannerTrayTypes frameType)
        {
            // Must be assigned before CreateRandomBitmap runs, because that method reads
            // SlideOnFrameType to size the placeholder.
            this.slideOnFrameType = frameType;
            this.slideProcessingStateValue = 0;
            // The last success starts as New, while slideProcessingState keeps the enum's default
            // and lastError stays null until the first Reset.
            this.lastSuccessfulProcessingState = SlideState.Slide_New;
            this.isSelectedforProcessing = false;
            // A uniform light-gray placeholder is shown until a real preview thumbnail replaces
            // it.
            this.previewImage = this.CreateRandomBitmap(false);
            this.previewGraphicLayerCollection = null;
            this.InitSampleHolder();
            this.isAdapted = false;
            this.recognizedBarcode = string.Empty;
            this.naming = NamingConvention.Automatic;
            this.ocrResult = string.Empty;
        }

        #endregion


        #region Commands

        /// <summary>
        /// The show details command.
        /// </summary>
        public ICommand ShowDetailsCommand
        {
            get
            {
                if (this.showDetails == null)
                {
                    // Created once on first access, so every binding gets the same command
                    // instance.
                    this.showDetails = new RelayCommand(param => this.ShowDetails());
                }

                return this.showDetails;
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// The show details
        /// </summary>
        private void ShowDetails()
        {
        }

        /// <summary>
        /// Gives the slide a new sample holder whose tile covering follows the stage bounding box,
        /// with a fresh template. Any regions or support points from a previous run are dropped
        /// together with the old holder.
        /// </summary>
        private void InitSampleHolder()
        {
            this.sampleHolder = new SampleHolder();
            this.sampleHolder.TileRegionCoveringMode = TilesCoveringMode.StageBoundingBox;
            SampleHolderTemplate template = new SampleHolderTemplate();
            this.sampleHolder.Template = template;
        }

        /// <summary>
        /// Builds a 96-dpi Bgr32 placeholder 114 pixels wide. It is 52 pixels high for single 25x75
        /// slides and 104 for the 76x52 and 50x50 types; every other type keeps 52. With bRandom
        /// the bytes are random noise, otherwise every pixel has the same gray value.
        /// </summary>
        private BitmapSource CreateRandomBitmap(bool bRandom)
        {
            int width = 114;
            int height = 52;
            switch (this.SlideOnFrameType)
            {
                case SlideScannerTrayTypes._25x75:
                case SlideScannerTrayTypes.OneSlide25x75:
                    height = 52;
                    break;
                case SlideScannerTrayTypes._76x52:
                    height = 104;
                    break;
                case SlideScannerTrayTypes._50x50:
                    height = 104;
                    break;
                case SlideScannerTrayTypes.Undefined:
                    break;
                case SlideScannerTrayTypes.Dictionary:
                    break;
                case SlideScannerTrayTypes.Calibration64:
                    break;
                case SlideScannerTrayTypes.SmallBasketCalibration:
                    break;
                default:
                    break;
            }
            PixelFormat pf = PixelFormats.Bgr32;
            // Row length in bytes, rounded up to whole bytes: (114*32+7)/8 = 456. A 52-row image
            // therefore needs 23712 bytes, which is a multiple of 4.
            int stride = (width * pf.BitsPerPixel + 7) / 8;
            byte[] pixels = new byte[stride * height];
            if (bRandom)
            {
                Random rnd = new Random();
                rnd.NextBytes(pixels);
            }
            else
            {
                // Each pass writes one whole 4-byte pixel. The loop increment plus the three
                // pre-increments advance i by four, so it never runs past the end of a buffer
                // whose length is a multiple of 4.
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = 0xF0; // Blue
                    pixels[++i] = 0xF0; // Green
                    pixels[++i] = 0xF0; // Red
                    pixels[++i] = 0x00; // Alpha
                }
            }
            return BitmapSource.Create(width, height, 96, 96, pf, null, pixels, stride);
        }

        #endregion


        #region Public Properties

        /// <summary>
        /// Property name
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; this.OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// Property slideProcessingState
        /// </summary>
        public SlideState SlideProcessingState
        {
            get { return this.slideProcessingState; }

            set
            {
                // The new state is stored and announced before the last success is updated.
                // IsFinished is raised afterwards because it is derived from this state.
                this.slideProcessingState = value;
                this.OnPropertyChanged("SlideProcessingState");
                // all success stats should be noted here
                if (value == SlideState.Slide_New || value == SlideState.Slide_Finished)
                {
                    // New and Finished count as successes in themselves. The check below relies on
                    // the enum's numeric order.
                    this.lastSuccessfulProcessingState = value;
                }
                else if (((value > SlideState.Slide_Previewed) && (value != SlideState.Slide_Error)))
                {
                    // Any state ordered after Previewed, except Error, implies the preview
                    // succeeded. Setting Previewed itself, Error, or a state below Previewed
                    // leaves the last success unchanged.
                    this.lastSuccessfulProcessingState = SlideState.Slide_Previewed;
                }
                this.OnPropertyChanged("IsFinished");
            }
        }

        /// <summary>
        /// Read-only; it changes only as a side effect of the SlideProcessingState setter.
        /// </summary>
        public SlideState LastSuccessfulProcessingState
        {
            get { return this.lastSuccessfulProcessingState; }
        }

        /// <summary>
        /// Property slideProcessingStateValue
        /// </summary>
        public int SlideProcessingStateValue
        {
            get { return this.slideProcessingStateValue; }

            set
            {
                // Values above 100 are capped at 100; negative values are stored unchanged.
                value = value > 100 ? 100 : value;
                this.slideProcessingStateValue = value;
                this.OnPropertyChanged("SlideProcessingStateValue");
            }
        }

        public InternalSlideProcessingState SlideInternalProcesingState
        {
            get { return this.slideInternalProcesingState; }

            set
            {
                // Progress is recomputed before the notifications are raised, so listeners of the
                // step text and of ShowSubProgress already see the updated
                // SlideProcessingStateValue.
                this.slideInternalProcesingState = value;
                this.UpdateProgress();
                this.OnPropertyChanged("SlideInternalProcesingStateString");
                this.OnPropertyChanged("ShowSubProgress");
            }
        }

        public string SlideInternalProcesingStateString
        {
            get { return InternalSlideProcessingStateConverter.ToString(this.SlideInternalProcesingState); }
        }

        /// <summary>
        /// Property lastError
        /// </summary>
        public string LastError
        {
            get { return this.lastError; }

            set
            {
                this.lastError = value;
                this.OnPropertyChanged("LastError");
                this.OnPropertyChanged("IsFaulty");
            }
        }
        /// <summary>
        /// Property IsFaulty
        /// </summary>
        public bool IsFaulty
        {
            // Only the empty string means "no error", so the initial null value before any Reset
            // also reads as faulty.
            get { return this.LastError != string.Empty; }
        }

        public bool ShowSubProgress
        {
            get
            {
                // Only these long-running steps have a countable sub-progress, in regions or
                // images, which CalculateSubExperimentProgressInformation fills in.
                switch (this.SlideInternalProcesingState)
                {
                    case InternalSlideProcessingState.State_CoarseFocusMap:
                    case InternalSlideProcessingState.State_FineFocusMap:
                    case InternalSlideProcessingState.State_Scan:
                    case InternalSlideProcessingState.State_PrescanAcquisition:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public double SlideProcessingSubStateValue
        {
            get { return this.slideProcessingSubStateValue; }

            set
            {
                // Equal values are ignored. A change re-runs UpdateProgress, so
                // SlideProcessingSubStateMax should already hold the new total when the value is
                // set.
                if (this.slideProcessingSubStateValue != value)
                {
                    this.slideProcessingSubStateValue = value;
                    this.OnPropertyChanged("SlideProcessingSubStateValue");
                    this.UpdateProgress();
                }
            }
        }

        public double SlideProcessingSubStateMin
        {
            get { return this.slideProcessingSubStateMin; }

            set
            {
                // The minimum is only published; UpdateProgress never reads it.
                if (this.slideProcessingSubStateMin != value)
                {
                    this.slideProcessingSubStateMin = value;
                    this.OnPropertyChanged("SlideProcessingSubStateMin");
                }
            }
        }

        public double SlideProcessingSubStateMax
        {
            get { return this.slideProcessingSubStateMax; }

            set
            {
                if (this.slideProcessingSubStateMax != value)
                {
                    this.slideProcessingSubStateMax = value;
                    this.OnPropertyChanged("SlideProcessingSubStateMax");
                }
            }
        }

        public string SlideProcessingSubStateText
        {
            get { return this.slideProcessingSubStateText; }

            set
            {
                this.slideProcessingSubStateText = value;
                this.OnPropertyChanged("SlideProcessingSubStateText");
            }
        }

        public List<InternalSlideProcessingState> ListOfSteps
        {
            get
            {
                // Created lazily, so InitializeProgress, UpdateProgress and
                // CheckCurrentProcessingState can use the list without a null check.
                if (this.listOfSteps == null)
                {
                    this.listOfSteps = new List<InternalSlideProcessingState>();
                }
                return this.listOfSteps;
            }
        }

        public SlideScannerTrayTypes SlideOnFrameType
        {
            get { return this.slideOnFrameType; }
            set
            {
                this.slideOnFrameType = value;
            }
        }
        public int SlideOnFramePos
        {
            get { return this.slideOnFramePos; }
            set
            {
                this.slideOnFramePos = value;
            }
        }

        public string FrameInfo
        {
            get
            {
                return "Tray on Position : " + this.slideOnFramePos.ToString();
            }
        }

        /// <summary>
        /// Position of the frame on the tray. Together with SlideOnFramePos it forms manual names
        /// and error texts, and Reset passes it to ScanManager.
        /// </summary>
        public Int32 FrameOnTrayPos
        {
            get { return this.frameOnTrayPos; }
            set
            {
                this.frameOnTrayPos = value;
            }
        }

        public BitmapSource LabelImage
        {
            get { return this.labelImage; }

            set
            {
                this.labelImage = value;
                this.OnPropertyChanged("LabelImage");
            }
        }

        public BitmapSource PreviewImage
        {
            get { return this.previewImage; }

            set
            {
                this.previewImage = value;
                this.OnPropertyChanged("PreviewImage");
            }
        }

        public double PreviewImageScale
        {
            get { return this.previewImageScale; }

            set
            {
                this.previewImageScale = value;
                this.OnPropertyChanged("PreviewImageScale");
            }
        }

        public GraphicLayerCollection PreviewGraphicLayerCollection
        {
            get
            {
                // When the collection is null, a new one with a single empty "Annotations" layer
                // is created. Setting the property to null, as ProcessSlidePreviewImage does,
                // brings this default back on the next read.
                if (this.previewGraphicLayerCollection == null)
                {
                    this.previewGraphicLayerCollection = new GraphicLayerCollection();
                    var l = new GraphicLayer("Annotations");
                    this.previewGraphicLayerCollection.Add(l);
                }
                return this.previewGraphicLayerCollection;
            }
            set
            {
                this.previewGraphicLayerCollection = value;
                this.OnPropertyChanged("PreviewGraphicLayerCollection");
            }
        }

        public string ShadingRefPreviewFile
        {
            get { return this.shadingRefPreviewFile; }

            set { this.shadingRefPreviewFile = value; }
        }

        public NamingConvention Naming
        {
            get
            {
                return this.naming;
            }
            set
            {
                if (this.naming != value)
                {
                    this.naming = value;
                    // Switching to Automatic clears the name only while the slide has not reached
                    // Previewed, so ImageFile will generate a fresh one. Once preview files exist
                    // under the current name, that name is kept.
                    if (this.naming == NamingConvention.Automatic && this.Name != string.Empty && this.SlideProcessingState < SlideState.Slide_Previewed)
                    {
                        this.Name = string.Empty;
                    }

                    this.OnPropertyChanged("Naming");
                    this.OnPropertyChanged("NamingString");
                }
            }
        }

        public string NamingString
        {
            get
            {
                return this.naming.ToString();
            }
            set
            {
                NamingConvention name;
                // Text that does not parse as a NamingConvention is ignored and Naming stays
                // unchanged. Enum.TryParse here is case-sensitive and also accepts numeric
                // strings.
                if (Enum.TryParse<NamingConvention>(value, out name))
                {
                    this.Naming = name;
                }
            }
        }

        /// <summary>
        /// Property Pofile2Use
        /// </summary>
        public ScanProfile Profile2Use
        {
            get { return this.profile2Use; }

            set
            {
                // A different profile discards everything the slide holds. Reset deletes files
                // when the state allows it and reinitializes all data, and the old adapted clone
                // is dropped so AdaptProfile clones the new profile. The change is announced only
                // when the new profile is not null.
                if (this.profile2Use != value)
                {
                    this.profile2Use = value;
                    this.Reset();
                    this.HasModifiedProfile = false;
                    this.adaptedProfile2Use = null;
                    if (this.profile2Use != null)
                    {
                        this.OnPropertyChanged("Profile2Use");
                    }
                }
            }
        }

        /// <summary>
        /// Forces a full reset even when defaultProfile is the instance already set: the field is
        /// cleared first, so the setter sees a change. Passing null only leaves the field null,
        /// without a Reset.
        /// </summary>
        public void SetProfile2UseNewly(ScanProfile defaultProfile)
        {
            this.profile2Use = null;
            this.Profile2Use = defaultProfile;
        }

        /// <summary>
        /// Property AdaptedProfile2Use
        /// </summary>
        public ScanProfile AdaptedProfile2Use
        {
            get { return this.adaptedProfile2Use; }

            set
            {
                // Setting null also clears HasModifiedProfile. No change notification is raised
                // for this property itself.
                if (this.adaptedProfile2Use != value)
                {
                    this.adaptedProfile2Use = value;
                    if (this.adaptedProfile2Use == null)
                    {
                        this.HasModifiedProfile = false;
                    }
                }
            }
        }

        public bool HasModifiedProfile
        {
            get { return this.isAdapted; }

            set
            {
                if (this.isAdapted != value)
                {
                    this.isAdapted = value;
                    this.OnPropertyChanged("HasModifiedProfile");
                }
            }
        }

        public GraphicElementCollection WorkElementCollection
        {
            get
            {
                if (this.workElementCollection == null)
                {
                    this.workElementCollection = new GraphicElementCollection();
                }
                return this.workElementCollection;
            }
            set
            {
                // The existing collection instance is kept and refilled, so bindings that hold it
                // stay attached. Because it is cleared first, value must be a different
                // collection, or nothing would be left to copy.
                if (this.workElementCollection == null)
                {
                    this.workElementCollection = new GraphicElementCollection();
                }
                    
                this.workElementCollection.Clear();
                
                //Also set the TileRegions new in case of changed adapted profile
                if (this.sampleHolder.TileRegions != null)
                {
                    // The sample holder's regions were derived from the old elements. They are
                    // cleared here and must be rebuilt by one of the
                    // ProcessSlideTissueDetectionData overloads.
                    this.sampleHolder.TileRegions.Clear();
                }

                // Each element is added as its Clone(), not as the source instance. A null value
                // throws here.
                foreach (var v in value)
                {
                    this.workElementCollection.Add(v.Clone());
                }
                this.OnPropertyChanged("WorkElementCollection");
            }
        }

        public TileRegionCollection TileRegions
        {
            get
            {
                // Kept separate from the sample holder's regions. When it holds any regions,
                // ProcessSlidePreviewImage prefers them when it redraws manual regions after a
                // prescan.
                if (this.tileRegions == null)
                {
                    this.tileRegions = new TileRegionCollection();
                }
                return this.tileRegions;
            }
        }

        /// <summary>
        /// Property isSelectedforProcessing
        /// </summary>
        public bool IsSelectedforProcessing
        {
            get { return this.isSelectedforProcessing; }

            set
            {
                if (this.isSelectedforProcessing != value)
                {
                    this.isSelectedforProcessing = value;
                    this.OnPropertyChanged("IsSelectedforProcessing");
                }
            }
        }

        /// <summary>
        /// Property IsInWork
        /// </summary>
        public bool IsInWork
        {
            get
            {
                SlideState state = this.SlideProcessingState;
                if (state == SlideState.Slide_Preview_InWork
                    || state == SlideState.Slide_Scan_InWork)
                {
                    return true;
                }

                return false;
            }
        }

        // Property isFinished
        public bool IsFinished
        {
            get
            {
                if (this.SlideProcessingState != SlideState.Slide_Finished)
                {
                    return false;
                }

                return true;
            }
        }


        public DateTime TimeStartPreview
        {
            get
            {
                return this.timeStartPreview;
            }
            set
            {
                this.timeStartPreview = value;
            }
        }

        public DateTime TimeStartScan
        {
            get
            {
                return this.timeStartScan;
            }
            set
            {
                this.timeStartScan = value;
            }
        }

        public DateTime TimePreviewFinished
        {
            get
            {
                return this.timePreviewFinished;
            }
            set
            {
                this.timePreviewFinished = value;
            }
        }

        public DateTime TimeScanFinished
        {
            get
            {
                return this.timeScanFinished;
            }
            set
            {
                this.timeScanFinished = value;
            }
        }

        public string RecognizedBarcode
        {
            get
            {
                return this.recognizedBarcode;
            }
            set
            {
                this.recognizedBarcode = value;
                this.OnPropertyChanged("RecognizedBarcode");
            }
        }

        public string RecognizedBarcodeInformation
        {
            get
            {
                return this.recognizedBarcodeInformation;
            }
            set
            {
                this.recognizedBarcodeInformation = value;
                this.OnPropertyChanged("RecognizedBarcodeInformation");
            }
        }

        public string OCRResult
        {
            get
            {
                return this.ocrResult;
            }
            set
            {
                this.ocrResult = value;
                this.OnPropertyChanged("OCRResult");
            }
        }
        /// <summary>
        /// Property ConvertionMatrixPrescan2Slide
        /// </summary>
        public Matrix ConvertionMatrixPrescan2Slide
        {
            // Read-only from outside; only ProcessSlideTissueDetectionData rebuilds it, and only
            // when it gets prescan bounds.
            get { return this.convertionMatrixPrescan2Slide; }
        }

        /// <summary>
        /// Property BoundsPrescanImage
        /// </summary>
        public SubsetBounds BoundsPrescanImage
        {
            // Pixel bounds of the last prescan image passed to ProcessSlideTissueDetectionData;
            // null until that happens.
            get { return this.boundsPrescanImage; }
        }


        public PrescanCalibrationData PreviewCalibrationData
        {
            get
            {
                // Shared by all slides through ScanManager. It supplies the per-tray-type matrix
                // used by the coordinate converters, the region builders and
                // AddScalingInformation.
                return ScanManager.Instance.PreviewCalibrationData;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the slide to New. It deletes the slide's files (only in InputRequired or
        /// Previewed), clears times, images, file paths, regions and imported scene names, and
        /// reapplies the naming rule. The Profile2Use setter calls it whenever the profile changes.
        /// </summary>
        public void Reset()
        {
            // Must run first: DeleteFiles checks the current state and resolves paths through the
            // stored file names and Name, and all of these are reset below.
            this.DeleteFiles();

            this.SlideProcessingState = SlideState.Slide_New;
            this.SlideProcessingStateValue = 0;
            this.LastError = string.Empty;
            this.TimeStartPreview = new DateTime();
            this.TimePreviewFinished = new DateTime();
            this.TimeStartScan = new DateTime();
            this.TimeScanFinished = new DateTime();
            this.LabelImage = null;
            this.PreviewImage = this.CreateRandomBitmap(false);
            this.PreviewImageScale = 0;
            // Only the first layer's elements are cleared; the layer collection itself is kept.
            if (this.PreviewGraphicLayerCollection.Count > 0)
            {
                GraphicLayer glayer = this.PreviewGraphicLayerCollection[0];
                if (glayer != null)
                {
                    glayer.Elements.Clear();
                }
            }
            
            this.LabelImageFile = string.Empty;
            this.PreviewImageFile = string.Empty;
            this.CoarseFMImageFile = string.Empty;
            this.FineFMImageFile = string.Empty;
            this.TempPreviewFile = string.Empty;
            this.ScanImageFile = string.Empty;

            // The new sample holder drops all regions and support points. Assigning an empty
            // WorkElementCollection then clears the old elements and the fresh holder's regions as
            // well.
            this.InitSampleHolder();
            this.WorkElementCollection = new GraphicElementCollection();

            // Lets ScanManager refresh the tray entry this slide belongs to, once its own state is
            // back to New.
            ScanManager.Instance.UpdateTrayItemState(this.frameOnTrayPos);


            // Imported scene names belong to the previous run, so they are switched off and
            // emptied on the slide's adapted clone.
            if (this.AdaptedProfile2Use != null)
            {
                this.AdaptedProfile2Use.ScanProfileCommonData.UseImportedSceneNames = false;
                
                if (this.AdaptedProfile2Use.ScanProfileCommonData.SceneNames != null)
                {
                    this.AdaptedProfile2Use.ScanProfileCommonData.SceneNames.Clear();
                }
            }

            // Manual naming gets "<frame>-<slide>"; for example, frame 2, slide 3 gives "2-3".
            // Automatic naming gets an empty name, so ImageFile will request a generated one.
            string itemName = this.FrameOnTrayPos.ToString() + "-" + this.SlideOnFramePos.ToString();
            if (this.Naming == NamingConvention.Automatic)
            {
                itemName = string.Empty;
            }
            
            this.Name = itemName;
        }
        
        /// <summary>
        /// Undoes a scan but keeps the preview. State, error and scan times are reset and the fine
        /// focus map and scan paths are forgotten. With prescan preview, coarse support points are
        /// reloaded from the prescan image; then the temporary preview container is rebuilt.
        /// AdaptedProfile2Use must be set before calling.
        /// </summary>
        public void Reset2Previewed()
        {
            this.SlideProcessingState = SlideState.Slide_Previewed;
            this.LastError = string.Empty;
            this.TimeStartScan = new DateTime();
            this.TimeScanFinished = new DateTime();
            this.FineFMImageFile = string.Empty;
            this.ScanImageFile = string.Empty;

            if (this.AdaptedProfile2Use.MakePrescanPreview)
            {
                this.ProcessFocusMapExperiment(ScanExperiments.PreScan);
            }
            // final=false writes the preview-based container to the TempPreview path and, with no
            // codes passed, leaves the name untouched.
            this.BuildImageContainer(null, false);
        }

        /// <summary>
        /// Deletes the label, preview, coarse focus map, temporary preview and scan files, but only
        /// while the slide waits for input or is previewed. Paths come from ImageFile, which may
        /// generate a name if none is set. A single exception ends the loop, so files after it stay
        /// on disk; the exception is logged, not rethrown. The fine focus-map file is not in this
        /// list.
        /// </summary>
        private void DeleteFiles()
        {
            if (this.SlideProcessingState == SlideState.Slide_InputRequired ||
                this.SlideProcessingState == SlideState.Slide_Previewed)
            {
                try
                {
                    var itemList = new List<string>();
                    itemList.Add(this.ImageFile(ScanImages.Label));
                    itemList.Add(this.ImageFile(ScanImages.Preview));
                    itemList.Add(this.ImageFile(ScanImages.FocusMap));
                    itemList.Add(this.ImageFile(ScanImages.TempPreview));
                    itemList.Add(this.ImageFile(ScanImages.Default));

                    foreach (string item in itemList)
                    {
                        if (File.Exists(item))
                        {
                            File.Delete(item);
                        }
                    }
                }
                catch (Exception ex) 
                {
                    log.ErrorFormat("DeleteFiles(): Exception: {0}", ex);
                }
            }


        }

        /// <summary>
        /// Resolves the path of one image of this slide: folder plus Name plus a suffix plus the
        /// fixed file extension, unless a path is stored in the matching file property.
        /// checkUniqueness also renames an existing name when a file with that name already exists.
        /// </summary>
        public string ImageFile(ScanImages imagepart, bool checkUniqueness = false)
        {
            // Falls back to the application profile folder when the configured storage folder does
            // not exist.
            string destFolder = ScanManager.Instance.SelectedPolluxStorageLocation;
            if (!Directory.Exists(destFolder))
            {
                destFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData);
            }

            // Define name if not done previously
            if (this.Name.Equals(string.Empty))
            {
                // The first call with an empty name fixes the name for all later files. If
                // ScanManager cannot provide a name, the still-empty Name is returned instead of a
                // path.
                string newName = ScanManager.Instance.CreateName(this);
                if (string.IsNullOrEmpty(newName))
                {
                    log.ErrorFormat("ImageFile(): Cannot find a proper name!");
                    return this.Name;
                }
                //Check whether this name isn't already used
                this.Name = Check4NameIsNew(destFolder, newName);
            }
            else if (checkUniqueness)
            {
                // Renames even an existing name when a file with it already exists; for example,
                // "2-3" becomes "2-3-1", and all later derived paths follow the new name.
                this.Name = Check4NameIsNew(destFolder, this.Name);
            }

            string itemName = this.Name;


            // Suffixes are "_1" for the label, "_2" for preview and prescan, "_FM" for the coarse
            // focus map, "_FMFine" for the fine focus map, "_Preview" for the temporary preview,
            // and none for the scan image. With folder D and name "2-3", the label resolves to
            // D\2-3_1 plus the extension.
            switch (imagepart)
            {
                case ScanImages.Label:
                    if (this.LabelImageFile.Equals(string.Empty))
                    {
                        itemName += "_1";
                    }
                    else
                    {
                        return this.LabelImageFile;
                    }
                    break;
                // Preview and prescan share one file, so the prescan image and the preview image
                // are the same file.
                case ScanImages.Preview:
                case ScanImages.Prescan:
                    if (this.PreviewImageFile.Equals(string.Empty))
                    {
                        itemName += "_2";
                    }
                    else
                    {
                        return this.PreviewImageFile;
                    }
                    break;
                case ScanImages.FocusMap:
                    if (this.CoarseFMImageFile.Equals(string.Empty))
                    {
                        itemName += "_FM";
                    }
                    else
                    {
                        return this.CoarseFMImageFile;
                    }
                    break;
                case ScanImages.FocusMapFine:
                    if (this.FineFMImageFile.Equals(string.Empty))
                    {
                        itemName += "_FMFine";
                    }
                    else
                    {
                        return this.FineFMImageFile;
                    }
                    break;
                // The only case whose result is stored: the suffixed name is made unique on disk
                // and the full path is kept, so later calls return the same file even after Name
                // changes.
                case ScanImages.TempPreview:
                    if (this.TempPreviewFile.Equals(string.Empty))
                    {
                        itemName += "_Preview";
                        itemName = this.Check4NameIsNew(destFolder, itemName);
                        this.TempPreviewFile = System.IO.Path.Combine(destFolder, itemName) + ".czi";
                    }
                    else
                    {
                        return this.TempPreviewFile;
                    }
                    break;
                case ScanImages.Default:
                default:
                    // The scan image has no suffix, so its path is folder plus Name. Renaming the
                    // slide therefore renames the scan target unless ScanImageFile is set.
                    if (!this.ScanImageFile.Equals(string.Empty))
                    {
                        return this.ScanImageFile;
                    }
                    break;
            }
        
            // Paths are rebuilt from the current Name on every call except where a file property
            // is set. This is what lets BuildImageContainer move files after a rename.
            return System.IO.Path.Combine(destFolder, itemName) + ".czi";
        }

        #region Preview and FocusMap image files
        public string LabelImageFile 
        {
            get
            {
                return labelImageFile;
            }
            set
            {
                labelImageFile = value;
            }
        }
        public string PreviewImageFile 
        {
            get
            {
                return previewImageFile;
            }
            set
            {
                previewImageFile = value;
            }
        }
        public string CoarseFMImageFile 
        {
            get
            {
                return coarseFMImageFile;
            }
            set
            {
                coarseFMImageFile = value;
            }
        }
        public string FineFMImageFile 
        {
            get
            {
                return fineFMImageFile;
            }
            set
            {
                fineFMImageFile = value;
            }
        }
        public string TempPreviewFile 
        {
            get
            {
                return tempPreviewFile;
            }
            set
            {
                tempPreviewFile = value;
            }
        }
        public string ScanImageFile 
        {
            get
            {
                return scanImageFile;
            }
            set
            {
                scanImageFile = value;
            }
        }
        #endregion
        
        /// <summary>
        /// Appends "-1", "-2", ... until no file with that name and the extension exists in the
        /// folder, then returns the bare name without folder or extension. Example: if "A" and
        /// "A-1" exist, "A-2" is returned. Only the exact name plus extension is tested, not the
        /// suffixed per-image files.
        /// </summary>
        private string Check4NameIsNew(string folder, string fileName)
        {
            string newName = System.IO.Path.Combine(folder, fileName) + ".czi";
            string fileNameToGo = fileName;
            int i = 0;
            while (System.IO.File.Exists(newName))
            {
                fileNameToGo = fileName + "-" + (++i).ToString();
                newName = System.IO.Path.Combine(folder, fileNameToGo) + ".czi";
            }
            return fileNameToGo;
        }
        /// <summary>
        /// Method AdaptProfile : change profile dependend on slide type
        /// </summary>
        public void AdaptProfile()
        {
            // Does nothing without a chosen profile. Otherwise the slide's clone is created only
            // once and the tray-type adaptations are reapplied to that same clone on every call.
            var watch = new Diagnostics.StopwatchTracer();

            if (this.profile2Use == null)
            {
                return;
            }
            if (this.AdaptedProfile2Use == null)
            {
                // Assigns the field directly, bypassing the AdaptedProfile2Use setter.
                this.adaptedProfile2Use = this.profile2Use.Clone() as ScanProfile;
                this.HasModifiedProfile = false;
            }
            this.AdaptedProfile2Use.AdaptPrescanExperimentOnSlideType(this.slideOnFrameType);
            this.AdaptedProfile2Use.AdaptStageParameterOnSlideType(this.slideOnFrameType);
            // In manual mode, regions imported into the profile become the slide's work elements.
            // Assigning an empty collection first clears the old elements and the sample holder's
            // regions. The profile's elements are then added through the getter's Add, without the
            // Clone() the setter would apply.
            if (this.AdaptedProfile2Use.TissueDetectionMode == TissueDetectionModes.Manually 
                && this.AdaptedProfile2Use.ScanProfileCommonData.WorkElementCollection != null
                && this.AdaptedProfile2Use.ScanProfileCommonData.WorkElementCollection.Count > 0)
            {
                //Duplicate ROIs of import for usage
                this.WorkElementCollection = new GraphicElementCollection();

                foreach (var v in this.AdaptedProfile2Use.ScanProfileCommonData.WorkElementCollection)
                {
                    this.WorkElementCollection.Add(v);  
                }
            }
            // A freshly adapted profile counts as unmodified, whichever branch ran.
            this.HasModifiedProfile = false;

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("SlideItem: AdaptProfile of slide {0} - {1} runs {2} ms!", 
                            this.FrameOnTrayPos, this.SlideOnFramePos, watch.GetElapsedMilliseconds());
            }
        }

        /// <summary>
        /// Reads a label file, optionally detects barcodes and text, turns the image upright,
        /// writes it back to the same file, and sets LabelImage to a 160-pixel thumbnail. Returns
        /// the barcodes, or the OCR strings when barcode reading is off. Returns null when the file
        /// cannot be opened, when neither reader is active, or when barcode reading fails.
        /// </summary>
        public ReadOnlyCollection<string> ProcessSlideLabelImage(string filename)
        {
            ImageDocument imageDoc = new ImageDocument();
            ImageOpeningOptions imageOpeningOptions = new ImageOpeningOptions();
            imageOpeningOptions.IsLoadOnDemand = true;
            try
            {
                imageDoc.Open(filename, imageOpeningOptions);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ProcessSlideLabelImage(): Exception: {0}", ex);
                return null;
            }

            ImageSubBlockCollection subBlocks = imageDoc.SubBlocks;
            int codeFlags = 0;

            ReadOnlyCollection<string> codes = null;
            bool foundRotatedByBarcode = false;
            // Full bitmap of the whole label in display settings. It feeds the barcode reader and
            // gives the image size used as the rotation center.
            BitmapSource labelDocBitmap = imageDoc.CreateAccessor().GetBitmapSource(subBlocks.Bounds, imageDoc.Metadata.DisplaySetting, 1.0);

            // Barcodes are read on the unrotated label, and the detected angle then decides the
            // rotation.
            if (this.AdaptedProfile2Use.IsBarcodeRecognitionActive == true)
            {
                // Activated barcode types are OR-ed into one flag mask; with none active the mask
                // stays 0.
                foreach (BarcodeType barcodeType in this.AdaptedProfile2Use.BarcodesTypes)
                {
                    if (barcodeType.Activation == true)
                    {
                        codeFlags |= barcodeType.ValueBarcode;
                    }
                }

                try
                {
                    // The label pixels are copied into a Bgr24 buffer of the same size, and the
                    // reader is configured from the profile just before reading.
                    var image2d = new Image2d(labelDocBitmap.PixelWidth, labelDocBitmap.PixelHeight, PixelType.Bgr24);
                    image2d.BeginAccess();
                    labelDocBitmap.CopyPixels(image2d.SourceRect, image2d.GetDataBuffer(), image2d.BufferSize, image2d.Stride);
                    image2d.EndAccess();
                    this.AdaptedProfile2Use.ConfigureBarcodeReaderFromProfileData();
                    // The "as" cast yields null if the reader returns another collection type, and
                    // that case is then handled like a failed read.
                    codes = BarcodeDetector.ReadBarcodes(image2d, codeFlags) as ReadOnlyCollection<string>;
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("ProcessSlideLabelImage: exception during ReadBarcodes(): {0} !", ex);
                }

                if (codes != null && codes.Count > 0)
                {
                    // Only the first code, with line breaks removed, and its type description are
                    // kept for the label metadata; the other codes are only logged.
                    this.RecognizedBarcode = string.Empty;
                    var barcodeInformation = BarcodeDetector.BarcodeInformation as ReadOnlyCollection<string>;
                    var barcodeAngles = BarcodeDetector.BarcodeAngles as ReadOnlyCollection<double>;
                    this.RecognizedBarcode = codes[0].Replace("\r\n", "");
                    if (log.IsDebugEnabled)
                    {
                        int i = 0;
                        foreach (string s in codes)
                        {
                            log.DebugFormat("Result of Barcode recognition: code [{0}]: {1}", i, s);
                            i++;
                        }
                    }
                    this.RecognizedBarcodeInformation = barcodeInformation[0];
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Result of Barcode recognition: RecognizedBarcodeInformation: {0}", this.RecognizedBarcodeInformation.Replace('\r', '-'));
                    }

                    // Orientation settings are stored as the enum's name text, so they are
                    // compared as strings.
                    if (this.AdaptedProfile2Use.ScanProfileCommonData.UseLabelImageOrientation.Equals(LabelImageOrientation.UseBarcodeOrientation.ToString()))
                    {
                        ImageDocument rotatedLabel = new ImageDocument();
                        double rotAngle = 360d - barcodeAngles[0];
                        try
                        {
                            log.InfoFormat("Barcode rotation angle: {0}", rotAngle);
                            // The barcode angle becomes a counter-rotation snapped to the nearest
                            // multiple of 90. Example: angle 100 gives 260, (260+45)/90 truncates
                            // to 3, so 270. Angle 0 gives 360, which snaps to 360.
                            int angl = (int)((rotAngle + 45.0) / 90.0);
                            rotAngle = angl * 90;
                            log.InfoFormat("Barcode rotation angle aligned: {0}", rotAngle);
                            // Rotates about the image center, given as half width and negative
                            // half height, with nearest-neighbor sampling.
                            Zenlelio.Micro.Processing.Rotate.Execute(imageDoc, rotatedLabel, 0.0, 0.0, rotAngle,
                                                      (double)(labelDocBitmap.PixelWidth / 2),
                                                      (double)(-labelDocBitmap.PixelHeight / 2),
                                                      0.0, Interpolation.NearestNeighbour, true, ThirdProcessingDimension.Z);
                            foundRotatedByBarcode = true;
                        }
                        catch (Exception ex)
                        {
                            log.ErrorFormat("ProcessSlideLabelImage: exception during Rotate based on recognized angle : {0} !", ex);
                        }
                        // When the rotation succeeded, the original document is closed and replaced
                        // by a clone of the rotated one, so OCR, the thumbnail and the final SaveAs
                        // all work on the rotated label.
                        if (foundRotatedByBarcode)
                        {
                            imageDoc.Close();
                            imageDoc = rotatedLabel.Clone();
                        }
                    }
                }
                else
                {
                    // A null result is logged as an error event and an empty one as "nothing
                    // found". Both set placeholder texts that later go into the label metadata.
                    if (codes == null)
                    {
                        LocalEventLog.Instance.Add(new Zenlelio.Micro.Diagnostics.UserInformation(UserInformationType.Error,
                                                "Barcode recognition error"));
                        log.ErrorFormat("Barcode recognition error");
                    }
                    else if (codes.Count == 0)
                    {
                        LocalEventLog.Instance.Add(new Zenlelio.Micro.Diagnostics.UserInformation(UserInformationType.Error,
                                                "Barcode recognition: nothing found"));
                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("Barcode recognition: nothing found");
                        }
                    }
                    this.RecognizedBarcode = "nothing recognized";
                    this.RecognizedBarcodeInformation = "not available";
                }
            }


            // Without a barcode-based rotation, the configured fixed orientation applies. The
            // angle passed is 360 minus the listed value, so Rotate90CW rotates by 90, Rotate180
            // by 180 and Rotate90CCW by 270; any other setting leaves the label as it is.
            if (!foundRotatedByBarcode)
            {
                double rotAngle = 0.0;
                if (this.AdaptedProfile2Use.ScanProfileCommonData.UseLabelImageOrientation.Equals(LabelImageOrientation.Rotate90CW.ToString()))
                {
                    rotAngle = 270;
                }
                else if (this.AdaptedProfile2Use.ScanProfileCommonData.UseLabelImageOrientation.Equals(LabelImageOrientation.Rotate180.ToString()))
                {
                    rotAngle = 180;
                }
                else if (this.AdaptedProfile2Use.ScanProfileCommonData.UseLabelImageOrientation.Equals(LabelImageOrientation.Rotate90CCW.ToString()))
                {
                    rotAngle = 90;
                }

                if (rotAngle > 0.0)
                {
                    ImageDocument rotatedLabel = new ImageDocument();
                    try
                    {
                        Zenlelio.Micro.Processing.Rotate.Execute(imageDoc, rotatedLabel, 0.0, 0.0, 360d - rotAngle,
                                                    (double)(labelDocBitmap.PixelWidth / 2),
                                                    (double)(-labelDocBitmap.PixelHeight / 2),
                                                    0.0, Interpolation.NearestNeighbour, true, ThirdProcessingDimension.Z);
                        foundRotatedByBarcode = true;
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ProcessSlideLabelImage: exception during Rotate based on preconfiguration: {0} !", ex);
                    }
                    if (foundRotatedByBarcode)
                    {
                        imageDoc.Close();
                        imageDoc = rotatedLabel.Clone();
                    }
                }
            }


            // OCR runs on the label after rotation, with the bitmap rebuilt from the current
            // document.
            if (this.AdaptedProfile2Use.IsOCRActive == true)
            {
                try
                {
                    this.OCRResult = string.Empty;

                    ImageSubBlockCollection subBlocksFinal = imageDoc.SubBlocks;
                    BitmapSource labelDocBitmapFinal = imageDoc.CreateAccessor().GetBitmapSource(subBlocksFinal.Bounds, imageDoc.Metadata.DisplaySetting, 1.0);
                    var ocrImage2d = new Image2d(labelDocBitmapFinal.PixelWidth, labelDocBitmapFinal.PixelHeight, PixelType.Bgr24);
                    ocrImage2d.BeginAccess();
                    labelDocBitmapFinal.CopyPixels(ocrImage2d.SourceRect, ocrImage2d.GetDataBuffer(), ocrImage2d.BufferSize, ocrImage2d.Stride);
                    ocrImage2d.EndAccess();
                    this.AdaptedProfile2Use.ConfigureOCRFunctionFromProfileData();
                    OCRFunction.Instance.Analyze(ocrImage2d);
                    var results = OCRFunction.Instance.GetResults();
                    var ocrResults = new List<string>(results.Count);
                    // OCRResult joins all strings, each followed by "; "; for example, results "A"
                    // and "B" give "A; B; ".
                    foreach (string r in results)
                    {
                        this.OCRResult += r + "; ";
                        ocrResults.Add(r);
                    }
                    // When barcode reading is off, the OCR strings become the returned codes, so
                    // the first OCR string can later replace the name placeholder.
                    if (!this.AdaptedProfile2Use.IsBarcodeRecognitionActive)
                    {
                        codes = new ReadOnlyCollection<string>(ocrResults);
                    }
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("SlideItem: ProcessSlideLabelImage OCR string count {0}", results.Count);
                        log.DebugFormat("SlideItem: ProcessSlideLabelImage OCR string: {0}", this.OCRResult);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("ProcessSlideLabelImage: exception during OCR: {0} !", ex);
                }
            }

            try
            {
                subBlocks = imageDoc.SubBlocks;
                // Thumbnail of the first sub-block at 160 pixels. A failure here only leaves
                // LabelImage unchanged.
                ImageSubBlock block = subBlocks.ElementAt(0);
                ImageAccessor accessor = block.CreateAccessor(subBlocks.Bounds);
                accessor.SetContainerImageReference(imageDoc);
                this.LabelImage = accessor.GetThumbnail(160, imageDoc.Metadata.DisplaySetting);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ProcessSlideLabelImage: exception during update GUI image: {0} !",  ex);
            }
            // The label file is overwritten with the possibly rotated document before the document
            // is closed.
            imageDoc.SaveAs(filename);
            imageDoc.Close();

            return codes;
        }


        /// <summary>
        /// This method is used to replace the substring RecognizedCode in the the scene name by all read barcodes.
        /// </summary>
        /// <param name="recognizedCode"></param>
        internal void SubstituteNameWithRecognizedCode(ReadOnlyCollection<string> recognizedCode)
        {
            // Nothing changes for a null or empty list. Otherwise only the first code is used:
            // line breaks and characters invalid in file names are removed, and the text replaces
            // every "RecognizedCode" in Name. Example: Name "Case_RecognizedCode" with code
            // "AB/12" plus a line break becomes "Case_AB12".
            if (recognizedCode != null && recognizedCode.Count > 0)
            {
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("SlideItem: SubstituteNameWithRecognizedCode {0}, Barcode contians {1} parts", recognizedCode[0], recognizedCode.Count);
                }
                var newItemName = this.Name;
                var recognizedCodeTxt = recognizedCode[0].Replace("\r\n", "");

                char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
                int iCharFound = recognizedCodeTxt.IndexOfAny(invalidFileNameChars);
                // Characters are removed one at a time, and the search restarts from the beginning
                // after each removal until none is left.
                while (iCharFound >= 0)
                {
                    recognizedCodeTxt = recognizedCodeTxt.Remove(iCharFound, 1);
                    iCharFound = recognizedCodeTxt.IndexOfAny(invalidFileNameChars);
                }

                if (this.Name.Contains("RecognizedCode"))
                {
                    newItemName = this.Name.Replace("RecognizedCode", recognizedCodeTxt);
                }

                // Name is assigned only when the result contains the code text, so a Name without
                // the placeholder stays as it is. If every character of the code was invalid, the
                // empty text always matches and the placeholder is simply removed.
                if (newItemName.Contains(recognizedCodeTxt))
                {
                    this.Name = newItemName;
                }
            }
            else if (log.IsDebugEnabled)
            {
                log.Debug("SlideItem: SubstituteNameWithRecognizedCode no Barcodes found!");
            }
        }

        /// <summary>
        /// Maps a preview pixel to stage coordinates with the tray type's calibration matrix, or
        /// with the prescan matrix when that is requested and already built. An identity matrix
        /// counts as uncalibrated and yields (0,0) rather than the input point.
        /// </summary>
        public Point ConvertPixelToStageCoordinates(Point pixelPosition, bool useCoordinatesFromPrescan)
        {
            Point resultInSlide = new Point();

            Matrix convertionMatrixSlide2Pixel = this.PreviewCalibrationData.GetTransformationMatrix(this.SlideOnFrameType);
            if (useCoordinatesFromPrescan && !this.convertionMatrixPrescan2Slide.IsIdentity)
            {
                convertionMatrixSlide2Pixel = this.convertionMatrixPrescan2Slide;
            }
            if (!convertionMatrixSlide2Pixel.IsIdentity)
            {
                MatrixTransform transformerToInvert = new MatrixTransform(convertionMatrixSlide2Pixel);
                resultInSlide = transformerToInvert.Transform(pixelPosition);
            }

            return resultInSlide;
        }

        /// <summary>
        /// Counterpart of ConvertPixelToStageCoordinates: the same matrix is selected and applied
        /// through its inverse. An identity matrix again yields (0,0).
        /// </summary>
        public Point ConvertStageToPixelCoordinates(Point stagePosition, bool useCoordinatesFromPrescan)
        {
            Point resultInPixel = new Point();

            Matrix convertionMatrixSlide2Pixel = this.PreviewCalibrationData.GetTransformationMatrix(this.SlideOnFrameType);
            if (useCoordinatesFromPrescan && !this.convertionMatrixPrescan2Slide.IsIdentity)
            {
                convertionMatrixSlide2Pixel = this.convertionMatrixPrescan2Slide;
            }
            if (!convertionMatrixSlide2Pixel.IsIdentity)
            {
                MatrixTransform transformer = new MatrixTransform(convertionMatrixSlide2Pixel);
                resultInPixel = transformer.Inverse.Transform(stagePosition);
            }

            return resultInPixel;
        }

        /// <summary>
        /// Writes the pixel size of a calibrated preview into its X and Y scaling. The unit square
        /// is mapped by the calibration matrix, and its width and height are taken as micrometers.
        /// Example: a matrix that scales by 8 maps the 1x1 square to 8x8, so each pixel is 8
        /// micrometers. Without calibration (identity) the document's scaling is left alone.
        /// </summary>
        private void AddScalingInformation(ref ImageDocument previewImageDoc)
        {
            Matrix convertionMatrix = this.PreviewCalibrationData.GetTransformationMatrix(this.SlideOnFrameType);
            if (!convertionMatrix.IsIdentity)
            {
                Rect rectTrans = new Rect(0, 0, 1.0, 1.0);
                rectTrans.Transform(convertionMatrix);
                DistanceUnitItem scaleY = DistanceUnitItem.FromMicrometers(rectTrans.Height);
                DistanceUnitItem scaleX = DistanceUnitItem.FromMicrometers(rectTrans.Width);

                previewImageDoc.Metadata.Scaling["X"] = scaleX;
                previewImageDoc.Metadata.Scaling["Y"] = scaleY;
            }
        }

        /// <summary>
        /// Builds one scan region from the imaging frame of the prescan experiment's second block,
        /// read from the selected detector's "Frame" parameter. The fixed rectangle is passed to
        /// the parser as the default. Nothing happens without an adapted profile, without an
        /// acquisition block there, or without the parameter.
        /// </summary>
        public void SetRoiTilesRegion()
        {
            if (this.AdaptedProfile2Use != null)
            {
                Rect rectRoi = new Rect(1146, 564, 1360, 750);
                AcquisitionBlock block = this.AdaptedProfile2Use.PreScanExperiment.ExperimentBlocks[1] as AcquisitionBlock;
                if (block != null)
                {
                    AcquisitionModeSetup acqMode = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                    if (acqMode != null)
                    {
                        ParameterCollection acqParams = acqMode.DetectorsParameterGroup.Find(acqMode.SelectedImagingDevice);
                        Parameter param = acqParams.Find("Frame");
                        if (param != null)
                        {
                            string framePara = param.Value;
                            rectRoi = PropertyConverter.GetRectFromString(framePara, rectRoi);
                            RectangleGraphics rectRoiGfx = new RectangleGraphics();
                            rectRoiGfx.SetRectangle(rectRoi.Left, rectRoi.Top, rectRoi.Width, rectRoi.Height);
                            this.SetRoiTilesRegion(rectRoiGfx);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces all sample holder regions with one rectangle, "ScanRegion0", whose pixel bounds
        /// are mapped to stage coordinates by the tray type's calibration matrix. Without
        /// calibration the regions are left untouched.
        /// </summary>
        public void SetRoiTilesRegion(RectangleGraphics rectRoi)
        {
            Matrix convertionMatrix = this.PreviewCalibrationData.GetTransformationMatrix(this.SlideOnFrameType);
            if (!convertionMatrix.IsIdentity)
            {
                MatrixTransform transformer = new MatrixTransform(convertionMatrix);
                int i = 0;
                TileRegion tileRream = null;

                this.sampleHolder.TileRegions.Clear();

                tileRream = null;
                RectangleGraphics rectG = rectRoi.Clone() as RectangleGraphics;
                tileRream = new TileRegion();
                tileRream.ContourType = TilesContourType.Rectangle;
                Rect rct = rectG.Bounds;
                rct.Transform(convertionMatrix);
                tileRream.SetFullGeometry(rct, null);
                tileRream.Name = "ScanRegion" + i.ToString();
                tileRream.AnchorMode = TilesAnchorMode.PointsContour;
                this.sampleHolder.TileRegions.Add(tileRream);
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("SlideItem: SetRoiTilesRegion: ROI region added!");
                }
            }
        }
        /// <summary>
        /// Converts the work elements, drawn on a prescan image, into stage-coordinate sample
        /// holder regions. When bounds are given, the prescan matrix is rebuilt from the prescan
        /// stage rectangle. With null bounds the previous matrix is reused, which is identity if
        /// none was ever built.
        /// </summary>
        public void ProcessSlideTissueDetectionData(SubsetBounds boundsImage)
        {
            if (boundsImage != null)
            {
                this.boundsPrescanImage = boundsImage;
                this.convertionMatrixPrescan2Slide = new Matrix();
                // Scale followed by translate maps pixel p to p*(stage size/pixel count) + stage
                // origin. Example: a stage rectangle at X=-500, 4000 wide over 2000 pixels gives 2
                // per pixel, so pixel 100 lands at -300. rectanglePrescanStage must already have
                // been set by ProcessSlidePreviewImage.
                this.convertionMatrixPrescan2Slide.Scale(this.rectanglePrescanStage.Width / boundsImage.SizeX,
                                                            this.rectanglePrescanStage.Height / boundsImage.SizeY);
                this.convertionMatrixPrescan2Slide.Translate(this.rectanglePrescanStage.X, this.rectanglePrescanStage.Y);
            }
            MatrixTransform transformer = new MatrixTransform(this.convertionMatrixPrescan2Slide);
            int i = 0;
            TileRegion tileRream = null;

            // All old regions are dropped, even if no element converts.
            this.sampleHolder.TileRegions.Clear();

            // Elements are cloned, so transforming polygon points does not move the drawn work
            // elements.
            foreach (var e in this.WorkElementCollection)
            {
                tileRream = null;
                var element = e.Clone();
                switch (element.Category)
                {
                    // Rectangles and circles keep only their transformed bounds; the region's
                    // contour type tells the later tiling which shape fills the box.
                    case "RectangleGraphics":
                        tileRream = new TileRegion();
                        tileRream.ContourType = TilesContourType.Rectangle;
                        Rect rct = element.Bounds;
                        rct.Transform(this.convertionMatrixPrescan2Slide);
                        tileRream.SetFullGeometry(rct, null);
                        tileRream.Name = "ScanRegion" + i.ToString();
                        tileRream.AnchorMode = TilesAnchorMode.PointsContour;
                        break;

                    case "CircleGraphics":
                        tileRream = new TileRegion();
                        tileRream.ContourType = TilesContourType.Ellipse;
                        Rect rctc = element.Bounds;
                        rctc.Transform(this.convertionMatrixPrescan2Slide);
                        tileRream.SetFullGeometry(rctc, null);
                        tileRream.Name = "ScanRegion" + i.ToString();
                        tileRream.AnchorMode = TilesAnchorMode.PointsContour;
                        break;

                    // Bezier curves are handled like polygons, built from their points. Both the
                    // bounds and every point are transformed, so the region carries its box and
                    // its outline.
                    case "BezierGraphics":
                    case "PolygonGraphics":
                        tileRream = new TileRegion();
                        tileRream.ContourType = TilesContourType.Polygon;
                        Rect rctp = element.Bounds;
                        rctp.Transform(this.convertionMatrixPrescan2Slide);
                        element.Transform(transformer);
                        tileRream.SetFullGeometry(rctp, element.GetPoints());
                        tileRream.Name = "ScanRegion" + i.ToString();
                        tileRream.AnchorMode = TilesAnchorMode.PointsContour;
                        break;

                    default:
                        break;
                }

                // Unsupported categories produce no region and do not use up a number, so names
                // stay consecutive: ScanRegion0, ScanRegion1, and so on. With imported scene
                // names, the source element's own name is used instead.
                if (tileRream != null)
                {
                    if (this.AdaptedProfile2Use.ScanProfileCommonData.UseImportedSceneNames == true)
                    {
                        tileRream.Name = e.Name;
                    }
                    this.sampleHolder.TileRegions.Add(tileRream);
                    i++;
                }
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("SlideItem: ProcessSlideTissueDetectionData: {0} regions added!", i);
            }
        }
        /// <summary>
        /// Same conversion for elements drawn on a calibrated preview. MoveElement is called on
        /// each clone with the preview frame's left and top, and the result is mapped by the tray
        /// type's calibration matrix. Without calibration nothing changes.
        /// </summary>
        public void ProcessSlideTissueDetectionData(Rect previewFrameRoi, bool saveRegionsTemporarly = false)
        {
            Matrix convertionMatrix = this.PreviewCalibrationData.GetTransformationMatrix(this.SlideOnFrameType);
            if (!convertionMatrix.IsIdentity)
            {
                MatrixTransform transformer = new MatrixTransform(convertionMatrix);
                int i = 0;
                TileRegion tileRream = null;

                // With saveRegionsTemporarly the regions go to this item's TileRegions and the
                // sample holder is left alone; otherwise the sample holder's regions are replaced.
                if (saveRegionsTemporarly == true)
                {
                    this.TileRegions.Clear();
                }
                else
                {
                    this.sampleHolder.TileRegions.Clear();
                }

                foreach (var e in this.WorkElementCollection)
                {
                    tileRream = null;
                    var element = e.Clone();
                    element.MoveElement(previewFrameRoi.Left, previewFrameRoi.Top);
                    switch (element.Category)
                    {
                        case "RectangleGraphics":
                            tileRream = new TileRegion();
                            tileRream.ContourType = TilesContourType.Rectangle;
                            Rect rct = element.Bounds;
                            rct.Transform(convertionMatrix);
                            tileRream.SetFullGeometry(rct, null);
                            tileRream.Name = "ScanRegion" + i.ToString();
                            tileRream.AnchorMode = TilesAnchorMode.PointsContour;
                            break;

                        case "CircleGraphics":
                            tileRream = new TileRegion();
                            tileRream.ContourType = TilesContourType.Ellipse;
                            Rect rctc = element.Bounds;
                            rctc.Transform(convertionMatrix);
                            tileRream.SetFullGeometry(rctc, null);
                            tileRream.Name = "ScanRegion" + i.ToString();
                            tileRream.AnchorMode = TilesAnchorMode.PointsContour;
                            break;

                        case "BezierGraphics":
                        case "PolygonGraphics":
                            tileRream = new TileRegion();
                            tileRream.ContourType = TilesContourType.Polygon;
                            Rect rctp = element.Bounds;
                            rctp.Transform(convertionMatrix);
                            element.Transform(transformer);
                            tileRream.SetFullGeometry(rctp, element.GetPoints());
                            tileRream.Name = "ScanRegion" + i.ToString();
                            tileRream.AnchorMode = TilesAnchorMode.PointsContour;
                            break;

                        default:
                            break;
                    }

                    if (tileRream != null)
                    {
                        if (this.AdaptedProfile2Use.ScanProfileCommonData.UseImportedSceneNames == true)
                        {
                            tileRream.Name = e.Name;
                        }

                        if (saveRegionsTemporarly == true)
                        {
                            this.TileRegions.Add(tileRream);
                        }
                        else
                        {
                            this.sampleHolder.TileRegions.Add(tileRream);
                        }
                        i++;
                    }
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("SlideItem: ProcessSlideTissueDetectionData: {0} regions added to {1}!", i,
                                                                saveRegionsTemporarly ? "SlideItem" : "SampleHolder");
                }
            }
        }
        /// <summary>
        /// Loads a preview or prescan file and shows its thumbnail. It then detects scan regions,
        /// or takes them over, according to TissueDetectionMode, draws them into the preview's
        /// annotation layer, converts them into sample holder regions, and saves the image.
        /// Exceptions while opening or while cutting the shading reference are only logged.
        /// </summary>
        public void ProcessSlidePreviewImage(string fileName, string shadingDefinitionFile)
        {
            this.shadingRefPreviewFile = shadingDefinitionFile;
            ImageDocument previewImageDoc = new ImageDocument();
            ImageDocument previewImageDocShading = null;
            
            ImageOpeningOptions imageOpeningOptions = new ImageOpeningOptions();
            imageOpeningOptions.IsLoadOnDemand = true;
            try
            {
                previewImageDoc.Open(fileName, imageOpeningOptions);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ProcessSlidePreviewImage(): Exception during open of preview image: {0}", ex);
            }
            finally
            {
                // This block runs even after a failed open; it only proceeds when the document has
                // sub-blocks.
                if (previewImageDoc != null)
                {
                    ImageSubBlockCollection subBlocks = previewImageDoc.SubBlocks;
                    if (subBlocks != null && subBlocks.Count > 0)
                    {
                        // The thumbnail scale is 160 over the longer side; for example, a 1600x800
                        // preview gives 0.1.
                        this.PreviewImageScale = 160.0 / (Math.Max(previewImageDoc.Bounds.SizeX, previewImageDoc.Bounds.SizeY));
                        ImageAccessor accessor = subBlocks.CreateAccessor(subBlocks.Bounds);
                        accessor.SetContainerImageReference(previewImageDoc);
                        this.PreviewImage = accessor.GetThumbnail(160, previewImageDoc.Metadata.DisplaySetting);
                        // Setting null makes the getter recreate a single empty "Annotations"
                        // layer until regions are drawn.
                        this.PreviewGraphicLayerCollection = null;

                        if (this.AdaptedProfile2Use.MakePrescanPreview)
                        {
                            // Minimum and maximum start at the opposite extremes, so the first
                            // qualifying sub-block sets both.
                            double minX = double.MaxValue;
                            double minY = double.MaxValue;
                            double maxX = double.MinValue;
                            double maxY = double.MinValue;
                            //Get Coords of tissue not shadie or overlapp corrected
                            foreach (var subBlock in subBlocks)
                            {
                                subBlock.BeginImageMetadataAccess();
                                // Only sub-blocks at scale 1.0 contribute their stage positions.
                                if (subBlock.Scale == 1.0)
                                {
                                    if (subBlock.Metadata.StageXPosition < minX)
                                    {
                                        minX = subBlock.Metadata.StageXPosition;
                                    }
                                    if (subBlock.Metadata.StageXPosition > maxX)
                                    {
                                        maxX = subBlock.Metadata.StageXPosition;
                                    }
                                    if (subBlock.Metadata.StageYPosition < minY)
                                    {
                                        minY = subBlock.Metadata.StageYPosition;
                                    }
                                    if (subBlock.Metadata.StageYPosition > maxY)
                                    {
                                        maxY = subBlock.Metadata.StageYPosition;
                                    }
                                }
                            }

                            if (log.IsDebugEnabled)
                            {
                                log.DebugFormat("ProcessSlidePreviewImage: MinX {0}, MaxX {1}, MinY {2}, MaxY {3}", minX, maxX, minY, maxY);
                            }

                            // Stage positions are tile centers, so the rectangle is widened by
                            // half a tile on each side, using the FocusMap experiment's tile size
                            // and center offset. Example: tiles at X 0 and 3000, 1000 wide, with
                            // no offset give X=-500 and width 4000.
                            var prescanSampleHolder = this.AdaptedProfile2Use.GetSampleHolderFromExp(ScanExperiments.FocusMap);
                            TileDimension prDim = prescanSampleHolder.TileDimension;
                            this.rectanglePrescanStage = new Rect(minX + prDim.CenterOffsetX - (0.5 * prDim.Width), minY + prDim.CenterOffsetY - (0.5 * prDim.Height), maxX - minX + prDim.Width, maxY - minY + prDim.Height);
                        }
                    }
                }
            }

            //Use the right area
            Rect rois = this.AdaptedProfile2Use.GetPrescanFrame();

            // Automatic and interactive modes detect tissue in the image. Manual mode takes
            // regions from the profile or from existing tile regions. Any other mode uses the
            // whole preview as the single region.
            if (this.AdaptedProfile2Use.TissueDetectionMode == TissueDetectionModes.Automatic ||
                this.AdaptedProfile2Use.TissueDetectionMode == TissueDetectionModes.Interactive)
            {
                ImageDocument shadingImageDoc = new ImageDocument();
                ImageDocument preparedImageDoc = null;
                // A calibrated preview, unlike a prescan, needs a shading reference cut to the
                // same area. The subset starts at the prescan frame's corner and spans the
                // preview's size.
                if (this.AdaptedProfile2Use.MakePrescanPreview == false)
                {
                    try
                    {
                        this.AddScalingInformation(ref previewImageDoc);
                        shadingImageDoc.Open(shadingDefinitionFile, imageOpeningOptions);
                        // Example: a frame at X=100, Y=50 with a 500x300 preview gives the subset
                        // text X(100-599)|Y(50-349).
                        Int32Rect roiRect = new Int32Rect((int)rois.Left, (int)rois.Top, (int)rois.Width, (int)rois.Height);
                        //Calculate rightBounds for further subset definition
                        string strSubset = "X(" + roiRect.X + "-" + (roiRect.X + previewImageDoc.Bounds.SizeX - 1).ToString()
                            + ")|Y(" + roiRect.Y + "-" + (roiRect.Y + previewImageDoc.Bounds.SizeY - 1).ToString() + ")";
                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("ProcessSlidePreviewImage: ShadingImage Bounds X: {0}, Y: {1}, Width: {2}, Height: {3}", shadingImageDoc.Bounds.StartX, shadingImageDoc.Bounds.StartY,
                                                                                                                                        shadingImageDoc.Bounds.SizeX, shadingImageDoc.Bounds.SizeY);
                            log.DebugFormat("ProcessSlidePreviewImage: RoiRect X: {0}, Y: {1}, Width: {2}, Height: {3}", roiRect.X, roiRect.Y,
                                                                                                                                        roiRect.Width, roiRect.Height);
                            log.DebugFormat("ProcessSlidePreviewImage: subsetString: {0}", strSubset);
                        }
                        var copy = new Zenlelio.Micro.Processing.CreateSubset();
                        copy.Input = shadingImageDoc;
                        preparedImageDoc = new ImageDocument();
                        copy.Output = preparedImageDoc;
                        copy.SubsetString = strSubset;
                        copy.Execute();
                        if (copy.LastError != null)
                        {
                            log.ErrorFormat("ProcessSlidePreviewImage(): Exception during copy.Execute(): {0}", copy.LastError);
                        }
                        // A processing error is turned into an exception, which the catch below
                        // only logs, so preview processing continues.
                        ProcessingExceptionHelper.ThrowIfFaulted(this, copy);
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ProcessSlidePreviewImage(): Exception during creation of shading image: {0}", ex);
                    }
                    finally
                    {
                        if (shadingImageDoc != null)
                        {
                            shadingImageDoc.Close();
                        }

                        // Gray8 previews are treated as having no usable data, so this size check
                        // is skipped for them. A size mismatch between the preview and the cut
                        // shading image is only logged.
                        if (previewImageDoc.PixelType != PixelType.Gray8)
                        {
                            if (preparedImageDoc != null)
                            {
                                if (previewImageDoc.Bounds.SizeX != preparedImageDoc.Bounds.SizeX ||
                                    previewImageDoc.Bounds.SizeY != preparedImageDoc.Bounds.SizeY)
                                {
                                    log.ErrorFormat("ProcessSlidePreviewImage(): image and shading file have not the same size!!! {0}x{1} - {2}x{3}",
                                                        previewImageDoc.Bounds.SizeX, previewImageDoc.Bounds.SizeY,
                                                        preparedImageDoc.Bounds.SizeX, preparedImageDoc.Bounds.SizeY);
                                }
                            }
                            else
                            {
                                log.Error("ProcessSlidePreviewImage(): shadingImage is null!!!");
                            }
                        }
                    }
                }
                if (previewImageDoc.PixelType != PixelType.Gray8)
                {
                    GraphicLayer annotationLayer = null;
                    previewImageDocShading = new ImageDocument();

                    //Identifiy potential tissue with info in software settings
                    var tissueDetectionProcessing = new TissueDetectionProcessing(this.AdaptedProfile2Use.ScanProfileCommonData.TissueDetectionSettings);
                    // The detector is told whether the slide is marked and whether this is a RAC
                    // prescan. Its HighLevelSample result is copied into the adapted profile.
                    tissueDetectionProcessing.IsSlideMarked = this.AdaptedProfile2Use.TissueDetectionMethod == TissueDetectionMethods.MarkerRecognition;
                    tissueDetectionProcessing.IsRACPrescan = this.AdaptedProfile2Use.MakePrescanPreview && this.AdaptedProfile2Use.UseRACCoarse;

                    try
                    {
                        tissueDetectionProcessing.ProcessPreScannedImage(previewImageDoc, preparedImageDoc);
                        this.AdaptedProfile2Use.HighLevelSample = tissueDetectionProcessing.HighLevelSample;
                    }
                    catch (Exception ex)
                    {
                        log.ErrorFormat("ProcessSlidePreviewImage(): Exception during tissue detection: {0}", ex);
                    }

                    // For a calibrated preview, the detector's shading-corrected image replaces
                    // the original: the original is closed, regions come from the corrected
                    // image's annotation layer, and the thumbnail is rebuilt from it. For a
                    // prescan, the annotation layer of the original document is used.
                    if (!this.AdaptedProfile2Use.MakePrescanPreview)
                    {
                        previewImageDocShading = tissueDetectionProcessing.ShadeCorrectedImage.Clone();
                        previewImageDoc.Close();

                        //Shade corrected image yet accessible
                        annotationLayer = previewImageDocShading.Metadata.Layers.EnsureLayer("Annotation");
                        this.RegionGriddingAndNameAssignment(ref annotationLayer);
                        
                        GraphicLayerCollection glayers = new GraphicLayerCollection();
                        glayers.Add(annotationLayer);
                        this.PreviewGraphicLayerCollection = glayers;

                        ImageSubBlockCollection newSubBlocks = previewImageDocShading.SubBlocks;
                        ImageAccessor accessor2 = newSubBlocks.CreateAccessor(newSubBlocks.Bounds);
                        this.PreviewImageScale = 160.0 / (Math.Max(previewImageDoc.Bounds.SizeX, previewImageDoc.Bounds.SizeY));
                        //Replace preview image with shading corrected version
                        this.PreviewImage = accessor2.GetThumbnail(160, previewImageDocShading.Metadata.DisplaySetting);
                    }
                    else
                    {
                        annotationLayer = previewImageDoc.Metadata.Layers.EnsureLayer("Annotation");
                        this.RegionGriddingAndNameAssignment(ref annotationLayer);
                        GraphicLayerCollection glayers = new GraphicLayerCollection();
                        glayers.Add(annotationLayer);
                        this.PreviewGraphicLayerCollection = glayers;
                    }
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("SlideItem: ProcessSlidePreviewImage: Found elements: {0}", annotationLayer.Elements.Count);
                    }
                    // Detected elements become the work elements as clones. This also clears the
                    // sample holder's regions until the conversion at the end of this method.
                    this.WorkElementCollection = annotationLayer.Elements;
                }
                else
                {
                    log.ErrorFormat("ProcessSlidePreviewImage: preview image has no valid data! {0}", fileName);
                }
                if (preparedImageDoc != null)
                {
                    preparedImageDoc.Close();
                }
            }
            else if (this.AdaptedProfile2Use.TissueDetectionMode == TissueDetectionModes.Manually)
            {
                // Manual mode reuses existing work elements; the profile's imported regions are
                // taken only when there are none.
                if ((this.WorkElementCollection != null && this.WorkElementCollection.Count == 0)
                    || this.WorkElementCollection == null)
                {
                    if (this.AdaptedProfile2Use.ScanProfileCommonData.WorkElementCollection != null)
                    {
                        this.WorkElementCollection = this.AdaptedProfile2Use.ScanProfileCommonData.WorkElementCollection;
                    }
                }
                // After a prescan on a slide already past New, regions may exist in stage
                // coordinates. They are redrawn as preview-pixel elements through the inverse of
                // the prescan pixel-to-stage matrix, using the item's own TileRegions when it has
                // any and the sample holder's otherwise.
                if (this.AdaptedProfile2Use.MakePrescanPreview && this.SlideProcessingState > SlideState.Slide_New)
                {
                    /***** Create graphics within preview image***/
                    Matrix convertionPix2StageMatrix = new Matrix();
                    convertionPix2StageMatrix.Scale(this.rectanglePrescanStage.Width / previewImageDoc.Bounds.SizeX,
                                                this.rectanglePrescanStage.Height / previewImageDoc.Bounds.SizeY);
                    convertionPix2StageMatrix.Translate(this.rectanglePrescanStage.X, this.rectanglePrescanStage.Y);
                    if (!convertionPix2StageMatrix.IsIdentity)
                    {
                        this.WorkElementCollection.Clear();
                        MatrixTransform transform = new MatrixTransform(convertionPix2StageMatrix);
                        var tileList = (this.TileRegions.Count > 0 ? this.TileRegions : this.sampleHolder.TileRegions);
                        foreach (TileRegion region in tileList)
                        {

                            switch (region.ContourType)
                            {
                                case TilesContourType.Rectangle:
                                    RectangleGraphics rect = new RectangleGraphics();
                                    // Rectangles are rebuilt from center and size. For example,
                                    // center (1000,2000) with size 400x200 is the stage box
                                    // (800,1900,400,200), which is then mapped back to pixels.
                                    Rect transArea = transform.Inverse.TransformBounds(new Rect(region.CenterPosition.X - (region.ContourSize.Width * 0.5), 
                                                                                                region.CenterPosition.Y - (region.ContourSize.Height* 0.5),
                                                                                                region.ContourSize.Width,
                                                                                                region.ContourSize.Height));
                                    rect.SetRectangle(transArea.X, transArea.Y, transArea.Width, transArea.Height);
                                    this.WorkElementCollection.Add(rect);
                                    break;

                                case TilesContourType.Polygon:
                                    PolygonGraphics poly = new PolygonGraphics();
                                    foreach (Point p in region.PolygonPoints)
                                    {
                                        poly.Points.Add(transform.Inverse.Transform(p));
                                    }
                                    this.WorkElementCollection.Add(poly);
                                    break;

                                case TilesContourType.Ellipse:
                                    CircleGraphics circle = new CircleGraphics();
                                    Rect transAreac = transform.Inverse.TransformBounds(new Rect(region.CenterPosition.X - (region.ContourSize.Width * 0.5),
                                                                                                region.CenterPosition.Y - (region.ContourSize.Height * 0.5),
                                                                                                region.ContourSize.Width,
                                                                                                region.ContourSize.Height));
                                    // The circle is centered in the mapped box, and its radius is
                                    // half the box width; the height is not used.
                                    circle.SetCircle(transAreac.X + (transAreac.Width * 0.5), transAreac.Y + (transAreac.Height * 0.5), transAreac.Width * 0.5);
                                    this.WorkElementCollection.Add(circle);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
               }
                else
                {
                    // In manual mode, calibrated previews only get their pixel scaling written and
                    // are saved.
                    this.AddScalingInformation(ref previewImageDoc);
                    previewImageDoc.Save();
                }

                // Every work element is drawn green with thickness 2 and a stroke that does not
                // grow with zoom, then sorted and named.
                if (this.WorkElementCollection != null)
                {
                    //Set layer params for Gui appearance
                    GraphicLayer annotationLayer = previewImageDoc.Metadata.Layers.EnsureLayer("Annotation");
                    annotationLayer.Elements.Clear();
                    
                    foreach (var element in this.WorkElementCollection)
                    {
                        element.StrokeThickness = 2.0;
                        element.Stroke = new SolidColorBrush(Colors.Green);
                        element.StrokeZoomWithImage = false;
                        annotationLayer.Elements.Add(element);
                    }

                    GraphicLayerCollection glayers = new GraphicLayerCollection();
                    this.RegionGriddingAndNameAssignment(ref annotationLayer);
                    glayers.Add(annotationLayer);
                    this.PreviewGraphicLayerCollection = glayers;
                }
            }
            else
            {
                // Create graphic region as first ROI
                this.WorkElementCollection.Clear();
                // Other detection modes use one rectangle covering the whole preview as the only
                // region.
                RectangleGraphics roi = GraphicElementManager.CreateInstance("RectangleGraphics") as RectangleGraphics;
                var size = new Int32Rect(previewImageDoc.Bounds.StartX, previewImageDoc.Bounds.StartY, previewImageDoc.Bounds.SizeX, previewImageDoc.Bounds.SizeY);
                roi.SetRectangle(0, 0, size.Width, size.Height);
                roi.StrokeThickness = 2.0;
                roi.Stroke = new SolidColorBrush(Colors.Green);

                this.WorkElementCollection.Add(roi);

                //Set layer params for Gui appearance
                GraphicLayer annotationLayer = previewImageDoc.Metadata.Layers.EnsureLayer("Annotation");
                annotationLayer.Elements.Clear();

                foreach (var element in this.WorkElementCollection)
                {
                    annotationLayer.Elements.Add(element);
                }
                this.RegionGriddingAndNameAssignment(ref annotationLayer);
            }

            // Final conversion to stage regions. Prescans use the prescan matrix built from the
            // preview's bounds and save the preview in place. Calibrated previews use the
            // calibration matrix with the prescan frame as offset, and the shading-corrected
            // image, when one exists, is written over the original file.
            if (this.AdaptedProfile2Use.MakePrescanPreview == true)
            {
                this.ProcessSlideTissueDetectionData(previewImageDoc.Bounds);
                if (previewImageDoc != null)
                {
                    previewImageDoc.Save();
                }
            }
            else
            {
                this.ProcessSlideTissueDetectionData(rois, false);
                if (previewImageDocShading != null)
                {
                    previewImageDocShading.SaveAs(fileName);
                }
            }

            if (previewImageDoc != null)
            {
                previewImageDoc.Close();
            }

            if (previewImageDocShading != null)
            {
                previewImageDocShading.Close();
            }
        }

        /// <summary>
        /// In-memory variant for a given document and profile. It runs automatic or interactive
        /// tissue detection without a shading reference, sorts and names the found regions, and
        /// returns the same document; other modes return it unchanged. Scene naming inside
        /// RegionGriddingAndNameAssignment still reads this item's adapted profile, not the profile
        /// argument. Errors are only logged.
        /// </summary>
        public ImageDocument ProcessSlidePreviewImage(ImageDocument preview, ScanProfile profile)
        {

            if (profile.TissueDetectionMode == TissueDetectionModes.Automatic ||
               profile.TissueDetectionMode == TissueDetectionModes.Interactive)
            {
                //Identifiy potential tissue with info in software settings
                var tissueDetectionProcessing = new TissueDetectionProcessing(profile.ScanProfileCommonData.TissueDetectionSettings);
                tissueDetectionProcessing.IsSlideMarked = profile.TissueDetectionMethod == TissueDetectionMethods.MarkerRecognition;
                tissueDetectionProcessing.IsRACPrescan = profile.MakePrescanPreview && profile.UseRACCoarse;

                if (!profile.MakePrescanPreview)
                {
                    this.AddScalingInformation(ref preview);
                }

                try
                {
                    tissueDetectionProcessing.ProcessPreScannedImage(preview, null);
                    profile.HighLevelSample = tissueDetectionProcessing.HighLevelSample;

                    //Graphics yet accessible
                    GraphicLayer annotationLayer = preview.Metadata.Layers.EnsureLayer("Annotation");
                    this.RegionGriddingAndNameAssignment(ref annotationLayer);

                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("SlideItem: ProcessSlidePreviewImage: Found elements: {0}", annotationLayer.Elements.Count);
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("ProcessSlidePreviewImage(): Exception: {0}", ex);
                }
            }
            return preview;
        }

        /// <summary>
        /// Writes a container with the label and preview files attached. With final, it opens the
        /// scan image, adds label metadata, deletes temporary files and saves under the scan path.
        /// Otherwise, a container initialized from the preview is saved under the temporary preview
        /// path. Returns false and sets LastError when a step throws; the document is closed in
        /// every case.
        /// </summary>
        public bool BuildImageContainer(ReadOnlyCollection<string> recognizedCode, bool final)
        {
            string preImageFile = string.Empty;
            string labelImageFile = string.Empty;
            ImageDocument newImageDoc = new ImageDocument();
            bool returnVal = true;
            bool isOpened = false;

            ImageOpeningOptions imageOpeningOptions = new ImageOpeningOptions();
            imageOpeningOptions.IsLoadOnDemand = true;
            try
            {
                if (final)
                {
                    newImageDoc.Open(this.ImageFile(ScanImages.Default), imageOpeningOptions);
                    isOpened = true;
                    //Prepare correct display settings
                    ExperimentImageDisplaySettingsHelper helper = new ExperimentImageDisplaySettingsHelper();
                    // Display settings are filled in from the ScanTL experiment when the scan
                    // image still needs them.
                    helper.InitializeDisplayDisplaySettingsIfNeeded(newImageDoc, this.AdaptedProfile2Use.GetExperiment(ScanExperiments.ScanTL));
                }
                else
                {
                    using (ImageDocument previewImageDoc = new ImageDocument())
                    {
                        previewImageDoc.Open(this.ImageFile(ScanImages.Preview), imageOpeningOptions);
                        newImageDoc.InitializeFrom(previewImageDoc);
                        isOpened = true;
                    }
                }

                var labelAttachment = new BinaryData(MemoryKind.FileStream);
                labelAttachment.DataFormat = BinaryDataFormats.Czi;
                labelAttachment.Name = BinaryDataNames.Label;

                // A missing label or preview file is only logged; the container is still written
                // without that attachment.
                labelImageFile = this.ImageFile(ScanImages.Label);
                if (File.Exists(labelImageFile))
                {
                    FileStream fs = File.Open(labelImageFile, FileMode.Open);
                    labelAttachment.ReadFromStream(fs, fs.Length);
                    fs.Close();
                    newImageDoc.Attachments.Add(labelAttachment);
                }
                else
                {
                    log.ErrorFormat("SlideItem: BuildImageContainer: label image not found: {0}", labelImageFile);
                }

                var previewAttachment = new BinaryData(MemoryKind.FileStream);
                previewAttachment.DataFormat = BinaryDataFormats.Czi;
                previewAttachment.Name = BinaryDataNames.SlidePreview;

                preImageFile = this.ImageFile(ScanImages.Preview);
                if (File.Exists(preImageFile))
                {
                    FileStream fs = File.Open(preImageFile, FileMode.Open);
                    previewAttachment.ReadFromStream(fs, fs.Length);
                    fs.Close();
                    newImageDoc.Attachments.Add(previewAttachment);
                }
                else
                {
                    log.ErrorFormat("SlideItem: BuildImageContainer: preview image not found: {0}", preImageFile);
                }

                // The rename happens only after both files were read into attachments. Afterwards
                // ImageFile returns paths under the new Name, so each file can be moved from its
                // old path to the new one.
                if (recognizedCode != null)
                {
                    this.SubstituteNameWithRecognizedCode(recognizedCode);
                }

                // Paths stored in LabelImageFile or PreviewImageFile do not follow the name, so in
                // that case source and destination of the move are the same path.
                if (recognizedCode != null)
                {
                    //check if prefix in pre- and label-image might change -> in this case save under new name
                    if (File.Exists(labelImageFile))
                    {
                        File.Move(labelImageFile, this.ImageFile(ScanImages.Label));
                    }
                    if (File.Exists(preImageFile))
                    {
                        File.Move(preImageFile, this.ImageFile(ScanImages.Preview));
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("BuildImageContainer(): Exception: {0}", ex);
                returnVal = false;
                this.LastError = ex.Message;
            }
            finally
            {
                try
                {
                    if (!isOpened)
                    {
                        log.ErrorFormat("BuildImageContainer(): source image could not be opened, nothing saved");
                    }
                    else
                    {
                        string imagePath = string.Empty;

                        // The scan path is resolved after any rename, so the final container is
                        // saved under the new name unless ScanImageFile is set.
                        if (final)
                        {
                            imagePath = this.ImageFile(ScanImages.Default);

                            // Metadata and cleanup run before SaveAs. InternalPostProcessing
                            // deletes the temporary files unless the profile is in debug mode.
                            this.AddSpecialMetaData(ref newImageDoc);
                            this.InternalPostProcessing(this.AdaptedProfile2Use.Debug);
                        }
                        else
                        {
                            imagePath = this.ImageFile(ScanImages.TempPreview);
                        }

                        newImageDoc.SaveAs(imagePath);
                    }

                }
                catch (Exception ex)
                {
                    log.ErrorFormat("BuildImageContainer(): Exception during SaveAs: {0}", ex);
                    returnVal = false;
                    this.LastError = ex.Message;
                }
                finally
                {
                    newImageDoc.Close();
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Adds barcode and OCR text to the label metadata and records the acquisition duration.
        /// For non-fluorescence images with at least one channel, it also adds light-source
        /// settings to the first channel.
        /// </summary>
        private void AddSpecialMetaData(ref ImageDocument imageDoc)
        {
            var label = imageDoc.Metadata.AttachmentInfos.OpenLabelInfo();
            var barcodeMetadata = label.OpenBarcode();
            barcodeMetadata.Type = this.RecognizedBarcodeInformation;
            barcodeMetadata.Content = this.RecognizedBarcode;
            var ocrMetadata = label.OpenOCR();
            ocrMetadata.Content = this.OCRResult;

            double durationInMs = 0.0;
            // If the scan started before the preview, only the scan interval counts; otherwise the
            // preview and scan intervals are added. Example: a 2-minute preview and a 10-minute
            // scan give 720000 ms.
            if (this.TimeStartScan < this.TimeStartPreview)
            {
                durationInMs = this.TimeScanFinished.Subtract(this.TimeStartScan).TotalMilliseconds;
            }
            else
            {
                durationInMs = (this.TimePreviewFinished.Subtract(this.TimeStartPreview)
                                + this.TimeScanFinished.Subtract(this.TimeStartScan)).TotalMilliseconds;
            }
            imageDoc.Metadata.Information.Image.AcquisitionDuration = durationInMs;

            //Add LineSCan specific information
            if (!this.AdaptedProfile2Use.IsFluorescense && imageDoc.Metadata.Information.Image.Dimensions.Channels.Count > 0)
            {
                var ch = imageDoc.Metadata.Information.Image.Dimensions.Channels[0];
                // A light-source entry is created on the first channel when none exists, so the
                // values below have a place to go.
                if (ch.LightSourcesSettings.Count < 1)
                {
                    var mSetting = new LightSourceSettingsMetadata();
                    mSetting.LightSourceRef.Id = "LightSourceId";
                    ch.LightSourcesSettings.Add(mSetting);
                }
                // These starting values are passed by reference and may be replaced by
                // GetLineScanLightSettings. Only power and duration are written, with power as a
                // percent string such as "40 %".
                int power = 300;
                double duration = 0.05;
                int scanspeed = 10;
                bool success = this.AdaptedProfile2Use.GetLineScanLightSettings(ref power, ref duration, ref scanspeed);
                if (success)
                {
                    var lSetting = ch.LightSourcesSettings[0];
                    lSetting.Intensity = power + " %";
                    lSetting.FlashDuration = duration;
                }
                else
                {
                    log.Error("AddSpecialMetaData:GetLineScanLightSettings returns false!");
                }
            }
        }

        /// <summary>
        /// Outside debug mode, deletes the temporary preview, the coarse focus map (kept when
        /// prescan preview is used) and the fine focus map, and clears their stored paths.
        /// </summary>
        private void InternalPostProcessing(bool isDebug)
        {
            if (!isDebug)
            {
                var itemList = new List<string>();
                // Each path is read before its property is cleared. ImageFile returns the stored
                // path, and once it is cleared would build a different one, for the temporary
                // preview even a new unique name.
                itemList.Add(this.ImageFile(ScanImages.TempPreview));
                this.TempPreviewFile = string.Empty;
                if (!this.AdaptedProfile2Use.MakePrescanPreview)
                {
                    itemList.Add(this.ImageFile(ScanImages.FocusMap));
                    this.CoarseFMImageFile = string.Empty;
                }
                itemList.Add(this.ImageFile(ScanImages.FocusMapFine));
                this.FineFMImageFile = string.Empty;
                
                foreach (string item in itemList)
                {
                    // Each file has its own try, so one failed deletion does not stop the others.
                    if (File.Exists(item))
                    {
                        try
                        {
                            File.Delete(item);
                        }
                        catch (Exception ex)
                        {
                            log.ErrorFormat("Exception during deletion of temporary file occoured: {0}!", ex.Message);
                        }
                    }
                }
            }

        }
        /// <summary>
        /// Prepares the sample holder for a focus experiment and computes its focus points. Returns
        /// false with LastError set when there are no regions, no camera, no objective changer or
        /// no objective configuration, or when an exception occurs. Otherwise returns the result of
        /// UpdateScanSampleHolder.
        /// </summary>
        public bool InitializeFocusMap(ScanExperiments experiment, bool isPreviewScan = false)
        {
            bool success = true;
            try
            {
                // A preview scan without regions uses the prescan frame as its single region.
                if (isPreviewScan == true && this.sampleHolder.TileRegions.Count == 0)
                {
                    this.SetRoiTilesRegion();
                }

                this.AdaptedProfile2Use.InitSampleHolderFromExp(this.sampleHolder, experiment);

                if (this.sampleHolder.TileRegions.Count < 1)
                {
                    this.LastError = "Can't continue because no scan regions available for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + "!";
                    return false;
                }

                foreach (var region in this.sampleHolder.TileRegions)
                {
                    // Support points may lie outside region contours, because points taken over
                    // from the coarse map are assigned to regions only by tile-sized overlap.
                    region.AreSupportPointsOutsideContourAllowed = true;
                }
                var strats = this.AdaptedProfile2Use.GetFocusPointStrategy(experiment);
                var calculator = new FocusPointCalculator(new SampleHolder[] { this.sampleHolder });
                // Fluorescence scans focus on every tile: whatever strategies the profile has are
                // replaced by the every-tile strategy with value "1".
                if (experiment == ScanExperiments.ScanTL && this.AdaptedProfile2Use.IsFluorescense)
                {
                    if (strats == null)
                    {
                        strats = new FocusPointStrategySet();
                    }
                    strats.FocusPointStrategyList.Clear();
                    strats.FocusPointStrategyList.Add(new KeyValuePair<string,string>(
                        FocusPointStrategyTypes.EveryTileFocusPointStrategy.ToString(), "1"));
                }
                var surfaceOptions = new FocusSurfaceOptions();
                surfaceOptions.UseFixedZPosition = true;                    // Flag for usage of GUI z-position
                surfaceOptions.SurfaceMode = FocusSurfaceMode.ZConstant;    // Use mean value for all focus positions of scene
                
                bool isRegularTiling = false;
                if (strats != null)
                {
                    isRegularTiling = strats.UseRegularGrid;
                }
                // Tissue dilation is applied only when the grid is not regular.
                if (!isRegularTiling)
                {
                    calculator.TissueRegionDilation = this.AdaptedProfile2Use.TissueRegionDilation;
                }
                // Preview scans, the ScanTL scan and regular-grid strategies use Regular tiling;
                // everything else uses Garnet tiling.
                calculator.TilingMode = isPreviewScan || experiment == ScanExperiments.ScanTL || isRegularTiling ? FocusPointCalculator.Tiling.RegularGrid : FocusPointCalculator.Tiling.Adaptive;
                
                // Fine map and scan use a constant Z per tile. For a fine map after prescan
                // preview, support points are taken from the coarse map, and if that fails, Z is
                // constant per region.
                if (experiment == ScanExperiments.FocusMapFine || experiment == ScanExperiments.ScanTL)
                {
                    // Created from existing coarse map
                    surfaceOptions.SurfaceMode = FocusSurfaceMode.PerTileZConstant;
                    //For FineFocusMap try take SupportPoints from Coarse, if not take FocusMap zValue.
                    if (this.AdaptedProfile2Use.MakePrescanPreview &&
                        experiment == ScanExperiments.FocusMapFine &&
                        !this.CopySupportPoints2Regions())
                    {
                        surfaceOptions.SurfaceMode = FocusSurfaceMode.PerRegionZConstant;
                    }
                }
                if (strats != null
                     && strats.FocusPointStrategyList.Count > 0)
                {
                    calculator.FocusPointStrategy = strats.GetFocusPointStrategyFromList();
                }

                Camera camera = DeviceManager.Instance.FindDevice(this.AdaptedProfile2Use.GetSelectedCamera(experiment)) as Camera;
                if (camera == null)
                {
                    this.LastError = "InitializeFocusMap: No camera found for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + ""; 
                    return false;
                }

                var changer = DeviceManager.Instance.FindDevice(ComponentIds.ObjectiveChanger) as ObjectiveChanger;
                if (changer == null)
                {
                    this.LastError = "InitializeFocusMap: No objective changer found for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + "";
                    return false;
                }

                //Dependand on calibration, might the objective is part of the same group !!!!!!!!!!!!!!!!!!. Just use first one in case of this situation-
                string selectedObjective = this.AdaptedProfile2Use.GetSelectedObjective(experiment);
                // The objective is looked up by the position number stored as text in the profile.
                var changerItem = changer.GetChangerItemByPosition(Convert.ToInt32(selectedObjective)) as ObjectiveConfiguration;
                if (changerItem == null || selectedObjective.Equals(string.Empty))
                {
                    this.LastError = "InitializeFocusMap: No objective configuration found for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + "";
                    return false;
                }
                double magnification = changerItem.Magnification;

                var parameterCollectionGroup = new ParameterCollectionGroup();
                var parameterCollection = new ParameterCollection(changer.ComponentId);
                parameterCollection.Add(new Parameter("PositionName", changerItem.UniqueName));
                parameterCollectionGroup.Add(parameterCollection);
                // A scaling calibration for this objective position overrides the nominal
                // magnification when its total magnification is positive.
                ScalingCalibration scalingCalibration = CalibrationManager.Instance.GetCalibrationFor<ScalingCalibration>(parameterCollectionGroup, true, false);
                if (scalingCalibration != null && scalingCalibration.TotalMagnification > 0)
                {
                    magnification = scalingCalibration.TotalMagnification;
                }
                // Tile size follows from the camera and the effective magnification.
                TileDimension td = FocusPointCalculator.GetTileDimension(camera, magnification);

                calculator.CalculateFocusPoints(td, surfaceOptions);
                //If needed, create and save the sample holder
                if (this.AdaptedProfile2Use.Debug)
                {
                    // In debug mode the computed sample holder is written to "<experiment>0.xml"
                    // in the application profile folder.
                    this.sampleHolder.SaveToXmlFile("SampleHolder", Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserData), experiment.ToString() + "0.xml"));
                }

                // The computed sample holder is handed back to the profile for the experiment, and
                // its result decides the return value.
                success = this.AdaptedProfile2Use.UpdateScanSampleHolder(this.sampleHolder, experiment);
            }
            catch (Exception ex) 
            {
                log.ErrorFormat("InitializeFocusMap(): Exception: {0}", ex);
                this.LastError = "InitializeFocusMap: exception occured for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + "";
                return false;
            }

            return success;
        }

        /// <summary>
        /// Assigns the coarse map's support points, held in the template by
        /// ProcessFocusMapExperiment, to the current regions. Each point is widened to a tile of
        /// the coarse experiment's size and given to every region whose contour intersects it, so
        /// one point can serve several regions. Returns false only when camera, changer or
        /// objective cannot be found.
        /// </summary>
        private bool CopySupportPoints2Regions()
        {
            
            const ScanExperiments expCF = ScanExperiments.FocusMap;

            Camera camera = DeviceManager.Instance.FindDevice(this.AdaptedProfile2Use.GetSelectedCamera(expCF)) as Camera;
            if (camera == null)
            {
                this.LastError = "InitializeFocusMap: No camera found for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + "";
                return false;
            }

            var changer = DeviceManager.Instance.FindDevice(ComponentIds.ObjectiveChanger) as ObjectiveChanger;
            if (changer == null)
            {
                this.LastError = "InitializeFocusMap: No objective changer found for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + "";
                return false;
            }

            //Dependand on calibration, might the objective is part of the same group !!!!!!!!!!!!!!!!!!. Just use first one in case of this situation-
            string selectedObjective = this.AdaptedProfile2Use.GetSelectedObjective(expCF);
            var changerItem = changer.GetChangerItemByPosition(Convert.ToInt32(selectedObjective)) as ObjectiveConfiguration;
            if (changerItem == null || selectedObjective.Equals(string.Empty))
            {
                this.LastError = "InitializeFocusMap: No objective configuration found for tray: " + this.FrameOnTrayPos + ", slide: " + this.SlideOnFramePos + "";
                return false;
            }
            double magnification = changerItem.Magnification;

            var parameterCollectionGroup = new ParameterCollectionGroup();
            var parameterCollection = new ParameterCollection(changer.ComponentId);
            parameterCollection.Add(new Parameter("PositionName", changerItem.UniqueName));
            parameterCollectionGroup.Add(parameterCollection);
            ScalingCalibration scalingCalibration = CalibrationManager.Instance.GetCalibrationFor<ScalingCalibration>(parameterCollectionGroup, true, false);
            if (scalingCalibration != null && scalingCalibration.TotalMagnification > 0)
            {
                magnification = scalingCalibration.TotalMagnification;
            }
            TileDimension td = FocusPointCalculator.GetTileDimension(camera, magnification);

            foreach (var region in this.sampleHolder.TileRegions)
            {
                region.SupportPoints.Clear();
            }
            foreach (var sp in this.sampleHolder.Template.SupportPoints)
            {
                // A 1x1 box inflated by half a tile on each side. For a 500x400 tile at
                // (1000,2000) it covers X 750 to 1251 and Y 1800 to 2201.
                Rect rCenter = new Rect(sp.X, sp.Y, 1.0, 1.0);
                rCenter.Inflate(td.Width / 2, td.Height / 2);
                //Add Centers at least to one of the regions
                foreach (var region in this.sampleHolder.TileRegions)
                {
                    var iG = region.GetContourGeometry();
                    if (iG != null)
                    {
                        if (TilesGeometryHelper.IntersectsGeometry(iG, rCenter))
                        {
                            region.SupportPoints.Add(sp);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the focus results stored in the image of a prescan, coarse or fine focus-map run.
        /// Each successful focus action becomes a support point for its region and for the
        /// template, and every region gets the mean Z. Returns false when the image cannot be
        /// opened or when a fine map has no successful result at all.
        /// </summary>
        public bool ProcessFocusMapExperiment(ScanExperiments experiment)
        {
            string newimageFile = string.Empty;
            bool returnVal = true;

            switch (experiment)
            {
                case ScanExperiments.PreScan:
                    newimageFile = this.ImageFile(ScanImages.Prescan);
                    break;
                case ScanExperiments.FocusMap:
                    newimageFile = this.ImageFile(ScanImages.FocusMap);
                    break;
                case ScanExperiments.FocusMapFine:
                    newimageFile = this.ImageFile(ScanImages.FocusMapFine);
                    break;
                default:
                    break;
            }
            
            ImageDocument newimageDoc = new ImageDocument();
            ImageOpeningOptions imageOpeningOptions = new ImageOpeningOptions();
            imageOpeningOptions.IsLoadOnDemand = true;
            try
            {
                newimageDoc.Open(newimageFile, imageOpeningOptions);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ProcessFocusMapExperiment(): Exception: {0}", ex);
                return false;
            }

            // Clear all existing data
            this.sampleHolder.Template.SupportPoints.Clear();
            // All support points are cleared first, so these results replace earlier maps rather
            // than extending them.
            foreach (var region in this.sampleHolder.TileRegions)
            {
                region.SupportPoints.Clear();
            }

            //Prepare sum for further average support point calculation
            TimelineTracksMetadataCollection tracks = newimageDoc.Metadata.Information.TimelineTracks;
            if (tracks != null)
            {
                int zCount = 0;
                double zSum = 0;
                foreach (TimelineTrackMetadata track in tracks)
                {
                    track.GetXmlString("TimelineElements");
                    foreach (TimelineElementMetadata elementMetadata in track.TimelineElements)
                    {
                        // To use Z (or X/Y in future) of the current stage focus point
                        //Check whether focusing succeeded
                        if (elementMetadata.EventInformation.FocusAction.Result == FocusActionEventMetadata.FocusActionResult.Success)
                        {
                            //Count up number of succesfull actions
                            zCount++;
                            SupportPoint sp = new SupportPoint();
                            sp.Z = elementMetadata.EventInformation.FocusAction.ResultPosition.Value;
                            sp.X = elementMetadata.EventInformation.FocusAction.X.Value;
                            sp.Y = elementMetadata.EventInformation.FocusAction.Y.Value;
                            // The region id stored with the focus action links the point to its
                            // tile region. Points whose region is not found are still kept in the
                            // template.
                            long id = elementMetadata.EventInformation.FocusAction.RegionId.Value;
                            zSum += sp.Z;
                            //Assignment to fitting region
                            var region = this.sampleHolder.FindTileRegionWithId(id);
                            if (region != null)
                            {
                                region.SupportPoints.Add(sp);
                            }
                            //Add to framework list, too
                            this.sampleHolder.Template.SupportPoints.Add(sp);
                        }
                    }
                }
                //If we have found any successfull focusing we can calculate average position over all used points
                if (zCount > 0)
                {
                    bool atLeastOneRegionHasNoSupport = false;
                    foreach (var region in this.sampleHolder.TileRegions)
                    {
                        // Every region gets the mean of all successful Z values; for example, 100,
                        // 102 and 104 give 102.
                        region.Z = zSum / zCount;
                        if (region.SupportPoints.Count <= 0)
                        {
                            atLeastOneRegionHasNoSupport = true;
                            if (log.IsDebugEnabled)
                            {
                                log.ErrorFormat("Invalid focus map! {0}: For region {1} no focus point could be found.", newimageFile, region.Name);
                            }
                            // For the FineFocusMap, we do not add such SupportPoints in order to forbid such tiles to be created later during scan
                            if (experiment != ScanExperiments.FocusMapFine)
                            {
                                // A region without a point gets one at its center with the mean Z,
                                // except for a fine map. There such regions are removed further
                                // down and a warning is shown.
                                var sP = new SupportPoint();
                                sP.Z = region.Z;
                                sP.X = region.CenterPosition.X;
                                sP.Y = region.CenterPosition.Y;
                                region.SupportPoints.Add(sP);
                            }
                        }
                    }
                    if (atLeastOneRegionHasNoSupport && experiment == ScanExperiments.FocusMapFine)
                    {
                        string title = Zenlelio.Micro.Localizer.Instance.GetString("SlideScannerGeneralMessages_InvalidFocusMapTitle", "Invalid focus map!");
                        string message = Zenlelio.Micro.Localizer.Instance.GetString("SlideScannerGeneralMessages_InvalidFocusMapWarning", "Not for all regions focus points could be found.");
                        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, title, newimageFile + ": " + message));
                    }
                }
                else
                {
                    log.WarnFormat("No focus results available during run of {0} experiment!", experiment);
                    // For the FineFocusMap, we require a working FocusMap and want to break with error in this case
                    if (experiment == ScanExperiments.FocusMapFine)
                    {
                        returnVal = false;
                    }
                    else
                    {
                        // With no successful focus at all, coarse runs fall back to one point at
                        // the middle of the coarse focus range. The same SupportPoint instance is
                        // added to every region.
                        var sPoint = new SupportPoint();
                        sPoint.Z = this.AdaptedProfile2Use.GetMiddleOfCoarseRange(ScanExperiments.FocusMap);
                        sPoint.X = -25000;
                        sPoint.Y = 12000;
                        foreach (var region in this.sampleHolder.TileRegions)
                        {
                            //Just add default support point if nothing was found befor
                            if (region.SupportPoints.Count <= 0)
                            {
                                region.SupportPoints.Add(sPoint);
                            }
                        }
                        log.WarnFormat("Use the middle of coarse range for FineFocusMap experiment! : {0}", sPoint.Z);
                    }
                }
            }
            // No information about focusing act in document -> No suitable focus points found.
            else
            {
                log.WarnFormat("No focus results at all available during run of {0} experiment!", experiment);
                // For the FineFocusMap, we require a working FocusMap and want to break with error in this case
                if (experiment == ScanExperiments.FocusMapFine)
                {
                    returnVal = false;
                }
                else
                {
                    var sPoint = new SupportPoint();
                    sPoint.Z = this.AdaptedProfile2Use.GetMiddleOfCoarseRange(ScanExperiments.FocusMap);
                    sPoint.X = -25000;
                    sPoint.Y = 12000;
                    foreach (var region in this.sampleHolder.TileRegions)
                    {
                        //Just add default support point if nothing was found befor
                        if (region.SupportPoints.Count <= 0)
                        {
                            region.SupportPoints.Add(sPoint);
                        }
                    }
                }
            }
            
            // After a fine map, regions without points are removed only when the run succeeded. In
            // every case the sample holder is then reinitialized and updated for the ScanTL
            // experiment.
            if (experiment == ScanExperiments.FocusMapFine)
            {
                if (returnVal == true)
                {
                    //Delete regions with no SupportPoints in order to avoid malicious additions of cropping areas during later scan
                    for (int i = this.sampleHolder.TileRegions.Count - 1; i >= 0; i--)
                    {
                        // Walking backwards keeps the remaining indices valid while regions are
                        // removed.
                        if (this.sampleHolder.TileRegions[i].SupportPoints.Count <= 0)
                        {
                            this.sampleHolder.TileRegions.Remove(this.sampleHolder.TileRegions[i]);
                        }
                    }
                }
                //Always continue with a complete sampleholder
                this.AdaptedProfile2Use.InitSampleHolderFromExp(this.sampleHolder, ScanExperiments.ScanTL);
                //Adapt
                this.AdaptedProfile2Use.UpdateScanSampleHolder(this.sampleHolder, ScanExperiments.ScanTL);
            }

            if (newimageDoc != null)
            {
                newimageDoc.Close();
            }

            return returnVal;
        }

        /// <summary>
        /// Estimated scan area: the cumulated tile count from ExperimentManager times the tile area
        /// without overlap. Example: 50 tiles of 1000x800 with overlap 0.1 give 900*720*50 =
        /// 32400000. A zero result is returned as positive infinity.
        /// </summary>
        public double GetScanArea()
        {
            var count = ExperimentManager.Instance.CumulatedTilesCount;
            var dim = this.sampleHolder.TileDimension;
            var overlap = this.sampleHolder.Overlap;
            TileDimension dimReduced = new TileDimension(dim.Width * (1 - overlap), dim.Height * (1 - overlap));
            double size = dimReduced.Width * dimReduced.Height * count;
            return size != 0 ? size : double.PositiveInfinity;
        }

        /// <summary>
        /// The number of scenes equals the number of sample holder regions.
        /// </summary>
        public int GetNumberOfScenes()
        {
            return this.sampleHolder.TileRegions.Count;
        }

        /// <summary>
        /// Empty body; because of the Conditional attribute, calls to it are dropped unless the
        /// DEBUG symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void ProcessScanExperiment()
        {
        }

        /// <summary>
        /// Draws the support points of region startS onto layer strLayer as markers labelled with
        /// Z, then saves the document. Each stage position is made relative to imagebounds, scaled
        /// from siz to the subset size, and shifted to the subset start. Example: point (1200,800),
        /// image origin (1000,600), scale 0.5 and subset start (10,20) give (110,120). Errors are
        /// only logged.
        /// </summary>
        private void DrawMarker(ImageDocument imageDoc, SubsetBounds subsetBounds, Rect imagebounds, Size siz, int startS, SampleHolder sampleHolderDraw, Color color, string strLayer)
        {
            try
            {
                //Set layer params for Gui appearance
                GraphicLayer annotationLayer = imageDoc.Metadata.Layers.EnsureLayer(strLayer);

                TileRegion tileRream = sampleHolderDraw.TileRegions[startS];
                foreach (SupportPoint point in tileRream.SupportPoints)
                {
                    MarkerGraphics marker = new MarkerGraphics();
                    marker.Stroke = new SolidColorBrush(color);
                    marker.X = point.X - imagebounds.Left;
                    marker.Y = point.Y - imagebounds.Top;
                    ScaleTransform scaleTransform = new ScaleTransform(subsetBounds.SizeX / siz.Width, subsetBounds.SizeY / siz.Height);
                    marker.Transform(scaleTransform);
                    marker.X = marker.X + subsetBounds.StartX;
                    marker.Y = marker.Y + subsetBounds.StartY;
                    marker.EnableMeasurementText(true);
                    marker.SetMeasurementText();
                    marker.TextCollection.Add(new GraphicElementText("Z:", marker));

                    annotationLayer.Elements.Add(marker);
                    annotationLayer.SetModified();
                }

                imageDoc.Save();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("DrawMarker(): Exception: {0}", ex);
            }
        }

        #region Progress
        /// <summary>
        /// Builds the ordered step list for the coming run from the adapted profile, or from the
        /// base profile if there is no adapted one, and resets progress. Preview steps are included
        /// only while the slide is at most New; previewOnly leaves out the focus maps and the scan.
        /// Example: a non-fluorescence slide from New gets eight steps, or nine with offline
        /// stitching. Without any profile the list stays empty.
        /// </summary>
        public void InitializeProgress(bool previewOnly)
        {
            this.ListOfSteps.Clear();
            this.SlideProcessingStateValue = 0;
            this.indexOfLastStep = 0;
            this.isFluorescense = false;
            bool makePreview = false;
            this.isCoarseFluoFocusMap = false;
            this.isFineFluoFocusMap = false;
            this.isOfflineStitiching = false;

            if (this.AdaptedProfile2Use != null)
            {
                this.isFluorescense = this.AdaptedProfile2Use.IsFluorescense;
                // Prescan and RAC settings are read only for fluorescence; other profiles always
                // get the fixed calibrated-preview sequence.
                if (this.isFluorescense)
                {
                    makePreview = this.AdaptedProfile2Use.MakePrescanPreview;
                    this.isCoarseFluoFocusMap = !this.AdaptedProfile2Use.UseRACCoarse;
                    this.isFineFluoFocusMap = !this.AdaptedProfile2Use.UseRACFine;
                }
                this.isOfflineStitiching = this.AdaptedProfile2Use.ScanProfileCommonData.StitchingMode == StitchingModes.Offline;
            }
            else if (this.Profile2Use != null)
            {
                this.isFluorescense = this.Profile2Use.IsFluorescense;
                if (this.isFluorescense)
                {
                    makePreview = this.Profile2Use.MakePrescanPreview;
                    this.isCoarseFluoFocusMap = !this.Profile2Use.UseRACCoarse;
                    this.isFineFluoFocusMap = !this.Profile2Use.UseRACFine;

                }
                this.isOfflineStitiching = this.Profile2Use.ScanProfileCommonData.StitchingMode == StitchingModes.Offline;
            }
            else
            {
                log.Error("InitializeProgress: called without profile data!");
                return;
            }

            if (this.isFluorescense)
            {
                if (this.SlideProcessingState <= SlideState.Slide_New)
                {
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_Loading);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_LabelAcquisition);
                    // With prescan preview, the coarse focus map comes before the prescan unless
                    // RAC coarse focus is used, and it is not repeated in the scan part.
                    if (makePreview)
                    {
                        if (this.isCoarseFluoFocusMap)
                        {
                            this.ListOfSteps.Add(InternalSlideProcessingState.State_CoarseFocusMap);
                        }
                        this.ListOfSteps.Add(InternalSlideProcessingState.State_PrescanAcquisition);
                    }
                    else
                    {
                        this.ListOfSteps.Add(InternalSlideProcessingState.State_PreviewAcquisition);
                    }
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_TissueDetection);
                }
                
                if (!previewOnly)
                {
                    if (!makePreview)
                    {
                        this.ListOfSteps.Add(InternalSlideProcessingState.State_CoarseFocusMap);
                    }
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_FineFocusMap);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_Scan);
                    if (this.isOfflineStitiching)
                    {
                        this.ListOfSteps.Add(InternalSlideProcessingState.State_OfflineStitching);
                    }
                }
            }
            else
            {
                if (this.SlideProcessingState <= SlideState.Slide_New)
                {
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_Loading);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_PreviewShading);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_LabelAcquisition);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_PreviewAcquisition);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_TissueDetection);
                }
                
                if (!previewOnly)
                {
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_CoarseFocusMap);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_FineFocusMap);
                    this.ListOfSteps.Add(InternalSlideProcessingState.State_Scan);

                    if (this.isOfflineStitiching)
                    {
                        this.ListOfSteps.Add(InternalSlideProcessingState.State_OfflineStitching);
                    }
                }
            }
        }

        /// <summary>
        /// True when state is in the list and is the step reached last. An empty list returns false
        /// before the index is used.
        /// </summary>
        internal bool CheckCurrentProcessingState(InternalSlideProcessingState state)
        {
            return this.ListOfSteps.Contains(state) && (this.ListOfSteps[this.indexOfLastStep] == state);
        }

        /// <summary>
        /// Sorts the layer's regions in RegionGridder's order. With imported scene names, the
        /// regions get those names in order; regions beyond the name list keep their names, and
        /// names beyond the region count are unused.
        /// </summary>
        internal void RegionGriddingAndNameAssignment(ref GraphicLayer annotationLayer)
        {
            //Sort graphic ROIs depending on their appearance time
            RegionGridder gridProcessing = new RegionGridder();
            gridProcessing.SortGraphicElements(ref annotationLayer);

            //Assign an imported name to each region/stage position if neccessary
            if (this.AdaptedProfile2Use.ScanProfileCommonData.UseImportedSceneNames == true)
            {
                int nrScenes = this.AdaptedProfile2Use.ScanProfileCommonData.SceneNames.Count;
                int j = 0;
                foreach (GraphicElement element in annotationLayer.Elements)
                {
                    if (j >= nrScenes)
                    {
                        break;
                    }
                    element.Name = this.AdaptedProfile2Use.ScanProfileCommonData.SceneNames[j++];
                }
            }
        }
        
        /// <summary>
        /// Searches for the current internal step from the last reached index onward, so progress
        /// never goes back; a step earlier in the list, or not in it, leaves the value unchanged.
        /// Each step is worth 100/count percent, plus its share of sub-progress. Example: 8 steps,
        /// Scan at index 6, 50 of 200 images: 75 + 12.5*0.25, truncated to 78.
        /// </summary>
        private void UpdateProgress()
        {
            int index = this.ListOfSteps.FindIndex(this.indexOfLastStep, element => (element == this.SlideInternalProcesingState));

            if (index >= 0)
            {
                this.indexOfLastStep = index;
                this.SlideProcessingStateValue = (int)(index / (double)ListOfSteps.Count * 100.0);
                if (this.ShowSubProgress && this.SlideProcessingSubStateMax > 0.0)
                {
                    this.SlideProcessingStateValue += (int)((100.0 / ListOfSteps.Count) * this.SlideProcessingSubStateValue / this.SlideProcessingSubStateMax);
                }
            }
        }

        /// <summary>
        /// Refreshes sub-progress from ExperimentManager while a counting step is active, and
        /// clears it otherwise.
        /// </summary>
        public void CalculateSubExperimentProgressInformation()
        {
            if (this.ShowSubProgress && ExperimentManager.Instance.CumulatedTilesCount >= 0)
            {
                // Channel and Z counts below 2 count as 1, so every tile accounts for at least one
                // image.
                int channelCount = ExperimentManager.Instance.ChannelCount > 1 ? ExperimentManager.Instance.ChannelCount : 1;
                int zCount = ExperimentManager.Instance.ZStackCount > 1 ? ExperimentManager.Instance.ZStackCount : 1;
                // && binds tighter than ||, so this reads (fluorescence and non-RAC coarse step)
                // or non-RAC fine step. The fine flag is set only for fluorescence, so both cases
                // are fluorescence focus maps measured in regions.
                if (this.isFluorescense && (this.isCoarseFluoFocusMap && this.CheckCurrentProcessingState(InternalSlideProcessingState.State_CoarseFocusMap))
                    || (this.isFineFluoFocusMap && this.CheckCurrentProcessingState(InternalSlideProcessingState.State_FineFocusMap)))
                {
                    // A region count of -1 means no region information yet, which is shown as no
                    // sub-progress. Max is set before value because the value setter recomputes
                    // progress from max.
                    if (ExperimentManager.Instance.UpdatedPositionedRegionCount == -1)
                    {
                        this.SlideProcessingSubStateMax = 0;
                        this.SlideProcessingSubStateValue = 0;
                    }
                    else
                    {
                        this.SlideProcessingSubStateMax = ExperimentManager.Instance.UpdatedPositionedRegionCount;
                        this.SlideProcessingSubStateValue = ExperimentManager.Instance.UpdatedPositionedRegionCurrent;
                    }
                    // When every coarse-map region is done in prescan-preview mode, the displayed
                    // step moves on to the prescan, which follows the coarse map in the step list.
                    if (this.SlideProcessingSubStateMax > 0 
                        && this.SlideProcessingSubStateValue == this.SlideProcessingSubStateMax
                        && this.CheckCurrentProcessingState(InternalSlideProcessingState.State_CoarseFocusMap)
                        && this.AdaptedProfile2Use.MakePrescanPreview)
                    {
                        this.SlideInternalProcesingState = InternalSlideProcessingState.State_PrescanAcquisition;
                    }
                }
                else
                {
                    // Image-based steps expect tiles times channels times Z images; for example,
                    // 40 tiles, 3 channels and 1 Z plane give 120.
                    this.SlideProcessingSubStateMax = (double)ExperimentManager.Instance.CumulatedTilesCount * channelCount * zCount;
                    this.SlideProcessingSubStateValue = ExperimentManager.Instance.TotalImagesAcquired;
                }
                // Both numbers are rounded to whole numbers in the UI culture, giving text such as
                // "30 of 120:".
                this.SlideProcessingSubStateText = this.SlideProcessingSubStateValue.ToString("0.", CultureInfo.CurrentUICulture) + " of " + this.SlideProcessingSubStateMax.ToString("0.", CultureInfo.CurrentUICulture) + ":";

                if ( this.AdaptedProfile2Use != null && this.AdaptedProfile2Use.Debug && log.IsDebugEnabled)
                {
                    log.DebugFormat("SubExperimentProgress: {0} of {1}!", this.SlideProcessingSubStateValue, this.SlideProcessingSubStateMax);
                }
            }
            else
            {
                this.SlideProcessingSubStateMax = 0;
                this.SlideProcessingSubStateValue = 0;
                this.SlideProcessingSubStateText = string.Empty;
            }
        }

        #endregion
        #endregion
    }
}
