/*
 * Keeps an immersion fluid unit's two pumps and two fluid level readouts in step between the
 * device object and the popup's bindings. User choices come in through the selected-item and
 * enabled properties, which write a position onto the device and call ApplyDevice. Changes go back
 * out through OnDeviceChanged and Device_PropertyChanged, which re-read the current pump items
 * into the private fields and raise change notifications. Both directions share those fields, and
 * the re-read path writes them directly so that showing device state never triggers another
 * ApplyDevice.
 */
namespace Zenlelio.Micro.Devices.Compounds.ViewModels
{
    using System;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Devices.Mtb;
    using Zenlelio.Micro.Devices.ViewModels;

    /// <summary>
    /// Uses the same key as the WindowAttribute on ImmersionControllerPopup.
    /// </summary>
    [DeviceViewModelAttribute("ImmersionController")]
    public class ImmersionControllerViewModel :
        LightPathDeviceViewModel
    {
        /// <summary>
        /// Hides the base Device with a typed view: the getter casts, so a base device of another
        /// type throws InvalidCastException, while the setter goes through the base so its change
        /// handling still runs.
        /// </summary>
        public new ImmersionController Device
        {
            get
            {
                return (ImmersionController)base.Device;
            }
            set
            {
                base.Device = value;
            }
        }

        public override string ToolTip
        {
            get
            {
                return Localizer.Instance.GetGroupedString(
                    "ImmersionControllerControl",
                    "ImmersionControlToolTip",
                    "ImmersionControl");
            }
        }
        
        /// <summary>
        /// Reads straight through Device with no null check, unlike the level properties below.
        /// </summary>
        public ImmersionControllerConfiguration Configuration
        {
            get
            {
                return this.Device.Configuration;
            }
        }

        private OnOffSwitchStateConfiguration selectedFeedPumpChangerItem;

        public OnOffSwitchStateConfiguration SelectedFeedPumpChangerItem
        {
            get
            {
                return selectedFeedPumpChangerItem;
            }

            set
            {
                // Null is ignored, so clearing a binding keeps the previous item and leaves the
                // device untouched.
                if (value != null)
                {
                    selectedFeedPumpChangerItem = value;
                    // Both the unique name and the position are copied onto the device before
                    // ApplyDevice(false) pushes them.
                    Device.FeedPumpPositionName = value.UniqueName;
                    Device.FeedPumpPosition = value.Position;

                    ApplyDevice(false);
                }
            }
        }

        private OnOffSwitchStateConfiguration selectedRemovalPumpChangerItem;

        public OnOffSwitchStateConfiguration SelectedRemovalPumpChangerItem
        {
            get
            {
                return selectedRemovalPumpChangerItem;
            }

            set
            {
                // Same rule as the feed pump: null is ignored, and the name and position are set
                // before applying.
                if (value != null)
                {
                    selectedRemovalPumpChangerItem = value;
                    Device.RemovalPumpPositionName = value.UniqueName;
                    Device.RemovalPumpPosition = value.Position;

                    ApplyDevice(false);
                }
            }
        }

        public string FreshFluidLevel
        {
            get
            {
                // Placeholders are used when no device is attached: no device gives "Level: ? %",
                // and an actual position of 42 with unit "%" gives "Level: 42 %".
                string freshFluidLevel = "?";
                string freshFluidLevelPositionUnit = "%";

                if (Device != null)
                {
                    freshFluidLevel = this.Device.FreshFluidLevelActualPosition.ToString();

                    freshFluidLevelPositionUnit = this.Device.Configuration.FreshFluidLevel.PositionUnit;
                }

                return "Level: " + freshFluidLevel + " " + freshFluidLevelPositionUnit;
            }
        }

        public string UsedFluidLevel
        {
            get
            {
                // Built the same way as FreshFluidLevel, from the used-fluid position and its
                // configured unit.
                string usedFluidLevel = "?";
                string usedFluidLevelPositionUnit = "%";

                if (Device != null)
                {
                    usedFluidLevel = this.Device.UsedFluidLevelActualPosition.ToString();

                    usedFluidLevelPositionUnit = this.Device.Configuration.UsedFluidLevel.PositionUnit;
                }

                return "Level: " + usedFluidLevel + " " + usedFluidLevelPositionUnit;
            }
        }

        public bool IsFeedPumpEnabled
        {
            get
            {
                // No selected item reads as off.
                return this.selectedFeedPumpChangerItem != null ? this.selectedFeedPumpChangerItem.OnState : false;
            }

            set
            {
                // Every configured element whose OnState matches is assigned in list order, each
                // through the property setter and its ApplyDevice call, so the last match stays
                // selected; with no match nothing changes.
                foreach(var pump in this.Configuration.ChangerElementsFeedPumpChanger)
                {
                    if(pump.OnState == value)
                        this.SelectedFeedPumpChangerItem = pump;
                }
            }
        }

        public bool IsRemovalPumpEnabled
        {
            get
            {
                return this.selectedRemovalPumpChangerItem != null ? this.selectedRemovalPumpChangerItem.OnState : false;
            }

            set
            {
                // Same search over the removal pump list.
                foreach (var pump in this.Configuration.ChangerElementsRemovalPumpChanger)
                {
                    if (pump.OnState == value)
                        this.SelectedRemovalPumpChangerItem = pump;
                }
            }
        }

        protected override void OnDeviceChanged()
        {
            // Base handling runs first; without a device there is nothing to read.
            base.OnDeviceChanged();

            if (Device == null)
            {
                return;
            }

            // Selection is re-read from the new device, and the level strings are refreshed
            // because they depend on it.
            this.SetSelectedFeedPumpChangerItem();
            this.SetSelectedRemovalPumpChangerItem();

            this.OnPropertyChanged("FreshFluidLevel");
            this.OnPropertyChanged("UsedFluidLevel");
        }

        protected override void Device_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.Device_PropertyChanged(sender, e);

            // Maps device property names, compared exactly and case-sensitively, to the view-model
            // properties built from them; other names get only the base handling.
            if (e.PropertyName.Equals("FeedPumpActualPosition", StringComparison.Ordinal))
            {
                this.SetSelectedFeedPumpChangerItem();
            }
            else if (e.PropertyName.Equals("RemovalPumpActualPosition", StringComparison.Ordinal))
            {
                this.SetSelectedRemovalPumpChangerItem();
            }
            else if (e.PropertyName.Equals("FreshFluidLevelActualPosition", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("FreshFluidLevel");
            }
            else if (e.PropertyName.Equals("UsedFluidLevelActualPosition", StringComparison.Ordinal))
            {
                this.OnPropertyChanged("UsedFluidLevel");
            }
            else if (e.PropertyName.Equals("Configuration", StringComparison.Ordinal))
            {
                // A new configuration can replace the lists the selected items come from, so both
                // selections are re-read.
                this.SetSelectedFeedPumpChangerItem();
                this.SetSelectedRemovalPumpChangerItem();
            }
        }

        protected override void InitializeLightPathButtonInformation()
        {
            // Sets the popup behaviour, the control and icon to show, and a localized headline for
            // the light path button.
            this.LightPathButtonInformation.AdvancedModeVisibility = System.Windows.Visibility.Visible;
            this.LightPathButtonInformation.LightPathButtonBehaviour = LightPathButtonBehaviour.ToggleButtonPopup;
            this.LightPathButtonInformation.ControlSource = "Zenlelio.Micro.Devices.GUI;Zenlelio.Micro.Devices.Compounds.Controls.ImmersionControllerControl";
            this.LightPathButtonInformation.AddIconSource("Zenlelio.Micro.Resources;Zenlelio.Micro.Resources.Icons.PathOfLightMicroscopeManager");
            this.LightPathButtonInformation.PopupHeadline = Localizer.Instance.GetGroupedString("ImmersionControllerControl", "ImmersionController", "ImmersionController");
        }

        private void SetSelectedFeedPumpChangerItem()
        {
            if (Device == null)
            {
                return;
            }

            // Writes the field, not the property, so mirroring the device does not send the value
            // back through ApplyDevice; the as cast yields null for a null or other-typed item,
            // which IsFeedPumpEnabled then reads as off.
            this.selectedFeedPumpChangerItem = this.Device.GetCurrentFeedPumpItem() as OnOffSwitchStateConfiguration;
            this.OnPropertyChanged("SelectedFeedPumpChangerItem");
            this.OnPropertyChanged("IsFeedPumpEnabled");
        }

        private void SetSelectedRemovalPumpChangerItem()
        {
            if (Device == null)
            {
                return;
            }

            // Mirrors the current removal pump item the same way as the feed pump.
            this.selectedRemovalPumpChangerItem = this.Device.GetCurrentRemovalPumpItem() as OnOffSwitchStateConfiguration;
            this.OnPropertyChanged("SelectedRemovalPumpChangerItem");
            this.OnPropertyChanged("IsRemovalPumpEnabled");
        }
    }
}
