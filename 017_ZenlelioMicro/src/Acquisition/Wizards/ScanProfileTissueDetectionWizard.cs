/*
 * Drives a one-step wizard that lets the user tune tissue detection for one queued slide at a time
 * and move back and forth through the slides waiting in preview trays. When a slide becomes
 * current, SetSlideItem copies its adapted scan profile and detected regions into wizard-owned
 * clones, and OpenPreviewImage loads its overview image; all edits and test runs act only on those
 * copies. UnsetOldSlideItem writes the copies back to the slide and rebuilds its tissue-detection
 * data, so it must run before every slide switch and on finish. The selected detection preset is
 * kept in step with the work profile's settings through SelectedTDSetting and a PropertyChanged
 * handler on the profile. Notifications from ScanManager refresh the slide counters while the
 * wizard is open, and closing detaches both handlers and releases the viewer and preview image.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Graphics;
using CyriTix.ViewModels;
using CyriTix;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Acquisition.Controls;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>   Scan Profile Wizard. </summary>
    [Wizard("ScanProfileTissueDetectionWizard")]
    public sealed class ScanProfileTissueDetectionWizard : WizardBase, IScanProfileWizard
    {
        // ******************************************************************
        #region [Attributes]

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileTissueDetectionWizard));
        /// <summary>
        /// Set from outside; while it is null, GetImage2dView and ViewInfos return null instead of
        /// reaching into it.
        /// </summary>
        private DocumentContainer documentContainer;
        private ScanProfileTissueDetectionWizardStepTissueDetection scanProfileTissueDetectionStepTissueDetection;
        /// <summary>
        /// The slide currently being edited; navigation starts from its tray and index, so it must
        /// be set before GetPreviousSlideItem or GetNextSlideItem runs.
        /// </summary>
        private SlideItem slideItem;
        private bool offlineMode;
        /// <summary>
        /// A clone of the slide's adapted profile; changes made in the wizard reach the slide only
        /// when UnsetOldSlideItem copies it back.
        /// </summary>
        private ScanProfile workScanProfile;
        private Rect prescanROIRect;
        private ImageDocument previewImage;
        private bool isPreviewImageAvailable;
        /// <summary>
        /// Cloned regions for the current slide, edited apart from the slide's own
        /// WorkElementCollection until UnsetOldSlideItem copies them back.
        /// </summary>
        private GraphicElementCollection workElementCollection;
        private SlideScannerTrayTypes currentSlideType;
        /// <summary>
        /// True when the current slide had no adapted profile before SetSlideItem created one from
        /// its base profile; on cancel OnWizardClosed uses it to remove that created profile again.
        /// </summary>
        private bool slideWithoutAdaptedProfile;
        /// <summary>
        /// Loaded lazily from ScanManager on the first read of TissueDetectionSettings and kept as
        /// the same instance afterwards.
        /// </summary>
        private PreScanSettingCollection tissueDetectionSettings;
        private PreScanSetting selectedTDSetting;
        /// <summary>
        /// One-shot flag: when true, the next non-null assignment to SelectedTDSetting fills that
        /// preset from the work profile and saves it instead of applying it to the profile.
        /// </summary>
        private bool newTDSettingCreation;
        private bool tissueDetectionLiveUpdate = true;
        
        #endregion Attributes

        // ******************************************************************
        #region [Constructor]

        /// <summary>   Scan Profile Wizard. </summary>
        public ScanProfileTissueDetectionWizard()
            : base(typeof(ScanProfileWizardMainControl), Localizer.Instance.GetString("ScanProfileWizard_WizardName", "Advanced Scan Profile Wizard"))
        {
            // Free step selection with tile presentation and windowed progress;
            // InitializeWizardSteps registers a single step.
            this.StepSelectionMode = WizardStepSelectionMode.FreeSelection;
            this.StepsPresentationMode = WizardStepsPresentationMode.Tiles;
            this.ProgressMode = WizardProgressMode.Windowed;
        }
        #endregion Constructor

        // ******************************************************************
        #region [Properties]

        public ScanProfileTissueDetectionWizardStepTissueDetection ScanProfileWizardStepTissueDetection
        {
            get
            {
                return scanProfileTissueDetectionStepTissueDetection;
            }
        }

        public DocumentContainer DocumentContainer
        {
            get
            {
                return documentContainer;
            }
            set
            {
                // Change notification is raised only when a different container instance is
                // assigned.
                if (documentContainer != value)
                {
                    documentContainer = value;
                    OnPropertyChanged("DocumentContainer");
                }
            }
        }

        /// <summary>
        /// Taken from the tuple passed in CustomData during InitializeCore; there is no setter.
        /// </summary>
        public bool IsOfflineMode
        {
            get
            {
                return this.offlineMode;
            }
        }

        /// <summary>   Gets the tissue detection settings. </summary>
        /// <value> The tissue detection settings. </value>
        public PreScanSettingCollection TissueDetectionSettings
        {
            get
            {
                // The first access pulls the shared collection from ScanManager and announces it;
                // AdjustTDSettings later reloads this same instance in place rather than replacing
                // it.
                if (tissueDetectionSettings == null)
                {
                    tissueDetectionSettings = ScanManager.Instance.TissueDetectionSettings;
                    OnPropertyChanged("TissueDetectionSettings");
                }

                return tissueDetectionSettings;
            }
        }

        /// <summary>   Gets or sets the selected tissue detection setting. </summary>
        /// <value> The selected tissue detection setting. </value>
        public PreScanSetting SelectedTDSetting
        {
            get
            {
                return this.selectedTDSetting;
            }
            set
            {
                // The field is assigned before the checks, so a null value clears the selection
                // without touching the work profile.
                this.selectedTDSetting = value;

                if (value != null)
                {
                    // Once the UI has flagged a new preset, this assignment copies the profile's
                    // current parameters into it and persists it; the flag is reset first so the
                    // next assignment applies presets normally.
                    if (this.NewTDSettingCreation == true)
                    {
                        this.NewTDSettingCreation = false;
                        this.selectedTDSetting.SetupFrom(this.WorkScanProfile.TissueDetectionSettings);
                        this.selectedTDSetting.Save();
                    }
                    else if (this.selectedTDSetting.Equals(this.WorkScanProfile.TissueDetectionSettings) == false)
                    {
                        // Choosing a different existing preset makes the preset object itself the
                        // work profile's settings, so later parameter edits act on that shared
                        // instance.
                        this.WorkScanProfile.TissueDetectionSettings = this.selectedTDSetting;
                    }
                }

                OnPropertyChanged("SelectedTDSetting");
            }
        }

        /// <summary>   Gets or sets the new tissue detection setting creation flag. </summary>
        /// <value> The new tissue detection setting creation flag. </value>
        public bool NewTDSettingCreation
        {
            get
            {
                return this.newTDSettingCreation;
            }
            set
            {
                this.newTDSettingCreation = value;
            }
        }

        /// <summary>   Gets or sets the tissue detection live update. </summary>
        /// <value> The tissue detection live update active indicator. </value>
        public bool TissueDetectionLiveUpdate
        {
            get
            {
                return tissueDetectionLiveUpdate;
            }
            set
            {
                this.tissueDetectionLiveUpdate = value;
                OnPropertyChanged("TissueDetectionLiveUpdate");
            }
        }

        public ScanProfile WorkScanProfile
        {
            get
            {
                return this.workScanProfile;
            }
            set
            {
                // Null assignments are ignored, so the property keeps the last profile that was
                // set.
                if (value != null)
                {
                    this.workScanProfile = value;
                    OnPropertyChanged("WorkScanProfile");
                }
            }
        }

        public TissueDetectionModes TissueDetectionMode
        {
            get
            {
                // Reads and writes go straight through to the work profile, so WorkScanProfile
                // must already be set.
                return this.WorkScanProfile.TissueDetectionMode;
            }
            set
            {
                if (this.WorkScanProfile.TissueDetectionMode != value)
                {
                    this.WorkScanProfile.TissueDetectionMode = value;

                    // The method text, the automatic flag and the RAC options all depend on the
                    // mode, so their bindings are refreshed together with it.
                    OnPropertyChanged("TissueDetectionMode");
                    OnPropertyChanged("TissueDetectionMethod");
                    OnPropertyChanged("UseAutomaticTissueDetection");
                    OnPropertyChanged("MakePrescanPreview");
                    OnPropertyChanged("UseRACCoarse");
                    OnPropertyChanged("UseRACFine");
                }
            }
        }

        public string TissueDetectionMethod
        {
            get
            {
                // Maps the profile's method to a localized label; any method value not listed here
                // falls back to the "Unknown" text.
                switch (this.WorkScanProfile.TissueDetectionMethod)
                {
                    case TissueDetectionMethods.ThresholdBased:
                        return Localizer.Instance.GetString("ScanProfileWizard_TDMethodThreshold", "Threshold based");
                    case TissueDetectionMethods.MarkerRecognition:
                        return Localizer.Instance.GetString("ScanProfileWizard_TDMethodMarker", "Marker recognition");
                    case TissueDetectionMethods.GeneratedGrid:
                        return Localizer.Instance.GetString("ScanProfileWizard_TDMethodGrid", "Use Grid definition");
                    default:
                        return Localizer.Instance.GetString("ScanProfileWizard_TDMethodUnknown", "Unknown");
                }
            }
        }

        public bool UseAutomaticTissueDetection
        {
            get
            {
                // Relies on the enum order: every mode ordered before Manually counts as automatic
                // detection, while Manually and anything after it do not.
                return this.WorkScanProfile.TissueDetectionMode < TissueDetectionModes.Manually;
            }
        }

        /// <summary>   Gets or sets a value indicating whether to use ROI coarse. </summary>
        /// <value> True if to use rac coarse, false if not. </value>
        public bool UseRACCoarse
        {
            get
            {
                return this.WorkScanProfile.UseRACCoarse;
            }
            set
            {
                // Writes through to the work profile and notifies only on an actual change;
                // UseRACFine below follows the same pattern.
                if (this.WorkScanProfile.UseRACCoarse != value)
                {
                    this.WorkScanProfile.UseRACCoarse = value;
                    OnPropertyChanged("UseRACCoarse");
                }
            }
        }

        /// <summary>   Gets or sets a value indicating whether to use ROI fine. </summary>
        /// <value> True if to use rac fine, false if not. </value>
        public bool UseRACFine
        {
            get
            {
                return this.WorkScanProfile.UseRACFine;
            }
            set
            {
                if (this.WorkScanProfile.UseRACFine != value)
                {
                    this.WorkScanProfile.UseRACFine = value;
                    OnPropertyChanged("UseRACFine");
                }
            }
        }

        /// <summary>   Gets or sets a value indicating whether this  is fluorescense. </summary>
        /// <value> True if this is fluorescense, false if not. </value>
        public bool IsFluorescense
        {
            get;
            set;
        }

        public bool IsMarkerRecognition
        {
            get
            {
                // Marker recognition applies only when the method is QuickMarker and the mode is
                // not Manually.
                return (this.WorkScanProfile.TissueDetectionMode != TissueDetectionModes.Manually) && (this.WorkScanProfile.TissueDetectionMethod == TissueDetectionMethods.MarkerRecognition);
            }
            set
            {
            }
        }

        public bool IsPreviewImageAvailable
        {
            get
            {
                return this.isPreviewImageAvailable;
            }
            set
            {
                this.isPreviewImageAvailable = value;
                OnPropertyChanged("IsPreviewImageAvailable");
            }
        }

        public bool IsManuallyGrid
        {
            get
            {
                return this.WorkScanProfile.TissueDetectionMethod == TissueDetectionMethods.GeneratedGrid;
            }
            set
            {
                // Switching the grid off always selects Threshold, even if the method was
                // QuickMarker before.
                this.WorkScanProfile.TissueDetectionMethod = value == true ? TissueDetectionMethods.GeneratedGrid : TissueDetectionMethods.ThresholdBased;
                OnPropertyChanged("IsManuallyGrid");
            }
        }

        public void TestTissueDetection()
        {
            // Only the Automatic and Interactive modes run a test; in any other mode the call does
            // nothing.
            if (this.WorkScanProfile.TissueDetectionMode == TissueDetectionModes.Automatic ||
                this.WorkScanProfile.TissueDetectionMode == TissueDetectionModes.Interactive)
            {
                StartTissueDetection("Tissue detection running");
            }
        }

        public void StartTissueDetection(string progressMessage)
        {
            // All existing result layers are cleared first so a new run does not mix with earlier
            // regions; PreviewImage must therefore be loaded before this is called.
            ShowProgress(progressMessage);

            // Remove actual result
            this.PreviewImage.Metadata.Layers.Clear();

            // Start Tissue detection
            SlideItem workSlide = (SlideData != null) ? SlideData : null;
            if (workSlide != null)
            {
                // Detection writes its result as layers on the preview image's metadata;
                // afterwards only the layer named "Annotation" stays visible, and the step control
                // is told to show the updated document.
                workSlide.ProcessSlidePreviewImage(this.PreviewImage, this.WorkScanProfile);

                foreach (var layer in this.PreviewImage.Metadata.Layers)
                {
                    layer.Visibility = layer.Name.Equals("Annotation") ? Visibility.Visible : Visibility.Hidden;
                }

                scanProfileTissueDetectionStepTissueDetection.SetNewDocument();
            }

            HideProgress();
        }

         /// <summary>
         /// A null path or a missing file is ignored, leaving the current preview image untouched.
         /// </summary>
         public void OpenPreviewImage(string previewImage)
        {
            // don't care if file doesn't exist
            if ((previewImage != null) && File.Exists(previewImage) == true)
            { 
                if (PreviewImage != null)
                {
                    // The earlier preview is closed and released before the new file is read.
                    PreviewImage.Close();
                    this.PreviewImage = null;
                }

                // open the image / load to preview image
                ImageDocument imageDoc = new ImageDocument();
                ImageOpeningOptions options = new ImageOpeningOptions();
                // The file is opened load-on-demand, and the wizard keeps a clone while the opened
                // document is closed in finally, so PreviewImage never refers to imageDoc itself.
                options.IsLoadOnDemand = true;
                try
                {
                    imageDoc.Open(previewImage, options);
                    this.PreviewImage = imageDoc.Clone();
                    this.IsPreviewImageAvailable = true;

                    // Same visibility rule as after a detection run: only the "Annotation" layer
                    // stays visible.
                    foreach (var layer in this.PreviewImage.Metadata.Layers)
                    {
                        if (layer.Name.Equals("Annotation"))
                        {
                            layer.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            layer.Visibility = Visibility.Hidden;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.IsPreviewImageAvailable = false;
                    log.InfoFormat("Preview image '{0}' could not be opened: {1}", previewImage, ex.Message);
                }
                finally
                {
                    // Runs whether opening succeeded or not, so the temporary document is always
                    // released.
                    imageDoc.Close();
                }
            }
        }

        public void CreateTissueDetectionElement()
        {
            // Hands the step the wizard's working region collection and preview image, so new
            // elements land in the copy that UnsetOldSlideItem later writes back.
            this.scanProfileTissueDetectionStepTissueDetection.CreateElement(this.WorkElementCollection, this.PreviewImage);
        }

        internal void AdjustTDSettings()
        {
            // reload TissueDetectionSettings
            this.TissueDetectionSettings.Clear();
            // Clearing first and then refreshing reloads the presets into the same collection
            // instance that bindings and SetupTissueDetectionSettings use.
            this.TissueDetectionSettings.Refresh(FindFileModes.None);
        }

        public Rect PrescanROIRect
        {
            get
            {
                return this.prescanROIRect;
            }
            set
            {
                // Set by SetupPreviewROIRect from the prescan experiment's "Frame" parameter and
                // passed to ProcessSlideTissueDetectionData when regions are written back.
                this.prescanROIRect = value;
            }
        }

        public ImageDocument PreviewImage
        {
            get
            {
                return this.previewImage;
            }
            set
            {
                // Plain assignment without change notification; callers announce
                // IsPreviewImageAvailable instead.
                if (this.previewImage != value)
                {
                    this.previewImage = value;
                }
            }
        }

        public int WhiteValue
        {
            get
            {
                // Full-scale value derived from the image's component bit depth: 8 bits give 2^8 =
                // 256, 16 bits give 65536. Requires a loaded preview image.
                return (int)Math.Pow(2, this.PreviewImage.Metadata.Information.Image.ComponentBitCount);
            }
        }

        public GraphicElementCollection WorkElementCollection
        {
            get

            {
                return this.workElementCollection;
            }
            set
            {
                this.workElementCollection = value;
            }
        }

        public bool SlideInPreviewPosition
        { 
            get
            {
                // Only these three tray types count as preview positions; the same set filters
                // trays in StatusInformation and in slide navigation.
                return (currentSlideType == SlideScannerTrayTypes.Tray100SlidesCart) || 
                       (currentSlideType == SlideScannerTrayTypes.TrayPreviewPosition) ||
                       (currentSlideType == SlideScannerTrayTypes.TrayReworkCart);
            }
        }

        public Image2dViewModel GetImage2dView()
        {
            if (DocumentContainer == null)
            {
                return null;
            }

            // Looks up the viewer registered for Image2dViewModel; the result is null if that
            // viewer is of another type.
            return this.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer as Image2dViewModel;
        }

        public bool SystemIsIdle
        {
            get
            {
                // The system counts as idle only once the scan manager is initialized as well.
                return ScanManager.Instance.IsInitialized && ScanManager.Instance.IsIdle;
            }
        }

        public string StatusInformation
        {
            get
            {
                // Counts selected slides in preview trays whose state is Preview or
                // PreviewFinished, in tray and then slide order, and records the current slide's
                // rank among them. Example: qualifying slides A, B and C with B current give "2 of
                // 3"; if the current slide does not qualify, the rank stays 0 and the text reads
                // "0 of 3".
                int iSlidesActive = 0;
                int iSlidesActualPos = 0;

                for (int i = 0; i < ScanManager.Instance.TrayItems.Count; i++)
                {
                    TrayItem workTray = ScanManager.Instance.TrayItems[i];

                    if (workTray.Type != SlideScannerTrayTypes.TrayPreviewPosition &&
                        workTray.Type != SlideScannerTrayTypes.TrayReworkCart &&
                        workTray.Type != SlideScannerTrayTypes.Tray100SlidesCart)
                        continue;

                    for (int j = 0; j < workTray.SlideItems.Count; j++)
                    {
                        SlideItem workSlide = workTray.SlideItems[j];

                        if (workSlide.IsSelectedforProcessing == false)
                            continue;

                        if (workSlide.SlideProcessingState == SlideState.Slide_Previewed ||
                            workSlide.SlideProcessingState == SlideState.Slide_Preview_InWork)
                        {
                            iSlidesActive++;

                            // SlideData is dereferenced here, so this property needs a current
                            // slide.
                            if (this.SlideData.Equals(workSlide))
                            {
                                iSlidesActualPos = iSlidesActive;
                            }

                        }
                    }
                }

                return iSlidesActualPos + Localizer.Instance.GetString("ScanProfileWizard_StatusOf", " of ") + iSlidesActive;
            }
        }

        public string StatusInformationPosition
        {
            get
            {
                // Built from the positions stored on the slide itself, SlideOnFramePos and then
                // FrameOnTrayPos, for example "Slide 3 of tray 2".
                return Localizer.Instance.GetString("ScanProfileWizard_StatusSlide", "Slide ") +
                       SlideData.SlideOnFramePos +
                       Localizer.Instance.GetString("ScanProfileWizard_StatusOfTray", " of tray ") +
                       SlideData.FrameOnTrayPos;
            }
        }

        public bool IsPreviousSlideAvailable
        {
            get
            {
                // Runs the full backward search on every read; ScanManager_PropertyChanged
                // re-announces this flag when the scanner position changes.
                if (GetPreviousSlideItem() != null)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsNextSlideAvailable
        {
            get
            {
                if (GetNextSlideItem() != null)
                {
                    return true;
                }

                return false;
            }
        }

        public SlideItem SlideData
        {
            get
            {
                // Read-only; it changes only through SetSlideItem.
                return slideItem;
            }
        }

        public List<long> GroupsWithNoAxioScanProfileAccess
        {
            get
            {
                // Returns the no-access group list of the "AxioScanProfile" category, or a new
                // empty list when that category is absent, so callers never receive null.
                if (GUIAccessRights.Instance.DocumentCategories.Contains("AxioScanProfile"))
                {
                    return GUIAccessRights.Instance.DocumentCategories["AxioScanProfile"].NoAccess;
                }
                else
                {
                    return new List<long>();
                }
            }
        }
        #endregion Properties

        // ******************************************************************
        #region [Public methodes]

        public SlideItem GetPreviousSlideItem()
        {
            // Locates the current slide's tray through its FrameOnTrayPos and the slide's index
            // within that tray before searching backward.
            TrayItem tray = ScanManager.Instance.GetTrayItem(this.slideItem.FrameOnTrayPos);

            int iActualTrayPos = ScanManager.Instance.TrayItems.IndexOf(tray);
            int iActualSlidePos = tray.SlideItems.IndexOf(this.slideItem);
            // Walks trays from the current one down to index 0. In the current tray the scan
            // starts one slot before the current slide, in earlier trays at their last slot; a
            // current slide at index 0 gives a start of -1, so the search moves straight to
            // earlier trays. The first selected slide in Preview or PreviewFinished state is
            // returned, or null when none precedes.
            for (int iTrayPos = iActualTrayPos; iTrayPos >= 0; iTrayPos--)
            {
                TrayItem workTray = ScanManager.Instance.TrayItems[iTrayPos];
                if (workTray.Type != SlideScannerTrayTypes.TrayPreviewPosition &&
                    workTray.Type != SlideScannerTrayTypes.TrayReworkCart &&
                    workTray.Type != SlideScannerTrayTypes.Tray100SlidesCart)
                    continue;

                int iStart = workTray.SlideItems.Count - 1;
                if (iTrayPos == iActualTrayPos)
                {
                    iStart = iActualSlidePos - 1;
                }

                for (int iSlidePos = iStart; iSlidePos >= 0; iSlidePos--)
                {
                    SlideItem workSlide = workTray.SlideItems[iSlidePos];
                    if (workSlide.IsSelectedforProcessing == false)
                        continue;

                    if (workSlide.SlideProcessingState == SlideState.Slide_Previewed ||
                        workSlide.SlideProcessingState == SlideState.Slide_Preview_InWork)
                    {
                        return workSlide; 
                    }
                }
            }

            return null;
        }

        public SlideItem GetNextSlideItem()
        {            
            // Mirror of GetPreviousSlideItem that searches forward from the current slide to the
            // last tray.
            TrayItem tray = ScanManager.Instance.GetTrayItem(this.slideItem.FrameOnTrayPos);

            int iActualTrayPos = ScanManager.Instance.TrayItems.IndexOf(tray);
            int iActualSlidePos = tray.SlideItems.IndexOf(this.slideItem);
            for (int iTrayPos = iActualTrayPos; iTrayPos < ScanManager.Instance.TrayItems.Count; iTrayPos++)
            {
                TrayItem workTray = ScanManager.Instance.TrayItems[iTrayPos];
                if (workTray.Type != SlideScannerTrayTypes.TrayPreviewPosition &&
                    workTray.Type != SlideScannerTrayTypes.TrayReworkCart &&
                    workTray.Type != SlideScannerTrayTypes.Tray100SlidesCart)
                    continue;

                int iStart = 0;
                if (iTrayPos == iActualTrayPos)
                {
                    // In the current tray the scan starts just after the current slide and later
                    // trays start at 0; a slide that is last in its tray gives a start equal to
                    // Count, so the inner loop is skipped.
                    iStart = iActualSlidePos + 1;
                }
                for (int iSlidePos = iStart; iSlidePos < workTray.SlideItems.Count; iSlidePos++)
                {
                    SlideItem workSlide = workTray.SlideItems[iSlidePos];
                    if (workSlide.IsSelectedforProcessing == false)
                        continue;

                    if (workSlide.SlideProcessingState == SlideState.Slide_Previewed ||
                        workSlide.SlideProcessingState == SlideState.Slide_Preview_InWork)
                    {
                        return workSlide;
                    }
                }
            }
            return null;
        }

        public void StepToPreviousSlide()
        {
            // Does nothing when no earlier slide exists, so the current slide's edits stay in the
            // wizard until the next switch or finish.
            var slidePrev = GetPreviousSlideItem();
            if (slidePrev != null)
            {
                // unset old 
                UnsetOldSlideItem();

                // The old slide must be written back before SetSlideItem replaces the slide, the
                // work profile and the region clones; swapping these two calls would lose the
                // edits.
                SetSlideItem(slidePrev);

                // Open preview image
                string previewFilename = null;
                if ((SlideData != null) && string.IsNullOrEmpty(SlideData.Name) == false)
                { 
                    // A slide without a name leaves previewFilename null, which OpenPreviewImage
                    // skips, so the previous preview stays loaded.
                    previewFilename = SlideData.ImageFile(ScanImages.Preview, false);
                }
                OpenPreviewImage(previewFilename);

                // The counters, navigation flags and the profile binding all depend on the new
                // slide.
                OnPropertyChanged("StatusInformation");
                OnPropertyChanged("StatusInformationPosition");
                OnPropertyChanged("IsPreviousSlideAvailable");
                OnPropertyChanged("IsNextSlideAvailable");
                OnPropertyChanged("WorkScanProfile");
            }
        }

        public void StepToNextSlide()
        {
            var slideNext = GetNextSlideItem();
            if (slideNext != null)
            {
                // unset old 
                UnsetOldSlideItem();

                // Same write-back-then-load order as StepToPreviousSlide.
                SetSlideItem(slideNext);

                // Open preview image
                string previewFilename = null;
                if ((SlideData != null) && string.IsNullOrEmpty(SlideData.Name) == false)
                {
                    previewFilename = SlideData.ImageFile(ScanImages.Preview, false);
                }
                OpenPreviewImage(previewFilename);

                OnPropertyChanged("StatusInformation");
                OnPropertyChanged("StatusInformationPosition");
                OnPropertyChanged("IsPreviousSlideAvailable");
                OnPropertyChanged("IsNextSlideAvailable");
                OnPropertyChanged("WorkScanProfile");
            }
        }
        #endregion Public methodes

        // ******************************************************************
        #region [Private methodes]

        private void SetSlideItem(SlideItem newSlideItem)
        {
            this.slideItem = newSlideItem;

            // Availability is reset here and set again below only when the slide has already
            // finished a preview.
            this.IsPreviewImageAvailable = false;
            this.currentSlideType = SlideData.SlideOnFrameType;

            // Remembers whether the slide arrived without an adapted profile; OnWizardClosed reads
            // this on cancel.
            this.slideWithoutAdaptedProfile = (SlideData.AdaptedProfile2Use == null);
            if (this.slideWithoutAdaptedProfile == false)
            {
                // The wizard edits a clone, so the slide's stored profile is untouched until
                // UnsetOldSlideItem.
                this.WorkScanProfile = SlideData.AdaptedProfile2Use.Clone() as ScanProfile;
            }
            else
            {
                if (SlideData.Profile2Use != null)
                {
                    // Without an adapted profile, one is derived from the base profile, adapted by
                    // the slide, and then cloned again for editing; if the slide has neither
                    // profile, WorkScanProfile keeps its previous value.
                    SlideData.AdaptedProfile2Use = SlideData.Profile2Use.Clone() as ScanProfile;
                    SlideData.AdaptProfile();

                    this.WorkScanProfile = SlideData.AdaptedProfile2Use.Clone() as ScanProfile;
                }
            }

            // A fresh collection each time, with elements cloned one by one, so edits in the
            // wizard never change the slide's elements directly.
            this.WorkElementCollection = new GraphicElementCollection();
            if (SlideData.WorkElementCollection != null)
            {
                foreach (var element in SlideData.WorkElementCollection)
                {
                    var newElement = element.Clone();
                    this.WorkElementCollection.Add(newElement);
                }
            }

            // Relies on SlideState order: PreviewFinished and every later state mean that a
            // preview image exists.
            if ((SlideData != null) &&
                (SlideData.SlideProcessingState >= SlideState.Slide_Previewed))
            {
                this.IsPreviewImageAvailable = true;
            }

            // Both setups read WorkScanProfile, so they must follow the profile assignment above.
            this.SetupPreviewROIRect();
            SetupTissueDetectionSettings();

            // UnsetOldSlideItem removes this handler before the profile is replaced; removing a
            // newly created delegate works because delegates compare equal by target and method.
            this.WorkScanProfile.PropertyChanged +=  new PropertyChangedEventHandler(OnWorkScanProfilePropertyChanged);
        }

        private void UnsetOldSlideItem()
        {
            // No-op until a slide has been set.
            if (SlideData != null)
            {
                // Remove wizard parameters
                this.WorkScanProfile.RemoveWizardParameters();

                // remember changed ScanProfile
                this.WorkScanProfile.PropertyChanged -= new PropertyChangedEventHandler(OnWorkScanProfilePropertyChanged);
                // After wizard parameters were stripped and the handler detached, the slide
                // receives its own clone of the edited profile and is marked as having a modified
                // profile.
                SlideData.AdaptedProfile2Use = this.WorkScanProfile.Clone() as ScanProfile;
                SlideData.HasModifiedProfile = true;

                // remember changed TissueDetection
                SlideData.WorkElementCollection.Clear();

                // update preview and work elements
                var firstLayer = SlideData.PreviewGraphicLayerCollection[0];
                // The slide's regions and its first preview layer are both rebuilt from the
                // wizard's working elements; each clone gets a stroke thickness of 2.0, and the
                // same clone instance goes into both collections.
                if (firstLayer != null)
                {
                    firstLayer.Elements.Clear();
                }

                foreach (var element in WorkElementCollection)
                {
                    var newElement = element.Clone();
                    newElement.StrokeThickness = 2.0;

                    SlideData.WorkElementCollection.Add(newElement);
                    if (firstLayer != null)
                    {
                        firstLayer.Elements.Add(newElement);
                    }
                }
                // Reassigns the layer collection to itself through its property after its contents
                // changed.
                SlideData.PreviewGraphicLayerCollection = SlideData.PreviewGraphicLayerCollection;

                // update slide state
                if (SlideData.SlideProcessingState == SlideState.Slide_Previewed)
                {
                    // A slide whose preview was finished drops back to Preview once its regions
                    // have been edited.
                    SlideData.SlideProcessingState = SlideState.Slide_Preview_InWork;
                }

                // check if regions avaible
                if (SlideData.WorkElementCollection.Count > 0)
                {
                    // Fill SlideItem for this.PreScanRegionRectangles
                    if (SlideData.AdaptedProfile2Use.MakePrescanPreview &&
                        (SlideData.SlideProcessingState >= SlideState.Slide_Preview_InWork) &&
                        (SlideData.SlideProcessingState < SlideState.Slide_Scan_InWork))
                    {
                        // With prescan preview enabled and the slide between Preview and Scanning,
                        // detection data is built without a ROI rectangle and the tile regions are
                        // cleared; otherwise the prescan ROI and the preview flag are passed.
                        // Nothing is processed when no regions exist.
                        SlideData.ProcessSlideTissueDetectionData(null);

                        // reset TileRegions
                        SlideData.TileRegions.Clear();
                    }
                    else
                    {
                        SlideData.ProcessSlideTissueDetectionData(this.PrescanROIRect, SlideData.AdaptedProfile2Use.MakePrescanPreview);
                    }
                }
            }
        }

        protected override InitializeWizardResult InitializeCore()
        {
            // Refuses to start until the scan manager is initialized, asking the caller to wait
            // and retry.
            if (ScanManager.Instance.IsInitialized == false)
            {
                return new InitializeWizardResult(WizardCallerHint.WaitForHelperToFinish, "The hardware can currently not be allocated by the wizard. It may be in use by another process. Please wait and try again.");
            }

            log.Info("Start of ScanProfileTissueDetectionWizard.");
            // CustomData is expected to be a tuple of slide, offline flag and profile; only the
            // first two items are read here.
            var parameter = CustomData as Tuple<SlideItem, bool, ScanProfile>;
            this.offlineMode = parameter.Item2;
            this.OnPropertyChanged("IsOfflineMode");

            // Set SlideData
            SetSlideItem(parameter.Item1);

            // The slide must be set first because InitializeDocumentContainer opens its overview
            // image.
            InitializeWizardResult result = this.InitializeDocumentContainer();
            if (result != null)
            {
                return result;
            }

            result = new InitializeWizardResult();
            this.InitializeWizardSteps();

            // The single tissue-detection step created just above becomes the start step.
            result.InitialWizardStep = this.scanProfileTissueDetectionStepTissueDetection;
            // Marks the preview as available after startup only when a preview image was loaded.
            this.IsPreviewImageAvailable = this.PreviewImage != null;
            this.HelpId = "9064";
            ScanProfileWizardStepTissueDetection.HelpId = this.HelpId;
            
            SetupTissueDetectionSettings();

            this.WorkScanProfile.PropertyChanged -= new PropertyChangedEventHandler(OnWorkScanProfilePropertyChanged);
            this.WorkScanProfile.PropertyChanged +=  
                new PropertyChangedEventHandler(OnWorkScanProfilePropertyChanged);
            // Removing before adding keeps a single registration of the handler even if
            // initialization runs again.
            ScanManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ScanManager_PropertyChanged);
            ScanManager.Instance.PropertyChanged +=new PropertyChangedEventHandler(ScanManager_PropertyChanged);

            return result;
        }

        protected override FinishWizardResult FinishWizardCore()
        {
            // Writes the current slide's edits back before the wizard finishes.
            UnsetOldSlideItem();

            return new FinishWizardResult();
        }

        protected override void OnWizardClosing(WizardCloseOptions closeOptions)
         {
            // Handlers are detached before the viewer and the preview image are released.
            this.WorkScanProfile.PropertyChanged -= new PropertyChangedEventHandler(OnWorkScanProfilePropertyChanged);
            ScanManager.Instance.PropertyChanged -= new PropertyChangedEventHandler(ScanManager_PropertyChanged);

            Image2dViewModel vm = this.GetImage2dView();
            if (vm != null)
            {
                vm.Dispose();
            }

            if (PreviewImage != null)
            {
                PreviewImage.Close();
            }

            // Clears and reloads the shared preset collection before the base closing logic runs.
            this.AdjustTDSettings();

            base.OnWizardClosing(closeOptions);
        }

        protected override void OnWizardClosed(WizardCloseOptions closeOptions)
        {
            // remove unused slide profile
            if (closeOptions.WasCanceled && slideWithoutAdaptedProfile)
            {
                // On cancel, a profile that SetSlideItem created for a slide that had none is
                // removed again, while a slide that already had one keeps it; only the slide
                // current at close is affected.
                SlideData.AdaptedProfile2Use = null;
            }

            log.InfoFormat(
                "ScanProfileTissueDetectionWizard was closed after {0}.",
                closeOptions.WasCanceled ? "cancel" : "finish");
        }

        private void InitializeWizardSteps()
        {
            // The only step, bound to its control type and a localized title.
            this.scanProfileTissueDetectionStepTissueDetection = new ScanProfileTissueDetectionWizardStepTissueDetection(this, typeof(ScanProfileWizardStepTissueDetectionControl),
                Localizer.Instance.GetString("ScanProfileWizard_StepTissueDetection", "Tissue Detection Settings"));
            this.AddStep(this.scanProfileTissueDetectionStepTissueDetection);
        }

        private InitializeWizardResult InitializeDocumentContainer()
        {
            // Open preview image
            string previewFilename = null;
            if ((SlideData != null) && string.IsNullOrEmpty(SlideData.Name) == false)
            { 
                previewFilename = SlideData.ImageFile(ScanImages.Preview, false);
            }
            // Always returns null, so InitializeCore continues whether or not the image opened.
            OpenPreviewImage(previewFilename);

            return null;
        }

        private void SetupPreviewROIRect()
        {
            // Default ROI kept when the detector parameters hold no "Frame" entry.
            Rect rect = new Rect(0, 0, 100, 100);

            // get own image
            AcquisitionBlock block = this.WorkScanProfile.PreScanExperiment.ExperimentBlocks[1] as AcquisitionBlock;
            // Reads the "Frame" parameter of the selected imaging device from the acquisition
            // setup of the prescan experiment's second block, at index 1.
            AcquisitionModeSetup setup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
            ParameterCollection parameterCollection = setup.DetectorsParameterGroup.Find(setup.SelectedImagingDevice);
            var parameter = parameterCollection.Find("Frame");
            string sValue = "";
            if (parameter != null)
            {
                sValue = parameter.Value;
                // The parsed text replaces the default, and the default is also passed to the
                // converter as its fallback.
                rect = PropertyConverter.GetRectFromString(sValue, rect);
            }

            this.PrescanROIRect = rect;
        }

        private void SetupTissueDetectionSettings()
        {
            // Cleared first, so the selection stays null when no preset matches.
            this.SelectedTDSetting = null;

            foreach (var preScan in this.TissueDetectionSettings)
            {
                // The first preset equal to the profile's settings becomes the selection, and the
                // profile is pointed at that preset instance; the setter alone would not reassign
                // it because the two already compare equal.
                if (this.WorkScanProfile.TissueDetectionSettings.Equals(preScan))
                {
                    this.SelectedTDSetting = preScan;
                    this.WorkScanProfile.TissueDetectionSettings = preScan;
                    break;
                }
            }
        }

        #endregion Private methodes

        // ******************************************************************
        #region [ Notification handling ]
        
        private void OnWorkScanProfilePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // For any of the listed detection parameters, the profile settings' IsModified flag is
            // copied onto the selected preset; other property names are ignored.
            switch (e.PropertyName)
            {
                case "MaxGreyLevelBlack":
                case "MaxGreyLevelGlass":
                case "MinGreyLevelGlass":
                case "BorderRight":
                case "BorderTop":
                case "BorderLeft":
                case "BorderBottom":
                case "MaxElongation":
                case "MinRegionSize":
                case "OverThePeakFactor":
                case "AirBorderDilate":
                case "HighLevelSample":
                case "AutomaticHighLevelSample":
                case "TissueRegionDilation":
                    if (this.SelectedTDSetting != null)
                    {
                        this.SelectedTDSetting.IsModified = this.WorkScanProfile.TissueDetectionSettings.IsModified;
                    }
                    break;
            }
        }

        public ViewInfoCollection ViewInfos
        {
            get
            {
                // Null when no container is attached.
                if (DocumentContainer == null)
                {
                    return null;
                }

                return DocumentContainer.ViewInfos;
            }
        }

        private void ScanManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches the property name ordinally; on a scanner position change, the counter and
            // the navigation flags are re-announced so bindings read them again.
            if (e.PropertyName.Equals("SlideScannerPosition", StringComparison.Ordinal) == true)
            {
                // Change the upper and lower status
                OnPropertyChanged("StatusInformation");
                OnPropertyChanged("IsPreviousSlideAvailable");
                OnPropertyChanged("IsNextSlideAvailable");
            }
        }
        #endregion Notification Handling
    }
}
