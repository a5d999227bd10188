/*
 * Configures the scan-camera channels of a scan profile and shows either the camera's live image
 * or the last snapped image in a document container, and derives focus map exposure times from the
 * scan channels when the step is left. BeginStepCore saves two application options and makes the
 * scan camera the selected imaging device. It then merges camera frame parameters into the
 * detector parameters, subscribes to property changes and builds the first, empty image view.
 * While the step is active, the property handler rebuilds the view when live starts or a snap
 * ends. EndStepCore unsubscribes and stops live; unless cancelled, it fills channelInformation
 * through GetChannelInformations, then adapts each focus map through CheckFocusMapAdjustment and
 * CalculateExposureTime. Finally it restores the saved options.
 */
namespace Zenlelio.Micro.Acquisition.Wizards {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Text;

  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Application.Wizards;
  using Zenlelio.Micro.Diagnostics;
  using Zenlelio.Micro.Document;
  using Zenlelio.Micro.Graphics;
  using CyriTix;
  using CyriTix.ViewModels;
  using Zenlelio.Micro.Acquisition.ViewModels;
  using System.Windows;
  using Zenlelio.Micro.LM;
  using ICSharpCode.AvalonEdit.Document;
  using Zenlelio.Micro.Devices.Mtb;
  using Zenlelio.Micro.UI.Configuration;
  using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

  #region channel configuration step
  /// <summary>
  /// The step can be entered more than once, so BeginStepCore resets the backups, the shared
  /// channelInformation list and the camera parameters on every entry instead of relying on field
  /// initializers.
  /// </summary>
  public class EasyScanProfileWizardStepChannelConfiguration : WizardStepBase {

    #region log

    /// <summary>
    /// log instance.
    /// </summary>
    private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(EasyScanProfileWizardStepChannelConfiguration));

    #endregion log

    /// <summary>
    /// Holds the parent wizard cast to EasyScanProfileWizard; if the parent is another type the
    /// cast gives null, and every member below that goes through Wizard depends on it.
    /// </summary>
    private EasyScanProfileWizard wizard = null;
    public EasyScanProfileWizard Wizard {
      get {
        return this.wizard;
      }
    }

    /// <summary>
    /// views
    /// </summary>
    private ViewerBase viewBase = null;

    /// <summary>
    /// acquisition
    /// </summary>
    private AcquisitionModeSetup acquisitionModeSetup = null;

    /// <summary>
    /// camera frame setup
    /// </summary>
    private CameraFrameSetup cameraFrameSetup = null;

    /// <summary>
    /// camera parameter collection
    /// </summary>
    private Micro.ParameterCollection cameraParameterCollection = null;

    /// <summary>
    /// channel informations - needed for focus map adaption  
    /// </summary>
    List<Tuple<ScanExperiments, ChannelSetup, ChannelContrastObject, ObjectiveConfiguration>> channelInformation = null;

    /// <summary>
    /// backup vor snap after action
    /// </summary>
    private bool isSnappedAfterAutoFocusBackup = ApplicationOptions.IsSnappedAfterAction;

    /// <summary>
    /// backup for live automatically started
    /// </summary>
    private bool isLiveAutomaticallyStartedBackup = ApplicationOptions.IsLiveAutomaticallyStarted;

    public EasyScanProfileWizardStepChannelConfiguration(WizardBase parentWizard, Type control, string title)
      : base(parentWizard, control, title) {

      // The cast happens once here, so the Wizard property returns the same instance for the whole
      // lifetime of the step.
      this.wizard = base.ParentWizard as EasyScanProfileWizard;

    }

    protected override object GetViewModelCore() {
      return Wizard;
    }
    /// <summary>
    /// Takes the scan profile's first acquisition block, points its imaging device at the scan
    /// camera, merges frame parameters and prepares view model state before the first image view is
    /// built.
    /// </summary>
    protected override void BeginStepCore(WizardStepOptions stepOptions) {

      // The backups are taken on entry, so EndStepCore restores the option values that were in
      // effect when this step began, not those from when the object was constructed.
      isSnappedAfterAutoFocusBackup = ApplicationOptions.IsSnappedAfterAction;
      isLiveAutomaticallyStartedBackup = ApplicationOptions.IsLiveAutomaticallyStarted;

      // The list is created once and then reused; clearing it here drops tuples from an earlier
      // pass, because CheckAndUpdateExposureTimesOfFocusMapChannels only appends to it.
      if (channelInformation == null) {
        channelInformation = new List<Tuple<ScanExperiments, ChannelSetup, ChannelContrastObject, ObjectiveConfiguration>>();
      } else {
        channelInformation.Clear();
      }

      // The code requires the first experiment block to be an AcquisitionBlock; the helper setup
      // taken from it carries the selected device and the detector parameter groups.
      var acquisition = Wizard.WorkScanProfile.ScanExperiment.ExperimentBlocks[0] as AcquisitionBlock;
      acquisitionModeSetup = acquisition.GetHelperSetup(typeof(AcquisitionModeSetup)) as AcquisitionModeSetup;

      // scan camera (confocal or widefield) selected?
      if (acquisitionModeSetup.SelectedImagingDevice == Wizard.CameraScan.ComponentId) {
        // take the scan camera parameter collection for detector parameters                        
        cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(acquisitionModeSetup.SelectedImagingDevice);
      } else {
        // otherwise use scan camera parameter collection
        log.InfoFormat("EasyScanProfileWizardStepChannelConfiguration: wrong scan camera configured! Use {0} camera.", Wizard.CameraScan.Name);
        // Prefers a parameter collection already stored for the scan camera; only when none exists
        // is the camera's first actual parameter group added, so the group then holds an entry for
        // the scan camera.
        cameraParameterCollection = acquisitionModeSetup.DetectorsParameterGroup.Find(Wizard.CameraScan.ComponentId);
        if(cameraParameterCollection == null) {
          cameraParameterCollection = Wizard.CameraScan.ActualParameterGroup[0];
          acquisitionModeSetup.DetectorsParameterGroup.Add(cameraParameterCollection);
        }
        // After either branch the setup's selected device is the scan camera, so the later calls
        // read the scan camera's parameters.
        acquisitionModeSetup.SelectedImagingDevice = Wizard.CameraScan.ComponentId;
      }

      // if multitrack setup is available
      var multiTrackSetup = acquisition.GetDimensionSetup(typeof(MultiTrackSetup));
      if (multiTrackSetup != null) {
        var multiTrackSetupCasted = multiTrackSetup as MultiTrackSetup;
        // Merges the device parameters of every channel's camera frame setup into the detector
        // collection; the cameraFrameSetup field is left holding the last channel's setup, or
        // null.
        foreach (TrackSetup trackSetup in multiTrackSetupCasted.Tracks) {
          foreach (ChannelSetup channelSetup in trackSetup.Channels) {
            // if channel setup has camera frame setup  
            this.cameraFrameSetup = channelSetup.DataGrabberSetup as CameraFrameSetup;
            if (this.cameraFrameSetup != null) {
              // get parameter of camera frame and merge it with camera parameters
              this.cameraParameterCollection.Merge(this.cameraFrameSetup.DeviceParameters);
            }
          }
          // This break ends the outer loop after the first track, so only the channels of the
          // first track are merged.
          break;
        }
      }

      // The wizard gets the same collection instance that was just merged, and SelectedCamera is
      // set to the scan camera whichever branch ran above.
      Wizard.CameraParameterCollection = cameraParameterCollection;
      Wizard.SelectedCamera = Wizard.CameraScan.ComponentId;

      Wizard.DocumentContainer = null;
      Wizard.CurrentStatusText = Localizer.Instance.GetString("EasyScanProfileWizardStepChannelConfiguration_CurrentStatusText", "Please configure the channel settings.");
      Wizard.FocusMapViewModel.IsScanFocusDefinition = true;
      Wizard.FocusMapViewModel.IsFocusMapSetup = false;

      // ActiveExperiment is static, so live and snap actions run against the scan profile
      // experiment while this step is active; EndStepCore sets it back to null.
      TransactedExperimentViewModel.ActiveExperiment = wizard.WorkScanProfile.GetExperiment(ScanExperiments.ScanTL);
      Wizard.TransactedExperimentVM.ZStackViewModel.SetCenter();

      Wizard.TransactedExperimentVM.PreventLiveImageContainer = true;
      Wizard.TransactedExperimentVM.ZStackViewModel.IsActivated = Wizard.WorkScanProfile.MakeZStack;
      // With the snap path cleared, the ConfigureImageViewControl(false) call below shows an empty
      // document instead of an image from an earlier visit.
      Wizard.LastGeneratedSnapImage = "";

      // Removing the handler before adding it keeps repeated entries from attaching it twice,
      // which would rebuild the view twice per property change.
      Wizard.TransactedExperimentVM.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
      Wizard.TransactedExperimentVM.PropertyChanged += TransactedExperimentViewModel_PropertyChanged;

      // after autofocus images will be saved automatically
      ApplicationOptions.IsSnappedAfterAction = true;

      // after autofocus no live images will be acquired automatically
      ApplicationOptions.IsLiveAutomaticallyStarted = false;

      // The step starts on the snap path; because the path was just cleared, this builds a
      // container around an empty cloned document.
      ConfigureImageViewControl(false);

      this.CanMoveToNextStep = true;

    }

    /// <summary>
    /// Detaches the handler first, so property changes raised while live is being stopped no longer
    /// rebuild the view.
    /// </summary>
    protected override void EndStepCore(WizardStepOptions stepOptions) {

      // remove navigation options
      Image2dViewModel imageview = Wizard.GetImage2dView();
      imageview.OptionsDataContexts.Remove("Navigation");

      Wizard.TransactedExperimentVM.PropertyChanged -= TransactedExperimentViewModel_PropertyChanged;
      Wizard.TransactedExperimentVM.ImageDocumentToDocumentContainerArea -= Wizard.ImageDocumentDelegateHandler;

      if (wizard.TransactedExperimentVM.IsLiveRunning) {
        Wizard.TransactedExperimentVM.StopLive();
      }

      Wizard.TransactedExperimentVM.PreventLiveImageContainer = false;
      TransactedExperimentViewModel.ActiveExperiment = null;

      // On cancel the focus map exposure times stay unchanged; the two application options are
      // restored below in every case.
      if (!stepOptions.IsCancelPending) {
        bool result = CheckAndUpdateExposureTimesOfFocusMapChannels();
        if(!result) {
          log.Warn("EasyScanProfileWizardStepChannelConfiguration: EndStepCore: CheckAndUpdateExposureTimesOfFocusMapChannels returning false!");
        }
      }

      ApplicationOptions.IsSnappedAfterAction = isSnappedAfterAutoFocusBackup;
      ApplicationOptions.IsLiveAutomaticallyStarted = isLiveAutomaticallyStartedBackup;

    }

    /// <summary>
    /// In live mode the camera's LiveImageDocument itself is shown; otherwise the last snapped file
    /// is opened, cloned and closed. The view is rebuilt from scratch each time, and Navigation and
    /// Stage contexts are registered again.
    /// </summary>
    public void ConfigureImageViewControl(bool live) {

      // remove navigation options
      Image2dViewModel imageview = Wizard.GetImage2dView();
      if (imageview != null) {
        imageview.OptionsDataContexts.Remove("Navigation");
      }

      Wizard.DocumentContainer = null;
      ImageDocument imageDocument = null;
      // Without a scan camera the container stays null after the reset above, and no view is
      // built.
      if (Wizard.CameraScan != null) {

        if (live == true) {

          ImageDocument id = Wizard.CameraScan.LiveImageDocument;
          if (id != null) {
            imageDocument = id;

            // hide cross hairs of preview layer
            GraphicLayer layerPreview = id.Metadata.Layers.EnsureLayer("Preview");
            // Only elements whose exact type is CrossHairsGraphics are hidden; the type equality
            // test skips subclasses.
            foreach (GraphicElement ge in layerPreview.Elements) {
              if (ge.GetType() == typeof(CrossHairsGraphics)) {
                ge.Visibility = Visibility.Hidden;
              }
            }
          }
        } else {
          ImageDocument snapImageDocument = new ImageDocument();
          ImageOpeningOptions imageOpenOptions = new ImageOpeningOptions();
          imageOpenOptions.IsLoadOnDemand = true;
          // An empty path means no snap has been taken since BeginStepCore cleared it, so an empty
          // document is cloned instead.
          if (Wizard.LastGeneratedSnapImage != "") {
            try {
              // If opening fails, the exception is logged and imageDocument stays null, so the
              // container below is built with a null document.
              snapImageDocument.Open(Wizard.LastGeneratedSnapImage, imageOpenOptions);
              imageDocument = snapImageDocument.Clone();
            } catch (Exception x) {
              log.ErrorFormat("EasyScanProfileWizardStepChannelConfiguration: ConfigureImageViewControl: exception {0} !", x);
            }

          } else {
            imageDocument = snapImageDocument.Clone();
          }
          // The opened instance is closed whether or not opening succeeded; the view only keeps
          // the clone made before this.
          snapImageDocument.Close();

        }

        UIDocumentWindowTemplate documentTemplate = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["ScanProfileEasyWizard"];

        this.Wizard.DocumentContainer = new DocumentContainer(imageDocument, documentTemplate);

        viewBase = Wizard.DocumentContainer.ViewInfos[typeof(Image2dViewModel)].Viewer;

        // imageview is read again after the new container is assigned, so the contexts registered
        // below go to the newly built view.
        imageview = Wizard.GetImage2dView();
        imageview.OptionsDataContexts.RegisterDataContext("Navigation", Wizard);
        imageview.OptionsDataContexts.RegisterDataContext("Stage", Wizard.StageViewModel);
        viewBase.OptionsVisibilities.RegisterDataContext("Navigation", Visibility.Visible);
        viewBase.OptionsVisibilities.RegisterDataContext("Stage", Visibility.Visible);

      }

    }

    /// <summary>
    /// check channels and update exposure times of focus map channels    
    /// </summary>
    internal bool CheckAndUpdateExposureTimesOfFocusMapChannels() {

      // Each gathering result is ANDed into success, but adaptation still runs when one of them
      // fails, using whatever tuples were collected.
      bool success = true;

      // Activated focus map channels are collected only for maps whose UseRAC flag is false; all
      // scan profile channels, activated or not, are collected only if at least one map needs
      // them. Example: UseRACCoarse true and UseRACFine false collect the fine map and the scan
      // channels, and only FocusMapFine is adapted.
      if (!wizard.WorkScanProfile.UseRACCoarse) {
        success &= GetChannelInformations(ScanExperiments.FocusMap, true);
      }

      if (!wizard.WorkScanProfile.UseRACFine) {
        success &= GetChannelInformations(ScanExperiments.FocusMapFine, true);
      }

      if (!(wizard.WorkScanProfile.UseRACCoarse && wizard.WorkScanProfile.UseRACFine) ) {
        success &= GetChannelInformations(ScanExperiments.ScanTL, false);

        if (!wizard.WorkScanProfile.UseRACCoarse) {
          CheckFocusMapAdjustment(ScanExperiments.FocusMap);
        }

        if (!wizard.WorkScanProfile.UseRACFine) {
          CheckFocusMapAdjustment(ScanExperiments.FocusMapFine);
        }
      }

      return success;

    }

    /// <summary>
    /// gets channel informations      
    /// </summary>
    /// <param name="experimentType">experiment type</param>
    /// <param name="onlyActivatedChannels">true if only activated channels</param>
    /// <returns></returns>
    internal bool GetChannelInformations(ScanExperiments experimentType, bool onlyActivatedChannels) {
      // Returns false, adding nothing, when the experiment, its acquisition block or its
      // multitrack setup is missing.
      HardwareExperiment hardwareExperiment = wizard.WorkScanProfile.GetExperiment(experimentType);
      ObjectiveConfiguration objectiveConfiguration = null;
      if (hardwareExperiment == null) {
        return false;
      }

      // A position of zero or less leaves the objective null, which later makes
      // CheckFocusMapAdjustment log a missing objective and skip that map.
      int position = Wizard.WorkScanProfile.GetSelectedObjectivePosition(experimentType);
      if (position > 0) {
        // get objective configuration from objective database via changeritem and position
        objectiveConfiguration = Wizard.FocusMapViewModel.ObjectiveChanger.GetChangerItemByPosition(position) as ObjectiveConfiguration;   
      }

      var acquisition = hardwareExperiment.ExperimentBlocks[0] as AcquisitionBlock;

      if (acquisition == null) {
        return false;
      }

      // if multitrack setup is available
      var multiTrackSetup = acquisition.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
      if (multiTrackSetup == null) {
        return false;
      }

      // foreach track in multitrack setup      
      foreach (TrackSetup trackSetup in multiTrackSetup.Tracks) {
        // foreach channel in track setup                  
        foreach (ChannelSetup channelSetup in trackSetup.Channels) {
          if (!onlyActivatedChannels || channelSetup.IsActivated) {
            ChannelContrastObject contrastObject = channelSetup.SelectedChannelContrastObject;
            var channelInformationSample = new Tuple<ScanExperiments, ChannelSetup, ChannelContrastObject, ObjectiveConfiguration>(experimentType, channelSetup, contrastObject, objectiveConfiguration);
            channelInformation.Add(channelInformationSample);
          }
        }
      }

      return true;

    }

    /// <summary>
    /// check focus map adjustment    
    /// </summary>
    internal void CheckFocusMapAdjustment(ScanExperiments fmExperimentType) {

      ChannelSetup fmChannelSetup = null;
      ChannelContrastObject fmContrastObject = null;
      ObjectiveConfiguration fmObjectiveConfiguration = null;

      ChannelSetup scanChannelSetup = null;
      ChannelContrastObject scanContrastObject = null;
      ObjectiveConfiguration scanObjectiveConfiguration = null;

      // The first tuple of the focus map type is used, so only the first activated channel of that
      // map is adapted.
      foreach (Tuple<ScanExperiments, ChannelSetup, ChannelContrastObject, ObjectiveConfiguration> channelInfoFM in channelInformation) {
        if (channelInfoFM.Item1 == fmExperimentType) {
          fmChannelSetup = channelInfoFM.Item2;
          fmContrastObject = channelInfoFM.Item3;
          fmObjectiveConfiguration = channelInfoFM.Item4;
          break;
        }
      }

      // if channel setup is found (and contrast object = filter is found)
      if ((fmChannelSetup != null) && (fmContrastObject != null) && (fmObjectiveConfiguration != null)) {

        // want to find same filter in scan profile
        foreach (Tuple<ScanExperiments, ChannelSetup, ChannelContrastObject, ObjectiveConfiguration> channelInfoScan in channelInformation) {
          if (channelInfoScan.Item1 == ScanExperiments.ScanTL) {
            if (channelInfoScan.Item3 != null && channelInfoScan.Item3.Equals(fmContrastObject)) {
              scanChannelSetup = channelInfoScan.Item2;
              scanContrastObject = channelInfoScan.Item3;
              scanObjectiveConfiguration = channelInfoScan.Item4;
              break;
            }
          }
        }

        // if filters are the same in focus map and scan profile
        if ((scanChannelSetup != null) && (scanContrastObject != null) && (scanObjectiveConfiguration != null)) {

          var fmCameraFrameSetup = fmChannelSetup.DataGrabberSetup as CameraFrameSetup;
          var scanCameraFrameSetup = scanChannelSetup.DataGrabberSetup as CameraFrameSetup;          
          double exposureTimeResult = 0;

          // Exact double comparison; only identical magnification and aperture copy the scan
          // exposure unchanged.
          if ((fmObjectiveConfiguration.Magnification == scanObjectiveConfiguration.Magnification) &&
            (fmObjectiveConfiguration.NumericalAperture == scanObjectiveConfiguration.NumericalAperture)) {
            exposureTimeResult = scanCameraFrameSetup.ExposureTime;
          } else {
            // calculate new exposure time  
            exposureTimeResult = CalculateExposureTime(fmObjectiveConfiguration.Magnification, fmObjectiveConfiguration.NumericalAperture,
              scanObjectiveConfiguration.Magnification, scanObjectiveConfiguration.NumericalAperture, scanCameraFrameSetup.ExposureTime);
          }

          // A result of zero, for example from a scan exposure of zero, leaves the focus map
          // exposure as it was.
          if (exposureTimeResult != 0) {
            // consider method adjust 
            if(fmCameraFrameSetup.ExposureAdjust != scanCameraFrameSetup.ExposureAdjust) {
              // Rescales by the ratio of the two ExposureAdjust values: a result of 20 with a scan
              // adjust of 2 and a focus map adjust of 1 gives 10.
              exposureTimeResult = exposureTimeResult / scanCameraFrameSetup.ExposureAdjust * fmCameraFrameSetup.ExposureAdjust;
            }
            // set new exposure time                  
            fmCameraFrameSetup.ExposureTime = exposureTimeResult;
          }
        } else {
          // Lists each scan-side part that was not found and logs it; no exposure time is changed
          // on this path.
          string missingItem = string.Empty;
          if (scanChannelSetup == null) {
            missingItem = "- channel ";
          }
          if (scanContrastObject == null) {
            missingItem += "- filter  ";
          }
          if (scanObjectiveConfiguration == null) {
            missingItem += "- objective ";
          }
          log.WarnFormat("EasyScanProfileWizardStepChannelConfiguration: {0} not found in scan profile for {1} adaption!", missingItem, fmExperimentType);

        }
      } else {
        // Same reporting for the focus map side; without a complete focus map entry, no scan
        // channel is searched.
        string missingItem = string.Empty;
        if (fmChannelSetup == null) {
          missingItem = "- channel ";
        }
        if (fmContrastObject == null) {
          missingItem += "- filter  ";
        }
        if (fmObjectiveConfiguration == null) {
          missingItem += "- objective ";
        }

        log.WarnFormat("EasyScanProfileWizardStepChannelConfiguration: {0} not found in {1} profile!", missingItem, fmExperimentType);

      }

    }

    /// <summary>
    /// calculates new exposure time     
    /// </summary>
    internal double CalculateExposureTime(double MagFM, double NAFM, double MagScan, double NAScan, double exposureScan) {
      
      // Each objective is rated as NA^4 / Mag^2, and the scan exposure is scaled by the scan
      // rating over the focus map rating. Example: scan 20x NA 0.8 gives 0.4096/400 = 0.001024,
      // and focus map 10x NA 0.45 gives 0.04100625/100 = 0.00041006. The ratio is about 2.497, so
      // a 10 ms scan exposure becomes about 24.97 ms.
      double transformationValueScan = Math.Pow(NAScan, 4) / Math.Pow(MagScan, 2);
      double transformationValueFM = Math.Pow(NAFM, 4) / Math.Pow(MagFM, 2);

      double exposureFM = ((transformationValueScan / transformationValueFM) * exposureScan);

      return exposureFM;

    }

    /// <summary>
    /// Rebuilds the view with the live document when live starts, and with the snapped image when a
    /// snap finishes; all other property names are ignored.
    /// </summary>
    private void TransactedExperimentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName.Equals("IsLiveRunning", StringComparison.Ordinal)){
        if (Wizard.TransactedExperimentVM.IsLiveRunning) {
          this.ConfigureImageViewControl(true);
        }
      } else if (e.PropertyName.Equals("IsSnapRunning", StringComparison.Ordinal)){
        if (!Wizard.TransactedExperimentVM.IsSnapRunning) {
          this.ConfigureImageViewControl(false);
        }
      }
    }

  }
  #endregion channel configuration step

}
