/*
 * Backs the ratio options panel by wrapping a RatioSetup taken from the current acquisition block
 * and exposing its fields as bindable properties. It re-raises the setup's own change events and
 * sorts them into a "parameters changed" flag and a "reference image stale" flag. The channel and
 * ROI lists are kept in step with the experiment's track setup and with the owning view model's
 * ROI layers, merging in place. RecalculateRatio is the single commit point: it rebuilds and
 * reloads the averaged reference image when stale, validates the choices with warning boxes, marks
 * the document modified and disables the options. Setup and OwnerViewModel must be assigned before
 * most members are used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.Processing.ViewModels
{
    /// <summary>
    /// Most public properties forward straight to Setup without a null check, so Setup must be
    /// non-null before a binding reads them. Their change notifications come from Setup's own
    /// events, relayed in OnObservedObjectPropertyChanged, not from the setters.
    /// </summary>
    public class RatioOptionsViewModel: ExtendedViewModelBase
    {
        
        /// <summary>
        /// Shared by all instances and filled on the first read of RatioMethods.
        /// </summary>
        private static MetadataListItemCollection ratioMethods;
        private HardwareExperiment hardwareExperiment;
        private RatioSetup setup;
        private ObservableCollection<ChannelSetup> availableChannels;
        private GraphicElementCollection physiologyRoiElements;
        /// <summary>
        /// Stand-alone ChannelSetting that mirrors Setup's Color, PaletteName and color mode so
        /// they can be edited as a channel setting; changes flow both ways between it and Setup.
        /// </summary>
        private ChannelSetting dummyChannelSetting;
        /// <summary>
        /// True only while DummyChannelSetting_PropertyChanged copies a mirror change into Setup;
        /// during that time SetDummyChannelSetting returns at once, so an echo from Setup cannot
        /// overwrite the mirror mid-edit.
        /// </summary>
        private bool lockDummyChannelSetting = false;
        /// <summary>
        /// Marks the averaged reference image as stale. It is set by the frame setters, and by
        /// observed ROI or frame changes in single-wavelength mode, and RecalculateRatio resets it.
        /// </summary>
        private bool isRatioReferenceImageChanged = false;
        private bool isRatioParameterChanged = false;
        private ImagePhysiologyViewModel ownerViewModel = null;
        private bool isRatioOptionEnabled = false; // used to control the enable/disable of the RatioOption view, and the default value is false

        public static MetadataListItemCollection RatioMethods
        {
            get
            {
                if (ratioMethods == null)
                {
                    ratioMethods = new MetadataListItemCollection();
                    ratioMethods.Add(new MetadataListItem(RatioSetup.RatioMethod.SingleWavelength, "Single wavelength (F/F&#x2080;)", "RatioControl_MethodSingleWavelength"));
                    ratioMethods.Add(new MetadataListItem(RatioSetup.RatioMethod.DualWavelength, @"Dual wavelength", "RatioControl_MethodDualWavelength"));
                }
                return ratioMethods;
            }
        }

        public ImagePhysiologyViewModel OwnerViewModel
        {
            get { return this.ownerViewModel; }
            set
            {
                // Called before the field changes so the handler still receives the previous owner
                // to unsubscribe from; assigning the same owner again does nothing.
                if (this.ownerViewModel != value)
                {
                    OnOwnerViewModelChanged(this.ownerViewModel, value);
                    this.ownerViewModel = value;
                }
            }
        }

        public ImageDocument RatioReferenceImage { get; set; }

        public RatioSetup Setup
        {
            get { return this.setup; }
            set
            {
                if (this.setup != value)
                {
                    // Observation moves from the replaced setup to the new one, so later changes
                    // of the old setup no longer set this view model's flags.
                    StopListening(this.setup);
                    this.setup = value;
                    StartListening(this.setup);
                    // Runs before the "Setup" notification, so the color mirror and the channel
                    // and ROI lists are already refreshed when bindings react.
                    OnSetupChanged();
                    OnPropertyChanged("Setup");

                    // The ratio options can only be changed while no experiment is running
                    this.isRatioOptionEnabled = !IsExperimentRunning;
                    // The field above is written directly, bypassing the IsRatioOptionEnabled
                    // setter, so the notification is raised here. IsExperimentRunning is only
                    // refreshed by InitializeRatioReferenceImage, so calling that first makes this
                    // reflect the current document.
                    OnPropertyChanged("IsRatioOptionEnabled");
                }
            }
        }

        public HardwareExperiment HardwareExperiment
        {
            get { return this.hardwareExperiment; }
            set
            {
                // No equality check: every assignment, even of the same experiment, re-reads the
                // ratio setup from the current block, and the Setup setter then ignores an
                // unchanged instance.
                this.hardwareExperiment = value;
                OnHardwareExperimentChanged();
                OnPropertyChanged("HardwareExperiment");
            }
        }

        public bool IsRatioImageGenerated
        {
            get { return this.Setup.IsRatioImageGenerated; }
            set { this.Setup.IsRatioImageGenerated = value; }
        }

        public ChannelSetting DummyChannelSetting
        {
            get
            {
                // Created lazily and subscribed to once, on creation.
                if (this.dummyChannelSetting == null)
                {
                    this.dummyChannelSetting = new ChannelSetting();
                    this.dummyChannelSetting.PropertyChanged += DummyChannelSetting_PropertyChanged;
                }
                return this.dummyChannelSetting;
            }
        }

        public double RatioDisplayMinimum
        {
            get { return this.Setup.RatioDisplayMinimum; }
            set { this.Setup.RatioDisplayMinimum = value; }
        }

        public double RatioDisplayMaximum
        {
            get { return this.Setup.RatioDisplayMaximum; }
            set { this.Setup.RatioDisplayMaximum = value; }
        }

        public RatioSetup.RatioMethod SelectedMethod
        {
            get { return this.Setup.SelectedMethod; }
            set { this.Setup.SelectedMethod = value; }
        }

        public ObservableCollection<ChannelSetup> AvailableChannels
        {
            get
            {
                // Created lazily and never replaced, so bindings keep one instance; UpdateChannels
                // edits it in place.
                if (this.availableChannels == null)
                {
                    this.availableChannels = new ObservableCollection<ChannelSetup>();
                }
                return this.availableChannels;
            }
        }

        public long SelectedReferenceIdChannel1
        {
            get { return this.Setup.SelectedReferenceIdChannel1; }
            set { this.Setup.SelectedReferenceIdChannel1 = value; }
        }

        public long SelectedReferenceIdChannel2
        {
            get { return this.Setup.SelectedReferenceIdChannel2; }
            set { this.Setup.SelectedReferenceIdChannel2 = value; }
        }

        public RatioSetup.RatioBackgroundCorrection SelectedBackgroundCorrection
        {
            get { return this.Setup.SelectedBackgroundCorrection; }
            set { this.Setup.SelectedBackgroundCorrection = value; }
        }

        public int BackgroundCorrectionChannel1
        {
            get { return this.Setup.BackgroundCorrectionChannel1; }
            set { this.Setup.BackgroundCorrectionChannel1 = value; }
        }

        public int BackgroundCorrectionChannel2
        {
            get { return this.Setup.BackgroundCorrectionChannel2; }
            set { this.Setup.BackgroundCorrectionChannel2 = value; }
        }

        public GraphicElementCollection PhysiologyRoiElements
        {
            get { 
                // Created lazily and never replaced; UpdateRoisFrom edits it in place.
                if (this.physiologyRoiElements == null) {
                    this.physiologyRoiElements = new GraphicElementCollection();
                }
                return this.physiologyRoiElements; }
        }

        public bool IsBackgroundROIDefined
        {
            get { return this.Setup.IsBackgroundROIDefined; }
            set { this.Setup.IsBackgroundROIDefined = value; }
        }

        public int SelectedRoiId
        {
            get { return this.Setup.SelectedRoiId; }
            set { this.Setup.SelectedRoiId = value; }
        }

        public int AverageFrame
        {
            get { return this.Setup.AverageFrame; }
            set { this.Setup.AverageFrame = value; }
        }

        public double Multiplicator
        {
            get { return this.Setup.Multiplicator; }
            set { this.Setup.Multiplicator = value; }
        }

        public bool IsOptionalThreshold
        {
            get { return this.Setup.IsOptionalThreshold; }
            set { this.Setup.IsOptionalThreshold = value; }
        }

        public int OptionalThresholdChannel1
        {
            get { return this.Setup.OptionalThresholdChannel1; }
            set { this.Setup.OptionalThresholdChannel1 = value; }
        }

        public int OptionalThresholdChannel2
        {
            get { return this.Setup.OptionalThresholdChannel2; }
            set { this.Setup.OptionalThresholdChannel2 = value; }
        }

        public bool IsRatioRecalculated
        {
            // Set by RecalculateRatio once validation passes; nothing in this class clears it.
            get; set;
        }

        public bool IsExperimentRunning
        {
            // Written by InitializeRatioReferenceImage and read by the Setup setter to decide
            // whether the options start enabled.
            get; set;
        }

        // All ratio options are enabled if IsRatioOptionEnabled is true; otherwise they are diabled
        public bool IsRatioOptionEnabled {
            // RecalculateRatio sets this to false so a recalculation cannot be triggered twice;
            // assigning a new Setup can enable it again.
            get { return this.isRatioOptionEnabled; }
            set { if (this.isRatioOptionEnabled != value) { this.isRatioOptionEnabled = value; OnPropertyChanged("IsRatioOptionEnabled"); } }
        }
        
        public int AverageStartFrame
        {
            get { return this.Setup.AverageStartFrame; }
            set
            {
                // Keeps start at or below end by pushing the end one past the start: with frames
                // 2–4, setting start to 6 makes end 7. The end setter then sees 7 ≥ 6 and does not
                // push back, so the setters do not recurse. Neither setter checks the minimum and
                // maximum limits below. The stale flag is set here for both methods.
                if (this.Setup.AverageStartFrame != value)
                {
                    this.Setup.AverageStartFrame = value;
                    if (this.AverageStartFrame > this.AverageEndFrame)
                    {
                        this.AverageEndFrame = this.AverageStartFrame + 1;
                    }
                    this.isRatioReferenceImageChanged = true;
                }
            }
        }

        public int AverageEndFrame
        {
            get { return this.Setup.AverageEndFrame; }
            set
            {
                // Mirror rule: an end below the start pulls the start to one before it, e.g.
                // frames 5–8 with end set to 3 gives start 2. The start setter then sees 2 ≤ 3 and
                // stops.
                if (this.Setup.AverageEndFrame != value)
                {
                    this.Setup.AverageEndFrame = value;
                    if (this.AverageEndFrame < this.AverageStartFrame)
                    {
                        this.AverageStartFrame = this.AverageEndFrame - 1;
                    }
                    this.isRatioReferenceImageChanged = true;
                }
            }
        }

        // The variable is used to set the minimum value that AverageStartFrame can take
        private int averageStartFrameMinimum = 1;
        public int AverageStartFrameMinimum {
            get { return averageStartFrameMinimum; }
            set { 
                    if (averageStartFrameMinimum != value) {
                        averageStartFrameMinimum = value;
                        OnPropertyChanged("AverageStartFrameMinimum"); 
                    }
                }
        }

        // The variable is used to set the maximum value that AverageStartFrame can take
        private int averageStartFrameMaximum = 5;
        /// <summary>
        /// Defaults to 5 until InitializeRatioReferenceImage sets it from the document; nothing in
        /// this class changes the two minimum limits.
        /// </summary>
        public int AverageStartFrameMaximum
        {
            get { return averageStartFrameMaximum; }
            set
            {
                if (averageStartFrameMaximum != value)
                {
                    averageStartFrameMaximum = value;
                    OnPropertyChanged("AverageStartFrameMaximum");
                }
            }
        }

        // The variable is used to set the minimum value that AverageEndFrame can take
        private int averageEndFrameMinimum = 1;
        public int AverageEndFrameMinimum
        {
            get { return averageEndFrameMinimum; }
            set
            {
                if (averageEndFrameMinimum != value)
                {
                    averageEndFrameMinimum = value;
                    OnPropertyChanged("AverageEndFrameMinimum");
                }
            }
        }

        // The variable is used to set the maximum value that AverageEndFrame can take
        private int averageEndFrameMaximum = 5;
        /// <summary>
        /// Set together with AverageStartFrameMaximum, so both frame numbers share the same upper
        /// limit.
        /// </summary>
        public int AverageEndFrameMaximum
        {
            get { return averageEndFrameMaximum; }
            set
            {
                if (averageEndFrameMaximum != value)
                {
                    averageEndFrameMaximum = value;
                    OnPropertyChanged("AverageEndFrameMaximum");
                }
            }
        }

        // The flag is used to show the change of ratio parameters that will show the warning message
        public bool IsRatioParameterChanged
        {
            // Notifies only on a real change. RecalculateRatio clears it after validation passes,
            // and a failed validation leaves it set.
            get { return this.isRatioParameterChanged; }
            set
            {
                if (this.isRatioParameterChanged != value)
                {
                    this.isRatioParameterChanged = value;
                    OnPropertyChanged("IsRatioParameterChanged");
                }
            }
        }

        #region Public Methods
        public void InitializeRatioReferenceImage(ImageDocument imageDocument)
        {
            // Computed first because the frame limits below are only updated when no experiment is
            // running, and the Setup setter relies on this value too.
            this.IsExperimentRunning = ExperimentHelper.IsExperimentRunning(imageDocument);
            if (this.Setup != null)
            {
                // Reloads the reference image named by the setup, whatever the experiment state.
                this.RatioReferenceImage = PhysiologyImageImportExport.Open(this.Setup.RatioReferenceImageName);
            }
            if (!this.IsExperimentRunning && imageDocument != null)
            {
                SubsetBounds bounds = imageDocument.Bounds;
                // The time extent of the document's bounds becomes the upper limit for both frame
                // numbers.
                this.AverageStartFrameMaximum = bounds.SizeT;
                this.AverageEndFrameMaximum = bounds.SizeT;
            }
        }

        public void Uninitialize()
        {
            // Detaches the measurement handler so the owner's measurement view model no longer
            // holds a reference to this instance; the owner field itself is kept.
            if (this.ownerViewModel != null)
            {
                this.ownerViewModel.PhysiologyMeasurementViewModel.PropertyChanged -= OnPhysiologyMeasurementViewModelPropertyChanged;
            }
        }

        public void SetCurrentFrameAsAverageStart()
        {
            // If any link in the owner chain is null, the call does nothing.
            if (this.OwnerViewModel == null || this.OwnerViewModel.ImageSplitChannelViewModel == null || this.OwnerViewModel.ImageSplitChannelViewModel.ActiveImageViewer == null)
            {
                return;
            }
            // StartT is zero-based while the frame settings count from 1, hence the +1: a viewer
            // on StartT 9 sets the start to frame 10. Going through the property applies the
            // start/end ordering rule.
            this.AverageStartFrame = this.OwnerViewModel.ImageSplitChannelViewModel.ActiveImageViewer.CurrentImageAccessor.Bounds.StartT + 1;
        }

        public void SetCurrentFrameAsAverageEnd()
        {
            if (this.OwnerViewModel == null || this.OwnerViewModel.ImageSplitChannelViewModel == null || this.OwnerViewModel.ImageSplitChannelViewModel.ActiveImageViewer == null)
            {
                return;
            }
            // Same zero-based to one-based conversion, applied to the end frame.
            this.AverageEndFrame = this.OwnerViewModel.ImageSplitChannelViewModel.ActiveImageViewer.CurrentImageAccessor.Bounds.StartT + 1;
        }

        public void RecalculateRatio()
        {
            if (this.isRatioReferenceImageChanged)
            {
                // Cleared before the rebuild, so a rebuild that fails or saves nothing is not
                // retried until another change sets the flag again.
                this.isRatioReferenceImageChanged = false;
                RecalculateRatioReferenceImage();
                if (this.Setup != null) {
                    // Reopened by the setup's name, which the rebuild only updates on a successful
                    // save; otherwise the previous reference file is loaded again.
                    this.RatioReferenceImage = PhysiologyImageImportExport.Open(this.Setup.RatioReferenceImageName);
                }
                if (this.RatioReferenceImage != null)
                {
                    // Both consumers get the same reloaded document. This branch and the document
                    // step below assume OwnerViewModel is set.
                    if (this.OwnerViewModel.ImageSplitChannelViewModel.RatioImageCreator != null)
                    {
                        this.OwnerViewModel.ImageSplitChannelViewModel.RatioImageCreator.ReferenceImage = this.RatioReferenceImage;
                    }
                    this.OwnerViewModel.PhysiologyMeasurementViewModel.PhysiologyMeasurementOperator.ResetRatioReferenceImage(this.RatioReferenceImage);
                }
            }
            if (this.setup != null)
            {
                // Validation runs after the reference rebuild, so a saved reference survives a
                // failed check. On failure the changed flag and the enabled state stay as they
                // were, so the user can correct the options and try again.
                if (!CheckValidation()) {
                    return;
                }

                // Only a validated setup is activated; with no Setup, validation is skipped and
                // the remaining steps still run.
                this.setup.IsActivated = true;
            }
            this.IsRatioRecalculated = true;
            var imageDoc = this.OwnerViewModel.Data as ImageDocument;
            if (imageDoc != null)
            {
                // Set only when the owner's data is an ImageDocument.
                imageDoc.IsMetadataModified = true;
            }

            // After the ratio is calculated, the flag is set to false;
            this.IsRatioParameterChanged = false;

            // After the ratio recalculation is triggered, then diable this ratio option so that
            // it can't trigger the recalculation again unless the enable button is clicked;
            this.IsRatioOptionEnabled = false;
            // "RecalculateRatio" is not a property of this class; the notification serves as a
            // signal to listeners that a recalculation was committed.
            OnPropertyChanged("RecalculateRatio");
        }
        #endregion

        #region Protected Methods
        protected void OnHardwareExperimentChanged()
        {
            if (this.HardwareExperiment != null)
            {
                // Only an AcquisitionBlock supplies a setup; otherwise the current Setup is left
                // in place.
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    this.Setup = (RatioSetup)block.GetHelperSetup(typeof(RatioSetup));
                }
            }
        }

        protected void OnSetupChanged()
        {
            SetDummyChannelSetting();
            UpdateRequiredCollections();
            // An empty property name tells WPF bindings that every property may have changed, so
            // all forwarding properties refresh at once.
            OnPropertyChanged(string.Empty);
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises the setup's event on this view model under the same name. The forwarding
            // properties share the setup's property names, so their bindings refresh even though
            // their setters raise nothing.
            base.OnPropertyChanged(e);
            switch (e.PropertyName)
            {
                // Color changes, including ones made on Setup elsewhere, are copied into the
                // mirror unless the mirror started them. Setup reports the mode as
                // "SelectedColorMode"; the mirror's own name is "ColorMode".
                case "Color":
                case "PaletteName":
                case "SelectedColorMode":
                    SetDummyChannelSetting();
                    break;

                case "SelectedMethod":
                case "SelectedReferenceIdChannel1":
                case "SelectedReferenceIdChannel2":
                case "SelectedBackgroundCorrection":
                case "BackgroundCorrectionChannel1":
                case "Multiplicator":
                case "BackgroundCorrectionChannel2":
                case "IsOptionalThreshold":
                case "OptionalThresholdChannel1":
                case "OptionalThresholdChannel2":
                    // These mark the ratio as out of date, which drives the warning, but leave the
                    // reference image as it is.
                    this.IsRatioParameterChanged = true;
                    break;

                case "SelectedRoiId":
                case "AverageStartFrame":
                case "AverageEndFrame":
                    // These mark the reference image stale only in single-wavelength mode, the
                    // mode for which CheckValidation requires a reference image name. For example,
                    // moving AverageEndFrame in dual-wavelength mode only sets the parameter flag.
                    if (this.SelectedMethod == RatioSetup.RatioMethod.SingleWavelength)
                    {
                        this.isRatioReferenceImageChanged = true;
                    }
                    this.IsRatioParameterChanged = true;
                    break;

                default:
                    break;

            }
        }

        void OnOwnerViewModelChanged(ImagePhysiologyViewModel oldViewModel, ImagePhysiologyViewModel newViewModel)
        {
            if (oldViewModel != null)
            {
                // Both old and new owners must have a non-null PhysiologyMeasurementViewModel.
                oldViewModel.PhysiologyMeasurementViewModel.PropertyChanged -= OnPhysiologyMeasurementViewModelPropertyChanged;
            }
            if (newViewModel != null)
            {
                // Removing before adding keeps a single subscription even if the handler was
                // already attached to this owner.
                newViewModel.PhysiologyMeasurementViewModel.PropertyChanged -= OnPhysiologyMeasurementViewModelPropertyChanged;
                newViewModel.PhysiologyMeasurementViewModel.PropertyChanged += OnPhysiologyMeasurementViewModelPropertyChanged;
            }
        }

        void OnPhysiologyMeasurementViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If there is a modification in the UserRoiLayer, we need to reload the Rois.
            switch (e.PropertyName)
            {
                case "ElementsCollectionChanged":
                    UpdateValidRois();
                    break;

                case "BackgroundRoiChanged":
                    PhysiologyMeasurementViewModel vmPhysioMeasurement = sender as PhysiologyMeasurementViewModel;
                    // A sender of another type is treated as having no background ROI.
                    this.OnBackgroundRoiChanged(vmPhysioMeasurement != null ? vmPhysioMeasurement.IsBackgroundRoiDefined : false);
                    break;
            }
        }

        void OnBackgroundRoiChanged(bool isBackgroundROIDefined)
        {
            // Stores the flag in Setup. With ROI background correction the ratio is recalculated
            // at once, which runs full validation and may show warnings and disable the options.
            this.IsBackgroundROIDefined = isBackgroundROIDefined;
            if (this.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.Roi)
            {
                this.RecalculateRatio();
            }
        }
        #endregion

        #region Private Methods
        private void UpdateRequiredCollections()
        {
            UpdateChannels();
            UpdateRois();
        }

        private void UpdateChannels()
        {
            // If the experiment, acquisition block or multi-track setup is absent, the list is
            // left as it was.
            if (this.HardwareExperiment == null)
            {
                return;
            }
            AcquisitionBlock block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (block == null)
            {
                return;
            }
            MultiTrackSetup dimensionSetup = block.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (dimensionSetup == null)
            {
                return;
            }

            // Remove unknow channels first 
            for (int i = this.AvailableChannels.Count - 1; i >= 0; i--)
            {
                // The loop walks backwards so RemoveAt does not shift unvisited items, and a
                // channel stays if any track holds it, compared with ==. Example: list [A,B,C]
                // with tracks holding [B] and [D] removes C and A, and the add pass then appends
                // D, giving [B,D] with B kept in place.
                bool bContain = false;
                foreach (TrackSetup track in dimensionSetup.Tracks)
                {
                    foreach (ChannelSetup channel in track.Channels)
                    {
                        if (channel == this.AvailableChannels[i])
                        {
                            bContain = true;
                            break;
                        } 
                    }
                    if (bContain)
                    {
                        break;
                    }
                }

                // Remove the channel
                if (!bContain)
                {
                    this.AvailableChannels.RemoveAt(i);
                }
            }

            // Then add exist channels
            foreach (TrackSetup track in dimensionSetup.Tracks)
            {
                foreach (ChannelSetup channel in track.Channels)
                {
                    // Contains prevents duplicates, so a channel present in two tracks appears
                    // once.
                    if (!this.AvailableChannels.Contains(channel))
                    { 
                        this.AvailableChannels.Add(channel);
                    }
                }
            }

            // Reselect the selected reference Ids
            OnPropertyChanged("SelectedReferenceIdChannel1");
            OnPropertyChanged("SelectedReferenceIdChannel2");
        }

        private void UpdateRois()
        {
            if (this.HardwareExperiment == null)
            {
                return;
            }
            AcquisitionBlock block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (block == null)
            {
                return;
            }
            PhysiologyROISetup roiSetup = block.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;
            if (roiSetup == null)
            {
                return;
            }
            // Background ROIs take precedence; the measurement ROI layer is used only when the
            // background layer is empty.
            GraphicElementCollection graphics = roiSetup.PhysiologyBackgroundLayer.Elements.Count > 0 ? roiSetup.PhysiologyBackgroundLayer.Elements : roiSetup.PhysiologyROILayer.Elements;
            UpdateRoisFrom(graphics);
            // Re-raised so the ROI selection binding matches against the updated list.
            OnPropertyChanged("SelectedRoiId");
        }

        private void UpdateRoisFrom(IList<GraphicElement> rois)
        {
            // Null means no ROIs, so the list is emptied rather than merged.
            if (rois == null)
            {
                this.PhysiologyRoiElements.Clear();
                return;
            }

            // Remove unknow rois first 
            for (int i = this.PhysiologyRoiElements.Count - 1; i >= 0; i--)
            {
                // Same reverse merge as UpdateChannels. With list [R1,R2] and input [R2,R3], R1 is
                // removed and R3 appended, giving [R2,R3] with the existing instance kept in
                // place.
                bool bContain = false;
                foreach (GraphicElement roi in rois)
                {
                    if (roi == this.PhysiologyRoiElements[i])
                    {
                        bContain = true;
                        break;
                    }
                }
                 
                // Remove the rois
                if (!bContain)
                {
                    this.PhysiologyRoiElements.RemoveAt(i);
                }
            }

            // Then add valid rois
            foreach (GraphicElement roi in rois)
            {
                if (!this.PhysiologyRoiElements.Contains(roi))
                {
                    this.PhysiologyRoiElements.Add(roi);
                }
            }

        }

        void UpdateValidRois()
        {
            if (this.ownerViewModel == null)
            {
                return;
            }

            List<GraphicElement> validRois = this.ownerViewModel.PhysiologyMeasurementViewModel.GetValidRois(PhysiologyHelper.BackgroundLayerUsage);
            // Falls back to measurement-layer ROIs when the background layer gives none.
            if (validRois == null || validRois.Count == 0)
            {
                validRois = this.ownerViewModel.PhysiologyMeasurementViewModel.GetValidRois(PhysiologyHelper.MeasureLayerUsage);
            }
            // The grouped result goes to UpdateRoisFrom, which empties the list if it is null.
            validRois = PhysiologyHelper.GroupRoisInUniqueName(validRois);  
            UpdateRoisFrom(validRois);
        }

        private void DummyChannelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Set before writing to Setup, so any echo into SetDummyChannelSetting returns early.
            this.lockDummyChannelSetting = true;
            if (e.PropertyName == "Color")
            {
                // The mirror's "ColorMode" maps to Setup's SelectedColorMode; other mirror
                // properties are not copied.
                this.Setup.Color = this.dummyChannelSetting.Color;
            }
            else if (e.PropertyName == "ColorMode")
            {
                this.Setup.SelectedColorMode = this.dummyChannelSetting.ColorMode;
            }
            else if (e.PropertyName == "PaletteName")
            {
                this.Setup.PaletteName = this.dummyChannelSetting.PaletteName;
            }
            this.lockDummyChannelSetting = false;
        }

        private void SetDummyChannelSetting()
        {
            if (this.lockDummyChannelSetting)
            {
                return;
            }
            // All three values are copied together, so the mirror always shows a matching set.
            this.DummyChannelSetting.Color = this.Setup.Color;
            this.DummyChannelSetting.PaletteName = this.Setup.PaletteName;
            this.DummyChannelSetting.ColorMode = this.Setup.SelectedColorMode;
        }

        bool CheckValidation()
        {
            // Single wavelength needs a saved reference image name. This check comes before the
            // channel checks, so it is the first warning shown.
            if (this.setup.SelectedMethod == RatioSetup.RatioMethod.SingleWavelength && string.IsNullOrEmpty(this.setup.RatioReferenceImageName)) {
                ExtendedMessageBox.Show(Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_RatioReferenceImageNotExists", "The reference image Ft0 for ratio calculation is not defined !"), Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_WarningTitle", "Warning"));
                return false;
            }


            // A channel counts as selected only if its id is in AvailableChannels and that channel
            // is activated.
            bool bIsChannel1Selected = IsSelectedChannelAvailable(this.setup.SelectedReferenceIdChannel1);
            bool bIsChannel2Selected = IsSelectedChannelAvailable(this.setup.SelectedReferenceIdChannel2);

            // The checks below apply only to the two known methods; each failing check shows one
            // localized warning and returns.
            if (this.setup.SelectedMethod == RatioSetup.RatioMethod.DualWavelength || this.setup.SelectedMethod == RatioSetup.RatioMethod.SingleWavelength) {

                // When both are absent, one combined message replaces the two separate ones.
                if (!bIsChannel1Selected && !bIsChannel2Selected)
                {
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_TwoChannelsNotSelected", "The referenced ratio channels are not selected or inactive!"), Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_WarningTitle", "Warning"));
                    return false;
                }

                if (!bIsChannel1Selected)
                {
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_Channel1NotSelected", "The referenced ratio channel 1 is not selected or inactive!"), Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_WarningTitle", "Warning"));
                    return false;
                }

                // Channel 2 matters only for dual wavelength: single wavelength with an active
                // channel 1 and no channel 2 passes.
                if (!bIsChannel2Selected && this.setup.SelectedMethod == RatioSetup.RatioMethod.DualWavelength)
                {
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_Channel2NotSelected", "The referenced ratio channel 2 is not selected or inactive!"), Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_WarningTitle", "Warning"));
                    return false;
                }

                // ROI ids below 1 mean none was chosen; an ROI is required only with ROI
                // background correction.
                if (this.setup.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.Roi && this.setup.SelectedRoiId < 1)
                {
                    ExtendedMessageBox.Show(Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_RoiNotSelected", "The ROI is not selected for background correction!"), Localizer.Instance.GetString("PhysiologyRatioOptionsViewModel_WarningTitle", "Warning"));
                    return false;
                }
            }

            return true;
        }

        private bool IsSelectedChannelAvailable(long channelReferenceId)
        {
            if (this.AvailableChannels == null)
            {
                return false;
            }

            foreach (ChannelSetup channelSetup in this.AvailableChannels)
            {
                // An inactive channel with a matching id does not count, but the search goes on in
                // case another entry with that id is active.
                if (channelSetup.ChannelSetupId == channelReferenceId && channelSetup.IsActivated)
                {
                    return true;
                }
            }
            return false;
        }

        void RecalculateRatioReferenceImage()
        {
            // Without an owner or an ImageDocument there is nothing to average, and the stored
            // name stays unchanged.
            if (this.OwnerViewModel == null)
            {
                return;
            }
            ImageDocument inputDoc = this.OwnerViewModel.Data as ImageDocument;
            if (inputDoc == null)
            {
                return;
            }
        
            RatioReferenceImageHelper helper = new RatioReferenceImageHelper(inputDoc, this.Setup, this.AvailableChannels);
            // Converts the one-based frame setting to a zero-based index, clamped at 0.
            int startIndex = Math.Max(0, this.AverageStartFrame - 1);  // Setting variable value is starting with 1
            // The frame count is inclusive: frames 3–7 give start index 2 and length 5.
            helper.TimeRange = new ImageDimensionRange(ImageDimension.T, startIndex, this.AverageEndFrame - this.AverageStartFrame + 1);
            try
            {
                ImageDocument refImage = helper.CreateReferenceImage();
                if (refImage != null)
                {
                    // Only a non-empty saved name replaces the setup's name, so RecalculateRatio
                    // reopens the new file; otherwise the old name remains.
                    string refFileName = helper.SaveReferenceImage(refImage);
                    if (string.IsNullOrEmpty(refFileName) == false)
                    {
                        this.Setup.RatioReferenceImageName = refFileName;
                        refImage.Name = refFileName;
                    }
                }
            }
            catch (Exception ex)
            { 
                // Failures while creating or saving are shown to the user and swallowed, which
                // leaves the previous reference name in place.
                ExtendedMessageBox.Show(ex.Message);  
            }
        }
        #endregion 
    }
}
