/*
 * Presents the pixel-size calibrations held by LiMiScalingManager to the scaling window and status
 * bar, and turns user commands into calls on that manager. Most properties read from or write to
 * the manager singleton. The list properties build new ScalingViewModel collections on every read
 * and format each X and Y pixel size in the current measured unit through GetScalingValue. Change
 * notices from the manager, its derived-scaling list and the stored scaling collection are passed
 * on as OnPropertyChanged calls for every dependent property. Settings are read once in the
 * constructor and written back when the application begins to exit. Interactive calibration opens
 * or reuses an image document and shows the scaling wizard on its 2D viewer, waiting until that
 * viewer exists if needed.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Microsoft.Win32;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Interfaces;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.ViewModels {

    /// <summary>
    /// Registered under the name ScalingsViewModel through the data-context attribute. The fields
    /// below hold only selection and dialog state. The stored scalings, the active choice, the unit
    /// and the automatic flag live in LiMiScalingManager and are read from it on every access.
    /// </summary>
    [DataContextEntryAttribute("ScalingsViewModel")]
    public class ScalingsViewModel : BindableObject {
        #region Private Members

        /// <summary>
        /// Serves as the settings section name, the key of the stored scaling category in
        /// ApplicationDocumentManager, the window name in ShowScalingWindow and the property name
        /// raised on an image document after assignment.
        /// </summary>
        private const string ScalingInitializationSectionName = "Scaling";
        /// <summary>
        /// Pipe-delimited list of document types that may receive a scaling. The checks wrap the
        /// type in pipes before searching, so "Image" matches but a partial type text such as "Ima"
        /// does not, because "|Ima|" is not contained.
        /// </summary>
        private const string EnabledDocumentTypes = "|Image|";

        /// <summary>
        /// Localized dialog filter in which {0} becomes Scaling.Extension. FilterIndex 1, used by
        /// every dialog here, therefore preselects the current scaling format, ahead of a legacy
        /// extension and all files.
        /// </summary>
        private readonly string fileDialogFilter = Localizer.Instance.GetStringFormat("ScalingStatusBar_FileDialogFilter", "Scaling Files (*{0} )|*{0}|old Scaling Files AV4 (*.zvsc)|*.zvsc|All Files (*.*)|*.*", Scaling.Extension);
        /// <summary>
        /// Cached data file list; stays null until DataFileInfos is first read or a refresh method
        /// fills it.
        /// </summary>
        private DocumentInfoCollection infos = null;
        /// <summary>
        /// Backing field of SelectedScaling; the list getter replaces it with the matching item of
        /// each newly built list.
        /// </summary>
        private ScalingViewModel selectedScaling = null;
        /// <summary>
        /// When true, StartScalingCreation uses an image that is already open instead of asking for
        /// a file.
        /// </summary>
        private bool useActiveImage = true;
        /// <summary>
        /// Set by the list getters when a listed scaling has a distance Y value;
        /// MaxWidthOfScalingValueY reads it. Both getters reset it first, so it reflects whichever
        /// list was built last.
        /// </summary>
        private bool existScalingValueY;
        private bool overwriteScaling;
        private bool automaticModeOnly;

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes to the manager before loading settings, so changes made while restoring
        /// automatic mode, unit or active scaling already reach the bindings. The derived list may
        /// be null, hence its guard.
        /// </summary>
        public ScalingsViewModel() {
            LiMiScalingManager.Instance.PropertyChanged += LiMiScalingManagerInstance_PropertyChanged;
            if (LiMiScalingManager.Instance.DeriveScalings != null) {
                LiMiScalingManager.Instance.DeriveScalings.CollectionChanged += DeriveScalings_CollectionChanged;
            }
            LoadInitializationSettings();

            // Settings are saved only when the application reports the start of its exit.
            ApplicationContext.Current.BeginExit += Application_BeginExit;

            // Changes to the stored scaling collection rebuild the measured and calculated lists
            // through the handler below.
            if (Scalings != null)
                Scalings.CollectionChanged += MeasuredScalings_CollectionChanged;
        }

        #endregion

        #region Properties

        #region static

        /// <summary>
        /// Builds a new item list from the ScalingMeasuredUnit enum on every read, for the unit
        /// selector.
        /// </summary>
        public static MetadataListItemCollection MeasuredUnits {
            get {
                return MetadataListItemCollection.ForEnum(typeof(ScalingMeasuredUnit));
            }
        }

        #endregion

        #region dependent on other

        /// <summary>
        /// False only when a document is open and it is either not an image or a live image. With
        /// no open document, creation is allowed, since StartScalingCreation can then ask for a
        /// file.
        /// </summary>
        public bool CanStartScalingCreation {
            get {
                if (DocumentContainerArea.Instance.CurrentDocumentContainer != null && (!(DocumentContainerArea.Instance.CurrentDocumentContainer.Document is ImageDocument) || DocumentContainerArea.Instance.CurrentDocumentContainer.Document is LiveImageDocument))
                    return false;
                return true;
            }
        }

        #region SelectedScaling

        /// <summary>
        /// Only a selected measured scaling whose display name is not "Pixel" may be deleted or
        /// renamed; calculated, calibrated and theoretic entries are refused.
        /// </summary>
        public bool CanDelete {
            get {
                if (SelectedScaling != null && SelectedScaling.Type == ScalingType.Measured && selectedScaling.DisplayName != "Pixel")
                    return true;
                return false;
            }
        }

        /// <summary>
        /// True when the active scaling is found by name among the stored scalings and is not the
        /// stored pixel entry. A null active scaling, or a name missing from the collection, gives
        /// false.
        /// </summary>
        public bool CanDeleteActiveScaling {
            get {
                bool result = false;
                foreach (var scaling in Scalings)                
                    if (ActiveScaling != null && scaling.Name == ActiveScaling.Name && scaling.Name != "Pixel.czsc") {
                        result = true;
                        break;
                    }                                
                return result;
            }
        }


        /// <summary>
        /// Renaming follows exactly the deletion rule.
        /// </summary>
        public bool CanRename {
            get {
                return CanDelete;
            }
        }

        public bool CanExport {
            get {
                return SelectedScaling != null;
            }
        }

        /// <summary>
        /// Export of the active scaling follows the active-delete rule, so only a stored, non-pixel
        /// active scaling can be exported.
        /// </summary>
        public bool CanExportActiveScaling {
            get {
                return CanDeleteActiveScaling;
            }
        }

        /// <summary>
        /// Always enabled; ActivateScaling itself does nothing without a selection.
        /// </summary>
        public bool CanActivateScaling {
            get {
                return true;
            }
        }

        #endregion

        #region AssignScaling

        /// <summary>
        /// Requires a selected scaling and a current document that is an ImageDocument whose
        /// DocumentType is listed in EnabledDocumentTypes.
        /// </summary>
        public bool CanAssignScalingToImage {
            get {
                bool enabled = false;
                if (DocumentContainerArea.Instance != null) {
                    var imageDocument = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
                    if (imageDocument != null && EnabledDocumentTypes.Contains("|" + imageDocument.DocumentType + "|")) {
                        enabled = true;
                    }
                }
                return (SelectedScaling != null) ? enabled : false;
            }
        }

        /// <summary>
        /// Same document test as CanAssignScalingToImage, but with no selection needed because the
        /// active scaling is assigned.
        /// </summary>
        public bool CanAssignActiveScalingToImage {
            get {
                bool enabled = false;
                if (DocumentContainerArea.Instance != null) {
                    var imageDocument = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
                    if (imageDocument != null && EnabledDocumentTypes.Contains("|" + imageDocument.DocumentType + "|")) {
                        enabled = true;
                    }
                }
                return enabled;
            }
        }

        #endregion

        /// <summary>
        /// Reads and writes the manager's active scaling directly. No change is raised here; the
        /// manager's ActiveScaling notice, handled below, refreshes the dependents.
        /// </summary>
        public Scaling ActiveScaling {
            get {
                return LiMiScalingManager.Instance.ActiveScaling;
            }
            set {
                LiMiScalingManager.Instance.ActiveScaling = value;
            }
        }

        /// <summary>
        /// Localized text for the manager's active type, looked up under ScalingStatusBar_ plus the
        /// enum name and falling back to the enum name itself.
        /// </summary>
        public string ActiveScalingType {
            get {
                return Localizer.Instance.GetString("ScalingStatusBar_" + LiMiScalingManager.Instance.ActiveScalingType, LiMiScalingManager.Instance.ActiveScalingType.ToString());
            }
        }

        /// <summary>
        /// Stored scalings come from the Scaling category of the document manager. If that category
        /// is missing or of another type, a new empty collection is returned, a different one on
        /// each such read.
        /// </summary>
        public ScalingCollection Scalings {
            get {
                var scalings = ApplicationDocumentManager.Instance.Categories[ScalingInitializationSectionName] as ScalingCollection;
                if (scalings == null) {
                    scalings = new ScalingCollection();
                }
                return scalings;
            }
        }

        /// <summary>
        /// Rebuilds the list on every read: the active scaling first, then the stored scalings,
        /// then the theoretic scaling unless pixel scaling is active. Each entry gets X formatted
        /// in the active unit. Y is formatted only when the Y unit item is a distance, which also
        /// sets existScalingValueY.
        /// </summary>
        public ObservableCollection<ScalingViewModel> ScalingsWithDetails {            
            get {
                existScalingValueY = false;
                ObservableCollection<ScalingViewModel> result = new ObservableCollection<ScalingViewModel>();
                // The active entry always comes first and carries the manager's active type rather
                // than a type of its own.
                ScalingViewModel scalingdetail = new ScalingViewModel(ActiveScaling, LiMiScalingManager.Instance.ActiveScalingType);                
                scalingdetail.ScalingValueX = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.X);
                
                if ((scalingdetail.Scaling[ImageDimension.Y]).GetType() == typeof(DistanceUnitItem)) {
                    scalingdetail.ScalingValueY = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.Y);
                    existScalingValueY = true;
                }      
                result.Add(scalingdetail);

                foreach (var scaling in Scalings) {
                    // ActiveScalingType is the localized text and is compared here with the enum
                    // names. When it names the measured or calibrated type, the active scaling is
                    // already listed first, so the stored entry of the same name is left out. For
                    // calculated or pixel types every stored scaling is added.
                    if ((this.ActiveScalingType != ScalingType.Measured.ToString() && this.ActiveScalingType != ScalingType.Calibrated.ToString()) || (ActiveScaling != null && scaling.Name != ActiveScaling.Name)) {
                        scalingdetail = new ScalingViewModel(scaling);
                        scalingdetail.ScalingValueX = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.X);                            

                        if ((scalingdetail.Scaling[ImageDimension.Y]).GetType() == typeof(DistanceUnitItem)) {
                            scalingdetail.ScalingValueY = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.Y);
                            existScalingValueY = true;
                        }        
                        result.Add(scalingdetail);
                    }
                }
                // With pixel scaling active, the theoretic value is already the active entry, so
                // it is added only for other types and tagged as Pixel.
                if (LiMiScalingManager.Instance.ActiveScalingType != ScalingType.Pixel) {
                    scalingdetail = new ScalingViewModel(LiMiScalingManager.Instance.TheoreticScaling, ScalingType.Pixel);
                    scalingdetail.ScalingValueX = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.X);
                    
                    if ((scalingdetail.Scaling[ImageDimension.Y]).GetType() == typeof(DistanceUnitItem)) {
                        scalingdetail.ScalingValueY = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.Y);
                        existScalingValueY = true;
                    }
                    result.Add(scalingdetail);
                }

                // The new list holds new item objects, so the previous selection is mapped by
                // display name to its counterpart, and assigning SelectedScaling raises its
                // change. If no counterpart exists, the old object stays selected.
                if (this.selectedScaling != null) {
                    foreach (var s in result) {
                        if (s.DisplayName == this.selectedScaling.DisplayName) {
                            this.SelectedScaling = s;
                            break;
                        }
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// Builds the list for the calculation view: every stored scaling, then each derived
        /// scaling from the manager, then the theoretic scaling if present. Derived and theoretic
        /// entries always get both X and Y text without the distance check. Only the stored entries
        /// set existScalingValueY.
        /// </summary>
        public ObservableCollection<ScalingViewModel> CalculatedScalingsWithDetails {
            get {
                existScalingValueY = false;
                ObservableCollection<ScalingViewModel> result = new ObservableCollection<ScalingViewModel>();
                foreach (var scaling in Scalings) {
                    var scalingdetail = new ScalingViewModel(scaling);
                    scalingdetail.ScalingValueX = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.X);
                    
                    if ((scalingdetail.Scaling[ImageDimension.Y]).GetType() == typeof(DistanceUnitItem)) {
                        scalingdetail.ScalingValueY = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.Y);
                        existScalingValueY = true;
                    } 
                    result.Add(scalingdetail);
                }

                foreach (var scaling in LiMiScalingManager.Instance.DeriveScalings) {
                    var scalingdetail = new ScalingViewModel(scaling);
                    // The derived scaling's own name is kept in ScalingBase before the displayed
                    // name is replaced by a localized "- derive -" label.
                    scalingdetail.ScalingBase = scalingdetail.Scaling.Name;
                    scalingdetail.Scaling.Name = "- " + Localizer.Instance.GetString("ScalingStatusBar_Derive", "derive") + " -";
                    scalingdetail.ScalingValueX = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.X);
                    scalingdetail.ScalingValueY = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.Y);
                    result.Add(scalingdetail);
                }

                if (LiMiScalingManager.Instance.TheoreticScaling != null) {
                    var scalingdetail = new ScalingViewModel(LiMiScalingManager.Instance.TheoreticScaling);
                    // The theoretic entry is shown under a localized "- theoretic -" label instead
                    // of its name.
                    scalingdetail.Scaling.Name = "- " + Localizer.Instance.GetString("ScalingStatusBar_Theoretic", "theoretic") + " -";
                    scalingdetail.ScalingValueX = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.X);
                    scalingdetail.ScalingValueY = GetScalingValue(scalingdetail.Scaling, ActiveMeasuredUnit, ImageDimension.Y);
                    result.Add(scalingdetail);
                }
                return result;
            }
        }


        /// <summary>
        /// Raises SelectedScaling on every set, even when the same item is set again; the remapping
        /// in the list getter relies on this to update the bound selection.
        /// </summary>
        public ScalingViewModel SelectedScaling {
            get {
                return this.selectedScaling;
            }
            set {
                this.selectedScaling = value;
                OnPropertyChanged("SelectedScaling");
            }
        }

        /// <summary>
        /// For measured and calibrated types the file extension is cut off, so a name of Name plus
        /// Scaling.Extension shows as Name. Other types show the localized type between hyphens,
        /// for example -Pixel- with the fallback text. Returns null when no scaling is active.
        /// </summary>
        public string ActiveScalingName {
            get {
                if (LiMiScalingManager.Instance.ActiveScaling != null) {
                    if (LiMiScalingManager.Instance.ActiveScalingType == ScalingType.Measured || LiMiScalingManager.Instance.ActiveScalingType == ScalingType.Calibrated) {
                        return LiMiScalingManager.Instance.ActiveScaling.Name.Substring(0, LiMiScalingManager.Instance.ActiveScaling.Name.Length - Scaling.Extension.Length);
                    } else {
                        return "-" + Localizer.Instance.GetString("ScalingStatusBar_" + LiMiScalingManager.Instance.ActiveScalingType, LiMiScalingManager.Instance.ActiveScalingType.ToString()) + "-";
                    }
                }
                return null;
            }
            // Ignored in automatic mode and when the value equals the current name. The hyphenated
            // pixel label switches to the theoretic value through
            // AdjustTheoreticScalingValue(true). Any other name gets Scaling.Extension appended
            // again, reversing the getter's cut, and is activated by file name.
            set {
                if (this.ActiveScalingName != value) {
                    if (!AutomaticScaling)
                        if (value == "-" + Localizer.Instance.GetString("ScalingStatusBar_" + ScalingType.Pixel, ScalingType.Pixel.ToString()) + "-") {
                            LiMiScalingManager.Instance.AdjustTheoreticScalingValue(true);
                            LiMiScalingManager.Instance.SendScalingsToCalibrationManager();
                        } else
                            LiMiScalingManager.Instance.SetActiveScaling(value + Scaling.Extension);
                }
            }
        }

        /// <summary>
        /// Setting looks the name up in a newly built ScalingsWithDetails list, whose getter may
        /// already reselect. An unknown name leaves the selection unchanged.
        /// </summary>
        public string SelectedScalingName {
            get {
                if(this.SelectedScaling != null) 
                    return this.SelectedScaling.DisplayName;
                return null;
            }
            set {
                foreach (var s in this.ScalingsWithDetails) {
                    if (s.DisplayName == value) {
                        this.SelectedScaling = s;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Active pixel size in X, formatted in the current unit; empty when no scaling is active.
        /// </summary>
        public string ActiveScalingValueX {
            get {
                return GetScalingValue(ActiveScaling, ActiveMeasuredUnit, ImageDimension.X);
            }
        }

        public string ActiveScalingValueY {
            get {
                return GetScalingValue(ActiveScaling, ActiveMeasuredUnit, ImageDimension.Y);
            }
        }

        /// <summary>
        /// Chooses the explanation from the active type: missing hardware configuration, the stored
        /// pixel scaling, measured or calibrated with its name, calculated from one or several
        /// scalings, or pixel scaling from the configuration.
        /// </summary>
        public string ActiveScalingInformation {
            get {
                string information = string.Empty;
                if (LiMiScalingManager.Instance.ActiveScaling == null && !LiMiScalingManager.Instance.IsRequiredHardwareConfigured) {
                    information = Localizer.Instance.GetString("ScalingStatusBar_InfoRequiredHardwareNotSet", "Because not all required hardware configuration is set, pixel scaling is used.");
                } else if (LiMiScalingManager.Instance.ActiveScaling != null) {
                    if (ActiveScalingName == "Pixel") {
                        information = Localizer.Instance.GetString("ScalingStatusBar_PixelScaling", "pixel scaling");
                    } else if (LiMiScalingManager.Instance.ActiveScalingType == ScalingType.Measured) {
                        information = Localizer.Instance.GetString("ScalingStatusBar_MeasuredScaling", "measured scaling") + ": " + ActiveScalingName;
                    } else if (LiMiScalingManager.Instance.ActiveScalingType == ScalingType.Calibrated) {
                        information = Localizer.Instance.GetString("ScalingStatusBar_CalibratedScaling", "calibrated scaling") + ": " + ActiveScalingName;
                    } else if (LiMiScalingManager.Instance.ActiveScalingType == ScalingType.Theoretic) {
                        // A semicolon in a calculated scaling's name marks that it is based on
                        // more than one measured scaling, and selects the plural wording.
                        if (LiMiScalingManager.Instance.ActiveScaling.Name.Contains(";")) {
                            information = Localizer.Instance.GetString("ScalingStatusBar_InfoBasedOnScalings", "calculated based on measured scalings") + ": " + ActiveScaling.Name;
                        } else {
                            information = Localizer.Instance.GetString("ScalingStatusBar_InfoBasedOnScaling", "calculated based on the measured scaling") + ": " + ActiveScaling.Name;
                        }
                    } else if (LiMiScalingManager.Instance.ActiveScalingType == ScalingType.Pixel) {
                        if (!LiMiScalingManager.Instance.IsRequiredHardwareConfigured) {
                            information = Localizer.Instance.GetString("ScalingStatusBar_InfoRequiredHardwareNotSet", "Because not all required hardware configuration is set, pixel scaling is used.");
                        } else {
                            information = Localizer.Instance.GetString("ScalingStatusBar_InfoBasedOnConfiguration", "calculated based on the hardware configuration");
                        }
                    }
                }
                // In manual mode the pixel sizes are put in front, for example "0.65 µm/px -
                // measured scaling: Name", or "0.65 µm/px x 0.70 µm/px - ..." when the formatted X
                // and Y differ.
                if(!AutomaticScaling)
                    if (ActiveScalingValueY != null && ActiveScalingValueX != ActiveScalingValueY) {
                        information = ActiveScalingValueX + " x " + ActiveScalingValueY + " - " + information;
                    } else {
                        information = ActiveScalingValueX + " - " + information;
                    }
                return information;

            }
        }
        #endregion

        #region on Settings

        /// <summary>
        /// The unit is held by the manager. A real change is also sent to the calibration manager,
        /// and the manager's DefaultMeasuredUnit notice, handled below, reformats the shown values.
        /// </summary>
        public ScalingMeasuredUnit ActiveMeasuredUnit {
            get {
                return LiMiScalingManager.Instance.DefaultMeasuredUnit;
            }
            set {
                if (LiMiScalingManager.Instance.DefaultMeasuredUnit != value) {
                    LiMiScalingManager.Instance.DefaultMeasuredUnit = value;
                    LiMiScalingManager.Instance.SendScalingsToCalibrationManager();
                }                 
            }
        }


        /// <summary>
        /// Switching on lets the manager pick the active scaling, sets that scaling's default unit
        /// and raises ActiveScaling on the manager, so the handler below refreshes everything.
        /// Switching off only refreshes the name and information, which now show the manual form.
        /// Either way the state is sent to the calibration manager and the mode-dependent flags are
        /// raised. An unchanged value does nothing.
        /// </summary>
        public bool AutomaticScaling {
            get {
                return LiMiScalingManager.Instance.AutomaticScaling;
            }
            set {
                if (LiMiScalingManager.Instance.AutomaticScaling != value) {
                    LiMiScalingManager.Instance.AutomaticScaling = value;
                    if (value) {
                        LiMiScalingManager.Instance.SetActiveScaling();
                        ScalingManager.SetDefaultMeasuredUnitToScaling(LiMiScalingManager.Instance.ActiveScaling);
                        LiMiScalingManager.Instance.RaisePropertyChanged("ActiveScaling");
                    } else {
                        OnPropertyChanged("ActiveScalingName");
                        OnPropertyChanged("ActiveScalingInformation");
                    }
                    LiMiScalingManager.Instance.SendScalingsToCalibrationManager();
                    OnPropertyChanged("AutomaticScaling");
                    OnPropertyChanged("IsAutomaticScalingOff");
                    OnPropertyChanged("AutomaticScalingAndContainsRelevantYValue");
                }
            }
        }

        /// <summary>
        /// Inverse of AutomaticScaling for bindings; the AutomaticScaling setter raises its change.
        /// </summary>
        public bool IsAutomaticScalingOff {
            get {
                return !LiMiScalingManager.Instance.AutomaticScaling;
            }
        }

        /// <summary>
        /// Width of the Y column: 100 when the last built list had a distance Y value, otherwise 0
        /// to hide the column.
        /// </summary>
        public double MaxWidthOfScalingValueY {
            get {
                if (existScalingValueY) {
                    return 100;
                }
                return 0;
            }
        }

        /// <summary>
        /// Compares the formatted texts, so X and Y values that differ only beyond the shown
        /// decimals count as equal.
        /// </summary>
        public bool AutomaticScalingAndContainsRelevantYValue {
            get {
                return LiMiScalingManager.Instance.AutomaticScaling && ActiveScalingValueX != ActiveScalingValueY;
            }
        }

        /// <summary>
        /// Same text comparison without the automatic-mode condition.
        /// </summary>
        public bool ContainsRelevantYValue {
            get {
                return ActiveScalingValueX != ActiveScalingValueY;
            }
        }

        /// <summary>
        /// Plain flag without change notification, read by StartScalingCreation.
        /// </summary>
        public bool UseActiveImage {
            get {
                return useActiveImage;
            }
            set {
                useActiveImage = value;
            }
        }

        public bool OverwriteScaling {
            get {
                return overwriteScaling;
            }
            set {
                overwriteScaling = value;
            }
        }

        /// <summary>
        /// Raises AutomaticModeOnly on every set.
        /// </summary>
        public bool AutomaticModeOnly {
            get {
                return automaticModeOnly;
            }
            set {
                automaticModeOnly = value;
                OnPropertyChanged("AutomaticModeOnly");
            }
        }

        #endregion

        #region RefreshScalings

        /// <summary>
        /// Loads the data file list on first read through RefreshDataFileInfos and returns the
        /// cached list after that.
        /// </summary>
        public DocumentInfoCollection DataFileInfos {
            get {
                if (infos == null)
                    RefreshDataFileInfos();
                return infos;
            }
        }


        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Formats one axis of a scaling as text with a per-pixel unit. A null scaling gives an
        /// empty string, and a non-distance unit item gives "1 px/px". Values of 1 or more use the
        /// culture's default fixed-point format. Smaller values are first written in exponent
        /// notation; the last three characters, the exponent digits without sign, are read as n,
        /// and the value is written again with n+1 decimals.
        /// </summary>
        public static string GetScalingValue(Scaling scaling, ScalingMeasuredUnit measuredUnit, ImageDimension dim) {
            string result = string.Empty;
            if (scaling != null) {                
                string format;
                UnitItem ui = scaling[dim];
                if (ui.GetType() == typeof(DistanceUnitItem)) {
                    DistanceUnitItem dui = scaling[dim] as DistanceUnitItem;
                    switch (measuredUnit) {
                        case ScalingMeasuredUnit.Meters:
                            if (dui.TotalMeters >= 1) {
                                result = (String.Format(CultureInfo.CurrentCulture, "{0:F}", dui.TotalMeters) + " n/px");
                            } else {
                                // Example for every unit branch: 0.0123 is written as
                                // 1.230000E-002, the last three characters give 2, and F3 yields
                                // 0.012, two significant digits. Zero gives an exponent of 000 and
                                // so one decimal, 0.0.
                                result = String.Format(CultureInfo.CurrentCulture, "{0:E}", dui.TotalMeters);
                                format = result.Substring(result.Length - 3);
                                int i = Convert.ToInt32(format) + 1;
                                format = i.ToString();
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F"+ format +"}", dui.TotalMeters) + " m/px";
                            }
                            break;
                        case ScalingMeasuredUnit.Micrometers:
                            if (dui.TotalMicrometers >= 1) {
                                result = (String.Format(CultureInfo.CurrentCulture, "{0:F}", dui.TotalMicrometers) + " µm/px");
                            } else {
                                result = String.Format(CultureInfo.CurrentCulture, "{0:E}", dui.TotalMicrometers);
                                format = result.Substring(result.Length - 3);
                                int i = Convert.ToInt32(format) + 1;
                                format = i.ToString();
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F"+ format +"}", dui.TotalMicrometers) + " µm/px";
                            }
                            break;
                        case ScalingMeasuredUnit.Centimeters:
                            if (dui.TotalCentimeters >= 1) {
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F}", dui.TotalCentimeters) + " cm/px";
                            } else {
                                result = String.Format(CultureInfo.CurrentCulture, "{0:E}", dui.TotalCentimeters);
                                format = result.Substring(result.Length - 3);
                                int i = Convert.ToInt32(format) + 1;
                                format = i.ToString();
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F"+ format +"}", dui.TotalCentimeters) + " cm/px";
                            }
                            break;
                        case ScalingMeasuredUnit.Millimeters:
                            if (dui.TotalMillimeters >= 1) {
                                result = (String.Format(CultureInfo.CurrentCulture, "{0:F}", dui.TotalMillimeters) + " mm/px");
                            } else {
                                result = String.Format(CultureInfo.CurrentCulture, "{0:E}", dui.TotalMillimeters);
                                format = result.Substring(result.Length - 3);
                                int i = Convert.ToInt32(format) + 1;
                                format = i.ToString();
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F"+ format +"}", dui.TotalMillimeters) + " mm/px";
                            }
                            break;
                        case ScalingMeasuredUnit.Nanometers:
                            if (dui.TotalNanometers >= 1) {
                                result = (String.Format(CultureInfo.CurrentCulture, "{0:F}", dui.TotalNanometers) + " nm/px");
                            } else {
                                result = String.Format(CultureInfo.CurrentCulture, "{0:E}", dui.TotalNanometers);
                                format = result.Substring(result.Length - 3);
                                int i = Convert.ToInt32(format) + 1;
                                format = i.ToString();
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F"+ format +"}", dui.TotalNanometers) + " nm/px";
                            }                            
                            break;
                        case ScalingMeasuredUnit.Inches:
                            if (dui.TotalInches >= 1) {
                                result = (String.Format(CultureInfo.CurrentCulture, "{0:F}", dui.TotalInches) + " inch/px");
                            } else {
                                result = String.Format(CultureInfo.CurrentCulture, "{0:E}", dui.TotalInches);
                                format = result.Substring(result.Length - 3);
                                int i = Convert.ToInt32(format) + 1;
                                format = i.ToString();
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F"+ format +"}", dui.TotalInches) + " inch/px";
                            }                            
                            break;
                        case ScalingMeasuredUnit.Mils:
                            if (dui.TotalMils >= 1) {
                                result = (String.Format(CultureInfo.CurrentCulture, "{0:F}", dui.TotalMils) + " mil/px");
                            } else {
                                result = String.Format(CultureInfo.CurrentCulture, "{0:E}", dui.TotalMils);
                                format = result.Substring(result.Length - 3);
                                int i = Convert.ToInt32(format) + 1;
                                format = i.ToString();
                                result = String.Format(CultureInfo.CurrentCulture, "{0:F"+ format +"}", dui.TotalMils) + " mil/px";
                            }                            
                            break;
                    }
                } else {
                    // Non-distance units have no physical size, so the text states one pixel per
                    // pixel.
                    result = "1 px/px";
                }                
            }
            return result;
        }

        /// <summary>
        /// Opens the window registered under the name Scaling.
        /// </summary>
        public void ShowScalingWindow() {
            ApplicationContext.ShowWindow(ScalingInitializationSectionName);
        }

        /// <summary>
        /// With UseActiveImage set and an image already current, the wizard starts on that image
        /// directly. Otherwise a single file is chosen, opened as the current document and added to
        /// the recent files, and the wizard starts on that document. Cancelling the dialog does
        /// nothing.
        /// </summary>
        public void StartScalingCreation() {
            if (UseActiveImage && DocumentContainerArea.Instance.CurrentDocumentContainer != null && DocumentContainerArea.Instance.CurrentDocumentContainer.Document is ImageDocument) {
                SetScalingWizardForCurrentDocument();
            } else {
                OpenFileDialog fdlg = new OpenFileDialog();
                fdlg.Title = Localizer.Instance.GetString("ScalingStatusBar_OpenFile", "Open file for interactive scaling");
                fdlg.Multiselect = false;
                fdlg.FilterIndex = 1;
                CommonFileDialogFilterCollection filters = new CommonFileDialogFilterCollection();
                filters.Add(new CommonFileDialogFilter(Localizer.Instance.GetString("ImageProcessing_DlgAddFilesFilterExpr", "All Files"), "*"));
                fdlg.Filter = filters.ToString();
                bool? dialogResult = fdlg.ShowDialog(System.Windows.Application.Current.MainWindow, "ImagePath");
                if (dialogResult.HasValue && dialogResult.Value) {
                    DocumentContainerArea.Instance.Open(fdlg.FileName);
                    ConfigurationManager.Instance.RecentFiles.Add(new RecentFile(fdlg.FileName));
                    SetScalingWizardForCurrentDocument();
                }
            }
        }

        /// <summary>
        /// Requires a selection, as guarded by CanDelete. Deleting the active scaling asks first
        /// and then lets the manager choose a new active scaling; any other selected scaling is
        /// deleted without a question.
        /// </summary>
        public void Delete() {
            if (this.SelectedScaling.Scaling == ActiveScaling) {
                // Name shown in the question, without the file extension.
                string Name = ActiveScaling.Name.Substring(0, ActiveScaling.Name.Length - Scaling.Extension.Length);
                MessageBoxResult result = ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScalingStatusBar_MessageDelete", "Do you want to delete the active scaling '{0}'?", Name),
                    Localizer.Instance.GetString("ScalingStatusBar_DeleteScaling", "Delete Scaling"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes) {
                    LiMiScalingManager.Instance.DeleteScaling(SelectedScaling.Scaling);
                    LiMiScalingManager.Instance.SetActiveScaling();
                }
            } else {
                LiMiScalingManager.Instance.DeleteScaling(SelectedScaling.Scaling);
            }
        }

        /// <summary>
        /// Requires an active scaling. After confirmation the manager deletes it and picks a new
        /// active scaling; No leaves everything unchanged.
        /// </summary>
        public void DeleteActiveScaling() {
            string Name = ActiveScaling.Name.Substring(0, ActiveScaling.Name.Length - Scaling.Extension.Length);
            MessageBoxResult result = ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScalingStatusBar_MessageDelete", "Do you want to delete the active scaling '{0}'?", Name),
                Localizer.Instance.GetString("ScalingStatusBar_DeleteScaling", "Delete Scaling?"),
                MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes) {                
                LiMiScalingManager.Instance.DeleteScaling(ActiveScaling);
                LiMiScalingManager.Instance.SetActiveScaling();
            }
        }

        /// <summary>
        /// The dialog starts on the selected scaling's file in the scaling folder. The chosen full
        /// path goes to the manager, which does the renaming. Cancelling changes nothing.
        /// </summary>
        public void RenameScaling() {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = Localizer.Instance.GetString("ScalingStatusBar_RenameScaling", "rename scaling");
            dlg.FilterIndex = 1;
            dlg.Filter = fileDialogFilter;
            dlg.FileName = LiMiScalingManager.Instance.ScalingPath + SelectedScaling.Scaling.FileName;
            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow, LiMiScalingManager.Instance.ScalingPath);
            if (result.HasValue && result.Value) {
                LiMiScalingManager.Instance.RenameScaling(SelectedScaling.Scaling, dlg.FileName);
            }
        }

        /// <summary>
        /// Several files can be imported at once. Each is opened into a temporary collection and
        /// saved through the manager under its name without extension.
        /// </summary>
        public void Import() {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = LiMiScalingManager.Instance.ScalingPath;
            dlg.Title = Localizer.Instance.GetString("ScalingStatusBar_ImportScaling", "Import Scaling");
            dlg.Multiselect = true;
            dlg.FilterIndex = 1;
            dlg.Filter = fileDialogFilter;
            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);

            if (result.HasValue && result.Value) {
                var scalings = new ScalingCollection();
                int counter = 0;
                // counter indexes the temporary collection, so each Open is expected to append
                // exactly one scaling, in file order.
                foreach (var FileName in dlg.FileNames) {
                    scalings.Open(FileName);
                    var fileName = scalings[counter].Name.Substring(0, scalings[counter].Name.Length - Scaling.Extension.Length);
                    // A stored scaling with the same hardware configuration triggers a question.
                    // Yes saves with the overwrite flag, No saves alongside it, and Cancel skips
                    // only this file while the loop goes on with the next.
                    var scalingDuplicate = (this.Scalings != null) ? this.Scalings.GetScalingEqualsHardware(scalings[counter]) : null;
                    if (scalingDuplicate != null) {
                        var resultOverwrite = ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScalingStatusBar_MessageImportOverwrite", "There exists already one scaling with the same hardware configuration as in the imported image. Do you like to overwrite the existing scaling: '{0}'?", scalingDuplicate.Name.Substring(0, scalingDuplicate.Name.Length - Scaling.Extension.Length)),
                            Localizer.Instance.GetString("ScalingStatusBar_OverwriteScaling", "overwrite scaling?"),
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (resultOverwrite == MessageBoxResult.Yes) {
                            LiMiScalingManager.Instance.SaveScaling(scalings[counter], fileName, string.Empty, true);
                        } else if (resultOverwrite == MessageBoxResult.No) {
                            LiMiScalingManager.Instance.SaveScaling(scalings[counter], fileName, string.Empty);
                        }
                    } else {
                        LiMiScalingManager.Instance.SaveScaling(scalings[counter], fileName, string.Empty);
                    }
                    counter++;
                }
            }
        }

        /// <summary>
        /// Exports the selected scaling to the path chosen in the dialog, which starts on its file
        /// in the scaling folder.
        /// </summary>
        public void Export() {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = Localizer.Instance.GetString("ScalingStatusBar_ExportScaling", "export scaling");
            dlg.FilterIndex = 1;
            dlg.Filter = fileDialogFilter;
            dlg.FileName = Path.Combine(LiMiScalingManager.Instance.ScalingPath, SelectedScaling.Scaling.FileName);
            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow, LiMiScalingManager.Instance.ScalingPath);
            if (result.HasValue && result.Value) {
                ScalingManager.ExportScaling(SelectedScaling.Scaling, dlg.FileName);
            }
        }

        /// <summary>
        /// Same as Export but for the active scaling; the dialog starts with its file name only and
        /// requires an active scaling.
        /// </summary>
        public void ExportActiveScaling() {

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = Localizer.Instance.GetString("ScalingStatusBar_ExportScaling", "export scaling");
            dlg.FilterIndex = 1;
            dlg.Filter = fileDialogFilter;
            dlg.FileName = ActiveScaling.FileName;
            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow, LiMiScalingManager.Instance.ScalingPath);
            if (result.HasValue && result.Value) {
                ScalingManager.ExportScaling(ActiveScaling, dlg.FileName);
            }

        }

        /// <summary>
        /// Pixel entries switch to manual mode and to the theoretic value. Other entries set the
        /// type before the scaling, so the ActiveScaling notice handled below already finds the
        /// matching type. The unit is then taken from the X axis, and automatic mode is turned off.
        /// Nothing happens without a selection.
        /// </summary>
        public void ActivateScaling() {
            if (selectedScaling != null) {
                if (selectedScaling.Type == ScalingType.Pixel) {
                    AutomaticScaling = false;
                    LiMiScalingManager.Instance.AdjustTheoreticScalingValue(true);
                    // Raised again so bindings re-read the selection after the switch.
                    OnPropertyChanged("SelectedScaling");
                } else {
                    LiMiScalingManager.Instance.ActiveScalingType = selectedScaling.Type;
                    LiMiScalingManager.Instance.ActiveScaling = selectedScaling.Scaling;
                    // The X unit item's DefaultUnitFormat is converted to the enum. Without an X
                    // unit item, the unit is set from the scaling itself instead.
                    UnitItem measuredUnit = selectedScaling.Scaling[ImageDimension.X];
                    if (measuredUnit != null) {
                            LiMiScalingManager.Instance.DefaultMeasuredUnit =
                            DistanceUnitItem.GetScalingMeasuredUnit(measuredUnit.DefaultUnitFormat);
                    } else {
                        ScalingManager.SetDefaultMeasuredUnitToScaling(selectedScaling.Scaling);
                    }
                    AutomaticScaling = false;
                }
                // Always sent at the end, even though the AutomaticScaling setter may already have
                // sent it.
                LiMiScalingManager.Instance.SendScalingsToCalibrationManager();
            }
        }

        /// <summary>
        /// Assigns a clone of the selected scaling, with its default unit set on the clone, to the
        /// current image. Needs a selection, as guarded by CanAssignScalingToImage.
        /// </summary>
        public void AssignScalingToImage() {
            Scaling toAssign = selectedScaling.Scaling.Clone();
            ScalingManager.SetDefaultMeasuredUnitToScaling(toAssign);
            AssignScalingToCurrentDocument(toAssign);
        }

        /// <summary>
        /// Does nothing for a null scaling or when the current document is not an ImageDocument.
        /// After setting the metadata it raises Scaling on the document and marks the document
        /// modified, so the change is shown and can be saved.
        /// </summary>
        public static void AssignScalingToCurrentDocument(Scaling scaling) {            
            if (scaling != null && DocumentContainerArea.Instance != null) {
                var imageDocument = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
                if (imageDocument != null) {
                    imageDocument.Metadata.Scaling = scaling;
                    imageDocument.RaisePropertyChanged(ScalingInitializationSectionName);
                    imageDocument.SetModified();
                }
            }
        }

        /// <summary>
        /// Same as AssignScalingToImage but with a clone of the active scaling, handed to
        /// ScalingManager's assignment method.
        /// </summary>
        public void AssignActiveScalingToImage() {
            Scaling toAssign = ActiveScaling.Clone();
            ScalingManager.SetDefaultMeasuredUnitToScaling(toAssign);
            ScalingManager.AssignScalingToCurrentDocument(toAssign);
        }

        #region RefreshScalings

        /// <summary>
        /// Both refresh methods force a new search for data files, replace the cache and raise
        /// DataFileInfos.
        /// </summary>
        public void RefreshAll() {
            infos = Scalings.FindDataFiles(FindFileModes.ForceRefresh);
            OnPropertyChanged("DataFileInfos");
        }

        public void RefreshDataFileInfos() {
            infos = Scalings.FindDataFiles(FindFileModes.ForceRefresh);
            OnPropertyChanged("DataFileInfos");
        }

        #endregion

        private void Application_BeginExit(object sender, EventArgs e) {
            SaveInitializationSettings();            
        }

        /// <summary>
        /// Automatic mode defaults to true, and Micrometer is the default passed to the unit
        /// converter. Both values go through the property setters, so differing values are sent to
        /// the calibration manager. In manual mode the saved active scaling name, stored with its
        /// extension, is activated.
        /// </summary>
        private void LoadInitializationSettings() {
            var s = InitializationSettings.Instance;
            AutomaticScaling = s.GetValue(ScalingInitializationSectionName, "AutomaticScaling", true);
            ActiveMeasuredUnit = PropertyConverter.GetEnumFromString<ScalingMeasuredUnit>(s.GetValue(ScalingInitializationSectionName, "ActiveMeasuredUnit", string.Empty), ScalingMeasuredUnit.Micrometers);
            if (!AutomaticScaling) { 
                var name = s.GetValue(ScalingInitializationSectionName, "ActiveScalingName", string.Empty);
                LiMiScalingManager.Instance.SetActiveScaling(name);
            }
        }

        /// <summary>
        /// Writes the mode and the unit as invariant enum text. The active name, with extension, is
        /// written only in manual mode, matching what LoadInitializationSettings reads back.
        /// </summary>
        private void SaveInitializationSettings() {
            var s = InitializationSettings.Instance;
            s.SetValue(ScalingInitializationSectionName, "AutomaticScaling", AutomaticScaling);
            s.SetValue(ScalingInitializationSectionName, "ActiveMeasuredUnit", PropertyConverter.GetInvariantStringFromEnum(ActiveMeasuredUnit));
            if(!AutomaticScaling)
                s.SetValue(ScalingInitializationSectionName, "ActiveScalingName", ActiveScaling.Name);
        }

        /// <summary>
        /// Shows the scaling wizard on the current document's 2D viewer. If the view info exists
        /// but its viewer is not created yet, the work is handed to
        /// DocumentViewConnector_PropertyChanged, which finishes once Viewer is set.
        /// </summary>
        private void SetScalingWizardForCurrentDocument() {
            if (DocumentContainerArea.Instance.CurrentDocumentContainer != null) {                              
                var viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];                
                if (viewInfo != null) {                    
                    var viewer = viewInfo.Viewer as Image2dViewModel;                    
                    if (viewer == null) {
                        DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)].PropertyChanged += DocumentViewConnector_PropertyChanged;
                        return;
                    }
                    viewer.IsScalingWizardVisible = true;
                    Scaling foundDuplicate=null;
                    if (this.Scalings != null) {
                        // A stored scaling with the same hardware as the image's scaling makes the
                        // user choose. Yes lets the wizard overwrite it, No creates a new one, and
                        // Cancel hides the wizard again and stops.
                        foundDuplicate = this.Scalings.GetScalingEqualsHardware(viewer.Scaling);                    
                    }
                    if (foundDuplicate != null) {
                        var result = ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScalingStatusBar_MessageOverwrite", "There is an existing scaling with the same hardware configuration as in the selected image. Would you like to overwrite the existing scaling: '{0}'?", foundDuplicate.Name.Substring(0, foundDuplicate.Name.Length - Scaling.Extension.Length)),
                            Localizer.Instance.GetString("ScalingStatusBar_OverwriteScaling", "Overwrite scaling?"), 
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (result == MessageBoxResult.Yes) {
                            viewer.ScalingWizard.OverwriteScaling = true;
                        } else if (result == MessageBoxResult.No) {
                            viewer.ScalingWizard.OverwriteScaling = false;
                        } else {
                            viewer.IsScalingWizardVisible = false;
                            return;                            
                        }
                    }
                    // Makes the first entry of the view info list current in its default
                    // collection view.
                    ICollectionView cv = CollectionViewSource.GetDefaultView(DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos);
                    if (cv != null)
                        cv.MoveCurrentToFirst();
                }
            }
        }

        /// <summary>
        /// Second half of SetScalingWizardForCurrentDocument, run when the view info reports
        /// Viewer. It shows the wizard and, without asking, sets overwrite when a stored scaling
        /// matches the image's optical devices. It unsubscribes only after a viewer was found, so
        /// earlier notices keep it waiting.
        /// </summary>
        private void DocumentViewConnector_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "Viewer") {
                var viewInfo = DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)];
                if (viewInfo != null) {                    
                    var viewer = viewInfo.Viewer as Image2dViewModel;
                    if (viewer != null) {
                        viewer.IsScalingWizardVisible = true;
                        if (this.Scalings != null && this.Scalings.ContainsScalingEqualsOpticalDevices(viewer.Scaling)) {
                            viewer.ScalingWizard.OverwriteScaling = true;
                        }

                        DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos[typeof(Image2dViewModel)].PropertyChanged -= DocumentViewConnector_PropertyChanged;
                        ICollectionView cv = CollectionViewSource.GetDefaultView(DocumentContainerArea.Instance.CurrentDocumentContainer.ViewInfos);
                        if (cv != null)
                            cv.MoveCurrentToFirst();
                    }
                }
            }
        }

        #endregion

        #region callback methods

        /// <summary>
        /// An ActiveScaling change refreshes every property derived from the active scaling, both
        /// lists and the active-scaling command states.
        /// </summary>
        private void LiMiScalingManagerInstance_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ActiveScaling") {
                OnPropertyChanged("ActiveScalingName");
                OnPropertyChanged("ActiveScalingValueX");
                OnPropertyChanged("ActiveScalingValueY");
                OnPropertyChanged("AutomaticScalingAndContainsRelevantYValue");
                OnPropertyChanged("ActiveScalingType");
                OnPropertyChanged("ActiveScalingInformation");
                OnPropertyChanged("CalculatedScalingsWithDetails");
                OnPropertyChanged("ScalingsWithDetails");
                OnPropertyChanged("CanDeleteActiveScaling");
                OnPropertyChanged("CanExportActiveScaling");
                OnPropertyChanged("CanAssignActiveScalingToImage");
            } else if (e.PropertyName == "DefaultMeasuredUnit") {
                this.OnPropertyChanged("ScalingsWithDetails");                
                if (selectedScaling != null) {
                    selectedScaling.ScalingValueX = GetScalingValue(selectedScaling.Scaling, LiMiScalingManager.Instance.DefaultMeasuredUnit, ImageDimension.X);
                    if ((selectedScaling.Scaling[ImageDimension.Y]).GetType() == typeof(DistanceUnitItem)) {
                        selectedScaling.ScalingValueY = GetScalingValue(selectedScaling.Scaling, LiMiScalingManager.Instance.DefaultMeasuredUnit, ImageDimension.Y);                        
                    }                    
                }
                if (ActiveScaling != null) {
                    ScalingManager.SetDefaultMeasuredUnitToScaling(ActiveScaling);
                    OnPropertyChanged("ActiveScaling");
                    LiMiScalingManager.Instance.RaisePropertyChanged("ActiveScaling");
                }
                this.OnPropertyChanged("SelectedScaling");                
                this.OnPropertyChanged("CalculatedScalingsWithDetails");
                this.OnPropertyChanged("ActiveScalingValueX");
                this.OnPropertyChanged("ActiveScalingValueY");
                this.OnPropertyChanged("ActiveMeasuredUnit");
            }
        }

        /// <summary>
        /// Adding, removing or replacing stored scalings rebuilds both lists and the Y column
        /// width.
        /// </summary>
        private void MeasuredScalings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            OnPropertyChanged("ScalingsWithDetails");
            OnPropertyChanged("Scalings");
            OnPropertyChanged("CalculatedScalingsWithDetails");
            OnPropertyChanged("MaxWidthOfScalingValueY");
        }

        /// <summary>
        /// Derived scalings appear only in the calculated list, so only that list and the width are
        /// raised.
        /// </summary>
        private void DeriveScalings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            OnPropertyChanged("CalculatedScalingsWithDetails");
            OnPropertyChanged("MaxWidthOfScalingValueY");
        }

        #endregion
    }
}
