/*
 * Handles the marker variant of the tissue-detection step. When an item is added to the settings
 * list, it raises change notifications on the working scan profile for each tissue-detection
 * property so bound fields reread them. Setting a name sets the view model's NewTDSettingCreation
 * flag. Reset reverts the selected setting to its saved file and reassigns it to the profile,
 * without starting detection. The list events are subscribed on Loaded and unsubscribed on
 * Unloaded, and Enter in a text box commits its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Acquisition.Wizards;
using CyriTix.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for wizardtissuedetectioncontrolmarker.xaml
    /// </summary>
    public partial class ScanProfileWizardTissueDetectionControlMarker
    {
        public ScanProfileWizardTissueDetectionControlMarker()
            : base()
        {
            this.InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnUnloaded ties the list handlers to the time the
        /// control is in the visual tree.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            controlTDSettings.ItemAdded += OnNewTDSettingAdded;
            controlTDSettings.NewNameSet += OnNewNameSet;

            // Updates the histogram display's value text when the step appears.
            histogramDisplayControl.UpdateValuesText();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            controlTDSettings.ItemAdded -= OnNewTDSettingAdded;
            controlTDSettings.NewNameSet -= OnNewNameSet;
        }

        private void OnNewTDSettingAdded(object sender, RoutedEventArgs e)
        {
            DataCategoryControl control = sender as DataCategoryControl;
            // The sender must be this control's own settings list. Anything else is skipped and
            // the event is not marked handled.
            if (control != null && control == this.controlTDSettings)
            {
                IScanProfileWizard vm = this.DataContext as IScanProfileWizard;

                // Each string must name a working-profile property exactly. A name that matches
                // nothing raises a notification no binding reacts to.
                vm.WorkScanProfile.RaisePropertyChanged("MinGreyLevelGlass");
                vm.WorkScanProfile.RaisePropertyChanged("Version");
                vm.WorkScanProfile.RaisePropertyChanged("MaxGreyLevelBlack");
                vm.WorkScanProfile.RaisePropertyChanged("MaxGreyLevelGlass");
                vm.WorkScanProfile.RaisePropertyChanged("BorderRight");
                vm.WorkScanProfile.RaisePropertyChanged("BorderTop");
                vm.WorkScanProfile.RaisePropertyChanged("BorderLeft");
                vm.WorkScanProfile.RaisePropertyChanged("BorderBottom");
                vm.WorkScanProfile.RaisePropertyChanged("MaxElongation");
                vm.WorkScanProfile.RaisePropertyChanged("MinRegionSize");
                vm.WorkScanProfile.RaisePropertyChanged("OverThePeakFactor");
                vm.WorkScanProfile.RaisePropertyChanged("AirBorderDilate");

                vm.WorkScanProfile.RaisePropertyChanged("TissueRegionDilation");
                vm.WorkScanProfile.RaisePropertyChanged("HighLevelSample");
                vm.WorkScanProfile.RaisePropertyChanged("AutomaticHighLevelSample");
                vm.WorkScanProfile.RaisePropertyChanged("SpecimenHighValue");

                // Marking the event handled stops it from reaching further handlers once the
                // profile has been notified.
                e.Handled = true;
            }
        }

        private void OnNewNameSet(object sender, RoutedEventArgs e)
        {
            DataCategoryControl control = sender as DataCategoryControl;
            if (control != null && control == this.controlTDSettings)
            {
                IScanProfileWizard vm = this.DataContext as IScanProfileWizard;
                vm.NewTDSettingCreation = true;
            }
        }

        private void OnResetClick(object sender, RoutedEventArgs e)
        {
            PreScanSetting setting = this.controlTDSettings.SelectedItem as PreScanSetting;
            // Reset applies only to a selected PreScanSetting that is marked modified. Otherwise
            // nothing changes.
            if (setting != null && setting.IsModified)
            {
                IScanProfileWizard vm = (this.DataContext as IScanProfileWizard);
                // Reloads the setting from its file, dropping unsaved edits. The flag is cleared
                // before the list refresh so the list no longer shows it as modified.
                vm.SelectedTDSetting.Open(vm.SelectedTDSetting.FileInfo.FullName);
                vm.SelectedTDSetting.IsModified = false;
                this.controlTDSettings.RefreshItems();
                // Assigning it back to the working profile makes profile bindings show the
                // reverted values.
                vm.WorkScanProfile.TissueDetectionSettings = vm.SelectedTDSetting;
            }
        }

        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter pushes the text to the binding source immediately instead of waiting for the
            // binding's normal update. The key is consumed even when the box has no Text binding.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    System.Windows.Data.BindingExpression be = textBox.GetBindingExpression(TextBox.TextProperty);
                    if (be != null)
                    {
                        be.UpdateSource();
                    }
                    e.Handled = true;
                }
            }
        }
    }
}
