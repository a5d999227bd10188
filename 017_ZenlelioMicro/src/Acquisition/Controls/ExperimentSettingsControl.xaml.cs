/*
 * Shows the experiment's hardware settings and the users of those settings, and deletes the
 * selected settings after warning about any that are still in use. The height of the users list
 * follows the number of users. For this, the control tracks whichever ExperimentViewModel becomes
 * the list's data context and recomputes the height whenever that model reports a change to
 * HardwareSettingUsers. Deletion asks the experiment factory for a usage summary of each selected
 * setting. It then removes the setting from the bound collection either directly or after the user
 * confirms.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using Microsoft.Scripting.Hosting;
    using Zenlelio.Micro.Controls;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Acquisition.ViewModels;
    using Zenlelio.Micro.Acquisition;
    using Zenlelio.Micro.Services;
    using Zenlelio.Micro.Devices;
    using Zenlelio.Micro.Reflection;
    /// <summary>
    /// This control provides access and modification of the general acquisition settings.
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class ExperimentSettingsControl : ExtendedUserControl
    {
        /// <summary>
        /// Experiment view model.
        /// </summary>
        private ExperimentViewModel experimentViewModel;

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ExperimentSettingsControl"/> class.
        /// </summary>
        public ExperimentSettingsControl()
        {
            this.InitializeComponent();
            // This runs before any data context arrives, so the list starts at the minimum height
            // that zero users give.
            this.SetUsersListViewHeight();
            this.usersList.DataContextChanged += new DependencyPropertyChangedEventHandler(this.UsersList_DataContextChanged);
        }
        #endregion

        #region Handling of active document changed event
        /// <summary>
        /// Handles the hardware setting users data context.
        /// </summary>
        /// <param name="sender">The StatusPropery changed event sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> that indicates users.</param>
        private void UsersList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old model stops a replaced model from still resizing this list.
            ExperimentViewModel oldViewModel = e.OldValue as ExperimentViewModel;
            if (oldViewModel != null)
            {
                oldViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.ExperimentViewModel_PropertyChanged);
            }

            ExperimentViewModel newViewModel = e.NewValue as ExperimentViewModel;
            if (newViewModel != null)
            {
                // Removing the handler before adding it keeps a single subscription when the same
                // model is assigned again.
                newViewModel.PropertyChanged -= new PropertyChangedEventHandler(this.ExperimentViewModel_PropertyChanged);
                newViewModel.PropertyChanged += new PropertyChangedEventHandler(this.ExperimentViewModel_PropertyChanged);
                this.experimentViewModel = newViewModel;
                this.SetUsersListViewHeight();
            }
        }

        /// <summary>
        /// Experiment view model property changed.
        /// </summary>
        /// <param name="sender">On property changed when event sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> that indicates property name.</param>
        private void ExperimentViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name signals that all properties changed, so the user count is
            // re-read in that case too.
            if (e.PropertyName == string.Empty || e.PropertyName == "HardwareSettingUsers")
            {
                this.SetUsersListViewHeight();
            }
        }

        /// <summary>
        /// Set users listview height.
        /// </summary>
        private void SetUsersListViewHeight()
        {
            int count = 0;
            if (this.experimentViewModel != null)
            {
                count = this.experimentViewModel.HardwareSettingUsers.Count;
            }

            // The list is sized for between 4 and 8 rows of 21 units each, plus 4. No users gives
            // 88, 6 users give 130, and 10 users are capped at 172.
            this.usersList.Height = Math.Min(8, Math.Max(4, count)) * 21;
            this.usersList.Height += 4;
        }

        /// <summary>
        /// Handle the delete hardware setting event.
        /// </summary>
        /// <param name="sender">The selected hardware setting.</param>
        /// <param name="e">The event arguments.</param>
        private void DeleteHardwareSetting_Click(object sender, RoutedEventArgs e)
        {
            // Usage is checked against the active experiment; when there is no active hardware
            // experiment, nothing is deleted.
            HardwareExperiment hardwareExperiment = TransactedExperimentViewModel.ActiveExperiment as HardwareExperiment;
            if (hardwareExperiment == null)
            {
                return;
            }

            ObservableCollection<HardwareSetting> hardwareSettings = this.hardwareSettingsListView.ItemsSource as ObservableCollection<HardwareSetting>;
            // The selected settings are copied first, because removing from the bound collection
            // also changes SelectedItems, which must not change while it is being enumerated.
            ObservableCollection<HardwareSetting> temp = new ObservableCollection<HardwareSetting>();

            // Get selected hardware settings
            foreach (HardwareSetting hardwareSetting in this.hardwareSettingsListView.SelectedItems)
            {
                temp.Add(hardwareSetting);
            }

            // Remove hardware settings
            foreach (HardwareSetting hardwareSetting in temp)
            {
                string usageSummary;
                // The returned count is not used. An empty usage summary is what marks a setting
                // as unused and lets it be removed without asking.
                HardwareExperimentFactory.GetHardwareSettingUsageCount(hardwareExperiment, hardwareSetting.Name, out usageSummary);
                if (usageSummary.Length.Equals(0))
                {
                    hardwareSettings.Remove(hardwareSetting);
                }
                else
                {
                    // The warning names the setting by its file name without folder or extension
                    // and lists the usage summary. The dialog defaults to No, so a setting that is
                    // in use is removed only on an explicit Yes.
                    string caption = Localizer.Instance.GetStringFormat("AcquisitionLightPathSettingsControl_HardwareSettingIsUsedWarning", "{0} is currently used by:\n\n{1}\nDelete the hardware setting anyway?", Path.GetFileNameWithoutExtension(hardwareSetting.Name), usageSummary);

                    if (ExtendedMessageBox.Show(caption, Localizer.Instance.GetStringFormat("AcquisitionLightPathSettingsControl_HardwareSettingIsUsedWarningTitle", "Hardware Setting is Used"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        hardwareSettings.Remove(hardwareSetting);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the RequestBringIntoView event of the lightPathControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RequestBringIntoViewEventArgs"/> instance containing the event data.</param>
        private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Required to resolve focus problems when selecting list items. Otherwise the control might receive the focus which should not be the case.
            e.Handled = true;
        }
        #endregion
    }
}
