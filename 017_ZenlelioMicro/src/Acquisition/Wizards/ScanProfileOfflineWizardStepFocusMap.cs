/*
 * Prepares the coarse and fine focus-map experiments of the working scan profile when the step
 * opens, then keeps their camera or hardware settings up to date as the user switches between the
 * two maps. BeginStepCore resolves a camera parameter collection and a channel camera frame setup
 * for each experiment and holds them in fields. The FocusMapType setter, SetFocusMapCoarse/Fine
 * and EndStepCore write the live device state back into those objects for whichever map was
 * active. UseTriggeredCamera picks the path: camera parameters are merged for triggered-camera
 * maps, while the other maps trim the experiment's hardware settings pool. The storeConfiguration
 * flag stops the setter from saving anything until BeginStepCore has resolved the fields.
 */
using System;
using System.Resources;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Acquisition.ViewModels;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    public class ScanProfileOfflineWizardStepFocusMap : WizardStepBase
    {
        /// <summary>
        /// Logger keyed to the wizard type, so this step's messages appear under the wizard's
        /// logger name.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileOfflineWizard));

        /// <summary>
        /// Parent wizard, cast once in the constructor; the cast yields null when the parent is not
        /// a ScanProfileOfflineWizard.
        /// </summary>
        private ScanProfileOfflineWizard wizscanProfileWizard;
        
        /// <summary>
        /// Acquisition mode setups and detector parameter collections of the coarse and fine
        /// experiments, resolved in BeginStepCore and written to whenever settings are stored.
        /// </summary>
        private AcquisitionModeSetup coarseAcquisitionModeSetup;
        private AcquisitionModeSetup fineAcquisitionModeSetup;
        private ParameterCollection cameraParameterCollection;
        private ParameterCollection cameraFineParameterCollection;
        /// <summary>
        /// Camera data grabbers of the first track's last channel, one for each experiment, or null
        /// when that channel's grabber is not a camera frame setup; StoreCurrentCameraConfiguration
        /// copies exposure and gain into them.
        /// </summary>
        private CameraFrameSetup coarseCameraFrameSetup;
        private CameraFrameSetup fineCameraFrameSetup;
        /// <summary>
        /// False while BeginStepCore assigns the focus map type, so the FocusMapType setter does
        /// not store settings into fields that are not yet resolved; set true only after setup
        /// completes.
        /// </summary>
        private bool storeConfiguration;

        public ScanProfileOfflineWizardStepFocusMap(Zenlelio.Micro.Application.Wizards.WizardBase parentWizard, System.Type control, string title)
            : base(parentWizard, control, title)
        {
            // Finish and Next are enabled here, and no member of this class changes either flag
            // later.
            this.ParentWizard.IsFinishEnabled = true;
            this.CanMoveToNextStep = true;
            this.wizscanProfileWizard = (this.ParentWizard as ScanProfileOfflineWizard);
        } // ScanProfileOfflineWizardStepFocusMap()


        /// <summary>
        /// Runs on every entry to the step, so the camera collections and frame setups are resolved
        /// again from the profile's current experiments each time.
        /// </summary>
        protected override void BeginStepCore(WizardStepOptions stepOptions)
        {
           // Bound views reread the profile's current prescan preview flag when the step is
           // entered.
           this.OnPropertyChanged("MakePrescanPreview");

           // Both settled flags stay false while the experiments are being rewired and are set
           // true again only at the end of this method.
           this.Wizard.AllConfigurationsSettled = false;
           this.Wizard.FocusMapViewModel.AllConfigurationsSettled = false;

           // Wizard help
           this.Wizard.HelpId = this.Wizard.IsFluorescense ? "9060" : "9054";

           // for coarse focus experiment
           AcquisitionBlock block = null;
           DimensionSetup dimSetup = null;
           MultiTrackSetup acqTracks = null;

           // The coarse experiment is prepared only when no prescan preview is made; with a
           // preview, the step opens on the fine map and the coarse fields keep whatever they held
           // before.
           if (!this.Wizard.WorkScanProfile.MakePrescanPreview)
           {
               block = (this.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock);
               // Camera resolution: if the setup already names the scan camera, that camera's
               // detector collection is used. Otherwise the scan camera is looked up in the
               // detectors group, falling back to the camera's own first actual parameter group,
               // which is then added to the group, and the setup is switched to the scan camera.
               // Example: setup names camera B, scan camera is A, and the group has no A entry, so
               // A's ActualParameterGroup[0] is added and SelectedImagingDevice becomes A.
               this.coarseAcquisitionModeSetup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

               // test preselected camera's existence
               if (this.coarseAcquisitionModeSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
               {
                   this.cameraParameterCollection = this.coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(this.coarseAcquisitionModeSetup.SelectedImagingDevice);
               }
               else
               {
                   // camera of preselected component id may not be in the system => configure others
                   log.InfoFormat("ScanProfileWizardStepPreviewScan: Configured prescan camera not in the system! Use {0} camera.", wizscanProfileWizard.CameraScan.Name);

                   // take actual camera for single track setups
                   this.cameraParameterCollection = this.coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(wizscanProfileWizard.CameraScan.ComponentId);

                   // Null here means the detectors group holds no entry for the scan camera's
                   // component id.
                   if (this.cameraParameterCollection == null)
                   {
                       // if no matching component id found for paramter manipulation take default Camera
                       this.cameraParameterCollection = wizscanProfileWizard.CameraScan.ActualParameterGroup[0];

                       // add this parameter group to camera configurations 
                       this.coarseAcquisitionModeSetup.DetectorsParameterGroup.Add(cameraParameterCollection);
                   }

                   // take actual aided camera anyway as the preselected possible not in the system
                   this.coarseAcquisitionModeSetup.SelectedImagingDevice = wizscanProfileWizard.CameraScan.ComponentId;
               }

               // consider also acquistion channel's cameras to be in sync
               dimSetup = block.GetDimensionSetup(typeof(MultiTrackSetup));

               // Without a multi-track dimension there are no channel grabbers to merge, and the
               // frame setup field keeps its previous value.
               if (dimSetup != null)
               {
                   acqTracks = dimSetup as MultiTrackSetup;

                   // Only the first track is visited because of the break at the end of the outer
                   // loop body; channels of later tracks are never merged.
                   foreach (TrackSetup trackSetup in acqTracks.Tracks)
                   {
                       foreach (ChannelSetup channelSetup in trackSetup.Channels)
                       {
                           // Reassigned for each channel, so after the loop the field holds the
                           // last channel's grabber, or null if that grabber is not a camera frame
                           // setup.
                           this.coarseCameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;

                           if (this.coarseCameraFrameSetup != null && this.coarseCameraFrameSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
                           {
                               // Merges the grabber's device parameters into the detector
                               // collection so both describe the same camera; grabbers for other
                               // devices are skipped.
                               this.cameraParameterCollection.Merge(this.coarseCameraFrameSetup.DeviceParameters);
                           }
                       }

                       // just first track to be used
                       break;
                   }
               }
           }

           // for fine focus map experiment
           block = (this.FocusMapFineExperiment.ExperimentBlocks[0] as AcquisitionBlock);

           // The fine experiment is always prepared, with the same camera resolution and channel
           // merge as the coarse one above, but the results go to the fine fields.
           this.fineAcquisitionModeSetup = block.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

           // test preselected camera's existence
           if (this.fineAcquisitionModeSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
           {
               this.cameraFineParameterCollection = this.fineAcquisitionModeSetup.DetectorsParameterGroup.Find(this.fineAcquisitionModeSetup.SelectedImagingDevice);
           }
           else
           {
               // camera of preselected component id may not be in the system => configure others
               log.InfoFormat("ScanProfileWizardStepPreviewScan: Configured prescan camera not in the system! Use {0} camera.", wizscanProfileWizard.CameraScan.Name);

               // take actual camera for single track setups
               this.cameraFineParameterCollection = this.fineAcquisitionModeSetup.DetectorsParameterGroup.Find(wizscanProfileWizard.CameraScan.ComponentId);

               if (this.cameraFineParameterCollection == null)
               {
                   // if no matching component id found for paramter manipulation take default Camera
                   this.cameraFineParameterCollection = wizscanProfileWizard.CameraScan.ActualParameterGroup[0];

                   // add this parameter group to camera configurations 
                   this.fineAcquisitionModeSetup.DetectorsParameterGroup.Add(cameraFineParameterCollection);
               }

               // take actual aided camera anyway as the preselected possible not in the system
               this.fineAcquisitionModeSetup.SelectedImagingDevice = wizscanProfileWizard.CameraScan.ComponentId;
           }

           // consider also acquistion channel's cameras to be in sync
           dimSetup = block.GetDimensionSetup(typeof(MultiTrackSetup));

           if (dimSetup != null)
           {
               acqTracks = dimSetup as MultiTrackSetup;

               foreach (TrackSetup trackSetup in acqTracks.Tracks)
               {
                   foreach (ChannelSetup channelSetup in trackSetup.Channels)
                   {
                       this.fineCameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;

                       if (this.fineCameraFrameSetup != null && this.fineCameraFrameSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
                       {
                           this.cameraFineParameterCollection.Merge(this.fineCameraFrameSetup.DeviceParameters);
                       }
                   }

                   // just first track to be used
                   break;
               }
           }

           // Cleared before FocusMapType is assigned below, so the setter only records the type
           // and hands over the camera collection; it stores nothing.
           this.storeConfiguration = false;

           // With a prescan preview, the fine map comes first and autofocus uses the mechanical
           // search range with the range choices hidden. Otherwise the coarse map comes first,
           // with an automatic search range and the live image container suppressed.
           if (this.Wizard.WorkScanProfile.MakePrescanPreview)
           {
               this.FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapFine;

               if (log.IsDebugEnabled)
                   log.Debug("ScanProfileOfflineWizardStepFocusMap: BeginStepCore: FocusMapType = FocusMapFine!");

               // UseTriggeredCamera is read after FocusMapType was set, so it reflects the newly
               // chosen map; for triggered-camera maps no experiment is activated and the
               // autofocus view model is left as it was.
               if (!this.UseTriggeredCamera)
               {
                   TransactedExperimentViewModel.ActiveExperiment = this.wizscanProfileWizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine);

                   this.Wizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = Devices.SearchRangeType.Mechanical;
                   this.Wizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;
                   this.Wizard.TransactedExperimentVM.AutofocusViewModel.ShowAutomaticRange = false;
               }
           }
           else
           {
               this.FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;

               if (log.IsDebugEnabled)
                   log.Debug("ScanProfileOfflineWizardStepFocusMap: BeginStepCore: FocusMapType = FocusMapCoarse!");

               if (!this.UseTriggeredCamera)
               {
                   TransactedExperimentViewModel.ActiveExperiment = this.Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);

                   this.Wizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = Devices.SearchRangeType.Automatic;
                   this.Wizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;
                   this.Wizard.TransactedExperimentVM.PreventLiveImageContainer = true;
               }
           }

           this.Wizard.LastGeneratedSnapImage = string.Empty;        
            
           // wizard control
           this.wizscanProfileWizard.DocumentContainer = null;
           this.wizscanProfileWizard.CurrentStatusText = Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_StatusFocusMapOffline", "Please configure the creation of the appropriated focus maps.");

           // use this step now ;-)
           this.Wizard.FocusMapViewModel.AllConfigurationsSettled = true;

           // The settled flags and storeConfiguration become true only after both experiments and
           // the active type are resolved, so later type switches store settings into resolved
           // fields.
           this.Wizard.AllConfigurationsSettled = true;
           this.storeConfiguration = true;
        } // BeginStepCore()


        /// <summary>
        /// Leaving the step stores the settings of the active map through the same two paths the
        /// FocusMapType setter uses, so the last-edited map is kept.
        /// </summary>
        protected override void EndStepCore(WizardStepOptions stepOptions)
        {
            // unadjust HardwareExperiment HardwareSetting list with actual device states
            if (this.UseTriggeredCamera)
            {
                this.StoreCurrentCameraConfiguration();
            }
            else
            {
                this.StoreCurrentFluorescenseConfiguration();
            }

            // the autofocus range setttings shouldnt matter for the future
            this.wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.ShowAutomaticRange = true;

            // Detaches the focus map view model from its experiment when the step closes.
            this.Wizard.FocusMapViewModel.Experiment = null;
        } // EndStepCore()


        /// <summary>
        /// Acts only when the coarse map is not already active, so a repeated call does nothing.
        /// Assigning FocusMapType first stores the previous map's settings. Then, for a map not on
        /// a triggered camera, the coarse experiment is activated with an automatic search range
        /// and focusing starts.
        /// </summary>
        public void SetFocusMapCoarse()
        {
            // perform autofocus on coarse level using appropriated experiment and focus map settings
            if (this.FocusMapType != ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
            {
                this.FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;

                if (!this.UseTriggeredCamera)
                {
                    TransactedExperimentViewModel.ActiveExperiment = this.Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);

                    this.Wizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = Devices.SearchRangeType.Automatic;
                    this.wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;

                    this.Wizard.FocusMapViewModel.GoFocus();
                }
            }
        } // SetFocusMapCoarse()


        /// <summary>
        /// Mirror of SetFocusMapCoarse for the fine map, except that the search range is mechanical
        /// and the automatic range option is hidden as well.
        /// </summary>
        public void SetFocusMapFine()
        {
            // perform autofocus on fine level using appropriated experiment and focus map settings
            if (this.FocusMapType != ScanProfileWizard.PolluxExperimentType.FocusMapFine)
            {
                this.FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapFine;

                if (!this.UseTriggeredCamera)
                {
                    TransactedExperimentViewModel.ActiveExperiment = this.Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine);

                    this.Wizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = Devices.SearchRangeType.Mechanical;
                    wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;
                    wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.ShowAutomaticRange = false;

                    this.Wizard.FocusMapViewModel.GoFocus();
                }
            }
        } // SetFocusMapFine()


        /// <summary>
        /// Take the current camera parameters and store them for reuse in respective type configurations.
        /// </summary>
        private void StoreCurrentCameraConfiguration()
        {
            // Nothing is stored unless the camera view model's device is a Camera; in that case
            // the validation at the end is skipped too.
            Camera currentCamera = this.wizscanProfileWizard.CameraViewModel.Device;

            if (currentCamera != null)
            {
                if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
                {
                    // Only a collection whose Id matches the live camera's component id is
                    // updated; if the live camera differs from the one resolved in BeginStepCore,
                    // nothing is written for this map.
                    if (this.cameraParameterCollection.Id == currentCamera.ComponentId)
                    {
                        if (log.IsDebugEnabled)
                            log.DebugFormat("ScanProfileOfflineWizardStepFocusMap: StoreCurrentCameraConfiguration: FocusMapType = FocusMapCoarse! camera: {0}", currentCamera.Name);

                        // move actual settings to parameter configuration
                        ParameterCollection currentParameters = currentCamera.ActualParameterGroup[0];
                        // The camera's first actual parameter group is merged into the stored
                        // collection, and the acquisition mode is pointed at that camera.
                        this.cameraParameterCollection.Merge(currentParameters);
                        this.coarseAcquisitionModeSetup.SelectedImagingDevice = currentCamera.ComponentId;
                        
                        // share merged parameter configurations with all channel setups so they are in sync
                        if (this.coarseCameraFrameSetup != null)
                        {
                            // Exposure, adjust, auto-exposure and EM gain go into the single frame
                            // setup resolved in BeginStepCore, so that channel's grabber matches
                            // the detector collection.
                            this.coarseCameraFrameSetup.SelectedImagingDevice = currentCamera.ComponentId;
                            this.coarseCameraFrameSetup.ExposureTime          = currentCamera.ExposureTime;
                            this.coarseCameraFrameSetup.ExposureAdjust        = currentCamera.Adjust;
                            this.coarseCameraFrameSetup.IsAutoExposureChecked = currentCamera.IsAutoExposure;
                            this.coarseCameraFrameSetup.EMGain                = currentCamera.EMGain;
                        }
                    }
                }
                else if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
                {
                    // Same steps as the coarse branch, using the fine fields.
                    if (this.cameraFineParameterCollection.Id == currentCamera.ComponentId)
                    {
                        if (log.IsDebugEnabled)
                            log.DebugFormat("ScanProfileOfflineWizardStepFocusMap: StoreCurrentCameraConfiguration: FocusMapType = FocusMapFine! camera: {0}", currentCamera.Name);
                     
                        // move actual settings to parameter configuration
                        ParameterCollection currentParameters = currentCamera.ActualParameterGroup[0];
                        this.cameraFineParameterCollection.Merge(currentParameters);
                        this.fineAcquisitionModeSetup.SelectedImagingDevice = currentCamera.ComponentId;
                        
                        // share merged parameter configurations with all channel setups so they are in sync
                        if (this.fineCameraFrameSetup != null)
                        {
                            this.fineCameraFrameSetup.SelectedImagingDevice = currentCamera.ComponentId;
                            this.fineCameraFrameSetup.ExposureTime          = currentCamera.ExposureTime;
                            this.fineCameraFrameSetup.ExposureAdjust        = currentCamera.Adjust;
                            this.fineCameraFrameSetup.IsAutoExposureChecked = currentCamera.IsAutoExposure;
                            this.fineCameraFrameSetup.EMGain                = currentCamera.EMGain;
                        }

                        this.fineAcquisitionModeSetup.SelectedImagingDevice = currentCamera.ComponentId;               
                    }
                }

                // Validates the experiment of the current map type after its settings were
                // written.
                this.wizscanProfileWizard.ValidateExperimentDataofStep(this.FocusMapType);
            }
        } // StoreCurrentCameraConfiguration()


        /// <summary>
        /// Works on CurrentExperiment, which follows FocusMapType, so it must run while the type is
        /// still the map being stored; the FocusMapType setter calls it before assigning the new
        /// type.
        /// </summary>
        private void StoreCurrentFluorescenseConfiguration()
        {
            // Deactivates the experiment in the view model before its hardware settings pool is
            // edited below.
            TransactedExperimentViewModel.ActiveExperiment = null;

            // then extract the "HardwareBefore" for the actual experiment hardwaresettings
            HardwareSetting hsBeforeExperiment = this.CurrentExperiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
            HardwareSetting hsBefore;

            // When a "HardwareBefore" setting exists and the experiment's before-setting has
            // another name, the "HardwareBefore" contents are merged into that named setting; when
            // the names are equal there is nothing to merge.
            if (hsBeforeExperiment != null)
            {
                if (!CurrentExperiment.BeforeHardwareSettingName.Equals("HardwareBefore"))
                {
                    hsBefore = this.CurrentExperiment.HardwareSettingsPool.TryFindItemByName(this.CurrentExperiment.BeforeHardwareSettingName);

                    if (hsBefore != null)
                    {
                        hsBefore.Merge(hsBeforeExperiment, true);
                    }
                }
            }

            // then eliminate all devices not really used from directly referenced hardware settings
            string blocksUsingSetting = null;

            // Walks the pool from the end so RemoveAt does not shift entries not yet visited.
            // Example: with three entries, removing index 2 and then index 1 leaves index 0 in
            // place for the last pass.
            for (int hsIndex = this.CurrentExperiment.HardwareSettingsPool.Count - 1; hsIndex >= 0; hsIndex--)
            {
                // Counts the uses of the setting by name within the experiment; the ref string is
                // passed along but not read here.
                int useCount = HardwareExperimentFactory.GetHardwareSettingUsageCount(this.CurrentExperiment,
                                                                                      this.CurrentExperiment.HardwareSettingsPool[hsIndex].Name,
                                                                                      out blocksUsingSetting);

                // Unused settings are removed unless named "HardwareBefore", which is kept even
                // with no users; settings in use are trimmed in place by ShortenThisInstance.
                if (useCount == 0)
                {
                    // remove only if unused and not directly marked via BeforeHardwareSettingName
                    if (!(this.CurrentExperiment.HardwareSettingsPool[hsIndex].Name.Equals("HardwareBefore")))
                        this.CurrentExperiment.HardwareSettingsPool.RemoveAt(hsIndex);
                }
                else
                {
                    // cleanup hardware settings deeply
                    this.CurrentExperiment.HardwareSettingsPool[hsIndex].ShortenThisInstance(); 
                }
            }

            this.wizscanProfileWizard.ValidateExperimentDataofStep(this.FocusMapType);
        } // StoreCurrentFluorescenseConfiguration()


        /// <summary>
        /// Delegates to the wizard's smart setup.
        /// </summary>
        public void StartSmartSetup()
        {
            this.Wizard.StartSmartSetup();
        }

        public ScanProfileOfflineWizard Wizard
        {
            get { return this.wizscanProfileWizard; }
        } // Wizard


        /// <summary>
        /// Read-only view of the profile flag for bindings; BeginStepCore raises its change
        /// notification.
        /// </summary>
        public bool MakePrescanPreview
        {
            get { return this.Wizard.WorkScanProfile.MakePrescanPreview; }
        } // MakePrescanPreview


        /// <summary>
        /// The active map type is held by the wizard, not by this step; the getter and setter both
        /// go through it.
        /// </summary>
        public ScanProfileWizard.PolluxExperimentType FocusMapType
        {
            get { return this.Wizard.FocusMapType; }
            // Order matters: settings are stored while the wizard still reports the old type, so
            // they go into the previous map's fields, and only then is the new type assigned and
            // the matching camera collection given to the wizard. Example: switching from coarse
            // to fine merges the live camera into cameraParameterCollection, then sets the
            // wizard's collection to cameraFineParameterCollection.
            set
            {
                // store current settings
                if (this.storeConfiguration)
                {
                    if (this.UseTriggeredCamera)
                    {
                        this.StoreCurrentCameraConfiguration();
                    }
                    else
                    {
                        this.StoreCurrentFluorescenseConfiguration();
                    }
                }

                // store and reload corresponding focus experiment configurations in context
                this.Wizard.FocusMapType = value;

                // For any type other than coarse or fine, the wizard's camera collection is left
                // unchanged.
                if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
                {
                    this.Wizard.CameraParameterCollection = this.cameraParameterCollection;
                }
                else if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
                {
                    this.Wizard.CameraParameterCollection = this.cameraFineParameterCollection;
                }

                // make sure the ...Model works with the proper camera
                this.Wizard.SelectedCamera = this.Wizard.CameraScan.ComponentId;

                // Raised last, after the wizard's type, camera collection and selected camera are
                // all updated.
                this.OnPropertyChanged("FocusMapType");
                this.OnPropertyChanged("UseTriggeredCamera");
            }
        } // FocusMapType


        /// <summary>
        /// Profiles that are not fluorescence always take the triggered-camera path. Fluorescence
        /// profiles follow UseRACCoarse or UseRACFine for the active map, and any other map type
        /// counts as triggered. Example: fluorescence, fine map and UseRACFine false give false, so
        /// settings are stored through the hardware-settings path.
        /// </summary>
        public bool UseTriggeredCamera
        {
            get 
            {
                if ((this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse) && this.Wizard.IsFluorescense)
                    return this.Wizard.WorkScanProfile.UseRACCoarse;

                return (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine) && this.Wizard.IsFluorescense ? this.Wizard.WorkScanProfile.UseRACFine : true;
            }
        } // UseTriggeredCamera


        /// <summary>
        /// Experiment of the active map; null for any type other than coarse or fine.
        /// </summary>
        private HardwareExperiment CurrentExperiment
        {
            get 
            {
                if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse) return this.Wizard.WorkScanProfile.FocusMapExperiment;
                if (this.FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine) return this.Wizard.WorkScanProfile.FocusMapFineExperiment;

                return null;
            }
        } // CurrentExperiment


        private HardwareExperiment FocusMapExperiment
        {
            get { return this.Wizard.WorkScanProfile.FocusMapExperiment; }
        } // FocusMapExperiment


        private HardwareExperiment FocusMapFineExperiment
        {
            get { return this.Wizard.WorkScanProfile.FocusMapFineExperiment; }
        } // FocusMapFineExperiment
    } // ScanProfileOfflineWizardStepFocusMap
} // namespace Zenlelio.Micro.Acquisition.Wizards
