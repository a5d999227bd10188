/*
 * Backs the setup view of one acquisition channel. It wraps a ChannelSetup and forwards most
 * properties either to it or to the setup's CameraFrameSetup, which is cached again whenever the
 * setup or its data grabber setup changes. The camera is found by matching the stored ComponentId
 * against a local list of cameras, and that list is refilled from the shared device pool whenever
 * the pool changes. The found camera's enable flags switch the frame setup's device parameters on
 * or off. An exposure measurement applies a "Before" hardware setting, runs an exposure
 * calculation on a separate Camera object, writes the result back when the matching request
 * completes, and then applies or postpones an "After" setting. Display values are copied from the
 * first channel of a chosen display setting document, and -1 values mark them as absent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
  /// <summary>
  /// ViewModel for setup of a <see cref="ChannelSetup"/>.
  /// </summary>
  public class ChannelViewModel : SetupViewModelBase, IDisposable
  {
    #region Private fields
    /// <summary>
    /// Request id of the running exposure calculation. The completion handler accepts only a result
    /// whose request id equals it, and then resets it to empty.
    /// </summary>
    private string measureExposureTimeRequestId;
    /// <summary>
    /// Together with the two functions below, this is kept so StopMeasureExposureTime can cancel
    /// whichever asynchronous step of the last measurement exists.
    /// </summary>
    private CameraFunction autoExposureFunction;
    private HardwareFunction beforeSettingFunction;
    private HardwareFunction afterSettingFunction;
    /// <summary>
    /// Set by SetImagingDeviceAvailability from the stored ComponentId. While it is set, the view
    /// model listens to its PropertyChanged.
    /// </summary>
    private ImagingDevice selectedImagingDeviceInstance;
    private bool isCameraMeasuring;
    private DisplaySettingDocument selectedDisplaySettingDocument;
    /// <summary>
    /// The data grabber setup cast to CameraFrameSetup. It is null when the grabber is some other
    /// type; then the frame-backed properties read as defaults and ignore writes.
    /// </summary>
    private CameraFrameSetup imagingDeviceFrameSetup;
    private DataGrabberViewModel dataGrabberViewModel;

    /// <summary>
    /// Holds only the Camera instances from the shared pool. This list object is cleared and
    /// refilled, never replaced.
    /// </summary>
    private List<ImagingDevice> allAcquisitionImagingDevices = new List<ImagingDevice>();
    #endregion

    #region Constructor & Destructor
    /// <summary>
    /// Initializes a new instance of the <see cref="ChannelViewModel"/> class.
    /// </summary>
    public ChannelViewModel(TrackViewModel owner)
    {
      OwnerViewModel = owner;

      // Subscribes to pool changes so the camera list follows devices being added or removed.
      // ReleaseListenings and Dispose remove the handler with a new delegate, which matches
      // because delegates with the same target and method compare equal.
      MultiImagingDeviceHelper.Instance.ImagingDevicesPoolChanged += new NotifyCollectionChangedEventHandler(MultiImagingDeviceHelper_ImagingDevicesPoolChanged);
      // The availability check inside returns early while HardwareExperiment or Setup is null, so
      // at this point the call normally only fills the list.
      FillLocalImagingDevices();

      // A fresh setup gets a CameraFrameSetup as its data grabber, so the exposure, gain and
      // device parameter properties have a frame setup to work on.
      if (Setup == null)
      {
        var channelSetup = new ChannelSetup();
        channelSetup.DataGrabberSetup = new CameraFrameSetup();
        Setup = channelSetup;
      }
    }
    #endregion

    #region Properties and Indexers
    /// <summary>
    /// Gets DisplaySettings document collection
    /// </summary>
    /// <value>The DisplaySettings document collection.</value>
    public static DisplaySettingDocumentCollection DisplaySettings
    {
      // Looks up the display setting category by key. The as-cast yields null if that category has
      // another type.
      get { return ApplicationDocumentManager.Instance.Categories["DisplaySetting"] as DisplaySettingDocumentCollection; }
    }

    /// <summary>
    /// Gets or sets the data grabber view model.
    /// </summary>
    /// <value>The data grabber view model.</value>
    public DataGrabberViewModel DataGrabberViewModel
    {
      get { return dataGrabberViewModel; }
      private set
      {
        dataGrabberViewModel = value;
        OnPropertyChanged("DataGrabberViewModel");
      }
    }

    /// <summary>
    /// Gets or sets the current channel setup.
    /// </summary>
    /// <value>The current channel setup.</value>
    public ChannelSetup Setup
    {
      // Hard cast: the base setup must be a ChannelSetup or null.
      get { return (ChannelSetup)base.Setup; }
      set
      {
        base.Setup = value;
        OnPropertyChanged("Setup");
      }
    }

    /// <summary>
    /// Gets or sets the selected channel contrast method.
    /// </summary>
    /// <value>The selected channel contrast method.</value>
    public ChannelContrastObject SelectedChannelContrastObject
    {
      get { return Setup.SelectedChannelContrastObject; }
      set { Setup.SelectedChannelContrastObject = value; }
    }

    /// <summary>
    /// Gets or sets the pseudo color.
    /// </summary>
    /// <value>The color of the pseudo.</value>
    public Color PseudoColor
    {
      get { return Setup.PseudoColor; }
      set { Setup.PseudoColor = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is the selected one.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is selected one; otherwise, <c>false</c>.
    /// </value>
    public bool IsSelected
    {
      get { return Setup.IsSelected; }
      set { Setup.IsSelected = value; }
    }

    public long ChannelSetupId
    {
      get
      {
        return Setup.ChannelSetupId;
      }
    }

    /// <summary>
    /// Gets the list of imaging devices.
    /// </summary>
    /// <value>The imaging devices.</value>
    public List<ImagingDevice> ImagingDevices
    {
      get { return allAcquisitionImagingDevices; }
    }

    /// <summary>
    /// Gets or sets the selected imaging device.
    /// </summary>
    /// <value>The selected imaging device.</value>
    public ComponentId SelectedImagingDevice
    {
      // Null when there is no camera frame setup, and writes are dropped in that case.
      get { return imagingDeviceFrameSetup == null ? null : imagingDeviceFrameSetup.SelectedImagingDevice; }
      set { if (imagingDeviceFrameSetup != null) imagingDeviceFrameSetup.SelectedImagingDevice = value; }
    }

    /// <summary>
    /// Gets or sets the imaging device instance.
    /// </summary>
    /// <value>The imaging device instance.</value>
    public ImagingDevice SelectedImagingDeviceInstance
    {
      get { return selectedImagingDeviceInstance; }
      private set
      {
        // Unsubscribes from the old camera before replacing it, so a camera that is no longer
        // selected stops driving parameter activation.
        if (selectedImagingDeviceInstance != null) selectedImagingDeviceInstance.PropertyChanged -= SelectedImagingDeviceInstance_PropertyChanged;
        selectedImagingDeviceInstance = value;
        if (selectedImagingDeviceInstance != null)
        {
          // Removing before adding keeps exactly one subscription even when the same camera is
          // assigned again.
          selectedImagingDeviceInstance.PropertyChanged -= SelectedImagingDeviceInstance_PropertyChanged;
          selectedImagingDeviceInstance.PropertyChanged += SelectedImagingDeviceInstance_PropertyChanged;
        }

        // An empty name refreshes all four parameter activations. With a null or non-Camera device
        // nothing is changed, so the activations keep their last values.
        SetParameterStatesFromCamera(string.Empty);

        OnPropertyChanged("SelectedImagingDeviceInstance");
      }
    }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is camera measuring.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is camera measuring; otherwise, <c>false</c>.
    /// </value>
    public bool IsCameraMeasuring
    {
      get { return isCameraMeasuring; }
      internal set
      {
        isCameraMeasuring = value;
        OnPropertyChanged("IsCameraMeasuring");
      }
    }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
      get { return Setup.Name; }
      set { Setup.Name = value; }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>The description.</value>
    public string Description
    {
      get { return Setup.Description; }
      set { Setup.Description = value; }
    }

    /// <summary>
    /// Gets or sets the exposure time.
    /// </summary>
    /// <value>The exposure time.</value>
    public double ExposureTime
    {
      // Returns 0 when the data grabber setup is not a CameraFrameSetup.
      get { return imagingDeviceFrameSetup == null ? default(double) : imagingDeviceFrameSetup.ExposureTime; }
      set { if ( imagingDeviceFrameSetup != null) imagingDeviceFrameSetup.ExposureTime = value; }
    }

    public double ExposureAdjust
    {
      get { return imagingDeviceFrameSetup == null ? default(double) : imagingDeviceFrameSetup.ExposureAdjust; }
      set { if (imagingDeviceFrameSetup != null) imagingDeviceFrameSetup.ExposureAdjust = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the exposure time is automatically adjusted.
    /// </summary>
    /// <value><c>true</c> if the exposure time is automatically adjusted; otherwise, <c>false</c>.</value>
    public bool IsAutoExposureChecked
    {
      // False when there is no camera frame setup.
      get { return imagingDeviceFrameSetup != null && imagingDeviceFrameSetup.IsAutoExposureChecked; }
      set { if (imagingDeviceFrameSetup != null) imagingDeviceFrameSetup.IsAutoExposureChecked = value; }
    }

    /// <summary>
    /// Gets or sets the EM gain.
    /// </summary>
    /// <value>The EM gain.</value>
    public double EMGain
    {
      get { return imagingDeviceFrameSetup == null ? default(double) : imagingDeviceFrameSetup.EMGain; }
      set { if (imagingDeviceFrameSetup != null) imagingDeviceFrameSetup.EMGain = value; }
    }

    public bool IsShadingReferenceUsed
    {
      get { return imagingDeviceFrameSetup != null && imagingDeviceFrameSetup.IsShadingReferenceUsed; }
      set { if (imagingDeviceFrameSetup != null) imagingDeviceFrameSetup.IsShadingReferenceUsed = value; }
    }

    /// <summary>
    /// Gets or sets the selected display setting.
    /// </summary>
    /// <value>The selected display setting.</value>
    public DisplaySettingDocument SelectedDisplaySetting
    {
      get { return selectedDisplaySettingDocument; }
      set
      {
        if (value != selectedDisplaySettingDocument)
        {
          selectedDisplaySettingDocument = value;
          OnPropertyChanged("SelectedDisplaySetting");
        }
      }
    }

    /// <summary>
    /// Gets or sets the name of the display original template.
    /// </summary>
    /// <value>The name of the display original template.</value>
    public string DisplayOriginalTemplateName
    {
      get { return Setup.DisplayOriginalTemplateName; }
      set { Setup.DisplayOriginalTemplateName = value; }
    }

    /// <summary>
    /// Gets or sets the display gamma.
    /// </summary>
    /// <value>The display gamma.</value>
    public double DisplayGamma
    {
      get { return Setup.DisplayGamma; }
      set { Setup.DisplayGamma = value; }
    }

    /// <summary>
    /// Gets or sets the display low.
    /// </summary>
    /// <value>The display low.</value>
    public double DisplayLow
    {
      get { return Setup.DisplayLow; }
      set { Setup.DisplayLow = value; }
    }

    /// <summary>
    /// Gets or sets the display high.
    /// </summary>
    /// <value>The display high.</value>
    public double DisplayHigh
    {
      get { return Setup.DisplayHigh; }
      set { Setup.DisplayHigh = value; }
    }
    
    /// <summary>
    /// Gets or sets the lower best Fit.
    /// </summary>
    /// <value>The display low best fit.</value>
    public double DisplayLowerBestFit
    {
      get { return Setup.DisplayLowerBestFit; }
      set { Setup.DisplayLowerBestFit = value; }
    }

    /// <summary>
    /// Gets or sets the upper best Fit.
    /// </summary>
    /// <value>The display upper best fit.</value>
    public double DisplayUpperBestFit
    {
      get { return Setup.DisplayUpperBestFit; }
      set { Setup.DisplayUpperBestFit = value; }
    }
    
    /// <summary>
    /// Gets or sets the display component bit count.
    /// </summary>
    /// <value>The display component bit count.</value>
    public int DisplayComponentBitCount
    {
      get { return Setup.DisplayComponentBitCount; }
      set { Setup.DisplayComponentBitCount = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether display gamma is auto apply enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if [display gamma auto apply enabled]; otherwise, <c>false</c>.
    /// </value>
    public bool DisplayIsAutoApplyEnabled
    {
      get { return Setup.DisplayIsAutoApplyEnabled; }
      set { Setup.DisplayIsAutoApplyEnabled = value; }
    }
    
    /// <summary>
    /// Gets or sets the display gamma auto apply mode.
    /// </summary>
    /// <value>The DisplayAutoApplyMode value.</value>
    public AutoMappingMode DisplayAutoApplyMode
    {
      get { return Setup.DisplayAutoApplyMode; }
      set { Setup.DisplayAutoApplyMode = value; }
    }

    /// <summary>
    /// Gets the UI visibility of display setting related controls.
    /// </summary>
    /// <value>The UI visibility of display setting related controls.</value>
    public Visibility DisplaySettingVisibility
    {
      get
      {
        // Collapsed when there is no setup, or when all five display values fail the >= 0 test, as
        // after EraseDisplaySetting sets them to -1; NaN also fails that test. Example: gamma -1,
        // low -1, high 4095 and both best fits -1 gives Visible, because 4095 passes.
        if (Setup == null || (!(Setup.DisplayGamma >= 0) && !(Setup.DisplayLow >= 0) && !(Setup.DisplayHigh >= 0) && !(Setup.DisplayLowerBestFit >= 0) && !(Setup.DisplayUpperBestFit >= 0)))
          return Visibility.Collapsed;

        return Visibility.Visible;
      }
    }

    /// <summary>
    /// Gets or sets the pixel shift between acquired images along X axis.
    /// </summary>
    /// <value>The PixelShiftX.</value>
    public int PixelShiftX
    {
      get { return Setup.PixelShiftX; }
      set { Setup.PixelShiftX = value; }
    }

    /// <summary>
    /// Gets or sets the pixel shift between acquired images along Y axis.
    /// </summary>
    /// <value>The PixelShiftY.</value>
    public int PixelShiftY
    {
      get { return Setup.PixelShiftY; }
      set { Setup.PixelShiftY = value; }
    }

    public string SlaveOrMasterString
    {
      get { return "Channel"; }
    }

    /// <summary>
    /// Gets or sets the exposure time without setup event raise.
    /// </summary>
    /// <value>The exposure time without setup event raise.</value>
    public double ExposureTimeWithoutSetupEventRaise
    {
      get
      {
        return imagingDeviceFrameSetup == null ? default(double) : imagingDeviceFrameSetup.ExposureTime;
      }

      set
      {
        if (imagingDeviceFrameSetup != null)
        {
          // The exposure value is written while IsPropertyChangeBlocked is set, and the flag is
          // cleared right after. This view model then raises ExposureTime itself so its bindings
          // refresh.
          imagingDeviceFrameSetup.IsPropertyChangeBlocked = true;
          imagingDeviceFrameSetup.ExposureTime = value;
          imagingDeviceFrameSetup.IsPropertyChangeBlocked = false;
          OnPropertyChanged("ExposureTime");
        }
      }
    }

    #endregion

    #region Public interface
    public void ReleaseListenings()
    {
      // Stops listening to the current setup and detaches from the device pool. Dispose detaches
      // from the pool as well.
      StopListening(Setup);
      if (selectedImagingDeviceInstance != null) selectedImagingDeviceInstance.PropertyChanged -= SelectedImagingDeviceInstance_PropertyChanged;

      MultiImagingDeviceHelper.Instance.ImagingDevicesPoolChanged -= new NotifyCollectionChangedEventHandler(MultiImagingDeviceHelper_ImagingDevicesPoolChanged);
    }

    /// <summary>
    /// Measures the exposure time.
    /// </summary>
    public void MeasureExposureTime()
    {
      // Passes false, meaning live is not yet running, so live may be started automatically.
      StartExposureMeasure(false);
    }

    public void StartExposureMeasure(bool isLiveAlreadyStarted)
    {
      bool isMeasured = false;
      // Measuring needs a found camera that reports IsAlive. Otherwise only a warning is logged
      // and IsCameraMeasuring ends up false.
      if (selectedImagingDeviceInstance != null && selectedImagingDeviceInstance.IsAlive)
      {
         // The experiment view model is fetched from the shared namespace dictionary, where it is
         // held as the Data of an ObjectDataProvider.
         var transactedExperimentViewModel = (TransactedExperimentViewModel)((ObjectDataProvider)ObjectNamespaceDictionary.Instance["TransactedExperimentViewModel"]).Data;
        // Live is started only when automatic start is on, the caller has not already started it,
        // and it is not running.
        if (TransactedExperimentViewModel.IsLiveAutomaticallyStarted && !isLiveAlreadyStarted && !transactedExperimentViewModel.IsLiveRunning)
          transactedExperimentViewModel.StartLive();
        isMeasured = true;
        // Cleared first so a function from an earlier measurement is not kept;
        // ExecuteBeforeSetting then stores the new one, which may be null.
        beforeSettingFunction = null;
        // Resynchronizes the camera before its target parameters are read for the "Before" setting
        // and for the measurement.
        selectedImagingDeviceInstance.ResynchronizeInternal();
        ExecuteBeforeSetting(selectedImagingDeviceInstance);
        // Both the Before function and the exposure calculation are started asynchronously, and
        // this method waits for neither.
        ExecuteMeasure();
        // Cleared so StopMeasureExposureTime does not cancel an old After function when no new one
        // is started below.
        afterSettingFunction = null;
        // With automatisms on, the After setting runs now if allowed, or is handed to the
        // experiment view model while live runs. Otherwise no After setting is applied.
        if (TransactedExperimentViewModel.AreAutomatismsEnabled)
        {
          if (TransactedExperimentViewModel.AreAutomaticAfterSettingsAllowed) ExecuteAfterSetting();
          else if (transactedExperimentViewModel.IsLiveRunning)
          {
            TransactedExperimentViewModel.PostponeAfterSetting(HardwareExperiment, GetMyTrackParent());
          }
        }
      }
      else
      {
        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning,
          Localizer.Instance.GetGroupedString("MultiTrackControl", "ChannelCameraNotAvailableForMeasureTitle", "ImagingDevice not Available"),
          Localizer.Instance.GetGroupedString("MultiTrackControl", "ChannelCameraNotAvailableForMeasureMessage", "The camera of the selected channel is not available or alive.\nPlease choose a valid camera for the selected channel.")));
      }

      // True only when a measurement was started; CameraCalculateExposureTime_Completed sets it
      // back to false.
      IsCameraMeasuring = isMeasured;
    }

    /// <summary>Stops the measure exposure time.</summary>
    public void StopMeasureExposureTime()
    {
      // Cancels each function created for the last measurement, in the order they were started.
      if (beforeSettingFunction != null)
        beforeSettingFunction.Cancel();

      if (autoExposureFunction != null)
        autoExposureFunction.Cancel();

      if (afterSettingFunction != null)
        afterSettingFunction.Cancel();
    }

    /// <summary>
    /// Sets the selected display setting.
    /// </summary>
    public void SetDisplaySetting()
    {
      // Nothing happens without a setup or a loaded display setting document.
      if (Setup == null || selectedDisplaySettingDocument == null || selectedDisplaySettingDocument.DisplaySetting == null) return;
      // A document without channels is rejected with a warning. One with several channels is
      // imported from its first channel only, after a warning.
      if (selectedDisplaySettingDocument.DisplaySetting.Channels.Count == 0)
      {
        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetGroupedString("MultiTrackControl", "ChannelDisplaySettingWarningNone",
          "Imported display setting does not contain any channel setting!\nNo import possible!")));
        return;
      }
      if (selectedDisplaySettingDocument.DisplaySetting.Channels.Count > 1)
      {
        LocalEventLog.Instance.Add(new UserInformation(UserInformationType.Warning, Localizer.Instance.GetGroupedString("MultiTrackControl", "ChannelDisplaySettingWarningMoreThanOne",
          "Imported display setting contains more than one channel setting!\nOnly the first channel setting is imported!")));
      }

      // The selected display setting may have been modified since it was loaded, so reload it from its file.
      SelectedDisplaySetting.Open(SelectedDisplaySetting.FileName);
      // The document name without its .czdsp extension becomes the template name. OnSetupChanged
      // later matches that name against ItemName to select the document again.
      DisplayOriginalTemplateName = selectedDisplaySettingDocument.Name.Replace(".czdsp", string.Empty);
      // Each value goes through the forwarding properties into Setup, all taken from channel 0.
      DisplayGamma = selectedDisplaySettingDocument.DisplaySetting.Channels[0].Gamma;
      DisplayLow = selectedDisplaySettingDocument.DisplaySetting.Channels[0].Low;
      DisplayHigh = selectedDisplaySettingDocument.DisplaySetting.Channels[0].High;
      DisplayLowerBestFit = selectedDisplaySettingDocument.DisplaySetting.Channels[0].LowerBestFitThreshold;
      DisplayUpperBestFit = selectedDisplaySettingDocument.DisplaySetting.Channels[0].UpperBestFitThreshold;
      DisplayComponentBitCount = selectedDisplaySettingDocument.DisplaySetting.Channels[0].AcquisitionBitDepth;
      DisplayIsAutoApplyEnabled = selectedDisplaySettingDocument.DisplaySetting.Channels[0].IsAutoApplyEnabled;
      DisplayAutoApplyMode = selectedDisplaySettingDocument.DisplaySetting.Channels[0].AutoApplyMode;
    }

    /// <summary>
    /// Erases the display setting.
    /// </summary>
    public void EraseDisplaySetting()
    {
      if (Setup == null) return;
      // -1 is the "no display setting" marker; DisplaySettingVisibility collapses once gamma, low,
      // high and both best fits are all negative.
      DisplayOriginalTemplateName = string.Empty;
      DisplayGamma = -1;
      DisplayLow = -1;
      DisplayHigh = -1;
      DisplayLowerBestFit = -1;
      DisplayUpperBestFit = -1;
      DisplayComponentBitCount = -1;
      DisplayIsAutoApplyEnabled = false;
      DisplayAutoApplyMode = AutoMappingMode.MinMax;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion

    #region Internal interface

    /// <summary>Gets the device parameters.</summary>
    /// <param name="imagingDevice">The imaging device.</param>
    /// <returns>Parameters of the device.</returns>
    internal ParameterCollection GetDeviceParameters(ImagingDevice imagingDevice)
    {
      // Builds a new collection identified by a clone of the device's ComponentId, so
      // imagingDevice must not be null.
      var deviceParameters = new ParameterCollection();
      deviceParameters.Id = imagingDevice.ComponentId.Clone();

      // The collection stays empty when the data grabber setup is not a CameraFrameSetup.
      var frameSetup = Setup.DataGrabberSetup as CameraFrameSetup;
      if (frameSetup != null)
      {
        foreach (var parameter in frameSetup.DeviceParameters)
        {
          // Deactivated parameters are skipped. SetParameterStatesFromCamera keeps activation in
          // step with the camera's enable flags.
          if (!parameter.IsActivated) continue;
          // EMGain is copied only for a Camera that has EM gain enabled; every other activated
          // parameter is copied.
          if ( parameter.Name != "EMGain" ||
              (parameter.Name == "EMGain" && imagingDevice is Camera && (imagingDevice as Camera).IsEMGainEnabled))
            deviceParameters.Add(parameter.Clone());
        }
      }

      return deviceParameters;
    }

    internal void OnActiveStateChanged(bool isActive)
    {
      // Activating finds the camera again. Deactivating drops it, which also detaches from its
      // PropertyChanged.
      if (isActive)
      {
        SetImagingDeviceAvailability();
      }
      else
      {
        SelectedImagingDeviceInstance = null;
      }
    }

    internal void SetImagingDeviceAvailability()
    {
      // Returns without touching the current instance when anything needed is missing, so a camera
      // found earlier stays selected.
      if (HardwareExperiment == null || Setup == null || ComponentId.IsNullOrEmpty(SelectedImagingDevice)) return;

      ImagingDevice camera = null;
      // Linear search by ComponentId. When no camera in the local list matches, the instance
      // becomes null.
      foreach (var cam in ImagingDevices)
      {
        if (cam.ComponentId == SelectedImagingDevice)
        {
          camera = cam;
          break;
        }
      }
      SelectedImagingDeviceInstance = camera;
    }
    #endregion

    #region Protected Members

    /// <summary>Called when [owner view model changed].</summary>
    protected override void OnOwnerViewModelChanged()
    {
      // HardwareExperiment is taken from the owner only when the owner is a TrackViewModel; any
      // other owner leaves it unchanged.
      var trackOwner = OwnerViewModel as TrackViewModel;
      if (trackOwner != null)
      {
        HardwareExperiment = trackOwner.HardwareExperiment;
      }
    }

    /// <summary>Called when [owner view model property changed].</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void OwnerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Follows the owner's HardwareExperiment when that property changes.
      if (e.PropertyName.Equals("HardwareExperiment", StringComparison.Ordinal))
      {
        var trackOwner = OwnerViewModel as TrackViewModel;
        if (trackOwner != null)
        {
          HardwareExperiment = trackOwner.HardwareExperiment;
        }
      }
    }

    /// <summary>Called when [setup changed].</summary>
    protected override void OnSetupChanged()
    {
      base.OnSetupChanged();
      if (Setup == null) return;

      // Order matters: the frame setup must be cached before SetImagingDeviceAvailability reads
      // SelectedImagingDevice through it.
      SetDataGrabberViewModel();
      SetCameraFrameSetup();
      SetImagingDeviceAvailability();

      IDocumentCollection displaySettings = DisplaySettings;
      // The default is the first file in sorted order. The loop then picks the last file whose
      // ItemName equals the stored template name. Example: files A, B, C with template B select B;
      // with an empty or unknown template, A is selected.
      var displaySettingFiles = displaySettings.FindDataFiles(FindFileModes.SortByFileNameAscending);
      DocumentInfo displaySettingFile = null;
      if (displaySettingFiles.Count > 0)
      {
        displaySettingFile = displaySettingFiles[0];
        foreach (DocumentInfo displaySetting in displaySettingFiles)
        {
          if (DisplayOriginalTemplateName == displaySetting.ItemName)
            displaySettingFile = displaySetting;
        }
      }

      // With no files at all, SelectedDisplaySetting stays unchanged.
      if (displaySettingFile != null)
        SelectedDisplaySetting = DisplaySettings.Open(displaySettingFile.FileInfo.FullName);

      OnPropertyChanged("DisplaySettingVisibility");
    }

    protected override void Setup_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      base.Setup_PropertyChanged(sender, e);
      // A change of SelectedImagingDevice makes the view model find the camera instance again.
      if (e.PropertyName.Equals("SelectedImagingDevice", StringComparison.Ordinal))
      {
        SetImagingDeviceAvailability();
      }
      else if (e.PropertyName.StartsWith("Display", StringComparison.CurrentCulture))
      {
        // Any property change whose name starts with Display can switch the display controls'
        // visibility.
        OnPropertyChanged("DisplaySettingVisibility");
      }
      else if (e.PropertyName == "ExposureTime")
      {
        // Any reported exposure time change unchecks auto exposure. The early return skips the
        // remaining branches.
        IsAutoExposureChecked = false;
        return;
      }
      else if (e.PropertyName == "DataGrabberSetup")
      {
        // A replaced data grabber setup must be cached again before the camera is looked up from
        // it.
        SetDataGrabberViewModel();
        SetCameraFrameSetup();
        SetImagingDeviceAvailability();
      }
    }
    #endregion

    #region Private helpers
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Only the managed path detaches from the pool; the unmanaged path does nothing.
        MultiImagingDeviceHelper.Instance.ImagingDevicesPoolChanged -= new NotifyCollectionChangedEventHandler(MultiImagingDeviceHelper_ImagingDevicesPoolChanged);
        if (selectedImagingDeviceInstance != null) selectedImagingDeviceInstance.PropertyChanged -= SelectedImagingDeviceInstance_PropertyChanged;
      }
    }

    private void SetDataGrabberViewModel()
    {
      // Every failure path clears DataGrabberViewModel, so an old view model does not outlive its
      // setup.
      if (Setup == null || Setup.DataGrabberSetup == null)
      {
        DataGrabberViewModel = null;
        return;
      }

      var trackOwner = OwnerViewModel as TrackViewModel;
      if (trackOwner == null)
      {
        DataGrabberViewModel = null;
        return;
      }

      // The factory follows the owning track's detection mode, so the owner's Setup must not be
      // null.
      var uiFactory = TrackDetectionModeUiFactory.GetFactory(trackOwner.Setup.SelectedDetectionMode);
      var dataGrabberViewModel = uiFactory.CreateDataGrabberViewModel(Setup.DataGrabberSetup);
      if (dataGrabberViewModel == null)
      {
        DataGrabberViewModel = null;
        return;
      }

      DataGrabberViewModel = dataGrabberViewModel;
      DataGrabberViewModel.Setup = Setup.DataGrabberSetup;
    }

    private void SetCameraFrameSetup()
    {
      // Null when the data grabber is not a CameraFrameSetup. Every property raised below reads
      // through this field, so all of them are raised again.
      imagingDeviceFrameSetup = Setup.DataGrabberSetup as CameraFrameSetup;
      OnPropertyChanged("ExposureTime");
      OnPropertyChanged("ExposureAdjust");
      OnPropertyChanged("IsAutoExposureChecked");
      OnPropertyChanged("EMGain");
      OnPropertyChanged("ExposureTimeWithoutSetupEventRaise");
      OnPropertyChanged("SelectedImagingDevice");
      OnPropertyChanged("IsShadingReferenceUsed");
    }

    private void SelectedImagingDeviceInstance_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Passes the changed property name so only the matching parameter activation is updated.
      SetParameterStatesFromCamera(e.PropertyName);
    }

    private void SetParameterStatesFromCamera(string propertyName)
    {
      // Only Camera devices carry the enable flags; for any other device, or null, nothing
      // changes.
      if (selectedImagingDeviceInstance is Camera)
      {
        var camera = (Camera)selectedImagingDeviceInstance;
        // An empty name refreshes all four flags. Otherwise a name that contains the flag name
        // selects that one, matched as a substring.
        if (string.IsNullOrEmpty(propertyName) || propertyName.Contains("IsExposureTimeEnabled"))
        {
          SetParameterActivation("ExposureTime", selectedImagingDeviceInstance != null && camera.IsExposureTimeEnabled);
        }

        if (string.IsNullOrEmpty(propertyName) || propertyName.Contains("IsAdjustEnabled"))
        {
          SetParameterActivation("Adjust", selectedImagingDeviceInstance != null && camera.IsAdjustEnabled);
        }

        if (string.IsNullOrEmpty(propertyName) || propertyName.Contains("IsAutoExposureEnabled"))
        {
          SetParameterActivation("AutoExposure", selectedImagingDeviceInstance != null && camera.IsAutoExposureEnabled);
        }

        if (string.IsNullOrEmpty(propertyName) || propertyName.Contains("IsEMGainEnabled"))
        {
          SetParameterActivation("EMGain", selectedImagingDeviceInstance != null && camera.IsEMGainEnabled);
        }
      }
    }

    private void SetParameterActivation(string parameterName, bool newIsActivated)
    {
      var frameSetup = Setup.DataGrabberSetup as CameraFrameSetup;
      if (frameSetup != null)
      {
        // A missing parameter or a non-camera frame setup is ignored.
        var parameter = frameSetup.DeviceParameters.Find(parameterName);
        if (parameter != null)
        {
          parameter.IsActivated = newIsActivated;
        }
      }
    }

    private void FillLocalImagingDevices()
    {
      allAcquisitionImagingDevices.Clear();
      // Only Camera instances are taken from the pool; other imaging devices are left out.
      foreach (ImagingDevice imagingDevice in MultiImagingDeviceHelper.Instance.ImagingDevicesPool.OfType<Camera>())
      {
        allAcquisitionImagingDevices.Add(imagingDevice);
      }

      // Raised because the list object itself stays the same, and List<T> gives no change
      // notification of its own.
      OnPropertyChanged("ImagingDevices");
      // Drops the selected instance when its camera left the pool, provided the setup, experiment
      // and device id are set.
      SetImagingDeviceAvailability();
    }

    private void MultiImagingDeviceHelper_ImagingDevicesPoolChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      FillLocalImagingDevices();
    }

    private TrackSetup GetMyTrackParent()
    {
      if (HardwareExperiment == null)
        return null;

      // Searches the current block's MultiTrackSetup for the track whose channels contain this
      // setup. Returns null if the block is not an AcquisitionBlock or no track holds the setup.
      var acquisitionBlock = HardwareExperiment.CurrentExperimentBlock as AcquisitionBlock;
      if (acquisitionBlock != null)
      {
        var multiTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
        if (multiTrackSetup != null)
        {
          foreach (var track in multiTrackSetup.Tracks)
          {
            foreach (var channel in track.Channels)
              if (channel == Setup)
                return track;
          }
        }
      }
      return null;
    }

    private HardwareFunction GetHardwareFunction(string executionTime, ImagingDevice camera)
    {
      if (HardwareExperiment == null)
        return null;

      HardwareSetting hardwareSetting = null;
      // With automatisms on, the merged setting for this track and channel at the given execution
      // time is used. Without them, "Before" starts from an empty setting and "After" yields no
      // function.
      if (TransactedExperimentViewModel.AreAutomatismsEnabled)
        hardwareSetting = TransactedExperimentViewModel.GetMergedHardwareSetting(HardwareExperiment, GetMyTrackParent(), Setup, executionTime, false);
      else if (executionTime == "Before")
        hardwareSetting = new HardwareSetting();

      if (hardwareSetting == null)
        return null;

      // For "Before", the camera's target parameters, overlaid with this channel's activated
      // device parameters, are merged into the setting.
      if (executionTime == "Before" && camera != null)
      {
        var group = camera.TargetParameterGroup.Clone();
        group.Merge(GetDeviceParameters(camera));
        hardwareSetting.ParameterCollections.Merge(group);
      }

      // The request name is "ChannelMeasure" plus the execution time, for example
      // ChannelMeasureBefore.
      var request = new ServiceRequest("ChannelMeasure" + executionTime, "ApplyParameterCollectionsSync", hardwareSetting.ParameterCollections);
      return new HardwareFunction(request);
    }

    private void ExecuteBeforeSetting(ImagingDevice camera)
    {
      // Stored even when null, so StopMeasureExposureTime cancels only a function from this run.
      beforeSettingFunction = GetHardwareFunction("Before", camera);
      if (beforeSettingFunction != null)
      {
        beforeSettingFunction.ExecuteAsync();
      }
    }

    private void ExecuteMeasure()
    {
      if (selectedImagingDeviceInstance == null) return;

      if (IsAutoExposureChecked)
        IsAutoExposureChecked = false;

      // Channel parameters are pushed into the selected camera's target group, which is then
      // merged into its actual group, so both groups carry the channel's values.
      selectedImagingDeviceInstance.TargetParameterGroup.Merge(GetDeviceParameters(selectedImagingDeviceInstance));
      selectedImagingDeviceInstance.ActualParameterGroup.Merge(selectedImagingDeviceInstance.TargetParameterGroup);

      // The calculation runs on a separate connected Camera with the same ComponentId, which is
      // given both parameter groups of the selected instance.
      var myCamera = new Camera(selectedImagingDeviceInstance.ComponentId, true);
      myCamera.Connect();
      myCamera.UpdateConfiguration();
      myCamera.ActualParameterGroup.Merge(selectedImagingDeviceInstance.ActualParameterGroup);
      myCamera.TargetParameterGroup.Merge(selectedImagingDeviceInstance.TargetParameterGroup);

      // Removing before adding keeps a single subscription on this camera.
      myCamera.CalculateExposureTimeCompleted -= CameraCalculateExposureTime_Completed;
      myCamera.CalculateExposureTimeCompleted += CameraCalculateExposureTime_Completed;
      autoExposureFunction = myCamera.CalculateExposureTimeFunction();
      autoExposureFunction.DependentFunction = null;
      // Remembered so the completion handler can tell this calculation from any other.
      measureExposureTimeRequestId = autoExposureFunction.SnapServiceRequest.RequestId;
      autoExposureFunction.ExecuteAsync();
    }

    private void ExecuteAfterSetting()
    {
      // No camera is passed, so only the merged After setting is applied.
      afterSettingFunction = GetHardwareFunction("After", null);
      if (afterSettingFunction != null)
      {
        afterSettingFunction.ExecuteAsync();
      }
    }

    /// <summary>Called when [camera calculate exposure time completed].</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="FunctionCompletedEventArgs"/> instance containing the event data.</param>
    private void CameraCalculateExposureTime_Completed(object sender, FunctionCompletedEventArgs e)
    {
      var measureFunction = e.Function as CameraFunction;
      // Completions for other requests are ignored.
      if (measureFunction != null && measureFunction.SnapServiceRequest.RequestId == measureExposureTimeRequestId)
      {
        var camera = sender as Camera;
        // The handler is detached once the matching result arrives.
        camera.CalculateExposureTimeCompleted -= CameraCalculateExposureTime_Completed;
        // Goes through ExposureTime, so the result is written into the current frame setup.
        ExposureTime = camera.ExposureTime;
        IsCameraMeasuring = false;
        measureExposureTimeRequestId = string.Empty;
      }
    }
    #endregion
  }
}
