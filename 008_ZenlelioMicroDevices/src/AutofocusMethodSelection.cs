/*
 * Keeps the user's autofocus preferences in one lazily created shared instance: the primary
 * method, and whether hardware autofocus should be backed up by software autofocus. Both values
 * are read from the initialization settings when the instance is built. They are written back only
 * when the application begins to exit, so changes made during a session are persisted once, at
 * shutdown. The static GetAutofocusStrategyMode combines these preferences with the caller's allow
 * flags to pick one strategy mode.
 */
using System;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Devices
{
    /// <summary>
    /// Central class to access the user setting.
    /// </summary>
    public class AutofocusMethodSelection : BindableBase
    {
        /// <summary>
        /// Holds the singleton instance
        /// </summary>
        private static readonly Lazy<AutofocusMethodSelection> LazyInstance = new Lazy<AutofocusMethodSelection>(() => new AutofocusMethodSelection());
        /// <summary>
        /// Starts at the enum's default value, which also serves as the fallback when no stored
        /// setting exists.
        /// </summary>
        private AutofocusPrimaryMethod primaryMethod;
        /// <summary>
        /// Starts at false, which also serves as the fallback when no stored setting exists.
        /// </summary>
        private bool isHardwareSupportedBySoftwareAutofocus;

        /// <summary>
        /// Prevents a default instance of the <see cref="AutofocusMethodSelection"/> class from being created.
        /// </summary>
        private AutofocusMethodSelection()
        {
            // Settings are loaded before the exit handler is attached, so the values saved at exit
            // are always the loaded ones or values set later.
            this.LoadInitializationSettings();
            ApplicationContext.Current.BeginExit += this.Application_BeginExit;
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static AutofocusMethodSelection Instance
        {
            // Lazy<T> with its default mode builds the instance only once, even when several
            // threads ask for it first at the same time.
            get { return AutofocusMethodSelection.LazyInstance.Value; }
        }

        /// <summary>
        /// Gets or sets the primary autofocus method.
        /// </summary>
        public AutofocusPrimaryMethod PrimaryMethod
        {
            get
            {
                return this.primaryMethod;
            }

            set
            {
                // PropertyChanged is raised only on a real change; assigning the same value again
                // notifies no one.
                if (this.primaryMethod != value)
                {
                    this.primaryMethod = value;
                    base.OnPropertyChanged("PrimaryMethod");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this hardware is supported by software autofocus.
        /// </summary>
        public bool IsHardwareSupportedBySoftwareAutofocus
        {
            get
            {
                return this.isHardwareSupportedBySoftwareAutofocus;
            }

            set
            {
                if (this.isHardwareSupportedBySoftwareAutofocus != value)
                {
                    this.isHardwareSupportedBySoftwareAutofocus = value;
                    base.OnPropertyChanged("IsHardwareSupportedBySoftwareAutofocus");
                }
            }
        }

        /// <summary>
        /// Provides the autofocus strategy mode (to be used by legacy components).
        /// </summary>
        /// <param name="isSoftwareAutofocusAllowed">The software autofocus is allowed.</param>
        /// <param name="isHardwareAutofocusAllowed">The hardware autofocus is allowed.</param>
        /// <param name="methodSelection">The method selection.</param>
        /// <returns>The effective <see cref="AutofocusStrategyMode"/>.</returns>
        public static AutofocusStrategyMode GetAutofocusStrategyMode(bool isSoftwareAutofocusAllowed, bool isHardwareAutofocusAllowed, AutofocusMethodSelection methodSelection)
        {
            // The stored preference matters only when both methods are allowed. For example, both
            // allowed with HardwareAutofocus and IsHardwareSupportedBySoftwareAutofocus true gives
            // HardwareAutofocusEnhanced; only software allowed gives SoftwareAutofocus; neither
            // allowed also gives SoftwareAutofocus. methodSelection is read only in this branch,
            // so a null argument throws NullReferenceException here and nowhere else.
            if (isSoftwareAutofocusAllowed && isHardwareAutofocusAllowed)
            {
                switch (methodSelection.PrimaryMethod)
                {
                    case AutofocusPrimaryMethod.SoftwareAutofocus:
                        return AutofocusStrategyMode.SoftwareAutofocus;

                    case AutofocusPrimaryMethod.HardwareAutofocus:
                        return methodSelection.IsHardwareSupportedBySoftwareAutofocus ? AutofocusStrategyMode.HardwareAutofocusEnhanced : AutofocusStrategyMode.HardwareAutofocus;

                    // Any primary method value other than the two handled above falls back to
                    // software autofocus.
                    default:
                        return AutofocusStrategyMode.SoftwareAutofocus;
                }
            }
            else
            {
                return isHardwareAutofocusAllowed ? AutofocusStrategyMode.HardwareAutofocus : AutofocusStrategyMode.SoftwareAutofocus;
            }
        }

        /// <summary>
        /// Loads the initialization settings.
        /// </summary>
        private void LoadInitializationSettings()
        {
            var uis = Micro.InitializationSettings.Instance;
            // The current field value is passed as the fallback, so a missing or empty entry keeps
            // the enum default.
            this.primaryMethod = Utilities.PropertyConverter.GetEnumFromString(uis.GetValue("AutofocusMethodSelection", "PrimaryMethod", string.Empty), this.primaryMethod);
            this.isHardwareSupportedBySoftwareAutofocus = uis.GetValue("AutofocusMethodSelection", "IsHardwareSupportedBySoftwareAutofocus", this.isHardwareSupportedBySoftwareAutofocus);
        }

        /// <summary>
        /// Saves the initialization settings.
        /// </summary>
        private void SaveInitializationSettings()
        {
            var uis = Micro.InitializationSettings.Instance;
            // The enum is stored as an invariant string, the form that GetEnumFromString reads
            // back at the next start.
            uis.SetValue("AutofocusMethodSelection", "PrimaryMethod", Utilities.PropertyConverter.GetInvariantStringFromEnum(this.primaryMethod));
            uis.SetValue("AutofocusMethodSelection", "IsHardwareSupportedBySoftwareAutofocus", this.isHardwareSupportedBySoftwareAutofocus);
        }

        /// <summary>
        /// Called when the application begins to exit.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Application_BeginExit(object sender, EventArgs e)
        {
            // This is the only place the preferences are persisted; if the application ends
            // without raising BeginExit, changes from that session are lost.
            this.SaveInitializationSettings();
        }
    }
}
