/*
 * Lets the user pick, by name, one hardware setting from the current experiment's settings pool,
 * and exposes that choice through the two-way HardwareSettingName dependency property. The context
 * menu's DataContext comes from the button's Tag, which is this control. Its None, Actual
 * Hardware, Import, Edit, Execute and Export items go through the shared CanExecute and Executed
 * handlers, while the two submenus have their own click handlers. A setting made from live device
 * state, read from a global settings file or imported from a chosen file is always added to the
 * experiment's HardwareSettingsPool before HardwareSettingName is set. Edit, Execute and Export
 * later look the setting up again by that name in the pool. SettingType affects the generated
 * name, the editor title and which parameter groups are activated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Acquisition.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Utilities;
using MessageBox = System.Windows.MessageBox;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for HardwareSettingChoser.xaml
    /// </summary>
    public partial class HardwareSettingChoser : ExtendedUserControl
    {
        /// <summary>
        /// Cache for the hardware-settings document category, filled on first read of
        /// GlobalHardwareSettings. Only the collection object is cached; its files are searched
        /// again on every read.
        /// </summary>
        private HardwareSettingCollection hardwareSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="HardwareSettingChoser"/> class.
        /// </summary>
        public HardwareSettingChoser()
        {
            this.InitializeComponent();
        }

        #region Routed commands

        // init private static commands
        private static RoutedCommand editSettingCommand = new RoutedCommand();
        /// <summary>
        /// These command instances are static, so every HardwareSettingChoser shares them. The
        /// handlers tell the commands apart by reference, not by name.
        /// </summary>
        private static RoutedCommand setToNoneCommand = new RoutedCommand();
        private static RoutedCommand getActualSettingCommand = new RoutedCommand();
        private static RoutedCommand getExistingSettingFromFileCommand = new RoutedCommand();
        private static RoutedCommand executeSettingCommand = new RoutedCommand();
        private static RoutedCommand exportSettingCommand = new RoutedCommand();

        /// <summary>
        /// Gets routed command for preset settings.
        /// </summary>
        public static RoutedCommand EditSettingCommand
        {
            get { return editSettingCommand; }
        }

        /// <summary>
        /// Gets routed command for preset settings.
        /// </summary>
        public static RoutedCommand SetToNoneCommand
        {
            get { return setToNoneCommand; }
        }

        /// <summary>
        /// Gets routed command for preset settings.
        /// </summary>
        public static RoutedCommand GetActualSettingCommand
        {
            get { return getActualSettingCommand; }
        }

        /// <summary>
        /// Gets routed command for preset settings.
        /// </summary>
        public static RoutedCommand GetExistingSettingFromFileCommand
        {
            get { return getExistingSettingFromFileCommand; }
        }

        /// <summary>
        /// Gets routed command for preset settings.
        /// </summary>
        public static RoutedCommand ExecuteSettingCommand
        {
            get { return executeSettingCommand; }
        }

        /// <summary>
        /// Gets routed command for preset settings.
        /// </summary>
        public static RoutedCommand ExportSettingCommand
        {
            get { return exportSettingCommand; }
        }

        #endregion Routed commands

        #region Properties

        /// <summary>
        /// Gets the settings stored within the default folder (ordinary global settings)
        /// </summary>
        public DocumentInfoCollection GlobalHardwareSettings
        {
            get
            {
                // The category is looked up once and cast to HardwareSettingCollection; after that
                // the field holds it for the life of the control.
                if (this.hardwareSettings == null)
                {
                    this.hardwareSettings = (HardwareSettingCollection)ApplicationDocumentManager.Instance.Categories[
                        DocumentCategories.HardwareSettings];
                }
                // FindDataFiles runs on every get, so the Global Settings submenu shows the
                // folder's current files each time its binding is refreshed.
                return ((IDocumentCollection)this.hardwareSettings).FindDataFiles(FindFileModes.EmptyInfo);
            }
        }

        /// <summary>
        /// Gets a value indicating whether enabled should be the settings loaded from a global folder.
        /// </summary>
        public bool IsGlobalHardwareSettingsEnabled
        {
            get
            {
                // Each call to the getter runs a new file search, so this check searches the
                // folder twice; an empty result disables the Global Settings submenu.
                if (this.GlobalHardwareSettings != null && this.GlobalHardwareSettings.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the experiments settings.
        /// </summary>
        public HardwareSettingCollection ExperimentHardwareSettings
        {
            get
            {
                // Always reads through to the experiments category's CurrentItem, so the pool
                // follows whichever experiment is current at the time of the call.
                return ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[
                       DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool;
            }
        }

        /// <summary>
        /// Gets a value indicating whether enabled should be the settings loaded from the experiment.
        /// </summary>
        public bool IsExperimentHardwareSettingsEnabled
        {
            get
            {
                // An empty pool disables the Experiment Settings submenu, so it cannot open with
                // no items.
                if (this.ExperimentHardwareSettings != null && this.ExperimentHardwareSettings.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion Properties

        #region Methods

        #region Events

        private void RoutedCommandCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Starts at false, so any command not matched below stays disabled.
            e.CanExecute = false;

            if (ReferenceEquals(e.Command, EditSettingCommand))
            {
                // Edit needs both a chosen setting name and IsEditingEnabled; the host can turn
                // editing off while Execute and Export stay available.
                if (!string.IsNullOrEmpty(this.HardwareSettingName) && this.IsEditingEnabled)
                {
                    e.CanExecute = true;
                    return;
                }
                e.CanExecute = false;
                return;
            }

            // None, Actual Hardware and Import are always enabled, because they produce a choice
            // rather than act on one.
            if (ReferenceEquals(e.Command, SetToNoneCommand))
            {
                e.CanExecute = true;
                return;
            }

            if (ReferenceEquals(e.Command, GetActualSettingCommand))
            {
                e.CanExecute = true;
                return;
            }

            if (ReferenceEquals(e.Command, GetExistingSettingFromFileCommand))
            {
                e.CanExecute = true;
                return;
            }

            if (ReferenceEquals(e.Command, ExecuteSettingCommand))
            {
                // Execute and Export work on the pool entry named by HardwareSettingName, so an
                // empty name (the None state) disables them.
                if (!string.IsNullOrEmpty(this.HardwareSettingName))
                {
                    e.CanExecute = true;
                    return;
                }

                e.CanExecute = false;
                return;
            }

            if (ReferenceEquals(e.Command, ExportSettingCommand))
            {
                if (!string.IsNullOrEmpty(this.HardwareSettingName))
                {
                    e.CanExecute = true;
                    return;
                }
                e.CanExecute = false;
                return;
            }
        }

        private void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Each branch checks the name again before acting, because Executed can be raised
            // without a preceding CanExecute query.
            if (ReferenceEquals(e.Command, EditSettingCommand))
            {
                if (!string.IsNullOrEmpty(this.HardwareSettingName))
                {
                    this.EditSetting();
                    return;
                }
            }
            else if (ReferenceEquals(e.Command, SetToNoneCommand))
            {
                // None is always enabled, but when the name is already empty, this branch does
                // nothing instead of setting it again.
                if (!string.IsNullOrEmpty(this.HardwareSettingName))
                {
                    this.SetSettingToNone();
                    return;
                }
            }
            else if (ReferenceEquals(e.Command, GetActualSettingCommand))
            {
                this.SetSettingToActualHardware();
                return;
            }
            else if (ReferenceEquals(e.Command, GetExistingSettingFromFileCommand))
            {
                this.GetSettingFromExistingFile();
                return;
            }
            else if (ReferenceEquals(e.Command, ExecuteSettingCommand))
            {
                if (!string.IsNullOrEmpty(this.HardwareSettingName))
                {
                    this.ExecuteSetting();
                    return;
                }
            }
            else if (ReferenceEquals(e.Command, ExportSettingCommand))
            {
                if (!string.IsNullOrEmpty(this.HardwareSettingName))
                {
                    this.ExportSetting();
                    return;
                }
            }
            else
            {
                // Any command that none of the branches matches is passed on to the
                // application-wide command manager.
                ApplicationCommandManager.InvokeRoutedCommand(sender, e);
            }
        }

        #endregion Events

        #region Button changes



        private void EditSetting()
        {
            // Any open single-setting editor is closed first, so only one window named
            // SingleSettingWindow is open at a time.
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                // Matches the Name given at the step below, which is how an earlier editor from
                // this control is recognised.
                if (window.Name.Equals("SingleSettingWindow", StringComparison.Ordinal))
                {
                    window.Close();
                }
            }


            HardwareSetting setting;
            // Looks the setting up in the current experiment's pool by name. When nothing matches,
            // no editor is opened.
            setting = setting = ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool.TryFindItemByName(this.HardwareSettingName);
            if (setting != null)
            {
                SingleSettingEditWindow sseWindow = WindowManager.GetWindow("SingleSettingEditWindow") as SingleSettingEditWindow;
                // Renaming the window here lets the loop above find and close it the next time
                // Edit runs.
                sseWindow.Name = "SingleSettingWindow";
                // The title prefix shows the SettingType; for example, a Before setting named
                // Stage gets the title "Before Setting: Stage".
                if(this.SettingType == HardwareSettingType.Before)
                {
                    sseWindow.Title = "Before Setting: " + setting.Name;
                }
                else if(this.SettingType == HardwareSettingType.After)
                {
                    sseWindow.Title = "After Setting: " + setting.Name;
                }
                else
                {
                    sseWindow.Title = "Setting: " + setting.Name;
                }
                
                // The editor gets the pooled setting object itself, not a copy.
                sseWindow.HardwareSettings.Add(setting);
                sseWindow.Show();
            }
        }

        private void SetSettingToNone()
        {
            // An empty name is the None state: CanExecute then disables Edit, Execute and Export.
            this.HardwareSettingName = string.Empty;
        }

        private void SetSettingToActualHardware()
        {
            // Find the existing default hardware setting
            HardwareSetting setting = ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool.TryFindItemByName(this.HardwareSettingName);
            // When the chosen name already exists in the pool, that setting is refreshed from the
            // live hardware in place, and no new entry is added.
            if (setting != null)
            {
                SettingsEditorViewModel.UpdateWithActualHardware(setting);
            }
            else
            {
                // No, we must create a new one
                setting = new HardwareSetting();

                // Determine a unique name for the new hardware setting
                int serial = 1;
                // The serial starts at one more than the number of pool entries whose names start
                // with ActualHardware, and is raised while that name is taken. For example, with
                // "ActualHardware1 - Before" and
                // "ActualHardware2 - After" already in the pool, serial becomes 3.
                foreach (HardwareSetting hardwareSetting in ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool)
                {
                    // This is an ordinal, case-sensitive prefix test, so a name like
                    // "actualhardware1" is not counted.
                    if (hardwareSetting.Name.StartsWith("ActualHardware", StringComparison.Ordinal))
                    {
                        serial++;
                    }
                }

                while (((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool.TryFindItemByName("ActualHardware" + serial + " - " + SettingType) != null)
                {
                    serial++;
                }

                // SettingType is added to the name as its enum text, giving for example
                // "ActualHardware3 - Before".
                setting.Name = "ActualHardware" + serial + " - " + SettingType;

                // Each live parameter group is copied into the new setting, with its activation
                // flag set first.
                foreach (ParameterCollection collection in DeviceManager.Instance.GetActualParameterGroup())
                {
                    // Event routing is switched on for every group before its activation flag is
                    // changed.
                    collection.IsEventRoutingEnabled = true;
                    // Because && binds tighter than ||, the RL shutter group is activated for
                    // every SettingType. The reflector changer group is activated only for Before
                    // settings, and all other groups are deactivated.
                    if (collection.Id == ComponentIds.RLShutter || collection.Id == ComponentIds.ReflectorChanger && SettingType == HardwareSettingType.Before)
                    {
                        collection.IsActivated = true;
                    }
                    else
                    {
                        collection.IsActivated = false;
                    }
                    // The parameters are applied after IsActivated is set, so the setting picks up
                    // the activation state just chosen.
                    setting.ApplyParameters(collection);
                }

                ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool.Add(setting);

                // Set the hardware setting choser with name from selected hardware setting  (only necessary add)
                this.HardwareSettingName = setting.Name;
            }
        }

        private void GetSettingFromExistingFile()
        {
            // The pool is read once at the start and used for both the duplicate check and the
            // final Add.
            HardwareSettingCollection expSettingCol = ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool;
            HardwareSetting setting = new HardwareSetting();

            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // The dialog opens in the local application data folder, the same root that
            // ExportSetting writes under.
            dlg.InitialDirectory = ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData);
            dlg.Title = "Import Hardware Setting from file";

            // set filters for directory navigation
            CommonFileDialogFilterCollection filter = new CommonFileDialogFilterCollection();
            filter.Add(new CommonFileDialogFilter("ZIS Hardware Setting", "*" + HardwareSetting.Extension));
            // The filter shows only files with the hardware-setting extension.
            dlg.Filter = filter.ToString();

            // selection of existing setting file
            bool? result = dlg.ShowDialog(System.Windows.Application.Current.MainWindow);

            // The branch runs only when the dialog returned true; a cancelled or closed dialog
            // leaves the pool and the name unchanged.
            if (result.GetValueOrDefault() && result.HasValue)
            {
                // Opening the file fills the new setting, including the Name that the next steps
                // adjust.
                setting.Open(dlg.FileName);

                // Normalize name for saving in multiple documents
                string normalizedName = setting.Name.Replace(HardwareSetting.Extension, string.Empty);
                // Every occurrence of the extension is removed from the name, so the pool entry
                // and HardwareSettingName do not carry the file extension.
                setting.Name = normalizedName;

                // Check whether setting already contained in experiments hardware settings pool
                foreach (HardwareSetting existingSetting in expSettingCol)
                {
                    // Names are compared ordinally and case-sensitively. A name that differs only
                    // in case counts as a new entry.
                    if (existingSetting.Name.Equals(setting.Name, StringComparison.Ordinal))
                    {
                        var message = "A Setting with the same name already exists within the experiments SettingsPool!\n" +
                                      "\nReplace the existing setting?";
                        var result2 = ExtendedMessageBox.Show(
                            message,
                            "Warning",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation,
                            MessageBoxResult.No);
                        // Yes removes the old entry, and the loop stops at once so the enumeration
                        // does not go on after the pool has changed.
                        if (result2 == MessageBoxResult.Yes)
                        {
                            expSettingCol.Remove(existingSetting);
                            break;
                        }
                        // No (also the default button) leaves without adding, so the existing
                        // entry and the current choice stay as they were.
                        return;
                    }
                }
                // This runs only when there was no name clash or the user chose to replace the
                // existing entry.
                expSettingCol.Add(setting);

                // Set the hardware setting choser with name from selected hardware setting  (only necessary add)
                this.HardwareSettingName = setting.Name;
            }
        }


        private void GetExistingSettingFromSettingsPool_Click(object sender, RoutedEventArgs e)
        {
            // The click comes from a generated item of the submenu, so OriginalSource is that
            // item. Its DataContext is the pool entry it shows.
            MenuItem mnuItem = e.OriginalSource as MenuItem;
            if (mnuItem == null)
            {
                return;
            }

            // The chosen entry is already in the pool, so only the name needs to be set; nothing
            // is copied or added.
            HardwareSetting hardwareSetting = mnuItem.DataContext as HardwareSetting;
            if (hardwareSetting == null)
            {
                return;
            }

            // Setting the name is enough, because all later actions look the setting up by this
            // name.
            this.HardwareSettingName = hardwareSetting.Name;
        }

        private void GetExistingSettingFromFolder_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mnuItem = e.OriginalSource as MenuItem;
            if (mnuItem == null)
            {
                return;
            }

            // Items in the Global Settings submenu are DocumentInfo objects from FindDataFiles, so
            // the file to open comes from their FileInfo.
            DocumentInfo info = mnuItem.DataContext as DocumentInfo;
            if (info == null)
            {
                return;
            }

            HardwareSetting setting = new HardwareSetting();
            // The global file is loaded into a new HardwareSetting object, so the pool gets its
            // own copy, separate from the file on disk.
            setting.Open(info.FileInfo.FullName);

            // Normalize name for saving in multiple documents
            string normalizedName = setting.Name.Replace(HardwareSetting.Extension, string.Empty);
            setting.Name = normalizedName;

            // Check whether setting already contained in experiments hardware settings pool
            HardwareSettingCollection hardwareSettings = ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool;
            // Walking backwards by index lets RemoveAt(i) run before the break without moving any
            // entry that has not been checked yet.
            for (int i = hardwareSettings.Count - 1; i >= 0; i--)
            {
                if (hardwareSettings[i].Name.Equals(setting.Name, StringComparison.Ordinal))
                {
                    var message = "A Setting with the same name already exists within the experiments SettingsPool!\n" +
                                  "\nReplace the existing setting?";
                    var result2 = ExtendedMessageBox.Show(
                        message,
                        "Warning",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation,
                        MessageBoxResult.No);
                    if (result2 == MessageBoxResult.Yes)
                    {
                        // After Yes, the old entry is removed and the new one is added below under
                        // the same name.
                        hardwareSettings.RemoveAt(i);
                        break;
                    }
                    // No keeps the existing pool entry and the current choice unchanged.
                    return;
                }
            }
            // The new setting goes at the end of the pool, whether it replaced an entry or not.
            hardwareSettings.Add(setting);

            // Set the hardware setting choser with name from selected hardware setting  (only necessary add)
            this.HardwareSettingName = setting.Name;
        }

        /// <summary>
        /// The setting menu button_ preview mouse left button down. At runtime a user can refresh the subMenu of options
        /// like "Experiment settings" and "Global settings", that is by clicking the Button wherein the menu is stored.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void SettingMenuButton_PreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            MenuButton mntSetting = sender as MenuButton;
            if (mntSetting == null)
            {
                return;
            }

            // The context menu is walked by position, and only the two submenus named in the XAML
            // are refreshed.
            for (int i = 0; i < mntSetting.ContextMenu.Items.Count; i++)
            {
                MenuItem mnu = mntSetting.ContextMenu.Items[i] as MenuItem;
                if (mnu != null)
                {
                    if (mnu.Name.Equals("ExperimentSettings") || mnu.Name.Equals("GlobalSettings"))
                    {
                        // These properties raise no change notification, so the bindings are made
                        // to read them again. This refreshes the item lists and enabled states
                        // just before the menu opens.
                        mnu.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
                        mnu.GetBindingExpression(IsEnabledProperty).UpdateTarget();
                    }
                }
            }
        }

        #endregion Button changes

        #region Execution, export

        /// <summary>
        /// Applies the settings.
        /// </summary>
        private void ExecuteSetting()
        {
            // The setting is found again by name in the current experiment's pool; if no entry has
            // that name, nothing is applied.
            HardwareSetting setting = ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool.TryFindItemByName(this.HardwareSettingName);
            if (setting != null)
            {
                setting.ApplyToService();
            }
        }

        /// <summary>
        /// Exports the settings.
        /// </summary>
        private void ExportSetting()
        {
            HardwareSetting setting = ((HardwareExperimentCollection)ApplicationDocumentManager.Instance.Categories[DocumentCategories.Experiments]).CurrentItem.HardwareSettingsPool.TryFindItemByName(this.HardwareSettingName);

            if (setting != null)
            {
                // The first save extension of the hardware-settings category decides the file
                // type. If the category reports no extensions, nothing is exported.
                string[] extensions = ApplicationDocumentManager.Instance.Categories[DocumentCategories.HardwareSettings].GetSaveFileExtensions();

                if (extensions != null && extensions.Length > 0)
                {
                    // The target is the category's subfolder under local application data, named
                    // after the setting.
                    string fileName = System.IO.Path.Combine(ApplicationEnvironment.Instance.GetFolderPath(SpecialFolder.LocalAppData), HardwareSettingCollection.SubFolder, setting.Name);
                    // ChangeExtension replaces anything after the last dot in the name. For
                    // example, a setting named "Scan.v2" is saved as "Scan" plus the first
                    // extension.
                    fileName = System.IO.Path.ChangeExtension(fileName, extensions[0]);
                    // A clone is saved, so SaveAs works on a copy rather than on the entry held in
                    // the pool.
                    HardwareSetting exportSetting = setting.Clone() as HardwareSetting;

                    if (exportSetting != null)
                    {
                        exportSetting.SaveAs(fileName);
                    }
                }
            }
        }

        #endregion Execution, export

        #endregion Methods


        #region Dependency Properties

        /// <summary>
        /// Private static field for the <see cref="HardwareSettingName"/> property.
        /// </summary>
        public static readonly DependencyProperty HardwareSettingNameProperty = DependencyProperty.Register(
            "HardwareSettingName",
            typeof(string),
            typeof(HardwareSettingChoser),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Exposes the dependency property for the name of the current experiment's hardware setting.
        /// </summary>
        public string HardwareSettingName
        {
            // This property holds the chosen setting's name and binds two-way by default, so
            // choices made here flow back to the bound source. Its default, the empty string,
            // means None.
            get { return (string)GetValue(HardwareSettingNameProperty); }
            set { SetValue(HardwareSettingNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Setting Type.  This determines the type of hardware setting
        public static readonly DependencyProperty SettingTypeProperty =
            DependencyProperty.Register("SettingType", typeof(HardwareSettingType), typeof(HardwareSettingChoser), new FrameworkPropertyMetadata(HardwareSettingType.None));

        /// <summary>
        /// Selects the Before, After or plain variant for generated names and editor titles. It
        /// also decides whether the reflector changer group is activated when a setting is built
        /// from live hardware. The default is None.
        /// </summary>
        public HardwareSettingType SettingType
        {
            get { return (HardwareSettingType)GetValue(SettingTypeProperty); }
            set { SetValue(SettingTypeProperty, value); }
        }

        /// <summary>
        /// Private static field for the <see cref="ExecuteVisibility"/> property.
        /// </summary>
        public static readonly DependencyProperty ExecuteVisibilityProperty = DependencyProperty.Register(
            "ExecuteVisibility",
            typeof(Visibility),
            typeof(HardwareSettingChoser),
            new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Gets or sets the visibility of the context menu item for executing the setting.
        /// </summary>
        public Visibility ExecuteVisibility
        {
            // Bound to the Execute menu item's Visibility, so the host can hide Execute without
            // changing whether the command can run.
            get { return (Visibility)GetValue(ExecuteVisibilityProperty); }
            set { SetValue(ExecuteVisibilityProperty, value); }
        }

        /// <summary>
        /// Private static field for the <see cref="IsEditingEnabled"/> property.
        /// </summary>
        public static readonly DependencyProperty IsEditingEnabledProperty = DependencyProperty.Register(
            "IsEditingEnabled",
            typeof(bool),
            typeof(HardwareSettingChoser),
            new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether editing of the setting is enabled.
        /// </summary>
        public bool IsEditingEnabled
        {
            // Checked by CanExecute for Edit only. The default, true, allows editing whenever a
            // setting name is chosen.
            get { return (bool)GetValue(IsEditingEnabledProperty); }
            set { SetValue(IsEditingEnabledProperty, value); }
        }
        #endregion Dependency Properties
    }
}
