/*
 * Aligns the slave camera of a synchronized dual camera to its master and stores the result with
 * the calibration manager. InitializeCore readies the wizard core and checks for a synchronized
 * camera pair. In channel context it runs the track's "Before" hardware settings, then clears the
 * camera's dual-calibration flag, starts live, builds the document container and adds the two
 * steps. The steps hand back either TransformableItems or a DisparityMap, and that choice decides
 * what SaveCurrentCalibrationData writes on finish. The core's PropertyChanged switches the shown
 * image between the live and snapped image, and closing stops live, runs the "After" settings and
 * resets the core.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using System.Windows;
using Zenlelio.Micro.Acquisition.Controls;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Cameras.Primitives;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras.ViewModels;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using Zenlelio.Micro.UI.Configuration;


namespace Zenlelio.Micro.Acquisition.Wizards
{
  /// <summary>
  /// Uses the same key as the UI document template looked up in InitializeDocumentContainer.
  /// </summary>
  [WizardAttribute("DualCameraCalibration")]
  public class DualCameraCalibrationWizard : WizardBase
  {
    /// <summary>
    /// Default text handed to the localizer together with the wizard's resource key.
    /// </summary>
    private const String WizardDisplayName = "DualCamera Calibration Wizard";
    private BackgroundWorker backgroundWorker = new BackgroundWorker();

    private DocumentContainer documentContainer;

    /// <summary>
    /// Displacement result from a calibration step; a non-null value selects the RegionRigid save
    /// path.
    /// </summary>
    private ImageDocument disparityMap;
    private TransformableItemsCollection transformableItems;
    /// <summary>
    /// Keeps its default until DisparityMap or TransformableItems gets a non-null value, so the
    /// last such assignment decides what is saved; assigning null to either leaves the earlier
    /// choice in place.
    /// </summary>
    private DualCameraCalibrationFunction calibrationFunction;

    private CameraViewModel cameraViewModel;

    private DualCameraCalibrationWizardCore wizardCore;
    private DualCameraFirstCalibrationStep firstStep;
    private DualCameraFunctionCalibrationStep functionCalibrationStep;

    /// <summary>
    /// Initializes a new instance of the DualCameraCalibrationWizard class.
    /// </summary>
    public DualCameraCalibrationWizard()
      : base(typeof(DualCameraCalibrationMainControl),
             Localizer.Instance.GetString("Wizards_DualCameraCalibration", WizardDisplayName))
    {
      // Created here so WizardCore and Camera never read a null core; the core is only initialized
      // later in InitializeCore.
      this.wizardCore = new DualCameraCalibrationWizardCore();
    }

    /// <summary>
    /// InitializeCore attaches its event handlers to whichever instance is held when it runs.
    /// </summary>
    public DualCameraCalibrationWizardCore WizardCore
    {
      get
      {
        return this.wizardCore;
      }
      set
      {
        this.wizardCore = value;
      }
    }

    /// <summary>
    /// Raises change notification so bound views pick up the container built in
    /// InitializeDocumentContainer.
    /// </summary>
    public DocumentContainer DocumentContainer
    {
      get { return this.documentContainer; }
      private set
      {
        this.documentContainer = value;
        this.OnPropertyChanged("DocumentContainer");
      }
    }

    /// <summary>
    /// For example, a step that sets TransformableItems and then DisparityMap, both non-null, ends
    /// with RegionRigid selected.
    /// </summary>
    public ImageDocument DisparityMap
    {
      get { return this.disparityMap; }
      set
      {
        this.disparityMap = value;
        if (this.disparityMap != null)
        {
          calibrationFunction = DualCameraCalibrationFunction.RegionRigid;
        }
      }
    }

    public TransformableItemsCollection TransformableItems
    {
      get { return this.transformableItems; }
      set
      {
        this.transformableItems = value;
        if (this.transformableItems != null)
        {
          calibrationFunction = DualCameraCalibrationFunction.Rigid;
        }
      }
    }

    /// <summary>
    /// InitializeCore cancels the wizard when this is null, so later members that dereference it
    /// rely on that check having passed.
    /// </summary>
    public Camera Camera
    {
      get
      {
        return this.wizardCore.Camera;
      }
    }

    /// <summary>
    /// Created on first read and bound to whatever camera the core holds at that moment; assigning
    /// a value replaces it and raises change notification.
    /// </summary>
    public CameraViewModel CameraViewModel
    {
      get
      {
        if (this.cameraViewModel == null)
        {
          this.cameraViewModel = new CameraViewModel();
          this.cameraViewModel.Device = this.wizardCore.Camera;
        }

        return this.cameraViewModel;
      }

      set
      {
        this.cameraViewModel = value;
        this.OnPropertyChanged("CameraViewModel");
      }
    }

    /// <summary>
    /// Finds the viewer registered for ImageDualLiveViewModel in the container's view infos. The
    /// as-cast yields null for a viewer of another type. Yields null while DocumentContainer is unset.
    /// </summary>
    internal ImageDualLiveViewModel ImageDualLiveViewModel
    {
      get
      {
        if (this.DocumentContainer == null)
        {
          return null;
        }

        return this.DocumentContainer.ViewInfos[typeof(ImageDualLiveViewModel)].Viewer as ImageDualLiveViewModel;
      }
    }

    /// <summary>
    /// The calibrated flag is always written, but Data is only replaced when a different document
    /// is passed, so passing the current image just updates the flag. Without a viewer nothing is set.
    /// </summary>
    internal void SetImage(ImageDocument image, bool isCalibrated)
    {
      if (this.ImageDualLiveViewModel == null)
      {
        return;
      }

      this.ImageDualLiveViewModel.IsCalibrated = isCalibrated;
      if (this.ImageDualLiveViewModel.Data != image)
      {
        this.ImageDualLiveViewModel.Data = image;
      }
    }

    /// <summary>
    /// Writes a master and slave calibration pair according to calibrationFunction. The master
    /// entry carries only its component id and current property list, and the slave entry carries
    /// the mapping. Once the slave entry is added, the camera's dual-calibration flag is set and
    /// applied. Missing data for the chosen function is only logged, and Elastic writes nothing.
    /// </summary>
    internal void SaveCurrentCalibrationData()
    {
      switch (this.calibrationFunction)
      {
        case DualCameraCalibrationFunction.None:
          {
            LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
              Localizer.Instance.GetString("DualCameraCalibrationWizard_CalibrationFunction", "CalibrationFunction not found.")));
            break;
          }
        case DualCameraCalibrationFunction.RegionRigid:
          {
            if (this.disparityMap != null)
            {
              // Master entry is added before the slave one and holds no mapping data.
              DualCameraCalibration masterCalibrationPrim = new DualCameraCalibration(this.Camera.ComponentId.Id, this.Camera.Configuration.UniqueName);
              masterCalibrationPrim.RefreshComponentIdAndPropertyListFromCurrent(false);
              CalibrationManager.Instance.AddCalibration(masterCalibrationPrim, true);

              // TransformableItemsCollection would be Null, but AddCalibraion(prim) would not clone it because it is done only for not IInterchangeableCalibrationBase
              DualCameraCalibration calibrationPrim = new DualCameraCalibration(this.Camera.SlaveCamera.ComponentId.Id, this.Camera.SlaveCamera.Configuration.UniqueName);
              try
              {
                // Builds a one-subblock document that holds only the displacement field.
                ImageDocument calibrationImage = new ImageDocument();
                // For RegionRigid function, the dispartiy field must be in position matrix only (no channel / timepoint dimension support here)
                ImageSubBlock displacementField = new ImageSubBlock();
                // Copies data and dimensions from subblock index 1, so the disparity map must hold
                // at least two subblocks.
                displacementField.InitializeFrom(this.disparityMap.SubBlocks[1], ImageSubBlockInitializeModes.Pixels | ImageSubBlockInitializeModes.Bounds);

                // Collapses the channel range to one channel at index 0, whatever channel the
                // source subblock covered, to give the position-only form.
                displacementField.Bounds.StartC = 0;
                displacementField.Bounds.SizeC = 1;

                calibrationImage.SubBlocks.Add(displacementField);
                // Updates the document bounds from the single added subblock.
                calibrationImage.RecalculateBounds();

                calibrationPrim.CalibrationImage = calibrationImage;
                calibrationPrim.RefreshComponentIdAndPropertyListFromCurrent(false);
                CalibrationManager.Instance.AddCalibration(calibrationPrim, true);
                // The flag is set only after the slave calibration is registered, and Apply pushes
                // it to the camera.
                this.Camera.IsDualCameraCalibration = true;
                this.Camera.Apply();
              }
              finally
              {
                if (calibrationPrim != null)
                {
                  ((IDisposable)calibrationPrim).Dispose();
                }
              }
            }
            else
            {
              LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
                Localizer.Instance.GetString("DualCameraCalibrationWizard_DisparityMap", "DisparityMap not found.")));
            }
            break;
          }
        case DualCameraCalibrationFunction.Rigid:
          {
            if (this.TransformableItems != null)
            {
              DualCameraCalibration masterCalibrationPrim = new DualCameraCalibration(this.Camera.ComponentId.Id, this.Camera.Configuration.UniqueName);
              masterCalibrationPrim.RefreshComponentIdAndPropertyListFromCurrent(false);
              CalibrationManager.Instance.AddCalibration(masterCalibrationPrim, true);

              // TransformableItemsCollection would be Null, but AddCalibraion(prim) would not clone it because it is done only for not IInterchangeableCalibrationBase
              DualCameraCalibration calibrationPrim = new DualCameraCalibration(this.Camera.SlaveCamera.ComponentId.Id, this.Camera.SlaveCamera.Configuration.UniqueName);
              try
              {
                // Only entry [0, 1] is copied, under key "0"; other entries of the collection are
                // not saved.
                TransformableItemsCollection collection = new TransformableItemsCollection();
                collection.AppendRegistration(
                  "0",
                  this.transformableItems[0, 1].Matrix,
                  this.transformableItems[0, 1].RegistrationInfo.Translation,
                  this.transformableItems[0, 1].RegistrationInfo.Rotation,
                  this.transformableItems[0, 1].RegistrationInfo.Scaling,
                  this.transformableItems[0, 1].RegistrationInfo.Rmse);

                // currently only rigid mapping functions for DualChannelCalibrationWizard is supported. Therefore only first transformableItem is used.
                calibrationPrim.TransformableItemsCollection = collection;
                calibrationPrim.RefreshComponentIdAndPropertyListFromCurrent(false);
                CalibrationManager.Instance.AddCalibration(calibrationPrim, true);
                this.Camera.IsDualCameraCalibration = true;
                this.Camera.Apply();
              }
              finally
              {
                if (calibrationPrim != null)
                {
                  ((IDisposable)calibrationPrim).Dispose();
                }
              }
            }
            else
            {
              LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Error,
                Localizer.Instance.GetString("DualCameraCalibrationWizard_TransformableItems", "TransformableItems not found.")));
            }
            break;
          }
        // No calibration is written for this function.
        case DualCameraCalibrationFunction.Elastic:
          break;
      }
    }

    /// <summary>
    /// Only an ArgumentNullException from core initialization becomes a cancel result, after the
    /// core is reset; any other exception propagates to the caller.
    /// </summary>
    protected override InitializeWizardResult InitializeCore()
    {
      // initialize the wizard core to get camera/microscopeStage/workingDirectory
      try
      {
        this.wizardCore.Initialize();
      }
      catch (ArgumentNullException ex)
      {
        this.wizardCore.Reset();
        return new InitializeWizardResult(WizardCallerHint.Cancel, "The wizard core could not be initialized: " + ex.Message);
      }

      // Removing before adding keeps exactly one subscription when the wizard is initialized again
      // on the same core.
      this.wizardCore.ProgressChanged -= new EventHandler<ProgressChangedEventArgs>(WizardCore_ProgressChanged);
      this.wizardCore.ProgressChanged += new EventHandler<ProgressChangedEventArgs>(WizardCore_ProgressChanged);

      // Cancels unless there is a camera with a synchronized slave camera; the message depends on
      // whether the core works in a channel context.
      if (this.Camera == null || this.Camera.slaveCamera == null || !this.Camera.IsSynchronized)
      {
        this.wizardCore.Reset();
        if (this.wizardCore.IsWorkingInChannelContext)
          return new InitializeWizardResult(WizardCallerHint.Cancel, Localizer.Instance.GetString("DualCameraWizardCore_NoSynchronizedDualCameraChannelContext", "No track with synchronized dual camera selected! Please ensure that a dual channel track is selected and that the channel cameras are correctly set."));
        else
          return new InitializeWizardResult(WizardCallerHint.Cancel, Localizer.Instance.GetString("DualCameraWizardCore_NoSynchronizedDualCamera", "No synchronized dual camera found"));
      }

      // add a "before" function queue to the wizardCore experiment handler
      if (this.wizardCore.IsWorkingInChannelContext && this.wizardCore.AcquisitionTrack != null && this.wizardCore.ActiveExperiment != null)
      {
        // Merges the experiment's "Before" hardware settings for the acquisition track and starts
        // them without waiting for completion.
        HardwareFunction HWF = TransactedExperimentViewModel.GetMergedHardwareSettingFunction(this.wizardCore.ActiveExperiment, this.wizardCore.AcquisitionTrack, null, "Before");
        HWF.ExecuteAsync();
      }
      
      // set all cameras back to normal again
      this.Camera.IsDualCameraCalibration = false;
      // Pushes the cleared flag to the device before live is started below.
      this.Camera.Apply();

      this.wizardCore.PropertyChanged -= new PropertyChangedEventHandler(WizardCore_PropertyChanged);
      this.wizardCore.PropertyChanged += new PropertyChangedEventHandler(WizardCore_PropertyChanged);
      // start dual camera live
      this.Camera.StartLive();

      // Runs after StartLive because the container is built from the camera's live document; if
      // that document is null, only an error is logged and DocumentContainer stays unset.
      this.InitializeDocumentContainer();

      this.InitializeWizardSteps();

      return new InitializeWizardResult();
    }

    /// <summary>
    /// Saves first, then asks whether to calibrate again. Yes moves back to the first step and
    /// returns true. Cancel, No and any other answer return false.
    /// </summary>
    protected override FinishWizardResult FinishWizardCore()
    {
      this.SaveCurrentCalibrationData();
      MessageBoxResult result = ExtendedMessageBox.Show("Do you want to repeat the calibration for another camera setting (ROI/Binning)?", ApplicationInfo.Instance.Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.None);
      switch (result)
      {
        case MessageBoxResult.None:
          break;
        case MessageBoxResult.OK:
          break;
        case MessageBoxResult.Cancel:
          return new FinishWizardResult(false);
        case MessageBoxResult.Yes:
          // Sends the wizard back to the alignment step so another ROI or binning setting can be
          // calibrated.
          this.TryMoveToWizardStep(this.firstStep);
          return new FinishWizardResult(true);
        case MessageBoxResult.No:
          return new FinishWizardResult(false);
        default:
          break;
      }
      return new FinishWizardResult(false);
    }

    /// <summary>
    /// Runs base close handling first, then stops live, runs the "After" settings, resets the core,
    /// detaches its PropertyChanged handler and disposes the viewer.
    /// </summary>
    protected override void OnWizardClosing(WizardCloseOptions closeOptions)
    {
      base.OnWizardClosing(closeOptions);

      // stop camera live
      this.Camera.StopLive();

      // execute "after" function queue of wizardCore experiment handler
      if (this.wizardCore.IsWorkingInChannelContext && this.wizardCore.AcquisitionTrack != null && this.wizardCore.ActiveExperiment != null)
      {
        // Mirrors the "Before" call in InitializeCore under the same condition.
        HardwareFunction HWF = TransactedExperimentViewModel.GetMergedHardwareSettingFunction(this.wizardCore.ActiveExperiment, this.wizardCore.AcquisitionTrack, null, "After");
        HWF.ExecuteAsync();
      }

      // Unload the wizard core.
      if (this.wizardCore != null)
      {
        this.WizardCore.Reset();
        // Only PropertyChanged is detached here; InitializeCore removes and re-adds
        // ProgressChanged itself.
        this.wizardCore.PropertyChanged -= new PropertyChangedEventHandler(WizardCore_PropertyChanged);
      }

      // dispose the view model of the document container that is integrated into view
      ImageDualLiveViewModel oldViewModel = this.ImageDualLiveViewModel;
      if (oldViewModel != null)
      {
        oldViewModel.Dispose();
        oldViewModel = null;
      }
    }

    /// <summary>
    /// This method initializes the document container with the live 
    /// document provided by the camera.
    /// </summary>
    private void InitializeDocumentContainer()
    {
      ImageDocument liveImageDocument = this.Camera.LiveImageDocument;
      if (liveImageDocument != null)
      {
        // The template is looked up by the "DualCameraCalibration" key, so that entry must exist
        // in the UI configuration.
        UIDocumentWindowTemplate calibrationControl = ConfigurationManager.Instance.UIConfiguration.DocumentWindowTemplates["DualCameraCalibration"];
        this.DocumentContainer = new DocumentContainer(liveImageDocument, calibrationControl);
      }
      else
      {
        LocalEventLog.Instance.Add(
          new UserInformation(UserInformationType.Error,
          Localizer.Instance.GetString("DualCameraCalibrationWizard_LiveDocumentNotFound", "LiveDocument not found")));
      }
    }

    /// <summary>
    /// Points the existing viewer back at the live document instead of building a new container, so
    /// the view stays bound. Logs an error when either the viewer or the live document is missing.
    /// </summary>
    private void ReInitializeDocumentContainer()
    {
      LiveImageDocument document = this.Camera.LiveImageDocument;
      if (this.ImageDualLiveViewModel != null && document != null)
      {
        this.ImageDualLiveViewModel.Data = document;
      }
      else
      {
        LocalEventLog.Instance.Add(
          new UserInformation(UserInformationType.Error,
          Localizer.Instance.GetString("DualCameraCalibrationWizard_ReInitializeDocumentContainer", "ReInitialize documentContainer failed")));
      }
    }

    /// <summary>
    /// Builds both steps, each given this wizard and its control type. An ArgumentException from
    /// either constructor returns false before any step is added, so both steps are added or
    /// neither is.
    /// </summary>
    private bool InitializeWizardSteps()
    {
      try
      {
        this.firstStep =
          new DualCameraFirstCalibrationStep(
            this,
            typeof(DualCameraFirstCalibrationStepControl),
            Localizer.Instance.GetString("DualCameraCalibrationWizard_Step1Title", "Camera Channel Alignment"));

        this.functionCalibrationStep =
          new DualCameraFunctionCalibrationStep(
            this,
            typeof(DualCameraFunctionCalibrationControl),
            Localizer.Instance.GetString("DualCameraCalibrationWizard_Step2Title", "Calibration"));
      }
      catch (ArgumentException)
      {
        return false;
      }

      // The order of AddStep calls sets the step order: channel alignment first, then function
      // calibration.
      this.AddStep(this.firstStep);
      this.AddStep(this.functionCalibrationStep);

      this.firstStep.IsEnabled = true;
      this.functionCalibrationStep.IsEnabled = true;

      return true;
    }

    /// <summary>
    /// Only UseSnapImage changes are handled. Turning it off restores the live document when a
    /// viewer exists. Turning it on shows SnapImage marked as uncalibrated, and nothing changes
    /// while no snap image exists.
    /// </summary>
    private void WizardCore_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("UseSnapImage", StringComparison.Ordinal))
      {
        if (!this.wizardCore.UseSnapImage && this.ImageDualLiveViewModel != null)
        {
          this.ReInitializeDocumentContainer();
          return;
        }
        if (this.WizardCore.UseSnapImage && this.WizardCore.SnapImage != null)
        {
          SetImage(this.WizardCore.SnapImage, false);
          return;
        }
      }
    }

    private void WizardCore_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      if (e != null)
      {
        // Uses invariant culture; for example, 42 gives "Process: 42%".
        this.ShowProgress(String.Format(CultureInfo.InvariantCulture, "Process: {0}%", e.ProgressPercentage));
      }
    }


  }


}
