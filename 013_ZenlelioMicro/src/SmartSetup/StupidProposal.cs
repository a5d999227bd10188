/*
 * Turns one chosen experiment proposal into setup objects ready to apply: named before/after
 * hardware settings for the experiment and for its track, plus a track setup with one channel
 * setup per channel proposal. The constructor does all the work in a fixed order. It stores the
 * inputs, merges the general and experiment parameters and copies the track's ratings. It then
 * builds the shortened, named hardware settings and finally assembles the track and channel
 * setups. Later, ApplyCameraParameters writes camera values into the stored channel setup, and
 * Dispose releases the four hardware settings built here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.SmartSetup
{
    /// <summary> 
    /// Based on the ExperimentProposal, a StupidProposal can be instantiated to be executed in the foreseen experiment.
    /// A set of ExperimentProposals (i.e. the results of an ExperimentWizard session) result in a set of StupidProposals.
    /// </summary>
    public class StupidProposal : IDisposable
    {
        /// <summary>
        /// Used when the resolved exposure is at or below the camera's minimum; e.g. a requested 0
        /// with a minimum of 0.1 becomes 20.0.
        /// </summary>
        const double DefaultExposureTime = 20.0;

        #region Fields

        /// <summary>
        /// MergeExperimentProposal fills these with general-proposal parameters first and
        /// experiment-proposal parameters second; the activated result is wrapped into the
        /// before/after experiment hardware settings.
        /// </summary>
        private ParameterCollectionGroup beforeExperimentParameters = new ParameterCollectionGroup();
        private ParameterCollectionGroup afterExperimentParameters = new ParameterCollectionGroup();

        ExperimentProposal experimentProposal;
        List<ChannelContrastObject> contrastObjects;
        GeneralProposal generalProposal;
        TrackProposal trackProposal;
        ChannelContrastObject contrastObject;
        /// <summary>
        /// Copied from the track's sampled multichannel efficiency and speed rating during
        /// construction; nothing in this class assigns them afterwards.
        /// </summary>
        double signalRating;
        double speedRating;
        HardwareSetting beforeExperimentSetting;
        HardwareSetting afterExperimentSetting;
        TrackSetup trackSetup;
        /// <summary>
        /// Holds the last channel setup built in the constructor; ApplyCameraParameters writes the
        /// values of every camera channel into this one setup.
        /// </summary>
        ChannelSetup channelSetup;
        HardwareSetting beforeTrackSetting;
        HardwareSetting afterTrackSetting;

        #endregion

        #region Construction

        /// <summary>
        /// Needs at least one track proposal and at least one contrast object, because only index 0
        /// of each is used and indexing an empty contrastObjects list throws.
        /// </summary>
        public StupidProposal(ExperimentProposal experimentProposal, List<ChannelContrastObject> contrastObjects, GeneralProposal generalProposal)
        {
            // Init private properties
            this.experimentProposal = experimentProposal;
            this.contrastObjects = contrastObjects;
            this.generalProposal = generalProposal;
            

            // Create experiment proposals by merging those from general, optics and track proposal

            // Only one track supported at the moment
            this.trackProposal = experimentProposal.TrackProposals[0];
            this.contrastObject = contrastObjects[0];

            // Must run after trackProposal is assigned, because it reads the track's sampled
            // rating keyed by contrastObjects.
            MergeExperimentProposal();

            // The merged groups are wrapped into settings and then replaced by their shortened
            // forms; only the shortened settings get names and are exposed and disposed.
            beforeExperimentSetting = new HardwareSetting(beforeExperimentParameters);
            afterExperimentSetting = new HardwareSetting(afterExperimentParameters);

            beforeExperimentSetting = beforeExperimentSetting.GetAsShortenedHardwareSetting();
            afterExperimentSetting = afterExperimentSetting.GetAsShortenedHardwareSetting();

            var beforeHardwareSettingPrefix = Localizer.Instance.GetGroupedString("SmartSetup", "HardwareSettings_Prefix_BeforeExperiment", "Before Exp");
            var afterHardwareSettingPrefix = Localizer.Instance.GetGroupedString("SmartSetup", "HardwareSettings_Prefix_AfterExperiment", "After Exp");
            var beforeHardwareSettingPrefix2 = Localizer.Instance.GetGroupedString("SmartSetup", "HardwareSettings_Prefix_BeforeTrack", "Before");
            var afterHardwareSettingPrefix2 = Localizer.Instance.GetGroupedString("SmartSetup", "HardwareSettings_Prefix_AfterTrack", "After");
            // Names take the form "prefix [combined short names]"; e.g. the fallback prefix
            // "Before Exp" with combined names N gives "Before Exp [N]".
            var combinedContrastObjectNames = ContrastObjectCollection.CombineShortNames(contrastObjects);
            var beforeExperimentSettingName = string.Format("{0} [{1}]", beforeHardwareSettingPrefix, combinedContrastObjectNames);
            var afterExperimentSettingName = string.Format("{0} [{1}]", afterHardwareSettingPrefix, combinedContrastObjectNames);
            beforeExperimentSetting.Name = beforeExperimentSettingName;
            afterExperimentSetting.Name = afterExperimentSettingName;

            beforeTrackSetting = new HardwareSetting();
            afterTrackSetting = new HardwareSetting();

            
            // Activates every track and context collection before they are merged into the track
            // settings, as MergeExperimentProposal does for the experiment parameters.
            foreach (ParameterCollection parameterCollection in trackProposal.BeforeParameters)
                parameterCollection.IsActivated = true;

            foreach (ParameterCollection parameterCollection in trackProposal.AfterParameters)
                parameterCollection.IsActivated = true;

            foreach (ParameterCollection parameterCollection in trackProposal.ContextBeforeParameters)
                parameterCollection.IsActivated = true;

            foreach (ParameterCollection parameterCollection in trackProposal.ContextAfterParameters)
                parameterCollection.IsActivated = true;

            // Context parameters are merged after the track's own, so each setting holds both;
            // TrackProposal fills its context collections only in GatherContext, not in its
            // constructor.
            beforeTrackSetting.ParameterCollections.Merge(trackProposal.BeforeParameters);
            beforeTrackSetting.ParameterCollections.Merge(trackProposal.ContextBeforeParameters);

            afterTrackSetting.ParameterCollections.Merge(trackProposal.AfterParameters);
            afterTrackSetting.ParameterCollections.Merge(trackProposal.ContextAfterParameters);

            

            beforeTrackSetting = beforeTrackSetting.GetAsShortenedHardwareSetting();
            afterTrackSetting = afterTrackSetting.GetAsShortenedHardwareSetting();

            var combinedContrastObjectNames2 = ContrastObjectCollection.CombineShortNames(contrastObjects);
            var beforeTrackSettingName = string.Format("{0} [{1}]", beforeHardwareSettingPrefix2, combinedContrastObjectNames2);
            var afterTrackSettingName = string.Format("{0} [{1}]", afterHardwareSettingPrefix2, combinedContrastObjectNames2);
            beforeTrackSetting.Name = beforeTrackSettingName;
            afterTrackSetting.Name = afterTrackSettingName;

            // The track setup refers to its hardware settings only by name, so these names must
            // match the ones given to beforeTrackSetting and afterTrackSetting above.
            TrackSetup newTrackSetup = new TrackSetup();
            newTrackSetup.BeforeHardwareSettingName = beforeTrackSettingName;
            newTrackSetup.AfterHardwareSettingName = afterTrackSettingName;
            

            // A direct device is selected only when exactly one tag starts with "Direct."; the
            // rest of that tag becomes the component id, e.g. "Direct.Abc" selects "Abc". Zero or
            // several such tags leave SelectedDirectDevice untouched.
            var directTags = trackProposal.Tags.Where(t => t.StartsWith("Direct."));
            if (directTags.Count() == 1)
            {
                string directTag = directTags.First();
                ComponentId _directComponentId = new ComponentId(directTag.Substring("Direct.".Length));
                newTrackSetup.SelectedDirectDevice = _directComponentId;
            }

            newTrackSetup.SelectedZStackMode = ZStackMode.Yes;
          

            // Only one channel supported at the moment
            foreach (ChannelProposal channel in trackProposal.ChannelProposals)
            {
                // Every channel setup is built from the same first contrast object, so with
                // several channels all carry its name and color, and channelSetup ends as the last
                // one added.
                ChannelSetup newChannelSetup = new ChannelSetup();
                newChannelSetup.Name = contrastObject.Name;
                newChannelSetup.SelectedChannelContrastObject = contrastObject;
                newChannelSetup.PseudoColor = contrastObject.Color;
                newChannelSetup.IsActivated = true;
                newChannelSetup.IsSelected = true;

                newTrackSetup.Channels.Add(newChannelSetup);
                channelSetup = newChannelSetup;
            }

            trackSetup = newTrackSetup;
        }

        #endregion

        #region Properties

        public ExperimentProposal ExperimentProposal
        {
            get { return this.experimentProposal; }
        }

        public TrackProposal TrackProposal
        {
            get { return this.trackProposal; }
        }

        public ChannelContrastObject ContrastObject
        {
            get { return this.contrastObject; }
        }

        public double SignalRating
        {
            get { return this.signalRating; }
        }

        public double SpeedRating
        {
            get { return this.speedRating; }
        }

        public HardwareSetting BeforeExperimentSetting
        {
            get { return this.beforeExperimentSetting; }
        }

        public HardwareSetting AfterExperimentSetting
        {
            get { return this.afterExperimentSetting; }
        }
       
        public TrackSetup TrackSetup
        {
            get { return this.trackSetup; }
        }

        public ChannelSetup ChannelSetup
        {
            get { return this.channelSetup; }
        }

        public HardwareSetting BeforeTrackSetting
        {
            get { return this.beforeTrackSetting; }
        }

        public HardwareSetting AfterTrackSetting
        {
            get { return this.afterTrackSetting; }
        }
            
        #endregion

        #region Methods
        /// <summary>
        /// Releases the resources.
        /// </summary>
        public void Dispose()
        {
              Dispose(true);
              GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Starts from each camera's current exposure, adjust, auto-exposure and EM gain values and
        /// overrides any of them named in parameters; a null parameters argument keeps the camera
        /// values. Channels whose acquisition path does not end in a camera are skipped, and a null
        /// trackProposal makes the call do nothing.
        /// </summary>
        public void ApplyCameraParameters(ParameterCollection parameters)
        {
            if (this.trackProposal == null)
            {
                return;
            }

            foreach (ChannelProposal channelProposal in trackProposal.ChannelProposals)
            {
                Zenlelio.Micro.Devices.Cameras.Camera camera = channelProposal.AcquisitionPath.Leaf.ReferenceDevice as Zenlelio.Micro.Devices.Cameras.Camera;
                if (camera != null)
                {
                    ComponentId cameraId = camera.ComponentId;

                    var cameraExposure = camera.ExposureTime;
                    var cameraAdjust = camera.Adjust;
                    var cameraAuto = camera.IsAutoExposure;
                    var cameraGain = camera.EMGain;

                    if (parameters != null)
                    {
                        var exposureParameters = parameters.Find("ExposureTime");
                        if (exposureParameters != null)
                        {
                            cameraExposure = exposureParameters.ToDoubleValue(DefaultExposureTime);
                        }

                        var autoExposureParameters = parameters.Find("AutoExposure");
                        if (autoExposureParameters != null)
                        {
                            cameraAuto = autoExposureParameters.ToBooleanValue(false);
                        }

                        var adjustParameters = parameters.Find("Adjust");
                        if (adjustParameters != null)
                        {
                            cameraAdjust = adjustParameters.ToDoubleValue(0.8);
                        }

                        var gainParameters = parameters.Find("EMGain");
                        if (gainParameters != null)
                        {
                            cameraGain = gainParameters.ToDoubleValue(0);
                        }
                    }

                    // This check applies to the value from the camera as well as to the one from
                    // parameters; either falls back to DefaultExposureTime at or below the camera
                    // minimum.
                    if (cameraExposure <= camera.MinExposureTime)
                    {
                        cameraExposure = DefaultExposureTime;
                    }

                    // The frame setup is created once and then reused, so with several camera
                    // channels each one overwrites the same setup and the last camera processed
                    // wins.
                    var cameraFrameSetup = this.channelSetup.DataGrabberSetup as CameraFrameSetup;
                    if (cameraFrameSetup == null)
                    {
                        cameraFrameSetup = new CameraFrameSetup();
                        this.channelSetup.DataGrabberSetup = cameraFrameSetup;
                    }

                    cameraFrameSetup.SelectedImagingDevice = cameraId;
                    cameraFrameSetup.ExposureTime = cameraExposure;
                    cameraFrameSetup.ExposureAdjust = cameraAdjust;
                    cameraFrameSetup.IsAutoExposureChecked = cameraAuto;
                    cameraFrameSetup.EMGain = cameraGain;
                }
            }
        }
        
        /// <summary>
        /// With disposing true, releases the four hardware settings held by this proposal; a false
        /// argument releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.beforeExperimentSetting.Dispose();
                this.afterExperimentSetting.Dispose();
                this.beforeTrackSetting.Dispose();
                this.afterTrackSetting.Dispose();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Merges the general parameters before the experiment parameters into the experiment
        /// groups, then copies the ratings and activates every merged collection.
        /// </summary>
        private void MergeExperimentProposal()
        {
            beforeExperimentParameters.Merge(generalProposal.BeforeParameters);
            afterExperimentParameters.Merge(generalProposal.AfterParameters);

            beforeExperimentParameters.Merge(experimentProposal.BeforeParameters);
            afterExperimentParameters.Merge(experimentProposal.AfterParameters);

            // Create proposal rating
            MultichannelRating rating = trackProposal.SampledMultichannelRatings[contrastObjects];
            // The track's dictionary uses ContrastObjectListComparer, so a list equal to one rated
            // earlier by TrackProposal.CalculateRating finds its entry even as a different
            // instance; a set never rated makes the dictionary indexer throw KeyNotFoundException.
            signalRating = rating.Efficiency;
            speedRating = trackProposal.SpeedRating;

            foreach (ParameterCollection parameterCollection in beforeExperimentParameters)
                parameterCollection.IsActivated = true;

            foreach (ParameterCollection parameterCollection in afterExperimentParameters)
                parameterCollection.IsActivated = true;
        }

        #endregion
    }
}
