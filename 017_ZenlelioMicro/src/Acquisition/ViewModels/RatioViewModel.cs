/*
 * Connects the ratio-imaging settings screen to the RatioSetup helper of the current acquisition
 * block, and most of its properties pass straight through to Setup. When the hardware experiment,
 * its current block or the RatioSetup changes, Setup is fetched again. OnSetupChanged then
 * refreshes the dummy color setting and the channel and ROI lists. Those lists are kept in sync in
 * place from the multi-track setup and the physiology ROI setup, so bound views keep the same
 * collection instances. DefineRatioReferenceImage starts a short frame-averaging run on a cloned
 * experiment. When the owner later reports that the image document was reopened, the last document
 * is turned into a saved reference image that replaces it in the document area.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using Zenlelio.Micro.Application;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    public class RatioViewModel : SetupViewModelBase
    {
        /// <summary>
        /// Shared by all instances and filled on the first read of RatioMethods.
        /// </summary>
        private static MetadataListItemCollection ratioMethods;
        private ObservableCollection<ChannelSetup> availableChannels;
        private GraphicElementCollection physiologyRoiElements;
        /// <summary>
        /// Mirrors the Color, PaletteName and color mode of Setup so a channel color editor can
        /// bind to it, and writes the user's edits back to Setup.
        /// </summary>
        private ChannelSetting dummyChannelSetting;

        /// <summary>
        /// Set while edits flow from the dummy setting into Setup, so the Setup change
        /// notifications that result don't copy the values back into the dummy.
        /// </summary>
        private bool lockDummyChannelSetting;

        /// <summary>
        /// The reopen event is subscribed only for a non-null owner. That handler is what completes
        /// a reference image run.
        /// </summary>
        public RatioViewModel(TransactedExperimentViewModel owner)
        {
            OwnerViewModel = owner;
            if (owner != null)
            {
                owner.ExperimentImageDocumentReopened += OnExperimentImageDocumentReopened;
            }
        }

        /// <summary>
        /// Each item pairs a RatioMethod value with its display text and a further key string.
        /// </summary>
        public static MetadataListItemCollection RatioMethods
        {
            get
            {
                if (ratioMethods == null)
                {
                    ratioMethods = new MetadataListItemCollection();
                    ratioMethods.Add(new MetadataListItem(RatioSetup.RatioMethod.DualWavelength, "Dual wavelength", "RatioControl_MethodDualWavelength"));
                    ratioMethods.Add(new MetadataListItem(RatioSetup.RatioMethod.SingleWavelength, "Single wavelength (F/F&#x2080;)", "RatioControl_MethodSingleWavelength"));
                }

                return ratioMethods;
            }
        }

        /// <summary>
        /// True only when the owner is a TransactedExperimentViewModel with multi-track on and its
        /// physiology ROI view model activated. Change notifications for it are raised when the
        /// owner changes, when IsMultiTrackActivated changes, and when the ROI setup changes or is
        /// activated.
        /// </summary>
        public bool IsToolWindowAvailable
        {
            get
            {
                var owner = OwnerViewModel as TransactedExperimentViewModel;
                if (owner == null)
                {
                    return false;
                }

                return owner.IsMultiTrackActivated && owner.PhysiologyROIViewModel.IsActivated;
            }
        }

        /// <summary>
        /// The cast throws if the base holds another setup type. The pass-through properties below
        /// read Setup without a null check, so they need a Setup to be assigned first.
        /// </summary>
        public new RatioSetup Setup
        {
            get { return (RatioSetup)base.Setup; }
            set { base.Setup = value; }
        }

        public bool IsRatioImageGenerated
        {
            get { return Setup.IsRatioImageGenerated; }
            set { Setup.IsRatioImageGenerated = value; }
        }

        /// <summary>
        /// Created on first access and subscribed once, so later reads return the same instance and
        /// never add a second handler.
        /// </summary>
        public ChannelSetting DummyChannelSetting
        {
            get
            {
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
            get { return Setup.RatioDisplayMinimum; }
            set { Setup.RatioDisplayMinimum = value; }
        }

        public double RatioDisplayMaximum
        {
            get { return Setup.RatioDisplayMaximum; }
            set { Setup.RatioDisplayMaximum = value; }
        }

        public RatioSetup.RatioMethod SelectedMethod
        {
            get { return Setup.SelectedMethod; }
            set { Setup.SelectedMethod = value; }
        }

        /// <summary>
        /// Updated in place by UpdateChannels rather than replaced, so a bound list keeps its
        /// instance.
        /// </summary>
        public ObservableCollection<ChannelSetup> AvailableChannels
        {
            get
            {
                if (availableChannels == null)
                {
                    availableChannels = new ObservableCollection<ChannelSetup>();
                }

                return availableChannels;
            }
        }

        /// <summary>
        /// After UpdateChannels changes the list, it raises notifications for both reference ids so
        /// selectors resolve them against the new items.
        /// </summary>
        public long SelectedReferenceIdChannel1
        {
            get { return Setup.SelectedReferenceIdChannel1; }
            set { Setup.SelectedReferenceIdChannel1 = value; }
        }

        public long SelectedReferenceIdChannel2
        {
            get { return Setup.SelectedReferenceIdChannel2; }
            set { Setup.SelectedReferenceIdChannel2 = value; }
        }

        public RatioSetup.RatioBackgroundCorrection SelectedBackgroundCorrection
        {
            get { return Setup.SelectedBackgroundCorrection; }
            set { Setup.SelectedBackgroundCorrection = value; }
        }

        public int BackgroundCorrectionChannel1
        {
            get { return Setup.BackgroundCorrectionChannel1; }
            set { Setup.BackgroundCorrectionChannel1 = value; }
        }

        public int BackgroundCorrectionChannel2
        {
            get { return Setup.BackgroundCorrectionChannel2; }
            set { Setup.BackgroundCorrectionChannel2 = value; }
        }

        public GraphicElementCollection PhysiologyRoiElements
        {
            get
            {
                if (physiologyRoiElements == null)
                {
                    physiologyRoiElements = new GraphicElementCollection();
                }
                return physiologyRoiElements;
            }
        }

        public bool IsBackgroundROIDefined
        {
            get { return Setup.IsBackgroundROIDefined; }
            set { Setup.IsBackgroundROIDefined = value; }
        }

        public int SelectedRoiId
        {
            get { return Setup.SelectedRoiId; }
            set { Setup.SelectedRoiId = value; }
        }

        public int AverageFrame
        {
            get { return Setup.AverageFrame; }
            set { Setup.AverageFrame = value; }
        }

        public double Multiplicator
        {
            get { return Setup.Multiplicator; }
            set { Setup.Multiplicator = value; }
        }

        public bool IsOptionalThreshold
        {
            get { return Setup.IsOptionalThreshold; }
            set { Setup.IsOptionalThreshold = value; }
        }

        public int OptionalThresholdChannel1
        {
            get { return Setup.OptionalThresholdChannel1; }
            set { Setup.OptionalThresholdChannel1 = value; }
        }

        public int OptionalThresholdChannel2
        {
            get { return Setup.OptionalThresholdChannel2; }
            set { Setup.OptionalThresholdChannel2 = value; }
        }

        /// <summary>
        /// Only an owner of type TransactedExperimentViewModel can start the run. Marking the
        /// reference as not defined lets OnExperimentImageDocumentReopened process the resulting
        /// document. The experiment is cloned so the user's own time series settings stay as they
        /// were.
        /// </summary>
        public void DefineRatioReferenceImage()
        {
            var owner = OwnerViewModel as TransactedExperimentViewModel;
            if (owner != null)
            {
                Setup.RaisePropertyChanged("RatioReferenceImage");

                Setup.IsRatioCalculationEnabled = true;
                Setup.IsRatioReferenceImageDefined = false;
                var clonedHardwareExperiment = (HardwareExperiment)this.HardwareExperiment.Clone();
                
                clonedHardwareExperiment.IsSegmented = false;
                
                // Experiment feedback is switched off on the ExperimentFeedbackSetting of
                // the cloned experiment, which is created if absent.
                var feedbackSetting = clonedHardwareExperiment.GetOrCreateAdditionalSetting<ExperimentFeedbackSetting>();
                feedbackSetting.UseExperimentFeedback = false;

                var block = (AcquisitionBlock)clonedHardwareExperiment.CurrentExperimentBlock;
                // The run becomes AverageFrame frames at the minimum interval. For example, an
                // AverageFrame of 10 acquires 10 frames back to back for averaging.
                var timeSetup = block.GetDimensionSetup(typeof(TimeSeriesSetup)) as TimeSeriesSetup;
                timeSetup.DurationUnit = TimeUnitExtended.Cycles;
                timeSetup.Duration = AverageFrame;
                timeSetup.IsLongAsPossible = false;
                timeSetup.Interval = timeSetup.MinInterval;
                timeSetup.IntervalUnit = Zenlelio.Micro.TimeUnit.s;

                owner.StartExperiment(clonedHardwareExperiment);
            }
        }

        protected override void OnOwnerViewModelChanged()
        {
            base.OnOwnerViewModelChanged();

            OnPropertyChanged("IsToolWindowAvailable");
        }

        protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OwnerViewModel_PropertyChanged(sender, e);

            if (e.PropertyName == "IsMultiTrackActivated")
            {
                OnPropertyChanged("IsToolWindowAvailable");
            }
        }

        /// <summary>
        /// Setup comes from the RatioSetup helper of the current block. With no experiment, or a
        /// block that isn't an AcquisitionBlock, the previous Setup stays.
        /// </summary>
        protected override void OnHardwareExperimentChanged()
        {
            if (this.HardwareExperiment != null)
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    this.Setup = (RatioSetup)block.GetHelperSetup(typeof(RatioSetup));
                }
            }
        }

        /// <summary>
        /// Dispatches by property name. The exact matches are tested first, then the Contains
        /// checks catch compound names such as any name containing "Tracks" or "Channels". The
        /// order matters: a name containing both "Channels" and "PhysiologyROILayer" only updates
        /// channels.
        /// </summary>
        protected override void HardwareExperiment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("CurrentExperimentBlock", StringComparison.Ordinal) || 
                e.PropertyName.Equals("RatioSetup", StringComparison.Ordinal))
            {
                var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
                if (block != null)
                {
                    this.Setup = (RatioSetup)block.GetHelperSetup(typeof(RatioSetup));
                }
            }
            else if (e.PropertyName.Equals("MultiTrackSetup", StringComparison.Ordinal) || e.PropertyName.Contains("Tracks") || e.PropertyName.Contains("Channels"))
            {
                UpdateChannels();
            }
            else if (e.PropertyName.Equals("PhysiologyROISetup", StringComparison.Ordinal))
            {
                this.UpdateRois();
                OnPropertyChanged("IsToolWindowAvailable");
            }
            else if (e.PropertyName.Contains("PhysiologyROILayer") || e.PropertyName.Contains("PhysiologyBackgroundLayer"))
            {
                this.UpdateRois();
            }
            else if (e.PropertyName == "IsActivated")
            {
                // IsActivated can come from other sources, so it changes tool window availability
                // only when routed from a PhysiologyROISetup.
                var rpce = e as RoutedPropertyChangedEventArgs;
                if (rpce != null && rpce.OriginalSource is PhysiologyROISetup)
                {
                    OnPropertyChanged("IsToolWindowAvailable");
                }
            }
        }

        /// <summary>
        /// Runs after a new Setup is in place, so the dummy colors and both lists reflect the new
        /// block.
        /// </summary>
        protected override void OnSetupChanged()
        {
            base.OnSetupChanged();

            SetDummyChannelSetting();
            UpdateRequiredCollections();
        }

        /// <summary>
        /// Only color-related Setup properties refresh the dummy setting. During an edit forwarded
        /// from the dummy, the lock makes that refresh return at once.
        /// </summary>
        protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Setup_PropertyChanged(sender, e);

            if (e.PropertyName == "Color" || e.PropertyName == "PaletteName" || e.PropertyName == "SelectedColorMode")
            {
                SetDummyChannelSetting();
            }
        }

        private void UpdateRequiredCollections()
        {
            this.UpdateChannels();
            this.UpdateRois();
        }

        /// <summary>
        /// Keeps AvailableChannels equal to the activated channels of all tracks. Newly added
        /// channels go at the end in track order. Returns without changes if the block or its
        /// MultiTrackSetup is missing.
        /// </summary>
        private void UpdateChannels()
        {
            if (this.HardwareExperiment == null)
            {
                return;
            }

            var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (block == null)
            {
                return;
            }

            var multiTrack = block.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrack == null)
            {
                return;
            }

            // Walks backwards so RemoveAt doesn't shift unvisited items. For example, with [A, B,
            // C] and B deactivated: i=2 keeps C, i=1 removes B, i=0 keeps A.
            for (int i = this.AvailableChannels.Count - 1; i >= 0; i--)
            {
                bool found = false;
                foreach (var track in multiTrack.Tracks)
                {
                    foreach (var channel in track.Channels)
                    {
                        if (channel == this.AvailableChannels[i] && channel.IsActivated)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (found) break;
                }

                if (!found)
                {
                    this.AvailableChannels[i].PropertyChanged -= Channel_PropertyChanged;
                    this.AvailableChannels.RemoveAt(i);
                }
            }

            foreach (var track in multiTrack.Tracks)
            {
                foreach (var channel in track.Channels)
                {
                    if (channel.IsActivated && !this.AvailableChannels.Contains(channel))
                    {
                        this.AvailableChannels.Add(channel);
                    }
                }
            }

            // Every channel, activated or not, is subscribed, so reactivating a channel calls
            // UpdateChannels again. Removing the handler before adding it keeps repeated calls
            // from stacking handlers.
            foreach (var track in multiTrack.Tracks)
            {
                foreach (var channel in track.Channels)
                {
                    channel.PropertyChanged -= Channel_PropertyChanged;
                    channel.PropertyChanged += Channel_PropertyChanged;
                }
            }

            OnPropertyChanged("SelectedReferenceIdChannel1");
            OnPropertyChanged("SelectedReferenceIdChannel2");
        }

        /// <summary>
        /// Only activation toggles change which channels are listed, so other property changes are
        /// ignored.
        /// </summary>
        private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsActivated":
                    this.UpdateChannels();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Needs Setup because it writes IsBackgroundROIDefined and may reset the background
        /// correction.
        /// </summary>
        private void UpdateRois()
        {
            if (this.HardwareExperiment == null || this.Setup == null)
            {
                return;
            }

            var block = this.HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
            if (block == null)
            {
                return;
            }

            var roiSetup = block.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;
            if (roiSetup == null)
            {
                return;
            }

            // Image multiplication correction depends on a background ROI. When the background
            // layer is empty, that choice falls back to None.
            this.IsBackgroundROIDefined = roiSetup.PhysiologyBackgroundLayer.Elements.Count > 0;
            if (!this.IsBackgroundROIDefined && this.Setup.SelectedBackgroundCorrection == RatioSetup.RatioBackgroundCorrection.ImageMultiplication)
            {
                this.Setup.SelectedBackgroundCorrection = RatioSetup.RatioBackgroundCorrection.None;
            }

            // Background elements take priority. For example, with 2 background elements and 5
            // ROIs, the list holds only the 2 background elements. With no background elements, it
            // holds the 5 ROIs.
            GraphicElementCollection elements = roiSetup.PhysiologyBackgroundLayer.Elements.Count > 0 ? roiSetup.PhysiologyBackgroundLayer.Elements : roiSetup.PhysiologyROILayer.Elements;

            // Same in-place sync as for channels: stale elements are removed from the end
            // backwards, then missing ones are appended.
            for (int i = this.PhysiologyRoiElements.Count - 1; i >= 0; i--)
            {
                bool found = false;
                foreach (var element in elements)
                {
                    if (element == this.PhysiologyRoiElements[i])
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    this.PhysiologyRoiElements.RemoveAt(i);
                }
            }

            foreach (var element in elements)
            {
                if (!this.PhysiologyRoiElements.Contains(element))
                {
                    this.PhysiologyRoiElements.Add(element);
                }
            }

            // Lets a bound selector resolve the selected ROI id against the updated list.
            OnPropertyChanged("SelectedRoiId");
        }

        /// <summary>
        /// The dummy's ColorMode maps to Setup.SelectedColorMode. Other property names change
        /// nothing in Setup.
        /// </summary>
        private void DummyChannelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.lockDummyChannelSetting = true;
            if (e.PropertyName == "Color")
            {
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

        /// <summary>
        /// Skipped during forwarding from the dummy and when there is no Setup. Reading
        /// DummyChannelSetting creates it on first use.
        /// </summary>
        private void SetDummyChannelSetting()
        {
            if (this.lockDummyChannelSetting || this.Setup == null)
            {
                return;
            }

            this.DummyChannelSetting.Color = this.Setup.Color;
            this.DummyChannelSetting.PaletteName = this.Setup.PaletteName;
            this.DummyChannelSetting.ColorMode = this.Setup.SelectedColorMode;
        }

        /// <summary>
        /// Handles a reopen only while the reference image is still undefined. That state is set by
        /// DefineRatioReferenceImage and cleared here.
        /// </summary>
        private void OnExperimentImageDocumentReopened(object sender, EventArgs e)
        {
            if (this.Setup == null || this.Setup.IsRatioReferenceImageDefined)
            {
                return;
            }

            var viewModel = this.OwnerViewModel as TransactedExperimentViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Needs a finished experiment and at least one document. The last document is taken as
            // the result of the averaging run.
            if (!viewModel.IsExperimentRunning && viewModel.ExperimentImageDocuments.Count > 0)
            {
                // The flags are set before the image is built, so later reopenings return early
                // even if building or saving fails.
                this.Setup.IsRatioReferenceImageDefined = true;
                this.Setup.IsRatioCalculationEnabled = true;
                var referenceImageDocument = viewModel.ExperimentImageDocuments[viewModel.ExperimentImageDocuments.Count - 1];

                if (referenceImageDocument != null)
                {
                    Micro.Processing.ViewModels.RatioReferenceImageHelper referenceImageHelper = new Micro.Processing.ViewModels.RatioReferenceImageHelper(referenceImageDocument, this.Setup, this.AvailableChannels);

                    ImageDocument referenceImage = null;
                    try
                    {
                        // The source document is closed and replaced only when saving returns a
                        // non-empty name. It is closed without asking to keep it. Any exception is
                        // shown in a message box.
                        referenceImage = referenceImageHelper.CreateReferenceImage();
                        if (referenceImage != null)
                        {
                            var referenceImageName = referenceImageHelper.SaveReferenceImage(referenceImage);
                            if (!string.IsNullOrEmpty(referenceImageName))
                            {
                                this.Setup.RatioReferenceImageName = referenceImageName;

                                referenceImage.Name = referenceImageName;
                                referenceImageDocument.IsConfirmKeepOnCloseRequired = false;
                                DocumentContainerArea.Instance.CloseItem(referenceImageDocument);
                                DocumentContainerArea.Instance.Add(referenceImage);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Micro.Controls.ExtendedMessageBox.Show(ex.Message);
                    }
                }
            }
        }
    }
}
