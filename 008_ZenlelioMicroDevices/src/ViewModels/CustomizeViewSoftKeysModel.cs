/*
 * Backs the soft-key customization view. On construction it subscribes to microscope
 * initialization changes and sets the enable and visibility flags, at once if the microscope is
 * already initialized. OnOpening rebuilds SourceCollection from the configured menu items, plus
 * generated groups for hardware settings, camera settings and macros whose leaves carry a command
 * name and a file path. AdaptExecutable copies the chosen item's command onto a soft key in the
 * shared SoftKeysManager list, ResetAll resets that list, and OnClosing persists it.
 */
namespace Zenlelio.Micro.Devices.ViewModels {
  using System;
  using System.Collections.ObjectModel;
  using System.Windows;
  using Zenlelio.Micro;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Cameras;
  using Zenlelio.Micro.Devices.Mtb;
  using Zenlelio.Micro.Reflection;
  using Zenlelio.Micro.UI.Configuration;
  using Zenlelio.Micro.Utilities;


  /// <summary> The customize views context model. </summary>
  [DataContextEntry("CustomizeViewSoftKeysModel")]
  public class CustomizeViewSoftKeysModel : BindableObject {

    #region Global members and initialization

    /// <summary> The items source. </summary>
    private ObservableCollection<object> sourceCollection = new ObservableCollection<object>();

    /// <summary> The soft keys manager. </summary>
    private SoftKeysManager softKeysManager = SoftKeysManager.Instance;

    /// <summary> The selected source item. </summary>
    private object selectedSourceItem;

    /// <summary> The localized name of the 'hardware settings' menu item. </summary>
    private static string hardwareSettingName = Localizer.Instance.GetGroupedString("CustomizeSoftKeysControl",
                                                                    "MenuItemHardwareSetting",
                                                                    "HardwareSetting"
                                                                    );

    /// <summary> The localized name of the 'camera settings' menu item. </summary>
    private static string cameraSettingName = Localizer.Instance.GetGroupedString("CustomizeSoftKeysControl",
                                                                    "MenuItemCameraSetting",
                                                                    "CameraSetting"
                                                                    );

    /// <summary> The localized name of the 'macros' menu item. </summary>
    private static string macrosName = Localizer.Instance.GetGroupedString("CustomizeSoftKeysControl",
                                                          "MenuItemMacros",
                                                          "Macros"
                                                          );

    /// <summary> A value indicating whether the soft keys are available or not. </summary>
    private bool areSoftKeysEnabled;

    /// <summary> The visibility of the soft key tab. </summary>
    private Visibility isSoftKeyTabVisible = Visibility.Collapsed;

    /// <summary> Constructor. </summary>
    public CustomizeViewSoftKeysModel() {
      // Listen for MicroscopeInitializationState

      DeviceManager.Instance.MicroscopeInitializationStateChanged +=
          DeviceManager_MicroscopeInitializationStateChanged;

      // Subscribing first and then checking covers both cases. If already initialized, the flags
      // are set now; otherwise they keep their defaults (disabled, collapsed) until the event
      // arrives.
      if (DeviceManager.Instance.IsMicroscopeInitialized) {
        SetHelperProperties(true);
      }
    }
    #endregion

    #region Properties

    /// <summary> CollectionSource for the Combobox. </summary>
    ///
    /// <value> The items source. </value>
    public ObservableCollection<object> SourceCollection {
      // The same collection instance is always returned; FillSourceCollection clears and refills
      // it, so existing bindings see the new items.
      get { return this.sourceCollection; }
    }

    /// <summary> Gets executables. </summary>
    ///
    /// <value> The executables. </value>
    public ReadOnlyCollection<SoftKeyExecutable> Executables {
      // This is the manager's shared read-only list. AdaptExecutable indexes into it and changes
      // its entries' properties in place.
      get { return softKeysManager.Executables; }
    }

    /// <summary> Gets or sets the selected source item. </summary>
    ///
    /// <value> The selected source item. </value>
    public object SelectedSourceItem {
      get {
        return selectedSourceItem;
      }
      set {
        // There is no equality check, so every assignment raises a notification, even for the same
        // item.
        this.selectedSourceItem = value;
        this.OnPropertyChanged("SelectedSourceItem");
      }
    }

    /// <summary> Gets a value indicating whether the are software keys enabled. </summary>
    ///
    /// <value> true if the are soft keys enabled, false if not. </value>
    public bool AreSoftKeysEnabled {
      get { return areSoftKeysEnabled; }
      // Set only by SetHelperProperties.
      private set {
        this.areSoftKeysEnabled = value;
        this.OnPropertyChanged("AreSoftKeysEnabled");
      }
    }

    /// <summary> Gets the visibility of the is software key tab. </summary>
    ///
    /// <value> The is software key tab visibility. </value>
    public Visibility IsSoftKeyTabVisible {
      get { return isSoftKeyTabVisible; }
      // Set only by SetHelperProperties, together with AreSoftKeysEnabled.
      private set {
        this.isSoftKeyTabVisible = value;
        this.OnPropertyChanged("IsSoftKeyTabVisible");
      }
    }
    #endregion

    #region Methods

    /// <summary> Adapt executables. </summary>
    ///
    /// <param name="index"> Zero-based index of the. </param>
    /// <param name="data">  The data. </param>
    public void AdaptExecutable(int index, object data) {

      // An out-of-range index is ignored; for example, with 6 executables both -1 and 6 return
      // with no change.
      if (index < 0 || index >= this.Executables.Count) {
        return;
      }

      SoftKeyExecutable exe = this.Executables[index];
      // Only UIMenuItem data is applied; any other object, or null, leaves the key as it was.
      UIMenuItem menuItem = data as UIMenuItem;
      if (menuItem != null) {
        // Command, parameter and name go onto the shared executable; for generated items the name
        // and parameter are the file's full path. Nothing is stored until OnClosing calls
        // PersistExecutables.
        exe.Command = menuItem.Command;
        exe.CommandParameter = menuItem.CommandParameter;
        exe.Name = menuItem.Key;
      }
    }

    /// <summary> Resets all. </summary>
    public void ResetAll() {
      // This acts on the manager's shared executables, the same list Executables exposes.
      this.softKeysManager.ResetAllExecutables();
    }

    /// <summary>
    /// Called when the owning window is opening.
    /// </summary> 
    public void OnOpening() {
      // The list is rebuilt on every opening, so settings files and scripts saved since the last
      // opening appear.
      this.FillSourceCollection();
    }

    
    /// <summary>
    /// Called when the owning window is closing.
    /// </summary>
    public void OnClosing() {
      // store executables
      this.softKeysManager.PersistExecutables();
    }

    #region Helpers
    /// <summary> Fill source collection. </summary>
    private void FillSourceCollection() {
      // Clearing first keeps repeated openings from duplicating entries. Configured menu items
      // come first, in their order, followed by the generated groups.
      this.sourceCollection.Clear();
      for (int i = 0; i < ConfigurationManager.Instance.UIConfiguration.Menu.Items.Count; i++) {
        this.sourceCollection.Add(ConfigurationManager.Instance.UIConfiguration.Menu.Items[i]);
      }

      // set HardwareSetting Items
      DocumentInfoCollection hardwareSettings =
      ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].FindDataFiles(FindFileModes.None);

      // A group is added only when at least one file exists, so an empty category produces no
      // empty submenu.
      if (hardwareSettings.Count > 0) {
        UIMenuItem hardwareSettingRoot = new UIMenuItem(hardwareSettingName);
        foreach (var doc in hardwareSettings) {
          var mi = new UIMenuItem(doc.FileInfo.FullName);
          mi.Command = ExtendedCommands.ApplyHardwareSettingFromParameter.Name;
          mi.CommandParameter = doc.FileInfo.FullName;
          hardwareSettingRoot.Items.Add(mi);
        }
        this.sourceCollection.Add(hardwareSettingRoot);
      }

      // set Camera Setting Items
      DocumentInfoCollection cameraSettings =
        ApplicationDocumentManager.Instance.Categories["CameraSetting"].FindDataFiles(FindFileModes.None);

      // Camera setting files are grouped the same way under their own localized root, found by the
      // "CameraSetting" category key.
      if (cameraSettings.Count > 0) {
        UIMenuItem cameraSettingRoot = new UIMenuItem(cameraSettingName);
        foreach (var doc in cameraSettings) {
          var mi = new UIMenuItem(doc.FileInfo.FullName);
          mi.Command = ExtendedCommands.ApplyHardwareSettingFromParameter.Name;					
          mi.CommandParameter = doc.FileInfo.FullName;
          cameraSettingRoot.Items.Add(mi);
        }
        this.sourceCollection.Add(cameraSettingRoot);
      }

      // set macros
      if (ApplicationDocumentManager.Instance.Categories[DocumentCategories.Scripts] != null &&
          ZENLicensor.IsLicensedZENlite == false) {
        // Macros are offered only when the Scripts category exists and IsLicensedZENlite is false;
        // each leaf carries the ExecuteScript command with the script's path.
        DocumentInfoCollection scripts =
           ApplicationDocumentManager.Instance.Categories[DocumentCategories.Scripts].FindDataFiles(FindFileModes.None);

        if (scripts.Count > 0) {
          UIMenuItem macroRoot = new UIMenuItem(macrosName);
          foreach (var script in scripts) {
            var scriptCommand = new UIMenuItem(script.FileInfo.FullName);
            scriptCommand.Command = ExtendedCommands.ExecuteScript.Name;
            scriptCommand.CommandParameter = script.FileInfo.FullName;
            macroRoot.Items.Add(scriptCommand);
          }
          this.sourceCollection.Add(macroRoot);
        }
      }
    }

    /// <summary> Device manager microscope initialization state changed. </summary>
    ///
    /// <param name="sender"> Source of the event. </param>
    /// <param name="e">      The Event information to send to registered event handlers. </param>
    private void DeviceManager_MicroscopeInitializationStateChanged(object sender, EventArgs<bool> e) {
      // The event's bool is the new initialization state and is passed straight through, so the
      // flags can change while the view is open.
      SetHelperProperties(e.Data);
    }


    /// <summary> Sets the helper properties. </summary>
    ///
    /// <param name="isMicroscopeInitialized"> true if the microscope is initialized, false if not. </param>
    private void SetHelperProperties(bool isMicroscopeInitialized) {
      // A Pollux stand always ends with keys disabled and the tab collapsed.
      Microscope microscope = Microscope.Instance;

      // set soft keys enable/disable state
      if (isMicroscopeInitialized == false ||
        microscope == null ||
        microscope.IsAlive == false ||
        microscope.Configuration.Stand.HasFlag(StandCharacteristic.Pollux)) {
        // Enabling needs an initialized, non-null, alive, non-Pollux microscope. Visibility below
        // checks only initialization, null and Pollux, so an initialized microscope that is not alive
        // shows the tab with the keys disabled.
        this.AreSoftKeysEnabled = false;
      } else {
        this.AreSoftKeysEnabled = true;
      }

      // set soft key tab visibility
      if (isMicroscopeInitialized == false || microscope == null || microscope.Configuration.Stand.HasFlag(StandCharacteristic.Pollux)) {
        this.IsSoftKeyTabVisible = Visibility.Collapsed;
      } else {
        this.IsSoftKeyTabVisible = Visibility.Visible;
      }
    }
    #endregion
    #endregion
  }
}
