/*
 * Builds a hardware-settings editor over the application's shared hardware setting collection, and
 * decides which setting starts out active. The constructor first looks for the setting named in
 * the initialization settings. If none matches, it opens that file and adds it to the shared
 * collection; failing that, it takes the first item. Only then does the view model become the data
 * context. Closing disconnects every device shown in the light path control and saves the current
 * setting before the base close logic runs. All command bindings in the markup go through one
 * handler that passes the command on to the application command manager.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for SettingsEditorWindow.xaml
    /// </summary>
    [Window("SettingsEditorWindow")]
    public partial class SettingsEditorWindow : System.Windows.Window
    {
        #region Member Variables

        /// <summary>
        /// View model shared by the constructor and OnClosing; it is the data context for the whole
        /// window.
        /// </summary>
        SettingsEditorViewModel settingsEditorViewModel;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Constructor
        /// </summary>
        public SettingsEditorWindow()
        {
            InitializeComponent();

            // The view model receives the document manager's hardware setting category, and the
            // cast throws an InvalidCastException if that category holds any other collection
            // type.
            settingsEditorViewModel = new SettingsEditorViewModel(true);
                settingsEditorViewModel.HardwareSettings =
                    (HardwareSettingCollection)ApplicationDocumentManager.Instance.Categories
                    [DocumentCategories.HardwareSettings];

            // With an empty collection no setting is chosen and the stored file is never opened.
            if (settingsEditorViewModel.HardwareSettings.Count > 0)
            {
                // Cleared so the null tests below show whether the name lookup found a match.
                settingsEditorViewModel.ActiveHardwareSetting = null;

                // The stored value is compared with each setting's FileName and also passed to
                // File.Exists and Open, so it is treated as a file path.
                string hardwareSettingName = InitializationSettings.Instance.GetValue("DocumentManager",
                        "ActiveHardwareSetting", string.Empty);

                // The first setting whose FileName equals the stored path exactly, using a
                // case-sensitive comparison, wins.
                foreach (HardwareSetting hardwareSetting in settingsEditorViewModel.HardwareSettings)
                {
                    if (hardwareSetting.FileName == hardwareSettingName)
                    {
                        settingsEditorViewModel.ActiveHardwareSetting = hardwareSetting;
                        break;
                    }
                }

                //If we cannot find the active hardware setting, we load it from file into the collection and active it
                if (settingsEditorViewModel.ActiveHardwareSetting == null && System.IO.File.Exists(hardwareSettingName))
                {
                    // The file is opened, added to the shared category and made its current item,
                    // so other users of the document manager see it as well.
                    HardwareSetting activeHardwareSetting = new HardwareSetting();
                    activeHardwareSetting.Open(hardwareSettingName);
                    ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings].Add(activeHardwareSetting);
                    ApplicationDocumentManager.Instance.Categories[Zenlelio.Micro.Application.DocumentCategories.HardwareSettings].CurrentItem = activeHardwareSetting;
                    settingsEditorViewModel.ActiveHardwareSetting = activeHardwareSetting;
                }
                // Reached when no FileName matched and no file could be loaded, for example a
                // stale path in the settings; the first setting then becomes active.
                if (settingsEditorViewModel.ActiveHardwareSetting == null)
                {
                    settingsEditorViewModel.ActiveHardwareSetting = settingsEditorViewModel.HardwareSettings[0];
                }
            }
            // Set last, so the bindings first see the setting already chosen above.
            this.DataContext = settingsEditorViewModel;
        }

        /// <summary>
        /// Implements the OnClosing method of the base class. This method is invoked when the window is doing to be closed.
        /// </summary>
        /// <param name="e">An instance that contains event data of CancelEventArgs object.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Devices are disconnected before the setting is saved and before base.OnClosing
            // raises the Closing event.
            if (lightPathControl != null && lightPathControl.ViewModels != null)
            {
                foreach (DeviceViewModelBase vm in lightPathControl.ViewModels)
                {
                    if (vm.Device != null)
                    {
                        vm.Device.Disconnect();
                    }
                }
            }

            if (settingsEditorViewModel != null)
            {
                settingsEditorViewModel.SaveCurrentHardwareSetting();
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// This method is used to invoke the routed command defined in this window.
        /// </summary>
        /// <param name="sender"> The sender of the routed event. This should be the caller object of this method.</param>
        /// <param name="e">An instance that contains event data of ExecutedRoutedEventArgs object.</param>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Every command binding in the markup uses this handler; the window itself handles no
            // command.
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        #endregion
    }
}
