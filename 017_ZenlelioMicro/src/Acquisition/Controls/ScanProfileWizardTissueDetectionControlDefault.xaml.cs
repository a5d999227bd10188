/*
 * Handles the default tissue-detection step of the scan-profile wizard. When the settings list
 * adds an item, this code raises change notifications for every tissue-detection property of the
 * working scan profile, so bound fields show the new values. When a name is set, it flags the view
 * model as creating a new setting. Reset reloads the selected setting from its file and puts it
 * back into the working profile, then restarts detection if live update is on. The list handlers
 * are attached on Loaded and removed on Unloaded.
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
    /// Interaction logic for wizardtissuedetectioncontroldefault.xaml
    /// </summary>
    public partial class ScanProfileWizardTissueDetectionControlDefault
    {
        public ScanProfileWizardTissueDetectionControlDefault()
            : base()
        {
            this.InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }

        /// <summary>
        /// Each handler attached here is removed in OnUnloaded, so every Loaded/Unloaded pair adds
        /// and then drops one handler per event.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            controlTDSettings.ItemAdded += OnNewTDSettingAdded;
            controlTDSettings.NewNameSet += OnNewNameSet;

            // Refreshes the histogram's value text each time the step is shown.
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
            // Only events from this control's own settings list are acted on. Events from any
            // other sender are ignored and left unhandled.
            if (control != null && control == this.controlTDSettings)
            {
                IScanProfileWizard vm = this.DataContext as IScanProfileWizard;

                // The names are plain strings, so each must match a working-profile property name
                // exactly, or no binding will refresh for it.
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

                // Also notifies the tissue-detection settings object itself, for bindings that
                // read BorderTop from it directly rather than through the profile.
                vm.WorkScanProfile.TissueDetectionSettings.RaisePropertyChanged("BorderTop");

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
            // With no selection, or a selection that has no unsaved changes, the click does
            // nothing.
            if (setting != null && setting.IsModified)
            {
                IScanProfileWizard vm = (this.DataContext as IScanProfileWizard);
                // Reopening from the setting's own file discards the edits. The modified flag is
                // cleared before RefreshItems so the refreshed list shows the setting as
                // unchanged.
                vm.SelectedTDSetting.Open(vm.SelectedTDSetting.FileInfo.FullName);
                vm.SelectedTDSetting.IsModified = false;
                this.controlTDSettings.RefreshItems();
                // Reassigning the setting to the working profile lets controls bound through the
                // profile pick up the restored values.
                vm.WorkScanProfile.TissueDetectionSettings = vm.SelectedTDSetting;

                if (vm.TissueDetectionLiveUpdate)
                {
                    vm.StartTissueDetection("Tissue detection running");
                }
            }
        }

        private void OnKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // On Enter, the text box's Text is written to its bound source at once. A box without
            // a Text binding is still marked handled.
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
