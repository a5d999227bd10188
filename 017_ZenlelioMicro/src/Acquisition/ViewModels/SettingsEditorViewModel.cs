/*
 * Acts as the view model behind the hardware-settings editor and ties the document manager's
 * current hardware setting to the device layer. The constructor picks the starting setting: it
 * keeps an existing current item, otherwise it tries the file remembered in the initialization
 * settings, then the first readable file in the system folders, and finally a newly created and
 * saved default. It also follows the microscope's initialization state through the device manager,
 * and while initialized it relays configuration changes as MicroscopeConfiguration notifications.
 * Applying and reading settings does nothing until the microscope is initialized and an active
 * setting exists. When constructed with setCurrentItem true, it stores the active setting's file
 * name as the application closes, and that name is what the next start tries first.
 */
namespace Zenlelio.Micro.Acquisition.ViewModels
{
  #region Using

  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Resources;
  using System.Windows;

  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Devices;
  using Zenlelio.Micro.Document;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.Resources;

  #endregion Using

  /// <summary>
  /// View model for the Settings editor.
  /// </summary>
  [DataContextEntry("SettingsEditorViewModel")]
  public class SettingsEditorViewModel : ViewModelBase
  {
    #region members

    /// <summary>
    /// Hardware setting collection attribute.
    /// </summary>
    private HardwareSettingCollection hardwareSettings = new HardwareSettingCollection();

    #region Initialization flag
    
    /// <summary>
    /// Initialization state.
    /// </summary>
    bool isInitialized;

    #endregion Initialization flag

    #region Current hardware setting attributes.

    /// <summary>
    /// Active hardware setting. Hardware setting currently selected in the GUI.
    /// </summary>
    HardwareSetting activeHardwareSetting;

    #endregion Current hardware setting attributes.
    #endregion members

    #region construction and final class

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsEditorViewModel"/> class.
    /// </summary>
    public SettingsEditorViewModel()
      : this(true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsEditorViewModel"/> class.
    /// </summary>
    /// <param name="setCurrentItem">If set to false, the current hardware setting in application document manager shall not be defined here.</param>
    public SettingsEditorViewModel(bool setCurrentItem)
    {
      //  If called it the but in the status bar, the current item in application doc mgr.
      // is set, else not.
      if (setCurrentItem)
      {
        // Only instances created with setCurrentItem true save the active setting on close; with
        // false, no closing handler is attached and LoadHardwareSetting changes nothing either.
        ApplicationContext.Current.OnClosing += Application_OnClosing;
      }

      //  Load hardware setting of application document manager.
      this.LoadHardwareSetting (setCurrentItem);

      // Hook until manager initialize microscope.
      DeviceManager.Instance.MicroscopeInitializationStateChanged += this.DeviceManager_MicroscopeInitializationStateChanged;

      // The state event fires only on later changes, so an already initialized microscope has to
      // be handled here. If the event also reports true later, Initialize runs twice, which its
      // remove-then-add subscription tolerates.
      if (DeviceManager.Instance.IsMicroscopeInitialized)
      {
        this.Initialize ();
      }
    }

    #endregion construction and final class

    /// <summary>
    /// Gets the current microscope configuration XML
    /// </summary>
    public string MicroscopeConfiguration
    {
      get
      {
        // Yields null when either singleton is missing, so bindings receive null instead of an
        // exception.
        if (DeviceManager.Instance == null || Microscope.Instance == null)
        {
          return null;
        }

        return DeviceManager.Instance.GetMergedConfigurationXml();
      }
    }

    /// <summary>
    /// Gets a value indicating whether the microscope object is initialized.
    /// </summary>
    public bool IsInitialized
    {
      get { return this.isInitialized; }
    }

    /// <summary>
    /// Gets or sets the collection of all selected hardware settings.
    /// </summary>
    public HardwareSettingCollection HardwareSettings
    {
      get { return this.hardwareSettings; }
      // Replacing the collection raises no PropertyChanged, so a bound view does not see a newly
      // assigned collection.
      internal set { this.hardwareSettings = value; }
    }

    /// <summary>
    /// Gets or sets the current selected hardware setting.
    /// </summary>
    public HardwareSetting ActiveHardwareSetting
    {
      get
      {
        return this.activeHardwareSetting;
      }

      set
      {
        this.activeHardwareSetting = value;
        // Change notification is raised on every assignment, even when the same setting is
        // assigned again.
        this.OnPropertyChanged("ActiveHardwareSetting");
      }
    }

    #region hardware methods.

    /// <summary>
    /// Method to update a given hardware setting.
    /// </summary>
    ///
    /// <param name="hardwareSetting">HardwareSetting to update.</param>
    public static void UpdateWithActualHardware(HardwareSetting hardwareSetting)
    {
      if (hardwareSetting == null)
      {
        return;
      }

      // Create a list of all existing connections
      var devices = new List<LightPathDevice>();
      // Works on a copy of Connections, so the Disconnect and Connect calls below do not run while
      // that collection is being enumerated.
      foreach (LightPathDevice conn in hardwareSetting.Connections)
      {
        devices.Add(conn);
      }

      // Register all device of selected hardware at microscope device mgr.
      // Ensures that device manager delivers information of actual device properties.
      foreach (var device in devices)
      {
        device.Disconnect();
        // Connecting a device to the device manager lets it resynchronize from the real hardware.
        // Afterwards it is reconnected to the setting it came from, so each device ends up
        // attached to hardwareSetting again.
        device.Connect(DeviceManager.Instance);
        device.ResynchronizeActualParameters();
        device.ResynchronizeInternal();

        // reconnect devices
        device.Disconnect();
        device.Connect(hardwareSetting);
      }

      // get actual parameter group
      var actualParameterCollections = DeviceManager.Instance.GetActualParameterGroup();
      // With no actual parameter group, the setting keeps its devices reconnected but its
      // parameter collections are left unchanged.
      if (actualParameterCollections == null)
      {
        return;
      }

      // Iterates backwards so that RemoveAt does not shift entries not yet visited. For example,
      // with three collections where only index 1 is unknown to the hardware, removing it leaves
      // index 0 still valid for the next step.
      for (var i = hardwareSetting.ParameterCollections.Count - 1; i >= 0; i--)
      {
        var found = actualParameterCollections.Find(hardwareSetting.ParameterCollections[i].Id);
        if (found == null)
        {
          hardwareSetting.ParameterCollections.RemoveAt(i);
        }
      }

      // Collections that exist on the hardware but not in the setting are skipped, so this only
      // refreshes collections the setting already has and never adds new ones.
      foreach (var originParameterCollection in actualParameterCollections)
      {
        var targetParameterCollection = hardwareSetting.ParameterCollections.Find(originParameterCollection.Id);
        if (targetParameterCollection != null)
        {
          // take over activation state of target parameters
          foreach (var originParameter in originParameterCollection)
          {
            var targetParameter = targetParameterCollection.Find(originParameter.Name);
            if (targetParameter != null)
            {
              // The hardware's current values are applied, but each parameter's activation flag is
              // copied from the stored setting first. That way the user's choice of which
              // parameters are active survives the refresh.
              originParameter.IsActivated = targetParameter.IsActivated;
            }
          }

          hardwareSetting.ApplyParameters(originParameterCollection);
        }
      }
    }

    /// <summary>
    /// Assign an entire hardware setting to the microscope services.
    /// </summary>
    public void ApplyHardwareSetting()
    {
      // Does nothing until the microscope is initialized and an active setting exists; the same
      // guard protects GetHardwareSetting.
      if (!this.isInitialized || this.activeHardwareSetting == null)
      {
        return;
      }

      this.activeHardwareSetting.ApplyToService();
    }

    /// <summary>
    /// Determine the current state of the microscope services and assign to
    /// active hardware setting.
    /// </summary>
    public void GetHardwareSetting()
    {
      if (!this.isInitialized || this.activeHardwareSetting == null)
      {
        return;
      }

      // Reads the live device state into the active setting in place, so the change is visible
      // wherever that setting object is referenced.
      SettingsEditorViewModel.UpdateWithActualHardware(this.activeHardwareSetting);
    }
    #endregion hardware methods.

    /// <summary>
    /// Save the current hardware setting.
    /// </summary>
    internal void SaveCurrentHardwareSetting()
    {
      // Stays null when no setting is active, so a null value is stored. On the next start
      // File.Exists fails for it and the fallback search runs.
      string fileName = null;

      HardwareSetting currentHardware = this.activeHardwareSetting;
      if (currentHardware != null)
      {
        fileName = currentHardware.FileName;
      }

      // Stored under the same section and key that LoadHardwareSetting reads on the next start.
      InitializationSettings.Instance.SetValue("DocumentManager", "ActiveHardwareSetting", fileName);
    }

    /// <summary>
    /// Event handler for changed microscope initialization state.
    /// </summary>
    private void DeviceManager_MicroscopeInitializationStateChanged(object sender, Zenlelio.Micro.EventArgs<bool> e)
    {
      // A true value means the microscope became initialized; false tears the subscription down
      // again.
      if (e.Data)
      {
        this.Initialize();
      }
      else
      {
        this.Uninitialize();
      }
    }

    /// <summary>
    /// Register microscope property change event.
    /// </summary>
    private void Initialize()
    {
      // The flag is set before the notifications go out, so bound views read the new state when
      // they re-query IsInitialized and MicroscopeConfiguration.
      this.isInitialized = true;
      this.OnPropertyChanged("MicroscopeConfiguration");
      this.OnPropertyChanged("IsInitialized");

      if (Microscope.Instance != null)
      {
        // Removing before adding keeps a single subscription when Initialize is called from both
        // the constructor and the state event.
        Microscope.Instance.PropertyChanged -= Microscope_PropertyChanged;
        Microscope.Instance.PropertyChanged += Microscope_PropertyChanged;
      }
    }

    /// <summary>
    /// Unregister microscope property change event.
    /// </summary>
    private void Uninitialize()
    {
      // Clears the flag used by the apply and read guards, so ApplyHardwareSetting and
      // GetHardwareSetting do nothing while the microscope is uninitialized.
      this.isInitialized = false;
      this.OnPropertyChanged("MicroscopeConfiguration");
      this.OnPropertyChanged("IsInitialized");

      if (Microscope.Instance != null)
      {
        Microscope.Instance.PropertyChanged -= Microscope_PropertyChanged;
      }
    }

    #region private member

    #region Event handler.

    /// <summary>
    /// Microscope configuration changed event.
    /// </summary>
    private void Microscope_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only changes to the Configuration property are forwarded; all other microscope properties
      // are ignored here.
      if (e.PropertyName == "Configuration")
      {
        this.OnPropertyChanged("MicroscopeConfiguration");
      }
    }

    /// <summary>
    /// Close event handler. Saves current hardware setting.
    /// </summary>
    private void Application_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // The CancelEventArgs are not used, so closing is never cancelled from here.
      this.SaveCurrentHardwareSetting();
    }

    #endregion Event handler.

    #region private methods.

    /// <summary>
    /// Determine the current hardware setting.
    /// </summary>
    /// <param name="setCurrentItem">If called by shutter icon of status bar, this shall be false, else true.</param>
    private void LoadHardwareSetting(bool setCurrentItem)
    {
      // An existing current item, for example one set when an experiment was opened, is left as it
      // is and no file is read.
      if (ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem == null)
      {
        // initialize hardware settings only if not done before;
        // e.g. may be done by program opening an experiment before opening Settings Editor
        if (setCurrentItem)
        {
          // An empty default makes File.Exists return false when the key is missing, which leads
          // straight to the folder search.
          string activeHardwareSetting =
            InitializationSettings.Instance.GetValue("DocumentManager", "ActiveHardwareSetting", string.Empty);

          HardwareSetting hardwareSetting = null;
          if (File.Exists(activeHardwareSetting))
          {
            HardwareSetting currentHardwareSetting = new HardwareSetting();
            try
            {
              // file exists but may not be a valid hardware setting; try to open it as a hardware setting
              currentHardwareSetting.Open(activeHardwareSetting);
            }
            catch (System.Xml.XmlException e)
            {
              // could not open it as hardware setting; ignore it and use default hardware setting
              Zenlelio.Micro.Diagnostics.LocalEventLog.Instance.Add(
                new Zenlelio.Micro.Diagnostics.UserInformation(Diagnostics.UserInformationType.Error,
                  "The hardware setting " + activeHardwareSetting + " is invalid and contains structural errors.\n" +
                  "The hardware setting could not be reloaded.\n\nError Message:\n" + e.Message));
              // Only XmlException is handled; any other exception from Open leaves this method and
              // also the constructor.
              currentHardwareSetting = null;
            }

            if (currentHardwareSetting != null)
            {
              hardwareSetting = currentHardwareSetting;
            }
          }

          if (hardwareSetting == null)
          {
            var hardwareSettingCollection = new HardwareSettingCollection();
            // The first file that opens without an XmlException wins, in the order FindDataFiles
            // returns them; broken files are skipped and the search moves on.
            var hardwareSettingDocuments = hardwareSettingCollection.FindDataFiles(FindFileModes.InSystemFolders);
            foreach (var hardwareSettingDocumentInfo in hardwareSettingDocuments)
            {
              var currentHardwareSetting = new HardwareSetting();
              try
              {
                currentHardwareSetting.Open(hardwareSettingDocumentInfo.FileInfo.FullName);
              }
              catch (System.Xml.XmlException)
              {
                currentHardwareSetting = null;
                continue;
              }

              if (currentHardwareSetting != null)
              {
                hardwareSetting = currentHardwareSetting;
                break;
              }
            }
          }

          if (hardwareSetting == null)
          {
            // no hardware setting exists; create a hardware setting
            var newHardwareSetting =
              ((HardwareSettingCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings])
                .CreateNewItem();
            if (newHardwareSetting != null)
            {
              string[] saveExtensions =
                ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings]
                  .GetSaveFileExtensions();
              if (saveExtensions != null && saveExtensions.Length > 0)
              {
                // Builds the file path UserHardware folder, then SubFolder, then
                // "HardwareSetting1", and then gives it the first save extension. For example, an
                // extension ".ext" gives HardwareSetting1.ext.
                string fileName = Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.UserHardware),
                  HardwareSettingCollection.SubFolder, "HardwareSetting1");
                fileName = Path.ChangeExtension(fileName, saveExtensions[0]);
                // If the file cannot be saved, hardwareSetting stays null and no current item is
                // set. The same happens when CreateNewItem returns null or no save extensions
                // exist.
                if (newHardwareSetting.CanSaveAs(fileName))
                {
                  newHardwareSetting.SaveAs(fileName);
                  hardwareSetting = newHardwareSetting;
                }
              }
            }
          }

          // Whichever source succeeded, the setting is added to the category and made its current
          // item, which is what later calls to LoadHardwareSetting check first.
          if (hardwareSetting != null)
          {
            ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].Add(hardwareSetting);
            ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].CurrentItem =
              hardwareSetting;
          }
        }
      }
    }

    #endregion private methods.
    #endregion private member
  }
}
