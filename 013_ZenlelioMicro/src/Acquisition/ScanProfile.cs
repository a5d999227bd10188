/*
 * Holds one slide-scan profile as a document made of shared settings plus four hardware
 * experiments: prescan, focus map, fine focus map and scan. The constructor fills each of them
 * from a template file, and a loaded profile file then overwrites that content in place. Most
 * public properties forward to the shared settings object and raise change notifications, and
 * several setters keep dependent options consistent, such as the fluorescence flag reloading the
 * scan experiment and recomputing the prescan-preview flag. Query methods read cameras,
 * objectives, frames, lamp and focus values out of the experiments' acquisition blocks. Other
 * methods push profile values into the camera, the barcode reader, the OCR function and per-block
 * processing graphs built from a configuration file. Loading, cloning and switching fluorescence
 * rebuild those graphs after replacing experiment content, so graph setup has to follow any change
 * to the shared settings it reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Zenlelio.Micro.Acquisition.Processing;
using Zenlelio.Micro.Acquisition.Tiles;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;

using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

using DeviceComponentIds = Zenlelio.Micro.Devices.ComponentIds;
using ZenlelioProcessingGraph = Zenlelio.Micro.Acquisition.Processing.ProcessingGraph;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Document of a scan profile: the common profile data and the hardware experiments used for prescan, focus maps and scan.
    /// </summary>
    public sealed class ScanProfile : DocumentBase, IXPersistable, ICloneable
    {
        #region member and constants

        /// <summary>
        /// File extension required by CanSaveAsCore; the comparison ignores case, so an upper-case
        /// extension is accepted as well.
        /// </summary>
        public static readonly string Extension = ".czspf";
        /// <summary>
        /// File name looked up inside the scan-profile template subfolder by
        /// AdaptFromDeviceCalibrationData, not next to the profile file.
        /// </summary>
        private const string DeviceCalibrationDataFile = "DeviceCalibrationData.xml";
        /// <summary>
        /// Shared by all instances; several methods build their debug text only when this logger
        /// has debug output enabled.
        /// </summary>
        private static readonly ILog2 log = Zenlelio.Micro.Diagnostics.Log4NetWrapper.GetLogger(typeof(ScanProfile));

        /// <summary>
        /// Shared settings read and written by almost every public property; it is only created in
        /// the constructor when the common-data template exists, and LoadFromXml fills this
        /// existing instance instead of replacing it.
        /// </summary>
        private ScanProfileCommonData scanProfileCommonData;
        /// <summary>
        /// The experiments are created from templates in the constructor and later filled in place
        /// by LoadFromXml, so each load depends on the matching template having produced an
        /// instance; only scanExperiment is replaced again, whenever the fluorescence flag changes.
        /// </summary>
        private HardwareExperiment preScanExperiment;
        private HardwareExperiment scanExperiment;
        private HardwareExperiment focusMapExperiment;
        private HardwareExperiment focusMapFineExperiment;
        /// <summary>
        /// Neither naming field is written by SaveToXml or read by LoadFromXml, so both exist only
        /// for the lifetime of this instance and are not copied by Clone.
        /// </summary>
        private NamingConvention namingMethod;
        private string namingPattern = "%M_%D_%T_%N";

        // transient data:
        private List<string> modificationBlockers = new List<string>();

        #endregion member and constants

        /// <summary>
        /// Each template is loaded in its own try block, so a missing or unreadable file affects
        /// only that one part: a missing file leaves the field null, and a load exception is logged
        /// while the constructor goes on with the next template. The scan experiment comes last
        /// because InitializeScanExperimentFromTemplate reads IsFluorescense from the common data
        /// loaded first.
        /// </summary>
        public ScanProfile()
            : base("ScanProfile")
        {
            try
            {
                string templateFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates), ScanProfileCollection.TemplateSubFolder);
                string commonDataTemplateFile = Path.Combine(templateFolder, "ScanProfileCommonDataTemplate.czspt");
                if (File.Exists(commonDataTemplateFile))
                {
                    scanProfileCommonData = new ScanProfileCommonData();
                    XPersistableExtensions.LoadFromXmlFile(scanProfileCommonData, commonDataTemplateFile);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ScanProfile(): Could not create the default data template. Exception: {0}", ex);
            }

            try
            {
                string templateFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates), ScanProfileCollection.TemplateSubFolder);
                // GetPrescanFrame and AdaptPrescanExperimentOnSlideType later address the blocks
                // of this experiment by their position, so the template's block order matters.
                string prescanTemplateFile = Path.Combine(templateFolder, "PolluxPrescanTemplate.czspt");
                if (File.Exists(prescanTemplateFile))
                {
                    preScanExperiment = new HardwareExperiment();
                    XPersistableExtensions.LoadFromXmlFile(preScanExperiment, prescanTemplateFile);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ScanProfile(): Could not create the prescan template. Exception: {0}", ex);
            }

            try
            {
                string templateFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates), ScanProfileCollection.TemplateSubFolder);
                // The focus-map template keeps the processing graph stored in its file until
                // EnableScanProcessingGraph runs on it, which happens in the fluorescence setter,
                // Clone and LoadFromXml.
                string focusMapTemplateFile = Path.Combine(templateFolder, "PolluxTLFocusMapTemplate.czspt");
                if (File.Exists(focusMapTemplateFile))
                {
                    focusMapExperiment = new HardwareExperiment();
                    XPersistableExtensions.LoadFromXmlFile(focusMapExperiment, focusMapTemplateFile);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ScanProfile(): Could not create the FocusMap template. Exception: {0}", ex);
            }

            try
            {
                string templateFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates), ScanProfileCollection.TemplateSubFolder);
                // No method of this class rebuilds the processing graph of the fine focus-map
                // experiment, so it always uses whatever graph the template or loaded file holds.
                string focusMapFineTemplateFile = Path.Combine(templateFolder, "PolluxTLFocusMapFineTemplate.czspt");
                if (File.Exists(focusMapFineTemplateFile))
                {
                    focusMapFineExperiment = new HardwareExperiment();
                    XPersistableExtensions.LoadFromXmlFile(focusMapFineExperiment, focusMapFineTemplateFile);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ScanProfile(): Could not create the FineFocusMap template. Exception: {0}", ex);
            }

            InitializeScanExperimentFromTemplate();
        }

        #region common data properties

        /// <summary>
        /// Setters that compare before writing, like this one, raise PropertyChanged only on a real
        /// change; setters without the check notify on every assignment, even of an equal value.
        /// </summary>
        public string ProfileDescription
        {
            get { return scanProfileCommonData.ProfileDescription; }
            set
            {
                if (scanProfileCommonData.ProfileDescription != value)
                {
                    scanProfileCommonData.ProfileDescription = value;
                    OnPropertyChanged("ProfileDescription");
                }
            }
        }

        /// <summary>
        /// The list instance itself is exposed, so adding or editing entries raises no
        /// notification; ConfigureBarcodeReaderFromProfileData reads the Activation and
        /// ValueBarcode of each entry.
        /// </summary>
        public List<BarcodeType> BarcodesTypes
        {
            get { return scanProfileCommonData.ListBarcodesTypes; }
            set
            {
                scanProfileCommonData.ListBarcodesTypes = value;
                OnPropertyChanged("BarcodesTypes");
            }
        }

        /// <summary>
        /// Normally recomputed by UpdateMakePrescanPreview whenever the fluorescence flag or a
        /// tissue-detection option changes, so a value set directly here is overwritten by the next
        /// such change. LoadFromXml and Clone pass it to EnableScanProcessingGraph to decide
        /// whether the focus-map blocks receive a prescan graph.
        /// </summary>
        public bool MakePrescanPreview
        {
            get { return scanProfileCommonData.MakePrescanPreview; }
            set
            {
                if (scanProfileCommonData.MakePrescanPreview != value)
                {
                    scanProfileCommonData.MakePrescanPreview = value;
                    OnPropertyChanged("MakePrescanPreview");
                }
            }
        }

        public bool IsFluorescense
        {
            get { return scanProfileCommonData.IsFluorescense; }
            set
            {
                if (scanProfileCommonData.IsFluorescense != value)
                {
                    // Stored first because UpdateMakePrescanPreview and
                    // InitializeScanExperimentFromTemplate both read the new value back from the
                    // common data.
                    scanProfileCommonData.IsFluorescense = value;
                    UpdateMakePrescanPreview();
                    // RAC coarse and fine follow the fluorescence flag on every switch and
                    // overwrite any earlier choice; UseRACCoarse also decides which focus range
                    // AdaptFocusRangeFromCenterPosition moves.
                    UseRACCoarse = value;
                    UseRACFine = value;
                    // The current scan experiment is disposed and replaced by the RL or TL
                    // template, so edits made to the scan experiment before the switch are
                    // dropped.
                    ScanExperiment.Dispose();
                    InitializeScanExperimentFromTemplate();
                    // With the flag on, each focus-map acquisition block gets a freshly built
                    // prescan graph; with it off, their processing graphs are set to null.
                    EnableScanProcessingGraph(focusMapExperiment, ScanExperiments.PreScan, value);
                    OnPropertyChanged("IsFluorescense");
                }
            }
        }

        /// <summary>
        /// Read by AdaptFocusRangeFromCenterPosition: in fluorescence mode with this flag on, the
        /// focus-map setup range is recentred instead of the autofocus search range.
        /// </summary>
        public bool UseRACCoarse
        {
            get { return scanProfileCommonData.UseRACCoarse; }
            set
            {
                if (scanProfileCommonData.UseRACCoarse != value)
                {
                    scanProfileCommonData.UseRACCoarse = value;
                    OnPropertyChanged("UseRACCoarse");
                }
            }
        }

        public bool UseRACFine
        {
            get { return scanProfileCommonData.UseRACFine; }
            set
            {
                if (scanProfileCommonData.UseRACFine != value)
                {
                    scanProfileCommonData.UseRACFine = value;
                    OnPropertyChanged("UseRACFine");
                }
            }
        }

        /// <summary>
        /// Together with PostProcessEDF it decides whether EnsureScanProcessingGraph activates the
        /// EDF filter; no graph is rebuilt here, so the change only matters at the next graph
        /// build.
        /// </summary>
        public bool MakeZStack
        {
            get { return scanProfileCommonData.MakeZStack; }
            set
            {
                scanProfileCommonData.MakeZStack = value;
                OnPropertyChanged("MakeZStack");
            }
        }

        /// <summary>
        /// When true, UpdateScanSampleHolder writes the updated experiment and the prescan
        /// experiment into the logs folder as .czexp files.
        /// </summary>
        public bool Debug
        {
            get { return scanProfileCommonData.Debug; }
            set
            {
                scanProfileCommonData.Debug = value;
                OnPropertyChanged("Debug");
            }
        }

        public bool AutoDefineShadingBF
        {
            get { return scanProfileCommonData.AutoDefineShadingBF; }
            set
            {
                scanProfileCommonData.AutoDefineShadingBF = value;
                OnPropertyChanged("AutoDefineShadingBF");
            }
        }

        /// <summary>
        /// Stored in the common data as an invariant-culture string and parsed on every read, with
        /// (0,0) passed as the fallback; the setter raises no change notification.
        /// </summary>
        public Point DefineShadingPosBF1x3
        {
            get { return PropertyConverter.GetPointFromString(scanProfileCommonData.DefineShadingPosBF1x3, new Point(0d, 0d)); }
            set { scanProfileCommonData.DefineShadingPosBF1x3 = PropertyConverter.GetInvariantStringFromPoint(value); }
        }

        public Point DefineShadingPosBF2x3
        {
            get { return PropertyConverter.GetPointFromString(scanProfileCommonData.DefineShadingPosBF2x3, new Point(0d, 0d)); }
            set { scanProfileCommonData.DefineShadingPosBF2x3 = PropertyConverter.GetInvariantStringFromPoint(value); }
        }

        /// <summary>
        /// Software limit rectangles are stored as invariant strings with Rect.Empty passed as the
        /// fallback; AdaptStageParameterOnSlideType copies the 1x3 or 2x3 string into
        /// SwLimitCurrent depending on the tray.
        /// </summary>
        public Rect SwLimit1X3
        {
            get { return PropertyConverter.GetRectFromString(scanProfileCommonData.SwLimit1X3, Rect.Empty); }
            set { scanProfileCommonData.SwLimit1X3 = PropertyConverter.GetInvariantStringFromRect(value); }
        }

        public Rect SwLimit2X3
        {
            get { return PropertyConverter.GetRectFromString(scanProfileCommonData.SwLimit2X3, Rect.Empty); }
            set { scanProfileCommonData.SwLimit2X3 = PropertyConverter.GetInvariantStringFromRect(value); }
        }

        public Rect SwLimitCurrent
        {
            get { return PropertyConverter.GetRectFromString(scanProfileCommonData.SwLimitCurrent, Rect.Empty); }
            set { scanProfileCommonData.SwLimitCurrent = PropertyConverter.GetInvariantStringFromRect(value); }
        }

        /// <summary>
        /// The value is compared with the enum member's ToString text, so it only counts as the
        /// barcode orientation when it matches that name exactly, case included.
        /// </summary>
        public string UseLabelImageOrientation
        {
            get { return scanProfileCommonData.UseLabelImageOrientation; }
            set
            {
                scanProfileCommonData.UseLabelImageOrientation = value;
                OnPropertyChanged("UseLabelImageOrientation");
                // Choosing the barcode-based orientation switches barcode recognition on.
                // IsBarcodeRecognitionActive does the reverse when switched off, and the two
                // setters cannot call each other in a loop, because each only assigns a value that
                // fails the other's condition.
                if (scanProfileCommonData.UseLabelImageOrientation.Equals(LabelImageOrientation.UseBarcodeOrientation.ToString()))
                {
                    IsBarcodeRecognitionActive = true;
                }
            }
        }

        /// <summary>
        /// Derived flag with no storage of its own; both recognition setters raise its notification
        /// so bound views refresh it.
        /// </summary>
        public bool IsRecognitionActive
        {
            get { return IsBarcodeRecognitionActive || IsOCRActive; }
        }

        public bool IsBarcodeRecognitionActive
        {
            get { return scanProfileCommonData.IsBarcodeRecognitionActive; }
            set
            {
                scanProfileCommonData.IsBarcodeRecognitionActive = value;
                OnPropertyChanged("IsBarcodeRecognitionActive");
                OnPropertyChanged("IsRecognitionActive");
                // Turning barcode recognition off while the orientation depends on barcodes falls
                // back to the original orientation: false with UseBarcodeOrientation selected
                // leaves Original.
                if (!scanProfileCommonData.IsBarcodeRecognitionActive && scanProfileCommonData.UseLabelImageOrientation.Equals(LabelImageOrientation.UseBarcodeOrientation.ToString()))
                {
                    UseLabelImageOrientation = LabelImageOrientation.Original.ToString();
                }
            }
        }

        public bool Barcode_OrientationBottom2Top
        {
            get { return scanProfileCommonData.Barcode_OrientationBottom2Top; }
            set
            {
                scanProfileCommonData.Barcode_OrientationBottom2Top = value;
                OnPropertyChanged("Barcode_OrientationBottom2Top");
            }
        }

        public bool Barcode_OrientationRight2Left
        {
            get { return scanProfileCommonData.Barcode_OrientationRight2Left; }
            set
            {
                scanProfileCommonData.Barcode_OrientationRight2Left = value;
                OnPropertyChanged("Barcode_OrientationRight2Left");
            }
        }

        public bool Barcode_OrientationLeft2Right
        {
            get { return scanProfileCommonData.Barcode_OrientationLeft2Right; }
            set
            {
                scanProfileCommonData.Barcode_OrientationLeft2Right = value;
                OnPropertyChanged("Barcode_OrientationLeft2Right");
            }
        }

        public bool Barcode_OrientationTop2Bottom
        {
            get { return scanProfileCommonData.Barcode_OrientationTop2Bottom; }
            set
            {
                scanProfileCommonData.Barcode_OrientationTop2Bottom = value;
                OnPropertyChanged("Barcode_OrientationTop2Bottom");
            }
        }

        /// <summary>
        /// Passed unchanged to the reader's BarcodesToRead property by
        /// ConfigureBarcodeReaderFromProfileData; no range check is made here.
        /// </summary>
        public int BarcodeSettings_ExpectedBarcodesCount
        {
            get { return scanProfileCommonData.BarcodeSettings_ExpectedBarcodesCount; }
            set
            {
                scanProfileCommonData.BarcodeSettings_ExpectedBarcodesCount = value;
                OnPropertyChanged("BarcodeSettings_ExpectedBarcodesCount");
            }
        }

        public BarcodeRecognitionThresholdMode BarcodeSettings_ThresholdMode
        {
            get { return scanProfileCommonData.BarcodeSettings_ThresholdMode; }
            set
            {
                scanProfileCommonData.BarcodeSettings_ThresholdMode = value;
                OnPropertyChanged("BarcodeSettings_ThresholdMode");
            }
        }

        public QuietZoneSizeEnum BarcodeSettings_QuietZoneSize
        {
            get { return scanProfileCommonData.BarcodeSettings_QuietZoneSize; }
            set
            {
                scanProfileCommonData.BarcodeSettings_QuietZoneSize = value;
                OnPropertyChanged("BarcodeSettings_QuietZoneSize");
            }
        }

        /// <summary>
        /// Threshold level, count and step are stored as given and forwarded one-to-one to the
        /// reader properties Threshold, ThresholdCount and ThresholdStep.
        /// </summary>
        public int BarcodeSettings_ThresholdLevel
        {
            get { return scanProfileCommonData.BarcodeSettings_ThresholdLevel; }
            set
            {
                scanProfileCommonData.BarcodeSettings_ThresholdLevel = value;
                OnPropertyChanged("BarcodeSettings_ThresholdLevel");
            }
        }

        public int BarcodeSettings_ThresholdCount
        {
            get { return scanProfileCommonData.BarcodeSettings_ThresholdCount; }
            set
            {
                scanProfileCommonData.BarcodeSettings_ThresholdCount = value;
                OnPropertyChanged("BarcodeSettings_ThresholdCount");
            }
        }

        public int BarcodeSettings_ThresholdStep
        {
            get { return scanProfileCommonData.BarcodeSettings_ThresholdStep; }
            set
            {
                scanProfileCommonData.BarcodeSettings_ThresholdStep = value;
                OnPropertyChanged("BarcodeSettings_ThresholdStep");
            }
        }

        /// <summary>
        /// Preprocessing flags reach the barcode reader as the integers 1 or 0 through reflection
        /// in ConfigureBarcodeReaderFromProfileData.
        /// </summary>
        public bool BarcodePreprocessing_Invert
        {
            get { return scanProfileCommonData.BarcodePreprocessing_Invert; }
            set
            {
                scanProfileCommonData.BarcodePreprocessing_Invert = value;
                OnPropertyChanged("BarcodePreprocessing_Invert");
            }
        }

        public bool BarcodePreprocessing_Despeckle
        {
            get { return scanProfileCommonData.BarcodePreprocessing_Despeckle; }
            set
            {
                scanProfileCommonData.BarcodePreprocessing_Despeckle = value;
                OnPropertyChanged("BarcodePreprocessing_Despeckle");
            }
        }

        public bool BarcodePreprocessing_Dilate
        {
            get { return scanProfileCommonData.BarcodePreprocessing_Dilate; }
            set
            {
                scanProfileCommonData.BarcodePreprocessing_Dilate = value;
                OnPropertyChanged("BarcodePreprocessing_Dilate");
            }
        }

        public bool BarcodePreprocessing_Erode
        {
            get { return scanProfileCommonData.BarcodePreprocessing_Erode; }
            set
            {
                scanProfileCommonData.BarcodePreprocessing_Erode = value;
                OnPropertyChanged("BarcodePreprocessing_Erode");
            }
        }

        public bool BarcodePreprocessing_Sharp
        {
            get { return scanProfileCommonData.BarcodePreprocessing_Sharp; }
            set
            {
                scanProfileCommonData.BarcodePreprocessing_Sharp = value;
                OnPropertyChanged("BarcodePreprocessing_Sharp");
            }
        }

        /// <summary>
        /// Also announces IsRecognitionActive, because that flag is the OR of barcode and OCR
        /// activity.
        /// </summary>
        public bool IsOCRActive
        {
            get { return scanProfileCommonData.IsOCRActive; }
            set
            {
                scanProfileCommonData.IsOCRActive = value;
                OnPropertyChanged("IsOCRActive");
                OnPropertyChanged("IsRecognitionActive");
            }
        }

        /// <summary>
        /// Both lamp intensities are plain pass-throughs with no notification and no range check.
        /// </summary>
        public double LabelLampIntensity
        {
            get { return scanProfileCommonData.LabelLampIntensity; }
            set { scanProfileCommonData.LabelLampIntensity = value; }
        }

        public double PreviewLampIntensity
        {
            get { return scanProfileCommonData.PreviewLampIntensity; }
            set { scanProfileCommonData.PreviewLampIntensity = value; }
        }

        #endregion common data properties

        #region tissue detection properties

        /// <summary>
        /// Changing the mode recomputes the prescan-preview flag and, for any automatic mode,
        /// replaces a GeneratedGrid method with ThresholdBased, so GeneratedGrid survives only
        /// together with Manually. Example: switching from Manually to an automatic mode while
        /// GeneratedGrid is chosen also switches the method.
        /// </summary>
        public TissueDetectionModes TissueDetectionMode
        {
            get { return scanProfileCommonData.TissueDetectionMode; }
            set
            {
                scanProfileCommonData.TissueDetectionMode = value;
                // Recomputed here before the method may change below; the TissueDetectionMethod
                // setter then recomputes it again with the new method.
                UpdateMakePrescanPreview();
                if (scanProfileCommonData.TissueDetectionMode != TissueDetectionModes.Manually && TissueDetectionMethod == TissueDetectionMethods.GeneratedGrid)
                {
                    TissueDetectionMethod = TissueDetectionMethods.ThresholdBased;
                }
                OnPropertyChanged("TissueDetectionMode");
                OnPropertyChanged("UseAutomaticTissueDetection");
            }
        }

        /// <summary>
        /// Relies on enum order: every mode declared before Manually counts as automatic, while
        /// Manually and anything after it do not. UpdateMakePrescanPreview uses the same
        /// comparison.
        /// </summary>
        public bool UseAutomaticTissueDetection
        {
            get { return TissueDetectionMode < TissueDetectionModes.Manually; }
        }

        /// <summary>
        /// Also recomputes the prescan-preview flag, since MarkerRecognition turns the preview off
        /// in fluorescence mode.
        /// </summary>
        public TissueDetectionMethods TissueDetectionMethod
        {
            get { return scanProfileCommonData.TissueDetectionMethod; }
            set
            {
                scanProfileCommonData.TissueDetectionMethod = value;
                UpdateMakePrescanPreview();
                OnPropertyChanged("TissueDetectionMethod");
                OnPropertyChanged("IsMarkerRecognition");
            }
        }

        /// <summary>
        /// The None base also turns the fluorescence preview off, so this setter recomputes it as
        /// well.
        /// </summary>
        public TDFluoThresholdBase TdFluoThresholdBasedBase
        {
            get { return scanProfileCommonData.TdFluoThresholdBasedBase; }
            set
            {
                scanProfileCommonData.TdFluoThresholdBasedBase = value;
                UpdateMakePrescanPreview();
                OnPropertyChanged("TdFluoThresholdBasedBase");
                OnPropertyChanged("IsMarkerRecognition");
            }
        }

        /// <summary>
        /// Replaces the whole settings object and announces every property that reads from it, so
        /// views refresh all tissue-detection fields at once; no IsModified flag is set here.
        /// </summary>
        public PreScanSetting TissueDetectionSettings
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings; }
            set
            {
                this.ScanProfileCommonData.TissueDetectionSettings = value;
                OnPropertyChanged("MinGreyLevelGlass");
                OnPropertyChanged("Version");
                OnPropertyChanged("MaxGreyLevelBlack");
                OnPropertyChanged("MaxGreyLevelGlass");
                OnPropertyChanged("BorderRight");
                OnPropertyChanged("BorderTop");
                OnPropertyChanged("BorderLeft");
                OnPropertyChanged("BorderBottom");
                OnPropertyChanged("MaxElongation");
                OnPropertyChanged("MinRegionSize");
                OnPropertyChanged("OverThePeakFactor");
                OnPropertyChanged("AirBorderDilate");
                OnPropertyChanged("TissueRegionDilation");
                OnPropertyChanged("HighLevelSample");
                OnPropertyChanged("AutomaticHighLevelSample");
                OnPropertyChanged("SpecimenHighValue");
            }
        }

        /// <summary>
        /// The tissue-detection setters below write into whatever settings object the
        /// TissueDetectionSettings setter last installed. Most of them mark it IsModified, and only
        /// on a real change.
        /// </summary>
        public int MaxGreyLevelBlack
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.MaxGreyLevelBlack; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.MaxGreyLevelBlack != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.MaxGreyLevelBlack = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("MaxGreyLevelBlack");
                }
            }
        }

        public int MaxGreyLevelGlass
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.MaxGreyLevelGlass; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.MaxGreyLevelGlass != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.MaxGreyLevelGlass = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("MaxGreyLevelGlass");
                }
            }
        }

        /// <summary>
        /// Also announces SpecimenHighValue, which returns this value while
        /// AutomaticHighLevelSample is off.
        /// </summary>
        public int MinGreyLevelGlass
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.MinGreyLevelGlass; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.MinGreyLevelGlass != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.MinGreyLevelGlass = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("MinGreyLevelGlass");
                    OnPropertyChanged("SpecimenHighValue");
                }
            }
        }

        /// <summary>
        /// Announces only SpecimenHighValue, which returns this value while automatic mode is on;
        /// unlike its neighbours, this setter leaves IsModified unchanged.
        /// </summary>
        public int HighLevelSample
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.HighLevelSample; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.HighLevelSample != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.HighLevelSample = value;
                    OnPropertyChanged("SpecimenHighValue");
                }
            }
        }

        /// <summary>
        /// One editable value that routes to one of two stored fields: with
        /// AutomaticHighLevelSample on it reads and writes HighLevelSample, otherwise
        /// MinGreyLevelGlass. Example: with automatic off, assigning 200 stores MinGreyLevelGlass =
        /// 200, marks the settings modified and raises this notification twice, once from
        /// MinGreyLevelGlass and once here.
        /// </summary>
        public int SpecimenHighValue
        {
            get
            {
                if (!AutomaticHighLevelSample)
                {
                    return MinGreyLevelGlass;
                }
                return HighLevelSample;
            }
            set
            {
                if (AutomaticHighLevelSample)
                {
                    HighLevelSample = value;
                }
                else
                {
                    MinGreyLevelGlass = value;
                }
                OnPropertyChanged("SpecimenHighValue");
            }
        }

        /// <summary>
        /// Switching it changes which field SpecimenHighValue shows, so that notification is raised
        /// too.
        /// </summary>
        public bool AutomaticHighLevelSample
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.AutomaticHighLevelSample; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.AutomaticHighLevelSample != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.AutomaticHighLevelSample = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("AutomaticHighLevelSample");
                    OnPropertyChanged("SpecimenHighValue");
                }
            }
        }

        public PipetteMode CurrentPipetteMode
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.CurrentPipetteMode; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.CurrentPipetteMode != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.CurrentPipetteMode = value;
                    OnPropertyChanged("CurrentPipetteMode");
                }
            }
        }

        /// <summary>
        /// Border values are stored as given; nothing here keeps them non-negative or within the
        /// image.
        /// </summary>
        public int BorderRight
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.BorderRight; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.BorderRight != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.BorderRight = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("BorderRight");
                }
            }
        }

        public int BorderTop
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.BorderTop; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.BorderTop != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.BorderTop = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("BorderTop");
                }
            }
        }

        public int BorderLeft
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.BorderLeft; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.BorderLeft != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.BorderLeft = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("BorderLeft");
                }
            }
        }

        public int BorderBottom
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.BorderBottom; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.BorderBottom != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.BorderBottom = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("BorderBottom");
                }
            }
        }

        /// <summary>
        /// Doubles are compared with exact equality, so any difference, however small, counts as a
        /// change and marks the settings modified.
        /// </summary>
        public double MaxElongation
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.MaxElongation; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.MaxElongation != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.MaxElongation = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("MaxElongation");
                }
            }
        }

        public double MinRegionSize
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.MinRegionSize; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.MinRegionSize != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.MinRegionSize = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("MinRegionSize");
                }
            }
        }

        public double OverThePeakFactor
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.OverThePeakFactor; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.OverThePeakFactor != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.OverThePeakFactor = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("OverThePeakFactor");
                }
            }
        }

        public int AirBorderDilate
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.AirBorderDilate; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.AirBorderDilate != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.AirBorderDilate = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("AirBorderDilate");
                }
            }
        }

        public int TissueRegionDilation
        {
            get { return this.ScanProfileCommonData.TissueDetectionSettings.TissueRegionDilation; }
            set
            {
                if (this.ScanProfileCommonData.TissueDetectionSettings.TissueRegionDilation != value)
                {
                    this.ScanProfileCommonData.TissueDetectionSettings.TissueRegionDilation = value;
                    this.ScanProfileCommonData.TissueDetectionSettings.IsModified = true;
                    OnPropertyChanged("TissueRegionDilation");
                }
            }
        }

        #endregion tissue detection properties

        #region naming and experiments

        public NamingConvention NamingMethod
        {
            get { return namingMethod; }
            set
            {
                namingMethod = value;
                OnPropertyChanged("NamingMethod");
            }
        }

        /// <summary>
        /// Unlike NamingMethod, this setter raises no change notification.
        /// </summary>
        public string NamingPattern
        {
            get { return namingPattern; }
            set { namingPattern = value; }
        }

        /// <summary>
        /// Exposes the live shared-settings object; edits made through it bypass the setters above,
        /// so no notifications or dependent updates happen.
        /// </summary>
        public ScanProfileCommonData ScanProfileCommonData
        {
            get { return scanProfileCommonData; }
        }

        /// <summary>
        /// None of the experiment setters rebuilds processing graphs; that only happens through
        /// EnableScanProcessingGraph.
        /// </summary>
        public HardwareExperiment PreScanExperiment
        {
            get { return preScanExperiment; }
            internal set { preScanExperiment = value; }
        }

        public HardwareExperiment FocusMapExperiment
        {
            get { return focusMapExperiment; }
            set { focusMapExperiment = value; }
        }

        public HardwareExperiment FocusMapFineExperiment
        {
            get { return focusMapFineExperiment; }
            set { focusMapFineExperiment = value; }
        }

        public HardwareExperiment ScanExperiment
        {
            get { return scanExperiment; }
            internal set { scanExperiment = value; }
        }

        /// <summary>
        /// Maps the enum onto the four fields; ScanTL names the scan experiment whether it came
        /// from the TL or the RL template. Any other value returns null, which most callers below
        /// check for.
        /// </summary>
        public HardwareExperiment GetExperiment(ScanExperiments experiment)
        {
            switch (experiment)
            {
                case ScanExperiments.PreScan:
                    return PreScanExperiment;
                case ScanExperiments.FocusMap:
                    return FocusMapExperiment;
                case ScanExperiments.FocusMapFine:
                    return FocusMapFineExperiment;
                case ScanExperiments.ScanTL:
                    return ScanExperiment;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Picks the RL template in fluorescence mode and the TL template otherwise, then gives
        /// every acquisition block of the new experiment a scan processing graph. A missing
        /// template leaves the previous scan experiment in place, and load errors are only logged.
        /// </summary>
        public void InitializeScanExperimentFromTemplate()
        {
            try
            {
                string templateFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates), ScanProfileCollection.TemplateSubFolder);
                string templateFile = string.Empty;
                if (IsFluorescense)
                {
                    templateFile = Path.Combine(templateFolder, "PolluxRLTemplate.czspt");
                }
                else
                {
                    templateFile = Path.Combine(templateFolder, "PolluxTLTemplate.czspt");
                }

                if (File.Exists(templateFile))
                {
                    scanExperiment = new HardwareExperiment();
                    XPersistableExtensions.LoadFromXmlFile(scanExperiment, templateFile);
                    EnableScanProcessingGraph(scanExperiment, ScanExperiments.ScanTL, false);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("InitializeScanExperimentFromTemplate(): Could not create the Scan template. Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Copies tiling and focus-surface settings from the experiment's stored sample holder into
        /// the caller's holder and leaves its regions alone. When several acquisition blocks have
        /// regions setups, the last one visited wins. Errors are logged, never thrown.
        /// </summary>
        public void InitSampleHolderFromExp(SampleHolder sampleHolder, ScanExperiments experiment)
        {
            try
            {
                if (GetExperiment(experiment) != null)
                {
                    foreach (ExperimentBlockBase block in GetExperiment(experiment).ExperimentBlocks)
                    {
                        AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                        if (acquisitionBlock == null)
                        {
                            continue;
                        }

                        RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                        if (regionsSetup != null)
                        {
                            SampleHolder templateHolder = regionsSetup.SampleHolder;
                            // Contour covering is forced whatever the template's own value is.
                            sampleHolder.TileRegionCoveringMode = TilesCoveringMode.Contour;
                            sampleHolder.ScanMode = templateHolder.ScanMode;
                            sampleHolder.Overlap = templateHolder.Overlap;
                            sampleHolder.LocalInterpolationExpansionDegree = templateHolder.LocalInterpolationExpansionDegree;
                            sampleHolder.GlobalInterpolationExpansionDegree = templateHolder.GlobalInterpolationExpansionDegree;
                            sampleHolder.FocusSurfaceOutlierExpansionDegree = templateHolder.FocusSurfaceOutlierExpansionDegree;
                            sampleHolder.FocusSurfaceOutlierThresholdSigma = templateHolder.FocusSurfaceOutlierThresholdSigma;
                            sampleHolder.TileRegionAllowedScanArea = templateHolder.TileRegionAllowedScanArea;
                            // Optimized travel is switched off only for the scan experiment;
                            // prescan and both focus maps get true.
                            sampleHolder.IsOptimizedTravelMovement = experiment != ScanExperiments.ScanTL;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("InitSampleHolderFromExp(): Exception: {0}", ex);
            }
        }

        /// <summary>
        /// Loads the caller's holder into each regions setup of the experiment and sets a tile size
        /// computed from the selected camera and the objective magnification. The result says
        /// whether there is anything to acquire: for prescan and scan it is always true, while for
        /// the focus maps it becomes true only if at least one region keeps support points.
        /// </summary>
        public bool UpdateScanSampleHolder(SampleHolder sampleHolder, ScanExperiments experiment)
        {
            // Focus maps start false and need a region with support points to become true; every
            // other experiment starts true and stays true.
            bool hasRegions = !(experiment == ScanExperiments.FocusMap || experiment == ScanExperiments.FocusMapFine);
            try
            {
                if (GetExperiment(experiment) != null)
                {
                    Camera camera = DeviceManager.Instance.FindDevice(GetSelectedCamera(experiment)) as Camera;
                    ObjectiveChanger objectiveChanger = DeviceManager.Instance.FindDevice(DeviceComponentIds.ObjectiveChanger) as ObjectiveChanger;
                    string objectivePosition = GetSelectedObjective(experiment);
                    // The position text is converted with Convert.ToInt32, so an empty or
                    // non-numeric value from GetSelectedObjective throws and ends in the catch
                    // below.
                    ObjectiveConfiguration objective = objectiveChanger.GetChangerItemByPosition(Convert.ToInt32(objectivePosition)) as ObjectiveConfiguration;
                    double magnification = objective.Magnification;

                    ParameterCollectionGroup calibrationKey = new ParameterCollectionGroup();
                    ParameterCollection objectiveParameters = new ParameterCollection(objectiveChanger.ComponentId);
                    objectiveParameters.Add(new Parameter("PositionName", objective.UniqueName));
                    calibrationKey.Add(objectiveParameters);
                    // The calibration key holds only the objective changer's PositionName. A
                    // calibrated TotalMagnification greater than zero replaces the nominal value:
                    // nominal 20 and calibrated 20.4 gives tiles sized for 20.4.
                    ScalingCalibration scalingCalibration = CalibrationManager.Instance.GetCalibrationFor<ScalingCalibration>(calibrationKey, true, false, null, null, null);
                    if (scalingCalibration != null && scalingCalibration.TotalMagnification > 0d)
                    {
                        magnification = scalingCalibration.TotalMagnification;
                    }

                    foreach (ExperimentBlockBase block in GetExperiment(experiment).ExperimentBlocks)
                    {
                        AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                        if (acquisitionBlock == null)
                        {
                            continue;
                        }

                        RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                        if (regionsSetup != null)
                        {
                            // The tile dimension is then set on the holder the regions setup
                            // exposes after taking over the caller's holder.
                            regionsSetup.LoadSampleHolder(sampleHolder);
                            TileDimension tileDimension = FocusPointCalculator.GetTileDimension(camera, magnification);
                            regionsSetup.SampleHolder.TileDimension = tileDimension;
                            log.DebugFormat("UpdateScanSampleHolder(): TileDimension: {0}, {1} Magnitude: {2}", tileDimension.Width, tileDimension.Height, magnification);
                        }

                        if (experiment == ScanExperiments.FocusMap || experiment == ScanExperiments.FocusMapFine)
                        {
                            // Walks backwards so RemoveAt never shifts a region that has not been
                            // checked yet. With three regions where only index 1 has no support
                            // points, indexes 2, 1 and 0 are visited and only index 1 is removed.
                            for (int index = regionsSetup.SampleHolder.TileRegions.Count - 1; index >= 0; index--)
                            {
                                TileRegion tileRegion = regionsSetup.SampleHolder.TileRegions[index];
                                if (tileRegion.SupportPoints.Count > 0)
                                {
                                    hasRegions = true;
                                }
                                else
                                {
                                    regionsSetup.SampleHolder.TileRegions.RemoveAt(index);
                                    log.WarnFormat("UpdateScanSampleHolder(): Region with index {0} removed because no SupportPoints available!", index);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("UpdateScanSampleHolder(): Exception: {0}", ex);
            }

            // The dump runs outside the try block, so a failure while writing the debug files
            // reaches the caller.
            if (Debug)
            {
                string debugFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserLog);
                XPersistableExtensions.SaveToXmlFile(GetExperiment(experiment), "HardwareExperiment", Path.Combine(debugFolder, experiment.ToString() + ".czexp"));
                XPersistableExtensions.SaveToXmlFile(GetExperiment(ScanExperiments.PreScan), "HardwareExperiment", Path.Combine(debugFolder, ScanExperiments.PreScan.ToString() + ".czexp"));
            }

            return hasRegions;
        }

        /// <summary>
        /// Reads the Frame parameter of the selected imaging device from the last prescan block,
        /// but only when the prescan experiment has one or two blocks. Example: two blocks read
        /// index 1, while three blocks give Rect.Empty, as do a missing setup or a missing
        /// parameter.
        /// </summary>
        public Rect GetPrescanFrame()
        {
            Rect frame = Rect.Empty;
            int lastBlockIndex = preScanExperiment.ExperimentBlocks.Count - 1;
            if (lastBlockIndex == 0 || lastBlockIndex == 1)
            {
                AcquisitionBlock acquisitionBlock = preScanExperiment.ExperimentBlocks[lastBlockIndex] as AcquisitionBlock;
                if (acquisitionBlock != null)
                {
                    AcquisitionModeSetup modeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                    if (modeSetup != null)
                    {
                        Parameter frameParameter = modeSetup.DetectorsParameterGroup.Find(modeSetup.SelectedImagingDevice, "Frame");
                        if (frameParameter != null)
                        {
                            frame = PropertyConverter.GetRectFromString(frameParameter.Value, Rect.Empty);
                        }
                    }
                }
            }

            return frame;
        }

        /// <summary>
        /// Looks only at the first experiment block and at the first AcquisitionModeSetup among its
        /// helper setups. Returns null when the experiment is missing or has no such setup; if the
        /// first block is not an acquisition block, the resulting exception is logged and null is
        /// returned as well.
        /// </summary>
        public ComponentId GetSelectedCamera(ScanExperiments experiment)
        {
            ComponentId camera = null;
            try
            {
                if (GetExperiment(experiment) != null)
                {
                    AcquisitionBlock acquisitionBlock = GetExperiment(experiment).ExperimentBlocks[0] as AcquisitionBlock;
                    AcquisitionModeSetup modeSetup = null;
                    foreach (HelperSetup helperSetup in acquisitionBlock.HelperSetups)
                    {
                        if (helperSetup is AcquisitionModeSetup)
                        {
                            modeSetup = helperSetup as AcquisitionModeSetup;
                            log.Debug("GetSelectedCamera(): AcquisitionModeSetup found");
                            break;
                        }
                    }

                    if (modeSetup != null)
                    {
                        camera = modeSetup.SelectedImagingDevice;
                        log.DebugFormat("GetSelectedCamera(): Camera found: {0}", camera.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("GetSelectedCamera(): Exception: {0}", ex);
            }

            return camera;
        }

        /// <summary>
        /// Pushes the experiment's stored detector parameters for the selected imaging device into
        /// that camera, with automatic trigger control forced off, and connects the camera first if
        /// needed. Returns false when the block, mode setup or camera is missing or when any step
        /// throws. RemoveWizardParameters strips the trigger parameter from all experiments again.
        /// </summary>
        public bool ApplyExperimentCameraParameters(ScanExperiments experiment)
        {
            try
            {
                AcquisitionBlock acquisitionBlock = GetExperiment(experiment).ExperimentBlocks[0] as AcquisitionBlock;
                if (acquisitionBlock == null)
                {
                    return false;
                }

                AcquisitionModeSetup modeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                if (modeSetup == null)
                {
                    return false;
                }

                ParameterCollection cameraParameters = modeSetup.DetectorsParameterGroup.Find(modeSetup.SelectedImagingDevice);
                Camera camera = DeviceManager.Instance.FindDevice(modeSetup.SelectedImagingDevice) as Camera;
                if (camera == null)
                {
                    return false;
                }

                // Set when present and added when absent, so the merged group always carries an
                // explicit false.
                Parameter triggerControl = cameraParameters.Find("AutomaticTriggerControl");
                if (triggerControl != null)
                {
                    triggerControl.SetValue(false);
                }
                else
                {
                    triggerControl = new Parameter("AutomaticTriggerControl", false);
                    cameraParameters.Add(triggerControl);
                }

                camera.TargetParameterGroup.Merge(cameraParameters);
                if (!camera.IsConnected)
                {
                    camera.Connect();
                }

                camera.ApplyAll();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ApplyExperimentCameraParameters(): Exception {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counterpart of ApplyExperimentCameraParameters with the same lookups and apply steps,
        /// but it turns automatic trigger control back on and sets Trigger to false, adding either
        /// parameter when absent. It returns false under the same conditions.
        /// </summary>
        public bool ResetCameraTriggerParameters(ScanExperiments experiment)
        {
            try
            {
                AcquisitionBlock acquisitionBlock = GetExperiment(experiment).ExperimentBlocks[0] as AcquisitionBlock;
                if (acquisitionBlock == null)
                {
                    return false;
                }

                AcquisitionModeSetup modeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                if (modeSetup == null)
                {
                    return false;
                }

                ParameterCollection cameraParameters = modeSetup.DetectorsParameterGroup.Find(modeSetup.SelectedImagingDevice);
                Camera camera = DeviceManager.Instance.FindDevice(modeSetup.SelectedImagingDevice) as Camera;
                if (camera == null)
                {
                    return false;
                }

                Parameter parameter = cameraParameters.Find("AutomaticTriggerControl");
                if (parameter != null)
                {
                    parameter.SetValue(true);
                }
                else
                {
                    parameter = new Parameter("AutomaticTriggerControl", true);
                    cameraParameters.Add(parameter);
                }

                parameter = cameraParameters.Find("Trigger");
                if (parameter != null)
                {
                    parameter.SetValue(false);
                }
                else
                {
                    parameter = new Parameter("Trigger", false);
                    cameraParameters.Add(parameter);
                }

                camera.TargetParameterGroup.Merge(cameraParameters);
                if (!camera.IsConnected)
                {
                    camera.Connect();
                }

                camera.ApplyAll();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ResetCameraTriggerParameters(): Exception: {0}", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads lamp intensity and exposure time for the prescan block at the given index from the
        /// first activated MultiTrackSetup, using its first track and first channel. The ref
        /// arguments change only when that setup exists, and the lamp level only if the track's
        /// before-setting has a TLPrescanLamp entry. There is no exception handling here, so an
        /// index outside the block list throws to the caller.
        /// </summary>
        public bool GetPrescanParameter(ref double lampLevel, ref double exposureTime, int acquisitionBlockIndex)
        {
            bool found = false;
            AcquisitionBlock acquisitionBlock = PreScanExperiment.ExperimentBlocks[acquisitionBlockIndex] as AcquisitionBlock;
            if (acquisitionBlock != null)
            {
                foreach (DimensionSetup dimensionSetup in acquisitionBlock.SubDimensionSetups)
                {
                    if (!dimensionSetup.IsActivated)
                    {
                        continue;
                    }

                    MultiTrackSetup multiTrackSetup = dimensionSetup as MultiTrackSetup;
                    if (multiTrackSetup == null)
                    {
                        continue;
                    }

                    TrackSetup track = multiTrackSetup.Tracks[0];
                    HardwareSetting beforeSetting = PreScanExperiment.HardwareSettingsPool.TryFindItemByName(track.BeforeHardwareSettingName);
                    if (beforeSetting != null)
                    {
                        ParameterCollection lampParameters = beforeSetting.Find(DeviceComponentIds.TLPrescanLamp);
                        if (lampParameters != null)
                        {
                            Parameter intensity = lampParameters.Find("Intensity");
                            // 100 is passed as the conversion fallback for the intensity value.
                            lampLevel = intensity.ToDoubleValue(100d);
                        }
                    }

                    ChannelSetup channel = track.Channels[0];
                    CameraFrameSetup frameSetup = channel.DataGrabberSetup as CameraFrameSetup;
                    exposureTime = frameSetup.ExposureTime;
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the experiment-wide before-setting from the settings pool, not a per-track one,
        /// and calls ShortenThisInstance on that pooled object itself before handing it out.
        /// Returns null when the first block is not an acquisition block or no setting has the
        /// name.
        /// </summary>
        public HardwareSetting GetHardwareBeforeSetting(ScanExperiments experiment)
        {
            AcquisitionBlock acquisitionBlock = GetExperiment(experiment).ExperimentBlocks[0] as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return null;
            }

            HardwareSetting beforeSetting = GetExperiment(experiment).HardwareSettingsPool.TryFindItemByName(GetExperiment(experiment).BeforeHardwareSettingName);
            if (beforeSetting != null)
            {
                beforeSetting.ShortenThisInstance();
            }

            return beforeSetting;
        }

        /// <summary>
        /// Z of the first tile region of the first sample holder found among the experiment's
        /// regions setups. NegativeInfinity marks not found: a missing experiment returns it
        /// directly, and a missing sample holder (First throws) or an empty region list (the index
        /// throws) reach it through the logged exception.
        /// </summary>
        public double GetTileRegionZ(ScanExperiments experiment)
        {
            double z = double.NegativeInfinity;
            try
            {
                if (GetExperiment(experiment) != null)
                {
                    IEnumerable<AcquisitionBlock> acquisitionBlocks = GetExperiment(experiment).ExperimentBlocks.OfType<AcquisitionBlock>();
                    IEnumerable<RegionsSetup> regionsSetups = acquisitionBlocks.SelectMany(block => block.SubDimensionSetups.OfType<RegionsSetup>());
                    IEnumerable<SampleHolder> sampleHolders = regionsSetups.Select(regionsSetup => regionsSetup.SampleHolder).WhereNotNull();
                    TileRegion tileRegion = sampleHolders.First().TileRegions[0];
                    if (tileRegion != null)
                    {
                        z = tileRegion.Z;
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("GetTileRegionZ(): Exception: {0}", ex);
            }

            return z;
        }

        /// <summary>
        /// Only brightfield profiles are read; in fluorescence mode the method returns false and
        /// leaves all ref values untouched. An active line-scan setup takes precedence and uses
        /// trigger channel Chan2; otherwise an active focus-map setup supplies the intensity and
        /// switches to Chan4.
        /// </summary>
        public bool GetLineScanLightSettings(ref int flashIntensity, ref double flashDuration, ref int flashDelay)
        {
            bool found = false;
            if (!IsFluorescense)
            {
                AcquisitionBlock acquisitionBlock = ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                LineScanSetup lineScanSetup = acquisitionBlock.GetDimensionSetup(typeof(LineScanSetup)) as LineScanSetup;
                FocusMapSetup focusMapSetup = acquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                string channelName = "Chan2";
                if (lineScanSetup != null && lineScanSetup.IsActivated)
                {
                    flashIntensity = (int)lineScanSetup.TlFlashIntensity;
                    found = true;
                }
                else if (focusMapSetup != null && focusMapSetup.IsActivated)
                {
                    flashIntensity = (int)focusMapSetup.TlFlashIntensity;
                    found = true;
                    channelName = "Chan4";
                }

                // The trigger-card lookup runs even when neither setup is active, so duration and
                // delay can be written while the method still returns false.
                HardwareSetting beforeSetting = ScanExperiment.HardwareSettingsPool.TryFindItemByName(ScanExperiment.BeforeHardwareSettingName);
                if (beforeSetting != null)
                {
                    ParameterCollection triggerCardParameters = beforeSetting.Find(DeviceComponentIds.TriggerCard);
                    if (triggerCardParameters != null)
                    {
                        Parameter channelParameter = triggerCardParameters.Find(channelName);
                        if (channelParameter != null)
                        {
                            IXStorage channelStorage = XStorage.Parse(channelParameter.Value);
                            if (channelStorage != null)
                            {
                                flashDuration = channelStorage.GetElementValue("PulseDuration", 5d);
                                // The stored pulse duration is divided by 1000, so the fallback 5
                                // comes back as 0.005; the delay is returned as stored, with 10 as
                                // its fallback.
                                flashDuration = flashDuration / 1000d;
                                flashDelay = channelStorage.GetElementValue("PulseDelay", 10);
                            }
                            else
                            {
                                log.Error("GetLineScanLightSettings(): Cannot parse inner xml!");
                                found = false;
                            }
                        }
                        else
                        {
                            log.ErrorFormat("GetLineScanLightSettings(): No {0} configuration found!", channelName);
                            found = false;
                        }
                    }
                    else
                    {
                        log.Error("GetLineScanLightSettings(): No trigger card configuration found!");
                        found = false;
                    }
                }
                else
                {
                    log.Error("GetLineScanLightSettings(): No HardwareBefore setting found!");
                    found = false;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the objective changer's Position value from the experiment's before-setting as
        /// raw text. It is an empty string when the experiment or its objective entry is missing; a
        /// missing before-setting or Position parameter throws inside the try and also ends with
        /// the empty string.
        /// </summary>
        public string GetSelectedObjective(ScanExperiments experiment)
        {
            string position = "";
            try
            {
                HardwareExperiment hardwareExperiment = GetExperiment(experiment);
                if (hardwareExperiment != null)
                {
                    HardwareSetting beforeSetting = GetExperiment(experiment).HardwareSettingsPool.TryFindItemByName(hardwareExperiment.BeforeHardwareSettingName);
                    ParameterCollection objectiveParameters = beforeSetting.Find(DeviceComponentIds.ObjectiveChanger);
                    if (objectiveParameters != null)
                    {
                        Parameter positionParameter = objectiveParameters.Find("Position");
                        position = positionParameter.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("GetSelectedObjective(): Exception: {0}", ex);
            }

            return position;
        }

        /// <summary>
        /// Same lookup as GetSelectedObjective but converted to an integer, with -1 meaning not
        /// found or not convertible.
        /// </summary>
        public int GetSelectedObjectivePosition(ScanExperiments experiment)
        {
            int position = -1;
            try
            {
                HardwareExperiment hardwareExperiment = GetExperiment(experiment);
                if (hardwareExperiment != null)
                {
                    HardwareSetting beforeSetting = GetExperiment(experiment).HardwareSettingsPool.TryFindItemByName(hardwareExperiment.BeforeHardwareSettingName);
                    ParameterCollection objectiveParameters = beforeSetting.Find(DeviceComponentIds.ObjectiveChanger);
                    if (objectiveParameters != null)
                    {
                        Parameter positionParameter = objectiveParameters.Find("Position");
                        if (positionParameter != null)
                        {
                            position = positionParameter.ToInt32Value(-1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("GetSelectedObjective(): Exception: {0}", ex);
            }

            return position;
        }

        /// <summary>
        /// Only FocusMap is handled; any other experiment returns 0. With fewer than two activated
        /// sub-dimension setups the centre comes from the autofocus helper's absolute search range,
        /// otherwise from an activated, non-relative FocusMapSetup; limits 100 and 300 give 200. A
        /// relative range also returns 0, so 0 cannot be told apart from a real centre at 0.
        /// </summary>
        public double GetMiddleOfCoarseRange(ScanExperiments experiment)
        {
            double middle = 0d;
            if (experiment == ScanExperiments.FocusMap)
            {
                HardwareExperiment hardwareExperiment = GetExperiment(experiment);
                if (hardwareExperiment != null)
                {
                    AcquisitionBlock acquisitionBlock = hardwareExperiment.ExperimentBlocks[0] as AcquisitionBlock;
                    int activeSetupCount = 0;
                    foreach (DimensionSetup dimensionSetup in acquisitionBlock.SubDimensionSetups)
                    {
                        if (dimensionSetup != null && dimensionSetup.IsActivated)
                        {
                            activeSetupCount++;
                        }
                    }

                    if (activeSetupCount < 2)
                    {
                        FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                        if (focusSetup != null && focusSetup.SoftwareAutofocusParameters.SearchRangeType == SearchRangeType.Absolute)
                        {
                            middle = (focusSetup.SoftwareAutofocusParameters.LowerLimit + focusSetup.SoftwareAutofocusParameters.UpperLimit) / 2d;
                        }
                    }
                    else
                    {
                        FocusMapSetup focusMapSetup = acquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                        if (focusMapSetup != null && focusMapSetup.IsActivated && !focusMapSetup.IsRelativ)
                        {
                            middle = (focusMapSetup.LowerLimit + focusMapSetup.UpperLimit) / 2d;
                        }
                    }
                }
            }

            return middle;
        }

        /// <summary>
        /// Returns the live holder of the first block's regions setup, so changes made by the
        /// caller modify the experiment; when there is none, a new empty holder is returned instead
        /// of null.
        /// </summary>
        public SampleHolder GetSampleHolderFromExp(ScanExperiments experiment)
        {
            SampleHolder sampleHolder = new SampleHolder();
            try
            {
                if (GetExperiment(experiment) != null)
                {
                    ExperimentBlockBase block = GetExperiment(experiment).ExperimentBlocks[0];
                    AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                    if (acquisitionBlock != null)
                    {
                        RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                        if (regionsSetup != null)
                        {
                            return regionsSetup.SampleHolder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("GetSampleHolderFromExp(): Exception: {0}", ex);
            }

            return sampleHolder;
        }

        /// <summary>
        /// Null when the experiment or its FocusMapSetup is missing; UpdateMakePrescanPreview edits
        /// the returned set in place.
        /// </summary>
        public FocusPointStrategySet GetFocusPointStrategy(ScanExperiments experiment)
        {
            FocusPointStrategySet strategy = null;
            try
            {
                if (GetExperiment(experiment) != null)
                {
                    AcquisitionBlock acquisitionBlock = GetExperiment(experiment).ExperimentBlocks[0] as AcquisitionBlock;
                    FocusMapSetup focusMapSetup = acquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                    if (focusMapSetup != null)
                    {
                        strategy = focusMapSetup.FocusPointStrategy;
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("GetFocusPointStrategy(): Exception: {0}", ex);
            }

            return strategy;
        }

        /// <summary>
        /// Writes the tray's label and preview regions of interest into the Frame parameters of the
        /// prescan blocks. frameIndex counts only blocks that actually have a Frame parameter: the
        /// first gets the label ROI, the second the preview ROI, and later ones are left unchanged.
        /// Both 1x3 tray types share the 1x3 rectangles.
        /// </summary>
        public void AdaptPrescanExperimentOnSlideType(SlideScannerTrayTypes trayType)
        {
            int frameIndex = 0;
            foreach (ExperimentBlockBase block in preScanExperiment.ExperimentBlocks)
            {
                AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                if (acquisitionBlock == null)
                {
                    continue;
                }

                AcquisitionModeSetup modeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                if (modeSetup == null)
                {
                    continue;
                }

                Parameter frameParameter = modeSetup.DetectorsParameterGroup.Find(modeSetup.SelectedImagingDevice, "Frame");
                if (frameParameter == null)
                {
                    continue;
                }

                switch (trayType)
                {
                    case SlideScannerTrayTypes.Tray1x3:
                    case SlideScannerTrayTypes.Tray1x3Extended:
                        if (frameIndex == 0)
                        {
                            frameParameter.Value = scanProfileCommonData.RectLabelROI1x3;
                        }
                        else if (frameIndex == 1)
                        {
                            frameParameter.Value = scanProfileCommonData.RectPreviewROI1x3;
                        }
                        break;
                    case SlideScannerTrayTypes.Tray2x3:
                        if (frameIndex == 0)
                        {
                            frameParameter.Value = scanProfileCommonData.RectLabelROI2x3;
                        }
                        else if (frameIndex == 1)
                        {
                            frameParameter.Value = scanProfileCommonData.RectPreviewROI2x3;
                        }
                        break;
                    default:
                        // An unknown tray leaves the frames unchanged; the counter still advances,
                        // so the error is logged once per block.
                        log.ErrorFormat("AdaptPrescanExperimentOnSlideType(): Wrong tray type found: {0}", trayType.ToString());
                        break;
                }

                frameIndex++;
            }
        }

        /// <summary>
        /// Copies the stored 1x3 or 2x3 limit string into the current limit. Any other tray clears
        /// it through the property setter, which stores the invariant text of Rect.Empty.
        /// </summary>
        public void AdaptStageParameterOnSlideType(SlideScannerTrayTypes trayType)
        {
            switch (trayType)
            {
                case SlideScannerTrayTypes.Tray1x3:
                case SlideScannerTrayTypes.Tray1x3Extended:
                    scanProfileCommonData.SwLimitCurrent = scanProfileCommonData.SwLimit1X3;
                    return;
                case SlideScannerTrayTypes.Tray2x3:
                    scanProfileCommonData.SwLimitCurrent = scanProfileCommonData.SwLimit2X3;
                    return;
                default:
                    SwLimitCurrent = Rect.Empty;
                    return;
            }
        }

        /// <summary>
        /// Builds or clears processing graphs for every acquisition block. A PreScan-typed call
        /// without isPrescan removes the graphs, which is how the focus-map experiment loses its
        /// graph when the preview is off; every other combination rebuilds each graph as
        /// non-continuous.
        /// </summary>
        public void EnableScanProcessingGraph(HardwareExperiment experiment, ScanExperiments experimentType, bool isPrescan = false)
        {
            foreach (ExperimentBlockBase block in experiment.ExperimentBlocks)
            {
                AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                if (acquisitionBlock == null)
                {
                    continue;
                }

                if (experimentType == ScanExperiments.PreScan && !isPrescan)
                {
                    acquisitionBlock.ProcessingGraph = null;
                }
                else
                {
                    EnsureScanProcessingGraph(acquisitionBlock, false, isPrescan, experimentType);
                }
            }
        }

        /// <summary>
        /// Recentres the coarse focus range on the device's working position read from the
        /// calibration file in the template subfolder. The option, read with true as its default,
        /// can turn this off. A missing file raises an exception that the catch below logs, so
        /// callers never see an error.
        /// </summary>
        public void AdaptFromDeviceCalibrationData()
        {
            if (!Options.Instance.GetValue("AdaptNewScanProfilesFromDeviceCalibrationData", true))
            {
                log.Debug("AdaptFromDeviceCalibrationData(): The profile will not be adapted because the option 'AdaptNewScanProfilesFromDeviceCalibrationData' is set to false.");
                return;
            }

            try
            {
                string templateFolder = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ProgramTemplates), ScanProfileCollection.TemplateSubFolder);
                string calibrationFile = Path.Combine(templateFolder, DeviceCalibrationDataFile);
                if (!File.Exists(calibrationFile))
                {
                    throw new FileNotFoundException(string.Format(CultureInfo.InvariantCulture, "The device calibration file could not be found: {0}", calibrationFile));
                }

                DeviceCalibrationData calibrationData = new DeviceCalibrationData();
                XPersistableExtensions.LoadFromXmlFile(calibrationData, calibrationFile);
                if (log.IsDebugEnabled)
                {
                    // The file is parsed a second time only to log its full XML text when debug
                    // logging is enabled.
                    XDocument calibrationDocument = XDocument.Load(calibrationFile);
                    log.DebugFormat("AdaptFromDeviceCalibrationData(): Loaded device calibration data file: {0}\n{1}", calibrationFile, calibrationDocument.ToString());
                }

                if (calibrationData.FocusWorkingPosition.HasValue)
                {
                    // Only the focus working position is used; when it is absent, the profile
                    // stays unchanged.
                    AdaptFocusRangeFromCenterPosition((double)calibrationData.FocusWorkingPosition.Value);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("AdaptFromDeviceCalibrationData(): Exception: {0}", ex);
            }
        }

        #endregion naming and experiments

        #region processing graph

        /// <summary>
        /// Builds a fresh graph from the configuration file for one block, switches its filters
        /// according to the profile and attaches it. Any old graph is dropped first, so the block
        /// ends with no graph if the file cannot be loaded. needsDecoding collects whether any
        /// active filter needs decoded pixels; it starts from JPEG XR compression for non-prescan
        /// graphs and is applied to the decoder last, so the decoder section has to stay after
        /// stitching, pyramid and EDF.
        /// </summary>
        private void EnsureScanProcessingGraph(AcquisitionBlock acquisitionBlock, bool isContinuous, bool forPrescan, ScanExperiments experimentType)
        {
            if (acquisitionBlock == null)
            {
                return;
            }

            if (acquisitionBlock.ProcessingGraph != null)
            {
                acquisitionBlock.ProcessingGraph = null;
            }

            bool needsDecoding = !forPrescan && scanProfileCommonData.PostProcessJpgXR;
            // A null graph ends the method here, and the block keeps the null set above.
            IProcessingGraph processingGraph = GetProcessingGraphFromFile();
            if (processingGraph == null)
            {
                return;
            }

            // stitching
            CompositeDispatchFilterStitching2 stitchingFilter = processingGraph.TryGetFilter<CompositeDispatchFilterStitching2>(null);
            bool stitchOnline = forPrescan
                ? scanProfileCommonData.StitchingModePrescan == StitchingModes.Online
                : scanProfileCommonData.StitchingMode == StitchingModes.Online;
            // Prescan graphs follow the prescan stitching mode and scan graphs the scan stitching
            // mode; only Online turns the stitching filter on.
            if (stitchOnline)
            {
                if (stitchingFilter != null)
                {
                    stitchingFilter.IsActive = true;
                    // IsActive was set to true just before, so online stitching always requests
                    // decoding.
                    needsDecoding = needsDecoding || stitchingFilter.IsActive;
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("EnsureScanProcessingGraph(): Stitching enabled (via CompositeDispatchFilterStitching2)");
                    }

                    ReferencePlane referencePlane = new ReferencePlane();
                    // For fluorescence scans the Z reference is the middle slice of the track's Z
                    // stack; otherwise it is the middle slice of an active focus-map search range.
                    // Integer division picks the middle, so seven slices give index 3 and six
                    // slices give index 3 too.
                    if (experimentType == ScanExperiments.ScanTL && this.ScanProfileCommonData.IsFluorescense)
                    {
                        MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                        ZStackSetup zStackSetup = multiTrackSetup.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
                        if (zStackSetup != null && zStackSetup.IsActivated)
                        {
                            int sliceCount = ZStackCalculations.GetSliceCount(zStackSetup.First, zStackSetup.Last, zStackSetup.Interval);
                            int middleSlice = sliceCount / 2;
                            if (stitchingFilter.ReferencePlane == null)
                            {
                                stitchingFilter.ReferencePlane = new ReferencePlane();
                            }

                            referencePlane.Add(new DimensionPositionCombination(ImageDimension.Z, middleSlice, StitchingMethodHint.NoInformation));
                        }
                    }
                    else
                    {
                        FocusMapSetup focusMapSetup = acquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                        if (focusMapSetup != null && focusMapSetup.IsActivated)
                        {
                            int sliceCount = ZStackCalculations.GetSliceCount(focusMapSetup.LowerLimit, focusMapSetup.UpperLimit, focusMapSetup.StepSize);
                            int middleSlice = sliceCount / 2;
                            if (stitchingFilter.ReferencePlane == null)
                            {
                                stitchingFilter.ReferencePlane = new ReferencePlane();
                            }

                            referencePlane.Add(new DimensionPositionCombination(ImageDimension.Z, middleSlice, StitchingMethodHint.NoInformation));
                        }
                    }

                    // The channel reference is always added, so the plane is never empty and
                    // always replaces the filter's plane below; the hint tells the filter whether
                    // to stitch as fluorescence or brightfield.
                    int referenceChannel = HardwareExperimentFactory.DetermineStitchingReferenceChannelIndex(acquisitionBlock);
                    referencePlane.Add(new DimensionPositionCombination(ImageDimension.C, referenceChannel, IsFluorescense ? StitchingMethodHint.MostlyBlack : StitchingMethodHint.BrightField));
                    if (referencePlane.Count > 0)
                    {
                        stitchingFilter.ReferencePlane = referencePlane;
                    }
                }
                else if (log.IsDebugEnabled)
                {
                    log.Error("EnsureScanProcessingGraph(): Stitching not enabled!");
                }
            }
            else if (log.IsDebugEnabled)
            {
                log.Debug("EnsureScanProcessingGraph(): Stitching disabled");
            }

            // pyramid
            bool buildPyramid = forPrescan
                ? scanProfileCommonData.StitchingModePrescan == StitchingModes.Online
                : scanProfileCommonData.PostProcessPyramid && experimentType == ScanExperiments.ScanTL && this.ScanProfileCommonData.StitchingMode != StitchingModes.Offline;
            // Prescan builds a pyramid whenever prescan stitching is online. A scan graph needs
            // the PostProcessPyramid option, the ScanTL experiment type and a scan stitching mode
            // other than Offline. Even then the filter is only active when the block has an
            // activated tiles setup.
            if (buildPyramid)
            {
                MultiTilePyramidFilter pyramidFilter = processingGraph.TryGetFilter<MultiTilePyramidFilter>(null);
                if (pyramidFilter != null)
                {
                    TilesSetup tilesSetup = acquisitionBlock.GetDimensionSetup(typeof(TilesSetup)) as TilesSetup;
                    pyramidFilter.IsActive = tilesSetup != null && tilesSetup.IsActivated;
                    needsDecoding = needsDecoding || pyramidFilter.IsActive;

                    bool hasDarkBackgroundChannel = false;
                    MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                    if (multiTrackSetup != null)
                    {
                        foreach (TrackSetup track in multiTrackSetup.Tracks.Where(t => t.IsActivated))
                        {
                            foreach (ChannelSetup channel in track.Channels.Where(c => c.IsActivated))
                            {
                                ContrastManagerContrastMethods contrastMethods = channel.SelectedChannelContrastObject.ContrastMethods;
                                // One active channel whose contrast method is neither Brightfield
                                // nor Dic is enough to fill empty pyramid areas with black;
                                // otherwise they are filled with white.
                                if (contrastMethods != ContrastManagerContrastMethods.TransmittedLightBrightfield && contrastMethods != ContrastManagerContrastMethods.TransmittedLightDIC)
                                {
                                    hasDarkBackgroundChannel = true;
                                }
                            }
                        }
                    }

                    pyramidFilter.BackgroundFillMethod = hasDarkBackgroundChannel ? BackgroundFillType.FillBlack : BackgroundFillType.FillWhite;
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("EnsureScanProcessingGraph(): Pyramid enabled");
                    }
                }
                else if (log.IsDebugEnabled)
                {
                    log.Error("EnsureScanProcessingGraph(): Pyramid disabled!");
                }
            }
            else if (log.IsDebugEnabled)
            {
                log.Debug("EnsureScanProcessingGraph(): Pyramid disabled");
            }

            // file sink and compression
            CziFileSinkFilter fileSink = processingGraph.TryGetFilter<CziFileSinkFilter>(null);
            if (fileSink != null)
            {
                // IsUpdateEnabled copies isContinuous, which EnableScanProcessingGraph always
                // passes as false.
                fileSink.IsUpdateEnabled = isContinuous;
                // JPEG XR compression is never used for prescan graphs. When lossy, the quality
                // level comes from the profile's compression rate and is logged with two digits,
                // so 85 prints as 85 % and 5 as 05 %.
                fileSink.IsCompressWithJpegXr = !forPrescan && scanProfileCommonData.PostProcessJpgXR;
                if (fileSink.IsCompressWithJpegXr)
                {
                    fileSink.IsJpegXrLossless = scanProfileCommonData.PostProcessJpgXRLossLessCompression;
                    fileSink.JpegXrQualityLevel = scanProfileCommonData.PostProcessJpgXRLossyCompressionRate;
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("EnsureScanProcessingGraph(): JpgXR {0} ", fileSink.IsCompressWithJpegXr ? "enabled" : "disabled");
                    }

                    if (fileSink.IsCompressWithJpegXr)
                    {
                        string qualityInfo = string.Empty;
                        if (!fileSink.IsJpegXrLossless)
                        {
                            qualityInfo = ", quality level:" + fileSink.JpegXrQualityLevel.ToString("00") + " %";
                        }

                        if (log.IsDebugEnabled)
                        {
                            log.DebugFormat("EnsureScanProcessingGraph(): JpgXR {0} compression {1}", fileSink.IsJpegXrLossless ? "lossless" : "lossy", qualityInfo);
                        }
                    }
                }
            }

            // extended depth of focus
            EdfFilter edfFilter = processingGraph.TryGetFilter<EdfFilter>(null);
            // EDF is never configured for prescan graphs, where it keeps the state stored in the
            // graph file and does not affect decoding.
            if (edfFilter != null && !forPrescan)
            {
                // Expected bounds are collected from every activated dimension setup that reports
                // a range; setups reporting null are skipped.
                IEnumerable<ImageDimensionRange> expectedRanges = acquisitionBlock.GetDimensionSetups()
                    .Where(setup => setup.IsActivated)
                    .Select(setup => setup.GetExpectedRange());
                edfFilter.ExpectedBounds = new SubsetBounds(expectedRanges.WhereNotNull());
                // EDF needs a valid Z range with more than one plane, so one plane or none keeps
                // it off even when requested; otherwise it runs only when both PostProcessEDF and
                // MakeZStack are set.
                if (!edfFilter.ExpectedBounds.ValidZ || edfFilter.ExpectedBounds.SizeZ <= 1)
                {
                    edfFilter.IsActive = false;
                }
                else if (this.ScanProfileCommonData.PostProcessEDF && MakeZStack)
                {
                    edfFilter.IsActive = true;
                }
                else
                {
                    edfFilter.IsActive = false;
                }

                if (edfFilter.IsActive)
                {
                    edfFilter.FusionMethod = scanProfileCommonData.Edf_Method;
                    edfFilter.FunctionParameters = scanProfileCommonData.EdfFunctionParameters;
                    // Only the scan experiment warns about missing EDF parameters; the filter then
                    // runs with its own defaults.
                    if (experimentType == ScanExperiments.ScanTL && edfFilter.FunctionParameters == null)
                    {
                        log.Warn("EnsureScanProcessingGraph(): no EDF fuction parameters available!! Defaults will be used!");
                    }
                }

                if (edfFilter.IsActive && stitchingFilter != null && stitchingFilter.ReferencePlane != null)
                {
                    // With Z planes fused, the Z entry is taken out of the stitching reference and
                    // only the channel entry remains.
                    stitchingFilter.ReferencePlane.RemoveDimension(ImageDimension.Z);
                }

                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("EnsureScanProcessingGraph(): EDF filter {0}", edfFilter.IsActive ? "enabled" : "disabled");
                }

                needsDecoding = needsDecoding || edfFilter.IsActive;
            }
            else if (log.IsDebugEnabled)
            {
                log.DebugFormat("EnsureScanProcessingGraph(): EDF filter disabled");
            }

            // raw image decoder
            RawDecodeImageFilter decodeFilter = processingGraph.TryGetFilter<RawDecodeImageFilter>(null);
            if (decodeFilter != null)
            {
                // Decoding is turned on exactly when compression, stitching, pyramid or EDF asked
                // for it.
                decodeFilter.IsActive = needsDecoding;
                if (log.IsDebugEnabled)
                {
                    log.DebugFormat("EnsureScanProcessingGraph(): ImageDecoder {0}", needsDecoding ? "enabled" : "disabled");
                }
            }
            else if (log.IsDebugEnabled)
            {
                log.Error("EnsureScanProcessingGraph(): ImageDecoder not enabled!");
            }

            SingleFileSink singleFileSink = processingGraph.TryGetFilter<SingleFileSink>(null);
            if (singleFileSink != null)
            {
                // The single-file sink is switched off in every graph built here.
                singleFileSink.IsActive = false;
            }

            processingGraph.Compress();
            acquisitionBlock.ProcessingGraph = processingGraph;
        }

        /// <summary>
        /// Reads the graph file from the application configuration folder on every call, so each
        /// block gets its own graph object; a missing file gives null and an error log.
        /// </summary>
        private static IProcessingGraph GetProcessingGraphFromFile()
        {
            string configurationFolder = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.ApplicationConfiguration);
            string graphFileName = "ProcessingGraph.xml";
            string graphFile = Path.Combine(configurationFolder, graphFileName);
            IProcessingGraph processingGraph = null;
            if (File.Exists(graphFile))
            {
                try
                {
                    processingGraph = new ZenlelioProcessingGraph();
                    XPersistableExtensions.LoadFromXmlFile(processingGraph, graphFile);
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("GetProcessingGraphFromFile(): Exception during load processinggraph data: {0}", ex);
                }
            }
            else
            {
                log.Error("GetProcessingGraphFromFile(): ProcessingGraph.xml doesn't exist!");
            }

            return processingGraph;
        }

        #endregion processing graph

        #region recognition

        /// <summary>
        /// Pushes barcode settings to the shared reader object through reflection. Each value is
        /// set only if the reader's type has a public property with exactly that name, and missing
        /// properties are skipped without notice. Nothing happens when no reader exists.
        /// </summary>
        public void ConfigureBarcodeReaderFromProfileData()
        {
            object barReader = BarcodeDetector.BarReader;
            if (barReader == null)
            {
                return;
            }

            PropertyInfo property = null;
            StringBuilder debugText = null;
            if (log.IsDebugEnabled)
            {
                debugText = new StringBuilder(1024);
                debugText.Append("ConfigureBarcodeReaderFromProfileData:\n");
            }

            // Activated types are combined with bitwise OR: active entries with values 1 and 4
            // give 5, and no active entry gives 0.
            int barcodeTypes = 0;
            foreach (BarcodeType barcodeType in BarcodesTypes)
            {
                if (barcodeType.Activation)
                {
                    barcodeTypes |= barcodeType.ValueBarcode;
                }
            }

            if ((property = barReader.GetType().GetProperty("BarcodeTypes")) != null)
            {
                property.SetValue(barReader, barcodeTypes, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("BarcodeTypes: {0}\n", barcodeTypes);
                }
            }

            if ((property = barReader.GetType().GetProperty("BarcodeOrientation")) != null)
            {
                // Each enabled direction sets one bit: Left2Right 1, Right2Left 2, Top2Bottom 4,
                // Bottom2Top 8.
                int orientation = 0;
                if (Barcode_OrientationBottom2Top)
                {
                    orientation |= 8;
                }

                if (Barcode_OrientationLeft2Right)
                {
                    orientation |= 1;
                }

                if (Barcode_OrientationRight2Left)
                {
                    orientation |= 2;
                }

                if (Barcode_OrientationTop2Bottom)
                {
                    orientation |= 4;
                }

                // No direction (0) and all four directions (15) are both replaced by 255; any
                // other mix is passed as is, so Left2Right plus Top2Bottom stays 5.
                if (orientation == 0 || orientation >= 15)
                {
                    orientation = 255;
                }

                property.SetValue(barReader, orientation, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("BarcodeOrientation: {0}\n", orientation);
                }
            }

            if ((property = barReader.GetType().GetProperty("QuietZoneSize")) != null)
            {
                property.SetValue(barReader, BarcodeSettings_QuietZoneSize, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("QuietZoneSize: {0}\n", BarcodeSettings_QuietZoneSize);
                }
            }

            if ((property = barReader.GetType().GetProperty("BarcodesToRead")) != null)
            {
                property.SetValue(barReader, BarcodeSettings_ExpectedBarcodesCount, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("BarcodesToRead: {0}\n", BarcodeSettings_ExpectedBarcodesCount);
                }
            }

            if ((property = barReader.GetType().GetProperty("ImageDespeckle")) != null)
            {
                property.SetValue(barReader, BarcodePreprocessing_Despeckle ? 1 : 0, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ImageDespeckle: {0}\n", BarcodePreprocessing_Despeckle ? "yes" : "no");
                }
            }

            if ((property = barReader.GetType().GetProperty("ImageDilate")) != null)
            {
                property.SetValue(barReader, BarcodePreprocessing_Dilate ? 1 : 0, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ImageDilate: {0}\n", BarcodePreprocessing_Dilate ? "yes" : "no");
                }
            }

            if ((property = barReader.GetType().GetProperty("ImageErode")) != null)
            {
                property.SetValue(barReader, BarcodePreprocessing_Erode ? 1 : 0, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ImageErode: {0}\n", BarcodePreprocessing_Erode ? "yes" : "no");
                }
            }

            if ((property = barReader.GetType().GetProperty("ImageInvert")) != null)
            {
                property.SetValue(barReader, BarcodePreprocessing_Invert ? 1 : 0, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ImageInvert: {0}\n", BarcodePreprocessing_Invert ? "yes" : "no");
                }
            }

            if ((property = barReader.GetType().GetProperty("ImageSharp")) != null)
            {
                property.SetValue(barReader, BarcodePreprocessing_Sharp ? 1 : 0, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ImageSharp: {0}\n", BarcodePreprocessing_Sharp ? "yes" : "no");
                }
            }

            if ((property = barReader.GetType().GetProperty("ThresholdMode")) != null)
            {
                property.SetValue(barReader, BarcodeSettings_ThresholdMode, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ThresholdMode: {0}\n", BarcodeSettings_ThresholdMode);
                }
            }

            if ((property = barReader.GetType().GetProperty("Threshold")) != null)
            {
                property.SetValue(barReader, BarcodeSettings_ThresholdLevel, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("Threshold: {0}\n", BarcodeSettings_ThresholdLevel);
                }
            }

            if ((property = barReader.GetType().GetProperty("ThresholdCount")) != null)
            {
                property.SetValue(barReader, BarcodeSettings_ThresholdCount, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ThresholdCount: {0}\n", BarcodeSettings_ThresholdCount);
                }
            }

            if ((property = barReader.GetType().GetProperty("ThresholdStep")) != null)
            {
                property.SetValue(barReader, BarcodeSettings_ThresholdStep, null);
                if (log.IsDebugEnabled)
                {
                    debugText.AppendFormat("ThresholdStep: {0}\n", BarcodeSettings_ThresholdStep);
                }
            }

            // The builder is only created when debug logging is enabled, so it is only used under
            // the same check.
            if (log.IsDebugEnabled)
            {
                log.Debug(debugText.ToString());
                debugText.Clear();
            }
        }

        /// <summary>
        /// Copies OCR settings from the common data into the shared OCRFunction instance; the
        /// preprocessing switches become 1 or 0, while AutoDeskew is passed unchanged. IsOCRActive
        /// is not checked here.
        /// </summary>
        public void ConfigureOCRFunctionFromProfileData()
        {
            OCRFunction ocr = OCRFunction.Instance;
            ocr.TextType = this.ScanProfileCommonData.OcrTextType;
            ocr.CharSetMode = this.ScanProfileCommonData.OcrCharSetMode;
            ocr.CaseRecognitionMode = this.ScanProfileCommonData.OcrCaseRecognitionMode;
            ocr.InterWordSpaceSize = this.ScanProfileCommonData.OcrInterWordSpaceSize;
            ocr.ReadItalic = this.ScanProfileCommonData.OcrReadItalic;
            ocr.MinTextLineLength = this.ScanProfileCommonData.OcrMinTextLineLength;
            ocr.UseDictionary = this.ScanProfileCommonData.OcrUseDictionary;
            ocr.ScanPageCount = this.ScanProfileCommonData.OcrScanPageCount;
            ocr.AutoDeskew = this.ScanProfileCommonData.OcrPreprocessing_AutoDeskew;
            ocr.Invert = this.ScanProfileCommonData.OcrPreprocessing_Invert ? 1 : 0;
            ocr.Despeckle = this.ScanProfileCommonData.OcrPreprocessing_Despeckle ? 1 : 0;
            ocr.Dilate = this.ScanProfileCommonData.OcrPreprocessing_Dilate ? 1 : 0;
            ocr.Erode = this.ScanProfileCommonData.OcrPreprocessing_Erode ? 1 : 0;
            ocr.Sharp = this.ScanProfileCommonData.OcrPreprocessing_Sharp ? 1 : 0;
        }

        #endregion recognition

        #region cleanup

        /// <summary>
        /// Deletes AutomaticTriggerControl and MaxTriggerFrameRate from every detector parameter
        /// collection in the acquisition blocks of all four experiments.
        /// ApplyExperimentCameraParameters and ResetCameraTriggerParameters add
        /// AutomaticTriggerControl again when it is absent.
        /// </summary>
        public void RemoveWizardParameters()
        {
            List<HardwareExperiment> experiments = new List<HardwareExperiment>();
            experiments.Add(preScanExperiment);
            experiments.Add(scanExperiment);
            experiments.Add(focusMapExperiment);
            experiments.Add(focusMapFineExperiment);

            foreach (HardwareExperiment experiment in experiments)
            {
                foreach (ExperimentBlockBase block in experiment.ExperimentBlocks)
                {
                    AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                    if (acquisitionBlock == null)
                    {
                        continue;
                    }

                    AcquisitionModeSetup modeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
                    if (modeSetup == null)
                    {
                        continue;
                    }

                    foreach (ParameterCollection detectorParameters in modeSetup.DetectorsParameterGroup)
                    {
                        Parameter parameter = detectorParameters.Find("AutomaticTriggerControl");
                        if (parameter != null)
                        {
                            detectorParameters.Remove(parameter);
                        }

                        parameter = detectorParameters.Find("MaxTriggerFrameRate");
                        if (parameter != null)
                        {
                            detectorParameters.Remove(parameter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the tile regions of the scan and both focus-map experiments; the prescan
        /// experiment is left untouched.
        /// </summary>
        public void RemoveAllTileRegions()
        {
            List<HardwareExperiment> experiments = new List<HardwareExperiment>();
            experiments.Add(scanExperiment);
            experiments.Add(focusMapExperiment);
            experiments.Add(focusMapFineExperiment);

            foreach (HardwareExperiment experiment in experiments)
            {
                foreach (ExperimentBlockBase block in experiment.ExperimentBlocks)
                {
                    AcquisitionBlock acquisitionBlock = block as AcquisitionBlock;
                    if (acquisitionBlock == null)
                    {
                        continue;
                    }

                    RegionsSetup regionsSetup = acquisitionBlock.GetDimensionSetup(typeof(RegionsSetup)) as RegionsSetup;
                    if (regionsSetup != null)
                    {
                        regionsSetup.SampleHolder.TileRegions.Clear();
                    }
                }
            }
        }

        #endregion cleanup

        /// <summary>
        /// The preview is on only for fluorescence with an automatic tissue-detection mode, a
        /// method other than MarkerRecognition and a threshold base other than None; every other
        /// case turns it off. Example: fluorescence, an automatic mode, ThresholdBased and a
        /// non-None base gives true.
        /// </summary>
        private void UpdateMakePrescanPreview()
        {
            if (this.ScanProfileCommonData.IsFluorescense)
            {
                if (TissueDetectionMode < TissueDetectionModes.Manually)
                {
                    if (TissueDetectionMethod != TissueDetectionMethods.MarkerRecognition && TdFluoThresholdBasedBase != TDFluoThresholdBase.None)
                    {
                        MakePrescanPreview = true;
                    }
                    else
                    {
                        MakePrescanPreview = false;
                    }
                }
                else
                {
                    MakePrescanPreview = false;
                }

                // When the preview is on, the focus-map strategy list is replaced by a single
                // EveryTileFocusPointStrategy entry with value 1; turning the preview off does not
                // restore the previous list.
                if (MakePrescanPreview)
                {
                    FocusPointStrategySet strategy = GetFocusPointStrategy(ScanExperiments.FocusMap);
                    if (strategy != null)
                    {
                        strategy.FocusPointStrategyList.Clear();
                        strategy.FocusPointStrategyList.Add(new KeyValuePair<string, string>(FocusPointStrategyTypes.EveryTileFocusPointStrategy.ToString(), "1"));
                    }
                }
            }
            else
            {
                MakePrescanPreview = false;
            }
        }

        /// <summary>
        /// Always sets startC to the stitching reference channel of the first scan block. startZ is
        /// set to the middle slice only when EDF post-processing is off and the relevant range is
        /// active: the Z stack for fluorescence, the focus-map range for brightfield. Otherwise the
        /// caller's value stays, which matches the reference plane EnsureScanProcessingGraph builds
        /// for online stitching.
        /// </summary>
        public void GetOfflineStitchingReferences(ref int startZ, ref int startC)
        {
            AcquisitionBlock acquisitionBlock = ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            int referenceChannel = HardwareExperimentFactory.DetermineStitchingReferenceChannelIndex(acquisitionBlock);
            startC = referenceChannel;
            if (!this.ScanProfileCommonData.PostProcessEDF)
            {
                if (IsFluorescense)
                {
                    MultiTrackSetup multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                    ZStackSetup zStackSetup = multiTrackSetup.GetDimensionSetup(typeof(ZStackSetup)) as ZStackSetup;
                    if (zStackSetup != null && zStackSetup.IsActivated)
                    {
                        int sliceCount = ZStackCalculations.GetSliceCount(zStackSetup.First, zStackSetup.Last, zStackSetup.Interval);
                        startZ = sliceCount / 2;
                    }
                }
                else
                {
                    FocusMapSetup focusMapSetup = acquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                    if (focusMapSetup != null && focusMapSetup.IsActivated)
                    {
                        int sliceCount = ZStackCalculations.GetSliceCount(focusMapSetup.LowerLimit, focusMapSetup.UpperLimit, focusMapSetup.StepSize);
                        startZ = sliceCount / 2;
                    }
                }
            }

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("GetOfflineStitchingReferences(): Reference z: {0}, reference channel: {1}", startZ, startC);
            }
        }

        /// <summary>
        /// Moves the coarse focus range so that it is centred on the given position while keeping
        /// its width. Brightfield profiles and fluorescence profiles with RAC coarse adjust the
        /// activated FocusMapSetup; other fluorescence profiles adjust the autofocus search limits.
        /// </summary>
        private void AdaptFocusRangeFromCenterPosition(double centerPosition)
        {
            if (focusMapExperiment == null)
            {
                return;
            }

            AcquisitionBlock acquisitionBlock = focusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return;
            }

            if (!IsFluorescense || UseRACCoarse)
            {
                FocusMapSetup focusMapSetup = acquisitionBlock.GetDimensionSetup(typeof(FocusMapSetup)) as FocusMapSetup;
                if (focusMapSetup != null && focusMapSetup.IsActivated)
                {
                    double oldLower = focusMapSetup.LowerLimit;
                    double oldUpper = focusMapSetup.UpperLimit;
                    // Math.Abs keeps the new range ordered even if the limits were stored
                    // reversed; 100 to 300 recentred on 250 gives 150 to 350.
                    double halfRange = Math.Abs((oldUpper - oldLower) * 0.5);
                    focusMapSetup.LowerLimit = centerPosition - halfRange;
                    focusMapSetup.UpperLimit = centerPosition + halfRange;
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("AdaptFocusRangeFromCenterPosition(): Adapted the focus range for the FocusMapSetup: old: {0} - {1}, new: {2} - {3}", oldLower, oldUpper, focusMapSetup.LowerLimit, focusMapSetup.UpperLimit);
                    }
                }
            }
            else
            {
                FocusSetup focusSetup = acquisitionBlock.GetHelperSetup(typeof(FocusSetup)) as FocusSetup;
                if (focusSetup != null)
                {
                    SoftwareAutofocusParameters autofocusParameters = focusSetup.SoftwareAutofocusParameters;
                    double oldLower = autofocusParameters.LowerLimit;
                    double oldUpper = autofocusParameters.UpperLimit;
                    double halfRange = Math.Abs((oldUpper - oldLower) * 0.5);
                    autofocusParameters.LowerLimit = centerPosition - halfRange;
                    autofocusParameters.UpperLimit = centerPosition + halfRange;
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("AdaptFocusRangeFromCenterPosition(): Adapted the focus range for the FocusSetup.AutofocusParameters: old: {0} - {1}, new: {2} - {3}", oldLower, oldUpper, autofocusParameters.LowerLimit, autofocusParameters.UpperLimit);
                    }
                }
            }
        }

        #region cloning and persistence

        /// <summary>
        /// The new profile runs the normal constructor, loading all templates, before
        /// Clone(ScanProfile) replaces its content with copies.
        /// </summary>
        public object Clone()
        {
            ScanProfile clone = new ScanProfile();
            Clone(clone);
            return clone;
        }

        /// <summary>
        /// Copies the name, deep-clones the common data and all four experiments into the target,
        /// then rebuilds the scan graphs and the focus-map graphs, the latter based on the clone's
        /// own preview flag. A null target is ignored.
        /// </summary>
        public void Clone(ScanProfile clone)
        {
            if (clone == null)
            {
                return;
            }

            clone.Name = Name;
            clone.scanProfileCommonData = scanProfileCommonData.Clone() as ScanProfileCommonData;
            clone.preScanExperiment = preScanExperiment.Clone() as HardwareExperiment;
            clone.scanExperiment = scanExperiment.Clone() as HardwareExperiment;
            EnableScanProcessingGraph(clone.scanExperiment, ScanExperiments.ScanTL, false);
            clone.focusMapExperiment = focusMapExperiment.Clone() as HardwareExperiment;
            EnableScanProcessingGraph(clone.focusMapExperiment, ScanExperiments.PreScan, clone.MakePrescanPreview);
            clone.focusMapFineExperiment = focusMapFineExperiment.Clone() as HardwareExperiment;
        }

        /// <summary>
        /// Fills the existing objects in place, so any element missing from the file keeps the
        /// template content from the constructor. Common data is read first because the focus-map
        /// graph rebuild uses MakePrescanPreview from it. Adding the blocker id twice throws, so a
        /// second load of the same instance that starts before the first one has finished fails at
        /// once.
        /// </summary>
        void IXPersistable.LoadFromXml(IXStorage st)
        {
            AddModificationBlocker("ScanProfile.LoadFromXml");
            try
            {
                IXStorage commonDataStorage = st.GetElement("ScanProfileCommonData");
                if (commonDataStorage != null)
                {
                    XPersistableExtensions.LoadFromXml(scanProfileCommonData, commonDataStorage);
                }

                IXStorage prescanStorage = st.GetElement("PrescanExperiment");
                if (prescanStorage != null)
                {
                    XPersistableExtensions.LoadFromXml(preScanExperiment, prescanStorage);
                }

                IXStorage scanStorage = st.GetElement("ScanExperiment");
                if (scanStorage != null)
                {
                    XPersistableExtensions.LoadFromXml(scanExperiment, scanStorage);
                    EnableScanProcessingGraph(scanExperiment, ScanExperiments.ScanTL, false);
                }

                IXStorage focusMapStorage = st.GetElement("FocusMapExperiment");
                if (focusMapStorage != null)
                {
                    XPersistableExtensions.LoadFromXml(focusMapExperiment, focusMapStorage);
                    EnableScanProcessingGraph(focusMapExperiment, ScanExperiments.PreScan, MakePrescanPreview);
                }

                IXStorage focusMapFineStorage = st.GetElement("FocusMapFineExperiment");
                if (focusMapFineStorage != null)
                {
                    XPersistableExtensions.LoadFromXml(focusMapFineExperiment, focusMapFineStorage);
                }
            }
            finally
            {
                RemoveModificationBlocker("ScanProfile.LoadFromXml");
            }
        }

        /// <summary>
        /// Element names match those read by LoadFromXml; the naming settings and the modification
        /// blockers are not written.
        /// </summary>
        void IXPersistable.SaveToXml(IXStorage st)
        {
            IXStorage commonDataStorage = st.AddElement("ScanProfileCommonData");
            commonDataStorage.SaveElementData(scanProfileCommonData);
            IXStorage prescanStorage = st.AddElement("PrescanExperiment");
            prescanStorage.SaveElementData(preScanExperiment);
            IXStorage scanStorage = st.AddElement("ScanExperiment");
            scanStorage.SaveElementData(scanExperiment);
            IXStorage focusMapStorage = st.AddElement("FocusMapExperiment");
            focusMapStorage.SaveElementData(focusMapExperiment);
            IXStorage focusMapFineStorage = st.AddElement("FocusMapFineExperiment");
            focusMapFineStorage.SaveElementData(focusMapFineExperiment);
        }

        /// <summary>
        /// The check ignores case: profile.CZSPF is accepted, while profile.xml is refused.
        /// </summary>
        protected override bool CanSaveAsCore(string fileName)
        {
            if (string.Compare(Path.GetExtension(fileName), Extension, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// readOnly and loadOnDemand are ignored; the whole file is always read through
        /// LoadFromXml.
        /// </summary>
        protected override void OpenCore(string fileName, bool readOnly, bool loadOnDemand)
        {
            XPersistableExtensions.LoadFromXmlFile(this, fileName);
        }

        /// <summary>
        /// The root element is named after the runtime type, and saveCopy has no effect here.
        /// </summary>
        protected override void SaveCore(string fileName, bool saveCopy)
        {
            XPersistableExtensions.SaveToXmlFile(this, GetType().Name, fileName);
        }

        #endregion cloning and persistence

        #region modification blockers

        /// <summary>
        /// Blockers form a set of ids, so adding an id a second time throws
        /// InvalidOperationException.
        /// </summary>
        internal void AddModificationBlocker(string blockerId)
        {
            if (!modificationBlockers.Contains(blockerId))
            {
                modificationBlockers.Add(blockerId);
                return;
            }

            throw new InvalidOperationException("The specified blocker id is already existent.");
        }

        /// <summary>
        /// Removing an id that is not present throws, so every remove needs a matching earlier add.
        /// </summary>
        internal void RemoveModificationBlocker(string blockerId)
        {
            if (modificationBlockers.Contains(blockerId))
            {
                modificationBlockers.Remove(blockerId);
                return;
            }

            throw new InvalidOperationException("The specified blocker id does not exist.");
        }

        /// <summary>
        /// Drops all ids at once with no checks, so a later remove of any of them throws.
        /// </summary>
        internal void ClearAllModificationBlockers()
        {
            modificationBlockers.Clear();
        }

        #endregion modification blockers
    }
}
