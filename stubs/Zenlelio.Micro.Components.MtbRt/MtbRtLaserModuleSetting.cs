// Stand-in for the service's real-time laser module setting: the lines switched on with their intensities, written as "line=intensity" pairs separated by ';' (invariant numbers) when it travels as a parameter value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Devices;
using ZENLELIO.MTB.Api;

namespace Zenlelio.Micro.Components.MtbRt
{
    public class MtbRtLaserModuleSetting : IMTBRTLaserModuleSetting
    {
        private readonly Dictionary<string, double> lineIntensities = new Dictionary<string, double>();

        public IDictionary<string, double> LineIntensities
        {
            get { return lineIntensities; }
        }

        public static string SerializeSetting(IMTBRTLaserModuleSetting setting)
        {
            if (setting == null)
            {
                return string.Empty;
            }

            return string.Join(";", setting.LineIntensities.OrderBy(l => l.Key, StringComparer.Ordinal)
                .Select(l => l.Key + "=" + l.Value.ToString("R", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The setting written by SerializeSetting; pairs that can't be read are skipped.
        /// </summary>
        public static IMTBRTLaserModuleSetting DeserializeSetting(string text)
        {
            var setting = new MtbRtLaserModuleSetting();
            foreach (string pair in (text ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.LastIndexOf('=');
                double intensity;
                if (separator > 0 && double.TryParse(pair.Substring(separator + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out intensity))
                {
                    setting.lineIntensities[pair.Substring(0, separator)] = intensity;
                }
            }

            return setting;
        }

        /// <summary>
        /// The lines of the list that the hardware state switches on ("IsEnabled"), with their "Intensity" (0 when it gives none).
        /// </summary>
        public static IMTBRTLaserModuleSetting GetSettingFromHardwareState(ParameterCollectionGroup hardwareState, IEnumerable<string> laserLineNames)
        {
            var setting = new MtbRtLaserModuleSetting();
            foreach (string name in laserLineNames ?? Enumerable.Empty<string>())
            {
                ParameterCollection line = hardwareState == null ? null : hardwareState.Find(ComponentId.FromString(name));
                Parameter enabled = line == null ? null : line.Find("IsEnabled");
                if (enabled != null && enabled.ToBooleanValue(false))
                {
                    Parameter intensity = line.Find("Intensity");
                    setting.lineIntensities[name] = intensity == null ? 0.0 : intensity.ToDoubleValue(0.0);
                }
            }

            return setting;
        }

        public static void PrintSetting(IMTBRTLaserModuleSetting setting)
        {
            Console.WriteLine(SerializeSetting(setting));
        }
    }
}
