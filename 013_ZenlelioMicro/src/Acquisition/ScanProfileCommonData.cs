/*
 * Keeps one set of scan-profile settings in mutable fields exposed through properties, and moves
 * them between memory and a hierarchical IXStorage tree. The constructor fills every field with a
 * default, builds the barcode type list from what a BarcodeDetector reports, and takes the tissue
 * detection settings from ScanManager or from a template file. LoadFromXml lays only the elements
 * present in the store over those defaults. SaveToXml writes the whole tree back under the same
 * node names, and Clone builds a fresh default instance and copies values onto it. Fluorescence
 * mode and the EDF post-processing flag are coupled: changing either can reset the EDF parameters
 * through SetEdfDefaultValues, so the order of assignments in loading and cloning matters.
 */
namespace Zenlelio.Micro.Acquisition {
    using Zenlelio.Micro.Graphics;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using Zenlelio.Micro.Processing;
    using System.Diagnostics;
    using System.Collections.ObjectModel;
    using Zenlelio.Micro.Utilities;
    using System.IO;
        
    /// <summary>
    /// This class contains all common data in a Stage Scan Profile.
    /// There are two instances in one profile, one for labe/preview an one for scan.
    /// </summary>
    public class ScanProfileCommonData : IXPersistable, ICloneable, INotifyPropertyChanged {
        /// <summary>
        /// These top-level node names are shared by LoadFromXml and SaveToXml. Renaming one stops
        /// existing profile files from being read for that section: loading finds no element and
        /// silently keeps the constructor defaults.
        /// </summary>
        const string previewDefaultConfigurationNode = "PreviewDefaultConfiguration";
        const string tissueDetectionConfigurationNode = "TissueDetectionConfiguration";
        const string barcodeRecognitionConfigurationNode = "BarcodeRecognitionConfiguration";
        const string ocrConfigurationNode = "OCRConfiguration";
        const string controlDataNode = "ControlData";

        /// <summary>
        /// The human readable description of this profile.
        /// </summary>
        private string profileDescription;

        //Lamp Intesities
        private double labelLampIntensity;
        /// <summary>
        /// Both lamp intensities start at 100 in the constructor. They are saved as the
        /// LampIntensity value under the Label and Preview child nodes respectively.
        /// </summary>
        private double previewLampIntensity;

        //Pre-Scan Preview ROI
        string rectLabelROI1x3;
        /// <summary>
        /// The ROI rectangles are kept as text of four comma-separated numbers and are never parsed
        /// in this class. Load and save copy the string verbatim, so a malformed value is stored
        /// and written back unchanged.
        /// </summary>
        string rectLabelROI2x3;
        string rectPreviewROI1x3;
        string rectPreviewROI2x3;
        //Pre-Scan Preview Exp
        bool boolAutoExposureLabel;
        /// <summary>
        /// The auto-exposure flags and exposure times come in pairs, one for the label image and
        /// one for the preview image. The constructor sets the times to 39 and 9, and no setter
        /// checks their range.
        /// </summary>
        bool boolAutoExposurePreview;
        int exposureTimeLabel;
        int exposureTimePreview;
        /// <summary>
        /// The orientation is held as the text of a LabelImageOrientation value rather than as the
        /// enum itself. The constructor uses the enum name, while the load fallback uses its
        /// localized string.
        /// </summary>
        string useLabelImageOrientation;

        //Barcode Recognition Setings
        private bool isBarcodeRecognitionActive;
        /// <summary>
        /// The constructor builds this list once from the barcode detector. LoadFromXml then
        /// updates its existing entries in place instead of replacing the list, so the set of types
        /// always comes from the detector.
        /// </summary>
        private List<BarcodeType> listBarcodesTypes;
        //Barcode Orientation
        private bool barcode_OrientationBottom2Top;
        /// <summary>
        /// All four barcode reading directions are enabled by default. They are enabled again on
        /// load when their element is missing.
        /// </summary>
        private bool barcode_OrientationRight2Left;
        private bool barcode_OrientationLeft2Right;
        private bool barcode_OrientationTop2Bottom;
        //Barcode Settings
        int barcodeSettings_expectedBarcodesCount;
        /// <summary>
        /// The constructor sets the expected count to 5, the quiet zone to Normal, the threshold
        /// mode to Step, and level, count and step to 128, 8 and 8. The same numbers serve as
        /// fallbacks when loading the Settings node.
        /// </summary>
        QuietZoneSizeEnum barcodeSettings_QuietZoneSize;
        BarcodeRecognitionThresholdMode barcodeSettings_ThresholdMode;
        int barcodeSettings_ThresholdLevel;
        int barcodeSettings_ThresholdCount;
        int barcodeSettings_ThresholdStep;
        //Barcode Preprocessing
        private bool barcodePreprocessing_Invert;
        /// <summary>
        /// All barcode preprocessing steps are off by default and when their element is missing on
        /// load.
        /// </summary>
        private bool barcodePreprocessing_Despeckle;
        private bool barcodePreprocessing_Dilate;
        private bool barcodePreprocessing_Erode;
        private bool barcodePreprocessing_Sharp;

        //OCR Settings
        private bool isOCRActive;
        /// <summary>
        /// The OCR settings raise PropertyChanged through their properties. LoadFromXml writes most
        /// of these fields directly, so loading refreshes no bindings for them.
        /// </summary>
        private OCRTextType ocrTextType;
        private OCRCharsetMode ocrCharSetMode;
        private OCRCaseRecognitionMode ocrCaseRecognitionMode;
        private OCRInterWordSpaceSize ocrInterWordSpaceSize;
        private bool ocrReadItalic;
        private int ocrMinTextLineLength;
        private bool ocrUseDictionary;
        private int ocrScanPageCount;

        //OCR Preprocessing
        private bool ocrPreprocessing_AutoDeskew;
        /// <summary>
        /// Only automatic deskew is on by default for OCR preprocessing; the other steps start off.
        /// </summary>
        private bool ocrPreprocessing_Invert;
        private bool ocrPreprocessing_Despeckle;
        private bool ocrPreprocessing_Dilate;
        private bool ocrPreprocessing_Erode;
        private bool ocrPreprocessing_Sharp;

        //Tissue Detection
        /// <summary>
        /// Tissue detection mode: Automatic, Semi-automatic or Manually mode.
        /// </summary>
        private TissueDetectionModes tissueDetectionMode;
        /// <summary>
        /// Tissuse detection method: Threshold based or Marker-Recognition.
        /// </summary>
        private TissueDetectionMethods tissueDetectionMethod;

        /// <summary>
        /// The constructor sets this to Prescan. LoadFromXml falls back to Preview when the element
        /// is present but cannot be converted.
        /// </summary>
        private TDFluoThresholdBase tdFluoThresholdBasedBase;
        /// <summary>
        /// The constructor always creates this, so it is never null afterwards unless a caller
        /// assigns null. LoadFromXml fills the existing object in place, and Clone gives the copy
        /// its own clone of it.
        /// </summary>
        private PreScanSetting tissueDetectionSettings;
        /// <summary>
        /// This stays null until a caller assigns it or LoadFromXml finds PredefinedROIs while the
        /// mode is Manually. SaveToXml checks for null and for an empty collection before writing
        /// it.
        /// </summary>
        private GraphicElementCollection workElementCollection;

        /// <summary>
        /// Stitching while scanning or post scan mode
        /// </summary>
        private StitchingModes stitchingMode;
        /// <summary>
        /// Prescan stitching is configured separately from scan stitching. Both start as Online.
        /// </summary>
        private StitchingModes stitchingModePrescan;
        /// <summary>
        /// The constructor does not set this, so it starts false. It is read and written under
        /// ControlData/PostProcessing.
        /// </summary>
        private bool fuseDuringStitching;

        //Control Data
        /// <summary>
        /// Extended Focus default settings for normal mode
        /// <remarks>save also EDF function parameters in XML</remarks>
        /// </summary>
        private bool postProcessPyramid;
        private bool postProcessJpgXR;
        private bool postProcessJpgXRLossLessCompression;
        private int postProcessJpgXRLossyCompressionRate;
        /// <summary>
        /// This starts false. Because the constructor's assignment through PostProcessEDF does not
        /// change the value, SetEdfDefaultValues does not run during construction.
        /// </summary>
        private bool postProcessEDF;
        // EDF parameters
        private ExtendedFocusMethod edf_Method;
        /// <summary>
        /// Neither the constructor nor SetEdfDefaultValues sets the stack alignment. It keeps the
        /// enum default until it is loaded or assigned.
        /// </summary>
        private AlignmentQuality edf_StackAlignment;
        private int edf_LengthScale;
        private int edf_Smoothing;
        /// <summary>
        /// The constructor uses 0.5 here. SetEdfDefaultValues replaces it with 0.05, and loading
        /// falls back to 0.15 when EDFReconstructionFactor is missing.
        /// </summary>
        private double edf_ReconstructionFactor;
        private bool edf_DecayFlickerCorrection;
        /// <summary>
        /// EDF Parameters
        /// </summary>
        private IXStorage edfFunctionParameters;
      
        /// <summary>
        /// The fluorescense bit inside the profile.
        /// </summary>
        private bool isFluorescense;

        private bool makePrescanPreview;
        /// <summary>
        /// The RAC flags are assigned straight to these fields by LoadFromXml and Clone, bypassing
        /// their properties.
        /// </summary>
        private bool useRACCoarse;
        private bool useRACFine;
        private bool makeZStack;

        /// <summary>
        /// flag indicates debug mode (show macro positions)
        /// </summary>
        private bool debug;

        //SW Limits
        string swLimit1x3;
        /// <summary>
        /// The software stage limits are stored as text of four comma-separated numbers: one string
        /// per slide format and one for the current limit. This class passes them through without
        /// parsing.
        /// </summary>
        string swLimit2x3;
        string swLimitCurrent;

        //FrameRates
        int frameRateFactorFocusMapInPercent;
        /// <summary>
        /// The frame rate factors are percentages with defaults of 90 and 97. No setter or load
        /// step clamps them.
        /// </summary>
        int frameRateFactorLineScanInPercent;

        //Shading BF (Definition of Shading Positions)
        bool autoDefineShadingBF;
        /// <summary>
        /// The shading positions are stored as text of two comma-separated numbers, one string per
        /// slide format.
        /// </summary>
        string defineShadingPosBF1x3;
        string defineShadingPosBF2x3;

        /// <summary>
        /// When this is true and SceneNames is not null, SaveToXml writes the scene names under the
        /// tissue detection node.
        /// </summary>
        private bool useImportedSceneNames;

        #region for hole array parameters
        /// <summary>
        /// The constructor leaves the hole-array fields at their type defaults. The load fallbacks
        /// (100 for sizes and distances, 3 rows and 3 columns) apply only when the
        /// TissueDetectionSettings node exists.
        /// </summary>
        private TissueDetectionElementType elementType;
        private int radius;
        private int hight;
        private int width;
        private int distanceOriginX;
        private int distanceOriginY;
        private int distanceElementsX;
        private int distanceElementsY;
        private int columnCount;
        private int rowCount;
        #endregion

        /// <summary>
        /// This stays null until it is assigned. SaveToXml and Clone both check for null before
        /// using it.
        /// </summary>
        Collection<string> sceneNames;
        #region public methods
        /// <summary>
        /// Construction does real work beyond setting fields. It creates a BarcodeDetector, walks
        /// ScanManager.Instance.TissueDetectionSettings and may read a template file from disk.
        /// Every Clone call repeats all of this.
        /// </summary>
        public ScanProfileCommonData() {
            stitchingMode = StitchingModes.Online;
            stitchingModePrescan = StitchingModes.Online;

            labelLampIntensity = 100;
            previewLampIntensity = 100;

            // These default ROI strings apply until LoadFromXml finds ROI_1x3 or ROI_2x3 under the
            // Label or Preview node.
            rectLabelROI1x3 = "280,600,600,750";
            rectLabelROI2x3 = "280,624,592,906";
            rectPreviewROI1x3 = "680,600,1652,750";
            rectPreviewROI2x3 = "734,658,1844,906";

            boolAutoExposureLabel = true;
            boolAutoExposurePreview = true;
            exposureTimeLabel = 39;
            exposureTimePreview = 9;
            isFluorescense = false;
            makePrescanPreview = false;
            useRACCoarse = false;
            useRACFine = false;
            makeZStack = false;
            debug = false;
            // The orientation is stored as the enum name, for example the text of
            // LabelImageOrientation.Original.
            useLabelImageOrientation = LabelImageOrientation.Original.ToString();

            //SW Limits
            swLimit1x3 = "-59000,-1000,60000,27400";
            // These defaults are repeated as fallbacks when the Internal node is loaded. Keep both
            // places in step, or a profile loaded without those elements will differ from a new
            // one.
            swLimit2x3 = "-59000,-1000,60000,52800";
            swLimitCurrent = "0,0,0,0";

            //Framerates
            frameRateFactorFocusMapInPercent = 90;
            frameRateFactorLineScanInPercent = 97;

            //Shading BF //Definition of Shading Positions
            autoDefineShadingBF = false;
            // These shading position defaults are also repeated as load fallbacks for the Internal
            // node.
            defineShadingPosBF1x3 = "1000, 27000";
            defineShadingPosBF2x3 = "1000, -1000";
            //Barcode types supported by the barcode detector
            listBarcodesTypes = new List<BarcodeType>();
            // The detector is created only to ask which barcode types it supports.
            var barcodeDetector = new BarcodeDetector();
            // Each entry pairs a type name with an integer. The cast uses as, so the loop relies
            // on the detector returning exactly a ReadOnlyCollection of that tuple type.
            ReadOnlyCollection<Tuple<string, int>> SupportedBarcodes = barcodeDetector.BarcodeTypesAvailable as ReadOnlyCollection<Tuple<string, int>>;
            foreach (var barcodeType in SupportedBarcodes) {
                //Exclude Deprecated Barcodes, see red fenix method
                switch (barcodeType.Item1)
                {
                    // Type names in this case list are skipped. They never enter
                    // listBarcodesTypes, so they are neither saved nor loaded.
                    case "BT_Unknown":
                    case "BT_Postnet":
                    case "BT_Planet":
                    case "BT_RM4SCC":
                    case "BT_AustraliaPost":
                    case "BT_IntelligentMail":
                    case "BT_All_1D":
                    case "BT_All_2D":
                    case "BT_All":
                        break;
                    default:
                        // Every kept type gets its display name from BarcodeType.GetDisplayName,
                        // true as the third argument and the detector's integer as the fourth.
                        BarcodeType barcodeTypeNew = new BarcodeType(barcodeType.Item1, BarcodeType.GetDisplayName(barcodeType.Item1), true, barcodeType.Item2);
                        listBarcodesTypes.Add(barcodeTypeNew);
                        break;
                }
            }
            //Barcode Orientation
            barcode_OrientationBottom2Top = true;
            barcode_OrientationRight2Left = true;
            barcode_OrientationLeft2Right = true;
            barcode_OrientationTop2Bottom = true;
            //Barcode Settings
            barcodeSettings_expectedBarcodesCount = 5;
            barcodeSettings_QuietZoneSize = QuietZoneSizeEnum.Normal;
            barcodeSettings_ThresholdMode = BarcodeRecognitionThresholdMode.Step;
            barcodeSettings_ThresholdLevel = 128;
            barcodeSettings_ThresholdCount = 8;
            barcodeSettings_ThresholdStep = 8;
            //Barcode Preprocessing
            barcodePreprocessing_Invert = false;
            barcodePreprocessing_Despeckle = false;
            barcodePreprocessing_Dilate = false;
            barcodePreprocessing_Erode = false;
            barcodePreprocessing_Sharp = false;
            //OCR
            isOCRActive = false;
            ocrTextType = OCRTextType.PlainText;
            ocrCharSetMode = OCRCharsetMode.DefaultCharSet;
            ocrCaseRecognitionMode = OCRCaseRecognitionMode.DefaultCaseSet;
            ocrInterWordSpaceSize = OCRInterWordSpaceSize.Normal;
            ocrReadItalic = false;
            ocrMinTextLineLength = 20;
            ocrUseDictionary = false;
            ocrScanPageCount = 0;
            //OCR Preprocessing
            ocrPreprocessing_AutoDeskew = true;
            ocrPreprocessing_Invert = false;
            ocrPreprocessing_Despeckle = false;
            ocrPreprocessing_Dilate = false;
            ocrPreprocessing_Erode = false;
            ocrPreprocessing_Sharp = false;
            //Tissue Detection
            TissueDetectionMode = TissueDetectionModes.Manually;
            TissueDetectionMethod = TissueDetectionMethods.ThresholdBased;
            TdFluoThresholdBasedBase = TDFluoThresholdBase.Prescan;

            // A fresh PreScanSetting is created first so that its name can be compared with the
            // settings ScanManager already knows.
            tissueDetectionSettings = new PreScanSetting();

            //Check Name and replace, originally the name was saved with extension
            foreach (PreScanSetting preScanSetting in ScanManager.Instance.TissueDetectionSettings)
            {
                //Name of item and element is equal
                if (!preScanSetting.Equals(TissueDetectionSettings)) continue;
                // IndexOf returns -1 when the name lacks ".TDSettings" and 0 when the name starts
                // with it, and both cases stop without renaming. For a name such as
                // "Default.TDSettings" the index is 7, so every occurrence of
                // PreScanSetting.Extension is removed from the name.
                int newIndex = preScanSetting.Name.IndexOf(".TDSettings");
                // The loop ends at the first setting equal to the new one, whether or not it
                // renamed anything.
                if (newIndex <= 0) break;
                TissueDetectionSettings.Name = preScanSetting.Name.Replace(PreScanSetting.Extension, "");
                break;
            }

            //is Name /= Untitled, initialized when object is created through ctor
            if(TissueDetectionSettings.Name.Contains("Untitled")) {
                // The template file is looked for under the ProgramData folder, in
                // ScanProfileCollection.TemplateSubFolder, under the name given by
                // SettingsFileName.
                string settingsPath = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramData), ScanProfileCollection.TemplateSubFolder);
                string filePath = System.IO.Path.Combine(settingsPath, tissueDetectionSettings.SettingsFileName);
                // When the template file is absent, the freshly created settings are kept with no
                // error.
                if (File.Exists(filePath)) {
                    tissueDetectionSettings.LoadFromXmlFile(filePath);
                }
            }
            /* EDFDefault Settings */
            //EDF default parameters, fluorescense modality changes some values
            edf_LengthScale = 3;
            edf_Smoothing = 3;
            edf_ReconstructionFactor = 0.5;
            // The trailing comments record the element names these flags relate to. Pyramid and
            // JPEG XR output, with lossless compression, are on by default, and the lossy rate is
            // 80.
            PostProcessPyramid = true; // = "Pyramid";
            PostProcessJpgXR = true; // jpeg xr
            PostProcessJpgXRLossLessCompression = true;
            PostProcessJpgXRLossyCompressionRate = 80;
            // This leaves postProcessEDF unchanged at false, so SetEdfDefaultValues is not called
            // and edf_Method keeps its enum default.
            PostProcessEDF = false;
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when a handler is attached. Many setters in this class never
        /// call this method, so bindings to those properties see changes only when they read the
        /// value again.
        /// </summary>
        private void OnPropertyChanged(String propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Preview and default configuration parameter accessors

        /// <summary>
        /// Gets or sets the profile description.
        /// </summary>
        public string ProfileDescription {
            // The description starts null; LoadFromXml sets it to an empty string when the
            // Description element is missing.
            get {
                return this.profileDescription;
            }

            set {
                this.profileDescription = value;
            }
        }

        public double LabelLampIntensity {
            get {
                return this.labelLampIntensity;
            }

            set {
                this.labelLampIntensity = value;
            }
        }

        public double PreviewLampIntensity {
            get {
                return this.previewLampIntensity;
            }

            set {
                this.previewLampIntensity = value;
            }
        }

        public string RectLabelROI1x3 {
            get {
                return this.rectLabelROI1x3;
            }

            set {
                this.rectLabelROI1x3 = value;
            }
        }

        public string RectLabelROI2x3 {
            get {
                return this.rectLabelROI2x3;
            }

            set {
                this.rectLabelROI2x3 = value;
            }
        }


        public string RectPreviewROI1x3 {
            get {
                return this.rectPreviewROI1x3;
            }

            set {
                this.rectPreviewROI1x3 = value;
            }
        }

        public string RectPreviewROI2x3 {
            get {
                return this.rectPreviewROI2x3;
            }

            set {
                this.rectPreviewROI2x3 = value;
            }
        }

        public bool BoolAutoExposureLabel {
            get {
                return this.boolAutoExposureLabel;
            }

            set {
                this.boolAutoExposureLabel = value;
            }
        }

        public bool BoolAutoExposurePreview {
            get {
                return this.boolAutoExposurePreview;
            }

            set {
                this.boolAutoExposurePreview = value;
            }
        }

        /// <summary>
        /// No exposure time setter validates its value; any integer is stored and saved.
        /// </summary>
        public int ExposureTimeLabel {
            get {
                return this.exposureTimeLabel;
            }

            set {
                this.exposureTimeLabel = value;
            }
        }

        public int ExposureTimePreview {
            get {
                return this.exposureTimePreview;
            }

            set {
                this.exposureTimePreview = value;
            }
        }

        /// <summary>
        /// Make an overview scan (3x's lower spatial resolution)
        /// </summary>
        public bool MakePrescanPreview {
            // This flag is stored twice in the XML, under PreviewDefaultConfiguration and under
            // ControlData/Scan. On load the Scan value is read later and wins.
            get {
                return this.makePrescanPreview;
            }

            set {
                this.makePrescanPreview = value;
            }
        }

        /// <summary>
        /// <remarks>
        /// Initialization of EDF values required
        /// default settings depend on attribute value
        /// </remarks>
        /// </summary>
        public bool IsFluorescense {
            get {
                return this.isFluorescense;
            }

            set {
                // The EDF reset runs only on an actual change, and it runs whether or not
                // PostProcessEDF is on. For example, switching from false to true replaces the EDF
                // method with StackAlignment, smoothing with 5, length scale with 7 and the
                // reconstruction factor with 0.05, discarding any custom values.
                if (this.isFluorescense != value) {
                    this.isFluorescense = value;
                    SetEdfDefaultValues();
                }
            }
        }

        /// <summary>
        /// Make a Compose Scan with RAC coarsy to get a union of optimal focussed sections
        /// </summary>
        public bool UseRACCoarse {
            get {
                return useRACCoarse;
            }
            set {
                useRACCoarse = value;
            }
        }

        /// <summary>
        /// Make a Compose Scan with RAC fine to get a union of optimal focussed sections
        /// </summary>
        public bool UseRACFine {
            get {
                return useRACFine;
            }
            set {
                useRACFine = value;
            }
        }

        /// <summary>
        /// Make a Z-Stack
        /// </summary>
        public bool MakeZStack {
            get {
                return makeZStack;
            }
            set {
                makeZStack = value;
            }
        }

        /// <summary>
        /// flag indicates debug mode (show macro positions)
        /// </summary>
        public bool Debug {
            // On load, the presence of the Debug element also decides whether the stage limits,
            // frame rates and shading values are read at all.
            get {
                return debug;
            }
            set {
                debug = value;
            }
        }

        //Shading BF // Definition of Shading Positions   

        public bool AutoDefineShadingBF {
            get {
                return autoDefineShadingBF;
            }
            set {
                autoDefineShadingBF = value;
            }
        }
        public string DefineShadingPosBF1x3 {
            get {
                return defineShadingPosBF1x3;
            }
            set {
                defineShadingPosBF1x3 = value;
            }
        }
        public string DefineShadingPosBF2x3 {
            get {
                return defineShadingPosBF2x3;
            }
            set {
                defineShadingPosBF2x3 = value;
            }
        }
        #endregion

        #region Internal and debug configuration parameters accessors

        /// <summary>
        /// The property names use a capital X, while the fields and the XML element names differ in
        /// spelling. Keep both sides in mind when searching.
        /// </summary>
        public string SwLimit1X3 {
            get {
                return this.swLimit1x3;
            }

            set {
                this.swLimit1x3 = value;
            }
        }

        public string SwLimit2X3 {
            get {
                return this.swLimit2x3;
            }

            set {
                this.swLimit2x3 = value;
            }
        }

        public string SwLimitCurrent {
            get {
                return this.swLimitCurrent;
            }

            set {
                this.swLimitCurrent = value;
            }
        }

        public int FrameRateFactorFocusMapInPercent {
            get {
                return this.frameRateFactorFocusMapInPercent;
            }

            set {
                this.frameRateFactorFocusMapInPercent = value;
            }
        }

        public int FrameRateFactorLineScanInPercent {
            get {
                return this.frameRateFactorLineScanInPercent;
            }

            set {
                this.frameRateFactorLineScanInPercent = value;
            }
        }

        /// <summary>
        /// This holds text, not the enum. Callers that need a LabelImageOrientation must convert it
        /// themselves.
        /// </summary>
        public string UseLabelImageOrientation {
            get {
                return useLabelImageOrientation;
            }
            set {
                useLabelImageOrientation = value;
            }
        }
        #endregion


        /// <summary>
        /// OCR Settings Class:
        /// Barcode Recognition Settings and Parameters Accessors
        /// </summary>

        public List<BarcodeType> ListBarcodesTypes
        {
            get { return listBarcodesTypes; }
            // Replacing the list also replaces the one the constructor built from the detector.
            // Later loads then fill in the entries of whatever list was assigned.
            set { listBarcodesTypes = value;
            OnPropertyChanged("ListBarcodesTypes"); }
        }

        public bool IsBarcodeRecognitionActive
        {
            get { return isBarcodeRecognitionActive; }
            set {
                // The notification is raised only when the value actually changes.
                if (isBarcodeRecognitionActive != value)
                {
                    isBarcodeRecognitionActive = value;
                    OnPropertyChanged("IsBarcodeRecognitionActive");
                } 
            }
        }
        #region Barcode Orientation
        public bool Barcode_OrientationBottom2Top
        {
            get { return barcode_OrientationBottom2Top; }
            set { barcode_OrientationBottom2Top = value; }
        }
        public bool Barcode_OrientationRight2Left
        {
            get { return barcode_OrientationRight2Left; }
            set { barcode_OrientationRight2Left = value; }
        }
        public bool Barcode_OrientationLeft2Right
        {
            get { return barcode_OrientationLeft2Right; }
            set { barcode_OrientationLeft2Right = value; }
        }
        public bool Barcode_OrientationTop2Bottom
        {
            get { return barcode_OrientationTop2Bottom; }
            set { barcode_OrientationTop2Bottom = value; }
        }
        #endregion
        #region BarcodeSettings    
        public int BarcodeSettings_ExpectedBarcodesCount
        {
            get { return barcodeSettings_expectedBarcodesCount; }
            set { barcodeSettings_expectedBarcodesCount = value; }
        }

        public QuietZoneSizeEnum BarcodeSettings_QuietZoneSize
        {
            get { return barcodeSettings_QuietZoneSize; }
            set
            {
                // The setter compares values but raises no PropertyChanged, unlike the threshold
                // mode setter.
                if (barcodeSettings_QuietZoneSize != value)
                {
                    barcodeSettings_QuietZoneSize = value;
                }
            }
        }

        public BarcodeRecognitionThresholdMode BarcodeSettings_ThresholdMode
        {
            get { return barcodeSettings_ThresholdMode; }
            set
            {
                // On a change, two notifications are raised. The second, under the name
                // BarcodeSettings_ThresholdModeString, lets bindings to that name refresh too.
                if (barcodeSettings_ThresholdMode != value)
                {
                    barcodeSettings_ThresholdMode = value;
                    OnPropertyChanged("BarcodeSettings_ThresholdMode");
                    OnPropertyChanged("BarcodeSettings_ThresholdModeString");
                }
            }
        }

        /// <summary>
        /// The threshold level, count and step are stored without range checks.
        /// </summary>
        public int BarcodeSettings_ThresholdLevel
        {
            get { return barcodeSettings_ThresholdLevel; }
            set { barcodeSettings_ThresholdLevel = value; }
        }

        public int BarcodeSettings_ThresholdCount
        {
            get { return barcodeSettings_ThresholdCount; }
            set { barcodeSettings_ThresholdCount = value; }
        }

        public int BarcodeSettings_ThresholdStep
        {
            get { return barcodeSettings_ThresholdStep; }
            set { barcodeSettings_ThresholdStep = value; }
        }
        #endregion
        #region BarcodePreprocessingOptions

        public bool BarcodePreprocessing_Invert
        {
            get { return barcodePreprocessing_Invert; }
            set
            {   
                barcodePreprocessing_Invert = value;                
            }
        }

        public bool BarcodePreprocessing_Despeckle
        {
            get { return barcodePreprocessing_Despeckle; }
            set
            {
                barcodePreprocessing_Despeckle = value;
            }
        }

        public bool BarcodePreprocessing_Dilate
        {
            get { return barcodePreprocessing_Dilate; }
            set
            {
                barcodePreprocessing_Dilate = value;
            }
        }

        public bool BarcodePreprocessing_Erode
        {
            get { return barcodePreprocessing_Erode; }
            set
            {
                barcodePreprocessing_Erode = value;
            }
        }

        public bool BarcodePreprocessing_Sharp
        {
            get { return barcodePreprocessing_Sharp; }
            set
            {
                barcodePreprocessing_Sharp = value;
            }
        }
        #endregion

        #region OCR

        public bool IsOCRActive
        {
            get { return isOCRActive; }
            set
            {
                // This setter raises PropertyChanged on every assignment, even when the value is
                // unchanged. The same holds for the other OCR setters.
                isOCRActive = value;
                OnPropertyChanged("IsOCRActive");
            }
        }

        public OCRTextType OcrTextType
        {
            get { return ocrTextType; }
            set
            {
                ocrTextType = value;
                OnPropertyChanged("OcrTextType");
            }
        }

        public OCRCharsetMode OcrCharSetMode
        {
            get { return ocrCharSetMode; }
            set
            {
                ocrCharSetMode = value;
                OnPropertyChanged("OcrCharSetMode");
            }
        }

        public OCRCaseRecognitionMode OcrCaseRecognitionMode
        {
            get { return ocrCaseRecognitionMode; }
            set
            {
                ocrCaseRecognitionMode = value;
                OnPropertyChanged("OcrCaseRecognitionMode");
            }
        }

        public OCRInterWordSpaceSize OcrInterWordSpaceSize
        {
            get { return ocrInterWordSpaceSize; }
            set
            {
                ocrInterWordSpaceSize = value;
                OnPropertyChanged("OcrInterWordSpaceSize");
            }
        }

        public bool OcrReadItalic
        {
            get { return ocrReadItalic; }
            set
            {
                ocrReadItalic = value;
                OnPropertyChanged("OcrReadItalic");
            }
        }

        public int OcrMinTextLineLength
        {
            get { return ocrMinTextLineLength; }
            set
            {
                ocrMinTextLineLength = value;
                OnPropertyChanged("OcrMinTextLineLength");
            }
        }

        public bool OcrUseDictionary
        {
            get { return ocrUseDictionary; }
            set
            {
                ocrUseDictionary = value;
                OnPropertyChanged("OcrUseDictionary");
            }
        }

        public int OcrScanPageCount
        {
            get { return ocrScanPageCount; }
            set
            {
                ocrScanPageCount = value;
                OnPropertyChanged("OcrScanPageCount");
            }
        }
        #endregion

        #region OCR Preprocessing

        public bool OcrPreprocessing_AutoDeskew
        {
            get { return ocrPreprocessing_AutoDeskew; }
            set
            {
                ocrPreprocessing_AutoDeskew = value;
                OnPropertyChanged("OcrPreprocessing_AutoDeskew");
            }
        }

        public bool OcrPreprocessing_Invert
        {
            get { return ocrPreprocessing_Invert; }
            set
            {
                ocrPreprocessing_Invert = value;
                OnPropertyChanged("OcrPreprocessing_Invert");
            }
        }

        public bool OcrPreprocessing_Despeckle
        {
            get { return ocrPreprocessing_Despeckle; }
            set
            {
                ocrPreprocessing_Despeckle = value;
                OnPropertyChanged("OcrPreprocessing_Despeckle");
            }
        }

        public bool OcrPreprocessing_Dilate
        {
            get { return ocrPreprocessing_Dilate; }
            set
            {
                ocrPreprocessing_Dilate = value;
                OnPropertyChanged("OcrPreprocessing_Dilate");
            }
        }

        public bool OcrPreprocessing_Erode
        {
            get { return ocrPreprocessing_Erode; }
            set
            {
                ocrPreprocessing_Erode = value;
                OnPropertyChanged("OcrPreprocessing_Erode");
            }
        }

        public bool OcrPreprocessing_Sharp
        {
            get
            { return ocrPreprocessing_Sharp; }
            set
            {
                ocrPreprocessing_Sharp = value;
                OnPropertyChanged("OcrPreprocessing_Sharp");
            }
        }
        #endregion


        /// <summary>
        /// Tissue Detection Settings Accessors
        /// there are 3 sets of tissue detection settings:
        /// 1. Threshold based (Auto Detection)
        /// 2. Marker Recognition (Semi-Auto)
        /// 3. Hole Array  
        /// </summary>
        #region Tissue Detection Settings Accessors
        public TissueDetectionModes TissueDetectionMode {
            get { return tissueDetectionMode; }
            set { 
                // Every assignment notifies both the mode and its string form, since
                // TissueDetectionModeString is derived from the mode.
                tissueDetectionMode = value;
                OnPropertyChanged("TissueDetectionMode");
                OnPropertyChanged("TissueDetectionModeString");
            }
        }

        //this property natif nessesary for combobox binding inside the profile dialog
        public string TissueDetectionModeString{
            get
            {
                // The metadata list for the enum is built again on every read, and the text for
                // the current mode is looked up in it.
                var metadatas = MetadataListItemCollection.ForEnum(typeof(TissueDetectionModes));
                return metadatas.GetAtValue(this.TissueDetectionMode).Text;
            }
        }


        public TissueDetectionMethods TissueDetectionMethod {
            // Method changes raise no notification.
            get { return tissueDetectionMethod; }
            set { tissueDetectionMethod = value; }
        }

        public TDFluoThresholdBase TdFluoThresholdBasedBase {
            get {
                return tdFluoThresholdBasedBase;
            }
            set {
                tdFluoThresholdBasedBase = value;
            }
        }

        /// <summary>
        /// Gets or sets the pre scan settings. 
        /// </summary>
        /// <value>
        /// The tissue detection settings.
        /// </value>
        public PreScanSetting TissueDetectionSettings {
            get {
                return tissueDetectionSettings;
            }
            set {
                // This setter lets a caller swap the whole object. Clone writes the field directly
                // with a cloned instance.
                tissueDetectionSettings = value;
            }
        }
        /// <summary>
        /// Gets or sets the work element collection for manual defined area
        /// </summary>
        public GraphicElementCollection WorkElementCollection {
            get { return workElementCollection; }
            // This is assigned as given. Clone passes the same reference to the copy instead of
            // cloning it.
            set { workElementCollection = value; }
        }

        public StitchingModes StitchingMode {
            get { return stitchingMode; }
            set { 
                // Stitching setters notify on every assignment; LoadFromXml sets them only after a
                // successful enum parse.
                stitchingMode = value;
                OnPropertyChanged("StitchingMode");
            }
        }

        public StitchingModes StitchingModePrescan {
            get { return stitchingModePrescan; }
            set {
                stitchingModePrescan = value;
                OnPropertyChanged("StitchingModePrescan");
            }
        }

        public bool FuseDuringStitching {
            get { return fuseDuringStitching; }
            set { 
                fuseDuringStitching = value;
                OnPropertyChanged("FuseDuringStitching");
            }
        }

        public bool PostProcessPyramid {
            get { return postProcessPyramid; }
            set { 
                postProcessPyramid = value;
                OnPropertyChanged("PostProcessPyramid");
            }
        }

        public bool PostProcessJpgXR {
            get { return postProcessJpgXR; }
            set { 
                postProcessJpgXR = value;
                OnPropertyChanged("PostProcessJpgXR");
            }
        }

        public bool PostProcessJpgXRLossLessCompression
        {
            get { return postProcessJpgXRLossLessCompression; }
            set {
                postProcessJpgXRLossLessCompression = value;
                OnPropertyChanged("PostProcessJpgXRLossLessCompression");
            }
        }

        public int PostProcessJpgXRLossyCompressionRate
        {
            get { return postProcessJpgXRLossyCompressionRate; }
            set
            {
                // The lossy rate is notified only on change and is not range-checked.
                if (postProcessJpgXRLossyCompressionRate != value)
                {
                    postProcessJpgXRLossyCompressionRate = value;
                    OnPropertyChanged("PostProcessJpgXRLossyCompressionRate");
                }
            }
        }
        /// <summary>
        /// Gets or sets the post process EDF flag. When this flag is true the acquired z stack will be converted into
        /// a single extended depth of focus slice.
        /// </summary>
        public bool PostProcessEDF {
            get { return postProcessEDF; }
            set {
                // Only a real change does anything here. Turning EDF on applies the defaults for
                // the current fluorescence mode, while turning it off keeps the EDF values as they
                // are.
                if (postProcessEDF != value) {
                    postProcessEDF = value;
                    if (postProcessEDF) {
                        SetEdfDefaultValues();
                    }
                    OnPropertyChanged("PostProcessEDF");
                }
            }
        }

        /// <summary>
        /// Gets or sets the EDF function parameters.
        /// </summary>
        /// <value>
        /// The EDF function parameters.
        /// </value>
        public IXStorage EdfFunctionParameters {
            // This holds a storage node taken from a loaded profile. SaveToXml attaches it back to
            // the PostProcessing node when EDF is on.
            get { return edfFunctionParameters; }
            set { edfFunctionParameters = value; }
        }

        /// <summary>
        /// Gets or sets the method used when generating EDF data.
        /// </summary>
        public ExtendedFocusMethod Edf_Method {
            get { return edf_Method; }
            set { edf_Method = value; }
        }

        /// <summary>
        /// Gets or sets the alignment quality used when generating EDF data.
        /// </summary>
        public AlignmentQuality Edf_StackAlignment {
            // A value read from a profile replaces this. An unparsable non-empty value becomes
            // High.
            get { return edf_StackAlignment; }
            set { edf_StackAlignment = value; }
        }

        /// <summary>
        /// Gets or sets the length scale used when generating EDF data.
        /// </summary>
        public int Edf_LengthScale {
            get { return edf_LengthScale; }
            set { edf_LengthScale = value; }
        }

        /// <summary>
        /// Gets or sets the smoothing used when generating EDF data.
        /// </summary>
        public int Edf_Smoothing {
            get { return edf_Smoothing; }
            set { edf_Smoothing = value; }
        }

        /// <summary>
        /// Gets or sets the reconstruction factor used when generating EDF data.
        /// </summary>
        public double Edf_ReconstructionFactor {
            get { return edf_ReconstructionFactor; }
            set { edf_ReconstructionFactor = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether decay flicker correction should appluied
        /// when generating EDF data.
        /// </summary>
        public bool Edf_DecayFlickerCorrection {
            get { return edf_DecayFlickerCorrection; }
            set { edf_DecayFlickerCorrection = value; }
        }
        #endregion

        /// <summary>
        /// Tissue Detection Settings Accessors for Hole Array Mode
        /// </summary>
        #region Hole Array Mode Settings Accessors
        public TissueDetectionElementType ElementType
        {
            get { return elementType; }
            set { elementType = value; }
        }

        public int Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        public int Width 
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            // The Height property is backed by the field hight, and the XML element is named
            // Height.
            get { return hight; }
            set { hight = value; }
        }

        public int DistanceOriginX
        {
            get { return distanceOriginX; }
            set { distanceOriginX = value; }
        }

        public int DistanceOriginY
        {
            get { return distanceOriginY; }
            set { distanceOriginY = value; }
        }

        public int DistanceElementsX
        {
            get { return distanceElementsX; }
            set { distanceElementsX = value; }
        }

        public int DistanceElementsY
        {
            get { return distanceElementsY; }
            set { distanceElementsY = value; }
        }

        /// <summary>
        /// The row and column counts fall back to 3 each when the TissueDetectionSettings node
        /// exists but lacks them.
        /// </summary>
        public int RowCount
        {
            get { return rowCount; }
            set { rowCount = value; }
        }

        public int ColumnCount
        {
            get { return columnCount; }
            set { columnCount = value; }
        }
        #endregion

        public bool UseImportedSceneNames {
            // This is read from the Internal node. SaveToXml uses it to decide whether scene names
            // are written.
            get { return useImportedSceneNames; }
            set { useImportedSceneNames = value; }
        }

        public Collection<string> SceneNames {
            get {
                return sceneNames;
            }
            set {
                sceneNames = value;
            }
        }

        #region IXPersistable implementation
        /// <summary>
        /// Loads the object from a XML store.
        /// </summary>
        /// <param name="st">The store where the data should be read from.</param>
        void IXPersistable.LoadFromXml(IXStorage st) {
            // A missing Description element gives an empty string, so after loading the
            // description is never null.
            this.ProfileDescription = st.GetElementValue("Description", string.Empty);
            // Retrieve the common profile settings
            if (st.HasElement(ScanProfileCommonData.previewDefaultConfigurationNode)) {
                IXStorage previewDefaultConfig = st.GetElement(ScanProfileCommonData.previewDefaultConfigurationNode);
                // Each child of the preview node is visited. The value elements PrescanPreview and
                // UseLabelOrientation are visited as well, but they only matter if they have
                // children with the names handled below.
                foreach(IXStorage scan in previewDefaultConfig.GetElements()) {
                    // Only a child named exactly "Label" fills the label fields. Any other name,
                    // such as "Preview", fills the preview fields.
                    bool isLabel = scan.Name == "Label";
                    foreach (IXStorage ixStorage in scan.GetElements()) {
                        // Element names not listed in the switch are ignored, so extra or renamed
                        // elements leave the current values in place.
                        switch (ixStorage.Name) {
                            case "ExposureTime":
                                // The current field value is passed as the fallback, so an
                                // unreadable value keeps the constructor default.
                                if (isLabel)
                                    exposureTimeLabel = ixStorage.GetValue(exposureTimeLabel);
                                else
                                    exposureTimePreview = ixStorage.GetValue(exposureTimePreview);
                                break;

                            case "AutoExposure":
                                if (isLabel)
                                    boolAutoExposureLabel = ixStorage.GetValue(boolAutoExposureLabel);
                                else
                                    boolAutoExposurePreview = ixStorage.GetValue(boolAutoExposurePreview);
                                break;

                            case "ROI_1x3":
                                // ROI strings are taken raw from the node's Value, with no
                                // fallback and no format check.
                                if (isLabel)
                                    rectLabelROI1x3 = ixStorage.Value;
                                else
                                    rectPreviewROI1x3 = ixStorage.Value;
                                break;

                            case "ROI_2x3":
                                if (isLabel)
                                    rectLabelROI2x3 = ixStorage.Value;
                                else
                                    rectPreviewROI2x3 = ixStorage.Value;
                                break;

                            case "LampIntensity":
                                if (isLabel)
                                    labelLampIntensity = ixStorage.GetValue(labelLampIntensity);
                                else
                                    previewLampIntensity = ixStorage.GetValue(previewLampIntensity);
                                break;
                        }
                    }
                }
                // The value read here can be overridden later by the PrescanPreview element under
                // ControlData/Scan.
                if (previewDefaultConfig.HasElement("PrescanPreview"))
                    MakePrescanPreview = previewDefaultConfig.GetElementValue("PrescanPreview", false);
                if (previewDefaultConfig.HasElement("UseLabelOrientation"))
                    UseLabelImageOrientation = previewDefaultConfig.GetElementValue("UseLabelOrientation", LabelImageOrientation.Original.ToLocalizedString());
            }
            //Barcode Recognition Settings
            if (st.HasElement(ScanProfileCommonData.barcodeRecognitionConfigurationNode))
            {
                var barcodeRecognitionConfig = st.GetElement(ScanProfileCommonData.barcodeRecognitionConfigurationNode);
                if (barcodeRecognitionConfig != null)
                {
                    // Recognition is inactive when the Active element is missing. The setter
                    // raises a notification only if the value changes.
                    IsBarcodeRecognitionActive = barcodeRecognitionConfig.GetElementValue("Active", false);
                    IXStorage storage = barcodeRecognitionConfig.GetElement("BarcodeTypes");
                    // Loading is driven by the constructor's list, so the store only supplies data
                    // for types the detector currently reports.
                    if (storage != null)
                        foreach (BarcodeType barcodeType in listBarcodesTypes)
                            storage.LoadElementData(barcodeType);
                }
                //Barcode Orientation
                var orientation = barcodeRecognitionConfig.GetElement("Orientation");
                if (orientation != null)
                {
                    // The first key ends in "Active" and the others do not. Each key must match
                    // the one SaveToXml writes exactly, or the value falls back to true.
                    barcode_OrientationBottom2Top = orientation.GetElementValue("Bottom2TopActive", true);
                    barcode_OrientationRight2Left = orientation.GetElementValue("Right2Left", true);
                    barcode_OrientationLeft2Right = orientation.GetElementValue("Left2Right", true);
                    barcode_OrientationTop2Bottom = orientation.GetElementValue("Top2Bottom", true);
                }
                //Barcode Settings
                var settings = barcodeRecognitionConfig.GetElement("Settings");
                if (settings != null)
                {
                    BarcodeSettings_ExpectedBarcodesCount = settings.GetElementValue("ExpectedBarcodesCount", 5);
                    // The enum is read back from text. The enum argument is the value used when
                    // the element is missing or does not convert.
                    BarcodeSettings_QuietZoneSize = settings.GetElementValue("QuietZoneSize", null).GetEnumFromString(QuietZoneSizeEnum.Normal);
                    // The threshold mode is written to the field, not the property, so its two
                    // change notifications are not raised during loading.
                    barcodeSettings_ThresholdMode = settings.GetElementValue("ThresholdMode", null).GetEnumFromString(BarcodeRecognitionThresholdMode.Step);
                    barcodeSettings_ThresholdLevel = settings.GetElementValue("ThresholdLevel", 128);
                    barcodeSettings_ThresholdCount = settings.GetElementValue("ThresholdCount", 8);
                    barcodeSettings_ThresholdStep = settings.GetElementValue("ThresholdStep", 8);

                }
                // This node name is also used under the OCR configuration; each lookup is relative
                // to its own parent.
                var preprocessingOptions = barcodeRecognitionConfig.GetElement("PreprocessingOptions");
                if (preprocessingOptions != null)
                {
                    barcodePreprocessing_Invert = preprocessingOptions.GetElementValue("Invert", false);
                    barcodePreprocessing_Despeckle = preprocessingOptions.GetElementValue("Despeckle", false);
                    barcodePreprocessing_Dilate = preprocessingOptions.GetElementValue("Dilate", false);
                    barcodePreprocessing_Erode = preprocessingOptions.GetElementValue("Erode", false);
                    barcodePreprocessing_Sharp = preprocessingOptions.GetElementValue("Sharp", false);
                }
            }
            //OCR Settings
            if (st.HasElement(ScanProfileCommonData.ocrConfigurationNode))
            {
                var ocrConfig = st.GetElement(ScanProfileCommonData.ocrConfigurationNode);
                
                if (ocrConfig != null)
                {
                    // Only the active flag goes through its property here, so it is the only OCR
                    // setting that notifies while loading.
                    IsOCRActive = ocrConfig.GetElementValue("Active", false);
                }
                var settings = ocrConfig.GetElement("Settings");
                if (settings != null)
                {
                    // The OCR enums are read as text. Each falls back to the same value the
                    // constructor uses.
                    ocrTextType = settings.GetElementValue("TextType", null).GetEnumFromString(OCRTextType.PlainText);
                    ocrCharSetMode = settings.GetElementValue("CharsetMode", null).GetEnumFromString(OCRCharsetMode.DefaultCharSet);
                    ocrCaseRecognitionMode = settings.GetElementValue("CaseRecognitionMode", null).GetEnumFromString(OCRCaseRecognitionMode.DefaultCaseSet);
                    ocrInterWordSpaceSize = settings.GetElementValue("InterWordSpaceSize", null).GetEnumFromString(OCRInterWordSpaceSize.Normal);
                    ocrUseDictionary = settings.GetElementValue("UseDictionary", false);
                    ocrReadItalic = settings.GetElementValue("ReadItalic", false);
                    ocrMinTextLineLength = settings.GetElementValue("MinimumTextLineLength", 20);
                    ocrScanPageCount = settings.GetElementValue("ScanPageCount", 0);
                }

                var preprocessingOptions = ocrConfig.GetElement("PreprocessingOptions");
                if (preprocessingOptions != null)
                {
                    // Deskew falls back to true, matching the constructor. Every other
                    // preprocessing flag falls back to false.
                    ocrPreprocessing_AutoDeskew = preprocessingOptions.GetElementValue("AutoDeskew", true);
                    ocrPreprocessing_Invert = preprocessingOptions.GetElementValue("Invert", false);
                    ocrPreprocessing_Despeckle = preprocessingOptions.GetElementValue("Despeckle", false);
                    ocrPreprocessing_Dilate = preprocessingOptions.GetElementValue("Dilate", false);
                    ocrPreprocessing_Erode = preprocessingOptions.GetElementValue("Erode", false);
                    ocrPreprocessing_Sharp = preprocessingOptions.GetElementValue("Sharp", false);
                }
            }
  
            //Tissue Detection Settings
            if (st.HasElement(ScanProfileCommonData.tissueDetectionConfigurationNode))
            {
                var tissueDetectionConfig = st.GetElement(ScanProfileCommonData.tissueDetectionConfigurationNode);
                if (tissueDetectionConfig != null)
                {
                    // A missing mode keeps the constructor's Manually. A present but unconvertible
                    // mode becomes Automatic.
                    if (tissueDetectionConfig.HasElement("TissueDetectionMode"))
                        //This is necessary for the backward compatibility of threshold-based experiment files
                        TissueDetectionMode = tissueDetectionConfig.GetElementValue("TissueDetectionMode", null).GetEnumFromString(TissueDetectionModes.Automatic);
                    // A missing method keeps ThresholdBased. A present but unconvertible method
                    // becomes MarkerRecognition.
                    if (tissueDetectionConfig.HasElement("TissueDetectionMethod"))
                        TissueDetectionMethod = tissueDetectionConfig.GetElementValue("TissueDetectionMethod", null).GetEnumFromString(TissueDetectionMethods.MarkerRecognition);
                    if (tissueDetectionConfig.HasElement("TDFluorescenceThresholdBase")) {
                        TdFluoThresholdBasedBase = tissueDetectionConfig.GetElementValue("TDFluorescenceThresholdBase", null)
                            .GetEnumFromString(TDFluoThresholdBase.Preview);
                    }
                    if (tissueDetectionConfig.HasElement("TissueDetectionSettings"))
                    {
                        IXStorage settings = tissueDetectionConfig.GetElement("TissueDetectionSettings");
                        if (settings != null)
                        {
                            // The same node holds both the PreScanSetting data and the hole-array
                            // values below. SaveToXml writes both into one node in the same way.
                            tissueDetectionSettings.LoadFromXml(settings);
                            //Hole Array Mode
                            elementType = settings.GetElementValue("TissueDetectionElementType", null).GetEnumFromString(TissueDetectionElementType.Circle);
                            radius = settings.GetElementValue("Radius", 100);
                            width = settings.GetElementValue("Width", 100);
                            hight = settings.GetElementValue("Height", 100);
                            distanceOriginX = settings.GetElementValue("DistanceOriginX", 100);
                            distanceOriginY = settings.GetElementValue("DistanceOriginY", 100);
                            distanceElementsX = settings.GetElementValue("DistanceElementsX", 100);
                            distanceElementsY = settings.GetElementValue("DistanceElementsY", 100);
                            rowCount = settings.GetElementValue("RowCount", 3);
                            columnCount = settings.GetElementValue("ColumnCount", 3);
                        }
                    }
                    // Predefined ROIs are read only in Manually mode. This test depends on the
                    // mode already having been loaded above, so it must stay after that step.
                    if (TissueDetectionMode == TissueDetectionModes.Manually && tissueDetectionConfig.HasElement("PredefinedROIs"))
                    {
                        IXStorage settings = tissueDetectionConfig.GetElement("PredefinedROIs");
                        if (settings != null)
                        {
                            // A new collection replaces any existing one, so ROIs do not
                            // accumulate across repeated loads.
                            workElementCollection = new GraphicElementCollection();
                            workElementCollection.LoadFromXml(settings);
                        }
                    }
                }
            }

            // Load the control data for this profile.
            if (st.HasElement(ScanProfileCommonData.controlDataNode)) {
                IXStorage controlData = st.GetElement(ScanProfileCommonData.controlDataNode);
                if (controlData != null) {
                    if (controlData.HasElement("PostProcessing")) {
                        IXStorage postProcessing = controlData.GetElement("PostProcessing");
                        if (postProcessing != null) {
                            if (postProcessing.HasElement("StitchingMode")) {
                                // An empty or unparsable stitching mode keeps the current value.
                                // Enum.TryParse also accepts numeric text, so "1" is taken as the
                                // enum value 1.
                                string stitchingModeString = postProcessing.GetElementValue("StitchingMode", string.Empty);
                                StitchingModes stitchingMode;
                                if (!string.IsNullOrEmpty(stitchingModeString) &&
                                    System.Enum.TryParse<StitchingModes>(stitchingModeString, out stitchingMode)) {
                                    this.StitchingMode = stitchingMode;
                                }
                            }

                            if (postProcessing.HasElement("StitchingModePrescan")) {
                                string stitchingModePrescanString = postProcessing.GetElementValue("StitchingModePrescan", string.Empty);
                                StitchingModes stitchingModePrescan;
                                if (!string.IsNullOrEmpty(stitchingModePrescanString) &&
                                    System.Enum.TryParse<StitchingModes>(stitchingModePrescanString, out stitchingModePrescan)) {
                                    this.StitchingModePrescan = stitchingModePrescan;
                                }
                            }

                            if (postProcessing.HasElement("FuseDuringStitching")) {
                                this.FuseDuringStitching = postProcessing.GetElementValue("FuseDuringStitching", false);
                            }

                            // Pyramid and JPEG XR output fall back to true, and the lossy rate to
                            // 80, when the element exists but cannot be read.
                            if (postProcessing.HasElement("Pyramid")) {
                                this.PostProcessPyramid = postProcessing.GetElementValue("Pyramid", true);
                            }

                            if (postProcessing.HasElement("JpgXR")) {
                                this.PostProcessJpgXR = postProcessing.GetElementValue("JpgXR", true);
                            }

                            if (postProcessing.HasElement("JpgXRLosslessCompression")) {
                                this.PostProcessJpgXRLossLessCompression = postProcessing.GetElementValue("JpgXRLosslessCompression", true);
                            }

                            // The element name ends in lowercase "rate" and must match the key
                            // SaveToXml writes.
                            if (postProcessing.HasElement("JpgXRLossyCompressionrate")) {
                                this.PostProcessJpgXRLossyCompressionRate = postProcessing.GetElementValue("JpgXRLossyCompressionrate", 80);
                            }

                            if (postProcessing.HasElement("EDF")) {
                                // When this turns EDF on from off, SetEdfDefaultValues runs first,
                                // and the saved EDF parameters read next then overwrite those
                                // defaults.
                                this.PostProcessEDF = postProcessing.GetElementValue("EDF", false);
                            }

                            // Read EDF related parameter only when POST scan processing is set to EDF
                            if (this.PostProcessEDF) {
                                // An empty or unparsable method keeps whatever the previous step
                                // left, which may be the default just applied.
                                string edf_methodString = postProcessing.GetElementValue("EDFMethod", string.Empty);
                                ExtendedFocusMethod edf_method;
                                if (!string.IsNullOrEmpty(edf_methodString) &&
                                    System.Enum.TryParse<ExtendedFocusMethod>(edf_methodString, out edf_method)) {
                                    Edf_Method = edf_method;
                                }

                                // An empty alignment keeps the current value. A non-empty but
                                // unknown value is forced to High on the field directly.
                                edf_methodString = postProcessing.GetElementValue("EDFStackAlignment", string.Empty);
                                if (!string.IsNullOrEmpty(edf_methodString)) {
                                    AlignmentQuality edf_alignment;
                                    if (Enum.TryParse<AlignmentQuality>(edf_methodString, out edf_alignment)) {
                                        Edf_StackAlignment = edf_alignment;
                                    } else {
                                        //This can happen for example in Cytospin mode.
                                        edf_StackAlignment = AlignmentQuality.High;
                                    }
                                }

                                this.Edf_LengthScale = postProcessing.GetElementValue("EDFLengthScale", 3);
                                this.Edf_Smoothing = postProcessing.GetElementValue("EDFSmoothing", 3);
                                // When EDFReconstructionFactor is missing the fallback is 0.15,
                                // not the 0.05 that SetEdfDefaultValues uses.
                                this.Edf_ReconstructionFactor = postProcessing.GetElementValue("EDFReconstructionFactor", 0.15);
                                this.Edf_DecayFlickerCorrection = postProcessing.GetElementValue("EDFDecayFlickerCorrection", false);

                                // The node is kept as it comes from the source store, not copied
                                // into a new node, and it is written back as it stands when
                                // saving.
                                this.EdfFunctionParameters = postProcessing.GetElement("FunctionParameters");
                            } else {
                                // With EDF off, the defaults are chosen by isFluorescense as it
                                // stands now, before the Scan node below has been read.
                                this.SetEdfDefaultValues();
                            }
                        }
                    }

                    if (controlData.HasElement("Scan")) {
                        IXStorage scanNode = controlData.GetElement("Scan");
                        if (scanNode != null) {
                            if (scanNode.HasElement("IsFluorescence")) {
                                // Loading IsFluorescence goes through the property, so a changed
                                // value runs SetEdfDefaultValues and overwrites the EDF parameters
                                // just loaded from PostProcessing.
                                this.IsFluorescense = scanNode.GetElementValue("IsFluorescence", false);
                            }
                            if (scanNode.HasElement("PrescanPreview")) {
                                // This read overrides any PrescanPreview value taken from
                                // PreviewDefaultConfiguration.
                                this.MakePrescanPreview = scanNode.GetElementValue("PrescanPreview", false);
                            }
                            if (scanNode.HasElement("UseRACCoarse")) {
                                // The RAC flags are written to their fields, not through their
                                // properties.
                                this.useRACCoarse = scanNode.GetElementValue("UseRACCoarse", false);
                            }
                            if (scanNode.HasElement("UseRACFine")) {
                                this.useRACFine = scanNode.GetElementValue("UseRACFine", false);
                            }
                            if (scanNode.HasElement("Z-Stack")) {
                                this.MakeZStack = scanNode.GetElementValue("Z-Stack", false);
                            }
                        }
                    }

                    // This second pass over PostProcessing restores the EDF values after the
                    // fluorescence flag may have reset them. For example, a profile with
                    // fluorescence and EDF on and EDFSmoothing 4: the first pass sets 4 while
                    // isFluorescense is still false, the Scan node then sets fluorescence and the
                    // reset makes it 5, and this pass sets 4 again.
                    if (controlData.HasElement("PostProcessing")) {
                        IXStorage postProcessing = controlData.GetElement("PostProcessing");
                        if (postProcessing != null) {
                            if (this.PostProcessEDF) {
                                string edf_methodString = postProcessing.GetElementValue("EDFMethod", string.Empty);
                                ExtendedFocusMethod edf_method;
                                if (!string.IsNullOrEmpty(edf_methodString) &&
                                    System.Enum.TryParse<ExtendedFocusMethod>(edf_methodString, out edf_method)) {
                                    Edf_Method = edf_method;
                                }

                                edf_methodString = postProcessing.GetElementValue("EDFStackAlignment", string.Empty);
                                if (!string.IsNullOrEmpty(edf_methodString)) {
                                    AlignmentQuality edf_alignment;
                                    if (Enum.TryParse<AlignmentQuality>(edf_methodString, out edf_alignment)) {
                                        Edf_StackAlignment = edf_alignment;
                                    } else {
                                        //This can happen for example in Cytospin mode.
                                        edf_StackAlignment = AlignmentQuality.High;
                                    }
                                }

                                this.Edf_LengthScale = postProcessing.GetElementValue("EDFLengthScale", 3);
                                this.Edf_Smoothing = postProcessing.GetElementValue("EDFSmoothing", 3);
                                this.Edf_ReconstructionFactor = postProcessing.GetElementValue("EDFReconstructionFactor", 0.15);
                                this.Edf_DecayFlickerCorrection = postProcessing.GetElementValue("EDFDecayFlickerCorrection", false);

                                this.EdfFunctionParameters = postProcessing.GetElement("FunctionParameters");
                            } else {
                                // With EDF off, this applies the defaults for the fluorescence
                                // mode that was just loaded. The earlier call may have used the
                                // previous mode.
                                this.SetEdfDefaultValues();
                            }
                        }
                    }

                    if (controlData.HasElement("Internal")) {
                        IXStorage internalData = controlData.GetElement("Internal");
                        if (internalData != null) {
                            // The Debug element gates every value in this block. A store without
                            // it keeps the current stage limits, frame rates and shading values,
                            // even if those elements are present.
                            if (internalData.HasElement("Debug")) {
                                this.Debug = internalData.GetElementValue("Debug", false);
                                // These fallbacks repeat the constructor defaults and should
                                // change together with them.
                                SwLimit1X3 = internalData.GetElementValue("SWLimitStage1x3", "-59000,-1000,60000,27400");
                                SwLimit2X3 = internalData.GetElementValue("SWLimitStage2x3", "-59000,-1000,60000,52800");
                                SwLimitCurrent = internalData.GetElementValue("SWLimitStageCurrent", "0,0,0,0");
                                FrameRateFactorFocusMapInPercent = internalData.GetElementValue("FrameRateFactorFocusMapInPercent", 90);
                                FrameRateFactorLineScanInPercent = internalData.GetElementValue("FrameRateFactorLineScanInPercent", 97);
                                AutoDefineShadingBF = internalData.GetElementValue("AutoDefineShadingBF", false);
                                DefineShadingPosBF1x3 = internalData.GetElementValue("DefineShadingPosBF1x3", "1000, 27000");
                                DefineShadingPosBF2x3 = internalData.GetElementValue("DefineShadingPosBF2x3", "1000, -1000");
                            }
                            // UseImportedSceneNames is read whether or not Debug exists.
                            if (internalData.HasElement("UseImportedSceneNames")) {
                                UseImportedSceneNames = internalData.GetElementValue("UseImportedSceneNames", false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the object to a XML store.
        /// </summary>
        /// <param name="st">The store where the data should be saved to.</param>
        void IXPersistable.SaveToXml(IXStorage st) {
            // Save common profile settings
            st.SetElementValue("Description", this.ProfileDescription);
            // Each section is added as a new child node. When AddElement returns null, that
            // section is skipped without error.
            IXStorage previewDefaultConfigurationElement = st.AddElement(ScanProfileCommonData.previewDefaultConfigurationNode);
            if (previewDefaultConfigurationElement != null) {
                // The child must be named exactly "Label" so that LoadFromXml routes its values to
                // the label fields; every other child is treated as preview.
                IXStorage labelConfig = previewDefaultConfigurationElement.AddElement("Label");
                if (labelConfig != null) {
                    labelConfig.SetElementValue("LampIntensity", this.LabelLampIntensity);
                    labelConfig.SetElementValue("ROI_1x3", this.RectLabelROI1x3);
                    labelConfig.SetElementValue("ROI_2x3", this.RectLabelROI2x3);
                    labelConfig.SetElementValue("AutoExposure", this.BoolAutoExposureLabel);
                    labelConfig.SetElementValue("ExposureTime", this.ExposureTimeLabel);
                }
                IXStorage previewConfig = previewDefaultConfigurationElement.AddElement("Preview");
                if (previewConfig != null) {
                    previewConfig.SetElementValue("LampIntensity", this.PreviewLampIntensity);
                    previewConfig.SetElementValue("ROI_1x3", this.RectPreviewROI1x3);
                    previewConfig.SetElementValue("ROI_2x3", this.RectPreviewROI2x3);
                    previewConfig.SetElementValue("AutoExposure", this.BoolAutoExposurePreview);
                    previewConfig.SetElementValue("ExposureTime", this.ExposureTimePreview);
                }
                // PrescanPreview is also written under ControlData/Scan with the same value, so
                // both places agree after a save.
                previewDefaultConfigurationElement.SetElementValue("PrescanPreview", this.MakePrescanPreview);
                previewDefaultConfigurationElement.SetElementValue("UseLabelOrientation", this.UseLabelImageOrientation);
            }

            //Barcode Recognition Settings
            IXStorage barcodeRecognitionConfigElement = st.AddElement(ScanProfileCommonData.barcodeRecognitionConfigurationNode);
            if (barcodeRecognitionConfigElement != null)
            {
                barcodeRecognitionConfigElement.SetElementValue("Active", this.IsBarcodeRecognitionActive);
                // One entry is written per type in the current list, through each BarcodeType's
                // own saving.
                IXStorage storage = barcodeRecognitionConfigElement.AddElement("BarcodeTypes");
                if (storage != null)
                    foreach (BarcodeType barcodeType in listBarcodesTypes)
                        storage.SaveElementData(barcodeType);
                //Barcode Orientation
                IXStorage barcodeOrientationConfigElement = barcodeRecognitionConfigElement.AddElement("Orientation");
                if (barcodeOrientationConfigElement != null)
                {
                    barcodeOrientationConfigElement.SetElementValue("Bottom2TopActive", barcode_OrientationBottom2Top);
                    barcodeOrientationConfigElement.SetElementValue("Right2Left", barcode_OrientationRight2Left);
                    barcodeOrientationConfigElement.SetElementValue("Left2Right", barcode_OrientationLeft2Right);
                    barcodeOrientationConfigElement.SetElementValue("Top2Bottom", barcode_OrientationTop2Bottom);
                }
                //Barcode Settings
                IXStorage barcodeSettingsConfigElement = barcodeRecognitionConfigElement.AddElement("Settings");
                if (barcodeSettingsConfigElement != null)
                {
                    barcodeSettingsConfigElement.SetElementValue("ExpectedBarcodesCount", BarcodeSettings_ExpectedBarcodesCount);
                    // The enums are written as values and read back as text through
                    // GetEnumFromString, so their text form must stay convertible.
                    barcodeSettingsConfigElement.SetElementValue("QuietZoneSize", BarcodeSettings_QuietZoneSize);
                    barcodeSettingsConfigElement.SetElementValue("ThresholdMode", barcodeSettings_ThresholdMode);
                    barcodeSettingsConfigElement.SetElementValue("ThresholdLevel", barcodeSettings_ThresholdLevel);
                    barcodeSettingsConfigElement.SetElementValue("ThresholdCount", barcodeSettings_ThresholdCount);
                    barcodeSettingsConfigElement.SetElementValue("ThresholdStep", barcodeSettings_ThresholdStep);

                }
                IXStorage barcodePreprocessingConfigElement = barcodeRecognitionConfigElement.AddElement("PreprocessingOptions");
                if (barcodePreprocessingConfigElement != null)
                {
                    barcodePreprocessingConfigElement.SetElementValue("Invert", barcodePreprocessing_Invert);
                    barcodePreprocessingConfigElement.SetElementValue("Despeckle", barcodePreprocessing_Despeckle);
                    barcodePreprocessingConfigElement.SetElementValue("Dilate", barcodePreprocessing_Dilate);
                    barcodePreprocessingConfigElement.SetElementValue("Erode", barcodePreprocessing_Erode);
                    barcodePreprocessingConfigElement.SetElementValue("Sharp", barcodePreprocessing_Sharp);
                }
            }

            //OCR Settings
            IXStorage ocrConfigElement = st.AddElement(ScanProfileCommonData.ocrConfigurationNode);
            if (ocrConfigElement != null)
            {
                ocrConfigElement.SetElementValue("Active", this.IsOCRActive);
                IXStorage ocrSettingsConfigElement = ocrConfigElement.AddElement("Settings");
                if (ocrSettingsConfigElement != null)
                {
                    ocrSettingsConfigElement.SetElementValue("TextType", OcrTextType);
                    ocrSettingsConfigElement.SetElementValue("CharsetMode", OcrCharSetMode);
                    ocrSettingsConfigElement.SetElementValue("CaseRecognitionMode", OcrCaseRecognitionMode);
                    ocrSettingsConfigElement.SetElementValue("InterWordSpaceSize", OcrInterWordSpaceSize);
                    ocrSettingsConfigElement.SetElementValue("UseDictionary", OcrUseDictionary);
                    ocrSettingsConfigElement.SetElementValue("ReadItalic", OcrReadItalic);
                    ocrSettingsConfigElement.SetElementValue("MinimumTextLineLength", OcrMinTextLineLength);
                    ocrSettingsConfigElement.SetElementValue("ScanPageCount", OcrScanPageCount);
                }
                IXStorage ocrPreprocessingConfigElement = ocrConfigElement.AddElement("PreprocessingOptions");
                if (ocrPreprocessingConfigElement != null)
                {
                    ocrPreprocessingConfigElement.SetElementValue("AutoDeskew", OcrPreprocessing_AutoDeskew);
                    ocrPreprocessingConfigElement.SetElementValue("Invert", OcrPreprocessing_Invert);
                    ocrPreprocessingConfigElement.SetElementValue("Despeckle", OcrPreprocessing_Despeckle);
                    ocrPreprocessingConfigElement.SetElementValue("Dilate", OcrPreprocessing_Dilate);
                    ocrPreprocessingConfigElement.SetElementValue("Erode", OcrPreprocessing_Erode);
                    ocrPreprocessingConfigElement.SetElementValue("Sharp", OcrPreprocessing_Sharp);
                }
            }

            //Tissue Detection Settings
            IXStorage tissueDetectionConfigElement = st.AddElement(ScanProfileCommonData.tissueDetectionConfigurationNode);
            if (tissueDetectionConfigElement != null)
            {

                // The mode is passed as the enum value, while the method and the fluorescence base
                // are written through GetInvariantStringFromEnum.
                tissueDetectionConfigElement.SetElementValue("TissueDetectionMode", tissueDetectionMode);
                tissueDetectionConfigElement.SetElementValue("TissueDetectionMethod", tissueDetectionMethod.GetInvariantStringFromEnum());
                tissueDetectionConfigElement.SetElementValue("TDFluorescenceThresholdBase", tdFluoThresholdBasedBase.GetInvariantStringFromEnum());
                IXStorage settings = tissueDetectionConfigElement.AddElement("TissueDetectionSettings");
                if (settings != null)
                {
                    // The PreScanSetting writes its data first. The hole-array values are then
                    // added to the same node, which is where LoadFromXml looks for them.
                    ((IXPersistable)tissueDetectionSettings).SaveToXml(settings);
                    //Hole Array Mode
                    settings.SetElementValue("TissueDetectionElementType", elementType.GetInvariantStringFromEnum());
                    settings.AddElementValue("Radius", radius);
                    settings.AddElementValue("Width", width);
                    settings.AddElementValue("Height", hight);
                    settings.AddElementValue("DistanceOriginX", distanceOriginX);
                    settings.AddElementValue("DistanceOriginY", distanceOriginY);
                    settings.AddElementValue("DistanceElementsX", distanceElementsX);
                    settings.AddElementValue("DistanceElementsY", distanceElementsY);
                    settings.AddElementValue("RowCount", rowCount);
                    settings.AddElementValue("ColumnCount", columnCount);
                }
                //Predefined ROI if ROI mode active
                if (tissueDetectionMode == TissueDetectionModes.Manually && workElementCollection != null && workElementCollection.Count > 0)
                {
                    // Predefined ROIs are written only in Manually mode with at least one element,
                    // matching the load condition.
                    IXStorage settings1 = tissueDetectionConfigElement.AddElement("PredefinedROIs");
                    if (settings1 != null)
                    {
                        workElementCollection.SaveToXml(settings1);
                    }
                }

                if (UseImportedSceneNames && SceneNames != null) {
                    IXStorage settings2 = tissueDetectionConfigElement.AddElement("ImportedSceneNames");
                    if (settings2 != null) {
                        // The counter is incremented before use, so the keys start at Scene_1. For
                        // example, names "A" and "B" are written as Scene_1 = A and Scene_2 = B.
                        int i = 0;
                        string sceneNamePrefix = "Scene_";
                        foreach (var item in SceneNames) {
                            settings2.AddElementValue(sceneNamePrefix + ++i, item);
                        }
                    }

                }
            }
            //Control Data
            IXStorage controlData = st.AddElement(ScanProfileCommonData.controlDataNode);
            if (controlData != null) {
                IXStorage postProcessing = controlData.AddElement("PostProcessing");
                if (postProcessing != null) {
                    // Stitching modes and the compression flags are always written, so a saved
                    // profile carries all of them.
                    postProcessing.SetElementValue("FuseDuringStitching", this.FuseDuringStitching);
                    postProcessing.SetElementValue("StitchingMode", this.StitchingMode);
                    postProcessing.SetElementValue("StitchingModePrescan", this.StitchingModePrescan);
                    postProcessing.SetElementValue("Pyramid", this.PostProcessPyramid);
                    postProcessing.SetElementValue("JpgXR", this.PostProcessJpgXR);
                    postProcessing.SetElementValue("JpgXRLosslessCompression", this.PostProcessJpgXRLossLessCompression);
                    postProcessing.SetElementValue("JpgXRLossyCompressionrate", this.PostProcessJpgXRLossyCompressionRate);
                    postProcessing.SetElementValue("EDF", this.PostProcessEDF);
                    // EDF parameters are written only when EDF is on. A profile saved with EDF off
                    // therefore reloads with defaults from SetEdfDefaultValues.
                    if (this.PostProcessEDF) {
                        postProcessing.SetElementValue("EDFMethod", this.Edf_Method);
                        postProcessing.SetElementValue("EDFStackAlignment", this.Edf_StackAlignment);
                        postProcessing.SetElementValue("EDFLengthScale", this.Edf_LengthScale);
                        postProcessing.SetElementValue("EDFSmoothing", this.Edf_Smoothing);
                        postProcessing.SetElementValue("EDFReconstructionFactor", this.Edf_ReconstructionFactor);
                        postProcessing.SetElementValue("EDFDecayFlickerCorrection", this.Edf_DecayFlickerCorrection);
                        // The stored function parameter node is attached as it is, under
                        // PostProcessing.
                        postProcessing.SetElement(EdfFunctionParameters);
                    }
                }
                IXStorage scanNode = controlData.AddElement("Scan");
                if (scanNode != null) {
                    scanNode.SetElementValue("IsFluorescence", this.IsFluorescense);
                    scanNode.SetElementValue("PrescanPreview", this.MakePrescanPreview);
                    // The RAC flags are read straight from their fields, mirroring how LoadFromXml
                    // writes them.
                    scanNode.SetElementValue("UseRACCoarse", this.useRACCoarse);
                    scanNode.SetElementValue("UseRACFine", this.useRACFine);
                    scanNode.SetElementValue("Z-Stack", this.MakeZStack);
                }
                IXStorage internalNode = controlData.AddElement("Internal");
                if (internalNode != null) {
                    // Debug is always written, so a profile saved here passes the Debug check in
                    // LoadFromXml and its internal values are read back.
                    internalNode.SetElementValue("Debug", this.Debug);
                    internalNode.SetElementValue("SWLimitStage1x3", this.SwLimit1X3);
                    internalNode.SetElementValue("SWLimitStage2x3", this.SwLimit2X3);
                    internalNode.SetElementValue("SWLimitStageCurrent", this.SwLimitCurrent);
                    internalNode.SetElementValue("FrameRateFactorFocusMapInPercent", this.FrameRateFactorFocusMapInPercent);
                    internalNode.SetElementValue("FrameRateFactorLineScanInPercent", this.FrameRateFactorLineScanInPercent);
                    internalNode.SetElementValue("AutoDefineShadingBF", this.AutoDefineShadingBF);
                    internalNode.SetElementValue("DefineShadingPosBF1x3", this.DefineShadingPosBF1x3);
                    internalNode.SetElementValue("DefineShadingPosBF2x3", this.DefineShadingPosBF2x3);
                    // The flag is stored under Internal, while the scene names themselves are
                    // written under the tissue detection node.
                    internalNode.SetElementValue("UseImportedSceneNames", this.UseImportedSceneNames);
                }
            }
        }

        #endregion

        #region ICloneable implementation
        /// <summary>
        /// <see cref="ICloneable"/> implementation.
        /// </summary>
        /// <returns>A ScanProfileCommonData object.</returns>
        public object Clone() {
            // The copy starts from a full constructor run, which repeats the detector query, the
            // ScanManager lookup and the template file check.
            ScanProfileCommonData result = new ScanProfileCommonData();

            result.ProfileDescription = this.ProfileDescription;
            result.LabelLampIntensity = this.LabelLampIntensity;
            result.PreviewLampIntensity = this.PreviewLampIntensity;

            result.RectLabelROI1x3 = this.RectLabelROI1x3;
            result.RectLabelROI2x3 = this.RectLabelROI2x3;
            result.RectPreviewROI1x3 = this.RectPreviewROI1x3;
            result.RectPreviewROI2x3 = this.RectPreviewROI2x3;

            result.BoolAutoExposureLabel = this.BoolAutoExposureLabel;
            result.BoolAutoExposurePreview = this.BoolAutoExposurePreview;
            result.ExposureTimeLabel = this.ExposureTimeLabel;
            result.ExposureTimePreview = this.ExposureTimePreview;
            result.MakePrescanPreview = this.MakePrescanPreview;
            // Copying this flag through the property can reset the copy's EDF values. The EDF
            // fields are copied near the end, so their final values match the source.
            result.IsFluorescense = this.IsFluorescense;
            // The RAC flags and stage limits are copied field to field, bypassing their
            // properties.
            result.useRACCoarse = this.useRACCoarse;
            result.useRACFine = this.useRACFine;
            result.MakeZStack = this.MakeZStack;

            result.Debug = Debug;
            result.swLimit1x3 = this.swLimit1x3;
            result.swLimit2x3 = this.swLimit2x3;
            result.swLimitCurrent = this.swLimitCurrent;
            result.UseLabelImageOrientation = this.UseLabelImageOrientation;
            result.FrameRateFactorFocusMapInPercent = this.FrameRateFactorFocusMapInPercent;
            result.FrameRateFactorLineScanInPercent = this.FrameRateFactorLineScanInPercent;
            //Shading BF // Definition of Shading Positions
            result.AutoDefineShadingBF = this.AutoDefineShadingBF;
            result.DefineShadingPosBF1x3 = this.DefineShadingPosBF1x3;
            result.DefineShadingPosBF2x3 = this.DefineShadingPosBF2x3;
            //Barcode Recognition Settings
            result.IsBarcodeRecognitionActive = this.IsBarcodeRecognitionActive;
            // Barcode entries are copied position by position only when both lists have the same
            // length. Otherwise the copy keeps the list its own constructor built from the
            // detector.
            if (listBarcodesTypes.Count == result.ListBarcodesTypes.Count) {
                for (int i = 0; i < listBarcodesTypes.Count; i++) {
                    result.ListBarcodesTypes[i] = listBarcodesTypes[i];
                }
            }

            //Barcode Orientation
            result.Barcode_OrientationBottom2Top = this.Barcode_OrientationBottom2Top;
            result.Barcode_OrientationRight2Left = this.Barcode_OrientationRight2Left;
            result.Barcode_OrientationLeft2Right = this.Barcode_OrientationLeft2Right;
            result.Barcode_OrientationTop2Bottom = this.Barcode_OrientationTop2Bottom;
            //Barcode Settings
            result.BarcodeSettings_ExpectedBarcodesCount = this.BarcodeSettings_ExpectedBarcodesCount;
            result.BarcodeSettings_QuietZoneSize = this.BarcodeSettings_QuietZoneSize;
            result.BarcodeSettings_ThresholdMode = this.BarcodeSettings_ThresholdMode;
            result.BarcodeSettings_ThresholdLevel = this.BarcodeSettings_ThresholdLevel;
            result.BarcodeSettings_ThresholdCount = this.BarcodeSettings_ThresholdCount;
            result.BarcodeSettings_ThresholdStep = this.BarcodeSettings_ThresholdStep;
            //Barcode Preprocessing
            result.BarcodePreprocessing_Invert = this.BarcodePreprocessing_Invert;
            result.BarcodePreprocessing_Despeckle = this.BarcodePreprocessing_Despeckle;
            result.BarcodePreprocessing_Dilate = this.BarcodePreprocessing_Dilate;
            result.BarcodePreprocessing_Erode = this.BarcodePreprocessing_Erode;
            result.BarcodePreprocessing_Sharp = this.BarcodePreprocessing_Sharp;
            result.IsOCRActive = this.IsOCRActive;
            result.OcrTextType = this.OcrTextType;
            result.OcrCharSetMode = this.OcrCharSetMode;
            result.OcrCaseRecognitionMode = this.OcrCaseRecognitionMode;
            result.OcrInterWordSpaceSize = this.OcrInterWordSpaceSize;
            result.OcrReadItalic = this.OcrReadItalic;
            result.OcrMinTextLineLength = this.OcrMinTextLineLength;
            result.OcrUseDictionary = this.OcrUseDictionary;
            result.OcrScanPageCount = this.OcrScanPageCount;

            //OCR Preprocessing
            result.OcrPreprocessing_AutoDeskew = this.OcrPreprocessing_AutoDeskew;
            result.OcrPreprocessing_Invert = this.OcrPreprocessing_Invert;
            result.OcrPreprocessing_Despeckle = this.OcrPreprocessing_Despeckle;
            result.OcrPreprocessing_Dilate = this.OcrPreprocessing_Dilate;
            result.OcrPreprocessing_Erode = this.OcrPreprocessing_Erode;
            result.OcrPreprocessing_Sharp = this.OcrPreprocessing_Sharp;


            //Tissue Detection                   
            result.TissueDetectionMode = this.TissueDetectionMode;
            result.TissueDetectionMethod = this.TissueDetectionMethod;
            result.TdFluoThresholdBasedBase = this.TdFluoThresholdBasedBase;
            // The ROI collection is assigned as the same reference, unlike the tissue detection
            // settings on the next line.
            result.WorkElementCollection = this.WorkElementCollection;
            // The settings are cloned, replacing the object the copy's constructor created or
            // loaded from the template.
            result.tissueDetectionSettings = (PreScanSetting)this.TissueDetectionSettings.Clone();
            //Hole Array Mode
            result.ElementType = this.ElementType;
            result.Radius = this.Radius;
            result.Width = this.Width;
            result.Height = this.Height;
            result.DistanceElementsX = this.DistanceElementsX;
            result.DistanceElementsY = this.DistanceElementsY;
            result.DistanceOriginX = this.DistanceOriginX;
            result.DistanceOriginY = this.DistanceOriginY;
            result.RowCount = this.RowCount;
            result.ColumnCount = this.ColumnCount;

            result.UseImportedSceneNames = UseImportedSceneNames;
            // A null SceneNames stays null in the copy, because the constructor never creates the
            // collection.
            if (SceneNames != null) {
                result.SceneNames = new Collection<string>();
                foreach (var item in SceneNames) {
                    result.SceneNames.Add((string)item.Clone());
                }
            }

            result.PostProcessJpgXR = this.PostProcessJpgXR;
            result.PostProcessPyramid = this.PostProcessPyramid;
            result.StitchingMode = this.StitchingMode;
            result.StitchingModePrescan = this.StitchingModePrescan;
            result.FuseDuringStitching = this.FuseDuringStitching;
            result.PostProcessJpgXRLossLessCompression = this.postProcessJpgXRLossLessCompression;
            result.PostProcessJpgXRLossyCompressionRate = this.PostProcessJpgXRLossyCompressionRate;
            // Assigning the EDF flag can also run SetEdfDefaultValues on the copy. The EDF
            // assignments that follow must stay after this line and after the fluorescence copy,
            // or the copy ends up with defaults instead of the source values.
            result.PostProcessEDF = this.PostProcessEDF;
            result.Edf_Method = this.Edf_Method;
            result.Edf_StackAlignment = this.Edf_StackAlignment;
            result.Edf_LengthScale = this.Edf_LengthScale;
            result.Edf_Smoothing = this.Edf_Smoothing;
            result.Edf_ReconstructionFactor = this.Edf_ReconstructionFactor;
            result.Edf_DecayFlickerCorrection = this.Edf_DecayFlickerCorrection;
            // The function parameter node is passed on as the same reference.
            result.EdfFunctionParameters = this.EdfFunctionParameters;

            return result;
        }
        #endregion

        /// <summary>
        /// Called when the fluorescence flag changes, when EDF is switched on, and while loading a
        /// profile with EDF off. It chooses defaults by the current fluorescence flag and leaves
        /// the stack alignment and the function parameters unchanged.
        /// </summary>
        private void SetEdfDefaultValues() {
            if (!isFluorescense) { // Default EDF settings for brightfield acquisition
                // For brightfield the defaults are Variance with smoothing 3 and length
                // scale 3.
                Edf_Method = ExtendedFocusMethod.Variance;  //best match between processing time a focal layers for z-stack fusion
                Edf_Smoothing = 3;
                Edf_LengthScale = 3;
            } else { // Default EDF settings for fluorescence sample acquisition
                // For fluorescence the defaults are StackAlignment with smoothing 5 and length
                // scale 7.
                Edf_Method = ExtendedFocusMethod.StackAlignment;
                Edf_Smoothing = 5;
                Edf_LengthScale = 7;
            }
            // Both modes share a reconstruction factor of 0.05 and decay flicker correction off.
            Edf_ReconstructionFactor = 0.05;
            Edf_DecayFlickerCorrection = false;
        }
    }
}
