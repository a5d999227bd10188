/*
 * Adapts a hardware setting before an experiment applies it. PreventIncubation drops what the
 * setting would set on the incubation components, so a run leaves the incubation as it is.
 * PreventLight switches every light source and shutter the setting names off (dark images, dry
 * runs). TurnDevicesOff switches the given direct devices off in the setting (e.g. a light source
 * used as detector, after its track), with the switching parameters the track's before setting
 * uses for them when asked to.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Devices
{
    public static class HardwareSettingHelper
    {
        /// <summary>
        /// The parameters that switch a light source or shutter, with their value for "off"
        /// (the values that the smart setup's turn-off and close actions set).
        /// </summary>
        private static readonly KeyValuePair<string, string>[] OffValues =
        {
            new KeyValuePair<string, string>("IsEnabled", "false"),
            new KeyValuePair<string, string>("Intensity", "0"),
            new KeyValuePair<string, string>("LampMode", LampMode.Off.ToString()),
            new KeyValuePair<string, string>("IsClosed", "true"),
            new KeyValuePair<string, string>("IsBlanked", "true"),
        };

        /// <summary>
        /// Removes the parameters of all incubation components from the setting.
        /// </summary>
        public static void AdaptSettingToPreventIncubation(HardwareSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            foreach (ParameterCollection parameters in setting.ParameterCollections.ToList())
            {
                if (parameters.Id != null && parameters.Id.Id.StartsWith(ComponentIds.Incubation.Id))
                {
                    setting.ParameterCollections.Remove(parameters.Id);
                }
            }
        }

        /// <summary>
        /// Switches off every light source and closes every shutter that the setting sets.
        /// Intensity alone (e.g. of a camera) is no light switch: only collections that also hold
        /// another switching parameter are changed.
        /// </summary>
        public static void AdaptSettingToPreventLight(HardwareSetting setting)
        {
            if (setting == null)
            {
                return;
            }

            foreach (ParameterCollection parameters in setting.ParameterCollections.ToList())
            {
                if (parameters.Id != null && OffValues.Any(o => o.Key != "Intensity" && parameters.Contains(o.Key)))
                {
                    SwitchOff(setting, parameters.Id, parameters);
                }
            }

            setting.ForcedActivatedDevices.Clear();
        }

        /// <summary>
        /// Switches the given devices off in the setting. With <paramref name="useBeforeSetting"/>
        /// and a before setting, a device is switched off through the parameters the before
        /// setting switches it with; otherwise through those the setting itself holds for it, or
        /// IsEnabled when it holds none. The devices are no longer forced on by the setting.
        /// </summary>
        public static void AdaptSettingToTurnDevicesOff(HardwareSetting setting, List<ComponentId> devices, bool useBeforeSetting, HardwareSetting beforeSetting)
        {
            if (setting == null || devices == null)
            {
                return;
            }

            foreach (ComponentId device in devices)
            {
                if (ComponentId.IsNullOrEmpty(device))
                {
                    continue;
                }

                ParameterCollection template = useBeforeSetting && beforeSetting != null ? beforeSetting.Find(device) : null;
                SwitchOff(setting, device, template ?? setting.Find(device));
                setting.ForcedActivatedDevices.Remove(device);
            }
        }

        private static void SwitchOff(HardwareSetting setting, ComponentId device, ParameterCollection template)
        {
            bool switched = false;
            foreach (KeyValuePair<string, string> off in OffValues)
            {
                if (template != null && template.Contains(off.Key))
                {
                    setting.ParameterCollections.Merge(device, new Parameter(off.Key, off.Value));
                    switched = true;
                }
            }

            if (!switched)
            {
                setting.ParameterCollections.Merge(device, new Parameter("IsEnabled", false));
            }
        }
    }
}
