/*
 * Connects a condenser device to the UI. Property setters write the contrast position, the
 * aperture stop and the front lens state to the device and call ApplyDevice. Device change events
 * refresh the selected contrast item, the aperture formatting and the availability flags. Stored
 * condenser sets are HardwareSetting objects held in condenserSets. They are mirrored to the
 * initialization settings as pipe-separated "Set0", "Set1", … values under "CondenserSets" and
 * reloaded when the device or its configuration changes. The step methods move a default
 * collection view over that collection and then call ExecuteCondenserSet, which merges the
 * collection's CurrentItem into the device target parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.ComponentModel;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Devices.ViewModels;
using System.Windows;

namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    [DeviceViewModel("Condenser")]
    public class CondenserViewModel : SubsettableDeviceViewModel
    {
        #region Public properties

        public Condenser Device
        {
            get { return (Condenser)base.Device; }
            set { base.Device = value; }
        }

        /// <summary>
        /// Follows the name of the selected contrast item and is empty when none is selected.
        /// SetSelectedContrastChangerItem raises its change notification.
        /// </summary>
        public override string Header
        {
            get
            {
                if (SelectedContrastChangerItem != null)
                {
                    return SelectedContrastChangerItem.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override string ToolTip
        {
            get
            {
                return Micro.Localizer.Instance.GetGroupedString("CondenserControl", "CondenserToolTip", "Condenser");
            }
        }

        /// <summary>
        /// Get a reference to the CondenserConfiguration.
        /// (needed for the embracing control in order to set the correct template selector)
        /// </summary>
        public CondenserConfiguration Configuration
        {
            get
            {
                // Null when the device configuration is not a CondenserConfiguration. The
                // availability properties check for this. ApertureStopSmallChange,
                // ApertureStopStringFormat, EnforceValues and OnDeviceChanged require it to be
                // non-null.
                return Device.Configuration as CondenserConfiguration;
            }
        }

        /// <summary>
        /// Get reference to the condenser sets collection.
        /// </summary>
        public HardwareSettingCollection CondenserSets
        {
            get
            {
                return condenserSets;
            }
        }
        
        /// <summary>
        /// Selects an item of the ContrastChanger config list by its name.
        /// </summary>
        /// <param name="value">Config item of selected element.</param>
        public ChangerElementConfiguration SelectedContrastChangerItem
        {
            get
            {
                return selectedContrastChangerItem;
            }
            set
            {
                // A null assignment is ignored, so the previous selection and device position
                // remain. This setter raises no change notification itself.
                if (value != null)
                {
                    selectedContrastChangerItem = value;
                    // The name and the position are both written before ApplyDevice, so the device
                    // receives them as one change.
                    Device.ContrastChangerPositionName = value.UniqueName;
                    Device.ContrastChangerPosition = value.Position;
                    ApplyDevice();
                }
            }
        }
        
        /// <summary>
        /// Indicates if the ContrastChanger exists.
        /// </summary>
        public bool IsContrastChangerAvailable
        {
            get
            {
                return Configuration != null &&
                        Configuration.ContrastChanger.IsAvailable &&
                        !Configuration.ContrastChanger.IsBroken &&
                        Configuration.ChangerElementsContrastChanger.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets the FrontLensChanger state.
        /// </summary>
        public bool? IsFrontLensSwungIn
        {
            get
            {
                return Device.IsFrontLensSwungIn;
            }
            set
            {
                // ApplyDevice runs only on an actual change. A null value stands for an unknown
                // front lens state.
                if (Device.IsFrontLensSwungIn != value)
                {
                    Device.IsFrontLensSwungIn = value;
                    ApplyDevice();
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the ApertureStop control value of the NumericUpDown element.
        /// </summary>
        public double ApertureStopValue
        {
            get
            {
                return Device.ApertureStopValue;
            }
            set
            {
                if (Device.ApertureStopValue != value)
                {
                    Device.ApertureStopValue = value;
                    ApplyDevice(true);
                }
            }
        }

        /// <summary>
        /// Gets the ApertureStop actual value of the NumericUpDown element.
        /// </summary>
        public double ActualApertureStopValue
        {
            get
            {
                return Device.ActualApertureStopValue;
            }
        }

        /// <summary>
        /// Gets the ApertureStop control small change value of the NumericUpDown element.
        /// </summary>
        public double ApertureStopSmallChange
        {
            get
            {
                // The "NA" unit uses steps of 0.01 and two decimals, while other units use whole
                // steps. StoreCurrentCondenserSettings rounds to the same precision.
                if (Configuration.PositionUnitApertureStop.Equals("NA", StringComparison.Ordinal))
                {
                    return 0.01;
                }

                return 1;
            }
        }

        /// <summary>
        /// Gets the ApertureStop string format value of the NumericUpDown element.
        /// </summary>
        public string ApertureStopStringFormat
        {
            get
            {
                if (Configuration.PositionUnitApertureStop.Equals("NA", StringComparison.Ordinal))
                {
                    return "{0:F2}";
                }

                return "{0}";
            }
        }

        /// <summary>
        /// Gets whether the ApertureStop is available or not.
        /// </summary>
        public bool IsApertureStopAvailable
        {
            get
            {
                return Configuration != null &&
                        Configuration.ApertureStop.IsAvailable &&
                        !Configuration.ApertureStop.IsBroken;
            }
        }

        /// <summary>
        /// Gets whether the FrontLensChanger is available or not.
        /// </summary>
        public bool IsFrontLensChangerAvailable
        {
            get
            {
                return Configuration != null &&
                        Configuration.IsFrontLensChangerAvailable &&
                        !Configuration.FrontLensChanger.IsBroken;
            }
        }

        #endregion Public properties

        #region Public methods

        /// <summary>
        /// Stores the current settings.
        /// </summary>
        public void StoreCurrentCondenserSettings()
        {
            // Nothing is stored without a selected contrast item, even when only the aperture stop
            // or the front lens could be saved.
            if (SelectedContrastChangerItem == null)
            {
                return;
            }

            HardwareSetting hardwareSetting = new HardwareSetting();

            if (Device.Configuration.ContrastChanger.IsAvailable)
            {
                Parameter parameterPositionName = new Parameter("PositionName", SelectedContrastChangerItem.UniqueName);
                parameterPositionName.IsActivated = true;
                hardwareSetting.Add(ComponentIds.CondenserContrastChanger, parameterPositionName);

                Parameter parameterPosition = new Parameter("Position", SelectedContrastChangerItem.Position);
                parameterPosition.IsActivated = true;
                hardwareSetting.Add(ComponentIds.CondenserContrastChanger, parameterPosition);
            }

            if (Device.Configuration.ApertureStop.IsAvailable)
            {
                // Example: in the NA unit, 0.5549 is stored as 0.55. In other units, 12.6 is
                // stored as 13.
                int decimals = Configuration.PositionUnitApertureStop.Equals("NA", StringComparison.Ordinal) ? 2 : 0;
                Parameter parameterPosition = new Parameter("Position", Math.Round(ApertureStopValue, decimals));
                parameterPosition.IsActivated = true;
                hardwareSetting.Add(ComponentIds.TLApertureStop, parameterPosition);
            }

            if (Device.Configuration.FrontLensChanger.IsAvailable)
            {
                // A front lens position is stored only when its swung-in state is known.
                if (IsFrontLensSwungIn.HasValue)
                {
                    Parameter parameterPosition = new Parameter("Position", Device.GetFrontLensPositionFromSwungInValue(IsFrontLensSwungIn));
                    parameterPosition.IsActivated = true;
                    hardwareSetting.Add(ComponentIds.CondenserFrontLensChanger, parameterPosition);
                }
            }

            // Adding a set rewrites every stored set, so the settings match the in-memory list.
            CondenserSets.Add(hardwareSetting);

            PersistCondenserSets();
        }

        /// <summary>
        /// Deletes the current condenser set.
        /// </summary>
        public void DeleteCondenserSet()
        {
            // Removes the collection's current set and then rewrites the stored sets so the
            // deletion persists.
            if (CondenserSets.CurrentItem != null)
            {
                CondenserSets.Remove(CondenserSets.CurrentItem);
                PersistCondenserSets();
            }
        }
        
        /// <summary>
        /// Executes a certain condenser set that the user has stored before.
        /// </summary>
        public void ExecuteCondenserSet()
        {
            if (CondenserSets.CurrentItem != null)
            {
                // Each stored parameter collection is matched by component id against the device
                // target group. Ids the device lacks are skipped. A clone is merged so the device
                // does not receive the stored set's own objects. ApplyDevice runs once after all
                // merges.
                ParameterCollectionGroup pcg = CondenserSets.CurrentItem.ParameterCollections;

                foreach (ParameterCollection pc in pcg)
                {
                    ParameterCollection foundInDevice = Device.TargetParameterGroup.Find(pc.Id);
                    if (foundInDevice != null)
                    {
                        foundInDevice.Merge(pc.Clone(), false, false);
                    }
                }

                ApplyDevice();
            }
        }

        /// <summary>
        /// Steps to the previous condenser set.
        /// </summary>
        public void StepToPreviousCondenserSet()
        {
            // At the first set, MoveCurrentToPrevious goes before the first item, and the position
            // is pulled back. Stepping therefore stops at the ends instead of wrapping. With no
            // sets, CurrentItem stays null and ExecuteCondenserSet does nothing.
            condenserSetsCollectionView.MoveCurrentToPrevious();
            if (condenserSetsCollectionView.IsCurrentBeforeFirst)
            {
                condenserSetsCollectionView.MoveCurrentToFirst();
            }

            ExecuteCondenserSet();
        }

        /// <summary>
        /// Steps to the next condenser set.
        /// </summary>
        public void StepToNextCondenserSet()
        {
            // Mirrors the previous-step case: moving past the last set is clamped back to the last
            // one.
            condenserSetsCollectionView.MoveCurrentToNext();
            if (condenserSetsCollectionView.IsCurrentAfterLast)
            {
                condenserSetsCollectionView.MoveCurrentToLast();
            }

            ExecuteCondenserSet();
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// On a new device, the selection is refreshed from the actual position and the aperture
        /// value is clamped into range. Stored sets are reloaded only when the configuration
        /// reports itself as available.
        /// </summary>
        protected override void OnDeviceChanged()
        {
            base.OnDeviceChanged();

            if (Device == null)
            {
                return;
            }

            SetSelectedContrastChangerItem();
            EnforceValues();

            if (Configuration.IsAvailable)
            {
                LoadPersistedCondenserSets();
            }
        }

        protected override void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // An actual-position change refreshes only the selection. A configuration change can
            // alter the aperture unit and the component availability, so every dependent property
            // is re-announced before the aperture value is re-clamped and the sets are reloaded.
            if (e.PropertyName.Equals("ContrastChangerActualPosition", StringComparison.Ordinal))
            {
                SetSelectedContrastChangerItem();
            }
            else
                if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
                {
                    SetSelectedContrastChangerItem();
                    OnPropertyChanged("ApertureStopSmallChange");
                    OnPropertyChanged("ApertureStopStringFormat");
                    OnPropertyChanged("SelectedContrastChangerItem");
                    OnPropertyChanged("Header");
                    OnPropertyChanged("IsContrastChangerAvailable");
                    OnPropertyChanged("IsApertureStopAvailable");
                    OnPropertyChanged("IsFrontLensChangerAvailable");

                    EnforceValues();

                    if (Configuration.IsAvailable)
                    {
                        LoadPersistedCondenserSets();
                    }
                }
                else
                    if (e.PropertyName.Equals("DeviceManagerObject", StringComparison.Ordinal))
                    {
                        // Here the sets are reloaded without checking the configuration's
                        // availability.
                        LoadPersistedCondenserSets();
                    }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            base.LightPathButtonInformation.AdvancedModeVisibility = Visibility.Visible;
            base.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.OpenPopup;
            base.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.CondenserControl";
            base.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightFilter20");
            base.LightPathButtonInformation.PopupHeadline = Micro.Localizer.Instance.GetGroupedString("CondenserControl", "Condenser", "Condenser");
        }

        /// <summary>
        /// Registers subsets keyed "Contrast", "Front Lens" and "NA" for each available component
        /// whose target parameter collection exists. CompleteFillSubsettableParameters runs only
        /// when the configuration is a CondenserConfiguration.
        /// </summary>
        protected override void FillSubsettableParameters()
        {
            base.FillSubsettableParameters();

            if(Device == null) return;

            CondenserConfiguration config = Device.Configuration as CondenserConfiguration;

            if (config != null)
            {
                if (config.ContrastChanger != null && config.ContrastChanger.IsAvailable)
                {
                    ParameterCollection pc = Device.TargetParameterGroup.Find(ComponentIds.CondenserContrastChanger);
                    if (pc != null)
                    {
                        base.SubsettableParameters["Contrast"] = new ParametersSubset(pc);
                    }
                }

                if (config.FrontLensChanger != null && config.FrontLensChanger.IsAvailable)
                {
                    ParameterCollection pc = Device.TargetParameterGroup.Find(ComponentIds.CondenserFrontLensChanger);
                    if (pc != null)
                    {
                        base.SubsettableParameters["Front Lens"] = new ParametersSubset(pc);
                    }
                }

                if (config.ApertureStop != null && config.ApertureStop.IsAvailable)
                {
                    ParameterCollection pc = Device.TargetParameterGroup.Find(ComponentIds.TLApertureStop);
                    if (pc != null)
                    {
                        base.SubsettableParameters["NA"] = new ParametersSubset(pc);
                    }
                }

                CompleteFillSubsettableParameters();
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// Sets the selected config item by evaluating the actual position.
        /// </summary>
        private void SetSelectedContrastChangerItem()
        {
            if (Device == null)
            {
                return;
            }
                
            // Writes the field directly rather than through the setter, so reading the actual
            // position does not send a move command back to the device.
            selectedContrastChangerItem = Device.GetCurrentContrastChangerItem();
            OnPropertyChanged("SelectedContrastChangerItem");
            OnPropertyChanged("Header");
        }

        /// <summary>
        /// Evaluates parameter values and corrects them if required.
        /// </summary>
        private void EnforceValues()
        {
            // Runs only while the view model is alive and the microscope is initialized. Example
            // with a range of 0.1–0.9: a value of 1.2 becomes 0.9, and 0.05 becomes 0.1. The
            // clamped value is written as an invariant string into both the target and the actual
            // parameter, each marked InternallyChanged, without calling ApplyDevice.
            if (this.IsAlive && DeviceManager.Instance.IsMicroscopeInitialized)
            {
                if (ApertureStopValue < Configuration.MinPositionApertureStop ||
                    ApertureStopValue > Configuration.MaxPositionApertureStop)
                {
                    double enforcedValue = Math.Max(Configuration.MinPositionApertureStop,
                                                    Math.Min(ApertureStopValue, Configuration.MaxPositionApertureStop));

                    Parameter targetParameterApertureStop = Device.FindParameter(ComponentIds.TLApertureStop, "Position", false);
                    if (targetParameterApertureStop != null)
                    {
                        targetParameterApertureStop.Value = Micro.Utilities.PropertyConverter.GetInvariantStringFromDouble(enforcedValue);
                        targetParameterApertureStop.Status = ParameterStatus.InternallyChanged;
                    }

                    Parameter actualParameterApertureStop = Device.FindParameter(ComponentIds.TLApertureStop, "Position", true);
                    if (actualParameterApertureStop != null)
                    {
                        actualParameterApertureStop.Value = Micro.Utilities.PropertyConverter.GetInvariantStringFromDouble(enforcedValue);
                        actualParameterApertureStop.Status = ParameterStatus.InternallyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the persisted condenser sets.
        /// </summary>
        private void LoadPersistedCondenserSets()
        {
            // Reads Set0, Set1, … until the first missing or empty entry, so a gap ends loading.
            // Fields are, in order: contrast name, contrast position, aperture position and front
            // lens position. A field equal to NotAvailable is skipped, and entries with fewer
            // fields are accepted.
            condenserSets.Clear();

            for (int index = 0; true; index++)
            {
                string condenserSetText = Micro.InitializationSettings.Instance.GetValue("CondenserSets", "Set" + Micro.Utilities.PropertyConverter.GetInvariantStringFromInt32(index), string.Empty);

                if (string.IsNullOrEmpty(condenserSetText))
                {
                    break;
                }

                // Example: "Phase|2|0.55|NotAvailable" yields a contrast name and position plus an
                // aperture position of 0.55, with no front lens parameter.
                string[] condenserSetContent = condenserSetText.Split(new string[] { "|" }, StringSplitOptions.None);

                HardwareSetting hardwareSetting = new HardwareSetting();

                if (condenserSetContent.Length > 0 &&
                    condenserSetContent[0] != NotAvailable)
                {
                    Parameter parameterPositionName = new Parameter("PositionName", condenserSetContent[0]);
                    parameterPositionName.IsActivated = true;
                    hardwareSetting.Add(ComponentIds.CondenserContrastChanger, parameterPositionName);
                }
                if (condenserSetContent.Length > 1 &&
                    condenserSetContent[1] != NotAvailable)
                {
                    Parameter parameterPosition = new Parameter("Position", condenserSetContent[1]);
                    parameterPosition.IsActivated = true;
                    hardwareSetting.Add(ComponentIds.CondenserContrastChanger, parameterPosition);
                }

                if (condenserSetContent.Length > 2 &&
                    condenserSetContent[2] != NotAvailable)
                {
                    Parameter parameterPosition = new Parameter("Position", condenserSetContent[2]);
                    parameterPosition.IsActivated = true;
                    hardwareSetting.Add(ComponentIds.TLApertureStop, parameterPosition);
                }

                if (condenserSetContent.Length > 3 &&
                    condenserSetContent[3] != NotAvailable)
                {
                    Parameter parameterPosition = new Parameter("Position", condenserSetContent[3]);
                    parameterPosition.IsActivated = true;
                    hardwareSetting.Add(ComponentIds.CondenserFrontLensChanger, parameterPosition);
                }

                condenserSets.Add(hardwareSetting);
            }
        }

        /// <summary>
        /// Persists the condenser sets.
        /// </summary>
        private void PersistCondenserSets()
        {
            // All stored keys are cleared from index 0 first. Without this, after a deletion the
            // leftover higher-numbered keys would be read back by LoadPersistedCondenserSets.
            Micro.InitializationSettings.Instance.ClearAllValuesStartingFromIndex("CondenserSets", 0);

            for (int index = 0; index < CondenserSets.Count; index++)
            {
                StringBuilder stringBuilder = new StringBuilder();

                if (Device.Configuration.ContrastChanger.IsAvailable)
                {
                    // Fields are written in the same order and with the same separator that
                    // LoadPersistedCondenserSets splits on.
                    var contrastPositionName = CondenserSets[index].Find(ComponentIds.CondenserContrastChanger, "PositionName");
                    stringBuilder.Append((contrastPositionName != null ? contrastPositionName.Value : NotAvailable) + "|");
                    var contrastPosition = CondenserSets[index].Find(ComponentIds.CondenserContrastChanger, "Position");
                    stringBuilder.Append((contrastPosition != null ? contrastPosition.Value : NotAvailable) + "|");
                }
                else
                {
                    stringBuilder.Append("NotAvailable|NotAvailable|");
                }

                if (Device.Configuration.ApertureStop.IsAvailable)
                {
                    var aperturePosition = CondenserSets[index].Find(ComponentIds.TLApertureStop, "Position");
                    stringBuilder.Append((aperturePosition != null ? aperturePosition.Value : NotAvailable) + "|");
                }
                else
                {
                    stringBuilder.Append("NotAvailable|");
                }

                if (Device.Configuration.FrontLensChanger.IsAvailable)
                {
                    var frontLensPosition = CondenserSets[index].Find(ComponentIds.CondenserFrontLensChanger, "Position");
                    stringBuilder.Append(frontLensPosition != null ? frontLensPosition.Value : NotAvailable);
                }
                else
                {
                    stringBuilder.Append(NotAvailable);
                }

                Micro.InitializationSettings.Instance.SetValue("CondenserSets", "Set" + Micro.Utilities.PropertyConverter.GetInvariantStringFromInt32(index), stringBuilder.ToString());
            }
        }

        #endregion Private methods

        #region Private member variables, constants

        /// <summary>
        /// Cleared and refilled on load rather than replaced, so the collection view created in the
        /// constructor and the object returned by CondenserSets stay the same instance.
        /// </summary>
        private HardwareSettingCollection condenserSets = new HardwareSettingCollection();
        /// <summary>
        /// Marks an unavailable component in a stored set string and is compared against each field
        /// on load.
        /// </summary>
        private const string NotAvailable = "NotAvailable";
        private ChangerElementConfiguration selectedContrastChangerItem = null;
        /// <summary>
        /// Created once in the constructor over condenserSets and used only by the step methods.
        /// </summary>
        CollectionView condenserSetsCollectionView = null;
        
        #endregion Private member variables, constants

        /// <summary>
        /// GetDefaultView returns the view that WPF bindings to condenserSets share, so stepping
        /// moves the same current position a bound list shows.
        /// </summary>
        public CondenserViewModel()
        {
            //setup the collectionView
            condenserSetsCollectionView = CollectionViewSource.GetDefaultView(condenserSets) as CollectionView;
        }
    }
}
