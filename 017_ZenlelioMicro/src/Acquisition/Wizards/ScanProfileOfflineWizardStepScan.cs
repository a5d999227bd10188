/*
 * Sets up and closes the scan step, which defines the scan regions of the high-resolution
 * ScanExperiment. On entry it finds the scan camera's parameters and merges in the first track's
 * frame setups. For brightfield it then selects the Scan focus map type; for fluorescence it
 * activates the scan experiment and centers its Z-stack. On exit, fluorescence profiles keep the
 * Z-stack flag and prune the hardware settings pool, and brightfield profiles store the current
 * focus value. EDF parameters are then copied back, and the data is validated unless a cancel is
 * pending.
 */
using System; 
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Wizards
{
  public class ScanProfileOfflineWizardStepScan : WizardStepBase  
  {
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(ScanProfileOfflineWizard));
    private ScanProfileOfflineWizard wizscanProfileWizard;
    private AcquisitionModeSetup acquisitionModeSetup;
    private CameraFrameSetup cameraFrameSetup;
    private ParameterCollection cameraParameterCollection;

    public ScanProfileOfflineWizardStepScan(WizardBase parentWizard, Type control, string title)
      : base(parentWizard, control, title)
    {
      // Finish and Next are enabled from construction on, so this step never blocks navigation.
      this.ParentWizard.IsFinishEnabled = true;
      this.CanMoveToNextStep = true;
      wizscanProfileWizard = parentWizard as ScanProfileOfflineWizard;
    }

    protected override void BeginStepCore(WizardStepOptions stepOptions)
    {
      if (log.IsDebugEnabled)
      {
        log.Debug("ScanProfileOfflineWizardStepScan: BeginStepCore: FocusMapType = Scan!");
      }

      wizscanProfileWizard.HelpId = wizscanProfileWizard.IsFluorescense ? "9061" : "9055";

      // Uses block 0 of the ScanExperiment; a block of another type gives null and the next line
      // throws.
      AcquisitionBlock aquisitionBlock = wizscanProfileWizard.WorkScanProfile.ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
      this.acquisitionModeSetup = aquisitionBlock.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;
      // Same camera lookup and substitution as in the preview step, but for the wizard's scan
      // camera.
      if (acquisitionModeSetup.SelectedImagingDevice == this.wizscanProfileWizard.CameraScan.ComponentId)
      {
        this.cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(acquisitionModeSetup.SelectedImagingDevice);
      }
      else
      {
        log.InfoFormat("ScanProfileOfflineWizardStepScan: wrong scan camera configured! Use {0} camera.", this.wizscanProfileWizard.CameraScan.Name);
        this.cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(this.wizscanProfileWizard.CameraScan.ComponentId);
        if (this.cameraParameterCollection == null)
        {
          this.cameraParameterCollection = this.wizscanProfileWizard.CameraScan.ActualParameterGroup[0];
          acquisitionModeSetup.DetectorsParameterGroup.Add(this.cameraParameterCollection);
        }

        acquisitionModeSetup.SelectedImagingDevice = this.wizscanProfileWizard.CameraScan.ComponentId;
      }

      DimensionSetup multiTrackSetup = aquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup));
      if (multiTrackSetup != null)
      {
        //  check that there's something in it
        MultiTrackSetup workingMultiTrackSetup = multiTrackSetup as MultiTrackSetup;
        
        // actually there is only one setup/track, but unfortunately the foreach-loop is the simplest way to grab just the first
        foreach (TrackSetup workingTrackSetup in workingMultiTrackSetup.Tracks)
        {
          foreach (ChannelSetup workingChannelSetup in workingTrackSetup.Channels)
          {
            this.cameraFrameSetup = workingChannelSetup.DataGrabberSetup as CameraFrameSetup;
            // have to check, it's a single object for multiple channels
            if (this.cameraFrameSetup != null)
            {
              // Unlike the preview step, frame setups are merged whatever device they select.
              this.cameraParameterCollection.Merge(this.cameraFrameSetup.DeviceParameters);
            }
          }
          break;
        }
      }

      if (!this.wizscanProfileWizard.IsFluorescense)
      {
        // make sure that the following property has been queried and is up to date
        this.wizscanProfileWizard.FocusMapType = ScanProfileWizard.PolluxExperimentType.Scan;
      }
      else
      {
        // For fluorescence no focus map type is set, and the view model is told this is not a
        // focus map setup.
        wizscanProfileWizard.FocusMapViewModel.IsFocusMapSetup = false;
      }

      if (this.wizscanProfileWizard.IsFluorescense)
      {
        // enforce the front side of the ZStack to match the focus value obtained, e.g. by focusing in channel focus in the wizard step "Scan Type".
        TransactedExperimentViewModel.ActiveExperiment = this.wizscanProfileWizard.WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);
        // The scan experiment is made active first, so SetCenter acts while that experiment is
        // active.
        this.wizscanProfileWizard.TransactedExperimentVM.ZStackViewModel.SetCenter();

        // enhanced the way how finding focus works - now we need to create the scenario that allows the ZStack only to find its center before showing the experiment in the livemodel
        // in order to avoid the livemodel to create ZStacks from preview scenarios, we enhanced the PreventLiveImageContainer property
        this.wizscanProfileWizard.TransactedExperimentVM.PreventLiveImageContainer = true;
      }

      wizscanProfileWizard.DocumentContainer = null;
      wizscanProfileWizard.CurrentStatusText = Localizer.Instance.GetString("AdvancedScanProfileWizardMainControl_StatusScanOffline", "Please define settings how to scan the specimen area (scan regions).");
    }

    protected override void EndStepCore(WizardStepOptions stepOptions)
    {
      // saving data has to be performed within the livemodel
      if (this.wizscanProfileWizard.IsFluorescense)
      {
        // persist the ZStack enable flag
        this.wizscanProfileWizard.WorkScanProfile.MakeZStack = wizscanProfileWizard.TransactedExperimentVM.ZStackViewModel.IsActivated;

        // make sure that we are in high res scan mode
        TransactedExperimentViewModel.ActiveExperiment = this.wizscanProfileWizard.WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);

        // Remove unneeded Hardware settings from this Experiment and make shorten its HardwareSettingsPool
        HardwareSetting hwSettingBefore = this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.TryFindItemByName("HardwareBefore");
        // Merges only when a "HardwareBefore" setting exists and the experiment names a different
        // before-setting. When the name is "HardwareBefore" itself, there is nothing to merge
        // into.
        if (hwSettingBefore != null && !this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.BeforeHardwareSettingName.Equals("HardwareBefore"))
        {
          HardwareSetting beforeHardwareSettingInUse = this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.TryFindItemByName(wizscanProfileWizard.WorkScanProfile.ScanExperiment.BeforeHardwareSettingName);
          if (beforeHardwareSettingInUse != null)
          {
            beforeHardwareSettingInUse.Merge(hwSettingBefore, true);
          }
        }

        // shorten remaining Hardwaresettings
        string usedBy = default(string);
        // Walks the pool backwards, so RemoveAt(i) shifts only entries that were already visited.
        // With three settings, removing index 2 leaves indices 0 and 1 still to check.
        for (int i = this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.Count - 1; i >= 0; i--)
        {
          int count = HardwareExperimentFactory.GetHardwareSettingUsageCount(this.wizscanProfileWizard.WorkScanProfile.ScanExperiment, this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool[i].Name, out usedBy);

          // Unused settings are removed, except "HardwareBefore", which is kept unshortened. Used
          // settings stay but have their unused parameters removed.
          if (count == 0)
          {
            //Remove all unused hardwaresettings, except the beforesetting
            if (!this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool[i].Name.Equals("HardwareBefore"))
              this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool.RemoveAt(i);
          }
          else
          {
            // remove unused Parameters in the remaining HardwareSettings
            this.wizscanProfileWizard.WorkScanProfile.ScanExperiment.HardwareSettingsPool[i].ShortenThisInstance();
          }
        }
      }
      else
      {
        //make sure that the FocusMapViewModel is up to date in case of using RAC (no refocusing in the wizard, so FocusMapViewmodel would not containing such a value).
        wizscanProfileWizard.FocusMapViewModel.StoreCurrentFocusValue();
      }
      
      // EDF parameters are only moved back to commondata at the end of the step, instead of using ParameterWriteBack and EDFParameterGroup.SyncCallback.
      if (wizscanProfileWizard.WorkScanProfile.ScanProfileCommonData.PostProcessEDF)
      {
        wizscanProfileWizard.SaveEdfParametersToCommonData();
      }

      // Validation is skipped when the step is left by cancelling.
      if (!stepOptions.IsCancelPending)
      { 
        this.wizscanProfileWizard.ValidateExperimentDataofStep(ScanProfileWizard.PolluxExperimentType.Scan);
      }
    }



    protected override object GetViewModelCore()
    {
      // The step's control binds to the whole wizard rather than to a step view model.
      return this.ParentWizard;
    }

  }
}
