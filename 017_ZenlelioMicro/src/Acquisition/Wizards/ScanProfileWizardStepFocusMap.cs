/*
 * Configures the coarse and fine focus-map experiments of the scan profile being edited, recording
 * a camera and its parameters for each map, plus focus and hardware settings in the fluorescence
 * case. BeginStepCore resolves each experiment's AcquisitionModeSetup and parameter collection for
 * the wizard's scan camera, merges per-channel device parameters from the first track, and then
 * opens the fine map when MakePrescanPreview is set and the coarse map otherwise. Assigning
 * FocusMapType stops live imaging and stores the outgoing map's state before the wizard switches.
 * OnEndingStepCore requires a channel in each needed map, and EndStepCore stops acquisition,
 * stores settings unless cancelling, and detaches handlers.
 */
using System;
using System.Windows;
using System.ComponentModel;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.ViewModels;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.UI.Configuration;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition.Wizards
{
  /// <summary>
  ///   Implements the FocusMap selection step of the ScanProfileWizard.
  /// </summary>
  public class ScanProfileWizardStepFocusMap : WizardStepBase
  {
    /// <summary>
    ///   Initializes a new instance of the ScanProfileWizardStepFocusMap class.
    /// </summary>
    /// <param name="parentWizard">The parent wizard.</param>
    /// <param name="control">The associated control.</param>
    /// <param name="title">The title of the wizard step.</param>
    public ScanProfileWizardStepFocusMap(WizardBase parentWizard,
                                         Type control,
                                         string title) :
      base(parentWizard, control, title)
    {
      ObjectObserver.Instance.Register(this);

      // The step starts with finish, next and back all allowed. Afterwards
      // OnWizscanProfileWizardPropertyChanged ties next and back to the wizard's
      // AllConfigurationsSettled.
      ParentWizard.IsFinishEnabled = true;
      CanMoveToNextStep = true;
      CanMoveToPreviousStep = CanMoveToNextStep;

      // The cast gives null for any other parent type. Every member reads the wizard through this
      // field, so the step requires a ScanProfileWizard parent.
      wizscanProfileWizard = parentWizard as ScanProfileWizard;
    }

    /// <summary>
    ///   Called when the step begins.
    /// </summary>
    /// <param name="stepOptions">
    ///   Options accompanying the "BeginStep" event.
    /// </param>
    protected override void BeginStepCore(WizardStepOptions stepOptions)
    {
      // Removing the handler before adding it keeps a single subscription when the step is entered
      // again, so one settled-state change updates navigation once. EndStepCore removes it again.
      wizscanProfileWizard.PropertyChanged -= this.OnWizscanProfileWizardPropertyChanged;
      wizscanProfileWizard.PropertyChanged += this.OnWizscanProfileWizardPropertyChanged;

      // MakePrescanPreview is a pass-through to the work scan profile, and this is the only place
      // its change is raised for bindings.
      OnPropertyChanged("MakePrescanPreview");

      // Each entry starts with both settled flags cleared. Navigation follows the wizard's flag
      // only through the handler subscribed above.
      Wizard.AllConfigurationsSettled = false;
      Wizard.FocusMapViewModel.AllConfigurationsSettled = false;

      // we are reusing the wizard (kind of bad hack): change help id!
      Wizard.HelpId = Wizard.IsFluorescense ? "9060" 
                                            : "9054";

      // These locals are reused for the coarse pass and then the fine pass.
      AcquisitionBlock acquisitionBlock = null;
      DimensionSetup dimensionSetup = null;
      MultiTrackSetup multiTrackConfig = null;

      // The coarse fields are only refreshed when no prescan preview is made. With a preview, they
      // keep whatever an earlier visit left, and OnEndingStepCore does not check the coarse map.
      if (!MakePrescanPreview)
      {
        // Only the first experiment block is used, and the result is dereferenced unchecked, so
        // that block must be an AcquisitionBlock.
        acquisitionBlock = FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
        coarseAcquisitionModeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
        // If the setup already targets the scan camera, its stored parameters are looked up by
        // that id. Otherwise the scan camera replaces whatever device was stored.
        if (coarseAcquisitionModeSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
        {
          cameraParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(coarseAcquisitionModeSetup.SelectedImagingDevice);
        }
        else
        {
          // e.g. switching between MPM and confocal!
          log.InfoFormat("ScanProfileWizardStepPreviewScan: Configured prescan camera not in the system! Use {0} camera.", wizscanProfileWizard.CameraScan.Name);
          // This reuses parameters already stored for the scan camera in the setup, if any.
          cameraParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(wizscanProfileWizard.CameraScan.ComponentId);
          if (cameraParameterCollection == null)
          {
            // Otherwise the collection is seeded from a clone of the camera's first parameter
            // group, stripped of meta and read-only entries and added to the setup. Later Merge
            // calls then write into the experiment's own entry.
            cameraParameterCollection = wizscanProfileWizard.CameraScan.ActualParameterGroup[0].Clone();
            Wizard.RemoveMetaAndReadOnlyParameters(ref cameraParameterCollection);
            coarseAcquisitionModeSetup.DetectorsParameterGroup.Add(cameraParameterCollection);
          }
          // Repointing the setup at the scan camera makes the next entry take the first branch.
          coarseAcquisitionModeSetup.SelectedImagingDevice = wizscanProfileWizard.CameraScan.ComponentId;
        }

        // Device parameters of every channel in the first track whose CameraFrameSetup targets the
        // scan camera are merged into the coarse collection.
        dimensionSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
        if (dimensionSetup != null)
        {
          multiTrackConfig = dimensionSetup as MultiTrackSetup;
          foreach (var tr in multiTrackConfig.Tracks)
          {
            foreach (var ch in tr.Channels)
            {
              // The field is overwritten for each channel. After the loop it refers to the last
              // channel's frame setup, or null if that channel uses another grabber setup type.
              // StoreCurrentCameraConfiguration writes exposure and gain only into this one setup.
              coarseCameraFrameSetup = ch.DataGrabberSetup as CameraFrameSetup;

              if (coarseCameraFrameSetup != null && coarseCameraFrameSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
              {
                cameraParameterCollection.Merge(coarseCameraFrameSetup.DeviceParameters);
              }
            }
            // Due to restrictive model (MPM) we're not allowed to configure several tracks. We use only the first track!
            break;
          }
        }
      }

      // The fine map is always prepared with the same steps, because it is needed whether or not a
      // preview is made.
      acquisitionBlock = FocusMapFineExperiment.ExperimentBlocks[0] as AcquisitionBlock;
      fineAcquisitionModeSetup = acquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
      if (fineAcquisitionModeSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
      {
        cameraFineParameterCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(fineAcquisitionModeSetup.SelectedImagingDevice);
      }
      else
      {
        // e.g. switching between MPM and confocal!
        log.InfoFormat("ScanProfileWizardStepPreviewScan: Configured prescan camera not in the system! Use {0} camera.", wizscanProfileWizard.CameraScan.Name);
        cameraFineParameterCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(wizscanProfileWizard.CameraScan.ComponentId);
        if (cameraFineParameterCollection == null)
        {
          cameraFineParameterCollection = wizscanProfileWizard.CameraScan.ActualParameterGroup[0].Clone();
          Wizard.RemoveMetaAndReadOnlyParameters(ref cameraFineParameterCollection);
          fineAcquisitionModeSetup.DetectorsParameterGroup.Add(cameraFineParameterCollection);
        }
        fineAcquisitionModeSetup.SelectedImagingDevice = wizscanProfileWizard.CameraScan.ComponentId;
      }

      dimensionSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
      if (dimensionSetup != null)
      {
        multiTrackConfig = dimensionSetup as MultiTrackSetup;
        foreach (var tr in multiTrackConfig.Tracks)
        {
          foreach (var ch in tr.Channels)
          {
            // As in the coarse pass, this ends up holding the last channel's frame setup of the
            // first track, or null.
            fineCameraFrameSetup = ch.DataGrabberSetup as CameraFrameSetup;

            if (fineCameraFrameSetup != null && fineCameraFrameSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
            {
              cameraFineParameterCollection.Merge(fineCameraFrameSetup.DeviceParameters);
            }
          }
          // Due to restrictive model (MPM) we're not allowed to configure several tracks. We use only the first track!
          break;
        }
      }

      // While the initial map is selected, storeConfiguration off keeps the FocusMapType setter
      // from stopping live mode and storing a map not yet shown. forceAdjustment on makes the Set
      // method reconfigure even when FocusMapType already equals its target.
      storeConfiguration = false;
      forceAdjustment = true;
      // With a preview the step opens on the fine map, otherwise on the coarse one.
      if (MakePrescanPreview)
      {
        SetFocusMapFine();
      }
      else
      {
        SetFocusMapCoarse();
      }
      // Clearing the snap path makes later snap-mode view rebuilds show an empty document instead
      // of an older snap.
      this.Wizard.LastGeneratedSnapImage = string.Empty;

      Wizard.EnsureRightStagePosition();

      // From here on, a map switch by the user stores the outgoing map, and the Set methods act
      // only on a real change of type.
      storeConfiguration = true;
      forceAdjustment = false;
    }

    /// <summary>
    ///   Called when we're about to take a step in the wizard
    ///   (whether we're moving forwards of backwards).
    /// </summary>
    /// <param name="stepOptions">
    ///   Options accompanying the "Next" or "Back" event.
    /// </param>
    protected override EndWizardStepResult OnEndingStepCore(WizardStepOptions stepOptions)
    {
      // Cancelling skips the channel checks and returns the base result.
      if (stepOptions.IsCancelPending)
      {
        return base.OnEndingStepCore(stepOptions);
      }
      // else
      EndWizardStepResult result = new EndWizardStepResult(true);
      AcquisitionBlock acquisitioBlock = null;
      DimensionSetup dimensionSetup = null;
      bool coarseConfigOK = false;
      bool fineConfigOK = false;

      // A map counts as configured only when its MultiTrackSetup is activated and its first track
      // has at least one channel. A deactivated setup fails even if it holds channels.
      if (! MakePrescanPreview)
      {
        acquisitioBlock = FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;

        dimensionSetup = acquisitioBlock.GetDimensionSetup(typeof(MultiTrackSetup));
        if (dimensionSetup != null && dimensionSetup.IsActivated)
        {
          MultiTrackSetup multiTrackConfig = dimensionSetup as MultiTrackSetup;
          if (multiTrackConfig !=null && multiTrackConfig.Tracks.Count > 0 && multiTrackConfig.Tracks[0].Channels.Count > 0)
          {
            coarseConfigOK = true;
          }
        }
      }
      else
      {
        coarseConfigOK = true;  // no preview: no configuration needed!
      }

      // The fine map is checked in every case, with the same rule as the coarse map.
      acquisitioBlock = FocusMapFineExperiment.ExperimentBlocks[0] as AcquisitionBlock;

      dimensionSetup = acquisitioBlock.GetDimensionSetup(typeof(MultiTrackSetup));
      if (dimensionSetup != null && dimensionSetup.IsActivated)
      {
        MultiTrackSetup multiTrackConfig = dimensionSetup as MultiTrackSetup;
        if (multiTrackConfig != null && multiTrackConfig.Tracks.Count > 0 && multiTrackConfig.Tracks[0].Channels.Count > 0)
        {
          fineConfigOK = true;
        }
      }

      // Cancel is set to false only when both checks pass. On failure the result keeps the value
      // it was constructed with, and a message names the failing maps.
      if (coarseConfigOK && fineConfigOK != false)
      {
        result.Cancel = false;
      }
      else
      {
        // This builds the names of the failing maps for the message. Coarse failing alone gives
        // the coarse name, fine failing alone gives the fine name, and both failing give the
        // coarse name, the localized "and", then the fine name.
        string notConfiguredExperiment = string.Empty;
        if (!coarseConfigOK)
        {
          notConfiguredExperiment = Localizer.Instance.GetString("ScanProfileWizard_CoarseFocusMap", "coarse focus map");
        }
        if (!coarseConfigOK && !fineConfigOK)
        {
          notConfiguredExperiment += Localizer.Instance.GetString("ScanProfileWizard_And", " and ");
        }
        if (!fineConfigOK)
        {
          notConfiguredExperiment += Localizer.Instance.GetString("ScanProfileWizard_FineFocusMap", "fine focus map");
        }
        log.ErrorFormat("OnEndingStepCore(): No channel configured in {0}!!", notConfiguredExperiment);
        ExtendedMessageBox.Show(Localizer.Instance.GetStringFormat("ScanProfileWizard_NoChannelsInFMConfigured", "Please configure one channel in {0}!", notConfiguredExperiment),
                                Localizer.Instance.GetString("ScanProfileWizard_Error", "Error!"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);
      }
      return result;
    }


    /// <summary>
    ///   Called when the step is about to end.
    /// </summary>
    /// <param name="stepOptions">
    ///   Options accompanying the "EndStep" event.
    /// </param>
    protected override void EndStepCore(WizardStepOptions stepOptions)
    {
      // This removes the Navigation context that ConfigureImageViewControl registered on the image
      // view.
      var container = Wizard.GetImage2dView();
      container.OptionsDataContexts.Remove("Navigation");

      // UseTriggeredCamera reads the current FocusMapType, so the shutdown path follows the map
      // that is active when the step ends.
      if (UseTriggeredCamera)
      {
        if (wizscanProfileWizard.CameraScan != null)
        {
          wizscanProfileWizard.CameraScan.StopLive();
          if (log.IsDebugEnabled)
          {
            log.Debug("ScanProfileWizardStepFocusMap: EndStepCore: StopLive!");
          }
        }

        // The triggered continuous mode is stopped after live mode, and camera state is written
        // into the active map only when not cancelling.
        Wizard.StopTriggeredContinuousCamera(!stepOptions.IsCancelPending);

        if (!stepOptions.IsCancelPending)
        {
          StoreCurrentCameraConfiguration();
        }
      }
      else
      {
        // The live/snap handler is detached before stopping, so nothing more from this step
        // rebuilds the image view while it closes.
        wizscanProfileWizard.TransactedExperimentVM.PropertyChanged -= this.TransactedExperimentViewModel_PropertyChanged;

        wizscanProfileWizard.TransactedExperimentVM.StopLive();
        if (log.IsDebugEnabled)
        {
          log.Debug("ScanProfileWizardStepPreviewScan: EndStepCore: StopLive!");
        }
        if (!stepOptions.IsCancelPending)
        {
          StoreCurrentFluorescenseConfiguration();
        }

        // Detach current experiment so we do not trigger OnAllConfigurationsSettledChangedImpl-changes
        // when OnSelectedCameraChanged() fires during wizard shutdown and sets
        // FocusMapViewModel.AllConfigurationsSettled to false on HardwareExperiment property change.
        Wizard.FocusMapViewModel.Experiment = null;
      }
      // Handler and shared view-model flags are restored to the values the next step expects.
      // ShowAutomaticRange is set back to true because SetFocusMapFine hides it.
      wizscanProfileWizard.PropertyChanged -= this.OnWizscanProfileWizardPropertyChanged;
      wizscanProfileWizard.TransactedExperimentVM.PreventLiveImageContainer = false;
      wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.ShowAutomaticRange = true;

      wizscanProfileWizard.TransactedExperimentVM.ImageDocumentToDocumentContainerArea
        -= this.wizscanProfileWizard.ImageDocumentDelegateHandler;
    }

    /// <summary>
    ///   Sets FocusMapCoarse
    /// </summary>
    public void SetFocusMapCoarse()
    {
      // This runs only on a real switch or when BeginStepCore sets forceAdjustment, so choosing
      // the map already shown does nothing.
      if ((FocusMapType != ScanProfileWizard.PolluxExperimentType.FocusMapCoarse) || forceAdjustment)
      {
        wizscanProfileWizard.FocusMapViewModel.AllConfigurationsSettled = false;

        // The assignment goes through the FocusMapType setter, which may stop live imaging and
        // store the outgoing map first. UseTriggeredCamera and CurrentExperiment read the new type
        // after this line.
        FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;

        // Handlers are removed before the experiment and camera change. The acquisition-mode
        // handlers are set again at the end, but the live/snap handler is reattached only in the
        // non-triggered branch.
        wizscanProfileWizard.TransactedExperimentVM.PropertyChanged -= this.TransactedExperimentViewModel_PropertyChanged;
        // This snapshot is taken before the switch and serves as the fallback below if the setup's
        // device is null by then.
        ComponentId selectedCamera = coarseAcquisitionModeSetup.SelectedImagingDevice;
        this.Wizard.TransactedExperimentVM.AcquisitionModeViewModel.UnsetHandlers(this.Wizard.CameraScan);

        // Non-triggered maps (only fluorescence with the map's RAC flag off) run through the
        // transacted experiment view model. They use a short-range autofocus search and hide the
        // range selection and ROI controls.
        if (!UseTriggeredCamera)
        {
          TransactedExperimentViewModel.ActiveExperiment = Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);

          Wizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = SearchRangeType.ShortRange;
          Wizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;
          Wizard.TransactedExperimentVM.AutofocusViewModel.ShowAutoFocusROIControls = false;
          Wizard.TransactedExperimentVM.PreventLiveImageContainer = true;

          Wizard.FocusMapViewModel.GoFocus();
          wizscanProfileWizard.TransactedExperimentVM.PropertyChanged += this.TransactedExperimentViewModel_PropertyChanged;

          Wizard.CheckAllConfigSettled4FMViewModel();
        }

        // The coarse collection and camera are published to the wizard, then the image view is
        // rebuilt: live for a triggered camera, from the last snap otherwise.
        Wizard.CameraParameterCollection = cameraParameterCollection;
        Wizard.SelectedCamera = (coarseAcquisitionModeSetup.SelectedImagingDevice != null ?
                                    coarseAcquisitionModeSetup.SelectedImagingDevice : selectedCamera);
        ConfigureImageViewControl(UseTriggeredCamera);
        this.Wizard.TransactedExperimentVM.AcquisitionModeViewModel.SetHandlers(this.Wizard.CameraScan);
      }
    }

    /// <summary>
    ///   Sets FocusMapFine
    /// </summary>
    public void SetFocusMapFine()
    {
      // This mirrors SetFocusMapCoarse but uses the fine setup and collection. It also selects an
      // automatic autofocus search range and hides its display, which EndStepCore shows again.
      if ((FocusMapType != ScanProfileWizard.PolluxExperimentType.FocusMapFine) || forceAdjustment)
      {
        wizscanProfileWizard.FocusMapViewModel.AllConfigurationsSettled = false;

        FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapFine;

        wizscanProfileWizard.TransactedExperimentVM.PropertyChanged -= this.TransactedExperimentViewModel_PropertyChanged;
        ComponentId selectedCamera = fineAcquisitionModeSetup.SelectedImagingDevice;
        this.Wizard.TransactedExperimentVM.AcquisitionModeViewModel.UnsetHandlers(this.Wizard.CameraScan);

        if (!UseTriggeredCamera)
        {
          TransactedExperimentViewModel.ActiveExperiment = Wizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMapFine);

          Wizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = SearchRangeType.Automatic;
          Wizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;
          Wizard.TransactedExperimentVM.AutofocusViewModel.ShowAutomaticRange = false;
          Wizard.TransactedExperimentVM.AutofocusViewModel.ShowAutoFocusROIControls = false;
          Wizard.TransactedExperimentVM.PreventLiveImageContainer = true;

          Wizard.FocusMapViewModel.GoFocus();
          wizscanProfileWizard.TransactedExperimentVM.PropertyChanged += this.TransactedExperimentViewModel_PropertyChanged;

          Wizard.CheckAllConfigSettled4FMViewModel();
        }

        Wizard.CameraParameterCollection = cameraFineParameterCollection;
        Wizard.SelectedCamera = (fineAcquisitionModeSetup.SelectedImagingDevice != null ?
                                    fineAcquisitionModeSetup.SelectedImagingDevice : selectedCamera);
        ConfigureImageViewControl(UseTriggeredCamera);
        this.Wizard.TransactedExperimentVM.AcquisitionModeViewModel.SetHandlers(this.Wizard.CameraScan);
      }
    }

    /// <summary>
    ///   Sets new camera
    /// </summary>
    public void SetNewCamera(ComponentId otherCamera)
    {
      // Null or empty ids are ignored.
      if (! ComponentId.IsNullOrEmpty(otherCamera))
      {
        ParameterCollection camParaCollection = null;
        AcquisitionModeSetup acquisitionModeSetup = null;

        // The current camera state has to be stored before the fields are repointed.
        // StoreCurrentCameraConfiguration merges only when the active collection's Id matches the
        // view model's camera.
        StoreCurrentCameraConfiguration();

        if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
        {
          if (log.IsDebugEnabled)
          {
            log.Debug("ScanProfileWizardStepFocusMap: SetNewCamera: FocusMapType = FocusMapCoarse!");
          }
          acquisitionModeSetup = coarseAcquisitionModeSetup;
          // Parameters already stored for otherCamera in the active map's setup take precedence.
          camParaCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(otherCamera);
          if (camParaCollection != null)
          {
            cameraParameterCollection = camParaCollection;
            wizscanProfileWizard.CameraParameterCollection = cameraParameterCollection;
          }
        }
        else if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
        {
          if (log.IsDebugEnabled)
          {
            log.Debug("ScanProfileWizardStepFocusMap: SetNewCamera: FocusMapType = FocusMapFine!");
          }
          acquisitionModeSetup = fineAcquisitionModeSetup;
          camParaCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(otherCamera);
          if (camParaCollection != null)
          {
            cameraFineParameterCollection = camParaCollection;
            wizscanProfileWizard.CameraParameterCollection = cameraFineParameterCollection;
          }
        }

        // Without stored parameters, the collection is seeded from the matching acquisition
        // camera's first parameter group. Find then reads back what the setup group holds. If no
        // acquisition camera matches, the fields keep the previous camera's collection.
        if (camParaCollection == null)
        {
          // we don't have the parameters available!
          foreach (var camera in ScanProfileWizard.AcquisitionCameras)
          {
            // sources from the system: take newest parameters from device
            if (camera.ComponentId == otherCamera)
            {
              camParaCollection = camera.ActualParameterGroup[0].Clone();
              Wizard.RemoveMetaAndReadOnlyParameters(ref camParaCollection);
              acquisitionModeSetup.DetectorsParameterGroup.Add(camParaCollection);

              camParaCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(otherCamera);
              if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
              {
                cameraParameterCollection = camParaCollection;
                wizscanProfileWizard.CameraParameterCollection = cameraParameterCollection;
              }
              else if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
              {
                cameraFineParameterCollection = camParaCollection;
                wizscanProfileWizard.CameraParameterCollection = cameraFineParameterCollection;
              }
              break;
            }
          }
        }

        // SelectedCamera and the view are updated even when no parameters were found.
        wizscanProfileWizard.SelectedCamera = otherCamera;
        ConfigureImageViewControl(UseTriggeredCamera);
      }
    }

    /// <summary>
    ///   StoreCurrentCameraConfiguration
    /// </summary>
    private void StoreCurrentCameraConfiguration()
    {
      // This acts only when the camera view model has a device.
      Camera camera = wizscanProfileWizard.CameraViewModel.Device;
      if (camera != null)
      {
        if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
        {
          // Merging happens only when the coarse collection belongs to that device. For example, a
          // collection whose Id names another camera is left untouched.
          if (cameraParameterCollection.Id == camera.ComponentId)
          {
            if (log.IsDebugEnabled)
            {
              log.DebugFormat("ScanProfileWizardStepFocusMap: StoreCurrentCameraConfiguration: FocusMapType = FocusMapCoarse! camera: {0}", camera.Name);
            }
            // The device's current values are cloned, stripped of meta and read-only entries and
            // merged, so adjustments made during live imaging become part of the map's collection.
            ParameterCollection cam = camera.ActualParameterGroup[0].Clone();
            Wizard.RemoveMetaAndReadOnlyParameters(ref cam);
            cameraParameterCollection.Merge(cam);

            // Both the setup and the frame setup chosen in BeginStepCore are pointed at this
            // camera and take its exposure, adjust, auto-exposure and EM gain values.
            coarseAcquisitionModeSetup.SelectedImagingDevice = camera.ComponentId;
            if (coarseCameraFrameSetup != null)
            {
              coarseCameraFrameSetup.SelectedImagingDevice = camera.ComponentId;
              coarseCameraFrameSetup.ExposureTime = camera.ExposureTime;
              coarseCameraFrameSetup.ExposureAdjust = camera.Adjust;
              coarseCameraFrameSetup.IsAutoExposureChecked = camera.IsAutoExposure;
              coarseCameraFrameSetup.EMGain = camera.EMGain;
            }
          }
        }
        else if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
        {
          // Same rule as for the coarse map: the fine collection must belong to the view model's
          // camera.
          if (cameraFineParameterCollection.Id == camera.ComponentId)
          {
            if (log.IsDebugEnabled)
            {
              log.DebugFormat("ScanProfileWizardStepFocusMap: StoreCurrentCameraConfiguration: FocusMapType = FocusMapFine! camera: {0}", camera.Name);
            }
            ParameterCollection cam = camera.ActualParameterGroup[0].Clone();
            Wizard.RemoveMetaAndReadOnlyParameters(ref cam);
            cameraFineParameterCollection.Merge(cam);

            fineAcquisitionModeSetup.SelectedImagingDevice = camera.ComponentId;
            if (fineCameraFrameSetup != null)
            {
              fineCameraFrameSetup.SelectedImagingDevice = camera.ComponentId;
              fineCameraFrameSetup.ExposureTime = camera.ExposureTime;
              fineCameraFrameSetup.ExposureAdjust = camera.Adjust;
              fineCameraFrameSetup.IsAutoExposureChecked = camera.IsAutoExposure;
              fineCameraFrameSetup.EMGain = camera.EMGain;
            }
            fineAcquisitionModeSetup.SelectedImagingDevice = camera.ComponentId;
          }
        }
        // Focus value, stage position and validation are stored for either map whenever a device
        // exists, even if no parameters were merged.
        wizscanProfileWizard.FocusMapViewModel.StoreCurrentFocusValue();
        wizscanProfileWizard.StoreCurrentStagePosition();
        wizscanProfileWizard.ValidateExperimentDataofStep(wizscanProfileWizard.FocusMapType);
      }
    }

    /// <summary>
    ///   StoreCurrentFluorescenseConfiguration
    /// </summary>
    private void StoreCurrentFluorescenseConfiguration()
    {
      // detaching running experiment
      TransactedExperimentViewModel.ActiveExperiment = null;

      // The active map's collection is re-read from its setup by the selected device, so the field
      // follows a device chosen through the experiment view model. A failed Find leaves the field
      // null.
      if ((FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine) && fineAcquisitionModeSetup.SelectedImagingDevice != null)
      {
        cameraFineParameterCollection = fineAcquisitionModeSetup.DetectorsParameterGroup.Find(fineAcquisitionModeSetup.SelectedImagingDevice);
      }
      else if ((FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse) && coarseAcquisitionModeSetup.SelectedImagingDevice != null)
      {
        cameraParameterCollection = coarseAcquisitionModeSetup.DetectorsParameterGroup.Find(coarseAcquisitionModeSetup.SelectedImagingDevice);
      }

      // Hardware settings, that are only used here in this experiment, can be removed.
      HardwareSetting hardwareSettingCustomExperiment,
                      hardwareSettingBefore = CurrentExperiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
      // If a HardwareBefore setting exists and the experiment's before-setting has another name,
      // HardwareBefore's values are merged into that named setting.
      if (hardwareSettingBefore != null && !CurrentExperiment.BeforeHardwareSettingName.Equals("HardwareBefore"))
      {
        hardwareSettingCustomExperiment = CurrentExperiment.HardwareSettingsPool.TryFindItemByName(CurrentExperiment.BeforeHardwareSettingName);
        if (hardwareSettingCustomExperiment != null)
        {
          hardwareSettingCustomExperiment.Merge(hardwareSettingBefore, true);
        }
      }

      // The loop walks backwards so RemoveAt does not shift indexes still to be visited. For
      // example, with three settings, removing index 2 leaves indexes 1 and 0 in place.
      for (int hwsetting = CurrentExperiment.HardwareSettingsPool.Count - 1; hwsetting >= 0; hwsetting--)
      {
        string xpName;
        int usage = HardwareExperimentFactory.GetHardwareSettingUsageCount(CurrentExperiment, CurrentExperiment.HardwareSettingsPool[hwsetting].Name, out xpName);

        // Settings used by no experiment are removed, except HardwareBefore, which is always kept.
        // Settings still in use are shortened in place.
        if (usage == 0)
        {
          if (!CurrentExperiment.HardwareSettingsPool[hwsetting].Name.Equals("HardwareBefore"))
          {
            CurrentExperiment.HardwareSettingsPool.RemoveAt(hwsetting);
          }
        }
        else
        {
          CurrentExperiment.HardwareSettingsPool[hwsetting].ShortenThisInstance();
        }
      }

      wizscanProfileWizard.FocusMapViewModel.StoreCurrentFocusValue();
      wizscanProfileWizard.StoreCurrentStagePosition();
      wizscanProfileWizard.ValidateExperimentDataofStep(wizscanProfileWizard.FocusMapType);
    }


    /// <summary>
    ///   Configure ImageViewControl
    /// </summary>
    public void ConfigureImageViewControl(bool live)
    {
      // The current view is torn down, dropping Navigation and clearing DocumentContainer, before
      // a new container is built below.
      var container = Wizard.GetImage2dView();
      if (container != null)
      {
        container.OptionsDataContexts.Remove("Navigation");
      }

      wizscanProfileWizard.DocumentContainer = null;

      ImageDocument document = null;
      if (wizscanProfileWizard.CameraScan != null)
      {
        // Live mode shows the live document of the camera selected in the active map's setup.
        // Triggered mode, or no match, uses the scan camera.
        if (live)
        {
          Camera activeCamera = wizscanProfileWizard.CameraScan;
          if (!UseTriggeredCamera)
          {
            // The loop has no break, so the last camera whose id matches is taken.
            foreach (var camera in ScanProfileWizard.AcquisitionCameras)
            {
              if (camera.ComponentId == (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse ? 
                                      coarseAcquisitionModeSetup.SelectedImagingDevice : fineAcquisitionModeSetup.SelectedImagingDevice))
              {
                activeCamera = camera;
              }
            }
          }

          // ImageDocument shown in ImageView
          ImageDocument originalDocument = activeCamera.LiveImageDocument;
          // Without a live document, document stays null and the container below is built without
          // one.
          if (originalDocument != null)
          {
            // The camera's own live document is shown, not a clone, so hiding its crosshair
            // graphics changes that document itself.
            document = originalDocument;
            var crossHairsLayer = originalDocument.Metadata.Layers.EnsureLayer("Preview");

            foreach (var element in crossHairsLayer.Elements)
            {
              if (element.GetType() == typeof(CrossHairsGraphics))
              {
                // hide cross!
                element.Visibility = Visibility.Hidden;
              }
            }
          }
        }
        else
        {
          // Snap mode opens the last snap file with load-on-demand, shows a clone of it, and
          // closes the opened original. An empty path, as after BeginStepCore, gives a clone of an
          // empty document.
          ImageDocument originalDocument = new ImageDocument();

          ImageOpeningOptions options = new ImageOpeningOptions { IsLoadOnDemand = true };
          if (wizscanProfileWizard.LastGeneratedSnapImage != string.Empty)
          {
            try
            {
              originalDocument.Open(wizscanProfileWizard.LastGeneratedSnapImage, options);
              document = originalDocument.Clone();
            }
            catch (Exception exc)
            {
              // A failed open is only logged, and document stays null.
              log.ErrorFormat("ScanProfileWizardStepFocusMap: ConfigureImageViewControl: exception {0} !", exc.Message);
            }
          }
          else
          {
            // take empty document
            document = originalDocument.Clone();
          }
          originalDocument.Close();
        }
      }

      // The container is rebuilt on every call from the ScanProfileWizard template. Stage and
      // Navigation panes are registered on the new view and made visible, and EndStepCore removes
      // the Navigation entry again.
      UIDocumentWindowTemplate uiDocumentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileWizard"];
      wizscanProfileWizard.DocumentContainer = new DocumentContainer(document, uiDocumentTemplate);

      container = wizscanProfileWizard.GetImage2dView();

      container.OptionsDataContexts.RegisterDataContext("Stage", Wizard.StageViewModel);
      container.OptionsDataContexts.RegisterDataContext("Navigation", Wizard);

      var container2 = wizscanProfileWizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer;
      container2.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Visible);
      container2.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Visible);
    }

    /// <summary>
    /// TransactedExperimentViewModel_PropertyChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TransactedExperimentViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // A live start rebuilds the view for the live document, and a finished snap rebuilds it from
      // the snap file. Live stopping and snap starting change nothing.
      if (e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal))
      {
        if (wizscanProfileWizard.TransactedExperimentVM.IsLiveRunning)
        {
          ConfigureImageViewControl(true);
        }
      }
      else if (e.PropertyName.Equals("IsSnapRunning", StringComparison.Ordinal))
      {
        if (!wizscanProfileWizard.TransactedExperimentVM.IsSnapRunning)
        {
          ConfigureImageViewControl(false);
        }
      }
    }

    /// <summary>
    ///  Start Smart Setup
    /// </summary>
    public void StartSmartSetup()
    {
      Wizard.StartSmartSetup();
    }

    /// <summary>
    ///   Gets the wizard
    /// </summary>
    public ScanProfileWizard Wizard
    {
      get
      {
        return wizscanProfileWizard;
      }
    }

    /// <summary>
    /// Gets if prescan should be done or not.
    /// </summary>
    public bool MakePrescanPreview
    {
      get
      {
        return Wizard.WorkScanProfile.MakePrescanPreview;
      }
    }

    /// <summary>
    /// Gets or sets type of FocusMap.
    /// </summary>
    public ScanProfileWizard.PolluxExperimentType FocusMapType
    {
      get
      {
        return Wizard.FocusMapType;
      }

      set
      {
        // storeConfiguration is false only inside BeginStepCore. During user switches the outgoing
        // map is saved here, because FocusMapType still holds the old value until the wizard is
        // updated below.
        if (storeConfiguration)
        {
          if (UseTriggeredCamera)
          {
            if (Wizard.CameraScan.IsLiveRunning)
            {
              // Only a running triggered live mode is stopped before storing, and the triggered
              // continuous mode is stopped without the flag the end of the step passes on a normal
              // finish.
              Wizard.CameraScan.StopLive();
              if (log.IsDebugEnabled)
              {
                log.Debug("ScanProfileWizardStepFocusMap: SelectedCamera: StopLive for triggered CameraScan");
              }
              System.Threading.Thread.Sleep(500);  // we have to wait if live mode is still running
              Wizard.StopTriggeredContinuousCamera(false);
            }

            StoreCurrentCameraConfiguration();
          }
          else
          {
            if (Wizard.TransactedExperimentVM.IsLiveRunning)
            {
              Wizard.TransactedExperimentVM.StopLive();
              if (log.IsDebugEnabled)
              {
                log.Debug("ScanProfileWizardStepFocusMap: EndStepCore: StopLive!");
              }
            }

            // Non-triggered maps store the fluorescence configuration, which also detaches the
            // active experiment.
            StoreCurrentFluorescenseConfiguration();
          }
        }

        // The wizard holds the value, and this property forwards it and raises the change for
        // bindings.
        Wizard.FocusMapType = value;
        OnPropertyChanged("FocusMapType");
      }
    }

    /// <summary>
    /// Gets if TriggeredCamera should be used
    /// </summary>
    public bool UseTriggeredCamera
    {
      get
      {
        // The triggered camera is used for every non-fluorescence profile. In a fluorescence
        // profile it follows the RAC flag of the active map; for example, fluorescence with the
        // fine map and UseRACFine false gives false and the fluorescence path.
        if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse && Wizard.IsFluorescense)
        {
          return Wizard.WorkScanProfile.UseRACCoarse;
        }
        else if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine && Wizard.IsFluorescense)
        {
          return Wizard.WorkScanProfile.UseRACFine;
        }
        return true;
      }
    }

    /// <summary>
    ///   Gets the current Experiment
    /// </summary>
    private HardwareExperiment CurrentExperiment
    {
      get
      {
        // This follows the active map and gives null for any other map type.
        if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapCoarse)
        {
          return Wizard.WorkScanProfile.FocusMapExperiment;
        }
        else if (FocusMapType == ScanProfileWizard.PolluxExperimentType.FocusMapFine)
        {
          return Wizard.WorkScanProfile.FocusMapFineExperiment;
        }
        return null;
      }
    }

    /// <summary>
    ///   Gets the FocusMapExperiment
    /// </summary>
    private HardwareExperiment FocusMapExperiment
    {
      get
      {
        return Wizard.WorkScanProfile.FocusMapExperiment;
      }
    }

    /// <summary>
    ///   Gets the FocusMapFineExperiment
    /// </summary>
    private HardwareExperiment FocusMapFineExperiment
    {
      get
      {
        return Wizard.WorkScanProfile.FocusMapFineExperiment;
      }
    }

    /// <summary>
    /// OnWizscanProfileWizardPropertyChanged
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnWizscanProfileWizardPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Back and next are enabled together, exactly when the wizard reports all configurations
      // settled.
      if (e.PropertyName.Equals("AllConfigurationsSettled",StringComparison.Ordinal))
      {
        CanMoveToNextStep = wizscanProfileWizard.AllConfigurationsSettled;
        CanMoveToPreviousStep = CanMoveToNextStep;
      }
    }


    #region Members
    /// <summary>
    /// The logger is keyed to ScanProfileWizard, so this step's messages appear under the wizard's
    /// type.
    /// </summary>
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileWizard));
    private ScanProfileWizard wizscanProfileWizard;
    /// <summary>
    /// These are the acquisition-mode setups of each map, resolved in BeginStepCore from the first
    /// block of each experiment.
    /// </summary>
    private AcquisitionModeSetup coarseAcquisitionModeSetup;
    private AcquisitionModeSetup fineAcquisitionModeSetup;
    /// <summary>
    /// These are the parameter collections of each map. BeginStepCore, SetNewCamera and
    /// StoreCurrentFluorescenseConfiguration repoint them.
    /// </summary>
    private ParameterCollection cameraParameterCollection;
    private ParameterCollection cameraFineParameterCollection;
    /// <summary>
    /// These hold the frame setup of the last channel in each map's first track, or null.
    /// </summary>
    private CameraFrameSetup coarseCameraFrameSetup;
    private CameraFrameSetup fineCameraFrameSetup;
    /// <summary>
    /// This flag is off only during BeginStepCore's initial map selection, which keeps the
    /// FocusMapType setter from storing settings.
    /// </summary>
    private bool storeConfiguration;
    /// <summary>
    /// This flag is on only during that same selection, and it forces SetFocusMapCoarse and
    /// SetFocusMapFine to reconfigure.
    /// </summary>
    private bool forceAdjustment;
    #endregion
  }
}
