/*
 * Edits hardware settings that the caller places in the window's own HardwareSettings collection,
 * with a combo box for choosing the active one by name. Each change to that collection rebuilds
 * the view model's list from it. It then picks the setting whose name equals
 * ActiveHardwareSetting, or else the first one, and writes the chosen name back to
 * ActiveHardwareSetting. The combo box binds to this window's properties rather than to the view
 * model, so PropertyChanged keeps its selection current. It is shown only when there is more than
 * one setting to choose from. Closing disconnects the devices in the light path control.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Controls;
using Zenlelio.Micro.Devices.ViewModels;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for SingleSettingEditWindow.xaml
    /// </summary>
    [Window("SingleSettingEditWindow")]
    public partial class SingleSettingEditWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Member variables

        /// <summary>
        /// Unlike the settings editor window, this view model is built with false and is filled
        /// only from hardwareSettings in the CollectionChanged handler.
        /// </summary>
        SettingsEditorViewModel settingsEditorViewModel; 
        /// <summary>
        /// Created once and never replaced; callers add and remove items through HardwareSettings,
        /// and each change runs HardwareSettings_CollectionChanged.
        /// </summary>
        private HardwareSettingCollection hardwareSettings = new HardwareSettingCollection();
        /// <summary>
        /// Holds the name of the active setting, not the setting itself; the combo box matches it
        /// against each item's Name through SelectedValuePath.
        /// </summary>
        private string activeHardwareSetting = string.Empty;
        /// <summary>
        /// Stays Collapsed until the collection holds at least two settings.
        /// </summary>
        private Visibility controlVisibility = Visibility.Collapsed;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new istance of SingleSettingEditWindow class.
        /// </summary>
        public SingleSettingEditWindow()
        {
            InitializeComponent();

            // Subscribed before the view model exists, which is why the handler checks the view
            // model for null.
            hardwareSettings.CollectionChanged+=new NotifyCollectionChangedEventHandler(HardwareSettings_CollectionChanged);

            settingsEditorViewModel = new SettingsEditorViewModel(false);
            this.DataContext = settingsEditorViewModel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the hardware setting collection
        /// </summary>
        public HardwareSettingCollection HardwareSettings
        {
            get
            {
                return hardwareSettings;
            }
        }

        /// <summary>
        /// Gets or sets the Active hardware setting
        /// </summary>
        public string ActiveHardwareSetting
        {
            get
            {
                return activeHardwareSetting;
            }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                // Choosing in the combo box only changes this string; the view model's active
                // setting is reread from it only on the next collection change.
                activeHardwareSetting = value;
                OnPropertyChanged("ActiveHardwareSetting");
            }
        }

        /// <summary>
        /// Gets or sets a flag that determine wheather the "Active Hardware Settings" combo box should be displayed or not.
        /// </summary>
        public Visibility ControlVisibility
        {
            get
            {
                return controlVisibility;
            }
            set
            {
                 controlVisibility = value;
                 OnPropertyChanged("ControlVisibility");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Backing delegate for PropertyChanged; the explicit accessors just add and remove
        /// handlers here.
        /// </summary>
        private event System.ComponentModel.PropertyChangedEventHandler eventPropertyChanged;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                eventPropertyChanged += value;
            }

            remove
            {
                eventPropertyChanged -= value;
            }
        }

        /// <summary>
        /// This method is used to invoke the PropertyChanged event. 
        /// </summary>
        /// <param name="name"> a string represents the name of changed property. </param>
        public void OnPropertyChanged(string name)
        {
            // Null when nothing has subscribed, such as before the bindings attach.
            if (eventPropertyChanged != null)
            {
                eventPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        
        /// <summary>
        /// Implements the OnClosing method of the base class. This method is invoked when the window is doing to be closed.
        /// </summary>
        /// <param name="e">An instance that contains event data of CancelEventArgs object.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Same device shutdown as the settings editor window, but no setting is saved here.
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
            base.OnClosing(e);
        }

        /// <summary>
        /// This method is used to invoke the routed command defined in this window.
        /// </summary>
        /// <param name="sender"> The sender of the routed event. This should be the caller object of this method.</param>
        /// <param name="e">An instance that contains event data of ExecutedRoutedEventArgs object.</param>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        /// <summary>
        /// This method is used as the CollectionChanged event handler. This method processes the CollectionChanged event.
        /// </summary>
        /// <param name="sender">the sender of the event.</param>
        /// <param name="e">an instance that stores the event data.</param>
        private void HardwareSettings_CollectionChanged(object sender,
          NotifyCollectionChangedEventArgs e)
        {
            // For example, one setting hides the combo box and two show it; an empty collection
            // also hides it.
            if(hardwareSettings.Count > 1)
            {
                ControlVisibility = Visibility.Visible;
            }
            else
            {
                ControlVisibility = Visibility.Collapsed;
            }

            //Load the hardware settings from the HardwareSettingCollection to the SettingsEditorViewModel
            //in order to sync them
            if (settingsEditorViewModel != null)
            {
                // The view model's list is emptied and refilled on every change, whatever kind of
                // change it was, so its contents and order mirror hardwareSettings.
                settingsEditorViewModel.HardwareSettings.Clear();
                settingsEditorViewModel.ActiveHardwareSetting = null;
                foreach (HardwareSetting item in hardwareSettings)
                {
                    settingsEditorViewModel.HardwareSettings.Add(item);
                    // Ordinal, case-sensitive name match. The loop has no break, so if two
                    // settings share the name, the last one stays active.
                    if (item.Name.Equals(activeHardwareSetting, StringComparison.Ordinal))
                    {
                        settingsEditorViewModel.ActiveHardwareSetting = item;
                        // Writes the matched name back, which raises PropertyChanged so the combo
                        // box selection follows.
                        ActiveHardwareSetting = settingsEditorViewModel.ActiveHardwareSetting.Name;
                    }
                }

                // For example, with settings named A and B and ActiveHardwareSetting set to C, A
                // becomes active and ActiveHardwareSetting changes to A. With no settings, the
                // view model keeps a null active setting and the name field is left unchanged.
                if (settingsEditorViewModel.ActiveHardwareSetting == null && hardwareSettings.Count > 0)
                {
                    //There is no hardware setting with active name, choose first one to be the active hardware setting
                    settingsEditorViewModel.ActiveHardwareSetting = settingsEditorViewModel.HardwareSettings.TryFindItemByName(hardwareSettings[0].Name);
                    ActiveHardwareSetting = settingsEditorViewModel.ActiveHardwareSetting.Name;
                }
            }
        }
        #endregion
    }
}
