/*
 * Exposes the maximum of one camera parameter as text, as a number and on a logarithmic slider
 * scale. The value is read from the device and re-read when the ".Max" parameter reports a new
 * Value. All three properties are announced together, and only when the text differs. If no ".Max"
 * parameter is found, the text stays null and the numeric form falls back to its default.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    internal class ParameterMaxValueAccessor : BasicAccessor
    {
        protected Camera device;
        protected string key;
        protected string maxValue;

        public ParameterMaxValueAccessor(Camera device, string key)
        {
            this.device = device;
            this.key = key;

            Parameter maximumParameter = device.FindParameter(this.device.ComponentId, key + ".Max", true);
            if (maximumParameter != null)
            {
                maximumParameter.PropertyChanged += new PropertyChangedEventHandler(parameter_PropertyChanged);
                Update();
            }
        }

        private void parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                string newMaxValue = device.GetExtraParameterMaxValue(key);

                if (maxValue != newMaxValue)
                {
                    maxValue = newMaxValue;
                    OnPropertyChanged("MaxValue");
                    OnPropertyChanged("MaxValueDouble");
                    OnPropertyChanged("MaxValueDoubleLog");
                }
            }
        }

        public string MaxValue
        {
            get
            {
                return maxValue;
            }
        }

        public double MaxValueDouble
        {
            get
            {
                // 0 is passed as the default for null or unparsable text.
                return PropertyConverter.GetDoubleFromInvariantString(maxValue, 0);
            }
        }

        public double MaxValueDoubleLog
        {
            get
            {
                double doubleValue = MaxValueDouble;
                // Clamping keeps Math.Log finite: a maximum of 0 or below becomes 1e-20, which
                // maps to about -46051.7.
                if (doubleValue < 1e-20)
                {
                    doubleValue = 1e-20;
                }
                // This uses the same ln times 1000 scale as the log converter, so a maximum of
                // 1000 gives about 6907.8 and a slider's upper limit matches its value scale.
                doubleValue = Math.Log(doubleValue) * 1000;
                return doubleValue;
            }
        }

        private void Update()
        {
            maxValue = device.GetExtraParameterMaxValue(key);
        }
    }
}
