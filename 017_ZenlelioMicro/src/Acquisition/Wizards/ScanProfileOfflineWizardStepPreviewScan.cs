/*
 * Drives the preview step of the offline scan profile wizard, which edits either the preview lamp
 * intensity or, in prescan mode, the coarse focus map experiment. The constructor and
 * BeginStepCore both find the preview camera's parameter collection in the PreScanExperiment,
 * switching to the wizard's preview camera when another device is configured, and then derive the
 * preview ROI from it. PrescanMode selects which of the two is edited. SetProfileMode pushes the
 * stored values into the view models. SaveParameters writes them back or validates them. The
 * dataSaved flag lets EndStepCore save the mode that is active when the step is left.
 */
using System;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb.ViewModels;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition.Wizards
{
  public class ScanProfileOfflineWizardStepPreviewScan : WizardStepBase, IScanProfileWizardStepPreviewScan
  {
    ScanProfileOfflineWizard wizscanProfileWizard;
    HardwareExperiment previewExperiment;
    /// <summary>
    /// Intensity parameter of the TLPrescanLamp in the "Preview_SampleLight" hardware setting;
    /// BeginStepCore assigns it, SetProfileMode reads it and SaveParameters writes it.
    /// </summary>
    Parameter previewLightIntensity;
    AcquisitionBlock previewAquisitionBlock;
    AcquisitionModeSetup acquisitionPreviewModeSetup;
    AcquisitionModeSetup acquisitionPrescanModeSetup;
    /// <summary>
    /// Detector parameters of the preview camera; SetupPreviewROIRect needs it to be set before it
    /// runs.
    /// </summary>
    ParameterCollection cameraPreviewParameterCollection;
    ParameterCollection cameraPrescanParameterCollection;
    CameraFrameSetup cameraPreviewFrameSetup;
    CameraFrameSetup cameraPrescanFrameSetup;
    /// <summary>
    /// True only after SaveParameters; BeginStepCore and every PrescanMode assignment reset it to
    /// false.
    /// </summary>
    private bool dataSaved;

    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileOfflineWizard));

    public ScanProfileOfflineWizardStepPreviewScan(WizardBase parentWizard, Type control, string title)
      : base(parentWizard, control, title)
    {
      // Cast with as, so a parent of any other type gives null and the next line throws.
      this.wizscanProfileWizard = this.ParentWizard as ScanProfileOfflineWizard;
      this.previewExperiment = this.wizscanProfileWizard.WorkScanProfile.PreScanExperiment;
      // The acquisition block is taken from index 1 of the PreScanExperiment blocks, not index 0
      // as for the focus map and scan experiments.
      this.previewAquisitionBlock = this.previewExperiment.ExperimentBlocks[1] as AcquisitionBlock;
      this.acquisitionPreviewModeSetup = this.previewAquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

      // When the experiment already selects the preview camera, its detector parameters are used
      // directly; otherwise the wizard's preview camera is substituted.
      if (this.acquisitionPreviewModeSetup.SelectedImagingDevice == this.wizscanProfileWizard.CameraPreview.ComponentId)
      {
        this.cameraPreviewParameterCollection = this.acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(this.acquisitionPreviewModeSetup.SelectedImagingDevice);
      }
      else
      {
        log.InfoFormat("ScanProfileOfflineWizardStepPreviewScan: Configured preview camera not in the system! Use {0} camera.", this.wizscanProfileWizard.CameraPreview.Name);
        this.cameraPreviewParameterCollection = this.acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(this.wizscanProfileWizard.CameraPreview.ComponentId);
        // If the preview camera has no entry in the detector group, its first actual parameter
        // group is added there, so the collection is never left null for SetupPreviewROIRect.
        if (this.cameraPreviewParameterCollection == null)
        {
          this.cameraPreviewParameterCollection = this.wizscanProfileWizard.CameraPreview.ActualParameterGroup[0];
          this.acquisitionPreviewModeSetup.DetectorsParameterGroup.Add(this.cameraPreviewParameterCollection);
        }

        // Reselecting the preview camera makes the next lookup take the direct branch above.
        this.acquisitionPreviewModeSetup.SelectedImagingDevice = this.wizscanProfileWizard.CameraPreview.ComponentId;
      }
      this.SetupPreviewROIRect();

      //an initial focus value can be provided if we found a focusmap setup for the scan.
      HardwareExperiment aquisitionFocusMapExperiment = this.wizscanProfileWizard.WorkScanProfile.FocusMapExperiment;
      // The focus map experiment is optional; when it exists and its first block has an activated
      // FocusMapSetup, the focus range is seeded from it. For example, limits 10 and 30 with step
      // 2 give First 10, Last 30 and Interval 2.
      if (aquisitionFocusMapExperiment != null)
      {
        AcquisitionBlock firstAquBlock = aquisitionFocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
        if (firstAquBlock != null)
        {
          DimensionSetup dimSetup = firstAquBlock.GetDimensionSetup(typeof(FocusMapSetup));
          if ((dimSetup != null) && dimSetup.IsActivated)
          {
            FocusMapSetup fms = dimSetup as FocusMapSetup;

            this.wizscanProfileWizard.FocusMapViewModel.First = fms.LowerLimit;
            this.wizscanProfileWizard.FocusMapViewModel.Last = fms.UpperLimit;
            this.wizscanProfileWizard.FocusMapViewModel.Interval = fms.StepSize;
          }
        }
      }
    }

    /// <summary>
    /// Clears the settled flag first, then repeats the constructor's camera lookup against the
    /// current PreScanExperiment. It also loads the lamp intensity parameter and merges the frame
    /// setup device parameters, and finally applies preview mode.
    /// </summary>
    protected override void BeginStepCore(WizardStepOptions stepOptions)
    {
      // Reset the state of the configuration settled outside the livemodel, so that the focusmap is not generated too early.
      this.Wizard.FocusMapViewModel.AllConfigurationsSettled = false;

      if (log.IsDebugEnabled)
      {
        log.Debug("ScanProfileOfflineWizardStepPreviewScan: BeginStepCore!");
      }

      this.Wizard.HelpId = this.Wizard.IsFluorescense ? "9058" : "9052";

      this.previewExperiment = this.wizscanProfileWizard.WorkScanProfile.PreScanExperiment;

      // Set prescanmode flag
      this.prescanMode = false;

      // get the preview light.
      HardwareSetting hwSetting = this.previewExperiment.HardwareSettingsPool.TryFindItemByName("Preview_SampleLight");
      ParameterCollection pollyLampParameter = hwSetting.Find(ComponentIds.TLPrescanLamp);
      // A missing "Intensity" parameter leaves previewLightIntensity null, which disables Finish
      // below.
      previewLightIntensity = pollyLampParameter.Find("Intensity");

      this.previewAquisitionBlock = this.previewExperiment.ExperimentBlocks[1] as AcquisitionBlock;

      this.acquisitionPreviewModeSetup = this.previewAquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

      if (this.acquisitionPreviewModeSetup.SelectedImagingDevice == this.wizscanProfileWizard.CameraPreview.ComponentId)
      {
        this.cameraPreviewParameterCollection = this.acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(this.acquisitionPreviewModeSetup.SelectedImagingDevice);
      }
      else
      {
        log.InfoFormat("ScanProfileOfflineWizardStepPreviewScan: Configured preview camera not in the system! Use {0} camera.", this.wizscanProfileWizard.CameraPreview.Name);
        this.cameraPreviewParameterCollection = this.acquisitionPreviewModeSetup.DetectorsParameterGroup.Find(this.wizscanProfileWizard.CameraPreview.ComponentId);
        if (this.cameraPreviewParameterCollection == null)
        {
          this.cameraPreviewParameterCollection = this.wizscanProfileWizard.CameraPreview.ActualParameterGroup[0];
          this.acquisitionPreviewModeSetup.DetectorsParameterGroup.Add(this.cameraPreviewParameterCollection);
        }

        this.acquisitionPreviewModeSetup.SelectedImagingDevice = this.wizscanProfileWizard.CameraPreview.ComponentId;
      }

      // Device parameters from every channel, in every track, whose camera frame setup selects the
      // preview camera are merged into the preview collection. The prescan lookup, by contrast,
      // stops after the first track.
      DimensionSetup multiTrackSetup = previewAquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
      if (multiTrackSetup != null)
      {
        MultiTrackSetup workingMultiTrackSetup = multiTrackSetup as MultiTrackSetup;
        foreach (TrackSetup workingTrackSetup in workingMultiTrackSetup.Tracks)
        {
          foreach (ChannelSetup workingChannelSetup in workingTrackSetup.Channels)
          {
            // The field is overwritten for each channel, so after the loops it holds the last
            // channel's grabber setup or null.
            this.cameraPreviewFrameSetup = workingChannelSetup.DataGrabberSetup as CameraFrameSetup;
            if (this.cameraPreviewFrameSetup != null &&
              this.cameraPreviewFrameSetup.SelectedImagingDevice == this.wizscanProfileWizard.CameraPreview.ComponentId)
            {
              this.cameraPreviewParameterCollection.Merge(this.cameraPreviewFrameSetup.DeviceParameters);
            }
          }
        }
      }

      // Runs after the merge, so the "Frame" value it reads includes the parameters just merged
      // in.
      this.SetupPreviewROIRect();

      // browsing forward is only possible if experiment is setup
      // and lightIntensity parameter was detected
      bool enable = (this.previewExperiment != null) && (this.previewLightIntensity != null);
      // Finish is enabled only if both the experiment and the lamp intensity parameter were found.
      this.ParentWizard.IsFinishEnabled = enable;

      this.wizscanProfileWizard.DocumentContainer = null;
      this.wizscanProfileWizard.CurrentStatusText = Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_StatusPreviewOffline", "Please define settings to capture the preview area.");

      // Nothing has been saved in this visit yet, so EndStepCore will save unless a later save
      // sets the flag again.
      dataSaved = false;

      // The focus map view model treats this step as a prescan setup only when the profile makes a
      // prescan preview.
      this.wizscanProfileWizard.FocusMapViewModel.IsPrescanSetup = this.wizscanProfileWizard.WorkScanProfile.MakePrescanPreview;

      SetProfileMode();
      // prescanMode was reset through the field, which skips the setter's save and its
      // notification; the change is announced here, after SetProfileMode has applied the preview
      // values.
      base.OnPropertyChanged("PrescanMode");
    }

    /// <summary>
    /// Saves the active mode's values unless they were already saved. It detaches the focus map
    /// experiment when a prescan preview is made, and always turns the automatic range display back
    /// on.
    /// </summary>
    protected override void EndStepCore(WizardStepOptions stepOptions)
    {
      // Store the parameters, if theu have not been stored previously (e.g. by clicking 'Switch to Prescan mode').
      if (!dataSaved)
      {
        SaveParameters();
      }

      if (this.wizscanProfileWizard.WorkScanProfile.MakePrescanPreview)
      {
        this.wizscanProfileWizard.FocusMapViewModel.Experiment = null;
        this.wizscanProfileWizard.FocusMapViewModel.IsPrescanSetup = false;
      }
      this.wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.ShowAutomaticRange = true;
    }

    /// <summary>
    /// The order matters: both settled flags are cleared before the toggle, so no focus map is
    /// generated while the mode changes. The PrescanMode setter then saves the mode being left, and
    /// SetProfileMode sets the flags again.
    /// </summary>
    public void TriggerSetProfileMode()
    {
      // Reset the state of the configuration settled outside the livemodel, so the focusmap is not generated too early.
      this.Wizard.FocusMapViewModel.AllConfigurationsSettled = false;
      this.Wizard.AllConfigurationsSettled = false;

      this.PrescanMode = !this.PrescanMode;
      this.SetProfileMode();
    }

    /// <summary>
    /// Preview mode loads the lamp intensity into the lamp view model, which needs
    /// previewLightIntensity from BeginStepCore. Prescan mode restricts refocusing to coarse and,
    /// without RAC coarse, activates the coarse focus map experiment and uses the old search range.
    /// Both paths end by marking the configuration settled.
    /// </summary>
    public void SetProfileMode()
    {
      // set up properties in the content control
      if (!this.PrescanMode)
      {
        if (this.previewLightIntensity != null)
        {
          this.wizscanProfileWizard.TransmittedLightPrescanLampViewModel.Intensity = this.previewLightIntensity.ToDoubleValue(this.wizscanProfileWizard.WorkScanProfile.PreviewLampIntensity);
        }
      }
      else
      {
        // in case of prescan: limit refocus to coarse, as the other parameters are not present in this wizard step.
        this.FocusMapType = ScanProfileWizard.PolluxExperimentType.FocusMapCoarse;

        // do not use RAC for focusing at prescan
        if (!this.wizscanProfileWizard.UseRACCoarse)
        {
          // ActiveExperiment is static, so the switch applies to every user of
          // TransactedExperimentViewModel, not only this step.
          TransactedExperimentViewModel.ActiveExperiment = this.wizscanProfileWizard.WorkScanProfile.GetExperiment(ScanExperiments.FocusMap);
          this.wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.SearchRangeType = SearchRangeType.OldSearchRange;
          this.wizscanProfileWizard.TransactedExperimentVM.AutofocusViewModel.ShowRangeTypeSelection = false;
        }
      }
      // Now the experiment setup is fully definded an next the configuration is selected. A new focusmap with all relevant parameters can be generated.
      this.Wizard.FocusMapViewModel.AllConfigurationsSettled = true;
      this.Wizard.AllConfigurationsSettled = true;
    }

    /// <summary>
    /// Store the current
    /// </summary>
    internal void SaveParameters()
    {
      // In preview mode the lamp view model's intensity goes back into the experiment parameter;
      // in prescan mode only the coarse focus map experiment data is validated.
      if (!this.PrescanMode)
      {
        if (this.previewLightIntensity != null)
          this.previewLightIntensity.SetValue(this.wizscanProfileWizard.TransmittedLightPrescanLampViewModel.Intensity);
      }
      else
      {
        this.wizscanProfileWizard.ValidateExperimentDataofStep(ScanProfileWizard.PolluxExperimentType.FocusMapCoarse);
      }

      dataSaved = true;
    }

    /// <summary>
    /// Turns the camera's "Frame" parameter into a rectangle relative to the prescan camera's live
    /// ROI, and copies the raw frame string into "AutoExposureFrame" as well. If "Frame" is
    /// missing, the 0,0,100,100 default is compared unchanged.
    /// </summary>
    private void SetupPreviewROIRect()
    {
      Rect defaultROIRect = new Rect(0.0, 0.0, 100.0, 100.0);

      //  the experiment contains an obsolete rectangle for the preview frame, which
      //  we use to setup the live rectangle
      Parameter couponLiveROIParameter = this.cameraPreviewParameterCollection.Find("Frame");
      // get the auto-exposure Frame
      Parameter autoExposureROIParameter = this.cameraPreviewParameterCollection.Find("AutoExposureFrame");
      string roiRectStr = "";
      if (couponLiveROIParameter != null)
      {
        roiRectStr = couponLiveROIParameter.Value;
        // GetRectFromString also receives the default rectangle.
        defaultROIRect = PropertyConverter.GetRectFromString(roiRectStr, defaultROIRect);

        Rect couponROIRect = wizscanProfileWizard.PrescanCameraLiveROI;
        // Offsetting by the negated live ROI origin makes the rectangle relative to it. For
        // example, a frame at (150, 80, 400, 300) with the live ROI at (100, 50) becomes (50, 30,
        // 400, 300).
        defaultROIRect.Offset(-couponROIRect.Left, -wizscanProfileWizard.PrescanCameraLiveROI.Top);
        // update the parameters
        if (autoExposureROIParameter != null)
        {
          autoExposureROIParameter.Value = couponLiveROIParameter.Value;
        }
      }

      // PrescanROIRect is assigned only when the result differs from the live ROI; otherwise it
      // keeps its current value.
      if (defaultROIRect != wizscanProfileWizard.PrescanCameraLiveROI)
      { // the roi rect must be re-calculated
        wizscanProfileWizard.PrescanROIRect = defaultROIRect;
      }
    }

    /// <summary>
    /// Passes straight through to the wizard's smart setup.
    /// </summary>
    public void StartSmartSetup()
    {
      this.Wizard.StartSmartSetup();
    }
    private bool prescanMode;
    public bool PrescanMode
    {
      get { return prescanMode; }
      // Saves only on a real change, so assigning the current value saves nothing. It still clears
      // dataSaved and raises PropertyChanged, so EndStepCore will save the new mode's values.
      set
      {
        if (prescanMode != value)
        {
          // Store the parameters
          SaveParameters();
        }
        prescanMode = value;
        dataSaved = false;

        base.OnPropertyChanged("PrescanMode");
      }
    }

    public ScanProfile WorkScanProfile
    {
      get { return wizscanProfileWizard.WorkScanProfile; }
    }

    public ScanProfileWizard.PolluxExperimentType FocusMapType
    {
      get { return wizscanProfileWizard.FocusMapType; }
      set
      {
        // The value is stored on the wizard, while the change notice is raised on this step for
        // bindings to it.
        wizscanProfileWizard.FocusMapType = value;
        base.OnPropertyChanged("FocusMapType");
      }
    }
    /// <summary>
    /// The prescan camera may be selected on wizard step scan type as different from the camera selected for preview.
    /// Camera parameters of the prescan camera can be edited in this class.
    /// </summary>
    private ParameterCollection CameraPrescanParameterCollection
    {
      // Built lazily from the first block of the FocusMapExperiment, using the wizard's scan
      // camera with the same substitute logic as the preview camera. If that block is not an
      // AcquisitionBlock, an error is logged and null is returned, and the next get tries again.
      // The setter replaces the cached collection; setting null forces a fresh lookup.
      get
      {
        if (this.cameraPrescanParameterCollection == null)
        {
          AcquisitionBlock aquisitionBlock = wizscanProfileWizard.WorkScanProfile.FocusMapExperiment.ExperimentBlocks[0] as AcquisitionBlock;
          if (aquisitionBlock != null)
          {
            acquisitionPrescanModeSetup = aquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

            if (acquisitionPrescanModeSetup.SelectedImagingDevice == this.wizscanProfileWizard.CameraScan.ComponentId)
            {
              this.cameraPrescanParameterCollection = acquisitionPrescanModeSetup.DetectorsParameterGroup.Find(acquisitionPrescanModeSetup.SelectedImagingDevice);
            }
            else
            {
              log.InfoFormat("ScanProfileOfflineWizardStepPreviewScan: wrong prescan camera configured! Use {0} camera.", this.wizscanProfileWizard.CameraScan.Name);
              this.cameraPrescanParameterCollection = acquisitionPrescanModeSetup.DetectorsParameterGroup.Find(this.wizscanProfileWizard.CameraScan.ComponentId);
              if (this.cameraPrescanParameterCollection == null)
              {
                this.cameraPrescanParameterCollection = this.wizscanProfileWizard.CameraScan.ActualParameterGroup[0];
                acquisitionPrescanModeSetup.DetectorsParameterGroup.Add(this.cameraPrescanParameterCollection);
              }

              acquisitionPrescanModeSetup.SelectedImagingDevice = this.wizscanProfileWizard.CameraScan.ComponentId;
            }

            DimensionSetup multiTrackSetup = aquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
            if (multiTrackSetup != null)
            {
              MultiTrackSetup workingMultiTrackSetup = multiTrackSetup as MultiTrackSetup;
              foreach (TrackSetup workingTrackSetup in workingMultiTrackSetup.Tracks)
              {
                foreach (ChannelSetup workingChannelSetup in workingTrackSetup.Channels)
                {
                  this.cameraPrescanFrameSetup = workingChannelSetup.DataGrabberSetup as CameraFrameSetup;
                  if (this.cameraPrescanFrameSetup != null &&
                    this.cameraPrescanFrameSetup.SelectedImagingDevice == wizscanProfileWizard.CameraScan.ComponentId)
                  {
                    this.cameraPrescanParameterCollection.Merge(this.cameraPrescanFrameSetup.DeviceParameters);
                  }
                }

                // Only the first track's channels are merged.
                break;
              }
            }
          }
          else
          {
            ScanProfileOfflineWizardStepPreviewScan.log.Error("ScanProfileOfflineWizard: ScanProfileOfflineWizardStepPreviewScan: AcquisitionBlock of FocusMapExperiment not found!");
          }
        }

        return this.cameraPrescanParameterCollection;
      }

      set
      {
        this.cameraPrescanParameterCollection = value;
      }
    }

    /// <summary>
    /// Gets the <see cref="ScanProfileOfflineWizard"/> to wihich this wizard step belongs.
    /// </summary>
    public ScanProfileOfflineWizard Wizard
    {
      get { return wizscanProfileWizard; }
    }

    public bool IsOfflineMode
    {
      // Passes straight through to the wizard.
      get { return this.Wizard.IsOfflineMode; }
    }

    public bool IsFluorescenseFocusMap
    {
      get { return this.Wizard.IsFluorescenseFocusMap; }
    }
  }
}
