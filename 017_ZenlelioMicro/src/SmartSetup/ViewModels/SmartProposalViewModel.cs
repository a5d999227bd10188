/*
 * Presents one SmartProposal for display and applies it to hardware configuration. After
 * construction with the owning SmartSetupViewModel, SetData must receive the proposal. SetData
 * builds the signal, crosstalk and speed bar charts and the per-track spectrum drawings; all but
 * the speed chart walk the proposal's nested TrackProposals map in contrast-object order. Bars and
 * drawings take their colours from the setup's matching contrast object view models, through
 * one-way bindings where such a view model exists, and bars take their mode and stretch from setup
 * properties. ApplyToExperiment rebuilds an experiment's track list and hardware settings pool
 * from the proposal, while ApplyAcquisitionMode adapts an acquisition mode setup and the channels
 * for the active imaging device.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.LM;
using Purl.Net.Exeml;
using Zenlelio.Micro.Resources;

namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    /// <summary>
    /// Holds the setup view model from the start and the proposal only after SetData. Until then
    /// the proposal is null, so Type and any apply step that reaches it throw a
    /// NullReferenceException.
    /// </summary>
    public class SmartProposalViewModel : ViewModelBase
    {
        /// <summary>
        /// The setup view model supplies the contrast object view models used for colour lookups,
        /// and the bar mode and stretch properties the bars bind to.
        /// </summary>
        public SmartProposalViewModel(SmartSetupViewModel smartSetup)
        {
            this.smartSetup = smartSetup;
        }

        /// <summary>
        /// Reads and writes the Type of the current proposal, so SetData must have run first.
        /// </summary>
        public SmartProposalType Type
        {
            get
            {
                return smartProposal.Type;
            }
            set
            {
                smartProposal.Type = value;
                OnPropertyChanged("Type");
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                caption = value;
                OnPropertyChanged("Caption");
            }
        }

        public bool IsSelected
        {
            get 
            { 
                return isSelected; 
            }
            set 
            { 
                isSelected = value; 
                OnPropertyChanged("IsSelected"); 
            }
        }

        /// <summary>
        /// Drives the Visibility bindings of every excitation path and excitation contrast drawing
        /// made by AddSpectrumDrawing; false collapses them.
        /// </summary>
        public bool IsExcitationVisible
        {
            get
            {
                return isExcitationVisible;
            }
            set
            {
                isExcitationVisible = value;
                OnPropertyChanged("IsExcitationVisible");
            }
        }

        /// <summary>
        /// Drives the Visibility bindings of every emission path and emission contrast drawing made
        /// by AddSpectrumDrawing; false collapses them.
        /// </summary>
        public bool IsEmissionVisible
        {
            get
            {
                return isEmissionVisible;
            }
            set
            {
                isEmissionVisible = value;
                OnPropertyChanged("IsEmissionVisible");
            }
        }

        /// <summary>
        /// Built by SetData; each bar stands for one channel that targets a contrast object, with
        /// that channel's rating efficiency as its value.
        /// </summary>
        public BarChart SignalBarChart
        {
            get
            {
                return signalBarChart;
            }
            private set
            {
                signalBarChart = value;
                OnPropertyChanged("SignalBarChart");
            }
        }

        /// <summary>
        /// Built by SetData as one MultiBar per targeting channel, holding one bar per contrast
        /// listed as crosstalk for it.
        /// </summary>
        public BarChart CrosstalkBarChart
        {
            get
            {
                return crosstalkBarChart;
            }
            private set
            {
                crosstalkBarChart = value;
                OnPropertyChanged("CrosstalkBarChart");
            }
        }

        public BarChart SpeedBarChart
        {
            get
            {
                return speedBarChart;
            }
            private set
            {
                speedBarChart = value;
                OnPropertyChanged("SpeedBarChart");
            }
        }

        /// <summary>
        /// One collection per distinct track, named T1, T2 and so on in the order SetData first
        /// meets the tracks.
        /// </summary>
        public ObservableCollection<SpectrumDrawingCollection> SpectrumDrawingCollections
        {
            get
            {
                return spectrumDrawingCollections;
            }
            private set
            {
                spectrumDrawingCollections = value;
                OnPropertyChanged("SpectrumDrawingCollections");
            }
        }

        public BarChart.Scale SignalScale
        {
            get
            {
                return signalScale;
            }
            private set
            {
                signalScale = value;
                OnPropertyChanged("SignalScale");
            }
        }

        public BarChart.Scale CrosstalkScale
        {
            get
            {
                return crosstalkScale;
            }
            private set
            {
                crosstalkScale = value;
                OnPropertyChanged("CrosstalkScale");
            }
        }

        public BarChart.Scale SpeedScale
        {
            get
            {
                return speedScale;
            }
            private set
            {
                speedScale = value;
                OnPropertyChanged("SpeedScale");
            }
        }

        /// <summary>
        /// Adapts the given acquisition mode setup to the active imaging device, then adapts each
        /// track with its before and after settings and adapts the channels with stored parameters.
        /// </summary>
        public void ApplyAcquisitionMode(SmartAcquisitionMode acquisitionMode, AcquisitionModeSetup acquisitionModeSetup)
        {
            // Acquisition mode.
            ImagingDevice imagingDevice = AcquisitionDeviceManager.Instance.ActiveImagingDevice;

            // This runs once per call, before any track or channel is adapted.
            acquisitionMode.AdaptAcquisitionMode(acquisitionModeSetup, imagingDevice);

            // Get the stored parameters for the immediate context:
            ParameterCollection storedParams = null;
            // The immediate context may be missing. In that case, as when it holds nothing for the
            // device, an empty collection stands in, so AdaptChannel never receives null.
            HardwareContext immediateContext = HardwareAllocator.Instance.GetContextById("Immediate");
            if (immediateContext != null)
            {
                storedParams = immediateContext.GetStoredParametersForComponent(imagingDevice.ComponentId);
            }

            if (storedParams == null)
            {
                storedParams = new Zenlelio.Micro.ParameterCollection();
            }

            // Tracks and channels.
            foreach (KeyValuePair<TrackProposal, TrackSetup> trackData in smartProposal.TrackProposalSetups)
            {
                TrackProposal trackProposal = trackData.Key;
                TrackSetup trackSetup = trackData.Value;

                // Both settings are looked up by the track setup, so every track setup in
                // TrackProposalSetups needs a before and an after setting keyed under it.
                HardwareSetting beforeTrackSetting = smartProposal.BeforeTrackSettings[trackSetup];
                HardwareSetting afterTrackSetting = smartProposal.AfterTrackSettings[trackSetup];

                acquisitionMode.AdaptTrack(trackProposal, trackSetup, beforeTrackSetting, afterTrackSetting);

                // Walks all channel proposals of the proposal, not only those of the current
                // track. Each one gets the stored parameters of the active imaging device rather
                // than those of its own path.
                foreach (KeyValuePair<ChannelProposal, ChannelSetup> channelData in smartProposal.ChannelProposalSetups)
                {
                    ChannelProposal channelProposal = channelData.Key;
                    ChannelSetup channelSetup = channelData.Value;

                    acquisitionMode.AdaptChannel(channelProposal, channelSetup, storedParams);
                }
            }
        }

        /// <summary>
        /// Replaces the experiment's tracks and its named before and after hardware settings with
        /// those of the proposal. It adapts each track, channel and distinct camera, and sets the
        /// channel pseudo colours.
        /// </summary>
        public void ApplyToExperiment(HardwareExperiment experiment, SmartAcquisitionMode acquisitionMode)
        {
            // An experiment whose current block is not an acquisition block, or whose block has no
            // multi-track setup, is left untouched.
            AcquisitionBlock acquisitionBlock = experiment.CurrentExperimentBlock as AcquisitionBlock;
            if (acquisitionBlock == null)
            {
                return;
            }

            MultiTrackSetup multiTrack = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
            if (multiTrack == null)
            {
                return;
            }

            // Existing tracks are discarded; the list is rebuilt from the proposal's track setups
            // in their order.
            multiTrack.Tracks.Clear();

            HardwareSetting beforeExperimentSetting = smartProposal.BeforeExperimentSetting;
            HardwareSetting afterExperimentSetting = smartProposal.AfterExperimentSetting;

            // Any pool entry named like either proposed experiment setting is collected first and
            // removed in a second loop. A foreach over a standard .NET collection fails if the
            // collection changes during the walk. Example: a pool of Base, Pre and Post, with
            // proposed settings named Pre and Post, ends as Base plus the two new Pre and Post
            // objects.
            List<HardwareSetting> oldBeforeExperimentSettings = new List<HardwareSetting>();
            foreach (HardwareSetting setting in experiment.HardwareSettingsPool)
            {
                if (setting.Name == beforeExperimentSetting.Name || setting.Name == afterExperimentSetting.Name)
                {
                    oldBeforeExperimentSettings.Add(setting);
                }
            }
            foreach (HardwareSetting setting in oldBeforeExperimentSettings)
            {
                experiment.HardwareSettingsPool.Remove(setting);
            }
            // Adding only after the removal leaves one entry per proposed name. The experiment's
            // before and after names then point at the proposal's settings.
            experiment.HardwareSettingsPool.Add(beforeExperimentSetting);
            experiment.HardwareSettingsPool.Add(afterExperimentSetting);
            experiment.BeforeHardwareSettingName = beforeExperimentSetting.Name;
            experiment.AfterHardwareSettingName = afterExperimentSetting.Name;

            // Acquisition mode.
            AcquisitionModeSetup acquisitionModeSetup = acquisitionBlock.GetHelperSetup<AcquisitionModeSetup>();

            // Records cameras already adapted, so a camera used by several channels adapts the
            // acquisition mode once; List.Contains compares with Equals.
            List<Camera> visitedCameras = new List<Camera>();

            // Tracks and channels.
            foreach (TrackSetup trackSetup in smartProposal.TrackSetups)
            {
                // Every track setup must have a track proposal and before and after settings keyed
                // under it.
                TrackProposal trackProposal = smartProposal.TrackSetupProposals[trackSetup];

                HardwareSetting beforeTrackSetting = smartProposal.BeforeTrackSettings[trackSetup];
                HardwareSetting afterTrackSetting = smartProposal.AfterTrackSettings[trackSetup];

                acquisitionMode.AdaptTrack(trackProposal, trackSetup, beforeTrackSetting, afterTrackSetting);

                // The same replace-by-name step as for the experiment settings, done per track.
                // Unlike those, the track setting names are not written to the experiment here.
                List<HardwareSetting> oldBeforeTrackSettings = new List<HardwareSetting>();
                foreach (HardwareSetting setting in experiment.HardwareSettingsPool)
                {
                    if (setting.Name == beforeTrackSetting.Name || setting.Name == afterTrackSetting.Name)
                    {
                        oldBeforeTrackSettings.Add(setting);
                    }
                }
                foreach (HardwareSetting setting in oldBeforeTrackSettings)
                {
                    experiment.HardwareSettingsPool.Remove(setting);
                }
                experiment.HardwareSettingsPool.Add(beforeTrackSetting);
                experiment.HardwareSettingsPool.Add(afterTrackSetting);

                // Only the first track and its channels end up selected; with three tracks, the
                // second and third and all their channels are deselected. Indexing the first
                // element is safe because this loop body only runs when TrackSetups has at least
                // one entry.
                bool isFirstTrack = (trackSetup == smartProposal.TrackSetups[0]);
                trackSetup.IsSelected = isFirstTrack;
                foreach (ChannelSetup channelSetup in trackSetup.Channels)
                {
                    channelSetup.IsSelected = isFirstTrack;
                }

                foreach (ChannelSetup channelSetup in trackSetup.Channels)
                {
                    // Every channel setup of the track must be a key of ChannelSetupProposals.
                    ChannelProposal channelProposal = smartProposal.ChannelSetupProposals[channelSetup];
                    ParameterCollection storedParams = null;
                    // Unlike ApplyAcquisitionMode, the stored parameters here come from the
                    // component at the head of this channel's acquisition path leaf, looked up per
                    // channel. A missing context or entry again yields an empty collection.
                    ComponentId id = channelProposal.AcquisitionPath.Leaf.Head.ComponentId;
                    HardwareContext immediateContext = HardwareAllocator.Instance.GetContextById("Immediate");
                    if (immediateContext != null)
                    {
                        storedParams = immediateContext.GetStoredParametersForComponent(id);
                    }
                    if (storedParams == null)
                    {
                        storedParams = new Zenlelio.Micro.ParameterCollection();
                    }
                    acquisitionMode.AdaptChannel(channelProposal, channelSetup, storedParams);

                    // Only a leaf device that is a Camera adapts the acquisition mode. Two
                    // channels on one camera adapt it once, and channels on two cameras adapt it
                    // twice, in channel order.
                    Camera camera = channelProposal.AcquisitionPath.Leaf.ReferenceDevice as Camera;
                    if (camera != null && !visitedCameras.Contains(camera))
                    {
                        acquisitionMode.AdaptAcquisitionMode(acquisitionModeSetup, camera);
                        visitedCameras.Add(camera);
                    }

                    // The pseudo colour prefers the setup's contrast object view model, so a
                    // colour chosen there carries into the experiment; otherwise the contrast
                    // object's own colour is used.
                    ChannelContrastObject contrastObject = channelSetup.SelectedChannelContrastObject;
                    Color pseudoColor = LookupColor(contrastObject);
                    channelSetup.PseudoColor = pseudoColor;
                }

                // The track joins the multi-track setup only after all its channels are
                // configured.
                multiTrack.Tracks.Add(trackSetup);
            }
        }

        /// <summary>
        /// Stores the proposal and rebuilds all charts and spectra from it. The backing fields are
        /// assigned directly rather than through the private setters, so no PropertyChanged is
        /// raised for them here.
        /// </summary>
        public void SetData(SmartProposal smartSetupProposal)
        {
            smartProposal = smartSetupProposal;

            signalBarChart = CreateSignalBarChart();
            crosstalkBarChart = CreateCrosstalkBarChart();
            speedBarChart = CreateSpeedBarChart();

            spectrumDrawingCollections = CreateSpectrumDrawingCollections();
        }

        /// <summary>
        /// Searches the setup's contrast object view models in order, comparing with Equals. The
        /// first match wins, and with no match the contrast object's own Color is returned.
        /// </summary>
        private Color LookupColor(ChannelContrastObject contrastObject)
        {
            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObjectVM in smartSetup.ContrastObjects)
            {
                if (contrastObjectVM.ContrastObject.Equals(contrastObject))
                {
                    return contrastObjectVM.PseudoColor;
                }
            }

            return contrastObject.Color;
        }

        /// <summary>
        /// The one-way binding follows the view model's PseudoColor through the ColorToBrush
        /// converter, so a target tracks that colour as long as the view model reports its changes.
        /// Returns null when no view model matches, which leaves the caller's static brush in
        /// place.
        /// </summary>
        private Binding LookupColorBinding(ChannelContrastObject contrastObject)
        {
            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObjectVM in smartSetup.ContrastObjects)
            {
                if (contrastObjectVM.ContrastObject.Equals(contrastObject))
                {
                    return new Binding
                    {
                        Source = contrastObjectVM,
                        Path = new PropertyPath("PseudoColor"),
                        Mode = BindingMode.OneWay,
                        Converter = ValueConverters.ColorToBrush,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// The same lookup as LookupColorBinding, but the converter turns the colour into the
        /// striped crosstalk brush; each call creates a new converter instance.
        /// </summary>
        private Binding LookupCrosstalkBinding(ChannelContrastObject contrastObject)
        {
            foreach (Zenlelio.Micro.Acquisition.ViewModels.ContrastObjectViewModel contrastObjectVM in smartSetup.ContrastObjects)
            {
                if (contrastObjectVM.ContrastObject.Equals(contrastObject))
                {
                    return new Binding
                    {
                        Source = contrastObjectVM,
                        Path = new PropertyPath("PseudoColor"),
                        Mode = BindingMode.OneWay,
                        Converter = new ColorToCrosstalkBrushConverter()
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the contrast objects in order, then each TrackProposals group containing the
        /// contrast, then each track of that group whose key list contains it. Within such a track,
        /// every channel whose crosstalk rating for the group targets the contrast adds one bar.
        /// Example: contrasts A and B in one group, with one track whose channels target A and B,
        /// give two bars, A's first. A contrast found in two groups yields a bar for each, and one
        /// covered by no channel yields none.
        /// </summary>
        private BarChart CreateSignalBarChart()
        {
            List<Bar> bars = new List<Bar>();

            foreach (ChannelContrastObject contrastObject in smartProposal.ContrastObjects.Items)
            {
                foreach (KeyValuePair<List<ChannelContrastObject>, Dictionary<List<ChannelContrastObject>, TrackProposal>> pair in smartProposal.TrackProposals)
                {
                    List<ChannelContrastObject> crosstalkContrastObjects = pair.Key;
                    Dictionary<List<ChannelContrastObject>, TrackProposal> trackProposals = pair.Value;

                    if (!crosstalkContrastObjects.Contains(contrastObject))
                    {
                        continue;
                    }

                    foreach (KeyValuePair<List<ChannelContrastObject>, TrackProposal> trackProposalPair in trackProposals)
                    {
                        List<ChannelContrastObject> contrastObjects = trackProposalPair.Key;
                        TrackProposal trackProposal = trackProposalPair.Value;

                        if (!contrastObjects.Contains(contrastObject))
                        {
                            continue;
                        }

                        foreach (ChannelProposal channelProposal in trackProposal.ChannelProposals)
                        {
                            // The rating is keyed by the group's contrast list from the outer
                            // loop, and its TargetContrast decides which contrast this channel's
                            // bar belongs to.
                            CrosstalkRating crosstalkRating = channelProposal.SampledCrosstalkRatings[crosstalkContrastObjects];
                            ChannelContrastObject targetContrast = crosstalkRating.TargetContrast;

                            if (!targetContrast.Equals(contrastObject))
                            {
                                continue;
                            }

                            // The bar's main value is the rating efficiency. The illumination and
                            // acquisition path efficiencies for the same target ride along as the
                            // excitation and emission values.
                            double crosstalkEfficiency = crosstalkRating.Efficiency;

                            PathProposal illuminationPath = channelProposal.IlluminationPath;
                            SpectrumRating sampledSpectrumRating = illuminationPath.SampledSpectrumRatings[targetContrast];
                            double excitationEfficiency = sampledSpectrumRating.Efficiency;

                            PathProposal acquisitionPath = channelProposal.AcquisitionPath;
                            SpectrumRating sampledSpectrumRating2 = acquisitionPath.SampledSpectrumRatings[targetContrast];
                            double emissionEfficiency = sampledSpectrumRating2.Efficiency;

                            Color color = LookupColor(targetContrast);
                            // A static brush for the case where no view model matches; the binding
                            // below replaces it when one does.
                            Brush brush = new SolidColorBrush(color);

                            Bar bar = new Bar(crosstalkEfficiency, brush);
                            bar.ExcitationValue = excitationEfficiency;
                            bar.EmissionValue = emissionEfficiency;
                            Binding binding = LookupColorBinding(targetContrast);
                            if (binding != null)
                            {
                                BindingOperations.SetBinding(bar, Bar.BrushProperty, binding);
                            }
                            // Mode and stretch bind to the setup view model, so all signal bars
                            // built here switch together when SignalBarMode or SignalStretch
                            // changes.
                            Binding modeBinding = new Binding();
                            modeBinding.Source = smartSetup;
                            modeBinding.Path = new PropertyPath("SignalBarMode");
                            modeBinding.Mode = BindingMode.OneWay;
                            BindingOperations.SetBinding(bar, Bar.ModeProperty, modeBinding);
                            Binding stretchBinding = new Binding();
                            stretchBinding.Source = smartSetup;
                            stretchBinding.Path = new PropertyPath("SignalStretch");
                            stretchBinding.Mode = BindingMode.OneWay;
                            BindingOperations.SetBinding(bar, Bar.StretchProperty, stretchBinding);
                            bars.Add(bar);
                        }
                    }
                }
            }
            return new BarChart(bars);
        }

        /// <summary>
        /// Uses the same traversal as CreateSignalBarChart, but each matching channel becomes a
        /// MultiBar with one bar per contrast in its rating's CrosstalkContrasts. An empty list
        /// gives an empty MultiBar.
        /// </summary>
        private BarChart CreateCrosstalkBarChart()
        {
            List<MultiBar> multiBars = new List<MultiBar>();

            foreach (ChannelContrastObject contrastObject in smartProposal.ContrastObjects.Items)
            {
                foreach (KeyValuePair<List<ChannelContrastObject>, Dictionary<List<ChannelContrastObject>, TrackProposal>> pair in smartProposal.TrackProposals)
                {
                    List<ChannelContrastObject> crosstalkContrastObjects = pair.Key;
                    Dictionary<List<ChannelContrastObject>, TrackProposal> trackProposals = pair.Value;

                    if (!crosstalkContrastObjects.Contains(contrastObject))
                    {
                        continue;
                    }

                    foreach (KeyValuePair<List<ChannelContrastObject>, TrackProposal> trackProposalPair in trackProposals)
                    {
                        List<ChannelContrastObject> contrastObjects = trackProposalPair.Key;
                        TrackProposal trackProposal = trackProposalPair.Value;

                        if (!contrastObjects.Contains(contrastObject))
                        {
                            continue;
                        }

                        foreach (ChannelProposal channelProposal in trackProposal.ChannelProposals)
                        {
                            CrosstalkRating crosstalkRating = channelProposal.SampledCrosstalkRatings[crosstalkContrastObjects];
                            ChannelContrastObject targetContrast = crosstalkRating.TargetContrast;

                            if (!targetContrast.Equals(contrastObject))
                            {
                                continue;
                            }

                            List<ChannelContrastObject> crosstalkContrastObjects2 = crosstalkRating.CrosstalkContrasts;

                            List<Bar> bars = new List<Bar>();

                            foreach (ChannelContrastObject crosstalkContrastObject in crosstalkContrastObjects2)
                            {
                                // The bar value is this channel's rating efficiency for the
                                // crosstalk contrast. The path efficiencies below are also taken
                                // for the crosstalk contrast, not for the target.
                                SpectrumRating sampledSpectrumRating = channelProposal.SampledSpectrumRatings[crosstalkContrastObject];
                                double crosstalkEfficiency = sampledSpectrumRating.Efficiency;

                                PathProposal illuminationPath = channelProposal.IlluminationPath;
                                SpectrumRating sampledSpectrumRating2 = illuminationPath.SampledSpectrumRatings[crosstalkContrastObject];
                                double excitationEfficiency = sampledSpectrumRating2.Efficiency;

                                PathProposal acquisitionPath = channelProposal.AcquisitionPath;
                                SpectrumRating sampledSpectrumRating3 = acquisitionPath.SampledSpectrumRatings[crosstalkContrastObject];
                                double emissionEfficiency = sampledSpectrumRating3.Efficiency;

                                Color color = LookupColor(crosstalkContrastObject);
                                // The stops hold the colour up to 0.49 and turn transparent from
                                // 0.50, which gives a hard edge. With absolute mapping from (0,0)
                                // to (0.1,0.1) and Repeat spreading, the pattern repeats as
                                // diagonal stripes, half coloured and half clear, every 0.1 units
                                // along each axis. ColorToCrosstalkBrushConverter builds the same
                                // brush, so bound and unbound bars look alike.
                                GradientStopCollection gradientStopCollection = new GradientStopCollection()
                                {
                                    new GradientStop(color, 0.00),
                                    new GradientStop(color, 0.49),
                                    new GradientStop(Colors.Transparent, 0.50),
                                    new GradientStop(Colors.Transparent, 1.00)
                                };
                                LinearGradientBrush brush = new LinearGradientBrush(gradientStopCollection);
                                brush.MappingMode = BrushMappingMode.Absolute;
                                brush.SpreadMethod = GradientSpreadMethod.Repeat;
                                brush.StartPoint = new Point(0, 0);
                                brush.EndPoint = new Point(0.1, 0.1);

                                Bar bar = new Bar(crosstalkEfficiency, brush);
                                bar.ExcitationValue = excitationEfficiency;
                                bar.EmissionValue = emissionEfficiency;
                                Binding binding = LookupCrosstalkBinding(crosstalkContrastObject);
                                if (binding != null)
                                {
                                    BindingOperations.SetBinding(bar, Bar.BrushProperty, binding);
                                }
                                // Bound to CrosstalkBarMode and CrosstalkStretch, independent of
                                // the signal bar settings.
                                Binding modeBinding = new Binding();
                                modeBinding.Source = smartSetup;
                                modeBinding.Path = new PropertyPath("CrosstalkBarMode");
                                modeBinding.Mode = BindingMode.OneWay;
                                BindingOperations.SetBinding(bar, Bar.ModeProperty, modeBinding);
                                Binding stretchBinding = new Binding();
                                stretchBinding.Source = smartSetup;
                                stretchBinding.Path = new PropertyPath("CrosstalkStretch");
                                stretchBinding.Mode = BindingMode.OneWay;
                                BindingOperations.SetBinding(bar, Bar.StretchProperty, stretchBinding);
                                bars.Add(bar);
                            }

                            multiBars.Add(new MultiBar(bars));
                        }
                    }
                }
            }
            return new BarChart(multiBars);
        }

        /// <summary>
        /// A single gray bar valued at SpeedRating. It has no colour, mode or stretch bindings, so
        /// changes in the setup leave it as built.
        /// </summary>
        private BarChart CreateSpeedBarChart()
        {
            List<Bar> bars = new List<Bar>();

            double speedEfficiency = smartProposal.SpeedRating;
            Brush brush = Brushes.Gray;

            bars.Add(new Bar(speedEfficiency, brush));

            return new BarChart(bars);
        }

        /// <summary>
        /// Uses the same traversal order as the bar charts, but yields one collection per distinct
        /// track proposal. visitedTracks skips a track that is met again through another contrast,
        /// and the counter rises only for new tracks. Example: contrasts A and B in track X and
        /// contrast C in track Y give X named T1 and Y named T2; the second visit of X, through B,
        /// adds nothing.
        /// </summary>
        private ObservableCollection<SpectrumDrawingCollection> CreateSpectrumDrawingCollections()
        {
            ObservableCollection<SpectrumDrawingCollection> spectrumDrawings = new ObservableCollection<SpectrumDrawingCollection>();
            int i = 0;
            List<TrackProposal> visitedTracks = new List<TrackProposal>();

            foreach (ChannelContrastObject contrastObject in smartProposal.ContrastObjects.Items)
            {
                foreach (KeyValuePair<List<ChannelContrastObject>, Dictionary<List<ChannelContrastObject>, TrackProposal>> pair in smartProposal.TrackProposals)
                {
                    List<ChannelContrastObject> crosstalkContrastObjects = pair.Key;
                    Dictionary<List<ChannelContrastObject>, TrackProposal> trackProposals = pair.Value;

                    if (!crosstalkContrastObjects.Contains(contrastObject))
                    {
                        continue;
                    }

                    foreach (KeyValuePair<List<ChannelContrastObject>, TrackProposal> trackProposalPair in trackProposals)
                    {
                        List<ChannelContrastObject> contrastObjects = trackProposalPair.Key;
                        TrackProposal trackProposal = trackProposalPair.Value;

                        if (!contrastObjects.Contains(contrastObject))
                        {
                            continue;
                        }

                        if (!visitedTracks.Contains(trackProposal))
                        {
                            visitedTracks.Add(trackProposal);

                            SpectrumDrawingCollection spectrumDrawingCollection = new SpectrumDrawingCollection();
                            // E.g. "T1"
                            string trackNumber = Localizer.Instance.GetGroupedString("SmartProposal", "TrackNumber", "T{0}");
                            // Pre-increment makes numbering start at 1.
                            spectrumDrawingCollection.Name = string.Format(trackNumber, (++i).ToString());

                            // Unlike the bar charts, every channel of the track is drawn. Each is
                            // drawn against the target of its rating for the group through which
                            // the track was first met.
                            foreach (ChannelProposal channelProposal in trackProposal.ChannelProposals)
                            {
                                CrosstalkRating crosstalkRating = channelProposal.SampledCrosstalkRatings[crosstalkContrastObjects];
                                ChannelContrastObject targetContrast = crosstalkRating.TargetContrast;

                                AddSpectrumDrawing(spectrumDrawingCollection, channelProposal, targetContrast);
                            }

                            spectrumDrawings.Add(spectrumDrawingCollection);
                        }
                    }
                }
            }

            return spectrumDrawings;
        }

        /// <summary>
        /// Builds four drawings for one channel. The illumination and acquisition path spectra for
        /// the target are filled in its colour without an outline. The target's own excitation and
        /// emission spectra are outlined in white without a fill.
        /// </summary>
        private void AddSpectrumDrawing(SpectrumDrawingCollection spectrumDrawings, ChannelProposal channelProposal, ChannelContrastObject targetContrast)
        {
            PathProposal illuminationPath = channelProposal.IlluminationPath;
            PathProposal acquisitionPath = channelProposal.AcquisitionPath;
            SampledSpectrumRating excitationSpectrumRating = illuminationPath.SampledSpectrumRatings[targetContrast];
            SampledSpectrumRating emissionSpectrumRating = acquisitionPath.SampledSpectrumRatings[targetContrast];
            SpectrumDataCollection excitationPath = excitationSpectrumRating.Spectrum;
            SpectrumDataCollection emissionPath = emissionSpectrumRating.Spectrum;
            SpectrumDataCollection excitationContrast;
            SpectrumDataCollection emissionContrast;

            // For fluorescence contrasts, get contrast spectra. For other contrasts, create empty (one) spectra.
            if (targetContrast is FluorescenceContrastObject)
            {
                FluorescenceContrastObject fluorescenceContrast = targetContrast as FluorescenceContrastObject;
                excitationContrast = fluorescenceContrast.ExcitationSampledSpectrum;
                emissionContrast = fluorescenceContrast.EmissionSampledSpectrum;
            }
            else
            {
                excitationContrast = TransmittanceDataCollection.One;
                emissionContrast = TransmittanceDataCollection.One;
            }

            // Two separate brushes of the same colour, so the two path drawings do not share a
            // brush object; a matching view model replaces both through the bindings below.
            SolidColorBrush brushPath = new SolidColorBrush(LookupColor(targetContrast));
            SolidColorBrush brushContrast = new SolidColorBrush(LookupColor(targetContrast));
            SolidColorBrush brushBackground = null;
            Pen penPath = null;
            Pen penContrast = null;
            Pen penBackground = new Pen(Brushes.White, 1.0);
            Pen penEmissionBackground = new Pen(Brushes.White, 1.0);

            SpectrumDrawing excitationPathDrawing = new SpectrumDrawing(brushPath, penPath, excitationPath);
            SpectrumDrawing emissionPathDrawing = new SpectrumDrawing(brushContrast, penContrast, emissionPath);
            SpectrumDrawing excitationContrastDrawing = new SpectrumDrawing(brushBackground, penBackground, excitationContrast);
            SpectrumDrawing emissionContrastDrawing = new SpectrumDrawing(brushBackground, penEmissionBackground, emissionContrast);

            // Only the path drawings follow the view model colour, and the contrast outlines stay
            // white. Sharing one Binding between two targets works because each SetBinding creates
            // its own binding expression.
            Binding binding = LookupColorBinding(targetContrast);
            if (binding != null)
            {
                BindingOperations.SetBinding(excitationPathDrawing, SpectrumDrawing.BrushProperty, binding);
                BindingOperations.SetBinding(emissionPathDrawing, SpectrumDrawing.BrushProperty, binding);
            }

            // The excitation path and excitation contrast drawings share this visibility, so
            // toggling IsExcitationVisible shows or collapses both; the emission pair below works
            // the same way.
            Binding excitationBinding = new Binding();
            excitationBinding.Source = this;
            excitationBinding.Path = new PropertyPath("IsExcitationVisible");
            excitationBinding.Mode = BindingMode.OneWay;
            excitationBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            BindingOperations.SetBinding(excitationPathDrawing, SpectrumDrawing.VisibilityProperty, excitationBinding);
            BindingOperations.SetBinding(excitationContrastDrawing, SpectrumDrawing.VisibilityProperty, excitationBinding);

            Binding emmissionBinding = new Binding();
            emmissionBinding.Source = this;
            emmissionBinding.Path = new PropertyPath("IsEmissionVisible");
            emmissionBinding.Mode = BindingMode.OneWay;
            emmissionBinding.Converter = ValueConverters.BoolToVisibilityCollapsed;
            BindingOperations.SetBinding(emissionPathDrawing, SpectrumDrawing.VisibilityProperty, emmissionBinding);
            BindingOperations.SetBinding(emissionContrastDrawing, SpectrumDrawing.VisibilityProperty, emmissionBinding);

            spectrumDrawings.Add(excitationPathDrawing);
            spectrumDrawings.Add(emissionPathDrawing);
            spectrumDrawings.Add(excitationContrastDrawing);
            spectrumDrawings.Add(emissionContrastDrawing);
        }

        #region Nested Types

        /// <summary>
        /// Turns a Color into the striped brush used for crosstalk bars, matching the brush that
        /// CreateCrosstalkBarChart builds directly.
        /// </summary>
        private class ColorToCrosstalkBrushConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                // Any value that is not a Color, including null, returns UnsetValue, which makes
                // the binding use its FallbackValue or the property's default.
                if (!(value is Color))
                {
                    return DependencyProperty.UnsetValue;
                }

                Color color = (Color)value;

                GradientStopCollection gradientStopCollection = new GradientStopCollection()
                {
                    new GradientStop(color, 0.00),
                    new GradientStop(color, 0.49),
                    new GradientStop(Colors.Transparent, 0.50),
                    new GradientStop(Colors.Transparent, 1.00)
                };
                LinearGradientBrush brush = new LinearGradientBrush(gradientStopCollection);
                brush.MappingMode = BrushMappingMode.Absolute;
                brush.SpreadMethod = GradientSpreadMethod.Repeat;
                brush.StartPoint = new Point(0, 0);
                brush.EndPoint = new Point(0.1, 0.1);

                // The brush is frozen only when the parameter reads Freeze in any letter case and
                // the brush can be frozen. The bindings created in this class pass no parameter,
                // so their brushes stay mutable.
                if (parameter != null && "Freeze".Equals(parameter.ToString(), System.StringComparison.OrdinalIgnoreCase))
                {
                    if (brush.CanFreeze)
                    {
                        brush.Freeze();
                    }
                }

                return brush;
            }

            /// <summary>
            /// Only one-way conversion exists; the bindings here are OneWay, so WPF does not call
            /// this.
            /// </summary>
            public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
            {
                throw new System.NotSupportedException();
            }

        }

        #endregion

        #region Fields

        /// <summary>
        /// Default caption until one is set; isSelected starts false.
        /// </summary>
        private string caption = "Proposal";
        /// <summary>
        /// Both spectrum kinds start visible, so all four drawings per channel show until toggled.
        /// </summary>
        private bool isExcitationVisible = true;
        private bool isEmissionVisible = true;

        /// <summary>
        /// Exposed through the scale properties. The crosstalk scale differs from the other two
        /// only in its second argument, 0.5 instead of 1.0.
        /// </summary>
        private BarChart.Scale signalScale = new BarChart.Scale(0.0, 1.0, 0.1);
        private BarChart.Scale crosstalkScale = new BarChart.Scale(0.0, 0.5, 0.1);
        private BarChart.Scale speedScale = new BarChart.Scale(0.0, 1.0, 0.1);

        /// <summary>
        /// Null until SetData; every chart builder and both apply methods read it.
        /// </summary>
        private SmartProposal smartProposal;
        private bool isSelected;
        private BarChart signalBarChart;
        private BarChart crosstalkBarChart;
        private BarChart speedBarChart;

        /// <summary>
        /// Starts as an empty collection, so a view bound before SetData sees no spectra rather
        /// than null.
        /// </summary>
        private ObservableCollection<SpectrumDrawingCollection> spectrumDrawingCollections = new ObservableCollection<SpectrumDrawingCollection>();

        /// <summary>
        /// Source of the bar mode and stretch bindings and, through its contrast object view
        /// models, of every colour lookup.
        /// </summary>
        private SmartSetupViewModel smartSetup;
        #endregion
    }
}
