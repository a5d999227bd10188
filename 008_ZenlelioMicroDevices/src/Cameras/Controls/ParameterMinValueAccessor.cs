/*
 * Exposes the minimum of one camera parameter as text, as a number and on a logarithmic slider
 * scale. The value is read from the device and re-read when the ".Min" parameter reports a new
 * Value. Notifications for all three properties go out together, and only when the text actually
 * differs. If no ".Min" parameter is found, the text stays null and the numeric form falls back to
 * its default.
 */
using System;
using System.ComponentModel;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    internal class ParameterMinValueAccessor : BasicAccessor
    {
        protected Camera device;
        protected string key;
        protected string minValue;

        public ParameterMinValueAccessor(Camera device, string key)
        {
            this.device = device;
            this.key = key;

            Parameter minimumParameter = device.FindParameter(this.device.ComponentId, key + ".Min", true);
            if (minimumParameter != null)
            {
                minimumParameter.PropertyChanged += new PropertyChangedEventHandler(parameter_PropertyChanged);
                Update();
            }
        }

        private void parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                string newMinValue = device.GetExtraParameterMinValue(key);

                if (minValue != newMinValue)
                {
                    minValue = newMinValue;
                    OnPropertyChanged("MinValue");
                    OnPropertyChanged("MinValueDouble");
                    OnPropertyChanged("MinValueDoubleLog");
                }
            }
        }

        public string MinValue
        {
            get
            {
                return minValue;
            }
        }

        public double MinValueDouble
        {
            get
            {
                // 0 is passed as the default for null or unparsable text.
                return PropertyConverter.GetDoubleFromInvariantString(minValue, 0);
            }
        }

        public double MinValueDoubleLog
        {
            get
            {
                double doubleValue = MinValueDouble;
                // Clamping keeps Math.Log finite: a minimum of 0 or below becomes 1e-20, which
                // maps to about -46051.7.
                if (doubleValue<1e-20)
                {
                    doubleValue = 1e-20;
                }
                // Natural log times 1000 is the scale ParameterToLogDoubleConverter uses, so a
                // minimum of 1 gives 0 and 10 gives about 2302.6.
                doubleValue = Math.Log(doubleValue) * 1000;
                return doubleValue;
            }
        }

        private void Update()
        {
            minValue = device.GetExtraParameterMinValue(key);
        }
    }
}
