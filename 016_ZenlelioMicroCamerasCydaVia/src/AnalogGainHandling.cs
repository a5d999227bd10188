/*
 * Translates between the camera's raw analog gain step count and a fixed table of named gain
 * settings, each owning an inclusive step range and one step value to write. Initialize publishes
 * every setting as a selectable item and preselects the one whose range contains the step count
 * read from the camera. SetCameraValues takes the selected key from the same collection, looks up
 * its setting and writes that setting's Value as the new step count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Cameras.CydaVia
{
    internal class AnalogGainHandling
    {
        private readonly CydaViaDriver cameraDriver;
        /// <summary>
        /// Keyed by GainSetting.Key; Dictionary.Add in the constructor throws on a repeated key, so
        /// each key maps to exactly one setting.
        /// </summary>
        private readonly Dictionary<int, GainSetting> gainTable;

        public AnalogGainHandling(CydaViaDriver driver, GainSetting[] settings)
        {
            this.cameraDriver = driver;
            this.gainTable = new Dictionary<int, GainSetting>();
            foreach (GainSetting setting in settings)
            {
                this.gainTable.Add(setting.Key, setting);
            }
        }

        internal class GainSetting
        {
            public GainSetting(int key, string name, int value, int minValue, int maxValue)
            {
                this.Key = key;
                this.Name = name;
                this.Value = value;
                this.MinValue = minValue;
                this.MaxValue = maxValue;
            }

            public int Key { get; private set; }
            public string Name { get; private set; }
            public int Value { get; private set; }
            public int MinValue { get; private set; }
            public int MaxValue { get; private set; }
        }

        /// <summary>
        /// Support is probed by attempting a read: any result other than NOERR means no analog
        /// gain, and the steps read are discarded.
        /// </summary>
        public static bool HasAnalogGain(CydaViaDriver driver)
        {
            int steps = 0;
            DllCydaVia.ErrorType errorValue = (DllCydaVia.ErrorType)driver.CydaVia_ReadAnalogGain(driver.CameraId, ref steps);
            return errorValue == DllCydaVia.ErrorType.NOERR;
        }

        public void Initialize(CameraParameterCollection parameters)
        {
            parameters.HasAnalogGainModeList = true;
            parameters.IsAnalogGainModeListEnabled = true;

            var items = new CameraItemCollection();
            items.AddRange(this.gainTable.Values.Select(settings => new CameraItem(settings.Key, settings.Name)));
            parameters.AnalogGainModeListItems = items;

            int steps = 0;
            cameraDriver.CydaVia_ReadAnalogGain(cameraDriver.CameraId, ref steps);
            // The selected item is the one setting whose MinValue..MaxValue range holds the steps
            // just read.
            parameters.AnalogGainModeListItem = GetKeyFromCameraValue(steps);
        }

        public void SetCameraValues(CameraParameterCollection parameters)
        {
            // The indexer throws if the selected item is not a key in the table.
            var steps = this.gainTable[parameters.AnalogGainModeListItem].Value;
            cameraDriver.CydaVia_WriteAnalogGain(cameraDriver.CameraId, steps);
        }

        /// <summary>
        /// Example: with ranges 0–10 and 11–20, steps 15 returns the second key; with 0–10 and
        /// 10–20, steps 10 matches both and throws; steps 25 matches neither and throws.
        /// </summary>
        private int GetKeyFromCameraValue(int steps)
        {
            List<int> items = this.gainTable.Values.Where(setting => steps >= setting.MinValue && steps <= setting.MaxValue)
                                                   .Select(setting => setting.Key)
                                                   .ToList();

            if (items == null || items.Count == 0)
            {
                throw new ApplicationException(string.Format("Incomplete gain settings for camera {0}. Value of {1} ist not covered.", cameraDriver.Name, steps));
            }

            if (items.Count > 1)
            {
                throw new ApplicationException(string.Format("Invalid gain settings for camera {0}. Can't map a value of {1} to a single setting. Min and max values should not overlap.", cameraDriver.Name, steps));
            }

            return items.Single();
        }
    }
}
